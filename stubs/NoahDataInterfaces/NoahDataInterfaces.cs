// Stand-in for the host program's interface assembly, which cannot be had here. It holds only
// what the converter plug-in uses: the IConvert contract, the install attribute that registers a
// route, and the constants of the 5.0.2 action-converter vocabulary.
using System;

namespace NoahDataInterfaces
{
    public interface IConvert
    {
        byte[] ConvertData(short dataType, short fromFormat, short toFormat, byte[] publicData);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class NoahActionConverterInstallAttribute : Attribute
    {
        public NoahActionConverterInstallAttribute(short[] dataTypes, short fromFormat, short toFormat, bool allowDataLoss)
        {
            DataTypes = dataTypes;
            FromFormat = fromFormat;
            ToFormat = toFormat;
            AllowDataLoss = allowDataLoss;
        }

        public short[] DataTypes { get; }
        public short FromFormat { get; }
        public short ToFormat { get; }
        public bool AllowDataLoss { get; }
    }
}

namespace NoahDataInterfaces.ActionConverters
{
    public static class VersionStrings
    {
        public const string v_5_0_2 = "http://www.noahcomputing.org/manufacturersportalschema/5.0.2";
    }

    public static class RootXmlElements
    {
        public const string ExtendedDataPointsXmlElement = "ExtendedDataPoints";
    }

    public static class DataFormatConstants
    {
        public const string v_1_0 = "1.0";
    }
}
