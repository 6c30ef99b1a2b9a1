// Stand-in camera: how a camera is found. ONVIF cameras: WS-Discovery on UDP 3702 (Probe ->
// ProbeMatches, Resolve -> ResolveMatches, Hello and Bye to 239.255.255.250, and to ff02::c with
// its IPv6 XAddr when it has IPv6), answered from port 3702. CGI cameras: the Scanport broadcast
// on UDP 8992 answered with the 88-byte reply.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CameraStandIn;

/// <summary>
/// Answers camera discovery over UDP for one Camera. Start opens sockets bound to the camera's
/// device and address, and each socket gets a background receive loop that passes each datagram to
/// its handler until Stop cancels the loops and disposes the sockets. For ONVIF cameras,
/// WS-Discovery Probe and Resolve on port 3702 (IPv4 multicast and, when there is a link-local
/// address, IPv6) are answered unicast with matches built from the camera's state, in the SOAP,
/// addressing and discovery namespaces the request used; Hello and Bye announce to the groups.
/// Other cameras answer a 4-byte Scanport request on port 8992 with an 88-byte reply of addresses,
/// port, ids and text fields. Replies, Hello and Bye go out through the unicast sockets that Start
/// opens, so Start must run first.
/// </summary>
public sealed class Discovery
{
    static readonly IPAddress Group = IPAddress.Parse("239.255.255.250"), Group6 = IPAddress.Parse("ff02::c");
    static readonly XNamespace Wsd2005 = "http://schemas.xmlsoap.org/ws/2005/04/discovery", Wsa2004 = "http://schemas.xmlsoap.org/ws/2004/08/addressing",
        Soap12 = "http://www.w3.org/2003/05/soap-envelope", NetWsdl = "http://www.onvif.org/ver10/network/wsdl", DevWsdl = "http://www.onvif.org/ver10/device/wsdl", Ext = "urn:camera-stand-in:discovery";
    static readonly long InstanceId = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static int messageNumber;

    readonly Camera cam;
    readonly List<Socket> sockets = new();
    readonly CancellationTokenSource stop = new();
    Socket wsUnicast, wsUnicast6, scanUnicast;
    IPEndPoint group6;

    public Discovery(Camera cam) { this.cam = cam; }

    public void Start()
    {
        if (cam.S.IsOnvif)
        {
            wsUnicast = Open(new IPEndPoint(cam.Active, 3702));
            wsUnicast.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, cam.Active.GetAddressBytes());
            Listen(wsUnicast, OnWsDiscovery);
            try
            {
                Socket group = Open(new IPEndPoint(Group, 3702));
                group.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group, cam.Active));
                Listen(group, OnWsDiscovery);
            }
            catch (SocketException e) { Console.Error.WriteLine(cam.Active + ": no multicast: " + e.Message); }
            if (cam.LinkLocal != null)
            {
                wsUnicast6 = Open(new IPEndPoint(cam.LinkLocal, 3702));
                Listen(wsUnicast6, OnWsDiscovery);
                group6 = new IPEndPoint(new IPAddress(Group6.GetAddressBytes(), cam.LinkLocal.ScopeId), 3702);
                Socket s = Open(group6);
                s.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(Group6, cam.LinkLocal.ScopeId));
                Listen(s, OnWsDiscovery);
            }
        }
        else
        {
            scanUnicast = Open(new IPEndPoint(cam.Active, 8992));
            Listen(scanUnicast, OnScanport);
            try { Listen(Open(new IPEndPoint(IPAddress.Broadcast, 8992)), OnScanport); }
            catch (SocketException e) { Console.Error.WriteLine(cam.Active + ": no broadcast: " + e.Message); }
        }
    }

    public void Stop()
    {
        stop.Cancel();
        foreach (Socket s in sockets) s.Dispose();
    }

    Socket Open(IPEndPoint at)
    {
        var s = new Socket(at.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        NetLink.BindToDevice(s, cam.S);
        s.Bind(at);
        sockets.Add(s);
        return s;
    }

    void Listen(Socket s, Action<byte[], IPEndPoint> handler)
    {
        _ = Task.Run(async () =>
        {
            var buffer = new byte[65536];
            while (!stop.IsCancellationRequested)
            {
                SocketReceiveFromResult r;
                try { r = await s.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(s.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0), stop.Token); }
                catch (Exception) when (stop.IsCancellationRequested) { return; }
                catch (SocketException) { continue; }
                try { handler(buffer[..r.ReceivedBytes], (IPEndPoint)r.RemoteEndPoint); }
                catch (Exception e) { Console.Error.WriteLine(cam.Active + ": bad datagram from " + r.RemoteEndPoint + ": " + e.Message); }
            }
        });
    }

    #region Scanport
    void OnScanport(byte[] data, IPEndPoint from)
    {
        if (data.Length != 4 || data[0] != 0x55 || data[1] != 0xAA || data[2] != 0x00) return;
        scanUnicast.SendTo(ScanportReply(), from);
    }

    byte[] ScanportReply()
    {
        var st = cam.State;
        var r = new byte[88];
        r[0] = 0x55; r[1] = 0xAA; r[2] = 0x01; r[3] = (byte)(cam.S.HSeries ? 1 : 0);
        cam.Active.GetAddressBytes().CopyTo(r, 4);
        IPAddress.Parse(CameraState.PrefixToMask(cam.ActivePrefix)).GetAddressBytes().CopyTo(r, 8);
        (IPAddress.TryParse(st["Network.IPv4.Gateway"], out IPAddress gw) ? gw : IPAddress.Any).GetAddressBytes().CopyTo(r, 12);
        int port = cam.HttpOn ? 80 : 443;
        r[16] = (byte)(port >> 8); r[17] = (byte)port;
        r[19] = (byte)cam.S.OemId;
        Convert.FromHexString(cam.S.MacHex).CopyTo(r, 20);
        r[28] = (byte)(cam.S.MachineCode >> 24); r[29] = (byte)(cam.S.MachineCode >> 16); r[30] = (byte)(cam.S.MachineCode >> 8); r[31] = (byte)cam.S.MachineCode;
        Text(r, 32, 24, st["System.FriendlyName"]);
        Text(r, 56, 8, st["System.ProductCode"]);
        Text(r, 64, 16, st["System.ModelName"]);
        Text(r, 80, 8, st["System.Manufacturer"]);
        return r;
    }

    static void Text(byte[] r, int offset, int length, string text)
    {
        byte[] b = Encoding.ASCII.GetBytes(text ?? "");
        Array.Copy(b, 0, r, offset, Math.Min(length, b.Length));
    }
    #endregion

    #region WS-Discovery
    void OnWsDiscovery(byte[] data, IPEndPoint from)
    {
        XDocument doc;
        try { doc = XDocument.Parse(Encoding.UTF8.GetString(data).TrimStart('\uFEFF')); }
        catch (XmlException) { return; }
        XNamespace soap = doc.Root.Name.Namespace;
        XElement body = doc.Root.Element(soap + "Body")?.Elements().FirstOrDefault();
        XElement header = doc.Root.Element(soap + "Header");
        if (body == null) return;
        XElement messageId = header?.Elements().FirstOrDefault(e => e.Name.LocalName == "MessageID");
        XNamespace wsa = messageId?.Name.Namespace ?? Wsa2004;
        XNamespace wsd = body.Name.Namespace;
        if (body.Name.LocalName == "Probe" && Matches(body))
        {
            var match = new XElement(wsd + "ProbeMatch", Metadata(wsa, wsd, from));
            Send(Envelope(soap, wsa, wsd, "ProbeMatches", messageId?.Value, new XElement(wsd + "ProbeMatches", match)), from);
        }
        else if (body.Name.LocalName == "Resolve")
        {
            string address = body.Descendants().FirstOrDefault(e => e.Name.LocalName == "Address")?.Value.Trim();
            if (string.Equals(address, cam.S.Urn, StringComparison.OrdinalIgnoreCase))
                Send(Envelope(soap, wsa, wsd, "ResolveMatches", messageId?.Value, new XElement(wsd + "ResolveMatches", new XElement(wsd + "ResolveMatch", Metadata(wsa, wsd, from)))), from);
        }
    }

    /// <summary>Empty Types and Scopes match; else every type asked for and every scope (as a prefix) must be ours.</summary>
    bool Matches(XElement probe)
    {
        XElement types = probe.Elements().FirstOrDefault(e => e.Name.LocalName == "Types");
        foreach (string qname in (types?.Value ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = qname.IndexOf(':');
            string local = colon < 0 ? qname : qname.Substring(colon + 1);
            XNamespace ns = colon < 0 ? types.GetDefaultNamespace() : types.GetNamespaceOfPrefix(qname.Substring(0, colon));
            bool ours = local == "NetworkVideoTransmitter" && ns != null && ns.NamespaceName.StartsWith("http://www.onvif.org/")
                        || local == "Device";
            if (!ours) return false;
        }
        XElement scopes = probe.Elements().FirstOrDefault(e => e.Name.LocalName == "Scopes");
        var mine = cam.State.Scopes(cam.S).Select(s => s.Item).ToList();
        // The stub ignores any MatchBy attribute on Scopes and compares each scope as a
        // case-insensitive string prefix, whereas WS-Discovery's default rule compares URIs by
        // whole path segments.
        foreach (string scope in (scopes?.Value ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            if (!mine.Any(m => m.StartsWith(scope.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))) return false;
        return true;
    }

    /// <summary>The XAddr is on the prober's address family: IPv6 ones get the link-local address.</summary>
    object[] Metadata(XNamespace wsa, XNamespace wsd, IPEndPoint to) => new object[]
    {
        new XElement(wsa + "EndpointReference", new XElement(wsa + "Address", cam.S.Urn)),
        new XElement(wsd + "Types", "dn:NetworkVideoTransmitter tds:Device"),
        new XElement(wsd + "Scopes", string.Join(" ", cam.State.Scopes(cam.S).Select(s => s.Item))),
        new XElement(wsd + "XAddrs", cam.ServiceUri("device_service", to.AddressFamily == AddressFamily.InterNetworkV6 ? cam.LinkLocal : null)),
        new XElement(wsd + "MetadataVersion", cam.State.MetadataVersion),
        new XElement(Ext + "MACAddress", cam.S.Mac.ToUpperInvariant()),
    };

    /// <summary>The type prefixes dn, tds and the extension prefix x are declared on the Envelope, where the program's parser looks them up.</summary>
    static string Envelope(XNamespace soap, XNamespace wsa, XNamespace wsd, string action, string relatesTo, XElement body)
    {
        string anonymous = wsa == Wsa2004 ? Wsa2004.NamespaceName + "/role/anonymous" : "http://www.w3.org/2005/08/addressing/anonymous";
        string to = relatesTo != null ? anonymous : (wsd == Wsd2005 ? "urn:schemas-xmlsoap-org:ws:2005:04:discovery" : "urn:docs-oasis-open-org:ws-dd:ns:discovery:2009:01");
        var header = new XElement(soap + "Header",
            new XElement(wsa + "MessageID", "urn:uuid:" + Guid.NewGuid()),
            relatesTo != null ? new XElement(wsa + "RelatesTo", relatesTo) : null,
            new XElement(wsa + "To", to),
            new XElement(wsa + "Action", wsd.NamespaceName + "/" + action),
            new XElement(wsd + "AppSequence", new XAttribute("InstanceId", InstanceId), new XAttribute("MessageNumber", Interlocked.Increment(ref messageNumber))));
        var env = new XElement(soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "s", soap.NamespaceName), new XAttribute(XNamespace.Xmlns + "a", wsa.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "d", wsd.NamespaceName), new XAttribute(XNamespace.Xmlns + "dn", NetWsdl.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "tds", DevWsdl.NamespaceName), new XAttribute(XNamespace.Xmlns + "x", Ext.NamespaceName), header, new XElement(soap + "Body", body));
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + env.ToString(SaveOptions.DisableFormatting);
    }

    void Send(string message, IPEndPoint to)
    {
        try { (to.AddressFamily == AddressFamily.InterNetworkV6 ? wsUnicast6 : wsUnicast).SendTo(Encoding.UTF8.GetBytes(message), to); }
        catch (SocketException e) { Console.Error.WriteLine(cam.Active + ": send to " + to + " failed: " + e.Message); }
    }

    IEnumerable<IPEndPoint> Groups => new[] { new IPEndPoint(Group, 3702), group6 }.Where(g => g != null);

    public void Hello()
    {
        if (!cam.S.IsOnvif) return;
        foreach (IPEndPoint to in Groups)
            Send(Envelope(Soap12, Wsa2004, Wsd2005, "Hello", null, new XElement(Wsd2005 + "Hello", Metadata(Wsa2004, Wsd2005, to))), to);
    }

    public void Bye()
    {
        if (!cam.S.IsOnvif) return;
        foreach (IPEndPoint to in Groups)
            Send(Envelope(Soap12, Wsa2004, Wsd2005, "Bye", null, new XElement(Wsd2005 + "Bye", new XElement(Wsa2004 + "EndpointReference", new XElement(Wsa2004 + "Address", cam.S.Urn)))), to);
    }
    #endregion
}
