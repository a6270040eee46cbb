/*
 * Converts a remote test report between a fixed-layout binary blob and XML. RemData200 owns
 * fixed-size arrays of measurement records, and each record nests smaller records that carry their
 * own Decode and Encode methods. The binary path visits every slot in one fixed order, so the
 * blob's layout depends on the CalcData array sizes, and any bytes left over at the end are kept
 * and written back unchanged. The XML path brackets each section with stream.Begin and
 * stream.EndBegin, passing a flag that says whether the section had content. ParseRemData200 wraps
 * the binary round trip in a MemoryStream and logs any exception before rethrowing it.
 */
using System;
using System.IO;
using Privevex.Noah.ActionConverters.Calc;

namespace Privevex.Noah.ActionConverters.RemHit.RemHit200
{
	/// <summary>
	/// One point of a distortion curve, held as nine Int16 values. Levels are stored in tenths and
	/// TIMPct in hundredths, and -32767 marks a missing value in the XML methods.
	/// </summary>
	public class TTIMDistMeasPoint
	{
		public TTIMDistMeasPoint()
		{
			Freq1 = CalcData.FREQ_NOTPRESENT;
			Freq2 = CalcData.FREQ_NOTPRESENT;
			Input1 = CalcData.DB_NOTPRESENT;
			Input2 = CalcData.DB_NOTPRESENT;
			Output1 = CalcData.DB_NOTPRESENT;
			Output2 = CalcData.DB_NOTPRESENT;
			OutputDif1 = CalcData.DB_NOTPRESENT;
			OutputDif2 = CalcData.DB_NOTPRESENT;
			TIMPct = CalcData.PCT_NOTPRESENT;

			parseerrors = new System.Collections.Generic.List<string>();
		}

		//----- Member variable(s) -------------------------------
		public Int16 Freq1;
		public Int16 Freq2;
		public Int16 Input1;
		public Int16 Input2;
		public Int16 Output1;
		public Int16 Output2;
		public Int16 OutputDif1;
		public Int16 OutputDif2;
		public Int16 TIMPct;


		//----- Variable(s) ---------------------------------------
		System.Collections.Generic.List<string> parseerrors;

		//----- TIMDistMeasPoint public methods -----------------

		//-------- Serialization methods ------

		internal void Decode(BlobReader br)
		{
			// The blob has no tags, so the fields are read in declaration order, 18 bytes per
			// point. The binary Encode must write them in exactly this order.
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

		internal void Encode(BlobWriter bw)
		{
			bw.Write(Freq1);
			bw.Write(Freq2);
			bw.Write(Input1);
			bw.Write(Input2);
			bw.Write(Output1);
			bw.Write(Output2);
			bw.Write(OutputDif1);
			bw.Write(OutputDif2);
			bw.Write(TIMPct);
		}

		/// <summary>
		/// Freq1 and Freq2 are always written as integers. Every other field is skipped when it
		/// holds -32767. Otherwise it is divided into a decimal, so Output1 = 653 becomes 65.3 with
		/// one digit and TIMPct = 1250 becomes 12.50 with two digits.
		/// </summary>
		internal bool Encode(NoahXmlWriter stream)
		{
			stream.Begin();

			stream.WriteElementString("Freq1", (int)Freq1, true);
			stream.WriteElementString("Freq2", (int)Freq2, true);
			if (Input1 != -32767) stream.WriteElementString("Input1", Input1 / 10.0, 1);
			if (Input2 != -32767) stream.WriteElementString("Input2", Input2 / 10.0, 1);
			if (Output1 != -32767) stream.WriteElementString("Output1", Output1 / 10.0, 1);
			if (Output2 != -32767) stream.WriteElementString("Output2", Output2 / 10.0, 1);
			if (OutputDif1 != -32767) stream.WriteElementString("OutputDif1", OutputDif1 / 10.0, 1);
			if (OutputDif2 != -32767) stream.WriteElementString("OutputDif2", OutputDif2 / 10.0, 1);
			if (TIMPct != -32767) stream.WriteElementString("TIMPct", TIMPct / 100.0, 2);

			// Each entry in parseerrors goes out as an XML comment after the point's elements.
			foreach (string s in parseerrors)
			{
				stream.WriteComment(s);
			}

			return stream.EndBegin(true);
		}


		//--------- XML parsing methods --------

		internal void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
		{
			if (n == null) return;
			// The last argument matches the divisor used in the XML Encode: 1 for frequencies, 10
			// for levels and 100 for TIMPct. Elements that are absent get -32767 as their default.
			Freq1 = NoahXmlReader.getShortElement(n, "Freq1", nsmgr, -32767, 1);
			Freq2 = NoahXmlReader.getShortElement(n, "Freq2", nsmgr, -32767, 1);
			Input1 = NoahXmlReader.getShortElement(n, "Input1", nsmgr, -32767, 10);
			Input2 = NoahXmlReader.getShortElement(n, "Input2", nsmgr, -32767, 10);
			Output1 = NoahXmlReader.getShortElement(n, "Output1", nsmgr, -32767, 10);
			Output2 = NoahXmlReader.getShortElement(n, "Output2", nsmgr, -32767, 10);
			OutputDif1 = NoahXmlReader.getShortElement(n, "OutputDif1", nsmgr, -32767, 10);
			OutputDif2 = NoahXmlReader.getShortElement(n, "OutputDif2", nsmgr, -32767, 10);
			TIMPct = NoahXmlReader.getShortElement(n, "TIMPct", nsmgr, -32767, 100);
		}
	}


	/// <summary>
	/// Test conditions plus a curve of CalcData.NUMFREQS_STORED points. The first point whose Freq1
	/// is -32767 ends the used part of the curve in XML.
	/// </summary>
	public class TTIMDistMeas
	{
		public TTIMDistMeas()
		{
			MeasCond = new TRHMeasCond();
			DistCrv = new TTIMDistMeasPoint[CalcData.NUMFREQS_STORED];
			parseerrors = new System.Collections.Generic.List<string>();

			// Every slot is allocated up front so that both Decode methods can write into any
			// index without a null check.
			for (int i = 0; i < DistCrv.Length; i++)
			{
				DistCrv[i] = new TTIMDistMeasPoint();
			}
		}

		//----- Member variable(s) -------------------------------
		public TRHMeasCond MeasCond;            // Test conditions
		public TTIMDistMeasPoint[] DistCrv;     // TTIMDistMeasPoint array const size

		//----- Variable(s) ---------------------------------------
		System.Collections.Generic.List<string> parseerrors;

		//----- TIMDistMeas public methods -----------------

		//-------- Serialization methods ------

		internal void Decode(BlobReader br)
		{
			// MeasCond comes first, then all slots, including unused ones, so the binary size does
			// not depend on how many points hold data.
			MeasCond.Decode(br);
			for (int i = 0; i < DistCrv.Length; i++)
			{
				DistCrv[i].Decode(br);
			}
		}

		internal void Encode(BlobWriter bw)
		{
			MeasCond.Encode(bw);
			for (int i = 0; i < DistCrv.Length; i++)
			{
				DistCrv[i].Encode(bw);
			}
		}

		/// <summary>
		/// The XML output includes MeasCond, then only the points that come before the first Freq1
		/// of -32767. hasContent reflects only what the point encoders return; MeasCond's result is
		/// not counted.
		/// </summary>
		internal bool Encode(NoahXmlWriter stream)
		{
			bool hasContent = false;

			stream.Begin();

			stream.WriteStartElement("MeasCond");
			MeasCond.Encode(stream);
			stream.WriteEndElement();

			for (int i = 0; i < DistCrv.Length; i++)
			{
				// For example, if DistCrv[3].Freq1 is -32767, only slots 0 to 2 are written, even
				// if slots 4 and later hold values.
				if (DistCrv[i].Freq1 == -32767)
				{
					break;
				}
				stream.WriteStartElement("DistCrv");

				if (DistCrv[i].Encode(stream)) hasContent = true;

				stream.WriteEndElement();
			}

			foreach (string s in parseerrors)
			{
				stream.WriteComment(s);
			}

			return stream.EndBegin(hasContent);
		}

		//--------- XML parsing methods --------

		internal void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
		{
			if (n == null) return;
			MeasCond.Decode(n.SelectSingleNode("MeasCond", nsmgr), nsmgr);
			// DistCrv elements fill slots in document order from index 0. More elements than
			// DistCrv.Length would index past the end and throw IndexOutOfRangeException.
			System.Xml.XmlNodeList nl = n.SelectNodes("DistCrv", nsmgr);
			if (nl != null)
			{
				int i = 0;
				foreach (System.Xml.XmlNode n2 in nl)
				{
					DistCrv[i++].Decode(n2, nsmgr);
				}
				// The slot after the last parsed point gets Freq1 = -32767 so that the XML Encode
				// stops there. With two elements, slots 0 and 1 are filled and slot 2 is marked.
				// Slots beyond that keep whatever values they had.
				if (i < DistCrv.Length)
				{
					DistCrv[i].Freq1 = -32767;
				}
			}
		}

	}


	/// <summary>
	/// One input/output level pair, stored in tenths, with -32767 marking a missing value.
	/// </summary>
	public class TIOMeasPoint
	{
		public TIOMeasPoint()
		{
			Input = CalcData.DB_NOTPRESENT;
			Output = CalcData.DB_NOTPRESENT;

			parseerrors = new System.Collections.Generic.List<string>();
		}

		//----- Member variable(s) -------------------------------
		public Int16 Input;
		public Int16 Output;

		//----- Variable(s) ---------------------------------------
		System.Collections.Generic.List<string> parseerrors;

		//----- TIOMeasPoint public methods -----------------

		//-------- Serialization methods ------

		internal void Decode(BlobReader br)
		{
			Input = br.ReadInt16();
			Output = br.ReadInt16();
		}

		internal void Encode(BlobWriter bw)
		{
			bw.Write(Input);
			bw.Write(Output);
		}

		internal bool Encode(NoahXmlWriter stream)
		{
			stream.Begin();
			// Input = 700 is written as 70.0. Either value is omitted when it is -32767.
			if (Input != -32767) stream.WriteElementString("Input", Input / 10.0, 1);
			if (Output != -32767) stream.WriteElementString("Output", Output / 10.0, 1);
			foreach (string s in parseerrors)
			{
				stream.WriteComment(s);
			}

			return stream.EndBegin(true);
		}

		//--------- XML parsing methods --------

		internal void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
		{
			if (n == null) return;
			Input = NoahXmlReader.getShortElement(n, "Input", nsmgr, -32767, 10);
			Output = NoahXmlReader.getShortElement(n, "Output", nsmgr, -32767, 10);
		}
	}


	/// <summary>
	/// Test conditions plus an input/output curve of CalcData.NUMINTENSITIES_STORED points. It
	/// follows the same scheme as TTIMDistMeas, but here Input, not a frequency, ends the used part
	/// of the curve.
	/// </summary>
	public class TIOMeas
	{
		public TIOMeas()
		{
			MeasCond = new TRHMeasCond();
			IOCrv = new TIOMeasPoint[CalcData.NUMINTENSITIES_STORED];
			parseerrors = new System.Collections.Generic.List<string>();

			for (int i = 0; i < IOCrv.Length; i++)
			{
				IOCrv[i] = new TIOMeasPoint();
			}
		}

		//----- Member variable(s) -------------------------------
		public TRHMeasCond MeasCond;            // Test conditions
		public TIOMeasPoint[] IOCrv;            // TIOMeasPoint array const size

		//----- Variable(s) ---------------------------------------
		System.Collections.Generic.List<string> parseerrors;

		//----- TIOMeas public methods -----------------

		//-------- Serialization methods ------

		internal void Decode(BlobReader br)
		{
			MeasCond.Decode(br);
			for (int i = 0; i < IOCrv.Length; i++)
			{
				IOCrv[i].Decode(br);
			}
		}

		internal void Encode(BlobWriter bw)
		{
			MeasCond.Encode(bw);
			for (int i = 0; i < IOCrv.Length; i++)
			{
				IOCrv[i].Encode(bw);
			}
		}

		internal bool Encode(NoahXmlWriter stream)
		{
			bool hasContent = false;

			stream.Begin();

			stream.WriteStartElement("MeasCond");
			MeasCond.Encode(stream);
			stream.WriteEndElement();

			for (int i = 0; i < IOCrv.Length; i++)
			{
				// The first point whose Input is -32767 ends the XML output. Later slots are not
				// written.
				if (IOCrv[i].Input == -32767)
				{
					break;
				}
				stream.WriteStartElement("IOCrv");

				if (IOCrv[i].Encode(stream)) hasContent = true;

				stream.WriteEndElement();
			}

			foreach (string s in parseerrors)
			{
				stream.WriteComment(s);
			}

			return stream.EndBegin(hasContent);
		}

		//--------- XML parsing methods --------

		internal void Decode(System.Xml.XmlNode n, System.Xml.XmlNamespaceManager nsmgr)
		{
			if (n == null) return;
			MeasCond.Decode(n.SelectSingleNode("MeasCond", nsmgr), nsmgr);
			System.Xml.XmlNodeList nl = n.SelectNodes("IOCrv", nsmgr);
			if (nl != null)
			{
				int i = 0;
				foreach (System.Xml.XmlNode n2 in nl)
				{
					// Extra IOCrv elements beyond the array length throw IndexOutOfRangeException.
					IOCrv[i++].Decode(n2, nsmgr);
				}
				// This marks the slot after the last parsed point as the terminator that the XML
				// Encode checks for.
				if (i < IOCrv.Length)
				{
					IOCrv[i].Input = -32767;
				}
			}
		}
	}



	/// <summary>
	/// The whole report. Each array's length comes from a CalcData constant, and all entries are
	/// built in the constructor, so every slot exists before any decode.
	/// </summary>
	public class RemData200
	{
		public RemData200()
		{
			Target = new TTargetCurve[CalcData.NUMTARGETS];
			REUR = new TFreqMeas();
			REOR = new TFreqMeas();
			REIR = new TFreqMeas[CalcData.NUMINPUTS_STORED];
			REAR = new TFreqMeas[CalcData.NUMINPUTS_STORED];
			IOMeas = new TIOMeas[CalcData.NUMTESTFREQS_STORED];
			HrmDistortion = new TTHDDistMeas[CalcData.NUMHRMDIST];
			Occlusion = new TOcclMeas[CalcData.NUMOCCLUSIONS];
			RECoupler = new TRECMeas();
			parseerrors = new System.Collections.Generic.List<string>();

			for (int i = 0; i < Target.Length; i++)
			{
				Target[i] = new TTargetCurve();
			}

			for (int i = 0; i < REIR.Length; i++)
			{
				REIR[i] = new TFreqMeas();
			}

			for (int i = 0; i < REAR.Length; i++)
			{
				REAR[i] = new TFreqMeas();
			}

			for (int i = 0; i < IOMeas.Length; i++)
			{
				IOMeas[i] = new TIOMeas();
			}

			for (int i = 0; i < HrmDistortion.Length; i++)
			{
				HrmDistortion[i] = new TTHDDistMeas();
			}

			for (int i = 0; i < Occlusion.Length; i++)
			{
				Occlusion[i] = new TOcclMeas();
			}
		}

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
		/// Bytes that follow the known binary layout, kept verbatim. This field is null when the
		/// blob ends exactly after RECoupler.
		/// </summary>
		public byte[] extensiondata;

		//----- Variable(s) ---------------------------------------
		System.Collections.Generic.List<string> parseerrors;
		//----- Methods ---------------------------------------
		internal void Decode(BlobReader br)
		{
			// The section order here (Target, REUR, REOR, REIR, REAR, IOMeas, HrmDistortion,
			// Occlusion, RECoupler) must match Encode exactly, because the blob holds no markers
			// between sections.
			for (int i = 0; i < Target.Length; i++)
			{
				Target[i].Decode(br);
			}
			REUR.Decode(br);
			REOR.Decode(br);
			for (int i = 0; i < REIR.Length; i++)
			{
				REIR[i].Decode(br);
			}
			for (int i = 0; i < REAR.Length; i++)
			{
				REAR[i].Decode(br);
			}
			for (int i = 0; i < IOMeas.Length; i++)
			{
				IOMeas[i].Decode(br);
			}
			for (int i = 0; i < HrmDistortion.Length; i++)
			{
				HrmDistortion[i].Decode(br);
			}
			for (int i = 0; i < Occlusion.Length; i++)
			{
				Occlusion[i].Decode(br);
			}
			RECoupler.Decode(br);


			// Whatever the known records did not consume counts as extension data. The cast to int
			// limits it to int.MaxValue bytes.
			long remaining = br.BaseStream.Length - br.BaseStream.Position;
			if (remaining > 0)
			{
				extensiondata = br.ReadBytes((int)remaining);
			}
			else
			{
				extensiondata = null;
			}
		}
		internal void Encode(BlobWriter bw)
		{
			for (int i = 0; i < Target.Length; i++)
			{
				Target[i].Encode(bw);
			}
			REUR.Encode(bw);
			REOR.Encode(bw);
			for (int i = 0; i < REIR.Length; i++)
			{
				REIR[i].Encode(bw);
			}
			for (int i = 0; i < REAR.Length; i++)
			{
				REAR[i].Encode(bw);
			}
			for (int i = 0; i < IOMeas.Length; i++)
			{
				IOMeas[i].Encode(bw);
			}
			for (int i = 0; i < HrmDistortion.Length; i++)
			{
				HrmDistortion[i].Encode(bw);
			}
			for (int i = 0; i < Occlusion.Length; i++)
			{
				Occlusion[i].Encode(bw);
			}
			RECoupler.Encode(bw);

			// Writing only when the field is non-null means a report parsed without trailing bytes
			// re-encodes to the same length.
			if (extensiondata != null)
			{
				bw.Write(extensiondata);
			}
		}

		/// <summary>
		/// Builds the XML with a RemoteTestReport element holding every section. Each array gets an
		/// outer Begin and, per item, an inner Begin/EndBegin with that item's flag. The outer
		/// EndBegin gets th, which is true if any item in the section reported content. th is reset
		/// before each section. The method returns true whatever the sections report.
		/// </summary>
		internal bool Encode(NoahXmlWriter stream)
		{
			stream.WriteStartElement("RemoteTestReport");

			bool th = false;

			bool hasContent = false;

			stream.Begin();

			for (int i = 0; i < Target.Length; i++)
			{
				bool tc = false;
				stream.Begin();
				stream.WriteStartElement("Target");
				if (Target[i].Encode(stream))
				{
					tc = true;
					th = true;
				}
				stream.WriteEndElement();
				stream.EndBegin(tc);
			}

			// th is true here if any Target reported content.
			stream.EndBegin(th);

			stream.Begin();
			stream.WriteStartElement("REUR");
			// hasContent is reused, not accumulated: each single section passes only its own
			// result to EndBegin.
			hasContent = REUR.Encode(stream);
			stream.WriteEndElement();
			stream.EndBegin(hasContent);

			stream.Begin();
			stream.WriteStartElement("REOR");
			hasContent = REOR.Encode(stream);
			stream.WriteEndElement();
			stream.EndBegin(hasContent);

			th = false;
			stream.Begin();
			for (int i = 0; i < REIR.Length; i++)
			{
				bool rc = false;
				stream.Begin();
				stream.WriteStartElement("REIR");
				if (REIR[i].Encode(stream))
				{
					rc = true;
					th = true;
				}
				stream.WriteEndElement();
				stream.EndBegin(rc);
			}

			stream.EndBegin(th);

			th = false;
			stream.Begin();
			for (int i = 0; i < REAR.Length; i++)
			{
				bool ra = false;
				stream.Begin();
				stream.WriteStartElement("REAR");
				if (REAR[i].Encode(stream))
				{
					ra = true;
					th = true;
				}
				stream.WriteEndElement();
				stream.EndBegin(ra);
			}

			stream.EndBegin(th);

			th = false;
			stream.Begin();
			for (int i = 0; i < IOMeas.Length; i++)
			{
				bool tr = false;
				stream.Begin();
				stream.WriteStartElement("IOMeas");
				if (IOMeas[i].Encode(stream))
				{
					tr = true;
					th = true;
				}
				stream.WriteEndElement();
				stream.EndBegin(tr);
			}

			stream.EndBegin(th);

			th = false;
			stream.Begin();
			for (int i = 0; i < HrmDistortion.Length; i++)
			{
				bool td = false;
				stream.Begin();
				stream.WriteStartElement("HrmDistortion");
				if (HrmDistortion[i].Encode(stream))
				{
					td = true;
					th = true;
				}
				stream.WriteEndElement();
				stream.EndBegin(td);
			}

			stream.EndBegin(th);

			th = false;
			stream.Begin();
			for (int i = 0; i < Occlusion.Length; i++)
			{
				bool to = false;
				stream.Begin();
				stream.WriteStartElement("Occlusion");
				if (Occlusion[i].Encode(stream))
				{
					to = true;
					th = true;
				}
				stream.WriteEndElement();
				stream.EndBegin(to);
			}

			stream.EndBegin(th);

			th = false;
			stream.Begin();
			stream.WriteStartElement("RECoupler");
			th = RECoupler.Encode(stream);
			stream.WriteEndElement();
			stream.EndBegin(th);

			// This closes RemoteTestReport, so ExtensionData below becomes its sibling, not its
			// child.
			stream.WriteEndElement();

			// An empty array is treated like null, and no element is written.
			if (extensiondata != null && extensiondata.Length > 0)
			{
				stream.WriteBase64Element("ExtensionData", extensiondata);
			}

			foreach (string s in parseerrors)
			{
				stream.WriteComment(s);
			}

			return true;
		}

		//--------- XML parsing methods --------

		internal void Decode(System.Xml.XmlNode srcnode, System.Xml.XmlNamespaceManager nsmgr)
		{
			// Reads the layout Encode writes: the sections sit under a RemoteTestReport child, and
			// ExtensionData is a direct child of srcnode. When either is absent, the values from
			// the constructor or an earlier decode stay in place.
			if (srcnode == null) return;

			System.Xml.XmlNode n = srcnode.SelectSingleNode("RemoteTestReport", nsmgr);
			if (n != null)
			{
				// Unlike the curve decoders, these section loops set no terminator. A list longer
				// than its array throws IndexOutOfRangeException, and slots past the last element
				// are left as they were.
				System.Xml.XmlNodeList nl = n.SelectNodes("Target", nsmgr);
				if (nl != null)
				{
					int i = 0;
					foreach (System.Xml.XmlNode n2 in nl)
					{
						Target[i++].Decode(n2, nsmgr);
					}
				}
				REUR.Decode(n.SelectSingleNode("REUR", nsmgr), nsmgr);
				REOR.Decode(n.SelectSingleNode("REOR", nsmgr), nsmgr);
				nl = n.SelectNodes("REIR", nsmgr);
				if (nl != null)
				{
					int i = 0;
					foreach (System.Xml.XmlNode n2 in nl)
					{
						REIR[i++].Decode(n2, nsmgr);
					}
				}
				nl = n.SelectNodes("REAR", nsmgr);
				if (nl != null)
				{
					int i = 0;
					foreach (System.Xml.XmlNode n2 in nl)
					{
						REAR[i++].Decode(n2, nsmgr);
					}
				}
				nl = n.SelectNodes("IOMeas", nsmgr);
				if (nl != null)
				{
					int i = 0;
					foreach (System.Xml.XmlNode n2 in nl)
					{
						IOMeas[i++].Decode(n2, nsmgr);
					}
				}
				nl = n.SelectNodes("HrmDistortion", nsmgr);
				if (nl != null)
				{
					int i = 0;
					foreach (System.Xml.XmlNode n2 in nl)
					{
						HrmDistortion[i++].Decode(n2, nsmgr);
					}
				}
				nl = n.SelectNodes("Occlusion", nsmgr);
				if (nl != null)
				{
					int i = 0;
					foreach (System.Xml.XmlNode n2 in nl)
					{
						Occlusion[i++].Decode(n2, nsmgr);
					}
				}

				// RECoupler.Decode may receive null when the element is missing.
				RECoupler.Decode(n.SelectSingleNode("RECoupler", nsmgr), nsmgr);
			}

			System.Xml.XmlNode nodeExtensionData = srcnode.SelectSingleNode("ExtensionData", nsmgr);
			if (nodeExtensionData != null)
			{
				string basetext = nodeExtensionData.InnerText;
				// Text that is empty or whitespace-only leaves extensiondata unchanged. Text that
				// is not valid base64 makes Convert.FromBase64String throw FormatException.
				if (!string.IsNullOrWhiteSpace(basetext))
				{
					extensiondata = Convert.FromBase64String(basetext);
				}
			}
		}
	}



	/// <summary>
	/// Static entry points for converting between a byte array and RemData200 in the binary form.
	/// </summary>
	public class ParseRemData200
	{
		// ----------------------- binary methods ----------------
		public static RemData200 ParseData(Byte[] _data)
		{
			// Any failure, such as a blob too short for the fixed layout, is logged and then
			// rethrown with throw, which keeps the original stack trace.
			try
			{
				using (System.IO.MemoryStream ms = new System.IO.MemoryStream(_data))
				{
					using (BlobReader br = new BlobReader(ms))
					{
						// A fresh RemData200 already holds every slot, so Decode only overwrites
						// values and reads exactly as many records as the CalcData sizes define.
						RemData200 data = new RemData200();
						data.Decode(br);
						return data;
					}
				}
			}
			catch (Exception ex)
			{
				ActionLog.log.ErrorFormat("ParseData: {0}", ex);
				throw;
			}
		}

		public static Byte[] Encode(RemData200 _data)
		{
			try
			{
				using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
				{
					using (BlobWriter bw = new BlobWriter(ms))
					{
						_data.Encode(bw);
					}
					// ToArray is called after the writer's using block has disposed it.
					// MemoryStream.ToArray still works even if that disposal closed the stream.
					return ms.ToArray();
				}
			}
			catch (Exception ex)
			{
				ActionLog.log.ErrorFormat("Encode: {0}", ex);
				throw;
			}
		}
	}

}
