// Stand-in for the WMI classes the Discovery Tool reads, answered from Linux:
// Win32_NetworkAdapterConfiguration from /sys/class/net and "ip -o addr show" (one instance per
// interface but loopback; IPv4 before IPv6 as WMI lists them; DHCPEnabled when an IPv4 address has a
// lease lifetime), Win32_Process from /proc.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace System.Management
{
    internal static class Win32
    {
        private const int IFF_LOOPBACK = 0x8;

        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            if (string.Equals(className, "Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
            {
                return NetworkAdapterConfigurations();
            }
            if (string.Equals(className, "Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                return Processes();
            }
            throw new ManagementException("Invalid class");
        }

        private static KeyValuePair<string, object> P(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        private static string ReadSys(string name, string attribute)
        {
            return File.ReadAllText(Path.Combine("/sys/class/net", name, attribute)).Trim();
        }

        private static string MaskOfLength(int length)
        {
            uint mask = (0 == length) ? 0 : uint.MaxValue << (32 - length);
            return new IPAddress(BitConverter.GetBytes((uint)IPAddress.HostToNetworkOrder((int)mask))).ToString();
        }

        private static List<ManagementObject> NetworkAdapterConfigurations()
        {
            // Lines of "ip -o addr show": "<index>: <name> inet|inet6 <address>/<length> ... [dynamic] ..."
            List<string[]> addresses = new List<string[]>();
            using (Process ip = Process.Start(new ProcessStartInfo("ip", "-o addr show") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string line;
                while (null != (line = ip.StandardOutput.ReadLine()))
                {
                    addresses.Add(line.Split(new char[] { ' ', '\t', '\\' }, StringSplitOptions.RemoveEmptyEntries));
                }
                ip.WaitForExit();
            }

            List<ManagementObject> result = new List<ManagementObject>();
            foreach (string name in Directory.GetDirectories("/sys/class/net").Select(Path.GetFileName).OrderBy(X => uint.Parse(ReadSys(X, "ifindex"))))
            {
                if (0 != (IFF_LOOPBACK & Convert.ToInt32(ReadSys(name, "flags"), 16)))
                {
                    continue;
                }
                uint index = uint.Parse(ReadSys(name, "ifindex"));
                List<string[]> own = addresses.Where(X => 4 <= X.Length && X[1] == name && X[2].StartsWith("inet")).OrderBy(X => X[2]).ToList();
                string[] ipAddress = own.Select(X => X[3].Split('/')[0]).ToArray();
                string[] ipSubnet = own.Select(X => "inet" == X[2] ? MaskOfLength(int.Parse(X[3].Split('/')[1])) : X[3].Split('/')[1]).ToArray();
                bool ipEnabled = 0 < ipAddress.Length;
                // Description and SettingID carry the interface name, where WMI gives an adapter
                // description and a GUID string. Only these nine properties exist here, so asking
                // for any other, such as DefaultIPGateway, throws Not found.
                result.Add(new ManagementObject("Win32_NetworkAdapterConfiguration", "Index", new[]
                {
                    P("Index", index),
                    P("InterfaceIndex", index),
                    P("Description", name),
                    P("SettingID", name),
                    P("MACAddress", ReadSys(name, "address").ToUpperInvariant()),
                    P("IPEnabled", ipEnabled),
                    P("DHCPEnabled", own.Any(X => "inet" == X[2] && X.Contains("dynamic"))),
                    P("IPAddress", ipEnabled ? ipAddress : null),
                    P("IPSubnet", ipEnabled ? ipSubnet : null),
                }));
            }
            return result;
        }

        private static List<ManagementObject> Processes()
        {
            List<ManagementObject> result = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                uint pid;
                if (!uint.TryParse(Path.GetFileName(dir), out pid))
                {
                    continue;
                }
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(dir, "stat"));
                }
                catch (IOException)
                {
                    continue; // ended meanwhile
                }
                // "<pid> (<name>) <state> <ppid> ..."; the name may hold spaces and parentheses.
                int open = stat.IndexOf('('), close = stat.LastIndexOf(')');
                string[] rest = stat.Substring(close + 2).Split(' ');
                // Name is the kernel's short command name from the stat file, not the executable
                // file name that WMI reports.
                result.Add(new ManagementObject("Win32_Process", "Handle", new[]
                {
                    P("Handle", pid.ToString(CultureInfo.InvariantCulture)),
                    P("Name", stat.Substring(open + 1, close - open - 1)),
                    P("ProcessId", pid),
                    P("ParentProcessId", uint.Parse(rest[1], CultureInfo.InvariantCulture)),
                }));
            }
            return result;
        }
    }
}
