/*
 * Holds measurement records and converts each one between a binary blob and XML: a set of
 * conditions (TRHMeasCond), curves of frequency points held in fixed 169-entry arrays, and target
 * points. Every class has a binary Decode/Encode pair that reads and writes its fields in one
 * fixed order, so the two must change together, and an XML Encode/Decode pair keyed by element
 * names. Container classes hand each step on to their TRHMeasCond and then to each point in turn.
 * Constructors start fields at -32767, or 32769 for the two unsigned battery fields. The XML
 * writers skip those values or end a curve at the first point whose Freq holds -32767, and the XML
 * readers use the same values as defaults for most absent elements.
 */
using Privevex.Noah.ActionConverters.Calc;
using System.Collections.Generic;
using System.Xml;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit100
{

    /// <summary>
    /// Measurement conditions used by every container below; it also keeps a list of enum parse
    /// messages that the XML writer emits as comments.
    /// </summary>
    public class TRHMeasCond
    {
        public short ManufCode;
        public short DevTypeCode;
        public TSignalType SignalType;
        public TSignalOutput SignalOutput;
        public short SignalLevel;
        public short SignalFreq;
        public TBattType BattType;
        public TBattPill BattPill;
        public ushort BattVoltage;
        public ushort BattImp;
        public short UseRECoupler;
        public TMeasMode MeasMode;
        public TMeasurement Measurement;
        /// <summary>
        /// Passed by ref to the enum conversions in Decode(BlobReader) and written out as XML
        /// comments by Encode(NoahXmlWriter).
        /// </summary>
        private List<string> parseerrors;

        /// <summary>
        /// Reads 13 16-bit values in exactly the order Encode(BlobWriter) writes them; reordering
        /// either side shifts every later field, including the curve points that follow in the
        /// containing record.
        /// </summary>
        internal void Decode(BlobReader br)
        {
            ManufCode = br.ReadInt16();
            DevTypeCode = br.ReadInt16();
            // Enum fields arrive as raw shorts; each conversion is given Undefined as the fallback
            // and the shared error list.
            SignalType = (TSignalType)Utils.TryParseEnumWithDefault<TSignalType>(br.ReadInt16(), TSignalType.Undefined, ref parseerrors);
            SignalOutput = (TSignalOutput)Utils.TryParseEnumWithDefault<TSignalOutput>(br.ReadInt16(), TSignalOutput.Undefined, ref parseerrors);
            SignalLevel = br.ReadInt16();
            SignalFreq = br.ReadInt16();
            BattType = (TBattType)Utils.TryParseEnumWithDefault<TBattType>(br.ReadInt16(), TBattType.Undefined, ref parseerrors);
            BattPill = (TBattPill)Utils.TryParseEnumWithDefault<TBattPill>(br.ReadInt16(), TBattPill.Undefined, ref parseerrors);
            BattVoltage = br.ReadUInt16();
            BattImp = br.ReadUInt16();
            UseRECoupler = br.ReadInt16();
            MeasMode = (TMeasMode)Utils.TryParseEnumWithDefault<TMeasMode>(br.ReadInt16(), TMeasMode.Undefined, ref parseerrors);
            Measurement = (TMeasurement)Utils.TryParseEnumWithDefault<TMeasurement>(br.ReadInt16(), TMeasurement.Undefined, ref parseerrors);
        }

        /// <summary>
        /// Mirror of Decode(BlobReader): enums are cast back to short, so a decode-then-encode pass
        /// keeps the same layout.
        /// </summary>
        internal void Encode(BlobWriter bw)
        {
            bw.Write(ManufCode);
            bw.Write(DevTypeCode);
            bw.Write((short)SignalType);
            bw.Write((short)SignalOutput);
            bw.Write(SignalLevel);
            bw.Write(SignalFreq);
            bw.Write((short)BattType);
            bw.Write((short)BattPill);
            bw.Write(BattVoltage);
            bw.Write(BattImp);
            bw.Write(UseRECoupler);
            bw.Write((short)MeasMode);
            bw.Write((short)Measurement);
        }

        /// <summary>
        /// Always returns true; the containers take the result as a sign that something was
        /// written.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            stream.WriteElementString("ManufCode", (int)ManufCode, true);
            stream.WriteElementString("DevTypeCode", (int)DevTypeCode, true);
            stream.WriteElementString("SignalType", SignalType.ToString(), false);
            stream.WriteElementString("SignalOutput", SignalOutput.ToString(), false);
            // SignalLevel is stored in tenths, so 725 is written as 72.5 with one decimal; the
            // unset value -32767 leaves the element out.
            if (SignalLevel != -32767)
                stream.WriteElementString("SignalLevel", (double)SignalLevel / 10.0, 1);
            stream.WriteElementString("SignalFreq", (int)SignalFreq, true);
            stream.WriteElementString("BattType", BattType.ToString(), false);
            stream.WriteElementString("BattPill", BattPill.ToString(), false);
            // BattVoltage and BattImp are written unscaled with three decimals; 32769 is their
            // unset value and suppresses the element.
            if (BattVoltage != 32769)
                stream.WriteElementString("BattVoltage", (double)BattVoltage, 3);
            if (BattImp != 32769)
                stream.WriteElementString("BattImp", (double)BattImp, 3);
            // Only 1 writes true; 0 and the unset -32767 both write false, which Decode(XmlNode)
            // reads back as 0.
            stream.WriteElementString("UseRECoupler", UseRECoupler == (short)1 ? "true" : "false", false);
            // MeasMode is the only enum left out when Undefined; the other enums are written by
            // name even when Undefined.
            if (MeasMode != TMeasMode.Undefined)
                stream.WriteElementString("MeasMode", MeasMode.ToString(), false);
            stream.WriteElementString("Measurement", Measurement.ToString(), false);
            foreach (string parseerror in parseerrors)
                stream.WriteComment(parseerror);
            return true;
        }


        /// <summary>
        /// A null node leaves every field as it was. Short fields use -32767 as the default for a
        /// missing element, and the last argument is the scale, so a SignalLevel of 72.5 reads back
        /// as 725, matching the division in Encode.
        /// </summary>
        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null)
            {
                return;
            }
            ManufCode = NoahXmlReader.getShortElement(n, "ManufCode", nsmgr, -32767, (short)1);
            DevTypeCode = NoahXmlReader.getShortElement(n, "DevTypeCode", nsmgr, -32767, (short)1);
            Utils.Try2Parse<TSignalType>(SignalType, NoahXmlReader.getElementData(n, "SignalType", nsmgr), out SignalType);
            Utils.Try2Parse<TSignalOutput>((System.Enum)this.SignalOutput, NoahXmlReader.getElementData(n, "SignalOutput", nsmgr), out SignalOutput);
            SignalLevel = NoahXmlReader.getShortElement(n, "SignalLevel", nsmgr, -32767, (short)10);
            SignalFreq = NoahXmlReader.getShortElement(n, "SignalFreq", nsmgr, -32767, (short)1);
            Utils.Try2Parse<TBattType>((System.Enum)BattType, NoahXmlReader.getElementData(n, "BattType", nsmgr), out BattType);
            Utils.Try2Parse<TBattPill>(BattPill, NoahXmlReader.getElementData(n, "BattPill", nsmgr), out BattPill);
            // Battery values are read without scaling, just as they were written, with 32769 as
            // the default.
            BattVoltage = NoahXmlReader.getUShortElement(n, "BattVoltage", nsmgr, (ushort)32769);
            BattImp = NoahXmlReader.getUShortElement(n, "BattImp", nsmgr, (ushort)32769);
            // A missing or false element gives 0 and true gives 1, so the constructor's -32767
            // does not survive an XML round trip.
            UseRECoupler = NoahXmlReader.getBooleanElement(n, "UseRECoupler", nsmgr, false) ? (short)1 : (short)0;
            Utils.Try2Parse<TMeasMode>(MeasMode, NoahXmlReader.getElementData(n, "MeasMode", nsmgr), out MeasMode);
            Utils.Try2Parse<TMeasurement>((System.Enum)Measurement, NoahXmlReader.getElementData(n, "Measurement", nsmgr), out Measurement);
        }

        /// <summary>
        /// BattType and BattPill are not set here, so they keep their enum's zero value; every
        /// other field starts unset.
        /// </summary>
        public TRHMeasCond()
        {
            ManufCode = -32767;
            DevTypeCode = -32767;
            SignalType = TSignalType.Undefined;
            SignalOutput = TSignalOutput.Undefined;
            SignalLevel = -32767;
            SignalFreq = -32767;
            BattVoltage = (ushort)32769;
            BattImp = (ushort)32769;
            UseRECoupler = -32767;
            MeasMode = TMeasMode.Undefined;
            Measurement = TMeasurement.Undefined;
            this.parseerrors = new List<string>();
        }
    }

    /// <summary>
    /// One curve point: a frequency plus Input and Output, which the XML form holds in tenths.
    /// </summary>
    public class TFreqMeasPoint
    {
        public short Freq;
        public short Input;
        public short Output;
        private readonly List<string> parseerrors;

        /// <summary>
        /// Three 16-bit values in the order Encode(BlobWriter) writes them.
        /// </summary>
        internal void Decode(BlobReader br)
        {
            this.Freq = br.ReadInt16();
            this.Input = br.ReadInt16();
            this.Output = br.ReadInt16();
        }

        /// <summary>
        /// Input and Output are read with a scale of 10 to undo the division done when writing, so
        /// 72.5 becomes 725. Missing values, which the writer leaves out when unset, read as -32767.
        /// </summary>
        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if (n == null)
            {
                return;
            }

            // A missing Freq reads as 0, not -32767, so a point without Freq does not end the
            // curve when a container writes XML.
            this.Freq = NoahXmlReader.getShortElement(n, "Freq", nsmgr, (short)0, (short)1);
            this.Input = NoahXmlReader.getShortElement(n, "Input", nsmgr, (short)-32767, (short)10);
            this.Output = NoahXmlReader.getShortElement(n, "Output", nsmgr, (short)-32767, (short)10);
        }

        internal void Encode(BlobWriter bw)
        {
            bw.Write(Freq);
            bw.Write(Input);
            bw.Write(Output);
        }

        /// <summary>
        /// Freq is always written; Input and Output are divided by ten (725 becomes 72.5) and left
        /// out when unset. Always returns true.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            stream.WriteElementString("Freq", (int)Freq, true);
            if (Input != -32767)
                stream.WriteElementString("Input", (double)Input / 10.0, 1);
            if (Output != -32767)
                stream.WriteElementString("Output", (double)Output / 10.0, 1);
            foreach (string parseerror in parseerrors)
                stream.WriteComment(parseerror);
            return true;
        }

        /// <summary>
        /// All three fields start unset; a Freq of -32767 is what the container writers take as the
        /// end of a curve.
        /// </summary>
        public TFreqMeasPoint()
        {
            Freq = -32767;
            Input = -32767;
            Output = -32767;
            this.parseerrors = new List<string>();
        }
    }

    /// <summary>
    /// A measurement condition plus one curve of up to 169 points.
    /// </summary>
    public class TFreqMeas
    {
        public TRHMeasCond MeasCond;
        public TFreqMeasPoint[] FreqCrv;
        private List<string> parseerrors;

        public TFreqMeas()
        {
            MeasCond = new TRHMeasCond();
            // Every point is allocated up front, so Decode can fill points in place and the binary
            // form always holds all 169.
            FreqCrv = new TFreqMeasPoint[169];
            this.parseerrors = new List<string>();
            for (int Sub = 0; Sub < FreqCrv.Length; Sub++)
                FreqCrv[Sub] = new TFreqMeasPoint();
        }

        /// <summary>
        /// Binary layout is the 13 condition values followed by every point, used or not, so the
        /// record length is fixed at 13 + 169 × 3 = 520 values.
        /// </summary>
        internal void Decode(BlobReader br)
        {
            MeasCond.Decode(br);
            for (int Sub = 0; Sub < FreqCrv.Length; Sub++)
                FreqCrv[Sub].Decode(br);
        }

        internal void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (int Sub = 0; Sub < FreqCrv.Length; Sub++)
                FreqCrv[Sub].Encode(bw);
        }

        /// <summary>
        /// Writes the condition, then points up to the first whose Freq is -32767. The flag xml
        /// becomes true once any point is written and is passed to EndBegin, whose result is
        /// returned; if point 0 is unset, no FreqCrv element appears at all.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            bool xml = false;
            stream.Begin();
            stream.WriteStartElement("MeasCond");
            MeasCond.Encode(stream);
            stream.WriteEndElement();
            for (int Sub = 0; Sub < FreqCrv.Length; Sub++)
            {
                // The first unset Freq ends the curve; points after it are not written even if
                // they are set.
                if (FreqCrv[Sub].Freq == -32767)
                    break;
                stream.WriteStartElement("FreqCrv");
                if (FreqCrv[Sub].Encode(stream))
                    xml = true;
                stream.WriteEndElement();
            }
            foreach (string parseerror in parseerrors)
                stream.WriteComment(parseerror);
            return stream.EndBegin(xml);
        }

        /// <summary>
        /// Fills points in document order from index 0, then marks the next slot's Freq unset so
        /// Encode stops after the decoded points; points beyond that slot keep whatever they held.
        /// The node may hold no more FreqCrv elements than the array's 169 slots.
        /// </summary>
        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if (n == null)
            {
                return;
            }

            // SelectSingleNode gives null when MeasCond is absent, and MeasCond.Decode then
            // returns early, keeping its previous values.
            MeasCond.Decode(n.SelectSingleNode("MeasCond", nsmgr), nsmgr);
            XmlNodeList sl = n.SelectNodes("FreqCrv", nsmgr);
            if (sl != null)
            {
                int index = 0;
                foreach (XmlNode subnode in sl)
                {
                    FreqCrv[index++].Decode(subnode, nsmgr);
                }
                // With exactly 169 nodes no marker is needed, because Encode's loop ends at the
                // array length; with 3 nodes, slots 0 to 2 are filled and slot 3's Freq becomes
                // -32767.
                if (index < FreqCrv.Length)
                {
                    FreqCrv[index].Freq = -32767;
                }
            }
        }
    }

    /// <summary>
    /// A measurement condition plus two curves, OpenEarCrv and OcclEarCrv, of 169 points each.
    /// </summary>
    public class TOcclMeas
    {
        public TRHMeasCond MeasCond;
        public TFreqMeasPoint[] OpenEarCrv;
        public TFreqMeasPoint[] OcclEarCrv;
        private List<string> parseerrors;

        public TOcclMeas()
        {
            MeasCond = new TRHMeasCond();
            OpenEarCrv = new TFreqMeasPoint[169];
            OcclEarCrv = new TFreqMeasPoint[169];
            this.parseerrors = new List<string>();
            for (int Sub = 0; Sub < OpenEarCrv.Length; Sub++)
                OpenEarCrv[Sub] = new TFreqMeasPoint();
            for (int Sub = 0; Sub < OcclEarCrv.Length; Sub++)
                OcclEarCrv[Sub] = new TFreqMeasPoint();
        }

        /// <summary>
        /// Binary order is the condition, then all of OpenEarCrv, then all of OcclEarCrv: 13 + 2 ×
        /// 507 = 1027 values.
        /// </summary>
        internal void Decode(BlobReader br)
        {
            MeasCond.Decode(br);
            for (int Sub = 0; Sub < OpenEarCrv.Length; Sub++)
                OpenEarCrv[Sub].Decode(br);
            for (int Sub = 0; Sub < OcclEarCrv.Length; Sub++)
                OcclEarCrv[Sub].Decode(br);
        }

        internal void Encode(BlobWriter bw)
        {
            MeasCond.Encode(bw);
            for (int Sub = 0; Sub < OpenEarCrv.Length; Sub++)
                OpenEarCrv[Sub].Encode(bw);
            for (int Sub = 0; Sub < OcclEarCrv.Length; Sub++)
                OcclEarCrv[Sub].Encode(bw);
        }


        /// <summary>
        /// Each curve is written as in TFreqMeas; data tracks whether the current curve wrote any
        /// point, while xml tracks whether either curve did.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            bool xml = false;
            bool data = false;
            stream.Begin();
            stream.WriteStartElement("MeasCond");
            MeasCond.Encode(stream);
            stream.WriteEndElement();
            for (int Sub = 0; Sub < OpenEarCrv.Length; Sub++)
            {
                if (OpenEarCrv[Sub].Freq == -32767)
                    break;
                stream.WriteStartElement("OpenEarCrv");
                if (OpenEarCrv[Sub].Encode(stream))
                {
                    xml = true;
                    data = true;
                }
                stream.WriteEndElement();
            }
            // Point Encode always returns true, so data is false only when the first point was
            // unset; point 0 is then written anyway, so each curve element appears at least once.
            if (!data)
            {
                stream.WriteStartElement("OpenEarCrv");
                OpenEarCrv[0].Encode(stream);
                stream.WriteEndElement();
            }
            // Reset so that the second curve's fallback depends only on its own points.
            data = false;
            for (int Sub = 0; Sub < OcclEarCrv.Length; Sub++)
            {
                if (OcclEarCrv[Sub].Freq == -32767)
                    break;
                stream.WriteStartElement("OcclEarCrv");
                if (OcclEarCrv[Sub].Encode(stream))
                {
                    xml = true;
                    data = true;
                }
                stream.WriteEndElement();
            }
            if (!data)
            {
                stream.WriteStartElement("OcclEarCrv");
                OcclEarCrv[0].Encode(stream);
                stream.WriteEndElement();
            }
            foreach (string parseerror in parseerrors)
                stream.WriteComment(parseerror);
            return stream.EndBegin(xml);
        }

        /// <summary>
        /// Each curve uses the same scheme as TFreqMeas: fill from index 0, then mark the next
        /// slot's Freq unset; each curve may hold at most 169 nodes.
        /// </summary>
        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null)
            {
                return;
            }

            MeasCond.Decode(n.SelectSingleNode("MeasCond", nsmgr), nsmgr);
            XmlNodeList sl = n.SelectNodes("OpenEarCrv", nsmgr);
            if (sl != null)
            {
                int index = 0;
                foreach (XmlNode subnode in sl)
                {
                    OpenEarCrv[index++].Decode(subnode, nsmgr);
                }
                if (index < OpenEarCrv.Length)
                {
                    OpenEarCrv[index].Freq = -32767;
                }
            }
            sl = n.SelectNodes("OcclEarCrv", nsmgr);
            if (sl != null)
            {
                int Sub = 0;
                foreach (XmlNode subnode in sl)
                {
                    this.OcclEarCrv[Sub++].Decode(subnode, nsmgr);
                }
                if (Sub < OcclEarCrv.Length)
                {
                    this.OcclEarCrv[Sub].Freq = -32767;
                }
            }
        }
    }

    /// <summary>
    /// A measurement condition plus one 169-point curve, handled like TFreqMeas under the element
    /// name RECDCrv.
    /// </summary>
    public class TRECMeas
    {
        public TRHMeasCond MeasCond;
        public TFreqMeasPoint[] RECDCrv;
        private List<string> parseerrors;

        public TRECMeas()
        {
            this.MeasCond = new TRHMeasCond();
            this.RECDCrv = new TFreqMeasPoint[169];
            this.parseerrors = new List<string>();
            for (int Sub = 0; Sub < this.RECDCrv.Length; ++Sub)
                this.RECDCrv[Sub] = new TFreqMeasPoint();
        }

        /// <summary>
        /// Fixed 520-value binary layout, condition first, then every curve point.
        /// </summary>
        internal void Decode(BlobReader br)
        {
            this.MeasCond.Decode(br);
            for (int Sub = 0; Sub < this.RECDCrv.Length; ++Sub)
                this.RECDCrv[Sub].Decode(br);
        }

        internal void Encode(BlobWriter bw)
        {
            this.MeasCond.Encode(bw);
            for (int Sub = 0; Sub < this.RECDCrv.Length; ++Sub)
                this.RECDCrv[Sub].Encode(bw);
        }

        internal bool Encode(NoahXmlWriter stream)
        {
            bool xml = false;
            stream.Begin();
            stream.WriteStartElement("MeasCond");
            this.MeasCond.Encode(stream);
            stream.WriteEndElement();
            for (int Sub = 0; Sub < this.RECDCrv.Length; ++Sub)
            {
                if (this.RECDCrv[Sub].Freq == -32767)
                    break;
                stream.WriteStartElement("RECDCrv");
                if (this.RECDCrv[Sub].Encode(stream))
                    xml = true;
                stream.WriteEndElement();
            }
            foreach (string parseerror in this.parseerrors)
                stream.WriteComment(parseerror);
            // Unlike the other containers, this discards the EndBegin result and returns xml
            // itself, so the caller learns whether any curve point was written.
            stream.EndBegin(xml);
            return xml;
        }

        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null)
            {
                return;
            }

            this.MeasCond.Decode(n.SelectSingleNode("MeasCond", nsmgr), nsmgr);
            XmlNodeList sl = n.SelectNodes("RECDCrv", nsmgr);
            if (sl != null)
            {
                int index = 0;
                foreach (XmlNode subnode in sl)
                {
                    RECDCrv[index++].Decode(subnode, nsmgr);
                }
                // Marks the slot after the last decoded point so that Encode(NoahXmlWriter) stops
                // there.
                if (index < RECDCrv.Length)
                {
                    this.RECDCrv[index].Freq = -32767;
                }
            }
        }
    }

    /// <summary>
    /// A target frequency with a TargetGain that the XML form holds in tenths.
    /// </summary>
    public class TTargetPoint
    {
        public short TargetFreq;
        public short TargetGain;
        private List<string> parseerrors;

        /// <summary>
        /// Two 16-bit values, frequency then gain, matching Encode(BlobWriter).
        /// </summary>
        internal void Decode(BlobReader br)
        {
            this.TargetFreq = br.ReadInt16();
            this.TargetGain = br.ReadInt16();
        }

        internal void Encode(BlobWriter bw)
        {
            bw.Write(this.TargetFreq);
            bw.Write(this.TargetGain);
        }

        /// <summary>
        /// TargetFreq is always written; TargetGain is divided by ten, so -35 becomes -3.5, and is
        /// left out when unset. Always returns true.
        /// </summary>
        internal bool Encode(NoahXmlWriter stream)
        {
            stream.WriteElementString("TargetFreq", (int)this.TargetFreq, true);
            if (TargetGain != -32767)
                stream.WriteElementString("TargetGain", (double)this.TargetGain / 10.0, 1);
            foreach (string parseerror in this.parseerrors)
                stream.WriteComment(parseerror);
            return true;
        }

        /// <summary>
        /// Unlike TFreqMeasPoint, a missing TargetFreq reads as -32767; TargetGain uses scale 10 to
        /// undo the write, so -3.5 reads back as -35.
        /// </summary>
        internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
        {
            if(n == null)
            {
                return;
            }

            TargetFreq = NoahXmlReader.getShortElement(n, "TargetFreq", nsmgr, -32767, 1);
            this.TargetGain = NoahXmlReader.getShortElement(n, "TargetGain", nsmgr, -32767, 10);
        }

        /// <summary>
        /// Both fields start unset, so a point that was never decoded writes only TargetFreq as
        /// -32767.
        /// </summary>
        public TTargetPoint()
        {
            this.TargetFreq = (short)-32767;
            this.TargetGain = (short)-32767;
            this.parseerrors = new List<string>();
        }
    }
}
