/*
 * Holds one decay audiogram: a measurement-condition block followed by a curve of decay points. It
 * converts that data to and from two binary layouts and an XML form. Every path handles MeasCond
 * first and then the points in index order, which keeps reads aligned with writes. The loops index
 * into Curve and never add to it, so they depend on the collection already holding its entries.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// Internal object in Noah. Part of Noah audiogram.
    /// </summary>
    public class TDecayAudiogram : NoahObjectsCommon
    {
        public TMeasCond MeasCond { get; private set; }
        public NoahCollection<TDecayPoint> Curve { get; private set; }

        public TDecayAudiogram()
            : base()
        {
            MeasCond = new TMeasCond();
            // Every loop below runs to Curve.Count, so the number of points this collection holds
            // sets the length of each binary record in both directions.
            Curve = new NoahCollection<TDecayPoint>(50);
        }

        public void Assign(TDecayAudiogram src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TDecayAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            // The loop runs over this curve's count, so src.Curve must hold at least as many
            // points. Each point is copied field by field into the existing object.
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
            // The end element and EndBegin run even when nothing was encoded, so every Begin has
            // its matching EndBegin. The flag r is passed to EndBegin and also returned.
            stream.Begin();
            stream.WriteStartElement("DecayAudiogram");
            bool r = MeasCond.Encode(stream);
            // Points are written only if MeasCond encoded. After that, the result depends only on
            // whether ArrayEncode reports that a point was written.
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
            XmlNodeList list = srcnode.SelectNodes("DecayPoint", nsmgr);
            if (list != null)
            {
                // The n-th DecayPoint element fills Curve[n]. Points with no matching element keep
                // their previous values.
                int index = 0;
                foreach (XmlNode point in list)
                {
                    Curve[index++].Decode(point, nsmgr);
                }
            }
        }
    }
}
