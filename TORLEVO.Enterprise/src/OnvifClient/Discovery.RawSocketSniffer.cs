/*
 * Defines convenience send overloads and packed wire-header structs for RawSocket, a
 * RawSocketSniffer that keeps one RawSocket channel per local interface endpoint, and static
 * builders for WS-Discovery and SSDP probe messages. A caller adds channels, either explicitly or
 * through AddAllNics, sets filter ports and multicast groups, and then calls
 * BeginRawReceiveMessageFrom to start receiving on every channel. Each channel's RawSocketEvent is
 * routed through OnRawSocketEvent and re-raised as the sniffer's own RawSocketEvent, with the
 * sniffer as sender. The _calledBeginRawReceiveMessageFrom flag lets channels added after
 * receiving has started begin receiving at once, and Close clears that flag. The sniffer's SendRaw
 * fans one packet out to all channels of the matching address family, and the probe builders
 * produce text or UTF-8 bytes that can be passed to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class Discovery
    {
        public partial class RawSocket : Socket
        {

            /// <summary>
            /// Sends the whole array, from offset 0 for packet.Length bytes, by wrapping address
            /// and port in an IPEndPoint and calling the endpoint overload.
            /// </summary>
            public int SendRaw(IPAddress targetAddress, int targetPort, byte[] packet)
            {
                // Checked here so the exception names targetAddress before any endpoint is built.
                if (targetAddress == null) // ignore-check
                {
                    throw new ArgumentNullException("targetAddress");
                }
                return SendRaw(new IPEndPoint(targetAddress, targetPort), packet, 0, packet.Length);
            }
            /// <summary>
            /// Accepts only literal address text and does no name resolution. Text that does not
            /// parse sends nothing and returns 0, so a 0 result can mean either a bad address or an
            /// empty send.
            /// </summary>
            public int SendRaw(string targetAddress, int targetPort, byte[] packet, int offset, int length)
            {
                if (string.IsNullOrEmpty(targetAddress))
                {
                    throw new ArgumentNullException("targetAddress");
                }
                IPAddress ipAddress;
                if (0 < targetAddress.Length && IPAddress.TryParse(targetAddress, out ipAddress))
                {
                    return SendRaw(new IPEndPoint(ipAddress, targetPort), packet, offset, length);
                }
                return 0;
            }
            /// <summary>
            /// Same parsing rule as the overload above, but always sends the full array starting at
            /// offset 0.
            /// </summary>
            public int SendRaw(string targetAddress, int targetPort, byte[] packet)
            {
                if (string.IsNullOrEmpty(targetAddress))
                {
                    throw new ArgumentNullException("targetAddress");
                }
                IPAddress ipAddress;
                if (0 < targetAddress.Length && IPAddress.TryParse(targetAddress, out ipAddress))
                {
                    return SendRaw(new IPEndPoint(ipAddress, targetPort), packet, 0, packet.Length);
                }
                return 0;
            }

            #region generated structs 

            /// <summary>
            /// Pack = 1 with sequential layout removes padding, so the fields sit back to back in
            /// wire order: 6 + 6 + 2 = 14 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct eth_header
            {
                public mac_address dmac;
                public mac_address smac;
                public UInt16      length;
            }

            /// <summary>
            /// Four single-byte octets in memory order, 4 bytes in all. byte1 is the first octet of
            /// the dotted form.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv4_address
            {
                public Byte byte1;
                public Byte byte2;
                public Byte byte3;
                public Byte byte4;
            }

            /// <summary>
            /// The standard IPv4 header packs the version in the high nibble of ver_ihl and the
            /// header length, in 32-bit words, in the low nibble. For example, 0x45 means version 4
            /// with 5 words, or 20 bytes. With op_pad included, this struct spans 24 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv4_header
            {
                public byte         ver_ihl;
                public byte         tos;
                public UInt16       tlen;
                public UInt16       identification;
                public UInt16       flags_fo;
                public byte         ttl;
                public byte         proto;
                public UInt16       crc;
                public ipv4_address saddr;
                public ipv4_address daddr;
                public UInt32       op_pad;
            }

            /// <summary>
            /// Laid out as the 12-byte IPv4 pseudo-header (4 + 4 + 1 + 1 + 2) that the UDP checksum
            /// covers along with the UDP header and payload.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv4_pseudo_header
            {
                public ipv4_address saddr;
                public ipv4_address daddr;
                public byte         zero;
                public byte         proto;
                public UInt16       plen;
            }

            /// <summary>
            /// Eight 16-bit words, giving the 16 bytes of an IPv6 address.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv6_address
            {
                public UInt16 word1;
                public UInt16 word2;
                public UInt16 word3;
                public UInt16 word4;
                public UInt16 word5;
                public UInt16 word6;
                public UInt16 word7;
                public UInt16 word8;
            }

            /// <summary>
            /// next_header and ext_length are the first two bytes of an extension header. The
            /// remaining bytes are held in a separate array referenced by data, not inline.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv6_extension_header
            {
                public byte   next_header;
                public byte   ext_length;
                public byte[] data;
            }

            /// <summary>
            /// The 40-byte fixed IPv6 header (4 + 2 + 1 + 1 + 16 + 16). ver_tc_fl packs the 4-bit
            /// version, the 8-bit traffic class and the 20-bit flow label into one 32-bit field.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv6_header
            {
                public UInt32       ver_tc_fl;
                public UInt16       payload_length;
                public byte         next_header;
                public byte         hop_limit;
                public ipv6_address saddr;
                public ipv6_address daddr;
            }

            /// <summary>
            /// The 40-byte IPv6 pseudo-header used for UDP checksums. pad_next_header carries three
            /// zero bytes followed by the next-header value.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ipv6_pseudo_header
            {
                public ipv6_address saddr;
                public ipv6_address daddr;
                public UInt32       payload_length;
                public UInt32       pad_next_header;
            }

            /// <summary>
            /// Six single-byte fields in transmission order, 6 bytes in all.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct mac_address
            {
                public Byte byte_1;
                public Byte byte_2;
                public Byte byte_3;
                public Byte byte_4;
                public Byte byte_5;
                public Byte byte_6;
            }

            /// <summary>
            /// The 8-byte UDP header: source port, destination port, length and checksum, each 16
            /// bits.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct udp_header
            {
                public UInt16 sport;
                public UInt16 dport;
                public UInt16 len;
                public UInt16 crc;
            }

            #endregion
        }

        /// <summary>
        /// Manage receiving raw UDP datagrams from one (1) or more network interfaces.
        /// </summary>
        public class RawSocketSniffer
        {
            /// <summary>
            /// One RawSocket per local endpoint, kept in insertion order. SendRaw, Close and
            /// BeginRawReceiveMessageFrom all walk this list.
            /// </summary>
            private List<RawSocket> _channels;
            /// <summary>
            /// Set by the first BeginRawReceiveMessageFrom call and cleared by Close. Add reads it
            /// so that a channel added later starts receiving immediately.
            /// </summary>
            private bool            _calledBeginRawReceiveMessageFrom;
            /// <summary>
            /// Handed to each new channel in Add. AddPort and DropPort edit this list in place,
            /// while the FilterPorts setter replaces it and gives each existing channel its own
            /// copy.
            /// </summary>
            private List<int>       _filterPorts;

            /// <summary>
            /// Raised once for every event forwarded from any channel, with this sniffer as the
            /// sender.
            /// </summary>
            public event RawSocketEventHandler RawSocketEvent;

            /// <summary>
            /// No socket is opened here; channels exist only after Add or AddAllNics.
            /// </summary>
            public RawSocketSniffer()
            {
                _channels = new List<RawSocket>();
                _filterPorts = new List<int>();
            }

            /// <summary>
            /// Unsubscribes and closes every channel. A failure on one channel is logged and does
            /// not stop the rest, and only a thread abort is rethrown. Afterwards the list is
            /// emptied and the receive flag is reset, so a later BeginRawReceiveMessageFrom starts
            /// over, and with no channels it first calls AddAllNics.
            /// </summary>
            public void Close()
            {
                foreach (var channel in _channels)
                {
                    // Captured before the try so the log message can name the interface whose
                    // close failed.
                    IPAddress nicIP = (channel.LocalIPEndPoint != null) ? channel.LocalIPEndPoint.Address : null;
                    try
                    {
                        // A new delegate built from the same target and method compares equal to
                        // the one attached in Add, so this removes that subscription.
                        channel.RawSocketEvent -= new RawSocketEventHandler(OnRawSocketEvent);
                        channel.Close();
                    }
                    catch (Exception e)
                    {
                        Dbg.ReportException(e, "RawSocketSniffer.Close() ip= {0}", nicIP);
                        // Every other exception is swallowed after logging, so Close keeps going
                        // through the remaining channels.
                        if (Dbg.ContainsThreadAbortException(e))
                        {
                            throw;
                        }
                    }
                }
                _channels.Clear();
                _calledBeginRawReceiveMessageFrom = false;
            }

            /// <summary>
            /// Returns false for null. Otherwise it matches on address and, unless the port is 0 or
            /// less, on port too.
            /// </summary>
            public bool HasChannel(IPEndPoint nicIPEndPoint)
            {
                if (nicIPEndPoint == null) // ignore-check
                {
                    return false;
                }
                return _hasChannel(nicIPEndPoint);
            }
            /// <summary>
            /// Uses port 0, which _hasChannel treats as a wildcard, so any channel on this address
            /// counts, whatever its port.
            /// </summary>
            public bool HasChannel(IPAddress nicIPAddress)
            {
                if (nicIPAddress == null) // ignore-check
                {
                    return false;
                }
                return _hasChannel(new IPEndPoint(nicIPAddress, 0));
            }
            /// <summary>
            /// Parses the text and checks by address alone, as HasChannel(IPAddress) does. Empty or
            /// unparseable text gives false.
            /// </summary>
            public bool HasChannel(string nicIPAddress, int port)
            {
                IPAddress nic;
                if (!string.IsNullOrEmpty(nicIPAddress) && IPAddress.TryParse(nicIPAddress, out nic))
                {
                    return HasChannel(nic);
                }
                return false;
            }
            /// <summary>
            /// Compares raw address bytes, and a zero result from NetUtilities.CompareByteArray
            /// counts as a match. GetAddressBytes leaves out the IPv6 scope id, so fe80::1%3 and
            /// fe80::1%4 compare equal. An IPv4 address and its IPv6-mapped form differ in byte
            /// length.
            /// </summary>
            private bool _hasChannel(IPEndPoint nicIPEndPoint)
            {
                if (nicIPEndPoint == null) // ignore-check
                {
                    return false;
                }
                if (nicIPEndPoint.Address == null) // ignore-check
                {
                    return false;
                }
                byte[] nicBytes = nicIPEndPoint.Address.GetAddressBytes();
                if (nicBytes == null) // ignore-check
                {
                    return false;
                }
                int port = nicIPEndPoint.Port;
                return (_channels.Any(X => X.LocalIPEndPoint != null && X.LocalIPEndPoint.Address != null && 0 == NetUtilities.CompareByteArray(X.LocalIPEndPoint.Address.GetAddressBytes(), nicBytes) && (0 >= port || X.LocalIPEndPoint.Port == port)));
            }

            /// <summary>
            /// Each read builds a new read-only snapshot of local endpoints. Channels whose
            /// LocalIPEndPoint is null are left out, so the count can be smaller than the number of
            /// channels.
            /// </summary>
            public ReadOnlyCollection<IPEndPoint> Channels
            {
                get
                {
                    List<IPEndPoint> ret = new List<IPEndPoint>();
                    foreach (RawSocket channel in _channels)
                    {
                        IPEndPoint ipep = channel.LocalIPEndPoint;
                        if (ipep != null)
                            ret.Add(ipep);
                    }
                    return ret.AsReadOnly();
                }
            }

            /// <summary>
            /// The getter returns the live list, so editing the result edits _filterPorts directly.
            /// </summary>
            public List<int> FilterPorts
            {
                get
                {
                    return _filterPorts;
                }
                set
                {
                    // Copies value, so later changes to the caller's list do not reach the
                    // sniffer. A null value makes the List constructor throw ArgumentNullException
                    // before any channel is touched.
                    _filterPorts = new List<int>(value);

                    foreach (RawSocket channel in _channels)
                    {
                        // Each channel gets a separate copy, so channels do not share one list
                        // with each other or with the sniffer.
                        channel.FilterPorts = new List<int>(value);
                    }
                }
            }

            /// <summary>
            /// Adds each port that is not already present, which keeps the sniffer's list free of
            /// duplicates from this path. It edits _filterPorts in place and, unlike the
            /// FilterPorts setter, does not touch any channel's FilterPorts. A null array is
            /// ignored.
            /// </summary>
            public void AddPort(params int[] ports)
            {
                if (ports != null) // ignore-check
                {
                    foreach (int port in ports)
                    {
                        if(!_filterPorts.Any(X=>X==port))
                            _filterPorts.Add(port);
                    }
                }
            }

            /// <summary>
            /// Removes one occurrence of each listed port. Ports that are not present are ignored,
            /// and so is a null array. Like AddPort, it changes only the sniffer's own list.
            /// </summary>
            public void DropPort(params int[] ports)
            {
                if (ports != null) // ignore-check
                {
                    foreach (int port in ports)
                    {
                        if (_filterPorts.Any(X=>X==port))
                            _filterPorts.Remove(port);
                    }
                }
            }

            /// <summary>
            /// Returns false without opening anything when _hasChannel finds a match; with port 0,
            /// any channel on the same address is a match. Otherwise it creates the socket,
            /// subscribes, passes the filter ports, appends the channel and returns true. A
            /// SocketException or other failure in the constructor is logged and yields false, with
            /// nothing added.
            /// </summary>
            public bool Add(IPEndPoint nicIPEndPoint)
            {
                if (nicIPEndPoint == null) // ignore-check
                {
                    throw new ArgumentNullException("nicIPEndPoint");
                }
                bool ret = false;
                if (!_hasChannel(nicIPEndPoint))
                {
                    try
                    {
                        RawSocket socket = new RawSocket(nicIPEndPoint);
                        socket.RawSocketEvent += new RawSocketEventHandler(OnRawSocketEvent);
                        socket.FilterPorts     = _filterPorts;
                        _channels.Add(socket);
                        // ret is set before the receive start below, so if
                        // BeginRawReceiveMessageFrom throws, the channel stays in the list and the
                        // method still returns true.
                        ret = true;

                        // Receiving already began for the existing channels, so this late channel
                        // must be started here or it would never deliver events.
                        if (_calledBeginRawReceiveMessageFrom)
                        {
                            socket.BeginRawReceiveMessageFrom();
                        }
                    }
                    catch (SocketException se)
                    {
                        Dbg.ReportException(se, "Add( {0} )", nicIPEndPoint);
                    }
                    catch (Exception e)
                    {
                        Dbg.ReportException(e, "Add( {0} )", nicIPEndPoint);
                        if (Dbg.ContainsThreadAbortException(e))
                        {
                            throw;
                        }
                    }
                }
                return ret;
            }

            /// <summary>
            /// Port 0 is allowed and acts as the wildcard in _hasChannel. Values outside 0 to 65535
            /// throw.
            /// </summary>
            public bool Add(IPAddress nicIPAddress, int port)
            {
                if (nicIPAddress == null) // ignore-check
                {
                    throw new ArgumentNullException("nicIPAddress");
                }
                if (port < 0 || 65535 < port)
                {
                    throw new ArgumentOutOfRangeException("port", port, "If not zero, must be a valid UDP port number.");
                }
                return Add(new IPEndPoint(nicIPAddress, port));
            }
            /// <summary>
            /// Empty text throws, but text that does not parse returns false without calling Add,
            /// because the &amp;&amp; short-circuits.
            /// </summary>
            public bool Add(string nicIPAddress, int port)
            {
                if (string.IsNullOrEmpty(nicIPAddress))
                {
                    throw new ArgumentNullException("nicIPAddress");
                }
                if (port < 0 || 65535 < port)
                {
                    throw new ArgumentOutOfRangeException("port", port, "If not zero, must be a valid UDP port number.");
                }
                IPAddress ipAddress;
                return IPAddress.TryParse(nicIPAddress, out ipAddress) && Add(new IPEndPoint(ipAddress, port));
            }
            /// <summary>
            /// Returns true if at least one endpoint produced a new channel. A null element makes
            /// Add(IPEndPoint) throw ArgumentNullException, which ends the loop.
            /// </summary>
            public bool Add(params IPEndPoint[] nics)
            {
                bool ret = false;
                if (nics != null) // ignore-check
                {
                    foreach (IPEndPoint nic in nics)
                    {
                        if(Add(nic))
                            ret = true;
                    }
                }
                return ret;
            }
            /// <summary>
            /// Each address is added with port 0. A null element makes the IPEndPoint constructor
            /// throw ArgumentNullException.
            /// </summary>
            public bool Add(params IPAddress[] nics)
            {
                bool ret = false;
                if (nics != null) // ignore-check
                {
                    foreach (IPAddress nic in nics)
                    {
                        if(Add(new IPEndPoint(nic, 0)))
                            ret = true;
                    }
                }
                return ret;
            }
            /// <summary>
            /// Unparseable strings, including null elements, are skipped, and TryParse just returns
            /// false for them. If nothing parses, false is returned without any Add. The final call
            /// resolves to the IPAddress[] overload, so each address is added with port 0.
            /// </summary>
            public bool Add(params string[] nics)
            {
                IPAddress ipAddress;
                List<IPAddress> ipl = new List<IPAddress>();
                if (nics != null) // ignore-check
                {
                    foreach (string nic in nics)
                    {
                        if (IPAddress.TryParse(nic, out ipAddress))
                            ipl.Add(ipAddress);
                    }
                }
                return (0 < ipl.Count) && Add(ipl.ToArray());
            }

            /// <summary>
            /// Both a null array and an empty array throw ArgumentNullException. Each address that
            /// passes NetUtilities.IsMulticast is joined on every current channel of the same
            /// address family. Channels added after this call do not receive these memberships from
            /// it.
            /// </summary>
            public void AddMulticast(params IPAddress[] mcastAddress)
            {
                if (mcastAddress == null) // ignore-check
                {
                    throw new ArgumentNullException("mcastAddress", "Must secify a multicast IPAddress to add.");
                }
                if (mcastAddress.Length == 0)
                {
                    throw new ArgumentNullException("mcastAddress", "Must secify at least one multicast IPAddress to add.");
                }
                foreach (IPAddress address in mcastAddress)
                {
                    // A non-multicast entry is logged and skipped, and the remaining entries are
                    // still processed.
                    if (!NetUtilities.IsMulticast(address))
                    {
                        Dbg.ErrorTrace("The mcastAddress {0} must be a multicast IPAddress.", address);
                        continue;
                    }
                    // UDP requires joining the multicast group even to receive unicast packets!

                    foreach (RawSocket channel in _channels)
                    {
                        if (address.AddressFamily == channel.AddressFamily)
                        {
                            channel.AddMulticast(address);
                        }
                    }
                }
            }
            /// <summary>
            /// Parses with NetUtilities.ParseIPAddress, drops entries that yield null, and drops
            /// duplicates, where CompareIPAddress returning 0 counts as a duplicate. If every entry
            /// is dropped, the empty array passed on makes the IPAddress[] overload throw.
            /// </summary>
            public void AddMulticast(params string[] mcastAddress)
            {
                if (mcastAddress == null) // ignore-check
                {
                    throw new ArgumentNullException("mcastAddress", "Must secify a multicast IPAddress to add.");
                }
                if (mcastAddress.Length == 0)
                {
                    throw new ArgumentNullException("mcastAddress", "Must secify at least one multicast IPAddress to add.");
                }
                List<IPAddress> al = new List<IPAddress>();
                foreach (string address in mcastAddress)
                {
                    IPAddress ip = NetUtilities.ParseIPAddress(address);
                    if (ip != null)
                    {
                        if (!al.Any(X => 0 == NetUtilities.CompareIPAddress(X, ip)))
                            al.Add(ip);
                    }
                }
                AddMulticast(al.ToArray());
            }

            public void AddAllNics()
            {
                Dbg.DebugTrace("()");
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                Dbg.DebugTrace("testing {0} interface{1}", interfaces.Length, (1 == interfaces.Length) ? "" : "s");
                for (int ifi = 0; ifi < interfaces.Length; ifi++)
                {
                    // The outer try covers per-interface calls such as GetIPProperties, so one
                    // failing interface is logged and the next is still tried.
                    try
                    {
                        IPInterfaceProperties props = interfaces[ifi].GetIPProperties();

                        var         unicastAddresses    = props.UnicastAddresses;
                        PhysicalAddress physicalAddress = interfaces[ifi].GetPhysicalAddress();
                        var         id                  = interfaces[ifi].Id;
                        var         description         = interfaces[ifi].Description;
                        var         name                = interfaces[ifi].Name;

                        for (int ai = 0; ai < props.UnicastAddresses.Count; ai++)
                        {
                            // The inner try isolates each address, so a failure on one address
                            // does not skip the other addresses of the same interface.
                            try
                            {
                                IPAddress ip = props.UnicastAddresses[ai].Address;
                                if (ip == null)
                                {
                                    Dbg.ErrorTrace("NULL == interface[{0}].UnicastAddresses[{1}]", ifi, ai);
                                    continue;
                                }
                                if (AddressFamily.InterNetwork != ip.AddressFamily && AddressFamily.InterNetworkV6 != ip.AddressFamily)
                                {
                                    continue;
                                }
                                // The interface state is checked for each address, so a down
                                // interface contributes no channels.
                                if (OperationalStatus.Up != interfaces[ifi].OperationalStatus)
                                {
                                    continue;
                                }
                                if (NetworkInterfaceType.Loopback == interfaces[ifi].NetworkInterfaceType)
                                {
                                    continue;
                                }
                                // IPv6 addresses are kept only when they are link-local. Global
                                // and other IPv6 scopes are skipped.
                                if (AddressFamily.InterNetworkV6 == ip.AddressFamily && ! ip.IsIPv6LinkLocal)
                                {
                                    continue;
                                }
                                // Checks by address only, so an existing channel on this address,
                                // on any port, prevents a second one. Add(ip) resolves to the
                                // params IPAddress[] overload, which uses port 0.
                                if (!HasChannel(ip))
                                {
                                    Add(ip);
                                }
                            }
                            catch (Exception e)
                            {
                                Dbg.ReportException(e, "processing interface[{0}].UnicastAddresses[{1}]", ifi, ai);
                                if (Dbg.ContainsThreadAbortException(e))
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Dbg.ReportException(e, "processing interface[{0}]", ifi);
                        if (Dbg.ContainsThreadAbortException(e))
                        {
                            throw;
                        }
                    }
                }
                Dbg.DebugTrace("() added {0} channel{1}", _channels.Count, (1 == _channels.Count) ? "" : "s");
            }

            /// <summary>
            /// Matching requires equal address bytes and an equal port. Unlike _hasChannel, port 0
            /// is not a wildcard here, so Remove(ip, 0) removes only a channel whose local port is
            /// 0. At most one channel is removed, and a null endpoint is logged and ignored.
            /// </summary>
            public void Remove(IPEndPoint nicIPEndPoint)
            {
                if (nicIPEndPoint == null) // ignore-check
                {
                    Dbg.ErrorTrace("( (IPEndPoint) null )");
                    return;
                }
                byte[] nicBytes = nicIPEndPoint.Address.GetAddressBytes();
                foreach (RawSocket channel in _channels)
                {
                    if (channel.LocalIPEndPoint != null && 0 == NetUtilities.CompareByteArray(channel.LocalIPEndPoint.Address.GetAddressBytes(), nicBytes) && channel.LocalIPEndPoint.Port == nicIPEndPoint.Port)
                    {
                        // The channel leaves the list before it is closed, so even if Close
                        // throws, the list no longer holds it.
                        _channels.Remove(channel);
                        try
                        {
                            channel.RawSocketEvent -= new RawSocketEventHandler(OnRawSocketEvent);
                            channel.Close();
                        }
                        catch (Exception e)
                        {
                            Dbg.ReportException(e, "RawSocketSniffer.Remove( {0} ).Close()", nicIPEndPoint);
                            if (Dbg.ContainsThreadAbortException(e))
                            {
                                throw;
                            }
                        }
                        // Stopping here is required: the list was just modified inside its own
                        // foreach, and moving to the next element would throw
                        // InvalidOperationException.
                        break;
                    }
                }
            }
            /// <summary>
            /// A null address is logged and ignored instead of throwing, unlike the Add overloads.
            /// </summary>
            public void Remove(IPAddress nicIPAddress, int port)
            {
                if (nicIPAddress == null) // ignore-check
                {
                    Dbg.ErrorTrace("( (IPAddress) null, {0} )", port);
                    return;
                }
                Remove(new IPEndPoint(nicIPAddress, port));
            }
            /// <summary>
            /// Empty text is logged. Text that does not parse is silently ignored.
            /// </summary>
            public void Remove(string nicIPAddress, int port)
            {
                if (string.IsNullOrEmpty(nicIPAddress)) // ignore-check
                {
                    Dbg.ErrorTrace("( (String) null, {0} )", port);
                    return;
                }
                IPAddress ipAddress;
                if (IPAddress.TryParse(nicIPAddress, out ipAddress))
                {
                    Remove(new IPEndPoint(ipAddress, port));
                }
            }
            /// <summary>
            /// Each address is matched with port 0, and since Remove does exact port matching, only
            /// channels whose local port is 0 are removed. A null element makes the IPEndPoint
            /// constructor throw.
            /// </summary>
            public void Remove(params IPAddress[] nicArray)
            {
                if (nicArray != null) // ignore-check
                {
                    foreach (var nic in nicArray)
                    {
                        Remove(new IPEndPoint(nic, 0));
                    }
                }
            }
            /// <summary>
            /// Unparseable entries are skipped. Parsed ones are removed with port 0, under the same
            /// exact-port rule as above.
            /// </summary>
            public void Remove(params string[] nicArray)
            {
                if (nicArray != null) // ignore-check
                {
                    IPAddress ipAddress;
                    foreach (var nic in nicArray)
                    {
                        if (IPAddress.TryParse(nic, out ipAddress))
                        {
                            Remove(new IPEndPoint(ipAddress, 0));
                        }
                    }
                }
            }

            /// <summary>
            /// Sends the slice to every channel whose local address family matches the target, or
            /// whose LocalIPEndPoint is null, and returns the largest count any channel reported.
            /// It returns 0 when no channel sent anything or all of them failed. A failing channel
            /// is logged and the rest still send.
            /// </summary>
            public int SendRaw(IPEndPoint targetEndPoint, byte[] packet, int offset, int length)
            {
                if (targetEndPoint == null) // ignore-check
                {
                    throw new ArgumentNullException("targetEndPoint");
                }
                if (packet == null) // ignore-check
                {
                    throw new ArgumentNullException("packet");
                }
                // offset may equal packet.Length, which allows an empty send when length is 0.
                if (offset < 0 || packet.Length < offset) // ignore-check
                {
                    throw new ArgumentOutOfRangeException("offset", offset, "Starting offset must be within the packet.");
                }
                // Example: with a 100-byte packet, offset 90 and length 10 pass, while length 11
                // throws because 90 + 11 exceeds 100.
                if (length < 0 || packet.Length < (offset+length)) // ignore-check
                {
                    throw new ArgumentOutOfRangeException("length", length, "Starting offset plus length must be within the packet.");
                }

                int highest = 0;
                int returned = 0;
                foreach (RawSocket channel in _channels)
                {
                    try
                    {
                        // Reset for each channel so that a skipped or failing channel contributes
                        // 0 and not the previous channel's count.
                        returned = 0;
                        if (null == channel.LocalIPEndPoint || targetEndPoint.AddressFamily == channel.LocalIPEndPoint.AddressFamily)
                        {
                            returned = channel.SendRaw(targetEndPoint, packet, offset, length);
                        }
                    }
                    catch (SocketException se)
                    {
                        Dbg.ReportException(se, "to: {0} from: {1}", targetEndPoint, channel.LocalIPEndPoint);
                    }
                    catch (Exception e)
                    {
                        Dbg.ReportException(e, "to: {0} from: {1}", targetEndPoint, channel.LocalIPEndPoint);
                        if (Dbg.ContainsThreadAbortException(e))
                        {
                            throw;
                        }
                    }
                    // Example: channels reporting 120, 0 and 120 bytes give a result of 120, not
                    // 240.
                    if (highest < returned)
                    {
                        highest = returned;
                    }
                }
                return highest;
            }
            /// <summary>
            /// Sends the whole array. The null check comes first because packet.Length is read
            /// before the main overload could validate it.
            /// </summary>
            public int SendRaw(IPEndPoint targetEndPoint, byte[] packet)
            {
                if (packet == null) // ignore-check
                {
                    throw new ArgumentNullException("packet");
                }
                return SendRaw(targetEndPoint, packet, 0, packet.Length);
            }

            /// <summary>
            /// A null targetAddress makes the IPEndPoint constructor throw ArgumentNullException
            /// before the main overload's own checks run.
            /// </summary>
            public int SendRaw(IPAddress targetAddress, int targetPort, byte[] packet, int offset, int length)
            {
                return SendRaw(new IPEndPoint(targetAddress, targetPort), packet, offset, length);
            }

            /// <summary>
            /// Sends the whole array. packet is checked before packet.Length is read.
            /// </summary>
            public int SendRaw(IPAddress targetAddress, int targetPort, byte[] packet)
            {
                if (packet == null) // ignore-check
                {
                    throw new ArgumentNullException("packet");
                }
                return SendRaw(new IPEndPoint(targetAddress, targetPort), packet, 0, packet.Length);
            }

            /// <summary>
            /// Empty text throws, while text that does not parse returns 0 with nothing sent,
            /// matching the RawSocket string overloads.
            /// </summary>
            public int SendRaw(string targetAddress, int targetPort, byte[] packet, int offset, int length)
            {
                if (string.IsNullOrEmpty(targetAddress))
                {
                    throw new ArgumentNullException("targetAddress");
                }
                IPAddress ipAddress;
                if (IPAddress.TryParse(targetAddress, out ipAddress))
                {
                    return SendRaw(new IPEndPoint(ipAddress, targetPort), packet, offset, length);
                }
                return 0;
            }

            /// <summary>
            /// Same parsing rule as the previous overload, with the whole array sent from offset 0.
            /// </summary>
            public int SendRaw(string targetAddress, int targetPort, byte[] packet)
            {
                if (string.IsNullOrEmpty(targetAddress))
                {
                    throw new ArgumentNullException("targetAddress");
                }
                if (packet == null) // ignore-check
                {
                    throw new ArgumentNullException("packet");
                }
                IPAddress ipAddress;
                if (IPAddress.TryParse(targetAddress, out ipAddress))
                {
                    return SendRaw(new IPEndPoint(ipAddress, targetPort), packet, 0, packet.Length);
                }
                return 0;
            }
            /// <summary>
            /// With no channels, AddAllNics runs first. The flag makes repeat calls do nothing. If
            /// AddAllNics finds nothing, the flag is still set, and later Add calls start each new
            /// channel themselves.
            /// </summary>
            public void BeginRawReceiveMessageFrom()
            {
                if (_channels.Count == 0)
                {
                    AddAllNics();
                }
                if (!_calledBeginRawReceiveMessageFrom)
                {
                    _calledBeginRawReceiveMessageFrom = true;
                    foreach (RawSocket channel in _channels)
                    {
                        channel.BeginRawReceiveMessageFrom();
                    }
                }
            }

            private void OnRawSocketEvent(object sender, RawSocketEventArgs args)
            {
                // Copied to a local so the null check and the invoke use the same delegate, even
                // if a subscriber detaches in between.
                RawSocketEventHandler handler = this.RawSocketEvent;
                if (handler != null)
                {
                    // The channel's sender is replaced by the sniffer, so subscribers cannot tell
                    // which channel delivered the event except through the endpoints in args.
                    handler(this, args);
                }
                else
                {
                    // With no subscriber, the event is dropped and its endpoints and packet
                    // section lengths are logged as a warning.
                    Dbg.WarningTrace("lost: ( {0}, [ {1}, {2}, {3}, [].Offset={4}, [].Length={5}, {6}, {7}, {8}, {9} ] )", sender,
                        args.LocalIPEndPoint, args.RemoteIPEndPoint, args.TargetIPEndPoint,
                        args.RawSocketPacket.RawDataOffset, args.RawSocketPacket.RawDataLength,
                        args.RawSocketPacket.EthernetHeaderLength, args.RawSocketPacket.IPHeaderLength,
                        args.RawSocketPacket.UDPHeaderLength, args.RawSocketPacket.PayloadLength);
                }
            }
        }

        /// <summary>
        /// Holds the WS-Discovery multicast port and groups and builds Probe and Resolve SOAP
        /// envelopes.
        /// </summary>
        public static class WsDiscoveryProbe
        {
            public static readonly int       MulticastPort        = 3702;
            public static readonly IPAddress MulticastIPv4Address = IPAddress.Parse("239.255.255.250");
            public static readonly IPAddress MulticastIPv6Address = IPAddress.Parse("[FF02::C]");

            public static IPEndPoint MulticastTarget(IPAddress localIP)
            {
                return new IPEndPoint((NetUtilities.IsIPv6(localIP)) ? MulticastIPv6Address : MulticastIPv4Address, MulticastPort);
            }

            /// <summary>
            /// Convenience form that discards the generated message id, so replies cannot be
            /// matched by id.
            /// </summary>
            public static string BuildProbe(WsDiscoveryProbeStyle style)
            {
                string message;
                Guid messageId;
                BuildProbe(style, out message, out messageId);
                return message;
            }
            /// <summary>
            /// Each call draws a new GUID, so repeated probes carry distinct MessageIDs. A caller
            /// that keeps messageId can match replies, which refer to it through WS-Addressing
            /// RelatesTo.
            /// </summary>
            public static void BuildProbe(WsDiscoveryProbeStyle style, out string message, out Guid messageId)
            {
                messageId = Guid.NewGuid();
                message = string.Empty;

                message += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";
                message += "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"";
                message += " xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"";
                message += " xmlns:d5=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\"";
                message += " xmlns:d8=\"http://schemas.microsoft.com/ws/2008/06/discovery\"";
                message += " xmlns:d6=\"http://schemas.xmlsoap.org/ws/2006/02/devprof\"";
                message += " xmlns:wd=\"http://www.onvif.org/ver10/device/wsdl\"";
                message += " xmlns:wn=\"http://www.onvif.org/ver10/network/wsdl\"";
                message += ">";
                message += "<s:Header>";

                message += "<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action>";
                // Written with a "uuid:" prefix, whereas BuildResolve uses "urn:uuid:".
                message += "<a:MessageID>uuid:" + messageId.ToString() + "</a:MessageID>";
                message += "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo>";
                message += "<a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>";
                message += "</s:Header>";
                message += "<s:Body>";
                message += "<d5:Probe>";
                // An unknown style is logged and leaves the Probe element empty, which gives the
                // same output as CriteriaEmpty. CriteriaTime adds a d8 Duration of PT5S, an ISO
                // 8601 span of five seconds, and the other cases add a Types filter.
                switch (style)
                {
                    default:
                        Dbg.ErrorTrace("( {0} ) unknown WsDiscoveryProbeStyle", style);
                        break;
                    case WsDiscoveryProbeStyle.CriteriaTime:
                        message += "<d8:Duration>PT5S</d8:Duration>";
                        break;
                    case WsDiscoveryProbeStyle.CriteriaDevprofDevice:
                        message += "<d5:Types>d6:Device</d5:Types>";
                        break;
                    case WsDiscoveryProbeStyle.CriteriaOnvifDevice:
                        message += "<d5:Types>wd:Device</d5:Types>";
                        break;
                    case WsDiscoveryProbeStyle.CriteriaOnvifNetworkVideoTransmitter:
                        message += "<d5:Types>wn:NetworkVideoTransmitter</d5:Types>";
                        break;
                    case WsDiscoveryProbeStyle.CriteriaEmpty:
                        break;
                }
                message += "</d5:Probe>";
                message += "</s:Body>";
                message += "</s:Envelope>";
            }
            /// <summary>
            /// Encodes a fresh Probe as UTF-8. Its message id is not returned.
            /// </summary>
            public static byte[] BuildProbePacket(WsDiscoveryProbeStyle style)
            {
                return Encoding.UTF8.GetBytes(BuildProbe(style));
            }

            /// <summary>
            /// Convenience form that discards the generated message id.
            /// </summary>
            public static string BuildResolve(string urnuuid)
            {
                string message;
                Guid messageId;
                BuildResolve(urnuuid, out message, out messageId);
                return message;
            }
            /// <summary>
            /// urnuuid is inserted verbatim with no XML escaping, so it must already be valid
            /// element text; a &lt; or &amp; in it would break the envelope.
            /// </summary>
            public static void BuildResolve(string urnuuid, out string message, out Guid messageId)
            {
                messageId = Guid.NewGuid();
                message = string.Empty;
                message += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";
                message += "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"";
                message += " xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"";
                message += " xmlns:d5=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\"";
                message += " xmlns:d8=\"http://schemas.microsoft.com/ws/2008/06/discovery\"";
                message += " xmlns:d6=\"http://schemas.xmlsoap.org/ws/2006/02/devprof\"";
                message += " xmlns:w=\"http://www.onvif.org/ver10/device/wsdl\"";
                message += ">";
                message += "<s:Header>";

                // The Action header here has mustUnderstand="0", while the Probe's Action uses
                // "1".
                message += "<a:Action s:mustUnderstand=\"0\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Resolve</a:Action>";
                message += "<a:MessageID>urn:uuid:" + messageId.ToString() + "</a:MessageID>";
                message += "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo>";
                message += "<a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>";
                message += "</s:Header>";
                message += "<s:Body>";
                message += "<d5:Resolve>";
                message += "<a:EndpointReference>";
                message +=   "<a:Address>";
                message +=     urnuuid;
                message +=   "</a:Address>";
                message += "</a:EndpointReference>";
                message += "</d5:Resolve>";
                message += "</s:Body>";
                message += "</s:Envelope>";
            }
            /// <summary>
            /// Encodes a fresh Resolve as UTF-8. Its message id is not returned.
            /// </summary>
            public static byte[] BuildResolvePacket(string urnuuid)
            {
                return Encoding.UTF8.GetBytes(BuildResolve(urnuuid));
            }
        }



        public static class ScanportProbe
        {
            public static readonly int       ScanportBroadcastPort = 8992;
            public static readonly IPAddress ScanportBroadcastAddress = IPAddress.Broadcast;

            public static readonly Byte[] ScanportBroadcastMessage = new Byte[] { 0x55, 0xAA, 0x00, 0x00 };

            public static readonly int   ScanportResponseLength = 88;
        }

        /// <summary>
        /// Holds the SSDP multicast port and groups and builds M-SEARCH requests.
        /// </summary>
        public static class SsdpProbe
        {
            public static readonly int       MulticastPort           = 1900;
            public static readonly IPAddress MulticastIPv4Address    = IPAddress.Parse("239.255.255.250");
            public static readonly IPAddress MulticastIPv6Address    = IPAddress.Parse("[FF02::C]"); // OK - IPv6 "link-local/site-local/private"

            public static IPEndPoint MulticastTarget(IPAddress localIP)
            {
                return new IPEndPoint((NetUtilities.IsIPv6(localIP)) ? MulticastIPv6Address : MulticastIPv4Address, MulticastPort);
            }

            /// <summary>
            /// The search target ssdp:all asks every device and service to respond.
            /// </summary>
            public static string BuildProbe(IPEndPoint remoteEP)
            {
                return BuildPacket("ssdp:all", remoteEP);
            }

            public static string BuildPacket(string searchTarget, IPEndPoint remoteEP)
            {
                string message  = string.Empty;
                string CRLF     = "\r\n";
                message         += "M-SEARCH * HTTP/1.1" + CRLF;
                message         += "HOST:" +remoteEP.ToString()+ CRLF;
                message         += "MAN:\"ssdp:discover\"" + CRLF;
                message         += "MX:3" + CRLF;
                message         += "ST:" +searchTarget+ CRLF;
                message         += "User-Agent:" +UserAgent+ CRLF;
                message         += CRLF;

                return message;
            }

            /// <summary>
            /// Encodes the M-SEARCH text as UTF-8 bytes ready for sending.
            /// </summary>
            public static byte[] BuildProbePacket(string searchTarget, IPEndPoint remoteEP)
            {
                string message = BuildPacket(searchTarget, remoteEP);
                return Encoding.UTF8.GetBytes(message);
            }

            /// <summary>
            /// Cache for UserAgent, filled on the first read and reused afterwards.
            /// </summary>
            static string _userAgent = null;
            public static string UserAgent
            {
                get
                {
                    if (string.IsNullOrEmpty(_userAgent))
                    {
                        System.Reflection.Assembly appAssembly = System.Reflection.Assembly.GetEntryAssembly();
                        // GetEntryAssembly can return null, for example when the process was
                        // started by unmanaged code. In that case a fixed product token is used.
                        if (null == appAssembly)
                        {
                            _userAgent = Utilities.OSNameAndVersion + " UPnP/1.1 torlevo-discovery/1.0";
                            return _userAgent;
                        }
                        System.Reflection.AssemblyName assemblyName = appAssembly.GetName();
                        string inspected = string.Format("{0}/{1}.{2}", assemblyName.Name.Replace(" ", ""), assemblyName.Version.Major, assemblyName.Version.Minor);
                        _userAgent = Utilities.OSNameAndVersion + " UPnP/1.1 " + inspected;
                    }
                    return _userAgent;
                }
            }
        }
    }
}
