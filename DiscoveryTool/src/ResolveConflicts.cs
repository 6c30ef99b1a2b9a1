using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Security.Principal;
using IPAddressControlLib;

namespace DiscoveryTool {
    /// <summary>
    /// Conflicting device data holder.
    /// </summary>
    public class ConflictingDevice {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConflictingDevice() { }


        /// <summary>
        /// Alternate constructor.
        /// </summary>
        /// <param name="device">Device instance holding information for this conflicting list object.</param>
        public ConflictingDevice(Device device) {
            Uuid = device.UrnUuid;
            // For a device of type Onvif, XAddr takes its service address; for any other type it
            // falls back to the plain IP address, so XAddr is never empty merely because the
            // device lacks ONVIF. The cast assumes every Onvif-typed device is an OnvifDevice, and
            // a mismatch would throw here.
            XAddr = device.DeviceType == DeviceType.Onvif ? (device as OnvifDevice).ServiceAddress : device.IpAddress;
            // Writes the field directly, so the copy starts with the address the device had at
            // discovery; NewIpAddress stays empty until a replacement is chosen.
            oldIpAddress = device.IpAddress;
            // Only ONVIF devices carry a network interface token; other types get an empty string
            // rather than null.
            NetworkIfToken = device.DeviceType == DeviceType.Onvif ? (device as OnvifDevice).NetworkIfToken : string.Empty;
            Name = device.DeviceName;
            Manufacturer = device.Manufacturer;
            MacAddress = device.MacAddress;
            Model = device.Model;
            DhcpSupported = device.DhcpSupported;
            SubnetMask = device.SubnetMask;
            SubnetIpAddress = device.SubnetIpAddress;
            DevType = device.DeviceType;
            UsesDhcp = device.UsesDhcp;
            SecurityType = device.SecurityType;
            Username = device.Username;
            Password = device.Password;
            // Copies the device's conflict state at construction, and it is not kept in step with
            // the Device afterwards.
            isConflicted = device.IsConflicted;

        } // constructor


        /// <summary>
        /// String fields start empty rather than null so the parameterless constructor yields a
        /// record whose text properties can be read and formatted without null checks. Username and
        /// password are the exception and stay null unless set.
        /// </summary>
        private string uuid = "";
        private string xAddr = "";
        private string oldIpAddress = "";
        private string newIpAddress = "";
        private string networkIfToken = "";
        private string name = "";
        private string manufacturer = "";
        private string macAddress = "";
        private string model = "";
        private bool rebooting;
        /// <summary>
        /// Defaults to true, so a record built without a Device assumes DHCP is available until
        /// told otherwise.
        /// </summary>
        private bool dhcpSupported = true;
        private string subnetMask = "";
        private string subnetIpAddress = "";
        /// <summary>
        /// Never filled by the Device constructor; it stays 0 unless assigned.
        /// </summary>
        private int portNumber;
        private bool isConflicted;
        private DeviceType devType;
        /// <summary>
        /// Three-state flag: Unknown is the default until the device's DHCP state has been read.
        /// </summary>
        private BooleanFlag usesDHCP = BooleanFlag.Unknown;
        /// <summary>
        /// Left at the enum's default value until resolution sets it.
        /// </summary>
        private ResolveStatus status;
        private SecurityType securityType = SecurityType.None;
        private string username;
        private string password;

        /// <summary>
        /// Convert the device information to a string.
        /// </summary>
        /// <returns>A string representation of this device.</returns>
        public override string ToString() {
            // The output lists type, MAC, old address, subnet and UUID. The new address and login
            // details are left out of it.
            return string.Format("['{0}', '{1}', '{2}', '{3}', '{4}']",
                                 devType, MacAddress, OldIpAddress, SubnetIpAddress, Uuid);
        }

        /// <summary>
        /// Device UUID.
        /// </summary>
        public string Uuid {
            get { return uuid; }
            set { uuid = value; }
        } // Uuid property


        /// <summary>
        /// XAddr that reported the conflict.
        /// </summary>
        public string XAddr {
            get { return xAddr; }
            set { xAddr = value; }
        } // XAddr property
        

        /// <summary>
        /// Device's new IP address that doesn't conflict.
        /// </summary>
        public string NewIpAddress {
            get { return newIpAddress; }
            set { newIpAddress = value; }
        } // NewIpAddress property


        /// <summary>
        /// Device's conflicting IP address.
        /// </summary>
        public string OldIpAddress {
            get { return oldIpAddress; }
            set { oldIpAddress = value; }
        } // OldIpAddress property


        /// <summary>
        /// Device's network token.
        /// </summary>
        public string NetworkIfToken {
            get { return networkIfToken; }
            set { networkIfToken = value; }
        } // NetworkIfToken property


        /// <summary>
        /// Device's name.
        /// </summary>
        public string Name {
            get { return name; }
            set { name = value; }
        } // Name property


        /// <summary>
        /// Device's MAC address.
        /// </summary>
        public string MacAddress {
            get { return macAddress; }
            set { macAddress = value; }
        } // MacAddress property


        /// <summary>
        /// Device's manufacturer.
        /// </summary>
        public string Manufacturer {
            get { return manufacturer; }
            set { manufacturer = value; }
        } // Manufacturer property


        /// <summary>
        /// Device's model.
        /// </summary>
        public string Model {
            get { return model; }
            set { model = value; }
        } // Model property


        /// <summary>
        /// Flag indicating if the device is rebooting.
        /// </summary>
        public bool Rebooting {
            get { return rebooting; }
            set { rebooting = value; }
        } // Rebooting property


        /// <summary>
        /// Flag indicating if device supports DHCP or not.
        /// </summary>
        public bool DhcpSupported {
            get { return dhcpSupported; }
            set { dhcpSupported = value; }
        } // DhcpSupported property


        /// <summary>
        /// Device's IP address subnet mask.
        /// </summary>
        public string SubnetMask {
            get { return subnetMask; }
            set { subnetMask = value; }
        } // SubnetMask property


        /// <summary>
        /// Device's IP address subnet.
        /// </summary>
        public string SubnetIpAddress {
            get { return subnetIpAddress; }
            set { subnetIpAddress = value; }
        } // SubnetIpAddress property


        /// <summary>
        /// Port number.
        /// </summary>
        public int PortNumber {
            get { return portNumber; }
            set { portNumber = value; }
        } // PortNumber property


        /// <summary>
        /// The device type.
        /// </summary>
        public DeviceType DevType {
            get { return devType; }
            set { devType = value; }
        } // DevType property


        /// <summary>
        /// Device's DHCP state.
        /// </summary>
        public BooleanFlag UsesDhcp {
            get { return usesDHCP; }
            set { usesDHCP = value; }
        } // UsesDHCP property


        /// <summary>
        /// Resolve status.
        /// </summary>
        public ResolveStatus Status {
            get { return status; }
            set { status = value; }
        } // Status property

        /// <summary>
        /// Security type of the conflicting device.
        /// </summary>
        public SecurityType SecurityType {
            get { return securityType; }
            set { securityType = value; }
        } // SecurityType property


        /// <summary>
        /// Username for devices requiring authentication to set the IP address.
        /// </summary>
        public string Username {
            get { return username; }
            set { username = value; }
        } // Username property


        /// <summary>
        /// Password for devices requiring authentication to set the IP address.
        /// </summary>
        public string Password {
            get { return password; }
            set { password = value; }
        } // Password property


        /// <summary>
        /// Is this device still conflicted?
        /// </summary>
        public bool IsConflicted {
            get { return isConflicted; }
            set { isConflicted = value; }
        } // IsConflicted property

    } // ConflictingDevice class


    /// <summary>
    /// Conflicts data holder.
    /// </summary>
    public class Conflicts {
        /// <summary>
        /// Set when the conflict was found through WS-Discovery rather than by the address checks
        /// alone.
        /// </summary>
        public bool wsDiscoveryConflict;
        public List<ConflictingDevice> conflictingDevices = new List<ConflictingDevice>();
        /// <summary>
        /// Address of the local network interface that observed the conflict; empty until assigned.
        /// </summary>
        public string nicIpAddress = "";
        public string conflictingIpAddress = "";
    } // Conflicts class


    /// <summary>
    /// ResolveConflict data holder.
    /// </summary>
    public class ResolveConflictInfo {
        public Conflicts conflicts;
        public bool useDhcp;
        /// <summary>
        /// Address picked for reassignment when DHCP is not used; empty means none has been chosen
        /// yet.
        /// </summary>
        public string availableIPAddress = "";
        /// <summary>
        /// Start and end of the address range to search for free addresses, held as text like the
        /// other addresses.
        /// </summary>
        public string subnetStartRange = "";
        public string subnetEndRange = "";
        /// <summary>
        /// Addresses already held by known devices, so they can be left out when choosing a new
        /// address.
        /// </summary>
        public List<string> knownDeviceIPs = new List<string>();
    } // ResolveConflictInfo class
} // DiscoveryTool namespace
