/*
 * Defines measurement records for a battery current curve, attack and release curves, and an EIN
 * curve. Each record has a binary codec over BlobReader and BlobWriter and an XML codec over
 * NoahXmlWriter and XmlNode. The binary methods always read or write every slot of the fixed-size
 * arrays in field order, so the blob layout depends only on those lengths.
 * Definitions.notassignedS marks an unset value: XML Encode omits unset scalars and stops a curve
 * at its first unset point. XML Decode writes that marker into the slot after the last point it
 * read, so a later Encode stops at the same place. Several values are held in tenths and divided
 * by 10 on output.
 */
using System;
using System.Xml;
using Privevex.Noah.ActionConverters.Utility;
using System.Xml.XPath;


namespace Privevex.Noah.ActionConverters.RemHit.RemHit200
{
  /// <summary>
  /// One battery curve point; both fields start as notassignedS until decoded.
  /// </summary>
  public class TBatMeasPoint
  {
    public Int16 Freq;
    public Int16 Current;
    internal void Decode(BlobReader br)
    {
      Freq = br.ReadInt16();
      Current = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw)
    {
      bw.Write(Freq);
      bw.Write(Current);
    }

    /// <summary>
    /// Writes nothing unless Freq is set. Current is written only alongside a set Freq and without
    /// scaling, and the result reports whether Freq was present.
    /// </summary>
    internal bool Encode(NoahXmlWriter stream)
    {
      bool data = false;

      stream.Begin();
      if (Freq != Definitions.notassignedS)
      {
        data = true;
        stream.WriteElementString("FREQUENCY", (int)Freq, false);
        if (Current != Definitions.notassignedS)
        {
          stream.WriteElementString("BATTERY_CURRENT", (double)Current, 2);
        }
      }

      return stream.EndBegin(data);
    }

    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
    {
      if (n == null)
        return;

      // Both fields are read with factor 1, matching the unscaled values that Encode writes.
      Freq = NoahXmlReader.getShortElement(n, "FREQUENCY", nsmgr, Definitions.notassignedS, 1);
      Current = NoahXmlReader.getShortElement(n, "BATTERY_CURRENT", nsmgr, Definitions.notassignedS, 1);
    }

    public TBatMeasPoint()
    {
      Freq = Definitions.notassignedS;
      Current = Definitions.notassignedS;
    }
  }

  public class TBatMeas
  {
    public TRHMeasCond MeasCond;
    public TBatMeasPoint[] BatCrv;
    /// <summary>
    /// All 169 points are allocated up front. The binary codec always moves all 169, while the XML
    /// codec treats the first point with an unset Freq as the end of the curve.
    /// </summary>
    public TBatMeas()
    {
      MeasCond = new TRHMeasCond();
      BatCrv = new TBatMeasPoint[169];
      for (int cnt = 0; cnt < BatCrv.Length; cnt++)
      {
        BatCrv[cnt] = new TBatMeasPoint();
      }
    }
    internal void Decode(BlobReader br)
    {
      MeasCond.Decode(br);
      for (int cnt = 0; cnt < BatCrv.Length; cnt++)
      {
        BatCrv[cnt].Decode(br);
      }
    }
    internal void Encode(BlobWriter bw)
    {
      MeasCond.Encode(bw);
      for (int cnt = 0; cnt < BatCrv.Length; cnt++)
      {
        BatCrv[cnt].Encode(bw);
      }
    }

    internal bool Encode(NoahXmlWriter stream)
    {
      bool data = false;
      stream.Begin();

      stream.WriteStartElement("BATT_MEAS_COND");
      // MeasCond's own result is not used, so the returned flag comes only from the points.
      MeasCond.Encode(stream);
      stream.WriteEndElement();

      for (int cnt = 0; cnt < BatCrv.Length; cnt++)
      {
        // The break makes an unset Freq a terminator: points after it are never written, even if
        // they hold values.
        if (BatCrv[cnt].Freq == Definitions.notassignedS)
          break;

        stream.WriteStartElement("BATT_MEAS_POINT");
        if (BatCrv[cnt].Encode(stream) || Definitions.bDontStripUnusedData)
        {
          data = true;
        }
        stream.WriteEndElement();
      }

      return stream.EndBegin(data);
    }

    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
    {
      if (n == null)
        return;

      MeasCond.Decode(n.SelectSingleNode("BATT_MEAS_COND", nsmgr), nsmgr);

      XmlNodeList nl = n.SelectNodes("BATT_MEAS_POINT", nsmgr);
      if (nl != null)
      {
        int cnt = 0;
        foreach (XmlNode ni in nl)
        {
          BatCrv[cnt++].Decode(ni, nsmgr);
        }
        // Marks the slot after the last decoded point as unset so XML Encode stops there. For
        // example, 40 points fill slots 0 to 39 and slot 40's Freq becomes notassignedS, while
        // slots 41 onward keep whatever they held. When all 169 are read there is no slot to mark,
        // and a 170th node throws IndexOutOfRangeException.
        if (cnt < BatCrv.Length)
        {
          BatCrv[cnt].Freq = Definitions.notassignedS;
        }
      }
    }

  }

  /// <summary>
  /// Output is held in tenths: a stored 235 is written as 23.5, and Decode reads it back with
  /// factor 10.
  /// </summary>
  public class TARMeasPoint
  {
    public Int16 Output;
    internal void Decode(BlobReader br)
    {
      Output = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw)
    {
      bw.Write(Output);
    }
    internal bool Encode(NoahXmlWriter stream)
    {
      bool data = false;
      stream.Begin();
      if (Output != Definitions.notassignedS)
      {
        data = true;
        stream.WriteElementString("OUTPUT", (double)Output / 10, 1);
      }
      return stream.EndBegin(data);
    }

    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
    {
      if (n == null)
        return;

      Output = NoahXmlReader.getShortElement(n, "OUTPUT", nsmgr, Definitions.notassignedS, 10);
    }

    public TARMeasPoint()
    {
      Output = Definitions.notassignedS;
    }
  }

  /// <summary>
  /// Holds 256 points followed by three scalars; the binary order is all points, then Result,
  /// Resolution and Predelay.
  /// </summary>
  public class TARCurve
  {
    public TARMeasPoint[] Curve;
    public Int16 Result;
    public Int16 Resolution;
    public Int16 Predelay;
    public TARCurve()
    {
      Curve = new TARMeasPoint[256];
      Result = Definitions.notassignedS;
      Resolution = Definitions.notassignedS;
      Predelay = Definitions.notassignedS;
      for (int cnt = 0; cnt < Curve.Length; cnt++)
      {
        Curve[cnt] = new TARMeasPoint();
      }
    }

    internal void Decode(BlobReader br)
    {
      for (int cnt = 0; cnt < Curve.Length; cnt++)
      {
        Curve[cnt].Decode(br);
      }
      Result = br.ReadInt16();
      Resolution = br.ReadInt16();
      Predelay = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw)
    {
      for (int cnt = 0; cnt < Curve.Length; cnt++)
      {
        Curve[cnt].Encode(bw);
      }
      bw.Write(Result);
      bw.Write(Resolution);
      bw.Write(Predelay);
    }

    internal bool Encode(NoahXmlWriter stream)
    {
      bool data = false;
      stream.Begin();

      // Each point is written in its own ATT_REL_POINT element, the children Decode selects.
      for (int cnt = 0; cnt < Curve.Length; cnt++)
      {
        if (Curve[cnt].Output == Definitions.notassignedS)
          break;

        stream.WriteStartElement("ATT_REL_POINT");
        if (Curve[cnt].Encode(stream))
          data = true;
        stream.WriteEndElement();
      }

      // These three calls are made whatever the values are, and only the points decide the
      // returned flag.
      stream.WriteElementString("MEAS_RESULT", (int)Result, true);
      stream.WriteElementString("RESOLUTION", (int)Resolution, true);
      stream.WriteElementString("PRE_DELAY", (int)Predelay, true);
      return stream.EndBegin(data);
    }

    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
    {
      if (n == null)
        return;

      XmlNodeList nl = n.SelectNodes("ATT_REL_POINT", nsmgr);
      if (nl != null)
      {
        int cnt = 0;
        foreach (XmlNode ni in nl)
        {
          Curve[cnt++].Decode(ni, nsmgr);
        }
        // Same terminator rule as the battery curve: the slot after the last ATT_REL_POINT gets an
        // unset Output.
        if (cnt < Curve.Length)
        {
          Curve[cnt].Output = Definitions.notassignedS;
        }
      }

      Result = NoahXmlReader.getShortElement(n, "MEAS_RESULT", nsmgr, Definitions.notassignedS, 1);
      Resolution = NoahXmlReader.getShortElement(n, "RESOLUTION", nsmgr, Definitions.notassignedS, 1);
      Predelay = NoahXmlReader.getShortElement(n, "PRE_DELAY", nsmgr, Definitions.notassignedS, 1);
    }
  }

  /// <summary>
  /// The binary layout is MeasCond, LevelStep, the attack curve, then the release curve. In XML,
  /// AttackCrv maps to ATT_REL_CURVE and ReleaseCrv to REL_ATT_CURVE, and Decode uses the same
  /// pairing.
  /// </summary>
  public class TARMeas
  {
    public TRHMeasCond MeasCond;
    public Int16 LevelStep;
    public TARCurve AttackCrv;
    public TARCurve ReleaseCrv;
    internal void Decode(BlobReader br)
    {
      MeasCond.Decode(br);
      LevelStep = br.ReadInt16();
      AttackCrv.Decode(br);
      ReleaseCrv.Decode(br);
    }
    internal void Encode(BlobWriter bw)
    {
      MeasCond.Encode(bw);
      bw.Write(LevelStep);
      AttackCrv.Encode(bw);
      ReleaseCrv.Encode(bw);
    }

    internal bool Encode(NoahXmlWriter stream)
    {
      bool data = false;
      stream.Begin();

      stream.WriteStartElement("MEAS_COND");
      MeasCond.Encode(stream);
      stream.WriteEndElement();

      // LevelStep is in tenths, so 15 is written as 1.5; it is omitted when unset, and like
      // MeasCond it does not affect the returned flag.
      if (LevelStep != Definitions.notassignedS)
        stream.WriteElementString("MEAS_LEVEL_STEP", (double)LevelStep / 10, 1);

      stream.WriteStartElement("ATT_REL_CURVE");
      if(AttackCrv.Encode(stream))
      {
        data = true;
      }
      stream.WriteEndElement();

      stream.WriteStartElement("REL_ATT_CURVE");

      if (ReleaseCrv.Encode(stream))
      {
        data = true;
      }
      stream.WriteEndElement();

      return stream.EndBegin(data);
    }

    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
    {
      if (n == null)
        return;

      MeasCond.Decode(n.SelectSingleNode("MEAS_COND", nsmgr), nsmgr);
      LevelStep = NoahXmlReader.getShortElement(n, "MEAS_LEVEL_STEP", nsmgr, Definitions.notassignedS, 10);
      AttackCrv.Decode(n.SelectSingleNode("ATT_REL_CURVE", nsmgr), nsmgr);
      ReleaseCrv.Decode(n.SelectSingleNode("REL_ATT_CURVE", nsmgr), nsmgr);
    }

    public TARMeas()
    {
      MeasCond = new TRHMeasCond();
      LevelStep = Definitions.notassignedS;
      AttackCrv = new TARCurve();
      ReleaseCrv = new TARCurve();
    }
  }

  /// <summary>
  /// Works like TBatMeas but holds TFreqMeasPoint entries, plus a trailing EINRMS value that the
  /// binary form stores after all 169 points.
  /// </summary>
  public class EINMeas
  {
    public TRHMeasCond MeasCond;
    public TFreqMeasPoint[] EINCrv;
    public Int16 EINRMS;
    public EINMeas()
    {
      MeasCond = new TRHMeasCond();
      EINCrv = new TFreqMeasPoint[169];
      EINRMS = Definitions.notassignedS;
      for (int cnt = 0; cnt < EINCrv.Length; cnt++)
      {
        EINCrv[cnt] = new TFreqMeasPoint();
      }
    }
    internal void Decode(BlobReader br)
    {
      MeasCond.Decode(br);
      for (int cnt = 0; cnt < EINCrv.Length; cnt++)
      {
        EINCrv[cnt].Decode(br);
      }
      EINRMS = br.ReadInt16();
    }
    internal void Encode(BlobWriter bw)
    {
      MeasCond.Encode(bw);
      for (int cnt = 0; cnt < EINCrv.Length; cnt++)
      {
        EINCrv[cnt].Encode(bw);
      }
      bw.Write(EINRMS);
    }

    internal bool Encode(NoahXmlWriter stream)
    {
      bool data = false;
      stream.Begin();

      stream.WriteStartElement("EIN_MEAS_COND");
      MeasCond.Encode(stream);
      stream.WriteEndElement();

      for (int cnt = 0; cnt < EINCrv.Length; cnt++)
      {
        if (EINCrv[cnt].Freq == Definitions.notassignedS)
          break;

        stream.WriteStartElement("EIN_MEAS_POINT");
        if (EINCrv[cnt].Encode(stream))
        {
          data = true;
        }
        stream.WriteEndElement();
      }

      // EINRMS is in tenths, and dividing by 10.0 keeps the fraction, so 57 is written as 5.7;
      // Decode reads it back with factor 10.
      if (EINRMS != Definitions.notassignedS)
        stream.WriteElementString("EIN_OUTPUT", EINRMS / 10.0, 1);

      return stream.EndBegin(data);
    }

    internal void Decode(XmlNode n, XmlNamespaceManager nsmgr)
    {
      if (n == null)
        return;

      MeasCond.Decode(n.SelectSingleNode("EIN_MEAS_COND", nsmgr), nsmgr);

      XmlNodeList nl = n.SelectNodes("EIN_MEAS_POINT", nsmgr);
      if (nl != null)
      {
        int cnt = 0;
        foreach (XmlNode ni in nl)
        {
          EINCrv[cnt++].Decode(ni, nsmgr);
        }
        // Terminator for the EIN points, following the same rule as TBatMeas.Decode.
        if (cnt < EINCrv.Length)
        {
          EINCrv[cnt].Freq = Definitions.notassignedS;
        }
      }

      EINRMS = NoahXmlReader.getShortElement(n, "EIN_OUTPUT", nsmgr, Definitions.notassignedS, 10);
    }

  }
}
