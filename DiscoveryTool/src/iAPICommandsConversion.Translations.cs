/*
 * Turns device-side strings into text for the user interface. GetValueTranslation and
 * GetKeyTranslation are lookup tables from fixed iAPI setting values and key names to display
 * strings held in the project resources. ConvertInvalidTimeDateFormat re-pads a time or date read
 * from a device so every field has two characters. ConvertInToFriendlyKey, in the main part of the
 * class, calls all three while walking a device reply. None of them reads or changes the class's
 * shared lists or cursor: each works only on its arguments and the resources.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace DiscoveryTool {
    public partial class iAPICommandsConversion {
        //Convert Reformatted Date/Time value in to iAPI (Time/Date) Must have even numbers for (Date/Time)
        private String ConvertInvalidTimeDateFormat(String param, String type) {
            // Splits the value on ':' for type "Time" and on '/' otherwise, pads each field that
            // is not two characters long with one leading zero, and rejoins the fields with the
            // same separator. The input must hold exactly two separators. The loop fills slots 0
            // and 1, and whatever follows the last separator goes to slot 2. For "9:5:30" as Time
            // the result is "09:05:30".
            String outputValue = "";
            int discoveredTime, indexStart = 0;
            String[] arrayStringValues = new String[3];
            String addToString = "";
            // Only the exact text "Time" selects ':'. "Date" and any other text select '/'. Only
            // "Date" and "Time" produce output below, so any other type splits the value and then
            // returns an empty string.
            if (type == "Time") {
                addToString = ":";
            } else {
                addToString = "/";
            }
            // Each pass moves the text before the first separator into the next slot and keeps the
            // rest. "2015/3/7" leaves "2015" in slot 0 and "3" in slot 1, with "7" still in param
            // when the loop ends.
            while (param.Contains(addToString)) {
                discoveredTime = param.IndexOf(addToString);
                arrayStringValues[indexStart] = param.Substring(0, discoveredTime);
                param = param.Substring(discoveredTime + 1);
                indexStart++;
            }
            // The text after the last separator always lands in slot 2, whatever the count of
            // separators found by the loop.
            arrayStringValues[2] = param;
            // Time keeps the field order, slot 0 then slot 1 then slot 2. A field of any length
            // other than two gets exactly one zero in front, so "5" becomes "05".
            if (type == "Time") {
                if (arrayStringValues[0].Length != 2) {
                    outputValue = outputValue + "0" + arrayStringValues[0] + addToString;
                } else {
                    outputValue = outputValue + arrayStringValues[0] + addToString;
                }
                if (arrayStringValues[1].Length != 2) {
                    outputValue = outputValue + "0" + arrayStringValues[1] + addToString;
                } else {
                    outputValue = outputValue + arrayStringValues[1] + addToString;
                }
                if (arrayStringValues[2].Length != 2) {
                    outputValue = outputValue + "0" + arrayStringValues[2];
                } else {
                    outputValue += arrayStringValues[2];
                }
            } else if (type == "Date") {
                if (arrayStringValues[2].Length != 2) {
                    outputValue = outputValue + "0" + arrayStringValues[2] + addToString;
                } else {
                    outputValue = outputValue + arrayStringValues[2] + addToString;
                }
                if (arrayStringValues[1].Length != 2) {
                    outputValue = outputValue + "0" + arrayStringValues[1] + addToString;
                } else {
                    outputValue = outputValue + arrayStringValues[1] + addToString;
                }
                outputValue += arrayStringValues[0];
            }
            // An unknown type returns the empty string that outputValue started with.
            return outputValue;
        }
        /// <summary>
        /// Returns UI value based on iAPI value
        /// </summary>
        /// <param name="value">iAPI value</param>
        /// <returns>UI value</returns>
        public String GetValueTranslation(String value) {
            // Matches the whole value, case-sensitively, against fixed iAPI wording and returns
            // the matching resource string. Anything else, including numbers, addresses and text
            // already converted elsewhere, is returned unchanged by the default branch.
            // ConvertInToFriendlyKey often runs the output of another converter through this
            // method, so an empty string from that converter also passes straight through.
            String outputValue = "";
            switch (value) {
                #region true/Enabled
                // The value alone picks the case, because the key is not passed in. A bare
                // "Enabled" or "Disabled" gets the same label whatever setting it belongs to.
                case "Enabled":
                    outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                    break;
                #endregion
                #region false/Disabled
                case "Disabled":
                    outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                    break;
                #endregion
                #region Auto Low
                case "Auto Low":
                    outputValue = Properties.Resources.DISPLAYKEY_TDN_AUTO_LOW;
                    break;
                #endregion
                #region Auto Mid
                case "Auto Mid":
                    outputValue = Properties.Resources.DISPLAYKEY_TDN_AUTO_MID;
                    break;
                #endregion
                #region Auto High
                case "Auto High":
                    outputValue = Properties.Resources.DISPLAYKEY_TDN_AUTO_HIGH;
                    break;
                #endregion
                #region Forced B/W
                case "Forced B/W":
                    outputValue = Properties.Resources.DISPLAYKEY_TDN_FORCED_BW;
                    break;
                #endregion
                #region Forced Color
                case "Forced Color":
                    outputValue = Properties.Resources.DISPLAYKEY_TDN_FORCED_COLOR;
                    break;
                #endregion
                #region Bright Objects Auto
                // "Auto" here is matched for any setting, so a bare "Auto" from another key would
                // also get the bright-objects label. Exposure mode avoids that because
                // ConvertExposureModeValues turns "auto" into "Auto" only after its own lookup,
                // and that result is then passed here.
                case "Auto":
                    outputValue = Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_AUTO;
                    break;
                #endregion
                #region Bright Objects Emphasize
                case "Emphasize":
                    outputValue = Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_EMPHASIZE;
                    break;
                #endregion
                #region Bright Objects Ignore
                case "Ignore":
                    outputValue = Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_IGNORE;
                    break;
                #endregion
                #region VBR Quality Highest
                // "Highest" to "Lowest" are the iAPI3 VBR quality words. iAPI2 reports numbers for
                // these, which ConvertVBRQualityForIAPI2 maps instead.
                case "Highest":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST;
                    break;
                #endregion
                #region VBR Quality High
                case "High":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH;
                    break;
                #endregion
                #region VBR Quality Medium
                case "Medium":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM;
                    break;
                #endregion
                #region VBR Quality Low
                case "Low":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW;
                    break;
                #endregion
                #region VBR Quality Lowest
                case "Lowest":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST;
                    break;
                #endregion
                #region Stream 1
                // The stream names map to the same resource labels that ConvertStreamValues
                // returns for the digits "1" to "3".
                case "Stream 1":
                    outputValue = Properties.Resources.DISPLAYKEY_STREAM1;
                    break;
                #endregion
                #region Stream 2
                case "Stream 2":
                    outputValue = Properties.Resources.DISPLAYKEY_STREAM2;
                    break;
                #endregion
                #region Stream 3
                case "Stream 3":
                    outputValue = Properties.Resources.DISPLAYKEY_STREAM3;
                    break;
                #endregion
                #region Mount Type
                // Ceiling and Wall are the UI words. The device words CEILING and WALL are not
                // listed here and reach their labels through ConvertMountTypeValues instead.
                case "Ceiling":
                    outputValue = Properties.Resources.DISPLAYKEY_MOUNT_TYPE_CEILING;
                    break;
                case "Wall":
                    outputValue = Properties.Resources.DISPLAYKEY_MOUNT_TYPE_WALL;
                    break;
                #endregion
                #region Authentication
                // These are the UI-side tokens that ConvertAuthenticationValues also accepts. The
                // device words "Basic" and "Digest" are not listed and fall to the default branch
                // unchanged.
                case "Authentication_Basic":
                    outputValue = Properties.Resources.DISPLAYKEY_AUTHENTICATION_BASIC;
                    break;
                case "Authentication_Digest":
                    outputValue = Properties.Resources.DISPLAYKEY_AUTHENTICATION_DIGEST;
                    break;
                #endregion
                // Unknown input comes back as given. A null value also reaches this branch, since
                // a switch on a null string matches no case, and is returned as null.
                default:
                    outputValue = value;
                    break;
            }
            return outputValue;
        }

        #region Return user friendly key value for all keys
        /// <summary>
        /// Returns user friendly key for corresponding iAPI key
        /// </summary>
        /// <param name="iAPIKey">iAPI key</param>
        private String GetKeyTranslation(String iAPIKey) {
            // Maps an iAPI key name to its display label from the resources. Unlike
            // GetValueTranslation, an unknown key is not passed through: it is written to the
            // trace and the method returns an empty string. The iAPI2 fallback in
            // ConvertInToFriendlyKey then builds an entry that starts with '='. Matching is exact
            // and case-sensitive.
            String returnKey = "";
            // Any exception raised inside the switch is written to the trace, and the empty
            // starting value is returned.
            try {
                switch (iAPIKey) {
                    #region Admin Credentials
                    // Only the iAPI2 fallback of ConvertInToFriendlyKey calls this table, so it
                    // only meets keys that no explicit case took. That is why the cases are
                    // written as the plain friendly names that many iAPI2 commands carry through
                    // ConvertInToIAPIcmd unchanged.
                    case "Admin Password":
                        returnKey = Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD;
                        break;
                    case "Admin Username":
                        returnKey = Properties.Resources.DISPLAYKEY_ADMIN_USERNAME;
                        break;
                    #endregion
                    #region Date
                    // Date and Time here are the plain titles. The iAPI2 device keys
                    // Time.ServerDate and Time.ServerTime are handled before this table is
                    // consulted.
                    case "Date":
                        returnKey = Properties.Resources.DISPLAYKEY_DATE;
                        break;
                    #endregion
                    #region Time
                    case "Time":
                        returnKey = Properties.Resources.DISPLAYKEY_TIME;
                        break;
                    #endregion
                    #region Time Zone
                    case "Time Zone":
                        returnKey = Properties.Resources.DISPLAYKEY_TIME_ZONE;
                        break;
                    #endregion
                    #region NTP Enabled
                    case "NTP Enabled":
                        returnKey = Properties.Resources.DISPLAYKEY_NTP_ENABLED;
                        break;
                    #endregion
                    #region RTSP Enabled
                    case "RTSP Enabled":
                        returnKey = Properties.Resources.DISPLAYKEY_RTSP_ENABLED;
                        break;
                    #endregion
                    #region IPv4 DHCP
                    case "IPv4 DHCP":
                        returnKey = Properties.Resources.DISPLAYKEY_IPV4_DHCP;
                        break;
                    #endregion
                    #region IPv6 Enabled
                    case "IPv6 Enabled":
                        returnKey = Properties.Resources.DISPLAYKEY_IPV6_ENABLED;
                        break;
                    #endregion
                    #region AutoFocus
                    // The friendly title is written with a hyphen, "Auto-Focus". The device key
                    // AutoFocus is a different string and is handled directly by
                    // ConvertInToFriendlyKey.
                    case "Auto-Focus":
                        returnKey = Properties.Resources.DISPLAYKEY_AUTO_FOCUS;
                        break;
                    #endregion
                    #region Enhanced Security Mode
                    case "Enhanced Security Mode":
                        returnKey = Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE;
                        break;
                    #endregion
                    #region Auto White Balance
                    case "Auto White Balance":
                        returnKey = Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE;
                        break;
                    #endregion
                    #region Gaming Mode
                    case "Gaming Mode":
                        returnKey = Properties.Resources.DISPLAYKEY_GAMING_MODE;
                        break;
                    #endregion
                    #region WDR Enabled
                    case "WDR Enabled":
                        returnKey = Properties.Resources.DISPLAYKEY_WDR_ENABLED;
                        break;
                    #endregion
                    #region Bright Objects
                    case "Bright Objects":
                        returnKey = Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS;
                        break;
                    #endregion
                    #region IR Illuminator
                    case "IR Illuminator":
                        returnKey = Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR;
                        break;
                    #endregion
                    #region IR Compensate
                    case "IR Compensate":
                        returnKey = Properties.Resources.DISPLAYKEY_IR_COMPENSATE;  
                        break;
                    #endregion
                    #region TDN Modes
                    // A TDN Modes title only arrives here when an iAPI2 entry carries it. The ICR
                    // mode keys the device uses are decoded by ConvertInToFriendlyKey itself.
                    case "TDN Modes":
                        returnKey = Properties.Resources.DISPLAYKEY_TDN_MODES;
                        break;
                    #endregion
                    #region Stream Codec
                    case "Stream Codec":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_CODEC;
                        break;
                    #endregion
                    #region Stream Resolution
                    case "Stream Resolution":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION;
                        break;
                    #endregion
                    #region StreamFrameRate
                    case "Stream Frame Rate":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE;
                        break;
                    #endregion
                    #region Stream Rate Control
                    case "Stream Rate Control":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL;
                        break;
                    #endregion
                    #region Stream VBR Quality
                    case "Stream VBR Quality":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY;
                        break;
                    #endregion
                    #region Stream CBR Bit Rate
                    case "Stream CBR Bit Rate":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE;
                        break;
                    #endregion
                    #region Stream CVBR Max Bit Rate
                    case "Stream CVBR Max Bit Rate":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_CVBR_MAX_BIT_RATE;
                        break;
                    #endregion
                    #region Stream MJPEG Quality
                    case "Stream MJPEG Quality":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY;
                        break;
                    #endregion
                    #region Picture Saturation
                    case "Picture Saturation":
                        returnKey = Properties.Resources.DISPLAYKEY_PICTURE_SATURATION;
                        break;
                    #endregion
                    #region Picture Contrast
                    case "Picture Contrast":
                        returnKey = Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST;
                        break;
                    #endregion
                    #region Picture Brightness
                    case "Picture Brightness":
                        returnKey = Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS;
                        break;
                    #endregion
                    #region Picture Sharpness
                    case "Picture Sharpness":
                        returnKey = Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS;
                        break;
                    #endregion
                    #region Manual White Balance: Blue
                    case "Manual White Balance: Blue":
                        returnKey = Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE;
                        break;
                    #endregion
                    #region Manual White Balance: Red
                    case "Manual White Balance: Red":
                        returnKey = Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED;
                        break;
                    #endregion
                    #region NTP Server
                    case "NTP Server":
                        returnKey = Properties.Resources.DISPLAYKEY_NTP_SERVER;
                        break;
                    #endregion
                    #region RTSP Port
                    case "RTSP Port":
                        returnKey = Properties.Resources.DISPLAYKEY_RTSP_PORT;
                        break;
                    #endregion
                    #region WDR Level
                    case "WDR Level":
                        returnKey = Properties.Resources.DISPLAYKEY_WDR_LEVEL;
                        break;
                    #endregion
                    #region Stream Configuration
                    case "Stream Configuration":
                        returnKey = Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION;
                        break;
                    #endregion
                    #region Mount Type
                    case "Mount Type":
                        returnKey = Properties.Resources.DISPLAYKEY_MOUNT_TYPE;
                        break;
                    #endregion
                    #region DNS Server
                    // DNS Server, IPv4 Address, Default Gateway and Subnet Mask map to the IPv4
                    // network labels. On iAPI2 these settings travel under their friendly names,
                    // so the titles arrive here unchanged.
                    case "DNS Server":
                        returnKey = Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER;
                        break;
                    #endregion
                    #region IPv4 Address
                    case "IPv4 Address":
                        returnKey = Properties.Resources.DISPLAYKEY_IPV4_ADDRESS;
                        break;
                    #endregion
                    #region Default Gateway
                    case "Default Gateway":
                        returnKey = Properties.Resources.DISPLAYKEY_IPV4_GATEWAY;
                        break;
                    #endregion
                    #region Subnet Mask
                    case "Subnet Mask":
                        returnKey = Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK;
                        break;
                    #endregion
                    #region Partner ID
                    case "Partner ID":
                        returnKey = Properties.Resources.DISPLAYKEY_PARTNER_ID;
                        break;
                    #endregion
                    #region Configuration File
                    case "Configuration File":
                        returnKey = Properties.Resources.DISPLAYKEY_CONFIG_FILE;
                        break;
                    #endregion
                    #region Exposure Mode
                    // Exposure Mode and Authentication are sent unchanged to iAPI2 devices, so
                    // their titles can come back to this table from such a device's list.
                    case "Exposure Mode":
                        returnKey = Properties.Resources.DISPLAYKEY_EXPOSURE_MODE;
                        break;
                    #endregion
                    #region Authentication
                    case "Authentication":
                        returnKey = Properties.Resources.DISPLAYKEY_AUTHENTICATION;
                        break;
                    #endregion
                    // The key is written to the trace, and returnKey keeps its empty starting
                    // value.
                    default:
                        Trace.WriteLine("Missing key: " + iAPIKey);
                        break;
                }
            } catch (Exception ex) {
                Trace.WriteLine("Translation exception error " + ex.ToString());
            }
            // Either a resource label or, for unknown keys and exceptions, an empty string.
            return returnKey;
        }
        #endregion

    }

}
