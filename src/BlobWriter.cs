/*
 * Writes the fields that BlobReader reads back: byte strings and byte arrays padded with zero
 * bytes, and UTF-16 strings padded with zero characters, optionally preceded by a 16-bit character
 * count. Errors in the UTF-16 methods are logged and rethrown.
 */
using log4net;
using System;
using System.IO;
using System.Text;

namespace Privevex.Noah.ActionConverters
{
    public class BlobWriter : BinaryWriter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BlobWriter));

        public BlobWriter(Stream s) : base(s) { }

        /// <summary>
        /// Pads with zero bytes up to count, counted in encoded bytes. A string longer than count
        /// bytes is cut, so the field always takes count bytes.
        /// </summary>
        public void WriteStringBytes(string s, int count)
        {
            int written = 0;
            if (s != null)
            {
                var bytes = Encoding.Default.GetBytes(s);
                written = Math.Min(bytes.Length, count);
                Write(bytes, 0, written);
            }
            while (written < count)
            {
                Write((byte)0);
                written++;
            }
        }

        /// <summary>
        /// Writes all of data even when it is longer than count, padding only up to count. Null
        /// data writes count zero bytes.
        /// </summary>
        public void WriteBytes(byte[] data, int count)
        {
            int written = 0;
            if (data != null)
            {
                Write(data);
                written = data.Length;
            }
            while (written < count)
            {
                Write((byte)0);
                written++;
            }
        }

        /// <summary>
        /// Writes s as UTF-16 little-endian and adds 2-byte zeros until count characters are
        /// written. A longer string is written whole, not cut.
        /// </summary>
        public void WriteStringWChars(string s, int count)
        {
            try
            {
                int written = 0;
                if (s != null)
                {
                    written = s.Length;
                    var bytes = new UnicodeEncoding().GetBytes(s);
                    Write(bytes);
                }
                while (written < count)
                {
                    Write((ushort)0);
                    written++;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception in WriteStringWChars: {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Writes the character count as a little-endian UInt16 before the padded text. For
        /// example, "AB" with count 3 becomes 02 00 41 00 42 00 00 00, which
        /// ReadStringWCharsWithLen(3) reads back as "AB". Null is written as length 0 followed by
        /// count zero characters.
        /// </summary>
        public void WriteStringWCharsWithLen(string s, int count)
        {
            try
            {
                if (s == null)
                {
                    s = "";
                }
                ushort sLen = (ushort)s.Length;
                Write(sLen);
                WriteStringWChars(s, count);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception in WriteStringWCharsWithLen: {0}", e);
                throw;
            }
        }
    }
}
