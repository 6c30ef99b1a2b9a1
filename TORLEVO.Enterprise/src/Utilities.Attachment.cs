using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Text;

namespace TORLEVO.Enterprise
{
    public static partial class Utilities
    {
        /// <summary>
        /// One part of a message that travels beside a SOAP envelope (an MTOM/MIME part or a DIME
        /// record), or a file fetched over HTTP. ContentID is the id the envelope refers to
        /// (e.g. "cid:fw.bin" in an xop:Include href).
        /// </summary>
        public class Attachment
        {
            public Attachment(string contentId, string contentType, byte[] contents)
            {
                ContentID = contentId;
                ContentType = contentType;
                Contents = contents ?? new byte[0];
                Headers = new NameValueCollection();
            }

            /// <summary>
            /// The contents are read from the file at once.
            /// </summary>
            public Attachment(string contentId, string contentType, string fileName)
                : this(contentId, contentType, File.ReadAllBytes(fileName))
            {
            }

            public Attachment(string contentId, string contentType, Encoding encoding, string text)
                : this(contentId, contentType, encoding.GetBytes(text ?? string.Empty))
            {
                Encoding = encoding;
            }

            public string ContentID { get; set; }

            public string ContentType { get; set; }

            /// <summary>
            /// Sent as the Content-Transfer-Encoding of an MTOM part; "binary" when not set.
            /// </summary>
            public string ContentTransferEncoding { get; set; }

            /// <summary>
            /// Further part headers (e.g. Content-Disposition), sent as given.
            /// </summary>
            public NameValueCollection Headers { get; private set; }

            public byte[] Contents { get; set; }

            Encoding Encoding { get; set; }

            /// <summary>
            /// The contents decoded with the encoding given at construction, else the charset of
            /// ContentType, else UTF-8.
            /// </summary>
            public string ContentsAsString()
            {
                Encoding encoding = Encoding ?? Encoding.UTF8;
                try
                {
                    if (Encoding == null && !string.IsNullOrEmpty(ContentType) && !string.IsNullOrEmpty(new ContentType(ContentType).CharSet))
                    {
                        encoding = Encoding.GetEncoding(new ContentType(ContentType).CharSet);
                    }
                }
                catch (Exception exc)
                {
                    Dbg.ReportException(exc, "ContentsAsString: ContentType = {0}", ContentType);
                }
                return encoding.GetString(Contents);
            }

            /// <summary>
            /// True when href ("cid:x", "&lt;x&gt;", "x", escaped or not) names this attachment.
            /// </summary>
            public bool IsNamedBy(string href)
            {
                return !string.IsNullOrEmpty(href) && string.Equals(BareId(href), BareId(ContentID), StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// The id without "cid:", angle brackets or %-escapes, e.g. "cid:fw%20v2.bin" gives
            /// "fw v2.bin".
            /// </summary>
            static string BareId(string id)
            {
                id = (id ?? string.Empty).Trim().Trim('<', '>');
                if (id.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
                {
                    id = id.Substring(4);
                }
                return Uri.UnescapeDataString(id);
            }
        }

        /// <summary>
        /// HTTP GET of uri through the NIC nic (any NIC when null) with the device credentials
        /// (Basic or Digest, as the device asks). Returns 0 when the device answered 2xx; the
        /// reply body comes back as result either way when there was a reply.
        /// </summary>
        public static int GetFileAsAttachment(IPAddress nic, Uri uri, string username, string password,
                                              out int httpStatus, out string statusText, out Attachment result)
        {
            httpStatus = 0;
            statusText = string.Empty;
            result = null;
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (null == nic) ? (HttpWebRequest)WebRequest.Create(uri) : NetUtilities.CreateFocusedWebRequest(nic.ToString(), uri);
                request.Method = "GET";
                if (!string.IsNullOrEmpty(username))
                {
                    request.Credentials = new NetworkCredential(username, password);
                }
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException wex)
                {
                    response = wex.Response as HttpWebResponse;
                    if (null == response)
                    {
                        throw;
                    }
                }
                httpStatus = (int)response.StatusCode;
                statusText = response.StatusDescription;
                using (var body = new MemoryStream())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        stream.CopyTo(body);
                    }
                    result = new Attachment(Path.GetFileName(uri.AbsolutePath), response.ContentType, body.ToArray());
                }
                return (httpStatus >= 200 && httpStatus < 300) ? 0 : 1;
            }
            catch (Exception exc)
            {
                Dbg.ReportException(exc, "GetFileAsAttachment( {0}, {1} )", nic, uri);
                if (Dbg.ContainsThreadAbortException(exc))
                {
                    throw;
                }
                statusText = exc.Message;
                return 1;
            }
            finally
            {
                if (null != response)
                {
                    response.Close();
                }
            }
        }
    }
}
