/*
 * Collects the bulk-configuration commands from the list view, checks that related settings are
 * given together, reads a camera's current values back into the list view, and hands the final
 * per-device command lists to a summary dialog. The list view is the shared state: each item's Tag
 * holds a "key=value" string and its second sub-item holds the displayed value.
 * SetCurrentUserFriendlyCMDList copies the usable tags into the currentUserFriendlyKeys field, and
 * the NTP, IR/TDN and white-balance checks then read that list and set flag fields.
 * RetriveDevicePropertiesToTemplate rebuilds the list view from camera reads, and
 * SetConfigSettings converts the list into device commands and opens the summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Configuration;
using System.Security.Cryptography;
using System.IO;

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        /// <summary>
        /// Builds one device command list per supported device, rewrites the motion-detection
        /// entries, runs the firmware warning check, then shows the summary modally and closes this
        /// form. The listOfiAPICommands argument is overwritten inside the first loop, so its
        /// incoming value is never read. listOfListsOfCommands is appended to, so the caller's list
        /// grows, and any lists it already held are filtered and passed on as well.
        /// </summary>
        private void SetConfigSettings(List<iAPIDevice> supportedDeviceList, List<iAPIDevice> notSupportedDeviceList, List<string> userFriendlylistOfiAPICommands, List<string> listOfiAPICommands, List<List<string>> listOfListsOfCommands)
        {
            // The filtered copy the summary form receives: one inner list for each entry of
            // listOfListsOfCommands, in the same order.
            List<List<string>> listOfListsOfCommands_Valid = new List<List<string>>();
            List<string> validiAPICommads;
            List<string> listOfCommand_ActiveConfigureList = new List<string>();

		    #region Prepare Commands to Update
            foreach (iAPIDevice device in supportedDeviceList)
            {
                // Every device gets a converter built from the same friendly list and stream
                // settings; only the device passed to ConvertInToIAPIcmd changes between
                // iterations.
                iAPICommandsConversion c_icmd = new iAPICommandsConversion(userFriendlylistOfiAPICommands, usersStreamConfigSettings);
                listOfiAPICommands = c_icmd.ConvertInToIAPIcmd(device);
                listOfListsOfCommands.Add(listOfiAPICommands);
            }
            foreach (List<string> listOfCommands in listOfListsOfCommands)
            {
                validiAPICommads = new List<string>();
                foreach (string command in listOfCommands)
                {
                    string localCommand = "";
                    // Only commands containing "Motion Detection" are rewritten; every other
                    // command is copied unchanged at the else branch. A motion command that
                    // matches none of the exact forms below is not added, so it is dropped from
                    // that device's list.
                    if (command.Contains("Motion Detection"))
                    {
                        if (command.Equals("Motion Detection=Enabled") || command.Equals("Motion Detection=Disabled"))
                        {
                            // Example: with cmd_MotionDetectionMask "" and
                            // cmd_MotionDetectionSettings "0", "Motion Detection=Enabled" becomes
                            // "[Motion Detection=Enabled]0". With any other mask or settings
                            // value, the mask is appended after a "|" separator.
                            if ((cmd_MotionDetectionMask == "") && (cmd_MotionDetectionSettings == "0"))
                            {
                                localCommand = "[" + command + "]" + cmd_MotionDetectionSettings;
                            }
                            else
                            {
                                localCommand = "[" + command + "]" + cmd_MotionDetectionSettings + "|" + cmd_MotionDetectionMask;
                            }
                            validiAPICommads.Add(localCommand);
                        }
                        else if (command.Equals("Motion Detection=Action Event: Record"))
                        {
                            // Each action-event command is wrapped in brackets and followed by its
                            // matching cmd_MotionDetectionEvent_ field (Record, Email, FTP or
                            // CIFS).
                            localCommand = "[" + command + "]" + cmd_MotionDetectionEvent_Record;
                            validiAPICommads.Add(localCommand);
                        }
                        else if (command.Equals("Motion Detection=Action Event: SMTP"))
                        {
                            localCommand = "[" + command + "]" + cmd_MotionDetectionEvent_Email;
                            validiAPICommads.Add(localCommand);
                        }
                        else if (command.Equals("Motion Detection=Action Event: FTP"))
                        {
                            localCommand = "[" + command + "]" + cmd_MotionDetectionEvent_FTP;
                            validiAPICommads.Add(localCommand);
                        }
                        else if (command.Equals("Motion Detection=Action Event: CIFS"))
                        {
                            localCommand = "[" + command + "]" + cmd_MotionDetectionEvent_CIFS;
                            validiAPICommads.Add(localCommand);
                        }
                    }
                    else
                    {
                        validiAPICommads.Add(command);
                    }
                }
                listOfListsOfCommands_Valid.Add(validiAPICommads);
            }
		    #endregion
            #region Get Active Configure List
            // The warning check is given the raw "key=value" tags as the list view holds them now,
            // not the converted device commands.
            foreach (ListViewItem lvi in listView_iAPIcmds.Items)
            {
                listOfCommand_ActiveConfigureList.Add(lvi.Tag.ToString()); //friendly key then value
            }
            #endregion
            #region Check any Warning Messages
            // The helper is constructed with the two firmware-mix flags, so the warning it may
            // raise depends on which iAPI versions are among the discovered devices.
            IAPIFirmwareHelper iAPIhelper = new IAPIFirmwareHelper(areThereAnyIAPI3_3Devices, areThereAnyIAPI3AndIAPI2Devices);
            iAPIhelper.CheckForCustomWarningMessage(supportedDeviceList, userFriendlylistOfiAPICommands, listOfCommand_ActiveConfigureList);
            #endregion
            #region Display config.
            BulkConfigurationSummaryForm summaryForm = new BulkConfigurationSummaryForm(notSupportedDeviceList, supportedDeviceList, listOfListsOfCommands_Valid, usersStreamConfigSettings, acFilePath);
            // The form hides before ShowDialog, which blocks until the summary closes.
            // GetDevicesToUpdate therefore reads the summary's final selection, and it is stored
            // in devicesToUpdated before this form closes.
            this.Hide();
            summaryForm.StartPosition = FormStartPosition.CenterParent;
            summaryForm.ShowDialog();
            devicesToUpdated = summaryForm.GetDevicesToUpdate();
            #endregion
            this.Close();
        }

        /// <summary>
        /// Returns true only when the user answers Yes to the first box and, if the list holds the
        /// exact string "Enhanced Security Mode=Enabled", also answers Yes in the custom dialog.
        /// Any other value of that key, or a different casing, skips the second dialog.
        /// </summary>
        private bool ConfirmSettings(List<string> friendlyKeys)
        {
            // Confirm the setting to Update
            if (MessageBox.Show(DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_CONFIRM_SETTINGS, DiscoveryTool.Properties.Resources.MESSAGE_STREAM_CONFIGURATION_WARNING_TITLE, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // When encompass mode is enabled, Do you agree that enhanced security mode for encompass/ wireless portal device or the master device for an encompass installation has been enabled?
                bool isEnhancedSecurityEnabled = false;
                foreach (string friendlyKey in friendlyKeys)
                {
                    if (friendlyKey == "Enhanced Security Mode=Enabled")
                    {
                        isEnhancedSecurityEnabled = true;
                        break;
                    }
                }
                if (isEnhancedSecurityEnabled)
                {
                    EnhancedSecurityCustomDialog enhancedSecurityCustomDialog = new EnhancedSecurityCustomDialog();
                    enhancedSecurityCustomDialog.StartPosition = FormStartPosition.CenterParent;
                    enhancedSecurityCustomDialog.ShowDialog();
                    // Closing the custom dialog with any result other than Yes, including No or
                    // the window's close button, cancels the whole confirmation.
                    if (enhancedSecurityCustomDialog.DialogResult != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Appends the usable list view tags to currentUserFriendlyKeys and sets the admin and
        /// enhanced-security flag fields. Nothing here clears the list first, so a second call adds
        /// the same entries again unless the caller empties it.
        /// </summary>
        private void SetCurrentUserFriendlyCMDList()
        {
            // Marks that the current item was already added as a motion action event, so the value
            // branches below do not also add its raw tag. Those branches reset it.
            bool isChromaKey = false;

            foreach (ListViewItem lvi in listView_iAPIcmds.Items)
            {
                string friendlyKey = GetKeyPartFromTag(lvi.Tag.ToString());

                if (friendlyKey.Equals("Motion Detection=Action Event: Record") ||
                    friendlyKey.Equals("Motion Detection=Action Event: SMTP") ||
                    friendlyKey.Equals("Motion Detection=Action Event: FTP") ||
                    friendlyKey.Equals("Motion Detection=Action Event: CIFS"))
                {
                    // The stored entry is the key text with "Motion Detection=" placed in front of
                    // it.
                    friendlyKey = "Motion Detection=" + friendlyKey;
                    currentUserFriendlyKeys.Add(friendlyKey);
                    isChromaKey = true;
                }
                // The admin flags depend only on the key being present, not on its value, and
                // nothing here sets them back to false.
                if (friendlyKey == "Admin Password")
                {
                    isAdminPasswordAdded = true;
                }
                if (friendlyKey == "Admin Username")
                {
                    isAdminUsernameAdded = true;
                }
                // Partial commands does not have any meanings
                // So that CommandConversion classes have empty string for the commands which are required other parameteres.
                // Which means that you can not update those commands without the values.
		      if (lvi.SubItems[1].Text != "")
		      {
                    // This point is reached only when the value column is non-empty. Items whose
                    // value is empty are left out of currentUserFriendlyKeys, because such
                    // commands cannot be sent without a value.
                    if (!isChromaKey)
                    {
                        currentUserFriendlyKeys.Add(lvi.Tag.ToString());
                    }
                    isChromaKey = false;
                    continue;
                }
                else if (friendlyKey == "TrickleStor: Video Edge IP Address")
                {
                    // "TrickleStor: Video Edge IP Address" is the one key that is kept even when
                    // its value column is empty.
                    if (!isChromaKey)
                    {
                        currentUserFriendlyKeys.Add(lvi.Tag.ToString());
                    }
		          isChromaKey = false;
		          continue;	  
                }
            }

                // A second pass finds the first Enhanced Security Mode item and records whether it
                // is present and whether it is enabled.
                foreach (ListViewItem lvi in listView_iAPIcmds.Items)
                {
                    string friendlyKey = GetKeyPartFromTag(lvi.Tag.ToString());

                    if (friendlyKey != "Enhanced Security Mode")
                    {
                        // Each non-matching item before the match resets isEnhancedSecurityAdded.
                        // If no item matches, the flag ends false and isEnhancedSecurityEnabled
                        // keeps whatever value it already had.
                        isEnhancedSecurityAdded = false; 
                        continue;
                    }
                    else
                    {
                        // Only the exact tag "Enhanced Security Mode=Enabled" counts as enabled;
                        // any other value of this key counts as disabled.
                        if (lvi.Tag.ToString() == "Enhanced Security Mode=Enabled")
                        {
                            isEnhancedSecurityEnabled = true;
                        }
                        else
                        {
                            isEnhancedSecurityEnabled = false;
                        }
                        isEnhancedSecurityAdded = true;
                        // The first matching item decides, and later items with the same key are
                        // not examined.
                        break;
                    }
                }
        }
        /// <summary>
        /// Checks the NTP entries in currentUserFriendlyKeys. NTP enabled without a server fails.
        /// NTP disabled with a server asks the user whether to continue. A server given with no NTP
        /// Enabled entry adds "NTP Enabled=Enabled".
        /// </summary>
        private bool IsNTPServerSpecified()
        {
            bool returnValue = true;

            try
            {
                // The three NTP flags are fields that are not reset here, so a true value from an
                // earlier call still counts in this check.
                foreach (string userFriendlyKey in currentUserFriendlyKeys)
                {
                    int indexNumber;
                    // An entry without "=" gives an index of -1, and Substring then throws
                    // ArgumentOutOfRangeException. The catch only traces it, so the method returns
                    // true and the remaining entries are not checked.
                    indexNumber = userFriendlyKey.IndexOf('=');
                    string key = userFriendlyKey.Substring(0, indexNumber);
                    string value = userFriendlyKey.Substring(indexNumber + 1);

                    if (key == "NTP Enabled")
                    {
                        // The entry is rebuilt from key and value and compared exactly; an NTP
                        // Enabled value other than Enabled or Disabled sets neither flag.
                        if (key + "=" + value == "NTP Enabled=Enabled")
                        {
                            isNTP_Enabled_Selected = true;
                        }
                        else if (key + "=" + value == "NTP Enabled=Disabled")
                        {
                            isNTP_Enabled_Not_Selected = true;
                        }
                    }
                    if (key == "NTP Server")
                    {
                        isNTP_Server_Selected = true;
                    }
                }

                // Enabled without a server is always rejected, after a message.
                if (isNTP_Enabled_Selected && ! isNTP_Server_Selected)
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_NTP_SERVER_NEEDS_TO_BE_SPECIFIED);
                    return false;
                }
                if (isNTP_Enabled_Not_Selected && isNTP_Server_Selected)
                {
                    // Disabled with a server lets the user decide: Yes continues with true, and No
                    // returns false at once.
                    DialogResult dialogResult = MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_NTP_SERVER_DESCRIPTION, DiscoveryTool.Properties.Resources.MESSAGE_NTP_SERVER_TITLE, MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        returnValue = true;
                    }
                    else if (dialogResult == DialogResult.No)
                    {
                        return false;
                    }
                }
                // A server on its own turns NTP on by adding "NTP Enabled=Enabled". The append
                // happens after the foreach has finished, so the list is not changed while it is
                // being enumerated.
                if (isNTP_Server_Selected && ! isNTP_Enabled_Selected && ! isNTP_Enabled_Not_Selected)
                {
                    currentUserFriendlyKeys.Add("NTP Enabled=Enabled");
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception Error: " + exception.ToString());
            }

            return returnValue;
        }
        /// <summary>
        /// Requires "IR Illuminator=Enabled" and a "TDN Modes" entry to appear together, and
        /// returns false with a message when only one of them is present. There is no try block
        /// here, so an entry without "=" throws to the caller.
        /// </summary>
        private bool IsIRIlluminationControlSpecified()
        {
            bool returnValue = true;

            foreach (string userFriendlyKey in currentUserFriendlyKeys)
            {
                int indexNumber;
                string key = "";
                string value = "";
                
                indexNumber = userFriendlyKey.IndexOf('=');
                key = userFriendlyKey.Substring(0, indexNumber);
                value = userFriendlyKey.Substring(indexNumber + 1);

                if (key == "IR Illuminator")
                {
                    if (key + "=" + value == "IR Illuminator=Enabled")
                    {
                        // Later entries override earlier ones: Enabled sets the field and Disabled
                        // clears it. Any other value leaves it as it was, including a value kept
                        // from an earlier call.
                        isEnable_IR_IlluminationControl_Selected = true;
                    }
                    else if(key + "=" + value == "IR Illuminator=Disabled")
                    {
                        isEnable_IR_IlluminationControl_Selected = false;
                    }
                }
                if (key == "TDN Modes")
                {
                    isTDN_Modes_Selected = true;
                }
            }

            // The two conditions exclude each other, so at most one of the two messages is shown.
            if (isEnable_IR_IlluminationControl_Selected && ! isTDN_Modes_Selected)
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_TDN_NEEDS_TO_BE_SPECIFIED);
                returnValue = false;
            }
            if (isTDN_Modes_Selected && ! isEnable_IR_IlluminationControl_Selected)
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_IR_ILLUMINATION_NEEDS_TO_BE_SPECIFIED);
                returnValue = false;
            }

            return returnValue;
        }
        /// <summary>
        /// Accepts three combinations: no white-balance keys, Auto White Balance alone, or both
        /// manual gains without Auto. A missing red or blue gain gets its own message, and every
        /// other mix reaches the generic validation message. Only the presence of the keys matters;
        /// their values are not read.
        /// </summary>
        private bool IsWhiteBalanceSpecified()
        {
            try
            {
                foreach (string userFriendlyKey in currentUserFriendlyKeys)
                {
                    int indexNumber;
                    string key = "";
                    string value = "";
                    // An entry without "=" throws here. The catch traces the error and the method
                    // falls through to return true.
                    indexNumber = userFriendlyKey.IndexOf('=');
                    key = userFriendlyKey.Substring(0, indexNumber);
                    value = userFriendlyKey.Substring(indexNumber + 1);

                    if (key.Equals("Auto White Balance"))
                    {
                    isAutoWhiteBalance_Selected = true;
                }
                    else if (key.Equals("Manual White Balance: Blue"))
                    {
                    isBlueGain_Specified = true;
                }
                    else if (key.Equals("Manual White Balance: Red"))
                    {
                        isRedGain_Specified = true;
                    }
                }

                // Example: Auto White Balance together with Manual White Balance: Red matches none
                // of the first five branches and ends in the final else, returning false.
                if ((!isAutoWhiteBalance_Selected) && (!isBlueGain_Specified) && (!isRedGain_Specified))
                {
                    // all non selected. We just go to prior iteration
                    return true;
                }
                else if ((isAutoWhiteBalance_Selected) && (!isBlueGain_Specified) && (!isRedGain_Specified))
                {
                    // AWB auto
                    // ok not specify more than AWB
                    return true;
                }
                else if ((!isAutoWhiteBalance_Selected) && (isBlueGain_Specified) && (isRedGain_Specified))
                {
                    // ok to specify manual gains
                    return true;
                }
                else if ((!isAutoWhiteBalance_Selected) && (!isBlueGain_Specified) && (isRedGain_Specified))
                {
                    // missing the Blue gain
                    MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_WB_MANUAL_BLUEGAIN_MISSING, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else if ((!isAutoWhiteBalance_Selected) && (isBlueGain_Specified) && (!isRedGain_Specified))
                {
                    // missing the red gain
                    MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_WB_MANUAL_REDGAIN_MISSING, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                {
                    // this should never happen but if it does.,
                    MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_WB_VALIDATION, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception Error: " + exception.ToString());
            }
            return true;
        }
        /// <summary>
        /// Reads the current value of every key in the list view from the device and rebuilds the
        /// list view with what the camera reports. Stream codec and rate-control differences are
        /// noted and repopulated afterwards.
        /// </summary>
        private void RetriveDevicePropertiesToTemplate(iAPIDevice dev)
        {
            int indexNumber;
            List<string> httpreadReqResultTag = new List<string>();
            List<string> selectedKeylist = new List<string>();
            List<string> httpReadReqResults = new List<string>();

            List<string> currentListOfValues = new List<string>();
            List<string> currentListOfTags = new List<string>();

            string resultTag = "";

            string timeSpecificResult = "";

            string cgiValue = "";
            string cgiKey = "";

            bool isStreamsDifferent = false;
            bool isRateControlsDifferent = false;
            try
            {
                // The UI is disabled for the whole read. It is re-enabled on the success
                // path; if an exception is caught, the message box is shown and the UI is
                // re-enabled as well.
                SetUISettings(false);
                string loginName = dev.UserName;
                string loginPassword = dev.Password;
                // Three lists are filled in list view order and later read with the same index i:
                // the tags to convert, the original tags, and the displayed "key=value" text. The
                // displayed text is the fallback when a read fails.
                foreach (ListViewItem lvi in listView_iAPIcmds.Items)
                {
                    httpReadReqResults.Add(lvi.Tag.ToString());     // key=value
                    currentListOfTags.Add(lvi.Tag.ToString());      // key=value
                    currentListOfValues.Add(lvi.SubItems[0].Text + "=" + lvi.SubItems[1].Text);     // key=value
                }
                // convert into iAPI device command then request it to camera.
                iAPICommandsConversion c_icmd = new iAPICommandsConversion(httpReadReqResults, usersStreamConfigSettings);
                // Index i later addresses selectedKeylist, currentListOfTags and
                // currentListOfValues together, so the conversion has to yield one command per
                // list view item in the same order. If it yields more commands than there are
                // items, ElementAt throws and the outer catch shows the error.
                httpReadReqResults = c_icmd.ConvertInToIAPIcmd(dev);

                foreach (string cmd in httpReadReqResults)
                {
                    indexNumber = cmd.IndexOf('=');
                    // Example: "Stream.1.Codec=H264" contributes the key "Stream.1.Codec". A
                    // command with no "=", or one starting with it, is kept whole as the key.
                    if (indexNumber > 0) //"=" was found, so its not the last key
                    {
                        selectedKeylist.Add(cmd.Substring(0, indexNumber));
                    }
                    else //its the last key so no "=" was found
                    {
                        selectedKeylist.Add(cmd);
                    }
                }

                // The same list is reused to collect the read results, one per key, in key order.
                httpReadReqResults.Clear();
                IAPIManager m_ipmgr = new IAPIManager();

                // CustomDigestAuth Keeps calling same wbclient to send multiple GET requests.
                // GetHttpReadRequestResult method creat and terminate objects for sending each requests.
                // In case of Insight camera, unsuccessful attempts to make multiple requests.
                IAPIManager.CustomDigestAuth customAuthObj = new IAPIManager.CustomDigestAuth(
                                                            IAPIManager.CgiType.Element,
                                                            IAPIManager.ActionType.Read,
                                                            dev);                

                // Each selected key is read once, using the path that matches the camera type and
                // the key.
                for (int i = 0; i < selectedKeylist.Count; i++)
                {
                    // Non-Insight cameras are read with GetHttpReadRequestResult for each key.
                    // Insight cameras go through the shared digest object below.
                    if (!dev.IsInsightCamera)
                    {
                        //============================================================================================================================
                        // Retrieve Time and Date
                        //============================================================================================================================
                        if (selectedKeylist.ElementAt(i) == "Time" && dev.IAPIVersion == IAPIType.iAPI3)
                        {
                            // On iAPI3, Time is assembled from three separate reads. "Time=::"
                            // means all three parts came back empty, so nothing is added for this
                            // key. The continue skips the generic read.
                            timeSpecificResult = IAPITimeAndDateConvertion("Time", dev, m_ipmgr);
                            if (timeSpecificResult != "Time=::")
                            {
                                httpReadReqResults.Add(timeSpecificResult);
                            }
                            continue;
                        }
                        else if (selectedKeylist.ElementAt(i) == "Date" && dev.IAPIVersion == IAPIType.iAPI3)
                        {
                            // Same as Time: "Date=//" means day, month and year were all empty,
                            // and the key is skipped.
                            timeSpecificResult = IAPITimeAndDateConvertion("Date", dev, m_ipmgr);
                            if (timeSpecificResult != "Date=//")
                            {
                                httpReadReqResults.Add(timeSpecificResult);
                            }
                            continue;
                        }

                        //============================================================================================================================
                        // Retrieve TDN
                        //============================================================================================================================
                        else if (selectedKeylist.ElementAt(i) == "ImageSource.Device.ICR.Mode"
                              || selectedKeylist.ElementAt(i) == "ImageSource.Device.DayNight.Mode")
                        {
                            // TDN mode needs two reads, a mode and a threshold, so the
                            // version-specific helper combines them into one "TDN Modes=..."
                            // entry. The entry is added even when the helper returns an empty
                            // string.
                            if (dev.IAPIVersion == IAPIType.iAPI2)
                            {
                                timeSpecificResult = TDNModeConvertion_IAPI2_Multiline(dev, m_ipmgr);
                            }
                            else if (dev.IAPIVersion == IAPIType.iAPI3)
                            {
                                timeSpecificResult = TDNModeConvertion_IAPI3_Multiline(dev, m_ipmgr);
                            }
                            httpReadReqResults.Add(timeSpecificResult);
                        }
                        //============================================================================================================================
                        // Retrieve Multi stream
                        //============================================================================================================================
                        else
                        {
                            if (selectedKeylist.ElementAt(i) == "Stream.1.Codec" ||
                                selectedKeylist.ElementAt(i) == "Stream.2.Codec" ||
                                selectedKeylist.ElementAt(i) == "Stream.1.H264.RateControl" ||
                                selectedKeylist.ElementAt(i) == "Stream.2.H264.RateControl")
                            {
                                // For stream codec and rate-control keys, cgiValue keeps the value
                                // the row currently holds so it can be compared with what the
                                // camera reports.
                                cgiValue = GetValuePartFromTag(currentListOfTags.ElementAt(i));
                            }
                            else if (selectedKeylist.ElementAt(i) == "Image.Appearance.PrimaryStream" ||
                                     selectedKeylist.ElementAt(i) == "Image.Appearance.SecondaryStream" ||
                                     selectedKeylist.ElementAt(i) == "Image.Appearance.H2641RateControl" ||
                                     selectedKeylist.ElementAt(i) == "Image.Appearance.H2642RateControl")
                            {
                                cgiValue = GetValuePartFromTag(currentListOfTags.ElementAt(i));
                            }

                            // Generic single-key read. Its result is compared below when cgiValue
                            // is set, and then stored.
                            resultTag = GetHttpReadRequestResult(m_ipmgr, dev, selectedKeylist.ElementAt(i));

                            // In case of Stream Configuration, we have to check the Auto(IPS Live) Properties with actual settings
                            if (cgiValue != "")
                            {
                                bool errorReturn = false;
                                string cgiKeyToLookUpValueList = "";
                                // Only a result containing "=" is split and compared. Without it,
                                // the comparison is skipped.
                                if (resultTag.Contains("=")) // avoiding error
                                {
                                    cgiKey = GetValuePartFromTag(resultTag);
                                    cgiKeyToLookUpValueList = GetKeyPartFromTag(resultTag);
                                    // Codec mapping example: a camera value containing "MJPEG"
                                    // becomes "MJPEG" and one containing "H264" becomes "H264".
                                    // Any other value is compared as read.
                                    if (cgiKeyToLookUpValueList == "Image.Appearance.PrimaryStream" ||
                                        cgiKeyToLookUpValueList == "Image.Appearance.SecondaryStream")
                                    {
                                        // JPEG       -> MJPEG,  convert JPEG --- > MJPEG
                                        // MPEG4-SP   -> MPEG4,  convert MPEG4-SP --- > MPEG4
                                        // MPEG4-ASP  -> MPEG4,  convert MPEG4-ASP --- > MPEG4
                                        // H.264      -> H.264,  convert H.264 --- > H.264
                                        if (cgiKey.Contains("MJPEG"))
                                        {
                                            cgiKey = "MJPEG";
                                        }
                                        else if (cgiKey.Contains("H264"))
                                        {
                                            cgiKey = "H264";
                                        }
                                    }

                                    // Rate control is read as a number: a value containing "0"
                                    // maps to CBR and one containing "1" maps to VBR. Anything
                                    // else sets errorReturn, and that key is not compared.
                                    if (cgiKeyToLookUpValueList == "Image.Appearance.H2641RateControl" ||
                                        cgiKeyToLookUpValueList == "Image.Appearance.H2642RateControl")
                                    {
                                        // CBR -> CBR,  convert 0 --- > CBR
                                        // VBR -> VBR,  convert 1 --- > VBR
                                        if (cgiKey.Contains("0"))
                                        {
                                            cgiKey = "CBR";
                                        }
                                        else if (cgiKey.Contains("1"))
                                        {
                                            cgiKey = "VBR";
                                        }
                                        else
                                        {
                                            errorReturn = true;
                                        }
                                    }
                                    if (!errorReturn)
                                    {
                                        // Example: the row says VBR and the camera returns 0,
                                        // which maps to CBR. The values differ and cgiValue is a
                                        // rate-control value, so isRateControlsDifferent is set. A
                                        // codec mismatch sets isStreamsDifferent instead.
                                        if (cgiKey != cgiValue)
                                        {
                                            if (cgiValue == "MJPEG" || cgiValue == "H264")
                                            {
                                                isStreamsDifferent = true;
                                            }

                                            if (cgiValue == "VBR" || cgiValue == "CBR" || cgiValue == "CVBR")
                                            {
                                                isRateControlsDifferent = true;
                                            }
                                        }
                                    }
                                    // Cleared after a compared read so the next key is not
                                    // compared against this row's value.
                                    cgiValue = "";
                                }
                            }
                            //=== StreamConfig End

                            if (resultTag != null && resultTag != "")
                            {
                                // A result that is empty, null, or contains "error" in any letter
                                // case is replaced by the row's displayed "key=value", so that row
                                // keeps the value it already showed.
                                if (!resultTag.ToLower().Contains("error"))
                                    httpReadReqResults.Add(resultTag);
                                else
                                    httpReadReqResults.Add(currentListOfValues.ElementAt(i));
                            }
                            else
                                httpReadReqResults.Add(currentListOfValues.ElementAt(i));
                        }
                    }
                    else
                    {
                        //============================================================================================================================
                        // Retrieve Insight
                        //============================================================================================================================
                        string[] selectedKey = { selectedKeylist[i] };
                        // For Insight cameras the shared digest object is pointed at this single
                        // key and sends a GET with the device's credentials. A null reply adds
                        // nothing for this key, and any other reply is trimmed and stored.
                        customAuthObj.UpdateIAPIValue(selectedKey);
                        resultTag = customAuthObj.CreateCustomGetDigestHttpReq(dev.UserName, dev.Password);
                        if (resultTag != null)
                        {
                            resultTag = resultTag.Trim();
                            httpReadReqResults.Add(resultTag);
                        }
                    }
                }

                // convert into user friendly readable commands.
                iAPICommandsConversion c_ifcmd = new iAPICommandsConversion(usersStreamConfigSettings);
                // Converts the device-level results back into friendly "key=value" strings for
                // display.
                httpreadReqResultTag = c_ifcmd.ConvertInToFriendlyKey(dev, httpReadReqResults);

                {
                    // generate itmes one by one
                    // add item in listview
                    listView_iAPIcmds.Items.Clear();
                    // The list view was cleared just before this loop and is rebuilt here. Index i
                    // also reads currentListOfTags, so the friendly results are expected in the
                    // original item order.
                    for (int i = 0; i < httpreadReqResultTag.Count; i++)
                    {
                        string keyValue = httpreadReqResultTag.ElementAt(i).ToString();
                        indexNumber = keyValue.IndexOf('=');

                        ListViewItem lvi = new ListViewItem();
                        // Entries without "=", or with "=" at position 0, produce no row.
                        if (indexNumber > 0)
                        {
                            string key = keyValue.Substring(0, indexNumber);
                            string value = keyValue.Substring(indexNumber + 1);

                            // Excluding the configuration file entry from displaying on the ListView.
                            if (key != "Configuration File")
                        {
                            // The key goes in the first column and the value in the second, which
                            // is the layout the rest of the form reads through SubItems[1].
                            lvi.SubItems.Insert(0, new ListViewItem.ListViewSubItem(lvi, key));
                            lvi.SubItems.Insert(1, new ListViewItem.ListViewSubItem(lvi, value));
                            // Rows whose original tag was a motion-detection action event are
                            // drawn in gray.
                            if (currentListOfTags.ElementAt(i).ToString() == "Motion Detection=Action Event: Record" ||
                                currentListOfTags.ElementAt(i).ToString() == "Motion Detection=Action Event: SMTP" ||
                                currentListOfTags.ElementAt(i).ToString() == "Motion Detection=Action Event: FTP" ||
                                currentListOfTags.ElementAt(i).ToString() == "Motion Detection=Action Event: CIFS")
                            {
                                lvi.ForeColor = System.Drawing.Color.Gray;
                            }
                            // The tag is rebuilt from the freshly read key and value. When that
                            // gives an empty string, the original tag at the same index is used
                            // instead.
                            lvi.Tag = TranslateKeyToTag(key, value);
                            if (lvi.Tag == (object)"")
                            {
                                    lvi.Tag = currentListOfTags.ElementAt(i);
                                }
                                listView_iAPIcmds.Items.Add(lvi);

                            // A key that is shown in the list is removed from the key combo box,
                            // so it cannot be added a second time.
                            comboBox_iAPIKey.Items.Remove(key);
                        }
                    }
                    }

                    // Duplicate rows are removed only after the whole list has been rebuilt.
                    RemoveDuplicateCMDS();

                    // cgiKey holds the camera value from the most recent stream comparison, and
                    // both calls receive that same value.
                    if (isStreamsDifferent)
                    {
                        RePopulateTheListView_StreamConfiguration("Stream Codec", cgiKey);
                    }
                    if (isRateControlsDifferent)
                    {
                        RePopulateTheListView_StreamConfiguration("Stream Rate Control", cgiKey);
                    }
                }
                // re-enabling
                SetUISettings(true);
            }
            catch (Exception exception)
            {
                // The full exception text is shown, and the UI disabled at the start is switched
                // back on so the form is not left unusable.
                MessageBox.Show(exception.ToString(), "Error");
                SetUISettings(true);
            }
        }
        /// <summary>
        /// Loads the named template if it is listed in templateFileNames and its text file exists
        /// under TEMPLATEPATH. Otherwise it reports the template as missing and removes the name
        /// from both the list and the combo box.
        /// </summary>
        private void ValidateTemplate(string templateName)
        {
            bool isFilenameFound = false;
            try
            {
                for (int i = 0; i < templateFileNames.Count; i++)
                {
                    // The path is TEMPLATEPATH + name + TXT_FILE_EXTENSION, and a name only counts
                    // as found when it matches exactly and the file is also on disk.
                    if (templateFileNames.ElementAt(i) == templateName && File.Exists(TEMPLATEPATH + templateFileNames.ElementAt(i) + TXT_FILE_EXTENSION))
                    {
                        UploadTextBaseTemplate(TEMPLATEPATH + templateFileNames.ElementAt(i) + TXT_FILE_EXTENSION);
                        isFilenameFound = true;
                        // continue instead of break means every matching entry is uploaded, so a
                        // name listed twice loads its file twice.
                        continue;
                    }
                }
                // Removing a missing name from both templateFileNames and the combo box stops it
                // from being offered again in this session.
                if (!isFilenameFound)
                {
                    MessageBox.Show(templateName + ".txt " + DiscoveryTool.Properties.Resources.MESSAGE_TEMPLATE_CANNOT_BE_FOUND_DESCRIPTION, DiscoveryTool.Properties.Resources.MESSAGE_TEMPLATE_CANNOT_BE_FOUND_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    templateFileNames.Remove(templateName);
                    comboBox_SelectTemplate.Items.Remove(templateName);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Error: " + exception.ToString());
            }
        }
        /// <summary>
        /// Merges runs of consecutive equal utcHrs values into one entry whose descriptions are
        /// joined with "\r". Example: utcHrs [+1, +1, +2, +3] with utcDes [A, B, C, D] gives
        /// ["A\rB\r", "C", "D"]. The result is shorter than the input whenever a run exists.
        /// </summary>
        private List<string> ConvertToToolTip(List<string> utcHrs, List<string> utcDes)
        {
            List<string> indexToolTip = new List<string>();

            string toolTipString = "";
            bool toolTip = false;
            try
            {
                for (int i = 0; i < utcHrs.Count; i++)
                {
                    // The final index never reaches the merging branch: it is always added as its
                    // own description, even when it has the same utcHrs value as the entry before
                    // it.
                    if (i <= utcHrs.Count - 2)
                    {
                        if (utcHrs.ElementAt(i) != utcHrs.ElementAt(i + 1))
                        {
                            if (toolTip == false)
                            {
                                indexToolTip.Add(utcDes.ElementAt(i));
                                continue;
                            }
                            else
                            {
                                toolTipString += utcDes.ElementAt(i) + "\r";
                                indexToolTip.Add(toolTipString);
                                toolTip = false;
                                toolTipString = "";
                                continue;
                            }
                        }
                        else
                        {
                            // Equal to the next entry: the description is added to the pending
                            // text, and the pending text is added as one entry when the run ends.
                            toolTipString += utcDes.ElementAt(i) + "\r";
                            toolTip = true;
                            continue;
                        }
                    }
                    else
                    {
                        indexToolTip.Add(utcDes.ElementAt(i));
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Error: " + exception.ToString());
            }
            return indexToolTip;
        }
        /// <summary>
        /// Pads a one-character time or date part to two characters. Every time part is padded, but
        /// only date index 0 and 1 (day and month); the year at index 2 is returned unchanged. An
        /// empty part stays empty, and a type other than "Time" or "Date" returns "".
        /// </summary>
        private string ConvertInvalidTimeDateFormat(string param, int index, string type)
        {
            string timeDate = "";
            int paramLength = param.Length;

            try
            {
                if (type == "Time")
                {
                    if (paramLength == 1)
                    {
                        timeDate = "0" + param;
                    }
                    else
                    {
                        timeDate = param;
                    }
                }
                else if (type == "Date")
                {
                    // Example: month "7" at index 1 becomes "07", while a year at index 2 passes
                    // through as read.
                    if (index == 0 || index == 1)
                    {
                        if (paramLength == 1)
                        {
                            timeDate = "0" + param;
                        }
                        else
                        {
                            timeDate = param;
                        }
                    }
                    else
                    {
                        timeDate = param;
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Exception Error: " + exception.ToString());
            }
            return timeDate;
        }
        /// <summary>
        /// Reads the three parts of the camera's server time or date and joins them into
        /// "Time=hh:mm:ss" or "Date=dd/mm/yyyy". Any other type returns "". There is no try block,
        /// so read errors propagate to the caller's catch.
        /// </summary>
        private string IAPITimeAndDateConvertion(string type, iAPIDevice iAPIdevice, IAPIManager iAPIManager)
        {
            List<string> multilineCommands = new List<string>();

            string timeDateResult = "";
            string cgiResult = "";

            int indexNumber, i, j;

            switch (type)
            {
                case "Time":
                    timeDateResult = "Time=";

                    multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=Read&group=Time.ServerTime.Hour");
                    multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=Read&group=Time.ServerTime.Minute");
                    multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=Read&group=Time.ServerTime.Second");

                    for (i = 0; i < 3; i++)
                    {
                        cgiResult = GetHttpReadRequestResult(iAPIManager, iAPIdevice, multilineCommands.ElementAt(i));
                        // The part after the first "=" is kept. If the reply has no "=", IndexOf
                        // returns -1 and Substring(0) keeps the whole reply.
                        indexNumber = cgiResult.IndexOf('=');
                        cgiResult = ConvertInvalidTimeDateFormat(cgiResult.Substring(indexNumber + 1), i, type);

                        timeDateResult += cgiResult + ":";
                    }
                    // Removes the trailing ":" left by the loop. Example: hour "9", minute "5",
                    // second "30" gives "Time=09:05:30". If all three are empty the result is
                    // "Time=::", which the caller skips.
                    timeDateResult = timeDateResult.Substring(0, timeDateResult.Length - 1);

                    break;
                case "Date":
                    timeDateResult = "Date=";

                    multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=Read&group=Time.ServerDate.Day");
                    multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=Read&group=Time.ServerDate.Month");
                    multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=Read&group=Time.ServerDate.Year");

                    for (j = 0; j < 3; j++)
                    {
                        cgiResult = GetHttpReadRequestResult(iAPIManager, iAPIdevice, multilineCommands.ElementAt(j));
                        indexNumber = cgiResult.IndexOf('=');
                        cgiResult = ConvertInvalidTimeDateFormat(cgiResult.Substring(indexNumber + 1), j, type);

                        timeDateResult += cgiResult + "/";
                    }
                    // Removes the trailing "/". Day "3", month "7" and a four-digit year give
                    // "Date=03/07/" followed by that year.
                    timeDateResult = timeDateResult.Substring(0, timeDateResult.Length - 1);

                    break;
            }
            return timeDateResult;
        }
        /// <summary>
        /// Maps the iAPI2 ICR mode and threshold to a TDN mode label. Mode "1" is Forced B/W and
        /// "2" is Forced Color, and both stop after the first read. Mode "0" means auto, and the
        /// threshold "0", "1" or "2" then selects Auto High, Mid or Low.
        /// </summary>
        private string TDNModeConvertion_IAPI2_Multiline(iAPIDevice iAPIdevice, IAPIManager iAPIManager)
        {
            List<string> multilineCommands = new List<string>();

            string tdnModeResult = "";
            string cgiResult = "";
            int indexNumber;

            bool isAutoSwitch = false;

            multilineCommands.Add(iAPIdevice.IPAddress + "/cgi-bin/admin/param.cgi?action=list&group=ImageSource.Device.ICR.Mode");
            multilineCommands.Add(iAPIdevice.IPAddress + "/cgi-bin/admin/param.cgi?action=list&group=ImageSource.Device.ICR.ThresholdLevel");

            for (int i = 0; i < 2; i++)
            {
                cgiResult = GetHttpReadRequestResult(iAPIManager, iAPIdevice, multilineCommands.ElementAt(i));
                indexNumber = cgiResult.IndexOf('=');
                cgiResult = cgiResult.Substring(indexNumber + 1);

                // isAutoSwitch switches the second pass from reading the mode codes to reading the
                // threshold codes.
                if (!isAutoSwitch)
                {
                    if (cgiResult == "1")
                    {
                        tdnModeResult = "TDN Modes=Forced B/W";
                        break;
                    }
                    else if (cgiResult == "2")
                    {
                        tdnModeResult = "TDN Modes=Forced Color";
                        break;
                    }
                    else if (cgiResult == "0")
                    {
                        isAutoSwitch = true;
                        continue;
                    }
                }
                else
                {
                    // A threshold other than 0, 1 or 2 leaves the result as "".
                    if (cgiResult == "0")
                    {
                        tdnModeResult = "TDN Modes=Auto High";
                    }
                    else if (cgiResult == "1")
                    {
                        tdnModeResult = "TDN Modes=Auto Mid";
                    }
                    else if (cgiResult == "2")
                    {
                        tdnModeResult = "TDN Modes=Auto Low";
                    }
                }
            }

            return tdnModeResult;
        }
        /// <summary>
        /// Same two-step lookup for iAPI3, which uses text modes. "Forced B/W" and "Forced Color"
        /// end the loop, while "Auto" leads to reading D2NThreshold. There the values 7, 4 and 2
        /// map to Auto High, Mid and Low, and any other value returns "".
        /// </summary>
        private string TDNModeConvertion_IAPI3_Multiline(iAPIDevice iAPIdevice, IAPIManager iAPIManager)
        {
            List<string> multilineCommands = new List<string>();

            string tdnModeResult = "";
            string cgiResult = "";
            int indexNumber;

            bool isAutoSwitch = false;

            multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=read&group=ImageSource.Device.DayNight.Mode");
            multilineCommands.Add(iAPIdevice.IPAddress + "/iAPI/element.cgi?action=read&group=ImageSource.Device.DayNight.D2NThreshold");

            for (int i = 0; i < 2; i++)
            {
                cgiResult = GetHttpReadRequestResult(iAPIManager, iAPIdevice, multilineCommands.ElementAt(i));
                indexNumber = cgiResult.IndexOf('=');
                cgiResult = cgiResult.Substring(indexNumber + 1);

                if (!isAutoSwitch)
                {
                    if (cgiResult == "Forced B/W")
                    {
                        tdnModeResult = "TDN Modes=Forced B/W";
                        break;
                    }
                    else if (cgiResult == "Forced Color")
                    {
                        tdnModeResult = "TDN Modes=Forced Color";
                        break;
                    }
                    else if (cgiResult == "Auto")
                    {
                        isAutoSwitch = true;
                        continue;
                    }
                }
                else
                {
                    if (cgiResult == "7")
                    {
                        tdnModeResult = "TDN Modes=Auto High";
                    }
                    else if (cgiResult == "4")
                    {
                        tdnModeResult = "TDN Modes=Auto Mid";
                    }
                    else if (cgiResult == "2")
                    {
                        tdnModeResult = "TDN Modes=Auto Low";
                    }
                }
            }
            return tdnModeResult;
        }
        /// <summary>
        /// Formats the picker's time as a zero-padded "HH:mm:ss" in 24-hour form, since
        /// DateTime.Hour runs from 0 to 23. Example: 7:05:09 gives "07:05:09".
        /// </summary>
        private string CorrectTimeFormat(DateTimePicker control)
        {
            string ctemp = "";
            string cHour = "";
            string cMinute = "";
            string cSecond = "";

            cHour = control.Value.Hour.ToString();
            if (cHour.Length == 1)
            {
                ctemp = cHour;
                cHour = "0" + ctemp;
            }

            cMinute = control.Value.Minute.ToString();
            if (cMinute.Length == 1)
            {
                ctemp = cMinute;
                cMinute = "0" + ctemp;
            }

            cSecond = control.Value.Second.ToString();
            if (cSecond.Length == 1)
            {
                ctemp = cSecond;
                cSecond = "0" + ctemp;
            }

            return cHour + ":" + cMinute + ":" + cSecond;
        }

        /// <summary>
        /// Returns the displayed value of the Admin Password row. If several rows match, the last
        /// one wins, and "" is returned when there is none.
        /// </summary>
        private string GetAdminPasswordParameter()
        {
            string adminPasswordParamter = "";

            foreach (ListViewItem lvi in listView_iAPIcmds.Items)
            {
                if (GetKeyPartFromTag(lvi.Tag.ToString()) == "Admin Password")
                {
                    adminPasswordParamter = lvi.SubItems[1].Text;
                }
            }
            return adminPasswordParamter;
        }
        /// <summary>
        /// Returns the displayed value of the Admin Username row. If several rows match, the last
        /// one wins, and "" is returned when there is none.
        /// </summary>
        private string GetAdminUsernameParameter()
        {
            string adminUsernameParameter = "";

            foreach (ListViewItem lvi in listView_iAPIcmds.Items)
            {
                if (GetKeyPartFromTag(lvi.Tag.ToString()) == "Admin Username")
                {
                    adminUsernameParameter = lvi.SubItems[1].Text;
                }
            }
            return adminUsernameParameter;
        }

        /// <summary>
        /// typeOfCheck 1 applies the enhanced-criteria test, and 2 applies the length test plus the
        /// predefined-list check. Any other number returns false.
        /// </summary>
        private bool AdminPasswordValidation(string adminPassword, int typeOfCheck)
        {
            bool isValid = false;

            List<string> predefinedPassword = new List<string>();
            predefinedPassword.Add("12345");
            predefinedPassword.Add("admin");
            predefinedPassword.Add("password");
            predefinedPassword.Add("password1");
            predefinedPassword.Add("password123");

            switch (typeOfCheck)
            {
                // Enhanced Password Criteria Check! Which is met or not met!
                case 1:
                    {
                        // A null password leaves isValid false for check 1.
                        if (adminPassword != null)
                        {
                            if (isEnhancedPasswordCriteriaMet(adminPassword))
                            {
                                isValid = true;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                    }
                    break;
                // Check the password length and see if it's in a predefined list!
                case 2:
                    {
                        if (adminPassword != null)
                        {
                            // Check 2 accepts five or more characters. Example: "abcd" fails and
                            // "abcde" passes.
                            if (adminPassword.Length >= 5)
                            {
                                isValid = true;
                            }
                            else
                            {
                                isValid = false;
                            }
                        }

                        // The list comparison is exact and case-sensitive, and a match only sets
                        // the isPasswordPredefined field. Example: "admin" is five characters
                        // long, so it returns true while also setting the flag, and the caller has
                        // to check the flag separately. The flag is never set back to false here.
                        foreach (string predefined in predefinedPassword)
                        {
                            if (adminPassword == predefined)
                            {
                                isPasswordPredefined = true;
                            }
                        }
                    }
                    break;
            }
            return isValid;
        }
    }
}
