using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;

namespace DiscoveryTool
{
    /// <summary>
    /// The diagnostic screen's ONVIF requests. Each call builds its own client whose
    /// PasswordDigestBehavior sends the password hashed or in plain text as asked, and hands back
    /// the request and the reply exactly as they went over the wire. When no reply arrived, the
    /// reply text is the error.
    /// </summary>
    internal class OnvifDiagnosticControl
    {
        #region client plumbing
        /// <summary>
        /// SOAP 1.2 without WS-Addressing as text, or MTOM for the calls that carry attachments,
        /// over HTTP with Digest when a username is given.
        /// </summary>
        private static Binding CreateBinding(string username, bool mtom)
        {
            HttpTransportBindingElement http = new HttpTransportBindingElement();
            http.AuthenticationScheme = string.IsNullOrEmpty(username) ? AuthenticationSchemes.Anonymous : AuthenticationSchemes.Digest;
            http.MaxReceivedMessageSize = int.MaxValue;

            MessageEncodingBindingElement encoding = mtom
                ? (MessageEncodingBindingElement)new MtomMessageEncodingBindingElement(MessageVersion.Soap12, Encoding.UTF8)
                : new TextMessageEncodingBindingElement(MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None), Encoding.UTF8);
            return new CustomBinding(encoding, http);
        }

        /// <summary>
        /// Sends through the device's NIC, adds the WS-Security behavior and gives the HTTP Digest
        /// credential (Mono throws before sending a Digest request without it).
        /// </summary>
        private static PasswordDigestBehavior Prepare(OnvifDevice device, string serviceAddress, ServiceEndpoint endpoint, ClientCredentials credentials, bool hashPassword)
        {
            NetUtilities.UseIP.ForNIC(device.SubnetIpAddress, 0).Bind(serviceAddress);
            // Mono: HttpTransport Digest reads ClientCredentials.UserName and throws before sending without it; .NET reads HttpDigest.
            credentials.UserName.UserName = device.Username; credentials.UserName.Password = device.Password;
            credentials.HttpDigest.ClientCredential = new NetworkCredential(device.Username, device.Password);
            PasswordDigestBehavior behavior = new PasswordDigestBehavior(device.Username, device.Password, hashPassword);
            endpoint.Behaviors.Add(behavior);
            return behavior;
        }

        /// <summary>
        /// Runs one exchange on the device service and returns its raw request and reply.
        /// </summary>
        private static void DeviceExchange(OnvifDevice device, bool mtom, bool hashPassword, Action<Onvif.Device.Management.DeviceClient> call, out string sent, out string received)
        {
            string serviceAddress = string.IsNullOrEmpty(device.DevMgmtServiceAddress) ? device.ServiceAddress : device.DevMgmtServiceAddress;
            Onvif.Device.Management.DeviceClient client = new Onvif.Device.Management.DeviceClient(CreateBinding(device.Username, mtom), new EndpointAddress(serviceAddress));
            PasswordDigestBehavior behavior = Prepare(device, serviceAddress, client.Endpoint, client.ClientCredentials, hashPassword);
            Exchange(device, behavior, () => call(client), out sent, out received);
        }

        private static void Exchange(OnvifDevice device, PasswordDigestBehavior behavior, Action call, out string sent, out string received)
        {
            string error = null;
            try
            {
                using (new DiscoveryHelper.OptionalArpTableLock(device))
                {
                    System.Threading.Tasks.Task.Run(call).GetAwaiter().GetResult(); // Mono: a WCF call on the UI thread can wait on its SynchronizationContext until it times out
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "diagnostic exchange with {0}", device);
                if (Dbg.ContainsThreadAbortException(ex)) { throw; }
                error = string.Format("{0}: {1}", ex.GetType().Name, ex.Message);
            }
            sent = behavior.Inspector.RawRequestXml ?? string.Empty;
            received = behavior.Inspector.RawReplyXml ?? error ?? string.Empty;
        }
        #endregion client plumbing

        /// <summary>
        /// Moves the camera for one second in the given direction (ContinuousMove with a
        /// timeout). Without a profile token the first media profile with PTZ is used.
        /// </summary>
        public void PanCamera(PanDirection pan, OnvifDevice device, string profileToken, out string sent, out string received, bool hashPassword = false)
        {
            if (string.IsNullOrEmpty(profileToken))
            {
                onvifClient.FnMediaGetValidPtzProfileToken(device.SubnetIpAddress, device.MediaServiceAddress, device.Username, device.Password, out profileToken);
            }

            Onvif.Ptz.PTZSpeed velocity = new Onvif.Ptz.PTZSpeed();
            velocity.PanTilt.x = PanDirection.Left == pan ? -0.5f : PanDirection.Right == pan ? 0.5f : 0f;
            velocity.PanTilt.y = PanDirection.Down == pan ? -0.5f : PanDirection.Up == pan ? 0.5f : 0f;
            velocity.Zoom.x = PanDirection.ZoomOut == pan ? -0.5f : PanDirection.ZoomIn == pan ? 0.5f : 0f;

            Onvif.Ptz.PTZClient client = new Onvif.Ptz.PTZClient(CreateBinding(device.Username, false), new EndpointAddress(device.PtzServiceAddress));
            PasswordDigestBehavior behavior = Prepare(device, device.PtzServiceAddress, client.Endpoint, client.ClientCredentials, hashPassword);
            Exchange(device, behavior, () => client.ContinuousMove(profileToken, velocity, "PT1S"), out sent, out received);
        }

        public void GetDeviceInformation(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            string model, firmwareVersion, serialNumber, hardwareId;
            DeviceExchange(device, false, hashPassword, c => c.GetDeviceInformation(out model, out firmwareVersion, out serialNumber, out hardwareId), out sent, out received);
        }

        public void GetNetworkInformation(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            DeviceExchange(device, false, hashPassword, c => c.GetNetworkInterfaces(), out sent, out received);
        }

        public void GetDateInformation(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            DeviceExchange(device, false, hashPassword, c => c.GetSystemDateAndTime(), out sent, out received);
        }

        public void GetCapabilities(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            DeviceExchange(device, false, hashPassword, c => c.GetCapabilities(new Onvif.Device.Management.CapabilityCategory[] { Onvif.Device.Management.CapabilityCategory.All }), out sent, out received);
        }

        public void GetSystemUris(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            string supportInfoUri, systemBackupUri;
            Onvif.Device.Management.GetSystemUrisResponseExtension extension;
            DeviceExchange(device, false, hashPassword, c => c.GetSystemUris(out supportInfoUri, out systemBackupUri, out extension), out sent, out received);
        }

        public void GetSystemBackup(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            DeviceExchange(device, true, hashPassword, c => c.GetSystemBackup(), out sent, out received);
        }

        /// <summary>
        /// whichLog is the ONVIF SystemLogType: 0 System, 1 Access.
        /// </summary>
        public void GetSystemLog(OnvifDevice device, int whichLog, out string sent, out string received, bool hashPassword = false)
        {
            DeviceExchange(device, true, hashPassword, c => c.GetSystemLog((Onvif.Device.Management.SystemLogType)whichLog), out sent, out received);
        }

        public void GetSystemSupportInformation(OnvifDevice device, out string sent, out string received, bool hashPassword = false)
        {
            DeviceExchange(device, true, hashPassword, c => c.GetSystemSupportInformation(), out sent, out received);
        }
    }
}
