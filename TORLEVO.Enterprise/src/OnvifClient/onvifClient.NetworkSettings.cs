/*
 * Wraps the ONVIF device-management calls for a camera's network settings: IP address, hostname,
 * reboot, DNS, default gateway, firmware upgrade, NTP and the date-and-time wrapper. Each
 * operation builds a new DeviceClient from the NIC address, service address and credentials, makes
 * one request, and converts between plain strings and the generated ONVIF types. Overloads are
 * layered: the byte[] form calls the string form, and that calls the string[] form that does the
 * work. Success returns 0; a failure is traced, sent to syslog and mapped through
 * ReturnExceptionCode, except that thread-abort exceptions are rethrown. No state is kept between
 * calls, so they can be made in any order.
 */
using System;
using System.Net;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Xml.XPath;
using System.Management;
using System.Collections.Generic;
using Onvif.Device.Management;
using System.ServiceModel.Discovery;
using System.Linq;
using static TORLEVO.Enterprise.Utilities;

namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class onvifClient
    {
        #region SetIPAddress ::: IPC_ONVIF_SetNetworkInterfaces (Type : 862)
        public static int FnSetIPAddress(string nicIpAddress, string serviceAddress, string username, string password, string token, string newIpAddress, bool useDhcp, int subnetPrefixLength, out bool rebootRequired)
        {
            // An out parameter must be assigned on every path, so false is set before anything can
            // throw; the failure paths report this value.
            rebootRequired = false;
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                NetworkInterfaceSetConfiguration setConfig = new NetworkInterfaceSetConfiguration();

                Dbg.DebugTrace("via: {0}", serviceAddress);
                // The interface is always sent as enabled, whatever its current state on the
                // device.
                setConfig.Enabled = true;
                setConfig.EnabledSpecified = true;

                // With MTUSpecified false the MTU is left out of the request, so the device's
                // current MTU is not touched.
                setConfig.MTUSpecified = false;

                // The address family of newIpAddress decides which block is built, and only that
                // block is filled in. The other family's settings are left out of the request.
                if (!NetUtilities.IsIPv6(newIpAddress))
                {
                    Dbg.DebugTrace("Setting new IPv4 address: {0}", newIpAddress);
                    setConfig.IPv4 = new IPv4NetworkInterfaceSetConfiguration();
                    setConfig.IPv4.DHCP = useDhcp;
                    setConfig.IPv4.DHCPSpecified = true;
                    // A manual address is sent only when DHCP is off. With DHCP on, newIpAddress
                    // is traced but not sent.
                    if (!useDhcp)
                    {
                        setConfig.IPv4.Manual = new PrefixedIPv4Address[1];
                        setConfig.IPv4.Manual[0] = new PrefixedIPv4Address();
                        setConfig.IPv4.Manual[0].Address = newIpAddress;
                        setConfig.IPv4.Manual[0].PrefixLength = subnetPrefixLength;
                    }
                    // The family is enabled when DHCP is on or an address string was given. For
                    // example, useDhcp false with an empty newIpAddress marks IPv4 as disabled.
                    setConfig.IPv4.Enabled = useDhcp || !string.IsNullOrEmpty(newIpAddress);
                    setConfig.IPv4.EnabledSpecified = true;
                }
                else
                {
                    // The decorated form of an IPv6 address is removed before it is placed in the
                    // request, and the stripped value is also what the traces below show.
                    newIpAddress = NetUtilities.RemoveWindowsIPAddressDecorations(newIpAddress);
                    Dbg.DebugTrace("Setting new IPv6 address: {0}", newIpAddress);
                    setConfig.IPv6 = new IPv6NetworkInterfaceSetConfiguration();
                    // ONVIF's IPv6 DHCP setting is an enum rather than a bool, so true maps to
                    // Auto and false to Off.
                    setConfig.IPv6.DHCP = useDhcp ? IPv6DHCPConfiguration.Auto : IPv6DHCPConfiguration.Off;
                    setConfig.IPv6.DHCPSpecified = true;
                    if (!useDhcp)
                    {
                        setConfig.IPv6.Manual = new PrefixedIPv6Address[1];
                        setConfig.IPv6.Manual[0] = new PrefixedIPv6Address();
                        setConfig.IPv6.Manual[0].Address = newIpAddress;
                        setConfig.IPv6.Manual[0].PrefixLength = subnetPrefixLength;
                    }
                    setConfig.IPv6.Enabled = useDhcp || !string.IsNullOrEmpty(newIpAddress);
                    setConfig.IPv6.EnabledSpecified = true;
                }

                Dbg.DebugTrace("XAddr      : {0}", serviceAddress);
                Dbg.DebugTrace("Token      : {0}", token);
                Dbg.DebugTrace(".DHCP      : {0}", useDhcp);
                Dbg.DebugTrace(".newAddress: {0}", newIpAddress);
                Dbg.DebugTrace(".newprefix : {0}", subnetPrefixLength);

                // The device's reply is the reboot flag itself. It is copied to the out parameter
                // only when the call returns normally.
                rebootRequired = ipCamDevice.SetNetworkInterfaces(token, setConfig);

                Dbg.DebugTrace("Setting new IP address, succeeded= {0};  requires reboot= {1}", true, rebootRequired);

                return 0;
            }
            catch (CommunicationException ex)
            {
                // Communication faults are caught here before the general handler. rebootRequired
                // is still false in this path, because the assignment from SetNetworkInterfaces
                // never completed.
                Dbg.DebugTrace("SetNetworkInterfaces: succeeded= {0};  requires reboot= {1}", false, rebootRequired);
                Dbg.ReportException(ex, "Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                // If the fault message mentions receiving, the request is taken to have reached
                // the device, since changing the address can cut off the reply.
                // ReturnExceptionCode is still called, but its result is not returned; the method
                // reports 0 and no syslog message is sent.
                if (ex.Message.Contains("receiving"))
                {
                    Dbg.DebugTrace("ASSUMING the Setting new IP address, since the send worked but the receive failed!");
                    ReturnExceptionCode(ex);
                    return 0;
                }
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetNetworkInterfaces( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                return (int)ReturnExceptionCode(ex);
            }
            catch (Exception ex)
            {
                Dbg.DebugTrace("SetNetworkInterfaces: succeeded= {0};  requires reboot= {1}", false, rebootRequired);
                Dbg.ReportException(ex, "Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetNetworkInterfaces( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                // Thread-abort exceptions are rethrown after logging, so they are not turned into
                // an error code. Every other exception falls through to the mapped return value.
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region GetHostname ::: IPC_ONVIF_GetHostname (Type : 863)
        /// <summary>
        /// Byte form of the hostname query. The text is UTF-8 encoded, and an empty array is preset
        /// because the out parameter must be assigned before the call.
        /// </summary>
        public static int FnGetHostname(string nicIpAddress, string serviceAddress, string username, string password, out byte[] lpHostname)
        {
            lpHostname = new byte[0];
            string hostname;
            int status = FnGetHostname(nicIpAddress, serviceAddress, username, password, out hostname);
            // The null-coalesce turns a null Name from the device into zero bytes instead of an
            // exception. The status is returned unchanged even when the query failed and the
            // hostname is empty.
            lpHostname = System.Text.UTF8Encoding.UTF8.GetBytes(hostname ?? string.Empty);
            return status;
        }
        /// <summary>
        /// Reads the device's hostname. hostname stays empty on any failure, so callers should
        /// check the returned status rather than the string.
        /// </summary>
        public static int FnGetHostname(string nicIpAddress, string serviceAddress, string username, string password, out string hostname)
        {
            hostname = string.Empty;
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                // A null HostnameInformation makes the next line throw, and the catch maps that to
                // an error code.
                HostnameInformation info = ipCamDevice.GetHostname();
                hostname = info.Name;

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetHostname: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetHostname( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region SetHostname ::: IPC_ONVIF_SetHostname (Type : 864)
        /// <summary>
        /// Passes the hostname straight to the device with no checks; any validation is left to the
        /// device, whose fault returns as a mapped code.
        /// </summary>
        public static int FnSetHostname(string nicIpAddress, string serviceAddress, string username, string password, string hostname)
        {
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                ipCamDevice.SetHostname(hostname);

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "SetHostname: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetHostname( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region SystemReboot ::: IPC_ONVIF_FORCE_REBOOT (Type : 865)
        /// <summary>
        /// Byte form of the reboot request. It returns the device's reboot message as UTF-8 bytes
        /// along with the status.
        /// </summary>
        public static int FnSystemReboot(string nicIpAddress, string serviceAddress, string username, string password, out byte[] lpRebootMessage)
        {
            lpRebootMessage = new byte[0];
            string rebootMessage;
            int status = FnSystemReboot(nicIpAddress, serviceAddress, username, password, out rebootMessage);
            // On failure, rebootMessage is the empty string preset in the string overload, so this
            // produces an empty array.
            lpRebootMessage = System.Text.UTF8Encoding.UTF8.GetBytes(rebootMessage);
            return status;
        }
        /// <summary>
        /// Asks the device to reboot and hands back the text message the device returns. The
        /// connection may be lost once the device starts restarting.
        /// </summary>
        public static int FnSystemReboot(string nicIpAddress, string serviceAddress, string username, string password, out string rebootMessage)
        {
            rebootMessage = string.Empty;
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                rebootMessage = ipCamDevice.SystemReboot();

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "SystemReboot: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SystemReboot( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region GetDns ::: IPC_ONVIF_GetDNSAddress (Type : 866)
        /// <summary>
        /// Byte form of the DNS query. Only the first server survives, encoded as UTF-8, and isDhcp
        /// comes straight from the string overload.
        /// </summary>
        public static int FnGetDns(string nicIpAddress, string serviceAddress, string username, string password, out byte[] lpDnsServer, out bool isDhcp)
        {
            lpDnsServer = new byte[0];
            isDhcp = false;
            string dnsServer;
            int status = FnGetDns(nicIpAddress, serviceAddress, username, password, out dnsServer, out isDhcp);
            lpDnsServer = System.Text.UTF8Encoding.UTF8.GetBytes(dnsServer);
            return status;
        }

        public static int FnGetDns(string nicIpAddress, string serviceAddress, string username, string password, out string dnsServer, out bool isDhcp)
        {
            dnsServer = string.Empty;
            isDhcp = false;
            string[] dnsServers;
            int status = FnGetDns(nicIpAddress, serviceAddress, username, password, out dnsServers, out isDhcp);
            // The null check covers the case where the array overload did not get as far as
            // filling the list.
            if (dnsServers != null && dnsServers.Length > 0)
            {
                dnsServer = dnsServers[0];
                Dbg.DebugTrace("return DNS Server[{0}] = {1}", 0, dnsServers[0]);
                for (int i = 1; i < dnsServers.Length; i++)
                {
                    Dbg.WarningTrace("lost DNS Server[{0}] = {1}", i, dnsServers[i]);
                }
            }
            return status;
        }

        /// <summary>
        /// Builds the DNS server list from GetDNS. When the device says the servers come from DHCP
        /// it uses the DHCP list, otherwise the manual list. isDhcp reports which case applied.
        /// </summary>
        public static int FnGetDns(string nicIpAddress, string serviceAddress, string username, string password, out string[] dnsServers, out bool isDhcp)
        {
            dnsServers = new string[0];
            isDhcp = false;
            try
            {
                List<string> dnsList = new List<string>();

                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                DNSInformation dnsInfo = ipCamDevice.GetDNS();

                // FromDHCP is copied out before the lists are read, so isDhcp is correct even when
                // both lists are empty.
                isDhcp = dnsInfo.FromDHCP;

                // If FromDHCP is true but DNSFromDHCP is null, this test fails and control falls
                // to the manual list below. The DHCP flag stays true in that case.
                if (isDhcp && dnsInfo.DNSFromDHCP != null)
                {
                    for (int i = 0; i < dnsInfo.DNSFromDHCP.Length; i++)
                    {
                        // Each entry contributes exactly one string: the IPv4 address if it has
                        // one, otherwise the IPv6 address. That IPv6 value may itself be null when
                        // neither is set.
                        if (string.IsNullOrEmpty(dnsInfo.DNSFromDHCP[i].IPv4Address))
                        {
                            dnsList.Add(dnsInfo.DNSFromDHCP[i].IPv6Address);
                        }
                        else
                        {
                            dnsList.Add(dnsInfo.DNSFromDHCP[i].IPv4Address);
                        }
                    }
                }
                else if (dnsInfo.DNSManual != null)
                {
                    // Same rule as the DHCP branch. It runs when DHCP is off, or when DHCP is on
                    // but the device sent no DHCP list.
                    for (int i = 0; i < dnsInfo.DNSManual.Length; i++)
                    {
                        if (string.IsNullOrEmpty(dnsInfo.DNSManual[i].IPv4Address))
                        {
                            dnsList.Add(dnsInfo.DNSManual[i].IPv6Address);
                        }
                        else
                        {
                            dnsList.Add(dnsInfo.DNSManual[i].IPv4Address);
                        }
                    }
                }

                // With neither list present the result is an empty array and the status is 0. So
                // "no servers" is a success, not an error.
                dnsServers = dnsList.ToArray();

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetDns: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetDns( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region SetDns ::: IPC_ONVIF_SetDNSAddress (Type : 867)
        /// <summary>
        /// The single server is wrapped in a one-element array; a null or empty dnsServer is
        /// handled by the array overload below.
        /// </summary>
        public static int FnSetDns(string nicIpAddress, string serviceAddress, string username, string password, string dnsServer, bool isDhcp)
        {
            return FnSetDns(nicIpAddress, serviceAddress, username, password, new string[] { dnsServer }, isDhcp);
        }

        /// <summary>
        /// Sends the full DNS setting in one SetDNS call. Each entry becomes an ONVIF IPAddress
        /// tagged IPv4 or IPv6, and any search domains on the device are replaced by an empty list.
        /// </summary>
        public static int FnSetDns(string nicIpAddress, string serviceAddress, string username, string password, string[] dnsServers, bool isDhcp)
        {
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                // The array has the same length as dnsServers and keeps the same positions. A null
                // dnsServers array throws here and comes back as an error code.
                Onvif.Device.Management.IPAddress[] ipaddresses = new Onvif.Device.Management.IPAddress[dnsServers.Length];

                for(int i = 0; i < dnsServers.Length; i++)
                {
                    // A null or empty entry is skipped, which leaves its slot in ipaddresses null
                    // rather than shrinking the array.
                    if (!string.IsNullOrEmpty(dnsServers[i]))
                    {
                        ipaddresses[i] = new Onvif.Device.Management.IPAddress();
                        // The type tag and the matching address field are set together, so only
                        // one of IPv4Address and IPv6Address is filled for each entry.
                        if (!NetUtilities.IsIPv6(dnsServers[i]))
                        {
                            Dbg.DebugTrace("Setting new IPv4 DNS address [{0}] = {1}", i, dnsServers[i]);
                            ipaddresses[i].Type = IPType.IPv4;
                            ipaddresses[i].IPv4Address = dnsServers[i];
                        }
                        else
                        {
                            Dbg.DebugTrace("Setting new IPv6 DNS address [{0}] = {1}", i, dnsServers[i]);
                            ipaddresses[i].Type = IPType.IPv6;
                            ipaddresses[i].IPv6Address = NetUtilities.RemoveWindowsIPAddressDecorations(dnsServers[i]);
                        }
                    }
                }


                // An empty array rather than null is sent, so the request explicitly carries no
                // search domains.
                string[] searchDomain = new string[0];

                // isDhcp is forwarded as the FromDHCP flag, and the manual addresses are sent with
                // it regardless.
                ipCamDevice.SetDNS(isDhcp, searchDomain, ipaddresses);

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "SetDns: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetDns( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region GetDefaultGateway ::: IPC_ONVIF_GetRouter (Type : 868)
        public static int FnGetDefaultGateway(string nicIpAddress, string serviceAddress, string username, string password, out byte[] lpDefaultGateway)
        {
            lpDefaultGateway = new byte[0];
            string defaultGateway = string.Empty;
            int status = FnGetDefaultGateway(nicIpAddress, serviceAddress, username, password, out defaultGateway);
            // An empty gateway leaves the empty array in place. IPAddress.Parse sits outside any
            // try block, so a string that is not a literal address throws from this method instead
            // of returning a status.
            if (!string.IsNullOrEmpty(defaultGateway))
                lpDefaultGateway = System.Net.IPAddress.Parse(defaultGateway).GetAddressBytes();
            return status;
        }

        /// <summary>
        /// Keeps only the first gateway. Because the array overload adds IPv4 entries before IPv6
        /// ones, an IPv4 gateway wins whenever the device reports both.
        /// </summary>
        public static int FnGetDefaultGateway(string nicIpAddress, string serviceAddress, string username, string password, out string defaultGateway)
        {
            defaultGateway = string.Empty;
            string[] defaultGateways;
            int status = FnGetDefaultGateway(nicIpAddress, serviceAddress, username, password, out defaultGateways);
            if (defaultGateways != null && defaultGateways.Length > 0)
            {
                defaultGateway = defaultGateways[0];
            }
            return status;
        }

        /// <summary>
        /// Collects all default gateways from GetNetworkDefaultGateway, with the IPv4 list first
        /// and then the IPv6 list, in the order the device gives them.
        /// </summary>
        public static int FnGetDefaultGateway(string nicIpAddress, string serviceAddress, string username, string password, out string[] defaultGateways)
        {
            defaultGateways = new string[0];
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                List<string> lsDefaultGateways = new List<string>();

                Dbg.DebugTrace("via: {0}", serviceAddress);
                NetworkGateway gatewayInfo = ipCamDevice.GetNetworkDefaultGateway();

                // A null reply or null lists are treated as "no gateways", so the method returns
                // an empty array with status 0 rather than failing.
                if (gatewayInfo != null)
                {
                    if (gatewayInfo.IPv4Address != null)
                    {
                        for (int i = 0; i < gatewayInfo.IPv4Address.Length; i++)
                        {
                            Dbg.DebugTrace("Default IPv4 Gateway [{0}] = {1}", i, gatewayInfo.IPv4Address[i]);
                            lsDefaultGateways.Add(gatewayInfo.IPv4Address[i]);
                        }
                    }

                    if (gatewayInfo.IPv6Address != null)
                    {
                        for (int i = 0; i < gatewayInfo.IPv6Address.Length; i++)
                        {
                            Dbg.DebugTrace("Default IPv6 Gateway [{0}] = {1}", i, gatewayInfo.IPv6Address[i]);
                            lsDefaultGateways.Add(gatewayInfo.IPv6Address[i]);
                        }
                    }
                }

                defaultGateways = lsDefaultGateways.ToArray();

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetDefaultGateway: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetDefaultGateway( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region SetDefaultGateway ::: IPC_ONVIF_SetRouter (Type : 869)
        /// <summary>
        /// The single gateway is wrapped in a one-element array; the array overload skips it if it
        /// is null or empty.
        /// </summary>
        public static int FnSetDefaultGateway(string nicIpAddress, string serviceAddress, string username, string password, string newDefaultGateway)
        {
            return FnSetDefaultGateway(nicIpAddress, serviceAddress, username, password, new string[] { newDefaultGateway });
        }

        /// <summary>
        /// Replaces the device's default gateways with the given list. The device takes IPv4 and
        /// IPv6 addresses as separate arrays, so the input is sorted by family first.
        /// </summary>
        public static int FnSetDefaultGateway(string nicIpAddress, string serviceAddress, string username, string password, string[] newDefaultGateways)
        {
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                // split the gateways into an IPv4 list and an IPv6 list.
                List<string> ipv4NewDefaultGateways = new List<string>();
                List<string> ipv6NewDefaultGateways = new List<string>();

                for (int i = 0; i < newDefaultGateways.Length; i++)
                {
                    // Null and empty entries are dropped, so an input of {""} sends two empty
                    // lists.
                    if (!string.IsNullOrEmpty(newDefaultGateways[i]))
                    {
                        if (!NetUtilities.IsIPv6(newDefaultGateways[i]))
                        {
                            Dbg.DebugTrace("New IPv4 Gateway [{0}] = {1}", i, newDefaultGateways[i]);
                            ipv4NewDefaultGateways.Add(newDefaultGateways[i]);
                        }
                        else
                        {
                            Dbg.DebugTrace("New IPv6 Gateway [{0}] = {1}", i, newDefaultGateways[i]);
                            //remove any '[' and ']' decorations created to make IPv6 address parsing compatible with Windows.
                            ipv6NewDefaultGateways.Add(NetUtilities.RemoveWindowsIPAddressDecorations(newDefaultGateways[i]));
                        }
                    }
                }

                // Both arrays are always sent, even when empty. A family with no entries is
                // therefore sent as an empty gateway list.
                ipCamDevice.SetNetworkDefaultGateway(ipv4NewDefaultGateways.ToArray(), ipv6NewDefaultGateways.ToArray());

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "SetDefaultGateway: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetDefaultGateway( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion

        #region UpgradeFirmware ::: IPC_ONVIF_UPGRADE_FIRMWARE (Type : 877)
        /// <summary>
        /// Byte form of the firmware upgrade. It returns the result message as UTF-8 text, prefixed
        /// "dev: " on success or describing the error on failure.
        /// </summary>
        public static int FnUpgradeFirmware(string nicIpAddress, string serviceAddress, string username, string password, string fileLocation, bool usesDIME, out byte[] lpMessage)
        {
            lpMessage = new byte[0];
            string message;
            int status = FnUpgradeFirmware(nicIpAddress, serviceAddress, username, password, fileLocation, usesDIME, out message);
            lpMessage = System.Text.UTF8Encoding.UTF8.GetBytes(message);
            return status;
        }

        /// <summary>
        /// Uploads a firmware file as a SOAP attachment and calls UpgradeSystemFirmware. The file
        /// is sent by DIME or MTOM according to usesDIME, and the method returns 0 or a mapped
        /// error code.
        /// </summary>
        public static int FnUpgradeFirmware(string nicIpAddress, string serviceAddress, string username, string password, string fileLocation, bool usesDIME, out string message)
        {
            message = string.Empty;
            try
            {
                Dbg.DebugTrace("( {0}, {1}, {2}, {3}, {4}, ... )", nicIpAddress, serviceAddress, DisplayCredentials(username, password), fileLocation, usesDIME ? "DIME" : "MTOM");

                DeviceClient ipCamDevice = null;
                // The encoding decides which client factory is used. Both produce a DeviceClient,
                // so every step after this is the same for the two encodings.
                if (usesDIME)
                {
                    ipCamDevice = CreateDimeDeviceClient(nicIpAddress, serviceAddress, username, password);
                }
                else
                {
                    ipCamDevice = CreateMtomDeviceClient(nicIpAddress, serviceAddress, username, password);
                }

                // The attachment list belongs to the channel controller of this client, not to the
                // request object. That list is how the file bytes travel with the call.
                HttpChannelControllerBase mHttpChannel = SideChannelController(ipCamDevice);

                AttachmentData attachmentData = new AttachmentData();
                attachmentData.contentType = "application/octet-stream";
                attachmentData.Include = new Include();
                // Only the file name is used in the identifiers; the directory part of
                // fileLocation serves only to locate the file.
                string filename = System.IO.Path.GetFileName(fileLocation);
                // The cid: reference in the request body must match the attachment's id so the
                // device can pair them. For example, "C:\fw\cam v2.bin" gives "cid:cam%20v2.bin".
                attachmentData.Include.href = "cid:" + Uri.EscapeDataString(filename);
                string contentType = attachmentData.contentType + "; name=" + Uri.EscapeDataString(filename);

                // The same escaped href is used as the attachment id, and the content type adds
                // the escaped name. For example, "application/octet-stream; name=cam%20v2.bin".
                Attachment osverfile = new Attachment(attachmentData.Include.href, contentType, fileLocation);
                // Content-Disposition carries the unescaped file name, inside quotes, both as name
                // and as filename.
                osverfile.Headers["Content-Disposition"] = string.Format("attachment; name=\"{0}\"; filename=\"{0}\"", filename);
                osverfile.ContentTransferEncoding = "binary";
                 
                // The attachment is added before UpgradeSystemFirmware, the call that sends the
                // request.
                mHttpChannel.Attachments.Add(osverfile);

                // Whatever the device returns is prefixed with "dev: " so callers can tell a
                // device reply from an error text.
                message = "dev: " + ipCamDevice.UpgradeSystemFirmware(attachmentData);

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "UpgradeFirmware: Protocol = {0} Creds = {1} ServiceAddress = {2}", usesDIME ? "DIME" : "MTOM", DisplayCredentials(username, password), serviceAddress);

                // The SOAP fault code is preferred as the error message when there is one.
                message = "error: " + Dbg.SoapFaultCode(ex);
                // If there is no fault code the message is exactly "error: ". In that case it is
                // replaced by the exception type and message, for example "TimeoutException: ..."
                // with no "error: " prefix.
                if (message.Equals("error: "))  message = string.Format("{0}: {1}", ex.GetType().Name, ex.Message);

                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "UpgradeFirmware( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);

                // message has already been set before the rethrow check. A thread abort still
                // propagates, though, so the out value never reaches the caller in that case.
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;

                return (int)ReturnExceptionCode(ex);
            }
        }
        #endregion


        /// <summary>
        /// Byte form of the NTP query. It returns the first NTP server as UTF-8 bytes along with
        /// the DHCP flag.
        /// </summary>
        public static int FnGetNtp(string nicIpAddress, string serviceAddress, string username, string password, out byte[] lpNtpAddress, out bool usesDhcp)
        {
            lpNtpAddress = new byte[0];
            usesDhcp = false;
            string ntpAddress;
            int status = FnGetNtp(nicIpAddress, serviceAddress, username, password, out ntpAddress, out usesDhcp);
            lpNtpAddress = System.Text.UTF8Encoding.UTF8.GetBytes(ntpAddress);
            return status;
        }

        /// <summary>
        /// Keeps only the first NTP server and writes an AlwaysWriteLine warning for each one
        /// dropped. For example, a reply of three servers returns index 0 and logs indexes 1 and 2.
        /// </summary>
        public static int FnGetNtp(string nicIpAddress, string serviceAddress, string username, string password, out string ntpAddress, out bool usesDhcp)
        {
            ntpAddress = string.Empty;
            usesDhcp = false;
            string[] ntpAddresses;
            int status = FnGetNtp(nicIpAddress, serviceAddress, username, password, out ntpAddresses, out usesDhcp);
            // No null check is needed: the array overload assigns an array on every path, and it
            // is empty on failure.
            if (ntpAddresses.Length > 0)
                ntpAddress = ntpAddresses[0];
            for (int i = 1; i < ntpAddresses.Length; i++)
            {
                Dbg.AlwaysWriteLine("{0}: warning: lost NTP Server[{1}] = {2}", Dbg.CurrentLocation, i, ntpAddresses[i]);
            }
            return status;
        }

        /// <summary>
        /// Reads NTP servers from GetNTP. Each entry is turned into one string according to its
        /// host type: a DNS name, an IPv4 address or an IPv6 address.
        /// </summary>
        public static int FnGetNtp(string nicIpAddress, string serviceAddress, string username, string password, out string[] ntpAddresses, out bool usesDhcp)
        {
            ntpAddresses = new string[0];
            usesDhcp = false;
            try
            {
                List<string> ntpAddressesList = new List<string>();

                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                NTPInformation ntpInfo = ipCamDevice.GetNTP();
                // A null reply is logged and returns an empty list with status 0, not an error
                // code.
                if (ntpInfo != null)
                {
                    usesDhcp = ntpInfo.FromDHCP;
                    // Unlike the DNS query, there is no fallback here. When FromDHCP is true and
                    // NTPFromDHCP is null, the manual list is not read and the result is empty.
                    if (usesDhcp)
                    {
                        if (ntpInfo.NTPFromDHCP != null)
                        {
                            for (int i = 0; i < ntpInfo.NTPFromDHCP.Length; i++)
                            {
                                // The switch has no default branch, so an entry whose Type is not
                                // DNS, IPv4 or IPv6 adds nothing.
                                switch(ntpInfo.NTPFromDHCP[i].Type)
                                {
                                    case NetworkHostType.DNS:
                                        ntpAddressesList.Add(ntpInfo.NTPFromDHCP[i].DNSname);
                                        break;
                                    case NetworkHostType.IPv4:
                                        ntpAddressesList.Add(ntpInfo.NTPFromDHCP[i].IPv4Address);
                                        break;
                                    case NetworkHostType.IPv6:
                                        ntpAddressesList.Add(ntpInfo.NTPFromDHCP[i].IPv6Address);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            Dbg.AlwaysWriteLine("{0}: error: GetNTP() usesDHCP but null == NTPFromDHCP", Dbg.CurrentLocation);
                        }
                    }
                    else
                    {
                        // A missing manual list is logged only at debug level and gives an empty
                        // result.
                        if (ntpInfo.NTPManual != null)
                        {
                            for (int i = 0; i < ntpInfo.NTPManual.Length; i++)
                            {
                                switch (ntpInfo.NTPManual[i].Type)
                                {
                                    case NetworkHostType.DNS:
                                        ntpAddressesList.Add(ntpInfo.NTPManual[i].DNSname);
                                        break;
                                    case NetworkHostType.IPv4:
                                        ntpAddressesList.Add(ntpInfo.NTPManual[i].IPv4Address);
                                        break;
                                    case NetworkHostType.IPv6:
                                        ntpAddressesList.Add(ntpInfo.NTPManual[i].IPv6Address);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            Dbg.AlwaysWriteLine("{0}: debug: GetNTP() !usesDHCP but null == NTPManual", Dbg.CurrentLocation);
                        }
                    }
                }
                else
                {
                    Dbg.AlwaysWriteLine("{0}: error: GetNTP() null == info", Dbg.CurrentLocation);
                }

                ntpAddresses = ntpAddressesList.ToArray();

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetNtp: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetNtp( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// The single server is wrapped in a one-element array. Unlike the DNS and gateway setters,
        /// a null or empty value is still sent as an entry.
        /// </summary>
        public static int FnSetNtp(string nicIpAddress, string serviceAddress, string username, string password, string ntpAddress, bool usesDhcp)
        {
            return FnSetNtp(nicIpAddress, serviceAddress, username, password, new string[] { ntpAddress }, usesDhcp);
        }

        /// <summary>
        /// Replaces the device's NTP servers in one SetNTP call. Each string is classified as an
        /// IPv6 address, an IPv4 address, or a DNS name.
        /// </summary>
        public static int FnSetNtp(string nicIpAddress, string serviceAddress, string username, string password, string[] ntpAddresses, bool usesDhcp)
        {
            try
            {
                DeviceClient ipCamDevice = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                List<NetworkHost> networkHosts = new List<NetworkHost>();

                // Every input string yields exactly one NetworkHost, so the device receives as
                // many entries as ntpAddresses holds. A null ntpAddresses array throws and is
                // mapped to an error code.
                for(int i = 0; i < ntpAddresses.Length; i++)
                {
                    NetworkHost nhost = new NetworkHost();
                    System.Net.IPAddress ip;
                    if (System.Net.IPAddress.TryParse(ntpAddresses[i], out ip))
                    {
                        // The address family comes from the parsed IPAddress, not from the text.
                        // The original string, not the parsed form, is what gets stored.
                        if(NetUtilities.IsIPv6(ip))
                        {
                            Dbg.DebugTrace("New IPv6 NTP [{0}] = {1}", i, ntpAddresses[i]);
                            nhost.Type = NetworkHostType.IPv6;
                            nhost.IPv6Address = ntpAddresses[i];
                        }
                        else
                        {
                            Dbg.DebugTrace("New IPv4 NTP [{0}] = {1}", i, ntpAddresses[i]);
                            nhost.Type = NetworkHostType.IPv4;
                            nhost.IPv4Address = ntpAddresses[i];
                        }
                    }
                    else
                    {
                        // Strings that do not parse are sent as DNS names. For example,
                        // "ntp.local" becomes a DNS entry, and so do an empty string and null,
                        // since TryParse rejects both.
                        Dbg.DebugTrace("New DNS  NTP [{0}] = {1}", i, ntpAddresses[i]);
                        nhost.Type = NetworkHostType.DNS;
                        nhost.DNSname = ntpAddresses[i];
                    }

                    networkHosts.Add(nhost);
                }

                // usesDhcp is sent as FromDHCP, and the manual host list goes with it regardless
                // of that flag.
                ipCamDevice.SetNTP(usesDhcp, networkHosts.ToArray());

                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "SetNtp: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetNtp( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
                return (int)ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// Byte form of the date-and-time query. It returns the time zone as UTF-8 bytes and passes
        /// the date and time fields and the NTP and DST flags straight through.
        /// </summary>
        public static int FnGetSystemDateAndTime(string nicIpAddress, string serviceAddress, string username, string password, out byte[] lpTimeZone, out int year, out int month, out int day, out int hour, out int minute, out int second, out bool usesNtp, out bool usesDst)
        {
            lpTimeZone = new byte[0];
            year = month = day = 0;
            hour = minute = second = 0;
            usesNtp = usesDst = false;

            string timeZone;

            // Every out value is assigned above because C# requires it. The string overload then
            // overwrites them all, whether or not its query succeeded.
            int status = FnGetSystemDateAndTime(nicIpAddress, serviceAddress, username, password, out timeZone, out year, out month, out day, out hour, out minute, out second, out usesNtp, out usesDst);

            // The time-zone text is converted to UTF-8 bytes, and the status of the string
            // overload is returned unchanged.
            lpTimeZone = System.Text.UTF8Encoding.UTF8.GetBytes(timeZone);
            return status;
        }
    }
}
