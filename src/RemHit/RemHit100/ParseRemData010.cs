/*
 * Holds one measurement set as fixed-size arrays of sub-records and converts it between a
 * positional binary blob and an XML REMEASURE element. The binary Decode and Encode walk the same
 * fields in the same order, so the blob carries no tags. Any bytes left after RECoupler are kept
 * as extension data and written back unchanged. The XML Encode writes each group between Begin and
 * EndBegin calls, passing a flag that says whether any item in the group reported data. The XML
 * Decode selects the same element names back into the slots the constructor built, and
 * ParseRemData100 runs the binary path over a MemoryStream, logging and rethrowing any exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Privevex.Noah.ActionConverters.Utility;
using System.Xml.XPath;


namespace Privevex.Noah.ActionConverters.RemHit.RemHit100
{
  public class RemData100
  {
    public TTargetCurve[] Target;
    public TFreqMeas REUR;
    public TFreqMeas REOR;
    public TFreqMeas[] REIR;
    public TFreqMeas[] REAR;
    public TIOMeas[] IOMeas;
    public TTHDDistMeas[] HrmDistortion;
    public TOcclMeas[] Occlusion;
    public TRECMeas RECoupler;
    /// <summary>
    /// Bytes left in the blob after RECoupler was read, or null when none remain, in which case the
    /// binary Encode appends nothing.
    /// </summary>
    public byte[] extensiondata;
    /// <summary>
    /// Each entry is emitted as an XML comment at the end of the XML Encode.
    /// </summary>
    List<string> parseerrors;
    /// <summary>
    /// Every slot and single record is created here, so both codecs can call into each one without
    /// null checks. The array lengths (3 targets, 5 REIR, 5 REAR, 5 IO, 3 distortion, 3 occlusion)
    /// fix the binary layout and cap how many XML elements of each kind can be read.
    /// </summary>
    public RemData100()
    {
      Target = new TTargetCurve[3];
      REUR = new TFreqMeas();
      REOR = new TFreqMeas();
      REIR = new TFreqMeas[5];
      REAR = new TFreqMeas[5];
      IOMeas = new TIOMeas[5];
      HrmDistortion = new TTHDDistMeas[3];
      Occlusion = new TOcclMeas[3];
      RECoupler = new TRECMeas();
      parseerrors = new List<string>();
      for (int cnt = 0; cnt < Target.Length; cnt++)
      {
        Target[cnt] = new TTargetCurve();
      }
      for (int cnt = 0; cnt < REIR.Length; cnt++)
      {
        REIR[cnt] = new TFreqMeas();
      }
      for (int cnt = 0; cnt < REAR.Length; cnt++)
      {
        REAR[cnt] = new TFreqMeas();
      }
      for (int cnt = 0; cnt < IOMeas.Length; cnt++)
      {
        IOMeas[cnt] = new TIOMeas();
      }
      for (int cnt = 0; cnt < HrmDistortion.Length; cnt++)
      {
        HrmDistortion[cnt] = new TTHDDistMeas();
      }
      for (int cnt = 0; cnt < Occlusion.Length; cnt++)
      {
        Occlusion[cnt] = new TOcclMeas();
      }
    }
    /// <summary>
    /// Reads fields in exactly the order the binary Encode writes them. Reordering either method,
    /// or changing an array length, shifts every later field and mis-reads the rest of the blob.
    /// </summary>
    internal void Decode(BlobReader br)
    {
      for (int cnt = 0; cnt < Target.Length; cnt++)
      {
        Target[cnt].Decode(br);
      }

      REUR.Decode(br);
      REOR.Decode(br);

      for (int cnt = 0; cnt < REIR.Length; cnt++)
      {
        REIR[cnt].Decode(br);
      }
      for (int cnt = 0; cnt < REAR.Length; cnt++)
      {
        REAR[cnt].Decode(br);
      }

      for (int cnt = 0; cnt < IOMeas.Length; cnt++)
      {
        IOMeas[cnt].Decode(br);
      }

      for (int cnt = 0; cnt < HrmDistortion.Length; cnt++)
      {
        HrmDistortion[cnt].Decode(br);
      }

      for (int cnt = 0; cnt < Occlusion.Length; cnt++)
      {
        Occlusion[cnt].Decode(br);
      }

      RECoupler.Decode(br);
      // Whatever the fixed records did not consume is kept verbatim. For example, a 1000-byte blob
      // whose records end at position 960 leaves l = 40, and those 40 bytes go into extensiondata.
      long l = br.BaseStream.Length - br.BaseStream.Position;
      if (l > 0)
      {
        extensiondata = br.ReadBytes((int)l);
      }
      else
      {
        extensiondata = null;
      }
    }

    internal void Encode(BlobWriter bw)
    {
      for (int cnt = 0; cnt < Target.Length; cnt++)
      {
        Target[cnt].Encode(bw);
      }

      REUR.Encode(bw);
      REOR.Encode(bw);

      for (int cnt = 0; cnt < REIR.Length; cnt++)
      {
        REIR[cnt].Encode(bw);
      }
      for (int cnt = 0; cnt < REAR.Length; cnt++)
      {
        REAR[cnt].Encode(bw);
      }

      for (int cnt = 0; cnt < IOMeas.Length; cnt++)
      {
        IOMeas[cnt].Encode(bw);
      }

      for (int cnt = 0; cnt < HrmDistortion.Length; cnt++)
      {
        HrmDistortion[cnt].Encode(bw);
      }

      for (int cnt = 0; cnt < Occlusion.Length; cnt++)
      {
        Occlusion[cnt].Encode(bw);
      }

      RECoupler.Encode(bw);

      // Appending the kept tail gives the re-encoded blob the same trailing bytes the decoded one
      // had.
      if (extensiondata != null)
        bw.Write(extensiondata);
    }

    /// <summary>
    /// Writes REMEASURE with one group per field. The data and idata flags tell EndBegin whether
    /// anything inside a group or a single item was written, while the method itself returns true
    /// whatever the groups report.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream)
    {
      stream.WriteStartElement("REMEASURE");

      bool data = false;
      stream.Begin();
      for (int cnt = 0; cnt < Target.Length; cnt++)
      {
        bool idata = false;
        stream.Begin();
        stream.WriteStartElement("TARGET_CURVE");

        if (Target[cnt].Encode(stream))
        {
          idata = true;
          data = true;
        }

        stream.WriteEndElement();
        stream.EndBegin(idata);
      }
      stream.EndBegin(data);

      stream.Begin();
      stream.WriteStartElement("REUR");
      data = REUR.Encode(stream);
      stream.WriteEndElement();
      stream.EndBegin(data);

      stream.Begin();
      stream.WriteStartElement("REOR");
      data = REOR.Encode(stream);
      stream.WriteEndElement();
      stream.EndBegin(data);

      // data is cleared before each array group so an earlier group's result does not carry over;
      // the single-record groups assign it outright.
      data = false;
      stream.Begin();
      for (int cnt = 0; cnt < REIR.Length; cnt++)
      {
        bool idata = false;
        stream.Begin();
        stream.WriteStartElement("REIR");
        if (REIR[cnt].Encode(stream))
        {
          idata = true;
          data = true;
        }

        stream.WriteEndElement();
        stream.EndBegin(idata);
      }
      stream.EndBegin(data);

      data = false;
      stream.Begin();
      for (int cnt = 0; cnt < REAR.Length; cnt++)
      {
        bool idata = false;
        stream.Begin();
        // REAR entries are written as READ elements and Decode selects READ, so the two names must
        // change together.
        stream.WriteStartElement("READ");
        if (REAR[cnt].Encode(stream))
        {
          idata = true;
          data = true;
        }

        stream.WriteEndElement();
        stream.EndBegin(idata);
      }
      stream.EndBegin(data);

      data = false;
      stream.Begin();
      for (int cnt = 0; cnt < IOMeas.Length; cnt++)
      {
        bool idata = false;
        stream.Begin();
        stream.WriteStartElement("IO_PBC");
        if (IOMeas[cnt].Encode(stream))
        {
          idata = true;
          data = true;
        }

        stream.WriteEndElement();
        stream.EndBegin(idata);
      }
      stream.EndBegin(data);
      
      data = false;
      stream.Begin();
      for (int cnt = 0; cnt < HrmDistortion.Length; cnt++)
      {
        bool idata = false;
        stream.Begin();
        stream.WriteStartElement("HARMONIC_DIST");
        if (HrmDistortion[cnt].Encode(stream))
        {
          idata = true;
          data = true;
        }

        stream.WriteEndElement();
        stream.EndBegin(idata);
      }
      stream.EndBegin(data);

      data = false;
      stream.Begin();
      for (int cnt = 0; cnt < Occlusion.Length; cnt++)
      {
        bool idata = false;
        stream.Begin();
        stream.WriteStartElement("OCCLUSION");
        if (Occlusion[cnt].Encode(stream))
        {
          idata = true;
          data = true;
        }

        stream.WriteEndElement();
        stream.EndBegin(idata);
      }
      stream.EndBegin(data);

      data = false;
      stream.Begin();
      stream.WriteStartElement("RE_COUPLER");
      data = RECoupler.Encode(stream);
      stream.WriteEndElement();
      stream.EndBegin(data);

      // HMS_EXTENSION is written after REMEASURE is closed, as its sibling. This is why Decode
      // looks for it on srcnode rather than inside REMEASURE.
      stream.WriteEndElement();

      if (extensiondata != null && extensiondata.Length > 0)
        stream.WriteBase64Element("HMS_EXTENSION", extensiondata);

      foreach (string s in parseerrors)
      {
        stream.WriteComment(s);
      }

      return true;
    }

    /// <summary>
    /// Fills the pre-built records from XML; a null node or an absent element leaves the
    /// constructor's defaults in place.
    /// </summary>
    internal void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
    {
      if (srcnode == null)
        return;

      XmlNode n = srcnode.SelectSingleNode("REMEASURE", nsmgr);
      if (n != null)
      {
        XmlNodeList nl = n.SelectNodes("TARGET_CURVE", nsmgr);
        if (nl != null)
        {
          int cnt = 0;
          // Nodes fill slots in document order from 0. More nodes than the array holds, such as a
          // fourth TARGET_CURVE, index past the end and throw IndexOutOfRangeException; the other
          // lists below follow the same rule.
          foreach (XmlNode ni in nl)
          {
            Target[cnt++].Decode(ni, nsmgr);
          }
        }

        REUR.Decode(n.SelectSingleNode("REUR", nsmgr), nsmgr);
        REOR.Decode(n.SelectSingleNode("REOR", nsmgr), nsmgr);

        nl = n.SelectNodes("REIR", nsmgr);
        if (nl != null)
        {
          int cnt = 0;
          foreach (XmlNode ni in nl)
          {
            REIR[cnt++].Decode(ni, nsmgr);
          }
        }

        nl = n.SelectNodes("READ", nsmgr);
        if (nl != null)
        {
          int cnt = 0;
          foreach (XmlNode ni in nl)
          {
            REAR[cnt++].Decode(ni, nsmgr);
          }
        }

        nl = n.SelectNodes("IO_PBC", nsmgr);
        if (nl != null)
        {
          int cnt = 0;
          foreach (XmlNode ni in nl)
          {
            IOMeas[cnt++].Decode(ni, nsmgr);
          }
        }

        nl = n.SelectNodes("HARMONIC_DIST", nsmgr);
        if (nl != null)
        {
          int cnt = 0;
          foreach (XmlNode ni in nl)
          {
            HrmDistortion[cnt++].Decode(ni, nsmgr);
          }
        }

        nl = n.SelectNodes("OCCLUSION", nsmgr);
        if (nl != null)
        {
          int cnt = 0;
          foreach (XmlNode ni in nl)
          {
            Occlusion[cnt++].Decode(ni, nsmgr);
          }
        }
        RECoupler.Decode(n.SelectSingleNode("RE_COUPLER", nsmgr), nsmgr);
      }

      n = srcnode.SelectSingleNode("HMS_EXTENSION", nsmgr);
      if (n != null)
      {
        string s = n.InnerText;
        // Blank text leaves extensiondata as it was, and text that is not valid base64 makes
        // Convert.FromBase64String throw a FormatException.
        if (!string.IsNullOrWhiteSpace(s))
          extensiondata = Convert.FromBase64String(s);
      }
    }
  }

  /// <summary>
  /// Static entry points for the binary form of RemData100.
  /// </summary>
  public class ParseRemData100
  {
    public static RemData100 ParseData(byte[] _data)
    {
      try
      {
        using (MemoryStream ms = new MemoryStream(_data))
        {
          using (BlobReader br = new BlobReader(ms))
          {
            RemData100 data = new RemData100();
            data.Decode(br);
            return data;
          }
        }
      }
      catch (Exception ex)
      {
        // The exception is logged and rethrown with a bare throw, so callers still see the
        // original stack trace.
        ActionLog.log.ErrorFormat("ParseRemData100.ParseData: Exception: {0}", ex);
        throw;
      }
    }

    public static byte[] Encode(RemData100 _data)
    {
      try
      {
        using (MemoryStream ms = new MemoryStream())
        {
          using (BlobWriter bw = new BlobWriter(ms))
          {
            _data.Encode(bw);
          }
          // ToArray runs after the writer's using block has ended, so the writer is finished
          // before the bytes are copied; MemoryStream.ToArray still works once the stream is
          // closed.
          return ms.ToArray();
        }
      }
      catch (Exception ex)
      {
        ActionLog.log.ErrorFormat("ParseRemData100.Encode: Exception: {0}", ex);
        throw;
      }
    }

  }
}
