using System;
using System.IO;
using System.Text;
using log4net;


namespace Privevex.Noah.ActionConverters.Utility
{
    /// <summary>
    /// To read from a blob object
    /// </summary>
    public class BlobReader : BinaryReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BlobReader));

        public BlobReader(Stream s) : base(s)
        {
        }

        /// <summary>
        /// Reads n bytes as string 
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public string ReadStringBytes(int count)
        {
            byte[] reads = ReadBytes(count);
            // Text after the first NUL is dropped, so fixed-width zero-padded fields return only
            // their content; Encoding.Default depends on the machine's code page.
            return Encoding.Default.GetString(reads).Split('\0')[0];
        }

        /// <summary>
        /// Reads string with n char elements
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public string ReadStringWChars(int count)
        {
            try
            {
                // count is in UTF-16 chars, so twice as many bytes are read; a short stream
                // returns fewer bytes instead of throwing.
                byte[] reads = ReadBytes(count * 2);
                UnicodeEncoding myencoder = new UnicodeEncoding();
                return myencoder.GetString(reads);
            }
            catch (Exception e)
            {
                log.ErrorFormat("StackTrace = {0}", e);
            }

            return "";
        }

        /// <summary>
        /// Reads string with n char elements and length of that string
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public string ReadStringWCharsWithLen(int count)
        {
            try
            {
                // ReadUInt16 never yields -32767, so only len > count resets it to 0.
                int len = ReadUInt16();
                if (len == -32767 || len > count)
                {
                    len = 0;
                }
                // Example: count 10, prefix 4 reads 20 bytes and decodes the first 8, i.e. 4
                // chars, leaving the stream after the full field.
                len = Math.Min(len * 2, count * 2);
                byte[] reads = ReadBytes(count * 2);
                byte[] reads2 = new byte[len];
                // If the stream ends early, reads is shorter than len and this throws
                // IndexOutOfRange, which is caught and gives "".
                for (int i = 0; i < len; i++)
                {
                    reads2[i] = reads[i];
                }
                UnicodeEncoding myencoder = new UnicodeEncoding();
                return myencoder.GetString(reads2).TrimEnd('\0');
            }
            catch (Exception e)
            {
                log.ErrorFormat("StackTrace = {0}", e);
            }

            return "";
        }

        /// <summary>
        /// Reads 2 bytes into an Int16 
        /// </summary>
        /// <returns></returns>
        public override short ReadInt16()
        {
            return base.ReadInt16();
        }
    }
} //end of namespace Privevex.Noah.ActionConverters.Utility
