using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TORLEVO.Enterprise
{
    /// <summary>
    /// Sends RFC 3164 (BSD syslog) messages over UDP to the syslog port of this machine.
    /// </summary>
    public class SyslogClient
    {
        public const int SyslogPort = 514;

        /// <summary>RFC 3164 4.1: a packet is 1024 bytes or less.</summary>
        private const int MaxPacketLength = 1024;

        private static readonly SyslogClient _instance = new SyslogClient();
        public static SyslogClient Instance { get { return _instance; } }

        private readonly IPEndPoint _server = new IPEndPoint(IPAddress.Loopback, SyslogPort);
        private readonly object _lock = new object();
        private UdpClient _udp;
        private string _tag;

        private SyslogClient() { }

        /// <summary>Formats and sends one message; a message that cannot be sent is traced, never thrown.</summary>
        public void Send(SyslogFacility facility, SyslogSeverity severity, string format, params object[] args)
        {
            try
            {
                byte[] packet = Packet(facility, severity, DateTime.Now, Environment.MachineName, Tag,
                    (null == args || 0 == args.Length) ? format : string.Format(format, args));
                lock (_lock)
                {
                    if (null == _udp)
                        _udp = new UdpClient(AddressFamily.InterNetwork);
                    _udp.Send(packet, packet.Length, _server);
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "syslog {0}.{1}: {2}", facility, severity, format);
                if (Dbg.ContainsThreadAbortException(ex)) { throw; }
            }
        }

        /// <summary>
        /// "&lt;PRI&gt;Mmm dd hh:mm:ss HOSTNAME TAG: MSG" with PRI = facility * 8 + severity, cut
        /// to 1024 bytes.
        /// </summary>
        private static byte[] Packet(SyslogFacility facility, SyslogSeverity severity, DateTime time, string host, string tag, string message)
        {
            string text = string.Format(CultureInfo.InvariantCulture, "<{0}>{1} {2} {3}: {4}",
                (int)facility * 8 + (int)severity,
                time.ToString("MMM ", CultureInfo.InvariantCulture) + time.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2) + time.ToString(" HH:mm:ss", CultureInfo.InvariantCulture),
                host, tag, message);
            byte[] packet = Encoding.UTF8.GetBytes(text);
            if (packet.Length > MaxPacketLength)
                Array.Resize(ref packet, MaxPacketLength);
            return packet;
        }

        /// <summary>The program name and process id, as "name[pid]" (a tag is at most 32 characters).</summary>
        private string Tag
        {
            get
            {
                if (null == _tag)
                {
                    using (Process process = Process.GetCurrentProcess())
                    {
                        // Under Mono the process is "mono"; the program's own name says more.
                        System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
                        string name = (null == entry) ? process.ProcessName : entry.GetName().Name;
                        _tag = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", name.Length > 32 ? name.Substring(0, 32) : name, process.Id);
                    }
                }
                return _tag;
            }
        }
    }
}
