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
    /// Two CGI cameras (iAPI3, Digest and Basic) and one ONVIF camera, found as Diagnostics > Add device finds a
    /// camera (DeviceControl.GetDevice, then PopulateDevice as the main window does for a new device).
    /// </summary>
    public sealed class BulkJobsFixture : IDisposable
    {
        public const string Lobby = "10.77.0.170", Stairs = "10.77.0.172", Gate = "10.77.0.173";
        public readonly Cameras Cameras = new Cameras(
            "ip=" + Lobby + "/24 kind=onvif name=Lobby model=IPC-2000 mac=00:50:f9:00:01:70 productcode=IPS05-D serial=SN170",
            "ip=" + Stairs + "/24 kind=cgi name=Stairs model=CGI-1000 mac=00:50:f9:00:01:72 productcode=IPS02-D serial=SN172 auth=digest",
            "ip=" + Gate + "/24 kind=cgi name=Gate model=CGI-1000 mac=00:50:f9:00:01:73 productcode=IPS08-B serial=SN173 auth=basic");
        public readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();

        public BulkJobsFixture()
        {
            if (null != Environment.GetEnvironmentVariable("T4_TRACE")) { System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener("/tmp/t4-trace.log")); System.Diagnostics.Trace.AutoFlush = true; } // DEBUG
            foreach (string ip in new[] { Lobby, Stairs, Gate })
            {
                Device device = DeviceControl.Instance.GetDevice(ip, Cameras.State(ip, "mac"), Cameras.Nic);
                Assert.True(null != device && DeviceControl.Instance.PopulateDevice(device), ip);
                Devices[ip] = device;
            }
        }

        public List<Device> All { get { return Devices.Values.ToList(); } }

        public void Dispose()
        {
            Cameras.Dispose();
        }
    }

    [Collection("Cameras")]
    public class BulkJobsTests : IClassFixture<BulkJobsFixture>, IDisposable
    {
        static readonly ResourceManager Resources = new ResourceManager("DiscoveryTool.Properties.Resources", typeof(DiscoveryToolForm).Assembly);
        readonly BulkJobsFixture f;

        public BulkJobsTests(BulkJobsFixture fixture)
        {
            f = fixture;
            lock (Ui.Messages) Ui.Messages.Clear();
        }

        public void Dispose()
        {
            Ui.Answer = null;
            Ui.Reply = null;
        }

        /// <summary>Opens the form modally on the UI thread (as its opener does) and returns at once.</summary>
        static T Open<T>(Func<T> make) where T : Form
        {
            T form = null;
            Ui.Run(() => { form = make(); SynchronizationContext.Current.Post(_ => form.ShowDialog(), null); });
            Assert.True(Ui.Until(() => Ui.Run(() => form.Visible), 20), typeof(T).Name + " opens");
            return form;
        }

        /// <summary>Runs a step on the UI thread later, so that the dialogs it opens do not hold up the caller.</summary>
        static void Post(Control control, Action action)
        {
            control.BeginInvoke(action);
        }

        static void Click(Control form, string button)
        {
            Post(form, () => Ui.Field<Button>(form, button).PerformClick());
        }

        static List<string[]> Rows(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList();
        }

        static string Log(string ip)
        {
            using (var web = new WebClient())
            {
                return web.DownloadString("http://" + ip + "/_stub/state");
            }
        }

        [Fact]
        public void UploadLicence_ReportShowsTheCameraRefusedTheLicenceAndTheHostIdNotFound()
        {
            string file = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><license_file><cameras><list id=\"1\"><host_id>00:50:f9:00:01:73</host_id>"
                + "<host_id>00:50:f9:00:09:99</host_id></list></cameras><features><feature id=\"ObjectTracking\"><include>1</include>"
                + "<license type=\"full\"/></feature></features><signature>c2lnbmF0dXJl</signature></license_file>");
            List<string[]> report = null, details = null;
            Ui.Reply = text => DialogResult.OK;
            Ui.Answer = form =>
            {
                if (form is UploadLicenseForm)
                {
                    Post(form, () =>
                    {
                        // The file the Browse dialog gives.
                        Ui.Field<TextBox>(form, "txtbox_licenseName").Text = file;
                        Ui.Field<Button>(form, "btn_OK").Enabled = true;
                        Ui.Field<Button>(form, "btn_OK").PerformClick();
                    });
                    return true;
                }
                if (form is UploadLicenseReportForm)
                {
                    ListView list = Ui.Field<ListView>(form, "LicensedDevices_listView");
                    report = Rows(list);
                    ListViewItem gate = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[0].Text == BulkJobsFixture.Gate);
                    if (null == gate)
                    {
                        details = new List<string[]>();
                        form.Close();
                        return true;
                    }
                    gate.Selected = true;
                    Post(form, () => { Ui.Field<Button>(form, "btn_details").PerformClick(); form.Close(); });
                    return true;
                }
                if (form is UploadLicenseDetailedReport)
                {
                    details = Rows(Ui.Field<ListView>(form, "detailsListView"));
                    form.Close();
                    return true;
                }
                return false;
            };
            Open(() => new UploadLicenseForm(f.All));
            Assert.True(Ui.Until(() => null != details, 90), "the report and its details open: " + string.Join(" | ", Ui.Messages));
            File.Delete(file);

            string failed = Resources.GetString("BULK_LICENSING_RESULT_FAILED");
            Assert.Equal(2, report.Count);
            Assert.Contains(report, r => r[0] == BulkJobsFixture.Gate && r[1] == "Gate" && r[3] == failed);
            Assert.Contains(report, r => r[0] == "-" && r[2] == "00-50-F9-00-09-99" && r[3] == failed);
            Assert.Contains(details, r => r[1] == failed);
            Assert.Contains(details, r => r[1] == BulkJobsFixture.Gate);
            // The camera got the file and refused it; the cameras the licence does not name got nothing.
            Assert.Contains("licence upload refused", Log(BulkJobsFixture.Gate));
            Assert.DoesNotContain("license.cgi", Log(BulkJobsFixture.Stairs));
        }

        [Fact]
        public void BulkLicensing_ReadsTheLicenceStateSavesTheRequestAndReportsEachCamera()
        {
            string file = Path.Combine(Path.GetTempPath(), "request-" + Guid.NewGuid().ToString("N"));
            List<string[]> summary = null, details = null;
            var seen = new List<string>(); // DEBUG
            Ui.Answer = form =>
            {
                seen.Add(form.GetType().Name + form.DialogResult); // DEBUG
                if (form is SaveLicenseRequestForm)
                {
                    Ui.Field<TextBox>(form, "fileNameTextBox").Text = file;
                    Click(form, "okButton");
                    return true;
                }
                if (form is BulkLicensingSummaryForm)
                {
                    ListView list = Ui.Field<ListView>(form, "DeviceList_ListView");
                    summary = Rows(list);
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
            Assert.True(Ui.Until(() => Ui.Run(() => 3 == devices.Items.Count && !Ui.Field<Thread>(licensing, "wait_thread").IsAlive), 60), "the cameras are read" + Ui.Run(() => devices.Items.Count + " " + Ui.Field<System.ComponentModel.BackgroundWorker>(licensing, "backgroundWorker_AddDevice").IsBusy)); // DEBUG
            // Group of each camera (the CGI cameras speak iAPI3 and have an analytics engine) and its licence state (none).
            var groups = Ui.Run(() => devices.Items.Cast<ListViewItem>().ToDictionary(i => i.SubItems[2].Text, i => i.Group.Header + "|" + i.SubItems[4].Text));
            string supported = Resources.GetString("BULK_CONFIGURATION_GROUP_SUPPORTED");
            Assert.Equal(supported + "|", groups[BulkJobsFixture.Stairs]);
            Assert.Equal(supported + "|", groups[BulkJobsFixture.Gate]);
            Assert.StartsWith(Resources.GetString("BULK_LICENSING_GROUP_UNSUPPORTED"), groups[BulkJobsFixture.Lobby]);

            Ui.Run(() => Ui.Field<Button>(licensing, "btn_GenerateLRF").PerformClick());
            Assert.True(Ui.Until(() => null != details, 60), "the summary and its details open: " + string.Join(" | ", Ui.Messages) + Ui.Run(() => string.Join(";", Application.OpenForms.Cast<Form>().Select(x => x.GetType().Name + x.Visible + x.Modal)) + Ui.Run(() => " en=" + licensing.Enabled + " btn=" + Ui.Field<Button>(licensing, "btn_GenerateLRF").Enabled + " cansel=" + Ui.Field<Button>(licensing, "btn_GenerateLRF").CanSelect + " busy=" + Ui.Field<System.ComponentModel.BackgroundWorker>(licensing, "bgWorker_GenerateLicenseRequest").IsBusy) + " seen=" + string.Join(",", seen) + " groups=" + Ui.Run(() => string.Join(",", devices.Items.Cast<ListViewItem>().Select(i => i.Group == null ? "null" : i.Group.ToString()))))); // DEBUG

            var request = System.Xml.Linq.XDocument.Load(file + ".xml");
            File.Delete(file + ".xml");
            var cameras = request.Root.Elements("camera").ToList();
            Assert.Equal(new[] { "00:50:f9:00:01:72", "00:50:f9:00:01:73" }, cameras.Select(c => (string)c.Attribute("mac_address")).OrderBy(m => m));
            var stairs = cameras.Single(c => (string)c.Attribute("mac_address") == "00:50:f9:00:01:72");
            Assert.Equal(new[] { "SN172", "IPS02-D", "Stairs", "-" }, new[] { (string)stairs.Element("serial_number"), (string)stairs.Element("product_code"), (string)stairs.Element("name"), (string)stairs.Element("licenses").Element("name") });
            string success = Resources.GetString("BULK_LICENSING_RESULT_SUCCESS");
            Assert.Equal(2, summary.Count);
            Assert.All(summary, r => Assert.Equal(success, r[3]));
            Assert.NotEmpty(details);
        }
    }
}
