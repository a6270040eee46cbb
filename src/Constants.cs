namespace Privevex.Noah.ActionConverters
{
    partial class Constants
    {
        // the 5.0.2 namespace URI, as Converter500To502 writes it
        internal const string Xmlns502 = "http://www.noahcomputing.org/manufacturersportalschema/5.0.2";

        // root attribute values of a message converted back to 500
        internal const string Message_Code = "500";
        internal const string Message_Version_R1_0_500T = "R1.0_500T";
        internal const string MessageCreationTs = "0001-01-01T00:00:00";
    }

    /// <summary>
    /// Element names shared by the audiogram records.
    /// </summary>
    internal static class TTMLNames
    {
        internal const string MeasCond = "MeasCond";
    }

    /// <summary>
    /// Format codes as the convertedFromDataStandard attribute holds them.
    /// </summary>
    internal static class DataFormats
    {
        internal const string NOAH_CONSTRUCT = "500";
        internal const string PIN_DRAGON = "501";
    }
}
