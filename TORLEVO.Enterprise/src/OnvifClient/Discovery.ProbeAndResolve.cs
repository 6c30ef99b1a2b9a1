/*
 * Finds network devices from the local host's network cards. The StartDiscovery overloads choose
 * the local addresses to use, publish them as LocalIPAddresses and create a port-filtered UDP
 * sniffer plus an NDP sniffer; IsDiscovering is true while the UDP sniffer exists. Probe and
 * Resolve send WS-Discovery, and optionally Scanport and SSDP, requests out through that sniffer,
 * either at once on one background thread per address or paced by a single task that can be
 * cancelled. IsReachable checks a single host by ARP on IPv4 or NDP on IPv6. StopDiscovery tears
 * both sniffers down, and the pacing loops watch for that.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using System.Linq;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class Discovery
    {
        //-------------------------------------------------------------
        // DyscoveryDevice
        //-------------------------------------------------------------
        public partial class DeviceDiscovery : IDisposable
        {
            /// <summary>
            /// Verifies allowed nic, and removes it if is on the LocalIPAddresses list.
            /// </summary>
            /// <param name="nicAddresses"></param>
            /// <returns>
            /// </returns>
            public bool DropDiscoveryNicIPAddress(params IPAddress[] nicAddresses)
            {
                // A null array is a caller error and throws; an empty array returns false because
                // nothing can be dropped.
                if (null == nicAddresses)
                    throw new ArgumentNullException("nicAddresses");

                if (nicAddresses.Length == 0)
                    return false;

                bool dropped = false;
                // The requested addresses are first passed through RestrictIPAddressCollection, so
                // only the addresses that method keeps are looked up and removed.
                List<IPAddress> niclist = RestrictIPAddressCollection(nicAddresses);
                // Holds the instance lock while removing, so every match is found and removed as
                // one step.
                lock (this)
                {
                    foreach (IPAddress ip in niclist)
                    {
                        // Each address is removed by the index it has at the moment of lookup, so
                        // the indexes found for earlier addresses are not reused after an earlier
                        // removal shifts the list.
                        int i = LocalIPAddresses.IndexOf(ip);
                        if (i >= 0)
                        {
                            _localIPAddress.RemoveAt(i);
                            // The method returns true once any single address has been removed,
                            // even if the others were not found.
                            dropped = true;
                        }
                    }
                }

                return dropped;
            }

            public bool IsReachable(IPAddress remoteIP, IPAddress localIP)
            {
                // Runs the full check and discards the MAC address it finds.
                PhysicalAddress remoteMAC = null;
                return IsReachable(remoteIP, localIP, out remoteMAC);
            }

            public bool IsReachable(string remoteIP, string localIP)
            {
                // Both strings are parsed with NetUtilities.ParseIPAddress before being passed to
                // the IPAddress overload, which then does the null checks.
                return IsReachable(NetUtilities.ParseIPAddress(remoteIP), NetUtilities.ParseIPAddress(localIP));
            }

            public bool IsReachable(IPAddress remoteIP, IPAddress localIP, out PhysicalAddress remoteMAC)
            {
                // remoteMAC starts as null, so every false return leaves it null unless an ARP or
                // NDP call has already filled it in.
                remoteMAC = null;
                if (null == remoteIP)
                    throw new ArgumentNullException("remoteIP");
                if (null == localIP)
                    throw new ArgumentNullException("localIP");

                // The local address has to belong to a card on this host, because its raw NIC
                // information supplies the MAC address used as the NDP source and returned for a
                // self-check.
                NetUtilities.NicInfoSummary localNicInfo = NetUtilities.GetRawNicInfo(localIP);
                if (null == localNicInfo)
                {
                    // Localip isn't the IP address of a card on this host!
                    Dbg.ReportException(new ArgumentOutOfRangeException("localIP", localIP, "localIP must be the IP Address of a local NIC."));
                    // A bad local address is reported through Dbg and gives false instead of
                    // throwing, unlike the null checks above.
                    return false;
                }

                // ARP cannot cross from IPv4 to IPv6, nor NDP the other way, so mixed address
                // families are reported and give false.
                if (remoteIP.AddressFamily != localIP.AddressFamily)
                {
                    Dbg.ReportException(new ArgumentException("localIP and remoteIP must be the same AddressFamily."));
                    return false;
                }

                // When the remote address is the local card itself, no packet is sent; the card's
                // own MAC is returned and the check succeeds.
                if (NetUtilities.CompareIPAddress(remoteIP, localIP) == 0)
                {
                    // IP the host itself!
                    remoteMAC = localNicInfo.PhysicalAddress;
                    return true;
                }

                // IPv4 uses ARP - this always works because ARP isn't handled by the firewall.
                if (NetUtilities.IsIPv4(remoteIP))
                {
                    // IPv4 returns the result of the ARP request straight away; on success
                    // TrySendARP fills remoteMAC.
                    return NetUtilities.IPHLPAPI.TrySendARP(remoteIP, localIP, out remoteMAC);
                } // endif: IPv4 uses ARP

                // IPv6 uses NDP - this is the simple case, so far
                if (null == _ndpSniffer)
                {
                    // The NDP sniffer is created the first time an IPv6 check is made if discovery
                    // has not already created it, and it then stays alive until StopDiscovery
                    // disposes it.
                    _ndpSniffer = new NdpSniffer();
                    _ndpSniffer.NdpSnifferEvent += OnNdpSnifferEvent;
                    _ndpSniffer.Start();
                }
                PhysicalAddress localMAC = localNicInfo.PhysicalAddress;

                // Sends a neighbor solicitation from the local IP and MAC; remoteMAC is filled
                // only when a neighbor advertisement is received.
                if (_ndpSniffer.NeighborSolicit(localIP, localMAC, remoteIP, out remoteMAC))
                {
                    // This simple NDP approach does not catch enough!
                    return true;
                }

                return false;
            }

            public bool IsReachable(string remoteIP, string localIP, out string remoteMAC)
            {
                // Starts as an empty string rather than null, so callers get a usable string on a
                // false result.
                remoteMAC = String.Empty;
                PhysicalAddress remotePA = null;

                if (IsReachable(NetUtilities.ParseIPAddress(remoteIP), NetUtilities.ParseIPAddress(localIP), out remotePA))
                {
                    // The MAC is turned into text only on success; on failure remoteMAC stays
                    // empty.
                    remoteMAC = NetUtilities.MacAddressInHumanFormat(remotePA);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Use if I know the nic addresses.
            /// </summary>
            public void StartDiscovery(bool waitUntilStarted, params string[] nicAddresses)
            {
                // Logs the requested addresses before any parsing, so strings that cannot be used
                // still show in the trace.
                Dbg.DebugTrace("( {0}, [{1}] )",
                                    waitUntilStarted,
                                    String.Join(", ", nicAddresses));

                // Make sure not already listening on these nics!
                if (IsDiscovering)
                {
                    // A running discovery is torn down first, so the old sniffers never stay bound
                    // beside the new ones.
                    StopDiscovery(true);
                }

                // The string list is narrowed to IPAddress values here and handed to the IPAddress
                // overload; that overload finds discovery already stopped and narrows the list
                // again.
                List<IPAddress> niclist = RestrictIPAddressCollection(nicAddresses);
                StartDiscovery(waitUntilStarted, niclist.ToArray());
            }

            /// <summary>
            /// Use if I know the nic addresses.
            /// </summary>
            /// <param name="nicAddresses">Should be only addresses for card addresses that are UP.</param>
            public void StartDiscovery(bool waitUntilStarted, params IPAddress[] nicAddresses)
            {
                Dbg.DebugTrace("( {0}, [{1}] )",
                                    waitUntilStarted,
                                    String.Join<IPAddress>(", ", nicAddresses));

                // Make sure not already listening on these nics!
                if (IsDiscovering)
                {
                    // Stopping here also sets IsDiscovering to false, which a running paced probe
                    // job sees as a shutdown and stops its retries.
                    StopDiscovery(true);
                }

                List<IPAddress> niclist = RestrictIPAddressCollection(nicAddresses);
                // If none of the requested addresses survive RestrictIPAddressCollection, or none
                // were given, discovery falls back to every local NIC address instead of listening
                // on nothing.
                if ((null == niclist) || (0 == niclist.Count))
                {
                    // Not a one of the requested addresses OR niclist is empty
                    // => use all nic interfaces
                    niclist = new List<IPAddress>(AllLocalNicAddresses);
                }

                // Publishes a read-only view of the chosen list; Probe, Resolve and
                // IsDiscoveringOn all iterate or search this collection.
                LocalIPAddresses = niclist.AsReadOnly();

                // The sniffer is created only when none exists; since StopDiscovery runs first
                // whenever discovery is active, each start gets a new sniffer with the current
                // handler flags.
                if (null == _udpSniffer)
                {
                    // Mono: no promiscuous raw receive (ReceiveMessageFrom is not implemented), so the
                    // sniffer listens with plain UDP sockets on the discovery ports added below.
                    _udpSniffer = new UdpSnifferFilteredByPort();
                    // DefaultTTL is copied onto the sniffer before it starts, so later changes to
                    // DefaultTTL do not affect a sniffer already running.
                    _udpSniffer.DefaultTTL = DefaultTTL;
                    _udpSniffer.UdpSnifferEvent += OnUdpSnifferEvent;

                    // Port 3702, the WS-Discovery port, is always added; the ports below are added
                    // only when their handler flag is set, so replies on ports that are not
                    // enabled are filtered out.
                    if (_udpSniffer is UdpSnifferFilteredByPort)
                    {
                        (_udpSniffer as UdpSnifferFilteredByPort).AddPort(3702);
                    }

                    // The handler flags are read only while the sniffer is being created, so
                    // changing one takes effect at the next StartDiscovery.
                    if (HandleScanportProtocol)
                    {
                        if (_udpSniffer is UdpSnifferFilteredByPort)
                        {
                            (_udpSniffer as UdpSnifferFilteredByPort).AddPort(8992);
                        }
                    }

                    if (HandleMessoaHello)
                    {
                        if (_udpSniffer is UdpSnifferFilteredByPort)
                        {
                            (_udpSniffer as UdpSnifferFilteredByPort).AddPort(8848);
                        }
                    }

                    if (HandleMangoHello)
                    {
                        if (_udpSniffer is UdpSnifferFilteredByPort)
                        {
                            (_udpSniffer as UdpSnifferFilteredByPort).AddPort(12345);
                        }
                    }

                    // Port 1900 is the SSDP port, needed when SSDP search replies are to be
                    // received.
                    if (HandleSsdpProtocol)
                    {
                        if (_udpSniffer is UdpSnifferFilteredByPort)
                        {
                            (_udpSniffer as UdpSnifferFilteredByPort).AddPort(1900);
                        }
                    }

                    
                    // Listening begins only after every port has been added, so the port list is
                    // complete before the first packet arrives.
                    _udpSniffer.Start();
                }

                // The NDP sniffer may already exist because IsReachable can create it on its own.
                if (null == _ndpSniffer)
                {
                    _ndpSniffer = new NdpSniffer();
                    _ndpSniffer.NdpSnifferEvent += OnNdpSnifferEvent;
                    try
                    {
                        // A failed NDP start is reported and then ignored, except for a thread
                        // abort, so UDP discovery keeps running without NDP.
                        _ndpSniffer.Start();
                    }
                    catch (Exception ex)
                    {
                        // Mono cannot create IPv6 raw sockets: NDP is lost, UDP discovery goes on.
                        Dbg.ReportException(ex, "StartDiscovery: NdpSniffer.Start()");
                        if (Dbg.ContainsThreadAbortException(ex))
                        {
                            throw;
                        }
                    }
                }

                return;
            }

            public void StartDiscovery(bool waitUntilStarted, bool wantIPv4, bool wantIPv6)
            {
                // Note: default to all addresses if both or neither of the wantIPv4/6 are true.;
                Dbg.DebugTrace("( {0}, {1}, {2} )",
                                            waitUntilStarted,
                                            wantIPv4,
                                            wantIPv6);

                // Asking for neither family means asking for both, so the address list is never
                // empty because of the flags alone.
                if (!wantIPv4 && !wantIPv6)
                {
                    wantIPv4 = true;
                    wantIPv6 = true;
                }

                List<IPAddress> selectedNicIps = new List<IPAddress>();
                // Keeps only addresses of the wanted families and adds each address once, using
                // CompareIPAddress; for example, the same IPv6 link-local address seen on two
                // interfaces ends up in the list once.
                foreach (IPAddress ip in AllLocalNicAddresses)
                {
                    if ((wantIPv4 && NetUtilities.IsIPv4(ip))
                            || (wantIPv6 && NetUtilities.IsIPv6(ip)))
                    {
                        // Don't add duplicates - e.g. AllLocalNicAddresses 
                        // can have multiple ipv6 link local.
                        if (!selectedNicIps.Any(X => NetUtilities.CompareIPAddress(X, ip) == 0))
                        {
                            selectedNicIps.Add(ip);
                        }
                    }
                }

                // Some systems call wake-on-lan nic off even though the user has
                // told it to be ON.
                foreach (IPAddress ip in ArpUtilities.NicIpList)
                {
                    if ((wantIPv4 && NetUtilities.IsIPv4(ip))
                            || (wantIPv6 && NetUtilities.IsIPv6(ip)))
                    {
                        // Don't add duplicates - e.g. AllLocalNicAddresses 
                        // can have multiple ipv6 link local.
                        if (!selectedNicIps.Any(X => NetUtilities.CompareIPAddress(X, ip) == 0))
                        {
                            Dbg.DebugTrace("Selecting+ {0}", ip);
                            selectedNicIps.Add(ip);
                        }
                    }
                }

                // The collected array still goes through RestrictIPAddressCollection and the
                // empty-list fallback in the IPAddress overload.
                StartDiscovery(waitUntilStarted, selectedNicIps.ToArray());
            }

            public void WaitUntilStarted()
            {
            }

            /// <summary>
            /// Stops listening to the NICs, if currently discovering Onvif devices.
            /// If not discovering, do nothing - takes no action.
            /// </summary>
            /// <param name="waitForItToDie">If 'true', wait (block) until the stop request completes.</param>
            public void StopDiscovery(bool waitForItToDie)
            {
                // The handler is removed before Stop and Dispose, so packets that arrive during
                // teardown raise no discovery events.
                if (null != _udpSniffer)
                {
                    _udpSniffer.UdpSnifferEvent -= OnUdpSnifferEvent;

                    _udpSniffer.Stop();
                    _udpSniffer.Dispose();
                    // Setting the field to null is what turns IsDiscovering false; the paced jobs
                    // and the auto-start checks in Probe and Resolve depend on this.
                    _udpSniffer = null;
                }
                if (null != _ndpSniffer)
                {
                    _ndpSniffer.NdpSnifferEvent -= OnNdpSnifferEvent;

                    _ndpSniffer.Stop();
                    _ndpSniffer.Dispose();
                    _ndpSniffer = null;
                }
            }

            public bool IsDiscovering
            {
                // Only the UDP sniffer counts; discovery is active even when the NDP sniffer
                // failed to start.
                get { return (null != _udpSniffer); }
            }

            public bool IsDiscoveringOn(DiscoveryProtocol protocol)
            {
                return IsDiscoveringOn(protocol, null);
            }

            public bool IsDiscoveringOn(DiscoveryProtocol protocol, IPAddress nicAddress)
            {
                if (!IsDiscovering)
                {
                    return false;
                }

                // With a non-null address, discovery counts only if that address is one of the
                // addresses being listened on; a null address skips this check.
                if ((null != nicAddress) && !LocalIPAddresses.Any(P => NetUtilities.CompareIPAddress(P, nicAddress) == 0))
                {
                    return false;
                }

                switch (protocol)
                {
                    default:
                        return false;
                    case DiscoveryProtocol.Arp:
                        // ARP applies only to IPv4 addresses and NDP only to IPv6 ones; every
                        // other listed protocol answers true for any address being listened on.
                        return NetUtilities.IsIPv4(nicAddress);
                    case DiscoveryProtocol.Ndp:
                        return NetUtilities.IsIPv6(nicAddress);
                    case DiscoveryProtocol.WsDiscovery:
                    case DiscoveryProtocol.Onvif:
                        return true;
                    case DiscoveryProtocol.Messoa:
                        return true;
                    case DiscoveryProtocol.Mango:
                        return true;
                    case DiscoveryProtocol.Scanport:
                        return true;
                    case DiscoveryProtocol.Dhcp:
                    case DiscoveryProtocol.Dns:
                    case DiscoveryProtocol.Slp:
                    case DiscoveryProtocol.Ssdp:
                        return true;
                }
            }

            public bool IsDiscoveringOn(DiscoveryProtocol protocol, IPAddress nicAddress, int port)
            {
                if (!IsDiscovering)
                {
                    return false;
                }

                // ICMP is never reported as discovering; for every other protocol the port is not
                // checked and the answer comes from the two-argument overload.
                if (DiscoveryProtocol.ICMP == protocol)
                {
                    return false;
                }

                return IsDiscoveringOn(protocol, nicAddress);
            }

            public bool IsActive(string urnuuid)
            {
                bool active = false;

                // The dictionary is created the first time it is used, so IsActive can be called
                // before any device has been seen and returns false.
                if (null == _activeDevices)
                {
                    _activeDevices = new Dictionary<string, bool>();
                }

                lock (_activeDevices)
                {
                    // Keys are stored in lowercase, so the lookup ignores case; a device that was
                    // never recorded reads as not active.
                    if (_activeDevices.ContainsKey(urnuuid.ToLower()))
                    {
                        active = _activeDevices[urnuuid.ToLower()];
                    }
                }

                return active;
            }

            private void UpdateActive(DiscoveredDevice dd)
            {
                // Devices without a UrnUuid are ignored because the id is the dictionary key.
                if ((null != dd) && (!String.IsNullOrEmpty(dd.UrnUuid)))
                {
                    // Devices found through any protocol other than Onvif or WS-Discovery are
                    // always recorded as active.
                    bool active = true;

                    if ((DiscoveryProtocol.Onvif == dd.Protocol)
                            || (DiscoveryProtocol.WsDiscovery == dd.Protocol))
                    {
                        // For Onvif and WS-Discovery, a device counts as active only after a
                        // Hello, ProbeMatch or ResolveMatch; any other message records it as not
                        // active.
                        active = ((dd.Message == DiscoveryMessage.Hello)
                                || (dd.Message == DiscoveryMessage.ProbeMatch)
                                || (dd.Message == DiscoveryMessage.ResolveMatch)
                                );
                    }

                    if (null == _activeDevices)
                    {
                        _activeDevices = new Dictionary<string, bool>();
                    }

                    lock (_activeDevices)
                    {
                        // Each new message overwrites the earlier state, so the latest message for
                        // a device decides whether IsActive returns true.
                        _activeDevices[dd.UrnUuid.ToLower()] = active;
                    }
                }
            }

            private void PacedProbeJob()
            {
                Dbg.ThreadName = "PacedProbeJob";
                // With 2 rounds and 3000 ms delays, two NICs give roughly: NIC A, wait 3 s, NIC B,
                // wait 3 s, wait 3 s between rounds, NIC A, wait 3 s, NIC B, wait 3 s. That is
                // about 15 s plus the time each Probe call spends sending.
                int numRetries = 2; // Must be at least 1, can be 2.
                int nicDelay = 3000;
                int retryDelay = 3000;

                // Polls every retryDelay until discovery is running; the abort flag is the only
                // way out of this wait besides discovery starting.
                while (!IsDiscovering)
                {
                    if (_abortPacedProbeJob)
                    {
                        // On abort the job clears its own task field and resets the flag, so the
                        // next paced Probe can start a new job.
                        _pacedProbeJob = null;
                        Dbg.DebugTrace("Aborted!");
                        _abortPacedProbeJob = false;
                        return;
                    }

                    Dbg.DebugTrace("Wait until started!");
                    Thread.Sleep(retryDelay);
                    WaitUntilStarted();
                }

                Dbg.DebugTrace("numRetries={0} nicDelay={1} retryDelay={2}", numRetries, nicDelay, retryDelay);

                for (int ii = 0; ii < numRetries; ii++)
                {
                    if (_abortPacedProbeJob)
                    {
                        _pacedProbeJob = null;
                        Dbg.DebugTrace("Aborted!");
                        _abortPacedProbeJob = false;
                        return;
                    }

                    // Discovery raqced in the middle!
                    if (!IsDiscovering)
                    {
                        Dbg.DebugTrace("Abort Retries for discovery shutdown!");
                        break;
                    }

                    // Canceled in the middle!
                    if (_probeTokenValid && _probeToken.IsCancellationRequested)
                    {
                        Dbg.DebugTrace("Abort Retries for user cancel token!");
                        break;
                    }

                    foreach (IPAddress nic in LocalIPAddresses)
                    {
                        if (_abortPacedProbeJob)
                        {
                            _pacedProbeJob = null;
                            Dbg.DebugTrace("Aborted!");
                            _abortPacedProbeJob = false;
                            return;
                        }

                        // Discovery raqced in the middle!
                        if (!IsDiscovering)
                        {
                            Dbg.DebugTrace("Abort Retries for NIC {0} for discovery shutdown!", nic);
                            // These breaks leave only the NIC loop; the round loop then checks the
                            // same conditions again and stops the rounds.
                            break;
                        }

                        // Canceled in the middle!
                        if (_probeTokenValid && _probeToken.IsCancellationRequested)
                        {
                            Dbg.DebugTrace("Abort Retries for NIC {0} user cancel token!", nic);
                            break;
                        }

                        Dbg.DebugTrace("Retry: {0} NIC: {1}", ii, nic);

                        try
                        {
                            // Probe(nic) sends every packet type on this NIC; an error there is
                            // reported and the next NIC is still tried.
                            Probe(nic);
                        }
                        catch (Exception ex)
                        {
                            Dbg.ReportException(ex, "PacedProbeJob: Retry: {0} NIC: {1}", ii, nic);
                            if (Dbg.ContainsThreadAbortException(ex))
                            {
                                throw;
                            }

                            // After a failure, a stopped discovery is treated as the cause and
                            // ends this round instead of trying more NICs.
                            if (!IsDiscovering)
                            {
                                // Degraded error because discovery was closed in midstream!
                                Dbg.DebugTrace("Abort Retries for NIC {0} for discovery shutdown!", nic);
                                break;
                            }
                        }

                        if (_probeTokenValid)
                        {
                            if (_probeToken.IsCancellationRequested)
                            {
                                // Canceled in the middle!
                                Dbg.DebugTrace("Abort Retries for NIC {0} user cancel token!", nic);
                                break;
                            }

                            // Waiting on the token's handle lets a cancel end the 3 s delay at
                            // once instead of after the full sleep.
                            _probeToken.WaitHandle.WaitOne(nicDelay);
                            if (_probeToken.IsCancellationRequested)
                            {
                                // Canceled in the middle!
                                Dbg.DebugTrace("Abort Retries for NIC {0} user cancel token!", nic);
                                break;
                            }
                        }
                        else
                        {
                            Thread.Sleep(nicDelay);
                        }
                    } // endfor: each nic

                    // The delay between rounds is skipped after the last round, so the job ends as
                    // soon as the last NIC's delay is over.
                    if (ii < (numRetries - 1))
                    {
                        // don't need to sleep after last.
                        if (_probeTokenValid)
                        {
                            if (_probeToken.IsCancellationRequested)
                            {
                                // Canceled in the middle!
                                Dbg.DebugTrace("Abort Retries for user cancel token!");
                                break;
                            }

                            _probeToken.WaitHandle.WaitOne(retryDelay);
                            if (_probeToken.IsCancellationRequested)
                            {
                                // Canceled in the middle!
                                Dbg.DebugTrace("Abort Retries for user cancel token!");
                                break;
                            }

                        }
                        else
                        {
                            Thread.Sleep(retryDelay);
                        }
                    }

                } // endfor; retries

                Dbg.DebugTrace("Done!");
                // Clearing _pacedProbeJob allows a new paced job, and clearing _probeTokenValid
                // keeps a later job without a token from reading a stale token.
                _pacedProbeJob = null;
                _probeTokenValid = false;
            }

            private void PacedResolveJob(object parameter)
            {
                // The job needs a non-empty device id passed as a string; otherwise it clears its
                // own task field and ends.
                if (null == parameter)
                {
                    _pacedResolveJob = null;
                    return;
                }

                string urnuuidKey = parameter as string;
                if (String.IsNullOrEmpty(urnuuidKey))
                {
                    _pacedResolveJob = null;
                    return;
                }

                int numRetries = 2; // Must be at least 1, can be 2.
                int nicDelay = 3000;
                int retryDelay = 3000;

                // Unlike the probe job, this wait has no abort check, so it lasts until discovery
                // starts.
                while (!IsDiscovering)
                {
                    Dbg.DebugTrace("Wait until started!");
                    Thread.Sleep(retryDelay);
                    WaitUntilStarted();
                }

                Dbg.DebugTrace("numRetries={0} nicDelay={1} retryDelay={2}", numRetries, nicDelay, retryDelay);

                for (int ii = 0; ii < numRetries; ii++)
                {
                    foreach (IPAddress nic in LocalIPAddresses)
                    {
                        Dbg.DebugTrace("Retry: {0} NIC: {1}", ii, nic);

                        try
                        {
                            // Significance of IPv6 LinkLocal: Adds nic back to allow multicast access!
                            NetUtilities.SetupLinkLocal(nic.ToString());

                            List<DiscoveredDevice> deviceList = Resolve(urnuuidKey, nic);
                            foreach (DiscoveredDevice dd in deviceList)
                            {
                                // Each device in the list that Resolve returns is passed to
                                // FireDiscoveredDevice.
                                FireDiscoveredDevice(dd);
                            }
                        }
                        catch (Exception ex)
                        {
                            Dbg.ReportException(ex, "PacedProbeJob: Retry: {0} NIC: {1}", ii, nic);
                            if (Dbg.ContainsThreadAbortException(ex))
                            {
                                throw;
                            }
                        }

                        // The delay runs even when the resolve failed, so each NIC is tried at a
                        // steady pace.
                        Thread.Sleep(nicDelay);

                    } // endfor: each nic

                    if (ii < (numRetries - 1))
                    {
                        // don't need to sleep after last.
                        Thread.Sleep(retryDelay);
                    }

                } // endfor; retries

                Dbg.DebugTrace("Done!");
                // Clearing the field at the end allows another resolve job to be started.
                _pacedResolveJob = null;
            }         

            /// <summary>
            /// Probes the network to see if there are any WS-Discovery-capable
            /// Onvif or WS-Discovery devices out there.
            /// </summary>
            public void Probe(CancellationToken token)
            {
                // The token is stored in fields shared with PacedProbeJob; if a paced job is
                // already running it picks up this token, because only one job is created.
                _probeToken = token;
                _probeTokenValid = true;
                Probe(paced:true);
            }

            public void Probe(bool paced = false)
            {
                // Probing without a started discovery starts it on every IPv4 and IPv6 NIC
                // address, so a probe always has a sniffer to send through.
                if (!IsDiscovering)
                {
                    StartDiscovery(false, true, true);
                }

                if (paced)
                {
                    // Resetting the abort flag stops an earlier immediate probe from cancelling
                    // the paced job about to run.
                    _abortPacedProbeJob = false;
                    if (_pacedProbeJob == null)
                    {
                        // Only the first one is honored - all are redundant.
                        Dbg.DebugTrace("Create Task for PacedProbeJob");
                        // While a paced job exists, later paced calls only reset the abort flag
                        // and do not start a second task.
                        _pacedProbeJob = Task.Factory.StartNew(PacedProbeJob);
                    }
                }
                else
                {
                    // Stop all the delayed probes immediately.
                    _abortPacedProbeJob = true;

                    string nicList_ = string.Empty;
                    foreach (IPAddress nic in LocalIPAddresses)
                    {
                        if (!String.IsNullOrEmpty(nicList_))
                        {
                            nicList_ += ", ";
                        }
                        nicList_ += nic.ToString();
                    }
                    Dbg.DebugTrace("Probe() => {0}", nicList_);

                    foreach (IPAddress nic in LocalIPAddresses)
                    {
                        // Each thread gets its own IPAddress built from the NIC's bytes, so no
                        // IPAddress instance is shared between threads.
                        IPAddress nic_ = new IPAddress(nic.GetAddressBytes());

                        Thread newThread = new Thread(delegate (Object objIP)
                        {
                            using (ThreadLifetime tlt = new ThreadLifetime())
                            {
                                try
                                {
                                    IPAddress nr_ = objIP as IPAddress;
                                    Dbg.ThreadName = "probe: " + nr_.ToString();

                                    Dbg.DebugTrace("Probe( {0} )", nr_);
                                    // Each NIC is probed on its own thread, so the 100 ms pauses
                                    // inside Probe run on all NICs at the same time rather than
                                    // one after another.
                                    Probe(nr_);
                                }
                                catch (Exception ex)
                                {
                                    Dbg.ReportException(ex, "Probe( {0} )", objIP);
                                    if (Dbg.ContainsThreadAbortException(ex))
                                    {
                                        // Errors are logged and end only that thread; a thread
                                        // abort is rethrown.
                                        throw;
                                    }
                                }
                            }
                        });

                        Dbg.DebugTrace("Probe( {0} ) on orphan thread: [{1}]", nic_, newThread.ManagedThreadId);
                        // Background threads do not keep the process alive after the foreground
                        // threads finish.
                        newThread.IsBackground = true;
                        newThread.Start(nic_);
                    } // endfor: each nic
                }
            }

            /// <summary>
            /// Probes the network on the specified (localIP) adapter to see if there are 
            /// any WS-Discovery-capable Onvif or WS-Discovery devices out there.
            /// </summary>
            public void Probe(string localIP)
            {
                Probe(NetUtilities.ParseIPAddress(localIP));
            }

            public void Probe(IPAddress localIP)
            {
                // This is the way to probe the local network on all (or 
                // a subset) of its attached NICs.
                //
                // If you know the specific NICs you want to probe, 
                // call StartDiscovery($)
                // Then call Discover($) to probe those NICs.
                //
                // If localIP is null, do the same thing as Discover() (all).

                if (null == localIP)
                {
                    // A null address means every NIC, handled as an immediate (not paced) probe.
                    Probe();
                    return;
                }

                if (!IsDiscovering)
                {
                    StartDiscovery(false, true, true);
                }

                // Only addresses that discovery is listening on can be probed; any other address
                // is logged and nothing is sent.
                if (!LocalIPAddresses.Any(X => NetUtilities.CompareIPAddress(X, localIP) == 0))
                {
                    Dbg.ErrorTrace("Can't Probe since we aren't listening on: {0}", localIP);
                    return;
                }

                int sentB = 0;
                Exception sentEx = null;

                // Every WS-Discovery packet goes to the multicast target chosen for the NIC's
                // address.
                IPEndPoint ep = WsDiscoveryProbe.MulticastTarget(localIP);
                byte[] probePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaEmpty);
                byte[] VprobePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaTime);
                byte[] XVprobePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaDevprofDevice);
                byte[] XprobePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaOnvifDevice);
                byte[] XnvtProbePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaOnvifNetworkVideoTransmitter);

                // Send the probes twice - and retry only once.  For some reason, at start up, some cameras 
                // don't answer me if I probe too soon - this way (presumption) the same iteration that failed
                // shold (will?) then succeed in future iterations.
                for (int ii = 0; ii < 2; ii++)
                {
                    _udpSniffer.TrySend(XprobePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( oPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(XnvtProbePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( nPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(XVprobePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( dPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(probePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( ePacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(VprobePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( tPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }

                if (HandleScanportProtocol)
                {
                    if (NetUtilities.IsIPv4(localIP))
                    {
                        // The Scanport broadcast is sent only from IPv4 NICs.
                        _udpSniffer.TrySend(ScanportProbe.ScanportBroadcastMessage, localIP, new IPEndPoint(ScanportProbe.ScanportBroadcastAddress, ScanportProbe.ScanportBroadcastPort), out sentB, out sentEx);
                        if (null != sentEx)
                        {
                            Dbg.ReportException(sentEx, "TrySend( scanport, {0}, ...)", localIP);
                        }
                    }
                }

                if (HandleSsdpProtocol)
                {
                    IPEndPoint sp = SsdpProbe.MulticastTarget(localIP);
                    // The SSDP search uses "ssdp:all" as its target and goes to the SSDP multicast
                    // target chosen for this NIC.
                    _udpSniffer.TrySend(SsdpProbe.BuildProbePacket("ssdp:all", sp), localIP, sp, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( ssdp, {0}, ...)", localIP);
                    }
                }
            }

            /// <summary>
            /// Probes the network on the specified (localIP) adapter for a specific Onvif device.
            /// </summary>
            public void Probe(IPAddress localIP, IPAddress remoteIP)
            {
                // This is the way to probe the local network on all (or 
                // a subset) of its attached NICs.
                //
                // If you know the specific NICs you want to probe, 
                // call StartDiscovery($) for those NICs explicitly
                // Then call Discover($) to probe those NICs. 

                int sentB = 0;
                Exception sentEx = null;

                // Same as Discover's multicast
                if (null == localIP)
                {
                    // A null local address repeats this targeted probe from every NIC being
                    // listened on.
                    foreach (IPAddress nic in LocalIPAddresses)
                    {
                        Probe(nic, remoteIP);
                    }
                    return;
                }

                if (null == remoteIP)
                {
                    // Without a remote address this becomes the multicast probe for the one NIC.
                    Probe(localIP);
                    return;
                }

                // The wildcard addresses IPAddress.Any and IPAddress.IPv6Any are passed through
                // here; any other local address must be one being listened on.
                if ((!(IPAddress.Any == localIP))
                       && (!(IPAddress.IPv6Any == localIP))
                       && (!LocalIPAddresses.Any(X => NetUtilities.CompareIPAddress(X, localIP) == 0))
                    )
                {
                    // Special case - 'all ips'
                    Dbg.ErrorTrace("Can't Probe {0} since aren't listening on: {1}", remoteIP, localIP);
                    return;
                }

                // The probes go straight to the remote address on the WS-Discovery port instead of
                // the multicast group, so only that host is asked.
                IPEndPoint ep = new IPEndPoint(remoteIP, WsDiscoveryProbe.MulticastPort);
                byte[] probePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaEmpty);
                byte[] VprobePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaTime);
                byte[] XVprobePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaDevprofDevice);
                byte[] XprobePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaOnvifDevice);
                byte[] XnvtProbePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaOnvifNetworkVideoTransmitter);

                // Send the probes twice - and retry only once.  For some reason, at start up, some cameras 
                // don't answer me if I probe too soon - this way (presumption) the same iteration that failed
                // shold (will?) then succeed in future iterations.
                for (int ii = 0; ii < 2; ii++)
                {
                    // The same five probe styles and two passes as the multicast probe, with a 100
                    // ms pause after each successful send.
                    _udpSniffer.TrySend(XprobePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( oPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(XnvtProbePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( nPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(XVprobePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( dPacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(probePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( ePacket, {0}, ...)", localIP);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    _udpSniffer.TrySend(VprobePacket, localIP, ep, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( tPacket, {0}, ...)", localIP);

                    }
                    else
                    {
                        // sleep on the last, too!
                        Thread.Sleep(100);
                    }
                }

                if (HandleScanportProtocol)
                {
                    if (NetUtilities.IsIPv4(localIP))
                    {
                        // For IPv4, the Scanport message goes directly to the remote host instead
                        // of the broadcast address.
                        _udpSniffer.TrySend(ScanportProbe.ScanportBroadcastMessage, localIP, new IPEndPoint(remoteIP, ScanportProbe.ScanportBroadcastPort), out sentB, out sentEx);
                        if (null != sentEx)
                        {
                            Dbg.ReportException(sentEx, "TrySend( scanport, {0}, ...)", localIP);
                        }
                    }
                }

                if (HandleSsdpProtocol)
                {
                    // The SSDP search is also sent directly to the remote host on the SSDP port.
                    IPEndPoint sp = new IPEndPoint(remoteIP, SsdpProbe.MulticastPort);
                    _udpSniffer.TrySend(SsdpProbe.BuildProbePacket("ssdp:all", sp), localIP, sp, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( ssdp, {0}, ...)", localIP);
                    }
                }
            }

            public List<DiscoveredDevice> Resolve(string urnuuid)
            {
                // Resolving auto-starts discovery on all IPv4 and IPv6 NIC addresses, just like
                // Probe.
                if (!IsDiscovering)
                {
                    StartDiscovery(false, true, true);
                }

                List<DiscoveredDevice> deviceList = new List<DiscoveredDevice>();
                foreach (IPAddress nic in LocalIPAddresses)
                {
                    try
                    {
                        // Significance of IPv6 LinkLocal: Adds nic back to allow multicast access!
                        NetUtilities.SetupLinkLocal(nic.ToString());

                        // An error on one NIC is reported and the next NIC is still tried; the
                        // result joins together what each NIC call returns.
                        deviceList.AddRange(Resolve(urnuuid, nic));
                      }
                    catch (Exception ex)
                    {
                        Dbg.ReportException(ex, "Resolve( {0}, {1} )", urnuuid, nic);
                        if (Dbg.ContainsThreadAbortException(ex))
                        {
                            throw;
                        }
                    }
                }

                return deviceList;
            }

            public List<DiscoveredDevice> Resolve(string urnuuid, IPAddress localIP)
            {
                // The local address must be in LocalIPAddresses by exact Equals; otherwise an
                // error is logged and null is returned.
                if ((null != localIP) && !LocalIPAddresses.Any(X => X.Equals(localIP)))
                {
                    Dbg.ErrorTrace("Can't Resolve since aren't listening on: {0}", localIP);
                    return null;
                }

                // A null local address runs the resolve once per NIC being listened on and joins
                // the results together.
                if (null == localIP)
                {
                    List<DiscoveredDevice> deviceList = new List<DiscoveredDevice>();
                    foreach (IPAddress nic in LocalIPAddresses)
                    {
                        deviceList.AddRange(Resolve(urnuuid, nic));
                    }
                    return deviceList;
                }

                int sentB = 0;
                Exception sentEx = null;

                IPEndPoint ep = WsDiscoveryProbe.MulticastTarget(localIP);
                // The resolve request names the device by the urnuuid passed in and is sent to the
                // WS-Discovery multicast target for this NIC.
                byte[] resolvePacket = WsDiscoveryProbe.BuildResolvePacket(urnuuid);

                _udpSniffer.TrySend(resolvePacket, localIP, ep, out sentB, out sentEx);
                if (null != sentEx)
                {
                    Dbg.ReportException(sentEx, "TrySend( resolve:{0}, {1}, ...)", urnuuid, localIP);
                }

                if (HandleScanportProtocol)
                {
                    if (NetUtilities.IsIPv4(localIP))
                    {
                        // Resolve also sends the Scanport broadcast from IPv4 NICs, since that
                        // request does not name a device.
                        _udpSniffer.TrySend(ScanportProbe.ScanportBroadcastMessage, localIP, new IPEndPoint(ScanportProbe.ScanportBroadcastAddress, ScanportProbe.ScanportBroadcastPort), out sentB, out sentEx);
                        if (null != sentEx)
                        {
                            Dbg.ReportException(sentEx, "TrySend( scanport, {0}, ...)", localIP);
                        }
                    }
                }

                if (HandleSsdpProtocol)
                {
                    IPEndPoint sp = SsdpProbe.MulticastTarget(localIP);
                    // The SSDP search uses the urnuuid as its search target instead of "ssdp:all".
                    _udpSniffer.TrySend(SsdpProbe.BuildProbePacket(urnuuid, sp), localIP, sp, out sentB, out sentEx);
                    if (null != sentEx)
                    {
                        Dbg.ReportException(sentEx, "TrySend( ssdp:{0}, {1}, ...)", urnuuid, localIP);
                    }
                }

                // The list returned is always empty; this method only sends requests and does not
                // read any reply.
                return new List<DiscoveredDevice>();
            }
        }
    }
}
