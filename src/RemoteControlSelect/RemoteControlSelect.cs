/*
 * Converts dataType 133 records between binary family 100 and format 500 XML, using RCDev100 as
 * the in-memory form. Binary to XML decodes the blob with BlobReader, then writes a DataSet root
 * carrying the h namespace, format 500, has-extensions false and the exact fromFormat, followed by
 * the record's elements. XML to binary loads the document, locates the dataset node through
 * NoahXmlReader.dataset_path and re-encodes it with BlobWriter. Any other format pair returns
 * null.
 */
using System;
using System.IO;
using System.Xml;
using Privevex.Noah.ActionConverters.Utility;
using log4net;

namespace Privevex.Noah.ActionConverters.RemoteControlSelect
{
    public class RemoteControlSelect
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RemoteControlSelect));

        /// <summary>
        /// The dataType check throws before anything else. publicData goes straight into a
        /// MemoryStream, whose constructor throws ArgumentNullException when it is null.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            if (dataType != 133)
            {
                throw new ArgumentOutOfRangeException(String.Format("dataType expected to be 133 but was {0}", dataType));
            }

            // do the conversions here:
            if (fromFormat.IsOfDataFormat(100)
                && toFormat == 500)
            {
                // convert latest 100 to 500
                using (var br = new BlobReader(new MemoryStream(publicData)))
                {
                    var d100 = new RCDev100();
                    d100.Decode(br);
                    using (var ms = new MemoryStream())
                    {
                        using (NoahXmlWriter xw = new NoahXmlWriter(ms))
                        {
                            xw.WriteStartDocument();
                            xw.WriteStartElement("DataSet");
                            xw.WriteNS("h", "http://www.privevex.com");
                            xw.WriteAttributeString("format", 500);
                            xw.WriteAttributeString("has-extensions", false);
                            xw.WriteAttributeString("orig-format", (int)fromFormat);
                            d100.Encode(xw);
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                            xw.Close();
                        }
                        return ms.ToArray();
                    }
                }
            }
            // Only exact toFormat 100 is produced, while fromFormat matches the whole 500 family,
            // 500 to 599.
            if (fromFormat.IsOfDataFormat(500)
                && toFormat == 100)
            {
                var d100 = new RCDev100();
                using (var ms = new MemoryStream(publicData))
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("h", "http://www.privevex.com");
                    var rnode = doc.SelectSingleNode(NoahXmlReader.dataset_path, nsmgr);
                    // If the node is missing, the warning is logged and RCDev100.Decode receives
                    // null. The fields then stay as constructed, so the blob is encoded from
                    // BatteryType -32767 and all other fields null.
                    if (rnode == null)
                    {
                        log.WarnFormat("Bad XMLDocument in ConvertData for dataType {0}, {1} to {2}", dataType, fromFormat, toFormat);
                    }
                    d100.Decode(rnode, nsmgr);
                }
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BlobWriter(ms))
                    {
                        d100.Encode(bw);
                    }
                    return ms.ToArray();
                }
            }
            return null;
        }
    }
}
