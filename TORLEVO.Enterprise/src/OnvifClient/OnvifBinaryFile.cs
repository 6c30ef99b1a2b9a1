/*
 * Packs four optional fields into one flat byte layout and reads them back. CountPackedBytes
 * predicts the size. PackTo writes four 32-bit length headers, then each string's UTF-8 bytes plus
 * one unwritten separator byte, then the raw data. UnpackFrom walks the same layout and clamps
 * lengths to the buffer. Unpacking what ToArray produced restores the values, except that null
 * strings come back as "" and null data comes back as an empty array.
 */
using System;

namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifBinaryFile
    {
        public string FileId;
        public string FileType;
        public string FileOptions;
        public byte[] FileData;

        #region IPackableAPIPROPOSAL Members

         /// <summary>
         /// Example: FileId "ab", FileType "x", FileOptions null and 3 data bytes give 16 + 3 + 2 +
         /// 1 + 3 = 25, because every string, even an empty one, adds its separator byte. PackTo
         /// must write exactly this many bytes.
         /// </summary>
         public int CountPackedBytes()
        {
            const int FourOrdinalData = 4 * 4;  // Length of Chars in index.FileId , then index.FileType, index.FileOptions, then index.FileData[]
            int retval = FourOrdinalData;
            retval += (String.IsNullOrEmpty(FileId) ? 0 : System.Text.Encoding.UTF8.GetByteCount(FileId)) + 1;
            retval += (String.IsNullOrEmpty(FileType) ? 0 : System.Text.Encoding.UTF8.GetByteCount(FileType)) + 1;
            retval += (String.IsNullOrEmpty(FileOptions) ? 0 : System.Text.Encoding.UTF8.GetByteCount(FileOptions)) + 1;
            retval += FileData == null ? 0 : FileData.Length;
            return retval;
        }

        /// <summary>
        /// Returns the count written, which equals CountPackedBytes(). The target needs that much
        /// room from index, or a CopyTo throws after the earlier parts are already written. The
        /// headers use BitConverter, so byte order is the machine's own. Separator bytes are
        /// skipped, so they keep whatever the target already held.
        /// </summary>
        public int PackTo(byte[] target, int index)
        {
            int localIndex = 0;
            BitConverter.GetBytes(String.IsNullOrEmpty(FileId) ? 0 : System.Text.Encoding.UTF8.GetByteCount(FileId)).CopyTo(target, index + localIndex);   // FileId length
            localIndex += 4;
            BitConverter.GetBytes(String.IsNullOrEmpty(FileType) ? 0 : System.Text.Encoding.UTF8.GetByteCount(FileType)).CopyTo(target, index + localIndex);   // FileType length
            localIndex += 4;
            BitConverter.GetBytes(String.IsNullOrEmpty(FileOptions) ? 0 : System.Text.Encoding.UTF8.GetByteCount(FileOptions)).CopyTo(target, index + localIndex);   //FileOptions length
            localIndex += 4;
            BitConverter.GetBytes(FileData == null ? 0 : FileData.Length).CopyTo(target, index + localIndex);   // FileData[] length
            localIndex += 4;

            if (!String.IsNullOrEmpty(FileId))
            {
                byte[] fileIdBytes = System.Text.Encoding.UTF8.GetBytes(FileId);
                fileIdBytes.CopyTo(target, index + localIndex);
                localIndex += fileIdBytes.Length;
            }
            localIndex++;
            if (!String.IsNullOrEmpty(FileType))
            {
                byte[] fileTypeBytes = System.Text.Encoding.UTF8.GetBytes(FileType);
                fileTypeBytes.CopyTo(target, index + localIndex);
                localIndex += fileTypeBytes.Length;
            }
            localIndex++;
            if (!String.IsNullOrEmpty(FileOptions))
            {
                byte[] fileOptionsBytes = System.Text.Encoding.UTF8.GetBytes(FileOptions);
                fileOptionsBytes.CopyTo(target, index + localIndex);
                localIndex += fileOptionsBytes.Length;
            }
            localIndex++;

            if (FileData != null)
            {
                FileData.CopyTo(target, index + localIndex);
                localIndex += FileData.Length;
            }
            return localIndex;
        }

        /// <summary>
        /// A header that would run past the buffer reads as 0. A string with a negative or
        /// too-large length becomes "", and a too-large one also moves the cursor past the end. The
        /// data is cut to what remains. The 16 header bytes and three separators are always
        /// counted, so on a short buffer the return value can exceed source.Length - index.
        /// </summary>
        public int UnpackFrom(byte[] source, int index)
        {
            int localIndex = 0;
            int fileIdLength = (index + localIndex + 4 > source.Length) ? 0 : BitConverter.ToInt32(source, index + localIndex);   // FileId length
            localIndex += 4;
            int fileTypeLength = (index + localIndex + 4 > source.Length) ? 0 : BitConverter.ToInt32(source, index + localIndex);   // FileType length
            localIndex += 4;
            int fileOptionsLength = (index + localIndex + 4 > source.Length) ? 0 : BitConverter.ToInt32(source, index + localIndex);   //FileOptions length
            localIndex += 4;
            int fileDataLength = (index + localIndex + 4 > source.Length) ? 0 : BitConverter.ToInt32(source, index + localIndex);   // FileData[] length
            localIndex += 4;

            FileId = (fileIdLength < 0 || fileIdLength > source.Length - (index + localIndex)) ? "" :
                System.Text.Encoding.UTF8.GetString(source, index + localIndex, fileIdLength);
            localIndex += ClampLength(fileIdLength, source.Length - (index + localIndex)) + 1;
            FileType = (fileTypeLength < 0 || fileTypeLength > source.Length - (index + localIndex)) ? "" :
                System.Text.Encoding.UTF8.GetString(source, index + localIndex, fileTypeLength);
            localIndex += ClampLength(fileTypeLength, source.Length - (index + localIndex)) + 1;
            FileOptions = (fileOptionsLength < 0 || fileOptionsLength > source.Length - (index + localIndex)) ? "" :
                System.Text.Encoding.UTF8.GetString(source, index + localIndex, fileOptionsLength);
            localIndex += ClampLength(fileOptionsLength, source.Length - (index + localIndex)) + 1;

            fileDataLength = ClampLength(fileDataLength, source.Length - (index + localIndex));
            FileData = new byte[fileDataLength];
            for (int j = 0; j < fileDataLength && index + localIndex + j < source.Length; j++)
            {
                FileData[j] = source[index + localIndex + j];
            }
            localIndex += fileDataLength;
            return localIndex;
        }


        /// <summary>
        /// Examples: (-5, 8) gives 0, (10, 4) gives 4, (3, 7) gives 3, and (3, -2) gives 0 because
        /// a negative available count is treated as 0.
        /// </summary>
        private static int ClampLength(int length, int available)
        {
            if (length < 0) return 0;
            return Math.Min(length, Math.Max(available, 0));
        }

        /// <summary>
        /// The array is sized exactly, so the separators stay zero and nothing is left over at the
        /// end.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] idata = new byte[CountPackedBytes()];
            PackTo(idata, 0);
            return idata;
        }

        #endregion

    }   // struct OnvifBinaryFile

}   // namespace
