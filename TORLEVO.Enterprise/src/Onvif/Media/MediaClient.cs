using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System;

namespace Onvif.Media
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/media/wsdl", ConfigurationName="Onvif.Media.Media")]
    public interface Media
    {
        [OperationContractAttribute(Action="http://www.onvif.org/ver10/media/wsdl/GetProfiles", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetProfilesResponse GetProfiles(GetProfilesRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/media/wsdl/GetStreamUri", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="MediaUri")]
        MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver10/media/wsdl/GetSnapshotUri", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="MediaUri")]
        MediaUri GetSnapshotUri(string ProfileToken);
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface MediaChannel : Media, IClientChannel
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class MediaClient : ClientBase<Media>, Media
    {
        public MediaClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        GetProfilesResponse Media.GetProfiles(GetProfilesRequest request)
        {
            return base.Channel.GetProfiles(request);
        }

        public Profile[] GetProfiles()
        {
            return ((Media)(this)).GetProfiles(new GetProfilesRequest()).Profiles;
        }

        public MediaUri GetStreamUri(StreamSetup StreamSetup, string ProfileToken)
        {
            return base.Channel.GetStreamUri(StreamSetup, ProfileToken);
        }

        public MediaUri GetSnapshotUri(string ProfileToken)
        {
            return base.Channel.GetSnapshotUri(ProfileToken);
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetProfiles", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public partial class GetProfilesRequest
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetProfilesResponse", WrapperNamespace="http://www.onvif.org/ver10/media/wsdl", IsWrapped=true)]
    public partial class GetProfilesResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/media/wsdl", Order=0)]
        [XmlElementAttribute("Profiles")]
        public Profile[] Profiles;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class Profile {
        [XmlAttributeAttribute()] public string token { get; set; }
        public string Name { get; set; }
        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }
        public AudioSourceConfiguration AudioSourceConfiguration { get; set; }
        public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }
        public AudioEncoderConfiguration AudioEncoderConfiguration { get; set; }
        public VideoAnalyticsConfiguration VideoAnalyticsConfiguration { get; set; }
        public PTZConfiguration PTZConfiguration { get; set; }
        public MetadataConfiguration MetadataConfiguration { get; set; }
    }

    /// <remarks/>
    [XmlIncludeAttribute(typeof(VideoSourceConfiguration))]
    [XmlIncludeAttribute(typeof(AudioSourceConfiguration))]
    [XmlIncludeAttribute(typeof(VideoEncoderConfiguration))]
    [XmlIncludeAttribute(typeof(AudioEncoderConfiguration))]
    [XmlIncludeAttribute(typeof(VideoAnalyticsConfiguration))]
    [XmlIncludeAttribute(typeof(PTZConfiguration))]
    [XmlIncludeAttribute(typeof(MetadataConfiguration))]
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class ConfigurationEntity {
        public string Name { get; set; }
        [XmlAttributeAttribute()] public string token { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class VideoSourceConfiguration : ConfigurationEntity {
        public string SourceToken { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class AudioSourceConfiguration : ConfigurationEntity {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class VideoEncoderConfiguration : ConfigurationEntity {
        public VideoEncoding Encoding { get; set; }
        public float Quality { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class AudioEncoderConfiguration : ConfigurationEntity {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class VideoAnalyticsConfiguration : ConfigurationEntity {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PTZConfiguration : ConfigurationEntity {
        public string NodeToken { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class MetadataConfiguration : ConfigurationEntity {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum VideoEncoding {
        JPEG,
        MPEG4,
        H264,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class MediaUri {
        [XmlElementAttribute(DataType="anyURI")] public string Uri { get; set; }
        public bool InvalidAfterConnect { get; set; }
        public bool InvalidAfterReboot { get; set; }
        [XmlElementAttribute(DataType="duration")] public string Timeout { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class StreamSetup {
        public StreamType Stream { get; set; }
        public Transport Transport { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum StreamType {
        [XmlEnumAttribute("RTP-Unicast")]
        RTPUnicast,
        [XmlEnumAttribute("RTP-Multicast")]
        RTPMulticast,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class Transport {
        public TransportProtocol Protocol { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum TransportProtocol {
        UDP,
        TCP,
        RTSP,
        HTTP,
    }
}
