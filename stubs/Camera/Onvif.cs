// Stand-in camera: the ONVIF device, media and PTZ services (SOAP over HTTP) for the operations
// the program's proxies send, with WS-Security UsernameToken and HTTP Digest against the
// camera's users, and attachments as MTOM or DIME, whichever the request came in.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CameraStandIn;

public sealed class SoapFault : Exception
{
    public readonly bool Sender;
    public readonly string Subcode;
    public SoapFault(bool sender, string subcode, string reason) : base(reason) { Sender = sender; Subcode = subcode; }
}

public sealed class Onvif
{
    static readonly XNamespace TDS = "http://www.onvif.org/ver10/device/wsdl", TRT = "http://www.onvif.org/ver10/media/wsdl",
        TPTZ = "http://www.onvif.org/ver20/ptz/wsdl", TT = "http://www.onvif.org/ver10/schema", TER = "http://www.onvif.org/ver10/error",
        XOP = "http://www.w3.org/2004/08/xop/include", XMIME = "http://www.w3.org/2005/05/xmlmime",
        WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd",
        WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    static readonly string[] PreAuth = { "GetSystemDateAndTime", "GetCapabilities" };

    readonly Camera cam;
    IPAddress via;          // the camera's address the request came to: its URIs use it
    readonly List<(string Id, string Type, byte[] Data)> inAttachments = new();
    readonly List<(string Id, string Type, byte[] Data)> outAttachments = new();
    bool mimeInBody;        // the request carried its MIME headers in the body: so does the reply (Mono reads them there)
    CameraState St => cam.State;

    Onvif(Camera cam) { this.cam = cam; }

    public static async Task Handle(HttpContext ctx, Camera cam)
    {
        var ms = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(ms);
        byte[] body = ms.ToArray();
        string type = ctx.Request.ContentType ?? "";
        var op = new Onvif(cam) { via = ctx.Connection.LocalIpAddress };
        bool dime = type.StartsWith("application/dime", StringComparison.OrdinalIgnoreCase);
        byte[] envelope = body;
        if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
        {
            // Mono's MTOM encoder sends no boundary in the HTTP type: the MIME headers open the body instead.
            if (Mime.Parameter(type, "boundary") == null && Mime.BodyHeaders(body, out int skip) is Part head && head.Headers.ContainsKey("Content-Type"))
            {
                type = head.Type;
                body = body[skip..];
                op.mimeInBody = true;
            }
            List<Part> parts = Mime.ReadMultipart(body, type);
            string start = (Mime.Parameter(type, "start") ?? "").Trim('<', '>');
            Part root = parts.FirstOrDefault(p => start.Length > 0 && p.Id == start) ?? parts.FirstOrDefault();
            envelope = root?.Body ?? Array.Empty<byte>();
            op.inAttachments.AddRange(parts.Where(p => p != root).Select(p => (p.Id, p.Type, p.Body)));
        }
        else if (dime)
        {
            var records = Mime.ReadDime(body);
            envelope = records.Count > 0 ? records[0].Data : Array.Empty<byte>();
            op.inAttachments.AddRange(records.Skip(1));
        }

        XDocument doc;
        try { doc = XDocument.Parse(Encoding.UTF8.GetString(envelope).TrimStart('\uFEFF')); }
        catch (XmlException e)
        {
            await op.WriteFault(ctx, "http://www.w3.org/2003/05/soap-envelope", new SoapFault(true, "ter:WellFormed", "request is not well-formed XML: " + e.Message), dime);
            return;
        }
        XNamespace soap = doc.Root.Name.Namespace;
        XElement request = doc.Root.Element(soap + "Body")?.Elements().FirstOrDefault();
        string name = request?.Name.LocalName ?? "";

        // Authentication: WS-Security UsernameToken if sent, else HTTP Basic/Digest, else a Digest challenge.
        if (cam.State.Users.Count > 0 && !PreAuth.Contains(name))
        {
            XElement token = doc.Root.Element(soap + "Header")?.Element(WSSE + "Security")?.Element(WSSE + "UsernameToken");
            if (token != null)
            {
                if (!op.CheckUsernameToken(token))
                {
                    cam.State.AddLog("ONVIF " + name + ": WS-Security user " + (string)token.Element(WSSE + "Username") + " refused");
                    await op.WriteFault(ctx, soap, new SoapFault(true, "ter:NotAuthorized", "Sender not Authorized"), dime);
                    return;
                }
            }
            else if (HttpAuth.Authorize(ctx, cam, out _) == null)
            {
                await HttpAuth.Challenge(ctx, cam, true);
                return;
            }
        }

        // Only the user name and password are checked. The caller's UserLevel is never compared
        // with the operation, so any known user can call every operation below, including user
        // management, network changes and factory default. An ONVIF device instead limits
        // operations by the caller's user level.
        XElement reply;
        try
        {
            cam.State.AddLog("ONVIF " + name);
            reply = op.Dispatch(request);
        }
        catch (SoapFault f)
        {
            await op.WriteFault(ctx, soap, f, dime);
            return;
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException || e is InvalidOperationException)
        {
            await op.WriteFault(ctx, soap, new SoapFault(true, "ter:InvalidArgVal", e.Message), dime);
            return;
        }
        await op.WriteEnvelope(ctx, soap, reply, 200, dime);
    }

    bool CheckUsernameToken(XElement token)
    {
        string user = (string)token.Element(WSSE + "Username");
        XElement pw = token.Element(WSSE + "Password");
        CameraUser u = St.FindUser(user ?? "");
        if (u == null || pw == null) return false;
        string kind = (string)pw.Attribute("Type") ?? "";
        if (kind.EndsWith("#PasswordDigest"))
        {
            byte[] nonce;
            try { nonce = Convert.FromBase64String((string)token.Element(WSSE + "Nonce") ?? ""); }
            catch (FormatException) { return false; }
            byte[] rest = Encoding.UTF8.GetBytes(((string)token.Element(WSU + "Created") ?? "") + u.Password);
            return Convert.ToBase64String(SHA1.HashData(nonce.Concat(rest).ToArray())) == pw.Value.Trim();
        }
        return pw.Value == u.Password;
    }

    async Task WriteEnvelope(HttpContext ctx, XNamespace soap, XElement content, int status, bool dime)
    {
        var env = new XElement(soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "env", soap.NamespaceName), new XAttribute(XNamespace.Xmlns + "tds", TDS.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "trt", TRT.NamespaceName), new XAttribute(XNamespace.Xmlns + "tptz", TPTZ.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "tt", TT.NamespaceName), new XAttribute(XNamespace.Xmlns + "ter", TER.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "xop", XOP.NamespaceName), new XAttribute(XNamespace.Xmlns + "xmime", XMIME.NamespaceName),
            new XElement(soap + "Body", content));
        byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + env.ToString(SaveOptions.DisableFormatting));
        string soapType = soap.NamespaceName.Contains("2003/05") ? "application/soap+xml" : "text/xml";
        ctx.Response.StatusCode = status;
        byte[] outBody;
        if (outAttachments.Count == 0 && !mimeInBody)
        {
            ctx.Response.ContentType = soapType + "; charset=utf-8";
            outBody = xml;
        }
        else if (dime)
        {
            ctx.Response.ContentType = "application/dime";
            outBody = Mime.WriteDime(xml, soap.NamespaceName, outAttachments);
        }
        else
        {
            outBody = Mime.WriteMtom(xml, soapType, outAttachments, out string type);
            ctx.Response.ContentType = type;
            if (mimeInBody) outBody = Encoding.ASCII.GetBytes("MIME-Version: 1.0\r\nContent-Type: " + type + "\r\n\r\n").Concat(outBody).ToArray();
        }
        ctx.Response.ContentLength = outBody.Length;
        await ctx.Response.Body.WriteAsync(outBody);
    }

    Task WriteFault(HttpContext ctx, XNamespace soap, SoapFault f, bool dime)
    {
        XElement fault;
        if (soap.NamespaceName.Contains("2003/05"))
            fault = new XElement(soap + "Fault", new XAttribute(XNamespace.Xmlns + "ter", TER.NamespaceName),
                new XElement(soap + "Code", new XElement(soap + "Value", f.Sender ? "env:Sender" : "env:Receiver"),
                    new XElement(soap + "Subcode", new XElement(soap + "Value", f.Subcode))),
                new XElement(soap + "Reason", new XElement(soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), f.Message)));
        else
            fault = new XElement(soap + "Fault", new XElement("faultcode", f.Sender ? "env:Client" : "env:Server"), new XElement("faultstring", f.Message));
        outAttachments.Clear();
        cam.State.AddLog("ONVIF fault " + f.Subcode + ": " + f.Message);
        // HTTP 500 for every fault (SOAP 1.2 would give 400 to Sender faults): Mono's client drops the body of a 4xx reply.
        return WriteEnvelope(ctx, soap, fault, 500, dime);
    }

    static string V(XElement e, string name) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == name)?.Value.Trim();
    static XElement C(XElement e, string name) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
    static IEnumerable<XElement> All(XElement e, string name) => e?.Elements().Where(x => x.Name.LocalName == name) ?? Enumerable.Empty<XElement>();
    static bool B(string v) => v != null && XmlConvert.ToBoolean(v);
    static string F(float f) => XmlConvert.ToString(f);

    XElement Dispatch(XElement req)
    {
        if (req == null) throw new SoapFault(true, "ter:InvalidArgs", "no operation in the SOAP body");
        string ns = req.Name.NamespaceName, name = req.Name.LocalName;
        if (ns == TDS.NamespaceName) return Device(req, name);
        if (ns == TRT.NamespaceName) return Media(req, name);
        if (ns == TPTZ.NamespaceName && cam.S.Ptz) return Ptz(req, name);
        throw new SoapFault(false, "ter:ActionNotSupported", "operation not supported: " + req.Name);
    }

    #region device
    XElement Device(XElement req, string name)
    {
        XElement R(params object[] content) => new XElement(TDS + (name + "Response"), content);
        XElement T(string n, params object[] content) => new XElement(TT + n, content);
        XElement D(string n, params object[] content) => new XElement(TDS + n, content);
        switch (name)
        {
            case "GetDeviceInformation":
                return R(D("Manufacturer", St["System.Manufacturer"]), D("Model", St["System.ModelName"]), D("FirmwareVersion", St["System.Version.Firmware"]),
                         D("SerialNumber", St["System.SerialNumber"]), D("HardwareId", St["System.HardwareId"]));
            case "GetCapabilities":
            {
                var cats = All(req, "Category").Select(c => c.Value.Trim()).ToList();
                bool Want(string c) => cats.Count == 0 || cats.Contains("All") || cats.Contains(c);
                var caps = D("Capabilities");
                if (Want("Device"))
                    caps.Add(T("Device", T("XAddr", cam.ServiceUri("device_service", via)),
                        T("Network", T("IPFilter", false), T("ZeroConfiguration", false), T("IPVersion6", St["Network.IPv6.Enabled"] == "1"), T("DynDNS", false)),
                        T("System", T("DiscoveryResolve", true), T("DiscoveryBye", true), T("RemoteDiscovery", false), T("SystemBackup", true),
                            T("SystemLogging", true), T("FirmwareUpgrade", true), T("SupportedVersions", T("Major", 2), T("Minor", 0)),
                            T("Extension", T("HttpFirmwareUpgrade", true), T("HttpSystemBackup", true), T("HttpSystemLogging", true), T("HttpSupportInformation", true))),
                        T("Security", T("TLS1.1", false), T("TLS1.2", cam.HttpsOn), T("OnboardKeyGeneration", false), T("AccessPolicyConfig", false),
                            T("X.509Token", false), T("SAMLToken", false), T("KerberosToken", false), T("RELToken", false))));
                if (Want("Media"))
                    caps.Add(T("Media", T("XAddr", cam.ServiceUri("media_service", via)),
                        T("StreamingCapabilities", T("RTPMulticast", false), T("RTP_TCP", true), T("RTP_RTSP_TCP", true))));
                if (Want("PTZ") && cam.S.Ptz)
                    caps.Add(T("PTZ", T("XAddr", cam.ServiceUri("ptz_service", via))));
                if (!caps.HasElements) throw new SoapFault(false, "ter:ActionNotSupported", "no such capability category");
                return R(caps);
            }
            case "GetSystemUris":
                return R(D("SystemLogUris", T("SystemLog", T("Type", "System"), T("Uri", cam.FileUri("log/system", via))),
                                            T("SystemLog", T("Type", "Access"), T("Uri", cam.FileUri("log/access", via)))),
                         D("SupportInfoUri", cam.FileUri("support", via)), D("SystemBackupUri", cam.FileUri("backup", via)));
            case "GetNetworkInterfaces":
            {
                bool dhcp = St["Network.IPv4.Dhcp"] == "1";
                var prefixed = T(dhcp ? "FromDHCP" : "Manual", T("Address", St["Network.IPv4.IPAddress"]), T("PrefixLength", CameraState.MaskToPrefix(St["Network.IPv4.SubnetMask"])));
                bool v6 = St["Network.IPv6.Enabled"] == "1";
                var ipv6 = !v6 && !cam.S.Ipv6 ? null : T("IPv6", T("Enabled", v6), T("Config", T("DHCP", St["Network.IPv6.Dhcp"] == "1" ? "Auto" : "Off"),
                    St["Network.IPv6.IPAddress"].Length > 0 ? T("Manual", T("Address", St["Network.IPv6.IPAddress"]), T("PrefixLength", St["Network.IPv6.PrefixLength"])) : null,
                    cam.LinkLocal != null ? T("LinkLocal", T("Address", new IPAddress(cam.LinkLocal.GetAddressBytes())), T("PrefixLength", 64)) : null));
                return R(D("NetworkInterfaces", new XAttribute("token", "eth0"), T("Enabled", true),
                    T("Info", T("Name", "eth0"), T("HwAddress", St["Network.MacAddress"]), T("MTU", 1500)),
                    T("IPv4", T("Enabled", true), T("Config", prefixed, T("DHCP", dhcp))), ipv6));
            }
            case "SetNetworkInterfaces":
            {
                // Only the single interface token "eth0" is accepted. It is the same token
                // GetNetworkInterfaces reports, so a client that echoes the token it read back
                // passes this check.
                if (V(req, "InterfaceToken") != "eth0") throw new SoapFault(true, "ter:InvalidNetworkInterface", "no network interface " + V(req, "InterfaceToken"));
                XElement v4 = C(C(req, "NetworkInterface"), "IPv4"), v6 = C(C(req, "NetworkInterface"), "IPv6");
                bool reboot = false;
                lock (St.Lock)
                {
                    string dhcp = V(v4, "DHCP");
                    if (dhcp != null && St["Network.IPv4.Dhcp"] != (B(dhcp) ? "1" : "0")) { St["Network.IPv4.Dhcp"] = B(dhcp) ? "1" : "0"; reboot = true; }
                    XElement manual = C(v4, "Manual");
                    if (manual != null)
                    {
                        string ip = V(manual, "Address");
                        if (!IPAddress.TryParse(ip, out IPAddress parsed) || parsed.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                            throw new SoapFault(true, "ter:InvalidIPv4Address", "not an IPv4 address: " + ip);
                        string mask = CameraState.PrefixToMask(int.Parse(V(manual, "PrefixLength") ?? "24"));
                        reboot |= St["Network.IPv4.IPAddress"] != ip || St["Network.IPv4.SubnetMask"] != mask;
                        St["Network.IPv4.IPAddress"] = ip;
                        St["Network.IPv4.SubnetMask"] = mask;
                    }
                    if (v6 != null)
                    {
                        var set = new Dictionary<string, string>();
                        if (V(v6, "Enabled") != null) set["Network.IPv6.Enabled"] = B(V(v6, "Enabled")) ? "1" : "0";
                        if (V(v6, "DHCP") != null) set["Network.IPv6.Dhcp"] = V(v6, "DHCP") == "Off" ? "0" : "1";
                        XElement manual6 = C(v6, "Manual");
                        if (manual6 != null)
                        {
                            string ip = V(manual6, "Address");
                            if (!IPAddress.TryParse(ip, out IPAddress parsed) || parsed.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                                throw new SoapFault(true, "ter:InvalidIPv6Address", "not an IPv6 address: " + ip);
                            int prefix = int.Parse(V(manual6, "PrefixLength") ?? "64");
                            if (prefix < 1 || prefix > 128) throw new SoapFault(true, "ter:InvalidIPv6Address", "bad prefix length " + prefix);
                            set["Network.IPv6.IPAddress"] = ip;
                            set["Network.IPv6.PrefixLength"] = prefix.ToString();
                        }
                        foreach (var kv in set)
                        {
                            reboot |= St[kv.Key] != kv.Value;
                            St[kv.Key] = kv.Value;
                        }
                    }
                }
                St.AddLog("network interface set: " + St["Network.IPv4.IPAddress"] + " mask " + St["Network.IPv4.SubnetMask"] + " dhcp " + St["Network.IPv4.Dhcp"]
                          + (v6 == null ? "" : "; IPv6 " + (St["Network.IPv6.Enabled"] == "1" ? "on " : "off ") + St["Network.IPv6.IPAddress"] + "/" + St["Network.IPv6.PrefixLength"] + " dhcp " + St["Network.IPv6.Dhcp"]));
                return R(D("RebootNeeded", reboot));
            }
            case "GetHostname":
                return R(D("HostnameInformation", T("FromDHCP", false), T("Name", St["System.Hostname"])));
            case "SetHostname":
            {
                string h = V(req, "Name") ?? "";
                if (h.Length == 0 || h.Length > 63 || !h.All(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '.') || h.StartsWith("-"))
                    throw new SoapFault(true, "ter:InvalidHostname", "invalid hostname: " + h);
                St["System.Hostname"] = h;
                St.AddLog("hostname set to " + h);
                return R();
            }
            case "SystemReboot":
                cam.ScheduleReboot("ONVIF SystemReboot");
                return R(D("Message", "Rebooting in " + cam.S.RebootSeconds + " seconds"));
            case "GetDNS":
            {
                var info = D("DNSInformation", T("FromDHCP", St["Network.IPv4.Dhcp"] == "1"));
                if (St["Network.IPv4.DNS"].Length > 0) info.Add(T("DNSManual", T("Type", "IPv4"), T("IPv4Address", St["Network.IPv4.DNS"])));
                if (St["Network.IPv6.DNS"].Length > 0) info.Add(T("DNSManual", T("Type", "IPv6"), T("IPv6Address", St["Network.IPv6.DNS"])));
                return R(info);
            }
            case "SetDNS":
            {
                var servers = All(req, "DNSManual").Select(d => V(d, "IPv4Address")).Where(a => !string.IsNullOrEmpty(a)).ToList();
                foreach (string a in servers)
                    if (!IPAddress.TryParse(a, out _)) throw new SoapFault(true, "ter:InvalidIPv4Address", "not an IPv4 address: " + a);
                var servers6 = All(req, "DNSManual").Select(d => V(d, "IPv6Address")).Where(a => !string.IsNullOrEmpty(a)).ToList();
                foreach (string a in servers6)
                    if (!IPAddress.TryParse(a, out IPAddress p) || p.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) throw new SoapFault(true, "ter:InvalidIPv6Address", "not an IPv6 address: " + a);
                St["Network.IPv4.DNS"] = servers.FirstOrDefault() ?? "";
                St["Network.IPv6.DNS"] = servers6.FirstOrDefault() ?? "";
                St.AddLog("DNS set to " + string.Join(" ", new[] { St["Network.IPv4.DNS"], St["Network.IPv6.DNS"] }.Where(x => x.Length > 0)));
                return R();
            }
            case "GetNetworkDefaultGateway":
            {
                var gw = D("NetworkGateway");
                if (St["Network.IPv4.Gateway"].Length > 0) gw.Add(T("IPv4Address", St["Network.IPv4.Gateway"]));
                if (St["Network.IPv6.Gateway"].Length > 0) gw.Add(T("IPv6Address", St["Network.IPv6.Gateway"]));
                return R(gw);
            }
            case "SetNetworkDefaultGateway":
            {
                string gw = All(req, "IPv4Address").Select(x => x.Value.Trim()).FirstOrDefault() ?? "";
                if (gw.Length > 0 && !IPAddress.TryParse(gw, out _)) throw new SoapFault(true, "ter:InvalidGatewayAddress", "not an IPv4 address: " + gw);
                string gw6 = All(req, "IPv6Address").Select(x => x.Value.Trim()).FirstOrDefault() ?? "";
                if (gw6.Length > 0 && (!IPAddress.TryParse(gw6, out IPAddress p6) || p6.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6))
                    throw new SoapFault(true, "ter:InvalidGatewayAddress", "not an IPv6 address: " + gw6);
                St["Network.IPv4.Gateway"] = gw;
                St["Network.IPv6.Gateway"] = gw6;
                St.AddLog("gateway set to " + string.Join(" ", new[] { gw, gw6 }.Where(x => x.Length > 0)));
                return R();
            }
            case "GetNTP":
            {
                var info = D("NTPInformation", T("FromDHCP", St["Time.NTP.FromDHCP"] == "1"));
                string server = St["Time.NTP.Server"];
                if (server.Length > 0)
                    info.Add(IPAddress.TryParse(server, out _) ? T("NTPManual", T("Type", "IPv4"), T("IPv4Address", server))
                                                              : T("NTPManual", T("Type", "DNS"), T("DNSname", server)));
                return R(info);
            }
            case "SetNTP":
            {
                XElement host = All(req, "NTPManual").FirstOrDefault();
                string server = host == null ? "" : (V(host, "IPv4Address") ?? V(host, "DNSname") ?? V(host, "IPv6Address") ?? "");
                St["Time.NTP.FromDHCP"] = B(V(req, "FromDHCP")) ? "1" : "0";
                St["Time.NTP.Server"] = server;
                St.AddLog("NTP server set to " + server);
                return R();
            }
            case "GetSystemDateAndTime":
            {
                DateTime utc = St.UtcNow, local = St.LocalNow;
                XElement DT(string n, DateTime t) => T(n, T("Time", T("Hour", t.Hour), T("Minute", t.Minute), T("Second", t.Second)),
                                                             T("Date", T("Year", t.Year), T("Month", t.Month), T("Day", t.Day)));
                return R(D("SystemDateAndTime", T("DateTimeType", St["Time.NTP.Enabled"] == "1" ? "NTP" : "Manual"), T("DaylightSavings", St.DaylightSavings),
                    T("TimeZone", T("TZ", St["Time.ServerTime.TimeZone"])), DT("UTCDateTime", utc), DT("LocalDateTime", local)));
            }
            case "SetSystemDateAndTime":
            {
                string tz = V(C(req, "TimeZone"), "TZ");
                lock (St.Lock)
                {
                    if (!string.IsNullOrEmpty(tz))
                    {
                        try { St.Write("Time.ServerTime.TimeZone", tz); }
                        catch (FormatException) { throw new SoapFault(true, "ter:InvalidTimeZone", "unsupported time zone: " + tz); }
                    }
                    St.DaylightSavings = B(V(req, "DaylightSavings"));
                    bool ntp = V(req, "DateTimeType") == "NTP";
                    St["Time.NTP.Enabled"] = ntp ? "1" : "0";
                    XElement when = C(req, "UTCDateTime");
                    if (!ntp && when != null)
                    {
                        XElement t = C(when, "Time"), d = C(when, "Date");
                        DateTime utc;
                        try { utc = new DateTime(int.Parse(V(d, "Year")), int.Parse(V(d, "Month")), int.Parse(V(d, "Day")), int.Parse(V(t, "Hour")), int.Parse(V(t, "Minute")), int.Parse(V(t, "Second")), DateTimeKind.Utc); }
                        catch (ArgumentOutOfRangeException) { throw new SoapFault(true, "ter:InvalidDateTime", "invalid date or time"); }
                        St.SetUtc(utc);
                    }
                }
                St.AddLog("date and time set: " + V(req, "DateTimeType") + " " + St.UtcNow.ToString("u") + " TZ " + St["Time.ServerTime.TimeZone"]);
                return R();
            }
            case "GetScopes":
                return R(St.Scopes(cam.S).Select(s => D("Scopes", T("ScopeDef", s.Fixed ? "Fixed" : "Configurable"), T("ScopeItem", s.Item))));
            case "SetScopes":
            case "AddScopes":
            {
                var items = All(req, name == "SetScopes" ? "Scopes" : "ScopeItem").Select(x => x.Value.Trim()).ToList();
                foreach (string s in items)
                    if (!Uri.TryCreate(s, UriKind.Absolute, out _)) throw new SoapFault(true, "ter:InvalidArgVal", "not a scope URI: " + s);
                St.SetScopes(items, cam.S, name == "SetScopes");
                St.AddLog(name + ": " + string.Join(" ", items));
                cam.MetadataChanged();
                return R();
            }
            case "RemoveScopes":
            {
                var removed = St.RemoveScopes(All(req, "ScopeItem").Select(x => x.Value.Trim()).ToList());
                if (removed.Count == 0) throw new SoapFault(true, "ter:NoScope", "no such configurable scope");
                cam.MetadataChanged();
                return R(removed.Select(s => D("ScopeItem", s)));
            }
            case "GetUsers":
                lock (St.Lock) return R(St.Users.Select(u => D("User", T("Username", u.Name), T("UserLevel", u.Level))));
            case "CreateUsers":
            case "SetUser":
            {
                lock (St.Lock)
                {
                    var users = All(req, "User").Select(u => new CameraUser { Name = V(u, "Username"), Password = V(u, "Password"), Level = V(u, "UserLevel") }).ToList();
                    foreach (var u in users)
                    {
                        if (string.IsNullOrEmpty(u.Name)) throw new SoapFault(true, "ter:InvalidArgVal", "empty user name");
                        if (!new[] { "Administrator", "Operator", "User", "Anonymous", "Extended" }.Contains(u.Level)) throw new SoapFault(true, "ter:InvalidArgVal", "unknown user level " + u.Level);
                        bool exists = St.FindUser(u.Name) != null;
                        if (name == "CreateUsers" && exists) throw new SoapFault(true, "ter:UsernameClash", "user exists: " + u.Name);
                        if (name == "SetUser" && !exists) throw new SoapFault(true, "ter:UsernameMissing", "no such user: " + u.Name);
                    }
                    foreach (var u in users)
                    {
                        CameraUser old = St.FindUser(u.Name);
                        if (old == null) St.Users.Add(u);
                        else { if (u.Password != null) old.Password = u.Password; old.Level = u.Level; }
                        St.AddLog((old == null ? "user created: " : "user changed: ") + u.Name + " (" + u.Level + ")");
                    }
                }
                return R();
            }
            case "DeleteUsers":
            {
                lock (St.Lock)
                {
                    var names = All(req, "Username").Select(x => x.Value.Trim()).ToList();
                    foreach (string n in names)
                        if (St.FindUser(n) == null) throw new SoapFault(true, "ter:UsernameMissing", "no such user: " + n);
                    St.Users.RemoveAll(u => names.Contains(u.Name));
                    St.AddLog("users deleted: " + string.Join(", ", names));
                }
                return R();
            }
            case "SetSystemFactoryDefault":
                cam.FactoryDefault(V(req, "FactoryDefault") != "Soft");
                return R();
            case "GetSystemBackup":
                outAttachments.Add(("backup.cfg", "application/octet-stream", Encoding.UTF8.GetBytes(St.ToText())));
                return R(D("BackupFiles", T("Name", "backup.cfg"), T("Data", new XAttribute(XMIME + "contentType", "application/octet-stream"), Include("backup.cfg"))));
            case "RestoreSystem":
            {
                var files = All(req, "BackupFiles").ToList();
                if (files.Count == 0) throw new SoapFault(true, "ter:InvalidBackupFile", "no backup file");
                foreach (XElement f in files)
                {
                    byte[] data = Attachment(C(f, "Data"));
                    if (!cam.Restore(Encoding.UTF8.GetString(data))) throw new SoapFault(true, "ter:InvalidBackupFile", "not a backup of this camera: " + V(f, "Name"));
                }
                cam.ScheduleReboot("restored a backup");
                return R();
            }
            case "GetSystemLog":
            {
                string kind = V(req, "LogType") ?? "System";
                outAttachments.Add(("log-" + kind.ToLowerInvariant() + ".txt", "text/plain", Encoding.UTF8.GetBytes(cam.LogText(kind))));
                return R(D("SystemLog", T("Binary", new XAttribute(XMIME + "contentType", "text/plain"), Include("log-" + kind.ToLowerInvariant() + ".txt"))));
            }
            case "GetSystemSupportInformation":
                outAttachments.Add(("support.txt", "text/plain", Encoding.UTF8.GetBytes(cam.SupportText())));
                return R(D("SupportInformation", T("Binary", new XAttribute(XMIME + "contentType", "text/plain"), Include("support.txt"))));
            case "UpgradeSystemFirmware":
            {
                byte[] image = Attachment(C(req, "Firmware"));
                string error = cam.Upgrade(image);
                if (error != null) throw new SoapFault(true, "ter:InvalidFirmware", error);
                return R(D("Message", "Firmware " + St["System.Version.Firmware"] + " installed; rebooting"));
            }
            case "StartFirmwareUpgrade":
                return R(D("UploadUri", cam.FileUri("firmware", via)), D("UploadDelay", "PT1S"), D("ExpectedDownTime", "PT" + cam.S.RebootSeconds + "S"));
            case "StartSystemRestore":
                return R(D("UploadUri", cam.FileUri("restore", via)), D("ExpectedDownTime", "PT" + cam.S.RebootSeconds + "S"));
        }
        throw new SoapFault(false, "ter:ActionNotSupported", "operation not supported: tds:" + name);
    }

    static XElement Include(string id) => new XElement(XOP + "Include", new XAttribute("href", "cid:" + id));

    byte[] Attachment(XElement data)
    {
        string href = (string)data?.Descendants(XOP + "Include").FirstOrDefault()?.Attribute("href");
        if (href == null)
        {
            // base64 inline instead of an xop:Include
            if (data != null && data.Value.Trim().Length > 0) return Convert.FromBase64String(data.Value.Trim());
            throw new SoapFault(true, "ter:InvalidArgVal", "attachment missing");
        }
        string id = Uri.UnescapeDataString(href.StartsWith("cid:", StringComparison.OrdinalIgnoreCase) ? href.Substring(4) : href).Trim('<', '>');
        foreach (var a in inAttachments)
            if (string.Equals(Uri.UnescapeDataString(a.Id.StartsWith("cid:") ? a.Id.Substring(4) : a.Id).Trim('<', '>'), id, StringComparison.OrdinalIgnoreCase))
                return a.Data;
        throw new SoapFault(true, "ter:InvalidArgVal", "no attachment " + href);
    }
    #endregion

    #region media
    List<(string Token, int Stream)> Profiles()
    {
        var list = new List<(string, int)>();
        for (int i = 1; i <= 3; i++)
            if (St["Stream." + i + ".Enabled"] == "1") list.Add(("profile_" + i, i));
        return list;
    }

    int ProfileStream(string token)
    {
        var p = Profiles().Find(x => x.Token == token);
        if (p.Token == null) throw new SoapFault(true, "ter:NoProfile", "no media profile " + token);
        return p.Stream;
    }

    XElement Media(XElement req, string name)
    {
        XElement R(params object[] content) => new XElement(TRT + (name + "Response"), content);
        XElement T(string n, params object[] content) => new XElement(TT + n, content);
        switch (name)
        {
            case "GetProfiles":
                return R(Profiles().Select(p => new XElement(TRT + "Profiles", new XAttribute("token", p.Token), new XAttribute("fixed", true),
                    T("Name", "Stream " + p.Stream),
                    T("VideoSourceConfiguration", new XAttribute("token", "vsc_1"), T("Name", "Video source"), T("UseCount", Profiles().Count), T("SourceToken", "video_1"),
                        T("Bounds", new XAttribute("x", 0), new XAttribute("y", 0), new XAttribute("width", 1920), new XAttribute("height", 1080))),
                    T("VideoEncoderConfiguration", new XAttribute("token", "vec_" + p.Stream), T("Name", "Encoder " + p.Stream), T("UseCount", 1),
                        T("Encoding", St["Stream." + p.Stream + ".Codec"] == "MJPEG" ? "JPEG" : "H264"),
                        T("Quality", float.TryParse(St["Stream." + p.Stream + ".MJPEG.Quality"], NumberStyles.Float, CultureInfo.InvariantCulture, out float q) ? F(q) : "50")),
                    cam.S.Ptz ? T("PTZConfiguration", new XAttribute("token", "ptz_1"), T("Name", "PTZ"), T("UseCount", Profiles().Count), T("NodeToken", "ptz_node_1")) : null)));
            case "GetStreamUri":
            {
                int stream = ProfileStream(V(req, "ProfileToken"));
                if (St["Network.Rtsp.Enabled"] != "1") throw new SoapFault(false, "ter:StreamingNotSupported", "RTSP is disabled");
                return R(new XElement(TRT + "MediaUri", T("Uri", "rtsp://" + cam.Host(via) + ":" + St["Network.Rtsp.Port"] + "/stream" + stream),
                    T("InvalidAfterConnect", false), T("InvalidAfterReboot", false), T("Timeout", "PT0S")));
            }
            case "GetSnapshotUri":
            {
                int stream = ProfileStream(V(req, "ProfileToken"));
                return R(new XElement(TRT + "MediaUri", T("Uri", cam.BaseUri(via) + "snapshot/" + stream + ".png"),
                    T("InvalidAfterConnect", false), T("InvalidAfterReboot", false), T("Timeout", "PT0S")));
            }
        }
        throw new SoapFault(false, "ter:ActionNotSupported", "operation not supported: trt:" + name);
    }
    #endregion

    #region ptz
    XElement Ptz(XElement req, string name)
    {
        XElement R(params object[] content) => new XElement(TPTZ + (name + "Response"), content);
        XElement T(string n, params object[] content) => new XElement(TT + n, content);
        XElement Vec(string n, float p, float t, float z) => T(n, T("PanTilt", new XAttribute("x", F(p)), new XAttribute("y", F(t))), T("Zoom", new XAttribute("x", F(z))));
        ProfileStream(V(req, "ProfileToken"));
        float Attr(XElement e, string vec, string a, float fallback)
        {
            string v = (string)C(e, vec)?.Attribute(a);
            return v == null ? fallback : XmlConvert.ToSingle(v);
        }
        lock (St.Lock)
        {
            St.SettleMove();
            switch (name)
            {
                case "GetPresets":
                    return R(St.Presets.Select(p => new XElement(TPTZ + "Preset", new XAttribute("token", p.Token), T("Name", p.Name), Vec("PTZPosition", p.Pan, p.Tilt, p.Zoom))));
                case "SetPreset":
                {
                    string token = V(req, "PresetToken");
                    PtzPreset p = token == null ? null : St.Presets.Find(x => x.Token == token);
                    if (token != null && p == null) throw new SoapFault(true, "ter:NoToken", "no preset " + token);
                    if (p == null) St.Presets.Add(p = new PtzPreset { Token = "preset_" + St.NextPreset++ });
                    p.Name = V(req, "PresetName") ?? p.Name ?? p.Token;
                    (p.Pan, p.Tilt, p.Zoom) = (St.Pan, St.Tilt, St.Zoom);
                    St.AddLog("PTZ preset " + p.Token + " \"" + p.Name + "\" set");
                    return R(new XElement(TPTZ + "PresetToken", p.Token));
                }
                case "RemovePreset":
                    if (St.Presets.RemoveAll(x => x.Token == V(req, "PresetToken")) == 0) throw new SoapFault(true, "ter:NoToken", "no preset " + V(req, "PresetToken"));
                    return R();
                case "GotoPreset":
                {
                    PtzPreset p = St.Presets.Find(x => x.Token == V(req, "PresetToken")) ?? throw new SoapFault(true, "ter:NoToken", "no preset " + V(req, "PresetToken"));
                    (St.Pan, St.Tilt, St.Zoom) = (p.Pan, p.Tilt, p.Zoom);
                    return R();
                }
                case "GotoHomePosition":
                    (St.Pan, St.Tilt, St.Zoom) = (St.HomePan, St.HomeTilt, St.HomeZoom);
                    return R();
                case "SetHomePosition":
                    (St.HomePan, St.HomeTilt, St.HomeZoom) = (St.Pan, St.Tilt, St.Zoom);
                    return R();
                case "ContinuousMove":
                {
                    XElement v = C(req, "Velocity");
                    St.VelPan = Attr(v, "PanTilt", "x", 0); St.VelTilt = Attr(v, "PanTilt", "y", 0); St.VelZoom = Attr(v, "Zoom", "x", 0);
                    St.MoveStart = DateTime.UtcNow;
                    string timeout = V(req, "Timeout");
                    // A missing Timeout lets the move run for one minute. A given Timeout is
                    // parsed as an xs:duration, so "PT5S" gives five seconds; a malformed one
                    // throws FormatException, which Handle turns into ter:InvalidArgVal.
                    St.MoveUntil = DateTime.UtcNow + (string.IsNullOrEmpty(timeout) ? TimeSpan.FromMinutes(1) : XmlConvert.ToTimeSpan(timeout));
                    return R();
                }
                case "RelativeMove":
                {
                    XElement t = C(req, "Translation");
                    // Any Speed element in the request is ignored and the position jumps to its
                    // new value at once, clamped to -1..1 for pan and tilt and 0..1 for zoom.
                    // Because only ContinuousMove sets velocities, GetStatus never reports MOVING
                    // after a relative or absolute move, unlike a device that travels at the
                    // requested speed.
                    St.Pan = CameraState.Clamp(St.Pan + Attr(t, "PanTilt", "x", 0), -1, 1);
                    St.Tilt = CameraState.Clamp(St.Tilt + Attr(t, "PanTilt", "y", 0), -1, 1);
                    St.Zoom = CameraState.Clamp(St.Zoom + Attr(t, "Zoom", "x", 0), 0, 1);
                    return R();
                }
                case "AbsoluteMove":
                {
                    XElement p = C(req, "Position");
                    // An axis left out of Position keeps its current value, since that value is
                    // passed as the fallback. For example, a request with only Zoom x="0.5"
                    // changes zoom and leaves pan and tilt where they were.
                    St.Pan = CameraState.Clamp(Attr(p, "PanTilt", "x", St.Pan), -1, 1);
                    St.Tilt = CameraState.Clamp(Attr(p, "PanTilt", "y", St.Tilt), -1, 1);
                    St.Zoom = CameraState.Clamp(Attr(p, "Zoom", "x", St.Zoom), 0, 1);
                    return R();
                }
                case "Stop":
                    if (V(req, "PanTilt") != "false") St.VelPan = St.VelTilt = 0;
                    if (V(req, "Zoom") != "false") St.VelZoom = 0;
                    return R();
                case "GetStatus":
                {
                    bool moving = St.VelPan != 0 || St.VelTilt != 0 || St.VelZoom != 0;
                    DateTime utc = St.UtcNow;
                    return R(new XElement(TPTZ + "PTZStatus", Vec("Position", St.Pan, St.Tilt, St.Zoom),
                        T("MoveStatus", T("PanTilt", moving ? "MOVING" : "IDLE"), T("Zoom", St.VelZoom != 0 ? "MOVING" : "IDLE")),
                        T("UtcTime", utc.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))));
                }
                case "SendAuxiliaryCommand":
                {
                    string data = V(req, "AuxiliaryData") ?? "";
                    int bar = data.IndexOf('|');
                    if (bar <= 0) throw new SoapFault(true, "ter:InvalidArgVal", "auxiliary command is not name|value: " + data);
                    St.Auxiliary[data.Substring(0, bar)] = data.Substring(bar + 1);
                    St.AddLog("PTZ auxiliary " + data);
                    return R(new XElement(TPTZ + "AuxiliaryResponse", data.Substring(0, bar) + "|" + St.Auxiliary[data.Substring(0, bar)]));
                }
            }
        }
        throw new SoapFault(false, "ter:ActionNotSupported", "operation not supported: tptz:" + name);
    }
    #endregion
}
