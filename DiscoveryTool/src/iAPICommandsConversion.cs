/*
 * Translates camera settings both ways between user-friendly "Name=value" entries and iAPI2 or
 * iAPI3 command strings. SeparateKeyFromValue fills two shared lists, keys and values, from a list
 * of entries. ConvertInToIAPIcmd then walks the friendly entries and ConvertInToFriendlyKey walks
 * the parsed keys, each reading the matching value through the shared cursor indexCounter and
 * passing it to the converters elsewhere in the class. Stream settings not carried in the entries,
 * such as codec, rate control and VBR quality on iAPI2, come from the
 * UsersStreamConfigurationSettings given to the constructor. The lists and the cursor are never
 * cleared or reset, so each conversion needs a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace DiscoveryTool {
    public partial class iAPICommandsConversion {

        /// <summary>
        /// Position in values for the entry being processed. Both conversion loops move it forward
        /// once per entry and nothing resets it. It therefore lines up with values only when every
        /// earlier entry contributed exactly one value. Key-only entries break that, which is why
        /// the AutoFocus cases step it back.
        /// </summary>
        private int indexCounter = 0;
        /// <summary>
        /// Set by the first pass of ConvertInToIAPIcmd from the IR Illuminator entries, and read by
        /// ConvertIAPI3TDNModesValue to choose the night-to-day threshold. It stays false when no
        /// such entry exists.
        /// </summary>
        private bool enabled_IR_IlluminationControl = false;

        /// <summary>
        /// Single-character stream number used in every Stream.{0}, H264{0} and Jpeg{0} key
        /// template. Both constructors replace the default "1".
        /// </summary>
        public String streamNumber = "1";

        /// <summary>
        /// Friendly "Name=value" entries to turn into iAPI commands. Only the second constructor
        /// fills it, so with the first one ConvertInToIAPIcmd returns an empty list.
        /// </summary>
        List<String> listOfFriendlyKeys = new List<String>();
        /// <summary>
        /// Key parts gathered by SeparateKeyFromValue, one per parsed entry, including entries that
        /// have no value.
        /// </summary>
        List<String> keys = new List<String>();
        /// <summary>
        /// Value parts gathered by SeparateKeyFromValue. Entries without a value add nothing here,
        /// so this list can be shorter than keys.
        /// </summary>
        List<String> values = new List<String>();
        /// <summary>
        /// Replaced by the constructor argument. It supplies the resolution, codec, rate control
        /// and VBR quality used for the iAPI2 stream commands.
        /// </summary>
        UsersStreamConfigurationSettings userStreamSettings = new UsersStreamConfigurationSettings();

        public iAPICommandsConversion(UsersStreamConfigurationSettings streamSettings){
            userStreamSettings = streamSettings;
            // Keeps only the last character of the stream number's text form. The key templates
            // expect a single digit such as "1" or "2".
            streamNumber = userStreamSettings.StreamNumber.ToString().Substring(userStreamSettings.StreamNumber.ToString().Length - 1);
        }

        public iAPICommandsConversion(List<String> userFriendlyCMD, UsersStreamConfigurationSettings streamSettings) {
            // The caller's list is kept by reference, not copied, and is parsed later by
            // ConvertInToIAPIcmd.
            listOfFriendlyKeys = userFriendlyCMD;
            userStreamSettings = streamSettings;
            streamNumber = userStreamSettings.StreamNumber.ToString().Substring(userStreamSettings.StreamNumber.ToString().Length - 1);
        }

        private void SeparateKeyFromValue(List<String> iAPI_CMDList) {

            // Each entry is split at its first '=' and appended to keys and values. Entries
            // without '=' become key-only, except irComp entries, which get a fixed key and a
            // payload value. A failing entry is traced and skipped, and the loop goes on with the
            // next entry.
            foreach (String iapiCMD in iAPI_CMDList) {
                try {
                    // A Motion Detection entry with a closing bracket is split on the text between
                    // its first character and the bracket. "[Motion Detection=Enabled]" gives key
                    // "Motion Detection" and value "Enabled". If that inner part has no '=',
                    // Substring throws and the entry is skipped.
                    if (iapiCMD.Contains("Motion Detection")) {
                        int index = iapiCMD.IndexOf("]");
                        if (index > 0) {
                            String secondPartOfString = iapiCMD.Substring(1, index - 1);
                            index = secondPartOfString.IndexOf("=");
                            keys.Add(secondPartOfString.Substring(0, index));
                            values.Add(secondPartOfString.Substring(index + 1));
                        } else {
                            //key value
                            int index2 = iapiCMD.IndexOf("=");
                            // Splitting at the first '=' leaves any later '=' signs in the value,
                            // which the chained TDN mode settings rely on. An '=' in first
                            // position, or none at all, makes the entry key-only.
                            if (index2 > 0) {
                                keys.Add(iapiCMD.Substring(0, index2));
                                values.Add(iapiCMD.Substring(index2 + 1));
                            } else {
                                //key only
                                keys.Add(iapiCMD);
                            }
                        }
                    } else {
                        //key value
                        int index2 = iapiCMD.IndexOf("=");
                        // Same first-'=' split as above. The value keeps everything after it, so
                        // "php/doAjax.php?script=irComp&data=..." yields that script key with the
                        // whole payload as its value.
                        if (index2 > 0) {
                            keys.Add(iapiCMD.Substring(0, index2));
                            values.Add(iapiCMD.Substring(index2 + 1));
                        } else if (iapiCMD.Contains(@"irComp")){
                            #region IR Compensate php/doAjax.php?script {Set iAPI3 Single IR Value}";
                            // An irComp entry without '=' is read through its character at
                            // position 11, which must be a digit. 0 stores the disabled payload
                            // and any other digit the enabled one, both under the
                            // php/doAjax.php?script key that ConvertInToFriendlyKey and
                            // ConvertIRCompensateValues expect. A shorter string or a non-digit
                            // throws, and the entry is skipped.
                            int indexForValue = int.Parse(iapiCMD.Substring(11, 1));
                            keys.Add(@"php/doAjax.php?script");
                            if (indexForValue == 0) {
                                values.Add(@"irComp&data=\{%22op%22:%22set%22,%22val%22:%220%22\}");
                            } else {
                                values.Add(@"irComp&data=\{%22op%22:%22set%22,%22val%22:%221%22\}");
                            }
                            #endregion
                        } else {
                            //key only
                            keys.Add(iapiCMD);
                        }
                    }
                } catch (Exception ex) {
                    Trace.WriteLine("Exception Error: " + ex.ToString());
                }

            }
        }

        //Convert friendly key values in to iAPI command for iAPI2 and iAPI3
        public List<String> ConvertInToIAPIcmd(iAPIDevice dev) {
            // Produces at most one iAPI command line per friendly entry, in the same order. It
            // parses listOfFriendlyKeys into keys and values, scans for the IR Illuminator switch,
            // then picks the command for each key title by device version, reading values at
            // indexCounter. Every entry must contain '=', or Substring throws, and this method has
            // no catch of its own. Titles without a special case, and most settings on iAPI2, pass
            // through unchanged. A device of any other version gets no line for the special
            // titles, yet the cursor still moves.
            int firstIndex;
            String keyTitle = "";
            // Must run before both loops: it fills values, which the main loop reads with
            // indexCounter in the same order as listOfFriendlyKeys.
            SeparateKeyFromValue(listOfFriendlyKeys);

            #region Check if IR Illuminator needed to convert TDN Mode
            // A separate first pass, so the IR state is known before any TDN Modes entry is
            // converted, wherever the IR Illuminator entry sits. If several such entries appear,
            // the last one decides. A value other than Enabled or Disabled leaves the flag as it
            // was.
            foreach (String friendlyKeyValue in listOfFriendlyKeys) {
                firstIndex = friendlyKeyValue.IndexOf("=");
                keyTitle = friendlyKeyValue.Substring(0, firstIndex); 
                if (keyTitle == "IR Illuminator") {
                    if (friendlyKeyValue == keyTitle + "=Enabled") {
                        enabled_IR_IlluminationControl = true;
                    } else if (friendlyKeyValue == keyTitle + "=Disabled") {
                        enabled_IR_IlluminationControl = false;
                    }
                }
            } 
            #endregion

            // Collects the command lines. Entries on unsupported versions, or with iAPI2 settings
            // that match no option, add nothing, so this list can be shorter than the input.
            List<String> listOfIAPIkey = new List<String>();

            // Each branch compares the text before the first '=' with a fixed title, and the
            // else-if chain lets exactly one branch run per entry.
            foreach (String friendlyKeyValue in listOfFriendlyKeys) {
                firstIndex = friendlyKeyValue.IndexOf("=");
                keyTitle = friendlyKeyValue.Substring(0, firstIndex);
                //Special Cases
                if (keyTitle.Equals("Enhanced Security Mode")) {
                    // ConvertEnhancedSecurityValues compares against the resource labels, so the
                    // friendly value here must be the display text for enabled or disabled; it
                    // becomes Enhanced or Standard. Any other value yields "Security.Mode=" with
                    // nothing after it.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Security.Mode=" + ConvertEnhancedSecurityValues(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Time Zone")) {
                    // The zone text is sent as given, with no conversion: iAPI3 takes it under
                    // Time.ServerTime.TimeZone and iAPI2 under Time.TimeZone.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Time.ServerTime.TimeZone=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("Time.TimeZone=" + values.ElementAt(indexCounter).ToString());
                    }
                } else if (keyTitle.Equals("NTP Server")) {
                    // Both versions use the same Time.NTP.Server key and send the value unchanged.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Time.NTP.Server=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("Time.NTP.Server=" + values.ElementAt(indexCounter).ToString());
                    }
                } else if (keyTitle.Equals("NTP Enabled")) {
                    // ConvertStringToBool turns the literal "Enabled" into "1" and anything else
                    // into "0". iAPI2 gets the friendly entry unchanged, as it does for RTSP and
                    // IPv6 below.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Time.NTP.Enabled=" + ConvertStringToBool(values.ElementAt(indexCounter).ToString()));
                    }else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("RTSP Enabled")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.Rtsp.Enabled=" + ConvertStringToBool(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("RTSP Port")) {
                    // The port text is sent as given, with no check that it is a number.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.Rtsp.Port=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("IPv4 DHCP")) {
                    // DHCP is the one on/off setting here that both versions translate, under
                    // different keys: Network.IPv4.Dhcp on iAPI3 and Network.Dhcp on iAPI2.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.IPv4.Dhcp=" + ConvertStringToBool(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("Network.Dhcp=" + ConvertStringToBool(values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("IPv6 Enabled")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.IPv6.Enabled=" + ConvertStringToBool(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Auto-Focus")) {
                    // On iAPI3 the command is the bare word AutoFocus, with no '=' and no value.
                    // When a reply contains it, SeparateKeyFromValue stores it key-only, which is
                    // why ConvertInToFriendlyKey steps its cursor back on that key.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("AutoFocus");
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Auto White Balance")) {
                    // Both versions go through ConvertAutoWhiteBalance, which on iAPI2 writes the
                    // inverted number, so Enabled becomes ImageSource.Sensor.WhiteBalanceMode=0.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.WB.Mode=" + ConvertAutoWhiteBalance(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.WhiteBalanceMode=" + ConvertAutoWhiteBalance(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("Picture Saturation")) {
                    // Saturation, contrast, brightness and sharpness use the same key on both
                    // versions; only the number differs. ConvertPictureSettingsValueIntoIAPICall
                    // rescales the UI value, so on iAPI3 50 becomes -2 and on iAPI2 50 becomes 1.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Saturation=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Saturation=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    }
                } else if (keyTitle.Equals("Picture Contrast")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Contrast=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Contrast=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    }
                } else if (keyTitle.Equals("Picture Brightness")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Brightness=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Brightness=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    }
                } else if (keyTitle.Equals("Picture Sharpness")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Sharpness=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.Sharpness=" + ConvertPictureSettingsValueIntoIAPICall(values.ElementAt(indexCounter).ToString(), dev));
                    }
                } else if (keyTitle.Equals("Gaming Mode")) {
                    // iAPI3 sets an image priority named Gaming or None, while iAPI2 sets a 1 or 0
                    // flag under Image.Appearance.GamingMode.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.ImagePriority=" + ConvertGamingModeValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("Image.Appearance.GamingMode=" + ConvertGamingModeValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("Manual White Balance: Red")) {
                    // iAPI3 takes the gain text as given. iAPI2 goes through
                    // ConvertManualWhiteBalanceValues, so a UI gain of "2.2" is sent as scale
                    // "50".
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.WB.Manual.RGain=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.MWB.RGain=" + ConvertManualWhiteBalanceValues(values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("Manual White Balance: Blue")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.WB.Manual.BGain=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.MWB.BGain=" + ConvertManualWhiteBalanceValues(values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("WDR Enabled")) {
                    // ConvertWDRValues gives ON or OFF for iAPI3 and 1 or 0 for iAPI2; any other
                    // value leaves the setting empty.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Exposure.Auto.WdrMode=" + ConvertWDRValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Sensor.AE.AEWdrMode=" + ConvertWDRValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("WDR Level")) {
                    // iAPI2 has no separate level key. The level is written into AEWdrMode as
                    // level + 1, so level 3 is sent as AEWdrMode=4, and ConvertInToFriendlyKey
                    // reads any AEWdrMode above 1 back as a level by subtracting one. A
                    // non-numeric level throws to the caller.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Exposure.Auto.WdrLevel=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        int maxRange = Convert.ToInt32(values.ElementAt(indexCounter));
                        maxRange++;
                        listOfIAPIkey.Add("ImageSource.Sensor.AE.AEWdrMode=" + maxRange);
                    }
                } else if (keyTitle.Equals("Bright Objects")){
                    // Bright Objects is sent unchanged on iAPI3, so the value must already be a
                    // device word such as Auto, Emphasize or Ignore.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Exposure.BrightObj.Mode=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("IR Illuminator")) {
                    // Both versions use the same key. ConvertIRIlluminatorValues picks ON or OFF
                    // versus 1 or 0 from the specific version.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("ImageSource.Device.IR.IlluminationControl=" + ConvertIRIlluminatorValues(dev.SpecificIAPIVer, dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("ImageSource.Device.IR.IlluminationControl=" + ConvertIRIlluminatorValues(dev.SpecificIAPIVer, dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("IR Compensate")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        if (dev.SpecificIAPIVer == SpecificIAPIVersion.Version3_3 || dev.SpecificIAPIVer == SpecificIAPIVersion.Version3) {
                            listOfIAPIkey.Add("php/doAjax.php?script=" + ConvertIRCompensateValues(dev, values.ElementAt(indexCounter).ToString()));
                        } else {
                            listOfIAPIkey.Add("ImageSource.Device.DayNight.IR.Focus.Enabled=" + ConvertIRCompensateValues(dev, values.ElementAt(indexCounter).ToString()));
                        }
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("TDN Modes")) {
                    //TDN Modes configuration with double params
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // iAPI3 gets the mode and threshold string from ConvertIAPI3TDNModesValue,
                        // and iAPI2 gets the ICR mode string from GetIAPIListElement. Either may
                        // hold several settings joined with '&' in one line, and both give an
                        // empty line for an unknown mode name.
                        listOfIAPIkey.Add(ConvertIAPI3TDNModesValue(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(GetIAPIListElement(values.ElementAt(indexCounter).ToString()));
                    }
                } else if (keyTitle.Equals("Stream Configuration")) {
                    // The value is not read. iAPI3 enables the current stream, and iAPI2 receives
                    // the placeholder IGNORE=1, which ConvertInToFriendlyKey turns back into the
                    // stream configuration label.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.Enabled", streamNumber) + "=1");
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add("IGNORE=1");
                    }
                } else if (keyTitle.Equals("Stream Codec")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // iAPI3 stream settings are addressed by stream number, so
                        // "Stream.2.Codec=H264" is produced for stream 2.
                        listOfIAPIkey.Add(string.Format("Stream.{0}.Codec", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        // iAPI2 has no per-stream codec key. GetIAPI2CodecValue combines the codec
                        // at the current cursor with a size label worked out from the user's
                        // resolution.
                        listOfIAPIkey.Add(GetIAPI2CodecValue(streamNumber));
                    }
                } else if (keyTitle.Equals("Stream Resolution")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.Resolution", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        // iAPI2 resolution keys are numbered per stream: stream 1 uses
                        // Stream5Resolution and stream 2 uses Stream4Resolution. Any other stream
                        // number adds no line.
                        if (streamNumber == "1") {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.Stream{0}Resolution", "5") + "=" + values.ElementAt(indexCounter).ToString());
                        } else if (streamNumber == "2") {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.Stream{0}Resolution", "4") + "=" + values.ElementAt(indexCounter).ToString());
                        }
                    }
                } else if (keyTitle.Equals("Stream Frame Rate")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.FrameRate", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        // On iAPI2 the key depends on the codec stored in the user's settings, not
                        // on any entry. H264 writes H264{n}FrameRate and MJPEG writes
                        // Jpeg{n}FrameRate; another codec adds no line.
                        if (userStreamSettings.Codec.Equals("H264")) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}FrameRate", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                        } else if (userStreamSettings.Codec.Equals("MJPEG")) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.Jpeg{0}FrameRate", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                        }
                    }
                } else if (keyTitle.Equals("Stream MJPEG Quality")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.MJPEG.Quality", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(string.Format("Image.Appearance.Jpeg{0}Quality", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    }
                } else if (keyTitle.Equals("Stream GOP Length")) {
                    // GOP length is sent unchanged under the H264 key of the current stream on
                    // both versions.
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.H264.GOP", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}GOP", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    }
                } else if (keyTitle.Equals("Stream Rate Control")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.H264.RateControl", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        // The iAPI2 number comes from the user's settings rather than the entry:
                        // VBR is 1 and CBR is 0, the same pair ConvertRateControlForIAPI2 reads
                        // back. Any other rate control adds no line.
                        if (userStreamSettings.RateControl.Equals("VBR")) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}RateControl", streamNumber) + "=1");
                        } else if (userStreamSettings.RateControl.Equals("CBR")) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}RateControl", streamNumber) + "=0");
                        }
                    }
                } else if (keyTitle.Equals("Stream VBR Quality")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.H264.Quality", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        // Matches the user's VBR quality against the five resource labels to pick
                        // QP 0 (highest) to 4 (lowest), the order ConvertVBRQualityForIAPI2 uses
                        // in reverse. A quality matching none of them adds no line.
                        if (userStreamSettings.VBRQuality.Equals(Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST)) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}QP", streamNumber) + "=0");
                        } else if (userStreamSettings.VBRQuality.Equals(Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH)) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}QP", streamNumber) + "=1");
                        } else if (userStreamSettings.VBRQuality.Equals(Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM)) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}QP", streamNumber) + "=2");
                        } else if (userStreamSettings.VBRQuality.Equals(Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW)) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}QP", streamNumber) + "=3");
                        } else if (userStreamSettings.VBRQuality.Equals(Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST)) {
                            listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}QP", streamNumber) + "=4");
                        }
                    }

                } else if (keyTitle.Equals("Stream CBR Bit Rate")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // Bit rates go out as given. iAPI2 has a CBR bit rate key, but no CVBR
                        // key, so the CVBR entry below passes through unchanged there.
                        listOfIAPIkey.Add(string.Format("Stream.{0}.H264.CBRBitrate", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(string.Format("Image.Appearance.H264{0}BitRate", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    }
                } else if (keyTitle.Equals("Stream CVBR Max Bit Rate")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add(string.Format("Stream.{0}.H264.CVBRMaxBitrate", streamNumber) + "=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Mount Type")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // ConvertMountTypeValues turns Ceiling or Wall into CEILING or WALL; any
                        // other value leaves the setting empty.
                        listOfIAPIkey.Add("ImageSource.Sensor.Mounting=" + ConvertMountTypeValues(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("TrickleStor: Event Recording")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // Recording is on only for the literal "Enabled"; any other value sends
                        // Record.Enabled=0.
                        listOfIAPIkey.Add("Record.Enabled=" + ConvertStringToBool(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("TrickleStor: Record Source")) {
                    // Converted before the version check, though only iAPI3 uses it: "Stream 2"
                    // becomes Record.StreamId=2, and unknown text passes through as it is.
                    String streamValue = ConvertStreamValues(values.ElementAt(indexCounter).ToString());
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Record.StreamId=" + streamValue);
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("TrickleStor: Video Edge IP Address")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Record.Backfill.Monitored.IPAddress=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("DNS Server")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // The IPv4 address settings are sent as given on iAPI3, with no format
                        // check. iAPI2 keeps the friendly entries.
                        listOfIAPIkey.Add("Network.IPv4.DNS=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("IPv4 Address")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.IPv4.IPAddress=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Default Gateway")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.IPv4.Gateway=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Subnet Mask")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("Network.IPv4.SubnetMask=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Partner ID")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("System.PartnerId=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Configuration File")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        listOfIAPIkey.Add("System.Config=" + values.ElementAt(indexCounter).ToString());
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Exposure Mode")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // ConvertExposureModeValues lowercases the known UI names, so "LPR High"
                        // becomes lpr_high. An unknown name leaves the setting empty.
                        listOfIAPIkey.Add("ImageSource.Exposure.Mode=" + ConvertExposureModeValues(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else if (keyTitle.Equals("Authentication")) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        // Authentication_Basic and Authentication_Digest become Basic and Digest;
                        // any other value leaves the setting empty.
                        listOfIAPIkey.Add("Security.SessionAuthentication=" + ConvertAuthenticationValues(values.ElementAt(indexCounter).ToString()));
                    } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                        listOfIAPIkey.Add(friendlyKeyValue);
                    }
                } else {
                    // Titles with no special case, such as Admin Password or Date, pass through
                    // unchanged for both versions.
                    listOfIAPIkey.Add(friendlyKeyValue);
                }
                // Moves forward once per entry, whatever branch ran, so the next entry reads the
                // next value. This assumes each entry added exactly one value in
                // SeparateKeyFromValue.
                indexCounter++;
            }
            return listOfIAPIkey;
        }

        //Convert iAPI output in to User friendly values
        public List<String> ConvertInToFriendlyKey(iAPIDevice dev, List<String> iAPIList) {
            // Reads a device's iAPI output and returns display entries of the form label=value. It
            // parses iAPIList into the shared keys and values lists, then walks keys, reading each
            // value at indexCounter and switching on the exact key. iAPI3 keys go through the
            // first switch and every other version through the second. Unknown keys are returned
            // raw on iAPI3, and through GetKeyTranslation and GetValueTranslation otherwise. Any
            // exception ends the walk, and the entries built so far are returned.
            List<String> friendlyKeys = new List<String>();

            try {

                // Appends to the same lists that an earlier call may already have filled, and
                // indexCounter continues from wherever it stands.
                SeparateKeyFromValue(iAPIList);

                foreach (String key in keys) {
                    if (dev.IAPIVersion == IAPIType.iAPI3) {
                        switch (key) {
                            case "Security.Mode":
                                // Standard and Enhanced become the disabled and enabled labels;
                                // any other device word gives an empty value.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE + "=" + ConvertEnhancedSecurityValues(values.ElementAt(indexCounter).ToString()));
                                break;
                            // A bare Enhanced Security Mode key is shown as enabled without
                            // reading its value.
                            case "Enhanced Security Mode":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE + "=" + Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                                break;
                            case "Time.ServerTime.TimeZone":
                                // The POSIX zone string becomes a UTC offset label.
                                // GetValueTranslation passes that label through, as it matches
                                // none of its cases.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TIME_ZONE + "=" + GetValueTranslation(ConvertTimeZoneEnum(dev.IAPIVersion, values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Time.NTP.Server":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_NTP_SERVER + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Time.NTP.Enabled":
                                // Device "1" gives the enabled label and anything else the
                                // disabled label, before GetValueTranslation runs on the result.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_NTP_ENABLED + "=" + GetValueTranslation(ConvertBoolToString(values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Network.Rtsp.Enabled":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_RTSP_ENABLED + "=" + GetValueTranslation(ConvertBoolToString(values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Network.Rtsp.Port":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_RTSP_PORT + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Network.IPv4.Dhcp":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV4_DHCP + "=" + GetValueTranslation(ConvertBoolToString(values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Network.IPv6.Enabled":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV6_ENABLED + "=" + GetValueTranslation(ConvertBoolToString(values.ElementAt(indexCounter).ToString())));
                                break;
                            // AutoFocus comes back without a value, so SeparateKeyFromValue added
                            // nothing to values for it. The decrement here cancels the increment
                            // after the switch, so the next key reads the value slot this key did
                            // not use.
                            case "AutoFocus":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_AUTO_FOCUS + "=" + Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                                indexCounter--; //Stay at ImageSource.WB.Mode position to display correct value
                                break;
                            case "ImageSource.WB.Mode":
                                // ConvertAutoWhiteBalance turns Auto and Manual into the enabled
                                // and disabled labels; any other mode shows as empty.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE + "=" + GetValueTranslation(ConvertAutoWhiteBalance(dev.IAPIVersion, values.ElementAt(indexCounter).ToString())));
                                break;
                            case "ImageSource.Sensor.Saturation":
                                // ConvertPictureSettingsValueIntoUI rescales the device number to
                                // the UI range, so -2 is shown as 50. A non-numeric value throws
                                // before that method's own try, which ends this whole loop through
                                // the outer catch.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_SATURATION + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.Sensor.Contrast":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.Sensor.Brightness":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.Sensor.Sharpness":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.ImagePriority":
                                // Gaming and None become the enabled and disabled labels; any
                                // other priority shows as empty.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_GAMING_MODE + "=" + GetValueTranslation(ConvertGamingModeValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString())));
                                break;
                            case "ImageSource.WB.Manual.RGain":
                                // Manual gains are shown as the device reports them on iAPI3, with
                                // no rescaling.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.WB.Manual.BGain":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Exposure.Auto.WdrMode":
                                // ON and OFF become the enabled and disabled labels.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_WDR_ENABLED + "=" + GetValueTranslation(ConvertWDRValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString())));
                                break;
                            case "ImageSource.Exposure.Auto.WdrLevel":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_WDR_LEVEL + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Exposure.BrightObj.Mode":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Device.IR.IlluminationControl":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR + "=" + GetValueTranslation(ConvertIRIlluminatorValues(dev.SpecificIAPIVer, dev.IAPIVersion, values.ElementAt(indexCounter).ToString())));
                                break;
                            case "ImageSource.Device.DayNight.IR.Focus.Enabled":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IR_COMPENSATE + "=" + GetValueTranslation(ConvertIRCompensateValues(dev, values.ElementAt(indexCounter).ToString())));
                                break;
                            // The key SeparateKeyFromValue gives to IR compensate script calls.
                            // The value is the payload that ConvertIRCompensateValues maps to
                            // enabled or disabled on Version3 and Version3_3 devices.
                            case @"php/doAjax.php?script":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IR_COMPENSATE + "=" + GetValueTranslation(ConvertIRCompensateValues(dev, values.ElementAt(indexCounter).ToString())));
                                break;
                            case "TDN Modes":
                                // Handles a TDN Modes key carrying a plain mode name. A name
                                // outside the five listed adds nothing.
                                if (values.ElementAt(indexCounter).ToString().Equals("Auto Low")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_LOW);
                                } else if (values.ElementAt(indexCounter).ToString().Equals("Auto Mid")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_MID);
                                } else if (values.ElementAt(indexCounter).ToString().Equals("Auto High")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_HIGH);
                                } else if (values.ElementAt(indexCounter).ToString().Equals("Forced B/W")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_FORCED_BW);
                                } else if (values.ElementAt(indexCounter).ToString().Equals("Forced Color")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_FORCED_COLOR);
                                }
                                break;
                            case "Date":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_DATE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Time":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TIME + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Admin Password":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Admin Username":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ADMIN_USERNAME + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Motion Detection":
                                // The key and value are joined again and compared as one string,
                                // so only the six exact values listed get a label. Any other
                                // Motion Detection value is kept with its raw key.
                                if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Enabled")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Disabled")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_DISABLED_VALUE);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: Record")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_RECORD);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: SMTP")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_EMAIL);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: FTP")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_FTP);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: CIFS")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_CIFS);
                                } else {
                                    friendlyKeys.Add(key + "=" + values.ElementAt(indexCounter).ToString());
                                }
                                break;
                            case "Mount Type":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOUNT_TYPE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Record.Enabled":
                                // Record.Enabled uses the same 1 or 0 reading as the other iAPI3
                                // switches.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_EVENT_RECORDING + "=" + GetValueTranslation(ConvertBoolToString(values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Record.Backfill.Monitored.IPAddress":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_VE_IP_ADDRESS_BACKFILL + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Record.StreamId":
                                // GetValueTranslation leaves a number such as "2" as it is, and
                                // ConvertStreamValues then turns it into the Stream 2 label.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_RECORD_SOURCE + "=" + ConvertStreamValues(GetValueTranslation(values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Network.IPv4.DNS":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Network.IPv4.IPAddress":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV4_ADDRESS + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Network.IPv4.Gateway":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV4_GATEWAY + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Network.IPv4.SubnetMask":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "System.PartnerId":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PARTNER_ID + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "System.Config":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_CONFIG_FILE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Exposure.Mode":
                                // The lowercase device word is title-cased by
                                // ConvertExposureModeValues, and GetValueTranslation then maps
                                // "Auto" to its bright-objects label.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE + "=" + GetValueTranslation(ConvertExposureModeValues(values.ElementAt(indexCounter).ToString())));
                                break;
                            case "Security.SessionAuthentication":
                                // Basic and Digest become their resource labels, which
                                // GetValueTranslation passes through.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_AUTHENTICATION + "=" + GetValueTranslation(ConvertAuthenticationValues(values.ElementAt(indexCounter).ToString())));
                                break;
                            default:
                                // Stream keys carry the current stream number, so they are matched
                                // here against keys built from streamNumber rather than against
                                // fixed case labels. A key for a different stream falls to the raw
                                // output at the end.
                                if (key == string.Format("Stream.{0}.Enabled", streamNumber)) {
                                    // The label is the stream-1 label with its last character
                                    // replaced by the current stream number.
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION + "=" + Properties.Resources.DISPLAYKEY_STREAM1.Substring(0, Properties.Resources.DISPLAYKEY_STREAM1.Length - 1) + streamNumber);
                                } else if (key == string.Format("Stream.{0}.Codec", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CODEC + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.Resolution", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.FrameRate", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.MJPEG.Quality", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.H264.GOP", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.H264.RateControl", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.H264.Quality", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.H264.CBRBitrate", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key == string.Format("Stream.{0}.H264.CVBRMaxBitrate", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CVBR_MAX_BIT_RATE + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key.Contains("ImageSource.Device.DayNight.Mode")) {
                                    #region TDN Mode setting with Day/Night thresholds
                                    String dayNightFormat = @"ImageSource.Device.DayNight.Mode={0}&ImageSource.Device.DayNight.D2NThreshold={1}&ImageSource.Device.DayNight.N2DThreshold={2}";
                                    // Rebuilds the device line from the key and its value, which
                                    // were split on the first '=' only.
                                    String dayNightValue = key + "=" + values.ElementAt(indexCounter).ToString();
                                    // Each Auto mode accepts both threshold pairs, the one written
                                    // with IR illumination enabled and the one without. A line
                                    // matching none of the five adds nothing.
                                    if (dayNightValue == String.Format(dayNightFormat, "Auto", "2", "5") || dayNightValue == String.Format(dayNightFormat, "Auto", "2", "8")) {
                                        friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_LOW);
                                    } else if (dayNightValue == String.Format(dayNightFormat, "Auto", "4", "10") || dayNightValue == String.Format(dayNightFormat, "Auto", "4", "13")) {
                                        friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_MID);
                                    } else if (dayNightValue == String.Format(dayNightFormat, "Auto", "7", "15") || dayNightValue == String.Format(dayNightFormat, "Auto", "7", "20")) {
                                        friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_HIGH);
                                    } else if (dayNightValue == "ImageSource.Device.DayNight.Mode=Forced B/W") {
                                        friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_FORCED_BW);
                                    } else if (dayNightValue == "ImageSource.Device.DayNight.Mode=Forced Color") {
                                        friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_FORCED_COLOR);
                                    }
                                    #endregion
                                } else {
                                    // Unknown iAPI3 keys are kept exactly as the device sent them.
                                    friendlyKeys.Add(key + "=" + values.ElementAt(indexCounter).ToString());
                                }
                                break;
                        }
                    } else {
                        // Runs for every version other than iAPI3. Most values here are shown
                        // without GetValueTranslation.
                        switch (key) {
                            case "Security.Mode":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE + "=" + ConvertEnhancedSecurityValues(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Time.TimeZone":
                                // The numeric iAPI2 index becomes an offset label, so "68" is
                                // shown as "(UTC+05:30)".
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TIME_ZONE + "=" + ConvertTimeZoneEnum(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                                break;
                            case "Time.NTP.Server":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_NTP_SERVER + "=" + values.ElementAt(indexCounter).ToString());
                                break;
                            case "Network.Dhcp":
                                // iAPI2 DHCP uses 1 and 0 like the other switches, so "1" gives
                                // the enabled label.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IPV4_DHCP + "=" + ConvertBoolToString(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "AutoFocus":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_AUTO_FOCUS + "=" + Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                                indexCounter--; //Stay at ImageSource.Sensor.WhiteBalanceMode position to display correct value
                                break;
                            case "Time.ServerDate":
                                // ConvertInvalidTimeDateFormat pads each field to two characters
                                // and, for a date, reverses the field order, so "2015/3/7" is
                                // shown as "07/03/2015".
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_DATE + "=" + ConvertInvalidTimeDateFormat(values.ElementAt(indexCounter).ToString(), "Date"));
                                break;
                            case "Time.ServerTime":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TIME + "=" + ConvertInvalidTimeDateFormat(values.ElementAt(indexCounter).ToString(), "Time"));
                                break;
                            case "ImageSource.Sensor.WhiteBalanceMode":
                                // iAPI2 white balance is inverted: "0" is shown as enabled and "1"
                                // as disabled.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE + "=" + ConvertAutoWhiteBalance(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Sensor.Saturation":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_SATURATION + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.Sensor.Contrast":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.Sensor.Brightness":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "ImageSource.Sensor.Sharpness":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS + "=" + ConvertPictureSettingsValueIntoUI(values.ElementAt(indexCounter).ToString(), dev));
                                break;
                            case "Image.Appearance.GamingMode":
                                // iAPI2 gaming mode reads 1 as enabled and 0 as disabled.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_GAMING_MODE + "=" + ConvertGamingModeValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Sensor.MWB.RGain":
                                // iAPI2 reports the integer scale, which
                                // ConvertManualWhiteBalanceValues turns into a gain, so 50 is
                                // shown as 2.2.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED + "=" + ConvertManualWhiteBalanceValues(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Sensor.MWB.BGain":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE + "=" + ConvertManualWhiteBalanceValues(values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Sensor.AE.AEWdrMode":
                                // AEWdrMode carries both the switch and the level. Values 0 and 1
                                // are read as the WDR switch. A larger value is a level stored
                                // plus one, so 4 is shown as WDR Level=3. A non-numeric value
                                // throws and ends the loop.
                                if (Convert.ToInt32(values.ElementAt(indexCounter)) <= 1) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_WDR_ENABLED + "=" + ConvertWDRValues(dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                                } else {
                                    int level = Convert.ToInt32(values.ElementAt(indexCounter));
                                    level--;
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_WDR_LEVEL + "=" + level);
                                }
                                break;
                            case "ImageSource.Device.IR.IlluminationControl":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR + "=" + ConvertIRIlluminatorValues(dev.SpecificIAPIVer, dev.IAPIVersion, values.ElementAt(indexCounter).ToString()));
                                break;
                            case "ImageSource.Device.ICR.Mode":
                                #region TDN Mode setting with Int from 0 to 2
                                // The ICR mode value may chain a ThresholdLevel setting with '&',
                                // so the device line, rebuilt from key and value, is compared in
                                // full. Threshold 2, 1 and 0 correspond to Auto Low, Mid and High.
                                String iAPIsetValue = key + "=" + values.ElementAt(indexCounter).ToString();
                                if (iAPIsetValue == @"ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=2") {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_LOW);
                                } else if (iAPIsetValue == @"ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=1") {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_MID);
                                } else if (iAPIsetValue == @"ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=0") {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_AUTO_HIGH);
                                } else if (iAPIsetValue == @"ImageSource.Device.ICR.Mode=1") {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_FORCED_BW);
                                } else if (iAPIsetValue == @"ImageSource.Device.ICR.Mode=2") {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TDN_MODES + "=" + Properties.Resources.DISPLAYKEY_TDN_FORCED_COLOR);
                                }
                                #endregion
                                // An ICR mode line outside the five combinations adds nothing.
                                break;
                            case "IGNORE":
                                // The placeholder written for Stream Configuration on iAPI2. The
                                // label is the stream-1 label minus its last character, then a
                                // space and the current stream number.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION + "=" + Properties.Resources.DISPLAYKEY_STREAM1.Substring(0, Properties.Resources.DISPLAYKEY_STREAM1.Length - 1) + " " + streamNumber);
                                break;
                            case "Image.Appearance.PrimaryStream":
                            case "Image.Appearance.SecondaryStream":
                                // The codec value holds the codec followed by a size label such as
                                // "(720P)", and the text before the first '(' is kept as the
                                // codec. A value with no '(', or one starting with '(', is shown
                                // whole.
                                int resolutionStringIndex = values.ElementAt(indexCounter).ToString().IndexOf("(");
                                if (resolutionStringIndex > 0) {
                                    String resolutionValueSubstringForCodec = (values.ElementAt(indexCounter).ToString()).Substring(0, resolutionStringIndex);
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CODEC + "=" + resolutionValueSubstringForCodec);
                                } else {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CODEC + "=" + values.ElementAt(indexCounter).ToString());
                                }
                                break;
                            case "Date":
                                // On iAPI2 the plain Date, Time and admin entries are shown
                                // exactly as received, with no padding or lookup.
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_DATE + "=" + values.ElementAt(indexCounter).ToString());
                                break;
                            case "Time":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_TIME + "=" + values.ElementAt(indexCounter).ToString());
                                break;
                            case "Admin Password":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD + "=" + values.ElementAt(indexCounter).ToString());
                                break;
                            case "Admin Username":
                                friendlyKeys.Add(Properties.Resources.DISPLAYKEY_ADMIN_USERNAME + "=" + values.ElementAt(indexCounter).ToString());
                                break;
                            case "Motion Detection":
                                if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Enabled")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Disabled")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_DISABLED_VALUE);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: Record")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_RECORD);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: SMTP")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_EMAIL);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: FTP")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_FTP);
                                } else if ((key + "=" + values.ElementAt(indexCounter).ToString()).Equals("Motion Detection=Action Event: CIFS")) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + Properties.Resources.DISPLAYKEY_MOTION_DETECTION_CIFS);
                                } else {
                                    friendlyKeys.Add(key + "=" + values.ElementAt(indexCounter).ToString());
                                }
                                break;
                            default:
                                // Frame rate, resolution, rate control, MJPEG quality, bit rate
                                // and QP keys are matched for streams 1 and 2 whatever
                                // streamNumber is. The GOP key is matched only for the current
                                // stream. Resolution keys use the iAPI2 numbering, 5 and 4.
                                if (key.Equals(string.Format("Image.Appearance.H264{0}FrameRate", "1")) || key.Equals(string.Format("Image.Appearance.H264{0}FrameRate", "2")) ||
                                    key.Equals(string.Format("Image.Appearance.Jpeg{0}FrameRate", "1")) || key.Equals(string.Format("Image.Appearance.Jpeg{0}FrameRate", "2"))) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE + "=" + values.ElementAt(indexCounter).ToString());
                                } else if (key.Equals(string.Format("Image.Appearance.Stream{0}Resolution", "5")) || key.Equals(string.Format("Image.Appearance.Stream{0}Resolution", "4"))) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION + "=" + values.ElementAt(indexCounter).ToString());
                                } else if(key == string.Format("Image.Appearance.H264{0}GOP", streamNumber)) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                } else if (key.Equals(string.Format("Image.Appearance.H264{0}RateControl", "1")) || key.Equals(string.Format("Image.Appearance.H264{0}RateControl", "2"))) {
                                    // "0" and "1" become CBR and VBR; any other number shows as
                                    // empty.
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL + "=" + ConvertRateControlForIAPI2(values.ElementAt(indexCounter).ToString()));
                                } else if (key.Equals(string.Format("Image.Appearance.Jpeg{0}Quality", "1")) || key.Equals(string.Format("Image.Appearance.Jpeg{0}Quality", "2"))) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY + "=" + values.ElementAt(indexCounter).ToString());
                                } else if (key.Equals(string.Format("Image.Appearance.H264{0}BitRate", "1")) || key.Equals(string.Format("Image.Appearance.H264{0}BitRate", "2"))) {
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE + "=" + values.ElementAt(indexCounter).ToString());
                                } else if (key.Equals(string.Format("Image.Appearance.H264{0}QP", "1")) || key.Equals(string.Format("Image.Appearance.H264{0}QP", "2"))) {
                                    // QP 0 to 4 becomes the highest to lowest quality label; any
                                    // other number shows as empty.
                                    friendlyKeys.Add(Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY + "=" + ConvertVBRQualityForIAPI2(values.ElementAt(indexCounter).ToString()));
                                } else {
                                    // Anything else goes through both lookup tables. A key missing
                                    // from GetKeyTranslation yields an empty label before the '='.
                                    friendlyKeys.Add(GetKeyTranslation(key) + "=" + GetValueTranslation(values.ElementAt(indexCounter).ToString()));
                                }
                                break;
                        }
                    }
                    // One step per key, matching the one value each key=value entry added; the
                    // AutoFocus cases undo this step for their key.
                    indexCounter++;
                }
            } catch (Exception ex) {
                // An exception stops the walk. The entries already added are returned, and
                // indexCounter stays where the failure happened.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return friendlyKeys;
        }

        private String GetIAPIListElement(String value) {
            // Builds the iAPI2 ICR command for a TDN mode name. The Auto modes chain a
            // ThresholdLevel with '&': Low is 2, Mid 1 and High 0. Forced B/W is mode 1 and Forced
            // Color is mode 2. Any other name returns an empty string. A null name throws in
            // Equals and is traced, which also gives an empty string.
            String iAPIvalue = "";
            try {
                if (value.Equals("Auto Low")) {
                    iAPIvalue = @"ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=2";
                } else if (value.Equals("Auto Mid")) {
                    iAPIvalue = @"ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=1";
                } else if (value.Equals("Auto High")) {
                    iAPIvalue = @"ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=0";
                } else if (value.Equals("Forced B/W")) {
                    iAPIvalue = "ImageSource.Device.ICR.Mode=1";
                } else if (value.Equals("Forced Color")) {
                    iAPIvalue = "ImageSource.Device.ICR.Mode=2";
                }
            } catch (Exception ex) {
                Trace.WriteLine("Exception Error:" + ex.ToString());
            }
            return iAPIvalue;
        }

        //iAPI3 Convert Friendly GamingMode
        private String ConvertGamingModeValues(IAPIType iAPIVersion, String param) {
            // iAPI3 uses the words Gaming and None, and iAPI2 uses 1 and 0. UI words are tested
            // first, then device words, and any other input gives an empty string.
            String outputValue = "";
            if (iAPIVersion == IAPIType.iAPI3) {
                if (param == "Enabled") {
                    outputValue = "Gaming";
                } else if (param == "Disabled") {
                    outputValue = "None";
                }
                if (param == "Gaming") {
                    outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (param == "None") {
                    outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            } else if (iAPIVersion == IAPIType.iAPI2) {
                if (param == "Enabled") {
                    outputValue = "1";
                } else if (param == "Disabled") {
                    outputValue = "0";
                }
                if (param == "1") {
                    outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
                } else if (param == "0") {
                    outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
                }
            }
            return outputValue;
        }

        //Convert Picture settings UI value into iAPI call value to set
        private String ConvertPictureSettingsValueIntoIAPICall(String iAPIValue, iAPIDevice dev) {
            // Rescales a UI picture value to the device's signed range. On iAPI3 the loop adds 2
            // for each step above 1, and values over 50 get one more 2, so the result skips 0: 1
            // gives -100, 50 gives -2, 51 gives 2 and 100 gives 100. On iAPI2 the value is
            // multiplied by 2.55, rounded and shifted down by 127: 0 gives -127 and 100 gives 128.
            // Non-numeric input, or another version, returns the starting -100.
            int convert_by = -100;
            int iAPIvalue = 127;
            try {
                int uiValue = Convert.ToInt32(iAPIValue);
                if (dev.IAPIVersion == IAPIType.iAPI3) {
                    for (int i = 1; i < uiValue; i++) {
                        convert_by += 2;
                    }
                    if (uiValue > 50) {
                        convert_by += 2;
                    }
                } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                    // Math.Round rounds halves to even, so 50 × 2.55 = 127.5 becomes 128, and the
                    // result is 1.
                    convert_by = (int)Math.Round(uiValue * 2.55);
                    convert_by -= iAPIvalue;
                }
            } catch (Exception ex) {
                Trace.WriteLine("Excepetion Error: " + ex.ToString());
            }
            return convert_by.ToString();
        }

        //Convert Picture settings iAPI output value into UI value
        private String ConvertPictureSettingsValueIntoUI(String iAPIValue, iAPIDevice dev) {
            String uiValue = "";
            // This conversion sits outside the try, so non-numeric input throws to the caller
            // instead of being traced here.
            int iAPIvalue = Convert.ToInt32(iAPIValue);
            int convert_by = 0;
            try {
                int checkValue = Convert.ToInt32(iAPIValue);
                if (dev.IAPIVersion == IAPIType.iAPI3) {
                    // This is the inverse of the iAPI3 rescale, using integer division, with 1
                    // added for negative values: -100 gives 1, -2 gives 50, 2 gives 51 and 100
                    // gives 100.
                    convert_by = (100 + iAPIvalue) / 2;
                    if (iAPIvalue < 0) {
                        convert_by += 1;
                    }
                    uiValue = convert_by.ToString();
                } else if (dev.IAPIVersion == IAPIType.iAPI2) {
                    // Non-negative values are shifted up by 128 and negative ones by 127, then
                    // divided by 2.55 and rounded: -127 gives 0 and 128 gives 100. Another version
                    // returns an empty string.
                    if (checkValue >= 0) {
                        checkValue += 128;
                    } else {
                        uiValue = checkValue.ToString().Substring(1);
                        checkValue += 127;
                    }
                    convert_by = (int)Math.Round(checkValue / 2.55);
                    uiValue = convert_by.ToString();
                }
            } catch (Exception ex) {
                Trace.WriteLine("Excepetion Error: " + ex.ToString());
            }
            return uiValue;
        }

        //UI Convert iAPI output value to a Readable UI value for Enhanced Security Mode
        private String ConvertEnhancedSecurityValues(String value) {
            // Compares with the resource labels first, turning the enabled label into Enhanced and
            // the disabled label into Standard for the device. It then maps the device words back
            // to those labels. Unmatched input gives an empty string.
            String outputValue = "";

            if (value == Properties.Resources.DISPLAYKEY_ENABLED_VALUE) {
                outputValue = "Enhanced";
            } else if (value == Properties.Resources.DISPLAYKEY_DISABLED_VALUE) {
                outputValue = "Standard";
            } else if (value == "Standard") {
                outputValue = Properties.Resources.DISPLAYKEY_DISABLED_VALUE;
            } else if (value == "Enhanced") {
                outputValue = Properties.Resources.DISPLAYKEY_ENABLED_VALUE;
            }
            return outputValue;
        }

        private String ConvertStreamValues(String value) {
            // Maps "Stream 1" to "Stream 3" onto the digits "1" to "3" for the device, and the
            // digits back to the resource labels. Anything else, such as "4", passes through
            // unchanged.
            String outputValue = "";
            if (value == "Stream 1") {
                outputValue = "1";
            } else if (value == "Stream 2") {
                outputValue = "2";
            } else if (value == "Stream 3") {
                outputValue = "3";
            } else if (value == "1") {
                outputValue = Properties.Resources.DISPLAYKEY_STREAM1;
            } else if (value == "2") {
                outputValue = Properties.Resources.DISPLAYKEY_STREAM2;
            } else if (value == "3") {
                outputValue = Properties.Resources.DISPLAYKEY_STREAM3;
            } else {
                outputValue = value;
            }
            return outputValue;
        }

    }
}
