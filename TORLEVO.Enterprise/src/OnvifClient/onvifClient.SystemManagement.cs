/*
 * Wraps the management operations of an ONVIF device service as static methods that return integer
 * status codes. These cover time, scopes, users, factory reset, backup and restore, and logs. Each
 * worker method creates its own device client per call through CreateDeviceClient or its MTOM/DIME
 * variants, makes one remote call, and fills out parameters from the reply. On an exception it
 * logs through Dbg and syslog, rethrows thread aborts, and otherwise maps the exception to a code
 * with ReturnExceptionCode. Overloads are layered: byte-array forms UTF-8-encode text or pack
 * files into one buffer, string forms flatten arrays into '|'-separated text, and array forms do
 * the remote work.
 */
using System;

namespace TORLEVO.Enterprise.OnvifClient {
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;

    public partial class onvifClient {

        /// <summary>
        /// Fetches the current date and time from this device.
        /// </summary>
        /// <param name="nicIpAddress">specifies a particular network interface on a multi-homed workstation</param>
        /// <param name="serviceAddress">Device Service address</param>
        /// <param name="username">Device credentials</param>
        /// <param name="password">Device credentials</param>
        /// <param name="timeZone">Receives the 'ambiguous' POSIX timezone string; adding a '?' or '_' suffix to indicate Local==UTC, or UTC==undefined</param>
        /// <param name="year">Receives the current date (UTC, if available; otherwise Local)</param>
        /// <param name="month">Receives the current date(UTC, if available; otherwise Local)</param>
        /// <param name="day">Receives the current date(UTC, if available; otherwise Local)</param>
        /// <param name="hour">Receives the current time(UTC, if available; otherwise Local)</param>
        /// <param name="minute">Receives the current time(UTC, if available; otherwise Local)</param>
        /// <param name="second">Receives the current time(UTC, if available; otherwise Local)</param>
        /// <param name="usesNtp">Receives a boolean specifying whether or not the device specified in ServiceAddress is configured for manual time updates or for automated time updates using an NTP server.</param>
        /// <param name="usesDst">Receives a boolean specifying whether or not the device specified by the input ServiceAddress parameter is configured for daylight savings time.</param>
        public static int
        FnGetSystemDateAndTime(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string timeZone,
            out int year,
            out int month,
            out int day,
            out int hour,
            out int minute,
            out int second,
            out bool usesNtp,
            out bool usesDst
        ) {
            // Defaults are assigned before the try, so a caller that gets a nonzero code from the
            // catch still reads an empty zone string, zero date fields and false flags instead of
            // unassigned values.
            timeZone = String.Empty;
            year = month = day = hour = minute = second = 0;
            usesNtp = usesDst = false;
            try {
                Dbg.DebugTrace("(..., {0}, ... )", serviceAddress);
                // A fresh device client is built for this single call; nothing is cached between
                // calls, so every invocation pays for client setup again.
                var sysTime = CreateDeviceClient(nicIpAddress, serviceAddress, username, password).GetSystemDateAndTime();
                // Only the NTP enum value sets usesNtp; any other DateTimeType the device reports,
                // including Manual, yields false.
                usesNtp = sysTime.DateTimeType == Onvif.Device.Management.SetDateTimeType.NTP;
                usesDst = sysTime.DaylightSavings;
                bool hasUtc = sysTime.UTCDateTime != null;
                bool hasLocal = sysTime.LocalDateTime != null;
                // A null TimeZone element, a null TZ and an empty TZ string all count as no time
                // zone.
                bool hasTimeZone = (sysTime.TimeZone != null) && !String.IsNullOrEmpty(sysTime.TimeZone.TZ);
                // Needs both timestamps present and all six fields equal. For example, UTC
                // 08:15:30 and local 08:15:30 on the same calendar day give true, while local
                // 09:15:30 gives false because the hours differ.
                bool utc_EQ_local = hasUtc && hasLocal
                    && sysTime.UTCDateTime.Date.Year == sysTime.LocalDateTime.Date.Year
                    && sysTime.UTCDateTime.Date.Month == sysTime.LocalDateTime.Date.Month
                    && sysTime.UTCDateTime.Date.Day == sysTime.LocalDateTime.Date.Day
                    && sysTime.UTCDateTime.Time.Hour == sysTime.LocalDateTime.Time.Hour
                    && sysTime.UTCDateTime.Time.Minute == sysTime.LocalDateTime.Time.Minute
                    && sysTime.UTCDateTime.Time.Second == sysTime.LocalDateTime.Time.Second;
                // This block only writes warning traces of what the device sent. It changes no
                // output, so the suffixes added further down are the only signal of ambiguity the
                // caller receives.
                if (!hasTimeZone || utc_EQ_local) { // then results may be ambiguous
                    Dbg.WarningTrace("GetSystemDateAndTime returned ambiguous answers!");
                    Dbg.WarningTrace(".Time.UsesNTP  = {0}", usesNtp);
                    Dbg.WarningTrace(".Time.UsesDST  = {0}", usesDst);
                    Dbg.WarningTrace(".Timezone.TZ   = {0}", hasTimeZone ? sysTime.TimeZone.TZ : "null");
                    // Each timestamp is traced only when present, because dereferencing a missing
                    // UTCDateTime or LocalDateTime here would throw into the catch and turn a
                    // usable reply into an error code.
                    if (hasUtc) {
                        Dbg.WarningTrace(".UtcDateTime   = {0}-{1}-{2} {3}:{4}:{5}", sysTime.UTCDateTime.Date.Year, sysTime.UTCDateTime.Date.Month, sysTime.UTCDateTime.Date.Day,
                            sysTime.UTCDateTime.Time.Hour, sysTime.UTCDateTime.Time.Minute, sysTime.UTCDateTime.Time.Second);
                    }
                    if (hasLocal) {
                        Dbg.WarningTrace(".LocalDateTime = {0}-{1}-{2} {3}:{4}:{5}", sysTime.LocalDateTime.Date.Year, sysTime.LocalDateTime.Date.Month, sysTime.LocalDateTime.Date.Day,
                            sysTime.LocalDateTime.Time.Hour, sysTime.LocalDateTime.Time.Minute, sysTime.LocalDateTime.Time.Second);
                    }
                }
                // These syslog warnings are independent of the trace block above, so a reply with
                // no zone and no timestamps sends both messages.
                if (!hasTimeZone) {
                    SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, "GetSystemDateAndTime( {0} ) time zone not specified!", serviceAddress);
                }
                if (!hasUtc && !hasLocal) {
                    SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, "GetSystemDateAndTime( {0} ) date and time not specified!", serviceAddress);
                }
                // timeZone holds the raw TZ or "" at this point; the branches below may append one
                // suffix character to it.
                timeZone = hasTimeZone ? sysTime.TimeZone.TZ : "";
                Dbg.DebugTrace(".Timezone.TZ   = {0}", timeZone);
                // UTC is preferred whenever present. The local time is then only traced and used
                // to decide ambiguity, and never copied into the outputs.
                if (hasUtc) {
                    year = sysTime.UTCDateTime.Date.Year;
                    month = sysTime.UTCDateTime.Date.Month;
                    day = sysTime.UTCDateTime.Date.Day;
                    hour = sysTime.UTCDateTime.Time.Hour;
                    minute = sysTime.UTCDateTime.Time.Minute;
                    second = sysTime.UTCDateTime.Time.Second;
                    Dbg.DebugTrace(".UtcDateTime   = {0}-{1}-{2} {3}:{4}:{5}", year, month, day, hour, minute, second);
                    if (hasLocal) {
                        // With both times equal, the zone gets a '?' suffix. A device reporting TZ
                        // "GMT0" yields "GMT0?", and one with no TZ yields just "?".
                        if (utc_EQ_local) {
                            Dbg.WarningTrace("GetSystemDateAndTime returned LocalDateTime == UTCDateTime; AMBIGUOUS unless TZ==UTC");
                            timeZone += "?";
                        }
                        Dbg.DebugTrace(".LocalDateTime = {0}-{1}-{2} {3}:{4}:{5}", sysTime.LocalDateTime.Date.Year, sysTime.LocalDateTime.Date.Month, sysTime.LocalDateTime.Date.Day,
                            sysTime.LocalDateTime.Time.Hour, sysTime.LocalDateTime.Time.Minute, sysTime.LocalDateTime.Time.Second);
                    }
                }
                else if (hasLocal) {
                    // Without UTC, the local time is returned and the zone gets a '_' suffix to
                    // say the fields are local. For example, TZ "CET-1" becomes "CET-1_".
                    timeZone += "_";
                    Dbg.WarningTrace("FnGetSystemDateAndTime returning LocalDateTime, not UTCDateTime.");
                    year = sysTime.LocalDateTime.Date.Year;
                    month = sysTime.LocalDateTime.Date.Month;
                    day = sysTime.LocalDateTime.Date.Day;
                    hour = sysTime.LocalDateTime.Time.Hour;
                    minute = sysTime.LocalDateTime.Time.Minute;
                    second = sysTime.LocalDateTime.Time.Second;
                    Dbg.DebugTrace(".LocalDateTime = {0}-{1}-{2} {3}:{4}:{5}", year, month, day, hour, minute, second);
                }
                else {
                    // Neither timestamp arrived, so the method returns 1 without an exception.
                    // timeZone keeps the TZ already assigned, while every date and time field
                    // stays zero.
                    Dbg.ErrorTrace("FnGetSystemDateAndTime NOT returning LocalDateTime nor UTCDateTime.");
                    return 1;
                }
                return 0;
            }
            catch (Exception e) {
                // Credentials go through DisplayCredentials before logging, and the service
                // address is included so failures from different devices can be told apart.
                Dbg.ReportException(e, "GetSystemDateAndTime: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetSystemDateAndTime( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                // An exception that Dbg.ContainsThreadAbortException flags is rethrown after
                // logging with its original stack, so a thread abort is never turned into a status
                // code.
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                // Every other exception becomes a status code through ReturnExceptionCode, which
                // keeps callers of this integer-returning API free of exceptions.
                return (int)ReturnExceptionCode(e);
            }
        }

        /// <summary>
        /// sets the date and time on this device.
        /// </summary>
        /// <param name="nicIpAddress">specifies a particular network interface on a multi-homed workstation</param>
        /// <param name="serviceAddress">Device management service address</param>
        /// <param name="username">Device credentials</param>
        /// <param name="password">Device credentials</param>
        /// <param name="usesManual">Configures the device for manual or NTP time updates</param>
        /// <param name="usesDst">specifies whether or not the device is configured for daylight savings time.</param>
        /// <param name="timeZone">The POSIX.1 timezone the device is configured for</param>
        /// <param name="year">date (UTC)</param>
        /// <param name="month">date (UTC)</param>
        /// <param name="day">date (UTC)</param>
        /// <param name="hours">time (UTC)</param>
        /// <param name="minutes">time (UTC)</param>
        /// <param name="seconds">time (UTC)</param>
        public static int
        FnSetSystemDateAndTime(
            string nicIpAddress,
            string serviceAddress,
            string username, string password,
            bool usesManual,
            bool usesDst,
            string timeZone,
            int year,
            int month,
            int day,
            int hours,
            int minutes,
            int seconds
        ) {
            try {
                // The client is built before the payload, so a bad address or client setup failure
                // lands in the catch before any request is sent.
                var fooProxy = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // The caller's numbers are copied into the request unchecked, so an out-of-range
                // month or hour reaches the device as-is. Any rejection comes back as a fault
                // handled in the catch.
                var utc = new Onvif.Device.Management.DateTime();
                utc.Date = new Onvif.Device.Management.Date();
                utc.Date.Year = year; utc.Date.Month = month; utc.Date.Day = day;
                utc.Time = new Onvif.Device.Management.Time();
                utc.Time.Hour = hours; utc.Time.Minute = minutes; utc.Time.Second = seconds;
                // The zone string is sent exactly as given, with no removal of the '?' or '_'
                // suffixes that FnGetSystemDateAndTime may append.
                var fooTz = new Onvif.Device.Management.TimeZone();
                fooTz.TZ = timeZone;
                // The trace prints NTP as the negation of usesManual, matching the enum choice
                // made on the next call.
                Dbg.DebugTrace("( NTP={0}, useDST={1}, TZ={2}, UTC={3}-{4}-{5} {6}:{7}:{8} )", !usesManual, usesDst, timeZone, year, month, day, hours, minutes, seconds);
                // usesManual true selects Manual and false selects NTP. The UTC date and time are
                // sent in both cases.
                fooProxy.SetSystemDateAndTime(usesManual ? Onvif.Device.Management.SetDateTimeType.Manual : Onvif.Device.Management.SetDateTimeType.NTP,
                    usesDst, fooTz, utc);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "SetSystemDateAndTime: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetSystemDateAndTime( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnGetScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out byte[] lpScopes
        ) {
            // The empty array covers the moment before the string overload assigns; the final
            // bytes are the UTF-8 encoding of that overload's '|'-separated text.
            lpScopes = new byte[0];
            string scopes;
            // The status code from the string overload is returned unchanged, even when the
            // encoded text is only the "||" terminator left after a failure.
            int rval = FnGetScopes(nicIpAddress, serviceAddress, username, password, out scopes);
            lpScopes = Encoding.UTF8.GetBytes(scopes);
            return rval;
        }

        public static int
        FnGetScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string scopes
        ) {
            string[] tmp;
            int rval = FnGetScopes(nicIpAddress, serviceAddress, username, password, out tmp);
            // Joins entries with '|' and ends with "||". For example, two scopes give "0,a|1,b||",
            // while zero scopes, including after a failure, give just "||".
            scopes = string.Join("|", tmp) + "||";
            return rval;
        }

        public static int
        FnGetScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string[] scopes
        ) {
            // Starts empty so a failure before the reply arrives leaves a zero-length array rather
            // than null for the join in the caller overload.
            scopes = new string[0];
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                var result = foo.GetScopes();
                scopes = new string[result.Length];
                for (int n = 0; n < result.Length; ++n) {
                    // Each entry is prefixed "0," when the device marks the scope Fixed and "1,"
                    // otherwise, so the flag and the scope text travel together in one string.
                    scopes[n] = ((Int32)result[n].ScopeDef == (Int32)Onvif.Device.Management.ScopeDefinition.Fixed ? "0," : "1,")
                        + result[n].ScopeItem;
                }
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "GetScopes: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetScopes( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnSetScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string scopes
        ) {
            var tmp = new List<string>();
            // Splitting on '|' parses the string form from FnGetScopes, where the trailing "||"
            // yields empty pieces that are skipped.
            foreach (var pair in scopes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                // Splitting with a limit of two cuts only at the first comma, so a scope text that
                // itself contains commas stays whole in fld[1].
                var fld = pair.Split(new char[] { ',' }, 2);
                // A piece with no comma is taken as a bare scope and sent unchanged.
                if (fld.Length == 1) {
                    tmp.Add(fld[0]);
                }
                else if (fld[0] == "1") {
                    // Only "1," entries are kept and "0," (Fixed) entries are dropped. For
                    // example, "0,a|1,b||" sends just ["b"]. Any piece whose text before the first
                    // comma is not "1", such as "x,y", is also dropped.
                    tmp.Add(fld[1]);
                }
            }
            // The filtered list is handed to the array overload, which makes the remote call and
            // handles errors.
            return FnSetScopes(nicIpAddress, serviceAddress, username, password, tmp.ToArray());
        }

        public static int
        FnSetScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string[] scopes
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // The whole array goes to the device in one request; no per-scope checks are made
                // here.
                foo.SetScopes(scopes);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "SetScopes: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetScopes( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnAddScope(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string newScope
        ) {
            // A single scope is wrapped in a one-element array so that both entry points share the
            // same remote call and error handling.
            return FnAddScopes(nicIpAddress, serviceAddress, username, password, new string[] { newScope });
        }

        public static int
        FnAddScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string[] newScopes
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                foo.AddScopes(newScopes);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "AddScopes: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                // After a failure every requested scope is traced one per line, so the offending
                // value can be found in the debug output.
                foreach (var s in newScopes) { Dbg.DebugTrace("Scope[] = {0}", s); }
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "AddScopes( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnRemoveScope(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string oldScope
        ) {
            // The scope goes into a local array because the worker takes it by ref. Whatever the
            // proxy leaves in that reference is discarded here.
            string[] oldScopes = new string[] { oldScope };
            return FnRemoveScopes(nicIpAddress, serviceAddress, username, password, ref oldScopes);
        }

        public static int
        FnRemoveScopes(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            ref string[] oldScopes
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // Passed by ref, so any array the proxy assigns back becomes visible to the caller
                // of FnRemoveScopes.
                foo.RemoveScopes(ref oldScopes);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "RemoveScopes: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "RemoveScopes( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnGetUsers(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out byte[] lpUsersList
        ) {
            // Pre-assigned for the out rule; the final value is the UTF-8 encoding of the string
            // form built by the next overload.
            lpUsersList = new byte[0];
            string usersList;
            int rval = FnGetUsers(nicIpAddress, serviceAddress, username, password, out usersList);
            lpUsersList = Encoding.UTF8.GetBytes(usersList);
            return rval;
        }

        public static int
        FnGetUsers(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string usersList
        ) {
            usersList = String.Empty;
            KeyValuePair<string, string>[] tmp;
            int rval = FnGetUsers(nicIpAddress, serviceAddress, username, password, out tmp);
            // The null guard leaves usersList as "" if no array came back. Otherwise the text
            // always ends with an extra '|'.
            if (tmp != null) {
                foreach (var pair in tmp) {
                    // Each user becomes "name,level|" and a final '|' is added. For example, two
                    // users give "u1,0|u2,2||", and none give "|".
                    usersList += pair.Key + "," + pair.Value + "|";
                }
                usersList += "|";
            }
            return rval;
        }

        public static int
        FnGetUsers(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out KeyValuePair<string, string>[] usersList
        ) {
            usersList = new KeyValuePair<string, string>[0];
            #region  Track transaction duration
            // The start time is taken before the client is created, so the reported duration
            // covers both client setup and the remote call.
            DateTime stime = DateTime.Now;
            #endregion
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                Onvif.Device.Management.User[] users = null;
                // TimeThis brackets only the GetUsers request, separate from the wider duration
                // measured around it.
                using (new TimeThis("GetUsers()")) {
                    users = foo.GetUsers();
                }
                #region  Track transaction duration
                TimeSpan tm = DateTime.Now - stime;
                int tot = (int)tm.TotalMilliseconds;
                // Milliseconds are split into seconds and a zero-padded remainder. For example,
                // 2345 ms prints as "2.345".
                Dbg.DebugTrace("transaction duration      : {0}.{1:000}", tot / 1000, tot % 1000);
                #endregion
                var list = new List<KeyValuePair<string, string>>();
                for (int n = 0; n < users.Length; ++n) {
                    // The level is stored as the numeric value of the UserLevel enum in text form,
                    // so callers get "0", "1" and so on rather than the enum names.
                    list.Add(new KeyValuePair<string, string>(users[n].Username, ((Int32)users[n].UserLevel).ToString()));
                }
                usersList = list.ToArray();
                return 0;
            }
            catch (Exception e) {
                #region  Track transaction duration
                // On failure the elapsed time up to the exception is still traced, to show whether
                // the call failed quickly or after a long wait.
                DateTime stime2 = DateTime.Now;
                Dbg.DebugTrace("after transaction failure : {0}", stime2.ToString("yyyy.MM.dd.hh.mm.ss.fff"));
                TimeSpan tm = stime2 - stime;
                int tot = (int)tm.TotalMilliseconds;
                Dbg.DebugTrace("transaction duration      : {0}.{1:000}", tot / 1000, tot % 1000);
                #endregion
                Dbg.ReportException(e, "GetUsers: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetUsers( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnCreateUser(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string newUsername,
            string newPassword,
            int newLevel
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // The new account goes out as a one-element User array because the device call
                // takes a list.
                var users = new Onvif.Device.Management.User[1];
                users[0] = new Onvif.Device.Management.User();
                users[0].Username = newUsername;
                users[0].Password = newPassword;
                // newLevel is cast straight to UserLevel, so its meaning follows that enum's
                // numeric values; no range check is made here.
                users[0].UserLevel = (Onvif.Device.Management.UserLevel)newLevel;
                foo.CreateUsers(users);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "CreateUser: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "CreateUser( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnDeleteUser(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string oldUsername
        ) {
            // One name is wrapped in an array so the single and batch forms share one remote call
            // and one error path.
            return FnDeleteUser(nicIpAddress, serviceAddress, username, password, new string[] { oldUsername });
        }

        public static int
        FnDeleteUser(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string[] oldUsernames
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // All names go in one request, so the device accepts or rejects them as a single
                // operation.
                foo.DeleteUsers(oldUsernames);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "DeleteUser: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "DeleteUser( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnSetUser(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            string oldUsername,
            string newPassword,
            int newLevel
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                var users = new Onvif.Device.Management.User[1];
                users[0] = new Onvif.Device.Management.User();
                // The account to change is picked by oldUsername. Its password and level are both
                // replaced, so callers must pass the current values of any field meant to stay the
                // same.
                users[0].Username = oldUsername;
                users[0].Password = newPassword;
                users[0].UserLevel = (Onvif.Device.Management.UserLevel)newLevel;
                foo.SetUser(users);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "SetUser: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetUser( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnSystemFactoryDefault(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int softReset
        ) {
            try {
                var foo = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // softReset is cast directly to FactoryDefaultType, so the integer's effect
                // follows that enum's numeric values.
                foo.SetSystemFactoryDefault((Onvif.Device.Management.FactoryDefaultType)softReset);
                return 0;
            }
            catch (Exception e) {
                Dbg.ReportException(e, "SetSystemFactoryDefault: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetSystemFactoryDefault( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        /// <summary>
        /// Fetch the device's configuration data so that it may be restored later.
        /// </summary>
        /// <param name="nicIpAddress">specifies a particular network interface on a multi-homed workstation</param>
        /// <param name="serviceAddress">Device service address</param>
        /// <param name="username">device credentials</param>
        /// <param name="password">device credentials</param>
        /// <param name="maxFileBuffer">unimplemented</param>
        /// <param name="ptrBackupFiles">backup data, suitable for later restoration</param>
        /// <param name="numBytes">total size of backup data</param>
        /// <param name="lpMessage">explanatory message</param>
        public static int
        FnGetSystemBackup(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int maxFileBuffer,
            out byte[] ptrBackupFiles,
            out int numBytes,
            out byte[] lpMessage
        ) {
            // Outputs are pre-assigned, but all of them are reassigned below whatever status the
            // inner call returns.
            ptrBackupFiles = new byte[0];
            numBytes = 0;
            lpMessage = new byte[0];
            OnvifBackupFile[] backupFiles = new OnvifBackupFile[0];
            string message;

            // A failed inner call leaves backupFiles empty, so numBytes ends up 0 and the buffer
            // has zero length while the message carries the error text.
            int retval = FnGetSystemBackup(nicIpAddress, serviceAddress, username, password, out backupFiles, out message);

            numBytes = 0;
            // First pass: sums each file's packed size, so the buffer can be allocated once at its
            // exact final length.
            foreach (OnvifBackupFile file in backupFiles) {
                numBytes += file.CountPackedBytes();
            }
            ptrBackupFiles = new byte[numBytes];
            int offset = 0;
            // Second pass: packs the files back to back, advancing by the same CountPackedBytes
            // values used for sizing, so the offsets and the total agree.
            foreach (OnvifBackupFile file in backupFiles) {
                file.PackTo(ptrBackupFiles, offset);
                offset += file.CountPackedBytes();
            }

            // The message is UTF-8 encoded. It holds a file-count sentence on success or the
            // exception text on failure.
            lpMessage = Encoding.UTF8.GetBytes(message);
            return retval;
        }

        public static int
        FnGetSystemBackup(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out OnvifBackupFile[] backupFiles,
            out string message
        ) {
            backupFiles = new OnvifBackupFile[0];
            message = String.Empty;
            try {
                // The MTOM client returns file contents as attachments. The side channel is taken
                // from this client before the call so the attachments can be looked up afterward.
                var foo = CreateMtomDeviceClient(nicIpAddress, serviceAddress, username, password);
                var sideChannel = SideChannelController(foo);
                var attachmentData = foo.GetSystemBackup();
                // A null reply is turned into an ActionNotSupported fault, so it takes the same
                // catch path and code mapping as a fault sent by the device.
                if (attachmentData == null) {
                    Dbg.AlwaysWriteLine("{0}: error: GetSystemBackup() returned NULL!", Dbg.CurrentLocation);
                    throw new System.ServiceModel.FaultException(
                        "The requested action is optional and is not implemented by the device. (presumed)",
                        new System.ServiceModel.FaultCode("Receiver", new System.ServiceModel.FaultCode("ActionNotSupported")),
                        "http://www.onvif.org/ver10/device/wsdl/GetSystemBackup"
                    );
                }
                // Pluralises by count. For example, 1 gives "Retrieved 1 file" and 3 gives
                // "Retrieved 3 files".
                message = String.Format("Retrieved {0} file{1}", attachmentData.Length, 1 == attachmentData.Length ? "" : "s");
                backupFiles = new OnvifBackupFile[attachmentData.Length];
                for (int i = 0; i < attachmentData.Length; ++i) {
                    backupFiles[i] = new OnvifBackupFile();
                    // When no attachment is resolved for an entry, that slot keeps a default
                    // OnvifBackupFile, and it is still counted and packed by the byte-array
                    // caller.
                    var attachment = AttachmentFromAttachmentData(attachmentData[i], sideChannel);
                    if (attachment != null) {
                        backupFiles[i].FileId = attachment.ContentID;
                        backupFiles[i].FileType = attachment.ContentType;
                        backupFiles[i].FileData = attachment.Contents;
                    }
                }
                return 0;
            }
            catch (Exception e) {
                message = e.Message;
                Dbg.ReportException(e, "GetSystemBackup: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetSystemBackup( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        /// <summary>
        /// Restore device from a backup made previously.
        /// </summary>
        /// <param name="nicIpAddress">specifies a particular network interface on a multi-homed workstation</param>
        /// <param name="serviceAddress">Device URL</param>
        /// <param name="username">Device credentials</param>
        /// <param name="password">Device credentials</param>
        /// <param name="numFileBytes">Config data size</param>
        /// <param name="ptrBackupFiles">Config data</param>
        /// <param name="lpMessage">Explicative text</param>
        /// <returns>!0 == error</returns>
        public static int
        FnRestoreSystem(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int numFileBytes,
            byte[] ptrBackupFiles,
            out byte[] lpMessage
        ) {
            // The byte buffer is parsed into files here; only the inner overload talks to the
            // device.
            lpMessage = new byte[0];
            var files = new List<OnvifBackupFile>();
            int offset = 0;
            // Unpacks files one after another until the running offset reaches numFileBytes, so
            // the byte count, not the array length, bounds the loop.
            while (offset < numFileBytes) {
                OnvifBackupFile file = new OnvifBackupFile();
                int consumed = file.UnpackFrom(ptrBackupFiles, offset);
                // A non-positive count means no progress, so the loop stops and the files parsed
                // so far are still sent to the device.
                if (consumed <= 0) {
                    Dbg.AlwaysWriteLine(
                        "{0}: error: FnRestoreSystem: OnvifBackupFile.UnpackFrom(...) parsed {1} bytes!",
                        Dbg.CurrentLocation,
                        consumed
                    );
                    break;
                }
                offset += consumed;
                files.Add(file);
            }
            string message;
            // The returned code comes only from the restore call. An early parse stop does not
            // change it, apart from the error line written above.
            int retval = FnRestoreSystem(nicIpAddress, serviceAddress, username, password, files.ToArray(), out message);

            lpMessage = Encoding.UTF8.GetBytes(message);
            return retval;
        }

        public static int
        FnRestoreSystem(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            OnvifBackupFile[] backupFiles,
            out string message
        ) {
            // A null array is treated as empty, so the device receives a restore request with zero
            // files.
            if (backupFiles == null) {
                backupFiles = new OnvifBackupFile[0];
            }
            message = String.Empty;
            try {
                // The restore request goes through a DIME client, with file contents carried as
                // attachments on its side channel.
                var foo = CreateDimeDeviceClient(nicIpAddress, serviceAddress, username, password);
                var sideChannel = SideChannelController(foo);
                var attachmentData = new Onvif.Device.Management.BackupFile[backupFiles.Length];
                // The success message is set before sending; if the call throws, the catch
                // overwrites it with the exception text.
                message = String.Format("Stored {0} file{1}", attachmentData.Length, 1 == attachmentData.Length ? "" : "s");
                for (int i = 0; i < backupFiles.Length; ++i) {
                    attachmentData[i] = new Onvif.Device.Management.BackupFile();
                    attachmentData[i].Data = new Onvif.Device.Management.AttachmentData();
                    attachmentData[i].Data.contentType = backupFiles[i].FileType;
                    attachmentData[i].Data.Include = new Onvif.Device.Management.Include();
                    // Each file gets a fresh content id of "cid:" plus a GUID's 32 hex digits with
                    // no dashes. The FileId stored in the backup is not reused.
                    attachmentData[i].Data.Include.href = "cid:" + System.Guid.NewGuid().ToString().Replace("-", "");
                }
                // Attachments are added under the same href and content type as the request
                // entries, and before RestoreSystem runs, so the device can match each reference
                // to its payload.
                for (int i = 0; i < attachmentData.Length; ++i) {
                    sideChannel.Attachments.Add(new Utilities.Attachment(attachmentData[i].Data.Include.href, attachmentData[i].Data.contentType, backupFiles[i].FileData));
                }
                foo.RestoreSystem(attachmentData);
                return 0;
            }
            catch (Exception e) {
                message = e.Message;
                Dbg.ReportException(e, "RestoreSystem: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "RestoreSystem( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e);
            }
        }

        public static int
        FnGetSystemLog(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int whichLog,
            int maxLogSize,
            out byte[] ptrLogData,
            out int numBytes,
            out byte[] lpMessage
        ) {
            ptrLogData = new byte[0];
            numBytes = 0;
            lpMessage = new byte[0];
            OnvifMixedFile logFile;
            string message;

            // Whatever the status, logFile is non-null, because the inner overload assigns it
            // before its try, so packing below cannot hit null.
            int retval = FnGetSystemLog(nicIpAddress, serviceAddress, username, password, whichLog, out logFile, out message);

            // numBytes is the packed size of the file, which is also computed for an empty file
            // after a failure.
            numBytes = logFile.CountPackedBytes();
            ptrLogData = new byte[numBytes];
            logFile.PackTo(ptrLogData, 0);

            lpMessage = Encoding.UTF8.GetBytes(message);
            return retval;
        }

        public static int
        FnGetSystemLog(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int whichLog,
            out OnvifMixedFile logFile,
            out string message
        ) {
            // The log file starts as an empty object, so the byte-array caller can always pack it
            // even when this method fails.
            logFile = new OnvifMixedFile();
            message = String.Empty;
            try {
                var foo = CreateMtomDeviceClient(nicIpAddress, serviceAddress, username, password);
                var sideChannel = SideChannelController(foo);
                // whichLog is cast directly to SystemLogType; the message below names log 0
                // "System" and any other value "Access".
                var theData = foo.GetSystemLog((Onvif.Device.Management.SystemLogType)whichLog);
                // As with the backup call, a null reply becomes an ActionNotSupported fault so it
                // goes through the common catch.
                if (theData == null) {
                    Dbg.AlwaysWriteLine("{0}: error: GetSystemLog({1}) returned NULL!", Dbg.CurrentLocation, whichLog);
                    throw new System.ServiceModel.FaultException(
                        "The requested action is optional and is not implemented by the device. (presumed)",
                        new System.ServiceModel.FaultCode("Receiver", new System.ServiceModel.FaultCode("ActionNotSupported")),
                        "http://www.onvif.org/ver10/device/wsdl/GetSystemLog"
                    );
                }
                var attachment = AttachmentFromAttachmentData(theData, sideChannel);
                if (attachment != null) {
                    message = String.Format("Successfully retrieved {0} Log file.", (0 == whichLog) ? "System" : "Access");
                }
                else {
                    // No attachment could be built from the reply, so this returns 1 without an
                    // exception, leaving logFile empty and the message explaining why.
                    message = "error: the returned SystemLog contains neither a .Binary nor a .String component.";
                    return 1;
                }
                // The attachment's content id, type and bytes are copied into the returned file.
                logFile.FileId = attachment.ContentID;
                logFile.FileType = attachment.ContentType;
                logFile.FileData = attachment.Contents;
                return 0;
            }
            catch (Exception e) {
                message = e.Message;
                Dbg.ReportException(e, "GetSystemLog: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetSystemLog( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return (int)ReturnExceptionCode(e); ;
            }
        }

        public static int
        FnGetSystemLogs(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out OnvifMixedFile[] logFiles,
            out string message
        ) {
            // Slot 0 receives the System log and slot 1 the Access log. Each slot is filled by a
            // separate remote call with its own client.
            logFiles = new OnvifMixedFile[2];
            message = String.Empty;
            string message1;
            string message2;
            int rval1, rval2;
            rval1 = FnGetSystemLog(nicIpAddress, serviceAddress, username, password, (int)Onvif.Device.Management.SystemLogType.System, out logFiles[0], out message1);
            rval2 = FnGetSystemLog(nicIpAddress, serviceAddress, username, password, (int)Onvif.Device.Management.SystemLogType.Access, out logFiles[1], out message2);
            // Both messages are always joined with a newline, including any error text from either
            // call.
            message = message1 + Environment.NewLine + message2;
            // Returns the smaller of the two codes. For example, 0 from one call and 5 from the
            // other give 0.
            return Math.Min(rval1, rval2);
        }

        public static int
        FnGetSystemSupportInformation(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int maxFileSize,
            out byte[] ptrFileData,
            out int numBytes,
            out byte[] lpMessage
        ) {
            ptrFileData = new byte[0];
            numBytes = 0;
            lpMessage = new byte[0];
            OnvifMixedFile logFile;
            string message;

            // Same pattern as the log wrapper: the inner overload fills a file and a message, and
            // this one packs and encodes them.
            int retval = FnGetSystemSupportInformation(nicIpAddress, serviceAddress, username, password, out logFile, out message);

            // The buffer is sized from CountPackedBytes and filled from offset 0, so numBytes
            // always equals the buffer's length.
            numBytes = logFile.CountPackedBytes();
            ptrFileData = new byte[numBytes];
            logFile.PackTo(ptrFileData, 0);

            // The message is UTF-8 encoded for the caller, and the inner status code is returned
            // unchanged.
            lpMessage = Encoding.UTF8.GetBytes(message);
            return retval;
        }
    }
}
