/*
 * Keeps the bulk configuration form's controls in step with the device selection and with the
 * parameter chosen in the key combo box. SetupGUI enables the template and apply buttons from how
 * many devices are selected and which list group they belong to. On its first call only, it also
 * resets the value editor through SetDefaultGUI and sets the starting button states. UpdateGUI
 * compares the selected key against resource display keys to choose which value editor is shown:
 * the text box, the date or time picker, the time zone list, the value combo box or the browse
 * button. For motion detection it instead opens a modal dialog and rebuilds the stream entries in
 * the command list. When no exception occurs, it finishes by storing the translated key in
 * selectedKey and refreshing input limits and tooltips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Text.RegularExpressions;

namespace DiscoveryTool
{
    /// <summary>
    /// This class is responsible of the graphical interface allowing to select multiple devices
    /// and push a configuration to all of them at the same time.
    /// </summary>
    public partial class BulkCameraConfigurationForm : Form
    {
        // ==========================================================

        private void SetupGUI()
        {
            // Starts true and is cleared only on the debug multi-selection path, when an item in
            // the unsupported group is found.
            bool no_unsupported_device = true;

            // With nothing selected there is no template to pick. Apply is forced on only in debug
            // mode; otherwise its state is left as it was.
            if (DeviceListViewCollection.SelectedItems.Count == 0)
            {
                btn_SelectAsTemplate.Enabled = false;

                if (isInDebugMode)
                    btn_ApplySettings.Enabled = true;

            }
            else if (DeviceListViewCollection.SelectedItems.Count == 1)
            {
                ListViewItem _item = new ListViewItem();

                // A single device can serve as a template only when its list group header equals
                // the supported-group resource string.
                if (DeviceListViewCollection.Items[DeviceListViewCollection.SelectedIndices[0]].Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED))
                {
                    btn_SelectAsTemplate.Enabled = true;

                    if (isInDebugMode)
                        btn_ApplySettings.Enabled = true;
                }
                else
                {
                    // A lone device outside the supported group cannot be a template, and in debug
                    // mode apply is also turned off for it.
                    btn_SelectAsTemplate.Enabled = false;
                    if (isInDebugMode)
                        btn_ApplySettings.Enabled = false;
                }
            }
            else if (DeviceListViewCollection.SelectedItems.Count > 1)
            {
                // In debug mode a multi-selection may be applied only if no selected item is in
                // the unsupported group. The loop stops at the first one found: with three items
                // selected and the second unsupported, the flag becomes false, the loop breaks and
                // apply is disabled.
                if (isInDebugMode)
                {
                    foreach (ListViewItem item in DeviceListViewCollection.SelectedItems)
                    {
                        if (item.Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED))
                        {
                            no_unsupported_device = false;
                            break;
                        }
                    }
                    if (no_unsupported_device)
                    {
                        btn_ApplySettings.Enabled = true;
                    }
                    else
                    {
                        btn_ApplySettings.Enabled = false;
                    }
                }

                // A selection of several devices never gives a template, whatever the mode.
                btn_SelectAsTemplate.Enabled = false;
            }

            // Once initialized once, just pass ...
            if (!setOnceAtStart)
            {
                // Putting the placeholder parameter in the key combo gives the editor a neutral
                // start before tooltips and the default editor layout are applied.
                comboBox_iAPIKey.SelectedItem = Properties.Resources.BULK_CONFIGURATION_DEFAULT_PARAMETER;
                SetToolTip();
                SetDefaultGUI();

                // Set right after the defaults so that later calls skip this block and run only
                // the selection-based button logic above.
                setOnceAtStart = true;


                // Apply is enabled only when at least one command is queued. On the first call
                // this overrides whatever the selection logic above chose.
                if (listView_iAPIcmds.Items.Count == 0)
                    btn_ApplySettings.Enabled = false;
                else
                    btn_ApplySettings.Enabled = true;

                // Add needs a chosen value. If the text box is visible it also needs non-empty
                // text; otherwise the chosen value is enough. SetDefaultGUI has just shown an
                // empty text box, so on this first pass Add stays disabled even when a value is
                // selected.
                if (comboBox_iAPIValue.SelectedIndex == -1)
                {
                    btn_Add_iAPIcmd.Enabled = false;
                }
                else
                {
                    if (txtBox_iAPIValue.Visible)
                    {
                        if (txtBox_iAPIValue.Text != "")
                            btn_Add_iAPIcmd.Enabled = true;
                        else
                            btn_Add_iAPIcmd.Enabled = false;
                    }
                    else
                        btn_Add_iAPIcmd.Enabled = true;
                }
            }
        }

        // ----------------------------------------------------------

        private void SetDefaultGUI(bool isDeleteButtonPressed = false) {

            // Leaves only the free-text box visible, hides every other editor and clears the text,
            // so no earlier input carries over.
            txtBox_iAPIValue.Visible = true;
            datePicker.Visible = false;
            timePicker.Visible = false;
            comboBox_TimeZone.Visible = false;
            comboBox_iAPIValue.Visible = false;
            btn_Browse.Visible = false;
            txtBox_FilePath.Visible = false;

            // When called for a deletion, the Remove button keeps its current state instead of
            // being disabled.
            if (!isDeleteButtonPressed)
                btn_Remove_iAPIcmd.Enabled = false;
            txtBox_iAPIValue.Text = "";
        }

        // ----------------------------------------------------------
        
        private void UpdateGUI() {

            // Every comparison below calls SelectedItem.ToString(), so a null selection throws
            // before the null check further down. That exception is caught and logged by the
            // handler at the end.
            try
            {
                // The value box is disabled only for the placeholder parameter, since nothing can
                // be entered for it.
                if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.BULK_CONFIGURATION_DEFAULT_PARAMETER)
                {
                    txtBox_iAPIValue.Enabled = false;
                }
                else
                {
                    txtBox_iAPIValue.Enabled = true;
                }

                // Clear text box and show
                if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.BULK_CONFIGURATION_DEFAULT_PARAMETER)
                {
                    // The placeholder resets the editor the same way SetDefaultGUI does, except
                    // the Remove button is not touched.
                    txtBox_iAPIValue.Text = "";
                    txtBox_iAPIValue.Visible = true;
                    datePicker.Visible = false;
                    timePicker.Visible = false;
                    comboBox_TimeZone.Visible = false;
                    comboBox_iAPIValue.Visible = false;
                    btn_Browse.Visible = false;
                    txtBox_FilePath.Visible = false;
                }

                // Show No box and show the date for input
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_DATE)
                {
                    // Date entry shows only the date picker; the other editors are hidden.
                    txtBox_iAPIValue.Visible = false;
                    datePicker.Visible = true;
                    timePicker.Visible = false;
                    comboBox_TimeZone.Visible = false;
                    comboBox_iAPIValue.Visible = false;
                    btn_Browse.Visible = false;
                    txtBox_FilePath.Visible = false;
                }

                // Show No Box and show the time for input
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_TIME)
                {
                    // Time entry shows only the time picker.
                    txtBox_iAPIValue.Visible = false;
                    datePicker.Visible = false;
                    timePicker.Visible = true;
                    comboBox_TimeZone.Visible = false;
                    comboBox_iAPIValue.Visible = false;
                    btn_Browse.Visible = false;
                    txtBox_FilePath.Visible = false;
                }

                // Show no box and show the timezone data
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_TIME_ZONE)
                {
                    // The selection is cleared before showing the list, so a time zone picked for
                    // an earlier command does not carry into the new one.
                    comboBox_TimeZone.SelectedIndex = -1;
                    txtBox_iAPIValue.Visible = false;
                    datePicker.Visible = false;
                    timePicker.Visible = false;
                    comboBox_TimeZone.Visible = true;
                    comboBox_iAPIValue.Visible = false;
                    btn_Browse.Visible = false;
                    txtBox_FilePath.Visible = false;
                }

                // Show txtBox_iAPIValue, and hide the rest
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_NTP_SERVER)
                {
                    // Free-text keys share this helper to show the text box alone.
                    SetVisible_txtBox_iAPIValue();
                }

                // Show ComboBox on Enabled_Disabled
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_NTP_ENABLED)
                {
                    // The string names the set of choices the helper puts in comboBox_iAPIValue.
                    // Several keys share "Enabled_Disabled".
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                // Show ComboBox on Enabled_Disabled
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_RTSP_ENABLED)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                // Show txtBox_iAPIValue, and hide the rest and put the default value 554 in the box
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_RTSP_PORT)
                {
                    SetVisible_txtBox_iAPIValue();
                    // The text is set after the helper call, so the box opens holding 554, the
                    // usual RTSP port.
                    txtBox_iAPIValue.Text = "554";
                }

                // Show ComboBox on Enabled_Disabled
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IPV4_DHCP)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                // Show ComboBox on Enabled_Disabled
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IPV6_ENABLED)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                // Show ComboBox on Enabled
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_AUTO_FOCUS)
                {
                    // Auto focus uses the "Enabled" set rather than "Enabled_Disabled".
                    SetVisible_comboBox_iAPIValue("Enabled");
                }

                // Show txtBox_iAPIValue, and hide the rest
                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE)
                {
                    SetVisible_comboBox_iAPIValue("Enabled");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_PICTURE_SATURATION ||
                            comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST ||
                            comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS ||
                            comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS)
                {
                    // The four picture settings share one call with no list name and the numbers
                    // 50, 0, 100. WDR level below uses 5, 1, 10; in both cases the first number
                    // lies between the other two.
                    SetVisible_comboBox_iAPIValue(String.Empty, 50, 0, 100);
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_GAMING_MODE)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_WDR_ENABLED)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_WDR_LEVEL)
                {
                    SetVisible_comboBox_iAPIValue(String.Empty, 5, 1, 10);
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS)
                {
                    SetVisible_comboBox_iAPIValue("Bright Objects");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IR_COMPENSATE)
                {
                    SetVisible_comboBox_iAPIValue("Enabled_Disabled");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_TDN_MODES)
                {
                    SetVisible_comboBox_iAPIValue("TDN Modes");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_MOTION_DETECTION)
                {
                    try
                    {
                        // The dialog is told whether an iAPI2 device is present in the device
                        // list.
                        MotionDetectionForm mdf = new MotionDetectionForm(isIAPI2DeviceFoundInTheDeviceList);
                        bool modifMadeInStrmCfg = false;


                        // If the user already changed motion detection settings, they are loaded
                        // back into the new dialog so earlier input is not lost.
                        if (usersMDSettings.Modified)
                        {
                            LoadPreviousUserFormSettings(mdf);
                        }

                        mdf.StartPosition = FormStartPosition.CenterParent;
                        // ShowDialog blocks until the dialog closes, so the code below reads the
                        // final settings and DialogResult.
                        mdf.ShowDialog();



                        // The last character of the settings string is taken as the stream number,
                        // and "0" is mapped to "1". For example, a string ending in "2" gives
                        // stream 2 and one ending in "0" gives stream 1. An empty string would
                        // make Substring throw, and the catch below would log it.
                        string mdStrmNum = mdf.GetMotionDetectionSettings().Substring(mdf.GetMotionDetectionSettings().Length - 1, 1);
                        if (mdStrmNum == "0")
                            mdStrmNum = "1";


                        // Each queued command whose key contains "Stream" is saved through
                        // SaveStreamProperties and removed from the list, so it can be rebuilt
                        // below without overwriting the user's values.
                        foreach (ListViewItem item in listView_iAPIcmds.Items)
                        {
                            // Save the properties the user has entered to avoid overwritting them
                            if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Stream"))
                            {
                                modifMadeInStrmCfg = true;
                                SaveStreamProperties(GetKeyPartFromTag(item.Tag.ToString()), GetValuePartFromTag(item.Tag.ToString()));

                                if (GetKeyPartFromTag(item.Tag.ToString()).Equals("Stream Configuration"))
                                {
                                    // Remembers which stream the queued Stream Configuration entry
                                    // pointed at.
                                    previousStreamNumber = GetValuePartFromTag(item.Tag.ToString());
                                }

                                item.Remove();
                            }
                        }

                        // IMPORTANT: This allow loading default values for stream configuration
                        if (mdf.DialogResult != DialogResult.Cancel)
                        {
                            // LoadDefaultSettings must be set before AddStreamProperties, which
                            // then rebuilds the stream entries.
                            usersStreamConfigSettings.LoadDefaultSettings = true; // IMPORTANT
                            // The stream key is DISPLAYKEY_STREAM1 with its last character
                            // replaced by mdStrmNum. For example, with stream "2" the resource
                            // text is kept except that its final character becomes "2".
                            AddStreamProperties(Properties.Resources.DISPLAYKEY_STREAM1.Substring(0, Properties.Resources.DISPLAYKEY_STREAM1.Length - 1) + mdStrmNum);
                            SaveUserFormSettings(mdf, false);
                            // Once the dialog is accepted, motion detection is taken out of the
                            // key list so it cannot be added twice.
                            comboBox_iAPIKey.Items.Remove(Properties.Resources.DISPLAYKEY_MOTION_DETECTION);
                        }
                        else if(mdf.DialogResult == DialogResult.Cancel && modifMadeInStrmCfg) 
                        {
                            // On cancel, stream entries are re-added only when some were removed
                            // above, so cancelling does not drop commands the user had queued.
                            usersStreamConfigSettings.LoadDefaultSettings = true; // IMPORTANT
                            AddStreamProperties(Properties.Resources.DISPLAYKEY_STREAM1.Substring(0, Properties.Resources.DISPLAYKEY_STREAM1.Length - 1) + mdStrmNum);
                        }

                        // Stream Configuration is removed from the key list after every outcome of
                        // the dialog.
                        comboBox_iAPIKey.Items.Remove(Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION);

                    }
                    catch (Exception ex)
                    {
                        // A failure here is only traced, and the form stays usable.
                        Trace.WriteLine("Exception Error: " + ex.ToString());
                    }

                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION)
                {
                    // Stream configuration values come from the "Stream Configuration" choice set.
                    SetVisible_comboBox_iAPIValue("Stream Configuration");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_MOUNT_TYPE)
                {
                    SetVisible_comboBox_iAPIValue("Mount Type");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_TRICKLESTOR)
                {
                    SetVisible_comboBox_iAPIValue("TrickleStor");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IPV4_ADDRESS)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IPV4_GATEWAY)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_PARTNER_ID)
                {
                    SetVisible_txtBox_iAPIValue();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_CONFIG_FILE)
                {
                    // The config file key uses the browse button instead of a typed value.
                    SetVisible_btn_Browse();
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_EXPOSURE_MODE)
                {
                    SetVisible_comboBox_iAPIValue("Exposure Mode");
                }

                else if (comboBox_iAPIKey.SelectedItem.ToString() == Properties.Resources.DISPLAYKEY_AUTHENTICATION)
                {
                    SetVisible_comboBox_iAPIValue("Authentication");
                }

                else
                {
                    // Any key not matched above falls back to the text box. This branch does not
                    // change btn_Browse or txtBox_FilePath, so they keep their current visibility.
                    txtBox_iAPIValue.Visible = true;
                    datePicker.Visible = false;
                    timePicker.Visible = false;
                    comboBox_TimeZone.Visible = false;
                    comboBox_iAPIValue.Visible = false;
                }

                // Reached after any branch that did not throw, including the motion detection
                // path.
                if (comboBox_iAPIKey.SelectedItem != null) {

                    // Starts with the display text of the chosen key.
                    selectedKey = comboBox_iAPIKey.SelectedItem.ToString();
                    // The display text is translated to a tag with an empty value, and only the
                    // key part is kept. selectedKey therefore holds the tag key, not the text
                    // shown in the combo.
                    selectedKey = GetKeyPartFromTag(TranslateKeyToTag(selectedKey, string.Empty)); // put translated tag as key!

                    // Input limits and tooltips depend on selectedKey, so they must run after it
                    // is set.
                    SetInputLenghtLimitation();
                    SetToolTip();
                }
            }
            catch (Exception ex)
            {
                // Errors from the key handling are traced, and the editor is left in whatever
                // state it had reached.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }
    }
}
