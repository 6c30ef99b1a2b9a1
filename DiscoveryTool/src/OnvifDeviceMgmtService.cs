/*
 * Talks to one ONVIF device's device-management service at a time and turns each library call into
 * device state or a simple result code. Every public method resolves the service address with
 * ServiceAddressOf, then runs the library call through Call, which holds the device's optional ARP
 * lock and traces non-zero codes. GetDeviceInfo first lets DetermineSecurity find credentials the
 * device accepts and stores them on the device. Every later read and write authenticates with
 * device.Username and device.Password, so that read must come first for a new device. The master
 * credentials given to the constructor are the only state an instance keeps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Xml;
using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;

namespace DiscoveryTool
{
    /// <summary>
    /// Wraps the ONVIF device management calls for one device. Every call goes to the device's
    /// device service through its own NIC with the credentials the device holds; only
    /// DetermineSecurity tries other credentials (override, master, default, none). Results are
    /// stored in the device as the callers read them afterwards.
    /// </summary>
    internal class OnvifDeviceMgmtService
    {
        /// <summary>
        /// Start of the ONVIF name scope: SetFriendlyName drops any configurable scope that begins
        /// with it and appends a fresh one.
        /// </summary>
        private const string FriendlyNameScopePrefix = "onvif://www.onvif.org/name/";

        /// <summary>
        /// DetermineSecurity tries the master credentials after a device's own override, and only
        /// when masterUsername is not empty.
        /// </summary>
        private string masterUsername;
        private string masterPassword;

        public OnvifDeviceMgmtService(string masterUsername, string masterPassword)
        {
            this.masterUsername = masterUsername;
            this.masterPassword = masterPassword;
        }

        #region helpers
        /// <summary>
        /// The device service address: the stored device-management address, else the address
        /// the device answered discovery on.
        /// </summary>
        private static string ServiceAddressOf(OnvifDevice device)
        {
            // Most public methods come through here, so a null device fails at once with
            // ArgumentNullException rather than with a null reference deeper in.
            if (null == device)
            {
                throw new ArgumentNullException("device");
            }
            string address = device.DevMgmtServiceAddress;
            // The capabilities read in GetDeviceInfo overwrites DevMgmtServiceAddress, so after a
            // successful read this returns the address the device reported for its device service.
            return string.IsNullOrEmpty(address) ? device.ServiceAddress : address;
        }

        /// <summary>
        /// Runs one library call under the device's optional ARP lock and logs a non-zero result.
        /// </summary>
        private static int Call(OnvifDevice device, string what, Func<int> call)
        {
            // The lock is disposed as soon as the call returns, before the trace, so logging never
            // lengthens the time it is held.
            int result;
            using (new DiscoveryHelper.OptionalArpTableLock(device))
            {
                result = System.Threading.Tasks.Task.Run(call).GetAwaiter().GetResult(); // Mono: a WCF call on the UI thread can wait on its SynchronizationContext until it times out
            }
            // Every library call reports 0 for success; any other code is traced with the call
            // name and device, then passed back unchanged for the caller to map.
            if (0 != result)
            {
                Dbg.ErrorTrace("{0}( {1} ) == {2}", what, device, result);
            }
            return result;
        }

        /// <summary>
        /// The prefix length to send: an IPv4 mask is converted, an IPv6 prefix is given as a
        /// number.
        /// </summary>
        private static int PrefixLengthOf(string subnetMask)
        {
            int prefixLength;
            if (int.TryParse(subnetMask, out prefixLength))
            {
                return prefixLength;
            }
            return DiscoveryHelper.GetPrefixLengthFromSubnetMask(subnetMask);
        }

        /// <summary>
        /// The network interface token of the device's current address, read from the device when
        /// not yet known.
        /// </summary>
        private static string NetworkTokenOf(string nicAddress, string serviceAddress, string username, string password, string knownToken)
        {
            // A token already cached on the device saves a round trip; the interface is read again
            // only when the token is missing.
            if (!string.IsNullOrEmpty(knownToken))
            {
                return knownToken;
            }
            string token, mac, ip;
            bool isDhcp;
            int prefixLength;
            // The result code of this read is not looked at; the token returned is whatever the
            // call left in it.
            onvifClient.FnGetNetworkInfo(nicAddress, serviceAddress, username, password, out token, out mac, out ip, out isDhcp, out prefixLength);
            return token;
        }

        /// <summary>
        /// Codes other than the three listed fall back to the failure the caller passes, so the
        /// same unknown code, e.g. 1, becomes NtpFailure in SetNtp and DateTimeFailure in
        /// SetDateTime.
        /// </summary>
        private static TimeConfigurationResult TimeResult(int code, TimeConfigurationResult failure)
        {
            switch (code)
            {
                case 0: return TimeConfigurationResult.Success;
                case 2: return TimeConfigurationResult.InvalidUsernamePassword; // NotAuthorized
                case 4: return TimeConfigurationResult.TimeZoneNotSupported;    // InvalidTimezone
                default: return failure;
            }
        }

        /// <summary>
        /// The ONVIF device service of a device given as configuration info: its known address, else
        /// the standard path on its address and port.
        /// </summary>
        private static string ServiceAddressOf(DeviceConfigurationInfo device)
        {
            // A service address already known for the configuration info is used as is; only
            // otherwise is one built from the IP address and port.
            if (!string.IsNullOrEmpty(device.ServiceAddress))
            {
                return device.ServiceAddress;
            }
            // An IPv6 address is wrapped in brackets so its colons are not read as the port
            // separator in the URL.
            string host = NetUtilities.IsIPv6(device.IpAddress) ? "[" + NetUtilities.RemoveWindowsIPAddressDecorations(device.IpAddress) + "]" : device.IpAddress;
            // A port of 0 means none was recorded and falls back to 80; a host with port 8080
            // keeps 8080, followed by the standard device service path.
            return string.Format("http://{0}:{1}/onvif/device_service", host, 0 == device.PortNumber ? 80 : device.PortNumber);
        }
        #endregion helpers

        #region security and device information
        /// <summary>
        /// Finds the credentials the device accepts by asking for its device information: first
        /// the override credentials the user gave the device, then the master, then the default
        /// ones, finally none at all. Stops early when the device cannot be reached.
        /// </summary>
        public bool DetermineSecurity(OnvifDevice device, out SecurityType securityType, out UserInfo secureUser, out DeviceInfoSummary summary)
        {
            // The out values are set before any call, so a false return still gives the caller
            // Unknown security and empty, non-null info objects.
            securityType = SecurityType.Unknown;
            secureUser = new UserInfo();
            summary = new DeviceInfoSummary();

            var candidates = new List<Tuple<SecurityType, string, string>>();
            // The device's own credentials come first, but only when the user marked them as an
            // override and gave a username.
            if (SecurityType.OverriddenCredentials == device.SecurityType && !string.IsNullOrEmpty(device.Username))
            {
                candidates.Add(Tuple.Create(SecurityType.OverriddenCredentials, device.Username, device.Password));
            }
            if (!string.IsNullOrEmpty(masterUsername))
            {
                candidates.Add(Tuple.Create(SecurityType.MasterCredentials, masterUsername, masterPassword));
            }
            // Two fixed default pairs follow, both recorded as DefaultCredentials, so a match on
            // either gives the same security type.
            candidates.Add(Tuple.Create(SecurityType.DefaultCredentials, OnvifControl.ADOnvifUsername, OnvifControl.ADOnvifPassword));
            candidates.Add(Tuple.Create(SecurityType.DefaultCredentials, OnvifControl.ADOnvifMelralinUsername, OnvifControl.ADOnvifMelralinPassword));
            // The last try sends empty credentials, which finds devices that answer without
            // authentication and records SecurityType.None.
            candidates.Add(Tuple.Create(SecurityType.None, string.Empty, string.Empty));

            // The address is resolved once and reused for every candidate.
            string serviceAddress = ServiceAddressOf(device);
            foreach (var candidate in candidates)
            {
                // Out parameters cannot be captured by a lambda, so the call writes into these
                // locals. They are initialized because the compiler cannot tell the lambda ran,
                // and they are copied into summary only when this candidate succeeds.
                string model = null, firmwareVersion = null, serialNumber = null, hardwareId = null, manufacturer = null;
                int result = Call(device, "GetDeviceInformation", () => onvifClient.FnDevMgmntGetDeviceInfo(device.SubnetIpAddress, serviceAddress,
                    candidate.Item2, candidate.Item3, out model, out firmwareVersion, out serialNumber, out hardwareId, out manufacturer));
                if (0 == result)
                {
                    Dbg.DebugTrace("( {0} ) == {1} as {2}", device, candidate.Item1, candidate.Item2);
                    securityType = candidate.Item1;
                    secureUser.Name = candidate.Item2;
                    secureUser.Password = candidate.Item3;
                    summary.Model = model;
                    summary.FirmwareVersion = firmwareVersion;
                    summary.SerialNumber = serialNumber;
                    summary.HardwareID = hardwareId;
                    summary.Manufacturer = manufacturer;
                    return true;
                }

                // Any other failure, such as a rejected login, moves on to the next candidate. A
                // missing endpoint or a timeout would fail alike for every candidate, so the loop
                // stops and the method returns false.
                Exception why = onvifClient.MostRecentException;
                if (why is EndpointNotFoundException || why is TimeoutException)
                {
                    Dbg.WarningTrace("( {0} ) unreachable: {1}", device, why.Message);
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the device from a discovery answer and reads everything about it. The device is
        /// returned even when the reading failed (InformationObtained tells).
        /// </summary>
        public OnvifDevice GetDeviceInfo(EndpointDiscoveryMetadata edm, string searchNIC)
        {
            // A failure in the OnvifDevice constructor leaves device null, so callers can get null
            // back; a failure after construction returns the partly filled device.
            OnvifDevice device = null;
            try
            {
                device = new OnvifDevice(edm, searchNIC);
                GetDeviceInfo(device.UrnUuid, device.SubnetIpAddress, device, device.ServiceAddress);
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetDeviceInfo( {0}, {1} )", null == edm ? null : edm.Address, searchNIC);
                // A thread abort is rethrown so that aborting a discovery thread is not swallowed
                // by the report-and-continue handling.
                if (Dbg.ContainsThreadAbortException(ex)) { throw; }
            }
            return device;
        }

        /// <summary>
        /// Reads the device through the service at xAddress: credentials and identity, services
        /// and capabilities, system URIs, network, hostname and time.
        /// </summary>
        public bool GetDeviceInfo(string urnUuid, string nicIpAddress, OnvifDevice theDevice, string xAddress)
        {
            if (null == theDevice) { throw new ArgumentNullException("theDevice"); }
            // A caller-given address is recorded only when none is known yet, so it never replaces
            // an address learned earlier.
            if (!string.IsNullOrEmpty(xAddress) && string.IsNullOrEmpty(theDevice.DevMgmtServiceAddress))
            {
                theDevice.DevMgmtServiceAddress = xAddress;
            }
            // The NIC address already on the device is kept; nicIpAddress only fills it when it is
            // empty.
            if (string.IsNullOrEmpty(theDevice.SubnetIpAddress))
            {
                theDevice.SubnetIpAddress = nicIpAddress;
            }
            Dbg.DebugTrace("( {0}, {1}, {2}, {3} )", urnUuid, nicIpAddress, theDevice, xAddress);

            SecurityType securityType;
            UserInfo secureUser;
            DeviceInfoSummary summary;
            // Without accepted credentials nothing else can be read, so the device is marked
            // Unknown and not obtained, and false is returned with the other fields untouched.
            if (!DetermineSecurity(theDevice, out securityType, out secureUser, out summary))
            {
                theDevice.SecurityType = SecurityType.Unknown;
                theDevice.InformationObtained = false;
                return false;
            }
            theDevice.SecurityType = securityType;
            // Only master and default matches have a credentials type of their own; an override or
            // no-authentication match maps to UnknownCredentials. A device that accepts the master
            // pair gets MasterCredentials for both.
            theDevice.CredentialsType = SecurityType.MasterCredentials == securityType ? CredentialsType.MasterCredentials
                : SecurityType.DefaultCredentials == securityType ? CredentialsType.DefaultCredentials : CredentialsType.UnknownCredentials;
            theDevice.Username = secureUser.Name;
            theDevice.Password = secureUser.Password;
            theDevice.Model = summary.Model;
            theDevice.FirmwareVersion = summary.FirmwareVersion;
            theDevice.SerialNumber = summary.SerialNumber;
            theDevice.HardwareID = summary.HardwareID;
            theDevice.Manufacturer = summary.Manufacturer;
            // iAPI version and authentication, found as for a CGI camera; a camera that answers no iAPI has none.
            if (!MelralinControl.ProbeAuthentication(theDevice) || Authentication.Unknown == theDevice.Authentication)
            {
                // A failed probe or an authentication still Unknown after it marks the device as
                // having no iAPI; otherwise IAPIVersion is not changed here.
                theDevice.IAPIVersion = IAPIType.UnSupported;
            }

            // The credentials and NIC are copied into locals after being stored, so every read
            // below uses the pair DetermineSecurity just accepted.
            string nic = theDevice.SubnetIpAddress;
            string user = theDevice.Username, pass = theDevice.Password;
            // With no xAddress the stored address is used, and ServiceAddressOf prefers
            // DevMgmtServiceAddress, which may have been set from xAddress just above.
            string service = string.IsNullOrEmpty(xAddress) ? ServiceAddressOf(theDevice) : xAddress;

            ReadOnlyCollection<KeyValuePair<string, string>> capabilities = null;
            string devAddress = null, ptzAddress = null, mediaAddress = null;
            if (0 == Call(theDevice, "GetCapabilities", () => onvifClient.FnGetCapabilitiesAndServices(nic, service, user, pass, out capabilities, out devAddress, out ptzAddress, out mediaAddress)))
            {
                // The capabilities are copied into a new list before wrapping, so the device holds
                // its own read-only view rather than the collection the library returned.
                List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>(capabilities);
                theDevice.Capabilities = list.AsReadOnly();
                theDevice.DevMgmtServiceAddress = devAddress;
                theDevice.MediaServiceAddress = mediaAddress;
                theDevice.PtzServiceAddress = ptzAddress;
                // The address is resolved again so the reads below go to the device-management
                // address the device reported; if that is empty, ServiceAddressOf falls back to
                // the discovery address, not to xAddress.
                service = ServiceAddressOf(theDevice);
            }

            // System URIs (ONVIF 2.0): kept as capabilities "SystemUri.*" for the maintenance jobs.
            if (theDevice.SupportsProtocolVersion(2.0))
            {
                string supportInfoUri = null, systemBackupUri = null, systemLogUris = string.Empty;
                if (0 == Call(theDevice, "GetSystemUris", () => onvifClient.FnGetSystemUris(nic, service, user, pass, out supportInfoUri, out systemBackupUri, out systemLogUris)))
                {
                    theDevice.SetCapability("SystemUri.SupportInformation", supportInfoUri);
                    theDevice.SetCapability("SystemUri.SystemBackup", systemBackupUri);
                    // Log URIs come as space-separated "type=uri" pairs; e.g. "System=uriA
                    // Access=uriB" yields the capabilities "SystemUri.Logs.System" and
                    // "SystemUri.Logs.Access".
                    foreach (string typeAndUri in systemLogUris.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = typeAndUri.IndexOf('=');
                        // A pair without '=', or with '=' first and so with no type, is skipped.
                        if (0 < eq)
                        {
                            theDevice.SetCapability("SystemUri.Logs." + typeAndUri.Substring(0, eq), typeAndUri.Substring(eq + 1));
                        }
                    }
                }
            }

            // Each read below stands alone: a failure is only traced by Call, the matching fields
            // keep their earlier values, and the method goes on.
            string token = null, mac = null, ip = null;
            bool isDhcp = false;
            int prefixLength = 0;
            if (0 == Call(theDevice, "GetNetworkInterfaces", () => onvifClient.FnGetNetworkInfo(nic, service, user, pass, out token, out mac, out ip, out isDhcp, out prefixLength)))
            {
                theDevice.NetworkIfToken = token;
                theDevice.UsesDhcp = isDhcp ? BooleanFlag.True : BooleanFlag.False;
                // DHCP support is taken from the interface read succeeding at all, whatever isDhcp
                // said.
                theDevice.DhcpSupported = true;
                // The prefix length is turned back into a mask in the address family of the
                // reported IP, so an IPv4 interface and an IPv6 one get masks of their own kind.
                theDevice.SubnetMask = DiscoveryHelper.GetSubnetMaskFromPrefixLength(prefixLength, NetUtilities.IsIPv6(ip));
                // A MAC address already known is kept; the reported one only fills a gap, in the
                // helper's human-readable form.
                if (string.IsNullOrEmpty(theDevice.MacAddress) && !string.IsNullOrEmpty(mac))
                {
                    theDevice.MacAddress = NetUtilities.MacAddressInHumanFormat(mac);
                }
            }

            string gateway = null;
            if (0 == Call(theDevice, "GetNetworkDefaultGateway", () => onvifClient.FnGetDefaultGateway(nic, service, user, pass, out gateway)))
            {
                theDevice.DefaultGateway = gateway;
            }

            string dns = null;
            bool dnsDhcp = false;
            if (0 == Call(theDevice, "GetDNS", () => onvifClient.FnGetDns(nic, service, user, pass, out dns, out dnsDhcp)))
            {
                theDevice.DnsIpAddress = dns;
                theDevice.DnsUsesDhcp = dnsDhcp;
            }

            // GetHostname returns an empty string on failure, so a failed read never wipes a
            // hostname already stored.
            string hostname = GetHostname(theDevice);
            if (!string.IsNullOrEmpty(hostname))
            {
                theDevice.Hostname = hostname;
            }

            // The time read's result is not checked; a failure leaves the time fields as they were
            // and does not change the return value.
            GetTimeInfo(theDevice);

            // Reaching this point means credentials worked, so the device counts as read even when
            // some of the reads above failed.
            theDevice.InformationObtained = true;
            theDevice.CommunicationSuccessful();
            return true;
        }

        /// <summary>
        /// Reads the device again through its current service address.
        /// </summary>
        public bool UpdateDeviceInfo(OnvifDevice device)
        {
            // The full read also runs DetermineSecurity again, so credentials changed on the
            // device are found anew, with the override tried first when set.
            return GetDeviceInfo(device.UrnUuid, device.SubnetIpAddress, device, ServiceAddressOf(device));
        }
        #endregion security and device information

        #region date and time
        /// <summary>
        /// Reads date, time, time zone and NTP settings into the device.
        /// </summary>
        public bool GetTimeInfo(OnvifDevice device)
        {
            // Authenticates with the credentials already stored on the device; it does not look
            // for working ones itself.
            string service = ServiceAddressOf(device);
            string timeZone = string.Empty;
            int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
            bool usesNtp = false, usesDst = false;
            int result = Call(device, "GetSystemDateAndTime", () => onvifClient.FnGetSystemDateAndTime(device.SubnetIpAddress, service, device.Username, device.Password,
                out timeZone, out year, out month, out day, out hour, out minute, out second, out usesNtp, out usesDst));
            // On failure no time field is changed and the NTP settings are not read.
            if (0 != result)
            {
                return false;
            }

            // A trailing '_' means the clock given is local, not UTC; '?' means local equals UTC.
            bool clockIsLocal = timeZone.EndsWith("_");
            // Both markers are trimmed before parsing, and an empty remainder, e.g. from "" or
            // "?", means UTC. For example "CET-1CEST_" gives the POSIX zone "CET-1CEST" and a
            // local clock.
            string posix = timeZone.TrimEnd('_', '?');
            TimeZoneInfo zone = string.IsNullOrEmpty(posix) ? TimeZoneInfo.Utc : DiscoveryHelper.GetTimeZoneInfoFromPosixZone(posix);
            DateTime clock = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Unspecified);
            // A local clock is converted through the parsed zone, e.g. 13:00 in a zone one hour
            // ahead of UTC becomes 12:00 UTC; otherwise the fields are taken as UTC directly.
            DateTime utc = clockIsLocal ? TimeZoneInfo.ConvertTimeToUtc(clock, zone) : DateTime.SpecifyKind(clock, DateTimeKind.Utc);

            device.TimeZoneInfo = zone;
            device.UtcTime = utc;
            // The offset is the device clock minus this computer's UTC clock now: a device 30
            // seconds ahead gives +00:00:30, including the delay of the call itself.
            device.TimeOffset = utc - DateTime.UtcNow;
            device.TimeUsesNtp = usesNtp ? BooleanFlag.True : BooleanFlag.False;
            device.TimeUsesDst = usesDst;

            string ntpServer = null;
            bool ntpDhcp = false;
            // NTP settings are read only after the clock read succeeded, and their own failure
            // still leaves the method returning true.
            if (0 == Call(device, "GetNTP", () => onvifClient.FnGetNtp(device.SubnetIpAddress, service, device.Username, device.Password, out ntpServer, out ntpDhcp)))
            {
                device.NtpServerAddress = ntpServer;
                device.NtpUsesDhcp = ntpDhcp ? BooleanFlag.True : BooleanFlag.False;
            }
            return true;
        }

        public TimeConfigurationResult SetNtp(DeviceConfigurationInfo device, bool usesDhcp, string ntpServer)
        {
            // This method and SetDateTime take a DeviceConfigurationInfo and call the library
            // directly rather than through Call, so no ARP lock is held and the code is only
            // traced at debug level.
            int result = onvifClient.FnSetNtp(device.SubnetIpAddress, ServiceAddressOf(device), device.Username, device.Password, ntpServer, usesDhcp);
            Dbg.DebugTrace("( {0}, {1}, {2} ) == {3}", device.IpAddress, usesDhcp, ntpServer, result);
            return TimeResult(result, TimeConfigurationResult.NtpFailure);
        }

        /// <summary>
        /// Sets manual or NTP time keeping, the POSIX time zone and the UTC date and time.
        /// </summary>
        public TimeConfigurationResult SetDateTime(DeviceConfigurationInfo device, bool manualDateTime, DateTime utcTime, TimeZoneInfo timezone, bool usesDst)
        {
            // The time zone goes to the device in POSIX form, built from the zone's Id and the DST
            // flag.
            string posix = DiscoveryHelper.GetPosixTimeZoneFromTimeZoneInfo(timezone.Id, usesDst);
            // The fields sent are taken from utcTime as given; nothing here converts it, so the
            // caller must pass a UTC time.
            int result = onvifClient.FnSetSystemDateAndTime(device.SubnetIpAddress, ServiceAddressOf(device), device.Username, device.Password,
                manualDateTime, usesDst, posix, utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, utcTime.Second);
            Dbg.DebugTrace("( {0}, {1}, {2}, {3}, {4} ) == {5}", device.IpAddress, manualDateTime, utcTime, posix, usesDst, result);
            return TimeResult(result, TimeConfigurationResult.DateTimeFailure);
        }
        #endregion date and time

        #region network
        public bool SetIPAddress(OnvifDevice device, string newIpAddress, bool useDhcp, string subnetMask, out bool needsReboot)
        {
            // needsReboot is only reported; this overload never reboots the device itself.
            needsReboot = false;
            bool reboot = false;
            string service = ServiceAddressOf(device);
            // The token picks which network interface of the device receives the new address.
            string token = NetworkTokenOf(device.SubnetIpAddress, service, device.Username, device.Password, device.NetworkIfToken);
            // reboot is a local because the out parameter cannot be written from inside the
            // lambda; it is copied out after the call.
            int result = Call(device, "SetNetworkInterfaces", () => onvifClient.FnSetIPAddress(device.SubnetIpAddress, service, device.Username, device.Password,
                token, newIpAddress, useDhcp, PrefixLengthOf(subnetMask), out reboot));
            needsReboot = reboot;
            // The mask is stored only after a successful static setting; with DHCP the stored mask
            // is left alone.
            if (0 == result && !useDhcp)
            {
                device.SubnetMask = subnetMask;
            }
            return 0 == result;
        }

        /// <summary>
        /// Moves a conflicting device to its NewIpAddress (or to DHCP) through its own service
        /// address, and reboots it when the device asks for it.
        /// </summary>
        public bool SetIPAddress(ConflictingDevice device, string nicIpAddress, string existingIPAddress, bool useDhcp, string subnetMask, out bool rebooting)
        {
            rebooting = false;
            bool needsReboot;
            // The device is reached at its XAddr through the NIC the caller names rather than
            // through a stored service address.
            string token = NetworkTokenOf(nicIpAddress, device.XAddr, device.Username, device.Password, device.NetworkIfToken);
            // ConflictingDevice is not an OnvifDevice, so Call cannot wrap this: it runs without
            // the ARP lock and its result appears only in the debug trace.
            int result = onvifClient.FnSetIPAddress(nicIpAddress, device.XAddr, device.Username, device.Password,
                token, device.NewIpAddress, useDhcp, PrefixLengthOf(subnetMask), out needsReboot);
            Dbg.DebugTrace("( {0}: {1} => {2} ) == {3}, reboot: {4}", device.MacAddress, existingIPAddress, useDhcp ? "DHCP" : device.NewIpAddress, result, needsReboot);
            // A reboot is asked for only when the address change succeeded and the device said it
            // needs one; rebooting is true only when that call returns 0. The return value
            // reflects the address change alone.
            if (0 == result && needsReboot)
            {
                string message;
                rebooting = 0 == onvifClient.FnSystemReboot(nicIpAddress, device.XAddr, device.Username, device.Password, out message);
            }
            return 0 == result;
        }

        public bool SetDnsSettings(OnvifDevice device, string newDnsServer, bool useDHCP)
        {
            string service = ServiceAddressOf(device);
            // The stored DnsIpAddress is not changed here; it is refreshed by the next full read.
            return 0 == Call(device, "SetDNS", () => onvifClient.FnSetDns(device.SubnetIpAddress, service, device.Username, device.Password, newDnsServer, useDHCP));
        }

        public bool SetDefaultGateway(OnvifDevice device, string newGateway)
        {
            string service = ServiceAddressOf(device);
            // The stored DefaultGateway is not changed here; it is refreshed by the next full
            // read.
            return 0 == Call(device, "SetNetworkDefaultGateway", () => onvifClient.FnSetDefaultGateway(device.SubnetIpAddress, service, device.Username, device.Password, newGateway));
        }
        #endregion network

        #region system
        public bool SystemReboot(OnvifDevice device, out string rebootMessage)
        {
            // The message passes through a local because the out parameter cannot be captured; on
            // failure it holds whatever the library wrote, or stays empty.
            string message = string.Empty;
            string service = ServiceAddressOf(device);
            int result = Call(device, "SystemReboot", () => onvifClient.FnSystemReboot(device.SubnetIpAddress, service, device.Username, device.Password, out message));
            rebootMessage = message;
            return 0 == result;
        }

        /// <summary>
        /// 0 on success. ONVIF FactoryDefaultType: Hard = 0, Soft = 1.
        /// </summary>
        public int SystemFactoryDefault(OnvifDevice device, bool softReset)
        {
            string service = ServiceAddressOf(device);
            // softReset selects the reset type sent: true sends 1, false sends 0.
            return Call(device, "SetSystemFactoryDefault", () => onvifClient.FnSystemFactoryDefault(device.SubnetIpAddress, service, device.Username, device.Password, softReset ? 1 : 0));
        }

        /// <summary>
        /// The device's hostname, or an empty string on failure.
        /// </summary>
        public string GetHostname(OnvifDevice device)
        {
            string hostname = string.Empty;
            string service = ServiceAddressOf(device);
            // The call's code is ignored here; Call still traces a failure, and the empty default
            // stands unless the library wrote a value.
            Call(device, "GetHostname", () => onvifClient.FnGetHostname(device.SubnetIpAddress, service, device.Username, device.Password, out hostname));
            return hostname ?? string.Empty;
        }

        public bool SetHostname(OnvifDevice device, string hostname)
        {
            string service = ServiceAddressOf(device);
            // The stored Hostname is not changed here; it is refreshed by the next full read.
            return 0 == Call(device, "SetHostname", () => onvifClient.FnSetHostname(device.SubnetIpAddress, service, device.Username, device.Password, hostname));
        }
        #endregion system

        #region scopes
        /// <summary>
        /// The device's scopes, or null on failure.
        /// </summary>
        public ReadOnlyCollection<ScopeInfo> GetScopes(OnvifDevice device)
        {
            string[] scopes = new string[0];
            string service = ServiceAddressOf(device);
            if (0 != Call(device, "GetScopes", () => onvifClient.FnGetScopes(device.SubnetIpAddress, service, device.Username, device.Password, out scopes)))
            {
                // Null on failure is kept apart from an empty list, which a device with no scopes
                // returns.
                return null;
            }

            // Each entry is "0,<scope>" for a fixed scope, "1,<scope>" for a configurable one.
            List<ScopeInfo> list = new List<ScopeInfo>();
            foreach (string entry in scopes)
            {
                // Splitting into at most two fields keeps any commas in the scope itself;
                // "1,scopeA" gives Url "scopeA" as configurable, "0,scopeB" a fixed scope.
                string[] field = entry.Split(new char[] { ',' }, 2);
                bool isFixed = "0" == field[0];
                // An entry with no comma keeps its whole text as Url, and because that text is not
                // "0" it counts as configurable.
                list.Add(new ScopeInfo { Url = field.Length > 1 ? field[1] : field[0], Fixed = isFixed, Configurable = !isFixed });
            }
            return list.AsReadOnly();
        }

        /// <summary>
        /// Replaces the device's configurable name scopes with one holding friendlyName. 0 on
        /// success.
        /// </summary>
        public int SetFriendlyName(OnvifDevice device, string friendlyName)
        {
            ReadOnlyCollection<ScopeInfo> scopes = GetScopes(device);
            if (null == scopes)
            {
                // 1 means the scopes could not be read; any other non-zero code comes from
                // SetScopes itself.
                return 1;
            }
            List<string> configurable = new List<string>();
            foreach (ScopeInfo scope in scopes)
            {
                // Fixed scopes are not sent back, and every existing configurable name scope is
                // dropped, so the device ends with one configurable name scope from this list.
                if (scope.Configurable && !scope.Url.StartsWith(FriendlyNameScopePrefix))
                {
                    configurable.Add(scope.Url);
                }
            }
            // The name is percent-encoded to stay valid inside the scope URI, e.g. "Front Door"
            // becomes "Front%20Door".
            configurable.Add(FriendlyNameScopePrefix + Uri.EscapeDataString(friendlyName));
            string service = ServiceAddressOf(device);
            return Call(device, "SetScopes", () => onvifClient.FnSetScopes(device.SubnetIpAddress, service, device.Username, device.Password, configurable.ToArray()));
        }
        #endregion scopes

        #region users
        /// <summary>
        /// The device's users with their ONVIF levels, or null on failure.
        /// </summary>
        public ReadOnlyCollection<UserInfo> GetUsers(OnvifDevice device)
        {
            // Each user comes back as a name and level text pair; the empty array is the starting
            // value before the call.
            KeyValuePair<string, string>[] users = new KeyValuePair<string, string>[0];
            string service = ServiceAddressOf(device);
            if (0 != Call(device, "GetUsers", () => onvifClient.FnGetUsers(device.SubnetIpAddress, service, device.Username, device.Password, out users)))
            {
                return null;
            }
            List<UserInfo> list = new List<UserInfo>();
            foreach (KeyValuePair<string, string> user in users)
            {
                // The level text is parsed as an integer user level; no password is set on these
                // UserInfo objects.
                list.Add(new UserInfo { Name = user.Key, Level = int.Parse(user.Value) });
            }
            return list.AsReadOnly();
        }

        public int CreateUser(OnvifDevice device, string name, string password, int level)
        {
            string service = ServiceAddressOf(device);
            // The device's stored credentials authorize the call; name, password and level
            // describe the account being created.
            return Call(device, "CreateUsers", () => onvifClient.FnCreateUser(device.SubnetIpAddress, service, device.Username, device.Password, name, password, level));
        }

        public int DeleteUser(OnvifDevice device, string name)
        {
            string service = ServiceAddressOf(device);
            return Call(device, "DeleteUsers", () => onvifClient.FnDeleteUser(device.SubnetIpAddress, service, device.Username, device.Password, name));
        }

        public int UpdateUser(OnvifDevice device, string name, string password, int level)
        {
            string service = ServiceAddressOf(device);
            // Updates the named account's password and level, authorized by the device's stored
            // credentials; the code is returned as the library gave it.
            return Call(device, "SetUser", () => onvifClient.FnSetUser(device.SubnetIpAddress, service, device.Username, device.Password, name, password, level));
        }
        #endregion users

        #region firmware
        /// <summary>
        /// Sends the firmware image as a SOAP attachment (UpgradeSystemFirmware; DIME or MTOM).
        /// Insight cameras take their image by HTTP upload instead. 0 on success, 3 for an image
        /// the device refuses.
        /// </summary>
        public int UpgradeFirmware(OnvifDevice device, string filePath, bool usesDIME, bool isInsightCamera, out string message)
        {
            message = string.Empty;
            // This path returns the upload result, and message then carries the device's answer to
            // the upload, not a firmware version.
            if (isInsightCamera)
            {
                string imageName, minimumVersion, hardwareId;
                int rv = UpgradeFirmwareEx(device, filePath, out imageName, out minimumVersion, out hardwareId);
                message = minimumVersion;
                return rv;
            }
            string text = string.Empty;
            string service = ServiceAddressOf(device);
            // usesDIME chooses the attachment encoding; message gets the library's text whether or
            // not the call succeeded.
            int result = Call(device, "UpgradeSystemFirmware", () => onvifClient.FnUpgradeFirmware(device.SubnetIpAddress, service, device.Username, device.Password, filePath, usesDIME, out text));
            message = text;
            return result;
        }

        /// <summary>
        /// HTTP firmware upload (StartFirmwareUpgrade, wait the upload delay, POST the image to
        /// the URI the device gives). filePath is the image, or a folder holding one image whose
        /// name carries the device's hardware id. The device's answer to the upload is returned
        /// in minimumRequiredFirmwareVersion, which the caller shows.
        /// </summary>
        public int UpgradeFirmwareEx(OnvifDevice device, string filePath, out string expectedFirmwareImageFileName, out string minimumRequiredFirmwareVersion, out string vendorSpecificHardwareID)
        {
            // The outputs are set first, so every early return hands back the device's hardware
            // id, an empty answer and the path given.
            vendorSpecificHardwareID = device.HardwareID;
            minimumRequiredFirmwareVersion = string.Empty;
            expectedFirmwareImageFileName = filePath;

            // For a folder, the first file whose name contains the hardware id, ignoring case, is
            // chosen; with no match or no hardware id the folder path stays the image path.
            if (Directory.Exists(filePath))
            {
                foreach (string candidate in Directory.GetFiles(filePath))
                {
                    if (!string.IsNullOrEmpty(device.HardwareID) && Path.GetFileName(candidate).IndexOf(device.HardwareID, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        expectedFirmwareImageFileName = candidate;
                        break;
                    }
                }
            }

            string service = ServiceAddressOf(device);
            string uploadDelay = string.Empty, expectedDownTime = string.Empty, uploadUri = string.Empty;
            int result = Call(device, "StartFirmwareUpgrade", () => onvifClient.FnStartFirmwareUpload(device.SubnetIpAddress, service, device.Username, device.Password,
                out uploadDelay, out expectedDownTime, out uploadUri));
            // A failed start returns the library's code as is, before any upload, so codes other
            // than 0 and 1 can only come from here.
            if (0 != result)
            {
                return result;
            }

            if (!string.IsNullOrEmpty(uploadDelay))
            {
                // The delay is an XML duration, e.g. "PT5S" sleeps five seconds on the calling
                // thread before the upload.
                Thread.Sleep(XmlConvert.ToTimeSpan(uploadDelay));
            }

            int statusCode = 0;
            string statusMessage = null, response = null;
            // A copy of the path is captured because the out parameter cannot be used inside the
            // lambda; the image is posted as field "firmware" of type application/octet-stream to
            // the URI from the start call.
            string imagePath = expectedFirmwareImageFileName;
            result = Call(device, "POST firmware", () => onvifClient.FnPostFile(device.SubnetIpAddress, new Uri(uploadUri), device.Username, device.Password,
                Path.GetFileName(imagePath), "firmware", imagePath, "application/octet-stream", out statusCode, out statusMessage, out response));
            // The response body is preferred; with an empty body the HTTP status message is
            // returned instead.
            minimumRequiredFirmwareVersion = string.IsNullOrEmpty(response) ? statusMessage : response;
            expectedFirmwareImageFileName = Path.GetFileName(imagePath);
            Dbg.DebugTrace("( {0}, {1} ) == {2}: {3} {4}; down for {5}", device, imagePath, result, statusCode, statusMessage, expectedDownTime);
            // Success needs both a 0 from the library and a 2xx status: 0 with status 204 gives 0,
            // while 0 with status 500 gives 1.
            return (0 == result && 200 <= statusCode && statusCode < 300) ? 0 : 1;
        }
        #endregion firmware

        #region backup, logs, support information
        public int GetSystemBackup(OnvifDevice device, out OnvifBackupFile[] backupFiles, out string message)
        {
            // Locals stand in for out parameters the lambda cannot capture; on failure backupFiles
            // is whatever the library left, starting from an empty array.
            OnvifBackupFile[] files = new OnvifBackupFile[0];
            string text = string.Empty;
            string service = ServiceAddressOf(device);
            int result = Call(device, "GetSystemBackup", () => onvifClient.FnGetSystemBackup(device.SubnetIpAddress, service, device.Username, device.Password, out files, out text));
            backupFiles = files;
            message = text;
            return result;
        }

        public int RestoreSystemBackup(OnvifDevice device, OnvifBackupFile[] backupFiles, out string message)
        {
            string text = string.Empty;
            string service = ServiceAddressOf(device);
            // The backup files go to the device as given; message receives the library's text
            // either way.
            int result = Call(device, "RestoreSystem", () => onvifClient.FnRestoreSystem(device.SubnetIpAddress, service, device.Username, device.Password, backupFiles, out text));
            message = text;
            return result;
        }

        /// <summary>
        /// ONVIF SystemLogType: System = 0, Access = 1.
        /// </summary>
        public int GetSystemLog(OnvifDevice device, bool accessLog, out OnvifMixedFile logFile, out string message)
        {
            OnvifMixedFile file = new OnvifMixedFile();
            string text = string.Empty;
            string service = ServiceAddressOf(device);
            // accessLog true asks for the access log (1), false for the system log (0).
            int result = Call(device, "GetSystemLog", () => onvifClient.FnGetSystemLog(device.SubnetIpAddress, service, device.Username, device.Password, accessLog ? 1 : 0, out file, out text));
            logFile = file;
            message = text;
            return result;
        }

        public int GetSystemSupportInformation(OnvifDevice device, out OnvifMixedFile supportFile, out string message)
        {
            OnvifMixedFile file = new OnvifMixedFile();
            string text = string.Empty;
            string service = ServiceAddressOf(device);
            // As with the log, file and text start empty and are copied out whatever the result,
            // so the caller checks the returned code first.
            int result = Call(device, "GetSystemSupportInformation", () => onvifClient.FnGetSystemSupportInformation(device.SubnetIpAddress, service, device.Username, device.Password, out file, out text));
            supportFile = file;
            message = text;
            return result;
        }
        #endregion backup, logs, support information
    }
}
