// Stand-in for the IP cameras the Discovery Tool finds and configures: plays one or more cameras,
// each on its own IPv4 address (and, in the dt-cam network namespace, its own macvlan interface
// and MAC), until SIGTERM, SIGINT or a "stop" line on stdin.
//   Camera [--config cameras.ini] [--camera ip=10.77.0.11/24 kind=onvif name="Lobby" ...]...
// Prints "READY <kind> <ip> <mac> <name>" per camera when it listens, "ALL READY" when all do.
using System.Runtime.InteropServices;

namespace CameraStandIn;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var settings = new List<CameraSettings>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--config" && i + 1 < args.Length) settings.AddRange(CameraSettings.ReadFile(args[++i]));
            else if (args[i] == "--camera") settings.Add(new CameraSettings());
            else if (args[i].Contains('=') && settings.Count > 0)
            {
                int eq = args[i].IndexOf('=');
                settings[^1].Set(args[i].Substring(0, eq), args[i].Substring(eq + 1));
            }
            else
            {
                Console.Error.WriteLine("usage: Camera [--config file.ini] [--camera key=value ...]...\n  keys: ip mac gateway dns kind(onvif|cgi) model name manufacturer productcode firmware serial\n        user password auth(basic|digest) iapi(3|2) ptz ipv6 urn hostname link reboot hseries machinecode oem");
                return 2;
            }
        }
        if (settings.Count == 0)
        {
            Console.Error.WriteLine("no camera given (--camera ip=... or --config file)");
            return 2;
        }
        var cameras = new List<Camera>();
        var done = new TaskCompletionSource();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult(); });
        using var intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.TrySetResult(); });
        try
        {
            foreach (CameraSettings s in settings)
            {
                s.Complete();
                var cam = new Camera(s);
                cameras.Add(cam);
                await cam.StartAsync();
            }
            Console.WriteLine("ALL READY");
            _ = Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    if (line.Trim() == "stop") done.TrySetResult();
            });
            await done.Task;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("camera start failed: " + e.Message);
            return 1;
        }
        finally
        {
            foreach (Camera cam in cameras)
            {
                try { await cam.StopAsync(); }
                catch (Exception e) { Console.Error.WriteLine("stop of " + cam.Active + ": " + e.Message); }
            }
        }
        return 0;
    }
}
