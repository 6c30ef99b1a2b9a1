/*
 * Tests that drive the bulk-job forms (licence upload, bulk licensing, bulk configuration, HTTPS
 * configuration and access control) against stub cameras, and then check both what the forms
 * report and what each camera recorded. The fixture discovers three cameras once per test class,
 * and each test reads them through All or Devices. A test first installs handlers that pick each
 * form that opens by its type, fill it in or read its rows, and set local variables. It then opens
 * the starting form, waits for those variables, and asserts on the rows it collected. It also
 * asserts on the camera state text fetched from each camera's /_stub/state page. Dispose clears
 * the handlers after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>
    /// Two CGI cameras (iAPI3, Digest and Basic) and one ONVIF camera (iAPI3, Basic), found as Diagnostics > Add device finds a
    /// camera (DeviceControl.GetDevice, then PopulateDevice as the main window does for a new device); a flex CGI camera for
    /// enhanced security alone.
    /// </summary>
    public sealed class BulkJobsFixture : IDisposable
    {
        /// <summary>
        /// These addresses are the keys of Devices and the values that report rows are matched
        /// against. Flex is outside the constructor's loop, so only the enhanced-security test uses
        /// it, after discovering it itself.
        /// </summary>
        public const string Lobby = "10.77.0.170", Stairs = "10.77.0.172", Gate = "10.77.0.173", Flex = "10.77.0.174";
        /// <summary>
        /// Each spec sets a stub camera's address, kind, identity and auth scheme. The mac, serial
        /// and product code values come back in the licence file, the saved request and the
        /// expected rows below.
        /// </summary>
        public readonly Cameras Cameras = new Cameras(
            "ip=" + Lobby + "/24 kind=onvif name=Lobby model=IPC-2000 mac=00:50:f9:00:01:70 productcode=IPS05-D serial=SN170 auth=basic",
            "ip=" + Stairs + "/24 kind=cgi name=Stairs model=CGI-1000 mac=00:50:f9:00:01:72 productcode=IPS02-D serial=SN172 auth=digest",
            "ip=" + Gate + "/24 kind=cgi name=Gate model=CGI-1000 mac=00:50:f9:00:01:73 productcode=IPS08-B serial=SN173 auth=basic",
            "ip=" + Flex + "/24 kind=cgi name=Flex model=CGI-1000 mac=00:50:f9:00:01:74 productcode=ADCi600F-D111 serial=SN174 auth=digest");
        /// <summary>
        /// Filled in the constructor, so it holds exactly the three cameras Lobby, Stairs and Gate.
        /// </summary>
        public readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();

        public BulkJobsFixture()
        {
            // Flex is left out on purpose: every "three rows" assertion in the tests depends on
            // this list.
            foreach (string ip in new[] { Lobby, Stairs, Gate })
            {
                // The camera's mac comes from its own stub state. This mirrors the main window,
                // which finds a device and then populates it.
                Device device = DeviceControl.Instance.GetDevice(ip, Cameras.State(ip, "mac"), Cameras.Nic);
                // A populate that returns false is treated the same as a camera that was not
                // found.
                if (null == device || !DeviceControl.Instance.PopulateDevice(device))
                {
                    // A constructor that throws leaves no object for the test framework to
                    // dispose, so the cameras are released here before the throw.
                    Cameras.Dispose();
                    throw new InvalidOperationException("camera not found: " + ip);
                }
                Devices[ip] = device;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so a form that changes its list cannot change Devices.
        /// </summary>
        public List<Device> All { get { return Devices.Values.ToList(); } }

        public void Dispose()
        {
            Cameras.Dispose();
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection run one after another, so these tests never touch the
    /// shared stub cameras at the same time.
    /// </summary>
    [Collection("Cameras")]
    public class BulkJobsTests : IClassFixture<BulkJobsFixture>, IDisposable
    {
        /// <summary>
        /// Expected texts come from the same resource table the forms use, so the assertions follow
        /// whatever strings the forms display.
        /// </summary>
        static readonly ResourceManager Resources = new ResourceManager("DiscoveryTool.Properties.Resources", typeof(DiscoveryToolForm).Assembly);
        readonly BulkJobsFixture f;

        public BulkJobsTests(BulkJobsFixture fixture)
        {
            f = fixture;
            // xUnit builds this class anew for each test, so the message list starts empty for
            // every test. That keeps failure messages limited to the current test's entries.
            lock (Ui.Messages) Ui.Messages.Clear();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so the next test never inherits this test's
            // dialog answers.
            Ui.Answer = null;
            Ui.Reply = null;
        }

        /// <summary>
        /// Makes and opens the form modally in one step on the UI thread (as its opener does: what its constructor posts
        /// runs inside its modal loop) and returns at once.
        /// </summary>
        static T Open<T>(Func<T> make) where T : Form
        {
            // Set inside the posted callback on the UI thread and polled from the test thread
            // below until it is non-null and visible.
            T form = null;
            // ShowDialog blocks until the form closes, so it runs in a posted callback. The outer
            // call therefore returns at once, while the modal loop keeps running on the UI thread.
            Ui.Run(() => SynchronizationContext.Current.Post(_ => { form = make(); form.ShowDialog(); }, null));
            Assert.True(Ui.Until(() => null != form && Ui.Run(() => form.Visible), 20), typeof(T).Name + " opens");
            return form;
        }

        /// <summary>Runs a step on the UI thread later, so that the dialogs it opens do not hold up the caller.</summary>
        static void Post(Control control, Action action)
        {
            // BeginInvoke queues the action and returns without waiting. A click that opens a
            // modal dialog then cannot block the handler that asked for it.
            control.BeginInvoke(action);
        }

        static void Click(Control form, string button)
        {
            // The button is looked up inside the queued action, when it actually runs on the UI
            // thread.
            Post(form, () => Ui.Field<Button>(form, button).PerformClick());
        }

        static List<string[]> Rows(ListView list)
        {
            return Ui.Items(list).ToList();
        }

        /// <summary>The camera's state (keys and log) as text, over HTTP or (https) over HTTPS with its self-made certificate.</summary>
        static string Log(string ip, bool https = false)
        {
            // The stub's state page lists its keys and a log of the requests it handled; the
            // assertions search this text.
            var request = (HttpWebRequest)WebRequest.Create((https ? "https://" : "http://") + ip + "/_stub/state");
            request.Timeout = 5000;
            // Every certificate is accepted, because the cameras present a certificate they made
            // themselves.
            request.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The state, or null while the camera does not answer that way.</summary>
        static string TryLog(string ip, bool https = false)
        {
            try
            {
                return Log(ip, https);
            }
            catch (WebException)
            {
                // Only WebException becomes null; any other error still fails the test. Polling
                // calls use this to tell which protocol a camera answers on.
                return null;
            }
        }

        [Fact]
        public void UploadLicence_ReportShowsTheCameraRefusedTheLicenceAndTheHostIdNotFound()
        {
            // A fresh name for each run, so runs never read each other's licence file.
            string file = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N") + ".xml");
            // The licence names two host ids: Gate's mac and a mac no camera has. The report is
            // therefore expected to hold exactly those two rows.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><license_file><cameras><list id=\"1\"><host_id>00:50:f9:00:01:73</host_id>"
                + "<host_id>00:50:f9:00:09:99</host_id></list></cameras><features><feature id=\"ObjectTracking\"><include>1</include>"
                + "<license type=\"full\"/></feature></features><signature>c2lnbmF0dXJl</signature></license_file>");
            // details is filled last, so the wait below ends only once both reports have been
            // read.
            List<string[]> report = null, details = null;
            // Every message box is answered OK, whatever its text.
            Ui.Reply = text => DialogResult.OK;
            Ui.Answer = form =>
            {
                if (form is UploadLicenseForm)
                {
                    Post(form, () =>
                    {
                        // The file the Browse dialog gives.
                        Ui.Field<TextBox>(form, "txtbox_licenseName").Text = file;
                        // OK is enabled by hand, because the Browse dialog that would normally
                        // enable it is never opened.
                        Ui.Field<Button>(form, "btn_OK").Enabled = true;
                        Ui.Field<Button>(form, "btn_OK").PerformClick();
                    });
                    return true;
                }
                if (form is UploadLicenseReportForm)
                {
                    ListView list = Ui.Field<ListView>(form, "LicensedDevices_listView");
                    report = Rows(list);
                    // Gate's row is found by its address in the first column.
                    ListViewItem gate = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[0].Text == BulkJobsFixture.Gate);
                    if (null == gate)
                    {
                        // If Gate's row is missing, an empty list still ends the wait, and the
                        // count and content asserts then fail with the collected report.
                        details = new List<string[]>();
                        form.Close();
                        return true;
                    }
                    gate.Selected = true;
                    // The row is selected first so that details open for Gate. The click opens the
                    // details dialog modally, so the Close after it runs only once that dialog has
                    // closed.
                    Post(form, () => { Ui.Field<Button>(form, "btn_details").PerformClick(); form.Close(); });
                    return true;
                }
                if (form is UploadLicenseDetailedReport)
                {
                    details = Rows(Ui.Field<ListView>(form, "detailsListView"));
                    form.Close();
                    return true;
                }
                // Any other form is left unhandled.
                return false;
            };
            Open(() => new UploadLicenseForm(f.All));
            Assert.True(Ui.Until(() => null != details, 90), "the report and its details open: " + string.Join(" | ", Ui.Messages));
            // The file is deleted only after the wait, because the upload reads it while the forms
            // run.
            File.Delete(file);

            string failed = Resources.GetString("BULK_LICENSING_RESULT_FAILED");
            // One row per host id in the licence: Gate, plus the mac that matches no camera.
            Assert.Equal(2, report.Count);
            Assert.Contains(report, r => r[0] == BulkJobsFixture.Gate && r[1] == "Gate" && r[3] == failed);
            // The unmatched host id has no address ("-"), and its mac is shown in upper case with
            // dashes.
            Assert.Contains(report, r => r[0] == "-" && r[2] == "00-50-F9-00-09-99" && r[3] == failed);
            Assert.Contains(details, r => r[1] == failed);
            Assert.Contains(details, r => r[1] == BulkJobsFixture.Gate);
            // The camera got the file and refused it; the cameras the licence does not name got nothing.
            Assert.Contains("licence upload refused", Log(BulkJobsFixture.Gate));
            // Stairs is not named in the licence, so its log must show no request to the licence
            // page.
            Assert.DoesNotContain("license.cgi", Log(BulkJobsFixture.Stairs));
        }

        [Fact]
        public void BulkLicensing_ReadsTheLicenceStateSavesTheRequestAndReportsEachCamera()
        {
            // No extension here: the save writes to this name with ".xml" added, which is the name
            // read back below.
            string file = Path.Combine(Path.GetTempPath(), "request-" + Guid.NewGuid().ToString("N"));
            List<string[]> summary = null, details = null;
            Ui.Answer = form =>
            {
                if (form is SaveLicenseRequestForm)
                {
                    Ui.Field<TextBox>(form, "fileNameTextBox").Text = file;
                    // Queued so that this handler returns before the save continues.
                    Click(form, "okButton");
                    return true;
                }
                if (form is BulkLicensingSummaryForm)
                {
                    ListView list = Ui.Field<ListView>(form, "DeviceList_ListView");
                    summary = Rows(list);
                    // The first row is selected, so the detailed report shows that camera's
                    // checks.
                    list.Items[0].Selected = true;
                    Post(form, () => { Ui.Field<Button>(form, "btn_details").PerformClick(); form.Close(); });
                    return true;
                }
                if (form is BulkLicensingDetailedReport)
                {
                    details = Rows(Ui.Field<ListView>(form, "listViewDetails"));
                    form.Close();
                    return true;
                }
                return false;
            };
            var licensing = Open(() => new BulkCameraLicensingForm(f.All, false));
            ListView devices = Ui.Field<ListView>(licensing, "DeviceListViewCollection");
            // Reading is done only when all three cameras are listed and the wait thread has
            // ended. The failure message reports both values.
            Assert.True(Ui.Until(() => Ui.Run(() => 3 == devices.Items.Count && !Ui.Field<Thread>(licensing, "wait_thread").IsAlive), 60),
                "the cameras are read: " + Ui.Run(() => devices.Items.Count + " listed, wait dialog open " + Ui.Field<Thread>(licensing, "wait_thread").IsAlive));
            // Group of each camera (each speaks iAPI3, the ONVIF one too, and has an analytics engine) and its licence state (none).
            var groups = Ui.Run(() => devices.Items.Cast<ListViewItem>().ToDictionary(i => i.SubItems[2].Text, i => i.Group.Header + "|" + i.SubItems[4].Text));
            string supported = Resources.GetString("BULK_CONFIGURATION_GROUP_SUPPORTED");
            // Supported followed by an empty licence state means every camera was sorted as
            // supported and has no licence yet.
            Assert.All(new[] { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs, BulkJobsFixture.Gate }, ip => Assert.Equal(supported + "|", groups[ip]));

            Ui.Run(() => Ui.Field<Button>(licensing, "btn_GenerateLRF").PerformClick());
            Assert.True(Ui.Until(() => null != details, 60), "the summary and its details open: " + string.Join(" | ", Ui.Messages));

            var request = System.Xml.Linq.XDocument.Load(file + ".xml");
            File.Delete(file + ".xml");
            var cameras = request.Root.Elements("camera").ToList();
            // The macs are sorted, so the check does not depend on the order of the camera
            // elements.
            Assert.Equal(new[] { "00:50:f9:00:01:70", "00:50:f9:00:01:72", "00:50:f9:00:01:73" }, cameras.Select(c => (string)c.Attribute("mac_address")).OrderBy(m => m));
            var stairs = cameras.Single(c => (string)c.Attribute("mac_address") == "00:50:f9:00:01:72");
            // A camera with no licence is written with "-" as its licence name.
            Assert.Equal(new[] { "SN172", "IPS02-D", "Stairs", "-" }, new[] { (string)stairs.Element("serial_number"), (string)stairs.Element("product_code"), (string)stairs.Element("name"), (string)stairs.Element("licenses").Element("name") });
            string success = Resources.GetString("BULK_LICENSING_RESULT_SUCCESS");
            Assert.Equal(3, summary.Count);
            Assert.All(summary, r => Assert.Equal(success, r[3]));
            // The details of the first camera: each check the request rests on passed.
            Assert.Equal(4, details.Count);
            Assert.All(details, r => Assert.Equal(success, r[0]));
        }

        /// <summary>Bulk configuration with its device list read (each camera supported, the ONVIF one through its iAPI too).</summary>
        BulkCameraConfigurationForm OpenBulkConfiguration()
        {
            var form = Open(() => new BulkCameraConfigurationForm(f.All, false));
            ListView list = Ui.Field<ListView>(form, "DeviceListViewCollection");
            Assert.True(Ui.Until(() => Ui.Run(() => 3 == list.Items.Count), 30), "the cameras are listed");
            return form;
        }

        /// <summary>Picks a setting and its value and adds it to the template (the Add button).</summary>
        static void AddSetting(Form form, string key, string value)
        {
            Ui.Run(() =>
            {
                // The setting is picked by its display text from the resources, just as the form
                // lists it.
                Ui.Field<ComboBox>(form, "comboBox_iAPIKey").SelectedItem = Resources.GetString(key);
                TextBox text = Ui.Field<TextBox>(form, "txtBox_iAPIValue");
                ComboBox values = Ui.Field<ComboBox>(form, "comboBox_iAPIValue");
                // Some settings take free text and others a fixed list. Whichever value control is
                // visible gets the value. A value missing from the list yields index -1, which
                // leaves nothing selected.
                if (text.Visible)
                {
                    text.Text = value;
                }
                else
                {
                    values.SelectedIndex = values.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(value);
                }
                Ui.Field<Button>(form, "btn_Add_iAPIcmd").PerformClick();
            });
        }

        static List<string[]> Template(Form form)
        {
            // Each row holds the setting's display name in column 0 and its value in column 1.
            return Ui.Run(() => Rows(Ui.Field<ListView>(form, "listView_iAPIcmds")));
        }

        // The camera's own settings as the template list shows them (select as template).
        [Fact]
        public void BulkConfiguration_ReadsIapi2PictureValuesAndTheDayNightModeAfterAutoFocus()
        {
            // A converter check alone, with no form or camera. An iAPI2 brightness of -2 must show
            // as 49.
            var iapi2 = new iAPIDevice { IAPIVersion = IAPIType.iAPI2 };
            Assert.Contains(Resources.GetString("DISPLAYKEY_PICTURE_BRIGHTNESS") + "=49",
                new iAPICommandsConversion(new UsersStreamConfigurationSettings()).ConvertInToFriendlyKey(iapi2, new List<string> { "ImageSource.Sensor.Brightness=-2" }));
            var iapi3 = new iAPIDevice { IAPIVersion = IAPIType.iAPI3 };
            // With iAPI3, the day/night mode is still read after a bare AutoFocus entry, which
            // carries no value.
            Assert.Contains(Resources.GetString("DISPLAYKEY_TDN_MODES") + "=" + Resources.GetString("DISPLAYKEY_TDN_FORCED_BW"),
                new iAPICommandsConversion(new UsersStreamConfigurationSettings()).ConvertInToFriendlyKey(iapi3,
                    new List<string> { "AutoFocus", "ImageSource.WB.Mode=Auto", "ImageSource.Device.DayNight.Mode=Forced B/W" }));
        }

        [Fact]
        public void BulkConfiguration_AppliesTheSettingsToTheSupportedCamerasAndReportsEach()
        {
            List<string[]> summary = null, details = null;
            string unsaved = Resources.GetString("MESSAGE_TEMPLATE_UNSAVED_CHANGES_DESCRIPTION");
            // Apply: Yes to the confirmation; the unsaved template is not kept.
            Ui.Reply = text => text == unsaved ? DialogResult.No : DialogResult.Yes;
            Ui.Answer = form =>
            {
                if (form is BulkConfigurationSummaryForm)
                {
                    // While timer1 is enabled the run is still in progress. The handler declines
                    // the form then and reads rows only once the timer is off.
                    if (Ui.Field<System.Windows.Forms.Timer>(form, "timer1").Enabled)
                    {
                        return false;
                    }
                    ListView list = Ui.Field<ListView>(form, "DeviceList_ListView");
                    summary = Rows(list);
                    // The Stairs row, found by the address in column 1, is selected for the
                    // detailed report.
                    list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == BulkJobsFixture.Stairs).Selected = true;
                    Post(form, () => { Ui.Field<Button>(form, "btn_DisplayDetailedReport").PerformClick(); form.Close(); });
                    return true;
                }
                if (form is BulkConfigurationDetailedReportForm)
                {
                    details = Rows(Ui.Field<ListView>(form, "listView_Output"));
                    form.Close();
                    return true;
                }
                return false;
            };
            var bulk = OpenBulkConfiguration();
            AddSetting(bulk, "DISPLAYKEY_PICTURE_BRIGHTNESS", "70");
            AddSetting(bulk, "DISPLAYKEY_RTSP_PORT", "8554");
            // The template shows the friendly names and the values exactly as they were entered.
            Assert.Equal(new[] { "Picture Brightness|70", "RTSP Port|8554" }, Template(bulk).Select(r => r[0] + "|" + r[1]));
            Click(bulk, "btn_ApplySettings");
            Assert.True(Ui.Until(() => null != details, 120), "the summary and the detailed report open: " + string.Join(" | ", Ui.Messages));

            // One row per supported camera: completed, all settings applied; the detailed report lists each setting.
            Assert.Equal(new[] { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs, BulkJobsFixture.Gate }, summary.Select(r => r[1]).OrderBy(ip => ip));
            Assert.All(summary, r => Assert.Equal(Resources.GetString("REPORT_STATUS_COMPLATED"), r[0]));
            // The result column is the success text followed directly by "100%".
            Assert.All(summary, r => Assert.Equal(Resources.GetString("REPORT_RESULT_SUCCESS") + "100%", r[3]));
            string success = Resources.GetString("REPORT_RESULT_SUCCESS");
            Assert.Equal(new[] { "Picture Brightness=70|" + success, "RTSP Port=8554|" + success }, details.Select(r => r[1] + "|" + r[2]));
            foreach (string ip in new[] { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs, BulkJobsFixture.Gate })
            {
                // Picture settings 0..100 go to iAPI3 as -100..100.
                Assert.Equal("40", Cameras.State(ip, "ImageSource.Sensor.Brightness"));
                Assert.Equal("8554", Cameras.State(ip, "Network.Rtsp.Port"));
            }

            // A camera without an id gets no row to report on: its run still ends, and the controls come back.
            Ui.Answer = null;
            // This device carries only an address and a name.
            var plain = new iAPIDevice(new Device { IpAddress = BulkJobsFixture.Stairs, DeviceName = "Stairs" });
            // One list of settings is given for each device in the second list.
            var form = Open(() => new BulkConfigurationSummaryForm(new List<iAPIDevice>(), new List<iAPIDevice> { plain },
                new List<List<string>> { new List<string> { "ImageSource.Sensor.Brightness=40" } }, new UsersStreamConfigurationSettings(), ""));
            Assert.True(Ui.Until(() => Ui.Run(() => !Ui.Field<System.Windows.Forms.Timer>(form, "timer1").Enabled), 60), "the run ends");
            // Close becomes enabled again even though no report row was written.
            Assert.True(Ui.Run(() => Ui.Field<Button>(form, "btn_Close").Enabled));
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void BulkConfiguration_MotionDetectionFromItsDialogReachesTheCameras()
        {
            bool done = false;
            string[] views = new string[2];
            string unsaved = Resources.GetString("MESSAGE_TEMPLATE_UNSAVED_CHANGES_DESCRIPTION");
            Ui.Reply = text => text == unsaved ? DialogResult.No : DialogResult.Yes;
            Ui.Answer = form =>
            {
                if (form is MotionDetectionForm)
                {
                    // Motion, recording, e-mail and FTP actions are switched on, with servers
                    // filled in, so the report has several actions to show.
                    Ui.Field<CheckBox>(form, "enabledCheckBox").Checked = true;
                    Ui.Field<CheckBox>(form, "recordCheckBox").Checked = true;
                    Ui.Field<CheckBox>(form, "emailCheckBox").Checked = true;
                    Ui.Field<TextBox>(form, "mailServerTextBox").Text = "203.0.113.4";
                    Ui.Field<TextBox>(form, "toAddressTextBox").Text = "to@mail.example";
                    Ui.Field<CheckBox>(form, "ftpCheckBox").Checked = true;
                    Ui.Field<TextBox>(form, "ftpServerTextBox").Text = "203.0.113.9";
                    Click(form, "okButton");
                    return true;
                }
                // Only a summary whose run has ended, with timer1 off, is read. Until then this
                // handler declines it.
                if (form is BulkConfigurationSummaryForm && !Ui.Field<System.Windows.Forms.Timer>(form, "timer1").Enabled)
                {
                    // The text report, viewed twice (View writes it where the viewer is handed it).
                    for (int i = 0; i < 2; i++)
                    {
                        Ui.Field<Button>(form, "btn_ViewDetailedReport").PerformClick();
                        // The report is read from the TEMP folder after each click. The two views
                        // are compared below.
                        views[i] = File.ReadAllText(Environment.GetEnvironmentVariable("TEMP") + "\\bulkConfigSettingsReport.txt");
                    }
                    done = true;
                    form.Close();
                    return true;
                }
                return false;
            };
            var bulk = OpenBulkConfiguration();
            // Picking this key opens the motion dialog, which the handler above fills in. The
            // entry is added to the template as "Motion Detection".
            Ui.Run(() => Ui.Field<ComboBox>(bulk, "comboBox_iAPIKey").SelectedItem = Resources.GetString("DISPLAYKEY_MOTION_DETECTION"));
            Assert.Contains(Template(bulk), r => r[0] == "Motion Detection");
            Click(bulk, "btn_ApplySettings");
            Assert.True(Ui.Until(() => done, 120), "the summary opens: " + string.Join(" | ", Ui.Messages));
            foreach (string ip in new[] { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs, BulkJobsFixture.Gate })
            {
                // Both the global switch and the first motion entry must be on.
                Assert.Equal(new[] { "1", "1" }, new[] { Cameras.State(ip, "Motion.Enabled"), Cameras.State(ip, "Motion.1.Enabled") });
                // After its last group each camera gets the fault action pass: the action types not chosen are switched off.
                Assert.Matches("iAPI update Action\\.\\d\\.Cifs\\.Enabled=0", Log(ip));
            }
            // Each action's report lines show its own settings, and a second view reads the same stored results.
            Assert.Matches(@"Action Event: Email[^{}]*\{[^}]*Mail Server=203\.0\.113\.4", views[0]);
            // The second view must match the first, so viewing again does not change the stored
            // results.
            Assert.Equal(views[0], views[1]);
        }

        [Fact]
        public void BulkConfiguration_EnhancedSecurityGoesOnlyPastItsDialogWithYes()
        {
            // A template in the template folder (under Mono: a file of that whole name in the working folder).
            string name = "t4-" + Guid.NewGuid().ToString("N").Substring(0, 8), path = @"C:\ProgramData\Renvenor\RalraVia\Templates\" + name + ".txt";
            File.WriteAllLines(path, new[] { "Enhanced Security Mode=Enabled", "Admin Username=keeper", "Admin Password=Str0ng-Pass" });
            bool asked = false, summary = false;
            string unsaved = Resources.GetString("MESSAGE_TEMPLATE_UNSAVED_CHANGES_DESCRIPTION");
            Ui.Reply = text => text == unsaved ? DialogResult.No : DialogResult.Yes;
            Ui.Answer = form =>
            {
                if (form is EnhancedSecurityCustomDialog)
                {
                    asked = true;
                    // Setting DialogResult on a modal form closes it, which answers the security
                    // dialog with No.
                    form.DialogResult = DialogResult.No;
                    return true;
                }
                // Records whether a summary ever opened. The test expects it never did, because No
                // stops the apply.
                summary |= form is BulkConfigurationSummaryForm;
                return false;
            };
            try
            {
                var bulk = OpenBulkConfiguration();
                ComboBox templates = Ui.Field<ComboBox>(bulk, "comboBox_SelectTemplate");
                // Selecting the name loads the saved template into the list.
                Ui.Run(() => templates.SelectedItem = name);
                Assert.Contains(Template(bulk), r => r[0] == "Admin Username" && r[1] == "keeper");
                // Apply is enabled once a row of the loaded template is clicked (loading alone leaves it as it was).
                Ui.Run(() => { Ui.Field<ListView>(bulk, "listView_iAPIcmds").Items[0].Selected = true; Ui.Field<Button>(bulk, "btn_ApplySettings").PerformClick(); });
                // The security dialog must have been shown. The collected messages explain the
                // failure if it was not.
                Assert.True(asked, string.Join(" | ", Ui.Messages));
                Assert.False(summary);
                Ui.Run(() => bulk.Close());
            }
            finally
            {
                // Deleted in finally, so the template does not stay in the shared folder when an
                // assert fails.
                File.Delete(path);
            }
            // With No, Stairs keeps its standard mode, and the admin user never reaches it.
            Assert.Equal("Standard", Cameras.State(BulkJobsFixture.Stairs, "Security.Mode"));
            Assert.DoesNotContain("keeper", Log(BulkJobsFixture.Stairs));

            // Past the dialog, a flex camera at iAPI 3.3 keeps its user with the new password, and the later settings use it.
            Device found = DeviceControl.Instance.GetDevice(BulkJobsFixture.Flex, Cameras.State(BulkJobsFixture.Flex, "mac"), Cameras.Nic);
            Assert.True(DeviceControl.Instance.PopulateDevice(found));
            // Marked as iAPI 3.3, the version this path is written for.
            var flex = new iAPIDevice(found) { SpecificIAPIVer = SpecificIAPIVersion.Version3_3 };
            // The mode switch, the user, the password and a picture setting go to one camera in a
            // single run.
            var form = Open(() => new BulkConfigurationSummaryForm(new List<iAPIDevice>(), new List<iAPIDevice> { flex },
                new List<List<string>> { new List<string> { "Security.Mode=Enhanced", "Admin Username=keeper", "Admin Password=Str0ng-Pass", "ImageSource.Sensor.Brightness=40" } },
                new UsersStreamConfigurationSettings(), ""));
            Assert.True(Ui.Until(() => Ui.Run(() => !Ui.Field<System.Windows.Forms.Timer>(form, "timer1").Enabled), 60), "the run ends");
            Ui.Run(() => form.Close());
            Assert.Equal("Enhanced", Cameras.State(BulkJobsFixture.Flex, "Security.Mode"));
            // The brightness, sent after the switch, arrives with the new credentials: 40, as in
            // the conversion example above.
            Assert.Equal("40", Cameras.State(BulkJobsFixture.Flex, "ImageSource.Sensor.Brightness"));
        }

        [Fact]
        public void BulkConfiguration_SavesTheTemplateAtSaveFileFormsPathAndLoadsItAgain()
        {
            string name = "t4-" + Guid.NewGuid().ToString("N").Substring(0, 8), written = null;
            Ui.Answer = form =>
            {
                if (form is SaveFileForm)
                {
                    Ui.Field<TextBox>(form, "nameTextBox").Text = name;
                    // The path is read from the dialog before OK is clicked and kept, so the
                    // asserts and the delete use exactly the file the form wrote.
                    Post(form, () => { written = ((SaveFileForm)form).GetTemplateName(); Ui.Field<Button>(form, "okButton").PerformClick(); });
                    return true;
                }
                return false;
            };
            var bulk = OpenBulkConfiguration();
            ComboBox templates = Ui.Field<ComboBox>(bulk, "comboBox_SelectTemplate");
            AddSetting(bulk, "DISPLAYKEY_PICTURE_CONTRAST", "60");
            AddSetting(bulk, "DISPLAYKEY_RTSP_PORT", "8555");
            // Choosing the save-as entry opens SaveFileForm, which the handler above answers.
            Ui.Run(() => templates.SelectedItem = Resources.GetString("SAVE_AS_OPTION"));
            try
            {
                // The file is written where SaveFileForm says, and the list offers it by its name.
                Assert.True(File.Exists(written), written);
                Assert.Contains("RTSP Port=8555", File.ReadAllLines(written));
                // After saving, the selector shows the new template by its name.
                Assert.Equal(name, Ui.Run(() => templates.SelectedItem.ToString()));
                Ui.Run(() => bulk.Close());

                var again = OpenBulkConfiguration();
                templates = Ui.Field<ComboBox>(again, "comboBox_SelectTemplate");
                // A freshly opened form offers the saved template among its choices.
                Assert.Contains(name, Ui.Run(() => templates.Items.Cast<object>().Select(o => o.ToString()).ToList()));
                Ui.Run(() => templates.SelectedItem = name);
                // Sorted, so the check does not depend on the order in which the file lists the
                // settings.
                Assert.Equal(new[] { "Picture Contrast|60", "RTSP Port|8555" }, Template(again).Select(r => r[0] + "|" + r[1]).OrderBy(s => s));
                Ui.Run(() => again.Close());
            }
            finally
            {
                File.Delete(written);
            }
        }

        [Fact]
        public void BulkConfiguration_AColumnClickSortsTheCameraList()
        {
            var bulk = OpenBulkConfiguration();
            ListView list = Ui.Field<ListView>(bulk, "DeviceListViewCollection");
            // The column-click handler is private, so it is reached through reflection and called
            // with a header click on column 2.
            MethodInfo click = typeof(BulkCameraConfigurationForm).GetMethod("DeviceListViewCollection_ColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // Reads the address column in display order, by item index.
            Func<string[]> addresses = () => Ui.Run(() => list.Items.Cast<ListViewItem>().OrderBy(i => i.Index).Select(i => i.SubItems[2].Text).ToArray());
            // The addresses ascend as text: .170, .172, .173.
            string[] ascending = { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs, BulkJobsFixture.Gate };

            Ui.Run(() => click.Invoke(bulk, new object[] { list, new ColumnClickEventArgs(2) }));
            Assert.Equal(ascending, addresses());
            // An up arrow in the header marks ascending order. A second click on the same column
            // turns the order around and shows a down arrow.
            Assert.EndsWith("↑", Ui.Run(() => list.Columns[2].Text));
            Ui.Run(() => click.Invoke(bulk, new object[] { list, new ColumnClickEventArgs(2) }));
            Assert.Equal(Enumerable.Reverse(ascending), addresses());
            Assert.EndsWith("↓", Ui.Run(() => list.Columns[2].Text));
            Ui.Run(() => bulk.Close());
        }

        [Fact]
        public void HttpsConfiguration_SwitchesTheSelectedCamerasToHttpsOnlyAndBack()
        {
            // Only two of the three cameras are selected. Gate is left untouched.
            var selected = new List<Device> { f.Devices[BulkJobsFixture.Lobby], f.Devices[BulkJobsFixture.Stairs] };
            var form = Open(() => new HttpsConfigurationForm(selected));
            ListView list = Ui.Field<ListView>(form, "devicesListView");
            string success = Resources.GetString("RESULT_SUCCESS");
            try
            {
                Ui.Run(() => Ui.Field<Button>(form, "applyButton").PerformClick());
                // The result column holds RESULT_SUCCESS for both rows.
                Assert.Equal(new[] { success, success }, Ui.Run(() => Rows(list).Select(r => r[2]).ToArray()));
                foreach (string ip in new[] { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs })
                {
                    // The camera restarts its web server: HTTPS only.
                    Assert.True(Ui.Until(() => null == TryLog(ip) && null != TryLog(ip, true), 10), ip + " answers HTTPS only");
                    Assert.Contains("\"Network.Http.Enabled\": \"0\"", Log(ip, true));
                    // The Device objects the form was given are flagged HTTPS only.
                    Assert.True(selected.All(d => d.IsHttpsOnly));
                }
            }
            finally
            {
                // HTTP and HTTPS again, over HTTPS.
                Ui.Run(() => { Ui.Field<RadioButton>(form, "httpAndHttpsRadioButton").Checked = true; Ui.Field<Button>(form, "applyButton").PerformClick(); });
                Ui.Run(() => form.Close());
            }
            // The second apply also succeeds for both cameras.
            Assert.Equal(new[] { success, success }, Ui.Run(() => Rows(list).Select(r => r[2]).ToArray()));
            foreach (string ip in new[] { BulkJobsFixture.Lobby, BulkJobsFixture.Stairs })
            {
                Assert.True(Ui.Until(() => null != TryLog(ip), 10), ip + " answers HTTP again");
                Assert.Contains("\"Network.Https.Enabled\": \"1\"", Log(ip));
            }
            // After switching back, neither device is flagged HTTPS only any more.
            Assert.False(selected.Any(d => d.IsHttpsOnly));
        }

        [Fact]
        public void AccessControl_KeepsCredentialsTheCameraAcceptsAndRefusesOthers()
        {
            // The ONVIF camera as its own list entry, so that the other tests keep their credentials.
            Device device = DeviceControl.Instance.GetDevice(BulkJobsFixture.Lobby, Cameras.State(BulkJobsFixture.Lobby, "mac"), Cameras.Nic);
            Assert.True(DeviceControl.Instance.PopulateDevice(device));
            SecurityType before = device.SecurityType;
            var form = Open(() => new AccessControlForm(device));
            // Fills in the user name and password, applies them, and returns the text of the
            // result label.
            Func<string, string, string> apply = (user, password) => Ui.Run(() =>
            {
                Ui.Field<TextBox>(form, "usernameTextBox").Text = user;
                Ui.Field<TextBox>(form, "passwordTextBox").Text = password;
                Ui.Field<Button>(form, "applyButton").PerformClick();
                return Ui.Field<Label>(form, "resultLabel").Text;
            });

            // A wrong password is refused: the security type stays as it was, and the stored
            // password stays "admin".
            Assert.Equal(Resources.GetString("MANAGE_USERS_MESSAGE_BAD_OVERRIDE"), apply("admin", "wrong"));
            Assert.Equal(before, device.SecurityType);
            Assert.Equal("admin", device.Password);

            // Credentials the camera accepts replace the stored ones, and the form then shows the
            // overridden security type.
            apply("admin", "admin");
            Assert.Equal(SecurityType.OverriddenCredentials, device.SecurityType);
            Assert.Equal(Resources.GetString("MANAGE_USERS_SECURITYTYPE_OVERRIDE"), Ui.Run(() => Ui.Field<Label>(form, "securityTypeValueLabel").Text));
            Ui.Run(() => form.Close());
        }
    }
}
