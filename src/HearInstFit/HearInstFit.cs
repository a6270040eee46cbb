/*
 * Converts a hearing-instrument fit record between a fixed-layout binary blob and the exchange
 * XML, in either direction. HearInstFit.ConvertData picks the direction from the format codes and
 * runs one Decode on the source form of an HIFit100, then one Encode to the target form. The blob
 * holds a 9-byte date text field, 11 reserved bytes and then any remaining bytes as extension
 * data.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Privevex.Noah.ActionConverters.Utility;

namespace Privevex.Noah.ActionConverters.HearInstFit
{
    public class HearInstFit
    {
        /// <summary>
        /// Returns the converted bytes, or null when the format pair fits neither branch. The
        /// source format is tested through Utils.IsOfDataFormat, while the target format must equal
        /// the expected code exactly.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            // Only the main and CSM fit data types pass; any other value throws before the payload
            // is touched.
            if (dataType != (short)NoahDataType.DT_HEARINST_FIT_MAIN && dataType != (short)NoahDataType.DT_HEARINST_FIT_CSM)
            {
                // client error, ゴミデータが送られてきた
                throw new System.ArgumentOutOfRangeException(string.Format(LocalizeValues.SERI_INVALID_DATATYPE + "={0}", dataType));
            }
            if (Utils.IsOfDataFormat(fromFormat, (short)HearInstDataFormat.BLOB) && toFormat == (short)NoahXmlData.Format)
            {
                using (var reader = new BlobReader(new System.IO.MemoryStream(publicData)))
                {
                    HIFit100 hifit = new HIFit100();
                    hifit.Decode(reader);
                    using (MemoryStream outstream = new MemoryStream())
                    {
                        using (var writer = new NoahXmlWriter(outstream))
                        {
                            // データ交換XMLを作る
                            writer.WriteStartDocument();
                            // The root element carries the namespace declaration, the XML format
                            // as major version, a bounced flag of false and the source format
                            // code. The record's elements are then written inside it before it is
                            // closed.
                            writer.WriteStartElement(LocalizeValues.XML_NODEROOT);
                            writer.WriteNS(LocalizeValues.XML_NAMESPACE_ROOT, LocalizeValues.XML_NAMESPACE);
                            writer.WriteAttributeString(LocalizeValues.XML_MAJORVERSION, NoahXmlData.Format);
                            writer.WriteAttributeString(LocalizeValues.XML_BOUNCED, false);
                            writer.WriteAttributeString(LocalizeValues.XML_FROMFORMAT, fromFormat);

                            hifit.Encode(writer);

                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            writer.Close();
                        }
                        // MemoryStream.ToArray still returns the contents after the stream is
                        // closed. So reading the bytes after the writer's using block works
                        // whether or not disposing the writer closes outstream.
                        return outstream.ToArray();
                    }
                }
            }
            else if (Utils.IsOfDataFormat(fromFormat, (short)NoahXmlData.Format) && toFormat == (short)HearInstDataFormat.BLOB)
            {
                HIFit100 hifit = new HIFit100();
                using (var instream = new System.IO.MemoryStream(publicData))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(instream);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace(LocalizeValues.XML_NAMESPACE_ROOT, LocalizeValues.XML_NAMESPACE);
                    System.Xml.XmlNode node = doc.SelectSingleNode(LocalizeValues.XML_PATH_HEARINSTRUMENTFIT, nsmgr);
                    // A missing element is only logged. Decode then returns at once on null, so
                    // the blob is still built from the defaults of a new HIFit100.
                    if (node == null)
                    {
                        // データが見つからない
                        ActionLog.log.WarnFormat(LocalizeValues.SERI_ELEMENT_NOT_FOUND, dataType, fromFormat, toFormat);
                    }
                    hifit.Decode(node , nsmgr);
                }
                using (var outstream = new MemoryStream())
                {
                    using (BlobWriter writer = new BlobWriter(outstream))
                    {
                        hifit.Encode(writer);
                    }
                    return outstream.ToArray();
                }
            }
            // 取り扱いなしの変換
            return null;
        }
    }

    public class HIFit100
    {
        internal void Decode(BlobReader br)
        {
            // A field of at least 8 characters is split as four year digits, two month digits and
            // two day digits. A shorter one, such as an empty field, becomes DateTime.MinValue.
            // Non-digit text makes Int16.Parse throw, and an impossible month or day makes the
            // DateTime constructor throw.
            string reserve9 = br.ReadStringBytes(9);
            if (reserve9.Length < 8)
            {
                this.DateOfAudiogram = System.DateTime.MinValue;
            }
            else
            {
                this.DateOfAudiogram = new System.DateTime(Int16.Parse(reserve9.Substring(0, 4)), Int16.Parse( reserve9.Substring(4, 2)), Int16.Parse( reserve9.Substring(6, 2)));
            }
            this.Reserved = br.ReadBytes(11);
            // Whatever follows the reserved bytes, up to the end of the stream, is kept as
            // extension data. Input that ends right after them leaves it null.
            long extlen = br.BaseStream.Length - br.BaseStream.Position;
            if (0 < extlen)
            {
                this.extensiondata = br.ReadBytes((int)extlen);
            }
            else
            {
                this.extensiondata = null;
            }
        }

        internal void Decode(System.Xml.XmlNode srcnode, System.Xml.XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
            {
                return;
            }
            // 検査日
            this.DateOfAudiogram = NoahXmlReader.getDateElement(srcnode, LocalizeValues.XML_ELEMENT_DATEOFAUDIOGRAM, nsmgr);
            // Reserved
            this.Reserved = NoahXmlReader.GetBlobData(srcnode, LocalizeValues.XML_ELEMENT_RESERVED, nsmgr);
            // Extensiondata
            this.extensiondata = NoahXmlReader.GetBlobData(srcnode, LocalizeValues.XML_ELEMENT_EXTENSIONDATA, nsmgr);
        }

        internal void Encode(BlobWriter bw)
        {
            string reserve9;
            // MinValue means no date and is written as an empty field, which the blob Decode turns
            // back into MinValue. Any other date becomes eight digits: the year padded to four,
            // and the month and day to two.
            if (this.DateOfAudiogram == System.DateTime.MinValue)
            {
                reserve9 = "";
            }
            else
            {
                reserve9 = this.DateOfAudiogram.Year.ToString("0000") + this.DateOfAudiogram.Month.ToString("00") + this.DateOfAudiogram.Day.ToString("00");
            }
            bw.WriteStringBytes(reserve9, 9);
            bw.WriteBytes(this.Reserved, 11);
            if (this.extensiondata != null)
            {
                // The extension bytes are appended with no length, which is why the blob Decode
                // takes them as everything left in the stream.
                bw.Write(this.extensiondata);
            }
        }

        /// <summary>
        /// The date element is always written; Reserved and extension data appear only when
        /// non-empty, and the result is always true.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            // 検査日
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_DATEOFAUDIOGRAM, this.DateOfAudiogram,
                false, false);
            if (this.Reserved != null && this.Reserved.Length > 0)
            {
                // Reserved
                stream.WriteBase64Element(LocalizeValues.XML_ELEMENT_RESERVED, this.Reserved);
            }
            if (this.extensiondata != null && this.extensiondata.Length > 0)
            {
                // Extensiondata
                stream.WriteBase64Element(LocalizeValues.XML_ELEMENT_EXTENSIONDATA, this.extensiondata);
            }
            return true;
        }

        /// <summary>
        /// Starts with the MinValue no-date value, which the blob Encode writes as an empty date
        /// field.
        /// </summary>
        public HIFit100()
        {
            this.DateOfAudiogram = System.DateTime.MinValue;
        }

        // 測定日付
        public System.DateTime DateOfAudiogram;
        // 予備
        public byte[] Reserved;
        public string Reserved2;
        // 拡張データ
        public byte[] extensiondata;
    }
}
