/*
 * Listens for UDP traffic, including multicast and broadcast, on one local interface address and
 * raises RawSocketEvent for each datagram that passes its filters. BindPromiscious sets the reuse,
 * broadcast and packet-information options and then binds. AddMulticast needs LocalIPEndPoint and
 * joins groups on that interface. BeginRawReceiveMessageFrom starts one asynchronous receive, and
 * its callback passes the data to FireAyncReceive, which fills in addresses and ports, runs
 * AcceptRawSocketEvent and raises the event; the callback then starts the next receive. The _ar
 * field marks a pending receive and _buffer is reused across receives. For sending, SendRaw wraps
 * a payload with BuildUdpPacket and sends it through TrySend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;


namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class Discovery
    {
     public partial class RawSocket : Socket
     {
      /// <summary>
      /// Sets socket options before Bind, then binds to nicEndPoint. A SocketException from Bind
      /// reaches the caller. Any other exception from Bind is reported and swallowed unless it
      /// contains a thread abort, and the multicast TTL step still runs.
      /// </summary>
      public void BindPromiscious(IPEndPoint nicEndPoint)
     {
      if(null == nicEndPoint) { throw new ArgumentNullException("nicEndPoint"); }
      // An out-of-range port is replaced with 0, so the operating system picks the port.
      if(nicEndPoint.Port < 0 || UInt16.MaxValue < nicEndPoint.Port)
        {
         Dbg.WarningTrace("( {0} ) bad port, using 0", nicEndPoint);
         nicEndPoint.Port = 0;
        }

      // The requested endpoint is kept in _localIEP before binding; FixLocalIPEndPointPort,
      // TrySend and BuildUdpPacket read it later, separately from LocalEndPoint.
      _localIEP = nicEndPoint;

      // ReuseAddress, together with ExclusiveAddressUse cleared, lets several sockets bind the
      // same address and port.
      SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
      SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);
      ExclusiveAddressUse = false;

      // Broadcast must be on before any send to a broadcast target, such as the
      // IPAddress.Broadcast syslog probe in FixLocalIPEndPointPort.
      SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
      EnableBroadcast = true;
      // The IPv6 and IPv4 branches set the same packet-information option at their own protocol
      // level.
      if(AddressFamily.InterNetworkV6 == nicEndPoint.AddressFamily)
        {
         if(!NetUtilities.IsWindowsXP)
            {
             // XP doesn't even have this option, let alone the option to clear it. :-(
             SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
            }
         // PacketInformation makes EndReceiveMessageFrom return an IPPacketInformation;
         // FireAyncReceive copies its destination address and interface into the event.
         SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.PacketInformation, true);
        }
      else
        { SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true); }

      try
        {
         Bind(nicEndPoint);
        }
      catch(SocketException sx)
        {
         Dbg.ReportException(sx, "Bind( {0} ) AddressFamily={1} SocketType={2} ProtocolType={3}", nicEndPoint, AddressFamily, SocketType, ProtocolType);
         throw;
        }
      catch(Exception x)
        {
         Dbg.ReportException(x, "Bind( {0} ) AddressFamily={1} SocketType={2} ProtocolType={3}", nicEndPoint, AddressFamily, SocketType, ProtocolType);
         // Thread aborts are rethrown so the abort can finish; every other failure here is only
         // reported.
         if(Dbg.ContainsThreadAbortException(x)) { throw; }
        }

      try
        {
         // A multicast TTL (hop limit) of 2 lets outgoing multicast cross at most one router. A
         // failure to set it is only reported and leaves the bind in place.
         if(AddressFamily.InterNetworkV6 == nicEndPoint.AddressFamily)
           { SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastTimeToLive, 2); }
         else
           { SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2); }
        }
      catch(SocketException sox)
        {
         Dbg.ReportException(sox, "{0} : SetSocketOption( {1}, MulticastTimeToLive, 2 )", nicEndPoint, ((AddressFamily.InterNetworkV6 == nicEndPoint.AddressFamily) ? "IPv6" : "IP"));
        }
      catch(Exception ox)
        {
         Dbg.ReportException(ox, "{0} : SetSocketOption( {1}, MulticastTimeToLive, 2 )", nicEndPoint, ((AddressFamily.InterNetworkV6 == nicEndPoint.AddressFamily) ? "IPv6" : "IP"));
         if(Dbg.ContainsThreadAbortException(ox)) { throw; }
        }
     }
      public void BindPromiscious(IPAddress nicAddress, int port)
     { BindPromiscious(new IPEndPoint(nicAddress, port)); }
      /// <summary>
      /// Port 0 lets the system choose the port; FixLocalIPEndPointPort tries to find out which one
      /// was chosen.
      /// </summary>
      public void BindPromiscious(IPAddress nicAddress)
     { BindPromiscious(new IPEndPoint(nicAddress, 0)); }

      // Will throw ArgumentException if the address can't be parsed...
      public void BindPromiscious(string nicAddress, int port)
     {
      IPAddress nicIP;
      // TryParse returns false for null as well as for malformed text, so both cases end in the
      // ArgumentException below.
      if(IPAddress.TryParse(nicAddress, out nicIP))
           {
            BindPromiscious(new IPEndPoint(nicIP, port));
            return;
           }
      throw new ArgumentException("Failed to parse IP: " + nicAddress, "nicAddress");
     }
      // Will throw ArgumentException if the address can't be parsed...
      public void BindPromiscious(string nicAddress) { BindPromiscious(nicAddress, 0); }

      /// Can be called before or after Bind()
      public void AddMulticast(params IPAddress[] mcastAddress)
     {
      // Preconditions: a null array or a null LocalIPEndPoint throws. An empty array also throws
      // ArgumentNullException, not ArgumentException.
      if(null == mcastAddress) { throw new ArgumentNullException("mcastAddress", "Must secify a multicast IPAddress to add."); }
      if(null == LocalIPEndPoint) { throw new InvalidOperationException("LocalIPEndPoint is null!"); }
      if(0 == mcastAddress.Length) { throw new ArgumentNullException("mcastAddress", "Must secify at least one multicast IPAddress to add."); }

      // Each address is handled on its own: an address that isn't multicast, or has the wrong
      // family, is traced and skipped, and a failed join is reported before the loop goes on.
      foreach(IPAddress mcast in mcastAddress)
        {
         if(!NetUtilities.IsMulticast(mcast))
           { Dbg.ErrorTrace("The mcastAddress {0} must be a multicast IPAddress.", mcast);
            continue;
           }
         if(mcast.AddressFamily != LocalIPEndPoint.AddressFamily)
           { Dbg.ErrorTrace("The mcastAddress {0} must be in the same AddressFamily as {1}.", mcast, LocalIPEndPoint.Address);
            continue;
           }
         // Make a copy in case we have to fix the scope id.  Remember they're all supposed to be immutable.
         IPAddress multicast = NetUtilities.ParseIPAddress(mcast.ToString());
         // An IPv6 group is joined with the scope id of the bound address, e.g. a local address
         // with scope 12 gives the group scope 12. The value is set on the parsed copy, not on the
         // caller's IPAddress.
         if(AddressFamily.InterNetworkV6 == multicast.AddressFamily)
           {
            multicast.ScopeId = LocalIPEndPoint.Address.ScopeId;
           }
         try
           {
            if(AddressFamily.InterNetwork == multicast.AddressFamily)
              {
               // For IPv4 the local address names the interface on which the membership is added.
               MulticastOption mo = new MulticastOption(multicast, LocalIPEndPoint.Address);
               SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mo);
              }
            // it's a v6
            else
              {
               // An IPv6 membership needs the interface index. If GetNicInfo finds no NIC for the
               // local address, no join is attempted and nothing is traced.
               NicInfoSummary nic = ArpUtilities.GetNicInfo(LocalIPEndPoint.Address);
               if(null != nic)
                 {
                  int index = nic.Index;
                  IPv6MulticastOption mo2 = new IPv6MulticastOption(multicast, index);
                  SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, mo2);
                 }
              }
           }
         catch(SocketException x)
           { Dbg.ReportException(x, "{0}: AddMulticast( {1} ) to {2}", this.GetType().Name, multicast, LocalIPEndPoint); }
         catch(Exception x)
           {
            Dbg.ReportException(x, "{0}: AddMulticast( {1} ) to {2}", this.GetType().Name, multicast, LocalIPEndPoint);
            if(Dbg.ContainsThreadAbortException(x)) { throw; }
           }
        }
     }
      // Variant for parsing IP addresses...
      // Can also be called before or after Bind()
      public void AddMulticast(params String[] mcastAddress)
     {
      if(null == mcastAddress) { throw new ArgumentNullException("mcastAddress", "Must secify a multicast IPAddress to add."); }
      if(null == LocalIPEndPoint) { throw new InvalidOperationException("LocalIPEndPoint is null!"); }
      if(0 == mcastAddress.Length) { throw new ArgumentNullException("mcastAddress", "Must secify at least one multicast IPAddress to add."); }

      // Each string is parsed, and null results and duplicates are dropped. For example, the same
      // group given twice is joined once.
      List<IPAddress> IPs = new List<IPAddress>();
      foreach(string s in mcastAddress)
        {
         IPAddress ip = NetUtilities.ParseIPAddress(s);
         // Remove duplicates
         if(null != ip && !(IPs.Any(X => { return (0 == NetUtilities.CompareIPAddress(X, ip)); } )))
           { IPs.Add(ip); }
        }
      // If no string parses, the list is empty and the IPAddress overload throws
      // ArgumentNullException for zero length.
      AddMulticast(IPs.ToArray());
     }

      /// <summary>
      /// Setting this will prevent any non-ONVIF events from reaching the RawSocketEvent delegate.
      /// </summary>
      public bool FilterForONVIF { get; set; }

      /// <summary>
      /// Setting this will prevent any non-SCANPORT events from reaching the RawSocketEvent delegate.
      /// </summary>
      public bool FilterForSCANPORT { get; set; }

      /// <summary>
      /// Get the MAC address based on LocalIPEndPoint... resolve if neccessary and cache...
      /// </summary>
      public PhysicalAddress LocalPhysicalAddress
     {
      get
        {
         // Double-checked locking: the outer test skips the lock once a MAC is cached. The inner
         // test repeats it because another thread may have filled the cache while this one waited.
         if(null == _localPhysicalAddress && null != LocalIPEndPoint)
           {
            lock(this)
              {
               // LocalIPEndPoint is read once into a local, because each read returns
               // LocalEndPoint afresh.
               IPEndPoint localIEP = LocalIPEndPoint;
               if(null == _localPhysicalAddress && null != localIEP)
                 {
                  NicInfoSummary nic = ArpUtilities.GetNicInfo(localIEP.Address);
                  if(null != nic)
                    {
                     _localPhysicalAddress = nic.PhysicalAddress;
                     Dbg.DebugTrace("Got MAC {0} for localIP: {1}", _localPhysicalAddress, localIEP.Address);
                    }
                  else
                    {
                     // Fallback when GetNicInfo has no entry for the address: NetUtilities looks
                     // up a MAC string and converts it to a PhysicalAddress.
                     Dbg.DebugTrace("Getting MAC the hard way for localIP: {0}", localIEP.Address);
                     string macAddress;
                     if(NetUtilities.TryGetMacForIpAddress(LocalIPEndPoint.Address, out macAddress))
                       {
                        _localPhysicalAddress = NetUtilities.PhysicalAddressFromMACAddress(macAddress);
                        Dbg.DebugTrace("Got MAC {0} for localIP: {1}", _localPhysicalAddress, localIEP.Address);
                       }
                    }
                 }
              }
           }
         // If both lookups fail this returns null, and the lookup is tried again on the next get.
         return _localPhysicalAddress;
        }
      set
        {
         // Assigning a value replaces the cached MAC; assigning null makes the next get look it up
         // again.
         _localPhysicalAddress = value;
        }
     }

      /// <summary>
      /// Access the local IPEndPoint
      /// </summary>
      public IPEndPoint LocalIPEndPoint { get { return LocalEndPoint as IPEndPoint; } }

      /// <summary>
      /// Setting this will prevent any packets, other than these, from reaching the RawSocketEvent delegate.
      /// </summary>
      public List<int> FilterPorts { get; set; }

      /// <summary>
      /// Just in case we bound on port 0 (zero) => 8000...ish...
      /// </summary>
      public int FixLocalIPEndPointPort()
     {
      // Needs a bound socket, since LocalIPEndPoint is read without a null check. Only a port of 0
      // triggers the probe below.
      if(0 == LocalIPEndPoint.Port)
        {
         Dbg.WarningTrace("Arbitrary Port Acquired: {0}", LocalIPEndPoint);

         if(NetUtilities.IsIPv4(_localIEP.Address))
           {
            /* HAAAAACCCCKKKKK to discover what port we are really (supposedly) bound to!!! */
            string msg = DateTime.Now.ToString("MMM dd hh:mm.ss");
            // A leading zero in the two-digit day (index 4) or hour (index 7) is replaced by a
            // space, e.g. day "05" becomes " 5".
            if('0' == msg[4]) { msg = msg.Substring(0, 4) + " " + msg.Substring(5); }
            if('0' == msg[7]) { msg = msg.Substring(0, 7) + " " + msg.Substring(8); }
            // The text is formatted as a syslog-style line: the priority in angle brackets, the
            // timestamp, the local address, then a tag and a message.
            msg = String.Format(("<{0}> {1} {2} {3} {4}"), 15, msg, LocalIPEndPoint.Address, "RawSocket.Create", "Finding out system chosen UDP Port number.");
            byte[] syslog = Encoding.ASCII.GetBytes(msg);
            IPEndPoint targetIEP = null;
            // The target is UDP port 514: the IPv4 broadcast address, or the all-nodes multicast
            // group FF02::1 for IPv6.
            if(AddressFamily.InterNetwork == AddressFamily) { targetIEP = new IPEndPoint(IPAddress.Broadcast, 514); }
            else /* if v6 */ { targetIEP = new IPEndPoint(IPAddress.Parse("[FF02::1]"), 514); }
            // SendRaw builds the UDP header with _localIEP.Port as its source port. A short send
            // is only traced.
            int sent = SendRaw(targetIEP, syslog);
            if(sent != syslog.Length)
              { Dbg.WarningTrace("syslog( #[{0}], {1} ) sent: {2}", syslog.Length, targetIEP, sent); }
           }
        }
      // If the socket still reports port 0 but the requested endpoint had a nonzero port, that
      // requested port is copied onto the endpoint that LocalIPEndPoint returns.
      if(0 == LocalIPEndPoint.Port && 0 != _localIEP.Port)
        {
         Dbg.WarningTrace("Arbitrary Port Acquired! In theory you are really bound to: {0}", _localIEP.Port);
         LocalIPEndPoint.Port = _localIEP.Port;
        }

      return LocalIPEndPoint.Port;
     }

      /// <summary>
      /// Begin receiving on this socket
      /// </summary>
      /// <returns>
      ///   true if receive call is made, otherwise false
      /// </returns>
      /// Since BeginReceiveMessageFrom() throws pretty much nothing but ObjectDisposeException we cannot rely
      /// on the return value being meaningful for detecting if you're (now) receiving or not.
      public bool BeginRawReceiveMessageFrom()
     {
      Dbg.DebugTrace("() via: {0}", LocalIPEndPoint);
      // A non-null _ar means a receive is already pending. A second one is refused so only one
      // callback chain uses _buffer.
      if(null != _ar)
        {
         Dbg.WarningTrace("() but already receiving!");
         return false;
        }
      int recvSize = ReceiveBufferSize;
      // The buffer is at least 8192 bytes. For example, a ReceiveBufferSize of 4096 is raised to
      // 8192, while 65536 is kept as it is.
      if(8192 > recvSize)
        {
         recvSize = 8192;
         ReceiveBufferSize = recvSize;
        }
      // A new buffer replaces the old one on each start; the callback chain keeps reusing this
      // one.
      _buffer = new Byte[recvSize]; // engough for Jumbo-grams... smaller to avoid fragmentation...


      // The address family comes from the bound endpoint. Before Bind both flags are false and
      // nothing is started.
      bool isIPv4 = (null != LocalIPEndPoint && AddressFamily.InterNetwork == LocalIPEndPoint.AddressFamily);
      bool isIPv6 = (null != LocalIPEndPoint && AddressFamily.InterNetworkV6 == LocalIPEndPoint.AddressFamily);
      if(!isIPv4 && !isIPv6)
        {
         Dbg.ErrorTrace("RawSocket( {0} ) is not Bound yet!", _localIEP);
         return false;
        }
        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/9c72f18b-c32f-4b1c-a6b3-8a90d9a3b61f/onvif-device-manager-issue
      _remoteIEP = new IPEndPoint((isIPv4 ? IPAddress.Any : IPAddress.IPv6Any), 0);
      _remoteEP = _remoteIEP;
      // The IAsyncResult is stored in _ar. The callback clears it before it starts the next
      // receive.
      _ar = BeginReceiveMessageFrom(
                                    _buffer, 0, _buffer.Length,
                                    SocketFlags.None,
                                    ref _remoteEP,
                                    AsyncRawReceiveMessageCallback,
                                    this);
      return true;
     }

      private void AsyncRawReceiveMessageCallback(IAsyncResult ar)
     {
      if(null == ar)
        {
         Dbg.ErrorTrace("(null)");
         return;
        }
      int rcvLen = 0;
      // AsyncState is the socket passed to BeginReceiveMessageFrom; all later work uses p even
      // when it isn't this.
      RawSocket p = ar.AsyncState as RawSocket;
      if(null == p)
        {
         Dbg.ErrorTrace("(ar).AsyncState isn't RawSocket");
         return;
        }
      if(this != p)
        {
         Dbg.WarningTrace("(ar).AsyncState isn't _this_ RawSocket; processing for self not this!");
        }
      //--------[ try ... CompletedSynchronously could cause us problems when ( LocalIPEndPoint = null ) ]-----
      try
        {
         // ar == SocketAsyncEventArgs && SocketAsyncEventArgs.SocketError == SocketError.OperationAborted
         //--------[ try ]-------------------------------------------------------------
         if(ar is System.Net.Sockets.SocketAsyncEventArgs)
           {
            // An aborted operation clears _ar and returns without starting a new receive, which
            // ends the receive loop.
            if((ar as SocketAsyncEventArgs).SocketError == SocketError.OperationAborted)
              {
               Dbg.WarningTrace("(ar).OperationAborted!");
               // _ar is cleared only when this result is the pending one or completed
               // synchronously, so a newer pending receive stays recorded.
               if(ar.CompletedSynchronously || p._ar == ar) { p._ar = null; }
               return;
              }
           }
        }
      catch(Exception x)
        {
         //--------[ catch ]------------------------------------------------------------ try ---
         try
           { Dbg.ReportException(x, "{0}: AsyncRawReceiveMessageCallback.CompletedSynchronously: local={1} remote={2}", p.GetType().Name, p.LocalEndPoint, p._remoteEP); }
         catch(System.ObjectDisposedException x2)
           {
            Dbg.DebugTrace("ignoring {0} : {1}", x2.GetType().Name, x2.Message);
            return;
           }
         if(Dbg.ContainsThreadAbortException(x)) { throw; }
        }
      //--------[ try ... ReceiveFrom could throw thread abort and/or object disposed in teardown ...------
      try
        {
         SocketFlags sflags = SocketFlags.None;
         IPPacketInformation pi;
         // Gives the byte count, updates p._remoteEP to the sender, and fills pi with the
         // destination address and interface.
         rcvLen = p.EndReceiveMessageFrom(ar, ref sflags, ref p._remoteEP, out pi);
         p._remoteIEP = (IPEndPoint)(p._remoteEP);
         try
           {
            // An exception from the event pipeline is reported and the loop goes on; only a thread
            // abort, or ObjectDisposedException while reporting, stops it.
            p.FireAyncReceive(p.LocalIPEndPoint, p._remoteIEP, p._buffer, /*offset:*/0, rcvLen, pi);
           }
         catch(Exception x)
           {
            try
              { Dbg.ReportException(x, "{0}: AsyncRawReceiveMessageCallback.FireAyncReceive: local={1} remote={2} actualLength={3}", p.GetType().Name, p.LocalEndPoint, p._remoteEP, rcvLen); }
            catch(System.ObjectDisposedException x2)
              {
               Dbg.DebugTrace("ignoring {0} : {1}", x2.GetType().Name, x2.Message);
               return;
              }
            if(Dbg.ContainsThreadAbortException(x)) { throw; }
           }

         // _ar is cleared first, so the assignment below records the new pending receive.
         if(ar.CompletedSynchronously || p._ar == ar) { p._ar = null; }
         try
           {
            // Starts the next receive into the same p._buffer with the same callback, which keeps
            // the loop running.
            p._ar = BeginReceiveMessageFrom(
                                              p._buffer, 0, p._buffer.Length,
                                              SocketFlags.None,
                                              ref p._remoteEP,
                                              AsyncRawReceiveMessageCallback,
                                              p);
           }
         catch(Exception x)
           {
            try
              { Dbg.ReportException(x, "{0}: AsyncRawReceiveMessageCallback.BeginReceiveFrom: local={1} remote={2}", p.GetType().Name, p.LocalEndPoint, p._remoteEP); }
            catch(System.ObjectDisposedException x2)
              {
               Dbg.DebugTrace("ignoring {0} : {1}", x2.GetType().Name, x2.Message);
               return;
              }
            if(Dbg.ContainsThreadAbortException(x)) { throw; }
           }
        }

      //----------[ catch ]-----------------------------------------------------------  try  --------
      catch(System.ObjectDisposedException x)
        { Dbg.DebugTrace("ignoring {0} : {1}", x.GetType().Name, x.Message); }
      catch(SocketException x)
        {
         Dbg.DebugTrace("{0} : {1}", x.GetType().Name, x.Message);
         // After a socket error _ar is cleared before restarting, because
         // BeginRawReceiveMessageFrom refuses to start while _ar is non-null.
         if(ar.CompletedSynchronously || p._ar == ar) { p._ar = null; }
         try
           { p.BeginRawReceiveMessageFrom(); }
         catch(Exception x2)
           {
            Dbg.DebugTrace("{0} : {1}", x2.GetType().Name, x2.Message);
            if(Dbg.ContainsThreadAbortException(x2)) { throw; }
           }
        }
      catch(Exception x)
        {
         Dbg.DebugTrace("{0} : {1}", x.GetType().Name, x.Message);
         if(Dbg.ContainsThreadAbortException(x)) { throw; }
        }
     }

      private void FireAyncReceive(IPEndPoint localIEP, IPEndPoint remoteIEP, byte[] data, int offset, int length, IPPacketInformation pi)
     {
      bool isIPv4 = (null != LocalIPEndPoint && AddressFamily.InterNetwork == LocalIPEndPoint.AddressFamily);
      bool isIPv6 = (null != LocalIPEndPoint && AddressFamily.InterNetworkV6 == LocalIPEndPoint.AddressFamily);
      // 20 bytes is an IPv4 header without options. IPv6 uses 0, so for IPv6 the IP header isn't
      // parsed and the addresses come from the socket and the packet info.
      int ipHeaderLength = (isIPv4 ? 20 : 0);
      int udpHeaderLength = 8;
      RawSocketPacket rsp = new RawSocketPacket(data, offset, length, 0, ipHeaderLength, udpHeaderLength);

      RawSocketEventArgs rse = new RawSocketEventArgs(pi.Interface, localIEP, remoteIEP, rsp);
      // The target address starts as the datagram's destination from the packet info, copied into
      // a new IPAddress.
      rse.TargetIPEndPoint.Address = new IPAddress(pi.Address.GetAddressBytes());
      if(0 != rsp.IPHeaderLength)
        {
         //--------------[ parse IP Header ... assuming Raw as IP or UDP]-----------------
         byte[] header = rsp.IPHeader;
         // The version nibble picks the parser. Source, destination and the UDP protocol test then
         // come from the header; any other version marks the packet as not UDP.
         int version = IpHeader.ipv4.GetVersion(header);
         bool isUdp = (0 == rsp.UDPHeaderLength);
         switch(version)
           {
            case 4:
               {
                rse.RemoteIPEndPoint.Address = IpHeader.ipv4.GetSourceAddress(header);
                rse.TargetIPEndPoint.Address = IpHeader.ipv4.GetDestinationAddress(header);
                isUdp = ((int)ProtocolType.Udp == IpHeader.ipv4.GetProtocol(header));
                break;
               }
            case 6:
               {
                rse.RemoteIPEndPoint.Address = IpHeader.ipv6.GetSourceAddress(header);
                rse.TargetIPEndPoint.Address = IpHeader.ipv6.GetDestinationAddress(header);
                isUdp = ((int)ProtocolType.Udp == IpHeader.ipv6.GetLastNextHeader(header));
                break;
               }
            default:
               {
                isUdp = false;
                break;
               }
           }
         // A packet that isn't UDP has its UDP header length set to 0, which skips the port
         // parsing below and all filtering in AcceptRawSocketEvent.
         if(!isUdp) { rsp.UDPHeaderLength = 0; } // If its NOT UDP, then it might have an UNKNOWN UDP offset...
        }
      if(0 != rsp.UDPHeaderLength)
        {
         //--------------[ parse UDP Header for ports and lengths ]-----------------------
         UInt16 port = NetUtilities.ntoh(BitConverter.ToUInt16(rse.RawSocketPacket.RawData, rse.RawSocketPacket.UDPHeaderOffset));
         UInt16 port2 = NetUtilities.ntoh(BitConverter.ToUInt16(rse.RawSocketPacket.RawData, rse.RawSocketPacket.UDPHeaderOffset + 2));
         // So let's override what we found...
         if(rse.RemoteIPEndPoint.Port != port)
           { rse.RemoteIPEndPoint.Port = port; }
         if(rse.TargetIPEndPoint.Port != port2)
           { rse.TargetIPEndPoint.Port = port2; }
        }
      if(AcceptRawSocketEvent(rse))
        { OnRawSocketEvent(this, rse); }
     }

      protected virtual bool AcceptRawSocketEvent(RawSocketEventArgs anEvent)
     {
      int iplen = anEvent.RawSocketPacket.IPHeaderLength;
      // Filters apply only to packets with a UDP header; everything else is accepted.
      if(0 != anEvent.RawSocketPacket.UDPHeaderLength)
        {
         UInt16 port = NetUtilities.ntoh(BitConverter.ToUInt16(anEvent.RawSocketPacket.RawData, anEvent.RawSocketPacket.UDPHeaderOffset));
         UInt16 port2 = NetUtilities.ntoh(BitConverter.ToUInt16(anEvent.RawSocketPacket.RawData, anEvent.RawSocketPacket.UDPHeaderOffset + 2));
         // A non-empty FilterPorts keeps a packet only if its remote or target port is listed. For
         // example, with {5000}, traffic from 5000 to 6000 passes but 6000 to 7000 is dropped.
         if(null != FilterPorts && 0 < FilterPorts.Count)
           {
            int localPortIndex = FilterPorts.IndexOf(anEvent.RemoteIPEndPoint.Port);
            int remotePortIndex = FilterPorts.IndexOf(anEvent.TargetIPEndPoint.Port);
            if(0 > localPortIndex
              && 0 > remotePortIndex) { return false; }
           }
         // assume we're not interested in it unless it passes a test.
         if(FilterForONVIF || FilterForSCANPORT)
           {
            // The SCANPORT test needs an 88-byte payload that starts with the bytes 0x55, 0xAA.
            // The ONVIF test needs a payload longer than 5 bytes that starts with "<?xml" and ends
            // with '>'.
            bool isOnVif = false;
            bool isScanPort = false;
            // <<< HACK for testing SCANPORT >>>
            if(FilterForSCANPORT && 88 == anEvent.RawSocketPacket.PayloadLength && 0x55 == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset] && 0xAA == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset + 1])
              { isScanPort = true; }
            // UDP RECEIVED PAYLOAD #[114] <?xml version="1.0" encoding="utf-8"?><tns1:Probe xmlns:tns1="http://schemas.xmlsoap.org/ws/2005/04/discovery"></tns1:Probe>
            if(FilterForONVIF && 5 < anEvent.RawSocketPacket.PayloadLength && 60 == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset] // UTF-8 == ASCII '<'
                && 0x3F == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset + 1] // '?'
                && 0x78 == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset + 2] // 'x'
                && 0x6D == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset + 3] // 'm'
                && 0x6C == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset + 4] // 'l'
                && 0x3E == anEvent.RawSocketPacket.RawData[anEvent.RawSocketPacket.PayloadOffset + anEvent.RawSocketPacket.PayloadLength - 1] // '>'
              )
              { isOnVif = true; }
            if(!isOnVif && !isScanPort)
              {
               return false;
              }
           }
        }
      return true;
     }

      protected virtual void OnRawSocketEvent(object sender, RawSocketEventArgs anEvent)
     {
      // The delegate is copied to a local so an unsubscribe between the null test and the call
      // can't make the call fail.
      RawSocketEventHandler anEventHandler = RawSocketEvent;
      if(null == anEventHandler)
        {
         // With no subscribers the event is only traced and its packet dumped.
         Dbg.DebugTrace("LOST: ( {0}, {1}, [].Length={2}, {3}, {4}, [ {5}, {6} ] )", anEvent.LocalIPEndPoint, anEvent.RemoteIPEndPoint, anEvent.RawSocketPacket.Data.Length, 0, anEvent.RawSocketPacket.Data.Length, anEvent.TargetIPEndPoint, anEvent.LocalNicInterface);
         anEvent.RawSocketPacket.dump("raw");
        }
      else { anEventHandler(this, anEvent); }
     }

      /// Simple error trapping Send
      public bool TrySend(byte[] packet, EndPoint targetEP)
     {
      // Same as the three-argument overload, but any exception is reported here instead of being
      // handed back.
      Exception theException;
      bool retVal = TrySend(packet, targetEP, out theException);
      if(null != theException) { Dbg.ReportException(theException); }
      return retVal;
     }

      /// Relatively simple harder error trapping Send
      public bool TrySend(byte[] packet, EndPoint targetEP, out Exception theException)
     {
      // A targetEP that isn't an IPEndPoint leaves ip null. The exception that follows is caught
      // like any send failure, and the method returns false.
      theException = null;
      IPEndPoint ip = targetEP as IPEndPoint;
      try
        {
         if(NetUtilities.IsMulticast(ip.Address))
           {
            // Set Multi-cast OUT on the correct interface.
            Dbg.DebugTrace("{0} is Multicast, setting MultiCast Interface: {1}", ip.Address, _localIEP.Address);
            // For a multicast target, the outgoing interface is set by NIC index from _localIEP.
            // If that fails it is reported and the send is still attempted.
            NicInfoSummary nic = ArpUtilities.GetNicInfo(_localIEP.Address);
            if(null != nic)
              {
               try
                 {
                  Dbg.DebugTrace("SetSocketOption( IP, MulticastInterface, {0} ) for {1} => {2}", nic.Index, _localIEP, ip);
                  if(nic.IsIPv4)
                    { SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, nic.Index); }
                  else
                    { SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastInterface, nic.Index); }
                 }
               catch(Exception x)
                 {
                  Dbg.ReportException(x, "SetSocketOption( IP, MulticastInterface, {0} ) for {1} => {2}", nic.Index, _localIEP, ip);
                  if(Dbg.ContainsThreadAbortException(x)) { throw; }
                 }
              }
            else
              { Dbg.WarningTrace("Failed to GetNicInfo( {0} )", _localIEP.Address); }
           }
         // Multicast and broadcast targets are sent without flags; those flags only mark received packets.
         // The result is true only when SendTo reports every byte as sent.
         return (packet.Length == SendTo(packet, 0, packet.Length, SocketFlags.None, ip));
        }
      catch(Exception x)
        {
         // The exception is handed back through the out parameter, so the two-argument overload
         // reports it once more.
         theException = x;
         Dbg.AlwaysWriteLine("{0}: [{1}] {2}: {3}: {4} ==> {5}",
                                  Dbg.CallersLocation, Thread.CurrentThread.ManagedThreadId,
                                  x.GetType().Name, x.Message,
                                  LocalEndPoint, targetEP);
         Dbg.ReportException(x, "Sending #{0} bytes to {1} from {2}", packet.Length, targetEP, LocalEndPoint);
         if(Dbg.ContainsThreadAbortException(x)) { throw; }
         return false;
        }
     }

      /// <summary>
      /// Builds a UDP header and payload and fills in the checksum, which covers a pseudo-header.
      /// It returns the bytes from the UDP header on, without the pseudo-header or any padding. The
      /// source port comes from _localIEP and the source address from LocalIPEndPoint.
      /// </summary>
      public byte[] BuildUdpPacket(IPEndPoint targetEndPoint, byte[] payload, int offset = 0, int length = -1)
     {
      if(null == payload)
        {
         Dbg.ErrorTrace("argument 'payload' is null.");
         throw new ArgumentNullException("payload");
        }
      // An offset equal to payload.Length is allowed and gives an empty payload when length is -1.
      if(0 > offset || payload.Length < offset)
        {
         Dbg.ErrorTrace("argument 'offset' is {0} but should be 0 <= offset < {1}.", offset, payload.Length);
         throw new ArgumentOutOfRangeException("offset", offset, "May not be negative or too big.");
        }
      // -1 means "the rest of the payload". For example, a 10-byte payload with offset 4 gives
      // length 6.
      if(-1 == length) { length = payload.Length - offset; }
      if(0 > length || payload.Length - offset < length)
        {
         Dbg.ErrorTrace("argument 'length' is {0} but should be 0 <= length < {1}.", length, payload.Length - offset);
         throw new ArgumentOutOfRangeException("length", length, "May not be negative or too big.");
        }

      var headerStuff = new List<byte>();
      // IPv4 pseudo-header, 12 bytes: source (4), destination (4), a zero byte, protocol, then the
      // 16-bit UDP length.
      if(AddressFamily.InterNetwork == targetEndPoint.AddressFamily)
        {
         headerStuff.AddRange(LocalIPEndPoint.Address.GetAddressBytes());
         headerStuff.AddRange(targetEndPoint.Address.GetAddressBytes());
         headerStuff.Add((byte)0);
         headerStuff.Add((byte)ProtocolType.Udp);
         headerStuff.AddRange(BitConverter.GetBytes(NetUtilities.hton((UInt16)(8 + length))));
        }
      else
        {
         // IPv6 pseudo-header, 40 bytes: source (16), destination (16), the 32-bit UDP length,
         // three zero bytes, then the next-header value.
         headerStuff.AddRange(LocalIPEndPoint.Address.GetAddressBytes());
         headerStuff.AddRange(targetEndPoint.Address.GetAddressBytes());
         headerStuff.AddRange(BitConverter.GetBytes(NetUtilities.hton((UInt32)(8 + length))));
         headerStuff.Add((byte)0);
         headerStuff.Add((byte)0);
         headerStuff.Add((byte)0);
         headerStuff.Add((byte)ProtocolType.Udp);
        }

      var udpPacket = headerStuff;
      // start marks where the UDP header begins, so the pseudo-header can be cut off at the end.
      int start = udpPacket.Count;
      udpPacket.AddRange(BitConverter.GetBytes(NetUtilities.hton((UInt16)_localIEP.Port)));
      udpPacket.AddRange(BitConverter.GetBytes(NetUtilities.hton((UInt16)targetEndPoint.Port)));
      udpPacket.AddRange(BitConverter.GetBytes(NetUtilities.hton((UInt16)(8 + length))));
      // The checksum field is written as zero first, because the checksum is computed over it.
      udpPacket.AddRange(BitConverter.GetBytes(NetUtilities.hton((UInt16)0)));
      udpPacket.AddRange(payload.Skip(offset).Take(length));
      // This points at the checksum field. For example, IPv4 with a 10-byte payload: 12 + 8 + 10 =
      // 30 bytes, so 30 - 10 - 2 = 18, which is start (12) + 6. packetLength is 18.
      int crcOffsetAdjust = udpPacket.Count - length - 2;
      int packetLength = udpPacket.Count - start;

      // assure X 16-bit padding
      if(0 != (udpPacket.Count & 0x01)) { udpPacket.Add((byte)0); }
      // The checksum from crc_update is stored high byte first in the checksum field.
      UInt16 newCrc = NetUtilities.crc_update(udpPacket.ToArray());
      udpPacket[crcOffsetAdjust] = (byte)(newCrc >> 8);
      udpPacket[crcOffsetAdjust + 1] = (byte)(newCrc & 0xFF);
      return udpPacket.Skip(start).Take(packetLength).ToArray();
     }

      public int SendRaw(IPEndPoint targetEndPoint, byte[] payload, int offset, int length)
     {
      if(null == targetEndPoint) { throw new ArgumentNullException("targetEndPoint"); }
      if(null == payload) { throw new ArgumentNullException("payload"); }
      // The offset may equal payload.Length, and offset plus length must not pass the end of the
      // array.
      if(0 > offset || payload.Length < offset) { throw new ArgumentOutOfRangeException("offset", offset, "Starting offset must be within the payload."); }
      if(0 > length || payload.Length < offset + length) { throw new ArgumentOutOfRangeException("length", length, "Starting offset plus length must be within the payload."); }
      // A target whose family differs from the bound socket's is rejected with an Exception that
      // wraps a SocketException.
      if(targetEndPoint.AddressFamily != this.LocalIPEndPoint.AddressFamily)
        {
         Dbg.ErrorTrace("( {0}, #[]={1}, {2}, {3} ) but local is {4}", targetEndPoint, payload.Length, offset, length, LocalIPEndPoint);
         throw new Exception(String.Format("Target is {0} but local is {1}", targetEndPoint.AddressFamily, this.LocalIPEndPoint.AddressFamily), new SocketException(10047));
        }

      // Only the offset..offset+length slice becomes the UDP payload.
      byte[] toSend = BuildUdpPacket(targetEndPoint, payload.Skip(offset).Take(length).ToArray());

      if(!TrySend(toSend, targetEndPoint))
        {
         Dbg.WarningTrace("( {0}, #[]={1}, {2}, {3} ) failed to send from {4}.", targetEndPoint, payload.Length, offset, length, LocalIPEndPoint);
         // A failed send returns 0; TrySend has already reported the cause.
         return 0;
        }
      // On success this returns the size of the whole payload array.
      return payload.Length;
     }

      public int SendRaw(IPEndPoint targetEndPoint, byte[] packet)
     {
      if(null == targetEndPoint) { throw new ArgumentNullException("targetEndPoint"); }
      if(null == packet) { throw new ArgumentNullException("packet"); }
      // Sends the whole packet array as the payload.
      return SendRaw(targetEndPoint, packet, 0, packet.Length);
     }

      public int SendRaw(IPAddress targetAddress, int targetPort, byte[] packet, int offset, int length)
     {
      if(null == targetAddress) { throw new ArgumentNullException("targetAddress"); }
      // Builds an IPEndPoint, which throws for an out-of-range port, and forwards to the checked
      // overload.
      return SendRaw(new IPEndPoint(targetAddress, targetPort), packet, offset, length);
     }
     }
    }
}
