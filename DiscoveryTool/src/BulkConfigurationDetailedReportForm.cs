using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryTool
{
    /// <summary>
    /// This clas replaces the method for generating the detailed report in the older build.
    /// </summary>
    public partial class BulkConfigurationDetailedReportForm : Form
    {
        #region Member Variables

        /// <summary>
        /// The list that holds a list of commands that are not supported by older generated iAPI 2 devices.
        /// </summary>
        List<string> cmdsNotSupportedByIAPI2Devices = new List<string>();

        /// <summary>
        /// The list that holds the detailed report of the generated 
        /// iAPI commands that were used in the bulk configuration process.
        /// </summary>
        List<string> detailedReportList = new List<string>();

        /// <summary>
        /// The object that holds the list of iAPI commands.
        /// </summary>
        List<string> iAPICommands = new List<string>();

        /// <summary>
        /// A list passed from the BulkConfigurationForm form.
        /// It holds the result of the test for each 
        /// command in the iAPICommands list.
        /// </summary>
        List<bool> iAPICommandsResult = new List<bool>();

        /// <summary>
        /// It holds the display strings for every result of the test 
        /// for each command in the iAPICommands list.
        /// </summary>
        List<string> resultDescription = new List<string>();

        /// <summary>
        /// The device whose results are displayed in the report.
        /// </summary>
        iAPIDevice SelectedDevice = new iAPIDevice();

        /// <summary>
        /// Helper object containing useful methods for firmware properties checking.
        /// </summary>
        IAPIFirmwareHelper helperClass = new IAPIFirmwareHelper();

        /// <summary>
        /// It holds a list of images that will be using in replacing the icons
        /// for the devices discovered and in the placeholders.
        /// </summary>
        ImageList devicesImageList = new ImageList();

        #endregion Member Variables

        #region Enumerations

        /// <summary>
        /// These are enumerations for the indices of the list view.
        /// </summary>
        private const int PROGRESSCOLUMNINDEX = 0; // progress or fail image
        /// <summary>
        /// These indices follow the column order set in InitializeComponent: result, command,
        /// description. Changing one without the other puts text under the wrong header.
        /// </summary>
        private const int IAPICMDCOLUMNINDEX = 1; // iAPI command
        private const int DESCRIPTIONCOLUMNINDEX = 2; // result description

        #endregion Enumerations

        #region Constructor

        /// <summary>
        /// Constructor for BulkConfigurationDetailedReport class.
        /// </summary>
        /// <param name="device">The device containing the device informations.</param>
        /// <param name="paramiAPICommands">List of the generated iAPI commands.</param>
        /// <param name="paramiAPICommandsResult">List of the result for each generated iAPI command.</param>
        /// <param name="isSDCardAvailable">Check if SD Card is available.</param>
        public BulkConfigurationDetailedReportForm(iAPIDevice device, List<string> paramiAPICommands, List<bool> paramiAPICommandsResult, bool isSDCardAvailable)
        {

            // The form keeps the caller's list objects, not copies. Result x must belong to
            // command x, and DisplayResult reads both lists by the same index up to
            // iAPICommands.Count.
            iAPICommands = paramiAPICommands;
            iAPICommandsResult = paramiAPICommandsResult;

            // Set the value of the Device Object
            SelectedDevice = device;

            // Initialize component
            InitializeComponent();

            // Setup image Lists
            SetupImageList();

            // list of iAPI commands not supported by older generated iAPI 2 devices
            AddNotSupportedIAPI2cmds();

            // replace the bool values with description strings
            // send a parameter if the SD card is available.
            ConvertBoolToString(isSDCardAvailable);

            // display the list view
            DisplayResult();

            // set the Title and send the selected device.
            Text = Properties.Resources.TITLE_HEADER + " " + device.IPAddress;
        }
        #endregion Constructor

        #region Event Handlers
        /// <summary>
        /// Button click event. It closes this form.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Handler for events.</param>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Determines if the command was applicable for version 2.
        /// If the command can't be found in the list, then it was applicable for version 2.
        /// </summary>
        /// <param name="index">position index</param>
        /// <returns>flag indicating if the command can't be found in the list.</returns>
        private bool FindNotSupported_IAPI2cmds(int index)
        {
            // True means the key is not in the list. Any match turns it to false, and no later
            // entry can turn it back.
            bool result = true;
            int position;
            // Every command must contain "="; with no "=", IndexOf gives -1 and Substring throws.
            // The key is the text before the first "=", so "Motion Detection=Action Event: Record"
            // gives "Motion Detection".
            string key = "";

            // retrieve the command
            key = iAPICommands.ElementAt(index);

            // locate first, the position of the equal sign
            position = key.IndexOf("=");

            // get the key part of the command, this will ignore the value
            key = key.Substring(0, position);
            
            // loop through the contains of the cmdsNotSupportedByIAPI2Devices
            foreach (string value in cmdsNotSupportedByIAPI2Devices)
            {
                // if the key can be found in the cmdsNotSupportedByIAPI2Devices list
                if (key == value)
                {
                    result = false;
                }
            }

            // return false if cmd can't be found in the cmdsNotSupportedByIAPI2Devices
            // else the result can possibly be true.
            return result;
        }

        /// <summary>
        /// Adds a specifically identified item in cmdsNotSupportedByIAPI2Devices
        /// that is not supported by older generated iAPI 2 devices.
        /// </summary>
        private void AddNotSupportedIAPI2cmds()
        {
            // Keys are compared with == against the text before "=", so each entry must match that
            // text exactly, including case and spaces.
            cmdsNotSupportedByIAPI2Devices.Add(Properties.Resources.DISPLAYKEY_AUTO_FOCUS);
            cmdsNotSupportedByIAPI2Devices.Add(Properties.Resources.DISPLAYKEY_IPV6_ENABLED);
            cmdsNotSupportedByIAPI2Devices.Add(Properties.Resources.DISPLAYKEY_NTP_ENABLED);
            cmdsNotSupportedByIAPI2Devices.Add(Properties.Resources.DISPLAYKEY_RTSP_ENABLED);
            cmdsNotSupportedByIAPI2Devices.Add(Properties.Resources.DISPLAYKEY_RTSP_PORT);
            cmdsNotSupportedByIAPI2Devices.Add(Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS);
        }

        /// <summary>
        /// Convert the bool list to a specific string.
        /// </summary>
        /// <param name="isSDCardAvailable">Check if SD Card is available.</param>
        private void ConvertBoolToString(bool isSDCardAvailable)
        {
            // A failure takes the first label that applies: incorrect password, then not supported
            // by iAPI2, then not supported by the firmware, then the generic failure with the SD
            // card check. Every branch adds exactly one description, which keeps descriptions in
            // step with commands.
            List<string> propertiesNamesWithPossibleIssues = new List<string>();
            bool isUserProvidingIncorrectPassword = false;

            //If result is false and it is a password issue, override 
            //those values in the case of the camera requires a password to be set.
            if (SelectedDevice.CredentialsType == CredentialsType.Configure)
            {
                // With Configure credentials, every failed command is reported as a wrong
                // password, whatever the command was. For example, results [true, false] give
                // [success, incorrect password].
                isUserProvidingIncorrectPassword = true;
            }


            // loop through all the items in the iAPICommands list.
            for (int x = 0; x < iAPICommandsResult.Count; x++)
            {
                // Successes are tested first, so a succeeded command never gets a failure label.
                if (iAPICommandsResult[x] == true)
                {
                    resultDescription.Add(Properties.Resources.DESCRIPTION_SUCCESS);
                }
                else if (isUserProvidingIncorrectPassword == true)
                {

                    resultDescription.Add(Properties.Resources.DESCRIPTION_FAILURE_INCORRECTPASSWORD);
                    
                }
                else if (FindNotSupported_IAPI2cmds(x) == false)
                {
                    // A listed key on a device that is not iAPI2 gets the same firmware check as
                    // any other failure.
                    if (SelectedDevice.IAPIVersion == IAPIType.iAPI2)
                    {
                        // set a string value indicating that the command was not applicable 
                        // for the non CGI 3 generated devices.
                        resultDescription.Add(Properties.Resources.DESCRIPTION_FAILURE_NOTSUPPORTEDBYIAPI2);

                    }
                    else // if not iAPI2
                    {

                        // set a variable to default to false.  If it is flipped to true,
                        // the message will appear with a message in the detailed report that
                        // the feature is not supported in the current firmware for the camera.
                        bool weakMatchingForCmdFound = false;
                        
                        // retrieve the properties array
                        propertiesNamesWithPossibleIssues = helperClass.GetAListOfPropertiesWithPossibleIssues(null, SelectedDevice);

                        //if the firmware is not updated to support these properties, 
                        //then repace the message with a message stating it is not supported
                        if (propertiesNamesWithPossibleIssues.Count > 0)
                        {
                            // The comparison is an ordinal, case-sensitive string match. When the
                            // issues list is empty, this branch is skipped and the generic failure
                            // is used.
                            foreach (var iterator in propertiesNamesWithPossibleIssues)
                            {
                                //if the deerived key value matches with the issues key value.
                                if (iterator.Equals(helperClass.GetKeyPartFromTag(iAPICommands.ElementAt(x))))
                                {
                                    // flip the switch to true specially in cases like the 
                                    //onvif device where the motion.enabled can't be 
                                    //found in the possible issues list.
                                    weakMatchingForCmdFound = true;
                                    // One match is enough, so the rest of the list is not scanned.
                                    break;
                                }
                            }

                            // if weak matching was found
                            if (weakMatchingForCmdFound == true)
                            {
                                resultDescription.Add(Properties.Resources.DESCRIPTION_FAILURE_NOTSUPPORTEDBYTHEFW);
                            }
                            else
                            {

                                //replace the string description and append the additional information.
                                resultDescription.Add(this.ModifyTheValue(Properties.Resources.DESCRIPTION_FAILURE, x, isSDCardAvailable));
                            }
                        }
                        else
                        {

                            //replace the string description and append the additional information.
                            resultDescription.Add(this.ModifyTheValue(Properties.Resources.DESCRIPTION_FAILURE, x, isSDCardAvailable));
                        }
                    }
                }
                else
                {

                    // set a variable to default to false.  If it is flipped to true,
                    // the message will appear with a message in the detailed report that
                    // the feature is not supported in the current firmware for the camera.
                    bool weakMatchingForCmdFound = false;
                    
                    // retrieve the properties array
                    propertiesNamesWithPossibleIssues = helperClass.GetAListOfPropertiesWithPossibleIssues(null, SelectedDevice);

                    //if the firmware is not updated to support these properties, 
                    //then repace the message with a message stating it is not supported
                    if (propertiesNamesWithPossibleIssues.Count > 0)
                    { 
                        // This is the same firmware check as in the non-iAPI2 branch above, and
                        // both must give the same label for the same command.
                        foreach (var iterator in propertiesNamesWithPossibleIssues)
                        {
                            //if the deerived key value matches with the issues key value.
                            if (iterator.Equals(helperClass.GetKeyPartFromTag(iAPICommands.ElementAt(x))))
                            {
                                // flip the switch to true specially in cases like the 
                                //onvif device where the motion.enabled can't be 
                                //found in the possible issues list.
                                weakMatchingForCmdFound = true;
                                break;
                            }
                        }

                        // if weak matching was found
                        if (weakMatchingForCmdFound == true)
                        {
                            resultDescription.Add(Properties.Resources.DESCRIPTION_FAILURE_NOTSUPPORTEDBYTHEFW);
                        }
                        else
                        {

                            //replace the string description and append the additional information.
                            resultDescription.Add(this.ModifyTheValue(Properties.Resources.DESCRIPTION_FAILURE, x, isSDCardAvailable));
                        }
                    }
                    else
                    {

                        //replace the string description and append the additional information.
                        resultDescription.Add(this.ModifyTheValue(Properties.Resources.DESCRIPTION_FAILURE, x, isSDCardAvailable));
                    }

                }
            }
        }

        /// <summary>
        /// Add the items in the iAPI commands list
        /// and the description list in the 
        /// list view.
        /// </summary>
        private void DisplayResult()
        {
            // ConvertBoolToString adds one description per result, so results and descriptions
            // must each hold at least iAPICommands.Count entries. A shorter list makes ElementAt
            // throw ArgumentOutOfRangeException while the form is being built.
            for (int x = 0; x < iAPICommands.Count; x++)
            {
                ListViewItem item = new ListViewItem();

                // Index 0 is the success image and 1 the failure image. That relies on
                // SetupImageList adding them in that order.
                item.ImageIndex = GetImageIndex(iAPICommandsResult.ElementAt(x));
                // Inserting at index 0 makes this subitem the item's own text, which the first
                // column shows beside the image.
                item.SubItems.Insert(PROGRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, iAPICommandsResult.ElementAt(x) == true ? Properties.Resources.RESULT_SUCCESS : Properties.Resources.RESULT_FAILURE));
                item.SubItems.Insert(IAPICMDCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, iAPICommands.ElementAt(x)));
                item.SubItems.Insert(DESCRIPTIONCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, resultDescription.ElementAt(x)));

                listView_Output.Items.Add(item);

                // add values in the detailedReportList
                detailedReportList.Add(iAPICommandsResult.ElementAt(x) == true ? Properties.Resources.RESULT_SUCCESS : Properties.Resources.RESULT_FAILURE);
                // With the line above, each command adds three entries in the order result,
                // command, description. The report is a flat run of triples, so two commands give
                // six entries.
                detailedReportList.Add(iAPICommands.ElementAt(x));
                detailedReportList.Add(resultDescription.ElementAt(x));
            }
        }

        /// <summary>
        /// Returns the index location where the specific image should appear.
        /// </summary>
        /// <param name="status">The status flag of the specific item</param>
        /// <returns>The index position of the image in the ImageList</returns>
        private int GetImageIndex(bool status)
        {
            //Success = 0
            //Failed = 1
            if (status == false)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// This is to setup the ImageList to be
        /// used in replacing the icons
        /// for the devices discovered and in 
        /// the placeholders.
        /// </summary>
        private void SetupImageList()
        {
            try
            {
                System.Drawing.Image sucImage = (System.Drawing.Image)Properties.Resources.SuccessImage;
                System.Drawing.Image falImage = (System.Drawing.Image)Properties.Resources.FailedImage;

                // set the ImageList's items
                devicesImageList.Images.Add(sucImage);
                // The failure image must be added second, because GetImageIndex returns 1 for a
                // failure.
                devicesImageList.Images.Add(falImage);

                // assign the ImageList to the ListView.SmallImageList object.
                listView_Output.SmallImageList = devicesImageList;
            }
            catch (Exception ex)
            {
                // The exception is only traced, so the constructor goes on and the list shows no
                // icons.
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }
        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Return the list of the detailed report.
        /// </summary>
        /// <returns></returns>
        public List<string> GetDetailedReportList()
        {
            // Returns the form's own list, filled in the constructor, so it is complete before the
            // form is shown. Changes made by the caller also change this list.
            return detailedReportList;
        }

        /// <summary>
        /// This method modifies the value by appending additional strings based 
        /// on the requirement indicated in different iAPI commands passed from
        /// the BulkConfigurationForm.
        /// </summary>
        /// <param name="originalValue">string value to be modified.</param>
        /// <param name="indexPosition">index position of the item in the list.</param>
        /// <param name="isSDCardAvailable">flag if the SD card is currently available.</param>
        /// <returns></returns>
        public string ModifyTheValue(string originalValue, int indexPosition, bool isSDCardAvailable)
        {
            string newValue = originalValue;
            string searchString = ""; // temporary place holder for strings

            // An index outside iAPICommands, or a null command, ends up in the catch, and the
            // original text is returned unchanged.
            try
            {

                // retrieve the iAPI string using the index passed.
                searchString = iAPICommands.ElementAt(indexPosition);

                // Explanation: One condition was found in the old code indicating that
                // a message should be appended to indicate that the SD card is required
                // for a certain action.  These actions are motion.event.record,
                // recording.event.recording and recording.recordsource

                // find an iAPI string that requires the SD card.
                if (searchString == "Motion Detection=Action Event: Record" ||
                    searchString.Contains(Properties.Resources.DISPLAYKEY_EVENT_RECORDING) ||
                    searchString.Contains(Properties.Resources.DISPLAYKEY_RECORD_SOURCE))
                {

                    // Only recording commands with no SD card are relabelled. In every other case
                    // originalValue is returned as passed.
                    if (isSDCardAvailable == false)
                    {
                        newValue = Properties.Resources.DESCRIPTION_FAILURE + " - " + Properties.Resources.REPORT_MD_NO_SD_CARD;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return newValue;
        }
        #endregion Public Methods
    }
}
