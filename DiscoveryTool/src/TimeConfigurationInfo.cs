using System;
using System.Collections.Generic;

namespace DiscoveryTool
{
    /// <summary>
    /// The date and time settings to write, and the devices to write them to.
    /// </summary>
    public class TimeConfigurationInfo
    {
        public List<DeviceConfigurationInfo> Devices { get; } = new List<DeviceConfigurationInfo>();
        public string NtpServer { get; set; }
        public bool NtpUsesDhcp { get; set; }
        public bool SyncToComputer { get; set; }
        public bool UsesManual { get; set; }
        public TimeZoneInfo Timezone { get; set; }
        public bool UsesDst { get; set; }
        public DateTime UtcTime { get; set; }
    }
}
