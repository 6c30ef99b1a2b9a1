/*
 * Holds the discovered state of one networked device: its identity, addresses, credentials,
 * licensing and clock settings, mostly as get/set properties over protected or private fields. The
 * copy constructor fills each field from a Device object and copies the two license lists item by
 * item into lists this object owns. The UrnUuid setter guards identity: once a non-empty id is
 * stored, a different one is refused and logged, and a known MAC that disagrees with the new id is
 * logged. GetDevice looks a device up by that id in a list the caller supplies.
 */
using System;
using System.Collections.Generic;

namespace DiscoveryTool
{
    public class iAPIDevice
    {
        //common
        protected SpecificIAPIVersion specificIAPIVersion;
        protected IconsType iconsType;
        protected CredentialsType credentialsType;
        protected IAPIType iAPIType;
        protected DeviceType deviceType;
        /// <summary>
        /// The parameterless constructor keeps these defaults (no security, unknown authentication,
        /// Online status); the copy constructor overwrites all of them.
        /// </summary>
        protected SecurityType securityType = SecurityType.None;
        protected Authentication authType = Authentication.Unknown;
        private DeviceStatus currentStatus = DeviceStatus.Online;
        /// <summary>
        /// The empty string is what the UrnUuid setter treats as "no id yet", so the first
        /// non-empty assignment is accepted without the case-insensitive comparison.
        /// </summary>
        private string urnUuid = "";
        private string iAPIVersionStrFormat = "";
        private string model = "";
        private string firmwareVersion = "";
        private string serialNumber = "";
        private string productCode = "";
        private string manufacturer = "";
        private string ipAddress = "";
        private int httpPort;
        private string subnetIpAddress = "";
        private string macAddress = "";
        private string hostname = "";
        private string deviceName = "";
        private string friendlyName = "";
        private bool isVisibleFromNic;
        /// <summary>
        /// Starts true, so an object built with the parameterless constructor counts as seen in the
        /// latest search until told otherwise.
        /// </summary>
        private bool foundOnLatestSearch = true;
        private bool forceHttpProtocol;
        private bool isInsightCamera;
        private bool isHttpsOnly;

        //credentials
        private const string DEFAULTPASSWORD = "admin";
        private const string DEFAULTUSERNAME = "admin";
        /// <summary>
        /// Unlike the string fields above, these have no initializer and stay null until assigned.
        /// </summary>
        private string currentUsername;
        private string currentPassword;

        // license info
        private List<string> license_ExpiryDate = new List<string>();
        private List<string> license_LicenseType = new List<string>();
        private string license_Licensed = "";
        private int license_Full_Suite_Index;
        private bool license_Supported;

        /// <summary>
        /// Defaults are UTC, a zero offset and default(DateTime) for utcTime, which is
        /// DateTime.MinValue.
        /// </summary>
        private TimeZoneInfo timeZoneInfo = TimeZoneInfo.Utc;
        private DateTime utcTime;
        private TimeSpan timeOffset = TimeSpan.Zero;

        public iAPIDevice()
        {
        }

        /// <summary>
        /// Copies a Device field by field; scalar and string values are assigned directly, while
        /// the license lists get new contents in this object's own lists.
        /// </summary>
        public iAPIDevice(Device device)
        {
            currentUsername = device.Username;
            currentPassword = device.Password;
            // Assigned to the field, not through the UrnUuid property, so neither the change guard
            // nor the MAC comparison runs while copying.
            urnUuid = device.UrnUuid;
            model = device.Model;
            firmwareVersion = device.FirmwareVersion;
            serialNumber = device.SerialNumber;
            productCode = device.HardwareID;
            manufacturer = device.Manufacturer;
            ipAddress = device.IpAddress;
            subnetIpAddress = device.SubnetIpAddress;
            macAddress = device.MacAddress;
            hostname = device.Hostname;
            deviceName = device.DeviceName;
            friendlyName = device.FriendlyName;
            httpPort = device.HttpPort;
            foundOnLatestSearch = device.FoundOnLatestSearch;
            isVisibleFromNic = device.IsVisibleFromNic;
            timeZoneInfo = device.TimeZoneInfo;
            utcTime = device.UtcTime;
            timeOffset = device.TimeOffset;
            currentStatus = device.CurrentStatus;
            securityType = device.SecurityType;
            iAPIType = device.IAPIVersion;
            credentialsType = device.CredentialsType;
            iconsType = device.IconsType;
            specificIAPIVersion = device.SpecificIAPIVer;
            iAPIVersionStrFormat = device.IAPIVersionStrFormat;
            forceHttpProtocol = device.ForceHttpProtocol;
            isInsightCamera = device.IsInsightCamera;
            isHttpsOnly = device.IsHttpsOnly;
            authType = device.Authentication;
            deviceType = device.DeviceType;
            license_Licensed = device.License_Licensed;
            license_Supported = device.License_Supported;
            license_Full_Suite_Index = device.License_Full_Suite_Index;

            // Both source license lists must be non-null, because foreach over null throws.
            // Because items are added to this object's own lists, later changes to the Device's
            // lists do not show up here.
            foreach (string expiry_Date in device.License_ExpiryDate)
            {
                license_ExpiryDate.Add(expiry_Date);
            }
            foreach (string license_type in device.License_LicenseType )
            {
                license_LicenseType.Add(license_type);
            }
        }


        /// <summary>
        /// Many properties are virtual so a subclass can override how they are read or stored; the
        /// non-virtual ones (Model, IPAddress, MacAddress and others) always use the fields.
        /// </summary>
        public virtual DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
            }
        }

        public virtual SpecificIAPIVersion SpecificIAPIVer
        {
            get
            {
                return specificIAPIVersion;
            }
            set
            {
                specificIAPIVersion = value;
            }
        }

        public virtual IAPIType IAPIVersion
        {
            get
            {
                return iAPIType;
            }
            set
            {
                iAPIType = value;
            }
        }

        public virtual string IAPIVersionStrFormat
        {
            get
            {
                return iAPIVersionStrFormat;
            }
            set
            {
                iAPIVersionStrFormat = value;
            }
        }

        public virtual CredentialsType CredentialsType
        {
            get
            {
                return credentialsType;
            }

            set
            {
                credentialsType = value;
            }
        }

        public virtual IconsType IconsType
        {
            get
            {
                return iconsType;
            }
            set
            {
                iconsType = value;
            }
        }

        public virtual Authentication Authentication
        {
            get
            {
                return authType;
            }
            set
            {
                authType = value;
            }
        }

        public virtual DeviceStatus CurrentStatus
        {
            get
            {
                return currentStatus;
            }
            set
            {
                currentStatus = value;
            }
        }

        public virtual SecurityType SecurityType
        {
            get
            {
                return securityType;
            }
            set
            {
                securityType = value;
            }
        }

        public virtual bool ForceHttpProtocol
        {
            get
            {
                return forceHttpProtocol;
            }
            set
            {
                forceHttpProtocol = value;
            }
        }

        public virtual bool FoundOnLatestSearch
        {
            get
            {
                return foundOnLatestSearch;
            }
            set
            {
                foundOnLatestSearch = value;
            }
        }

        /// <summary>
        /// The setter never throws; a refused change is logged and leaves the stored id as it was.
        /// </summary>
        public virtual string UrnUuid
        {
            get
            {
                return urnUuid;
            } 
            set
            {
                // Example: with "uuid:ABC" stored, setting "uuid:abc" matches ignoring case and is
                // stored in the new casing, while "uuid:XYZ" or null does not match and is
                // refused. Only the field's current value decides, so setting any value while the
                // field is empty is accepted.
                if (!String.IsNullOrEmpty(urnUuid) && (!urnUuid.Equals(value, StringComparison.OrdinalIgnoreCase)))
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: UrnUuid change disallowed: {1} ==> {2}",
                        DiagnosticHelper.CurrentLocation, urnUuid, value
                    );
                }
                else
                {
                    // The MAC check runs only when a MAC is already known and the new id passes
                    // IsRalraViaDevice. A mismatch is only logged: the id is still stored, and the
                    // MAC is left unchanged.
                    if (!string.IsNullOrEmpty(this.MacAddress) && DiscoveryHelper.IsRalraViaDevice(value))
                    {
                        // The expected MAC is derived from the new id; the comparison below is
                        // ordinal and case-sensitive, so a difference only in letter case or
                        // separators also counts as a disagreement.
                        string expectedMac = TORLEVO.Enterprise.NetUtilities.MacAddressInArpFormat(value);
                        if (!string.Equals(this.MacAddress, expectedMac))
                        {
                            DiagnosticHelper.AlwaysWriteLine("{0}: error: new UrnUuid disagrees with MACAddress: {1} !==> {2}",
                                DiagnosticHelper.CurrentLocation, value, this.MacAddress
                            );
                        }
                    }
                    // Reached on a first assignment, a case-only change or the same value,
                    // whatever the MAC check found.
                    urnUuid = value;
                }
            }
        }

        public string Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
            }
        }

        public string FirmWareVersion
        {
            get
            {
                return firmwareVersion;
            }
            set
            {
                firmwareVersion = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return productCode;
            }
            set
            {
                productCode = value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return manufacturer;
            }
            set
            {
                manufacturer = value;
            }
        }

        public string IPAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }

        public int HTTPPort
        {
            get
            {
                return httpPort;
            }
            set
            {
                httpPort = value;
            }
        }

        public string SubNetIPAddress
        {
            get
            {
                return subnetIpAddress;
            }
            set
            {
                subnetIpAddress = value;
            }
        }

        /// <summary>
        /// No checks here. Order matters for UrnUuid: the MAC comparison uses this value, so
        /// setting the MAC before the id enables the comparison, and setting the id first skips it.
        /// </summary>
        public string MacAddress
        {
            get
            {
                return macAddress;
            }
            set
            {
                macAddress = value;
            }
        }

        public string HostName
        {
            get
            {
                return hostname;
            }
            set
            {
                hostname = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                deviceName = value;
            }
        }

        /// <summary>
        /// Stored and returned as given, with no default applied; null until assigned unless the
        /// copy constructor supplied one.
        /// </summary>
        public string Password
        {
            get 
            {
                return currentPassword;
            }
            set 
            {
                currentPassword = value;
            }
        }

        public string UserName
        {
            get 
            {
                return currentUsername;
            }
            set 
            {
                currentUsername = value;
            }
        }
        /// <summary>
        /// Stored flags only; nothing in this class reads IsInsightCamera, IsHttpsOnly or
        /// ForceHttpProtocol to change its own behavior.
        /// </summary>
        public virtual bool IsInsightCamera
        {
            get
            {
                return isInsightCamera;
            }
            set
            {
                isInsightCamera = value;
            }
        }

        public virtual bool IsHttpsOnly
        {
            get
            {
                return isHttpsOnly;
            }
            set
            {
                isHttpsOnly = value;
            }
        }
        
        public virtual string FriendlyName
        {
            get
            {
                return friendlyName;
            }
            set
            {
                friendlyName = value;
            }
        }

        /// <summary>
        /// The getter returns the list itself, so callers that Add or Remove change this object's
        /// license data directly. The setter accepts null, and after that the copy constructor's
        /// foreach over this property on another object would throw.
        /// </summary>
        public List<string> License_ExpiryDate
        {
            get
            {
                 return license_ExpiryDate;
            }
            set
            {
                license_ExpiryDate = value;
            }
        }

        public List<string> License_LicenseType
        {
            get
            {
                return license_LicenseType;
            }
            set
            {
                license_LicenseType = value;
            }
        }

        public string License_Licensed
        {
            get
            {
                return license_Licensed;
            }
            set
            {
                license_Licensed = value;
            }
        }

        public bool License_Supported
        {
            get
            {
                return license_Supported;
            }
            set
            {
                license_Supported = value;
            }
        }

        public int License_Full_Suite_Index
        {
            get
            {
                return license_Full_Suite_Index;
            }
            set
            {
                license_Full_Suite_Index = value;
            }
        }

        /// <summary>
        /// No relationship among TimeZoneInfo, UtcTime and TimeOffset is enforced here; each is
        /// stored independently.
        /// </summary>
        public virtual TimeZoneInfo TimeZoneInfo
        {
            get
            {
                return timeZoneInfo;
            }
            set
            {
                timeZoneInfo = value;
            }
        }

        public virtual DateTime UtcTime
        {
            get
            {
                return utcTime;
            }
            set
            {
                utcTime = value;
            }
        }

        /// <summary>
        /// Unlike the other time properties this one is not virtual.
        /// </summary>
        public TimeSpan TimeOffset
        {
            get
            {
                return timeOffset;
            }
            set
            {
                timeOffset = value;
            }
        }

        public bool IsVisibleFromNic
        {
            get
            {
                return isVisibleFromNic;
            }
            set
            {
                isVisibleFromNic = value;
            }
        }

        /// <summary>
        /// An instance method that uses none of its own instance's state. It returns the first list
        /// entry whose id matches, or null when nothing matches. A null or empty id returns null
        /// before the list is touched; otherwise a null list throws in the foreach.
        /// </summary>
        public iAPIDevice GetDevice(string urnUuid, List<iAPIDevice> deviceList)
        {
            if (String.IsNullOrEmpty(urnUuid))
            {
                return null;
            }

            foreach (iAPIDevice device in deviceList)
            {
                // Uses == on strings, which is an exact, case-sensitive comparison, unlike the
                // case-insensitive check in the UrnUuid setter. Example: searching "uuid:abc" does
                // not find an entry stored as "uuid:ABC".
                if (device.UrnUuid == urnUuid)
                {
                    return device;
                }
            }
            return null;
        }
    }
}
