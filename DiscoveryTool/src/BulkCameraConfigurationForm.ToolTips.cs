/*
 * Supplies the bulk camera configuration form's hover help and the option lists for its value
 * drop-down. SetToolTip has two modes chosen by setOnceAtStart. When it is false, it attaches
 * fixed tips to the buttons and to the template and key combo boxes. When it is true, it rewrites
 * the key combo box tip and the tip on the value editor that matches selectedKey.
 * GetComboBoxValues returns either an inclusive numeric range or a fixed list of display strings
 * for a key. SetToolTip reads setOnceAtStart, selectedKey and comboBox_iAPIKey.SelectedIndex, so
 * callers must update those before calling it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        /// <summary>
        /// Picks one branch per call. Nothing in this method changes setOnceAtStart, so the caller
        /// decides when the form moves from the start-up tips to the per-key tips.
        /// </summary>
        private void SetToolTip()
        {
            // Start-up branch: only the static controls get tips here. None of the value editors
            // (date, time, time zone, value combo box or text box) get a tip until a key is
            // chosen.
            if (!setOnceAtStart)
            {
                // This ToolTip is a local, not a field, so the button and template tips set
                // through it cannot be changed later. ShowAlways makes WinForms show the tips even
                // when the form is not the active window.
                var myToolTip = new ToolTip()
                {
                    ShowAlways = true
                };
                // The key combo box uses the shared iAPIKeyToolTips instead of myToolTip. That
                // way, later calls to SetToolTip on comboBox_iAPIKey through the same component
                // replace its text rather than adding a second tip beside it.
                iAPIKeyToolTips.ShowAlways = true;

                myToolTip.SetToolTip(btn_Add_iAPIcmd, Properties.Resources.TOOLTIP_BTN_ADD);
                myToolTip.SetToolTip(btn_Remove_iAPIcmd, Properties.Resources.TOOLTIP_BTN_REMOVE);
                myToolTip.SetToolTip(btn_Cancel, Properties.Resources.TOOLTIP_BTN_CANCEL);
                myToolTip.SetToolTip(btn_ApplySettings, Properties.Resources.TOOLTIP_BTN_APPLY_SETTINGS);
                myToolTip.SetToolTip(btn_SelectAsTemplate, Properties.Resources.TOOLTIP_BTN_SELECT_AS_TEMPLATE);
                myToolTip.SetToolTip(comboBox_SelectTemplate, Properties.Resources.TOOLTIP_COMBOBOX_SELECT_TEMPLATE);
                // Generic key help shown before any key is picked. The same resource is put back
                // further down whenever the selection is cleared.
                iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.TOOLTIP_COMBOBOX_IAPI_KEY);
                myToolTip.SetToolTip(btn_DeleteTemplate, Properties.Resources.TOOLTIP_BTN_DELETE_TEMPLATE);

                return;
            }
            else
            {
                // dynamicToolTip is shared across calls, and nothing here clears the tips it has
                // set. A later key aimed at the same control overwrites the old text, but a tip on
                // a different control stays. For example, choosing "Date" and then "NTP Server"
                // leaves the date tip on datePicker and adds one to txtBox_iAPIValue.
                dynamicToolTip.ShowAlways = true;
                // SelectedIndex is -1 when no item is selected. The key tip falls back to the
                // generic text, and the method returns before the switch, so the value editors
                // keep whatever tips they last had.
                if(comboBox_iAPIKey.SelectedIndex == -1)
                {
                    iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.TOOLTIP_COMBOBOX_IAPI_KEY);
                    return;
                }

                // Matching uses selectedKey, not the combo box text, and each label must match
                // exactly, including case and spacing. Most cases set two tips: one on the control
                // that edits the value (datePicker, timePicker, comboBox_TimeZone,
                // comboBox_iAPIValue or txtBox_iAPIValue) and one on the key combo box explaining
                // the key.
                switch (selectedKey)
                {
                    // Date and time keys put their tips on their own picker controls rather than
                    // on the shared value combo box or text box.
                    case "Date":
                        dynamicToolTip.SetToolTip(datePicker, Properties.Resources.TOOLTIP_PARAMETER_DATE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_DATE);
                        break;
                    case "Time":
                        dynamicToolTip.SetToolTip(timePicker, Properties.Resources.TOOLTIP_PARAMETER_TIME);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_TIME);
                        break;
                    case "Time Zone":
                        dynamicToolTip.SetToolTip(comboBox_TimeZone, Properties.Resources.TOOLTIP_PARAMETER_TIME_ZONE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_TIME_ZONE);
                        break;
                    // Keys edited by choosing from a list put their tips on comboBox_iAPIValue.
                    case "NTP Enabled":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_NTP_ENABLED);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_NTP_ENABLED);
                        break;
                    case "RTSP Enabled":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_RTSP_ENABLED);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_RTSP_ENABLED);
                        break;
                    case "IPv4 DHCP":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IPV4);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IPV4_DHCP);
                        break;
                    case "IPv6 Enabled":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IPV6);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IPV6_ENABLED);
                        break;
                    case "Auto-Focus":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_AUTO_FOCUS);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_AUTO_FOCUS);
                        break;
                    // Unlike most cases, the key tip here comes from a TOOLTIP_KEY resource rather
                    // than a DISPLAYKEY one.
                    case "Enhanced Security Mode":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_ENHANCED_SECURITY_MODE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.TOOLTIP_KEY_ENHANCED_SECURITY_MODE_MESSAGE);
                        break;
                    case "Auto White Balance":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_AUTO_WHITE_BALANCE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
                        break;
                    // Red and Blue use the same TOOLTIP_PARAMETER_MANUAL_WB text on the value
                    // editor. Only the key combo box tip tells the two channels apart.
                    case "Manual White Balance: Red":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_MANUAL_WB);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED);
                        break;
                    case "Manual White Balance: Blue":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_MANUAL_WB);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE);
                        break;
                    case "Gaming Mode":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_GAMING_MODE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_GAMING_MODE);
                        break;
                    // The four Picture keys share TOOLTIP_PARAMETER_PICTURE on txtBox_iAPIValue.
                    // Only their key tips differ.
                    case "Picture Saturation":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_PICTURE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_PICTURE_SATURATION);
                        break;
                    case "Picture Contrast":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_PICTURE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST);
                        break;
                    case "Picture Brightness":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_PICTURE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS);
                        break;
                    case "Picture Sharpness":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_PICTURE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS);
                        break;
                    case "NTP Server":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_NTP_SERVER);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_NTP_SERVER);
                        break;
                    case "RTSP Port":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_RTSP_PORT);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_RTSP_PORT);
                        break;
                    case "Admin Password":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_ADMIN_PASSWORD);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD);
                        break;
                    // The key tip for both WDR cases comes from TOOLTIP_WIDE_DYNAMIC_RAGE_*
                    // resources, referenced by those exact names.
                    case "WDR Enabled":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_WDR_ENABLED);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.TOOLTIP_WIDE_DYNAMIC_RAGE_ENABLED);
                        break;
                    case "WDR Level":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_WDR_LEVEL);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.TOOLTIP_WIDE_DYNAMIC_RAGE_LEVEL);
                        break;
                    case "Bright Objects":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_BRIGHT_OBJECTS);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS);
                        break;
                    case "IR Illuminator":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IR_ILLUMINATOR);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR);
                        break;
                    case "IR Compensate":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IR_COMPENSATE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IR_COMPENSATE);
                        break;
                    // TDN Modes sets its tip on txtBox_iAPIValue, even though GetComboBoxValues
                    // below builds a five-item list for the same key.
                    case "TDN Modes":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_TDN_MODES);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_TDN_MODES);
                        break;
                    // Only the key tip changes for this key. Whatever tip dynamicToolTip last put
                    // on a value editor is left in place.
                    case "Motion Detection":
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_MOTION_DETECTION);
                        break;
                    case "DNS Server":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IPV4_DNS_SERVER);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER);
                        break;
                    case "IPv4 Address":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IPV4_ADDRESS);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IPV4_ADDRESS);
                        break;
                    case "Default Gateway":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IPV4_GATEWAY);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IPV4_GATEWAY);
                        break;
                    case "Subnet Mask":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_IPV4_SUBNET_MASK);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK);
                        break;
                    case "Partner ID":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_PARTNER_ID);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_PARTNER_ID);
                        break;
                    // Configuration File is chosen from comboBox_iAPIValue, so its parameter tip
                    // goes there and not on the text box.
                    case "Configuration File":
                        dynamicToolTip.SetToolTip(comboBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_CONFIG_FILE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_CONFIG_FILE);
                        break;
                    case "Exposure Mode":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_EXPOSURE_MODE);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_EXPOSURE_MODE);
                        break;
                    case "Authentication":
                        dynamicToolTip.SetToolTip(txtBox_iAPIValue, Properties.Resources.TOOLTIP_PARAMETER_AUTHENTICATION);
                        iAPIKeyToolTips.SetToolTip(comboBox_iAPIKey, Properties.Resources.DISPLAYKEY_AUTHENTICATION);
                        break;
                    // Any other key leaves both tips unchanged. In that case, the key combo box
                    // keeps the text of the last matched key, or the generic text.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a new list each call and never returns null. If both start and end are given
        /// (neither is -1), the result is the inclusive range as decimal strings and key is
        /// ignored. For example, start 1 and end 4 gives "1","2","3","4". If start is greater than
        /// end, the list is empty.
        /// </summary>
        private List<string> GetComboBoxValues(string key, int start = -1, int end = -1)
        {
            var comboBoxValues = new List<string>();
            // -1 is the "not given" marker, so a range that starts or ends at -1 cannot be
            // requested. If only one bound is supplied, the call falls through to the key lookup,
            // as if no range were given.
            if (start != -1 && end != -1)
            {
                // The loop includes end, so the count is end - start + 1. With 0 and 100 that is
                // 101 entries.
                for(var i = start; i <= end; i++)
                {
                    comboBoxValues.Add(i.ToString());
                }
            }
            else
            {
                // String == is an exact, case-sensitive ordinal comparison. A key with no branch
                // below, including null, returns an empty list.
                if (key == "Enabled")
                {
                    // "Enabled" offers only the enabled value, so the drop-down cannot be set to
                    // disabled for this key.
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                }
                else if (key == "Enabled_Disabled")
                {
                    // Enabled comes first, so index 0 is enabled and index 1 is disabled.
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_ENABLED_VALUE);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_DISABLED_VALUE);
                }
                else if(key == "Bright Objects")
                {
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_AUTO);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_IGNORE);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_EMPHASIZE);
                }
                else if (key == "TrickleStor" || key == "Stream Configuration")
                {
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_STREAM1);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_STREAM2);
                    if (key == "TrickleStor")
                    {
                        comboBoxValues.Add(Properties.Resources.DISPLAYKEY_STREAM3);
                    }
                }
                else if(key == "TDN Modes")
                {
                    // Five entries in a fixed order: three automatic levels from low to high, then
                    // the two forced modes.
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_TDN_AUTO_LOW);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_TDN_AUTO_MID);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_TDN_AUTO_HIGH);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_TDN_FORCED_BW);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_TDN_FORCED_COLOR);
                }
                else if(key == "Mount Type")
                {
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_MOUNT_TYPE_CEILING);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_MOUNT_TYPE_WALL);
                }
                else if (key == "Stream Rate Control")
                {
                    // Rate control and codec names are literal strings, not resource lookups like
                    // the other lists, so editing the resources does not change them.
                    comboBoxValues.Add("VBR");
                    comboBoxValues.Add("CBR");
                    comboBoxValues.Add("CVBR");
                }
                else if (key == "Stream VBR Quality")
                {
                    // Quality entries are added from highest to lowest, so index 0 is the highest
                    // quality and index 4 the lowest.
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST);
                }
                else if (key == "Stream Codec")
                {
                    comboBoxValues.Add("H264");
                    comboBoxValues.Add("MJPEG");
                }
                else if (key == "Exposure Mode")
                {
                    // Ten exposure entries. The order of the Add calls is the order the user sees
                    // in the drop-down.
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_DEMO);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_AUTO);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_OUTDOOR);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_INDOOR);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_GAMING);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_LOW);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_MID);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_HIGH);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_SHUTTER_PRIORITY);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_IRIS_PRIORITY);
                }
                else if (key == "Authentication")
                {
                    // Two entries, basic then digest.
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_AUTHENTICATION_BASIC);
                    comboBoxValues.Add(Properties.Resources.DISPLAYKEY_AUTHENTICATION_DIGEST);
                }
            }
            // The list is created inside this method on every call, so a caller can change it
            // without affecting later calls.
            return comboBoxValues;
        }
    }
}
