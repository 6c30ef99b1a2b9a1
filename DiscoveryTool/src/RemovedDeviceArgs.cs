using System;

namespace DiscoveryTool
{
    public class RemovedDeviceArgs : System.EventArgs
    {
        public string uuid;
    }
}
