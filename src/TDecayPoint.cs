/*
 * Holds one decay measurement point as six 16-bit fields, where -32767 marks a field as having no
 * value. SetDefault sets every field to that marker, and both binary paths read and write the six
 * fields in the same fixed order. In XML, intensities are stored in tenths and times in
 * hundredths: Encode divides by 10 or 100, and Decode passes the same factor to the reader.
 * CompareTo orders points by Freq1.
 */
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    public class TDecayPoint : NoahObjectsCommon
    {
        /// <summary>
        /// For every field, -32767 means no value. SetDefault, the XML writer and CompareTo all
        /// test for this marker.
        /// </summary>
        private short _Freq1;
        private short _Intensity1;
        private short _Freq2;
        private short _Intensity2;
        private short _StartTimeSec;
        private short _EndTimeSec;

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

        public short StartTimeSec
        {
            get { return _StartTimeSec; }
            set { _StartTimeSec = value; }
        }

        public short EndTimeSec
        {
            get { return _EndTimeSec; }
            set { _EndTimeSec = value; }
        }

        /// <summary>
        /// The constructor calls this, so a new point has every field undefined. The XML Encode
        /// writes nothing for such a point until Freq1 is set.
        /// </summary>
        public void SetDefault()
        {
            _Freq1 = -32767;
            _Intensity1 = -32767;
            _Freq2 = -32767;
            _Intensity2 = -32767;
            _StartTimeSec = -32767;
            _EndTimeSec = -32767;
        }

        public TDecayPoint()
            : base()
        {
            SetDefault();
        }

        public void Assign(TDecayPoint src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TDecayPoint src)
        {
            _Freq1 = src.Freq1;
            _Intensity1 = src.Intensity1;
            _Freq2 = src.Freq2;
            _Intensity2 = src.Intensity2;
            _StartTimeSec = src.StartTimeSec;
            _EndTimeSec = src.EndTimeSec;
        }

        /// <summary>
        /// The field order here must match Encode. Each point consumes six Int16 values, and the
        /// audiogram reads its points back to back.
        /// </summary>
        public override void Decode(BlobReader br)
        {
            _Freq1 = br.ReadInt16();
            _Intensity1 = br.ReadInt16();
            _Freq2 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _StartTimeSec = br.ReadInt16();
            _EndTimeSec = br.ReadInt16();
        }

        public override void Encode(BlobWriter bw)
        {
            bw.Write(_Freq1);
            bw.Write(_Intensity1);
            bw.Write(_Freq2);
            bw.Write(_Intensity2);
            bw.Write(_StartTimeSec);
            bw.Write(_EndTimeSec);
        }

        /// <summary>
        /// Uses the same order and width as Decode(BlobReader). The audiogram calls this for each
        /// point when it uses the 100 form.
        /// </summary>
        public override void Decode100(BlobReader br)
        {
            _Freq1 = br.ReadInt16();
            _Intensity1 = br.ReadInt16();
            _Freq2 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _StartTimeSec = br.ReadInt16();
            _EndTimeSec = br.ReadInt16();
        }

        public override void Encode100(BlobWriter bw)
        {
            bw.Write(_Freq1);
            bw.Write(_Intensity1);
            bw.Write(_Freq2);
            bw.Write(_Intensity2);
            bw.Write(_StartTimeSec);
            bw.Write(_EndTimeSec);
        }

        public override bool Encode(NoahXmlWriter stream)
        {
            // A point whose two frequencies and two intensities are all zero counts as empty. It
            // is skipped, and false is returned before anything is written.
            if ((_Freq1 == 0) && (_Intensity1 == 0) && (_Freq2 == 0) && (_Intensity2 == 0))
                return false;

            // Freq1 decides whether the element is written at all. When Freq1 is undefined,
            // nothing is written and false is returned, even if other fields hold values.
            if (_Freq1 != -32767)
            {
                stream.WriteStartElement("DecayPoint");
                if (_Freq1 != -32767) stream.WriteElementString("Freq1", _Freq1, false);
                // Intensities are stored in tenths, so 655 is written as 65.5 with one decimal.
                if (_Intensity1 != -32767) stream.WriteElementString("Intensity1", _Intensity1 / 10.0, 1);
                if (_Freq2 != -32767) stream.WriteElementString("Freq2", _Freq2, false);
                if (_Intensity2 != -32767) stream.WriteElementString("Intensity2", _Intensity2 / 10.0, 1);
                // Times are stored in hundredths, so 150 is written as 1.50. An undefined time
                // still produces an element: an XML comment followed by 0.00.
                if (_StartTimeSec != -32767)
                    stream.WriteElementString("StartTimeSec", _StartTimeSec / 100.0, 2);
                else
                {
                    stream.WriteComment("Hardcoded start time at 200ms");
                    stream.WriteElementString("StartTimeSec", 0.0, 2);
                }
                if (_EndTimeSec != -32767)
                    stream.WriteElementString("EndTimeSec", _EndTimeSec / 100.0, 2);
                else
                {
                    stream.WriteComment("Unsure end time, but always recorded at 120s");
                    stream.WriteElementString("EndTimeSec", 0.0, 2);
                }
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

            // Each factor argument (1, 10 or 100) matches the divisor Encode used for that field.
            // Each call also passes the undefined marker -32767.
            _Freq1 = NoahXmlReader.getShortElement(srcnode, "Freq1", nsmgr, -32767, 1);
            _Intensity1 = NoahXmlReader.getShortElement(srcnode, "Intensity1", nsmgr, -32767, 10);
            _Freq2 = NoahXmlReader.getShortElement(srcnode, "Freq2", nsmgr, -32767, 1);
            _Intensity2 = NoahXmlReader.getShortElement(srcnode, "Intensity2", nsmgr, -32767, 10);
            _StartTimeSec = NoahXmlReader.getShortElement(srcnode, "StartTimeSec", nsmgr, -32767, 100);
            _EndTimeSec = NoahXmlReader.getShortElement(srcnode, "EndTimeSec", nsmgr, -32767, 100);
        }

        /// <summary>
        /// Orders by Freq1 only, with the same rules as the SISI point: equal is 0, an undefined
        /// other sorts after, and otherwise the lower frequency comes first.
        /// </summary>
        public int CompareTo(TDecayPoint other)
        {
            // Examples: Freq1 500 against 1000 gives -1. 500 against an undefined -32767 gives -1.
            // An undefined Freq1 against 1000 gives 1. Two undefined points give 0.
            if (other._Freq1 == _Freq1)
                return 0;
            else if (other._Freq1 == -32767)
                return -1;
            else
                return _Freq1 == -32767 ? 1 : _Freq1.CompareTo(other._Freq1);
        }
    }
}
