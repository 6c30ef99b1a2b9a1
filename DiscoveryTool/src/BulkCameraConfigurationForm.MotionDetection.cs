/*
 * Reads and writes the motion detection part of a bulk configuration template, keeping the shared
 * usersMDSettings object, the command list view and the key combo box in step with a
 * MotionDetectionForm dialog. Template lines are parsed into usersMDSettings by the section
 * readers, and ConvertMotionDetectionGroup later writes the same settings back out as bracketed
 * key=value sections. Motion masks move between a 25-character string of 0 and 1 characters and a
 * five-part colon-separated form through two converters that undo each other. SaveUserFormSettings
 * copies the dialog's choices into usersMDSettings and the list view, LoadPreviousUserFormSettings
 * pushes them back into a dialog, and previousStreamNumber carries the stream choice between the
 * two calls. RemoveDuplicateCMDS rebuilds the combo box so that keys already shown as rows can't
 * be picked again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;
using IPAddressControlLib;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Drawing.Text;

using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : System.Windows.Forms.Form
    {
        private int SetMotion_ActionEventFTP(int indexToStartFrom, List<string> list)
        {
            int numberOfItemsCounted = 0;
            int index;
            string key = "";
            string value = "";

            // The loop stops at the "[Motion Detection Action Event: FTP]" header.
            // AddMotionDetectionTemplateGroups puts that header in the list both before and after
            // the section's lines, so the closing one ends this read.
            for (int i = indexToStartFrom; i < list.Count; i++)
            {
                if (list.ElementAt(i).Equals("[Motion Detection Action Event: FTP]"))
                {
                    break;
                }
                // The first '=' splits key from value, so a value may itself hold '=': "FTP:
                // Password=a=b" gives the value "a=b".
                index = list.ElementAt(i).IndexOf("=");

                // A result above zero skips lines with no '=' (-1) and lines that start with '='
                // (empty key); blank spacer lines such as " " are skipped this way but still
                // counted below.
                if (index > 0)
                {
                    key = list.ElementAt(i).Substring(0, index);
                    value = list.ElementAt(i).Substring(index + 1);

                    if (key.Equals("FTP: FTP Server"))
                    {
                        usersMDSettings.FTP_FTPServer = value;
                    }
                    else if (key.Equals("FTP: Secure FTP"))
                    {
                        // Convert.ToBoolean reads "true" or "false" in any case and throws
                        // FormatException on anything else, which nothing here catches;
                        // ConvertMotionDetectionGroup writes the lowercase forms, so its output
                        // reads back.
                        usersMDSettings.FTP_SecureFTP = Convert.ToBoolean(value);
                    }
                    else if (key.Equals("FTP: FTP Port"))
                    {
                        usersMDSettings.FTP_FTPPort = value;
                    }
                    else if (key.Equals("FTP: Username"))
                    {
                        usersMDSettings.FTP_Username = value;
                    }
                    else if (key.Equals("FTP: Password"))
                    {
                        usersMDSettings.FTP_Password = value;
                    }
                    else if (key.Equals("FTP: Upload Path"))
                    {
                        usersMDSettings.FTP_UploadPath = value;
                    }
                    else if (key.Equals("FTP: Limit Transfer Rate"))
                    {
                        usersMDSettings.FTP_LimitTransferRate = Convert.ToBoolean(value);
                    }
                    else if (key.Equals("FTP: Max Transfer Rate"))
                    {
                        usersMDSettings.FTP_MaxTransferRate = value;
                    }
                }

                // Counted for every line before the header, whether or not it held a known key, so
                // the caller's index stays aligned with the list.
                numberOfItemsCounted++;

            }
            // The event is marked on and its row added even when the section held no FTP keys at
            // all.
            usersMDSettings.ActionEvent_FTP = true;
            AddMotionDetectionKeysToListView("Motion Detection=Action Event: FTP");

            // The extra one covers the closing header line the loop stopped on.
            return numberOfItemsCounted + 1;
        }

        /// <summary>
        /// Same reading pattern as the FTP reader, for the CIFS section; every CIFS field is stored
        /// as text, so no value conversion can throw here.
        /// </summary>
        private int SetMotion_ActionEventCIFS(int indexToStartFrom, List<string> list)
        {
            int numberOfItemsCounted = 0;
            int index;
            string key = "";
            string value = "";
            for (int i = indexToStartFrom; i < list.Count; i++)
            {
                if (list.ElementAt(i).Equals("[Motion Detection Action Event: CIFS]"))
                {
                    break;
                }
                index = list.ElementAt(i).IndexOf("=");

                if (index > 0)
                {
                    key = list.ElementAt(i).Substring(0, index);
                    value = list.ElementAt(i).Substring(index + 1);

                    if (key.Equals("CIFS: Network Path"))
                    {
                        usersMDSettings.CIFS_NetworkPath = value;
                    }
                    else if (key.Equals("CIFS: Domain Name"))
                    {
                        usersMDSettings.CIFS_DomainName = value;
                    }
                    else if (key.Equals("CIFS: Username"))
                    {
                        usersMDSettings.CIFS_Username = value;
                    }
                    else if (key.Equals("CIFS: Password"))
                    {
                        usersMDSettings.CIFS_Password = value;
                    }
                }
                numberOfItemsCounted++;
            }
            usersMDSettings.ActionEvent_CIFS = true;
            AddMotionDetectionKeysToListView("Motion Detection=Action Event: CIFS");
            return numberOfItemsCounted + 1;
        }
        
        /// <summary>
        /// Adds one row pairing the motion detection display label with item_value and takes that
        /// label out of the combo box. The local list starts empty, so the first pass over
        /// listOfAllIAPICMDs adds the label and the row; every later pass finds the label in the
        /// list and boolValue stays true, so a call adds at most one row and none if
        /// listOfAllIAPICMDs is empty.
        /// </summary>
        private void AddMotionDetectionKeysToListView(string item_value)
        {
            List<string> list = new List<string>();
          
            ListViewItem listViewItem = new ListViewItem();
            bool boolValue = false;
            string translation = Resources.DISPLAYKEY_MOTION_DETECTION;

            // An empty label or value adds nothing.
            if (translation != "" && item_value != "")
            {
                foreach (string s in listOfAllIAPICMDs)
                {
                    foreach (string t in list)
                    {
                        if (translation == t)
                        {
                            boolValue = true;
                        }
                    }

                    if (!boolValue)
                    {
                        list.Add(translation);

                        listViewItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(listViewItem, translation));

                        // "Enabled" and "Disabled" are shown as localized text but tagged with
                        // their fixed key=value form; any other value, such as "Motion
                        // Detection=Action Event: FTP", becomes both the tag and the shown text.
                        if (item_value.Equals("Enabled"))
                        {
                            item_value = Resources.DISPLAYKEY_ENABLED_VALUE;
                            listViewItem.Tag = "Motion Detection=Enabled";
                        }
                        else if (item_value.Equals("Disabled"))
                        {
                            item_value = Resources.DISPLAYKEY_DISABLED_VALUE;
                            listViewItem.Tag = "Motion Detection=Disabled";
                        }
                        else
                        {
                            listViewItem.Tag = item_value;
                        }

                        listViewItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(listViewItem, item_value));

                        // The four action event values are drawn in gray, the same color
                        // SaveUserFormSettings gives its event rows; this test sees the
                        // untranslated value because only Enabled and Disabled were replaced
                        // above.
                        if (item_value == "Motion Detection=Action Event: Record" ||
                            item_value == "Motion Detection=Action Event: SMTP" ||
                            item_value == "Motion Detection=Action Event: FTP" ||
                            item_value == "Motion Detection=Action Event: CIFS")
                        {
                            listViewItem.ForeColor = System.Drawing.Color.Gray;
                        }

                        listView_iAPIcmds.Items.Add(listViewItem);
                        // Taking the label out of the combo box stops the same key being chosen
                        // again while its row is in the list.
                        comboBox_iAPIKey.Items.Remove(translation);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the template lines for the motion detection group from groupKeys, pulling every
        /// value from usersMDSettings. Sections appear in groupKeys order between an opening and a
        /// closing "[Motion Detection]" header, with " " lines as spacers. For example, ["Motion
        /// Detection=Enabled", "Motion Detection=Action Event: FTP"] yields the general settings
        /// section followed by the FTP section; a key matching no branch adds nothing, and an empty
        /// list yields only the two headers.
        /// </summary>
        private List<string> ConvertMotionDetectionGroup(List<string> groupKeys)
        {
            List<string> keys = new List<string>();

            // A single key, whatever it is, produces a disabled block with no events.
            if (groupKeys.Count == 1)
            {
                keys.Add(" ");
                keys.Add("[Motion Detection]");
                keys.Add(" ");
                keys.Add("[Motion Detection General Settings]");
                keys.Add(" ");
                keys.Add("Motion Detection=Disabled");
                keys.Add(" ");

                keys.Add("[Motion Detection]");
                keys.Add(" ");
            }
            else
            {
                keys.Add(" ");
                keys.Add("[Motion Detection]");
                keys.Add(" ");

                foreach (string key in groupKeys)
                {
                    if (key.Equals("Motion Detection=Enabled"))
                    {
                        keys.Add("[Motion Detection General Settings]");
                        keys.Add(" ");
                        keys.Add("Motion Detection=Enabled");
                        keys.Add("Motion Stream Number=" + usersMDSettings.StreamNumber);
                        keys.Add("Motion Sensitivity=" + usersMDSettings.Sensitivity);
                        keys.Add("Motion Action=" + usersMDSettings.Action);
                        // The mask is held in the colon form and is written to the template as the
                        // 25-character 0 and 1 string.
                        keys.Add("Motion Mask=" + ConvertMaskIntoFriendlyKey(usersMDSettings.MotionDetectionMask));
                        keys.Add(" ");
                    }
                    else if (key.Equals("Motion Detection=Action Event: Record"))
                    {
                        keys.Add("[Motion Detection Action Event: Record]");
                        keys.Add(" ");
                        keys.Add("Record: Record Source=" + usersMDSettings.Record_RecordSource);
                        keys.Add("Record: Post Event=" + usersMDSettings.Record_PostEvent);
                        keys.Add("Record: Pre Event=" + usersMDSettings.Record_PreEvent);
                        keys.Add(" ");
                    }
                    else if (key.Equals("Motion Detection=Action Event: SMTP"))
                    {
                        keys.Add("[Motion Detection Action Event: SMTP]");
                        keys.Add(" ");
                        keys.Add("SMTP: Mail Server=" + usersMDSettings.Email_MailServer);
                        keys.Add("SMTP: Server Port=" + usersMDSettings.Email_ServerPort);
                        keys.Add("SMTP: From Address=" + usersMDSettings.Email_FromAddress);
                        keys.Add("SMTP: To Address=" + usersMDSettings.Email_ToAddress);
                        // ToLower turns "True"/"False" into "true"/"false", which
                        // Convert.ToBoolean reads back when the template is loaded.
                        keys.Add("SMTP: Use Authentication=" + usersMDSettings.Email_UseAuthenticationToLog.ToString().ToLower());

                        // Username and password lines are written only when authentication is on;
                        // the FTP section below does the same for the maximum transfer rate.
                        if (usersMDSettings.Email_UseAuthenticationToLog)
                        {
                            keys.Add("SMTP: Username=" + usersMDSettings.Email_Username);
                            keys.Add("SMTP: Password=" + usersMDSettings.Email_Password);
                        }

                        keys.Add(" ");
                    }
                    else if (key.Equals("Motion Detection=Action Event: FTP"))
                    {
                        keys.Add("[Motion Detection Action Event: FTP]");
                        keys.Add(" ");
                        keys.Add("FTP: FTP Server=" + usersMDSettings.FTP_FTPServer);
                        keys.Add("FTP: Secure FTP=" + usersMDSettings.FTP_SecureFTP.ToString().ToLower());
                        keys.Add("FTP: FTP Port=" + usersMDSettings.FTP_FTPPort);
                        keys.Add("FTP: Username=" + usersMDSettings.FTP_Username);
                        keys.Add("FTP: Password=" + usersMDSettings.FTP_Password);
                        keys.Add("FTP: Upload Path=" + usersMDSettings.FTP_UploadPath);
                        keys.Add("FTP: Limit Transfer Rate=" + usersMDSettings.FTP_LimitTransferRate.ToString().ToLower());
                        if (usersMDSettings.FTP_LimitTransferRate)
                        {
                            keys.Add("FTP: Max Transfer Rate=" + usersMDSettings.FTP_MaxTransferRate);
                        }
                        keys.Add(" ");
                    }
                    else if (key.Equals("Motion Detection=Action Event: CIFS"))
                    {
                        keys.Add("[Motion Detection Action Event: CIFS]");
                        keys.Add(" ");
                        keys.Add("CIFS: Network Path=" + usersMDSettings.CIFS_NetworkPath);
                        keys.Add("CIFS: Domain Name=" + usersMDSettings.CIFS_DomainName);
                        keys.Add("CIFS: Username=" + usersMDSettings.CIFS_Username);
                        keys.Add("CIFS: Password=" + usersMDSettings.CIFS_Password);
                        keys.Add(" ");
                    }
                }
                // The closing header mirrors the opening one, which is the line the section
                // readers stop on.
                keys.Add("[Motion Detection]");
                keys.Add(" ");
            }
            return keys;
        }

        /// <summary>
        /// Only the exact, case-sensitive text "Enabled" gives true; "enabled", "true", an empty
        /// string or null all give false.
        /// </summary>
        private bool ConvertStringToBool(string stringValue)
        {
            bool retValue;
            if (stringValue == "Enabled")
            {
                retValue = true;
            }
            else
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Converts the 25 character motion mask made of 0 and 1 values, which is
        /// what is displayed to the user when using the Motion Detection Settings form, to
        /// the format f9:f8:f8:f8:f8 that's used by the IAPI to set the mask.
        /// </summary>
        private string ConvertMotionMaskFromTxtToIAPI2(string value)
        {
            string[] retArray = new string[value.Length];
            // Each five-character group of the input fills one slot, so 25 characters fill exactly
            // five.
            string[] maskValues = new string[5]; // always 5
            string retValue = "";
            string valueToAdd = "";

            int counter = 0;
            int tempCount = 0;
            int maskCounter = 0;

            try
            {
                // Any other length skips the conversion and returns the fixed default below.
                if (value.Length == 25)
                {
                    // tempCount is the position, 0 to 4, inside the current group of five, and
                    // each "1" adds that position's weight: 80, 40, 20, 10 or 8.
                    foreach (string i in value.Select(c => c.ToString()).ToArray())
                    {
                        if (i == "1")
                        {
                            if (tempCount == 0)
                            {
                                counter += 80;
                            }
                            else if (tempCount == 1)
                            {
                                counter += 40;
                            }
                            else if (tempCount == 2)
                            {
                                counter += 20;
                            }
                            else if (tempCount == 3)
                            {
                                counter += 10;
                            }
                            else if (tempCount == 4)
                            {
                                counter += 8;
                            }
                        }
                        tempCount++;

                        // After every fifth character the group's sum becomes one part. Example:
                        // "11111" sums to 80+40+20+10+8 = 158, "10100" to 100, "01100" to 60 and
                        // "00000" to 0.
                        if (tempCount == 5)
                        {
                            // A zero sum becomes "00"; a sum from 1 to 99 is written as its
                            // decimal digits, so 60 gives "60" and a group of "00001" gives "8".
                            if (counter == 0)
                            {
                                valueToAdd = "00";
                            }
                            else if (counter < 100)
                            {
                                valueToAdd = Convert.ToString(counter);
                            }
                            else if (counter >= 100 && counter < 110)
                            {
                                valueToAdd = Convert.ToString(counter);
                                valueToAdd = valueToAdd.Substring(2, 1);
                                valueToAdd = "a" + valueToAdd;
                            }
                            else if (counter >= 110 && counter < 120)
                            {
                                valueToAdd = Convert.ToString(counter);
                                valueToAdd = valueToAdd.Substring(2, 1);
                                valueToAdd = "b" + valueToAdd;
                            }
                            else if (counter >= 120 && counter < 130)
                            {
                                valueToAdd = Convert.ToString(counter);
                                valueToAdd = valueToAdd.Substring(2, 1);
                                valueToAdd = "c" + valueToAdd;
                            }
                            else if (counter >= 130 && counter < 140)
                            {
                                valueToAdd = Convert.ToString(counter);
                                valueToAdd = valueToAdd.Substring(2, 1);
                                valueToAdd = "d" + valueToAdd;
                            }
                            else if (counter >= 140 && counter < 150)
                            {
                                valueToAdd = Convert.ToString(counter);
                                valueToAdd = valueToAdd.Substring(2, 1);
                                valueToAdd = "e" + valueToAdd;
                            }
                            else if (counter >= 150)
                            {
                                valueToAdd = Convert.ToString(counter);
                                valueToAdd = valueToAdd.Substring(2, 1);
                                valueToAdd = "f" + valueToAdd;
                            }
                            // The group's sum and position are reset so the next five characters
                            // start from zero.
                            maskValues[maskCounter] = valueToAdd;
                            maskCounter++;
                            valueToAdd = "";
                            counter = 0;
                            tempCount = 0;
                        }
                    }

                    // Parts are joined with ':' and no trailing colon, e.g. "a0:00:f8:60:80".
                    for (int j = 0; j < maskValues.Length; j++)
                    {
                        if (j < maskValues.Length - 1)
                        {
                            retValue = retValue + maskValues[j] + ":";
                        }
                        else
                        {
                            retValue += maskValues[j];
                        }
                    }
                }
                else
                {
                    // "f8" is the part for "11111", so this default reads back as 25 ones.
                    return "f8:f8:f8:f8:f8";
                }
            }
            catch (Exception ex)
            {
                // The exception is traced and not rethrown; retValue is only filled by the join
                // loop, so a failure before it returns an empty string.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return retValue;
        }

        /// <summary>
        /// Split the iAPI 2 (v2.01) motion mask value into the string of 0 and 1 values that
        /// is displayed to the user when using the Motion Detection Settings form.
        /// </summary>
        private string ConvertMaskIntoFriendlyKey(string iAPI2MaskValue)
        {
            // Splits the colon form into five parts and turns each part back into five 0 or 1
            // characters, then concatenates them. Example: "a0:00:f8:60:80" gives "10100" +
            // "00000" + "11111" + "01100" + "10000", the exact string
            // ConvertMotionMaskFromTxtToIAPI2 turns into that input.
            List<string[]> friendlyMotionMaskValues = new List<string[]>();
            int index;
            int tempCount = 0;
            string[] tempArray = new string[5];
            string stringToCompare = ":";
            string retValue = "";

            // Each pass cuts off the text before the first ':' into the next slot and keeps the
            // rest.
            while (iAPI2MaskValue.Contains(stringToCompare))
            {
                index = iAPI2MaskValue.IndexOf(stringToCompare);
                tempArray[tempCount] = iAPI2MaskValue.Substring(0, index);
                iAPI2MaskValue = iAPI2MaskValue.Substring(index + 1);
                tempCount++;
            }

            // The text after the last ':' goes to slot 4 directly, so a value with four colons
            // fills all five slots.
            tempArray[4] = iAPI2MaskValue;

            friendlyMotionMaskValues = ConvertIAPI2MaskIntoTxtBaseKey(tempArray);

            foreach (string[] maskArray in friendlyMotionMaskValues)
            {
                foreach (string s in maskArray)
                {
                    retValue += s;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Takes a string array that holds a motion masked value in the following format fa:de:10:a0:14
        /// and converts each value into five 0 or 1 values, returned as a list of string arrays.
        /// </summary>
        private List<string[]> ConvertIAPI2MaskIntoTxtBaseKey(string[] array)
        {
            // Undoes ConvertMotionMaskFromTxtToIAPI2 part by part: a leading letter "a" to "f"
            // becomes "10" to "15", the result is read as a decimal number, and the weights 80,
            // 40, 20, 10 and 8 are subtracted in that order, each one that fits giving a "1". The
            // caller's array elements are overwritten with the expanded text.
            List<string[]> retList = new List<string[]>();

            int maskValueToConvert;

            for (int i = 0; i < array.Length; i++)
            {
                string[] tempArray = new string[5];

                // Only the first character is tested, so "f8" becomes "158" while "60" and "00"
                // pass through unchanged.
                if (array[i].Substring(0, 1).Equals("a"))
                {
                    array[i] = "10" + array[i].Substring(1);
                }
                else if (array[i].Substring(0, 1).Equals("b"))
                {
                    array[i] = "11" + array[i].Substring(1);
                }
                else if (array[i].Substring(0, 1).Equals("c"))
                {
                    array[i] = "12" + array[i].Substring(1);
                }
                else if (array[i].Substring(0, 1).Equals("d"))
                {
                    array[i] = "13" + array[i].Substring(1);
                }
                else if (array[i].Substring(0, 1).Equals("e"))
                {
                    array[i] = "14" + array[i].Substring(1);
                }
                else if (array[i].Substring(0, 1).Equals("f"))
                {
                    array[i] = "15" + array[i].Substring(1);
                }

                // Convert.ToInt32 reads the text as a decimal number, so "00" gives 0 and "158"
                // gives 158.
                maskValueToConvert = Convert.ToInt32(array[i]);

                // Greedy subtraction traced for "a0": 100 takes 80 (leaving 20, "1"), skips 40
                // ("0"), takes 20 (leaving 0, "1") and skips 10 and 8, giving "10100"; for "f8",
                // 158 takes every weight and gives "11111".
                if (maskValueToConvert >= 80)
                {
                    maskValueToConvert = maskValueToConvert - 80;
                    tempArray[0] = "1";
                }
                else
                {
                    tempArray[0] = "0";
                }

                if (maskValueToConvert >= 40)
                {
                    maskValueToConvert = maskValueToConvert - 40;
                    tempArray[1] = "1";
                }
                else
                {
                    tempArray[1] = "0";

                }

                if (maskValueToConvert >= 20)
                {
                    maskValueToConvert = maskValueToConvert - 20;
                    tempArray[2] = "1";
                }
                else
                {
                    tempArray[2] = "0";

                }

                if (maskValueToConvert >= 10)
                {
                    maskValueToConvert = maskValueToConvert - 10;
                    tempArray[3] = "1";
                }
                else
                {
                    tempArray[3] = "0";

                }

                if (maskValueToConvert >= 8)
                {
                    maskValueToConvert = maskValueToConvert - 8;
                    tempArray[4] = "1";
                }
                else
                {
                    tempArray[4] = "0";
                }

                // One five-element array per part, in the order the parts came in.
                retList.Add(tempArray);
            }

            return retList;
        }

        /// <summary>
        /// Pushes the stored usersMDSettings back into a dialog, but only when motion detection is
        /// enabled; each action event section is sent only if its flag is set.
        /// </summary>
        private void LoadPreviousUserFormSettings(MotionDetectionForm motionDetection)
        {
            string previousStreamCfg = "";
            if (previousStreamNumber != null)
            {
                // The last character of the stored stream name is kept, e.g. "Stream 2" gives "2";
                // with no stored name it stays empty.
                previousStreamCfg = previousStreamNumber.Substring(previousStreamNumber.Length - 1);
            }

            if (usersMDSettings.MotionDetectionEnabled)
            {
                // the user changed the camera stream configuration cmd
                if (previousStreamCfg != usersMDSettings.StreamNumber)
                {
                    // When the stream in the settings differs from the one last chosen, the
                    // settings are stored again with the last chosen stream, joined with ';' in
                    // the order enabled;sensitivity;action;mask;stream, so the dialog below shows
                    // that stream.
                    usersMDSettings.SetMotionDetectionSettings(
                        usersMDSettings.MotionDetectionEnabled + ";" +
                        usersMDSettings.Sensitivity + ";" +
                        usersMDSettings.Action + ";" +
                        usersMDSettings.MotionDetectionMask + ";" +
                        previousStreamCfg);                
                }

                motionDetection.SetMotionDetectionGeneralSettings(
                    usersMDSettings.MotionDetectionEnabled,
                    usersMDSettings.Sensitivity,
                    usersMDSettings.Action,
                    usersMDSettings.MotionDetectionMask,
                    usersMDSettings.StreamNumber);

                if (usersMDSettings.ActionEvent_Record)
                {
                    motionDetection.SetMotionDetectionEventAction_Record(
                        usersMDSettings.ActionEvent_Record,
                        usersMDSettings.Record_RecordSource,
                        usersMDSettings.Record_PostEvent,
                        usersMDSettings.Record_PreEvent);
                }

                if (usersMDSettings.ActionEvent_Email)
                {
                    // Username and password are passed only through the longer overload, when
                    // authentication is on.
                    if (!usersMDSettings.Email_UseAuthenticationToLog)
                    {
                        motionDetection.SetMotionDetectionEventAction_Email(
                            usersMDSettings.ActionEvent_Email,
                            usersMDSettings.Email_MailServer,
                            usersMDSettings.Email_ServerPort,
                            usersMDSettings.Email_FromAddress,
                            usersMDSettings.Email_ToAddress,
                            usersMDSettings.Email_UseAuthenticationToLog);
                    }
                    else
                    {
                        motionDetection.SetMotionDetectionEventAction_Email(
                            usersMDSettings.ActionEvent_Email,
                            usersMDSettings.Email_MailServer,
                            usersMDSettings.Email_ServerPort,
                            usersMDSettings.Email_FromAddress,
                            usersMDSettings.Email_ToAddress,
                            usersMDSettings.Email_UseAuthenticationToLog,
                            usersMDSettings.Email_Username,
                            usersMDSettings.Email_Password);
                    }
                }

                if (usersMDSettings.ActionEvent_FTP)
                {
                    // The maximum transfer rate is passed only when the rate limit is on, through
                    // the longer overload.
                    if (!usersMDSettings.FTP_LimitTransferRate)
                    {
                        motionDetection.SetMotionDetectionEventAction_FTP(
                            usersMDSettings.ActionEvent_FTP,
                            usersMDSettings.FTP_SecureFTP,
                            usersMDSettings.FTP_FTPServer,
                            usersMDSettings.FTP_FTPPort,
                            usersMDSettings.FTP_Username,
                            usersMDSettings.FTP_Password,
                            usersMDSettings.FTP_UploadPath,
                            usersMDSettings.FTP_LimitTransferRate);
                    }
                    else
                    {
                        motionDetection.SetMotionDetectionEventAction_FTP(
                            usersMDSettings.ActionEvent_FTP,
                            usersMDSettings.FTP_SecureFTP,
                            usersMDSettings.FTP_FTPServer,
                            usersMDSettings.FTP_FTPPort,
                            usersMDSettings.FTP_Username,
                            usersMDSettings.FTP_Password,
                            usersMDSettings.FTP_UploadPath,
                            usersMDSettings.FTP_LimitTransferRate,
                            usersMDSettings.FTP_MaxTransferRate);
                    }
                }

                if (usersMDSettings.ActionEvent_CIFS)
                {
                    motionDetection.SetMotionDetectionEventAction_CIFS(
                        usersMDSettings.ActionEvent_CIFS,
                        usersMDSettings.CIFS_NetworkPath,
                        usersMDSettings.CIFS_DomainName,
                        usersMDSettings.CIFS_Username,
                        usersMDSettings.CIFS_Password);
                }
            }
        }

        /// <summary>
        /// Copies the dialog's choices into usersMDSettings and the cmd_ fields and rebuilds the
        /// motion detection rows of the list view: first the stream row is brought in line, then
        /// the old motion rows are removed, then the main Enabled/Disabled row is added followed by
        /// one gray row for each chosen event.
        /// </summary>
        private void SaveUserFormSettings(MotionDetectionForm motionDetection, bool isTemplateLoad)
        {
            string motionDetectionSetting = "";
            string streamNumber = "";
            string previousStreamCfg = "";
            Color cmdColor = System.Drawing.Color.Gray;

            List<ListViewItem> items = new List<ListViewItem>();

            // Every cmd_ field starts empty, so an event not chosen this time leaves its field
            // empty.
            cmd_MotionDetectionSettings = "";
            cmd_MotionDetectionMask = "";
            cmd_MotionDetectionEvent_Record = "";
            cmd_MotionDetectionEvent_Email = "";
            cmd_MotionDetectionEvent_FTP = "";
            cmd_MotionDetectionEvent_CIFS = "";

            usersMDSettings.Modified = true;

            if (previousStreamNumber != null)
            {
                previousStreamCfg = previousStreamNumber.Substring(previousStreamNumber.Length - 1);
            }

            // The last character of the dialog's settings string is the stream digit compared
            // below.
            streamNumber = motionDetection.GetMotionDetectionSettings().Substring(motionDetection.GetMotionDetectionSettings().Length - 1);

            // When the stream changed, the Stream Configuration row and previousStreamNumber are
            // rewritten, so the next LoadPreviousUserFormSettings compares against this choice.
            if (streamNumber != previousStreamCfg)
            {
                foreach (ListViewItem item in listView_iAPIcmds.Items)
                {
                    if (item.Tag.Equals("Stream Configuration=Stream 1") ||
                        item.Tag.Equals("Stream Configuration=Stream 2"))
                    {
                        // "Stream 1".Substring("Stream 1".Length - 1) is "1", so this matches when
                        // the stream digit is 1.
                        if (streamNumber.Equals("Stream 1".Substring("Stream 1".Length - 1)))
                        {
                            previousStreamNumber = "Stream 1";
                            item.Tag = "Stream Configuration=Stream 1";
                            item.SubItems[1].Text = "Stream 1";
                        }
                        else if (streamNumber.Equals("Stream 2".Substring("Stream 2".Length - 1)))
                        {
                            previousStreamNumber = "Stream 2";
                            item.Tag = "Stream Configuration=Stream 2";
                            item.SubItems[1].Text = "Stream 2";
                        }
                    }
                }
            }

            usersMDSettings.SetMotionDetectionSettings(motionDetection.GetMotionDetectionSettings());
            cmd_MotionDetectionSettings = motionDetection.GetMotionDetectionSettings();

            // All motion detection rows, the main one and the event rows, are removed here so they
            // can be rebuilt from the dialog.
            foreach (ListViewItem item in listView_iAPIcmds.Items)
            {
                if (item != null)
                {
                    string s = item.Tag.ToString();
                    if (s.Equals("Motion Detection=Enabled") ||
                        s.Equals("Motion Detection=Disabled") ||
                        s.Equals("Motion Detection=Action Event: Record") ||
                        s.Equals("Motion Detection=Action Event: SMTP") ||
                        s.Equals("Motion Detection=Action Event: FTP") ||
                        s.Equals("Motion Detection=Action Event: CIFS"))
                    {
                        listView_iAPIcmds.Items.Remove(item);
                    }
                } 
            }

            // Only when the settings string is exactly "0" are the events and mask skipped,
            // leaving their cmd_ fields empty.
            if (motionDetection.GetMotionDetectionSettings() != "0")
            {
                usersMDSettings.SetMotionDetectionEvents(motionDetection.GetMotionDetectionEvents());
                usersMDSettings.SetMotionDetectionMask(motionDetection.GetMotionDetectionMask());
                cmd_MotionDetectionMask = motionDetection.GetMotionDetectionMask();

                // Each event found in the dialog's events string is stored in usersMDSettings,
                // kept in its cmd_ field and gets a gray row queued in items for later.
                if (motionDetection.GetMotionDetectionEvents().Contains(MOTION_DETECTION_RECORD))
                {
                    usersMDSettings.SetMotionDetectionEvent_Record(motionDetection.GetMotionDetectionEvent_Record());
                    cmd_MotionDetectionEvent_Record = motionDetection.GetMotionDetectionEvent_Record();
                    ListViewItem item = new ListViewItem();
                    item.SubItems.Insert(0, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION));
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION_RECORD));
                    item.Tag = "Motion Detection=Action Event: Record";
                    item.ForeColor = cmdColor;
                    items.Add(item);
                }

                if (motionDetection.GetMotionDetectionEvents().Contains(MOTION_DETECTION_EMAIL))
                {
                    usersMDSettings.SetMotionDetectionEvent_Email(motionDetection.GetMotionDetectionEvent_Email());
                    cmd_MotionDetectionEvent_Email = motionDetection.GetMotionDetectionEvent_Email();
                    ListViewItem item = new ListViewItem();
                    item.SubItems.Insert(0, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION));
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION_EMAIL));
                    item.Tag = "Motion Detection=Action Event: SMTP";
                    item.ForeColor = cmdColor;
                    items.Add(item);
                }

                if (motionDetection.GetMotionDetectionEvents().Contains(MOTION_DETECTION_FTP))
                {
                    usersMDSettings.SetMotionDetectionEvent_FTP(motionDetection.GetMotionDetectionEvent_FTP());
                    cmd_MotionDetectionEvent_FTP = motionDetection.GetMotionDetectionEvent_FTP();
                    ListViewItem item = new ListViewItem();
                    item.SubItems.Insert(0, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION));
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION_FTP));
                    item.Tag = "Motion Detection=Action Event: FTP";
                    item.ForeColor = cmdColor;
                    items.Add(item);
                }

                if (motionDetection.GetMotionDetectionEvents().Contains(MOTION_DETECTION_CIFS))
                {
                    usersMDSettings.SetMotionDetectionEvent_CIFS(motionDetection.GetMotionDetectionEvent_CIFS());
                    cmd_MotionDetectionEvent_CIFS = motionDetection.GetMotionDetectionEvent_CIFS();
                    ListViewItem item = new ListViewItem();
                    item.SubItems.Insert(0, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION));
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, Resources.DISPLAYKEY_MOTION_DETECTION_CIFS));
                    item.Tag = "Motion Detection=Action Event: CIFS";
                    item.ForeColor = cmdColor;
                    items.Add(item);
                }
            }


            // A second pass removes any Enabled or Disabled row left before the new one is added.
            foreach (ListViewItem item in listView_iAPIcmds.Items)
            {
                if (item != null)
                {
                    string s = item.Tag.ToString();
                    if (s.Equals("Motion Detection=Enabled") ||
                        s.Equals("Motion Detection=Disabled"))
                    {
                        listView_iAPIcmds.Items.Remove(item);
                    }
                }
            }

            // The main row is added before the queued event rows, so it sits above them in the
            // list.
            ListViewItem motionDetectionItem = new ListViewItem();
            motionDetectionSetting = motionDetection.GetMotionDetectionSettings();
            if (motionDetectionSetting != null)
            {
                // set the first item off the motion detection setting to determine whether motion detection
                // should set Enabled or Disabled
                motionDetectionSetting = motionDetectionSetting.Substring(0, 1); // should always be a 0 or 1
                // The first character decides: "0" gives Disabled and any other character gives
                // Enabled.
                if (motionDetectionSetting.Equals("0"))
                {
                    motionDetectionSetting = Resources.DISPLAYKEY_DISABLED_VALUE;
                    motionDetectionItem.Tag = "Motion Detection=Disabled";
                }
                else
                {
                    motionDetectionSetting = Resources.DISPLAYKEY_ENABLED_VALUE;
                    motionDetectionItem.Tag = "Motion Detection=Enabled";
                }
            }
            
            motionDetectionItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(motionDetectionItem, Resources.DISPLAYKEY_MOTION_DETECTION));
            motionDetectionItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(motionDetectionItem, motionDetectionSetting));
            listView_iAPIcmds.Items.Add(motionDetectionItem);

            foreach (ListViewItem item in items)
            {
                listView_iAPIcmds.Items.Add(item);
            }

            // Template loads don't flag the template as changed; only a user edit through the
            // dialog does.
            if (!isTemplateLoad)
            {
                iAPITemplateHasChanged = true;
            }

            // The main row was just added, so the list is never empty at this point and the button
            // is enabled.
            if (listView_iAPIcmds.Items.Count > 0)
            {
                btn_ApplySettings.Enabled = true;
            }
            else
            {
                btn_ApplySettings.Enabled = false;
            }
        }

        /// <summary>
        /// Rebuilds the key combo box from listOfAllIAPICMDs, leaving out every key whose English
        /// translation matches a row tag already in the list view. A row whose translation contains
        /// the event recording, record source or backfill address display key also takes
        /// "TrickleStor" out, at most once in total.
        /// </summary>
        private void RemoveDuplicateCMDS()
        {
            List<string> duplicateIAPIKeys = new List<string>();
            bool checkTrickleStore = false;

            foreach (ListViewItem item in listView_iAPIcmds.Items)
            {
                foreach (string key in listOfAllIAPICMDs)
                {
                    // The English form of the row's tag is compared so rows stored under their
                    // fixed keys still match the combo box entries.
                    if (key == GetEngKeyTranslation(item.Tag.ToString()))
                    {
                        duplicateIAPIKeys.Add(key);
                        break;
                    }
                    else
                    {
                        if (GetEngKeyTranslation(item.Tag.ToString()).Contains(Resources.DISPLAYKEY_EVENT_RECORDING) ||
                            GetEngKeyTranslation(item.Tag.ToString()).Contains(Resources.DISPLAYKEY_RECORD_SOURCE) ||
                            GetEngKeyTranslation(item.Tag.ToString()).Contains(Resources.DISPLAYKEY_VE_IP_ADDRESS_BACKFILL))
                        {
                            // checkTrickleStore keeps "TrickleStor" from being added again for
                            // later rows.
                            if (checkTrickleStore == false)
                            {
                                duplicateIAPIKeys.Add("TrickleStor");
                                checkTrickleStore = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Clearing and refilling from the full list brings back keys whose rows have since
            // been removed.
            comboBox_iAPIKey.Items.Clear();

            foreach (string key in listOfAllIAPICMDs)
            {
                comboBox_iAPIKey.Items.Add(key);
            }

            foreach (string s in duplicateIAPIKeys)
            {
                comboBox_iAPIKey.Items.Remove(s);
            }

            // Once the first parameter has been added, the default placeholder entry is dropped
            // from the choices.
            if (isFirstParameterAddedToTemplateList)
            {
                comboBox_iAPIKey.Items.Remove(Resources.BULK_CONFIGURATION_DEFAULT_PARAMETER);
            }

            duplicateIAPIKeys.Clear();
        }

        /// <summary>
        /// Sends a read request to the device using credentials chosen by its CredentialsType and
        /// returns the response text, or an empty string if no branch ran. Default credentials use
        /// a fixed pair; master and unknown credentials use the master user name and password held
        /// by the form.
        /// </summary>
        private string GetHttpReadRequestResult(IAPIManager iAPIManager, iAPIDevice iAPIdevice, string iAPIcmd)
        {
            string httpReadRequestResult = "";

            try
            {
                if (iAPIdevice.CredentialsType == CredentialsType.DefaultCredentials)
                {
                    // test default credentials
                    iAPIManager.HTTPReadRequest(iAPIdevice, iAPIcmd, "admin", "admin", out httpReadRequestResult, false);
                }
                else if (iAPIdevice.CredentialsType == CredentialsType.MasterCredentials)
                {
                    iAPIManager.HTTPReadRequest(iAPIdevice, iAPIcmd, masterUserName, masterPassword, out httpReadRequestResult, false);
                }
                else if (iAPIdevice.CredentialsType == CredentialsType.UnknownCredentials)
                {
                    // For a device whose credentials are unknown, the master credentials are
                    // tried, and a non-empty response marks the device as using them for later
                    // calls.
                    iAPIManager.HTTPReadRequest(iAPIdevice, iAPIcmd, masterUserName, masterPassword, out httpReadRequestResult, false);
                    if (httpReadRequestResult != "")
                    {
                        iAPIdevice.CredentialsType = CredentialsType.MasterCredentials;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and not rethrown, so the caller only sees whatever result text
                // was read, empty if none.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return httpReadRequestResult;
        }

    }
}
