/*
 * Drives the main window through its toolbar, menu and filter controls, and checks what it lists
 * against the state each camera reports. One MainWindowFixture is built for the class and shared
 * by every test, so tests see each other's effects. For that reason the constructor re-checks the
 * first search before each test, and the filter and save tests compare against the row count at
 * their start rather than a fixed number. The Cameras collection keeps these tests from running
 * alongside the other camera test classes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Resources;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>The main window as Program.Main runs it, started once with two stand-in cameras.</summary>
    public sealed class MainWindowFixture : MainWindow
    {
        /// <summary>
        /// Each address is passed both in the address array and as the ip= of one camera
        /// description, so that one ONVIF and one CGI camera are covered.
        /// </summary>
        public const string Onvif = "10.77.0.31", Cgi = "10.77.0.32";

        /// <summary>
        /// xUnit builds this once for the whole MainWindowTests class through IClassFixture.
        /// </summary>
        public MainWindowFixture()
            : base(new[] { Onvif, Cgi }, "ip=" + Onvif + "/24 kind=onvif name=Lobby model=IPC-2000", "ip=" + Cgi + "/24 kind=cgi name=Stairs model=CGI-1000")
        {
        }
    }

    [Collection("Cameras")]
    public class MainWindowTests : IClassFixture<MainWindowFixture>
    {
        /// <summary>
        /// The shared window: a selection, filter text or renamed camera left by one test is still
        /// there in the next.
        /// </summary>
        readonly MainWindowFixture w;

        public MainWindowTests(MainWindowFixture fixture)
        {
            w = fixture;
            // This runs before every test, not only the first. The null-conditional index keeps a
            // row that is not listed yet from throwing while both names are awaited in column 1.
            Assert.True(Ui.Until(() => "Lobby" == w.Row(MainWindowFixture.Onvif)?[1] && "Stairs" == w.Row(MainWindowFixture.Cgi)?[1], 90), "the first search lists both cameras");
        }

        [Fact]
        public void Start_ShowsTheListWithItsColumnsAndTheFirstSearchListsTheCameras()
        {
            // Nine columns are expected; the tests below read the name at index 1, the address at
            // 3, the model at 4 and the MAC at 8.
            Assert.Equal(9, Ui.Run(() => w.List.Columns.Count));
            Assert.All(Ui.Run(() => w.List.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToList()), t => Assert.False(string.IsNullOrEmpty(t)));
            // The first search must have covered the cameras' network interface.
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
            // The count is taken first, since earlier tests on the shared window may have changed
            // the list.
            int all = w.Rows().Length;
            Ui.Run(() =>
            {
                // Index 0 picks the first filter field; "lobby" is expected to match "Lobby", so
                // the match ignores case.
                Ui.Field<ToolStripComboBox>(w.Form, "filterToolStripComboBox").SelectedIndex = 0;
                Ui.Field<ToolStripTextBox>(w.Form, "filterToolStripTextBox").Text = "lobby";
            });
            w.Click("filterToolStripApplyButton");
            // Only the Lobby camera's address, from column 3, may remain.
            Assert.Equal(new[] { MainWindowFixture.Onvif }, w.Rows().Select(r => r[3]));
            w.Click("filterToolStripClearButton");
            Assert.Equal(all, w.Rows().Length);
        }

        [Fact]
        public void RefreshSnapshot_ReplacesTheCameraPictureInPlace()
        {
            Device device = Devices.Instance.detectedDevices.First(d => d.IpAddress == MainWindowFixture.Onvif);
            var picture = new Bitmap(64, 48);
            picture.SetResolution(96, 96);
            // A 64×48, 96 dpi picture becomes the device's snapshot before the image list is asked
            // to take it.
            device.Snapshot = picture;
            // The method is non-public, so it is found by reflection; it takes the device and a
            // force flag and returns an int.
            MethodInfo add = typeof(DiscoveryToolForm).GetMethod("AddSnapshotToImageList", BindingFlags.Instance | BindingFlags.NonPublic);
            // Each call yields the method's returned int and the snapshot image list's count after
            // the call.
            Func<bool, int[]> refresh = force => Ui.Run(() => new[] { (int)add.Invoke(w.Form, new object[] { device, force }),
                Ui.Field<ImageList>(w.Form, "devicesSnapshotList").Images.Count });

            int[] first = refresh(false);
            Assert.NotEqual(0, first[0]);
            // A forced refresh must return the same index and leave the count unchanged: the
            // picture is replaced in place, not appended.
            Assert.Equal(first, refresh(true));
        }

        [Fact]
        public void SaveDevicesList_WritesTheCsvOfTheListedCameras()
        {
            // A fresh GUID in the name keeps repeated runs from reading an older file.
            string file = Path.Combine(Path.GetTempPath(), "camlist-" + Guid.NewGuid().ToString("N") + ".csv");
            w.Click("saveDevicesListToolStripMenuItem1", form =>
            {
                // The save dialog: its file name box gets our path, then Save.
                var name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.Text.EndsWith(".csv"));
                if (null == name) return false;
                name.Text = file;
                form.AcceptButton.PerformClick();
                return true;
            });
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            // One header line plus one line per listed row.
            Assert.Equal(w.Rows().Length + 1, lines.Length);
            Assert.Contains(lines, l => l.Contains(MainWindowFixture.Onvif) && l.Contains("Lobby"));
            Assert.Contains(lines, l => l.Contains(MainWindowFixture.Cgi) && l.Contains("Stairs"));
        }

        [Fact]
        public void ConfigureIp_WithNoDeviceSelected_GivesItsMessage()
        {
            // The shared window may still hold a selection from an earlier test.
            Ui.Run(() => w.List.SelectedItems.Clear());
            w.Click("configureIPToolStripButton");
            var resources = new ResourceManager("DiscoveryTool.Properties.Resources", typeof(DiscoveryToolForm).Assembly);
            // Exactly this one message is expected, read from the same resource set the form uses.
            Assert.Equal(new[] { resources.GetString("NETWORK_SETTINGS_CANNOT_CONFIGURE_CONFLICTED") }, Ui.Messages);
        }
    }
}
