/*
 * Holds one set of hearing-instrument test measurements and converts it to and from a binary blob
 * and an XML fragment. The set is ten fixed-size arrays of measurement records plus any trailing
 * extension bytes. The binary Decode and Encode walk the arrays in the same order, and each record
 * reads or writes its own fields. The XML Encode and Decode use one child element per record under
 * a "HitData200" element, and place the extension bytes beside that element as Base64. Both
 * formats use the field order and array lengths set in the constructor, so changing either changes
 * the data layout.
 */
using System;
using System.Xml;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit200 {
  public class HitData200 {
    public TFreqMeas[] SPL90;
    public TFreqMeas[] FullOnGain;
    public TFreqMeas[] FreqResp;
    public TBatMeas[] Battery;
    public TTHDDistMeas[] HarmDistortion;
    public TTIMDistMeas[] InterDistortion;
    public EINMeas[] EquivInputNoise;
    public TIOMeas[] IOMeas;
    public TARMeas[] AttackRecover;
    public TFreqMeas[] InductionCoil;
    /// <summary>
    /// Bytes left in the blob after all fixed records. They are kept unparsed so that binary Encode
    /// writes them back unchanged after the records.
    /// </summary>
    public byte[] extensiondata;

    /// <summary>
    /// Each slot gets an instance here, so the Decode and Encode loops can call into every element
    /// without null checks. The lengths are two for nine arrays and four for AttackRecover, 22
    /// records in all, and they set how many records the binary form holds.
    /// </summary>
    public HitData200() {
      SPL90 = new TFreqMeas[2];
      FullOnGain = new TFreqMeas[2];
      FreqResp = new TFreqMeas[2];
      Battery = new TBatMeas[2];
      HarmDistortion = new TTHDDistMeas[2];
      InterDistortion = new TTIMDistMeas[2];
      EquivInputNoise = new EINMeas[2];
      IOMeas = new TIOMeas[2];
      AttackRecover = new TARMeas[4];
      InductionCoil = new TFreqMeas[2];
      for (int i = 0; i < SPL90.Length; i++) {
        SPL90[i] = new TFreqMeas();
      }
      for (int i = 0; i < FullOnGain.Length; i++) {
        FullOnGain[i] = new TFreqMeas();
      }
      for (int i = 0; i < FreqResp.Length; i++) {
        FreqResp[i] = new TFreqMeas();
      }
      for (int i = 0; i < Battery.Length; i++) {
        Battery[i] = new TBatMeas();
      }
      for (int i = 0; i < HarmDistortion.Length; i++) {
        HarmDistortion[i] = new TTHDDistMeas();
      }
      for (int i = 0; i < InterDistortion.Length; i++) {
        InterDistortion[i] = new TTIMDistMeas();
      }
      for (int i = 0; i < EquivInputNoise.Length; i++) {
        EquivInputNoise[i] = new EINMeas();
      }
      for (int i = 0; i < IOMeas.Length; i++) {
        IOMeas[i] = new TIOMeas();
      }
      for (int i = 0; i < AttackRecover.Length; i++) {
        AttackRecover[i] = new TARMeas();
      }
      for (int i = 0; i < InductionCoil.Length; i++) {
        InductionCoil[i] = new TFreqMeas();
      }
    }

    /// <summary>
    /// Fills the records in field order from the reader, then takes the rest of the stream. The
    /// order here must match binary Encode exactly, or every later field is read from the wrong
    /// offset.
    /// </summary>
    internal void Decode(BlobReader br) {
      int i;
      for (i = 0; i < SPL90.Length; i++) {
        SPL90[i].Decode(br);
      }

      for (i = 0; i < FullOnGain.Length; i++) {
        FullOnGain[i].Decode(br);
      }

      for (i = 0; i < FreqResp.Length; i++) {
        FreqResp[i].Decode(br);
      }

      for (i = 0; i < Battery.Length; i++) {
        Battery[i].Decode(br);
      }

      for (i = 0; i < HarmDistortion.Length; i++) {
        HarmDistortion[i].Decode(br);
      }

      for (i = 0; i < InterDistortion.Length; i++) {
        InterDistortion[i].Decode(br);
      }

      for (i = 0; i < EquivInputNoise.Length; i++) {
        EquivInputNoise[i].Decode(br);
      }

      for (i = 0; i < IOMeas.Length; i++) {
        IOMeas[i].Decode(br);
      }

      for (i = 0; i < AttackRecover.Length; i++) {
        AttackRecover[i].Decode(br);
      }

      for (i = 0; i < InductionCoil.Length; i++) {
        InductionCoil[i].Decode(br);
      }

      // Whatever the fixed records did not use. For example, if a 1000-byte stream stands at
      // position 960 here, the last 40 bytes become extensiondata.
      long byteracount = br.BaseStream.Length - br.BaseStream.Position;
      if (byteracount > 0) {
        extensiondata = br.ReadBytes((int)byteracount);
      } else {
        // An empty remainder is stored as null, so binary Encode appends nothing.
        extensiondata = null;
      }
    }

    /// <summary>
    /// Writes the records in the same order that binary Decode reads them, then appends any
    /// extension bytes, so a decoded blob is written back with the same layout.
    /// </summary>
    internal void Encode(BlobWriter bw) {
      int i;
      for (i = 0; i < SPL90.Length; i++) {
        SPL90[i].Encode(bw);
      }

      for (i = 0; i < FullOnGain.Length; i++) {
        FullOnGain[i].Encode(bw);
      }

      for (i = 0; i < FreqResp.Length; i++) {
        FreqResp[i].Encode(bw);
      }

      for (i = 0; i < Battery.Length; i++) {
        Battery[i].Encode(bw);
      }

      for (i = 0; i < HarmDistortion.Length; i++) {
        HarmDistortion[i].Encode(bw);
      }

      for (i = 0; i < InterDistortion.Length; i++) {
        InterDistortion[i].Encode(bw);
      }

      for (i = 0; i < EquivInputNoise.Length; i++) {
        EquivInputNoise[i].Encode(bw);
      }

      for (i = 0; i < IOMeas.Length; i++) {
        IOMeas[i].Encode(bw);
      }

      for (i = 0; i < AttackRecover.Length; i++) {
        AttackRecover[i].Encode(bw);
      }

      for (i = 0; i < InductionCoil.Length; i++) {
        InductionCoil[i].Encode(bw);
      }

      if (extensiondata != null) { bw.Write(extensiondata); }
    }

    /// <summary>
    /// Writes one element per record, wrapping each record in a Begin/EndBegin pair and each array
    /// in an outer pair. Each EndBegin gets whether that record, or any record of that array,
    /// reported data from its own Encode. Every Begin must stay matched with one EndBegin in this
    /// nesting.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream) {
      stream.WriteStartElement("HitData200");//unique element name
      bool hasanydata = false;
      // Outer pair for the SPL90 group. hasanydata is reset after each group so every array
      // reports only its own records.
      stream.Begin();
      for (int i = 0; i < SPL90.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("SPL90");//multi nodes
        if (SPL90[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < FullOnGain.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("FullOnGain");//multi nodes
        if (FullOnGain[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < FreqResp.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("FreqResp");//multi nodes
        if (FreqResp[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < Battery.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("Battery");//multi nodes
        // When Definitions.bDontStripUnusedData is set, battery records are flagged as having data
        // even if their own Encode returns false.
        if (Battery[i].Encode(stream) || Privevex.Noah.ActionConverters.Utility.Definitions.bDontStripUnusedData) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < HarmDistortion.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("HarmDistortion");//multi nodes
        if (HarmDistortion[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < InterDistortion.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("InterDistortion");//multi nodes
        if (InterDistortion[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < EquivInputNoise.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        // The element name is "EINMeas", not the field name. XML Decode looks up the same name, so
        // both must change together.
        stream.WriteStartElement("EINMeas");//multi nodes
        if (EquivInputNoise[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < IOMeas.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("IOMeas");//multi nodes
        if (IOMeas[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < AttackRecover.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("AttackRecover");//multi nodes
        if (AttackRecover[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      hasanydata = false;
      stream.Begin();
      for (int i = 0; i < InductionCoil.Length; i++) {
        bool hasthisdata = false;
        stream.Begin();
        stream.WriteStartElement("InductionCoil");//multi nodes
        if (InductionCoil[i].Encode(stream)) { hasthisdata = true; hasanydata = true; }
        stream.WriteEndElement();
        stream.EndBegin(hasthisdata);
      }
      stream.EndBegin(hasanydata);
      // Closes HitData200 before the extension bytes are written, so "extensiondata" is a sibling
      // of HitData200, not a child. XML Decode searches for it at that level.
      stream.WriteEndElement();
      // Null and zero-length extension data both write no element.
      if (extensiondata != null && extensiondata.Length != 0) { stream.WriteBase64Element("extensiondata", extensiondata); }
      return true;
    }

    /// <summary>
    /// Reads the layout written by XML Encode from the children of srcnode. A missing HitData200
    /// element leaves all records at their current values, but extensiondata is still looked for.
    /// </summary>
    internal void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr) {
      if (srcnode == null) { return; }
      var xn1 = srcnode.SelectSingleNode("HitData200", nsmgr);
      if (xn1 != null) {
        XmlNodeList nlist = xn1.SelectNodes("SPL90", nsmgr);
        if (nlist != null) {
          // Nodes fill slots in document order from index 0. With fewer nodes than slots, the rest
          // keep their current values. The array lengths (two, or four for AttackRecover) cap how
          // many nodes of one name can be taken in.
          int i = 0;
          foreach (XmlNode n in nlist) {
            SPL90[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("FullOnGain", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            FullOnGain[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("FreqResp", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            FreqResp[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("Battery", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            Battery[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("HarmDistortion", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            HarmDistortion[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("InterDistortion", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            InterDistortion[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("EINMeas", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            EquivInputNoise[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("IOMeas", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            IOMeas[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("AttackRecover", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            AttackRecover[i++].Decode(n, nsmgr);
          }
        }
        nlist = xn1.SelectNodes("InductionCoil", nsmgr);
        if (nlist != null) {
          int i = 0;
          foreach (XmlNode n in nlist) {
            InductionCoil[i++].Decode(n, nsmgr);
          }
        }
      }
      // Searched under srcnode, the same parent where XML Encode puts it next to HitData200.
      var xn2 = srcnode.SelectSingleNode("extensiondata", nsmgr);
      if (xn2 != null) {
        string sdat = xn2.InnerText;
        // Blank or absent text leaves extensiondata as it was, instead of clearing it.
        if (!String.IsNullOrWhiteSpace(sdat)) {
          extensiondata = Convert.FromBase64String(sdat);
        }
      }
    }
  }
}
