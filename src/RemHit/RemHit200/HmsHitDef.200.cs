/*
 * Defines a frequency-response measurement: a condition block followed by a fixed array of points,
 * with binary and XML conversion for each part. Unset values are kept as sentinels, -32767 for
 * signed fields and 32769 for unsigned ones, and the XML writers leave out or mark these. Level
 * values are held in tenths and scaled by ten in XML. In the XML form, a point with Freq -32767
 * marks the end of the curve. Binary Decode and Encode each read or write the whole fixed layout
 * in a single order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit200 {
  /// <summary>
  /// Conditions a measurement was taken under. In binary it is thirteen 16-bit values, read and
  /// written in declaration order.
  /// </summary>
  public class TRHMeasCond {
    public short ManufCode;
    public short DevTypeCode;
    public TSignalType SignalType;
    public TSignalOutput SignalOutput;
    public short SignalLevel;//resolution 0.1
    public short SignalFreq;
    public TBattType BattType;
    public TBattPill BattPill;
    /// <summary>
    /// 32769 marks unset for this and BattImp, as the constructor and XML Encode show.
    /// </summary>
    public ushort BattVoltage;
    public ushort BattImp;
    public short UseRECoupler;
    public TMeasMode MeasMode;
    public TMeasurement Measurement;
    
    
    /// <summary>
    /// Passed by ref to the enum parsing in binary Decode. XML Encode writes each entry as an XML
    /// comment.
    /// </summary>
    private List<string> parseerrors;

    internal void Decode(BlobReader br) {
      ManufCode = br.ReadInt16();
      DevTypeCode = br.ReadInt16();
      // An out-of-range enum code does not throw. The Undefined default is used, and the call is
      // given the error list.
      SignalType = Utils.TryParseEnumWithDefault(br.ReadInt16(), TSignalType.Undefined, ref parseerrors);
      SignalOutput = Utils.TryParseEnumWithDefault(br.ReadInt16(), TSignalOutput.Undefined, ref parseerrors);
      SignalLevel = br.ReadInt16();
      SignalFreq = br.ReadInt16();
      BattType = Utils.TryParseEnumWithDefault(br.ReadInt16(), TBattType.Undefined, ref parseerrors);
      BattPill = Utils.TryParseEnumWithDefault(br.ReadInt16(), TBattPill.Undefined, ref parseerrors);
      BattVoltage = br.ReadUInt16();
      BattImp = br.ReadUInt16();
      UseRECoupler = br.ReadInt16();
      MeasMode = Utils.TryParseEnumWithDefault(br.ReadInt16(), TMeasMode.Undefined, ref parseerrors);
      Measurement = Utils.TryParseEnumWithDefault(br.ReadInt16(), TMeasurement.Undefined, ref parseerrors);
    }

    /// <summary>
    /// Enums are cast back to 16-bit codes, so a binary round trip keeps the layout binary Decode
    /// expects.
    /// </summary>
    internal void Encode(BlobWriter bw) {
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
    /// Writes every field, leaving some out when they hold their unset value, then any recorded
    /// parse errors as comments. It always passes true to EndBegin.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream) {
      stream.Begin();
      stream.WriteElementString("ManufCode", (int)ManufCode, true);
      stream.WriteElementString("DevTypeCode", (int)DevTypeCode, true);
      stream.WriteElementString("SignalType", SignalType.ToString(), false);
      stream.WriteElementString("SignalOutput", SignalOutput.ToString(), false);
      // Stored in tenths. For example, 655 is written as 65.5, and the -32767 sentinel writes no
      // element.
      if (SignalLevel != -32767) {
        stream.WriteElementString("SignalLevel", SignalLevel / 10.0, 1);
      }
      stream.WriteElementString("SignalFreq", (int)SignalFreq, true);
      stream.WriteElementString("BattType", BattType.ToString(), false);
      stream.WriteElementString("BattPill", BattPill.ToString(), false);
      // Written without scaling, with three decimals. The 32769 sentinel writes no element.
      if (BattVoltage != 32769) {
        stream.WriteElementString("BattVoltage", (double)BattVoltage, 3);
      }
      if (BattImp != 32769) {
        stream.WriteElementString("BattImp", (double)BattImp, 3);
      }
      // Only 1 becomes "true". Every other value, including the -32767 default, becomes "false",
      // and XML Decode turns that back into 0.
      stream.WriteElementString("UseRECoupler", UseRECoupler == 1 ? "true" : "false", false);
      // MeasMode is left out when Undefined. Measurement is always written.
      if (MeasMode != TMeasMode.Undefined) {
        stream.WriteElementString("MeasMode", MeasMode.ToString(), false);
      }
      stream.WriteElementString("Measurement", Measurement.ToString(), false);
      foreach (String err in parseerrors) {
        stream.WriteComment(err);
      }
      return stream.EndBegin(true);
    }

    /// <summary>
    /// Reads each field back from the child elements of n. Missing numeric elements fall back to
    /// the same sentinels the constructor uses.
    /// </summary>
    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr) {
      if (n == null) { return; }

      ManufCode = NoahXmlReader.getShortElement(n, "ManufCode", nsmgr, -32767);
      DevTypeCode = NoahXmlReader.getShortElement(n, "DevTypeCode", nsmgr, -32767);
      #region SignalType, SignalOutput, SignalLevel, SignalFreq, BattType, BattPill, BattVoltage, BattImp
      Utils.Try2Parse(SignalType, NoahXmlReader.getElementData(n, "SignalType", nsmgr), out SignalType);
      Utils.Try2Parse(SignalOutput, NoahXmlReader.getElementData(n, "SignalOutput", nsmgr), out SignalOutput);
      // The factor 10 pairs with the division by ten in XML Encode, so "65.5" is read back as
      // tenths.
      SignalLevel = NoahXmlReader.getShortElement(n, "SignalLevel", nsmgr, -32767, 10);
      SignalFreq = NoahXmlReader.getShortElement(n, "SignalFreq", nsmgr, -32767);
      Utils.Try2Parse(BattType, NoahXmlReader.getElementData(n, "BattType", nsmgr), out BattType);
      Utils.Try2Parse(BattPill, NoahXmlReader.getElementData(n, "BattPill", nsmgr), out BattPill);

      BattVoltage = NoahXmlReader.getUShortElement(n, "BattVoltage", nsmgr, 32769);
      BattImp = NoahXmlReader.getUShortElement(n, "BattImp", nsmgr, 32769);
      // A missing element counts as false, so this field becomes 0, not the constructor's -32767.
      UseRECoupler = NoahXmlReader.getBooleanElement(n, "UseRECoupler", nsmgr, false) ? (short)1 : (short)0;
      #endregion
      Utils.Try2Parse(MeasMode, NoahXmlReader.getElementData(n, "MeasMode", nsmgr), out MeasMode);
      Utils.Try2Parse(Measurement, NoahXmlReader.getElementData(n, "Measurement", nsmgr), out Measurement);
    }

    /// <summary>
    /// Starts every field at its unset sentinel or Undefined, so a record never decoded is written
    /// out as empty.
    /// </summary>
    public TRHMeasCond() {
      ManufCode = -32767;
      DevTypeCode = -32767;
      SignalType = TSignalType.Undefined;
      SignalOutput = TSignalOutput.Undefined;
      SignalLevel = -32767;
      SignalFreq = -32767;
      BattType = TBattType.Undefined;
      BattPill = TBattPill.Undefined;
      BattVoltage = 32769;
      BattImp = 32769;
      UseRECoupler = -32767;
      MeasMode = TMeasMode.Undefined;
      Measurement = TMeasurement.Undefined;
      parseerrors = new List<string>();
    }
  }
  
  /// <summary>
  /// One point of a frequency curve. Input and Output are held in tenths, and Freq -32767 marks the
  /// first point not in use.
  /// </summary>
  public class TFreqMeasPoint {

    public short Freq;
    public short Input;
    public short Output;
    
    private List<string> parseerrors;

    internal void Decode(BlobReader br) {
      Freq = br.ReadInt16();
      Input = br.ReadInt16();
      Output = br.ReadInt16();
    }

    internal void Encode(BlobWriter bw) {
      bw.Write(Freq);
      bw.Write(Input);
      bw.Write(Output);
    }

    /// <summary>
    /// Input and Output are written divided by ten with one decimal, so 123 becomes "12.3". The
    /// -32767 sentinel is written raw with no decimals, so it is not shown as -3276.7.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream) {
      stream.Begin();
      stream.WriteElementString("Freq", (int)Freq, true);
      if (Input != -32767) { stream.WriteElementString("Input", Input / (double)10, 1); } else { stream.WriteElementString("Input", (double)Input, 0); }
      if (Output != -32767) { stream.WriteElementString("Output", Output / (double)10, 1); } else { stream.WriteElementString("Output", (double)Output, 0); }

      foreach (String err in parseerrors) {
        stream.WriteComment(err);
      }

      return stream.EndBegin(true);
    }


    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr) {
      if (n == null) { return; }

      Freq = NoahXmlReader.getShortElement(n, "Freq", nsmgr, -32767);
      // The unset marker is written raw as -32767 and is read back unscaled.
      #region Input
      Input = NoahXmlReader.getElementData(n, "Input", nsmgr) == "-32767" ? (short)-32767 : NoahXmlReader.getShortElement(n, "Input", nsmgr, -32767, 10);
      #endregion

      #region Output
      Output = NoahXmlReader.getElementData(n, "Output", nsmgr) == "-32767" ? (short)-32767 : NoahXmlReader.getShortElement(n, "Output", nsmgr, -32767, 10);
      #endregion
    }

    public TFreqMeasPoint() {
      Freq = -32767;
      Input = -32767;
      Output = -32767;
      parseerrors = new List<string>();
    }
  }

  /// <summary>
  /// One measured curve: the conditions and a 169-point array, converted together in both formats.
  /// </summary>
  public class TFreqMeas {
    public TRHMeasCond MeasCond;
    public TFreqMeasPoint[] FreqCrv;
    
    private List<string> parseerrors;


    public TFreqMeas() {
      MeasCond = new TRHMeasCond();
      // The binary form always holds all 169 points. The XML form holds only those before the
      // first point with Freq -32767.
      FreqCrv = new TFreqMeasPoint[169];
      parseerrors = new List<string>();
      for (int i = 0; i < FreqCrv.Length; i++) {
        FreqCrv[i] = new TFreqMeasPoint();
      }
    }

    /// <summary>
    /// Conditions come first, then every point in order, matching binary Encode.
    /// </summary>
    internal void Decode(BlobReader br) {
      MeasCond.Decode(br);
      for (int i = 0; i < FreqCrv.Length; i++) {
        FreqCrv[i].Decode(br);
      }
    }

    internal void Encode(BlobWriter bw) {
      MeasCond.Encode(bw);
      for (int i = 0; i < FreqCrv.Length; i++) {
        FreqCrv[i].Encode(bw);
      }
    }


    /// <summary>
    /// Points are written until the first Freq -32767, so a curve of 40 points writes 40 Meas_Point
    /// elements. The result passed to EndBegin is true only if at least one point's Encode returned
    /// true.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream) {
      bool bWriteData = false;
      stream.Begin();
      stream.WriteStartElement(NoahXmlReader.TagNames.Meas_Cond);
      MeasCond.Encode(stream);
      stream.WriteEndElement();

      for (int i = 0; i < FreqCrv.Length; i++) {
        // A point with Freq -32767 ends the curve, and points after it are not written, even if
        // they hold values.
        if (FreqCrv[i].Freq == -32767) { break; }
        stream.WriteStartElement(NoahXmlReader.TagNames.Meas_Point);
        if (FreqCrv[i].Encode(stream)) { bWriteData = true; }
        stream.WriteEndElement();
      }
      foreach (String err in parseerrors) {
        stream.WriteComment(err);
      }
      return stream.EndBegin(bWriteData);
    }


    /// <summary>
    /// Fills the conditions and then the points in document order, from index 0. A document with
    /// more than 169 points indexes past the end of the array.
    /// </summary>
    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr) {
      if (n == null) { return; }

      MeasCond.Decode(n.SelectSingleNode(NoahXmlReader.TagNames.Meas_Cond, nsmgr), nsmgr);

      XmlNodeList nlist = n.SelectNodes(NoahXmlReader.TagNames.Meas_Point, nsmgr);
      if (nlist != null) {
        int i = 0;
        foreach (XmlNode n1 in nlist) {
          FreqCrv[i++].Decode(n1, nsmgr);
        }
        // Marks the end of a shorter curve. For example, after 40 points FreqCrv[40].Freq becomes
        // -32767, so XML Encode stops there. Slots after it keep their old values, and binary
        // Encode still writes them.
        if (i < FreqCrv.Length) { FreqCrv[i].Freq = -32767; }
      }
    }
  }
}
