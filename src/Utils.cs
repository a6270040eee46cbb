/*
 * Helpers for data-format code ranges, for enum parsing that logs undefined values, and for
 * writing arrays to XML. The parsers treat -32767 as an undefined marker and do not log it. The
 * ArrayEncode overloads wrap each element in a Begin/EndBegin frame on a NoahXmlWriter and report
 * through a flag whether any element stored data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using log4net;

namespace Privevex.Noah.ActionConverters
{
	public static class Utils
	{
		// root, namespace prefix and namespace, and source-format attribute of the impedance 500
		// document. Its elements are written in no namespace, so the prefix that the reader's paths
		// use is bound to none.
		public const string NOAH_DOCNAME_IMPEDANCE_DEFAULT = "Impedance";
		public const string NOAH_DOCNS_DEFAULT = "ns";
		public const string NOAH_DOCNSSCHEMA_DEFAULT = "";
		public const string NOAH_PUBLICFORMAT_V500RAWFORMATATTRIBUTE = "convertedFromDataStandard";

		/// <summary>
		/// A format family spans 100 codes, so dt 500 matches any datatype from 500 to 599. The sum
		/// dt+99 is computed as int, so it cannot overflow.
		/// </summary>
		public static bool IsOfDataFormat(Int16 datatype, Int16 dt)
		{
			return datatype >= dt && datatype <= dt + 99;
		}

		/// <summary>
		/// Rounds down to a multiple of 100, so 523 gives 500. Negative codes floor further down,
		/// so -1 gives -100.
		/// </summary>
		public static Int16 TruncDataFormatCode(Int16 dt)
		{
			return Convert.ToInt16(Math.Floor(dt / 100.0d) * 100.0d);
		}

		/// <summary>
		/// Either the -32767 marker or the given default counts as undefined. The conversion throws
		/// if the enum's value does not fit in Int16.
		/// </summary>
		public static bool IsUndefined<TEnum>(TEnum enumValue, TEnum def)
		{
			return (Convert.ToInt16(enumValue) == -32767) || enumValue.Equals(def);
		}

		/// <summary>
		/// Enum.IsDefined requires TEnum to have an Int16 underlying type and throws otherwise. On
		/// failure the method returns false, leaves retVal at default, and logs every value except
		/// -32767.
		/// </summary>
		public static bool TryParseEnum<TEnum>(Int16 enumValue, out TEnum retVal)
		{
			retVal = default(TEnum);
			bool ldef = Enum.IsDefined(typeof(TEnum), enumValue);
			if (ldef)
			{
				retVal = (TEnum)Enum.ToObject(typeof(TEnum), enumValue);
			}
			else if (enumValue != -32767)
			{
				string strError = string.Format("{0} - {1} not present in defined Enum.", typeof(TEnum).ToString(), enumValue);
				ActionLog.log.ErrorFormat("{0}", strError);
			}
			return ldef;
		}

		/// <summary>
		/// Int32 variant of the method above. It logs nothing and needs an Int32-based enum.
		/// </summary>
		public static bool TryParseEnum<TEnum>(this Int32 enumValue, out TEnum retVal)
		{
			retVal = default(TEnum);
			bool ldef = Enum.IsDefined(typeof(TEnum), enumValue);
			if (ldef)
			{
				retVal = (TEnum)Enum.ToObject(typeof(TEnum), enumValue);
			}
			return ldef;
		}

		/// <summary>
		/// Undefined values return defVal. Both 0 and -32767 are taken as empty and not reported.
		/// For example, an undefined 7 is logged and added to errors when that list is not null.
		/// </summary>
		public static TEnum TryParseEnumWithDefault<TEnum>(this Int16 enumValue, TEnum defVal, ref List<string> errors)
		{
			if (Enum.IsDefined(typeof(TEnum), enumValue))
			{
				return (TEnum)Enum.ToObject(typeof(TEnum), enumValue);
			}
			else
			{
				if (enumValue != 0 && enumValue != -32767)
				{
					string strError = string.Format("{0} - {1} not present in defined Enum.", typeof(TEnum).ToString(), enumValue);
					ActionLog.log.ErrorFormat("{0}", strError);
					if(errors != null)
					{ 
					  errors.Add(strError);
					}
				}
				return defVal;
			}
		}

		/// <summary>
		/// theEnum only serves as the extension receiver and is never read. Enum.IsDefined with a
		/// string matches member names exactly, not numeric text. Blank input returns false without
		/// logging.
		/// </summary>
		public static bool Try2Parse<T>(this Enum theEnum, string valueToParse, out T returnValue)
		{
			returnValue = default(T);
			if (string.IsNullOrWhiteSpace(valueToParse))
				return false;

			Type enumType = typeof(T);

			// Test for Nullable<T> and get Nullable<T>'s underlying enum type if it is the case
			if (enumType.IsGenericType && enumType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
			{
				NullableConverter nullableConverter = new NullableConverter(typeof(T));
				enumType = nullableConverter.UnderlyingType;
			}

			// Check if the value is defined on the Enum
			if (Enum.IsDefined(enumType, valueToParse))
			{
				// Get a enum converter for the Enum
				TypeConverter enumConverter = TypeDescriptor.GetConverter(enumType);

				if (enumConverter != null)
				{
					// Just cast the converted value, we are sure that the value is of the Enum type
					returnValue = (T)enumConverter.ConvertFromString(valueToParse);
					return true;
				}
			}
            // Reached when the name is not defined or no converter was found.
            string strError = string.Format("{0} - {1} not present in defined Enum.", typeof(T).ToString(), valueToParse);
            ActionLog.log.ErrorFormat("{0}", strError);
            return false;
		}

		/// <summary>
		/// Each element gets its own frame and is wrapped in ElementName when that is not blank.
		/// bHasData is only ever set to true here, never reset, so a caller can collect the result
		/// across several calls. The outer frame closes with the flag's final value.
		/// </summary>
		internal static void ArrayEncode<T>(T[] o, NoahXmlWriter stream, string ElementName, ref bool bHasData) where T : NoahObjectsCommon
		{
			stream.Begin();
			for (int i = 0; i < o.Length; i++)
			{
				bool bStoredChildData = false;
				stream.Begin();
				if (!string.IsNullOrWhiteSpace(ElementName))
					stream.WriteStartElement(ElementName);

				if (o[i].Encode(stream))
					bStoredChildData = true;

                if (!string.IsNullOrWhiteSpace(ElementName))
					stream.WriteEndElement();

				if (stream.EndBegin(bStoredChildData))
					bHasData = true;
			}
			stream.EndBegin(bHasData);
		}

		/// <summary>
		/// The collected flag stays local, so callers learn nothing about whether data was written.
		/// </summary>
		internal static void ArrayEncode<T>(T[] o, NoahXmlWriter stream, string ElementName) where T : NoahObjectsCommon
		{
			bool bHasData = false;
			ArrayEncode<T>(o, stream, ElementName, ref bHasData);
		}

		/// <summary>
		/// Same as the array overload, but for a NoahCollection; it walks Count instead of Length.
		/// </summary>
		internal static void ArrayEncode<T>(NoahCollection<T> o, NoahXmlWriter stream, string ElementName, ref bool bHasData) where T : NoahObjectsCommon, new()
		{
			stream.Begin();
			for (int i = 0; i < o.Count; i++)
			{
				bool bStoredChildData = false;
				stream.Begin();
				if (!string.IsNullOrWhiteSpace(ElementName))
					stream.WriteStartElement(ElementName);

				if (o[i].Encode(stream))
					bStoredChildData = true;

				if (!string.IsNullOrWhiteSpace(ElementName))
					stream.WriteEndElement();

				if (stream.EndBegin(bStoredChildData))
					bHasData = true;
			}
			stream.EndBegin(bHasData);
		}

		internal static void ArrayEncode<T>(NoahCollection<T> o, NoahXmlWriter stream, string ElementName) where T : NoahObjectsCommon, new()
		{
			bool bHasData = false;
			ArrayEncode<T>(o, stream, ElementName, ref bHasData);
		}

	}
}
