namespace TORLEVO.Enterprise {
    /// <summary>
    /// Members carry default values starting at 0. Their order therefore sets the numeric facility
    /// codes, and inserting a member would shift every code after it.
    /// </summary>
    public enum SyslogFacility
    {
        Kernel,
        User,
        Mail,
        Daemons,
        Security,
        SyselogDaemon,
        Printer,
        NetNews,
        Uucp,
        Clock,
        Security2,
        Ftp,
        Ntp,
        LogAudit,
        LogAlert,
        Clock2,
        Local0,
        Local1,
        Local2,
        Local3,
        Local4,
        Local5,
        Local6,
        Local7,

        // Spellings some callers use for the members above; they add no codes.
        user = User,
        LOG_USER = User,
        Application = User,
        application = User,
    }

    /// <summary>
    /// Values run from 0 (Emergency) to 7 (Debug). A lower number means a more severe message.
    /// </summary>
    public enum SyslogSeverity
    {
        Emergency,
        Alert,
        Critical,
        Error,
        Warning,
        Notice,
        Information,
        Debug,

        // Spellings some callers use for the members above; they add no codes.
        Informational = Information,
        informational = Information,
        error = Error,
    }
}
