using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TORLEVO.Enterprise
{
    /// <summary>
    /// Address, MAC, NIC, route and neighbour helpers shared by the library and the tool.
    /// </summary>
    public static class NetUtilities
    {
        #region Nested types

        public enum RunCommandResult
        {
            Success = 0,
            Failure = 1,
            SUCCESS = Success,
        }

        /// <summary>
        /// The NIC summary as the tool reads it: the library's NicInfoSummary under the tool's
        /// member spellings.
        /// </summary>
        public class NicInfoSummary : TORLEVO.Enterprise.NicInfoSummary
        {
            public NicInfoSummary(TORLEVO.Enterprise.NicInfoSummary nic)
            {
                Index = nic.Index;
                Name = nic.Name;
                ID = nic.ID;
                Description = nic.Description;
                // IPAddress first: its setter clears the mask.
                IPAddress = nic.IPAddress;
                SubnetMask = nic.SubnetMask;
                UsesDHCP = nic.UsesDHCP;
                UsesAPIPA = nic.UsesAPIPA;
                PhysicalAddress = nic.PhysicalAddress;
                OperationalStatus = nic.OperationalStatus;
                NetworkInterfaceType = nic.NetworkInterfaceType;
                IsReceiveOnly = nic.IsReceiveOnly;
            }

            public IPAddress IpAddress
            {
                get { return IPAddress; }
                set { IPAddress = value; }
            }

            public bool IsIpv4 { get { return IsIPv4; } }

            public bool IsIpv6 { get { return IsIPv6; } }

            public bool CanSee(string ip)
            {
                return CanSee(ParseIPAddress(ip));
            }
        }

        /// <summary>
        /// A neighbour table entry whose NIC is a NetUtilities.NicInfoSummary.
        /// </summary>
        public class NetshEntry : TORLEVO.Enterprise.NetshEntry
        {
            public NetshEntry(TORLEVO.Enterprise.NetshEntry entry)
                : base(Wrap(entry.NIC), entry.IPAddress, entry.PhysicalAddress, entry.Status)
            {
            }

            public IPAddress IP { get { return IPAddress; } }

            public PhysicalAddress MAC { get { return PhysicalAddress; } }

            public new NicInfoSummary NIC { get { return base.NIC as NicInfoSummary; } }
        }

        /// <summary>
        /// One address of an ARP sweep: the MAC is empty when nothing answered.
        /// </summary>
        public class ArpDetails
        {
            public ArpDetails(IPAddress ipAddress, string macAddress)
            {
                IPAddress = ipAddress;
                MACAddress = macAddress;
            }

            public IPAddress IPAddress { get; private set; }

            public string MACAddress { get; private set; }
        }

        /// <summary>
        /// The IP helper API (iphlpapi.dll): ARP requests and ARP table entries, IPv4 only.
        /// </summary>
        public static class IPHLPAPI
        {
            private const int NO_ERROR = 0;

            private const uint MIB_IPNET_TYPE_STATIC = 4;

            [StructLayout(LayoutKind.Sequential)]
            private struct MIB_IPNETROW
            {
                public uint dwIndex;
                public uint dwPhysAddrLen;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                public byte[] bPhysAddr;
                public uint dwAddr;
                public uint dwType;
            }

            [DllImport("iphlpapi.dll", ExactSpelling = true)]
            private static extern int SendARP(uint destIP, uint srcIP, byte[] pMacAddr, ref uint phyAddrLen);

            [DllImport("iphlpapi.dll", ExactSpelling = true)]
            private static extern int CreateIpNetEntry(ref MIB_IPNETROW pArpEntry);

            [DllImport("iphlpapi.dll", ExactSpelling = true)]
            private static extern int DeleteIpNetEntry(ref MIB_IPNETROW pArpEntry);

            /// <summary>
            /// IPv4 address as the DWORD in network byte order that iphlpapi takes.
            /// </summary>
            private static uint ToDword(IPAddress ip)
            {
                return BitConverter.ToUInt32(NormalizedBytes(ip), 0);
            }

            /// <summary>
            /// Sends an ARP request for target from source (Any lets the system choose).
            /// </summary>
            public static bool TrySendARP(IPAddress target, IPAddress source, out PhysicalAddress mac)
            {
                mac = null;
                if (!IsIPv4(target))
                {
                    Dbg.ErrorTrace("( {0}, {1} ) target must be IPv4", target, source);
                    return false;
                }

                try
                {
                    byte[] buffer = new byte[8];
                    uint length = (uint)buffer.Length;
                    int rc = SendARP(ToDword(target), IsIPv4(source) ? ToDword(source) : 0, buffer, ref length);
                    if (NO_ERROR != rc || 0 == length)
                    {
                        Dbg.DebugTrace("SendARP( {0}, {1} ) = {2}", target, source, rc);
                        return false;
                    }

                    mac = new PhysicalAddress(buffer.Take((int)Math.Min(length, (uint)buffer.Length)).ToArray());
                    return true;
                }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "SendARP( {0}, {1} )", target, source);
                    if (Dbg.ContainsThreadAbortException(e)) throw;
                }
                return false;
            }

            public static bool TrySendARP(IPAddress target, IPAddress source, out string mac)
            {
                PhysicalAddress physicalAddress;
                bool found = TrySendARP(target, source, out physicalAddress);
                mac = found ? MacAddressInHumanFormat(physicalAddress) : string.Empty;
                return found;
            }

            /// <summary>
            /// Adds a static ARP entry on the interface with the given index.
            /// </summary>
            public static bool AddIpEntry(IPAddress ip, PhysicalAddress mac, uint interfaceIndex)
            {
                if (!IsIPv4(ip) || IsKnownBadMACAddress(mac))
                {
                    Dbg.DebugTrace("( {0}, {1}, {2} ) IPv4 address and usable MAC only", ip, mac, interfaceIndex);
                    return false;
                }

                MIB_IPNETROW row = new MIB_IPNETROW();
                row.dwIndex = interfaceIndex;
                row.bPhysAddr = new byte[8];
                byte[] macBytes = mac.GetAddressBytes();
                Array.Copy(macBytes, row.bPhysAddr, macBytes.Length);
                row.dwPhysAddrLen = (uint)macBytes.Length;
                row.dwAddr = ToDword(ip);
                row.dwType = MIB_IPNET_TYPE_STATIC;
                try
                {
                    int rc = CreateIpNetEntry(ref row);
                    Dbg.DebugTrace("CreateIpNetEntry( {0}, {1}, {2} ) = {3}", ip, MacAddressInHumanFormat(mac), interfaceIndex, rc);
                    return NO_ERROR == rc;
                }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "CreateIpNetEntry( {0}, {1}, {2} )", ip, mac, interfaceIndex);
                    if (Dbg.ContainsThreadAbortException(e)) throw;
                }
                return false;
            }

            /// <summary>
            /// Deletes the ARP entry for ip on the interface with the given index.
            /// </summary>
            public static bool DeleteIpEntry(IPAddress ip, uint interfaceIndex)
            {
                if (!IsIPv4(ip))
                {
                    Dbg.DebugTrace("( {0}, {1} ) IPv4 only", ip, interfaceIndex);
                    return false;
                }

                MIB_IPNETROW row = new MIB_IPNETROW();
                row.dwIndex = interfaceIndex;
                row.bPhysAddr = new byte[8];
                row.dwAddr = ToDword(ip);
                try
                {
                    int rc = DeleteIpNetEntry(ref row);
                    Dbg.DebugTrace("DeleteIpNetEntry( {0}, {1} ) = {2}", ip, interfaceIndex, rc);
                    return NO_ERROR == rc;
                }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "DeleteIpNetEntry( {0}, {1} )", ip, interfaceIndex);
                    if (Dbg.ContainsThreadAbortException(e)) throw;
                }
                return false;
            }

            /// <summary>
            /// Deletes the ARP entry for ip on every IPv4 NIC; true if any was deleted.
            /// </summary>
            public static bool DeleteIpEntry(IPAddress ip)
            {
                bool deleted = false;
                foreach (int index in ArpUtilities.AllUsefulNicInfo.Where(X => X.IsIPv4).Select(X => X.Index).Distinct())
                {
                    deleted |= DeleteIpEntry(ip, (uint)index);
                }
                return deleted;
            }
        }

        /// <summary>
        /// Makes traffic to a URL leave through one NIC: HTTP connections are bound to the NIC's
        /// address, other targets (the WS-Discovery multicast group) get a host route through it.
        /// </summary>
        public class UseIP
        {
            private readonly string _nicAddress;

            private readonly IPAddress _nic;

            private readonly int _port;

            private UseIP(string nicAddress, int port)
            {
                _nicAddress = nicAddress;
                _nic = ParseIPAddress(nicAddress);
                _port = port;
            }

            public static UseIP ForNIC(string nicAddress, int port)
            {
                return new UseIP(nicAddress, port);
            }

            public void Bind(string url)
            {
                Bind(RebuildUri(url), true);
            }

            public void UnBind(string url)
            {
                Bind(RebuildUri(url), false);
            }

            internal void Bind(Uri uri, bool bind)
            {
                if (null == uri || null == _nic)
                {
                    Dbg.WarningTrace("( {0} ) via {1}: nothing to bind", uri, _nicAddress);
                    return;
                }

                if (uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePoint servicePoint = ServicePointManager.FindServicePoint(uri);
                    // Mono 6.8 at times never completes a request whose reply follows a "100 Continue" (60 s timeout): no Expect header.
                    servicePoint.Expect100Continue = false;
                    IPAddress local = _nic;
                    int port = _port;
                    servicePoint.BindIPEndPointDelegate = !bind ? (BindIPEndPoint)null :
                        (sp, remote, retry) => (remote.AddressFamily == local.AddressFamily) ? new IPEndPoint(local, port) : null;
                    return;
                }

                IPAddress target = ParseIPAddress(uri.DnsSafeHost);
                if (null == target)
                {
                    Dbg.ErrorTrace("( {0} ) via {1}: host is not an IP address", uri, _nicAddress);
                    return;
                }
                string prefix = string.Format("{0}/{1}", ShortFormIPAddress(target), IsIPv6(target) ? 128 : 32);
                if (bind)
                {
                    Route(prefix, _nicAddress, true);
                }
                else
                {
                    NicInfoSummary nic = GetNicInfo(_nic);
                    if (null != nic)
                    {
                        Netsh("interface {0} delete route prefix={1} interface={2} store=active", IsIPv6(target) ? "ipv6" : "ipv4", prefix, nic.Index);
                    }
                }
            }
        }

        #endregion Nested types

        #region Address parsing and forms

        private static readonly Regex _reWindowsStatus = new Regex(@"\s*\([A-Za-z ]*\)\s*$");

        private static readonly Regex _reLiteralNet = new Regex(@"^(.+)\.ipv6-literal\.net$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Splits Windows' forms of an address ("[fe80::1%12]:80", "fe80::1%12(Preferred)",
        /// "fe80--1s12.ipv6-literal.net", "10.1.2.3:80", URIs) into the bare address and scope.
        /// </summary>
        private static string BareAddress(string text, out string scope)
        {
            scope = string.Empty;
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            string bare = text.Trim();

            int schemeEnd = bare.IndexOf("://", StringComparison.Ordinal);
            if (0 < schemeEnd)
            {
                bare = bare.Substring(schemeEnd + 3);
                int pathStart = bare.IndexOfAny(new char[] { '/', '?', '#' });
                if (0 <= pathStart)
                {
                    bare = bare.Substring(0, pathStart);
                }
                bare = bare.Substring(bare.LastIndexOf('@') + 1);
            }

            bare = _reWindowsStatus.Replace(bare, string.Empty);

            Match literal = _reLiteralNet.Match(bare);
            if (literal.Success)
            {
                bare = literal.Groups[1].Value.Replace('-', ':').Replace('s', '%');
            }

            if (bare.StartsWith("["))
            {
                int close = bare.IndexOf(']');
                bare = (0 < close) ? bare.Substring(1, close - 1) : bare.Substring(1);
            }
            else if (1 == bare.Count(c => ':' == c) && bare.Contains('.'))
            {
                // IPv4 with a port
                bare = bare.Substring(0, bare.IndexOf(':'));
            }

            int percent = bare.IndexOf('%');
            if (0 <= percent)
            {
                scope = bare.Substring(percent + 1);
                bare = bare.Substring(0, percent);
            }
            return bare;
        }

        /// <summary>
        /// Accepts plain, bracketed, scoped and Windows-decorated addresses and the host of a
        /// URI; IPv4 must be dotted-quad. Host names are not looked up.
        /// </summary>
        public static bool TryParseIPAddress(string ipAddress, out IPAddress result)
        {
            result = null;
            string scope;
            string bare = BareAddress(ipAddress, out scope);
            if (string.IsNullOrEmpty(bare) || (!bare.Contains(':') && 3 != bare.Count(c => '.' == c)))
            {
                return false;
            }

            IPAddress ip;
            if (!IPAddress.TryParse(bare, out ip))
            {
                return false;
            }

            long scopeId;
            if (AddressFamily.InterNetworkV6 == ip.AddressFamily && long.TryParse(scope, out scopeId) && 0 <= scopeId)
            {
                ip.ScopeId = scopeId;
            }
            result = ip;
            return true;
        }

        public static IPAddress ParseIPAddress(string ipAddress)
        {
            IPAddress result;
            return TryParseIPAddress(ipAddress, out result) ? result : null;
        }

        /// <summary>
        /// The bare address text, without brackets, scope id, port or Windows status suffix.
        /// </summary>
        public static string RemoveWindowsIPAddressDecorations(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                return ipAddress;
            }
            string scope;
            return BareAddress(ipAddress, out scope);
        }

        /// <summary>
        /// IPv6 as "[FE80:0000:0000:0000:0211:22FF:FE33:4455%12]" (every group four digits);
        /// IPv4 as dotted-quad. Text that is not an address comes back unchanged.
        /// </summary>
        public static string LongFormIPAddress(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                return string.Empty;
            }
            if (!IsIPv6(ipAddress))
            {
                return ipAddress.ToString();
            }

            byte[] bytes = ipAddress.GetAddressBytes();
            string[] groups = new string[8];
            for (int g = 0; g < groups.Length; g++)
            {
                groups[g] = string.Format("{0:X2}{1:X2}", bytes[2 * g], bytes[2 * g + 1]);
            }
            return string.Format("[{0}{1}]", string.Join(":", groups), 0 == ipAddress.ScopeId ? string.Empty : "%" + ipAddress.ScopeId);
        }

        public static string LongFormIPAddress(string ipAddress)
        {
            IPAddress ip = ParseIPAddress(ipAddress);
            return (null == ip) ? ipAddress : LongFormIPAddress(ip);
        }

        /// <summary>
        /// The compact form without brackets or scope id, e.g. "fe80::211:22ff:fe33:4455".
        /// Text that is not an address comes back unchanged.
        /// </summary>
        public static string ShortFormIPAddress(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                return string.Empty;
            }
            return new IPAddress(ipAddress.GetAddressBytes()).ToString();
        }

        public static string ShortFormIPAddress(string ipAddress)
        {
            IPAddress ip = ParseIPAddress(ipAddress);
            return (null == ip) ? ipAddress : ShortFormIPAddress(ip);
        }

        /// <summary>
        /// The addresses as text with each IPv6 address carrying its NIC's interface index as
        /// scope id ("fe80::1%12"), the form the saved NIC list keeps.
        /// </summary>
        public static IEnumerable<string> IPAddressListAsIndexedList(IEnumerable<string> ipAddresses)
        {
            List<string> result = new List<string>();
            foreach (string text in ipAddresses ?? Enumerable.Empty<string>())
            {
                IPAddress ip = ParseIPAddress(text);
                if (null == ip)
                {
                    result.Add(text);
                    continue;
                }
                if (IsIPv6(ip) && 0 == ip.ScopeId)
                {
                    NicInfoSummary nic = GetNicInfo(ip);
                    if (null != nic && 0 < nic.Index)
                    {
                        ip.ScopeId = nic.Index;
                    }
                }
                result.Add(ip.ToString());
            }
            return result;
        }

        /// <summary>
        /// The scope id (interface index) of an IPv6 NIC address, empty for IPv4.
        /// </summary>
        public static string ExtractScopeId(string nicAddress)
        {
            IPAddress ip = ParseIPAddress(nicAddress);
            if (!IsIPv6(ip))
            {
                return string.Empty;
            }
            if (0 != ip.ScopeId)
            {
                return ip.ScopeId.ToString();
            }
            NicInfoSummary nic = GetNicInfo(ip);
            return (null != nic && 0 < nic.Index) ? nic.Index.ToString() : string.Empty;
        }

        /// <summary>
        /// The WS-Discovery multicast host for the NIC's address family, bracketed for IPv6.
        /// </summary>
        public static string MulticastFromAddress(string nicAddress)
        {
            return IsIPv6(nicAddress)
                ? "[" + OnvifClient.Discovery.WsDiscoveryProbe.MulticastIPv6Address + "]"
                : OnvifClient.Discovery.WsDiscoveryProbe.MulticastIPv4Address.ToString();
        }

        #endregion Address parsing and forms

        #region Address tests

        public static bool IsIPv4(IPAddress ipAddress)
        {
            return null != ipAddress && AddressFamily.InterNetwork == ipAddress.AddressFamily;
        }

        public static bool IsIPv4(string ipAddress)
        {
            return IsIPv4(ParseIPAddress(ipAddress));
        }

        public static bool IsIPv6(IPAddress ipAddress)
        {
            return null != ipAddress && AddressFamily.InterNetworkV6 == ipAddress.AddressFamily;
        }

        public static bool IsIPv6(string ipAddress)
        {
            return IsIPv6(ParseIPAddress(ipAddress));
        }

        /// <summary>
        /// 169.254.0.0/16, also in its IPv4-mapped IPv6 form.
        /// </summary>
        public static bool IsIPv4LinkLocal(IPAddress ipAddress)
        {
            byte[] bytes = NormalizedBytes(ipAddress);
            return null != bytes && 4 == bytes.Length && 169 == bytes[0] && 254 == bytes[1];
        }

        public static bool IsIPv4LinkLocal(string ipAddress)
        {
            return IsIPv4LinkLocal(ParseIPAddress(ipAddress));
        }

        /// <summary>
        /// IPv4 169.254.0.0/16 or IPv6 fe80::/10.
        /// </summary>
        public static bool IsLinkLocal(IPAddress ipAddress)
        {
            return IsIPv4LinkLocal(ipAddress) || (IsIPv6(ipAddress) && ipAddress.IsIPv6LinkLocal);
        }

        public static bool IsLinkLocal(string ipAddress)
        {
            return IsLinkLocal(ParseIPAddress(ipAddress));
        }

        public static bool IsLoopback(IPAddress ipAddress)
        {
            return null != ipAddress && IPAddress.IsLoopback(ipAddress);
        }

        public static bool IsMulticast(IPAddress ipAddress)
        {
            byte[] bytes = NormalizedBytes(ipAddress);
            if (null == bytes)
            {
                return false;
            }
            return (4 == bytes.Length) ? (224 <= bytes[0] && bytes[0] <= 239) : ipAddress.IsIPv6Multicast;
        }

        public static bool IsMulticast(string ipAddress)
        {
            return IsMulticast(ParseIPAddress(ipAddress));
        }

        /// <summary>
        /// 255.255.255.255 or the directed broadcast address of a local IPv4 NIC's subnet.
        /// </summary>
        public static bool IsBroadcast(IPAddress ipAddress)
        {
            if (!IsIPv4(ipAddress))
            {
                return false;
            }
            if (IPAddress.Broadcast.Equals(ipAddress))
            {
                return true;
            }
            byte[] bytes = ipAddress.GetAddressBytes();
            return ArpUtilities.AllNicInfo.Any(X =>
            {
                if (!X.IsIPv4 || null == X.SubnetMask)
                {
                    return false;
                }
                byte[] nic = X.IPAddress.GetAddressBytes();
                byte[] mask = X.SubnetMask.GetAddressBytes();
                for (int b = 0; b < bytes.Length; b++)
                {
                    if (bytes[b] != (byte)(nic[b] | ~mask[b]))
                    {
                        return false;
                    }
                }
                return 255 != mask[3];
            });
        }

        /// <summary>
        /// A single host: not null, unspecified, multicast or the limited broadcast. Loopback
        /// counts as unicast.
        /// </summary>
        public static bool IsUnicast(IPAddress ipAddress)
        {
            if (null == ipAddress || IsMulticast(ipAddress))
            {
                return false;
            }
            return !(IPAddress.Any.Equals(ipAddress) || IPAddress.Broadcast.Equals(ipAddress) || IPAddress.IPv6Any.Equals(ipAddress));
        }

        #endregion Address tests

        #region Comparison

        /// <summary>
        /// Orders as unsigned big-endian numbers: null first, then the shorter array, then byte by
        /// byte.
        /// </summary>
        public static int CompareByteArray(byte[] a, byte[] b)
        {
            if (null == a || null == b)
            {
                return (null == a ? 0 : 1) - (null == b ? 0 : 1);
            }
            if (a.Length != b.Length)
            {
                return a.Length.CompareTo(b.Length);
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Orders element by element, a shorter array first when it is a prefix (3.84 before
        /// 3.84.1).
        /// </summary>
        public static int CompareIntArray(int[] a, int[] b)
        {
            if (null == a || null == b)
            {
                return (null == a ? 0 : 1) - (null == b ? 0 : 1);
            }
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }

        /// <summary>
        /// Address bytes with an IPv4-mapped IPv6 address taken as its IPv4 address.
        /// </summary>
        private static byte[] NormalizedBytes(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                return null;
            }
            return ipAddress.IsIPv4MappedToIPv6 ? ipAddress.MapToIPv4().GetAddressBytes() : ipAddress.GetAddressBytes();
        }

        /// <summary>
        /// 0 when equal. IPv4 sorts before IPv6 and an IPv4-mapped IPv6 address equals its IPv4
        /// form. Scope ids only tell addresses apart when both have one.
        /// </summary>
        public static int CompareIPAddress(IPAddress a, IPAddress b)
        {
            return CompareIPAddress(a, b, null);
        }

        /// <summary>
        /// Compares the subnet parts under mask; a null mask, or one of the other family,
        /// compares whole addresses.
        /// </summary>
        public static int CompareIPAddress(IPAddress a, IPAddress b, IPAddress mask)
        {
            byte[] aBytes = NormalizedBytes(a);
            byte[] bBytes = NormalizedBytes(b);
            byte[] maskBytes = NormalizedBytes(mask);
            if (null != aBytes && null != bBytes && null != maskBytes
                && aBytes.Length == maskBytes.Length && bBytes.Length == maskBytes.Length)
            {
                for (int i = 0; i < maskBytes.Length; i++)
                {
                    aBytes[i] &= maskBytes[i];
                    bBytes[i] &= maskBytes[i];
                }
            }

            int result = CompareByteArray(aBytes, bBytes);
            if (0 == result && null != aBytes && 16 == aBytes.Length && 0 != a.ScopeId && 0 != b.ScopeId)
            {
                result = a.ScopeId.CompareTo(b.ScopeId);
            }
            return result;
        }

        /// <summary>
        /// Addresses (or URIs' hosts) compare as addresses; text that is not an address sorts
        /// first and compares as text, ignoring case.
        /// </summary>
        public static int CompareIPAddress(string a, string b)
        {
            IPAddress aIP = ParseIPAddress(a);
            IPAddress bIP = ParseIPAddress(b);
            if (null == aIP && null == bIP)
            {
                return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }
            return CompareIPAddress(aIP, bIP);
        }

        public static int CompareIPAddress(string a, IPAddress b)
        {
            return CompareIPAddress(ParseIPAddress(a), b);
        }

        public static int CompareIPAddress(IPAddress a, string b)
        {
            return CompareIPAddress(a, ParseIPAddress(b));
        }

        #endregion Comparison

        #region Subnets and masks

        /// <summary>
        /// The classful default mask as text: 255.0.0.0, 255.255.0.0 or 255.255.255.0 for IPv4,
        /// ffff:ffff:ffff:ffff:: (/64) for IPv6; null for no address.
        /// </summary>
        public static string SubnetMaskFromIPAddress(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                return null;
            }
            return new NicManagement.MaskedIPAddress(ipAddress).SubnetMask.ToString();
        }

        public static string SubnetMaskFromAddress(IPAddress ipAddress)
        {
            return SubnetMaskFromIPAddress(ipAddress);
        }

        public static string SubnetMaskFromAddress(string ipAddress)
        {
            return SubnetMaskFromIPAddress(ParseIPAddress(ipAddress));
        }

        /// <summary>
        /// The network address under the classful default mask, e.g. 192.168.1.0.
        /// </summary>
        public static IPAddress SubnetFromAddress(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                return null;
            }
            byte[] bytes = NormalizedBytes(ipAddress);
            byte[] mask = ParseIPAddress(SubnetMaskFromIPAddress(new IPAddress(bytes))).GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] &= mask[i];
            }
            return new IPAddress(bytes);
        }

        public static string SubnetFromAddress(string ipAddress)
        {
            IPAddress subnet = SubnetFromAddress(ParseIPAddress(ipAddress));
            return (null == subnet) ? string.Empty : subnet.ToString();
        }

        /// <summary>
        /// Whether the address lies in the subnet of the local NIC nicAddress (its own mask), or,
        /// for an address that is no local NIC, in the same classful subnet.
        /// </summary>
        public static bool IsSameSubnet(string ipAddress, string nicAddress)
        {
            NicInfoSummary nic = GetNicInfo(nicAddress);
            if (null != nic)
            {
                return nic.CanSee(ipAddress);
            }
            IPAddress ip = ParseIPAddress(ipAddress);
            IPAddress other = ParseIPAddress(nicAddress);
            return null != ip && null != other && ip.AddressFamily == other.AddressFamily
                && 0 == CompareIPAddress(ip, other, ParseIPAddress(SubnetMaskFromIPAddress(other)));
        }

        #endregion Subnets and masks

        #region MAC addresses

        private static readonly Regex _reUuidMac = new Regex(@"-([0-9A-Fa-f]{12})\s*$");

        private static readonly Regex _reHex12 = new Regex(@"^[0-9A-Fa-f]{12}$");

        /// <summary>
        /// Reads a MAC written with ':', '-' or '.' separators or none, or the MAC that ends a
        /// urn:uuid ("...-00408CAB1234"). Anything else gives PhysicalAddress.None.
        /// </summary>
        public static PhysicalAddress PhysicalAddressFromMACAddress(string macAddress)
        {
            if (string.IsNullOrWhiteSpace(macAddress))
            {
                return PhysicalAddress.None;
            }
            string hex = Regex.Replace(macAddress.Trim(), "[-:.]", string.Empty);
            if (!_reHex12.IsMatch(hex))
            {
                Match uuid = _reUuidMac.Match(macAddress);
                if (!uuid.Success)
                {
                    return PhysicalAddress.None;
                }
                hex = uuid.Groups[1].Value;
            }
            return PhysicalAddress.Parse(hex.ToUpperInvariant());
        }

        public static PhysicalAddress PhysicalAddressFromMACAddress(byte[] macAddress)
        {
            return (null == macAddress) ? PhysicalAddress.None : new PhysicalAddress((byte[])macAddress.Clone());
        }

        private static string FormatMac(PhysicalAddress macAddress, string separator)
        {
            if (null == macAddress)
            {
                return string.Empty;
            }
            return string.Join(separator, macAddress.GetAddressBytes().Select(X => X.ToString("X2")));
        }

        /// <summary>
        /// "00:1A:2B:3C:4D:5E"; empty for none.
        /// </summary>
        public static string MacAddressInHumanFormat(PhysicalAddress macAddress)
        {
            return FormatMac(macAddress, ":");
        }

        public static string MacAddressInHumanFormat(string macAddress)
        {
            return MacAddressInHumanFormat(PhysicalAddressFromMACAddress(macAddress));
        }

        /// <summary>
        /// "00-1A-2B-3C-4D-5E", the form arp.exe and netsh take; empty for none.
        /// </summary>
        public static string MacAddressInArpFormat(PhysicalAddress macAddress)
        {
            return FormatMac(macAddress, "-");
        }

        public static string MacAddressInArpFormat(string macAddress)
        {
            return MacAddressInArpFormat(PhysicalAddressFromMACAddress(macAddress));
        }

        /// <summary>
        /// "001A2B3C4D5E", the form that ends a urn:uuid.
        /// </summary>
        public static string MacAddressInUuidFormat(string macAddress)
        {
            return FormatMac(PhysicalAddressFromMACAddress(macAddress), string.Empty);
        }

        public static bool IsEmptyMACAddress(PhysicalAddress macAddress)
        {
            return null == macAddress || macAddress.GetAddressBytes().All(X => 0 == X);
        }

        private static readonly PhysicalAddress[] _knownBadMacs =
        {
            PhysicalAddress.Parse("FFFFFFFFFFFF"),
            PhysicalAddress.Parse("AABBCCDDEEFF"),
        };

        /// <summary>
        /// A MAC that cannot name one device: missing, not six bytes, all zeros, broadcast, or the
        /// placeholder AA:BB:CC:DD:EE:FF.
        /// </summary>
        public static bool IsKnownBadMACAddress(PhysicalAddress macAddress)
        {
            return IsEmptyMACAddress(macAddress)
                || 6 != macAddress.GetAddressBytes().Length
                || _knownBadMacs.Any(X => X.Equals(macAddress));
        }

        public static bool IsKnownBadMACAddress(string macAddress)
        {
            return IsKnownBadMACAddress(PhysicalAddressFromMACAddress(macAddress));
        }

        public static int CompareMacAddress(PhysicalAddress a, PhysicalAddress b)
        {
            return CompareByteArray(null == a ? null : a.GetAddressBytes(), null == b ? null : b.GetAddressBytes());
        }

        /// <summary>
        /// Compares the MACs whatever their format (or the MACs ending urn:uuids); text holding no
        /// MAC on both sides compares as text, ignoring case.
        /// </summary>
        public static int CompareMacAddress(string a, string b)
        {
            PhysicalAddress aMac = PhysicalAddressFromMACAddress(a);
            PhysicalAddress bMac = PhysicalAddressFromMACAddress(b);
            if (PhysicalAddress.None.Equals(aMac) && PhysicalAddress.None.Equals(bMac))
            {
                return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }
            return CompareMacAddress(aMac, bMac);
        }

        public static int CompareMacAddress(string a, PhysicalAddress b)
        {
            return CompareMacAddress(PhysicalAddressFromMACAddress(a), b);
        }

        public static int CompareMacAddress(PhysicalAddress a, string b)
        {
            return CompareMacAddress(a, PhysicalAddressFromMACAddress(b));
        }

        /// <summary>
        /// The MAC inside an EUI-64 interface id (RFC 4291: ...:xxff:fexx:...), universal/local
        /// bit restored; empty when the address carries none.
        /// </summary>
        public static string ExtractMacAddressFromIPv6Address(string ipv6Address)
        {
            IPAddress ip = ParseIPAddress(ipv6Address);
            if (!IsIPv6(ip))
            {
                return string.Empty;
            }
            byte[] b = ip.GetAddressBytes();
            if (0xFF != b[11] || 0xFE != b[12])
            {
                return string.Empty;
            }
            return MacAddressInHumanFormat(new PhysicalAddress(new byte[] { (byte)(b[8] ^ 0x02), b[9], b[10], b[13], b[14], b[15] }));
        }

        #endregion MAC addresses

        #region Byte order and checksum

        public static ushort hton(ushort value)
        {
            return (ushort)IPAddress.HostToNetworkOrder((short)value);
        }

        public static uint hton(uint value)
        {
            return (uint)IPAddress.HostToNetworkOrder((int)value);
        }

        public static int hton(int value)
        {
            return IPAddress.HostToNetworkOrder(value);
        }

        public static ushort ntoh(ushort value)
        {
            return (ushort)IPAddress.NetworkToHostOrder((short)value);
        }

        public static uint ntoh(uint value)
        {
            return (uint)IPAddress.NetworkToHostOrder((int)value);
        }

        public static int ntoh(int value)
        {
            return IPAddress.NetworkToHostOrder(value);
        }

        /// <summary>
        /// The Internet (UDP) checksum of data: one's complement of the one's complement sum of its
        /// big-endian 16-bit words; a zero result is sent as 0xFFFF.
        /// </summary>
        public static UInt16 crc_update(byte[] data)
        {
            uint sum = 0;
            for (int i = 0; i < data.Length; i += 2)
            {
                sum += (uint)((data[i] << 8) | ((i + 1 < data.Length) ? data[i + 1] : 0));
            }
            while (0 != (sum >> 16))
            {
                sum = (sum & 0xFFFF) + (sum >> 16);
            }
            UInt16 crc = (UInt16)~sum;
            return (0 == crc) ? (UInt16)0xFFFF : crc;
        }

        #endregion Byte order and checksum

        #region URIs

        private static readonly Regex _reUri = new Regex(
            @"^\s*(?<scheme>[A-Za-z][A-Za-z0-9+.\-]*)://(?:(?<userinfo>[^@/?#\[\]]*)@)?(?<host>\[[^\]]*\]|[^:/?#;\[\]\s]*)(?::(?<port>\d*))?(?<path>/[^?#;\s]*)?(?:;(?<param>[^?#\s]*))?(?:\?(?<query>[^#\s]*))?(?:#(?<fragment>\S*))?(?<residue>.*)$");

        /// <summary>
        /// Splits a URI into its parts, without their delimiters; the host keeps its brackets.
        /// </summary>
        public static bool TryParseUri(string uri, out string scheme, out string userInfo, out string host, out string port,
            out string path, out string query, out string param, out string fragment, out string residue)
        {
            Match m = _reUri.Match(uri ?? string.Empty);
            scheme = m.Groups["scheme"].Value;
            userInfo = m.Groups["userinfo"].Value;
            host = m.Groups["host"].Value;
            port = m.Groups["port"].Value;
            path = m.Groups["path"].Value;
            query = m.Groups["query"].Value;
            param = m.Groups["param"].Value;
            fragment = m.Groups["fragment"].Value;
            residue = m.Groups["residue"].Value;
            return m.Success && !string.IsNullOrEmpty(scheme) && !string.IsNullOrEmpty(host);
        }

        /// <summary>
        /// An address host in its plain form, IPv6 bracketed; a link-local IPv6 host takes
        /// scopeId when one is given. Host names are lower-cased.
        /// </summary>
        private static string CanonicalHost(string host, string scopeId)
        {
            IPAddress ip = ParseIPAddress(host);
            if (null == ip)
            {
                return (host ?? string.Empty).ToLowerInvariant();
            }
            if (!IsIPv6(ip))
            {
                return ip.ToString();
            }
            long scope;
            if (ip.IsIPv6LinkLocal && long.TryParse(scopeId, out scope) && 0 < scope)
            {
                ip.ScopeId = scope;
            }
            return "[" + ip + "]";
        }

        /// <summary>
        /// Joins URI parts (as TryParseUri gives them) into URI text with a canonical host.
        /// </summary>
        public static string CanonicalUri(string scheme, string userInfo, string host, string port,
            string path, string query, string param, string fragment, string residue)
        {
            StringBuilder uri = new StringBuilder();
            uri.Append((scheme ?? string.Empty).ToLowerInvariant()).Append("://");
            if (!string.IsNullOrEmpty(userInfo)) { uri.Append(userInfo).Append('@'); }
            uri.Append(CanonicalHost(host, null));
            if (!string.IsNullOrEmpty(port)) { uri.Append(':').Append(port); }
            uri.Append(path);
            if (!string.IsNullOrEmpty(param)) { uri.Append(';').Append(param); }
            if (!string.IsNullOrEmpty(query)) { uri.Append('?').Append(query); }
            if (!string.IsNullOrEmpty(fragment)) { uri.Append('#').Append(fragment); }
            uri.Append(residue);
            return uri.ToString();
        }

        private static Uri NewUri(string text)
        {
            Uri uri;
            if (Uri.TryCreate(text, UriKind.Absolute, out uri))
            {
                return uri;
            }
            Dbg.DebugTrace("Not a URI: {0}", text);
            return null;
        }

        /// <summary>
        /// The URI with its host in canonical form (and, for a link-local IPv6 host, the given
        /// scope id); null when the text is no absolute URI.
        /// </summary>
        public static Uri RebuildUri(string uri, string scopeId)
        {
            string scheme, userInfo, host, port, path, query, param, fragment, residue;
            if (!TryParseUri(uri, out scheme, out userInfo, out host, out port, out path, out query, out param, out fragment, out residue))
            {
                return string.IsNullOrEmpty(uri) ? null : NewUri(uri.Trim());
            }
            return NewUri(CanonicalUri(scheme, userInfo, CanonicalHost(host, scopeId), port, path, query, param, fragment, residue));
        }

        public static Uri RebuildUri(string uri)
        {
            return RebuildUri(uri, null);
        }

        public static Uri RebuildUri(string scheme, string user, string password, string host, string scopeId, string port,
            string path, string query, string fragment)
        {
            string userInfo = string.IsNullOrEmpty(password) ? user : user + ":" + password;
            return NewUri(CanonicalUri(scheme, userInfo, CanonicalHost(host, scopeId), port, path, query, string.Empty, fragment, string.Empty));
        }

        #endregion URIs

        #region NIC lookups

        private static readonly ConditionalWeakTable<TORLEVO.Enterprise.NicInfoSummary, NicInfoSummary> _wrapped
            = new ConditionalWeakTable<TORLEVO.Enterprise.NicInfoSummary, NicInfoSummary>();

        /// <summary>
        /// The tool's view of a library NIC summary, one per summary.
        /// </summary>
        private static NicInfoSummary Wrap(TORLEVO.Enterprise.NicInfoSummary nic)
        {
            if (null == nic || nic is NicInfoSummary)
            {
                return nic as NicInfoSummary;
            }
            return _wrapped.GetValue(nic, X => new NicInfoSummary(X));
        }

        /// <summary>
        /// The NIC addresses searches are limited to (the user's NIC selection); null or empty
        /// means every NIC.
        /// </summary>
        public static string[] NicRestrictions { get; set; }

        /// <summary>
        /// Every address of every NIC. Set to null to re-read the NICs on the next get.
        /// </summary>
        public static List<NicInfoSummary> AllNicInfo
        {
            get { return ArpUtilities.AllNicInfo.ConvertAll(Wrap); }
            set
            {
                ArpUtilities.AllUsefulNicInfo = null;
                ArpUtilities.NicIpList = null;
                if (null != value)
                {
                    throw new ArgumentException("May only set AllNicInfo to null, to force it to refresh on the next get.");
                }
            }
        }

        /// <summary>
        /// The addresses of the NICs that are up and can send. Set to null to refresh.
        /// </summary>
        public static List<NicInfoSummary> NicInfoList
        {
            get { return ArpUtilities.NicInfoList.ConvertAll(Wrap); }
            set
            {
                ArpUtilities.NicInfoList = null;
                if (null != value)
                {
                    throw new ArgumentException("May only set NicInfoList to null, to force it to refresh on the next get.");
                }
            }
        }

        /// <summary>
        /// The usable NICs among subnets, or among NicRestrictions when none are given.
        /// </summary>
        private static List<NicInfoSummary> RestrictedNicInfo(string[] subnets)
        {
            string[] restrictions = (null != subnets && 0 < subnets.Length) ? subnets : NicRestrictions;
            List<NicInfoSummary> nics = NicInfoList;
            if (null == restrictions || 0 == restrictions.Length)
            {
                return nics;
            }
            return nics.FindAll(X => restrictions.Any(R => 0 == CompareIPAddress(R, X.IPAddress)));
        }

        public static NicInfoSummary GetNicInfo(IPAddress nicAddress)
        {
            return (null == nicAddress) ? null : Wrap(ArpUtilities.GetNicInfo(nicAddress));
        }

        public static NicInfoSummary GetNicInfo(string nicAddress)
        {
            return GetNicInfo(ParseIPAddress(nicAddress));
        }

        /// <summary>
        /// Like GetNicInfo, but over every NIC, including those that are down.
        /// </summary>
        public static NicInfoSummary GetRawNicInfo(IPAddress nicAddress)
        {
            return (null == nicAddress) ? null : Wrap(ArpUtilities.GetRawNicInfo(nicAddress));
        }

        /// <summary>
        /// The same adapter's address of the other family (IPv4 for IPv6 and back).
        /// </summary>
        public static NicInfoSummary GetOtherNicInfo(NicInfoSummary nic)
        {
            if (null == nic)
            {
                return null;
            }
            return NicInfoList.Find(X => X.ID == nic.ID && X.IsIPv4 != nic.IsIPv4);
        }

        /// <summary>
        /// The adapter's other addresses of the same family.
        /// </summary>
        public static ReadOnlyCollection<NicInfoSummary> GetNicAliases(string nicAddress)
        {
            NicInfoSummary nic = GetNicInfo(nicAddress);
            if (null == nic)
            {
                return new List<NicInfoSummary>().AsReadOnly();
            }
            return NicInfoList.FindAll(X => X.ID == nic.ID && X.IsIPv4 == nic.IsIPv4 && 0 != CompareIPAddress(X.IPAddress, nic.IPAddress)).AsReadOnly();
        }

        /// <summary>
        /// The NIC (among subnets, or NicRestrictions) through which a neighbour is reached: the
        /// one its scope id names, else the one whose neighbour table holds it (with that MAC when
        /// one is given), else the one whose subnet holds it.
        /// </summary>
        public static NicInfoSummary GetNicInfoForNeighbor(IPAddress ipAddress, string macAddress, string[] subnets)
        {
            if (null == ipAddress)
            {
                return null;
            }
            List<NicInfoSummary> nics = RestrictedNicInfo(subnets).FindAll(X => X.IsIPv4 == IsIPv4(ipAddress));

            if (IsIPv6(ipAddress) && 0 != ipAddress.ScopeId)
            {
                NicInfoSummary scoped = nics.Find(X => X.Index == ipAddress.ScopeId);
                if (null != scoped)
                {
                    return scoped;
                }
            }

            bool anyMac = IsKnownBadMACAddress(macAddress);
            foreach (TORLEVO.Enterprise.NetshEntry entry in ArpUtilities.RecentNeighbors)
            {
                if (null == entry.NIC || 0 != CompareIPAddress(ipAddress, entry.IPAddress)
                    || (!anyMac && 0 != CompareMacAddress(macAddress, entry.PhysicalAddress)))
                {
                    continue;
                }
                NicInfoSummary heard = nics.Find(X => 0 == CompareIPAddress(X.IPAddress, entry.NIC.IPAddress));
                if (null != heard)
                {
                    return heard;
                }
            }

            NicInfoSummary seeing = nics.Find(X => X.CanSee(ipAddress));
            if (null == seeing)
            {
                Dbg.WarningTrace("( {0}, {1} ) no NIC found", ipAddress, macAddress);
            }
            return seeing;
        }

        public static NicInfoSummary GetNicInfoForNeighbor(string ipAddress, string macAddress, string[] subnets)
        {
            return GetNicInfoForNeighbor(ParseIPAddress(ipAddress), macAddress, subnets);
        }

        public static NicInfoSummary GetNicInfoForNeighbor(string ipAddress)
        {
            return GetNicInfoForNeighbor(ParseIPAddress(ipAddress), null, null);
        }

        /// <summary>
        /// The address of the NIC that neighbours the first listen URI host of the wanted family
        /// (IPv6 when ipv6); empty when none does.
        /// </summary>
        public static string NicAddressFromNeighborAddress(bool ipv6, Uri[] listenUris, string[] subnets)
        {
            foreach (Uri uri in listenUris ?? new Uri[0])
            {
                IPAddress ip = (null == uri) ? null : ParseIPAddress(uri.DnsSafeHost);
                if (null == ip || ipv6 != IsIPv6(ip))
                {
                    continue;
                }
                NicInfoSummary nic = GetNicInfoForNeighbor(ip, null, subnets);
                if (null != nic)
                {
                    return nic.IpAddress.ToString();
                }
            }
            return string.Empty;
        }

        #endregion NIC lookups

        #region Neighbours and ARP

        private static List<NetshEntry> InSubnets(IEnumerable<TORLEVO.Enterprise.NetshEntry> entries, string[] subnets)
        {
            List<NicInfoSummary> nics = RestrictedNicInfo(subnets);
            return entries
                .Where(X => null != X.NIC && nics.Any(N => 0 == CompareIPAddress(N.IPAddress, X.NIC.IPAddress)))
                .Select(X => new NetshEntry(X))
                .ToList();
        }

        /// <summary>
        /// The neighbour table of one NIC; null when nicAddress is no usable local NIC.
        /// </summary>
        public static List<NetshEntry> GetNicNeighbors(string nicAddress)
        {
            NicInfoSummary nic = GetNicInfo(nicAddress);
            if (null == nic || !IsUnicast(nic.IPAddress))
            {
                Dbg.ErrorTrace("( {0} ) is not a local NIC", nicAddress);
                return null;
            }
            List<TORLEVO.Enterprise.NetshEntry> entries = ArpUtilities.GetNicNeighbors(nic.IPAddress);
            return (null == entries) ? new List<NetshEntry>() : entries.ConvertAll(X => new NetshEntry(X));
        }

        /// <summary>
        /// The neighbour entries already known for ipAddress on the NICs of subnets (no refresh).
        /// </summary>
        public static List<NetshEntry> GetNetShEntries(IPAddress ipAddress, string[] subnets)
        {
            return InSubnets(ArpUtilities.FindNeighbor(ipAddress), subnets);
        }

        /// <summary>
        /// The neighbour entries for ipAddress on the NICs of subnets, re-reading the tables when
        /// they are older than refreshIfOlderThan.
        /// </summary>
        public static IEnumerable<NetshEntry> FindRecentNeighbor(IPAddress ipAddress, TimeSpan refreshIfOlderThan, string[] subnets)
        {
            return InSubnets(ArpUtilities.FindRecentNeighbor(ipAddress, refreshIfOlderThan), subnets);
        }

        /// <summary>
        /// ARP request for ipAddress sent from nicAddress.
        /// </summary>
        public static bool TrySendARP(IPAddress nicAddress, IPAddress ipAddress, out string macAddress)
        {
            return IPHLPAPI.TrySendARP(ipAddress, nicAddress, out macAddress);
        }

        /// <summary>
        /// Asks the network for the MAC of ipAddress: a local NIC's own MAC, an ARP request for
        /// IPv4, a ping and the neighbour table for IPv6.
        /// </summary>
        public static bool TryGetMacForIpAddress(IPAddress ipAddress, IPAddress nicAddress, out string macAddress)
        {
            macAddress = string.Empty;
            if (null == ipAddress)
            {
                return false;
            }

            TORLEVO.Enterprise.NicInfoSummary local = ArpUtilities.GetRawNicInfo(ipAddress);
            if (null != local)
            {
                macAddress = MacAddressInHumanFormat(local.PhysicalAddress);
                return !string.IsNullOrEmpty(macAddress);
            }

            if (IsIPv4(ipAddress))
            {
                return IPHLPAPI.TrySendARP(ipAddress, nicAddress, out macAddress);
            }

            try
            {
                PingTest(ipAddress, 1, 500, true);
            }
            catch (Exception e)
            {
                // Mono cannot ping IPv6; the neighbour table may still know the address.
                Dbg.ReportException(e, "Ping {0}", ipAddress);
                if (Dbg.ContainsThreadAbortException(e)) throw;
            }
            if (!IsUnicast(nicAddress))
            {
                nicAddress = null;
            }
            foreach (TORLEVO.Enterprise.NetshEntry entry in ArpUtilities.CurrentNeighbors(ipAddress, nicAddress))
            {
                if (!IsKnownBadMACAddress(entry.PhysicalAddress))
                {
                    macAddress = entry.MACAddress;
                    return true;
                }
            }
            return false;
        }

        public static bool TryGetMacForIpAddress(IPAddress ipAddress, out string macAddress)
        {
            return TryGetMacForIpAddress(ipAddress, null, out macAddress);
        }

        public static bool TryGetMacForIpAddress(string ipAddress, out string macAddress)
        {
            return TryGetMacForIpAddress(ParseIPAddress(ipAddress), null, out macAddress);
        }

        /// <summary>
        /// The MAC of ipAddress as seen from the first NIC of subnets (or NicRestrictions, or any
        /// NIC) that knows it; several MACs come back separated by spaces, none as empty.
        /// </summary>
        public static string MACAddressFromIPAddress(string ipAddress, string[] subnets)
        {
            IPAddress target = ParseIPAddress(ipAddress);
            if (null == target)
            {
                return string.Empty;
            }

            string[] nics = (null != subnets && 0 < subnets.Length) ? subnets : NicRestrictions;
            if (null == nics || 0 == nics.Length)
            {
                return ArpUtilities.MACAddressFromIPAddress(target);
            }
            foreach (string nic in nics)
            {
                IPAddress nicAddress = ParseIPAddress(nic);
                if (null == nicAddress || nicAddress.AddressFamily != target.AddressFamily)
                {
                    continue;
                }
                string macAddress = ArpUtilities.MACAddressFromIPAddress(target, nicAddress);
                if (!string.IsNullOrEmpty(macAddress))
                {
                    return macAddress;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// MACAddressFromIPAddress of the first host, among space-separated URIs, that gives one.
        /// </summary>
        public static string MACAddressFromUri(string uris, string[] subnets)
        {
            foreach (string uri in (uris ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                IPAddress host = ParseIPAddress(uri);
                string macAddress = (null == host) ? string.Empty : MACAddressFromIPAddress(host.ToString(), subnets);
                if (!string.IsNullOrEmpty(macAddress))
                {
                    return macAddress;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Whether ipAddress answers ARP (IPv4) or neighbour solicitation (IPv6) via nicAddress.
        /// </summary>
        public static bool IsReachable(IPAddress ipAddress, IPAddress nicAddress, out PhysicalAddress macAddress)
        {
            return OnvifClient.Discovery.DeviceDiscovery.Instance.IsReachable(ipAddress, nicAddress, out macAddress);
        }

        /// <summary>
        /// ARPs every host address from firstAddress up to lastAddress via nicAddress: good gets
        /// those that answered, bad those that did not (free addresses).
        /// </summary>
        public static void ArpRange(string nicAddress, string firstAddress, string lastAddress, out List<ArpDetails> good, out List<ArpDetails> bad)
        {
            List<ArpDetails> answered = new List<ArpDetails>();
            List<ArpDetails> silent = new List<ArpDetails>();
            Thread range = ArpUtilities.ArpRangeThread(ParseIPAddress(nicAddress), ParseIPAddress(firstAddress), ParseIPAddress(lastAddress),
                (sender, args) =>
                {
                    lock (answered)
                    {
                        (args.Success ? answered : silent).Add(new ArpDetails(args.Target, args.Result));
                    }
                });
            range.Join();
            good = answered;
            bad = silent;
        }

        #endregion Neighbours and ARP

        #region Link-local routes

        private const string LinkLocalPrefix = "169.254.0.0/16";

        private static readonly Regex _reRoute = new Regex(@"^\s*(?:Yes|No)\s+\S+\s+\d+\s+(\S+/\d+)\s+(\d+)\s", RegexOptions.IgnoreCase);

        private static RunCommandResult Netsh(string format, params object[] args)
        {
            string stdOut, stdErr;
            string arguments = string.Format(format, args);
            RunCommandResult result = RunCommand("netsh.exe", arguments, 3000, out stdOut, out stdErr);
            Dbg.DebugTrace("{0}: netsh {1} => {2} {3}", result, arguments, stdOut.Trim(), stdErr.Trim());
            return result;
        }

        /// <summary>
        /// The (prefix, interface index) pairs of 'netsh interface ipvX show route'.
        /// </summary>
        private static List<KeyValuePair<string, int>> Routes(bool ipv6)
        {
            List<KeyValuePair<string, int>> routes = new List<KeyValuePair<string, int>>();
            string stdOut, stdErr;
            RunCommand("netsh.exe", string.Format("interface {0} show route", ipv6 ? "ipv6" : "ipv4"), 3000, out stdOut, out stdErr);
            foreach (string line in stdOut.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = _reRoute.Match(line + " ");
                if (m.Success)
                {
                    routes.Add(new KeyValuePair<string, int>(m.Groups[1].Value, int.Parse(m.Groups[2].Value)));
                }
            }
            return routes;
        }

        /// <summary>
        /// Whether an IPv4 route for prefix exists; aligned when one goes through nicAddress.
        /// </summary>
        private static bool IsRoutePresent(string prefix, string nicAddress, out bool aligned)
        {
            NicInfoSummary nic = GetNicInfo(nicAddress);
            List<KeyValuePair<string, int>> routes = Routes(false).FindAll(X => X.Key == prefix);
            aligned = null != nic && routes.Any(X => X.Value == nic.Index);
            return 0 < routes.Count;
        }

        /// <summary>
        /// Adds a route for prefix through nicAddress; when not add, routes for the prefix through
        /// other interfaces are deleted first (re-aligning it).
        /// </summary>
        private static void Route(string prefix, string nicAddress, bool add)
        {
            NicInfoSummary nic = GetNicInfo(nicAddress);
            if (null == nic)
            {
                Dbg.ErrorTrace("( {0}, {1} ) not a local NIC", prefix, nicAddress);
                return;
            }
            string family = nic.IsIpv6 ? "ipv6" : "ipv4";
            if (!add)
            {
                foreach (KeyValuePair<string, int> route in Routes(nic.IsIpv6).FindAll(X => X.Key == prefix && X.Value != nic.Index))
                {
                    Netsh("interface {0} delete route prefix={1} interface={2} store=active", family, prefix, route.Value);
                }
            }
            Netsh("interface {0} add route prefix={1} interface={2} store=active", family, prefix, nic.Index);
        }

        public static bool IsLinkLocalRoutePresent(string nicAddress, out bool aligned)
        {
            return IsRoutePresent(LinkLocalPrefix, nicAddress, out aligned);
        }

        public static void RouteLinkLocal(string nicAddress, bool add)
        {
            Route(LinkLocalPrefix, nicAddress, add);
        }

        /// <summary>
        /// Routes 169.254.0.0/16 through an IPv4 NIC, unless it already goes there.
        /// </summary>
        public static void SetupLinkLocal(string nicAddress)
        {
            if (!IsIPv4(nicAddress))
            {
                return;
            }
            bool aligned;
            if (!IsLinkLocalRoutePresent(nicAddress, out aligned))
            {
                RouteLinkLocal(nicAddress, true);
            }
            else if (!aligned)
            {
                RouteLinkLocal(nicAddress, false);
            }
        }

        private static string HostPrefix(string ipAddress)
        {
            return ShortFormIPAddress(ipAddress) + "/32";
        }

        public static bool IsThisLinkLocalRoutePresent(string ipAddress, string nicAddress, out bool thisPresent)
        {
            return IsRoutePresent(HostPrefix(ipAddress), nicAddress, out thisPresent);
        }

        public static void RouteThisLinkLocal(string ipAddress, string nicAddress, bool add)
        {
            Route(HostPrefix(ipAddress), nicAddress, add);
        }

        /// <summary>
        /// Routes one link-local address through an IPv4 NIC, unless it already goes there.
        /// </summary>
        public static void SetupThisLinkLocal(string ipAddress, string nicAddress)
        {
            if (!IsIPv4LinkLocal(ipAddress) || !IsIPv4(nicAddress))
            {
                return;
            }
            bool thisPresent;
            bool present = IsThisLinkLocalRoutePresent(ipAddress, nicAddress, out thisPresent);
            if (!thisPresent)
            {
                RouteThisLinkLocal(ipAddress, nicAddress, !present);
            }
        }

        #endregion Link-local routes

        #region Processes, sockets, requests

        /// <summary>
        /// Runs a program, waits up to timeoutMs for it and captures its output; a program still
        /// running then is killed and fails. Success means exit code 0. The outputs are never null.
        /// </summary>
        public static RunCommandResult RunCommand(string executable, string arguments, int timeoutMs, out string stdOut, out string stdErr)
        {
            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();
            RunCommandResult result = RunCommandResult.Failure;
            stdOut = string.Empty;
            stdErr = string.Empty;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(executable, arguments ?? string.Empty)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    };
                    process.OutputDataReceived += (sender, e) => { if (null != e.Data) { lock (output) { output.AppendLine(e.Data); } } };
                    process.ErrorDataReceived += (sender, e) => { if (null != e.Data) { lock (error) { error.AppendLine(e.Data); } } };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    if (process.WaitForExit(timeoutMs))
                    {
                        // Lets the output readers finish.
                        process.WaitForExit();
                        result = (0 == process.ExitCode) ? RunCommandResult.Success : RunCommandResult.Failure;
                    }
                    else
                    {
                        Dbg.WarningTrace("{0} {1}: still running after {2} ms, killing it", executable, arguments, timeoutMs);
                        try
                        {
                            process.Kill();
                            process.WaitForExit(1000);
                        }
                        catch (Exception e)
                        {
                            Dbg.ReportException(e, "killing {0}", executable);
                            if (Dbg.ContainsThreadAbortException(e)) throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "RunCommand( {0}, {1} )", executable, arguments);
                if (Dbg.ContainsThreadAbortException(e)) throw;
                lock (error) { error.AppendLine(e.Message); }
            }

            lock (output) { stdOut = output.ToString(); }
            lock (error) { stdErr = error.ToString(); }
            return result;
        }

        public static RunCommandResult RunCommand(string executable, string arguments, int timeoutMs)
        {
            string stdOut, stdErr;
            return RunCommand(executable, arguments, timeoutMs, out stdOut, out stdErr);
        }

        /// <summary>
        /// Opens a program or document through the shell and does not wait for it.
        /// </summary>
        public static RunCommandResult RunCommand(string command)
        {
            try
            {
                // Mono 6.8's shell execute finds xdg-open but never starts it: start it directly there.
                ProcessStartInfo startInfo = (Environment.OSVersion.Platform == PlatformID.Unix)
                    ? new ProcessStartInfo("xdg-open", "\"" + command + "\"") { UseShellExecute = false }
                    : new ProcessStartInfo(command) { UseShellExecute = true };
                using (Process.Start(startInfo))
                {
                    return RunCommandResult.Success;
                }
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "RunCommand( {0} )", command);
                if (Dbg.ContainsThreadAbortException(e)) throw;
            }
            return RunCommandResult.Failure;
        }

        public static bool IsWindowsXP
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return (PlatformID.Win32NT == os.Platform || PlatformID.Win32Windows == os.Platform) && os.Version.Major < 6;
            }
        }

        public static bool IsIpv6Installed
        {
            get { return Socket.OSSupportsIPv6; }
        }

        /// <summary>
        /// Installs (or removes) the IPv6 stack of Windows XP.
        /// </summary>
        public static bool EnableXpIPv6(bool enable)
        {
            return RunCommandResult.Success == Netsh("interface ipv6 {0}", enable ? "install" : "uninstall");
        }

        /// <summary>
        /// Whether a TCP connection to host:port opens within timeoutSeconds.
        /// </summary>
        public static bool IsTcpPortOpen(string host, int port, int timeoutSeconds)
        {
            IPAddress ip = ParseIPAddress(host);
            try
            {
                using (TcpClient client = (null == ip) ? new TcpClient() : new TcpClient(ip.AddressFamily))
                {
                    IAsyncResult connecting = (null == ip) ? client.BeginConnect(host, port, null, null) : client.BeginConnect(ip, port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)))
                    {
                        Dbg.DebugTrace("( {0}, {1} ) no answer in {2} s", host, port, timeoutSeconds);
                        return false;
                    }
                    client.EndConnect(connecting);
                    return client.Connected;
                }
            }
            catch (Exception e)
            {
                Dbg.DebugTrace("( {0}, {1} ) {2}: {3}", host, port, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) throw;
            }
            return false;
        }

        /// <summary>
        /// Pings up to count times (timeoutMs each, stopping at the first reply when
        /// stopOnReply); the average round trip in ms (at least 1), 0 when nothing replied.
        /// </summary>
        public static int PingTest(IPAddress ipAddress, int count, int timeoutMs, bool stopOnReply)
        {
            int replies = 0;
            int total = 0;
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < count; i++)
                {
                    PingReply reply = ping.Send(ipAddress, timeoutMs);
                    if (IPStatus.Success == reply.Status)
                    {
                        replies++;
                        total += Math.Max(1, (int)reply.RoundtripTime);
                        if (stopOnReply)
                        {
                            break;
                        }
                    }
                }
            }
            return (0 == replies) ? 0 : total / replies;
        }

        /// <summary>
        /// A web request that leaves through the NIC nicAddress (a link-local IPv6 target gets
        /// the NIC's scope id).
        /// </summary>
        public static HttpWebRequest CreateFocusedWebRequest(string nicAddress, Uri uri)
        {
            Uri target = RebuildUri(uri.OriginalString, ExtractScopeId(nicAddress)) ?? uri;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            UseIP.ForNIC(nicAddress, 0).Bind(target, true);
            return request;
        }

        public static HttpWebRequest CreateFocusedWebRequest(string nicAddress, string url)
        {
            return CreateFocusedWebRequest(nicAddress, new Uri(url));
        }

        #endregion Processes, sockets, requests
    }
}
