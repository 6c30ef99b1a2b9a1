/*
 * Turns raw camera setting values into localized display text, swaps which input control is shown
 * for the chosen setting, and checks and limits what the user types before a bulk change is
 * applied. GetEngValueTranslation cuts each value after its first "=" and maps it by setting name
 * to a resource string, or passes it through unchanged. The SetVisible_ helpers each show one
 * input mode and hide the rest. InputValidation and SetInputLenghtLimitation both switch on the
 * shared selectedKey field, so it must hold the current setting name before either runs.
 * ValidateIPAddress rewrites a device address in place when it looks like IPv6.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net;

using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        /// <summary>
        /// Returns the display text for one setting. It takes the part of value after the first "="
        /// (for example "NTP=Enabled" gives "Enabled"), then either passes that text through or
        /// maps an exact, case-sensitive match to a resource string. Any value that matches none of
        /// a key's choices, an unknown key, a null value or an exception all give an empty string.
        /// </summary>
        private string GetEngValueTranslation(string key, string value)
        {
            // Stays empty unless a case below assigns it, so unmatched input comes back as "".
            string result = "";
            // If value is null this stays "", so pass-through keys return "" and no Equals check
            // below matches.
            string strValue = "";
            int index = 0;

            try
            {
                if (value != null)
                {
                    index = value.IndexOf("=");
                    // The test is greater than zero, not zero or more: a value that starts with
                    // "=" keeps its leading "=" and is used whole. Only the first "=" splits, so
                    // "a=b=c" gives "b=c".
                    if (index > 0)
                    {
                        strValue = value.Substring(index + 1);
                    }
                    else
                    {
                        strValue = value;
                    }
                }
                // Keys are compared exactly, so a setting name with different case or spacing
                // falls to the default branch.
                switch (key)
                {
                    // Credentials, date, time and time zone are shown as received, with no
                    // translation.
                    case "Admin Password":
                        result = strValue;
                        break;
                    case "Admin Username":
                        result = strValue;
                        break;
                    case "Date":
                        result = strValue;
                        break;
                    case "Time":
                        result = strValue;
                        break;
                    case "Time Zone":
                        result = strValue;
                        break;
                    // On/off settings accept only the exact words "Enabled" and "Disabled";
                    // "enabled" or "On" leaves the result empty.
                    case "NTP Enabled":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    case "RTSP Enabled":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    case "IPv4 DHCP":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    case "IPv6 Enabled":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    // Gives the enabled display text for any incoming value, including an empty
                    // one.
                    case "Auto-Focus":
                        result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        break;
                    case "Enhanced Security Mode":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    // Like Auto-Focus, this ignores strValue and always reports enabled.
                    case "Auto White Balance":
                        result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        break;
                    case "Gaming Mode":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    case "WDR Enabled":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    // Three exact choices map to their own resource strings; anything else gives
                    // "".
                    case "Bright Objects":
                        if (strValue.Equals("Auto"))
                            result = Resources.DISPLAYKEY_BRIGHT_OBJECTS_AUTO;
                        else if (strValue.Equals("Emphasize"))
                            result = Resources.DISPLAYKEY_BRIGHT_OBJECTS_EMPHASIZE;
                        else if (strValue.Equals("Ignore"))
                            result = Resources.DISPLAYKEY_BRIGHT_OBJECTS_IGNORE;
                        break;
                    case "IR Illuminator":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    case "IR Compensate":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    // The device words for the day/night modes are matched in full, including
                    // "Forced B/W" with its slash.
                    case "TDN Modes":
                        if (strValue.Equals("Auto Low"))
                            result = Resources.DISPLAYKEY_TDN_AUTO_LOW;
                        else if (strValue.Equals("Auto Mid"))
                            result = Resources.DISPLAYKEY_TDN_AUTO_MID;
                        else if (strValue.Equals("Auto High"))
                            result = Resources.DISPLAYKEY_TDN_AUTO_HIGH;
                        else if (strValue.Equals("Forced B/W"))
                            result = Resources.DISPLAYKEY_TDN_FORCED_BW;
                        else if (strValue.Equals("Forced Color"))
                            result = Resources.DISPLAYKEY_TDN_FORCED_COLOR;
                        break;
                    // Only the first two streams are recognized here, while the TrickleStor record
                    // source below also accepts a third.
                    case "Stream Configuration":
                        if (strValue.Equals("Stream 1"))
                            result = Resources.DISPLAYKEY_STREAM1;
                        else if (strValue.Equals("Stream 2"))
                            result = Resources.DISPLAYKEY_STREAM2;
                        break;
                    // Codec, resolution, frame rate, GOP length and rate control are shown as
                    // received; numeric checks happen only on input, in InputValidation.
                    case "Stream Codec":
                        result = strValue;
                        break;
                    case "Stream Resolution":
                        result = strValue;
                        break;
                    case "Stream Frame Rate":
                        result = strValue;
                        break;
                    case "Stream GOP Length":
                        result = strValue;
                        break;
                    case "Stream Rate Control":
                        result = strValue;
                        break;
                    case "Stream VBR Quality":
                        // Each comparison is a whole-string match, so "High" and "Highest" cannot
                        // be confused whatever their order.
                        if (strValue.Equals("Highest"))
                            result = Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST;
                        else if (strValue.Equals("High"))
                            result = Resources.DISPLAYKEY_VBR_QUALITY_HIGH;
                        else if (strValue.Equals("Medium"))
                            result = Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM;
                        else if (strValue.Equals("Low"))
                            result = Resources.DISPLAYKEY_VBR_QUALITY_LOW;
                        else if (strValue.Equals("Lowest"))
                            result = Resources.DISPLAYKEY_VBR_QUALITY_LOWEST;
                        break;
                    case "Stream CBR Bit Rate":
                        result = strValue;
                        break;
                    case "Stream CVBR Max Bit Rate":
                        result = strValue;
                        break;
                    case "Stream MJPEG Quality":
                        result = strValue;
                        break;
                    case "Picture Saturation":
                        result = strValue;
                        break;
                    case "Picture Contrast":
                        result = strValue;
                        break;
                    case "Picture Brightness":
                        result = strValue;
                        break;
                    case "Picture Sharpness":
                        result = strValue;
                        break;
                    case "Manual White Balance: Blue":
                        result = strValue;
                        break;
                    case "Manual White Balance: Red":
                        result = strValue;
                        break;
                    case "NTP Server":
                        result = strValue;
                        break;
                    case "RTSP Port":
                        result = strValue;
                        break;
                    case "WDR Level":
                        result = strValue;
                        break;
                    // Only "Ceiling" and "Wall" are translated.
                    case "Mount Type":
                        if (strValue.Equals("Ceiling"))
                            result = Resources.DISPLAYKEY_MOUNT_TYPE_CEILING;
                        else if (strValue.Equals("Wall"))
                            result = Resources.DISPLAYKEY_MOUNT_TYPE_WALL;
                        break;
                    case "TrickleStor: Event Recording":
                        if (strValue.Equals("Enabled"))
                            result = Resources.DISPLAYKEY_ENABLED_VALUE;
                        else if (strValue.Equals("Disabled"))
                            result = Resources.DISPLAYKEY_DISABLED_VALUE;
                        break;
                    // Stream 3 is accepted here, unlike in "Stream Configuration".
                    case "TrickleStor: Record Source":
                        if (strValue.Equals("Stream 1"))
                            result = Resources.DISPLAYKEY_STREAM1;
                        else if (strValue.Equals("Stream 2"))
                            result = Resources.DISPLAYKEY_STREAM2;
                        else if (strValue.Equals("Stream 3"))
                            result = Resources.DISPLAYKEY_STREAM3;
                        break;
                    case "TrickleStor: Video Edge IP Address":
                        result = strValue;
                        break;
                    // The four network address keys fall through to one pass-through branch.
                    case "DNS Server":
                    case "IPv4 Address":
                    case "Default Gateway":
                    case "Subnet Mask":
                        result = strValue;
                        break;
                    case "Partner ID":
                        result = strValue;
                        break;
                    // Ten exposure names each have their own resource string; any other name
                    // returns "".
                    case "Exposure Mode":
                        if (strValue.Equals("Demo"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_DEMO;
                        else if (strValue.Equals("Auto"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_AUTO;
                        else if (strValue.Equals("Outdoor"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_OUTDOOR;
                        else if (strValue.Equals("Indoor"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_INDOOR;
                        else if (strValue.Equals("Gaming"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_GAMING;
                        else if (strValue.Equals("LPR Low"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_LOW;
                        else if (strValue.Equals("LPR Mid"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_MID;
                        else if (strValue.Equals("LPR High"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_HIGH;
                        else if (strValue.Equals("Shutter Priority"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_SHUTTER_PRIORITY;
                        else if (strValue.Equals("Iris Priority"))
                            result = Resources.DISPLAYKEY_EXPOSURE_MODE_IRIS_PRIORITY;
                        break;
                    case "Authentication":
                        // The device sends these as "Authentication_Basic" and
                        // "Authentication_Digest", with the prefix and underscore.
                        if (strValue.Equals("Authentication_Basic"))
                            result = Resources.DISPLAYKEY_AUTHENTICATION_BASIC;
                        else if (strValue.Equals("Authentication_Digest"))
                            result = Resources.DISPLAYKEY_AUTHENTICATION_DIGEST;
                        break;                        
                    default:
                        // The trace line shows the value, not the key, so the key that was missing
                        // has to be found another way.
                        System.Diagnostics.Trace.WriteLine("Missing case handler for: (" + strValue + ") value");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is only traced, and the method still returns result, which is
                // whatever had been assigned before the throw.
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Shows the free-text box alone, empty, and hides the pickers, the combo box and the file
        /// controls.
        /// </summary>
        private void SetVisible_txtBox_iAPIValue()
        {
            txtBox_iAPIValue.Text = "";
            txtBox_iAPIValue.Visible = true;
            datePicker.Visible = false;
            timePicker.Visible = false;
            comboBox_TimeZone.Visible = false;
            comboBox_iAPIValue.Visible = false;
            btn_Browse.Visible = false;
            txtBox_FilePath.Visible = false;
        }

        /// <summary>
        /// Shows the combo box alone and fills it with the choices GetComboBoxValues returns for
        /// key, start and end, passing start and end through unchanged with -1 as their default.
        /// index picks the item that starts selected and must be less than the number of items
        /// added, since the SelectedIndex setter throws ArgumentOutOfRangeException otherwise, for
        /// example with an empty list and the default of 0.
        /// </summary>
        private void SetVisible_comboBox_iAPIValue(string key, int index = 0, int start = -1, int end = -1)
        {
            txtBox_iAPIValue.Visible = false;
            datePicker.Visible = false;
            timePicker.Visible = false;
            comboBox_TimeZone.Visible = false;
            comboBox_iAPIValue.Visible = true;
            btn_Browse.Visible = false;
            txtBox_FilePath.Visible = false;

            // Clears the previous key's choices first, so switching settings does not stack one
            // list on another.
            comboBox_iAPIValue.Items.Clear();
            
            foreach (var value in GetComboBoxValues(key, start, end))
            {
                comboBox_iAPIValue.Items.Add(value);                                             
            }
            // Setting SelectedIndex can raise the combo box's selection-changed event, so any
            // handler runs after the new items are in place.
            comboBox_iAPIValue.SelectedIndex = index;
        }

        /// <summary>
        /// Shows the browse button and the file path box for file input. It also clears both the
        /// displayed path and the acFilePath field, so a file picked for an earlier setting is not
        /// sent again.
        /// </summary>
        private void SetVisible_btn_Browse()
        {
            txtBox_FilePath.Text = string.Empty;
            acFilePath = string.Empty;

            txtBox_iAPIValue.Visible = false;
            datePicker.Visible = false;
            timePicker.Visible = false;
            comboBox_TimeZone.Visible = false;
            comboBox_iAPIValue.Visible = false;
            btn_Browse.Visible = true;
            txtBox_FilePath.Visible = true;
        }

        public void ValidateIPAddress(iAPIDevice device)
        {
            string input = device.IPAddress;
            // A composite format template; the address goes into {0} and port 80 is fixed.
            string Bracket = "[{0}]:80";

            // Counting colons is the only IPv6 test; the address is not parsed.
            string[] addressStrings = input.Split(':');

            if (addressStrings.Length > 2)                
            {
                try
                {
                    string ipv6Address = device.IPAddress;
                    // Cuts at the first "%" to drop the IPv6 zone index, which is not kept in the
                    // bracketed form.
                    if (ipv6Address.Contains("%"))
                    {
                        int index = ipv6Address.IndexOf("%");

                        device.IPAddress = String.Format(Bracket, ipv6Address.Substring(0, index));
                    }
                    else
                    {
                        device.IPAddress = string.Format(Bracket, device.IPAddress);
                    }                    
                }
                catch (Exception ex)
                {
                    // Errors are only traced, so device.IPAddress keeps its earlier value if
                    // formatting fails.
                    System.Diagnostics.Trace.Write("Exception Error: " + ex.ToString());
                }
            } 
        }

        /// <summary>
        /// Checks the text the user entered for the current selectedKey and returns true only when
        /// it may be applied. Keys whose input comes from a picker, combo box or file are accepted
        /// as they are. Numeric keys are passed to ValidationRangeCheck with their lower and upper
        /// bounds. Address keys show an error box and move focus back to the text box when they
        /// fail. An unknown key is traced and returns false.
        /// </summary>
        private bool InputValidation()
        {
            bool result = false;
            // Needed only as the out target of int.TryParse; the parsed number is not used.
            int PortValue;

            switch (selectedKey)
            {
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
                case "TrickleStor":
                case "Configuration File":
                case "Exposure Mode":
                case "Authentication":
                    result = true;
                    break;
                case "Stream Frame Rate":                    
                    // The range 1 to 30 fits in the two-character limit set for this key in
                    // SetInputLenghtLimitation.
                    result = ValidationRangeCheck(1, 30, false);
                    break;
                case "Stream CBR Bit Rate":
                    result = ValidationRangeCheck(16, 10000, false);
                    break;
                case "Stream CVBR Max Bit Rate":
                    // The lower bound here is 500, higher than the 16 for plain CBR bit rate, and
                    // both top out at 10000, which fits the five-character limit.
                    result = ValidationRangeCheck(500, 10000, false);
                    break;
                case "Stream MJPEG Quality":
                    result = ValidationRangeCheck(1, 100, false);
                    break;
                case "Manual White Balance: Blue":
                case "Manual White Balance: Red":
                    result = ValidationRangeCheck(1, 100, false);
                    break;
                case "NTP Server":                   
                    // Either check is enough: an address that ValidIpAddress accepts, or any text
                    // that Uri.CheckHostName classes as Dns, IPv4 or IPv6. A name such as
                    // "pool.ntp.org" passes as Dns, while empty text gives Unknown and fails the
                    // second check.
                    if (ValidIpAddress(txtBox_iAPIValue) || Uri.CheckHostName(txtBox_iAPIValue.Text) != UriHostNameType.Unknown)
                    {
                        result = true;
                    }
                    else
                    {
                        MessageBox.Show(Resources.MESSAGE_ERROR_INVALID_VALUE, Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        txtBox_iAPIValue.Focus();
                        result = false;                      
                    }
                    break;
                case "RTSP Port":
                    // Any text int.TryParse accepts passes, including "0" or "-5"; there is no
                    // port range check. "80a" fails and shows the not-a-number message.
                    if (int.TryParse(txtBox_iAPIValue.Text, out PortValue))
                    {
                        result = true;
                    }
                    else
                    {
                        MessageBox.Show(Resources.MESSAGE_ERROR_THIS_IS_NOT_A_NUMBER, Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        txtBox_iAPIValue.Focus();
                        result = false;
                    }                    
                    break;
                // Credentials are not checked here beyond the 30-character limit on the text box.
                case "Admin Password":
                case "Admin Username":
                    result = true;
                    break;
                case "Stream GOP Length":
                    result = ValidationRangeCheck(1, 150, false);
                    break;
                case "IPv4 Address":
                case "Default Gateway":
                case "Subnet Mask":
                case "DNS Server":
                    // Unlike NTP Server, host names are not accepted; the text must pass
                    // ValidIpAddress.
                    if (ValidIpAddress(txtBox_iAPIValue))
                    {
                        result = true;
                    }
                    else
                    {
                        MessageBox.Show(Resources.MESSAGE_ERROR_INVALID_VALUE, Resources.BULK_CONFIGURATION_TITLE_ERROR_INVALID, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        txtBox_iAPIValue.Focus();
                        result = false;
                    }                    
                    break;
                case "Partner ID":
                    // Only a value of exactly 35 characters passes, matching the MaxLength of 35
                    // set for this key. A shorter value returns false with no message box and no
                    // change of focus.
                    if (txtBox_iAPIValue.Text.Length == 35)
                    {
                        result = true;
                    }                    
                    break;
                default:
                    // Returning false here keeps an unhandled key from being applied.
                    System.Diagnostics.Trace.WriteLine("Missing case handler for: (" + selectedKey + ") value");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sets txtBox_iAPIValue.MaxLength for the current selectedKey. Keys with an empty case, or
        /// with no case at all, leave MaxLength as it is, so a limit set for an earlier key stays
        /// in force until another key sets a new one.
        /// </summary>
        private void SetInputLenghtLimitation()
        {
            string selKey = selectedKey;
            switch (selKey)
            {
                case "Date":
                    break;
                case "Time":
                    break;
                case "Time Zone":
                    break;
                case "NTP Enabled":
                    break;
                case "RTSP Enabled":
                    break;
                case "IPv4 DHCP":
                    break;
                case "IPv6 Enabled":
                    break;
                case "Auto-Focus":
                    break;
                case "Enhanced Security Mode":
                    break;
                case "Auto White Balance":
                    break;
                case "Gaming Mode":
                    break;
                case "WDR Enabled":
                    break;
                case "Bright Objects":
                    break;
                case "IR Illuminator":
                    break;
                case "IR Compensate":
                    break;
                case "TDN Modes":
                    break;
                case "Motion Detection":
                    break;
                case "Stream Codec":
                    break;
                case "Stream Resolution":
                    break;
                case "Stream Frame Rate":
                    // Two characters are enough for the frame-rate range of 1 to 30.
                    txtBox_iAPIValue.MaxLength = 2;
                    break;
                case "Stream Rate Control":
                    break;
                case "Stream VBR Quality":
                    break;
                case "Stream CBR Bit Rate":
                    // Five characters hold the largest allowed bit rate, 10000.
                    txtBox_iAPIValue.MaxLength = 5;
                    break;
                case "Stream CVBR Max Bit Rate":
                    txtBox_iAPIValue.MaxLength = 5;
                    break;
                case "Stream MJPEG Quality":
                    // Three characters allow quality values up to 100.
                    txtBox_iAPIValue.MaxLength = 3;
                    break;
                case "Stream Configuration":
                    break;
                case "Mount Type":
                    break;
                case "Picture Saturation":
                    break;
                case "Picture Contrast":
                    break;
                case "Picture Brightness":
                    break;
                case "Picture Sharpness":
                    break;
                case "Manual White Balance: Blue":
                    // Both white-balance channels allow 1 to 100, so three characters each.
                    txtBox_iAPIValue.MaxLength = 3;
                    break;
                case "Manual White Balance: Red":
                    txtBox_iAPIValue.MaxLength = 3;
                    break;
                case "NTP Server":
                    // Thirty characters cover a dotted address or a short host name.
                    txtBox_iAPIValue.MaxLength = 30;
                    break;
                case "RTSP Port":
                    // Ten characters hold any value int.TryParse accepts for the port, up to
                    // 2147483647.
                    txtBox_iAPIValue.MaxLength = 10;
                    break;
                case "WDR Level":
                    break;
                case "Stream GOP Length":
                    // Three characters cover the GOP range of 1 to 150.
                    txtBox_iAPIValue.MaxLength = 3;
                    break;
                case "Admin Password":
                    txtBox_iAPIValue.MaxLength = 30;
                    break;
                case "Admin Username":
                    txtBox_iAPIValue.MaxLength = 30;
                    break;
                case "TrickleStor":
                    break;
                case "IPv4 Address":
                    txtBox_iAPIValue.MaxLength = 15;
                    break;
                case "Default Gateway":
                    txtBox_iAPIValue.MaxLength = 15;
                    break;
                case "Subnet Mask":
                    txtBox_iAPIValue.MaxLength = 15;
                    break;
                case "DNS Server":
                    txtBox_iAPIValue.MaxLength = 15;
                    break;
                case "Partner ID":
                    // Matches the exact length of 35 that InputValidation requires for this key.
                    txtBox_iAPIValue.MaxLength = 35;
                    break;
                case "Exposure Mode":
                    break;
                case "Authentication":
                    break;
            }
        }
    }
}
