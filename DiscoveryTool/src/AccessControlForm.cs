/*
 * Lets the user try new credentials on one camera and keeps them only if the camera accepts them.
 * The constructor shows the device's current user name, password and credential kind. Apply saves
 * the old values, writes the typed ones into the device as overridden credentials and asks
 * DeviceControl.DetermineSecurity to check them. If the check fails or settles on another kind,
 * Apply puts the old values back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// How the tool gets into one camera: the kind of credentials it uses now, and a user name
    /// and password to use instead. Apply keeps them only when the camera accepts them
    /// (DeviceControl.DetermineSecurity tries them first).
    /// </summary>
    public partial class AccessControlForm : Form
    {
        /// <summary>
        /// Apply writes credentials into this device and reads its resulting kind back.
        /// </summary>
        private readonly Device device;
        private readonly ComponentResourceManager resources = new ComponentResourceManager(typeof(AccessControlForm));

        public AccessControlForm(Device device)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            this.device = device;
            deviceLabel.Text = string.Format(resources.GetString("deviceLabel.Format"), device.DeviceName, device.IpAddress);
            usernameTextBox.Text = device.Username;
            passwordTextBox.Text = device.Password;
            ShowSecurityType();
            Dbg.DebugTrace("( {0} ) {1}", device, device.SecurityType);
        }

        /// <summary>
        /// Maps the device's current credential kind to display text; any value outside the four
        /// known kinds shows as unknown.
        /// </summary>
        private void ShowSecurityType()
        {
            switch (device.SecurityType)
            {
                case SecurityType.None:
                    securityTypeValueLabel.Text = Properties.Resources.MANAGE_USERS_SECURITYTYPE_NONE;
                    break;
                case SecurityType.DefaultCredentials:
                    securityTypeValueLabel.Text = Properties.Resources.MANAGE_USERS_SECURITYTYPE_DEFAULT;
                    break;
                case SecurityType.MasterCredentials:
                    securityTypeValueLabel.Text = Properties.Resources.MANAGE_USERS_SECURITYTYPE_MASTER;
                    break;
                case SecurityType.OverriddenCredentials:
                    securityTypeValueLabel.Text = Properties.Resources.MANAGE_USERS_SECURITYTYPE_OVERRIDE;
                    break;
                default:
                    securityTypeValueLabel.Text = Properties.Resources.MANAGE_USERS_SECURITYTYPE_UNKNOWN;
                    break;
            }
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // Only the user name is required; an empty password is passed on as typed.
            if (string.IsNullOrEmpty(usernameTextBox.Text))
            {
                MessageBox.Show(this, Properties.Resources.MANAGE_USERS_NAME_IS_BLANK, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            // Saved so that a rejected try leaves the device exactly as it was.
            SecurityType oldSecurityType = device.SecurityType;
            string oldUsername = device.Username;
            string oldPassword = device.Password;

            bool accepted;
            using (new SpinCursor())
            {
                device.SecurityType = SecurityType.OverriddenCredentials;
                device.Username = usernameTextBox.Text;
                device.Password = passwordTextBox.Text;
                // Success needs both a true result and the kind still being overridden; for
                // example, true with the kind changed to default credentials still counts as
                // rejected and restores the old values.
                accepted = DeviceControl.Instance.DetermineSecurity(device) && SecurityType.OverriddenCredentials == device.SecurityType;
            }

            if (!accepted)
            {
                device.SecurityType = oldSecurityType;
                device.Username = oldUsername;
                device.Password = oldPassword;
            }
            // Runs on both paths, so after a rejection the label shows the restored kind.
            ShowSecurityType();
            resultLabel.Text = accepted ? resources.GetString("Result.Accepted") : Properties.Resources.MANAGE_USERS_MESSAGE_BAD_OVERRIDE;
            Dbg.DebugTrace("( {0} ) {1} as {2}", device, accepted, device.SecurityType);
        }
    }
}
