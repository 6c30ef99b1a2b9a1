/*
 * Holds one device found by network discovery and keeps a collection of such devices whose missing
 * MAC addresses can be repaired later. DiscoveredDevice stores every value through
 * BaseNotifyObject's GetProperty/SetProperty under a string key, with a default returned when no
 * value is stored. The constructor may replace a known-bad MAC with one read from the UrnUuid.
 * Compare orders devices by protocol, then UrnUuid, MAC, IP and NIC IP. DiscoveredDeviceCollection
 * fixes entries with known-bad MACs, either from another discovered device (UpdateMacFromDevice)
 * or from an IP/MAC pair (UpdateMac).
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.ServiceModel.Discovery;

namespace TORLEVO.Enterprise.OnvifClient {
    
    public partial class Discovery {

        /// <summary>
        /// IComparable is implemented through Compare, so lists of devices can be sorted by
        /// protocol and then by identity fields.
        /// </summary>
        public class DiscoveredDevice : BaseNotifyObject, IComparable {

            #region -- ctor ----

            /// <summary>
            /// The basic DiscoveredDevice constructor.
            /// </summary>
            /// <param name="d">the data blob that can be used to recreate the discovery message</param>
            /// <param name="o">the parsed discovery message object, if parsed</param>
            /// <param name="p">the protocol of the discovery message, if known</param>
            /// <param name="m">the action, if any, included in the discovery message</param>
            /// <param name="ip">the IP Address of the discovered device</param>
            /// <param name="mac">the MAC Address of the discovered device</param>
            /// <param name="nic">the IP Address of the network interface that was used to discover the device</param> 
            /// <param name="uuid">the UrnUuid of the discovered device, enhanced, if possible, with the MAC</param> 
            public DiscoveredDevice ( byte[] d, object o, DiscoveryProtocol p, DiscoveryMessage m, IPAddress ip, PhysicalAddress mac, IPAddress nic, string uuid )
                : base() {
                // MACAddress is assigned before UrnUuid, so the MACAddress setter's UUID
                // cross-check sees whatever UrnUuid held before this constructor set it.
                Data = d;
                ParsedData = o;
                Protocol = p;
                Message = m;
                IPAddress = ip;
                MACAddress = mac;
                NicIPAddress = nic;
                // The UrnUuid setter normalises case, so the stored value can differ from the uuid
                // argument.
                UrnUuid = uuid;
                // Category, Status and ConnectUrl start as empty strings rather than null.
                Category = string.Empty;
                Status = string.Empty;
                ConnectUrl = string.Empty;
                // Local time of construction. The copy constructor overwrites it with the source's
                // timestamp.
                Timestamp = DateTime.Now;

                // Only when the supplied MAC is known to be bad and a uuid exists is the MAC taken
                // from the uuid instead.
                if ( NetUtilities.IsKnownBadMACAddress( mac ) && !string.IsNullOrEmpty( uuid ) ) {
                    // The match works on a lowercased copy of the part after the last colon, cut
                    // to at most 23 characters. For example,
                    // "urn:uuid:0a1b2c3d-1111-2222-3333-444455556666" becomes
                    // "0a1b2c3d-1111-2222-3333", the first four dash groups. The stored UrnUuid is
                    // not changed by this.
                    string urnUuid = uuid.ToLowerInvariant();
                    int lastColon = urnUuid.LastIndexOf( ':' );
                    if ( lastColon >= 0 ) {
                        urnUuid = urnUuid.Substring( lastColon + 1 );
                    }
                    urnUuid = urnUuid.Substring( 0, Math.Min( 23, urnUuid.Length ) );

                    if ( urnUuid.StartsWith( "adci" ) ) {
                        // The MAC is parsed from the full, untrimmed uuid, not from the shortened
                        // copy.
                        MACAddress = NetUtilities.PhysicalAddressFromMACAddress( uuid );
                    }

                    // The trimmed uuid is checked against a fixed list of values and one inclusive
                    // range. string.Compare here uses culture-sensitive ordering, not ordinal
                    // ordering.
                    if ( urnUuid.Equals( "e14b19a0-9f11-11df-981c" )
                            || urnUuid.Equals( "a15366a8-4643-11df-89d5" )
                            || urnUuid.Equals( "ad6e2bf0-b766-11df-8d81" )
                            || ( string.Compare( urnUuid, "ad6e2bf0-b766-11df-8d81" ) >= 0
                                && string.Compare( urnUuid, "ad6e2c03-b766-11df-8d81" ) <= 0 ) ) {

                        MACAddress = NetUtilities.PhysicalAddressFromMACAddress( uuid );
                    }
                }
            }

            /// <summary>
            /// Copy constructor from DeviceDiscoveryEventArgs (hide base class copy constructor for adapter).
            /// </summary>
            public DiscoveredDevice ( DeviceDiscoveryEventArgs e )
                : this( e.DiscoveredDevice ) {
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            public DiscoveredDevice ( DiscoveredDevice dd )
                : this( dd.Data, dd.ParsedData, dd.Protocol, dd.Message, dd.IPAddress, dd.MACAddress, dd.NicIPAddress, dd.UrnUuid ) {
                // The chained constructor has reset these four to empty strings and the current
                // time, so they are copied afterwards. It also reruns the MAC-from-uuid check on
                // the copied values.
                Category = dd.Category;
                Status = dd.Status;
                ConnectUrl = dd.ConnectUrl;
                Timestamp = dd.Timestamp;
            }

            #endregion -- ctor ----

            #region -- Properties ----

            /// <summary>
            /// byte stream of the discovery message, allows the original message to reassemble/parsed. May be generated by JSON/XML.
            /// </summary>
            public byte[] Data {
                get {
                    // Every property getter in this class follows this pattern: it returns the
                    // stored value for its key, or the given default when nothing is stored under
                    // that key.
                    return GetProperty<byte[]>( "Data", null );
                }

                set {
                    SetProperty( "Data", value );
                }
            }

            /// <summary>
            /// ParsedData as an object which may be preparsed for convenience. e.g. DeviceDiscovery.Dhcpv4Packet.
            /// </summary>
            public object ParsedData {
                get {
                    return GetProperty<object>( "ParsedData", null );
                }

                set {
                    SetProperty( "ParsedData", value );
                }
            }

            /// <summary>
            /// The type of protocol detected in the discovery message.
            /// </summary>
            public DiscoveryProtocol Protocol {
                get {
                    return GetProperty<DiscoveryProtocol>( "Protocol", DiscoveryProtocol.Unknown );
                }

                set {
                    SetProperty( "Protocol", value );
                }
            }

            /// <summary>
            /// The type of message detected. Inthe case of Dhcp, we parse for bootpcommand request/response as well as dhcp options.
            /// </summary>
            public DiscoveryMessage Message {
                get {
                    return GetProperty<DiscoveryMessage>( "Message", DiscoveryMessage.Unknown );
                }

                set {
                    SetProperty( "Message", value );
                }
            }

            public PhysicalAddress MACAddress {
                get {
                    return GetProperty<PhysicalAddress>( "MACAddress", null );
                }

                set {
                    // The previous value is read straight from the store so the comparison uses
                    // exactly what was stored.
                    PhysicalAddress old = GetProperty<PhysicalAddress>( "MACAddress", null );
                    // A change is traced only when the old MAC was valid and differs. Replacing a
                    // known-bad MAC is silent.
                    if ( ( !NetUtilities.IsKnownBadMACAddress( old ) ) && ( NetUtilities.CompareMacAddress( old, value ) != 0 ) ) {
                        Dbg.WarningTrace( "MAC changing from [{0}] to [{1}]", old, value );
                    }
                    // A second warning is traced when UrnUuid embeds a valid MAC that disagrees
                    // with the new value.
                    string uuid = UrnUuid;
                    if (! string.IsNullOrWhiteSpace( uuid ) ) {
                        PhysicalAddress uuidMacAddress = NetUtilities.PhysicalAddressFromMACAddress( uuid );
                        if ( ( !NetUtilities.IsKnownBadMACAddress( uuidMacAddress ) ) && ( NetUtilities.CompareMacAddress( uuidMacAddress, value ) != 0 ) ) {
                            Dbg.WarningTrace( "UrnUuid.MAC [{0}] but setting MAC to [{1}]", uuidMacAddress, value );
                        }
                    }
                    // The value is always stored; the warnings above never block the assignment.
                    SetProperty( "MACAddress", value );
                }
            }

            public IPAddress IPAddress {
                get {
                    return GetProperty<IPAddress>( "IPAddress", null );
                }

                set {
                    SetProperty( "IPAddress", value );
                }
            }

            public IPAddress NicIPAddress {
                get {
                    return GetProperty<IPAddress>( "NicIPAddress", null );
                }

                set {
                    SetProperty( "NicIPAddress", value );
                }
            }

            public IPAddress NicSubnetMask {
                get {
                    // When no mask was stored, one is derived from the device's own IPAddress, not
                    // from the NIC address.
                    IPAddress mask = GetProperty<IPAddress>( "NicSubnetMask", null );
                    if ( mask == null) {
                        mask = NetUtilities.ParseIPAddress( NetUtilities.SubnetMaskFromIPAddress( IPAddress ) );
                    }
                    return mask;
                }

                set {
                    SetProperty( "NicSubnetMask", value );
                }
            }

            public string UrnUuid {
                get {
                    return GetProperty<string>( "UrnUuid", string.Empty );
                }

                set {
                    // Null becomes empty and the whole value is lowercased. The text from the last
                    // colon onward is then uppercased, so "URN:UUID:AbC-1" is stored as
                    // "urn:uuid:ABC-1".
                    string urnuuid = ( value != null ? value : "" ).ToLowerInvariant();
                    int lastColon = urnuuid.LastIndexOf( ':' );
                    if ( lastColon >= 0 ) {
                        urnuuid = urnuuid.Substring( 0, lastColon ).ToLowerInvariant() + urnuuid.Substring( lastColon ).ToUpperInvariant();
                    }

                    // Replacing a non-empty UrnUuid is always traced, and the MAC embedded in each
                    // value is compared so that a change of that MAC gets its own warning.
                    string oldUrnUuid = GetProperty<string>( "UrnUuid", string.Empty );
                    if (!string.IsNullOrEmpty( oldUrnUuid ) ) {
                        Dbg.WarningTrace( "UrnUuid changing from [{0}] to [{1}]", oldUrnUuid, urnuuid );
                        PhysicalAddress oldMAC = NetUtilities.PhysicalAddressFromMACAddress( oldUrnUuid );
                        PhysicalAddress mac = NetUtilities.PhysicalAddressFromMACAddress( urnuuid );
                        if ( NetUtilities.CompareMacAddress( oldMAC, mac ) != 0 ) {
                            Dbg.WarningTrace( "UrnUuid.MAC changing from [{0}] to [{1}]", oldMAC, mac );
                        }
                    }

                    SetProperty( "UrnUuid", urnuuid );
                }
            }

            /// <summary>
            /// Decides whether the device address can be reached from the NIC address. It returns
            /// false when either address is null or when the two address families differ.
            /// </summary>
            public bool IsVisibleToNic {
                get {
                    bool visible = false;

                    if ( ( IPAddress != null ) && ( NicIPAddress != null ) ) {
                        // Two IPv6 addresses that both carry a non-zero scope id but different
                        // ones are not visible to each other.
                        if ( IPAddress.AddressFamily != NicIPAddress.AddressFamily) {
                            visible = false;
                        } else if (NetUtilities.IsIPv6(IPAddress) && NetUtilities.IsIPv6(NicIPAddress) && (IPAddress.ScopeId != 0) && (NicIPAddress.ScopeId != 0) && IPAddress.ScopeId != NicIPAddress.ScopeId) {
                            // do we match global/site? nope. 
                            visible = false;
                        } else if (NetUtilities.IsIPv4LinkLocal(NicIPAddress)) {
                            // NIC is link local so we better be too.
                            visible = NetUtilities.IsIPv4LinkLocal(IPAddress);
                        } else if (NetUtilities.IsIPv4LinkLocal(IPAddress)) {
                            // this protects us from DHCP addressed cameras whose NIC is Link Local
                            visible = NetUtilities.IsIPv4LinkLocal(IPAddress);
                        } else {
                            // For routable addresses, the NIC's details are looked up on each call
                            // and not cached. Visibility is then whatever NicInfoSummary.CanSee
                            // reports, and it is false if the NIC is not found.
                            NicInfoSummary nis = ArpUtilities.GetRawNicInfo( NicIPAddress );
                            if (nis != null) {
                                visible = nis.CanSee( IPAddress );
                                // Reading this property can write NicSubnetMask. The null test
                                // goes through the getter, which falls back to a derived mask, so
                                // the NIC's mask is stored only when that fallback also gives
                                // null.
                                if ( visible && NicSubnetMask == null) {
                                    NicSubnetMask = nis.SubnetMask; // We can learn the subnet mask from the NIC.
                                }
                            } else {
                                visible = false;
                            }
                        }
                    }

                    return visible;
                }
            }

            public string Category {
                get {
                    return GetProperty<string>( "Category", string.Empty );
                }

                set {
                    SetProperty( "Category", value );
                }
            }

            public DateTime Timestamp {
                get {
                    return GetProperty<DateTime>( "Timestamp", DateTime.MinValue );
                }

                set {
                    SetProperty( "Timestamp", value );
                }
            }

            public string ConnectUrl {
                get {
                    // When no ConnectUrl is stored, the getter falls back to the "LOCATION" key,
                    // then to "XmlURL", then to an empty string. This class's own setters never
                    // write those two keys.
                    return GetProperty<string>( "ConnectUrl", GetProperty<string>( "LOCATION", GetProperty<string>( "XmlURL", string.Empty ) ) );
                }
                set {
                    SetProperty( "ConnectUrl", value );
                }
            }

            public string Status {
                get {
                    return GetProperty<string>( "Status", string.Empty );
                }
                set {
                    SetProperty( "Status", value );
                }
            }

            #endregion -- Properties ----

            //===============================================================
            // 
            // OVERRIDEABLE UTILITY METHODS
            //
            //===============================================================

            public override string ToString() {
                // The trace calls in the collection below print devices in this JSON form.
                return ToJSON();
            }

            /// <summary>
            /// Protocol and Message appear as unquoted enum names and the rest as quoted text. A
            /// null address formats as an empty string.
            /// </summary>
            public string ToJSON() {
                return string.Format( "[{0}, {1}, \"{2}\", \"{3}\", \"{4}\", \"{5}\"]",
                    Protocol, Message, MACAddress, IPAddress, NicIPAddress, UrnUuid );
            }

            /// <summary>
            /// Builds one &lt;Device&gt; element with the same six fields as ToJSON.
            /// </summary>
            public string ToXML() {
                string retXML = "<Device>" +
                    ( string.Format( "<Protocol>{0}</Protocol>", Protocol ) +
                      string.Format( "<Message>{0}</Message>", Message ) +
                      string.Format( "<MACAddress>{0}</MACAddress>", MACAddress ) +
                      string.Format( "<IPAddress>{0}</IPAddress>", IPAddress ) +
                      string.Format( "<NicIPAddress>{0}</NicIPAddress>", NicIPAddress ) +
                      string.Format( "<UrnUuid>{0}</UrnUuid>", UrnUuid ) ) +
                    "</Device>";

                return retXML;
            }

            /// <summary>
            /// Determines the order of device entries in the Discovered devices list.
            /// 
            /// Processing priority:
            /// 
            /// 1. When comparing ONVIF and WS-Discovery entities, the order is: ONVIF, WS-Discovery.
            /// 2. WSD Hello before WSD Bye.
            /// 3. ONVIF Hello before ONVIF Bye.
            /// 4. UUID when MAC unavailable
            /// 5. MAC
            /// 6. IP Address
            /// 7. NIC IP Address
            /// </summary>
            /// <param name="that"></param>
            public int Compare ( DiscoveredDevice that ) {
                if ( ( this == null ) && ( that == null ) ) {
                    return 0;
                } else if ( this != null && that == null ) {
                    // A null other device sorts before this one (the method returns 1). The same
                    // reference always compares equal.
                    return 1;
                } else if (this == null && that != null) {
                    return -1;
                } else if (Object.ReferenceEquals(this, that)) { // point to same object return 0
                    return 0;
                }

                // Rule 2: Required for the first WSD-specific rule to fail 
                int match = 0;

                // Rule 1: sort values for ONVIF before WS-Discovery 
                if ( match == 0) {
                    // Protocols are first ranked by the numeric value of their enum, so the result
                    // is a difference of enum values and not just -1, 0 or 1.
                    int leftHand = (int)this.Protocol;
                    int rightHand = (int)that.Protocol;
                    // this is the case when DHCP and we will treat them
                    if ( ( DiscoveryMessage.Bye == Message ) || ( DiscoveryMessage.Bye == that.Message ) ) {
                        if ( ( DiscoveryProtocol.Onvif == this.Protocol ) && ( DiscoveryProtocol.WsDiscovery == that.Protocol ) ) {
                            leftHand = 2;
                        } else
                            if ( ( DiscoveryProtocol.Onvif == that.Protocol ) && ( DiscoveryProtocol.WsDiscovery == this.Protocol ) ) {
                            rightHand = 2;
                        }
                    }
                    match = leftHand - rightHand;
                }
                // Rule: UrnUuid is next since MAC might not be available
                if ( ( match == 0 ) && ( !string.IsNullOrEmpty( this.UrnUuid ) ) && ( !string.IsNullOrEmpty( that.UrnUuid ) )
                    && ( this.IPAddress.AddressFamily == that.IPAddress.AddressFamily ) ) {
                    // UrnUuids are compared ordinally and ignoring case, so the case normalisation
                    // of the UrnUuid setter does not affect the order.
                    match = string.Compare( this.UrnUuid, that.UrnUuid, StringComparison.OrdinalIgnoreCase );
                }
                // Rule 3: MacAddress is the next level of discrimination.
                if ( ( match == 0 ) && ( this.MACAddress != null ) && ( that.MACAddress != null ) ) {
                    // MACs break ties only when both are present. A null MAC on either side skips
                    // this step.
                    match = NetUtilities.CompareMacAddress( this.MACAddress, that.MACAddress );
                }
                // Rule 4: IP Address is secondary. Should yield same result as UrnUuid.
                if ( match == 0 ) {
                    // Device IP and then NIC IP settle any remaining tie.
                    match = NetUtilities.CompareIPAddress( IPAddress, that.IPAddress );
                }
                if (match == 0) {
                    match = NetUtilities.CompareIPAddress(NicIPAddress, that.NicIPAddress);
                }

                return match;
            }

            public int CompareTo(object obj) {
                // Any object that is not a DiscoveredDevice becomes null here, so Compare returns
                // 1 for it.
                return this.Compare(obj as DiscoveredDevice);
            }
        }

        public partial class DiscoveredDeviceCollection : ObservableCollection<DiscoveredDevice> {
            /// <summary>
            /// Thin wrappers over ObservableCollection's constructors. The MAC repair methods below
            /// add no state of their own.
            /// </summary>
            public DiscoveredDeviceCollection ()
                : base() {
            }

            public DiscoveredDeviceCollection ( IEnumerable<DiscoveredDevice> collection )
                : base( collection ) {
            }

            public DiscoveredDeviceCollection ( List<DiscoveredDevice> list )
                : base( list ) {
            }

            /// <summary>
            /// This is a special call to correct a missing mac address (e.g. DHCP payloads sent over Wifi
            /// or third-party networking software).
            /// </summary>
            /// <param name="incomingDD"></param>
            public void UpdateMacFromDevice(DiscoveredDevice incomingDD) {
                // A null device changes nothing.
                if (incomingDD == null) {
                    return;
                }
                // An incoming device with a bad MAC takes its MAC from the first other entry that
                // has the same NIC IP, the same device IP and a valid MAC. It returns afterwards
                // whether or not a match was found.
                if ( NetUtilities.IsKnownBadMACAddress( incomingDD.MACAddress ) ) {
                    foreach ( DiscoveredDevice existingDD in this ) {
                        if ( ( ! ReferenceEquals( incomingDD, existingDD ) ) // not the same object
                            && ( NetUtilities.CompareIPAddress( existingDD.NicIPAddress, incomingDD.NicIPAddress ) == 0 ) // same NIC
                            && ( NetUtilities.CompareIPAddress( existingDD.IPAddress, incomingDD.IPAddress ) == 0 ) // same IP
                            && ( ! NetUtilities.IsKnownBadMACAddress( existingDD.MACAddress ) ) ) { // Valid MAC
                            // The assignment goes through the MACAddress setter, so its change
                            // warnings are traced.
                            incomingDD.MACAddress = existingDD.MACAddress; // copy the MAC
                            break;
                        }
                    }
                    return;
                }

                // Gathers every address the incoming device claims: its IPAddress plus each
                // ListenUri host that parses as an IP literal, without duplicates. Host names that
                // are not IP literals are skipped.
                List<IPAddress> incomingIP = new List<IPAddress>();
                incomingIP.Add(incomingDD.IPAddress);
                EndpointDiscoveryMetadata incomingParsedData = incomingDD.ParsedData as EndpointDiscoveryMetadata;
                if (incomingParsedData != null) {
                    if (incomingParsedData.ListenUris != null) {
                        foreach (Uri u in incomingParsedData.ListenUris) {
                            IPAddress ip;
                            if (IPAddress.TryParse(u.Host, out ip)) {
                                if (!incomingIP.Any( X => NetUtilities.CompareIPAddress( X, ip ) == 0 ) ) {
                                    incomingIP.Add(ip);
                                }
                            }
                        }
                    }
                }

                int numberReplaced = 0;

                // Only other entries seen on the same NIC that still have a known-bad MAC are
                // candidates for correction by the incoming device's valid MAC.
                foreach (DiscoveredDevice existingDD in this) {
                    if ( ! ReferenceEquals( incomingDD, existingDD ) ) {
                        if ((NetUtilities.CompareIPAddress(existingDD.NicIPAddress, incomingDD.NicIPAddress) == 0)) {
                            if (NetUtilities.IsKnownBadMACAddress(existingDD.MACAddress)) {
                                // update dhcp but not if we do not know the assigned  address
                                if ((incomingDD.ParsedData is DeviceDiscovery.Dhcpv4Packet) && (existingDD.ParsedData is DeviceDiscovery.Dhcpv4Packet)) {
                                    DeviceDiscovery.Dhcpv4Packet incomingParsedDhcp = incomingDD.ParsedData as DeviceDiscovery.Dhcpv4Packet;
                                    DeviceDiscovery.Dhcpv4Packet existingParsedDhcp = existingDD.ParsedData as DeviceDiscovery.Dhcpv4Packet;
                                    if ((DeviceDiscovery.BootpCommand.Request == existingParsedDhcp.BootpCommand) && (DeviceDiscovery.BootpCommand.Reply == incomingParsedDhcp.BootpCommand)
                                        && (0 == NetUtilities.CompareMacAddress(incomingParsedDhcp.chaddr, existingParsedDhcp.chaddr))
                                        && (NetUtilities.IsKnownBadMACAddress(existingDD.MACAddress))) {
                                        existingDD.MACAddress = incomingParsedDhcp.chaddr;
                                        // The entry takes the incoming timestamp so that it
                                        // reflects when the MAC became known.
                                        existingDD.Timestamp = incomingDD.Timestamp;
                                        // comparison is the MAC address.
                                        numberReplaced++;
                                    }
                                }
                                // might be hard-coded or simply bogus MAC address
                                bool replaceMacAndUrnUuid = false;
                                // Builds the existing entry's address set the same way as the
                                // incoming one so the two can be compared.
                                List<IPAddress> existingIP = new List<IPAddress>();
                                existingIP.Add(existingDD.IPAddress);
                                EndpointDiscoveryMetadata existingParsedData = existingDD.ParsedData as EndpointDiscoveryMetadata;
                                if (existingParsedData != null) {
                                    if (existingParsedData.ListenUris != null) {
                                        foreach (Uri u in existingParsedData.ListenUris) {
                                            IPAddress ip;
                                            if (IPAddress.TryParse(u.Host, out ip)) {
                                                if (!existingIP.Any( X => NetUtilities.CompareIPAddress( X, ip ) == 0 ) ) {
                                                    existingIP.Add(ip);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Only do this if IP address are the same. 
                                if ( existingIP.Any( X => incomingIP.Any( Y => NetUtilities.CompareIPAddress( X, Y ) == 0 ) ) ) {
                                    if ( !string.IsNullOrWhiteSpace( existingDD.UrnUuid ) ) {
                                        // With a UrnUuid present, the MAC is copied only if the
                                        // MAC embedded in that UrnUuid matches the incoming MAC.
                                        // Without a UrnUuid, the MAC is copied on address overlap
                                        // alone.
                                        if ( NetUtilities.CompareMacAddress( existingDD.UrnUuid, incomingDD.MACAddress ) == 0 ) {
                                            replaceMacAndUrnUuid = true;
                                        }
                                    } else {
                                        Dbg.DebugTrace( "updating existing but no UrnUuid!" );
                                        replaceMacAndUrnUuid = true;
                                    }
                                    if ( replaceMacAndUrnUuid ) {
                                        Dbg.DebugTrace( "existingDD MAC corrected from incomingDD MAC" );
                                        Dbg.DebugTrace( "existingDD: {0}", existingDD );
                                        Dbg.DebugTrace( "incomingDD: {0}", incomingDD );
                                        // Every qualifying entry is updated, since this loop does
                                        // not stop at the first match.
                                        existingDD.MACAddress = incomingDD.MACAddress;
                                        existingDD.Timestamp = incomingDD.Timestamp;
                                        numberReplaced++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            public void UpdateMac(IPAddress remoteIP, PhysicalAddress remoteMAC) {
                // A null IP or a known-bad MAC is traced as an error and ignored.
                if ( remoteIP == null ) {
                    Dbg.ErrorTrace( "( null, {0} )", remoteMAC );
                    return;
                } else if (NetUtilities.IsKnownBadMACAddress( remoteMAC ) ) {
                    Dbg.ErrorTrace( "( {0}, null )", remoteIP );
                    return;
                }

                int numberReplaced = 0;

                foreach (DiscoveredDevice existingDD in this) {
                    // Candidates are entries whose MAC is known-bad and whose UrnUuid is either
                    // empty or embeds exactly remoteMAC.
                    if (NetUtilities.IsKnownBadMACAddress(existingDD.MACAddress)) {
                        if ( string.IsNullOrWhiteSpace(existingDD.UrnUuid) || NetUtilities.CompareMacAddress(existingDD.UrnUuid, remoteMAC) == 0) {
                            // The entry's NIC is looked up again for each candidate and must be
                            // able to reach remoteIP. Unlike UpdateMacFromDevice, no NIC address
                            // equality is required.
                            NicInfoSummary nic = ArpUtilities.GetRawNicInfo( existingDD.NicIPAddress );
                            if ( nic != null && nic.CanSee( remoteIP )) {
                                // The entry's own IP plus its IP-literal ListenUri hosts form the
                                // set of addresses that remoteIP must appear in.
                                List<IPAddress> existingIP = new List<IPAddress>();
                                existingIP.Add(existingDD.IPAddress);
                                EndpointDiscoveryMetadata existingParsedData = existingDD.ParsedData as EndpointDiscoveryMetadata;
                                if (existingParsedData != null) {
                                    if (existingParsedData.ListenUris != null) {
                                        foreach (Uri u in existingParsedData.ListenUris) {
                                            IPAddress ip;
                                            if (IPAddress.TryParse(u.Host, out ip)) {
                                                if (!existingIP.Any( X => NetUtilities.CompareIPAddress( X, ip ) == 0 ) ) {
                                                    existingIP.Add(ip);
                                                }
                                            }
                                        }
                                    }
                                }
                                if ( existingIP.Any( X => NetUtilities.CompareIPAddress( X, remoteIP ) == 0  ) ) {
                                    Dbg.DebugTrace( "existingDD MAC corrected from incoming MAC" );
                                    Dbg.DebugTrace( "existingDD: {0}", existingDD );
                                    Dbg.DebugTrace( "incoming  : {0} == {1}", remoteMAC, remoteIP);
                                    // Only the MAC is set; the Timestamp is left unchanged. Every
                                    // matching entry in the collection receives the MAC.
                                    existingDD.MACAddress = remoteMAC;
                                    numberReplaced++;
                                }
                            }
                        }
                    }
                }
            }
        };
    }
}
