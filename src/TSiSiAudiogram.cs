/*
 * Holds one SISI audiogram: a measurement-condition block followed by a curve of SISI points. It
 * copies and serializes that data in two binary layouts and in XML. Each path processes MeasCond
 * before the points, in index order, and writing and reading must keep that order. The loops
 * assume Curve already holds its entries, because they index into it rather than adding to it.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// Internal object in Noah. Part of Noah audiogram.
    /// </summary>
    public class TSiSiAudiogram : NoahObjectsCommon
    {
        public TMeasCond MeasCond { get; private set; }
        public NoahCollection<TSiSiPoint> Curve { get; private set; }

        public TSiSiAudiogram()
            : base()
        {
            MeasCond = new TMeasCond();
            // The loops below run to Curve.Count, so the number of points held here fixes how many
            // the binary record contains.
            Curve = new NoahCollection<TSiSiPoint>(24);
        }

        public void Assign(TSiSiAudiogram src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TSiSiAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            // Copies into the existing points using this curve's count, so src.Curve needs at
            // least that many entries.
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
            // The end element and EndBegin are written whether or not anything was encoded, which
            // keeps each Begin matched. EndBegin receives the same r that is returned.
            stream.Begin();
            stream.WriteStartElement("SiSiAudiogram");
            bool r = MeasCond.Encode(stream);
            // The curve is attempted only after MeasCond succeeds. The final result is then
            // whatever ArrayEncode reports through encoded.
            if (r)
            {
                bool encoded = false;
                Utils.ArrayEncode(Curve, stream, null, ref encoded);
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
            XmlNodeList list = srcnode.SelectNodes("SiSiPoint", nsmgr);
            if (list != null)
            {
                // The n-th SiSiPoint element decodes into Curve[n]. Points without a matching
                // element keep their current values.
                int index = 0;
                foreach (XmlNode point in list)
                {
                    Curve[index++].Decode(point, nsmgr);
                }
            }
        }
    }
}
