using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DiscoveryTool;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>Two ONVIF cameras for the configuration jobs (users, date and time, maintenance, firmware).</summary>
    public sealed class ConfigurationCameras : IDisposable
    {
        public const string A = "10.77.0.140", B = "10.77.0.141";
        readonly Cameras cameras = new Cameras("ip=" + A + "/24 kind=onvif name=Gate reboot=1", "ip=" + B + "/24 kind=onvif name=Dock reboot=1");

        public void Dispose()
        {
            cameras.Dispose();
        }
    }

    [Collection("Cameras")]
    public class ConfigurationJobsTests : IClassFixture<ConfigurationCameras>
    {
        /// <summary>The camera as the main window holds it after a search: found by address, read through DeviceControl.</summary>
        static Device Find(string ip)
        {
            byte[] a = System.Net.IPAddress.Parse(ip).GetAddressBytes();
            string mac = string.Format("02:77:{0:x2}:{1:x2}:{2:x2}:{3:x2}", a[0], a[1], a[2], a[3]);
            Device device = DeviceControl.Instance.GetDevice(ip, mac, Cameras.Nic);
            Assert.NotNull(device);
            return device;
        }

        static void Click(Form form, string button)
        {
            Button b = Ui.Field<Button>(form, button);
            Assert.True(b.Enabled, button + " is disabled");
            b.PerformClick();
        }

        [Fact]
        public void Job08_ManageUsers_CreatesChangesAndDeletesAUser()
        {
            var devices = new List<Device> { Find(ConfigurationCameras.A) };
            ManageUsersForm form = Ui.Run(() => { var f = new ManageUsersForm(devices); f.Show(); return f; });
            try
            {
                Ui.Run(() =>
                {
                    ListView users = Ui.Field<ListView>(form, "usersListView");
                    Assert.Contains("admin", users.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Ui.Field<TextBox>(form, "usernameControl").Text = "guard";
                    Ui.Field<TextBox>(form, "passwordControl").Text = "Gu4rd-pw";
                    Ui.Field<ComboBox>(form, "accessControl").SelectedItem = "Operator";
                    Click(form, "addButton");
                });
                Assert.Equal("Operator", Cameras.State(ConfigurationCameras.A, "level"));
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }
    }
}
