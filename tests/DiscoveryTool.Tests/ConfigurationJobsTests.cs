/*
 * Drives the user, date-and-time, maintenance and firmware dialogs against two cameras, and calls
 * onvifClient and DeviceControl directly against the same cameras. The ConfigurationCameras
 * fixture starts both cameras once for the class and disposes them afterwards. Each test finds a
 * Device through DeviceControl.Instance.GetDevice and opens a form with WithForm. It sets controls
 * by field name through Ui.Run and presses buttons with Click. File dialogs are answered through
 * Ui.Answer and message boxes through Ui.Reply, and WithForm clears both when the form closes.
 * Results are checked on the camera itself, through Cameras.State or by matching the JSON its
 * /_stub/state page returns. The tests change hostnames, users, time settings and firmware, and
 * later reads see those changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using TORLEVO.Enterprise.OnvifClient;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>Two ONVIF cameras for the configuration jobs (users, date and time, maintenance, firmware).</summary>
    public sealed class ConfigurationCameras : IDisposable
    {
        /// <summary>
        /// The test class takes these same constants, so Find and the raw service URLs reach the
        /// cameras this fixture started.
        /// </summary>
        public const string A = "10.77.0.140", B = "10.77.0.141";
        /// <summary>
        /// Created as a field of the class fixture, so xUnit builds both cameras once for all tests
        /// of ConfigurationJobsTests and disposes them after the last one.
        /// </summary>
        readonly Cameras cameras = new Cameras("ip=" + A + "/24 kind=onvif name=Gate reboot=1", "ip=" + B + "/24 kind=onvif name=Dock reboot=1");

        public void Dispose()
        {
            cameras.Dispose();
        }
    }

    /// <summary>
    /// Jobs 8-11 (users, date and time, maintenance, firmware) from their forms through DeviceControl to
    /// the stand-in cameras; onvifClient's and DeviceControl's own calls against them.
    /// </summary>
    [Collection("Cameras")]
    public class ConfigurationJobsTests : IClassFixture<ConfigurationCameras>
    {
        const string A = ConfigurationCameras.A, B = ConfigurationCameras.B;
        /// <summary>
        /// Shared by the maintenance and firmware tests; each test deletes or overwrites its own
        /// file before use, so a leftover file from an earlier run cannot satisfy an assertion.
        /// </summary>
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "ConfigurationJobsTests");

        /// <summary>
        /// The static constructor runs before any test. It sets the static property through
        /// reflection and loads the time zones from Device's assembly, which the date-and-time
        /// dialog and the POSIX conversion in job 9 read.
        /// </summary>
        static ConfigurationJobsTests()
        {
            // The program reads TimeZones.xml from its entry assembly (DiscoveryTool.exe); here that is the test runner.
            typeof(DiscoveryHelper).GetProperty("AllTimeZoneHelpers").SetValue(null, DiscoveryHelper.TimeZoneHelperCollection.FromEmbeddedResource(typeof(Device).Assembly, null));
        }

        /// <summary>The camera as the main window holds it after a search: found by address and read through DeviceControl.</summary>
        static Device Find(string ip)
        {
            // The MAC passed below is built from the four address bytes in lowercase hex. For
            // example, bytes 1, 2, 3, 4 give 02:77:01:02:03:04.
            byte[] a = IPAddress.Parse(ip).GetAddressBytes();
            Device device = DeviceControl.Instance.GetDevice(ip, string.Format("02:77:{0:x2}:{1:x2}:{2:x2}:{3:x2}", a[0], a[1], a[2], a[3]), Cameras.Nic);
            // Fails here, before any form opens, when GetDevice returns null for the address.
            Assert.NotNull(device);
            return device;
        }

        /// <summary>Shows the form (its Load and Shown run the dialog's own queries), runs the steps, closes it.</summary>
        static void WithForm<T>(Func<T> create, Action<T> steps) where T : Form
        {
            // The form is created and shown on the UI thread. Steps then run on the test thread,
            // so every control access inside them is wrapped in Ui.Run again.
            T form = Ui.Run(() => { T f = create(); f.Show(); return f; });
            try
            {
                steps(form);
            }
            finally
            {
                // Both handlers are cleared before closing, so an answer set by one test cannot
                // reply to a dialog in the next. This runs in finally, so a failed assertion still
                // closes the form.
                Ui.Answer = null;
                Ui.Reply = null;
                Ui.Run(() => form.Close());
            }
        }

        static void Click(Form form, string button)
        {
            Ui.Run(() =>
            {
                Button b = Ui.Field<Button>(form, button);
                // Asserting enabled and visible makes the test fail instead of pressing a button
                // that a user could not reach, for example one on a tab that is not selected.
                Assert.True(b.Enabled && b.Visible, button + " cannot be clicked");
                b.PerformClick();
            });
        }

        /// <summary>Answers the program's file dialogs (Mono's CommonDialog form) with the path given.</summary>
        static Func<Form, bool> Files(Func<string> path)
        {
            return form =>
            {
                // Only a form whose type name is DialogForm is answered; false is returned for any
                // other form.
                if ("DialogForm" != form.GetType().Name)
                {
                    return false;
                }
                // The path is read through the Func at the moment the dialog appears. This lets
                // job 10 switch from the backup file to the log file between clicks. The first
                // DropDown-style combo takes the name, and the accept button confirms it.
                form.Controls.OfType<ComboBox>().First(c => ComboBoxStyle.DropDown == c.DropDownStyle).Text = path();
                ((Button)form.AcceptButton).PerformClick();
                return true;
            };
        }

        static string Json(string ip)
        {
            using (var web = new WebClient())
            {
                // Each call opens a new WebClient and downloads the camera's whole state as text,
                // so the readers below always see the current values.
                return web.DownloadString("http://" + ip + "/_stub/state");
            }
        }

        /// <summary>"password level" of a camera's user, null when the camera has no such user.</summary>
        static string User(string ip, string name)
        {
            // The pattern expects name, password and level in that order with only whitespace
            // between. The name is inserted into the pattern as given, which the plain names used
            // here match literally.
            Match m = Regex.Match(Json(ip), "\"name\":\\s*\"" + name + "\",\\s*\"password\":\\s*\"([^\"]*)\",\\s*\"level\":\\s*\"([^\"]*)\"");
            // For example, user guard with password Gu4rd-pw and level Operator yields "Gu4rd-pw
            // Operator".
            return m.Success ? m.Groups[1].Value + " " + m.Groups[2].Value : null;
        }

        /// <summary>How often the camera has started (it logs each start, also after a reboot).</summary>
        static int Starts(string ip)
        {
            // Counts occurrences of " started at " in the state text. Callers read it before an
            // action and then wait for it to grow by one per restart.
            return Regex.Matches(Json(ip), " started at ").Count;
        }

        static string Text(string resource)
        {
            // The expected messages come from the program's own Resources class, read through
            // reflection, so they match the text the forms actually put in rows and message boxes.
            return (string)typeof(Device).Assembly.GetType("DiscoveryTool.Properties.Resources")
                .GetProperty(resource, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }

        // ---------------------------------------------------------------- job 8
        [Fact]
        public void Job08_ManageUsers_AddsChangesAndDeletesAUserOnEveryCamera()
        {
            // Both cameras are passed, so each add, change and delete must reach each of them.
            var devices = new List<Device> { Find(A), Find(B) };
            WithForm(() => new ManageUsersForm(devices), form =>
            {
                ListView users = Ui.Field<ListView>(form, "usersListView");
                Func<string[]> names = () => Ui.Run(() => users.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
                Action<string, string, string> type = (name, password, level) => Ui.Run(() =>
                {
                    Ui.Field<TextBox>(form, "usernameControl").Text = name;
                    Ui.Field<TextBox>(form, "passwordControl").Text = password;
                    Ui.Field<ComboBox>(form, "accessControl").SelectedItem = level;
                });
                // This passes only after the form has loaded the existing users while it was
                // shown.
                Assert.Contains("admin", names());

                type("guard", "Gu4rd-pw", "Operator");
                Click(form, "addButton");
                Assert.Equal("Gu4rd-pw Operator", User(A, "guard"));
                Assert.Equal("Gu4rd-pw Operator", User(B, "guard"));
                Assert.Contains("guard", names());

                // Same name with a new password and level: setButton changes the existing user
                // rather than adding one.
                type("guard", "N3w-pw", "User");
                Click(form, "setButton");
                Assert.Equal("N3w-pw User", User(A, "guard"));

                // Deleting needs only the name, so the password is left empty.
                type("guard", "", "User");
                Click(form, "deleteButton");
                Assert.Null(User(A, "guard"));
                Assert.Null(User(B, "guard"));
                Assert.DoesNotContain("guard", names());
            });
        }

        /// <summary>After the camera's password changed: the typed credentials become the master and override the device's own.</summary>
        [Fact]
        public void ManageUsers_MasterAndOverrideCredentials()
        {
            Device device = Find(B);
            try
            {
                WithForm(() => new ManageUsersForm(new List<Device> { device }), form =>
                {
                    // Answers Yes to every message box the form raises during this test.
                    Ui.Reply = text => DialogResult.Yes;
                    Action<string, string, string> type = (name, password, level) => Ui.Run(() =>
                    {
                        Ui.Field<TextBox>(form, "usernameControl").Text = name;
                        Ui.Field<TextBox>(form, "passwordControl").Text = password;
                        Ui.Field<ComboBox>(form, "accessControl").SelectedItem = level;
                    });
                    // Changing admin's password makes the device's stored admin/admin login stop
                    // working. The following steps make the form use the new login instead.
                    type("admin", "S3cret", "Administrator");
                    Click(form, "setButton");
                    Assert.Equal("S3cret Administrator", User(B, "admin"));

                    type("admin", "S3cret", "Administrator");
                    Click(form, "selectMasterButton");
                    // Master mode takes the typed name and password and reports the flag as True.
                    Assert.Equal("True admin S3cret", Ui.Run(() => form.UserSetMasterAccount + " " + form.MasterUsername + " " + form.MasterPassword));

                    type("admin", "S3cret", "Administrator");
                    Click(form, "overrideButton");
                    // Override writes the credentials onto this Device object with
                    // SecurityType.OverriddenCredentials.
                    Assert.Equal(SecurityType.OverriddenCredentials + " admin S3cret", device.SecurityType + " " + device.Username + " " + device.Password);
                    // The device row is checked before adding a user.
                    Ui.Run(() => Ui.Field<ListView>(form, "deviceListView").Items[0].Checked = true);
                    type("temp", "T3mp-pw", "User");
                    Click(form, "addButton");
                    Assert.Equal("T3mp-pw User", User(B, "temp"));
                    type("temp", "", "User");
                    Click(form, "deleteButton");
                    Assert.Null(User(B, "temp"));
                });
            }
            finally
            {
                // Logs in with S3cret and sets admin's password back to admin, so later tests that
                // use admin/admin still work. It sits in finally, so it runs even after a failed
                // assertion.
                onvifClient.FnSetUser(Cameras.Nic, "http://" + B + "/onvif/device_service", "admin", "S3cret", "admin", "admin", 0);
            }
        }

        // ---------------------------------------------------------------- job 9
        [Fact]
        public void Job09_DateTime_SetsNtpServerAndTimeZoneOnEveryCamera()
        {
            var devices = new List<Device> { Find(A), Find(B) };
            // The form gets DeviceControl's master login; the later reopen below passes empty
            // strings instead.
            WithForm(() => new NTPServerForm(devices, DeviceControl.MasterUsername, DeviceControl.MasterPassword), form =>
            {
                Ui.Run(() =>
                {
                    // This radio button takes the NTP server path, so the camera's NTP is enabled
                    // with the typed server.
                    Ui.Field<RadioButton>(form, "serverTimeRadioButton").Checked = true;
                    Ui.Field<TextBox>(form, "ntpServerControl").Text = "ntp.example.org";
                    Ui.Field<ComboBox>(form, "timeZoneCombo").SelectedItem = "(UTC-05:00) America/New_York";
                    Ui.Field<CheckBox>(form, "dstCheckBox").Checked = true;
                });
                Click(form, "okButton");
                // Expects one row per camera, and each row's text must be the success message.
                Assert.Equal(new[] { Text("NTP_CONFIG_SUCCESS"), Text("NTP_CONFIG_SUCCESS") },
                    Ui.Run(() => Ui.Field<ListView>(form, "deviceListView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            });
            foreach (string ip in new[] { A, B })
            {
                Assert.Equal("ntp.example.org", Cameras.State(ip, "Time.NTP.Server"));
                Assert.Equal("1", Cameras.State(ip, "Time.NTP.Enabled"));
                // The chosen zone with DST checked is stored as a POSIX TZ string, including its
                // DST rule.
                Assert.Equal("EST5EDT,M3.2.0,M11.1.0", Cameras.State(ip, "Time.ServerTime.TimeZone"));
            }
            // Opened again, the dialog shows what the camera now holds.
            WithForm(() => new NTPServerForm(new List<Device> { Find(A) }, "", ""), form => Assert.Equal("(UTC-05:00) America/New_York ntp.example.org",
                Ui.Run(() => Ui.Field<ComboBox>(form, "timeZoneCombo").Text + " " + Ui.Field<TextBox>(form, "ntpServerControl").Text)));
        }

        /// <summary>Sync to computer: manual time from the PC's clock, in a zone whose DST the user turned off.</summary>
        [Fact]
        public void DateTime_SyncToComputer_SetsTheClockAndTheStandardTimeZone()
        {
            Device device = Find(A);
            // Set to True first, so the assertion further down shows the form switched it to
            // False.
            device.TimeUsesNtp = BooleanFlag.True;
            // Puts the camera on manual time with an old fixed clock and GMT0. The later check,
            // that the clock is within a minute of now, can then only pass if the form set it.
            Assert.Equal(0, onvifClient.FnSetSystemDateAndTime(Cameras.Nic, "http://" + A + "/onvif/device_service", "admin", "admin", true, false, "GMT0", 2001, 2, 3, 4, 5, 6));
            WithForm(() => new NTPServerForm(new List<Device> { device }, "", ""), form =>
            {
                Ui.Run(() =>
                {
                    Ui.Field<RadioButton>(form, "computerTimeRadioButton").Checked = true;
                    Ui.Field<ComboBox>(form, "timeZoneCombo").SelectedItem = "(UTC+01:00) Europe/Berlin";
                    Ui.Field<CheckBox>(form, "dstCheckBox").Checked = false;
                });
                Click(form, "okButton");
                Assert.Equal(Text("NTP_CONFIG_SUCCESS"), Ui.Run(() => Ui.Field<ListView>(form, "deviceListView").Items[0].Text));
            });
            Assert.Equal("0", Cameras.State(A, "Time.NTP.Enabled"));
            Assert.Equal(BooleanFlag.False, device.TimeUsesNtp);
            // POSIX inverts the sign, so UTC+01:00 with DST turned off is stored as GMT-1 with no
            // DST rule.
            Assert.Equal("GMT-1", Cameras.State(A, "Time.ServerTime.TimeZone"));
            // The camera's UTC time must be within one minute of the test machine's clock.
            Assert.InRange(DateTime.Parse(Cameras.State(A, "utc")).ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            // A zone whose offset has minutes keeps them.
            Assert.Equal("IST-5:30", DiscoveryHelper.GetPosixStandardTimeOnlyFromTimeZoneInfo(TimeZoneInfo.CreateCustomTimeZone("India Standard Time", TimeSpan.FromMinutes(330), "India", "IST")));
        }

        // ---------------------------------------------------------------- job 10
        [Fact]
        public void Job10_Maintenance_HostnameBackupRestoreAndSystemLog()
        {
            // Old files are deleted, so the reads below can only see what this run saved.
            Directory.CreateDirectory(Folder);
            string backup = Path.Combine(Folder, "gate.xbk"), log = Path.Combine(Folder, "gate.xlg");
            File.Delete(backup);
            File.Delete(log);
            // Captured by the file-dialog handler on the next line; it is switched to the log path
            // before getSystemLogButton is clicked.
            string file = backup;
            WithForm(() => new MaintenanceForm(new List<Device> { Find(A) }), form =>
            {
                Ui.Answer = Files(() => file);
                // The tab is selected first because a button on a hidden page fails Click's
                // visibility check.
                Action<string> tab = page => Ui.Run(() => Ui.Field<TabControl>(form, "tabControl").SelectedTab = Ui.Field<TabPage>(form, page));
                Action<string> hostname = name =>
                {
                    tab("identityTab");
                    Ui.Run(() => Ui.Field<TextBox>(form, "hostnameControl").Text = name);
                    Click(form, "setHostnameButton");
                    Assert.Equal(name, Cameras.State(A, "System.Hostname"));
                    // Switches back to the files tab so the backup, restore and log buttons are
                    // visible again.
                    tab("filesTab");
                };
                hostname("gate-east");

                Click(form, "getBackupFilesButton");
                using (var saved = File.OpenRead(backup))
                {
                    // The saved backup is an XML-serialized DeviceNamedFileCollection. Single()
                    // also asserts it holds exactly one file.
                    var files = (DeviceNamedFileCollection)new XmlSerializer(typeof(DeviceNamedFileCollection)).Deserialize(saved);
                    Assert.Contains("System.Hostname=gate-east", System.Text.Encoding.UTF8.GetString(files.Files.Single().FileData));
                }
                // The hostname is changed after the backup, so the restore must bring back
                // gate-east to pass.
                hostname("gate-west");
                int starts = Starts(A);
                Click(form, "restoreBackupFilesButton");
                Assert.Equal("gate-east", Cameras.State(A, "System.Hostname"));
                // A restore restarts the camera, which shows up as one more " started at " entry
                // in its log.
                Assert.True(Ui.Until(() => starts + 1 == Starts(A), 20), "the camera restarts after a restore");

                file = log;
                Click(form, "getSystemLogButton");
                // The camera's log records the most recent hostname change, gate-west.
                Assert.Contains("hostname set to gate-west", File.ReadAllText(log));
            });

            // Two cameras, none selected, "selected" chosen: Apply asks for a camera instead of failing.
            WithForm(() => new MaintenanceForm(new List<Device> { Find(A), Find(B) }), form =>
            {
                Ui.Run(() =>
                {
                    Ui.Field<TabControl>(form, "tabControl").SelectedTab = Ui.Field<TabPage>(form, "networkTab");
                    // No row is selected, yet setSelectedControl asks to apply to the selected
                    // cameras.
                    Ui.Field<ListView>(form, "deviceListView").SelectedItems.Clear();
                    Ui.Field<RadioButton>(form, "setSelectedControl").Checked = true;
                    Ui.Field<Control>(form, "subnetMaskControl").Text = "255.255.255.0";
                });
                // Ui.Messages is cleared under its lock, so the assertion only sees messages
                // raised by this click.
                lock (Ui.Messages) Ui.Messages.Clear();
                Click(form, "networkApplyButton");
                Assert.Contains(Text("MAINTENANCE_NEED_DEVICE"), Ui.Messages);
            });
        }

        /// <summary>Support information over the URI the camera gives, reboot, hard factory default.</summary>
        [Fact]
        public void Maintenance_SupportInformationRebootAndFactoryDefault()
        {
            Directory.CreateDirectory(Folder);
            string support = Path.Combine(Folder, "gate.xsi");
            File.Delete(support);
            // Sets a hostname before the form opens, so the hard reset below visibly replaces it.
            Assert.Equal(0, onvifClient.FnSetHostname(Cameras.Nic, "http://" + A + "/onvif/device_service", "admin", "admin", "gate-north"));
            WithForm(() => new MaintenanceForm(new List<Device> { Find(A) }), form =>
            {
                Ui.Answer = Files(() => support);
                Action<string> tab = page => Ui.Run(() => Ui.Field<TabControl>(form, "tabControl").SelectedTab = Ui.Field<TabPage>(form, page));
                tab("filesTab");
                Click(form, "getSupportInformationButton");
                // The support file is fetched from the URI the camera gives and saved to the
                // chosen path.
                Assert.Contains("Support information of IPC-2000", File.ReadAllText(support));

                tab("resetTab");
                int starts = Starts(A);
                Click(form, "rebootButton");
                // The reboot result message is the resource format filled with the success status
                // and the camera's reply text.
                Assert.Contains(string.Format(Text("MAINTENANCE_REBOOT_RESULT"), Text("MAINTENANCE_STATUS_SUCCESS"), "Rebooting in 1 seconds"), Ui.Messages);
                Assert.True(Ui.Until(() => starts + 1 == Starts(A), 20));

                Click(form, "hardResetButton");
                // starts + 2 because the reboot and the hard reset each add one start.
                Assert.True(Ui.Until(() => starts + 2 == Starts(A), 20));
                // After the hard reset, gate-north is replaced by the camera's factory hostname.
                Assert.Equal("ipc-2000-4d008c", Cameras.State(A, "System.Hostname"));
            });
        }

        // ---------------------------------------------------------------- job 11
        [Fact]
        public void Job11_FirmwareUpgrade_InstallsTheImageAndReportsEachCamera()
        {
            Directory.CreateDirectory(Folder);
            string good = Path.Combine(Folder, "good.bin"), bad = Path.Combine(Folder, "bad.bin");
            // The good image names the camera's own model; the bad one names another model, which
            // the camera rejects.
            File.WriteAllText(good, "Model=IPC-2000\nVersion=2.0.1\n");
            File.WriteAllText(bad, "Model=XYZ-9\nVersion=9.9\n");
            // Each tuple holds the image path, the firmware expected afterwards, the row's final
            // ImageIndex and the expected status text. The bad run still expects 2.0.1 because the
            // good run went first and the rejected image must not change it.
            foreach (var run in new[] { Tuple.Create(good, "2.0.1", 2, Text("FIRMWARE_UPGRADE_STATUS_SUCCESS")), Tuple.Create(bad, "2.0.1", 1, Text("FIRMWARE_UPGRADE_INVALID_MESSAGE")) })
            {
                int starts = Starts(A);
                var devices = new List<Device> { Find(A) };
                // As Tools > Upgrade firmware opens it: modal over the main window (a plain form here).
                Form main = Ui.Run(() => { var m = new Form(); m.Show(); return m; });
                FirmwareUpgradeForm form = Ui.Run(() => new FirmwareUpgradeForm(devices));
                // ShowDialog is posted rather than called, so its modal loop runs on the UI thread
                // without blocking this Ui.Run. The test then polls until the form is visible.
                Ui.Run(() => SynchronizationContext.Current.Post(_ => form.ShowDialog(), null));
                try
                {
                    Assert.True(Ui.Until(() => Ui.Run(() => form.Visible), 20), "the firmware form opens");
                    // Answers Yes to the confirmation the form asks for before upgrading.
                    Ui.Reply = text => DialogResult.Yes;
                    Ui.Run(() => Ui.Field<TextBox>(form, "fileTextBox").Text = run.Item1);
                    Click(form, "okButton");
                    ListViewItem row = Ui.Run(() => Ui.Field<ListView>(form, "deviceListView").Items[0]);
                    // Waits up to 30 for the row's icon to reach the expected ImageIndex. On
                    // failure, the message shows the row text and its status column, sub-item 4.
                    Assert.True(Ui.Until(() => Ui.Run(() => row.ImageIndex) == run.Item3, 30), Ui.Run(() => row.Text + ": " + row.SubItems[4].Text));
                    Assert.Contains(run.Item4, Ui.Run(() => row.Text + " " + row.SubItems[4].Text));
                    // The OK button is now Close; the form ends and the main window takes input again.
                    Click(form, "okButton");
                    Assert.True(Ui.Until(() => Ui.Run(() => !form.Visible), 10), "Close ends the firmware form");
                    // Checks that ending the modal dialog re-enables the owner window.
                    Assert.True(Ui.Run(() => main.Enabled), "the main window takes input again");
                }
                finally
                {
                    Ui.Reply = null;
                    // Both forms are closed even when an assertion failed, so no modal loop is
                    // left running for the next run.
                    Ui.Run(() => { form.Close(); main.Close(); });
                }
                Assert.Equal(run.Item2, Cameras.State(A, "System.Version.Firmware"));
                // The accepted image restarts the camera once; the rejected one causes no restart.
                Assert.True(Ui.Until(() => starts + (run.Item1 == good ? 1 : 0) == Starts(A), 20));
            }
        }

        // ---------------------------------------------------------------- onvifClient
        /// <summary>onvifClient's own calls against the stand-in (OnvifClientTests checks the messages themselves).</summary>
        [Fact]
        public void OnvifClient_ReadsSetsBacksUpAndReportsFaults()
        {
            string service = "http://" + B + "/onvif/device_service";
            string model, firmware, serial, hardware, manufacturer, hostname;
            // The onvifClient calls return 0 on success.
            Assert.Equal(0, onvifClient.FnDevMgmntGetDeviceInfo(Cameras.Nic, service, "admin", "admin", out model, out firmware, out serial, out hardware, out manufacturer));
            Assert.Equal(new[] { "IPC-2000", "SN02770A4D008D", "Stand-in Cameras" }, new[] { model, serial, manufacturer });

            Assert.Equal(0, onvifClient.FnSetHostname(Cameras.Nic, service, "admin", "admin", "dock-one"));
            Assert.Equal(0, onvifClient.FnGetHostname(Cameras.Nic, service, "admin", "admin", out hostname));
            Assert.Equal("dock-one", hostname);
            Assert.Equal("dock-one", Cameras.State(B, "System.Hostname"));

            OnvifBackupFile[] files;
            string message;
            Assert.Equal(0, onvifClient.FnGetSystemBackup(Cameras.Nic, service, "admin", "admin", out files, out message));
            Assert.Contains("System.Hostname=dock-one", System.Text.Encoding.UTF8.GetString(files.Single().FileData));

            // A wrong password returns 2, and the next line shows the hostname stayed unchanged.
            Assert.Equal(2, onvifClient.FnSetHostname(Cameras.Nic, service, "admin", "wrong", "dock-two"));  // NotAuthorized
            Assert.Equal("dock-one", Cameras.State(B, "System.Hostname"));
        }

        // ---------------------------------------------------------------- DeviceControl
        /// <summary>DeviceControl.Instance as the forms call it: device information, then hostname, NTP and a user, each read back.</summary>
        [Fact]
        public void DeviceControl_ChangesHostnameNtpAndAUserAndReadsThemBack()
        {
            Device device = Find(B);
            // Find passes the MAC in lowercase hex, so it is upper-cased before comparing.
            Assert.Equal(new[] { "IPC-2000", "SN02770A4D008D", "02:77:0A:4D:00:8D" }, new[] { device.Model, device.SerialNumber, device.MacAddress.ToUpperInvariant() });

            Assert.True(DeviceControl.Instance.SetHostname(device, "dock-three"));
            Assert.Equal("dock-three", DeviceControl.Instance.GetHostname(device));

            Assert.Equal(TimeConfigurationResult.Success, DeviceControl.Instance.SetNtp(new DeviceConfigurationInfo(device), false, "10.77.0.5"));
            // The NTP server is read back through GetTimeInfo, which fills
            // device.NtpServerAddress.
            Assert.True(DeviceControl.Instance.GetTimeInfo(device));
            Assert.Equal("10.77.0.5", device.NtpServerAddress);

            Assert.True(DeviceControl.Instance.CreateUser(device, new UserInfo { Name = "viewer", Password = "V1ew-pw", Level = 2 }));
            Assert.Contains(DeviceControl.Instance.GetUsers(device), u => "viewer" == u.Name && 2 == u.Level);
            // The level number 2 appears on the camera as User.
            Assert.Equal("V1ew-pw User", User(B, "viewer"));
            // The user is deleted so it does not remain for other tests on this camera.
            Assert.True(DeviceControl.Instance.DeleteUser(device, new UserInfo { Name = "viewer" }));
        }
    }
}
