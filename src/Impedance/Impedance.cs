/*
 * Converts impedance measurement records between a fixed-layout binary blob (format 100) and a
 * namespaced XML document (format 500), and passes 500↔501 requests to separate converter classes.
 * The nested types form a tree rooted at Imped100. Each node has a binary Decode/Encode pair that
 * reads or writes its short fields in a fixed order, and an XML pair that reads child elements by
 * namespaced XPath and writes them through NoahXmlWriter. Unset fields hold the sentinel -32767,
 * and DecodedDataFound reports whether anything else was seen; the XML writers use it to skip
 * empty tests, and they bracket sections with Begin/EndBegin, passing whether real data was
 * written. The two static unit defaults are shared by every instance, and decoding a valid
 * compliance unit overwrites the argument default, so earlier records change the fallback used for
 * later ones.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using log4net;
using System.Collections.Generic;
using Privevex.Noah.ActionConverters.Utility;

namespace Privevex.Noah.ActionConverters.Impedance
{
    /// <summary>
    /// Has no instance members; everything is reached through its static members and nested types.
    /// </summary>
    public class Impedance
    {
        /// <summary>
        /// Used for a single warning, when the XML root element cannot be found during a 500 to 100
        /// conversion.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Impedance));

        /// <summary>
        /// Marks an unset short or enum field. Every constructor fills its fields with it, and the
        /// XML writers test against it before writing. Cast to any enum here it matches no member,
        /// since all members are small positive numbers.
        /// </summary>
        private const short UndefinedValue = -32767;

        /// <summary>
        /// Unit written to XML for an undefined compliance unit and passed as the fallback when
        /// binary units are parsed. TComplUnit.Decode overwrites it with each valid unit it reads,
        /// so it is mutable state shared across all records and conversions. Encode reads it with
        /// .Value, so it must not be null when XML is written.
        /// </summary>
        public static short? DefaultArgumentUnitValue;
        /// <summary>
        /// Unit written by TGradient when its own unit is undefined; also read with .Value.
        /// </summary>
        public static short? DefaultGradientUnitValue;

        /// <summary>
        /// Runs once before the class is first used and sets the starting defaults; after that only
        /// decoding changes the argument default.
        /// </summary>
        static Impedance()
        {
            DefaultArgumentUnitValue = (short)TUnit.CubicCentimetrer;
            DefaultGradientUnitValue = (short)TUnit.DekaPascal;
        }

        /// <summary>
        /// Maps stored integers to real values and back, per unit: cubic centimetres, millilitres
        /// and millimhos are held in hundredths, degrees in tenths, and dekapascal or unknown units
        /// are passed through.
        /// </summary>
        internal static class ImpedanceUtility
        {
            /// <summary>
            /// Example: 125 with CubicCentimetrer gives 1.25, 450 with Degree gives 45.0, and 300
            /// with DekaPascal gives 300.0. Any value outside the enum, such as the sentinel cast
            /// to TUnit, reaches the default branch and is returned unscaled.
            /// </summary>
            internal static double ConvertFrom100(TUnit unit,int val)
            {
               // The double copy keeps the fractions in the divisions below; dividing the int
               // itself would be integer division and lose them (125 / 100 would give 1).
               double rval = (double)val;
               switch (unit)
               {
                  case TUnit.CubicCentimetrer:
                  case TUnit.MilliLiter :
                  case TUnit.MilliMho :
                     {
                        return rval / 1E2;
                     }
                  case TUnit.Degree :
                     {
                        return rval / 10;
                     }
                  case TUnit.DekaPascal :
                     {
                        // The int is widened to double without any scaling.
                        return val;
                     }
                  default:
                     {
                       return val;
                     }
               }
            }

            /// <summary>
            /// This is the inverse of ConvertFrom100 and truncates toward zero. For example, 1.257
            /// in cm³ gives 125. The product is first rounded to 4 decimals, so that 0.7, which a
            /// float holds as 0.69999999, gives 70 rather than 69.
            /// </summary>
            internal static int ConvertTo100(TUnit unit, double val)
            {
                switch (unit)
                {
                    case TUnit.CubicCentimetrer:
                    case TUnit.MilliLiter:
                    case TUnit.MilliMho:
                        {
                            return (int)Math.Round(val * 1E2, 4);
                        }
                    case TUnit.Degree:
                        {
                            // Degrees go through the same rounding and truncation with a factor of
                            // 10: 45.06 becomes 450.6 and then 450.
                            return (int)Math.Round(val * 10, 4);
                        }
                    case TUnit.DekaPascal:
                        {
                            // No rounding here, only the cast, which truncates toward zero: -12.7
                            // gives -12 and 12.7 gives 12.
                            return (int)val;
                        }
                    default:
                        {
                            return (int)val;
                        }
                }
            }
        }

        /// <summary>
        /// Decodes a binary blob into the object tree without producing XML. The reader is disposed
        /// on return, and any bytes after the fixed layout end up in extensiondata.
        /// </summary>
        public static Imped100 GetNoahObject(byte[] publicData)
        {
            using (BlobReader br = new BlobReader(new MemoryStream(publicData)))
            {
                Imped100 impedData = new Imped100();
                impedData.Decode(br);

                return impedData;
            }
        }
        
        /// <summary>
        /// Returns null for empty input and for any format pair other than 100→500, 500→100,
        /// 500→501 and 501→500. The source format is tested through Utils.IsOfDataFormat, while the
        /// target format must match exactly.
        /// </summary>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            // The type check comes before the payload check, so a null payload with a type other
            // than 15 or 16 still throws ArgumentOutOfRangeException instead of returning null.
            if ((dataType != 15) && (dataType != 16))
                throw new ArgumentOutOfRangeException(String.Format("The data cannot be converted because the the specified datatype is invalid ({0})", dataType));

            //Check common parameters
            if (publicData == null || publicData.Length == 0)
                return null;

            // Binary to XML: the whole blob is decoded first. A root element is then written with
            // the format version, the more-info flag and the raw source format as attributes, and
            // the tree writes its content inside it.
            if (Utils.IsOfDataFormat(fromFormat, 100) && toFormat == 500)
            {
                //Convert 100 > 500	
                
                //Read the Binary native format
                Imped100 impedData = null;
                using (BlobReader br = new BlobReader(new MemoryStream(publicData)))
                {
                    impedData = new Imped100();
                    impedData.Decode(br);

                    //Prepare the Xml stream for the converted public data
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (NoahXmlWriter nw = new NoahXmlWriter(ms))
                        {
                            nw.WriteStartDocument();
                            nw.WriteStartElement(Utils.NOAH_DOCNAME_IMPEDANCE_DEFAULT);
                            nw.WriteNS(Utils.NOAH_DOCNS_DEFAULT, Utils.NOAH_DOCNSSCHEMA_DEFAULT);
                            nw.WriteAttributeString("formatVersion", 500);
                            nw.WriteAttributeString("isMoreInfoAvailable", false);
                            // Keeps the source format number in the XML, so the output records
                            // which format the data came from.
                            nw.WriteAttributeString(Utils.NOAH_PUBLICFORMAT_V500RAWFORMATATTRIBUTE, fromFormat);

                            //Write out data
                            impedData.Encode(nw);

                            //Close doc element
                            nw.WriteEndElement();
                            // The document is ended and the writer closed before ms.ToArray copies
                            // the buffer, so the copied bytes hold the complete document.
                            nw.WriteEndDocument();
                            nw.Close();
                        }

                        //Return the converted stream
                        return ms.ToArray();
                    }
                }

            }
            else if (Utils.IsOfDataFormat(fromFormat, 500) && toFormat == 100)
            {
                //Convert 500 > 100
                Imped100 impedData = new Imped100();

                //Load the xml stream
                using (MemoryStream ms = new MemoryStream(publicData))
                {
                    //Read the document
                    //http://www.w3.org/TR/2004/REC-xml-names11-20040204/#ns-qualnames
                    XmlDocument xDoc = new XmlDocument();
                    // Malformed XML makes XmlDocument.Load throw XmlException, which is not caught
                    // here and reaches the caller.
                    xDoc.Load(ms);

                    // The same namespace manager is passed down to every XML Decode, whose XPaths
                    // use the ns prefix for child elements.
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
                    nsmgr.AddNamespace(Utils.NOAH_DOCNS_DEFAULT, Utils.NOAH_DOCNSSCHEMA_DEFAULT);
                    XmlNode rootNode = xDoc.SelectSingleNode(String.Format(@"/{0}:{1}", Utils.NOAH_DOCNS_DEFAULT, Utils.NOAH_DOCNAME_IMPEDANCE_DEFAULT), nsmgr);

                    // A missing root is only logged. Imped100.Decode returns at once on null, so
                    // the output is the binary encoding of a freshly constructed Imped100, with
                    // every field at its sentinel or constructor value.
                    if (rootNode == null)
                        log.WarnFormat("Specified xml data does not appear to be of type . Data type={0} From={1} To={2}", dataType, fromFormat, toFormat);

                    impedData.Decode(rootNode, nsmgr);

                    //Write/Convert the data
                    using (MemoryStream ms2 = new MemoryStream())
                    {
                        // Encode always writes the full fixed layout, however many XML elements
                        // were present, so only extensiondata changes the blob length.
                        using (BlobWriter bw = new BlobWriter(ms2))
                        {
                            impedData.Encode(bw);
                        }

                        //Return the binary data
                        return ms2.ToArray();
                    }
                }
            }
            else if (Utils.IsOfDataFormat(fromFormat, 500) && toFormat == 501)
                return new NoahActionConverters.Impedance.Converter500To501().Convert(publicData);
            else if (Utils.IsOfDataFormat(fromFormat, 501) && toFormat == 500)
                return new NoahActionConverters.Impedance.Converter501To500().Convert(publicData);

            // Reached for every format pair not handled above.
            return null;
        }

        /// <summary>
        /// Implemented by every nested record type except the root. The flag is true when at least
        /// one field holds something other than its sentinel, and parents mostly OR together their
        /// children's flags.
        /// </summary>
        public interface IDecodeInfo
        {
            bool DecodedDataFound
            {
                get;
            }
        }

        /// <summary>
        /// A curve of exactly 250 compliance points followed by its unit pair. In binary that is
        /// 250 × 3 shorts plus 2, which is 752 shorts, always read and written in full and in that
        /// order.
        /// </summary>
        public class TComplCrv : Impedance.IDecodeInfo
        {
            public readonly TComplPoint[] ComplPoint;
            public readonly TComplUnit ComplUnit;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    // A single point with a defined pressure or a nonzero compliance marks the
                    // whole curve as found.
                    rval |= ComplPoint.Any(x => x.DecodedDataFound);
                    rval |= ComplUnit.DecodedDataFound;

                    return rval;
                }
            }

            public TComplCrv()
            {
                // The array size fixes the binary layout, so changing 250 changes the position of
                // every field that follows in the blob.
                ComplPoint = new TComplPoint[250];
                for (int i = 0; i < ComplPoint.Length; i++)
                    ComplPoint[i] = new TComplPoint();
                ComplUnit = new TComplUnit();

                parseerrors = new List<string>();
            }

            internal void Decode(BlobReader br)
            {
                for (int i = 0; i < ComplPoint.Length; i++)
                    ComplPoint[i].Decode(br);
                ComplUnit.Decode(br);
            }

            internal void Encode(BlobWriter bw)
            {
                for (int i = 0; i < ComplPoint.Length; i++)
                    ComplPoint[i].Encode(bw);
                ComplUnit.Encode(bw);
            }

            internal bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;
                bool ok = false;

                // When the curve holds data, all 250 points are tried; otherwise only point 0 is.
                // Each try is bracketed by Begin/EndBegin with whether that point wrote anything,
                // and rval becomes true as soon as any EndBegin returns true.
                for (int i = (this.DecodedDataFound ? this.ComplPoint.Length : 1), x = 0; x < i; x++)
                {
                    stream.Begin();
                    ok = false;
                    if (this.ComplPoint[x].Encode(stream))
                        ok = true; //Write all waveform points
                    if (stream.EndBegin(ok))
                        rval = true;
                }

                // If no bracket returned true, point 0 is encoded once more outside any bracket.
                // TComplPoint.Encode writes nothing when its pressure is the sentinel.
                if (rval == false)
                {
                    this.ComplPoint[0].Encode(stream);
                }

                // The units are written for every curve, with undefined units filled from the
                // shared default.
                this.ComplUnit.Encode(stream);

                //Write out parsing errors
                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                // The result depends only on the points, not on whether the units were real.
                return rval;
            }

            /// <summary>
            /// Fills point slots in document order. More than 250 ComplPoint children would index
            /// past the array and throw IndexOutOfRangeException, while fewer leave the rest at
            /// their constructed sentinels.
            /// </summary>
            internal void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                //Get all data
                XmlNodeList nl = n.SelectNodes(@"ns:ComplPoint", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        this.ComplPoint[x++].Decode(xn, nsmgr);
                }
                this.ComplUnit.Decode(n.SelectSingleNode(@"ns:ComplUnit", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// A pressure with its compliance pair. In binary it is 3 shorts: the pressure, then the
        /// two compliance arguments.
        /// </summary>
        public class TComplPoint : IDecodeInfo
        {
            public short Pressure;
            public TComplVal Compliance;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= (this.Pressure != UndefinedValue ? true : false);
                    rval |= this.Compliance.DecodedDataFound;

                    return rval;
                }
            }

            public TComplPoint()
            {
                Pressure = UndefinedValue;
                Compliance = new TComplVal();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                // The pressure is stored as read, so a stored -32767 remains the sentinel and the
                // point counts as empty when XML is written.
                Pressure = br.ReadInt16();
                Compliance.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                bw.Write(Pressure);
                Compliance.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // A point with a sentinel pressure writes no element and returns false, which is
                // how the unused tail slots of a curve produce no output.
                if (Pressure != UndefinedValue)
                {
                    stream.WriteStartElement(@"ComplPoint");
                    rval = true;
                    stream.WriteElementString(@"Pressure", Pressure, false);
                    stream.WriteStartElement(@"Compliance");
                    Compliance.Encode(stream);
                    stream.WriteEndElement();

                    foreach (string err in parseerrors)
                        stream.WriteComment(err);

                    stream.WriteEndElement();
                }

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                // Pressure comes from the child element, and Compliance is decoded only when a
                // Compliance child exists, because its Decode returns at once on null.
                Pressure = NoahXmlReader.getShortElement(n, @"Pressure", nsmgr);
                Compliance.Decode(n.SelectSingleNode(@"ns:Compliance", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// Units for the two compliance arguments: shorts in binary and enum member names in XML.
        /// Both are used by curves and by compliance values.
        /// </summary>
        public class TComplUnit : IDecodeInfo
        {
            public TUnit ArgUnit1;
            public TUnit ArgUnit2;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.ArgUnit1 != (TUnit)UndefinedValue;
                    rval |= this.ArgUnit2 != (TUnit)UndefinedValue;

                    return rval;
                }
            }

            public TComplUnit()
            {
                ArgUnit1 = (TUnit)UndefinedValue;
                ArgUnit2 = (TUnit)UndefinedValue;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                // Parsed with Utils.TryParseEnumWithDefault, which gets the sentinel as the
                // default, the error list by reference and the shared argument default as a
                // further argument.
                ArgUnit1 = Utility.Utils.TryParseEnumWithDefault<TUnit>(br.ReadInt16(), (TUnit)UndefinedValue, ref parseerrors, Impedance.DefaultArgumentUnitValue);
                // Each valid unit is stored back into the static default. The next unit read, in
                // this record or any later one, gets it as its fallback, and undefined units in
                // later XML output are written with it.
                if (ArgUnit1 != (TUnit)UndefinedValue)
                    Impedance.DefaultArgumentUnitValue = (short)ArgUnit1;
                // Because the default was just updated, ArgUnit2 is parsed with ArgUnit1's value
                // as its fallback whenever ArgUnit1 was valid. For example, codes 2 and -32767
                // give MilliLiter for ArgUnit1, and the default passed for ArgUnit2 is 2.
                ArgUnit2 = Utility.Utils.TryParseEnumWithDefault<TUnit>(br.ReadInt16(), (TUnit)UndefinedValue, ref parseerrors, Impedance.DefaultArgumentUnitValue);
                if (ArgUnit2 != (TUnit)UndefinedValue)
                    Impedance.DefaultArgumentUnitValue = (short)ArgUnit2;
            }

            internal new void Encode(BlobWriter bw)
            {
                // The raw codes are written as they are, sentinel included, so the binary form
                // keeps the difference between undefined and defaulted units.
                bw.Write((short)ArgUnit1);
                bw.Write((short)ArgUnit2);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // The ComplUnit element is always written. An undefined unit is filled from the
                // shared default; with the starting default an undefined ArgUnit1 is written as
                // CubicCentimetrer.
                stream.WriteStartElement("ComplUnit");

                if (ArgUnit1 != (TUnit)UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"ArgUnit1", ArgUnit1.ToString(), false);
                }
                else
                {
                    // .Value throws InvalidOperationException if the shared default has been set
                    // to null.
                    stream.WriteElementString(@"ArgUnit1", ((TUnit)Impedance.DefaultArgumentUnitValue.Value).ToString(), false);
                }

                if (ArgUnit2 != (TUnit)UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"ArgUnit2", ArgUnit2.ToString(), false);
                }
                else
                {
                    stream.WriteElementString(@"ArgUnit2", ((TUnit)Impedance.DefaultArgumentUnitValue.Value).ToString(), false);
                }

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();

                // True only when at least one unit was real rather than filled from the default.
                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                // The current field value is passed to Utils.Try2Parse together with the element
                // text, and the result is written back into the same field through out.
                Utils.Try2Parse(ArgUnit1, NoahXmlReader.getElementData(n, "ArgUnit1", nsmgr), out ArgUnit1);
                Utils.Try2Parse(ArgUnit2, NoahXmlReader.getElementData(n, "ArgUnit2", nsmgr), out ArgUnit2);
            }

        }

        /// <summary>
        /// A compliance value pair with its units, used for maximum compliance, canal volume and
        /// the canal volume of reflex conditions. In binary it is 4 shorts: the two values, then
        /// the two units.
        /// </summary>
        public class TCompliance : Impedance.IDecodeInfo
        {
            public TComplVal ComplVal;
            public TComplUnit ComplUnit;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    // Only the values count here; real units alone never mark a compliance as
                    // found.
                    rval |= this.ComplVal.DecodedDataFound;

                    return rval;
                }
            }

            public TCompliance()
            {
                ComplVal = new TComplVal();
                ComplUnit = new TComplUnit();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                ComplVal.Decode(br);
                ComplUnit.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                ComplVal.Encode(bw);
                ComplUnit.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;
                bool ok = false;

                // The ComplVal element gets its own bracket, and rval starts as that bracket's
                // EndBegin result.
                stream.Begin();
                stream.WriteStartElement("ComplVal");
                if (ComplVal.Encode(stream))
                    ok = true;
                stream.WriteEndElement();
                rval = stream.EndBegin(ok);

                // The units are written outside that bracket and always; a real unit makes the
                // compliance count as written even when the values wrote nothing.
                if (ComplUnit.Encode(stream))
                    rval = true;

                //Write out parsing errors
                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                ComplVal.Decode(n.SelectSingleNode(@"ns:ComplVal", nsmgr), nsmgr);
                ComplUnit.Decode(n.SelectSingleNode(@"ns:ComplUnit", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// Two short compliance arguments. Unlike the computed flags elsewhere, DecodedDataFound
        /// here is a stored flag that only binary decoding sets.
        /// </summary>
        public class TComplVal : Impedance.IDecodeInfo
        {
            public short ArgCompl1;
            public short ArgCompl2;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get;
                private set;
            }

            public TComplVal()
            {
                ArgCompl1 = UndefinedValue;
                ArgCompl2 = UndefinedValue;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                this.ArgCompl1 = br.ReadInt16();
                // The sentinel and zero are both stored as 0 and leave the flag unchanged. For
                // example, reading -32767 and then 150 gives ArgCompl1 = 0, ArgCompl2 = 150 and
                // DecodedDataFound true.
                if (this.ArgCompl1 == UndefinedValue || this.ArgCompl1 == 0)
                    this.ArgCompl1 = 0; //Some legacy data uses the undefined value - this will convert to zero
                else
                    DecodedDataFound = true;

                this.ArgCompl2 = br.ReadInt16();
                if (this.ArgCompl2 == UndefinedValue || this.ArgCompl2 == 0)
                    this.ArgCompl2 = 0; //Some legacy data uses the undefined value - this will convert to zero
                else
                    DecodedDataFound = true;
            }

            /// <summary>
            /// Writes the stored values, so a sentinel read from a blob is written back as 0.
            /// </summary>
            internal new void Encode(BlobWriter bw)
            {
                bw.Write(ArgCompl1);
                bw.Write(ArgCompl2);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // After binary decoding neither value can be the sentinel, so both elements are
                // written; only nonzero values make the result true.
                if (this.ArgCompl1 != UndefinedValue)
                {
                    if (this.ArgCompl1 != 0)
                        rval = true;
                    stream.WriteElementString(@"argCompl1", (int)this.ArgCompl1, false);
                }
                if (this.ArgCompl2 != UndefinedValue)
                {
                    if (this.ArgCompl2 != 0)
                        rval = true;
                    stream.WriteElementString(@"argCompl2", (int)this.ArgCompl2, false);
                }

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                return rval;
            }

            /// <summary>
            /// Sets the values but not DecodedDataFound, so after XML input the flag stays false,
            /// and TCompliance, which relies on it alone, reports no data.
            /// </summary>
            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                this.ArgCompl1 = NoahXmlReader.getShortElement(n, @"argCompl1", nsmgr);
                this.ArgCompl2 = NoahXmlReader.getShortElement(n, @"argCompl2", nsmgr);
            }
        }

        /// <summary>
        /// A gradient value pair with one unit; 3 shorts in binary.
        /// </summary>
        public class TGradient : Impedance.IDecodeInfo
        {
            public TComplVal GradientVal;
            public TUnit GradientUnit;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.GradientVal.DecodedDataFound;
                    rval |= this.GradientUnit != (TUnit)UndefinedValue;

                    return rval;
                }
            }

            public TGradient()
            {
                GradientVal = new TComplVal();
                GradientUnit = (TUnit)UndefinedValue;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                GradientVal.Decode(br);
                // Parsed with the sentinel as the default and no shared fallback, unlike the
                // compliance units.
                GradientUnit = Utils.TryParseEnumWithDefault<TUnit>(br.ReadInt16(), (TUnit)UndefinedValue, ref parseerrors);
            }

            internal new void Encode(BlobWriter bw)
            {
                GradientVal.Encode(bw);
                bw.Write((short)GradientUnit);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // The GradientVal element is always written, and its result alone decides the
                // return value.
                stream.WriteStartElement(@"GradientVal");
                if (GradientVal.Encode(stream))
                    rval = true;
                stream.WriteEndElement();

                // GradientUnit is always written. When undefined it takes the gradient default,
                // which is DekaPascal unless that public field has been reassigned.
                if (GradientUnit != (TUnit)UndefinedValue)
                    stream.WriteElementString(@"GradientUnit", GradientUnit.ToString(), false);
                else
                    stream.WriteElementString(@"GradientUnit", ((TUnit)Impedance.DefaultGradientUnitValue.Value).ToString(), false);

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                GradientVal.Decode(n.SelectSingleNode(@"ns:GradientVal", nsmgr), nsmgr);
                Utils.Try2Parse(GradientUnit, NoahXmlReader.getElementData(n, @"GradientUnit", nsmgr), out GradientUnit);
            }
        }

        /// <summary>
        /// These enums are backed by short, so they cast directly to and from the binary fields.
        /// Their member names are what the XML writers emit with ToString and what Try2Parse reads
        /// back.
        /// </summary>
        public enum TRecordMode : short
        {
            Compensated = 1,
            NonCompensated = 2
        }
        public enum TRflxTestType : short
        {
            FixedLevel = 1,
            AutoThresholdSearch = 2,
            Sequence = 3,
            Multiplexed = 4,
            Reflex = 5,
            Decay = 6,
            Latency = 7
        }
        public enum TSignalOutput : short
        {
            Ipsilateral = 1,
            Contralateral = 2
        }
        public enum TSignalType : short
        {
            PureTone = 1,
            MultiTone = 2,
            NarrowBandNoise = 3,
            BroadBandNoise = 4,
            LowPassNoise = 5,
            HighPassNoise = 6
        }
        public enum TTympResult : short
        {
            A = 1,
            AD = 2,
            AS = 3,
            B = 4,
            C = 5,
            D = 6,
            E = 7
        }
        public enum TUnit : short
        {
            CubicCentimetrer = 1,
            MilliLiter = 2,
            MilliMho = 3,
            Degree = 4,
            DekaPascal = 5
        }

        /// <summary>
        /// One TympTest record. In binary: the curve (752 shorts), maximum compliance and canal
        /// volume (4 each), gradient (3), pressure, ResFreq and result (1 each), and measuring
        /// conditions (3), which is 769 shorts in all.
        /// </summary>
        public class TTympTest : Impedance.IDecodeInfo
        {
            public TComplCrv ComplCrv;
            public TCompliance MaxCompl;
            public TCompliance CanalVolume;
            public TGradient Gradient;
            public short Pressure;
            public short ResFreq; //Resonant Frequency
            public TTympResult Result;
            public TTyMeassCond MeasCond;
            private List<string> parseerrors;

            /// <summary>
            /// Any defined field counts, so a measuring condition with only a real sweep speed or
            /// record mode is enough to get the test written.
            /// </summary>
            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= ComplCrv.DecodedDataFound;
                    rval |= MaxCompl.DecodedDataFound;
                    rval |= CanalVolume.DecodedDataFound;
                    rval |= this.Gradient.DecodedDataFound;
                    rval |= this.Pressure != UndefinedValue;
                    rval |= this.ResFreq != UndefinedValue;
                    rval |= this.Result != (TTympResult)UndefinedValue;
                    rval |= MeasCond.DecodedDataFound;

                    return rval;
                }
            }

            public TTympTest()
            {
                ComplCrv = new TComplCrv();
                MaxCompl = new TCompliance();
                CanalVolume = new TCompliance();
                Gradient = new TGradient();
                Pressure = UndefinedValue;
                ResFreq = UndefinedValue;
                Result = (TTympResult)UndefinedValue;
                MeasCond = new TTyMeassCond();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                ComplCrv.Decode(br);
                MaxCompl.Decode(br);
                CanalVolume.Decode(br);
                this.Gradient.Decode(br);

                Pressure = br.ReadInt16();
                ResFreq = br.ReadInt16();
                // A result code outside TTympResult becomes the sentinel, and the error list is
                // passed along for the XML comments.
                Result = Utils.TryParseEnumWithDefault<TTympResult>(br.ReadInt16(), (TTympResult)UndefinedValue, ref parseerrors);

                MeasCond.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                ComplCrv.Encode(bw);
                MaxCompl.Encode(bw);
                CanalVolume.Encode(bw);
                this.Gradient.Encode(bw);

                bw.Write(Pressure);
                bw.Write(ResFreq);
                bw.Write((short)Result);

                MeasCond.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;
                bool ok = false;

                // The whole TympResult element is bracketed. The final EndBegin gets rval, which
                // only the curve and the maximum compliance set.
                stream.Begin();
                stream.WriteStartElement(@"TympResult");

                stream.WriteStartElement(@"ComplCrv");
                if (ComplCrv.Encode(stream))
                    rval = true;
                stream.WriteEndElement();

                stream.WriteStartElement(@"MaxCompl");
                if (MaxCompl.Encode(stream))
                    rval = true;
                stream.WriteEndElement();

                // Canal volume and gradient each get their own bracket, whose result is discarded,
                // so neither one can make the test count as written.
                stream.Begin();
                ok = false;
                stream.WriteStartElement(@"CanalVolume");
                if (CanalVolume.Encode(stream))
                    ok = true;
                stream.WriteEndElement();
                stream.EndBegin(ok);

                stream.Begin();
                ok = false;
                stream.WriteStartElement(@"Gradient");
                if (this.Gradient.Encode(stream))
                    ok = true;
                stream.WriteEndElement();
                stream.EndBegin(ok);

                // Pressure and ResFreq are always written, also when they still hold the sentinel,
                // and true is passed as the writer's third argument.
                stream.WriteElementString(@"Pressure", (int)Pressure, true);
                stream.WriteElementString(@"ResFreq", (int)ResFreq, true);

                // Result is left out when undefined, because the sentinel has no enum name.
                if (Result != (TTympResult)UndefinedValue)
                    stream.WriteElementString(@"Result", Result.ToString(), false);

                // Measuring conditions are always written, and their result is not used.
                stream.WriteStartElement(@"MeasCond");
                MeasCond.Encode(stream);
                stream.WriteEndElement();

                stream.WriteEndElement();

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                // The bracket's result is the return value, which Imped100 uses to decide whether
                // the test counted as written.
                return stream.EndBegin(rval);
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                ComplCrv.Decode(n.SelectSingleNode(@"ns:ComplCrv", nsmgr), nsmgr);
                MaxCompl.Decode(n.SelectSingleNode(@"ns:MaxCompl", nsmgr), nsmgr);
                CanalVolume.Decode(n.SelectSingleNode(@"ns:CanalVolume", nsmgr), nsmgr);
                this.Gradient.Decode(n.SelectSingleNode(@"ns:Gradient", nsmgr), nsmgr);

                Pressure = NoahXmlReader.getShortElement(n, @"Pressure", nsmgr);
                ResFreq = NoahXmlReader.getShortElement(n, @"ResFreq", nsmgr);
                // Result goes through Try2Parse like the other enums, starting from its current
                // value.
                Utils.Try2Parse(this.Result, NoahXmlReader.getElementData(n, @"Result", nsmgr), out this.Result);

                MeasCond.Decode(n.SelectSingleNode(@"ns:MeasCond", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// Sweep speed, record mode and probe frequency; 3 shorts in binary.
        /// </summary>
        public class TTyMeassCond : IDecodeInfo
        {
            public short SweepSpeed;
            public TRecordMode RecordMode;
            public short ProbeFreq;
            private List<string> parseerrors;
            private bool _probeFreqFound; //If probe has been found, the DecodedDataFound property returns this

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.SweepSpeed != UndefinedValue;
                    rval |= this.RecordMode != (TRecordMode)UndefinedValue;
                    rval |= this._probeFreqFound;

                    return rval;
                }
            }

            public TTyMeassCond()
            {
                SweepSpeed = UndefinedValue;
                RecordMode = (TRecordMode)UndefinedValue;
                ProbeFreq = UndefinedValue;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                SweepSpeed = br.ReadInt16();
                RecordMode = Utils.TryParseEnumWithDefault<TRecordMode>(br.ReadInt16(), (TRecordMode)UndefinedValue, ref parseerrors);

                // A sentinel probe frequency is replaced by 226 without setting _probeFreqFound,
                // so the substituted value does not mark the record as found. Any other value sets
                // the flag.
                ProbeFreq = br.ReadInt16();
                if (ProbeFreq == UndefinedValue)
                    ProbeFreq = 226;
                else
                    _probeFreqFound = (ProbeFreq != UndefinedValue);
            }

            internal new void Encode(BlobWriter bw)
            {
                bw.Write(SweepSpeed);
                bw.Write((short)RecordMode);
                bw.Write(ProbeFreq);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // SweepSpeed is always written, as the raw sentinel number when it is undefined,
                // but only a defined value sets rval.
                if (SweepSpeed != UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"SweepSpeed", (int)SweepSpeed, false);
                }
                else
                    stream.WriteElementString(@"SweepSpeed", (int)UndefinedValue, false);

                // An undefined record mode is written as Compensated and does not set rval.
                if (RecordMode != (TRecordMode)UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"RecordMode", RecordMode.ToString(), false);
                }
                else
                    stream.WriteElementString(@"RecordMode", Impedance.TRecordMode.Compensated.ToString(), false);

                // After binary decoding ProbeFreq is never the sentinel, since it became 226, so
                // this element is always written then and always sets rval.
                if (ProbeFreq != UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"ProbeFreq", (int)ProbeFreq, false);
                }

                return rval;
            }

            /// <summary>
            /// Sets ProbeFreq but never _probeFreqFound, so after XML input only sweep speed and
            /// record mode affect DecodedDataFound.
            /// </summary>
            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                SweepSpeed = NoahXmlReader.getShortElement(n, @"SweepSpeed", nsmgr);
                Utils.Try2Parse(RecordMode, NoahXmlReader.getElementData(n, @"RecordMode", nsmgr), out RecordMode);
                ProbeFreq = NoahXmlReader.getShortElement(n, @"ProbeFreq", nsmgr);
            }
        }

        /// <summary>
        /// An EtfIntactTest record: three curves, three pressures, canal volume and measuring
        /// conditions. In binary that is 3 × 752 + 3 + 4 + 3 = 2266 shorts.
        /// </summary>
        public class TEtfIntactTest : Impedance.IDecodeInfo
        {
            public TComplCrv[] ComplCrv;
            public short[] Pressure;
            public TCompliance CanalVolume;
            public TTyMeassCond MeasCond;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= ComplCrv.Any(x => x.DecodedDataFound);
                    rval |= Pressure.Any(x => x != UndefinedValue);
                    rval |= CanalVolume.DecodedDataFound;
                    rval |= MeasCond.DecodedDataFound;

                    return rval;
                }
            }

            public TEtfIntactTest()
            {
                ComplCrv = new TComplCrv[3];
                Pressure = new short[3];
                CanalVolume = new TCompliance();
                MeasCond = new TTyMeassCond();

                for (int i = 0; i < ComplCrv.Length; i++)
                    ComplCrv[i] = new TComplCrv();

                // The loop has an empty body; its increment both stores the sentinel and advances
                // i.
                for (int i = 0; i < Pressure.Length; Pressure[i++] = UndefinedValue) ;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                for (int i = 0; i < this.ComplCrv.Length; i++)
                    ComplCrv[i].Decode(br);
                for (int i = 0; i < Pressure.Length; i++)
                    Pressure[i] = br.ReadInt16();
                CanalVolume.Decode(br);
                MeasCond.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                for (int i = 0; i < this.ComplCrv.Length; i++)
                    ComplCrv[i].Encode(bw);
                for (int i = 0; i < Pressure.Length; i++)
                    bw.Write(Pressure[i]);
                CanalVolume.Encode(bw);
                MeasCond.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                stream.Begin();
                stream.WriteStartElement(@"EtfIntactTest");

                // Only the first curve decides: if curve 0 returns false the loop breaks after
                // writing one ComplCrv element, and if it returns true rval stays true and all
                // three are written.
                for (int i = 0; i < ComplCrv.Length; i++)
                {
                    stream.WriteStartElement(@"ComplCrv");
                    if (ComplCrv[i].Encode(stream))
                        rval = true;
                    stream.WriteEndElement();
                    if (!rval)
                        break;
                }

                // Pressures, canal volume and conditions follow only when a curve had data or when
                // Definitions.bDontStripUnusedData is set.
                if (rval || Definitions.bDontStripUnusedData)
                {
                    for (int i = 0; i < Pressure.Length; i++)
                        stream.WriteElementString(@"Pressure", (int)Pressure[i], true);

                    stream.WriteStartElement(@"CanalVolume");
                    this.CanalVolume.Encode(stream);
                    stream.WriteEndElement();

                    stream.WriteStartElement(@"MeasCond");
                    MeasCond.Encode(stream);
                    stream.WriteEndElement();
                }

                //Write out parsing errors
                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();
                // The parse-error comments and the closing tag come before EndBegin, so they are
                // inside the bracket, whose result is rval.
                return stream.EndBegin(rval);
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                //Get all data
                XmlNodeList nl = n.SelectNodes(@"ns:ComplCrv", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        ComplCrv[x++].Decode(xn, nsmgr);
                }
                // Each match is already a Pressure element, so getShortElement gets a null name.
                // More than three matches would index past the array and throw.
                nl = n.SelectNodes(@"ns:Pressure", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        Pressure[x++] = NoahXmlReader.getShortElement(xn, null, nsmgr);
                }
                CanalVolume.Decode(n.SelectSingleNode(@"ns:CanalVolume", nsmgr), nsmgr);
                MeasCond.Decode(n.SelectSingleNode(@"ns:MeasCond", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// A time in hundredths and a pressure, both raw shorts; 2 shorts in binary.
        /// </summary>
        public class TPressurePoint : IDecodeInfo
        {
            public short Time;
            public short Pressure;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.Time != UndefinedValue;
                    rval |= this.Pressure != UndefinedValue;

                    return rval;
                }
            }

            public TPressurePoint()
            {
                Time = UndefinedValue;
                Pressure = UndefinedValue;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                Time = br.ReadInt16();
                Pressure = br.ReadInt16();
            }

            internal new void Encode(BlobWriter bw)
            {
                bw.Write(Time);
                bw.Write(Pressure);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                stream.WriteStartElement(@"PressurePoint");

                // Zero and the sentinel both write Time as 0 and return false. Any other value is
                // scaled, so 250 is written as 2.50 with two decimals.
                if (Time != UndefinedValue && Time != 0)
                {
                    rval = true;
                    stream.WriteElementString(@"Time", (Time * 1E-2), 2);
                }
                else
                    stream.WriteElementString(@"Time", 0, false);

                // Pressure is written unconditionally with true as the third argument; only Time
                // decides the return value.
                stream.WriteElementString(@"Pressure", (int)Pressure, true);

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                // The 100 passed here is the counterpart of the 1E-2 in Encode, and the sentinel
                // is passed as well.
                Time = NoahXmlReader.getShortElement(n, @"Time", nsmgr, UndefinedValue, 100);
                Pressure = NoahXmlReader.getShortElement(n, @"Pressure", nsmgr);
            }
        }

        /// <summary>
        /// An EtfPerfTest record: 200 pressure points, three open and three close points, and an
        /// optional trailing time base. In binary that is 400 + 3 + 3 shorts, plus one more when
        /// the blob still has bytes left.
        /// </summary>
        public class TEtfPerfTest : Impedance.IDecodeInfo
        {
            public TPressurePoint[] PressurePoint;
            public short[] OpenPoint;
            public short[] ClosePoint;
            public short TimeBase;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= PressurePoint.Any(x => x.DecodedDataFound);
                    rval |= OpenPoint.Any(x => x != UndefinedValue);
                    rval |= ClosePoint.Any(x => x != UndefinedValue);
                    // TimeBase counts only when it is nonzero as well as defined, because both the
                    // constructor and a blob without it leave it at 0.
                    rval |= (this.TimeBase != UndefinedValue && this.TimeBase != 0);

                    return rval;
                }
            }

            public TEtfPerfTest()
            {
                PressurePoint = new TPressurePoint[200];
                OpenPoint = new short[3];
                ClosePoint = new short[3];

                for (int i = 0; i < PressurePoint.Length; i++)
                    PressurePoint[i] = new TPressurePoint();

                for (int i = 0; i < OpenPoint.Length; OpenPoint[i++] = UndefinedValue) ;
                for (int i = 0; i < ClosePoint.Length; ClosePoint[i++] = UndefinedValue) ;
                TimeBase = 0;

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                for (int i = 0; i < this.PressurePoint.Length; i++)
                    PressurePoint[i].Decode(br);
                for (int i = 0; i < this.OpenPoint.Length; i++)
                    OpenPoint[i] = br.ReadInt16();
                for (int i = 0; i < this.ClosePoint.Length; i++)
                    ClosePoint[i] = br.ReadInt16();

                // The time base is read only if the stream has bytes left, otherwise it is set to
                // 0. Encode always writes it, so a blob that lacked it comes back one short
                // longer. When data follows, these two bytes are taken before Imped100 collects
                // the rest as extension data.
                if (br.BaseStream.Position < br.BaseStream.Length)
                    TimeBase = br.ReadInt16();
                else
                    TimeBase = 0;
            }

            internal new void Encode(BlobWriter bw)
            {
                for (int i = 0; i < this.PressurePoint.Length; i++)
                    PressurePoint[i].Encode(bw);
                for (int i = 0; i < this.OpenPoint.Length; i++)
                    bw.Write(OpenPoint[i]);
                for (int i = 0; i < this.ClosePoint.Length; i++)
                    bw.Write(ClosePoint[i]);
                bw.Write(TimeBase);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                stream.WriteStartElement(@"EtfPerforatedTest");

                // Points are written until the first one whose Time is zero or the sentinel,
                // because TPressurePoint.Encode returns false for those. For times 10, 20, 0, 30
                // the loop breaks at the third point, whose bracket is closed with false.
                for (int i = 0; i < PressurePoint.Length; i++)
                {
                    stream.Begin();
                    bool ok = false;
                    if (PressurePoint[i].Encode(stream))
                        ok = true;
                    if (stream.EndBegin(ok))
                        rval = true;
                    if (!ok)
                        break;
                }
                // When the first point already returned false, point 0 is written again outside
                // any bracket, so at least one PressurePoint element, with Time 0, is always
                // emitted.
                if (rval == false)
                {
                    this.PressurePoint[0].Encode(stream);
                }

                // The open and close points are written unconditionally with true as the third
                // argument, even when they hold the sentinel.
                for (int i = 0; i < OpenPoint.Length; i++)
                    stream.WriteElementString(@"OpenPoint", (int)OpenPoint[i], true);
                for (int i = 0; i < ClosePoint.Length; i++)
                    stream.WriteElementString(@"ClosePoint", (int)ClosePoint[i], true);

                // TimeBase is scaled like Time: 150 is written as 1.50, and 0 or the sentinel is
                // written as 0.
                if (TimeBase != UndefinedValue && TimeBase != 0)
                {
                    rval = true;
                    stream.WriteElementString(@"TimeBase", TimeBase * 1E-2, 2);
                }
                else
                    stream.WriteElementString(@"TimeBase", 0, false);

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                //Get all data
                XmlNodeList nl = n.SelectNodes(@"ns:PressurePoint", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        this.PressurePoint[x++].Decode(xn, nsmgr);
                }
                nl = n.SelectNodes(@"ns:OpenPoint", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        this.OpenPoint[x++] = NoahXmlReader.getShortElement(xn, null, nsmgr);
                }
                nl = n.SelectNodes(@"ns:ClosePoint", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        this.ClosePoint[x++] = NoahXmlReader.getShortElement(xn, null, nsmgr);
                }

                // A missing TimeBase gives 0 here rather than the sentinel, the same value the
                // constructor uses.
                TimeBase = NoahXmlReader.getShortElement(n, @"TimeBase", nsmgr, 0, 100);
            }
        }

        /// <summary>
        /// Stimulus and probe settings of a reflex test, plus its canal volume: 7 shorts followed
        /// by 4 for the canal volume, 11 in all.
        /// </summary>
        public class TImpMeasCond : IDecodeInfo
        {
            public short SignalLevel;
            public TSignalType SignalType;
            public TSignalOutput SignalOutput;
            public short Frequency;
            public short Pressure;
            public short ProbeFreq;
            public TRflxTestType TestType;
            public TCompliance CanalVol;
            private List<string> parseerrors;
            private bool _probeFreqFound; //If probe has been found, the DecodedDataFound property returns this

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.SignalLevel != UndefinedValue;
                    rval |= this.SignalType != (TSignalType)UndefinedValue;
                    rval |= this.SignalOutput != (TSignalOutput)UndefinedValue;
                    rval |= this.Frequency != UndefinedValue;
                    rval |= this.Pressure != UndefinedValue;
                    rval |= this._probeFreqFound;
                    rval |= TestType != (TRflxTestType)UndefinedValue;
                    rval |= CanalVol.DecodedDataFound;

                    return rval;
                }
            }

            public TImpMeasCond()
            {
                SignalLevel = UndefinedValue;
                SignalType = (TSignalType)UndefinedValue;
                SignalOutput = (TSignalOutput)UndefinedValue;
                Frequency = UndefinedValue;
                Pressure = UndefinedValue;
                ProbeFreq = UndefinedValue;
                TestType = (TRflxTestType)UndefinedValue;
                CanalVol = new TCompliance();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                SignalLevel = br.ReadInt16();
                SignalType = Utils.TryParseEnumWithDefault<TSignalType>(br.ReadInt16(), (TSignalType)UndefinedValue, ref parseerrors);
                SignalOutput = Utils.TryParseEnumWithDefault<TSignalOutput>(br.ReadInt16(), (TSignalOutput)UndefinedValue, ref parseerrors);
                Frequency = br.ReadInt16();
                Pressure = br.ReadInt16();
                ProbeFreq = br.ReadInt16();
                // Same substitution as in the measuring conditions: a sentinel probe frequency
                // becomes 226 and does not mark the record as found.
                if (ProbeFreq == UndefinedValue)
                    ProbeFreq = 226;
                else
                    _probeFreqFound = true;
                TestType = Utils.TryParseEnumWithDefault<TRflxTestType>(br.ReadInt16(), (TRflxTestType)UndefinedValue, ref parseerrors);
                CanalVol.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                bw.Write(SignalLevel);
                bw.Write((short)SignalType);
                bw.Write((short)SignalOutput);
                bw.Write(Frequency);
                bw.Write(Pressure);
                bw.Write(ProbeFreq);
                bw.Write((short)TestType);
                CanalVol.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // SignalLevel is stored in tenths, so 855 is written as 85.5 with one decimal.
                if (SignalLevel != UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"SignalLevel", SignalLevel * 1E-1, 1); //1/10 --> 1/1
                }
                if (SignalType != (TSignalType)UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"SignalType", SignalType.ToString(), false);
                }
                if (SignalOutput != (TSignalOutput)UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"SignalOutput", SignalOutput.ToString(), false);
                }
                if (Frequency != UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"Frequency", (int)Frequency, false);
                }
                // Pressure is the one field written even when undefined, as the raw sentinel
                // number, and an undefined value does not set rval.
                if (Pressure != UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"Pressure", (int)Pressure, false);
                }
                else
                    stream.WriteElementString(@"Pressure", (int)UndefinedValue, false);
                // As in the measuring conditions, binary decoding never leaves the sentinel here,
                // so ProbeFreq is written and sets rval.
                if (ProbeFreq != UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"ProbeFreq", (int)ProbeFreq, false);
                }
                if (TestType != (TRflxTestType)UndefinedValue)
                {
                    rval = true;
                    stream.WriteElementString(@"TestType", TestType.ToString(), false);
                }

                // The canal volume's result can mark the conditions as written on its own.
                stream.WriteStartElement(@"CanalVol");
                if (CanalVol.Encode(stream))
                    rval = true;

                //Write out parsing errors
                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                SignalLevel = NoahXmlReader.getShortElement(n, @"SignalLevel", nsmgr, UndefinedValue, 10); //1/1 --> 1/10
                Utils.Try2Parse(this.SignalType, NoahXmlReader.getElementData(n, @"SignalType", nsmgr), out this.SignalType);
                Utils.Try2Parse(this.SignalOutput, NoahXmlReader.getElementData(n, @"SignalOutput", nsmgr), out this.SignalOutput);
                Frequency = NoahXmlReader.getShortElement(n, @"Frequency", nsmgr);
                Pressure = NoahXmlReader.getShortElement(n, @"Pressure", nsmgr);
                // Sets ProbeFreq but not _probeFreqFound.
                ProbeFreq = NoahXmlReader.getShortElement(n, @"ProbeFreq", nsmgr);
                Utils.Try2Parse(this.TestType, NoahXmlReader.getElementData(n, @"TestType", nsmgr), out this.TestType);

                CanalVol.Decode(n.SelectSingleNode(@"ns:CanalVol", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// A time in milliseconds with a compliance pair; 3 shorts in binary.
        /// </summary>
        public class TReflexPoint : IDecodeInfo
        {
            public short Time;
            public TComplVal Compliance;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.Time != UndefinedValue;
                    rval |= this.Compliance.DecodedDataFound;

                    return rval;
                }
            }

            public TReflexPoint()
            {
                Time = UndefinedValue;
                Compliance = new TComplVal();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                Time = br.ReadInt16();
                Compliance.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                bw.Write(Time);
                Compliance.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                stream.WriteStartElement(@"ReflexPoint");

                // The time is converted to seconds, so 125 is written as 0.125. Zero and the
                // sentinel write 0 and return false.
                if (Time != UndefinedValue && Time != 0)
                {
                    rval = true;
                    stream.WriteElementString(@"Time", Time / 1E3, 3); //Millisec to sec
                }
                else
                    stream.WriteElementString(@"Time", 0, false);

                // The compliance element has its own bracket, and its result does not reach the
                // return value, which depends only on Time.
                stream.Begin();
                stream.WriteStartElement(@"Compliance");
                bool ok = false;
                if (Compliance.Encode(stream))
                    ok = true;
                stream.WriteEndElement();
                stream.EndBegin(ok);

                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                // The 1000 here is the counterpart of the division by 1E3 in Encode.
                Time = NoahXmlReader.getShortElement(n, @"Time", nsmgr, UndefinedValue, 1000);
                Compliance.Decode(n.SelectSingleNode(@"ns:Compliance", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// 128 reflex points and a unit pair; 128 × 3 + 2 = 386 shorts in binary.
        /// </summary>
        public class TReflexCrv : IDecodeInfo
        {
            public TReflexPoint[] ReflexPoint;
            public TComplUnit ComplUnit;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= ReflexPoint.Any(x => x.DecodedDataFound);
                    rval |= this.ComplUnit.DecodedDataFound;

                    return rval;
                }
            }

            public TReflexCrv()
            {
                ReflexPoint = new TReflexPoint[128];
                for (int i = 0; i < ReflexPoint.Length; i++)
                    ReflexPoint[i] = new TReflexPoint();
                ComplUnit = new TComplUnit();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                for (int i = 0; i < this.ReflexPoint.Length; i++)
                    ReflexPoint[i].Decode(br);
                ComplUnit.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                for (int i = 0; i < this.ReflexPoint.Length; i++)
                    ReflexPoint[i].Encode(bw);
                ComplUnit.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                stream.WriteStartElement(@"ReflexCrv");

                // Writing stops at the first point whose Time is the sentinel. A point with Time 0
                // is still tried and bracketed, whereas the pressure-point loop of EtfPerfTest
                // also stops on 0.
                for (int i = 0; i < ReflexPoint.Length && ReflexPoint[i].Time != UndefinedValue; i++)
                {
                    bool ok = false;
                    stream.Begin();
                    if (this.ReflexPoint[i].Encode(stream))
                        ok = true; //Write all waveform points
                    if (stream.EndBegin(ok))
                        rval = true;
                }

                // If no point succeeded, point 0 is written outside any bracket, so at least one
                // ReflexPoint element appears.
                if (rval == false)
                {
                    this.ReflexPoint[0].Encode(stream);
                }

                // Units appear only when at least one is real, unlike a compliance curve, which
                // always writes them.
                if (ComplUnit.DecodedDataFound)
                    ComplUnit.Encode(stream);

                //Write out parsing errors
                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                stream.WriteEndElement();

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                //Get all data
                XmlNodeList nl = n.SelectNodes(@"ns:ReflexPoint", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        this.ReflexPoint[x++].Decode(xn, nsmgr);
                }
                // More than 128 ReflexPoint children would index past the array above; fewer leave
                // the rest at their sentinels.
                this.ComplUnit.Decode(n.SelectSingleNode(@"ns:ComplUnit", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// A reflex curve, a raw result short and the stimulus conditions: 386 + 1 + 11 = 398
        /// shorts in binary.
        /// </summary>
        public class TReflexTest : IDecodeInfo
        {
            public TReflexCrv ReflexCrv;
            public short Result;
            public TImpMeasCond ImpMeasCond;
            private List<string> parseerrors;

            public bool DecodedDataFound
            {
                get
                {
                    bool rval = false;

                    rval |= this.ReflexCrv.DecodedDataFound;
                    rval |= Result != UndefinedValue;
                    rval |= ImpMeasCond.DecodedDataFound;

                    return rval;
                }
            }

            public TReflexTest()
            {
                ReflexCrv = new TReflexCrv();
                Result = UndefinedValue;
                ImpMeasCond = new TImpMeasCond();

                parseerrors = new List<string>();
            }

            internal new void Decode(BlobReader br)
            {
                ReflexCrv.Decode(br);
                Result = br.ReadInt16();
                ImpMeasCond.Decode(br);
            }

            internal new void Encode(BlobWriter bw)
            {
                ReflexCrv.Encode(bw);
                bw.Write(Result);
                ImpMeasCond.Encode(bw);
            }

            internal new bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;

                // When both SignalType and SignalOutput are undefined, nothing is written and
                // false is returned, even if the curve has points.
                if (ImpMeasCond.SignalType == (TSignalType)UndefinedValue && ImpMeasCond.SignalOutput == (TSignalOutput)UndefinedValue)
                {
                    //We have an empty testsequence, we don't add it 
                    //because we don't trust its data
                }
                else
                {
                    //We have data in the sequence
                    stream.Begin();
                    stream.WriteStartElement(@"ReflexTest");

                    bool ok = false;
                    if (ReflexCrv.Encode(stream))
                        ok = true;
                    // rval becomes true when the curve or the conditions wrote data. The raw
                    // Result is written when defined but does not affect it.
                    rval = ok;

                    if (Result != UndefinedValue)
                        stream.WriteElementString(@"Result", (int)Result, false);

                    stream.WriteStartElement(@"ImpMeasCond");
                    ok = false;
                    if (ImpMeasCond.Encode(stream))
                        ok = true;
                    rval |= ok;
                    stream.WriteEndElement();

                    foreach (string err in parseerrors)
                        stream.WriteComment(err);

                    stream.WriteEndElement();
                    // The bracket around the whole ReflexTest element gives the return value.
                    rval = stream.EndBegin(rval);
                }

                return rval;
            }

            internal new void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (n == null)
                    return;

                ReflexCrv.Decode(n.SelectSingleNode(@"ns:ReflexCrv", nsmgr), nsmgr);
                // Result is a plain short, not an enum, so it is read without parsing.
                Result = NoahXmlReader.getShortElement(n, @"Result", nsmgr);
                ImpMeasCond.Decode(n.SelectSingleNode(@"ns:ImpMeasCond", nsmgr), nsmgr);
            }
        }

        /// <summary>
        /// Root of the tree: 3 TympTest records, 16 reflex tests, one intact and one perforated
        /// test, then any trailing bytes as opaque extension data. The fixed part is 3 × 769 + 16 ×
        /// 398 + 2266 + 406 = 11347 shorts, plus the optional time base.
        /// </summary>
        public class Imped100
        {
            public TTympTest[] TympTest;
            public TReflexTest[] ReflexTest;
            public TEtfIntactTest[] EtfIntactTest;
            public TEtfPerfTest[] EtfPerforatedTest;
            public Byte[] extensiondata;
            private List<string>  parseerrors;

            public Imped100()
            {
                TympTest = new TTympTest[3];
                ReflexTest = new TReflexTest[16];
                EtfIntactTest = new TEtfIntactTest[1];
                EtfPerforatedTest = new TEtfPerfTest[1];

                for (int i = 0; i < TympTest.Length; i++)
                    TympTest[i] = new TTympTest();
                for (int i = 0; i < ReflexTest.Length; i++)
                    ReflexTest[i] = new TReflexTest();
                for (int i = 0; i < EtfIntactTest.Length; i++)
                    EtfIntactTest[i] = new TEtfIntactTest();
                for (int i = 0; i < EtfPerforatedTest.Length; i++)
                    EtfPerforatedTest[i] = new TEtfPerfTest();

                parseerrors = new List<string>();
            }

            /// <summary>
            /// The blob has no field markers, so this order must match Encode exactly, and every
            /// record reads its full fixed size.
            /// </summary>
            internal void Decode(BlobReader br)
            {
                for (int i = 0; i < TympTest.Length; i++)
                    TympTest[i].Decode(br);

                for (int i = 0; i < ReflexTest.Length; i++)
                    ReflexTest[i].Decode(br);

                for (int i = 0; i < EtfIntactTest.Length; i++)
                    EtfIntactTest[i].Decode(br);

                for (int i = 0; i < EtfPerforatedTest.Length; i++)
                    EtfPerforatedTest[i].Decode(br);

                // Whatever follows the last block is kept unchanged; a blob of exactly the fixed
                // size leaves extensiondata null.
                long len = br.BaseStream.Length - br.BaseStream.Position;

                if (len > 0)
                    extensiondata = br.ReadBytes((int)len);
                else
                    extensiondata = null;
            }

            internal void Encode(BlobWriter bw)
            {
                for (int i = 0; i < TympTest.Length; i++)
                    TympTest[i].Encode(bw);

                for (int i = 0; i < ReflexTest.Length; i++)
                    ReflexTest[i].Encode(bw);

                for (int i = 0; i < EtfIntactTest.Length; i++)
                    EtfIntactTest[i].Encode(bw);

                for (int i = 0; i < EtfPerforatedTest.Length; i++)
                    EtfPerforatedTest[i].Encode(bw);

                // The trailing bytes are appended unchanged, so unknown data after the fixed
                // layout survives a round trip.
                if (extensiondata != null)
                    bw.Write(extensiondata);
            }

            internal void Decode(System.Xml.XmlNode srcnode, System.Xml.XmlNamespaceManager nsmgr)
            {
                if (srcnode == null)
                    return;

                //Get all data
                XmlNodeList nl = srcnode.SelectNodes(@"//ns:TympResult",nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        TympTest[x++].Decode(xn, nsmgr);
                }

                // Up to 16 ReflexTest children fill the slots in document order.
                nl = srcnode.SelectNodes(@"ns:ReflexTest", nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        ReflexTest[x++].Decode(xn, nsmgr);
                }

                // There is only one slot, so a second EtfIntactTest element would index past the
                // array.
                nl = srcnode.SelectNodes(@"ns:EtfIntactTest",nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        EtfIntactTest[x++].Decode(xn,nsmgr);
                }

                // The same single-slot limit applies to EtfPerforatedTest.
                nl = srcnode.SelectNodes(@"ns:EtfPerforatedTest",nsmgr);
                if (nl != null)
                {
                    int x = 0;
                    foreach (XmlNode xn in nl)
                        EtfPerforatedTest[x++].Decode(xn, nsmgr);
                }

                // Read from the extensiondata element written in base64 by Encode.
                extensiondata = NoahXmlReader.GetBlobData(srcnode,@"extensiondata",nsmgr);
            }

            /// <summary>
            /// Each of the four test groups is wrapped in its own bracket, and tests whose
            /// DecodedDataFound is false are skipped before anything is written. rval is never
            /// reset between groups, so once an earlier group wrote data, later group brackets are
            /// also closed with true.
            /// </summary>
            internal bool Encode(NoahXmlWriter stream)
            {
                bool rval = false;
                stream.Begin();
                for (int i = 0; i < TympTest.Length; i++)
                {
                    if (this.TympTest[i].DecodedDataFound)
                    {
                        bool ok = false;
                        stream.Begin();
                        if (this.TympTest[i].Encode(stream))
                            ok = true;
                        if (stream.EndBegin(ok))
                            rval = true;
                    }
                }
                stream.EndBegin(rval);

                stream.Begin();
                for (int i = 0; i < ReflexTest.Length; i++)
                {
                    if (this.ReflexTest[i].DecodedDataFound)
                    {
                        bool ok = false;
                        stream.Begin();
                        if (this.ReflexTest[i].Encode(stream))
                            ok = true;
                        if (stream.EndBegin(ok))
                            rval = true;
                    }
                }
                stream.EndBegin(rval);

                stream.Begin();
                for (int i = 0; i < EtfIntactTest.Length; i++)
                {
                    if (this.EtfIntactTest[i].DecodedDataFound)
                    {
                        bool ok = false;
                        stream.Begin();
                        if (this.EtfIntactTest[i].Encode(stream))
                            ok = true;
                        if (stream.EndBegin(ok))
                            rval = true;
                    }
                }
                stream.EndBegin(rval);

                stream.Begin();
                for (int i = 0; i < EtfPerforatedTest.Length; i++)
                {
                    if (this.EtfPerforatedTest[i].DecodedDataFound)
                    {
                        bool ok = false;
                        stream.Begin();
                        if (this.EtfPerforatedTest[i].Encode(stream))
                            ok = true;
                        if (stream.EndBegin(ok))
                            rval = true;
                    }
                }
                stream.EndBegin(rval);

                // Extension bytes are written as base64 only when there are any.
                if (extensiondata != null && extensiondata.Length > 0)
                    stream.WriteBase64Element(@"extensiondata", extensiondata);

                //Write out parsing errors
                foreach (string err in parseerrors)
                    stream.WriteComment(err);

                // Returns true whatever was written; the conversion path does not use the result.
                return true;
            }
        }
    }
}
