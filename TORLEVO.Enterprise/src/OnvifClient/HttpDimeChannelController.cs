/*
 * Packs an outgoing SOAP request and its attachments into one DIME message, and parses DIME
 * replies back into an envelope plus attachments. PackRequest writes the envelope record first,
 * then one record per entry of Attachments. WriteRecord and WritePadded lay out each record.
 * ReadDime walks records in the same layout, rejoins chunked data and takes the first complete
 * record as the envelope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Sends the request as DIME (application/dime): the first record is the SOAP envelope, each
    /// further record one attachment whose record ID is the href that the envelope names.
    /// Record layout: flags (version 1, MB, ME, CF), TYPE_T, then big-endian OPTIONS, ID and
    /// TYPE lengths (16 bits) and DATA length (32 bits); each field is padded to 4 bytes.
    /// </summary>
    public class HttpDimeChannelController : HttpChannelControllerBase
    {
        /// <summary>
        /// Bits of the first header byte, where Version1 sets version 1 in the top five bits. A
        /// first record is 0x0C, or 0x0E when it is also the last.
        /// </summary>
        const byte Version1 = 0x08, MessageBegin = 0x04, MessageEnd = 0x02, Chunked = 0x01;
        const byte TypeMedia = 0x10, TypeUri = 0x20;

        public HttpDimeChannelController(string nicAddress, Uri serviceAddress, string username, string password)
            : base(nicAddress, serviceAddress, username, password)
        {
        }

        protected override byte[] PackRequest(byte[] envelope, string soapType, string action, out string contentType)
        {
            contentType = "application/dime";
            string envelopeType = (soapType == "text/xml") ? "http://schemas.xmlsoap.org/soap/envelope/" : "http://www.w3.org/2003/05/soap-envelope";
            var body = new MemoryStream();
            // With no attachments the envelope is both first and last record, so it carries MB and
            // ME together. Its ID is a fresh uuid URI that no attachment refers to.
            WriteRecord(body, (byte)(MessageBegin | (0 == Attachments.Count ? MessageEnd : 0)), TypeUri,
                "uuid:" + Guid.NewGuid().ToString(), envelopeType, envelope);
            for (int i = 0; i < Attachments.Count; i++)
            {
                // Only the last attachment gets ME, so two attachments start with bytes 0x08 and
                // 0x0A. A null ContentType falls back to application/octet-stream.
                WriteRecord(body, (byte)(i == Attachments.Count - 1 ? MessageEnd : 0), TypeMedia,
                    Attachments[i].ContentID, Attachments[i].ContentType ?? "application/octet-stream", Attachments[i].Contents);
            }
            return body.ToArray();
        }

        static void WriteRecord(Stream stream, byte flags, byte typeFormat, string id, string type, byte[] data)
        {
            byte[] idBytes = Encoding.ASCII.GetBytes(id ?? string.Empty);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            // Bytes 2 and 3, the OPTIONS length, stay zero because no options are written. Lengths
            // are big-endian, so a 300-byte ID gives bytes 4 and 5 as 0x01, 0x2C.
            byte[] header = new byte[12];
            header[0] = (byte)(Version1 | flags);
            header[1] = typeFormat;
            header[4] = (byte)(idBytes.Length >> 8); header[5] = (byte)idBytes.Length;
            header[6] = (byte)(typeBytes.Length >> 8); header[7] = (byte)typeBytes.Length;
            header[8] = (byte)(data.Length >> 24); header[9] = (byte)(data.Length >> 16); header[10] = (byte)(data.Length >> 8); header[11] = (byte)data.Length;
            stream.Write(header, 0, header.Length);
            WritePadded(stream, idBytes);
            WritePadded(stream, typeBytes);
            WritePadded(stream, data);
        }

        static void WritePadded(Stream stream, byte[] field)
        {
            stream.Write(field, 0, field.Length);
            // Adds zero bytes up to the next multiple of four. A 5-byte field gets (4 - 1) % 4 = 3
            // bytes and an 8-byte field gets (4 - 0) % 4 = 0; the outer modulo is what stops 4
            // bytes being added.
            stream.Write(new byte[3], 0, (4 - field.Length % 4) % 4);
        }

        /// <summary>
        /// Reads the DIME records of body, joining chunked ones: returns the first record's data
        /// (the envelope) and adds the others to attachments under their record ID and type.
        /// </summary>
        internal static byte[] ReadDime(byte[] body, List<Utilities.Attachment> attachments)
        {
            // envelope is set once, by the first record to complete. chunked holds the record
            // being assembled, single-chunk records included, until a record with CF clear
            // arrives.
            byte[] envelope = null;
            Utilities.Attachment chunked = null;
            int position = 0;
            // Fewer than 12 remaining bytes end the loop as if the message had ended.
            while (position + 12 <= body.Length)
            {
                byte flags = body[position];
                int optionsLength = (body[position + 2] << 8) | body[position + 3];
                int idLength = (body[position + 4] << 8) | body[position + 5];
                int typeLength = (body[position + 6] << 8) | body[position + 7];
                int dataLength = (body[position + 8] << 24) | (body[position + 9] << 16) | (body[position + 10] << 8) | body[position + 11];
                // Options are skipped unread. Each variable field advances position by its length
                // rounded up to four, matching what WritePadded writes.
                position += 12 + Padded(optionsLength);
                string id = Encoding.ASCII.GetString(body, position, idLength);
                position += Padded(idLength);
                string type = Encoding.ASCII.GetString(body, position, typeLength);
                position += Padded(typeLength);
                var data = new byte[dataLength];
                Array.Copy(body, position, data, 0, dataLength);
                position += Padded(dataLength);

                if (null != chunked)
                {
                    // A continuation record carries only more data for the record before it.
                    var joined = new byte[chunked.Contents.Length + data.Length];
                    chunked.Contents.CopyTo(joined, 0);
                    data.CopyTo(joined, chunked.Contents.Length);
                    chunked.Contents = joined;
                }
                else
                {
                    // Only the first chunk's ID and type are kept; continuation records add data
                    // alone.
                    chunked = new Utilities.Attachment(id, type, data);
                }
                // CF clear means the record is complete. The first complete record becomes the
                // envelope and each later one an attachment, in message order.
                if (0 == (flags & Chunked))
                {
                    if (null == envelope)
                    {
                        envelope = chunked.Contents;
                    }
                    else
                    {
                        attachments.Add(chunked);
                    }
                    chunked = null;
                }
                // ME stops reading even if bytes remain after it.
                if (0 != (flags & MessageEnd))
                {
                    break;
                }
            }
            if (null == envelope)
            {
                throw new InvalidDataException("DIME reply without a SOAP envelope record");
            }
            return envelope;
        }

        static int Padded(int length)
        {
            // Adds three and clears the two low bits, so 5 becomes 8 while 8 and 0 stay as they
            // are.
            return (length + 3) & ~3;
        }
    }
}
