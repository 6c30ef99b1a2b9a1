using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Xml;
using System.Xml.Serialization;
using Onvif.Device.Management;
using IPAddress = System.Net.IPAddress;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Entry points for the common classes.
    /// </summary>
    public partial class onvifClient
    {
        #region DO NOT EDIT

        /// <summary>
        /// Return a string represenatation of the XmlAttribute[] parameter.
        /// The padPrefix parameter controls the Prefix alignment vs the OuterXml attribute.
        /// </summary>
        private static string DbgString_AnyAttr(string prefix, int padPrefix, XmlAttribute[] anyAttr)
        {
            string s = string.Empty;
            try
            {
                if (anyAttr == null)
                {
                    s += string.Format("{0} = null\n", prefix.PadRight(padPrefix));
                }
                else
                {
                    for (int i = 0; i < anyAttr.Length; ++i)
                    {
                        string name = string.Format("{0}[{1}]", prefix, i);
                        if (anyAttr[i] == null)
                        {
                            s += string.Format("{0} = null\n", name.PadRight(padPrefix));
                        }
                        else
                        {
                            s += string.Format("{0} = {1}\n", name.PadRight(padPrefix), anyAttr[i].OuterXml);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Dbg.ReportException(e);
                if (Dbg.ContainsThreadAbortException(e)) throw;
                if (!s.EndsWith("\n")) s += "\n";
                s += e.GetType().Name + ":" + e.Message + "\n";
            }
            return s;
        }

        /// <summary>
        /// Return a string represenatation of the XmlElement[] parameter.
        /// The padPrefix parameter controls the Prefix alignment vs the OuterXml attribute.
        /// </summary>
        private static string DbgString_Any(string prefix, int padPrefix, XmlElement[] any)
        {
            string s = string.Empty;
            try
            {
                if (any == null)
                {
                    s += string.Format("{0} = null\n", prefix.PadRight(padPrefix));
                }
                else
                {
                    for (int i = 0; i < any.Length; ++i)
                    {
                        string name = string.Format("{0}[{1}]", prefix, i);
                        if (any[i] == null)
                        {
                            s += string.Format("{0} = null\n", name.PadRight(padPrefix));
                        }
                        else
                        {
                            s += string.Format("{0} = {1}\n", name.PadRight(padPrefix), any[i].OuterXml);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Dbg.ReportException(e);
                if (Dbg.ContainsThreadAbortException(e)) throw;
                if (!s.EndsWith("\n")) s += "\n";
                s += e.GetType().Name + ":" + e.Message + "\n";
            }
            return s;
        }

        /// <summary>
        /// Emit a DebugTrace with tag to display a Device.Management.NetworkInterface.
        /// </summary>
        private static void DbgTrace_NetworkInterface(Onvif.Device.Management.NetworkInterface net, string tag)
        {
            string s = string.Empty;
            try
            {
                s += string.Format(".token                                   = {0}\n", net.token);
                s += string.Format(".Enabled                                 = {0}\n", net.Enabled);
                if (net.Info == null)
                {
                    s += string.Format(".Info                                    = null\n");
                }
                else
                {
                    s += string.Format(".Info.Name                               = {0}\n", net.Info.Name);
                    s += string.Format(".Info.HwAddress                          = {0}\n", net.Info.HwAddress);
                    s += string.Format(".Info.MTU                                = {0}\n", net.Info.MTU);
                    s += string.Format(".Info.MTUSpecified                       = {0}\n", net.Info.MTUSpecified);
                }
                if (net.Link == null)
                {
                    s += string.Format(".Link                                    = null\n");
                }
                else
                {
                    s += string.Format(".Link.InterfaceType                      = {0}\n", net.Link.InterfaceType);
                    if (net.Link.AdminSettings == null)
                    {
                        s += string.Format(".Link.AdminSettings                      = null\n");
                    }
                    else
                    {
                        s += string.Format(".Link.AdminSettings.AutoNegotiation      = {0}\n", net.Link.AdminSettings.AutoNegotiation);
                        s += string.Format(".Link.AdminSettings.Speed                = {0}\n", net.Link.AdminSettings.Speed);
                        s += string.Format(".Link.AdminSettings.Duplex               = {0}\n", net.Link.AdminSettings.Duplex);
                    }
                    if (net.Link.OperSettings == null)
                    {
                        s += string.Format(".Link.OperSettings                       = null\n");
                    }
                    else
                    {
                        s += string.Format(".Link.OperSettings.AutoNegotiation       = {0}\n", net.Link.OperSettings.AutoNegotiation);
                        s += string.Format(".Link.OperSettings.Speed                 = {0}\n", net.Link.OperSettings.Speed);
                        s += string.Format(".Link.OperSettings.Duplex                = {0}\n", net.Link.OperSettings.Duplex);
                    }
                }
                if (net.IPv4 == null)
                {
                    s += string.Format(".IPv4                                    = null\n");
                }
                else
                {
                    s += string.Format(".IPv4.Enabled                            = {0}\n", net.IPv4.Enabled);
                    if (net.IPv4.Config == null)
                    {
                        s += string.Format(".IPv4.Config                             = null\n");
                    }
                    else
                    {
                        s += string.Format(".IPv4.Config.DHCP                        = {0}\n", net.IPv4.Config.DHCP);
                        if (net.IPv4.Config.Manual == null)
                        {
                            s += string.Format(".IPv4.Config.Manual                      = null\n");
                        }
                        else
                        {
                            for (int i = 0; i < net.IPv4.Config.Manual.Length; ++i)
                            {
                                if (net.IPv4.Config.Manual[i] == null)
                                {
                                    s += string.Format(".IPv4.Config.Manual[{0}]                   = null\n", i);
                                }
                                else
                                {
                                    s += string.Format(".IPv4.Config.Manual[{0}]                   = {1} /{2}\n", i, net.IPv4.Config.Manual[i].Address, net.IPv4.Config.Manual[i].PrefixLength);
                                }
                            }
                        }
                        if (net.IPv4.Config.LinkLocal == null)
                        {
                            s += string.Format(".IPv4.Config.LinkLocal                   = null\n");
                        }
                        else
                        {
                            s += string.Format(".IPv4.Config.LinkLocal                   = {0} /{1}\n", net.IPv4.Config.LinkLocal.Address, net.IPv4.Config.LinkLocal.PrefixLength);
                        }
                        if (net.IPv4.Config.FromDHCP == null)
                        {
                            s += string.Format(".IPv4.Config.FromDHCP                    = null\n");
                        }
                        else
                        {
                            s += string.Format(".IPv4.Config.FromDHCP                    = {0} /{1}\n", net.IPv4.Config.FromDHCP.Address, net.IPv4.Config.FromDHCP.PrefixLength);
                        }
                        s += DbgString_AnyAttr(".IPv4.Config.AnyAttr", 40, net.IPv4.Config.AnyAttr);
                        s += DbgString_Any(".IPv4.Config.Any", 40, net.IPv4.Config.Any);
                    }
                }
                if (net.IPv6 == null)
                {
                    s += string.Format(".IPv6                                    = null\n");
                }
                else
                {
                    s += string.Format(".IPv6.Enabled                            = {0}\n", net.IPv6.Enabled);
                    if (net.IPv6.Config == null)
                    {
                        s += string.Format(".IPv6.Config                             = null\n");
                    }
                    else
                    {
                        s += string.Format(".IPv6.Config.DHCP                        = {0}\n", net.IPv6.Config.DHCP);
                        s += string.Format(".IPv6.Config.AcceptRouterAdvert          = {0}\n", net.IPv6.Config.AcceptRouterAdvert);
                        s += string.Format(".IPv6.Config.AcceptRouterAdvertSpecified = {0}\n", net.IPv6.Config.AcceptRouterAdvertSpecified);
                        if (net.IPv6.Config.Manual == null)
                        {
                            s += string.Format(".IPv6.Config.Manual                      = null\n");
                        }
                        else
                        {
                            for (int i = 0; i < net.IPv6.Config.Manual.Length; ++i)
                            {
                                if (net.IPv6.Config.Manual[i] == null)
                                {
                                    s += string.Format(".IPv6.Config.Manual[{0}]                   = null\n", i);
                                }
                                else
                                {
                                    s += string.Format(".IPv6.Config.Manual[{0}]                   = {1} /{2}\n", i, net.IPv6.Config.Manual[i].Address, net.IPv6.Config.Manual[i].PrefixLength);
                                }
                            }
                        }
                        if (net.IPv6.Config.LinkLocal == null)
                        {
                            s += string.Format(".IPv6.Config.LinkLocal                   = null\n");
                        }
                        else
                        {
                            for (int i = 0; i < net.IPv6.Config.LinkLocal.Length; ++i)
                            {
                                if (net.IPv6.Config.LinkLocal[i] == null)
                                {
                                    s += string.Format(".IPv6.Config.LinkLocal[{0}]                = null\n", i);
                                }
                                else
                                {
                                    s += string.Format(".IPv6.Config.LinkLocal[{0}]                = {1} /{2}\n", i, net.IPv6.Config.LinkLocal[i].Address, net.IPv6.Config.LinkLocal[i].PrefixLength);
                                }
                            }
                        }
                        if (net.IPv6.Config.FromDHCP == null)
                        {
                            s += string.Format(".IPv6.Config.FromDHCP                    = null\n");
                        }
                        else
                        {
                            for (int i = 0; i < net.IPv6.Config.FromDHCP.Length; ++i)
                            {
                                if (net.IPv6.Config.FromDHCP[i] == null)
                                {
                                    s += string.Format(".IPv6.Config.FromDHCP[{0}]                 = null\n", i);
                                }
                                else
                                {
                                    s += string.Format(".IPv6.Config.FromDHCP[{0}]                 = {1} /{2}\n", i, net.IPv6.Config.FromDHCP[i].Address, net.IPv6.Config.FromDHCP[i].PrefixLength);
                                }
                            }
                        }
                        if (net.IPv6.Config.FromRA == null)
                        {
                            s += string.Format(".IPv6.Config.FromRA                      = null\n");
                        }
                        else
                        {
                            for (int i = 0; i < net.IPv6.Config.FromRA.Length; ++i)
                            {
                                if (net.IPv6.Config.FromRA[i] == null)
                                {
                                    s += string.Format(".IPv6.Config.FromRA[{0}]                   = null\n", i);
                                }
                                else
                                {
                                    s += string.Format(".IPv6.Config.FromRA[{0}]                   = {1} /{2}\n", i, net.IPv6.Config.FromRA[i].Address, net.IPv6.Config.FromRA[i].PrefixLength);
                                }
                            }
                        }
                        if (net.IPv6.Config.Extension == null)
                        {
                            s += string.Format(".IPv6.Config.Extension                   = null\n");
                        }
                        else
                        {
                            s += DbgString_Any(".IPv6.Config.Extension.Any", 40, net.IPv6.Config.Extension.Any);
                        }
                        s += DbgString_AnyAttr(".IPv6.Config.AnyAttr", 40, net.IPv6.Config.AnyAttr);
                    }
                }
                if (net.Extension == null)
                {
                    s += string.Format(".Extension                               = null\n");
                }
                else
                {
                    s += string.Format(".Extension.InterfaceType                 = {0}\n", net.Extension.InterfaceType);
                    s += DbgString_Any(".Extension.Any", 40, net.Extension.Any);
                    if (net.Extension.Dot3 == null)
                    {
                        s += string.Format(".Extension.Dot3                          = null\n");
                    }
                    else
                    {
                        for (int i = 0; i < net.Extension.Dot3.Length; ++i)
                        {
                            s += DbgString_Any(string.Format(".Extension.Dot3[{0}].Any", i), 40, net.Extension.Dot3[i].Any);
                            s += DbgString_AnyAttr(string.Format(".Extension.Dot3[{0}].AnyAttr", i), 40, net.Extension.Dot3[i].AnyAttr);
                        }
                    }
                }
                s += DbgString_AnyAttr(".Extension.AnyAttr", 40, net.AnyAttr);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e);
                if (Dbg.ContainsThreadAbortException(e)) throw;
                if (!s.EndsWith("\n")) s += "\n";
                s += e.GetType().Name + ":" + e.Message + "\n";
            }
            Dbg.DebugTrace("{0}\n{1}", tag, s.Replace("\n", "\r\n").Replace("\r\r", "\r"));
            return;
        }


        /// <summary>
        /// This function retrieves a valid IP Address from this device.
        /// The token parameter is the Onvif service-token to identify this NIC object on the device,
        /// the macAddress is the Hardware (MAC) address of this NIC object, and
        /// the ipAddress, isDhcp, and prefix define the IP Addressing used in this
        /// NIC object on this device corresponding to the serviceAddress parameter
        /// sent into this function.
        ///
        /// Return 0 for Success, or an Error Number given in the table at @ref ReturnCodes .
        /// </summary>
        /// 
        /// <param name="nicIpAddress">This is the address of the NIC on the local machine to use
        /// to access the device.</param>
        /// <param name="serviceAddress">This is the service address for access to the Device.</param>
        /// <param name="username">This is the authorized username for access to the Device.</param>
        /// <param name="password">This is the password for the <paramref name="username"/>.</param>
        /// <param name="token">This is a returned reference - the device's ONVIF-service reference
        /// for this Network Interface Connector.  This string is filled in by successful return,
        /// or empty on failure.</param>
        /// <param name="macAddress">This is a returned reference - the Hardware (MAC) Address for
        /// this Network Interface Connector.  This string is filled in by successful return,
        /// or empty on failure.</param>
        /// <param name="ipAddress">This is a returned reference - the IP Address for
        /// this Network Interface Connector.  This string is filled in by successful return,
        /// or empty on failure.</param>
        /// <param name="isDhcp">This is a returned flag, the Device is using DHCP on this Network
        /// Interface Connector, or not.  This value is valid only on success.  On failure, the value
        /// is defined as @constant false .</param>
        /// <param name="prefixLength">This is a returned reference - the IP Address prefix for
        /// this Network Interface Connector.  This value is valid only on success.  On failure, the value
        /// is defined as @constant 0 .</param>
        /// <returns>@constant 0 on success, or an Error Number given in the table at @ref
        /// ReturnCodes . </returns>
        public static int FnGetNetworkInfo(string nicIpAddress, string serviceAddress, string username, string password, out string token, out string macAddress, out string ipAddress, out bool isDhcp, out int prefixLength)
        {
            token = string.Empty;
            macAddress = string.Empty;
            ipAddress = string.Empty;
            isDhcp = false;
            prefixLength = 0;

            // Local Variables                                          // Purpose:
            string tempToken = string.Empty;                            // Hold aside from output until success found
            string tempMacAddress = string.Empty;                       // Hold aside from output until success found
            string tempIpAddress = string.Empty;                        // Hold aside from output until success found
            bool tempIsDhcp = false;                                    // Hold aside from output until success found
            int tempPrefixLength = 0;                                   // Hold aside from output until success found

            Dbg.DebugTrace("( {0}, {1}, {2}, {3}, ... )", nicIpAddress, serviceAddress, username, "********");

            // Local parameters                                         // purpose:                      (Reference)
            string serviceIp = InternalServiceIpFromServiceAddress(serviceAddress);    // Extract the Ip Address from the service address
            bool wantIpv6 = serviceAddress.Contains("://[");    // true IFF want IPv6 [ugly IPv6-in-URL syntax] (RFC 2732)

            try
            {
                var dev = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);

                var nets = dev.GetNetworkInterfaces();
                bool successFound = false;

                if ((nets != null) && (0 != nets.Length))
                {
                    Dbg.DebugTrace("Device has {0} NIC{1}", nets.Length, 1 == nets.Length ? "" : "s");

                    for (int i = 0; i < nets.Length; ++i)
                    {
                        DbgTrace_NetworkInterface(nets[i], string.Format("nets[{0}]", i));
                    }

                    for (int n = 0; n < nets.Length; ++n)
                    {
                        // Grab the token and Mac Address                       // Reference nets[n].
                        tempToken = nets[n].token;                              // .token
                        tempMacAddress = nets[n].Info.HwAddress;                // .Info.HwAddress
                        if (nets[n].IPv4 != null && nets[n].IPv4.Config != null) // .IPv4.Config
                        {
                            tempIsDhcp = nets[n].IPv4.Config.DHCP;
                            if (tempIsDhcp)
                            {
                                if (nets[n].IPv4.Config.FromDHCP != null && nets[n].IPv4.Config.FromDHCP.Address != null) // .IPv4.Config.FromDHCP.Address
                                {
                                    tempIpAddress = nets[n].IPv4.Config.FromDHCP.Address;
                                    tempPrefixLength = nets[n].IPv4.Config.FromDHCP.PrefixLength;
                                    if (!string.IsNullOrEmpty(tempIpAddress))
                                    {
                                        Dbg.DebugTrace("found FromDHCP IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                        IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                        if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && !wantIpv6)
                                        {
                                            Dbg.DebugTrace("choosing FromDHCP IP Address: {0} / {1} ( {2}, {3}, {4} )", tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                            successFound = true;
                                            token = tempToken;
                                            macAddress = tempMacAddress;
                                            ipAddress = tempIpAddress;
                                            prefixLength = tempPrefixLength;
                                            isDhcp = tempIsDhcp;
                                        }
                                    }
                                }
                                if (nets[n].IPv4.Config.Manual != null && 0 != nets[n].IPv4.Config.Manual.Length) // .IPv4.Config.Manual[].Address
                                {
                                    for (int i = 0; i < nets[n].IPv4.Config.Manual.Length; ++i)
                                    {
                                        tempIpAddress = nets[n].IPv4.Config.Manual[i].Address;
                                        tempPrefixLength = nets[n].IPv4.Config.Manual[i].PrefixLength;
                                        if (!string.IsNullOrEmpty(tempIpAddress))                       // It's OK to emit a trace for what would be called in the past an "error"
                                        {
                                            Dbg.WarningTrace("found Manual IP Address (but says uses IPv4 DHCP): {0} / {1}", tempIpAddress, tempPrefixLength);

                                            IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                            if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && !wantIpv6)
                                            {
                                                Dbg.WarningTrace("choosing Manual[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                                successFound = true;
                                                token = tempToken;
                                                macAddress = tempMacAddress;
                                                ipAddress = tempIpAddress;
                                                prefixLength = tempPrefixLength;
                                                isDhcp = tempIsDhcp;

                                                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, " [{0}] says uses IPv4 DHCP, but returning Manual IP Address: {1} / {2}", tempMacAddress, tempIpAddress, tempPrefixLength);
                                            }
                                        }
                                    }
                                }
                                if (nets[n].IPv4.Config.LinkLocal != null && nets[n].IPv4.Config.LinkLocal.Address != null) // .IPv4.Config.LinkLocal.Address
                                {
                                    tempIpAddress = nets[n].IPv4.Config.LinkLocal.Address;
                                    tempPrefixLength = nets[n].IPv4.Config.LinkLocal.PrefixLength;

                                    Dbg.WarningTrace("found LinkLocal IP Address (but says uses IPv4 DHCP): {0} / {1}", tempIpAddress, tempPrefixLength);

                                    IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                    if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && !wantIpv6)
                                    {
                                        Dbg.WarningTrace("choosing LinkLocal IP Address: {0} / {1} ( {2}, {3}, {4} )", tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                        successFound = true;
                                        token = tempToken;
                                        macAddress = tempMacAddress;
                                        ipAddress = tempIpAddress;
                                        prefixLength = tempPrefixLength;
                                        isDhcp = tempIsDhcp;

                                        SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, " [{0}] says uses IPv4 DHCP, but returning LinkLocal IP Address: {1} / {2}", tempMacAddress, tempIpAddress, tempPrefixLength);
                                    }
                                }
                            }
                            if (nets[n].IPv4.Config.Manual != null && 0 != nets[n].IPv4.Config.Manual.Length) // .IPv4.Config.Manual[].Address
                            {
                                for (int i = 0; i < nets[n].IPv4.Config.Manual.Length; ++i)
                                {
                                    tempIpAddress = nets[n].IPv4.Config.Manual[i].Address;
                                    tempPrefixLength = nets[n].IPv4.Config.Manual[i].PrefixLength;
                                    if (!string.IsNullOrEmpty(tempIpAddress))
                                    {
                                        Dbg.DebugTrace("found Manual IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                        IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                        if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && !wantIpv6)
                                        {
                                            Dbg.DebugTrace("choosing Manual[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                            successFound = true;
                                            token = tempToken;
                                            macAddress = tempMacAddress;
                                            ipAddress = tempIpAddress;
                                            prefixLength = tempPrefixLength;
                                            isDhcp = tempIsDhcp;
                                        }
                                    }
                                }
                            }
                            if (nets[n].IPv4.Config.LinkLocal != null && nets[n].IPv4.Config.LinkLocal.Address != null) // .IPv4.Config.LinkLocal.Address
                            {
                                tempIpAddress = nets[n].IPv4.Config.LinkLocal.Address;
                                tempPrefixLength = nets[n].IPv4.Config.LinkLocal.PrefixLength;

                                Dbg.DebugTrace("found LinkLocal IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && !wantIpv6)
                                {
                                    Dbg.DebugTrace("choosing LinkLocal IP Address: {0} / {1} ( {2}, {3}, {4} )", tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                    successFound = true;
                                    token = tempToken;
                                    macAddress = tempMacAddress;
                                    ipAddress = tempIpAddress;
                                    prefixLength = tempPrefixLength;
                                    isDhcp = tempIsDhcp;
                                }
                            }
                        }
                        if (nets[n].IPv6 != null && nets[n].IPv6.Config != null) // .IPv6.Config
                        {
                            // NOTE instances with .IPv6.Config.DHCP == IPv6DHCPConfiguration.Auto
                            // is handled in the DHCP==true instances
                            tempIsDhcp = nets[n].IPv6.Config.DHCP != IPv6DHCPConfiguration.Off;
                            if (tempIsDhcp)
                            {
                                if (nets[n].IPv6.Config.FromDHCP != null && 0 != nets[n].IPv6.Config.FromDHCP.Length) // .IPv6.Config.FromDHCP
                                {
                                    for (int i = 0; i < nets[n].IPv6.Config.FromDHCP.Length; ++i)
                                    {
                                        tempIpAddress = nets[n].IPv6.Config.FromDHCP[i].Address;
                                        tempPrefixLength = nets[n].IPv6.Config.FromDHCP[i].PrefixLength;
                                        if (!string.IsNullOrEmpty(tempIpAddress))
                                        {
                                            Dbg.DebugTrace("found FromDHCP IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                            IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                            if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                            {
                                                Dbg.DebugTrace("choosing FromDHCP[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                                successFound = true;
                                                token = tempToken;
                                                macAddress = tempMacAddress;
                                                ipAddress = tempIpAddress;
                                                prefixLength = tempPrefixLength;
                                                isDhcp = tempIsDhcp;
                                            }
                                        }
                                    }
                                }
                                if (nets[n].IPv6.Config.Manual != null && 0 != nets[n].IPv6.Config.Manual.Length) // .IPv6.Config.Manual[].Address
                                {
                                    for (int i = 0; i < nets[n].IPv6.Config.Manual.Length; ++i)
                                    {
                                        tempIpAddress = nets[n].IPv6.Config.Manual[i].Address;
                                        tempPrefixLength = nets[n].IPv6.Config.Manual[i].PrefixLength;
                                        if (!string.IsNullOrEmpty(tempIpAddress))
                                        {
                                            Dbg.WarningTrace("found Manual IP Address (but says uses IPv6 DHCP): {0} / {1}", tempIpAddress, tempPrefixLength);

                                            IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                            if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                            {
                                                Dbg.WarningTrace("choosing Manual[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                                successFound = true;
                                                token = tempToken;
                                                macAddress = tempMacAddress;
                                                ipAddress = tempIpAddress;
                                                prefixLength = tempPrefixLength;
                                                isDhcp = tempIsDhcp;

                                                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, " [{0}] says uses IPv6 DHCP, but returning Manual IP Address: {1} / {2}", tempMacAddress, tempIpAddress, tempPrefixLength);
                                            }
                                        }
                                    }
                                }
                                if (nets[n].IPv6.Config.FromRA != null && 0 != nets[n].IPv6.Config.FromRA.Length) // .IPv6.Config.FromRA
                                {
                                    for (int i = 0; i < nets[n].IPv6.Config.FromRA.Length; ++i)
                                    {
                                        tempIpAddress = nets[n].IPv6.Config.FromRA[i].Address;
                                        tempPrefixLength = nets[n].IPv6.Config.FromRA[i].PrefixLength;
                                        if (!string.IsNullOrEmpty(tempIpAddress))
                                        {
                                            Dbg.WarningTrace("found FromRA IP Address (but says uses IPv6 DHCP): {0} / {1}", tempIpAddress, tempPrefixLength);

                                            IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                            if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                            {
                                                Dbg.WarningTrace("choosing FromRA[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                                successFound = true;
                                                token = tempToken;
                                                macAddress = tempMacAddress;
                                                ipAddress = tempIpAddress;
                                                prefixLength = tempPrefixLength;
                                                isDhcp = tempIsDhcp;

                                                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, " [{0}] says uses IPv6 DHCP, but returning FromRA IP Address: {1} / {2}", tempMacAddress, tempIpAddress, tempPrefixLength);
                                            }
                                        }
                                    }
                                }
                                if (nets[n].IPv6.Config.LinkLocal != null && 0 != nets[n].IPv6.Config.LinkLocal.Length) // .IPv6.Config.LinkLocal[].Address
                                {
                                    for (int i = 0; i < nets[n].IPv6.Config.LinkLocal.Length; ++i)
                                    {
                                        tempIpAddress = nets[n].IPv6.Config.LinkLocal[i].Address;
                                        tempPrefixLength = nets[n].IPv6.Config.LinkLocal[i].PrefixLength;

                                        if (!string.IsNullOrEmpty(tempIpAddress))
                                        {
                                            Dbg.WarningTrace("found LinkLocal IP Address (but says uses IPv6 DHCP): {0} / {1}", tempIpAddress, tempPrefixLength);

                                            IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                            if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                            {
                                                Dbg.WarningTrace("choosing LinkLocal[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                                successFound = true;
                                                token = tempToken;
                                                macAddress = tempMacAddress;
                                                ipAddress = tempIpAddress;
                                                prefixLength = tempPrefixLength;
                                                isDhcp = tempIsDhcp;

                                                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, " [{0}] says uses IPv6 DHCP, but returning LinkLocal IP Address: {1} / {2}", tempMacAddress, tempIpAddress, tempPrefixLength);
                                            }
                                        }
                                    }
                                }
                            }
                            if (nets[n].IPv6.Config.Manual != null && 0 != nets[n].IPv6.Config.Manual.Length) // .IPv6.Config.Manual[].Address
                            {
                                for (int i = 0; i < nets[n].IPv6.Config.Manual.Length; ++i)
                                {
                                    tempIpAddress = nets[n].IPv6.Config.Manual[i].Address;
                                    tempPrefixLength = nets[n].IPv6.Config.Manual[i].PrefixLength;
                                    if (!string.IsNullOrEmpty(tempIpAddress))
                                    {
                                        Dbg.DebugTrace("found Manual IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                        IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                        if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                        {
                                            Dbg.DebugTrace("choosing Manual[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                            successFound = true;
                                            token = tempToken;
                                            macAddress = tempMacAddress;
                                            ipAddress = tempIpAddress;
                                            prefixLength = tempPrefixLength;
                                            isDhcp = tempIsDhcp;
                                        }
                                    }
                                }
                            }
                            if (nets[n].IPv6.Config.FromRA != null && 0 != nets[n].IPv6.Config.FromRA.Length) // .IPv6.Config.FromRA
                            {
                                for (int i = 0; i < nets[n].IPv6.Config.FromRA.Length; ++i)
                                {
                                    tempIpAddress = nets[n].IPv6.Config.FromRA[i].Address;
                                    tempPrefixLength = nets[n].IPv6.Config.FromRA[i].PrefixLength;
                                    if (!string.IsNullOrEmpty(tempIpAddress))
                                    {
                                        Dbg.DebugTrace("found FromRA IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                        IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                        if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                        {
                                            Dbg.DebugTrace("choosing FromRA[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                            successFound = true;
                                            token = tempToken;
                                            macAddress = tempMacAddress;
                                            ipAddress = tempIpAddress;
                                            prefixLength = tempPrefixLength;
                                            isDhcp = tempIsDhcp;
                                        }
                                    }
                                }
                            }
                            if (nets[n].IPv6.Config.LinkLocal != null && 0 != nets[n].IPv6.Config.LinkLocal.Length) // .IPv6.Config.LinkLocal[].Address
                            {
                                for (int i = 0; i < nets[n].IPv6.Config.LinkLocal.Length; ++i)
                                {
                                    tempIpAddress = nets[n].IPv6.Config.LinkLocal[i].Address;
                                    tempPrefixLength = nets[n].IPv6.Config.LinkLocal[i].PrefixLength;
                                    if (!string.IsNullOrEmpty(tempIpAddress))
                                    {
                                        Dbg.DebugTrace("found LinkLocal IP Address: {0} / {1}", tempIpAddress, tempPrefixLength);

                                        IPAddress tipa = IPAddress.Parse(tempIpAddress);
                                        if ((NetUtilities.CompareIPAddress(serviceIp, tipa) == 0) && !successFound && wantIpv6)
                                        {
                                            Dbg.DebugTrace("choosing LinkLocal[{0}] IP Address: {1} / {2} ( {3}, {4}, {5} )", i, tempIpAddress, tempPrefixLength, tempMacAddress, tempToken, tempIsDhcp);
                                            successFound = true;
                                            token = tempToken;
                                            macAddress = tempMacAddress;
                                            ipAddress = tempIpAddress;
                                            prefixLength = tempPrefixLength;
                                            isDhcp = tempIsDhcp;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (ipAddress.Contains(':'))
                    {
                        ipAddress = NetUtilities.LongFormIPAddress(ipAddress);
                    }
                }
                if (!successFound)
                {
                    var msg = string.Format("Want {0} and no {0} available.", wantIpv6 ? "IPv6" : "IPv4");
                    Dbg.ErrorTrace(msg);
                    throw new InvalidOperationException(msg);
                }

                return successFound ? 0 : 1;
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "GetNetworkInterface: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetNetworkInterface( {0} ) {1}: {2}", serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) throw;
                return (int)ReturnExceptionCode(e);
            }
        }
        #endregion
    }
}
