/*
 * Holds the outcome of applying network settings to one device and turns three public flags into a
 * status index, title and description. Callers set failed, rebooting, success and optionally
 * message; every property checks the flags in the order failed, rebooting, success, so failed wins
 * if several are set.
 */
using System;

namespace DiscoveryTool
{
    public class NetworkConfigurationHelper
    {
        public Device device;
        public String oldAddress;
        public String newAddress;
        public Boolean useDHCP;

        public NetworkConfigurationHelper(Device d)
        {
            device = d;
        }

        /// <summary>
        /// Returns 0 for failed, 1 for success and 2 for rebooting; with no flag set it also
        /// returns 2, although StatusString then reports cancelled.
        /// </summary>
        public int StatusIndex
        {
            get
            {
                if (failed) return 0;
                if (rebooting) return 2;
                if (success) return 1;

                return 2;
            }
        }

        public String message;

        public String StatusString
        {
            get
            {
                if (failed) return Properties.Resources.MAINTENANCE_STATUS_FAILURE;
                if (rebooting) return Properties.Resources.MAINTENANCE_STATUS_REBOOTING;
                if (success) return Properties.Resources.MAINTENANCE_STATUS_SUCCESS;

                return Properties.Resources.RESOLVE_CONFLICT_STATUS_CANCELLED;
            }
        }

        public String StatusDescription
        {
            get
            {
                // A non-empty message replaces only the description; StatusString and StatusIndex
                // still come from the flags.
                if (!String.IsNullOrEmpty(message)) return message;

                if (failed) return Properties.Resources.NETWORK_SETTINGS_DEVICE_REJECTED;
                if (rebooting) return Properties.Resources.NETWORK_SETTINGS_DEVICE_REBOOTING;
                if (success) return Properties.Resources.NETWORK_SETTINGS_DEVICE_SUCCESS;

                return Properties.Resources.NETWORK_SETTINGS_DEVICE_CANCELED;
            }
        }

        /// <summary>
        /// These flags are independent fields, so more than one can be true at once.
        /// </summary>
        public Boolean rebooting;
        public Boolean failed;
        public Boolean success;
    }
}
