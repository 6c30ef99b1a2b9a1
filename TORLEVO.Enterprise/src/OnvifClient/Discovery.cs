using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq; // primarily for ToArray()
using System.Management;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.ServiceModel; // for Binding
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery; // for WS-Discovery
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Text;
using System.Xml;
using System.Xml.Linq; // for functional construction
using System.Xml.Serialization;

using TORLEVO.Enterprise.OnvifClient;

namespace TORLEVO.Enterprise.OnvifClient 
{
    /// <summary>
    /// Onvif Software Client
    /// </summary>
    public partial class Discovery
    {
        #region Discovery
        /// <summary>
        /// DiscoveryClient.Resolve( criteria, nicAddress ) is inappropriate due
        /// to the fact that it sends the UDP packets on all NICs. This causes
        /// UDP sockets to accumulate responses from everyone on the local
        /// subnet.
        /// </summary>
        /// <param name="nicAddress"></param>
        /// <param name="urnUuid"></param>
        public static string ResolveUrnUuid( string nicAddress, string urnUuid )
        {
            // Returns the device's XAddrs joined by single spaces, or an empty string when nothing
            // answers or an error occurs; the result is never null. A null NIC address becomes
            // empty. Empty means the default endpoint is used and no route is bound or restored.
            if (String.IsNullOrEmpty(nicAddress))
                nicAddress = String.Empty;

            if (String.IsNullOrEmpty(urnUuid))
                throw new ArgumentNullException("urnUuid", @"If you don't know the ""urn:uuid:..."", then it can't be resolved.");

            string xAddrs = String.Empty;

            // Mono: DiscoveryClient opens its UDP channel on a thread-pool thread, where a socket
            // error (no route to the group, closed port) ends the process; resolve through the
            // library's own UDP discovery engine instead.
            if (null != Type.GetType("Mono.Runtime"))
                return ResolveUrnUuidByDeviceDiscovery(nicAddress, urnUuid);

            // 3702 is the WS-Discovery port. The multicast host comes from NetUtilities for
            // this NIC. With no NIC the URL stays empty and the default endpoint is built
            // below.
            string url = String.IsNullOrEmpty(nicAddress) ? String.Empty : "soap.udp://" + NetUtilities.MulticastFromAddress(nicAddress) + ":3702";
            try
            {
                if (!String.IsNullOrEmpty(nicAddress))
                {
                    // UdpDiscoveryEndpoint doesn't allow you to specify an
                    // arbitrary local address for the source of the multicast,
                    // so hack it by setting a default route.
                    NetUtilities.UseIP.ForNIC(nicAddress, 0).Bind(url);
                }

                // Important! Create this Endpoint after setting the default
                // route so that the constructor gets the address of the correct
                // NIC. The constructor assumes default route as the default
                // local address.
                UdpDiscoveryEndpoint udpDiscoveryEndpoint = String.IsNullOrEmpty(url)
                    ? new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005) // default port is 3702
                    : new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005, url);
                DiscoveryClient discoveryClient = new DiscoveryClient(udpDiscoveryEndpoint);

                Dbg.DebugTrace("( {0}, {1} ) @ {2}", nicAddress, urnUuid, udpDiscoveryEndpoint.ListenUri);

                ResolveCriteria resolveCriteria = new ResolveCriteria();
                // Resolve waits up to this long for a match. A call that finds nothing blocks for
                // about 5 s, and about 10 s when the retry below also runs.
                resolveCriteria.Duration = TimeSpan.FromSeconds(5);
                resolveCriteria.Address = new EndpointAddress(urnUuid);

                ResolveResponse resolveResponse = discoveryClient.Resolve(resolveCriteria);
                if (resolveResponse != null)
                {
                    if (resolveResponse.EndpointDiscoveryMetadata != null)
                    {
                        // The OnvifResponse constructor throws on null, which the check above
                        // rules out.
                        OnvifResponse EDM = new OnvifResponse(resolveResponse.EndpointDiscoveryMetadata);
                        if (EDM.Listeners != null && 0 < EDM.Listeners.Length)
                        {
                            // Joined with single spaces, the same form the XAddrs element uses.
                            xAddrs = String.Join(" ", resolveResponse.EndpointDiscoveryMetadata.ListenUris);
                            Dbg.AlwaysWriteLine("{0}: debug: ResolveUrnUuid( {1}, {2} ) == {3}", Dbg.CurrentLocation, nicAddress, urnUuid, xAddrs);
                        }
                        else
                        {
                            Dbg.AlwaysWriteLine("{0}: error: ResolveUrnUuid( {1}, {2} ) null ResolveResponse.EndpointDiscoveryMetadata.ListenUris", Dbg.CurrentLocation, nicAddress, urnUuid);
                        }
                    }
                    else
                    {
                        Dbg.AlwaysWriteLine("{0}: error: ResolveUrnUuid( {1}, {2} ) null ResolveResponse.EndpointDiscoveryMetadata", Dbg.CurrentLocation, nicAddress, urnUuid);

                        // The retry runs only when a specific NIC was used and returned no
                        // metadata. It falls back to the default endpoint with the same criteria.
                        if (!String.IsNullOrEmpty(nicAddress))
                        {
                            // Retry dumping the increased broadcast traffic on the local subnet.
                            udpDiscoveryEndpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
                            discoveryClient = new DiscoveryClient(udpDiscoveryEndpoint);

                            Dbg.DebugTrace("( {0}, {1} ) @ {2}", nicAddress, urnUuid, udpDiscoveryEndpoint.ListenUri);

                            resolveResponse = discoveryClient.Resolve(resolveCriteria);
                            if (resolveResponse != null && resolveResponse.EndpointDiscoveryMetadata != null && resolveResponse.EndpointDiscoveryMetadata.ListenUris != null)
                            {
                                xAddrs = String.Join(" ", resolveResponse.EndpointDiscoveryMetadata.ListenUris);
                                Dbg.AlwaysWriteLine("{0}: debug: ResolveUrnUuid( {1}, {2} ) == {3}", Dbg.CurrentLocation, nicAddress, urnUuid, xAddrs);
                            }
                            else
                            {
                                Dbg.AlwaysWriteLine("{0}: error: ResolveUrnUuid( {1}, {2} ) null ResolveResponse.EndpointDiscoveryMetadata.ListenUris", Dbg.CurrentLocation, nicAddress, urnUuid);
                            }
                        }
                    }
                }
                else
                {
                    Dbg.AlwaysWriteLine("{0}: error: ResolveUrnUuid( {1}, {2} ) null ResolveResponse", Dbg.CurrentLocation, nicAddress, urnUuid);
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported and swallowed, leaving xAddrs as found so far. Only a
                // thread abort, as Dbg.ContainsThreadAbortException detects it, propagates.
                Dbg.ReportException(e, "ResolveUrnUuid( {0}, {1} )", nicAddress, urnUuid);
                if (Dbg.ContainsThreadAbortException(e))
                    throw;
            }
            finally
            {
                // Runs only when a route was bound above, so Bind and UnBind pair up for the same
                // NIC and URL, also when Resolve or the endpoint threw.
                if (!String.IsNullOrEmpty(nicAddress))
                {
                    // Set the default route back to normal.
                    NetUtilities.UseIP.ForNIC(nicAddress, 0).UnBind(url);
                }
            }

            return xAddrs;
        }

        /// <summary>
        /// ResolveUrnUuid through DeviceDiscovery: a WS-Discovery Resolve from the NIC (all NICs when
        /// empty), waiting up to 5 s for the device's match; its XAddrs joined by single spaces, or
        /// an empty string.
        /// </summary>
        private static string ResolveUrnUuidByDeviceDiscovery( string nicAddress, string urnUuid )
        {
            string xAddrs = String.Empty;
            try
            {
                DeviceDiscovery discovery = onvifDiscovery.Discover(String.IsNullOrEmpty(nicAddress) ? null : new string[] { nicAddress });
                DiscoveredDevice dd;
                if (discovery.InvokeResolve(urnUuid, String.IsNullOrEmpty(nicAddress) ? null : NetUtilities.ParseIPAddress(nicAddress), out dd) && dd.ParsedData is EndpointDiscoveryMetadata)
                    xAddrs = String.Join(" ", ((EndpointDiscoveryMetadata)dd.ParsedData).ListenUris);
                Dbg.AlwaysWriteLine("{0}: debug: ResolveUrnUuid( {1}, {2} ) == {3}", Dbg.CurrentLocation, nicAddress, urnUuid, xAddrs);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "ResolveUrnUuid( {0}, {1} )", nicAddress, urnUuid);
                if (Dbg.ContainsThreadAbortException(e))
                    throw;
            }
            return xAddrs;
        }

        #region OnvifResponse
        /// <summary>
        /// Wraps one EndpointDiscoveryMetadata, which both constructors require to be non-null. The
        /// array getters build a new array on each call and return an empty one rather than null.
        /// </summary>
        public class OnvifResponse
        {
            private EndpointDiscoveryMetadata response;
            private string nicIpAddress;

            /// <summary>Initialize from arbitrary data.</summary>
            /// <param name="data"></param>
            public OnvifResponse( EndpointDiscoveryMetadata data )
            {
                if (null == data)
                    throw new ArgumentNullException("data", "The System.ServiceModel.Discovery.EndpointDiscoveryMetadata may not be null.");

                this.response = data;
                this.nicIpAddress = String.Empty;
            }

            /// <summary>Initialize from arbitrary data.</summary>
            /// <param name="data"></param>
            /// <param name="nicAddress"></param>
            public OnvifResponse( EndpointDiscoveryMetadata data, string nicAddress )
            {
                if (null == data)
                    throw new ArgumentNullException("data", "The System.ServiceModel.Discovery.EndpointDiscoveryMetadata may not be null.");

                this.response = data;
                // nicAddress is stored as given and may be null. The one-argument constructor
                // stores an empty string instead.
                this.nicIpAddress = nicAddress;
            }

            /// <summary>
            /// Looks for "http://www.onvif.org/" + any string + ":NetworkVideoTransmitter"
            /// </summary>
            /// <param name="response">Response to test for an Onvif device</param>
            /// <returns></returns>
            public static bool IsOnvifNVT( EndpointDiscoveryMetadata response )
            {
                if (null != response && null != response.ContractTypeNames)
                {
                    foreach (XmlQualifiedName xqn in response.ContractTypeNames)
                    {
                        // XmlQualifiedName.ToString() gives "namespace:name", so the namespace and
                        // name in the line below produce exactly that string. With an empty
                        // namespace it gives just the name, which fails the prefix test.
                        string contract = xqn.ToString();
                        // http://www.onvif.org/ver10/network/wsdl:NetworkVideoTransmitter
                        if (contract.StartsWith("http://www.onvif.org/") && contract.EndsWith(":NetworkVideoTransmitter"))
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Looks for "http://www.onvif.org/" + any string + ":NetworkVideoTransmitter"
            /// </summary>
            /// <param name="contractTypeNames">ContractTypeNames from an EndpointDiscoveryMetadata</param>
            /// <returns></returns>
            public static bool IsOnvifNVT( params string[] contractTypeNames )
            {
                // Expects strings in the namespace:name form that QualifiedContracts produces. A
                // null element in the array makes StartsWith throw. StartsWith and EndsWith here
                // use the current culture.
                if (null != contractTypeNames)
                {
                    foreach (string contract in contractTypeNames)
                    {
                        // http://www.onvif.org/ver10/network/wsdl:NetworkVideoTransmitter
                        if (contract.StartsWith("http://www.onvif.org/") && contract.EndsWith(":NetworkVideoTransmitter"))
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Uses EndpointDiscoveryMetadata.Address.Uri to string and passes
            /// the value to IsIllustraConnectDevice( string ).
            /// </summary>
            /// <param name="response">Response to examine</param>
            /// <returns>true if this is (most likely) an Illustra Connect Z30 camera based upon the device ID</returns>
            public static bool IsIllustraConnectDevice( EndpointDiscoveryMetadata response )
            {
                // response and its Address must be non-null; nothing here checks them.
                return IsIllustraConnectDevice(response.Address.Uri.ToString());
            }

            /// <summary>
            /// Recognizes Illustra Connect Z30 cameras by their device ID's
            /// that are an embedded MAC serial number. The Illustra cameras are
            /// on the 02:cf:2a:xx:xx:xx or the newer 00:03:92:xx:xx:xx sets.
            /// Other MAC-address to device-ID mappings have also been observed.
            /// http://www.arubanetworks.com/techdocs/AOS_63/UserGuide/ch20s06.html
            /// http://en.wikipedia.org/wiki/MAC_address
            /// 
            /// Return true if the Illustra code should manage the device.
            /// </summary>
            /// <param name="urnuuid"></param>
            /// <returns></returns>
            public static bool IsIllustraConnectDevice( string urnuuid )
            {
                // urnuuid must not be null. Each prefix covers "urn:uuid:" and the first four
                // groups, so the last group may be anything, and case is ignored.
                if (urnuuid.StartsWith("urn:uuid:AD508AC0-93D8-11DF-981C-", StringComparison.OrdinalIgnoreCase))
                    return true;

                // 02:cf:2a:ab:d0:92
                if (urnuuid.StartsWith("urn:uuid:30EF4532-CA9E-36E9-4F38-", StringComparison.OrdinalIgnoreCase))
                    return true;

                // 02:cf:2a:ab:d8:09
                if (urnuuid.StartsWith("urn:uuid:30EE4532-CB9F-36E8-4F38-", StringComparison.OrdinalIgnoreCase))
                    return true;

                // 02:cf:2a:96:55:91
                if (urnuuid.StartsWith("urn:uuid:367F4534-5C48-3079-4F3E-", StringComparison.OrdinalIgnoreCase))
                    return true;

                // 02:cf:2a:96:9c:47
                if (urnuuid.StartsWith("urn:uuid:364F4534-6C7E-3049-4F3E-", StringComparison.OrdinalIgnoreCase))
                    return true;

                if (urnuuid.StartsWith("urn:uuid:E14B19A0-9F11-11DF-981C-", StringComparison.OrdinalIgnoreCase))
                    return true;

                if (urnuuid.StartsWith("urn:uuid:A15366A8-4643-11DF-89D5-", StringComparison.OrdinalIgnoreCase))
                    return true;

                // 00:03:92:43:67:7e
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF0-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                // These prefixes differ only in the first group. Each is tested as an exact
                // prefix; no range test is made.
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF1-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF2-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF3-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF4-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF5-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF6-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF7-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF8-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BF9-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BFA-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BFB-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BFC-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BFD-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BFE-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2BFF-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2C00-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2C01-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2C02-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (urnuuid.StartsWith("urn:uuid:AD6E2C03-B766-11DF-8D81-", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }

            public string NicIpAddress
            {
                get { return this.nicIpAddress; }
                set { this.nicIpAddress = value; }
            }

            /// <summary>
            /// Returns the wrapped instance itself, so changes made through it are seen by this
            /// wrapper.
            /// </summary>
            public EndpointDiscoveryMetadata EndpointDiscoveryMetadata
            {
                get { return this.response; }
            }

            public EndpointAddress EndpointAddress
            {
                get
                {
                    if (null != this.response)
                        return this.response.Address;
                    return null;
                }
            }

            /// <summary>
            /// Null when there is no address, while Identity below returns an empty string in the
            /// same case.
            /// </summary>
            public string UrnUuid
            {
                get
                {
                    if (null != this.response && null != this.response.Address && null != this.response.Address.Uri)
                        return this.response.Address.Uri.ToString();
                    return null;
                }
            }

            public string Identity
            {
                get
                {
                    if (null != this.response && null != this.response.Address && null != this.response.Address.Identity)
                        return this.response.Address.Identity.ToString();
                    return string.Empty;
                }
            }

            public string[] Contracts
            {
                get
                {
                    List<string> q = new List<string>();
                    if (null != this.response && null != this.response.ContractTypeNames)
                    {
                        foreach ( XmlQualifiedName xqn in this.response.ContractTypeNames)
                        {
                            // Local names only; QualifiedContracts keeps the namespace.
                            q.Add(xqn.Name);
                        }
                    }
                    return q.ToArray();
                }
            }

            public string[] QualifiedContracts
            {
                get
                {
                    List<string> q = new List<string>();
                    if (null != this.response && null != this.response.ContractTypeNames)
                    {
                        foreach (XmlQualifiedName xqn in this.response.ContractTypeNames)
                        {
                            // The colon is always written, so a contract with no namespace becomes
                            // ":Name", which IsOnvifNVT(string[]) does not accept.
                            q.Add(string.Format("{0}:{1}",xqn.Namespace,xqn.Name));
                        }
                    }
                    return q.ToArray();
                }
            }

            public Uri[] Listeners
            {
                get
                {
                    if (null != this.response && null != this.response.ListenUris)
                        return this.response.ListenUris.ToArray();

                    return new Uri[0];
                }
            }

            /// <summary>
            /// Returns true if any scope has the prefix.
            /// </summary>
            /// <param name="prefix">Candidate prefix.</param>
            public bool HasScopePrefix( string prefix )
            {
                return HasScopePrefix(prefix, false);
            }

            /// <summary>
            /// Returns true if any scope has the prefix.
            /// </summary>
            /// <param name="prefix">Candidate prefix.</param>
            /// <param name="caseless">If true do a case insensitive comparison between the candidate prefix and items from this.Scopes</param>
            public bool HasScopePrefix( string prefix, bool caseless )
            {
                // Scopes is never null, so with no scopes the answer is false. A null prefix makes
                // StartsWith throw. The one-argument overload compares ordinally, so case matters
                // there.
                foreach (Uri uri in this.Scopes)
                {
                    if (uri.ToString().StartsWith(prefix, caseless ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                        return true;
                }
                return false;
            }   // HasScopePrefix

            public Uri[] Scopes
            {
                get
                {
                    if (null != this.response && null != this.response.Scopes)
                        return this.response.Scopes.ToArray();

                    return new Uri[0];
                }
            }

            /// <summary>
            /// Gets the extensions as an array of XElements.
            /// </summary>
            public XElement[] Extensions
            {
                get
                {
                    if (null != this.response && null != this.response.Extensions)
                        return this.response.Extensions.ToArray();

                    return new XElement[0];
                }
            }

            public string MACAddress
            {
                get 
                {
                    // Precedence is the MACAddress extension, then the IPv6Addresses extension
                    // values, then IPv6 hosts of the listen URIs; the first non-empty result wins.
                    // The result is null when there is no extension and no IPv6 candidate at all.
                    // It is empty when candidates exist but none yields a MAC.
                    string mac_address = this.GetExtensionValue("MACAddress");

                    // Fall back when there is no MACAddress extension.
                    if ( String.IsNullOrEmpty(mac_address) )
                    {
                        // Derive the MAC Address from an IPv6 address by following
                        // RFC 4291 and RFC 2373.

                        // First look through the extracted IPv6 addresses.
                        foreach (string ipv6address in this.IPv6Addresses)
                        {
                            // This method returns String.Empty if the argument doesn't meet the criteria.
                            mac_address = NetUtilities.ExtractMacAddressFromIPv6Address(ipv6address);
                            if (!String.IsNullOrEmpty(mac_address))
                                break;
                        }

                        // Second look through the .Listeners and look for IPv6 addresses.
                        if (String.IsNullOrEmpty(mac_address))
                        {
                            foreach (Uri iter in this.Listeners)
                            {
                                // Uri.Host keeps the square brackets of an IPv6 literal, so these
                                // helpers receive a value such as "[2002:ac1:c0a8:14::99]".
                                if (NetUtilities.IsIPv6(iter.Host))
                                {
                                    // This method returns String.Empty if the argument doesn't meet the criteria.
                                    mac_address = NetUtilities.ExtractMacAddressFromIPv6Address(iter.Host);
                                    if (!String.IsNullOrEmpty(mac_address))
                                        break;
                                }
                            }
                        }
                    }
                    return mac_address;
                }
            }

            public string HardwareAddress
            {
                get { return this.GetExtensionValue("HardwareAddress"); }
            }

            public string UUID
            {
                get { return this.GetExtensionValue("UUID"); }
            }

            public string Hostname
            {
                get { return this.GetExtensionValue("Hostname"); }
            }

            public string DeviceId
            {
                get { return this.GetExtensionValue("DeviceId"); }
            }

            public string SerialNumber
            {
                get { return this.GetExtensionValue("SerialNumber"); }
            }

            public string AdapterType
            {
                get { return this.GetExtensionValue("AdapterType"); }
            }

            public string[] Services
            {
                get
                {
                    string services = this.GetExtensionValue("Services");
                    if (string.IsNullOrEmpty(services))
                        return new string[0];
                    // Only the space character separates entries, and runs of spaces yield no
                    // empty entries: "a  b" gives {"a","b"}. A tab or newline stays inside an
                    // entry.
                    return services.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            public string[] IPv4Addresses
            {
                get { return GetExtensionValues("IPv4Addresses", "IPv4Address"); }
            }

            public string[] IPv6Addresses
            {
                get { return GetExtensionValues("IPv6Addresses", "IPv6Address"); }
            }

            /// <summary>
            /// Iterates over the Extensions and returns the first match. Tricky, tricky, tricky.
            /// </summary>
            /// <param name="tag">The tag name (local name of the element)</param>
            /// <returns>null or the contained text</returns>
            public string GetExtensionValue( string tag )
            {
                // Extensions are searched in order, each followed by all its descendants in
                // document order. The first match wins, and null means no match.
                foreach (XElement xElement in this.Extensions)
                {
                    if (xElement.Name.LocalName == tag)
                        return xElement.Value;

                    // Attempt to deal with XML extension encoding where the
                    // tag is nested inside an outer extension element.

                    foreach ( XElement d in xElement.Descendants() )
                    {
                        // LocalName ignores the namespace, so a prefixed element such as
                        // i:MACAddress matches "MACAddress". Value joins all text below the
                        // element.
                        if (tag == d.Name.LocalName)
                            return d.Value;
                    }
                }
                return null;
            }

            /// <summary>
            /// Gets zero or more string values from maximum two levels from the
            /// root of the XElement tree path of the response.Extensions[].
            /// </summary>
            /// <param name="tag1">May or may not match</param>
            /// <param name="tag2">Expected to match</param>
            /// <returns>String[0..n]</returns>
            /// <remarks>
            /// Safe access for:
            /// 
            /// this.Extensions.Name == tag2
            /// this.Extensions.Name == tag1
            /// this.Extensions/tag2 == tag2
            /// this.Extensions/tag1 == tag1
            /// this.Extensions/tag1/tag2 == tag2
            /// </remarks>
            public string[] GetExtensionValues( string tag1, string tag2 )
            {
                List<string> values = new List<string>();
                string guts;
                // The result is never null; with no extensions it is an empty array.
                foreach (XElement xElement1 in this.Extensions)
                {
                    if (xElement1.Name.LocalName == tag2)
                    {
                        guts = xElement1.Value;
                        if (!string.IsNullOrEmpty(guts))
                        {
                            values.Add(guts);
                        }
                    }

                    if (xElement1.Name.Equals(tag1))
                    {
                        foreach (XElement xElement2 in xElement1.Descendants())
                        {
                            if (tag2 == xElement2.Name.LocalName)
                            {
                                guts = xElement2.Value;
                                if (!string.IsNullOrEmpty(guts))
                                {
                                    values.Add(guts);
                                }
                            }
                        }
                    }

                    // .Extensions has no children, but one of .Extensions.Descendants has a child that is the requested tag.

                    foreach (XElement xElement3 in xElement1.Descendants())
                    {
                        // Descendants() reaches every depth below the extension, not just direct
                        // children, so a tag2 element is collected wherever it sits. Only
                        // non-empty values are added.
                        if (tag2 == xElement3.Name.LocalName)
                        {
                            guts = xElement3.Value;
                            if (!string.IsNullOrEmpty(guts))
                            {
                                values.Add(guts);
                            }
                        }

                        if (tag1 == xElement3.Name.LocalName)
                        {
                            foreach (XElement xElement4 in xElement3.Descendants())
                            {
                                if (tag2 == xElement4.Name.LocalName)
                                {
                                    guts = xElement4.Value;
                                    if (!string.IsNullOrEmpty(guts))
                                    {
                                        values.Add(guts);
                                    }
                                }
                            }
                        }
                    }
                }
                return values.ToArray();
            }

            /// <summary>
            /// Traces the contents of the response.
            /// </summary>
            /// <param name="name">Free-form title</param>
            public void Dump( string name )
            {
                foreach (string contract in this.Contracts)
                {
                    Dbg.Trace("+ Contract                : {0}", contract);
                }

                foreach (string contract in this.QualifiedContracts)
                {
                    Dbg.Trace("|    QualifiedContract: {0}", contract);
                }
                foreach (Uri listener in this.Listeners)
                {
                    Dbg.Trace("|    Listener         : {0}", listener);
                }
                foreach (Uri scope in this.Scopes)
                {
                    Dbg.Trace("|    Scope            : {0}", scope);
                }
                foreach (XElement xElement in this.Extensions)
                {
                    Dbg.Trace("|    Extension        : {0}", xElement.ToString());
                }
                // Services and the address lists come from extensions, so they are traced only
                // when there are any.
                if (0 < this.Extensions.Length)
                {
                    foreach (string service in this.Services)
                    {
                        Dbg.Trace("|    Service          : {0}", service);
                    }
                    foreach (string ipv4 in this.IPv4Addresses)
                    {
                        Dbg.Trace("|    IPv4Address      : {0}", ipv4);
                    }
                    foreach (string ipv6 in this.IPv6Addresses)
                    {
                        Dbg.Trace("|    IPv6Address      : {0}", ipv6);
                    }
                }
            }
        }   // class OnvifResponse
        #endregion
        #region WsDiscoveryTranslator

        public partial class WsDiscoveryTranslator
        {
            /// <summary>
            /// Private to avoid instantiation.
            /// </summary>
            private WsDiscoveryTranslator()
            {
            }

            /// <summary>
            /// Translates a WS-Discovery Hello/Probe/Match XML response
            /// into an EndpointDiscoveryMetadata.
            /// </summary>
            /// <param name="udpPacket">raw XML bytes from the UDP packet</param>
            /// <param name="messageType">the message type to help the caller understand who more about the response.</param>
            /// <returns>null or the parsed EndpointDiscoveryMetadata</returns>
            public static EndpointDiscoveryMetadata ToEndpointDiscoveryMetadata( byte[] udpPacket, out string messageType )
            {
                if (null == udpPacket)
                    throw new ArgumentNullException("udpPacket");

                // UTF-8 is the encoding used when none is given.
                return ToEndpointDiscoveryMetadata(udpPacket, 0, udpPacket.Length, Encoding.UTF8, out messageType);
            }

            /// <summary>
            /// Translates a WS-Discovery Hello/Probe/Match XML response
            /// into an EndpointDiscoveryMetadata.
            /// </summary>
            /// <param name="udpPacket">raw XML bytes from the UDP packet</param>
            /// <param name="offset">starting index for the ToEndpointDiscoveryMetadata()</param>
            /// <param name="length">number of bytes to attempt to use for the ToEndpointDiscoveryMetadata()</param>
            /// <param name="messageType">the message type to help the caller understand who more about the response.</param>
            /// <returns>null or the parsed EndpointDiscoveryMetadata</returns>
            public static EndpointDiscoveryMetadata ToEndpointDiscoveryMetadata( byte[] udpPacket, int offset, int length, out string messageType )
            {
                if (null == udpPacket)
                    throw new ArgumentNullException("udpPacket");

                // offset and length go straight to Encoding.GetString, which throws when they fall
                // outside the array.
                return ToEndpointDiscoveryMetadata(udpPacket, offset, length, Encoding.UTF8, out messageType);
            }

            /// <summary>
            /// Translates a WS-Discovery Hello/Probe/Match XML response
            /// into an EndpointDiscoveryMetadata.
            /// </summary>
            /// <param name="udpPacket">raw XML bytes from the UDP packet</param>
            /// <param name="encoding">the appropriate UTF-8 or other System.Text.Encoding</param>
            /// <param name="messageType">the message type to help the caller understand who more about the response.</param>
            /// <returns>null or the parsed EndpointDiscoveryMetadata</returns>
            public static EndpointDiscoveryMetadata ToEndpointDiscoveryMetadata( byte[] udpPacket, Encoding encoding, out string messageType )
            {
                if (null == udpPacket)
                    throw new ArgumentNullException("udpPacket");

                if (null == encoding)
                    throw new ArgumentNullException("encoding");

                return ToEndpointDiscoveryMetadata(encoding.GetString(udpPacket), out messageType);
            }

            /// <summary>
            /// Translates a WS-Discovery Hello/Probe/Match XML response
            /// into an EndpointDiscoveryMetadata.
            /// </summary>
            /// <param name="udpPacket">raw XML bytes from the UDP packet</param>
            /// <param name="offset">starting index for the ToEndpointDiscoveryMetadata()</param>
            /// <param name="length">number of bytes to attempt to use for the ToEndpointDiscoveryMetadata()</param>
            /// <param name="encoding">the appropriate UTF-8 or other System.Text.Encoding</param>
            /// <param name="messageType">the message type to help the caller understand who more about the response.</param>
            /// <returns>null or the parsed EndpointDiscoveryMetadata</returns>
            public static EndpointDiscoveryMetadata ToEndpointDiscoveryMetadata( byte[] udpPacket, int offset, int length, Encoding encoding, out string messageType )
            {
                if (null == udpPacket)
                    throw new ArgumentNullException("udpPacket");

                if (null == encoding)
                    throw new ArgumentNullException("encoding");

                return ToEndpointDiscoveryMetadata(encoding.GetString(udpPacket, offset, length), out messageType);
            }
            
            /// <summary>
            /// Translates a WS-Discovery Hello/Probe/Match XML response
            /// into an EndpointDiscoveryMetadata.
            /// </summary>
            /// <param name="xmlPacket">raw XML string from the UDP packet. May include non-printable or invalid XML characters.</param>
            /// <param name="messageType">the message type to help the caller understand who more about the response.</param>
            /// <returns>null or the parsed EndpointDiscoveryMetadata</returns>
            public static EndpointDiscoveryMetadata ToEndpointDiscoveryMetadata( string xmlPacket, out string messageType )
            {
                // messageType is assigned first so the out parameter holds a value on every return
                // path, including the early null return.
                messageType = string.Empty;

                if (string.IsNullOrEmpty(xmlPacket))
                {
                    Dbg.WarningTrace("( null or empty XML )");
                    return null;
                }

                xmlPacket = XmlUtilities.SimplifyNamespaces(xmlPacket);

                string ns, tag, attr, guts;
                string xtra;
                string all;

                // The tag and xtra read here belong to the outermost element. xtra is kept and
                // later supplies the namespace declarations for the Types prefixes and for rebuilt
                // extension elements. A leading prologue is removed once, so that xtra comes from
                // the element after it.
                XmlUtilities.ExtractSubstring(xmlPacket, out ns, out tag, out xtra, out guts, out all);
                if (tag.Equals("xml"))
                {
                    // The message might have started with the optional
                    // prologue <?xml version="1.0" ?>. Iterate through it once.
                    XmlUtilities.ExtractSubstring(xmlPacket.Replace(all, string.Empty), out ns, out tag, out xtra, out guts, out all);
                }

                // Message types to look for, in order.
                string[] types = "Hello|Bye|Probe|ProbeMatch|Resolve|ResolveMatch".Split(new char[] { '|' });

                string rest;
                string xml2match = string.Empty;
                string element = string.Empty;

                // The first name in the list whose element is found wins, so the order sets
                // priority when a packet could match more than one.
                for (int i = 0; i < types.Length; ++i)
                {
                    xml2match = XmlUtilities.ExtractSubstring(xmlPacket, types[i], out rest, out element);
                    if (!string.IsNullOrEmpty(element))
                    {
                        // Pull that message packet apart.
                        messageType = types[i];
                        break;
                    }
                }

                // When none of the message types is found the method returns null, with
                // messageType left as the empty string.
                if (!string.IsNullOrEmpty(element))
                {
                    // Record the message type as an XML Extension.
                    char[] whitespace = " \t\r\n".ToArray();
                    EndpointDiscoveryMetadata edm = new EndpointDiscoveryMetadata();

                    if (!string.IsNullOrEmpty(messageType))
                    {
                        // For messageType "Hello" this yields <i:MessageType
                        // ...>Hello</i:MessageType>. It is added before the loop, so it is the
                        // first entry in Extensions. A parse failure is reported, and the record
                        // is still built without it.
                        string xmlExtension =
                            string.Format("<i:MessageType {0}>{1}</i:MessageType>",
                                          "xmlns:i=\"http://schemas.vendor.example/camera/schema\"" +
                                          " xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"" +
                                          " mc:Ignorable=\"i\"", messageType);
                        try
                        {
                            XElement el = XElement.Parse(xmlExtension);
                            edm.Extensions.Add(el);
                        }
                        catch (Exception e)
                        {
                            Dbg.ReportException(e, "building XML for: {0}", xmlExtension);
                            if (Dbg.ContainsThreadAbortException(e))
                                throw;
                        }
                    }

                    // Each pass handles one element taken from xml2match. The loop ends when
                    // ExtractSubstring returns false.
                    while (XmlUtilities.ExtractSubstring(xml2match, out ns, out tag, out attr, out guts, out all))
                    {
                        // 'all' is everything from the initial open tag to the closing tag including.
                        // 'xml2match' is the whole Hello, Bye, Probe, Match etc. 'hunk' of Xml.
                        if (!string.IsNullOrEmpty(all) && string.IsNullOrEmpty(all.Trim()))
                        {
                            // Only whitespace; factor it off and move on.
                            xml2match = xml2match.Replace(all, string.Empty);
                            continue;
                        }

                        // Factor it off after processing
                        xml2match = xml2match.Replace(all, string.Empty);

                        // Parse everything but the outer-most messageType
                        // element. The messageType gets added as a 'Message
                        // Type' extension tag above outside of this loop.
                        //
                        if (tag.Equals("EndpointReference"))
                        {
                            // Extract the Address ( message contractType for the response )
                            string address = XmlUtilities.ExtractSubstring(guts, "Address", out rest);
                            if (!string.IsNullOrEmpty(address))
                            {
                                edm.Address = new EndpointAddress(address);
                            }
                            else
                            {
                                Dbg.WarningTrace("Poorly parsed: {0}", guts);
                                edm.Address = new EndpointAddress("null://");
                            }
                        }
                        else if (tag.Equals("Types"))
                        {
                            // --- XmlQualifiedName[]:
                            // remove prefix        -- "dp0:Dot11AccessPoint" => "Dot11AccessPoint"
                            // split on whitespace  -- "Dot11AccessPoint wsa:EndpointReference" => "Dot11AccessPoint" and "wsa:EndpointReference"
                            foreach (string type in guts.Split(whitespace, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // Each entry has its own try, so one bad type is reported and
                                // skipped while the rest are still added.
                                try
                                {
                                    // A colon without "://" is read as prefix:local, split at the
                                    // first colon. "tdn:NetworkVideoTransmitter" gives prefix
                                    // "tdn" and local name "NetworkVideoTransmitter", and the
                                    // namespace is looked up by that prefix in xtra. A value with
                                    // no colon, or one containing "://", is kept whole as the name
                                    // with no namespace.
                                    if (type.Contains(':') && !type.Contains("://"))
                                    {
                                        int index = type.IndexOf(':');
                                        string pfx = type.Substring(0, index);
                                        string tid = type.Substring(index + 1);

                                        string val2 = XmlUtilities.ExtractNamespaceValue(xtra, pfx);
                                        edm.ContractTypeNames.Add(new XmlQualifiedName(tid, val2));
                                    }
                                    else
                                    {
                                        edm.ContractTypeNames.Add(new XmlQualifiedName(type));
                                    }
                                }
                                catch (Exception e)
                                {
                                    Dbg.ReportException(e, "Type: {0}", type);
                                    if (Dbg.ContainsThreadAbortException(e))
                                        throw;
                                }
                            }
                        }
                        else if (tag.Equals("Scopes"))
                        {
                            // --- Uri[]:
                            // split on whitespace  -- "onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/name/Conference-Room" => "onvif://www.onvif.org/type/video_encoder" and "onvif://www.onvif.org/name/Conference-Room"
                            foreach (string scope in guts.Split(whitespace, StringSplitOptions.RemoveEmptyEntries))
                            {
                                try
                                {
                                    // new Uri throws for a relative or malformed scope. That scope
                                    // is reported and dropped, and the others are kept.
                                    edm.Scopes.Add(new Uri(scope));
                                }
                                catch (Exception e)
                                {
                                    Dbg.ReportException(e, "Scope: {0}", scope);
                                    if (Dbg.ContainsThreadAbortException(e))
                                        throw;
                                }
                            }
                        }
                        else if (tag.Equals("XAddrs"))
                        {
                            // --- Uri[]:
                            // split on whitespace  -- "http://192.168.20.99/onvif/device_service http://[2002:ac1:c0a8:14::99]/onvif/device_service" => array{2}
                            foreach (string xAddr in guts.Split(whitespace, StringSplitOptions.RemoveEmptyEntries))
                            {
                                try
                                {
                                    // The Uri class treats 192.168.20.99 like
                                    // a host name "192.168.20.99" so that
                                    // both of the following usage is valid.
                                    //
                                    //      http://192.168.20.99/onvif/device_service
                                    //      http://192.168.20.99:80/onvif/device_service
                                    //
                                    // The "default" port for HTTP is 80 so
                                    // that both map to the same host:port
                                    // pair.

                                    Uri uriXaddr = new Uri(xAddr);
                                    // Duplicates are skipped by Uri.Equals, so an XAddr listed
                                    // twice appears once in ListenUris, in first-seen order.
                                    if (!edm.ListenUris.Any(X => X.Equals(uriXaddr)))
                                    {
                                        edm.ListenUris.Add(new Uri(xAddr));
                                    }
                                }
                                catch (Exception e)
                                {
                                    Dbg.ReportException(e, "XAddr: {0}", xAddr);
                                    if (Dbg.ContainsThreadAbortException(e))
                                        throw;
                                }
                            }
                        }
                        else if (tag.Equals("MetadataVersion"))
                        {
                            // --- int
                            if (!string.IsNullOrEmpty(guts))
                            {
                                // A value that is not a valid Int32 sets Version to 0. An empty
                                // element leaves Version as it was.
                                int value = 0;
                                Int32.TryParse(guts, out value);
                                edm.Version = value;
                            }
                        }
                        else
                        {
                            // --- XElement[]
                            // Try and reassemble the Xml with respect for the known namespaces.
                            try
                            {
                                // Put the defined namespaces back where they belong.
                                int i = all.IndexOf('>');
                                if (0 < i)
                                {
                                    // Inserting xtra just before the first '>' re-declares the
                                    // outer element's namespaces on this fragment, so
                                    // XElement.Parse can resolve its prefixes. For example,
                                    // <i:Foo>1</i:Foo> with xtra xmlns:i="urn:x" becomes <i:Foo
                                    // xmlns:i="urn:x">1</i:Foo>.
                                    all = all.Insert(i, " " + xtra);
                                    XElement el = XElement.Parse(all);
                                    edm.Extensions.Add(el);
                                }
                                else
                                {
                                    // Dump for post-mortem
                                    Dbg.ErrorTrace(".ns   : \"{0}\"", ns);
                                    Dbg.ErrorTrace(".tag  : \"{0}\"", tag);
                                    Dbg.ErrorTrace(".attr : \"{0}\"", attr);
                                    Dbg.ErrorTrace(".guts : \"{0}\"", guts);
                                    Dbg.ErrorTrace(".all  : \"{0}\"", all);
                                    Dbg.ErrorTrace(".idx  : {0}", i);
                                }
                            }
                            catch (Exception e)
                            {
                                // Dump for post-mortem
                                Dbg.ErrorTrace(".ns   : \"{0}\"", ns);
                                Dbg.ErrorTrace(".tag  : \"{0}\"", tag);
                                Dbg.ErrorTrace(".attr : \"{0}\"", attr);
                                Dbg.ErrorTrace(".guts : \"{0}\"", guts);
                                Dbg.ErrorTrace(".all  : \"{0}\"", all);

                                Dbg.ReportException(e, "building XML for: {0}", all);
                                if (Dbg.ContainsThreadAbortException(e))
                                    throw;
                            }
                        }
                    }   // end of while() loop

                    // Report anything that was left over.
                    if (!string.IsNullOrEmpty(xml2match))
                    {
                        xml2match = xml2match.Trim();
                        if (!string.IsNullOrEmpty(xml2match))
                        {
                            Dbg.ErrorTrace("xmlEDM remaining: {0}", xml2match);
                        }
                    }

                    return edm;
                }   // if(!string.IsNullOrEmpty(element))

                return null;
            }   // ToEndpointDiscoveryMetadata()

            /// <summary>
            /// Reads the SOAP 1.2 (Code/Value, Subcode/Value, Reason/Text) or SOAP 1.1 (faultcode,
            /// faultstring) Fault of a UDP packet.
            /// </summary>
            /// <param name="udpPacket">raw XML bytes from the UDP packet</param>
            /// <param name="text">the packet as UTF-8 text</param>
            /// <returns>null when the packet holds no SOAP Fault, or the fault</returns>
            public static FaultException ToSoapFaultException( byte[] udpPacket, out string text )
            {
                text = (null == udpPacket) ? string.Empty : Encoding.UTF8.GetString(udpPacket);
                try
                {
                    XElement fault = XDocument.Parse(text).Descendants().FirstOrDefault(X => X.Name.LocalName == "Fault");
                    if (null == fault)
                        return null;

                    XElement code = Child(fault, "Code");
                    XElement codeValue = (null != code) ? Child(code, "Value") : Child(fault, "faultcode");
                    XElement subcode = (null != code) ? Child(code, "Subcode") : null;
                    XElement subValue = (null != subcode) ? Child(subcode, "Value") : null;
                    XElement reason = fault.Descendants().FirstOrDefault(X => X.Name.LocalName == "Text" || X.Name.LocalName == "faultstring");

                    FaultReason faultReason = new FaultReason((null != reason) ? reason.Value.Trim() : string.Empty);
                    FaultCode faultCode = ToFaultCode(codeValue, ToFaultCode(subValue, null));
                    return (null != faultCode) ? new FaultException(faultReason, faultCode) : new FaultException(faultReason);
                }
                catch (Exception e)
                {
                    Dbg.DebugTrace("not a SOAP Fault: {0}: {1}", e.GetType().Name, e.Message);
                    if (Dbg.ContainsThreadAbortException(e))
                        throw;
                }
                return null;
            }

            private static XElement Child( XElement parent, string localName )
            {
                return parent.Elements().FirstOrDefault(X => X.Name.LocalName == localName);
            }

            /// <summary>"prefix:Name" text of a Code/Subcode Value, with the prefix resolved where it stands.</summary>
            private static FaultCode ToFaultCode( XElement value, FaultCode subCode )
            {
                string qname = (null != value) ? value.Value.Trim() : string.Empty;
                if (string.IsNullOrEmpty(qname))
                    return null;
                int colon = qname.IndexOf(':');
                XNamespace ns = (0 < colon) ? value.GetNamespaceOfPrefix(qname.Substring(0, colon)) : null;
                return new FaultCode(qname.Substring(colon + 1), (null != ns) ? ns.NamespaceName : string.Empty, subCode);
            }

            /// <summary>
            /// Compares two EndpointDiscoveryMetadata by address, listeners,
            /// contract type names and scopes.
            /// </summary>
            /// <param name="a"></param>
            /// <param name="b"></param>
            /// <param name="orderInsensitive"></param>
            /// <returns></returns>
            public static int CompareEndpointDiscoveryMetadata( EndpointDiscoveryMetadata a, EndpointDiscoveryMetadata b, bool orderInsensitive = true )
            {
                // A null record sorts before any non-null one, and two nulls are equal.
                if (null == a)
                {
                    if (null != b)
                        return -1;
                    return 0;
                }
                else if (null == b)
                {
                    return 1;
                }

                // The same instance compares equal without walking the collections.
                if (a == b)
                    return 0;

                if (null == a && null == b) return 0;
                if (null == a && null != b) return -1;
                if (null != a && null == b) return 1;

                int res = 0;

                // Keys are compared in this order: address, listen URIs, contract names, scopes,
                // and the first non-zero result decides. Version and Extensions are never
                // compared, so records that differ only there compare as 0. The address comparison
                // ignores case.
                res = string.Compare(a.Address.ToString(), b.Address.ToString(), true);
                if (0 != res) return res;

                res = CompareCollectionUri(a.ListenUris, b.ListenUris, orderInsensitive);
                if (0 != res) return res;

                res = CompareCollectionXmlQualifiedName(a.ContractTypeNames, b.ContractTypeNames, orderInsensitive);
                if (0 != res) return res;

                res = CompareCollectionScopes(a.Scopes, b.Scopes, orderInsensitive);
                if (0 != res) return res;

                return 0;
            }

            private static int CompareCollectionUri( Collection<Uri> c1, Collection<Uri> c2, bool orderInsensitive )
            {
                List<string> list1 = new List<string>();
                foreach (Uri i in c1)
                {
                    list1.Add(i.AbsoluteUri);
                }

                List<string> list2 = new List<string>();
                foreach (Uri i in c2)
                {
                    list2.Add(i.AbsoluteUri);
                }
                return CompareListString(list1, list2, orderInsensitive);
            }

            /// <summary>
            /// Only the local Name is compared. Two contract names with the same local name and
            /// different namespaces compare equal.
            /// </summary>
            private static int CompareCollectionXmlQualifiedName( Collection<XmlQualifiedName> c1, Collection<XmlQualifiedName> c2, bool orderInsensitive )
            {
                List<string> list1 = new List<string>();
                foreach (XmlQualifiedName i in c1)
                {
                    list1.Add(i.Name);
                }

                List<string> list2 = new List<string>();
                foreach (XmlQualifiedName i in c2)
                {
                    list2.Add(i.Name);
                }
                return CompareListString(list1, list2, orderInsensitive);
            }

            /// <summary>
            /// Scopes follow the same AbsoluteUri rule as listen URIs.
            /// </summary>
            private static int CompareCollectionScopes( Collection<Uri> c1, Collection<Uri> c2, bool orderInsensitive )
            {
                List<string> list1 = new List<string>();
                foreach (Uri i in c1)
                {
                    list1.Add(i.AbsoluteUri);
                }

                List<string> list2 = new List<string>();
                foreach (Uri i in c2)
                {
                    list2.Add(i.AbsoluteUri);
                }
                return CompareListString(list1, list2, orderInsensitive);
            }

            /// <summary>
            /// Ordinal comparison item by item (after sorting both copies when orderInsensitive);
            /// when one list is a prefix of the other, the shorter sorts first.
            /// </summary>
            private static int CompareListString( List<string> list1, List<string> list2, bool orderInsensitive )
            {
                List<string> a = new List<string>(list1);
                List<string> b = new List<string>(list2);
                if (orderInsensitive)
                {
                    a.Sort(StringComparer.Ordinal);
                    b.Sort(StringComparer.Ordinal);
                }
                for (int i = 0; i < a.Count && i < b.Count; ++i)
                {
                    int res = string.CompareOrdinal(a[i], b[i]);
                    if (0 != res) return res;
                }
                return a.Count.CompareTo(b.Count);
            }
        }   // class WsDiscoveryTranslator
        #endregion
        #endregion Discovery
    }   // class Discovery
}   // namespace TORLEVO.Enterprise.OnvifClient
