/*
 * Static helpers that query a networked camera's device and media services and upload a file over
 * HTTP, each reporting an int status with results in out parameters. Every method gives its out
 * parameters empty defaults first, does its work inside try, and on an exception logs to Dbg and
 * syslog and then rethrows if a thread abort is involved. Otherwise it returns 1 or the
 * ReturnExceptionCode mapping. The byte[] overloads call the string overloads and UTF-8 encode
 * their result. The profile-token helpers feed FnMediaGetStreamUri, which takes a token from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace TORLEVO.Enterprise.OnvifClient
{
    public partial class onvifClient
    {
        /// <summary>
        /// Returns 0 after flattening the device's GetCapabilities reply into key/value pairs. It
        /// also extracts the device, PTZ and media service addresses for the caller. A section
        /// absent from the reply adds no keys and leaves its address out parameter empty.
        /// </summary>
        public static int FnGetCapabilitiesAndServices(string nicIpAddress, string serviceAddress, string username, string password,
                                                       out ReadOnlyCollection<KeyValuePair<string, string>> value, out string devAddress, out string ptzAddress, out string mediaAddress)
        {
            // All out parameters get empty values before any call, so a failing call still leaves
            // the caller with a usable empty collection and empty strings.
            value = new List<KeyValuePair<string, string>>().AsReadOnly();
            devAddress = string.Empty;
            ptzAddress = string.Empty;
            mediaAddress = string.Empty;
            //get IP Address from the service address
            string serviceIpAddress = InternalServiceIpFromServiceAddress(serviceAddress);
            // The address out parameters are assigned during the walk, but value only at its end;
            // an exception midway can leave some addresses set while value stays empty.
            try
            {
                var devClient = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // Requests capabilities with an array holding a single default-valued
                // CapabilityCategory element; which categories that selects is up to the device
                // client.
                Onvif.Device.Management.Capabilities cap = devClient.GetCapabilities(new Onvif.Device.Management.CapabilityCategory[1]);
                // The reply is replaced by UpdateHttpFirmwareUpgradeFlag's return value before the
                // null check, so the check and every later read apply to that returned object.
                cap = UpdateHttpFirmwareUpgradeFlag(cap);
                var env = new env();
                // A null capabilities object skips the whole walk, and the method still returns 0
                // with nothing added to env.
                if (cap != null)
                {
                    if (cap.Analytics != null)
                    {
                        // Many keys carry trailing spaces so they line up when printed, and those
                        // spaces are part of the key. A consumer must look them up with the exact
                        // padded string, while keys such as Capabilities.Device.XAddr have none.
                        env.Add("Capabilities.Analytics.XAddr                  ", InternalSortUriInStringByMembership(cap.Analytics.XAddr, serviceIpAddress));
                        env.Add("Capabilities.Analytics.RuleSupport            ", cap.Analytics.RuleSupport);
                        env.Add("Capabilities.Analytics.AnalyticsModuleSupport ", cap.Analytics.AnalyticsModuleSupport);
                    }
                    if (cap.Device != null)
                    {
                        Dbg.DebugTrace(".DevMgmtServiceAddress : {0}", cap.Device.XAddr);
                        // The same processed string goes to devAddress and to env, so the out
                        // parameter and the entry always agree; the mediaAddress and ptzAddress
                        // assignments follow the same pattern.
                        devAddress = InternalSortUriInStringByMembership(cap.Device.XAddr, serviceIpAddress);
                        env.Add("Capabilities.Device.XAddr", devAddress);
                        if (cap.Device.Network != null)
                        {
                            env.Add("Capabilities.Device.Network.IPFilter          ", cap.Device.Network.IPFilter);
                            env.Add("Capabilities.Device.Network.ZeroConfiguration ", cap.Device.Network.ZeroConfiguration);
                            env.Add("Capabilities.Device.Network.IPVersion6        ", cap.Device.Network.IPVersion6);
                            env.Add("Capabilities.Device.Network.DynDNS            ", cap.Device.Network.DynDNS);
                            if (cap.Device.Network.Extension != null)
                            {
                                env.Add("Capabilities.Device.Network.Extension.Dot11Configuration          ", cap.Device.Network.Extension.Dot11Configuration);
                                env.Add("Capabilities.Device.Network.Extension.Dot11ConfigurationSpecified ", cap.Device.Network.Extension.Dot11ConfigurationSpecified);
                            }
                        }
                        if (cap.Device.System != null)
                        {
                            env.Add("Capabilities.Device.System.DiscoveryResolve  ", cap.Device.System.DiscoveryResolve);
                            env.Add("Capabilities.Device.System.DiscoveryBye      ", cap.Device.System.DiscoveryBye);
                            env.Add("Capabilities.Device.System.RemoteDiscovery   ", cap.Device.System.RemoteDiscovery);
                            env.Add("Capabilities.Device.System.SystemBackup      ", cap.Device.System.SystemBackup);
                            env.Add("Capabilities.Device.System.SystemLogging     ", cap.Device.System.SystemLogging);
                            env.Add("Capabilities.Device.System.FirmwareUpgrade   ", cap.Device.System.FirmwareUpgrade);
                            if (cap.Device.System.SupportedVersions != null)
                            {
                                // A count entry is written before the per-version entries so a
                                // reader knows how many indexed keys to expect.
                                env.Add("Capabilities.Device.System.SupportedVersions.Length", cap.Device.System.SupportedVersions.Length);
                                for (int i = 0; i < cap.Device.System.SupportedVersions.Length; i++)
                                {
                                    // Each version becomes one indexed key with a "Major.Minor"
                                    // value; for example Major 2 and Minor 40 at index 0 yields
                                    // key SupportedVersions[0] with value "2.40".
                                    env.Add(string.Format("Capabilities.Device.System.SupportedVersions[{0}]", i), string.Format("{0}.{1}", cap.Device.System.SupportedVersions[i].Major, cap.Device.System.SupportedVersions[i].Minor));
                                }
                            }
                            if (cap.Device.System.Extension != null)
                            {
                                env.Add("Capabilities.Device.System.Extension.HttpFirmwareUpgrade             ", cap.Device.System.Extension.HttpFirmwareUpgrade);
                                env.Add("Capabilities.Device.System.Extension.HttpFirmwareUpgradeSpecified    ", cap.Device.System.Extension.HttpFirmwareUpgradeSpecified);
                                env.Add("Capabilities.Device.System.Extension.HttpSystemBackup                ", cap.Device.System.Extension.HttpSystemBackup);
                                env.Add("Capabilities.Device.System.Extension.HttpSystemBackupSpecified       ", cap.Device.System.Extension.HttpSystemBackupSpecified);
                                env.Add("Capabilities.Device.System.Extension.HttpSystemLogging               ", cap.Device.System.Extension.HttpSystemLogging);
                                env.Add("Capabilities.Device.System.Extension.HttpSystemLoggingSpecified      ", cap.Device.System.Extension.HttpSystemLoggingSpecified);
                                env.Add("Capabilities.Device.System.Extension.HttpSupportInformation          ", cap.Device.System.Extension.HttpSupportInformation);
                                env.Add("Capabilities.Device.System.Extension.HttpSupportInformationSpecified ", cap.Device.System.Extension.HttpSupportInformationSpecified);
                            }
                        }
                        if (cap.Device.IO != null)
                        {
                            env.Add("Capabilities.Device.IO.InputConnectors          ", cap.Device.IO.InputConnectors);
                            env.Add("Capabilities.Device.IO.InputConnectorsSpecified ", cap.Device.IO.InputConnectorsSpecified);
                            env.Add("Capabilities.Device.IO.RelayOutputs             ", cap.Device.IO.RelayOutputs);
                            env.Add("Capabilities.Device.IO.RelayOutputsSpecified    ", cap.Device.IO.RelayOutputsSpecified);
                            if (cap.Device.IO.Extension != null)
                            {
                                env.Add("Capabilities.Device.IO.Extension.Auxiliary          ", cap.Device.IO.Extension.Auxiliary);
                                env.Add("Capabilities.Device.IO.Extension.AuxiliarySpecified ", cap.Device.IO.Extension.AuxiliarySpecified);
                            }
                        }
                        if (cap.Device.Security != null)
                        {
                            env.Add("Capabilities.Device.Security.TLS11                ", cap.Device.Security.TLS11);
                            env.Add("Capabilities.Device.Security.TLS12                ", cap.Device.Security.TLS12);
                            env.Add("Capabilities.Device.Security.OnboardKeyGeneration ", cap.Device.Security.OnboardKeyGeneration);
                            env.Add("Capabilities.Device.Security.AccessPolicyConfig   ", cap.Device.Security.AccessPolicyConfig);
                            env.Add("Capabilities.Device.Security.X509Token            ", cap.Device.Security.X509Token);
                            env.Add("Capabilities.Device.Security.SAMLToken            ", cap.Device.Security.SAMLToken);
                            env.Add("Capabilities.Device.Security.KerberosToken        ", cap.Device.Security.KerberosToken);
                            env.Add("Capabilities.Device.Security.RELToken             ", cap.Device.Security.RELToken);
                            if (cap.Device.Security.Extension != null)
                            {
                                env.Add("Capabilities.Device.Security.Extension.TLS10", cap.Device.Security.Extension.TLS10);
                                if (cap.Device.Security.Extension.Extension != null)
                                {
                                    env.Add("Capabilities.Device.Security.Extension.Extension.Dot1X             ", cap.Device.Security.Extension.Extension.Dot1X);
                                    env.Add("Capabilities.Device.Security.Extension.Extension.RemoteUserHandling", cap.Device.Security.Extension.Extension.RemoteUserHandling);
                                }
                            }
                        }
                    }
                    // Every XAddr below, like those above, goes through
                    // InternalSortUriInStringByMembership with the IP taken from serviceAddress
                    // before it is stored.
                    if (cap.Events != null)
                    {
                        env.Add("Capabilities.Events.XAddr                                         ", InternalSortUriInStringByMembership(cap.Events.XAddr, serviceIpAddress));
                        env.Add("Capabilities.Events.WSSubscriptionPolicySupport                   ", cap.Events.WSSubscriptionPolicySupport);
                        env.Add("Capabilities.Events.WSPullPointSupport                            ", cap.Events.WSPullPointSupport);
                        env.Add("Capabilities.Events.WSPausableSubscriptionManagerInterfaceSupport ", cap.Events.WSPausableSubscriptionManagerInterfaceSupport);
                    }
                    if (cap.Imaging != null)
                    {
                        env.Add("Capabilities.Imaging.XAddr", InternalSortUriInStringByMembership(cap.Imaging.XAddr, serviceIpAddress));
                    }
                    if (cap.Media != null)
                    {
                        Dbg.DebugTrace(".MediaServiceAddress   : {0}", cap.Media.XAddr);
                        mediaAddress = InternalSortUriInStringByMembership(cap.Media.XAddr, serviceIpAddress);
                        env.Add("Capabilities.Media.XAddr", mediaAddress);
                        if (cap.Media.StreamingCapabilities != null)
                        {
                            env.Add("Capabilities.Media.StreamingCapabilities.RTPMulticast          ", cap.Media.StreamingCapabilities.RTPMulticast);
                            env.Add("Capabilities.Media.StreamingCapabilities.RTPMulticastSpecified ", cap.Media.StreamingCapabilities.RTPMulticastSpecified);
                            env.Add("Capabilities.Media.StreamingCapabilities.RTP_TCP               ", cap.Media.StreamingCapabilities.RTP_TCP);
                            env.Add("Capabilities.Media.StreamingCapabilities.RTP_TCPSpecified      ", cap.Media.StreamingCapabilities.RTP_TCPSpecified);
                            env.Add("Capabilities.Media.StreamingCapabilities.RTP_RTSP_TCP          ", cap.Media.StreamingCapabilities.RTP_RTSP_TCP);
                            env.Add("Capabilities.Media.StreamingCapabilities.RTP_RTSP_TCPSpecified ", cap.Media.StreamingCapabilities.RTP_RTSP_TCPSpecified);
                        }
                        if (cap.Media.Extension != null && cap.Media.Extension.ProfileCapabilities != null)
                        {
                            env.Add("Capabilities.Media.Extension.ProfileCapabilities.MaximumNumberOfProfiles", cap.Media.Extension.ProfileCapabilities.MaximumNumberOfProfiles);
                        }
                    }
                    if (cap.PTZ != null)
                    {
                        Dbg.DebugTrace(".PtzServiceAddress     : {0}", cap.PTZ.XAddr);
                        ptzAddress = InternalSortUriInStringByMembership(cap.PTZ.XAddr, serviceIpAddress);
                        env.Add("Capabilities.PTZ.XAddr", ptzAddress);
                    }
                    if (cap.Extension != null)
                    {
                        if (cap.Extension.DeviceIO != null)
                        {
                            env.Add("Capabilities.Extension.DeviceIO.XAddr        ", InternalSortUriInStringByMembership(cap.Extension.DeviceIO.XAddr, serviceIpAddress));
                            env.Add("Capabilities.Extension.DeviceIO.VideoSources ", cap.Extension.DeviceIO.VideoSources);
                            env.Add("Capabilities.Extension.DeviceIO.VideoOutputs ", cap.Extension.DeviceIO.VideoOutputs);
                            env.Add("Capabilities.Extension.DeviceIO.AudioSources ", cap.Extension.DeviceIO.AudioSources);
                            env.Add("Capabilities.Extension.DeviceIO.AudioOutputs ", cap.Extension.DeviceIO.AudioOutputs);
                            env.Add("Capabilities.Extension.DeviceIO.RelayOutputs ", cap.Extension.DeviceIO.RelayOutputs);
                        }
                        if (cap.Extension.Display != null)
                        {
                            env.Add("Capabilities.Extension.Display.XAddr       ", InternalSortUriInStringByMembership(cap.Extension.Display.XAddr, serviceIpAddress));
                            env.Add("Capabilities.Extension.Display.FixedLayout ", cap.Extension.Display.FixedLayout);
                        }
                        if (cap.Extension.Recording != null)
                        {
                            env.Add("Capabilities.Extension.Recording.XAddr              ", InternalSortUriInStringByMembership(cap.Extension.Recording.XAddr, serviceIpAddress));
                            env.Add("Capabilities.Extension.Recording.ReceiverSource     ", cap.Extension.Recording.ReceiverSource);
                            env.Add("Capabilities.Extension.Recording.MediaProfileSource ", cap.Extension.Recording.MediaProfileSource);
                            env.Add("Capabilities.Extension.Recording.DynamicRecordings  ", cap.Extension.Recording.DynamicRecordings);
                            env.Add("Capabilities.Extension.Recording.DynamicTracks      ", cap.Extension.Recording.DynamicTracks);
                            env.Add("Capabilities.Extension.Recording.MaxStringLength    ", cap.Extension.Recording.MaxStringLength);
                        }
                        if (cap.Extension.Search != null)
                        {
                            env.Add("Capabilities.Extension.Search.XAddr          ", InternalSortUriInStringByMembership(cap.Extension.Search.XAddr, serviceIpAddress));
                            env.Add("Capabilities.Extension.Search.MetadataSearch ", cap.Extension.Search.MetadataSearch);
                        }
                        if (cap.Extension.Replay != null)
                        {
                            env.Add("Capabilities.Extension.Replay.XAddr", InternalSortUriInStringByMembership(cap.Extension.Replay.XAddr, serviceIpAddress));
                        }
                        if (cap.Extension.Receiver != null)
                        {
                            env.Add("Capabilities.Extension.Receiver.XAddr               ", InternalSortUriInStringByMembership(cap.Extension.Receiver.XAddr, serviceIpAddress));
                            env.Add("Capabilities.Extension.Receiver.RTP_Multicast       ", cap.Extension.Receiver.RTP_Multicast);
                            env.Add("Capabilities.Extension.Receiver.RTP_TCP             ", cap.Extension.Receiver.RTP_TCP);
                            env.Add("Capabilities.Extension.Receiver.RTP_RTSP_TCP        ", cap.Extension.Receiver.RTP_RTSP_TCP);
                            env.Add("Capabilities.Extension.Receiver.SupportedReceivers  ", cap.Extension.Receiver.SupportedReceivers);
                            env.Add("Capabilities.Extension.Receiver.MaximumRTSPURILength", cap.Extension.Receiver.MaximumRTSPURILength);
                        }
                        if (cap.Extension.AnalyticsDevice != null)
                        {
                            env.Add("Capabilities.Extension.AnalyticsDevice.XAddr               ", InternalSortUriInStringByMembership(cap.Extension.AnalyticsDevice.XAddr, serviceIpAddress));
                            env.Add("Capabilities.Extension.AnalyticsDevice.RuleSupport         ", cap.Extension.AnalyticsDevice.RuleSupport);
                            env.Add("Capabilities.Extension.AnalyticsDevice.RuleSupportSpecified", cap.Extension.AnalyticsDevice.RuleSupportSpecified);
                        }
                    }
                }
                // value is only assigned here, after the full walk, so callers see either every
                // collected entry or the empty default.
                value = env.Data;
                return 0;
            }
            catch (Exception ex)
            {
                // DisplayCredentials formats the username and password for the log line instead of
                // passing them in directly.
                Dbg.ReportException(ex, "GetCapabilities: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetCapabilities( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                // A thread abort is rethrown rather than turned into a return code, so an aborting
                // thread is not swallowed here.
                if (Dbg.ContainsThreadAbortException(ex)) throw;
                // Any other failure becomes a nonzero code from ReturnExceptionCode, which
                // distinguishes it from the 0 success value.
                return (int) ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// Path-only overload: reads the file into memory and passes it to the byte[] overload,
        /// which builds and sends the upload.
        /// </summary>
        public static int FnPostFile(string nicAddress, Uri postTarget, string username, string password, string contentId, string formFieldName, string filePath,
                                     string mimeType, out int statusCode, out string statusMessage, out string response)
        {
            // These defaults are what the caller sees when the file is missing or reading it
            // fails: status 412, a message naming the path, and return value 1.
            statusCode = 412;
            statusMessage = "File does not exist: " + filePath;
            response = string.Empty;
            try
            {
                // Both an empty path and a path that does not exist skip the read and fall through
                // to return 1 with the 412 defaults.
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    return FnPostFile(nicAddress, postTarget, username, password, contentId, formFieldName, filePath, File.ReadAllBytes(filePath), mimeType, out statusCode, out statusMessage, out response);
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "FnPostFile: filePath = {0}", filePath);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "FnPostFile( {0} ) {1}: {2}", postTarget, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex)) throw;
            }
            // Reached only when the file was missing or reading threw; a successful delegation
            // returns its own result above.
            return 1;
        }

        /// <summary>
        /// Posts fileBody as a single-part multipart/form-data request and returns 0 with the HTTP
        /// status, description and UTF-8 response body. Any failure returns 1. When fileBody is
        /// null it is first loaded from filePath, and filePath also supplies the part's filename.
        /// </summary>
        public static int FnPostFile(string nicAddress, Uri postTarget, string username, string password, string contentId, string formFieldName, string filePath, byte[] fileBody,
                                     string mimeType, out int statusCode, out string statusMessage, out string response)
        {
            statusCode = 0;
            statusMessage = string.Empty;
            response = string.Empty;
            // An empty or null MIME type falls back to the generic binary type so the part always
            // carries a Content-Type header.
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = "application/octet-stream";
            }
            // A null body means the caller supplied only a path. The 412 defaults set here stay in
            // place if no bytes can be read, since the request building below then fails and
            // returns 1 before the status is overwritten.
            if (fileBody == null)
            {
                statusCode = 412;
                statusMessage = "File does not exist: " + filePath;
                response = string.Empty;
                try
                {
                    // A read failure returns 1 at once, while a missing file just leaves fileBody
                    // null.
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        fileBody = File.ReadAllBytes(filePath);
                    }
                }
                catch (Exception e)
                {
                    Dbg.ReportException(e, "FnPostFile: filePath = {0}", filePath);
                    SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "FnPostFile( {0} ) {1}: {2}", filePath, e.GetType().Name, e.Message);
                    if (Dbg.ContainsThreadAbortException(e)) throw;
                    return 1;
                }
            }
            try
            {
                // The request is created through NetUtilities.CreateFocusedWebRequest using the
                // nicAddress as well as the target URI.
                HttpWebRequest webRequest = NetUtilities.CreateFocusedWebRequest(nicAddress, postTarget);
                // 8000 ms covers both getting a response and each stream read or write.
                webRequest.ReadWriteTimeout = 8000;
                webRequest.Timeout = 8000;
                webRequest.KeepAlive = true;
                // Adds an explicit Keep-Alive header with value 115 alongside setting KeepAlive on
                // the request.
                webRequest.Headers.Add(HttpRequestHeader.KeepAlive, "115");
                webRequest.Method = "POST";
                // Basic authentication is sent up front only when a username is given. The value
                // is base64 of "username:password" encoded as ASCII, so non-ASCII characters
                // become '?' before encoding.
                if (!string.IsNullOrEmpty(username))
                {
                    string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
                    webRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authInfo);
                }
                // A GUID without hyphens gives a 32-character hex boundary that is unlikely to
                // occur inside the file bytes.
                string boundary = Guid.NewGuid().ToString().Replace("-", "");
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                var ms = new MemoryStream();
                string crlf = "\r\n";
                // The whole body is built in a MemoryStream first so its exact length is known
                // before the request stream is opened.
                var writer = new StreamWriter(ms);
                writer.Write("--" + boundary + crlf);

                string contentDisposition = "form-data";
                if (!string.IsNullOrEmpty(formFieldName))
                {
                    contentDisposition += "; name=\"" + formFieldName + "\"";
                }
                // Only the file name part of filePath is sent, so directories on the local machine
                // do not appear in the request.
                contentDisposition += "; filename=\"" + Path.GetFileName(filePath) + "\"";
                if (!string.IsNullOrEmpty(contentId))
                {
                    // A "cid:" prefix, matched case-insensitively, is turned into angle-bracket
                    // form; for example "cid:img1" becomes "<img1>". Any other value is written
                    // unchanged.
                    if (string.Compare(contentId, 0, "cid:", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        contentId = string.Format("<{0}>", contentId.Substring(4));
                    }
                    writer.Write("Content-ID: " + contentId + crlf);
                }
                writer.Write("Content-Disposition: " + contentDisposition + crlf);
                writer.Write("Content-Type: " + mimeType + crlf);
                writer.Write("Content-Length: " + fileBody.Length + crlf + crlf);
                // The writer must be flushed before raw bytes go into ms; otherwise its buffered
                // header text would land after the file body.
                writer.Flush();
                ms.Write(fileBody, 0, fileBody.Length);
                // The writer resumes at the end of ms, so the CRLF and closing boundary ("--" +
                // boundary + "--") follow the file bytes.
                writer.Write(crlf);
                writer.Write("--" + boundary + "--" + crlf);
                writer.Flush();
                // ContentLength has to be set before GetRequestStream is called, which is why the
                // body was assembled in memory first.
                webRequest.ContentLength = ms.Length;
                // The request stream is written in one WriteTo call from the buffered body, and
                // GetResponse then sends the request and waits for the reply.
                Stream reqStream = webRequest.GetRequestStream();
                ms.WriteTo(reqStream);
                ms.Close();
                var webResponse = (HttpWebResponse) webRequest.GetResponse();
                Stream r2 = webResponse.GetResponseStream();
                // buffer starts empty so a response that yields no bytes still decodes to an empty
                // string.
                var buffer = new byte[0];
                int length = 0;
                try
                {
                    // A seekable response stream is read in a single Read into a buffer sized to
                    // its Length.
                    buffer = new byte[r2.Length];
                    length = r2.Read(buffer, 0, buffer.Length);
                }
                catch (NotSupportedException e)
                {
                    // .Net Framework will throw an exception if you try to seek a stream 
                    // that doesn't support seeking, specifically a WebResponse.GetStream() 
                    // that is the result of an HTTPS GET.
                    Dbg.ReportException(e, "FnPostFile: All because webResponse.GetStream().Length on a stream that can't Seek()");
                    // Fallback for a stream that cannot report Length: read 1024-byte chunks until
                    // Read returns 0 and append each chunk's filled part to a growing list.
                    var buffer2 = new List<byte>();
                    var buffer3 = new byte[1024];
                    length = 0;
                    while (true)
                    {
                        int localLength = r2.Read(buffer3, 0, buffer3.Length);
                        if (localLength <= 0)
                        {
                            break;
                        }
                        length += localLength;
                        if (localLength < buffer3.Length)
                        {
                            // The last chunk read was smaller than our buffer so we read the full amount allocated but not filled with data.
                            var buffer4 = new byte[localLength];
                            Array.Copy(buffer3, buffer4, localLength);
                            buffer2.AddRange(buffer4);
                        }
                        else
                        {
                            // We filled the whole buffer so it can just be appended
                            buffer2.AddRange(buffer3);
                        }
                    }
                    // The collected chunks become the response bytes; for example reads of 1024
                    // and 300 bytes give a 1324-byte buffer and length 1324.
                    buffer = buffer2.ToArray();
                }
                // Status and description are taken from the response only after the body has been
                // read, so they reflect a completed exchange.
                statusCode = (int) webResponse.StatusCode;
                statusMessage = webResponse.StatusDescription;
                // The body is always decoded as UTF-8, whatever charset the response declares.
                response = Encoding.UTF8.GetString(buffer);
                r2.Close();
                webResponse.Close();
                return 0;
            }
            catch (Exception e)
            {
                // fileBody is logged as -1 when still null, which separates a body that never
                // loaded from an empty one.
                Dbg.ReportException(e, "FnPostFile: fileName = {0}; fileBody.Length = {1}", filePath, fileBody == null ? -1 : fileBody.Length);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetDeviceInformation( {0} ) {1}: {2}", postTarget, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) throw;
            }
            // Any exception other than a thread abort ends here with 1. The status out parameters
            // keep whatever was set before the failure: 0 and empty, or the 412 defaults.
            return 1;
        }

        /// <summary>
        /// Returns the profile list as OnvifMediaProfileTokens. Each entry has the profile's name
        /// and token plus the name and token of every configuration it contains, and a
        /// configuration the profile lacks stays null.
        /// </summary>
        public static int FnMediaGetProfileTokens(string nicAddress, string serviceAddress, string username, string password, out OnvifMediaProfileTokens[] profileTokens)
        {
            // An empty array is the result on failure before GetProfiles returns.
            profileTokens = new OnvifMediaProfileTokens[0];
            try
            {
                var mediaService = CreateMediaClient(nicAddress, serviceAddress, username, password);
                Onvif.Media.Profile[] profiles = mediaService.GetProfiles();
                // The output array has one slot per profile, in the device's order. If an
                // exception occurs partway through the loop, the caller can get an array whose
                // later slots are still null.
                profileTokens = new OnvifMediaProfileTokens[profiles.Length];
                for (int i = 0; i < profiles.Length; i++)
                {
                    profileTokens[i] = new OnvifMediaProfileTokens();
                    profileTokens[i].Name = profiles[i].Name;
                    profileTokens[i].Token = profiles[i].token;
                    // Video source entries also keep SourceToken, and the PTZ entry below keeps
                    // NodeToken; the other configurations keep only name and token.
                    if (profiles[i].VideoSourceConfiguration != null)
                    {
                        profileTokens[i].VideoSourceConfiguration = new OnvifMediaProfileTokens.NameTokenSource();
                        profileTokens[i].VideoSourceConfiguration.Name = profiles[i].VideoSourceConfiguration.Name;
                        profileTokens[i].VideoSourceConfiguration.Token = profiles[i].VideoSourceConfiguration.token;
                        profileTokens[i].VideoSourceConfiguration.SourceToken = profiles[i].VideoSourceConfiguration.SourceToken;
                    }
                    if (profiles[i].AudioSourceConfiguration != null)
                    {
                        profileTokens[i].AudioSourceConfiguration = new OnvifMediaProfileTokens.NameToken();
                        profileTokens[i].AudioSourceConfiguration.Name = profiles[i].AudioSourceConfiguration.Name;
                        profileTokens[i].AudioSourceConfiguration.Token = profiles[i].AudioSourceConfiguration.token;
                    }
                    if (profiles[i].VideoEncoderConfiguration != null)
                    {
                        profileTokens[i].VideoEncoderConfiguration = new OnvifMediaProfileTokens.NameToken();
                        profileTokens[i].VideoEncoderConfiguration.Name = profiles[i].VideoEncoderConfiguration.Name;
                        profileTokens[i].VideoEncoderConfiguration.Token = profiles[i].VideoEncoderConfiguration.token;
                    }
                    if (profiles[i].AudioEncoderConfiguration != null)
                    {
                        profileTokens[i].AudioEncoderConfiguration = new OnvifMediaProfileTokens.NameToken();
                        profileTokens[i].AudioEncoderConfiguration.Name = profiles[i].AudioEncoderConfiguration.Name;
                        profileTokens[i].AudioEncoderConfiguration.Token = profiles[i].AudioEncoderConfiguration.token;
                    }
                    if (profiles[i].VideoAnalyticsConfiguration != null)
                    {
                        profileTokens[i].VideoAnalyticsConfiguration = new OnvifMediaProfileTokens.NameToken();
                        profileTokens[i].VideoAnalyticsConfiguration.Name = profiles[i].VideoAnalyticsConfiguration.Name;
                        profileTokens[i].VideoAnalyticsConfiguration.Token = profiles[i].VideoAnalyticsConfiguration.token;
                    }
                    if (profiles[i].PTZConfiguration != null)
                    {
                        profileTokens[i].PTZConfiguration = new OnvifMediaProfileTokens.NameTokenNode();
                        profileTokens[i].PTZConfiguration.Name = profiles[i].PTZConfiguration.Name;
                        profileTokens[i].PTZConfiguration.Token = profiles[i].PTZConfiguration.token;
                        profileTokens[i].PTZConfiguration.NodeToken = profiles[i].PTZConfiguration.NodeToken;
                    }
                    if (profiles[i].MetadataConfiguration != null)
                    {
                        profileTokens[i].MetadataConfiguration = new OnvifMediaProfileTokens.NameToken();
                        profileTokens[i].MetadataConfiguration.Name = profiles[i].MetadataConfiguration.Name;
                        profileTokens[i].MetadataConfiguration.Token = profiles[i].MetadataConfiguration.token;
                    }
                }
                // 0 is returned for any non-throwing GetProfiles reply, including an empty profile
                // list, which yields an empty array.
                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetProfiles: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetProfiles( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex)) throw;
                // Failures map through ReturnExceptionCode, just as in the capabilities query.
                return (int) ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// Byte form of the profile-token lookup. When the string overload fails, its token stays
        /// empty, so the caller gets an empty array alongside the nonzero result.
        /// </summary>
        public static int FnMediaGetValidProfileToken(string nicAddress, string serviceAddress, string username, string password, out byte[] lpProfileToken)
        {
            lpProfileToken = new byte[0];
            string profileToken;
            int result = FnMediaGetValidProfileToken(nicAddress, serviceAddress, username, password, out profileToken);
            // The token is UTF-8 encoded whatever result the call returned, so a failure yields an
            // empty array here.
            lpProfileToken = Encoding.UTF8.GetBytes(profileToken);
            return result;
        }

        /// <summary>
        /// Chooses one profile token, preferring JPEG-encoded profiles with the highest encoder
        /// Quality, then falling back to the first profile in the list. Returns 0 when a token was
        /// chosen, 1 when the device reported no profiles, or the exception code.
        /// </summary>
        public static int FnMediaGetValidProfileToken(string nicAddress, string serviceAddress, string username, string password, out string profileToken)
        {
            profileToken = string.Empty;
            try
            {
                var mediaService = CreateMediaClient(nicAddress, serviceAddress, username, password);
                Onvif.Media.Profile[] profiles = mediaService.GetProfiles();
                // A null or empty profile list returns 1 with profileToken left empty.
                if (profiles != null && profiles.Length != 0)
                {
                    Onvif.Media.Profile firstProfile = null;
                    Onvif.Media.Profile bestProfile = null;
                    foreach (Onvif.Media.Profile profile in profiles)
                    {
                        // Only profiles with a video encoder set to JPEG compete; all others are
                        // skipped here and can only be picked by the final fallback.
                        if (profile.VideoEncoderConfiguration != null && profile.VideoEncoderConfiguration.Encoding == Onvif.Media.VideoEncoding.JPEG)
                        {
                            if (firstProfile == null)
                            {
                                firstProfile = profile;
                            }
                            // Strict less-than keeps the earliest profile on a tie. For example,
                            // JPEG profiles with Quality 5, 8 and 8 select the first of the two
                            // with Quality 8.
                            if (bestProfile == null || (bestProfile.VideoEncoderConfiguration.Quality < profile.VideoEncoderConfiguration.Quality))
                            {
                                bestProfile = profile;
                            }
                        }
                    }
                    // bestProfile is set whenever any JPEG profile was seen, and it takes
                    // precedence over the other choices.
                    if (bestProfile != null)
                    {
                        profileToken = bestProfile.token;
                    }
                    else if (firstProfile != null)
                    {
                        profileToken = firstProfile.token;
                    }
                    else
                    {
                        // With no JPEG profile at all, the device's first profile is used whatever
                        // its encoding.
                        profileToken = profiles[0].token;
                    }
                    return 0;
                }
                // Reached only when GetProfiles returned null or no profiles.
                return 1;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetProfiles: nic={0} svc={1}", nicAddress, serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetProfiles( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex)) throw;
                return (int) ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// Byte form of the PTZ profile lookup: it UTF-8 encodes the token and leaves the result
        /// code unchanged.
        /// </summary>
        public static int FnMediaGetValidPtzProfileToken(string nicAddress, string serviceAddress, string username, string password, out byte[] lpProfileToken)
        {
            lpProfileToken = new byte[0];
            string profileToken;
            int result = FnMediaGetValidPtzProfileToken(nicAddress, serviceAddress, username, password, out profileToken);
            lpProfileToken = Encoding.UTF8.GetBytes(profileToken);
            return result;
        }

        /// <summary>
        /// Same selection as FnMediaGetValidProfileToken, but a profile must also have a PTZ
        /// configuration to compete.
        /// </summary>
        public static int FnMediaGetValidPtzProfileToken(string nicAddress, string serviceAddress, string username, string password, out string profileToken)
        {
            profileToken = string.Empty;
            try
            {
                var mediaService = CreateMediaClient(nicAddress, serviceAddress, username, password);
                Onvif.Media.Profile[] profiles = mediaService.GetProfiles();
                if (profiles != null && profiles.Length != 0)
                {
                    Onvif.Media.Profile firstProfile = null;
                    Onvif.Media.Profile bestProfile = null;
                    foreach (Onvif.Media.Profile profile in profiles)
                    {
                        // All three conditions must hold: a PTZ configuration, a video encoder and
                        // JPEG encoding. Among these, the highest Quality wins, with the earliest
                        // kept on ties.
                        if (profile.PTZConfiguration != null && profile.VideoEncoderConfiguration != null && profile.VideoEncoderConfiguration.Encoding == Onvif.Media.VideoEncoding.JPEG)
                        {
                            if (firstProfile == null)
                            {
                                firstProfile = profile;
                            }
                            if (bestProfile == null || (bestProfile.VideoEncoderConfiguration.Quality < profile.VideoEncoderConfiguration.Quality))
                            {
                                bestProfile = profile;
                            }
                        }
                    }
                    if (bestProfile != null)
                    {
                        profileToken = bestProfile.token;
                    }
                    else if (firstProfile != null)
                    {
                        profileToken = firstProfile.token;
                    }
                    else
                    {
                        // The fallback takes the first profile even if it has no PTZ
                        // configuration, so a 0 result does not guarantee a PTZ-capable token.
                        profileToken = profiles[0].token;
                    }
                    return 0;
                }
                return 1;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetProfiles: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetProfiles( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex)) throw;
                return (int) ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// Byte form of the stream URI lookup. Because the string overload starts with an empty
        /// URI, the array is empty whenever the call failed.
        /// </summary>
        public static int FnMediaGetStreamUri(string nicAddress, string serviceAddress, string username, string password, string profileToken, out byte[] lpUri)
        {
            lpUri = new byte[0];
            string uri;
            int result = FnMediaGetStreamUri(nicAddress, serviceAddress, username, password, profileToken, out uri);
            lpUri = Encoding.UTF8.GetBytes(uri);
            return result;
        }

        /// <summary>
        /// Asks the media service for the stream URI of the given profile token and returns 0 with
        /// the URI text, or the exception code on failure.
        /// </summary>
        public static int FnMediaGetStreamUri(string nicAddress, string serviceAddress, string username, string password, string profileToken, out string uri)
        {
            uri = string.Empty;
            try
            {
                var mediaService = CreateMediaClient(nicAddress, serviceAddress, username, password);
                // The StreamSetup's only filled member is a new, empty Transport, so every other
                // setting is left at whatever those generated types default to.
                var streamSetup = new Onvif.Media.StreamSetup();
                streamSetup.Transport = new Onvif.Media.Transport();
                Onvif.Media.MediaUri mediaUri = mediaService.GetStreamUri(streamSetup, profileToken);
                // Only the Uri text is kept; any other fields of the MediaUri reply are discarded.
                uri = mediaUri.Uri;
                return 0;
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "GetStreamUri: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetStreamUri( {0} ) {1}: {2}", serviceAddress, ex.GetType().Name, ex.Message);
                if (Dbg.ContainsThreadAbortException(ex)) throw;
                return (int) ReturnExceptionCode(ex);
            }
        }

        /// <summary>
        /// Byte form of the snapshot URI lookup: it passes uriExpires through from the string
        /// overload and UTF-8 encodes the URI.
        /// </summary>
        public static int FnMediaGetSnapshotUri(string nicAddress, string serviceAddress, string username, string password, string profileToken, out byte[] lpUri, out bool uriExpires)
        {
            lpUri = new byte[0];
            uriExpires = false;
            string uri;
            // uriExpires is written directly by the string overload, so the false default set
            // above is overwritten by whatever that call reports.
            int result = FnMediaGetSnapshotUri(nicAddress, serviceAddress, username, password, profileToken, out uri, out uriExpires);
            lpUri = Encoding.UTF8.GetBytes(uri);
            return result;
        }
    }
}
