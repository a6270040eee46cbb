/*
 * Extension helpers for testing and truncating data format codes by hundreds, plus three ways to
 * map an int, short or string to an enum member that fall back to a default or false when no
 * member matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Privevex.Noah.ActionConverters.Utility
{
    public static class Utils
    {
        /// <summary>
        /// True when datatype lies between dt and dt + 99: 150 is of format 100, but 200 is not.
        /// The sum is done in int, so a dt near short.MaxValue does not wrap.
        /// </summary>
        public static bool IsOfDataFormat(this short datatype, short dt)
        {
            return datatype >= dt && datatype <= dt + 99;
        }

        /// <summary>
        /// Rounds down to the hundred: 257 gives 200, and -50 gives -100 because Math.Floor goes
        /// toward negative infinity. Below -32700 the result is -32800, which is outside short
        /// range, so Convert.ToInt16 throws OverflowException.
        /// </summary>
        public static short TruncDataFormatCode(short dt)
        {
            return Convert.ToInt16(Math.Floor((double)dt / 100) * 100);
        }
 
        /// <summary>
        /// Enum.IsDefined gets a boxed int, so TEnum's underlying type must be int or it throws
        /// ArgumentException. When the value is not defined, retVal stays default(TEnum).
        /// </summary>
        public static bool TryParseEnum<TEnum>(this int enumValue, out TEnum retVal)
        {
            retVal = default(TEnum);
            var res = Enum.IsDefined(typeof(TEnum), enumValue);
            if (res)
            {
                retVal = (TEnum)Enum.ToObject(typeof(TEnum), enumValue);
            }
            return res;
        }

        /// <summary>
        /// Returns the matching member when the value is defined. 0 and -32767 return defVal with
        /// no message. For any other unmapped value, a given defaultValueIfError is converted and
        /// returned without a membership check, and nothing is recorded; otherwise the message goes
        /// into errors when the list is not null, and defVal is returned. Example: 7 with no member
        /// and no defaultValueIfError gives defVal plus one message.
        /// </summary>
        public static TEnum TryParseEnumWithDefault<TEnum>(this short enumValue, TEnum defVal, ref List<string> errors, short? defaultValueIfError = null)
        {
            if (Enum.IsDefined(typeof(TEnum), Enum.ToObject(typeof(TEnum), enumValue)))
            {
                return (TEnum)Enum.ToObject(typeof(TEnum), enumValue);
            }
            if (enumValue != 0 && enumValue != -32767)
            {
                string msg = string.Format("Given value {0} [{1}] has no mapping!", typeof(TEnum).ToString(), enumValue);
                if (defaultValueIfError.HasValue)
                {
                    return (TEnum)Enum.ToObject(typeof(TEnum), defaultValueIfError.Value);

                }
                else if (errors != null) errors.Add(msg);
            }
            return defVal;
        }

        /// <summary>
        /// TryParse extension method for enumerations.
        /// </summary>
        public static bool Try2Parse<T>(this System.Enum theEnum, string valueToParse, out T returnValue)
        {
            returnValue = default(T);

            // Blank input fails before any type work.
            if (string.IsNullOrWhiteSpace(valueToParse)) return false;

            Type enumType = typeof(T);

            // For a Nullable enum T, lookups use the underlying enum type, and the converted value
            // is then cast back to T.
            if (enumType.IsGenericType &&
                enumType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                //  It's a Nullable<enum>; so grab the underlying type for the enum
                NullableConverter conv = new NullableConverter(enumType);
                enumType = conv.UnderlyingType;
            }

            // Enum.IsDefined with a string matches member names exactly, case included, so a
            // numeric string such as "1" fails here.
            if (Enum.IsDefined(enumType, valueToParse))
            {
                TypeConverter conv2 = TypeDescriptor.GetConverter(enumType);
                if (conv2 != null)
                {
                    returnValue = (T)conv2.ConvertFromString(valueToParse);
                    return true;
                }
            }

            var errMsg = string.Format("Given value {0} [{1}] has no mapping!", typeof(T).ToString(), valueToParse);
            return false;
        }
    }
}
