/*
 * Wraps ONVIF media and PTZ calls as static functions that return int status codes instead of
 * throwing. Each public wrapper does one of two things. It may build a client through
 * CreateMediaClient or CreatePTZClient, make one service call and copy any result into out or ref
 * parameters. Or it forwards to an overload that does so. On failure the wrapper reports the
 * exception through Dbg and syslog and rethrows thread aborts; otherwise ReturnExceptionCode picks
 * the code and parks the exception for MostRecentException. Private helpers find the digest
 * behavior, HTTP transport element and side-channel controller on a WCF endpoint, so that
 * credentials and the HTTP authentication scheme are updated together, and turn device attachment
 * fields into Attachment objects. Static tables hold client caches and other process-wide state.
 */
namespace TORLEVO.Enterprise.OnvifClient
{
	using System;
	using System.IO;
	using System.Net;
	using System.Threading;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;
	using System.ServiceModel.Discovery;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using System.Text;
    using System.Net.NetworkInformation;


    /// <summary>
	/// Onvif Device Management, Media and PTZ client generic wrapper functions for VB6/ActiveX interop
	/// </summary>
    public partial class onvifClient
    {
        #region Debug handling

        /// <summary>
        /// Ordered name/value list for debug output. Names are trimmed and kept unique: a repeated
        /// Add replaces the earlier value in place, while a new name goes to the end. Value renders
        /// the list as one name=value line per entry.
        /// </summary>
        class env
        {
            private List<KeyValuePair<string, string>> _data;

            public env()
            {
                _data = new List<KeyValuePair<string, string>> { };
            }

            /// <summary>
            /// The getter is a read-only view over the live list, so it reflects later Add calls.
            /// The setter copies the given entries into a new list and keeps any duplicates; a
            /// later Add then replaces only the first match.
            /// </summary>
            public ReadOnlyCollection<KeyValuePair<string, string>> Data
            {
                get { return _data.AsReadOnly(); }
                set { _data = new List<KeyValuePair<string, string>>(value); }
            }

            public string Value
            {
                get { return ValueOf(Data); }
            }
            /// <summary>
            /// Concatenates each entry as name=value followed by Environment.NewLine, so an empty
            /// set gives an empty string. Example: entries (a, 1) and (b, 2) give a=1 and b=2, each
            /// on its own line.
            /// </summary>
            public static string ValueOf(ReadOnlyCollection<KeyValuePair<string, string>> dataSet)
            {
                string retval = string.Empty;
                foreach (KeyValuePair<string, string> item in dataSet)
                {
                    retval += string.Format("{0}={1}{2}", item.Key, item.Value, Environment.NewLine);
                }
                return retval;
            }

            /// <summary>
            /// A null value is stored as an empty string; any other value is stored as its trimmed
            /// ToString(). Names are compared exactly and case-sensitively after trimming, so
            /// "Port" and " Port " share one entry while "port" gets its own.
            /// </summary>
            public void Add(string name, object value)
            {
                name = name.Trim();
                string stringValue = value == null ? string.Empty : value.ToString().Trim();

                // Replacing in place keeps the entry's original position in the rendered output.
                for(int i = 0; i < _data.Count; i++)
                {
                    if ( name.Equals(_data[i].Key) )
                    {
                        _data[i] = new KeyValuePair<string, string>(name, stringValue );
                        return;
                    }
                }

                _data.Add( new KeyValuePair<string, string> ( name, stringValue  ) );
            }

            /// <summary>
            /// A null array adds nothing. Otherwise it stores a name.Length entry and one name[i]
            /// entry per element. Each goes through the single-value Add, so existing names are
            /// overwritten. Example: Add("ips", {"a", "b"}) stores ips.Length=2, ips[0]=a and
            /// ips[1]=b. A string[] argument binds to this overload rather than the object one,
            /// because arrays of reference types convert to Object[].
            /// </summary>
            public void Add(string name, Object[] value)
            {
                if ( value != null )
                {
                    Add(string.Format("{0}.Length", name.Trim()), value.Length);

                    for (int j = 0; j < value.Length; j++)
                        Add(string.Format("{0}[{1}]", name.Trim(), j), value[j].ToString().Trim());
                }
            }
        }   // class env

        #endregion  // Debug methods

        #region Public ActiveX Client Interface methods


        #region Discovery

        public delegate void NewDeviceCallback(string uuid, string xAddress, string types, string scope, string nicIpAddress);

        public delegate void DeviceRemovedCallback(string uuid);

        /// <summary>
        /// Holds a network interface address together with one or both callbacks. Each constructor
        /// leaves the callback it is not given as null, so either callback field may be null.
        /// </summary>
        class ProbeCallbackReflector
        {
            private string nicAddress;
            private NewDeviceCallback newCallback;
            private DeviceRemovedCallback removedCallback;
            public ProbeCallbackReflector(string nicIPAddress, NewDeviceCallback lpNewCallbackFunc )
            {
                newCallback = lpNewCallbackFunc;
                nicAddress = nicIPAddress;
            }
            public ProbeCallbackReflector(string nicIPAddress, NewDeviceCallback lpNewCallbackFunc, DeviceRemovedCallback lpRemovedCallbackFunc)
            {
                newCallback = lpNewCallbackFunc;
                removedCallback = lpRemovedCallbackFunc;
                nicAddress = nicIPAddress;
            }
            public ProbeCallbackReflector(string nicIPAddress, DeviceRemovedCallback lpRemovedCallbackFunc)
            {
                removedCallback = lpRemovedCallbackFunc;
                nicAddress = nicIPAddress;
            }
        }

        #endregion // Discovery methods


        #region  Media Management interface methods


        /// <summary>
        /// Fetches the snapshot URI for one media profile. The out values are set before the try,
        /// so on any failure the caller sees an empty uri and uriExpires false alongside the error
        /// code. The result is traced only after the device call returns, so failed calls show up
        /// only in the catch's report.
        /// </summary>
        public static int FnMediaGetSnapshotUri(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, out string uri, out bool uriExpires)
        {
            uri = String.Empty;
            uriExpires = false;
            try
            {
                Onvif.Media.MediaClient mediaClient = CreateMediaClient(nicAddress, serviceAddress, username, password);
                Onvif.Media.MediaUri data = mediaClient.GetSnapshotUri(profileToken);

                //  Debug root trace is "function (p1,p2,..px)"
                Dbg.DebugTrace("({0}, {1}, ..., {2} )", nicAddress, serviceAddress, profileToken);
                Dbg.Trace(Dbg.TraceLevel.Verbose, ".Uri                 : {0}", data.Uri);
                Dbg.Trace(Dbg.TraceLevel.Verbose, ".InvalidAfterConnect : {0}", data.InvalidAfterConnect);
                Dbg.Trace(Dbg.TraceLevel.Verbose, ".InvalidAfterReboot  : {0}", data.InvalidAfterReboot);
                Dbg.Trace(Dbg.TraceLevel.Verbose, ".Timeout             : {0}", data.Timeout);

                // Any non-empty Timeout marks the URI as expiring. Its value is not parsed or
                // passed on, and the InvalidAfterConnect and InvalidAfterReboot flags reach only
                // the trace.
                if (!String.IsNullOrEmpty(data.Timeout))
                {
                    uriExpires = true;
                }
                uri = data.Uri;
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                // The exception is reported to the debug log and to syslog before the code is
                // chosen. Credentials go through DisplayCredentials rather than being formatted
                // directly into the message.
                Dbg.ReportException(e, "GetSnapshotUri: Creds = {0} ServiceAddress = {1}",
                    DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetSnapshotUri( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                // A thread abort is rethrown instead of being turned into a status code, so
                // aborting a caller's thread still unwinds it. Because ReturnExceptionCode is not
                // reached in that case, an abort is never stored for MostRecentException.
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }

        #endregion  // MediaManagement interface methods


        #region PTZ Management interface methods

        /// <summary>
        /// Lists a profile's presets as OnvifPtzPreset values, one per device preset, in the order
        /// the device returns them. presets stays null if creating the client or the call fails.
        /// The array is allocated before the loop, so a failure while converting leaves the caller
        /// a partly filled array together with an error code.
        /// </summary>
        public static int FnPtzGetPresets(string nicAddress, string serviceAddress, string username, string password, string profileToken,
            out OnvifPtzPreset[] presets)
        {
            presets = null;
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                Onvif.Ptz.PTZPreset[] devicePresets = ptzClient.GetPresets(profileToken);

                presets = new OnvifPtzPreset[devicePresets.Length];
                
                for (int i = 0; i < devicePresets.Length; i++)
                {
                    OnvifPtzPosition position = default(OnvifPtzPosition);
                    // A preset may leave out its position, PanTilt or Zoom. Missing parts keep
                    // their default values.
                    if (devicePresets[i].PTZPosition != null && devicePresets[i].PTZPosition.PanTilt != null)
                    {
                        position.PanPosition = devicePresets[i].PTZPosition.PanTilt.x;
                        position.TiltPosition = devicePresets[i].PTZPosition.PanTilt.y;
                        position.PanTiltSpace = devicePresets[i].PTZPosition.PanTilt.space;
                    }
                    if (devicePresets[i].PTZPosition != null && devicePresets[i].PTZPosition.Zoom != null)
                    {
                        position.ZoomPosition = devicePresets[i].PTZPosition.Zoom.x;
                        position.ZoomSpace = devicePresets[i].PTZPosition.Zoom.space;
                    }
                    presets[i] = new OnvifPtzPreset(
                        devicePresets[i].Name,
                        devicePresets[i].token,
                        position);
                }
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "GetPresets: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetPresets( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzGetPresets

        /// <summary>
        /// Adapter for callers holding a preset struct. The token goes through a local because the
        /// inner overload takes it by ref. Whatever that overload leaves in the local is written
        /// back to preset.Token, whether it returned Success or an error code.
        /// </summary>
        public static int FnPtzSetPreset(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, ref OnvifPtzPreset preset)
        {
            string presetToken = preset.Token;
            int result = FnPtzSetPreset(nicAddress, serviceAddress, username, password, profileToken, preset.Name, ref presetToken);
            preset.Token = presetToken;
            return result;
        }
        /// <summary>
        /// Creates or updates a preset named presetName. presetToken is passed by ref to SetPreset,
        /// so after a normal return it holds the token that the call hands back.
        /// </summary>
        public static int FnPtzSetPreset(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, string presetName, ref string presetToken)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.SetPreset(profileToken, presetName, ref presetToken);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "SetPreset: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetPreset( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzSetPreset

        public static int FnPtzGotoPreset(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, OnvifPtzPreset preset)
        {
            // The preset is recalled by its token only. No speed is sent, so the device uses its
            // default speed.
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.GotoPreset(profileToken, preset.Token, null);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "GotoPreset: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress );
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GotoPreset( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }
        /// <summary>
        /// Unpacks the speed struct into the float overload, so the device receives explicit pan,
        /// tilt and zoom speeds instead of none.
        /// </summary>
        public static int FnPtzGotoPreset(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, string presetToken, OnvifPtzSpeed speed)
        {
            return FnPtzGotoPreset(nicAddress, serviceAddress, username, password, profileToken, presetToken,
                speed.PanSpeed, speed.TiltSpeed, speed.PanTiltSpace,
                speed.ZoomSpeed, speed.ZoomSpace);
        }
        /// <summary>
        /// Unlike the preset-struct overload, this one always sends a speed with both a pan/tilt
        /// part and a zoom part, so it cannot leave one axis without a speed. The values and space
        /// strings are copied as given, with no range check here.
        /// </summary>
        public static int FnPtzGotoPreset(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, string presetToken, float panSpeed, float tiltSpeed, string pantiltSpace, float zoomSpeed, string zoomSpace)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                Onvif.Ptz.PTZSpeed gotoSpeed = new Onvif.Ptz.PTZSpeed();
                gotoSpeed.PanTilt.x = panSpeed;
                gotoSpeed.PanTilt.y = tiltSpeed;
                gotoSpeed.PanTilt.space = pantiltSpace;
                gotoSpeed.Zoom.x = zoomSpeed;
                gotoSpeed.Zoom.space = zoomSpace;

                ptzClient.GotoPreset(profileToken, presetToken, gotoSpeed);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "GotoPreset: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress );
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GotoPreset( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }

        public static int FnPtzRemovePreset(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, string presetToken)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.RemovePreset(profileToken, presetToken);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "RemovePreset: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "RemovePreset( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzRemovePreset

        /// <summary>
        /// This wrapper and the move wrappers below take the generated Onvif.Ptz types directly and
        /// forward them to the client without any conversion or checks.
        /// </summary>
        public static int FnPtzGotoHomePosition(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, Onvif.Ptz.PTZSpeed speed)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.GotoHomePosition(profileToken, speed);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "GotoHomePosition: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress );
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GotoHomePosition( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzGotoHomePosition

        public static int FnPtzSetHomePosition(string nicAddress, string serviceAddress, string username, string password,
            string profileToken)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.SetHomePosition(profileToken);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "SetHomePosition: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SetHomePosition( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzSetHomePosition

        /// <summary>
        /// The timeout string is forwarded to the device as is; it is not parsed or validated here.
        /// </summary>
        public static int FnPtzContinuousMove(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, Onvif.Ptz.PTZSpeed velocity, string timeout)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.ContinuousMove(profileToken, velocity, timeout);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "ContinuousMove: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "ContinuousMove( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzContinuousMove

        public static int FnPtzRelativeMove(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, Onvif.Ptz.PTZVector translation, Onvif.Ptz.PTZSpeed speed)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.RelativeMove(profileToken, translation, speed);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "RelativeMove: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "RelativeMove( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzRelativeMove

        public static int FnPtzAbsoluteMove(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, Onvif.Ptz.PTZVector position, Onvif.Ptz.PTZSpeed speed)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                ptzClient.AbsoluteMove(profileToken, position, speed);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "AbsoluteMove: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "AbsoluteMove( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzAbsoluteMove

        /// <summary>
        /// Stop ongoing pan, tilt and zoom movement of absolute relative or continuous type.
        /// </summary>
        /// <param name="username">device username</param>
        /// <param name="password">device password</param>
        /// <param name="profileToken"></param>
        /// <param name="panTilt">Whether to stop any pan tilt movement of the device.</param>
        /// <param name="zoom">Whether to stop any zoom movement of the device.</param>
        /// <returns>returns an ONVIF status code</returns>
        public static int FnPtzStop(string nicAddress, string serviceAddress, string username, string password, string profileToken,
            bool panTilt, bool zoom)
        {
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                // Both flags are forwarded as given, with no check that at least one of them is
                // true.
                ptzClient.Stop(profileToken, panTilt, zoom);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "Stop: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "Stop( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzStop

        /// <summary>
        /// Get the current movement status of a device.
        /// </summary>
        /// <param name="username">username to authenticate at time of operation</param>
        /// <param name="password">password to authenticate at time of operation</param>
        /// <param name="profileToken"></param>
        /// <param name="status">device status information is any</param>
        /// <returns>returns an ONVIF status code</returns>
        public static int FnPtzGetStatus(string nicAddress, string serviceAddress, string username, string password,
            string profileToken, out Onvif.Ptz.PTZStatus status)
        {
            // status stays null on failure, so a caller must check the return code before reading
            // it.
            status = null;
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                status = ptzClient.GetStatus(profileToken);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "GetStatus: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username, password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "GetStatus( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzGetStatus

        public static int FnPtzSendAuxilliaryCommand(string nicAddress, string serviceAddress,
            string username, string password, string profileToken, string auxiliaryData, out string response)
        {
            // response starts as an empty string, not null, so a failed call still leaves the
            // caller a usable string. auxiliaryData is sent exactly as passed.
            response = string.Empty;
            try
            {
                Onvif.Ptz.PTZClient ptzClient = CreatePTZClient(nicAddress, serviceAddress, username, password);
                response = ptzClient.SendAuxiliaryCommand(profileToken, auxiliaryData);
                return ((int)ErrorCodes.Success);
            }
            catch (Exception e)
            {
                Dbg.ReportException(e, "SendAuxiliaryCommand: Creds = {0} ServiceAddress = {1}", DisplayCredentials(username,password), serviceAddress);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Information, "SendAuxiliaryCommand( {0} ) {1}: {2}", 
                    serviceAddress, e.GetType().Name, e.Message);
                if (Dbg.ContainsThreadAbortException(e)) { throw; }
                return ((int)ReturnExceptionCode(e));
            }
        }   // FnPtzSendAuxiliaryCommand


        #endregion  // PTZ Management Methods

        #region Exception wrapper code mapper

        /// <summary>
        /// Status values that the wrappers return as int. Success is 0 and the unnumbered members
        /// count up from it: Failure is 1, NotAuthorized 2, InvalidFirmware 3 and InvalidTimezone
        /// 4. NotImplementedYet is -1. The wrappers here return either Success or whatever
        /// ReturnExceptionCode gives, and that is never Success or NotImplementedYet.
        /// </summary>
        enum ErrorCodes
        {
            NotImplementedYet = -1,
            Success = 0,
            Failure,
            NotAuthorized,
            InvalidFirmware,
            InvalidTimezone,
        }
        /// <summary>
        /// <para>Record the most recent exception so the caller can retrieve it later if useful.</para>
        /// <para>Map the exceptions to return codes.</para>
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private static ErrorCodes ReturnExceptionCode(Exception ex)
        {
            // Save Exception
            mostRecentException = ex;

            // Failure is the result for any fault code that contains none of the three names
            // checked below.
            ErrorCodes rc = ErrorCodes.Failure;

            string faultCode = Dbg.SoapFaultCode(ex);
            // Check exception
            if (faultCode.Contains("InvalidFirmware"))
                rc = ErrorCodes.InvalidFirmware;
            // The checks are not exclusive and later ones win. Example: a fault code containing
            // both InvalidFirmware and NotAuthorized gives NotAuthorized.
            if (faultCode.Contains("InvalidTimezone"))
                rc = ErrorCodes.InvalidTimezone;
            if (faultCode.Contains("NotAuthorized"))
                rc = ErrorCodes.NotAuthorized;

            return rc;
        }   // ReturnExceptionCode

        /// <summary>
        /// A single static slot shared by every wrapper on every thread, so a newer failure
        /// overwrites an older one that has not been read yet.
        /// </summary>
        private static Exception mostRecentException = null;
        /// <summary>
        /// <para>
        /// Returns the most recent exception and clears the internal records about it.  Thereafter,
        /// until another exception has occurred, this call returns a null.
        /// </para>
        /// </summary>
        public static Exception MostRecentException
        {
            // Reading clears the slot, so two reads in a row give the exception and then null.
            get
            {
                Exception retval = mostRecentException;
                mostRecentException = null;
                return retval;
            }
        }

        #endregion  // Exception wrapper code mapper


        #endregion //  Public ActiveX connection methods.


        #region Creds api code


        /// <summary>
        /// Null-tolerant front ends: a null client gives null, and otherwise the search runs on the
        /// client's endpoint.
        /// </summary>
        private static PasswordDigestBehavior PasswordDigestBehavior(Onvif.Device.Management.DeviceClient dc)
        {
            if (dc != null)
                return PasswordDigestBehavior(dc.Endpoint);
            return null;
        }
        private static PasswordDigestBehavior PasswordDigestBehavior(Onvif.Media.MediaClient mc)
        {
            if (mc != null)
                return PasswordDigestBehavior(mc.Endpoint);
            return null;
        }
        private static PasswordDigestBehavior PasswordDigestBehavior(Onvif.Ptz.PTZClient pc)
        {
            if (pc != null)
                return PasswordDigestBehavior(pc.Endpoint);
            return null;
        }
        /// <summary>
        /// Returns the first PasswordDigestBehavior among the endpoint's behaviors, or null for a
        /// null endpoint or when none is attached.
        /// </summary>
        private static PasswordDigestBehavior PasswordDigestBehavior(ServiceEndpoint ep)
        {
            PasswordDigestBehavior retval = null;
            if (ep != null)
            {
                foreach (IEndpointBehavior behavior in ep.Behaviors)
                {
                    if (behavior is PasswordDigestBehavior)
                    {
                        retval = behavior as PasswordDigestBehavior;
                        break;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Same null-tolerant pattern as the PasswordDigestBehavior front ends, leading to the
        /// endpoint overload below.
        /// </summary>
        private static HttpChannelControllerBase SideChannelController(Onvif.Device.Management.DeviceClient dc)
        {
            if (dc != null)
                return SideChannelController(dc.Endpoint);
            return null;
        }
        private static HttpChannelControllerBase SideChannelController(Onvif.Media.MediaClient mc)
        {
            if (mc != null)
                return SideChannelController(mc.Endpoint);
            return null;
        }
        private static HttpChannelControllerBase SideChannelController(Onvif.Ptz.PTZClient pc)
        {
            if (pc != null)
                return SideChannelController(pc.Endpoint);
            return null;
        }
        /// <summary>
        /// Scans a fresh set of elements from CreateBindingElements for the first
        /// SideChannelBindingElement and returns its controller as HttpChannelControllerBase. It
        /// gives null when no such element exists or when the controller is of another type; the
        /// latter case is also logged. Unlike the behavior lookup, ep is not null-checked, so a
        /// null endpoint throws.
        /// </summary>
        private static HttpChannelControllerBase SideChannelController(ServiceEndpoint ep)
        {
            HttpChannelControllerBase retval = null;
            SideChannelBindingElement sideChannel = null;
            foreach (BindingElement bindingElement in ep.Binding.CreateBindingElements())
            {
                if (bindingElement is SideChannelBindingElement)
                {
                    sideChannel = bindingElement as SideChannelBindingElement;
                    break;
                }
            }

            if (sideChannel != null)
            {
                retval = sideChannel.SideChannelController as HttpChannelControllerBase;
                if (retval == null)
                    Dbg.AlwaysWriteLine("{0}: error: SideChannelBindingElement has no SideController!", Dbg.CurrentLocation);   // Not quite reachable otherwise...
            }
            return retval;
        }

        /// <summary>
        /// These client overloads read the client's Endpoint without a null check, unlike the
        /// lookup helpers above, so the client must be non-null.
        /// </summary>
        private static void UpdateCredentials(Onvif.Device.Management.DeviceClient dc, string username, string password)
        {
            UpdateCredentials(dc.Endpoint, username, password);
        }
        private static void UpdateCredentials(Onvif.Media.MediaClient mc, string username, string password)
        {
            UpdateCredentials(mc.Endpoint, username, password);
        }
        private static void UpdateCredentials(Onvif.Ptz.PTZClient pc, string username, string password)
        {
            UpdateCredentials(pc.Endpoint, username, password);
        }
        /// <summary>
        /// Both values are written only when either one differs, so an unchanged pair leaves the
        /// setters untouched.
        /// </summary>
        private static void UpdateCredentials(HttpMtomChannelController sc, string username, string password)
        {
            if (sc.Username != username || sc.Password != password)
            {
                sc.Username = username;
                sc.Password = password;
            }
        }
        /// <summary>
        /// Brings one endpoint in line with a credential pair in three places: the password digest
        /// behavior, the HTTP transport's authentication scheme and the side-channel controller.
        /// Any of the three that is absent is skipped, and a missing HTTP element is also logged.
        /// The cast below requires a CustomBinding; any other binding type throws
        /// InvalidCastException.
        /// </summary>
        private static void UpdateCredentials(ServiceEndpoint ep, string username, string password)
        {
            PasswordDigestBehavior behavior = PasswordDigestBehavior(ep);
            if (behavior != null)
            {
                behavior.Username = username;
                behavior.Password = password;
            }

            HttpTransportBindingElement httpElement = null;
            // Every endpoint here has a CustomBinding (see the client factories). Its Elements are
            // the live instances; CreateBindingElements would hand back copies.
            foreach (BindingElement be in ((CustomBinding)ep.Binding).Elements)
            {
                if (be is HttpTransportBindingElement)
                {
                    httpElement = be as HttpTransportBindingElement;
                    break;
                }
            }
            if (httpElement != null)
            {
                // Only the username decides the scheme. A null or empty username selects Anonymous
                // even if a password is given, and any other username selects Digest.
                if (!String.IsNullOrEmpty(username))
                {
                    httpElement.AuthenticationScheme = AuthenticationSchemes.Digest;
                }
                else
                {
                    httpElement.AuthenticationScheme = AuthenticationSchemes.Anonymous;
                }
            }
            else
            {
                Dbg.AlwaysWriteLine("{0}: error: Can't locate HttpBindingElement!", Dbg.CurrentLocation);
            }
            HttpChannelControllerBase sideController = SideChannelController(ep);
            if (sideController != null)
            {
                if (sideController.Username != username || sideController.Password != password)
                {
                    sideController.Username = username;
                    sideController.Password = password;
                }
            }
        }   // UpdateCredentials([ServiceEndpoint])

        #endregion Creds api code 



        #region Sidechannel API code


        /// <summary>
        /// Resolves an attachment reference to its content. Each argument and the Include href are
        /// checked first, and any failure raises ArgumentNullException, including an empty href.
        /// The href is then looked up through sideController.FindAttachment.
        /// </summary>
        private static Utilities.Attachment AttachmentFromAttachmentData(Onvif.Device.Management.AttachmentData Data, HttpChannelControllerBase sideController)
        {
            if (Data == null) throw new System.ArgumentNullException("Data");
            if (Data.Include == null) throw new System.ArgumentNullException("Data","The Data.Include field is null.");
            if (String.IsNullOrEmpty(Data.Include.href)) throw new System.ArgumentNullException("Data", "The Data.Include.href field is null.");
            if (sideController == null) throw new System.ArgumentNullException("sideController");
            return sideController.FindAttachment(Data.Include.href);
        }

        /// <summary>
        /// Prefers the binary reference over inline text. With Binary set, the result comes from
        /// the href lookup. Otherwise a non-null String is wrapped as a UTF-8 attachment named
        /// SystemLog, and with neither the result is null.
        /// </summary>
        private static Utilities.Attachment AttachmentFromAttachmentData(Onvif.Device.Management.SystemLog File, HttpChannelControllerBase sideController)
        {
            if (File == null) throw new System.ArgumentNullException("Data");
            if (sideController == null) throw new System.ArgumentNullException("sideController");
            Utilities.Attachment retval = null;
            if (File.Binary != null)
            {
                retval = AttachmentFromAttachmentData(File.Binary, sideController);
            }
            else if (File.String != null)
            {
                retval = new Utilities.Attachment("SystemLog", "application/octet-stream", System.Text.Encoding.UTF8, File.String);
            }
            return retval;
        }

        /// <summary>
        /// With Data set, the result comes from the href lookup. With only a Name, the result is an
        /// attachment of that name with zero-length content, and with neither it is null.
        /// </summary>
        private static Utilities.Attachment AttachmentFromAttachmentData(Onvif.Device.Management.BackupFile File, HttpChannelControllerBase sideController)
        {
            if (File == null) throw new System.ArgumentNullException("File");
            if (sideController == null) throw new System.ArgumentNullException("sideController");
            Utilities.Attachment retval = null;
            if (File.Data != null)
            {
                retval = AttachmentFromAttachmentData(File.Data, sideController);
            }
            else if (File.Name != null)
            {
                retval = new Utilities.Attachment(File.Name, "application/octet-stream", new byte[0]);
            }
            return retval;
        }

        /// <summary>
        /// Same order as the SystemLog overload: Binary first, then String wrapped as a UTF-8
        /// attachment named SupportInformation, else null.
        /// </summary>
        private static Utilities.Attachment AttachmentFromAttachmentData(Onvif.Device.Management.SupportInformation Info, HttpChannelControllerBase sideController)
        {
            if (Info == null) throw new System.ArgumentNullException("Info"); 
            if (sideController == null) throw new System.ArgumentNullException("sideController");
            Utilities.Attachment retval = null;
            if (Info.Binary != null)
            {
                retval = AttachmentFromAttachmentData(Info.Binary, sideController);
            }
            else if (Info.String != null)
            {
                retval = new Utilities.Attachment("SupportInformation", "application/octet-stream", System.Text.Encoding.UTF8, Info.String);
            }
            return retval;
        }

        #endregion  // Sidechannel API code


        #region Endpoint object caches


        // Service client caches - pools of service clients that avoid repeated creation and release of short-lived objects.
        static Hashtable cacheDeviceClient = new Hashtable();
        /// <summary>
        /// These tables are static, so one set is shared by every call and thread in the process. A
        /// Hashtable allows many readers but only one writer at a time, so code that adds entries
        /// from several threads needs its own lock.
        /// </summary>
        static Hashtable cacheMtomDeviceClient = new Hashtable();
        static Hashtable cacheSideChannelControllers = new Hashtable();
        static Hashtable cacheDimeDeviceClient = new Hashtable();
        static Hashtable cacheDimeChannelControllers = new Hashtable();
        static Hashtable cacheMediaClient = new Hashtable();
        static Hashtable cachePTZClient = new Hashtable();


        #endregion // Endpoint object caches


        #region LogicalNode Network Discovery


        /// <summary>
        /// Dictionary is not synchronized, so concurrent updates to this static map need a lock
        /// around every access.
        /// </summary>
        static Dictionary<IPAddress, DateTime> lastAction = new Dictionary<IPAddress, DateTime>();

		static List<onvifDiscovery.AnnouncementListener> nicListeners = new List<onvifDiscovery.AnnouncementListener>();


        #endregion  // LogicalNode Network Discovery



    }   // class onvifClient
}
