/*
 * Holds a distortion measurement curve of up to 161 points and converts it between a fixed binary
 * blob layout and XML. Each point has two frequencies with paired input, output and difference
 * levels plus a percentage. TTIMDistMeas hands every codec step to its TRHMeasCond block first and
 * then to each TTIMDistMeasPoint in array order. A Freq1 of -32767 ends the used curve in XML,
 * while the blob form always carries all 161 points, unused ones included.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit100 {
	public class TTIMDistMeasPoint {
    public Int16 Freq1;
    public Int16 Freq2;
    public Int16 Input1;
    public Int16 Input2;
    public Int16 Output1;
    public Int16 Output2;
    public Int16 OutputDif1;
    public Int16 OutputDif2;
    public Int16 TIMPct;
    #region ParseLists

    private List<String> parseerrors;
    #endregion ParseLists

	    /// <summary>
	    /// Every field starts at the -32767 unset marker; because the container checks Freq1, a
	    /// fresh point ends the XML curve.
	    /// </summary>
	    public TTIMDistMeasPoint() {
	      Freq1 = -32767;
	      Freq2 = -32767;
	      Input1 = -32767;
	      Input2 = -32767;
	      Output1 = -32767;
	      Output2 = -32767;
	      OutputDif1 = -32767;
	      OutputDif2 = -32767;
	      TIMPct = -32767;
	      #region ParseLists
	      parseerrors = new List<string>();
	      #endregion ParseLists
	    }
    /// <summary>
    /// Reads nine Int16 values in declaration order; Encode(BlobWriter) must write the same order,
    /// or every later point in the blob would shift.
    /// </summary>
    internal void Decode(BlobReader br) {
      Freq1 = br.ReadInt16();
      Freq2 = br.ReadInt16();
      Input1 = br.ReadInt16();
      Input2 = br.ReadInt16();
      Output1 = br.ReadInt16();
      Output2 = br.ReadInt16();
      OutputDif1 = br.ReadInt16();
      OutputDif2 = br.ReadInt16();
      TIMPct = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw) {
      bw.Write(this.Freq1);
      bw.Write(this.Freq2);
      bw.Write(this.Input1);
      bw.Write(this.Input2);
      bw.Write(this.Output1);
      bw.Write(this.Output2);
      bw.Write(this.OutputDif1);
      bw.Write(this.OutputDif2);
      bw.Write(this.TIMPct);
    }
    internal Boolean Encode(NoahXmlWriter stream) {
      // Freq1 and Freq2 are written raw and unconditionally, so Freq2 appears even when it is
      // -32767, while the level fields below are skipped when unset.
      stream.WriteElementString("Freq1", this.Freq1, true);
      stream.WriteElementString("Freq2", this.Freq2, true);
			// Level fields are stored in tenths and written with one decimal, e.g. Output1 -125
			// becomes -12.5.
			if (this.Input1 != -32767) {
				stream.WriteElementString("Input1", this.Input1 / 10.0, (short)1);
			}
			if (this.Input2 != -32767) {
				stream.WriteElementString("Input2", this.Input2 / 10.0, (short)1);
			}
			if (this.Output1 != -32767) {
				stream.WriteElementString("Output1", this.Output1 / 10.0, (short)1);
			}
			if (this.Output2 != -32767) {
				stream.WriteElementString("Output2", this.Output2 / 10.0, (short)1);
			}
			if (this.OutputDif1 != -32767) {
				stream.WriteElementString("OutputDif1", this.OutputDif1 / 10.0, (short)1);
			}
			if (this.OutputDif2 != -32767) {
				stream.WriteElementString("OutputDif2", this.OutputDif2 / 10.0, (short)1);
			}
			// TIMPct is stored in hundredths, so 37 is written as 0.37.
			if (this.TIMPct != -32767) {
				stream.WriteElementString("TIMPct", this.TIMPct / 100.0, (short)2);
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
      // Every missing element here decodes as 0 rather than the -32767 marker, so a DistPoint
      // lacking Freq1 still counts as present. The factors 10 and 100 mirror Encode's divisions.
      Freq1 = NoahXmlReader.getShortElement(n, "Freq1", nsmgr, 0);
      Freq2 = NoahXmlReader.getShortElement(n, "Freq2", nsmgr, 0);
      Input1 = NoahXmlReader.getShortElement(n, "Input1", nsmgr, 0, 10);
      Input2 = NoahXmlReader.getShortElement(n, "Input2", nsmgr, 0, 10);
      Output1 = NoahXmlReader.getShortElement(n, "Output1", nsmgr, 0, 10);
      Output2 = NoahXmlReader.getShortElement(n, "Output2", nsmgr, 0, 10);
      OutputDif1 = NoahXmlReader.getShortElement(n, "OutputDif1", nsmgr, 0, 10);
      OutputDif2 = NoahXmlReader.getShortElement(n, "OutputDif2", nsmgr, 0, 10);
      TIMPct = NoahXmlReader.getShortElement(n, "TIMPct", nsmgr, 0, 100);
    }
	}

	public class TTIMDistMeas {
    public TRHMeasCond MeasCond;
    public TTIMDistMeasPoint[] DistCrv;
    #region ParseLists
    
    private List<String> parseerrors;
    #endregion ParseLists
    /// <summary>
    /// All 161 slots are created so the codec loops never meet a null element.
    /// </summary>
    public TTIMDistMeas() {
      MeasCond = new TRHMeasCond();
      DistCrv = new TTIMDistMeasPoint[161];
      #region ParseLists
      parseerrors = new List<string>();
      #endregion ParseLists
      
      for (int j=0; j<DistCrv.Length; ++j) {
        DistCrv[j] = new TTIMDistMeasPoint();
      }
    }
    /// <summary>
    /// The blob holds MeasCond followed by all 161 points with no end marker, in the same order
    /// Encode(BlobWriter) writes.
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
      // Stops at the first point whose Freq1 is -32767; needsave is true once any point is
      // written, and the parse-error comments follow the points.
      for (int j=0; j<DistCrv.Length; ++j) {
				if (DistCrv[j].Freq1 == -32767)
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
        // keep their old values.
        if (j < DistCrv.Length)
          DistCrv[j].Freq1 = -32767;
      }
    }
	}

}
