/*
 * Discovers this host's network adapters and the system neighbor (ARP) tables, and adds or removes
 * static entries in those tables. Adapter data comes from NetworkInterface and is cached in static
 * lists under one lock: AllNicInfo holds every unicast address, AllUsefulNicInfo filters it, and
 * NicInfoList and NicIpList are derived from the filtered list. Neighbor data comes from running
 * arp.exe or netsh.exe and parsing their text against the cached NICs. RecentNeighbors caches that
 * data for five minutes and merges it into a per-NIC map under a second lock. SetArp and ClearArp
 * try the IP helper calls first and fall back to the commands, background threads probe single
 * addresses or whole ranges through TrySendARP, and ArpTableLock serializes table changes for one
 * address through a named system mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using System.Globalization;

namespace TORLEVO.Enterprise
{
    /// <summary>
    /// Every member is static apart from the nested event and lock types, so all callers in the
    /// process share the same NIC caches and neighbor caches.
    /// </summary>
    public class ArpUtilities
    {
        /// <summary>
        /// Holds every unicast address of every adapter, one NicInfoSummary each, or null when
        /// AllNicInfo must rebuild it on its next read. Guarded by _syncNicInfoList.
        /// </summary>
        private static List<NicInfoSummary> _allNicInfo = null;

        /// <summary>
        /// Subset of _allNicInfo built by AllUsefulNicInfo; null means rebuild. It holds the same
        /// NicInfoSummary objects, so a change made to one of them through either list shows in
        /// both.
        /// </summary>
        private static List<NicInfoSummary> _usefulNicInfo = null;

        /// <summary>
        /// Addresses of the useful NICs in AllUsefulNicInfo order, built lazily by NicIpList.
        /// </summary>
        private static List<IPAddress> _nicIpList = null;

        /// <summary>
        /// Separate List returned by NicInfoList. Only the list is new; its items are the same
        /// NicInfoSummary objects as in AllUsefulNicInfo.
        /// </summary>
        private static List<NicInfoSummary> _nicinfoList = null;

        /// <summary>
        /// Single lock for all four NIC caches. The getters call one another while holding it,
        /// which works because a C# lock can be re-entered by the thread that holds it.
        /// </summary>
        private static object _syncNicInfoList = new object();

        private static Regex _reIfaceA = new Regex(@"^Interface:\s+((\d{1,3}\.){3}(\d{1,3}))\s+-+\s+(0x([0-9A-F]+))", RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches netsh headers such as "Interface 11: Ethernet". Group 1 is the decimal index and
        /// group 2 is the rest of the line.
        /// </summary>
        private static Regex _reIfaceN = new Regex(@"^Interface\s+(\d+):\s+(.+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Coarse test for a table row: a first token of at least two characters that starts with a
        /// hex digit, then at least two more whitespace-separated tokens. Some non-row lines also
        /// match, so NetshEntry.Parse makes the final decision.
        /// </summary>
        private static Regex _reEntry = new Regex(@"^([0-9A-F]\S+)\s+(\S+)\s+(\S+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Guards _recentNeighbors, _recentNeighborsTimestamp and _nicNeighbors. The NIC caches use
        /// _syncNicInfoList instead.
        /// </summary>
        private static object _syncRecentNeighbors = new object();

        /// <summary>
        /// Time the neighbor snapshot was last refreshed; MinValue means no refresh has happened
        /// yet.
        /// </summary>
        private static DateTime _recentNeighborsTimestamp = DateTime.MinValue;

        /// <summary>
        /// Five minutes. RecentNeighbors reads the tables again once the snapshot is older than
        /// this.
        /// </summary>
        private static TimeSpan _recentNeighborsMaxAge = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Last combined IPv4 and IPv6 snapshot from CurrentNeighbors(). Null forces a refresh on
        /// the next read of RecentNeighbors.
        /// </summary>
        private static List<NetshEntry> _recentNeighbors = null;

        /// <summary>
        /// Neighbors keyed by the address of the NIC that reported them. Every refresh merges into
        /// it, and nothing in this class ever empties it.
        /// </summary>
        private static Dictionary<IPAddress, List<NetshEntry>> _nicNeighbors = new Dictionary<IPAddress, List<NetshEntry>>();

        public static Dictionary<IPAddress, List<NetshEntry>> AllNicNeighbors
        {
            get
            {
                lock (_syncRecentNeighbors)
                {
                    // Reading RecentNeighbors is what refreshes _nicNeighbors once the five-minute
                    // cache has expired; the local is unused, but the read has to stay.
                    ReadOnlyCollection<NetshEntry> currentNeighborList = RecentNeighbors;
                    // This returns the live dictionary rather than a copy, so the lock guards only
                    // the refresh and not the caller's later reads.
                    return _nicNeighbors;
                }
            }
        }
        
        /// <summary>
        /// Returns the neighbors recorded for one of this host's useful NICs. It throws for null,
        /// for a non-unicast address, and for an address that no entry of NicInfoList carries. A
        /// NIC that is found returns the list stored in the shared map, not a copy; a NIC with no
        /// entries gets a new empty list.
        /// </summary>
        public static List<NetshEntry> GetNicNeighbors(IPAddress nicAddress)
        {
            if (nicAddress == null)
            {
                throw new ArgumentNullException("nicAddress");
            }

            if (!NetUtilities.IsUnicast(nicAddress))
            {
                throw new ArgumentException("Must be a unicast IPAddress.", "nicAddress");
            }

            if( !NicInfoList.Any<NicInfoSummary>((NicInfoSummary X) =>
                   {
                       return (0 == NetUtilities.CompareIPAddress(X.IPAddress, nicAddress));
                   }
               )
              )
            {
                throw new ArgumentException("Must be the unicast IPAddress of a NIC.", "nicAddress");
            }

            List<NetshEntry> result = new List<NetshEntry>();
            // The same lock is taken again inside AllNicNeighbors, which may first refresh the
            // tables while this thread holds it.
            lock (_syncRecentNeighbors)
            {
                // TryGetValue assigns null to result on a miss, overwriting the list created
                // above, so a fresh empty list has to be made again.
                if (!AllNicNeighbors.TryGetValue(nicAddress, out result))
                {
                    result = new List<NetshEntry>();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true when the NIC has a recorded neighbor at ipAddress. It throws in the same
        /// cases as GetNicNeighbors, and a NIC with no entries gives false.
        /// </summary>
        public static bool IsNicNeighbor(IPAddress nicAddress, IPAddress ipAddress)
        {
            return GetNicNeighbors(nicAddress)
                    .Any<NetshEntry>((NetshEntry X) =>
                        {
                            return (0 == NetUtilities.CompareIPAddress(X.IPAddress, ipAddress));
                        }
                    );
        }

        /// <summary>
        /// Writes one debug line per field of each AllNicInfo entry. Reading the property first
        /// builds the cache if it is empty.
        /// </summary>
        public static void dump_AllNicInfo()
        {
            List<NicInfoSummary> nicInfoList = AllNicInfo;

            Dbg.DebugTrace(
                "There are {0} in AllNicInfo",
                nicInfoList.Count
            );

            for (int index = 0; index < nicInfoList.Count; index++)
            {
                Dbg.DebugTrace("[{0}].Index                = {1}", index, nicInfoList[index].Index);
                Dbg.DebugTrace("[{0}].Name                 = {1}", index, nicInfoList[index].Name);
                Dbg.DebugTrace("[{0}].ID                   = {1}", index, nicInfoList[index].ID);
                Dbg.DebugTrace("[{0}].Description          = {1}", index, nicInfoList[index].Description);
                Dbg.DebugTrace("[{0}].IPAddress            = {1}", index, nicInfoList[index].IPAddress);
                Dbg.DebugTrace("[{0}].SubnetMask           = {1}", index, nicInfoList[index].SubnetMask);
                Dbg.DebugTrace("[{0}].UsesDHCP             = {1}", index, nicInfoList[index].UsesDHCP);
                Dbg.DebugTrace("[{0}].UsesAPIPA            = {1}", index, nicInfoList[index].UsesAPIPA);
                Dbg.DebugTrace("[{0}].DefaultSubnetMask    = {1}", index, nicInfoList[index].DefaultSubnetMask);
                Dbg.DebugTrace("[{0}].IsIPv4               = {1}", index, nicInfoList[index].IsIPv4);
                Dbg.DebugTrace("[{0}].IsIPv6               = {1}", index, nicInfoList[index].IsIPv6);
                Dbg.DebugTrace("[{0}].PhysicalAddress      = {1}", index, nicInfoList[index].PhysicalAddress);
                Dbg.DebugTrace("[{0}].MACAddress           = {1}", index, nicInfoList[index].MACAddress);
                Dbg.DebugTrace("[{0}].OperationalStatus    = {1}", index, nicInfoList[index].OperationalStatus);
                Dbg.DebugTrace("[{0}].NetworkInterfaceType = {1}", index, nicInfoList[index].NetworkInterfaceType);
                Dbg.DebugTrace("[{0}].IsReceiveOnly        = {1}", index, nicInfoList[index].IsReceiveOnly);
            }
        }

        /// <summary>
        /// Gets or invalidates the raw adapter list. The getter builds the list entirely under
        /// _syncNicInfoList, so a concurrent reader waits instead of seeing a half-filled list.
        /// </summary>
        public static List<NicInfoSummary> AllNicInfo
        {
            get
            {
                lock (_syncNicInfoList)
                {
                    // Built once and cached until a setter assigns null. Each unicast address
                    // becomes its own NicInfoSummary, so one adapter can appear several times.
                    if (null == _allNicInfo)
                    {
                        _allNicInfo = new List<NicInfoSummary>();

                        // GetAllNetworkInterfaces returns a snapshot. Adapters added later only
                        // appear after a setter clears the cache.
                        NetworkInterface[] all = NetworkInterface.GetAllNetworkInterfaces();
                        for (int a = 0; a < all.Length; a++)
                        {
                            // Per-adapter guard: a failure while reading one adapter is reported,
                            // that adapter is skipped, and the loop goes on with the next one.
                            try
                            {
                                IPInterfaceProperties IPProps = all[a].GetIPProperties();
                                PhysicalAddress mac = all[a].GetPhysicalAddress();
                                string nicId = all[a].Id;
                                string nicDesc = all[a].Description;
                                string nicName = all[a].Name;
                                IPAddress subnet = null;
                                bool dhcp = false;
                                bool apipa = false;

                                // subnet, dhcp and apipa are declared per adapter. An IPv6 address
                                // after an IPv4 one keeps the IPv4 mask and flags.
                                for (int b = 0; b < IPProps.UnicastAddresses.Count; b++)
                                {
                                    // Per-address guard: a failure is reported and only that one
                                    // address is left out of the list.
                                    try
                                    {
                                        IPAddress address = IPProps.UnicastAddresses[b].Address;
                                        // -1 means the interface index is not known yet. The
                                        // loopback fallback below and the Index >= 0 filter in
                                        // AllUsefulNicInfo both rely on this value.
                                        int idx = -1;
                                        if (NetUtilities.IsIPv4(address))
                                        {
                                            subnet = IPProps.UnicastAddresses[b].IPv4Mask;
                                            try
                                            {
                                                IPv4InterfaceProperties iPv4 = IPProps.GetIPv4Properties();

                                                if (null != iPv4)
                                                {
                                                    idx = iPv4.Index;
                                                    dhcp = iPv4.IsDhcpEnabled;
                                                    apipa = iPv4.IsAutomaticPrivateAddressingActive;
                                                    bool ipaWanted = iPv4.IsAutomaticPrivateAddressingEnabled;
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Dbg.ReportException(e, "getting IPv4.Index of {0}", address);
                                                // The exception is reported and swallowed unless it
                                                // contains a thread abort, which is rethrown so the
                                                // thread can still be aborted. Most catch blocks in
                                                // this class follow the same pattern.
                                                if (Dbg.ContainsThreadAbortException(e)) throw;
                                                // An IPv4 loopback address whose properties could
                                                // not be read still gets the loopback index, so the
                                                // address keeps a usable index.
                                                if (IPAddress.IsLoopback(address))
                                                {
                                                    // set the Loopback IPv4 NIC index if we can't get it from the system.
                                                    idx = NetworkInterface.LoopbackInterfaceIndex;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            subnet = null; // Mono lists an adapter's IPv4 addresses first; its IPv4 mask is no IPv6 prefix.
                                            try
                                            {
                                                IPv6InterfaceProperties iPv6 = IPProps.GetIPv6Properties();

                                                if (null != iPv6)
                                                {
                                                    idx = iPv6.Index;
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Dbg.ReportException(e, "getting IPv6.Index of {0}", address);
                                                if (Dbg.ContainsThreadAbortException(e)) throw;
                                                // Mono has no GetIPv6Properties(); its IPv4 properties carry the same interface index.
                                                idx = IPProps.GetIPv4Properties().Index;
                                                if (IPAddress.IsLoopback(address))
                                                {
                                                    // set the Loopback IPv6 NIC index if we can't get it from the system.
                                                    idx = NetworkInterface.LoopbackInterfaceIndex;
                                                }
                                            }
                                        }

                                        // Loopback falls back to LoopbackInterfaceIndex. Any other
                                        // address with an unknown index keeps -1, and
                                        // AllUsefulNicInfo later filters it out.
                                        if (0 > idx)
                                        {
                                            if (IPAddress.IsLoopback(address))
                                            {
                                                Dbg.WarningTrace("nic.Index of {0} is {1} instead of 1.", address, idx);
                                                idx = NetworkInterface.LoopbackInterfaceIndex;
                                            }
                                        }

                                        // Each address gets its own object, and the adapter-level
                                        // fields are copied into every one of them.
                                        NicInfoSummary nic = new NicInfoSummary();
                                        nic.ID = nicId;
                                        nic.Name = nicName;
                                        nic.Description = nicDesc;
                                        nic.PhysicalAddress = mac;
                                        nic.IPAddress = address;
                                        nic.SubnetMask = subnet;
                                        nic.UsesDHCP = dhcp;
                                        nic.UsesAPIPA = apipa;
                                        nic.Index = idx;
                                        nic.IsReceiveOnly = all[a].IsReceiveOnly;
                                        nic.OperationalStatus = all[a].OperationalStatus;
                                        nic.NetworkInterfaceType = all[a].NetworkInterfaceType;

                                        if (NetUtilities.IsIPv6(nic.IPAddress))
                                        {
                                            // Link-local IPv6 addresses need a scope. A zero
                                            // ScopeId is replaced by the interface index so the
                                            // address can be routed through this NIC.
                                            if (0 == nic.IPAddress.ScopeId)
                                            {
                                                // If idx is still -1 here, the ScopeId setter
                                                // rejects the negative value and throws. The
                                                // per-address catch then leaves that address out.
                                                nic.IPAddress.ScopeId = idx;
                                            }
                                        }

                                        _allNicInfo.Add(nic);
                                    }
                                    catch (Exception e)
                                    {
                                        Dbg.ReportException(e, "processing interface[{0}].UnicastAddresses[{1}]", a, b);
                                        if (Dbg.ContainsThreadAbortException(e)) throw;
                                    }
                                } // for (int b = 0; b < IPProps.UnicastAddresses.Count; b++)
                            }
                            catch (Exception e)
                            {
                                Dbg.ReportException(e, "processing interface[{0}]", a);
                                if (Dbg.ContainsThreadAbortException(e)) throw;
                            }
                        } // for (int a = 0; a < all.Length; a++)
                    } // if (null == _allNicInfo)

                    return _allNicInfo;
                } // lock (_syncNicInfoList)
            } // get

            set
            {
                lock (_syncNicInfoList)
                {
                    // The cache is cleared first, then non-null is rejected. Even an invalid set
                    // therefore forces a refresh.
                    _allNicInfo = null;
                    _nicinfoList = null;
                }

                if (value != null)
                {
                    throw new ArgumentException(
                        "May only set AllNicInfo to null, to force it to refresh on the next get."
                    );
                }
            }
        }

        public static List<NicInfoSummary> AllUsefulNicInfo
        {
            get
            {
                lock (_syncNicInfoList)
                {
                    if (null == _usefulNicInfo)
                    {
                        _usefulNicInfo = new List<NicInfoSummary>();

                        // Reading AllNicInfo may rebuild that list first, under the lock this
                        // thread already holds.
                        foreach (NicInfoSummary nic in AllNicInfo)
                        {
                            // A useful NIC is up, can send, has a known index and is not loopback.
                            // For IPv6, only link-local addresses are kept.
                            if (
                                    (OperationalStatus.Up == nic.OperationalStatus)
                                    && (!nic.IsReceiveOnly)
                                    && (0 <= nic.Index)
                                    && (NetworkInterfaceType.Loopback != nic.NetworkInterfaceType)
                                    && (
                                        (!NetUtilities.IsIPv6(nic.IPAddress)) ||
                                        (nic.IPAddress.IsIPv6LinkLocal)
                                    )
                               )
                            {
                                _usefulNicInfo.Add(nic);
                            }
                        }
                    }

                    return _usefulNicInfo;
                }
            }

            set
            {
                lock (_syncNicInfoList)
                {
                    // The three lists are cleared together so the next read rebuilds them from the
                    // system. _nicIpList is not cleared here, so NicIpList keeps its addresses
                    // until its own setter runs.
                    _usefulNicInfo = null;
                    _allNicInfo = null;
                    _nicinfoList = null;
                }

                if (value != null)
                {
                    throw new ArgumentException(
                        "May only set AllUsefulNicInfo to null, to force it to refresh on the next get."
                    );
                }
            }
        }

        /// <summary>
        /// Finds the NIC to use for a target given as text. A parseable address goes to the
        /// IPAddress overload. Any other text is compared, ignoring case, with the Name,
        /// Description and Id of each entry in AllUsefulNicInfo, and ordinally with its decimal
        /// Index.
        /// </summary>
        public static NicInfoSummary GetAppropriateNicInfo(string remoteIP)
        {
            IPAddress remoteAddr = NetUtilities.ParseIPAddress(remoteIP);

            if (null != remoteAddr)
            {
                return GetAppropriateNicInfo(remoteAddr);
            }

            // The string was not an IP address, so it is matched against Name, Description, Id and
            // then Index. The first useful NIC to match wins.
            foreach (NicInfoSummary item in AllUsefulNicInfo)
            {
                if (remoteIP.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                {
                    Dbg.DebugTrace("( {0} ) is [{1}] {2}", remoteIP, item.Index, item.IPAddress);
                    return (item);
                }
                else if (remoteIP.Equals(item.Description, StringComparison.OrdinalIgnoreCase))
                {
                    Dbg.DebugTrace("( {0} ) is [{1}] {2}", remoteIP, item.Index, item.IPAddress);
                    return (item);
                }
                else if (remoteIP.Equals(item.ID, StringComparison.OrdinalIgnoreCase))
                {
                    Dbg.DebugTrace("( {0} ) is [{1}] {2}", remoteIP, item.Index, item.IPAddress);
                    return (item);
                }
                else if (remoteIP.Equals(item.Index.ToString()))
                {
                    Dbg.DebugTrace("( {0} ) is [{1}] {2}", remoteIP, item.Index, item.IPAddress);
                    return (item);
                }
            }

            Dbg.ErrorTrace("( {0} ) via null", remoteIP);
            return null;
        }

        /// <summary>
        /// Chooses the local NIC that should reach remoteIP. For a target that is not IPv4
        /// link-local, each useful NIC is tried against all the rules before the next NIC: exact
        /// address, then CanSee, then the same IPv6 scope, then the same IPv4 network. The first
        /// NIC that passes any rule wins, so list order settles ties, and null means no NIC
        /// matched.
        /// </summary>
        public static NicInfoSummary GetAppropriateNicInfo(IPAddress remoteIP)
        {
            // A self-assigned IPv4 address has no subnet to match on, so the NIC is found from the
            // current neighbor tables instead.
            if (NetUtilities.IsIPv4LinkLocal(remoteIP))
            {
                Dbg.WarningTrace("( {0} ) self assigned link local address!", remoteIP);

                List<NetshEntry> allNeighbors = new List<NetshEntry>();
                // CurrentNeighbors() runs the table commands again on every call, so this path
                // does not use the five-minute cache.
                foreach (NetshEntry neighbor in ArpUtilities.CurrentNeighbors())
                {
                    if (NetUtilities.CompareIPAddress(remoteIP, neighbor.IPAddress) == 0)
                    {
                        allNeighbors.Add(neighbor);
                    }
                }

                // Zero matches gives null, one match gives its NIC, and several matches are logged
                // before the first one is used.
                switch (allNeighbors.Count)
                {
                    case 0:
                        return (null);
                    case 1:
                        return (allNeighbors[0].NIC);
                    default:
                        Dbg.ErrorTrace(
                            "Found {0} possible for {1}",
                            allNeighbors.Count,
                            remoteIP
                        );
                        for (int idx = 0; idx < allNeighbors.Count; idx++)
                        {
                            Dbg.DebugTrace(
                                "[{0}] = {1} via {2}",
                                idx,
                                allNeighbors[idx].MACAddress,
                                allNeighbors[idx].NIC.IPAddress
                            );
                        }

                        // When several NICs have seen the address, the first one found is used.
                        return (allNeighbors[0].NIC);
                }
            }

            // Only used for IPv4 NICs that have no subnet mask.
            IPAddress remoteSubnet = NetUtilities.SubnetFromAddress(remoteIP);

            foreach (NicInfoSummary item in AllUsefulNicInfo)
            {
                // Fills in the missing ScopeId on the cached NIC so that the scoped comparisons
                // below can match.
                if (item.IsIPv6 && 0 == item.IPAddress.ScopeId && 0 != item.Index)
                {
                    Dbg.WarningTrace(
                        "NIC.Index {0} missing ScopeId on IPAddress {1}",
                        item.Index, item.IPAddress
                    );
                    // This changes the shared cached object, so every list that holds this NIC
                    // sees the new ScopeId.
                    item.IPAddress.ScopeId = item.Index;
                }

                if (NetUtilities.CompareIPAddress(item.IPAddress, remoteIP) == 0)
                {
                    return (item);
                }

                if (item.CanSee(remoteIP))
                {
                    return (item);
                }

                // For IPv6, the first useful NIC with the same ScopeId is picked.
                if (NetUtilities.IsIPv6(remoteIP) && item.IsIPv6)
                {
                    // Different ScopeIds mean different links, so this NIC is skipped; a matching
                    // ScopeId alone is enough to pick it.
                    if (remoteIP.ScopeId != item.IPAddress.ScopeId)
                    {
                        continue;
                    }

                    return (item);
                }

                if (NetUtilities.IsIPv4(remoteIP) && item.IsIPv4)
                {
                    IPAddress nicMask = item.SubnetMask;

                    if (null != nicMask)
                    {
                        // GetAddressBytes returns new arrays, so masking them in place below
                        // leaves the IPAddress objects unchanged.
                        byte[] arrNicMask = nicMask.GetAddressBytes();

                        byte[] arrNicNet = item.IPAddress.GetAddressBytes();

                        byte[] arrRemoteNet = remoteIP.GetAddressBytes();

                        for (int a = 0; a < arrNicMask.Length; a++)
                        {
                            arrNicNet[a] &= arrNicMask[a];
                            arrRemoteNet[a] &= arrNicMask[a];
                        }
                        if (NetUtilities.CompareByteArray(arrNicNet, arrRemoteNet) != 0)
                        {
                            continue;
                        }
                        return (item);
                    }
                    else
                    {
                        // Without a mask, the networks that SubnetFromAddress derives for the two
                        // addresses are compared instead.
                        if (0 == NetUtilities.CompareIPAddress(remoteSubnet, NetUtilities.SubnetFromAddress(item.IPAddress)))
                        {
                            return (item);
                        }
                    }
                }
            }

            Dbg.ErrorTrace("( {0} ) via null", remoteIP);
            return null;
        }

        /// <summary>
        /// Gets or invalidates a read-only view of the addresses in AllUsefulNicInfo.
        /// </summary>
        public static ReadOnlyCollection<IPAddress> NicIpList
        {
            get
            {
                lock (_syncNicInfoList)
                {
                    if (null == _nicIpList)
                    {
                        _nicIpList = new List<IPAddress>();

                        // Building this list can also build AllUsefulNicInfo and AllNicInfo, all
                        // under the same lock.
                        foreach (NicInfoSummary nic in AllUsefulNicInfo)
                        {
                            _nicIpList.Add(nic.IPAddress);
                        }
                    }
                }

                // The read happens outside the lock, so a setter can null the field between the
                // unlock and this line.
                return (_nicIpList.AsReadOnly());
            }

            set
            {
                lock (_syncNicInfoList)
                {
                    // Clearing this list does not clear the NIC lists it was built from.
                    _nicIpList = null;
                }

                if (value != null)
                {
                    throw new ArgumentException(
                        "May only set NicIpList to null, to force it to refresh on the next get."
                    );
                }
            }
        }

        /// <summary>
        /// Gets or invalidates a separate copy of AllUsefulNicInfo. GetNicNeighbors and the string
        /// and int GetNicInfo overloads search this copy.
        /// </summary>
        public static List<NicInfoSummary> NicInfoList
        {
            get
            {
                lock (_syncNicInfoList)
                {
                    if (null == _nicinfoList)
                    {
                        // This is a copy of AllUsefulNicInfo. Clearing only AllNicInfo leaves this
                        // copy stale, because _usefulNicInfo is not cleared.
                        _nicinfoList = new List<NicInfoSummary>(AllUsefulNicInfo);
                    }

                    return _nicinfoList;
                }
            }

            set
            {
                lock (_syncNicInfoList)
                {
                    // Only the copy is cleared. It is rebuilt from AllUsefulNicInfo, which keeps
                    // its current contents.
                    _nicinfoList = null;
                }

                if (value != null)
                {
                    throw new ArgumentException(
                        "May only set NicInfoList to null, to force it to refresh on the next get."
                    );
                }
            }
        }

        /// <summary>
        /// Finds the useful NIC that carries exactly nicAddress, or returns null when none does.
        /// Down, loopback and receive-only adapters are never returned.
        /// </summary>
        public static NicInfoSummary GetNicInfo(IPAddress nicAddress)
        {
            if (nicAddress == null)
            {
                throw new ArgumentNullException("nicAddress", "Call with the IPAddress of the NIC in question.");
            }

            foreach (NicInfoSummary nic in AllUsefulNicInfo)
            {
                if (0 == NetUtilities.CompareIPAddress(nic.IPAddress, nicAddress))
                {
                    return (nic);
                }
            }
            return (null);
        }

        /// <summary>
        /// Parses the text and passes the result straight to the overload above, which throws when
        /// that result is null.
        /// </summary>
        public static NicInfoSummary GetNicInfo(string nicAddress)
        {
            return (ArpUtilities.GetNicInfo(NetUtilities.ParseIPAddress(nicAddress)));
        }

        /// <summary>
        /// Finds a useful NIC from text that holds an address, name, Id or decimal index. Each NIC
        /// is tested against all four forms before the next NIC, so a later form that matches an
        /// earlier NIC wins over an earlier form that matches a later NIC.
        /// </summary>
        public static NicInfoSummary GetNicInfo(string nicName, bool ipv4)
        {
            if (string.IsNullOrEmpty(nicName))
            {
                throw new ArgumentNullException("nicName", "Call with the IPAddress, Name or Index of the NIC in question.");
            }

            IPAddress ipAddress = NetUtilities.ParseIPAddress(nicName);
            int nicIndex = -1;

            // A failed TryParse sets nicIndex to 0, not -1, so a non-numeric name still matches a
            // NIC whose index is 0.
            int.TryParse(nicName, out nicIndex);

            // This searches NicInfoList, while the IPAddress overload searches AllUsefulNicInfo.
            // Both hold the same NICs as long as neither cache has been cleared on its own.
            foreach (NicInfoSummary nic in NicInfoList)
            {
                if (null != ipAddress)
                {
                    if (0 == NetUtilities.CompareIPAddress(ipAddress, nic.IPAddress))
                    {
                        return (nic);
                    }
                }

                // An address match ignores the ipv4 flag. Matches by name, Id or index must agree
                // with the requested family.
                if (nic.Name.Equals(nicName, StringComparison.OrdinalIgnoreCase) && nic.IsIPv4 == ipv4)
                {
                    return (nic);
                }

                if (nic.ID.Equals(nicName, StringComparison.OrdinalIgnoreCase) && nic.IsIPv4 == ipv4)
                {
                    return (nic);
                }

                if (-1 != nicIndex)
                {
                    if (nic.Index == nicIndex && nic.IsIPv4 == ipv4)
                    {
                        return (nic);
                    }
                }
            }

            Dbg.ErrorTrace("Failed to identify {1} NIC '{0}'", nicName, ipv4 ? "IPv4" : "IPv6");
            return (null);
        }

        /// <summary>
        /// Finds the useful NIC with this index and address family. When one adapter has several
        /// addresses of that family, the first in list order wins.
        /// </summary>
        public static NicInfoSummary GetNicInfo(int nicIndex, bool ipv4)
        {
            foreach (NicInfoSummary nic in NicInfoList)
            {
                if (nic.Index == nicIndex && nic.IsIPv4 == ipv4)
                {
                    return (nic);
                }
            }
            return (null);
        }

        /// <summary>
        /// Works like GetNicInfo but searches AllNicInfo, so down, loopback, receive-only and
        /// unindexed addresses can also be returned.
        /// </summary>
        public static NicInfoSummary GetRawNicInfo(IPAddress nicAddress)
        {
            if (nicAddress == null)
            {
                throw new ArgumentNullException("nicAddress", "Call with the IPAddress of the NIC in question.");
            }

            foreach (NicInfoSummary nic in AllNicInfo)
            {
                if (0 == NetUtilities.CompareIPAddress(nicAddress, nic.IPAddress))
                {
                    return (nic);
                }
            }
            return (null);
        }

        /// <summary>
        /// Parses the text and searches AllNicInfo by address.
        /// </summary>
        public static NicInfoSummary GetRawNicInfo(string nicAddress)
        {
            return (ArpUtilities.GetRawNicInfo(NetUtilities.ParseIPAddress(nicAddress)));
        }

        /// <summary>
        /// Uses the same matching order as GetNicInfo(string, bool), but over the unfiltered
        /// AllNicInfo.
        /// </summary>
        public static NicInfoSummary GetRawNicInfo(string nicName, bool ipv4)
        {
            if (string.IsNullOrEmpty(nicName))
            {
                throw new ArgumentNullException("nicName", "Call with the IPAddress, Name or Index of the NIC in question.");
            }

            IPAddress ipAddress = NetUtilities.ParseIPAddress(nicName);
            int nicIndex = -1;

            int.TryParse(nicName, out nicIndex);

            foreach (NicInfoSummary nic in AllNicInfo)
            {
                if (null != ipAddress)
                {
                    if (0 == NetUtilities.CompareIPAddress(ipAddress, nic.IPAddress))
                    {
                        return (nic);
                    }
                }

                if (nic.Name.Equals(nicName, StringComparison.OrdinalIgnoreCase) && nic.IsIPv4 == ipv4)
                {
                    return (nic);
                }

                if (nic.ID.Equals(nicName, StringComparison.OrdinalIgnoreCase) && nic.IsIPv4 == ipv4)
                {
                    return (nic);
                }

                if (-1 != nicIndex)
                {
                    if (nic.Index == nicIndex && nic.IsIPv4 == ipv4)
                    {
                        return (nic);
                    }
                }
            }

            Dbg.ErrorTrace("Failed to identify {1} NIC '{0}'", nicName, ipv4 ? "IPv4" : "IPv6");
            return (null);
        }

        /// <summary>
        /// Index and family search over AllNicInfo; an index of -1 matches addresses whose index
        /// was never found.
        /// </summary>
        public static NicInfoSummary GetRawNicInfo(int nicIndex, bool ipv4)
        {
            foreach (NicInfoSummary nic in AllNicInfo)
            {
                if (nic.Index == nicIndex && nic.IsIPv4 == ipv4)
                {
                    return (nic);
                }
            }
            return (null);
        }
        
        /// <summary>
        /// Returns a new combined list from two fresh command runs, with the IPv4 table first and
        /// the IPv6 table after it.
        /// </summary>
        public static List<NetshEntry> CurrentNeighbors()
        {
            List<NetshEntry> result = CurrentNeighbors(true);
            result.AddRange(CurrentNeighbors(false));
            return (result);
        }

        /// <summary>
        /// Returns every entry for one neighbor address, whichever NIC reported it.
        /// </summary>
        public static List<NetshEntry> CurrentNeighbors(IPAddress neighbor)
        {
            Dbg.DebugTrace("( {0} )", neighbor);
            return (CurrentNeighbors(neighbor, (IPAddress)null));
        }

        /// <summary>
        /// Returns entries for one neighbor address from the table of its own family, keeping only
        /// those where nicAddress is null or equals the reporting NIC's address.
        /// </summary>
        public static List<NetshEntry> CurrentNeighbors(IPAddress neighbor, IPAddress nicAddress)
        {
            Dbg.DebugTrace("( {0}, {1} )", neighbor, nicAddress);
            List<NetshEntry> result = new List<NetshEntry>();

            foreach (NetshEntry item in ArpUtilities.CurrentNeighbors(NetUtilities.IsIPv4(neighbor)))
            {
                if (0 == NetUtilities.CompareIPAddress(neighbor, item.IPAddress))
                {
                    // item.NIC cannot be null here, because CurrentNeighbors(bool) only adds an
                    // entry after it has found a NIC for it.
                    if (null == nicAddress || 0 == NetUtilities.CompareIPAddress(nicAddress, item.NIC.IPAddress))
                    {
                        result.Add(item);
                    }
                }
            }
            return (result);
        }

        /// <summary>
        /// Runs one table command and parses its text into NetshEntry objects tied to cached NICs.
        /// Any result other than Success gives an empty list.
        /// </summary>
        public static List<NetshEntry> CurrentNeighbors(bool ipv4)
        {
            Dbg.DebugTrace("( {0} )", ipv4 ? "IPv4" : "IPv6");
            List<NetshEntry> result = new List<NetshEntry>();

            string executable;
            string args;
            string stdOut;
            string stdErr;
            int timeoutMs;
            bool isXP = NetUtilities.IsWindowsXP;

            // On XP the IPv4 table comes from "arp -a", whose interface headers carry a hex index;
            // otherwise netsh's numbered "Interface N:" headers are parsed.
            if (ipv4 && isXP)
            {
                executable = "arp.exe";
                args = "-a";

                // Timeout passed to RunCommand: 1.5 seconds for arp and 3 seconds for netsh.
                timeoutMs = 1500;
            }
            else
            {
                executable = "netsh.exe";
                // For example, IPv4 on a system other than XP gives "interface ipv4 show
                // neighbors", and IPv6 gives "interface ipv6 show neighbors".
                args = string.Format("interface {0} show neighbors", ipv4 ? (isXP ? "ip" : "ipv4") : "ipv6");

                timeoutMs = 3000;
            }

            NetUtilities.RunCommandResult rcResult = NetUtilities.RunCommandResult.Failure;
            rcResult = NetUtilities.RunCommand(executable, args, timeoutMs, out stdOut, out stdErr);

            // Null outputs become empty strings so that the Trim and Contains calls below cannot
            // throw.
            if (null == stdOut)
            {
                stdOut = string.Empty;
            }

            if (null == stdErr)
            {
                stdErr = string.Empty;
            }

            stdOut = stdOut.Trim();
            stdErr = stdErr.Trim();

            // A bare "Ok." and the "not found" messages count as an empty table rather than as
            // output to parse.
            if ((0 == String.Compare("Ok.", stdOut, StringComparison.OrdinalIgnoreCase)))
            {
                stdOut = string.Empty;
            }

            if (stdOut.Contains("Element not found."))
            {
                stdOut = string.Empty;
            }

            if (stdErr.Contains("Element not found."))
            {
                stdErr = string.Empty;
            }

            if (stdErr.Equals("The specified entry was not found."))
            {
                stdErr = string.Empty;
            }

            // A netsh usage error can still exit with success, so output that starts with
            // "Invalid" is turned into a failure.
            if (stdOut.StartsWith("Invalid") && NetUtilities.RunCommandResult.Success == rcResult)
            {
                rcResult = NetUtilities.RunCommandResult.Failure;
            }

            Dbg.DebugTrace("{0}: {1} {2}", rcResult, executable, args);

            // Output that contains a dashed line is a table and is not logged in full; shorter
            // messages are logged.
            if (!string.IsNullOrEmpty(stdOut) && !stdOut.Contains("--------"))
            {
                Dbg.DebugTrace("{0}: out={1}", rcResult, stdOut);
            }

            if (!string.IsNullOrEmpty(stdErr))
            {
                Dbg.DebugTrace("{0}: err={1}", rcResult, stdErr);
            }

            // Any other result, including the "Invalid" case turned into Failure above, leaves the
            // list empty.
            if (NetUtilities.RunCommandResult.Success == rcResult)
            {
                // currNicIdx holds the current header's index as decimal text, in the form
                // GetNicInfo(string, bool) expects below.
                string currNicIdx = string.Empty;
                NicInfoSummary currNicInfo = null;

                // The parse is stateful. Each header line sets currNicInfo, and the entry lines
                // under it are tied to that NIC until the next header.
                string[] lines = stdOut.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                for (int a = 0; a < lines.Length; a++)
                {
                    string line = lines[a];

                    Match trymatch = _reIfaceA.Match(line);

                    if (null != trymatch && trymatch.Success)
                    {
                        // Group 5 holds the hex digits after "0x". For example, "0xb" is parsed to
                        // 11 and then stored in decimal as "11".
                        currNicIdx = trymatch.Groups[5].Value;

                        int nicIndex = -1;
                        if (Int32.TryParse(currNicIdx, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out nicIndex))
                        {
                            currNicIdx = nicIndex.ToString();
                        }

                        // arp -a output is only IPv4, so the NIC is matched as IPv4 whatever the
                        // ipv4 flag says.
                        currNicInfo = AllNicInfo.Find(X => X.Index == nicIndex && X.IsIPv4);

                        if (null == currNicInfo)
                        {
                            Dbg.ErrorTrace("NIC not in AllNicInfo for line[{0}]: {1}", a, line);
                        }
                    }

                    trymatch = _reIfaceN.Match(line);

                    if (null != trymatch && trymatch.Success)
                    {
                        currNicIdx = trymatch.Groups[1].Value;

                        int nicIndex = -1;
                        int.TryParse(currNicIdx, out nicIndex);

                        // Here the NIC family follows the ipv4 argument, since the command was run
                        // for that one family.
                        currNicInfo = AllNicInfo.Find(X => X.Index == nicIndex && X.IsIPv4 == ipv4);

                        if (null == currNicInfo)
                        {
                            Dbg.ErrorTrace("NIC not in AllNicInfo for line[{0}]: {1}", a, line);
                        }
                    }

                    // All three patterns are tried on every line. A header line that also matches
                    // _reEntry is only kept if NetshEntry.Parse accepts it.
                    trymatch = _reEntry.Match(line);

                    if (null != trymatch && trymatch.Success)
                    {
                        // Parse can return null for a line that only looked like a row, and such
                        // lines are dropped.
                        NetshEntry entry = NetshEntry.Parse(line);
                        if (null != entry)
                        {
                            // Entries that come before the first recognised header get a null NIC,
                            // are logged, and are not added.
                            entry.NIC = currNicInfo;
                            if (null == currNicInfo)
                            {
                                Dbg.ErrorTrace("Never Found NIC Index or Name for line[{0}] {1}", a, line);
                            }
                            else
                            {
                                bool entryIsIPv6 = NetUtilities.IsIPv6(entry.IPAddress);

                                // When the entry family differs from the header NIC, switches to
                                // the other-family NIC with the same index, so that the ScopeId
                                // and NIC match the entry.
                                if (currNicInfo.IsIPv6 != entryIsIPv6)
                                {
                                    Dbg.ErrorTrace(
                                        "nic.{0} but item.{1}",
                                        currNicInfo.IsIPv6 ? "IPv6" : "IPv4",
                                        entryIsIPv6 ? "IPv6" : "IPv4"
                                    );
                                    Dbg.ErrorTrace("nic       = {0}", currNicInfo.IPAddress);
                                    Dbg.ErrorTrace("item      = {0}", entry.IPAddress);
                                    Dbg.ErrorTrace("line[{0,2}]  = {1}", a, line);

                                    // Looks for the same index in the other family among the
                                    // useful NICs only. If none is found, the original NIC stays
                                    // and the entry is stored with it.
                                    NicInfoSummary nic2 = GetNicInfo(currNicIdx, !entryIsIPv6);

                                    if (null != nic2)
                                    {
                                        Dbg.ErrorTrace("nic.Other = {0}", nic2.IPAddress);

                                        currNicInfo = nic2;
                                    }
                                }

                                // Ensure v6 entries use the proper ScopeId ( of the NIC ) !
                                if (currNicInfo.IsIPv6)
                                {
                                    // IPv6 entries take the NIC's ScopeId, so comparisons with
                                    // scoped NIC addresses match.
                                    entry.IPAddress.ScopeId = currNicInfo.IPAddress.ScopeId;
                                }

                                // The entry is logged but still kept.
                                if (entry.MACAddress.Equals("AA:BB:CC:DD:EE:FF", StringComparison.OrdinalIgnoreCase))
                                {
                                    Dbg.ErrorTrace(
                                        "Known bad MAC AA:BB:CC:DD:EE:FF in entry for {0} via {1}",
                                        entry.IPAddress,
                                        currNicInfo.IPAddress
                                    );
                                }

                                // Only entries that have a NIC reach this point.
                                result.Add(entry);
                            }
                        }
                    }
                }
            }

            return (result);
        }

        /// <summary>
        /// Gets the cached combined neighbor snapshot, refreshing it and the per-NIC map when it is
        /// missing or older than five minutes. Setting null forces the next read to refresh.
        /// </summary>
        public static ReadOnlyCollection<NetshEntry> RecentNeighbors
        {
            get
            {
                lock (_syncRecentNeighbors)
                {
                    // Refreshes when there is no list, when nothing has been read yet, or when the
                    // last read is older than _recentNeighborsMaxAge (5 minutes).
                    if ((null == _recentNeighbors)
                        || (DateTime.MinValue == _recentNeighborsTimestamp)
                        || ((DateTime.Now - _recentNeighborsTimestamp) > _recentNeighborsMaxAge)
                    )
                    {
                        // The timestamp is set before the slow netsh/arp call. A reader holding
                        // the lock sees the new time even while the entries are still being built.
                        _recentNeighborsTimestamp = DateTime.Now;

                        Dbg.DebugTrace("Refreshing NetShEntrylist at {0}", _recentNeighborsTimestamp);
                        // The commands run while the lock is held, so every other user of
                        // _syncRecentNeighbors waits for them. That can be about 6 seconds when
                        // both netsh runs reach their 3-second timeouts.
                        _recentNeighbors = CurrentNeighbors();

                        List<NetshEntry> nicNeighbors = null;
                        // Merges into _nicNeighbors and never clears it, so an entry stays per NIC
                        // even after it drops out of the current table. Only the newest copy of a
                        // matching (IP, MAC, NIC) triple is kept.
                        foreach (NetshEntry neighbor in _recentNeighbors)
                        {
                            nicNeighbors = null;
                            // This needs neighbor.NIC to be non-null. CurrentNeighbors(bool) only
                            // adds entries after it has found a NIC.
                            if (!_nicNeighbors.TryGetValue(neighbor.NIC.IPAddress, out nicNeighbors))
                            {
                                nicNeighbors = new List<NetshEntry>();
                                _nicNeighbors[neighbor.NIC.IPAddress] = nicNeighbors;
                            }

                            bool found = false;
                            for(int idx = 0; idx < nicNeighbors.Count; idx++)
                            {
                                // Entries match only on neighbor IP, MAC and NIC address together,
                                // so the same IP seen with a new MAC is stored as a second entry
                                // beside the old one.
                                if (
                                    (0 == NetUtilities.CompareIPAddress(nicNeighbors[idx].IPAddress, neighbor.IPAddress)) &&
                                    (0 == NetUtilities.CompareMacAddress(nicNeighbors[idx].MACAddress, neighbor.MACAddress)) &&
                                    (0 == NetUtilities.CompareIPAddress(nicNeighbors[idx].NIC.IPAddress, neighbor.NIC.IPAddress))
                                   )
                                {
                                    found = true;
                                    // Replacing the stored item keeps the newest Status for that
                                    // triple.
                                    nicNeighbors[idx] = neighbor;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                nicNeighbors.Add(neighbor);
                            }
                        }

                        Dbg.DebugTrace("Found total of {0} neighbor{1} at {2}",
                            _recentNeighbors.Count, (1 == _recentNeighbors.Count) ? "" : "s",
                            DateTime.Now.ToString("s").Replace("T", " ")
                        );

                        foreach (IPAddress nicAddr in _nicNeighbors.Keys)
                        {
                            nicNeighbors = _nicNeighbors[nicAddr];
                            Dbg.DebugTrace("NIC[{0}] knows {1} neighbor{2}", nicAddr, nicNeighbors.Count, (1 == nicNeighbors.Count) ? "" : "s");
                            for (int iter = 0; iter < nicNeighbors.Count; iter++)
                            {
                                Dbg.DebugTrace("[{0}] = {1,-12} {2} => {3,-30} via {4}",
                                    iter, nicNeighbors[iter].Status, nicNeighbors[iter].MACAddress,
                                    nicNeighbors[iter].IPAddress, nicNeighbors[iter].NIC.IPAddress
                                );
                            }
                        }
                    }
                    // The view wraps the current list. A later refresh assigns a new list, so a
                    // view already handed out keeps showing the older snapshot.
                    return (_recentNeighbors.AsReadOnly());
                }
            }

            // The list is cleared before a non-null value is rejected, so even a wrong call forces
            // a refresh. _nicNeighbors is left as it is.
            set
            {
                lock (_syncRecentNeighbors)
                {
                    _recentNeighbors = null;
                    if (value != null)
                    {
                        throw new ArgumentException("May only set RecentNeighbors to null.");
                    }
                }
            }
        }

        /// <summary>
        /// Drops the snapshot when it is older than refreshIfOlderThan, then searches. For example,
        /// a 30-second limit with a snapshot taken 45 seconds ago forces new command runs.
        /// </summary>
        public static ReadOnlyCollection<NetshEntry> FindRecentNeighbor(IPAddress ipAddress, TimeSpan refreshIfOlderThan)
        {
            lock (_syncRecentNeighbors)
            {
                // With TimeSpan.MinValue any elapsed time counts as older, so the next read of
                // RecentNeighbors always refreshes.
                if ((DateTime.Now - _recentNeighborsTimestamp) > refreshIfOlderThan)
                {
                    _recentNeighbors = null;
                }
            }
            // The lock is released before the search, which takes it again through
            // RecentNeighbors.
            return (FindRecentNeighbor(ipAddress));
        }

        /// <summary>
        /// Returns the matching snapshot entries as a read-only list. One IP can yield several
        /// entries, one per NIC or per MAC.
        /// </summary>
        public static ReadOnlyCollection<NetshEntry> FindRecentNeighbor(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                throw new ArgumentNullException("ipAddress");
            }

            List<NetshEntry> result = new List<NetshEntry>();

            foreach (NetshEntry item in RecentNeighbors)
            {
                // Keeps only the statuses not listed here (Unreachable, Reachable and Incomplete
                // are dropped); for example a Permanent or Stale entry is kept.
                if (
                        ((NetshEntry.EntryStatus.Unreachable != item.Status)
                            && (NetshEntry.EntryStatus.Reachable != item.Status)
                            && (NetshEntry.EntryStatus.Incomplete != item.Status)
                        )
                        && (0 == NetUtilities.CompareIPAddress(ipAddress, item.IPAddress))
                   )
                {
                    result.Add(item);
                }
            }
            Dbg.DebugTrace("( {0} ) Found total of {1} entr{2}", ipAddress, result.Count, (1 == result.Count) ? "y" : "ies");
            for (int iter = 0; iter < result.Count; iter++)
            {
                Dbg.DebugTrace("[{0}] = {1,-12} {2} => {3,-30} via {4}",
                    iter, result[iter].Status, result[iter].MACAddress,
                    result[iter].IPAddress, result[iter].NIC.IPAddress);
            }
            return (result.AsReadOnly());
        }

        /// <summary>
        /// Searches the accumulated per-NIC map with the same status filter as FindRecentNeighbor.
        /// The map can still hold entries that have dropped out of the latest tables.
        /// </summary>
        public static ReadOnlyCollection<NetshEntry> FindNeighbor(IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                throw new ArgumentNullException("ipAddress");
            }

            List<NetshEntry> result = new List<NetshEntry>();

            lock (_syncRecentNeighbors)
            {
                // Reads the accumulated per-NIC map without refreshing it. Until RecentNeighbors
                // has been read at least once, this finds nothing.
                foreach (IPAddress nicAddr in _nicNeighbors.Keys)
                {
                    foreach (NetshEntry item in _nicNeighbors[nicAddr])
                    {
                        if (
                                ((NetshEntry.EntryStatus.Unreachable != item.Status)
                                    && (NetshEntry.EntryStatus.Reachable != item.Status)
                                    && (NetshEntry.EntryStatus.Incomplete != item.Status)
                                )
                                && (0 == NetUtilities.CompareIPAddress(ipAddress, item.IPAddress))
                           )
                        {
                            result.Add(item);
                        }
                    }
                }
            }

            Dbg.DebugTrace("( {0} ) Found total of {1} entr{2}", ipAddress, result.Count, (1 == result.Count) ? "y" : "ies");
            for (int iter = 0; iter < result.Count; iter++)
            {
                Dbg.DebugTrace("[{0}] = {1,-12} {2} => {3,-30} via {4}",
                    iter, result[iter].Status, result[iter].MACAddress,
                    result[iter].IPAddress, result[iter].NIC.IPAddress);
            }
            return (result.AsReadOnly());
        }

        /// <summary>
        ///  Replace Camera's MAC: MAC as obtained from browser
        /// </summary>
        /// <param name="ipAddress">Camera's IP address as string</param>
        /// <param name="macAddress">Camera's MAC address as string</param>
        /// <param name="nicAddress">IP address of NIC serving the Camera</param>
        /// <returns>true on success</returns>
        public static bool SetArp(string ipAddress, string macAddress, string nicAddress)
        {
            // This only swaps a null for an empty string; the overload below rejects both.
            if(String.IsNullOrEmpty(macAddress))
            {
                // empty output argument signalling problems.
                macAddress = String.Empty;
            }

            // GetNicInfo only finds useful NICs. When it finds none, the core overload picks a NIC
            // from the target address.
            NicInfoSummary nicInfo = ArpUtilities.GetNicInfo(NetUtilities.ParseIPAddress(nicAddress));
            return SetArp(NetUtilities.ParseIPAddress(ipAddress), macAddress, nicInfo);
        }

        /// <summary>
        ///  Replace Camera's MAC
        /// </summary>
        /// <param name="ipAddress">Camera's IP address</param>
        /// <param name="macAddress">Camara's MAC address</param>
        /// <param name="nicAddress">NIC IP address through which the camera is connected</param>
        /// <returns></returns>
        public static bool SetArp(IPAddress ipAddress, string macAddress, IPAddress nicAddress)
        {
            if (String.IsNullOrEmpty(macAddress))
            {
                // empty output argument signalling problems.
                macAddress = String.Empty;
            }

            NicInfoSummary nicInfo = ArpUtilities.GetNicInfo(nicAddress);
            return SetArp(ipAddress, macAddress, nicInfo);
        }
        
        /// <summary>
        /// Adds a static neighbor entry that maps ipAddress to macAddress and reports whether it
        /// took. The IP helper call is used when a NIC is known. When there is no NIC, or that call
        /// fails, arp -s runs for IPv4 or netsh add neighbors for IPv6. A null address or an empty
        /// MAC returns false without touching the table.
        /// </summary>
        public static bool SetArp(IPAddress ipAddress, string macAddress, NicInfoSummary nicInfo)
        {
            if (null == ipAddress)
            {
                Dbg.ErrorTrace("NullArgumentException: ipAddress");
                return (false);
            }

            if (String.IsNullOrEmpty(macAddress))
            {
                Dbg.ErrorTrace("NullArgumentException: macAddress");
                return (false);
            }
            macAddress = NetUtilities.MacAddressInArpFormat(macAddress);

            // Determine nicInfo based on the address if one was not given.
            if (null == nicInfo && !NetUtilities.IsIPv4LinkLocal(ipAddress))
            {
                nicInfo = ArpUtilities.GetAppropriateNicInfo(ipAddress);
            }

            if (null == nicInfo)
            {
                Dbg.WarningTrace("NullArgumentException: nicInfo");
            }

            // For a link-local target, SetupLinkLocal is called with the NIC's address before the
            // entry is written.
            if (NetUtilities.IsIPv4LinkLocal(ipAddress))
            {
                if (null != nicInfo)
                {
                    NetUtilities.SetupLinkLocal(nicInfo.IPAddress.ToString());
                    
                }
                else
                {
                    Dbg.ErrorTrace("ArgumentException: ipAddress is Link Local: {0} ; but null nicInfo", ipAddress);
                }
            }

            try
            {
                if (null != nicInfo)
                {
                    // The IP helper call is tried first. The arp/netsh commands below run only
                    // when it fails or there is no NIC.
                    if (NetUtilities.IPHLPAPI.AddIpEntry(
                            ipAddress,
                            NetUtilities.PhysicalAddressFromMACAddress(macAddress),
                            (uint)nicInfo.Index
                        )
                       )
                    {
                        return (true);
                    }

                    Dbg.WarningTrace("IPHLPAPI.AddIpEntry( {0}, {1}, {2} ) failed!", ipAddress, macAddress, nicInfo.Index);
                }

                // dynamic is always true here, so the netsh branch always writes
                // store="persistent".
                bool dynamic = true;
                bool isIPv6 = NetUtilities.IsIPv6(ipAddress);
                bool isXP = NetUtilities.IsWindowsXP;
                string args;
                string executable;
                int timeoutMs;

                // arp and netsh expect the MAC as dash-separated upper case, for example
                // "00-11-22-33-44-55".
                macAddress = macAddress.ToUpperInvariant().Replace(":", "-");

                Dbg.DebugTrace("( {0}, {1}, {2} )", ipAddress, macAddress, (null == nicInfo) ? "all" : nicInfo.Index.ToString());

                // The IPv4 "arp -s" command does not name an interface; the system picks the NIC.
                if (!isIPv6)
                {
                    executable = "arp.exe";
                    args = string.Format("-s {0} {1}", ipAddress, macAddress);
                    timeoutMs = 1500;
                }
                else
                {
                    string cmd_each = string.Empty;
                    if (null != nicInfo)
                    {
                        cmd_each = string.Format(" interface=\"{0}\"", nicInfo.Index);
                    }
                    else
                    {
                        Dbg.ErrorTrace("No NicInfo! NETSH will fail!");
                    }

                    executable = "netsh.exe";
                    // Example: interface ipv6 add neighbors interface="12" address="fe80::1%12"
                    // neighbor="00-11-22-33-44-55" store="persistent". Without a NIC, the
                    // interface part is left out.
                    args = string.Format("interface {0} add neighbors{1} address=\"{2}\" neighbor=\"{3}\" store=\"{4}\"",
                        isIPv6 ? "ipv6" : (isXP ? "ip" : "ipv4"), cmd_each,
                        ipAddress, macAddress,
                        dynamic ? "persistent" : "active"
                    );

                    timeoutMs = 1500;
                }
                string stdOut;
                string stdErr;

                NetUtilities.RunCommandResult result = NetUtilities.RunCommand(executable, args, timeoutMs, out stdOut, out stdErr);

                stdOut = stdOut.Trim();
                stdErr = stdErr.Trim();

                // Same output cleanup as in CurrentNeighbors(bool), so "Ok." and the not-found
                // messages are not logged as output.
                if ((0 == String.Compare("Ok.", stdOut, StringComparison.OrdinalIgnoreCase)))
                {
                    stdOut = string.Empty;
                }

                if (stdOut.Contains("Element not found."))
                {
                    stdOut = string.Empty;
                }
                if (stdErr.Contains("Element not found."))
                {
                    stdErr = string.Empty;
                }
                if (stdErr.Equals("The specified entry was not found."))
                {
                    stdErr = string.Empty;
                }

                if (stdOut.StartsWith("Invalid") && NetUtilities.RunCommandResult.Success == result)
                {
                    result = NetUtilities.RunCommandResult.Failure;
                }

                Dbg.DebugTrace("{0}: {1} {2}", result, executable, args);

                if (!string.IsNullOrEmpty(stdOut))
                {
                    Dbg.DebugTrace("{0}: out={1}", result, stdOut);
                }

                if (!string.IsNullOrEmpty(stdErr))
                {
                    Dbg.DebugTrace("{0}: err={1}", result, stdErr);
                }
                // Success depends only on the command result after the "Invalid" check above.
                return (NetUtilities.RunCommandResult.Success == result);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "( {0}, {1}, {2} )", ipAddress, macAddress, nicInfo);

                if (Dbg.ContainsThreadAbortException(e)) throw;
            }

            // Reached only when an exception was caught above.
            return (false);
        }

        /// <summary>
        /// Parses both addresses and clears the entry through the IPAddress overload.
        /// </summary>
        public static bool ClearArp(string ipAddress, string nicAddress)
        {
            return ClearArp(
                    NetUtilities.ParseIPAddress(ipAddress),
                    NetUtilities.ParseIPAddress(nicAddress));
        }

        /// <summary>
        /// Removes the entry for ipAddress, on the given NIC when nicAddress names a useful one,
        /// otherwise on any interface. IPv6 goes through netsh only; IPv4 goes through arp, then
        /// also netsh when IPv6 is installed. Throws for a null ipAddress.
        /// </summary>
        public static bool ClearArp(IPAddress ipAddress, IPAddress nicAddress)
        {
            if (null == ipAddress)
            {
                throw new ArgumentNullException("ipAddress");
            }

            // An unknown or missing NIC leaves nicInfo null, and the helpers below then act on all
            // interfaces.
            NicInfoSummary nicInfo = null;
            if (null != nicAddress)
            {
                nicInfo = ArpUtilities.GetNicInfo(nicAddress);
            }

            if (null == nicInfo)
            {
                // The NIC may be null here.
                Dbg.WarningTrace("nicAddress ( {0} ) does not refer to an active NIC.", nicAddress);
            }

            bool isIPv6 = NetUtilities.IsIPv6(ipAddress);

            bool isXP = NetUtilities.IsWindowsXP;

            // Always deletes from the persistent store.
            bool nicPersistent = true;

            if (isIPv6)
            {
                // useArp is false, so the IPv6 delete goes through netsh.
                if (ClearArp(ipAddress, nicInfo, nicPersistent, false))
                {
                    Dbg.DebugTrace("Success using NETSH for {0}", ipAddress);
                    return true;
                }

                return false;
            }

            // An IPv4 entry is cleared through arp first, then also through netsh when IPv6 is
            // installed. The netsh result is ignored.
            if (!isIPv6) // isIPv4
            {
                if (ClearArp(ipAddress, nicInfo, nicPersistent, true))
                {
                    if (NetUtilities.IsIpv6Installed)
                    {
                        ClearArp(ipAddress, nicInfo, nicPersistent, false);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes one entry and reports whether it succeeded. When a NIC is known, the IP helper
        /// delete is tried first. Otherwise, or when it fails, a command is chosen from useArp and
        /// the address family and run once or several times.
        /// </summary>
        public static bool ClearArp(IPAddress ipAddress, NicInfoSummary nicInfo, bool persistent, bool useArp)
        {
            if (null == ipAddress)
            {
                throw new ArgumentNullException("ipAddress");
            }

            if (null != nicInfo)
            {
                if (NetUtilities.IPHLPAPI.DeleteIpEntry(ipAddress, (uint)nicInfo.Index))
                {
                    return true;
                }
                Dbg.WarningTrace("IPHLPAPI.DeleteIpEntry( {0}, {1} ) failed!", ipAddress, nicInfo.Index);
            }

            bool isIPv6 = NetUtilities.IsIPv6(ipAddress);
            bool isXP = NetUtilities.IsWindowsXP;

            if (isIPv6 && useArp)
            {
                Dbg.WarningTrace("useARP requested for IPv6 address.  Switching to useNETSH!");
                useArp = false;
            }

            // On XP an IPv4 delete always goes through arp.
            if (!isIPv6 && isXP && !useArp)
            {
                Dbg.WarningTrace("useNETSH requested for IPv4 address in XP.  Switching to useARP!");
                useArp = true;
            }

            Dbg.DebugTrace("( {0}, {1}, {2} )", ipAddress, (null == nicInfo) ? "all" : nicInfo.Index.ToString(), persistent);

            string executable;
            string args;
            string stdOut;
            string stdErr;
            int timeoutMs;
            int iteration;
            bool elementNotFound = false;
            NetUtilities.RunCommandResult result;

            // An "arp -d" without an interface address deletes the entry on every interface.
            if (useArp)
            {
                string arpNicArg = string.Empty;

                if (nicInfo != null)
                {
                    arpNicArg = string.Format(" {0}", nicInfo.IPAddress);
                }

                executable = "arp.exe";
                args = string.Format("-d {0}{1}", ipAddress, arpNicArg);
                timeoutMs = 1500;
            }
            else
            { // netsh

                string infaceArg = string.Empty;

                if (nicInfo != null)
                {
                    // netsh names the interface with "interface=" for IPv6 but "name=" for IPv4.
                    // Both are given the numeric index.
                    infaceArg = string.Format(" {0}=\"{1}\"", isIPv6 ? "interface" : "name", nicInfo.Index);
                }

                executable = "netsh.exe";
                args = string.Format("interface {0} delete neighbors{1} address=\"{2}\" store=\"{3}\"",
                    isIPv6 ? "ipv6" : (isXP ? "ip" : "ipv4"), infaceArg,
                    ipAddress,
                    persistent ? "persistent" : "active"
                );
                timeoutMs = 1500;
            }

            iteration = 0;
            // With arp and no NIC, deletion repeats up to 10 times while it succeeds, so that
            // copies on several interfaces are removed. In every other case it runs once.
            do
            {
                result = NetUtilities.RunCommand(executable, args, timeoutMs, out stdOut, out stdErr);

                // Truncate any white space.
                stdOut = stdOut.Trim();
                stdErr = stdErr.Trim();
                // Read before the cleanup below, which empties stdOut when it contains "Element
                // not found.".
                elementNotFound = stdOut.Contains("Element not found");

                if ((0 == String.Compare("Ok.", stdOut, StringComparison.OrdinalIgnoreCase)))
                {
                    stdOut = string.Empty;
                }

                if (stdOut.Contains("Element not found."))
                {
                    stdOut = string.Empty;
                }

                if (stdErr.Contains("Element not found."))
                {
                    stdErr = string.Empty;
                }
                // Unlike the other callers, "entry was not found" here turns a success into a
                // failure.
                if (stdErr.Equals("The specified entry was not found.") && NetUtilities.RunCommandResult.Success == result)
                {
                    result = NetUtilities.RunCommandResult.Failure;
                }

                if (stdOut.StartsWith("Invalid") && NetUtilities.RunCommandResult.Success == result)
                {
                    result = NetUtilities.RunCommandResult.Failure;
                }


                Dbg.DebugTrace("{0}[{3}]: {1} {2}", result, executable, args, iteration);

                if (!string.IsNullOrEmpty(stdOut))
                {
                    Dbg.DebugTrace("{0}: out={1}", result, stdOut);
                }

                if (!string.IsNullOrEmpty(stdErr))
                {
                    Dbg.DebugTrace("{0}: err={1}", result, stdErr);
                }


                iteration++;
            }
            while (useArp && (null == nicInfo) && (NetUtilities.RunCommandResult.Success == result) && iteration < 10);

            // If the output says "Element not found", the entry is already gone.
            if (useArp && (NetUtilities.RunCommandResult.Failure == result) && elementNotFound)
            {
                // cleared or does not exist, it's not there, call it good.
                result = NetUtilities.RunCommandResult.Success;
            }

            // iteration counts every run, including the last one that failed, and is logged as
            // deleteCount.
            Dbg.DebugTrace(
                "{0}: ( {1}, {2}, {3} ) deleteCount = {4}.",
                result,
                ipAddress,
                (null == nicInfo) ? "all" : nicInfo.Index.ToString(),
                persistent,
                iteration
            );

            return (NetUtilities.RunCommandResult.Success == result);
        }

        /// <summary>
        /// Replaces the entry for ipAddress. It adds a link-local route when needed, clears the old
        /// entry, sets the new MAC, and then closes pooled HTTP connections to that host.
        /// </summary>
        public static void ClearAndSetArp(string ipAddress, string macAddress, string nicAddress)
        {
            // A link-local target needs a route through the NIC before its entry can be set.
            if (NetUtilities.IsIPv4LinkLocal(ipAddress))
            {
                bool thisPresent = false;
                // A failed route check is handled the same way as a missing route.
                if (!NetUtilities.IsThisLinkLocalRoutePresent(ipAddress, nicAddress, out thisPresent) || !thisPresent)
                {
                    NetUtilities.SetupThisLinkLocal(ipAddress, nicAddress);
                }
            }

            // The old entry is cleared before the new MAC is set; the order matters so that no
            // stale entry survives. Both results are ignored.
            ArpUtilities.ClearArp(ipAddress, nicAddress);
            ArpUtilities.SetArp(ipAddress, NetUtilities.MacAddressInArpFormat(macAddress), nicAddress);
            // Mono: a kept-alive connection to the old MAC is reused and fails (.NET retries it); drop them.
            ServicePointManager.FindServicePoint(new UriBuilder(Uri.UriSchemeHttp, ipAddress).Uri).CloseConnectionGroup(null);
        }

        /// <summary>
        /// Same steps for typed values, except that the route check covers the NIC rather than the
        /// one target, and pooled HTTP connections are left open. nicAddress must not be null when
        /// the target is link-local, because ToString is called on it.
        /// </summary>
        public static void ClearAndSetArp(IPAddress ipAddress, PhysicalAddress macAddress, IPAddress nicAddress)
        {
            if (NetUtilities.IsIPv4LinkLocal(ipAddress))
            {
                bool thisPresent = false;
                if (!NetUtilities.IsLinkLocalRoutePresent(nicAddress.ToString(), out thisPresent) || !thisPresent)
                {
                    NetUtilities.SetupLinkLocal(nicAddress.ToString());
                }
            }

            ArpUtilities.ClearArp(ipAddress, nicAddress);
            ArpUtilities.SetArp(ipAddress, NetUtilities.MacAddressInArpFormat(macAddress), nicAddress);
        }

        /// <summary>
        /// Looks up a MAC with no NIC restriction.
        /// </summary>
        public static string MACAddressFromIPAddress(string ipAddress)
        {
            return (MACAddressFromIPAddress(ipAddress, string.Empty));
        }

        /// <summary>
        /// Text that does not parse becomes null, and a null target gives an empty string from the
        /// final overload.
        /// </summary>
        public static string MACAddressFromIPAddress(string ipAddress, string nicAddress)
        {
            IPAddress iPAddress = null;
            if (!string.IsNullOrEmpty(ipAddress))
            {
                IPAddress.TryParse(ipAddress, out iPAddress);
            }

            IPAddress nAddress = null;
            if (!string.IsNullOrEmpty(nicAddress))
            {
                IPAddress.TryParse(nicAddress, out nAddress);
            }

            return (MACAddressFromIPAddress(iPAddress, nAddress));
        }

        public static string MACAddressFromIPAddress(IPAddress ipAddress)
        {
            if (null == ipAddress)
                return string.Empty;

            return (MACAddressFromIPAddress(ipAddress, (IPAddress)null));
        }

        /// <summary>
        /// Returns the target's MAC as text, several distinct MACs joined by spaces, or an empty
        /// string. Sources are tried in order: a fresh table read, TryGetMacForIpAddress, the
        /// accumulated per-NIC map, and finally a forced refresh of the snapshot.
        /// </summary>
        public static string MACAddressFromIPAddress(IPAddress ipAddress, IPAddress nicAddress)
        {
            if (null == ipAddress)
            {
                Dbg.ErrorTrace("( null, ... )");
                return string.Empty;
            }

            if (!NetUtilities.IsUnicast(ipAddress))
            {
                Dbg.ErrorTrace("( {0}, ... )", ipAddress);
                return string.Empty;
            }

            string macAddress;

            List<string> uniqueMacAddresses;

            List<NetshEntry> matchingEntries;

            ReadOnlyCollection<NetshEntry> netShEntries;

            // With no NIC, every IPv4 (or IPv6) host address is tried in turn. If nothing gives a
            // MAC, the search falls through to the tables with nicAddress left null.
            if (null == nicAddress)
            {
                Dbg.WarningTrace("( ..., null )");
                if (NetUtilities.IsIPv4(ipAddress))
                {
                    // Recurses with Any, which tries each IPv4 address of this host as the NIC
                    // filter.
                    macAddress = MACAddressFromIPAddress(ipAddress, IPAddress.Any);
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        return(macAddress);
                    }
                }

                if (NetUtilities.IsIPv6(ipAddress))
                {
                    macAddress = MACAddressFromIPAddress(ipAddress, IPAddress.IPv6Any);
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        return(macAddress);
                    }
                }
            }

            if (0 == NetUtilities.CompareIPAddress(nicAddress, IPAddress.IPv6Any))
            {
                Dbg.WarningTrace("( {0}, {1} ) try all IPv6 NICs", ipAddress, nicAddress);
                // The local addresses come from the DNS entry for this host's own name, and each
                // one is tried as the NIC filter.
                foreach (IPAddress nic in Dns.GetHostEntry(Dns.GetHostName()).AddressList
                                            .AsEnumerable<IPAddress>()
                                            .Where(al => al.AddressFamily == AddressFamily.InterNetworkV6))
                {
                    macAddress = MACAddressFromIPAddress(ipAddress, nic);
                    // The first result that is not a known-bad MAC wins, and an empty result
                    // counts as bad.
                    if (!NetUtilities.IsKnownBadMACAddress(macAddress))
                    {
                        return macAddress;
                    }
                }
                // The IPv6 sweep gives up here. The IPv4 sweep instead falls through to the table
                // lookups below with nicAddress set to Any.
                return string.Empty;
            }

            if (0 == NetUtilities.CompareIPAddress(nicAddress, IPAddress.Any))
            {
                Dbg.WarningTrace("( {0}, {1} ) try all IPv4 NICs", ipAddress, nicAddress);
                foreach (IPAddress nic in Dns.GetHostEntry(Dns.GetHostName()).AddressList
                                            .AsEnumerable<IPAddress>()
                                            .Where(al => al.AddressFamily == AddressFamily.InterNetwork))
                {
                    macAddress = MACAddressFromIPAddress(ipAddress, nic);
                    if (!NetUtilities.IsKnownBadMACAddress(macAddress))
                    {
                        return macAddress;
                    }
                }
            }

            uniqueMacAddresses = new List<string>();

            // First check to see if it was literally just pinged
            matchingEntries = CurrentNeighbors(ipAddress, nicAddress);

            if (null != matchingEntries && 0 < matchingEntries.Count)
            {
                foreach (NetshEntry entry in matchingEntries)
                {
                    // Known-bad MACs and duplicates, compared ignoring case, are skipped, so the
                    // same MAC seen through two NICs is returned once.
                    if (!NetUtilities.IsKnownBadMACAddress(entry.MACAddress)
                    && !
                    uniqueMacAddresses.Any<string>(
                        (string X) =>
                        {
                            return (X.Equals(entry.MACAddress, StringComparison.OrdinalIgnoreCase));
                        }
                    )
                    )
                    {
                        uniqueMacAddresses.Add(entry.MACAddress);
                    }
                }

                // Several distinct MACs are returned joined by spaces, for example
                // "00:11:22:33:44:55 66:77:88:99:AA:BB".
                if (!string.IsNullOrEmpty(macAddress = string.Join(" ", uniqueMacAddresses)))
                {
                    Dbg.DebugTrace("returning CurrentNeighbors( {0}, {1} ) == {2}", ipAddress, nicAddress, macAddress);
                    return macAddress;
                }
            }

            // Reached when the fresh table read gave no usable MAC.
            if (NetUtilities.TryGetMacForIpAddress(ipAddress, nicAddress, out macAddress) && !string.IsNullOrEmpty(macAddress))
            {
                Dbg.DebugTrace("returning TryGetMacForIpAddress( {0}, {1} ) == {2}", ipAddress, nicAddress, macAddress);
                return macAddress;
            }

            // The accumulated per-NIC map is tried first. An empty result forces a full table
            // refresh.
            if (null == (netShEntries = FindNeighbor(ipAddress)) || 0 == netShEntries.Count)
            {
                Dbg.WarningTrace("No NetshEntry records for device that just talked? {0}  Force refresh!", ipAddress);
                netShEntries = FindRecentNeighbor(ipAddress, TimeSpan.MinValue);
            }

            if (null != netShEntries && 0 < netShEntries.Count)
            {
                foreach (NetshEntry entry in netShEntries)
                {
                    // Unlike the first pass, known-bad MACs are not removed here; only duplicates
                    // are.
                    if (null == nicAddress || 0 == NetUtilities.CompareIPAddress(nicAddress, entry.NIC.IPAddress))
                    {
                        if (!
                            uniqueMacAddresses.Any<string>(
                                (string X) =>
                                {
                                    return (X.Equals(entry.MACAddress, StringComparison.OrdinalIgnoreCase));
                                }
                            )
                        )
                        {
                            uniqueMacAddresses.Add(entry.MACAddress);
                        }
                    }
                }
            }

            // An empty list gives an empty string, which callers read as no MAC found.
            macAddress = string.Join(" ", uniqueMacAddresses);

            Dbg.DebugTrace("returning FindNeighbor( {0}, {1} ) == [ {2} ]", ipAddress, nicAddress, macAddress);
            return (macAddress);
        }

        /// <summary>
        /// Receives one result per probed address; sender is always null.
        /// </summary>
        public delegate void ArpEventHandler(object sender, ArpEventArgs args);

        /// <summary>
        /// Probes one IPv4 address from whichever NIC is picked for it.
        /// </summary>
        public static Thread ArpThread(IPAddress ipTarget, ArpEventHandler handler)
        {
            return (ArpThread(IPAddress.Any, ipTarget, handler));
        }

        /// <summary>
        /// Starts a background thread that sends one ARP request to ipTarget from localNic and
        /// calls handler with the outcome. ipTarget must be IPv4, and a non-IPv4 localNic is logged
        /// and replaced by Any. The started thread is returned so callers can join it.
        /// </summary>
        public static Thread ArpThread(IPAddress localNic, IPAddress ipTarget, ArpEventHandler handler)
        {
            if (null == ipTarget)
            {
                throw new ArgumentNullException("ipTarget");
            }

            if (AddressFamily.InterNetwork != ipTarget.AddressFamily)
            {
                throw new ArgumentException("ipTarget must be IPv4", "ipTarget");
            }

            if (null == handler)
            {
                throw new ArgumentNullException("handler");
            }

            if (null == localNic)
            {
                localNic = IPAddress.Any;
            }

            if (AddressFamily.InterNetwork != localNic.AddressFamily)
            {
                Dbg.ErrorTrace("( {0}, {1}, ... ) Can only do IPv4 local NIC.", localNic, ipTarget);
                localNic = IPAddress.Any;
            }

            // With no NIC given, the subnet-matching NIC is used. If there is none, Any is left
            // for the send.
            if (0 == NetUtilities.CompareIPAddress(localNic, IPAddress.Any))
            {
                NicInfoSummary nic = GetAppropriateNicInfo(ipTarget);
                if (null != nic && nic.IsIPv4)
                {
                    localNic = nic.IPAddress;
                }
            }

            // The handler runs on this probe thread, not on the caller's thread. During a range
            // scan many probe threads call it at the same time.
            Thread thread = new Thread(delegate(object o)
            {
                using (new ThreadLifetime())
                {
                    object[] args = o as object[];

                    IPAddress actualLocalNicIP = args[0] as IPAddress;
                    IPAddress remoteIP = args[1] as IPAddress;

                    ArpEventHandler argHandler = args[2] as ArpEventHandler;
                    Dbg.ThreadName = string.Format("arp: {0} via {1}", remoteIP, actualLocalNicIP);

                    string macAddress;

                    // The handler is always called once, with an empty Result when the probe
                    // fails.
                    if (NetUtilities.IPHLPAPI.TrySendARP(remoteIP, actualLocalNicIP, out macAddress))
                    {
                        argHandler(null, new ArpEventArgs(actualLocalNicIP, remoteIP, macAddress));
                    }
                    else
                    {
                        argHandler(null, new ArpEventArgs(actualLocalNicIP, remoteIP, string.Empty));
                    }
                }
            });
            // A background thread does not keep the process alive, so an unfinished probe ends
            // when the process exits.
            thread.IsBackground = true;
            // The arguments are boxed into an object array because ParameterizedThreadStart takes
            // a single object.
            thread.Start(new object[] { localNic, (object)ipTarget, (object)handler });

            return (thread);
        }

        public static Thread ArpRangeThread(IPAddress firstTarget, IPAddress lastTarget, ArpEventHandler handler)
        {
            return (ArpRangeThread(IPAddress.Any, firstTarget, lastTarget, handler));
        }

        /// <summary>
        /// Probes every IPv4 address from firstTarget to lastTarget, both included, on a background
        /// thread that starts one ArpThread per address, and returns that range thread. Results
        /// reach handler as each probe finishes.
        /// </summary>
        public static Thread ArpRangeThread(IPAddress localNic, IPAddress firstTarget, IPAddress lastTarget, ArpEventHandler handler)
        {
            if (null == localNic)
            {
                localNic = IPAddress.Any;
            }

            Dbg.DebugTrace("( {0}, {1}, {2}, ... )", localNic, firstTarget, lastTarget);

            if (null != localNic && AddressFamily.InterNetwork != localNic.AddressFamily)
            {
                throw new ArgumentException("localNic must be IPv4", "localNic");
            }

            if (null == firstTarget)
            {
                throw new ArgumentNullException("firstTarget");
            }

            if (AddressFamily.InterNetwork != firstTarget.AddressFamily)
            {
                throw new ArgumentException("firstTarget must be IPv4", "firstTarget");
            }

            if (null == lastTarget)
            {
                throw new ArgumentNullException("lastTarget");
            }

            if (AddressFamily.InterNetwork != lastTarget.AddressFamily)
            {
                throw new ArgumentException("lastTarget must be IPv4", "lastTarget");
            }

            // A reversed range is rejected, and equal ends probe a single address.
            if (0 < NetUtilities.CompareIPAddress(firstTarget, lastTarget))
            {
                throw new ArgumentException("firstTarget must be <= lastTarget", "firstTarget");
            }

            if (null == handler)
            {
                throw new ArgumentNullException("handler");
            }

            Thread thread = new Thread(delegate(object obj)
            {
                using (new ThreadLifetime())
                {
                    object[] args = obj as object[];

                    IPAddress arglocalNic = args[0] as IPAddress;
                    IPAddress argfirstTarget = args[1] as IPAddress;
                    IPAddress arglastTarget = args[2] as IPAddress;

                    ArpEventHandler argHandler = args[3] as ArpEventHandler;
                    Dbg.ThreadName = string.Format("arp: {0} .. {1}", argfirstTarget, arglastTarget);
                    Dbg.DebugTrace("{0}", Thread.CurrentThread.Name);
                    List<Thread> arpingPool = new List<Thread>();

                    // The byte array is incremented in place and turned back into an address after
                    // each step.
                    byte[] targetArray = argfirstTarget.GetAddressBytes();

                    while (NetUtilities.CompareIPAddress(argfirstTarget, IPAddress.Broadcast) != 0 && 0 >= NetUtilities.CompareIPAddress(argfirstTarget, arglastTarget))
                    {
                        byte tgtOctet = targetArray[3];

                        if (0 != tgtOctet && 255 != tgtOctet)
                        {
                            // Starts one thread per address with no upper limit, so a /16 range
                            // can start tens of thousands of threads.
                            arpingPool.Add(ArpThread(arglocalNic, argfirstTarget, argHandler));
                        }

                        // Increment starting with the last byte:  Start w/ sum = ocPlusCarry
                        int ocPlusCarry = 1;
                        int sum;
                        int i = targetArray.Length;
                        while (0 <= --i)
                        {
                            // Combine the new value w/ the carry being carried
                            sum = targetArray[i] + ocPlusCarry;
                            // Get only the lower 8 bits of the result.
                            targetArray[i] = (byte)(sum & 0xFF);
                            // Our next combination
                            ocPlusCarry = (sum >> 8);
                        }
                        argfirstTarget = new IPAddress(targetArray);
                    }

                    while (0 < arpingPool.Count)
                    {
                        // Polls every 100 ms and removes finished probe threads from the back, so
                        // the indexes not yet visited stay valid. The range thread ends only when
                        // every probe it started has stopped.
                        Thread.Sleep(100);

                        Dbg.DebugTrace("Joining {0} thread{1}", arpingPool.Count, (1 == arpingPool.Count) ? "" : "s");

                        int idx = arpingPool.Count;
                        while (0 <= --idx)
                        {
                            // ThreadState is a flags value, so Stopped is tested with a mask
                            // rather than with equality.
                            if (ThreadState.Stopped == (arpingPool[idx].ThreadState & ThreadState.Stopped))
                            {
                                arpingPool.RemoveAt(idx);
                            }
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start(new object[] { localNic, (object)firstTarget, (object)lastTarget, (object)handler });

            return (thread);
        }
        
        /// <summary>
        /// Result of one probe: the local NIC used, the target, and the MAC text, which is empty on
        /// failure.
        /// </summary>
        public class ArpEventArgs : EventArgs
        {
            public ArpEventArgs(IPAddress nic, IPAddress target, string result)
            {
                // Copies the addresses and string, so the handler does not share instances with
                // the probing thread.
                LocalNic = (null == nic) ? null : new IPAddress(nic.GetAddressBytes());
                Target = (null == target) ? null : new IPAddress(target.GetAddressBytes());
                Result = (string.IsNullOrEmpty(result)) ? string.Empty : new string(result.ToArray<char>());
            }

            public IPAddress LocalNic { get; set; }

            public IPAddress Target { get; set; }

            public string Result { get; set; }

            /// <summary>
            /// Success and Failure come from Result alone; there is no separate flag.
            /// </summary>
            public bool Success { get { return (!string.IsNullOrEmpty(Result)); } }
            public bool Failure { get { return (string.IsNullOrEmpty(Result)); } }
        }


        /// <summary>
        /// Text version. localIP is reset to empty and receives the answering NIC's address only on
        /// success.
        /// </summary>
        public static bool TryArpAllNics(string remoteIP, ref string localIP, out string remoteMAC, bool firstSuccess = false)
        {
            localIP = string.Empty;
            remoteMAC = string.Empty;
            IPAddress localIPAddr = null;

            // The parsed remote address is passed on as it is, and localIPAddr is filled only when
            // a NIC answers.
            if (TryArpAllNics(NetUtilities.ParseIPAddress(remoteIP), ref localIPAddr, out remoteMAC, firstSuccess))
            {
                localIP = localIPAddr.ToString();
                return true;
            }

            return false;
        }

        public static bool TryArpAllNics(IPAddress remoteIP, ref IPAddress localIP, out string remoteMAC, bool firstSuccess = false)
        {
            // Assigned before use, so the localIP passed in is always ignored. The preferred-NIC
            // branch below can never run.
            localIP = null; 
            remoteMAC = string.Empty;
            PhysicalAddress macAddr;

            using (new TimeThis("( remote={0}, local={1}, ... )", remoteIP, localIP))
            {
                if (null != localIP && NetUtilities.IsIPv4(localIP) && NetUtilities.IPHLPAPI.TrySendARP(remoteIP, localIP, out macAddr))
                {
                    remoteMAC = NetUtilities.MacAddressInHumanFormat(macAddr);

                    if (firstSuccess)
                        return true;
                }
                

                // Every other IPv4 NIC is tried. Without firstSuccess the last NIC that answers
                // wins.
                foreach (IPAddress ipNic in NicIpList)
                {
                    if (!NetUtilities.IsIPv4(ipNic))
                        continue;
                    // The == compares references, not address values.
                    if (null != localIP && localIP == ipNic)
                        continue;

                    // Without firstSuccess every IPv4 NIC is probed, with one request each.
                    if (NetUtilities.IPHLPAPI.TrySendARP(remoteIP, ipNic, out macAddr))
                    {
                        localIP = ipNic;
                        remoteMAC = NetUtilities.MacAddressInHumanFormat(macAddr);

                        if (firstSuccess)
                            return true;
                    }
                }
            }
            
            // True once any NIC has answered; remoteMAC and localIP then come from the same
            // answering NIC.
            return localIP!=null;

        }

        /// <summary>
        /// Serializes changes to the ARP table with a named mutex,
        /// optionally setting an entry while held and clearing it when done.
        /// IPv4 only.
        /// </summary>
        public class ArpTableLock : IDisposable
        {
            public ArpTableLock()
                : this("ArpTableLock")
            { /* default = ArpTableLock */
                // The default lock is global and clears no entry because _ipAddress stays null.
                // The flag only matters once an address is set.
                _clearArpWhenDone = true;
            }

            /// <summary>
            /// ArpTableLock() Class with a specific Mutex name.
            /// </summary>
            /// <param name="mutexName">
            /// The name of the mutex to grab.
            /// </param>
            private bool _clearArpWhenDone = true;
            /// <summary>
            /// Blocks until the calling thread holds the named mutex for mutexName, or returns at
            /// once when this thread already holds it.
            /// </summary>
            public ArpTableLock(string mutexName)
            {
                if (String.IsNullOrEmpty(mutexName))
                {
                    throw new ArgumentNullException("mutexName");
                }

                // Retries until a mutex is held or recognised as already owned. An abandoned mutex
                // is replaced and waited on again, and a null result is tried again. Other
                // exceptions are thrown to the caller.
                do
                {
                    try
                    {
                        // GetMutex returns the process-wide tuple for this name, creating a new
                        // one when it is missing or disposed.
                        _ourMutex = GetMutex(mutexName);

                        if (null == _ourMutex)
                        {
                            Dbg.WarningTrace("Failed to create Mutex for '{0}'", mutexName);
                            continue;
                        }
                        // Nesting on the same thread does not wait again. Only the instance that
                        // took the lock releases it, so nested locks end at the outer Dispose.
                        if (!_ourMutex.ThisThreadOwnsLock)
                        {
                            _ourMutex.Lock();
                            _weLocked = true;
                        }
                        else
                        {
                            _weLocked = false;
                        }
                    }
                    catch (AbandonedMutexException ame)
                    {
                        Dbg.ReportException(ame, "Mutex.Name = {0}", mutexName);
                        lock (_mutexes)
                        {
                            // The abandoned tuple is disposed and its slot set to null, so the
                            // next pass gets a new tuple for the same name.
                            _mutexes[mutexName].Dispose();
                            _mutexes[mutexName] = null;
                            _ourMutex = null;
                        }
                    }
                    catch (Exception)
                    {
                        // Any other failure, such as access denied on the named mutex, would come
                        // again on every pass, so it ends the constructor instead of looping.
                        throw;
                    }
                }
                while (null == _ourMutex);
            }

            /// <summary>
            /// Lock scoped to one address, so changes for different addresses do not wait for each
            /// other.
            /// </summary>
            public ArpTableLock(IPAddress ipAddress)
                : this("ArpTableLock." + NetUtilities.ShortFormIPAddress(ipAddress))
            { /* ArpTableLock.ipAddress */
            }

            /// <summary>
            /// A Uri with no host falls back to the global lock name.
            /// </summary>
            public ArpTableLock(Uri uri)
                : this(
                (null == uri) ? "ArpTableLock" :
                    "ArpTableLock." + NetUtilities.ShortFormIPAddress(uri.Host)
                )
            { /* ArpTableLock.hostname/ipAddress, or ArpTableLock */
                if (null == uri) Dbg.WarningTrace("Uri is null! using generic \"ArpTableLock\" instead of Uri specific lock.");
            }

            /// <summary>
            /// Takes the per-address lock and records the entry. If needsARP is set and this
            /// instance holds the lock, it replaces the table entry. With clearWhenDone, Dispose
            /// removes the entry again.
            /// </summary>
            public ArpTableLock(string ipAddress, string macAddress, string nicAddress, bool needsARP, bool clearWhenDone = false)
                : this("ArpTableLock." + NetUtilities.ShortFormIPAddress(ipAddress))
            {
                if (string.IsNullOrEmpty(ipAddress)) throw new ArgumentNullException("ipAddress");
                if (string.IsNullOrEmpty(macAddress)) throw new ArgumentNullException("macAddress");
                if (string.IsNullOrEmpty(nicAddress)) throw new ArgumentNullException("nicAddress");

                _ipAddress = ipAddress;
                _macAddress = macAddress;
                _nicAddress = nicAddress;
                _clearArpWhenDone = clearWhenDone;

                // The entry is set only when this instance took the lock. A nested lock on the
                // same thread leaves the table alone.
                if (_weLocked && needsARP)
                    ClearAndSetArp(ipAddress, macAddress, nicAddress);
            }

            ~ArpTableLock()
            {
                try { Dispose(false); }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "Ignored in {0} finalizer", this.GetType().FullName);
                    if (Dbg.ContainsThreadAbortException(e))
                        throw;
                }
            }

            /// <summary>
            /// True when the calling thread holds the shared tuple, even when another instance took
            /// it.
            /// </summary>
            public bool ThisThreadOwnLock
            {
                get
                {
                    return _ourMutex.ThisThreadOwnsLock;
                }
            }

            /// <summary>
            /// True only for the instance that actually waited for the mutex and took it.
            /// </summary>
            public bool ThisInstanceOwnsLock
            {
                get
                {
                    return _weLocked;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Runs its work on the first call only; later calls return at once.
            /// </summary>
            public void Dispose(bool safeToDisposeManaged)
            {
                if (IsDisposed)
                    return;
                IsDisposed = true;
                // The finalizer path never unlocks or clears. A Mutex must be released by the
                // thread that owns it, and finalizers run on another thread.
                if (safeToDisposeManaged)
                {
                    // The entry is cleared while the mutex is still held, so another holder of the
                    // same lock cannot set a new entry that this clear would then remove.
                    if (_weLocked && !string.IsNullOrEmpty(_ipAddress) && _clearArpWhenDone)
                    {
                        ClearArp(_ipAddress, _nicAddress);
                    }
                    if (_weLocked)
                    {
                        _ourMutex.Unlock();
                    }
                }
                _ourMutex = null;
                _ipAddress = null;
                _macAddress = null;
                _nicAddress = null;
            }

            public bool IsDisposed { get; private set; }

            /// <summary>
            /// Process-wide map from mutex name to its tuple, shared by every ArpTableLock and
            /// guarded by locking the dictionary itself.
            /// </summary>
            private static Dictionary<string, MutexTuple> _mutexes
                       = new Dictionary<string, MutexTuple>();

            /// <summary>
            /// The tuple this instance works with; null after Dispose.
            /// </summary>
            private MutexTuple _ourMutex;

            /// <summary>
            /// True when this instance acquired the mutex, and false for a nested lock on a thread
            /// that already held it.
            /// </summary>
            private bool _weLocked;

            /// <summary>
            /// Entry details kept for the clear in Dispose. They stay null for the name, address
            /// and Uri constructors, which therefore never clear an entry.
            /// </summary>
            private string _ipAddress;

            private string _macAddress;

            private string _nicAddress;

            private static MutexTuple GetMutex(string name)
            {
                MutexTuple result = null;
                // Per name there is one MutexTuple for the whole process, shared by every thread.
                // A disposed or cleared tuple is rebuilt on demand.
                lock (_mutexes)
                {
                    if (!_mutexes.TryGetValue(name, out result))
                    {
                        result = new MutexTuple(name, false);
                        _mutexes.Add(name, result);
                    }
                    else if (null == result || result.IsDisposed)
                    {
                        result = new MutexTuple(name, false);
                        _mutexes[name] = result;
                    }
                }
                return result;
            }

            /// <summary>
            /// Pairs a named Mutex with a record of which managed thread owns it in this process,
            /// because Mutex itself does not expose its owner.
            /// </summary>
            internal class MutexTuple : IDisposable
            {
                public Mutex Mutex { get; private set; }
                public string Name { get; private set; }
                /// <summary>
                /// Managed thread id of the owner, or 0 when no thread owns it.
                /// </summary>
                public int ThreadId { get; private set; }
                public bool OwnsLock { get; private set; }

                public MutexTuple(string name)
                    : this(name, false)
                {
                }

                /// <summary>
                /// With initialLock true the mutex would be taken at once; GetMutex always passes
                /// false.
                /// </summary>
                public MutexTuple(string name, bool initialLock)
                {
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(name.Trim()))
                    {
                        throw new ArgumentNullException("name");
                    }
                    Name = name;
                    // This is a named system mutex, so ARP changes to the same address are
                    // serialized across processes too.
                    Mutex = new Mutex(false, name);
                    if (initialLock)
                        Lock();
                }

                ~MutexTuple()
                {
                    try { Dispose(false); }
                    catch (Exception e)
                    {
                        Dbg.ReportException(e, "Ignored in {0} finalizer", this.GetType().FullName);
                        if (Dbg.ContainsThreadAbortException(e))
                            throw;
                    }
                }


                /// <summary>
                /// Reflects this tuple's own record of ownership, not a query of the system mutex.
                /// </summary>
                public bool IsLocked
                {
                    get
                    {
                        return OwnsLock;
                    }
                }

                /// <summary>
                /// Lets Lock and Unlock act per thread: a second Lock on the owner thread does not
                /// wait, and Unlock from any other thread does nothing.
                /// </summary>
                public bool ThisThreadOwnsLock
                {
                    get
                    {
                        return (IsLocked && ThreadId == Thread.CurrentThread.ManagedThreadId);
                    }
                }

                /// <summary>
                /// Blocks until the mutex is free, then records the owning thread. The return value
                /// is the previous owner's thread id.
                /// </summary>
                public int Lock()
                {
                    // The owner recorded before this call, or 0 if there was none.
                    int retTid = ThreadId;
                    if (!ThisThreadOwnsLock)
                    {
                        int myTid = Thread.CurrentThread.ManagedThreadId;
                        using (new TimeThis(
                        "[{0}] .Locking {1}; owned by {2}\n  {3}: debug: [{0}] ArpTableLock",
                        myTid,
                        Name,
                        ThreadId,
                        Dbg.FirstOutsideLocationEx)
                        )
                        {
                            // Waits with no timeout. A Mutex can be entered again by its owner,
                            // but each entry then needs its own release, and the ownership check
                            // above keeps a thread from entering twice.
                            Mutex.WaitOne();
                        }
                        OwnsLock = true;
                        ThreadId = myTid;

                    }
                    return retTid;
                }

                /// <summary>
                /// Releases only when the calling thread is the recorded owner; otherwise nothing
                /// happens.
                /// </summary>
                public void Unlock()
                {
                    if (ThisThreadOwnsLock)
                    {
                        int oldThreadId = ThreadId;
                        using (new TimeThis(
                            "[{0}] .Unlocking {1}\n  {2}: debug: [{0}] ArpTableLock",
                            oldThreadId,
                            Name,
                            Dbg.FirstOutsideLocationEx))
                        {
                            // The ownership fields are reset before the release, so the tuple is
                            // marked unowned even when the Mutex is missing.
                            OwnsLock = false;
                            ThreadId = 0;
                            if (null == Mutex)
                            {
                                Dbg.ErrorTrace("Mutex unexpectedly null!");
                                return;
                            }
                            // ReleaseMutex must run on the thread that acquired the mutex, and the
                            // owner check above ensures it does.
                            Mutex.ReleaseMutex();
                        }
                    }
                }

                public void Dispose()
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }

                /// <summary>
                /// Called from Dispose() and our Finalizer.
                /// </summary>
                /// <param name="safeToDisposeManaged">
                /// false if called by the finalizer, otherwise true.
                /// </param>
                internal virtual void Dispose(bool safeToDisposeManaged)
                {
                    // Releases the mutex only when the disposing thread owns it, then disposes the
                    // handle. The finalizer path only drops references.
                    if (IsDisposed) { return; }
                    IsDisposed = true;
                    if (safeToDisposeManaged)
                    {
                        if (ThisThreadOwnsLock)
                        {
                            Unlock();
                        }

                        Dbg.DebugTrace("MutexTuple( {0} ).Dispose", Name);

                        if ((null != Mutex))
                        {
                            Mutex.Dispose();
                        }
                    }
                    Mutex = null;
                    this.Name = null;
                }

                public bool IsDisposed { get; private set; }
            }
        }

        /// <summary>
        /// Sets an ARP table entry without taking a lock,
        /// optionally clearing it when done.
        /// IPv4 only.
        /// </summary>
        public class ArpTableNonLock : IDisposable
        {
            /// <summary>
            /// Same constructors and disposal as ArpTableLock, but without a mutex, so concurrent
            /// users of the same address are not serialized.
            /// </summary>
            public ArpTableNonLock()
                : this("ArpTableNonLock")
            { /* default = ArpTableNonLock */
            }

            private bool _clearArpWhenDone = true;
            public ArpTableNonLock(string mutexName)
            {
                if (String.IsNullOrEmpty(mutexName))
                {
                    throw new ArgumentNullException("mutexName");
                }

                nonLockName = mutexName;
            }

            public ArpTableNonLock(IPAddress ipAddress)
                : this("ArpTableNonLock." + NetUtilities.ShortFormIPAddress(ipAddress))
            { /* ArpTableNonLock.ipAddress */
            }

            /// <summary>
            /// A null uri throws NullReferenceException here; there is no generic fallback as in
            /// ArpTableLock.
            /// </summary>
            public ArpTableNonLock(Uri uri)
                : this(
                    "ArpTableNonLock." + NetUtilities.ShortFormIPAddress(uri.Host)
                )
            { /* ArpTableNonLock.hostname/ipAddress */
            }

            /// <summary>
            /// A known-bad MAC is replaced by a lookup and always rewritten. If the lookup also
            /// gives a bad MAC, the constructor throws.
            /// </summary>
            public ArpTableNonLock(string ipAddress, string macAddress, string nicAddress, bool needsARP, bool clearWhenDone)
                : this("ArpTableNonLock." + NetUtilities.ShortFormIPAddress(ipAddress))
            {
                // Unlike ArpTableLock, an empty macAddress is not rejected here; it goes to the
                // bad-MAC check below.
                if (string.IsNullOrEmpty(ipAddress)) throw new ArgumentNullException("ipAddress");
                if (string.IsNullOrEmpty(nicAddress)) throw new ArgumentNullException("nicAddress");

                if (NetUtilities.IsKnownBadMACAddress(macAddress))
                {
                    // The lookup reads the neighbor tables and may return several MACs joined by
                    // spaces.
                    macAddress = ArpUtilities.MACAddressFromIPAddress(ipAddress, nicAddress);
                    needsARP = true;
                }

                if (NetUtilities.IsKnownBadMACAddress(macAddress))
                    throw new ArgumentException("empty or bad MAC Address: " + macAddress, "macAddress");

                _ipAddress = ipAddress;
                _macAddress = macAddress;
                _nicAddress = nicAddress;
                _clearArpWhenDone = clearWhenDone;

                // Runs the full clear, set and connection close of ClearAndSetArp(string, string,
                // string).
                if (needsARP)
                    ClearAndSetArp(ipAddress, macAddress, nicAddress);
            }

            ~ArpTableNonLock()
            {
                try { Dispose(false); }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "Ignored in {0} finalizer", this.GetType().FullName);
                    if (Dbg.ContainsThreadAbortException(e))
                        throw;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public void Dispose(bool safeToFreeUnManaged)
            {
                if (IsDisposed)
                    return;
                IsDisposed = true;

                // Clears even when called from the finalizer. Clearing an entry does not depend on
                // which thread runs it.
                if (!string.IsNullOrEmpty(_ipAddress) && _clearArpWhenDone)
                {
                    ClearArp(_ipAddress, _nicAddress);
                }

                _ipAddress = null;
                _macAddress = null;
                _nicAddress = null;
                nonLockName = null;
            }

            public bool IsDisposed { get; private set; }

            /// <summary>
            /// Entry details for the clear in Dispose; null after Dispose.
            /// </summary>
            private string _ipAddress;
            private string _macAddress;
            private string _nicAddress;
            private string nonLockName;
        }
    }
}
