/*
 * Holds a target curve together with device and fitting settings and converts it between a fixed
 * binary blob layout and XML. The blob methods read and write the header fields, 24 TTargetPoint
 * slots and a 51-byte RuleName in one fixed order, storing each enum as its Int16 value. XML
 * output omits unset numeric values (-32767) and stops the target points at the first TargetFreq
 * of -32767. XML input restores that marker after the last decoded point. Entries in parseerrors
 * are written out as XML comments by Encode(NoahXmlWriter).
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit100 {
  public class TTargetCurve {
    public Int16 ManufCode;
    public Int16 DevTypeCode;
		public TFittingRule FittingRule;
		public THIType HIType;
    public Int16 VentDiam;
    public Int16 VentLen;
    public Int16 ResGain;
    public TCouplerType CouplerType;
    public Int16 SignalLevel;
    public TTargetPoint[] Target;
    public String RuleName;
    #region ParseLists

    private List<String> parseerrors;

    #endregion ParseLists
    /// <summary>
    /// Numeric fields start at -32767 and enums at Undefined; RuleName stays null until decoded.
    /// </summary>
    public TTargetCurve() {
      ManufCode = -32767;
      DevTypeCode = -32767;
			FittingRule = TFittingRule.Undefined;
			HIType = THIType.Undefined;
      VentDiam = -32767;
      VentLen = -32767;
      ResGain = -32767;
      CouplerType = TCouplerType.Undefined;
      SignalLevel = -32767;
      this.Target = new TTargetPoint[24];
      #region ParseLists
      parseerrors = new List<string>();
      #endregion ParseLists

      for (int j=0; j<Target.Length; ++j) {
        this.Target[j] = new TTargetPoint();
      }
    }
    internal void Decode(BlobReader br) {
      ManufCode = br.ReadInt16();
      DevTypeCode = br.ReadInt16();
			// Undefined is passed as the default, and parseerrors is passed by ref so the helper
			// can add to the list that Encode writes as comments.
			FittingRule = Utils.TryParseEnumWithDefault(br.ReadInt16(), TFittingRule.Undefined, ref parseerrors);
			HIType = Utils.TryParseEnumWithDefault(br.ReadInt16(), THIType.Undefined, ref parseerrors);
      VentDiam = br.ReadInt16();
      VentLen = br.ReadInt16();
      ResGain = br.ReadInt16();
      CouplerType = Utils.TryParseEnumWithDefault(br.ReadInt16(), TCouplerType.Undefined, ref parseerrors);
      SignalLevel = br.ReadInt16();
      for (int j=0; j<Target.Length; ++j) {
        Target[j].Decode(br);
      }
      // RuleName takes a fixed 51 bytes at the end of the record, and Encode(BlobWriter) writes
      // the same width.
      RuleName = br.ReadStringBytes(51);
    }
    internal void Encode(BlobWriter bw) {
      bw.Write(this.ManufCode);
      bw.Write(this.DevTypeCode);
			// Enums are cast back to Int16, the same width that Decode reads.
			bw.Write((Int16)this.FittingRule);
			bw.Write((Int16)this.HIType);
      bw.Write(this.VentDiam);
      bw.Write(this.VentLen);
      bw.Write(this.ResGain);
      bw.Write((Int16)this.CouplerType);
      bw.Write(this.SignalLevel);
      for (int j=0; j<Target.Length; ++j) {
        Target[j].Encode(bw);
      }
      bw.WriteStringBytes(this.RuleName, 51);
    }
    internal bool Encode(NoahXmlWriter stream) {
      bool needsave = false;
      stream.Begin();
      // ManufCode, DevTypeCode, FittingRule and CouplerType are always written, so an unset enum
      // appears as the text Undefined. HIType is left out when it is Undefined.
      stream.WriteElementString("ManufCode", this.ManufCode, true);
      stream.WriteElementString("DevTypeCode", this.DevTypeCode, true);
			stream.WriteElementString("FittingRule", this.FittingRule.ToString(), false);
			if (this.HIType != THIType.Undefined) {
			  stream.WriteElementString("HIType", this.HIType.ToString(), false);
			}
			// Vent, gain and signal values are stored in tenths, e.g. VentDiam 15 is written as
			// 1.5.
			if (this.VentDiam != -32767) {
				stream.WriteElementString("VentDiam", this.VentDiam / 10.0, (short)1);
			}
			if (this.VentLen != -32767) {
				stream.WriteElementString("VentLen", this.VentLen / 10.0, (short)1);
			}
			if (this.ResGain != -32767) {
				stream.WriteElementString("ResGain", this.ResGain / 10.0, (short)1);
			}
			stream.WriteElementString("CouplerType", this.CouplerType.ToString(), false);
			if (this.SignalLevel != -32767) {
				stream.WriteElementString("SignalLevel", this.SignalLevel / 10.0, (short)1);
			}
			// Stops at the first TargetFreq of -32767; needsave turns true only when a point's
			// Encode returns true.
			for (int j=0; j<Target.Length; ++j) {
				if (Target[j].TargetFreq == -32767)
					break;
        stream.WriteStartElement("TargetPoint");
				if (Target[j].Encode(stream))
					needsave = true;
				stream.WriteEndElement();
			}
			stream.WriteElementString("RuleName", this.RuleName, false);
      #region ParseLists

      foreach (String s1 in parseerrors) {
        stream.WriteComment(s1);
      }

      #endregion ParseLists

      return stream.EndBegin(needsave);
		}
    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr) {
      if (n == null)
        return;
      // Missing numeric elements decode as the -32767 marker, matching the values that Encode
      // leaves out.
      this.ManufCode = NoahXmlReader.getShortElement(n, "ManufCode", nsmgr, -32767);
      this.DevTypeCode = NoahXmlReader.getShortElement(n, "DevTypeCode", nsmgr, -32767);
			// Each enum's current value is passed in along with the element text, and the result
			// is written back through out.
			Utils.Try2Parse(this.FittingRule, NoahXmlReader.getElementData(n, "FittingRule", nsmgr), out this.FittingRule);
			Utils.Try2Parse(this.HIType, NoahXmlReader.getElementData(n, "HIType", nsmgr), out this.HIType);
      this.VentDiam = NoahXmlReader.getShortElement(n, "VentDiam", nsmgr, -32767, 10);
      this.VentLen = NoahXmlReader.getShortElement(n, "VentLen", nsmgr, -32767, 10);
      this.ResGain = NoahXmlReader.getShortElement(n, "ResGain", nsmgr, -32767, 10);
			Utils.Try2Parse(this.CouplerType, NoahXmlReader.getElementData(n, "CouplerType", nsmgr), out this.CouplerType);
      this.SignalLevel = NoahXmlReader.getShortElement(n, "SignalLevel", nsmgr, -32767, 10);
      XmlNodeList tp = n.SelectNodes("TargetPoint", nsmgr);
      if (tp != null) {
        int j = 0;
        foreach (XmlNode n1 in tp) {
          // Assumes there are at most 24 TargetPoint nodes.
          this.Target[j++].Decode(n1, nsmgr);
        }
        // Marks the slot after the last decoded point so Encode stops there; slots beyond it keep
        // their old values.
        if (j < Target.Length)
          Target[j].TargetFreq = -32767;
      }
      this.RuleName = NoahXmlReader.getElementData(n, "RuleName", nsmgr);
    }
  }
}
