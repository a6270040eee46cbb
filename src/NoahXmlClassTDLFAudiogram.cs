/*
 * Holds an audiogram of paired-frequency points with its measurement conditions and converts it
 * between two binary blob layouts and XML. TDLFAudiogram owns a TMeasCond and a set of 24
 * TDLFPoint slots. Every binary encode or decode call hands the same reader or writer first to
 * MeasCond and then to each slot in index order, so a blob is the conditions followed by one
 * six-Int16 record per slot. Each point marks an unset value with -32767. On the XML side such
 * values are skipped, intensities are scaled by tenths, and a bool result reports whether anything
 * was written.
 */
using System;
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// One curve point: two frequency and intensity pairs, a ModSize and a status, with each
    /// numeric value kept as a raw Int16 in which -32767 means not set.
    /// </summary>
    public class TDLFPoint : NoahObjectsCommon
    {
        private Int16 _Freq1;
        private Int16 _Intensity1;
        private Int16 _Freq2;
        private Int16 _Intensity2;
        private Int16 _ModSize;
        private TPointStatus _Status;

        public Int16 Freq1
        {
            get { return _Freq1; }
            set { _Freq1 = value; }
        }
        public Int16 Intensity1
        {
            get { return _Intensity1; }
            set { _Intensity1 = value; }
        }
        public Int16 Freq2
        {
            get { return _Freq2; }
            set { _Freq2 = value; }
        }
        public Int16 Intensity2
        {
            get { return _Intensity2; }
            set { _Intensity2 = value; }
        }
        public Int16 ModSize
        {
            get { return _ModSize; }
            set { _ModSize = value; }
        }
        public TPointStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// Sets every numeric field to the -32767 not-set marker and Status to Normal; the
        /// constructor calls this so a new point starts empty rather than at 0, which the XML
        /// Encode would treat differently.
        /// </summary>
        public void SetDefault()
        {
            _Freq1 = -32767;
            _Intensity1 = -32767;
            _Freq2 = -32767;
            _Intensity2 = -32767;
            _ModSize = -32767;
            _Status = TPointStatus.Normal;
        }

        public TDLFPoint()
        {
            SetDefault();
        }

        public void Assign(TDLFPoint src)
        {
            InternalAssign(src);
        }

        /// <summary>
        /// Copies all six fields by value from src, which must not be null.
        /// </summary>
        internal void InternalAssign(TDLFPoint src)
        {
            _Freq1 = src.Freq1;
            _Intensity1 = src.Intensity1;
            _Freq2 = src.Freq2;
            _Intensity2 = src.Intensity2;
            _ModSize = src.ModSize;
            _Status = src.Status;
        }

        /// <summary>
        /// The order Freq1, Intensity1, Freq2, Intensity2, ModSize, Status must match Encode
        /// exactly, or every later record in the blob is read shifted.
        /// </summary>
        public override void Decode(BlobReader br)
        {
            _Freq1 = br.ReadInt16();
            _Intensity1 = br.ReadInt16();
            _Freq2 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _ModSize = br.ReadInt16();
            Utils.TryParseEnum(br.ReadInt16(), out _Status);
        }

        public override void Encode(BlobWriter bw)
        {
            bw.Write(_Freq1);
            bw.Write(_Intensity1);
            bw.Write(_Freq2);
            bw.Write(_Intensity2);
            bw.Write(_ModSize);
            // Status goes out as a 16-bit value, so each record is always six Int16 values wide.
            bw.Write((Int16)_Status);
        }

        /// <summary>
        /// The 100 layout of a point is the same six-field record as the default layout.
        /// </summary>
        public override void Decode100(BlobReader br)
        {
            _Freq1 = br.ReadInt16();
            _Intensity1 = br.ReadInt16();
            _Freq2 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _ModSize = br.ReadInt16();
            Utils.TryParseEnum(br.ReadInt16(), out _Status);
        }

        public override void Encode100(BlobWriter bw)
        {
            bw.Write(_Freq1);
            bw.Write(_Intensity1);
            bw.Write(_Freq2);
            bw.Write(_Intensity2);
            bw.Write(_ModSize);
            bw.Write((Int16)_Status);
        }

        /// <summary>
        /// Returns true only when a Point element was written, which tells the calling collection
        /// code whether this point added anything.
        /// </summary>
        public override bool Encode(NoahXmlWriter stream)
        {
            //if no data then don't encode
            if (_Freq1 == 0 && _Intensity1 == 0 && _Freq2 == 0 && _Intensity2 == 0)
                return false;

            // A point without Freq1 writes nothing, even if other fields are set. The all-zero
            // test runs first, so Freq1 = 0 with Intensity1 = 300 still gets here and is written.
            if (_Freq1 != -32767)
            {
                stream.WriteStartElement("Point");
                if (_Freq1 != -32767)
                    stream.WriteElementString("Freq1", (int)_Freq1, false);
                // Intensities and ModSize are held in tenths, so a raw 455 is written as 45.5.
                if (_Intensity1 != -32767)
                    stream.WriteElementString("Intensity1", _Intensity1 / 10.0, 1);
                if (_Freq2 != -32767)
                    stream.WriteElementString("Freq2", (int)_Freq2, false);
                if (_Intensity2 != -32767)
                    stream.WriteElementString("Intensity2", _Intensity2 / 10.0, 1);
                if (_ModSize != -32767)
                    stream.WriteElementString("ModSize", _ModSize / 10.0, 1);
                // Status is written even when it is still the default Normal, as its enum name.
                stream.WriteElementString("Status", _Status.ToString(), false);
                stream.WriteEndElement();

                return true;
            }
            return false;
        }

        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;

            // Elements that are absent come back as -32767, the same marker SetDefault uses. The
            // 10 passed for intensities and ModSize corresponds to the division by 10.0 in Encode.
            _Freq1 = NoahXmlReader.getShortElement(srcnode, "Freq1", nsmgr, -32767, 1);
            _Intensity1 = NoahXmlReader.getShortElement(srcnode, "Intensity1", nsmgr, -32767, 10);
            _Freq2 = NoahXmlReader.getShortElement(srcnode, "Freq2", nsmgr, -32767, 1);
            _Intensity2 = NoahXmlReader.getShortElement(srcnode, "Intensity2", nsmgr, -32767, 10);
            _ModSize = NoahXmlReader.getShortElement(srcnode, "ModSize", nsmgr, -32767, 10);
            Utils.Try2Parse(_Status, NoahXmlReader.getElementData(srcnode, "Status", nsmgr), out _Status);
        }

        /// <summary>
        /// Compares on Freq1 only; a missing frequency on other puts this point first, equal
        /// frequencies return 0, and otherwise the lower frequency comes first.
        /// </summary>
        public int CompareTo(TDLFPoint other)
        {
            if (other._Freq1 == this._Freq1)
                return 0;
            if (other._Freq1 == -32767)
                return -1;
            // Reached only when the two frequencies differ and other has one. A missing Freq1 here
            // returns 1, so it sorts after any real frequency; otherwise 500 against 1000 gives a
            // negative value.
            return _Freq1 == -32767 ? 1 : _Freq1.CompareTo(other._Freq1);
        }
    }

    /// <summary>
    /// Curve is set once in the constructor, and its points are only changed in place by Assign and
    /// the Decode methods.
    /// </summary>
    public class TDLFAudiogram : NoahObjectsCommon
    {
        public TMeasCond MeasCond { get; private set; }
        public NoahCollection<TDLFPoint> Curve { get; private set; }
        public TDLFAudiogram()
        {
            MeasCond = new TMeasCond();
            // The binary loops run to Curve.Count, so the size given here fixes how many point
            // records each blob holds.
            Curve = new NoahCollection<TDLFPoint>(24);
        }

        public void Assign(TDLFAudiogram src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TDLFAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            // Copies by index, so src.Curve must have at least as many slots as this one.
            for (int i = 0; i < Curve.Count; i++)
                Curve[i].InternalAssign(src.Curve[i]);
        }

        public override void Decode(BlobReader br)
        {
            // The conditions come first in the blob, so MeasCond must be read before the points;
            // Encode writes them in the same order.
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
            stream.WriteStartElement("TDLFAudiogram");
            // If the conditions produce nothing, the curve is not encoded and the whole element
            // counts as empty.
            bool res = MeasCond.Encode(stream);
            if (res)
            {
                bool hasCurve = false;
                // hasCurve reports whether any point was written. No name is passed, and Decode
                // later selects the Point elements each point writes directly under the audiogram
                // node.
                Utils.ArrayEncode(Curve, stream, (string)null, ref hasCurve);
                res = hasCurve;
            }
            stream.WriteEndElement();
            // res is handed to EndBegin to close the Begin above, so the writer learns whether
            // this audiogram produced content.
            stream.EndBegin(res);
            return res;
        }

        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;
            MeasCond.Decode(srcnode.SelectSingleNode(TTMLNames.MeasCond, nsmgr), nsmgr);
            // Slots past the number of Point nodes are not touched and keep whatever values they
            // held before.
            XmlNodeList nodeList = srcnode.SelectNodes("Point", nsmgr);
            if (nodeList != null)
            {
                // Nodes fill slots in order; more than 24 Point nodes would index past the end.
                int i = 0; foreach (XmlNode node in nodeList)
                {
                    Curve[i++].Decode(node, nsmgr);
                }
            };
        }
    }
}
