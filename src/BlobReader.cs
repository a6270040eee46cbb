/*
 * Reads fixed-size fields from a binary blob: single-byte strings cut at the first NUL,
 * fixed-count UTF-16 strings, and UTF-16 strings whose 16-bit length comes before the characters
 * or, in one layout, after them. The private helpers peek ahead and seek back, so only
 * ReadStringWCharsWithLen moves past the whole field. Errors in the public string readers are
 * logged and return an empty string.
 */
using log4net;
using System;
using System.IO;
using System.Text;

namespace Privevex.Noah.ActionConverters
{
    public class BlobReader : BinaryReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BlobReader));

        public BlobReader(Stream s) : base(s) { }

        /// <summary>
        /// Consumes exactly count bytes, decodes them with Encoding.Default and keeps the text
        /// before the first NUL; a field with no NUL yields all count characters.
        /// </summary>
        public string ReadStringBytes(int count)
        {
            var bytes = ReadBytes(count);
            return Encoding.Default.GetString(bytes).Split("\0".ToCharArray())[0];
        }

        /// <summary>
        /// Consumes count * 2 bytes as UTF-16 little-endian text and keeps trailing NULs.
        /// </summary>
        public string ReadStringWChars(int count)
        {
            try
            {
                var bytes = ReadBytes(count * 2);
                return new UnicodeEncoding().GetString(bytes);
            }
            catch (System.Exception e)
            {
                log.ErrorFormat("Exception in ReadStringWChars: {0}", e);
            }
            return "";
        }

        /// <summary>
        /// Logs the next totalBytes bytes as hex at debug level, then seeks back so the position is
        /// unchanged.
        /// </summary>
        private void DumpData(int totalBytes)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("totalBytes: {0}", totalBytes);
            var origPos = BaseStream.Position;
            var someBytes = ReadBytes(totalBytes);
            if (log.IsDebugEnabled)
                log.DebugFormat("someBytes: {0}", BitConverter.ToString(someBytes));
            BaseStream.Seek(origPos, SeekOrigin.Begin);
        }
        private void DumpDataBA(byte[] ba)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("DumpData: {0}", BitConverter.ToString(ba));
        }
        /// <summary>
        /// Scans the peeked bytes as two-byte pairs from the start and returns true at the first 00
        /// 00 pair anywhere in the buffer. An odd totalBytes throws ArgumentException. The finally
        /// block restores the position on every path.
        /// </summary>
        private bool IsNullTerminated(int totalBytes)
        {
            var origPos = BaseStream.Position;
            try
            {
                var someBytes = ReadBytes(totalBytes);

                if (totalBytes % 2 != 0)
                {
                    // This should never happen
                    string s = string.Format("Buffer totalBytes ({0}) not divisible by 2", totalBytes);
                    log.ErrorFormat(s);
                    throw new ArgumentException(s);
                }
                for (int i = 0; i < totalBytes; i++)
                {
                    if (someBytes[i++] == (byte)'\0' && someBytes[i] == (byte)'\0')
                        return true;
                }
                log.ErrorFormat("Null not found at end");
                return false;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception in isNullTerminated: {0}", e);
                throw;
            }
            finally
            {
                BaseStream.Seek(origPos, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Compares the UInt16 at the field start with the one in its last two bytes. When both are
        /// nonzero, the length comes from the end and checklenInStart is false. For count 3, 41 00
        /// 42 00 00 00 02 00 gives 2 from the end, and 02 00 41 00 42 00 00 00 gives 2 from the
        /// start.
        /// </summary>
        private int GetSizeIfLastInStream(int totalBytes, out bool checklenInStart)
        {
            int siz;
            var origPos = BaseStream.Position;
            checklenInStart = true;
            int siz1 = UInt16.Parse(ReadUInt16().ToString());
            BaseStream.Seek((origPos + (totalBytes - 2)), SeekOrigin.Begin);
            int siz2 = UInt16.Parse(ReadUInt16().ToString());
            if (siz1 != 0 && siz2 != 0)
            {
                if (log.IsDebugEnabled)
                    log.DebugFormat("WciTCBlobReader.GetSizeIfLastInStream assumes strings written by old .NET code (siz={0})", siz2);
                checklenInStart = false;
                siz = siz2;
            }
            else
            {
                siz = siz1;
            }
            BaseStream.Seek(origPos, SeekOrigin.Begin);
            return siz;
        }
        public string ReadStringWCharsWithLen(int count, bool checkIdLenIsInEnd = false)
        {
            try
            {
                int bytesToRead;
                bool checklenInStart = true;
                int checkedSize = 0;
                // Only with checkIdLenIsInEnd is the field taken as count characters plus a 2-byte
                // length, for example 8 bytes for count 3. With no 00 00 pair, the field is
                // skipped and an empty string is returned.
                int checkTotalToRead = (count + 1) * 2;
                if (checkIdLenIsInEnd)
                {
                    if (!IsNullTerminated(checkTotalToRead))
                    {
                        BaseStream.Seek(checkTotalToRead, SeekOrigin.Current);
                        return "";
                    }
                    checkedSize = GetSizeIfLastInStream(checkTotalToRead, out checklenInStart);
                }
                if (checklenInStart)
                    bytesToRead = UInt16.Parse(ReadUInt16().ToString());
                else
                    bytesToRead = checkedSize;

                // A length above count becomes 0, which gives an empty string. TrimEnd then drops
                // trailing NULs.
                if ((bytesToRead == -32767) || (bytesToRead > count))
                    bytesToRead = 0;
                int bytesToUse = Math.Min(bytesToRead * 2, count * 2);

                // All count characters are consumed whatever the length. In the length-at-end
                // layout the trailing 2 bytes are skipped next, so the following read starts after
                // the field.
                var bytesToString = ReadBytes(count * 2);
                if (!checklenInStart)
                {
                    BaseStream.Seek(2, SeekOrigin.Current);
                }
                var bytes = new byte[bytesToUse];
                for (int i = 0; i < bytesToUse; i++)
                    bytes[i] = bytesToString[i];

                return new UnicodeEncoding().GetString(bytes).TrimEnd("\0".ToCharArray());
            }
            catch (System.Exception e)
            {
                log.ErrorFormat("Exception in (WithLen) ReadChar: {0}", e);
            }
            return "";
        }

        public override short ReadInt16()
        {
            var originalInt = base.ReadInt16();
            return originalInt;
        }

    }
}
