/*
 * Holds one SISI measurement point as seven 16-bit fields, where -32767 marks a field as
 * undefined. The binary paths read and write all seven fields in one fixed order. The XML paths
 * scale intensities and ModSize by 10 and leave frequencies and counts unscaled. NOFIncrements is
 * written under the XML name NOFReversals and read back from that same name. CompareTo orders
 * points by Freq1.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    public class TSiSiPoint : NoahObjectsCommon
    {
        /// <summary>
        /// Every field uses -32767 as the marker for no value. SetDefault sets that marker, and the
        /// XML writer and CompareTo both check for it.
        /// </summary>
        private short _Freq1;
        private short _Intensity1;
        private short _Freq2;
        private short _Intensity2;
        private short _ModSize;
        private short _NOFHits;
        private short _NOFIncrements;

        public short Freq1
        {
            get { return _Freq1; }
            set { _Freq1 = value; }
        }

        public short Intensity1
        {
            get { return _Intensity1; }
            set { _Intensity1 = value; }
        }

        public short Freq2
        {
            get { return _Freq2; }
            set { _Freq2 = value; }
        }

        public short Intensity2
        {
            get { return _Intensity2; }
            set { _Intensity2 = value; }
        }

        public short ModSize
        {
            get { return _ModSize; }
            set { _ModSize = value; }
        }

        public short NOFHits
        {
            get { return _NOFHits; }
            set { _NOFHits = value; }
        }

        public short NOFIncrements
        {
            get { return _NOFIncrements; }
            set { _NOFIncrements = value; }
        }

        /// <summary>
        /// The constructor calls this, so each new point starts fully undefined and produces no XML
        /// until Freq1 is assigned.
        /// </summary>
        public void SetDefault()
        {
            _Freq1 = -32767;
            _Intensity1 = -32767;
            _Freq2 = -32767;
            _Intensity2 = -32767;
            _ModSize = -32767;
            _NOFHits = -32767;
            _NOFIncrements = -32767;
        }

        public TSiSiPoint()
            : base()
        {
            SetDefault();
        }

        public void Assign(TSiSiPoint src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TSiSiPoint src)
        {
            _Freq1 = src.Freq1;
            _Intensity1 = src.Intensity1;
            _Freq2 = src.Freq2;
            _Intensity2 = src.Intensity2;
            _ModSize = src.ModSize;
            _NOFHits = src.NOFHits;
            _NOFIncrements = src.NOFIncrements;
        }

        /// <summary>
        /// The field order must match Encode exactly. Each point consumes seven Int16 values, and
        /// the audiogram reads its points consecutively.
        /// </summary>
        public override void Decode(BlobReader br)
        {
            _Freq1 = br.ReadInt16();
            _Intensity1 = br.ReadInt16();
            _Freq2 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _ModSize = br.ReadInt16();
            _NOFHits = br.ReadInt16();
            _NOFIncrements = br.ReadInt16();
        }

        public override void Encode(BlobWriter bw)
        {
            bw.Write(_Freq1);
            bw.Write(_Intensity1);
            bw.Write(_Freq2);
            bw.Write(_Intensity2);
            bw.Write(_ModSize);
            bw.Write(_NOFHits);
            bw.Write(_NOFIncrements);
        }

        /// <summary>
        /// Uses the same layout as Decode(BlobReader). The audiogram uses it for each point when
        /// reading the 100 form.
        /// </summary>
        public override void Decode100(BlobReader br)
        {
            _Freq1 = br.ReadInt16();
            _Intensity1 = br.ReadInt16();
            _Freq2 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _ModSize = br.ReadInt16();
            _NOFHits = br.ReadInt16();
            _NOFIncrements = br.ReadInt16();
        }

        public override void Encode100(BlobWriter bw)
        {
            bw.Write(_Freq1);
            bw.Write(_Intensity1);
            bw.Write(_Freq2);
            bw.Write(_Intensity2);
            bw.Write(_ModSize);
            bw.Write(_NOFHits);
            bw.Write(_NOFIncrements);
        }

        public override bool Encode(NoahXmlWriter stream)
        {
            // If the two frequencies and two intensities are all zero, the point is treated as
            // empty: it writes nothing and returns false.
            if ((_Freq1 == 0) && (_Intensity1 == 0) && (_Freq2 == 0) && (_Intensity2 == 0))
                return false;

            // An undefined Freq1 suppresses the whole element and returns false, even when the
            // other fields hold values.
            if (_Freq1 != -32767)
            {
                stream.WriteStartElement("SiSiPoint");
                if (_Freq1 != -32767) stream.WriteElementString("Freq1", _Freq1, false);
                // Intensity and ModSize are held in tenths, so 725 is written as 72.5 with one
                // decimal.
                if (_Intensity1 != -32767) stream.WriteElementString("Intensity1", _Intensity1 / 10.0, 1);
                if (_Freq2 != -32767) stream.WriteElementString("Freq2", _Freq2, false);
                if (_Intensity2 != -32767) stream.WriteElementString("Intensity2", _Intensity2 / 10.0, 1);
                if (_ModSize != -32767) stream.WriteElementString("ModSize", _ModSize / 10.0, 1);
                // NOFHits and NOFIncrements are counts and are written unscaled. An undefined
                // field is omitted rather than written as zero.
                if (_NOFHits != -32767) stream.WriteElementString("NOFHits", _NOFHits, false);
                // The field NOFIncrements is written under the XML name NOFReversals, and Decode
                // reads that same name back. Renaming either side breaks the round trip.
                if (_NOFIncrements != -32767) stream.WriteElementString("NOFReversals", _NOFIncrements, false);
                stream.WriteEndElement();
                return true;
            }
            else
                return false;
        }

        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;

            // Each factor argument matches the divisor Encode used: 10 for intensities and
            // ModSize, 1 for frequencies and counts. Each call also passes -32767.
            _Freq1 = NoahXmlReader.getShortElement(srcnode, "Freq1", nsmgr, -32767, 1);
            _Intensity1 = NoahXmlReader.getShortElement(srcnode, "Intensity1", nsmgr, -32767, 10);
            _Freq2 = NoahXmlReader.getShortElement(srcnode, "Freq2", nsmgr, -32767, 1);
            _Intensity2 = NoahXmlReader.getShortElement(srcnode, "Intensity2", nsmgr, -32767, 10);
            _ModSize = NoahXmlReader.getShortElement(srcnode, "ModSize", nsmgr, -32767, 10);
            _NOFHits = NoahXmlReader.getShortElement(srcnode, "NOFHits", nsmgr, -32767, 1);
            _NOFIncrements = NoahXmlReader.getShortElement(srcnode, "NOFReversals", nsmgr, -32767, 1);
        }

        /// <summary>
        /// Compares on Freq1 only: equal frequencies give 0, an undefined other point sorts after
        /// this one, and otherwise the lower frequency comes first.
        /// </summary>
        public int CompareTo(TSiSiPoint other)
        {
            // Examples: Freq1 250 against 4000 gives -1. 4000 against an undefined -32767 gives
            // -1. An undefined Freq1 against 250 gives 1. Equal values give 0.
            if (other._Freq1 == _Freq1)
                return 0;
            else if (other._Freq1 == -32767)
                return -1;
            else
                return _Freq1 == -32767 ? 1 : _Freq1.CompareTo(other._Freq1);
        }
    }
}
