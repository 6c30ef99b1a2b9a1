/*
 * Wraps what discovery code hears on each local NIC in event-argument objects, and parses raw
 * packets as they are built. Each RawDiscoveryEventArgs subclass takes the received bytes plus the
 * remote and local endpoints and decodes them in its constructor for one protocol: WS-Discovery,
 * Scanport, MESSOA, SSDP, NDP or ARP. It stores the decoded object in ParsedDeviceData and, where
 * it can, the sender's MAC. TypeName then reports the message kind for display or filtering.
 * ResolveAsyncResult lets a caller wait until a device with a given urn:uuid answers.
 * ScanportDiscoveryResponse, SsdpHeaderCollection and arpHeader do the byte- and line-level
 * decoding the event types rely on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text;
using System.Threading;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// An announcement (WS-Discovery Hello/Bye or a Scanport reply) heard through one local NIC.
    /// Exactly one of EndpointDiscoveryMetadata and ScanportDiscoveryResponse is set.
    /// </summary>
    public class AddressSpecificAnnouncementEventArgs : EventArgs
    {
        /// <summary>
        /// Sets only the WS-Discovery side; ScanportDiscoveryResponse stays null, which is how
        /// handlers tell the two kinds apart.
        /// </summary>
        public AddressSpecificAnnouncementEventArgs(EndpointDiscoveryMetadata edm, IPAddress nicIPAddress, Uri multicastUri)
        {
            EndpointDiscoveryMetadata = edm;
            NicIPAddress = nicIPAddress;
            MulticastUri = multicastUri;
        }

        /// <summary>
        /// Sets only the Scanport side; EndpointDiscoveryMetadata stays null.
        /// </summary>
        public AddressSpecificAnnouncementEventArgs(Discovery.DeviceDiscovery.ScanportDiscoveryResponse response, IPAddress nicIPAddress, Uri multicastUri)
        {
            ScanportDiscoveryResponse = response;
            NicIPAddress = nicIPAddress;
            MulticastUri = multicastUri;
        }

        public EndpointDiscoveryMetadata EndpointDiscoveryMetadata { get; private set; }
        public Discovery.DeviceDiscovery.ScanportDiscoveryResponse ScanportDiscoveryResponse { get; private set; }
        public IPAddress NicIPAddress { get; private set; }
        public Uri MulticastUri { get; private set; }
    }

    /// <summary>
    /// One ProbeMatch found by a search. ProgressPercentage is the share of the search time on
    /// SearchNIC already spent, PercentageUriList the share of the NIC list already searched.
    /// </summary>
    public class DiscoveryProgressEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// ProgressPercentage and UserState are kept by ProgressChangedEventArgs; only the
        /// discovery-specific values are stored here.
        /// </summary>
        public DiscoveryProgressEventArgs(EndpointDiscoveryMetadata edm, string searchNIC, int progressPercentage, int percentageUriList, object userState)
            : base(progressPercentage, userState)
        {
            EndpointDiscoveryMetadata = edm;
            SearchNIC = searchNIC;
            PercentageUriList = percentageUriList;
        }

        public EndpointDiscoveryMetadata EndpointDiscoveryMetadata { get; private set; }
        public string SearchNIC { get; private set; }
        public int PercentageUriList { get; private set; }
    }

    public partial class Discovery
    {
        #region UdpSnifferEventArgs
        /// <summary>
        /// One UDP datagram received by a UdpSniffer on one local NIC.
        /// </summary>
        public class UdpSnifferEventArgs : EventArgs
        {
            /// <summary>
            /// A plain property bag filled by whoever receives the datagram; nothing here checks
            /// that the fields agree with one another.
            /// </summary>
            public IPAddress LocalNicIPAddress { get; set; }
            public int LocalNicInterfaceIndex { get; set; }
            public IPEndPoint SenderIPEndPoint { get; set; }
            public IPEndPoint TargetIPEndPoint { get; set; }
            public byte[] Payload { get; set; }
            /// <summary>Null when the socket delivers the payload only (plain UDP sockets).</summary>
            public byte[] ProtocolHeader { get; set; }
            public ProtocolType IpProtocolType { get; set; }
            /// <summary>Null when the socket delivers the payload only (plain UDP sockets).</summary>
            public IpHeader IpHeader { get; set; }
            public ProtocolType ProtocolType { get; set; }
        }
        #endregion

        #region RawDiscoveryEventArgs and its kinds
        /// <summary>
        /// A discovery packet as received, with what was parsed from it.
        /// </summary>
        public class RawDiscoveryEventArgs : EventArgs
        {
            /// <summary>
            /// The raw bytes are always kept in DeviceData, so a subclass that fails to parse still
            /// leaves the packet available to handlers.
            /// </summary>
            public RawDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
            {
                DeviceData = payload;
                RemoteIPEndPoint = remote;
                LocalIPEndPoint = local;
            }

            public byte[] DeviceData { get; private set; }
            public object ParsedDeviceData { get; set; }
            public string RemoteMacAddress { get; set; }
            public IPEndPoint RemoteIPEndPoint { get; private set; }
            public IPEndPoint LocalIPEndPoint { get; private set; }

            /// <summary>The kind of message, or the type of the parsed data.</summary>
            public virtual string TypeName
            {
                // Falls back to the runtime class name of the parsed object, e.g. "SsdpPacket",
                // and to an empty string while nothing has been parsed.
                get { return (null == ParsedDeviceData) ? string.Empty : ParsedDeviceData.GetType().Name; }
            }
        }

        /// <summary>
        /// WS-Discovery packet, parsed by WsDiscoveryTranslator into an EndpointDiscoveryMetadata (or a SOAP
        /// fault into a FaultException).
        /// </summary>
        public class OnvifDiscoveryEventArgs : RawDiscoveryEventArgs
        {
            public OnvifDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
                : base(payload, remote, local)
            {
                // Starts as empty so EdmType is defined even when the translator throws before
                // assigning the out value.
                string messageType = string.Empty;
                EndpointDiscoveryMetadata edm = null;
                try
                {
                    edm = WsDiscoveryTranslator.ToEndpointDiscoveryMetadata(payload, out messageType);
                }
                catch (Exception e)
                {
                    // A malformed packet is reported and swallowed, so one bad sender cannot stop
                    // the receive loop. Only exceptions that Dbg.ContainsThreadAbortException
                    // flags are rethrown.
                    Dbg.ReportException(e, "parsing WS-Discovery from {0}", remote);
                    if (Dbg.ContainsThreadAbortException(e))
                        throw;
                }
                // The translator may leave messageType null; EdmType is normalised to empty so
                // TypeName never returns null.
                EdmType = messageType ?? string.Empty;
                if (null != edm)
                {
                    ParsedDeviceData = edm;
                    // The MAC the device announces itself is preferred to one found by the sniffer.
                    RemoteMacAddress = new OnvifResponse(edm).MACAddress;
                }
                else
                {
                    string text;
                    // When the payload is not endpoint metadata it is tried as a SOAP fault;
                    // whatever that returns, possibly null, becomes ParsedDeviceData, and the
                    // fault text is discarded.
                    ParsedDeviceData = WsDiscoveryTranslator.ToSoapFaultException(payload, out text);
                }
            }

            /// <summary>
            /// Chains to the parsing constructor first, so the MAC the device announced is already
            /// set and the sniffer's mac only fills the gap when that is null or empty.
            /// </summary>
            public OnvifDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local, string mac)
                : this(payload, remote, local)
            {
                if (string.IsNullOrEmpty(RemoteMacAddress))
                    RemoteMacAddress = mac;
            }

            public EndpointDiscoveryMetadata EndpointDiscoveryMetadata
            {
                // Null when the packet parsed as a fault or not at all, because the as-cast fails
                // instead of throwing.
                get { return ParsedDeviceData as EndpointDiscoveryMetadata; }
            }

            /// <summary>Hello, Bye, Probe, ProbeMatch, Resolve, ResolveMatch, Fault or empty.</summary>
            public string EdmType { get; set; }

            /// <summary>
            /// Reports the WS-Discovery message kind rather than the parsed type name, so a fault
            /// and a Hello are told apart.
            /// </summary>
            public override string TypeName { get { return EdmType; } }
        }

        public class ScanportDiscoveryEventArgs : RawDiscoveryEventArgs
        {
            public ScanportDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
                : base(payload, remote, local)
            {
                // The response object is always created, even for a probe or junk, so
                // ScanportDiscoveryResponse is never null and TypeName can read it safely.
                ScanportDiscoveryResponse = new DeviceDiscovery.ScanportDiscoveryResponse(payload);
                ParsedDeviceData = ScanportDiscoveryResponse;
                if (ScanportDiscoveryResponse.IsResponse)
                    RemoteMacAddress = NetUtilities.MacAddressInHumanFormat(ScanportDiscoveryResponse.MACAddress);
            }

            public DeviceDiscovery.ScanportDiscoveryResponse ScanportDiscoveryResponse { get; private set; }

            public override string TypeName
            {
                // Anything that is not a valid reply, including malformed data, is labelled
                // "Probe".
                get { return ScanportDiscoveryResponse.IsResponse ? "Response" : "Probe"; }
            }
        }

        /// <summary>
        /// MESSOA hello: "$MessoaIPCamera,&lt;ip&gt;,&lt;mac&gt;,&lt;mask&gt;,&lt;http port&gt;". Other
        /// payloads on the MESSOA port get the Tag "xml" (WS-Discovery) or an empty Tag.
        /// </summary>
        public class MessoaDiscoveryEventArgs : RawDiscoveryEventArgs
        {
            public MessoaDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
                : base(payload, remote, local)
            {
                // A null payload decodes as an empty string, which matches neither prefix and
                // leaves Tag empty.
                string text = Encoding.ASCII.GetString(payload ?? new byte[0]);
                Tag = string.Empty;
                if (text.StartsWith("<?xml"))
                {
                    // WS-Discovery XML on this port is only tagged; IP, MAC, Mask and
                    // ParsedDeviceData stay unset, and Port stays 0.
                    Tag = "xml";
                }
                else if (text.StartsWith("$MessoaIPCamera,"))
                {
                    string[] fields = text.TrimEnd('\0', '\r', '\n').Split(',');
                    Tag = fields[0];
                    IP = (1 < fields.Length) ? fields[1].Trim() : string.Empty;
                    MAC = (2 < fields.Length) ? fields[2].Trim() : string.Empty;
                    Mask = (3 < fields.Length) ? fields[3].Trim() : string.Empty;
                    int port;
                    // A missing or non-numeric port field yields 0 rather than an exception;
                    // missing text fields become empty strings.
                    Port = (4 < fields.Length && int.TryParse(fields[4].Trim(), out port)) ? port : 0;
                    RemoteMacAddress = MAC;
                    ParsedDeviceData = text;
                }
            }

            public string Tag { get; private set; }
            public string IP { get; private set; }
            public string MAC { get; private set; }
            public string Mask { get; private set; }
            public int Port { get; private set; }

            public override string TypeName { get { return Tag; } }
        }

        public class SsdpDiscoveryEventArgs : RawDiscoveryEventArgs
        {
            public SsdpDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
                : base(payload, remote, local)
            {
                // Splitting on "\r\n" before "\n" keeps CRLF from leaving a stray "\r" on each
                // line, and StringSplitOptions.None keeps blank lines so the parser still sees the
                // line that ends the headers.
                string text = Encoding.UTF8.GetString(payload ?? new byte[0]);
                ParsedDeviceData = new DeviceDiscovery.SsdpPacket(text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
            }

            public override string TypeName
            {
                get
                {
                    // The constructor always stores an SsdpPacket, so the cast does not come back
                    // null. The checks run in order, so a packet matching several tests gets the
                    // first name.
                    DeviceDiscovery.SsdpPacket packet = ParsedDeviceData as DeviceDiscovery.SsdpPacket;
                    if (packet.IsNotifyPacket) return "Notify";
                    if (packet.IsSearchPacket) return "Search";
                    if (packet.IsXmlPacket) return "Xml";
                    if (packet.IsReplyPacket) return "Reply";
                    return "Unknown";
                }
            }
        }

        public class NeighborDiscoveryEventArgs : RawDiscoveryEventArgs
        {
            public NeighborDiscoveryEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
                : base(payload, remote, local)
            {
                NdpMessage ndp;
                // If the bytes do not form an NDP message, ParsedDeviceData stays null and
                // TypeName falls back to empty.
                if (null != payload && NdpMessage.TryCreate(payload, out ndp))
                    ParsedDeviceData = ndp;
            }

            /// <summary>RouterSolicitation, NeighborAdvertisement, ...: the NDP class name without "Ndp".</summary>
            public override string TypeName
            {
                get
                {
                    string name = base.TypeName;
                    // Strips the three-letter prefix, so "NdpNeighborAdvertisement" reads as
                    // "NeighborAdvertisement"; other names pass through unchanged.
                    return name.StartsWith("Ndp") ? name.Substring(3) : name;
                }
            }
        }

        /// <summary>
        /// An ARP result, carried as an ARP packet (distinct from ArpUtilities.ArpEventArgs).
        /// </summary>
        public class ArpEventArgs : RawDiscoveryEventArgs
        {
            /// <summary>
            /// The constructor parses nothing; ParsedDeviceData must be set to an arpHeader
            /// afterwards or TypeName stays empty.
            /// </summary>
            public ArpEventArgs(byte[] payload, IPEndPoint remote, IPEndPoint local)
                : base(payload, remote, local)
            {
            }

            public override string TypeName
            {
                get
                {
                    // Any opcode other than 1 is reported as "Reply".
                    arpHeader header = ParsedDeviceData as arpHeader;
                    return (null == header) ? string.Empty : (header.IsRequest ? "Request" : "Reply");
                }
            }

            /// <summary>
            /// The 28-byte ARP packet for IPv4 over Ethernet (RFC 826).
            /// </summary>
            public class arpHeader
            {
                public const int Length = 28;

                /// <summary>
                /// Copies exactly 28 bytes starting at offset. For an ARP packet after a 14-byte
                /// Ethernet header, offset 14 needs data at least 42 bytes long.
                /// </summary>
                public arpHeader(byte[] data, int offset)
                {
                    if (null == data)
                        throw new ArgumentNullException("data");
                    if (data.Length < offset + Length)
                        throw new ArgumentOutOfRangeException("offset", offset, "An ARP packet needs 28 bytes.");
                    Bytes = Utilities.Slice(data, offset, Length);
                }

                public byte[] Bytes { get; private set; }
                /// <summary>
                /// Bytes 6 and 7 hold the big-endian operation code; 1 means request, and any other
                /// value counts as not a request.
                /// </summary>
                public bool IsRequest { get { return 1 == ((Bytes[6] << 8) | Bytes[7]); } }

                public static byte[] BuildPacket(bool isRequest, PhysicalAddress senderMAC, IPAddress senderIP, PhysicalAddress targetMAC, IPAddress targetIP)
                {
                    List<byte> packet = new List<byte>(Length);
                    // The fixed 8-byte start: hardware type Ethernet, protocol type IPv4, address
                    // lengths 6 and 4, then the operation code, 1 for request and 2 for reply.
                    packet.AddRange(new byte[] { 0x00, 0x01, 0x08, 0x00, 6, 4, 0x00, (byte)(isRequest ? 1 : 2) });
                    packet.AddRange(MacBytes(senderMAC));
                    // With IPv4 addresses the packet totals 8 + 6 + 4 + 6 + 4 = 28 bytes, matching
                    // Length.
                    packet.AddRange(senderIP.GetAddressBytes());
                    packet.AddRange(MacBytes(targetMAC));
                    packet.AddRange(targetIP.GetAddressBytes());
                    return packet.ToArray();
                }

                static byte[] MacBytes(PhysicalAddress mac)
                {
                    // A null MAC, or one whose length is not six bytes, becomes six zero bytes so
                    // the field offsets after it stay fixed.
                    byte[] bytes = (null == mac) ? new byte[0] : mac.GetAddressBytes();
                    return (6 == bytes.Length) ? bytes : new byte[6];
                }
            }
        }
        #endregion

        #region ResolveAsyncResult
        /// <summary>
        /// A pending Resolve of one urn:uuid, completed by the first matching device that is up.
        /// </summary>
        public class ResolveAsyncResult : IAsyncResult
        {
            /// <summary>
            /// Manual-reset, so once set it stays signalled for every waiter, including ones that
            /// start waiting after completion.
            /// </summary>
            private readonly ManualResetEvent _done = new ManualResetEvent(false);

            public ResolveAsyncResult(DeviceDiscovery discoverer, string urnuuid, IPAddress localIP, DeviceDiscoveryEventHandler callback, object userData)
            {
                Discoverer = discoverer;
                UrnUuid = urnuuid;
                LocalIP = localIP;
                Callback = callback;
                AsyncState = userData;
            }

            public DeviceDiscovery Discoverer { get; private set; }
            public string UrnUuid { get; private set; }
            public IPAddress LocalIP { get; private set; }
            public DeviceDiscoveryEventHandler Callback { get; private set; }
            public DiscoveredDevice Device { get; private set; }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return _done; } }
            /// <summary>
            /// Always false: completion only comes later through UpdateDevice.
            /// </summary>
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            /// <summary>Same urn:uuid (ignoring case) and, when a NIC was given, heard on that NIC.</summary>
            public bool IsCorrelated(DiscoveredDevice dd)
            {
                if (null == dd || string.IsNullOrEmpty(dd.UrnUuid))
                    return false;
                if (!dd.UrnUuid.Equals(UrnUuid, StringComparison.OrdinalIgnoreCase))
                    return false;
                // A null LocalIP accepts the device from any NIC; otherwise the NIC address must
                // compare as 0 with the one the device was heard on.
                return null == LocalIP || 0 == NetUtilities.CompareIPAddress(LocalIP, dd.NicIPAddress);
            }

            public void UpdateDevice(DiscoveredDevice dd)
            {
                // The latest device is recorded even for messages that do not complete the
                // resolve, such as Bye.
                Device = dd;
                // Only ResolveMatch, ProbeMatch or Hello completes the resolve. Calling this again
                // after completion just sets an event that is already set. The callback is not
                // invoked here.
                if (DiscoveryMessage.ResolveMatch == dd.Message || DiscoveryMessage.ProbeMatch == dd.Message || DiscoveryMessage.Hello == dd.Message)
                {
                    IsCompleted = true;
                    _done.Set();
                }
            }
        }
        #endregion

        public partial class DeviceDiscovery
        {
            #region ScanportDiscoveryResponse
            /// <summary>
            /// The Scanport reply of a CGI camera: 88 bytes, integers in network byte order,
            /// strings ASCII padded with NUL.
            ///   0  2  magic 55 AA          2  1  0x01 = reply (the probe is 55 AA 00 00)
            ///   3  1  flags, bit 0 = H-Series
            ///   4  4  IPv4 address         8  4  subnet mask        12  4  gateway
            ///  16  2  HTTP port (0 = 80)  18  1  reserved           19  1  OEM id
            ///  20  6  MAC address         26  2  reserved           28  4  machine code
            ///  32 24  device title        56  8  product id         64 16  model
            ///  80  8  manufacturer
            /// </summary>
            public class ScanportDiscoveryResponse
            {
                public ScanportDiscoveryResponse(byte[] data)
                {
                    // A null array becomes empty so IsResponse can read Data.Length without a null
                    // check.
                    Data = data ?? new byte[0];
                    // Non-replies keep every parsed property at its default: null references, 0
                    // and false.
                    if (!IsResponse)
                        return;
                    IsHSeries = 0 != (Data[3] & 0x01);
                    IPAddress = new IPAddress(Utilities.Slice(Data, 4, 4));
                    SubnetMask = new IPAddress(Utilities.Slice(Data, 8, 4));
                    Gateway = new IPAddress(Utilities.Slice(Data, 12, 4));
                    // Big-endian: bytes 0x1F 0x90 give 8080. The value is stored as read.
                    HttpPort = (Data[16] << 8) | Data[17];
                    MACAddress = new PhysicalAddress(Utilities.Slice(Data, 20, 6));
                    // Big-endian assembly into an int, so a first byte of 0x80 or higher yields a
                    // negative MachineCode.
                    MachineCode = (Data[28] << 24) | (Data[29] << 16) | (Data[30] << 8) | Data[31];
                    DeviceTitle = Text(32, 24);
                    ProductID = Text(56, 8);
                    Model = Text(64, 16);
                    Manufacturer = Text(80, 8);
                }

                /// <summary>True for the 88-byte reply; false for the 4-byte probe or anything else.</summary>
                public bool IsResponse
                {
                    get
                    {
                        // Length is checked before bytes 0 to 2 are indexed, so a short or empty
                        // array just returns false. The field reads in the constructor reach byte
                        // 87 and rely on this length.
                        return ScanportProbe.ScanportResponseLength == Data.Length
                            && 0x55 == Data[0] && 0xAA == Data[1] && 0x01 == Data[2];
                    }
                }

                public byte[] Data { get; private set; }
                public bool IsHSeries { get; private set; }
                public IPAddress IPAddress { get; private set; }
                public IPAddress SubnetMask { get; private set; }
                public IPAddress Gateway { get; private set; }
                public int HttpPort { get; private set; }
                public PhysicalAddress MACAddress { get; private set; }
                public int MachineCode { get; private set; }
                public string DeviceTitle { get; private set; }
                public string ProductID { get; private set; }
                public string Model { get; private set; }
                public string Manufacturer { get; private set; }

                string Text(int offset, int length)
                {
                    // Strips NUL padding and trailing spaces; an all-NUL field becomes an empty
                    // string.
                    return Encoding.ASCII.GetString(Data, offset, length).TrimEnd('\0', ' ');
                }
            }
            #endregion

            #region SsdpHeaderCollection and SsdpPacket constructors
            /// <summary>
            /// SSDP headers in arrival order; keys are matched ignoring case, a missing key reads
            /// as null, and Add or set of an existing key replaces its value.
            /// </summary>
            public class SsdpHeaderCollection
            {
                /// <summary>
                /// A list instead of a dictionary so headers keep arrival order and the original
                /// key casing.
                /// </summary>
                private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

                public void Add(string key, string value)
                {
                    // Add never creates duplicates: adding a key that exists, in any case,
                    // overwrites its value.
                    this[key] = value;
                }

                public int Count { get { return _headers.Count; } }

                public ReadOnlyCollection<string> Keys
                {
                    // Returns a fresh snapshot, so later changes to the collection do not show up
                    // in a list already taken.
                    get { return _headers.Select(X => X.Key).ToList().AsReadOnly(); }
                }

                public string this[int index]
                {
                    // Indexes by arrival position; an index outside 0 to Count-1 throws from the
                    // list.
                    get { return _headers[index].Value; }
                }

                public string this[string key]
                {
                    get
                    {
                        int i = IndexOf(key);
                        return (i < 0) ? null : _headers[i].Value;
                    }
                    set
                    {
                        int i = IndexOf(key);
                        if (i < 0)
                            _headers.Add(new KeyValuePair<string, string>(key, value));
                        else
                            _headers[i] = new KeyValuePair<string, string>(_headers[i].Key, value);
                    }
                }

                int IndexOf(string key)
                {
                    // Linear search, ignoring case, so "Location" and "LOCATION" are the same
                    // header.
                    return _headers.FindIndex(X => string.Equals(X.Key, key, StringComparison.OrdinalIgnoreCase));
                }
            }

            public partial class SsdpPacket
            {
                public SsdpPacket(string[] networkLines)
                {
                    Headers = new SsdpHeaderCollection();
                    // Header and start-line parsing is left to Extend.
                    Extend(networkLines);
                }

                public SsdpPacket(SsdpPacket that)
                {
                    // The copy gets its own header collection, so changing the copy's headers
                    // leaves the source's untouched.
                    Headers = new SsdpHeaderCollection();
                    HttpCommand = that.HttpCommand;
                    HttpTarget = that.HttpTarget;
                    HttpLevel = that.HttpLevel;
                    HttpStatusCode = that.HttpStatusCode;
                    HttpStatusMessage = that.HttpStatusMessage;
                    foreach (string key in that.Keys)
                    {
                        Headers.Add(key, that[key]);
                    }
                }
            }
            #endregion
        }
    }
}
