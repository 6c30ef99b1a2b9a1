/*
 * Merges raw discovery sightings into one observable list of devices and holds the singleton that
 * feeds it from packet sniffers. Each incoming DiscoveredDevice is checked against the stored
 * entries. DHCP replies fill in the address of an earlier request, related SSDP packets are merged
 * into one node, ONVIF faults are attached to their device, and matching announcements or requests
 * overwrite the stored entry; anything left unmatched is appended. Query methods read the list by
 * timestamp, NIC, or IP and MAC pair, and AddDeviceOnProperThread runs the merge under the
 * collection's own monitor. DeviceDiscovery classifies UDP traffic by port or payload signature,
 * turns packets into protocol-specific event arguments, and on Dispose tears down sniffers and
 * lists and clears the singleton so Instance can build a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;


namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class Discovery
    {
        public partial class DiscoveredDeviceCollection : ObservableCollection<DiscoveredDevice>
        {
            /// <summary>
            /// Either folds incoming into the first stored entry it matches and returns, or appends
            /// it when no entry matches. The protocol may be relabelled first, and most branches
            /// change the stored entry in place. Only the Add and Remove calls here change the
            /// collection itself.
            /// </summary>
            public void AddOrUpdateDevice(DiscoveredDevice incoming)
            {
                // Camera-style protocols start as candidates. The checks below can only clear this
                // flag, and it is read only to decide whether an ONVIF sighting gets relabelled.
                bool isCameraProtocol = DiscoveryProtocol.Mango == incoming.Protocol
                    || DiscoveryProtocol.Messoa == incoming.Protocol
                    || DiscoveryProtocol.Onvif == incoming.Protocol
                    || DiscoveryProtocol.Scanport == incoming.Protocol;

                // ONVIF only counts for video transmitters, and not for requests
                if (DiscoveryProtocol.Onvif == incoming.Protocol && !incoming.Category.Contains("NetworkVideoTransmitter"))
                {
                    // Example: an ONVIF Hello whose category lacks the NetworkVideoTransmitter
                    // text is cleared here and then relabelled as WS-Discovery below.
                    isCameraProtocol = false;
                }
                // Probe and Resolve are requests, so an ONVIF Probe is not treated as a camera
                // even if its category names a video transmitter.
                if (DiscoveryProtocol.Onvif == incoming.Protocol
                    && (DiscoveryMessage.Probe == incoming.Message || DiscoveryMessage.Resolve == incoming.Message))
                {
                    isCameraProtocol = false;
                }
                // After relabelling, every later comparison, including sameKind, sees the sighting
                // as WS-Discovery. For example, an ONVIF Probe arrives with Protocol Onvif and
                // leaves this block as WsDiscovery.
                if (!isCameraProtocol && DiscoveryProtocol.Onvif == incoming.Protocol)
                {
                    incoming.Protocol = DiscoveryProtocol.WsDiscovery;
                }

                // The first stored entry that absorbs the sighting ends the method with return.
                // Entries that don't match fall through or continue, and finishing the loop
                // appends incoming.
                foreach (DiscoveredDevice existing in this)
                {
                    // A DHCP reply supplies the address of a device seen asking for one
                    DeviceDiscovery.Dhcpv4Packet incomingDhcp = incoming.ParsedData as DeviceDiscovery.Dhcpv4Packet;
                    DeviceDiscovery.Dhcpv4Packet existingDhcp = existing.ParsedData as DeviceDiscovery.Dhcpv4Packet;
                    if (null != incomingDhcp && null != existingDhcp)
                    {
                        // The offered address goes only to a stored Request whose client hardware
                        // address equals the reply's, and only while that entry has no address or
                        // 0.0.0.0. No return follows, so the reply still goes through the
                        // remaining checks and may be stored as its own entry.
                        if (DeviceDiscovery.BootpCommand.Request == existingDhcp.BootpCommand
                            && DeviceDiscovery.BootpCommand.Reply == incomingDhcp.BootpCommand
                            && NetUtilities.CompareMacAddress(incomingDhcp.chaddr, existingDhcp.chaddr) == 0)
                        {
                            if (null == existing.IPAddress || NetUtilities.CompareIPAddress(existing.IPAddress, "0.0.0.0") == 0)
                            {
                                existing.IPAddress = incomingDhcp.yiaddr;
                                existing.Timestamp = incoming.Timestamp;
                            }
                        }
                    }

                    // SSDP sightings are matched by the relation between their parsed nodes rather
                    // than by address. A related pair is merged and the method returns before the
                    // IP and MAC filters further down are reached.
                    if (incoming.ParsedData is DeviceDiscovery.SsdpPacket && existing.ParsedData is DeviceDiscovery.SsdpPacket)
                    {
                        // Both sides are handled as SsdpNode. A plain SsdpPacket is wrapped in a
                        // new node that is not written back, so ParsedData changes only when the
                        // merged result is stored below.
                        DeviceDiscovery.SsdpNode incomingNode = EnsureSsdpNode(incoming);
                        DeviceDiscovery.SsdpNode existingNode = EnsureSsdpNode(existing);
                        if (existingNode.IsThatRelated((DeviceDiscovery.SsdpPacket)incomingNode))
                        {
                            // When the nodes already compare equal, nothing is rewritten and only
                            // traces are written. The timestamp refresh and MAC fix-up after this
                            // block still run.
                            if (!existingNode.Equals((object)incomingNode))
                            {
                                byte[] data = existing.Data;
                                // MergeToParent decides which node becomes the result. When it
                                // returns something other than the stored node, the incoming raw
                                // bytes are kept, so Data and ParsedData describe the same packet.
                                DeviceDiscovery.SsdpNode merged = DeviceDiscovery.SsdpNode.MergeToParent(incomingNode, existingNode);
                                if (!ReferenceEquals(merged, existingNode))
                                {
                                    data = incoming.Data;
                                }
                                existing.Data = data;
                                existing.ParsedData = merged;

                                // A multicast Host header makes the same packet type map to a
                                // different DiscoveryMessage. A multicast notify becomes Hello and
                                // a unicast one ProbeMatch; a multicast search becomes Probe and a
                                // unicast one Resolve.
                                bool isMulticast = NetUtilities.IsMulticast(merged.Headers["Host"]);
                                if (merged.IsNotifyPacket)
                                {
                                    existing.Message = isMulticast ? DiscoveryMessage.Hello : DiscoveryMessage.ProbeMatch;
                                    existing.SetProperty("TypeName", "Notify", new string[0]);
                                }
                                else if (merged.IsSearchPacket)
                                {
                                    existing.Message = isMulticast ? DiscoveryMessage.Probe : DiscoveryMessage.Resolve;
                                    existing.SetProperty("TypeName", "Search", new string[0]);
                                }
                                else if (merged.IsXmlPacket)
                                {
                                    existing.Message = DiscoveryMessage.ProbeMatch;
                                    existing.SetProperty("TypeName", "Xml", new string[0]);
                                }
                                else if (merged.IsReplyPacket)
                                {
                                    existing.Message = isMulticast ? DiscoveryMessage.ProbeMatch : DiscoveryMessage.ResolveMatch;
                                    existing.SetProperty("TypeName", "Reply", new string[0]);
                                }
                                else
                                {
                                    // A merged node of none of the four kinds is traced as an
                                    // error and labelled Unknown, but it is kept rather than
                                    // discarded.
                                    Dbg.ErrorTrace("Not 'Notify', 'M-Search', 'Xml' nor 'Reply'?");
                                    existing.Message = DiscoveryMessage.Unknown;
                                    existing.SetProperty("TypeName", "Unknown", new string[0]);
                                }

                                // Location is preferred, and XmlURL is used only when Location is
                                // absent. With neither header, the stored ConnectUrl property is
                                // left as it was.
                                if (merged.Headers.Keys.Contains("Location"))
                                {
                                    existing.SetProperty("ConnectUrl", merged.Headers["Location"], new string[0]);
                                }
                                else if (merged.Headers.Keys.Contains("XmlURL"))
                                {
                                    existing.SetProperty("ConnectUrl", merged.Headers["XmlURL"], new string[0]);
                                }

                                // Category is the last two ':' separated parts of NT
                                string category = merged.Headers["NT"];
                                // Worked examples: in urn:schemas-upnp-org:device:MediaServer:1
                                // the last colon sits before 1 and the previous one before
                                // MediaServer, giving MediaServer:1. uuid:abc has one colon, so
                                // previousColon is -1 and the result is abc. Text with no colon,
                                // or with its only colon at index 0, is kept whole.
                                if (!string.IsNullOrEmpty(category))
                                {
                                    int lastColon = category.LastIndexOf(':');
                                    int previousColon = lastColon;
                                    if (lastColon > 0)
                                    {
                                        // Searching from lastColon - 1 skips the colon already
                                        // found. The guard above keeps that start index from going
                                        // negative when lastColon is 0.
                                        previousColon = category.LastIndexOf(':', lastColon - 1);
                                    }
                                    if (previousColon > 0)
                                    {
                                        category = category.Substring(previousColon + 1);
                                    }
                                    else if (lastColon > 0)
                                    {
                                        category = category.Substring(lastColon + 1);
                                    }
                                    existing.Category = category;
                                }

                                // Status falls back from NTS to Man and then to a default of
                                // ssdp:alive, so a packet carrying neither header reports Up.
                                string status = merged["NTS"];
                                if (string.IsNullOrEmpty(status))
                                {
                                    status = merged["Man"];
                                }
                                if (string.IsNullOrEmpty(status))
                                {
                                    status = "ssdp:alive";
                                }
                                // Only the text after the first colon is kept. ssdp:byebye becomes
                                // byebye and then Down, and ssdp:alive becomes Up. A Man value
                                // such as ssdp:discover keeps whatever follows the colon unchanged
                                // as its status.
                                if (status.Contains(':'))
                                {
                                    status = status.Substring(status.IndexOf(':') + 1);
                                }
                                if (status.Contains("bye"))
                                {
                                    status = "Down";
                                    // A byebye turns only a Hello into Bye. An entry labelled
                                    // Probe, Resolve or ProbeMatch keeps its message while its
                                    // Status becomes Down.
                                    if (DiscoveryMessage.Hello == existing.Message)
                                    {
                                        existing.Message = DiscoveryMessage.Bye;
                                    }
                                }
                                else if (status.Contains("alive"))
                                {
                                    status = "Up";
                                }
                                existing.Status = status;
                            }
                            else
                            {
                                Dbg.DebugTrace("Top levels equal, though related: 1: {0}\n{1}", incoming, incomingNode);
                                Dbg.DebugTrace("Top levels equal, though related: 2: {0}\n{1}", existing, existingNode);
                            }

                            // This runs for every related SSDP match, whether merged or equal, so
                            // a repeated identical advertisement still refreshes the entry for
                            // GetChangesSince.
                            existing.Timestamp = incoming.Timestamp;
                            // A usable MAC replaces a known-bad stored one, never the reverse, so
                            // a later sighting without a usable MAC cannot erase a good one.
                            if (!NetUtilities.IsKnownBadMACAddress(incoming.MACAddress) && NetUtilities.IsKnownBadMACAddress(existing.MACAddress))
                            {
                                Dbg.DebugTrace("existingDD MAC corrected from incomingDD MAC");
                                Dbg.DebugTrace("existingDD: {0}", existing);
                                Dbg.DebugTrace("incomingDD: {0}", incoming);
                                existing.MACAddress = incoming.MACAddress;
                            }
                            Dbg.DebugTrace("found and updated the old matching SSDP entry: {0}\n{1}", existing, existingNode);
                            return;
                        }
                    }

                    // For non-SSDP sightings, an entry stays a candidate only when address family,
                    // remote IP and receiving NIC IP all agree. The family test keeps an IPv4
                    // sighting and an IPv6 sighting from being treated as one device.
                    if ((null != incoming.IPAddress && null != existing.IPAddress && incoming.IPAddress.AddressFamily != existing.IPAddress.AddressFamily)
                        || NetUtilities.CompareIPAddress(incoming.IPAddress, existing.IPAddress) != 0
                        || NetUtilities.CompareIPAddress(incoming.NicIPAddress, existing.NicIPAddress) != 0)
                    {
                        continue;
                    }
                    // MACs veto a match only when both are usable. If either side is known-bad,
                    // the entry stays a candidate and identity is left to the UUID and request
                    // checks below.
                    if (!NetUtilities.IsKnownBadMACAddress(incoming.MACAddress)
                        && !NetUtilities.IsKnownBadMACAddress(existing.MACAddress)
                        && NetUtilities.CompareMacAddress(incoming.MACAddress, existing.MACAddress) != 0)
                    {
                        continue;
                    }

                    // ASCII decoding is enough here because the text is only searched for plain
                    // ASCII markers.
                    string incomingText = Encoding.ASCII.GetString(incoming.Data);
                    string existingText = Encoding.ASCII.GetString(existing.Data);

                    // An ONVIF fault is attached to the device it came from
                    bool incomingIsOnvifFault = DiscoveryMessage.Fault == incoming.Message && incomingText.Contains("/www.onvif.org/");
                    // Only a stored ONVIF entry can absorb the fault. The fault is rebuilt as a
                    // small XML element holding its code, reason and message, and that element is
                    // appended to the entry's EndpointDiscoveryMetadata extensions.
                    if (incomingIsOnvifFault && DiscoveryProtocol.Onvif == existing.Protocol)
                    {
                        string faultText;
                        // When the bytes cannot be read as a SOAP fault, the sighting is traced
                        // and falls through to the ordinary matching below. There the Fault test
                        // keeps it from merging with a non-fault entry.
                        FaultException fault = WsDiscoveryTranslator.ToSoapFaultException(incoming.Data, out faultText);
                        if (null != fault)
                        {
                            string faultXml = "<i:TORLEVO xmlns:i=\"http://schemas.vendor.example/camera/schema\" xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" mc:Ignorable=\"i\"><i:Fault>";
                            faultXml += string.Format("<i:Code>{0}</i:Code>", fault.Code);
                            faultXml += string.Format("<i:Reason>{0}</i:Reason>", fault.Reason);
                            faultXml += string.Format("<i:Message>{0}</i:Message>", fault.Message);
                            faultXml += "</i:Fault></i:TORLEVO>";
                            // If parsing or attaching throws, the exception is reported and
                            // swallowed unless it contains a thread abort, which is rethrown.
                            try
                            {
                                XElement faultElement = XElement.Parse(faultXml);
                                (existing.ParsedData as EndpointDiscoveryMetadata).Extensions.Add(faultElement);
                            }
                            catch (Exception x)
                            {
                                Dbg.ReportException(x, "building XML for: {0}", faultXml);
                                if (Dbg.ContainsThreadAbortException(x)) { throw; }
                            }
                            // Returning after a parsed fault means the fault is never stored as
                            // its own entry, even when attaching it failed.
                            return;
                        }
                        Dbg.WarningTrace("Fault we can't parse as a SOAP Fault from {0}", incoming);
                        Dbg.DebugTrace("{0}", XmlUtilities.IndentLines(4, XmlUtilities.PrettyXml(4, incomingText)));
                    }

                    // A proper ONVIF answer replaces a stored fault, which is then attached to it
                    bool existingIsOnvifFault = DiscoveryMessage.Fault == existing.Message && existingText.Contains("/www.onvif.org/");
                    // The stored fault is removed, the ONVIF answer is appended, and the fault is
                    // fed back in so the fault branch above can attach it to the ONVIF entry that
                    // now holds the answer. Returning at once matters because the collection was
                    // changed while it was being enumerated.
                    if (existingIsOnvifFault && DiscoveryProtocol.Onvif == incoming.Protocol)
                    {
                        Remove(existing);
                        Add(incoming);
                        AddOrUpdateDevice(existing);
                        return;
                    }

                    // sameKind starts as an exact protocol match. It is then widened for one
                    // ONVIF/WS-Discovery pairing and narrowed by three message-class tests.
                    bool sameKind = incoming.Protocol == existing.Protocol;
                    // a WS-Discovery Bye also ends an ONVIF device
                    if (!sameKind && DiscoveryProtocol.Onvif == incoming.Protocol && DiscoveryProtocol.WsDiscovery == existing.Protocol && DiscoveryMessage.Bye == existing.Message)
                    {
                        // Either direction of the pairing counts: here a stored WS-Discovery Bye
                        // with an incoming ONVIF sighting, and below an incoming WS-Discovery Bye
                        // with a stored ONVIF entry.
                        sameKind = true;
                    }
                    if (!sameKind && DiscoveryProtocol.Onvif == existing.Protocol && DiscoveryProtocol.WsDiscovery == incoming.Protocol && DiscoveryMessage.Bye == incoming.Message)
                    {
                        sameKind = true;
                    }
                    bool incomingIsFault = DiscoveryMessage.Fault == incoming.Message;
                    bool existingIsFault = DiscoveryMessage.Fault == existing.Message;
                    // Faults match only faults, whatever the protocols.
                    if (incomingIsFault != existingIsFault)
                    {
                        sameKind = false;
                    }
                    // Announcements (Hello, Bye, ProbeMatch, ResolveMatch) and requests (Probe,
                    // Resolve) are kept apart, so a Probe at the same address never overwrites a
                    // ProbeMatch. A message in neither set, such as Unknown or Fault, matches only
                    // another message outside both sets.
                    bool incomingIsAnnouncement = DiscoveryMessage.Bye == incoming.Message || DiscoveryMessage.Hello == incoming.Message || DiscoveryMessage.ProbeMatch == incoming.Message || DiscoveryMessage.ResolveMatch == incoming.Message;
                    bool existingIsAnnouncement = DiscoveryMessage.Bye == existing.Message || DiscoveryMessage.Hello == existing.Message || DiscoveryMessage.ProbeMatch == existing.Message || DiscoveryMessage.ResolveMatch == existing.Message;
                    if (sameKind && incomingIsAnnouncement != existingIsAnnouncement)
                    {
                        sameKind = false;
                    }
                    bool incomingIsRequest = DiscoveryMessage.Probe == incoming.Message || DiscoveryMessage.Resolve == incoming.Message;
                    bool existingIsRequest = DiscoveryMessage.Probe == existing.Message || DiscoveryMessage.Resolve == existing.Message;
                    if (sameKind && incomingIsRequest != existingIsRequest)
                    {
                        sameKind = false;
                    }

                    bool sameDevice = false;
                    if (sameKind)
                    {
                        // When both sides carry a UUID, it decides identity and is compared
                        // case-insensitively. Otherwise the incoming MAC must be usable and equal
                        // to the stored one, so two UUID-less sightings without good MACs stay
                        // separate unless the request test below joins them.
                        if (!string.IsNullOrEmpty(existing.UrnUuid) && !string.IsNullOrEmpty(incoming.UrnUuid))
                        {
                            sameDevice = existing.UrnUuid.Equals(incoming.UrnUuid, StringComparison.OrdinalIgnoreCase);
                        }
                        else
                        {
                            sameDevice = !NetUtilities.IsKnownBadMACAddress(incoming.MACAddress) && NetUtilities.CompareMacAddress(incoming.MACAddress, existing.MACAddress) == 0;
                        }
                    }

                    // Identical WS-Discovery requests are the same entry
                    if (DiscoveryProtocol.WsDiscovery == existing.Protocol && DiscoveryProtocol.WsDiscovery == incoming.Protocol)
                    {
                        // Two WS-Discovery requests count as the same entry when their metadata
                        // agree: the address compared case-insensitively as text, plus their
                        // contract type names and scopes.
                        EndpointDiscoveryMetadata existingMeta = existing.ParsedData as EndpointDiscoveryMetadata;
                        EndpointDiscoveryMetadata incomingMeta = incoming.ParsedData as EndpointDiscoveryMetadata;
                        if (null != existingMeta && null != incomingMeta)
                        {
                            if (DiscoveryMessage.Probe == existing.Message || DiscoveryMessage.Resolve == existing.Message && existing.Message == incoming.Message)
                            {
                                bool sameRequest = true;
                                // An address missing on either side does not count as a mismatch.
                                if (sameRequest && null != existingMeta.Address && null != incomingMeta.Address
                                    && string.Compare(existingMeta.Address.ToString(), incomingMeta.Address.ToString(), StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    sameRequest = false;
                                }
                                if (sameRequest && null != existingMeta.ContractTypeNames && null != incomingMeta.ContractTypeNames
                                    && existingMeta.ContractTypeNames.Count == incomingMeta.ContractTypeNames.Count)
                                {
                                    // With equal counts, every stored type name must be found
                                    // among the incoming ones. The scopes below are checked the
                                    // same way.
                                    foreach (XmlQualifiedName typeName in existingMeta.ContractTypeNames)
                                    {
                                        if (!incomingMeta.ContractTypeNames.Contains(typeName))
                                        {
                                            sameRequest = false;
                                            break;
                                        }
                                    }
                                }
                                if (sameRequest && null != existingMeta.Scopes && null != incomingMeta.Scopes
                                    && existingMeta.Scopes.Count == incomingMeta.Scopes.Count)
                                {
                                    foreach (Uri scope in existingMeta.Scopes)
                                    {
                                        if (!incomingMeta.Scopes.Contains(scope))
                                        {
                                            sameRequest = false;
                                            break;
                                        }
                                    }
                                }
                                if (sameRequest)
                                {
                                    sameDevice = true;
                                }
                            }
                        }
                    }
                    // The request test can set sameDevice without consulting sameKind, so this
                    // clears it again for pairs already ruled out, such as a Probe against a
                    // ProbeMatch.
                    if (!sameKind)
                    {
                        sameDevice = false;
                    }

                    if (sameDevice && sameKind)
                    {
                        // The stored entry takes over the newer payload, message, category, status
                        // and timestamp, while keeping its position and identity in the list.
                        existing.Data = incoming.Data;
                        existing.ParsedData = incoming.ParsedData;
                        existing.Message = incoming.Message;
                        existing.Category = incoming.Category;
                        existing.Status = incoming.Status;
                        existing.Timestamp = incoming.Timestamp;
                        // A Bye leaves Protocol as stored, so an ONVIF camera that says goodbye
                        // over WS-Discovery is still listed as ONVIF.
                        if (DiscoveryMessage.Bye != incoming.Message)
                        {
                            existing.Protocol = incoming.Protocol;
                        }

                        // Protocol is then re-derived from the payload text. An answering
                        // WS-Discovery entry whose text names both the ONVIF namespace and a video
                        // transmitter is promoted to Onvif. An ONVIF entry holding a Bye or a
                        // request that names neither is demoted to WsDiscovery.
                        string dataText = Encoding.UTF8.GetString(Utilities.Slice(existing.Data, 0, existing.Data.Length));
                        if (DiscoveryProtocol.WsDiscovery == existing.Protocol
                            && DiscoveryMessage.Bye != existing.Message && DiscoveryMessage.Probe != existing.Message && DiscoveryMessage.Resolve != existing.Message
                            && dataText.Contains("/www.onvif.org/") && dataText.Contains("NetworkVideoTransmitter"))
                        {
                            existing.Protocol = DiscoveryProtocol.Onvif;
                        }
                        if (DiscoveryProtocol.Onvif == existing.Protocol
                            && (DiscoveryMessage.Bye == existing.Message || DiscoveryMessage.Probe == existing.Message || DiscoveryMessage.Resolve == existing.Message)
                            && !dataText.Contains("/www.onvif.org/") && !dataText.Contains("NetworkVideoTransmitter"))
                        {
                            existing.Protocol = DiscoveryProtocol.WsDiscovery;
                        }

                        // Address fields only gain information here. IP is replaced only by a
                        // non-null value, MAC only when the stored one is known-bad and the new
                        // one is not, and NIC IP only when the sighting is visible to that NIC.
                        if (null != incoming.IPAddress)
                        {
                            existing.IPAddress = incoming.IPAddress;
                        }
                        if (!NetUtilities.IsKnownBadMACAddress(incoming.MACAddress) && NetUtilities.IsKnownBadMACAddress(existing.MACAddress))
                        {
                            existing.MACAddress = incoming.MACAddress;
                        }
                        if (null != incoming.NicIPAddress && incoming.IsVisibleToNic)
                        {
                            existing.NicIPAddress = incoming.NicIPAddress;
                        }
                        return;
                    }
                }
                // No stored entry absorbed the sighting, so it becomes a new element at the end
                // and the collection raises its Add notification.
                Add(incoming);
            }

            /// <summary>
            /// Runs UpdateMacFromDevice and the merge as one step under the collection's monitor.
            /// This is the same lock that IsDeviceInIPConflict and FindDevice take while
            /// enumerating.
            /// </summary>
            public void AddDeviceOnProperThread(DiscoveredDevice device)
            {
                lock (this)
                {
                    UpdateMacFromDevice(device);
                    AddOrUpdateDevice(device);
                }
            }

            /// <summary>
            /// The cutoff is inclusive, and a null viaNIC accepts entries from every NIC. The
            /// result is a new array, so later adds to or removals from the collection do not
            /// change its length or contents.
            /// </summary>
            public DiscoveredDevice[] GetChangesSince(DateTime when, IPAddress viaNIC = null)
            {
                List<DiscoveredDevice> changes = new List<DiscoveredDevice>();
                foreach (DiscoveredDevice device in this)
                {
                    if (device.Timestamp >= when
                        && (null == viaNIC || NetUtilities.CompareIPAddress(device.NicIPAddress, viaNIC) == 0))
                    {
                        changes.Add(device);
                    }
                }
                return changes.ToArray();
            }

            public DiscoveredDevice[] GetChangesSince(DateTime when)
            {
                return GetChangesSince(when, null);
            }

            /// <summary>
            /// DateTime.MinValue lets every entry pass the time filter, leaving only the NIC
            /// filter, so a null viaNIC returns everything.
            /// </summary>
            public DiscoveredDevice[] GetByNic(IPAddress viaNIC)
            {
                return GetChangesSince(DateTime.MinValue, viaNIC);
            }

            /// <summary>
            /// A device without an IP counts as being in conflict. Otherwise the check goes by the
            /// device's own IP and MAC.
            /// </summary>
            public bool IsDeviceInIPConflict(DiscoveredDevice rdd)
            {
                if (null == rdd)
                {
                    throw new ArgumentNullException("rdd");
                }
                if (null == rdd.IPAddress)
                {
                    return true;
                }
                return IsDeviceInIPConflict(rdd.IPAddress, rdd.MACAddress);
            }

            public bool IsDeviceInIPConflict(IPAddress ip, PhysicalAddress mac)
            {
                if (null == ip)
                {
                    return true;
                }
                if (NetUtilities.IsEmptyMACAddress(mac))
                {
                    return false;
                }
                List<DiscoveredDevice> conflicts = new List<DiscoveredDevice>();
                lock (this)
                {
                    foreach (DiscoveredDevice device in this)
                    {
                        if (NetUtilities.CompareIPAddress(ip, device.IPAddress) == 0 && NetUtilities.CompareMacAddress(mac, device.MACAddress) != 0)
                        {
                            conflicts.Add(device);
                        }
                    }
                }
                return conflicts.Count > 0;
            }

            /// <summary>
            /// All four keys must match. The first such entry in list order is returned, or null
            /// when none matches.
            /// </summary>
            public DiscoveredDevice FindDevice(DiscoveryProtocol protocol, IPAddress remoteAddress, PhysicalAddress macAddress, IPAddress localAddress)
            {
                lock (this)
                {
                    foreach (DiscoveredDevice device in this)
                    {
                        if (device.Protocol == protocol
                            && NetUtilities.CompareIPAddress(device.IPAddress, remoteAddress) == 0
                            && NetUtilities.CompareMacAddress(device.MACAddress, macAddress) == 0
                            && NetUtilities.CompareIPAddress(device.NicIPAddress, localAddress) == 0)
                        {
                            return device;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Gives an SsdpNode view of an SSDP sighting. A stored node is returned as is, and a
            /// plain packet gets a new wrapper that the device itself does not hold.
            /// </summary>
            private DeviceDiscovery.SsdpNode EnsureSsdpNode(DiscoveredDevice device)
            {
                DeviceDiscovery.SsdpNode node = null;
                if (device.ParsedData is DeviceDiscovery.SsdpPacket)
                {
                    node = device.ParsedData as DeviceDiscovery.SsdpNode;
                    if (null == node)
                    {
                        node = new DeviceDiscovery.SsdpNode(device.ParsedData as DeviceDiscovery.SsdpPacket);
                    }
                    return node;
                }
                device.ParsedData = node;
                if (string.IsNullOrEmpty(device.UrnUuid))
                {
                    device.UrnUuid = DeviceDiscovery.SsdpNode.GetUuid(node);
                }
                return node;
            }
        }

        /// <summary>
        /// Carries the single DiscoveredDevice a discovery event is about. The public setter lets a
        /// handler replace it.
        /// </summary>
        public class DeviceDiscoveryEventArgs : EventArgs
        {
            public DeviceDiscoveryEventArgs(DiscoveredDevice dd)
            {
                DiscoveredDevice = dd;
            }

            public DiscoveredDevice DiscoveredDevice { get; set; }
        }

        public partial class DeviceDiscovery : IDisposable
        {
            /// <summary>
            /// Both sniffers start as null in the constructor. Dispose stops and disposes whichever
            /// ones are set and then nulls them.
            /// </summary>
            private UdpSniffer _udpSniffer;
            internal NdpSniffer _ndpSniffer;

            private int _defaultTTL;

            /// <summary>
            /// Every sighting is merged into this list. It is created once per instance and is
            /// cleared and dropped by the managed Dispose.
            /// </summary>
            private DiscoveredDeviceCollection _devices;
            private List<IPAddress> _localIPAddress;
            /// <summary>
            /// This field is static and so shared by all instances, yet any instance's managed
            /// Dispose clears and nulls it.
            /// </summary>
            private static List<IPAddress> _allLocalNicIpAddresses;

            private Dictionary<String, bool> _activeDevices;

            #region MoreDataMembers

            /// <summary>
            /// Set lazily by Instance and reset to null by the managed Dispose of that same object.
            /// _syncInstance guards both operations and is itself never cleared.
            /// </summary>
            private static DeviceDiscovery _instance;
            private static object _syncInstance = new object();

            private Task _pacedProbeJob;
            private bool _abortPacedProbeJob;
            private Task _pacedResolveJob;
            /// <summary>
            /// Both lists are created with the object and, like the other collections, are cleared
            /// and nulled by the managed Dispose.
            /// </summary>
            private List<ResolveAsyncResult> _pendingResolveResults = new List<ResolveAsyncResult>();
            private List<ResolveAsyncResult> _completedResolveResults = new List<ResolveAsyncResult>();

            private bool _probeTokenValid;
            private CancellationToken _probeToken;

            #endregion
            #region singleton_and_ctors

            /// <summary>
            /// DeviceDiscovery is a singleton.
            /// </summary>
            public static DeviceDiscovery Instance
            {
                get
                {
                    // Creation happens under _syncInstance, so concurrent first callers share one
                    // object. After the current instance is disposed, the next call builds a new
                    // one.
                    lock (_syncInstance)
                    {
                        if (_instance == null)
                        {
                            _instance = new DeviceDiscovery();
                        }
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// The constructor is private, so Instance is the only way to get an object. It starts
            /// with an empty device list and no sniffers.
            /// </summary>
            private DeviceDiscovery()
            {
                _devices = new DiscoveredDeviceCollection();

                _udpSniffer = null;
                _ndpSniffer = null;
            }

            /// <summary>
            /// The finalizer path passes false, which only marks the object disposed. Exceptions
            /// are reported and swallowed unless they contain a thread abort, which is rethrown.
            /// </summary>
            ~DeviceDiscovery()
            {
                try
                {
                    Dispose(false);
                }
                catch (Exception x)
                {
                    Dbg.ReportException(x, "Ignored in {0} finalizer", GetType().FullName);
                    if (Dbg.ContainsThreadAbortException(x)) { throw; }
                }
            }

            #endregion	// END: // singleton_and_ctors
            #region IDisposableImplementation
            /// <summary>
            /// The managed path has already released everything, so finalization is suppressed.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }

            internal virtual void Dispose(bool safeToDisposeManaged)
            {
                // IsDisposed is set before any teardown, so a second call, or a call re-entered
                // during StopDiscovery, returns at once.
                if (IsDisposed)
                {
                    return;		// nothing more can be done
                }
                IsDisposed = true;

                if (safeToDisposeManaged)
                {
                    // Handlers are dropped first, so no subscriber is called while discovery stops
                    // and the sniffers shut down.
                    RawDiscoveryEvent = null;
                    DeviceDiscoveryEvent = null;

                    try
                    {
                        // A failure to stop is reported and swallowed, unless it contains a thread
                        // abort, so the remaining teardown still runs.
                        StopDiscovery(true);	// aggressive abort on app exit...
                    }
                    catch (Exception x)
                    {
                        Dbg.ReportException(x, "Ignored in {0} Dispose({1}).Stop()", GetType().FullName, safeToDisposeManaged);
                        if (Dbg.ContainsThreadAbortException(x)) { throw; }
                    }

                    // Each sniffer is stopped before it is disposed, and then the field is nulled.
                    if (null != _udpSniffer) { _udpSniffer.Stop(); _udpSniffer.Dispose(safeToDisposeManaged); _udpSniffer = null; }
                    if (null != _ndpSniffer) { _ndpSniffer.Stop(); _ndpSniffer.Dispose(safeToDisposeManaged); _ndpSniffer = null; }
                    if (null != _devices) { _devices.Clear(); _devices = null; }


                    if (null != _localIPAddress) { _localIPAddress.Clear(); _localIPAddress = null; }
                    if (null != _allLocalNicIpAddresses) { _allLocalNicIpAddresses.Clear(); _allLocalNicIpAddresses = null; }
                    if (null != _activeDevices) { _activeDevices.Clear(); _activeDevices = null; }

                    if (null != _pendingResolveResults) { _pendingResolveResults.Clear(); _pendingResolveResults = null; }
                    if (null != _completedResolveResults) { _completedResolveResults.Clear(); _completedResolveResults = null; }

                    // SINGLETON DISPOSAL HERE: the lock object stays, so Instance can make a new one.
                    if (null != _syncInstance && this == _instance)
                    {
                        try
                        {
                            lock (_syncInstance)
                            {
                                // Clearing the field lets Instance create a fresh object on its
                                // next call. Disposing an instance that is no longer current
                                // leaves the singleton untouched.
                                _instance = null;
                            }
                        }
                        catch (Exception x)
                        {
                            Dbg.ReportException(x, "Ignored in {0} Dispose({1})", GetType().FullName, safeToDisposeManaged);
                            if (Dbg.ContainsThreadAbortException(x)) { throw; }
                        }
                    }
                }
            }

            /// <summary>
            /// Only Dispose(bool) sets this, through the private setter, and it never returns to
            /// false.
            /// </summary>
            public bool IsDisposed { get; private set; }
            #endregion	// END: IDisposableImplementation

            #region LegacyDiscoveryStyle_HandleEvents

            private bool DealWithOnvif(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC) // port 3702
            {
                if (null == anEvent)
                {
                    return false;
                }

                OnvifDiscoveryEventArgs ctorEvent = new OnvifDiscoveryEventArgs(anEvent.Payload, anEvent.SenderIPEndPoint, new IPEndPoint(anEvent.LocalNicIPAddress, anEvent.TargetIPEndPoint.Port));
                // The sniffer's MAC is written in human format only when the new arguments hold no
                // MAC yet, so a value already set by the constructor is kept.
                if (null != remoteMAC && String.IsNullOrEmpty(ctorEvent.RemoteMacAddress))
                {
                    ctorEvent.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(remoteMAC);
                }
                ReflectOnvifDiscovery(sender, ctorEvent);
                return true;
            }

            /// <summary>
            /// Builds Scanport arguments the same way as the ONVIF path and passes them to
            /// ReflectScanportDiscovery. A null event returns false without raising anything.
            /// </summary>
            private bool DealWithScanport(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC) // port 8992
            {
                if (null == anEvent)
                {
                    return false;
                }

                // clone args and raise appropriate discovery handlers
                ScanportDiscoveryEventArgs ctorEvent = new ScanportDiscoveryEventArgs(anEvent.Payload, anEvent.SenderIPEndPoint, new IPEndPoint(anEvent.LocalNicIPAddress, anEvent.TargetIPEndPoint.Port));
                if (null != remoteMAC && string.IsNullOrEmpty(ctorEvent.RemoteMacAddress))
                {
                    ctorEvent.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(remoteMAC);
                }
                ReflectScanportDiscovery(sender, ctorEvent);
                return true;
            }

            /// <summary>
            /// Builds Messoa arguments from the payload and endpoints and passes them to
            /// ReflectMessoaDiscovery. Returns false only for a null event.
            /// </summary>
            private bool DealWithMessoa(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC) // port 8848
            {
                if (null == anEvent)
                {
                    return false;
                }

                MessoaDiscoveryEventArgs ctorEvent = new MessoaDiscoveryEventArgs(anEvent.Payload, anEvent.SenderIPEndPoint, new IPEndPoint(anEvent.LocalNicIPAddress, anEvent.TargetIPEndPoint.Port));
                if (null != remoteMAC && string.IsNullOrEmpty(ctorEvent.RemoteMacAddress))
                {
                    ctorEvent.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(remoteMAC);
                }
                ReflectMessoaDiscovery(sender, ctorEvent);
                return true;
            }

            /// <summary>
            /// Mango traffic uses the generic RawDiscoveryEventArgs and is sent to
            /// ReflectDebugDiscovery rather than to a protocol-specific reflector.
            /// </summary>
            private bool DealWithMango(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC) // port 12345
            {
                if (null == anEvent)
                {
                    return false;
                }

                RawDiscoveryEventArgs ctorEvent = new RawDiscoveryEventArgs(anEvent.Payload, anEvent.SenderIPEndPoint, new IPEndPoint(anEvent.LocalNicIPAddress, anEvent.TargetIPEndPoint.Port));
                if (null != remoteMAC && string.IsNullOrEmpty(ctorEvent.RemoteMacAddress))
                {
                    ctorEvent.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(remoteMAC);
                }
                ReflectDebugDiscovery(sender, ctorEvent);
                return true;
            }


            /// <summary>
            /// Builds SSDP arguments and passes them to ReflectSsdpDiscovery. The local endpoint
            /// takes the target port, which is normally 1900.
            /// </summary>
            private bool DealWithSsdp(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC) // port 1900
            {
                if (null == anEvent)
                {
                    return false;
                }

                SsdpDiscoveryEventArgs ctorEvent = new SsdpDiscoveryEventArgs(anEvent.Payload, anEvent.SenderIPEndPoint, new IPEndPoint(anEvent.LocalNicIPAddress, anEvent.TargetIPEndPoint.Port));
                if (null != remoteMAC && string.IsNullOrEmpty(ctorEvent.RemoteMacAddress))
                {
                    ctorEvent.RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(remoteMAC);
                }
                ReflectSsdpDiscovery(sender, ctorEvent);
                return true;
            }

            private bool DealWithDhcp(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC) // port 67
            {
                if (null == anEvent)
                {
                    return false;
                }
                return true;
            }

            private bool DealWithDns(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC)  // port 5353
            {
                if (null == anEvent)
                {
                    return false;
                }
                return true;
            }

            private bool DealWithSlp(object sender, UdpSnifferEventArgs anEvent, PhysicalAddress remoteMAC)  // port 427
            {
                if (null == anEvent)
                {
                    return false;
                }
                return true;
            }

            #endregion	// END: #region LegacyDiscoveryStyle_HandleEvents

            #region BurdenDiscoveryStyle_HandleEvents

            private bool IsEventWsDiscovery(UdpSnifferEventArgs anEvent)
            {
                if (null == anEvent)
                {
                    return false;
                }

                // Port 3702 on either end is enough. Otherwise the first six payload bytes are
                // compared with the ASCII bytes of an XML declaration's start, so this test
                // accepts more than the ONVIF test that builds on it.
                if (3702 == anEvent.SenderIPEndPoint.Port || 3702 == anEvent.TargetIPEndPoint.Port)
                {
                    return true;
                }

                // Some devices use other UDP ports; accept any payload that starts with "<?xml ".
                byte[] xmlLeadBytes = System.Text.Encoding.ASCII.GetBytes("<?xml ");
                if (NetUtilities.CompareByteArray(anEvent.Payload.Take(6).ToArray(), xmlLeadBytes) != 0)
                {
                    return false;
                }

                return true;
            }

            private bool IsEventOnvif(UdpSnifferEventArgs anEvent)
            {
                if (null == anEvent)
                {
                    return false;
                }

                // ONVIF is checked as a refinement of WS-Discovery: the packet must pass
                // IsEventWsDiscovery first.
                if (false == IsEventWsDiscovery(anEvent))
                {
                    return false;
                }

                // The whole payload is decoded as UTF-8, so the ONVIF host marker may appear
                // anywhere in the message, not only in its first bytes.
                UTF8Encoding utf8_0xef_bb_bf = new UTF8Encoding();
                if (utf8_0xef_bb_bf.GetString(anEvent.Payload).Contains("www.onvif.org"))
                {
                    return true;
                }

                return false;
            }

            private bool IsEventScanport(UdpSnifferEventArgs anEvent)
            {
                if (null == anEvent)
                {
                    return false;
                }

                // Port 8992 on either end decides at once. The size-and-signature test applies
                // only to other ports.
                if (8992 == anEvent.SenderIPEndPoint.Port || 8992 == anEvent.TargetIPEndPoint.Port)
                {
                    return true;
                }

                // On other ports, scanport packets are identified by an 88 byte payload starting with 0x55 0xAA.
                if (anEvent.Payload.Length != 88)
                {
                    return false;
                }
                // Indexing bytes 0 and 1 cannot overrun because the length was just checked to be
                // exactly 88.
                if ((byte)anEvent.Payload[0x0] != 0x55 || (byte)anEvent.Payload[0x1] != 0xAA)
                {
                    return false;
                }
                return true;
            }	// END: private bool IsEventScanport(UdpSnifferEventArgs anEvent)

            private bool IsEventMessoa(UdpSnifferEventArgs anEvent)
            {
                if (null == anEvent)
                {
                    return false;
                }

                // Port 8848 on either end decides at once. Otherwise the first 16 payload bytes
                // must equal the ASCII bytes of a fixed 16-character prefix.
                if (8848 == anEvent.SenderIPEndPoint.Port || 8848 == anEvent.TargetIPEndPoint.Port)
                {
                    return true;
                }

                // On other ports, the payload starts with "$MessoaIPCamera,".
                byte[] src = System.Text.Encoding.ASCII.GetBytes("$MessoaIPCamera,");
                if (NetUtilities.CompareByteArray(anEvent.Payload.Take(16).ToArray(), src) == 0)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// check for Mango debug packets.
            /// </summary>
            /// <param name="anEvent"></param>
            /// <returns></returns>
            private bool IsEventMango(UdpSnifferEventArgs anEvent)
            {
                if (null == anEvent)
                {
                    return false;
                }

                // Unlike the other tests, this one requires a multicast target before it checks
                // ports, so unicast traffic on port 12345 is rejected.
                if (false == NetUtilities.IsMulticast(anEvent.TargetIPEndPoint.Address))
                {
                    return false;
                }
                if (12345 == anEvent.SenderIPEndPoint.Port || 12345 == anEvent.TargetIPEndPoint.Port)
                {
                    return true;
                }

                return false;
            }

            #endregion	// END: #region BurdenDiscoveryStyle_HandleEvents
        }
    }
}
