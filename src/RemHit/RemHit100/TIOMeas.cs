/*
 * Holds an input/output measurement curve and converts it between a fixed binary blob layout and
 * XML. TIOMeas owns a measurement-condition block and 61 TIOMeasPoint slots, and each of its codec
 * methods handles MeasCond first and then the points in array order. A value of -32767 marks it as
 * unset. XML output skips unset values and ends the curve at the first point whose Input is unset,
 * and XML input restores that end marker after the last decoded point.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit100 {
	public class TIOMeasPoint {
    public Int16 Input;
    public Int16 Output;
    #region ParseLists
    
    private List<String> parseerrors;
    #endregion ParseLists
    /// <summary>
    /// Reads exactly two Int16 values, Input then Output; Encode(BlobWriter) must keep the same
    /// order.
    /// </summary>
    internal void Decode(BlobReader br) {
      Input = br.ReadInt16();
      Output = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw) {
      bw.Write(this.Input);
      bw.Write(this.Output);
    }
    /// <summary>
    /// Both values start as the -32767 unset marker, so a fresh point ends the XML curve.
    /// </summary>
    public TIOMeasPoint() {
      Input = -32767;
      Output = -32767;
      #region ParseLists
      parseerrors = new List<string>();
      #endregion ParseLists
    }
    /// <summary>
    /// Values are stored in tenths and written with one decimal, e.g. Input 653 becomes 65.3; the
    /// method always returns true.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream) {
			if (this.Input != -32767) {
				stream.WriteElementString("Input", this.Input / 10.0, (short)1);
			}
			if (this.Output != -32767) {
				stream.WriteElementString("Output", this.Output / 10.0, (short)1);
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
      // A missing Input decodes as 0, so a point without Input still counts as present; a
      // missing Output, which the writer leaves out when unset, decodes as -32767.
      Input = NoahXmlReader.getShortElement(n, "Input", nsmgr, 0, 10);
      Output = NoahXmlReader.getShortElement(n, "Output", nsmgr, -32767, 10);
    }
	}

	
	public class TIOMeas {
    public TRHMeasCond MeasCond;
    public TIOMeasPoint[] IOCrv;
    #region ParseLists
    
    private List<String> parseerrors;
    #endregion ParseLists
    
    /// <summary>
    /// All 61 slots are filled so the codec loops never meet a null element.
    /// </summary>
    public TIOMeas() {
      MeasCond = new TRHMeasCond();
      IOCrv = new TIOMeasPoint[61];
      #region ParseLists
      parseerrors = new List<string>();
      #endregion ParseLists
      for (int j=0; j<IOCrv.Length; ++j) {
        IOCrv[j] = new TIOMeasPoint();
      }
    }
    /// <summary>
    /// The blob form has no end marker, so every slot is read, including unused ones.
    /// </summary>
    internal void Decode(BlobReader br) {
      MeasCond.Decode(br);
      for (int j=0; j<IOCrv.Length; ++j) {
        IOCrv[j].Decode(br);
      }
    }
    internal void Encode(BlobWriter bw) {
      MeasCond.Encode(bw);
      for (int j=0; j<IOCrv.Length; ++j) {
        IOCrv[j].Encode(bw);
      }
    }
    internal bool Encode(NoahXmlWriter stream) {
      bool needsave = false;
      stream.Begin();
      stream.WriteStartElement("MeasCond");
      MeasCond.Encode(stream);
      stream.WriteEndElement();
      // needsave turns true once any point is written, since point Encode always returns true; a
      // curve whose first Input is -32767 writes no points.
      for (int j=0; j<IOCrv.Length; ++j) {
				if (IOCrv[j].Input == -32767)
					break;
        stream.WriteStartElement("IOPoint");
				if (IOCrv[j].Encode(stream))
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
      XmlNodeList tp = n.SelectNodes("IOPoint", nsmgr);
      if (tp != null) {
        int j = 0;
        foreach (XmlNode n1 in tp) {
          // Assumes there are no more IOPoint nodes than the 61 slots.
          IOCrv[j++].Decode(n1, nsmgr);
        }
        // Marks the slot after the last decoded point as unset so Encode stops there; slots beyond
        // it keep their old values.
        if (j < IOCrv.Length)
          IOCrv[j].Input = -32767;
      }
    }
	}

}
