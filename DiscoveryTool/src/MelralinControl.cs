/*
 * Finds CGI cameras through a UDP Scanport request, then reads and writes their settings over iAPI
 * HTTP requests sent through one shared IAPIManager. Scanport sends one datagram from an IPv4 NIC,
 * to the broadcast address or to one camera, and turns each well-formed reply into a
 * MelralinDevice; lookups by IP, MAC or urn all narrow that reply list. Before any iAPI call,
 * ProbeAuthentication asks the camera, without credentials, for its authentication scheme, whether
 * it needs HTTPS, and its iAPI version; Key then picks each setting's key for that version. Probe
 * results gather in probeResults under a lock and are taken out by ProcessProbedDevices.
 * ProcessFoundDevice filters them by the listened NICs, holds them in pausedDevices while
 * processing is paused, and reports them through the static MelralinDeviceAddedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;

namespace DiscoveryTool
{
    /// <summary>
    /// The CGI cameras (H and M series) found by the Scanport broadcast. They are read and
    /// configured over iAPI (HTTP CGI) through IAPIManager with the credentials each device holds.
    /// </summary>
    class MelralinControl : DeviceControl
    {
        public delegate void MelralinDeviceAddedEventHandler(object sender, NewDeviceArgs e);
        /// <summary>
        /// Static, so the shared instance and the static entry points report to the same
        /// subscribers; FireDeviceAdded always raises it with a null sender.
        /// </summary>
        public static event MelralinDeviceAddedEventHandler MelralinDeviceAddedEvent;

        /// <summary>
        /// A CGI camera's urn is this prefix and its MAC address (MacAddressInUuidFormat).
        /// </summary>
        public const string MelralinCgiUrnUuidPrefix = "urn:uuid:AD508AC0-93D8-11DF-981C-";

        /// <summary>
        /// Exposed through DefaultUsername and DefaultPassword; DetermineSecurity tries this pair
        /// third, after override and master credentials and before empty ones.
        /// </summary>
        public const string ADMelralinUsername = "admin";
        public const string ADMelralinPassword = "admin";

        /// <summary>
        /// Local aliases of IAPIProperties keys: the reboot command is sent as an ordinary update
        /// value, and the iAPI2 time zone key is what Key picks in place of the iAPI3 one.
        /// </summary>
        private const string IAPI3_CMD_REBOOT = IAPIProperties.IAPI3_CGI_REBOOT;
        private const string IAPI2_CMD_TIME_ZONE_KEY = IAPIProperties.IAPI2_CMD_TIME_ZONE;

        /// <summary>
        /// One IAPIManager serves every request this instance makes; DetermineSecurity also records
        /// a camera's exact iAPI version on it through SetSpecificIAPIVersion.
        /// </summary>
        private readonly IAPIManager iapi = new IAPIManager();

        /// <summary>
        /// Cameras found by ProbeJob, one per MAC address, until TakeProbedDevices empties the
        /// list; every access locks the list itself because probe threads and the consumer run
        /// apart.
        /// </summary>
        private readonly List<MelralinDevice> probeResults = new List<MelralinDevice>();
        /// <summary>
        /// Cameras reported while queueProcessingPaused was set, each paired with the time it was
        /// found; only RestartQueueProcessing empties this list.
        /// </summary>
        private readonly List<KeyValuePair<MelralinDevice, DateTime>> pausedDevices = new List<KeyValuePair<MelralinDevice, DateTime>>();
        /// <summary>
        /// NICs from which ProcessFoundDevice accepts cameras; an empty list accepts every NIC.
        /// </summary>
        private readonly List<string> listenSubnets = new List<string>();
        /// <summary>
        /// Set by PauseQueueProcessing and cleared by RestartQueueProcessing; ProcessFoundDevice
        /// reads it to decide between queueing and handling a camera.
        /// </summary>
        private bool queueProcessingPaused = false;
        /// <summary>
        /// Volatile, so StopLookingForDevices on another thread ends Scanport's receive loop
        /// between datagrams; each Scanport run resets it to false at its start.
        /// </summary>
        private volatile bool stopLooking = false;

        public override string DefaultUsername
        {
            get { return ADMelralinUsername; }
        }

        public override string DefaultPassword
        {
            get { return ADMelralinPassword; }
        }

        #region iAPI helpers
        /// <summary>
        /// Reads iAPI keys (or groups) in one request and returns the "Key=Value" lines of the
        /// reply, or null when the request fails or the camera answers with an error.
        /// </summary>
        private Dictionary<string, string> ReadAs(Device device, string username, string password, params string[] keys)
        {
            string reply;
            // Several keys travel in one request, joined by the iAPI3 group separator; keys A and
            // B become A, the separator, then B.
            string iAPIValue = string.Join(IAPIProperties.IAPI3_ACTION_GROUP, keys);
            // IAPIManager takes an iAPI3 read naming "=Time.ServerTime." or "=Time.ServerDate." as
            // a ready URL (host and path included), as the bulk configuration builds it.
            if (IAPIType.iAPI2 != device.IAPIVersion && (iAPIValue.Contains("=Time.ServerTime.") || iAPIValue.Contains("=Time.ServerDate.")))
            {
                // IPv6 literals are bracketed so a path can follow the host; fe80::1 becomes
                // [fe80::1], while an IPv4 address stays as it is.
                string host = NetUtilities.IsIPv6(device.IpAddress) ? "[" + device.IpAddress + "]" : device.IpAddress;
                iAPIValue = host + IAPIProperties.IAPI3_CGI_ELEMENT + IAPIProperties.IAPI3_ACTION_READ + iAPIValue;
            }
            // A failed request, or any reply that contains the text error in any letter case,
            // makes the whole read return null.
            if (!iapi.HTTPReadRequest(device, iAPIValue, username, password, out reply)
                || reply.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Dbg.WarningTrace("read( {0}, [{1}] ) failed: {2}", device, string.Join(", ", keys), reply);
                return null;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            // Each nonblank line is split at its first equals sign and both sides are trimmed, so
            // "A.B = x=y" gives key A.B and value x=y; lines with nothing before the '=' are
            // skipped, and a repeated key keeps its last value.
            foreach (string line in reply.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = line.IndexOf('=');
                if (0 < eq)
                {
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return values;
        }

        /// <summary>
        /// Uses the credentials stored on the device; only DetermineSecurity calls ReadAs directly,
        /// to try other credentials.
        /// </summary>
        private Dictionary<string, string> Read(Device device, params string[] keys)
        {
            return ReadAs(device, device.Username, device.Password, keys);
        }

        /// <summary>
        /// Returns an empty string both for a missing key and for a null dictionary, so a failed
        /// Read can be passed straight in, as GetHostname and SpotCheckFirmwareVersion do.
        /// </summary>
        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return (null != values && values.TryGetValue(key, out value)) ? value : string.Empty;
        }

        /// <summary>
        /// requestType is passed to IAPIManager unchanged: CreateUser sends CREATE, DeleteUser
        /// sends DELETE, and every other caller sends UPDATE. The result is just IAPIManager's
        /// boolean, traced with the value sent.
        /// </summary>
        private bool Update(Device device, string iAPIValue, string requestType = "UPDATE")
        {
            bool rv = iapi.HTTPUpdateRequest(device, iAPIValue, device.Username, device.Password, requestType);
            Dbg.DebugTrace("{0}( {1}, {2} ) == {3}", requestType, device, iAPIValue, rv);
            return rv;
        }

        /// <summary>
        /// Sent as an update carrying the iAPI3 reboot command, whatever iAPI version the device
        /// has.
        /// </summary>
        private bool Reboot(Device device)
        {
            return Update(device, IAPI3_CMD_REBOOT);
        }

        /// <summary>
        /// Asks the camera unauthenticated which HTTP authentication it wants and whether it
        /// speaks iAPI3 or (502 from the iAPI3 path) iAPI2. HTTPS is used when the options say so,
        /// or when the camera does not answer plain HTTP. False when it does not answer.
        /// </summary>
        internal static bool ProbeAuthentication(Device device)
        {
            // With the HTTPS-only option in force, the device is marked HTTPS-only before probing,
            // which also skips the HTTPS retry below.
            if (HttpMethodType.Https == HttpMethod)
            {
                device.IsHttpsOnly = true;
            }
            bool tryAgain, is502Error;
            IAPIManager.CustomDigestAuth probe = new IAPIManager.CustomDigestAuth(IAPIManager.CgiType.Element, IAPIManager.ActionType.Read, device);
            IAPIManager.AuthType authType = probe.GetAuthenticationType(out tryAgain, out is502Error);
            // After the first attempt, tryAgain means no answer; one retry goes over HTTPS, and
            // the device becomes HTTPS-only exactly when that retry is answered.
            if (tryAgain && !device.IsHttpsOnly)
            {
                probe.UpdateHttpProtocol(IAPIManager.CommunicationType.Https);
                authType = probe.GetAuthenticationType(out tryAgain, out is502Error);
                device.IsHttpsOnly = !tryAgain;
            }
            IAPIType version = IAPIType.iAPI3;
            // A 502 on the iAPI3 path marks an iAPI2 camera: the authentication type is asked
            // again with the last flag set, and the version becomes iAPI2.
            if (is502Error)
            {
                authType = probe.GetAuthenticationType(out tryAgain, out is502Error, true);
                version = IAPIType.iAPI2;
            }
            // Checked after the 502 branch, so a failed iAPI2 retry also returns false;
            // IAPIVersion and Authentication are then left unchanged.
            if (tryAgain)
            {
                Dbg.WarningTrace("no answer from {0}", device);
                return false;
            }
            device.IAPIVersion = version;
            // An Unknown answer keeps the Authentication the device already had; any known type
            // other than Digest is stored as Basic.
            if (IAPIManager.AuthType.Unknown != authType)
            {
                device.Authentication = IAPIManager.AuthType.Digest == authType ? Authentication.Digest : Authentication.Basic;
            }
            Dbg.DebugTrace("( {0} ) == {1}, {2}", device, device.Authentication, device.IAPIVersion);
            return true;
        }

        /// <summary>
        /// The key of a setting for the camera's iAPI version.
        /// </summary>
        private static string Key(Device device, string iapi3Key, string iapi2Key)
        {
            // On an iAPI2 device Key(device, A3, A2) returns A2; every other version value returns
            // the iAPI3 key.
            return IAPIType.iAPI2 == device.IAPIVersion ? iapi2Key : iapi3Key;
        }
        #endregion iAPI helpers

        #region Scanport
        /// <summary>
        /// Sends the Scanport request from the NIC to target (the broadcast address or one camera)
        /// and collects the CGI cameras that answer within the given time.
        /// </summary>
        private List<MelralinDevice> Scanport(string nicAddress, IPAddress target, int seconds, Func<MelralinDevice, bool> enough = null)
        {
            // Every failure path returns this list, empty but never null, so callers can chain
            // FirstOrDefault on the result.
            List<MelralinDevice> found = new List<MelralinDevice>();
            IPAddress nic = NetUtilities.ParseIPAddress(nicAddress);
            // The request goes only over IPv4, since broadcast exists only there; a NIC that does
            // not parse, or an IPv6 NIC, finds nothing.
            if (null == nic || !NetUtilities.IsIPv4(nic))
            {
                Dbg.DebugTrace("Scanport needs an IPv4 NIC: {0}", nicAddress);
                return found;
            }

            stopLooking = false;
            // Bound to the NIC address on a port the OS picks, so the request leaves through that
            // interface and replies return to this socket; the using block closes the socket after
            // the loop.
            using (UdpClient udp = new UdpClient(new IPEndPoint(nic, 0)))
            {
                // Needed for sends to IPAddress.Broadcast; it is also set when a single camera is
                // the target.
                udp.EnableBroadcast = true;
                try
                {
                    udp.Send(Discovery.ScanportProbe.ScanportBroadcastMessage, Discovery.ScanportProbe.ScanportBroadcastMessage.Length,
                        new IPEndPoint(target, Discovery.ScanportProbe.ScanportBroadcastPort));
                }
                catch (SocketException ex)
                {
                    Dbg.ReportException(ex, "Scanport( {0}, {1} )", nicAddress, target);
                    return found;
                }

                // The listening window starts once the send is done and is measured on the local
                // clock.
                DateTime end = DateTime.Now.AddSeconds(seconds);
                while (!stopLooking && DateTime.Now < end)
                {
                    // The receive timeout shrinks to the rest of the window, so Receive never
                    // waits past its end; 3 s into a 5 s window it is about 2000 ms. The 1 ms
                    // floor matters because a timeout of 0 would mean waiting forever.
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try
                    {
                        data = udp.Receive(ref remote);
                    }
                    catch (SocketException)
                    {
                        // A timeout, like any other socket error, ends the whole scan and returns
                        // what has been collected so far.
                        break; // timed out
                    }
                    // Datagrams of the wrong length, or not flagged as responses, are skipped and
                    // the loop keeps listening.
                    if (Discovery.ScanportProbe.ScanportResponseLength != data.Length)
                    {
                        continue;
                    }
                    Discovery.DeviceDiscovery.ScanportDiscoveryResponse response = new Discovery.DeviceDiscovery.ScanportDiscoveryResponse(data);
                    if (!response.IsResponse)
                    {
                        continue;
                    }
                    // Replies are not de-duplicated here; a camera that answers twice appears
                    // twice, and ProbeJob filters by MAC when it stores results.
                    MelralinDevice device = CreateFoundDevice(response, nicAddress);
                    Dbg.DebugTrace("Scanport answer from {0}: {1}", remote, device);
                    found.Add(device);
                    // enough lets a caller stop at the first wanted reply instead of waiting out
                    // the window.
                    if (null != enough && enough(device))
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// The device a Scanport answer describes, as the ONVIF listener builds it too.
        /// </summary>
        private static MelralinDevice CreateFoundDevice(Discovery.DeviceDiscovery.ScanportDiscoveryResponse response, string nicAddress)
        {
            // The raw reply bytes and the H-series flag go to the constructor; every other field
            // is copied from the parsed reply.
            MelralinDevice device = new MelralinDevice(response.Data, response.IsHSeries);
            device.MachineCode = response.MachineCode;
            device.IpAddress = response.IPAddress.ToString();
            // The MAC is stored in human format, and the urn is the fixed prefix plus the same MAC
            // in uuid format, so urn and MAC always name the same camera.
            device.MacAddress = NetUtilities.MacAddressInHumanFormat(response.MACAddress.ToString());
            device.SubnetIpAddress = nicAddress;
            device.UrnUuid = MelralinCgiUrnUuidPrefix + NetUtilities.MacAddressInUuidFormat(device.MacAddress);
            // A port of 0 in the reply means port 80.
            device.HttpPort = 0 == response.HttpPort ? 80 : response.HttpPort;
            device.DefaultGateway = response.Gateway.ToString();
            device.SubnetMask = response.SubnetMask.ToString();
            // The reply's title fills both the description and the device name.
            device.Description = response.DeviceTitle;
            device.DeviceName = response.DeviceTitle;
            device.ProductID = response.ProductID;
            device.Model = response.Model;
            device.Manufacturer = response.Manufacturer;
            // The reply's product id fills both HardwareID and ProductID.
            device.HardwareID = response.ProductID;
            return device;
        }

        private static int ScanportSeconds
        {
            // Clamped to between 1 and 10 seconds: a setting of 0 gives 1, and a setting of 30
            // gives 10.
            get { return Math.Min(10, Math.Max(1, Properties.Settings.Default.ScanportListenSeconds)); }
        }

        /// <summary>
        /// The camera at ipAddress as its Scanport answer describes it, or null.
        /// </summary>
        private MelralinDevice ScanportOne(string nicAddress, string ipAddress, string macAddress)
        {
            // An address that does not parse returns null without sending anything.
            IPAddress target = NetUtilities.ParseIPAddress(ipAddress);
            if (null == target)
            {
                return null;
            }
            // The scan stops at the first reply from ipAddress; the final filter also needs the
            // MAC to match when one is given, so if the first reply from that address carries
            // another MAC, the result is null.
            return Scanport(nicAddress, target, ScanportSeconds, X => 0 == NetUtilities.CompareIPAddress(X.IpAddress, ipAddress))
                .FirstOrDefault(X => 0 == NetUtilities.CompareIPAddress(X.IpAddress, ipAddress)
                    && (string.IsNullOrEmpty(macAddress) || 0 == NetUtilities.CompareMacAddress(X.MacAddress, macAddress)));
        }
        #endregion Scanport

        #region creating and finding devices
        /// <summary>
        /// A CGI device for the camera at ipAddress built from what is known of it, or null when
        /// the camera does not answer iAPI.
        /// </summary>
        public static Device CreateNewDevice(string nicAddress, string macAddress, string ipAddress, int httpPort, string username, string password)
        {
            // Uses the shared instance, so this static entry point uses that instance's
            // IAPIManager and Scanport.
            MelralinControl self = (MelralinControl)DeviceControl.InstanceMelralin;
            // Without a Scanport answer, a bare device is built with no reply bytes and not marked
            // H-series.
            MelralinDevice device = self.ScanportOne(nicAddress, ipAddress, macAddress) ?? new MelralinDevice(null, false);
            device.SubnetIpAddress = nicAddress;
            device.IpAddress = ipAddress;
            // MAC, urn and port come from the arguments only when Scanport supplied no MAC; a
            // Scanport answer keeps its own port. The caller's IP address always wins.
            if (string.IsNullOrEmpty(device.MacAddress))
            {
                device.MacAddress = macAddress;
                device.UrnUuid = MelralinCgiUrnUuidPrefix + NetUtilities.MacAddressInUuidFormat(macAddress);
                device.HttpPort = 0 == httpPort ? 80 : httpPort;
            }
            device.Username = username;
            device.Password = password;

            // A device counts as found only when the probe is answered and a product-code read
            // succeeds with the given credentials, so wrong credentials also return null.
            if (!ProbeAuthentication(device) || null == self.Read(device, IAPIProperties.IAPI3_CMD_PRODUCT_CODE))
            {
                Dbg.WarningTrace("no CGI personality at {0} via {1}", ipAddress, nicAddress);
                return null;
            }
            return device;
        }

        /// <summary>
        /// The camera with this MAC address among those answering the Scanport broadcast on the
        /// NIC, populated; null if none.
        /// </summary>
        public MelralinDevice GetSpecificDevice(string nicAddress, string macAddress)
        {
            // Scans the whole broadcast domain but stops at the first reply carrying this MAC.
            MelralinDevice device = Scanport(nicAddress, IPAddress.Broadcast, ScanportSeconds, X => 0 == NetUtilities.CompareMacAddress(X.MacAddress, macAddress))
                .FirstOrDefault(X => 0 == NetUtilities.CompareMacAddress(X.MacAddress, macAddress));
            if (null != device)
            {
                PopulateDevice(device);
            }
            return device;
        }

        /// <summary>
        /// The camera at ipAddress with this MAC address, read with the given credentials; null
        /// when it does not answer.
        /// </summary>
        public MelralinDevice GetSpecificDevice(string nicAddress, string macAddress, string ipAddress, string username, string password)
        {
            MelralinDevice device = ScanportOne(nicAddress, ipAddress, macAddress);
            if (null != device)
            {
                // Marks the given credentials as an override, which DetermineSecurity tries before
                // all others.
                device.SecurityType = SecurityType.OverriddenCredentials;
                device.Username = username;
                device.Password = password;
                PopulateDevice(device);
            }
            return device;
        }

        public override Device GetDevice(string oldIPAddress, string oldMACAddress, string oldNICAddress)
        {
            // Looks the camera up again by its last known NIC, IP and MAC; a camera that has
            // changed address yields null.
            MelralinDevice device = ScanportOne(oldNICAddress, oldIPAddress, oldMACAddress);
            if (null != device)
            {
                PopulateDevice(device);
            }
            return device;
        }

        public override Device GetDevice(Device oldDevice)
        {
            return GetDevice(oldDevice.IpAddress, oldDevice.MacAddress, oldDevice.SubnetIpAddress);
        }

        public override Device GetDeviceFresh(Device oldDevice)
        {
            // Nothing is cached here, so a fresh lookup is the same Scanport lookup that GetDevice
            // makes.
            return GetDevice(oldDevice);
        }

        public override List<Device> GetSpecificDevices(string nicAddress, params string[] uuidORmacAddresses)
        {
            List<Device> rv = new List<Device>();
            // Waits out the full window, since several cameras may be wanted. Each argument may be
            // a MAC that CompareMacAddress matches, or the full urn compared ignoring case.
            foreach (MelralinDevice device in Scanport(nicAddress, IPAddress.Broadcast, ScanportSeconds))
            {
                if (uuidORmacAddresses.Any(X => 0 == NetUtilities.CompareMacAddress(X, device.MacAddress)
                    || 0 == string.Compare(X, device.UrnUuid, StringComparison.OrdinalIgnoreCase)))
                {
                    // Called with each matching camera's address before that camera is populated.
                    ActionChangeCallback(device.IpAddress);
                    PopulateDevice(device);
                    rv.Add(device);
                }
            }
            return rv;
        }

        /// <summary>
        /// Reads identity, network and time of a CGI device; a device the NIC cannot see is only
        /// marked as such.
        /// </summary>
        public override bool PopulateDevice(Device theDevice)
        {
            // Only MelralinDevice instances can be populated; null or any other type is logged and
            // returns false.
            MelralinDevice device = theDevice as MelralinDevice;
            if (null == device)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot PopulateDevice on {1}", DiagnosticHelper.CurrentLocation, null == theDevice ? "null" : theDevice.GetType().Name);
                return false;
            }
            // A camera the NIC cannot see becomes displayable without information, and this still
            // counts as success.
            if (!device.IsVisibleFromNic)
            {
                device.InformationObtained = false;
                device.ReadyForDisplay = true;
                return true;
            }

            // Network settings are read only after UpdateDeviceInfo succeeds; a failed network
            // read keeps the earlier values, such as those from Scanport, yet still marks the
            // information as obtained.
            bool rv = UpdateDeviceInfo(device);
            if (rv)
            {
                Dictionary<string, string> network = Read(device,
                    IAPIProperties.IAPI3_CMD_HOSTNAME,
                    IAPIProperties.IAPI3_CMD_IPV4_DHCP, IAPIProperties.IAPI3_CMD_SUBNET_MASK,
                    IAPIProperties.IAPI3_CMD_GATEWAY, IAPIProperties.IAPI3_CMD_DNS_SERVER);
                if (null != network)
                {
                    device.Hostname = Value(network, IAPIProperties.IAPI3_CMD_HOSTNAME);
                    // DHCP is on only for the exact value 1; anything else, including a missing
                    // key, gives False. DHCP support is assumed for every camera that answers.
                    device.UsesDhcp = "1" == Value(network, IAPIProperties.IAPI3_CMD_IPV4_DHCP) ? BooleanFlag.True : BooleanFlag.False;
                    device.DhcpSupported = true;
                    device.SubnetMask = Value(network, IAPIProperties.IAPI3_CMD_SUBNET_MASK);
                    device.DefaultGateway = Value(network, IAPIProperties.IAPI3_CMD_GATEWAY);
                    device.DnsIpAddress = Value(network, IAPIProperties.IAPI3_CMD_DNS_SERVER);
                }
                device.InformationObtained = true;
                device.CommunicationSuccessful();
            }
            // Set whether or not the reads worked, so a camera that failed to answer is still
            // displayed.
            device.ReadyForDisplay = true;
            return rv;
        }
        #endregion creating and finding devices

        #region security and identity
        /// <summary>
        /// Finds the credentials the camera accepts: the override ones the user gave it, the
        /// master, the default, or none. The identity read with them fills the summary.
        /// </summary>
        public bool DetermineSecurity(MelralinDevice device, out SecurityType securityType, out UserInfo secureUser, out DeviceInfoSummary summary)
        {
            // The outputs are filled first, so every false return still hands back empty objects
            // and the Unknown type.
            securityType = SecurityType.Unknown;
            secureUser = new UserInfo();
            summary = new DeviceInfoSummary();

            if (!ProbeAuthentication(device))
            {
                return false;
            }

            // List order is priority: override credentials when they are set with a username,
            // master credentials when a master username exists, then the defaults, then empty
            // credentials. The first candidate that returns a nonempty identity wins.
            var candidates = new List<Tuple<SecurityType, string, string>>();
            if (SecurityType.OverriddenCredentials == device.SecurityType && !string.IsNullOrEmpty(device.Username))
            {
                candidates.Add(Tuple.Create(SecurityType.OverriddenCredentials, device.Username, device.Password));
            }
            if (!string.IsNullOrEmpty(MasterUsername))
            {
                candidates.Add(Tuple.Create(SecurityType.MasterCredentials, MasterUsername, MasterPassword));
            }
            candidates.Add(Tuple.Create(SecurityType.DefaultCredentials, DefaultUsername, DefaultPassword));
            candidates.Add(Tuple.Create(SecurityType.None, string.Empty, string.Empty));

            // The friendly-name key depends on the version ProbeAuthentication stored, which is
            // why the probe must run first.
            string friendlyNameKey = Key(device, IAPIProperties.IAPI3_CMD_FRIENDLY_NAME, IAPIProperties.IAPI2_CMD_FRIENDLY_NAME);
            foreach (var candidate in candidates)
            {
                Dictionary<string, string> identity = ReadAs(device, candidate.Item2, candidate.Item3,
                    IAPIProperties.IAPI3_CMD_MODEL_NAME, IAPIProperties.IAPI3_CMD_PRODUCT_CODE, IAPIProperties.IAPI3_CMD_SERIAL_NUMBER,
                    IAPIProperties.IAPI3_CMD_FIRMWARE_VERSION, friendlyNameKey, IAPIProperties.IAPI3_CMD_IAPI_VERSION);
                // A null reply (failed request or error text) or an empty one means these
                // credentials were refused, and the next candidate is tried.
                if (null == identity || 0 == identity.Count)
                {
                    continue;
                }

                securityType = candidate.Item1;
                secureUser.Name = candidate.Item2;
                secureUser.Password = candidate.Item3;
                summary.Model = Value(identity, IAPIProperties.IAPI3_CMD_MODEL_NAME);
                summary.HardwareID = Value(identity, IAPIProperties.IAPI3_CMD_PRODUCT_CODE);
                // ProductID repeats HardwareID, since both come from the product code.
                summary.ProductID = summary.HardwareID;
                summary.SerialNumber = Value(identity, IAPIProperties.IAPI3_CMD_SERIAL_NUMBER);
                summary.FirmwareVersion = Value(identity, IAPIProperties.IAPI3_CMD_FIRMWARE_VERSION);
                summary.Description = Value(identity, friendlyNameKey);
                // iAPI has no maker key: the maker stays what the Scanport answer said.
                summary.Manufacturer = device.Manufacturer;

                string version = Value(identity, IAPIProperties.IAPI3_CMD_IAPI_VERSION);
                if (!string.IsNullOrEmpty(version))
                {
                    // A nonempty version is handed to IAPIManager as Key=Value, so later requests
                    // match the camera's exact iAPI version.
                    iapi.SetSpecificIAPIVersion(IAPIProperties.IAPI3_CMD_IAPI_VERSION + "=" + version, device);
                }
                // Strength is judged on the accepted password, which is empty for the None
                // candidate.
                device.IconsType = iapi.CheckPasswordStrength(device, candidate.Item3);
                // "HTTPS if possible": a camera with a certificate is used over HTTPS from now on.
                if (HttpMethodType.HttpsIfPossible == HttpMethod && !device.IsHttpsOnly)
                {
                    device.IsHttpsOnly = iapi.SSLCertCheck(device, candidate.Item2, candidate.Item3);
                }
                // Override credentials and no credentials both map to UnknownCredentials; only
                // master and default credentials have kinds of their own.
                device.CredentialsType = SecurityType.MasterCredentials == securityType ? CredentialsType.MasterCredentials
                    : SecurityType.DefaultCredentials == securityType ? CredentialsType.DefaultCredentials : CredentialsType.UnknownCredentials;
                Dbg.DebugTrace("( {0} ) == {1} as {2}", device, securityType, candidate.Item2);
                return true;
            }
            // Reached only when even empty credentials are refused.
            return false;
        }

        /// <summary>
        /// The machine code the camera gives in its Scanport answer, 0 when it does not answer.
        /// </summary>
        public override int SpotCheckMachineCode(Device device)
        {
            // Asks only this camera, by its stored NIC, IP and MAC; a missing or mismatched answer
            // gives 0.
            MelralinDevice answer = ScanportOne(device.SubnetIpAddress, device.IpAddress, device.MacAddress);
            return null == answer ? 0 : answer.MachineCode;
        }

        /// <summary>
        /// The firmware version the camera reports over iAPI, empty when it does not answer.
        /// </summary>
        public override string SpotCheckFirmwareVersion(Device device)
        {
            // A failed read yields null, which Value turns into an empty string.
            return Value(Read(device, IAPIProperties.IAPI3_CMD_FIRMWARE_VERSION), IAPIProperties.IAPI3_CMD_FIRMWARE_VERSION);
        }
        #endregion security and identity

        #region date and time
        /// <summary>
        /// Reads the camera's clock (local time in its zone), time zone and NTP settings.
        /// </summary>
        public bool UpdateTimeInfo(MelralinDevice device)
        {
            // Date, time, zone and NTP settings come in one request, one field per key; ReadAs
            // turns the Time.Server keys into a full URL for iAPI3 cameras.
            string zoneKey = Key(device, IAPIProperties.IAPI3_CMD_TIME_ZONE, IAPI2_CMD_TIME_ZONE_KEY);
            Dictionary<string, string> time = Read(device, "Time.ServerDate.Year", "Time.ServerDate.Month", "Time.ServerDate.Day",
                "Time.ServerTime.Hour", "Time.ServerTime.Minute", "Time.ServerTime.Second", zoneKey,
                IAPIProperties.IAPI3_CMD_NTP_ENABLED, IAPIProperties.IAPI3_CMD_NTP_SERVER);
            if (null == time)
            {
                return false;
            }
            try
            {
                string zone = Value(time, zoneKey);
                int zoneCode;
                // iAPI3 zones are POSIX strings; iAPI2 zones are numeric codes mapped by series,
                // and a non-numeric iAPI2 zone falls back to UTC.
                TimeZoneInfo timeZone = IAPIType.iAPI2 != device.IAPIVersion ? DiscoveryHelper.GetTimeZoneInfoFromPosixZone(zone)
                    : !int.TryParse(zone, out zoneCode) ? TimeZoneInfo.Utc
                    : device.IsHSeries ? DiscoveryHelper.GetTimeZoneInfoFromMelralinHZone(zoneCode) : DiscoveryHelper.GetTimeZoneInfoFromMelralinMZone(zoneCode);
                // A missing field reaches int.Parse as an empty string and throws FormatException,
                // which the catch below turns into false.
                DateTime local = new DateTime(int.Parse(Value(time, "Time.ServerDate.Year")), int.Parse(Value(time, "Time.ServerDate.Month")), int.Parse(Value(time, "Time.ServerDate.Day")),
                    int.Parse(Value(time, "Time.ServerTime.Hour")), int.Parse(Value(time, "Time.ServerTime.Minute")), int.Parse(Value(time, "Time.ServerTime.Second")));
                // TimeStoresLocal decides whether the reading is local time in the zone, which is
                // converted to UTC, or already UTC, which is only relabelled.
                DateTime utc = device.TimeStoresLocal ? TimeZoneInfo.ConvertTimeToUtc(local, timeZone) : DateTime.SpecifyKind(local, DateTimeKind.Utc);

                device.TimeZoneInfo = timeZone;
                device.UtcTime = utc;
                // A positive offset means the camera is ahead: a camera reading 12:00:30 UTC while
                // this machine reads 12:00:00 gives +30 s.
                device.TimeOffset = utc - DateTime.UtcNow;
                device.TimeUsesNtp = "1" == Value(time, IAPIProperties.IAPI3_CMD_NTP_ENABLED) ? BooleanFlag.True : BooleanFlag.False;
                device.NtpServerAddress = Value(time, IAPIProperties.IAPI3_CMD_NTP_SERVER);
                // Always recorded as False here, since nothing in these reads gives NTP a DHCP
                // source.
                device.NtpUsesDhcp = BooleanFlag.False;
                return true;
            }
            catch (FormatException ex)
            {
                Dbg.ReportException(ex, "UpdateTimeInfo( {0} )", device);
                return false;
            }
        }

        /// <summary>
        /// Sets time zone, then either the camera's clock (manual, written as local time of the
        /// zone) or NTP. The time zone goes as "(UTC±hh:mm)", which IAPIManager turns into the
        /// value of the camera's iAPI version, or without DST as the zone's standard-time rule.
        /// </summary>
        public TimeConfigurationResult SetDateTime(string nicAddress, string ipAddress, int httpPort, bool manualDateTime, DateTime utcTime, TimeZoneInfo timezone,
            bool usesDst, bool ntpUsesDhcp, string ntpServer, string username, string password, string macAddress, bool isIVA)
        {
            // A throwaway device built from the arguments; isIVA takes the constructor slot that
            // CreateFoundDevice fills with the H-series flag.
            MelralinDevice device = new MelralinDevice(null, isIVA);
            device.SubnetIpAddress = nicAddress;
            device.IpAddress = ipAddress;
            device.HttpPort = 0 == httpPort ? 80 : httpPort;
            device.MacAddress = macAddress;
            device.Username = username;
            device.Password = password;

            // No probe answer is a generic failure; once the probe is answered, a failed version
            // read is reported as bad credentials.
            if (!ProbeAuthentication(device))
            {
                return TimeConfigurationResult.GenericFailure;
            }
            if (null == Read(device, IAPIProperties.IAPI3_CMD_IAPI_VERSION))
            {
                return TimeConfigurationResult.InvalidUsernamePassword;
            }

            // Only the base offset is used, so DST never enters the text: +05:30 gives
            // (UTC+05:30), -03:00 gives (UTC-03:00), and zero gives (UTC).
            TimeSpan offset = timezone.BaseUtcOffset;
            string zoneValue = TimeSpan.Zero == offset ? "(UTC)"
                : string.Format("(UTC{0}{1:hh\\:mm})", offset < TimeSpan.Zero ? "-" : "+", offset.Duration());
            // Without DST an iAPI3 camera gets the zone's standard-time POSIX rule directly (a
            // value holding "UTC" would be rewritten by IAPIManager, so those keep the "(UTC..)" form).
            string standardOnly = DiscoveryHelper.GetPosixStandardTimeOnlyFromTimeZoneInfo(timezone);
            if (!usesDst && IAPIType.iAPI2 != device.IAPIVersion && !string.IsNullOrEmpty(standardOnly) && !standardOnly.Contains("UTC"))
            {
                zoneValue = standardOnly;
            }
            // The zone is written first; if the camera refuses it, date, time and NTP are left
            // untouched.
            if (!Update(device, Key(device, IAPIProperties.IAPI3_CMD_TIME_ZONE, IAPI2_CMD_TIME_ZONE_KEY) + "=" + zoneValue))
            {
                return TimeConfigurationResult.TimeZoneNotSupported;
            }

            if (manualDateTime)
            {
                // The input is labelled UTC, then converted to local time in the chosen zone;
                // 10:00 UTC in a +02:00 zone is written as 12:00.
                DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timezone);
                // iAPI2 takes two updates, date then time, and skips the time when the date fails;
                // iAPI3 takes one update that also switches NTP off.
                bool ok = IAPIType.iAPI2 == device.IAPIVersion
                    ? Update(device, string.Format(IAPIProperties.IAPI2_CMD_SET_DATE_PARAMS, local.Year, local.Month, local.Day))
                      && Update(device, string.Format(IAPIProperties.IAPI2_CMD_SET_TIME_PARAMS, local.Hour, local.Minute, local.Second))
                    : Update(device, IAPIProperties.IAPI3_CMD_NTP_ENABLED + "=0&"
                      + string.Format(IAPIProperties.IAPI3_CMD_SET_DATE_PARAMS, local.Year, local.Month, local.Day) + "&"
                      + string.Format(IAPIProperties.IAPI3_CMD_SET_TIME_PARAMS, local.Hour, local.Minute, local.Second));
                return ok ? TimeConfigurationResult.Success : TimeConfigurationResult.DateTimeFailure;
            }

            // NTP is always switched on; a server is added only when it is neither taken from DHCP
            // nor empty.
            string ntp = IAPIProperties.IAPI3_CMD_NTP_ENABLED + "=1";
            if (!ntpUsesDhcp && !string.IsNullOrEmpty(ntpServer))
            {
                ntp += "&" + IAPIProperties.IAPI3_CMD_NTP_SERVER + "=" + ntpServer;
            }
            return Update(device, ntp) ? TimeConfigurationResult.Success : TimeConfigurationResult.NtpFailure;
        }

        public override TimeConfigurationResult SetNtp(DeviceConfigurationInfo device, bool usesDhcp, string ntpServer)
        {
            // Builds the device from the configuration info, as H-series when its type says so,
            // and probes it before writing; a probe failure is reported as an NTP failure.
            MelralinDevice target = new MelralinDevice(null, DeviceType.MelralinH == device.DeviceType);
            target.SubnetIpAddress = device.SubnetIpAddress;
            target.IpAddress = device.IpAddress;
            target.HttpPort = 0 == device.PortNumber ? 80 : device.PortNumber;
            target.Username = device.Username;
            target.Password = device.Password;
            if (!ProbeAuthentication(target))
            {
                return TimeConfigurationResult.NtpFailure;
            }
            // The same NTP update as in SetDateTime: switch NTP on, and add the server only when
            // it is manual and not empty.
            string ntp = IAPIProperties.IAPI3_CMD_NTP_ENABLED + "=1";
            if (!usesDhcp && !string.IsNullOrEmpty(ntpServer))
            {
                ntp += "&" + IAPIProperties.IAPI3_CMD_NTP_SERVER + "=" + ntpServer;
            }
            return Update(target, ntp) ? TimeConfigurationResult.Success : TimeConfigurationResult.NtpFailure;
        }
        #endregion date and time

        #region network
        public override bool SetNetwork(Device device, bool useDhcp, string newIpAddress, string dnsAddress, string gatewayAddress, string subnetMask, out bool rebooting, out bool failure)
        {
            rebooting = false;
            // Every setting goes in one update joined by '&'. With DHCP only the flag is sent;
            // without it the flag, address and mask are always sent, and the gateway and DNS only
            // when given.
            List<string> values = new List<string>();
            if (useDhcp)
            {
                values.Add(IAPIProperties.IAPI3_CMD_IPV4_DHCP + "=1");
            }
            else
            {
                values.Add(IAPIProperties.IAPI3_CMD_IPV4_DHCP + "=0");
                values.Add(IAPIProperties.IAPI3_CMD_IPV4_ADDRESS + "=" + newIpAddress);
                values.Add(IAPIProperties.IAPI3_CMD_SUBNET_MASK + "=" + subnetMask);
                if (!string.IsNullOrEmpty(gatewayAddress))
                {
                    values.Add(IAPIProperties.IAPI3_CMD_GATEWAY + "=" + gatewayAddress);
                }
                if (!string.IsNullOrEmpty(dnsAddress))
                {
                    values.Add(IAPIProperties.IAPI3_CMD_DNS_SERVER + "=" + dnsAddress);
                }
            }
            bool rv = Update(device, string.Join("&", values));
            // failure is just the opposite of the write result; a refused reboot does not count as
            // failure.
            failure = !rv;
            if (rv)
            {
                // A successful write is followed by a reboot, and rebooting says whether the
                // camera accepted it.
                rebooting = Reboot(device);
            }
            return rv;
        }

        public override bool SetIPAddress(ConflictingDevice device, string nicIpAddress, string existingIPAddress, string newIpAddress, bool useDhcp, out bool rebooting)
        {
            rebooting = false;
            // Works on a device built from the conflict entry at its existing address, H-series
            // when its type says so.
            MelralinDevice target = new MelralinDevice(null, DeviceType.MelralinH == device.DevType);
            target.SubnetIpAddress = nicIpAddress;
            target.IpAddress = existingIPAddress;
            target.MacAddress = device.MacAddress;
            target.Username = device.Username;
            target.Password = device.Password;
            // The new address, and a mask derived from it when the entry has none, are stored on
            // the entry before probing, so they stay set even when the probe fails.
            device.NewIpAddress = newIpAddress;
            if (string.IsNullOrEmpty(device.SubnetMask))
            {
                device.SubnetMask = NetUtilities.SubnetMaskFromAddress(newIpAddress);
            }
            if (!ProbeAuthentication(target))
            {
                return false;
            }
            bool failure;
            // Gateway and DNS are passed empty, so only the DHCP flag, address and mask change.
            return SetNetwork(target, useDhcp, newIpAddress, string.Empty, string.Empty, device.SubnetMask, out rebooting, out failure);
        }

        public override bool SetSubnetMask(Device device, string newSubnetMask, out bool rebooting)
        {
            rebooting = false;
            // A mask change, like an address change, reboots the camera once the write succeeds.
            bool rv = Update(device, IAPIProperties.IAPI3_CMD_SUBNET_MASK + "=" + newSubnetMask);
            if (rv)
            {
                rebooting = Reboot(device);
            }
            return rv;
        }

        public override bool SetDefaultGateway(Device device, string newGateway)
        {
            // No reboot follows a gateway change, unlike address and mask changes.
            return Update(device, IAPIProperties.IAPI3_CMD_GATEWAY + "=" + newGateway);
        }

        /// <summary>
        /// A DNS server from DHCP comes with the camera's DHCP lease; only a manual server is
        /// written.
        /// </summary>
        public override bool SetDnsSettings(Device device, string newDnsServer, bool useDHCP)
        {
            // With DHCP and no server, nothing is written; the result just says whether the camera
            // used DHCP when last read.
            if (useDHCP && string.IsNullOrEmpty(newDnsServer))
            {
                return BooleanFlag.True == device.UsesDhcp;
            }
            return Update(device, IAPIProperties.IAPI3_CMD_DNS_SERVER + "=" + newDnsServer);
        }
        #endregion network

        #region maintenance
        public override bool SystemReboot(Device device, out string rebootMessage)
        {
            bool rv = Reboot(device);
            // The failure text comes from resources; success leaves the message empty.
            rebootMessage = rv ? string.Empty : Properties.Resources.MAINTENANCE_STATUS_FAILURE;
            return rv;
        }

        public override string GetHostname(Device device)
        {
            return Value(Read(device, IAPIProperties.IAPI3_CMD_HOSTNAME), IAPIProperties.IAPI3_CMD_HOSTNAME);
        }

        public override bool SetHostname(Device device, string hostname)
        {
            // The cached hostname changes only when the camera accepts the new one.
            bool rv = Update(device, IAPIProperties.IAPI3_CMD_HOSTNAME + "=" + hostname);
            if (rv)
            {
                device.Hostname = hostname;
            }
            return rv;
        }

        public override bool SetFriendlyName(Device device, string friendlyName)
        {
            // The key follows the device's iAPI version, and DeviceName changes only when the
            // write succeeds.
            bool rv = Update(device, Key(device, IAPIProperties.IAPI3_CMD_FRIENDLY_NAME, IAPIProperties.IAPI2_CMD_FRIENDLY_NAME) + "=" + friendlyName);
            if (rv)
            {
                device.DeviceName = friendlyName;
            }
            return rv;
        }

        /// <summary>
        /// iAPI has no factory reset; the job reports it as failed.
        /// </summary>
        public override bool SystemFactoryDefault(Device device, bool softReset)
        {
            // Always false, whatever softReset says.
            Dbg.WarningTrace("no factory default over iAPI: {0}", device);
            return false;
        }

        /// <summary>
        /// Firmware goes by HTTP POST to /iAPI/firmwareupgrade.cgi?action=upload: with the
        /// two-step Digest exchange for Flex (gen 2), Insight and Digest cameras, else with Basic
        /// credentials through the device's NIC. 0 on success, 3 when the camera refuses the
        /// image.
        /// </summary>
        public override int UpgradeDevice(Device device, string filePath, bool isFlexGen2Camera, bool isInsightCamera, out string message)
        {
            if (isFlexGen2Camera || isInsightCamera || Authentication.Digest == device.Authentication)
            {
                IAPIManager.CustomDigestAuth upload = new IAPIManager.CustomDigestAuth(IAPIManager.CgiType.FwUpgrade, IAPIManager.ActionType.Upload, device);
                return upload.CreateCustomPostDigestHttpReq(device.Username, device.Password, filePath, out message);
            }

            // The upload URI is built for HTTP or HTTPS according to the device's HTTPS-only flag.
            IAPIManager.IAPIHelper target = new IAPIManager.IAPIHelper(device.IsHttpsOnly ? IAPIManager.CommunicationType.Https : IAPIManager.CommunicationType.Http,
                IAPIManager.CgiType.FwUpgrade, IAPIManager.ActionType.Upload, device.IpAddress, null);
            int statusCode;
            string statusMessage, response;
            // The file is posted from the device's NIC as the form field upfile, with type
            // application/octet-stream.
            int rv = onvifClient.FnPostFile(device.SubnetIpAddress, new Uri(target.GetUri()), device.Username, device.Password, null, "upfile", filePath,
                "application/octet-stream", out statusCode, out statusMessage, out response);
            // The message prefers the response body and falls back to the HTTP status text.
            message = string.IsNullOrEmpty(response) ? statusMessage : response;
            // The refusal text is checked before the status, so it gives 3 even with HTTP 200;
            // otherwise success needs both a zero return and status 200, and anything else gives
            // 1.
            if (!string.IsNullOrEmpty(response) && response.Contains("Firmware file is not correct"))
            {
                return 3;
            }
            return (0 == rv && 200 == statusCode) ? 0 : 1;
        }

        public override int UpgradeDeviceEx(Device device, string filePath, out string message)
        {
            // Never treated as Flex gen 2; Insight and Digest cameras still take the Digest path.
            return UpgradeDevice(device, filePath, false, device.IsInsightCamera, out message);
        }

        /// <summary>
        /// iAPI gives no list of accounts; only create, delete and update exist.
        /// </summary>
        public override ReadOnlyCollection<UserInfo> GetUsers(Device device)
        {
            Dbg.WarningTrace("no user list over iAPI: {0}", device);
            return null;
        }

        public override bool CreateUser(Device device, UserInfo user)
        {
            // The level goes through UserInfo.LevelString into the create command, which is sent
            // as a CREATE request.
            return Update(device, string.Format(IAPIProperties.IAPI3_CMD_CREATE_USER, user.Name, user.Password, UserInfo.LevelString(user.Level)), "CREATE");
        }

        public override bool DeleteUser(Device device, UserInfo user)
        {
            return Update(device, string.Format(IAPIProperties.IAPI3_CMD_DELETE_USER, user.Name), "DELETE");
        }

        public override bool UpdateUser(Device device, UserInfo user)
        {
            // iAPI2 has its own password command that takes only name and password; iAPI3 reuses
            // the create command, level included, sent as an UPDATE.
            string value = IAPIType.iAPI2 == device.IAPIVersion
                ? string.Format(IAPIProperties.IAPI2_CMD_CHANGE_PASSWORD, user.Name, user.Password)
                : string.Format(IAPIProperties.IAPI3_CMD_CREATE_USER, user.Name, user.Password, UserInfo.LevelString(user.Level));
            return Update(device, value);
        }

        /// <summary>
        /// Backup, restore, log and support files all return false with the not-supported message,
        /// and every output is empty rather than null.
        /// </summary>
        public override bool GetSystemBackupFiles(Device device, out DeviceNamedFile[] backupFiles, out string message)
        {
            backupFiles = new DeviceNamedFile[0];
            message = Properties.Resources.GENERIC_NOT_SUPPORTED;
            return false;
        }

        public override bool RestoreSystemBackupFiles(Device device, DeviceNamedFileCollection backupFiles, out string message)
        {
            message = Properties.Resources.GENERIC_NOT_SUPPORTED;
            return false;
        }

        public override bool GetSystemLogFile(Device device, bool accessLog, out DeviceFile logFile, out string message)
        {
            logFile = new DeviceFile();
            message = Properties.Resources.GENERIC_NOT_SUPPORTED;
            return false;
        }

        public override bool GetSystemSupportInformationFile(Device device, out DeviceFile supportFile, out string message)
        {
            supportFile = new DeviceFile();
            message = Properties.Resources.GENERIC_NOT_SUPPORTED;
            return false;
        }
        #endregion maintenance

        #region streams and snapshots
        /// <summary>
        /// The snapshot address the device already holds (iAPI names none).
        /// </summary>
        public override string GetUpdatedSnapshotUri(Device device)
        {
            // Nothing is read from the camera; the stored address is returned as it stands.
            return device.SnapshotUri;
        }

        public override Image GetUpdatedSnapshot(Device device)
        {
            return GetSnapshot(device);
        }

        public override Image GetSnapshot(Device device)
        {
            // Without a stored snapshot address this returns null; otherwise OnvifControl fetches
            // the image with the device's credentials.
            if (string.IsNullOrEmpty(device.SnapshotUri))
            {
                Dbg.DebugTrace("no snapshot address for {0}", device);
                return null;
            }
            return OnvifControl.GetSnapshot(device, device.Username, device.Password);
        }

        /// <summary>
        /// The camera's RTSP stream, when its RTSP service is enabled.
        /// </summary>
        public override string GetDefaultStreamUri(Device device)
        {
            Dictionary<string, string> rtsp = Read(device, IAPIProperties.IAPI3_CMD_RTSP_ENABLED, IAPIProperties.IAPI3_CMD_RTSP_PORT);
            if ("1" != Value(rtsp, IAPIProperties.IAPI3_CMD_RTSP_ENABLED))
            {
                return string.Empty;
            }
            string host = NetUtilities.IsIPv6(device.IpAddress) ? "[" + device.IpAddress + "]" : device.IpAddress;
            return string.Format("rtsp://{0}:{1}/", host, Value(rtsp, IAPIProperties.IAPI3_CMD_RTSP_PORT));
        }
        #endregion streams and snapshots

        #region discovery
        public override void InitializeDiscovery()
        {
            // Only the probe results are cleared; cameras waiting in pausedDevices stay queued.
            lock (probeResults)
            {
                probeResults.Clear();
            }
        }

        public override void ListenForDevices(List<string> subnets, bool checkOldThreads)
        {
            // Replaces the NIC filter, then resumes processing and fully handles every camera
            // queued while paused.
            lock (listenSubnets)
            {
                listenSubnets.Clear();
                listenSubnets.AddRange(subnets);
            }
            RestartQueueProcessing(true);
        }

        public override void StopListeningForDevices()
        {
            // Clearing the list removes the filter, so later reports from any NIC are accepted
            // again.
            lock (listenSubnets)
            {
                listenSubnets.Clear();
            }
        }

        public override void PauseQueueProcessing()
        {
            // Only sets the flag; ProcessFoundDevice checks it and queues instead of reading.
            queueProcessingPaused = true;
        }

        /// <summary>
        /// Handles the devices announced while paused: read and reported, or only reported.
        /// </summary>
        public override void RestartQueueProcessing(bool queryDevicesInQueue)
        {
            // The flag is cleared first, and the queue is copied and emptied under its lock, so
            // ProcessFoundDevice can run without holding that lock.
            queueProcessingPaused = false;
            List<KeyValuePair<MelralinDevice, DateTime>> queued;
            lock (pausedDevices)
            {
                queued = new List<KeyValuePair<MelralinDevice, DateTime>>(pausedDevices);
                pausedDevices.Clear();
            }
            foreach (var entry in queued)
            {
                // Each queued camera either goes through ProcessFoundDevice again, NIC filter
                // included, or is reported as found without being read.
                if (queryDevicesInQueue)
                {
                    ProcessFoundDevice(entry.Key, entry.Key.SubnetIpAddress, entry.Value);
                }
                else
                {
                    FireDeviceAdded(entry.Key);
                }
            }
        }

        public override void StopLookingForDevices()
        {
            // Only ends a Scanport run already in progress, since each run resets the flag when it
            // starts.
            stopLooking = true;
        }

        /// <summary>
        /// Broadcasts the Scanport request on the NIC and queues the cameras that answer.
        /// </summary>
        public override void ProbeJob(object subnet)
        {
            try
            {
                // The thread argument is the NIC address as a string.
                List<MelralinDevice> found = Scanport((string)subnet, IPAddress.Broadcast, ScanportSeconds);
                lock (probeResults)
                {
                    foreach (MelralinDevice device in found)
                    {
                        // A camera already waiting with the same MAC is not added again, so
                        // repeated probes before the list is taken give one entry per camera.
                        if (!probeResults.Any(X => 0 == NetUtilities.CompareMacAddress(X.MacAddress, device.MacAddress)))
                        {
                            probeResults.Add(device);
                        }
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                DiagnosticHelper.ReportException(tae, "in Scanport Thread");
                // Thread aborts are logged and rethrown; any other exception is logged and ends
                // only this probe.
                throw;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "in Scanport Thread: {0}", subnet);
            }
        }

        /// <summary>
        /// The address of a CGI camera by its urn (which ends in its MAC address), as
        /// cgi://ip:port/mac/nic.
        /// </summary>
        public override void PerformDProbe(string nicIpAddress, string uuid, out string xAddress)
        {
            xAddress = string.Empty;
            // Only urns that start with the CGI prefix, compared ignoring case, are looked up; any
            // other leaves xAddress empty.
            if (string.IsNullOrEmpty(uuid) || !uuid.StartsWith(MelralinCgiUrnUuidPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            MelralinDevice device = Scanport(nicIpAddress, IPAddress.Broadcast, ScanportSeconds, X => 0 == string.Compare(X.UrnUuid, uuid, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault(X => 0 == string.Compare(X.UrnUuid, uuid, StringComparison.OrdinalIgnoreCase));
            if (null != device)
            {
                xAddress = string.Format("cgi://{0}:{1}/{2}/{3}", device.IpAddress, device.HttpPort, device.MacAddress, device.SubnetIpAddress);
            }
        }

        public override void ProcessProbedDevices(Action<string> action)
        {
            // The list is taken and emptied first, so cameras found during processing wait for the
            // next call.
            foreach (MelralinDevice device in TakeProbedDevices())
            {
                if (null != action)
                {
                    // The callback gets each address before that camera is read.
                    action(device.IpAddress);
                }
                ProcessFoundDevice(device, device.SubnetIpAddress, DateTime.Now);
            }
        }

        public override int CountProbedDevices
        {
            get
            {
                lock (probeResults)
                {
                    return probeResults.Count;
                }
            }
        }

        public override List<Device> ProbedDevices
        {
            // Reading this property empties probeResults, while CountProbedDevices only counts
            // them.
            get { return TakeProbedDevices().Cast<Device>().ToList(); }
        }

        private List<MelralinDevice> TakeProbedDevices()
        {
            lock (probeResults)
            {
                // Copy and clear happen under one lock, so no camera added in between is lost.
                List<MelralinDevice> taken = new List<MelralinDevice>(probeResults);
                probeResults.Clear();
                return taken;
            }
        }

        /// <summary>
        /// A camera answered Scanport (probe or announcement): read it and report it. A camera
        /// already listed with the same address is only reported again; while the queue is paused
        /// it waits for the restart.
        /// </summary>
        public void ProcessFoundDevice(MelralinDevice device, string nicAddress, DateTime found)
        {
            lock (listenSubnets)
            {
                if (0 != listenSubnets.Count && !listenSubnets.Any(X => 0 == NetUtilities.CompareIPAddress(X, nicAddress)))
                {
                    Dbg.DebugTrace("ignoring {0}: NIC {1} not listened on", device, nicAddress);
                    return;
                }
            }
            // While paused, the camera and its found time wait in pausedDevices without being
            // read.
            if (queueProcessingPaused)
            {
                lock (pausedDevices)
                {
                    pausedDevices.Add(new KeyValuePair<MelralinDevice, DateTime>(device, found));
                }
                return;
            }

            // NIC and latest-search flag are set only when the camera is handled, not while it is
            // queued.
            device.SubnetIpAddress = nicAddress;
            device.FoundOnLatestSearch = true;
            Device existing = Devices.Instance.GetDevice(device.UrnUuid);
            // A camera already listed by urn, ready and at the same IP is reported as the listed
            // object without being read again; one at a new address is read and reported as the
            // new object.
            if (null != existing && existing.ReadyForDisplay && 0 == NetUtilities.CompareIPAddress(existing.IpAddress, device.IpAddress))
            {
                existing.FoundOnLatestSearch = true;
                FireDeviceAdded(existing);
                return;
            }

            // A failed population is logged, but the camera is still reported.
            if (!PopulateDevice(device))
            {
                Dbg.ErrorTrace("NO INFO: {0}", device);
            }
            // The elapsed time runs from when the camera was found, so it includes any time spent
            // paused.
            Dbg.InfoTrace(Dbg.TraceLevel.Info, "Melralin.ProbeDevice: {0} : {1}", (DateTime.Now - found), device);
            SyslogClient.Instance.Send(SyslogFacility.Application, SyslogSeverity.Informational, "Melralin.ProbeDevice: {0} : {1}", (DateTime.Now - found), device);
            FireDeviceAdded(device);
        }

        private static void FireDeviceAdded(Device device)
        {
            // Copied to a local, so a handler removed on another thread between the check and the
            // call cannot leave a null to invoke.
            var ev = MelralinDeviceAddedEvent;
            if (null != ev)
            {
                ev(null, new NewDeviceArgs { newDevice = device, populate = true, xAddress = string.Empty });
            }
        }
        #endregion discovery
    }
}
