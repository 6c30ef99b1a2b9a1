using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// One camera found on the network: identity, network settings, credentials, state, snapshot,
    /// clock, licence and capabilities. OnvifDevice and MelralinDevice derive from it. Every
    /// setter raises PropertyChanged with the property's name when the value changes, so the
    /// device list can refresh the row.
    /// </summary>
    public class Device : INotifyPropertyChanged
    {
        #region fields
        protected DeviceType deviceType;
        /// <summary>
        /// Until told otherwise a device reports no security and an unknown login method.
        /// </summary>
        protected SecurityType securityType = SecurityType.None;
        protected string urnUuid = string.Empty;

        /// <summary>
        /// A new device is Detected until a first successful exchange (CommunicationSuccessful)
        /// makes it Online.
        /// </summary>
        private DeviceStatus currentStatus = DeviceStatus.Detected;
        private CredentialsType credentialsType;
        private Authentication authentication = Authentication.Unknown;
        private IconsType iconsType;
        private IAPIType iAPIVersion;
        private SpecificIAPIVersion specificIAPIVersion;
        private string iAPIVersionStrFormat = string.Empty;

        private string deviceName = string.Empty;
        private string friendlyName = string.Empty;
        private string hardwareID = string.Empty;
        private string model = string.Empty;
        private string manufacturer = string.Empty;
        private string serialNumber = string.Empty;
        private string firmwareVersion = string.Empty;
        private string hostname = string.Empty;
        private string macAddress = string.Empty;

        private string ipAddress = string.Empty;
        private string subnetIpAddress = string.Empty;
        private string subnetMask = string.Empty;
        private string defaultGateway = string.Empty;
        private string dnsIpAddress = string.Empty;
        private int httpPort = 80;
        private BooleanFlag usesDhcp = BooleanFlag.Unknown;
        private bool dnsUsesDhcp;
        private bool dhcpSupported;

        private bool foundOnLatestSearch = true;
        private bool readyForDisplay;
        private bool informationObtained;
        private bool isAutoConfigurationMode;
        private bool isInsightCamera;
        private bool isHttpsOnly;
        private bool forceHttpProtocol;

        private string username = string.Empty;
        private string password = string.Empty;

        private Image snapshot;
        private string snapshotUri = string.Empty;
        private bool snaphotUriExpires;
        private SnapshotTransform snapshotTransform;

        /// <summary>
        /// Unknown flags mean the time settings were never read (see Devices' merge).
        /// </summary>
        private BooleanFlag timeUsesNtp = BooleanFlag.Unknown;
        private BooleanFlag ntpUsesDhcp = BooleanFlag.Unknown;
        private bool timeUsesDst;
        private bool timeStoresLocal;
        private TimeZoneInfo timeZoneInfo = TimeZoneInfo.Utc;
        /// <summary>
        /// DateTime.MinValue means the device's clock was not read.
        /// </summary>
        private DateTime utcTime = DateTime.MinValue;
        private TimeSpan timeOffset = TimeSpan.Zero;
        private string ntpServerAddress = string.Empty;

        private List<string> license_ExpiryDate = new List<string>();
        private List<string> license_LicenseType = new List<string>();
        private string license_Licensed = string.Empty;
        private int license_Full_Suite_Index;
        private bool license_Supported;

        private List<KeyValuePair<string, string>> capabilities = new List<KeyValuePair<string, string>>();
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the old one.
        /// </summary>
        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} [{2}] {3}", GetType().Name, IpAddress, MacAddress, UrnUuid);
        }

        #region identity
        public virtual object DiscoveryData
        {
            // A device made by hand carries no discovery packet.
            get { return null; }
        }

        public string UrnUuid
        {
            get { return urnUuid; }
            set
            {
                // The id is set once: a different non-empty id is logged and dropped. A known MAC
                // that disagrees with the MAC inside a RalraVia id is only logged.
                if (!string.IsNullOrEmpty(urnUuid) && !urnUuid.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: UrnUuid change disallowed: {1} ==> {2}",
                        DiagnosticHelper.CurrentLocation, urnUuid, value);
                    return;
                }
                if (!string.IsNullOrEmpty(this.MacAddress) && DiscoveryHelper.IsRalraViaDevice(value)
                    && 0 != NetUtilities.CompareMacAddress(this.MacAddress, DiscoveryHelper.GetMacAddressFromUUID(value)))
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: new UrnUuid disagrees with MACAddress: {1} !==> {2}",
                        DiagnosticHelper.CurrentLocation, value, this.MacAddress);
                }
                SetField(ref urnUuid, value ?? string.Empty, "UrnUuid");
            }
        }

        public string DeviceName
        {
            get { return deviceName; }
            set { SetField(ref deviceName, value ?? string.Empty, "DeviceName"); }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            set { SetField(ref friendlyName, value ?? string.Empty, "FriendlyName"); }
        }

        public string HardwareID
        {
            get { return hardwareID; }
            set { SetField(ref hardwareID, value ?? string.Empty, "HardwareID"); }
        }

        public string Model
        {
            get { return model; }
            set { SetField(ref model, value ?? string.Empty, "Model"); }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
            set { SetField(ref manufacturer, value ?? string.Empty, "Manufacturer"); }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetField(ref serialNumber, value ?? string.Empty, "SerialNumber"); }
        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set { SetField(ref firmwareVersion, value ?? string.Empty, "FirmwareVersion"); }
        }

        public string Hostname
        {
            get { return hostname; }
            set { SetField(ref hostname, value ?? string.Empty, "Hostname"); }
        }

        /// <summary>
        /// In the dashed upper-case form, e.g. 00-40-8C-AB-12-34; several MACs separated by spaces
        /// mean an address conflict.
        /// </summary>
        public string MacAddress
        {
            get { return macAddress; }
            set { SetField(ref macAddress, value ?? string.Empty, "MacAddress"); }
        }

        /// <summary>
        /// The same device by identity: the same object, the same UrnUuid (ignoring case), or the
        /// same MAC address (so the ONVIF and CGI reports of one camera match).
        /// </summary>
        public virtual bool SameDevice(Device that)
        {
            if (null == that)
            {
                return false;
            }
            if (ReferenceEquals(this, that) || SameDevice(that.UrnUuid))
            {
                return true;
            }
            return !string.IsNullOrEmpty(this.MacAddress) && !string.IsNullOrEmpty(that.MacAddress)
                && 0 == NetUtilities.CompareMacAddress(this.MacAddress, that.MacAddress);
        }

        public bool SameDevice(string urnUuid)
        {
            return !string.IsNullOrEmpty(urnUuid) && urnUuid.Equals(this.UrnUuid, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region network
        public virtual string IpAddress
        {
            get { return ipAddress; }
            set
            {
                if (SetField(ref ipAddress, value ?? string.Empty, "IpAddress"))
                {
                    OnPropertyChanged("IsVisibleFromNic");
                }
            }
        }

        /// <summary>
        /// The address of the local NIC the device was seen on.
        /// </summary>
        public string SubnetIpAddress
        {
            get { return subnetIpAddress; }
            set
            {
                if (SetField(ref subnetIpAddress, value ?? string.Empty, "SubnetIpAddress"))
                {
                    OnPropertyChanged("IsVisibleFromNic");
                }
            }
        }

        /// <summary>
        /// Replaces the stored address as is, bypassing any override of IpAddress (for an
        /// OnvifDevice: no rewrite of the service addresses).
        /// </summary>
        public string ForceIpAddress
        {
            set
            {
                Dbg.DebugTrace("IpAddress {0} ::= {1}", ipAddress, value);
                if (SetField(ref ipAddress, value ?? string.Empty, "IpAddress"))
                {
                    OnPropertyChanged("IsVisibleFromNic");
                }
            }
        }

        public string ForceSubnetIpAddress
        {
            set
            {
                Dbg.DebugTrace("SubnetIpAddress {0} ::= {1}", subnetIpAddress, value);
                SubnetIpAddress = value;
            }
        }

        public string ForceMacAddress
        {
            set
            {
                Dbg.DebugTrace("MacAddress {0} ::= {1}", macAddress, value);
                MacAddress = value;
            }
        }

        public string SubnetMask
        {
            get { return subnetMask; }
            set { SetField(ref subnetMask, value, "SubnetMask"); }
        }

        public string DefaultGateway
        {
            get { return defaultGateway; }
            set { SetField(ref defaultGateway, value, "DefaultGateway"); }
        }

        public string DnsIpAddress
        {
            get { return dnsIpAddress; }
            set { SetField(ref dnsIpAddress, value, "DnsIpAddress"); }
        }

        public int HttpPort
        {
            get { return httpPort; }
            set { SetField(ref httpPort, value, "HttpPort"); }
        }

        public BooleanFlag UsesDhcp
        {
            get { return usesDhcp; }
            set { SetField(ref usesDhcp, value, "UsesDhcp"); }
        }

        public bool DnsUsesDhcp
        {
            get { return dnsUsesDhcp; }
            set { SetField(ref dnsUsesDhcp, value, "DnsUsesDhcp"); }
        }

        public bool DhcpSupported
        {
            get { return dhcpSupported; }
            set { SetField(ref dhcpSupported, value, "DhcpSupported"); }
        }

        /// <summary>
        /// True when the NIC the device was seen on can reach its address.
        /// </summary>
        public bool IsVisibleFromNic
        {
            get
            {
                if (string.IsNullOrEmpty(SubnetIpAddress) || string.IsNullOrEmpty(IpAddress))
                {
                    return false;
                }
                var nic = ArpUtilities.GetNicInfo(SubnetIpAddress);
                return null != nic && nic.CanSee(NetUtilities.ParseIPAddress(IpAddress));
            }
        }

        public bool IsIPv4LinkLocal
        {
            get { return !string.IsNullOrEmpty(IpAddress) && NetUtilities.IsIPv4LinkLocal(IpAddress); }
        }

        /// <summary>
        /// Moves the device onto another local NIC (the one that can reach it).
        /// </summary>
        protected void CorrectSubnetAddress(string nicIpAddress)
        {
            Dbg.WarningTrace("NIC {0} ==> {1} for {2}", SubnetIpAddress, nicIpAddress, this);
            ForceSubnetIpAddress = nicIpAddress;
        }

        /// <summary>
        /// The web page of the device: http, with the port unless it is 80.
        /// </summary>
        public virtual string WebGuiAddress
        {
            get
            {
                string host = NetUtilities.IsIPv6(IpAddress) ? "[" + IpAddress + "]" : IpAddress;
                return (80 == HttpPort || 0 >= HttpPort)
                    ? string.Format("http://{0}/", host)
                    : string.Format("http://{0}:{1}/", host, HttpPort);
            }
        }

        /// <summary>
        /// Probes HttpPort; true when it accepts a TCP connection.
        /// </summary>
        public virtual bool VerifyHttpPort()
        {
            return VerifyHttpPort(HttpPort);
        }

        /// <summary>
        /// True when the device accepts a TCP connection on the port (2 s).
        /// </summary>
        protected bool VerifyHttpPort(int port)
        {
            return 0 < port && !string.IsNullOrEmpty(IpAddress) && NetUtilities.IsTcpPortOpen(IpAddress, port, 2);
        }

        /// <summary>
        /// Pins the device's IP to its MAC in the ARP table of its NIC, so a request reaches this
        /// device even when another one answers on the same address. Not possible without one
        /// known MAC.
        /// </summary>
        public void ClearAndSetArp()
        {
            ClearAndSetArp(IpAddress);
        }

        /// <summary>
        /// As ClearAndSetArp(), for the host of the given service address.
        /// </summary>
        public void ClearAndSetArp(string uri)
        {
            string ip = (null != uri && uri.Contains("://")) ? DiscoveryHelper.ExtractIPFromServiceAddress(uri) : uri;
            if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(MacAddress) || MacAddress.Contains(' ') || string.IsNullOrEmpty(SubnetIpAddress))
            {
                Dbg.DebugTrace("no ARP for {0} ( {1} )", this, uri);
                return;
            }
            ArpUtilities.ClearAndSetArp(ip, MacAddress, SubnetIpAddress);
        }

        /// <summary>
        /// Routes the device's IPv4 link-local address through its NIC.
        /// </summary>
        public void SetupLinkLocal()
        {
            NetUtilities.SetupThisLinkLocal(IpAddress, SubnetIpAddress);
        }

        /// <summary>
        /// Adds the NIC's IPv6 scope to an IPv6 link-local host without one, e.g.
        /// ("fe80::1", "fe80::9%4") gives "fe80::1%4". Anything else comes back unchanged.
        /// </summary>
        public static string ScopedIPAddress(string ip, string nicIpAddress)
        {
            if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(nicIpAddress))
            {
                return ip;
            }
            // A host taken from a URI comes in brackets, "[fe80::1]", and keeps them.
            bool bracketed = ip.StartsWith("[") && ip.EndsWith("]");
            string bare = bracketed ? ip.Substring(1, ip.Length - 2) : ip;
            string scope = ScopeOf(nicIpAddress);
            var address = NetUtilities.ParseIPAddress(bare);
            if (null == scope || null == address || !address.IsIPv6LinkLocal || bare.Contains('%'))
            {
                return ip;
            }
            return bracketed ? "[" + bare + "%" + scope + "]" : bare + "%" + scope;
        }

        /// <summary>
        /// ScopedIPAddress for the host of each URI of a space-separated list, e.g.
        /// "http://[fe80::1]/onvif" on NIC "fe80::9%4" gives "http://[fe80::1%4]/onvif".
        /// </summary>
        public static string ScopedUri(string uri, string nicIpAddress)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return uri;
            }
            var items = uri.Split(' ');
            for (int i = 0; i < items.Length; i++)
            {
                int open = items[i].IndexOf('[');
                int close = (0 <= open) ? items[i].IndexOf(']', open) : -1;
                if (0 <= close)
                {
                    string host = items[i].Substring(open + 1, close - open - 1);
                    items[i] = items[i].Substring(0, open + 1) + ScopedIPAddress(host, nicIpAddress) + items[i].Substring(close);
                }
            }
            return string.Join(" ", items);
        }

        /// <summary>
        /// The scope id of an IPv6 address ("4" of "fe80::9%4"), or null.
        /// </summary>
        private static string ScopeOf(string ip)
        {
            var address = NetUtilities.ParseIPAddress(ip);
            if (null == address || AddressFamily.InterNetworkV6 != address.AddressFamily)
            {
                return null;
            }
            int percent = ip.IndexOf('%');
            if (0 < percent)
            {
                return ip.Substring(percent + 1);
            }
            return (0 != address.ScopeId) ? address.ScopeId.ToString() : null;
        }

        /// <summary>
        /// Moves every URI of a space-separated list onto the new host; URIs of the other address
        /// family, or with a host name, stay as they are.
        /// </summary>
        protected string UpdateUriProperty(string propertyName, string currentValue, string newIp)
        {
            if (string.IsNullOrEmpty(currentValue) || string.IsNullOrEmpty(newIp))
            {
                return currentValue;
            }
            bool newIs6 = NetUtilities.IsIPv6(newIp);
            string bareIp = NetUtilities.RemoveWindowsIPAddressDecorations(newIp); // the IPv6 forms give "[FD77:...]"
            var items = currentValue.Split(' ');
            for (int i = 0; i < items.Length; i++)
            {
                Uri uri;
                if (!Uri.TryCreate(items[i], UriKind.Absolute, out uri))
                {
                    continue;
                }
                var host = NetUtilities.ParseIPAddress(uri.DnsSafeHost);
                if (null == host || newIs6 != NetUtilities.IsIPv6(host))
                {
                    continue;
                }
                var builder = new UriBuilder(uri) { Host = newIs6 ? "[" + bareIp + "]" : bareIp };
                items[i] = builder.Uri.AbsoluteUri;
            }
            string result = string.Join(" ", items);
            Dbg.DebugTrace("{0}: {1} ==> {2}", propertyName, currentValue, result);
            return result;
        }
        #endregion

        #region state
        public DeviceType DeviceType
        {
            get { return deviceType; }
            set { SetField(ref deviceType, value, "DeviceType"); }
        }

        public DeviceStatus CurrentStatus
        {
            get { return currentStatus; }
            set { SetField(ref currentStatus, value, "CurrentStatus"); }
        }

        public bool IsConflicted
        {
            get { return DeviceStatus.DeviceConflict == CurrentStatus || DeviceStatus.WsDiscoveryConflict == CurrentStatus; }
        }

        /// <summary>
        /// The device answered: a Detected or Offline device becomes Online; a conflict or a
        /// firmware upgrade keeps its status.
        /// </summary>
        public void CommunicationSuccessful()
        {
            if (DeviceStatus.Detected == CurrentStatus || DeviceStatus.Offline == CurrentStatus)
            {
                CurrentStatus = DeviceStatus.Online;
            }
        }

        public SecurityType SecurityType
        {
            get { return securityType; }
            set { SetField(ref securityType, value, "SecurityType"); }
        }

        public CredentialsType CredentialsType
        {
            get { return credentialsType; }
            set { SetField(ref credentialsType, value, "CredentialsType"); }
        }

        public Authentication Authentication
        {
            get { return authentication; }
            set { SetField(ref authentication, value, "Authentication"); }
        }

        public IconsType IconsType
        {
            get { return iconsType; }
            set { SetField(ref iconsType, value, "IconsType"); }
        }

        public IAPIType IAPIVersion
        {
            get { return iAPIVersion; }
            set { SetField(ref iAPIVersion, value, "IAPIVersion"); }
        }

        public SpecificIAPIVersion SpecificIAPIVer
        {
            get { return specificIAPIVersion; }
            set { SetField(ref specificIAPIVersion, value, "SpecificIAPIVer"); }
        }

        public string IAPIVersionStrFormat
        {
            get { return iAPIVersionStrFormat; }
            set { SetField(ref iAPIVersionStrFormat, value, "IAPIVersionStrFormat"); }
        }

        public bool FoundOnLatestSearch
        {
            get { return foundOnLatestSearch; }
            set { SetField(ref foundOnLatestSearch, value, "FoundOnLatestSearch"); }
        }

        public bool ReadyForDisplay
        {
            get { return readyForDisplay; }
            set { SetField(ref readyForDisplay, value, "ReadyForDisplay"); }
        }

        public bool InformationObtained
        {
            get { return informationObtained; }
            set { SetField(ref informationObtained, value, "InformationObtained"); }
        }

        public bool IsAutoConfigurationMode
        {
            get { return isAutoConfigurationMode; }
            set { SetField(ref isAutoConfigurationMode, value, "IsAutoConfigurationMode"); }
        }

        public bool IsInsightCamera
        {
            get { return isInsightCamera; }
            set { SetField(ref isInsightCamera, value, "IsInsightCamera"); }
        }

        public bool IsHttpsOnly
        {
            get { return isHttpsOnly; }
            set { SetField(ref isHttpsOnly, value, "IsHttpsOnly"); }
        }

        public bool ForceHttpProtocol
        {
            get { return forceHttpProtocol; }
            set { SetField(ref forceHttpProtocol, value, "ForceHttpProtocol"); }
        }
        #endregion

        #region credentials
        public string Username
        {
            get { return username; }
            set { SetField(ref username, value, "Username"); }
        }

        public string Password
        {
            get { return password; }
            set { SetField(ref password, value, "Password"); }
        }
        #endregion

        #region snapshot
        public Image Snapshot
        {
            get { return snapshot; }
            set { SetField(ref snapshot, value, "Snapshot"); }
        }

        public string SnapshotUri
        {
            get { return snapshotUri; }
            set { SetField(ref snapshotUri, value, "SnapshotUri"); }
        }

        /// <summary>
        /// True when the snapshot URI is only valid for a while and must be fetched again.
        /// </summary>
        public bool SnaphotUriExpires
        {
            get { return snaphotUriExpires; }
            set { SetField(ref snaphotUriExpires, value, "SnaphotUriExpires"); }
        }

        public SnapshotTransform SnapshotTransform
        {
            get { return snapshotTransform; }
            set { SetField(ref snapshotTransform, value, "SnapshotTransform"); }
        }
        #endregion

        #region time
        public BooleanFlag TimeUsesNtp
        {
            get { return timeUsesNtp; }
            set { SetField(ref timeUsesNtp, value, "TimeUsesNtp"); }
        }

        public BooleanFlag NtpUsesDhcp
        {
            get { return ntpUsesDhcp; }
            set { SetField(ref ntpUsesDhcp, value, "NtpUsesDhcp"); }
        }

        public bool TimeUsesDst
        {
            get { return timeUsesDst; }
            set { SetField(ref timeUsesDst, value, "TimeUsesDst"); }
        }

        /// <summary>
        /// True when the device stamps video in local time converted to UTC.
        /// </summary>
        public bool TimeStoresLocal
        {
            get { return timeStoresLocal; }
            set { SetField(ref timeStoresLocal, value, "TimeStoresLocal"); }
        }

        public TimeZoneInfo TimeZoneInfo
        {
            get { return timeZoneInfo; }
            set { SetField(ref timeZoneInfo, value, "TimeZoneInfo"); }
        }

        public DateTime UtcTime
        {
            get { return utcTime; }
            set { SetField(ref utcTime, value, "UtcTime"); }
        }

        /// <summary>
        /// How far the device's clock is from the computer's.
        /// </summary>
        public TimeSpan TimeOffset
        {
            get { return timeOffset; }
            set { SetField(ref timeOffset, value, "TimeOffset"); }
        }

        /// <summary>
        /// UtcTime in the device's time zone; throws when the zone or the time cannot convert.
        /// </summary>
        public DateTime LocalTime
        {
            get { return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(UtcTime, DateTimeKind.Utc), TimeZoneInfo); }
        }

        public string NtpServerAddress
        {
            get { return ntpServerAddress; }
            set { SetField(ref ntpServerAddress, value, "NtpServerAddress"); }
        }
        #endregion

        #region licence
        public List<string> License_ExpiryDate
        {
            get { return license_ExpiryDate; }
        }

        public List<string> License_LicenseType
        {
            get { return license_LicenseType; }
        }

        public string License_Licensed
        {
            get { return license_Licensed; }
            set { SetField(ref license_Licensed, value, "License_Licensed"); }
        }

        public int License_Full_Suite_Index
        {
            get { return license_Full_Suite_Index; }
            set { SetField(ref license_Full_Suite_Index, value, "License_Full_Suite_Index"); }
        }

        public bool License_Supported
        {
            get { return license_Supported; }
            set { SetField(ref license_Supported, value, "License_Supported"); }
        }
        #endregion

        #region capabilities
        /// <summary>
        /// The device's capabilities as name/value pairs (e.g.
        /// "Capabilities.Device.System.FirmwareUpgrade" = "True"). Setting copies the pairs.
        /// </summary>
        public ReadOnlyCollection<KeyValuePair<string, string>> Capabilities
        {
            get
            {
                lock (capabilities)
                {
                    return new List<KeyValuePair<string, string>>(capabilities).AsReadOnly();
                }
            }
            set
            {
                lock (capabilities)
                {
                    capabilities.Clear();
                    if (null != value)
                    {
                        capabilities.AddRange(value);
                    }
                }
                OnPropertyChanged("Capabilities");
            }
        }

        /// <summary>
        /// True when a capability name ends with the key, e.g. ".FirmwareUpgrade".
        /// </summary>
        public bool HasCapability(string key)
        {
            lock (capabilities)
            {
                return capabilities.Any(X => X.Key.EndsWith(key, StringComparison.Ordinal));
            }
        }

        /// <summary>
        /// The value of the first capability whose name ends with the key; empty when there is
        /// none.
        /// </summary>
        public string Capability(string key)
        {
            lock (capabilities)
            {
                foreach (var pair in capabilities)
                {
                    if (pair.Key.EndsWith(key, StringComparison.Ordinal))
                    {
                        return pair.Value ?? string.Empty;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// One element of an array capability: ("x", 1) looks up "x[1]".
        /// </summary>
        public string Capability(string key, int index)
        {
            return Capability(string.Format("{0}[{1}]", key, index));
        }

        /// <summary>
        /// Replaces the value of the capability with this exact name, or adds it.
        /// </summary>
        public void SetCapability(string key, string value)
        {
            lock (capabilities)
            {
                int i = capabilities.FindIndex(X => X.Key == key);
                var pair = new KeyValuePair<string, string>(key, value);
                if (0 <= i)
                {
                    if (capabilities[i].Value == value)
                    {
                        return;
                    }
                    capabilities[i] = pair;
                }
                else
                {
                    capabilities.Add(pair);
                }
            }
            OnPropertyChanged("Capabilities");
        }
        #endregion
    }
}
