using System;
using System.Threading;
using System.Windows.Forms;

namespace DiscoveryTool
{
    static class Program
    {
        /// <summary>
        /// True once <see cref="Main"/> has started the tool as its own process; false while its
        /// classes are hosted by another program.
        /// </summary>
        public static bool IsRunningStandalone { get; private set; }

        /// <summary>
        /// The local NIC addresses chosen for searching, as <see cref="Devices.selectedSubNets"/> holds them.
        /// </summary>
        public static string[] SelectedSubnetList
        {
            get { return Devices.Instance.selectedSubNets.ToArray(); }
        }

        /// <summary>
        /// Applies the current UI culture to a form: its reading direction follows the culture.
        /// </summary>
        /// <param name="form"></param>
        public static void ApplyCultureInfo(Form form)
        {
            bool rightToLeft = Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
            form.RightToLeft = rightToLeft ? RightToLeft.Yes : RightToLeft.No;
            form.RightToLeftLayout = rightToLeft;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            IsRunningStandalone = true;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DiscoveryToolForm());
        }
    }
}
