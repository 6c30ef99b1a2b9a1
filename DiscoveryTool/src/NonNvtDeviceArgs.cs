using System;

namespace DiscoveryTool
{
    /// <summary>
    /// A WS-Discovery device that is not a NetworkVideoTransmitter.
    /// </summary>
    public class NonNvtDeviceArgs : System.EventArgs
    {
        public string nicAddress;
        public string ipAddress;
        public string xAddress;
    }
}
