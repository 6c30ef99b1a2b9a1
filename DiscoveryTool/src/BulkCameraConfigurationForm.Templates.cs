/*
 * Holds the template and setup helpers of the bulk camera configuration form. They load and save
 * key=value template text files, check a password against character classes, fill the time-zone,
 * template and command combo boxes, and enable or disable the controls together. A template file
 * is read line by line into listView_iAPIcmds, where each row's Tag keeps the raw "key=value" pair
 * and its two sub-items hold display text; SaveIAPITemplate walks the same rows back out to a
 * file. Uploading adds nothing until SetIAPICommands has filled listOfAllTemplateKeys, and it
 * removes each matched key from comboBox_iAPIKey. Form-wide state such as iAPITemplateHasChanged,
 * usersStreamConfigSettings and the motion-detection flags is read and changed here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.IO;



namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        #region Instance Variables
        
        #endregion

        #region Utities
        /// <summary>
        /// Returns true only when the password has at least 8 characters and contains characters
        /// from at least three of four classes: uppercase A-Z, lowercase a-z, digits 0-9 and the
        /// listed punctuation. Each regex only tests whether a class is present, so a single
        /// character is enough to count it. For example, "Camera12" has upper, lower and digit, so
        /// counter reaches 3 and the result is true. "camera12" reaches only 2 and fails, and
        /// "Cam1!" fails on length before any class is counted. Letters outside ASCII count toward
        /// no class.
        /// </summary>
        private bool isEnhancedPasswordCriteriaMet(String proposedPassword)
        {
            int counter = 0;

            String upper = @"[A-Z]+"; //Uppercase Alphabet.
            String lower = @"[a-z]+"; //Lowercase Alphabet.
            String number = @"[0-9]+"; //Digit.
            // The set holds @ % + \ / ' ! # $ ^ ? : , ( ) { } [ ] ~ - _ and the backtick. Space, &
            // * = . ; " < > and | are not in it, so they add nothing to the count.
            String special = @"([@%+\\/'!#$^?:,(){}[\]~\-_`])+"; //Punctuation; avoiding spaces.

            // The length test runs before any regex, so short input returns at once. A null
            // password throws here, when Length is read.
            if (proposedPassword.Length < 8)
            {
                return false;
            }
            if (Regex.IsMatch(proposedPassword, upper))
            {
                counter++;
            }
            if (Regex.IsMatch(proposedPassword, lower))
            {
                counter++;
            }
            if (Regex.IsMatch(proposedPassword, number))
            {
                counter++;
            }
            if (Regex.IsMatch(proposedPassword, special))
            {
                counter++;
            }

            // counter ends between 0 and 4, one for each class found.
            if (counter >= 3)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The thread is aborted only when it exists and is still running, so a finished or
        /// never-started thread is left alone.
        /// </summary>
        private void AbortThreads()
        {
            if (wait_thread != null && wait_thread.IsAlive) wait_thread.Abort();
        }
        
        /// <summary>
        /// Returns false only when the template has unsaved edits and the user picks Cancel, which
        /// tells the caller to stop what it was about to do. Yes opens the save dialog and returns
        /// true whether or not a file is then saved. No clears iAPITemplateHasChanged, discarding
        /// the edits, and returns true. With no pending edits there is no prompt and the result is
        /// true.
        /// </summary>
        private bool CheckForUnSavedChanges()
        {
            bool isPassed = true;

            if(iAPITemplateHasChanged == true)
            {
                DialogResult result = MessageBox.Show(Properties.Resources.MESSAGE_TEMPLATE_UNSAVED_CHANGES_DESCRIPTION, Properties.Resources.MESSAGE_TEMPLATE_UNSAVED_CHANGES_TITLE, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    SaveFileForm saveFile = new SaveFileForm(Properties.Resources.SAVE_FILE_FORM_TITLE, Properties.Resources.SAVE_FILE_FORM_DESCRIPTION, Properties.Resources.SAVE_FILE_FORM_TEXTBOX_COMMENT, TEMPLATEPATH, TXT_FILE_EXTENSION);
                    saveFile.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    saveFile.ShowDialog();
                    if (saveFile.DialogResult == DialogResult.OK)
                    {
                        // The name returned by the dialog goes straight to SaveIAPITemplate. This
                        // branch does not clear iAPITemplateHasChanged itself.
                        SaveIAPITemplate(saveFile.GetTemplateName());
                    }
                    isPassed = true;
                }
                else if (result == DialogResult.No)
                {
                    iAPITemplateHasChanged = false;
                    isPassed = true;
                }
                else if (result == DialogResult.Cancel)
                {
                    isPassed = false;
                }        
            }
            return isPassed;
        }

        /// <summary>
        /// Returns the chosen file path, or null when the user cancels the dialog or it throws. An
        /// empty string is never returned, so callers only need a null check. Exceptions are
        /// written to the console and not rethrown.
        /// </summary>
        private string SelectTextFile()
        {
            string filePath = "";
            try
            { 
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                     filePath = openFileDialog.FileName;
                }
            }
            catch (Exception e)
            {
                Console.Write(e);
            }
            if (filePath == "")
            {
                filePath = null;
            }
            return filePath;

        }

        /// <summary>
        /// Rebuilds listView_iAPIcmds from a template file. Each line must be key=value, and its
        /// key must exactly match an entry of listOfAllTemplateKeys. Only the first line for a key
        /// is used; later lines for that key are traced as duplicates. An accepted line becomes a
        /// row with translated key and value, its raw pair stored in Tag. Its display key leaves
        /// comboBox_iAPIKey, and stream values are copied into usersStreamConfigSettings. A
        /// "[Motion Detection]" line hands the lines after it to the motion-detection helpers. Any
        /// exception is traced, and the rows added up to that point stay in the list.
        /// </summary>
        private void UploadTextBaseTemplate(String filePath)
        {            
            try
            {
                // temp collects the keys accepted so far and is the duplicate check for every
                // later line.
                List<String> temp = new List<String>();                
                Boolean hasDuplicate = false;
                Boolean hasMotionDetection = false;

                // Any of the three TrickleStor sub-keys removes the single TrickleStor entry from
                // the combo box. This flag makes that removal happen once per upload.
                bool hasTriggleStr = false;

                // The list is cleared before the file is read, so a file that cannot be read
                // leaves the list empty.
                listView_iAPIcmds.Items.Clear(); //Removes all the current items from the list
                string[] contents = File.ReadAllLines(filePath);                             


                // This first pass only looks for the section header. A fresh
                // UsersMotionDetectionSettings is created only when the header is present;
                // otherwise the previous usersMDSettings is kept.
                for (int x = 0; x < contents.Length; x++)
                {
                    // The header must match exactly, with the same case and no surrounding spaces.
                    if (contents[x] != "" && contents[x].Equals("[Motion Detection]"))//This locates the points at which the templates need to be broken up.
                    {
                        hasMotionDetection = true;
                        break;
                    }
                }
                if (hasMotionDetection)
                {
                    usersMDSettings = new UsersMotionDetectionSettings();
                }

                for (int i = 0; i < contents.Length; i++)
                {

                    if (contents[i] != "" && contents[i].Equals("[Motion Detection]"))//This locates the points at which the templates need to be broken up.
                    {
                        
                        // The motion-detection flags, numberOfLinesSkiped and
                        // motionDetectionCMDList are reset before each header is processed. The
                        // calls below start reading at the line after the header, i + 1.
                        generalMotionSettingsSpecified = false;
                        motionActionEventRecordSpecified = false;
                        motionActionEventEmailSpecified = false;
                        motionActionEventFTPSpecified = false;
                        motionActionEventCIFSSpecified = false;
                        numberOfLinesSkiped = 0;
                        motionDetectionCMDList.Clear();

                        AddMotionDetectionTemplateGroups(i + 1, contents);

                        // The form is built and passed through LoadPreviousUserFormSettings and
                        // then SaveUserFormSettings with true; ShowDialog is not called on it
                        // here.
                        MotionDetectionForm mdForm = new MotionDetectionForm(isIAPI2DeviceFoundInTheDeviceList);
                        LoadPreviousUserFormSettings(mdForm);
                        SaveUserFormSettings(mdForm, true);

                        // numberOfLinesSkiped was reset to 0 above, so whatever it holds after the
                        // calls decides how many lines the loop jumps. The line at the new index
                        // is then parsed as key=value in this same iteration. The sum must stay
                        // below contents.Length, because an index past the end throws and the
                        // outer catch ends the upload before RemoveDuplicateCMDS runs.
                        i += numberOfLinesSkiped;
                    }

                    // The line is split at its first '='. Lines with no '=' give -1, and lines
                    // starting with '=' give 0; both are traced as invalid, and so is every empty
                    // line. For example, "RTSP Port=554" gives key "RTSP Port" and value "554",
                    // while "Admin Password=a=b" keeps "a=b" as the value.
                    int indexOfEqual = contents[i].IndexOf('=');
                    if (indexOfEqual > 0)
                    {
                        ListViewItem listViewItem = new ListViewItem();
                        string bkeyWord = contents[i].Substring(0, indexOfEqual);
                        string bvalueWord = contents[i].Substring(indexOfEqual + 1);
                        
                        //This grabs the first two values of the template and puts it into a list
                        if (bkeyWord != "" && bvalueWord != "")
                        {
                            // Keys are compared exactly and case-sensitively. A key missing from
                            // listOfAllTemplateKeys is dropped with no trace message.
                            foreach (string item in listOfAllTemplateKeys)
                            {
                                if (bkeyWord.Equals(item))
                                {
                                    hasDuplicate = false;
                                    //Checks to make sure that there are no duplicates in the list
                                    foreach (string comparingItem in temp)
                                    {
                                        if (bkeyWord == comparingItem)
                                        {
                                            hasDuplicate = true;
                                        }
                                    }
                                    if (!hasDuplicate)
                                    {
                                        //Adds the first two values of the template and puts it into the list if they are valid
                                        temp.Add(bkeyWord);                                       
                                        // The sub-items show translated text, while Tag keeps the
                                        // untranslated pair. The stream checks below and
                                        // SaveIAPITemplate read that Tag.
                                        listViewItem.SubItems.Insert(0, new ListViewItem.ListViewSubItem(listViewItem, GetEngKeyTranslation(bkeyWord)));
                                        listViewItem.SubItems.Insert(1, new ListViewItem.ListViewSubItem(listViewItem, GetEngValueTranslation(bkeyWord, bvalueWord)));
                                        listViewItem.Tag = bkeyWord + "=" + bvalueWord;
                                        listView_iAPIcmds.Items.Add(listViewItem);
                                        // Removing the display key stops the user from adding the
                                        // same key again through the combo box. Removing text the
                                        // combo box does not hold does nothing.
                                        comboBox_iAPIKey.Items.Remove(GetEngKeyTranslation(bkeyWord));//Removes it from the key list      
                                        // previousStreamNumber records the stream number loaded
                                        // from the file.
                                        if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream Configuration"))
                                        {
                                            previousStreamNumber = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        }

                                        if (bkeyWord.Equals("TrickleStor: Event Recording") || bkeyWord.Equals("TrickleStor: Record Source") || bkeyWord.Equals("TrickleStor: Video Edge IP Address"))
                                        {
                                            if (hasTriggleStr == false)
                                            {
                                                comboBox_iAPIKey.Items.Remove(Properties.Resources.DISPLAYKEY_TRICKLESTOR);
                                                hasTriggleStr = true;
                                            }
                                        }

                                        // Each stream key fills one field of
                                        // usersStreamConfigSettings. Fields whose keys are absent
                                        // from the file keep the values they held before the
                                        // upload.
                                        if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream Configuration"))
                                            usersStreamConfigSettings.StreamNumber = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream Codec"))
                                            usersStreamConfigSettings.Codec = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream Resolution"))
                                            usersStreamConfigSettings.Resolution = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream Frame Rate"))
                                            usersStreamConfigSettings.FrameRate = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream Rate Control"))
                                            usersStreamConfigSettings.RateControl = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream VBR Quality"))
                                            usersStreamConfigSettings.VBRQuality = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream CBR Bit Rate"))
                                            usersStreamConfigSettings.CBRBitRate = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream CVBR Max Bit Rate"))
                                            usersStreamConfigSettings.CVBRMaxBitRate = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream MJPEG Quality"))
                                            usersStreamConfigSettings.MJPEGQuality = GetValuePartFromTag(listViewItem.Tag.ToString());
                                        else if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Equals("Stream GOP Length"))
                                            usersStreamConfigSettings.GOPLength = GetValuePartFromTag(listViewItem.Tag.ToString());
                                    }
                                    else
                                    {
                                        Trace.WriteLine("Upload txt template - Duplicate: " + bkeyWord + "=" + bvalueWord);
                                    }                                                                 
                                }
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Upload txt template - empty key/value: " + bkeyWord + "=" + bvalueWord);
                        }
                    }
                    else                   
                    {
                        Trace.WriteLine("Upload txt template - Invalid value(missing/invalid index of '='): " + contents[i]);
                    }                   
                }

                // RemoveDuplicateCMDS runs only after every line has been handled without an
                // exception.
                RemoveDuplicateCMDS();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Convert.ToString(ex));
            }

        }

        /// <summary>
        /// Fills the template from the device rows selected in DeviceListViewCollection. Each
        /// selected row's Tag is a string looked up with GetDevice against iAPIDevices, and the
        /// result goes to RetriveDevicePropertiesToTemplate. With nothing selected, the newly
        /// constructed iAPIDevice is passed as it is. Exceptions are traced with their message
        /// only.
        /// </summary>
        private void SelectParametersAsTemplate()
        {
            try
            {
                ListViewItem temp = new ListViewItem();
                iAPIDevice currentDevice = new iAPIDevice();
                foreach (ListViewItem item in DeviceListViewCollection.SelectedItems)
                {
                    temp = item;
                }
                // Each pass overwrites currentDevice, so when several rows are selected only the
                // last one is used.
                for (int i = 0; i < DeviceListViewCollection.SelectedItems.Count; i++)
                {
                    currentDevice = currentDevice.GetDevice((string)DeviceListViewCollection.SelectedItems[i].Tag, iAPIDevices);                
                }

                RetriveDevicePropertiesToTemplate(currentDevice);           
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[SelectParametersAsTemplate] Exception Error: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Writes the rows of listView_iAPIcmds to a file with the same name in the folder of
        /// templateFullPath, one line per row, and overwrites any existing file. Rows with an empty
        /// value, the motion-detection rows and all other rows are each written in their own way.
        /// Empty strings are skipped when writing. A missing folder means nothing is written and no
        /// message is shown; exceptions are shown in an error box.
        /// </summary>
        private void SaveIAPITemplate(string templateFullPath)
        {
            string fileName = "";
            string folderName = "";
            fileName = Path.GetFileName(templateFullPath);
            // Under Mono a Windows path is one file name in the working folder: take the folder of its full path.
            folderName = Path.GetDirectoryName(Path.GetFullPath(templateFullPath));
            try
            {
                List<string> tempList = new List<string>();

                foreach (ListViewItem item in listView_iAPIcmds.Items)                 //Iterate through each item and store it to the list
                {
                    // A row with an empty value is written from its display sub-item text followed
                    // by "=", not from the untranslated key in its Tag.
                    if (item.SubItems[1].Text == "")                                    //Failsafe in the case that a user didn't select anything for the value.
                    {
                        tempList.Add(item.SubItems[0].Text + "=" + item.SubItems[1].Text);
                    }
                    else if (item.Tag.ToString().Contains("Motion Detection"))
                    {
                        // addedMotionDetectionGroups lets the whole motion-detection block be
                        // written once, where the first motion row appears; later motion rows add
                        // nothing. It is reset after the loop so the next save starts fresh.
                        if (!addedMotionDetectionGroups)
                        {
                            List<string> mdList = new List<string>();

                            // This inner scan covers the whole list, not just the rows after the
                            // current one. Only the six exact Tags below are collected, in list
                            // order; any other motion Tag contributes nothing.
                            foreach (ListViewItem mdItem in listView_iAPIcmds.Items)
                            {
                                if (mdItem.Tag.ToString().Equals("Motion Detection=Enabled"))
                                {
                                    mdList.Add("Motion Detection=Enabled");
                                }
                                else if (mdItem.Tag.ToString().Equals("Motion Detection=Disabled"))
                                {
                                    mdList.Add("Motion Detection=Disabled");
                                }
                                else if (mdItem.Tag.ToString().Equals("Motion Detection=Action Event: Record"))
                                {
                                    mdList.Add("Motion Detection=Action Event: Record");
                                }
                                else if (mdItem.Tag.ToString().Equals("Motion Detection=Action Event: SMTP"))
                                {
                                    mdList.Add("Motion Detection=Action Event: SMTP");
                                }
                                else if (mdItem.Tag.ToString().Equals("Motion Detection=Action Event: FTP"))
                                {
                                    mdList.Add("Motion Detection=Action Event: FTP");
                                }
                                else if (mdItem.Tag.ToString().Equals("Motion Detection=Action Event: CIFS"))
                                {
                                    mdList.Add("Motion Detection=Action Event: CIFS");
                                }                                
                            }
                            // The converted group replaces mdList, and its lines go into the file
                            // in the order ConvertMotionDetectionGroup returns them.
                            mdList = ConvertMotionDetectionGroup(mdList);
                            foreach (string str in mdList)
                            {
                                tempList.Add(str);
                            }
                            addedMotionDetectionGroups = true;
                        }
                        
                    }
                    else
                    {
                        tempList.Add(GetEnglishKeyTranslation(item));
                    }

                }
                addedMotionDetectionGroups = false;

                // When the folder does not exist, no file is written and no error is shown.
                if (Directory.Exists(folderName))
                {
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(Path.Combine(folderName, fileName)))
                    {
                        foreach (string str in tempList)
                        {
                            if (str != "")
                            {
                                file.WriteLine(str);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                MessageBox.Show(e.Message, Properties.Resources.SAVE_FILE_FORM_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
		
		/// <summary>
		/// Copies the file at filePath into TEMPLATEPATH and returns the template name used,
		/// without extension. An unused name is copied as is. Otherwise a name without both "(" and
		/// ")" gets the first free "(n)" suffix from 1 upward. A name already holding a number in
		/// parentheses has that number raised until a free name is found. The result is "" for a
		/// null or missing path, or when an exception is caught. For example, if "Lobby" exists the
		/// copy becomes "Lobby(1)", or "Lobby(2)" if that exists too.
		/// </summary>
		private string SetAndCopyTemplateFile(string filePath)
        {
            string fileName = "";
            string returnValue = "";
            bool fileCreated = false;
            int maxNumber, endLocation, number;
            int value = 1;
            try
            {
                if(filePath != null)
                { 
                    fileName = Path.GetFileNameWithoutExtension(filePath);
                    if (File.Exists(filePath) == true)
                    {
                        if (!File.Exists(TEMPLATEPATH + fileName + TXT_FILE_EXTENSION))
                        {
                            File.Copy(filePath, TEMPLATEPATH + fileName + TXT_FILE_EXTENSION);
                            returnValue = fileName;
                        }
                        else if(!(fileName.Contains("(") && fileName.Contains(")")))
                        {
                            do
                            {
                                returnValue = fileName + "(" + value + ")";

                                if (!File.Exists(TEMPLATEPATH + returnValue + TXT_FILE_EXTENSION))
                                {
                                    File.Copy(filePath, TEMPLATEPATH + returnValue + TXT_FILE_EXTENSION);
                                    fileCreated = true;
                                }
                                else
                                {
                                    value++;
                                }
                            } while (!fileCreated);
                        }
                        else
                        {
                            // maxNumber is the index of the first "(" and endLocation is the
                            // length of the text up to the first ")". For "Lobby(3)", "(" is at 5
                            // and ")" at 7, so endLocation is 7 - 5 - 1 = 1 and Substring(6, 1)
                            // gives "3". That becomes 4 after the increment. Non-numeric text
                            // between the parentheses, or a ")" before the "(", throws here, and
                            // the method returns "".
                            maxNumber = fileName.IndexOf("("); //get the lower portion for the number
                            endLocation = fileName.IndexOf(")") - maxNumber - 1;
                            number = Convert.ToInt32(fileName.Substring(maxNumber+1, endLocation));
                            number++;
                            do
                            {
                                // The text before "(" is kept, so "Lobby(3)" is tried as
                                // "Lobby(4)", then "Lobby(5)" and so on until no file has that
                                // name.
                                returnValue = fileName.Substring(0, maxNumber) + "(" + number + ")";

                                if (!File.Exists(TEMPLATEPATH + returnValue + TXT_FILE_EXTENSION))
                                {
                                    File.Copy(filePath, TEMPLATEPATH + returnValue + TXT_FILE_EXTENSION);
                                    fileCreated = true;
                                }
                                else
                                {
                                    number++;
                                }
                            } while (!fileCreated);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.ToString());
            }
            return returnValue;
            
        }

        /// <summary>
        /// Only delegates to AddNewDeviceToViewList.
        /// </summary>
        private void BackgroudThread()
        {            
            AddNewDeviceToViewList();            
        }

        /// <summary>
        /// Fills comboBox_TimeZone and timeZone_EditProperty with UTC-offset prefixes and builds
        /// timeZoneToolTipList from prefix and place pairs, one pair per system zone. A prefix is
        /// added to the combo boxes only when it differs from the previous zone's. Equal offsets
        /// are therefore merged only when they arrive next to each other.
        /// </summary>
        private void SetTimeZonesTooltipList()
        {
            string previousString = "";
            List<string> displayName = new List<string>();
            List<string> tooltips = new List<string>();
            foreach (TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
            {
                string previousTemp = "";
                string nextTemp = "";
                // Display names start with "(UTC)" (5 characters) or "(UTC+hh:mm)" (11
                // characters), and the rest after the following space becomes the tooltip. For
                // example, "(UTC+01:00) Amsterdam" splits into "(UTC+01:00)" and "Amsterdam".
                // Mono's DisplayName is only an abbreviation ("EST", "-11"); read "(UTC-05:00) America/New_York" there.
                string zoneName = tzi.DisplayName.StartsWith("(") ? tzi.DisplayName
                    : string.Format("(UTC{0}{1:hh\\:mm}) {2}", tzi.BaseUtcOffset < TimeSpan.Zero ? "-" : "+", tzi.BaseUtcOffset, tzi.Id);
                if (zoneName.Substring(0, 5) == "(UTC)")
                {
                    previousTemp = zoneName.Substring(0, 5);
                    nextTemp = zoneName.Substring(6);
                }
                else
                {
                    previousTemp = zoneName.Substring(0, 11);
                    nextTemp = zoneName.Substring(12);
                }

                // displayName and tooltips grow together, so the same index refers to the same
                // zone when both reach ConvertToToolTip.
                displayName.Add(previousTemp);
                tooltips.Add(nextTemp);

                if (previousString != previousTemp)
                {
                    previousString = previousTemp;
                    comboBox_TimeZone.Items.Add(previousTemp);
                    timeZone_EditProperty.Items.Add(previousTemp);
                }
            }

            timeZoneToolTipList = ConvertToToolTip(displayName, tooltips);

            // -1 leaves no zone selected after the list is filled.
            comboBox_TimeZone.SelectedIndex = -1;
        }

        /// <summary>
        /// Rebuilds comboBox_SelectTemplate from the .txt files in the template folder, creating
        /// the folder when it is missing. Default templates that exist come first, followed by the
        /// other files in the order they are returned. The Browse and Save As entries are always
        /// the last two items. The last viewed template is then selected if its file exists, else a
        /// default, else nothing. REPORTPATH is created as well, unless an earlier step threw;
        /// exceptions are traced.
        /// </summary>
        private void SetDefaultTemplateItemsComboBox()
        {
            List<string> tempList = new List<string>();
            List<string> customStartingList = new List<string>();
            string[] startingList = { DEFAULT_TEMPLATE_SECURE, DEFAULT_TEMPLATE_LOW_RES, DEFAULT_TEMPLATE_HIGH_RES };

            string tempVar = "";
            comboBox_SelectTemplate.Items.Clear();
            try
            {
                if (!Directory.Exists(TEMPLATEPATH))
                {
                    Directory.CreateDirectory(TEMPLATEPATH);
                }

                // Under Mono the templates are files named TEMPLATEPATH + name in the working folder.
                string[] files = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(TEMPLATEPATH + "x")), Path.GetFileName(TEMPLATEPATH + "*.txt"));

                if (files != null)
                {
                    foreach (string value in files)
                    {
                        // Backslashes are turned into the platform separator first, so a path that
                        // uses '\' still yields just the file name.
                        tempVar = Path.GetFileNameWithoutExtension(value.Replace('\\', Path.DirectorySeparatorChar));
                        if (tempVar == DEFAULT_TEMPLATE_HIGH_RES || tempVar == DEFAULT_TEMPLATE_LOW_RES || tempVar == DEFAULT_TEMPLATE_SECURE)
                        {
                            customStartingList.Add(tempVar);
                        }
                        else
                        {
                            tempList.Add(tempVar);
                        }
                        
                    }
                }

                // startingList is walked as Secure, Low Res, High Res, and each default that
                // exists is inserted at index 0. The order is therefore reversed. With all three
                // present the list starts High Res, Low Res, Secure, followed by the other
                // templates.
                if (customStartingList.Count > 0)
                {
                    for (int i = 0; i < startingList.Length; i++)
                    {
                        for (int j = 0; j < customStartingList.Count; j++)
                        {
                            if(startingList[i] == customStartingList.ElementAt(j))
                            { 
                                tempList.Insert(0, startingList[i]);
                                break;
                            }
                        }
                    }
                }

                foreach (string value in tempList)
                {
                    comboBox_SelectTemplate.Items.Add(value);
                    templateFileNames.Add(value);
                }
                // Templates are added before these two entries, so an index in templateFileNames
                // lines up with the same template's index in the combo box.
                comboBox_SelectTemplate.Items.Add(Properties.Resources.BROWSE_OPTION);
                comboBox_SelectTemplate.Items.Add(Properties.Resources.SAVE_AS_OPTION);

                if (tempList.Count > 0)
                {
                    // The last viewed template wins when its file exists under TEMPLATEPATH.
                    // Otherwise the defaults are tried in the order High Res, Low Res, Secure.
                    // These fallbacks test fixed absolute paths rather than TEMPLATEPATH. Each
                    // selected name is passed to ValidateTemplate before its combo index is set.
                    if (File.Exists(TEMPLATEPATH + Properties.Settings.Default.LastViewedTemplate.ToString() + TXT_FILE_EXTENSION))
                    {
                        ValidateTemplate(Properties.Settings.Default.LastViewedTemplate.ToString());
                        for (int i = 0; i < templateFileNames.Count; i++)
                        {
                            if (templateFileNames.ElementAt(i) == Properties.Settings.Default.LastViewedTemplate.ToString())
                            {
                                comboBox_SelectTemplate.SelectedIndex = i;
                            }
                        }
                    }
                    else if (File.Exists("C:\\ProgramData\\Renvenor\\RalraVia\\Templates\\High Res Stream 1.txt"))
                    {
                        ValidateTemplate(DEFAULT_TEMPLATE_HIGH_RES);
                        for (int i = 0; i < templateFileNames.Count; i++)
                        {
                            if (templateFileNames.ElementAt(i) == DEFAULT_TEMPLATE_HIGH_RES)
                            {
                                comboBox_SelectTemplate.SelectedIndex = i;
                            }
                        }
                    }
                    else if (File.Exists("C:\\ProgramData\\Renvenor\\RalraVia\\Templates\\Low Res Stream 2.txt"))
                    {
                        ValidateTemplate(DEFAULT_TEMPLATE_LOW_RES);
                        for (int i = 0; i < templateFileNames.Count; i++)
                        {
                            if (templateFileNames.ElementAt(i) == DEFAULT_TEMPLATE_LOW_RES)
                            {
                                comboBox_SelectTemplate.SelectedIndex = i;
                            }
                        }
                    }
                    else if (File.Exists("C:\\ProgramData\\Renvenor\\RalraVia\\Templates\\Secure Cameras.txt"))
                    {
                        ValidateTemplate(DEFAULT_TEMPLATE_SECURE);
                        for (int i = 0; i < templateFileNames.Count; i++)
                        {
                            if (templateFileNames.ElementAt(i) == DEFAULT_TEMPLATE_SECURE)
                            {
                                comboBox_SelectTemplate.SelectedIndex = i;
                            }
                        }
                    }
                    else if (tempList.Count > 0)
                    {
                        comboBox_SelectTemplate.SelectedIndex = -1;
                    }
                }
                else
                {
                    comboBox_SelectTemplate.SelectedIndex = -1;
                }

                // The report folder is created here too, so it exists once the template list has
                // loaded without error.
                if (!Directory.Exists(REPORTPATH))
                {
                    Directory.CreateDirectory(REPORTPATH);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex.ToString());
            }            
        }

        /// <summary>
        /// Adds the four status images green, amber, red and white in that order, so they get image
        /// indexes 0 to 3. Each is shown at 42 by 24 pixels in DeviceListViewCollection. Any
        /// failure goes to DiagnosticHelper instead of being rethrown.
        /// </summary>
        private void SetupImageList()
        {
            try
            {
                Image imgGreen = Properties.Resources.PasswordCheck_Green;
                Image imgAmber = Properties.Resources.PasswordCheck_Ember;
                Image imgRed = Properties.Resources.PasswordCheck_Red;
                Image imgWhite = Properties.Resources.PasswordCheck_White;
                devicesImageList.Images.Add(imgGreen);
                devicesImageList.Images.Add(imgAmber);
                devicesImageList.Images.Add(imgRed);
                devicesImageList.Images.Add(imgWhite);
                Size a = new Size(42, 24);
                devicesImageList.ImageSize = a;
                DeviceListViewCollection.SmallImageList = devicesImageList;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "setting up list");
            }
        }

        /// <summary>
        /// Fills listOfAllIAPICMDs with the display keys and sorts them, then fills
        /// listOfAllTemplateKeys with the untranslated keys, then loads the sorted display keys
        /// into comboBox_iAPIKey. Neither list is cleared first, so a second call adds each entry
        /// again.
        /// </summary>
        private void SetIAPICommands()
        {
            List<string> tempList = new List<string>();
            
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_AUTHENTICATION);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_AUTO_FOCUS);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_CONFIG_FILE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_DATE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IR_COMPENSATE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_GAMING_MODE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_EXPOSURE_MODE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IPV4_DHCP);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IPV4_GATEWAY);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IPV4_ADDRESS);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_IPV6_ENABLED);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_MOTION_DETECTION);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_NTP_ENABLED);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_NTP_SERVER);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_PARTNER_ID);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_PICTURE_SATURATION);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_RTSP_PORT);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_TDN_MODES);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_TIME);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_TIME_ZONE);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_TRICKLESTOR); 
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_WDR_ENABLED);
            listOfAllIAPICMDs.Add(Properties.Resources.DISPLAYKEY_WDR_LEVEL);
            listOfAllIAPICMDs.Add(Properties.Resources.BULK_CONFIGURATION_DEFAULT_PARAMETER);

            // OrderBy uses the default string comparer and builds a new list, which then replaces
            // the field.
            tempList = listOfAllIAPICMDs.OrderBy(abc => abc).ToList(); //Orders the list in alphabetical order
            listOfAllIAPICMDs = tempList;
                     
            // These are the keys as written in template files; UploadTextBaseTemplate accepts a
            // line only when its key exactly matches one of them.
            listOfAllTemplateKeys.Add("Admin Password");
            listOfAllTemplateKeys.Add("Admin Username");
            listOfAllTemplateKeys.Add("Authentication");
            listOfAllTemplateKeys.Add("Auto-Focus");
            listOfAllTemplateKeys.Add("Auto White Balance");
            listOfAllTemplateKeys.Add("Bright Objects");
            listOfAllTemplateKeys.Add("Date");
            listOfAllTemplateKeys.Add("Default Gateway");
            listOfAllTemplateKeys.Add("DNS Server");
            listOfAllTemplateKeys.Add("IR Illuminator");
            listOfAllTemplateKeys.Add("IR Compensate");
            listOfAllTemplateKeys.Add("Gaming Mode");
            listOfAllTemplateKeys.Add("Enhanced Security Mode");
            listOfAllTemplateKeys.Add("Exposure Mode");
            listOfAllTemplateKeys.Add("IPv4 Address");
            listOfAllTemplateKeys.Add("IPv4 DHCP");
            listOfAllTemplateKeys.Add("IPv6 Enabled");
            listOfAllTemplateKeys.Add("Manual White Balance: Blue");
            listOfAllTemplateKeys.Add("Manual White Balance: Red");
            listOfAllTemplateKeys.Add("Motion Detection");
            listOfAllTemplateKeys.Add("NTP Enabled");
            listOfAllTemplateKeys.Add("NTP Server");
            listOfAllTemplateKeys.Add("Partner ID");
            listOfAllTemplateKeys.Add("Picture Brightness");
            listOfAllTemplateKeys.Add("Picture Contrast");
            listOfAllTemplateKeys.Add("Picture Saturation");
            listOfAllTemplateKeys.Add("Picture Sharpness");
            listOfAllTemplateKeys.Add("RTSP Enabled");
            listOfAllTemplateKeys.Add("RTSP Port");
            listOfAllTemplateKeys.Add("Stream CBR Bit Rate");
            listOfAllTemplateKeys.Add("Stream Codec");
            listOfAllTemplateKeys.Add("Stream Configuration");
            listOfAllTemplateKeys.Add("Stream CVBR Max Bit Rate");
            listOfAllTemplateKeys.Add("Stream Frame Rate");
            listOfAllTemplateKeys.Add("Stream GOP Length");
            listOfAllTemplateKeys.Add("Stream MJPEG Quality");
            listOfAllTemplateKeys.Add("Stream Rate Control");
            listOfAllTemplateKeys.Add("Stream Resolution");
            listOfAllTemplateKeys.Add("Stream VBR Quality");
            listOfAllTemplateKeys.Add("Subnet Mask");
            listOfAllTemplateKeys.Add("TDN Modes");
            listOfAllTemplateKeys.Add("Time");
            listOfAllTemplateKeys.Add("Time Zone");
            listOfAllTemplateKeys.Add("Configuration File");
            listOfAllTemplateKeys.Add("WDR Enabled");
            listOfAllTemplateKeys.Add("WDR Level");            
            listOfAllTemplateKeys.Add("Mount Type"); 
            listOfAllTemplateKeys.Add("TrickleStor");
            listOfAllTemplateKeys.Add("TrickleStor: Record Source");
            listOfAllTemplateKeys.Add("TrickleStor: Video Edge IP Address");
            listOfAllTemplateKeys.Add("TrickleStor: Event Recording");

            //Adds IAPI commands to the combo box
            foreach(string key in listOfAllIAPICMDs)
            {
                comboBox_iAPIKey.Items.Add(key);
            }
        }

        /// <summary>
        /// Sets the same fixed set of 15 controls (buttons, combo boxes, lists, pickers and the
        /// value text box) to the state given by enable.
        /// </summary>
        private void SetUISettings(bool enable)
        {
            if(enable)
            { 
                btn_SelectAsTemplate.Enabled = true;
                btn_ApplySettings.Enabled = true; 
                btn_Cancel.Enabled = true; 
                btn_Add_iAPIcmd.Enabled = true;
                btn_Remove_iAPIcmd.Enabled = true;
                btn_DeleteTemplate.Enabled = true;
                comboBox_SelectTemplate.Enabled = true;
                listView_iAPIcmds.Enabled = true;
                DeviceListViewCollection.Enabled = true;
                comboBox_iAPIValue.Enabled = true;
                comboBox_TimeZone.Enabled = true;
                timePicker.Enabled = true;
                datePicker.Enabled = true;
                comboBox_iAPIKey.Enabled = true;
                txtBox_iAPIValue.Enabled = true;
            }
            else
            { 
                btn_SelectAsTemplate.Enabled = false;
                btn_ApplySettings.Enabled = false;
                btn_Cancel.Enabled = false;
                btn_Add_iAPIcmd.Enabled = false;
                btn_Remove_iAPIcmd.Enabled = false;
                btn_DeleteTemplate.Enabled = false;
                comboBox_SelectTemplate.Enabled = false;
                listView_iAPIcmds.Enabled = false;
                DeviceListViewCollection.Enabled = false;
                comboBox_iAPIValue.Enabled = false;
                comboBox_TimeZone.Enabled = false;
                timePicker.Enabled = false;
                datePicker.Enabled = false;
                comboBox_iAPIKey.Enabled = false;
                txtBox_iAPIValue.Enabled = false;
            }
        }
        #endregion

        #region I/O
        #endregion

        #region Report
        #endregion
    }
}
