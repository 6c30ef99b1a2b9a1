/*
 * Discovery traffic is sent and heard over plain UDP sockets, one per local NIC address, each read
 * by its own background thread that turns every datagram into a UdpSnifferEvent. All channels live
 * in _channels, and _sync guards it together with _started; FindOrOpenNic and OpenPort expect the
 * caller to hold that lock. TrySend opens a NIC channel on first use, so sending works before
 * Start. UdpSnifferFilteredByPort adds shared listeners on fixed ports, and their datagrams are
 * credited to a NIC by matching the sender's address. Stop closes every socket and lets Start run
 * again later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class Discovery
    {
        /// <summary>
        /// Sends discovery datagrams from a chosen local NIC and raises UdpSnifferEvent for every
        /// datagram that comes back to it.
        /// Mono: Socket.ReceiveMessageFrom is not implemented and IPv6 raw sockets cannot be
        /// created, so instead of promiscuous raw sockets the sniffer keeps one plain UDP socket
        /// bound to each NIC address (it hears the replies sent to its own port);
        /// UdpSnifferFilteredByPort adds sockets on the discovery ports.
        /// </summary>
        public class UdpSniffer : IDisposable
        {
            /// <summary>
            /// Holds one socket and its receive-thread state; the thread reads Closed, so it must
            /// be set before the socket is closed.
            /// </summary>
            protected class Channel
            {
                public Socket Socket;
                public NicInfoSummary Nic;          // null for a port listener
                public IPAddress Address;           // NIC address, or the group a port listener joined
                public int Port;
                public volatile bool Closed;
            }

            protected readonly object _sync = new object();
            protected readonly List<Channel> _channels = new List<Channel>();
            /// <summary>
            /// True between Start and Stop; UdpSnifferFilteredByPort.AddPort uses it to decide
            /// whether to open a port immediately.
            /// </summary>
            protected bool _started;

            public event UdpSnifferEventHandler UdpSnifferEvent;

            /// <summary>TTL of unicast and multicast sends; 0 keeps the system default.</summary>
            public int DefaultTTL { get; set; }

            public bool IsDisposed { get; private set; }

            /// <summary>Opens a channel on every useful local NIC.</summary>
            public virtual void Start()
            {
                lock (_sync)
                {
                    // A repeated Start opens nothing, because a NIC channel is only created once
                    // per address.
                    if (_started)
                        return;
                    _started = true;
                    foreach (NicInfoSummary nic in ArpUtilities.AllUsefulNicInfo)
                    {
                        // A failure on one NIC is reported and the loop moves on to the next, so
                        // one bad adapter does not block the others.
                        try
                        {
                            FindOrOpenNic(nic.IPAddress);
                        }
                        catch (Exception e)
                        {
                            Dbg.ReportException(e, "UdpSniffer.Start: {0}", nic.IPAddress);
                            if (Dbg.ContainsThreadAbortException(e))
                                throw;
                        }
                    }
                }
            }

            public virtual void Stop()
            {
                lock (_sync)
                {
                    foreach (Channel channel in _channels)
                    {
                        // Closed is set before Close so the receive thread treats the resulting
                        // exception from ReceiveFrom as a normal exit rather than an error.
                        channel.Closed = true;
                        channel.Socket.Close();
                    }
                    // Clearing the list allows Start to open fresh channels later.
                    _channels.Clear();
                    _started = false;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public virtual void Dispose(bool safeToDisposeManaged)
            {
                if (IsDisposed)
                    return;
                IsDisposed = true;
                if (safeToDisposeManaged)
                {
                    // Stop closes the sockets, and clearing the event releases subscribers; a
                    // second Dispose returns at the IsDisposed check.
                    Stop();
                    UdpSnifferEvent = null;
                }
            }

            /// <summary>
            /// Sends payload from the NIC localNic (its channel is opened if needed) to target.
            /// ttl above 0 overrides DefaultTTL for this send. Errors are returned in ex, not thrown.
            /// </summary>
            public bool TrySend(byte[] payload, IPAddress localNic, IPEndPoint target, out int sent, out Exception ex, int ttl = 0)
            {
                sent = 0;
                ex = null;
                try
                {
                    Channel channel;
                    // Only the lookup or open runs under the lock; the send itself runs outside
                    // it, so sends do not block Start, Stop or NicThatSees.
                    lock (_sync)
                    {
                        channel = FindOrOpenNic(localNic);
                    }
                    if (0 < ttl)
                        SetTtl(channel.Socket, ttl);
                    try
                    {
                        sent = channel.Socket.SendTo(payload, target);
                    }
                    finally
                    {
                        // The per-send TTL is reset in finally so the override does not outlast
                        // this call even when SendTo throws.
                        if (0 < ttl)
                            SetTtl(channel.Socket, DefaultTTL);
                    }
                }
                catch (Exception e)
                {
                    ex = e;
                    if (Dbg.ContainsThreadAbortException(e))
                        throw;
                }
                // Success needs no exception, a non-null payload and every byte sent; for example,
                // a 100-byte payload with SendTo returning 100 gives true.
                return null == ex && null != payload && sent == payload.Length;
            }

            /// <summary>Caller holds _sync.</summary>
            private Channel FindOrOpenNic(IPAddress nicAddress)
            {
                if (null == nicAddress)
                    throw new ArgumentNullException("nicAddress");
                // Only NIC channels are searched, because a port listener's Address holds its
                // multicast group rather than a NIC address.
                Channel channel = _channels.FirstOrDefault(X => null != X.Nic && 0 == NetUtilities.CompareIPAddress(X.Address, nicAddress));
                if (null != channel)
                    return channel;

                NicInfoSummary nic = ArpUtilities.GetNicInfo(nicAddress) ?? ArpUtilities.GetRawNicInfo(nicAddress);
                if (null == nic)
                    throw new ArgumentOutOfRangeException("nicAddress", nicAddress, "Not the address of a local NIC.");

                Socket socket = new Socket(nic.IPAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    socket.EnableBroadcast = true;
                    // Port 0 lets the system pick a free port; the chosen port is read back from
                    // LocalEndPoint when the Channel is built.
                    socket.Bind(new IPEndPoint(nic.IPAddress, 0));
                    // IPv4 selects the outgoing multicast interface by address bytes, while IPv6
                    // selects it by interface index, taken here from the address ScopeId.
                    if (AddressFamily.InterNetwork == socket.AddressFamily)
                        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, nic.IPAddress.GetAddressBytes());
                    else
                        socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, (int)nic.IPAddress.ScopeId);
                    SetTtl(socket, DefaultTTL);
                }
                catch
                {
                    // The socket is closed before the exception is rethrown, so a failed setup
                    // leaves no open socket and adds no channel.
                    socket.Close();
                    throw;
                }
                channel = new Channel { Socket = socket, Nic = nic, Address = nic.IPAddress, Port = ((IPEndPoint)socket.LocalEndPoint).Port };
                StartReceiving(channel);
                Dbg.DebugTrace("channel {0} on NIC[{1}]", socket.LocalEndPoint, nic.Index);
                return channel;
            }

            /// <summary>
            /// Opens, per address family of the open NIC channels, a socket on port that joins the
            /// WS-Discovery/SSDP group on each of those NICs and also hears broadcasts. Caller holds _sync.
            /// </summary>
            protected void OpenPort(int port)
            {
                // Listener families come from the NIC channels already open, so this does nothing
                // until Start or TrySend has opened at least one NIC.
                foreach (AddressFamily family in _channels.Where(X => null != X.Nic).Select(X => X.Address.AddressFamily).Distinct().ToList())
                {
                    bool v4 = AddressFamily.InterNetwork == family;
                    IPAddress group = v4 ? WsDiscoveryProbe.MulticastIPv4Address : WsDiscoveryProbe.MulticastIPv6Address;
                    // One listener per port and family is enough, and this check lets Start call
                    // OpenPort again without duplicating sockets.
                    if (_channels.Any(X => null == X.Nic && X.Port == port && X.Address.AddressFamily == family))
                        continue;

                    Socket socket = new Socket(family, SocketType.Dgram, ProtocolType.Udp);
                    try
                    {
                        // ReuseAddress is set before Bind so several sockets can share the
                        // discovery port on the wildcard address.
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        socket.EnableBroadcast = true;
                        if (!v4)
                            socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
                        socket.Bind(new IPEndPoint(v4 ? IPAddress.Any : IPAddress.IPv6Any, port));
                        foreach (Channel nic in _channels.Where(X => null != X.Nic && X.Address.AddressFamily == family).ToList())
                        {
                            // A failed join on one NIC is only reported; the socket still keeps
                            // its other memberships and still hears broadcasts.
                            try
                            {
                                if (v4)
                                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, nic.Address));
                                else
                                    socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(group, nic.Address.ScopeId));
                            }
                            catch (SocketException se)
                            {
                                Dbg.ReportException(se, "AddMembership( {0} ) on {1}", group, nic.Address);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        socket.Close();
                        Dbg.ReportException(e, "OpenPort( {0} ) {1}", port, family);
                        if (Dbg.ContainsThreadAbortException(e))
                            throw;
                        continue;
                    }
                    // Nic stays null, which marks this channel as a port listener for
                    // FindOrOpenNic, NicThatSees and Raise.
                    Channel channel = new Channel { Socket = socket, Address = group, Port = port };
                    StartReceiving(channel);
                    Dbg.DebugTrace("listening on {0} for {1}", socket.LocalEndPoint, group);
                }
            }

            private void StartReceiving(Channel channel)
            {
                // The channel is added to the list before its thread starts, so Stop can always
                // find and close it.
                _channels.Add(channel);
                Thread thread = new Thread(ReceiveLoop);
                // Background threads do not keep the process alive if Stop is never called.
                thread.IsBackground = true;
                thread.Name = "UdpSniffer " + channel.Socket.LocalEndPoint;
                thread.Start(channel);
            }

            private void ReceiveLoop(object state)
            {
                Channel channel = (Channel)state;
                // 65536 bytes holds any UDP datagram, so no payload is cut short.
                byte[] buffer = new byte[65536];
                bool v4 = AddressFamily.InterNetwork == channel.Socket.AddressFamily;
                while (!channel.Closed)
                {
                    // The endpoint is reset on every pass to a wildcard of the socket's own
                    // family, because ReceiveFrom overwrites it with the sender.
                    EndPoint remote = new IPEndPoint(v4 ? IPAddress.Any : IPAddress.IPv6Any, 0);
                    int length;
                    try
                    {
                        length = channel.Socket.ReceiveFrom(buffer, ref remote);
                    }
                    catch (Exception e)
                    {
                        // After Stop, the blocked receive fails and the thread ends here; any
                        // other receive error is traced and the loop keeps reading.
                        if (channel.Closed || e is ObjectDisposedException)
                            return;
                        Dbg.DebugTrace("{0} on {1}: {2}", e.GetType().Name, channel.Address, e.Message);
                        if (Dbg.ContainsThreadAbortException(e))
                            throw;
                        continue;
                    }
                    try
                    {
                        // Only the first length bytes are passed on, because the buffer is reused
                        // for the next datagram.
                        Raise(channel, (IPEndPoint)remote, Utilities.Slice(buffer, 0, length));
                    }
                    catch (Exception e)
                    {
                        // A subscriber's exception is reported and swallowed so the receive thread
                        // keeps running.
                        Dbg.ReportException(e, "UdpSnifferEvent from {0}", remote);
                        if (Dbg.ContainsThreadAbortException(e))
                            throw;
                    }
                }
            }

            private void Raise(Channel channel, IPEndPoint sender, byte[] payload)
            {
                // A port listener does not know which NIC the datagram arrived on, so the NIC is
                // inferred from the sender address.
                Channel nic = (null != channel.Nic) ? channel : NicThatSees(sender.Address);
                if (null == nic)
                {
                    Dbg.DebugTrace("no NIC can see {0}, dropping {1} bytes on port {2}", sender, payload.Length, channel.Port);
                    return;
                }

                // The handler is copied once so Dispose clearing the event cannot make it null
                // between the check and the call.
                UdpSnifferEventHandler handler = UdpSnifferEvent;
                if (null == handler)
                    return;

                UdpSnifferEventArgs args = new UdpSnifferEventArgs();
                args.LocalNicIPAddress = nic.Address;
                args.LocalNicInterfaceIndex = nic.Nic.Index;
                args.SenderIPEndPoint = sender;
                // Plain sockets do not report the destination address: a NIC channel stands for
                // its own address, a port listener for the group it joined.
                args.TargetIPEndPoint = new IPEndPoint(channel.Address, channel.Port);
                args.Payload = payload;
                args.IpProtocolType = (AddressFamily.InterNetwork == sender.AddressFamily) ? ProtocolType.IP : ProtocolType.IPv6;
                args.ProtocolType = ProtocolType.Udp;
                handler(this, args);
            }

            /// <summary>
            /// The NIC channel a sender on a shared port socket was heard through: the NIC that has
            /// the sender's address (own packets), else the first whose subnet (or IPv6 scope)
            /// holds it, else the only NIC of the sender's family.
            /// </summary>
            private Channel NicThatSees(IPAddress sender)
            {
                // The lock is needed because this runs on a receive thread while other threads may
                // add or remove channels.
                lock (_sync)
                {
                    List<Channel> nics = _channels.Where(X => null != X.Nic && X.Address.AddressFamily == sender.AddressFamily).ToList();
                    return nics.FirstOrDefault(X => 0 == NetUtilities.CompareIPAddress(X.Address, sender))
                        ?? nics.FirstOrDefault(X => X.Nic.CanSee(sender))
                        ?? ((1 == nics.Count) ? nics[0] : null);
                }
            }

            private static void SetTtl(Socket socket, int ttl)
            {
                // A TTL of 0 or below leaves the socket's current values unchanged, which is how
                // DefaultTTL 0 keeps the system default.
                if (ttl <= 0)
                    return;
                SocketOptionLevel level = (AddressFamily.InterNetwork == socket.AddressFamily) ? SocketOptionLevel.IP : SocketOptionLevel.IPv6;
                // Both the multicast TTL and the unicast Ttl are set, so unicast and multicast
                // sends use the same hop limit.
                socket.SetSocketOption(level, SocketOptionName.MulticastTimeToLive, ttl);
                socket.Ttl = (short)ttl;
            }
        }

        /// <summary>
        /// A UdpSniffer that also listens on the given discovery ports (3702 WS-Discovery, 8992
        /// Scanport, 8848 MESSOA, 12345 Mango, 1900 SSDP) of every NIC it has a channel on.
        /// </summary>
        public class UdpSnifferFilteredByPort : UdpSniffer
        {
            /// <summary>
            /// Ports are kept so Start can open them, and duplicates are rejected in AddPort.
            /// </summary>
            private readonly List<int> _ports = new List<int>();

            public void AddPort(int port)
            {
                lock (_sync)
                {
                    if (_ports.Contains(port))
                        return;
                    _ports.Add(port);
                    // Before Start, the port is only recorded; after Start, it is opened at once
                    // for the families already open.
                    if (_started)
                        OpenPort(port);
                }
            }

            public override void Start()
            {
                // base.Start must run first, because OpenPort takes its families and group
                // memberships from the NIC channels that Start opens.
                base.Start();
                lock (_sync)
                {
                    foreach (int port in _ports)
                    {
                        OpenPort(port);
                    }
                }
            }
        }
    }
}
