// Stand-in camera: one played camera: its own network interface and address, its HTTP(S) server,
// discovery, reboot, factory default, address moves, firmware and backup handling.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace CameraStandIn;

public sealed class Camera
{
    public readonly CameraSettings S;
    public CameraState State;
    public IPAddress Active;
    public int ActivePrefix;
    public IPAddress LinkLocal, Global6;        // IPv6 (Network.IPv6.Enabled=1): link-local of its interface, manual address
    int global6Prefix;
    public string Status = "stopped";
    WebApplication web;
    Discovery discovery;
    X509Certificate2 cert;
    bool webHttp, webHttps;
    string advertised;
    readonly SemaphoreSlim life = new(1, 1);

    public Camera(CameraSettings s) { S = s; }

    /// <summary>iAPI "Security.SessionAuthentication": Digest cameras challenge with Digest, Basic ones with Basic; both take either.</summary>
    public bool DigestOnly => State["Security.SessionAuthentication"].Equals("Digest", StringComparison.OrdinalIgnoreCase);
    public bool HttpsOn => State["Network.Https.Enabled"] == "1";
    public bool HttpOn => State["Network.Http.Enabled"] == "1" || !HttpsOn;
    /// <summary>The address for URIs: the one a request came to (IPv6 in brackets, without its scope), else Active.</summary>
    public string Host(IPAddress via = null)
    {
        IPAddress a = via ?? Active;
        return a.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + new IPAddress(a.GetAddressBytes()) + "]" : a.ToString();
    }
    public string BaseUri(IPAddress via = null) => (HttpOn ? "http" : "https") + "://" + Host(via) + "/";
    public string ServiceUri(string service, IPAddress via = null) => BaseUri(via) + "onvif/" + service;
    public string FileUri(string name, IPAddress via = null) => BaseUri(via) + "onvif/files/" + name;
    IEnumerable<IPAddress> Addresses => new[] { Active, LinkLocal, Global6 }.Where(a => a != null);
    string Metadata => string.Join(" ", State.Scopes(S).Select(x => x.Item)) + " " + ServiceUri("device_service");

    public async Task StartAsync()
    {
        State = CameraState.FactoryState(S);
        Active = S.Address;
        ActivePrefix = S.PrefixLength;
        NetLink.Create(S);
        await BringUp();
    }

    public async Task StopAsync()
    {
        await life.WaitAsync();
        try
        {
            if (Status == "up") await GoDown();
            NetLink.Delete(S);
            Status = "stopped";
        }
        finally { life.Release(); }
    }

    async Task BringUp()
    {
        NetLink.AddAddress(S, Active, ActivePrefix);
        if (State["Network.IPv6.Enabled"] == "1" && NetLink.Own(S))
        {
            LinkLocal = NetLink.LinkLocal(S);
            NetLink.AddAddress(S, LinkLocal, 64);
            if (State["Network.IPv6.Dhcp"] != "1" && IPAddress.TryParse(State["Network.IPv6.IPAddress"], out IPAddress manual))
            {
                global6Prefix = int.TryParse(State["Network.IPv6.PrefixLength"], out int p) ? p : 64;
                NetLink.AddAddress(S, Global6 = manual, global6Prefix);
            }
        }
        await StartWeb();
        discovery = new Discovery(this);
        discovery.Start();
        Status = "up";
        advertised = Metadata;
        discovery.Hello();
        State.AddLog("started at " + string.Join(", ", Addresses));
        Console.WriteLine("READY " + S.Kind + " " + Active + " " + S.Mac + " " + S.Name);
    }

    async Task GoDown()
    {
        Status = "rebooting";
        discovery.Bye();
        discovery.Stop();
        await StopWeb();
        NetLink.DelAddress(S, Active, ActivePrefix);
        if (Global6 != null) NetLink.DelAddress(S, Global6, global6Prefix);
        LinkLocal = Global6 = null;
    }

    async Task StartWeb()
    {
        webHttp = HttpOn;
        webHttps = HttpsOn;
        if (webHttps && cert == null) cert = MakeCertificate();
        var b = WebApplication.CreateSlimBuilder();
        b.Logging.ClearProviders();
        b.WebHost.UseKestrel(o =>
        {
            o.Limits.MaxRequestBodySize = 512L << 20;
            foreach (IPAddress a in Addresses)
            {
                if (webHttp) o.Listen(a, 80);
                if (webHttps) o.Listen(a, 443, l => l.UseHttps(cert));
            }
        });
        b.WebHost.UseSockets(o => o.CreateBoundListenSocket = ep =>
        {
            var s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            NetLink.BindToDevice(s, S);
            s.Bind(ep);
            return s;
        });
        web = b.Build();
        web.Run(Route);
        await web.StartAsync();
    }

    async Task StopWeb()
    {
        if (web == null) return;
        await web.StopAsync(TimeSpan.FromSeconds(2));
        await web.DisposeAsync();
        web = null;
    }

    X509Certificate2 MakeCertificate()
    {
        using RSA rsa = RSA.Create(2048);
        var req = new CertificateRequest("CN=" + S.Hostname + ", O=" + S.Manufacturer, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(Active);
        san.AddDnsName(S.Hostname);
        req.CertificateExtensions.Add(san.Build());
        using X509Certificate2 made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
    }

    #region what the tool sets off
    /// <summary>Goes away (Bye), applies the pending network settings, comes back and says Hello.</summary>
    public void ScheduleReboot(string why)
    {
        State.AddLog("reboot: " + why);
        _ = Task.Run(async () =>
        {
            await Task.Delay(300);      // the reply goes out first
            await life.WaitAsync();
            try
            {
                if (Status != "up") return;
                Console.WriteLine("REBOOT " + Active + " (" + why + ")");
                // Unlike a real camera, no operating system restarts here. The web server and
                // discovery are stopped, the stub waits S.RebootSeconds, and then it starts them
                // again in the same process. The in-memory State is kept through all of this, and
                // only the IPv4 address and mask keys are taken up anew.
                await GoDown();
                await Task.Delay(S.RebootSeconds * 1000);
                IPAddress old = Active;
                if (IPAddress.TryParse(State["Network.IPv4.IPAddress"], out IPAddress next)) Active = next;
                ActivePrefix = CameraState.MaskToPrefix(State["Network.IPv4.SubnetMask"]);
                if (!old.Equals(Active))
                {
                    cert = null;
                    Console.WriteLine("MOVED " + old + " -> " + Active);
                }
                await BringUp();
            }
            catch (Exception e) { Console.Error.WriteLine("reboot of " + Active + " failed: " + e); }
            finally { life.Release(); }
        });
    }

    /// <summary>After iAPI updates: HTTP/HTTPS switches restart the web server; new names or addresses are announced.</summary>
    public void SettingsChanged()
    {
        _ = Task.Run(async () =>
        {
            await Task.Delay(300);
            await life.WaitAsync();
            try
            {
                if (Status != "up") return;
                if (webHttp != HttpOn || webHttps != HttpsOn)
                {
                    await StopWeb();
                    await StartWeb();
                    State.AddLog("web server: http " + (webHttp ? "on" : "off") + ", https " + (webHttps ? "on" : "off"));
                }
                if (advertised != Metadata) MetadataChanged();
            }
            finally { life.Release(); }
        });
    }

    public void MetadataChanged()
    {
        State.MetadataVersion++;
        advertised = Metadata;
        discovery?.Hello();
    }

    public void FactoryDefault(bool hard)
    {
        CameraState fresh = CameraState.FactoryState(S);
        if (!hard)
            foreach (var kv in State.Keys.Where(k => k.Key.StartsWith("Network.IPv4.") || k.Key.StartsWith("Network.IPv6.")).ToList()) fresh.Keys[kv.Key] = kv.Value;
        fresh.Log.AddRange(State.Log);
        State = fresh;
        ScheduleReboot((hard ? "hard" : "soft") + " factory default");
    }

    /// <summary>Applies a backup made by GetSystemBackup of a camera of the same model; false if it is not one.</summary>
    public bool Restore(string text)
    {
        var lines = text.Split('\n').Select(l => l.Trim('\r')).ToList();
        if (!lines.Contains("System.ModelName=" + State["System.ModelName"])) return false;
        State.ApplyText(string.Join("\n", lines.Where(l => !CameraState.IsReadOnly(l.Split('=')[0]))), false);
        State.AddLog("backup restored");
        return true;
    }

    /// <summary>
    /// Installs a firmware image: empty files and images naming another model (a "Model=" line in
    /// their header) are refused; a "Version=" line gives the new firmware version. Reboots.
    /// </summary>
    public string Upgrade(byte[] image)
    {
        if (image == null || image.Length == 0) return "Firmware file is not correct: empty file";
        // This stub only reads up to the first 4096 bytes as ASCII text, looking for a Model and a
        // Version line. None of the image is stored or run, whereas a camera that accepts firmware
        // writes it to its flash before rebooting. Any other non-empty file is accepted, and if it
        // has no Version line the firmware version stays as it was.
        string head = Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, 4096));
        string Field(string name) => head.Split('\n').Select(l => l.Trim('\r', ' ')).FirstOrDefault(l => l.StartsWith(name + "="))?.Substring(name.Length + 1);
        string model = Field("Model");
        if (model != null && model != State["System.ModelName"]) return "Firmware file is not correct: it is for model " + model;
        string version = Field("Version");
        if (version != null) State.Keys["System.Version.Firmware"] = version;
        State.AddLog("firmware installed (" + image.Length + " bytes), version " + State["System.Version.Firmware"]);
        ScheduleReboot("firmware upgrade");
        return null;
    }

    public string LogText(string kind)
    {
        lock (State.Lock)
            return string.Join("\r\n", State.Log.Where(l => kind != "Access" || l.Contains("user") || l.Contains("credentials") || l.Contains("refused"))) + "\r\n";
    }

    public string SupportText() => "Support information of " + S.Model + " " + S.MacHex + "\r\n\r\n" + State.ToText() + "\r\nLog:\r\n" + LogText("System");
    #endregion

    #region HTTP routes
    async Task Route(HttpContext ctx)
    {
        string path = ctx.Request.Path.Value ?? "/";
        string method = ctx.Request.Method;
        // Real cameras have no such route; this stub alone answers it, with its whole state as
        // JSON, unchecked by any login and even when ONVIF is off.
        if (path == "/_stub/state")
        {
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(State.ToJson(S, Active.ToString(), Addresses.Skip(1).Select(a => new IPAddress(a.GetAddressBytes()).ToString()), Status));
            return;
        }
        if (method == "POST" && (path == "/onvif/device_service" || path == "/onvif/media_service" || path == "/onvif/ptz_service") && S.IsOnvif)
        {
            await Onvif.Handle(ctx, this);
            return;
        }
        if (path.StartsWith("/iAPI/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/cgi-bin/admin/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/php/"))
        {
            await Iapi.Handle(ctx, this);
            return;
        }
        bool isFile = path.StartsWith("/onvif/files/") && S.IsOnvif;
        bool isSnapshot = path.StartsWith("/snapshot/") && method == "GET";
        if (!isFile && !isSnapshot && path != "/")
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        if (State.Users.Count > 0 && HttpAuth.Authorize(ctx, this, out _) == null)
        {
            await ctx.Request.Body.CopyToAsync(Stream.Null);
            await HttpAuth.Challenge(ctx, this, DigestOnly);
            return;
        }
        if (path == "/")
        {
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync("<html><head><title>" + WebUtility.HtmlEncode(State["System.FriendlyName"]) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(State["System.FriendlyName"]) + "</h1><p>" + WebUtility.HtmlEncode(State["System.ModelName"] + " " + State["System.Version.Firmware"]) + "</p></body></html>");
            return;
        }
        if (isSnapshot)
        {
            if (!int.TryParse(Path.GetFileNameWithoutExtension(path), out int stream) || State["Stream." + stream + ".Enabled"] != "1")
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            byte[] png = Snapshot.Png(this, stream);
            ctx.Response.ContentType = "image/png";
            ctx.Response.ContentLength = png.Length;
            await ctx.Response.Body.WriteAsync(png);
            return;
        }
        string file = path.Substring("/onvif/files/".Length);
        string text = null;
        switch (method + " " + file)
        {
            case "GET log/system": text = LogText("System"); break;
            case "GET log/access": text = LogText("Access"); break;
            case "GET support": text = SupportText(); break;
            case "GET backup": text = State.ToText(); break;
            case "POST firmware":
            {
                string error = Upgrade(await Iapi.UploadedFile(ctx, null));
                ctx.Response.StatusCode = error == null ? 200 : 415;
                await ctx.Response.WriteAsync(error ?? "OK");
                return;
            }
            case "POST restore":
            {
                byte[] data = await Iapi.UploadedFile(ctx, null);
                bool ok = data != null && Restore(Encoding.UTF8.GetString(data));
                if (ok) ScheduleReboot("restored a backup");
                ctx.Response.StatusCode = ok ? 200 : 415;
                await ctx.Response.WriteAsync(ok ? "OK" : "not a backup of this camera");
                return;
            }
        }
        if (text == null)
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        ctx.Response.ContentType = file == "backup" ? "application/octet-stream" : "text/plain; charset=utf-8";
        await ctx.Response.WriteAsync(text);
    }
    #endregion
}

/// <summary>The camera's own macvlan interface (its MAC) on the namespace's link, and its address.</summary>
public static class NetLink
{
    public static bool Own(CameraSettings s) => !s.Link.Equals("none", StringComparison.OrdinalIgnoreCase);

    public static void Create(CameraSettings s)
    {
        if (!Own(s)) return;
        Ip("link del " + s.InterfaceName, true);
        Ip($"link add {s.InterfaceName} link {s.Link} address {s.Mac} type macvlan mode bridge", false);
        // Only the interface holding an address answers ARP for it, so each camera shows its own MAC.
        File.WriteAllText("/proc/sys/net/ipv4/conf/all/arp_ignore", "1");
        File.WriteAllText("/proc/sys/net/ipv4/conf/all/arp_announce", "2");
        // No duplicate address detection: its IPv6 addresses are usable (bindable) at once.
        if (s.Ipv6) File.WriteAllText($"/proc/sys/net/ipv6/conf/{s.InterfaceName}/accept_dad", "0");
        Ip($"link set {s.InterfaceName} up", false);
    }

    public static void Delete(CameraSettings s)
    {
        if (Own(s)) Ip("link del " + s.InterfaceName, true);
    }

    public static void AddAddress(CameraSettings s, IPAddress ip, int prefix)
    {
        // IPv6: "replace", as the kernel may have made the link-local address already.
        if (Own(s) && ip.AddressFamily == AddressFamily.InterNetworkV6) Ip($"-6 addr replace {new IPAddress(ip.GetAddressBytes())}/{prefix} dev {s.InterfaceName} nodad", false);
        else if (Own(s)) Ip($"addr add {ip}/{prefix} dev {s.InterfaceName}", false);
    }

    public static void DelAddress(CameraSettings s, IPAddress ip, int prefix)
    {
        if (Own(s)) Ip($"addr del {new IPAddress(ip.GetAddressBytes())}/{prefix} dev {s.InterfaceName}", true);
    }

    /// <summary>The EUI-64 link-local address of its MAC, scoped to its interface.</summary>
    public static IPAddress LinkLocal(CameraSettings s)
    {
        byte[] m = Convert.FromHexString(s.MacHex);
        byte[] a = { 0xfe, 0x80, 0, 0, 0, 0, 0, 0, (byte)(m[0] ^ 2), m[1], m[2], 0xff, 0xfe, m[3], m[4], m[5] };
        int index = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name == s.InterfaceName).GetIPProperties().GetIPv6Properties().Index;
        return new IPAddress(a, index);
    }

    /// <summary>SO_BINDTODEVICE: the socket sends and hears only through the camera's interface.</summary>
    public static void BindToDevice(Socket socket, CameraSettings s)
    {
        if (Own(s)) socket.SetRawSocketOption(1 /* SOL_SOCKET */, 25 /* SO_BINDTODEVICE */, Encoding.ASCII.GetBytes(s.InterfaceName + "\0"));
    }

    static void Ip(string args, bool mayFail)
    {
        var psi = new ProcessStartInfo("ip", args) { RedirectStandardError = true, RedirectStandardOutput = true };
        using Process p = Process.Start(psi);
        string err = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0 && !mayFail) throw new InvalidOperationException("ip " + args + ": " + err.Trim());
    }
}
