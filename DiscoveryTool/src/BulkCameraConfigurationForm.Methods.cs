/*
 * Provides in-place editing of camera configuration properties shown as rows in listView_iAPIcmds.
 * SetInPlaceEditingControl picks an editor for the selected key (text box, combo box, time zone
 * list, or date or time picker), loads the current value into it, lays it over the row and caps
 * its text length through EditPropertyInputLenghtLimitation. EditPropertyInputValidation checks
 * text box input per key, with numeric keys going through ValidationRangeCheck. UpdateTheTagValue
 * rewrites the row's "key=value" tag, which GetKeyPartFromTag and GetValuePartFromTag split at the
 * first "=". The enhanced-security methods add or remove the Admin Username and Admin Password
 * rows and take Admin Password out of, or put it back into, comboBox_iAPIKey.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

using System.IO.Ports;
using System.IO.Compression;
using System.Net.Sockets;

using DiscoveryTool.Properties;


namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        #region Methods

        /// <summary>
        /// Returns whether the content of txtBox_EditProperty is acceptable for the given display
        /// key. Numeric keys delegate to ValidationRangeCheck with isEditProperty true, so they
        /// read the edit text box rather than txtBox_iAPIValue. Most failing branches show an error
        /// box and move focus before returning false. Keys that reach a break, and unmatched keys,
        /// end at the final return false.
        /// </summary>
        private bool EditPropertyInputValidation(String key)
        {
            switch (key)
            {
                // Every key in this group is edited in SetInPlaceEditingControl through a combo
                // box, the time zone list or a date or time picker. The choice is therefore
                // limited to listed items, and nothing here reads the text box.
                case "Date":
                case "Time":
                case "Time Zone":
                case "NTP Enabled":
                case "RTSP Enabled":
                case "IPv4 DHCP":
                case "IPv6 Enabled":
                case "Auto-Focus":
                case "Enhanced Security Mode":
                case "Auto White Balance":
                case "Gaming Mode":
                case "WDR Enabled":
                case "Bright Objects":
                case "IR Illuminator":
                case "IR Compensate":
                case "TDN Modes":
                case "Motion Detection":
                case "Stream Codec":
                case "Stream Resolution":
                case "Stream Rate Control":
                case "Stream VBR Quality":
                case "Stream Configuration":
                case "Mount Type":
                case "Picture Saturation":
                case "Picture Contrast":
                case "Picture Brightness":
                case "Picture Sharpness":
                case "WDR Level":
                case "TrickleStor: Event Recording":
                case "TrickleStor: Record Source":
                case "Exposure Mode":
                case "Authentication":
                    return true;

                // Bounds are inclusive. "30" passes, "31" shows the greater-than message with 30,
                // and "abc" shows the not-a-number message. The MaxLength of 2 keeps typed input
                // to at most 99.
                case "Stream Frame Rate":
                    return ValidationRangeCheck(1, 30, true);

                // The MaxLength of 5 still lets "99999" be typed. That value fails here with the
                // greater-than message naming 10000, and anything below 16 gets the less-than
                // message.
                case "Stream CBR Bit Rate":
                    return ValidationRangeCheck(16, 10000, true);

                // The lower bound of 500 is well above the CBR lower bound of 16. The same
                // five-character limit applies to both keys.
                case "Stream CVBR Max Bit Rate":
                    return ValidationRangeCheck(500, 10000, true);

                case "Stream MJPEG Quality":
                    return ValidationRangeCheck(1, 100, true);

                // Both white balance channels share the 1 to 100 range and the three-character
                // limit used for MJPEG quality.
                case "Manual White Balance: Blue":
                case "Manual White Balance: Red":
                    return ValidationRangeCheck(1, 100, true);

                // Accepts either an address that ValidIpAddress approves or any text that
                // Uri.CheckHostName classifies as Dns, IPv4 or IPv6. Only text that CheckHostName
                // reports as Unknown reaches the error branch.
                case "NTP Server":
                    if (ValidIpAddress(txtBox_EditProperty))
                    {
                        return true;
                    }
                    else if (Uri.CheckHostName(txtBox_EditProperty.Text) != UriHostNameType.Unknown) //condition to check if it is a valid hostName Ex: www.google.com, meet
                    {
                        return true;
                    }
                    else
                    {
                        // The flag is set before the modal error box, in the same way as the
                        // out-of-range path in ValidationRangeCheck.
                        isValidationMethodCalled = true;
                        MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_ERROR_INVALID_VALUE, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        txtBox_EditProperty.Focus();
                        return false;
                    }

                case "RTSP Port":
                    // Any value that int.TryParse accepts passes, with no port range check. A
                    // ten-digit value above 2147483647, which the MaxLength of 10 still allows,
                    // fails to parse and gets the not-a-number message.
                    int result;
                    if (int.TryParse(txtBox_EditProperty.Text, out result))
                    {   /* valid input*/
                        return true;
                    }
                    /* Invalid input... We're expecting an Integer for the port Number */
                    isValidationMethodCalled = true;
                    MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_ERROR_THIS_IS_NOT_A_NUMBER, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtBox_EditProperty.Focus();
                    return false;

                case "Admin Password":
                case "Admin Username":
                    // this is string input can anything be input back? I think the only concern is length, and that is addressed on the fly.
                    return true;
                // The upper bound of 150 has three digits, which matches the MaxLength of 3 set
                // for this key.
                case "Stream GOP Length":
                    return ValidationRangeCheck(1, 150, true);

                // Either an address that ValidIpAddress approves or empty text passes. Any other
                // text breaks out to the final return false with no message box and no change to
                // isValidationMethodCalled.
                case "TrickleStor: Video Edge IP Address":
                    if (ValidIpAddress(txtBox_EditProperty)) /* Blank Value/Blank Ip */
                    {
                        return true;
                    }
                    else if (txtBox_EditProperty.Text == "")
                    {
                        return true;
                    }
                    break;

                // All four address keys must pass ValidIpAddress, and an empty value is not
                // exempted as it is for the Video Edge address. On failure focus goes to
                // txtBox_iAPIValue, and this path leaves isValidationMethodCalled unchanged.
                case "IPv4 Address":
                case "Default Gateway":
                case "Subnet Mask":
                case "DNS Server":
                    if (ValidIpAddress(txtBox_EditProperty))
                    {
                        return true;
                    }
                    MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_ERROR_INVALID_VALUE, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtBox_iAPIValue.Focus();
                    return false;
                // Only text of exactly 35 characters passes, which equals the MaxLength for this
                // key. Shorter text breaks to the final return false with no message.
                case "Partner ID":
                    if (txtBox_EditProperty.Text.Length == 35)
                    {
                        return true;
                    }
                    break;
                // An unknown key is only traced and then rejected by the final return false.
                default:
                    Trace.WriteLine("Missing case handler for: (" + selectedKey + ") value") ;
                    break;
            }

            return false;
        }

        /*************************************************************************
                Method :  EditPropertyInputLenghtLimitation(String key)                        
            Description : Limits the Input Length that can be given to the Text field when editing the properties
            >>Altering the properties' inout lengths 
            ie: Stream Frame Rate has the values range from 1 (min) to 30 (max), so limiting the input length to 2, so when entered inputs
            are ensured to be with in min and max range.
        *************************************************************************/
        private void EditPropertyInputLenghtLimitation(String key)
        {
            // Sets txtBox_EditProperty.MaxLength to the most characters a valid value can need, so
            // typing cannot grow far past what the validation ranges allow. Keys not listed leave
            // whatever MaxLength was set last.
            switch (key)
            {
                // These keys use non-text editors, so the shared text box limit is left unchanged.
                case "Date":
                case "Time":
                case "Time Zone":
                case "NTP Enabled":
                case "RTSP Enabled":
                case "IPv4 DHCP":
                case "IPv6 Enabled":
                case "Auto-Focus":
                case "Enhanced Security Mode":
                case "Auto White Balance":
                case "Gaming Mode":
                case "WDR Enabled":
                case "Bright Objects":
                case "IR Illuminator":
                case "IR Compensate":
                case "TDN Modes":
                case "Motion Detection":
                case "Stream Codec":
                case "Stream Resolution":
                case "Stream Rate Control":
                case "Stream Configuration":
                case "Mount Type":
                case "Picture Saturation":
                case "Picture Contrast":
                case "Picture Brightness":
                case "Picture Sharpness":
                case "WDR Level":
                case "TrickleStor: Event Recording":
                case "TrickleStor: Record Source":
                case "Exposure Mode":
                case "Authentication":
                    break;

                // Two digits cover the maximum of 30. Values from 31 to 99 can still be typed and
                // are rejected by ValidationRangeCheck.
                case "Stream Frame Rate":
                    txtBox_EditProperty.MaxLength = 2;
                    break;

                // Five characters fit the shared maximum of 10000.
                case "Stream CBR Bit Rate":
                case "Stream CVBR Max Bit Rate":
                    txtBox_EditProperty.MaxLength = 5;
                    break;

                // Three characters fit the maximum of 100 for all three keys.
                case "Stream MJPEG Quality":
                case "Manual White Balance: Blue":
                case "Manual White Balance: Red":
                    txtBox_EditProperty.MaxLength = 3;
                    break;

                case "NTP Server":
                    txtBox_EditProperty.MaxLength = 30; //Max IPv4 address length is 15 characters and host names are allowed up to 30 characters (ex: www.google.com, meet)
                    break;

                case "RTSP Port":
                    txtBox_EditProperty.MaxLength = 10; //For now looking at the length of 2^32 (4294967296) which is 10 characters
                    break;

                case "Admin Password":
                case "Admin Username":
                    txtBox_EditProperty.MaxLength = 30; //For now looks the the length of 30 passed 
                    break;
                // Three characters fit the GOP maximum of 150.
                case "Stream GOP Length":
                    txtBox_EditProperty.MaxLength = 3;
                    break;

                case "TrickleStor: Video Edge IP Address":
                    txtBox_EditProperty.MaxLength = 15;
                    break;
                // Thirty-five characters matches the exact length that EditPropertyInputValidation
                // requires for this key.
                case "Partner ID":
                    txtBox_EditProperty.MaxLength = 35;
                    break;
            }
        }

        /// <summary>
        /// Chooses the editor for key, preloads it with value and then positions, sizes, shows and
        /// focuses it over the selected row. The control parameter is replaced in each matched
        /// case. For an unmatched key it keeps the control the caller passed, and that control is
        /// still positioned and shown. Any exception, such as a malformed date or time, is traced,
        /// and the editor is then not shown.
        /// </summary>
        private void SetInPlaceEditingControl(int xPos, int yPos, String key, String value, Control control)
        {
            try
            {
                // The configuration file entry is never edited in place. It opens the file browser
                // through Browse(true) instead.
                if (key != "Configuration File")
                {
                    switch (key)
                    {
                        // Splits a value such as "31/12/2023" (day/month/year) on "/" into three ints.
                        // Convert.ToInt32 throws on an empty or non-numeric part. A value with
                        // more than two "/" overruns the three-slot array, and the catch below
                        // absorbs the exception.
                        case "Date":
                            int[] dateArray = new int[3];
                            int dateArr = 0;
                            int index;
                            String date = "/";
                            while (value.Contains(date))
                            {
                                index = value.IndexOf(date);
                                dateArray[dateArr] = Convert.ToInt32(value.Substring(0, index));
                                value = value.Substring(index + 1);
                                ++dateArr;
                            }
                            dateArray[2] = Convert.ToInt32(value);
                            // DateTime takes year, month and day, so the parsed parts are used in
                            // reverse order. An impossible date such as "31/02/2023" makes the
                            // constructor throw, and the catch below handles it.
                            datePicker_EditProperty.Value = new DateTime(dateArray[2], dateArray[1], dateArray[0]);
                            control = datePicker_EditProperty;
                            break;

                        // Splits a value such as "14:05:30" on ":" into 14, 5 and 30, which
                        // TimeSpan takes as hours, minutes and seconds. The index variable
                        // declared in the Date case is shared across the whole switch block and is
                        // reassigned here before use.
                        case "Time":
                            int[] timeArray = new int[3];                             
                            int timeArr = 0;
                            String time = ":";
                            while (value.Contains(time))
                            {
                                index = value.IndexOf(time);
                                timeArray[timeArr] = Convert.ToInt32(value.Substring(0, index));
                                value = value.Substring(index + 1);
                                ++timeArr;
                            }
                            timeArray[2] = Convert.ToInt32(value);
                            // The time is anchored to today's date because the picker is only used
                            // for the time of day.
                            timePicker_EditProperty.Value = DateTime.Today.Add(new TimeSpan(timeArray[0], timeArray[1], timeArray[2]));
                            control = timePicker_EditProperty;
                            break;

                        case "Time Zone":
                            control = timeZone_EditProperty;
                            timeZone_EditProperty.SelectedItem = value;
                            break;

                        case "NTP Server":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "NTP Enabled":
                            control = comboBox_EditProperty;
                            // EditProperty_comboBox refills comboBox_EditProperty from the
                            // "Enabled_Disabled" list and selects the translated form of value.
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "RTSP Enabled":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "RTSP Port":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "IPv4 DHCP":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "IPv6 Enabled":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "Auto-Focus":
                            control = comboBox_EditProperty;
                            // Auto-Focus and Auto White Balance use the "Enabled" list key, which
                            // differs from the "Enabled_Disabled" key used by the other on/off
                            // properties.
                            EditProperty_comboBox("Enabled", value);
                            break;

                        case "Admin Password":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Admin Username":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Enhanced Security Mode":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "Auto White Balance":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled", value);
                            break;

                        case "Manual White Balance: Red":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Manual White Balance: Blue":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Picture Saturation":
                        case "Picture Contrast":
                        case "Picture Brightness":
                        case "Picture Sharpness":
                            control = comboBox_EditProperty;
                            // Passes an empty list key with start 0 and end 100. WDR Level is the
                            // only other case in this switch that passes a range to
                            // GetComboBoxValues.
                            EditProperty_comboBox(String.Empty, value, 0, 100);
                            break;

                        case "Gaming Mode":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "WDR Enabled":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "WDR Level":
                            control = comboBox_EditProperty;
                            // Same pattern as the picture settings, but with a range of 1 to 10.
                            EditProperty_comboBox(String.Empty, value, 1, 10);
                            break;

                        case "Bright Objects":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Bright Objects", value);
                            break;

                        case "IR Illuminator":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "IR Compensate":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "TDN Modes":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("TDN Modes", value);
                            break;

                        case "Stream Configuration":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Stream Configuration", value);
                            break;

                        case "Stream Codec":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Stream Codec", value);
                            break;

                        case "Stream Resolution":
                            // This case does not go through EditProperty_comboBox, so the items
                            // come straight from overallResolutions and value is not translated.
                            bool isCameraSupportedResolution = false;
                            control = comboBox_EditProperty;
                            comboBox_EditProperty.Items.Clear();
                            foreach (String resolution in overallResolutions)
                            {
                                comboBox_EditProperty.Items.Add(resolution);
                            }

                            // Uses exact, case-sensitive string equality. For example, a value
                            // differing only in letter case counts as unsupported and goes to
                            // FindClosestResolution.
                            foreach (String resolution in overallResolutions)
                            {
                                if (value == resolution)
                                {
                                    isCameraSupportedResolution = true;
                                    break;
                                }
                            }
                            
                            if (isCameraSupportedResolution)    /* Apply the same camera Resolution State*/
                            {
                                comboBox_EditProperty.SelectedItem = value;
                            }
                            else    /* Closest mathcing resolution */
                            {
                                // When the camera's own resolution is not in overallResolutions,
                                // the combo selects whatever FindClosestResolution returns for it.
                                comboBox_EditProperty.SelectedItem = FindClosestResolution(value);
                            }
                            break;

                        case "Stream Frame Rate":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Stream GOP Length":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Stream Rate Control":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Stream Rate Control", value);
                            break;

                        case "Stream VBR Quality":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Stream VBR Quality", value);
                            break;

                        case "Stream CBR Bit Rate":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Stream CVBR Max Bit Rate":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Stream MJPEG Quality":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "Mount Type":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Mount Type", value);
                            break;

                        case "TrickleStor: Record Source":
                            control = comboBox_EditProperty;
                            // Record Source uses the "TrickleStor" list key, while Event Recording
                            // below uses the on/off list.
                            EditProperty_comboBox("TrickleStor", value);
                            break;

                        case "TrickleStor: Event Recording":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Enabled_Disabled", value);
                            break;

                        case "TrickleStor: Video Edge IP Address":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;

                        case "DNS Server":
                        case "IPv4 Address":
                        case "Default Gateway":
                        case "Subnet Mask":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;
                        case "Partner ID":
                            control = txtBox_EditProperty;
                            txtBox_EditProperty.Text = value;
                            break;
                        case "Exposure Mode":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Exposure Mode", value);
                            break;

                        case "Authentication":
                            control = comboBox_EditProperty;
                            EditProperty_comboBox("Authentication", value);
                            break;


                        // An unmatched key is only traced. The control argument from the caller is
                        // then placed and shown below.
                        default:
                            Trace.WriteLine("Missing case statement for: " + key);
                            break;
                    }

                    yPos = yPos + 7;    //Alligning the Edit Item to in place of the selected List Item
                    control.Location = new Point(xPos, yPos);
                    // Column 1 is the value column, because SubItems[1] holds each row's value.
                    // The editor is one pixel wider than that column.
                    control.Width = listView_iAPIcmds.Columns[1].Width + 1;
                    control.Visible = true;
                    control.Focus();
                    // The length cap is applied after the value has been loaded. TextBox.MaxLength
                    // limits typing, not text already assigned in code.
                    EditPropertyInputLenghtLimitation(key);
                }
                else
                {
                    /* configuration file Name ... Edit not supported*/
                    Browse(true);
                }

            }
            catch (System.Exception ex)
            {
                /* That combox might not have an item Match  */
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
 
        }

        /*************************************************************************
                Method :  EditProperty_comboBox(String key, String value, int start = -1, int end = -1)           
            Description : Sets the item comboBox_EditProperty for the Edit Properties 
            @param1 - the key for concern
            @param2 - the value that needs to be selected as default
            @param3 - If the items in the comboBox_EditProperty needs to be ranged then the start value of that range
            @param4 - End value of the range
        *************************************************************************/
        private void EditProperty_comboBox(String key, String selectedValue, int start = -1, int end = -1)
        {
            //Get the value translation for the value, as the value that is displayed as the default value on this comboBox_EditProperty is of the Display value kind
            iAPICommandsConversion localIApiCmds = new iAPICommandsConversion(usersStreamConfigSettings);

            // Clearing first keeps items from the previously edited key out of the list.
            comboBox_EditProperty.Items.Clear();

            // start and end stay at -1 when a caller passes only a named list key.
            foreach (String nonTranslatedValue in GetComboBoxValues(key, start, end))
            {
                comboBox_EditProperty.Items.Add(nonTranslatedValue);
            }

            comboBox_EditProperty.SelectedItem = localIApiCmds.GetValueTranslation(selectedValue);
        }

        /// <summary>
        /// Returns the part of a tag before the first "=". For example, "Stream Frame Rate=15"
        /// gives "Stream Frame Rate". A tag with no "=", or with "=" as its first character, is
        /// returned whole. A null tag throws inside the try, so "" is returned.
        /// </summary>
        private String GetKeyPartFromTag(String tag)
        {
            int indexOfEqualSgn = 0;
            String key = "";

            try
            {
                indexOfEqualSgn = tag.IndexOf("=");
                if (indexOfEqualSgn > 0)
                {
                    key = tag.Substring(0, indexOfEqualSgn);
                }
                else
                {
                    key = tag;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetKeyPartFromTag() Method, error: " + ex.ToString());
            }

            return key;
        }
        /// <summary>
        /// Returns everything after the first "=". For example, "Stream Frame Rate=15" gives "15",
        /// and "a=b=c" gives "b=c". With no "=", or with "=" at index 0, the result is "".
        /// </summary>
        private String GetValuePartFromTag(String tag)
        {
            int indexOfEqualSgn = 0;
            String value = "";

            try
            {
                indexOfEqualSgn = tag.IndexOf("=");
                if (indexOfEqualSgn > 0)
                {
                    value = tag.Substring(indexOfEqualSgn + 1);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in GetKeyPartFromTag() Method, error: " + ex.ToString());
            }

            return value;
        }
        /// <summary>
        /// Rebuilds the tag of the row at selectedProperty. The key part of the row's current tag
        /// is kept. The value part is taken from TranslateKeyToTag, applied to the row's display
        /// key and the new value. If TranslateKeyToTag returned "X=Y", the tag becomes the old key
        /// followed by "=Y".
        /// </summary>
        private void UpdateTheTagValue(String value)
        {
            //Get the corresponding value to pass to the camera and prepare that as the values part of the tag
            iAPICommandsConversion localIApiCmds = new iAPICommandsConversion(usersStreamConfigSettings);
            String UpdatedTag = "";
            String keyPart = "";

            try
            {
                keyPart = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                UpdatedTag = keyPart + "=" + GetValuePartFromTag(TranslateKeyToTag(listView_iAPIcmds.Items[selectedProperty].SubItems[0].Text, value));
                // The tag is assigned before SaveStreamProperties runs, so an exception in that
                // call leaves the new tag in place and is only traced.
                listView_iAPIcmds.Items[selectedProperty].Tag = UpdatedTag;

                /*  Sorting of stream properties should be done when Closed 
                 * It is done because, the original template contains the values in the XML _itree format where the decoding is done.
                 * So when the user saves properties for a camera then the saved new properties will be in any order irrelevant of the original format
                 * If the tag for the items in list view is changed then it should ne saved in the bulkiAPITemplates.ini in the order of _itree
                 */
                SaveStreamProperties(keyPart, value);  /* Tag does not have the original user selected values so translation is not required as it is from combo box anyways. */


             }
                
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /*************************************************************************
                Method :  SetInPlaceEditingSettings()            
            Description : Toggles the in place editing settings 
        *************************************************************************/
        private void SetInPlaceEditingSettings()
        {
            // Only the first visible editor in the order text box, combo box, time zone list, time
            // picker and date picker is hidden. SetInPlaceEditingControl shows one editor at a
            // time.
            if (txtBox_EditProperty.Visible)
            {
                txtBox_EditProperty.Visible = false;
            }

            else if (comboBox_EditProperty.Visible)
            {
                comboBox_EditProperty.Visible = false;
            }
            else if (timeZone_EditProperty.Visible)
            {
                timeZone_EditProperty.Visible = false;
            }
            else if (timePicker_EditProperty.Visible)
            {
                timePicker_EditProperty.Visible = false;
            }
            else if (datePicker_EditProperty.Visible)
            {
                datePicker_EditProperty.Visible = false;
            }
            
            // The list view is re-enabled even when no editor was visible.
            listView_iAPIcmds.Enabled = true;
        }

        /*************************************************************************
                Method :  ValidationRangeCheck(int min, int max, bool isEditProperty)            
            Description : Does the validation on range for proper value verification
            @param1 - the minimum value on the range
            @param2 - the maximum value on the range
            @param3 - is a bool to check if the call is for the Edit property or text box input update
            returns true if the input is in the range
        *************************************************************************/
        private bool ValidationRangeCheck(int min, int max, bool isEditProperty)
        {
            int valueEntered;

            // With isEditProperty false the check reads txtBox_iAPIValue and never touches
            // isValidationMethodCalled. With true it reads txtBox_EditProperty and sets that flag
            // on failure.
            if (!isEditProperty)    /* text box input update*/
            {
                // int.TryParse with the default integer style accepts surrounding white space and
                // a leading sign. So " 15" counts as 15, and "-3" reaches the less-than branch.
                if (int.TryParse(txtBox_iAPIValue.Text, out valueEntered))
                {
                    // Bounds are inclusive. With min 16 and max 10000, "16" passes, "15" shows the
                    // less-than message formatted with 16, and "10001" shows the greater-than
                    // message formatted with 10000.
                    if ((valueEntered >= min) && (valueEntered <= max))
                    {
                        return true;
                    }
                    if (valueEntered < min)
                    {
                        MessageBox.Show(string.Format(Resources.MESSAGE_ERROR_LESS_THAN, min), DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Resources.MESSAGE_ERROR_GREATER_THAN, max), DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    txtBox_iAPIValue.Focus();
                    return false;
                }
                MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_ERROR_THIS_IS_NOT_A_NUMBER, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtBox_iAPIValue.Focus();
                return false;
            }

            /*Edit property update*/
            if (int.TryParse(txtBox_EditProperty.Text, out valueEntered))
            {
                if ((valueEntered >= min) && (valueEntered <= max))
                {
                    return true;    /* valid value within range*/
                }
                // On the out-of-range path the flag stays true after the method returns.
                isValidationMethodCalled = true;
                if (valueEntered < min)
                {
                    MessageBox.Show(string.Format(Resources.MESSAGE_ERROR_LESS_THAN, min), DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(string.Format(Resources.MESSAGE_ERROR_GREATER_THAN, max), DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                txtBox_EditProperty.Focus();
                return false;
            }
            // MessageBox.Show is modal, so the flag is true while the error box is open and false
            // again when this not-a-number path returns.
            isValidationMethodCalled = true;
            MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGE_ERROR_THIS_IS_NOT_A_NUMBER, DiscoveryTool.Properties.Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
            txtBox_EditProperty.Focus();
            isValidationMethodCalled = false;
            
            return false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Appends Enhanced Security Mode rows to the end of listView_iAPIcmds. When isEnabled is
        /// true it adds three rows: mode Enabled, an empty username, and a password taken from an
        /// existing row. When false it adds a single mode Disabled row. Each row's tag comes from
        /// TranslateKeyToTag on its display key and value.
        /// </summary>
        private void AddEnhancedSecurityProperties(bool isEnabled)
        {
            try
            {
                // Three slots hold mode, username and password when enabled. One slot holds the
                // mode alone when disabled.
                int arraySize = 3;

                if (!isEnabled) { arraySize = 1; }
                String[] EnhancedSecurityKey = new String[arraySize];
                String[] EnhancedSecurityValue = new String[arraySize];
                String adminPassword = "";

                if (isEnabled)
                {
                    EnhancedSecurityKey[0] = Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE;
                    EnhancedSecurityKey[1] = Resources.DISPLAYKEY_ADMIN_USERNAME;
                    EnhancedSecurityKey[2] = Resources.DISPLAYKEY_ADMIN_PASSWORD;

                    EnhancedSecurityValue[0] = Resources.DISPLAYKEY_ENABLED_VALUE;
                    EnhancedSecurityValue[1] = "";
                    EnhancedSecurityValue[2] = "";


                    // Matches with Contains on the whole tag rather than on its key part. The
                    // first matching row's displayed value becomes the new password value, and
                    // that row is removed so the password is not listed twice. With no match the
                    // password stays "".
                    foreach (ListViewItem currentListViewItem in listView_iAPIcmds.Items) 
                    {
                        if (currentListViewItem.Tag.ToString().Contains("Admin Password"))
                        {
                            adminPassword = currentListViewItem.SubItems[1].Text;
                            listView_iAPIcmds.Items.Remove(currentListViewItem);
                            break;
                        }
                    }
                    EnhancedSecurityValue[2] = adminPassword;

                    for (int i = 0; i < EnhancedSecurityKey.Length; i++) 
                    {
                        ListViewItem lvItem = new ListViewItem();
                        // Inserting at positions 0 and 1 puts the display key in the first column
                        // and the value in the second, which is the layout GetKeyPartFromTag and
                        // SubItems[1] readers elsewhere rely on.
                        lvItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(lvItem, EnhancedSecurityKey[i].ToString()));
                        lvItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(lvItem, EnhancedSecurityValue[i].ToString()));
                        lvItem.Tag = TranslateKeyToTag(EnhancedSecurityKey[i].ToString(), EnhancedSecurityValue[i].ToString());
                        listView_iAPIcmds.Items.Add(lvItem);
                    }

                    // Admin Password is taken out of the key combo box once the row exists. The
                    // loop stops at the first item containing that text.
                    foreach (String currentItem in comboBox_iAPIKey.Items) 
                    {
                        if (currentItem.Contains("Admin Password"))
                        {
                            comboBox_iAPIKey.Items.Remove(Resources.DISPLAYKEY_ADMIN_PASSWORD);
                            break;
                        }
                    }
                }
                else
                {
                    EnhancedSecurityKey[0] = Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE;
                    EnhancedSecurityValue[0] = Resources.DISPLAYKEY_DISABLED_VALUE;

                    for (int i = 0; i < EnhancedSecurityKey.Length; i++)
                    {
                        ListViewItem lvItem = new ListViewItem();
                        lvItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(lvItem, EnhancedSecurityKey[i].ToString()));
                        lvItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(lvItem, EnhancedSecurityValue[i].ToString()));
                        lvItem.Tag = TranslateKeyToTag(EnhancedSecurityKey[i].ToString(), EnhancedSecurityValue[i].ToString());
                        listView_iAPIcmds.Items.Add(lvItem);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());                       
            }       
        }
        /// <summary>
        /// Keeps the Admin Username and Admin Password rows in step with a new Enhanced Security
        /// Mode value. On Enabled it inserts both rows directly below the mode row. On Disabled it
        /// removes them, restores Admin Password to the key combo box and re-sorts the list. Other
        /// keys make no change.
        /// </summary>
        private void RePopulateTheListView_EnhancedSecurity(String key, String value)
        {
            try
            {
                bool theItemIsPresent = false;

                /****Checking to see if the item is in the list*****/
                foreach (ListViewItem currentListViewItem in listView_iAPIcmds.Items) 
                {
                    // Presence is decided by exact equality of the tag's key part with either
                    // name, so one of the two rows is enough.
                    if ((GetKeyPartFromTag(currentListViewItem.Tag.ToString()) == "Admin Username") ||
                        (GetKeyPartFromTag(currentListViewItem.Tag.ToString()) == "Admin Password"))
                    {
                        theItemIsPresent = true;
                        break;
                    }
                }
                /******If its present already then doing further operations is a waste of processing cycles ie, if the item is already present and enabled then checking again if its enabled is pretty stupid so avoid processing on all default values***** */
                if ((theItemIsPresent && value == "Enabled") || (!theItemIsPresent && value == "Disabled")) { return; }

                String[] EnhancedSecurityKey = new String[] {Resources.DISPLAYKEY_ADMIN_USERNAME, Resources.DISPLAYKEY_ADMIN_PASSWORD};
                String[] EnhancedSecurityValue = new String[] {"", ""};

                List<ListViewItem> itemsPastTheInsertionPoint = new List<ListViewItem>();
                bool isRearrangeItemIterationDone = false;

                if (key.Equals("Enhanced Security Mode"))
                {
                    if (value.Equals("Enabled"))   /* Enablement of the Enhanced Security mode Value*/
                    {
                        /**** Rearranging the list view to add the EnhancedSecurityKey and Value to the top on the list ****/
                        foreach (ListViewItem currentListViewItem in listView_iAPIcmds.Items) 
                        {
                            if (GetKeyPartFromTag(currentListViewItem.Tag.ToString()) == "Enhanced Security Mode")
                            {
                                isRearrangeItemIterationDone = true;
                            }
                            else if (isRearrangeItemIterationDone)
                            {
                                itemsPastTheInsertionPoint.Add(currentListViewItem);
                                currentListViewItem.Remove();
                            }
                        }

                        for (int i = 0; i < EnhancedSecurityKey.Length; i++) 
                        {
                            ListViewItem lvItem = new ListViewItem();
                            lvItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(lvItem, EnhancedSecurityKey[i].ToString()));
                            lvItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(lvItem, EnhancedSecurityValue[i].ToString()));
                            lvItem.Tag = TranslateKeyToTag(EnhancedSecurityKey[i].ToString(), EnhancedSecurityValue[i].ToString());
                            listView_iAPIcmds.Items.Add(lvItem); 
                        }
                        if (itemsPastTheInsertionPoint.Count > 0) 
                        {
                            foreach (ListViewItem currentListViewItem in itemsPastTheInsertionPoint) //Add back the old items after rearranging the inserted "Admin Username/Admin Password
                            {
                                listView_iAPIcmds.Items.Add(currentListViewItem);
                            }
                        }
                        // While the mode is enabled, Admin Password is withheld from the key combo
                        // box. The disabled branch adds it back.
                        comboBox_iAPIKey.Items.Remove(Resources.DISPLAYKEY_ADMIN_PASSWORD);
                    }
                    else            /* Properties Should be removed since Enhanced Security mode got disabled*/
                    {
                        // Both the username and the password rows are removed, matched by the key
                        // part of their tags.
                        foreach (ListViewItem currentListViewItem in listView_iAPIcmds.Items)
                        {
                            if ((GetKeyPartFromTag(currentListViewItem.Tag.ToString()) == "Admin Username") ||
                               (GetKeyPartFromTag(currentListViewItem.Tag.ToString()) == "Admin Password"))
                            {
                                currentListViewItem.Remove();
                            }
                        }
                        comboBox_iAPIKey.Items.Add(Resources.DISPLAYKEY_ADMIN_PASSWORD);

                        /*  When ever a new item is added to the item view it should be sorted based on the _itree  */
                        SortSettingsList();   /* Sorting is also done here because a new  Item could be added from the comboBox when the enhanced security is enabled */
                    }
                    // The template is marked as changed only for this key, and only when the early
                    // return above did not fire.
                    iAPITemplateHasChanged = true;                     
                }                     
            }
            catch (System.Exception ex)
            {
                Trace.Write("Exception Error: " + ex.ToString());
            }
        }
        #endregion
    }
}
