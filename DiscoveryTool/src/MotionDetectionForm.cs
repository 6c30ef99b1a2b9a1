/*
 * Keeps a motion detection setup in dialog controls and turns it into and out of ';' separated
 * strings: the setters fill the controls from stored text, and the getters read the controls back
 * in fixed field orders. The 5 x 5 area lives in the maskCells grid, which GetMotionDetectionMask
 * writes in two forms and SetMask reads back from the hex-byte form only. UpdateEnabledControls
 * keeps each action's panel usable only while motion detection and that action are both on. The OK
 * button checks that each chosen action has its server or path before it closes the dialog with
 * DialogResult.OK. Because all state lives in the controls, the setters and getters work whether
 * or not the form is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using DiscoveryTool.Properties;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Motion detection editor of the bulk configuration: general settings (enable, sensitivity,
    /// fault action, stream, 5 x 5 motion area) and the Record, Email (SMTP), FTP and CIFS action
    /// events. The getters give the ';' separated strings that UsersMotionDetectionSettings
    /// (AssemblyInfo.cs) parses and that the bulk configuration summary turns into iAPI calls.
    /// The form can also be filled and read without being shown (template loading).
    /// </summary>
    public partial class MotionDetectionForm : Form
    {
        /// <summary>
        /// A blank CIFS domain is sent as this value, which the summary form leaves out.
        /// </summary>
        private const string IGNOREDVALUE = "IGNORE_THIS";
        /// <summary>
        /// Rows and columns of the motion area; the grid, the loops and the five MaskWeights
        /// entries all depend on this value.
        /// </summary>
        private const int MaskSize = 5;

        /// <summary>
        /// Sensitivity names as templates and iAPI carry them, in the order of the combo box.
        /// </summary>
        private static readonly string[] SensitivityKeys = { "Lowest", "Low", "Medium", "High", "Highest" };

        /// <summary>
        /// Bit of each cell in a row of the iAPI2 motion block value ("f8" = all five cells).
        /// </summary>
        private static readonly int[] MaskWeights = { 0x80, 0x40, 0x20, 0x10, 0x08 };

        /// <summary>
        /// Indexed [row, column], which matches the (column, row) cell order that
        /// maskTable.Controls.Add takes in the constructor.
        /// </summary>
        private readonly CheckBox[,] maskCells = new CheckBox[MaskSize, MaskSize];

        /// <summary>
        /// The combo items are added before any SelectedIndex is set, because selecting an index in
        /// an empty list throws.
        /// </summary>
        public MotionDetectionForm(bool isIAPI2DeviceInList)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            // These items must stay in SensitivityKeys order, since the getter and setter map
            // between the two by index alone.
            sensitivityComboBox.Items.AddRange(new object[] { Resources.DISPLAYKEY_VBR_QUALITY_LOWEST, Resources.DISPLAYKEY_VBR_QUALITY_LOW,
                Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM, Resources.DISPLAYKEY_VBR_QUALITY_HIGH, Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST });
            actionComboBox.Items.AddRange(new object[] { Resources.REPORT_MD_FAULT_ACTION_1, Resources.REPORT_MD_FAULT_ACTION_2,
                Resources.REPORT_MD_FAULT_ACTION_3, Resources.REPORT_MD_FAULT_ACTION_4, Resources.REPORT_MD_FAULT_ACTION_5 });
            streamComboBox.Items.AddRange(new object[] { Resources.DISPLAYKEY_STREAM1, Resources.DISPLAYKEY_STREAM2 });
            recordSourceComboBox.Items.AddRange(new object[] { Resources.DISPLAYKEY_STREAM1, Resources.DISPLAYKEY_STREAM2 });
            // Resolves to index 2, so a new form starts at the middle sensitivity.
            sensitivityComboBox.SelectedIndex = Array.IndexOf(SensitivityKeys, "Medium");
            actionComboBox.SelectedIndex = 0;
            streamComboBox.SelectedIndex = 0;
            recordSourceComboBox.SelectedIndex = 0;

            for (int row = 0; row < MaskSize; row++)
            {
                for (int column = 0; column < MaskSize; column++)
                {
                    // Every cell starts checked, so by default the whole area is watched; the name
                    // for row 2, column 3 is "maskCell23".
                    CheckBox cell = new CheckBox { Checked = true, AutoSize = true, Name = string.Format("maskCell{0}{1}", row, column) };
                    maskCells[row, column] = cell;
                    maskTable.Controls.Add(cell, column, row);
                }
            }

            // iAPI2 cameras have no CIFS action: the summary would send "NOT SUPPORTED" and fail
            // the whole motion detection group on them.
            if (isIAPI2DeviceInList)
            {
                cifsCheckBox.Checked = false;
                cifsCheckBox.Enabled = false;
                toolTip.SetToolTip(cifsCheckBox, new ComponentResourceManager(typeof(MotionDetectionForm)).GetString("cifsNotSupported"));
            }

            // Called once here so that the starting enabled states match the starting check boxes.
            UpdateEnabledControls(this, EventArgs.Empty);
            Dbg.DebugTrace("( iAPI2 in list = {0} )", isIAPI2DeviceInList);
        }

        #region Setters
        public void SetMotionDetectionGeneralSettings(bool enabled, string sensitivity, string action, string mask, string streamNumber)
        {
            enabledCheckBox.Checked = enabled;
            // The match ignores case, so "high" selects index 3; an unknown name keeps the current
            // choice.
            int index = Array.FindIndex(SensitivityKeys, X => string.Equals(X, sensitivity, StringComparison.OrdinalIgnoreCase));
            if (0 <= index)
            {
                sensitivityComboBox.SelectedIndex = index;
            }
            SelectByLastDigit(actionComboBox, action);
            SelectByLastDigit(streamComboBox, streamNumber);
            // The mask must be only the hex-byte part, such as "f8:f8:f8:f8:f8", and not the full
            // "iAPI3;iAPI2" string from the getter.
            SetMask(mask);
        }

        /// <summary>
        /// The record source is matched by its last digit, so either "2" or the displayed "Stream
        /// 2" text selects the second stream.
        /// </summary>
        public void SetMotionDetectionEventAction_Record(bool enabled, string recordSource, string postEvent, string preEvent)
        {
            recordCheckBox.Checked = enabled;
            SelectByLastDigit(recordSourceComboBox, recordSource);
            SetNumber(postEventNumeric, postEvent);
            SetNumber(preEventNumeric, preEvent);
        }

        public void SetMotionDetectionEventAction_Email(bool enabled, string mailServer, string serverPort, string fromAddress, string toAddress, bool useAuthentication)
        {
            emailCheckBox.Checked = enabled;
            mailServerTextBox.Text = mailServer;
            SetNumber(serverPortNumeric, serverPort);
            fromAddressTextBox.Text = fromAddress;
            toAddressTextBox.Text = toAddress;
            useAuthenticationCheckBox.Checked = useAuthentication;
        }

        /// <summary>
        /// Sets the shared fields through the shorter overload first and then adds the credentials.
        /// </summary>
        public void SetMotionDetectionEventAction_Email(bool enabled, string mailServer, string serverPort, string fromAddress, string toAddress, bool useAuthentication,
            string username, string password)
        {
            SetMotionDetectionEventAction_Email(enabled, mailServer, serverPort, fromAddress, toAddress, useAuthentication);
            emailUsernameTextBox.Text = username;
            emailPasswordTextBox.Text = password;
        }

        public void SetMotionDetectionEventAction_FTP(bool enabled, bool secureFtp, string ftpServer, string ftpPort, string username, string password,
            string uploadPath, bool limitTransferRate)
        {
            ftpCheckBox.Checked = enabled;
            secureFtpCheckBox.Checked = secureFtp;
            ftpServerTextBox.Text = ftpServer;
            SetNumber(ftpPortNumeric, ftpPort);
            ftpUsernameTextBox.Text = username;
            ftpPasswordTextBox.Text = password;
            uploadPathTextBox.Text = uploadPath;
            limitTransferRateCheckBox.Checked = limitTransferRate;
        }

        /// <summary>
        /// Calls the eight-argument overload and then sets the rate limit, which is clamped to the
        /// control's range.
        /// </summary>
        public void SetMotionDetectionEventAction_FTP(bool enabled, bool secureFtp, string ftpServer, string ftpPort, string username, string password,
            string uploadPath, bool limitTransferRate, string maxTransferRate)
        {
            SetMotionDetectionEventAction_FTP(enabled, secureFtp, ftpServer, ftpPort, username, password, uploadPath, limitTransferRate);
            SetNumber(maxTransferRateNumeric, maxTransferRate);
        }

        public void SetMotionDetectionEventAction_CIFS(bool enabled, string networkPath, string domainName, string username, string password)
        {
            // While the box is disabled for iAPI2 devices, it stays unchecked even if the template
            // asks for CIFS.
            cifsCheckBox.Checked = enabled && cifsCheckBox.Enabled;
            networkPathTextBox.Text = networkPath;
            // Turns the placeholder back into an empty box, so the domain can round-trip through
            // GetMotionDetectionEvent_CIFS.
            domainNameTextBox.Text = IGNOREDVALUE == domainName ? string.Empty : domainName;
            cifsUsernameTextBox.Text = username;
            cifsPasswordTextBox.Text = password;
        }
        #endregion

        #region Getters
        /// <summary>
        /// "0" when motion detection is off, else "1;sensitivity;action;stream digit".
        /// </summary>
        public string GetMotionDetectionSettings()
        {
            // When motion detection is off, only "0" is written and the other general settings are
            // dropped.
            if (!enabledCheckBox.Checked)
            {
                return "0";
            }
            // The constructor and setters always leave a valid index. For example, High, the third
            // action and stream 2 give "1;High;Action 3;2".
            return string.Join(";", "1", SensitivityKeys[sensitivityComboBox.SelectedIndex],
                "Action " + (actionComboBox.SelectedIndex + 1), (streamComboBox.SelectedIndex + 1).ToString());
        }

        /// <summary>
        /// The chosen action events by name: Record, Email, FTP, CIFS.
        /// </summary>
        public string GetMotionDetectionEvents()
        {
            // The order is fixed, and an empty string means no action; for example, Record and FTP
            // give "Record;FTP".
            var events = new List<string>();
            if (recordCheckBox.Checked) events.Add("Record");
            if (emailCheckBox.Checked) events.Add("Email");
            if (ftpCheckBox.Checked) events.Add("FTP");
            if (cifsCheckBox.Checked) events.Add("CIFS");
            return string.Join(";", events);
        }

        /// <summary>
        /// The motion area twice, "iAPI3;iAPI2": five rows of five 0/1 cells joined by ':' (for
        /// Motion.1.Mask), then the iAPI2 block value, one hex byte per row ("f8:f8:f8:f8:f8").
        /// </summary>
        public string GetMotionDetectionMask()
        {
            var iapi3 = new List<string>();
            var iapi2 = new List<string>();
            for (int row = 0; row < MaskSize; row++)
            {
                string cells = string.Empty;
                int bits = 0;
                for (int column = 0; column < MaskSize; column++)
                {
                    cells += maskCells[row, column].Checked ? "1" : "0";
                    // Each checked column ORs in its bit; for example, only the first and last
                    // cells give 0x80 | 0x08 = 0x88.
                    bits |= maskCells[row, column].Checked ? MaskWeights[column] : 0;
                }
                iapi3.Add(cells);
                // Two lowercase hex digits per row, so a row with nothing checked is "00".
                iapi2.Add(bits.ToString("x2"));
            }
            // Five checked rows give "11111:11111:11111:11111:11111;f8:f8:f8:f8:f8".
            return string.Join(":", iapi3) + ";" + string.Join(":", iapi2);
        }

        /// <summary>
        /// "enabled;source;post-event;pre-event".
        /// </summary>
        public string GetMotionDetectionEvent_Record()
        {
            // The source is the displayed item text, which SelectByLastDigit reads back by its
            // last character.
            return string.Join(";", Flag(recordCheckBox.Checked), recordSourceComboBox.Text,
                postEventNumeric.Value.ToString(CultureInfo.InvariantCulture), preEventNumeric.Value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// "server;port;from;to;use authentication[;username;password]".
        /// </summary>
        public string GetMotionDetectionEvent_Email()
        {
            // Unlike the other action strings, this one has no enabled flag at the front; whether
            // email is on is carried by GetMotionDetectionEvents.
            var fields = new List<string> { mailServerTextBox.Text, serverPortNumeric.Value.ToString(CultureInfo.InvariantCulture),
                fromAddressTextBox.Text, toAddressTextBox.Text, Flag(useAuthenticationCheckBox.Checked) };
            // The credentials are added only with authentication, so the string has five fields
            // without it and seven with it.
            if (useAuthenticationCheckBox.Checked)
            {
                fields.Add(emailUsernameTextBox.Text);
                fields.Add(emailPasswordTextBox.Text);
            }
            return string.Join(";", fields);
        }

        /// <summary>
        /// "enabled;secure;server;port;username;password;upload path;limit rate[;max rate]".
        /// </summary>
        public string GetMotionDetectionEvent_FTP()
        {
            // The FTP username and password are always included, whether or not they are filled
            // in.
            var fields = new List<string> { Flag(ftpCheckBox.Checked), Flag(secureFtpCheckBox.Checked), ftpServerTextBox.Text,
                ftpPortNumeric.Value.ToString(CultureInfo.InvariantCulture), ftpUsernameTextBox.Text, ftpPasswordTextBox.Text,
                uploadPathTextBox.Text, Flag(limitTransferRateCheckBox.Checked) };
            if (limitTransferRateCheckBox.Checked)
            {
                fields.Add(maxTransferRateNumeric.Value.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(";", fields);
        }

        /// <summary>
        /// "enabled;network path;domain;username;password".
        /// </summary>
        public string GetMotionDetectionEvent_CIFS()
        {
            // An empty domain is written as IGNOREDVALUE, so the field is never blank and the
            // positions of the fields stay fixed.
            return string.Join(";", Flag(cifsCheckBox.Checked), networkPathTextBox.Text,
                string.IsNullOrEmpty(domainNameTextBox.Text) ? IGNOREDVALUE : domainNameTextBox.Text,
                cifsUsernameTextBox.Text, cifsPasswordTextBox.Text);
        }
        #endregion

        #region Helpers
        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Selects the item whose number is the last character of value ("2", "Stream 2", "Action 2").
        /// </summary>
        private static void SelectByLastDigit(ComboBox comboBox, string value)
        {
            int number;
            // Only the last character is read: "Action 3" selects index 2, while "0", a non-digit
            // or a number past the item count is ignored.
            if (!string.IsNullOrEmpty(value) && int.TryParse(value.Substring(value.Length - 1), out number) &&
                1 <= number && number <= comboBox.Items.Count)
            {
                comboBox.SelectedIndex = number - 1;
            }
        }

        private static void SetNumber(NumericUpDown numeric, string value)
        {
            decimal number;
            // NumberStyles.Integer rejects decimals such as "5.5", so that value leaves the
            // control unchanged.
            if (decimal.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                // Clamping is needed because setting NumericUpDown.Value outside Minimum to
                // Maximum throws; a value that is too large becomes Maximum.
                numeric.Value = Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, number));
            }
        }

        /// <summary>
        /// Reads the stored iAPI2 form of the area, one hex byte per row; anything else leaves
        /// the area as it is.
        /// </summary>
        private void SetMask(string mask)
        {
            // A null mask becomes one empty row, which then fails the count check below.
            string[] rows = (mask ?? string.Empty).Split(':');
            int[] values = new int[MaskSize];
            // There must be exactly five parts; the loop stops at the first part that is not hex,
            // and then no cell is changed.
            bool valid = MaskSize == rows.Length;
            for (int row = 0; valid && row < MaskSize; row++)
            {
                valid = int.TryParse(rows[row], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out values[row]);
            }
            if (!valid)
            {
                Dbg.WarningTrace("mask not read: {0}", mask);
                return;
            }
            for (int row = 0; row < MaskSize; row++)
            {
                for (int column = 0; column < MaskSize; column++)
                {
                    // This reverses the getter: for example, 0x88 checks only the first and fifth
                    // cells of its row.
                    maskCells[row, column].Checked = 0 != (values[row] & MaskWeights[column]);
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// With motion detection off, every general control except the master check box is
        /// disabled, along with all action panels.
        /// </summary>
        private void UpdateEnabledControls(object sender, EventArgs e)
        {
            bool enabled = enabledCheckBox.Checked;
            foreach (Control control in generalTable.Controls)
            {
                // The master box itself stays enabled, or motion detection could never be turned
                // back on.
                control.Enabled = enabled || control == enabledCheckBox;
            }
            recordTable.Enabled = enabled && recordCheckBox.Checked;
            emailTable.Enabled = enabled && emailCheckBox.Checked;
            ftpTable.Enabled = enabled && ftpCheckBox.Checked;
            cifsTable.Enabled = enabled && cifsCheckBox.Checked;
            // These depend only on their own check boxes; they are still blocked when the
            // enclosing panel is disabled.
            emailUsernameTextBox.Enabled = emailPasswordTextBox.Enabled = useAuthenticationCheckBox.Checked;
            maxTransferRateNumeric.Enabled = limitTransferRateCheckBox.Checked;
        }

        /// <summary>
        /// With motion detection on, each chosen action event needs its server or path.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // With motion detection off, nothing is checked, because the settings string is only
            // "0".
            if (enabledCheckBox.Checked)
            {
                // Short-circuiting reports just the first missing field, so only one warning
                // appears per click.
                if ((emailCheckBox.Checked && (IsMissing(mailServerTextBox, mailServerLabel, emailTabPage) || IsMissing(toAddressTextBox, toAddressLabel, emailTabPage))) ||
                    (ftpCheckBox.Checked && IsMissing(ftpServerTextBox, ftpServerLabel, ftpTabPage)) ||
                    (cifsCheckBox.Checked && IsMissing(networkPathTextBox, networkPathLabel, cifsTabPage)))
                {
                    return;
                }
            }
            Dbg.DebugTrace("OK: {0} [{1}]", GetMotionDetectionSettings(), GetMotionDetectionEvents());
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Whitespace-only text counts as missing.
        /// </summary>
        private bool IsMissing(TextBox textBox, Label label, TabPage page)
        {
            if (!string.IsNullOrWhiteSpace(textBox.Text))
            {
                return false;
            }
            // Switches to the tab first so the warning refers to a visible field and the focus
            // lands on it.
            tabControl.SelectedTab = page;
            MessageBox.Show(this, string.Format(Resources.MESSAGE_MISSING_VALUE, label.Text), Resources.MESSAGE_WARNING_TITLE,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            textBox.Focus();
            return true;
        }
        #endregion
    }
}
