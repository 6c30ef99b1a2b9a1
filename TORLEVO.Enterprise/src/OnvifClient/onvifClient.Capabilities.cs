/*
 * Wraps ONVIF device-management calls as static methods that report through an integer result code
 * and out parameters: support information, capabilities, starting a firmware upload and starting a
 * system restore. Each call builds a device client from the NIC address, service address and
 * credentials, makes one request, and copies the reply into plain strings, bytes or labeled
 * key/value pairs. Exceptions are caught, written to the debug log and to syslog, and turned into
 * a code by ReturnExceptionCode; an exception chain holding a thread abort is rethrown instead.
 * The GetCapabilities overloads chain from bytes to string to key/value pairs, and only the last
 * one talks to the device. Defining TRACE here keeps the Trace.WriteLine call in
 * UpdateHttpFirmwareUpgradeFlag compiled in, since Trace methods are conditional on that symbol.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Dispatcher;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Diagnostics;
using System.Management;
using System.Runtime.CompilerServices;

namespace TORLEVO.Enterprise.OnvifClient
{
	/// A class of static methods useful to interface with ONVIF device using .NET clients
	///
    /// Implementation notes:  exceptions are trapped and converted to integer result codes.

    public partial class onvifClient
    {
        #region Methods for Onvif.Device.Management.DeviceClient
        /// <summary>
        /// Fetches the device's support information and copies the attachment's content ID, content
        /// type and contents into infoFile. Returns 0 on success. Returns 1 when no attachment can
        /// be built from the reply. Any other failure returns the code from ReturnExceptionCode,
        /// with message holding the exception text.
        /// </summary>
        public static int FnGetSystemSupportInformation(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out OnvifMixedFile infoFile,
            out string message)
        {
            // Both out values are set before the try, so every return path leaves them defined. On
            // failure the caller gets an empty OnvifMixedFile and either an empty string or an
            // error message.
            infoFile = new OnvifMixedFile();
            message = String.Empty;

            try {
                // This request uses CreateMtomDeviceClient, while the other methods in this file
                // use CreateDeviceClient.
                var client = CreateMtomDeviceClient(nicIpAddress, serviceAddress, username, password);
                // The controller is taken from the client before the request is sent. It is later
                // passed with the reply to AttachmentFromAttachmentData.
                var sideChannelController = SideChannelController(client);
                var supportInformation = client.GetSystemSupportInformation();
                // A null reply is treated as the device not implementing this optional action.
                // Throwing a FaultException with Receiver/ActionNotSupported codes sends it
                // through the same catch and ReturnExceptionCode mapping as a real SOAP fault from
                // the device.
                if (supportInformation == null) {
                    Dbg.AlwaysWriteLine("{0}: error: GetSystemSupportInformation() returned NULL!", Dbg.CurrentLocation);
                    throw new FaultException("The requested action is optional and is not implemented by the device. (presumed)", new FaultCode("Receiver", new FaultCode("ActionNotSupported")), "http://www.onvif.org/ver10/device/wsdl/GetSystemSupportInformation");
                }

                infoFile = new OnvifMixedFile();
                var attachment = AttachmentFromAttachmentData(supportInformation, sideChannelController);
                // A null attachment is the one non-exception failure here. It returns 1, with
                // message set and infoFile left empty, before any field is copied.
                if (attachment != null) {
                    message = "Successfully retrieved SupportInformation file.";
                }else {
                    message = "error: the returned SupportInformation contains neither a .Binary nor a .String component.";
                    return 1;
                }

                // The three fields are copied only after the attachment check, so a partly filled
                // infoFile never reaches the caller.
                infoFile.FileId = attachment.ContentID;
                infoFile.FileType = attachment.ContentType;
                infoFile.FileData = attachment.Contents;
            } catch (Exception x) {
                // The exception text becomes the caller's message, so the reason is visible even
                // though only an integer code is returned.
                message = x.Message;
                Dbg.ReportException(x, "GetSystemSupportInformation: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetSystemSupportInformation( {0} ) {1}: {2}", serviceAddress, x.GetType().Name, x.Message);
                // When the exception chain holds a thread abort, it propagates to the caller
                // instead of becoming a result code. The bare throw keeps the original stack
                // trace.
                if (Dbg.ContainsThreadAbortException(x)) {
                    throw;
                }
                // For any other exception, the failure is reported only through this code and
                // message.
                return (int)ReturnExceptionCode(x);
            }
            return 0;
        }
        #endregion

        #region Methods for Onvif.Device.Management.DeviceClient
        /// <summary>
        /// Method for ONVIF's Device.GetCapabilities() method
        /// </summary>
        /// <param name="nicIpAddress">NIC's IP Address V4</param>
        /// <param name="serviceAddress">addess of target device's Device (Management) XAddr</param>
        /// <param name="username">target device's administrator username; if null indicates no authentication</param>
        /// <param name="password">target device's administrator Password; ignored if username not specified</param>
        /// <param name="maxValue">maximum length accepted for ptrValue</param>
        /// <param name="ptrValue">returned value as UTF-8 bytes</param>
        /// <param name="lenValue">length of the returned value</param>
        /// <returns>zero if success, non zero if error</returns>
        public static int FnGetCapabilities(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            int maxValue,
            out Byte[] ptrValue,
            out int lenValue)
        {
            ptrValue = new Byte[0];
            lenValue = 0;
            string value;
            // The string overload does the request. This overload only converts its text and
            // applies the caller's size limit.
            int resultCode = FnGetCapabilities(nicIpAddress, serviceAddress, username, password, out value);
            // The length is counted in UTF-8 bytes, not characters, so any non-ASCII text makes
            // lenValue larger than the string length.
            Byte[] retrievedValue = Encoding.UTF8.GetBytes(value);
            lenValue = retrievedValue.Length;
            // The bytes are handed over only if they fit. For example, with maxValue 100 and 150
            // encoded bytes, ptrValue stays an empty array, lenValue reports 150 so the caller can
            // retry with a larger buffer, and resultCode is still returned unchanged.
            if (maxValue >= retrievedValue.Length)
                ptrValue = retrievedValue;
            return resultCode;
        }

        /// <summary>
        /// Flattens the key/value capability list into one string through env.ValueOf. The result
        /// code is passed through untouched.
        /// </summary>
        public static int FnGetCapabilities(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string value)
        {
            value = String.Empty;
            ReadOnlyCollection<KeyValuePair<string, string>> keyValuePairs;
            int resultCode = FnGetCapabilities(nicIpAddress, serviceAddress, username, password, out keyValuePairs);
            // On failure keyValuePairs is the empty collection set by the inner overload, so
            // ValueOf is always given a collection and never null.
            value = env.ValueOf(keyValuePairs);
            return resultCode;
        }

        /// <summary>
        /// Requests the device's capabilities and flattens each present section into labeled pairs.
        /// Labels are built from the property path, such as "Capabilities.Media.XAddr". Absent
        /// sections, shown by null sub-objects, add no pairs. Returns 0 on success, including a
        /// null reply, which yields an empty list.
        /// </summary>
        public static int FnGetCapabilities(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out ReadOnlyCollection<KeyValuePair<string, string>> value)
        {
            // An empty read-only list is assigned first, so a failure returns an empty collection
            // rather than null or a partly built one.
            value = new List<KeyValuePair<string, string>>().AsReadOnly();

            // This runs outside the try block, so anything it throws reaches the caller instead of
            // being turned into a result code.
            string internalServiceIp = InternalServiceIpFromServiceAddress(serviceAddress);

            try {
                var client = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // The request carries a one-element category array holding the enum's default
                // value, which is zero.
                var capabilities = client.GetCapabilities(new Onvif.Device.Management.CapabilityCategory[1]);

                // Many labels end in spaces so the values line up when shown. Those spaces are
                // part of the key, so any code that looks up a key must match its exact padding.
                // Some keys, such as the Device XAddr key, have no padding.
                env str = new env();

                // If the device returns null capabilities, no pairs are added and the method still
                // returns 0 with an empty list.
                if (capabilities != null) {
                    #region Analytics
                    if (capabilities.Analytics != null) {
                        // Every service XAddr goes through InternalSortUriInStringByMembership
                        // together with the IP derived from serviceAddress before it is stored.
                        str.Add("Capabilities.Analytics.XAddr                  ", InternalSortUriInStringByMembership(capabilities.Analytics.XAddr, internalServiceIp));
                        str.Add("Capabilities.Analytics.RuleSupport            ", capabilities.Analytics.RuleSupport);
                        str.Add("Capabilities.Analytics.AnalyticsModuleSupport ", capabilities.Analytics.AnalyticsModuleSupport);
                    }
                    #endregion
                    #region Device
                    if (capabilities.Device != null) {
                        str.Add("Capabilities.Device.XAddr", InternalSortUriInStringByMembership(capabilities.Device.XAddr, internalServiceIp));
                        if (capabilities.Device.Network != null) {
                            str.Add("Capabilities.Device.Network.IPFilter          ", capabilities.Device.Network.IPFilter);
                            str.Add("Capabilities.Device.Network.ZeroConfiguration ", capabilities.Device.Network.ZeroConfiguration);
                            str.Add("Capabilities.Device.Network.IPVersion6        ", capabilities.Device.Network.IPVersion6);
                            str.Add("Capabilities.Device.Network.DynDNS            ", capabilities.Device.Network.DynDNS);
                            if (capabilities.Device.Network.Extension != null) {
                                str.Add("Capabilities.Device.Network.Extension.Dot11Configuration          ", capabilities.Device.Network.Extension.Dot11Configuration);
                                str.Add("Capabilities.Device.Network.Extension.Dot11ConfigurationSpecified ", capabilities.Device.Network.Extension.Dot11ConfigurationSpecified);
                            }
                        }

                        if (capabilities.Device.System != null) {
                            str.Add("Capabilities.Device.System.DiscoveryResolve  ", capabilities.Device.System.DiscoveryResolve);
                            str.Add("Capabilities.Device.System.DiscoveryBye      ", capabilities.Device.System.DiscoveryBye);
                            str.Add("Capabilities.Device.System.RemoteDiscovery   ", capabilities.Device.System.RemoteDiscovery);
                            str.Add("Capabilities.Device.System.SystemBackup      ", capabilities.Device.System.SystemBackup);
                            str.Add("Capabilities.Device.System.SystemLogging     ", capabilities.Device.System.SystemLogging);
                            str.Add("Capabilities.Device.System.FirmwareUpgrade   ", capabilities.Device.System.FirmwareUpgrade);
                            // The SupportedVersions array produces a count entry and then one
                            // entry per index as Major.Minor. For example, versions {2,40} and
                            // {16,12} give Length 2, [0] "2.40" and [1] "16.12". The minor number
                            // is not zero-padded, so {2,4} gives "2.4".
                            if (capabilities.Device.System.SupportedVersions != null) {
                                str.Add("Capabilities.Device.System.SupportedVersions.Length", capabilities.Device.System.SupportedVersions.Length);
                                for (int i = 0; i < capabilities.Device.System.SupportedVersions.Length; i++)
                                    str.Add(string.Format("Capabilities.Device.System.SupportedVersions[{0}]", i), string.Format("{0}.{1}", capabilities.Device.System.SupportedVersions[i].Major, capabilities.Device.System.SupportedVersions[i].Minor));
                            }
                            // Each *Specified pair follows the XmlSerializer convention: the flag
                            // says whether the optional element was present in the reply. When the
                            // flag is false, the matching value is only its default. Both are
                            // recorded so consumers can tell the two cases apart.
                            if (capabilities.Device.System.Extension != null) {
                                str.Add("Capabilities.Device.System.Extension.HttpFirmwareUpgrade             ", capabilities.Device.System.Extension.HttpFirmwareUpgrade);
                                str.Add("Capabilities.Device.System.Extension.HttpFirmwareUpgradeSpecified    ", capabilities.Device.System.Extension.HttpFirmwareUpgradeSpecified);
                                str.Add("Capabilities.Device.System.Extension.HttpSystemBackup                ", capabilities.Device.System.Extension.HttpSystemBackup);
                                str.Add("Capabilities.Device.System.Extension.HttpSystemBackupSpecified       ", capabilities.Device.System.Extension.HttpSystemBackupSpecified);
                                str.Add("Capabilities.Device.System.Extension.HttpSystemLogging               ", capabilities.Device.System.Extension.HttpSystemLogging);
                                str.Add("Capabilities.Device.System.Extension.HttpSystemLoggingSpecified      ", capabilities.Device.System.Extension.HttpSystemLoggingSpecified);
                                str.Add("Capabilities.Device.System.Extension.HttpSupportInformation          ", capabilities.Device.System.Extension.HttpSupportInformation);
                                str.Add("Capabilities.Device.System.Extension.HttpSupportInformationSpecified ", capabilities.Device.System.Extension.HttpSupportInformationSpecified);
                            }
                        }
                        if (capabilities.Device.IO != null) {
                            str.Add("Capabilities.Device.IO.InputConnectors          ", capabilities.Device.IO.InputConnectors);
                            str.Add("Capabilities.Device.IO.InputConnectorsSpecified ", capabilities.Device.IO.InputConnectorsSpecified);
                            str.Add("Capabilities.Device.IO.RelayOutputs             ", capabilities.Device.IO.RelayOutputs);
                            str.Add("Capabilities.Device.IO.RelayOutputsSpecified    ", capabilities.Device.IO.RelayOutputsSpecified);
                            if (capabilities.Device.IO.Extension != null) {
                                str.Add("Capabilities.Device.IO.Extension.Auxiliary          ", capabilities.Device.IO.Extension.Auxiliary);
                                str.Add("Capabilities.Device.IO.Extension.AuxiliarySpecified ", capabilities.Device.IO.Extension.AuxiliarySpecified);
                            }
                        }

                        if (capabilities.Device.Security != null) {
                            str.Add("Capabilities.Device.Security.TLS11                ", capabilities.Device.Security.TLS11);
                            str.Add("Capabilities.Device.Security.TLS12                ", capabilities.Device.Security.TLS12);
                            str.Add("Capabilities.Device.Security.OnboardKeyGeneration ", capabilities.Device.Security.OnboardKeyGeneration);
                            str.Add("Capabilities.Device.Security.AccessPolicyConfig   ", capabilities.Device.Security.AccessPolicyConfig);
                            str.Add("Capabilities.Device.Security.X509Token            ", capabilities.Device.Security.X509Token);
                            str.Add("Capabilities.Device.Security.SAMLToken            ", capabilities.Device.Security.SAMLToken);
                            str.Add("Capabilities.Device.Security.KerberosToken        ", capabilities.Device.Security.KerberosToken);
                            str.Add("Capabilities.Device.Security.RELToken             ", capabilities.Device.Security.RELToken);
                            // The security extension is nested two levels deep. Each level is
                            // checked for null separately, so a device that sends only the outer
                            // extension still reports TLS10.
                            if (capabilities.Device.Security.Extension != null) {
                                str.Add("Capabilities.Device.Security.Extension.TLS10", capabilities.Device.Security.Extension.TLS10);
                                if (capabilities.Device.Security.Extension.Extension != null) {
                                    str.Add("Capabilities.Device.Security.Extension.Extension.Dot1X             ", capabilities.Device.Security.Extension.Extension.Dot1X);
                                    str.Add("Capabilities.Device.Security.Extension.Extension.RemoteUserHandling", capabilities.Device.Security.Extension.Extension.RemoteUserHandling);
                                }
                            }
                        }
                    }
                    #endregion
                    #region Events
                    if (capabilities.Events != null) {
                        str.Add("Capabilities.Events.XAddr                                         ", InternalSortUriInStringByMembership(capabilities.Events.XAddr, internalServiceIp));
                        str.Add("Capabilities.Events.WSSubscriptionPolicySupport                   ", capabilities.Events.WSSubscriptionPolicySupport);
                        str.Add("Capabilities.Events.WSPullPointSupport                            ", capabilities.Events.WSPullPointSupport);
                        str.Add("Capabilities.Events.WSPausableSubscriptionManagerInterfaceSupport ", capabilities.Events.WSPausableSubscriptionManagerInterfaceSupport);
                    }
                    #endregion
                    #region Imaging
                    if (capabilities.Imaging != null) {
                        str.Add("Capabilities.Imaging.XAddr", InternalSortUriInStringByMembership(capabilities.Imaging.XAddr, internalServiceIp));
                    }
                    #endregion
                    #region Media
                    if (capabilities.Media != null) {
                        str.Add("Capabilities.Media.XAddr", InternalSortUriInStringByMembership(capabilities.Media.XAddr, internalServiceIp));
                        if (capabilities.Media.StreamingCapabilities != null) {
                            str.Add("Capabilities.Media.StreamingCapabilities.RTPMulticast          ", capabilities.Media.StreamingCapabilities.RTPMulticast);
                            str.Add("Capabilities.Media.StreamingCapabilities.RTPMulticastSpecified ", capabilities.Media.StreamingCapabilities.RTPMulticastSpecified);
                            str.Add("Capabilities.Media.StreamingCapabilities.RTP_TCP               ", capabilities.Media.StreamingCapabilities.RTP_TCP);
                            str.Add("Capabilities.Media.StreamingCapabilities.RTP_TCPSpecified      ", capabilities.Media.StreamingCapabilities.RTP_TCPSpecified);
                            str.Add("Capabilities.Media.StreamingCapabilities.RTP_RTSP_TCP          ", capabilities.Media.StreamingCapabilities.RTP_RTSP_TCP);
                            str.Add("Capabilities.Media.StreamingCapabilities.RTP_RTSP_TCPSpecified ", capabilities.Media.StreamingCapabilities.RTP_RTSP_TCPSpecified);
                        }
                        // The null checks short-circuit, so ProfileCapabilities is read only when
                        // the Media extension exists.
                        if (capabilities.Media.Extension != null && capabilities.Media.Extension.ProfileCapabilities != null) {
                            str.Add("Capabilities.Media.Extension.ProfileCapabilities.MaximumNumberOfProfiles", capabilities.Media.Extension.ProfileCapabilities.MaximumNumberOfProfiles);
                        }
                    }
                    #endregion
                    #region PTZ
                    if (capabilities.PTZ != null) {
                        str.Add("Capabilities.PTZ.XAddr", InternalSortUriInStringByMembership(capabilities.PTZ.XAddr, internalServiceIp));
                    }
                    #endregion
                    #region Extension
                    // The Extension block groups services that the base capability set has no
                    // top-level member for. Each sub-service is checked and reported on its own.
                    if (capabilities.Extension != null) {
                        #region Extension - DeviceIO
                        if (capabilities.Extension.DeviceIO != null) {
                            str.Add("Capabilities.Extension.DeviceIO.XAddr        ", InternalSortUriInStringByMembership(capabilities.Extension.DeviceIO.XAddr, internalServiceIp));
                            str.Add("Capabilities.Extension.DeviceIO.VideoSources ", capabilities.Extension.DeviceIO.VideoSources);
                            str.Add("Capabilities.Extension.DeviceIO.VideoOutputs ", capabilities.Extension.DeviceIO.VideoOutputs);
                            str.Add("Capabilities.Extension.DeviceIO.AudioSources ", capabilities.Extension.DeviceIO.AudioSources);
                            str.Add("Capabilities.Extension.DeviceIO.AudioOutputs ", capabilities.Extension.DeviceIO.AudioOutputs);
                            str.Add("Capabilities.Extension.DeviceIO.RelayOutputs ", capabilities.Extension.DeviceIO.RelayOutputs);
                        }
                        #endregion
                        #region Extension - Display
                        if (capabilities.Extension.Display != null) {
                            str.Add("Capabilities.Extension.Display.XAddr       ", InternalSortUriInStringByMembership(capabilities.Extension.Display.XAddr, internalServiceIp));
                            str.Add("Capabilities.Extension.Display.FixedLayout ", capabilities.Extension.Display.FixedLayout);
                        }
                        #endregion
                        #region Extension - Recording
                        if (capabilities.Extension.Recording != null) {
                            str.Add("Capabilities.Extension.Recording.XAddr              ", InternalSortUriInStringByMembership(capabilities.Extension.Recording.XAddr, internalServiceIp));
                            str.Add("Capabilities.Extension.Recording.ReceiverSource     ", capabilities.Extension.Recording.ReceiverSource);
                            str.Add("Capabilities.Extension.Recording.MediaProfileSource ", capabilities.Extension.Recording.MediaProfileSource);
                            str.Add("Capabilities.Extension.Recording.DynamicRecordings  ", capabilities.Extension.Recording.DynamicRecordings);
                            str.Add("Capabilities.Extension.Recording.DynamicTracks      ", capabilities.Extension.Recording.DynamicTracks);
                            str.Add("Capabilities.Extension.Recording.MaxStringLength    ", capabilities.Extension.Recording.MaxStringLength);
                        }
                        #endregion
                        #region Extension - Search
                        if (capabilities.Extension.Search != null) {
                            str.Add("Capabilities.Extension.Search.XAddr          ", InternalSortUriInStringByMembership(capabilities.Extension.Search.XAddr, internalServiceIp));
                            str.Add("Capabilities.Extension.Search.MetadataSearch ", capabilities.Extension.Search.MetadataSearch);
                        }
                        #endregion
                        #region Extension - Replay
                        if (capabilities.Extension.Replay != null) {
                            str.Add("Capabilities.Extension.Replay.XAddr", InternalSortUriInStringByMembership(capabilities.Extension.Replay.XAddr, internalServiceIp));
                        }
                        #endregion
                        #region Extension - Receiver
                        if (capabilities.Extension.Receiver != null) {
                            str.Add("Capabilities.Extension.Receiver.XAddr               ", InternalSortUriInStringByMembership(capabilities.Extension.Receiver.XAddr, internalServiceIp));
                            str.Add("Capabilities.Extension.Receiver.RTP_Multicast       ", capabilities.Extension.Receiver.RTP_Multicast);
                            str.Add("Capabilities.Extension.Receiver.RTP_TCP             ", capabilities.Extension.Receiver.RTP_TCP);
                            str.Add("Capabilities.Extension.Receiver.RTP_RTSP_TCP        ", capabilities.Extension.Receiver.RTP_RTSP_TCP);
                            str.Add("Capabilities.Extension.Receiver.SupportedReceivers  ", capabilities.Extension.Receiver.SupportedReceivers);
                            str.Add("Capabilities.Extension.Receiver.MaximumRTSPURILength", capabilities.Extension.Receiver.MaximumRTSPURILength);
                        }
                        #endregion
                        #region Extension - AnalyticsDevice
                        if (capabilities.Extension.AnalyticsDevice != null) {
                            str.Add("Capabilities.Extension.AnalyticsDevice.XAddr               ", InternalSortUriInStringByMembership(capabilities.Extension.AnalyticsDevice.XAddr, internalServiceIp));
                            str.Add("Capabilities.Extension.AnalyticsDevice.RuleSupport         ", capabilities.Extension.AnalyticsDevice.RuleSupport);
                            str.Add("Capabilities.Extension.AnalyticsDevice.RuleSupportSpecified", capabilities.Extension.AnalyticsDevice.RuleSupportSpecified);
                        }
                        #endregion
                    }
                    #endregion
                }
                // The collected pairs are published only here, after every section is processed.
                // An exception partway through keeps the empty list from the start of the method,
                // and the partial pairs are dropped.
                value = str.Data;
            } catch (Exception x) {
                // The log lines include the service address and the credentials as formatted by
                // DisplayCredentials, so a failed device can be identified in both logs.
                Dbg.ReportException(x, "GetCapabilities: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetCapabilities( {0} ) {1}: {2}", serviceAddress, x.GetType().Name, x.Message);
                // A thread abort anywhere in the chain propagates. Every other exception becomes
                // the return code below.
                if (Dbg.ContainsThreadAbortException(x)) {
                    throw;
                }
                return (int)ReturnExceptionCode(x);
            }
            return 0;
        }
        #endregion

        #region Methods for Onvif.Device.Management.DeviceClient

        /// <summary>
        /// Asks the device to start a firmware upgrade. The upload URI is the call's return value;
        /// the delay and expected down time come back as out strings. Returns 1 when the URI is
        /// null or empty, 0 on success, or the mapped exception code.
        /// </summary>
        public static int FnStartFirmwareUpload(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string uploadDelay,
            out string expectedDownTime,
            out string uploadUri)
        {
            uploadDelay = String.Empty;
            expectedDownTime = String.Empty;
            uploadUri = String.Empty;

            try {
                // A new client is created for each call, so no connection state is kept between
                // this and the following upload step.
                var client = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                uploadUri = client.StartFirmwareUpgrade(out uploadDelay, out expectedDownTime);
                // The three returned values are always logged, even when the URI turns out empty.
                // This makes a device that answers without a usable URI visible in the log.
                Dbg.AlwaysWriteLine("{0}: debug: FnStartFirmwareUpload: {1}", Dbg.CurrentLocation, serviceAddress);
                Dbg.AlwaysWriteLine("    .uploadUri        = {0}", uploadUri);
                Dbg.AlwaysWriteLine("    .uploadDelay      = {0}", uploadDelay);
                Dbg.AlwaysWriteLine("    .expectedDownTime = {0}", expectedDownTime);
                // An empty URI counts as failure even though no exception occurred. uploadDelay
                // and expectedDownTime still hold whatever the device returned.
                if (String.IsNullOrEmpty(uploadUri))
                    return 1;
            } catch (Exception x) {
                Dbg.ReportException(x, "StartFirmwareUpgrade: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "StartFirmwareUpgrade( {0} ) {1}: {2}", serviceAddress, x.GetType().Name, x.Message);
                if (Dbg.ContainsThreadAbortException(x)) {
                    throw;
                }
                return (int)ReturnExceptionCode(x);
            }

            return 0;
        }

        /// <summary>
        /// Asks the device to start a system restore and returns the upload URI and expected down
        /// time. Unlike FnStartFirmwareUpload, an empty uploadUri still returns 0, so the caller
        /// must check it.
        /// </summary>
        public static int FnStartSystemRestore(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string expectedDownTime,
            out string uploadUri)
        {
            expectedDownTime = String.Empty;
            uploadUri = String.Empty;

            try {
                var client = CreateDeviceClient(nicIpAddress, serviceAddress, username, password);
                // Like the firmware call, the URI is the return value and the down time arrives
                // through the out parameter.
                uploadUri = client.StartSystemRestore(out expectedDownTime);
            } catch (Exception x) {
                Dbg.ReportException(x, "StartSystemRestore: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "StartSystemRestore( {0} ) {1}: {2}", serviceAddress, x.GetType().Name, x.Message);
                if (Dbg.ContainsThreadAbortException(x)) {
                    throw;
                }
                return (int)ReturnExceptionCode(x);
            }

            return 0;
        }
        #endregion

        #region Methods for other clients

        /// <summary>
        /// String-returning wrapper for the capabilities-and-services request. The device, PTZ and
        /// media XAddr outs are passed straight through from the key/value overload, and only the
        /// capability pairs are flattened to text.
        /// </summary>
        public static int FnGetCapabilitiesAndServices(
            string nicIpAddress,
            string serviceAddress,
            string username,
            string password,
            out string value,
            out string devXAddr,
            out string ptzXAdr,
            out string medXAddr)
        {
            // All outs are set to empty first, so they are defined even though the delegate call
            // assigns them again.
            value = String.Empty;
            devXAddr = String.Empty;
            ptzXAdr = String.Empty;
            medXAddr = String.Empty;
            ReadOnlyCollection<KeyValuePair<string, string>> keyValuePairs;

            int resultCode = FnGetCapabilitiesAndServices(nicIpAddress, serviceAddress, username, password, out keyValuePairs, out devXAddr, out ptzXAdr, out medXAddr);
            // The flattened text is produced whatever the result code; on failure the caller
            // should rely on resultCode rather than on the text.
            value = env.ValueOf(keyValuePairs);
            return resultCode;
        }

        /// <summary>
        /// Changes the given capabilities object in place and returns the same reference. It sets
        /// HttpFirmwareUpgrade to true when the typed flag is false but an untyped extension
        /// element names that feature with the text "true".
        /// </summary>
        private static Onvif.Device.Management.Capabilities UpdateHttpFirmwareUpgradeFlag(Onvif.Device.Management.Capabilities capabilities)
        {
            // A null anywhere along Device.System.Extension, or a null Any array, throws inside
            // the try. That exception is traced and swallowed, and the object comes back without
            // the flag being changed.
            try
            {
                bool isFirmwareUpgradeSupportCheckBoxChecked = false;
                // The scan runs only when the typed flag is false and there is at least one
                // untyped extension element. A flag that is already true is never cleared.
                if (!capabilities.Device.System.Extension.HttpFirmwareUpgrade && capabilities.Device.System.Extension.Any.Length > 0)
                {
                    for (int i = 0; i < capabilities.Device.System.Extension.Any.Length; i++)
                    {
                        // A substring match on Name, so a prefixed element name such as one with a
                        // namespace prefix still matches.
                        if (capabilities.Device.System.Extension.Any[i].Name.Contains("HttpFirmwareUpgrade"))
                        {
                            // The comparison ignores case but not spaces. "True" and "TRUE" set
                            // the flag, but " true " or "1" do not.
                            isFirmwareUpgradeSupportCheckBoxChecked = (capabilities.Device.System.Extension.Any[i].InnerText.ToLower() == "true");
                            if (isFirmwareUpgradeSupportCheckBoxChecked)
                                capabilities.Device.System.Extension.HttpFirmwareUpgrade = true;

                            // The loop stops at the first element whose name matches, even if its
                            // text was not "true", so later elements with the same name are never
                            // looked at.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is only traced, so callers cannot tell from the return value that the
                // update failed.
                Trace.WriteLine("Got an error at UpdateHttpFirmwareUpgradeFlag. Error: " + e.Message.ToString());
            }
            return capabilities;
        }
        #endregion
    }
}
