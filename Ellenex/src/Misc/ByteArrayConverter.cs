using System.Text;

namespace Ellenex.Misc
{
    /// <summary>
    /// Provides conversion between a byte array and a string.
    /// </summary>
    public static class ByteArrayConverter
    {
        /// <summary>
        /// Converts a byte array to a string. If no index or count are set it takes the whole array.
        /// </summary>
        /// <param name="arr">Byte array.</param>
        /// <returns>Hex string.</returns>
        public static string ByteArrayToHexString(byte[] arr)
        {
            return ByteArrayToHexString(arr, arr.Length);
        }

        /// <summary>
        /// Converts a byte array to a string. If no index or count are set it takes the whole array.
        /// </summary>
        /// <param name="arr">Byte array.</param>
        /// <param name="len">Length of the data to covert.</param>
        /// <returns>Hex string.</returns>
        public static string ByteArrayToHexString(this byte[] arr, int len)
        {
            return ByteArrayToHexString(arr, 0, len);
        }

        /// <summary>
        /// Converts a byte array to a string. If no index or count are set it takes the whole array.
        /// </summary>
        /// <param name="arr">Byte array.</param>
        /// <param name="offset">Index in the array to start.</param>
        /// <param name="len">Length of the data to covert.</param>
        /// <returns>Hex string.</returns>
        public static string ByteArrayToHexString(byte[] arr, int offset, int len)
        {
            string res = "";

            // Each byte becomes two uppercase hex digits plus a space, so the result ends with a
            // trailing space; bytes 0x0A, 0xFF give "0A FF ". Zero length gives an empty string.
            for (int i = 0; i < len; i++)
            {
                // Reads from offset to offset + len - 1, which must lie inside the array.
                res += string.Format("{0:X2} ", arr[offset + i]);
            }

            return res;
        }

        /// <summary>
        /// Decodes as ASCII, so bytes above 0x7F do not come back as their original characters.
        /// </summary>
        public static string ByteArrayToString(byte[] arr, int index, int count)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetString(arr, index, count);
        }

        /// <summary>
        /// A null array yields an empty string instead of an exception.
        /// </summary>
        public static string ByteArrayToString(byte[] arr)
        {
            if (arr != null)
            {
                ASCIIEncoding enc = new ASCIIEncoding();
                return enc.GetString(arr);
            }
            return "";
        }

        /// <summary>
        /// Decodes as UTF-16 little endian; an odd trailing byte does not form a full character.
        /// </summary>
        public static string UnicodeByteArrayToString(byte[] arr)
        {
            if (arr != null)
            {
                UnicodeEncoding enc = new UnicodeEncoding();
                return enc.GetString(arr);
            }
            return "";
        }

        /// <summary>
        /// Encodes as UTF-8, which is not the inverse of the ASCII or UTF-16 readers above for
        /// non-ASCII text.
        /// </summary>
        public static byte[] StringToByteArray(string str)
        {
            byte[] bytes;
            UTF8Encoding encoding = new UTF8Encoding();
            bytes = encoding.GetBytes(str);
            return bytes;
        }
    }
}
