using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Privevex.Noah.ActionConverters.Utility
{
    /// <summary>
    /// Generic Xml-Helper class for reading data
    /// </summary>
    public class NoahXmlReader
    {
        /// <summary>
        /// This culture is fixed so that date parsing does not depend on the machine's culture.
        /// Numbers are read with the invariant culture, as the writer writes them.
        /// </summary>
        private static readonly CultureInfo MyCultureInfo = new CultureInfo("de-DE");

        /// <summary>
        /// gets a node value
        /// </summary>
        /// <param name="objNode"></param>
        /// <returns></returns>
        public static string getText(XmlNode objNode)
        {
            return objNode.Value;
        }

        /// <summary>
        /// gets an xml attributes value, optionally checking and cutting off at a specific length
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="AttributeName"></param>
        /// <param name="bAllownull"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static string getAttributeData(XmlNode objNode, string AttributeName, bool bAllownull = true, int MaxLength = 0)
        {
            var attrCollection = objNode.Attributes;
            if (attrCollection != null)
            {
                var attrNode = attrCollection.GetNamedItem(AttributeName);
                if (attrNode != null)
                {
                    var retvalue = getText(attrNode);
                    // A MaxLength of 0 means no limit. "abcdef" with MaxLength 4 gives "abcd".
                    if ((MaxLength != 0) && !string.IsNullOrEmpty(retvalue) && (retvalue.Length > MaxLength))
                        return retvalue.Substring(0, MaxLength);
                    else
                        return retvalue;
                }
            }
            // If the node has no attributes or lacks this one, the result is null by default, or
            // "" when bAllownull is false.
            return bAllownull ? null : "";
        }

        /// <summary>
        /// gets an xml attributes value, optionally checking and cutting off at a specific length
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="AttributeName"></param>
        /// <param name="MaxLength"></param>
        /// <returns></returns>
        public static string getAttributeData(XmlNode objNode, string AttributeName, int MaxLength)
        {
            return getAttributeData(objNode, AttributeName, true, MaxLength);
        }

        /// <summary>
        /// returns xml data from subnode or subnodes
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="ElementName"></param>
        /// <returns></returns>
        public static string getElementData(XmlNode objNode, string ElementName, XmlNamespaceManager nsmgr)
        {
            // A null node yields "" instead of throwing, so the typed element readers fall back to
            // their default.
            if (objNode == null)
                return "";

            // An empty or blank element name reads the node's own text instead of a child.
            if (string.IsNullOrWhiteSpace(ElementName))
                return objNode.InnerText;

            // ElementName is an XPath expression resolved through nsmgr, so prefixed names need
            // their prefix registered there.
            var subnode = objNode.SelectSingleNode(ElementName, nsmgr);
            if (subnode != null)
                return subnode.InnerText;
            return "";
        }

        /// <summary>
        /// get a Binary Large OBject from within the xml
        /// these are Base64-Strings that have to be translated into Binary
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="ElementName"></param>
        /// <param name="nsmgr"></param>
        /// <returns></returns>
        public static byte[] GetBlobData(XmlNode objNode, string ElementName, XmlNamespaceManager nsmgr)
        {
            var textdata = getElementData(objNode, ElementName, nsmgr);
            // Absent or whitespace-only content yields null. Text that is not valid Base64 throws
            // to the caller.
            if (!string.IsNullOrWhiteSpace(textdata))
                return Convert.FromBase64String(textdata);
            return null;
        }

        /// <summary>
        /// returns a subelements inner text as datetime
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="ElementName"></param>
        /// <returns></returns>
        public static DateTime getDateElement(XmlNode objNode, string ElementName, XmlNamespaceManager nsmgr)
        {
            // The result stays MinValue when the element is missing or no format matches. Errors
            // are only logged here, never rethrown.
            var retvalue = DateTime.MinValue;
            try
            {
                var date1 = getElementData(objNode, ElementName, nsmgr);
                if (!string.IsNullOrWhiteSpace(date1))
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    date1 = date1.Trim(trimChars);

                    //The format specifier is String
                    string[] format = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffffffK", "yyyy-MM-ddTHH:mm:ss.fffff", "yyyy-MM-ddTHH:mm:ss.fffffffzzzzzz", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffff" };

                    // Parsing tries the German culture first, then the current culture, then the
                    // invariant culture. Only the last attempt throws, and the catch below turns
                    // that into MinValue.
                    if (!DateTime.TryParseExact(date1, format, MyCultureInfo, DateTimeStyles.None, out retvalue))
                        if (!DateTime.TryParseExact(date1, format, CultureInfo.CurrentCulture, DateTimeStyles.None, out retvalue))
                            retvalue = DateTime.ParseExact(date1, format, CultureInfo.InvariantCulture, DateTimeStyles.None);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error : {0}", e);
            }

            return retvalue;
        }

        /// <summary>
        /// returns a given attributes inner text as datetime
        /// </summary>
        public static DateTime getDate(XmlNode objNode, string token)
        {
            var date1 = "";
            var retvalue = DateTime.MinValue;
            try
            {
                // An attribute node passed directly is read itself, and token is ignored.
                // Otherwise token names the attribute to read.
                if (objNode.NodeType == XmlNodeType.Attribute)
                    date1 = objNode.Value;
                else
                    date1 = getAttributeData(objNode, token);

                if (date1 != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    date1 = date1.Trim(trimChars);

                    //The format specifier is String
                    string[] format = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffffffK", "yyyy-MM-ddTHH:mm:ss.fffff",
                            "yyyy-MM-ddTHH:mm:ss.fffffffzzzzzz", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffff" };

                    if (!DateTime.TryParseExact(date1, format, MyCultureInfo, DateTimeStyles.None, out retvalue))
                        if (!DateTime.TryParseExact(date1, format, CultureInfo.CurrentCulture, DateTimeStyles.None, out retvalue))
                            retvalue = DateTime.ParseExact(date1, format, CultureInfo.InvariantCulture, DateTimeStyles.None);

                    // 1899-12-30 stands for an empty date here. Mapping it to MinValue makes the
                    // date writers skip it.
                    if ((retvalue.Year == 1899) && (retvalue.Month == 12) && (retvalue.Day == 30)) // zero-date
                        retvalue = DateTime.MinValue;
                }
            }
            catch (Exception e)
            {
                // Unlike the numeric readers, a date failure is swallowed and the caller gets
                // MinValue.
                ActionLog.log.ErrorFormat("XML Reading Error, {0} : {1}", date1, e);
            }
            return retvalue;
        }

        /// <summary>
        /// returns a given attribute as a boolean
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static bool getBoolean(XmlNode objNode, string token, bool def)
        {
            var value = "";
            var retvalue = def;
            try
            {
                value = getAttributeData(objNode, token);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    // The match ignores case, so "TRUE" and "False" both work. Any other text is
                    // parsed as Int16: "5" and "-1" give true, while "abc" or "40000" throw after
                    // logging. Blank text keeps def.
                    switch (value.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "0":
                        case "false":   // "false" -> 0
                            retvalue = false;
                            break;

                        case "1":       // everything above 0 should be true, if they don't exceed Int16
                        case "true":    // "true" -> non-0
                            retvalue = true;
                            break;

                        default:
                            if (value.Length > 0)
                                retvalue = Int16.Parse(value) != 0;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// returns a given attribute as a short
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="token"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static Int16 getShort(XmlNode objNode, string token, Int16 def)
        {
            // if something went wrong we should stop any Operation
            var value = "";
            var retvalue = def;
            try
            {
                // A missing or blank attribute returns def. Text that does not parse as Int16 is
                // logged and rethrown.
                value = getAttributeData(objNode, token);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = Int16.Parse(value);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// returns a given attribute as a guid
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="token"></param>
        public static Guid getGuid(XmlNode objNode, string token)
        {
            var value = "";
            // Without the attribute, a fresh random Guid is returned, not Guid.Empty, so each call
            // gives a different value.
            var retvalue = Guid.NewGuid();
            try
            {
                value = getAttributeData(objNode, token);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = Guid.Parse(value);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// returns a given attribute as an integer
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="token"></param>
        /// <param name="def"></param>
        public static int getInt(XmlNode objNode, string token, int def)
        {
            var value = "";
            var retvalue = def;
            try
            {
                // A missing or blank attribute returns def. Text that is not a valid Int32 is
                // logged at both debug and error level, then rethrown.
                value = getAttributeData(objNode, token);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = Int32.Parse(value);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.DebugFormat("XML Conversion Error, {0}, {1}", token, value);
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// retrieves a sub-elements innertext as an integer
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="token"></param>
        /// <param name="nsmgr"></param>
        /// <param name="def"></param>
        public static int getIntElement(XmlNode objNode, string token, XmlNamespaceManager nsmgr, int def = 0)
        {
            var value = "";
            var retvalue = def;
            try
            {
                // getElementData never returns null, so a missing element reaches the blank check
                // and returns def.
                value = getElementData(objNode, token, nsmgr);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = Int32.Parse(value);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// retrives a sub-elements innertext as a short
        /// specify a Multiplication Factor if you get multiplied values (e.g. in centimeters for millimeters or kilograms for grams)
        /// </summary>
        public static short getShortElement(XmlNode objNode, string token, XmlNamespaceManager nsmgr, short def = 0, short Mulfactor = 1)
        {
            var value = "";
            var retvalue = def;
            try
            {
                value = getElementData(objNode, token, nsmgr);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = (short)(double.Parse(value, CultureInfo.InvariantCulture) * Mulfactor);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// Like above, but returns an unsigned short specify a Multiplication Factor if you get multiplied values (e.g. in centimeters for millimeters or kilograms for grams)
        /// </summary>
        public static ushort getUShortElement(XmlNode objNode, string token, XmlNamespaceManager nsmgr, ushort def = 0, short Mulfactor = 1)
        {
            var value = "";
            var retvalue = def;
            try
            {
                value = getElementData(objNode, token, nsmgr);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = (ushort)(double.Parse(value, CultureInfo.InvariantCulture) * Mulfactor);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// return a sub-elements innertext as a boolean
        /// </summary>
        /// <param name="objNode"></param>
        /// <param name="token"></param>
        /// <param name="nsmgr"></param>
        /// <param name="def"></param>
        public static bool getBooleanElement(XmlNode objNode, string token, XmlNamespaceManager nsmgr, bool def)
        {
            var value = "";
            var retvalue = def;
            try
            {
                value = getElementData(objNode, token, nsmgr);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = bool.Parse(value);
                }
            }
            catch
            {
                ActionLog.log.DebugFormat("XML Conversion Error, {0}, {1}", token, value);
                throw;
            }
            return retvalue;
        }

        /// <summary>
        /// returns a sub-elements innertext as a double
        /// </summary>
        public static double getDoubleElement(XmlNode objNode, string token, XmlNamespaceManager nsmgr, double def = 0)
        {
            var value = "";
            var retvalue = def;
            try
            {
                value = getElementData(objNode, token, nsmgr);
                if (value != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    value = value.Trim(trimChars);
                    if (value.Length > 0)
                        retvalue = double.Parse(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat("XML Reading Error, {0}, {1} : {2}", token, value, e);
                throw;
            }
            return retvalue;
        }
    }

    /// <summary>
    /// Generic Xml writing helper class. starts with a stream which gets the XML into it and nested calls automatically use a
    /// memory buffer internally and allow to commit or forget the internal item
    /// </summary>
    public class NoahXmlWriter : IDisposable
    {
        /// <summary>
        /// StringWriter reports UTF-16 by default. Overriding Encoding lets an XmlTextWriter on
        /// this buffer declare UTF-8.
        /// </summary>
        public class StringWriterWithEncoding : StringWriter
        {
            private readonly Encoding encoding;

            public StringWriterWithEncoding(StringBuilder builder, Encoding encoding) : base(builder)
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return encoding; }
            }
        }

        /// <summary>
        /// we want to write data into a RAM memory stream and we'll have to decide outside if
        /// to Save or discard the data
        /// </summary>
        public class MyWriter : IDisposable
        {
            private bool disposed;
            private readonly StringWriterWithEncoding stringWriter;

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
                        // Dispose all managed resources.
                        if (outputter != null)
                            outputter.Close();
                    }
                }
                disposed = true;
            }

            ~MyWriter()
            {
                InternalDispose(false);
            }

            /// <summary>
            /// This is the output buffer to write into
            /// </summary>
            public XmlTextWriter outputter { get; private set; }

            public MyWriter()
            {
                stringWriter = new StringWriterWithEncoding(new StringBuilder(), Encoding.UTF8);
                outputter = new XmlTextWriter(stringWriter);
            }

            /// <summary>
            /// Declared with new, this hides object.ToString. Only a call made through the MyWriter
            /// type returns the buffered XML.
            /// </summary>
            public new string ToString()
            {
                return stringWriter.ToString();
            }
        }

        private readonly List<MyWriter> writers;
        private XmlTextWriter baseoutput;
        private bool _disposed;

        /// <summary>
        /// Start a new "transaction". Data will go into a Memory Buffer
        /// </summary>
        public void Begin()
        {
            // Each Begin pushes a buffer. All writes go to the innermost one until Commit or
            // Rollback pops it.
            var writer = new MyWriter();
            writers.Add(writer);
        }

        /// <summary>
        /// returns the XmlTextWriter we're using
        /// </summary>
        private XmlTextWriter output
        {
            get
            {
                // When no buffer is open, writes go straight to the stream writer.
                if (writers.Count > 0)
                    return writers[writers.Count - 1].outputter;
                return baseoutput;
            }
        }

        /// <summary>
        /// Commit the last written piece of xml to the base/lower level transaction
        /// </summary>
        public void Commit()
        {
            if (writers.Count > 0)
            {
                if (writers.Count > 1)
                {
                    // Committed text is copied raw into the next outer buffer. It reaches the
                    // stream only once the outermost level commits too.
                    writers[writers.Count - 2].outputter.WriteRaw(writers[writers.Count - 1].ToString());
                }
                else
                {
                    baseoutput.WriteRaw(writers[writers.Count - 1].ToString());
                }
                // The buffer is disposed before it is removed, which closes its XmlTextWriter.
                writers[writers.Count - 1].Dispose();
                writers.RemoveAt(writers.Count - 1);
            }
        }

        /// <summary>
        /// Throw away the subtransaction's findings
        /// </summary>
        public void Rollback()
        {
            if (writers.Count > 0)
            {
                // A rolled-back buffer is dropped, and none of its content reaches any outer
                // level.
                writers[writers.Count - 1].Dispose();
                writers.RemoveAt(writers.Count - 1);
            }
        }

        public bool EndBegin(bool bCommit)
        {
            // When Definitions.bDontStripUnusedData is set, the section is always kept. The return
            // value tells the caller whether it was kept.
            if (bCommit || Definitions.bDontStripUnusedData)
                Commit();
            else
                Rollback();

            return bCommit || Definitions.bDontStripUnusedData;
        }

        public NoahXmlWriter(Stream stream)
        {
            writers = new List<MyWriter>();
            baseoutput = new XmlTextWriter(stream, Encoding.UTF8);
        }

        /// <summary>
        /// used to flush the main buffer if we want to prevent stack overflow due to large amount of processed data
        /// </summary>
        public void Close()
        {
            // Close flushes only the stream writer. Any buffers still open are left as they are.
            if (baseoutput != null)
            {
                baseoutput.Flush();
                baseoutput.Close();
                baseoutput = null;
            }
        }

        public void Dispose()
        {
            publicDispose(true);
        }

        private void publicDispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose all managed resources.
                    GC.SuppressFinalize(this);
                    if (baseoutput != null)
                    {
                        baseoutput.Close();
                        baseoutput = null;
                    }
                }
                // Indicate that the instance has been disposed.
                _disposed = true;
            }
        }

        public void WriteComment(string comment)
        {
            output.WriteComment(comment);
        }

        public string DefaultNameSpace { get; set; }
        public string Prefix { get; set; }

        public void WriteNS(string prefix, string ns)
        {
            output.WriteAttributeString(prefix, null, ns);
        }

        public void WriteAttributeString(string attributename, string value)
        {
            // A null or empty value writes no attribute at all.
            if (!string.IsNullOrEmpty(value))
            {
                bool hadinvalid;
                value = CleanInvalidXmlChars(value, out hadinvalid);
                if (hadinvalid)
                    output.WriteComment("format incorrect, restored from Xml-Invalid character");

                // When DefaultNameSpace is set, each attribute gets Prefix and that namespace.
                if (string.IsNullOrWhiteSpace(DefaultNameSpace))
                    output.WriteAttributeString(attributename, value);
                else
                    output.WriteAttributeString(Prefix, attributename, DefaultNameSpace, value);
            }
        }

        public void WriteAttributeString(string attributename, DateTime value, bool bIncludeTime, bool AsNoah3)
        {
            // MinValue is the empty date and writes nothing.
            if (value != DateTime.MinValue)
            {
                var format = new[] { "yyyy-MM-ddTHH:mm:ss.fffffffzzzzzz", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffffffK", "yyyy-MM-ddTHH:mm:ss.fffff" };
                // AsNoah3 uses a space-separated date and time with no fraction or offset, for
                // example "2001-02-03 04:05:06".
                if (AsNoah3)
                    format = new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffffffK", "yyyy-MM-ddTHH:mm:ss.fffff" };
                if (bIncludeTime)
                    WriteAttributeString(attributename, value.ToString(format[0], CultureInfo.InvariantCulture));
                else
                    WriteAttributeString(attributename, value.ToString(format[1], CultureInfo.InvariantCulture));
            }
        }

        public void WriteAttributeString(string attributename, DateTime value, bool AsNoah3)
        {
            WriteAttributeString(attributename, value, true, AsNoah3);
        }

        public void WriteAttributeString(string attributename, bool value)
        {
            // Booleans are written as "True" or "False", which both getBoolean and
            // getBooleanElement read back.
            WriteAttributeString(attributename, value ? "True" : "False");
        }

        public void WriteAttributeString(string attributename, int value)
        {
            WriteAttributeString(attributename, value.ToString());
        }

        public void WriteElementString(string elementname, string value, bool evennull = false)
        {
            // A null or empty value is skipped unless evennull is set, which writes an empty
            // element.
            if (!string.IsNullOrEmpty(value) || evennull)
            {
                if (value == null)
                    value = "";
                else
                {
                    bool hadinvalid;
                    value = CleanInvalidXmlChars(value, out hadinvalid);
                    if (hadinvalid)
                        output.WriteComment("format incorrect, restored from Xml-Invalid character");
                }
                if (string.IsNullOrWhiteSpace(DefaultNameSpace))
                    output.WriteElementString(elementname, value);
                else
                    output.WriteElementString(Prefix, elementname, DefaultNameSpace, value);
            }
        }

        public void WriteElementString(string elementname, DateTime value, bool bIncludeTime = true, bool evennull = false)
        {
            // MinValue counts as empty, and it writes an empty element only when evennull is set.
            if (value != DateTime.MinValue)
            {
                var format = new[] { "yyyy-MM-ddTHH:mm:ss.fffffffzzzzzz", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.fffffffK", "yyyy-MM-ddTHH:mm:ss.fffff" };
                if (bIncludeTime)
                    WriteElementString(elementname, value.ToString(format[0], CultureInfo.InvariantCulture));
                else
                    WriteElementString(elementname, value.ToString(format[1], CultureInfo.InvariantCulture));
            }
            else WriteElementString(elementname, "", evennull);
        }

        public void WriteElementString(string elementname, DateTime value, bool evennull = false)
        {
            WriteElementString(elementname, value, true, evennull);
        }

        public void WriteElementString(string elementname, int value, bool bOmmitUndefIntValues = false)
        {
            // if the undefined value is set and the bOmmitUndefIntValues is set, drop the data
            if (bOmmitUndefIntValues && (value == short.MinValue + 1) && !Definitions.bDontStripUndefinedData)
                return;

            WriteElementString(elementname, value.ToString());
        }

        public void WriteElementString(string elementname, double value, int decimals)
        {
            // With decimals 2 the format is "0.00", so 3.14159 is written as "3.14". The invariant
            // culture keeps the dot as the separator.
            WriteElementString(elementname, value.ToString(string.Format("0.{0}", "".PadLeft(decimals, '0')), CultureInfo.InvariantCulture));
        }

        public void WriteStartElement(string name)
        {
            if (string.IsNullOrWhiteSpace(DefaultNameSpace))
                output.WriteStartElement(name);
            else
                output.WriteStartElement(Prefix, name, DefaultNameSpace);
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

        /// <summary>
        /// transfer hex-encoded binary data into hex text
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public void WriteBinHex(byte[] data, int offset, int length)
        {
            output.WriteBinHex(data, offset, length);
        }

        public void WriteBase64(byte[] data, int offset, int length)
        {
            output.WriteBase64(data, offset, length);
        }

        /// <summary>
        /// transfers binary data as base64 data with a preceeding element name and witout worring about nsprefix etc. since we already have element names at hand
        /// /// this is the only binary transfer command required at this time
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public void WriteBase64Element(string name, byte[] data)
        {
            if (string.IsNullOrWhiteSpace(DefaultNameSpace))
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

        private static string CleanInvalidXmlChars(string Xml, out bool bHadInvalid)
        {
            bHadInvalid = false;
            if (Xml == null)
                return null;
            var res = new StringBuilder();
            for (int i = 0; i < Xml.Length; i++)
            {
                char k = Xml[i];
                // These are the character ranges XML 1.0 allows, and both halves of a surrogate
                // pair, so a character above U+FFFF is kept.
                if ((k >= 0x0020 && k <= 0xD7FF) ||
                    (k >= 0xE000 && k <= 0xFFFD) ||
                    char.IsSurrogatePair(Xml, i) || (i > 0 && char.IsSurrogatePair(Xml, i - 1)) ||
                    k == 0x0009 ||
                    k == 0x000A ||
                    k == 0x000D)
                {
                    res.Append(k);
                }
                else
                {
                    res.Append('?');
                    bHadInvalid = true;
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// reformat the generated XML-File with indentation and a formatted control section per element
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static MemoryStream Reformat(Stream input)
        {
            var reader = XmlReader.Create(input);
            // MoveToContent skips the declaration and leading whitespace, so WriteNode copies from
            // the root element.
            reader.MoveToContent();

            var ws = new XmlWriterSettings();
            ws.Indent = true;
            ws.IndentChars = "    ";
            ws.Encoding = Encoding.UTF8;
            var ms = new MemoryStream();
            var writer = XmlWriter.Create(ms, ws);

            // Passing true also copies default attributes from the reader.
            writer.WriteNode(reader, true);

            writer.Close();
            // The stream is left positioned at its end, so the caller has to rewind it before
            // reading.
            return ms;
        }
    }
}
