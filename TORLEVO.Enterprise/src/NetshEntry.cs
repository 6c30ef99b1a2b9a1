/*
 * Represents one neighbor-cache row from netsh output, holding an IP address, an optional MAC
 * address and a state. The line constructor splits a text row into fields: the first is the IP,
 * the second the MAC and the third the state. The static Parse screens a row with a regex and a
 * hyphen check before calling that constructor, and it turns any failure into null. CompareIp and
 * CompareMac order entries by their address bytes, and MACAddress formats the parsed MAC for
 * display.
 */
namespace TORLEVO.Enterprise {
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 'netsh interface ipv4 show nei1 interface=1' entry set
    /// </summary>
    public class NetshEntry {
        /// <summary>
        /// Network interface the entry belongs to
        /// </summary>
        public NicInfoSummary NIC { get; set; }

        /// <summary>
        /// IP Address in netsh output
        /// </summary>
        public IPAddress IPAddress { get; set; }

        /// <summary>
        /// Physical Address (MAC address) in netsh output
        /// </summary>
        public PhysicalAddress PhysicalAddress { get; set; }

        /// <summary>
        /// Physical Address (MAC address) in "XX:XX:XX:XX:XX:XX" format
        /// </summary>
        public string MACAddress {
            get {
                // Builds upper-case hex octets joined by colons, so the bytes 00 1A 2B give
                // "00:1A:2B". When PhysicalAddress is null the result stays an empty string.
                string mac = string.Empty;
                if (PhysicalAddress != null) {
                    foreach (byte octet in PhysicalAddress.GetAddressBytes()) {
                        // The mac string is empty only before the first octet, so this puts a
                        // colon between octets and never adds a leading one.
                        if (false == string.IsNullOrEmpty(mac)) { mac += ":"; }
                        mac += string.Format("{0:X2}", octet);
                    }
                }
                return mac;
            }
        }

        public enum EntryStatus { NotFound, Stale, Incomplete, Unreachable, Reachable, Permanent }

        /// <summary>
        /// state: ("STALE", "INCOMPLETE", "UNREACHABLE", "REACHABLE", "PERMANENT")
        /// </summary>
        public EntryStatus Status { get; set; }

        /// <summary>
        /// Orders entries by IP address. A null argument returns 1, so this entry sorts after it.
        /// An entry without an address sorts before one that has an address. When both have
        /// addresses, the decision goes to NetUtilities.CompareByteArray on the raw bytes.
        /// </summary>
        public int CompareIp(NetshEntry that) {
            if (null == this && null == that) { return 0; }
            if (null == this && null != that) { return -1; }
            if (null != this && null == that) { return 1; }
            if (null == IPAddress && null == that.IPAddress) { return 0; }
            if (null == IPAddress && null != that.IPAddress) { return -1; }
            if (null != IPAddress && null == that.IPAddress) { return 1; }

            return NetUtilities.CompareByteArray(IPAddress.GetAddressBytes(), that.IPAddress.GetAddressBytes());
        }

        /// <summary>
        /// Uses the same null ordering as CompareIp but applies it to the MAC address bytes.
        /// </summary>
        public int CompareMac(NetshEntry that) {
            if (null == this && null == that) { return 0; }
            if (null == this && null != that) { return -1; }
            if (null != this && null == that) { return 1; }
            if (null == PhysicalAddress && null == that.PhysicalAddress) { return 0; }
            if (null == PhysicalAddress && null != that.PhysicalAddress) { return -1; }
            if (null != PhysicalAddress && null == that.PhysicalAddress) { return 1; }

            return NetUtilities.CompareByteArray(PhysicalAddress.GetAddressBytes(), that.PhysicalAddress.GetAddressBytes());
        }

        /// <summary>
        /// base constructor
        /// </summary>
        public NetshEntry(NicInfoSummary nic, IPAddress ip, PhysicalAddress mac, EntryStatus status) {
            this.NIC = nic;
            this.IPAddress = ip;
            this.PhysicalAddress = mac;
            this.Status = status;
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public NetshEntry()
            : this(null, null, null, EntryStatus.NotFound) {
        }

        /// <summary>
        /// constructor with 'netsh interface ipv4 show nei1 interface=1' line
        /// </summary>
        /// <param name="line">output line from 'netsh interface ipv4 show nei1 interface=1'</param>
        public NetshEntry(NicInfoSummary nic, string line)
            : this(nic, null, null, EntryStatus.NotFound) {
            // Null and empty rows are rejected up front; a row made only of blanks still passes
            // this check.
            if (string.IsNullOrEmpty(line)) { throw new ArgumentNullException("line"); }
            // Tabs and runs of spaces collapse, so a row needs at least three fields or the
            // indexing below throws.
            string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            IPAddress ip = null;
            // A first field that is not an IP is fatal: every field is logged and an
            // ArgumentException is thrown.
            if (IPAddress.TryParse(fields[0], out ip)) {
                IPAddress = ip;
            } else {
                Dbg.ErrorTrace("Can't parse IPAddress from the first field.");
                Dbg.ErrorTrace("original: {0}", line);
                for (int i = 0; i < fields.Length; i++) { Dbg.ErrorTrace("field[{0}]: {1}", i, fields[i]); }
                throw new ArgumentException("Can't parse IPAddress from the first field.", "line");
            }

            // Either marker means the row carries no usable MAC, so the entry becomes Unreachable
            // even when its state reads "Incomplete".
            if (fields[1].Equals("Unreachable", StringComparison.OrdinalIgnoreCase)
                || fields[2].Equals("Incomplete", StringComparison.OrdinalIgnoreCase)) {
                this.PhysicalAddress = null;
                this.Status = EntryStatus.Unreachable;

            } else {
                try {
                    // Removing separators turns "aa-bb-cc-dd-ee-ff" into "AABBCCDDEEFF", a form
                    // PhysicalAddress.Parse accepts.
                    this.PhysicalAddress = PhysicalAddress.Parse(fields[1].ToUpperInvariant().Replace(":", "").Replace("-", ""));
                } catch (Exception ex) {
                    Dbg.ReportException(ex, "mac: '{0}'", fields[1].ToUpperInvariant());
                    Dbg.DebugTrace("original: {0}", line);
                    for (int i = 0; i < fields.Length; i++) { Dbg.DebugTrace("field[{0}]: {1}", i, fields[i]); }
                    this.PhysicalAddress = null;
                    this.Status = EntryStatus.Unreachable;
                    // A bad MAC is logged and the entry is marked Unreachable, but execution still
                    // continues to the state mapping below, which can overwrite that status. Only
                    // thread aborts are rethrown.
                    if (Dbg.ContainsThreadAbortException(ex)) { throw; }
                }

                // Several raw states share one status: Static, Dynamic and Permanent all map to
                // Permanent, and Probe joins Incomplete. An unknown word leaves the status at
                // NotFound and logs the row.
                if (0 == string.Compare("Static", fields[2], StringComparison.OrdinalIgnoreCase)
                    || 0 == string.Compare("Dynamic", fields[2], StringComparison.OrdinalIgnoreCase)
                    || 0 == string.Compare("Permanent", fields[2], StringComparison.OrdinalIgnoreCase)) {
                    this.Status = EntryStatus.Permanent;
                } else if (0 == string.Compare("Incomplete", fields[2], StringComparison.OrdinalIgnoreCase)
                    || 0 == string.Compare("Probe", fields[2], StringComparison.OrdinalIgnoreCase)) {
                    this.Status = EntryStatus.Incomplete;
                } else if (0 == string.Compare("Unreachable", fields[2], StringComparison.OrdinalIgnoreCase)) {
                    this.Status = EntryStatus.Unreachable;
                } else if (0 == string.Compare("Reachable", fields[2], StringComparison.OrdinalIgnoreCase)) {
                    this.Status = EntryStatus.Reachable;
                } else if (0 == string.Compare("Stale", fields[2], StringComparison.OrdinalIgnoreCase)) {
                    this.Status = EntryStatus.Stale;
                } else {
                    Dbg.ErrorTrace("argument 'status' with unknown value '{0}'", fields[2]);
                    this.Status = EntryStatus.NotFound;
                    Dbg.DebugTrace("original: {0}", line);
                    for (int i = 0; i < fields.Length; i++) { Dbg.DebugTrace("field[{0}]: {1}", i, fields[i]); }
                }

            }
        }

        /// <summary>
        /// Matches a trimmed row whose first token starts with a hex digit and is followed by two
        /// more whitespace-separated tokens.
        /// </summary>
        private static Regex _reEntry = new Regex(@"^([0-9A-F]\S+)\s+(\S+)\s+(\S+)", RegexOptions.IgnoreCase);

        public static NetshEntry Parse(string line) {
            if (string.IsNullOrEmpty(line)) {
                Dbg.ErrorTrace("NULL argument: line");
                return null;
            }

            NetshEntry result = null;
            try {
                Match m = _reEntry.Match(line.Trim());
                // Success is not checked directly. A failed match leaves Groups[2] empty, so the
                // hyphen test rejects it, because this regex always reports 4 groups. Only rows
                // whose second token contains a hyphen, such as "00-11-22-33-44-55", are built,
                // and they get no NIC.
                if (null != m && 4 == m.Groups.Count && m.Groups[2].Value.Contains('-')) {
                    result = new NetshEntry(null, line);
                }
                // Header and blank-like rows come back as null rather than throwing.
                return result;
            } catch (Exception ex) {
                // Constructor failures, such as a bad IP field, are reported and give null, except
                // that thread aborts propagate.
                Dbg.ReportException(ex, "line: " + line);
                if (Dbg.ContainsThreadAbortException(ex)) { throw; }
                return null;
            }
        }
    }

}
