/*
 * Converts data blobs between numbered format families for two kinds of record, with one class per
 * kind, each exposing a static ConvertData that picks a branch from the pair (fromFormat,
 * toFormat). Family membership comes from Utils.IsOfDataFormat, so a fromFormat of 150 is handled
 * as family 100. For binary families 100 and 200, BlobReader reads the blob into a record object,
 * which then writes itself inside a DataSet root through NoahXmlWriter to make format 500 XML. The
 * reverse path loads the XML into an XmlDocument, finds the dataset node, and has the record write
 * binary through BlobWriter. Rem also routes to and from format 502 through ConvertRem500To502 and
 * ConvertRem502To500, with format 500 as the middle step, and every pair without a branch yields
 * null.
 */
using System;
using System.IO;
using System.Xml;
using Privevex.Noah.ActionConverters.RemHit.RemHit100;
using Privevex.Noah.ActionConverters.RemHit.RemHit200;
using Privevex.Noah.ActionConverters.Utility;
using NoahActionConverters.RemHit;
using log4net;

namespace Privevex.Noah.ActionConverters.RemHit
{
    /// <summary>
    /// Accepts only dataType 5 or 6, and uses HitData200 for both binary families, so input from
    /// family 100 and family 200 decodes the same way.
    /// </summary>
    public class Hit
    {
        /// <summary>
        /// Used only to warn when the dataset node is missing from incoming XML.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Hit));

        /// <summary>
        /// Checks run in order and the first matching branch returns. The dataType check comes
        /// first, so a wrong dataType throws even when publicData is null or empty; after that,
        /// null or empty data returns null before any format is looked at. toFormat is compared by
        /// exact code and fromFormat by family: 150 to 200 matches the copy branch, while 150 to
        /// 250 matches nothing and returns null.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            if (dataType != 5 &&
                dataType != 6)
            {
                throw new ArgumentOutOfRangeException(String.Format("dataType expected to be 5 or 6 but was {0}",
                                                                    dataType));
            }
            if (publicData == null || publicData.Length == 0)
            {
                return null;
            }
            // Between families 100 and 200 the bytes are not reinterpreted. The caller gets a copy
            // from Clone, so changing the result leaves publicData untouched.
            if (fromFormat.IsOfDataFormat(100) && toFormat == 200)
            {
                return (byte[]) publicData.Clone();
            }
            if (fromFormat.IsOfDataFormat(200) && toFormat == 100)
            {
                return (byte[]) publicData.Clone();
            }

            // Both binary families decode through HitData200. The DataSet root gets the h
            // namespace, format 500, has-extensions false and orig-format set to the full
            // fromFormat, so 130 is written as orig-format 130, not 100; the record's own elements
            // follow inside the root.
            if ((fromFormat.IsOfDataFormat(100) || fromFormat.IsOfDataFormat(200)) && toFormat == 500)
            {
                using (var br = new BlobReader(new MemoryStream(publicData)))
                {
                    var d200 = new HitData200();
                    d200.Decode(br);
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
                            d200.Encode(xw);
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                            // ms.ToArray runs only after the writer is closed and disposed, and
                            // MemoryStream.ToArray still returns the contents even if that also
                            // closed ms.
                            xw.Close();
                        }
                        return ms.ToArray();
                    }
                }
            }
            // Only exact toFormat 100 and 200 are produced from XML. Both go through HitData200,
            // so this branch and the next one write the same bytes for the same document.
            if (fromFormat.IsOfDataFormat(500) && toFormat == 100)
            {
                var d200 = new HitData200();
                using (var ms = new MemoryStream(publicData))
                {
                    var doc = new XmlDocument();
                    // With XmlResolver set to null, Load does not resolve external DTDs or
                    // entities that the document refers to.
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("h", "http://www.privevex.com");
                    // nsmgr carries the h prefix into the XPath evaluation of
                    // NoahXmlReader.dataset_path; SelectSingleNode returns null when nothing
                    // matches.
                    var rnode = doc.SelectSingleNode(NoahXmlReader.dataset_path, nsmgr);
                    // A missing node is only logged; decoding still goes ahead with the null node
                    // and nsmgr.
                    if (rnode == null)
                    {
                        log.WarnFormat("Bad XMLDocument in ConvertData for dataType {0}, {1} to {2}", dataType, fromFormat,
                                       toFormat);
                    }
                    d200.Decode(rnode, nsmgr);
                }
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BlobWriter(ms))
                    {
                        // The BlobWriter's using block ends before ms.ToArray, so the copy is
                        // taken after the writer is disposed.
                        d200.Encode(bw);
                    }
                    return ms.ToArray();
                }
            }
            if (fromFormat.IsOfDataFormat(500) && toFormat == 200)
            {
                var d200 = new HitData200();
                using (var ms = new MemoryStream(publicData))
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("h", "http://www.privevex.com");
                    var rnode = doc.SelectSingleNode(NoahXmlReader.dataset_path, nsmgr);
                    if (rnode == null)
                    {
                        log.WarnFormat("Bad XMLDocument in ConvertData for dataType {0}, {1} to {2}", dataType, fromFormat,
                                       toFormat);
                    }
                    d200.Decode(rnode, nsmgr);
                }
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BlobWriter(ms))
                    {
                        d200.Encode(bw);
                    }
                    return ms.ToArray();
                }
            }
            // Reached for any pair without a branch, for example 500 to 300 or 100 to 100.
            return null;
        }
    }

    /// <summary>
    /// Accepts dataType 3 or 4. Unlike Hit, it keeps the binary families apart, decoding 100 with
    /// RemData100 and 200 with RemData200, and it adds format 502.
    /// </summary>
    public class Rem
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Rem));

        /// <summary>
        /// Branches are tried in order and the first match returns. The dataType check comes before
        /// the null-or-empty check, which returns null before any format test.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            if (dataType != 3 &&
                dataType != 4)
            {
                throw new ArgumentOutOfRangeException(String.Format("dataType expected to be 3 or 4 but was {0}",
                                                                    dataType));
            }
            if (publicData == null || publicData.Length == 0)
            {
                return null;
            }
            // As in Hit, an exchange between 100 and 200 is a plain array copy; neither RemData100
            // nor RemData200 decodes it.
            if (fromFormat.IsOfDataFormat(100) && toFormat == 200)
            {
                return (byte[]) publicData.Clone();
            }
            if (fromFormat.IsOfDataFormat(200) && toFormat == 100)
            {
                return (byte[]) publicData.Clone();
            }
            // Family 100 decodes through RemData100 here, and family 200 through RemData200 in the
            // next branch. Both write the same DataSet root, with orig-format set to the full
            // fromFormat.
            if (fromFormat.IsOfDataFormat(100) && toFormat == 500)
            {
                using (var br = new BlobReader(new MemoryStream(publicData)))
                {
                    var d100 = new RemData100();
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
            if (fromFormat.IsOfDataFormat(200) && toFormat == 500)
            {
                using (var br = new BlobReader(new MemoryStream(publicData)))
                {
                    var d200 = new RemData200();
                    d200.Decode(br);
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
                            d200.Encode(xw);
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                            xw.Close();
                        }
                        return ms.ToArray();
                    }
                }
            }
            // toFormat picks the record class: exact 100 decodes the XML into RemData100, exact
            // 200 (next branch) decodes it into RemData200, and each writes its own binary layout.
            if (fromFormat.IsOfDataFormat(500) && toFormat == 100)
            {
                var d100 = new RemData100();
                using (var ms = new MemoryStream(publicData))
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("h", "http://www.privevex.com");
                    var rnode = doc.SelectSingleNode(NoahXmlReader.dataset_path, nsmgr);
                    // As in Hit, a missing dataset node is logged and decoding still runs with a
                    // null node.
                    if (rnode == null)
                    {
                        log.WarnFormat("Bad XMLDocument in ConvertData for dataType {0}, {1} to {2}", dataType, fromFormat,
                                       toFormat);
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
            if (fromFormat.IsOfDataFormat(500) && toFormat == 200)
            {
                var d200 = new RemData200();
                using (var ms = new MemoryStream(publicData))
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("h", "http://www.privevex.com");
                    var rnode = doc.SelectSingleNode(NoahXmlReader.dataset_path, nsmgr);
                    if (rnode == null)
                    {
                        log.WarnFormat("Bad XMLDocument in ConvertData for dataType {0}, {1} to {2}", dataType, fromFormat,
                                       toFormat);
                    }
                    d200.Decode(rnode, nsmgr);
                }
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BlobWriter(ms))
                    {
                        d200.Encode(bw);
                    }
                    return ms.ToArray();
                }
            }
            // Any fromFormat below 500, including 0 or negative codes, takes the legacy path, and
            // exactly 500 goes straight in. A fromFormat of 501 to 599 matches neither and, since
            // toFormat is not 500, ends at the final null.
            if (toFormat == 502)
            {
                var converter = new ConvertRem500To502();
                // Legacy input is first turned into format 500 XML by ConvertLegacyTo500, and that
                // XML is what the 502 converter receives.
                if (fromFormat < 500) return converter.Convert(ConvertLegacyTo500(fromFormat, publicData));
                if (fromFormat == 500) return converter.Convert(publicData);
            }
            // Family 502 here means codes 502 to 601, since IsOfDataFormat adds 99 to the base. So
            // 550 or 600 to 500 goes to ConvertRem502To500, while 500 to 500 returns null.
            if (fromFormat.IsOfDataFormat(502) && toFormat == 500)
            {
                var converter = new ConvertRem502To500();
                return converter.Convert(publicData);
            }
            return null;
        }

        /// <summary>
        /// Matches fromFormat exactly rather than by family, so 150 or 250 returns null. The XML it
        /// builds matches the 100 to 500 and 200 to 500 branches of ConvertData, with orig-format
        /// 100 or 200.
        /// </summary>
        private static byte[] ConvertLegacyTo500(int fromFormat, byte[] publicData)
        {
            if (fromFormat == 100)
            {
                using (var br = new BlobReader(new MemoryStream(publicData)))
                {
                    var d100 = new RemData100();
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
                            xw.WriteAttributeString("orig-format", fromFormat);
                            d100.Encode(xw);
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                            xw.Close();
                        }
                        return ms.ToArray();
                    }
                }
            }
            else if (fromFormat == 200)
            {
                using (var br = new BlobReader(new MemoryStream(publicData)))
                {
                    var d200 = new RemData200();
                    d200.Decode(br);
                    using (var ms = new MemoryStream())
                    {
                        using (NoahXmlWriter xw = new NoahXmlWriter(ms))
                        {
                            xw.WriteStartDocument();
                            xw.WriteStartElement("DataSet");
                            xw.WriteNS("h", "http://www.privevex.com");
                            xw.WriteAttributeString("format", 500);
                            xw.WriteAttributeString("has-extensions", false);
                            xw.WriteAttributeString("orig-format", fromFormat);
                            d200.Encode(xw);
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                            xw.Close();
                        }
                        return ms.ToArray();
                    }
                }
            }
            return null;
        }
    }
}
