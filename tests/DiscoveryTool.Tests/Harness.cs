using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>The test classes that play cameras or drive the main window run one after another.</summary>
    [CollectionDefinition("Cameras", DisableParallelization = true)]
    public class CamerasCollection { }

    /// <summary>
    /// Stand-in cameras (stubs/Camera) played in the camera namespace (DT_CAM_NS, default dt-cam) while
    /// the tests run in the tool namespace (.ci/run); each test class gives its own addresses in 10.77.0.0/24.
    /// </summary>
    public sealed class Cameras : IDisposable
    {
        public const string Nic = "10.77.0.1";
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        readonly Process process;

        /// <param name="cameras">one argument line per camera, e.g. "ip=10.77.0.21/24 kind=onvif name=Lobby"</param>
        public Cameras(params string[] cameras)
        {
            string dll = Environment.GetEnvironmentVariable("CAMERA_DLL") ?? Path.Combine(Root, "stubs", "Camera", "bin", "Debug", "net10.0", "Camera.dll");
            string args = string.Join(" ", cameras.Select(c => "--camera " + c));
            var psi = new ProcessStartInfo("ip", string.Format("netns exec {0} dotnet \"{1}\" {2}", Environment.GetEnvironmentVariable("DT_CAM_NS") ?? "dt-cam", dll, args))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            process = Process.Start(psi);
            var output = new List<string>();
            var ready = new ManualResetEvent(false);
            process.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); if (e.Data == "ALL READY" || e.Data == null) ready.Set(); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!ready.WaitOne(60000) || process.HasExited)
            {
                Dispose();
                throw new InvalidOperationException("cameras did not start: " + string.Join("\n", output));
            }
        }

        /// <summary>"stop" on its input: the cameras say Bye and remove their interfaces.</summary>
        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("stop");
                process.StandardInput.Flush();
            }
            catch (IOException) { }
            if (!process.WaitForExit(15000))
            {
                process.Kill();
            }
        }

        /// <summary>A value of the camera's state (GET /_stub/state): a key of its settings or a top-level field.</summary>
        public static string State(string ip, string key)
        {
            using (var web = new WebClient())
            {
                string json = web.DownloadString("http://" + ip + "/_stub/state");
                Match m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(\"((?:[^\"\\\\]|\\\\.)*)\"|[^,}\\s]+)");
                return m.Success ? (m.Groups[2].Success ? Regex.Unescape(m.Groups[2].Value) : m.Groups[1].Value) : null;
            }
        }

        static string FindRoot(string dir)
        {
            while (null != dir && !File.Exists(Path.Combine(dir, "DiscoveryTool.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir ?? Environment.CurrentDirectory;
        }
    }

    /// <summary>
    /// One STA thread with a message loop for the forms the tests drive. A timer on it answers the modal
    /// forms a handler opens: each goes to Answer when it is set (true when it has answered the form);
    /// a message box's text is kept in Messages, and the box not answered so gets Reply's answer to its
    /// text, or is closed.
    /// </summary>
    public static class Ui
    {
        public static readonly List<string> Messages = new List<string>();
        public static Func<Form, bool> Answer;
        public static Func<string, DialogResult> Reply;
        /// <summary>Exceptions a handler let out into the message loop (Mono would show a modal dialog for each) or Answer threw.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        static readonly Control marshal = Start();

        static Control Start()
        {
            // The UI thread has been seen to die at Xvfb start-up before its loop ran: a failed
            // start is tried again, and reported instead of waited on for good.
            Exception failure = null;
            for (int attempt = 0; attempt < 3; attempt++)
            {
                Control control = null;
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    try
                    {
                        control = new Control();
                        control.CreateControl();
                        Application.ThreadException += (s, e) => { lock (Errors) Errors.Add(e.Exception); };
                        var timer = new System.Windows.Forms.Timer { Interval = 250 };
                        timer.Tick += (s, e) => AnswerOpenForms();
                        timer.Start();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                        control = null;
                    }
                    ready.Set();
                    if (null != control)
                    {
                        Application.Run();
                    }
                }) { IsBackground = true, Name = "ui" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Never a second UI thread while the first lives: libgdiplus and pango drawing from two
                // threads corrupts the heap. A slow first start (font caches) is waited on.
                for (DateTime end = DateTime.Now.AddMinutes(3); !ready.WaitOne(1000) && thread.IsAlive && DateTime.Now < end; ) { }
                if (ready.WaitOne(0) && null != control)
                {
                    return control;
                }
                if (thread.IsAlive)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
            throw new InvalidOperationException("the UI thread did not start", failure);
        }

        static readonly List<Form> answered = new List<Form>();

        static void AnswerOpenForms()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !form.Modal || answered.Contains(form))
                {
                    continue;
                }
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (null != text)
                {
                    lock (Messages) Messages.Add((string)text.GetValue(form));
                }
                bool done;
                try
                {
                    done = null != Answer && Answer(form);
                }
                catch (Exception e)
                {
                    // A failing answer closes the form, so that the handler and the run go on.
                    lock (Errors) Errors.Add(e);
                    form.Close();
                    done = true;
                }
                if (done)
                {
                    answered.Add(form);
                }
                else if (null != text)
                {
                    DialogResult reply = null == Reply ? DialogResult.None : Reply((string)text.GetValue(form));
                    answered.Add(form);
                    if (DialogResult.None != reply) form.DialogResult = reply;
                    else form.Close();
                }
            }
        }

        public static T Run<T>(Func<T> func)
        {
            return (T)marshal.Invoke(func);
        }

        public static void Run(Action action)
        {
            marshal.Invoke(action);
        }

        /// <summary>Waits (off the UI thread) until condition holds; false after the timeout.</summary>
        public static bool Until(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>The texts of a list view's rows, sub-item by sub-item.</summary>
        public static string[][] Items(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
        }

        /// <summary>A private field of the program's object (designer controls, state).</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }
    }

    /// <summary>
    /// The main window as Program.Main runs it, opened once for a test class with its stand-in cameras:
    /// both search protocols (Tools > Options) and every NIC, as at a first start (no remembered NIC list).
    /// </summary>
    public abstract class MainWindow : IDisposable
    {
        public readonly Cameras Cameras;
        public readonly DiscoveryToolForm Form;

        /// <param name="listed">the addresses the first search must list</param>
        /// <param name="cameras">the cameras, as for <see cref="Cameras"/></param>
        protected MainWindow(string[] listed, params string[] cameras)
        {
            Cameras = new Cameras(cameras);
            try
            {
                object settings = typeof(DiscoveryToolForm).Assembly.GetType("DiscoveryTool.Properties.Settings").GetProperty("Default").GetValue(null);
                settings.GetType().GetProperty("SearchSubnets").SetValue(settings, "");
                Form = Ui.Run(() => { var form = new DiscoveryToolForm { SearchOnvif = true, SearchCgi = true }; form.Show(); return form; });
                Assert.True(Ui.Until(() => listed.All(ip => null != Row(ip)), 90), "the first search lists the cameras");
            }
            catch
            {
                Cameras.Dispose();
                throw;
            }
        }

        public ListView List { get { return Ui.Field<ListView>(Form, "devicesListView"); } }

        /// <summary>The rows as the window shows them: status label, name, host name, address, model, product code, manufacturer, firmware, MAC.</summary>
        public string[][] Rows()
        {
            return Ui.Run(() => Ui.Items(List));
        }

        public string[] Row(string ip)
        {
            return Rows().FirstOrDefault(r => r[3] == ip);
        }

        /// <summary>Selects the rows of these addresses, as the user does before a command.</summary>
        public void Select(params string[] ips)
        {
            Ui.Run(() =>
            {
                List.SelectedItems.Clear();
                foreach (ListViewItem item in List.Items)
                {
                    item.Selected = ips.Contains(item.SubItems[3].Text);
                }
            });
        }

        /// <summary>
        /// Clicks an item of the main window; the modal forms it opens go to answer (until it returns
        /// true), its message boxes to reply. A click that opens a further dialog is posted (BeginInvoke).
        /// </summary>
        public void Click(string item, Func<Form, bool> answer = null, Func<string, DialogResult> reply = null)
        {
            lock (Ui.Messages) Ui.Messages.Clear();
            Ui.Answer = answer;
            Ui.Reply = reply;
            try
            {
                Ui.Run(() => Ui.Field<ToolStripItem>(Form, item).PerformClick());
            }
            finally
            {
                Ui.Answer = null;
                Ui.Reply = null;
            }
        }

        public void Dispose()
        {
            Ui.Run(() => Form.Close());
            Cameras.Dispose();
        }
    }
}
