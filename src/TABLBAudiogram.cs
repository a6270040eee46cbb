/*
 * Holds an audiogram of measurement conditions plus 192 TTonePoint slots and converts it between
 * binary blobs and XML. Each encode or decode passes the same reader or writer to MeasCond first
 * and then to every slot in index order. XML output returns true only when the conditions and at
 * least one point were written.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    public class TABLBAudiogram : NoahObjectsCommon
    {
        public TMeasCond MeasCond { get; private set; }
        public NoahCollection<TTonePoint> Curve { get; private set; }

        public TABLBAudiogram()
        {
            MeasCond = new TMeasCond();
            Curve = new NoahCollection<TTonePoint>(192);
        }

        public void Assign(TABLBAudiogram src)
        {
            InternalAssign(src);
        }

        /// <summary>
        /// Copies by index, so src.Curve must have at least 192 slots.
        /// </summary>
        internal void InternalAssign(TABLBAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            for (int i = 0; i < Curve.Count; i++)
                Curve[i].InternalAssign(src.Curve[i]);
        }

        public override void Decode(BlobReader br)
        {
            MeasCond.Decode(br);
            for (int i = 0; i < Curve.Count; i++)
                Curve[i].Decode(br);
        }

        public override void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (int i = 0; i < Curve.Count; i++)
                Curve[i].Encode(bw);
        }

        public override void Decode100(BlobReader br)
        {
            MeasCond.Decode100(br);
            for (int i = 0; i < Curve.Count; i++)
                Curve[i].Decode100(br);
        }

        public override void Encode100(BlobWriter bw)
        {
            MeasCond.Encode100(bw);
            for (int i = 0; i < Curve.Count; i++)
                Curve[i].Encode100(bw);
        }

        public override bool Encode(NoahXmlWriter stream)
        {
            stream.Begin();
            stream.WriteStartElement("TABLBAudiogram");
            bool res = MeasCond.Encode(stream);
            if (res)
            {
                bool hasCurve = false;
                // Points are written under the name Curve, the same name Decode selects, so output
                // written here can be read back.
                Utils.ArrayEncode(Curve, stream, "Curve", ref hasCurve);
                res = hasCurve;
            }
            stream.WriteEndElement();
            stream.EndBegin(res);
            return res;
        }

        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;
            MeasCond.Decode(srcnode.SelectSingleNode(TTMLNames.MeasCond, nsmgr), nsmgr);
            XmlNodeList nodeList = srcnode.SelectNodes("Curve", nsmgr);
            if (nodeList != null)
            {
                int i = 0; foreach (XmlNode node in nodeList)
                {
                    // Nodes fill slots from index 0 in document order. At most 192 fit, and slots
                    // beyond the node count keep their earlier values.
                    Curve[i++].Decode(node, nsmgr);
                }
            };
        }
    }
}
