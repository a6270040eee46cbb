/*
 * Provides the helpers the other test classes import with using static, plus two routing tests.
 * Convert calls ConvertAction only through IConvert, and Run wraps it for UTF-8 XML text in and
 * out. Record and AssertValues build and check binary records by byte offset. Registered looks a
 * route up in the install attributes, in the same way the example program does.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using NoahDataInterfaces;
using Privevex.Noah.ActionConverters;
using Xunit;

public class ConvertActionTests
{
    internal static byte[] Convert(short dataType, short fromFormat, short toFormat, byte[] data)
    {
        IConvert converter = new ConvertAction();
        return converter.ConvertData(dataType, fromFormat, toFormat, data);
    }

    internal static XDocument Run(short dataType, short fromFormat, short toFormat, string xml)
    {
        // Assumes a non-null result; a null from Convert makes Encoding.GetString throw
        // ArgumentNullException.
        return XDocument.Parse(Encoding.UTF8.GetString(Convert(dataType, fromFormat, toFormat, Encoding.UTF8.GetBytes(xml))));
    }

    /// <summary>
    /// A binary record of the given length holding each value at its offset, zero elsewhere.
    /// </summary>
    internal static byte[] Record(int length, (int offset, short value)[] values)
    {
        var record = new byte[length];
        // Values are written in the machine's byte order. A later value at an overlapping offset
        // overwrites an earlier one.
        foreach (var (offset, value) in values) BitConverter.GetBytes(value).CopyTo(record, offset);
        return record;
    }

    internal static void AssertValues((int offset, short value)[] values, byte[] record)
    {
        // Compares the whole list at once, so a failure reports every offset that changed. Bytes
        // outside the listed offsets are not checked.
        Assert.Equal(values, values.Select(v => (v.offset, BitConverter.ToInt16(record, v.offset))).ToArray());
    }

    internal static bool Registered(short dataType, short fromFormat, short toFormat)
    {
        return typeof(ConvertAction).GetCustomAttributes<NoahActionConverterInstallAttribute>()
            .Any(a => a.DataTypes.Contains(dataType) && a.FromFormat == fromFormat && a.ToFormat == toFormat);
    }

    [Fact]
    public void UnknownDataTypeThrows()
    {
        // An unknown data type raises ArgumentOutOfRangeException instead of returning null,
        // unlike an unregistered route.
        Assert.Throws<ArgumentOutOfRangeException>(() => Convert(2, 100, 500, new byte[] { 1 }));
    }

    [Fact]
    public void FitRecordGoesTo500AndBack()
    {
        // A 21-byte fit record: an eight-digit ASCII date at offset 0, the value 7 in the last
        // byte, and zeros between them. The 500 XML must show the date with dashes, and going back
        // must restore every byte.
        var record = new byte[21];
        Encoding.ASCII.GetBytes("20230415").CopyTo(record, 0);
        record[20] = 7;

        var xml = Convert(131, 100, 500, record);
        Assert.Contains("2023-04-15", Encoding.UTF8.GetString(xml));
        Assert.Equal(record, Convert(131, 500, 100, xml));
    }
}
