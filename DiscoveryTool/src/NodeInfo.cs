/*
 * Represents a host reached through a local network interface, holding the interface IP, the host
 * IP and the host MAC address. Constructors given a MAC store it directly; those without one start
 * a background thread that probes the host through NetUtilities.IsReachable and sets the MAC only
 * when the probe succeeds, so PhysicalAddress can be null at first and change later. A lock on the
 * instance guards that handoff. Six static comparers order nodes by every permutation of MAC,
 * interface IP and host IP, matching Comparison<NodeInfo> for sorting.
 */
using TORLEVO.Enterprise;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace DiscoveryTool {
  public class NodeInfo {
    /// <summary>
    /// Written by the probe thread and read by callers, so it is touched only through the locked
    /// PhysicalAddress property.
    /// </summary>
    PhysicalAddress _MACAddress;
    public NodeInfo(IPAddress nicIP, IPAddress ip, PhysicalAddress mac) {
      NicIPAddress = nicIP;
      IPAddress = ip;
      PhysicalAddress = mac;
    }
    /// <summary>
    /// Parses the three strings with NetUtilities and delegates; no probe starts because the MAC is
    /// supplied.
    /// </summary>
    public NodeInfo(string nicIP, string ip, string mac) :
      this(NetUtilities.ParseIPAddress(nicIP), NetUtilities.ParseIPAddress(ip), NetUtilities.PhysicalAddressFromMACAddress(mac)) {
    }
    /// <summary>
    /// Probes only when both addresses are non-null; otherwise, or if the probe fails or throws,
    /// PhysicalAddress stays null.
    /// </summary>
    public NodeInfo(IPAddress nicIP, IPAddress ip) {
      NicIPAddress = nicIP;
      IPAddress = ip;
      PhysicalAddress = null;
      if (ip != null && nicIP != null) {
        Thread nodeInfo = new Thread(() => {
          using (new ThreadLifetime()) {
            Dbg.ThreadName = "nodeInfo: " + ip.ToString();
            PhysicalAddress mac;
            // Exceptions are logged and swallowed, so a failed probe leaves the MAC unset rather
            // than escaping the thread.
            try { if (NetUtilities.IsReachable(ip, nicIP, out mac)) PhysicalAddress = mac; }
            catch (Exception x) { Dbg.ReportException(x, "IsReachable( {0}, {1}, ... )", ip, nicIP); }
          }
        }){ IsBackground = true };
        // The constructor returns without waiting, and IsBackground lets the process exit while a
        // probe is still pending.
        nodeInfo.Start();
      }
    }
    public PhysicalAddress PhysicalAddress {
      // Locking both accessors on the instance publishes the probe thread's write to readers on
      // other threads.
      get { lock (this) return _MACAddress; }
      private set { lock (this) _MACAddress = value; }
    }
    public IPAddress IPAddress { get; private set; }
    public IPAddress NicIPAddress { get; private set; }
    public NodeInfo(string nicIP, string ip) :
      this(NetUtilities.ParseIPAddress(nicIP), NetUtilities.ParseIPAddress(ip)) {
    }
    /// <summary>
    /// Each comparer sorts null before non-null and treats two nulls or the same instance as equal.
    /// It then compares fields in the order its name gives and stops at the first difference; two
    /// nodes with equal MACs but different interface IPs are ordered by interface IP, and their
    /// host IPs are never compared.
    /// </summary>
    public static int CompareByMacNicIp(NodeInfo a, NodeInfo b) {
      if (b == null) { return (a != null) ? 1 : 0; }
      if (a == null) { return -1; }
      if (((object)a) == b) { return 0; }
      int comparison = 0;
      // compare by mac
      if (comparison == 0) comparison = NetUtilities.CompareMacAddress(a.PhysicalAddress, b.PhysicalAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.NicIPAddress, b.NicIPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
      return comparison;
    }
    public static int CompareByMacIpNic(NodeInfo a, NodeInfo b) {
      if (b == null) { return (a != null) ? 1 : 0; }
      if (a == null) { return -1; }
      if (((object)a) == b) { return 0; }
      int comparison = 0;
      // compare by mac
      if (comparison == 0) comparison = NetUtilities.CompareMacAddress(a.PhysicalAddress, b.PhysicalAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.NicIPAddress, b.NicIPAddress);
      return comparison;
    }
    public static int CompareByNicMacIp(NodeInfo a, NodeInfo b) {
      if (b == null) { return (a != null) ? 1 : 0; }
      if (a == null) { return -1; }
      if (((object)a) == b) { return 0; }
      int comparison = 0;
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.NicIPAddress, b.NicIPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareMacAddress(a.PhysicalAddress, b.PhysicalAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
      return comparison;
    }
    public static int CompareByNicIpMac(NodeInfo a, NodeInfo b) {
      if (b == null) { return (a != null) ? 1 : 0; }
      if (a == null) { return -1; }
      if (((object)a) == b) { return 0; }
      int comparison = 0;
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.NicIPAddress, b.NicIPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareMacAddress(a.PhysicalAddress, b.PhysicalAddress);
      return comparison;
    }
    public static int CompareByIpMacNic(NodeInfo a, NodeInfo b) {
      if (b == null) { return (a != null) ? 1 : 0; }
      if (a == null) { return -1; }
      if (((object)a) == b) { return 0; }
      int comparison = 0;
      // compare by ip
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareMacAddress(a.PhysicalAddress, b.PhysicalAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.NicIPAddress, b.NicIPAddress);
      return comparison;
    }
    public static int CompareByIpNicMac(NodeInfo a, NodeInfo b) {
      if (b == null) { return (a != null) ? 1 : 0; }
      if (a == null) { return -1; }
      if (((object)a) == b) { return 0; }
      int comparison = 0;
      // compare by ip
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareIPAddress(a.NicIPAddress, b.NicIPAddress);
      if (comparison == 0) comparison = NetUtilities.CompareMacAddress(a.PhysicalAddress, b.PhysicalAddress);
      return comparison;
    }
  }
}
