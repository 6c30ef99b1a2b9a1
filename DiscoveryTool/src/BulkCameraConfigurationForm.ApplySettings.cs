/*
 * Builds and applies a bulk camera configuration from the form's parameter list. AddProperty turns
 * the chosen key and whichever value control is showing into a row of listView_iAPIcmds. The row's
 * tag comes from TranslateKeyToTag and is read back later through GetKeyPartFromTag and
 * GetValuePartFromTag. ApplySettings gathers the target devices, rebuilds currentUserFriendlyKeys
 * from the rows and runs the NTP, IR, white balance, enhanced security and stream checks. It calls
 * SetConfigSettings only when every check and confirmation passes. The motion detection methods
 * walk template lines recursively, collect each complete group into motionDetectionCMDList, and
 * then copy the values into usersMDSettings.
 */
#region

using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.ServiceModel.Discovery;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DiscoveryTool.Properties;

#endregion

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {

        /// <summary>
        /// This method remove all Enhanced Security properties in the configuration setting list.
        /// </summary>
        /// <param name="msgDescription">description to be displayed to user in a MessageBox</param>
        private void removeEnhancedSecurityGroupSettings(String msgDescription)
        {
            // Nothing is removed unless the user answers Yes; any other answer leaves the list and
            // iAPITemplateHasChanged untouched.
            if (MessageBox.Show(msgDescription,
                  Resources.MESSAGE_BULK_CONFIGURATION_WARNING_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                foreach (ListViewItem item in listView_iAPIcmds.Items)
                {
                    // Matching uses Contains on the key part of the tag, so any key whose name
                    // includes one of the three phrases is removed, not only exact matches. The
                    // tag is converted and split again for each of the three tests.
                    if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Enhanced Security Mode")
                        || GetKeyPartFromTag(item.Tag.ToString()).Contains("Admin Username")
                        || GetKeyPartFromTag(item.Tag.ToString()).Contains("Admin Password"))
                    {

                        item.Remove();
                    }
                }
                // Set whenever the user confirms, even if no row matched, so the template counts
                // as changed after any confirmed removal.
                iAPITemplateHasChanged = true;
            }
        }

        /// <summary>
        ///     add a property and its value to the listview
        /// </summary>
        private void AddProperty()
        {
            // Any exception while building the row is written to the trace and swallowed, so the
            // user sees no error for it.
            try
            {
                // With no key chosen, the method only shows the missing-key message in the final
                // else.
                if (comboBox_iAPIKey.SelectedItem != null)
                {
                    // A value counts as present when the visible control holds something:
                    // non-empty text, a time zone or value selection, or a file path. A visible
                    // date or time picker always counts because it always holds a value.
                    if ((txtBox_iAPIValue.Visible && !txtBox_iAPIValue.Text.Equals(""))
                        || datePicker.Visible
                        || timePicker.Visible
                        || (comboBox_TimeZone.Visible && comboBox_TimeZone.SelectedItem != null)
                        || (comboBox_iAPIValue.Visible && comboBox_iAPIValue.SelectedItem != null)
                        || (btn_Browse.Visible && txtBox_FilePath.Text != string.Empty))
                    {
                        // InputValidation has the last say; when it returns false the method stops
                        // before touching the key list or the row list.
                        if (!InputValidation())
                            return;

                        // The flag is set true before the removal, so this block runs once for as
                        // long as the flag stays true.
                        if (!isFirstParameterAddedToTemplateList)
                        {
                            isFirstParameterAddedToTemplateList = true;
                            // The default placeholder entry is removed from the key list once,
                            // when the first real parameter is added.
                            // Mono raises SelectedIndexChanged for this removal with the item before the selected
                            // one as SelectedItem, which would show that item's value control: keep it quiet.
                            comboBox_iAPIKey.SelectedIndexChanged -= comboBox_iAPIKey_SelectedIndexChanged;
                            comboBox_iAPIKey.Items.Remove(Resources.BULK_CONFIGURATION_DEFAULT_PARAMETER);
                            // The handler is attached again straight after the removal, so the
                            // user's next key selection is handled normally.
                            comboBox_iAPIKey.SelectedIndexChanged += comboBox_iAPIKey_SelectedIndexChanged;
                        }

                        var lv = new ListViewItem();
                        // The key text is read here, before the key is removed from the combo box
                        // further down, because that removal changes SelectedItem.
                        var key = comboBox_iAPIKey.SelectedItem.ToString();
                        string value = "";

                        // Inserting at index 0 makes the key the row's first column; each
                        // addValueTo_ helper then inserts the value at index 1.
                        lv.SubItems.Insert(0, new ListViewItem.ListViewSubItem(lv, key));

                        // Only one branch runs, tested in this order, and the text box branch also
                        // covers the firmware file path box. The helpers return the value for the
                        // tag even when they add no column. The exceptions are the date and time
                        // helpers, which return an empty string when another input is also
                        // visible.
                        if (txtBox_iAPIValue.Visible || txtBox_FilePath.Visible)
                        {
                            value = addValueTo_txtBox_iAPIValue(lv);
                        }
                        else if (timePicker.Visible)
                        {
                            value = addValueTo_timePicker(lv);
                        }
                        else if (datePicker.Visible)
                        {
                            value = addValueTo_datePicker(lv);
                        }
                        else if (comboBox_TimeZone.Visible)
                        {
                            value = addValueTo_comboBox_TimeZone(lv);
                        }
                        else if (comboBox_iAPIValue.Visible)
                        {
                            value = addValueTo_comboBox_iAPIValue(lv);
                        }

                        // The tag packs key and value together. The special cases below and
                        // removeEnhancedSecurityGroupSettings read the key and value back from the
                        // tag, not from the columns.
                        lv.Tag = TranslateKeyToTag(key, value);

                        listView_iAPIcmds.Items.Add(lv);
                        // Removing the added key from the combo box stops the same key from being
                        // chosen again here.
                        comboBox_iAPIKey.Items.Remove(key);

                        txtBox_iAPIValue.Text = ""; //requirement is to remove the text.
                        // Index -1 clears the selection without changing the items, ready for the
                        // next parameter.
                        comboBox_TimeZone.SelectedIndex = -1;
                        comboBox_iAPIValue.SelectedIndex = -1; // Remove any selection ready for selecting the next menu#1 parameter.
                        #region button management

                        // The row was just added, so the count is at least one here and the button
                        // is enabled. The special cases below may still take the row out again.
                        if (listView_iAPIcmds.Items.Count > 0)
                        {
                            btn_ApplySettings.Enabled = true;
                        }
                        else
                        {
                            btn_ApplySettings.Enabled = false;
                        }

                        SetDefaultGUI(false);
                        SetToolTip();

                        //enable control buttons
                        if (comboBox_iAPIValue.SelectedIndex == -1)
                        {
                            // Unless SetDefaultGUI or SetToolTip changed it, the value combo box
                            // is still at -1 from just above, so this first branch is taken and
                            // the Add button is disabled.
                            btn_Add_iAPIcmd.Enabled = false;

                        }
                        else if (txtBox_iAPIValue.Visible)
                        {
                            if (txtBox_iAPIValue.Text != "")
                            {
                                btn_Add_iAPIcmd.Enabled = true;
                            }
                            else
                            {
                                btn_Add_iAPIcmd.Enabled = false;
                            }
                        }
                        else
                        {
                            btn_Add_iAPIcmd.Enabled = true;
                        }
                        #endregion button management

                        //handle Stream Configuration specifically - this is not a setproperty command.
                        if (GetKeyPartFromTag(lv.Tag.ToString()).Equals("Stream Configuration"))
                        {
                            // The generic row is taken back out, and AddStreamProperties works
                            // from the packed value instead, so no plain Stream Configuration row
                            // is left from this add.
                            listView_iAPIcmds.Items.Remove(lv);
                            AddStreamProperties(value);
                        }

                        //handle TrickleStor specifically - this is not a setproperty command.
                        if (GetKeyPartFromTag(lv.Tag.ToString()).Equals("TrickleStor"))
                        {
                            listView_iAPIcmds.Items.Remove(lv);
                            // Same pattern as stream configuration: the generic row is dropped and
                            // AddTrickerStorProperties works from the value.
                            AddTrickerStorProperties(value);
                        }

                        // handle Enhanced Security Mode specifically - this is not a setproperty command.
                        if (GetKeyPartFromTag(lv.Tag.ToString()).Equals("Enhanced Security Mode"))
                        {

                            // Any value except the exact text Disabled turns enhanced security on;
                            // for example, Enabled gives true and Disabled gives false.
                            bool enhancedSecurityVal = true;
                            if (GetValuePartFromTag(lv.Tag.ToString()).Equals("Disabled"))
                            {
                                enhancedSecurityVal = false;
                            }
                            // The row is removed before AddEnhancedSecurityProperties runs, so
                            // that helper works from the flag alone.
                            listView_iAPIcmds.Items.Remove(lv);
                            AddEnhancedSecurityProperties(enhancedSecurityVal);
                        }
                    }
                    else
                    {
                        // Reached when a key is selected but no visible value control holds a
                        // value. A non-empty key name gets the invalid configuration message; the
                        // missing-value message naming the key is shown only when the key text is
                        // empty.
                        if (!string.IsNullOrEmpty(comboBox_iAPIKey.SelectedItem.ToString()))
                        {
                            MessageBox.Show(Resources.MESSAGE_INVALID_CONFIG_FILE, Resources.MESSAGE_BULK_CONFIGURATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(string.Format(Resources.MESSAGE_MISSING_VALUE, comboBox_iAPIKey.SelectedItem.ToString()),
                                            Resources.BULK_CONFIGURATION_TITLE_ERROR_EMPTY, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                }
                else
                {
                    MessageBox.Show(Resources.MESSAGE_MISSING_KEY,
                                    Resources.BULK_CONFIGURATION_TITLE_ERROR_EMPTY, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }

            }
            catch (Exception ex)
            {
                // Failures are only traced, and the form keeps whatever state it had reached.
                Trace.WriteLine(@"Exception Error: " + ex.ToString());
            }
        }


        /// <summary>
        ///     Configures a list of settings on selected devices
        /// </summary>
        private void ApplySettings()
        {
            // resHelper is used only in the stream check, to fetch the resolution list for one
            // stream and to test the product codes.
            var resHelper = new ResolutionHelper();
            // The two result lists start empty and are handed to SetConfigSettings; this method
            // does not read them afterwards.
            var allSettingsApplied = new List<string>();
            var allSettingsFailed = new List<List<string>>();
            var discoveredIAPIDevices = new List<iAPIDevice>();
            // tempiAPIDevice starts as an empty device only so that GetDevice can be called on it.
            // Each lookup result then replaces it, so later lookups run on the previously found
            // device.
            var tempiAPIDevice = new iAPIDevice();
            var discoveredUnsupportedIAPIDevices = new List<iAPIDevice>();
            var tempUnsupportediAPIDevice = new iAPIDevice();

            // These stay empty unless the matching Added flag is set, and they are passed to
            // EnhancedSecurityChecks either way.
            string adminPassword = "";
            string adminUsername = "";
            bool isIRIlluminationControlSpecified = false;
            bool isWhiteBalanceSpecified = false;

            currentUserFriendlyKeys.Clear();//clear the keys list so that previous configurations are deleted.
            isNTP_Enabled_Selected = false;//reset check box for every session
            // These session flags are cleared at the start of every run, so values from an earlier
            // run do not carry over.
            isNTP_Server_Selected = false;
            isNTP_Enabled_Not_Selected = false;
            isEnable_IR_IlluminationControl_Selected = false;
            isTDN_Modes_Selected = false;
            isAutoWhiteBalance_Selected = false;
            isRedGain_Specified = false;
            isBlueGain_Specified = false;
            #region DCC-16

            bool ipv6EnabledDisabled = false;
            bool eCheckiAPIOutcome = false;

            // Stream 1 is the default when no stream configuration was chosen; it is replaced from
            // previousStreamNumber below.
            int streamNumber = 1;

            #endregion DCC-16

            // Cleared here and read after SetCurrentUserFriendlyCMDList, so only code reached in
            // this run can set it true again.
            isAdminPasswordAdded = false;

            try
            {
                // With no parameter rows, the method only shows the error in the final else and
                // looks at no device.
                if (listView_iAPIcmds.Items.Count > 0)
                {


                    #region If in debug mode then check user selected only iAPI compatiable devices
                    // Debug mode works only on the devices the user selected. Without a selection,
                    // or outside debug mode, the else branch targets every device in the supported
                    // group.
                    if (DeviceListViewCollection.SelectedItems.Count > 0 && isInDebugMode)
                    {
                        // Check if the selected list contains unsupported devices, if so notify user
                        foreach (ListViewItem device in DeviceListViewCollection.SelectedItems)
                        {
                            // A single unsupported device in the selection stops the whole run
                            // before any device lookup.
                            if (device.Group.Header.Equals(Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED))
                            {
                                MessageBox.Show("Un supported Device(s) have been selected..\nplease review selected devices and try again.", "Unsupported device(s) detected");
                                return;
                            }
                        }

                        for (int i = 0; i < DeviceListViewCollection.SelectedItems.Count; i++)
                        {
                            // Each selected row's tag is the lookup key into iAPIDevices; a row
                            // with no matching device is skipped rather than added as null.
                            var foundDevice = tempiAPIDevice.GetDevice((string)DeviceListViewCollection.SelectedItems[i].Tag, iAPIDevices);
                            if (foundDevice != null)
                            {
                                tempiAPIDevice = foundDevice;
                                discoveredIAPIDevices.Add(tempiAPIDevice);
                            }
                        }

                        // Unsupported devices are collected from the whole list, not only from the
                        // selection, and are passed to SetConfigSettings alongside the targets.
                        foreach (ListViewItem device in DeviceListViewCollection.Items)
                        {
                            if (device.Group.Header.Equals(Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED))
                            {
                                tempUnsupportediAPIDevice = tempUnsupportediAPIDevice.GetDevice((string)device.Tag, iAPIDevices);
                                discoveredUnsupportedIAPIDevices.Add(tempUnsupportediAPIDevice);
                            }
                        }

                        // Rebuilds currentUserFriendlyKeys from the parameter rows; the checks and
                        // the IPv6 reordering below all work on this rebuilt list.
                        SetCurrentUserFriendlyCMDList();



                        #region check if NTP is been specified

                        // All three checks run before the combined test, so each is evaluated even
                        // when an earlier one fails. The run stops unless all three return true.
                        bool isNTP_ServerSpecified = IsNTPServerSpecified();
                        isIRIlluminationControlSpecified = IsIRIlluminationControlSpecified();
                        isWhiteBalanceSpecified = IsWhiteBalanceSpecified();

                        if (!(isNTP_ServerSpecified && isIRIlluminationControlSpecified && isWhiteBalanceSpecified))//if all are true continue
                        {
                            return;
                        }

                        #endregion check if NTP is been specified


                        //grab password while at the screen - then apply it post Apply Settings - if required
                        if (isAdminPasswordAdded)
                        {
                            adminPassword = GetAdminPasswordParameter();
                        }

                        if (isAdminUsernameAdded)
                        {
                            adminUsername = GetAdminUsernameParameter();
                        }
               

                        #region Enhanced Security Specific
                        //any Enhanced Security checks done here
                        EnhancedSecurityChecks(adminUsername,  adminPassword);

                        // The loop stops right after Remove, so the collection is not enumerated
                        // again once it has changed. Only an exact match on IPv6 Enabled=Disabled
                        // is moved; an enabled value keeps its place in the list.
                        foreach (String key in currentUserFriendlyKeys)
                        {
                            if (key.Equals("IPv6 Enabled=Disabled"))
                            {
                                currentUserFriendlyKeys.Remove(key);
                                ipv6EnabledDisabled = true;
                                break;
                            }
                        }

                        if (ipv6EnabledDisabled)
                        {
                            // re-order keys to move IPv6 option to come after Username/Password.
                            currentUserFriendlyKeys.Add("IPv6 Enabled=Disabled");
                        }
                        #endregion Enhanced Security Specific

                        #region Stream Configuration Specific
                        // previousStreamNumber is empty when no stream configuration was chosen,
                        // and the resolution check is then skipped.
                        if (previousStreamNumber != "")
                        {
                            // Only the last character is parsed, so the stream text must end in a
                            // single digit: a value ending in 2 gives stream 2. A non-digit last
                            // character makes Convert.ToInt32 throw, which the outer catch only
                            // traces, so the run ends without applying anything.
                            streamNumber = Convert.ToInt32(previousStreamNumber.Substring(previousStreamNumber.Length - 1));

                            // The product code check runs only when a resolution parameter is in
                            // the list; otherwise eCheckiAPIOutcome stays false and no warning is
                            // shown.
                            if (GetResolutionParamater() != null)
                            {
                                resHelper.GetResolutionList(streamNumber, productCodes);
                                eCheckiAPIOutcome = resHelper.AreAllProductCodesValid();
                            }
                            // The warning is shown when AreAllProductCodesValid returns true. Any
                            // answer but Yes sets continueAndSetConfigurationSettings to false,
                            // which blocks SetConfigSettings below.
                            if (eCheckiAPIOutcome)
                            {
                                DialogResult dialogResult = MessageBox.Show(
                                                                Resources.MESSAGE_STREAM_CONFIGURATION_WARNING_DESCRIPTION,
                                                                Resources.MESSAGE_STREAM_CONFIGURATION_WARNING_TITLE,
                                                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                                if (dialogResult != DialogResult.Yes)
                                {
                                    continueAndSetConfigurationSettings = false;
                                }
                            }

                        }
                        #endregion Stream Configuration Specific
                        // The conditions short-circuit from left to right. CheckForUnSavedChanges
                        // runs only when the continue flag is true, and ConfirmSettings runs only
                        // when that also returns true.
                        if (isEnhancedSecurityAdded)
                        {
                            if (continueAndSetConfigurationSettings && CheckForUnSavedChanges() && ConfirmSettings(currentUserFriendlyKeys))
                            {
                                SetConfigSettings(discoveredIAPIDevices, discoveredUnsupportedIAPIDevices, currentUserFriendlyKeys, allSettingsApplied, allSettingsFailed);
                            }
                        }
                        else if (continueAndSetConfigurationSettings && CheckForUnSavedChanges() && ConfirmSettings(currentUserFriendlyKeys))
                        {
                            SetConfigSettings(discoveredIAPIDevices, discoveredUnsupportedIAPIDevices, currentUserFriendlyKeys, allSettingsApplied, allSettingsFailed);
                        }

                    }
                    #endregion If in debug mode then check user selected only iAPI compatiable devices

                    #region If not in debug mode then set up Bulk configuration for iAPI + ONVIF devices
                    else
                    {
                        #region Set iAPI and ONVIF Device Lists

                        // Outside debug mode every device in the supported group is targeted,
                        // whatever is selected. ListViewGroup.ToString returns the group header,
                        // so this is a header comparison like the unsupported checks.
                        for (int i = 0; i < DeviceListViewCollection.Items.Count; i++)
                        {
                            if (DeviceListViewCollection.Items[i].Group.ToString() == Resources.BULK_CONFIGURATION_GROUP_SUPPORTED)
                            {
                                tempiAPIDevice = tempiAPIDevice.GetDevice((string)DeviceListViewCollection.Items[i].Tag, iAPIDevices);
                                discoveredIAPIDevices.Add(tempiAPIDevice);
                            }
                        }

                        //notify user that no iAPI compatable devices have been discovered, and that it can't continue.
                        if (discoveredIAPIDevices.Count == 0)
                        {
                            // An empty target list ends the run here, before the key list is
                            // rebuilt or any check runs.
                            MessageBox.Show(Resources.MESSAGE_NO_SUPPORTED_DEVICES_DESCRIPTION,
                                                   Resources.MESSAGE_NO_SUPPORTED_DEVICES_TITLE,
                                                   MessageBoxButtons.OK,
                                                   MessageBoxIcon.Error);
                            return;
                        }


                        // As in debug mode, unsupported devices are gathered from the whole list.
                        foreach (ListViewItem device in DeviceListViewCollection.Items)
                        {
                            if (device.Group.Header.Equals(Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED))
                            {
                                tempUnsupportediAPIDevice = tempUnsupportediAPIDevice.GetDevice((string)device.Tag, iAPIDevices);
                                discoveredUnsupportedIAPIDevices.Add(tempUnsupportediAPIDevice);
                            }
                        }

                        // From here the steps follow the debug branch: rebuild the keys, run the
                        // three checks, read the admin credentials, reorder IPv6, run the stream
                        // check, then confirm and call SetConfigSettings.
                        SetCurrentUserFriendlyCMDList();

                        #region check if NTP is been specified

                        bool isNTP_ServerSpecified = IsNTPServerSpecified();
                        isIRIlluminationControlSpecified = IsIRIlluminationControlSpecified();
                        isWhiteBalanceSpecified = IsWhiteBalanceSpecified();

                        if (!(isNTP_ServerSpecified && isIRIlluminationControlSpecified && isWhiteBalanceSpecified))//if all are true continue
                        {
                            return;
                        }

                        #endregion check if NTP is been specified

                        //grab password while at the screen - then apply it post Apply Settings - if required
                        if (isAdminPasswordAdded)
                        {
                            adminPassword = GetAdminPasswordParameter();
                        }

                        if (isAdminUsernameAdded)
                        {
                            adminUsername = GetAdminUsernameParameter();
                        }

                        #region Enhanced Security Specific
                        //any Enhanced Security checks done here
                        EnhancedSecurityChecks(adminUsername, adminPassword);
                        // The same single-entry move as in debug mode: the loop stops right after
                        // Remove, and the entry is appended at the end of the list.
                        foreach (String key in currentUserFriendlyKeys)
                        {
                            if (key.Equals("IPv6 Enabled=Disabled"))
                            {
                                currentUserFriendlyKeys.Remove(key);
                                ipv6EnabledDisabled = true;
                                break;
                            }
                        }

                        if (ipv6EnabledDisabled)
                        {
                            // re-order keys to move IPv6 option to come after Username/Password.
                            currentUserFriendlyKeys.Add("IPv6 Enabled=Disabled");

                        }
                        #endregion Enhanced Security Specific

                        #region Stream Configuration Specific
                        if (previousStreamNumber != "")
                        {
                            // The same last-digit parse as in debug mode; a non-digit ending
                            // throws and the run ends in the catch.
                            streamNumber = Convert.ToInt32(previousStreamNumber.Substring(previousStreamNumber.Length - 1));

                            if (GetResolutionParamater() != null)
                            {
                                resHelper.GetResolutionList(streamNumber, productCodes);
                                eCheckiAPIOutcome = resHelper.AreAllProductCodesValid();
                            }

                            if (eCheckiAPIOutcome)
                            {
                                DialogResult dialogResult = MessageBox.Show(
                                                                Resources.MESSAGE_STREAM_CONFIGURATION_WARNING_DESCRIPTION,
                                                                Resources.MESSAGE_STREAM_CONFIGURATION_WARNING_TITLE,
                                                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                                if (dialogResult != DialogResult.Yes)
                                {
                                    continueAndSetConfigurationSettings = false;
                                }
                            }
                        }
                        #endregion Stream Configuration Specific
                        // The same short-circuit order as in the debug branch: the continue flag
                        // first, then unsaved changes, then the confirmation dialog.
                        if (isEnhancedSecurityAdded)
                        {
                            if (continueAndSetConfigurationSettings && CheckForUnSavedChanges() && (ConfirmSettings(currentUserFriendlyKeys)))
                            {
                                SetConfigSettings(discoveredIAPIDevices, discoveredUnsupportedIAPIDevices, currentUserFriendlyKeys, allSettingsApplied, allSettingsFailed);
                            }
                        }
                        else if (continueAndSetConfigurationSettings && CheckForUnSavedChanges() && ConfirmSettings(currentUserFriendlyKeys))
                        {
                            SetConfigSettings(discoveredIAPIDevices, discoveredUnsupportedIAPIDevices, currentUserFriendlyKeys, allSettingsApplied, allSettingsFailed);
                        }

                        #endregion Set Device Lists
                    }
                    #endregion If not in debug mode then set up Bulk configuration for iAPI + ONVIF devices
                }
                else
                {
                    // Shown when there are no parameter rows to apply.
                    MessageBox.Show(Resources.MESSAGE_NO_SUPPORTED_DEVICES_DETECTED_DESCRIPTION,
                                    Resources.MESSAGE_NO_SUPPORTED_DEVICES_DETECTED_TITLE, MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a stream number that does not end in a digit, is traced
                // and the run ends with no message to the user.
                Trace.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// This method adds the value to the list view item given.
        /// </summary>
        /// <param name="item">item to add the value to</param>
        private string addValueTo_comboBox_TimeZone(ListViewItem item)
        {
            // The column is added only when the time zone box is the only value input showing, but
            // the selected text is returned for the tag in every case. A time zone must be
            // selected, because ToString on a null SelectedItem throws.
            if (!comboBox_iAPIValue.Visible && !txtBox_iAPIValue.Visible && !datePicker.Visible && !timePicker.Visible)
            {
                item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, comboBox_TimeZone.SelectedItem.ToString()));
                iAPITemplateHasChanged = true;
            }
            return comboBox_TimeZone.SelectedItem.ToString();
        }

        /// <summary>
        /// This method adds the value to the list view item given.
        /// It is the responsibility of the datePicker to ensure the date selected is in an acceptable Date Format.
        /// </summary>
        /// <param name="item">item to add the value to</param>
        private string addValueTo_datePicker(ListViewItem item)
        {
            // Stays empty and is returned as it is when any other input is visible, so the tag
            // then gets an empty value.
            var returnedDate = "";

            // only add value if other inputs are not populated
            if (!comboBox_iAPIValue.Visible && !timePicker.Visible && !txtBox_iAPIValue.Visible &&
                !comboBox_TimeZone.Visible)
            {
                Trace.WriteLine(@"CultureInfo before: " + Thread.CurrentThread.CurrentCulture.ToString());
                // ToShortDateString follows the current thread culture, so the thread is switched
                // to enGBCulture. That makes the text independent of the machine's settings until
                // the culture is switched back below.
                Thread.CurrentThread.CurrentCulture = enGBCulture;
                Trace.WriteLine(@"CultureInfo after: " + Thread.CurrentThread.CurrentCulture.ToString());

                var selectedDate = datePicker.Value;
                // Date drops the time of day, so only the calendar date is formatted.
                selectedDate = selectedDate.Date;
                returnedDate = selectedDate.ToShortDateString();
                item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, returnedDate));
                iAPITemplateHasChanged = true;

                // The picker is hidden and the text box shown again, so the next parameter starts
                // from the text box layout.
                datePicker.Visible = false;
                txtBox_iAPIValue.Visible = true;

                // The thread goes back to originalCulture, not to whatever culture was current
                // when this method started.
                Thread.CurrentThread.CurrentCulture = originalCulture;
                Trace.WriteLine(@"Revert in back to origianl CultureInfo: " + Thread.CurrentThread.CurrentCulture.ToString());

            }

            return returnedDate;
        }

        /// <summary>
        /// This method adds the value to the list view item given.
        /// </summary>
        /// <param name="item">item to add the value to</param>
        private string addValueTo_timePicker(ListViewItem item)
        {
            // Empty and returned as it is when any other value input is visible.
            var returnedTime = "";

            if (!comboBox_iAPIValue.Visible && !datePicker.Visible && !txtBox_iAPIValue.Visible &&
                !comboBox_TimeZone.Visible)
            {
                // CorrectTimeFormat turns the picker's value into the text stored in both the
                // column and the tag.
                returnedTime = CorrectTimeFormat(timePicker);
                item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, returnedTime));
                iAPITemplateHasChanged = true;

                // As with the date picker, the text box is brought back for the next parameter.
                timePicker.Visible = false;
                txtBox_iAPIValue.Visible = true;
            }
            return returnedTime;
        }

        /// <summary>
        /// This method adds the value to the list view item given
        /// </summary>
        /// <param name="item">item to add the value to</param>
        private string addValueTo_txtBox_iAPIValue(ListViewItem item)
        {

            // The column is added only when no other value input is visible. The returned value
            // follows a separate test: it is the file path whenever the file path box is visible
            // and the value text otherwise, whether or not a column was added.
            if (!comboBox_iAPIValue.Visible && !comboBox_TimeZone.Visible && !datePicker.Visible && !timePicker.Visible)
            {
                //check which text box should be used, firmware upload text box or the capabilities text box
                if (!txtBox_FilePath.Visible)
                {
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, txtBox_iAPIValue.Text));
                }
                else
                {
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, txtBox_FilePath.Text));
                }
                iAPITemplateHasChanged = true;
            }
            if (!txtBox_FilePath.Visible)
            {
                return txtBox_iAPIValue.Text;
            }

            return txtBox_FilePath.Text;
        }



        /// <summary>
        /// This method adds the value to the list view item given.
        /// </summary>
        /// <param name="item">item to add the value to</param>
        private string addValueTo_comboBox_iAPIValue(ListViewItem item)
        {
            // A selection is required, because SelectedItem.ToString() throws on null. The
            // selected text is returned for the tag even when another input is visible and no
            // column is added.
            if (!txtBox_iAPIValue.Visible && !comboBox_TimeZone.Visible && !datePicker.Visible && !timePicker.Visible)
            {
                item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, comboBox_iAPIValue.SelectedItem.ToString()));
                iAPITemplateHasChanged = true;
            }
            return comboBox_iAPIValue.SelectedItem.ToString();
        }

        /// <summary>
        /// Walks templateCopy from start, handling one group per recursive call. The first loop
        /// skips blank lines to the next group header and records it; reaching the [Motion
        /// Detection] line sets exit and ends the recursion instead. The second loop copies each
        /// expected key line that has a value, then adds the header again as a closing marker. The
        /// next call starts at the header that ended the group.
        /// </summary>
        private void AddMotionDetectionTemplateGroups(int start, string[] templateCopy)
        { 
            // exit is reset on each call, and only finding the [Motion Detection] line sets it
            // true, which selects the final branch below.
            exit = false;
            // numberOfLinesSkiped counts lines consumed across all the recursive calls, plus one
            // per call; it is never reset in this method.
            numberOfLinesSkiped++;
            // Only these five headers start a group; the [Motion Detection] line ends the walk.
            var groupIDsPossible = new[]
                                       {
                                           @"[Motion Detection General Settings]",
                                           @"[Motion Detection Action Event: Record]",
                                           @"[Motion Detection Action Event: SMTP]",
                                           @"[Motion Detection Action Event: FTP]",
                                           @"[Motion Detection Action Event: CIFS]"
                                       };

            var motionDetectionKeys = new List<string>();
            string groupIDDetected = "";
            int indexOfEqualsSign;
            string line = "";
            string value = "";
            int indexToStartLjpoopingFromOriginalTemplate = 0;
            int indexToStartLoopingFromTemplateCopy = 0;

            // A group header found here is not counted, because the loop breaks before the
            // increment at its end. The [Motion Detection] line is counted by its own increment
            // before its break.
            for (int i = start; i < templateCopy.Length; i++)
            {
                //check for empty lines and by pass
                if (!(templateCopy[i] == null || templateCopy[i].Equals("")))
                {
                    if (templateCopy[i].Equals(@"[Motion Detection]"))
                    {
                        exit = true;
                        numberOfLinesSkiped++;
                        break;
                    }
                    //check if this line contains a group id
                    for (int i2 = 0; i2 < groupIDsPossible.Length; i2++)
                    {
                        // Headers match only as exact, case-sensitive whole lines.
                        if (templateCopy[i] == groupIDsPossible[i2])
                        {
                            groupIDDetected = groupIDsPossible[i2];
                            // Key lines for the group start on the line after its header.
                            indexToStartLoopingFromTemplateCopy = i + 1;
                            motionDetectionCMDList.Add(groupIDDetected);
                            break;
                        }
                    }
                    // if group id was found, break out of this.for loop
                    if (groupIDDetected != "")
                    {
                        break;
                    }
                }
                numberOfLinesSkiped++;
            }

            if (!exit)
            {
                //create relevant keys for the specific group detected.
                motionDetectionKeys = AddMotionDetectionKeys(motionDetectionKeys, groupIDDetected, templateCopy);

                //found the group id, need to loop up to next group
                //or till end of template chunk that needs to be set on the camera, and only check the found keys list
                for (int i = indexToStartLoopingFromTemplateCopy; i < templateCopy.Length; i++)
                {
                    // Any group header or the [Motion Detection] line ends the current group. The
                    // current header, not the one just found, is added again, so each group sits
                    // between two copies of its own header, for example [Motion Detection General
                    // Settings], Motion Detection=Enabled, [Motion Detection General Settings].
                    // The SetMotion_ readers use the second copy to find the group's end.
                    if (templateCopy[i].Equals(@"[Motion Detection General Settings]") ||
                        templateCopy[i].Equals(@"[Motion Detection Action Event: Record]") ||
                        templateCopy[i].Equals(@"[Motion Detection Action Event: SMTP]") ||
                        templateCopy[i].Equals(@"[Motion Detection Action Event: FTP]") ||
                        templateCopy[i].Equals(@"[Motion Detection Action Event: CIFS]") ||
                        templateCopy[i].Equals(@"[Motion Detection]"))
                    {
                        //add group Ids to cmdList - used to identify which action event should
                        //have their properties set.
                        motionDetectionCMDList.Add(groupIDDetected);
                        // The next call starts at this header line so that its first loop detects
                        // it.
                        indexToStartLjpoopingFromOriginalTemplate = i;
                        break;
                    }

                    if (!(templateCopy[i] == null || templateCopy[i].Equals("")))
                    {
                        line = templateCopy[i];
                        // The line is split at the first equals sign, and the value is everything
                        // after it, so a value may itself contain equals signs.
                        indexOfEqualsSign = templateCopy[i].IndexOf("=");
                        value = templateCopy[i].Substring(indexOfEqualsSign + 1);
                        // A line with no equals sign, or one that starts with it, is skipped but
                        // still counted.
                        if (indexOfEqualsSign > 0)
                        {
                            // templateCopy is the caller's array, so this overwrites the line with
                            // its key part in place; the full line is kept in line for the command
                            // list.
                            templateCopy[i] = templateCopy[i].Substring(0, indexOfEqualsSign);
                            foreach (String key in motionDetectionKeys)
                            {
                                if (templateCopy[i].Equals(key))
                                {
                                    //add to cmd list
                                    //if value is determined to be empty exit
                                    if (!value.Equals(""))
                                    {
                                        // The full key=value line goes into the command list and
                                        // the key is removed from the expected list, so a repeated
                                        // key later in the group is not added again. An empty
                                        // value leaves the key expected, so the group will not
                                        // count as complete.
                                        motionDetectionCMDList.Add(line);
                                        motionDetectionKeys.Remove(key);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    numberOfLinesSkiped++;
                }

                //After looping through the image and remaining on the copied template chunk
                //check if all the relevant keys have been removed from the motion detection list.
                if (motionDetectionKeys.Count == 0)
                {
                    // Only a group whose expected keys were all found with values sets its flag.
                    // An incomplete group's lines stay in motionDetectionCMDList but are passed
                    // over when the settings are applied.
                    if (groupIDDetected.Equals("[Motion Detection General Settings]"))
                    {
                        generalMotionSettingsSpecified = true;
                    }
                    else if (groupIDDetected.Equals("[Motion Detection Action Event: Record]"))
                    {
                        motionActionEventRecordSpecified = true;
                    }
                    else if (groupIDDetected.Equals("[Motion Detection Action Event: SMTP]"))
                    {
                        motionActionEventEmailSpecified = true;
                    }
                    else if (groupIDDetected.Equals("[Motion Detection Action Event: FTP]"))
                    {
                        motionActionEventFTPSpecified = true;
                    }
                    else if (groupIDDetected.Equals("[Motion Detection Action Event: CIFS]"))
                    {
                        motionActionEventCIFSSpecified = true;
                    }

                    // Both branches continue the walk from the header that ended this group, so an
                    // incomplete group does not stop the scan.
                    AddMotionDetectionTemplateGroups(indexToStartLjpoopingFromOriginalTemplate, templateCopy);
                }
                else
                {//continue looking for the rest of the groups, to see if they have been specified if not move on.
                    AddMotionDetectionTemplateGroups(indexToStartLjpoopingFromOriginalTemplate, templateCopy);
                }
            }
            else
            {
                //use the gathered information to set up motion detection seetings here if motionDetectionGeneralSettingsSpecified
                if (generalMotionSettingsSpecified)
                {
                    // Settings are applied as enabled only when the general group is complete and
                    // at least one action event group is complete as well.
                    if (motionActionEventRecordSpecified || motionActionEventEmailSpecified ||
                        motionActionEventFTPSpecified || motionActionEventCIFSSpecified)
                    {
                        SetMotionDetectionSettingsUsingTemplate(motionDetectionCMDList, true);
                        return;
                    }
                }
                //If only the [Motion Detection General Settings] group is specified and it has one cmd Specified - Motion Detection=Disabled
                // then set the Motion Detection settings according, if not then skip!
                if (motionDetectionCMDList.Count == 3)
                {
                    // A count of 3 means one group holding one line: opening header, the line,
                    // then the closing header. Settings are applied as disabled only when that
                    // line is exactly Motion Detection=Disabled.
                    foreach (String key in motionDetectionCMDList)
                    {
                        if (key.Equals("Motion Detection=Disabled"))
                        {
                            SetMotionDetectionSettingsUsingTemplate(motionDetectionCMDList, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the list passed in the keys a group must have before it counts as complete, and
        /// returns that list. An unknown or empty group name adds no keys.
        /// </summary>
        private List<string> AddMotionDetectionKeys(List<string> motionDetectionKeys, string groupIDDetected, string[] templateCopy)
        {
            if (groupIDDetected.Equals(@"[Motion Detection General Settings]"))
            {
                motionDetectionKeys.Add(@"Motion Detection");
                motionDetectionKeys.Add(@"Motion Stream Number");
                motionDetectionKeys.Add(@"Motion Sensitivity");
                motionDetectionKeys.Add(@"Motion Action");
                motionDetectionKeys.Add(@"Motion Mask");
            }
            else if (groupIDDetected.Equals(@"[Motion Detection Action Event: Record]"))
            {
                motionDetectionKeys.Add(@"Record: Record Source");
                motionDetectionKeys.Add(@"Record: Post Event");
                motionDetectionKeys.Add(@"Record: Pre Event");
            }
            else if (groupIDDetected.Equals(@"[Motion Detection Action Event: SMTP]"))
            {
                motionDetectionKeys.Add(@"SMTP: Mail Server");
                motionDetectionKeys.Add(@"SMTP: Server Port");
                motionDetectionKeys.Add(@"SMTP: From Address");
                motionDetectionKeys.Add(@"SMTP: To Address");
                motionDetectionKeys.Add(@"SMTP: Use Authentication");
                // Username and Password become required only when some line anywhere in the
                // template is exactly SMTP: Use Authentication=true. The test is case-sensitive
                // and is not limited to this group.
                foreach (string motion_Detection_Getting_Line in templateCopy)
                {
                    if (motion_Detection_Getting_Line.Equals(@"SMTP: Use Authentication=true"))
                    {
                        motionDetectionKeys.Add(@"SMTP: Username");
                        motionDetectionKeys.Add(@"SMTP: Password");
                    }
                }
            }
            else if (groupIDDetected.Equals(@"[Motion Detection Action Event: FTP]"))
            {
                motionDetectionKeys.Add(@"FTP: FTP Server");
                motionDetectionKeys.Add(@"FTP: Secure FTP");
                motionDetectionKeys.Add(@"FTP: FTP Port");
                motionDetectionKeys.Add(@"FTP: Username");
                motionDetectionKeys.Add(@"FTP: Password");
                motionDetectionKeys.Add(@"FTP: Upload Path");
                motionDetectionKeys.Add(@"FTP: Limit Transfer Rate");
                // Max Transfer Rate becomes required in the same way, when a line is exactly FTP:
                // Limit Transfer Rate=true.
                foreach (string motion_Detection_Getting_Line in templateCopy)
                {
                    if (motion_Detection_Getting_Line.Equals(@"FTP: Limit Transfer Rate=true"))
                    {
                        motionDetectionKeys.Add(@"FTP: Max Transfer Rate");
                    }
                }
            }
            else if (groupIDDetected.Equals(@"[Motion Detection Action Event: CIFS]"))
            {
                motionDetectionKeys.Add(@"CIFS: Network Path");
                motionDetectionKeys.Add(@"CIFS: Domain Name");
                motionDetectionKeys.Add(@"CIFS: Username");
                motionDetectionKeys.Add(@"CIFS: Password");
            }
            return motionDetectionKeys;
        }

        /// <summary>
        /// For enabled settings, walks the list and calls the matching SetMotion_ reader on the
        /// lines after each complete group's opening header. The reader returns the lines it used
        /// plus one, which moves i onto the closing header, so the loop's own increment lands on
        /// the next group. Example: header at 0, three lines at 1 to 3, closing header at 4; the
        /// reader returns 4, i becomes 4, then 5.
        /// </summary>
        private void SetMotionDetectionSettingsUsingTemplate(List<string> list, bool isMotionDetectionEnabled)
        {
            // Modified is set whether or not any group is read.
            usersMDSettings.Modified = true;
            if (isMotionDetectionEnabled)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Lines of incomplete groups and closing headers match none of the tests and
                    // are passed over.
                    if (list.ElementAt(i) != null && list.ElementAt(i) != "")
                    {
                        if (list.ElementAt(i).Equals(@"[Motion Detection General Settings]") &&
                            generalMotionSettingsSpecified)
                        {
                            i += SetMotion_GeneralSettings(i + 1, list);
                        }
                        else if (list.ElementAt(i).Equals(@"[Motion Detection Action Event: Record]") &&
                                 motionActionEventRecordSpecified)
                        {
                            i += SetMotion_ActionEventRecord(i + 1, list);
                        }
                        else if (list.ElementAt(i).Equals(@"[Motion Detection Action Event: SMTP]") &&
                                 motionActionEventEmailSpecified)
                        {
                            i += SetMotion_ActionEventEmail(i + 1, list);
                        }
                        else if (list.ElementAt(i).Equals(@"[Motion Detection Action Event: FTP]") &&
                                 motionActionEventFTPSpecified)
                        {
                            i += SetMotion_ActionEventFTP(i + 1, list);
                        }
                        else if (list.ElementAt(i).Equals(@"[Motion Detection Action Event: CIFS]") &&
                                 motionActionEventCIFSSpecified)
                        {
                            i += SetMotion_ActionEventCIFS(i + 1, list);
                        }
                    }
                }
            }
            else
            {
                // For the disabled case the list is header, Motion Detection=Disabled, header, so
                // reading from index 1 picks up the one line and stops at the closing header.
                SetMotion_GeneralSettings(1, list);
            }
        }

        /// <summary>
        /// Copies the general settings lines, from indexToStartFrom up to the closing general
        /// header, into usersMDSettings. It then adds the Enabled or Disabled entry to the list
        /// view based on MotionDetectionEnabled. It returns the lines read plus one, so the
        /// caller's index lands on the closing header.
        /// </summary>
        private int SetMotion_GeneralSettings(int indexToStartFrom, List<string> list)
        {
            int loopCount = 0;//returned back so that cleared on the main loop that populated the list.
            int index;
            string key = "";
            string value = "";
            for (int i = indexToStartFrom; i < list.Count; i++)
            {
                // The closing copy of this group's header ends the scan; without it, the loop runs
                // to the end of the list.
                if (list.ElementAt(i).Equals(@"[Motion Detection General Settings]"))
                {
                    break;
                }
                // Keys are matched exactly on the text before the first equals sign; lines with an
                // unknown key are counted but ignored.
                index = list.ElementAt(i).IndexOf("=");
                if (index > 0)
                {
                    key = list.ElementAt(i).Substring(0, index);
                    value = list.ElementAt(i).Substring(index + 1);
                    if (key.Equals(@"Motion Detection"))
                    {
                        // ConvertStringToBool decides which text counts as enabled.
                        usersMDSettings.MotionDetectionEnabled = ConvertStringToBool(value);
                    }
                    else if (key.Equals(@"Motion Stream Number"))
                    {
                        usersMDSettings.StreamNumber = value;
                    }
                    else if (key.Equals(@"Motion Sensitivity"))
                    {
                        usersMDSettings.Sensitivity = value;
                    }
                    else if (key.Equals(@"Motion Action"))
                    {
                        usersMDSettings.Action = value;
                    }
                    else if (key.Equals(@"Motion Mask"))
                    {
                        // The mask text is converted by ConvertMotionMaskFromTxtToIAPI2 before it
                        // is stored.
                        usersMDSettings.MotionDetectionMask = ConvertMotionMaskFromTxtToIAPI2(value);
                    }
                }
                loopCount++;
            }
            // Uses the stored flag, so without a Motion Detection line it reflects whatever
            // usersMDSettings already held.
            if (usersMDSettings.MotionDetectionEnabled)
            {
                AddMotionDetectionKeysToListView("Enabled");
            }
            else
            {
                AddMotionDetectionKeysToListView("Disabled");
            }
            return loopCount + 1;
        }

        /// <summary>
        /// Same scan as the general reader, ending at the closing Record header. The Record action
        /// is switched on and its list entry added even if none of the three keys appeared.
        /// </summary>
        private int SetMotion_ActionEventRecord(int indexToStartFrom, List<string> list)
        {
            int loopCount = 0;//returned back so that cleared on the main loop that populated the list.
            int index;
            string key = "";
            string value = "";
            for (int i = indexToStartFrom; i < list.Count; i++)
            {
                if (list.ElementAt(i).Equals(@"[Motion Detection Action Event: Record]"))
                {
                    break;
                }
                index = list.ElementAt(i).IndexOf("=");
                if (index > 0)
                {
                    key = list.ElementAt(i).Substring(0, index);
                    value = list.ElementAt(i).Substring(index + 1);
                    if (key.Equals(@"Record: Record Source"))
                    {
                        usersMDSettings.Record_RecordSource = value;
                    }
                    else if (key.Equals(@"Record: Post Event"))
                    {
                        usersMDSettings.Record_PostEvent = value;
                    }
                    else if (key.Equals(@"Record: Pre Event"))
                    {
                        usersMDSettings.Record_PreEvent = value;
                    }
                }
                loopCount++;
            }
            usersMDSettings.ActionEvent_Record = true;
            AddMotionDetectionKeysToListView("Motion Detection=Action Event: Record");
            return loopCount + 1;
        }

        /// <summary>
        /// Same scan for the SMTP group, ending at the closing SMTP header; the email action is
        /// switched on and its entry added afterwards.
        /// </summary>
        private int SetMotion_ActionEventEmail(int indexToStartFrom, List<string> list)
        {
            int loopCount = 0;//returned back so that cleared on the main loop that populated the list.
            int index;
            string key = "";
            string value = "";
            for (int i = indexToStartFrom; i < list.Count; i++)
            {
                if (list.ElementAt(i).Equals(@"[Motion Detection Action Event: SMTP]"))
                {
                    break;
                }
                index = list.ElementAt(i).IndexOf("=");
                if (index > 0)
                {
                    key = list.ElementAt(i).Substring(0, index);
                    value = list.ElementAt(i).Substring(index + 1);
                    if (key.Equals(@"SMTP: Mail Server"))
                    {
                        usersMDSettings.Email_MailServer = value;
                    }
                    else if (key.Equals(@"SMTP: Server Port"))
                    {
                        usersMDSettings.Email_ServerPort = value;
                    }
                    else if (key.Equals(@"SMTP: From Address"))
                    {
                        usersMDSettings.Email_FromAddress = value;
                    }
                    else if (key.Equals(@"SMTP: To Address"))
                    {
                        usersMDSettings.Email_ToAddress = value;
                    }
                    else if (key.Equals(@"SMTP: Use Authentication"))
                    {
                        // Convert.ToBoolean accepts only true or false, in any letter case and
                        // with surrounding spaces; any other text throws FormatException.
                        usersMDSettings.Email_UseAuthenticationToLog = Convert.ToBoolean(value);
                    }
                    else if (key.Equals(@"SMTP: Username"))
                    {
                        usersMDSettings.Email_Username = value;
                    }
                    else if (key.Equals(@"SMTP: Password"))
                    {
                        usersMDSettings.Email_Password = value;
                    }
                }
                loopCount++;
            }
            usersMDSettings.ActionEvent_Email = true;
            AddMotionDetectionKeysToListView("Motion Detection=Action Event: SMTP");
            return loopCount + 1;
        }
    }
}
