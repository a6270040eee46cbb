/*
 * Holds fixed-size measurement records (an occlusion measurement with open and occluded ear
 * curves, a RECD curve, a target curve and a distortion curve) and converts each between a flat
 * binary blob and XML. The blob Decode/Encode pairs read and write every field and every array
 * slot in the same order, so the two sides must stay mirrored. The XML Encode methods write only
 * the leading array entries, stopping at the first slot whose frequency equals
 * NoahXmlReader.NotSpecifiedShort. The XML Decode methods fill slots from index 0 and then put
 * that sentinel in the next slot, so a later Encode stops there. Each class keeps a parseerrors
 * list that its XML Encode emits as XML comments.
 */
using System.Xml;
using System.Collections.Generic;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit200
{
    /// <summary>
    /// Pairs a measurement condition with two 169-slot curves. Both the blob form and the XML form
    /// write the condition first, then the open-ear curve, then the occluded-ear curve.
    /// </summary>
    public class TOcclMeas
    {
        public TRHMeasCond MeasCond;
        public TFreqMeasPoint[] OpenEarCrv;
        public TFreqMeasPoint[] OcclEarCrv;
        private List<string> parseerrors;

        // constructor
        public TOcclMeas()
        {
            MeasCond = new TRHMeasCond();
            // The 169 slots are fixed. The blob layout reads and writes all of them whether used
            // or not, so changing this size changes the binary format.
            OpenEarCrv = new TFreqMeasPoint[169];
            OcclEarCrv = new TFreqMeasPoint[169];
            parseerrors = new List<string>();
            // Every slot gets its own instance, so the Decode and Encode methods can use any index
            // without a null check.
            for(int i=0; i<OpenEarCrv.Length; i++)
                OpenEarCrv[i] = new TFreqMeasPoint();
            for(int i=0; i<OcclEarCrv.Length; i++)
                OcclEarCrv[i] = new TFreqMeasPoint();
        }

        // for internal use

        internal void Decode(BlobReader br)
        {
            // The blob is a flat sequence: the condition, then all 169 open-ear points, then all
            // 169 occluded points. This must match Encode(BlobWriter) exactly.
            MeasCond.Decode(br);
            for(int i=0; i<OpenEarCrv.Length; i++)
                OpenEarCrv[i].Decode(br);
            for(int i=0; i<OcclEarCrv.Length; i++)
                OcclEarCrv[i].Decode(br);
        }

        internal void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for(int i=0; i<OpenEarCrv.Length; i++)
                OpenEarCrv[i].Encode(bw);
            for(int i=0; i<OcclEarCrv.Length; i++)
                OcclEarCrv[i].Encode(bw);
        }

        /// <summary>
        /// Returns whatever EndBegin gives for bVoid. bVoid becomes true once any written point's
        /// Encode reports true.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            // bVoid spans both curves. bMandatory is reset between them and tracks only the
            // current curve.
            bool bVoid = false, bMandatory = false;

            stream.Begin();

            stream.WriteStartElement("ConditionCode");
            MeasCond.Encode(stream);
            stream.WriteEndElement();

            // Writes consecutive points from index 0 and stops at the first slot whose Freq is the
            // sentinel; later slots are never examined, even if they hold values. Example:
            // frequencies 250, 500, sentinel, 1000 give two OpenEarCurv elements.
            for(int i=0; i<OpenEarCrv.Length; i++)
                if(OpenEarCrv[i].Freq != NoahXmlReader.NotSpecifiedShort)
                {
                    stream.WriteStartElement("OpenEarCurv");
                    if(OpenEarCrv[i].Encode(stream))
                    {
                        bVoid = true;
                        bMandatory = true; //mandatory for one item
                    }
                    stream.WriteEndElement();
                }
                else break;
            //mandatory at least for the first value
            if(!bMandatory)
            {
                // When no point's Encode returned true, which includes the case where slot 0
                // already holds the sentinel, slot 0 is written as an OpenEarCurv element so the
                // curve appears at least once.
                stream.WriteStartElement("OpenEarCurv");
                OpenEarCrv[0].Encode(stream);
                stream.WriteEndElement();
            }

            // Reset so the occluded-ear curve gets its own at-least-one check, independent of the
            // open-ear result.
            bMandatory = false;

            for(int i=0; i<OcclEarCrv.Length; i++)
                if(OcclEarCrv[i].Freq != NoahXmlReader.NotSpecifiedShort)
                {
                    stream.WriteStartElement("OccludedEarCurv");
                    if(OcclEarCrv[i].Encode(stream))
                    {
                        bVoid = true;
                        bMandatory = true; //mandatory for one item
                    } 
                    stream.WriteEndElement();
                }
                else break;
            //mandatory at least for the first value
            if(!bMandatory)
            {
                // Same fallback as for the open ear: slot 0 is emitted when no occluded point's
                // Encode returned true.
                stream.WriteStartElement("OccludedEarCurv");
                OcclEarCrv[0].Encode(stream);
                stream.WriteEndElement();
            }

            // Parse messages are written after the curves as XML comments, so they travel with the
            // element without becoming data.
            foreach(string msg in parseerrors)
                stream.WriteComment(msg);

            return stream.EndBegin(bVoid);
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            // A missing node leaves every field as it was, for example with the constructor's
            // values.
            if(n == null) return;

            // SelectSingleNode gives null when there is no ConditionCode child, and that null is
            // passed to MeasCond.Decode as is.
            MeasCond.Decode(n.SelectSingleNode("./ConditionCode", nsmgr), nsmgr);

            // The relative path selects only direct children of n, in document order.
            XmlNodeList nl = n.SelectNodes("./OpenEarCurv", nsmgr);
            if(nl != null)
            {
                // Nodes fill slots in order from 0. Afterwards i holds the number of nodes read.
                int i=0;
                foreach(XmlNode c in nl)
                    OpenEarCrv[i++].Decode(c, nsmgr);
                // Puts the sentinel in the slot after the last decoded point so Encode stops
                // there. Slots beyond it keep older contents but are never written to XML. With 3
                // nodes, slot 3 gets the sentinel. With no matching nodes, slot 0 is marked and
                // Encode then falls back to writing slot 0.
                if(i < OpenEarCrv.Length)
                    OpenEarCrv[i].Freq = NoahXmlReader.NotSpecifiedShort;
            }
            // The occluded-ear curve is decoded the same way, with its own counter and terminator.
            nl = n.SelectNodes("./OccludedEarCurv", nsmgr);
            if(nl != null)
            {
                int i=0;
                foreach(XmlNode c in nl)
                    OcclEarCrv[i++].Decode(c, nsmgr);
                if(i < OcclEarCrv.Length)
                    OcclEarCrv[i].Freq = NoahXmlReader.NotSpecifiedShort;
            }
        }
    }

    /// <summary>
    /// Follows the TOcclMeas pattern with a single 169-slot curve but no at-least-one fallback. An
    /// empty curve writes only ConditionCode.
    /// </summary>
    public class TRECMeas
    {
        public TRHMeasCond MeasCond;
        public TFreqMeasPoint[] RECDCrv;
        private List<string> parseerrors;

        // constructor
        public TRECMeas()
        {
            MeasCond = new TRHMeasCond();
            RECDCrv = new TFreqMeasPoint[169];
            parseerrors = new List<string>();
            for(int i=0; i<RECDCrv.Length; i++)
                RECDCrv[i] = new TFreqMeasPoint();
        }

        // for internal use

        internal void Decode(BlobReader br)
        {
            MeasCond.Decode(br);
            for(int i=0; i<RECDCrv.Length; i++)
                RECDCrv[i].Decode(br);
        }

        internal void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for(int i=0; i<RECDCrv.Length; i++)
                RECDCrv[i].Encode(bw);
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            // Becomes true only when some RECDCurv point's Encode returns true.
            bool bVoid = false;

            stream.Begin();

            stream.WriteStartElement("ConditionCode");
            MeasCond.Encode(stream);
            stream.WriteEndElement();

            for(int i=0; i<RECDCrv.Length; i++)
                if(RECDCrv[i].Freq != NoahXmlReader.NotSpecifiedShort)
                {
                    stream.WriteStartElement("RECDCurv");
                    if(RECDCrv[i].Encode(stream))
                        bVoid = true;
                    stream.WriteEndElement();
                }
                else break;

            foreach(string msg in parseerrors)
                stream.WriteComment(msg);

            // The return value of EndBegin is not used here. The method reports bVoid directly,
            // unlike the other containers in this file.
            stream.EndBegin(bVoid);
            return bVoid;
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null) return;

            MeasCond.Decode(n.SelectSingleNode("./ConditionCode", nsmgr), nsmgr);

            XmlNodeList nl = n.SelectNodes("./RECDCurv", nsmgr);
            if(nl != null)
            {
                int i=0;
                foreach(XmlNode c in nl)
                    RECDCrv[i++].Decode(c, nsmgr);
                // Ends the decoded sequence. With zero RECDCurv nodes, slot 0 is marked and Encode
                // writes no curve elements.
                if(i < RECDCrv.Length)
                    RECDCrv[i].Freq = NoahXmlReader.NotSpecifiedShort;
            }
        }
    }

    /// <summary>
    /// One target-curve point: a frequency and a gain, with the gain stored in tenths.
    /// </summary>
    public class TTargetPoint
    {
        public short TargetFreq;
        public short TargetGain;
        private List<string> parseerrors;

        // for internal use

        internal void Decode(BlobReader br)
        {
            // Blob order is frequency, then gain. Encode(BlobWriter) writes them in the same
            // order.
            TargetFreq = br.ReadInt16();
            TargetGain = br.ReadInt16();
        }

        internal void Encode(BlobWriter bw)
        {
            bw.Write(TargetFreq);
            bw.Write(TargetGain);
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            stream.Begin();
            // Frequency is written even when it holds the sentinel; only Level is optional.
            stream.WriteElementString("Frequency", TargetFreq);
            if(TargetGain != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("Level", TargetGain/10.0, 1);
            foreach(string msg in parseerrors)
                stream.WriteComment(msg);

            // Always passes true to EndBegin, whereas the curve containers pass their bVoid flag.
            return stream.EndBegin(true);
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null) return;

            TargetFreq = NoahXmlReader.getShortElement(n, "Frequency", nsmgr, NoahXmlReader.NotSpecifiedShort, 1);
            // The factor 10 pairs with the division by 10.0 in Encode. NotSpecifiedShort is the
            // default value passed for an absent Level.
            TargetGain = NoahXmlReader.getShortElement(n, "Level", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
        }


        public TTargetPoint()
        {
            // Both fields start at the sentinel, so the owner's XML Encode skips an untouched slot
            // and Level is omitted.
            TargetFreq = NoahXmlReader.NotSpecifiedShort;
            TargetGain = NoahXmlReader.NotSpecifiedShort;
            parseerrors = new List<string>();
        }
    }


    public class TTargetCurve
    {
        public short ManufCode;
        public short DevTypeCode;
        public TFittingRule FittingRule;
        public THIType HIType;
        public short VentDiam;
        public short VentLen;
        public short ResGain;
        public TCouplerType CouplerType;
        public short SignalLevel;
        public TTargetPoint[] Target;
        public string RuleName;
        private List<string> parseerrors;

        // constructor
        public TTargetCurve()
        {
            // Optional scalars start at the sentinel and enums at Undefined. The XML Encode checks
            // these values to decide which elements to omit.
            ManufCode = NoahXmlReader.NotSpecifiedShort;
            DevTypeCode = NoahXmlReader.NotSpecifiedShort;
            FittingRule = TFittingRule.Undefined;
            HIType = THIType.Undefined;
            VentDiam = NoahXmlReader.NotSpecifiedShort;
            VentLen = NoahXmlReader.NotSpecifiedShort;
            ResGain = NoahXmlReader.NotSpecifiedShort;
            CouplerType = TCouplerType.Undefined;
            SignalLevel = NoahXmlReader.NotSpecifiedShort;
            // 24 fixed target slots; the blob always carries all 24.
            Target = new TTargetPoint[24];
            parseerrors = new List<string>();
            for(int i=0; i<Target.Length; i++)
                Target[i] = new TTargetPoint();
        }

        // for internal use

        internal void Decode(BlobReader br)
        {
            // Blob layout: nine short fields, then the 24 target points, then RuleName in a
            // 51-byte field. Encode(BlobWriter) writes the same sequence.
            ManufCode = br.ReadInt16();
            DevTypeCode = br.ReadInt16();
            // Enum values read as shorts go through TryParseEnumWithDefault with Undefined as the
            // default and parseerrors passed by ref. Problems recorded there later appear as XML
            // comments.
            FittingRule = Utils.TryParseEnumWithDefault(br.ReadInt16(), TFittingRule.Undefined, ref parseerrors);
            HIType = Utils.TryParseEnumWithDefault(br.ReadInt16(), THIType.Undefined, ref parseerrors);
            VentDiam = br.ReadInt16();
            VentLen = br.ReadInt16();
            ResGain = br.ReadInt16();
            CouplerType = Utils.TryParseEnumWithDefault(br.ReadInt16(), TCouplerType.Undefined, ref parseerrors);
            SignalLevel = br.ReadInt16();
            for(int i=0; i<Target.Length; i++)
                Target[i].Decode(br);
            // RuleName is a fixed 51-byte string field and the last item in the record.
            RuleName = br.ReadStringBytes(51);
        }

        internal void Encode(BlobWriter bw)
        {
            bw.Write(ManufCode);
            bw.Write(DevTypeCode);
            // Enums are written as their underlying short values, the inverse of the
            // TryParseEnumWithDefault reads.
            bw.Write((short)FittingRule);
            bw.Write((short)HIType);
            bw.Write(VentDiam);
            bw.Write(VentLen);
            bw.Write(ResGain);
            bw.Write((short)CouplerType);
            bw.Write(SignalLevel);
            for(int i=0; i<Target.Length; i++)
                Target[i].Encode(bw);
            bw.WriteStringBytes(RuleName, 51);
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            bool bVoid = false;

            stream.Begin();
            // Manufacturer code, device type code, FittingRule and CouplerType are written
            // unconditionally. The enums use their names, so an unset rule appears as the text
            // Undefined. HIType is the only enum that is omitted when Undefined.
            stream.WriteElementString("ManufacturerCode", ManufCode);
            stream.WriteElementString("DeviceTypeCode", DevTypeCode);
            stream.WriteElementString("FittingRule", FittingRule.ToString());
            if(HIType != THIType.Undefined)
                stream.WriteElementString("HearingInstrType", HIType.ToString());
            if(VentDiam != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("VentDiameter", VentDiam/10.0, 1);
            if(VentLen != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("VentLength", VentLen/10.0, 1);
            if(ResGain != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("ResGain", ResGain/10.0, 1);
            stream.WriteElementString("CouplerType", CouplerType.ToString());
            if(SignalLevel != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("SignalLevel", SignalLevel/10.0, 1);
            // Target points are written up to the first sentinel frequency. The returned result
            // depends on bVoid, which only these points set.
            for(int i=0; i<Target.Length; i++)
                if(Target[i].TargetFreq != NoahXmlReader.NotSpecifiedShort)
                {
                    stream.WriteStartElement("TargetCurv");
                    if(Target[i].Encode(stream))
                        bVoid = true;
                    stream.WriteEndElement();
                }
                else break;
            stream.WriteElementString("RuleName", RuleName);
            foreach(string msg in parseerrors)
                stream.WriteComment(msg);

            return stream.EndBegin(bVoid);
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null) return;

            ManufCode = NoahXmlReader.getShortElement(n, "ManufacturerCode", nsmgr, NoahXmlReader.NotSpecifiedShort, 1);
            DevTypeCode = NoahXmlReader.getShortElement(n, "DeviceTypeCode", nsmgr, NoahXmlReader.NotSpecifiedShort, 1);
            // Try2Parse receives the current enum value and the element text, and writes its
            // result back into the same field.
            Utils.Try2Parse(FittingRule, NoahXmlReader.getElementData(n, "FittingRule", nsmgr), out FittingRule);
            Utils.Try2Parse(HIType, NoahXmlReader.getElementData(n, "HearingInstrType", nsmgr), out HIType);
            VentDiam = NoahXmlReader.getShortElement(n, "VentDiameter", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            VentLen = NoahXmlReader.getShortElement(n, "VentLength", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            ResGain = NoahXmlReader.getShortElement(n, "ResGain", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            Utils.Try2Parse(CouplerType, NoahXmlReader.getElementData(n, "CouplerType", nsmgr), out CouplerType);
            SignalLevel = NoahXmlReader.getShortElement(n, "SignalLevel", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            // Decoded targets fill slots from 0, and the next slot's TargetFreq is then set to the
            // sentinel, matching the curve containers.
            XmlNodeList nl = n.SelectNodes("./TargetCurv", nsmgr);
            if(nl != null)
            {
                int i=0;
                foreach(XmlNode c in nl)
                    Target[i++].Decode(c, nsmgr);
                if(i < Target.Length)
                    Target[i].TargetFreq = NoahXmlReader.NotSpecifiedShort;
            }
            RuleName = NoahXmlReader.getElementData(n, "RuleName", nsmgr);
        }
    }

    /// <summary>
    /// One distortion measurement point: a frequency, an input level and three harmonic outputs in
    /// tenths, plus a percentage in hundredths.
    /// </summary>
    public class TTHDDistMeasPoint
    {
        public short Freq;
        public short Input;
        public short Output1Harm;
        public short Output2Harm;
        public short Output3Harm;
        public short THDPct;
        private List<string> parseerrors;

        // for internal use

        internal void Decode(BlobReader br)
        {
            // Six shorts in fixed order; Encode(BlobWriter) writes the same six.
            Freq = br.ReadInt16();
            Input = br.ReadInt16();
            Output1Harm = br.ReadInt16();
            Output2Harm = br.ReadInt16();
            Output3Harm = br.ReadInt16();
            THDPct = br.ReadInt16();
        }

        internal void Encode(BlobWriter bw)
        {
            bw.Write(Freq);
            bw.Write(Input);
            bw.Write(Output1Harm);
            bw.Write(Output2Harm);
            bw.Write(Output3Harm);
            bw.Write(THDPct);
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            stream.Begin();
            // Frequency is always emitted. The other five fields are each skipped when they hold
            // the sentinel.
            stream.WriteElementString("Frequency", Freq);
            if(Input != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("InputLevel", Input/10.0, 1);
            if(Output1Harm != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("Output1Harm", Output1Harm/10.0, 1);
            if(Output2Harm != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("Output2Harm", Output2Harm/10.0, 1);
            if(Output3Harm != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("Output3Harm", Output3Harm/10.0, 1);
            if(THDPct != NoahXmlReader.NotSpecifiedShort)
                stream.WriteElementString("THDPercent", THDPct/100.0, 2);

            foreach(string msg in parseerrors)
                stream.WriteComment(msg);

            // Always reports true to EndBegin, like TTargetPoint.
            return stream.EndBegin(true);
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null) return;

            Freq = NoahXmlReader.getShortElement(n, "Frequency", nsmgr, NoahXmlReader.NotSpecifiedShort, 1);
            Input = NoahXmlReader.getShortElement(n, "InputLevel", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            Output1Harm = NoahXmlReader.getShortElement(n, "Output1Harm", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            Output2Harm = NoahXmlReader.getShortElement(n, "Output2Harm", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            Output3Harm = NoahXmlReader.getShortElement(n, "Output3Harm", nsmgr, NoahXmlReader.NotSpecifiedShort, 10);
            THDPct = NoahXmlReader.getShortElement(n, "THDPercent", nsmgr, NoahXmlReader.NotSpecifiedShort, 100);
        }


        public TTHDDistMeasPoint()
        {
            Freq = NoahXmlReader.NotSpecifiedShort;
            Input = NoahXmlReader.NotSpecifiedShort;
            Output1Harm = NoahXmlReader.NotSpecifiedShort;
            Output2Harm = NoahXmlReader.NotSpecifiedShort;
            Output3Harm = NoahXmlReader.NotSpecifiedShort;
            THDPct = NoahXmlReader.NotSpecifiedShort;
            parseerrors = new List<string>();
        }
    }

    /// <summary>
    /// A condition plus 161 distortion points, serialised like TRECMeas but with MeasPoint
    /// elements.
    /// </summary>
    public class TTHDDistMeas
    {
        public TRHMeasCond MeasCond;
        public TTHDDistMeasPoint[] DistCrv;
        private List<string> parseerrors;

        // constructor
        public TTHDDistMeas()
        {
            MeasCond = new TRHMeasCond();
            // 161 slots, fewer than the 169 used by the other curves. The blob holds all 161.
            DistCrv = new TTHDDistMeasPoint[161];
            parseerrors = new List<string>();
            for(int i=0; i<DistCrv.Length; i++)
                DistCrv[i] = new TTHDDistMeasPoint();
        }

        // for internal use

        internal void Decode(BlobReader br)
        {
            MeasCond.Decode(br);
            for(int i=0; i<DistCrv.Length; i++)
                DistCrv[i].Decode(br);
        }

        internal void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for(int i=0; i<DistCrv.Length; i++)
                DistCrv[i].Encode(bw);
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            bool bVoid = false;

            stream.Begin();

            stream.WriteStartElement("ConditionCode");
            MeasCond.Encode(stream);
            stream.WriteEndElement();

            // Stops at the first sentinel Freq, so a curve with no points writes only
            // ConditionCode.
            for(int i=0; i<DistCrv.Length; i++)
                if(DistCrv[i].Freq != NoahXmlReader.NotSpecifiedShort)
                {
                    stream.WriteStartElement("MeasPoint");
                    if(DistCrv[i].Encode(stream))
                        bVoid = true;
                    stream.WriteEndElement();
                }
                else break;

            foreach(string msg in parseerrors)
                stream.WriteComment(msg);

            return stream.EndBegin(bVoid);
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null) return;

            MeasCond.Decode(n.SelectSingleNode("./ConditionCode", nsmgr), nsmgr);
            XmlNodeList nl = n.SelectNodes("./MeasPoint", nsmgr);
            if(nl != null)
            {
                int i=0;
                foreach(XmlNode c in nl)
                    DistCrv[i++].Decode(c, nsmgr);
                // Ends the decoded run so the XML Encode ignores leftover slots from earlier
                // contents.
                if(i < DistCrv.Length)
                    DistCrv[i].Freq = NoahXmlReader.NotSpecifiedShort;
            }
        }
    }
}
