/*
 * Drives the main window through the tool jobs end to end against the cameras that the fixture
 * starts at 10.77.0.x. Each test clicks a menu item or button. It handles every dialog that
 * appears through a callback that fills in fields, clicks buttons and copies list contents out. It
 * then checks the camera's state over HTTP(S), requests captured by a loopback recorder, or paths
 * logged by an xdg-open replacement. All tests share one fixture window and its cameras, so
 * changes persist: the Auto camera is moved and the Listed camera is removed and re-found. Helpers
 * reach private controls and handlers by field or method name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IPAddressControlLib;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>The main window with the cameras of the tool jobs (15, 16, 19, 22, 23, 24).</summary>
    public sealed class ToolJobsFixture : MainWindow
    {
        /// <summary>
        /// Twin is not passed to the base constructor; only the conflict test starts cameras on it.
        /// </summary>
        public const string Atrium = "10.77.0.200", Twin = "10.77.0.201", Auto = "10.77.0.202", Listed = "10.77.0.203";

        /// <summary>
        /// Starts the window with three addresses and one key=value description per camera; Atrium
        /// is the camera the diagnostics test pans and zooms, and Auto is the one auto
        /// configuration reconfigures.
        /// </summary>
        public ToolJobsFixture()
            : base(new[] { Atrium, Auto, Listed },
                "ip=" + Atrium + "/24 kind=onvif name=Atrium model=IPC-2000 ptz=1",
                "ip=" + Auto + "/24 kind=onvif name=Auto model=IPC-3000 productcode=IPS08-B auth=basic reboot=1",
                "ip=" + Listed + "/24 kind=onvif name=Listed")
        {
        }
    }

    /// <summary>
    /// xUnit does not run tests in the "Cameras" collection in parallel with one another, since
    /// they share the cameras.
    /// </summary>
    [Collection("Cameras")]
    public class ToolJobsTests : IClassFixture<ToolJobsFixture>
    {
        /// <summary>
        /// One window for every test in the class, created once by xUnit and handed to each test
        /// instance.
        /// </summary>
        readonly ToolJobsFixture w;

        public ToolJobsTests(ToolJobsFixture fixture)
        {
            w = fixture;
        }

        static T Control<T>(object owner, string name)
        {
            return Ui.Field<T>(owner, name);
        }

        static void Handler(object owner, string name)
        {
            // Calls a private instance event handler with the owner as sender and EventArgs.Empty,
            // for handlers that no visible click reaches; a wrong name makes GetMethod return null
            // and the Invoke fail.
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { owner, EventArgs.Empty });
        }

        /// <summary>Closes a dialog that its OK left open (a refused input), so the handler goes on.</summary>
        static void CloseLater(Form form, int seconds)
        {
            // A Windows Forms timer ticks on the thread that created it, so Close runs on the UI
            // thread.
            var timer = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
            timer.Tick += (s, e) =>
            {
                // Disposing on the first tick makes the timer fire only once.
                timer.Dispose();
                // The form may already be closed or disposed by the time the tick comes.
                if (!form.IsDisposed && form.Visible) form.Close();
            };
            timer.Start();
        }

        /// <summary>A value of the camera's state read over HTTPS (its own certificate), once HTTP is off.</summary>
        static string SecureState(string ip, string key)
        {
            var request = (HttpWebRequest)WebRequest.Create("https://" + ip + "/_stub/state");
            // The callback accepts whatever certificate the camera presents.
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            request.Timeout = 10000;
            using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                // The key's dots are escaped, and the value is captured with or without quotes up
                // to the next quote, comma, brace or whitespace. For example,
                // "System.Version.Firmware": "9.1.7" gives 9.1.7. A missing key gives an empty
                // string.
                return System.Text.RegularExpressions.Regex.Match(reader.ReadToEnd(), "\"" + key.Replace(".", "\\.") + "\"\\s*:\\s*\"?([^\",}\\s]*)").Groups[1].Value;
            }
        }

        /// <summary>What the xdg-open stand-in is handed while action runs.</summary>
        static string[] Opened(Action action)
        {
            // A unique log path per call keeps runs from reading each other's log.
            string log = Path.Combine(Path.GetTempPath(), "xdg-open-" + Guid.NewGuid().ToString("N") + ".log");
            // Set on the process environment so that the opener started during action inherits it.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            action();
            Ui.Until(() => File.Exists(log), 10);
            // An empty array when nothing was opened within the wait.
            string[] lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            File.Delete(log);
            return lines;
        }

        /// <summary>A camera's value once it answers at ip (after a reboot it moves there), else null.</summary>
        static string StateAt(string ip, string key, int seconds)
        {
            // Captured by the polling lambda; the last value read is returned even if the status
            // never became "up".
            string value = null;
            Ui.Until(() =>
            {
                try
                {
                    value = Cameras.State(ip, key);
                    return "up" == Cameras.State(ip, "status");
                }
                catch (WebException)
                {
                    // A refused or timed-out request means the camera is still rebooting or not
                    // yet at this address, so the wait continues.
                    return false;
                }
            }, seconds);
            return value;
        }

        // Job 15
        [Fact]
        public void AutoConfiguration_MovesUpgradesSecuresAndRecordsTheCameraAndShowsTheSummary()
        {
            // moved is the address auto configuration gives the camera; the checks after the run
            // read its state there.
            const string moved = "10.77.0.222", password = "Auto-Pass1";
            // The product code in the manifest is taken from the device as discovered, so the
            // firmware entry matches this camera.
            Device device = Devices.Instance.detectedDevices.First(d => d.IpAddress == ToolJobsFixture.Auto);
            string firmware = Path.GetTempFileName();
            // The firmware image declares the model and version 9.1.7, padded with 512 bytes; the
            // version is checked on the camera afterwards.
            File.WriteAllText(firmware, "Model=IPC-3000\nVersion=9.1.7\n" + new string('x', 512));
            // The firmware manifest comes from the settings file in the auto configuration folder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraVia", "Auto Configuration");
            Directory.CreateDirectory(folder);
            // The manifest maps the device's product code to the temporary firmware file.
            File.WriteAllText(Path.Combine(folder, "AutoConfigSettings.xml"), "<AutoConfigSettings><FirmwareManifest><FirmwareManifest><ProductCodes><string>" + device.HardwareID +
                "</string></ProductCodes><FirmwareLocation>" + firmware + "</FirmwareLocation></FirmwareManifest></FirmwareManifest></AutoConfigSettings>");
            string[][] summary = null, details = null;
            using (var recorder = new Recorder())
            {
                w.Select(ToolJobsFixture.Auto);
                // The callback returns true for a form it handled and false for one it does not
                // know or that is not ready yet; the second function answers message boxes.
                w.Click("autoConfigurationToolStripButton", form =>
                {
                    if (form is AutoConfigurationSettingsForm)
                    {
                        Control<TextBox>(form, "txtBox_Gb1_CurrentPassword").Text = "admin";
                        Control<TextBox>(form, "txtBox_Gb1_NewPassword").Text = password;
                        Control<TextBox>(form, "txtBox_Gb1_ConfirmNewPassword").Text = password;
                        // The recorder fields point to the loopback Recorder, so its captured
                        // requests show whether the camera was added.
                        Control<IPAddressControl>(form, "txtBox_Gb2_IpAddress").Text = "127.0.0.1";
                        Control<TextBox>(form, "txtBox_Gb2_Port").Text = recorder.Port.ToString();
                        Control<TextBox>(form, "txtBox_Gb2_Username").Text = "rec";
                        Control<TextBox>(form, "txtBox_Gb2_Password").Text = "rec-pw";
                        // BeginInvoke queues the clicks to run after the callback returns; Change
                        // IP address opens the bulk network form handled below before the start
                        // click runs.
                        form.BeginInvoke((Action)(() =>
                        {
                            Control<Button>(form, "btn_ChangeIpAddress").PerformClick();
                            Control<Button>(form, "btn_StartAutoConfiguration").PerformClick();
                            // Closes the settings form after 30 s if it is still open, so the run
                            // is not left waiting on it.
                            CloseLater(form, 30);
                        }));
                        return true;
                    }
                    if (form is BulkNetworkConfigurationForm)
                    {
                        // Selecting the only row and running its double-click handler opens the
                        // address editor for that camera.
                        Control<ListView>(form, "listView").Items[0].Selected = true;
                        Handler(form, "listView_DoubleClick");
                        Control<IPAddressControl>(form, "txtBox_EditControl").Text = moved;
                        Control<Button>(form, "btn_OK").PerformClick();
                        return true;
                    }
                    if (form is AutoConfigurationSummaryForm)
                    {
                        // The reboot waits (a minute or two per step) are cut to 5 s; the camera stand-in reboots in 1 s.
                        var delay = form.GetType().GetField("pingProcessDelay", BindingFlags.NonPublic | BindingFlags.Instance);
                        // Lowered only when larger than 5, so a smaller delay is kept.
                        if ((int)delay.GetValue(form) > 5) delay.SetValue(form, 5);
                        // Continue stays disabled while steps run; returning false leaves the
                        // summary to be handled on a later call.
                        if (!Control<Button>(form, "btn_continue").Enabled) return false;
                        ListView list = Control<ListView>(form, "listView_summary");
                        summary = Ui.Items(list);
                        // The details menu acts on the selected row, so the camera's row is
                        // selected first.
                        list.Items[0].Selected = true;
                        form.BeginInvoke((Action)(() =>
                        {
                            Handler(form, "moreDetailsToolStripMenuItem_Click");
                            Control<Button>(form, "btn_continue").PerformClick();
                        }));
                        return true;
                    }
                    if (form is AutoConfigurationDetailedSummaryForm)
                    {
                        details = Ui.Items(Control<ListView>(form, "stepsListView"));
                        form.Close();
                        return true;
                    }
                    return false;
                }, text => text.Contains("VideoEdge") ? DialogResult.OK : DialogResult.None);
                // Checked while the recorder is still listening: one captured request adds the
                // camera under its new address.
                Assert.Contains(recorder.Requests, r => r.Contains("<name>CameraAdd</name>") && r.Contains(moved));
            }
            File.Delete(firmware);
            File.Delete(Path.Combine(folder, "AutoConfigSettings.xml"));
            // The camera now answers on HTTPS only.
            Assert.Equal(moved, SecureState(moved, "Network.IPv4.IPAddress"));
            Assert.Equal("9.1.7", SecureState(moved, "System.Version.Firmware"));
            Assert.Equal(password, SecureState(moved, "password"));
            Assert.Equal("1", SecureState(moved, "Network.Https.Enabled"));
            // Overall status, name, then the five steps (the address column is left out); the camera is back after every step.
            Assert.Equal(new[] { "Success", "Auto", "Success", "Success", "Success", "Success", "Success" }, summary.Single().Where((c, i) => 2 != i).Take(7));
            Assert.Equal(5, details.Length);
            // Each step has a non-empty result in its second column; the step name labels the
            // failure.
            Assert.All(details, step => Assert.False(string.IsNullOrEmpty(step[1]), step[0]));
        }

        // Job 16: two cameras on one address get different addresses; the results list each one.
        // As a user meets them: the twins start while the program runs, after its first search.
        [Fact]
        public void ResolveConflicts_GivesTwoCamerasOnOneAddressDifferentAddressesAndListsThem()
        {
            // Both cameras claim the Twin address but have different MACs; disposing removes them
            // when the test ends.
            using (new Cameras(
                "ip=" + ToolJobsFixture.Twin + "/24 kind=onvif name=TwinA mac=02:77:00:00:02:0a reboot=1",
                "ip=" + ToolJobsFixture.Twin + "/24 kind=onvif name=TwinB mac=02:77:00:00:02:0b reboot=1"))
            {
                string[][] results = null;
                int asked = 0;
                // Searching first makes both twins known before the conflict tool runs.
                w.Click("searchForDevices");
                w.Click("resolveConflictsTool", form =>
                {
                    if (form is ResolveQuestionForm)
                    {
                        // The question form must list both conflicting cameras.
                        asked = Control<ListView>(form, "devicesListView").Items.Count;
                        Control<RadioButton>(form, "staticRadioButton").Checked = true;
                        Control<TextBox>(form, "startAddressTextBox").Text = "10.77.0.230";
                        Control<TextBox>(form, "endAddressTextBox").Text = "10.77.0.239";
                        Control<Button>(form, "okButton").PerformClick();
                        return true;
                    }
                    if (form is ResolveResultsForm)
                    {
                        results = Ui.Items(Control<ListView>(form, "resultsListView"));
                        form.Close();
                        return true;
                    }
                    return false;
                });
                Assert.NotNull(results);
                Assert.Equal(2, asked);
                Assert.Equal(2, results.Length);
                // MACs are normalized from either separator and case, for example
                // 02-77-00-00-02-0A becomes 02:77:00:00:02:0a, and sorted so row order does not
                // matter.
                Assert.Equal(new[] { "02:77:00:00:02:0a", "02:77:00:00:02:0b" }, results.Select(r => r[1].Replace("-", ":").ToLowerInvariant()).OrderBy(m => m));
                // Column 3 holds the new address when one was given; otherwise the camera is still
                // at the address in column 2.
                var addresses = results.Select(r => string.IsNullOrEmpty(r[3]) ? r[2] : r[3]).ToArray();
                Assert.Equal(2, addresses.Distinct().Count());
                Assert.Contains(results, r => r[3].StartsWith("10.77.0.23"));
                foreach (string[] row in results)
                {
                    string ip = string.IsNullOrEmpty(row[3]) ? row[2] : row[3];
                    // Each camera must answer at its listed address with its own MAC within 30 s,
                    // rebooting included.
                    Assert.Equal(row[1].Replace("-", ":").ToLowerInvariant(), StateAt(ip, "Network.MacAddress", 30)?.ToLowerInvariant());
                }
            }
        }

        // Job 19: Launch web GUI hands the camera's address to xdg-open
        [Fact]
        public void LaunchWebGui_HandsTheCamerasAddressToTheBrowser()
        {
            w.Select(ToolJobsFixture.Atrium);
            string[] opened = Opened(() => w.Click("launchWebGUIToolStripMenuItem"));
            Assert.Equal(new[] { "http://" + ToolJobsFixture.Atrium + "/" }, opened.Select(u => u.TrimEnd('/') + "/"));
        }

        // Job 22
        [Fact]
        public void Options_IpListFromExcelFile_SearchesTheListedCamera()
        {
            string book = Path.Combine(Path.GetTempPath(), "cameras-" + Guid.NewGuid().ToString("N") + ".xlsx");
            WriteWorkbook(book, ToolJobsFixture.Listed);
            w.Select(ToolJobsFixture.Listed);
            // Removing the camera from the list means its row can only come back from the IP list
            // search.
            Ui.Run(() => Ui.Field<ToolStripItem>(w.Form, "deleteFromListToolStripMenuItem").PerformClick());
            Assert.True(Ui.Until(() => null == w.Row(ToolJobsFixture.Listed), 10), "deleted from the list");
            try
            {
                w.Click("optionsToolStripMenuItem1", form =>
                {
                    if (form is NICSelectionForm)
                    {
                        // Choosing the upload option before Browse and OK makes the window search
                        // only the addresses in the chosen file.
                        Control<RadioButton>(form, "uploadIPList_Radio").Checked = true;
                        CloseLater(form, 30);
                        form.BeginInvoke((Action)(() =>
                        {
                            // Browse opens the file dialog handled by the branch below, and OK
                            // then applies the chosen list.
                            Control<Button>(form, "uploadIPList_Browse").PerformClick();
                            Control<Button>(form, "OKButton").PerformClick();
                        }));
                        return true;
                    }
                    // Any form with an editable combo box and an accept button is taken for the
                    // file dialog: its text is set to the workbook path and accepted.
                    ComboBox name = Descendants(form).OfType<ComboBox>().FirstOrDefault(c => ComboBoxStyle.DropDown == c.DropDownStyle);
                    if (null == name || null == form.AcceptButton) return false;
                    name.Text = book;
                    form.AcceptButton.PerformClick();
                    return true;
                });
                // The list was read without any message box appearing.
                Assert.Empty(Ui.Messages);
                // The row comes with the search, its details (host name from the camera) with the window's next display
                // update; no friendly name: that comes from discovery scopes, which the direct query does not read.
                Assert.True(Ui.Until(() => !string.IsNullOrEmpty(w.Row(ToolJobsFixture.Listed)?[2]), 30), "the listed camera is searched and shown");
            }
            finally
            {
                // Back to searching the NICs by both protocols.
                w.Click("optionsToolStripMenuItem1", form =>
                {
                    if (!(form is NICSelectionForm)) return false;
                    // Setting Checked raises CheckedChanged but not Click, so the Click handler is
                    // called directly as well.
                    Control<RadioButton>(form, "discoverBoth").Checked = true;
                    Handler(form, "discoverBoth_Click");
                    CloseLater(form, 30);
                    Control<Button>(form, "OKButton").PerformClick();
                    return true;
                });
                File.Delete(book);
            }
        }

        /// <summary>
        /// Yields every control below the given one, depth first, each parent before its children.
        /// </summary>
        static IEnumerable<System.Windows.Forms.Control> Descendants(System.Windows.Forms.Control control)
        {
            foreach (System.Windows.Forms.Control child in control.Controls)
            {
                yield return child;
                foreach (System.Windows.Forms.Control grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>A one-sheet .xlsx whose first column holds the addresses.</summary>
        static void WriteWorkbook(string path, params string[] addresses)
        {
            // A minimal spreadsheet package: content types, a package relationship to the
            // workbook, one sheet and its relationship, and the sheet data.
            var parts = new Dictionary<string, string>
            {
                ["[Content_Types].xml"] = "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
                ["_rels/.rels"] = "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
                ["xl/workbook.xml"] = "<?xml version=\"1.0\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                    "<sheets><sheet name=\"Cameras\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>",
                ["xl/_rels/workbook.xml.rels"] = "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
                ["xl/worksheets/sheet1.xml"] = "<?xml version=\"1.0\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" +
                    string.Concat(addresses.Select((a, i) => string.Format("<row r=\"{0}\"><c r=\"A{0}\" t=\"inlineStr\"><is><t>{1}</t></is></c></row>", i + 1, a))) +
                    "</sheetData></worksheet>",
            };
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var part in parts)
                {
                    // Written without a byte order mark; each entry stream is closed before the
                    // next entry is made, since an archive in Create mode allows one open entry at
                    // a time.
                    using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open(), new UTF8Encoding(false)))
                    {
                        writer.Write(part.Value);
                    }
                }
            }
        }

        // Job 23
        [Fact]
        public void Diagnostics_AsksTheCameraMovesItsPtzCopiesItsUrlsAndDiscovers()
        {
            w.Select(ToolJobsFixture.Atrium);
            Ui.Run(() => Ui.Field<ToolStripItem>(w.Form, "displayDiagnosticScreenToolStripMenuItem").PerformClick());
            try
            {
                // Zoom and pan are read before the buttons run, so the moves can be seen as
                // changed values.
                string zoom = Cameras.State(ToolJobsFixture.Atrium, "zoom"), pan = Cameras.State(ToolJobsFixture.Atrium, "pan");
                string log = Ui.Run(() =>
                {
                    // Uses the device's stored credentials for the diagnostic calls.
                    Control<RadioButton>(w.Form, "credentialsDevice").PerformClick();
                    // Each button appends its response to the diagnostic log; Copy stream URL
                    // comes last and puts the stream URI on the clipboard.
                    foreach (string button in new[] { "deviceInfoButton", "networkInfoButton", "dateInfoButton", "capabilitiesButton", "logBbutton", "zoomInButton", "panRightButton", "copyStreamUrl" })
                    {
                        Control<Button>(w.Form, button).PerformClick();
                    }
                    return Control<RichTextBox>(w.Form, "diagnosticTextBox").Text;
                });
                string stream = Ui.Run(() => Control<TextBox>(w.Form, "streamUriTextBox").Text);
                Assert.StartsWith("rtsp://" + ToolJobsFixture.Atrium, stream);
                Assert.Equal(stream, Ui.Run(() => Clipboard.GetText()));
                Assert.StartsWith("http://" + ToolJobsFixture.Atrium, Ui.Run(() => Control<TextBox>(w.Form, "snapshotUriTextBox").Text));
                // One marker per button, from the device model to the PTZ move response and the
                // stream URI.
                foreach (string expected in new[] { "IPC-2000", "GetNetworkInterfacesResponse", "GetSystemDateAndTimeResponse", "GetCapabilitiesResponse", "GetSystemLogResponse", "ContinuousMoveResponse", stream })
                {
                    Assert.Contains(expected, log);
                }
                Assert.NotEqual(zoom, Cameras.State(ToolJobsFixture.Atrium, "zoom"));
                Assert.NotEqual(pan, Cameras.State(ToolJobsFixture.Atrium, "pan"));

                Ui.Run(() => Ui.Field<ToolStripItem>(w.Form, "displayDiagnosticDiscoveryToolStripMenuItem").PerformClick());
                Ui.Run(() =>
                {
                    // Discovery probes through the NIC given in the combo box text.
                    Control<ComboBox>(w.Form, "ipComboBox").Text = Cameras.Nic;
                    Control<Button>(w.Form, "discoverButton").PerformClick();
                    Control<TextBox>(w.Form, "deviceTextBox").Text = ToolJobsFixture.Atrium;
                    Control<Button>(w.Form, "getDeviceInfoBtn").PerformClick();
                });
                string[] lines = Ui.Run(() => Control<RichTextBox>(w.Form, "discoveryRichTextBox").Lines);
                // Either address counts, since the Auto camera may already have been moved by the
                // auto configuration test.
                Assert.Contains(lines, l => l.Contains(ToolJobsFixture.Listed) || l.Contains(ToolJobsFixture.Auto));
                Assert.Contains(lines, l => l.StartsWith(ToolJobsFixture.Atrium + ": OnvifDevice " + ToolJobsFixture.Atrium));
            }
            finally
            {
                Ui.Run(() =>
                {
                    // Hiding both panels returns the window to its camera list for the tests that
                    // follow.
                    foreach (string panel in new[] { "discoveryPanel", "advancedPanel" })
                    {
                        Control<Panel>(w.Form, panel).Visible = false;
                    }
                });
            }
        }

        // Job 24
        [Fact]
        public void Help_ShowsAboutAndOpensTheEulaAndTheUsersManual()
        {
            string product = null, version = null;
            w.Click("helpToolStripMenuItem1", form =>
            {
                if (!(form is AboutForm)) return false;
                product = Control<Label>(form, "productLabel").Text;
                version = Control<Label>(form, "versionLabel").Text;
                form.Close();
                return true;
            });
            Assert.False(string.IsNullOrEmpty(product));
            // ToString(2) keeps major.minor, for example 3.4, which the version label must
            // contain.
            Assert.Contains(typeof(AboutForm).Assembly.GetName().Version.ToString(2), version);

            string[] eula = Opened(() => w.Click("eULAToolStripMenuItem"));
            // Exactly one existing path whose file name starts with EULA; the paths are joined
            // into the failure message.
            Assert.True(1 == eula.Length && File.Exists(eula[0]) && Path.GetFileName(eula[0]).StartsWith("EULA"), string.Join("|", eula));

            string manual = Path.Combine(Path.GetTempPath(), "Manual " + Guid.NewGuid().ToString("N") + ".pdf");
            // A file with only a PDF header is enough for a path to hand over.
            File.WriteAllText(manual, "%PDF-1.4\n");
            // The manual is chosen through a file dialog, and the path it is given must be handed
            // unchanged to the opener.
            string[] opened = Opened(() => w.Click("usersManualToolStripMenuItem", form =>
            {
                ComboBox name = Descendants(form).OfType<ComboBox>().FirstOrDefault(c => ComboBoxStyle.DropDown == c.DropDownStyle);
                if (null == name || null == form.AcceptButton) return false;
                name.Text = manual;
                form.AcceptButton.PerformClick();
                return true;
            }));
            File.Delete(manual);
            Assert.Equal(new[] { manual }, opened);
        }

        /// <summary>
        /// A recorder (NVR) on loopback for the camera import step: it answers the recorder calls of
        /// auto configuration (password groups, camera add) and keeps their bodies.
        /// </summary>
        sealed class Recorder : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            /// <summary>
            /// A random port from 18080 to 19079, since Next(1000) gives 0 to 999.
            /// </summary>
            public readonly int Port = 18080 + new Random().Next(1000);

            public Recorder()
            {
                // Only requests under /cgi/recorder/ reach the listener.
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/cgi/recorder/");
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Serves requests one at a time on a background thread until the listener is closed.
            /// </summary>
            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once Dispose has closed the listener, which ends the
                        // thread.
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // Locked because the serving thread adds while the test thread reads the list.
                    lock (Requests) Requests.Add(body);
                    // A password group request gets a group name back, and every other request
                    // gets the value 7.
                    string value = body.Contains("PswdGroupName") ? "RalraVia Security Group" : "7";
                    byte[] reply = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><property><value>" + value + "</value></property>");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
