/*
 * Packs a record of four strings and one byte payload into a flat byte array, and reads it back.
 * The header is five 32-bit lengths in the machine's byte order: four UTF-8 byte counts, then the
 * payload length. After it come each string's bytes plus one spare byte, then the payload.
 * CountPackedBytes sizes a buffer, PackTo fills it and ToArray does both. UnpackFrom reverses
 * PackTo and clamps every length to the source, so short or corrupt input gives empty or cut
 * fields instead of reading past the array.
 */
using System;
using System.Text;

namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifBackupFile
    {
        public string FileName;
        public string FileId;
        public string FileType;
        public string FileOptions;
        public byte[] FileData;

        /// <summary>
        /// The 20 header bytes, plus each string's UTF-8 byte count and one spare byte, plus the
        /// payload length. A null or empty string counts 0 but keeps its spare byte. Example:
        /// FileName "ab", a 3-byte FileData and the rest null gives 20 + (2+1) + 1 + 1 + 1 + 3 =
        /// 29.
        /// </summary>
        public int CountPackedBytes()
        {
            return 4 +                                  // FileName.Length + 
                   4 +                                  // FileId.Length + 
                   4 +                                  // FileType.Length + 
                   4 +                                  // FileOptions.Length + 
                   4 +                                  // Length.FileData + 
                   (string.IsNullOrEmpty(FileName)     ? 0 : Encoding.UTF8.GetByteCount(FileName)) + 1 + 
                   (string.IsNullOrEmpty(FileId)       ? 0 : Encoding.UTF8.GetByteCount(FileId)) + 1 + 
                   (string.IsNullOrEmpty(FileType)     ? 0 : Encoding.UTF8.GetByteCount(FileType)) + 1 + 
                   (string.IsNullOrEmpty(FileOptions)  ? 0 : Encoding.UTF8.GetByteCount(FileOptions)) + 1 + 
                   (FileData == null                   ? 0 : FileData.Length);
        }

        /// <summary>
        /// The target needs at least CountPackedBytes() bytes free from index. The result equals
        /// that count, so a caller can write the next record at index plus the result.
        /// </summary>
        public int PackTo(byte[] target, int index)
        {
            var offset = 0;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileName)     ? 0 : Encoding.UTF8.GetByteCount(FileName)).CopyTo(target, index + offset);    offset += 4;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileId)       ? 0 : Encoding.UTF8.GetByteCount(FileId)).CopyTo(target, index + offset);      offset += 4;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileType)     ? 0 : Encoding.UTF8.GetByteCount(FileType)).CopyTo(target, index + offset);    offset += 4;
            BitConverter.GetBytes(string.IsNullOrEmpty(FileOptions)  ? 0 : Encoding.UTF8.GetByteCount(FileOptions)).CopyTo(target, index + offset); offset += 4;
            BitConverter.GetBytes(FileData                           == null ? 0 : FileData.Length).CopyTo(target, index + offset);  offset += 4;

            if (!string.IsNullOrEmpty(FileName))    { Encoding.UTF8.GetBytes(FileName).CopyTo(target, index + offset);      offset += Encoding.UTF8.GetByteCount(FileName); }    offset++;
            if (!string.IsNullOrEmpty(FileId))      { Encoding.UTF8.GetBytes(FileId).CopyTo(target, index + offset);        offset += Encoding.UTF8.GetByteCount(FileId); }      offset++;
            if (!string.IsNullOrEmpty(FileType))    { Encoding.UTF8.GetBytes(FileType).CopyTo(target, index + offset);      offset += Encoding.UTF8.GetByteCount(FileType); }    offset++;
            if (!string.IsNullOrEmpty(FileOptions)) { Encoding.UTF8.GetBytes(FileOptions).CopyTo(target, index + offset);   offset += Encoding.UTF8.GetByteCount(FileOptions); } offset++;
            if (FileData != null)                   { FileData.CopyTo(target, index + offset);                              offset += FileData.Length; }

            return offset;
        }

        /// <summary>
        /// The result is the length the header declares, which can run past the end of source when
        /// data is short. A caller that steps by it can land beyond the array.
        /// </summary>
        public int UnpackFrom(byte[] source, int index)
        {
            var offset = 0;
            var stringLengthFileName    = ReadLength(source, index + offset); offset += 4;
            var stringLengthFileId      = ReadLength(source, index + offset); offset += 4;
            var stringLengthFileType    = ReadLength(source, index + offset); offset += 4;
            var stringLengthFileOptions = ReadLength(source, index + offset); offset += 4;
            var imageSize               = ReadLength(source, index + offset); offset += 4;

            // A string longer than the bytes left becomes "", but offset still moves by the
            // declared length plus the spare byte, so the fields after it stay where the header
            // puts them.
            FileName    = (stringLengthFileName    > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileName);    offset += stringLengthFileName + 1;
            FileId      = (stringLengthFileId      > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileId);      offset += stringLengthFileId   + 1;
            FileType    = (stringLengthFileType    > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileType);    offset += stringLengthFileType + 1;
            FileOptions = (stringLengthFileOptions > (source.Length - (index + offset))) ? "" : Encoding.UTF8.GetString(source, index + offset, stringLengthFileOptions); offset += stringLengthFileOptions + 1;

            // The payload is cut to the bytes present and never negative, while offset still grows
            // by the full imageSize. Example: imageSize 10 with 4 bytes left gives a 4-byte
            // FileData and offset + 10.
            FileData = new byte[Math.Max(0, Math.Min(imageSize, source.Length - (index + offset)))];
            for (var counter = 0; counter < FileData.Length; counter++) { FileData[counter] = source[index + offset + counter]; } offset += imageSize;

            return offset;
        }

        /// <summary>
        /// A slot that has fewer than 4 bytes before the end, or a negative stored value, reads as
        /// 0. A value above source.Length is capped to it, so 1000 in a 50-byte array reads as 50.
        /// </summary>
        private static int ReadLength(byte[] source, int position)
        {
            if ((position < 0) || (position > source.Length - 4)) return 0;
            var length = BitConverter.ToInt32(source, position);
            return (length < 0) ? 0 : Math.Min(length, source.Length);
        }

        /// <summary>
        /// A new array starts zeroed, so the spare bytes that PackTo skips stay 0.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[CountPackedBytes()];
            PackTo(result, 0);
            return result;
        }
    }
}
