/*
 * Event data carrying a batch of new-device arguments, starting empty.
 */
using System;
using System.Collections.Generic;

namespace DiscoveryTool
{
    public class NewDeviceCollectionArgs : System.EventArgs
    {
        public List<NewDeviceArgs> newDevices = new List<NewDeviceArgs>();
    }
}
