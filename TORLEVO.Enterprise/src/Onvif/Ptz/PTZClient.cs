using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System;

namespace Onvif.Ptz
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", ConfigurationName="Onvif.Ptz.PTZ")]
    public interface PTZ
    {
        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GetPresets", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/SetPreset", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SetPresetResponse SetPreset(SetPresetRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/RemovePreset", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void RemovePreset(string ProfileToken, string PresetToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GotoPreset", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GotoPresetResponse GotoPreset(GotoPresetRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GotoHomePosition", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        GotoHomePositionResponse GotoHomePosition(GotoHomePositionRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/SetHomePosition", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetHomePosition(string ProfileToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/ContinuousMove", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        ContinuousMoveResponse ContinuousMove(ContinuousMoveRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/RelativeMove", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        RelativeMoveResponse RelativeMove(RelativeMoveRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/AbsoluteMove", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        AbsoluteMoveResponse AbsoluteMove(AbsoluteMoveRequest request);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/Stop", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GetStatus", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="PTZStatus")]
        PTZStatus GetStatus(string ProfileToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/SendAuxiliaryCommand", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="AuxiliaryResponse")]
        string SendAuxiliaryCommand(string ProfileToken, string AuxiliaryData);
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface PTZChannel : PTZ, IClientChannel
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class PTZClient : ClientBase<PTZ>, PTZ
    {
        public PTZClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        GetPresetsResponse PTZ.GetPresets(GetPresetsRequest request)
        {
            return base.Channel.GetPresets(request);
        }

        public PTZPreset[] GetPresets(string ProfileToken)
        {
            return ((PTZ)(this)).GetPresets(new GetPresetsRequest { ProfileToken = ProfileToken }).Preset;
        }

        SetPresetResponse PTZ.SetPreset(SetPresetRequest request)
        {
            return base.Channel.SetPreset(request);
        }

        public void SetPreset(string ProfileToken, string PresetName, ref string PresetToken)
        {
            PresetToken = ((PTZ)(this)).SetPreset(new SetPresetRequest { ProfileToken = ProfileToken, PresetName = PresetName, PresetToken = PresetToken }).PresetToken;
        }

        public void RemovePreset(string ProfileToken, string PresetToken)
        {
            base.Channel.RemovePreset(ProfileToken, PresetToken);
        }

        GotoPresetResponse PTZ.GotoPreset(GotoPresetRequest request)
        {
            return base.Channel.GotoPreset(request);
        }

        public void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed)
        {
            ((PTZ)(this)).GotoPreset(new GotoPresetRequest { ProfileToken = ProfileToken, PresetToken = PresetToken, Speed = Speed });
        }

        GotoHomePositionResponse PTZ.GotoHomePosition(GotoHomePositionRequest request)
        {
            return base.Channel.GotoHomePosition(request);
        }

        public void GotoHomePosition(string ProfileToken, PTZSpeed Speed)
        {
            ((PTZ)(this)).GotoHomePosition(new GotoHomePositionRequest { ProfileToken = ProfileToken, Speed = Speed });
        }

        public void SetHomePosition(string ProfileToken)
        {
            base.Channel.SetHomePosition(ProfileToken);
        }

        ContinuousMoveResponse PTZ.ContinuousMove(ContinuousMoveRequest request)
        {
            return base.Channel.ContinuousMove(request);
        }

        public void ContinuousMove(string ProfileToken, PTZSpeed Velocity, string Timeout)
        {
            ((PTZ)(this)).ContinuousMove(new ContinuousMoveRequest { ProfileToken = ProfileToken, Velocity = Velocity, Timeout = Timeout });
        }

        RelativeMoveResponse PTZ.RelativeMove(RelativeMoveRequest request)
        {
            return base.Channel.RelativeMove(request);
        }

        public void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed)
        {
            ((PTZ)(this)).RelativeMove(new RelativeMoveRequest { ProfileToken = ProfileToken, Translation = Translation, Speed = Speed });
        }

        AbsoluteMoveResponse PTZ.AbsoluteMove(AbsoluteMoveRequest request)
        {
            return base.Channel.AbsoluteMove(request);
        }

        public void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed)
        {
            ((PTZ)(this)).AbsoluteMove(new AbsoluteMoveRequest { ProfileToken = ProfileToken, Position = Position, Speed = Speed });
        }

        public void Stop(string ProfileToken, bool PanTilt, bool Zoom)
        {
            base.Channel.Stop(ProfileToken, PanTilt, Zoom);
        }

        public PTZStatus GetStatus(string ProfileToken)
        {
            return base.Channel.GetStatus(ProfileToken);
        }

        public string SendAuxiliaryCommand(string ProfileToken, string AuxiliaryData)
        {
            return base.Channel.SendAuxiliaryCommand(ProfileToken, AuxiliaryData);
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetPresets", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class GetPresetsRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetPresetsResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class GetPresetsResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute("Preset")]
        public PTZPreset[] Preset;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetPreset", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class SetPresetRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        [XmlElementAttribute()]
        public string PresetName;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=2)]
        [XmlElementAttribute()]
        public string PresetToken;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="SetPresetResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class SetPresetResponse
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string PresetToken;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GotoPreset", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class GotoPresetRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        [XmlElementAttribute()]
        public string PresetToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=2)]
        [XmlElementAttribute()]
        public PTZSpeed Speed;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GotoPresetResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class GotoPresetResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GotoHomePosition", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class GotoHomePositionRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        [XmlElementAttribute()]
        public PTZSpeed Speed;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GotoHomePositionResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class GotoHomePositionResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="ContinuousMove", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class ContinuousMoveRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        [XmlElementAttribute()]
        public PTZSpeed Velocity;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=2)]
        [XmlElementAttribute(DataType="duration")]
        public string Timeout;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="ContinuousMoveResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class ContinuousMoveResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RelativeMove", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class RelativeMoveRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        [XmlElementAttribute()]
        public PTZVector Translation;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=2)]
        [XmlElementAttribute()]
        public PTZSpeed Speed;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="RelativeMoveResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class RelativeMoveResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="AbsoluteMove", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class AbsoluteMoveRequest
    {
        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=0)]
        [XmlElementAttribute()]
        public string ProfileToken;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=1)]
        [XmlElementAttribute()]
        public PTZVector Position;

        [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", Order=2)]
        [XmlElementAttribute()]
        public PTZSpeed Speed;
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="AbsoluteMoveResponse", WrapperNamespace="http://www.onvif.org/ver20/ptz/wsdl", IsWrapped=true)]
    public partial class AbsoluteMoveResponse
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PTZSpeed {
        // The wrappers in onvifClient set PanTilt and Zoom fields directly on a new PTZSpeed.
        public PTZSpeed() { PanTilt = new Vector2D(); Zoom = new Vector1D(); }
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PTZVector {
        public Vector2D PanTilt { get; set; }
        public Vector1D Zoom { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class Vector2D {
        [XmlAttributeAttribute()] public float x { get; set; }
        [XmlAttributeAttribute()] public float y { get; set; }
        [XmlAttributeAttribute(DataType="anyURI")] public string space { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class Vector1D {
        [XmlAttributeAttribute()] public float x { get; set; }
        [XmlAttributeAttribute(DataType="anyURI")] public string space { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PTZPreset {
        [XmlAttributeAttribute()] public string token { get; set; }
        public string Name { get; set; }
        public PTZVector PTZPosition { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("svcutil", "4.0.30319.1")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public partial class PTZStatus {
        public PTZVector Position { get; set; }
    }
}
