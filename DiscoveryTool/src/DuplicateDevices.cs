using System;

namespace DiscoveryTool
{
    /// <summary>
    /// One device (address and id) of a set that shares an address.
    /// </summary>
    public class DuplicateDevices
    {
        private string ipAddress;
        private string urnUuid;

        public DuplicateDevices(string ipAddress, string urnUuid)
        {
            this.ipAddress = ipAddress;
            this.urnUuid = urnUuid;
        }

        public string GetIPAddress()
        {
            return ipAddress;
        }

        public string GetUrnUuid()
        {
            return urnUuid;
        }
    }
}
