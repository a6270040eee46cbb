using System.Xml;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// Speech audiogram for SRT
    /// </summary>
    public class TSpeechSRTAudiogram : NoahObjectsCommon, ITSpeechAudiogram
    {
        #region public

        /// <summary>
        /// Measurement conditions
        /// </summary>
        public TMeasCond MeasCond { get; private set; }

        /// <summary>
        /// Curves
        /// </summary>
        public NoahCollection<TSpeechPoint> Curve { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public TSpeechSRTAudiogram()
        {
            MeasCond = new TMeasCond();
            // Every binary and copy loop walks Curve.Count, so the count set up here fixes how
            // many points each layout carries; changing it shifts every byte that follows in the
            // stream.
            Curve = new NoahCollection<TSpeechPoint>(24);
        }

        /// <summary>
        /// Assign source object to this
        /// </summary>
        /// <param name="src">Speech audiogram </param>
        public void Assign(TSpeechSRTAudiogram src)
        {
            InternalAssign(src);
        }

        #endregion

        #region internal

        /// <summary>
        /// Copies values into the objects this instance already holds rather than replacing them,
        /// so references handed out through MeasCond or Curve stay valid. src is indexed by this
        /// object's count, which matches because both are the same type.
        /// </summary>
        internal void InternalAssign(TSpeechSRTAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].InternalAssign(src.Curve[i]);
        }

        #endregion

        #region implements ITObject

        /// <summary>
        /// Data to Instance(Decode previous version)
        /// </summary>
        /// <param name="br">Reader of binary data</param>
        public override void Decode(BlobReader br)
        {
            // Fields are read in the same order Encode writes them: conditions first, then every
            // curve point in index order. The two methods must change together.
            MeasCond.Decode(br);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Decode(br);
        }

        /// <summary>
        /// Instance to Data(Encode previous version)
        /// </summary>
        /// <param name="bw">Writer of binary data</param>
        public override void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Encode(bw);
        }

        /// <summary>
        /// Decode 100(Data to Instance)
        /// </summary>
        /// <param name="br">Reader of binary data</param>
        public override void Decode100(BlobReader br)
        {
            // Mirrors Encode100 field for field. Mixing this layout with Decode/Encode reads the
            // stream at the wrong offsets.
            MeasCond.Decode100(br);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Decode100(br);
        }

        /// <summary>
        /// Encode 100(Instance to Data)
        /// </summary>
        /// <param name="bw">Writer of binary data</param>
        public override void Encode100(BlobWriter bw)
        {
            MeasCond.Encode100(bw);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Encode100(bw);
        }

        /// <summary>
        /// Encode
        /// </summary>
        /// <param name="stream">Output Stream</param>
        /// <returns>true if you output an element</returns>
        public override bool Encode(NoahXmlWriter stream)
        {
            // Begin is paired with EndBegin below, which receives whether anything was written;
            // every path must reach that call.
            stream.Begin();
            stream.WriteStartElement("SpeechSRTAudiogram");

            // The curve is only written when the conditions produced output; an audiogram without
            // conditions reports nothing, even if it has points.
            var exist = MeasCond.Encode(stream);
            if (exist)
            {
                bool e = false;
                Utils.ArrayEncode(Curve, stream, "SpeechPoint", ref e);
                // The result is true only when both the conditions and the curve produced output,
                // and that flag is what EndBegin receives and the caller gets back.
                exist = e;
            }

            stream.WriteEndElement();
            stream.EndBegin(exist);

            return exist;
        }

        /// <summary>
        /// Decode
        /// </summary>
        /// <param name="srcnode">Xml Node for Decoding</param>
        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            // With no node, the current values are kept as they are rather than reset.
            if (srcnode == null)
                return;

            // Conditions are decoded even when the curve nodes are absent, so one part can load
            // without the other.
            MeasCond.Decode(srcnode.SelectSingleNode(TTMLNames.MeasCond, nsmgr), nsmgr);

            var nodes = srcnode.SelectNodes("SpeechPoint", nsmgr);
            if (nodes != null)
            {
                // Matched nodes fill the slots in document order starting at 0; slots with no
                // matching node keep their previous values.
                int i = 0;
                foreach (XmlNode c in nodes)
                {
                    Curve[i++].Decode(c, nsmgr);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Speech audiogram for MCL
    /// </summary>
    public class TSpeechMCLAudiogram : NoahObjectsCommon, ITSpeechAudiogram
    {
        #region public

        /// <summary>
        /// Measurement conditions
        /// </summary>
        public TMeasCond MeasCond { get; private set; }

        /// <summary>
        /// Curves
        /// </summary>
        public NoahCollection<TSpeechPoint> Curve { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public TSpeechMCLAudiogram()
        {
            MeasCond = new TMeasCond();
            // Every binary and copy loop walks Curve.Count, so the count set up here fixes how
            // many points each layout carries; changing it shifts every byte that follows in the
            // stream.
            Curve = new NoahCollection<TSpeechPoint>(1);
        }

        /// <summary>
        /// Assign source object to this
        /// </summary>
        /// <param name="src">Speech audiogram </param>
        public void Assign(TSpeechMCLAudiogram src)
        {
            InternalAssign(src);
        }

        #endregion

        #region internal

        /// <summary>
        /// Copies into the existing objects, so references to MeasCond and the points stay valid
        /// after the copy.
        /// </summary>
        internal void InternalAssign(TSpeechMCLAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].InternalAssign(src.Curve[i]);
        }

        #endregion

        #region implements ITObject

        /// <summary>
        /// Data to Instance(Decode previous version)
        /// </summary>
        /// <param name="br">Reader of binary data</param>
        public override void Decode(BlobReader br)
        {
            // Fields are read in the same order Encode writes them: conditions first, then every
            // point. The two methods must change together.
            MeasCond.Decode(br);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Decode(br);
        }

        /// <summary>
        /// Instance to Data(Encode previous version)
        /// </summary>
        /// <param name="bw">Writer of binary data</param>
        public override void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Encode(bw);
        }

        /// <summary>
        /// Decode 100(Data to Instance)
        /// </summary>
        /// <param name="br">Reader of binary data</param>
        public override void Decode100(BlobReader br)
        {
            // Mirrors Encode100 field for field and must not be mixed with Decode/Encode.
            MeasCond.Decode100(br);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Decode100(br);
        }

        /// <summary>
        /// Encode 100(Instance to Data)
        /// </summary>
        /// <param name="bw">Writer of binary data</param>
        public override void Encode100(BlobWriter bw)
        {
            MeasCond.Encode100(bw);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Encode100(bw);
        }

        /// <summary>
        /// Encode
        /// </summary>
        /// <param name="stream">Output Stream</param>
        /// <returns>true if you output an element</returns>
        public override bool Encode(NoahXmlWriter stream)
        {
            stream.Begin();
            stream.WriteStartElement("SpeechMCLAudiogram");

            // The curve is only written when the conditions produced output, and the flag ends
            // true only if both parts did.
            var exist = MeasCond.Encode(stream);
            if (exist)
            {
                bool e = false;
                Utils.ArrayEncode(Curve, stream, "SpeechPoint", ref e);
                exist = e;
            }

            stream.WriteEndElement();
            stream.EndBegin(exist);

            return exist;
        }

        /// <summary>
        /// Decode
        /// </summary>
        /// <param name="srcnode">Xml Node for Decoding</param>
        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            // With no node, the current values are kept as they are rather than reset.
            if (srcnode == null)
                return;

            MeasCond.Decode(srcnode.SelectSingleNode(TTMLNames.MeasCond, nsmgr), nsmgr);

            var nodes = srcnode.SelectNodes("SpeechPoint", nsmgr);
            if (nodes != null)
            {
                // Matched nodes fill the slots in document order starting at 0; unmatched slots
                // keep their previous values.
                int i = 0;
                foreach (XmlNode c in nodes)
                {
                    Curve[i++].Decode(c, nsmgr);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Speech audiogram for UCL
    /// </summary>
    public class TSpeechUCLAudiogram : NoahObjectsCommon, ITSpeechAudiogram
    {
        #region public

        /// <summary>
        /// Measurement conditions
        /// </summary>
        public TMeasCond MeasCond { get; private set; }

        /// <summary>
        /// Curves
        /// </summary>
        public NoahCollection<TSpeechPoint> Curve { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public TSpeechUCLAudiogram()
        {
            MeasCond = new TMeasCond();
            // Every binary and copy loop walks Curve.Count, so the count set up here fixes how
            // many points each layout carries; changing it shifts every byte that follows in the
            // stream.
            Curve = new NoahCollection<TSpeechPoint>(1);
        }

        /// <summary>
        /// Assign source object to this
        /// </summary>
        /// <param name="src">Speech audiogram </param>
        public void Assign(TSpeechUCLAudiogram src)
        {
            InternalAssign(src);
        }

        #endregion

        #region internal

        /// <summary>
        /// Copies into the existing objects, so references to MeasCond and the points stay valid
        /// after the copy.
        /// </summary>
        internal void InternalAssign(TSpeechUCLAudiogram src)
        {
            MeasCond.InternalAssign(src.MeasCond);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].InternalAssign(src.Curve[i]);
        }

        #endregion

        #region implements ITObject

        /// <summary>
        /// Data to Instance(Decode previous version)
        /// </summary>
        /// <param name="br">Reader of binary data</param>
        public override void Decode(BlobReader br)
        {
            // Fields are read in the same order Encode writes them: conditions first, then every
            // point. The two methods must change together.
            MeasCond.Decode(br);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Decode(br);
        }

        /// <summary>
        /// Instance to Data(Encode previous version)
        /// </summary>
        /// <param name="bw">Writer of binary data</param>
        public override void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Encode(bw);
        }

        /// <summary>
        /// Decode 100(Data to Instance)
        /// </summary>
        /// <param name="br">Reader of binary data</param>
        public override void Decode100(BlobReader br)
        {
            // Mirrors Encode100 field for field and must not be mixed with Decode/Encode.
            MeasCond.Decode100(br);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Decode100(br);
        }

        /// <summary>
        /// Encode 100(Instance to Data)
        /// </summary>
        /// <param name="bw">Writer of binary data</param>
        public override void Encode100(BlobWriter bw)
        {
            MeasCond.Encode100(bw);
            for (var i = 0; i < Curve.Count; i++)
                Curve[i].Encode100(bw);
        }

        /// <summary>
        /// Encode
        /// </summary>
        /// <param name="stream">Output Stream</param>
        /// <returns>true if you output an element</returns>
        public override bool Encode(NoahXmlWriter stream)
        {
            stream.Begin();
            stream.WriteStartElement("SpeechUCLAudiogram");

            // The curve is only written when the conditions produced output, and the flag ends
            // true only if both parts did.
            var exist = MeasCond.Encode(stream);
            if (exist)
            {
                bool e = false;
                Utils.ArrayEncode(Curve, stream, "SpeechPoint", ref e);
                exist = e;
            }

            stream.WriteEndElement();
            stream.EndBegin(exist);

            return exist;
        }

        /// <summary>
        /// Decode
        /// </summary>
        /// <param name="srcnode">Xml Node for Decoding</param>
        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            // With no node, the current values are kept as they are rather than reset.
            if (srcnode == null)
                return;

            MeasCond.Decode(srcnode.SelectSingleNode(TTMLNames.MeasCond, nsmgr), nsmgr);

            var nodes = srcnode.SelectNodes("SpeechPoint",nsmgr);
            if (nodes != null)
            {
                // Matched nodes fill the slots in document order starting at 0; unmatched slots
                // keep their previous values.
                int i = 0;
                foreach (XmlNode c in nodes)
                {
                    Curve[i++].Decode(c, nsmgr);
                }
            }
        }

        #endregion
    }
}
