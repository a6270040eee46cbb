/*
 * Holds a distortion measurement curve of up to 161 points and converts it between a fixed binary
 * blob layout and XML. TTHDDistMeas hands each codec step to its TRHMeasCond block first and then
 * to each TTHDDistMeasPoint in array order. A Freq of -32767 marks the end of the used curve in
 * XML, while the blob form always carries all 161 points.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit100 {
	public class TTHDDistMeasPoint {
    public Int16 Freq;
    public Int16 Input;
    public Int16 Output1Harm;
    public Int16 Output2Harm;
    public Int16 Output3Harm;
    public Int16 THDPct;
    #region ParseLists

    private List<String> parseerrors;

    #endregion ParseLists
    /// <summary>
    /// Every field starts as the -32767 unset marker, so a new point ends the XML curve.
    /// </summary>
    public TTHDDistMeasPoint() {
      Freq = -32767;
      Input = -32767;
      Output1Harm = -32767;
      Output2Harm = -32767;
      Output3Harm = -32767;
      THDPct = -32767;
      #region ParseLists
      parseerrors = new List<string>();
      #endregion ParseLists
      Freq = -32767;
      Input = -32767;
    }
    /// <summary>
    /// Reads six Int16 values in the order Freq, Input, Output1Harm to Output3Harm, THDPct;
    /// Encode(BlobWriter) writes the same order.
    /// </summary>
    internal void Decode(BlobReader br) {
      Freq = br.ReadInt16();
      Input = br.ReadInt16();
      Output1Harm = br.ReadInt16();
      Output2Harm = br.ReadInt16();
      Output3Harm = br.ReadInt16();
      THDPct = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw) {
      bw.Write(this.Freq);
      bw.Write(this.Input);
      bw.Write(this.Output1Harm);
      bw.Write(this.Output2Harm);
      bw.Write(this.Output3Harm);
      bw.Write(this.THDPct);
    }
    internal Boolean Encode(NoahXmlWriter stream) {
      // Freq is written as a raw integer, the level fields in tenths with one decimal, and THDPct
      // in hundredths with two decimals, e.g. 125 becomes 1.25.
      stream.WriteElementString("TargetFreq", this.Freq, true);
			if (this.Input != -32767) {
				// Input is stored under the element name OutputSPL, and Decode reads it back from
				// that name.
				stream.WriteElementString("OutputSPL", this.Input / 10.0, (short)1);
			}
			if (this.Output1Harm != -32767) {
				stream.WriteElementString("Output1Harm", this.Output1Harm / 10.0, (short)1);
			}
			if (this.Output2Harm != -32767) {
				stream.WriteElementString("Output2Harm", this.Output2Harm / 10.0, (short)1);
			}
			if (this.Output3Harm != -32767) {
				stream.WriteElementString("Output3Harm", this.Output3Harm / 10.0, (short)1);
			}
			if (this.THDPct != -32767) {
				stream.WriteElementString("ThDPct", this.THDPct / 100.0, (short)2);
			}
      #region ParseLists

      foreach (String s1 in parseerrors) {
        stream.WriteComment(s1);
      }

      #endregion ParseLists
      return true;
    }
    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr) {
      if (n == null)
        return;
      // A missing TargetFreq or harmonic value decodes as 0. A missing OutputSPL decodes as
      // -32767, matching Encode, which leaves it out when unset. The factors 10 and 100 mirror
      // Encode's divisions.
      Freq = NoahXmlReader.getShortElement(n, "TargetFreq", nsmgr, 0);
      Input = NoahXmlReader.getShortElement(n, "OutputSPL", nsmgr, -32767, 10);
      Output1Harm = NoahXmlReader.getShortElement(n, "Output1Harm", nsmgr, 0, 10);
      Output2Harm = NoahXmlReader.getShortElement(n, "Output2Harm", nsmgr, 0, 10);
      Output3Harm = NoahXmlReader.getShortElement(n, "Output3Harm", nsmgr, 0, 10);
      THDPct = NoahXmlReader.getShortElement(n, "ThDPct", nsmgr, 0, 100);
    }
  }
	
	
	public class TTHDDistMeas {
    public TRHMeasCond MeasCond;
    public TTHDDistMeasPoint[] DistCrv;
    #region ParseLists

    private List<String> parseerrors;

    #endregion ParseLists
    public TTHDDistMeas() {
      MeasCond = new TRHMeasCond();
      DistCrv = new TTHDDistMeasPoint[161];
      #region ParseLists
      parseerrors = new List<string>();
      #endregion ParseLists

      // All 161 slots are created so the codec loops never meet a null element.
      for (int j=0; j<DistCrv.Length; ++j) {
        DistCrv[j] = new TTHDDistMeasPoint();
      }
    }
    /// <summary>
    /// Reads MeasCond and then all 161 points with no end marker; the order must match
    /// Encode(BlobWriter).
    /// </summary>
    internal void Decode(BlobReader br) {
      MeasCond.Decode(br);
      for (int j=0; j<DistCrv.Length; ++j) {
        DistCrv[j].Decode(br);
      }
    }
    internal void Encode(BlobWriter bw) {
      MeasCond.Encode(bw);
      for (int j=0; j<DistCrv.Length; ++j) {
        DistCrv[j].Encode(bw);
      }
    }
    internal bool Encode(NoahXmlWriter stream) {
      bool needsave = false;
      stream.Begin();
      stream.WriteStartElement("MeasCond");
      MeasCond.Encode(stream);
      stream.WriteEndElement();
      // Stops at the first point whose Freq is -32767; needsave is true once any point has been
      // written.
      for (int j=0; j<DistCrv.Length; ++j) {
				if (DistCrv[j].Freq == -32767)
					break;
        stream.WriteStartElement("DistPoint");
				if (DistCrv[j].Encode(stream))
					needsave = true;
				stream.WriteEndElement();
			}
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
      MeasCond.Decode(n.SelectSingleNode("MeasCond", nsmgr), nsmgr);
      XmlNodeList tp = n.SelectNodes("DistPoint", nsmgr);
      if (tp != null) {
        int j = 0;
        foreach (XmlNode n1 in tp) {
          // Assumes there are at most 161 DistPoint nodes.
          DistCrv[j++].Decode(n1, nsmgr);
        }
        // Sets the end marker after the last decoded point so Encode stops there; slots beyond it
        // keep their old data.
        if (j < DistCrv.Length)
          DistCrv[j].Freq = -32767;
      }
    }
	}

}
