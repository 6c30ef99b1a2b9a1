/*
 * Packs a text, three more strings and a byte payload into one byte array and reads it back. The
 * layout is the same, byte for byte, as OnvifBackupFile with FileText in the first string slot. It
 * is a header of five 32-bit lengths, then each string's UTF-8 bytes with one spare byte after
 * each, then the payload. Size the buffer with CountPackedBytes before PackTo, or call ToArray.
 * UnpackFrom clamps bad or oversized lengths so short input yields empty strings or a cut payload
 * rather than an exception from reading.
 */
using System;
using System.Text;

namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifMixedFile
    {
        public string FileText;
        public string FileId;
        public string FileType;
        public string FileOptions;
        public byte[] FileData;

        /// <summary>
        /// Example: FileText "hello" (5 bytes), FileId "7", FileType and FileOptions null, and no
        /// FileData gives 20 + 6 + 2 + 1 + 1 + 0 = 30 bytes.
        /// </summary>
        public int CountPackedBytes()
        {
            return 4 +                                  // FileText.Length + 
                   4 +                                  // FileId.Length + 
                   4 +                                  // FileType.Length + 
                   4 +                                  // FileOptions.Length + 
                   4 +                                  // Length.FileData + 
                   (string.IsNullOrEmpty(FileText)     ? 0 : Encoding.UTF8.GetByteCount(FileText)) + 1 + 
                   (string.IsNullOrEmpty(FileId)       ? 0 : Encoding.UTF8.GetByteCount(FileId)) + 1 + 
                   (string.IsNullOrEmpty(FileType)     ? 0 : Encoding.UTF8.GetByteCount(FileType)) + 1 + 
                   (string.IsNullOrEmpty(FileOptions)  ? 0 : Encoding.UTF8.GetByteCount(FileOptions)) + 1 + 
                   (FileData == null                   ? 0 : FileData.Length);
        }

        /// <summary>
        /// Writing starts at index and needs CountPackedBytes() bytes of room. The return value is
        /// that same count, so records can be laid end to end.
        /// </summary>
        public int PackTo(byte[] target, int index)
        {
            var offset = 0;
            // A null string and an empty string both store length 0, so UnpackFrom returns "" for
            // either.
            BitConverter.GetBytes(string.IsNullOrEmpty(FileText)     ? 0 : Encoding.UTF8.GetByteCount(FileText)).CopyTo(target, index + offset);    offset += 4;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileId)       ? 0 : Encoding.UTF8.GetByteCount(FileId)).CopyTo(target, index + offset);      offset += 4;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileType)     ? 0 : Encoding.UTF8.GetByteCount(FileType)).CopyTo(target, index + offset);    offset += 4;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileOptions)  ? 0 : Encoding.UTF8.GetByteCount(FileOptions)).CopyTo(target, index + offset); offset += 4;
            BitConverter.GetBytes(FileData                           == null ? 0 : FileData.Length).CopyTo(target, index + offset);  offset += 4;

            // The spare byte after each string is skipped, not written, so it keeps whatever the
            // target already held (zero in a new array). The offset advances by the string's
            // UTF-8 byte count.
            if (!string.IsNullOrEmpty(FileText))    { Encoding.UTF8.GetBytes(FileText).CopyTo(target, index + offset);      offset += Encoding.UTF8.GetByteCount(FileText); }    offset++;
            if (!string.IsNullOrEmpty(FileId))      { Encoding.UTF8.GetBytes(FileId).CopyTo(target, index + offset);        offset += Encoding.UTF8.GetByteCount(FileId); }      offset++;
            if (!string.IsNullOrEmpty(FileType))    { Encoding.UTF8.GetBytes(FileType).CopyTo(target, index + offset);      offset += Encoding.UTF8.GetByteCount(FileType); }    offset++;
            if (!string.IsNullOrEmpty(FileOptions)) { Encoding.UTF8.GetBytes(FileOptions).CopyTo(target, index + offset);   offset += Encoding.UTF8.GetByteCount(FileOptions); } offset++;
            if (FileData != null)                   { FileData.CopyTo(target, index + offset);                              offset += FileData.Length; }

            return offset;
        }

        /// <summary>
        /// Reads the five header lengths first, then the fields in the order PackTo wrote them. The
        /// return value follows the declared lengths, not the bytes actually read.
        /// </summary>
        public int UnpackFrom(byte[] source, int index)
        {
            var offset = 0;
            var stringLengthFileText    = ReadLength(source, index + offset); offset += 4;
            var stringLengthFileId      = ReadLength(source, index + offset); offset += 4;
            var stringLengthFileType    = ReadLength(source, index + offset); offset += 4;
            var stringLengthFileOptions = ReadLength(source, index + offset); offset += 4;
            var imageSize               = ReadLength(source, index + offset); offset += 4;

            // If the declared length exceeds the bytes left after the header, the field is set to
            // "". The offset still skips the declared length plus the spare byte, keeping the
            // fields after it in step with the header.
            FileText    = (stringLengthFileText    > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileText);    offset += stringLengthFileText + 1;
            FileId      = (stringLengthFileId      > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileId);      offset += stringLengthFileId   + 1;
            FileType    = (stringLengthFileType    > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileType);    offset += stringLengthFileType + 1;
            FileOptions = (stringLengthFileOptions > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileOptions); offset += stringLengthFileOptions + 1;

            // The copy is limited to the bytes remaining, and Math.Max keeps the size at 0 when
            // offset has already passed the end. Example: imageSize 8 with 3 bytes left copies 3
            // bytes but advances 8.
            FileData = new byte[Math.Max(0, Math.Min(imageSize, source.Length - (index + offset)))];
            for (var counter = 0; counter < FileData.Length; counter++) { FileData[counter] = source[index + offset + counter]; } offset += imageSize;

            return offset;
        }

        /// <summary>
        /// Returns 0 for a slot that is out of range or negative, and caps larger values at the
        /// array length. The caller's range checks on each field then decide the rest.
        /// </summary>
        private static int ReadLength(byte[] source, int position)
        {
            if ((position < 0) || (position > source.Length - 4)) return 0;
            var length = BitConverter.ToInt32(source, position);
            return (length < 0) ? 0 : Math.Min(length, source.Length);
        }

        /// <summary>
        /// The buffer is exactly the packed size, and its untouched spare bytes stay 0.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[CountPackedBytes()];
            PackTo(result, 0);
            return result;
        }
    }
}
