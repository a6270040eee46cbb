/*
 * Converts hearing-instrument device data between a fixed-layout binary blob and the exchange XML,
 * in either direction. HearInstSelect.ConvertData checks the data type and picks the direction
 * from the format codes. It then runs one Decode on the source form of an HIDev100 and one Encode
 * to the target form. HIDev100 holds a type name, five short codes, ear-mold text, a serial
 * number, reserved bytes and trailing extension data. Its blob methods read and write these in one
 * fixed order, while its XML methods nest the device category and the battery type inside wrapper
 * elements.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using Privevex.Noah.ActionConverters.Utility;

namespace Privevex.Noah.ActionConverters.HearInstSelect
{
    public class HearInstSelect
    {
        /// <summary>
        /// Returns null when the format pair fits neither branch; only the source format goes
        /// through Utils.IsOfDataFormat, and the target must match exactly.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            // Only the main and CSM device data types are accepted; anything else throws before
            // the payload is read.
            if (dataType != (short)NoahDataType.DT_HEARINST_MAIN && dataType != (short)NoahDataType.DT_HEARINST_CSM)
            {
                // client error, ゴミデータが送られてきた
                throw new System.ArgumentOutOfRangeException(string.Format(LocalizeValues.SERI_INVALID_DATATYPE + "={0}", dataType));
            }

            if (Utils.IsOfDataFormat(fromFormat, (short)HearInstDataFormat.BLOB) && toFormat == (short)NoahXmlData.Format)
            {
                using (BlobReader reader = new BlobReader(new System.IO.MemoryStream(publicData)))
                {
                    HIDev100 hidev = new HIDev100();
                    hidev.Decode(reader);
                    using (MemoryStream outstream = new MemoryStream())
                    {
                        // データ交換XMLを作る
                        using (var writer = new NoahXmlWriter(outstream))
                        {
                            writer.WriteStartDocument();
                            // The root element gets the namespace, the XML format as major
                            // version, a bounced flag of false and the source format code. The
                            // device elements follow inside it.
                            writer.WriteStartElement(LocalizeValues.XML_NODEROOT);
                            writer.WriteNS(LocalizeValues.XML_NAMESPACE_ROOT, LocalizeValues.XML_NAMESPACE);
                            writer.WriteAttributeString(LocalizeValues.XML_MAJORVERSION, NoahXmlData.Format);
                            writer.WriteAttributeString(LocalizeValues.XML_BOUNCED, false);
                            writer.WriteAttributeString(LocalizeValues.XML_FROMFORMAT, fromFormat);

                            hidev.Encode(writer);

                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            writer.Close();
                        }
                        // MemoryStream.ToArray works even on a closed stream, so taking the bytes
                        // after the writer is disposed is unaffected by whether disposal closes
                        // outstream.
                        return outstream.ToArray();
                    }
                }
            }
            else if (Utils.IsOfDataFormat(fromFormat, (short)NoahXmlData.Format) && toFormat == (short)HearInstDataFormat.BLOB)
            {
                HIDev100 hidev = new HIDev100();
                using (var instream = new System.IO.MemoryStream(publicData))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(instream);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    // The XPath used next names the namespace through this prefix, so it must be
                    // registered before SelectSingleNode runs.
                    nsmgr.AddNamespace(LocalizeValues.XML_NAMESPACE_ROOT, LocalizeValues.XML_NAMESPACE);
                    System.Xml.XmlNode node = doc.SelectSingleNode(LocalizeValues.XML_PATH_HEARINSTRUMENT, nsmgr);
                    // A missing element only produces a warning. Decode then returns on null,
                    // leaving null strings and zero codes, and the blob is still encoded from
                    // those values.
                    if (node == null)
                    {
                        // データが見つからない
                        ActionLog.log.WarnFormat(LocalizeValues.SERI_ELEMENT_NOT_FOUND, dataType, fromFormat, toFormat);
                    }
                    hidev.Decode(node, nsmgr);
                }
                using (MemoryStream outstream = new MemoryStream())
                {
                    using (BlobWriter writer = new BlobWriter(outstream))
                    {
                        hidev.Encode(writer);
                    }
                    return outstream.ToArray();
                }
            }
            // 取り扱いなしの変換
            return null;
        }
    }

    public class HIDev100
    {
        internal void Decode(BlobReader br)
        {
            // The fields are read strictly in this order: a 41-byte type name, five short codes,
            // 61-byte ear-mold text, a 21-byte serial number and 11 reserved bytes. The blob
            // Encode writes the same sequence, so a field added or moved must change in both.
            this.TypeName = br.ReadStringBytes(41);
            this.DeviceCategory = br.ReadInt16();
            this.VentType = br.ReadInt16();
            this.EarMoldForm = br.ReadInt16();
            this.SoundCanalType = br.ReadInt16();
            this.BatteryType = br.ReadInt16();
            this.EarMoldText = br.ReadStringBytes(61);
            this.SerialNo = br.ReadStringBytes(21);
            this.Reserved = br.ReadBytes(11);
            // Bytes left after the reserved field are the extension data; none left gives null.
            long len = br.BaseStream.Length - br.BaseStream.Position;
            if (len > 0)
            {
                this.extensiondata = br.ReadBytes((int)len);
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
            // 型名
            this.TypeName = NoahXmlReader.getElementData(srcnode, LocalizeValues.XML_ELEMENT_TYPENAME, nsmgr);
            // シリアルナンバ
            this.SerialNo = NoahXmlReader.getElementData(srcnode, LocalizeValues.XML_ELEMENT_SERIALNO, nsmgr);
            // ベントタイプ
            this.VentType = NoahXmlReader.getShortElement(srcnode, LocalizeValues.XML_ELEMENT_VENTTYPE,
                nsmgr, 0, 1);
            // イヤーモールドフォーム
            this.EarMoldForm = NoahXmlReader.getShortElement(srcnode, LocalizeValues.XML_ELEMENT_EARMOLFORM,
                nsmgr, 0, 1);
            // イヤーモールドテキスト
            this.EarMoldText = NoahXmlReader.getElementData(srcnode, LocalizeValues.XML_ELEMENT_EARMOLDTEXT,
                nsmgr);
            //サウンドカナルタイプ
            this.SoundCanalType = NoahXmlReader.getShortElement(srcnode, LocalizeValues.XML_ELEMENT_SOUNDCANALTYPE,
                nsmgr, 0, 1);
            //バッテリータイプ
            if (srcnode.SelectSingleNode(LocalizeValues.XML_ELEMENT_DEVICEBATTERY, nsmgr) != null)
            {
                // The battery type is looked up inside its wrapper element, not directly under
                // srcnode; when the wrapper is absent the code is 0.
                this.BatteryType = NoahXmlReader.getShortElement(srcnode.SelectSingleNode(LocalizeValues.XML_ELEMENT_DEVICEBATTERY, nsmgr), LocalizeValues.XML_ELEMENT_BATTERYTYPE, nsmgr, 0, 1);
            }
            else
            {
                this.BatteryType = 0;
            }
            // デバイスカテゴリ
            if (srcnode.SelectSingleNode(LocalizeValues.XML_ELEMENT_CATEGORY, nsmgr) != null)
            {
                // Like the battery type, the device category lives inside its own wrapper element
                // and falls back to 0 when that wrapper is missing.
                this.DeviceCategory = NoahXmlReader.getShortElement(
                    srcnode.SelectSingleNode(LocalizeValues.XML_ELEMENT_CATEGORY, nsmgr), LocalizeValues.XML_ELEMENT_DEVICECATEGORY, nsmgr, 0, 1);
            }
            else
            {
                this.DeviceCategory = 0;
            }
            // Reserved
            this.Reserved = NoahXmlReader.GetBlobData(srcnode, LocalizeValues.XML_ELEMENT_RESERVED, nsmgr);
            // Extensiondata
            this.extensiondata = NoahXmlReader.GetBlobData(srcnode, LocalizeValues.XML_ELEMENT_EXTENSIONDATA, nsmgr);
        }

        internal void Encode(BlobWriter bw)
        {
            // The blob Encode keeps the same order and field widths as the blob Decode. The
            // extension bytes go last with no length, which is why Decode takes them as the rest
            // of the stream.
            bw.WriteStringBytes(this.TypeName, 41);
            bw.Write(this.DeviceCategory);
            bw.Write(this.VentType);
            bw.Write(this.EarMoldForm);
            bw.Write(this.SoundCanalType);
            bw.Write(this.BatteryType);
            bw.WriteStringBytes(this.EarMoldText, 61);
            bw.WriteStringBytes(this.SerialNo, 21);
            bw.WriteBytes(this.Reserved, 11);
            if (this.extensiondata != null)
            {
                bw.Write(this.extensiondata);
            }
        }

        /// <summary>
        /// The short codes are written as integers, and the category and battery type each get a
        /// wrapper element, matching where the XML Decode looks for them. Reserved and extension
        /// data are written only when non-empty, and the result is always true.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            // 型名
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_TYPENAME, this.TypeName, false);
            // デバイスカテゴリ
            stream.WriteStartElement(LocalizeValues.XML_ELEMENT_CATEGORY);
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_DEVICECATEGORY, (int)this.DeviceCategory, true);
            stream.WriteEndElement();
            // シリアルナンバ
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_SERIALNO, this.SerialNo, false);
            // ベントタイプ
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_VENTTYPE, (int)this.VentType, true);
            // イヤーモールドフォーム
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_EARMOLFORM, (int)this.EarMoldForm, true);
            // イヤーモールドテキスト
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_EARMOLDTEXT, this.EarMoldText, false);
            //サウンドカナルタイプ
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_SOUNDCANALTYPE, (int)this.SoundCanalType, true);
            //バッテリータイプ
            stream.WriteStartElement(LocalizeValues.XML_ELEMENT_DEVICEBATTERY);
            stream.WriteElementString(LocalizeValues.XML_ELEMENT_BATTERYTYPE, (int)this.BatteryType, true);
            stream.WriteEndElement();

            // Null or empty reserved and extension arrays are left out of the XML entirely rather
            // than written as empty elements.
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

        // 型名
        public string TypeName;
        // 機器カテゴリ
        public short DeviceCategory;
        // イヤーベントタイプ
        public short VentType;
        // イヤーモールドの形状
        public short EarMoldForm;
        // 耳道の形
        public short SoundCanalType;
        // バッテリー型番
        public short BatteryType;
        // イヤーモールドテキスト
        public string EarMoldText;
        // シリアルナンバー
        public string SerialNo;
        // 予備
        public byte[] Reserved;
        // 拡張データ
        public byte[] extensiondata;
    }
}
