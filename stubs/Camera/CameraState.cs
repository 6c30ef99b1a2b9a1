// Stand-in camera: what one camera holds in memory (its iAPI keys, users, clock, scopes, PTZ,
// log). ONVIF and iAPI both read and write these, so what the tool writes reads back.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

namespace CameraStandIn;

public sealed class CameraUser
{
    public string Name;
    public string Password;
    public string Level;    // ONVIF UserLevel name: Administrator, Operator, User, Anonymous, Extended
}

public sealed class PtzPreset
{
    public string Token;
    public string Name;
    public float Pan, Tilt, Zoom;
}

public sealed class CameraState
{
    const string NameScope = "onvif://www.onvif.org/name/";
    static readonly string[] ReadOnlyKeys = { "System.ModelName", "System.ProductCode", "System.SerialNumber", "System.Version.Firmware", "System.Version.iAPI", "System.Manufacturer", "System.HardwareId", "Network.MacAddress" };
    static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        { "System.CameraTitle", "System.FriendlyName" },
        { "Security.HTTPMethod.Https", "Network.Https.Enabled" },
        { "Security.HTTPMethod.Http.Enabled", "Network.Http.Enabled" },
        { "Network.Dhcp", "Network.IPv4.Dhcp" },
    };

    public readonly Dictionary<string, string> Keys = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<CameraUser> Users = new();
    public readonly List<string> ExtraScopes = new();
    public readonly List<PtzPreset> Presets = new();
    public readonly List<string> Log = new();
    public TimeSpan ClockOffset;
    public bool DaylightSavings;
    public float Pan, Tilt, Zoom, HomePan, HomeTilt, HomeZoom;
    public float VelPan, VelTilt, VelZoom;
    public DateTime MoveStart, MoveUntil;
    public int MetadataVersion = 1;
    public int NextPreset = 1;
    public readonly Dictionary<string, string> Auxiliary = new(StringComparer.OrdinalIgnoreCase);

    public object Lock => this;

    public static CameraState FactoryState(CameraSettings s)
    {
        var st = new CameraState();
        string defaults = Path.Combine(AppContext.BaseDirectory, "defaults.ini");
        st.ApplyText(File.ReadAllText(defaults), false);
        var k = st.Keys;
        k["System.FriendlyName"] = s.Name;
        k["System.Hostname"] = s.Hostname;
        k["System.ModelName"] = s.Model;
        k["System.ProductCode"] = s.ProductCode;
        k["System.SerialNumber"] = s.Serial;
        k["System.Version.Firmware"] = s.Firmware;
        k["System.Version.iAPI"] = s.IapiVersion == 2 ? "2.0" : "3.4.4";
        k["System.Manufacturer"] = s.Manufacturer;
        k["System.HardwareId"] = s.ProductCode;
        k["Network.MacAddress"] = s.Mac.ToUpperInvariant();
        k["Network.IPv4.IPAddress"] = s.Address.ToString();
        k["Network.IPv4.SubnetMask"] = PrefixToMask(s.PrefixLength);
        k["Network.IPv4.Gateway"] = s.Gateway;
        k["Network.IPv4.DNS"] = s.Dns;
        k["Network.IPv4.Dhcp"] = "0";
        if (s.Ipv6) k["Network.IPv6.Enabled"] = "1";
        k["Security.SessionAuthentication"] = s.Auth == "basic" ? "Basic" : "Digest";
        st.Users.Add(new CameraUser { Name = s.User, Password = s.Password, Level = "Administrator" });
        if (s.Ptz)
            st.Presets.Add(new PtzPreset { Token = "preset_" + st.NextPreset++, Name = "Home view" });
        st.AddLog("factory settings");
        return st;
    }

    public void AddLog(string text)
    {
        lock (Lock)
        {
            Log.Add(DateTime.UtcNow.Add(ClockOffset).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text);
            if (Log.Count > 500) Log.RemoveAt(0);
        }
    }

    public static string Canonical(string key) => Aliases.TryGetValue(key, out string real) ? real : key;

    public static bool IsReadOnly(string key) => ReadOnlyKeys.Contains(Canonical(key), StringComparer.OrdinalIgnoreCase);

    /// <summary>Key=Value lines for a read of one group: the key itself, or every key under it.</summary>
    public List<string> Read(string group)
    {
        var lines = new List<string>();
        lock (Lock)
        {
            var view = View();
            string real = Canonical(group);
            if (view.TryGetValue(real, out string v))
            {
                lines.Add(group + "=" + v);
                return lines;
            }
            foreach (var kv in view)
                if (kv.Key.StartsWith(real + ".", StringComparison.OrdinalIgnoreCase))
                    lines.Add(kv.Key + "=" + kv.Value);
        }
        return lines;
    }

    public bool Knows(string key) => Keys.ContainsKey(Canonical(key)) || IsClockKey(Canonical(key));

    /// <summary>Stores one value; clock keys move the camera's clock.</summary>
    public void Write(string key, string value)
    {
        lock (Lock)
        {
            string real = Canonical(key);
            if (IsClockKey(real))
            {
                SetClockPart(real, value);
                return;
            }
            if (real.Equals("Time.ServerTime.TimeZone", StringComparison.OrdinalIgnoreCase))
                PosixTimeZone.Parse(value);   // throws on a zone the camera cannot use
            Keys[real] = value;
        }
    }

    public string this[string key]
    {
        get { lock (Lock) { return Keys.TryGetValue(Canonical(key), out string v) ? v : ""; } }
        set { lock (Lock) { Keys[Canonical(key)] = value ?? ""; } }
    }

    #region clock
    public DateTime UtcNow => DateTime.UtcNow.Add(ClockOffset);

    public PosixTimeZone Zone
    {
        get
        {
            try { return PosixTimeZone.Parse(this["Time.ServerTime.TimeZone"]); }
            catch (FormatException) { return PosixTimeZone.Parse("GMT0"); }
        }
    }

    public DateTime LocalNow => Zone.ToLocal(UtcNow);

    /// <summary>
    /// The camera clock here is only an offset from the host's UTC clock. Setting it changes no
    /// system or hardware time, and the offset is lost when FactoryState builds a new state.
    /// </summary>
    public void SetUtc(DateTime utc) => ClockOffset = utc - DateTime.UtcNow;

    static bool IsClockKey(string key) => key.StartsWith("Time.ServerTime.", StringComparison.OrdinalIgnoreCase) && !key.EndsWith(".TimeZone", StringComparison.OrdinalIgnoreCase)
                                          || key.StartsWith("Time.ServerDate.", StringComparison.OrdinalIgnoreCase);

    /// <summary>The keys with the clock's current local date and time (these are not stored).</summary>
    Dictionary<string, string> View()
    {
        var v = new Dictionary<string, string>(Keys, StringComparer.OrdinalIgnoreCase);
        DateTime l = LocalNow;
        v["Time.ServerDate.Year"] = l.Year.ToString();
        v["Time.ServerDate.Month"] = l.Month.ToString();
        v["Time.ServerDate.Day"] = l.Day.ToString();
        v["Time.ServerTime.Hour"] = l.Hour.ToString();
        v["Time.ServerTime.Minute"] = l.Minute.ToString();
        v["Time.ServerTime.Second"] = l.Second.ToString();
        return v;
    }

    void SetClockPart(string key, string value)
    {
        int n = int.Parse(value, CultureInfo.InvariantCulture);
        DateTime l = LocalNow;
        string part = key.Substring(key.LastIndexOf('.') + 1).ToLowerInvariant();
        l = part switch
        {
            "year" => new DateTime(n, l.Month, Math.Min(l.Day, DateTime.DaysInMonth(n, l.Month)), l.Hour, l.Minute, l.Second),
            "month" => new DateTime(l.Year, n, Math.Min(l.Day, DateTime.DaysInMonth(l.Year, n)), l.Hour, l.Minute, l.Second),
            "day" => new DateTime(l.Year, l.Month, n, l.Hour, l.Minute, l.Second),
            "hour" => new DateTime(l.Year, l.Month, l.Day, n, l.Minute, l.Second),
            "minute" => new DateTime(l.Year, l.Month, l.Day, l.Hour, n, l.Second),
            "second" => new DateTime(l.Year, l.Month, l.Day, l.Hour, l.Minute, n),
            _ => throw new FormatException("unknown clock key " + key),
        };
        SetUtc(Zone.ToUtc(l));
        Keys["Time.NTP.Enabled"] = "0";
    }
    #endregion

    #region users
    public CameraUser FindUser(string name)
    {
        lock (Lock) { return Users.Find(u => u.Name == name); }
    }

    public CameraUser Check(string name, string password)
    {
        CameraUser u = FindUser(name);
        return (u != null && u.Password == password) ? u : null;
    }
    #endregion

    #region scopes
    public List<(string Item, bool Fixed)> Scopes(CameraSettings s)
    {
        lock (Lock)
        {
            var list = new List<(string, bool)>
            {
                ("onvif://www.onvif.org/type/video_encoder", true),
                ("onvif://www.onvif.org/type/Network_Video_Transmitter", true),
                ("onvif://www.onvif.org/hardware/" + Uri.EscapeDataString(this["System.ModelName"]), true),
                (NameScope + Uri.EscapeDataString(this["System.FriendlyName"]), false),
            };
            if (s.Ptz) list.Insert(1, ("onvif://www.onvif.org/type/ptz", true));
            list.AddRange(ExtraScopes.Select(x => (x, false)));
            return list;
        }
    }

    /// <summary>Sets the configurable scopes; a name scope renames the camera.</summary>
    public void SetScopes(IEnumerable<string> scopes, CameraSettings s, bool replace)
    {
        lock (Lock)
        {
            var fixedOnes = Scopes(s).Where(x => x.Fixed).Select(x => x.Item).ToList();
            if (replace) ExtraScopes.Clear();
            foreach (string scope in scopes)
            {
                if (fixedOnes.Contains(scope)) continue;
                if (scope.StartsWith(NameScope, StringComparison.OrdinalIgnoreCase))
                    this["System.FriendlyName"] = Uri.UnescapeDataString(scope.Substring(NameScope.Length));
                else if (!ExtraScopes.Contains(scope))
                    ExtraScopes.Add(scope);
            }
        }
    }

    /// <summary>Removes configurable scopes; returns those it removed (a name scope leaves the name empty).</summary>
    public List<string> RemoveScopes(IEnumerable<string> scopes)
    {
        var removed = new List<string>();
        lock (Lock)
        {
            foreach (string scope in scopes)
            {
                if (scope.StartsWith(NameScope, StringComparison.OrdinalIgnoreCase) && Uri.UnescapeDataString(scope.Substring(NameScope.Length)) == this["System.FriendlyName"])
                {
                    this["System.FriendlyName"] = "";
                    removed.Add(scope);
                }
                else if (ExtraScopes.Remove(scope))
                    removed.Add(scope);
            }
        }
        return removed;
    }
    #endregion

    #region ptz
    public void SettleMove()
    {
        lock (Lock)
        {
            if (VelPan == 0 && VelTilt == 0 && VelZoom == 0) return;
            // This stub drives no motor. The position is worked out from velocity and elapsed time
            // at half a unit per second at full speed. For example, VelPan 1 for 2 s moves Pan by
            // 1, so 0.2 becomes 1.2, which is clamped to 1. The elapsed time stops at MoveUntil,
            // and then the velocities drop to zero.
            DateTime end = DateTime.UtcNow < MoveUntil ? DateTime.UtcNow : MoveUntil;
            float secs = (float)(end - MoveStart).TotalSeconds;
            Pan = Clamp(Pan + VelPan * secs * 0.5f, -1, 1);
            Tilt = Clamp(Tilt + VelTilt * secs * 0.5f, -1, 1);
            Zoom = Clamp(Zoom + VelZoom * secs * 0.5f, 0, 1);
            MoveStart = end;
            if (end >= MoveUntil) VelPan = VelTilt = VelZoom = 0;
        }
    }

    public static float Clamp(float v, float lo, float hi) => Math.Max(lo, Math.Min(hi, v));
    #endregion

    #region backup, restore, configuration files
    /// <summary>The whole configuration as Key=Value lines; users as User=name,password,level.</summary>
    public string ToText()
    {
        lock (Lock)
        {
            var sb = new StringBuilder();
            foreach (var kv in Keys)
                sb.Append(kv.Key).Append('=').Append(kv.Value).Append("\r\n");
            foreach (var u in Users)
                sb.Append("User=").Append(u.Name).Append(',').Append(u.Password).Append(',').Append(u.Level).Append("\r\n");
            foreach (string scope in ExtraScopes)
                sb.Append("Scope=").Append(scope).Append("\r\n");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Applies Key=Value lines (a backup or a configuration file). Returns the keys it refused
    /// (unknown or read-only); nothing is applied when any is refused and strict is set.
    /// </summary>
    public List<string> ApplyText(string text, bool strict)
    {
        var pairs = new List<(string, string)>();
        var refused = new List<string>();
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim('\r', ' ', '\t', '\0');
            if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("[")) continue;
            int eq = line.IndexOf('=');
            if (eq <= 0) { refused.Add(line); continue; }
            pairs.Add((line.Substring(0, eq).Trim(), line.Substring(eq + 1)));
        }
        lock (Lock)
        {
            if (strict)
                foreach (var (k, _) in pairs)
                    if (k != "User" && k != "Scope" && (!Knows(k) || IsReadOnly(k) && this[k] != pairs.Last(p => p.Item1 == k).Item2))
                        refused.Add(k);
            if (strict && refused.Count > 0) return refused;
            bool usersGiven = pairs.Any(p => p.Item1 == "User");
            if (usersGiven) Users.Clear();
            if (pairs.Any(p => p.Item1 == "Scope")) ExtraScopes.Clear();
            foreach (var (k, v) in pairs)
            {
                if (k == "User")
                {
                    string[] f = v.Split(',');
                    if (f.Length >= 3) Users.Add(new CameraUser { Name = f[0], Password = string.Join(",", f, 1, f.Length - 2), Level = f[^1] });
                }
                else if (k == "Scope") ExtraScopes.Add(v);
                else if (!IsReadOnly(k) || !strict) Write(k, v);
            }
        }
        return refused;
    }

    public string ToJson(CameraSettings s, string activeAddress, IEnumerable<string> activeIPv6, string status)
    {
        lock (Lock)
        {
            SettleMove();
            return JsonSerializer.Serialize(new
            {
                kind = s.Kind,
                status,
                activeAddress,
                activeIPv6,
                urn = s.Urn,
                mac = s.Mac,
                keys = View(),
                users = Users.Select(u => new { name = u.Name, password = u.Password, level = u.Level }),
                scopes = Scopes(s).Select(x => x.Item),
                utc = UtcNow.ToString("o"),
                daylightSavings = DaylightSavings,
                ptz = new { pan = Pan, tilt = Tilt, zoom = Zoom, presets = Presets.Select(p => new { token = p.Token, name = p.Name }) },
                log = Log,
            }, new JsonSerializerOptions { WriteIndented = true });
        }
    }
    #endregion

    public static string PrefixToMask(int prefix)
    {
        uint m = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);
        return new IPAddress(new[] { (byte)(m >> 24), (byte)(m >> 16), (byte)(m >> 8), (byte)m }).ToString();
    }

    public static int MaskToPrefix(string mask)
    {
        if (!IPAddress.TryParse(mask, out IPAddress ip)) return 24;
        return ip.GetAddressBytes().Sum(b => System.Numerics.BitOperations.PopCount(b));
    }
}
