/*
 * Holds one record of TypeName, SerialNo, BatteryType, Reserved and optional trailing extension
 * bytes, and moves it between a fixed-order binary blob (BlobReader and BlobWriter) and XML
 * elements (NoahXmlReader and NoahXmlWriter). RemoteControlSelect.ConvertData decodes from one
 * side and encodes to the other, so each Decode pairs with the Encode of the same form, using the
 * same field order.
 */
using System.Xml;
namespace Privevex.Noah.ActionConverters.RemoteControlSelect
{
    public class RCDev100
    {
        /// <summary>
        /// Starts at -32767 and keeps that value when XML decoding finds no srcnode or no
        /// BatteryType element.
        /// </summary>
        public short BatteryType = -32767;
        public byte[] extensiondata;

        public byte[] Reserved;            //予備エリア   /データ格納専用ソフト関連情報
        public string SerialNo;            //機体コード(ﾒｰｶ\機種名に対して一意のもの)

        public string TypeName;            //機種名

        /// <summary>
        /// Reads fields in the fixed order TypeName, SerialNo, BatteryType, Reserved, with widths
        /// 41, 21 and 11 passed in. Any bytes still left in the stream become extensiondata;
        /// otherwise it is set to null.
        /// </summary>
        internal void Decode(BlobReader br)
        {
            TypeName = br.ReadStringBytes(41);
            SerialNo = br.ReadStringBytes(21);
            BatteryType = br.ReadInt16();
            Reserved = br.ReadBytes(11);
            long len = br.BaseStream.Length - br.BaseStream.Position;
            if (len > 0)
            {
                extensiondata = br.ReadBytes((int) len);
            }
            else extensiondata = null;
        }

        /// <summary>
        /// A null srcnode leaves every field unchanged.
        /// </summary>
        internal void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode != null)
            {
                TypeName = NoahXmlReader.getElementData(srcnode, "TypeName", nsmgr);
                SerialNo = NoahXmlReader.getElementData(srcnode, "SerialNo", nsmgr);
                var bn = srcnode.SelectSingleNode("BatteryType", nsmgr);
                if (bn != null)
                {
                    BatteryType = NoahXmlReader.getShortElement(bn, "Value", nsmgr, 0, 1);
                }
                Reserved = NoahXmlReader.GetBlobData(srcnode, "Reserved", nsmgr);
                extensiondata = NoahXmlReader.GetBlobData(srcnode, "extensiondata", nsmgr);
            }
        }

        internal void Encode(BlobWriter bw)
        {
            {
                bw.WriteStringBytes(TypeName, 41);
                bw.WriteStringBytes(SerialNo, 21);
                bw.Write(BatteryType);
                bw.WriteBytes(Reserved, 11);
                // Extension bytes are appended raw after the fixed fields, which is where the
                // binary Decode picks them up again.
                if (extensiondata != null)
                {
                    bw.Write(extensiondata);
                }
            }
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            stream.WriteElementString("TypeName", TypeName, false);
            stream.WriteElementString("SerialNo", SerialNo, false);
            stream.WriteStartElement("BatteryType");
            stream.WriteElementString("Value", (int)BatteryType, true);
            stream.WriteEndElement();
            // Reserved and extensiondata are written only when non-empty, so an empty array and
            // null give the same XML.
            if (Reserved != null && Reserved.Length > 0) stream.WriteBase64Element("Reserved", Reserved);
            if (extensiondata != null && extensiondata.Length > 0) stream.WriteBase64Element("extensiondata", extensiondata);
            return true;
        }
    };


}
