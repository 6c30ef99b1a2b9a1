/*
 * Turns incoming packets from several discovery protocols into DiscoveredDevice objects, and sends
 * the ONVIF probes and ARP or Neighbor Discovery requests that bring more packets in. Each Reflect
 * handler checks its argument type and raises RawDiscoveryEvent (some only after early filters).
 * It then maps the packet to a protocol, a message kind and a set of string properties, and passes
 * the device to FireDiscoveredDevice. That method updates the active state, adds the device to
 * _devices and then either completes a pending Resolve or raises DeviceDiscoveryEvent. Resolve
 * requests are tracked in _pendingResolveResults and _completedResolveResults, each locked on
 * itself. BeginResolve and EndResolve must be called as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable 1591

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    ///   Handle discovery for all supported protocols: WS-Discovery (ONVIF), MESSOA, Scanport, NDP and ARP.
    ///   Property: HandleMessoaHello, setting false (default) to silently ignore messages coming from legacy devices using MESSOA discovery protocol.
    /// </summary>
    public partial class Discovery
    {
        /// <summary>
        /// Device discovery class
        /// </summary>
        public partial class DeviceDiscovery : IDisposable
        {
            /// <summary> Starts discovery if needed and runs the paced Resolve job once.</summary>
            public void ResolveAsync(string urnuuid)
            {
                // The three flags are passed to StartDiscovery as they stand; when discovery is
                // already running, nothing is restarted.
                if (!IsDiscovering)
                {
                    StartDiscovery(false, true, true);
                }

                // Only the first call creates the job. While the field holds a task, later calls
                // start nothing, so a later urnuuid does not reach PacedResolveJob.
                if (null == _pacedResolveJob)
                {
                    // StartNew runs PacedResolveJob on a thread-pool thread, so ResolveAsync
                    // returns at once without waiting for any answer.
                    _pacedResolveJob = Task.Factory.StartNew(() =>
                    {
                        PacedResolveJob(urnuuid);
                    });
                }
            }

            /// <summary> Event to exercise DeviceDiscoveryEvent itself.</summary>
            public void FireDiscoveredDevice(DiscoveredDevice dd)
            {
                // Active state is updated before the device is stored or announced, so handlers of
                // either event already see it as current.
                UpdateActive(dd);

                // The device goes into the collection before any callback or event runs, so a
                // handler that looks it up in _devices finds it.
                _devices.AddDeviceOnProperThread(dd);

                // True only when a completed Resolve had its own callback, which has already been
                // invoked; the public event is then skipped. False covers no matching Resolve, a
                // match that is not yet complete, and a completed match without a callback; in
                // each of these DeviceDiscoveryEvent is raised.
                if (TryProcessPendingResult(dd))
                {
                    Dbg.DebugTrace("Either Resolve still pending, or private callback: {0}", dd);
                }
                else
                {
                    // Copying the delegate to a local means a handler removed on another thread
                    // between the null test and the call cannot leave a null delegate to be
                    // invoked.
                    var tmp = DeviceDiscoveryEvent;
                    if (null != tmp)
                    {
                        // A fresh args object wraps the same dd on each firing.
                        DeviceDiscoveryEventArgs args = new DeviceDiscoveryEventArgs(dd);
                        tmp(this, args);
                    }
                }
            }

            /// <summary> Event to exercise RawDiscoveryEvent.</summary>
            public void FireRawEventArgs(RawDiscoveryEventArgs args)
            {
                // Same local-copy pattern as for DeviceDiscoveryEvent; with no subscribers the raw
                // args are simply dropped.
                var tmp = RawDiscoveryEvent;
                if (null != tmp)
                {
                    tmp(this, args);
                }
            }

            /// <summary>
            /// Matches a newly fired device against the outstanding Resolve requests. Every
            /// correlated result is updated in list order, but only the first one that becomes
            /// complete is taken out. That result's callback runs after the lock is released. A
            /// result without a callback is moved to the completed list for EndResolve to collect.
            /// </summary>
            private bool TryProcessPendingResult(DiscoveredDevice dd)
            {
                // Stays null when no correlated result became complete, which makes the method
                // return false.
                ResolveAsyncResult preparedCallback = null;
                // The list itself is the lock object; BeginResolve and EndResolve take the same
                // lock for their add and remove, so the scan never sees a half-changed list.
                lock (_pendingResolveResults)
                {
                    foreach (ResolveAsyncResult ar in _pendingResolveResults)
                    {
                        if (ar.IsCorrelated(dd))
                        {
                            // IsCompleted is read only after UpdateDevice, so it reflects the
                            // device just handed in.
                            ar.UpdateDevice(dd);
                            if (ar.IsCompleted)
                            {
                                preparedCallback = ar;
                                // The break right after Remove matters: continuing the foreach
                                // over a list changed during enumeration would throw
                                // InvalidOperationException.
                                _pendingResolveResults.Remove(ar);
                                break;
                            }
                        }
                    }
                }

                // don't hold the lock while application code runs
                if (null != preparedCallback)
                {
                    // From here on the lock is no longer held.
                    Dbg.DebugTrace("Pending ResolveEvent for: {0}", preparedCallback.Device);

                    if (preparedCallback.IsCompleted)
                    {
                        // The private callback runs synchronously on the thread that called
                        // FireDiscoveredDevice, with the result's Discoverer as sender.
                        if (null != preparedCallback.Callback)
                        {
                            Dbg.DebugTrace("Pending ResolveEvent with private callback: {0}", preparedCallback.Device);
                            preparedCallback.Callback(preparedCallback.Discoverer, new DeviceDiscoveryEventArgs(preparedCallback.Device));
                        }
                        else
                        {
                            Dbg.DebugTrace("Pending ResolveEvent but no callback: {0}", preparedCallback.Device);
                            // Without a callback the result is parked in the completed list, where
                            // EndResolve takes it out.
                            lock (_completedResolveResults)
                            {
                                _completedResolveResults.Add(preparedCallback);
                            }
                            preparedCallback = null; // fire in regular application invoke context
                        }
                    }
                }

                // this is the signal external calls require to have their application code called
                return null != preparedCallback;
            }

            #region synchronous and asynchronous Resolve
            ///<summary>Synchronous Resolve: BeginResolve followed by EndResolve.</summary>
            /// <remarks>
            /// Returns true when a DiscoveredDevice is available for the Resolve.
            /// </remarks>
            public bool InvokeResolve(string urnuuid
                , IPAddress localIP
                , out DiscoveredDevice dd)
            {
                // BeginResolve gets no callback here, so a completed result goes to the completed
                // list and DeviceDiscoveryEvent fires as well. Waits at most 5 s for the match.
                IAsyncResult ar = BeginResolve(urnuuid, localIP, null, null);
                // The WaitOne result is not checked. If the handle is not signalled within 5 s,
                // EndResolve still runs and then returns false unless a device has already been
                // attached.
                ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                // EndResolve removes the result from both lists, so an unanswered request does not
                // stay pending after the timeout.
                return EndResolve(ar, out dd);
            }

            /// <summary>Begin asynchronous Resolve-Advertisement.</summary>
            /// <remarks>
            /// Be sure to call EndResolve with the result of BeginResolve.
            /// </remarks>
            public IAsyncResult BeginResolve(string urnuuid
                , IPAddress localIP
                , DeviceDiscoveryEventHandler callback
                , object userData)
            {
                // The result keeps this instance as its discoverer, together with the callback and
                // userData, for TryProcessPendingResult to use.
                var ar = new ResolveAsyncResult(this, urnuuid, localIP, callback, userData);
                lock (_pendingResolveResults)
                {
                    // Registering before Resolve sends anything means a reply processed on another
                    // thread before BeginResolve returns can still be correlated.
                    _pendingResolveResults.Add(ar);
                }
                // The request goes out only after registration; the returned result is what
                // EndResolve and the wait handle work on.
                Resolve(urnuuid, localIP);
                return ar;
            }

            /// <summary> Finalizes Wait/Sync Resolve, same results as Sync Resolve.</summary>
            /// <remarks>
            /// End handling of the asnychronous Resolve.
            /// </remarks>
            public bool EndResolve(IAsyncResult ar, out  DiscoveredDevice dd)
            {
                // dd stays null on every path that finds no device.
                dd = null;
                if (null == ar)
                {
                    throw new System.ArgumentNullException("ar");
                }

                // Using as turns a foreign IAsyncResult into null, so the caller gets an
                // ArgumentException rather than an InvalidCastException.
                ResolveAsyncResult resolveAR = ar as ResolveAsyncResult;
                if (null == resolveAR)
                {
                    throw new System.ArgumentException("Not a ResolveAsyncResult from BeginResolve!", "ar");
                }

                // An unanswered Resolve leaves the pending list here.
                lock (_pendingResolveResults)
                {
                    // List.Remove returns false when the item is absent, so a result already taken
                    // out by TryProcessPendingResult passes through without effect.
                    _pendingResolveResults.Remove(resolveAR);
                }

                lock (_completedResolveResults)
                {
                    // After this block the result is in neither list, whichever path it took.
                    if (_completedResolveResults.Contains(resolveAR))
                    {
                        _completedResolveResults.Remove(resolveAR);
                    }
                }
                // The return value depends only on whether the result holds a Device, not on
                // IsCompleted.
                dd = resolveAR.Device;
                return null != dd;
            }
            #endregion synchronous and asynchronous Resolve

            ///<summary>Probe all NICs, or a list of addresses.</summary>
            /// <param name="localIP"> IP address of interface to use to send Probe, or null for default interface(s).</param>
            /// <param name="remoteIP">IP address to send the Probe in a unicast packet, or null to send to Multicast group.</param>
            /// <remarks>
            /// <para>If a unicast address is specified, then the Probe packets will be sent in the form
            /// of unicast packets to the remoteIP.</para>
            /// </remarks>
            public void ProbeOnvif(IPAddress localIP, IPAddress remoteIP)
            {
                // Both out values are overwritten by every TrySend, so ex always describes the
                // most recent send.
                int sent = 0;
                Exception ex = null;
                try
                {
                    // With no remoteIP the probe goes to the multicast target chosen for localIP.
                    // Otherwise it is unicast to remoteIP on the same port number that
                    // WS-Discovery multicast uses.
                    IPEndPoint epr = remoteIP == null
                        ? WsDiscoveryProbe.MulticastTarget(localIP)
                        : new IPEndPoint(remoteIP, WsDiscoveryProbe.MulticastPort);

                    // The five probe packets differ only in their criteria style and are built
                    // once, before the send loop.
                    byte[] nPacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaEmpty);
                    byte[] tPacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaTime);
                    byte[] dPacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaDevprofDevice);
                    byte[] oPacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaOnvifDevice);
                    byte[] ePacket = WsDiscoveryProbe.BuildProbePacket(WsDiscoveryProbeStyle.CriteriaOnvifNetworkVideoTransmitter);

                    // ip is only a counter, so the whole sequence is sent twice: 5 packets × 2
                    // rounds = 10 sends. Each successful send is followed by a 100 ms pause, so a
                    // run without failures blocks the calling thread for at least about 1 s.
                    for (int ip = 0; ip < 2; ip++)
                    {
                        // A failure reported through ex is logged, and the next packet in the
                        // sequence is still sent.
                        _udpSniffer.TrySend(oPacket, localIP, epr, out sent, out ex, 0);
                        if (null != ex)
                        {
                            Dbg.ReportException(ex, "TrySend( oPacket, {1}, ...)", localIP);
                        }
                        else
                        {
                            // The pause follows only a successful send; a failed send moves
                            // straight on to the next packet.
                            Thread.Sleep(100);
                        }

                        _udpSniffer.TrySend(ePacket, localIP, epr, out sent, out ex, 0);
                        if (null != ex)
                        {
                            Dbg.ReportException(ex, "TrySend( nPacket, {1}, ...)", localIP);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }

                        _udpSniffer.TrySend(dPacket, localIP, epr, out sent, out ex, 0);
                        if (null != ex)
                        {
                            Dbg.ReportException(ex, "TrySend( dPacket, {1}, ...)", localIP);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }

                        _udpSniffer.TrySend(nPacket, localIP, epr, out sent, out ex, 0);
                        if (null != ex)
                        {
                            Dbg.ReportException(ex, "TrySend( ePacket, {1}, ...)", localIP);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }

                        _udpSniffer.TrySend(tPacket, localIP, epr, out sent, out ex, 0);
                        if (null != ex)
                        {
                            Dbg.ReportException(ex, "TrySend( tPacket, {1}, ...)", localIP);
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (SocketException sox)
                {
                    Dbg.ReportException(sox, "ProbeOnvif( {0}, {1} )", localIP, remoteIP);
                }
                catch (Exception lex)
                {
                    Dbg.ReportException(lex, "ProbeOnvif( {0}, {1} )", localIP, remoteIP);

                    // Only an exception that Dbg.ContainsThreadAbortException flags is rethrown.
                    // Every other exception ends here after logging.
                    if (Dbg.ContainsThreadAbortException(lex))
                    {
                        throw;
                    }
                }
                return;
            }

            #region MAC Address Discovery

            /// <summary>Utility to force finding the MAC of device, viz. using ARP protocol, not the unique
            /// mechanisms implemented here.</summary>
            /// <param name="localIP">The specific network Interface to use. If null, then all suitable interfaces are used.</param>
            /// <param name="remoteIP">The target device of the Arp solicitation.</param>
            public void ProbeForMACAddress(string localIP, string remoteIP)
            {
                // Both null and the empty string throw ArgumentNullException here.
                if (string.IsNullOrEmpty(remoteIP))
                { // .NET ArpThread is silent on this, so assert here.
                    throw new System.ArgumentNullException("remoteIP");
                }

                if (string.IsNullOrEmpty(localIP))
                { // will search and return in ProbeForMACAddress( IPAddress, IPAddress ) overload
                    Dbg.WarningTrace("( \"{0}\", \"{1}\" ) ambiguous NIC, results may be ambiguous!", localIP, remoteIP);
                }

                // Both strings are parsed with NetUtilities.ParseIPAddress, and the IPAddress
                // overload applies all further rules.
                ProbeForMACAddress(NetUtilities.ParseIPAddress(localIP), NetUtilities.ParseIPAddress(remoteIP));
            }

            /// <summary>Utility to force finding the MAC of device, viz. using ARP protocol for IPv4 and
            /// Neighbor Discovery for IPv6.  This version provides support for comparing local IP interface against
            /// remote IP addresses.</summary>
            public void ProbeForMACAddress(IPAddress localIP, IPAddress remoteIP)
            {
                if (null != localIP && !NetUtilities.IsUnicast(localIP))
                { // ignore .Any, .IPv6any, broadcast and multicast values for localIP and leave it to receiving interface to decide.
                    localIP = null;
                }

                // A localIP the discoverer does not listen on, judged by CompareIPAddress rather
                // than reference equality, is dropped so that the search falls back to every
                // interface.
                if (null != localIP && !LocalIPAddresses.Any(X => NetUtilities.CompareIPAddress(X, localIP) == 0))
                {
                    Dbg.ErrorTrace("Can't do NIC specific Probe for MAC since we aren't listening on: {0}", localIP);
                    localIP = null; // go ahead and search on all interfaces, then
                }

                // Unlike the string overload, a null remoteIP here is only logged and the call
                // returns without sending anything.
                if (null == remoteIP)
                {
                    Dbg.ErrorTrace("Can't Probe for MAC of null remoteIP.");
                    return;
                }


                // If address families of local network interface and remote endpoint are different (IPV6 <-> IPv4),
                // attempt to match local IP address with appropriate nature of local IP.
                if (null != localIP && null != remoteIP && localIP.AddressFamily != remoteIP.AddressFamily)
                {
                    // These branches compare by reference with the static Any and IPv6Any
                    // instances, so only those exact objects are swapped for the other family's
                    // wildcard.
                    if (IPAddress.Any == localIP)
                    {
                        localIP = IPAddress.IPv6Any;
                    }
                    else if (IPAddress.IPv6Any == localIP)
                    {
                        localIP = IPAddress.Any;
                    }
                }

                // Search over all interfaces because no localIP was provided or available.
                if (null == localIP || 0 == NetUtilities.CompareIPAddress(localIP, IPAddress.Any)
                    || 0 == NetUtilities.CompareIPAddress(localIP, IPAddress.IPv6Any))
                {
                    // With no usable local address, the method calls itself once for each
                    // listening address of the remote family.
                    Dbg.WarningTrace("( {0}, {1} ) ambiguous NIC, results may be ambiguous!", localIP, remoteIP);

                    // no specific local address, so send on all unicast NICs of the remote address family
                    foreach (IPAddress ipa in LocalIPAddresses)
                    {
                        // Each address passed on is unicast and comes from LocalIPAddresses, so
                        // the nested call skips this branch and sends directly instead of
                        // recursing again. For example, two local IPv4 addresses and an IPv4
                        // remoteIP give two ARP requests. If no local address has the remote
                        // family, nothing is sent.
                        if (ipa.AddressFamily == remoteIP.AddressFamily
                            && NetUtilities.IsUnicast(ipa))
                        {
                            ProbeForMACAddress(ipa, remoteIP);
                        }
                    }
                    return;
                }

                // IPv4 targets go to ArpUtilities.ArpThread, and OnArpEvent receives its outcome.
                // Every other family takes the Neighbor Discovery path below.
                if (NetUtilities.IsIPv4(remoteIP))
                {
                    ArpUtilities.ArpThread(localIP, remoteIP, OnArpEvent);
                }
                else
                {
                    // When no raw NIC information exists for localIP, no Neighbor Discovery query
                    // is sent and nothing is logged.
                    var nii = ArpUtilities.GetRawNicInfo(localIP);
                    if (null != nii)
                    {
                        Dbg.DebugTrace("requesting MAC for {0} via {1} == {2}",
                            remoteIP,
                            nii.MACAddress,
                            localIP);

                        // The local NIC's MAC string becomes a PhysicalAddress for QueryTarget.
                        var lphysicalAddress = NetUtilities.PhysicalAddressFromMACAddress(nii.MACAddress);

                        Exception lex;
                        // QueryTarget reports failure through lex instead of throwing, and the
                        // failure is only logged.
                        _ndpSniffer.QueryTarget(remoteIP, localIP, lphysicalAddress, out lex);
                        if (null != lex)
                        {
                            Dbg.ReportException(lex, "QueryTarget( {0}, {1}, {2} )", remoteIP, localIP, lphysicalAddress);
                        }
                    }
                }
            }
            #endregion MAC Address Discovery

            #region Reflect raw discovery events

            /// <summary> Turns a WS-Discovery packet into a DiscoveredDevice and fires it.</summary>
            private void ReflectOnvifDiscovery(object sender, RawDiscoveryEventArgs e)
            {
                // A wrong args type is a programming error and throws before any event is raised.
                OnvifDiscoveryEventArgs args = e as OnvifDiscoveryEventArgs;
                if (null == args)
                {
                    throw new System.ArgumentException("Must be OnvifDiscoveryEventArgs", "e");
                }

                // The raw event fires before any parsing or filtering. Subscribers therefore also
                // see Probe and Resolve messages and faults.
                FireRawEventArgs(e);

                // These defaults stand when the packet carries neither metadata nor a fault.
                string urnuuid = string.Empty;
                string category = string.Empty;
                string scopes = string.Empty;
                bool isOnvif = false;
                bool isNvt = false;
                bool isProbe = false;
                bool isResolve = false;
                bool isBye = false;
                bool isFault = false;

                if (null != args.EndpointDiscoveryMetadata)
                {
                    isProbe = args.EdmType.Equals("Probe");
                    isResolve = args.EdmType.Equals("Resolve");
                    isBye = args.EdmType.Equals("Bye");
                    // Probe and Resolve keep an empty urnuuid. Every other type with metadata uses
                    // the endpoint address as the device id.
                    if (!isProbe && !isResolve)
                    {
                        urnuuid = args.EndpointDiscoveryMetadata.Address.ToString();
                    }

                    // XmlQualifiedName.ToString yields namespace:name. A contract type in an ONVIF
                    // namespace therefore passes both substring tests below, while the type name
                    // alone decides the NetworkVideoTransmitter test.
                    category = string.Join<XmlQualifiedName>(" ", args.EndpointDiscoveryMetadata.ContractTypeNames);
                    scopes = string.Join<Uri>(" ", args.EndpointDiscoveryMetadata.Scopes);
                    // Lowercasing makes the ONVIF test case-insensitive for both type names and
                    // scopes; the NVT test on the next line stays case-sensitive.
                    isOnvif = (category + " " + scopes).ToLowerInvariant().Contains("/www.onvif.org/");
                    isNvt = category.Contains(":NetworkVideoTransmitter");

                    List<string> typeNames = new List<string>();
                    foreach (XmlQualifiedName typeName in args.EndpointDiscoveryMetadata.ContractTypeNames)
                    {
                        typeNames.Add(typeName.Name);
                    }
                    typeNames.Sort();
                    // category is then replaced by the sorted local names, so the same types
                    // listed in any order give the same text, e.g. "Device,
                    // NetworkVideoTransmitter".
                    category = string.Join(", ", typeNames);
                }
                else if ("Fault" == args.EdmType)
                {
                    // A fault keeps only raw bytes, so the flags come from substring tests on the
                    // UTF-8 text. "ProbeMatch>" does not contain "Probe>", so a fault that carries
                    // a ProbeMatch does not set isProbe.
                    string text = Encoding.UTF8.GetString(args.DeviceData);
                    isOnvif = text.Contains("/www.onvif.org/");
                    isNvt = text.Contains(":NetworkVideoTransmitter")
                        && (text.Contains("ProbeMatch>") || text.Contains("ResolveMatch>") || text.Contains("Hello>"));
                    isProbe = text.Contains("Probe>");
                    isResolve = text.Contains("Resolve>");
                    isBye = text.Contains("Bye>");
                    isFault = true;
                    // For faults, Category holds the SOAP fault code instead of type names.
                    category = Dbg.SoapFaultCode(text);
                }
                else
                {
                    // A parsed FaultException also marks the packet as a fault. EdmType is
                    // rewritten on the shared args object after the raw event has already fired,
                    // so the switch below sees "Fault".
                    FaultException fault = args.ParsedDeviceData as FaultException;
                    if (null != fault)
                    {
                        args.EdmType = "Fault";
                        isFault = true;
                        category = Dbg.SoapFaultCode(fault);
                    }
                }

                // Probe, Resolve and Bye never count as ONVIF, and Probe and Resolve never count
                // as NVT. For example, a Hello that lists an NVT type in an ONVIF namespace
                // becomes DiscoveryProtocol.Onvif, while a Probe from another client stays
                // WsDiscovery.
                if (isOnvif && (isProbe || isResolve || isBye))
                {
                    isOnvif = false;
                }

                if (isNvt && (isProbe || isResolve))
                {
                    isNvt = false;
                }

                DiscoveryProtocol protocol = isOnvif && isNvt ? DiscoveryProtocol.Onvif : DiscoveryProtocol.WsDiscovery;
                DiscoveryMessage message = DiscoveryMessage.Unknown;
                // True becomes the Status "Up", False becomes "Down", and Unknown becomes an empty
                // Status.
                BooleanFlag status = BooleanFlag.Unknown;

                // Uppercasing makes the match case-insensitive. Any unlisted type is logged and
                // stays Unknown.
                switch (args.EdmType.ToUpperInvariant())
                {
                    case "FAULT":
                        message = DiscoveryMessage.Fault;
                        // A fault still marks the sender Up. Only Bye marks it Down, and Probe and
                        // Resolve leave the status unknown.
                        status = BooleanFlag.True;
                        break;
                    case "HELLO":
                        message = DiscoveryMessage.Hello;
                        status = BooleanFlag.True;
                        break;
                    case "BYE":
                        message = DiscoveryMessage.Bye;
                        status = BooleanFlag.False;
                        break;
                    case "PROBE":
                        message = DiscoveryMessage.Probe;
                        status = BooleanFlag.Unknown;
                        break;
                    case "PROBEMATCH":
                        message = DiscoveryMessage.ProbeMatch;
                        status = BooleanFlag.True;
                        break;
                    case "RESOLVE":
                        message = DiscoveryMessage.Resolve;
                        status = BooleanFlag.Unknown;
                        break;
                    case "RESOLVEMATCH":
                        message = DiscoveryMessage.ResolveMatch;
                        status = BooleanFlag.True;
                        break;
                    default:
                        Dbg.WarningTrace("EDM message type is \"{0}\"", args.EdmType);
                        message = DiscoveryMessage.Unknown;
                        status = BooleanFlag.Unknown;
                        break;
                }

                // A usable remote MAC is stored into the parsed metadata as a MACAddress
                // extension, unless one with that local name in any case already exists.
                // Reflecting the same object again therefore adds no duplicate.
                EndpointDiscoveryMetadata edm = args.ParsedDeviceData as EndpointDiscoveryMetadata;
                if (null != edm && !NetUtilities.IsKnownBadMACAddress(args.RemoteMacAddress))
                {
                    if (!edm.Extensions.Any(X => X.Name.LocalName.Equals("MACAddress", StringComparison.OrdinalIgnoreCase)))
                    {
                        edm.Extensions.Add(new XElement("MACAddress", args.RemoteMacAddress));
                    }
                }

                // edm is null when ParsedDeviceData is not EndpointDiscoveryMetadata, for example
                // for faults.
                DiscoveredDevice dd = new DiscoveredDevice(args.DeviceData, edm, protocol, message,
                    args.RemoteIPEndPoint.Address,
                    NetUtilities.PhysicalAddressFromMACAddress(args.RemoteMacAddress),
                    args.LocalIPEndPoint.Address,
                    urnuuid);

                // The first listen URI whose host matches the sender's address by CompareIPAddress
                // wins. A device listing several addresses gets the one it actually sent from.
                Uri connectUri = null;
                if (null != args.EndpointDiscoveryMetadata && null != args.EndpointDiscoveryMetadata.ListenUris)
                {
                    foreach (Uri listenUri in args.EndpointDiscoveryMetadata.ListenUris)
                    {
                        if (0 == NetUtilities.CompareIPAddress(listenUri.Host, args.RemoteIPEndPoint.Address))
                        {
                            connectUri = listenUri;
                            break;
                        }
                    }
                }

                if (null == connectUri && BooleanFlag.True == status && isOnvif)
                {
                    string host = null != args.RemoteIPEndPoint.Address ? args.RemoteIPEndPoint.Address.ToString() : string.Empty;
                    // The scope id is kept only for IPv6, so a link-local address stays tied to
                    // its interface.
                    string scopeId = NetUtilities.IsIPv6(args.RemoteIPEndPoint.Address) ? args.RemoteIPEndPoint.Address.ScopeId.ToString() : string.Empty;
                    string port = args.RemoteIPEndPoint.Port.ToString();
                    // Port 0 and the HTTP default 80 are left out of the URI; only the udp form
                    // uses port at all.
                    if (0 == args.RemoteIPEndPoint.Port || 80 == args.RemoteIPEndPoint.Port)
                    {
                        port = string.Empty;
                    }

                    if (isFault)
                    {
                        connectUri = NetUtilities.RebuildUri("udp", "", "", host, scopeId, port, "", "", "");
                    }
                    else
                    {
                        connectUri = NetUtilities.RebuildUri("http", "", "", host, scopeId, "", "/onvif/device_service", "", "");
                    }
                }

                // A missing URL is stored as an empty string, not null.
                dd.SetProperty("ConnectUrl", null != connectUri ? connectUri.AbsoluteUri : string.Empty);
                dd.SetProperty("Category", category);
                dd.SetProperty("Status", BooleanFlag.False == status ? "Down" : BooleanFlag.True == status ? "Up" : string.Empty);
                dd.SetProperty("RemoteIPEndPoint", args.RemoteIPEndPoint);
                dd.SetProperty("LocalIPEndPoint", args.LocalIPEndPoint);
                dd.SetProperty("EdmType", args.EdmType);

                // The device is announced first, with whatever MAC it has. The probe below then
                // tries to learn a usable MAC.
                FireDiscoveredDevice(dd);

                // The MAC is solicited from the interface the packet arrived on.
                if (NetUtilities.IsKnownBadMACAddress(args.RemoteMacAddress))
                {
                    Dbg.DebugTrace("Solicit MAC Address( {0}, {1} ) : {2}", args.RemoteIPEndPoint.Address, args.LocalIPEndPoint.Address, urnuuid);
                    ProbeForMACAddress(args.LocalIPEndPoint.Address, args.RemoteIPEndPoint.Address);
                }
            }

            /// <summary> Turns a Scanport response into a DiscoveredDevice and fires it.</summary>
            private void ReflectScanportDiscovery(object sender, RawDiscoveryEventArgs e)
            {
                // Same type guard as the ONVIF handler.
                ScanportDiscoveryEventArgs args = e as ScanportDiscoveryEventArgs;
                if (null == args)
                {
                    throw new System.ArgumentException("Must be ScanportDiscoveryEventArgs", "e");
                }

                // Both early returns come before the raw event, so RawDiscoveryEvent never sees
                // Scanport packets without a response or with a non-response.
                if (null == args.ScanportDiscoveryResponse)
                {
                    Dbg.ErrorTrace("( {0} => [ {1} ], {2} ) null SDR", args.RemoteIPEndPoint, args.RemoteMacAddress, args.LocalIPEndPoint);
                    return;
                }

                if (!args.ScanportDiscoveryResponse.IsResponse)
                {
                    Dbg.WarningTrace("( {0} => [ {1} ], {2} ) SDR Probe", args.RemoteIPEndPoint, args.RemoteMacAddress, args.LocalIPEndPoint);
                    return;
                }

                FireRawEventArgs(e);

                // Only data of exactly ScanportProbe.ScanportResponseLength bytes yields a device.
                // Other lengths raise just the raw event.
                if (null != args.DeviceData && ScanportProbe.ScanportResponseLength == args.DeviceData.Length)
                {
                    string urnuuid = string.Empty;
                    if (!NetUtilities.IsKnownBadMACAddress(args.RemoteMacAddress))
                    {
                        // A fixed prefix followed by the MAC in UUID form gives the same id for
                        // every packet from one MAC. A known-bad MAC leaves the id empty.
                        urnuuid = "urn:uuid:AD508AC0-93D8-11DF-981C-" + NetUtilities.MacAddressInUuidFormat(args.RemoteMacAddress);
                    }

                    DiscoveredDevice dd = new DiscoveredDevice(args.DeviceData, args.ParsedDeviceData,
                        DiscoveryProtocol.Scanport, DiscoveryMessage.ProbeMatch,
                        args.RemoteIPEndPoint.Address,
                        NetUtilities.PhysicalAddressFromMACAddress(args.RemoteMacAddress),
                        args.LocalIPEndPoint.Address,
                        urnuuid);

                    ScanportDiscoveryResponse response = args.ScanportDiscoveryResponse;
                    string connectUrl = string.Format("http://{0}:{1}/", response.IPAddress, 0 == response.HttpPort ? 80 : response.HttpPort);

                    dd.SetProperty("ConnectUrl", connectUrl);
                    dd.SetProperty("Category", "AD IP Camera");
                    dd.SetProperty("Status", "Up");
                    dd.SetProperty("RemoteIPEndPoint", args.RemoteIPEndPoint);
                    dd.SetProperty("LocalIPEndPoint", args.LocalIPEndPoint);

                    FireDiscoveredDevice(dd);
                }
            }

            /// <summary> Turns a MESSOA packet into a DiscoveredDevice, or hands it to the matching protocol.</summary>
            private void ReflectMessoaDiscovery(object sender, RawDiscoveryEventArgs e)
            {
                MessoaDiscoveryEventArgs args = e as MessoaDiscoveryEventArgs;
                if (null == args)
                {
                    throw new System.ArgumentException("Must be MessoaDiscoveryEventArgs", "e");
                }

                // With the flag off, every packet through this handler is dropped before the raw
                // event, including "xml" and Scanport-length data.
                if (!HandleMessoaHello)
                {
                    return;
                }

                FireRawEventArgs(e);

                // Tags are compared exactly, so case matters.
                if (args.Tag.Equals("$MessoaIPCamera"))
                {
                    DiscoveredDevice messoaDevice = new DiscoveredDevice(args.DeviceData, args.ParsedDeviceData,
                        DiscoveryProtocol.Messoa, DiscoveryMessage.Hello,
                        args.RemoteIPEndPoint.Address,
                        NetUtilities.PhysicalAddressFromMACAddress(args.MAC),
                        args.LocalIPEndPoint.Address,
                        string.Empty);

                    // URL, mask and port come from the packet's own fields, not from the sender's
                    // endpoint.
                    messoaDevice.SetProperty("ConnectUrl", string.Format("http://{0}:{1}/", args.IP, args.Port));
                    messoaDevice.SetProperty("Category", "Messoa IP Camera");
                    messoaDevice.SetProperty("Status", "Up");
                    messoaDevice.SetProperty("RemoteIPEndPoint", args.RemoteIPEndPoint);
                    messoaDevice.SetProperty("LocalIPEndPoint", args.LocalIPEndPoint);
                    messoaDevice.SetProperty("Mask", args.Mask);
                    messoaDevice.SetProperty("Port", args.Port);
                    messoaDevice.SetProperty("Tag", args.Tag);

                    FireDiscoveredDevice(messoaDevice);

                    DiscoveredDevice onvifDevice = null;
                    // The lock on _devices is held only for the lookup, not while probing or
                    // changing the found device.
                    lock (_devices)
                    {
                        onvifDevice = _devices.FindDevice(DiscoveryProtocol.Onvif,
                            args.RemoteIPEndPoint.Address,
                            NetUtilities.PhysicalAddressFromMACAddress(args.MAC),
                            args.LocalIPEndPoint.Address);
                    }

                    // With no ONVIF device known for this IP, MAC and interface, a unicast ONVIF
                    // probe is sent to the camera. ProbeOnvif's pauses block this thread for about
                    // a second.
                    if (null == onvifDevice)
                    {
                        Dbg.DebugTrace("MESSOA causing Probe for ONVIF: {0}", messoaDevice);
                        ProbeOnvif(args.LocalIPEndPoint.Address, args.RemoteIPEndPoint.Address);
                    }
                    else if (NetUtilities.IsKnownBadMACAddress(onvifDevice.MACAddress))
                    {
                        // An already known ONVIF device with a known-bad MAC takes the MAC
                        // reported in the MESSOA packet.
                        onvifDevice.MACAddress = NetUtilities.PhysicalAddressFromMACAddress(args.MAC);
                    }
                }
                else if (args.Tag.Equals("xml"))
                {
                    // The data is rewrapped and passed through the ONVIF path, which raises a
                    // second raw event for the same bytes.
                    ReflectOnvifDiscovery(sender, new OnvifDiscoveryEventArgs(args.DeviceData, args.RemoteIPEndPoint, args.LocalIPEndPoint, args.RemoteMacAddress));
                }
                else if (4 == args.DeviceData.Length || 84 == args.DeviceData.Length || 88 == args.DeviceData.Length)
                {
                    // ReflectScanportDiscovery still applies its own response and exact-length
                    // checks to data forwarded here.
                    ReflectScanportDiscovery(sender, new ScanportDiscoveryEventArgs(args.DeviceData, args.RemoteIPEndPoint, args.LocalIPEndPoint));
                }
                else
                {
                    // Any other payload is logged with its length and discarded.
                    Dbg.WarningTrace("Tossing byte[{0}] data as unrecognizable.", args.DeviceData.Length);
                }
            }

            /// <summary> Turns an IPv6 Neighbor Discovery packet into a DiscoveredDevice and fires it.</summary>
            private void ReflectNeighborDiscovery(object sender, RawDiscoveryEventArgs e)
            {
                // Same type guard as the other handlers.
                NeighborDiscoveryEventArgs args = e as NeighborDiscoveryEventArgs;
                if (null == args)
                {
                    throw new System.ArgumentException("Must be NeighborDiscoveryEventArgs", "e");
                }

                FireRawEventArgs(e);

                // Packets without a remote MAC produce only the raw event.
                if (!string.IsNullOrEmpty(args.RemoteMacAddress))
                {
                    DiscoveryMessage message = DiscoveryMessage.Unknown;
                    // Solicitations map to Probe, router advertisements and redirects to Hello,
                    // and neighbor advertisements to ProbeMatch. Any other type name stays
                    // Unknown.
                    switch (args.TypeName.ToUpperInvariant())
                    {
                        case "ROUTERSOLICITATION":
                            message = DiscoveryMessage.Probe;
                            break;
                        case "ROUTERADVERTISEMENT":
                            message = DiscoveryMessage.Hello;
                            break;
                        case "NEIGHBORSOLICITATION":
                            message = DiscoveryMessage.Probe;
                            break;
                        case "NEIGHBORADVERTISEMENT":
                            message = DiscoveryMessage.ProbeMatch;
                            break;
                        case "REDIRECT":
                            message = DiscoveryMessage.Hello;
                            break;
                    }

                    if (args.ParsedDeviceData is NdpNeighborAdvertisement)
                    {
                        // A parsed neighbor advertisement overrides the name mapping: ProbeMatch
                        // when S is true, Hello otherwise.
                        message = (args.ParsedDeviceData as NdpNeighborAdvertisement).S
                            ? DiscoveryMessage.ProbeMatch
                            : DiscoveryMessage.Hello;
                    }

                    DiscoveredDevice dd = new DiscoveredDevice(args.DeviceData, args.ParsedDeviceData,
                        DiscoveryProtocol.Ndp, message,
                        args.RemoteIPEndPoint.Address,
                        NetUtilities.PhysicalAddressFromMACAddress(args.RemoteMacAddress),
                        args.LocalIPEndPoint.Address,
                        string.Empty);

                    dd.SetProperty("Status", "Up");
                    // Category holds the runtime type name of the parsed packet, e.g.
                    // "NdpNeighborAdvertisement", or is empty when nothing was parsed.
                    dd.SetProperty("Category", null == args.ParsedDeviceData ? string.Empty : args.ParsedDeviceData.GetType().Name);
                    dd.SetProperty("RemoteIPEndPoint", args.RemoteIPEndPoint);
                    dd.SetProperty("LocalIPEndPoint", args.LocalIPEndPoint);
                    dd.SetProperty("TypeName", args.TypeName);

                    FireDiscoveredDevice(dd);
                }
            }

            /// <summary> Turns an ARP reply into a DiscoveredDevice and fires it.</summary>
            private void ReflectArpDiscovery(object sender, RawDiscoveryEventArgs e)
            {
                ArpEventArgs args = e as ArpEventArgs;
                if (null == args)
                {
                    throw new System.ArgumentException("Must be ArpEventArgs", "e");
                }

                FireRawEventArgs(e);

                // Only a usable MAC yields a device. It is always a ProbeMatch marked Up, with no
                // ConnectUrl or Category set.
                if (!NetUtilities.IsKnownBadMACAddress(args.RemoteMacAddress))
                {
                    DiscoveryMessage message = DiscoveryMessage.ProbeMatch;
                    DiscoveredDevice dd = new DiscoveredDevice(args.DeviceData, args.ParsedDeviceData,
                        DiscoveryProtocol.Arp, message,
                        args.RemoteIPEndPoint.Address,
                        NetUtilities.PhysicalAddressFromMACAddress(args.RemoteMacAddress),
                        args.LocalIPEndPoint.Address,
                        string.Empty);

                    dd.SetProperty("Status", "Up");
                    dd.SetProperty("RemoteIPEndPoint", args.RemoteIPEndPoint);
                    dd.SetProperty("LocalIPEndPoint", args.LocalIPEndPoint);
                    dd.SetProperty("TypeName", args.TypeName);

                    FireDiscoveredDevice(dd);
                }
            }
            /// <summary> Turns an SSDP packet (NOTIFY, M-SEARCH, reply or description XML) into a DiscoveredDevice and fires it.</summary>
            private void ReflectSsdpDiscovery(object sender, SsdpDiscoveryEventArgs e)
            {
                // Unlike the Scanport handler, the raw event fires here before the validity check.
                FireRawEventArgs(e);

                SsdpPacket packet = e.ParsedDeviceData as SsdpPacket;
                if (null == packet || !packet.IsValid)
                {
                    Dbg.WarningTrace("Tossing byte[{0}] from {1} as unrecognizable SSDP.", e.DeviceData.Length, e.RemoteIPEndPoint);
                    return;
                }

                // Same mapping as the SSDP merge in DiscoveredDeviceCollection: a multicast Host
                // marks an announcement or search to all, a unicast one a direct answer or request.
                bool isMulticast = NetUtilities.IsMulticast(packet.Headers["Host"]);
                // NOTIFY maps to Hello when multicast and ProbeMatch when unicast. M-SEARCH maps
                // to Probe or Resolve, and a non-XML reply to ProbeMatch or ResolveMatch. XML
                // description packets and anything else valid keep ProbeMatch.
                DiscoveryMessage message = DiscoveryMessage.ProbeMatch;
                if (packet.IsNotifyPacket)
                {
                    message = isMulticast ? DiscoveryMessage.Hello : DiscoveryMessage.ProbeMatch;
                }
                else if (packet.IsSearchPacket)
                {
                    message = isMulticast ? DiscoveryMessage.Probe : DiscoveryMessage.Resolve;
                }
                else if (packet.IsReplyPacket && !packet.IsXmlPacket)
                {
                    message = isMulticast ? DiscoveryMessage.ProbeMatch : DiscoveryMessage.ResolveMatch;
                }

                // The uuid comes from SsdpNode.GetUuid, and null becomes an empty id.
                DiscoveredDevice dd = new DiscoveredDevice(e.DeviceData, packet,
                    DiscoveryProtocol.Ssdp, message,
                    e.RemoteIPEndPoint.Address,
                    NetUtilities.PhysicalAddressFromMACAddress(e.RemoteMacAddress),
                    e.LocalIPEndPoint.Address,
                    SsdpNode.GetUuid(packet) ?? string.Empty);

                // Missing headers fall through the ?? chain: Location is preferred over XmlURL,
                // and NT over ST, ending in an empty string.
                dd.SetProperty("ConnectUrl", packet.Headers["Location"] ?? packet.Headers["XmlURL"] ?? string.Empty);
                dd.SetProperty("Category", packet.Headers["NT"] ?? packet.Headers["ST"] ?? string.Empty);
                // Search messages leave Status empty; every other SSDP message marks the sender
                // Up.
                dd.SetProperty("Status", DiscoveryMessage.Probe == message || DiscoveryMessage.Resolve == message ? string.Empty : "Up");
                dd.SetProperty("RemoteIPEndPoint", e.RemoteIPEndPoint);
                dd.SetProperty("LocalIPEndPoint", e.LocalIPEndPoint);
                dd.SetProperty("TypeName", e.TypeName);

                FireDiscoveredDevice(dd);
            }

            /// <summary> Mango debug packets (multicast to port 12345): raw event, and the sender as a Mango device.</summary>
            private void ReflectDebugDiscovery(object sender, RawDiscoveryEventArgs e)
            {
                // Every packet yields a Hello device marked Up, with no filtering on content or
                // MAC.
                FireRawEventArgs(e);

                // The ASCII decoding is used only for this trace.
                Dbg.DebugTrace("Mango from {0} via {1}: {2}", e.RemoteIPEndPoint, e.LocalIPEndPoint, Encoding.ASCII.GetString(e.DeviceData));

                DiscoveredDevice dd = new DiscoveredDevice(e.DeviceData, e.ParsedDeviceData,
                    DiscoveryProtocol.Mango, DiscoveryMessage.Hello,
                    e.RemoteIPEndPoint.Address,
                    NetUtilities.PhysicalAddressFromMACAddress(e.RemoteMacAddress),
                    e.LocalIPEndPoint.Address,
                    string.Empty);

                dd.SetProperty("Status", "Up");
                dd.SetProperty("RemoteIPEndPoint", e.RemoteIPEndPoint);
                dd.SetProperty("LocalIPEndPoint", e.LocalIPEndPoint);

                FireDiscoveredDevice(dd);
            }
            #endregion Reflect raw discovery events
        }
    }
}

#pragma warning restore 1591
