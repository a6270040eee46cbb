/*
 * Holds one speech test point as four 16-bit fields, where -32767 marks a field as undefined. The
 * binary paths read and write the four fields in a fixed order. The XML path writes child values
 * only, with intensities in tenths and the score in hundredths. Decode reverses that scaling by
 * passing the same factors. CompareTo orders points by Intensity1.
 */
using System;
using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    public class TSpeechPoint : NoahObjectsCommon, IComparable<TSpeechPoint>
    {
        /// <summary>
        /// Every field uses -32767 to mean no value. SetDefault sets it, and Encode and CompareTo
        /// test for it.
        /// </summary>
        private short _Intensity1;
        private short _Intensity2;
        private short _ScorePct;
        private short _Words;

        public short Intensity1
        {
            get { return _Intensity1; }
            set { _Intensity1 = value; }
        }

        public short Intensity2
        {
            get { return _Intensity2; }
            set { _Intensity2 = value; }
        }

        public short ScorePct
        {
            get { return _ScorePct; }
            set { _ScorePct = value; }
        }

        public short Words
        {
            get { return _Words; }
            set { _Words = value; }
        }

        /// <summary>
        /// The constructor calls this, so a new point is undefined and writes no XML until
        /// Intensity1 is set.
        /// </summary>
        public void SetDefault()
        {
            _Intensity1 = -32767;
            _Intensity2 = -32767;
            _ScorePct = -32767;
            _Words = -32767;
        }

        public TSpeechPoint()
            : base()
        {
            SetDefault();
        }

        public void Assign(TSpeechPoint src)
        {
            InternalAssign(src);
        }

        internal void InternalAssign(TSpeechPoint src)
        {
            _Intensity1 = src.Intensity1;
            _Intensity2 = src.Intensity2;
            _ScorePct = src.ScorePct;
            _Words = src.Words;
        }

        /// <summary>
        /// The field order must match Encode. Each point consumes four Int16 values in sequence.
        /// </summary>
        public override void Decode(BlobReader br)
        {
            _Intensity1 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _ScorePct = br.ReadInt16();
            _Words = br.ReadInt16();
        }

        public override void Encode(BlobWriter bw)
        {
            bw.Write(_Intensity1);
            bw.Write(_Intensity2);
            bw.Write(_ScorePct);
            bw.Write(_Words);
        }

        /// <summary>
        /// Uses the same layout as Decode(BlobReader) and is used for each point when reading the
        /// 100 form.
        /// </summary>
        public override void Decode100(BlobReader br)
        {
            _Intensity1 = br.ReadInt16();
            _Intensity2 = br.ReadInt16();
            _ScorePct = br.ReadInt16();
            _Words = br.ReadInt16();
        }

        public override void Encode100(BlobWriter bw)
        {
            bw.Write(_Intensity1);
            bw.Write(_Intensity2);
            bw.Write(_ScorePct);
            bw.Write(_Words);
        }

        public override bool Encode(NoahXmlWriter stream)
        {
            // No element is opened here: the caller supplies the wrapping element. An undefined
            // Intensity1 writes nothing and returns false, whatever the other fields hold.
            if (_Intensity1 != -32767)
            {
                // Intensity is held in tenths, so 455 is written as 45.5.
                stream.WriteElementString("Intensity1", _Intensity1 / 10.0, 1);
                if (_Intensity2 != -32767) stream.WriteElementString("Intensity2", _Intensity2 / 10.0, 1);
                // The score is held in hundredths, so 8500 is written as 85.00. An undefined score
                // still writes ScorePct as 0.00, preceded by an XML comment.
                if (_ScorePct != -32767)
                    stream.WriteElementString("ScorePct", _ScorePct / 100.0, 2);
                else
                {
                    stream.WriteComment("Noah score not recorded, if Words != N5, use manually recorded score");
                    stream.WriteElementString("ScorePct", 0.0, 2);
                }
                // Words is written unscaled and omitted when it is undefined.
                if (_Words != -32767) stream.WriteElementString("Words", _Words, false);
                return true;
            }
            else
                return false;
        }

        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;

            // The factors 10, 100 and 1 match Encode's divisors, and each call also passes -32767.
            _Intensity1 = NoahXmlReader.getShortElement(srcnode, "Intensity1", nsmgr, -32767, 10);
            _Intensity2 = NoahXmlReader.getShortElement(srcnode, "Intensity2", nsmgr, -32767, 10);
            _ScorePct = NoahXmlReader.getShortElement(srcnode, "ScorePct", nsmgr, -32767, 100);
            _Words = NoahXmlReader.getShortElement(srcnode, "Words", nsmgr, -32767, 1);
        }
        #region IComparable<TSpeechPoint> Members

        /// <summary>
        /// Compares on Intensity1 only: equal is 0, an undefined intensity sorts last, and
        /// otherwise the lower intensity comes first.
        /// </summary>
        public int CompareTo(TSpeechPoint other)
        {
            // Examples: Intensity1 300 against 450 gives -1. 300 against an undefined -32767 gives
            // -1. An undefined Intensity1 against 300 gives 1. Equal values give 0.
            if (other._Intensity1 == _Intensity1)
                return 0;
            else if (other._Intensity1 == -32767)
                return -1;
            else
                return _Intensity1 == -32767 ? 1 : _Intensity1.CompareTo(other._Intensity1);
        }

        #endregion
    }
}
