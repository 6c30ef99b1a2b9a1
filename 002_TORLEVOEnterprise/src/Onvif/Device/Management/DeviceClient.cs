using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Onvif.Device.Management
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", ConfigurationName="Onvif.Device.Management.Device")]
    public interface Device
    {
        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetDeviceInformation", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="Manufacturer")]
        string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetCapabilities", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="Capabilities")]
        Capabilities GetCapabilities([XmlElementAttribute("Category")] CapabilityCategory[] Category);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemUris", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="SystemLogUris")]
        [return: XmlArrayItemAttribute("SystemLog", Namespace="http://www.onvif.org/ver10/schema", IsNullable=false)]
        SystemLogUri[] GetSystemUris(out string SupportInfoUri, out string SystemBackupUri, out GetSystemUrisResponseExtension Extension);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNetworkInterfaces", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="NetworkInterfaces")]
        [return: XmlElementAttribute("NetworkInterfaces")]
        NetworkInterface[] GetNetworkInterfaces();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetNetworkInterfaces", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="RebootNeeded")]
        bool SetNetworkInterfaces(string InterfaceToken, NetworkInterfaceSetConfiguration NetworkInterface);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetHostname", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="HostnameInformation")]
        HostnameInformation GetHostname();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetHostname", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetHostname(string Name);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SystemReboot", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="Message")]
        string SystemReboot();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetDNS", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="DNSInformation")]
        DNSInformation GetDNS();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetDNS", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetDNS(bool FromDHCP, [XmlElementAttribute("SearchDomain", DataType="token")] string[] SearchDomain, [XmlElementAttribute("DNSManual")] IPAddress[] DNSManual);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNetworkDefaultGateway", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="NetworkGateway")]
        NetworkGateway GetNetworkDefaultGateway();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetNetworkDefaultGateway", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetNetworkDefaultGateway([XmlElementAttribute("IPv4Address", DataType="token")] string[] IPv4Address, [XmlElementAttribute("IPv6Address", DataType="token")] string[] IPv6Address);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/UpgradeSystemFirmware", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="Message")]
        string UpgradeSystemFirmware(AttachmentData Firmware);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNTP", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="NTPInformation")]
        NTPInformation GetNTP();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetNTP", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetNTP(bool FromDHCP, [XmlElementAttribute("NTPManual")] NetworkHost[] NTPManual);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemDateAndTime", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetSystemDateAndTime", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetSystemDateAndTime(SetDateTimeType DateTimeType, bool DaylightSavings, TimeZone TimeZone, DateTime UTCDateTime);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="Scopes")]
        [return: XmlElementAttribute("Scopes")]
        Scope[] GetScopes();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetScopes([XmlElementAttribute("Scopes", DataType="anyURI")] string[] Scopes);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/AddScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void AddScopes([XmlElementAttribute("ScopeItem", DataType="anyURI")] string[] ScopeItem);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/RemoveScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void RemoveScopes([XmlElementAttribute("ScopeItem", DataType="anyURI")] ref string[] ScopeItem);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetUsers", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="User")]
        [return: XmlElementAttribute("User")]
        User[] GetUsers();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/CreateUsers", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void CreateUsers([XmlElementAttribute("User")] User[] User);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/DeleteUsers", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void DeleteUsers([XmlElementAttribute("Username")] string[] Username);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetUser", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetUser([XmlElementAttribute("User")] User[] User);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetSystemFactoryDefault", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetSystemFactoryDefault(FactoryDefaultType FactoryDefault);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemBackup", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="BackupFiles")]
        [return: XmlElementAttribute("BackupFiles")]
        BackupFile[] GetSystemBackup();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/RestoreSystem", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void RestoreSystem([XmlElementAttribute("BackupFiles")] BackupFile[] BackupFiles);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemLog", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="SystemLog")]
        SystemLog GetSystemLog(SystemLogType LogType);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemSupportInformation", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="SupportInformation")]
        SupportInformation GetSystemSupportInformation();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/StartFirmwareUpgrade", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="UploadUri")]
        string StartFirmwareUpgrade([XmlElementAttribute(DataType="duration")] out string UploadDelay, [XmlElementAttribute(DataType="duration")] out string ExpectedDownTime);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/StartSystemRestore", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="UploadUri")]
        string StartSystemRestore([XmlElementAttribute(DataType="duration")] out string ExpectedDownTime);
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface DeviceChannel : Device, IClientChannel
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DeviceClient : ClientBase<Device>, Device
    {
        public DeviceClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId)
        {
            return base.Channel.GetDeviceInformation(out Model, out FirmwareVersion, out SerialNumber, out HardwareId);
        }

        public Capabilities GetCapabilities(CapabilityCategory[] Category)
        {
            return base.Channel.GetCapabilities(Category);
        }

        public SystemLogUri[] GetSystemUris(out string SupportInfoUri, out string SystemBackupUri, out GetSystemUrisResponseExtension Extension)
        {
            return base.Channel.GetSystemUris(out SupportInfoUri, out SystemBackupUri, out Extension);
        }

        public NetworkInterface[] GetNetworkInterfaces()
        {
            return base.Channel.GetNetworkInterfaces();
        }

        public bool SetNetworkInterfaces(string InterfaceToken, NetworkInterfaceSetConfiguration NetworkInterface)
        {
            return base.Channel.SetNetworkInterfaces(InterfaceToken, NetworkInterface);
        }

        public HostnameInformation GetHostname()
        {
            return base.Channel.GetHostname();
        }

        public void SetHostname(string Name)
        {
            base.Channel.SetHostname(Name);
        }

        public string SystemReboot()
        {
            return base.Channel.SystemReboot();
        }

        public DNSInformation GetDNS()
        {
            return base.Channel.GetDNS();
        }

        public void SetDNS(bool FromDHCP, string[] SearchDomain, IPAddress[] DNSManual)
        {
            base.Channel.SetDNS(FromDHCP, SearchDomain, DNSManual);
        }

        public NetworkGateway GetNetworkDefaultGateway()
        {
            return base.Channel.GetNetworkDefaultGateway();
        }

        public void SetNetworkDefaultGateway(string[] IPv4Address, string[] IPv6Address)
        {
            base.Channel.SetNetworkDefaultGateway(IPv4Address, IPv6Address);
        }

        public string UpgradeSystemFirmware(AttachmentData Firmware)
        {
            return base.Channel.UpgradeSystemFirmware(Firmware);
        }

        public NTPInformation GetNTP()
        {
            return base.Channel.GetNTP();
        }

        public void SetNTP(bool FromDHCP, NetworkHost[] NTPManual)
        {
            base.Channel.SetNTP(FromDHCP, NTPManual);
        }

        public SystemDateTime GetSystemDateAndTime()
        {
            return base.Channel.GetSystemDateAndTime();
        }

        public void SetSystemDateAndTime(SetDateTimeType DateTimeType, bool DaylightSavings, TimeZone TimeZone, DateTime UTCDateTime)
        {
            base.Channel.SetSystemDateAndTime(DateTimeType, DaylightSavings, TimeZone, UTCDateTime);
        }

        public Scope[] GetScopes()
        {
            return base.Channel.GetScopes();
        }

        public void SetScopes(string[] Scopes)
        {
            base.Channel.SetScopes(Scopes);
        }

        public void AddScopes(string[] ScopeItem)
        {
            base.Channel.AddScopes(ScopeItem);
        }

        public void RemoveScopes(ref string[] ScopeItem)
        {
            base.Channel.RemoveScopes(ref ScopeItem);
        }

        public User[] GetUsers()
        {
            return base.Channel.GetUsers();
        }

        public void CreateUsers(User[] User)
        {
            base.Channel.CreateUsers(User);
        }

        public void DeleteUsers(string[] Username)
        {
            base.Channel.DeleteUsers(Username);
        }

        public void SetUser(User[] User)
        {
            base.Channel.SetUser(User);
        }

        public void SetSystemFactoryDefault(FactoryDefaultType FactoryDefault)
        {
            base.Channel.SetSystemFactoryDefault(FactoryDefault);
        }

        public BackupFile[] GetSystemBackup()
        {
            return base.Channel.GetSystemBackup();
        }

        public void RestoreSystem(BackupFile[] BackupFiles)
        {
            base.Channel.RestoreSystem(BackupFiles);
        }

        public SystemLog GetSystemLog(SystemLogType LogType)
        {
            return base.Channel.GetSystemLog(LogType);
        }

        public SupportInformation GetSystemSupportInformation()
        {
            return base.Channel.GetSystemSupportInformation();
        }

        public string StartFirmwareUpgrade(out string UploadDelay, out string ExpectedDownTime)
        {
            return base.Channel.StartFirmwareUpgrade(out UploadDelay, out ExpectedDownTime);
        }

        public string StartSystemRestore(out string ExpectedDownTime)
        {
            return base.Channel.StartSystemRestore(out ExpectedDownTime);
        }
    }
}
