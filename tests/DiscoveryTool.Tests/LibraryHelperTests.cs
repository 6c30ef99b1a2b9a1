/*
 * Fixes the behaviour of library helpers that the tool's jobs depend on: hand-written XML
 * extraction and WS-Discovery translation, SOAP fault and thread-abort inspection of exception
 * chains, trace formatting, WS-Security username tokens, and syslog sending. Each test feeds fixed
 * input and checks the exact output. The trace and syslog tests attach a temporary listener or a
 * loopback UDP socket and release it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text;
using System.Threading;
using System.Xml;
using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>Rules of Dbg, XmlUtilities, Utilities and SyslogClient that the jobs rest on.</summary>
    public class LibraryHelperTests
    {
        // A ProbeMatches reply whose Types prefix is declared on the ProbeMatch element, not on the Envelope.
        const string ProbeMatches = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            + "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" "
            + "xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\"><s:Header><a:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</a:Action></s:Header>"
            + "<s:Body><d:ProbeMatches><d:ProbeMatch xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">"
            + "<a:EndpointReference><a:Address>urn:uuid:11111111-2222-3333-4444-555555555555</a:Address></a:EndpointReference>"
            + "<d:Types>dn:NetworkVideoTransmitter</d:Types><d:Scopes>onvif://www.onvif.org/name/Cam%201</d:Scopes>"
            + "<d:XAddrs>http://10.0.0.5/onvif/device_service</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion>"
            + "</d:ProbeMatch></d:ProbeMatches></s:Body></s:Envelope>";

        [Fact]
        public void ProbeMatchIsNotReadAsProbe()
        {
            string rest, element;
            // Element names must match in full: asking for Probe finds nothing here, although
            // every ProbeMatch tag starts with that text, and both out values come back empty.
            Assert.Equal(string.Empty, XmlUtilities.ExtractSubstring(ProbeMatches, "Probe", out rest, out element));
            Assert.Equal(string.Empty, element);
            // The element comes back whole, from the opening tag with its attributes through the
            // closing tag.
            XmlUtilities.ExtractSubstring(ProbeMatches, "ProbeMatch", out rest, out element);
            Assert.StartsWith("<d:ProbeMatch ", element);
            Assert.EndsWith("</d:ProbeMatch>", element);

            string messageType;
            // The translator must resolve the dn prefix from the xmlns declared on ProbeMatch
            // itself to produce the qualified type name below, and it also reports which message
            // type it read.
            EndpointDiscoveryMetadata edm = Discovery.WsDiscoveryTranslator.ToEndpointDiscoveryMetadata(ProbeMatches, out messageType);
            Assert.Equal("ProbeMatch", messageType);
            Assert.Equal("urn:uuid:11111111-2222-3333-4444-555555555555", edm.Address.Uri.ToString());
            Assert.Equal(new XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"), edm.ContractTypeNames.Single());
            Assert.Equal("http://10.0.0.5/onvif/device_service", edm.ListenUris.Single().ToString());
            Assert.Equal(1, edm.Version);
        }

        [Fact]
        public void ExtractSubstringReadsFirstElementWhole()
        {
            string ns, tag, attributes, inner, whole;
            // The leading XML declaration counts as the first element, with tag xml and no closing
            // tag.
            Assert.True(XmlUtilities.ExtractSubstring("<?xml version=\"1.0\"?><root/>", out ns, out tag, out attributes, out inner, out whole));
            Assert.Equal("xml", tag);
            Assert.Equal("<?xml version=\"1.0\"?>", whole);

            // Covers three traps that must not end the outer element early: a > inside a quoted
            // attribute, a nested element with the same name, and a closing tag inside a comment.
            const string nested = " <p:a x=\"1>2\"><p:a>in</p:a><!-- </p:a> --></p:a><b/>";
            Assert.True(XmlUtilities.ExtractSubstring(nested, out ns, out tag, out attributes, out inner, out whole));
            Assert.Equal(new[] { "p", "a", "x=\"1>2\"", "<p:a>in</p:a><!-- </p:a> -->" }, new[] { ns, tag, attributes, inner });
            // whole drops the single leading space and the four characters of the trailing <b/>,
            // hence Substring(1, Length - 5).
            Assert.Equal(nested.Substring(1, nested.Length - 5), whole);
            // Text that contains no element returns false.
            Assert.False(XmlUtilities.ExtractSubstring("  text only ", out ns, out tag, out attributes, out inner, out whole));
            // The prefix's value is found whichever quote style encloses it.
            Assert.Equal("urn:x", XmlUtilities.ExtractNamespaceValue("xmlns:s='urn:s' xmlns:x=\"urn:x\"", "x"));
        }

        [Fact]
        public void SoapFaultCodeCarriesTheSubcode()
        {
            var fault = new FaultException(new FaultReason("no"), new FaultCode("Sender", new FaultCode("NotAuthorized", "http://www.onvif.org/ver10/error")));
            // The fault sits as the inner exception of a CommunicationException, so the subcode
            // has to be found by walking the inner chain.
            Assert.Contains("NotAuthorized", Dbg.SoapFaultCode(new CommunicationException("outer", fault)));
            // From raw SOAP, the Value and the Subcode Value are joined with a space, and their
            // prefixes are kept.
            Assert.Equal("env:Sender ter:NotAuthorized", Dbg.SoapFaultCode(
                "<env:Envelope xmlns:env=\"e\"><env:Body><env:Fault><env:Code><env:Value>env:Sender</env:Value>"
                + "<env:Subcode><env:Value>ter:NotAuthorized</env:Value></env:Subcode></env:Code></env:Fault></env:Body></env:Envelope>"));
            // An exception chain with no fault gives an empty string.
            Assert.Equal(string.Empty, Dbg.SoapFaultCode(new IOException("no fault")));
        }

        [Fact]
        public void ThreadAbortIsFoundInInnerExceptions()
        {
            bool found = false;
            var thread = new Thread(() =>
            {
                try
                {
                    // Thread.Abort, available on .NET Framework, interrupts this infinite sleep
                    // with a ThreadAbortException.
                    Thread.Sleep(Timeout.Infinite);
                }
                catch (ThreadAbortException abort)
                {
                    // The abort is wrapped two levels deep, under an AggregateException and an
                    // outer Exception, so the check must walk nested inner exceptions.
                    found = Dbg.ContainsThreadAbortException(new Exception("outer", new AggregateException(abort)));
                    // Without ResetAbort, the abort would be raised again at the end of the catch
                    // block.
                    Thread.ResetAbort();
                }
            });
            thread.Start();
            // Gives the thread time to enter the try block, so the abort lands where the catch can
            // see it.
            Thread.Sleep(100);
            thread.Abort();
            thread.Join();
            Assert.True(found);
            Assert.False(Dbg.ContainsThreadAbortException(new Exception("outer", new IOException())));
        }

        [Fact]
        public void TracesCarryTimeThreadAndLevelAndDebugNeedsTheSwitch()
        {
            var written = new StringWriter();
            var listener = new TextWriterTraceListener(written);
            Trace.Listeners.Add(listener);
            try
            {
                Dbg.ThreadName = "tester";
                Dbg.ErrorTrace("broke {0}", 42);
                Dbg.DebugTrace("detail {0}", 43);
                // A message with braces and no arguments must be written as it is rather than
                // passed through string formatting.
                Dbg.WarningTrace("{not a format}");
                listener.Flush();
            }
            finally
            {
                // Removing the listener in finally keeps later tests' traces out of this writer.
                Trace.Listeners.Remove(listener);
            }
            string text = written.ToString();
            // Each line carries a time to the millisecond, then a number and Dbg.ThreadName in
            // brackets, then the level.
            Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3} \[\d+ tester\] error: broke 42", text);
            Assert.Contains("warning: {not a format}", text);
            // The test host runs without -debugMode/-extraTraces.
            Assert.DoesNotContain("detail 43", text);
        }

        [Fact]
        public void SecurityTokenDigestFollowsTheUsernameTokenProfile()
        {
            var token = (XmlElement)Utilities.SecurityToken("admin", "secret", true);
            const string wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            // The expected digest is recomputed from the token's own Nonce and Created values.
            byte[] nonce = Convert.FromBase64String(token["Nonce", wsse].InnerText);
            string created = token["Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"].InnerText;
            byte[] digest;
            using (var sha1 = SHA1.Create())
            {
                // UsernameToken digest: the Base64 of SHA-1 over the nonce bytes followed by the
                // UTF-8 bytes of Created plus the password.
                digest = sha1.ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(created + "secret")).ToArray());
            }
            Assert.Equal("admin", token["Username", wsse].InnerText);
            Assert.Equal(Convert.ToBase64String(digest), token["Password", wsse].InnerText);
            Assert.EndsWith("#PasswordDigest", token["Password", wsse].GetAttribute("Type"));
            // With false, the password element holds the plain password instead of a digest.
            Assert.Equal("secret", ((XmlElement)Utilities.SecurityToken("admin", "secret", false))["Password", wsse].InnerText);
        }

        [Fact]
        public void SyslogSendsRfc3164ToThisMachine()
        {
            // Binding the syslog port on loopback receives whatever SyslogClient sends to this
            // machine.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, SyslogClient.SyslogPort)))
            {
                // A five-second timeout makes a missing message fail the test instead of blocking
                // it.
                server.Client.ReceiveTimeout = 5000;
                SyslogClient.Instance.Send(SyslogFacility.user, SyslogSeverity.informational, "saved {0}", "list.csv");
                IPEndPoint from = null;
                // The datagram must be a single RFC 3164 line: PRI, a month abbreviation and
                // space-padded day, the time, the host, a tag with a number in brackets, then the
                // formatted text.
                string text = Encoding.UTF8.GetString(server.Receive(ref from));
                // PRI = facility 1 (user) * 8 + severity 6 (informational).
                Assert.Matches(@"^<14>[A-Z][a-z]{2} [ \d]\d \d\d:\d\d:\d\d \S+ \S+\[\d+\]: saved list\.csv$", text);
            }
        }
    }
}
