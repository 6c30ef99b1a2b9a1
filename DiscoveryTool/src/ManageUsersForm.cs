/*
 * Lets the user view and edit user accounts on a list of devices, and choose which credentials the
 * tool uses for each device. The constructor keeps the caller's device list; Load fills the
 * access-level combo and the master fields; Shown builds the device rows, checks them all, fetches
 * users from every device on worker threads into mapDeviceUsers, and then UpdateUserList shows the
 * users of the selected devices, or of all devices when none is selected. Add, delete and set act
 * on the checked devices through DeviceControl and then refetch. The master buttons only set
 * public properties for the caller to read after closing. The override, default and master-use
 * buttons only change the Device objects in memory and redraw the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    public partial class ManageUsersForm : Form
    {
        /// <summary>
        /// Text of the placeholder row shown when the users list would be empty. It is static, so
        /// the first instance loads it from resources and later instances reuse it;
        /// usersListView_SelectedIndexChanged compares row text against it to recognise the
        /// placeholder.
        /// </summary>
        private static string noUsersYet;
        /// <summary>
        /// Second-column and tooltip text of the placeholder row, loaded once in the same way as
        /// noUsersYet.
        /// </summary>
        private static string noLevelYet;
        /// <summary>
        /// The caller's list, held by reference. GetSelectedList can return this very list, and the
        /// credential buttons change the Device objects inside it.
        /// </summary>
        private List<Device> Devices;
        /// <summary>
        /// Users last fetched for each device. Worker threads in RefreshUserListAsync write it and
        /// UpdateUserList reads it, so every access takes a lock on the dictionary. A failed fetch
        /// is stored as a null value, so a true ContainsKey does not by itself mean the device has
        /// users.
        /// </summary>
        private Dictionary<Device, ReadOnlyCollection<UserInfo>> mapDeviceUsers = new Dictionary<Device, ReadOnlyCollection<UserInfo>>();

        /// <summary>
        /// A single ToolTip instance serves every button set up in ManageUsersForm_Load.
        /// </summary>
        private ToolTip tooltip = new ToolTip();


        /// <summary>
        /// Only selectMasterButton_Click sets this true, after the user confirms; it is reset on
        /// load and by clearMasterButton_Click. The caller reads it after the dialog closes.
        /// </summary>
        public bool UserSetMasterAccount { get; set; }
        /// <summary>
        /// Only clearMasterButton_Click sets this true. After any button handler runs, this flag
        /// and UserSetMasterAccount are never both true.
        /// </summary>
        public bool UserClearedMasterAccount { get; set; }
        /// <summary>
        /// The caller sets this before the form loads to prefill the master field. Afterwards it
        /// holds the confirmed master name, or is empty after a clear.
        /// </summary>
        public string MasterUsername { get; set; }
        /// <summary>
        /// Works like MasterUsername, but for the password.
        /// </summary>
        public string MasterPassword { get; set; }

        //---------------------------------------------------------------
        // Constructor
        //---------------------------------------------------------------
        public ManageUsersForm(List<Device> devices)
        {
            // The controls must exist before ApplyCultureInfo can adjust them.
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            // setup the strings related to user text
            if (string.IsNullOrEmpty(noUsersYet))
                noUsersYet = Properties.Resources.MANAGE_USERS_NO_USERS_YET;
            // Set only when empty, so every instance shares the value loaded first.
            if (string.IsNullOrEmpty(noLevelYet))
                noLevelYet = Properties.Resources.MANAGE_USERS_NO_USERS_COMMENT;

            // remember the devices passed in
            this.Devices = devices;

        }

        //---------------------------------------------------------------
        // Manage Users Form Events
        //---------------------------------------------------------------
        #region Manage Users Form Events

        //---------------------------------------------------------------
        // ManageUsersForm_Load()
        //---------------------------------------------------------------
        private void ManageUsersForm_Load(object sender, EventArgs e)
        {
            // Fills the access-level combo before any handler can select a level from it.
            SetupControls();

            // set the Master Username and Password 
            masterUsernameControl.Text = MasterUsername;
            // Copies the master values the caller supplied; a null value leaves the text box
            // empty.
            masterPasswordControl.Text = MasterPassword;

            // Both flags restart as false on every load, so values left over from an earlier
            // showing of the same instance are not reported again.
            UserClearedMasterAccount = false;
            UserSetMasterAccount = false;

            tooltip.SetToolTip(allButton, "Check all devices");
            tooltip.SetToolTip(noneButton, "Un-Check all devices");
            tooltip.SetToolTip(refreshButton, "Rebuild the Devices list.");
            tooltip.SetToolTip(addButton, "Add the new credentials to the Checked devices." + "\n" + "Causes re-fetching users from all devices.");
            tooltip.SetToolTip(deleteButton, "Delete the new credentials from the Checked devices." + "\n" + "Causes re-fetching users from all devices.");
            tooltip.SetToolTip(setButton, "Change the credentials on the Checked devices." + "\n" + "Causes re-fetching users from all devices.");
            tooltip.SetToolTip(overrideButton, "Use the credentials on the Checked devices.");
            tooltip.SetToolTip(useDefaultButton, "Use the factory default credentials on the Checked devices, if possible.");
            tooltip.SetToolTip(useMasterButton, "Use the Master credentials on the Checked devices.");
            tooltip.SetToolTip(selectMasterButton, "Use the above credentials as the new Master credentials.");
            tooltip.SetToolTip(clearMasterButton, "Forget any previously set Master credentials.");
            tooltip.SetToolTip(closeButton, "Close this dialog.");


            // ControlBox is assigned only here, so closeButton is the way out of the dialog.
            this.ControlBox = false; // disable closebox during Retrieve Users
        }

        //---------------------------------------------------------------
        // ManageUsersForm_Shown()
        //---------------------------------------------------------------
        private void ManageUsersForm_Shown(object sender, EventArgs e)
        {
            // Runs once the form is visible, so building the device list and fetching users, with
            // its progress text, both start while the dialog is on screen.
            SetupListView();
        }

        //---------------------------------------------------------------
        // SetupControls()
        //---------------------------------------------------------------
        private void SetupControls()
        {
            // set up the combo-box
            accessControl.Items.Clear();
            // The combo is filled from the full UserInfo.LevelList, but add and set accept only
            // the levels in LevelListForCreation.
            foreach (string s in UserInfo.LevelList)
                accessControl.Items.Add(s);
        }

        //---------------------------------------------------------------
        // SetupListView()
        //---------------------------------------------------------------
        private void SetupListView()
        {
            // update both lists
            UpdateDeviceList();
            // Calls the handler directly with null arguments to check every device; the handler
            // does not use sender or e.
            allButton_Click(null, null);
            // The users are fetched after the list is built and checked, but the fetch covers
            // every device whether it is checked or not.
            RefreshUserListAsync();
        }

        //---------------------------------------------------------------
        // UpdateDeviceList()
        //---------------------------------------------------------------
        private void UpdateDeviceList()
        {
            // Clearing the rows drops all check marks and selections. refreshButton_Click restores
            // the checks afterwards; the other callers leave every device unchecked.
            deviceListView.Items.Clear();
            foreach (Device theDev in this.Devices)
            {
                string name = theDev.DeviceName;
                if (string.IsNullOrEmpty(name))
                    name = Properties.Resources.UNKNOWN_HOSTNAME_ENTRY;
                // Column order is name, then MAC address at 1, model at 2 and security text at 3;
                // the Insert indexes below must keep this order.
                ListViewItem newItem = deviceListView.Items.Add(name);

                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(newItem, theDev.MacAddress);
                newItem.SubItems.Insert(1, subItem);

                subItem = new ListViewItem.ListViewSubItem(newItem, theDev.Model);
                newItem.SubItems.Insert(2, subItem);

                string i;
                // Maps the device's security type to its resource text. The default label falls
                // through to Unknown, so any other value is shown as unknown.
                switch (theDev.SecurityType)
                {
                    default:
                    case SecurityType.Unknown:
                        i = Properties.Resources.MANAGE_USERS_SECURITYTYPE_UNKNOWN;
                        break;
                    case SecurityType.None:
                        i = Properties.Resources.MANAGE_USERS_SECURITYTYPE_NONE;
                        break;
                    case SecurityType.DefaultCredentials:
                        i = Properties.Resources.MANAGE_USERS_SECURITYTYPE_DEFAULT;
                        break;
                    case SecurityType.MasterCredentials:
                        i = Properties.Resources.MANAGE_USERS_SECURITYTYPE_MASTER;
                        break;
                    case SecurityType.OverriddenCredentials:
                        i = Properties.Resources.MANAGE_USERS_SECURITYTYPE_OVERRIDE;
                        break;
                }

                subItem = new ListViewItem.ListViewSubItem(newItem, i);
                newItem.SubItems.Insert(3, subItem);

                newItem.ToolTipText = theDev.UrnUuid;
                // Every device row carries its Device in Tag. GetCheckedList, GetSelectedList and
                // refreshButton_Click cast it back.
                newItem.Tag = theDev;

                // Devices that are not visible from the network interface are shaded light coral.
                newItem.BackColor = theDev.IsVisibleFromNic ? Color.White : Color.LightCoral;
            }
        }
        #endregion

        //---------------------------------------------------------------
        // Thread helper methods
        //---------------------------------------------------------------
        #region Thread helper methods

        //---------------------------------------------------------------
        // SlowWaitForThreads()
        //---------------------------------------------------------------
        private void SlowWaitForThreads(List<System.Threading.Thread> threads, bool causeAbort = false)
        {
            // check the input
            if (threads == null)
                return;
            // An empty list needs no waiting.
            if (threads.Count == 0)
                return;

            // prepare to loop
            Dbg.DebugTrace("( #[{0}], {1} )", threads.Count, causeAbort);

            // loop until none remain
            while (0 < threads.Count)
            {
                // Polls every 100 ms instead of joining each thread, so the whole group is
                // rechecked on every pass.
                System.Threading.Thread.Sleep(100); // 1/10th second
                int index = threads.Count;
                // Walks backward so that RemoveAt does not shift items that have not been visited
                // yet.
                while (0 <= --index)
                {
                    // ThreadState is a set of flags, so each state is tested by masking; a thread
                    // counts as finished when Stopped or Aborted is among its flags. Otherwise,
                    // when causeAbort is true, Abort is called on every pass until the thread
                    // finishes.
                    if (System.Threading.ThreadState.Stopped == (System.Threading.ThreadState.Stopped & threads[index].ThreadState)
                        || System.Threading.ThreadState.Aborted == (System.Threading.ThreadState.Aborted & threads[index].ThreadState))
                        threads.RemoveAt(index);
                    else if (causeAbort)
                        threads[index].Abort();
                }
            }
        }
        #endregion

        //---------------------------------------------------------------
        // Users list control helper methods
        //---------------------------------------------------------------
        #region Users List Control Helper Methods

        //---------------------------------------------------------------
        // RefreshUserListAsync()
        //---------------------------------------------------------------
        private void RefreshUserListAsync()
        {
            // Empties the list before the fetch, so worker threads add rows to a blank list.
            usersListView.Items.Clear();

            // Users are fetched from every device, then only the selected devices are listed.
            RefreshUserListAsync(this.Devices);
            // Rebuilds the list from mapDeviceUsers for the selected devices only, so rows the
            // fetch added for unselected devices do not remain.
            UpdateUserList();

        }// RefreshUserListAsync()


        //---------------------------------------------------------------
        // RefreshUserListAsync()
        //---------------------------------------------------------------
        private void RefreshUserListAsync(List<Device> working)
        {
            // use a thread per device working on the tasks
            DiscoveryTool.Devices.ParallelizeAction("Retrieve Users", (theDev) =>
            {
                // Exceptions are caught for each device, so a failing device is logged and the
                // other devices still run.
                try
                {
                    // fetch the users
                    ReadOnlyCollection<UserInfo> users = null;
                    using (new TimeThis("Fetch: GetUsers( {0} )", theDev))
                    {
                        // The progress form may be absent, so each use checks it for null.
                        if (DeviceControl.Instance.WaitOnThreadProgressForm != null)
                        {
                            if (NetUtilities.IsIPv4LinkLocal(theDev.IpAddress))
                                DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText("169.254.0.0"); // remove all probes
                            DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText(theDev.IpAddress);
                            DeviceControl.Instance.WaitOnThreadProgressForm.AppendToText(Environment.NewLine + theDev.IpAddress);
                        }
                        // The result may be null; it is stored in the map either way.
                        users = DeviceControl.Instance.GetUsers(theDev);
                        if (DeviceControl.Instance.WaitOnThreadProgressForm != null)
                            DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText(theDev.IpAddress);
                    }

                    // pair the users with the device
                    lock (mapDeviceUsers)
                    {
                        // Overwrites any earlier result for this device, including with null, so a
                        // failed fetch hides that device's old users.
                        mapDeviceUsers[theDev] = users;
                    }

                    // update the UI
                    if (users != null)
                    {
                        Dbg.DebugTrace("Fetched {0} user{1} from {2}", users.Count, (1 == users.Count) ? "" : "s", theDev);
                        foreach (UserInfo u in users)
                        {
                            // This runs on a worker thread; UpdateOrAddUserViewItem moves the work
                            // onto the UI thread.
                            UpdateOrAddUserViewItem(u.Name, UserInfo.LevelString(u.Level));
                        }// foreach()
                    }// if() else
                    else
                    {
                        Dbg.DebugTrace("Fetched null users from {0}", theDev);
                    }
                }
                catch (Exception x)
                {
                    Dbg.ReportException(x, "Fetching Users From {0}", theDev);
                }
            }, working);


            // remove the VISUAL SEPARATORS
            int last = usersListView.Items.Count;
            // Walks backward for RemoveAt. A row whose text both starts with "- " and ends with "
            // -" is a separator and is dropped.
            while (0 <= --last)
            {
                ListViewItem item = usersListView.Items[last];
                if (item.Text.StartsWith("- ") && item.Text.EndsWith(" -"))
                    usersListView.Items.RemoveAt(last);
            }

            // test if the user list was empty
            if (0 == usersListView.Items.Count)
            {
                // Placeholder row with noUsersYet as its name and noLevelYet in the second column
                // and as its tooltip, so the list is never left blank.
                ListViewItem newItem = usersListView.Items.Add(noUsersYet);
                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(newItem, noLevelYet);
                newItem.SubItems.Insert(1, subItem);
                newItem.ToolTipText = noLevelYet;
            }// if(0)

            // clear text/selections in the user text/selection fields
            usernameControl.Text = string.Empty;
            passwordControl.Text = string.Empty;
            // Setting the index to -1 raises accessControl_SelectedIndexChanged when a level had
            // been selected, and through UpdateButtons that disables add, delete and set.
            accessControl.SelectedIndex = -1;

        }// RefreshUserListAsync()


        //---------------------------------------------------------------
        // UpdateUserList()
        //---------------------------------------------------------------
        private void UpdateUserList()
        {
            // Starts from an empty list, so levels are merged only across the devices in this
            // selection.
            usersListView.Items.Clear();

            // Get the list of working devices, which may be null
            List<Device> working = GetSelectedList();

            // get the users for the selected devices
            ReadOnlyCollection<UserInfo> users = null;
            // When nothing is selected, GetSelectedList returns every device, so the list then
            // merges the users of all devices.
            foreach (Device theDev in working)
            {
                lock (mapDeviceUsers)
                {
                    // A missing entry and a null entry are both treated as a device with no users.
                    users = mapDeviceUsers.ContainsKey(theDev) ? mapDeviceUsers[theDev] : null;
                }
                if (null != users)
                {
                    foreach (UserInfo u in users)
                    {
                        // A user found on several devices becomes one row whose level column joins
                        // the distinct levels.
                        UpdateOrAddUserViewItem(u.Name, UserInfo.LevelString(u.Level));
                    }// foreach()
                }// if(null)
            }// foreach(Device)

            // test if the user list was empty
            if (0 == usersListView.Items.Count)
            {
                ListViewItem newItem = usersListView.Items.Add(noUsersYet);
                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(newItem, noLevelYet);
                newItem.SubItems.Insert(1, subItem);
                newItem.ToolTipText = noLevelYet;
            }// if(0)

            // clear text/selections in the user text/selection fields
            usernameControl.Text = string.Empty;
            passwordControl.Text = string.Empty;
            accessControl.SelectedIndex = -1;

        }// UpdateUserList()

        //---------------------------------------------------------------
        // UpdateOrAddUserViewItem()
        //---------------------------------------------------------------
        private void UpdateOrAddUserViewItem(string username, string accessLevel)
        {
            // Worker threads call this method. Invoke runs the call on the UI thread and waits for
            // it to finish, then this call returns without touching the list.
            if (InvokeRequired)
            {
                Dbg.DebugTrace("( \"{0}\", \"{1}\" )", username, accessLevel);
                Invoke(new Action<string, string>((u, a) =>
                {
                    UpdateOrAddUserViewItem(u, a);
                }), username, accessLevel);
                return;
            }

            Dbg.DebugTrace("( \"{0}\", \"{1}\" )", username, accessLevel);

            // The list is changed only on the UI thread, after the Invoke above.
            lock (usersListView)
            {
                foreach (ListViewItem li in usersListView.Items)
                {
                    // Names match ignoring case, so "Admin" and "admin" share one row, which keeps
                    // the spelling that arrived first.
                    if (string.Compare(li.Text, username, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // A level is appended only when its text is not already contained in the
                        // column. For example, a row with "Administrator" that receives "User"
                        // becomes "Administrator, User", and a later "user" leaves it unchanged.
                        if (!li.SubItems[1].Text.ToUpperInvariant().Contains(accessLevel.ToUpperInvariant()))
                            li.SubItems[1].Text += ", " + accessLevel;
                        return;
                    }
                }

                // An unknown name gets a new row with its level in column 1.
                ListViewItem newItem = usersListView.Items.Add(username);
                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(newItem, accessLevel);
                newItem.SubItems.Insert(1, subItem);
            }

        }// UpdateOrAddUserViewItem()

        #endregion

        //---------------------------------------------------------------
        // Form update methods
        //---------------------------------------------------------------
        #region Form Update Methods

        //---------------------------------------------------------------
        // UpdateButtons()
        //---------------------------------------------------------------
        private void UpdateButtons()
        {
            // Counts checked devices, not selected ones, because the user actions run on the
            // checked devices.
            bool HasSelectedItems = (deviceListView.CheckedItems.Count != 0);
            bool HasText = (!string.IsNullOrEmpty(usernameControl.Text)
                && !string.IsNullOrEmpty(accessControl.Text));

            // Add, delete and set share one rule: at least one checked device, a non-empty
            // username and non-empty combo text. For example, with 2 devices checked, a name of
            // "op" and no level, all three buttons are disabled.
            addButton.Enabled = (HasSelectedItems && HasText);
            deleteButton.Enabled = (HasSelectedItems && HasText);
            setButton.Enabled = (HasSelectedItems && HasText);
        }
        #endregion

        //---------------------------------------------------------------
        // Get Data Form Form controls
        //---------------------------------------------------------------
        #region Get Data from Form Controls

        //---------------------------------------------------------------
        // GetNewUser()
        //---------------------------------------------------------------
        private UserInfo GetNewUser()
        {
            // Builds a fresh UserInfo from the fields on every call. Add and set call it once per
            // device, so a password hashed for one device does not carry over to the next.
            UserInfo newUser = new UserInfo();
            newUser.Name = usernameControl.Text;
            newUser.Password = passwordControl.Text;
            // SelectedItem is null when no level is selected, and it is passed to FromString as it
            // is.
            string levelString = (string)accessControl.SelectedItem;
            newUser.Level = UserInfo.FromString(levelString);
            return newUser;
        }

        //---------------------------------------------------------------
        // GetCheckedList()
        //---------------------------------------------------------------
        private List<Device> GetCheckedList()
        {
            List<Device> working = new List<Device>();
            // The devices are listed in the order of the checked rows.
            foreach (ListViewItem item in deviceListView.CheckedItems)
                working.Add((Device)item.Tag);
            return working;
        }

        //---------------------------------------------------------------
        // GetSelectedList()
        //---------------------------------------------------------------
        private List<Device> GetSelectedList()
        {
            // Selection and check marks are separate: the selection decides which users are
            // listed, and the check marks decide where actions apply.
            List<Device> working = new List<Device>();
            foreach (ListViewItem item in deviceListView.SelectedItems)
                working.Add((Device)item.Tag);
            Dbg.DebugTrace("There {0} {1} {2} selected.", 1 == working.Count ? "is" : "are", working.Count, 1 == working.Count ? "device" : "devices");
            if (0 == working.Count)
            {
                // Returns the Devices field itself, not a copy, so callers must not modify the
                // returned list.
                working = this.Devices;
                Dbg.DebugTrace("There {0} {1} {2} assumed selected.", 1 == working.Count ? "is" : "are", working.Count, 1 == working.Count ? "device" : "devices");
            }
            return working;
        }

        #endregion

        //---------------------------------------------------------------
        // Main form event handlers
        //---------------------------------------------------------------
        #region Main Form Event Handlers

        //---------------------------------------------------------------
        // deviceListView_SelectedIndexChanged()
        //---------------------------------------------------------------
        private void deviceListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Dbg.DebugTrace("( {0}, {1} )", sender, e);

            Dbg.DebugTrace("There {0} {1} selected {2}.",
                (1 == deviceListView.SelectedItems.Count) ? "is" : "are",
                deviceListView.SelectedItems.Count,
                (1 == deviceListView.SelectedItems.Count) ? "device" : "devices");

            // Only traces each selected device.
            for (int loop = 0; loop < deviceListView.SelectedItems.Count; ++loop)
            {
                Device theDev = ((Device)deviceListView.SelectedItems[loop].Tag);
                Dbg.DebugTrace("[{0}] = {1}", loop, theDev);
            }

            // Changing the selection rebuilds the user list from the stored fetch results, without
            // contacting any device.
            UpdateUserList();
            UpdateButtons();
        }//  deviceListView_SelectedIndexChanged()

        //---------------------------------------------------------------
        // deviceListView_ItemChecked()
        //---------------------------------------------------------------
        private void deviceListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Checking or unchecking a device only changes which buttons are enabled.
            UpdateButtons();
        }

        //---------------------------------------------------------------
        // usersListView_SelectedIndexChanged()
        //---------------------------------------------------------------
        private void usersListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Deselecting also raises this event with an empty selection, which is ignored here.
            if (0 == usersListView.SelectedItems.Count)
                return;

            // access user info
            ListViewItem item = usersListView.SelectedItems[0];
            string username = item.Text;
            // The placeholder row cannot be picked. Clearing the selection raises this handler
            // again with no items, and that call returns at the first check.
            if (username == noUsersYet)
            {
                usersListView.SelectedItems.Clear(); // wipe out the yet
                return;
            }
            // The fallback level is the last entry of LevelListForCreation.
            string accessLevel = UserInfo.LevelListForCreation[UserInfo.LevelListForCreation.Count - 1];

            // sync the user interface to the username
            usernameControl.Text = username;
            // Passwords are never shown, so the field is cleared and a new password must be typed.
            passwordControl.Text = string.Empty;
            if (2 <= item.SubItems.Count)
                accessLevel = item.SubItems[1].Text;

            // make sure there is only a single access level
            if (accessLevel.Contains(","))
                accessLevel = UserInfo.LevelListForCreation[UserInfo.LevelListForCreation.Count - 1];

            // A merged value such as "Administrator, User" matches no single combo entry, which is
            // why the fallback level replaces it above. FindString matches by prefix, ignoring
            // case, and returns -1 when nothing matches, which leaves the combo empty.
            accessControl.SelectedIndex = accessControl.FindString(accessLevel);

            UpdateButtons();
        }//  usersListView_SelectedIndexChanged()

        //---------------------------------------------------------------
        // usernameControl_TextChanged()
        //---------------------------------------------------------------
        private void usernameControl_TextChanged(object sender, EventArgs e)
        {
            // Once the name is edited, the fields no longer mirror the picked row, so the row is
            // deselected.
            if (0 != usersListView.SelectedItems.Count)
                usersListView.SelectedItems.Clear();

            UpdateButtons();
        }

        //---------------------------------------------------------------
        // accessControl_SelectedIndexChanged()
        //---------------------------------------------------------------
        private void accessControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The same rule applies when the level changes.
            if (0 != usersListView.SelectedItems.Count)
                usersListView.SelectedItems.Clear();

            UpdateButtons();
        }

        //---------------------------------------------------------------
        // addButton_Click()
        //---------------------------------------------------------------
        private void addButton_Click(object sender, EventArgs e)
        {
            // Checks run in order: name present, level present, level allowed for creation. The
            // first check that fails shows its message and stops the handler.
            if (string.IsNullOrEmpty(usernameControl.Text))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_NAME_IS_BLANK, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }
            if (string.IsNullOrEmpty((string)accessControl.SelectedItem))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_ACCESS_LEVEL_IS_BLANK, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }
            // Only levels in LevelListForCreation, compared ignoring case, may be created, even
            // though the combo lists all of UserInfo.LevelList.
            if (!UserInfo.LevelListForCreation.Any(X => (0 == string.Compare(X, (string)accessControl.SelectedItem, StringComparison.OrdinalIgnoreCase))))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_ACCESS_LEVEL_NOT_ALLOWED, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            // add the new user to specified devices
            List<Device> working = GetCheckedList();
            // status collects one line per device, and pushedDown records whether any device
            // failed.
            string status = string.Empty;
            bool pushedDown = false;
            using (new SpinCursor())
            {
                foreach (Device theDev in working)
                {
                    UserInfo username = GetNewUser();
                    // When the box is checked, the password sent is derived per device. It is an
                    // HMAC-SHA1 keyed with the ASCII bytes of the device's UrnUuid followed by
                    // "ONVIF password", computed over the ASCII bytes of the name followed by the
                    // password, then Base64-encoded. The 20-byte hash always gives 28 characters,
                    // and each device gets a different password.
                    if (passwordSecure.Checked)
                    {
                        // create secure password
                        string pee = username.Name + username.Password;
                        string key = theDev.UrnUuid + "ONVIF password";
                        // http://msdn.microsoft.com/en-us/library/system.security.cryptography.hmacsha1.aspx
                        System.Security.Cryptography.HMACSHA1 hmacSHA1 = new System.Security.Cryptography.HMACSHA1(Encoding.ASCII.GetBytes(key));
                        username.Password = Convert.ToBase64String(hmacSHA1.ComputeHash(Encoding.ASCII.GetBytes(pee)));
                    }

                    // Every checked device is tried, even after an earlier one fails.
                    if (DeviceControl.Instance.CreateUser(theDev, username))
                        status += string.Format(Properties.Resources.MANAGE_USERS_ADD_SUCCESS, theDev.DeviceName) + Environment.NewLine;
                    else
                    {
                        status += string.Format(Properties.Resources.MANAGE_USERS_ADD_FAILURE, theDev.DeviceName) + Environment.NewLine;
                        pushedDown = true;
                    }
                }//foreach(Device)
            }//using()

            // The report is shown when any device failed or when not every device was checked. For
            // example, 3 of 5 devices checked and all succeeding still shows it, while 5 of 5
            // succeeding does not.
            if (pushedDown || working.Count != this.Devices.Count)
                MessageBox.Show(status, Properties.Resources.MANAGE_USERS_ADD_TITLE);
            // Refetches users from every device, not only from the checked ones.
            RefreshUserListAsync();
        }//  addButton_Click()

        //---------------------------------------------------------------
        // deleteButton_Click()
        //---------------------------------------------------------------
        private void deleteButton_Click(object sender, EventArgs e)
        {
            UserInfo username = null;
            using (new SpinCursor())
            {
                // Delete checks only the name; the level and password in the fields are passed
                // along as they were read.
                username = GetNewUser();
            }

            // A blank name stops the delete with a message before any device is contacted.
            if ((null == username) || string.IsNullOrEmpty(username.Name))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_NAME_IS_BLANK, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            // delete the selected user to specified devices
            List<Device> working = GetCheckedList();
            string status = string.Empty;
            bool pushedDown = false;
            using (new SpinCursor())
            {
                foreach (Device theDev in working)
                {
                    // Each device's result is recorded in the same way as for add.
                    if (DeviceControl.Instance.DeleteUser(theDev, username))
                        status += string.Format(Properties.Resources.MANAGE_USERS_DELETE_SUCCESS, theDev.DeviceName) + Environment.NewLine;
                    else
                    {
                        status += string.Format(Properties.Resources.MANAGE_USERS_DELETE_FAILURE, theDev.DeviceName) + Environment.NewLine;
                        pushedDown = true;
                    }
                }//foreach(Device)
            }

            // The report follows the same rule as for add.
            if (pushedDown || working.Count != this.Devices.Count)
                MessageBox.Show(status, Properties.Resources.MANAGE_USERS_DELETE_TITLE);
            RefreshUserListAsync();
        }//  deleteButton_Click()

        //---------------------------------------------------------------
        // setButton_Click()
        //---------------------------------------------------------------
        private void setButton_Click(object sender, EventArgs e)
        {
            // The same three checks as add, in the same order.
            if (string.IsNullOrEmpty(usernameControl.Text))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_NAME_IS_BLANK, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }
            if (string.IsNullOrEmpty((string)accessControl.SelectedItem))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_ACCESS_LEVEL_IS_BLANK, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }
            if (!UserInfo.LevelListForCreation.Any(X => (0 == string.Compare(X, (string)accessControl.SelectedItem, StringComparison.OrdinalIgnoreCase))))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_ACCESS_LEVEL_NOT_ALLOWED, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            // set the new user to specified devices
            List<Device> working = GetCheckedList();
            string status = string.Empty;
            bool pushedDown = false;
            using (new SpinCursor())
            {
                foreach (Device theDev in working)
                {
                    UserInfo username = GetNewUser();
                    // Hashing is the same as for add, so a password set here with the same name,
                    // password and device matches one created by add.
                    if (passwordSecure.Checked)
                    {
                        // create secure password
                        string pee = username.Name + username.Password;
                        string key = theDev.UrnUuid + "ONVIF password";
                        // http://msdn.microsoft.com/en-us/library/system.security.cryptography.hmacsha1.aspx
                        System.Security.Cryptography.HMACSHA1 hmacSHA1 = new System.Security.Cryptography.HMACSHA1(Encoding.ASCII.GetBytes(key));
                        username.Password = Convert.ToBase64String(hmacSHA1.ComputeHash(Encoding.ASCII.GetBytes(pee)));
                    }

                    // A failure marks pushedDown, but the remaining devices are still updated.
                    if (DeviceControl.Instance.UpdateUser(theDev, username))
                        status += string.Format(Properties.Resources.MANAGE_USERS_SET_SUCCESS, theDev.DeviceName) + Environment.NewLine;
                    else
                    {
                        status += string.Format(Properties.Resources.MANAGE_USERS_SET_FAILURE, theDev.DeviceName) + Environment.NewLine;
                        pushedDown = true;
                    }
                }//foreach(Device)
            }

            // The report follows the same rule as for add and delete.
            if (pushedDown || working.Count != this.Devices.Count)
                MessageBox.Show(status, Properties.Resources.MANAGE_USERS_SET_TITLE);
            RefreshUserListAsync();
        }//  setButton_Click()
        #endregion


        //---------------------------------------------------------------
        // Close and Cancel events
        //---------------------------------------------------------------
        #region Close and Cancel Events

        //---------------------------------------------------------------
        // closeButton_Click()
        //---------------------------------------------------------------
        private void closeButton_Click(object sender, EventArgs e)
        {
            // The button's own Cancel result is applied before Click handlers run, so this
            // assignment closes the dialog with OK.
            DialogResult = DialogResult.OK;
        }//  closeButton_Click()
        #endregion


        //---------------------------------------------------------------
        // Selection management events
        //---------------------------------------------------------------
        #region Selection Management Events

        //---------------------------------------------------------------
        // allButton_Click()
        //---------------------------------------------------------------
        private void allButton_Click(object sender, EventArgs e)
        {
            // Checking each row raises ItemChecked, which calls UpdateButtons for every row; the
            // final call also covers an empty list.
            foreach (ListViewItem item in deviceListView.Items)
                item.Checked = true;
            UpdateButtons();
        }//  allButton_Click()

        //---------------------------------------------------------------
        // noneButton_Click()
        //---------------------------------------------------------------
        private void noneButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in deviceListView.CheckedItems)
                item.Checked = false;
            // With nothing checked, UpdateButtons disables add, delete and set.
            UpdateButtons();
        }//  noneButton_Click()

        //---------------------------------------------------------------
        // refreshButton_Click()
        //---------------------------------------------------------------
        private void refreshButton_Click(object sender, EventArgs e)
        {
            // The checked devices are remembered by object before the rebuild clears every check.
            List<Device> working = new List<Device>();
            foreach (ListViewItem item in deviceListView.Items)
            {
                if (item.Checked)
                    working.Add(item.Tag as Device);
            }//foreach(listviewitem)

            // Rebuilds the rows from the current Device fields, which picks up any change in
            // security type.
            UpdateDeviceList();

            foreach (ListViewItem item in deviceListView.Items)
            {
                item.Checked = false;
                // A row is checked again when its Device equals a remembered one under ==.
                if (working.Any(X => X == (item.Tag as Device)))
                    item.Checked = true;
            }//foreach(listviewitem)
            // Refetches users from every device after the rows are rebuilt.
            RefreshUserListAsync();
        }//  refreshButton_Click()
        #endregion

        //---------------------------------------------------------------
        // Master Username/Password events
        //---------------------------------------------------------------
        #region Master Username/Password Events

        //--------------------------------------------------------------------
        // selectMasterButton_Click()
        //--------------------------------------------------------------------
        private void selectMasterButton_Click(object sender, EventArgs e)
        {
            // Empty master fields are filled from the user fields, so the user fields can be
            // promoted to master in one click.
            if (string.IsNullOrEmpty(masterUsernameControl.Text)
                && !string.IsNullOrEmpty(usernameControl.Text))
                masterUsernameControl.Text = usernameControl.Text;

            if (string.IsNullOrEmpty(masterPasswordControl.Text)
                && !string.IsNullOrEmpty(passwordControl.Text))
                masterPasswordControl.Text = passwordControl.Text;

            // Both master values are required after that fill.
            if (string.IsNullOrEmpty(masterUsernameControl.Text)
                || string.IsNullOrEmpty(masterPasswordControl.Text))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_MESSAGE_BAD_MASTER,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }// if()

            // query if user really wants to change the Master
            if (DialogResult.Yes
                != MessageBox.Show(Properties.Resources.MANAGE_USERS_QUERY_SET_MASTER,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
                        MessageBoxButtons.YesNo))
                return;

            // Only the flags and properties change here; nothing is sent to any device.
            UserSetMasterAccount = true;
            UserClearedMasterAccount = false;
            MasterUsername = masterUsernameControl.Text;
            MasterPassword = masterPasswordControl.Text;
        }//  selectMasterButton_Click()

        //--------------------------------------------------------------------
        // clearMasterButton_Click()
        //--------------------------------------------------------------------
        private void clearMasterButton_Click(object sender, EventArgs e)
        {
            // query if user really wants to clear the Master
            if (DialogResult.Yes
                != MessageBox.Show(Properties.Resources.MANAGE_USERS_QUERY_CLEAR_MASTER,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
                        MessageBoxButtons.YesNo))
                return;

            // Clears both text boxes and both properties, so a later select starts from empty
            // fields.
            UserSetMasterAccount = false;
            UserClearedMasterAccount = true;
            masterUsernameControl.Text = string.Empty;
            MasterUsername = string.Empty;
            masterPasswordControl.Text = string.Empty;
            MasterPassword = string.Empty;
        }//  clearMasterButton_Click()
        #endregion

        //---------------------------------------------------------------
        // Use credentials events
        //---------------------------------------------------------------
        #region Use Credentials Events

        //--------------------------------------------------------------------
        // overrideButton_Click()
        //--------------------------------------------------------------------
        private void overrideButton_Click(object sender, EventArgs e)
        {
            // Override needs both a name and a password, whereas add accepts an empty password.
            if (string.IsNullOrEmpty(usernameControl.Text)
                || string.IsNullOrEmpty(passwordControl.Text))
            {
                MessageBox.Show(Properties.Resources.MANAGE_USERS_MESSAGE_BAD_OVERRIDE,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }// if(null)

            // query if user really wants to set the override security credentials
            if (DialogResult.Yes
                != MessageBox.Show(Properties.Resources.MANAGE_USERS_QUERY_USE_OVERRIDE,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
                        MessageBoxButtons.YesNo))
                return;

            // define candidate security type
            foreach (Device theDev in GetCheckedList())
            {
                // Only the Device objects in memory change; nothing is sent to the devices.
                // UpdateDeviceList then shows the new type and also clears every check mark.
                theDev.SecurityType = SecurityType.OverriddenCredentials;
                theDev.Username = usernameControl.Text;
                theDev.Password = passwordControl.Text;
            }
            UpdateDeviceList();
        }//  overrideButton_Click()

        //--------------------------------------------------------------------
        // useDefaultButton_Click()
        //--------------------------------------------------------------------
        private void useDefaultButton_Click(object sender, EventArgs e)
        {
            // query if user really wants to use the default security credentials
            if (DialogResult.Yes
                != MessageBox.Show(Properties.Resources.MANAGE_USERS_QUERY_USE_DEFAULT,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
                        MessageBoxButtons.YesNo))
                return;

            // define candidate security type
            foreach (Device theDev in GetCheckedList())
            {
                theDev.SecurityType = SecurityType.DefaultCredentials;
                // Default credentials are looked up for each device through DeviceControl.
                theDev.Username = DeviceControl.Instance.GetDefaultUsername(theDev);
                theDev.Password = DeviceControl.Instance.GetDefaultPassword(theDev);
            }
            UpdateDeviceList();
        }//  useDefaultButton_Click()

        //--------------------------------------------------------------------
        // useMasterButton_Click()
        //--------------------------------------------------------------------
        private void useMasterButton_Click(object sender, EventArgs e)
        {
            // query if user really wants to use the master security credentials
            if (DialogResult.Yes
                != MessageBox.Show(Properties.Resources.MANAGE_USERS_QUERY_USE_MASTER,
                        Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
                        MessageBoxButtons.YesNo))
                return;

            // define candidate security type
            foreach (Device theDev in GetCheckedList())
            {
                theDev.SecurityType = SecurityType.MasterCredentials;
                // The values come from DeviceControl's static master fields, not from this form's
                // MasterUsername and MasterPassword properties or its master text boxes.
                theDev.Username = DeviceControl.MasterUsername;
                theDev.Password = DeviceControl.MasterPassword;
            }
            UpdateDeviceList();
        }//  useMasterButton_Click()
        #endregion
    }
}
