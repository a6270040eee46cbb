using System;
using System.Globalization;
using System.Xml.Linq;
using Units = Privevex.Noah.ActionConverters.Impedance.Impedance;

namespace NoahActionConverters.Impedance
{
    /// <summary>
    /// Reads the values of the impedance messages and scales compliance between the whole numbers
    /// of 500 and the decimals of 501, as the 100 format scales them for its units.
    /// </summary>
    internal static class ValueConverter
    {
        internal static double GetFormat501ComplianceValue(int value, string unit)
        {
            return Units.ImpedanceUtility.ConvertFrom100(GetUnit(unit), value);
        }

        internal static int GetFormat500ComplianceValue(double value, string unit)
        {
            return Units.ImpedanceUtility.ConvertTo100(GetUnit(unit), value);
        }

        internal static int GetFormat500ComplianceValue(XElement value, string unit)
        {
            return GetFormat500ComplianceValue(GetDoubleValue(value?.Value), unit);
        }

        /// <summary>
        /// Null when the text of the string or element is blank or does not parse as T.
        /// </summary>
        internal static T? GetValueOrNull<T>(object value) where T : struct
        {
            var text = value is XElement element ? element.Value : value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                return (T)System.Convert.ChangeType(text.Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        internal static double GetDoubleValue(string value)
        {
            return value == null ? 0d : double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unit names as the messages write them, in any case; any other name is not scaled.
        /// </summary>
        private static Units.TUnit GetUnit(string unit)
        {
            switch (unit?.ToLowerInvariant())
            {
                case "cm3":
                    return Units.TUnit.CubicCentimetrer;
                case "ml":
                    return Units.TUnit.MilliLiter;
                case "mmho":
                    return Units.TUnit.MilliMho;
                case "degree":
                    return Units.TUnit.Degree;
                case "dapa":
                    return Units.TUnit.DekaPascal;
                default:
                    return 0;
            }
        }
    }
}
