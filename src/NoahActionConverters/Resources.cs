namespace NoahActionConverters
{
    /// <summary>
    /// Log messages of the REM 500 to 502 conversion.
    /// </summary>
    internal static class Resources
    {
        internal const string conversion_of_converter_503_001 = "Conversion of REM 500 to 502 failed: {0}";
        internal const string conversion_of_converter_503_003 = "Conversion of REM 500 to 502 gave no result.";
    }
}
