/*
 * Converts a set of measurement records between two forms: a fixed-layout binary blob, read and
 * written through BlobReader and BlobWriter, and XML, read from XmlNode trees and written through
 * NoahXmlWriter. Each class derives from NoahObjectsCommon and pairs a Decode with an Encode for
 * each form, plus Decode100 and Encode100 where supported. The read and write sides of each pair
 * must handle fields in the same order and widths. Composite records, meaning the measurement
 * notes and the three audiogram classes, delegate to date, measurement-condition and tone-point
 * objects they create in their constructors and later fill in place. XML Encode methods return
 * whether any element with data was written, and the parent records combine these flags into their
 * own result.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Globalization;

namespace Privevex.Noah.ActionConverters
{
   /// <summary>
   /// Holds a timestamp and a separate time-differential text. In the blob both travel as
   /// fixed-width text fields, while XML carries only the timestamp.
   /// </summary>
   public class TNOAHDateAndTime : NoahObjectsCommon
   {
      /// <summary>
      /// DateTime.MinValue here means no date: the blob Encode writes an empty field for it and the
      /// XML Encode leaves the element out.
      /// </summary>
      private DateTime _DateAndTime;
      /// <summary>
      /// Offset text kept exactly as read, at most 7 characters in the blob. Decode appends it to
      /// date text that has no offset of its own.
      /// </summary>
      private string _timeDifferential;

      public DateTime DateAndTime { get => _DateAndTime; set => _DateAndTime = value; }
      public string TimeDifferential { get => _timeDifferential; set => _timeDifferential = value; }

      public TNOAHDateAndTime()
      {
      }

      public void Assign(TNOAHDateAndTime src)
      {
         // Copies both fields from src, so src must not be null.
         InternalAssign(src);
      }

      //only 19 chars used for datetime
      internal void InternalAssign(TNOAHDateAndTime src)
      {
         _DateAndTime = src.DateAndTime;
         _timeDifferential = src.TimeDifferential;
      }

      public override void Decode(BlobReader br)
      {
         // The date occupies a 25-character field and the differential a 7-character field. Both
         // are read before the date is checked, so the reader always moves past both fields even
         // when the date is blank.
         string istr = br.ReadStringWCharsWithLen(25, false);
         _timeDifferential = br.ReadStringWCharsWithLen(7, false);
         // A blank date text leaves _DateAndTime unchanged, so an object that is decoded again
         // keeps its previous date.
         if (!string.IsNullOrWhiteSpace(istr))
         {
            // When the date text does not already end in an offset such as "-05:00", the stored
            // differential is appended so the combined text parses with a known UTC offset.
            if(!Regex.IsMatch(istr, "[+-]\\d{2}\\:\\d{2}$"))//search for localtime string without time differential appended
            {
               //add the timedifferential string to make it parse-able with a known utc time differential
               istr += _timeDifferential;
            }
            // RoundtripKind turns a text with an offset into local time. A failed parse leaves
            // DateAndTime as DateTime.MinValue, which Encode treats as "no date".
            DateTime.TryParse(istr, null, DateTimeStyles.RoundtripKind, out _DateAndTime);
         }
      }

      public override void Encode(BlobWriter bw)
      {
         // The "s" format gives the pattern yyyy-MM-ddTHH:mm:ss, 19 characters with no offset,
         // which fits the 25-character field. A MinValue date is written as an empty string, so
         // Decode later sees a blank field and skips parsing.
         bw.WriteStringWCharsWithLen(_DateAndTime != DateTime.MinValue ? _DateAndTime.ToString("s", CultureInfo.InvariantCulture) : "", 25);
         // The differential is written as its own field so that Decode can reattach it to the
         // offset-free date text.
         bw.WriteStringWCharsWithLen(_timeDifferential, 7);
      }

      /// <summary>
      /// The 100 variants are not supported for this type and throw when called.
      /// </summary>
      public override void Decode100(BlobReader br) { throw new NotImplementedException(); }
      public override void Encode100(BlobWriter bw) { throw new NotImplementedException(); }

      /// <summary>
      /// Writes a DateAndTime element only for a real date and returns whether it did so. The
      /// differential never goes into XML.
      /// </summary>
      public override bool Encode(NoahXmlWriter stream)
      {
         bool wrote = false;
         if (_DateAndTime != DateTime.MinValue)
         {
            wrote = true;
            stream.WriteElementString("DateAndTime", _DateAndTime.ToString("s", CultureInfo.InvariantCulture), false);
         }
         return wrote;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         // Only the date is read from XML; _timeDifferential keeps whatever value it already had.
         _DateAndTime = NoahXmlReader.getDateElement(srcnode, "DateAndTime", nsmgr);
      }
   }

   /// <summary>
   /// Describes the instrument and method of a measurement as four 41-character text fields placed
   /// around an embedded calibration date.
   /// </summary>
   public class TMeasurementNotes : NoahObjectsCommon
   {
      private string _MakeModel;//string[41]
      private string _SerialNo;//string[41]
      /// <summary>
      /// Created in the constructor; Decode and InternalAssign fill this instance rather than
      /// replacing it.
      /// </summary>
      private TNOAHDateAndTime _DateOfLastCalibration;
      private string _TestMethod;//string[41]
      private string _TestReliability;//string[41]

      public string MakeModel { get => _MakeModel; set => _MakeModel = value; }
      public string SerialNo { get => _SerialNo; set => _SerialNo = value; }
      public TNOAHDateAndTime DateOfLastCalibration { get => _DateOfLastCalibration; set => _DateOfLastCalibration = value; }
      public string TestMethod { get => _TestMethod; set => _TestMethod = value; }
      public string TestReliability { get => _TestReliability; set => _TestReliability = value; }


      public TMeasurementNotes()
      {
         // Only MakeModel starts as empty text. SerialNo, TestMethod and TestReliability start as
         // null until decoded or assigned, which the XML Encode tolerates through
         // IsNullOrWhiteSpace.
         _MakeModel = string.Empty;
         _DateOfLastCalibration = new TNOAHDateAndTime();
      }

      public void Assign(TMeasurementNotes src)
      {
         InternalAssign(src);
      }
      //40 chars (41 not string terminated when fixed buffer length)
      internal void InternalAssign(TMeasurementNotes src)
      {
         _MakeModel = src.MakeModel;
         _SerialNo = src.SerialNo;
         // The date is copied into the existing object, so src.DateOfLastCalibration must not be
         // null.
         _DateOfLastCalibration.InternalAssign(src.DateOfLastCalibration);
         _TestMethod = src.TestMethod;
         _TestReliability = src.TestReliability;
      }

      public override void Decode(BlobReader br)
      {
         // Field order here is the blob layout: make/model, serial number, calibration date, test
         // method, test reliability. Encode must write the same order and widths.
         _MakeModel = br.ReadStringWCharsWithLen(41, false);
         _SerialNo = br.ReadStringWCharsWithLen(41, false);
         _DateOfLastCalibration.Decode(br);
         _TestMethod = br.ReadStringWCharsWithLen(41, false);
         _TestReliability = br.ReadStringWCharsWithLen(41, false);
      }

      public override void Encode(BlobWriter bw)
      {
         bw.WriteStringWCharsWithLen(_MakeModel, 41);
         bw.WriteStringWCharsWithLen(_SerialNo, 41);
         _DateOfLastCalibration.Encode(bw);
         bw.WriteStringWCharsWithLen(_TestMethod, 41);
         bw.WriteStringWCharsWithLen(_TestReliability, 41);
      }

      public override void Decode100(BlobReader br) { throw new NotImplementedException(); }
      public override void Encode100(BlobWriter bw) { throw new NotImplementedException(); }

      public override bool Encode(NoahXmlWriter stream)
      {
         bool wrote = false;
         if (!string.IsNullOrWhiteSpace(_MakeModel))
         {
            stream.WriteElementString("MakeModel", _MakeModel, false);
            wrote = true;
         }
         if (!string.IsNullOrWhiteSpace(_SerialNo))
         {
            stream.WriteElementString("SerialNo", _SerialNo, false);
            wrote = true;
         }
         // The calibration date sits in its own DateOfLastCalibration element between Begin and
         // EndBegin. EndBegin receives the date's own flag, and that same flag also counts toward
         // this method's result.
         stream.Begin();
         stream.WriteStartElement("DateOfLastCalibration");
         bool DateTimeDLCwrote = _DateOfLastCalibration.Encode(stream);
         if (DateTimeDLCwrote) { wrote = true; }
         stream.WriteEndElement();
         stream.EndBegin(DateTimeDLCwrote);
         if (!string.IsNullOrWhiteSpace(_TestMethod))
         {
            stream.WriteElementString("TestMethod", _TestMethod, false);
            wrote = true;
         }
         if (!string.IsNullOrWhiteSpace(_TestReliability))
         {
            stream.WriteElementString("TestReliability", _TestReliability, false);
            wrote = true;
         }
         // True when any text field or the calibration date produced an element.
         return wrote;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         _MakeModel = NoahXmlReader.getElementData(srcnode, "MakeModel", nsmgr);
         _SerialNo = NoahXmlReader.getElementData(srcnode, "SerialNo", nsmgr);
         // The calibration date is decoded only when its element exists; otherwise the current
         // date object keeps its value. The four text fields are always reassigned from
         // getElementData.
         if (srcnode.SelectSingleNode("DateOfLastCalibration", nsmgr) != null)
            _DateOfLastCalibration.Decode(srcnode.SelectSingleNode("DateOfLastCalibration", nsmgr), nsmgr);
         _TestMethod = NoahXmlReader.getElementData(srcnode, "TestMethod", nsmgr);
         _TestReliability = NoahXmlReader.getElementData(srcnode, "TestReliability", nsmgr);
      }
   }

   /// <summary>
   /// Four averaging values, two per ear, stored as TToneAvg flag values where Unknown means
   /// nothing is recorded.
   /// </summary>
   public class TToneAvgCalcValues : NoahObjectsCommon
   {
      private TToneAvg _LeftEar1;
      private TToneAvg _LeftEar2;
      private TToneAvg _RightEar1;
      private TToneAvg _RightEar2;

      public TToneAvg LeftEar1 { get => _LeftEar1; set => _LeftEar1 = value; }
      public TToneAvg LeftEar2 { get => _LeftEar2; set => _LeftEar2 = value; }
      public TToneAvg RightEar1 { get => _RightEar1; set => _RightEar1 = value; }
      public TToneAvg RightEar2 { get => _RightEar2; set => _RightEar2 = value; }

      /// <summary>
      /// Resets every ear value to Unknown, the state that the XML Encode skips.
      /// </summary>
      public void SetDefault()
      {
         _LeftEar1 = TToneAvg.Unknown;
         _LeftEar2 = TToneAvg.Unknown;
         _RightEar1 = TToneAvg.Unknown;
         _RightEar2 = TToneAvg.Unknown;
      }

      public TToneAvgCalcValues()
      {
         SetDefault();
      }

      public void Assign(TToneAvgCalcValues src)
      {
         InternalAssign(src);
      }

      internal void InternalAssign(TToneAvgCalcValues src)
      {
         _LeftEar1 = src.LeftEar1;
         _LeftEar2 = src.LeftEar2;
         _RightEar1 = src.RightEar1;
         _RightEar2 = src.RightEar2;
      }

      public override void Decode(BlobReader br)
      {
         // Each value is a 16-bit integer cast straight to TToneAvg, in the order LeftEar1,
         // LeftEar2, RightEar1, RightEar2. Encode writes the same order.
         _LeftEar1 = (TToneAvg)br.ReadInt16();
         _LeftEar2 = (TToneAvg)br.ReadInt16();
         _RightEar1 = (TToneAvg)br.ReadInt16();
         _RightEar2 = (TToneAvg)br.ReadInt16();
      }

      public override void Encode(BlobWriter bw)
      {
         bw.Write((short)_LeftEar1);
         bw.Write((short)_LeftEar2);
         bw.Write((short)_RightEar1);
         bw.Write((short)_RightEar2);
      }

      public override void Decode100(BlobReader br) { throw new NotImplementedException(); }
      public override void Encode100(BlobWriter bw) { throw new NotImplementedException(); }

      /// <summary>
      /// Writes one element named elementname for each enum member whose bits are all set in v,
      /// skipping Unknown, and returns whether any was written. For example, a value that combines
      /// two flags yields two sibling elements with the same name, each holding the text of one
      /// member.
      /// </summary>
      bool EnumFlagsToString(NoahXmlWriter stream, string elementname, TToneAvg v)
      {
         bool wrote = false;
         foreach (TToneAvg mlvl in Enum.GetValues(typeof(TToneAvg)))
         {
            if (v.HasFlag(mlvl) && ((ushort)mlvl) != (ushort)TToneAvg.Unknown)
            {
               stream.WriteElementString(elementname, mlvl.ToString().TrimStart("Unknown,".ToCharArray()), false);
               wrote = true;
            }
         }
         return wrote;
      }

      /// <summary>
      /// Rebuilds a flag value from sibling elements. Each element text is compared with the member
      /// texts produced the same way as in EnumFlagsToString, and every match is ORed into the
      /// result. A null list or no matches leaves Unknown, and text that matches no member is
      /// ignored.
      /// </summary>
      TToneAvg ParseEnumFlags(XmlNodeList nl)
      {
         TToneAvg rv = TToneAvg.Unknown;
         if (nl != null)
            foreach (XmlNode n in nl)
            {
               foreach (TToneAvg mlvl in Enum.GetValues(typeof(TToneAvg)))
               {
                  if (n.InnerText == mlvl.ToString().TrimStart("Unknown,".ToCharArray()))
                  {
                     rv |= mlvl;
                     break;
                  }
               }
            }
         return rv;
      }

      public override bool Encode(NoahXmlWriter stream)
      {
         bool wrote = false;
         // Write only if there is actual date to write
         if ((ushort)_LeftEar1 != (ushort)TToneAvg.Unknown)
         {
            EnumFlagsToString(stream, "LeftEar1", _LeftEar1);
            wrote = true;
         }
         if ((ushort)_LeftEar2 != (ushort)TToneAvg.Unknown)
         {
            EnumFlagsToString(stream, "LeftEar2", _LeftEar2);
            wrote = true;
         }
         if ((ushort)_RightEar1 != (ushort)TToneAvg.Unknown)
         {
            EnumFlagsToString(stream, "RightEar1", _RightEar1);
            wrote = true;
         }
         if ((ushort)_RightEar2 != (ushort)TToneAvg.Unknown)
         {
            EnumFlagsToString(stream, "RightEar2", _RightEar2);
            wrote = true;
         }
         // The flag reflects which fields were not Unknown; the return value of EnumFlagsToString
         // is not used.
         return wrote;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         // srcnode is the ToneAvgCalcValues element that holds the flag elements.
         _LeftEar1 = ParseEnumFlags(srcnode.SelectNodes("LeftEar1", nsmgr));
         // Each name is selected as a node list because one field can appear as several elements,
         // one per flag.
         _LeftEar2 = ParseEnumFlags(srcnode.SelectNodes("LeftEar2", nsmgr));
         _RightEar1 = ParseEnumFlags(srcnode.SelectNodes("RightEar1", nsmgr));
         _RightEar2 = ParseEnumFlags(srcnode.SelectNodes("RightEar2", nsmgr));
      }
   }

   /// <summary>
   /// One tone measurement point with two frequency/intensity pairs and a status. The value -32767,
   /// the negative of short.MaxValue, marks a number as not set.
   /// </summary>
   public class TTonePoint : NoahObjectsCommon, IComparable<TTonePoint>
   {
      private short _Freq1;
      private short _Intensity1;
      private short _Freq2;
      private short _Intensity2;
      private TPointStatus _Status;

      public short Freq1 { get => _Freq1; set => _Freq1 = value; }
      public short Intensity1 { get => _Intensity1; set => _Intensity1 = value; }
      public short Freq2 { get => _Freq2; set => _Freq2 = value; }
      public short Intensity2 { get => _Intensity2; set => _Intensity2 = value; }
      public TPointStatus Status { get => _Status; set => _Status = value; }

      public void SetDefault()
      {//initialize
         // -1 * short.MaxValue is -32767, one above short.MinValue. Encode, Decode and CompareTo
         // all treat it as unset.
         _Freq1 = -1 * short.MaxValue;
         _Intensity1 = -1 * short.MaxValue;
         _Freq2 = -1 * short.MaxValue;
         _Intensity2 = -1 * short.MaxValue;
         _Status = TPointStatus.Undefined;
      }

      public TTonePoint()
      {
         SetDefault();
      }

      public void Assign(TTonePoint src)
      {
         InternalAssign(src);
      }

      internal void InternalAssign(TTonePoint src)
      {
         _Freq1 = src.Freq1;
         _Intensity1 = src.Intensity1;
         _Freq2 = src.Freq2;
         _Intensity2 = src.Intensity2;
         _Status = src.Status;
      }

      public override void Decode(BlobReader br)
      {
         // Five 16-bit values in fixed order: Freq1, Intensity1, Freq2, Intensity2, then the
         // status.
         _Freq1 = br.ReadInt16();
         _Intensity1 = br.ReadInt16();
         _Freq2 = br.ReadInt16();
         _Intensity2 = br.ReadInt16();
         // The status is converted through Utils.TryParseEnum rather than a plain cast.
         Utils.TryParseEnum<TPointStatus>(br.ReadInt16(), out _Status);
      }

      public override void Encode(BlobWriter bw)
      {
         bw.Write(_Freq1);
         bw.Write(_Intensity1);
         bw.Write(_Freq2);
         bw.Write(_Intensity2);
         bw.Write((short)_Status);
      }

      /// <summary>
      /// Same field order and types as Decode, so both variants read identical bytes for a point.
      /// </summary>
      public override void Decode100(BlobReader br)
      {
         _Freq1 = br.ReadInt16();
         _Intensity1 = br.ReadInt16();
         _Freq2 = br.ReadInt16();
         _Intensity2 = br.ReadInt16();
         Utils.TryParseEnum<TPointStatus>(br.ReadInt16(), out _Status);

      }

      public override void Encode100(BlobWriter bw)
      {
         bw.Write(_Freq1);
         bw.Write(_Intensity1);
         bw.Write(_Freq2);
         bw.Write(_Intensity2);
         bw.Write((short)_Status);
      }

      public override bool Encode(NoahXmlWriter stream)
      {
         // A point whose four numbers are all zero writes nothing and reports false.
         if (_Freq1 == 0 && _Intensity1 == 0 && _Freq2 == 0 && _Intensity2 == 0)
         {
            return false;
         }
         // Freq1 controls everything: when it is unset nothing is written and false is returned,
         // even if other fields hold values.
         if (_Freq1 != -1 * short.MaxValue)
         {
            stream.WriteElementString("Freq1", (int)_Freq1, false);
            if (_Intensity1 != -1 * short.MaxValue)
            {
               // Intensities are stored in tenths and written with one decimal, so a stored 255
               // becomes 25.5.
               stream.WriteElementString("Intensity1", _Intensity1 / 10.0, 1);
            }
            if (_Freq2 != -1 * short.MaxValue)
            {
               stream.WriteElementString("Freq2", (int)_Freq2, false);
            }
            if (Intensity2 != -1 * short.MaxValue)
            {
               stream.WriteElementString("Intensity2", Intensity2 / 10.0, 1);
            }
            if (_Status != TPointStatus.Undefined)
            {
               // The status is written as its enum member name.
               stream.WriteElementString("Status", Status.ToString(), false);
            }
            return true;
         }
         return false;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         // Missing elements fall back to -32767. The intensities pass 10, the same scale that
         // Encode divides by.
         Freq1 = NoahXmlReader.getShortElement(srcnode, "Freq1", nsmgr, -1 * short.MaxValue, 1);
         Intensity1 = NoahXmlReader.getShortElement(srcnode, "Intensity1", nsmgr, -1 * short.MaxValue, 10);
         Freq2 = NoahXmlReader.getShortElement(srcnode, "Freq2", nsmgr, -1 * short.MaxValue, 1);
         Intensity2 = NoahXmlReader.getShortElement(srcnode, "Intensity2", nsmgr, -1 * short.MaxValue, 10);
         // The status is parsed from the member-name text that Encode writes.
         Utils.Try2Parse<TPointStatus>(Status, NoahXmlReader.getElementData(srcnode, "Status", nsmgr), out _Status);
      }
      //NoahCollection.IndexOf() internally uses CompareTo() function for sorting array
      public int CompareTo(TTonePoint other)
      {
         // Points compare equal only by Freq1; a point with the -32767 marker sorts last, and
         // otherwise the lower frequency comes first.
         if (other._Freq1 == _Freq1) return 0;
         if (other._Freq1 == -32767) return -1; // checking if tp.Freq1 == cMAXDB
         // For example, Freq1 500 against 1000 returns a negative value, and -32767 against 1000
         // returns 1.
         return _Freq1 == -32767 ? 1 : _Freq1.CompareTo(other._Freq1);
      }
   }

   /// <summary>
   /// An audiogram made of a measurement condition plus a curve of tone points, held in a
   /// NoahCollection whose constructor receives 24.
   /// </summary>
   public class TToneTHRAudiogram : NoahObjectsCommon
   {
      public TMeasCond MeasCond { get; private set; }
      public NoahCollection<TTonePoint> Curve { get; private set; }

      public TToneTHRAudiogram()
      {
         MeasCond = new TMeasCond();
         // Every loop below runs over the items Curve already holds and fills them in place; it
         // never adds or removes points.
         Curve = new NoahCollection<TTonePoint>(24);
      }

      public void Assign(TToneTHRAudiogram src)
      {
         InternalAssign(src);
      }

      internal void InternalAssign(TToneTHRAudiogram src)
      {
         // Copies into the existing MeasCond and curve points, so src.Curve must hold at least as
         // many items as Curve.
         MeasCond.InternalAssign(src.MeasCond);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].InternalAssign(src.Curve[i]);
      }

      public override void Decode(BlobReader br)
      {
         // Blob layout: the measurement condition followed by one point record per curve item, in
         // index order. Encode writes the same sequence.
         MeasCond.Decode(br);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Decode(br);
      }

      public override void Encode(BlobWriter bw)
      {
         MeasCond.Encode(bw);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Encode(bw);
      }

      public override void Decode100(BlobReader br)
      {
         // Same order as Decode, but through the 100 variants of MeasCond and TTonePoint.
         MeasCond.Decode100(br);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Decode100(br);
      }

      public override void Encode100(BlobWriter bw)
      {
         MeasCond.Encode100(bw);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Encode100(bw);
      }

      public override bool Encode(NoahXmlWriter stream)
      {
         bool wrote = false;
         // Write only if there are some valid values in the CurveData
         stream.Begin();
         stream.WriteStartElement("THRAudiogram");
         var measCondWrote = MeasCond.Encode(stream);

         if (measCondWrote)
         {
            bool written = false;
            // ArrayEncode sets written through the ref parameter, and that value becomes this
            // method's result.
            Utils.ArrayEncode<TTonePoint>(Curve, stream, "THRCurve", ref written);
            wrote = written;
         }

         stream.WriteEndElement();
         stream.EndBegin(wrote);

         return wrote;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         // MeasCond is read from its child element. The THRCurve elements are then decoded by
         // position into the existing items: the first element goes into Curve[0], the second into
         // Curve[1], and so on.
         MeasCond.Decode(srcnode.SelectSingleNode("MeasCond", nsmgr), nsmgr);
         var curveNodes = srcnode.SelectNodes("THRCurve", nsmgr);
         if (curveNodes != null)
         {
            int index = 0;
            foreach (XmlNode cn in curveNodes)
            {
               Curve[index++].Decode(cn, nsmgr);
            }
         }
      }
   }

   /// <summary>
   /// Same structure and rules as TToneTHRAudiogram, using the element names MCLAudiogram and
   /// MCLCurve.
   /// </summary>
   public class TToneMCLAudiogram : NoahObjectsCommon
   {
      public TMeasCond MeasCond { get; private set; }
      public NoahCollection<TTonePoint> Curve { get; private set; }

      public TToneMCLAudiogram()
      {
         MeasCond = new TMeasCond();
         Curve = new NoahCollection<TTonePoint>(24);
      }

      public void Assign(TToneMCLAudiogram src)
      {
         InternalAssign(src);
      }

      internal void InternalAssign(TToneMCLAudiogram src)
      {
         // Copies into the existing objects, so src.Curve must hold at least as many items as
         // Curve.
         MeasCond.InternalAssign(src.MeasCond);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].InternalAssign(src.Curve[i]);
      }

      public override void Decode(BlobReader br)
      {
         // Blob layout is the measurement condition followed by each curve point in index order,
         // matching Encode.
         MeasCond.Decode(br);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Decode(br);
      }

      public override void Encode(BlobWriter bw)
      {
         MeasCond.Encode(bw);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Encode(bw);
      }

      public override void Decode100(BlobReader br)
      {
         MeasCond.Decode100(br);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Decode100(br);
      }

      public override void Encode100(BlobWriter bw)
      {
         MeasCond.Encode100(bw);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Encode100(bw);
      }

      public override bool Encode(NoahXmlWriter stream)
      {
         bool wrote = false;
         // Write only if there are some valid values in the CurveData
         stream.Begin();
         stream.WriteStartElement("MCLAudiogram");
         var measCondWrote = MeasCond.Encode(stream);

         if (measCondWrote)
         {
            bool written = false;
            Utils.ArrayEncode<TTonePoint>(Curve, stream, "MCLCurve", ref written);
            wrote = written;
         }

         stream.WriteEndElement();
         stream.EndBegin(wrote);

         return wrote;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         // MCLCurve elements fill the existing curve items in document order, starting at index 0.
         MeasCond.Decode(srcnode.SelectSingleNode("MeasCond", nsmgr), nsmgr);
         var curveNodes = srcnode.SelectNodes("MCLCurve", nsmgr);
         if (curveNodes != null)
         {
            int index = 0;
            foreach (XmlNode cn in curveNodes)
            {
               Curve[index++].Decode(cn, nsmgr);
            }
         }
      }
   }

   /// <summary>
   /// Same structure and rules as TToneTHRAudiogram, using the element names UCLAudiogram and
   /// UCLCurve.
   /// </summary>
   public class TToneUCLAudiogram : NoahObjectsCommon
   {
      public TMeasCond MeasCond { get; private set; }
      public NoahCollection<TTonePoint> Curve { get; private set; }

      public TToneUCLAudiogram()
      {
         MeasCond = new TMeasCond();
         Curve = new NoahCollection<TTonePoint>(24);
      }

      public void Assign(TToneUCLAudiogram src)
      {
         InternalAssign(src);
      }

      internal void InternalAssign(TToneUCLAudiogram src)
      {
         // Copies into the existing objects, so src.Curve must hold at least as many items as
         // Curve.
         MeasCond.InternalAssign(src.MeasCond);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].InternalAssign(src.Curve[i]);
      }

      /// <summary>
      /// Overload that fills this object from a TToneMCLAudiogram. It copies that object's
      /// measurement condition and each curve point, item by item, into this object's existing
      /// instances.
      /// </summary>
      internal void InternalAssign(TToneMCLAudiogram src)
      {
         MeasCond.InternalAssign(src.MeasCond);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].InternalAssign(src.Curve[i]);
      }

      public override void Decode(BlobReader br)
      {
         // Blob layout is the measurement condition followed by each curve point in index order,
         // matching Encode.
         MeasCond.Decode(br);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Decode(br);
      }

      public override void Encode(BlobWriter bw)
      {
         MeasCond.Encode(bw);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Encode(bw);
      }

      public override void Decode100(BlobReader br)
      {
         MeasCond.Decode100(br);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Decode100(br);
      }

      public override void Encode100(BlobWriter bw)
      {
         MeasCond.Encode100(bw);
         for (int i = 0; i < Curve.Count; i++)
            Curve[i].Encode100(bw);
      }

      public override bool Encode(NoahXmlWriter stream)
      {
         bool wrote = false;
         // Write only if there are some valid values in the CurveData
         stream.Begin();
         stream.WriteStartElement("UCLAudiogram");
         var measCondWrote = MeasCond.Encode(stream);

         if (measCondWrote)
         {
            bool written = false;
            Utils.ArrayEncode<TTonePoint>(Curve, stream, "UCLCurve", ref written);
            wrote = written;
         }

         stream.WriteEndElement();
         stream.EndBegin(wrote);

         return wrote;
      }

      public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
      {
         if (srcnode == null) return;
         // UCLCurve elements fill the existing curve items in document order, starting at index 0.
         MeasCond.Decode(srcnode.SelectSingleNode("MeasCond", nsmgr), nsmgr);
         var curveNodes = srcnode.SelectNodes("UCLCurve", nsmgr);
         if (curveNodes != null)
         {
            int index = 0;
            foreach (XmlNode cn in curveNodes)
            {
               Curve[index++].Decode(cn, nsmgr);
            }
         }
      }
   }
}
