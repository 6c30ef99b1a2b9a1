/*
 * Event data carrying a device's new IP address and its uuid.
 */
using System;
using System.Windows.Forms;

namespace DiscoveryTool
{
    public class UpdatedDeviceArgs : System.EventArgs
    {
        public string newIpAddress;
        public string uuid;
    }
}
