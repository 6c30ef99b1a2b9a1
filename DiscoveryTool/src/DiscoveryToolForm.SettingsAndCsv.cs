/*
 * Loads and saves the discovery window's preferences through the application Settings store, and
 * exports the filtered device list as CSV. LoadSettings fills empty settings with defaults and
 * clamps numeric ones into range. It decrypts the stored password only when a stored check value
 * decrypts to the expected string. It rebuilds the remembered NIC list against the NICs present
 * now, and ValidateLoadedSubnets narrows that list further. SaveSettings writes the same values
 * back in the forms LoadSettings reads. SaveDevices picks a path and SaveDevicesToCsv writes
 * BuildCsv's text, where every header and field passes through QuoteIfNeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;

using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;

using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    public partial class DiscoveryToolForm : Form
    {
        #region Configure DateTime

        /// <summary>
        /// Opens the NTP/date-time dialog for the currently selected devices, passing the master
        /// credentials from DeviceControl. The device queue is paused for the whole operation so
        /// background processing does not run while the modal dialog is open.
        /// </summary>
        private void ConfigureDateTime()
        {
            try
            {
                deviceControl.PauseQueueProcessing();
                var targets = GetSelectedDevices();
                // With no selection the dialog is skipped, but the finally block still restarts
                // the queue, so every pause here is matched by a restart.
                if (0 < targets.Count)
                {
                    var ntpForm = new NTPServerForm(targets, DeviceControl.MasterUsername, DeviceControl.MasterPassword);
                    ntpForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "configuring date/time");
            }
            finally
            {
                // Runs on success, on an empty selection and after a reported exception alike, so
                // the queue never stays paused after this method.
                deviceControl.RestartQueueProcessing(true);
            }
        }

        #endregion

        /// <summary>
        /// Copies the current in-memory state (credentials, filters, protocol choices, HTTP mode,
        /// NIC list, column widths) into Settings.Default and persists it. A failure of the final
        /// Save is logged on its own; any earlier exception is reported as a settings-save error.
        /// </summary>
        void SaveSettings()
        {
            try
            {
                // Encrypt the password, if any is present
                var encryptedPassword = "";
                // An empty or null password is stored as an empty string rather than encrypted,
                // and LoadSettings treats an empty stored password as "no password".
                if (!string.IsNullOrEmpty(deviceData.Password))
                {
                    encryptedPassword = EncryptionHelper.Encrypt(deviceData.Password);
                }

                Settings.Default.Username = deviceData.Username;
                Settings.Default.Password = encryptedPassword;

                // Stores the encrypted check value that LoadSettings decrypts and compares with
                // encrypterDoubleCheck before it trusts the stored password.
                Settings.Default.ConfirmPassword = EncryptionHelper.Encrypt(encrypterDoubleCheck);

                Settings.Default.Filter = ShowFilterMenu;
                Settings.Default.NicGroup = nicGroupFilter;

                Settings.Default.PreferIPv6 = Devices.PreferIPv6;
                Settings.Default.PreferONVIF = Devices.PreferOnvif;

                Settings.Default.ForceCGI = string.Join(",", Devices.ForceCgiList);
				// Maps the HTTP mode to the integer LoadSettings reads back: Http to 0, Https to
				// 1, HttpsIfPossible to 2. Any other mode leaves the stored value unchanged.
				if (DeviceControl.HttpMethodType.Http == DeviceControl.HttpMethod)
				{
	                Settings.Default.httpMethod = 0;
				}
				else if (DeviceControl.HttpMethodType.Https == DeviceControl.HttpMethod)
				{
					Settings.Default.httpMethod = 1;
				}
				else if (DeviceControl.HttpMethodType.HttpsIfPossible == DeviceControl.HttpMethod)
				{
					Settings.Default.httpMethod = 2;
				}

                var oldStyle = string.Join(", ", deviceData.selectedSubNets);
                // Only the indexed form is stored. The plain joined form is built solely for the
                // trace lines below.
                var newStyle = string.Join(", ", NetUtilities.IPAddressListAsIndexedList(deviceData.selectedSubNets));
                Settings.Default.SearchSubnets = newStyle;
                Dbg.DebugTrace("There are {0} remembered NIC{1}", deviceData.selectedSubNets.Count, 1 == deviceData.selectedSubNets.Count ? "" : "s");
                Dbg.DebugTrace("oldStyle = {0}", oldStyle);
                Dbg.DebugTrace("newStyle = {0}", newStyle);

                Settings.Default.GroupByProtocol = GroupsEnabled;

                // Builds "ONVIF", "CGI", "ONVIF+CGI" or an empty string. For example, with
                // SearchOnvif true and SearchCgi true the value is "ONVIF" plus "+" plus "CGI".
                // With both false it is empty, and LoadSettings then replaces it with "ONVIF".
                var searchProtocol = Devices.SearchOnvif ? "ONVIF" : "";
                if (!string.IsNullOrEmpty(searchProtocol) && SearchCgi)
                {
                    searchProtocol += "+";
                }

                searchProtocol += SearchCgi ? "CGI" : "";
                Settings.Default.SearchProtocol = searchProtocol;

                // Save the widths of all of the columns in the devices list 
                var windowDisplayConfigurationSettings = new string[devicesListView.Columns.Count];
                // Each column's width becomes one comma-separated entry in column order, e.g.
                // three columns of 120, 80 and 200 pixels give "120,80,200". LoadSettings reads
                // the entries back by the same index.
                for (int i = 0; i < devicesListView.Columns.Count; i++)
                {
                    windowDisplayConfigurationSettings[i] = devicesListView.Columns[i].Width.ToString();
                }
                Settings.Default.WindowDisplayConfigurationSettings = string.Join(",", windowDisplayConfigurationSettings);

                // Finally, save settings --- or try and fail.
                try
                {
                    Dbg.DebugTrace("calling: Properties.Settings.Default.Save");
                    // Wrapped on its own so a failed write is logged through Dbg instead of being
                    // reported as a general settings-save failure.
                    Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "Properties.Settings.Default.Save");
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while saving settings to disk");
            }
        }

        /// <summary>
        /// Reads Settings.Default into the form and device state. It defaults empty strings, clamps
        /// numbers, verifies and decrypts the password, and restores HTTP mode, column widths, the
        /// CGI list and the NIC selection. It returns true only when at least one remembered or
        /// available NIC survives both the local filtering and ValidateLoadedSubnets. An exception
        /// skips the rest of the load and leaves the return value as it stood at that point.
        /// </summary>
        private bool LoadSettings()
        {
            // Despite its name, this flag marks any setting that changed during loading; the
            // finally block saves to disk only when it is true.
            var rememberedNicsChanged
                = false;

            // Stays false unless the NIC selection step completes with a non-empty list, so an
            // exception before that point makes the method return false.
            var cleanSlate
                = false;
            try
            {
                //
                // Credentials don't require any manipulation besides getting the
                // Right Value In There.
                //
                if (string.IsNullOrEmpty(Settings.Default.Username))
                {
                    // Each empty string setting is replaced with its default and flagged, so the
                    // defaults are written back to disk once in the finally block.
                    rememberedNicsChanged = true;
                    Settings.Default.Username = string.Empty;
                }

                if (string.IsNullOrEmpty(Settings.Default.Password))
                {
                    rememberedNicsChanged = true;
                    Settings.Default.Password = string.Empty;
                }

                if (string.IsNullOrEmpty(Settings.Default.NicGroup))
                {
                    rememberedNicsChanged = true;
                    Settings.Default.NicGroup = "IPv4+IPv6";
                }

                if (string.IsNullOrEmpty(Settings.Default.ForceCGI))
                {
                    rememberedNicsChanged = true;
                    Settings.Default.ForceCGI = "ADCi400";
                }

                if (string.IsNullOrEmpty(Settings.Default.SearchSubnets))
                {
                    rememberedNicsChanged = true;
                    Settings.Default.SearchSubnets = string.Empty;
                }

                if (string.IsNullOrEmpty(Settings.Default.WindowDisplayConfigurationSettings))
                {
                    rememberedNicsChanged = true;
                    Settings.Default.WindowDisplayConfigurationSettings = DefaultWindowDisplayConfigurationSettings;
                }

                if (string.IsNullOrEmpty(Settings.Default.SearchProtocol))
                {
                    rememberedNicsChanged = true;
                    Settings.Default.SearchProtocol = "ONVIF";
                }
                // Clamps to 1..10 and flags only when clamping changes the value, e.g. 0 becomes 1
                // and 15 becomes 10, while 5 is left alone and unflagged.
                if (Settings.Default.GetSnapshotTimeoutSeconds != Math.Min(10, Math.Max(1, Settings.Default.GetSnapshotTimeoutSeconds)))
                {
                    // This one doesn't strictly require a rewrite to the disk.
                    // Yet, there's no point in doing it twice.
                    rememberedNicsChanged = true;
                    Settings.Default.GetSnapshotTimeoutSeconds = Math.Min(10, Math.Max(1, Settings.Default.GetSnapshotTimeoutSeconds));
                }

                if (Settings.Default.ScanportListenSeconds
                        != Math.Min(10, Math.Max(1, Settings.Default.ScanportListenSeconds)))
                {
                    // This one doesn't strictly require a rewrite to the disk.
                    // Yet, there's no point in doing it twice.
                    rememberedNicsChanged = true;
                    Settings.Default.ScanportListenSeconds
                        = Math.Min(10, Math.Max(1, Settings.Default.ScanportListenSeconds));
                }

                // This clamp keeps 4..256, but the later unconditional clamp narrows the same
                // setting to 4..64. For example, 100 passes this check unchanged and then becomes
                // 64.
                if (Settings.Default.MaxQueryThreads
                        != Math.Min(256u, Math.Max(4u, Settings.Default.MaxQueryThreads)))
                {
                    // This one doesn't strictly require a rewrite to the disk.
                    // Yet, there's no point in doing it twice.
                    rememberedNicsChanged = true;
                    Settings.Default.MaxQueryThreads
                        = Math.Min(256u, Math.Max(4u, Settings.Default.MaxQueryThreads));
                }

                //
                // These first 4 probably don't require a rewrite of the
                // settings.  So, but them behind this one.
                //
                rememberedNicsChanged = true;
                // The flag was just set unconditionally, so from here on the finally block always
                // saves. Ranges: SearchTTL 1..255, DisplayUpdateSeconds 1..30, MaxQueryThreads
                // 4..64, BackgroundProbePaceMinutes 5..60.
                Settings.Default.SearchTTL = Math.Min(255, Math.Max(1, Settings.Default.SearchTTL));
                Settings.Default.DisplayUpdateSeconds = Math.Min(30, Math.Max(1, Settings.Default.DisplayUpdateSeconds));
                Settings.Default.MaxQueryThreads = Math.Min(64u, Math.Max(4u, Settings.Default.MaxQueryThreads));
                Settings.Default.BackgroundProbePaceMinutes = Math.Min(60, Math.Max(5, Settings.Default.BackgroundProbePaceMinutes));

                // The username is copied to deviceData before the password check below; clearing
                // Settings.Default.Username there does not change this copy.
                deviceData.Username = Settings.Default.Username;

                var decryptedPassword = string.Empty;

                var encryptedPassword = Settings.Default.Password;
                // An empty stored password skips decryption entirely and leaves
                // deviceData.Password empty.
                if (!string.IsNullOrEmpty(encryptedPassword))
                {
                    var checkEncrypter
                        = EncryptionHelper.Decrypt(Settings.Default.ConfirmPassword);
                    // The stored confirm value must decrypt to exactly encrypterDoubleCheck
                    // (ordinal-culture Compare returning 0). Only then is the stored password
                    // decrypted.
                    if (0 == string.Compare(checkEncrypter, encrypterDoubleCheck))
                    {
                        // Decrypt the password
                        decryptedPassword = EncryptionHelper.Decrypt(encryptedPassword);
                    }
                    else
                    {
                        // This is not the same user that wrote this record!
                        // Probably worthy of a warning log entry...
                        Dbg.ErrorTrace("Password decryption failed!  Not really the same user!");
                        // On a mismatch the stored credentials are wiped, a fresh check value is
                        // written, and the settings are saved at once so the next load passes the
                        // check with empty credentials.
                        decryptedPassword = string.Empty;
                        Settings.Default.Username = string.Empty;
                        Settings.Default.Password = string.Empty;
                        Settings.Default.ConfirmPassword = EncryptionHelper.Encrypt(encrypterDoubleCheck);
                        try
                        {
                            Settings.Default.Save();
                        }
                        catch (Exception ex)
                        {
                            Dbg.ReportException(ex, "Properties.Settings.Default.Save");
                        }
                    }
                }
				
				// Reverses SaveSettings' mapping: 0 is Http, 1 is Https, 2 is HttpsIfPossible. Any
				// other number leaves DeviceControl.HttpMethod as it was.
				if (0 == Settings.Default.httpMethod)
				{
					DeviceControl.HttpMethod = DeviceControl.HttpMethodType.Http;
				}
				else if (1 == Settings.Default.httpMethod)
				{
					DeviceControl.HttpMethod = DeviceControl.HttpMethodType.Https;
				}
				else if (2 == Settings.Default.httpMethod)
				{
					DeviceControl.HttpMethod = DeviceControl.HttpMethodType.HttpsIfPossible;
				}

                deviceData.Password = decryptedPassword;
                ShowFilterMenu = Settings.Default.Filter;
                nicGroupFilter = Settings.Default.NicGroup;
                Devices.PreferIPv6 = Settings.Default.PreferIPv6;
                Devices.PreferOnvif = Settings.Default.PreferONVIF;

                // Window configuration settings
                var windowDisplayConfigurationSettings = new string[devicesListView.Columns.Count];

                // Each column reads the entry at its own index, so the stored list must hold at
                // least as many entries as there are columns. A shorter list throws at the first
                // missing index, and control jumps to the outer catch, skipping the rest of the
                // load.
                windowDisplayConfigurationSettings = Settings.Default.WindowDisplayConfigurationSettings.ToString().Split(',');

                // Set column widths
                for (int i = 0; i < devicesListView.Columns.Count; i++)
                {
                    devicesListView.Columns[i].Width = Convert.ToInt32(windowDisplayConfigurationSettings[i]);
                }

                // Comma-separated model names. Empty entries are dropped, so "a,,b" yields two
                // items, and the list is exposed read-only.
                Devices.ForceCgiList = new List<string>(
                    Settings.Default.ForceCGI.Split(new char[] { ',' },
                    StringSplitOptions.RemoveEmptyEntries)).AsReadOnly();

                // Splits on both commas and spaces with empties removed, so the ", "-joined form
                // written by SaveSettings splits into one token per entry.
                var rememberedNics = new List<string>(
                    Settings.Default.SearchSubnets.Split(new char[] { ',', ' ' },
                    StringSplitOptions.RemoveEmptyEntries));
                if (DiagnosticHelper.IsAdvancedMode())
                {
                    Dbg.DebugTrace("There are {0} remembered NIC{1}", rememberedNics.Count, 1 == rememberedNics.Count ? "" : "s");
                    for (int i = 0; i < rememberedNics.Count; i++)
                    {
                        Dbg.DebugTrace("Remembered NIC[{0}] = {1}", i, rememberedNics[i]);
                    }
                }

                //
                // Filter out any invalid results
                //
                var goodRememberedNics
                    = new List<string>();
                var allNicInfo
                    = ArpUtilities.AllUsefulNicInfo;
                // Keeps a remembered entry only if it parses as an IP address, is either IPv4 or
                // link-local IPv6, and equals an address of a NIC currently reported by
                // ArpUtilities.AllUsefulNicInfo.
                foreach (var rememberedNic in rememberedNics)
                {
                    IPAddress rememberedNicAddress
                        = NetUtilities.ParseIPAddress(rememberedNic);
                    if (null == rememberedNicAddress)
                    {
                        // Can't even parse it?
                        rememberedNicsChanged = true;
                        continue;
                    }

                    // Non-link-local IPv6 entries are dropped here; link-local IPv6 entries go on
                    // to the same current-NIC check as IPv4.
                    if (NetUtilities.IsIPv6(rememberedNicAddress))
                    {
                        if (!NetUtilities.IsLinkLocal(rememberedNicAddress))
                        {
                            // Non-LinkLocal IPv6 are never valid 
                            rememberedNicsChanged = true;
                            continue;
                        }

                        // Fall through...
                    }

                    // An IPv4 or link-local entry with no matching current NIC is dropped without
                    // flagging; the later string comparison against the stored value catches that
                    // change.
                    if (allNicInfo.Any(X => 0 == NetUtilities.CompareIPAddress(rememberedNicAddress, X.IPAddress)))
                    {
                        goodRememberedNics.Add(rememberedNicAddress.ToString());
                    }
                }

                // If nothing survived, including the case where nothing was stored, every
                // currently usable NIC is selected instead.
                if (0 == goodRememberedNics.Count)
                {
                    // Default to everything usable
                    Dbg.DebugTrace("Zero remembered means all available!");

                    rememberedNicsChanged = true;

                    foreach (var info in allNicInfo)
                    {
                        goodRememberedNics.Add(info.IPAddress.ToString());
                    }
                }

                // force the list to be sorted
                if (1 < goodRememberedNics.Count)
                {
                    // Sorting with CompareIPAddress gives a stable order, so the same set of NICs
                    // produces the same stored string on every load.
                    goodRememberedNics.Sort((A, B) => { return NetUtilities.CompareIPAddress(A, B); });
                }

                deviceData.selectedSubNets = goodRememberedNics;
                // NicRestrictions receives a copy of the selection; ValidateLoadedSubnets replaces
                // both again if it drops entries.
                NetUtilities.NicRestrictions = deviceData.selectedSubNets.ToArray();

                // Did any good values result?
                cleanSlate = 0 < deviceData.selectedSubNets.Count;

                SyslogClient.Instance
                    .Send(SyslogFacility.user, SyslogSeverity.informational,
                        "Selected NIC List: {0}",
                        string.Join(", ", deviceData.selectedSubNets));
                // The indexed form is what gets stored, matching the format SaveSettings writes.
                var remember = string.Join(", ", NetUtilities.IPAddressListAsIndexedList(deviceData.selectedSubNets));

                // Now that we know there are some, can they be used as is?
                if (cleanSlate)
                {
                    // ValidateLoadedSubnets may shrink deviceData.selectedSubNets, and its result
                    // replaces cleanSlate, so an empty validated list makes LoadSettings return
                    // false.
                    cleanSlate = ValidateLoadedSubnets();

                    // If it couldn't fix it up
                    if (goodRememberedNics.Count != deviceData.selectedSubNets.Count)
                    {
                        // Rebuilt only when validation removed entries, so the stored string
                        // reflects the shrunken selection.
                        remember = string.Join(", ", NetUtilities.IPAddressListAsIndexedList(deviceData.selectedSubNets));
                        rememberedNicsChanged = true;
                    }
                }

                if (DiagnosticHelper.IsAdvancedMode())
                {
                    Dbg.DebugTrace("There are {0} chosen NIC{1}", deviceData.selectedSubNets.Count, 1 == deviceData.selectedSubNets.Count ? "" : "s");
                    for (int i = 0; i < deviceData.selectedSubNets.Count; i++)
                    {
                        Dbg.DebugTrace("Chosen NIC[{0}] = {1}", i, deviceData.selectedSubNets[i]);
                    }
                }

                // Compares the raw stored tokens, rejoined with ", ", against the new indexed
                // string. Any difference, whether from dropped, added, reordered or reformatted
                // entries, writes the new string and flags a save.
                if (string.Join(", ", rememberedNics) != remember)
                {
                    Settings.Default.SearchSubnets = remember;
                    rememberedNicsChanged = true;
                }

                // Pushes the form's protocol choices into Devices after the settings above have
                // been loaded.
                Devices.SearchCgi = SearchCgi;
                Devices.SearchOnvif = SearchOnvif;

                GroupsEnabled = Settings.Default.GroupByProtocol;

                //
                // BackgroundProbePaceMinutes
                //
                // This is done unconditionally in this method.
                // It's fairly harmless.
                //
                onvifDiscovery.PacedProbeMinutes = Settings.Default.BackgroundProbePaceMinutes;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while loading settings from disk");
            }
            finally
            {
                // Saves once for all flagged changes, including after an exception in the try
                // block, as long as the flag had already been set.
                if (rememberedNicsChanged)
                {
                    try
                    {
                        Settings.Default.Save();
                    }
                    catch (Exception ex)
                    {
                        Dbg.ReportException(ex, "Properties.Settings.Default.Save");
                    }
                }
            }
            // True means a non-empty, validated NIC selection is in place.
            return cleanSlate;
        }

        /// <summary>
        /// Checks the loaded NIC selection against the networks GetIpNetworksList reports as good,
        /// including link-local ones. It keeps only matching entries, updates deviceData and
        /// NicRestrictions, and returns true if any remain.
        /// </summary>
        private bool ValidateLoadedSubnets()
        {
            var validNetworks = GetIpNetworksList(includeLinkLocal:true, onlyGood:true);

            // With no IPv6 network available, the NIC group is forced to "IPv4" and IPv6
            // preference is turned off, both in memory and in Settings. LoadSettings' finally
            // block then saves these changes.
            if (!validNetworks.Any(X => NetUtilities.IsIPv6(X)))
            {
                // IPv4 only NIC(s)

                nicGroupFilter = Settings.Default.NicGroup = "IPv4";

                Devices.PreferIPv6
                    = Settings.Default.PreferIPv6
                    = false;
            }

            var validatedNetworks
                = new List<string>();

            // Matching uses CompareIPAddress, so two spellings of the same address count as equal;
            // the original order of the selection is kept.
            foreach (var network in deviceData.selectedSubNets)
            {
                if (validNetworks.Any(X => 0 == NetUtilities.CompareIPAddress(X, network)))
                {
                    validatedNetworks.Add(network);
                }
            }

            deviceData.selectedSubNets = validatedNetworks;
            NetUtilities.NicRestrictions = deviceData.selectedSubNets.ToArray();

            return 0 < validatedNetworks.Count;
        }

        /// <summary>
        /// Chooses the no-device, single-device or count-formatted message from the number of list
        /// items and shows it in the status strip. Calls from other threads are marshalled to the
        /// UI thread first.
        /// </summary>
        private void UpdateStatusStrip()
        {
            if (this.InvokeRequired)
            {
                Dbg.WarningTrace("() Invoking (not in GUI thread; make it so)");
                // Invoke blocks until the UI thread has run the re-entrant call, so the caller
                // returns only after the text is updated.
                this.Invoke(new Action(() => { UpdateStatusStrip(); }));
                Dbg.DebugTrace("() Invoked");
                return;
            }

            // Locks on devicesListView, the same object UpdateStatusLabels locks, so the count is
            // not read while labels are being rewritten.
            lock (devicesListView)
            {
                if (0 == devicesListView.Items.Count)
                {
                    UpdateStatusStrip(Resources.STATUS_TOOLSTRIP_NO_DEVICES);
                }
                else if (1 == devicesListView.Items.Count)
                {
                    UpdateStatusStrip(Resources.STATUS_TOOLSTRIP_SINGLE_DEVICE_FOUND);
                }
                else
                {
                    UpdateStatusStrip(Resources.STATUS_TOOLSTRIP_MULTIPLE_DEVICES_FORMAT, devicesListView.Items.Count);
                }
            }
        }

        /// <summary>
        /// Formats only when arguments are supplied. A resource string used without arguments is
        /// shown as is, so braces in it never reach string.Format. For example,
        /// UpdateStatusStrip(fmt, 3) shows fmt with {0} replaced by 3.
        /// </summary>
        private void UpdateStatusStrip(string format, params object[] varArgs)
        {
            var statusMessage = format;
            if (null != varArgs && 0 < varArgs.Length)
            {
                statusMessage = string.Format(format, varArgs);
            }
            toolStripStatusMessage.Text = statusMessage;
        }

        #region Save Devices
        /// <summary>
        /// Asks the user for a file path, defaulting to "camlist.csv" in a folder under the user's
        /// documents. When the user confirms, it writes the filtered device list as CSV. Any
        /// failure after the folder step is reported, sent to syslog and shown in a message box.
        /// </summary>
        private void SaveDevices()
        {
            string fileToSaveTo = string.Empty;
            try
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = Resources.SAVE_DEVICE_FILE_FILTER;
                saveFileDialog.OverwritePrompt = true;
                saveFileDialog.AddExtension = true;
                saveFileDialog.Title = Resources.SAVE_DEVICES_TITLE;
                saveFileDialog.DefaultExt = "csv";
                saveFileDialog.InitialDirectory
                    = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        "RalraVia",
                        "Camera Lists");
                // A failure to create the default folder is only logged. The dialog still opens
                // and the user can pick another location.
                try
                {
                    if (!Directory.Exists(saveFileDialog.InitialDirectory))
                    {
                        Directory.CreateDirectory(saveFileDialog.InitialDirectory);
                    }
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "creating {0}", saveFileDialog.InitialDirectory);
                    SyslogClient.Instance
                        .Send(SyslogFacility.user, SyslogSeverity.error,
                            "{0}: {1}: {2}",
                            ex.GetType().Name,
                            ex.Message,
                            saveFileDialog.InitialDirectory);
                }
                saveFileDialog.FileName = "camlist.csv";
                // Cancelling the dialog writes nothing and logs nothing.
                if (DialogResult.OK == saveFileDialog.ShowDialog())
                {
                    fileToSaveTo = saveFileDialog.FileName;
                    SaveDevicesToCsv(saveFileDialog.FileName);
                    SyslogClient.Instance
                        .Send(SyslogFacility.user, SyslogSeverity.informational,
                            "saved filtered list: {0}", fileToSaveTo);
                }
            }
            catch (Exception ex)
            {
                // fileToSaveTo is still empty here if the failure happened before the user
                // confirmed a path.
                DiagnosticHelper.ReportException(ex, "saving devices: {0}", fileToSaveTo);
                SyslogClient.Instance
                    .Send(SyslogFacility.user, SyslogSeverity.informational,
                        "failed to save: {0}", fileToSaveTo);
                MessageBox.Show(Resources.SAVE_TO_FILE_ERROR, Resources.GENERIC_MESSAGE_BOX_TITLE);
            }
        }

        /// <summary>
        /// Builds the whole file in memory: one header line, then one line per device from
        /// get_filtered_list(false). Every line ends with Environment.NewLine.
        /// </summary>
        private string BuildCsv()
        {
            var csvList = string.Empty;

            // Add the column headers
            string outputLine = GetCsvColumnHeaders();
            csvList += outputLine + Environment.NewLine;

            // Holds the detectedDevices lock for the whole enumeration so the device collection
            // does not change while rows are built.
            lock (deviceData.detectedDevices)
            {
                foreach (Device device in get_filtered_list(false))
                {
                    outputLine = GetCsvData(device);
                    csvList += outputLine + Environment.NewLine;
                }
            }
            return csvList;
        }

        /// <summary>
        /// FileMode.Create makes a new file or truncates an existing one; the dialog has already
        /// asked before overwriting.
        /// </summary>
        private void SaveDevicesToCsv(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(fs, Encoding.Default))
            {
                writer.Write(BuildCsv());
                writer.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Formats one CSV field. A null or empty value becomes a quoted placeholder: emptyValue if
        /// given, else "?". Embedded double quotes are doubled. The result is wrapped in quotes
        /// when it contains a space, comma, tab, newline, quote or CSV_SEPARATOR.
        /// </summary>
        private string QuoteIfNeeded(string value, string emptyValue = null)
        {
            const string kQuote
                = "\"";

            if (string.IsNullOrEmpty(value))
            {
                if (string.IsNullOrEmpty(emptyValue))
                {
                    emptyValue = "?";
                }

                return kQuote + emptyValue + kQuote;
            }

            // Doubling makes the quote literal inside a quoted field, e.g. He said "hi" becomes He
            // said ""hi"" and is then wrapped in quotes by the check below.
            if (value.Contains(kQuote))
            {
                // The best CSV really only gets one "
                value = value.Replace(kQuote, kQuote + kQuote);
            }

            if (value.Contains('\n'))
            {
                value = value.Replace("\n", "\\\n");
            }

            // For example, Cam 1 is returned as "Cam 1" because of the space, while Cam1 is
            // returned unchanged.
            if (
                value.Contains(' ')
                    || value.Contains(',')
                        || value.Contains('\t')
                            || value.Contains('\n')
                                || value.Contains(kQuote)
                                    || value.Contains(CSV_SEPARATOR))
            {
                return kQuote + value + kQuote;
            }

            return value;
        }

        /// <summary>
        /// Produces the 22 header fields in the same order GetCsvData writes its values, each
        /// passed through QuoteIfNeeded so localized names with spaces are quoted.
        /// </summary>
        private string GetCsvColumnHeaders()
        {
            return "" +
                QuoteIfNeeded(Resources.CSV_COLUMN_IP_ADDRESS ) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_DEVICE_NAME) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_HOSTNAME  ) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_MAC_ADDRESS) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_MANUFACTURER) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_MODEL     )  + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_SERIAL_NUMBER )  + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_HARDWARE_ID ) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_FIRMWARE_VERSION ) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_UUID) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_SECURITY_ENABLED) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_USES_DHCP ) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_SUBNET_MASK) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_DEFAULT_GATEWAY)   + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_DNS_DHCP) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_DNS) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_DHCP_SUPPORTED) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_TIME_USES_NTP ) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_NTP_DHCP) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_NTP) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_UTC_TIME) + CSV_SEPARATOR +
                QuoteIfNeeded(Resources.CSV_COLUMN_TIMEZONE);
        }

        /// <summary>
        /// Produces one CSV row for a device, with each field at the same position as its header in
        /// GetCsvColumnHeaders. Address fields go through RemoveWindowsIPAddressDecorations first,
        /// and missing strings become a quoted "?" via QuoteIfNeeded.
        /// </summary>
        private string GetCsvData(Device device)
        {
            const string kTrue
                = "True";
            const string kFalse
                = "False";

            // Security is written as "False" only for SecurityType.None and "True" for every other
            // type. Boolean fields use ToString, which also yields "True" or "False".
            return
                QuoteIfNeeded(
                    NetUtilities.RemoveWindowsIPAddressDecorations(device.IpAddress)) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.DeviceName) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.Hostname) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.MacAddress) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.Manufacturer) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.Model) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.SerialNumber) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.HardwareID) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.FirmwareVersion) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.UrnUuid) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    (SecurityType.None == device.SecurityType
                        ? kFalse
                        : kTrue)) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.UsesDhcp.ToString()) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    NetUtilities.RemoveWindowsIPAddressDecorations(device.SubnetMask)) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    NetUtilities.RemoveWindowsIPAddressDecorations(device.DefaultGateway) ) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.DnsUsesDhcp.ToString()) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    NetUtilities.RemoveWindowsIPAddressDecorations(device.DnsIpAddress) ) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.DhcpSupported.ToString()) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.TimeUsesNtp.ToString()) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.NtpUsesDhcp.ToString()) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    NetUtilities.RemoveWindowsIPAddressDecorations(device.NtpServerAddress)) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.UtcTime.ToString()) + CSV_SEPARATOR +
                QuoteIfNeeded(
                    device.TimeZoneInfo.ToString());
        }
        #endregion

        // Updates the status messages based on the device responses
        private void UpdateStatusLabels()
        {
            // Rewrites each row's label, icon and tooltip from its status and message columns and
            // the device looked up by the row's Tag. BeginUpdate/EndUpdate suppress repainting
            // until all rows are done.
            lock (devicesListView)
            {
                // Adding to/updating the list, so don't flicker
                devicesListView.BeginUpdate();
                for (int i = 0; i < devicesListView.Items.Count; i++)
                {
                    // The row's Tag holds the key passed to deviceData.GetDevice; the status and
                    // message columns are read by their DevicesListViewColumns index.
                    Device device
                        = deviceData.GetDevice((string)devicesListView.Items[i].Tag);
                    string status
                        = devicesListView.Items[i].SubItems[(int)DevicesListViewColumns.status].Text;
                    string message
                        = devicesListView.Items[i].SubItems[(int)DevicesListViewColumns.message].Text;
                    devicesListView.Items[i].Text = GetStatusLabel(status, message);
                    devicesListView.Items[i].ImageIndex = GetImageIndex(device);
                    devicesListView.Items[i].ToolTipText = GetTooltip(device);
                }
                devicesListView.EndUpdate();
            }
        }

        #region Link-local addressing
        /// <summary>
        /// Only IPv4 link-local target addresses are passed on to SetupThisLinkLocal together with
        /// the local interface address; any other address is ignored.
        /// </summary>
        private void SetupLinkLocal(string ipAddress, string networkInterfaceIpAddress)
        {
            if (NetUtilities.IsIPv4LinkLocal(ipAddress))
            {
                NetUtilities.SetupThisLinkLocal(ipAddress, networkInterfaceIpAddress);
            }
        }
        #endregion
    }
}
