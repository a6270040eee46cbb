/*
 * Reads typed values out of XML nodes for the converters in this namespace. The attribute readers
 * (getBoolean, getShort, getInt, getGuid and, for element nodes, getDate) go through
 * getAttributeData. The element readers and GetBlobData go through getElementData, which selects a
 * child by XPath with a namespace manager. Each reader trims spaces, line feeds and carriage
 * returns, keeps its default when the value is absent or blank, and otherwise parses. Parse
 * failures are logged and rethrown, except in the two date readers, which log and return MinValue.
 * The class holds no state beyond constants and a shared en-US culture.
 */
using log4net;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// Noah extension class for reading xmlnodelists
    /// </summary>
    public class NoahXmlReader
    {
        /// <summary>
        /// getDate parses with this culture alone, and getDateElement tries it before the current
        /// and invariant cultures.
        /// </summary>
        private static readonly CultureInfo MyCultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// The DataSet root that the REM, HIT and remote-control converters write, in no namespace.
        /// </summary>
        public const String dataset_path = "/DataSet";

        /// <summary>
        /// The unset value of a short.
        /// </summary>
        public const short NotSpecifiedShort = -32767;

        public static class TagNames
        {
            public const String Meas_Cond = "MEAS_COND";
            public const String Meas_Point = "MEAS_POINT";
        }


        /// <summary>
        /// Returns the inner text of the node.
        /// </summary>
        /// <param name="objNode"></param>
        /// <returns></returns>
        public static String getText(XmlNode objNode)
        {
            // Returns Value, which for an attribute node is the attribute text; element nodes have
            // a null Value, so callers pass attribute nodes.
            return objNode.Value;
        }

        /// <summary>
        /// retrieve data from an attribute
        /// </summary>
        /// <param name="objNode">XmlNode</param>
        /// <param name="AttributeName">Name of the attribute</param>
        /// <returns>null if the attibute is not found</returns>
        /// <param name="MaxLength">Maximum length of the attribute to return, 0 or not set is no limit. Trimmed to the right if exceeded. </param>
        public static String getAttributeData(XmlNode objNode, String AttributeName, bool bAllownull = true,int MaxLength = 0)
        {
            // Attributes is null for nodes that cannot carry attributes, such as text nodes, and
            // these count as a missing attribute.
            XmlNamedNodeMap axmlNm = objNode.Attributes;
            if (axmlNm != null)
            {
                XmlNode objAttNode = axmlNm.GetNamedItem(AttributeName);
                if (objAttNode != null)
                {
                    String at = getText(objAttNode);
                    // Longer values are cut from the right: with MaxLength 3, "abcdef" gives
                    // "abc". MaxLength 0 keeps the full text, and an empty value is returned as it
                    // is.
                    if (MaxLength!=0 && !string.IsNullOrEmpty(at) && at.Length>MaxLength)
                    {
                        return at.Substring(0,MaxLength);
                    }
                    return at;
                }
            }
            // A missing attribute gives null by default, which the typed readers take as the sign
            // to keep their default; with bAllownull false it gives an empty string.
            if (bAllownull) return null;
            return "";
        }

        public static String getAttributeData(XmlNode objNode, String AttributeName, int MaxLength)
        {
            // Fixes bAllownull to true, so a missing attribute still gives null.
            return getAttributeData(objNode, AttributeName, true, MaxLength);

        }

        public static String getElementData(XmlNode objNode, string ElementName, XmlNamespaceManager nsmgr)
        {
            // A blank name reads the node's own text instead of a child's.
            if (String.IsNullOrWhiteSpace(ElementName)) return objNode.InnerText;

            // ElementName is an XPath expression relative to objNode, nsmgr resolves its prefixes,
            // and only the first match is read.
            var el = objNode.SelectSingleNode(ElementName, nsmgr);
            if (el != null) return el.InnerText;
            // A missing element gives an empty string, which the element readers treat as absent.
            return "";
        }


        public static byte[] GetBlobData(XmlNode objNode, string ElementName, XmlNamespaceManager nsmgr)
        {
            string b64 = getElementData(objNode, ElementName, nsmgr);
            if (!String.IsNullOrWhiteSpace(b64))
            {
                // Text that is not valid Base64 throws FormatException to the caller; absent or
                // blank text gives null.
                return Convert.FromBase64String(b64);
            }
            return null;
        }

        public static DateTime getDateElement(XmlNode objNode, string ElementName, XmlNamespaceManager nsmgr)
        {
            var result = DateTime.MinValue;
            try
            {
                var token = getElementData(objNode, ElementName, nsmgr);
                if (!string.IsNullOrWhiteSpace(token))
                {
                    // Only these three characters are trimmed; with DateTimeStyles.None any other
                    // surrounding whitespace makes every format fail.
                    var trimChars = new[] { ' ', '\n', '\r' };
                    token = token.Trim(trimChars);

                    // A value must match one of these formats exactly. With DateTimeStyles.None, a
                    // value that carries an offset comes back converted to local time.
                    var dformats = new[]  {
                    "yyyy-MM-dd",
                    "yyyy-MM-ddTHH:mm:ss",
                    "yyyy-MM-ddTHH:mm:ssZ",
                    "yyyy-MM-ddTHH:mm:ss.fffzzz",
                    "yyyy-MM-ddTHH:mm:ss.fffffffzzz",
                    "yyyy-MM-ddTHH:mm:sszzz",
                    "yyyy-MM-ddTHH:mm:ss.fffffffZ",
                    "yyyy-MM-ddTHH:mm:ss.fffZ"
                    };

                    // Three cultures are tried in turn: en-US, the current culture, then
                    // invariant. The last uses ParseExact, so a value no culture accepts throws
                    // and is logged below. The method then returns MinValue, which the failed
                    // TryParseExact calls have already stored in result.
                    if (!DateTime.TryParseExact(token, dformats, MyCultureInfo, DateTimeStyles.None, out result))
                    {
                        if (!DateTime.TryParseExact(token, dformats, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
                            result = DateTime.ParseExact(token, dformats, CultureInfo.InvariantCulture, DateTimeStyles.None);

                    }

                }
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.ErrorFormat("Error in date parsing for: {0}", ex);
            }
            return result;
        }
        public static DateTime getDate(XmlNode objNode, String token)
        {
            String data = "";
            DateTime result = DateTime.MinValue;
            try
            {
                // An attribute node is read directly, with token unused, so callers may pass
                // either the attribute itself or its owner element with the attribute name.
                if (objNode.NodeType == XmlNodeType.Attribute)
                {
                    data = objNode.Value;
                }
                else
                {
                    data = getAttributeData(objNode, token, true,0);
                }
                // A missing attribute leaves MinValue. An empty one reaches ParseExact, throws, is
                // logged and also ends as MinValue.
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    var dformats = new []  { 
                        "yyyy-MM-ddTHH:mm:ss.fffzzz",
                        "yyyy-MM-ddTHH:mm:ss.fffffffzzz",
                        "yyyy-MM-ddTHH:mm:ss",
                        "yyyy-MM-ddTHH:mm:ss.fffffffZ",
                    "yyyy-MM-ddTHH:mm:ss.fffZ",
                        "yyyy-MM-ddTHH:mm:ss.fffZ",
                        "yyyy-MM-ddTHH:mm:sszzz",
                        "yyyy-MM-dd" };

                    // Unlike getDateElement, only the en-US culture is tried here.
                    result= DateTime.ParseExact(data, dformats, MyCultureInfo, DateTimeStyles.None);
                    // This day is treated as no date and mapped to MinValue, the unset value that
                    // the writer leaves out.
                    if (result.Year == 1899 && result.Month==12 && result.Day==30)
                    {
                        result = DateTime.MinValue;
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.ErrorFormat("Error in date parsing for attribute: {0}", ex);
            }
            return result;
        }
        public static bool getBoolean(XmlNode objNode, String token, bool def)
        {
            String data = "";
            bool result = def;

            try
            {

                data = getAttributeData(objNode, token);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    var d = data.ToLower(CultureInfo.InvariantCulture);
                    // Words are compared case-insensitively, so "TRUE" gives true and "0" gives
                    // false.
                    if (d == "false" || d == "0") result = false;
                    else if (d == "true" || d == "1") result = true;
                    else
                        if (data.Length > 0)
                        {

                            // Other text is read as a short, and any non-zero number counts as
                            // true: "2" and "-1" give true. "yes" throws FormatException, which is
                            // logged and rethrown.
                            result = (short.Parse(data) == 0) ? false : true;
                        }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }

        public static short getShort(XmlNode objNode, String token, short def)
        {
            String data = "";
            short result = def;

            try
            {
                data = getAttributeData(objNode, token);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Parsed with the current culture. A value outside -32768 to 32767, such
                        // as "40000", throws OverflowException, which is logged with the raw text
                        // and rethrown.
                        result = Int16.Parse(data);
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.ErrorFormat("getting {0}: {1} {2}", token, data, ex);
                throw;
            }
            return result;
        }
        public static Guid getGuid(XmlNode objNode, String token)
        {
            String data = "";
            // There is no default parameter: an absent or blank attribute gives a newly generated
            // Guid, different on each call.
            Guid result = Guid.NewGuid();

            try
            {
                data = getAttributeData(objNode, token);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Guid.Parse accepts the standard Guid text formats; anything else throws
                        // FormatException, which is rethrown after logging.
                        result = Guid.Parse(data);
                    }
                }
            }
            catch (Exception )
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }
        public static int getInt(XmlNode objNode, String token, int def)
        {
            String data = "";
            int result = def;

            try
            {
                data =getAttributeData(objNode, token);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Parsed with the current culture, so a decimal such as "3.5" throws here,
                        // while getIntElement accepts it.
                        result = Int32.Parse(data);
                    }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }
        public static int getIntElement(XmlNode objNode, String token, XmlNamespaceManager nsmgr, int def = 0)
        {
            String data = "";
            int result = def;

            try
            {
                data = getElementData(objNode, token, nsmgr);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Read as a double so that decimals are accepted, then cast, which
                        // truncates toward zero: "3.9" gives 3 and "-3.9" gives -3.
                        result = (int)Double.Parse(data, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }
        /// <summary>
        /// Mulfactor scales the parsed value before rounding, so a decimal can be stored as a short
        /// in smaller units.
        /// </summary>
        public static short getShortElement(XmlNode objNode, String token, XmlNamespaceManager nsmgr, short def = 0, short Mulfactor = 1)
        {
            String data = "";
            short result = def;

            try
            {
                data = getElementData(objNode, token, nsmgr);
                // A blank or missing element keeps def as it is, with no scaling applied.
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // The value is scaled and rounded: "1.25" with Mulfactor 100 gives 125,
                        // and "4.35" gives 435, not the 434.99... of the product.
                        result = (short)Math.Round(Double.Parse(data, CultureInfo.InvariantCulture) * Mulfactor);
                    }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }
        /// <summary>
        /// Math.Round rounds halves to even, so "2.5" gives 2 and "3.5" gives 4.
        /// </summary>
        public static ushort getUShortElement(XmlNode objNode, String token, XmlNamespaceManager nsmgr, ushort def = 0)
        {
            String data = "";
            ushort result = def;

            try
            {
                data = getElementData(objNode, token, nsmgr);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Parsed as a double with invariant culture, as the writer writes these
                        // values with decimals: "1400.000" gives 1400.
                        result = (ushort)Math.Round(Double.Parse(data, CultureInfo.InvariantCulture));
                    }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }

        public static bool getBooleanElement(XmlNode objNode, String token, XmlNamespaceManager nsmgr, bool def)
        {
            String data = "";
            bool result = def;

            try
            {
                data = getElementData(objNode, token, nsmgr);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Boolean.Parse accepts only "true" or "false", in any case. "1" and "0",
                        // which the writer uses for attributes, throw FormatException here and are
                        // rethrown.
                        result = Boolean.Parse(data);
                    }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }

        public static double getDoubleElement(XmlNode objNode, String token, XmlNamespaceManager nsmgr, double def = 0.0)
        {
            String data = "";
            double result = def;

            try
            {
                data = getElementData(objNode, token, nsmgr);
                if (data != null)
                {
                    var trimChars = new[] { ' ', '\n', '\r' };
                    data = data.Trim(trimChars);
                    if (data.Length > 0)
                    {
                        // Invariant culture makes "." the decimal point, and a comma is taken as a
                        // group separator, so "1,5" gives 15.
                        result = Double.Parse(data, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch
            {
                ILog log = LogManager.GetLogger("NoahXmlReader");
                log.DebugFormat("getting {0}: {1}", token, data);
                throw;
            }
            return result;
        }


    }

}
