using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using TORLEVO.Enterprise.OnvifClient;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>
    /// onvifClient's own Fn* calls against a one-reply SOAP answerer on 127.0.0.1 (the camera stand-in of
    /// stubs/Camera covers the rest).
    /// </summary>
    public class OnvifClientTests
    {
        /// <summary>
        /// A format string whose {0} takes the reply body, so each test passes only the Body
        /// contents.
        /// </summary>
        const string Envelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" "
            + "xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\" xmlns:tt=\"http://www.onvif.org/ver10/schema\"><s:Body>{0}</s:Body></s:Envelope>";

        /// <summary>Answers one request with the SOAP body given and keeps the request's Content-Type and text.</summary>
        static Thread Answer(HttpListener listener, int status, string body, StringBuilder request)
        {
            // GetContext blocks until the single request comes in, and the thread is background so
            // it cannot keep the test process alive if no request arrives.
            var thread = new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                // Content-Type comes first, then a newline, then the body, which is why the tests
                // use StartsWith for the type and Contains for the XML.
                request.Append(context.Request.ContentType).Append('\n').Append(new StreamReader(context.Request.InputStream).ReadToEnd());
                byte[] reply = Encoding.UTF8.GetBytes(string.Format(Envelope, body));
                // The status is set before the body is written, since the headers go out with the
                // first write.
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/soap+xml; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>Runs call against a free port on 127.0.0.1 and returns its result code as text.</summary>
        static string Call(int status, string body, StringBuilder request, Func<string, int> call)
        {
            // Port 0 yields a free port number, and the socket is stopped so HttpListener can take
            // the same port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = string.Format("http://127.0.0.1:{0}/onvif/device_service", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url.Replace("onvif/device_service", ""));
                listener.Start();
                Thread answer = Answer(listener, status, body, request);
                int rc = call(url);
                // The join fails the test if the call never reached the answerer or it did not
                // finish within 10 s.
                Assert.True(answer.Join(10000));
                return rc.ToString();
            }
        }

        [Fact]
        public void GetDeviceInformation_ReadsTheReply()
        {
            var request = new StringBuilder();
            string model = null, firmware = null, serial = null, hardware = null, manufacturer = null;
            string rc = Call(200, "<tds:GetDeviceInformationResponse><tds:Manufacturer>ACME</tds:Manufacturer><tds:Model>M-1</tds:Model>"
                + "<tds:FirmwareVersion>2.5</tds:FirmwareVersion><tds:SerialNumber>SN7</tds:SerialNumber><tds:HardwareId>HW3</tds:HardwareId>"
                + "</tds:GetDeviceInformationResponse>", request,
                url => onvifClient.FnDevMgmntGetDeviceInfo("127.0.0.1", url, "admin", "secret", out model, out firmware, out serial, out hardware, out manufacturer));

            // Code 0 means success, and the five out values are compared in one array so any field
            // swap shows.
            Assert.Equal("0", rc);
            Assert.Equal(new[] { "ACME", "M-1", "2.5", "SN7", "HW3" }, new[] { manufacturer, model, firmware, serial, hardware });
            // SOAP 1.2 request in the device namespace, with the WS-Security user (and, under Mono, the HTTP Digest user set).
            Assert.StartsWith("application/soap+xml", request.ToString());
            Assert.Contains("GetDeviceInformation xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\"", request.ToString());
            Assert.Contains("<wsse:Username>admin</wsse:Username>", request.ToString());
        }

        [Fact]
        public void SoapFault_ReachesTheCallerAsItsCode()
        {
            var request = new StringBuilder();
            string rc = Call(500, "<s:Fault xmlns:ter=\"http://www.onvif.org/ver10/error\"><s:Code><s:Value>s:Sender</s:Value><s:Subcode>"
                + "<s:Value>ter:NotAuthorized</s:Value></s:Subcode></s:Code><s:Reason><s:Text xml:lang=\"en\">Sender not authorized</s:Text></s:Reason></s:Fault>",
                request, url => onvifClient.FnSetHostname("127.0.0.1", url, "admin", "wrong", "cam1"));

            Assert.Contains("<tds:Name>cam1</tds:Name>", request.ToString());
            Assert.Equal("2", rc);  // ErrorCodes.NotAuthorized
            // The fault stays reachable after the call returns an error code instead of throwing.
            Assert.IsAssignableFrom<FaultException>(onvifClient.MostRecentException);
        }

        [Fact]
        public void ServiceAddressWithoutPathOrNull_IsAnErrorCode()
        {
            string device, ptz, media;
            // Nothing answers on 127.0.0.1:80; the call fails with a code instead of throwing.
            Assert.NotEqual(0, onvifClient.FnGetServiceAddresses("127.0.0.1", "http://127.0.0.1", "admin", "admin", out device, out ptz, out media));
            // A null service address also ends in a nonzero code rather than an exception.
            Assert.NotEqual(0, onvifClient.FnGetServiceAddresses("127.0.0.1", null, "admin", "admin", out device, out ptz, out media));
        }

        [Fact]
        public void BackupAndLogFiles_PackAndUnpackNonAsciiText()
        {
            var backup = new OnvifBackupFile { FileName = "sauvegarde-été.cfg", FileId = "cid:1", FileType = "application/octet-stream", FileData = new byte[] { 1, 2, 3 } };
            var backupRead = new OnvifBackupFile();
            // UnpackFrom must consume exactly the byte count that CountPackedBytes reports for the
            // writer, and the accented names check that count when text is not ASCII.
            Assert.Equal(backup.CountPackedBytes(), backupRead.UnpackFrom(backup.ToArray(), 0));
            Assert.Equal(backup.FileName, backupRead.FileName);
            Assert.Equal(backup.FileId, backupRead.FileId);
            Assert.Equal(backup.FileData, backupRead.FileData);

            // The log record carries FileText in place of a file name, so text and type are what
            // the round trip checks.
            var log = new OnvifMixedFile { FileText = "Journal système", FileId = "cid:2", FileType = "text/plain", FileData = new byte[] { 4 } };
            var logRead = new OnvifMixedFile();
            Assert.Equal(log.CountPackedBytes(), logRead.UnpackFrom(log.ToArray(), 0));
            Assert.Equal(log.FileText, logRead.FileText);
            Assert.Equal(log.FileType, logRead.FileType);
        }
    }
}
