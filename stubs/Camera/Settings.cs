// Stand-in camera: the settings of one played camera (from the command line or an .ini file).
using System.Net;

namespace CameraStandIn;

public sealed class CameraSettings
{
    public IPAddress Address;
    public int PrefixLength = 24;
    public string Mac;
    public string Gateway = "";
    public string Dns = "";
    public string Kind = "onvif";           // onvif: WS-Discovery + ONVIF + iAPI; cgi: Scanport + iAPI
    public string Model;
    public string Name;
    public string Manufacturer = "Stand-in Cameras";
    public string ProductCode;
    public string Firmware = "1.0.0";
    public string Serial;
    public string User = "admin";
    public string Password = "admin";
    public string Auth = "digest";          // iAPI authentication: basic or digest
    public int IapiVersion = 3;             // 3: /iAPI/*.cgi, 2: /cgi-bin/admin/*.cgi
    public bool Ptz;
    public bool Ipv6;                       // Network.IPv6.Enabled at factory: served on the link-local address of its interface
    public string Urn;
    public string Hostname;
    public string Link = "dt-veth-c";       // parent of the camera's own macvlan interface; "none": use the address as it is
    public int RebootSeconds = 4;
    public bool HSeries;
    public int MachineCode;
    public int OemId = 1;

    public bool IsOnvif => Kind == "onvif";
    public string MacHex => Mac.Replace(":", "").Replace("-", "").ToUpperInvariant();
    public string InterfaceName => "dtc" + MacHex.Substring(6).ToLowerInvariant();

    public void Set(string key, string value)
    {
        switch (key.Trim().ToLowerInvariant())
        {
            case "ip":
                string[] parts = value.Split('/');
                Address = IPAddress.Parse(parts[0]);
                if (parts.Length > 1) PrefixLength = int.Parse(parts[1]);
                break;
            case "mac": Mac = value; break;
            case "gateway": Gateway = value; break;
            case "dns": Dns = value; break;
            case "kind": Kind = value.ToLowerInvariant(); break;
            case "model": Model = value; break;
            case "name": Name = value; break;
            case "manufacturer": Manufacturer = value; break;
            case "productcode": ProductCode = value; break;
            case "firmware": Firmware = value; break;
            case "serial": Serial = value; break;
            case "user": User = value; break;
            case "password": Password = value; break;
            case "auth": Auth = value.ToLowerInvariant(); break;
            case "iapi": IapiVersion = int.Parse(value); break;
            case "ptz": Ptz = value == "1" || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase); break;
            case "ipv6": Ipv6 = value == "1"; break;
            case "urn": Urn = value; break;
            case "hostname": Hostname = value; break;
            case "link": Link = value; break;
            case "reboot": RebootSeconds = int.Parse(value); break;
            case "hseries": HSeries = value == "1"; break;
            case "machinecode": MachineCode = int.Parse(value); break;
            case "oem": OemId = int.Parse(value); break;
            default: throw new ArgumentException("unknown camera setting: " + key);
        }
    }

    /// <summary>Fills what was not given from the address and kind.</summary>
    public void Complete()
    {
        if (Address == null) throw new ArgumentException("a camera needs ip=<address>[/prefix]");
        byte[] a = Address.GetAddressBytes();
        Mac ??= string.Format("02:77:{0:x2}:{1:x2}:{2:x2}:{3:x2}", a[0], a[1], a[2], a[3]);
        Model ??= IsOnvif ? "IPC-2000" : "CGI-1000";
        ProductCode ??= Model;
        Name ??= (IsOnvif ? "Camera " : "CGI Camera ") + a[3];
        Serial ??= "SN" + MacHex;
        Hostname ??= Model.ToLowerInvariant() + "-" + MacHex.Substring(6).ToLowerInvariant();
        // The program reads the MAC from the tail of urn:uuid ids with its known prefixes; CGI cameras get the Scanport form.
        Urn ??= "urn:uuid:" + (IsOnvif ? "30EF4532-CA9E-36E9-4F38-" : "AD508AC0-93D8-11DF-981C-") + MacHex;
        if (0 == MachineCode) MachineCode = (a[2] << 8) | a[3];
    }

    /// <summary>Reads [camera] sections of key=value lines.</summary>
    public static List<CameraSettings> ReadFile(string path)
    {
        var list = new List<CameraSettings>();
        CameraSettings current = null;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(";")) continue;
            if (line.StartsWith("["))
            {
                current = new CameraSettings();
                list.Add(current);
                continue;
            }
            int eq = line.IndexOf('=');
            if (current == null || eq < 0) throw new FormatException(path + ": expected [camera] then key=value lines: " + line);
            current.Set(line.Substring(0, eq), line.Substring(eq + 1).Trim());
        }
        return list;
    }
}
