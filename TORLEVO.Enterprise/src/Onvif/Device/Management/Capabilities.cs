using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;

namespace Onvif.Device.Management
{
    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class Capabilities {
        public AnalyticsCapabilities Analytics { get; set; }
        public DeviceCapabilities Device { get; set; }
        public EventCapabilities Events { get; set; }
        public ImagingCapabilities Imaging { get; set; }
        public MediaCapabilities Media { get; set; }
        public PTZCapabilities PTZ { get; set; }
        public CapabilitiesExtension Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class AnalyticsCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool RuleSupport { get; set; }
        public bool AnalyticsModuleSupport { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class DeviceCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public NetworkCapabilities Network { get; set; }
        public SystemCapabilities System { get; set; }
        public IOCapabilities IO { get; set; }
        public SecurityCapabilities Security { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkCapabilities {
        public bool IPFilter { get; set; }
        public bool ZeroConfiguration { get; set; }
        public bool IPVersion6 { get; set; }
        public bool DynDNS { get; set; }
        public NetworkCapabilitiesExtension Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkCapabilitiesExtension {
        public bool Dot11Configuration { get; set; }
        [XmlIgnoreAttribute()] public bool Dot11ConfigurationSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class SystemCapabilities {
        public bool DiscoveryResolve { get; set; }
        public bool DiscoveryBye { get; set; }
        public bool RemoteDiscovery { get; set; }
        public bool SystemBackup { get; set; }
        public bool SystemLogging { get; set; }
        public bool FirmwareUpgrade { get; set; }
        [XmlElementAttribute("SupportedVersions")] public OnvifVersion[] SupportedVersions { get; set; }
        public SystemCapabilitiesExtension Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class OnvifVersion {
        public int Major { get; set; }
        public int Minor { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class SystemCapabilitiesExtension {
        [XmlAnyElementAttribute()] public System.Xml.XmlElement[] Any { get; set; }
        public bool HttpFirmwareUpgrade { get; set; }
        [XmlIgnoreAttribute()] public bool HttpFirmwareUpgradeSpecified { get; set; }
        public bool HttpSystemBackup { get; set; }
        [XmlIgnoreAttribute()] public bool HttpSystemBackupSpecified { get; set; }
        public bool HttpSystemLogging { get; set; }
        [XmlIgnoreAttribute()] public bool HttpSystemLoggingSpecified { get; set; }
        public bool HttpSupportInformation { get; set; }
        [XmlIgnoreAttribute()] public bool HttpSupportInformationSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IOCapabilities {
        public int InputConnectors { get; set; }
        [XmlIgnoreAttribute()] public bool InputConnectorsSpecified { get; set; }
        public int RelayOutputs { get; set; }
        [XmlIgnoreAttribute()] public bool RelayOutputsSpecified { get; set; }
        public IOCapabilitiesExtension Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IOCapabilitiesExtension {
        public bool Auxiliary { get; set; }
        [XmlIgnoreAttribute()] public bool AuxiliarySpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class SecurityCapabilities {
        [XmlElementAttribute("TLS1.1")] public bool TLS11 { get; set; }
        [XmlElementAttribute("TLS1.2")] public bool TLS12 { get; set; }
        public bool OnboardKeyGeneration { get; set; }
        public bool AccessPolicyConfig { get; set; }
        [XmlElementAttribute("X.509Token")] public bool X509Token { get; set; }
        public bool SAMLToken { get; set; }
        public bool KerberosToken { get; set; }
        public bool RELToken { get; set; }
        public SecurityCapabilitiesExtension Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class SecurityCapabilitiesExtension {
        [XmlElementAttribute("TLS1.0")] public bool TLS10 { get; set; }
        public SecurityCapabilitiesExtension2 Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class SecurityCapabilitiesExtension2 {
        public bool Dot1X { get; set; }
        public bool RemoteUserHandling { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class EventCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool WSSubscriptionPolicySupport { get; set; }
        public bool WSPullPointSupport { get; set; }
        public bool WSPausableSubscriptionManagerInterfaceSupport { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class ImagingCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class MediaCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public RealTimeStreamingCapabilities StreamingCapabilities { get; set; }
        public MediaCapabilitiesExtension Extension { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class RealTimeStreamingCapabilities {
        public bool RTPMulticast { get; set; }
        [XmlIgnoreAttribute()] public bool RTPMulticastSpecified { get; set; }
        public bool RTP_TCP { get; set; }
        [XmlIgnoreAttribute()] public bool RTP_TCPSpecified { get; set; }
        public bool RTP_RTSP_TCP { get; set; }
        [XmlIgnoreAttribute()] public bool RTP_RTSP_TCPSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class MediaCapabilitiesExtension {
        public ProfileCapabilities ProfileCapabilities { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class ProfileCapabilities {
        public int MaximumNumberOfProfiles { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PTZCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class CapabilitiesExtension {
        public DeviceIOCapabilities DeviceIO { get; set; }
        public DisplayCapabilities Display { get; set; }
        public RecordingCapabilities Recording { get; set; }
        public SearchCapabilities Search { get; set; }
        public ReplayCapabilities Replay { get; set; }
        public ReceiverCapabilities Receiver { get; set; }
        public AnalyticsDeviceCapabilities AnalyticsDevice { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class DeviceIOCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public int VideoSources { get; set; }
        public int VideoOutputs { get; set; }
        public int AudioSources { get; set; }
        public int AudioOutputs { get; set; }
        public int RelayOutputs { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class DisplayCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool FixedLayout { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class RecordingCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool ReceiverSource { get; set; }
        public bool MediaProfileSource { get; set; }
        public bool DynamicRecordings { get; set; }
        public bool DynamicTracks { get; set; }
        public int MaxStringLength { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class SearchCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool MetadataSearch { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class ReplayCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class ReceiverCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool RTP_Multicast { get; set; }
        public bool RTP_TCP { get; set; }
        public bool RTP_RTSP_TCP { get; set; }
        public int SupportedReceivers { get; set; }
        public int MaximumRTSPURILength { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class AnalyticsDeviceCapabilities {
        [XmlElementAttribute(DataType="anyURI")] public string XAddr { get; set; }
        public bool RuleSupport { get; set; }
        [XmlIgnoreAttribute()] public bool RuleSupportSpecified { get; set; }
    }
}
