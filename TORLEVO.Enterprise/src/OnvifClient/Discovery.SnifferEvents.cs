namespace TORLEVO.Enterprise.OnvifClient
{
    //
    //  SOURCE FILE:    Discovery.cs
    //
    //  FUNCTIONS:      This is an onvif client that discovers onvif IP cameras based on DNS-SD (see RFC 6763),
    //                  or more specified, Multicast DNS (MDNS, see RFC 6762) and subsequent onvif device discovery.
    //

    #region USING DIRECTIVES
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;    // PhysicalAddress
    using System.Security.Cryptography;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Discovery;
    using System.Text;
    using System.Xml.Linq;

    using TORLEVO.Enterprise.OnvifClient;
    #endregion

    #pragma warning disable 1591    // disable warnings on XML code comments to be put

    public partial class Discovery
    {
        // mDNS:
        // .Discover
        //     Using caching, unicast-request to 255.255.255.255:5353 UDP
        // .Announce
        //     Multicast                  to 01-00-5e-00-00-FB 224.00.00.251:5353 UDP
        //
        // Multicast DNS uses all RDATA formats and encodings defined in RFC 1035, with no restrictions
        // on the use of compression in the RDATA field for records in the well-known mDNS domains.
        //
        // In an mDNS query, the header count values are set to zero OR to the number of answers included in the
        // "Known Answer Suppression" section.
        // The header counters for Authority and Additional records are always zero in a query.
        //
        // In an mDNS response, the header count values are set to the number of Answer, Authority and Additional
        // section records respectively. In other words, Multicast DNS responses have the same format as
        // conventional Unicast Responses.
        // The header counters for Questions are always zero in a mDNS response.
        //
        // Probably the largest improvement is multiple labels from SRV/TXT/A records in responses/answers
        // are collapsed into one block - if the device under test wire format has multiple labels, we only
        // interpret from the LAST label of a set.
        // Bottom line, when interpreting mDNS Answers, do not expect or try to handle the same content as from a conventional DNS server.
        // 
        // Given a service name, the client should:
        //          1.  query for PTR records with that service name:
        //              the Name in the PTR record is the service instance name
        //          2.  query for SRV and TXT records with the service instance name:
        //              the SRV record has the 'Target' host name and port number; i.e.,
        //              the DNS hostname of the ONVIF device
        //          3.  query for the A and/or AAAA records with the ONVIF devices's host name:
        //              this gives IP address(es) -- IPv4 and/or IPv6, respectively
        //          4.  the host name in the onvif-protocol part of the URL is usually the IP address (not the host name)
        //
        public partial class DeviceDiscovery : IDisposable
        {
            #region PRIVATE METHODS

            /// <summary>
            /// Classifies a packet as SSDP either by port or by finding the ASCII bytes of "ssdp"
            /// anywhere in the payload. A null event is never SSDP.
            /// </summary>
            bool IsEventSsdp(UdpSnifferEventArgs anEvent)
            {
                if (anEvent == null)
                {
                    return (false);
                }

                // Port 1900 on either end is SSDP's. The payload scan below runs only for other
                // ports.
                if ((1900 == anEvent.SenderIPEndPoint.Port) || (1900 == anEvent.TargetIPEndPoint.Port))
                {
                    return (true);
                }

                // search for "ssdp"
                byte[] fingerprint = Encoding.ASCII.GetBytes("ssdp");
                // Every offset is tested with a fresh slice, and Skip walks the payload from its
                // start each time. Near the end of the payload the slice holds fewer than 4 bytes.
                for (int index = 0; index < anEvent.Payload.Length; index++)
                {
                    byte[] segment = anEvent.Payload.Skip(index).Take(4).ToArray();
                    if (0 == NetUtilities.CompareByteArray(fingerprint, segment))
                    {
                        return (true);
                    }
                }

                return (false);
            }

            bool IsEventDhcp(UdpSnifferEventArgs anEvent)
            {
                if (anEvent == null)
                {
                    return (false);
                }

                // 67 and 68 are the DHCPv4 server and client ports, and 546 and 547 the DHCPv6
                // client and server ports. Either end of the packet may match.
                if ((67 == anEvent.SenderIPEndPoint.Port) || (67 == anEvent.TargetIPEndPoint.Port) ||
                    (68 == anEvent.SenderIPEndPoint.Port) || (68 == anEvent.TargetIPEndPoint.Port) ||
                    (546 == anEvent.SenderIPEndPoint.Port) || (546 == anEvent.TargetIPEndPoint.Port) ||
                    (547 == anEvent.SenderIPEndPoint.Port) || (547 == anEvent.TargetIPEndPoint.Port))
                {
                    return (true);
                }

                return (false);
            }

            bool IsEventDns(UdpSnifferEventArgs anEvent)
            {
                if (anEvent == null)
                {
                    return (false);
                }

                // DNS on 53, multicast DNS on 5353, LLMNR on 5355 and the NetBIOS name and
                // datagram services on 137 and 138 all count as DNS here.
                if ((53 == anEvent.SenderIPEndPoint.Port) || (53 == anEvent.TargetIPEndPoint.Port) ||
                    (5353 == anEvent.SenderIPEndPoint.Port) || (5353 == anEvent.TargetIPEndPoint.Port) ||
                    (5355 == anEvent.SenderIPEndPoint.Port) || (5355 == anEvent.TargetIPEndPoint.Port) ||
                    (137 == anEvent.SenderIPEndPoint.Port) || (137 == anEvent.TargetIPEndPoint.Port) ||
                    (138 == anEvent.SenderIPEndPoint.Port) || (138 == anEvent.TargetIPEndPoint.Port))
                {
                    return (true);
                }

                return (false);
            }

            bool IsEventSlp(UdpSnifferEventArgs anEvent)
            {
                if (anEvent == null)
                {
                    return (false);
                }

                // SLP is accepted only when sent to a multicast address. Unicast traffic on port
                // 427 falls through to the well-known-port test.
                if (!NetUtilities.IsMulticast(anEvent.TargetIPEndPoint.Address))
                {
                    return (false);
                }

                if ((427 == anEvent.SenderIPEndPoint.Port) || (427 == anEvent.TargetIPEndPoint.Port))
                {
                    return (true);
                }

                return (false);
            }

            // routines to decide whether Packet contains protocol data
            bool IsEventOnWellKnownPort(UdpSnifferEventArgs anEvent)
            {
                if (anEvent == null)
                {
                    return (false);
                }

                // if it is on the wellknown ports, it should be analyzed on higher layer not here
                if ((anEvent.SenderIPEndPoint.Port != 0) && (anEvent.SenderIPEndPoint.Port <= 1024))
                {
                    return (true);
                }

                if ((anEvent.TargetIPEndPoint.Port != 0) && (anEvent.TargetIPEndPoint.Port <= 1024))
                {
                    return (true);
                }

                // capturing our own udp packets, so it has a nonnull arrary but no Payload
                if ((null == anEvent.Payload) || (2 < anEvent.Payload.Length))
                {
                    return (true);
                }

                // "ACK"
                if ((123 == anEvent.Payload[0]) && (34 == anEvent.Payload[1]))
                {
                    return (true);
                }

                return (false);
            }

            /// <summary>
            /// An event handler that defers to clients of class MDNS.
            /// </summary>
            /// <param name="sender">The object that is firing the event.</param>
            /// <param name="anEvent">The received packet, payload.</param>
            void OnUdpSnifferEvent(Object sender, UdpSnifferEventArgs anEvent)
            {
                // found records whether any classifier claimed the packet. If it stays false, the
                // packet is dumped as unknown at the end.
                bool found = false;
                // The cached adapter data is tried first. The direct query through GetRawNicInfo
                // runs only on a cache miss. If both return null, the packet is logged with a hex
                // dump and dropped.
                NicInfoSummary theNicInfo = ArpUtilities.GetNicInfo(anEvent.LocalNicIPAddress);
                if (theNicInfo == null)
                {
                    // run the hard way and do an NIC query
                    theNicInfo = ArpUtilities.GetRawNicInfo(anEvent.LocalNicIPAddress);
                    if (theNicInfo == null)
                    {
                        Dbg.ErrorTrace("InvalidOperationException: Packet.NIC[{0}]({1}) is not in ArpUtilities.AllNicInfo", anEvent.LocalNicInterfaceIndex, anEvent.LocalNicIPAddress);

                        string logstring = string.Format("lost.LocalNicInterfaceIndex = {0}{1}", anEvent.LocalNicInterfaceIndex, Environment.NewLine);
                        logstring += string.Format("lost.LocalNicIPAddress      = {0}{1}", anEvent.LocalNicIPAddress, Environment.NewLine);
                        logstring += string.Format("lost.SenderIPEndPoint       = {0}{1}", anEvent.SenderIPEndPoint, Environment.NewLine);
                        logstring += string.Format("lost.TargetIPEndPoint       = {0}{1}", anEvent.TargetIPEndPoint, Environment.NewLine);
                        logstring += string.Format("lost.IpProtocolType         = {0}{1}", anEvent.IpProtocolType, Environment.NewLine);
                        logstring += string.Format("lost.IpHeader               = {0}{1}", anEvent.IpHeader, Environment.NewLine);
                        logstring += string.Format("lost.ProtocolType           = {0}{1}", anEvent.ProtocolType, Environment.NewLine);
                        logstring += string.Format("lost.ProtocolHeader#        = {0}{1}", ((null == anEvent.ProtocolHeader) ? -1 : anEvent.ProtocolHeader.Length), Environment.NewLine);
                        logstring += string.Format("lost.Payload#               = {0}{1}", ((null == anEvent.Payload) ? -1 : anEvent.Payload.Length), Environment.NewLine);

                        if ((anEvent.ProtocolHeader != null) && (anEvent.ProtocolHeader.Length > 0))
                        {
                            logstring += Dbg.DumpBytesBlock("lost.ProtocolHeader", anEvent.ProtocolHeader, 0, anEvent.ProtocolHeader.Length) + Environment.NewLine;
                        }
                        if ((anEvent.Payload != null) && (anEvent.Payload.Length > 0))
                        {
                            logstring += Dbg.DumpBytesBlock("lost.Payload", anEvent.Payload, 0, anEvent.Payload.Length) + Environment.NewLine;
                        }
                        Dbg.WarningTrace("(...) ignoring {0}{2}{1}", "NIC", logstring, Environment.NewLine);

                        return;
                    }
                }
                // The adapter that owns the local address must be the one that reported the
                // packet. On a mismatch the packet is dropped with a debug trace only, not a
                // warning.
                if (anEvent.LocalNicInterfaceIndex != theNicInfo.Index)
                {
                    Dbg.DebugTrace("Packet is promiscuous! {5} reported by NIC[{0}]{4}({1}) but received by NIC[{2}]({3})", 
                                             anEvent.LocalNicInterfaceIndex, anEvent.LocalNicIPAddress, theNicInfo.Index, theNicInfo.IPAddress, "≠",
                                             anEvent.SenderIPEndPoint.Address);

                    string logstring = string.Format("lost.LocalNicInterfaceIndex = {0}{1}", anEvent.LocalNicInterfaceIndex, Environment.NewLine);
                    logstring += string.Format("lost.LocalNicIPAddress      = {0}{1}", anEvent.LocalNicIPAddress, Environment.NewLine);
                    logstring += string.Format("lost.SenderIPEndPoint       = {0}{1}", anEvent.SenderIPEndPoint, Environment.NewLine);
                    logstring += string.Format("lost.TargetIPEndPoint       = {0}{1}", anEvent.TargetIPEndPoint, Environment.NewLine);
                    logstring += string.Format("lost.IpProtocolType         = {0}{1}", anEvent.IpProtocolType, Environment.NewLine);
                    logstring += string.Format("lost.IpHeader               = {0}{1}", anEvent.IpHeader, Environment.NewLine);
                    logstring += string.Format("lost.ProtocolType           = {0}{1}", anEvent.ProtocolType, Environment.NewLine);
                    logstring += string.Format("lost.ProtocolHeader#        = {0}{1}", ((null == anEvent.ProtocolHeader) ? -1 : anEvent.ProtocolHeader.Length), Environment.NewLine);
                    logstring += string.Format("lost.Payload#               = {0}{1}", ((null == anEvent.Payload) ? -1 : anEvent.Payload.Length), Environment.NewLine);

                    if ((anEvent.ProtocolHeader != null) && (anEvent.ProtocolHeader.Length > 0))
                    {
                        logstring += Dbg.DumpBytesBlock("lost.ProtocolHeader", anEvent.ProtocolHeader, 0, anEvent.ProtocolHeader.Length) + Environment.NewLine;
                    }
                    if ((anEvent.Payload != null) && (anEvent.Payload.Length > 0))
                    {
                        logstring += Dbg.DumpBytesBlock("lost.Payload", anEvent.Payload, 0, anEvent.Payload.Length) + Environment.NewLine;
                    }
                    Dbg.DebugTrace("(...) ignoring {0}{2}{1}", "NICIndex", logstring, Environment.NewLine);

                    return; 
                }

                // UDP data containers
                PhysicalAddress sendermac = null;   // empty, an ARP packet will be sent to obtain a MAC address
                bool alsoARP = false;
                bool onPort  = true; //this packet might be discarded due to its port (basically just "well known" port)

                try
                {
                    // The first matching test decides the class of a packet. WS-Discovery and the
                    // vendor hellos are tried before SSDP, and SSDP is tried before the DHCP and
                    // DNS port tests. SSDP also matches any payload that contains "ssdp", so a DNS
                    // packet carrying that text is handled as SSDP.
                    if (IsEventWsDiscovery(anEvent))
                    {
                        found = DealWithOnvif(sender, anEvent, sendermac);
                    }
                    else if (IsEventScanport(anEvent))
                    {
                        // A recognised packet counts as found even when its handler is switched
                        // off. Disabled protocols are therefore dropped quietly instead of being
                        // logged as unknown.
                        found = true;
                        if (HandleScanportProtocol)
                        {
                            found = DealWithScanport(sender, anEvent, sendermac);   // very special, has an ARP
                        }
                    }
                    else if (IsEventMessoa(anEvent))
                    {
                        found = true;
                        if (HandleMessoaHello)
                        {
                            found = DealWithMessoa(sender, anEvent, sendermac);     // very special, has an ARP
                        }
                    }
                    else if (IsEventMango(anEvent))
                    {
                        found = true;
                        if (HandleMangoHello)
                        {
                            found = DealWithMango(sender, anEvent, sendermac);      // very special, has an ARP
                        }
                    }
                    else if (IsEventSsdp(anEvent))
                    {
                        found = true;
                        if (HandleSsdpProtocol)
                        {
                            found = DealWithSsdp(sender, anEvent, sendermac);       // very special, has an ARP
                        }
                    }
                    else if (IsEventDhcp(anEvent))
                    {
                        found = DealWithDhcp(sender, anEvent, sendermac);
                    }
                    else if (IsEventDns(anEvent))
                    {
                        found = DealWithDns(sender, anEvent, sendermac);
                    }
                    else if (IsEventSlp(anEvent))
                    {
                        found = DealWithSlp(sender, anEvent, sendermac);     // in operation, never mind
                    }
                    else if (IsEventOnWellKnownPort(anEvent))
                    {
                        found = true;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from a classifier or handler are reported and swallowed, and
                    // found keeps its last assigned value. A handler that throws after found was
                    // set to true leaves the packet counted as found. Any other throw leaves found
                    // false, so the packet is dumped below as unknown. Only an exception chain
                    // that contains a thread abort is rethrown.
                    Dbg.ReportException(ex, "testing packet for protocol");
                    if (Dbg.ContainsThreadAbortException(ex))
                    {
                        throw;
                    }
                }
                if (!found)
                {
                    string logstring = string.Format("lost.LocalNicInterfaceIndex = {0}{1}", anEvent.LocalNicInterfaceIndex, Environment.NewLine);
                    logstring += string.Format("lost.LocalNicIPAddress      = {0}{1}", anEvent.LocalNicIPAddress, Environment.NewLine);
                    logstring += string.Format("lost.SenderIPEndPoint       = {0}{1}", anEvent.SenderIPEndPoint, Environment.NewLine);
                    logstring += string.Format("lost.TargetIPEndPoint       = {0}{1}", anEvent.TargetIPEndPoint, Environment.NewLine);
                    logstring += string.Format("lost.IpProtocolType         = {0}{1}", anEvent.IpProtocolType, Environment.NewLine);
                    logstring += string.Format("lost.IpHeader               = {0}{1}", anEvent.IpHeader, Environment.NewLine);
                    logstring += string.Format("lost.ProtocolType           = {0}{1}", anEvent.ProtocolType, Environment.NewLine);
                    logstring += string.Format("lost.ProtocolHeader#        = {0}{1}", ((null == anEvent.ProtocolHeader) ? -1 : anEvent.ProtocolHeader.Length), Environment.NewLine);
                    logstring += string.Format("lost.Payload#               = {0}{1}", ((null == anEvent.Payload) ? -1 : anEvent.Payload.Length), Environment.NewLine);
                    logstring += string.Format("lost.SenderMacAddress       = {0}{1}", NetUtilities.MacAddressInHumanFormat(sendermac), Environment.NewLine);

                    if ((anEvent.ProtocolHeader != null) && (anEvent.ProtocolHeader.Length > 0))
                    {
                        logstring += Dbg.DumpBytesBlock("lost.ProtocolHeader", anEvent.ProtocolHeader, 0, anEvent.ProtocolHeader.Length) + Environment.NewLine;
                    }
                    if ((anEvent.Payload != null) && (anEvent.Payload.Length > 0))
                    {
                        logstring += Dbg.DumpBytesBlock("lost.Payload", anEvent.Payload, 0, anEvent.Payload.Length) + Environment.NewLine;
                    }
                    Dbg.WarningTrace("(...) ignoring {0}{2}{1}", (onPort) ? "PROTOCOL" : "NIC", logstring, Environment.NewLine);
                }

                // IPv4 peers are passed on as an ARP result. Any other address family gets a
                // neighbour advertisement built for OnNdpSnifferEvent. If the local adapter cannot
                // be found, NdpMessage stays null, and OnNdpSnifferEvent then reflects nothing.
                if (alsoARP)
                {
                    // resolve the MAC address of the peer and raise a second event
                    if (NetUtilities.IsIPv4(anEvent.SenderIPEndPoint.Address))
                    {
                        OnArpEvent(this, new ArpUtilities.ArpEventArgs(anEvent.LocalNicIPAddress, anEvent.SenderIPEndPoint.Address, NetUtilities.MacAddressInHumanFormat(sendermac)));
                    }
                    else
                    {
                        NdpSnifferEventArgs ndpArgs = new NdpSnifferEventArgs();
                        ndpArgs.LocalNicIPAddress = anEvent.LocalNicIPAddress;
                        ndpArgs.RemoteIPAddress = anEvent.SenderIPEndPoint.Address;
                        ndpArgs.RemoteMAC = sendermac;

                        NicInfoSummary tbd = ArpUtilities.GetNicInfo(anEvent.LocalNicIPAddress);
                        if (tbd != null)
                        {
                            ndpArgs.LocalNicInterfaceIndex = tbd.Index;
                            ndpArgs.NdpMessage = new NdpNeighborAdvertisement(NdpNeighborAdvertisement.BuildPacket(ndpArgs.RemoteIPAddress, ndpArgs.RemoteMAC, ndpArgs.LocalNicIPAddress, tbd.PhysicalAddress));
                        }

                        OnNdpSnifferEvent(this, ndpArgs);
                    }
                }
            }

            void OnNdpSnifferEvent(Object sender, NdpSnifferEventArgs anEvent)
            {
                // parsed stays true until the message has been handed to ReflectNeighborDiscovery.
                // The second block therefore runs only for messages that were not yet reflected.
                bool parsed = true;

                // Messages on adapters selected for discovery are reflected whatever their type.
                if ((LocalIPAddresses.Any(X => 0 == NetUtilities.CompareIPAddress(X, anEvent.LocalNicIPAddress))) && (anEvent.NdpMessage != null))
                {
                    NeighborDiscoveryEventArgs rdea = new NeighborDiscoveryEventArgs(anEvent.NdpMessage.ToArray(),
                                                                                     new IPEndPoint(anEvent.RemoteIPAddress, 0),
                                                                                     new IPEndPoint(anEvent.LocalNicIPAddress, 0));
                    rdea.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(anEvent.RemoteMAC);

                    ReflectNeighborDiscovery(sender, rdea);
                    parsed = false;
                }

                if (parsed)
                {
                    string logstring = string.Format("lost.LocalNicInterfaceIndex = {0}{1}", anEvent.LocalNicInterfaceIndex, Environment.NewLine);
                    logstring += string.Format("lost.LocalNicIPAddress      = {0}{1}", anEvent.LocalNicIPAddress, Environment.NewLine);
                    logstring += string.Format("lost.RemoteIPAddress        = {0}{1}", anEvent.RemoteIPAddress, Environment.NewLine);
                    logstring += string.Format("lost.RemoteMAC              = {0}{1}", anEvent.RemoteMAC, Environment.NewLine);
                    logstring += string.Format("lost.NdpMessage             = {0}{1}", anEvent.NdpMessage, Environment.NewLine);

                    if (anEvent.NdpMessage != null)
                    {
                        // On any other adapter, only neighbour and router advertisements are
                        // reflected. Other message types are dropped.
                        if ((anEvent.NdpMessage is NdpNeighborAdvertisement) || (anEvent.NdpMessage is NdpRouterAdvertisement))
                        {
                            NeighborDiscoveryEventArgs rdea = new NeighborDiscoveryEventArgs(anEvent.NdpMessage.ToArray(),
                                                                                     new IPEndPoint(anEvent.RemoteIPAddress, 0),
                                                                                     new IPEndPoint(anEvent.LocalNicIPAddress, 0));
                            rdea.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(anEvent.RemoteMAC);

                            ReflectNeighborDiscovery(sender, rdea);
                            parsed = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Turns a successful ARP resolution on a selected adapter into an ArpEventArgs that
            /// carries a built ARP frame, and passes it to ReflectArpDiscovery. Failures and
            /// results on other adapters are only traced.
            /// </summary>
            void OnArpEvent(Object sender, ArpUtilities.ArpEventArgs anEvent)
            {
                // crude examination of results to determine packet validity
                if (anEvent.Success)
                {
                    // A result with LocalNic set to Any whose target is one of our own selected
                    // addresses is taken as the answer for that address. LocalNic becomes Target,
                    // which sends the result down the "target == NIC" branch below.
                    if (NetUtilities.CompareIPAddress(anEvent.LocalNic, IPAddress.Any) == 0 &&
                        LocalIPAddresses.Any(X => 0 == NetUtilities.CompareIPAddress(X, anEvent.Target)))
                    {
                        anEvent.LocalNic = anEvent.Target;
                    }

                    // Only results whose LocalNic is in LocalIPAddresses are reflected. All others
                    // get a debug trace.
                    if (LocalIPAddresses.Any(X => 0 == NetUtilities.CompareIPAddress(X, anEvent.LocalNic)))
                    {
                        string selfAddress;
                        if (NetUtilities.CompareIPAddress(anEvent.Target, anEvent.LocalNic) == 0)
                        {
                            //"target == NIC" so it is an external/real ARP result and the Result field has the physical address of this NIC's adapter
                            selfAddress = anEvent.Result;
                        }
                        else
                        {
                            //other wise it is target != NIC, so that it's an internal/fake ARP result and they Result field has the pysical address of the Target NIC
                            var item = ArpUtilities.NicInfoList.Find(X => 0 == NetUtilities.CompareIPAddress(X.IPAddress, anEvent.LocalNic));
                            if (item == null)
                            {
                                // proceed, XAMPP and VMWare have been found to add IP addresses dynamically, so this list is not complete.
                                Dbg.WarningTrace("ArpUtilities.NicInfoList does not contain {0}", anEvent.LocalNic);
                                // The fallback looks the adapter's MAC up directly by its address.
                                // A null or empty result becomes a six-byte all-zero address
                                // below.
                                selfAddress = ArpUtilities.MACAddressFromIPAddress(anEvent.LocalNic);
                            }
                            else
                            {
                                selfAddress = item.MACAddress;
                            }
                        }

                        // A null or empty MAC string gives six zero bytes instead of being parsed,
                        // so BuildPacket always receives a six-byte address.
                        PhysicalAddress selfPhysAddress = (string.IsNullOrEmpty(selfAddress)) ? (new PhysicalAddress(new byte[6])) : (NetUtilities.PhysicalAddressFromMACAddress(selfAddress));
                        PhysicalAddress remotePhysAddress = NetUtilities.PhysicalAddressFromMACAddress(anEvent.Result);
                        byte[] arppath = ArpEventArgs.arpHeader.BuildPacket(false, remotePhysAddress, anEvent.Target, selfPhysAddress, anEvent.LocalNic);

                        ArpEventArgs rdea = new ArpEventArgs(arppath, new IPEndPoint(anEvent.Target, 0), new IPEndPoint(anEvent.LocalNic, 0));
                        rdea.RemoteMacAddress = anEvent.Result;
                        // The frame is parsed back from offset 0, so ParsedDeviceData always
                        // matches the bytes passed to listeners.
                        rdea.ParsedDeviceData = new ArpEventArgs.arpHeader(arppath, 0);

                        ReflectArpDiscovery(sender, rdea);
                    }
                    else
                    {
                        string logstring = string.Format("lost.Success  = {0}{1}", anEvent.Success, Environment.NewLine);
                        logstring += string.Format("lost.Failure  = {0}{1}", anEvent.Failure, Environment.NewLine);
                        logstring += string.Format("lost.LocalNic = {0}{1}", anEvent.LocalNic, Environment.NewLine);
                        logstring += string.Format("lost.Target   = {0}{1}", anEvent.Target, Environment.NewLine);
                        logstring += string.Format("lost.Result   = {0}{1}", anEvent.Result, Environment.NewLine);
                        Dbg.DebugTrace("(...) ignoring NIC{1}{0}", logstring, Environment.NewLine);
                    }
                }
                else
                {
                    string logstring = string.Format("failed.Success  = {0}{1}", anEvent.Success, Environment.NewLine);
                    logstring += string.Format("failed.Failure  = {0}{1}", anEvent.Failure, Environment.NewLine);
                    logstring += string.Format("failed.LocalNic = {0}{1}", anEvent.LocalNic, Environment.NewLine);
                    logstring += string.Format("failed.Target   = {0}{1}", anEvent.Target, Environment.NewLine);
                    logstring += string.Format("failed.Result   = {0}{1}", anEvent.Result, Environment.NewLine);
                    Dbg.DebugTrace("(...) ARP failed{1}{0}", logstring, Environment.NewLine);
                }
            }
            #endregion PRIVATE METHODS

            public bool HandleMessoaHello { get; set; }
            public bool HandleMangoHello { get; set; }
            public bool HandleScanportProtocol { get; set; }
            public bool HandleSsdpProtocol { get; set; }

            #region PUBLIC METHODS

            /// <summary>
            /// Negative values become 1 and values above 255 become 255, the largest value the
            /// 8-bit IP TTL field holds. Zero is kept. For example, -5 gives 1 and 300 gives 255.
            /// </summary>
            public int DefaultTTL
            {
                get { return (_defaultTTL); }
                set 
                {
                    _defaultTTL = value;
                    if (_defaultTTL < 0)
                    {
                        _defaultTTL = 1;    // device on same network
                    }
                    if (_defaultTTL > 255)
                    {
                        _defaultTTL = 255;  // IANA maximum
                    }
                    
                    // if an UdpSnifferManager is running, we need to change it as well
                    if (_udpSniffer != null)
                    {
                        // The value is read back through the getter, so a running sniffer receives
                        // the clamped value.
                        _udpSniffer.DefaultTTL = this.DefaultTTL;
                    }
                }
            }

            /// <summary>
            /// This returns the live collection, not a copy. GetDevices locks on this same object
            /// while reading it.
            /// </summary>
            public DiscoveredDeviceCollection Devices
            {
                get { return (_devices); }
            }

            // convenience functions: get the devices without timestamps in the response
            public ReadOnlyCollection<DiscoveredDevice> GetDevices()
            {
                return (GetDevices(DateTime.MinValue, (IPAddress)null, DiscoveryProtocol.Unknown));
            }
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(DateTime when)
            {
                return (GetDevices(when, (IPAddress)null, DiscoveryProtocol.Unknown));
            }
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(IPAddress nicAddress)
            {
                return (GetDevices(DateTime.MinValue, nicAddress, DiscoveryProtocol.Unknown));
            }
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(DiscoveryProtocol protocol)
            {
                return (GetDevices(DateTime.MinValue, (IPAddress)null, protocol));
            }
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(DateTime when, IPAddress nicAddress)
            {
                return (GetDevices(when, nicAddress, DiscoveryProtocol.Unknown));
            }
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(DateTime when, DiscoveryProtocol protocol)
            {
                return (GetDevices(when, (IPAddress)null, protocol));
            }
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(IPAddress nicAddress, DiscoveryProtocol protocol)
            {
                return (GetDevices(DateTime.MinValue, nicAddress, protocol));
            }

            /// <summary>
            /// In the overloads above, DateTime.MinValue, a null address and
            /// DiscoveryProtocol.Unknown each mean "no filter" for their part.
            /// </summary>
            public ReadOnlyCollection<DiscoveredDevice> GetDevices(DateTime when, IPAddress nicAddress, DiscoveryProtocol protocol)
            {
                List<DiscoveredDevice> response;

                // IPAddress does not overload ==, so these comparisons are by reference. Only the
                // IPAddress.Any and IPv6Any instances themselves take the unfiltered path. An
                // equal address obtained by parsing goes through GetChangesSince instead.
                if ((DateTime.MinValue == when) &&
                    (nicAddress == null || IPAddress.Any == nicAddress || IPAddress.IPv6Any == nicAddress) &&
                    (protocol == DiscoveryProtocol.Unknown))
                {
                    // The list is copied under the lock, so the result is a snapshot. Later
                    // discoveries do not show up in it, and callers may enumerate it without
                    // locking.
                    lock (_devices) // get the whole list
                    {
                        response = new List<DiscoveredDevice>(_devices);
                    }
                }
                else
                {
                    response = new List<DiscoveredDevice>();

                    // do a single lock, then filter the subset
                    DiscoveredDevice[] theSubset = null;
                    lock (_devices)
                    {
                        // Only the time and adapter filters run under the lock. The protocol
                        // filter runs on the copied array, which keeps the lock short.
                        theSubset = _devices.GetChangesSince(when, nicAddress);
                    }

                    foreach (DiscoveredDevice item in theSubset)
                    {
                        if ((protocol == DiscoveryProtocol.Unknown) ||
                        (item.Protocol == protocol))
                        {
                            response.Add(item);
                        }
                    }
                }

                return (response.AsReadOnly());
            }

            public ReadOnlyCollection<IPAddress> LocalIPAddresses
            {
                get
                {
                    // The list is created on first use, so code holding this lock may touch
                    // _localIPAddress after reading this property. The returned wrapper is a view
                    // of the live list, not a copy, so later additions show through it.
                    lock (this)
                    {
                        if (_localIPAddress == null)
                        {
                            _localIPAddress = new List<IPAddress>();
                        }

                        return (_localIPAddress.AsReadOnly());
                    }
                }
                private set
                {
                    lock (this)
                    {
                        // The setter copies the given sequence. A null value throws from the List
                        // constructor.
                        _localIPAddress = new List<IPAddress>(value);
                    }
                }
            }

            /// <summary>
            /// Appends each candidate not already present by CompareIPAddress, in candidate order.
            /// Duplicates within the candidates are dropped too, because the list grows as it goes.
            /// The cost is list length times candidate count comparisons.
            /// </summary>
            static void AddIPAddressesToDistinctList(List<IPAddress> theList, ReadOnlyCollection<IPAddress> theCandidates)
            {
                foreach (var ip in theCandidates)
                {
                    if (!theList.Any(X => 0 == NetUtilities.CompareIPAddress(X, ip)))
                    {
                        theList.Add(ip);
                    }
                }
            }

            /// <summary>
            /// The list is filled from ArpUtilities.AllUsefulNicInfo on the first get after it is
            /// empty. If that source yields nothing, the fetch is tried again on every get.
            /// </summary>
            public static ReadOnlyCollection<IPAddress> AllLocalNicAddresses
            {
                get
                {
                    if (_allLocalNicIpAddresses == null)
                    {
                        _allLocalNicIpAddresses = new List<IPAddress>();
                    }

                    lock (_allLocalNicIpAddresses)
                    {
                        if (_allLocalNicIpAddresses.Count == 0)
                        {
                            foreach (NicInfoSummary item in ArpUtilities.AllUsefulNicInfo)
                            {
                                _allLocalNicIpAddresses.Add(item.IPAddress);
                            }
                        }

                        return (_allLocalNicIpAddresses.AsReadOnly());
                    }
                }
                // Only null is accepted. It discards the cached list so that the next get rebuilds
                // it. Any other value throws ArgumentException.
                set
                {
                    if (value != null)
                    {
                        throw new ArgumentException("You may only set AllLocalNicAddresses to null, which triggers a refetch of actual values, in case of virtual NIC being added.");
                    }
                    if (_allLocalNicIpAddresses != null)
                    {
                        lock (_allLocalNicIpAddresses)
                        {
                            _allLocalNicIpAddresses = null;
                        }
                    }
                }
            }

            public event DeviceDiscoveryEventHandler DeviceDiscoveryEvent;

            public event RawDiscoveryEventHandler RawDiscoveryEvent;

            /// <summary>
            /// Turns candidate strings into distinct unicast, non-loopback addresses in input
            /// order. Strings that do not parse are logged and skipped. A null array gives an empty
            /// list, never null.
            /// </summary>
            static List<IPAddress> RestrictIPAddressCollection(String[] nicAddresses)
            {
                // might be null
                IPAddress ip;
                List<IPAddress> selectedAddresses = new List<IPAddress>();
                if (nicAddresses != null) 
                { 
                    foreach (string candidate in nicAddresses)
                    {
                        ip = NetUtilities.ParseIPAddress(candidate);
                        if (ip == null)
                        {
                            Dbg.WarningTrace("Skipping non-IPaddress: {0}", candidate);
                            continue;
                        }

                        if (NetUtilities.IsLoopback(ip))
                        {
                            Dbg.WarningTrace("Skipping loopback-IPaddress: {0}", candidate);
                            continue;
                        }

                        if (!NetUtilities.IsUnicast(ip))
                        {
                            Dbg.WarningTrace("Skipping non-unicast-IPaddress: {0}", candidate);
                            continue;
                        }

                        // ok, now I have an NIC, if it's not in the collection, so add it.
                        if (!selectedAddresses.Any(X => 0 == NetUtilities.CompareIPAddress(X, ip)))
                        {
                            selectedAddresses.Add(ip);
                        }
                    }
                }

                return (selectedAddresses);
            }

            /// <summary>
            /// Applies the same filtering to IPAddress values. Null entries are logged and skipped.
            /// </summary>
            static List<IPAddress> RestrictIPAddressCollection(IPAddress[] nicAddresses)
            {
                // might be null
                List<IPAddress> selectedAddresses = new List<IPAddress>();
                if (nicAddresses != null)
                {
                    foreach (IPAddress nic in nicAddresses)
                    {
                        if (nic == null)
                        {
                            Dbg.WarningTrace("Skipping null-IPAddress: {0}", nic);
                            continue;
                        }

                        if (NetUtilities.IsLoopback(nic))
                        {
                            Dbg.WarningTrace("Skipping loopback-IPAddress: {0}", nic);
                            continue;
                        }

                        if (!NetUtilities.IsUnicast(nic))
                        {
                            Dbg.WarningTrace("Skipping non-unicast-IPaddress: {0}", nic);
                            continue;
                        }

                        // ok, now I have an NIC, if it's not in the collection, add it.
                        if (!selectedAddresses.Any(X => 0 == NetUtilities.CompareIPAddress(X, nic)))
                        {
                            selectedAddresses.Add(nic);
                        }
                    }
                }

                return (selectedAddresses);
            }

            /// <summary>
            /// Adds one or more local IP addresses through which discovery frames might be exchanged. The list of local IP addresses is
            /// validated before it is added.
            /// </summary>
            /// <param name="nicAddresses">A non-empty string array of local IP addresses to use for device discovery.
            /// Must be valid IPv4 or IPv6 addresses and must be in the range of local IP addresses.</param>
            public bool AddDiscoveryNicIPAddress(params String[] nicAddresses)
            {
                // Unlike the IPAddress overload, this one throws on a null array. An empty array
                // returns false.
                if (null == nicAddresses)
                    throw new ArgumentNullException("nicAddresses");
                if (nicAddresses.Length == 0)
                    return false;

                // Strings that fail to parse, are loopback or are not unicast are removed here.
                // The call can therefore return false even though strings were given.
                List<IPAddress> selectedAddresses = RestrictIPAddressCollection(nicAddresses);

                return (AddDiscoveryNicIPAddress(selectedAddresses.ToArray()));
            }

            /// <summary>
            /// Adds one or more local IP addresses through which discovery frames might be exchanged. The list of local IP addresses is
            /// validated before it is added.
            /// </summary>
            /// <param name="nicAddresses">A non-empty IPAddress array of local IP addresses to use for device discovery.
            /// Must be valid IPv4 or IPv6 addresses and must be in the range of local IP addresses.</param>
            public bool AddDiscoveryNicIPAddress(params IPAddress[] nicAddresses)
            {
                if (null == nicAddresses)
                    return false;
                if (nicAddresses.Length == 0)
                    return false;

                List<IPAddress> selectedAddresses = RestrictIPAddressCollection(nicAddresses);

                bool result = false;
                lock (this)
                {
                    // when there was an existing element in the collection (i.e. count was not constant), return true
                    int oldCount = this.LocalIPAddresses.Count;

                    // _localIPAddress is used directly here. Reading LocalIPAddresses.Count just
                    // before guarantees the field is not null. The property takes the same monitor
                    // as this lock, and re-entering a held monitor is allowed, so count, add and
                    // recount happen as one step for everything else that locks on this object.
                    AddIPAddressesToDistinctList(this._localIPAddress, selectedAddresses.AsReadOnly());

                    int newCount = this.LocalIPAddresses.Count;

                    result = oldCount != newCount;
                }

                return result;
            }

            /// <summary>
            /// Drops the given NIC addresses from the list of local IP addresses through which discovery frames might be exchanged. Any NIC addresses in the
            /// given string array that are not currently known as local NIC addresses (or are not well-formed) are silently ignored.
            /// </summary>
            /// <param name="nicAddress">A required, non-empty string containing a valid local IP address.</param>
            /// <param name="nicAddresses">An optional, non-empty string array of local IP addresses to remove from use in device discovery.</param>
            public bool DropDiscoveryNicIPAddress(String nicAddress, params String[] nicAddresses)
            {
                // required nicAddress omitted for parameter checks, if there was a nicAddress, it has to exist.
                if (null == nicAddresses)
                    return (false);

                nicAddresses = new String[] { nicAddress }.Concat(nicAddresses).ToArray();

                if (nicAddresses.Length == 0)
                    return (false);

                // Malformed, loopback and non-unicast entries are removed before the drop, so they
                // are ignored without any error.
                List<IPAddress> selectedAddresses = RestrictIPAddressCollection(nicAddresses);

                // only if the IPAddress was valid, then remove it from the set of NICs used for discovery

                return (DropDiscoveryNicIPAddress(selectedAddresses.ToArray()));
            }
            #endregion PUBLIC METHODS
        }
    }

    #pragma warning restore 1591
}
