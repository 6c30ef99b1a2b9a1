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
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemUris", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSystemUrisResponse GetSystemUris(GetSystemUrisRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNetworkInterfaces", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetNetworkInterfacesResponse GetNetworkInterfaces(GetNetworkInterfacesRequest request);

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
        SetDNSResponse SetDNS(SetDNSRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetNetworkDefaultGateway", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="NetworkGateway")]
        NetworkGateway GetNetworkDefaultGateway();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetNetworkDefaultGateway", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SetNetworkDefaultGatewayResponse SetNetworkDefaultGateway(SetNetworkDefaultGatewayRequest request);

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
        SetNTPResponse SetNTP(SetNTPRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemDateAndTime", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetSystemDateAndTime", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetSystemDateAndTime(SetDateTimeType DateTimeType, bool DaylightSavings, TimeZone TimeZone, DateTime UTCDateTime);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetScopesResponse GetScopes(GetScopesRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SetScopesResponse SetScopes(SetScopesRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/AddScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        AddScopesResponse AddScopes(AddScopesRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/RemoveScopes", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        RemoveScopesResponse RemoveScopes(RemoveScopesRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetUsers", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUsersResponse GetUsers(GetUsersRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/CreateUsers", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        CreateUsersResponse CreateUsers(CreateUsersRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/DeleteUsers", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        DeleteUsersResponse DeleteUsers(DeleteUsersRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetUser", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SetUserResponse SetUser(SetUserRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/SetSystemFactoryDefault", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetSystemFactoryDefault(FactoryDefaultType FactoryDefault);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/GetSystemBackup", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSystemBackupResponse GetSystemBackup(GetSystemBackupRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/RestoreSystem", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        RestoreSystemResponse RestoreSystem(RestoreSystemRequest request);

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
        string StartFirmwareUpgrade(out string UploadDelay, out string ExpectedDownTime);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/device/wsdl/StartSystemRestore", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="UploadUri")]
        string StartSystemRestore(out string ExpectedDownTime);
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

        GetCapabilitiesResponse Device.GetCapabilities(GetCapabilitiesRequest request)
        {
            return base.Channel.GetCapabilities(request);
        }

        public Capabilities GetCapabilities(CapabilityCategory[] Category)
        {
            return ((Device)(this)).GetCapabilities(new GetCapabilitiesRequest { Category = Category }).Capabilities;
        }

        GetSystemUrisResponse Device.GetSystemUris(GetSystemUrisRequest request)
        {
            return base.Channel.GetSystemUris(request);
        }

        public SystemLogUri[] GetSystemUris(out string SupportInfoUri, out string SystemBackupUri, out GetSystemUrisResponseExtension Extension)
        {
            GetSystemUrisResponse retVal = ((Device)(this)).GetSystemUris(new GetSystemUrisRequest());
            SupportInfoUri = retVal.SupportInfoUri;
            SystemBackupUri = retVal.SystemBackupUri;
            Extension = retVal.Extension;
            return retVal.SystemLogUris;
        }

        GetNetworkInterfacesResponse Device.GetNetworkInterfaces(GetNetworkInterfacesRequest request)
        {
            return base.Channel.GetNetworkInterfaces(request);
        }

        public NetworkInterface[] GetNetworkInterfaces()
        {
            return ((Device)(this)).GetNetworkInterfaces(new GetNetworkInterfacesRequest()).NetworkInterfaces;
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

        SetDNSResponse Device.SetDNS(SetDNSRequest request)
        {
            return base.Channel.SetDNS(request);
        }

        public void SetDNS(bool FromDHCP, string[] SearchDomain, IPAddress[] DNSManual)
        {
            ((Device)(this)).SetDNS(new SetDNSRequest { FromDHCP = FromDHCP, SearchDomain = SearchDomain, DNSManual = DNSManual });
        }

        public NetworkGateway GetNetworkDefaultGateway()
        {
            return base.Channel.GetNetworkDefaultGateway();
        }

        SetNetworkDefaultGatewayResponse Device.SetNetworkDefaultGateway(SetNetworkDefaultGatewayRequest request)
        {
            return base.Channel.SetNetworkDefaultGateway(request);
        }

        public void SetNetworkDefaultGateway(string[] IPv4Address, string[] IPv6Address)
        {
            ((Device)(this)).SetNetworkDefaultGateway(new SetNetworkDefaultGatewayRequest { IPv4Address = IPv4Address, IPv6Address = IPv6Address });
        }

        public string UpgradeSystemFirmware(AttachmentData Firmware)
        {
            return base.Channel.UpgradeSystemFirmware(Firmware);
        }

        public NTPInformation GetNTP()
        {
            return base.Channel.GetNTP();
        }

        SetNTPResponse Device.SetNTP(SetNTPRequest request)
        {
            return base.Channel.SetNTP(request);
        }

        public void SetNTP(bool FromDHCP, NetworkHost[] NTPManual)
        {
            ((Device)(this)).SetNTP(new SetNTPRequest { FromDHCP = FromDHCP, NTPManual = NTPManual });
        }

        public SystemDateTime GetSystemDateAndTime()
        {
            return base.Channel.GetSystemDateAndTime();
        }

        public void SetSystemDateAndTime(SetDateTimeType DateTimeType, bool DaylightSavings, TimeZone TimeZone, DateTime UTCDateTime)
        {
            base.Channel.SetSystemDateAndTime(DateTimeType, DaylightSavings, TimeZone, UTCDateTime);
        }

        GetScopesResponse Device.GetScopes(GetScopesRequest request)
        {
            return base.Channel.GetScopes(request);
        }

        public Scope[] GetScopes()
        {
            return ((Device)(this)).GetScopes(new GetScopesRequest()).Scopes;
        }

        SetScopesResponse Device.SetScopes(SetScopesRequest request)
        {
            return base.Channel.SetScopes(request);
        }

        public void SetScopes(string[] Scopes)
        {
            ((Device)(this)).SetScopes(new SetScopesRequest { Scopes = Scopes });
        }

        AddScopesResponse Device.AddScopes(AddScopesRequest request)
        {
            return base.Channel.AddScopes(request);
        }

        public void AddScopes(string[] ScopeItem)
        {
            ((Device)(this)).AddScopes(new AddScopesRequest { ScopeItem = ScopeItem });
        }

        RemoveScopesResponse Device.RemoveScopes(RemoveScopesRequest request)
        {
            return base.Channel.RemoveScopes(request);
        }

        public void RemoveScopes(ref string[] ScopeItem)
        {
            ScopeItem = ((Device)(this)).RemoveScopes(new RemoveScopesRequest { ScopeItem = ScopeItem }).ScopeItem;
        }

        GetUsersResponse Device.GetUsers(GetUsersRequest request)
        {
            return base.Channel.GetUsers(request);
        }

        public User[] GetUsers()
        {
            return ((Device)(this)).GetUsers(new GetUsersRequest()).User;
        }

        CreateUsersResponse Device.CreateUsers(CreateUsersRequest request)
        {
            return base.Channel.CreateUsers(request);
        }

        public void CreateUsers(User[] User)
        {
            ((Device)(this)).CreateUsers(new CreateUsersRequest { User = User });
        }

        DeleteUsersResponse Device.DeleteUsers(DeleteUsersRequest request)
        {
            return base.Channel.DeleteUsers(request);
        }

        public void DeleteUsers(string[] Username)
        {
            ((Device)(this)).DeleteUsers(new DeleteUsersRequest { Username = Username });
        }

        SetUserResponse Device.SetUser(SetUserRequest request)
        {
            return base.Channel.SetUser(request);
        }

        public void SetUser(User[] User)
        {
            ((Device)(this)).SetUser(new SetUserRequest { User = User });
        }

        public void SetSystemFactoryDefault(FactoryDefaultType FactoryDefault)
        {
            base.Channel.SetSystemFactoryDefault(FactoryDefault);
        }

        GetSystemBackupResponse Device.GetSystemBackup(GetSystemBackupRequest request)
        {
            return base.Channel.GetSystemBackup(request);
        }

        public BackupFile[] GetSystemBackup()
        {
            return ((Device)(this)).GetSystemBackup(new GetSystemBackupRequest()).BackupFiles;
        }

        RestoreSystemResponse Device.RestoreSystem(RestoreSystemRequest request)
        {
            return base.Channel.RestoreSystem(request);
        }

        public void RestoreSystem(BackupFile[] BackupFiles)
        {
            ((Device)(this)).RestoreSystem(new RestoreSystemRequest { BackupFiles = BackupFiles });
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

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetCapabilities", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetCapabilitiesRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("Category")]
        public CapabilityCategory[] Category;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetCapabilitiesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetCapabilitiesResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute()]
        public Capabilities Capabilities;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetSystemUris", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetSystemUrisRequest
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetSystemUrisResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetSystemUrisResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlArrayItemAttribute("SystemLog", Namespace="http://www.onvif.org/ver10/schema", IsNullable=false)]
        public SystemLogUri[] SystemLogUris;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=1)]
        [XmlElementAttribute(DataType="anyURI")]
        public string SupportInfoUri;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=2)]
        [XmlElementAttribute(DataType="anyURI")]
        public string SystemBackupUri;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=3)]
        [XmlElementAttribute()]
        public GetSystemUrisResponseExtension Extension;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetNetworkInterfaces", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetNetworkInterfacesRequest
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetNetworkInterfacesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetNetworkInterfacesResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("NetworkInterfaces")]
        public NetworkInterface[] NetworkInterfaces;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetDNS", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetDNSRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute()]
        public bool FromDHCP;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=1)]
        [XmlElementAttribute("SearchDomain", DataType="token")]
        public string[] SearchDomain;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=2)]
        [XmlElementAttribute("DNSManual")]
        public IPAddress[] DNSManual;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetDNSResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetDNSResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetNetworkDefaultGateway", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetNetworkDefaultGatewayRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("IPv4Address", DataType="token")]
        public string[] IPv4Address;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=1)]
        [XmlElementAttribute("IPv6Address", DataType="token")]
        public string[] IPv6Address;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetNetworkDefaultGatewayResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetNetworkDefaultGatewayResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetNTP", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetNTPRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute()]
        public bool FromDHCP;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=1)]
        [XmlElementAttribute("NTPManual")]
        public NetworkHost[] NTPManual;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetNTPResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetNTPResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetScopes", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetScopesRequest
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetScopesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetScopesResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("Scopes")]
        public Scope[] Scopes;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetScopes", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetScopesRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("Scopes", DataType="anyURI")]
        public string[] Scopes;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetScopesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetScopesResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="AddScopes", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class AddScopesRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("ScopeItem", DataType="anyURI")]
        public string[] ScopeItem;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="AddScopesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class AddScopesResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RemoveScopes", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class RemoveScopesRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("ScopeItem", DataType="anyURI")]
        public string[] ScopeItem;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RemoveScopesResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class RemoveScopesResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("ScopeItem", DataType="anyURI")]
        public string[] ScopeItem;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetUsers", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetUsersRequest
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetUsersResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetUsersResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("User")]
        public User[] User;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="CreateUsers", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class CreateUsersRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("User")]
        public User[] User;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="CreateUsersResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class CreateUsersResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DeleteUsers", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class DeleteUsersRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("Username")]
        public string[] Username;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DeleteUsersResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class DeleteUsersResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetUser", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetUserRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("User")]
        public User[] User;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetUserResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class SetUserResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetSystemBackup", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetSystemBackupRequest
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetSystemBackupResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class GetSystemBackupResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("BackupFiles")]
        public BackupFile[] BackupFiles;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RestoreSystem", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class RestoreSystemRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
        [XmlElementAttribute("BackupFiles")]
        public BackupFile[] BackupFiles;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RestoreSystemResponse", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
    public partial class RestoreSystemResponse
    {
    }
}
