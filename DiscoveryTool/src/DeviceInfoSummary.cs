using System;

namespace DiscoveryTool
{
    /// <summary>
    /// The identity a device reports about itself (ONVIF GetDeviceInformation or the CGI
    /// equivalent).
    /// </summary>
    public class DeviceInfoSummary
    {
        public string Model { get; set; }
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareID { get; set; }
        public string Manufacturer { get; set; }
        public string ProductID { get; set; }
        public string Description { get; set; }
    }
}
