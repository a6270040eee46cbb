using log4net;
using System;
using System.IO;
using System.Xml;
using Privevex.Noah.ActionConverters.Utility;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// Handles conversions of journal data
    /// </summary>
    public static class Journal
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Journal));

        /// <summary>
        /// Only data type 256 is accepted; any other value throws before the payload is inspected,
        /// so a null payload of another type still throws rather than returning null.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            if (dataType != 256)
            {
                throw new ArgumentOutOfRangeException(string.Format("Unknown example data type {0}", dataType));
            }
            // Null or empty input yields null instead of an empty document, so callers must handle
            // null for "nothing to convert".
            if (publicData == null || publicData.Length == 0)
            {
                return null;
            }

            // The source format is matched through Utils.IsOfDataFormat while the target must
            // equal 100 or 500 exactly.
            if (Utils.IsOfDataFormat(fromFormat, 100) && toFormat == 500)
            {
                return Convert100To500(publicData);
            }
            else if (Utils.IsOfDataFormat(fromFormat, 500) && toFormat == 100)
            {
                return Convert500To100(publicData);
            }

            // Unsupported format pairs are logged and return null rather than throwing.
            log.ErrorFormat("Unknown combination. in = {0}, out = {1}", fromFormat, toFormat);

            return null;
        }
        /// <summary>
        /// Converts the data from Standard 1.0.0 to NoahConstruct 
        /// </summary>
        /// <param name="publicData">XML that should comply with Standard 1.0.0 </param>
        /// <returns>XML that complies with NoahConstruct</returns>
        private static byte[] Convert100To500(byte[] publicData)
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (NoahXmlWriter xmlWriter = new NoahXmlWriter(m))
                {
                    // The whole 100 payload is wrapped unchanged as base64 inside a single Speech
                    // root, so the reverse conversion can recover the exact bytes.
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Speech");
                    xmlWriter.WriteNS("xmlns", "http://www.noah.eu/schema/journal");
                    xmlWriter.WriteAttributeString("version", 500);
                    xmlWriter.WriteAttributeString("convertedFromDataStandard", 100);
                    xmlWriter.WriteBase64Element("data", publicData);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    // Closing the writer flushes it before the stream is read; ToArray also works
                    // on a closed MemoryStream.
                    xmlWriter.Close();
                }
                return m.ToArray();
            }
        }

        /// <summary>
        /// Converts the data from NoahConstruct to Standard 1.0.0 
        /// </summary>
        /// <param name="publicData">XML that complies with NoahConstruct</param>
        /// <returns>XML that complies with Standard 1.0.0 </returns>
        private static byte[] Convert500To100(byte[] publicData)
        {
            using (var ms = new MemoryStream(publicData))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(ms);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsmgr.AddNamespace("ns", "http://www.noah.eu/schema/journal");
                // The namespace prefix is required because the wrapper puts data in the journal
                // default namespace; an unprefixed XPath would not match it.
                XmlNode node = xmlDoc.SelectSingleNode("//ns:data", nsmgr);

                if (node == null)
                {
                    log.ErrorFormat("Unable to retrieve <data> node. Node is null");
                    return null;
                }

                // The payload is the base64 text of the data element; invalid base64 throws
                // FormatException.
                string data = node.InnerText;
                return Convert.FromBase64String(data);
            }
        }
    }
}
