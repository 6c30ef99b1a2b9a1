using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Resources;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>The main window as Program.Main runs it, started once with two stand-in cameras.</summary>
    public sealed class MainWindowFixture : IDisposable
    {
        public const string Onvif = "10.77.0.31", Cgi = "10.77.0.32";
        public readonly Cameras Cameras = new Cameras(
            "ip=" + Onvif + "/24 kind=onvif name=Lobby model=IPC-2000",
            "ip=" + Cgi + "/24 kind=cgi name=Stairs model=CGI-1000");
        public readonly DiscoveryToolForm Form;

        public MainWindowFixture()
        {
            // Both protocols are searched (Tools > Options, Search protocol).
            Form = Ui.Run(() => { var form = new DiscoveryToolForm { SearchCgi = true }; form.Show(); return form; });
        }

        public ListView List { get { return Ui.Field<ListView>(Form, "devicesListView"); } }

        /// <summary>The rows as the window shows them: status label, name, host name, address, model, product code, manufacturer, firmware, MAC.</summary>
        public List<string[]> Rows()
        {
            return Ui.Run(() => List.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList());
        }

        public string[] Row(string ip)
        {
            return Rows().FirstOrDefault(r => r[3] == ip);
        }

        public void Click(string item)
        {
            Ui.Run(() => Ui.Field<ToolStripItem>(Form, item).PerformClick());
        }

        public void Dispose()
        {
            Ui.Run(() => Form.Close());
            Cameras.Dispose();
        }
    }

    [Collection("Cameras")]
    public class MainWindowTests : IClassFixture<MainWindowFixture>
    {
        readonly MainWindowFixture w;

        public MainWindowTests(MainWindowFixture fixture)
        {
            w = fixture;
            Assert.True(Ui.Until(() => "Lobby" == w.Row(MainWindowFixture.Onvif)?[1] && "Stairs" == w.Row(MainWindowFixture.Cgi)?[1], 90), "the first search lists both cameras");
        }

        [Fact]
        public void Start_ShowsTheListWithItsColumnsAndTheFirstSearchListsTheCameras()
        {
            Assert.Equal(9, Ui.Run(() => w.List.Columns.Count));
            Assert.All(Ui.Run(() => w.List.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToList()), t => Assert.False(string.IsNullOrEmpty(t)));
            Assert.Contains(Cameras.Nic, Devices.Instance.selectedSubNets);
            Assert.Equal("Lobby", w.Row(MainWindowFixture.Onvif)[1]);
            Assert.Equal("Stairs", w.Row(MainWindowFixture.Cgi)[1]);
        }

        [Fact]
        public void Search_ListsOnvifAndCgiCamerasWithNameAddressMacAndModel()
        {
            w.Click("searchForDevices");
            foreach (string ip in new[] { MainWindowFixture.Onvif, MainWindowFixture.Cgi })
            {
                // The rows are rebuilt by the search and filled in by the window's next display update.
                string name = Cameras.State(ip, "System.FriendlyName");
                Assert.True(Ui.Until(() => name == w.Row(ip)?[1], 20), ip);
                string[] row = w.Row(ip);
                Assert.Equal(Cameras.State(ip, "System.ModelName"), row[4]);
                Assert.Equal(Cameras.State(ip, "Network.MacAddress"), row[8]);
            }
        }

        [Fact]
        public void FilterBar_NarrowsTheListAndClearRestoresIt()
        {
            int all = w.Rows().Count;
            Ui.Run(() =>
            {
                Ui.Field<ToolStripComboBox>(w.Form, "filterToolStripComboBox").SelectedIndex = 0;
                Ui.Field<ToolStripTextBox>(w.Form, "filterToolStripTextBox").Text = "lobby";
            });
            w.Click("filterToolStripApplyButton");
            Assert.Equal(new[] { MainWindowFixture.Onvif }, w.Rows().Select(r => r[3]));
            w.Click("filterToolStripClearButton");
            Assert.Equal(all, w.Rows().Count);
        }

        [Fact]
        public void SaveDevicesList_WritesTheCsvOfTheListedCameras()
        {
            string file = Path.Combine(Path.GetTempPath(), "camlist-" + Guid.NewGuid().ToString("N") + ".csv");
            Ui.Answer = form =>
            {
                // The save dialog: its file name box gets our path, then Save.
                var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.Text.EndsWith(".csv"));
                if (null == name) return false;
                name.Text = file;
                form.AcceptButton.PerformClick();
                return true;
            };
            try
            {
                w.Click("saveDevicesListToolStripMenuItem1");
            }
            finally
            {
                Ui.Answer = null;
            }
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(w.Rows().Count + 1, lines.Length);
            Assert.Contains(lines, l => l.Contains(MainWindowFixture.Onvif) && l.Contains("Lobby"));
            Assert.Contains(lines, l => l.Contains(MainWindowFixture.Cgi) && l.Contains("Stairs"));
        }

        [Fact]
        public void ConfigureIp_WithNoDeviceSelected_GivesItsMessage()
        {
            Ui.Run(() => w.List.SelectedItems.Clear());
            lock (Ui.Messages) Ui.Messages.Clear();
            w.Click("configureIPToolStripButton");
            var resources = new ResourceManager("DiscoveryTool.Properties.Resources", typeof(DiscoveryToolForm).Assembly);
            Assert.Equal(new[] { resources.GetString("NETWORK_SETTINGS_CANNOT_CONFIGURE_CONFLICTED") }, Ui.Messages);
        }
    }
}
