// Stand-in camera: the packings a camera reads and writes beside plain bodies: MIME multipart
// (MTOM/XOP multipart/related for SOAP attachments, multipart/form-data for uploads) and DIME.
using System.Text;

namespace CameraStandIn;

public sealed class Part
{
    public Dictionary<string, string> Headers = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body;

    public string Id => Headers.TryGetValue("Content-ID", out string id) ? id.Trim().Trim('<', '>') : "";
    public string Type => Headers.TryGetValue("Content-Type", out string t) ? t : "application/octet-stream";

    public string Disposition(string name)
    {
        if (!Headers.TryGetValue("Content-Disposition", out string d)) return null;
        foreach (string p in d.Split(';'))
        {
            string[] kv = p.Trim().Split('=', 2);
            if (kv.Length == 2 && kv[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) return kv[1].Trim().Trim('"');
        }
        return null;
    }
}

public static class Mime
{
    const string Crlf = "\r\n";

    public static string Parameter(string contentType, string name)
    {
        foreach (string p in (contentType ?? "").Split(';').Skip(1))
        {
            string[] kv = p.Trim().Split('=', 2);
            if (kv.Length == 2 && kv[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) return kv[1].Trim().Trim('"');
        }
        return null;
    }

    /// <summary>The MIME headers that open a body (none if it opens with a delimiter); skip is where the content starts.</summary>
    public static Part BodyHeaders(byte[] body, out int skip)
    {
        skip = IndexOf(body, Encoding.ASCII.GetBytes(Crlf + Crlf), 0);
        if (skip < 0 || body.Length < 2 || body[0] == '-' && body[1] == '-') return null;
        var head = new Part();
        ReadHeaders(head, Encoding.ASCII.GetString(body, 0, skip));
        skip += 4;
        return head;
    }

    static void ReadHeaders(Part part, string text)
    {
        // RFC 5322 joins a folded header line to the line before it, but here each CRLF-separated
        // line stands alone, so a continuation line without a colon is dropped.
        foreach (string line in text.Split(Crlf, StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = line.IndexOf(':');
            if (colon > 0) part.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
    }

    /// <summary>
    /// Splits a multipart body. Lenient as cameras are: the body may open with CRLF and may end
    /// without the closing delimiter (the last part then loses its trailing CRLFs).
    /// </summary>
    public static List<Part> ReadMultipart(byte[] body, string contentType)
    {
        var parts = new List<Part>();
        string boundary = Parameter(contentType, "boundary");
        if (string.IsNullOrEmpty(boundary)) return parts;
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        int pos = IndexOf(body, delimiter, 0);
        while (pos >= 0)
        {
            int start = pos + delimiter.Length;
            if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
            // RFC 2046 counts a delimiter only where it starts a line (after a CRLF, or at the
            // very start); here the boundary bytes are matched anywhere, so the same bytes inside
            // content also split the part there.
            int next = IndexOf(body, delimiter, start);
            int end = next < 0 ? body.Length : next;
            int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes(Crlf + Crlf), start);
            if (headersEnd < 0 || headersEnd > end) break;
            var part = new Part();
            ReadHeaders(part, Encoding.UTF8.GetString(body, start, headersEnd - start));
            int contentStart = headersEnd + 4;
            int contentEnd = end;
            if (next >= 0)
            {
                if (contentEnd - 2 >= contentStart && body[contentEnd - 2] == '\r' && body[contentEnd - 1] == '\n') contentEnd -= 2;
            }
            else
            {
                while (contentEnd - 2 >= contentStart && body[contentEnd - 2] == '\r' && body[contentEnd - 1] == '\n') contentEnd -= 2;
            }
            part.Body = body[contentStart..Math.Max(contentStart, contentEnd)];
            parts.Add(part);
            pos = next;
        }
        return parts;
    }

    /// <summary>An MTOM (multipart/related, XOP) reply: the envelope first, then the attachments.</summary>
    public static byte[] WriteMtom(byte[] envelope, string soapType, IEnumerable<(string Id, string Type, byte[] Data)> attachments, out string contentType)
    {
        string boundary = "uuid:" + Guid.NewGuid();
        string root = "<root." + Guid.NewGuid().ToString("N") + "@camera>";
        contentType = $"multipart/related; type=\"application/xop+xml\"; boundary=\"{boundary}\"; start=\"{root}\"; start-info=\"{soapType}\"";
        var ms = new MemoryStream();
        Write(ms, "--" + boundary + Crlf + $"Content-Type: application/xop+xml; charset=utf-8; type=\"{soapType}\"" + Crlf
                  + "Content-Transfer-Encoding: binary" + Crlf + "Content-ID: " + root + Crlf + Crlf);
        ms.Write(envelope);
        foreach (var a in attachments)
        {
            Write(ms, Crlf + "--" + boundary + Crlf + "Content-Type: " + a.Type + Crlf + "Content-Transfer-Encoding: binary" + Crlf
                      + "Content-ID: <" + a.Id + ">" + Crlf + Crlf);
            ms.Write(a.Data);
        }
        Write(ms, Crlf + "--" + boundary + "--" + Crlf);
        return ms.ToArray();
    }

    /// <summary>DIME records: (id, type, data); the first is the SOAP envelope. Chunked records are joined.</summary>
    public static List<(string Id, string Type, byte[] Data)> ReadDime(byte[] body)
    {
        var records = new List<(string, string, byte[])>();
        int pos = 0;
        string id = null, type = null;
        var data = new MemoryStream();
        while (pos + 12 <= body.Length)
        {
            byte flags = body[pos];
            int optLen = (body[pos + 2] << 8) | body[pos + 3];
            int idLen = (body[pos + 4] << 8) | body[pos + 5];
            int typeLen = (body[pos + 6] << 8) | body[pos + 7];
            int dataLen = (body[pos + 8] << 24) | (body[pos + 9] << 16) | (body[pos + 10] << 8) | body[pos + 11];
            pos += 12 + Pad(optLen);
            string rid = Encoding.ASCII.GetString(body, pos, idLen); pos += Pad(idLen);
            string rtype = Encoding.ASCII.GetString(body, pos, typeLen); pos += Pad(typeLen);
            if (id == null) { id = rid; type = rtype; }
            data.Write(body, pos, dataLen); pos += Pad(dataLen);
            if ((flags & 0x01) == 0)
            {
                records.Add((id, type, data.ToArray()));
                id = type = null;
                data = new MemoryStream();
            }
            if ((flags & 0x02) != 0) break;
        }
        return records;
    }

    public static byte[] WriteDime(byte[] envelope, string envelopeType, IList<(string Id, string Type, byte[] Data)> attachments)
    {
        var ms = new MemoryStream();
        var all = new List<(string Id, string Type, byte[] Data, byte Tnf)> { ("uuid:" + Guid.NewGuid(), envelopeType, envelope, 0x20) };
        all.AddRange(attachments.Select(a => (a.Id, a.Type, a.Data, (byte)0x10)));
        for (int i = 0; i < all.Count; i++)
        {
            byte[] idb = Encoding.ASCII.GetBytes(all[i].Id), tb = Encoding.ASCII.GetBytes(all[i].Type), d = all[i].Data;
            byte flags = (byte)(0x08 | (i == 0 ? 0x04 : 0) | (i == all.Count - 1 ? 0x02 : 0));
            ms.Write(new byte[] { flags, all[i].Tnf, 0, 0, (byte)(idb.Length >> 8), (byte)idb.Length, (byte)(tb.Length >> 8), (byte)tb.Length,
                                  (byte)(d.Length >> 24), (byte)(d.Length >> 16), (byte)(d.Length >> 8), (byte)d.Length });
            foreach (byte[] f in new[] { idb, tb, d })
            {
                ms.Write(f);
                ms.Write(new byte[(4 - f.Length % 4) % 4]);
            }
        }
        return ms.ToArray();
    }

    static int Pad(int n) => (n + 3) & ~3;

    static void Write(Stream s, string text) => s.Write(Encoding.UTF8.GetBytes(text));

    public static int IndexOf(byte[] hay, byte[] needle, int from)
    {
        return from > hay.Length ? -1 : hay.AsSpan(from).IndexOf(needle) is int i && i >= 0 ? i + from : -1;
    }
}
