using System.CodeDom.Compiler;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Onvif.Ptz
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/ptz/wsdl", ConfigurationName="Onvif.Ptz.PTZ")]
    public interface PTZ
    {
        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GetPresets", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: MessageParameterAttribute(Name="Preset")]
        [return: XmlElementAttribute("Preset")]
        PTZPreset[] GetPresets(string ProfileToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/SetPreset", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetPreset(string ProfileToken, string PresetName, ref string PresetToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/RemovePreset", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void RemovePreset(string ProfileToken, string PresetToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GotoPreset", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/GotoHomePosition", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void GotoHomePosition(string ProfileToken, PTZSpeed Speed);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/SetHomePosition", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetHomePosition(string ProfileToken);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/ContinuousMove", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void ContinuousMove(string ProfileToken, PTZSpeed Velocity, [XmlElementAttribute(DataType="duration")] string Timeout);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/RelativeMove", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed);

        [OperationContractAttribute(Action="http://www.onvif.org/ver20/ptz/wsdl/AbsoluteMove", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed);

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

        public PTZPreset[] GetPresets(string ProfileToken)
        {
            return base.Channel.GetPresets(ProfileToken);
        }

        public void SetPreset(string ProfileToken, string PresetName, ref string PresetToken)
        {
            base.Channel.SetPreset(ProfileToken, PresetName, ref PresetToken);
        }

        public void RemovePreset(string ProfileToken, string PresetToken)
        {
            base.Channel.RemovePreset(ProfileToken, PresetToken);
        }

        public void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed)
        {
            base.Channel.GotoPreset(ProfileToken, PresetToken, Speed);
        }

        public void GotoHomePosition(string ProfileToken, PTZSpeed Speed)
        {
            base.Channel.GotoHomePosition(ProfileToken, Speed);
        }

        public void SetHomePosition(string ProfileToken)
        {
            base.Channel.SetHomePosition(ProfileToken);
        }

        public void ContinuousMove(string ProfileToken, PTZSpeed Velocity, string Timeout)
        {
            base.Channel.ContinuousMove(ProfileToken, Velocity, Timeout);
        }

        public void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed)
        {
            base.Channel.RelativeMove(ProfileToken, Translation, Speed);
        }

        public void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed)
        {
            base.Channel.AbsoluteMove(ProfileToken, Position, Speed);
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
