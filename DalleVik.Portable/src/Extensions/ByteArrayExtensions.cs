/*
 * Converts between byte arrays and space-separated, two-digit, upper-case hex text: the format
 * Bin2Hex writes and Hex2Bin reads back.
 */
using System;
using System.Text;

namespace DalleVik.Portable.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Example: bytes 0x0A and 0xFF become "0A FF"; null gives an empty string.
        /// </summary>
        public static string Bin2Hex(this byte[] data)
        {
            if (data == null)
                return string.Empty;

            var hex = new StringBuilder();
            for (var i = 0; i < data.Length; i++)
            {
                if (i != 0)
                    hex.Append(' ');
                hex.Append(data[i].ToString("X2"));
            }
            return hex.ToString();
        }
        /// <summary>
        /// Splits on single spaces, so each token must be a hex number. Any token that fails to
        /// convert, including an empty one from doubled spaces, becomes a FormatException quoting
        /// the whole input.
        /// </summary>
        public static byte[] Hex2Bin(this string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return new byte[0];
            var lines = hex.Split(' ');
            var data = new byte[lines.Length];
            for (var i = 0; i < lines.Length; i++)
            {
                try
                {
                    data[i] = (byte)Convert.ToInt32(lines[i], 16);
                }
                catch
                {
                    throw new FormatException("Could not convert hex to binary: \"" + hex + "\"");
                }
            }
            return data;
        }
    }
}
