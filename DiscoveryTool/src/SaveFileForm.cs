using System;
using System.IO;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Asks for the name of a file to save in a fixed folder with a fixed extension (bulk
    /// configuration templates and reports). GetTemplateName gives the full path to write.
    /// </summary>
    public partial class SaveFileForm : Form
    {
        private readonly string folder;
        private readonly string extension;

        public SaveFileForm(string title, string description, string textboxComment, string folder, string extension)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            this.folder = folder ?? string.Empty;
            this.extension = extension ?? string.Empty;

            Text = title;
            descriptionLabel.Text = description;
            commentLabel.Text = textboxComment;
            Dbg.DebugTrace("( {0}, {1}{2} )", title, this.folder, this.extension);
        }

        /// <summary>
        /// The full path of the file: folder, the name typed and the extension (not doubled when
        /// the name already ends with it).
        /// </summary>
        public string GetTemplateName()
        {
            string name = nameTextBox.Text.Trim();
            if (!name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                name += extension;
            }
            return folder + name;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(nameTextBox.Text))
            {
                MessageBox.Show(this, Properties.Resources.SAVE_FILE_FORM_ERROR_EMPTY_TEXTBOX_DESCRIPTION,
                                Properties.Resources.SAVE_FILE_FORM_ERROR_EMPTY_TEXTBOX_TITLE1,
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                nameTextBox.Focus();
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "creating {0}", folder);
            }

            Dbg.DebugTrace("OK: {0}", GetTemplateName());
            DialogResult = DialogResult.OK;
        }
    }
}
