/*
 * Wraps three ONVIF media-service queries for a discovered device: finding a profile token, then
 * resolving the stream and snapshot URIs for that token. The token from GetDefaultProfileToken is
 * the input that GetStreamUri and GetSnapshotUri expect. Each method checks its arguments, reads
 * the credentials and subnet address from the device, and makes the client-library call inside an
 * OptionalArpTableLock scope. A zero result code is logged as success, but the out value from the
 * call is returned whatever the code. Exceptions are reported and swallowed, except those
 * containing a thread abort, which are rethrown.
 */
using System;

namespace DiscoveryTool
{
    internal class OnvifMediaService
    {
        /// <summary>
        /// Static, so every instance shares these values, and each constructor call overwrites the
        /// values set by the previous one.
        /// </summary>
        private static string MasterUsername = "";
        private static string MasterPassword = "";

		public OnvifMediaService(String masterUsername, String masterPassword)
		{
            MasterUsername = masterUsername;
            MasterPassword = masterPassword;
		}

        /// <summary>
        /// Get/add timing output
        /// </summary>
        /// <param name="startTime"></param>
        private void OutputTimeTaken(DateTime startTime, string operationName, string serviceAddress)
        {
        }

		public String GetDefaultProfileToken(OnvifDevice newDevice)
		{
            if (newDevice == null) { throw new ArgumentNullException("newDevice"); }

            // Without a known media service address there is nowhere to send the request, so the
            // method logs the device IP and returns an empty token instead of throwing.
            if (String.IsNullOrEmpty(newDevice.MediaServiceAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: GetDefaultProfileToken when MediaServiceAddress is still unknown! {1}"
                    , DiagnosticHelper.CurrentLocation, newDevice.IpAddress);
                return String.Empty;
            }

			String profileToken = "";
            int result = -1;

            DateTime startTime = DateTime.Now;

            // Get a valid profile token to use.

            try
            {
                String masterUsername = newDevice.Username;
                String masterPassword = newDevice.Password;

                // The lock covers only the network call and is released when the using block ends,
                // before logging.
                using (DiscoveryHelper.OptionalArpTableLock arpLock = new DiscoveryHelper.OptionalArpTableLock(newDevice))
                {
                    result = TORLEVO.Enterprise.OnvifClient.onvifClient.FnMediaGetValidProfileToken(newDevice.SubnetIpAddress, newDevice.MediaServiceAddress,
                                                                                                 masterUsername, masterPassword, out profileToken);
                }
                // Zero is the library's success code. Any other code is not logged here, but
                // profileToken is still returned as the call left it.
                if (result == 0)
                {
                    DiagnosticHelper.WriteLine("TOKEN : " + profileToken);
                }
            }
            catch (Exception e)
            {
                DiagnosticHelper.ReportException(e, "in GetDefaultProfileToken");
                // A thread abort is rethrown so a thread being torn down is not kept alive by this
                // handler. Every other exception ends with the current profileToken being
                // returned.
                if (TORLEVO.Enterprise.Dbg.ContainsThreadAbortException(e)) { throw; }
            }

            // Runs after both success and a swallowed exception, because the catch block does not
            // return.
            OutputTimeTaken(startTime, "GetDefaultProfileToken", newDevice.MediaServiceAddress);

			return profileToken;
		}

		public String GetStreamUri(OnvifDevice newDevice, String token)
		{
            if (newDevice == null) { throw new ArgumentNullException("newDevice"); }
            // The token check comes before the address check, so a call with both missing logs
            // only the token error.
            if (String.IsNullOrEmpty(token)) {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: GetStreamUri( {1}, null )", DiagnosticHelper.CurrentLocation, newDevice);
                return ""; 
            }

            if (String.IsNullOrEmpty(newDevice.MediaServiceAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: GetStreamUri( {1}, {2} ) null MediaServiceAddress", DiagnosticHelper.CurrentLocation, newDevice, token);
                return "";
            }

			String uri = "";
            int result = -1;

            DateTime startTime = DateTime.Now;

            // Get uri and return result to caller
            try
            {
                // A malformed address makes this constructor throw, and the catch below turns that
                // into an empty return.
                Uri mediaUri = new Uri(newDevice.MediaServiceAddress);
                String masterUsername = newDevice.Username;
                String masterPassword = newDevice.Password;

                using (DiscoveryHelper.OptionalArpTableLock arpLock = new DiscoveryHelper.OptionalArpTableLock(newDevice))
                {
                    // The port is probed before the request is sent, so a device that is not
                    // listening fails fast with an empty string. That early return skips the
                    // timing call at the end.
                    if (!TORLEVO.Enterprise.NetUtilities.IsTcpPortOpen(mediaUri.Host, mediaUri.Port, 3))
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: error: GetStreamUri( {1}, {2} ) MediaServiceAddress not listening!", DiagnosticHelper.CurrentLocation, newDevice, token);
                        return "";
                    }
                }

                // A fresh lock scope is taken for the request itself, separate from the one held
                // during the port probe.
                using (DiscoveryHelper.OptionalArpTableLock arpLock = new DiscoveryHelper.OptionalArpTableLock(newDevice))
                {
                    result = TORLEVO.Enterprise.OnvifClient.onvifClient.FnMediaGetStreamUri(newDevice.SubnetIpAddress, newDevice.MediaServiceAddress, masterUsername, masterPassword, token, out uri);
                }

                if (result == 0)
                {
                    DiagnosticHelper.WriteLine("Stream URI : " + uri);
                }
            }
            catch (Exception e)
            {
                DiagnosticHelper.ReportException(e, "in GetStreamUri");
                if (TORLEVO.Enterprise.Dbg.ContainsThreadAbortException(e)) { throw; }
            }

            OutputTimeTaken(startTime, "GetStreamUri", newDevice.MediaServiceAddress);

			return uri;
		}

        public String GetSnapshotUri(OnvifDevice device, String token)
        {
            if (device == null) { throw new ArgumentNullException("device"); }
            if (String.IsNullOrEmpty(token)) 
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: GetSnapshotUri( {1}, null )", DiagnosticHelper.CurrentLocation, device);
                return ""; 
            }

            DateTime startTime = DateTime.Now;

            String uri = "";
            try
            {
                string masterUsername = device.Username;
                string masterPassword = device.Password;
                // Stays false unless the library call sets it. It is only copied to the device on
                // success.
                bool expiryFlag = false;
                int result = -1;

                using (DiscoveryHelper.OptionalArpTableLock arpLock = new DiscoveryHelper.OptionalArpTableLock(device))
                {
                    result = TORLEVO.Enterprise.OnvifClient.onvifClient.FnMediaGetSnapshotUri(device.SubnetIpAddress, device.MediaServiceAddress, masterUsername, masterPassword, token,
                                                                                           out uri, out expiryFlag);
                }
                if (result == 0)
                {
                    DiagnosticHelper.WriteLine("Snapshot URI : " + uri);
                    // On a non-zero result the device keeps its previous expiry setting, even
                    // though uri is still returned.
                    device.SnaphotUriExpires = expiryFlag;
                }
            }
            catch (Exception e)
            {
                DiagnosticHelper.ReportException(e, "in GetSnapshotUri");
                if (TORLEVO.Enterprise.Dbg.ContainsThreadAbortException(e)) { throw; }
            }

            OutputTimeTaken(startTime, "GetSnapshotUri", device.MediaServiceAddress);

            return uri;
        }
	}

}
