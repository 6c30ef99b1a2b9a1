/*
 * Packs an outgoing SOAP request and its attachments into an MTOM multipart/related body, and
 * splits multipart replies back into a root part and attachments. PackRequest builds the
 * Content-Type with a fresh boundary and root Content-ID. It writes the envelope as the root part,
 * then one part per entry of Attachments, then the closing delimiter. ReadMultipart finds parts
 * with a byte search for the delimiter, parses each part's headers and picks the root by the start
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using System.Text;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Sends the request as MTOM/XOP: a multipart/related body whose root part is the SOAP
    /// envelope and whose other parts are the attachments, each under the Content-ID that its
    /// xop:Include href names ("cid:x" is sent as Content-ID &lt;x&gt;, x as written).
    /// </summary>
    public class HttpMtomChannelController : HttpChannelControllerBase
    {
        const string crlf = "\r\n";

        public HttpMtomChannelController(string nicAddress, Uri serviceAddress, string username, string password)
            : base(nicAddress, serviceAddress, username, password)
        {
        }

        protected override byte[] PackRequest(byte[] envelope, string soapType, string action, out string contentType)
        {
            // Boundary and root ID are new GUIDs for each request; "N" gives 32 hex digits without
            // dashes. rootId keeps its angle brackets because start must equal the root part's
            // Content-ID header exactly.
            string boundary = "uuid:" + Guid.NewGuid().ToString();
            string rootId = "<" + Guid.NewGuid().ToString("N") + "@envelope>";
            contentType = string.Format("multipart/related; type=\"application/xop+xml\"; boundary=\"{0}\"; start=\"{1}\"; start-info=\"{2}\"; action=\"{3}\"",
                boundary, rootId, soapType, action);

            var body = new MemoryStream();
            // The root part is declared application/xop+xml, with the real SOAP media type in its
            // type parameter. The envelope bytes follow the blank line unchanged.
            WriteText(body, "--" + boundary + crlf
                + "Content-Type: application/xop+xml; charset=utf-8; type=\"" + soapType + "\"" + crlf
                + "Content-Transfer-Encoding: binary" + crlf
                + "Content-ID: " + rootId + crlf + crlf);
            body.Write(envelope, 0, envelope.Length);
            foreach (Utilities.Attachment attachment in Attachments)
            {
                // Angle brackets and a leading cid: are removed, so "<cid:img1>", "cid:img1" and
                // "img1" all give Content-ID: <img1>. That matches an href of cid:img1 in the
                // envelope.
                string id = (attachment.ContentID ?? string.Empty).Trim('<', '>');
                // The CRLF before each delimiter ends the previous part's content, and
                // ReadMultipart drops it again when reading.
                string headers = crlf + "--" + boundary + crlf
                    + "Content-Type: " + (attachment.ContentType ?? "application/octet-stream") + crlf
                    + "Content-Transfer-Encoding: " + (attachment.ContentTransferEncoding ?? "binary") + crlf
                    + "Content-ID: <" + (id.StartsWith("cid:", StringComparison.OrdinalIgnoreCase) ? id.Substring(4) : id) + ">" + crlf;
                // Extra headers of an attachment follow the three standard ones, one line per key.
                foreach (string name in attachment.Headers.AllKeys)
                {
                    headers += name + ": " + attachment.Headers[name] + crlf;
                }
                WriteText(body, headers + crlf);
                body.Write(attachment.Contents, 0, attachment.Contents.Length);
            }
            // The two trailing dashes mark the closing delimiter, which is what ReadMultipart
            // checks to stop.
            WriteText(body, crlf + "--" + boundary + "--" + crlf);
            return body.ToArray();
        }

        static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Splits a multipart/related body: returns the root part (the one named by the "start"
        /// parameter, else the first) and adds the other parts to attachments.
        /// </summary>
        internal static byte[] ReadMultipart(byte[] body, string contentType, List<Utilities.Attachment> attachments)
        {
            var type = new ContentType(contentType);
            // start, when present, keeps its angle brackets and is compared with the raw
            // Content-ID header below.
            string start = type.Parameters["start"];
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + type.Boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes(crlf + crlf);

            byte[] root = null;
            // Bytes before the first delimiter are skipped. Each pass covers one part, from just
            // after its delimiter to the next delimiter or the end of the body.
            int position = IndexOf(body, delimiter, 0);
            while (position >= 0)
            {
                int partStart = position + delimiter.Length;
                if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
                {
                    break;  // closing delimiter
                }
                int next = IndexOf(body, delimiter, partStart);
                int partEnd = (next < 0) ? body.Length : next;
                // Headers end at the first blank line. If there is none, or it lies past the next
                // delimiter, parsing stops and the parts read so far are kept.
                int headersEnd = IndexOf(body, headerEnd, partStart);
                if (headersEnd < 0 || headersEnd > partEnd)
                {
                    break;
                }
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The header text begins with the CRLF ending the delimiter line, which
                // RemoveEmptyEntries drops. Lines without a colon are ignored, and a repeated
                // header overwrites the earlier one.
                foreach (string line in Encoding.UTF8.GetString(body, partStart, headersEnd - partStart).Split(new[] { crlf }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }
                int contentStart = headersEnd + headerEnd.Length;
                // The CRLF before the next delimiter belongs to the delimiter.
                int contentEnd = (partEnd >= contentStart + 2 && body[partEnd - 2] == '\r' && body[partEnd - 1] == '\n') ? partEnd - 2 : partEnd;
                var contents = new byte[Math.Max(0, contentEnd - contentStart)];
                Array.Copy(body, contentStart, contents, 0, contents.Length);

                string id;
                headers.TryGetValue("Content-ID", out id);
                // Without start, the first part is the root. With start, the root is the first
                // part whose Content-ID matches case-insensitively. Every other part, earlier ones
                // included, becomes an attachment with the brackets stripped from its ID.
                if (null == root && (string.IsNullOrEmpty(start) || string.Equals(start, id, StringComparison.OrdinalIgnoreCase)))
                {
                    root = contents;
                }
                else
                {
                    string partType;
                    headers.TryGetValue("Content-Type", out partType);
                    attachments.Add(new Utilities.Attachment((id ?? string.Empty).Trim('<', '>'), partType, contents));
                }
                position = next;
            }
            // Reached when start matched no part, or when no part was read.
            if (null == root)
            {
                throw new InvalidDataException("multipart reply without its root part");
            }
            return root;
        }

        static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            // Plain forward scan; returns -1 when the needle is absent or longer than the bytes
            // from "from" onward.
            for (int i = from; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                {
                    j++;
                }
                if (j == needle.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
