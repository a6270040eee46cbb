/*
 * Holds one audio session's measurement records in fixed-size collections and converts them
 * between three encodings: binary format 100, binary format 200 and XML format 500. Create(code,
 * data) picks a decoder by the truncated format code, fills a freshly constructed session, and
 * records the raw code in a static field. Serialize(code) then picks the matching encoder and, for
 * XML, writes that field as the ConvertedFrom attribute. Each binary decoder reads its members in
 * the same order its encoder writes them, and keeps any unread trailing bytes as extensiondata,
 * which every encoder writes back at the end. Format 100 carries no notes or tone average values.
 */
using System;
using System.IO;
using System.Xml;
using log4net;

namespace Privevex.Noah.ActionConverters
{
	public class TAudioSession200
	{

		/// <summary>
		/// Process-wide, not per instance: each Create(code, data) call with non-null data
		/// overwrites it, and every later Serialize(500) on any instance writes it, so the
		/// attribute reflects the last Create call rather than the session being written. -1 means
		/// unset and suppresses the attribute.
		/// </summary>
		private static int ConvertedFrom = -1; //special for conv

		public NoahCollection<TToneTHRAudiogram> ToneTHRAudiogram { get; private set; }
		public NoahCollection<TToneMCLAudiogram> ToneMCLAudiogram { get; private set; }
		public NoahCollection<TToneUCLAudiogram> ToneUCLAudiogram { get; private set; }
		public NoahCollection<TABLBAudiogram> ABLBAudiogram { get; private set; }
		public NoahCollection<TStengerAudiogram> StengerAudiogram { get; private set; }
		public NoahCollection<TDLIAudiogram> DLIAudiogram { get; private set; }
		public NoahCollection<TDLFAudiogram> DLFAudiogram { get; private set; }
		public NoahCollection<TSiSiAudiogram> SiSiAudiogram { get; private set; }
		public NoahCollection<TDecayAudiogram> DecayAudiogram { get; private set; }
		public NoahCollection<TSpeechDLAudiogram> SpeechDLAudiogram { get; private set; }
		public NoahCollection<TSpeechSRTAudiogram> SpeechSRTAudiogram { get; private set; }
		public NoahCollection<TSpeechMCLAudiogram> SpeechMCLAudiogram { get; private set; }
		public NoahCollection<TSpeechUCLAudiogram> SpeechUCLAudiogram { get; private set; }

		public TMeasurementNotes ToneNotes { get; private set; }

		public TMeasurementNotes SpeechNotes { get; private set; }
		public TToneAvgCalcValues ToneAvgCalcValues { get; private set; }
		/// <summary>
		/// Bytes left over after the known fields of a binary blob, or the extensiondata element in
		/// XML; null when there are none. It is carried through to whichever format is written
		/// next.
		/// </summary>
		public byte[] extensiondata { get; set; }


		/// <summary>
		/// Builds every collection and the three single records up front, so all decoders fill
		/// existing elements by index rather than adding them; a session from Create() is a
		/// complete blank record.
		/// </summary>
		private TAudioSession200()
		{
			// Built with 18 although format 100 reads and writes only its first 6 elements; the
			// fixed counts in Decode100 and Encode100 must stay within the sizes given here.
			ToneTHRAudiogram = new NoahCollection<TToneTHRAudiogram>(18);
			ToneMCLAudiogram = new NoahCollection<TToneMCLAudiogram>(6);
			ToneUCLAudiogram = new NoahCollection<TToneUCLAudiogram>(6);
			ABLBAudiogram = new NoahCollection<TABLBAudiogram>(1);
			StengerAudiogram = new NoahCollection<TStengerAudiogram>(1);
			DLIAudiogram = new NoahCollection<TDLIAudiogram>(2);
			DLFAudiogram = new NoahCollection<TDLFAudiogram>(2);
			SiSiAudiogram = new NoahCollection<TSiSiAudiogram>(2);
			DecayAudiogram = new NoahCollection<TDecayAudiogram>(2);
			SpeechDLAudiogram = new NoahCollection<TSpeechDLAudiogram>(12);
			SpeechSRTAudiogram = new NoahCollection<TSpeechSRTAudiogram>(12);
			SpeechMCLAudiogram = new NoahCollection<TSpeechMCLAudiogram>(12);
			SpeechUCLAudiogram = new NoahCollection<TSpeechUCLAudiogram>(12);

			ToneNotes = new TMeasurementNotes();
			SpeechNotes = new TMeasurementNotes();
			ToneAvgCalcValues = new TToneAvgCalcValues();
		}

		/// <summary>
		/// Copies src's contents into this session's existing elements through InternalAssign.
		/// </summary>
		public void Assign(TAudioSession200 src)
		{
			this.InternalAssign(src);
		}

		/// <summary>
		/// Walks this session's own counts and indexes src at the same positions, so src must hold
		/// at least as many elements in each collection; the existing element objects are kept and
		/// each is handed its counterpart through its own InternalAssign.
		/// </summary>
		internal void InternalAssign(TAudioSession200 src)
		{
			Int32 cnt;// As Int32
			cnt = 0;
			while (cnt < this.ToneTHRAudiogram.Count)
			{
				this.ToneTHRAudiogram[cnt].InternalAssign(src.ToneTHRAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ToneMCLAudiogram.Count)
			{
				this.ToneMCLAudiogram[cnt].InternalAssign(src.ToneMCLAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ToneUCLAudiogram.Count)
			{
				this.ToneUCLAudiogram[cnt].InternalAssign(src.ToneUCLAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ABLBAudiogram.Count)
			{
				this.ABLBAudiogram[cnt].InternalAssign(src.ABLBAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.StengerAudiogram.Count)
			{
				this.StengerAudiogram[cnt].InternalAssign(src.StengerAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DLIAudiogram.Count)
			{
				this.DLIAudiogram[cnt].InternalAssign(src.DLIAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DLFAudiogram.Count)
			{
				this.DLFAudiogram[cnt].InternalAssign(src.DLFAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SiSiAudiogram.Count)
			{
				this.SiSiAudiogram[cnt].InternalAssign(src.SiSiAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DecayAudiogram.Count)
			{
				this.DecayAudiogram[cnt].InternalAssign(src.DecayAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechDLAudiogram.Count)
			{
				this.SpeechDLAudiogram[cnt].InternalAssign(src.SpeechDLAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechSRTAudiogram.Count)
			{
				this.SpeechSRTAudiogram[cnt].InternalAssign(src.SpeechSRTAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechMCLAudiogram.Count)
			{
				this.SpeechMCLAudiogram[cnt].InternalAssign(src.SpeechMCLAudiogram[cnt]);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechUCLAudiogram.Count)
			{
				this.SpeechUCLAudiogram[cnt].InternalAssign(src.SpeechUCLAudiogram[cnt]);
				++cnt;
			}

			this.ToneNotes.InternalAssign(src.ToneNotes);
			this.SpeechNotes.InternalAssign(src.SpeechNotes);
			this.ToneAvgCalcValues.InternalAssign(src.ToneAvgCalcValues);

			// Only the array reference is assigned, so both sessions share one array and a change
			// to its bytes shows in both.
			this.extensiondata = src.extensiondata;
		}

		/// <summary>
		/// Reads a format-200 blob: every element of every collection in declaration order, then
		/// the two notes records and the tone average values, then whatever bytes remain.
		/// </summary>
		private void Decode(BlobReader br)
		{
			//注意！クラスのデコードメソッドは同一順序でエンコードすること。
			Int32 cnt;
			cnt = 0;
			while (cnt < this.ToneTHRAudiogram.Count)
			{
				this.ToneTHRAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ToneMCLAudiogram.Count)
			{
				this.ToneMCLAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ToneUCLAudiogram.Count)
			{
				this.ToneUCLAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ABLBAudiogram.Count)
			{
				this.ABLBAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.StengerAudiogram.Count)
			{
				this.StengerAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DLIAudiogram.Count)
			{
				this.DLIAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DLFAudiogram.Count)
			{
				this.DLFAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SiSiAudiogram.Count)
			{
				this.SiSiAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DecayAudiogram.Count)
			{
				this.DecayAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechDLAudiogram.Count)
			{
				this.SpeechDLAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechSRTAudiogram.Count)
			{
				this.SpeechSRTAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechMCLAudiogram.Count)
			{
				this.SpeechMCLAudiogram[cnt].Decode(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechUCLAudiogram.Count)
			{
				this.SpeechUCLAudiogram[cnt].Decode(br);
				++cnt;
			}
			this.ToneNotes.Decode(br);
			this.SpeechNotes.Decode(br);
			this.ToneAvgCalcValues.Decode(br);

			// Trailing bytes after the last known field are kept verbatim. For example, a
			// 1000-byte blob whose fields end at position 960 gives remain = 40, and those 40
			// bytes become extensiondata; an exact fit gives null.
			Int64 remain;
			remain = br.BaseStream.Length - br.BaseStream.Position;
			if (remain > 0)
				this.extensiondata = br.ReadBytes((int)remain);
			else
				this.extensiondata = null;
		}

		/// <summary>
		/// Writes members in the same order Decode reads them, so a format-200 blob can be decoded
		/// and written back in the same sequence.
		/// </summary>
		private void Encode(BlobWriter bw)
		{
			//注意！クラスのデコードメソッドは同一順序でエンコードすること。
			Int32 cnt;
			cnt = 0;
			while (cnt < this.ToneTHRAudiogram.Count)
			{
				this.ToneTHRAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ToneMCLAudiogram.Count)
			{
				this.ToneMCLAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ToneUCLAudiogram.Count)
			{
				this.ToneUCLAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.ABLBAudiogram.Count)
			{
				this.ABLBAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.StengerAudiogram.Count)
			{
				this.StengerAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DLIAudiogram.Count)
			{
				this.DLIAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DLFAudiogram.Count)
			{
				this.DLFAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SiSiAudiogram.Count)
			{
				this.SiSiAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.DecayAudiogram.Count)
			{
				this.DecayAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechDLAudiogram.Count)
			{
				this.SpeechDLAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechSRTAudiogram.Count)
			{
				this.SpeechSRTAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechMCLAudiogram.Count)
			{
				this.SpeechMCLAudiogram[cnt].Encode(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < this.SpeechUCLAudiogram.Count)
			{
				this.SpeechUCLAudiogram[cnt].Encode(bw);
				++cnt;
			}
			this.ToneNotes.Encode(bw);
			this.SpeechNotes.Encode(bw);
			this.ToneAvgCalcValues.Encode(bw);

			// Appended last, matching Decode, which takes everything after the known fields as
			// extensiondata.
			if (this.extensiondata != null)
				bw.Write(this.extensiondata);
		}

		/// <summary>
		/// Reads a format-100 blob using fixed counts rather than the collections' Count: 6 each of
		/// the three tone kinds, 1 ABLB, 1 Stenger, 2 each of DLI, DLF, SiSi and Decay, then 12 of
		/// each speech kind. ToneNotes, SpeechNotes and ToneAvgCalcValues are not read and keep
		/// their constructed values, and THR elements past the sixth are not touched.
		/// </summary>
		private void Decode100(BlobReader br)
		{
			//注意！クラスのデコードメソッドは同一順序でエンコードすること。
			Int32 cnt;
			cnt = 0;
			while (cnt < 6)
			{
				this.ToneTHRAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 6)
			{
				this.ToneMCLAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 6)
			{
				this.ToneUCLAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 1)
			{
				this.ABLBAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 1)
			{
				this.StengerAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.DLIAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.DLFAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.SiSiAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.DecayAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechDLAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechSRTAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechMCLAudiogram[cnt].Decode100(br);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechUCLAudiogram[cnt].Decode100(br);
				++cnt;
			}

			// Same trailing-byte rule as Decode: anything after the fixed records becomes
			// extensiondata, otherwise null.
			Int64 remain;
			remain = br.BaseStream.Length - br.BaseStream.Position;
			if (remain > 0)
				this.extensiondata = br.ReadBytes((int)remain);
			else
				this.extensiondata = null;
		}

		/// <summary>
		/// Writes the fixed-count subset that Decode100 reads, in the same order; notes, tone
		/// averages and THR elements past the sixth are not written, so converting from 200 or 500
		/// to 100 drops them.
		/// </summary>
		private void Encode100(BlobWriter bw)
		{
			//注意！クラスのデコードメソッドは同一順序でエンコードすること。
			Int32 cnt;
			cnt = 0;
			while (cnt < 6)
			{
				this.ToneTHRAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 6)
			{
				this.ToneMCLAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 6)
			{
				this.ToneUCLAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 1)
			{
				this.ABLBAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 1)
			{
				this.StengerAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.DLIAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.DLFAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.SiSiAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 2)
			{
				this.DecayAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechDLAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechSRTAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechMCLAudiogram[cnt].Encode100(bw);
				++cnt;
			}
			cnt = 0;
			while (cnt < 12)
			{
				this.SpeechUCLAudiogram[cnt].Encode100(bw);
				++cnt;
			}

			// Whatever extensiondata holds is appended, even bytes that came from a format-200 or
			// XML source.
			if (this.extensiondata != null)
				bw.Write(this.extensiondata);
		}

		/// <summary>
		/// Writes child elements in an order of its own, unlike the binary layout: tone THR, UCL
		/// and MCL, the four speech collections, the three single records, then Decay, ABLB,
		/// Stenger, DLI, DLF and SiSi. It always returns true.
		/// </summary>
		bool Encode(NoahXmlWriter stream)
		{
			Utils.ArrayEncode<TToneTHRAudiogram>(this.ToneTHRAudiogram, stream, null);
			Utils.ArrayEncode<TToneUCLAudiogram>(this.ToneUCLAudiogram, stream, null);
			Utils.ArrayEncode<TToneMCLAudiogram>(this.ToneMCLAudiogram, stream, null);
			Utils.ArrayEncode<TSpeechDLAudiogram>(this.SpeechDLAudiogram, stream, null);
			Utils.ArrayEncode<TSpeechSRTAudiogram>(this.SpeechSRTAudiogram, stream, null);
			Utils.ArrayEncode<TSpeechMCLAudiogram>(this.SpeechMCLAudiogram, stream, null);
			Utils.ArrayEncode<TSpeechUCLAudiogram>(this.SpeechUCLAudiogram, stream, null);

			#region ToneNotes
			// Each single record is wrapped the same way: the flag returned by the record's own
			// Encode is passed to EndBegin after its element is closed.
			stream.Begin();
			stream.WriteStartElement("ToneNotes");
			Boolean noChild = this.ToneNotes.Encode(stream);
			stream.WriteEndElement();
			stream.EndBegin(noChild);
			#endregion
			#region SpeechNotes
			stream.Begin();
			stream.WriteStartElement("SpeechNotes");
			noChild = this.SpeechNotes.Encode(stream);
			stream.WriteEndElement();
			stream.EndBegin(noChild);
			#endregion
			#region ToneAvgCalcValues
			stream.Begin();
			stream.WriteStartElement("ToneAvgCalcValues");
			noChild = this.ToneAvgCalcValues.Encode(stream);
			stream.WriteEndElement();
			stream.EndBegin(noChild);
			#endregion

			Utils.ArrayEncode<TDecayAudiogram>(this.DecayAudiogram, stream, null);
			Utils.ArrayEncode<TABLBAudiogram>(this.ABLBAudiogram, stream, null);
			Utils.ArrayEncode<TStengerAudiogram>(this.StengerAudiogram, stream, null);
			Utils.ArrayEncode<TDLIAudiogram>(this.DLIAudiogram, stream, null);
			Utils.ArrayEncode<TDLFAudiogram>(this.DLFAudiogram, stream, null);
			Utils.ArrayEncode<TSiSiAudiogram>(this.SiSiAudiogram, stream, null);


			// Written only when there is at least one byte, so an empty array and null both
			// produce no element.
			if (this.extensiondata != null && this.extensiondata.Length > 0)
			{
				stream.WriteBase64Element("extensiondata", this.extensiondata);
			}

			return true;
		}

		/// <summary>
		/// Fills this session from the children of srcnode; a null node leaves everything as
		/// constructed. Child names are looked up without a prefix, so they must be in no
		/// namespace.
		/// </summary>
		public void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
		{
			if (srcnode == null)
				return;

			XmlNodeList nodes = srcnode.SelectNodes("THRAudiogram", nsmgr);
			if (nodes != null)
			{
				// The n-th matching child fills element n, so there must be no more matching
				// children than the collection holds; fewer leave the remaining elements as
				// constructed.
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.ToneTHRAudiogram[cnt++].Decode(node, nsmgr);
				}
			}

			nodes = srcnode.SelectNodes("UCLAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.ToneUCLAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("MCLAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.ToneMCLAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			// Each lookup matches the exact child name given, such as SpeechDL here and
			// TABLBAudiogram below; children under any other name are skipped and their collection
			// keeps its constructed values.
			nodes = srcnode.SelectNodes("SpeechDL", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.SpeechDLAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("SpeechSRTAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.SpeechSRTAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("SpeechMCLAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.SpeechMCLAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("SpeechUCLAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.SpeechUCLAudiogram[cnt++].Decode(node, nsmgr);
				}
			}

			#region ToneNotes
			// SelectSingleNode yields null when the element is absent, and that null is passed on
			// to the record's Decode.
			this.ToneNotes.Decode(srcnode.SelectSingleNode("ToneNotes", nsmgr), nsmgr);
			this.SpeechNotes.Decode(srcnode.SelectSingleNode("SpeechNotes", nsmgr), nsmgr);
			this.ToneAvgCalcValues.Decode(srcnode.SelectSingleNode("ToneAvgCalcValues", nsmgr), nsmgr);

			nodes = srcnode.SelectNodes("DecayAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.DecayAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("TABLBAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.ABLBAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("TStengerAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.StengerAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("TDLIAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.DLIAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("TDLFAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.DLFAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			nodes = srcnode.SelectNodes("SiSiAudiogram", nsmgr);
			if (nodes != null)
			{
				int cnt = 0;
				foreach (System.Xml.XmlNode node in nodes)
				{
					this.SiSiAudiogram[cnt++].Decode(node, nsmgr);
				}
			}
			// Always assigned, so any earlier extensiondata is replaced by GetBlobData's result.
			this.extensiondata = NoahXmlReader.GetBlobData(srcnode, "extensiondata", nsmgr);
			#endregion
		}

		/// <summary>
		/// Encodes this session as the format that DataFormatCode truncates to: 100 and 200 as
		/// binary blobs, 500 as UTF-8 XML. Any other result returns null.
		/// </summary>
		public byte[] Serialize(Int16 DataFormatCode)
		{
			Int16 dataFormat = Utils.TruncDataFormatCode(DataFormatCode);
			byte[] dat;

			switch (dataFormat)
			{
				case 100:
					using (MemoryStream ms = new MemoryStream())
					{
						using (BlobWriter bw = new BlobWriter(ms))
						{
							this.Encode100(bw);
						}
						// The array is taken after the writer's using block has ended, so the
						// writer is disposed before the stream contents are read.
						dat = ms.ToArray();
					}
					break;

				case 200:
					using (MemoryStream ms = new MemoryStream())
					{
						using (BlobWriter bw = new BlobWriter(ms))
						{
							this.Encode(bw);
						}
						dat = ms.ToArray();
					}
					break;

				case 500:
					using (MemoryStream ms = new MemoryStream())
					using (NoahXmlWriter writer = new NoahXmlWriter(ms))
					{
						writer.WriteStartDocument();
						// Root element TAudioSession with the noah namespace declared and OIDClass
						// 500; ConvertedFrom is added only when a Create(code, data) call has set
						// the static field.
						writer.WriteStartElement("TAudioSession");
						writer.WriteNS("noah", "http://www.vendor.example/noahdatalayer");
						writer.WriteAttributeString("OIDClass", 500);
						if (TAudioSession200.ConvertedFrom != -1)
						{
							writer.WriteAttributeString("ConvertedFrom", TAudioSession200.ConvertedFrom);
						}
						this.Encode(writer);
						writer.WriteEndElement();
						writer.WriteEndDocument();
						// MemoryStream.ToArray still works after the stream is closed, so closing
						// the writer here, even if it closes ms, does not lose the bytes.
						writer.Close();
						// Re-reads the bytes through a StreamReader that detects a byte order
						// mark, then re-encodes them with Encoding.UTF8.GetBytes, which emits no
						// BOM; the result is UTF-8 text with no leading BOM.
						using (MemoryStream xmlms = new MemoryStream(ms.ToArray()))
						using (StreamReader sr = new StreamReader(xmlms, System.Text.Encoding.UTF8, true))
						{
							xmlms.Seek(0, SeekOrigin.Begin);
							dat = System.Text.Encoding.UTF8.GetBytes(sr.ReadToEnd());

						}
					}
					break;

				default:
					return null;
			}
			return dat;
		}

		/// <summary>
		/// Returns a blank session with every collection and record constructed; ConvertedFrom is
		/// left as it is.
		/// </summary>
		public static TAudioSession200 Create()
		{
			return new TAudioSession200();
		}

		/// <summary>
		/// Decodes data into a new session according to the truncated format code. Null data
		/// returns null before the static field is touched; an unrecognised code returns null after
		/// it has been set.
		/// </summary>
		public static TAudioSession200 Create(Int16 DataFormatCode, byte[] data)
		{
			if (data == null)
				return null;
			// The raw code is stored, not the truncated one, so Serialize(500) writes exactly the
			// value passed here.
			TAudioSession200.ConvertedFrom = DataFormatCode;   //special for conv
			Int16 dataFormat = Utils.TruncDataFormatCode(DataFormatCode);
			switch (dataFormat)
			{
				case 100:
					TAudioSession200 record100 = new TAudioSession200();
					using (MemoryStream ms = new MemoryStream(data))
					using (BlobReader br = new BlobReader(ms))
					{
						record100.Decode100(br);
					}
					return record100;
				case 200:
					TAudioSession200 record200 = new TAudioSession200();
					using (MemoryStream ms = new MemoryStream(data))
					using (BlobReader br = new BlobReader(ms))
					{
						record200.Decode(br);
					}
					return record200;
				case 500:
					TAudioSession200 record500 = new TAudioSession200();
					using (MemoryStream ms = new MemoryStream(data))
					{
						var dom = new XmlDocument();
						// With no resolver, external DTDs and entities referenced by the document
						// are not fetched while loading.
						dom.XmlResolver = null;
						dom.Load(ms);
						XmlNamespaceManager nsmgr = new XmlNamespaceManager(dom.NameTable);
						nsmgr.AddNamespace("noah", "http://www.vendor.example/noahdatalayer");
						// The root is selected without a prefix, so it must be the TAudioSession
						// element in no namespace, as are its children.
						XmlNode node = dom.SelectSingleNode("TAudioSession", nsmgr);
						// If no root TAudioSession element is found, node is null and Decode
						// leaves the session blank.
						record500.Decode(node, nsmgr);
					}
					return record500;
				default:
					return null;
			}

		}

		/// <summary>
		/// Sets the shared field to -1 before first use; Create(code, data) is the only code here
		/// that changes it.
		/// </summary>
		static TAudioSession200()
		{
			TAudioSession200.ConvertedFrom = -1;
		}

	}

}
