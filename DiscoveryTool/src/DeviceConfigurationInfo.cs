using System;

namespace DiscoveryTool
{
    /// <summary>
    /// What a worker thread needs of one device to configure it, taken from the Device when
    /// made, and the result of the configuration.
    /// </summary>
    public class DeviceConfigurationInfo
    {
        public DeviceConfigurationInfo(Device device)
        {
            DeviceType = device.DeviceType;
            UrnUuid = device.UrnUuid;
            IpAddress = device.IpAddress;
            MacAddress = device.MacAddress;
            SubnetIpAddress = device.SubnetIpAddress;
            PortNumber = device.HttpPort;
            Username = device.Username;
            Password = device.Password;
            TimeZoneInfo = device.TimeZoneInfo;
            OnvifDevice onvifDevice = device as OnvifDevice;
            ServiceAddress = (null != onvifDevice) ? onvifDevice.DevMgmtServiceAddress : string.Empty;
        }

        public DeviceType DeviceType { get; private set; }
        public string UrnUuid { get; private set; }
        public string IpAddress { get; private set; }
        public string MacAddress { get; private set; }
        public string SubnetIpAddress { get; private set; }
        public int PortNumber { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public TimeZoneInfo TimeZoneInfo { get; private set; }
        /// <summary>
        /// The ONVIF device-service address; empty for other devices.
        /// </summary>
        public string ServiceAddress { get; private set; }

        /// <summary>
        /// Unknown until the configuration of this device has been tried.
        /// </summary>
        public TimeConfigurationResult UpdateStatus { get; set; } = TimeConfigurationResult.Unknown;
    }
}
