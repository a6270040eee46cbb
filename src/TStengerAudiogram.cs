/*
 * Holds an audiogram of measurement conditions plus 24 TTonePoint slots and converts it between
 * binary blobs and XML. Encode and decode give the same reader or writer to MeasCond first and
 * then to each slot in index order. XML output is true only when the conditions and at least one
 * point produced content.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    public class TStengerAudiogram : NoahObjectsCommon
    {
        public TMeasCond MeasCond { get; private set; }
        public NoahCollection<TTonePoint> Curve { get; private set; }
        public TStengerAudiogram()
        {
            MeasCond = new TMeasCond();
            Curve = new NoahCollection<TTonePoint>(24);
        }

        public void Assign(TStengerAudiogram src)
        {
            InternalAssign(src);
        }

        /// <summary>
        /// Copies by index; src.Curve must have at least 24 slots.
        /// </summary>
        internal void InternalAssign(TStengerAudiogram src)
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
            stream.WriteStartElement("TStengerAudiogram");
            bool res = MeasCond.Encode(stream);
            if (res)
            {
                bool hasCurve = false;
                // Points are written under the name Curve, which is the name Decode selects, so a
                // round trip through XML lines up.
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
                    // Nodes fill slots from index 0 in document order. No more than 24 fit, and
                    // slots past the node count are left unchanged.
                    Curve[i++].Decode(node, nsmgr);
                }
            };
        }
    }
}
