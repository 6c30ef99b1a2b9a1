/*
 * Fills a fixed About dialog from the assembly's own metadata: the constructor reads the product
 * name and version once, then writes them into the window title, a bold name label and a formatted
 * version label.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Help > About: the program's name and version, as its assembly states them.
    /// </summary>
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            Assembly assembly = typeof(AboutForm).Assembly;
            AssemblyProductAttribute product = assembly.GetCustomAttribute<AssemblyProductAttribute>();
            AssemblyInformationalVersionAttribute informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            // A missing or empty product attribute falls back to the assembly's simple name.
            string name = (null != product && !string.IsNullOrEmpty(product.Product)) ? product.Product : assembly.GetName().Name;
            // Prefers the informational version, a free-form string, over the numeric assembly
            // version.
            string version = (null != informationalVersion) ? informationalVersion.InformationalVersion : assembly.GetName().Version.ToString();

            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
            Text = string.Format(resources.GetString("$this.Format"), name);
            productLabel.Text = name;
            versionLabel.Text = string.Format(resources.GetString("versionLabel.Format"), version);
            Dbg.DebugTrace("{0} {1}", name, version);
        }
    }
}
