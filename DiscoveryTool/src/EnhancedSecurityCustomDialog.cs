using System.Drawing;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Confirmation asked before a bulk configuration that sets "Enhanced Security Mode=Enabled".
    /// Yes continues; No or closing the dialog cancels the update.
    /// </summary>
    public partial class EnhancedSecurityCustomDialog : Form
    {
        public EnhancedSecurityCustomDialog()
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            iconPictureBox.Image = SystemIcons.Warning.ToBitmap();
            Dbg.DebugTrace("()");
        }
    }
}
