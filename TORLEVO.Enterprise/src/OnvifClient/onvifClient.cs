/*
 * Static ONVIF client entry points that turn string calls from a host into WCF SOAP requests to
 * network devices and return integer status codes, 0 on success. The device-query methods each
 * build a proxy through a factory method, which first rescopes the service address to the chosen
 * NIC, timestamps the device in the shared lastAction table (pinging a stale IPv6 device first),
 * binds the NIC, and then assembles a SOAP 1.2 binding with HTTP Digest or anonymous transport
 * plus a password-digest endpoint behavior. Byte-array overloads wrap the string overloads and
 * hand back UTF-8 bytes. Failures are traced through Dbg and syslog and mapped to a code by
 * ReturnExceptionCode, while thread-abort failures are rethrown. Address lists that a device
 * reports are reordered so that an entry matching the host that was contacted comes first.
 */
#region Using DLLs

using System;
using System.Net;
using System.Text;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Management;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceModel.PeerResolvers;
using System.ServiceModel.Discovery;
using System.Xml.Linq;
using Onvif.Device.Management;
using IPAddress = System.Net.IPAddress;
using DateTime = System.DateTime;

#endregion Using DLLs

namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class onvifClient
    {
        #region Delegates for callbacks in VB4
        /// <summary>
        /// VB4.EXE puts its "OnNewDeviceCallback" function into this SFL
        /// </summary>
        public static NewDeviceCallback OnNewDeviceCallback = null;
        /// <summary>
        /// Static handler for device removal that starts null; because the field is static, one
        /// handler serves the whole process.
        /// </summary>
        public static DeviceRemovedCallback OnRemovedDeviceCallback = null;
        /// <summary>
        /// The probe handler reuses the NewDeviceCallback signature, so any method that fits the
        /// new-device handler fits here too; it also starts null.
        /// </summary>
        public static NewDeviceCallback OnProbedDeviceCallback = null;
        #endregion

        #region Credentials management

        /// <summary>
        /// Mimic/Read: http://www.onvif.org/onvif/specs/core/ONVIF-WSSecurityUserAccount.html
        /// Quote:
        ///     As it is sufficient to have readable information available, ONVIF defines a simple BASE64 encoding type 
        ///     mapping a password credential to a secret key per user instance makes the password almost undisclosed. 
        ///     The key will be used for digest calculation, and the client can then use this user-password-known (undisclosed) key for standard 
        ///     digest calculation and verify the exchange (i.e. proof of "knowledge of mutually known secret").
        ///     The relation between password, key and secret is:
        ///         secret = password + key = username + password + BASE64_encode_key(device_endpoint_uuid + "ONVIF password")
        /// </summary>
        public static string PasswordEquivalent(string urnUuid, string username, string password)
        {
            string retval = string.Empty;
            // Username and password are concatenated with no separator to form the HMAC message,
            // so only the combined string affects the result.
            string key = username + password;
            // The HMAC key is the endpoint identifier with the fixed suffix appended; CacheKey
            // passes an upper-cased service address here in place of a uuid.
            string data = urnUuid + "ONVIF password";

            // Encoding.ASCII replaces each non-ASCII character with '?', so both key and message
            // are built from those substituted bytes.
            HMACSHA1 hmacSHA1  = new HMACSHA1(Encoding.ASCII.GetBytes(data));
            // HMAC-SHA1 yields 20 bytes whatever the input length.
            byte[]   hashvalue = hmacSHA1.ComputeHash(Encoding.ASCII.GetBytes(key));

            // The 20 hash bytes encode to a 28-character Base64 string ending in one '=' pad.
            return Convert.ToBase64String(hashvalue);
        }

        /// <summary>
        /// Produces a label that is safe to log: the password argument is never read, so "admin"
        /// with any password yields "admin:...". Every trace and exception report below uses it in
        /// place of the raw credentials.
        /// </summary>
        public static string DisplayCredentials(string username, string password)
        {
            return string.Format("{0}:...", username);
        }

        #endregion Credentials management

        static private string CacheKey(string nicAddress, string serviceAddress, string username)
        {
            return nicAddress.ToUpperInvariant() + "|" + PasswordEquivalent(serviceAddress.ToUpperInvariant(), username, string.Empty);
        }


        /// <summary>
        /// A null Uri counts as not stale (false); otherwise only the host part is parsed and
        /// checked by the IPAddress overload.
        /// </summary>
        static private bool ItsBeenLongerThan(Uri uri, int seconds)
        {
            if (null == uri)
            {
                return false;
            }

            return ItsBeenLongerThan(NetUtilities.ParseIPAddress(uri.Host), seconds);
        }

        /// <summary>
        /// The text is parsed first; when parsing yields null, the IPAddress overload returns
        /// false.
        /// </summary>
        static private bool ItsBeenLongerThan(string ipAddressOrUri, int seconds)
        {
            return ItsBeenLongerThan(NetUtilities.ParseIPAddress(ipAddressOrUri), seconds);
        }
        
        /// <summary>
        /// Staleness test against the shared lastAction table: false for a null address, true for
        /// an address never recorded, otherwise true once at least the given number of seconds has
        /// passed. With seconds = 5, an entry written 3 s ago gives false and one written 7 s ago
        /// gives true.
        /// </summary>
        static private bool ItsBeenLongerThan(IPAddress ipAddress, int seconds)
        {
            if (null == ipAddress)
            {
                return false;
            }

            // lastAction is shared by every caller, so each read and write locks on the table
            // itself.
            lock (lastAction)
            {
                if (lastAction.ContainsKey(ipAddress))
                {
                    DateTime when     = lastAction[ipAddress];
                    // DateTime.Now is local time, the same clock EnsureFreshAction uses when it
                    // writes entries.
                    TimeSpan howMuch  = DateTime.Now - when;
                    return howMuch.TotalSeconds >= seconds;
                }
            }

            // An address with no entry is treated as due, so a first contact is always considered
            // stale.
            return true;
        }

        /// <summary>
        /// Every non-throwing path through the EnsureFreshAction overloads returns true, so the
        /// factories ignore the result and call it for its side effects; a null Uri skips all of
        /// them.
        /// </summary>
        static private bool EnsureFreshAction(string nicAddress, Uri uri)
        {
            if (null == uri)
            {
                return true;
            }

            return EnsureFreshAction(nicAddress, NetUtilities.ParseIPAddress(uri.Host));
        }

        static private bool EnsureFreshAction(string nicAddress, string ipAddressOrUri)
        {
            return EnsureFreshAction(nicAddress, NetUtilities.ParseIPAddress(ipAddressOrUri));
        }

        /// <summary>
        /// Marks the address as just used and, for an IPv6 address that has been idle at least 5
        /// seconds, pings it through the given NIC first. Example: an IPv6 device last contacted 10
        /// s ago is pinged, while one contacted 2 s ago, or any IPv4 address, is only timestamped.
        /// </summary>
        static private bool EnsureFreshAction(string nicAddress, IPAddress ipAddress)
        {
            if (null == ipAddress)
            {
                return true;
            }

            #region If IPv6 and Current Cache Entry is Stale (5 Second Rule) -> Ping between every CreateMedia
            if (NetUtilities.IsIPv6(ipAddress) && ItsBeenLongerThan(ipAddress, 5))
            {
                int delay = 0;
                Dbg.WarningTrace("Ping to freshen {0} via {1}", ipAddress, nicAddress);
                try
                {
                    // A result above zero counts as a successful ping; when PingTest throws, delay
                    // stays 0.
                    delay = NetUtilities.PingTest(ipAddress, 16, 125, true);
                }
                catch (Exception exc)
                {
                    Dbg.ReportException(exc, "Ping to freshen {0} via {1}", ipAddress, nicAddress);
                    // Abort-related failures propagate; any other ping failure is only reported
                    // and the method goes on to timestamp the address.
                    if (Dbg.ContainsThreadAbortException(exc))
                    {
                        throw;
                    }
                }
                Dbg.DebugTrace("Ping to freshen {0} returned {1}", ipAddress, delay);
                // On a positive delay the timestamp is written here and the method returns;
                // otherwise the block below writes the same timestamp, so the address is marked
                // fresh either way and the next ping waits another 5 seconds.
                if (0 < delay)
                {
                    lock (lastAction)
                    {
                        lastAction[ipAddress] = DateTime.Now;
                    }

                    return true;
                }
            }
            #endregion If IPv6 and Current Cache Entry is Stale (5 Second Rule) -> Ping between every CreateMedia

            lock (lastAction)
            {
                lastAction[ipAddress] = DateTime.Now;
            }

            return true;
        }

        /// <summary>
        /// Because NIC LinkLocal addresses are not globally relevant, manage added Scope Ids, if any, and 
        /// prevent overlapping Scope Ids (which happens if you add LinkLocal to another LinkLocal NIC)
        /// </summary>
        static private void EnsureTargetScope(ref string nicAddress, ref string serviceAddress)
        {
            // Both parameters are ref, so the caller's serviceAddress variable is replaced by the
            // rescoped URI. An empty NIC throws InvalidOperationException, which the Fn methods
            // turn into a return code.
            if (string.IsNullOrEmpty(nicAddress))
            {
                throw new InvalidOperationException("NIC Unknown for service Address: " + serviceAddress);
            }

            // Only an IPv6 NIC contributes a scope id; with an IPv4 NIC the service address is
            // left unchanged.
            if (NetUtilities.IsIPv6(nicAddress))
            {
                #region Adjust passed serviceAddress for LinkLocal Usage Based on NIC
                {
                    // RebuildUri receives the NIC's scope id; when it returns null, the original
                    // serviceAddress is kept.
                    Uri t = NetUtilities.RebuildUri(serviceAddress, NetUtilities.ExtractScopeId(nicAddress));
                    if (null != t)
                    {
                        serviceAddress = t.AbsoluteUri;
                    }
                }
                #endregion Adjust passed serviceAddress for LinkLocal Usage Based on NIC
            }
        }

        #region Factory Methods
        /// <summary>
        /// Builds a device-management proxy in a fixed order: the address is rescoped first so that
        /// freshness tracking, link-local setup and NIC binding all see the rescoped URI, and only
        /// then is the WCF binding assembled. A null or empty serviceAddress throws
        /// ArgumentNullException before any shared state is touched.
        /// </summary>
        static private DeviceClient CreateDeviceClient(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }
            EnsureTargetScope(ref nicAddress, ref serviceAddress);
            EnsureFreshAction(nicAddress, serviceAddress);

            #region Ensure LinkLocal Has A Scope Id Attached To It, And Only If The NIC Is The Same Interface Index
            {
                // The host of the rebuilt service URI is parsed to decide whether IPv4 link-local
                // handling is needed.
                System.Net.IPAddress ipa = NetUtilities.ParseIPAddress(NetUtilities.RebuildUri(serviceAddress).Host);
                if (NetUtilities.IsIPv4LinkLocal(ipa))
                {
                    #region Test Validity of the Current NIC Assignment and Assign a New NIC as Required (As Needed, No Re-Assignment When Unnecessary))
                    // Only IPv4 link-local targets go through SetupThisLinkLocal with the chosen
                    // NIC; the media and PTZ factories skip this step.
                    NetUtilities.SetupThisLinkLocal(ipa.ToString(), nicAddress);
                    #endregion Test Validity of the Current NIC Assignment and Assign a New NIC as Required (As Needed, No Re-Assignment When Unnecessary))
                }
            }
            #endregion Ensure LinkLocal Has A Scope Id Attached To It, And Only If The NIC Is The Same Interface Index

            // The NIC is bound to the service address before the WCF proxy exists, so the first
            // request already uses that association.
            NetUtilities.UseIP.ForNIC(nicAddress, 0).Bind(serviceAddress);

            EndpointAddress address = new EndpointAddress(serviceAddress);

            HttpTransportBindingElement httpTransportBindingElement = new HttpTransportBindingElement();

            #region Modify Authentication Scheme
            // A null or empty username selects anonymous HTTP; any other name selects HTTP Digest
            // at the transport level, separate from the message-level behavior added below.
            if (!String.IsNullOrEmpty(username))
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Digest;
            }
            else
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
            }
            #endregion Modify Authentication Scheme

            TextMessageEncodingBindingElement textMessageEncodingBindingElement = new TextMessageEncodingBindingElement();
            // SOAP 1.2 with AddressingVersion.None, so the envelopes carry no WS-Addressing
            // headers.
            textMessageEncodingBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None);


            // A WCF CustomBinding needs its transport element last, so the encoder comes before
            // the HTTP element.
            CustomBinding bnd = new CustomBinding(
                textMessageEncodingBindingElement,
                httpTransportBindingElement);
            DeviceClient deviceClient = new DeviceClient(
                bnd,
                address);

            #region Add WS-Security password digest authentication
            // The same username and password feed both the endpoint behavior and the HTTP
            // credentials below, so the device can authenticate the caller at either layer.
            PasswordDigestBehavior behavior = new PasswordDigestBehavior(username, password);
            deviceClient.Endpoint.Behaviors.Add(behavior);
            // HTTP Digest credentials: .NET reads HttpDigest; Mono reads UserName and throws before sending without it.
            deviceClient.ClientCredentials.UserName.UserName = username;
            deviceClient.ClientCredentials.UserName.Password = password;
            deviceClient.ClientCredentials.HttpDigest.ClientCredential = new NetworkCredential(username, password);
            #endregion Add WS-Security password digest authentication

            // mostRecentException is shared static state; it is cleared only after every setup
            // step has succeeded, so an exception earlier in this method leaves its previous value
            // in place.
            mostRecentException = null;

            return deviceClient;
        }

        /// <summary>
        /// Wraps the NIC, a parsed Uri and the credentials for the side-channel element; new Uri
        /// throws UriFormatException for a malformed address that passed the null/empty check.
        /// </summary>
        static private HttpMtomChannelController HttpMtomChannelController(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }

            return new HttpMtomChannelController(nicAddress, new Uri(serviceAddress), username, password);
        }

        /// <summary>
        /// Same pipeline as CreateDeviceClient without the IPv4 link-local step, but messages are
        /// MTOM-encoded and a side-channel element sits above the encoder.
        /// </summary>
        static private DeviceClient CreateMtomDeviceClient(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }
            EnsureTargetScope(ref nicAddress, ref serviceAddress);
            EnsureFreshAction(nicAddress, serviceAddress);

            NetUtilities.UseIP.ForNIC(nicAddress, 0).Bind(serviceAddress);

            EndpointAddress address = new EndpointAddress(serviceAddress);

            HttpTransportBindingElement httpTransportBindingElement = new HttpTransportBindingElement();

            #region Modify Authentication Scheme
            if (!String.IsNullOrEmpty(username))
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Digest;
            }
            else
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
            }
            #endregion Modify Authentication Scheme

            MtomMessageEncodingBindingElement mtomMessageEncodingBindingElement = new MtomMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8);

            // The controller gets the rescoped serviceAddress because this call comes after
            // EnsureTargetScope rewrote the ref variables.
            SideChannelBindingElement scde = new SideChannelBindingElement(HttpMtomChannelController(nicAddress, serviceAddress, username, password));

            // Element order: side channel outermost, then the MTOM encoder, then the HTTP
            // transport last as WCF requires.
            CustomBinding bin = new CustomBinding(
                scde,
                mtomMessageEncodingBindingElement,
                httpTransportBindingElement);
            // The binding name is the only thing besides the controller type that separates this
            // binding from the one built in CreateDimeDeviceClient.
            bin.Name = "CustomHttpMtomBinding";

            DeviceClient deviceClient = new DeviceClient(
                bin,
                address);

            #region Add WS-Security password digest authentication
            PasswordDigestBehavior behavior = new PasswordDigestBehavior(username, password);
            deviceClient.Endpoint.Behaviors.Add(behavior);
            // HTTP Digest credentials: .NET reads HttpDigest; Mono reads UserName and throws before sending without it.
            deviceClient.ClientCredentials.UserName.UserName = username;
            deviceClient.ClientCredentials.UserName.Password = password;
            deviceClient.ClientCredentials.HttpDigest.ClientCredential = new NetworkCredential(username, password);
            #endregion Add WS-Security password digest authentication

            mostRecentException = null;

            return deviceClient;
        }

        /// <summary>
        /// Same checks as the MTOM controller factory, but it yields an HttpDimeChannelController.
        /// </summary>
        static private HttpDimeChannelController HttpDimeChannelController(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }

            return new HttpDimeChannelController(nicAddress, new Uri(serviceAddress), username, password);
        }

        /// <summary>
        /// Identical to CreateMtomDeviceClient except for the controller type and the binding name;
        /// the encoder element is still MTOM.
        /// </summary>
        static private DeviceClient CreateDimeDeviceClient(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }
            EnsureTargetScope(ref nicAddress, ref serviceAddress);
            EnsureFreshAction(nicAddress, serviceAddress);

            NetUtilities.UseIP.ForNIC(nicAddress, 0).Bind(serviceAddress);

            EndpointAddress address = new EndpointAddress(serviceAddress);

            HttpTransportBindingElement httpTransportBindingElement = new HttpTransportBindingElement();

            #region Modify Authentication Scheme
            if (!String.IsNullOrEmpty(username))
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Digest;
            }
            else
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
            }
            #endregion Modify Authentication Scheme

            MtomMessageEncodingBindingElement mtomMessageEncodingBindingElement = new MtomMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8);

            SideChannelBindingElement scde = new SideChannelBindingElement(HttpDimeChannelController(nicAddress, serviceAddress, username, password));

            CustomBinding bin = new CustomBinding(
                scde,
                mtomMessageEncodingBindingElement,
                httpTransportBindingElement);
            bin.Name = "CustomHttpDimeBinding";

            DeviceClient deviceClient = new DeviceClient(
                bin,
                address);

            #region Add WS-Security password digest authentication
            PasswordDigestBehavior behavior = new PasswordDigestBehavior(username, password);
            deviceClient.Endpoint.Behaviors.Add(behavior);
            // HTTP Digest credentials: .NET reads HttpDigest; Mono reads UserName and throws before sending without it.
            deviceClient.ClientCredentials.UserName.UserName = username;
            deviceClient.ClientCredentials.UserName.Password = password;
            deviceClient.ClientCredentials.HttpDigest.ClientCredential = new NetworkCredential(username, password);
            #endregion Add WS-Security password digest authentication

            mostRecentException = null;

            return deviceClient;
        }

        /// <summary>
        /// Media service proxy built through the same steps as CreateDeviceClient, except for the
        /// IPv4 link-local setup.
        /// </summary>
        static private Onvif.Media.MediaClient CreateMediaClient(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }
            EnsureTargetScope(ref nicAddress, ref serviceAddress);
            EnsureFreshAction(nicAddress, serviceAddress);

            NetUtilities.UseIP.ForNIC(nicAddress, 0).Bind(serviceAddress);

            EndpointAddress address = new EndpointAddress(serviceAddress);

            HttpTransportBindingElement httpTransportBindingElement = new HttpTransportBindingElement();

            #region Modify Authentication Scheme
            if (!String.IsNullOrEmpty(username))
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Digest;
            }
            else
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
            }
            #endregion Modify Authentication Scheme

            TextMessageEncodingBindingElement textMessageEncodingBindingElement = new TextMessageEncodingBindingElement();
            textMessageEncodingBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None);


            CustomBinding bnd = new CustomBinding(
                textMessageEncodingBindingElement,
                httpTransportBindingElement);
            Onvif.Media.MediaClient mediaClient = new Onvif.Media.MediaClient(
                bnd,
                address);

            #region Add WS-Security password digest authentication
            PasswordDigestBehavior behavior = new PasswordDigestBehavior(username, password);
            mediaClient.Endpoint.Behaviors.Add(behavior);
            // HTTP Digest credentials: .NET reads HttpDigest; Mono reads UserName and throws before sending without it.
            mediaClient.ClientCredentials.UserName.UserName = username;
            mediaClient.ClientCredentials.UserName.Password = password;
            mediaClient.ClientCredentials.HttpDigest.ClientCredential = new NetworkCredential(username, password);
            #endregion Add WS-Security password digest authentication

            mostRecentException = null;

            return mediaClient;
        }

        /// <summary>
        /// PTZ service proxy, built the same way as CreateMediaClient.
        /// </summary>
        static private Onvif.Ptz.PTZClient CreatePTZClient(string nicAddress, string serviceAddress, string username, string password)
        {
            if (string.IsNullOrEmpty(serviceAddress))
            {
                throw new ArgumentNullException("serviceAddress");
            }
            EnsureTargetScope(ref nicAddress, ref serviceAddress);
            EnsureFreshAction(nicAddress, serviceAddress);

            NetUtilities.UseIP.ForNIC(nicAddress, 0).Bind(serviceAddress);

            EndpointAddress address = new EndpointAddress(serviceAddress);

            HttpTransportBindingElement httpTransportBindingElement = new HttpTransportBindingElement();

            #region Modify Authentication Scheme
            if (!String.IsNullOrEmpty(username))
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Digest;
            }
            else
            {
                httpTransportBindingElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
            }
            #endregion Modify Authentication Scheme

            TextMessageEncodingBindingElement textMessageEncodingBindingElement = new TextMessageEncodingBindingElement();
            textMessageEncodingBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None);


            CustomBinding bnd = new CustomBinding(
                textMessageEncodingBindingElement,
                httpTransportBindingElement);
            Onvif.Ptz.PTZClient ptzClient = new Onvif.Ptz.PTZClient(
                bnd,
                address);

            #region Add WS-Security password digest authentication
            PasswordDigestBehavior behavior = new PasswordDigestBehavior(username, password);
            ptzClient.Endpoint.Behaviors.Add(behavior);
            // HTTP Digest credentials: .NET reads HttpDigest; Mono reads UserName and throws before sending without it.
            ptzClient.ClientCredentials.UserName.UserName = username;
            ptzClient.ClientCredentials.UserName.Password = password;
            ptzClient.ClientCredentials.HttpDigest.ClientCredential = new NetworkCredential(username, password);
            #endregion Add WS-Security password digest authentication

            mostRecentException = null;

            return ptzClient;
        }
        #endregion Factory Methods

        /// <summary>
        /// Initialization and cleanup share one body that stops probing, closes every NIC listener
        /// and returns 0; the listener list is emptied on the first call, so a second call finds
        /// nothing to close.
        /// </summary>
        public static int FnInitializeDiscovery()
        {
            FnDiscoveryStopProbe();
            FnDiscoveryStopListener();
            return 0;
        }

        /// <summary>
        /// Returns 0 in every case; an exception thrown by a listener's Close is not caught here
        /// and reaches the caller.
        /// </summary>
        public static int FnCleanupDiscovery()
        {
            FnDiscoveryStopProbe();
            FnDiscoveryStopListener();
            return 0;
        }

        /// <summary>
        /// Exists to satisfy C++ DLL entry spec (which requires Unicode strings in byte[])
        /// </summary>
        public static int FnDiscoveryDProbe(string nicAddress, string uuid, out byte[] lpXAddress)
        {
            // The out array is assigned first so it holds a value even if the inner call throws.
            lpXAddress = new byte[0];
            string xAddress;
            int retVal = FnDiscoveryDProbe(nicAddress, uuid, out xAddress);
            // xAddress is still the empty string when resolution throws, so a failure arrives as
            // an empty array next to a nonzero code.
            lpXAddress = System.Text.Encoding.UTF8.GetBytes(xAddress);
            return retVal;
        }

        /// <summary>
        /// Probing for a single uuid is done by direct resolution through FnDevMgmntResolveAddress.
        /// </summary>
        public static int FnDiscoveryDProbe(string nicAddress, string uuid, out string xAddress)
        {
            return FnDevMgmntResolveAddress(nicAddress, uuid, out xAddress);
        }

        public static int FnDiscoveryStopProbe()
        {
            return 0;
        }

        public static int FnDiscoveryStopListener()
        {
            // Locking the list stops concurrent calls from closing or clearing it in the middle of
            // the iteration.
            lock (nicListeners)
            {
                foreach (var listener in nicListeners)
                {
                    listener.Close();
                }
                nicListeners.Clear();
            }
            return 0;
        }

        /// <summary>
        /// UTF-8 encodes each of the five strings; the string overload sets them to empty first, so
        /// a query that throws before filling them yields empty arrays next to the error code.
        /// </summary>
        public static int FnDevMgmntGetDeviceInfo(string nicAddress, string serviceAddress, string username, string password,
                                                  out byte[] lpModel, out byte[] lpFirmwareVersion, out byte[] lpSerialNumber, out byte[] lpHardwareId, out byte[] lpManufacturer)
        {
            string model, firmwareVersion, serialNumber, hardwareId, manufacturer;
            int retVal = FnDevMgmntGetDeviceInfo(nicAddress, serviceAddress, username, password, out model, out firmwareVersion, out serialNumber, out hardwareId, out manufacturer );
            lpModel = System.Text.Encoding.UTF8.GetBytes(model);
            lpFirmwareVersion = System.Text.Encoding.UTF8.GetBytes(firmwareVersion);
            lpSerialNumber = System.Text.Encoding.UTF8.GetBytes(serialNumber);
            lpHardwareId = System.Text.Encoding.UTF8.GetBytes(hardwareId);
            lpManufacturer = System.Text.Encoding.UTF8.GetBytes(manufacturer);
            return retVal;
        }

        public static int FnDevMgmntGetDeviceInfo(string nicAddress, string serviceAddress, string username, string password,
                                                  out string model, out string firmwareVersion, out string serialNumber, out string hardwareId, out string manufacturer)
        {
            // Every out parameter starts empty so each exit path has them assigned, as C# requires
            // for out parameters.
            manufacturer = model = firmwareVersion = serialNumber = hardwareId = string.Empty;
            try
            {
                DeviceClient deviceClient = CreateDeviceClient(nicAddress, serviceAddress, username, password);
                // GetDeviceInformation returns the manufacturer and fills the other four values
                // through out parameters.
                manufacturer = deviceClient.GetDeviceInformation(out model, out firmwareVersion, out serialNumber, out hardwareId);
                Dbg.DebugTrace("( {0}, {1}, {2}, ... )", nicAddress, serviceAddress, DisplayCredentials(username, password));
                Dbg.DebugTrace("device.Model                             : {0}", model);
                Dbg.DebugTrace("device.FirmwareVersion                   : {0}", firmwareVersion);
                Dbg.DebugTrace("device.SerialNumber                      : {0}", serialNumber);
                Dbg.DebugTrace("device.HardwareId                        : {0}", hardwareId);
                Dbg.DebugTrace("device.Manufacturer                      : {0}", manufacturer);
                return 0;
            }
            catch (Exception exc)
            {
                Dbg.ReportException(exc, "DevMgmntGetDeviceInfo: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                // Syslog receives the service address, the exception type and its message at
                // Information severity, but no credentials.
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetDeviceInformation( {0} ) {1}: {2}",
                                           serviceAddress, exc.GetType().Name, exc.Message);
                // Thread aborts keep propagating; every other exception becomes a return code.
                if (Dbg.ContainsThreadAbortException(exc))
                {
                    throw;
                }

                // ReturnExceptionCode maps the exception to the integer handed back to the caller.
                return (int) ReturnExceptionCode(exc);
            }
        }

        /// <summary>
        /// Internal interface to the menial DeviceClient Call and its response parameters
        /// </summary>
        public static int FnDevMgmntResolveAddress(string nicAddress, string urnUuid, out string onvifAddress)
        {
            // The empty result stays in place when resolution throws, so callers see "" with a
            // nonzero code.
            onvifAddress = string.Empty;
            try
            {
                Dbg.DebugTrace("( {0}, {1}, ... )", nicAddress, urnUuid);
                // Discovery.ResolveUrnUuid maps the urn:uuid to an address through the given NIC.
                onvifAddress = Discovery.ResolveUrnUuid(nicAddress, urnUuid);
                Dbg.DebugTrace("( {0}, {1}, {2} )", nicAddress, urnUuid, onvifAddress);
                return 0;
            }
            catch (Exception exc)
            {
                // If the resolve call threw, onvifAddress is still the empty string when it is
                // logged here.
                Dbg.ReportException(exc, "ResolveAddress( {0}, {1}, {2} )", nicAddress, urnUuid, onvifAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "ResolveAddress( {0}, {1} ) {2}: {3}",
                                           nicAddress, urnUuid, exc.GetType().Name, exc.Message);
                if (Dbg.ContainsThreadAbortException(exc))
                {
                    throw;
                }

                return (int) ReturnExceptionCode(exc);
            }
        }

        /// <summary>
        /// Three UTF-8 arrays come back, each empty for any service the device did not report.
        /// </summary>
        public static int FnGetServiceAddresses(string nicAddress, string serviceAddress, string username, string password,
                                                out byte[] lpDevAddress, out byte[] lpPTZAddress, out byte[] lpMediaAddress)
        {
            string devAddress, ptzAddress, mediaAddress;
            int retVal = FnGetServiceAddresses(nicAddress, serviceAddress, username, password, out devAddress, out ptzAddress, out mediaAddress);
            lpDevAddress = System.Text.Encoding.UTF8.GetBytes(devAddress);
            lpPTZAddress = System.Text.Encoding.UTF8.GetBytes(ptzAddress);
            lpMediaAddress = System.Text.Encoding.UTF8.GetBytes(mediaAddress);
            return retVal;
        }

        public static int FnGetServiceAddresses(string nicAddress, string serviceAddress, string username, string password,
                                                out string devAddress, out string ptzAddress, out string mediaAddress)
        {
            devAddress = string.Empty;
            ptzAddress = string.Empty;
            mediaAddress = string.Empty;
            // The host taken from serviceAddress becomes the single known neighbor used to reorder
            // each XAddr list. It runs before the try block, so an exception it raises is not
            // turned into a return code.
            string nicNeighborIp = InternalServiceIpFromServiceAddress(serviceAddress);
            try
            {
                DeviceClient deviceClient = CreateDeviceClient(nicAddress, serviceAddress, username, password);

                // CapabilityCategory.All requests every category in one call; a category the reply
                // leaves null leaves its output empty.
                Capabilities capabilities = deviceClient.GetCapabilities(new CapabilityCategory[] { CapabilityCategory.All });
                if (capabilities != null)
                {
                    Dbg.DebugTrace(".OnvifXAddress         : {0}", serviceAddress);
                    if (capabilities.Device != null)
                    {
                        Dbg.DebugTrace(".DevMgmtServiceAddress : {0}", capabilities.Device.XAddr);
                        devAddress = InternalSortUriInStringByMembership(capabilities.Device.XAddr, nicNeighborIp);
                    }
                    if (capabilities.PTZ != null)
                    {
                        Dbg.DebugTrace(".PtzServiceAddress     : {0}", capabilities.PTZ.XAddr);
                        ptzAddress = InternalSortUriInStringByMembership(capabilities.PTZ.XAddr, nicNeighborIp);
                    }
                    if (capabilities.Media != null)
                    {
                        Dbg.DebugTrace(".MediaServiceAddress   : {0}", capabilities.Media.XAddr);
                        mediaAddress = InternalSortUriInStringByMembership(capabilities.Media.XAddr, nicNeighborIp);
                    }
                }
                // A null Capabilities reply still returns 0, with all three addresses empty.
                return 0;
            }
            catch (Exception exc)
            {
                Dbg.ReportException(exc, "GetCapabilities: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetCapabilities( {0} ) {1}: {2}",
                                           serviceAddress, exc.GetType().Name, exc.Message);
                if (Dbg.ContainsThreadAbortException(exc))
                {
                    throw;
                }

                return (int) ReturnExceptionCode(exc);
            }
        }

        private static string InternalServiceIpFromServiceAddress(string serviceAddress)
        {
            string serviceIp = string.Empty;
            if (null == serviceAddress)
            {
                return serviceIp;
            }
            // "://[" marks a bracketed IPv6 literal, whose colons would break the split used for
            // other hosts.
            if (serviceAddress.Contains("://["))
            {
                serviceIp = serviceAddress.Substring(serviceAddress.IndexOf("[") + 1);
                serviceIp = serviceIp.Substring(0, serviceIp.IndexOf("]"));
            }
            else
            {
                serviceIp = serviceAddress.Substring(serviceAddress.IndexOf("://") + 3);
                // Splitting on '/' and ':' removes any port and path and keeps only the host.
                serviceIp = serviceIp.Split('/', ':')[0];
            }
            return serviceIp;
        }

        /// <summary>
        /// Utility method.
        /// </summary>
        private static string InternalSortUriInStringByMembership(string uriList, List<NetUtilities.NetshEntry> nicNeighbors)
        {
            if (string.IsNullOrEmpty(uriList))
            {
                return string.Empty;
            }

            if (null == nicNeighbors || 0 == nicNeighbors.Count)
            {
                return uriList;
            }

            // Each entry is reduced to its IP and passed on through the IPAddress overload to the
            // string overload, so all three forms share one reordering rule; null or empty inputs
            // return early at every level.
            List<IPAddress> addresses = new List<IPAddress>();
            foreach (NetUtilities.NetshEntry entry in nicNeighbors)
            {
                addresses.Add(entry.IP);
            }
            
            return InternalSortUriInStringByMembership(uriList, addresses);
        }

        /// <summary>
        /// Utility method.
        /// </summary>
        private static string InternalSortUriInStringByMembership(string uriList, List<IPAddress> nicNeighbors)
        {
            if (string.IsNullOrEmpty(uriList))
            {
                return string.Empty;
            }

            if (null == nicNeighbors || 0 == nicNeighbors.Count)
            {
                return uriList;
            }

            // The IPAddress.ToString form is the neighbor value that CompareIPAddress receives.
            List<string> addresses = new List<string>();
            foreach (IPAddress ipObject in nicNeighbors)
            {
                addresses.Add(ipObject.ToString());
            }

            return InternalSortUriInStringByMembership(uriList, addresses.ToArray());
        }

        private static string InternalSortUriInStringByMembership(string uriList, params string[] nicNeighbors)
        {
            if (string.IsNullOrEmpty(uriList))
            {
                return string.Empty;
            }

            if (null == nicNeighbors || 0 == nicNeighbors.Length)
            {
                return uriList;
            }

            // The split is on a single space, so doubled spaces yield empty parts that take part
            // in comparisons and are rejoined unchanged.
            string[] parts = uriList.Split(' ');
            // A list with a single entry has nothing to reorder and is returned as given.
            if (1 >= parts.Length)
            {
                return uriList;
            }

            // The last position is never tested on its own; its entry can only move through a swap
            // with an earlier position.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                try
                {
                    // Any runs the comparison immediately, so the lambda reads the current value
                    // of i.
                    if (!nicNeighbors.Any((X) => NetUtilities.CompareIPAddress(X, parts[i]) == 0))
                    {
                        #region Identify a member in the array that is known (at least 1, may be 2 or more)
                        for (int j = i + 1; j < parts.Length; j++)
                        {
                            try
                            {
                                if (nicNeighbors.Any((X) => NetUtilities.CompareIPAddress(X, parts[j]) == 0))
                                {
                                    string swap = parts[i];
                                    parts[i] = parts[j];
                                    parts[j] = swap;
                                    break;
                                }
                            }
                            catch (Exception exc)
                            {
                                // A comparison error for one later entry is reported, and the
                                // search moves on to the next j.
                                Dbg.ReportException(exc);
                                if (Dbg.ContainsThreadAbortException(exc))
                                {
                                    throw;
                                }
                            }
                        }
                        #endregion Identify a member in the array that is known (at least 1, may be 2 or more)
                    }
                }
                catch (Exception exc)
                {
                    // A failure while testing position i is reported, and that position keeps its
                    // entry.
                    Dbg.ReportException(exc);
                    if (Dbg.ContainsThreadAbortException(exc))
                    {
                        throw;
                    }
                }
            }

            // Rejoined with single spaces, with the same number of parts as the input.
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Utility method.
        /// </summary>
        private static string InternalSortIpInStringByMembership(string ipList, List<NetUtilities.NetshEntry> nicNeighbors)
        {
            if (string.IsNullOrEmpty(ipList))
            {
                return string.Empty;
            }

            if (null == nicNeighbors || 0 == nicNeighbors.Count)
            {
                return ipList;
            }

            string[] parts = ipList.Split(' ');
            if (1 >= parts.Length)
            {
                return ipList;
            }

            for (int i = 0; i < parts.Length - 1; i++)
            {
                try
                {
                    // A part that does not parse is skipped both here and in the inner search, so
                    // it stays at its position and never takes part in a swap.
                    IPAddress ipI = NetUtilities.ParseIPAddress(parts[i]);
                    if (null == ipI)
                    {
                        continue;
                    }

                    if (!nicNeighbors.Any((X) => X.IP.Equals(ipI)))
                    {
                        for (int j = i + 1; j < parts.Length; j++)
                        {
                            try
                            {
                                IPAddress ipJ = NetUtilities.ParseIPAddress(parts[j]);
                                if (null == ipJ)
                                {
                                    continue;
                                }

                                if (nicNeighbors.Any((X) => X.IP.Equals(ipJ)))
                                {
                                    // Swapped values are written back in IPAddress.ToString form,
                                    // so only the entries that move are normalized; for example,
                                    // upper-case IPv6 hex becomes lower case only when it changes
                                    // position.
                                    parts[i] = ipJ.ToString();
                                    parts[j] = ipI.ToString();
                                    break;
                                }
                            }
                            catch (Exception exc)
                            {
                                Dbg.ReportException(exc);
                                if (Dbg.ContainsThreadAbortException(exc))
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Dbg.ReportException(exc);
                    if (Dbg.ContainsThreadAbortException(exc))
                    {
                        throw;
                    }
                }
            }

            return string.Join(" ", parts);
        }

        /// <summary>
        /// systemLogUris arrives from the string overload as one space-separated string of Type=Uri
        /// pairs.
        /// </summary>
        public static int FnGetSystemUris(string nicAddress, string serviceAddress, string username, string password,
                                          out byte[] lpSupportInfoUri, out byte[] lpSystemBackupUri, out byte[] lpSystemLogUris)
        {
            string supportInfoUri, systemBackupUri, systemLogUris;
            int retVal = FnGetSystemUris(nicAddress, serviceAddress, username, password, out supportInfoUri, out systemBackupUri, out systemLogUris);
            lpSupportInfoUri = System.Text.Encoding.UTF8.GetBytes(supportInfoUri);
            lpSystemBackupUri = System.Text.Encoding.UTF8.GetBytes(systemBackupUri);
            lpSystemLogUris = System.Text.Encoding.UTF8.GetBytes(systemLogUris);
            return retVal;
        }

        public static int FnGetSystemUris(string nicAddress, string serviceAddress, string username, string password,
                                          out string supportInfoUri, out string systemBackupUri, out string systemLogUris)
        {
            supportInfoUri = string.Empty;
            systemBackupUri = string.Empty;
            systemLogUris = string.Empty;
            Dbg.DebugTrace("( {0}, {1}, {2}, ... )", nicAddress, serviceAddress, DisplayCredentials(username, password));
            try
            {
                DeviceClient deviceClient = CreateDeviceClient(nicAddress, serviceAddress, username, password);
                GetSystemUrisResponseExtension extension;
                // The call returns the log URI entries and fills the support-info URI, backup URI
                // and extension through out parameters.
                SystemLogUri[] systemLogUriArray = deviceClient.GetSystemUris(out supportInfoUri, out systemBackupUri, out extension);
                // A reply with no log URIs, empty support and backup URIs and no extension returns
                // 1 instead of 0, a distinct code for a device that answered without a SOAP fault
                // but reported nothing.
                if (null == systemLogUriArray || 0 == systemLogUriArray.Length)
                {
                    if (string.IsNullOrEmpty(supportInfoUri) && string.IsNullOrEmpty(systemBackupUri) && null == extension)
                    {
                        Dbg.Trace(TraceLevel.Verbose, "{0}: annoyed: GetSystemUris returned NOTHING, but didn't return a Fault!", Dbg.CurrentLocation);
                        return 1;
                    }
                }
                Dbg.DebugTrace(".SupportInfoUri       = {0}", supportInfoUri);
                Dbg.DebugTrace(".SystemBackupUri      = {0}", systemBackupUri);
                // Extension elements are only traced; they are not returned to the caller.
                if (null != extension && null != extension.Any)
                {
                    for (int i = 0; i < extension.Any.Length; i++)
                    {
                        Dbg.DebugTrace(".Extension.Any[{0}]     = {1}", i, extension.Any[i].OuterXml);
                    }
                }
                if (null != systemLogUriArray)
                {
                    for (int i = 0; i < systemLogUriArray.Length; i++)
                    {
                        // A space goes before every pair after the first, so two entries give
                        // "t1=u1 t2=u2".
                        if (!string.IsNullOrEmpty(systemLogUris))
                        {
                            systemLogUris += " ";
                        }
                        systemLogUris += string.Format("{0}={1}", systemLogUriArray[i].Type, systemLogUriArray[i].Uri);
                        Dbg.DebugTrace("[{0}].Type            = {1}", i, systemLogUriArray[i].Type);
                        Dbg.DebugTrace("[{0}].Uri             = {1}", i, systemLogUriArray[i].Uri);
                        // The Any elements and AnyAttr attributes on each entry are traced only.
                        if (null != systemLogUriArray[i].Any)
                        {
                            for (int a = 0; a < systemLogUriArray[i].Any.Length; a++)
                            {
                                Dbg.DebugTrace("[{0}].Any[{1}]          = {2}", i, a, systemLogUriArray[i].Any[a].OuterXml);
                            }
                        }
                        if (null != systemLogUriArray[i].AnyAttr)
                        {
                            for (int b = 0; b < systemLogUriArray[i].AnyAttr.Length; b++)
                            {
                                Dbg.DebugTrace("[{0}].AnyAttr[{1}]      = {2}", i, b, systemLogUriArray[i].AnyAttr[b].OuterXml);
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception exc)
            {
                Dbg.ReportException(exc, "GetSystemUris: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetSystemUris( {0} ) {1}: {2}",
                                           serviceAddress, exc.GetType().Name, exc.Message);
                if (Dbg.ContainsThreadAbortException(exc))
                {
                    throw;
                }

                return (int) ReturnExceptionCode(exc);
            }
        }

        /// <summary>
        /// The outs are assigned first so they hold defaults if the string overload throws; token,
        /// MAC and IP come back UTF-8 encoded.
        /// </summary>
        public static int FnGetNetworkInfo(string nicIpAddress, string serviceAddress, string username, string password,
                                           out byte[] lpToken, out byte[] lpMacAddress, out byte[] ipAddress, out bool isDhcp, out int prefixLength)
        {
            lpToken = new byte[0];
            lpMacAddress = new byte[0];
            ipAddress = new byte[0];
            isDhcp = false;
            prefixLength = 0;
            string token, macAddress, ip;
            // isDhcp and prefixLength are written directly by the string overload, with no
            // conversion.
            int retVal = FnGetNetworkInfo(nicIpAddress, serviceAddress, username, password, out token, out macAddress, out ip, out isDhcp, out prefixLength);
            lpToken = System.Text.Encoding.UTF8.GetBytes(token);
            lpMacAddress = System.Text.Encoding.UTF8.GetBytes(macAddress);
            ipAddress = System.Text.Encoding.UTF8.GetBytes(ip);
            return retVal;
        }
    }
}
