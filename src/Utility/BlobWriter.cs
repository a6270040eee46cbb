using System;
using System.IO;
using System.Text;

namespace Privevex.Noah.ActionConverters.Utility
{
    //extends your typical BinaryWriter
    public class BlobWriter : BinaryWriter
    {
        /// <summary>
        /// creates a writer on the given stream
        /// </summary>
        /// <param name="s"></param>
        public BlobWriter(Stream s) : base(s)
        {
        }

        /// <summary>
        /// writes a string into the blob that's padded out to the size requested
        /// </summary>
        /// <param name="s"></param>
        /// <param name="count"></param>
        public void WriteStringBytes(string s, int count)
        {
            // Padding is counted from the encoded byte count of s. With count 10 and "abc", three
            // text bytes are followed by seven zero bytes. A string longer than count is cut to
            // count bytes.
            var i = 0;
            if (s != null)
            {
                var b = Encoding.Default.GetBytes(s);
                i = Math.Min(b.Length, count);
                base.Write(b, 0, i);
            }

            // A null string writes count zero bytes.
            for (; i < count; i++)
                base.Write((Byte)0);
        }

        /// <summary>
        /// writes a byte array into the blob that's padded out to the given size
        /// </summary>
        public void WriteBytes(byte[] data, int count)
        {
            // Data longer than count is written in full, with no padding after it.
            var i = 0;
            if (data != null)
            {
                base.Write(data);
                i = data.Length;
            }
            for (; i < count; i++)
                base.Write((Byte)0);
        }

        /// <summary>
        /// writes a string that's padded out to the given length into the blob
        /// </summary>
        /// <param name="s"></param>
        /// <param name="count"></param>
        public void WriteStringWChars(string s, int count)
        {
            try
            {
                var i = 0;
                if (s != null)
                {
                    i = s.Length;
                    var e = new UnicodeEncoding();
                    var b = e.GetBytes(s);
                    base.Write(b);
                }

                // Each padding step writes a two-byte zero, one UTF-16 unit per missing character.
                // "ab" with count 4 gives 4 text bytes and then 4 zero bytes.
                for (; i < count; i++)
                    base.Write((ushort)0);
            }
            catch (Exception ex)
            {
                ActionLog.log.ErrorFormat("Error writing to blob : {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// write a C-Style string into the Blob, which has a Int16-sized number of characters written before the string followed by the string
        /// </summary>
        /// <param name="s"></param>
        /// <param name="count"></param>
        public void WriteStringWCharsWithLen(string s, int count)
        {
            try
            {
                // The prefix is the character count as an unsigned 16-bit value. It comes before
                // the padded characters, so the field takes 2 + 2*count bytes when s is not longer
                // than count.
                var i = (ushort)((s ?? "").Length );
                base.Write(i);
                WriteStringWChars(s, count);
            }
            catch (Exception ex)
            {
                ActionLog.log.ErrorFormat("Error writing to blob : {0}", ex);
                throw;
            }
        }
    }
}
