/*
 * WS-Discovery runs here through one shared discovery engine, used in three ways: a long-lived
 * announcement listener, a timed search on a background thread that probes one NIC after another,
 * and a single unicast probe that waits for the first reply. Each path gets the engine from
 * Discover, which starts it or adds NICs under a lock. Each path uses NicList to turn the caller's
 * NIC strings into the addresses the engine really uses. It then subscribes to RawDiscoveryEvent
 * and drops events whose local address matches none of those NICs. Metadata that passes is stamped
 * by AddAddressExtensions before it goes to a callback, and the helpers at the end read those
 * extensions back by local name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Xml.Linq;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// WS-Discovery searches and Hello/Bye/Scanport listening for the application, on the
    /// library's discovery engine Discovery.DeviceDiscovery: its sniffer sends the probes from
    /// each chosen NIC (WS-Discovery to 239.255.255.250 or FF02::C port 3702, Scanport broadcast
    /// to port 8992) and its raw events, parsed by WsDiscoveryTranslator, carry the EndpointDiscoveryMetadata
    /// handed to the callbacks.
    /// </summary>
    public static class onvifDiscovery
    {
        /// <summary>Namespace of the extensions added here, the one WsDiscoveryTranslator uses for MessageType.</summary>
        private const string ExtensionNamespace = "http://schemas.vendor.example/camera/schema";

        /// <summary>How long ProbeDevice, and a paced probe of a listener, wait for ProbeMatches (the PT5S of the probes).</summary>
        private const int ProbeReplySeconds = 5;

        /// <summary>
        /// Serializes Discover so that two callers cannot both see the engine idle and both call
        /// StartDiscovery on the shared instance.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Minutes between the background probes a listener sends on its NICs, whose ProbeMatches
        /// it reports like Hellos; 0 sends none. Read when a listener is created.
        /// </summary>
        public static int PacedProbeMinutes { get; set; }

        /// <summary>
        /// When true (the default), each metadata handed out carries the addresses the packet was
        /// really exchanged on: LocalIPAddress, RemoteIPAddress and RemoteMACAddress extensions.
        /// </summary>
        public static bool TFS_138067 { get; set; } = true;

        #region AnnouncementListener
        /// <summary>
        /// Raises the online callback for Hello (and Scanport replies, and the ProbeMatches of its
        /// own paced probes) and the offline callback for Bye heard on its NICs. A listener made
        /// with the default constructor listens to nothing.
        /// </summary>
        public class AnnouncementListener
        {
            private readonly OfflineEventdelegate _offline;
            private readonly OnlineEventdelegate _online;
            /// <summary>
            /// Each entry pairs the NIC text as the caller gave it (used in traces) with its parsed
            /// address (used to match an event's local endpoint).
            /// </summary>
            private readonly List<KeyValuePair<string, IPAddress>> _nics;
            private Discovery.DeviceDiscovery _discovery;
            private Timer _pacedProbeTimer;
            private Timer _lifetimeTimer;
            /// <summary>
            /// Set for the reply window after a paced probe. It tells OnRawDiscoveryEvent to treat
            /// ProbeMatches as online, and it stops overlapping timer ticks. The engine is shared,
            /// so a ProbeMatch to another caller's probe on the same NIC in that window is also
            /// reported.
            /// </summary>
            private volatile bool _pacedProbing;

            /// <summary>
            /// Leaves the engine null and subscribes to nothing, so no callback is ever raised and
            /// Close has nothing to release.
            /// </summary>
            public AnnouncementListener()
            {
                _nics = new List<KeyValuePair<string, IPAddress>>();
            }

            /// <summary>
            /// Subscribes before creating the timers, and both timers call back on thread-pool
            /// threads. The lifetime timer fires once, because its period is infinite, and calls
            /// Close. With PacedProbeMinutes = 10, the first paced probe goes out 10 minutes after
            /// construction and then every 10 minutes.
            /// </summary>
            internal AnnouncementListener(OfflineEventdelegate offline, OnlineEventdelegate online, List<KeyValuePair<string, IPAddress>> nics, Discovery.DeviceDiscovery discovery, int lifetimeSeconds)
            {
                _offline = offline;
                _online = online;
                _nics = nics;
                _discovery = discovery;
                _discovery.RawDiscoveryEvent += OnRawDiscoveryEvent;
                // PacedProbeMinutes is read only here, so changing it later affects only listeners
                // created afterwards.
                if (0 < PacedProbeMinutes)
                {
                    TimeSpan pace = TimeSpan.FromMinutes(PacedProbeMinutes);
                    _pacedProbeTimer = new Timer(OnPacedProbe, null, pace, pace);
                }
                if (0 < lifetimeSeconds)
                {
                    _lifetimeTimer = new Timer(X => Close(), null, TimeSpan.FromSeconds(lifetimeSeconds), Timeout.InfiniteTimeSpan);
                }
            }

            /// <summary>While paused, announcements are dropped and no paced probe is sent.</summary>
            public bool Paused { get; set; }

            /// <summary>
            /// Each resource is nulled after release, so a second Close, for example from the
            /// lifetime timer after the caller, does nothing. Only this listener's handler is
            /// removed, and the shared engine keeps running for other users.
            /// </summary>
            public void Close()
            {
                lock (this)
                {
                    if (null != _pacedProbeTimer) { _pacedProbeTimer.Dispose(); _pacedProbeTimer = null; }
                    if (null != _lifetimeTimer) { _lifetimeTimer.Dispose(); _lifetimeTimer = null; }
                    if (null != _discovery) { _discovery.RawDiscoveryEvent -= OnRawDiscoveryEvent; _discovery = null; }
                }
            }

            private void OnPacedProbe(object state)
            {
                // A local copy, because Close may null the field on another thread during this
                // tick.
                Discovery.DeviceDiscovery discovery = _discovery;
                if (Paused || null == discovery || _pacedProbing)
                    return;
                try
                {
                    _pacedProbing = true;
                    foreach (KeyValuePair<string, IPAddress> nic in _nics)
                    {
                        Dbg.DebugTrace("paced probe on {0}", nic.Key);
                        discovery.Probe(nic.Value);
                    }
                    // Keeps _pacedProbing true for 5 s on this thread-pool thread, so ProbeMatches
                    // arriving in that time are reported as online.
                    Thread.Sleep(TimeSpan.FromSeconds(ProbeReplySeconds));
                }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "paced probe");
                    // Other exceptions are only reported, so the timer goes on ticking.
                    if (Dbg.ContainsThreadAbortException(e))
                        throw;
                }
                finally
                {
                    // Clears the window even when a probe threw.
                    _pacedProbing = false;
                }
            }

            private void OnRawDiscoveryEvent(object sender, Discovery.RawDiscoveryEventArgs e)
            {
                if (Paused)
                    return;
                // FirstOrDefault on a KeyValuePair gives a default pair whose Value is null when
                // no NIC matches, which the next line checks.
                KeyValuePair<string, IPAddress> nic = _nics.FirstOrDefault(X => 0 == NetUtilities.CompareIPAddress(X.Value, e.LocalIPEndPoint.Address));
                if (null == nic.Value)
                    return;

                try
                {
                    Discovery.OnvifDiscoveryEventArgs onvif = e as Discovery.OnvifDiscoveryEventArgs;
                    if (null != onvif && null != onvif.EndpointDiscoveryMetadata)
                    {
                        // The multicast target for this NIC's address family, reported so that a
                        // handler knows where the announcement was heard.
                        Uri multicastUri = new Uri("soap.udp://" + Discovery.WsDiscoveryProbe.MulticastTarget(nic.Value));
                        // Hello is always online. A ProbeMatch counts only inside the paced
                        // window. Bye is offline, and any other type raises nothing.
                        bool online = "Hello" == onvif.EdmType || ("ProbeMatch" == onvif.EdmType && _pacedProbing);
                        if ((online && null != _online) || ("Bye" == onvif.EdmType && null != _offline))
                        {
                            // Extensions are added only when a callback will actually run.
                            AddAddressExtensions(onvif.EndpointDiscoveryMetadata, e);
                            AddressSpecificAnnouncementEventArgs args = new AddressSpecificAnnouncementEventArgs(onvif.EndpointDiscoveryMetadata, nic.Value, multicastUri);
                            if (online)
                                _online(this, args);
                            else
                                _offline(this, args);
                        }
                        // An ONVIF event never reaches the Scanport branch, even when it raised
                        // nothing.
                        return;
                    }

                    Discovery.ScanportDiscoveryEventArgs scanport = e as Discovery.ScanportDiscoveryEventArgs;
                    // Only Scanport responses are reported, and unlike the ONVIF branch they get
                    // no address extensions.
                    if (null != scanport && scanport.ScanportDiscoveryResponse.IsResponse && null != _online)
                    {
                        Uri broadcastUri = new Uri("udp://" + new IPEndPoint(Discovery.ScanportProbe.ScanportBroadcastAddress, Discovery.ScanportProbe.ScanportBroadcastPort));
                        _online(this, new AddressSpecificAnnouncementEventArgs(scanport.ScanportDiscoveryResponse, nic.Value, broadcastUri));
                    }
                }
                catch (Exception x)
                {
                    // An exception from a callback is logged and swallowed so that it does not
                    // propagate into the engine's event dispatch.
                    Dbg.ReportException(x, "announcement from {0} via {1}", e.RemoteIPEndPoint, nic.Key);
                    if (Dbg.ContainsThreadAbortException(x))
                        throw;
                }
            }
        }
        #endregion

        #region Listen, search and probe
        /// <summary>
        /// Listens for announcements on the given NIC addresses (all NICs when none is usable).
        /// </summary>
        /// <param name="lifetimeSeconds">Closes the listener after this many seconds; 0 listens until Close.</param>
        public static AnnouncementListener ListenForAllDevices(OfflineEventdelegate offline, OnlineEventdelegate online, string[] nics, int lifetimeSeconds)
        {
            Dbg.DebugTrace("( [{0}], {1} )", null == nics ? string.Empty : String.Join(", ", nics), lifetimeSeconds);
            // The engine is started, or extended with these NICs, before NicList checks the names
            // against the addresses it uses.
            Discovery.DeviceDiscovery discovery = Discover(nics);
            // A given NIC that the engine does not use is left out with a warning. A null or empty
            // array yields every engine address.
            List<KeyValuePair<string, IPAddress>> nicList = NicList(nics, discovery);
            return new AnnouncementListener(offline, online, nicList, discovery, lifetimeSeconds);
        }

        /// <summary>
        /// Searches each NIC in turn for 'seconds', reporting each device's ProbeMatch once per
        /// NIC. The caller joins the returned thread; a search where nothing answers ends empty.
        /// </summary>
        public static Thread AsyncFindDevices(DiscoveryProgressEventDelegate callback, object userState, int seconds, string[] nics)
        {
            return StartSearch(callback, userState, seconds, nics, false);
        }

        /// <summary>As AsyncFindDevices, reporting only ONVIF NetworkVideoTransmitters.</summary>
        public static Thread AsyncFindNetworkVideoTransmitters(DiscoveryProgressEventDelegate callback, object userState, int seconds, string[] nics)
        {
            // The probes are the same as for AsyncFindDevices, and the NVT filter is applied only
            // in the reply handler.
            return StartSearch(callback, userState, seconds, nics, true);
        }

        /// <summary>
        /// Sends the WS-Discovery probes unicast to ipAddress from the NIC nicAddress (all NICs
        /// when empty) and returns its first ProbeMatch, or null when none comes within 5 s.
        /// </summary>
        public static EndpointDiscoveryMetadata ProbeDevice(string ipAddress, string nicAddress)
        {
            IPAddress remote = NetUtilities.ParseIPAddress(ipAddress);
            if (null == remote)
            {
                Dbg.ErrorTrace("( {0}, {1} ) not an IP address", ipAddress, nicAddress);
                return null;
            }
            // An empty nicAddress leaves the engine's NIC set unchanged, and local stays null.
            string[] nics = String.IsNullOrEmpty(nicAddress) ? null : new string[] { nicAddress };
            Discovery.DeviceDiscovery discovery = Discover(nics);
            // local is also null when the given NIC is not one the engine uses. In that case
            // replies are matched on the remote address only.
            IPAddress local = (null == nics) ? null : NicList(nics, discovery).Select(X => X.Value).FirstOrDefault();

            EndpointDiscoveryMetadata found = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            Discovery.DeviceDiscovery.RawDiscoveryEventHandler handler = (sender, e) =>
            {
                Discovery.OnvifDiscoveryEventArgs args = e as Discovery.OnvifDiscoveryEventArgs;
                // Accepts only a ProbeMatch sent from the probed address and, when a NIC was
                // chosen, received on that NIC.
                if (null == args || null == args.EndpointDiscoveryMetadata || "ProbeMatch" != args.EdmType
                    || 0 != NetUtilities.CompareIPAddress(remote, args.RemoteIPEndPoint.Address)
                    || (null != local && 0 != NetUtilities.CompareIPAddress(local, args.LocalIPEndPoint.Address)))
                    return;
                // The lock keeps only the first match. A later match returns before Set and never
                // replaces found.
                lock (answered)
                {
                    if (null != found)
                        return;
                    AddAddressExtensions(args.EndpointDiscoveryMetadata, args);
                    found = args.EndpointDiscoveryMetadata;
                }
                answered.Set();
            };

            // Subscribed before sending, so a reply that arrives at once is not missed.
            discovery.RawDiscoveryEvent += handler;
            try
            {
                discovery.Probe(local, remote);
                // Returns at the first match or after 5 s, whichever comes first.
                answered.WaitOne(TimeSpan.FromSeconds(ProbeReplySeconds));
            }
            finally
            {
                // Unsubscribed in finally, so a Probe that throws still leaves no handler on the
                // shared engine.
                discovery.RawDiscoveryEvent -= handler;
            }
            // Taking the lock makes sure that a handler still inside it has finished writing found
            // before it is read.
            lock (answered)
            {
                Dbg.DebugTrace("( {0}, {1} ) == {2}", ipAddress, nicAddress, null == found ? "null" : found.Address.ToString());
                return found;
            }
        }

        /// <summary>
        /// The discovery engine, running and sending from (and listening on) the given NICs;
        /// Scanport is always handled so that CGI cameras answer the same probes.
        /// </summary>
        internal static Discovery.DeviceDiscovery Discover(string[] nics)
        {
            // One instance serves the whole process, so listeners, searches and probes all share
            // its NICs and events.
            Discovery.DeviceDiscovery discovery = Discovery.DeviceDiscovery.Instance;
            lock (_sync)
            {
                discovery.HandleScanportProtocol = true;
                if (!discovery.IsDiscovering)
                {
                    // The first caller's NICs, or an empty array, decide how the engine starts.
                    discovery.StartDiscovery(false, nics ?? new string[0]);
                }
                else if (null != nics && 0 < nics.Length)
                {
                    // Later calls can only add NICs. A later call with null or empty nics gets
                    // whatever set the engine already has.
                    discovery.AddDiscoveryNicIPAddress(nics);
                }
            }
            return discovery;
        }

        /// <summary>The NICs given (as given, and parsed) that discovery uses; all it uses when none is given.</summary>
        private static List<KeyValuePair<string, IPAddress>> NicList(string[] nics, Discovery.DeviceDiscovery discovery)
        {
            List<KeyValuePair<string, IPAddress>> list = new List<KeyValuePair<string, IPAddress>>();
            if (null == nics || 0 == nics.Length)
            {
                foreach (IPAddress ip in discovery.LocalIPAddresses)
                {
                    list.Add(new KeyValuePair<string, IPAddress>(ip.ToString(), ip));
                }
                return list;
            }
            foreach (string nic in nics)
            {
                IPAddress ip = NetUtilities.ParseIPAddress(nic);
                // A NIC is kept only when it parses and equals one of the engine's addresses under
                // CompareIPAddress. The key keeps the caller's own text.
                if (null != ip && discovery.LocalIPAddresses.Any(X => 0 == NetUtilities.CompareIPAddress(X, ip)))
                    list.Add(new KeyValuePair<string, IPAddress>(nic, ip));
                else
                    Dbg.WarningTrace("Skipping NIC not used for discovery: {0}", nic);
            }
            return list;
        }

        private static Thread StartSearch(DiscoveryProgressEventDelegate callback, object userState, int seconds, string[] nics, bool nvtOnly)
        {
            // A background thread, so it does not keep the process alive, and the caller may Join
            // it.
            Thread thread = new Thread(() => Search(callback, userState, seconds, nics, nvtOnly));
            thread.IsBackground = true;
            thread.Name = "onvifDiscovery search";
            thread.Start();
            return thread;
        }

        private static void Search(DiscoveryProgressEventDelegate callback, object userState, int seconds, string[] nics, bool nvtOnly)
        {
            Discovery.DeviceDiscovery discovery = null;
            Discovery.DeviceDiscovery.RawDiscoveryEventHandler handler = null;
            try
            {
                Dbg.ThreadName = "onvifDiscovery search";
                discovery = Discover(nics);
                List<KeyValuePair<string, IPAddress>> nicList = NicList(nics, discovery);
                // Keys combine the NIC address with the endpoint address, compared
                // case-insensitively. The same device heard on two NICs is reported twice, once
                // for each.
                HashSet<string> reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Written by the loop below and read by the handler on the engine's thread to
                // compute overall progress.
                int current = 0;
                DateTime nicStarted = DateTime.Now;
                // A negative seconds value becomes 0. Then every reply reports progress 100 and
                // the loop never sleeps.
                TimeSpan searchTime = TimeSpan.FromSeconds(Math.Max(0, seconds));

                handler = (sender, e) =>
                {
                    Discovery.OnvifDiscoveryEventArgs args = e as Discovery.OnvifDiscoveryEventArgs;
                    if (null == args || null == args.EndpointDiscoveryMetadata || "ProbeMatch" != args.EdmType)
                        return;
                    // A reply to an earlier NIC's probe that arrives late is still reported,
                    // because the match uses the whole list and not just the current NIC.
                    KeyValuePair<string, IPAddress> nic = nicList.FirstOrDefault(X => 0 == NetUtilities.CompareIPAddress(X.Value, args.LocalIPEndPoint.Address));
                    EndpointDiscoveryMetadata edm = args.EndpointDiscoveryMetadata;
                    if (null == nic.Value || (nvtOnly && !IsNetworkVideoTransmitter(edm)))
                        return;
                    lock (reported)
                    {
                        // HashSet.Add returns false for a pair already reported, so the device is
                        // skipped.
                        if (!reported.Add(nic.Value + " " + edm.Address))
                            return;
                    }
                    AddAddressExtensions(edm, args);
                    // Progress is the time since the current NIC was probed, as a percentage of
                    // searchTime, capped at 100. With seconds = 10 and 4 s gone it is 40. The
                    // overall figure is current * 100 / Count, so for the second of 3 NICs it is
                    // 33. Count is never 0 here, because a NIC matched above.
                    int progress = (0 < searchTime.Ticks) ? (int)Math.Min(100, (DateTime.Now - nicStarted).Ticks * 100 / searchTime.Ticks) : 100;
                    if (null != callback)
                    {
                        try
                        {
                            // Runs on the engine's event thread, not on the search thread.
                            callback(sender, new DiscoveryProgressEventArgs(edm, nic.Key, progress, current * 100 / nicList.Count, userState));
                        }
                        catch (Exception x)
                        {
                            Dbg.ReportException(x, "search callback for {0} via {1}", edm.Address, nic.Key);
                            if (Dbg.ContainsThreadAbortException(x))
                                throw;
                        }
                    }
                };
                discovery.RawDiscoveryEvent += handler;

                // Each NIC gets the whole searchTime, so 3 NICs at 5 s take about 15 s in total.
                for (current = 0; current < nicList.Count; ++current)
                {
                    nicStarted = DateTime.Now;
                    Dbg.DebugTrace("probing {0} for {1} s{2}", nicList[current].Key, seconds, nvtOnly ? " (NVT)" : string.Empty);
                    discovery.Probe(nicList[current].Value);
                    // The time Probe itself took is subtracted from the wait.
                    TimeSpan left = searchTime - (DateTime.Now - nicStarted);
                    if (TimeSpan.Zero < left)
                        Thread.Sleep(left);
                }
                Dbg.DebugTrace("found {0} on [{1}]", reported.Count, String.Join(", ", nicList.Select(X => X.Key)));
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "searching on [{0}]", null == nics ? string.Empty : String.Join(", ", nics));
                if (Dbg.ContainsThreadAbortException(e))
                    throw;
            }
            finally
            {
                // handler is still null when Discover or NicList threw. After this point, late
                // replies are no longer reported.
                if (null != discovery && null != handler)
                    discovery.RawDiscoveryEvent -= handler;
            }
        }
        #endregion

        #region EndpointDiscoveryMetadata helpers
        /// <summary>Looks for "http://www.onvif.org/" + any string + ":NetworkVideoTransmitter" among the types.</summary>
        public static bool IsNetworkVideoTransmitter(EndpointDiscoveryMetadata edm)
        {
            return Discovery.OnvifResponse.IsOnvifNVT(edm);
        }

        /// <summary>Hello, Bye, ProbeMatch, ... as WsDiscoveryTranslator recorded it; null when absent.</summary>
        public static string ExtensionMessageType(EndpointDiscoveryMetadata edm)
        {
            return ExtensionValue(edm, "MessageType");
        }

        /// <summary>The local NIC address the packet was received on; null when absent.</summary>
        public static string ExtensionLocalIPAddress(EndpointDiscoveryMetadata edm)
        {
            return ExtensionValue(edm, "LocalIPAddress");
        }

        /// <summary>The address the packet came from; null when absent.</summary>
        public static string ExtensionRemoteIPAddress(EndpointDiscoveryMetadata edm)
        {
            return ExtensionValue(edm, "RemoteIPAddress");
        }

        /// <summary>The MAC address of the sender, announced by it or found by the sniffer; null when absent.</summary>
        public static string ExtensionRemoteMACAddress(EndpointDiscoveryMetadata edm)
        {
            return ExtensionValue(edm, "RemoteMACAddress");
        }

        public static void DbgTrace_EndpointDiscoveryMetadata(EndpointDiscoveryMetadata edm)
        {
            if (null == edm)
            {
                Dbg.DebugTrace("( null )");
                return;
            }
            Dbg.DebugTrace("{0}: {1}", ExtensionMessageType(edm), edm.Address);
            // An empty label is used when the metadata has no address.
            new Discovery.OnvifResponse(edm).Dump(null == edm.Address ? string.Empty : edm.Address.ToString());
        }

        private static string ExtensionValue(EndpointDiscoveryMetadata edm, string localName)
        {
            if (null == edm)
                return null;
            // Searches every extension element and all its descendants by local name only,
            // ignoring the namespace. The first element in document order wins, even when the
            // device sent it.
            XElement found = edm.Extensions.SelectMany(X => X.DescendantsAndSelf()).FirstOrDefault(X => X.Name.LocalName == localName);
            return (null == found) ? null : found.Value;
        }

        private static void AddAddressExtensions(EndpointDiscoveryMetadata edm, Discovery.RawDiscoveryEventArgs e)
        {
            if (!TFS_138067)
                return;
            // The same metadata object can reach several subscribers of one event, for example a
            // listener and a search, so stamping is serialized on it.
            lock (edm)
            {
                // An existing LocalIPAddress, whether added by an earlier subscriber or sent by
                // the device, means nothing more is added.
                if (null != ExtensionLocalIPAddress(edm))
                    return;
                XNamespace i = ExtensionNamespace;
                edm.Extensions.Add(new XElement(i + "LocalIPAddress", e.LocalIPEndPoint.Address.ToString()));
                edm.Extensions.Add(new XElement(i + "RemoteIPAddress", e.RemoteIPEndPoint.Address.ToString()));
                // The MAC address is added only when NetUtilities does not list it as a known bad
                // value.
                if (!NetUtilities.IsKnownBadMACAddress(e.RemoteMacAddress))
                    edm.Extensions.Add(new XElement(i + "RemoteMACAddress", e.RemoteMacAddress));
            }
        }
        #endregion
    }
}
