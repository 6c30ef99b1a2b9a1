/*
 * Builds and sends HTTP requests to networked camera devices through their iAPI interface, which
 * comes in two generations: iAPI2 paths sit under /cgi-bin/admin and iAPI3 paths under /iAPI. The
 * public read and update methods take either a Device or an iAPIDevice and pass through
 * CreateHttpWebRequest. That method takes address, protocol, version and timeout from the device,
 * lets CreateUri map the value and request type to a URL, and lets QueryType and GetHttpWebRequest
 * attach Basic or Digest credentials; GetHttpWebResponse then reads the trimmed body and reports
 * success. Helpers cover password strength, device filtering, IPv6 formatting, version parsing and
 * a reachability probe. The nested IAPIHelper assembles iAPI3 URIs from enum parts, and
 * CustomDigestAuth computes Digest headers itself for a challenge-then-request exchange, including
 * a multipart file upload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Security;
using System.Text.RegularExpressions;


namespace DiscoveryTool
{
    /// <summary>
    /// Exposes functions related to the iAPI.
    /// </summary>
    public class IAPIManager
    {
        #region global const from cs

        /// <summary>
        /// The codes and phrases below are matched as substrings of exception messages or response
        /// bodies, so their exact wording decides which branch is taken; for example, ERROR_SSL_TLS
        /// is searched for in CreateWebRequest's exception message to flag a device that already
        /// expects HTTPS.
        /// </summary>
        private const string ERROR_400_UNSUPPORTED_DEVICE = "400";

        private const string ERROR_401_IAPI3 = "401";

        private const string ERROR_404_UNSUPPORTED_DEVICE = "404";
        private const string ERROR_502_IAPI2 = "502";
        private const string ERROR_SSL_TLS = "SSL/TLS";
        private const string ERROR_OFFLINE_CAMERA = "Unable to connect to the remote server";
        /// <summary>
        /// Consulted only in CreateWebRequest, and only when isUsedForPing is set, where a send
        /// failure with this wording still counts as the device having answered.
        /// </summary>
        private const string ERROR_CLOSED_CONNECTION = "The underlying connection was closed: An unexpected error occurred on a send";
        /// <summary>
        /// Compared against ex.ToString() rather than ex.Message, and that text begins with the
        /// exception's type name, so the System.Net.WebException prefix is part of what must match.
        /// </summary>
        private const string ERROR_TIMEOUT = "System.Net.WebException: The operation has timed out";

        private const string DEFAULTUSERNAME = "admin";
        private const string DEFAULTPASSWORD = "admin";

        /// <summary>
        /// Timeouts in milliseconds, as HttpWebRequest.Timeout expects: SHORT is used by the
        /// CreateWebRequest probe, NORMAL for most devices, and LONG for the one hardware ID
        /// singled out in GetTimeoutValue.
        /// </summary>
        public const int TIMEOUT_LENGTH_SHORT = 3000;
        public const int TIMEOUT_LENGTH_NORMAL = 8000;
        public const int TIMEOUT_LENGTH_LONG = 15000;

        #endregion

        #region Public Functions

        public IAPIManager()
        {
            try
            {
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return true; };
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[IAPIManager] Exception Error: " + ex.ToString());
            }
        }


        /// <summary>
        /// This checks the password
        /// </summary>
        /// <param name="device"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public IconsType CheckPasswordStrength(Device device, string password)
        {

            // check that the current password is Galberex Specific
            if (isEnhancedPasswordCriteriaMet(password))
            {
                // The verdict depends only on the password; the device argument is never read. A
                // null password throws from the length check in isEnhancedPasswordCriteriaMet,
                // because nothing here guards against it.
                return IconsType.StrongIcon;
            }
            return IconsType.WeakIcon;
        }


        /// <summary>
        /// Decides from two lists whether a discovered device is one this tool handles. The
        /// exclusion list is checked first against deviceName, case-insensitively and as a
        /// substring, and any hit returns false even if the product code would match. Only then is
        /// productCode tested: it must be longer than two characters and either start with a listed
        /// prefix or equal the listed hardware ID. Example: a name with no excluded word and
        /// product code "AD12" returns true, while code "AD" returns false because of the length
        /// rule.
        /// </summary>
        public bool IsGalberexDevice(string deviceName, string productCode)
        {

            string[] unsupportedName = { "Bosch", //9002
                                         "HIKVISION", //9006
                                         "AXIS", ////9014
                                         "ipdome" }; ////9040
            string[] galberexProductCode = { "I", // INSIGHT AND ORYX
                                             "J", // ORCA VISION
                                             "H", // ORYX IP 
                                             "AD"};// FLEX1/2

            string[] flexIASHardwareID = { "Essentials-4" };

            // A null or empty name skips the exclusion check entirely, so the decision then rests
            // on the product code alone.
            if (!string.IsNullOrEmpty(deviceName))
            {
                foreach (string name in unsupportedName)
                {
                    if (deviceName.ToLower().Contains(name.ToLower()))
                    {
                        return false;
                    }
                }
            }
            // Because of the length test, one- and two-character codes never match, even a bare
            // prefix such as "I" or "AD".
            if (!string.IsNullOrEmpty(productCode) && productCode.Length > 2)
            {
                foreach (string code in galberexProductCode)
                {
                    // Both sides are lower-cased before a prefix match, so "ad610" is accepted
                    // through "AD", and any code starting with i, j or h in either case is
                    // accepted too.
                    if (productCode.ToLower().StartsWith(code.ToLower()))
                    {
                        return true;
                    }
                }

                foreach (string code in flexIASHardwareID)
                {
                    if (productCode.ToLower() == code.ToLower())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sends one iAPI value to an iAPIDevice with the given requestType ("UPDATE", "READ",
        /// "CREATE" or "DELETE", as CreateUri understands them) and returns whether it succeeded.
        /// The body then overrides GetHttpWebResponse's verdict: an empty body or exactly "OK"
        /// forces true, and a body containing "Error" forces false. Any other body keeps the
        /// transport verdict.
        /// </summary>
        public bool HTTPUpdateRequest(iAPIDevice device, string iAPIValue, string username, string password, string requestType, bool forceDigestAuth)
        {
            bool success = true;
            string result = string.Empty;

            // Any value mentioning "UTC" is rewritten by GetTimeZoneValue into the device's own
            // time-zone form. That call runs outside the try, so a UTC value with no '=' throws to
            // the caller instead of returning false. An unrecognised UTC label becomes an empty
            // string and is sent as such.
            string tempValue = iAPIValue;
            if ((!String.IsNullOrEmpty(iAPIValue)) && (iAPIValue.Contains("UTC")))
            {
                tempValue = GetTimeZoneValue(iAPIValue, device.IAPIVersion);
            }

            try
            {
                // device is passed as null so that CreateHttpWebRequest and QueryType take their
                // iAPIDevice branches. forceDigestAuth only matters while the device's
                // Authentication is still Unknown.
                HttpWebRequest webRequest = CreateHttpWebRequest(tempValue,
                                            requestType, username, password, forceDigestAuth, null, device);

                success = GetHttpWebResponse(webRequest, out result);

                // result is never null here, because GetHttpWebResponse assigns string.Empty to
                // its out parameter before doing anything else, so the body checks below always
                // run.
                if (result != null)
                {
                    if (result == string.Empty)
                    {
                        success = true;
                    }
                    else if ((result.Contains("Error")))
                    {
                        success = false;
                    }
                    else if (result == "OK")
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A timeout while sending exactly "Network.IPv6.Enabled=0" counts as success. The
                // comparison is against the whole value string, so a differently spelled value or
                // one carrying extra settings falls to the failure branch.
                if (iAPIValue.Equals("Network.IPv6.Enabled=0") && ex.ToString().Contains(ERROR_TIMEOUT))
                {
                    success = true;
                }
                else
                {
                    Trace.WriteLine("[HTTPUpdateRequest] Exception Error: " + ex.Message.ToString());
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Same flow as the iAPIDevice overload, but for a Device. The credential scheme comes from
        /// the device's stored Authentication or its hardware ID, and there is no option to force
        /// Digest.
        /// </summary>
        public bool HTTPUpdateRequest(Device device, string iAPIValue, string username, string password, string requestType)
        {
            bool success = true;
            string result = string.Empty;

            string tempValue = iAPIValue;
            if ((!String.IsNullOrEmpty(iAPIValue)) && (iAPIValue.Contains("UTC")))
            {
                tempValue = GetTimeZoneValue(iAPIValue, device.IAPIVersion);
            }

            try
            {
                // iAPIDevice is passed as null so the Device branches run, with the timeout taken
                // from GetTimeoutValue(Device).
                HttpWebRequest webRequest = CreateHttpWebRequest(tempValue,
                                            requestType, username, password, false, device, null);

                success = GetHttpWebResponse(webRequest, out result);

                if (result != null)
                {
                    if (result == string.Empty)
                    {
                        success = true;
                    }
                    else if ((result.Contains("Error")))
                    {
                        success = false;
                    }
                    else if (result == "OK")
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (iAPIValue.Equals("Network.IPv6.Enabled=0") && ex.ToString().Contains(ERROR_TIMEOUT))
                {
                    success = true;
                }
                else
                {
                    Trace.WriteLine("[HTTPUpdateRequest] Exception Error: " + ex.Message.ToString());
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// UPDATE-only variant that returns two flags. Element [0] is the success verdict, and
        /// element [1] is true only when the request failed and the response text contains "404".
        /// Unlike the overloads above, the value is sent unchanged with no time-zone rewrite, and
        /// an "OK" body does not force success.
        /// </summary>
        public bool[] HTTPUpdateRequest(iAPIDevice device, string iAPI, string username, string password, bool forceDigestAuth = false)
        {
            string result = string.Empty;
            bool[] arrayReturned = new bool[2];
            bool returnHolder = true;
            try
            {
                HttpWebRequest webRequest = CreateHttpWebRequest(iAPI, "UPDATE", username, password, forceDigestAuth, null, device);

                returnHolder = GetHttpWebResponse(webRequest, out result);

                if (null != result)
                {
                    if (result == string.Empty)
                    {
                        returnHolder = true;
                    }
                    if (!string.IsNullOrEmpty(result) && result.Contains("Error")) { returnHolder = false; }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[HTTPUpdateRequest] Exception Error: " + ex.Message.ToString());
                returnHolder = false;
            }
            finally
            {
                // This runs in finally, so the array is filled even if the try threw. result
                // starts as string.Empty and is reassigned through the out parameter, so the
                // Contains call always has a string to test.
                if (!returnHolder && result.Contains(ERROR_404_UNSUPPORTED_DEVICE))
                {
                    arrayReturned[1] = true;
                }
                arrayReturned[0] = returnHolder;
            }

            return arrayReturned;
        }

        /// <summary>
        /// Reads a value from an iAPIDevice with requestType "READ". result holds the trimmed body
        /// on success and string.Empty on any failure. The body is not inspected, so a device error
        /// text still returns true when the HTTP exchange itself succeeded.
        /// </summary>
        public bool HTTPReadRequest(iAPIDevice device, string iAPI, string username, string password, out string result, bool forceDigestAuth = false)
        {
            result = string.Empty;
            bool returnHolder = false;
            try
            {
                HttpWebRequest webRequest = CreateHttpWebRequest(iAPI, "READ", username, password, forceDigestAuth, null, device);

                returnHolder = GetHttpWebResponse(webRequest, out result);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[HTTPReadRequest] Exception Error: " + ex.Message.ToString());
                returnHolder = false;
            }

            return returnHolder;
        }

        /// <summary>
        /// Device variant of the read. Any customTimeout other than -1 replaces the hardware-based
        /// timeout; for example, passing TIMEOUT_LENGTH_LONG gives the request 15000 ms instead of
        /// 8000.
        /// </summary>
        public bool HTTPReadRequest(Device device, string iAPI, string username, string password, out string result, int customTimeout = -1)
        {
            result = string.Empty;
            bool returnHolder = false;
            try
            {
                HttpWebRequest webRequest = CreateHttpWebRequest(iAPI, "READ", username, password, false, device, null, customTimeout);

                returnHolder = GetHttpWebResponse(webRequest, out result);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[HTTPReadRequest] Exception Error: " + ex.Message.ToString());
                returnHolder = false;
            }

            return returnHolder;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Takes address, subnet address, version, protocol and timeout from whichever device
        /// object is non-null; iAPIDevice wins when both are given. It then builds the URL with
        /// CreateUri and the credentialed request with QueryType. Any exception, such as both
        /// devices being null or a value too short for CreateUri's four-character test, is logged
        /// and null is returned. GetHttpWebResponse then hits a null reference inside its own try
        /// and reports failure.
        /// </summary>
        private HttpWebRequest CreateHttpWebRequest(string iAPI, string requestType, string username, string password, bool forceDigestAuth, Device device, iAPIDevice iAPIDevice, int customTimeout = -1)
        {
            HttpWebRequest webRequest = null;
            string ipAddress = string.Empty, subnetIpAddress = string.Empty;
            IAPIType version = IAPIType.Unknown;
            // HTTP is used unless the device is marked HTTPS-only; this method never falls back
            // from one scheme to the other.
            CommunicationType protocol = CommunicationType.Http;
            int timeout = TIMEOUT_LENGTH_SHORT;
            try
            {
                if (iAPIDevice != null)
                {
                    ipAddress = iAPIDevice.IPAddress;
                    subnetIpAddress = iAPIDevice.SubNetIPAddress;
                    version = iAPIDevice.IAPIVersion;
                    timeout = GetTimeoutValue(iAPIDevice);

                    if (iAPIDevice.IsHttpsOnly)
                    {
                        protocol = CommunicationType.Https;
                    }
                }
                else
                {
                    ipAddress = device.IpAddress;
                    subnetIpAddress = device.SubnetIpAddress;
                    version = device.IAPIVersion;
                    timeout = GetTimeoutValue(device);

                    if(device.IsHttpsOnly)
                    {
                        protocol = CommunicationType.Https;
                    }
                }

                // If the iAPI version is Unknown this can occur when performing a discovery or deeo manage action.
                // Both paths can grab the correct version after this function has been run. So default to the highest iAPI version.
                if (version == IAPIType.Unknown)
                {
                    version = IAPIType.iAPI3;
                }
                // -1 is the sentinel for "no override", and any other value, including 0, replaces
                // the computed timeout. Only the Device path below uses this variable; the
                // iAPIDevice path passes GetTimeoutValue's result directly.
                if (customTimeout != -1)
                {
                    timeout = customTimeout;
                }

                string fullUri = CreateUri(protocol, version, ipAddress, iAPI, requestType, username, password);

                if (iAPIDevice != null)
                {
                    webRequest = QueryType(iAPIDevice, fullUri, username, password, subnetIpAddress, forceDigestAuth, GetTimeoutValue(iAPIDevice));
                }
                else
                {
                    webRequest = QueryType(device, fullUri, username, password, subnetIpAddress, timeout);
                }

                return webRequest;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[CreateHttpWebRequest] Exception Error: " + ex.Message.ToString());
            }

            return null;
        }

        /// <summary>
        /// Performs the request and reads the whole body as UTF-8, trimming surrounding whitespace.
        /// Any exception, including the WebException that GetResponse throws for error statuses, is
        /// logged and yields false, with result left as string.Empty. A readable success response
        /// with an empty body returns true and an empty result.
        /// </summary>
        private bool GetHttpWebResponse(HttpWebRequest webRequest, out string result)
        {
            bool success = true;
            result = string.Empty;
            try
            {
                HttpWebResponse webResp = (HttpWebResponse)webRequest.GetResponse();
                if (null != webResp)
                {
                    using (Stream webResponse = webResp.GetResponseStream())
                    {
                        if (webResponse.CanRead)
                        {
                            StreamReader responseReader = new StreamReader(webResponse, Encoding.UTF8);
                            result = responseReader.ReadToEnd();

                            if (!string.IsNullOrEmpty(result)) { result = result.Trim(); }

                            responseReader.Close();
                        }
                    }

                    webResp.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[QueryDevice_Read] Exception Error: " + ex.Message.ToString());
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Reports whether the device answers an HTTPS GET on its root and leaves a server
        /// certificate on the ServicePoint. The request carries Basic credentials and a 6000 ms
        /// timeout. An error status, a refused connection or a timeout throws from GetResponse and
        /// gives false. The response is disposed at once because only the certificate from the
        /// handshake is needed, not the body.
        /// </summary>
        public bool SSLCertCheck(Device device, string username, string password)
        {
            bool returnHolder = false;

            try
            {
                // device.IpAddress is used without brackets, so the method expects an IPv4 address
                // or a host name; an IPv6 literal makes the Uri constructor throw, and the outer
                // catch returns false.
                var uri = new Uri("https://" + device.IpAddress);
                var servicePoint = ServicePointManager.FindServicePoint(uri);

                var request = System.Net.WebRequest.Create(uri) as HttpWebRequest;
                request.Timeout = 6000;


                //Get username and password, encode into header

                string authorizationPair = username + ":" + password;


                string credentialBase64Encoded = (Convert.ToBase64String(Encoding.ASCII.GetBytes(authorizationPair)));

                request.Method = "GET";
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentialBase64Encoded);
              

                using (request.GetResponse()) { }


                try
                {
                    if (request.ServicePoint.Certificate != null)
                    {
                        // Converting the certificate to X509Certificate2 can throw for malformed
                        // data. The inner catch logs that case, and returnHolder stays false.
                        var cert2 = new X509Certificate2(request.ServicePoint.Certificate);
                       
                        returnHolder = true;

                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Exception Error: " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
                returnHolder = false;
            }

            return returnHolder;
        }

        /// <summary>
        /// Chooses by an exact, case-sensitive product code match. One listed code gets
        /// TIMEOUT_LENGTH_LONG (15000 ms); every other code, null included, gets
        /// TIMEOUT_LENGTH_NORMAL (8000 ms).
        /// </summary>
        private int GetTimeoutValue(iAPIDevice dev)
        {
            int timeout = 0;

            string productCode = dev.ProductCode;

            if (productCode == "ADCi610-M111")
            {
                timeout = TIMEOUT_LENGTH_LONG;
            }
            else
            {
                timeout = TIMEOUT_LENGTH_NORMAL;
            }

            return timeout;
        }

        /// <summary>
        /// Device counterpart, keyed on HardwareID instead of ProductCode. The initial 8000 is
        /// always overwritten by one of the two branches.
        /// </summary>
        private int GetTimeoutValue(Device dev)
        {
            int timeout = 8000;

            string hardwareID = dev.HardwareID;

            if (hardwareID == "ADCi610-M111")
            {
                timeout = TIMEOUT_LENGTH_LONG;
            }
            else
            {
                timeout = TIMEOUT_LENGTH_NORMAL;
            }

            return timeout;
        }

        /// <summary>
        /// Rewrites "key=(UTC±hh:mm)" into the form the device's iAPI generation accepts, keeping
        /// the key unchanged. Everything after the first '=' must equal a case label exactly,
        /// brackets included. iAPI2 maps each label to a numeric code; iAPI3 maps it to a time-zone
        /// rule string whose offset sign is the reverse of the label, so "key=(UTC-12:00)" becomes
        /// "key=GMT+12". An unmatched label, or any version other than iAPI2 or iAPI3, returns an
        /// empty string rather than the input.
        /// </summary>
        private string GetTimeZoneValue(string value, IAPIType version)
        {
            string iAPIString = "";
            string timeZoneString = "";

            // The value must contain '='. Otherwise IndexOf returns -1 and Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int tempDotIndex = value.IndexOf("=");
            iAPIString = value.Substring(0, tempDotIndex);
            value = value.Substring(tempDotIndex + 1);

            switch (version)
            {
                case IAPIType.iAPI2:
                    #region iAPI 2
                    // The iAPI2 table has no entries for (UTC-09:30), (UTC+08:45), (UTC+10:30) or
                    // (UTC+11:30), so those labels yield an empty string for iAPI2 devices.
                    switch (value)
                    {
                        case "(UTC-12:00)":
                            timeZoneString = iAPIString + "=0";
                            break;
                        case "(UTC-11:00)":
                            timeZoneString = iAPIString + "=1";
                            break;
                        case "(UTC-10:00)":
                            timeZoneString = iAPIString + "=3";
                            break;
                        case "(UTC-09:00)":
                            timeZoneString = iAPIString + "=4";
                            break;
                        case "(UTC-08:00)":
                            timeZoneString = iAPIString + "=5";
                            break;
                        case "(UTC-07:00)":
                            timeZoneString = iAPIString + "=9";
                            break;
                        case "(UTC-06:00)":
                            timeZoneString = iAPIString + "=11";
                            break;
                        case "(UTC-05:00)":
                            timeZoneString = iAPIString + "=17";
                            break;
                        case "(UTC-04:30)":
                            timeZoneString = iAPIString + "=19";
                            break;
                        case "(UTC-04:00)":
                            timeZoneString = iAPIString + "=23";
                            break;
                        case "(UTC-03:30)":
                            timeZoneString = iAPIString + "=25";
                            break;
                        case "(UTC-03:00)":
                            timeZoneString = iAPIString + "=26";
                            break;
                        case "(UTC-02:00)":
                            timeZoneString = iAPIString + "=31";
                            break;
                        case "(UTC-01:00)":
                            timeZoneString = iAPIString + "=33";
                            break;
                        case "(UTC)":
                            timeZoneString = iAPIString + "=36";
                            break;
                        case "(UTC+01:00)":
                            timeZoneString = iAPIString + "=42";
                            break;
                        case "(UTC+02:00)":
                            timeZoneString = iAPIString + "=44";
                            break;
                        case "(UTC+03:00)":
                            timeZoneString = iAPIString + "=55";
                            break;
                        case "(UTC+03:30)":
                            timeZoneString = iAPIString + "=56";
                            break;
                        case "(UTC+04:00)":
                            timeZoneString = iAPIString + "=57";
                            break;
                        case "(UTC+04:30)":
                            timeZoneString = iAPIString + "=63";
                            break;
                        case "(UTC+05:00)":
                            timeZoneString = iAPIString + "=64";
                            break;
                        case "(UTC+05:30)":
                            timeZoneString = iAPIString + "=68";
                            break;
                        case "(UTC+05:45)":
                            timeZoneString = iAPIString + "=69";
                            break;
                        case "(UTC+06:00)":
                            timeZoneString = iAPIString + "=70";
                            break;
                        case "(UTC+06:30)":
                            timeZoneString = iAPIString + "=73";
                            break;
                        case "(UTC+07:00)":
                            timeZoneString = iAPIString + "=74";
                            break;
                        case "(UTC+08:00)":
                            timeZoneString = iAPIString + "=77";
                            break;
                        case "(UTC+09:00)":
                            timeZoneString = iAPIString + "=82";
                            break;
                        case "(UTC+09:30)":
                            timeZoneString = iAPIString + "=85";
                            break;
                        case "(UTC+10:00)":
                            timeZoneString = iAPIString + "=87";
                            break;
                        case "(UTC+11:00)":
                            timeZoneString = iAPIString + "=93";
                            break;
                        case "(UTC+12:00)":
                            timeZoneString = iAPIString + "=96";
                            break;
                        case "(UTC+13:00)":
                            timeZoneString = iAPIString + "=98";
                            break;
                        case "(UTC+14:00)":
                            timeZoneString = iAPIString + "=99999";
                            break;
                        default:
                            break;
                    } break;
                #endregion

                case IAPIType.iAPI3:
                    #region iAPI 3

                    // The iAPI3 table covers every iAPI2 label except (UTC+03:30). Entries
                    // containing commas add daylight-saving switch rules after the standard
                    // offset; for example, "(UTC+01:00)" gives "key=CET-1CEST,M3.5.0,M10.5.0/3".
                    switch (value)
                    {
                        case "(UTC-12:00)":
                            timeZoneString = iAPIString + "=GMT+12";
                            break;
                        case "(UTC-11:00)":
                            timeZoneString = iAPIString + "=GMT+11";
                            break;
                        case "(UTC-10:00)":
                            timeZoneString = iAPIString + "=GMT+10";
                            break;
                        case "(UTC-09:30)":
                            timeZoneString = iAPIString + "=MART9:30";
                            break;
                        case "(UTC-09:00)":
                            timeZoneString = iAPIString + "=GMT+9";
                            break;
                        case "(UTC-08:00)":
                            timeZoneString = iAPIString + "=PST8PDT,M3.2.0,M11.1.0";
                            break;
                        case "(UTC-07:00)":
                            timeZoneString = iAPIString + "=MST7MDT,M3.2.0,M11.1.0";
                            break;
                        case "(UTC-06:00)":
                            timeZoneString = iAPIString + "=CST6CDT,M3.2.0,M11.1.0";
                            break;
                        case "(UTC-05:00)":
                            timeZoneString = iAPIString + "=EST5EDT,M3.2.0,M11.1.0";
                            break;
                        case "(UTC-04:30)":
                            timeZoneString = iAPIString + "=VET4:30";
                            break;
                        case "(UTC-04:00)":
                            timeZoneString = iAPIString + "=AST4ADT,M3.2.0,M11.1.0";
                            break;
                        case "(UTC-03:30)":
                            timeZoneString = iAPIString + "=NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01";
                            break;
                        case "(UTC-03:00)":
                            timeZoneString = iAPIString + "=BRT3BRST,M10.3.0/0,M2.3.0/0";
                            break;
                        case "(UTC-02:00)":
                            timeZoneString = iAPIString + "=GMT+2";
                            break;
                        case "(UTC-01:00)":
                            timeZoneString = iAPIString + "=GMT+1";
                            break;
                        case "(UTC)":
                            timeZoneString = iAPIString + "=GMT0BST,M3.5.0/1,M10.5.0";
                            break;
                        case "(UTC+01:00)":
                            timeZoneString = iAPIString + "=CET-1CEST,M3.5.0,M10.5.0/3";
                            break;
                        case "(UTC+02:00)":
                            timeZoneString = iAPIString + "=EET-2EEST,M3.5.5/0,J305/0";
                            break;
                        case "(UTC+03:00)":
                            timeZoneString = iAPIString + "=GMT-3";
                            break;
                        case "(UTC+04:00)":
                            timeZoneString = iAPIString + "=MSK-4";
                            break;
                        case "(UTC+04:30)":
                            timeZoneString = iAPIString + "=AFT-4:30";
                            break;
                        case "(UTC+05:00)":
                            timeZoneString = iAPIString + "=GMT-5";
                            break;
                        case "(UTC+05:30)":
                            timeZoneString = iAPIString + "=IST-5:30";
                            break;
                        case "(UTC+05:45)":
                            timeZoneString = iAPIString + "=NPT-5:45";
                            break;
                        case "(UTC+06:00)":
                            timeZoneString = iAPIString + "=GMT-6";
                            break;
                        case "(UTC+06:30)":
                            timeZoneString = iAPIString + "=MMT-6:30";
                            break;
                        case "(UTC+07:00)":
                            timeZoneString = iAPIString + "=GMT-7";
                            break;
                        case "(UTC+08:00)":
                            timeZoneString = iAPIString + "=HKT-8";
                            break;
                        case "(UTC+08:45)":
                            timeZoneString = iAPIString + "=CWST-8:45";
                            break;
                        case "(UTC+09:00)":
                            timeZoneString = iAPIString + "=JST-9";
                            break;
                        case "(UTC+09:30)":
                            timeZoneString = iAPIString + "=CST-9:30CST,M10.1.0,M4.1.0/3";
                            break;
                        case "(UTC+10:00)":
                            timeZoneString = iAPIString + "=EST-10EST,M10.1.0,M4.1.0/3";
                            break;
                        case "(UTC+10:30)":
                            timeZoneString = iAPIString + "=LHST-10:30LHST-11,M10.1.0,M4.1.0";
                            break;
                        case "(UTC+11:00)":
                            timeZoneString = iAPIString + "=VLAT-11";
                            break;
                        case "(UTC+11:30)":
                            timeZoneString = iAPIString + "=NFT-11:30";
                            break;
                        case "(UTC+12:00)":
                            timeZoneString = iAPIString + "=NZST-12NZDT,M9.5.0,M4.1.0/3";
                            break;
                        case "(UTC+13:00)":
                            timeZoneString = iAPIString + "=GMT-13";
                            break;
                        case "(UTC+14:00)":
                            timeZoneString = iAPIString + "=GMT-14";
                            break;
                        default:
                            break;
                    } break;
                #endregion
                default:
                    break;
            }

            return timeZoneString;
        }

        /// <summary>
        /// Maps a request type, iAPI version and value to a full URL, choosing the CGI endpoint
        /// from the value's leading text. Only "UPDATE" and "READ" depend on the version. "CREATE"
        /// and "DELETE" always use the iAPI3 account endpoint, and any other request type yields an
        /// empty string. Example: UPDATE with iAPI3 and the value "Network.IPv6.Enabled=0" gives
        /// scheme + address + "/iAPI/element.cgi?action=Update&amp;Network.IPv6.Enabled=0".
        /// </summary>
        private string CreateUri(CommunicationType protocol, IAPIType iAPIVersion, string ipAddress, string iAPIValue, string requestType, string username, string password)
        {
            string uri = "";
            string communicationType = "http://";
            if (protocol == CommunicationType.Https)
            {
                communicationType = "https://";
            }

            if (requestType == "UPDATE")
            {
                switch (iAPIVersion)
                {
                    case IAPIType.iAPI2:
                        #region iAPI2
                        // Substring(0, 4) throws for values shorter than four characters, and
                        // CreateHttpWebRequest catches that and returns null. The comparisons are
                        // case-sensitive, so a value starting "Hour" goes to param.cgi rather than
                        // date.cgi.
                        if (iAPIValue.Substring(0, 4).Equals("hour") || iAPIValue.Substring(0, 4).Equals("year"))
                        {
                            // -- locale
                            uri = communicationType + ipAddress + "/cgi-bin/admin/date.cgi?action=set&" + iAPIValue;
                        }
                        else if (iAPIValue.Substring(0, 4) == "user")
                        {
                            // -- users
                            uri = communicationType + ipAddress + "/cgi-bin/admin/pwdgrp.cgi?action=update&" + iAPIValue;
                        }
                        else
                        {
                            // -- system and onvif
                            uri = communicationType + ipAddress + "/cgi-bin/admin/param.cgi?action=update&" + iAPIValue;
                        }

                        break;
                    #endregion
                    case IAPIType.iAPI3:
                        #region iAPI3
                        // This branch has the same four-character requirement. The tests run in
                        // order, so a value starting with "user" goes to acctmgmt.cgi even if it
                        // also mentions AutoFocus.
                        if (iAPIValue.Substring(0, 4) == "user")
                        {
                            // -- users
                            uri = communicationType + ipAddress + "/iAPI/acctmgmt.cgi?action=Update&" + iAPIValue;
                        }
                        else if (iAPIValue.Contains("AutoFocus"))
                        {
                            // -- focus
                            uri = communicationType + ipAddress + "/iAPI/ptzfi.cgi?action=" + iAPIValue;
                        }
                        else if (iAPIValue == "/iAPI/reboot.cgi?")
                        {
                            // -- reboot
                            uri = communicationType + ipAddress + "/iAPI/reboot.cgi?";
                        }
                        else if (iAPIValue.Contains("php/doAjax.php?script"))
                        {
                            string usernameAndPassword = username + ":" + password + "@";
                            uri = communicationType + usernameAndPassword + ipAddress + "/" + iAPIValue;
                        }
                        else
                        {
                            // -- default uri for updating iAPI3
                            uri = communicationType + ipAddress + "/iAPI/element.cgi?action=Update&" + iAPIValue;
                        }
                        break;
                        #endregion
                }
            }
            else if (requestType == "READ")
            {
                switch (iAPIVersion)
                {
                    case IAPIType.iAPI2:
                        #region iAPI2

                        // Values carrying this marker already hold host and query, so only the
                        // scheme is prefixed. "Time" and "Date" expand to fixed Time groups, and
                        // anything else becomes a param.cgi group listing.
                        if (iAPIValue.Contains("=ImageSource.Device.ICR."))
                        {
                            uri = communicationType + iAPIValue;
                        }
                        else if (iAPIValue == "Time")
                        {
                            uri = communicationType + ipAddress + "/cgi-bin/admin/param.cgi?action=list&group=Time.ServerTime";
                        }
                        else if (iAPIValue == "Date")
                        {
                            uri = communicationType + ipAddress + "/cgi-bin/admin/param.cgi?action=list&group=Time.ServerDate";
                        }
                        else
                        {
                            uri = communicationType + ipAddress + "/cgi-bin/admin/param.cgi?action=list&group=" + iAPIValue;
                        }

                        break;
                    #endregion
                    case IAPIType.iAPI3:
                        #region iAPI3

                        // As in iAPI2, values carrying the DayNight, ServerTime or ServerDate
                        // markers are complete host-plus-query strings and get only the scheme.
                        // The fixed keywords map to their own endpoints. Any other value is read
                        // as an element.cgi group; for example, "System.Version.iAPI" becomes
                        // "/iAPI/element.cgi?action=read&group=System.Version.iAPI".
                        if (iAPIValue.Contains("=ImageSource.Device.DayNight."))
                        {
                            uri = communicationType + iAPIValue;
                        }
                        else if (iAPIValue.Contains("=Time.ServerTime.") ||  iAPIValue.Contains("=Time.ServerDate."))
                        {
                            uri = communicationType + iAPIValue;
                        }
                        else if (iAPIValue == "DevStatus")
                        {
                            //Storage
                            uri = communicationType + ipAddress + "/iAPI/storage.cgi?action=DevStatus";
                        }
                        else if (iAPIValue == "licenseStatus")
                        {
                            //License
                            uri = communicationType + ipAddress + "/iAPI/license.cgi?action=Status";
                        }
                        else if (iAPIValue == "supportedDevices")
                        {
                            //License explain cmd
                            uri = communicationType + ipAddress + "/iAPI/license.cgi?action=Explain";
                        }
                        else if (iAPIValue == "analyticsCMD")
                        {
                            //Analytics
                            uri = communicationType + ipAddress + "/iAPI/analytics.cgi?action=Explain";
                        }
                        else if (iAPIValue.Contains("php/doAjax.php?script"))
                        {
                            string usernameAndPassword = username + ":" + password + "@";
                            uri = communicationType + usernameAndPassword + ipAddress + "/" + iAPIValue + "=irComp&data=\\{%22op%22:%22get%22,%22val%22:%220%22\\}";
                        }
                        else
                        {
                            uri = communicationType + ipAddress + "/iAPI/element.cgi?action=read&group=" + iAPIValue;
                        }


                        break;
                        #endregion
                }
            }
            else if (requestType == "CREATE")
            {
                //Create user accounts in device
                uri = communicationType + ipAddress + "/iAPI/acctmgmt.cgi?action=Create&" + iAPIValue;
            }
            else if (requestType == "DELETE")
            {
                //Delete user accounts in device
                uri = communicationType + ipAddress + "/iAPI/acctmgmt.cgi?action=Delete&" + iAPIValue;
            }

            return uri;
        }

        /// <summary>
        /// Picks the authentication scheme. A stored, known Authentication always wins. When it is
        /// Unknown, hardware IDs accepted by IsFlexCamera or IsInsightCamera get Digest, and
        /// everything else gets Basic. The scheme and timeout then go to GetHttpWebRequest, which
        /// builds the request.
        /// </summary>
        private HttpWebRequest QueryType(Device device, string uri, string username, string password, string targetNIC, int timeout = 8000)
        {
            Authentication authType = Authentication.Basic;
            if (device.Authentication == Authentication.Unknown)
            {
                if (IsFlexCamera(device.HardwareID) || IsInsightCamera(device.HardwareID))
                {
                    authType = Authentication.Digest;
                }
            }
            else
            {
                authType = device.Authentication;
            }

            return GetHttpWebRequest(authType, username, password, uri, targetNIC, timeout);
        }

        /// <summary>
        /// iAPIDevice variant, keyed on ProductCode. forceDigestAuth adds Digest for devices whose
        /// Authentication is Unknown, but it cannot override a stored Basic.
        /// </summary>
        private HttpWebRequest QueryType(iAPIDevice device, string uri, string username, string password, string targetNIC, bool forceDigestAuth, int timeout = 8000)
        {
            Authentication authType = Authentication.Basic;
            if (device.Authentication == Authentication.Unknown)
            {
                if ((IsFlexCamera(device.ProductCode) || IsInsightCamera(device.ProductCode)) || forceDigestAuth)
                {
                    authType = Authentication.Digest;
                }
            }
            else
            {
                authType = device.Authentication;
            }

            return GetHttpWebRequest(authType, username, password, uri, targetNIC, timeout);
        }

        /// <summary>
        /// Basic sets the Authorization header eagerly, as the base64 of the ASCII bytes of
        /// username:password, and applies the timeout. Digest registers the credentials for this
        /// URI in a CredentialCache and lets HttpWebRequest answer the server's challenge. The
        /// Digest branch sets neither Method nor Timeout, so the request keeps HttpWebRequest's
        /// defaults of GET and 100000 ms.
        /// </summary>
        private HttpWebRequest GetHttpWebRequest(Authentication auth, string username, string password, string uri, string targetNIC, int timeout = 8000)
        {
            HttpWebRequest webRequest = TORLEVO.Enterprise.NetUtilities.CreateFocusedWebRequest(targetNIC, uri);

            if (auth == Authentication.Basic) //Default is Basic Authentication
            {
                string credentialBase64Encoded = (Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password)));

                webRequest.Method = "GET";
                webRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentialBase64Encoded);
                webRequest.Timeout = timeout;
            }
            else // Digest Authentication
            {
                Uri webUri = new Uri(uri);

                NetworkCredential myNetworkCredential = new NetworkCredential(username, password);
                CredentialCache myCredentialCache = new CredentialCache();
                // The credentials are keyed on the full request URI and the Digest scheme, so they
                // are offered only for this URI and only when the server challenges with Digest.
                myCredentialCache.Add(webUri, "Digest", myNetworkCredential);

                // PreAuthenticate lets later requests to the same URI send the Authorization
                // header without waiting for a challenge; the first request still goes through the
                // 401 round trip.
                webRequest.PreAuthenticate = true;
                webRequest.Credentials = myCredentialCache;
            }

            return webRequest;
        }

        /// <summary>
        /// Exact, case-sensitive membership test. Each model appears both with and without a
        /// trailing "a", and a null code falls through to false.
        /// </summary>
        private bool IsFlexCamera(string productCode)
        {
            switch (productCode)
            {
                case "ADCi600F-X002":
                case "ADCi600F-X002a":
                case "ADCi600F-B521":
                case "ADCi600F-B521a":
                case "ADCi600F-D111":
                case "ADCi600F-D111a":
                case "ADCi600F-D021":
                case "ADCi600F-D021a":
                case "ADCi800F-D111":
                case "ADCi800F-D111a":
                case "ADCi800F-X002":
                case "ADCi800F-X002a":
                case "ADCi800F-B521":
                case "ADCi800F-B521a":
                case "ADCi800F-D021":
                case "ADCi800F-D021a":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same exact-match test, against a one-entry list.
        /// </summary>
        private bool IsInsightCamera(string productCode)
        {
            switch (productCode)
            {
                case "II-AN00INT01":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Formats the device address for use with a port. An address with more than two
        /// colon-separated parts is treated as an IPv6 literal: any "%" zone suffix is dropped, and
        /// the rest is wrapped in brackets with ":80" appended. IPv4 addresses, host names and
        /// host:port strings have at most two parts and are returned unchanged. A null address
        /// throws from Split, which is outside the try.
        /// </summary>
        public string ValidateIPAddress(Device device)
        {
            string renderableIP = "";

            string rawIPAddress = device.IpAddress;
            string formattedIPAddress = "[{0}]:80";

            if (rawIPAddress.Split(':').Length > 2)
            {
                try
                {
                    string ipAddress = device.IpAddress;
                    if (ipAddress.Contains("%"))
                    {
                        int dotIndex = ipAddress.IndexOf("%");
                        renderableIP = string.Format(formattedIPAddress, ipAddress.Substring(0, dotIndex));
                    }
                    else
                    {
                        renderableIP = string.Format(formattedIPAddress, device.IpAddress);
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write("Exception Error: " + ex.ToString());
                }


            }
            else
                renderableIP = rawIPAddress;

            return renderableIP;
        }

        /// <summary>
        /// Parses a read-back line of the form "System.Version.iAPI=x.y.z" into the device's
        /// SpecificIAPIVer. Longer versions are tested first because Contains also matches
        /// prefixes: "=3.4.2" would satisfy the "3.4" and "3" tests as well. "3.0" and a bare "3"
        /// both map to Version3. A line with no recognised version leaves SpecificIAPIVer
        /// unchanged.
        /// </summary>
        public void SetSpecificIAPIVersion(string value, Device dev)
        {
            try
            {
                string versionString = "System.Version.iAPI=";

                if (value.Contains(versionString + "3.4.4"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_4_4;
                }
                else if (value.Contains(versionString + "3.4.3"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_4_3;
                }
                else if (value.Contains(versionString + "3.4.2"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_4_2;
                }
                else if (value.Contains(versionString + "3.4.1"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_4_1;
                }
                else if (value.Contains(versionString + "3.4"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_4;
                }
                else if (value.Contains(versionString + "3.3.2"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_3_2;
                }
                else if (value.Contains(versionString + "3.3.1"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_3_1;
                }
                else if (value.Contains(versionString + "3.3"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3_3;
                }
                else if (value.Contains(versionString + "3.0"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3;
                }
                else if (value.Contains(versionString + "3"))
                {
                    dev.SpecificIAPIVer = SpecificIAPIVersion.Version3;
                }

                // Substring from the prefix length assumes the value starts with the prefix; for
                // "System.Version.iAPI=3.4.1" the stored text is "3.4.1".
                if (value.Contains(versionString) &&
                    value.Length > versionString.Length)
                {
                    dev.IAPIVersionStrFormat = value.Substring(versionString.Length);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// A password passes when it has at least eight characters and at least three of four
        /// classes: upper-case ASCII letter, lower-case ASCII letter, digit, and one of the listed
        /// punctuation marks. Each class counts once, however many matches it has. Example:
        /// "abcdEF12" scores three and passes, "abcdefgh" scores one and fails, and "Ab1!" fails on
        /// length before any class is tested.
        /// </summary>
        private bool isEnhancedPasswordCriteriaMet(string proposedPassword)
        {
            // first check is to make sure we are at least 8 chars
            int totalValidRegEx = 0;
            string upperRegEx = "[A-Z]+";
            string lowerRegEx = "[a-z]+";
            string numberRegEx = "[0-9]+";
            // Character class of the accepted special characters. Space, '&', '*', '.', ';', '=',
            // '<', '>', '"' and '|' are not in it, so they add nothing to the count.
            string specialRegEx = "([@%+\\\\/'!#$^?:,(){}[\\]~\\-_`])+";

            // Length is read without a null check, so a null password throws
            // NullReferenceException here.
            if (proposedPassword.Length < 8)
            {
                return false; // password needs to be at least 8 chars
            }
            // has upper case letters
            if (Regex.IsMatch(proposedPassword, upperRegEx))
            {
                totalValidRegEx++;
            }
            // has lower case letters
            if (Regex.IsMatch(proposedPassword, lowerRegEx))
            {
                totalValidRegEx++;
            }
            // has at least one number
            if (Regex.IsMatch(proposedPassword, numberRegEx))
            {
                totalValidRegEx++;
            }
            // has special characters
            if (Regex.IsMatch(proposedPassword, specialRegEx))
            {
                totalValidRegEx++;
            }
            if (totalValidRegEx >= 3) // 3 of 4 give us a good password!
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Probes the device at uri with device.Username and the given password, using the 3000 ms
        /// short timeout, and reports through the out flags what kind of failure occurred. Only the
        /// first body line is read: a line containing "Error" gives false, and exactly "OK" forces
        /// true. From the exception text it sets isAlreadySetToHttps on an SSL/TLS failure and
        /// isOfflineCamera on a refused connection.
        /// </summary>
        public bool CreateWebRequest(Device device, string uri, string password, bool isUsedForPing, out bool isAlreadySetToHttps, out bool isOfflineCamera)
        {
            bool success = true;
            string result = "";
            isAlreadySetToHttps = false;
            isOfflineCamera = false;
            HttpWebResponse webResp = null;

            try
            {
                string subnetIpAddress = device.SubnetIpAddress;

                // The request comes from the private CreateFocusedWebRequest below, which chooses
                // Basic or Digest from the hardware ID alone and ignores device.Authentication.
                webResp = (HttpWebResponse)CreateFocusedWebRequest(device, uri, device.Username, password, subnetIpAddress, TIMEOUT_LENGTH_SHORT).GetResponse();
                if (webResp != null)
                {
                    using (Stream webResponse = webResp.GetResponseStream())
                    {
                        if (webResponse.CanRead)
                        {
                            StreamReader responseReader = new StreamReader(webResponse, Encoding.UTF8);
                            result = responseReader.ReadLine();

                            if (string.IsNullOrEmpty(result))
                            {
                                success = true;
                            }
                            if (result != null && result.Contains("Error"))
                            {
                                success = false;
                            }

                            responseReader.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // These are substring tests on the runtime's exception wording, so both flags can
                // be set by one exception, and a change in that wording changes which flags are
                // set.
                if (ex.Message.ToString().Contains(ERROR_SSL_TLS))
                {
                    isAlreadySetToHttps = true;
                }
                // Mono words a refused connection "Error: ConnectFailure (...)", not ERROR_OFFLINE_CAMERA
                if (ex.Message.ToString().Contains(ERROR_OFFLINE_CAMERA) || (ex as WebException)?.Status == WebExceptionStatus.ConnectFailure)
                {
                    isOfflineCamera = true;
                }

                // For a ping, a "401" anywhere in the message or a closed connection still means
                // the device answered, so it counts as success; in every other case an exception
                // means failure.
                if (isUsedForPing &&
                    (ex.Message.ToString().Contains(ERROR_401_IAPI3) || ex.Message.ToString().Contains(ERROR_CLOSED_CONNECTION)))
                {
                    success = true;
                }
                else
                {
                    success = false;
                }
            }
            finally
            {
                // Closing in finally returns the connection even when reading the body threw after
                // GetResponse had succeeded.
                if (webResp != null)
                {
                    webResp.Close();
                }
            }

            // This runs after the catch. result keeps whatever was read before any failure, so it
            // can only be "OK" when the first line was read.
            if (result != null && result.Equals("OK"))
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Same shape as GetHttpWebRequest, but the scheme comes from the hardware ID alone. Codes
        /// accepted by IsFlexCamera get Digest, and everything else, including codes accepted by
        /// IsInsightCamera, gets Basic with the given timeout.
        /// </summary>
        private HttpWebRequest CreateFocusedWebRequest(Device device, string uri, string username, string password, string targetNIC, int timeout)
        {
            HttpWebRequest webRequest = TORLEVO.Enterprise.NetUtilities.CreateFocusedWebRequest(targetNIC, uri);

            if (!IsFlexCamera(device.HardwareID))
            {
                string credentialBase64Encoded = (Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password)));

                webRequest.Method = "GET";
                webRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentialBase64Encoded);
                webRequest.Timeout = timeout;
            }
            else
            {
                Uri webUri = new Uri(uri);

                NetworkCredential myNetworkCredential = new NetworkCredential(username, password);
                CredentialCache myCredentialCache = new CredentialCache();
                myCredentialCache.Add(webUri, "Digest", myNetworkCredential);

                webRequest.PreAuthenticate = true;
                webRequest.Credentials = myCredentialCache;
            }

            return webRequest;
        }

        #endregion

        /// <summary>
        /// Assembles an iAPI URI from enum-selected pieces: scheme, host, CGI path, action prefix
        /// and the joined iAPI values. Every piece is fixed in the constructor, and GetUri only
        /// concatenates them. For non-iAPI3 targets the CGI path and action are always the iAPI2
        /// param.cgi list form, whatever cgiType and actionType say.
        /// </summary>
        public class IAPIHelper
        {
            /// <summary>
            /// Set once by the constructor and concatenated by GetUri in field order: scheme, host,
            /// CGI path, action, values.
            /// </summary>
            private string _communicationType = string.Empty;

            private string _ipAddress = string.Empty;

            private string _cgi = string.Empty;

            private string _action = string.Empty;

            private string _iAPI = string.Empty;

            /// <summary>
            /// Defaults to true. When false, SetCgiType and SetActionType ignore their enum
            /// arguments.
            /// </summary>
            private bool _isIAPI3 = true;

            /// <summary>
            /// _isIAPI3 is assigned first because SetCgiType and SetActionType branch on it; if it
            /// were assigned after them, the default true would be used. A null ipAddress throws
            /// from GetIpAddress's Contains call.
            /// </summary>
            public IAPIHelper(CommunicationType communicationType, CgiType cgiType, ActionType actionType, string ipAddress, string[] iAPIs, bool isIAPI3 = true)
            {
                _isIAPI3 = isIAPI3;

                SetCommunicationType(communicationType);
                SetCgiType(cgiType);
                SetActionType(actionType);
                SetIAPI(iAPIs, actionType);

                _ipAddress = GetIpAddress(ipAddress);
            }

            private string GetIpAddress(string ipAddress)
            {
                // Any colon is taken to mean an IPv6 literal, which is bracketed so that the URI
                // parser does not read its colons as a port separator. A "%" zone suffix is kept
                // as it is.
                if (ipAddress.Contains(":"))
                {
                    ipAddress = "[" + ipAddress + "]";
                }
                return ipAddress;
            }

            private void SetCommunicationType(CommunicationType communicationType)
            {
                switch (communicationType)
                {
                    case CommunicationType.Http:
                        _communicationType = "http://";
                        break;
                    case CommunicationType.Https:
                        _communicationType = "https://";
                        break;
                    default:
                        break;
                }
            }

            private void SetCgiType(CgiType cgiType)
            {
                if (_isIAPI3)
                {
                    switch (cgiType)
                    {
                        case CgiType.Acctmgmt:
                            _cgi = "/iAPI/acctmgmt.cgi?";
                            break;
                        case CgiType.Analytics:
                            _cgi = "/iAPI/analytics.cgi?";
                            break;
                        case CgiType.Element:
                            _cgi = "/iAPI/element.cgi?";
                            break;
                        case CgiType.License:
                            _cgi = "/iAPI/license.cgi?";
                            break;
                        case CgiType.Ptzfi:
                            _cgi = "/iAPI/ptzfi.cgi?";
                            break;
                        case CgiType.Storage:
                            _cgi = "/iAPI/storage.cgi?";
                            break;
                        case CgiType.FwUpgrade:
                            _cgi = "/iAPI/firmwareupgrade.cgi?";
                            break;
                        case CgiType.Config:
                            _cgi = "/iAPI/config.cgi?";
                            break;
                        case CgiType.Reboot:
                            _cgi = "/iAPI/reboot.cgi?";
                            break;
                        case CgiType.None:
                            _cgi = string.Empty;
                            break;
                    }
                }
                else
                {
                    _cgi = "/cgi-bin/admin/param.cgi?";
                }
            }

            /// <summary>
            /// Read ends in "group=", so the first value is appended as a group name. Update,
            /// Create and Delete end in "&amp;", ready for key=value pairs. Upload, Explain and
            /// Status end without a separator, so any value is joined directly onto the action
            /// text.
            /// </summary>
            private void SetActionType(ActionType actionType)
            {
                if (_isIAPI3)
                {
                    switch (actionType)
                    {
                        case ActionType.Create:
                            _action = "action=create&";
                            break;
                        case ActionType.Delete:
                            _action = "action=delete&";
                            break;
                        case ActionType.Read:
                            _action = "action=read&group=";
                            break;
                        case ActionType.Update:
                            _action = "action=update&";
                            break;
                        case ActionType.Upload:
                            _action = "action=upload";
                            break;
                        case ActionType.Explain:
                            _action = "action=Explain";
                            break;
                        case ActionType.Status:
                            _action = "action=Status";
                            break;
                        case ActionType.None:
                            _action = string.Empty;
                            break;
                    }
                }
                else
                {
                    _action = "action=list&group=";
                }
            }

            /// <summary>
            /// Joins the values with a separator that depends on the action: "&amp;" for Update,
            /// "&amp;group=" for Read, and nothing otherwise. Example: Read with
            /// {"System.Version.iAPI", "System.CameraTitle"} gives
            /// "System.Version.iAPI&amp;group=System.CameraTitle", which after the action prefix
            /// reads action=read&amp;group=System.Version.iAPI&amp;group=System.CameraTitle. A null
            /// or empty array leaves _iAPI empty.
            /// </summary>
            private void SetIAPI(string[] iAPIs, ActionType actionType)
            {
                string iAPI = string.Empty;

                try
                {
                    if (iAPIs != null && iAPIs.Length > 0)
                    {
                        for (int i = 0; i < iAPIs.Length; i++)
                        {
                            iAPI += iAPIs[i];

                            // The second condition alone already excludes a one-element array.
                            // Together they add a separator between items but never after the last
                            // one.
                            if (iAPIs.Length != 1 && iAPIs.Length != (i + 1))
                            {
                                if (actionType == ActionType.Update)
                                {
                                    iAPI += "&";
                                }
                                else if (actionType == ActionType.Read)
                                {
                                    iAPI += "&group=";
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[SetIAPI] Exception Error: " + ex.Message.ToString());
                    iAPI = string.Empty;
                }

                _iAPI = iAPI;
            }

            /// <summary>
            /// true returns only the path and query, which is the form used as the uri field of a
            /// Digest header; false prefixes scheme and host for sending the actual request.
            /// </summary>
            public string GetUri(bool getUriHeader = false)
            {
                if (getUriHeader)
                {
                    return _cgi + _action + _iAPI;
                }
                else
                {
                    return _communicationType + _ipAddress + _cgi + _action + _iAPI;
                }
            }

            public string GetiAPIValue()
            {
                return _iAPI;
            }
        }

        /// <summary>
        /// Performs Digest authentication by hand. An unauthenticated first request draws a 401
        /// challenge, realm, nonce and qop are parsed from WWW-Authenticate, and a second request
        /// carries a header built by GenerateDigestHeader. The instance keeps the full URI for
        /// sending and the path-and-query form for the header, and the Update methods keep the two
        /// in step. Headers are counted in _nc across the instance's lifetime.
        /// </summary>
        public class CustomDigestAuth
        {
            #region Constants

            private const string ERROR_OFFLINE_CAMERA = "Unable to connect to the remote server";
            private const string InvalidFirmwareText = "Firmware file is not correct";
            private const Int32 ERROR_CODE_INVALID_FIRMWARE = 3;
            /// <summary>
            /// Milliseconds allowed for reading the device's reply after the upload has been
            /// written.
            /// </summary>
            private const Int32 ReadResponseTimeoutOnUpgrade = 120000;

            #endregion

            #region Private data members

            /// <summary>
            /// Nonce count sent as nc in each Digest header. It starts at 0 and
            /// GenerateDigestHeader increments it before use, so the first header carries 00000001.
            /// None of the Update methods reset it.
            /// </summary>
            private Int32 _nc;
            private string[] _iAPIs;
            private CommunicationType _communicationType;
            private string _ipAddress = string.Empty;
            private string _fullUri = string.Empty;
            /// <summary>
            /// Path and query only, with no scheme or host. It is both the uri field of the Digest
            /// header and part of HA2, so it must always describe the same target as _fullUri.
            /// </summary>
            private string _digestHeaderUri = string.Empty;
            private CgiType _cgiType = CgiType.Element;
            private ActionType _actionType = ActionType.Read;

            #endregion

            #region Constructors

            /// <summary>
            /// Builds both URIs through IAPIHelper in iAPI3 form. For an HTTPS-only device it also
            /// sets ServicePointManager.SecurityProtocol to TLS 1.2; that static setting applies to
            /// every later connection in the process, not just this device.
            /// </summary>
            public CustomDigestAuth(CgiType cgiType, ActionType actionType, Device device, string[] iAPIs = null)
            {
                CommunicationType protocol = CommunicationType.Http;

                if (device.IsHttpsOnly)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    protocol = CommunicationType.Https;
                }

                IAPIHelper iAPIHelper = new IAPIHelper(protocol, cgiType, actionType, device.IpAddress, iAPIs, true);

                _fullUri = iAPIHelper.GetUri(false);
                _digestHeaderUri = iAPIHelper.GetUri(true);
                _ipAddress = device.IpAddress;
                _communicationType = protocol;
                _cgiType = cgiType;
                _actionType = actionType;
                _iAPIs = iAPIs;
                _nc = 0;
            }

            /// <summary>
            /// iAPIDevice counterpart: it switches the scheme to HTTPS but leaves
            /// ServicePointManager.SecurityProtocol untouched.
            /// </summary>
            public CustomDigestAuth(CgiType cgiType, ActionType actionType, iAPIDevice device, string[] iAPIs = null)
            {
                CommunicationType protocol = CommunicationType.Http;
                if (device.IsHttpsOnly)
                {
                    protocol = CommunicationType.Https;
                }

                IAPIHelper iAPIHelper = new IAPIHelper(protocol, cgiType, actionType, device.IPAddress, iAPIs, true);

                _fullUri = iAPIHelper.GetUri(false);
                _digestHeaderUri = iAPIHelper.GetUri(true);
                _ipAddress = device.IPAddress;
                _communicationType = protocol;
                _cgiType = cgiType;
                _actionType = actionType;
                _iAPIs = iAPIs;
                _nc = 0;
            }

            /// <summary>
            /// Any value other than Https falls back to Http. Both URIs are rebuilt so that the
            /// next request and its Digest header agree.
            /// </summary>
            public void UpdateHttpProtocol(CommunicationType protocol)
            {
                if (protocol == CommunicationType.Https)
                {
                    _communicationType = CommunicationType.Https;
                }
                else
                {
                    _communicationType = CommunicationType.Http;
                }

                IAPIHelper iAPIHelper = new IAPIHelper(_communicationType, _cgiType, _actionType, _ipAddress, _iAPIs, true);
                _fullUri = iAPIHelper.GetUri(false);
                _digestHeaderUri = iAPIHelper.GetUri(true);
            }

            /// <summary>
            /// Replacing the values rebuilds both URIs but keeps _nc, so the nonce count carries on
            /// across requests.
            /// </summary>
            public void UpdateIAPIValue(string[] iAPIs)
            {
                _iAPIs = iAPIs;
                UpdateUri();
            }

            public void UpdateCgiType(CgiType cgiType)
            {
                _cgiType = cgiType;
                UpdateUri();
            }

            /// <summary>
            /// Shared rebuild for the Update setters. It re-reads every stored piece each time, so
            /// the setters can be called in any order.
            /// </summary>
            private void UpdateUri()
            {
                IAPIHelper iAPIHelper = new IAPIHelper(_communicationType, _cgiType, _actionType, _ipAddress, _iAPIs, true);
                _fullUri = iAPIHelper.GetUri(false);
                _digestHeaderUri = iAPIHelper.GetUri(true);
            }

            public void UpdateActionType(ActionType actionType)
            {
                _actionType = actionType;
                UpdateUri();
            }
            #endregion

            #region Methods

            /// <summary>
            /// Sends an unauthenticated GET with a 1000 ms timeout and reads the scheme from the
            /// 401 challenge: a WWW-Authenticate header containing "Basic" gives Basic, and any
            /// other header gives Digest. A 502 reply sets is502Error, and a failure with no
            /// response at all, such as a timeout or refused connection, sets tryAgain. Every other
            /// outcome, including a successful unauthenticated reply, returns Unknown. tryIAPI2
            /// switches the probe to System.CameraTitle on the iAPI2 param.cgi path.
            /// </summary>
            public AuthType GetAuthenticationType(out bool tryAgain, out bool is502Error, bool tryIAPI2 = false)
            {
                tryAgain = false;
                is502Error = false;

                try
                {
                    string[] iAPIs = new string[1];
                    if (!tryIAPI2)
                    {
                        iAPIs[0] = "System.Version.iAPI";
                    }
                    else
                    {
                        iAPIs[0] = "System.CameraTitle";
                    }

                    // !tryIAPI2 is passed as isIAPI3, so the stored CGI and action types only
                    // shape the iAPI3 probe.
                    IAPIHelper iAPIHelper = new IAPIHelper(_communicationType, _cgiType, _actionType, _ipAddress, iAPIs, !tryIAPI2);
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(iAPIHelper.GetUri(false)));
                    request.Timeout = 1000;

                    HttpWebResponse res = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException wex)
                {
                    if (wex.Response != null)
                    {
                        HttpStatusCode status = ((HttpWebResponse)wex.Response).StatusCode;

                        if (status == HttpStatusCode.Unauthorized)
                        {
                            if (wex.Response.Headers["WWW-Authenticate"].Contains("Basic"))
                                return AuthType.Basic;
                            else
                                return AuthType.Digest;
                        }
                        else if (status == HttpStatusCode.BadGateway)
                        {
                            is502Error = true;
                        }
                    }
                    else
                    {
                        tryAgain = true;
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message.ToString() != string.Empty)
                    {
                        Trace.WriteLine("Got an error at GetAuthenticationType. Error: " + ex.Message.ToString());
                    }
                }

                return AuthType.Unknown;
            }

            /// <summary>
            /// Returns the body of a Digest-authenticated GET, or null. The first GET, with a 1000
            /// ms timeout, exists only to obtain the 401 challenge; if it succeeds, or fails
            /// without a 401, there is no header and nothing more is sent. The second GET keeps the
            /// default timeout. A body containing "error" in any letter case also yields null.
            /// </summary>
            public string CreateCustomGetDigestHttpReq(string username, string password)
            {
                bool webResponse = false;
                string wwwHeader = string.Empty;
                string result = string.Empty;

                try
                {
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(_fullUri));
                    request.Timeout = 1000;

                    HttpWebResponse res = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException wex)
                {
                    if (wex.Response != null)
                    {
                        HttpStatusCode status = ((HttpWebResponse)wex.Response).StatusCode;

                        if (status == HttpStatusCode.Unauthorized)
                        {
                            // A 401 without a WWW-Authenticate header leaves wwwHeader null, which
                            // the next block treats the same as an empty header.
                            wwwHeader = wex.Response.Headers["WWW-Authenticate"];
                        }
                    }
                }

                try
                {
                    if (wwwHeader != null && wwwHeader != string.Empty)
                    {
                        string realm = GetAuthHeaderValue("realm", wwwHeader);
                        string nonce = GetAuthHeaderValue("nonce", wwwHeader);
                        string qop = GetAuthHeaderValue("qop", wwwHeader);

                        // The request proceeds if any one field was found. A missing field stays
                        // null, and string.Format writes it into the header as empty text.
                        if (realm != null || nonce != null || qop != null)
                        {
                            Uri uri = new Uri(_fullUri);

                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(_fullUri);

                            request.Method = "GET";
                            // The header is built for GET, matching this request's method, because
                            // the method is part of HA2.
                            request.Headers.Add(HttpRequestHeader.Authorization, GenerateDigestHeader(true, username, password, nonce, realm, qop));

                            HttpWebResponse res = (HttpWebResponse)request.GetResponse();

                            if (res != null)
                            {
                                using (Stream webStream = res.GetResponseStream())
                                {
                                    if (webStream.CanRead)
                                    {
                                        StreamReader responseReader = new StreamReader(webStream, Encoding.UTF8);
                                        result = responseReader.ReadToEnd();
                                        webResponse = true; // finally got the device's details

                                        if (null != result && result.Length > 0 && result.ToLower().IndexOf("error") != -1)
                                        {
                                            webResponse = false;
                                        }

                                        responseReader.Close();
                                    }
                                }

                                res.Close();
                            }
                        }
                    }
                }
                catch (WebException ex)
                {
                    webResponse = false;
                    Trace.WriteLine("CreateCustomDigestHttpReq() - Exception Error: " + ex.Message.ToString());
                }

                if (webResponse)
                {
                    return result;
                }

                return null;
            }

            /// <summary>
            /// Uploads a file by Digest-authenticated multipart POST. It returns 0 on success, 3
            /// when the device's first reply line contains the invalid-firmware text, and 1
            /// otherwise; message holds the reply line or a default resource text. The first POST
            /// sends only the part headers without the file, so the device answers with its
            /// challenge. The second POST carries the whole file, read into memory.
            /// </summary>
            public Int32 CreateCustomPostDigestHttpReq(string username, string password, string filePath, out string message, bool isConfigFile = false)
            {
                string wwwHeader = string.Empty;
                string result = string.Empty;
                HttpWebResponse response = null;
                HttpWebResponse streamResponse = null;
                Int32 returnCode = 1;
                message = Properties.Resources.FIRMWARE_UPGRADE_DEFAULT_FAILURE;

                try
                {
                    string boundaryConstantForFirstRequest = Guid.NewGuid().ToString().Replace("-", "");
                    
                    HttpWebRequest firstRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(_fullUri));
                    firstRequest.Method = "POST";
                    firstRequest.KeepAlive = true;
                    firstRequest.ContentType = "multipart/form-data; boundary=" + boundaryConstantForFirstRequest;

                    string unknownBoundaryString = Guid.NewGuid().ToString().Replace("-", "");

                    ASCIIEncoding encoding = new ASCIIEncoding();

                    string initialBoundary = "\r\n--" + unknownBoundaryString + "\r\n";
                    byte[] initialBoundaryByteArray = encoding.GetBytes(initialBoundary);

                    string content = string.Format(
                        "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n",
                        "0", Path.GetFileName(filePath));
                    byte[] contentByteArray = encoding.GetBytes(content);

                    string contentType = "Content-Type: multipart/form-data\r\n\r\n";
                    byte[] contentTypeByteArray = encoding.GetBytes(contentType);

                    // ContentLength must equal exactly the bytes written below: the boundary line,
                    // the disposition line and the content-type line.
                    Int64 totalfirstRequestContentLength =
                        initialBoundaryByteArray.Length
                        + contentByteArray.Length
                        + contentTypeByteArray.Length;

                    firstRequest.ContentLength = totalfirstRequestContentLength;

                    using (Stream stream = firstRequest.GetRequestStream())
                    {
                        stream.Write(initialBoundaryByteArray, 0, initialBoundaryByteArray.Length);
                        stream.Write(contentByteArray, 0, contentByteArray.Length);
                        stream.Write(contentTypeByteArray, 0, contentTypeByteArray.Length);
                        stream.Close();
                    }

                    response = (HttpWebResponse)firstRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    if (ex.Response != null)
                    {
                        HttpStatusCode status = ((HttpWebResponse)ex.Response).StatusCode;

                        if (status == HttpStatusCode.Unauthorized)
                        {
                            wwwHeader = ex.Response.Headers["WWW-Authenticate"];
                        }
                    }
                }
                finally
                {
                    if (response != null) response.Close();
                }

                try
                {
                    if (wwwHeader != null && wwwHeader != string.Empty)
                    {
                        string realm = GetAuthHeaderValue("realm", wwwHeader);
                        string nonce = GetAuthHeaderValue("nonce", wwwHeader);
                        string qop = GetAuthHeaderValue("qop", wwwHeader);

                        if (realm != null || nonce != null || qop != null)
                        {
                            string fileName = Path.GetFileName(filePath);

                            // File.OpenRead throws for a missing or unreadable file. The general
                            // catch reports that, and the method returns 1.
                            using (FileStream fs = File.OpenRead(filePath))
                            {
                                Byte[] bytes = new Byte[fs.Length];
                                string firmwareName = Path.GetFileName(filePath);

                                fs.Read(bytes, 0, bytes.Length);

                                // An empty file sends nothing, so returnCode stays 1 and message
                                // keeps the default failure text.
                                if (bytes.Length != 0)
                                {
                                    string boundaryConstantForSecondRequest = Guid.NewGuid().ToString().Replace("-", "");
                                    string lineFeedString = "\r\n";

                                    //Second request.
                                    HttpWebRequest secondRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(_fullUri));
                                    secondRequest.Method = "POST";
                                    secondRequest.KeepAlive = true;
                                    // The header is computed for POST because the method enters
                                    // HA2; a header computed for GET would not match this request.
                                    secondRequest.Headers.Add(HttpRequestHeader.Authorization, GenerateDigestHeader(false, username, password, nonce, realm, qop));
                                    secondRequest.ContentType = "multipart/form-data; boundary=" + boundaryConstantForSecondRequest;
                                    secondRequest.Headers.Add(HttpRequestHeader.KeepAlive, "115");

                                    ASCIIEncoding encoding = new ASCIIEncoding();

                                    string initialBoundary = lineFeedString + "--" + boundaryConstantForSecondRequest + lineFeedString;
                                    Byte[] initialBoundaryByteArray = encoding.GetBytes(initialBoundary);

                                    string finalBoundary = string.Empty;

                                    // Firmware uploads end with the closing boundary. Config files
                                    // end with three CRLFs instead, with no closing boundary.
                                    if (!isConfigFile)
                                    {
                                        finalBoundary = lineFeedString + "--" + boundaryConstantForSecondRequest + "--" + lineFeedString;

                                    }
                                    else
                                    {
                                        finalBoundary = lineFeedString + lineFeedString + lineFeedString;
                                    }

                                    
                                    Byte[] finalBoundaryByteArray = encoding.GetBytes(finalBoundary);

                                    string content = "Content-Disposition: form-data; name=\"upfile\"; filename=\"" + Path.GetFileName(filePath) + "\"" + lineFeedString;
                                    Byte[] contentByteArray = encoding.GetBytes(content);

                                    string contentType = "Content-Type: multipart/form-data" + lineFeedString + lineFeedString;
                                    Byte[] contentTypeByteArray = encoding.GetBytes(contentType);

                                    FileInfo fileInfo = new FileInfo(filePath);
                                    // The total covers every piece written below. The file part is
                                    // counted with fileInfo.Length, which equals bytes.Length as
                                    // long as the file is unchanged since it was read.
                                    Int64 totalDataStreamLength =
                                        initialBoundaryByteArray.Length +
                                        contentByteArray.Length +
                                        contentTypeByteArray.Length +
                                        fileInfo.Length +
                                        finalBoundaryByteArray.Length;

                                    secondRequest.ContentLength = totalDataStreamLength;
                                    // With buffering off, the body streams straight to the
                                    // connection instead of being copied again inside
                                    // HttpWebRequest. The request then fails if fewer or more
                                    // bytes than ContentLength are written.
                                    secondRequest.AllowWriteStreamBuffering = false;

                                    using (Stream stream = secondRequest.GetRequestStream())
                                    {
                                        stream.Write(initialBoundaryByteArray, 0, initialBoundaryByteArray.Length);
                                        stream.Write(contentByteArray, 0, contentByteArray.Length);
                                        stream.Write(contentTypeByteArray, 0, contentTypeByteArray.Length);
                                        stream.Write(bytes, 0, bytes.Length);
                                        stream.Write(finalBoundaryByteArray, 0, finalBoundaryByteArray.Length);
                                        stream.Close();
                                    }

                                    bytes = null;

                                    streamResponse = (HttpWebResponse)secondRequest.GetResponse();

                                    // 0 is set from the status before the reply text is read, so
                                    // the invalid-firmware check below can still change it to 3.
                                    if (HttpStatusCode.OK == streamResponse.StatusCode)
                                    {
                                        returnCode = 0;
                                    }

                                    using (Stream webStream = streamResponse.GetResponseStream())
                                    {
                                        if (webStream.CanRead)
                                        {
                                            webStream.ReadTimeout = ReadResponseTimeoutOnUpgrade;

                                            StreamReader responseReader = new StreamReader(webStream, Encoding.UTF8);
                                            message = responseReader.ReadLine();
                                            
                                            if (message.Contains(InvalidFirmwareText))
                                            {
                                                returnCode = ERROR_CODE_INVALID_FIRMWARE;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Net.WebException ex)
                {
                    // A timeout during the second request is taken as success with the default
                    // success message. Any other WebException, including an error status on the
                    // second request, is reported and returns 1.
                    if (System.Net.WebExceptionStatus.Timeout == ex.Status)
                    {
                        returnCode = 0;
                        message = Properties.Resources.FIRMWARE_UPGRADE_DEFAULT_SUCCESS;
                    }
                    else
                    {
                        DiagnosticHelper.ReportException(ex, "when upgrading firmware via HTTP");
                        returnCode = 1;
                    }
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "when upgrading firmware via HTTP");
                    returnCode = 1;
                }

                finally
                {
                    if (streamResponse != null) streamResponse.Close();
                }

                return returnCode;
            }

            /// <summary>
            /// Returns the lower-case hexadecimal MD5 of the ASCII bytes, always 32 characters;
            /// ASCII encoding turns non-ASCII characters into '?' before hashing.
            /// </summary>
            private string CalculateMd5Hash(string value)
            {
                var inputBytes = Encoding.ASCII.GetBytes(value);
                var hash = System.Security.Cryptography.MD5.Create().ComputeHash(inputBytes);
                var sb = new StringBuilder();
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }

            /// <summary>
            /// Pulls a quoted parameter of the form name="value" out of a WWW-Authenticate header.
            /// Unquoted parameters such as algorithm=MD5 are not found and give null. Example: from
            /// realm="cam", nonce="abc", the "nonce" lookup returns abc.
            /// </summary>
            private string GetAuthHeaderValue(string name, string authHeader)
            {
                var reg = new Regex(string.Format("{0}=\"([^\"]*)\"", name));
                var match = reg.Match(authHeader);
                if (match.Success)
                    return match.Groups[1].Value;
                return null;
            }

            /// <summary>
            /// Builds the Digest Authorization value: HA1 = MD5(username:realm:password), HA2 =
            /// MD5(method:_digestHeaderUri), and response = MD5(HA1:nonce:nc:cnonce:qop:HA2), with
            /// nc written as eight zero-padded digits. Each call increments _nc first, so
            /// successive headers from one instance carry 00000001, 00000002 and so on.
            /// </summary>
            private string GenerateDigestHeader(bool isGETRequest, string username, string password, string nonce, string realm, string qop)
            {
                byte[] randomBytes = new byte[4];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // Random client nonce in decimal: a random 32-bit value modulo 9876599, plus
                // 123400, lies between 123400 and 9999998, so it always fits in an int and has six
                // or seven digits.
                var cnonce = (123400 + (int)(BitConverter.ToUInt32(randomBytes, 0) % (9999999u - 123400u))).ToString();

                string method = string.Empty;
                if (isGETRequest)
                {
                    method = "GET";
                }
                else
                {
                    method = "POST";
                }

                _nc++;

                var ha1 = CalculateMd5Hash(string.Format("{0}:{1}:{2}", username, realm, password));

                var ha2 = CalculateMd5Hash(string.Format("{0}:{1}", method, _digestHeaderUri));

                var digestResponse =
                    CalculateMd5Hash(string.Format("{0}:{1}:{2:00000000}:{3}:{4}:{5}", ha1, nonce, _nc, cnonce, qop, ha2));

                return string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", " +
                    "algorithm=MD5, cnonce=\"{4}\", nc={5:00000000}, qop={6}, response=\"{7}\"",
                    username, realm, nonce, _digestHeaderUri, cnonce, _nc, qop, digestResponse);
            }
            #endregion
        }

        /// <summary>
        /// Selects the action prefix in IAPIHelper.SetActionType and the separator in SetIAPI. It
        /// is ignored for iAPI2 URIs.
        /// </summary>
        public enum ActionType
        {
            Explain = 0,
            Status,
            Update,
            Read,
            Create,
            Delete,
            Upload,
            None
        };

        /// <summary>
        /// Result of GetAuthenticationType. Unknown covers every case where no 401 challenge was
        /// read.
        /// </summary>
        public enum AuthType
        {
            Basic = 0,
            Digest,
            Unknown
        };

        /// <summary>
        /// Selects the CGI path in IAPIHelper.SetCgiType for iAPI3 URIs. None gives an empty path.
        /// </summary>
        public enum CgiType
        {
            Acctmgmt = 0,
            Ptzfi,
            Element,
            Storage,
            License,
            Analytics,
            FwUpgrade,
            Config,
            Reboot,
            None
        };

        public enum CommunicationType
        {
            Http = 0,
            Https
        };
    }
}
