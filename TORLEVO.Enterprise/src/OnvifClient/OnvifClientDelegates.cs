using System;

using System.ServiceModel.Discovery;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using TORLEVO.Enterprise.OnvifClient;

namespace TORLEVO.Enterprise.OnvifClient
{
    #region Events and Delegates
    /// <summary>
    /// Passed to an annoucemenet delegate, which informs the application whether
    /// there is a new announcement, or whether the service has gone offline.
    /// </summary>
    public delegate void OnlineEventdelegate(Object sender, AddressSpecificAnnouncementEventArgs args);

    /// <summary>
    /// Passed to an event delegate, and informs the user of the nature of this offlien event
    /// </summary>
    public delegate void OfflineEventdelegate(Object sender, AddressSpecificAnnouncementEventArgs args);

    public delegate void DiscoveryProgressEventDelegate(Object sender, DiscoveryProgressEventArgs args);

    /// <summary>
    /// Discovery event for a camera that has come online, passed as raw strings: uuid, service
    /// address, types, scope, and the address of the local network interface.
    /// </summary>
    public delegate void v1xOnlineEventdelegate(String newUuid, String xAddress, String types, String scope, String nicipAddress);

    /// <summary>
    /// Discovery event for a camera that has gone offline, identified only by its URN uuid.
    /// </summary>
    public delegate void v1xOfflineEventdelegate(String urnuuid);
    #endregion // Events and Delegates
}
