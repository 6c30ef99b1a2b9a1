using System;
using System.IO;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Asks where to write the licence request file of the bulk licensing. A bare name goes to
    /// the user's documents folder; the caller adds ".xml" when it is missing.
    /// </summary>
    public partial class SaveLicenseRequestForm : Form
    {
        private static readonly string DefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public SaveLicenseRequestForm()
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);
            Dbg.DebugTrace("()");
        }

        /// <summary>
        /// The path of the licence request file.
        /// </summary>
        public string GetLicenseName()
        {
            return Path.Combine(DefaultFolder, fileNameTextBox.Text.Trim());
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            saveFileDialog.InitialDirectory = DefaultFolder;
            saveFileDialog.FileName = fileNameTextBox.Text.Trim();
            if (DialogResult.OK == saveFileDialog.ShowDialog(this))
            {
                fileNameTextBox.Text = saveFileDialog.FileName;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(fileNameTextBox.Text))
            {
                MessageBox.Show(this, Properties.Resources.SAVE_FILE_FORM_ERROR_EMPTY_TEXTBOX_DESCRIPTION,
                                Properties.Resources.SAVE_FILE_FORM_ERROR_EMPTY_TEXTBOX_TITLE1,
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                fileNameTextBox.Focus();
                return;
            }
            Dbg.DebugTrace("OK: {0}", GetLicenseName());
            DialogResult = DialogResult.OK;
        }
    }
}
