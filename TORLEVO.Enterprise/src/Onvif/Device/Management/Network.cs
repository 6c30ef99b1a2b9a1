using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;

namespace Onvif.Device.Management
{
    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterface {
        [XmlAttributeAttribute()] public string token { get; set; }
        public bool Enabled { get; set; }
        public NetworkInterfaceInfo Info { get; set; }
        public NetworkInterfaceLink Link { get; set; }
        public IPv4NetworkInterface IPv4 { get; set; }
        public IPv6NetworkInterface IPv6 { get; set; }
        public NetworkInterfaceExtension Extension { get; set; }
        [XmlAnyAttributeAttribute()] public System.Xml.XmlAttribute[] AnyAttr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterfaceInfo {
        public string Name { get; set; }
        [XmlElementAttribute(DataType="token")] public string HwAddress { get; set; }
        public int MTU { get; set; }
        [XmlIgnoreAttribute()] public bool MTUSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterfaceLink {
        public NetworkInterfaceConnectionSetting AdminSettings { get; set; }
        public NetworkInterfaceConnectionSetting OperSettings { get; set; }
        public int InterfaceType { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterfaceConnectionSetting {
        public bool AutoNegotiation { get; set; }
        public int Speed { get; set; }
        public Duplex Duplex { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum Duplex {
        Full,
        Half,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv4NetworkInterface {
        public bool Enabled { get; set; }
        public IPv4Configuration Config { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv4Configuration {
        [XmlElementAttribute("Manual")] public PrefixedIPv4Address[] Manual { get; set; }
        public PrefixedIPv4Address LinkLocal { get; set; }
        public PrefixedIPv4Address FromDHCP { get; set; }
        public bool DHCP { get; set; }
        [XmlAnyElementAttribute()] public System.Xml.XmlElement[] Any { get; set; }
        [XmlAnyAttributeAttribute()] public System.Xml.XmlAttribute[] AnyAttr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PrefixedIPv4Address {
        [XmlElementAttribute(DataType="token")] public string Address { get; set; }
        public int PrefixLength { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv6NetworkInterface {
        public bool Enabled { get; set; }
        public IPv6Configuration Config { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv6Configuration {
        public bool AcceptRouterAdvert { get; set; }
        [XmlIgnoreAttribute()] public bool AcceptRouterAdvertSpecified { get; set; }
        public IPv6DHCPConfiguration DHCP { get; set; }
        [XmlElementAttribute("Manual")] public PrefixedIPv6Address[] Manual { get; set; }
        [XmlElementAttribute("LinkLocal")] public PrefixedIPv6Address[] LinkLocal { get; set; }
        [XmlElementAttribute("FromDHCP")] public PrefixedIPv6Address[] FromDHCP { get; set; }
        [XmlElementAttribute("FromRA")] public PrefixedIPv6Address[] FromRA { get; set; }
        public IPv6ConfigurationExtension Extension { get; set; }
        [XmlAnyAttributeAttribute()] public System.Xml.XmlAttribute[] AnyAttr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv6ConfigurationExtension {
        [XmlAnyElementAttribute()] public System.Xml.XmlElement[] Any { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PrefixedIPv6Address {
        [XmlElementAttribute(DataType="token")] public string Address { get; set; }
        public int PrefixLength { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum IPv6DHCPConfiguration {
        Auto,
        Stateful,
        Stateless,
        Off,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterfaceExtension {
        [XmlAnyElementAttribute()] public System.Xml.XmlElement[] Any { get; set; }
        public int InterfaceType { get; set; }
        [XmlElementAttribute("Dot3")] public Dot3Configuration[] Dot3 { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class Dot3Configuration {
        [XmlAnyElementAttribute()] public System.Xml.XmlElement[] Any { get; set; }
        [XmlAnyAttributeAttribute()] public System.Xml.XmlAttribute[] AnyAttr { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterfaceSetConfiguration {
        public bool Enabled { get; set; }
        [XmlIgnoreAttribute()] public bool EnabledSpecified { get; set; }
        public int MTU { get; set; }
        [XmlIgnoreAttribute()] public bool MTUSpecified { get; set; }
        public IPv4NetworkInterfaceSetConfiguration IPv4 { get; set; }
        public IPv6NetworkInterfaceSetConfiguration IPv6 { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv4NetworkInterfaceSetConfiguration {
        public bool Enabled { get; set; }
        [XmlIgnoreAttribute()] public bool EnabledSpecified { get; set; }
        [XmlElementAttribute("Manual")] public PrefixedIPv4Address[] Manual { get; set; }
        public bool DHCP { get; set; }
        [XmlIgnoreAttribute()] public bool DHCPSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPv6NetworkInterfaceSetConfiguration {
        public bool Enabled { get; set; }
        [XmlIgnoreAttribute()] public bool EnabledSpecified { get; set; }
        [XmlElementAttribute("Manual")] public PrefixedIPv6Address[] Manual { get; set; }
        public IPv6DHCPConfiguration DHCP { get; set; }
        [XmlIgnoreAttribute()] public bool DHCPSpecified { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class HostnameInformation {
        [XmlElementAttribute(DataType="token")] public string Name { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class DNSInformation {
        public bool FromDHCP { get; set; }
        [XmlElementAttribute("DNSFromDHCP")] public IPAddress[] DNSFromDHCP { get; set; }
        [XmlElementAttribute("DNSManual")] public IPAddress[] DNSManual { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class IPAddress {
        public IPType Type { get; set; }
        [XmlElementAttribute(DataType="token")] public string IPv4Address { get; set; }
        [XmlElementAttribute(DataType="token")] public string IPv6Address { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum IPType {
        IPv4,
        IPv6,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkGateway {
        [XmlElementAttribute("IPv4Address")] public string[] IPv4Address { get; set; }
        [XmlElementAttribute("IPv6Address")] public string[] IPv6Address { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NTPInformation {
        public bool FromDHCP { get; set; }
        [XmlElementAttribute("NTPFromDHCP")] public NetworkHost[] NTPFromDHCP { get; set; }
        [XmlElementAttribute("NTPManual")] public NetworkHost[] NTPManual { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class NetworkHost {
        public NetworkHostType Type { get; set; }
        [XmlElementAttribute(DataType="token")] public string IPv4Address { get; set; }
        [XmlElementAttribute(DataType="token")] public string IPv6Address { get; set; }
        [XmlElementAttribute(DataType="token")] public string DNSname { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum NetworkHostType {
        IPv4,
        IPv6,
        DNS,
    }
}
