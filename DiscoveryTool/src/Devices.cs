/*
 * Keeps one shared list of discovered camera devices and merges each new discovery report into it.
 * AddDevice looks for an existing entry by discovery payload, then by UUID, then by MAC. Depending
 * on what it finds, it refreshes that entry, merges the report into it, passes the pair to
 * ReplaceExistingDevice, or appends the new object. ReplaceExistingDevice chooses between entries
 * of different protocol types using the static PreferOnvif, SearchOnvif and SearchCgi flags and
 * IsDeviceCgiOnly, and between IPv4 and IPv6 addresses using PreferIPv6. A separate list holds
 * non-NVT addresses for IP conflict checks. ParallelizeAction runs a per-device action on worker
 * threads, one per IP group, with the number of threads capped by Settings.MaxQueryThreads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TORLEVO.Enterprise;
using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    /// <summary>
    /// Holds the merged device list and the rules for merging. The static Instance gives the shared
    /// object whose detectedDevices list the discovery code reads and writes. Each method here that
    /// walks or changes that list takes a lock on the list object itself.
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// Starts as an empty string. It is read and written here only through the Username
        /// property below.
        /// </summary>
        private string username = "";
        private string password = "";
        public List<string> selectedSubNets = new List<string>();
        /// <summary>
        /// The merged list of devices. It doubles as the lock object for every walk and change
        /// below. ReplaceExistingDevice overwrites entries in place at the index
        /// IndexExistingDevice found, so an entry's position stays the same when one object is
        /// swapped for another.
        /// </summary>
        public List<Device> detectedDevices = new List<Device>();

        //Stores the IP and MAC Addresses for all the non - NVT Devices
        public List<NodeInfo> _nvtNon = new List<NodeInfo>();

        //Stores all the NVT Detected Devices
        public List<NodeInfo> _nvt = new List<NodeInfo>();

        #region SINGLETON

        /// <summary>
        /// Created by the static initializer when the type is first used, so Instance returns an
        /// object before any discovery runs.
        /// </summary>
        private static Devices singleton_Devices = new Devices();

        public static Devices Instance
        {
            get { return singleton_Devices; }
        }

        #endregion SINGLETON

        #region GetList

        /// <summary>
        /// Builds a new list of IP strings on every read, so a caller can change the result without
        /// affecting _nvtNon.
        /// </summary>
        public List<string> NonDeviceAddresses
        {
            get
            {
                // Each NodeInfo contributes its IPAddress text in list order. Duplicates in
                // _nvtNon are repeated here as well.
                List<string> nonAddresses = new List<string>();
                foreach (NodeInfo value in _nvtNon)
                    nonAddresses.Add(value.IPAddress.ToString());

                return nonAddresses;
            }
        }

        #endregion

        /// <summary>
        ///     Determine if a given IP Address and MAC Address combination conflicts with respect to known Devices
        /// </summary>
        /// <param name="ipAddress">IP Address of given device to test</param>
        /// <param name="macAddress">MAC Address of given device to test</param>
        /// <returns>true if device with given IP Address conflicts with a known device's MAC Address</returns>
        public bool                         IsDeviceInIPConflict(
            string                          ipAddress,
            string                          macAddress
            )
        {
            // Checks detected devices first and non-NVT addresses second. The else-if stops at the
            // first conflict found, so the second search and its trace run only when the first
            // finds nothing.
            bool InIPConflict = false;

            if (IsDeviceInNvtIPConflict(ipAddress, macAddress))
                InIPConflict = true;
            else if (IsDeviceInNonNvtIPConflict(ipAddress, macAddress))
                InIPConflict = true;

            return InIPConflict;
        }

        public bool                         IsDeviceInNvtIPConflict(
            string                          ipAddress,
            string                          macAddress
            )
        {
            bool InConflict = false;

            lock (detectedDevices)
            {
                foreach (Device detDevice in detectedDevices)
                {
                    // Entries still in the Detected status are skipped, so only devices whose
                    // status has moved past Detected can cause a conflict.
                    if (DeviceStatus.Detected == detDevice.CurrentStatus)
                        continue;

                    // Entries at a different address are skipped. CompareIPAddress returns 0 for a
                    // match.
                    if (0 != NetUtilities.CompareIPAddress(ipAddress, detDevice.IpAddress))
                        continue;

                    // An entry with the same MAC is the device itself and is skipped rather than
                    // counted as a conflict.
                    if (0 == NetUtilities.CompareMacAddress(macAddress, detDevice.MacAddress))
                        continue;
                    
                    Dbg.DebugTrace(
                        "ip {0} mac {1} conflicts with mac {2}",
                        ipAddress,
                        macAddress,
                        detDevice.MacAddress
                        );

                    // The first conflicting entry is enough, so the loop stops here.
                    InConflict = true;
                    break;
                }
            }

            return InConflict;
        }

        /// <summary>
        /// Works like the NVT check but searches _nvtNon, under its own lock.
        /// </summary>
        public bool                         IsDeviceInNonNvtIPConflict(
            string                          ipAddress,
            string                          macAddress
            )
        {
            bool        InConflict = false;

            lock (_nvtNon)
            {
                // An entry counts only if its IP matches, it has a PhysicalAddress, and that MAC
                // differs from the query. Entries stored without a physical address therefore
                // never produce a conflict.
                if (_nvtNon.Any(X => (0 == NetUtilities.CompareIPAddress(ipAddress, X.IPAddress))
                             && (X.PhysicalAddress != null)
                             && (0 != NetUtilities.CompareMacAddress(macAddress, X.PhysicalAddress))))
                {
                    Dbg.DebugTrace(
                        "ip {0} mac {1} conflicts with non-NVT",
                        ipAddress,
                        macAddress
                        );

                    return true;
                }
            }

            return InConflict;
        }

        /// <summary>
        /// Records a non-NVT address pair for the conflict checks above. There is no duplicate
        /// test, so calling it twice with the same values stores two entries.
        /// </summary>
        public void                         AddNonNvtAddress(
            string                          nicAddress,
            string                          ipAddress
            )
        {
            // An empty or null IP is dropped, because an entry without an address could not match
            // any IP comparison in the checks above.
            if (string.IsNullOrEmpty(ipAddress))
            {
                return;
            }

            lock (_nvtNon)
            {
                // Taking the lock on _nvtNon here pairs with the lock in
                // IsDeviceInNonNvtIPConflict, so a search does not run while this add is in
                // progress.
                _nvtNon.Add(new NodeInfo(nicAddress, ipAddress));
            }
        }

        /// <summary>
        /// Process-wide switches, all true at start. ReplaceExistingDevice and PreferOnvifDevice
        /// read them on every merge, and IPSelectionInfo reads PreferIPv6 when it is constructed.
        /// </summary>
        static bool preferOnvif = true;
        static bool preferIPv6  = true;
        static bool searchOnvif = true;
        static bool searchCgi   = true;

        /// <summary>
        /// Setters take effect on the next merge. Entries already in the list are not re-evaluated.
        /// </summary>
        public static bool PreferOnvif { get { return preferOnvif; } set { preferOnvif = value; } }
        public static bool PreferIPv6  { get { return preferIPv6;  } set { preferIPv6  = value; } }
        public static bool SearchOnvif { get { return searchOnvif; } set { searchOnvif = value; } }
        public static bool SearchCgi   { get { return searchCgi;   } set { searchCgi   = value; } }

        /// <summary>
        /// True when exactly one of the two devices is an MelralinDevice, which means the same camera
        /// was reported over two different protocols.
        /// </summary>
        private static bool ProtocolMismatch(Device existingDevice, Device incomingDevice)
        {
            // A null argument throws instead of returning false, because a false result would be
            // taken to mean that both sides use the same protocol.
            if (existingDevice == null) { throw new ArgumentNullException("existingDevice"); }
            if (incomingDevice == null) { throw new ArgumentNullException("incomingDevice"); }

            // Compares the two type tests. A MelralinDevice paired with any other Device type
            // gives true; two MelralinDevice objects, or two non-Melralin devices, give false.
            return ((existingDevice is MelralinDevice) != (incomingDevice is MelralinDevice));
        }
        
        /// <summary>
        /// Null means "not yet built"; the ForceCgiList getter fills it with the two default
        /// entries on first read or after null is assigned.
        /// </summary>
        static List<string> _cgiOnlyModels = null;

        /// <summary>
        /// Each entry has the form name&lt;version. The text before '&lt;' is searched for in the
        /// lowercase "model:hardwareid" string. The text after '&lt;' is the highest firmware
        /// version that still counts as CGI-only. An entry without '&lt;' matches regardless of
        /// firmware.
        /// </summary>
        public static ReadOnlyCollection<string> ForceCgiList
        {
            get
            {
                // The defaults are written in lowercase and trimmed already, so they match the
                // form that the setter produces for supplied entries.
                if (_cgiOnlyModels == null)
                {
                    _cgiOnlyModels = new List<string>();
                    _cgiOnlyModels.Add("adci400<0.3.01");
                    _cgiOnlyModels.Add("illustra 400<0.3.01");
                }
                // Returns a read-only wrapper over the current list. Assigning a new list later
                // replaces the field, so wrappers handed out earlier keep showing the old entries.
                return _cgiOnlyModels.AsReadOnly();
            }

            set
            {
                // Copies the supplied entries, so changes to the caller's collection afterwards do
                // not reach this list. Assigning null restores the defaults on the next read.
                _cgiOnlyModels = value == null ? null : new List<string>(value);

                if (_cgiOnlyModels != null)
                {
                    // Lowercases and trims each entry, so a supplied value such as "
                    // ADCI400<0.3.01" is matched the same way as the built-in default.
                    for (int n = 0; n < _cgiOnlyModels.Count; n++)
                    {
                        _cgiOnlyModels[n] = _cgiOnlyModels[n].ToLowerInvariant().Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Scores one candidate address for a device against the NIC it was found on.
        /// SelectPreferredIPAddress sorts these scores with Compare to pick the address to use.
        /// </summary>
        internal class IPSelectionInfo
        {
            /// <summary>
            /// All scores are fixed at construction. Later changes to PreferIPv6 or to NIC state do
            /// not alter an existing object.
            /// </summary>
            public IPSelectionInfo(string ip, string nic)
            {
                IPAddress = ip;
                NicIPAddress = nic;
                // Address family of the candidate. It is the base for both family scores below.
                var isv4 = NetUtilities.IsIPv4(ip);
                // True when the candidate and the NIC are both IPv4 or both IPv6.
                IsNicsIPStyle = (isv4 == NetUtilities.IsIPv4(nic));
                // Comes down to isv4 != PreferIPv6. Example: an IPv4 candidate with PreferIPv6
                // false scores true; the same candidate with PreferIPv6 true scores false.
                IsPreferredIPStyle = ((isv4 && !Devices.PreferIPv6) || (!isv4 && Devices.PreferIPv6));
                // If no NIC info is found, the candidate is scored as not visible rather than
                // causing an error.
                var nicinfo = NetUtilities.GetNicInfo(nic);
                IsVisibleViaNic = nicinfo != null && nicinfo.CanSee(ip);
                // Link-local addresses rank last among otherwise equal candidates; see Compare.
                IsLinkLocal = NetUtilities.IsLinkLocal(ip);
            }

            public string IPAddress { get; private set; }
            public string NicIPAddress { get; private set; }
            public bool IsNicsIPStyle { get; private set; }
            public bool IsPreferredIPStyle { get; private set; }
            public bool IsVisibleViaNic { get; private set; }
            public bool IsLinkLocal { get; private set; }
            /// <summary>
            /// Ranks two candidates on four scores in order: visible through the NIC, same family
            /// as the NIC, preferred family, not link-local. A negative result puts a first.
            /// Example: both are visible, the NIC is IPv4, a is IPv6 and b is IPv4. The second test
            /// returns 1, so b sorts first whatever PreferIPv6 says.
            /// </summary>
            public static int Compare(IPSelectionInfo a, IPSelectionInfo b)
            {
                // Visibility outweighs every other score, because an address the NIC cannot see
                // cannot be reached from that interface.
                if (a.IsVisibleViaNic && !b.IsVisibleViaNic) { return -1; }
                if (!a.IsVisibleViaNic && b.IsVisibleViaNic) { return 1; }

                // A difference in family is checked only when both candidates have the same
                // visibility.
                if (a.IsNicsIPStyle && !b.IsNicsIPStyle) { return -1; }
                if (!a.IsNicsIPStyle && b.IsNicsIPStyle) { return 1; }

                // The user's family preference decides only between candidates that tie on
                // visibility and on NIC family.
                if (a.IsPreferredIPStyle && !b.IsPreferredIPStyle) { return -1; }
                if (!a.IsPreferredIPStyle && b.IsPreferredIPStyle) { return 1; }

                // The order of the two tests is reversed here because the favourable value is
                // false.
                if (!a.IsLinkLocal && b.IsLinkLocal) { return -1; }
                if (a.IsLinkLocal && !b.IsLinkLocal) { return 1; }

                // Candidates equal on all four scores compare as 0, and their order after sorting
                // is left to List.Sort.
                return 0;
            }
        }
        /// <summary>
        /// Decides whether a camera is reported as CGI-only, which makes PreferOnvifDevice choose
        /// the CGI entry. The checks run in this order: null device, IPv6 address, machine code,
        /// machine-code ranges, then the model list with firmware limits. The first check that
        /// applies returns the answer, and every branch writes a YES or NO trace.
        /// </summary>
        public static bool IsDeviceCgiOnly(Device dev)
        {
            if (dev == null)
            {
                Dbg.WarningTrace("NO   : NULL dev");
                return false;
            }

            // A device at an IPv6 address is never reported as CGI-only, and for it the machine
            // code is not looked up at all.
            if (NetUtilities.IsIPv6(dev.IpAddress))
            {
                Dbg.WarningTrace("NO   : .IPAddress IPv6   : {0}", dev);
                return false;
            }

            // Zero means "unknown". It stays 0 only if the lookup below also returns 0.
            int machineCodeInt = 0;

            // A MelralinDevice already carries its machine code, so the network lookup is needed
            // only for other device types.
            if (dev is MelralinDevice)
            {
                machineCodeInt = (dev as MelralinDevice).MachineCode;
            }
            else
            {
                // For a non-Melralin device the machine code is read from the camera itself. This
                // check can therefore cost a network round trip, and it runs for both devices in
                // every cross-protocol merge.
                machineCodeInt = DeviceControl.InstanceMelralin.SpotCheckMachineCode(dev);
            }

            // With no machine code known, the device is not reported as CGI-only.
            if (machineCodeInt == 0)
            {
                Dbg.WarningTrace("NO   : .MachineCode      : {0} : {1}", machineCodeInt.ToString("X"), dev);
                return false;
            }

            // Every machine code below 0x2000 gives CGI-only, without any firmware or model test.
            if (machineCodeInt < 0x00002000)
            {
                Dbg.WarningTrace("YES  : .MachineCode      : {0} : {1}", machineCodeInt.ToString("X"), dev);
                return true;
            }

            // The firmware version is fetched only after the cheaper machine-code tests, because
            // an empty value leads to another query to the camera.
            string versionStr = dev.FirmwareVersion;

            if (string.IsNullOrEmpty(versionStr))
            {
                versionStr = DeviceControl.InstanceMelralin.SpotCheckFirmwareVersion(dev);
            }
            
            // Machine codes in this closed range are decided by firmware version alone; the model
            // list is not consulted.
            if (0x21200000 <= machineCodeInt && machineCodeInt <= 0x214FFFFF)
            {
                // this firmware version isn't going to support spoofing

                Dbg.WarningTrace("MAYBE: .MachineCode      : {0} : {1}", machineCodeInt.ToString("X"), dev);

                // Example: "0.3.00" parses to [0,3,0] and "0.3.01" to [0,3,1], which compares as
                // lower-or-equal and gives YES. For "3.02", CompareFirmwareVersion drops the
                // leading 0 of the limit and compares [3,2] with [3,1].
                if (CompareFirmwareVersion(versionStr, "0.3.01") <= 0)
                {
                    Dbg.WarningTrace("YES  : .FirmwareVersion  : {0} : {1}", versionStr, dev);
                    return true;
                }
                else
                {
                    Dbg.WarningTrace("NO   : .FirmwareVersion  : {0} : {1}", versionStr, dev);
                    return false;
                }
            }

            // Codes from 0x22000000 upward give NO. Codes between 0x2000 and 0x211FFFFF, and from
            // 0x21500000 up to but not including 0x22000000, go on to the model list.
            if (0x22000000 <= machineCodeInt)
            {
                // this firmware is newer than 0.3.x
                Dbg.WarningTrace("NO   : .MachineCode      : {0} : {1}", machineCodeInt.ToString("X"), dev);
                return false;
            }

            // Do we have a Model string and a hardwareID?
            if (    string.IsNullOrEmpty(dev.Model)
                &&  string.IsNullOrEmpty(dev.HardwareID)
                )
            {
                Dbg.WarningTrace("NO   : .Model            : {0} : {1}", dev.Model, dev);
                Dbg.WarningTrace("NO   : .HardwareID       : {0} : {1}", dev.HardwareID, dev);
                return false;
            }

            // A null Model or HardwareID becomes empty text in the concatenation. Example: Model
            // "ADCI400-X" with no HardwareID gives "adci400-x:", which contains the default name
            // "adci400".
            string modelStr = (dev.Model + ':' + dev.HardwareID).ToLowerInvariant();

            // Entries are tried in list order, and the first entry whose name matches decides the
            // result, so later entries are never consulted for that device.
            foreach (var modelVersion in ForceCgiList)
            {
                // For "name<ver", Split gives the name and the version limit. For an entry with
                // more than one '<', only the first two parts are used.
                var nameValue = modelVersion.Split('<');

                // An entry whose name part is empty, such as "<1.0", matches every model, since
                // any string contains the empty string.
                if (nameValue != null && 0 != nameValue.Length
                &&  modelStr.Contains(nameValue[0]))
                {
                    // A bare model name without a version limit gives CGI-only on every firmware.
                    if (1 == nameValue.Length)
                    {
                        Dbg.WarningTrace("YES  : .Model+HardwareID : {0} : {1}", modelStr, dev);
                        return true;
                    }

                    // The test is lower-or-equal, so the limit itself counts: a device at exactly
                    // 0.3.01 matches "adci400<0.3.01".
                    if (CompareFirmwareVersion(versionStr, nameValue[1]) <= 0)
                    {
                        Dbg.WarningTrace("YES  : .FirmwareVersion  : {0} : {1}", versionStr, dev);
                        return true;
                    }
                    else
                    {
                        Dbg.WarningTrace("NO   : .FirmwareVersion  : {0} : {1}", versionStr, dev);
                        return false;
                    }
                }
            }

            // No rule applied, so the device is treated as able to use either protocol.
            Dbg.WarningTrace("NO   : .FirmwareVersion: {0} .Model: {1} .HardwareID: {2} {3}", 
                dev.FirmwareVersion, dev.Model, dev.HardwareID, dev);

            return false;
        } // IsDeviceCgiOnly

        /// <summary>
        /// Orders two dotted version strings by their numeric parts. When one has exactly one more
        /// part than the other and that extra part is a leading 0, the zero is dropped before
        /// comparing, so "0.3.83" lines up with "3.84" as [3,83] versus [3,84].
        /// </summary>
        private static int CompareFirmwareVersion(string version1, string version2)
		{
            // VersionParts turns an empty or null version into an empty list, which then only
            // takes part in the alignment below when the other list has one element.
            List<int> local1 = new List<int>(VersionParts(version1,'.'));
            List<int> local2 = new List<int>(VersionParts(version2,'.'));

            // drop the first Zero so version #1 === 0.3.83 to version #2 === 3.84
            if (local1.Count == local2.Count - 1 && local2[0] == 0)
            {
                // The count test is checked first, so element [0] is read only from a list with at
                // least one element.
                local2.RemoveAt(0);
            }
            // At most one of the two trims can apply, since their count conditions exclude each
            // other.
            if (local2.Count == local1.Count - 1 && local1[0] == 0)
            {
                local1.RemoveAt(0);
            }

            // A negative, zero or positive result is used by IsDeviceCgiOnly only through the test
            // "<= 0".
            return NetUtilities.CompareIntArray(local1.ToArray(),local2.ToArray());
		}

        /// <summary>
        /// Splits on the delimiter and parses each part as an int. A part that fails to parse
        /// becomes 0. Example: "0.3.01" gives [0,3,1] and "2.1b" gives [2,0].
        /// </summary>
        private static int[] VersionParts(string version, char delimiter = '.')
        {
            // Passing '\0' is treated as asking for the default '.' delimiter.
            if (delimiter == default(char)) { delimiter = '.'; }
            Dbg.DebugTrace("( \"{0}\", '{1}' )", version, delimiter);

            var parts = new List<int>();

            // A null or empty version gives an empty array instead of a single 0, so callers can
            // tell "no version" from "0".
            if (!string.IsNullOrEmpty(version))
            {
                foreach (var str in version.Split(delimiter))
                {
                    int zed = 0;
                    // The leading '0' characters are trimmed before parsing. A part made
                    // only of zeros trims to "", the parse fails, and zed stays 0.
                    int.TryParse(str.TrimStart('0'), out zed);
                    // A part is always added, even when parsing fails, so the position of each
                    // part matches its place in the original string.
                    parts.Add(zed);
                }
            }
            Dbg.DebugTrace("[ {0} ]", string.Join(", ", parts));
            return parts.ToArray();
        }

        /// <summary>
        /// Reports whether a listed device has the given IP and, where given, the same MAC and NIC
        /// address. A missing MAC or NIC is logged as a warning and widens the match to IP alone,
        /// with the other field applied where present.
        /// </summary>
        public bool                         DeviceExists(
            string                          oldIPAddress,
            string                          oldMACAddress,
            string                          oldNICAddress
            )
        {
            // Without an IP there is nothing to match on, so this returns false after logging an
            // error.
            if (string.IsNullOrEmpty(oldIPAddress))
            {
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: error: Cannot evaluate DeviceExists with no IP Address",
                    DiagnosticHelper.CurrentLocation
                    );

                return false;
            }
            if (string.IsNullOrEmpty(oldMACAddress))
            {
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: warning: DeviceExists potentially ambiguous with no MAC Address",
                    DiagnosticHelper.CurrentLocation
                    );
            }
            if (string.IsNullOrEmpty(oldNICAddress))
            {
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: warning: DeviceExists potentially ambiguous with no NIC Address",
                    DiagnosticHelper.CurrentLocation
                    );
            }

            // The first listed device that passes every supplied filter ends the search with true.
            lock (detectedDevices)
            {
                foreach (Device detectedDevice in detectedDevices)
                {
                    if (0 != NetUtilities.CompareIPAddress(oldIPAddress, detectedDevice.IpAddress))
                        continue;
                    // The MAC filter applies only when a MAC was given. With no MAC, any device at
                    // the IP passes this step.
                    if (!string.IsNullOrEmpty(oldMACAddress) && 0 != NetUtilities.CompareMacAddress(oldMACAddress, detectedDevice.MacAddress))
                        continue;
                    // Checks the NIC the device was found on, held in SubnetIpAddress, against the
                    // given NIC address.
                    if (!string.IsNullOrEmpty(oldNICAddress) && 0 != NetUtilities.CompareIPAddress(oldNICAddress, detectedDevice.SubnetIpAddress))
                        continue;
                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the address to use for a device. Non-Onvif devices keep their IpAddress. An
        /// Onvif device has its primary and alternate addresses ranked with
        /// IPSelectionInfo.Compare, and the top-ranked one is returned.
        /// </summary>
        public static string SelectPreferredIPAddress(Device device)
        {
            var ipStr = device.IpAddress;

            // Only OnvifDevice exposes AlternateIPAddresses, so every other type takes the early
            // result.
            if (device is OnvifDevice)
            {
                Dbg.DebugTrace("( {0} )", device);

                var Ips = new List<IPSelectionInfo>();

                // The primary address goes in first and is scored against the device's own NIC.
                Ips.Add(new IPSelectionInfo(device.IpAddress, device.SubnetIpAddress));

                foreach (var ip in (device as OnvifDevice).AlternateIPAddresses)
                {
                    // Alternates equal to an address already in the list are skipped, so each
                    // address is scored once.
                    if (!Ips.Any(X => NetUtilities.CompareIPAddress(X.IPAddress, ip) == 0))
                    {
                        Ips.Add(new IPSelectionInfo(ip, device.SubnetIpAddress));
                    }
                }

                // With a single candidate, sorting has nothing to choose and the primary address
                // is kept.
                if (1 < Ips.Count)
                {
                    // After sorting, the best-ranked candidate is at index 0; see
                    // IPSelectionInfo.Compare for the order.
                    Ips.Sort(IPSelectionInfo.Compare);
                    ipStr = Ips[0].IPAddress;
                }

                Dbg.DebugTrace("choosing: {0}", ipStr);
            }

            return ipStr;
        }

        /// <summary>
        /// Decides whether a cross-protocol merge keeps the Onvif object. The starting value is
        /// PreferOnvif, overridden by the search switches and then by the CGI-only check on both
        /// devices.
        /// </summary>
        private static bool PreferOnvifDevice(Device existingDevice, Device incomingDevice)
        {
            var preferOnvif = PreferOnvif;

            // With Onvif searching off, the non-Onvif object is preferred.
            if (!SearchOnvif) { preferOnvif = false; }
            // Applied after the SearchOnvif test, so when both searches are off this rule wins and
            // Onvif is preferred.
            if (!SearchCgi) { preferOnvif = true; }

            bool existingIsForceCgi = false;
            bool incomingIsForceCgi = false;

            // Add check to see if new device is a forceCgi Camera
            existingIsForceCgi = IsDeviceCgiOnly(existingDevice);
            // Both devices are checked separately rather than with a short-circuit, so both
            // IsDeviceCgiOnly calls run, each possibly querying its camera over the network.
            incomingIsForceCgi = IsDeviceCgiOnly(incomingDevice);

            // A CGI-only result for either device sets the choice to CGI, even over the SearchCgi
            // override above.
            if (existingIsForceCgi || incomingIsForceCgi)
            {
                preferOnvif = false;
                DiagnosticHelper.DetailedWriteLine(
                    "{0} warning: prefer CGI because oldDevice is '{1} : {2}' and newDevice is '{3} : {4}'",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.Model, existingDevice.HardwareID,
                    incomingDevice.Model, incomingDevice.HardwareID
                    );

                DiagnosticHelper.DetailedWriteLine(
                    "{0} warning: oldDevice is {1}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice
                    );

                DiagnosticHelper.DetailedWriteLine(
                    "{0} warning: newDevice is {1}",
                    DiagnosticHelper.CurrentLocation,
                    incomingDevice
                    );
            }

            // The caller compares this with whether the incoming object is an OnvifDevice to
            // decide which object stays.
            return preferOnvif;
        }

        /// <summary>
        /// A plain wrapper over the password field, with no checks on get or set.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        /// Returns the first listed device for which SameDevice(urnUuid) holds. An empty or null
        /// UUID returns null without searching.
        /// </summary>
        public Device GetDevice(
            string urnUuid
            )
        {
            if (string.IsNullOrEmpty(urnUuid)) return null;

            lock (detectedDevices)
            {
                foreach (Device device in detectedDevices)
                {
                    // Only the first match is returned; GetDevices below returns all of them.
                    if (device.SameDevice(urnUuid))
                        return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Like GetDevice(string), but collects every listed entry that matches the UUID.
        /// </summary>
        public Device[] GetDevices(
            string urnUuid
            )
        {
            List<Device> devices = new List<Device>();

            // An empty UUID gives an empty array, never null, so callers can enumerate the result
            // directly.
            if (string.IsNullOrEmpty(urnUuid)) return devices.ToArray();

            lock (detectedDevices)
            {
                foreach (Device device in detectedDevices)
                {
                    if (device.SameDevice(urnUuid))
                        devices.Add(device);
                }
            }

            return devices.ToArray();
        }

        /// <summary>
        /// Finds the first listed device whose MAC compares equal to the argument. An empty or null
        /// argument returns null.
        /// </summary>
        public Device GetDeviceByMAC(
            string macAddress
            )
        {
            if (string.IsNullOrEmpty(macAddress)) return null;

            lock (detectedDevices)
            {
                foreach (Device device in detectedDevices)
                {
                    // Entries with no MAC are skipped, so they can never be found by MAC.
                    if (!string.IsNullOrEmpty(device.MacAddress))
                    {
                        if (0 == NetUtilities.CompareMacAddress(device.MacAddress, macAddress))
                        {
                            DiagnosticHelper.WriteLine(
                                "{0}: debug: GetDeviceByMAC( ... ) found by MAC: {1}",
                                DiagnosticHelper.CurrentLocation,
                                macAddress
                                );

                            return device;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up by the given device's UrnUuid. If that object is itself in the list, this can
        /// return the same reference, which AddDevice checks for.
        /// </summary>
        public Device GetDevice(
            Device device
            )
        {
            if (device == null) return null;

            lock (detectedDevices)
            {
                foreach (Device d in detectedDevices)
                {
                    if (d.SameDevice(device.UrnUuid))
                    {
                        DiagnosticHelper.WriteLine(
                            "{0}: debug: GetDevice( ... ) found by UUID: {1}",
                            DiagnosticHelper.CurrentLocation,
                            device.UrnUuid
                            );

                        return d;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a listed device whose DiscoveryData matches the given payload. The entry must have
        /// payload of the same runtime type, and then match by reference, by byte content for byte
        /// arrays, or through OnvifControl.CompareEndpointDiscoveryMetadata for Onvif discovery
        /// metadata. Payloads of any other type match only by reference.
        /// </summary>
        public Device                       GetDeviceByData(
            object                          discoveryData
            )
        {
            Device device = null;

            if (null != discoveryData)
            {
                // The runtime type is read once and used to skip entries holding payloads of
                // another type before any comparison is made.
                Type dataType = discoveryData.GetType();

                lock (detectedDevices)
                {
                    if (0 < detectedDevices.Count)
                    {
                        foreach (Device better in detectedDevices)
                        {
                            // Entries without discovery data cannot match any payload.
                            if (null == better.DiscoveryData) continue;
                            if (dataType != better.DiscoveryData.GetType()) continue;

                            // This is reference equality, because both operands are typed as
                            // object.
                            if (discoveryData == better.DiscoveryData)
                            {
                                device = better;
                                break;
                            }

                            // Two separate byte arrays with the same content count as the same
                            // discovery report.
                            if ((discoveryData is Byte[])
                            &&  (better.DiscoveryData is Byte[])
                            &&  0 == NetUtilities.CompareByteArray((Byte[])discoveryData, (Byte[])better.DiscoveryData))
                            {
                                device = better;
                                break;
                            } // if

                            // Onvif discovery metadata is compared by OnvifControl instead of by
                            // reference, so a fresh probe answer can match the stored one.
                            if ((discoveryData is System.ServiceModel.Discovery.EndpointDiscoveryMetadata)
                            &&  (better.DiscoveryData is System.ServiceModel.Discovery.EndpointDiscoveryMetadata)
                            &&  0 == OnvifControl.CompareEndpointDiscoveryMetadata(
                                        (discoveryData as System.ServiceModel.Discovery.EndpointDiscoveryMetadata),
                                        (better.DiscoveryData as System.ServiceModel.Discovery.EndpointDiscoveryMetadata)
                                        )
                            )
                            {
                                device = better;
                                break;
                            } // if

                        } // foreach

                    } // if
                } // lock
            } // if

            // Null when no entry matches, or when the payload itself is null.
            return device;
        } // GetDeviceByData

        /// <summary>
        /// Returns the list index of the first entry that existingDevice.SameDevice accepts, or -1.
        /// ReplaceExistingDevice uses this index to overwrite that slot.
        /// </summary>
        private int                         IndexExistingDevice(
            Device                          existingDevice
            )
        {
            lock (detectedDevices)
            {
                for (int n = 0; n < detectedDevices.Count; n++)
                {
                    Device d = detectedDevices[n];

                    // The test is made from the argument's side, so SameDevice of the argument
                    // decides the match.
                    if (!existingDevice.SameDevice(d)) continue;

                    return n;
                } // for
            } // lock

            return -1;
        } // IndexExistingDevice

        // Compare IP Address and MAC Address and 
        // Determine which device address to keep and which to ignore
        public bool                         ReplaceExistingDevice(
            Device                          existingDevice,
            Device                          incomingDevice
            )
        {
            // Decides which of two reports of one camera stays in the list. Different protocol
            // types are settled by PreferOnvifDevice. The same protocol is settled by IPv4 versus
            // IPv6 preference. It returns true when the incoming object takes the existing one's
            // slot, or when the UUID changed; it returns false when the existing object is kept.
            // Passing one object as both arguments logs an error and returns false.
            if (incomingDevice == existingDevice)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: ReplaceExistingDevice: SAME IN MEMORY DEVICE OBJECT",
                    DiagnosticHelper.CurrentLocation
                    );

                return false;
            }

            DiagnosticHelper.DetailedWriteLine(
                "{0}: debug: Existing Device: {1}",
                DiagnosticHelper.CurrentLocation,
                existingDevice
                );

            DiagnosticHelper.DetailedWriteLine(
                "{0}: debug: Incoming Device: {1}",
                 DiagnosticHelper.CurrentLocation,
                 incomingDevice
                 );

            // The index is read before either branch, so both the replace paths and the trace
            // lines refer to the existing object's slot.
            var index = IndexExistingDevice(existingDevice);

            // Cross-protocol case: exactly one of the two is a MelralinDevice.
            if (ProtocolMismatch(existingDevice, incomingDevice))
            {
                // Both branches of the following if assign preferOnvif again, so the value
                // computed here does not reach the test at 745.
                var preferOnvif = PreferOnvif;

                if (!SearchOnvif) { preferOnvif = false; }
                if (!SearchCgi) { preferOnvif = true; }

                // During a firmware upgrade, preferOnvif is set to match the incoming object's
                // type, so the test at 745 holds and the incoming object always replaces the
                // existing one.
                if (DeviceStatus.UpgradingFirmware == existingDevice.CurrentStatus)
                {
                    // if we are in the middle of upgrading the firmware, preference is for the incoming device
                    preferOnvif = incomingDevice is OnvifDevice;
                }
                else
                {
                    preferOnvif = PreferOnvifDevice(
                        existingDevice,
                        incomingDevice
                        );
                }

                // The incoming object wins when its type matches the preference. Example:
                // preferOnvif is true and the incoming object is an OnvifDevice, so it is
                // replaced. preferOnvif is false and the incoming object is not an OnvifDevice, so
                // it is also replaced.
                if (preferOnvif == (incomingDevice is OnvifDevice))
                {
                    DiagnosticHelper.DetailedWriteLine(
                        "{0}: debug: ReplaceExistingDevice( ... ) removing: {1} {2}; adding: {3} {4}",
                        DiagnosticHelper.CurrentLocation,
                        existingDevice.GetType().Name, existingDevice.IpAddress,
                        incomingDevice.GetType().Name, incomingDevice.IpAddress);

                    // When the new report has no security settings but the old one does, the old
                    // type, username and password are copied onto the new object. Otherwise,
                    // replacing the entry would lose credentials already known for this camera.
                    if (   ((int)incomingDevice.SecurityType == (int)DeviceSecurityType.None)
                        && ((int)existingDevice.SecurityType != (int)DeviceSecurityType.None)
                        )
                    {
                        if (existingDevice.SecurityType != incomingDevice.SecurityType)
                        {
                            Dbg.WarningTrace("SecurityType {0} ::= {1} on {2}", incomingDevice.SecurityType, existingDevice.SecurityType, incomingDevice);
                            incomingDevice.SecurityType = existingDevice.SecurityType;
                        }
                        if (existingDevice.Username != incomingDevice.Username)
                        {
                            Dbg.WarningTrace("Username {0} ::= {1} on {2}", incomingDevice.Username, existingDevice.Username, incomingDevice);
                            incomingDevice.Username = existingDevice.Username;
                        }
                        if (existingDevice.Password != incomingDevice.Password)
                        {
                            Dbg.WarningTrace("Password changed on {0}", incomingDevice);
                            incomingDevice.Password = existingDevice.Password;
                        }
                    }

                    // The status, flags and slot write all happen under one lock, so other threads
                    // see the new object only after it is fully set up.
                    lock (detectedDevices)
                    {
                        // A conflicted entry passes its status on unchanged; any other entry
                        // becomes Online on the new object.
                        if (!existingDevice.IsConflicted)
                        {
                            incomingDevice.CurrentStatus = DeviceStatus.Online;
                        }
                        else
                        {
                            incomingDevice.CurrentStatus = existingDevice.CurrentStatus;
                        }

                        // FoundOnLatestSearch and ReadyForDisplay are carried over, so the swap
                        // does not hide a device that was already shown. ReadyForDisplay is only
                        // ever raised here, never cleared.
                        incomingDevice.FoundOnLatestSearch = true;
                        if (existingDevice.ReadyForDisplay) { incomingDevice.ReadyForDisplay = true; }

                        incomingDevice.CommunicationSuccessful();
                        // Queued under the existing UUID, the one the outside code already knows.
                        OnvifControl.ItemNeedsUpdateOnRefresh(existingDevice.UrnUuid);

                        // Overwrites the existing object's slot in place instead of adding, so the
                        // list holds one entry for this camera.
                        detectedDevices[index] = incomingDevice;
                        DiagnosticHelper.DetailedWriteLine("[{0}] -= {1}, {2,-6}, {3} {4}",
                            index,
                            existingDevice.MacAddress, existingDevice.DeviceType, existingDevice.UrnUuid, existingDevice.IpAddress);
                        DiagnosticHelper.DetailedWriteLine("[{0}] += {1}, {2,-6}, {3} {4}",
                            index,
                            incomingDevice.MacAddress, incomingDevice.DeviceType, incomingDevice.UrnUuid, incomingDevice.IpAddress);
                    }

                    return true;
                } // if new device is better

                // Existing object retained. The incoming report is merged into it below instead of
                // being dropped.
                DiagnosticHelper.DetailedWriteLine(
                    "{0}: debug: ReplaceExistingDevice( ... ) retaining: {1} {2}; ignoring: {3} {4}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.GetType().Name, existingDevice.IpAddress,
                    incomingDevice.GetType().Name, incomingDevice.IpAddress);

                DiagnosticHelper.DetailedWriteLine(
                    "[{0}] == {1}, {2,-6}, {3} {4}",
                    index,
                    existingDevice.MacAddress, existingDevice.DeviceType, existingDevice.UrnUuid, existingDevice.IpAddress);

                DiagnosticHelper.DetailedWriteLine(
                    "[{0}] != {1}, {2,-6}, {3} {4}",
                    "?",
                    incomingDevice.MacAddress, incomingDevice.DeviceType, incomingDevice.UrnUuid, incomingDevice.IpAddress);

                // Merges the incoming fields into the retained object; see
                // UpdateExistingCrossProtocolDevice for the rules it applies.
                UpdateExistingCrossProtocolDevice(
                    existingDevice,
                    incomingDevice
                    );

                // False tells AddDevice that the list entry object did not change.
                return false;

            } // replace device of another type (i.e. NVT to OSCP)...

            // Now two cases IP related fail-over and IP assignment
            var existsIPv6 = NetUtilities.IsIPv6(existingDevice.IpAddress);
            // Same-protocol case. The choice rests on the address family of each object.
            var incomingIPv6 = NetUtilities.IsIPv6(incomingDevice.IpAddress);

            // By default PreferIPv6 decides which family wins.
            var preferIPv6 = PreferIPv6;

            // During an upgrade the incoming family wins, which makes the test below true.
            if (DeviceStatus.UpgradingFirmware == existingDevice.CurrentStatus)
            {
                // when upgrading, trust what the fresh HTTP tells us about the *new* IP address:
                preferIPv6 = incomingIPv6;
            }

            // The incoming family is the preferred one. Example: PreferIPv6 is true, existing is
            // IPv4 and incoming is IPv6; the else branch at 887 replaces the object. If incoming
            // were IPv4 instead, the outer else keeps the existing object.
            if (preferIPv6 == incomingIPv6)
            {
                // Same family on both sides: the existing object is updated in place instead of
                // replaced.
                if (existsIPv6 == incomingIPv6)
                {
                    DiagnosticHelper.DetailedWriteLine(
                        "{0}: debug: ReplaceExistingDevice( ... ) retaining: {1} {2} => {3}; updating: {4} {5} => {6}",
                        DiagnosticHelper.CurrentLocation,
                        existsIPv6 ? "IPv6" : "IPv4", existingDevice.UrnUuid, existingDevice.IpAddress,
                        incomingIPv6 ? "IPv6" : "IPv4", incomingDevice.UrnUuid, incomingDevice.IpAddress
                        );

                    // there may be an IP Address change *before* the UUID is swapped
                    // this means we need to update everything 'Onvif' about this camera
                    // since we are not creating a new Onvif.DeviceEndpointClient connection

                    if (!existingDevice.UrnUuid.Equals(incomingDevice.UrnUuid, StringComparison.OrdinalIgnoreCase))
                    {
                        // A UUID that differs, ignoring case, for the same listed slot is logged
                        // here. The method then returns true, so callers learn of the change.
                        DiagnosticHelper.WriteLine(
                            "{0}: warning: ReplaceExistingDevice( ... ) urn Changed:\n\t.old {1} {2} {3}\n\t.new {4} {5} {6}",
                             DiagnosticHelper.CurrentLocation,
                             existsIPv6 ? "IPv6" : "IPv4",
                             existingDevice.UrnUuid,
                             existingDevice.IpAddress,
                             incomingIPv6 ? "IPv6" : "IPv4",
                             incomingDevice.UrnUuid,
                             incomingDevice.IpAddress
                             );

                        // Merges the incoming fields into the existing object.
                        // UpdateExistingDevice logs the UUID mismatch again but still copies the
                        // fields.
                        UpdateExistingDevice(
                            existingDevice,
                            incomingDevice
                            );

                        return true;
                    }
                    else
                    {
                        // Same UUID and same family: only the fields are refreshed, so false is
                        // returned.
                        UpdateExistingDevice(
                            existingDevice,
                            incomingDevice
                            );

                        return false;
                    }
                }
                else
                {
                    // The families differ and the incoming one is preferred, so the incoming
                    // object replaces the existing entry.
                    DiagnosticHelper.DetailedWriteLine(
                        "{0}: debug: ReplaceExistingDevice( ... ) removing: {1} {2} => {3}; adding: {4} {5} => {6}",
                        DiagnosticHelper.CurrentLocation,
                        existsIPv6 ? "IPv6" : "IPv4", existingDevice.UrnUuid, existingDevice.IpAddress,
                        incomingIPv6 ? "IPv6" : "IPv4", incomingDevice.UrnUuid, incomingDevice.IpAddress
                        );

                    // As in the cross-protocol rule, if the new report carries no security but the
                    // old one does, the old credentials are copied onto the new object. That old
                    // object is dropped from the list a few lines later.
                    if (   ((int)incomingDevice.SecurityType == (int)DeviceSecurityType.None)
                        && ((int)existingDevice.SecurityType != (int)DeviceSecurityType.None)
                        )
                    {
                        if (existingDevice.SecurityType != incomingDevice.SecurityType)
                        {
                            Dbg.WarningTrace("SecurityType {0} ::= {1} on {2}", incomingDevice.SecurityType, existingDevice.SecurityType, incomingDevice);
                            incomingDevice.SecurityType = existingDevice.SecurityType;
                        }
                        if (existingDevice.Username != incomingDevice.Username)
                        {
                            Dbg.WarningTrace("Username {0} ::= {1} on {2}", incomingDevice.Username, existingDevice.Username, incomingDevice);
                            incomingDevice.Username = existingDevice.Username;
                        }
                        if (existingDevice.Password != incomingDevice.Password)
                        {
                            Dbg.WarningTrace("Password changed on {0}", incomingDevice);
                            incomingDevice.Password = existingDevice.Password;
                        }
                    }

                    // Unlike the cross-protocol path, a device in the middle of a firmware upgrade
                    // also passes its status on here instead of becoming Online.
                    lock (detectedDevices)
                    {
                        if (!existingDevice.IsConflicted && !(existingDevice.CurrentStatus == DeviceStatus.UpgradingFirmware))
                        {
                            incomingDevice.CurrentStatus = DeviceStatus.Online;
                        }
                        else
                        {
                            incomingDevice.CurrentStatus = existingDevice.CurrentStatus;
                        }

                        incomingDevice.FoundOnLatestSearch = true;
                        OnvifControl.ItemNeedsUpdateOnRefresh(existingDevice.UrnUuid);
                        if (existingDevice.ReadyForDisplay) { incomingDevice.ReadyForDisplay = true; }

                        incomingDevice.CommunicationSuccessful();

                        // Same in-place slot swap as in the cross-protocol path.
                        detectedDevices[index] = incomingDevice;
                        DiagnosticHelper.DetailedWriteLine("[{0}] -= {1}, {2,-6}, {3} {4}",
                            index,
                            existingDevice.MacAddress, existingDevice.DeviceType, existingDevice.UrnUuid, existingDevice.IpAddress);
                        DiagnosticHelper.DetailedWriteLine("[{0}] += {1}, {2,-6}, {3} {4}",
                            index,
                            incomingDevice.MacAddress, incomingDevice.DeviceType, incomingDevice.UrnUuid, incomingDevice.IpAddress);
                    }

                    // True, because the list now holds a different object for this camera.
                    return true;
                }
            }
            else
            {
                // The incoming family is not preferred. The existing object stays, and the
                // incoming report is not merged.
                DiagnosticHelper.DetailedWriteLine(
                    "{0}: debug: ReplaceExistingDevice( ... ) retaining: {1} {2}; ignoring: {3} {4}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.GetType().Name, existingDevice.IpAddress,
                    incomingDevice.GetType().Name, incomingDevice.IpAddress);

                DiagnosticHelper.DetailedWriteLine(
                    "[{0}] == {1}, {2,-6}, {3} {4}",
                    index,
                    existingDevice.MacAddress, existingDevice.DeviceType, existingDevice.UrnUuid, existingDevice.IpAddress);

                DiagnosticHelper.DetailedWriteLine(
                    "[{0}] != {1}, {2,-6}, {3} {4}",
                    "?",
                    incomingDevice.MacAddress, incomingDevice.DeviceType, incomingDevice.UrnUuid, incomingDevice.IpAddress);

                // Although nothing is copied, the existing object still has
                // CommunicationSuccessful called on it, since a fresh report of it arrived.
                existingDevice.CommunicationSuccessful();

                // False, because the list entry is unchanged.
                return false;
            }
        }

        // Same MAC Address with different ip addresses
        public void                         UpdateExistingCrossProtocolDevice(
            Device                          existingDevice,
            Device                          incomingDevice
            )
        {
            // Merges a report from the other protocol into the object that stays in the list. The
            // existing object is only changed when the incoming address family is acceptable and
            // both MACs match.
            if (existingDevice == null)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: UpdateExistingDevice( null, ... )",
                    DiagnosticHelper.CurrentLocation
                    );

                return;
            }
            if (incomingDevice == null)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: UpdateExistingDevice( ..., null )",
                    DiagnosticHelper.CurrentLocation
                    );

                return;
            }

            // One object passed as both sides is logged in full, gets CommunicationSuccessful, and
            // nothing is copied.
            if (incomingDevice == existingDevice)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: UpdateExistingCrossProtocolDevice: SAME IN MEMORY DEVICE OBJECT: Different protocol!",
                    DiagnosticHelper.CurrentLocation);

                DiagnosticHelper.WriteLine(
                    "{0}: error: existing: {1}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice);

                DiagnosticHelper.WriteLine(
                    "{0}: error: incoming: {1}",
                    DiagnosticHelper.CurrentLocation,
                    incomingDevice);

                existingDevice.CommunicationSuccessful();

                return;
            }

            // Now two cases IP related fail-over and IP assignment
            if (NetUtilities.IsIPv6(existingDevice.IpAddress) == true
                && NetUtilities.IsIPv6(incomingDevice.IpAddress) == false
                && PreferIPv6 == true)
            {
                // Keeps an IPv6 entry and ignores an IPv4 report while IPv6 is preferred.
                DiagnosticHelper.DetailedWriteLine("{0}: debug: UpdateExistingDevice( {1}, ... ) keep={2}. ignore={3}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    existingDevice.IpAddress,
                    incomingDevice.IpAddress);

                return;
            }
            // The mirror case: keeps an IPv4 entry and ignores an IPv6 report while IPv4 is
            // preferred.
            if (NetUtilities.IsIPv6(existingDevice.IpAddress) == false
                && NetUtilities.IsIPv6(incomingDevice.IpAddress) == true
                && PreferIPv6 == false)
            {
                DiagnosticHelper.DetailedWriteLine(
                    "{0}: debug: UpdateExistingDevice( {1}, ... ) keep={2}. ignore={3}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    existingDevice.IpAddress,
                    incomingDevice.IpAddress);

                return;
            }
            // A changed address is only logged here; the actual update happens at 1076 through
            // UpdateStringIfReasonable.
            if (NetUtilities.CompareIPAddress(existingDevice.IpAddress, incomingDevice.IpAddress) != 0)
            {
                DiagnosticHelper.DetailedWriteLine(
                    "{0}: warning: UpdateExistingDevice( {1}, ... ) old={2}. new={3}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    existingDevice.IpAddress,
                    incomingDevice.IpAddress);
            }
            // The cross-protocol merge requires the same MAC. A mismatch logs an error and returns
            // before any field is touched.
            if (NetUtilities.CompareMacAddress(existingDevice.MacAddress, incomingDevice.MacAddress) != 0)
            {
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: error: UpdateExistingDevice( {1}, {2} )",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.MacAddress,
                    incomingDevice.MacAddress
                    );

                return;
            }

            // Reached only once the family and MAC tests pass; any earlier return leaves this call
            // out.
            existingDevice.CommunicationSuccessful();

            // Update all fields oh existing device
            if ((int)incomingDevice.SecurityType != (int)DeviceSecurityType.None)
            {
                // Credentials follow the incoming report only when it carries a security type. A
                // report with no security leaves the existing credentials in place.
                existingDevice.SecurityType = incomingDevice.SecurityType;
                existingDevice.Username = incomingDevice.Username;
                existingDevice.Password = incomingDevice.Password;
            }

            // Marks the retained object as seen in the current search, because the report it
            // absorbed was found in that search.
            existingDevice.FoundOnLatestSearch = true;

            // UpdateStringIfReasonable keeps the old address when the report's address is empty,
            // so a partial report does not blank the entry.
            existingDevice.IpAddress = UpdateStringIfReasonable(
                existingDevice.IpAddress,
                incomingDevice.IpAddress,
                "IpAddress"
                );
            existingDevice.DeviceName = UpdateStringIfReasonable(
                existingDevice.DeviceName,
                incomingDevice.DeviceName,
                "DeviceName"
                );
            // The NIC address is taken from the report only when the report is visible from its
            // NIC and the existing entry is not.
            if (!existingDevice.IsVisibleFromNic && incomingDevice.IsVisibleFromNic)
            {
            existingDevice.ForceSubnetIpAddress = UpdateStringIfReasonable(
                existingDevice.SubnetIpAddress,
                incomingDevice.SubnetIpAddress,
                "SubnetIpAddress"
                );
            }
            // Follows the same rule as the other text fields: an empty incoming value keeps the
            // existing one.
            existingDevice.Hostname = UpdateStringIfReasonable(
                existingDevice.Hostname,
                incomingDevice.Hostname,
                "Hostname"
                );

            // The identity fields are merged only when the report names a manufacturer, so reports
            // without identity data leave these fields untouched.
            if (!string.IsNullOrEmpty(incomingDevice.Manufacturer))
            {
                // Devices coming from web server are more accurate
                var preferExisting = DeviceType.Onvif == existingDevice.DeviceType;

                // With preferExisting set, any non-empty existing value wins. Example: an
                // Onvif-typed existing entry with Model "A" keeps "A" against an incoming "B". An
                // empty existing Model still takes "B".
                existingDevice.Manufacturer = UpdateStringIfReasonable(
                    existingDevice.Manufacturer,
                    incomingDevice.Manufacturer,
                    "Manufacturer",
                    preferExisting
                    );
                existingDevice.Model = UpdateStringIfReasonable(
                    existingDevice.Model,
                    incomingDevice.Model,
                    "Model",
                    preferExisting
                    );
                existingDevice.HardwareID = UpdateStringIfReasonable(
                    existingDevice.HardwareID,
                    incomingDevice.HardwareID,
                    "HardwareID",
                    preferExisting
                    );
                existingDevice.SerialNumber = UpdateStringIfReasonable(
                    existingDevice.SerialNumber,
                    incomingDevice.SerialNumber,
                    "SerialNumber",
                    preferExisting
                    );
                existingDevice.FirmwareVersion = UpdateStringIfReasonable(
                    existingDevice.FirmwareVersion,
                    incomingDevice.FirmwareVersion,
                    "FirmwareVersion",
                    preferExisting
                    );
            }

            // Time settings are copied as a group and only when the report knows its NTP state, so
            // a partial report does not mix old and new values.
            if (incomingDevice.TimeUsesNtp != BooleanFlag.Unknown)
            {
                existingDevice.TimeUsesDst = incomingDevice.TimeUsesDst;
                existingDevice.TimeUsesNtp = incomingDevice.TimeUsesNtp;
                existingDevice.TimeZoneInfo = incomingDevice.TimeZoneInfo;
                existingDevice.UtcTime = incomingDevice.UtcTime;
                existingDevice.TimeOffset = incomingDevice.TimeOffset;
                existingDevice.NtpUsesDhcp = incomingDevice.NtpUsesDhcp;
            }

            // Network settings, including SnapshotUri, are copied as a group and only when the
            // report knows its DHCP state. This includes empty values.
            if (incomingDevice.UsesDhcp != BooleanFlag.Unknown)
            {
                existingDevice.UsesDhcp = incomingDevice.UsesDhcp;
                existingDevice.DnsUsesDhcp = incomingDevice.DnsUsesDhcp;
                existingDevice.DnsIpAddress = incomingDevice.DnsIpAddress;
                existingDevice.DefaultGateway = incomingDevice.DefaultGateway;
                existingDevice.UsesDhcp = incomingDevice.UsesDhcp;
                existingDevice.SnapshotUri = incomingDevice.SnapshotUri;
                existingDevice.DhcpSupported = incomingDevice.DhcpSupported;
            }

            // A null snapshot in the report leaves the stored snapshot in place.
            if (incomingDevice.Snapshot != null)
                existingDevice.Snapshot = incomingDevice.Snapshot;

            // Loops over a snapshot copy of the incoming pairs, so changes to that collection
            // while SetCapability runs do not disturb the loop. Keys present only on the existing
            // object are left alone.
            foreach (var pair in new List<KeyValuePair<string, string>>(incomingDevice.Capabilities))
            {
                existingDevice.SetCapability(pair.Key, pair.Value);
            }

            // incoming updated protocol overwrites older protocol security information
            if ((int)incomingDevice.SecurityType != (int)DeviceSecurityType.None)
            {
                // Each difference is logged before it is overwritten. The password value itself is
                // not written to the trace.
                if (existingDevice.SecurityType != incomingDevice.SecurityType)
                {
                    Dbg.WarningTrace("SecurityType {0} ::= {1} on {2}", existingDevice.SecurityType, incomingDevice.SecurityType, existingDevice);
                    existingDevice.SecurityType = incomingDevice.SecurityType;
                }
                if (existingDevice.Username != incomingDevice.Username)
                {
                    Dbg.WarningTrace("Username {0} ::= {1} on {2}", existingDevice.Username, incomingDevice.Username, existingDevice);
                    existingDevice.Username = incomingDevice.Username;
                }
                if (existingDevice.Password != incomingDevice.Password)
                {
                    Dbg.WarningTrace("Password changed on {0}", existingDevice);
                    existingDevice.Password = incomingDevice.Password;
                }
            }
        } // UpdateExistingCrossProtocolDevice

        // Same Protocol with different IP address (i.e. static vs. DHCP)
        public void UpdateExistingDevice(
            Device                          existingDevice,
            Device                          incomingDevice
            )
        {
            // Merges a same-protocol report into the object that stays in the list. Unlike the
            // cross-protocol merge, a different UUID is only logged and does not stop the copy.
            // The MAC is merged as well, ReadyForDisplay is carried over, Onvif service addresses
            // are refreshed, and a missing snapshot URI is fetched in the background.
            if (existingDevice == null)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: UpdateExistingDevice( null, ... )",
                    DiagnosticHelper.CurrentLocation
                    );

                return;
            }
            if (incomingDevice == null)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: UpdateExistingDevice( ..., null )",
                    DiagnosticHelper.CurrentLocation
                    );

                return;
            }

            // One object passed as both sides gets CommunicationSuccessful and nothing else, since
            // there is nothing to copy.
            if (incomingDevice == existingDevice)
            {
                DiagnosticHelper.WriteLine(
                    "{0}: error: UpdateExistingDevice: SAME IN MEMORY DEVICE OBJECT",
                    DiagnosticHelper.CurrentLocation
                    );

                existingDevice.CommunicationSuccessful();
                return;
            }

            // Now two cases IP related fail-over and IP assignment
            if (NetUtilities.IsIPv6(existingDevice.IpAddress) == true
                && NetUtilities.IsIPv6(incomingDevice.IpAddress) == false
                && PreferIPv6 == true)
            {
                // Same family guard as the cross-protocol merge: an IPv4 report does not overwrite
                // an IPv6 entry while IPv6 is preferred.
                DiagnosticHelper.DetailedWriteLine("{0}: debug: UpdateExistingDevice( {1}, ... ) keep={2}. ignore={3}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    existingDevice.IpAddress,
                    incomingDevice.IpAddress);

                return;
            }
            // Mirror case for IPv4 preference.
            if (NetUtilities.IsIPv6(existingDevice.IpAddress) == false
                && NetUtilities.IsIPv6(incomingDevice.IpAddress) == true
                && PreferIPv6 == false)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: UpdateExistingDevice( {1}, ... ) keep={2}. ignore={3}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    existingDevice.IpAddress,
                    incomingDevice.IpAddress);

                return;
            }
            // Only logged. The address is changed by the UpdateStringIfReasonable call that
            // follows.
            if (NetUtilities.CompareIPAddress(existingDevice.IpAddress, incomingDevice.IpAddress) != 0)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: warning: UpdateExistingDevice( {1}, ... ) old={2}. new={3}",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    existingDevice.IpAddress,
                    incomingDevice.IpAddress);
            }
            // A UUID mismatch is logged at the always-on level, but the merge continues;
            // ReplaceExistingDevice relies on this when a camera's UUID changes.
            if (!existingDevice.SameDevice(incomingDevice.UrnUuid))
            {
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: error: UpdateExistingDevice( {1}, {2} )",
                    DiagnosticHelper.CurrentLocation,
                    existingDevice.UrnUuid,
                    incomingDevice.UrnUuid
                    );
            }

            // Reached by every report that gets past the family guards, whether or not any field
            // changes.
            existingDevice.CommunicationSuccessful();
            existingDevice.FoundOnLatestSearch = true;
            // ReadyForDisplay is only raised by a report, never cleared.
            if (incomingDevice.ReadyForDisplay) { existingDevice.ReadyForDisplay = true; }

            // Update all fields oh existing device
            existingDevice.IpAddress = UpdateStringIfReasonable(
                existingDevice.IpAddress,
                incomingDevice.IpAddress,
                "IpAddress"
                );
            // Each text field keeps its old value when the report leaves it empty or unchanged.
            existingDevice.DeviceName = UpdateStringIfReasonable(
                existingDevice.DeviceName,
                incomingDevice.DeviceName,
                "DeviceName"
                );
            // The NIC address is taken only when the report is visible from its NIC and the entry
            // is not.
            if (!existingDevice.IsVisibleFromNic && incomingDevice.IsVisibleFromNic)
            {
            existingDevice.ForceSubnetIpAddress = UpdateStringIfReasonable(
                existingDevice.SubnetIpAddress,
                incomingDevice.SubnetIpAddress,
                "SubnetIpAddress"
                );
            }
            existingDevice.Hostname = UpdateStringIfReasonable(
                existingDevice.Hostname,
                incomingDevice.Hostname,
                "Hostname"
                );

            // The MAC is merged here, which the cross-protocol merge does not do, because there a
            // MAC mismatch aborts instead.
            existingDevice.MacAddress = UpdateStringIfReasonable(
                existingDevice.MacAddress,
                incomingDevice.MacAddress,
                "MacAddress"
                );
            // Without preferExisting, any non-empty incoming identity value replaces the existing
            // one.
            if (!string.IsNullOrEmpty(incomingDevice.Manufacturer))
            {
                existingDevice.Manufacturer = UpdateStringIfReasonable(
                    existingDevice.Manufacturer,
                    incomingDevice.Manufacturer,
                    "Manufacturer"
                    );
                existingDevice.Model = UpdateStringIfReasonable(
                    existingDevice.Model,
                    incomingDevice.Model,
                    "Model"
                    );
                existingDevice.HardwareID = UpdateStringIfReasonable(
                    existingDevice.HardwareID,
                    incomingDevice.HardwareID,
                    "HardwareID"
                    );
                existingDevice.SerialNumber = UpdateStringIfReasonable(
                    existingDevice.SerialNumber,
                    incomingDevice.SerialNumber,
                    "SerialNumber"
                    );
                existingDevice.FirmwareVersion = UpdateStringIfReasonable(
                    existingDevice.FirmwareVersion,
                    incomingDevice.FirmwareVersion,
                    "FirmwareVersion"
                    );
            }

            // Time settings are copied as a group, and only when the report knows its NTP state.
            if (incomingDevice.TimeUsesNtp != BooleanFlag.Unknown)
            {
                existingDevice.TimeUsesDst = incomingDevice.TimeUsesDst;
                existingDevice.TimeUsesNtp = incomingDevice.TimeUsesNtp;
                existingDevice.TimeZoneInfo = incomingDevice.TimeZoneInfo;
                existingDevice.UtcTime = incomingDevice.UtcTime;
                existingDevice.TimeOffset = incomingDevice.TimeOffset;
                existingDevice.NtpUsesDhcp = incomingDevice.NtpUsesDhcp;
            }

            // Network settings are copied as a group, and only when the report knows its DHCP
            // state. This can set SnapshotUri to an empty value, which the task below then
            // refills.
            if (incomingDevice.UsesDhcp != BooleanFlag.Unknown)
            {
                existingDevice.UsesDhcp = incomingDevice.UsesDhcp;
                existingDevice.DnsUsesDhcp = incomingDevice.DnsUsesDhcp;
                existingDevice.DnsIpAddress = incomingDevice.DnsIpAddress;
                existingDevice.DefaultGateway = incomingDevice.DefaultGateway;
                existingDevice.UsesDhcp = incomingDevice.UsesDhcp;
                existingDevice.SnapshotUri = incomingDevice.SnapshotUri;
                existingDevice.DhcpSupported = incomingDevice.DhcpSupported;
            }

            // A null snapshot leaves the stored one in place.
            if (incomingDevice.Snapshot != null) existingDevice.Snapshot = incomingDevice.Snapshot;

            // The Onvif-only fields are merged only when both objects report DeviceType Onvif.
            if (DeviceType.Onvif == incomingDevice.DeviceType && DeviceType.Onvif == existingDevice.DeviceType)
            {
                var _existingOnvifDevice = existingDevice as OnvifDevice;
                var _incomingOnvifDevice = incomingDevice as OnvifDevice;

                // MetaData is replaced outright, without the empty-value rule the strings use, so
                // a report without metadata clears it.
                _existingOnvifDevice.MetaData = _incomingOnvifDevice.MetaData;
                // Service addresses follow the usual rule, so a report missing one keeps the
                // stored address.
                _existingOnvifDevice.NetworkIfToken = UpdateStringIfReasonable(
                    _existingOnvifDevice.NetworkIfToken,
                    _incomingOnvifDevice.NetworkIfToken,
                    "NetworkIfToken"
                    );
                _existingOnvifDevice.OnvifXAddress = UpdateStringIfReasonable(
                    _existingOnvifDevice.OnvifXAddress,
                    _incomingOnvifDevice.OnvifXAddress,
                    "OnvifXAddress"
                    );
                _existingOnvifDevice.DevMgmtServiceAddress = UpdateStringIfReasonable(
                    _existingOnvifDevice.DevMgmtServiceAddress,
                    _incomingOnvifDevice.DevMgmtServiceAddress,
                    "DevMgmtServiceAddress"
                    );
                _existingOnvifDevice.PtzServiceAddress = UpdateStringIfReasonable(
                    _existingOnvifDevice.PtzServiceAddress,
                    _incomingOnvifDevice.PtzServiceAddress,
                    "PtzServiceAddress"
                    );
                _existingOnvifDevice.MediaServiceAddress = UpdateStringIfReasonable(
                    _existingOnvifDevice.MediaServiceAddress,
                    _incomingOnvifDevice.MediaServiceAddress,
                    "MediaServiceAddress"
                    );
                _existingOnvifDevice.OnvifSecureXAddress = UpdateStringIfReasonable(
                    _existingOnvifDevice.OnvifSecureXAddress,
                    _incomingOnvifDevice.OnvifSecureXAddress,
                    "OnvifSecureXAddress"
                    );

                // The scope text follows the same keep-if-empty rule.
                _existingOnvifDevice.Scope = UpdateStringIfReasonable(
                    _existingOnvifDevice.Scope,
                    _incomingOnvifDevice.Scope,
                    "Scope"
                    );

                // Keeps the chosen media profile unless the report names a different, non-empty
                // one.
                _existingOnvifDevice.DefaultMediaProfile = UpdateStringIfReasonable(
                    _existingOnvifDevice.DefaultMediaProfile,
                    _incomingOnvifDevice.DefaultMediaProfile,
                    "DefaultMediaProfile"
                    );
                // The snapshot URI is fetched on a thread-pool task, so this merge returns without
                // waiting for the camera. The task writes straight to the existing object once the
                // call completes.
                Task.Factory.StartNew(
                    () =>
                    {
                        // The emptiness test runs when the task starts, not when it is queued, so
                        // a URI set in the meantime prevents the fetch.
                        if (string.IsNullOrEmpty(_existingOnvifDevice.SnapshotUri))
                        {
                        // The timing wrapper covers only the remote call, so its figure reflects
                        // the camera round trip.
                        using (new TimeThis("GetUpdatedSnapshotUri( {0} )", _existingOnvifDevice))
                        {
                            _existingOnvifDevice.SnapshotUri = DeviceControl.InstanceOnvif.GetUpdatedSnapshotUri(
                                _existingOnvifDevice);
                        } // TimeThis
                    }
                    }
                    );
            }

            // Capabilities are merged from a copy of the incoming pairs, so only keys present in
            // the report are changed.
            foreach (var pair in new List<KeyValuePair<string, string>>(incomingDevice.Capabilities))
            {
                existingDevice.SetCapability(pair.Key, pair.Value);
            }

            // incoming updated protocol overwrites older protocol security information
            if ((int)incomingDevice.SecurityType != (int)DeviceSecurityType.None)
            {
                // When the report carries security, it overwrites each differing credential and
                // logs the change without showing the password.
                if (existingDevice.SecurityType != incomingDevice.SecurityType)
                {
                    Dbg.WarningTrace("SecurityType {0} ::= {1} on {2}", existingDevice.SecurityType, incomingDevice.SecurityType, existingDevice);
                    existingDevice.SecurityType = incomingDevice.SecurityType;
                }
                if (existingDevice.Username != incomingDevice.Username)
                {
                    Dbg.WarningTrace("Username {0} ::= {1} on {2}", existingDevice.Username, incomingDevice.Username, existingDevice);
                    existingDevice.Username = incomingDevice.Username;
                }
                if (existingDevice.Password != incomingDevice.Password)
                {
                    Dbg.WarningTrace("Password changed on {0}", existingDevice);
                    existingDevice.Password = incomingDevice.Password;
                }
            }
        }

        /// <summary>
        /// Picks the value to store for one text field. A non-empty existing value wins when
        /// preferExisting is set. Otherwise an equal or empty incoming value keeps the existing
        /// one, and anything else takes the incoming value. Example: ("cam1","") gives "cam1",
        /// ("","cam2") gives "cam2", and ("A","B",preferExisting) gives "A".
        /// </summary>
        private string UpdateStringIfReasonable(
            string existingValue,
            string newValue,
            string name,
            bool preferExisting = false
            )
        {
            // The preference applies only when there is something to keep, so an empty existing
            // value can still be filled from the report.
            if (preferExisting && !string.IsNullOrEmpty(existingValue))
            {
                return existingValue;
            }
            // string.Compare returns 0 for two nulls, and for a null against a null, so identical
            // values and matching nulls both return early.
            if (string.Compare(existingValue, newValue) == 0)
            {
                return existingValue;
            }
            // An empty report value never wipes stored data.
            if (string.IsNullOrEmpty(newValue))
            {
                return existingValue;
            }

            // The name argument is not used in the choice itself.
            return newValue;

        } // UpdateStringIfReasonable

        /// <summary>
        /// Merges one discovery report into the list by trying four matches in turn: same payload
        /// at the same addresses, same UUID, same MAC, then none. The first that applies decides
        /// the path. It returns true only when ReplaceExistingDevice reports a swap or UUID change;
        /// refreshing an entry and appending a new one both return false.
        /// </summary>
        public bool AddDevice(
            Device                          device
            )
        {
            // Logged with "?" before matching and with "!" at 1614 once the device is about to be
            // appended.
            DiagnosticHelper.DetailedWriteLine("{0}: debug: AddDevice: ? {1}",
                DiagnosticHelper.CurrentLocation,
                device
                );

            // defensive, in debugging/forensics:
            if (device == null)
            {
                // A null report is logged and rejected before any lookup, because every later step
                // reads its fields.
                Dbg.ErrorTrace("( null )");
                return false;
            }

            // first, make sure that the one object most like this one doesn't already exist:
            var conflicted = GetDeviceByData(device.DiscoveryData);

            // if the IP addresses match already, that's sufficient:
            if (conflicted != null
            &&  0 == NetUtilities.CompareIPAddress(device.IpAddress,     conflicted.IpAddress)
            &&  0 == NetUtilities.CompareIPAddress(device.SubnetIpAddress, conflicted.SubnetIpAddress)
            )
            {
                // The same payload seen again at the same IP on the same NIC is treated as a
                // repeat, so only the stored entry's status and flags are refreshed.
                Dbg.DebugTrace("same DiscoveryData: {0}", conflicted);

                // A stored entry that is conflicted or upgrading keeps its status unchanged.
                if (!conflicted.IsConflicted && conflicted.CurrentStatus != DeviceStatus.UpgradingFirmware)
                {
                    conflicted.CurrentStatus = device.IsConflicted ? device.CurrentStatus : DeviceStatus.Online; // a conflict found by this search is kept
                }
                // Keeps the entry from being treated as missing by code that checks this flag
                // after a search.
                conflicted.FoundOnLatestSearch = true;
                // Display readiness is only raised here, never cleared by a repeat report.
                if (device.ReadyForDisplay) { conflicted.ReadyForDisplay = true; }

                // Nothing was added or swapped.
                return false;
            }

            // GetDevice is based on UUID, which is expected to be distinct:
            var existingDevice = GetDevice(device.UrnUuid);

            // this will only be not-null when:
            //          o) Somehow the new device is already in the list *itself* (didn't copy)
            if (existingDevice != null && Object.ReferenceEquals(existingDevice, device))
            {
                // The very object being added is already listed. It is refreshed and nothing is
                // inserted, so the list does not hold one object twice.
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: error: new Device object is already in old device list by UrnUuid!",
                    DiagnosticHelper.CurrentLocation
                    );

                DiagnosticHelper.DetailedWriteLine(string.Format("warning: repeat  : {0}", device.UrnUuid));
                DiagnosticHelper.DetailedWriteLine(string.Format(".Existing : {0}", existingDevice));
                DiagnosticHelper.DetailedWriteLine(string.Format(".Incoming : {0}", device));

                // The duplicate call still counts as contact with the device.
                existingDevice.CommunicationSuccessful();

                if (device.ReadyForDisplay)
                {
                    existingDevice.ReadyForDisplay = true;
                }

                // No change to the list membership.
                return false;
            }
            
            // these will only be not-null when:
            //          o) Existing Object doesn't know that the new Device exists in a better context
            if (existingDevice != null)
            { 
                // Same Melralin-ness on both sides means the same protocol family, so the report
                // is merged into the existing object and the list entry stays the same object.
                if ((existingDevice is MelralinDevice) == (device is MelralinDevice))
                {
                    // TimeThis wraps the merge so its duration is recorded along with both
                    // devices.
                    using (new TimeThis(
                        "UpdateExistingDevice( {0}, {1} )",
                        existingDevice,
                        device))
                    {
                        UpdateExistingDevice(
                            existingDevice,
                            device
                            );
                    }

                    // An in-place merge is reported as no change in membership.
                    return false;
                }

                // A UUID match across protocols goes to ReplaceExistingDevice, which may swap the
                // listed object.
                DiagnosticHelper.DetailedWriteLine(
                    "{0}: warning: updated record for MAC: {1}",
                    DiagnosticHelper.CurrentLocation,
                    device.MacAddress
                    );

                // Carries ReplaceExistingDevice's result back to the caller.
                bool returnValue = false;
                
                using (new TimeThis(
                    "ReplaceExistingDevice( {0}, {1} )",
                    existingDevice,
                    device))
                {
                    // True here means the incoming object took the slot, or the UUID changed.
                    returnValue = ReplaceExistingDevice(
                        existingDevice,
                        device
                        );
                }
                // The result of the cross-protocol decision.
                return returnValue;
            }

            // The MAC lookup catches a camera whose UUID differs between protocols but whose
            // hardware address is the same.
            Device copyExistingDevice = null;
            // check to ensure non-Onvif device is in device list
            //     in this case go for the last known device
            copyExistingDevice = GetDeviceByMAC(device.MacAddress);

            // The object being added is already listed under its MAC. It is refreshed, and nothing
            // else is done.
            if (copyExistingDevice != null && Object.ReferenceEquals(copyExistingDevice, device))
            {
                DiagnosticHelper.AlwaysWriteLine(
                    "{0}: error: new Device object is already in old device list by MACAddress!",
                    DiagnosticHelper.CurrentLocation
                    );

                DiagnosticHelper.DetailedWriteLine(string.Format("warning: repeat  : {0}", device.UrnUuid));
                DiagnosticHelper.DetailedWriteLine(string.Format(".Existing : {0}", copyExistingDevice));
                DiagnosticHelper.DetailedWriteLine(string.Format(".Incoming : {0}", device));

                copyExistingDevice.CommunicationSuccessful();

                return false;
            }

            // check MAC Address to ensure Onvif device is not in device list
            if (copyExistingDevice != null)
            {
                // A MAC match is settled by ReplaceExistingDevice, the same way as a
                // cross-protocol UUID match.
                DiagnosticHelper.DetailedWriteLine(
                    "{0}: debug: updated record for MAC: {1}",
                     DiagnosticHelper.CurrentLocation,
                     device.MacAddress
                     );

                bool returnValue = false;

                using (new TimeThis(
                    "ReplaceExistingDevice( {0}, {1} )",
                    copyExistingDevice,
                    device))
                {
                    // Covers both protocol types. ReplaceExistingDevice chooses its branch with
                    // ProtocolMismatch.
                    returnValue = ReplaceExistingDevice(
                        copyExistingDevice,
                        device
                        );
                }
                return returnValue;
            }

            // No match by payload, UUID or MAC was found, so the device is new to the list.
            DiagnosticHelper.DetailedWriteLine(
                "{0}: debug: AddDevice: ! {1}",
                DiagnosticHelper.CurrentLocation,
                device
                );
            
            // append to the set, regardless of conflicts with: UUID, DiscoveryData, MAC, IP
            lock (detectedDevices)
            {
                // A MAC match found at this point is only logged. The device is still appended
                // below.
                if (detectedDevices.Any(X => 0 == NetUtilities.CompareMacAddress(X.MacAddress, device.MacAddress)))
                {
                    DiagnosticHelper.AlwaysWriteLine(
                        "{0}: error: duplicate MAC in AddDevice: {1}",
                        DiagnosticHelper.CurrentLocation,
                        device
                        );
                }

                DiagnosticHelper.DetailedWriteLine("[{0}] += {1}, {2,-6}, {3} {4}",
                    detectedDevices.Count,
                    device.MacAddress, device.DeviceType, device.UrnUuid, device.IpAddress);
                // Appended at the end, so its index is the Count logged just above.
                detectedDevices.Add(device);
            }

            // Appending is reported as false, the same as a refresh; only replacements report
            // true.
            return false;
        }

        /// <summary>
        /// Removes each given object from the list and tells OnvifControl to drop its UUID. The
        /// result is true if at least one was removed.
        /// </summary>
        public bool DelDevice(params Device[] devices)
        {
            bool retVal = false;
           
            lock (detectedDevices)
            {
                foreach (var device in devices)
                {
                    // List.Remove uses Equals and removes only the first matching entry per call.
                    if (detectedDevices.Remove(device))
                    {
                        retVal = true;

                        // Only devices actually removed are passed to OnvifControl, so objects not
                        // in the list leave it untouched.
                        OnvifControl.DelFromBaseDeviceList(device.UrnUuid);
                    }
                }
            }

            // False when none of the given devices was found.
            return retVal;
        }

        /// <summary>
        /// Sets newStatus on every listed device for which SameDevice(uuid) holds, not just the
        /// first.
        /// </summary>
        public void SetStatus(
            string                          uuid,
            DeviceStatus                    newStatus
            )
        {
            lock (detectedDevices)
            {
                foreach (Device d in detectedDevices)
                {
                    if (d.SameDevice(uuid))
                    {
                        // A device being upgraded is not moved back to Detected, so a plain
                        // re-detection cannot hide an upgrade in progress. Any other new status
                        // still applies.
                        if (! (DeviceStatus.UpgradingFirmware == d.CurrentStatus && DeviceStatus.Detected == newStatus))
                        {
                            d.CurrentStatus = newStatus;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the list under the lock. The objects are not touched, and OnvifControl is not
        /// told, unlike DelDevice.
        /// </summary>
        public void ClearDevicesList()
        {
            lock (detectedDevices)
            {
                detectedDevices.Clear();
            }
        }

        /// <summary>
        /// Clears FoundOnLatestSearch so the next search can mark the devices it sees again.
        /// </summary>
        public void ClearFoundFlags(params Device[] selectedDevices)
        {
            lock (detectedDevices)
            {
                // A null or empty argument means every listed device.
                if ((null == selectedDevices) || (0 == selectedDevices.Length))
                {
                    foreach (Device device in detectedDevices)
                    {
                        device.FoundOnLatestSearch = false;
                    }
                }
                else
                {
                    // Given devices are cleared whether or not they are in the list.
                    foreach (Device device in selectedDevices)
                    {
                        device.FoundOnLatestSearch = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears FoundOnLatestSearch for listed devices found on the given NIC addresses. No
        /// argument means every listed device.
        /// </summary>
        public void ClearFoundFlagsForSubnet(params string[] selectedSubnets)
        {
            lock (detectedDevices)
            {
                // Same "nothing given means everything" rule as ClearFoundFlags.
                if ((null == selectedSubnets) || (0 == selectedSubnets.Length))
                {
                    foreach (Device device in detectedDevices)
                    {
                        device.FoundOnLatestSearch = false;
                    }
                }
                else
                {
                    foreach (string str in selectedSubnets)
                    {
                        foreach (Device device in detectedDevices)
                        {
                            // A device is matched by the NIC it was found on, held in
                            // SubnetIpAddress, not by its own address.
                            if (0 == NetUtilities.CompareIPAddress(str, device.SubnetIpAddress))
                            {
                                device.FoundOnLatestSearch = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that copies the sequence to an array and forwards it.
        /// </summary>
        public static Dictionary<IPAddress, List<Device>> PartitionByIPAddress(bool collapseIPv4LinkLocal, IEnumerable<Device> devices)
        {
            return PartitionByIPAddress(collapseIPv4LinkLocal, devices.ToArray());
        }

        public static Dictionary<IPAddress, List<Device>> PartitionByIPAddress(bool collapseLinkLocal, params Device[] devices)
        {
            var addresses = new Dictionary<IPAddress, List<Device>>();
            var linkLocal = NetUtilities.ParseIPAddress("169.254.0.0");

            foreach (var device in devices)
            {
                // The device's address is parsed by NetUtilities, so the key is an IPAddress
                // rather than the raw text.
                var ip = NetUtilities.ParseIPAddress(device.IpAddress);

                // Collapsing puts all link-local devices into one group, so ParallelizeAction
                // handles them on a single thread.
                if (    collapseLinkLocal &&
                        NetUtilities.IsIPv4LinkLocal(ip)
                    )
                {
                    ip = linkLocal;
                }

                // Creates each group the first time its key appears and keeps the order in which
                // devices arrive.
                if (!addresses.ContainsKey(ip)) { addresses[ip] = new List<Device>(); }

                addresses[ip].Add(device);
            }

            return addresses;
        }

        /// <summary>
        /// Convenience overload that copies the sequence to an array and forwards it.
        /// </summary>
        public static Dictionary<IPAddress, List<Device>> PartitionByNICAddress(bool collapseIPv4LinkLocal, IEnumerable<Device> devices)
        {
            return PartitionByNICAddress(collapseIPv4LinkLocal, devices.ToArray());
        }

        /// <summary>
        /// Works like PartitionByIPAddress, but groups by the NIC address each device was found on.
        /// </summary>
        public static Dictionary<IPAddress, List<Device>> PartitionByNICAddress(bool collapseIPv4LinkLocal, params Device[] devices)
        {
            var networks = new Dictionary<IPAddress, List<Device>>();
            var linkLocal = NetUtilities.ParseIPAddress("169.254.0.0");

            foreach (var device in devices)
            {
                // The key is the parsed NIC address taken from SubnetIpAddress.
                var nic = NetUtilities.ParseIPAddress(device.SubnetIpAddress);

                if (    collapseIPv4LinkLocal &&
                        NetUtilities.IsIPv4LinkLocal(nic)
                    )
                {
                    nic = linkLocal;
                }

                if (!networks.ContainsKey(nic)) { networks[nic] = new List<Device>(); }

                networks[nic].Add(device);
            }

            return networks;
        }

        /// <summary>
        /// Convenience overload with a progress dialog; it copies the sequence to an array.
        /// </summary>
        public static bool ParallelizeAction(
            string title,
            Action<Device> eachAction,
            IEnumerable<Device> devices
            )
        {
            return ParallelizeAction(title, eachAction, devices.ToArray());
        }

        /// <summary>
        /// Runs eachAction on every device on background threads while a modal progress dialog
        /// shows the title. It returns false when the user cancelled the dialog and true otherwise.
        /// </summary>
        public static bool ParallelizeAction(
            string title,
            Action<Device> eachAction,
            params Device[] devices)
        {
            // Passing true makes the worker wait briefly for the dialog below to be published
            // before it starts work.
            var actionThread = create_ParallelizeActionThread(true, title, eachAction, devices);
            // A background thread does not keep the process alive if the application exits while
            // the work runs.
            actionThread.IsBackground = true;
            // The thread is started before the dialog is created, which is why the worker polls
            // for the dialog.
            actionThread.Start(devices);

            // The dialog is published through DeviceControl.Instance, where the worker threads
            // look for it to update its text.
            DeviceControl.Instance.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(
                title,
                "...",
                actionThread,
                0,
                true
                );

            // Blocks this caller until the dialog closes.
            DeviceControl.Instance.WaitOnThreadProgressForm.ShowDialog();
            // Read before the dialog reference is cleared, since the next line drops it.
            var Cancelled = DeviceControl.Instance.WaitOnThreadProgressForm.UserCancelled;

            // Cleared so worker threads that are still running stop writing to a dialog that is
            // gone.
            DeviceControl.Instance.WaitOnThreadProgressForm = null;
            return !Cancelled;
        }

        /// <summary>
        /// Runs without a dialog. The caller blocks in Join until every group has finished, then
        /// gets true.
        /// </summary>
        public static bool ParallelizeAction(
            Action<Device> eachAction,
            params Device[] devices)
        {
            // False skips the dialog wait in the worker.
            var actionThread = create_ParallelizeActionThread(false, "eachAction", eachAction, devices);
            actionThread.IsBackground = true;
            actionThread.Start(devices);
            // Join waits for the worker, which itself waits for all group threads before it
            // returns.
            actionThread.Join();

            // Always true here, since there is no dialog that could cancel.
            return true;
        }

        public static bool ParallelizeAction(
            Action<Device> eachAction,
            IEnumerable<Device> devices
            )
        {
            return ParallelizeAction(eachAction, devices.ToArray());
        }

        /// <summary>
        /// Builds the worker thread for ParallelizeAction. The worker groups devices by IP,
        /// collapsing IPv4 link-local addresses, and starts one thread per group in address order.
        /// Each group thread runs eachAction on its devices in turn. No more than
        /// Settings.Default.MaxQueryThreads group threads run at once. When the worker is aborted,
        /// devices not yet handled are passed to RememberLostDevices.
        /// </summary>
        private static Thread create_ParallelizeActionThread(
            bool waitForDialog,
            string title,
            Action<Device> eachAction,
            Device[] devices)
        {
            // The devices arrive through Start's argument, not through the devices parameter.
            return (new Thread(new ParameterizedThreadStart((da) =>
            {
                // The outermost catch reports anything that escapes the worker, so a failure is
                // logged instead of stopping the process.
                try
                {
                // The ThreadLifetime scope covers the whole worker body, including waiting for all
                // group threads.
                using (new ThreadLifetime())
                {
                    // The thread name carries the title, so trace lines can be traced back to the
                    // action.
                    Dbg.ThreadName = "parAction: " + title;

                // Only the dialog overload waits here.
                if (waitForDialog)
                {
                    try
                    {
                        // Polls up to 10 times at 100 ms, about one second, for the dialog to
                        // appear, then stops waiting whether or not it has.
                        for (var t = 0; 10 > t && null == DeviceControl.Instance.WaitOnThreadProgressForm; t++)
                        {
                            Thread.Sleep(100);
                        }
                        // An extra 100 ms pause after the poll, so that RemoveFromText below finds
                        // the dialog.
                        Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        Dbg.ReportException(ex, "waiting for WaitOnThreadProgressForm to be available");

                        // A thread abort is passed on so the abort can proceed. Any other failure
                        // is logged and followed by a longer pause.
                        if (Dbg.ContainsThreadAbortException(ex))
                        {
                            throw;
                        }

                        // Fallback pause that gives the dialog time to appear after a failed wait.
                        Thread.Sleep(500);
                    }
                }

                // The array passed to Start is cast back here, so the devices parameter and this
                // value refer to the same array.
                var devs = (Device[])da;
                Dbg.DebugTrace(title + " for {0} device{1}", devs.Length, 1 == devs.Length ? "" : "s");
                
                // Declared outside the try so the catch block can still reach the group map and
                // the remaining keys.
                Dictionary<IPAddress, List<Device>> parts = null;
                List<IPAddress> ipKeys = null;
                // Holds the group threads that are still running. The throttle loop and
                // BusyWaitForAllThreads prune it.
                List<Thread> threads = new List<Thread>();

                try
                {
                    // Passing true collapses every IPv4 link-local device into one group, so they
                    // share one thread.
                    parts = PartitionByIPAddress(true, devs);
                    ipKeys = new List<IPAddress>(parts.Keys);
                    // Groups start in ascending address order.
                    ipKeys.Sort(NetUtilities.CompareIPAddress);

                    // Removes the placeholder "..." from the dialog text once the work is planned.
                    if (null != DeviceControl.Instance.WaitOnThreadProgressForm)
                    {
                        DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText("...");
                    }

                    // Set when creating a thread fails. It forces at least one sleep-and-sweep
                    // pass before the next attempt.
                    bool creationFailed = false;

                    // Each pass either starts a thread for the first remaining key or skips that
                    // key. Keys are removed only on success or on a skip, so a key whose thread
                    // could not be created is tried again.
                    while (0 < ipKeys.Count)
                    {
                        // The current key stays in ipKeys until its thread is created.
                        IPAddress ip = ipKeys[0];

                        // Empty or missing groups are dropped without creating a thread.
                        if (null == ip)     { ipKeys.RemoveAt(0); continue; }
                        if (!parts.ContainsKey(ip)) { ipKeys.RemoveAt(0); continue; }
                        if (null == parts[ip]) { ipKeys.RemoveAt(0); continue; }
                        // The devices are copied to an array, so the group thread does not share
                        // the list in the map.
                        var subnetDevs = parts[ip].ToArray();
                        // Removing a key before continuing is what makes the loop move on;
                        // skipping without removing would repeat the same key.
                        if (0 == subnetDevs.Length) { ipKeys.RemoveAt(0); continue; }

                        try
                        {
                            Dbg.DebugTrace("Adding thread for IP {0}", ip);

                            // Each group gets its own thread. Its parameter is the object[] {ip,
                            // devices} passed to Start at 1975.
                            var subnetThread = new Thread(new ParameterizedThreadStart((oa) =>
                                {
                                    // Takes the parameter apart in the order Start packs it: the
                                    // address first, then the devices.
                                    object[] @in = oa as object[];
                                    var loc_ip = @in[0] as IPAddress;
                                    var loc_devs = @in[1] as Device[];
                                    
                                    // Names the thread by its address, so traces from different
                                    // groups can be told apart.
                                    Dbg.ThreadName = "parAction: " + loc_ip.ToString();

                                    try
                                    {
                                        // Each address is removed before it is appended, so it
                                        // shows once in the dialog while its group runs. It is
                                        // removed again when the group finishes.
                                        if (null != DeviceControl.Instance.WaitOnThreadProgressForm)
                                        {
                                            DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText(loc_ip.ToString());
                                            DeviceControl.Instance.WaitOnThreadProgressForm.AppendLineToText(loc_ip.ToString());
                                        }

                                        // Devices in one group run one after another on this
                                        // thread; only different groups run in parallel.
                                        foreach (var device in loc_devs)
                                        {
                                            try
                                            {
                                                Dbg.DebugTrace("calling eachAction( {0} )", device);
                                                // A failure in one device is reported, and the loop
                                                // goes on to the next device in the group.
                                                eachAction(device);
                                            }
                                            catch (Exception ex)
                                            {
                                                Dbg.ReportException(ex, "working on: eachAction( {0} )", device);

                                                // On abort, the device being worked on is handed to
                                                // RememberLostDevices before the abort is passed on,
                                                // which ends the rest of this group.
                                                if (Dbg.ContainsThreadAbortException(ex))
                                                {
                                                    // Instance is used because this code runs in a
                                                    // static context.
                                                    Instance.RememberLostDevices(device);
                                                    throw;
                                                }
                                            }
                                        }

                                        // The group's address leaves the dialog when all its
                                        // devices are done.
                                        if (null != DeviceControl.Instance.WaitOnThreadProgressForm)
                                        {
                                            DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText(loc_ip.ToString());
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Dbg.ReportException(ex,
                                            "actionThread for {0} with {1} device{2}",
                                            loc_ip, loc_devs.Length, 1 == loc_devs.Length ? "" : "s");

                                        // Aborts are passed on; other group-level failures stop
                                        // only this group.
                                        if (Dbg.ContainsThreadAbortException(ex))
                                        {
                                            throw;
                                        }
                                    }
                                }));

                            // The key is removed only after the thread object exists. If the
                            // constructor throws, the key stays queued for a later attempt.
                            ipKeys.RemoveAt(0);

                            // Background threads do not keep the process alive after the
                            // application exits.
                            subnetThread.IsBackground = true;
                            // Passes the key and a copy of the group's devices.
                            subnetThread.Start(new object[] { ip, subnetDevs });

                            // The running thread is tracked so the throttle loop can count it and
                            // the final wait can join on it.
                            threads.Add(subnetThread);
                        }
                        catch (Exception e1)
                        {
                            // Creating a thread failed, so the limit is lowered by one and saved,
                            // and the key is retried.
                            Dbg.ReportException(e1, "creating actionThread for IP {0}", ip);

                            // Lowers the limit by one, but not below 4. Example: 10 becomes 9; 4
                            // stays 4.
                            Settings.Default.MaxQueryThreads = Math.Max(4, Settings.Default.MaxQueryThreads - 1);

                            try
                            {
                                // A failure to save is logged and otherwise ignored, unless it is
                                // a thread abort.
                                Settings.Default.Save();
                            }
                            catch (Exception e2)
                            {
                                Dbg.ReportException(e2, "Properties.Settings.Default.Save");

                                if (Dbg.ContainsThreadAbortException(e2))
                                {
                                    throw;
                                }
                            }

                            // A thread abort is passed on after the settings have been updated.
                            if (Dbg.ContainsThreadAbortException(e1))
                            {
                                throw;
                            }
                            // Forces the throttle loop below to make at least one sweep before the
                            // retry.
                            creationFailed = true;
                        }
                        // Waits while keys remain and either the last creation failed or the
                        // number of running threads has reached MaxQueryThreads. Example: with a
                        // limit of 4 and 4 threads running, it sleeps in 100 ms steps until one of
                        // them stops.
                        while (0 < ipKeys.Count && (creationFailed || Settings.Default.MaxQueryThreads <= (UInt32)threads.Count)) // job queueing loop
                        {
                            // Reset at the top, so a failure causes only one extra pass.
                            creationFailed = false;
                            Thread.Sleep(100);

                            // Walks the list from the end, so RemoveAt does not shift entries that
                            // are still to be checked.
                            int n = threads.Count;
                            while (0 <= --n)
                            {
                                // Threads marked Stopped or Aborted free their slot.
                                if (ThreadState.Stopped == (ThreadState.Stopped & threads[n].ThreadState)
                                ||  ThreadState.Aborted == (ThreadState.Aborted & threads[n].ThreadState))
                                {
                                    threads.RemoveAt(n);
                                }
                            }
                        } // while

                    }  // while

                    // Reached once every key has had a thread started; waits for all of them to
                    // stop.
                    BusyWaitForAllThreads(threads);
                }
                catch (Exception ex)
                {
                    // Failures in the planning loop are reported here, and shown in the dialog if
                    // it is still open.
                    Dbg.ReportException(ex);

                    if (null != DeviceControl.Instance.WaitOnThreadProgressForm)
                    {
                        DeviceControl.Instance.WaitOnThreadProgressForm.AppendLineToText(string.Format("{0}:{1}", ex.GetType().Name, ex.Message));
                    }
                    // On failure, every group thread still running is aborted, and the wait
                    // continues until all have stopped.
                    BusyWaitForAllThreads(threads, true);

                    // Only an abort triggers recovery of devices that were not handled.
                    if (Dbg.ContainsThreadAbortException(ex))
                    {
                        // The keys still queued are the current key and any not yet started, so
                        // their devices are handed to RememberLostDevices.
                        foreach (var ip in ipKeys)
                        {
                            Instance.RememberLostDevices(parts[ip].ToArray());
                        }
                    }
                }
                }
                } // try
                catch (Exception exx) { Dbg.ReportException(exx); }
            })));
        }

        /// <summary>
        /// Waits until every thread in the list has stopped or aborted, removing finished ones from
        /// the caller's list as it goes. With causeAbort, Abort is called on each thread that is
        /// still running on every pass.
        /// </summary>
        public static void BusyWaitForAllThreads(List<Thread> threads, bool causeAbort = false)
        {
            // A null or empty list returns at once, without the trace.
            if (null == threads) { return; }
            if (0   == threads.Count) { return; }

            Dbg.DebugTrace("( #[{0}], {1} )", threads.Count, causeAbort);
            
            // Polls every 100 ms. The loop ends only once all threads have been removed from the
            // list.
            while (0 < threads.Count)
            {
                // The pause comes before each sweep, so even a list of finished threads costs one
                // 100 ms wait.
                Thread.Sleep(100);

                int n = threads.Count;
                while (0 <= --n)
                {
                    // A thread whose state includes Stopped or Aborted has finished and is
                    // removed.
                    if (ThreadState.Aborted == (ThreadState.Aborted & threads[n].ThreadState)
                    || ThreadState.Stopped == (ThreadState.Stopped & threads[n].ThreadState))
                    {
                        threads.RemoveAt(n);
                    }
                    else if (causeAbort)
                    {
                        // Abort is requested again on each pass until the thread's state shows it
                        // has ended.
                        threads[n].Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Puts devices back into the list after a run was interrupted. Each device that is not
        /// already listed by reference is reset and passed through AddDevice, which merges it with
        /// any matching entry.
        /// </summary>
        public void RememberLostDevices(params Device[] devices)
        {
            // Null or empty input does nothing.
            if (null == devices) { return; }
            if (0 == devices.Length) { return; }

            Dbg.DebugTrace("( #[] = {0} )",devices.Length);

            foreach (var device in devices)
            {
                // Looks for an existing entry with the same MAC first.
                var existingDevice = GetDeviceByMAC(device.MacAddress);

                if (null != existingDevice)
                {
                    Dbg.DebugTrace(".existingDevice: {0}", existingDevice);
                    // A listed match still gets CommunicationSuccessful, even if the device is
                    // then skipped.
                    existingDevice.CommunicationSuccessful();

                    // The device is itself in the list, so there is nothing to add.
                    if (object.ReferenceEquals(existingDevice, device)) { continue; }
                }

                // Display and information flags are cleared, so the device is treated as not yet
                // queried. FoundOnLatestSearch is set, so it still counts as seen.
                device.ReadyForDisplay = false;
                device.InformationObtained = false;
                device.FoundOnLatestSearch = true;

                Dbg.DebugTrace(".incomingDevice: {0}",device);
                // AddDevice decides whether this becomes a refresh, a merge, a replacement or an
                // append.
                AddDevice(device);
            }
        }
    }
}
