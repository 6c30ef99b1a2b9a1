/*
 * Event data for one found device, a populate flag and xAddress.
 */
using System;

namespace DiscoveryTool
{
    public class NewDeviceArgs : System.EventArgs
    {
        public Device newDevice;
        public bool populate;
        public string xAddress;
    }
}
