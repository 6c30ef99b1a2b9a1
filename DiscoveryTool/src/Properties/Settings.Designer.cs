namespace DiscoveryTool.Properties
{
    /// <summary>
    /// The user-scoped settings of the tool, kept by the settings provider in the user's
    /// user.config and written back by <see cref="global::System.Configuration.ApplicationSettingsBase.Save"/>.
    /// An empty WindowDisplayConfigurationSettings makes LoadSettings use the form's default column widths.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Username
        {
            get { return ((string)(this["Username"])); }
            set { this["Username"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConfirmPassword
        {
            get { return ((string)(this["ConfirmPassword"])); }
            set { this["ConfirmPassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IPv4+IPv6")]
        public string NicGroup
        {
            get { return ((string)(this["NicGroup"])); }
            set { this["NicGroup"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ONVIF")]
        public string SearchProtocol
        {
            get { return ((string)(this["SearchProtocol"])); }
            set { this["SearchProtocol"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ADCi400")]
        public string ForceCGI
        {
            get { return ((string)(this["ForceCGI"])); }
            set { this["ForceCGI"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SearchSubnets
        {
            get { return ((string)(this["SearchSubnets"])); }
            set { this["SearchSubnets"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowDisplayConfigurationSettings
        {
            get { return ((string)(this["WindowDisplayConfigurationSettings"])); }
            set { this["WindowDisplayConfigurationSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int GetSnapshotTimeoutSeconds
        {
            get { return ((int)(this["GetSnapshotTimeoutSeconds"])); }
            set { this["GetSnapshotTimeoutSeconds"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int ScanportListenSeconds
        {
            get { return ((int)(this["ScanportListenSeconds"])); }
            set { this["ScanportListenSeconds"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16")]
        public uint MaxQueryThreads
        {
            get { return ((uint)(this["MaxQueryThreads"])); }
            set { this["MaxQueryThreads"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SearchTTL
        {
            get { return ((int)(this["SearchTTL"])); }
            set { this["SearchTTL"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int DisplayUpdateSeconds
        {
            get { return ((int)(this["DisplayUpdateSeconds"])); }
            set { this["DisplayUpdateSeconds"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int BackgroundProbePaceMinutes
        {
            get { return ((int)(this["BackgroundProbePaceMinutes"])); }
            set { this["BackgroundProbePaceMinutes"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int OnvifSearchSeconds
        {
            get { return ((int)(this["OnvifSearchSeconds"])); }
            set { this["OnvifSearchSeconds"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int httpMethod
        {
            get { return ((int)(this["httpMethod"])); }
            set { this["httpMethod"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Filter
        {
            get { return ((bool)(this["Filter"])); }
            set { this["Filter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PreferIPv6
        {
            get { return ((bool)(this["PreferIPv6"])); }
            set { this["PreferIPv6"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PreferONVIF
        {
            get { return ((bool)(this["PreferONVIF"])); }
            set { this["PreferONVIF"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GroupByProtocol
        {
            get { return ((bool)(this["GroupByProtocol"])); }
            set { this["GroupByProtocol"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastViewedTemplate
        {
            get { return ((string)(this["LastViewedTemplate"])); }
            set { this["LastViewedTemplate"] = value; }
        }
    }
}
