/*
 * Holds one speech audiogram: a measurement-condition block followed by a curve of speech points.
 * It supports copying and two binary layouts, plus XML under a SpeechDL element. Each path handles
 * MeasCond first and then the points in index order, so reads line up with writes. The loops index
 * into Curve rather than adding to it, so they rely on the collection already holding its entries.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    public class TSpeechDLAudiogram : NoahObjectsCommon, ITSpeechAudiogram
    {
        public TMeasCond MeasCond { get; private set; }
        public NoahCollection<TSpeechPoint> Curve { get; private set; }

        public TSpeechDLAudiogram()
            : base()
        {
            MeasCond = new TMeasCond();
            // The loops run to Curve.Count, so the number of points held here sets the binary
            // record length.
            Curve = new NoahCollection<TSpeechPoint>(24);
        }

        public void Assign(TSpeechDLAudiogram src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TSpeechDLAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            // Uses this curve's count for the copy, so src.Curve must hold at least as many
            // points.
            for (int i = 0; i < Curve.Count; i++)
            {
                Curve[i].InternalAssign(src.Curve[i]);
            }
        }

        public override void Decode(BlobReader br)
        {
            MeasCond.Decode(br);
            for (int i = 0; i < Curve.Count; i++)
            {
                Curve[i].Decode(br);
            }
        }

        public override void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (int i = 0; i < Curve.Count; i++)
            {
                Curve[i].Encode(bw);
            }
        }

        public override void Decode100(BlobReader br)
        {
            MeasCond.Decode100(br);
            for (int i = 0; i < Curve.Count; i++)
            {
                Curve[i].Decode100(br);
            }
        }

        public override void Encode100(BlobWriter bw)
        {
            MeasCond.Encode100(bw);
            for (int i = 0; i < Curve.Count; i++)
            {
                Curve[i].Encode100(bw);
            }
        }

        public override bool Encode(NoahXmlWriter stream)
        {
            // The end element and EndBegin run in every case, keeping Begin and EndBegin paired.
            // The flag r goes to EndBegin and is returned.
            stream.Begin();
            stream.WriteStartElement("SpeechDL");
            bool r = MeasCond.Encode(stream);
            if (r)
            {
                bool encoded = false;
                // The element name is supplied here because TSpeechPoint.Encode writes only child
                // values. Decode looks for the same SpeechPoint name.
                Utils.ArrayEncode(Curve, stream, "SpeechPoint", ref encoded);
                r = encoded;
            }
            stream.WriteEndElement();
            stream.EndBegin(r);
            return r;
        }

        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;

            MeasCond.Decode(srcnode.SelectSingleNode("MeasCond", nsmgr), nsmgr);
            XmlNodeList list = srcnode.SelectNodes("SpeechPoint", nsmgr);
            if (list != null)
            {
                // The n-th SpeechPoint element decodes into Curve[n]. Unmatched points keep their
                // current values.
                int index = 0;
                foreach (XmlNode point in list)
                {
                    Curve[index++].Decode(point, nsmgr);
                }
            }
        }
    }
}
