/*
 * Writes indented UTF-8 XML to a stream, with optional namespaced names and nested buffering that
 * can be kept or thrown away. Every write goes through the output property, which targets the
 * innermost buffer opened by Begin or, when none is open, the stream writer. Commit copies the
 * innermost buffer's text raw into the writer below it, Rollback drops it, and EndBegin picks one
 * of the two. A Begin left without either never reaches the stream. Element text is first stripped
 * of characters XML 1.0 does not allow, and a comment naming the removed code points is written
 * before the element.
 */
using System;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Privevex.Noah.ActionConverters
{
    public class NoahXmlWriter : IDisposable
    {
        /// <summary>
        /// Stack of open buffers, one for each Begin not yet committed or rolled back; the last
        /// entry is the innermost.
        /// </summary>
        private readonly List<MyWriter> writers;

        /// <summary>
        /// Writes to the stream. Close and Dispose set it to null, after which writes made with no
        /// open buffer fail.
        /// </summary>
        private XmlTextWriter baseoutput;

        private bool _disposed;

        /// <summary>
        /// Evaluated on each access, so a write always lands in whichever buffer is innermost at
        /// that moment.
        /// </summary>
        XmlTextWriter output
        {
            get
            {
                if (writers.Count > 0)
                {
                    return writers[writers.Count - 1].outputter;
                }
                else
                {
                    return baseoutput;
                }
            }
        }

        public void Begin()
        {
            var w = new MyWriter();
            // Each buffer starts with its own writer and no open start tag, so attributes written
            // inside it cannot attach to an element started outside it.
            writers.Add(w);
        }

        public void Commit()
        {
            if (writers.Count > 0)
            {
                if (writers.Count > 1)
                {
                    // The buffered text goes in raw, so the receiving writer neither checks nor
                    // tracks the elements opened in it; a buffer should close every element it
                    // opens.
                    writers[writers.Count - 2].outputter.WriteRaw(writers[writers.Count - 1].ToString());

                }
                else
                {
                    baseoutput.WriteRaw(writers[writers.Count - 1].ToString());

                }
                // The text is read before the buffer is disposed, then the buffer is popped, and
                // the writer below becomes the output again.
                writers[writers.Count - 1].Dispose();
                writers.RemoveAt(writers.Count - 1);
            }

        }

        public void Rollback()
        {
            if (writers.Count > 0)
            {
                // Discards everything written since the matching Begin; with no open buffer
                // nothing happens.
                writers[writers.Count - 1].Dispose();
                writers.RemoveAt(writers.Count - 1);
            }
        }

        public bool EndBegin(bool bCommit)
        {
            if (bCommit)
            {
                Commit();
            }
            else
            {
                Rollback();
            }
            // Returns its argument, so a caller can end a buffer and pass the outcome on in one
            // expression.
            return bCommit;
        }

        #region Public methods

        public NoahXmlWriter(Stream stream)
        {
            writers = new List<MyWriter>();

            // Only this writer indents. Buffers from Begin use default formatting, so committed
            // parts appear unindented within the indented output.
            baseoutput = new XmlTextWriter(stream, Encoding.UTF8)
                {
                    Formatting = Formatting.Indented
                };
        }


        #endregion
        

        public void Close()
        {
            if (baseoutput != null)
            {
                // Closing the XmlTextWriter also closes the stream passed to the constructor.
                baseoutput.Flush();
                baseoutput.Close();
                // A second Close finds null and does nothing.
                baseoutput = null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// General dispose method
        /// </summary>
        public void Dispose()
        {
            // take this object off of the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            publicDispose(true);
        }

        private void publicDispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                    if (baseoutput != null)
                    {
                        // Dispose closes the stream writer as Close does, and the flag makes later
                        // calls do nothing.
                        baseoutput.Close();
                        baseoutput = null;
                    }
                }

                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Writes to the current location a comment, that does not need efect on the content of the keyfile. Typically reserved fields etc.
        /// </summary>
        /// <param name="comment"></param>
        public void WriteComment(string comment)
        {
            output.WriteComment(comment);
        }

        /// <summary>
        /// When non-blank, elements and attributes are written in this namespace with Prefix; both
        /// must be set before the parts that need them are written.
        /// </summary>
        public string DefaultNameSpace { get; set; }

        public string Prefix { get; set; }

        public void WriteNS(String prefix, String ns)
        {
            // Uses the (localName, ns, value) overload: it writes an attribute named prefix, in no
            // namespace, whose value is ns, onto the open element.
            output.WriteAttributeString(prefix, null, ns);
        }

        private string InvalidCharComment(string element,string outputError)
        {
            // XML comments may not contain "--", so a space is put after each hyphen that another
            // hyphen follows: "a--b" becomes "a- -b".
            return " Invalid character(s) for element '" + element +"' decimal(s): " + Regex.Replace(outputError, "-(?=-)", "- ") + " (replaced with nothing)" ;
        }

        #region Writers

        public void WriteAttributeString(String attributename, String value)
        {
            // A null or empty value writes no attribute at all, so readers see it as missing and
            // use their defaults.
            if (!String.IsNullOrEmpty(value))
            {
                if (String.IsNullOrWhiteSpace(DefaultNameSpace))
                {
                    output.WriteAttributeString(attributename, value);
                }
                else
                {
                    output.WriteAttributeString(Prefix, attributename, DefaultNameSpace, value);
                }

            }
        }

        public void WriteAttributeString(String attributename, DateTime value, bool bIncludeTime, bool AsNoah3)
        {
            string[] formats = { "yyyy-MM-ddTHH:mm:ss",
                "yyyy-MM-dd",
                "yyyyMMddHHmmss",
                "yyyyMMdd" };

            if (AsNoah3)
            {
                formats = new[] {
                "yyyy-MM-ddTHH:mm:ss", 
                "yyyyMMdd",
                "yyyyMMddHHmmss",
                "yyyy-MM-dd"
                };
            }

            // MinValue means no date, and nothing is written.
            if (value != DateTime.MinValue)
            {
                if (bIncludeTime)
                {
                    // Only the first two formats are used: index 0 with time and index 1 without,
                    // and AsNoah3 changes index 1 to "yyyyMMdd".
                    this.WriteAttributeString(attributename, value.ToString(formats[0], CultureInfo.InvariantCulture));
                }
                else
                {
                    this.WriteAttributeString(attributename, value.ToString(formats[1], CultureInfo.InvariantCulture));
                }
            }


        }
        public void WriteAttributeString(String attributename, DateTime value, bool AsNoah3)
        {
            WriteAttributeString(attributename, value, true, AsNoah3);
        }

        public void WriteAttributeString(String attributename, bool value)
        {
            // Written as "1" or "0", which NoahXmlReader.getBoolean reads back.
            this.WriteAttributeString(attributename, value ? "1" : "0");
        }
        public void WriteAttributeString(String attributename, int value)
        {
            this.WriteAttributeString(attributename, value.ToString());
        }
        public void WriteElementString(String elementname, String value, bool evennull=false)
        {
            // Empty values are skipped unless evennull is set; with it set, a null or empty value
            // gives an empty element.
            if (!String.IsNullOrEmpty(value) | evennull)
            {
                if (value == null)
                {
                    value = "";
                }
                else 
                {
                    string dirty;
                    bool bHadInvalid;
                    value = CleanInvalidXmlChars(value, out bHadInvalid, out dirty);
                    if (bHadInvalid)
                    {
                        output.WriteComment(InvalidCharComment(elementname, dirty));
                    }
                }
                if (String.IsNullOrWhiteSpace(DefaultNameSpace))
                {
                    output.WriteElementString(elementname, value);
                }
                else
                {
                    output.WriteElementString(Prefix, elementname, DefaultNameSpace, value);
                }

            }
        }

        public void WriteElementString(String elementname, DateTime value, bool bIncludeTime = true, bool evennull= false)
        {
            // MinValue is the unset date: it writes an empty element when evennull is set and
            // nothing otherwise.
            if (value != DateTime.MinValue)
            {
                string[] formats = { "yyyy-MM-ddTHH:mm:ss",
                "yyyy-MM-dd"};

                if (bIncludeTime)
                {
                    // Written without offset or fraction, a format that
                    // NoahXmlReader.getDateElement accepts.
                    WriteElementString(elementname, value.ToString(formats[0], CultureInfo.InvariantCulture));
                }
                else
                {
                    WriteElementString(elementname, value.ToString(formats[1], CultureInfo.InvariantCulture));
                }
            }
            else
            {
                WriteElementString(elementname, "", evennull);
            }


        }
        public void WriteElementString(String elementname, DateTime value, bool evennull = false)
        {
            // This overload always includes the time.
            WriteElementString(elementname, value, true, evennull);
        }


        public void WriteElementString(String elementname, int value,bool bOmmitUndefIntValues = false)
        {
            // -32767 is the same value as NoahXmlReader.NotSpecifiedShort; when the flag is set,
            // it is treated as undefined and left out.
            if (bOmmitUndefIntValues && value == -32767)
            {
                return;
            }
            this.WriteElementString(elementname, value.ToString());
        }

        public void WriteElementString(String elementname, double value, int decimals)
        {
            // decimals sets a fixed number of places, and the value is rounded to them: 1400 with
            // 3 gives "1400.000", and 1.26 with 1 gives "1.3".
            this.WriteElementString(elementname, value.ToString(string.Format("0.{0}", "".PadLeft(decimals, '0')), CultureInfo.InvariantCulture));
        }



        public void WriteStartElement(String name)
        {
            if (String.IsNullOrWhiteSpace(DefaultNameSpace))
            {
                output.WriteStartElement(name);
            }
            else
            {
                // With a namespace set, Prefix and DefaultNameSpace qualify the element, as for
                // attributes.
                output.WriteStartElement(Prefix, name, DefaultNameSpace);

            }
        }

        public void WriteEndElement()
        {
            output.WriteEndElement();
        }

        public void WriteStartDocument()
        {
            output.WriteStartDocument();
        }

        public void WriteEndDocument()
        {
            output.WriteEndDocument();
        }

        public void WriteBinHex(byte[] data, int offset, int length)
        {
            output.WriteBinHex(data, offset, length);
        }


        public void WriteBase64(byte[] data, int offset, int length)
        {
            output.WriteBase64(data, offset, length);
        }

        /// <summary>
        /// Writes the whole array as Base64 inside a single element, the form that
        /// NoahXmlReader.GetBlobData decodes.
        /// </summary>
        public void WriteBase64Element(String name, byte[] data)
        {
            if (String.IsNullOrWhiteSpace(DefaultNameSpace))
            {
                output.WriteStartElement(name);
                output.WriteBase64(data, 0, data.Length);
                output.WriteEndElement();
            }
            else
            {
                output.WriteStartElement(Prefix, name, DefaultNameSpace);

                output.WriteBase64(data, 0, data.Length);
                output.WriteEndElement();
            }
        }

        // Remove illegal XML format characters from a string
        private static string CleanInvalidXmlChars(string Xml, out bool bHadInvalid, out string outputWithErrors)
        {
            bHadInvalid = false;
            outputWithErrors = "";
            if (Xml == null)
            {
                return null;
            }

            // sbOutput2 gets only the kept characters and is returned. sbOutput also gets each
            // removed character as space-padded hex, for the comment.
            StringBuilder sbOutput = new StringBuilder();
            StringBuilder sbOutput2 = new StringBuilder();
            for (int i = 0; i < Xml.Length; i++)
            {
                char ch = Xml[i];
                // Keeps only characters allowed in XML 1.0: tab, line feed, carriage return, the
                // ranges 0x20 to 0xD7FF and 0xE000 to 0xFFFD, and both halves of a surrogate pair.
                if ((ch >= 0x0020 && ch <= 0xD7FF)
                    ||
                    (ch >= 0xE000 && ch <= 0xFFFD)
                    ||
                    char.IsSurrogatePair(Xml, i) || (i > 0 && char.IsSurrogatePair(Xml, i - 1))
                    ||
                    ch == 0x0009
                    ||
                    ch == 0x000A
                    ||
                    ch == 0x000D)
                {
                    sbOutput2.Append(ch);
                    sbOutput.Append(ch);
                }
                else
                {
                    string comment = " " + Convert.ToUInt32(ch).ToString("X") + " ";
                    sbOutput.Append(comment);
                    bHadInvalid = true;
                }
            }
            outputWithErrors = sbOutput.ToString();
            return sbOutput2.ToString();
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default; this class reports the given encoding, so an
        /// XmlTextWriter on top of it names that encoding in any declaration.
        /// </summary>
        public class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding encoding;

            public StringWriterWithEncoding(StringBuilder builder, Encoding encoding)
                : base(builder)
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return encoding; }
            }
        }

        /// <summary>
        /// Reformats (indents) the inputxml //used for console app
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static MemoryStream Reformat(Stream input)
        {
            // Reads the whole input and writes it again with four-space indentation.
            var reader = XmlReader.Create(input);
            reader.MoveToContent();
            var settings = new XmlWriterSettings { Indent = true, IndentChars = "    ", Encoding = Encoding.UTF8 };

            var ms = new MemoryStream();
            var writer = XmlWriter.Create(ms,settings);
            writer.WriteNode(reader, true);
            writer.Close();
            // The returned stream is positioned at its end, so callers must reset Position before
            // reading it.
            return ms;
        }


        /// <summary>
        /// One buffer opened by Begin: an XmlTextWriter over an in-memory string.
        /// </summary>
        public class MyWriter : IDisposable
        {
            private bool disposed;
            public XmlTextWriter outputter { get; private set; }

            public void Dispose()
            {
                InternalDispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void InternalDispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        // Commit reads the buffered text before this runs.
                        if (outputter != null)
                        {
                            outputter.Close();
                        }
                    }
                }

                disposed = true;
            }

            /// <summary>
            /// Only sets the flag; the finalizer does not touch the writer.
            /// </summary>
            ~MyWriter()
            {
                // Do not re-create Dispose clean-up code here.
                // Calling Dispose(false) is optimal in terms of
                // readability and maintainability.
                InternalDispose(false);
            }

            private readonly StringWriterWithEncoding stringWriter;

            public MyWriter()
            {
                stringWriter = new StringWriterWithEncoding(new StringBuilder(), Encoding.UTF8);
                outputter = new XmlTextWriter(stringWriter);
            }
            /// <summary>
            /// Declared without override, so it hides object.ToString: only calls through a
            /// MyWriter reference, as in Commit, return the buffered text.
            /// </summary>
            public String ToString()
            {
                return stringWriter.ToString();
            }

        }

        #endregion
    }
}
