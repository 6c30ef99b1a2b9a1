using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Side-channel controller that posts each SOAP request itself over HTTP, through the given
    /// NIC and with the device credentials, together with the attachments queued in
    /// Attachments. The reply (plain SOAP, MTOM multipart or DIME, whichever the device sends)
    /// becomes the WCF reply message; its attachments replace the contents of Attachments, where
    /// FindAttachment looks up the href of an xop:Include. The derived classes choose how the
    /// request is packed.
    /// </summary>
    public abstract class HttpChannelControllerBase : ISideChannelController
    {
        protected HttpChannelControllerBase(string nicAddress, Uri serviceAddress, string username, string password)
        {
            NicAddress = nicAddress;
            ServiceAddress = serviceAddress;
            Username = username;
            Password = password;
            Attachments = new List<Utilities.Attachment>();
        }

        public string NicAddress { get; private set; }

        public Uri ServiceAddress { get; private set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Before a call: the attachments to send with it. After a call: those of the reply.
        /// </summary>
        public List<Utilities.Attachment> Attachments { get; private set; }

        public Utilities.Attachment FindAttachment(string href)
        {
            return Attachments.Find(a => a.IsNamedBy(href));
        }

        public bool ShouldUseSideChannel(Message request)
        {
            return true;
        }

        public void ProcessBySideChannel(ref Message request, out Message response)
        {
            MessageBuffer buffer = request.CreateBufferedCopy(int.MaxValue);
            request = buffer.CreateMessage();
            MessageVersion version = request.Version;

            string action = request.Headers.Action;
            byte[] envelope;
            using (var stream = new MemoryStream())
            {
                Message copy = buffer.CreateMessage();
                // Mono writes the action of an AddressingVersion.None message as a header; here it travels in the HTTP headers.
                int actionHeader = copy.Headers.FindHeader("Action", "http://schemas.microsoft.com/ws/2005/05/addressing/none");
                if (actionHeader >= 0)
                {
                    copy.Headers.RemoveAt(actionHeader);
                }
                if (string.IsNullOrEmpty(action))
                {
                    // ONVIF actions are the operation's namespace and element name, e.g.
                    // http://www.onvif.org/ver10/device/wsdl/GetSystemBackup.
                    using (XmlDictionaryReader bodyReader = buffer.CreateMessage().GetReaderAtBodyContents())
                    {
                        action = bodyReader.NamespaceURI + "/" + bodyReader.LocalName;
                    }
                }
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    copy.WriteMessage(writer);
                }
                envelope = stream.ToArray();
            }

            string soapType = (version.Envelope == EnvelopeVersion.Soap11) ? "text/xml" : "application/soap+xml";
            string contentType;
            byte[] body = PackRequest(envelope, soapType, action, out contentType);
            Dbg.DebugTrace("POST {0} via {1}: {2}, {3} bytes, {4} attachment(s)", ServiceAddress, NicAddress, action, body.Length, Attachments.Count);

            HttpWebRequest webRequest = NetUtilities.CreateFocusedWebRequest(NicAddress, ServiceAddress);
            webRequest.Method = "POST";
            webRequest.ContentType = contentType;
            webRequest.Headers["SOAPAction"] = "\"" + action + "\"";
            if (!string.IsNullOrEmpty(Username))
            {
                webRequest.Credentials = new NetworkCredential(Username, Password);
            }
            webRequest.ContentLength = body.Length;
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }
            Attachments.Clear();

            HttpWebResponse webResponse = null;
            try
            {
                try
                {
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (WebException wex)
                {
                    // A SOAP fault comes with an HTTP error status; its body is still the reply.
                    webResponse = wex.Response as HttpWebResponse;
                    if (null == webResponse)
                    {
                        throw new CommunicationException(wex.Message, wex);
                    }
                }
                if (HttpStatusCode.Unauthorized == webResponse.StatusCode)
                {
                    throw new MessageSecurityException(string.Format("The HTTP request to {0} is unauthorized: {1}", ServiceAddress, webResponse.StatusDescription));
                }
                byte[] replyBody;
                using (var replyStream = new MemoryStream())
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        responseStream.CopyTo(replyStream);
                    }
                    replyBody = replyStream.ToArray();
                }
                Dbg.DebugTrace("reply {0} {1}: {2}, {3} bytes", (int)webResponse.StatusCode, webResponse.StatusDescription, webResponse.ContentType, replyBody.Length);
                try
                {
                    response = UnpackReply(replyBody, webResponse.ContentType ?? string.Empty, version);
                }
                catch (Exception exc)
                {
                    if (Dbg.ContainsThreadAbortException(exc))
                    {
                        throw;
                    }
                    throw new ProtocolException(string.Format("HTTP {0} {1} from {2} carries no SOAP reply: {3}",
                        (int)webResponse.StatusCode, webResponse.StatusDescription, ServiceAddress, exc.Message), exc);
                }
            }
            finally
            {
                if (null != webResponse)
                {
                    webResponse.Close();
                }
            }
        }

        /// <summary>
        /// Packs the envelope and Attachments into the HTTP body and names its Content-Type.
        /// </summary>
        protected abstract byte[] PackRequest(byte[] envelope, string soapType, string action, out string contentType);

        /// <summary>
        /// Reads the reply's envelope into a message; MIME parts or DIME records beside it go to
        /// Attachments.
        /// </summary>
        Message UnpackReply(byte[] body, string contentType, MessageVersion version)
        {
            byte[] envelope = body;
            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                envelope = HttpMtomChannelController.ReadMultipart(body, contentType, Attachments);
            }
            else if (contentType.StartsWith("application/dime", StringComparison.OrdinalIgnoreCase))
            {
                envelope = HttpDimeChannelController.ReadDime(body, Attachments);
            }
            XmlReader reader = XmlReader.Create(new MemoryStream(envelope));
            return Message.CreateMessage(reader, int.MaxValue, version);
        }
    }
}
