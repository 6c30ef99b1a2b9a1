using System;

namespace DiscoveryTool
{
    /// <summary>
    /// One ONVIF scope of a device: its URI and whether it is fixed or configurable.
    /// </summary>
    public class ScopeInfo
    {
        public string Url { get; set; }
        public bool Fixed { get; set; }
        public bool Configurable { get; set; }
    }
}
