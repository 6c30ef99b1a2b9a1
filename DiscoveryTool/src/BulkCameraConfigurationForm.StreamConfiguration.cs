/*
 * Validates admin and enhanced-security details before camera settings are applied, and builds and
 * rebuilds the stream and tricklestor rows of the iAPI command list view. The validation methods
 * return no result to the caller; they report their outcome through the shared field
 * continueAndSetConfigurationSettings. Rows in listView_iAPIcmds show a display key in column 0
 * and a value in column 1, and carry a Tag string whose key and value parts are read back through
 * GetKeyPartFromTag and GetValuePartFromTag. Current stream values are cached in
 * usersStreamConfigSettings through SaveStreamProperties and LoadStreamProperties, so the stream
 * rows can be removed and rebuilt when the codec or rate control changes. GetResolution fills
 * overallResolutions from the selected devices' product codes, and FindClosestResolution depends
 * on that list already being filled.
 */
using IPAddressControlLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel.Discovery;
using System.Xml.XPath;
using System.Linq;
using System.Configuration;
using System.Web.Configuration;
using System.Web;
using System.Web.UI;


namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        /// <summary>
        /// Sorts the key combo box in place by copying its items into a list, sorting the copy,
        /// then clearing and refilling the box; duplicates are kept and every item must be a string
        /// or the foreach cast throws.
        /// </summary>
        private void SortSettingsList()
        {
            // Add list of settings keys to a List
            List<string> settingsKeys = new List<string>();
            // The items are copied first because the box is cleared before the sorted order is
            // written back, so the copy is the only place the keys survive in between.
            foreach (string iAPIKey in comboBox_iAPIKey.Items)
            {
                settingsKeys.Add(iAPIKey);
            }

            // OrderBy on strings uses the default comparer, which is culture-sensitive and not
            // ordinal, so the order follows the current culture's rules.
            settingsKeys = settingsKeys.OrderBy(abc => abc).ToList();
            comboBox_iAPIKey.Items.Clear();

            // Repopulate the comboBox, displaying settings in sorted (alphabetically) order
            foreach (string key in settingsKeys)
            {
                comboBox_iAPIKey.Items.Add(key);
            }
        }

        // Validation checks regarding admin details for when enhanced security is enabled, or is yet to be added
        private void EnhancedSecurityChecks(string username, string password)
        {
            // Tracks whether both admin username and password rows are present when enhanced
            // security is enabled; credentials are only checked further while this stays true.
            bool allEnhancedSecurityDetailsAdded = true;
            string title = "";

            // Every branch ends by setting continueAndSetConfigurationSettings or by calling
            // StandalonePasswordValidation, which sets it, so callers read that field after this
            // method returns.
            try
            {
                // Three cases follow: enhanced security row present and enabled, present but
                // disabled, or not present at all; the last two only matter when an admin password
                // row is also present.
                if (isEnhancedSecurityAdded)
                {
                    if (isEnhancedSecurityEnabled)
                    {
                        // Because of the else-if, a missing username is reported first; when both
                        // username and password are missing, only the username message is shown.
                        if (!isAdminUsernameAdded)
                        {
                            string description = string.Format(Properties.Resources.MESSAGE_ENHANCED_SECURITY_MISSING_PARAMETER_DESCRIPTION, Properties.Resources.DISPLAYKEY_ADMIN_USERNAME);
                            title = string.Format(Properties.Resources.MESSAGE_ENHANCED_SECURITY_MISSING_PARAMETER_TITLE,
                                    Properties.Resources.DISPLAYKEY_ADMIN_USERNAME);

                            MessageBox.Show(description, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            allEnhancedSecurityDetailsAdded = false;
                            continueAndSetConfigurationSettings = false;
                        }
                        else if (!isAdminPasswordAdded)
                        {
                            string description = string.Format(Properties.Resources.MESSAGE_ENHANCED_SECURITY_MISSING_PARAMETER_DESCRIPTION, Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD);

                            title = string.Format(Properties.Resources.MESSAGE_ENHANCED_SECURITY_MISSING_PARAMETER_TITLE,
                                        Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD);

                            MessageBox.Show(description, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            allEnhancedSecurityDetailsAdded = false;
                            continueAndSetConfigurationSettings = false;
                        }


                        // Reached with the flag still true only when both username and password
                        // rows exist, so the new values themselves are checked next.
                        if (allEnhancedSecurityDetailsAdded)
                        {
                            if (ValidateNewEnhancedSecurityCredentials(username, password))
                            {
                                continueAndSetConfigurationSettings = true;
                            }
                            else
                            {
                                continueAndSetConfigurationSettings = false;
                            }
                        }
                    }
                    else //if Enhanced Security is off but Admin Password has been added, validate password only (if admin username has been added then there is no point in doing anything as it will still be disabled)
                    {
                        // Enhanced security is present but switched off, so only the admin
                        // password, if present, still needs checking; an admin username alone
                        // needs no check here.
                        if (isAdminPasswordAdded)
                        {
                            StandalonePasswordValidation(password);
                        }
                        else
                        {
                            // enhanced security is off but the admin username & password are not detail are going to be added, so this doesn't matter as this is how it will remain - continue changin attributes
                            continueAndSetConfigurationSettings = true;
                        }
                    }
                }
                else //not enhanced security - but only admin password
                {
                    // No enhanced security row at all; an admin password row on its own still goes
                    // through the standalone password check.
                    if (isAdminPasswordAdded) // standalone use of admin password command
                    {
                        StandalonePasswordValidation(password);
                    }
                    else //neither admin or security
                    {
                        continueAndSetConfigurationSettings = true;
                    }
                }
            }

            catch (Exception ex)
            {
                // An exception is only traced, so continueAndSetConfigurationSettings keeps
                // whatever value it held before this call.
                Trace.WriteLine("Error: " + ex.ToString());
            }
        }

        // When Enhanced Security is enabled, pass in the desired Admin username & password - returns true if they are both valid
        private bool ValidateNewEnhancedSecurityCredentials(string newAdminUsername, string newAdminPassword)
        {
            // The comparison lowercases the username first, so "Admin" and "ADMIN" are rejected as
            // well; the username must not be null because ToLower is called on it.
            if (newAdminUsername.ToLower() == "admin") //if username = admin, pop up error message
            {
                MessageBox.Show(Properties.Resources.MESSAGE_ENHANCED_SECURITY_INVALID_USERNAME_DESCRIPTION, Properties.Resources.MESSAGE_ERROR_INVALID_VALUE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else
            {
                // The password check is called with mode 1 here, while
                // StandalonePasswordValidation passes 2 for the same helper.
                if (!AdminPasswordValidation(newAdminPassword, 1)) //if password is invalid, pop up error message
                {
                    // A failed check on an empty string is reported as a missing password, and any
                    // other failing value, null included, as an insecure password.
                    if (newAdminPassword != "") //if the password is not null, it must be invalid
                    {
                        MessageBox.Show(Properties.Resources.MESSAGE_ENHANCED_SECURITY_UNSECURE_PASSWORD_DESCRIPTION, Properties.Resources.MESSAGE_ENHANCED_SECURITY_UNSECURE_PASSWORD_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Focus goes back to the value text box so the user can correct the
                        // rejected password directly.
                        txtBox_iAPIValue.Focus();
                        return false;
                    }
                    else //else the password is blank
                    {
                        string description = string.Format(Properties.Resources.MESSAGE_ENHANCED_SECURITY_MISSING_PARAMETER_DESCRIPTION, Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD);
                        string title = string.Format(Properties.Resources.MESSAGE_ENHANCED_SECURITY_MISSING_PARAMETER_TITLE,
                                Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD);

                        MessageBox.Show(description, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;

                    }

                }
            }

            //all checks nessecary have passed
            return true;
        }

        // Validates an admin password and asks for confirmation when it is predefined
        private void StandalonePasswordValidation(string newAdminPassword)
        {
            // Starts pessimistic, so any path that does not reach the helper call counts as an
            // insufficient password.
            bool isSecureEnoughPassword = false;
            if (isAdminPasswordAdded)
            {
                // Mode 2 of the shared password helper is used for a password applied without
                // enhanced security.
                isSecureEnoughPassword = AdminPasswordValidation(newAdminPassword, 2);
            }
            else
            {
                isSecureEnoughPassword = false;
            }

            if (isSecureEnoughPassword)
            {
                // A password that passes the check but is predefined still needs the user's
                // explicit Yes before settings are applied.
                if (isPasswordPredefined)
                {
                    DialogResult dialogResult = MessageBox.Show(Properties.Resources.MESSAGE_ENHANCED_SECURITY_INSECURE_PASSWORD_DESCRIPTION, Properties.Resources.MESSAGE_ENHANCED_SECURITY_INSECURE_PASSWORD_TITLE, MessageBoxButtons.YesNo);

                    // The dialog only offers Yes and No, so one of these two branches always sets
                    // the flag.
                    if (dialogResult == DialogResult.Yes)
                    {
                        continueAndSetConfigurationSettings = true;
                    }
                    else if (dialogResult == DialogResult.No)
                    {
                        continueAndSetConfigurationSettings = false;
                    }
                }
                else
                {
                    continueAndSetConfigurationSettings = true;
                }
            }
            else // if password is incorrect and they are not applying it without security, there is no point continuing
            {
                // A failed check shows a warning, returns focus to the value box and blocks
                // applying the settings.
                MessageBox.Show(Properties.Resources.MESSAGE_ENHANCED_SECURITY_INSECURE_PASSWORD_LENGTH_DESCRIPTION, Properties.Resources.MESSAGE_ENHANCED_SECURITY_INSECURE_PASSWORD_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtBox_iAPIValue.Focus();
                continueAndSetConfigurationSettings = false;
            }
        }

        // Add tricklestor settings to the list
        private void AddTrickerStorProperties(string streamNumber)
        {
            // Appends three tricklestor rows to the command list, with the given stream number as
            // the value of the record source row.
            string streamNumberTag = "";

            try
            {
                // The tag is built from the tricklestor display key and the stream number, then
                // inspected for a stream label.
                streamNumberTag = TranslateKeyToTag(Properties.Resources.DISPLAYKEY_TRICKLESTOR, streamNumber);

                if (streamNumberTag.Contains("Stream 1") || streamNumberTag.Contains("Stream 2") || streamNumberTag.Contains("Stream 3"))
                {
                    GetValuePartFromTag(streamNumberTag);
                }


                // Specify tricklestor keys to be added
                string[] trickleStorKeys = { Properties.Resources.DISPLAYKEY_RECORD_SOURCE,
                                        Properties.Resources.DISPLAYKEY_EVENT_RECORDING,
                                        Properties.Resources.DISPLAYKEY_VE_IP_ADDRESS_BACKFILL                                 
                                    };


                // Values pair with the keys above by index: record source gets the stream number,
                // event recording the enabled value, and the backfill address starts empty; both
                // arrays must stay the same length because the loop indexes values by the key
                // count.
                string[] trickleStorValues = { streamNumber,
                                    Properties.Resources.DISPLAYKEY_ENABLED_VALUE,
                                    ""                                   
                                    };


                // One list view row is built per key, appended after any rows already in the list.
                for (int i = 0; i < trickleStorKeys.Length; i++)
                {
                    // Column 0 carries the display key and column 1 the value; other code reads
                    // the value back from SubItems[1].Text, so this column order must be kept.
                    ListViewItem tricklestorItem = new ListViewItem();

                    //Insert the display keys/values into each column
                    tricklestorItem.SubItems.Insert(0, new

                    ListViewItem.ListViewSubItem(tricklestorItem, trickleStorKeys[i].ToString()));

                    tricklestorItem.SubItems.Insert(1, new
                    ListViewItem.ListViewSubItem(tricklestorItem, trickleStorValues[i].ToString()));

                    // Store the string (and value) of each row against list item's tag
                    tricklestorItem.Tag = TranslateKeyToTag(trickleStorKeys[i].ToString(), trickleStorValues[i].ToString());

                    //Add the item to the iAPI commands list
                    listView_iAPIcmds.Items.Add(tricklestorItem);

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        // Add stream settings to the list 
        private void AddStreamProperties(string streamNumber)
        {
            // Appends the stream rows to the command list, either with default values or with the
            // values currently cached in usersStreamConfigSettings.
            string streamNumberTag = "";

            try
            {
                // LoadStreamProperties also writes streamNumber into the cache when it is
                // non-empty and differs from the cached value, so this call updates the cached
                // stream number as a side effect.
                streamNumberTag = TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION,
                                                      LoadStreamProperties("Stream Configuration", streamNumber));

                if (streamNumberTag.Contains("Stream 1") || streamNumberTag.Contains("Stream 2") || streamNumberTag.Contains("Stream 3"))
                {
                    // previousStreamNumber must be set before GetResolution runs below, because
                    // the resolution list is requested for that stream.
                    previousStreamNumber = GetValuePartFromTag(streamNumberTag);
                }

                // The resolution list and default resolution are computed only on the first call;
                // later calls reuse overallResolutions and the cached resolution.
                if (getResolutionOnce == false)
                {
                    // GetResolution sets usersStreamConfigSettings.Resolution, which both value
                    // arrays below read, so it has to run before they are built.
                    GetResolution();
                    getResolutionOnce = true;
                }

                // Specify fields to be added into the list
                string[] streamKeys = {
                                    Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION,
                                    Properties.Resources.DISPLAYKEY_STREAM_CODEC,
                                    Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION,
                                    Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE                                    
                                    ,
                                   Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH,
                                   Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL,
                                   Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY,
                                   };

                // Default values for each key, in the same order as streamKeys; the resolution
                // comes from the cache because GetResolution has just set it to the first entry of
                // the overall list.
                string[] streamValues = {
                                    LoadStreamProperties("Stream Configuration", streamNumber),
                                    usersStreamConfigSettings.GetDefaultStreamCodec(),
                                    usersStreamConfigSettings.Resolution,
                                    usersStreamConfigSettings.GetDefaultStreamFrameRate()
                                    ,
                                   usersStreamConfigSettings.GetDefaultStreamGOPLength(),
                                   usersStreamConfigSettings.GetDefaultStreamRateControl(),
                                   usersStreamConfigSettings.GetDefaultStreamVBRQuality()                                    
                                   };


                // The cached values the user last had for each key, again in streamKeys order,
                // used once the defaults have been shown.
                string[] streamUIValues = {
                                    usersStreamConfigSettings.StreamNumber,
                                    usersStreamConfigSettings.Codec,
                                    usersStreamConfigSettings.Resolution,
                                    usersStreamConfigSettings.FrameRate                                    
                                    
                                    ,
                                   usersStreamConfigSettings.GOPLength,
                                   usersStreamConfigSettings.RateControl,
                                   usersStreamConfigSettings.VBRQuality
                                       

                                   
                                   };


                // Both branches use the same key array; only the value array differs between first
                // display and later displays.
                string[] keysToAdd = null;
                string[] valuesToAdd = null;

                // LoadDefaultSettings acts as a one-shot switch: it is cleared after use, so only
                // the first call shows defaults and later calls show cached values.
                if (usersStreamConfigSettings.LoadDefaultSettings == true)
                {
                    keysToAdd = streamKeys;
                    valuesToAdd = streamValues;
                    usersStreamConfigSettings.LoadDefaultSettings = false;
                }
                else
                {
                    keysToAdd = streamKeys;
                    valuesToAdd = streamUIValues;
                }

                // The loop runs over streamKeys, so all three arrays must hold the same seven
                // entries in the same order.
                for (int i = 0; i < streamKeys.Length; i++)
                {
                    // Each row keeps the key in column 0 and the value in column 1, the same
                    // layout RePopulateTheListView_StreamConfiguration reads back through
                    // SubItems[1].
                    ListViewItem streamItem = new ListViewItem();

                    //Insert the display keys/values into each column
                    streamItem.SubItems.Insert(0, new
                    ListViewItem.ListViewSubItem(streamItem, keysToAdd[i].ToString()));

                    streamItem.SubItems.Insert(1, new
                    ListViewItem.ListViewSubItem(streamItem, valuesToAdd[i].ToString()));

                    // Store the string (and value) of each row against list item's tag
                    streamItem.Tag = TranslateKeyToTag(keysToAdd[i].ToString(), valuesToAdd[i].ToString());

                    //Add the item to the iAPI commands list
                    listView_iAPIcmds.Items.Add(streamItem);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        // Repopulate the List View: adding, removing and/or updating according settings.
        private void RePopulateTheListView_StreamConfiguration(string key, string value)
        {
            // Rebuilds the block of stream rows when the codec or rate control changes: it caches
            // current stream values, removes the stream rows, re-adds the rows that fit the new
            // choice, then appends the other rows that followed them; any other key leaves the
            // list untouched.
            try
            {
                // Holds rows that followed the first stream row but are not stream rows, so they
                // can be put back after the rebuilt stream block.
                List<ListViewItem> restOfTheCommands = new List<ListViewItem>();
                bool foundStreamSetting = false;
                string streamNumberValue = "";

                // Only repopulate if 'Stream Codec'
                // or 'Rate Control' has changed
                if (key.Equals("Stream Codec") || key.Equals("Stream Rate Control"))
                {

                    // Save off current settings first for 
                    // retrieval later
                    foreach (ListViewItem listItem in listView_iAPIcmds.Items)
                    {
                        // Every row whose key part contains "Stream" is cached by key;
                        // SaveStreamProperties ignores keys it does not know.
                        if (GetKeyPartFromTag(listItem.Tag.ToString()).Contains("Stream"))
                        {
                            SaveStreamProperties(GetKeyPartFromTag(listItem.Tag.ToString()), listItem.SubItems[1].Text);
                        }

                        // Get current stream number
                        if (GetKeyPartFromTag(listItem.Tag.ToString()).Equals("Stream Configuration"))
                        {
                            // The displayed text gives the stream number used when rebuilding,
                            // while the tag's value part updates previousStreamNumber for later
                            // resolution lookups.
                            streamNumberValue = listItem.SubItems[1].Text;
                            previousStreamNumber = GetValuePartFromTag(listItem.Tag.ToString());
                        }
                    }

                    // Remove only "Stream" settings
                    // from List
                    foreach (ListViewItem listItem in listView_iAPIcmds.Items)
                    {
                        // Stream rows are dropped; a row before the first stream row stays where
                        // it is, since foundStreamSetting is still false when it is met.
                        if (GetKeyPartFromTag(listItem.Tag.ToString()).Contains("Stream"))
                        {
                            int indexToRemove = listItem.Index;
                            listItem.Remove();    // Remove
                            foundStreamSetting = true;
                        }

                        else if (foundStreamSetting == true)
                        {
                            // Rows after the start of the stream block are taken out and kept so
                            // the rebuilt stream rows end up ahead of them again.
                            restOfTheCommands.Add(listItem);
                            listItem.Remove();
                        }
                    }
                    // Reset so this local flag does not carry its state into the rebuild step.
                    foundStreamSetting = false;

                    // Only add fields that are needed
                    if (key.Equals("Stream Codec"))
                    {
                        // The stream number row is rebuilt from the displayed value saved above;
                        // AddStreamConfigurationSettings writes it back into the cache when it
                        // differs.
                        AddStreamConfigurationSettings("STREAM NUMBER", streamNumberValue);
                        AddStreamConfigurationSettings("CODEC");
                        AddStreamConfigurationSettings("RESOLUTION");
                        AddStreamConfigurationSettings("FRAME RATE");

                        // GOP and Rate Control only applicable for H.264
                        if (value.Equals("H264"))
                        {
                            AddStreamConfigurationSettings("GOP LENGTH");
                            AddStreamConfigurationSettings("RATE CONTROL");

                            // VBR Quality
                            if (LoadStreamProperties("Stream Rate Control") == "VBR")
                            {
                                AddStreamConfigurationSettings("VBR");
                            }
                            // CBR Bit Rate
                            else if (LoadStreamProperties("Stream Rate Control") == "CBR")
                            {
                                AddStreamConfigurationSettings("CBR");
                            }
                            // CVBR Max Bit Rate
                            else if (LoadStreamProperties("Stream Rate Control") == "CVBR")
                            {
                                AddStreamConfigurationSettings("CVBR");
                            }
                        }
                        // MJPEG Quality only applicable for MJPEG
                        else if (value.Equals("MJPEG"))
                        {
                            AddStreamConfigurationSettings("MJPEG QUALITY");
                        }

                        // Add back all other commands
                        // not related to stream
                        if (restOfTheCommands.Count > 0)
                        {
                            // Re-appended in the order they were removed, so the non-stream rows
                            // keep their relative order after the stream block.
                            foreach (ListViewItem listItem in restOfTheCommands)
                            {
                                listView_iAPIcmds.Items.Add(listItem);
                            }
                        }
                        // Marks the template as changed so the rebuilt list is treated as edited.
                        iAPITemplateHasChanged = true;
                    }

                    else if (key.Equals("Stream Rate Control"))
                    {
                        // In this branch the GOP length row is placed before frame rate, and the
                        // rows are added without checking the codec.
                        AddStreamConfigurationSettings("STREAM NUMBER", streamNumberValue);
                        AddStreamConfigurationSettings("CODEC");
                        AddStreamConfigurationSettings("RESOLUTION");
                        AddStreamConfigurationSettings("GOP LENGTH");
                        AddStreamConfigurationSettings("FRAME RATE");
                        AddStreamConfigurationSettings("RATE CONTROL");

                        // VBR
                        if (value.Equals("VBR"))
                        {
                            AddStreamConfigurationSettings("VBR");
                        }
                        // CBR
                        else if (value.Equals("CBR"))
                        {
                            AddStreamConfigurationSettings("CBR");
                        }
                        // CVBR
                        else if (value.Equals("CVBR"))
                        {
                            AddStreamConfigurationSettings("CVBR");
                        }

                        // Add back all other commands
                        // not related to stream
                        if (restOfTheCommands.Count > 0)
                        {
                            foreach (ListViewItem listItem in restOfTheCommands)
                            {
                                listView_iAPIcmds.Items.Add(listItem);
                            }
                        }
                        iAPITemplateHasChanged = true;
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception is only traced and the list is left in whatever state it reached
                // before the failure.
                Trace.Write("Exception Error: " + ex.ToString());
            }
        }

        // Add stream configuration settings to list view control
        private ListViewItem AddStreamConfigurationSettings(string name, string streamNumberUI = null)
        {
            // Builds one stream row for the given name from the cached value, appends it to the
            // command list and returns it; an unknown name returns an empty row that was never
            // added to the list.
            ListViewItem settingItem = new ListViewItem();
            switch (name)
            {
                // Column 1 shows streamNumberUI when given, and that call also stores it in the
                // cache; the tag is computed after that, so it reads the updated cached stream
                // number.
                case "STREAM NUMBER":
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream Configuration", streamNumberUI)));
                    // Each tag here is written as the fixed key, an "=", and the value part taken
                    // from TranslateKeyToTag, which GetResolutionParamater later splits on the
                    // first "=".
                    settingItem.Tag = "Stream Configuration=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION, LoadStreamProperties("Stream Configuration")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "CODEC":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_CODEC));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream Codec")));
                    settingItem.Tag = "Stream Codec=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_CODEC, LoadStreamProperties("Stream Codec")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "RESOLUTION":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream Resolution")));
                    settingItem.Tag = "Stream Resolution=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION, LoadStreamProperties("Stream Resolution")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "GOP LENGTH":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream GOP Length")));
                    settingItem.Tag = "Stream GOP Length=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH, LoadStreamProperties("Stream GOP Length")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "FRAME RATE":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream Frame Rate")));
                    settingItem.Tag = "Stream Frame Rate=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE, LoadStreamProperties("Stream Frame Rate")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "RATE CONTROL":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream Rate Control")));
                    settingItem.Tag = "Stream Rate Control=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL, LoadStreamProperties("Stream Rate Control")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "VBR":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream VBR Quality")));
                    settingItem.Tag = "Stream VBR Quality=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY, LoadStreamProperties("Stream VBR Quality")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "CBR":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream CBR Bit Rate")));
                    settingItem.Tag = "Stream CBR Bit Rate=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE, LoadStreamProperties("Stream CBR Bit Rate")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "CVBR":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_CVBR_MAX_BIT_RATE));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream CVBR Max Bit Rate")));
                    settingItem.Tag = "Stream CVBR Max Bit Rate=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_CVBR_MAX_BIT_RATE, LoadStreamProperties("Stream CVBR Max Bit Rate")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
                case "MJPEG QUALITY":
                    settingItem = new ListViewItem();
                    settingItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(settingItem, Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY));
                    settingItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(settingItem, LoadStreamProperties("Stream MJPEG Quality")));
                    settingItem.Tag = "Stream MJPEG Quality=" + GetValuePartFromTag(TranslateKeyToTag(Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY, LoadStreamProperties("Stream MJPEG Quality")));

                    listView_iAPIcmds.Items.Add(settingItem);
                    break;
            }
            return settingItem;
        }

        // Save off current stream settings
        private void SaveStreamProperties(string key, string value)
        {
            // Keys must match the tag key parts exactly; an unknown key is ignored and nothing is
            // cached.
            switch (key)
            {
                case "Stream Configuration":
                    usersStreamConfigSettings.StreamNumber = value;
                    break;
                case "Stream Codec":
                    usersStreamConfigSettings.Codec = value;
                    break;
                case "Stream Resolution":
                    usersStreamConfigSettings.Resolution = value;
                    break;
                case "Stream Frame Rate":
                    usersStreamConfigSettings.FrameRate = value;
                    break;
                case "Stream GOP Length":
                    usersStreamConfigSettings.GOPLength = value;
                    break;
                case "Stream Rate Control":
                    usersStreamConfigSettings.RateControl = value;
                    break;
                case "Stream VBR Quality":
                    usersStreamConfigSettings.VBRQuality = value;
                    break;
                case "Stream CBR Bit Rate":
                    usersStreamConfigSettings.CBRBitRate = value;
                    break;
                case "Stream CVBR Max Bit Rate":
                    usersStreamConfigSettings.CVBRMaxBitRate = value;
                    break;
                case "Stream MJPEG Quality":
                    usersStreamConfigSettings.MJPEGQuality = value;
                    break;
            }
        }

        // Load previously saved stream settings
        private string LoadStreamProperties(string key, string streamNumber = null)
        {
            // An unknown key returns an empty string, not null.
            string ret = "";
            switch (key)
            {
                case "Stream Configuration":
                    ret = usersStreamConfigSettings.StreamNumber;
                    // The cached stream number is overridden only by a non-null, non-empty value
                    // that differs from it, and the override is written back. For example, cached
                    // "A" with "B" passed returns "B" and leaves "B" cached, while null or ""
                    // returns "A" unchanged.
                    if (streamNumber != null && ret != streamNumber && streamNumber != "")
                    {
                        ret = streamNumber;
                        usersStreamConfigSettings.StreamNumber = streamNumber;
                    }
                    break;
                case "Stream Codec":
                    ret = usersStreamConfigSettings.Codec;
                    break;
                case "Stream Resolution":
                    ret = usersStreamConfigSettings.Resolution;
                    break;
                case "Stream Frame Rate":
                    ret = usersStreamConfigSettings.FrameRate;
                    break;
                case "Stream GOP Length":
                    ret = usersStreamConfigSettings.GOPLength;
                    break;
                case "Stream Rate Control":
                    ret = usersStreamConfigSettings.RateControl;
                    break;
                case "Stream VBR Quality":
                    ret = usersStreamConfigSettings.VBRQuality;
                    break;
                case "Stream CBR Bit Rate":
                    ret = usersStreamConfigSettings.CBRBitRate;
                    break;
                case "Stream CVBR Max Bit Rate":
                    ret = usersStreamConfigSettings.CVBRMaxBitRate;
                    break;
                case "Stream MJPEG Quality":
                    ret = usersStreamConfigSettings.MJPEGQuality;
                    break;
            }
            return ret;
        }

        // Fetch current value of resolution
        private string GetResolutionParamater()
        {
            // Returns the text after the first "=" in the tag of the first row whose tag contains
            // "Stream Configuration", or null when no such row exists.
            string settingsVal = null;
            int index;
            foreach (ListViewItem listItem in listView_iAPIcmds.Items)
            {
                if (listItem.Tag.ToString().Contains("Stream Configuration"))
                {
                    // IndexOf finds the first "=", so a value that itself contains "=" is returned
                    // whole.
                    index = listItem.Tag.ToString().IndexOf("=");
                    settingsVal = listItem.Tag.ToString().Substring(index + 1);
                    break;
                }
            }
            return settingsVal;
        }

        // Get current valid resolution list
        private void GetResolution()
        {
            // Gathers product codes of the iAPI2 and iAPI3 devices, asks ResolutionHelper for the
            // overall resolution list of the stream in previousStreamNumber, caches the first
            // entry as the resolution and keeps the list for FindClosestResolution.
            List<string> resolutionList = new List<string>();
            try
            {
                // Grab all selected product codes
                foreach (iAPIDevice device in iAPIDevices)
                {
                    // Validate resolution if and only if device is iAPI 3 or iAPI 2
                    if (device.IAPIVersion == IAPIType.iAPI3 || device.IAPIVersion == IAPIType.iAPI2)
                    {
                        // Codes are appended to the productCodes field, which is not cleared here,
                        // so a second call adds the same codes again; AddStreamProperties guards
                        // its call with getResolutionOnce.
                        productCodes.Add(device.ProductCode.ToString());
                    }
                }

                ResolutionHelper resolutionHelper = new ResolutionHelper();
                // previousStreamNumber has to be set before this call, because the list is
                // requested for that stream.
                resolutionList = resolutionHelper.GetOverallResolutionList(productCodes, previousStreamNumber);

                // Set default resolution - choose the lowest one
                usersStreamConfigSettings.Resolution = resolutionList.ElementAt(0);
                // On an empty list, ElementAt(0) throws before this line, so both the cached
                // resolution and overallResolutions keep their old values and only a trace is
                // written.
                overallResolutions = resolutionList;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        // Find the closest resolution
        private string FindClosestResolution(string resolution)
        {
            // Picks the entry in overallResolutions whose pixel area is nearest to the given
            // resolution, comparing areas and not the separate widths and heights.
            int usersResolution, closestResolution;
            string closestResolutionString = "";
            try
            {
                // overallResolutions must have been filled by GetResolution; if it is empty,
                // Aggregate throws, the exception is traced and "" is returned.
                int i = overallResolutions.Count;
                int[] overallValues = new int[i];
                int j = 0;

                // Iterate through each resolution in overall list
                foreach (string dimention in overallResolutions)
                {
                    // Get values of x and y dimentions
                    int firstIndexOfSeperator = dimention.IndexOf("x");

                    // Extract width and height
                    int firstValue = Convert.ToInt32(dimention.Substring(0, firstIndexOfSeperator));
                    // Entries must look like width, lowercase "x", height; an entry without "x"
                    // throws in Substring and the method returns "".
                    int secondValue = Convert.ToInt32(dimention.Substring(firstIndexOfSeperator + 1));

                    // Areas are stored in list order. For example, "640x480", "1280x720" and
                    // "1920x1080" become 307200, 921600 and 2073600.
                    overallValues[j++] = firstValue * secondValue;
                }

                int indexOfLastSep = resolution.LastIndexOf("x");
                // The user's value is split at its last "x" and turned into an area the same way;
                // "1024x768" gives 786432.
                usersResolution = Convert.ToInt32(resolution.Substring(0, indexOfLastSep)) * Convert.ToInt32(resolution.Substring(indexOfLastSep + 1));

                // Keeps the area with the smaller absolute distance. With the figures above the
                // distances are 479232, 135168 and 1287168, so 921600 wins and "1280x720" is
                // returned; on an exact tie the strict less-than keeps the later candidate.
                closestResolution = overallValues.Aggregate((x, y) => Math.Abs(x - usersResolution) < Math.Abs(y - usersResolution) ? x : y);

                // Maps the winning area back to its string; when two entries share the same area,
                // the earlier one in the list is returned.
                for (int k = 0; k < i; k++)
                {
                    if (overallValues[k] == closestResolution)
                    {
                        closestResolutionString = overallResolutions.ElementAt(k);
                        break;
                    }
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return closestResolutionString;
        }

        /// <summary>
        /// Standard form disposal: the designer's components container is disposed only on an
        /// explicit dispose, and the base form is always disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
