using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
namespace DiscoveryTool.Tests
{
    public class T5Probe
    {
        [Fact]
        public void Probe()
        {
            var l = new TcpListener(IPAddress.Loopback, 18999); l.Start();
            var t = new Thread(() => { using (var c = l.AcceptTcpClient()) { c.ReceiveTimeout = 3000; var buf = new byte[65536]; var ms = new MemoryStream(); try { int n; while ((n = c.GetStream().Read(buf, 0, buf.Length)) > 0) ms.Write(buf, 0, n); } catch { } File.WriteAllBytes("/tmp/t5-mtom.bin", ms.ToArray()); } });
            t.Start();
            var cams = new Cameras("ip=10.77.0.209/24 kind=onvif name=P");
            Device d = DeviceControl.Instance.GetDevice("10.77.0.209", "02:77:0a:4d:00:d1", Cameras.Nic);
            DeviceControl.Instance.PopulateDevice(d);
            d.GetType().GetProperty("DevMgmtServiceAddress").SetValue(d, "http://127.0.0.1:18999/onvif/device_service");
            d.SubnetIpAddress = "127.0.0.1";
            string s, r;
            try { DeviceControl.Instance.DiagnosticGetSystemLog(d, 0, out s, out r, false); } catch { }
            t.Join(); l.Stop(); cams.Dispose();
        }
    }
}
