/*
 * Drives the form's two lists: the command list listView_iAPIcmds, whose rows hold a property and
 * its value and are edited in place through a text box, combo box, time zone box, date picker or
 * time picker, and the device list DeviceListViewCollection, where each discovered device gets a
 * name, short address, icon, tooltip and a supported or unsupported group. The editors' Leave
 * handlers skip saving while cancelInPlaceEditing is set, write the value to the selected row's
 * second column and its tag, set iAPITemplateHasChanged, then clear the flag. Devices go from
 * devicesList through AddNewDeviceToViewList, which wraps each one and adds or refreshes its row
 * on the form thread. Removing commands treats linked settings as groups, asking once per group
 * before removing every row in it.
 */
namespace DiscoveryTool {
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using TORLEVO.Enterprise;
    using System.Net;
    using System.Collections;

    public partial class BulkCameraConfigurationForm : Form {

        #region Form Event Methods

        /// <summary>
        /// Clicking a command row hands off to SetInPlaceEditingSettings, the same routine that
        /// Escape and the group box capture change use.
        /// </summary>
        private void listView_iAPIcmds_Click(object sender, EventArgs e) {
            SetInPlaceEditingSettings();
        }

        /// <summary>
        /// Leaving the text box runs the same check and save as any other call to
        /// txtBox_EditProperty_Validation.
        /// </summary>
        private void txtBox_EditProperty_Leave(object sender, EventArgs e) {
            txtBox_EditProperty_Validation();
        }

        /// <summary>
        /// Saves the text box value only when editing wasn't cancelled and isValidationMethodCalled
        /// is clear; if that flag is set, this call skips the save once and clears the flag.
        /// cancelInPlaceEditing is always cleared at the end, so a cancel affects only the next
        /// save attempt.
        /// </summary>
        private void txtBox_EditProperty_Validation() {
            if (!cancelInPlaceEditing) {
                // The property key comes from the selected row's tag, and
                // EditPropertyInputValidation checks the typed text against that key.
                if (!isValidationMethodCalled) {
                    //save value to listitem (delay save until validated)
                    string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                    inPlaceEditingTextBox_IsSuccessful = EditPropertyInputValidation(editedProperty);
                    // On a failed check the text box stays visible and nothing is written to the
                    // row, its tag or the changed flag.
                    if (inPlaceEditingTextBox_IsSuccessful) {
                        listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = txtBox_EditProperty.Text;
                        UpdateTheTagValue(txtBox_EditProperty.Text);
                        //hide inplace-editor
                        txtBox_EditProperty.Visible = false;
                        // Unlike the other Leave handlers, this path re-enables the command list
                        // only after a successful save.
                        listView_iAPIcmds.Enabled = true;
                        iAPITemplateHasChanged = true;
                    }
                } else {
                    isValidationMethodCalled = false;
                }
            }
            cancelInPlaceEditing = false;
        }

        /// <summary>
        /// A change of mouse capture on the group box also resets the in-place editors through
        /// SetInPlaceEditingSettings.
        /// </summary>
        private void groupBox2_MouseCaptureChanged(object sender, EventArgs e) {
            SetInPlaceEditingSettings();
        }

        /// <summary>
        /// Saves the combo box choice and then rebuilds the rows that depend on it: the stream rows
        /// for any edit, and the security rows when the key is "Enhanced Security Mode". The list
        /// is re-enabled even when the check fails or editing was cancelled.
        /// </summary>
        private void comboBox_EditProperty_Leave(object sender, EventArgs e) {
            if (!cancelInPlaceEditing) {
                ////save value to listitem (delay save until validated)
                string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());

                if (EditPropertyInputValidation(editedProperty)) {
                    listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = comboBox_EditProperty.SelectedItem.ToString();
                    UpdateTheTagValue(comboBox_EditProperty.SelectedItem.ToString());

                    // The stream rows are rebuilt from the row's tag after UpdateTheTagValue, so
                    // they see the value just chosen, not the old one.
                    RePopulateTheListView_StreamConfiguration(GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString()),
                                                              GetValuePartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString()));

                    // Only the values "Stream 1" and "Stream 2" are stored as
                    // previousStreamNumber; for any other value the previous stream number keeps
                    // its last value.
                    if (GetValuePartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString()).Equals("Stream 1") ||
                        GetValuePartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString()).Equals("Stream 2")) {
                        previousStreamNumber = GetValuePartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                    }

                    if (editedProperty == "Enhanced Security Mode") {
                        RePopulateTheListView_EnhancedSecurity(editedProperty, GetValuePartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString()));
                    }
                    //hide inplace-editor
                    comboBox_EditProperty.Visible = false;
                    iAPITemplateHasChanged = true;
                }
            }
            cancelInPlaceEditing = false;
            listView_iAPIcmds.Enabled = true;
        }

        /// <summary>
        /// Writes the date without any validation call, as the short date string of the en-GB
        /// culture held in enGBCulture.
        /// </summary>
        private void EditDatePicker_Leave(object sender, EventArgs e) {
            if (!cancelInPlaceEditing) {
                Trace.WriteLine("CultureInfo before: " + System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                // The thread culture is swapped for the two conversions below, so the row text and
                // the tag get the same en-GB short date format (day/month/year), whatever the
                // user's regional settings are.
                System.Threading.Thread.CurrentThread.CurrentCulture = enGBCulture;
                Trace.WriteLine("CultureInfo after: " + System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                //save value to listitem (delay save until validated)
                listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = datePicker_EditProperty.Value.ToShortDateString();
                UpdateTheTagValue(datePicker_EditProperty.Value.ToShortDateString());
                datePicker_EditProperty.Visible = false;
                iAPITemplateHasChanged = true;
                // Restores the culture stored in originalCulture, not the value traced just before
                // the swap.
                System.Threading.Thread.CurrentThread.CurrentCulture = originalCulture;
                Trace.WriteLine("Revert in back to origianl CultureInfo: " + System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
            }
            cancelInPlaceEditing = false;
            listView_iAPIcmds.Enabled = true;
        }

        /// <summary>
        /// Writes the time picker value without validation, after passing it through
        /// CorrectTimeFormat. The same formatted string goes to the row's second column and its
        /// tag.
        /// </summary>
        private void EditTimePicker_Leave(object sender, EventArgs e) {
            if (!cancelInPlaceEditing) {
                string timeFormat = "";
                // code added to make sure the value assigned by DateTimePicker is formated correctly before its put into the dictionary.
                timeFormat = CorrectTimeFormat(timePicker_EditProperty);

                //save value to listitem (delay save until validated)
                listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = timeFormat;
                UpdateTheTagValue(timeFormat);
                timePicker_EditProperty.Visible = false;
                iAPITemplateHasChanged = true;
            }
            cancelInPlaceEditing = false;
            listView_iAPIcmds.Enabled = true;
        }

        /// <summary>
        /// Works like the combo box handler, but with the time zone list, and it rebuilds no
        /// dependent rows.
        /// </summary>
        private void timeZone_EditProperty_Leave(object sender, EventArgs e) {
            if (!cancelInPlaceEditing) {
                //save value to listitem (delay save until validated)
                string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());

                // When validation fails, the time zone box stays visible, but the list is still
                // re-enabled below.
                if (EditPropertyInputValidation(editedProperty)) {
                    listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = timeZone_EditProperty.SelectedItem.ToString();
                    UpdateTheTagValue(timeZone_EditProperty.SelectedItem.ToString());
                    //hide inplace-editor
                    timeZone_EditProperty.Visible = false;
                    iAPITemplateHasChanged = true;
                }
            }
            cancelInPlaceEditing = false;
            listView_iAPIcmds.Enabled = true;
        }

        /// <summary>
        /// Handles Escape (27) and Enter (13) for all in-place editors; any other key is passed
        /// through untouched.
        /// </summary>
        private void EditProperty_KeyPress(object sender, KeyPressEventArgs e) {
            // Setting cancelInPlaceEditing before the editors are reset makes the Leave handler
            // that runs as focus moves skip its save, and that handler then clears the flag.
            if (e.KeyChar == (char)27) {
                //Escape key was pressed
                cancelInPlaceEditing = true;
                SetInPlaceEditingSettings();
                return;
            } else if (e.KeyChar == (char)13) {
                if (txtBox_EditProperty.Visible) {
                    //save value to listitem (delay save until validated)
                    string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                    if (EditPropertyInputValidation(editedProperty)) {
                        listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = txtBox_EditProperty.Text;
                        //hide inplace-editor
                        txtBox_EditProperty.Visible = false;
                        listView_iAPIcmds.Enabled = true;
                    }
                } else if (comboBox_EditProperty.Visible) {
                    //save value to listitem (delay save until validated)
                    string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                    if (EditPropertyInputValidation(editedProperty)) {
                        listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = comboBox_EditProperty.SelectedItem.ToString();
                        //hide inplace-editor
                        comboBox_EditProperty.Visible = false;
                        listView_iAPIcmds.Enabled = true;
                    }
                } else if (timeZone_EditProperty.Visible) {
                    //save value to listitem (delay save until validated)
                    string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                    if (EditPropertyInputValidation(editedProperty)) {
                        listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = timeZone_EditProperty.SelectedItem.ToString();
                        //hide inplace-editor
                        timeZone_EditProperty.Visible = false;
                        listView_iAPIcmds.Enabled = true;
                    }
                } else if (timePicker_EditProperty.Visible) {
                    //hide inplace-editor
                    timePicker_EditProperty.Visible = false;
                    listView_iAPIcmds.Enabled = true;
                } else if (datePicker_EditProperty.Visible) {
                    //hide inplace-editor
                    datePicker_EditProperty.Visible = false;
                    listView_iAPIcmds.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Checks that the text box holds a usable IPv4 address in dotted form.
        /// </summary>
        private bool ValidIpAddress(TextBox textBox) {
            // Three exact strings are rejected before parsing, then the dots are counted so that
            // only four-part dotted text reaches IPAddress.TryParse.
            IPAddress parsedAddress;
            bool isDone = false;
            string ipText = textBox.Text;
            string remainingText = ipText;
            int dotCount = 0;

            // CompareTo returns 0 only for an exact match, so these rejections apply to exactly
            // these three strings and not to other addresses in the same ranges.
            if (ipText.CompareTo("255.255.255.255") == 0) {
                return false;
            }
            if (ipText.CompareTo("0.0.0.0") == 0) {
                return false;
            }
            if (ipText.CompareTo("127.0.0.0") == 0) {
                return false;
            }
            do {
                if (remainingText.Contains(".")) {
                    remainingText = remainingText.Substring(remainingText.IndexOf('.') + 1);
                    dotCount++;
                } else {
                    isDone = true;
                }
            } while (!isDone);

            // IPAddress.TryParse also accepts shortened forms such as "10.1" and IPv6 text, so
            // requiring exactly three dots limits success to full dotted IPv4 strings.
            if (dotCount != 3) {
                return false;
            }
            if (IPAddress.TryParse(ipText, out parsedAddress)) {
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Handler for column click which implements sorting.
        /// </summary>
        private void DeviceListViewCollection_ColumnClick(object sender, ColumnClickEventArgs e) {
            // Drawing is suspended while the header text and sort order change, then resumed after
            // Sort, so the list is repainted once.
            lock (DeviceListViewCollection) {
                Dbg.DebugTrace("devicesListView.SuspendLayout()");
                DrawingControl.SuspendDrawing(DeviceListViewCollection);
                // If the user clicked a new column, initialize for sorting.
                if (e.Column != sortColumn) {
                    // Remove previous sorting marker.
                    if (0 <= sortColumn) {
                        // Both markers are stripped before a new one is appended, so the header
                        // never carries more than one marker.
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text.Replace(sortUpMarker, "").Replace(sortDnMarker, "");
                    }
                    sortColumn = e.Column;
                    DeviceListViewCollection.Sorting = SortOrder.Ascending;
                    // Set the column header to show sort direction.
                    DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text + sortUpMarker;
                } else {
                    // Remove previous sorting marker.
                    if (0 <= sortColumn) {
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text.Replace(sortUpMarker, "").Replace(sortDnMarker, "");
                    }
                    // Otherwise, reverse the sort order on the current column.
                    if (DeviceListViewCollection.Sorting == SortOrder.Ascending) {
                        DeviceListViewCollection.Sorting = SortOrder.Descending;
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text + sortDnMarker;
                    } else {
                        DeviceListViewCollection.Sorting = SortOrder.Ascending;
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text + sortUpMarker;
                    }
                }
                // Use our IComparer
                DeviceListViewCollection.ListViewItemSorter = new ListViewItemComparer(e.Column, DeviceListViewCollection.Sorting);
                // Sort the list items.
                DeviceListViewCollection.Sort();
                // Restore the graphics of the listview.
                DrawingControl.ResumeDrawing(DeviceListViewCollection);
                Dbg.DebugTrace("DeviceListViewCollection.ResumeLayout()");
            }
        }

        /// <summary>
        /// Returns the field's list itself, so a caller sees, and can change, the same instance the
        /// form holds.
        /// </summary>
        public List<iAPIDevice> GetDevicesToUpdate() {
            return devicesToUpdated;
        }

        /// <summary>
        /// Wraps each device in devicesList as an iAPIDevice, records which version families are
        /// present, and adds or refreshes the device's row. The version flags are only ever set to
        /// true here and are never cleared.
        /// </summary>
        public void AddNewDeviceToViewList() {
            // This separate first pass sets the iAPI2 flag as soon as one iAPI2 device is seen,
            // before any rows are built.
            foreach (Device d in devicesList) {
                if (d.IAPIVersion == IAPIType.iAPI2) {
                    isIAPI2DeviceFoundInTheDeviceList = true;
                    break;
                }
            }
            foreach (Device dev in devicesList) {
                iAPIDevice iDev = new iAPIDevice(dev);

                if (!areThereAnyIAPI3_3Devices) {
                    if (iDev.SpecificIAPIVer == SpecificIAPIVersion.Version3_3) {
                        areThereAnyIAPI3_3Devices = true;
                    }
                }

                if (!areThereAnyIAPI3AndIAPI2Devices) {
                    if (iDev.SpecificIAPIVer == SpecificIAPIVersion.Version3 || iDev.SpecificIAPIVer == SpecificIAPIVersion.Version2) {
                        areThereAnyIAPI3AndIAPI2Devices = true;
                    }
                }
                //Validate IPAddress
                ValidateIPAddress(iDev);
                System.Diagnostics.Trace.WriteLine("New Device Added: " + iDev.IPAddress + " - " +
                    iDev.CredentialsType.ToString() + " - ForceHttpProtocol: " + iDev.ForceHttpProtocol.ToString());

                // The device is added to iAPIDevices before its row exists, so the collection and
                // the list stay in the same order.
                iAPIDevices.Add(iDev);

                // Add on the  Form.Thread;  (if this throws, try switching to - this.Invoke(new System.Action(delegate ... )
                if (iDev != null) {
                    try {
                        // Invoke runs the row update on the form's thread and waits for it. If
                        // Invoke throws, the exception is traced and the row is added on the
                        // calling thread instead.
                        this.Invoke(new System.Action(() => {
                            AddDeviceToListView(iDev);
                            // Setting isGroupCreated after the first add means AddDeviceToListView
                            // builds the group tables only while the flag is still false.
                            isGroupCreated = true;
                        }));
                    } catch (Exception ex) {
                        System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
                        AddDeviceToListView(iDev);
                        isGroupCreated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the row whose tag matches the device's UrnUuid, or creates one. Either way the
        /// text colour is then set from the row's group.
        /// </summary>
        private void AddDeviceToListView(iAPIDevice dev) {
            if (dev == null) {
                Dbg.ErrorTrace("ArgumentNullException: dev");
                return;
            }

            System.Windows.Forms.ListViewItem item = FindListViewItem(dev.UrnUuid);
            String deviceName = string.Empty;

            if (!string.IsNullOrEmpty(dev.DeviceName)) {
                deviceName = dev.DeviceName;
            }

            // For IAPI devices the name falls back from DeviceName to FriendlyName to HostName.
            // Other devices show DeviceName or an empty name.
            if (dev.DeviceType == DeviceType.IAPI) {
                if (!string.IsNullOrEmpty(dev.DeviceName)) {
                    deviceName = dev.DeviceName;
                } else if (!string.IsNullOrEmpty(dev.FriendlyName)) {
                    deviceName = dev.FriendlyName;
                } else if (!string.IsNullOrEmpty(dev.HostName)) {
                    deviceName = dev.HostName;
                }
            }
            if (item != null) {
                int image = GetImageIndex(dev);
                string address = ShortIPAddress(dev.IPAddress);
                string tooltip = GetTooltip(dev);

                // On an existing row, each of the name, address, image and tooltip is written only
                // when it differs from what is shown. SetGroups isn't called on this path, so the
                // tooltip comes from GetTooltip.
                if (string.Compare(item.SubItems[1].Text, deviceName) != 0) {
                    item.SubItems[1].Text = deviceName;
                }
                if (string.Compare(item.SubItems[2].Text, address) != 0) {
                    item.SubItems[2].Text = address;
                }
                if (item.ImageIndex != image) {
                    item.ImageIndex = image;
                }
                if (string.Compare(item.ToolTipText, tooltip) != 0) {
                    item.ToolTipText = tooltip;
                }
            } else {
                item = new ListViewItem();
                item.ImageIndex = GetImageIndex(dev);
                // Subitem 0 is the item's own text, left empty, so the name and address are
                // inserted at positions 1 and 2, which the update path above reads back.
                item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, deviceName));
                item.SubItems.Insert(2, new ListViewItem.ListViewSubItem(item, ShortIPAddress(dev.IPAddress)));
                // The tag holds the UrnUuid that FindListViewItem matches against, ignoring case,
                // when this device is reported again.
                item.Tag = dev.UrnUuid;
                item.ToolTipText = GetTooltip(dev);
                // Add the item. (We have to do this before setting ForeColor to avoid InvalidArgument)
                DeviceListViewCollection.Items.Add(item);

                if (!isGroupCreated) {
                    // One table is built per column, each mapping the supported and unsupported
                    // headers to their ListViewGroup objects; SetGroups reads them by column
                    // index.
                    groupTables = new Hashtable[DeviceListViewCollection.Columns.Count];
                    for (int col = 0; col < DeviceListViewCollection.Columns.Count; col++) {
                        groupTables[col] = CreateGroupsTable(col);
                    }
                }

                // Set list groups.
                SetGroups(0, dev, item);
            }

            // Set font color.
            SetListViewItemColor(item, dev);
        }

        private int GetImageIndex(iAPIDevice dev) {
            return GetStatusImageIndex(dev);
        }

        /// <summary>
        /// Get appropriate list view item image for the device status.
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        private int GetStatusImageIndex(iAPIDevice dev) {
            // StrongIcon is the result for any IconsType not listed below. UnknownIcon is shown
            // with the NoCredentialsRequired image.
            int imageIndex = (int)iAPIImages.StrongIcon;
            switch (dev.IconsType) {
                case IconsType.DefaultIcon:
                    imageIndex = (int)iAPIImages.DefaultIcon;
                    break;
                case IconsType.StrongIcon:
                    imageIndex = (int)iAPIImages.StrongIcon;
                    break;
                case IconsType.WeakIcon:
                    imageIndex = (int)iAPIImages.WeakIcon;
                    break;
                case IconsType.UnknownIcon:
                    imageIndex = (int)iAPIImages.NoCredentialsRequired;
                    break;
            }
            return imageIndex;
        }

        /// <summary>
        /// Returns the first row whose tag, in upper case, equals the given id in upper case, or
        /// null. A null or empty id throws inside the try, and that exception is traced and turned
        /// into a null result, so the caller then creates a new row.
        /// </summary>
        private ListViewItem FindListViewItem(string urnuuid) {
            try {
                if (string.IsNullOrEmpty(urnuuid)) {
                    throw new ArgumentNullException("urnuuid");
                }
                urnuuid = urnuuid.ToUpperInvariant();
                for (int i = 0; i < DeviceListViewCollection.Items.Count; i++) {
                    string item = DeviceListViewCollection.Items[i].Tag.ToString().ToUpperInvariant();
                    if (item != null) {
                        if (item.Equals(urnuuid)) {
                            return DeviceListViewCollection.Items[i];
                        }
                    }
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("Exception error: " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// this.ListViewItem.ForeColor will change based on the group the device belongs to.
        /// Devices in the unsupported group "appear" grayed-out.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="device"></param>
        private void SetListViewItemColor(ListViewItem item, iAPIDevice device) {
            // The colour depends only on the group header: rows in the supported group are black,
            // and rows in any other group are gray.
            if (device != null && item != null) {
                Color selectableColor = Color.Black;
                Color disabledColor = Color.Gray;

                if (item.Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED)) {
                    item.ForeColor = selectableColor;
                } else {
                    item.ForeColor = disabledColor;
                }
            }
        }

        /// <summary>
        /// Builds the device tooltip. Details view shows the status text; other views show name, IP
        /// address and model lines. A foreign-subnet line is put first, and note and password lines
        /// are added at the end.
        /// </summary>
        private string GetTooltip(iAPIDevice dev) {
            string tooltip = "";

            if (dev == null) {
                return Properties.Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
            }
            if (DeviceListViewCollection.View == System.Windows.Forms.View.Details) {
                tooltip = GetStatusTooltip(dev); ;
            } else {
                tooltip += String.Format(Properties.Resources.TOOLTIP_NAME_FORMAT, dev.DeviceName) + Environment.NewLine;
                tooltip += String.Format(Properties.Resources.TOOLTIP_IP_ADDRESS_FORMAT, dev.IPAddress) + Environment.NewLine;
                tooltip += String.Format(Properties.Resources.TOOLTIP_MODEL_FORMAT, dev.Model);
            }

            // The note is appended when DiscoveryHelper.IsRalraViaDevice returns false for the
            // device's UrnUuid.
            if (!DiscoveryHelper.IsRalraViaDevice(dev.UrnUuid)) {
                tooltip += Environment.NewLine + Properties.Resources.TOOLTIP_NOT_CALRANIA;
            }
            if (!dev.IsVisibleFromNic) {
                tooltip = Properties.Resources.TOOLTIP_IP_FOREIGN_SUBNET + Environment.NewLine + tooltip;
            }
            tooltip += Environment.NewLine;
            // The last four characters of the IconsType name are cut off, so "StrongIcon" shows as
            // "Strong" and "WeakIcon" as "Weak".
            tooltip += Properties.Resources.ICONS_TOOLTIP_PASSWORD + " " + dev.IconsType.ToString().Substring(0, dev.IconsType.ToString().Length - 4);

            // Resource strings can contain the two characters backslash and t, and these are
            // turned into real tab characters here.
            return tooltip.Replace("\\t", "\t");
        }

        /// <summary>
        /// Maps the device status to a tooltip. Both conflict states share one text, and a status
        /// not listed gives an empty string.
        /// </summary>
        private string GetStatusTooltip(iAPIDevice dev) {
            string text = "";

            if (dev == null) {
                return Properties.Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
            }
            switch (dev.CurrentStatus) {
                case DeviceStatus.DeviceConflict:
                case DeviceStatus.WsDiscoveryConflict:
                    text = Properties.Resources.LIST_TOOLTIP_CONFLICTED;
                    break;
                case DeviceStatus.Offline:
                    text = Properties.Resources.LIST_TOOLTIP_OFFLINE;
                    break;
                case DeviceStatus.UpgradingFirmware:
                    text = Properties.Resources.LIST_TOOLTIP_UPGRADING_FIRMWARE;
                    break;
                case DeviceStatus.Online:
                    // An Online device that wasn't found on the latest search is reported as not
                    // found. One that was found shows a different text depending on whether its
                    // SecurityType is None.
                    if (dev.FoundOnLatestSearch) {
                        if (SecurityType.None == dev.SecurityType) {
                            text = Properties.Resources.LIST_TOOLTIP_ONLINE;
                        } else {
                            text = Properties.Resources.LIST_TOOLTIP_ONLINE_SECURITY;
                        }
                    } else {
                        text = Properties.Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
                    }
                    break;
            }
            return text;
        }

        private static string ShortIPAddress(string ipAddress) {
            return NetUtilities.ShortFormIPAddress(ipAddress);
        }

        /// <summary>
        /// Create a table that maps all the possible values that a group header
        /// might have in this column to a ListViewGroup.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private Hashtable CreateGroupsTable(int column) {
            // Every table holds the same two entries, keyed by the supported and unsupported
            // header strings, and each table has its own new ListViewGroup instances.
            Hashtable table;
            table = new Hashtable {
                {Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED, new ListViewGroup(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED, HorizontalAlignment.Left)},
                {Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED, new ListViewGroup(Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED, HorizontalAlignment.Left)}
            };
            return table;
        }

        /// <summary>
        /// Replaces the list's groups with those of the given column's table, sorted by the current
        /// sort order, and then puts the item into one of them. Both iAPI3 and iAPI2 count as
        /// supported; every other version, including values not listed, counts as unsupported.
        /// </summary>
        private void SetGroups(int column, iAPIDevice dev, ListViewItem item) {
            DeviceListViewCollection.Groups.Clear();

            Hashtable table = groupTables[column];
            ListViewGroup[] groups = new ListViewGroup[table.Count];
            table.Values.CopyTo(groups, 0);
            Array.Sort(groups, new ListViewGroupSorter(DeviceListViewCollection.Sorting));
            DeviceListViewCollection.Groups.AddRange(groups);
            switch (dev.IAPIVersion) {
                case IAPIType.iAPI3:
                    item.Group = (ListViewGroup)table[Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED];
                    break;
                case IAPIType.iAPI2:
                    item.Group = (ListViewGroup)table[Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED];
                    break;
                case IAPIType.Unknown:
                    item.Group = (ListViewGroup)table[Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED];
                    break;
                case IAPIType.UnSupported:
                    item.Group = (ListViewGroup)table[Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED];
                    break;
                default:
                    Dbg.WarningTrace("really unexpected iAPIVersion value: {0} in {1}", dev.IAPIVersion, dev);
                    item.Group = (ListViewGroup)table[Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED];
                    break;
            }

            // Comparing by reference works because item.Group was just taken from this same table.
            if ((ListViewGroup)table[Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED] == item.Group) {
                item.ToolTipText = string.Format(Properties.Resources.BULK_CONFIGURATION_UNSUPPORTED_GROUP_TOOLTIP, Environment.NewLine);
            }
        }

        /// <summary>
        /// Returns the chosen file path, or null when the dialog is cancelled, returns a blank
        /// name, or throws.
        /// </summary>
        private string ShowBrowseDialog() {
            string filePath = string.Empty;

            try {
                DialogResult result = openFileDialog.ShowDialog();

                if (result == DialogResult.OK) {
                    filePath = openFileDialog.FileName;
                } else if (result == DialogResult.Cancel) {
                    filePath = string.Empty;
                }
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("[ShowBrowseDialog] Exception Error: " + ex.ToString());
            }

            if (string.IsNullOrWhiteSpace(filePath)) {
                return null;
            } else {
                return filePath;
            }
        }

        /// <summary>
        /// With isEdit false, the file box shows only the file name, the full path is kept in
        /// acFilePath, and cancelling clears both. With isEdit true, the selected row and its tag
        /// get the file name, and cancelling leaves the row and acFilePath as they were.
        /// </summary>
        private void Browse(bool isEdit) {
            string filePath = ShowBrowseDialog();
            if (!string.IsNullOrEmpty(filePath)) {
                if (!isEdit) {
                    txtBox_FilePath.Text = System.IO.Path.GetFileName(filePath);
                } else {
                    string editedProperty = GetKeyPartFromTag(listView_iAPIcmds.Items[selectedProperty].Tag.ToString());
                    listView_iAPIcmds.Items[selectedProperty].SubItems[1].Text = System.IO.Path.GetFileName(filePath);
                    UpdateTheTagValue(System.IO.Path.GetFileName(filePath));
                    iAPITemplateHasChanged = true;
                }
                acFilePath = filePath;
            } else {
                if (!isEdit) {
                    txtBox_FilePath.Text = string.Empty;
                    acFilePath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Removes the selected command rows. Rows that belong to a linked group remove the whole
        /// group after one confirmation, and other rows are removed directly. Afterwards a nearby
        /// row is reselected, duplicates are removed, and the GUI is reset.
        /// </summary>
        private void RemoveProperty() {
            int lastIndex = 0;
            bool isPrevStreamFound = false;
            bool isPrevMotionFound = false;
            bool isPrevTrickleStrgFound = false;
            bool isPrevEnhancedSecurityFound = false;
            bool isStreamPropertyFound = false;
            bool isTrickleStorPropertyFound = false;
            bool isEnhancedSecurityFound = false;
            bool isMotionDetectionFound = false;
            string msgDescription = "";

            try {
                if (listView_iAPIcmds.SelectedItems.Count > 0) {
                    // This first pass looks at every row, not just the selected ones, to learn
                    // which groups exist. Enhanced security counts only when its value is
                    // "Enabled", and motion detection counts only for the five exact tags listed.
                    foreach (ListViewItem item in listView_iAPIcmds.Items) {
                        if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Stream")) {
                            isStreamPropertyFound = true;
                        } else if (GetKeyPartFromTag(item.Tag.ToString()).Contains("TrickleStor")) {
                            isTrickleStorPropertyFound = true;
                        } else if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Enhanced Security") &&
                            GetValuePartFromTag(item.Tag.ToString()) == "Enabled") {
                            isEnhancedSecurityFound = true;
                        } else if (item.Tag.ToString().Equals("Motion Detection=Action Event: Record") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: SMTP") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: FTP") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: CIFS") ||
                            item.Tag.ToString().Equals("Motion Detection=Enabled")) {
                            isMotionDetectionFound = true;
                        }
                    }
                    // lastIndex is taken before each removal, so after the loop it holds the
                    // position that the last handled selected row had at that time.
                    foreach (ListViewItem item in listView_iAPIcmds.SelectedItems) {
                        lastIndex = listView_iAPIcmds.Items.IndexOf(item);
                        bool itemFound = false;
                        bool isStreamItem = false;
                        bool isTrickleStorItem = false;
                        bool isSecurityItem = false;
                        bool isMotionItem = false;
                        if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Stream")) {
                            itemFound = true;
                            isStreamItem = true;
                        } else if (GetKeyPartFromTag(item.Tag.ToString()).Contains("TrickleStor")) {
                            itemFound = true;
                            isTrickleStorItem = true;
                        } else if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Enhanced Security") ||
                            GetKeyPartFromTag(item.Tag.ToString()).Contains("Admin Username") ||
                            GetKeyPartFromTag(item.Tag.ToString()).Contains("Admin Password")) {
                            itemFound = true;
                            isSecurityItem = true;
                        } else if (item.Tag.ToString().Equals("Motion Detection=Action Event: Record") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: SMTP") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: FTP") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: CIFS") ||
                            item.Tag.ToString().Equals("Motion Detection=Enabled")) {
                            itemFound = true;
                            isMotionItem = true;
                        }
                        if (itemFound) {
                            if ((isEnhancedSecurityFound || isMotionDetectionFound || isStreamPropertyFound || isTrickleStorPropertyFound)) {
                                // For a motion or stream row, motion detection takes priority, and
                                // removing it also removes every stream setting.
                                if (isMotionDetectionFound && (isMotionItem || isStreamItem)) {
                                    // The isPrev flags make each group's confirmation appear at
                                    // most once per call, even when several of its rows are
                                    // selected.
                                    if (!isPrevMotionFound) {
                                        msgDescription = string.Format(Properties.Resources.MESSAGE_DELETE_MOTION_STREAM_PROPERTIES_TEXT, item.Text.ToString());
                                        removeMotionDetectionGroupSettings(msgDescription);
                                        isPrevMotionFound = true;
                                    }
                                } else {
                                    if (isStreamItem && isStreamPropertyFound) {
                                        if (!isPrevStreamFound) {
                                            msgDescription = string.Format(Properties.Resources.MESSAGE_DELETE_STREAM_PROPERTIES_TEXT, item.Text.ToString());
                                            removeStreamConfigurationGroupSettings(msgDescription, true);
                                            isPrevStreamFound = true;
                                        }
                                    } else if (isTrickleStorItem && isTrickleStorPropertyFound) {
                                        if (!isPrevTrickleStrgFound) {
                                            msgDescription = string.Format(Properties.Resources.MESSAGE_DELETE_TRICKLESTOR_PROPERTIES_TEXT, item.Text.ToString());
                                            removeTrickleStorGroupSettings(msgDescription);
                                            isPrevTrickleStrgFound = true;
                                        }
                                    } else if (isSecurityItem && isEnhancedSecurityFound) {
                                        if (!isPrevEnhancedSecurityFound) {
                                            msgDescription = string.Format(Properties.Resources.MESSAGE_DELETE_ENHANCED_SECURITY_PROPERTIES_DESCRIPTION, item.Text.ToString());
                                            removeEnhancedSecurityGroupSettings(msgDescription);
                                            isPrevEnhancedSecurityFound = true;
                                        }
                                    } else {
                                        item.Remove();
                                        iAPITemplateHasChanged = true;
                                    }
                                }
                            } else {
                                item.Remove();
                                iAPITemplateHasChanged = true;
                            }
                        } else {
                            item.Remove();
                            iAPITemplateHasChanged = true;
                        }
                    }
                    // Reselects a row near the last removed one. For example, removing row 4 of 5
                    // leaves 4 rows, and lastIndex equals the count, so row 3 is selected.
                    // Removing row 1 of 5 selects the new row 1. A larger lastIndex, which can
                    // follow a group removal, selects the last row.
                    if (listView_iAPIcmds.Items.Count > 0) {
                        if ((lastIndex) != (listView_iAPIcmds.Items.Count)) {
                            if ((lastIndex) > (listView_iAPIcmds.Items.Count)) {
                                listView_iAPIcmds.Focus();
                                listView_iAPIcmds.Items[listView_iAPIcmds.Items.Count - 1].Selected = true;
                            } else {
                                listView_iAPIcmds.Focus();
                                listView_iAPIcmds.Items[lastIndex].Selected = true;
                            }
                        } else {
                            listView_iAPIcmds.Focus();
                            listView_iAPIcmds.Items[lastIndex - 1].Selected = true;
                        }
                    }
                    RemoveDuplicateCMDS();
                } else {
                    MessageBox.Show(Properties.Resources.MESSAGE_SELECT_ITEM_TO_DELETE_DESCRIPTION,
                                    Properties.Resources.MESSAGE_SELECT_ITEM_TO_DELETE_TITLE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs whether or not anything was selected, including after the error message.
                SetDefaultGUI(true);
            } catch (Exception ex) {
                Trace.WriteLine("Exception Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Removes every row whose key contains "Stream", asking first only when
        /// isWarningMessageRequired is true. Before each row is removed, its key and value are
        /// passed to SaveStreamProperties.
        /// </summary>
        private void removeStreamConfigurationGroupSettings(string msgDescription, bool isWarningMessageRequired) {
            bool deleteSettings = false;
            if (isWarningMessageRequired) {
                if (MessageBox.Show(msgDescription, Properties.Resources.MESSAGE_BULK_CONFIGURATION_WARNING_TITLE,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
                    deleteSettings = true;
                }
            } else {
                deleteSettings = true;
            }
            if (deleteSettings) {
                foreach (ListViewItem item in listView_iAPIcmds.Items) {
                    if (GetKeyPartFromTag(item.Tag.ToString()).Contains("Stream")) {
                        SaveStreamProperties(GetKeyPartFromTag(item.Tag.ToString()), GetValuePartFromTag(item.Tag.ToString()));
                        // The "Stream Configuration" row's value is kept in previousStreamNumber
                        // before the row goes.
                        if (GetKeyPartFromTag(item.Tag.ToString()).Equals("Stream Configuration")) {
                            previousStreamNumber = GetValuePartFromTag(item.Tag.ToString());
                        }
                        item.Remove();
                    }
                }
                iAPITemplateHasChanged = true;
            }
        }

        /// <summary>
        /// After one confirmation, removes all stream rows without asking again, then removes the
        /// five exact motion detection rows. Answering No removes nothing.
        /// </summary>
        private void removeMotionDetectionGroupSettings(string msgDescription) {
            if (MessageBox.Show(msgDescription, Properties.Resources.MESSAGE_BULK_CONFIGURATION_WARNING_TITLE,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
                removeStreamConfigurationGroupSettings("", false);
                foreach (ListViewItem item in listView_iAPIcmds.Items) {
                    if (item.Tag.ToString().Equals("Motion Detection=Action Event: Record") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: SMTP") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: FTP") ||
                            item.Tag.ToString().Equals("Motion Detection=Action Event: CIFS") ||
                            item.Tag.ToString().Equals("Motion Detection=Enabled")) {
                        item.Remove();
                    }
                }
                iAPITemplateHasChanged = true;
            }
        }

        /// <summary>
        /// After one confirmation, removes every row whose key contains "TrickleStor".
        /// </summary>
        private void removeTrickleStorGroupSettings(string msgDescription) {
            if (MessageBox.Show(msgDescription, Properties.Resources.MESSAGE_BULK_CONFIGURATION_WARNING_TITLE,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
                foreach (ListViewItem item in listView_iAPIcmds.Items) {
                    if (GetKeyPartFromTag(item.Tag.ToString()).Contains("TrickleStor")) {
                        item.Remove();
                    }
                }
                iAPITemplateHasChanged = true;
            }
        }

        /// <summary>
        /// The values 0 to 4 serve as image indices, and GetStatusImageIndex returns the first four
        /// of them.
        /// </summary>
        enum iAPIImages { StrongIcon = 0, WeakIcon, DefaultIcon, NoCredentialsRequired, FixError };

        #endregion Form Event Methods
    }
}
