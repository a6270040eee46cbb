/*
 * Routes a request to convert public data between formats to a handler chosen by data type, and
 * converts audiogram data itself. ConvertAction.ConvertData switches on the data type and passes
 * the unchanged arguments to one static ConvertData per type. Data type 1 goes to
 * Audiogram.ConvertData, which rejects any other type, returns null for empty input, and otherwise
 * picks one converter class by the format pair. A fresh converter is created for each call and its
 * result is returned as is. The static logger is the only state shared between calls.
 */
using System;
using Privevex.Noah.ActionConverters.Utility;

namespace Privevex.Noah.ActionConverters
{
    using NoahDataInterfaces;

    using log4net;

    // The data types listed across these attributes are the same thirteen that the switch in
    // ConvertData handles, so a type added here also needs a switch case, or ConvertData throws
    // for it.
    [NoahActionConverterInstall(new short[] { 15 }, 500, 501, false)]
    [NoahActionConverterInstall(new short[] { 15 }, 501, 500, false)]
    [NoahActionConverterInstall(new short[] { 15 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 16 }, 501, 500, false)]
    [NoahActionConverterInstall(new short[] { 16 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 16 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 15 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 6 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 6 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 6 }, 100, 200, false)]
    [NoahActionConverterInstall(new short[] { 6 }, 500, 200, false)]
    [NoahActionConverterInstall(new short[] { 6 }, 200, 100, false)]
    [NoahActionConverterInstall(new short[] { 6 }, 200, 500, false)]
    [NoahActionConverterInstall(new short[] { 133 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 132 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 132 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 256 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 256 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 133 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 131 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 129 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 129 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 16 }, 500, 501, false)]
    [NoahActionConverterInstall(new short[] { 131 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 130 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 130 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 5 }, 500, 200, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 100, 200, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 502, 500, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 500, 502, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 200, 500, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 200, 100, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 100, 200, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 500, 200, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 200, 500, false)]
    [NoahActionConverterInstall(new short[] { 1 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 200, 100, false)]
    [NoahActionConverterInstall(new short[] { 5 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 5 }, 100, 200, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 500, 200, false)]
    [NoahActionConverterInstall(new short[] { 5 }, 200, 100, false)]
    [NoahActionConverterInstall(new short[] { 5 }, 200, 500, false)]
    [NoahActionConverterInstall(new short[] { 5 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 100, 500, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 100, 200, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 500, 200, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 200, 100, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 200, 500, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 500, 100, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 500, 502, false)]
    [NoahActionConverterInstall(new short[] { 3 }, 502, 500, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 500, 502, false)]
    [NoahActionConverterInstall(new short[] { 4 }, 502, 500, false)]
    public class ConvertAction : IConvert
    {
        /// <summary>
        /// Converts the byte[] representation of public data from one format to some other format.
        /// </summary>
        /// <param name="dataType">The data type used to identify the correct converter.</param>
        /// <param name="fromFormat">The current format of the public data.</param>
        /// <param name="toFormat">The new format of the public data.</param>
        /// <param name="publicData">The data to convert.</param>
        /// <returns>A byte[] representing the converted public data.</returns>
        public byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            // Paired types such as 3 and 4 go to the same handler, which receives the data type
            // unchanged along with both formats and the bytes.
            switch (dataType)
            {
                case 1:
                    // Audiogram.ConvertData checks again that the type is 1 and may return null,
                    // which this method passes straight back to its caller.
                    return Audiogram.ConvertData(dataType, fromFormat, toFormat, publicData);
                case 3:
                case 4:
                    return Privevex.Noah.ActionConverters.RemHit.Rem.ConvertData(dataType, fromFormat, toFormat, publicData);
                case 5:
                case 6:
                    return Privevex.Noah.ActionConverters.RemHit.Hit.ConvertData(dataType, fromFormat, toFormat, publicData);
                // Types 15 and 16 both go to Impedance.ConvertData, and the format pairs it
                // supports are decided there.
                case 15:
                case 16:
                    return Privevex.Noah.ActionConverters.Impedance.Impedance.ConvertData(dataType, fromFormat, toFormat, publicData);
                case 129:
                case 130:
                    return Privevex.Noah.ActionConverters.HearInstSelect.HearInstSelect.ConvertData(dataType, fromFormat, toFormat, publicData);
                case 131:
                case 132:
                    return Privevex.Noah.ActionConverters.HearInstFit.HearInstFit.ConvertData(dataType, fromFormat, toFormat, publicData);
                case 133:
                    return Privevex.Noah.ActionConverters.RemoteControlSelect.RemoteControlSelect.ConvertData(dataType, fromFormat, toFormat, publicData);
                case 256:
                    return Journal.ConvertData(dataType, fromFormat, toFormat, publicData);
                default:
                    // Any type without a case, such as 2 or 7, ends here with an exception rather
                    // than a null result.
                    throw new ArgumentOutOfRangeException($"Do not know how to convert data type: {dataType}");
            }
        }
    }

    /// <summary>
    /// Converts audiogram (data type 1) bytes between formats 100, 200, 500 and 502, in both
    /// directions for the pairs 100 and 500, 100 and 200, 200 and 500, and 500 and 502.
    /// </summary>
    public class Audiogram
    {
        /// <summary>
        /// Used only to report a format pair that has no converter.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Audiogram));

        /// <summary>
        /// Converts audiogram public data from one format to some other format.
        /// </summary>
        /// <param name="dataType">The data type; must be the audiogram data type.</param>
        /// <param name="fromFormat">The current format of the public data.</param>
        /// <param name="toFormat">The new format of the public data.</param>
        /// <param name="publicData">The data to convert.</param>
        /// <returns>The converted public data, or null if no conversion was done.</returns>
        public static byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData)
        {
            // This guard serves direct callers, because ConvertAction only reaches this method
            // with type 1.
            if (dataType != 1)
            {
                throw new ArgumentOutOfRangeException(string.Format("Audiogram converter cannot convert data type: {0}", dataType));
            }

            // Null or zero-length input returns null before any format check, so even an
            // unsupported pair gives null here without being logged.
            if (publicData == null || publicData.Length == 0)
            {
                return null;
            }

            // fromFormat is tested through Utils.IsOfDataFormat, while toFormat must equal the
            // target exactly. The checks run in order and the first match wins. For fromFormat 500
            // and toFormat 502, the 500-to-100 and 500-to-200 tests fail on toFormat, and the call
            // reaches Converter500To502.
            if (Utility.Utils.IsOfDataFormat(fromFormat, 100) && toFormat == 500)
            {
                // A new converter is made for each call, so nothing carries over between
                // conversions.
                var converter = new Converter100To500();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 500) && toFormat == 100)
            {
                var converter = new Converter500To100();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 100) && toFormat == 200)
            {
                var converter = new Converter100To200();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 200) && toFormat == 100)
            {
                var converter = new Converter200To100();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 200) && toFormat == 500)
            {
                var converter = new Converter200To500();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 500) && toFormat == 200)
            {
                var converter = new Converter500To200();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 500) && toFormat == 502)
            {
                // Sets the default namespace and the version, xmlns and type attributes on the
                // root for 5.0.2, then adds an extended data element under each speech point
                // element.
                var converter = new Converter500To502();
                return converter.Convert(publicData);
            }

            if (Utility.Utils.IsOfDataFormat(fromFormat, 502) && toFormat == 500)
            {
                var converter = new Converter502To500();
                return converter.Convert(publicData);
            }

            // The message text always says 500 and 200, but the two logged values are booleans,
            // whether fromFormat counts as 500 and whether toFormat equals 200, not the format
            // numbers themselves.
            Log.ErrorFormat("No audiogram converter found. From format 500: {0}, to format 200: {1}", Utility.Utils.IsOfDataFormat(fromFormat, 500), toFormat == 200);
            // An unsupported pair, such as 100 to 502, returns null just as empty input does,
            // unlike an unknown data type, which throws.
            return null;
        }
    }
}
