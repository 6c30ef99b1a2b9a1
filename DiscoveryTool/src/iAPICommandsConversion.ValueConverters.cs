/*
 * Converts single setting values between the wording the user interface uses and the wording iAPI2
 * and iAPI3 devices use. Most converters run both ways in one method. They test the UI words first
 * and the device words second, and because the two sets do not overlap, at most one of the tests
 * assigns. Most return an empty string for anything unrecognised, while the time-zone tables and
 * ConvertStreamValues return such input unchanged. Several converters choose their vocabulary from
 * an IAPIType or a device's specific version. The iAPI2 stream helpers at the end read the shared
 * values list at indexCounter and the user's stream settings, so they only give sensible results
 * while ConvertInToIAPIcmd is walking its list.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace DiscoveryTool {
    public partial class iAPICommandsConversion {

        /// <summary>
        /// Only the exact text "1" reads as enabled. "0", an empty string, null and any other text
        /// all give the disabled label.
        /// </summary>
        private String ConvertBoolToString(String booleanValue) {
            String outputValue = "";
            if (booleanValue == "1") {
                outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
            } else {
                outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
            }
            return outputValue;
        }

        /// <summary>
        /// Only the literal "Enabled" gives "1". Every other input, including an empty string,
        /// gives "0", so a misspelled value is sent to the device as off.
        /// </summary>
        private String ConvertStringToBool(String stringValue) {
            String outValue = "";
            if (stringValue == "Enabled") {
                outValue = "1";
            } else {
                outValue = "0";
            }
            return outValue;
        }

        #region Change TimeZone Enum value to String Time
        /// <summary>
        /// Chooses the lookup table by protocol version. For any version other than iAPI2 and iAPI3
        /// the result is an empty string. Both tables return a label such as "(UTC+05:30)" or hand
        /// unknown input back unchanged.
        /// </summary>
        private String ConvertTimeZoneEnum(IAPIType iAPIversion, String enumValue) {
            String convertedValue = "";
            switch (iAPIversion) {
                //Version 2
                case IAPIType.iAPI2:
                    convertedValue = ConvertIAPI2TimeZoneValue(enumValue);
                    break;
                //Version 3
                case IAPIType.iAPI3:
                    convertedValue = ConvertIAPI3TimeZoneValue(enumValue);
                    break;
            }
            return convertedValue;
        }
        #region iAPI2 Time Zone
        /// <summary>
        /// Maps the numeric time-zone index an iAPI2 device reports, "0" to "99", onto a UTC offset
        /// label. Several indexes share one offset; for example, "68" and "69" both give
        /// "(UTC+05:30)". Because of that, a label cannot be turned back into a single index.
        /// Anything outside the listed strings, such as "100" or "07", is returned as received.
        /// </summary>
        private String ConvertIAPI2TimeZoneValue(String enumValue) {
            String convertedValue = "";
            switch (enumValue) {
                case "0":
                    convertedValue = "(UTC-12:00)";
                    break;
                case "1":
                case "2":
                    convertedValue = "(UTC-11:00)";
                    break;
                case "3":
                    convertedValue = "(UTC-10:00)";
                    break;
                case "4":
                    convertedValue = "(UTC-09:00)";
                    break;
                case "5":
                case "6":
                    convertedValue = "(UTC-08:00)";
                    break;
                case "7":
                case "8":
                case "9":
                case "10":
                    convertedValue = "(UTC-07:00)";
                    break;
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                    convertedValue = "(UTC-06:00)";
                    break;
                case "16":
                case "17":
                case "18":
                    convertedValue = "(UTC-05:00)";
                    break;
                case "19":
                    convertedValue = "(UTC-04:30)";
                    break;
                case "20":
                case "21":
                case "22":
                case "23":
                case "24":
                    convertedValue = "(UTC-04:00)";
                    break;
                case "25":
                    convertedValue = "(UTC-03:30)";
                    break;
                case "26":
                case "27":
                case "28":
                case "29":
                case "30":
                    convertedValue = "(UTC-03:00)";
                    break;
                case "31":
                case "32":
                    convertedValue = "(UTC-02:00)";
                    break;
                case "33":
                case "34":
                    convertedValue = "(UTC-01:00)";
                    break;
                case "35":
                case "36":
                case "37":
                case "38":
                    convertedValue = "(UTC)";
                    break;
                case "39":
                case "40":
                case "41":
                case "42":
                case "43":
                    convertedValue = "(UTC+01:00)";
                    break;
                case "44":
                case "45":
                case "46":
                case "47":
                case "48":
                case "49":
                case "50":
                case "51":
                case "52":
                    convertedValue = "(UTC+02:00)";
                    break;
                case "53":
                case "54":
                case "55":
                case "56":
                    convertedValue = "(UTC+03:00)";
                    break;
                case "57":
                    convertedValue = "(UTC+03:30)";
                    break;
                case "58":
                case "59":
                case "60":
                case "61":
                case "62":
                case "63":
                    convertedValue = "(UTC+04:00)";
                    break;
                case "64":
                    convertedValue = "(UTC+04:30)";
                    break;
                case "65":
                case "66":
                case "67":
                    convertedValue = "(UTC+05:00)";
                    break;
                case "68":
                case "69":
                    convertedValue = "(UTC+05:30)";
                    break;
                case "70":
                    convertedValue = "(UTC+05:45)";
                    break;
                case "71":
                case "72":
                case "73":
                    convertedValue = "(UTC+06:00)";
                    break;
                case "74":
                    convertedValue = "(UTC+06:30)";
                    break;
                case "75":
                case "76":
                    convertedValue = "(UTC+07:00)";
                    break;
                case "77":
                case "78":
                case "79":
                case "80":
                case "81":
                case "82":
                    convertedValue = "(UTC+08:00)";
                    break;
                case "83":
                case "84":
                case "85":
                    convertedValue = "(UTC+09:00)";
                    break;
                case "86":
                case "87":
                    convertedValue = "(UTC+09:30)";
                    break;
                case "88":
                case "89":
                case "90":
                case "91":
                case "92":
                    convertedValue = "(UTC+10:00)";
                    break;
                case "93":
                case "94":
                    convertedValue = "(UTC+11:00)";
                    break;
                case "95":
                case "96":
                case "97":
                case "98":
                    convertedValue = "(UTC+12:00)";
                    break;
                case "99":
                    convertedValue = "(UTC+13:00)";
                    break;
                default:
                    convertedValue = enumValue;
                    break;
            }
            return convertedValue;
        }
        #endregion
        #region iAPI3 Time Zone
        /// <summary>
        /// Maps the POSIX TZ strings an iAPI3 device reports onto UTC offset labels. In that format
        /// the offset after the zone name counts hours west of UTC, so the sign flips: "GMT+5"
        /// becomes "(UTC-05:00)" and "IST-5:30" becomes "(UTC+05:30)". Text after a comma only
        /// states the daylight-saving rule, so entries that share a standard offset give the same
        /// label. An unlisted string, including one with a different rule, comes back unchanged.
        /// </summary>
        private String ConvertIAPI3TimeZoneValue(String enumValue) {
            String convertedValue = "";
            switch (enumValue) {
                case "GMT+12":
                    convertedValue = "(UTC-12:00)";
                    break;
                case "GMT+11":
                case "SST11":
                    convertedValue = "(UTC-11:00)";
                    break;
                case "GMT+10":
                case "HAST10HADT,M3.2.0,M11.1.0":
                case "HST10":
                    convertedValue = "(UTC-10:00)";
                    break;
                case "MART9:30":
                    convertedValue = "(UTC-09:30)";
                    break;
                case "GMT+9":
                case "AKST9AKDT,M3.2.0,M11.1.0":
                    convertedValue = "(UTC-09:00)";
                    break;
                case "GMT+8":
                case "PST8PDT,M3.2.0,M11.1.0":
                case "PST8PDT,M4.1.0,M10.5.0":
                    convertedValue = "(UTC-08:00)";
                    break;
                case "GMT+7":
                case "MST7MDT,M3.2.0,M11.1.0":
                case "MST7MDT,M4.1.0,M10.5.0":
                case "MST7":
                    convertedValue = "(UTC-07:00)";
                    break;
                case "GMT+6":
                case "CST6":
                case "CST6CDT,M4.1.0,M10.5.0":
                case "CST6CDT,M3.2.0,M11.1.0":
                    convertedValue = "(UTC-06:00)";
                    break;
                case "GMT+5":
                case "EST5EDT,M3.2.0,M11.1.0":
                case "COT5":
                case "CST5CDT,M3.2.0/0,M10.5.0/1":
                    convertedValue = "(UTC-05:00)";
                    break;
                case "VET4:30":
                    convertedValue = "(UTC-04:30)";
                    break;
                case "GMT+4":
                case "BOT4":
                case "AMT4AMST,M10.3.0/0,M2.3.0/0":
                case "AST4ADT,M3.2.0,M11.1.0":
                    convertedValue = "(UTC-04:00)";
                    break;
                case "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01":
                    convertedValue = "(UTC-03:30)";
                    break;
                case "GMT+3":
                case "ART3ARST,M10.3.0/0,M3.3.0/0":
                case "BRT3BRST,M10.3.0/0,M2.3.0/0":
                case "UYT3UYST,M10.1.0,M3.2.0":
                    convertedValue = "(UTC-03:00)";
                    break;
                case "GMT+2":
                    convertedValue = "(UTC-02:00)";
                    break;
                case "CVT1":
                case "AZOT1AZOST,M3.5.0/0,M10.5.0/1":
                case "GMT+1":
                    convertedValue = "(UTC-01:00)";
                    break;
                case "GMT0":
                case "GMT0BST,M3.5.0/1,M10.5.0":
                    convertedValue = "(UTC)";
                    break;
                case "CET-1CEST,M3.5.0,M10.5.0/3":
                case "WAT-1":
                case "GMT-1":
                    convertedValue = "(UTC+01:00)";
                    break;
                case "EET-2EEST,M3.5.5/0,J305/0":
                case "EET-2EEST,M3.5.0/3,M10.5.0/4":
                case "WAT-1WAST,M9.1.0,M4.1.0":
                case "CAT-2":
                case "GMT-2":
                    convertedValue = "(UTC+02:00)";
                    break;
                case "AST-3":
                case "EAT-3":
                case "GMT-3":
                    convertedValue = "(UTC+03:00)";
                    break;
                case "GST-4":
                case "MSK-4":
                case "AMT-4":
                case "GET-4":
                case "GMT-4":
                    convertedValue = "(UTC+04:00)";
                    break;
                case "AFT-4:30":
                    convertedValue = "(UTC+04:30)";
                    break;
                case "PKT-5PKST,J105/0,J305/0":
                case "GMT-5":
                    convertedValue = "(UTC+05:00)";
                    break;
                case "IST-5:30":
                    convertedValue = "(UTC+05:30)";
                    break;
                case "NPT-5:45":
                    convertedValue = "(UTC+05:45)";
                    break;
                case "YEKT-6":
                case "GMT-6":
                    convertedValue = "(UTC+06:00)";
                    break;
                case "MMT-6:30":
                    convertedValue = "(UTC+06:30)";
                    break;
                case "NOVT-7":
                case "ICT-7":
                case "GMT-7":
                    convertedValue = "(UTC+07:00)";
                    break;
                case "HKT-8":
                case "KRAT-8":
                case "MYT-8":
                case "WST-8":
                case "CST-8":
                case "GMT-8":
                    convertedValue = "(UTC+08:00)";
                    break;
                case "CWST-8:45":
                    convertedValue = "(UTC+08:45)";
                    break;
                case "IRKT-9":
                case "JST-9":
                case "KST-9":
                case "GMT-9":
                    convertedValue = "(UTC+09:00)";
                    break;
                case "CST-9:30CST,M10.1.0,M4.1.0/3":
                case "CST-9:30":
                    convertedValue = "(UTC+09:30)";
                    break;
                case "EST-10":
                case "EST-10EST,M10.1.0,M4.1.0/3":
                case "ChST-10":
                case "YAKT-10":
                case "GMT-10":
                    convertedValue = "(UTC+10:00)";
                    break;
                case "LHST-10:30LHST-11,M10.1.0,M4.1.0":
                    convertedValue = "(UTC+10:30)";
                    break;
                case "VLAT-11":
                case "GMT-11":
                    convertedValue = "(UTC+11:00)";
                    break;
                case "NFT-11:30":
                    convertedValue = "(UTC+11:30)";
                    break;
                case "NZST-12NZDT,M9.5.0,M4.1.0/3":
                case "PETT-12":
                case "MAGT-12":
                case "GMT-12":
                    convertedValue = "(UTC+12:00)";
                    break;
                case "GMT-13":
                    convertedValue = "(UTC+13:00)";
                    break;
                case "GMT-14":
                    convertedValue = "(UTC+14:00)";
                    break;
                default:
                    convertedValue = enumValue;
                    break;
            }
            return convertedValue;
        }
        #endregion
        #endregion

        #region Convert iAPI output TDN Modes value to iAPI command
        /// <summary>
        /// Convert iAPI3 TDN Modes UI value back in to iAPI command for iAPI3
        /// </summary>
        private String ConvertIAPI3TDNModesValue(String iAPIValue) {
            // Builds the iAPI3 day/night command for a TDN mode name. The three Auto modes fill
            // one template that sets the mode and both thresholds in a single '&'-joined string.
            // The night-to-day threshold depends on enabled_IR_IlluminationControl, which
            // ConvertInToIAPIcmd sets from the IR Illuminator entry before its main loop. The
            // forced modes set only the mode, and any other name gives an empty string.
            String output = "";
            String temporaryOutput = "";
            #region TDN Mode iAPI setting
            temporaryOutput = @"ImageSource.Device.DayNight.Mode={0}&ImageSource.Device.DayNight.D2NThreshold={1}&ImageSource.Device.DayNight.N2DThreshold={2}";
            #region Auto Low
            // Auto Low becomes Mode=Auto with D2NThreshold 2 and N2DThreshold 5 when IR
            // illumination is enabled, or N2DThreshold 8 when it is not. ConvertInToFriendlyKey
            // accepts either pair when reading the mode back, and likewise for Mid (4 with 10 or
            // 13) and High (7 with 15 or 20).
            if (iAPIValue == "Auto Low") {
                if (enabled_IR_IlluminationControl) {
                    output = String.Format(temporaryOutput, "Auto", "2", "5");
                } else {
                    output = String.Format(temporaryOutput, "Auto", "2", "8");
                }
            }
            #endregion
            #region Auto Mid
            else if (iAPIValue == "Auto Mid") {
                if (enabled_IR_IlluminationControl) {
                    output = String.Format(temporaryOutput, "Auto", "4", "10");
                } else {
                    output = String.Format(temporaryOutput, "Auto", "4", "13");
                }
            }
            #endregion
            #region Auto High
            else if (iAPIValue == "Auto High") {
                if (enabled_IR_IlluminationControl) {
                    output = String.Format(temporaryOutput, "Auto", "7", "15");
                } else {
                    output = String.Format(temporaryOutput, "Auto", "7", "20");
                }
            }
            #endregion
            #region Forced Color
            else if (iAPIValue == "Forced Color") {
                // The forced modes leave the thresholds untouched, so the line holds one setting
                // and no '&'.
                output = "ImageSource.Device.DayNight.Mode=Forced Color";
            }
            #endregion
            #region Forced B/W
            else if (iAPIValue == "Forced B/W") {
                output = "ImageSource.Device.DayNight.Mode=Forced B/W";
            }
            #endregion
            #endregion
            return output;
        }
        #endregion

        #region Convert Authentication iAPI key and value
        /// <summary>
        /// Works both ways. The UI tokens Authentication_Basic and Authentication_Digest become the
        /// device words Basic and Digest, and those device words become the resource labels. Any
        /// other value, including the resource labels themselves, gives an empty string.
        /// </summary>
        private String ConvertAuthenticationValues(String iAPIValue) {
            String outputValue = "";
            //Convert UI value into iAPI value
            if (iAPIValue == "Authentication_Basic") {
                outputValue = "Basic";
            } else if (iAPIValue == "Authentication_Digest") {
                outputValue = "Digest";
            }
            //Convert iAPI value into UI value
            else if (iAPIValue == "Basic") {
                outputValue = Properties.Resources.DISPLAYKEY_AUTHENTICATION_BASIC;
            } else if (iAPIValue == "Digest") {
                outputValue = Properties.Resources.DISPLAYKEY_AUTHENTICATION_DIGEST;
            }
            return outputValue;
        }
        #endregion

        #region Convert Exposure Mode iAPI key and value
        /// <summary>
        /// Maps between title-case UI names and the lowercase iAPI3 exposure mode words, in both
        /// directions. The comparison is case-sensitive, which is what keeps the two sets apart:
        /// "Auto" becomes "auto", and "auto" becomes "Auto". Likewise "LPR Mid" pairs with
        /// "lpr_mid" and "Shutter Priority" with "shutter". Unmatched input, such as "AUTO", gives
        /// an empty string.
        /// </summary>
        private String ConvertExposureModeValues(String iAPIValue) {
            String outputValue = "";
            //Convert UI value into iAPI value
            if (iAPIValue == "Demo") {
                outputValue = "demo";
            } else if (iAPIValue == "Auto") {
                outputValue = "auto";
            } else if (iAPIValue == "Indoor") {
                outputValue = "indoor";
            } else if (iAPIValue == "Outdoor") {
                outputValue = "outdoor";
            } else if (iAPIValue == "Gaming") {
                outputValue = "gaming";
            } else if (iAPIValue == "LPR Low") {
                outputValue = "lpr_low";
            } else if (iAPIValue == "LPR Mid") {
                outputValue = "lpr_mid";
            } else if (iAPIValue == "LPR High") {
                outputValue = "lpr_high";
            } else if (iAPIValue == "Shutter Priority") {
                outputValue = "shutter";
            } else if (iAPIValue == "Iris Priority") {
                outputValue = "iris";
            }
            //Return value into UI value
            else if (iAPIValue == "demo") {
                outputValue = "Demo";
            } else if (iAPIValue == "auto") {
                outputValue = "Auto";
            } else if (iAPIValue == "indoor") {
                outputValue = "Indoor";
            } else if (iAPIValue == "outdoor") {
                outputValue = "Outdoor";
            } else if (iAPIValue == "gaming") {
                outputValue = "Gaming";
            } else if (iAPIValue == "lpr_low") {
                outputValue = "LPR Low";
            } else if (iAPIValue == "lpr_mid") {
                outputValue = "LPR Mid";
            } else if (iAPIValue == "lpr_high") {
                outputValue = "LPR High";
            } else if (iAPIValue == "shutter") {
                outputValue = "Shutter Priority";
            } else if (iAPIValue == "iris") {
                outputValue = "Iris Priority";
            }
            return outputValue;
        }
        #endregion

        //Convert WDR iAPI key and value
        private String ConvertWDRValues(IAPIType iAPIVersion, String iAPIValue) {
            // Translates the WDR switch: iAPI3 uses ON and OFF, and iAPI2 uses 1 and 0. The first
            // test turns a UI word into the device word. The second test, which runs afterwards,
            // turns a device word into a resource label; because the sets do not overlap, only one
            // of them assigns. Other versions or values give an empty string.
            String jsonValue = "";
            if (iAPIVersion == IAPIType.iAPI3) {
                if (iAPIValue == "Enabled") {
                    jsonValue = "ON";
                } else if (iAPIValue == "Disabled") {
                    jsonValue = "OFF";
                }
                if (iAPIValue == "ON") {
                    jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (iAPIValue == "OFF") {
                    jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            } else if (iAPIVersion == IAPIType.iAPI2) {
                if (iAPIValue == "Enabled") {
                    jsonValue = "1";
                } else if (iAPIValue == "Disabled") {
                    jsonValue = "0";
                }
                if (iAPIValue == "1") {
                    jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (iAPIValue == "0") {
                    jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            }
            return jsonValue;
        }

        //Convert IRIlluminatorValues iAPI key and value
        private String ConvertIRIlluminatorValues(SpecificIAPIVersion specificIAPIVersion, IAPIType iAPIVersion, String iAPIValue) {
            // Works like ConvertWDRValues, but on iAPI3 the wording also depends on the specific
            // version. Version3 and Version3_3 use ON and OFF, while every other iAPI3 version,
            // and iAPI2, use 1 and 0. Devices of any other type get an empty string.
            String jsonValue = "";
            if (iAPIVersion == IAPIType.iAPI3) {
                if (specificIAPIVersion == SpecificIAPIVersion.Version3 || specificIAPIVersion == SpecificIAPIVersion.Version3_3) {
                    if (iAPIValue == "Enabled") {
                        jsonValue = "ON";
                    } else if (iAPIValue == "Disabled") {
                        jsonValue = "OFF";
                    }
                    if (iAPIValue == "ON") {
                        jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                    } else if (iAPIValue == "OFF") {
                        jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                    }
                } else {
                    if (iAPIValue == "Enabled") {
                        jsonValue = "1";
                    } else if (iAPIValue == "Disabled") {
                        jsonValue = "0";
                    }
                    if (iAPIValue == "1") {
                        jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                    } else if (iAPIValue == "0") {
                        jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                    }
                }
            } else if (iAPIVersion == IAPIType.iAPI2) {
                if (iAPIValue == "Enabled") {
                    jsonValue = "1";
                } else if (iAPIValue == "Disabled") {
                    jsonValue = "0";
                } 
                if (iAPIValue == "1") {
                    jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (iAPIValue == "0") {
                    jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }  
            }
            return jsonValue;
        }

        #region Convert IR Compensate iAPI key and value
        private String ConvertIRCompensateValues(iAPIDevice dev, String iAPIValue) {
            // Chooses the wording from the specific version alone, without checking the protocol
            // type. For Version3 and Version3_3 the device value is a whole php/doAjax.php script
            // payload, and the two states differ only in the val digit: 1 for Enabled and 0 for
            // Disabled. These strings must match, character for character, the ones
            // SeparateKeyFromValue stores for the same key. Every other version uses 1 and 0.
            // Unmatched input gives an empty string.
            String jsonValue = "";
            if (dev.SpecificIAPIVer == SpecificIAPIVersion.Version3_3 || dev.SpecificIAPIVer == SpecificIAPIVersion.Version3) {
                if (iAPIValue == "Enabled") {
                    jsonValue = @"irComp&data=\{%22op%22:%22set%22,%22val%22:%221%22\}";
                } else if (iAPIValue == "Disabled") {
                    jsonValue = @"irComp&data=\{%22op%22:%22set%22,%22val%22:%220%22\}";
                }
                if (iAPIValue == @"irComp&data=\{%22op%22:%22set%22,%22val%22:%221%22\}") {
                    jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (iAPIValue == @"irComp&data=\{%22op%22:%22set%22,%22val%22:%220%22\}") {
                    jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            } else {
                if (iAPIValue == "Enabled") {
                    jsonValue = "1";
                } else if (iAPIValue == "Disabled") {
                    jsonValue = "0";
                } 
                if (iAPIValue == "1") {
                    jsonValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (iAPIValue == "0") {
                    jsonValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            }
            return jsonValue;
        }
        #endregion

        /// <summary>
        /// Maps the Auto White Balance switch. iAPI3 names the mode, so Enabled means Auto and
        /// Disabled means Manual. iAPI2 uses a number in the opposite sense to the other switches
        /// in this class: Enabled is written as "0" and Disabled as "1", and reading "0" back gives
        /// the enabled label. Other versions or values give an empty string.
        /// </summary>
        private String ConvertAutoWhiteBalance(IAPIType version, String value) {
            String outputValue = "";
            if (version == IAPIType.iAPI3) {
                if (value == "Enabled") {
                    outputValue = "Auto";
                } else if (value == "Disabled") {
                    outputValue = "Manual";
                }
                if (value == "Auto") {
                    outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (value == "Manual") {
                    outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            } else if (version == IAPIType.iAPI2) {
                if (value == "Enabled") {
                    outputValue = "0";
                } else if (value == "Disabled") {
                    outputValue = "1";
                }
                if (value == "0") {
                    outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (value == "1") {
                    outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            }
            return outputValue;
        }

        #region Convert MWB Value
        /// <summary>
        /// Converts a manual white balance value between an integer scale and a one-decimal gain,
        /// using gain = scale × 0.036 + 0.4. The direction is chosen by parsing. Text that parses
        /// as an int is treated as a scale, other numeric text as a gain, and non-numeric text
        /// gives an empty string. So "2" counts as a scale value: it gives 0.472, shown as "0.5".
        /// </summary>
        private String ConvertManualWhiteBalanceValues(String value) {
            String outputValue = "";
            int iAPIValueInt;
            double iAPIValueDouble;
            double iAPIDeviceWhiteBalanceValue = 0;
            try {
                if (int.TryParse(value, out iAPIValueInt)) {
                    Double.TryParse(value, out iAPIDeviceWhiteBalanceValue);
                    // Scale 50 gives 50 × 0.036 + 0.4 = 2.2, shown as "2.2".
                    iAPIDeviceWhiteBalanceValue *= 0.036;
                    iAPIDeviceWhiteBalanceValue += 0.4;
                    //Round to nearest tenth
                    outputValue = (Math.Round(iAPIDeviceWhiteBalanceValue, 1)).ToString();
                    // A result that rounds to a whole number gets ".0" appended so the gain keeps
                    // one decimal. Scale 17 gives 1.012, which rounds to 1 and is shown as "1.0".
                    if (outputValue.Length == 1) {
                        outputValue = outputValue + ".0";
                    }
                } else if (Double.TryParse(value, out iAPIValueDouble)) {
                    Double.TryParse(value, out iAPIDeviceWhiteBalanceValue);
                    // Gain 2.2 gives (2.2 − 0.4) / 0.036 = 50. Math.Round without a mode argument
                    // rounds halves to the nearest even number.
                    iAPIDeviceWhiteBalanceValue -= 0.4;
                    iAPIDeviceWhiteBalanceValue = iAPIDeviceWhiteBalanceValue / 0.036;
                    //Round to nearest whole value
                    outputValue = (Math.Round(iAPIDeviceWhiteBalanceValue)).ToString();
                    // Only an exact result of "0" is raised to "1"; a negative result such as "-1"
                    // is kept.
                    if (outputValue == "0") {
                        outputValue = "1";
                    }
                }
            } catch (Exception ex) {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return outputValue;
        }
        #endregion

        /// <summary>
        /// Title-case UI names become the upper-case device words, and the device words become
        /// resource labels. The second test runs after the first and only assigns for device words;
        /// anything else gives an empty string.
        /// </summary>
        private String ConvertMountTypeValues(String iAPIValue) {
            String outputValue = "";
            if (iAPIValue == "Ceiling") {
                outputValue = "CEILING";
            } else if (iAPIValue == "Wall") {
                outputValue = "WALL";
            }
            //Return value into UI value
            if (iAPIValue == "CEILING") {
                outputValue = Properties.Resources.DISPLAYKEY_MOUNT_TYPE_CEILING;
            } else if (iAPIValue == "WALL") {
                outputValue = Properties.Resources.DISPLAYKEY_MOUNT_TYPE_WALL;
            }
            return outputValue;
        }

        //Convert Rate Control from iAPI2 value in to friendly UI value
        private String ConvertRateControlForIAPI2(String iAPIValue) {
            // Reads the iAPI2 rate-control number: "0" is CBR and "1" is VBR, the same pair
            // ConvertInToIAPIcmd writes from the user's stream settings. Any other value gives an
            // empty string.
            String outputValue = "";
            switch (iAPIValue) {
                case "0":
                    outputValue = "CBR";
                    break;
                case "1":
                    outputValue = "VBR";
                    break;
                default:
                    break;
            }
            return outputValue;
        }

        //Convert VBRQuality iAPI2 value in to friendly UI value
        private String ConvertVBRQualityForIAPI2(String iAPIValue) {
            // Reads the iAPI2 QP number 0 to 4, from highest to lowest quality. This is the same
            // order ConvertInToIAPIcmd uses when it writes H264{n}QP. Other values give an empty
            // string.
            String outputValue = "";
            switch(iAPIValue){
                case "0":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST;
                    break;
                case "1":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH;
                    break;
                case "2":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM;
                    break;
                case "3":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW;
                    break;
                case "4":
                    outputValue = Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST;
                    break;
            }
            return outputValue;
        }

        #region Convert Resolution And FPS Into iAPI2 Codec
        // Codec output value have single slots (MJPEG Stream 1, MJPEG Stream2, H264 Stream 1, H264 Stream 2) to add in single form input
        // Need add Codec value as iAPI string call by using getIAPI2CodecValue 
        // MJPEG CIF (1280x720) (30FPS) need convert into [iAPI]Image.Appearance.PrimaryStream=MJPEG (720P)
        private String GetIAPI2CodecValue(String streamNumber) {
            // Builds the iAPI2 codec setting for stream "1" (PrimaryStream) or "2"
            // (SecondaryStream); any other stream number gives an empty string. The codec comes
            // from the shared values list at indexCounter, so this must be called while
            // ConvertInToIAPIcmd is on the Stream Codec entry. The size label comes from the
            // user's stream settings. With codec "MJPEG" and resolution "1280x720" the result is
            // "Image.Appearance.PrimaryStream=MJPEG(720P)", the label following the codec
            // directly.
            String outValue = "";
            try {
                if (streamNumber == "1") {
                    outValue = "Image.Appearance.PrimaryStream=" + values.ElementAt(indexCounter).ToString() + GetIAPI2Resolution();
                } else if (streamNumber == "2") {
                    outValue = "Image.Appearance.SecondaryStream=" + values.ElementAt(indexCounter).ToString() + GetIAPI2Resolution();
                }
            } catch (Exception ex) {
                // An index past the end of values throws before outValue is assigned, so the
                // failure is traced and an empty string is returned.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return outValue;
        }

        //Compare User Resolution and convert into ~720P|1080P|CIF|... based on iAPI2 values
        private String GetIAPI2Resolution() {
            // Turns the user's "WIDTHxHEIGHT" resolution into one of the five iAPI2 size labels.
            // The five known sizes match exactly. Any other size is multiplied out, and the label
            // with the closest pixel count wins.
            int usersResolution;
            String output = "";
            String usersConfigResulution = "";
            int resolutionIndex;
            int resolutionClosestValue;

            // 1920 * 1080 = 2073600
            // 1280 * 720 = 921600
            // 704 * 480 = 337920
            // 704 * 240 = 168960
            // 352 * 240 = 84480
            int[] iAPI2ResolutionValues = new int[]{2073600, 921600, 337920, 168960, 84480};

            try {
                usersConfigResulution = userStreamSettings.Resolution;
                // IndexOf finds the first 'x', so the width is the text before it and the height
                // is the text after it.
                resolutionIndex = usersConfigResulution.IndexOf("x");

                if (usersConfigResulution.Equals("1920x1080")) {
                    output = "(1080P)";
                } else if (usersConfigResulution.Equals("1280x720")) {
                    output = "(720P)";
                } else if (usersConfigResulution.Equals("704x480")) {
                    output = "(4CIF)";
                } else if (usersConfigResulution.Equals("704x240")) {
                    output = "(2CIF)";
                } else if (usersConfigResulution.Equals("352x240")) {
                    output = "(CIF)";
                } else {
                    // Text without an 'x' makes resolutionIndex -1, so Substring throws and the
                    // catch below returns an empty label. Non-numeric parts fail in
                    // Convert.ToInt32 the same way.
                    usersResolution = Convert.ToInt32(usersConfigResulution.Substring(0, resolutionIndex)) * Convert.ToInt32(usersConfigResulution.Substring(resolutionIndex + 1));
                    // Aggregate keeps x only when it is strictly closer, so a tie goes to the
                    // later, smaller size. For "1024x768" the product is 786432. Its distance to
                    // 921600 is 135168, which is smaller than its distance to 337920 or 2073600,
                    // so the label is "(720P)".
                    resolutionClosestValue = iAPI2ResolutionValues.Aggregate((x, y) => Math.Abs(x - usersResolution) < Math.Abs(y - usersResolution) ? x : y);
                    if (resolutionClosestValue == iAPI2ResolutionValues[0]) {
                        output = "(1080P)";
                    } else if (resolutionClosestValue == iAPI2ResolutionValues[1]) {
                        output = "(720P)";
                    } else if (resolutionClosestValue == iAPI2ResolutionValues[2]) {
                        output = "(4CIF)";
                    } else if (resolutionClosestValue == iAPI2ResolutionValues[3]) {
                        output = "(2CIF)";
                    } else if (resolutionClosestValue == iAPI2ResolutionValues[4]) {
                        output = "(CIF)";
                    }
                }
            } catch (Exception ex) {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return output;
        }
        #endregion
    }
}
