/*
 * Round-trips hearing-instrument, fit, remote-control and journal records between the 100 binary
 * layout and 500 XML. Each record is written with BinaryWriter as fixed-width UTF-8 text fields
 * and little-endian shorts, so the array that is built is also the expected result after going to
 * 500 and back.
 */
using System.IO;
using System.Text;
using Xunit;
using static ConvertActionTests;

public class HearInstRemoteJournalTests
{
    /// <summary>
    /// Pads the text with zero bytes up to the field width. Text longer than the width makes CopyTo
    /// throw.
    /// </summary>
    private static void Text(BinaryWriter w, string s, int width)
    {
        var bytes = new byte[width];
        Encoding.UTF8.GetBytes(s).CopyTo(bytes, 0);
        w.Write(bytes);
    }

    private static byte[] Record(System.Action<BinaryWriter> write)
    {
        var ms = new MemoryStream();
        using (var w = new BinaryWriter(ms))
        {
            // The writer is disposed before ToArray. That flushes it, and MemoryStream.ToArray
            // still works on the closed stream.
            write(w);
        }
        return ms.ToArray();
    }

    [Theory]
    [InlineData(129)]
    [InlineData(130)]
    public void HearingInstrumentGoesTo500AndBack(short dataType)
    {
        // The layout is 41 bytes of type name, five shorts, 61 bytes of mold text, 21 bytes of
        // serial number, 11 zero bytes and two trailing bytes, 146 bytes in all. The trailing 0xAB
        // 0xCD must also come back from 500.
        var record = Record(w =>
        {
            Text(w, "BTE Model 5", 41);
            w.Write((short)2); w.Write((short)3); w.Write((short)4); w.Write((short)5); w.Write((short)13);
            Text(w, "soft mold", 61);
            Text(w, "SN-1234", 21);
            w.Write(new byte[11]);
            w.Write(new byte[] { 0xAB, 0xCD });
        });

        var xml = Encoding.UTF8.GetString(Convert(dataType, 100, 500, record));
        Assert.Contains("<TypeName>BTE Model 5</TypeName>", xml);
        Assert.Contains("<EarMoldText>soft mold</EarMoldText>", xml);
        Assert.Contains("<SerialNo>SN-1234</SerialNo>", xml);
        Assert.Equal(record, Convert(dataType, 500, 100, Encoding.UTF8.GetBytes(xml)));
    }

    [Fact]
    public void FitRecordWithoutDateComesBack()
    {
        // A 20-byte all-zero fit record for type 132 must come back unchanged even though it holds
        // no date.
        var undated = new byte[20];
        Assert.Equal(undated, Convert(132, 500, 100, Convert(132, 100, 500, undated)));
    }

    [Fact]
    public void RemoteControlKeepsItsBatteryType()
    {
        // "Hörer" has a letter that takes two bytes in UTF-8. The record is 41 + 21 + 2 + 11 = 75
        // bytes, with battery type 7 after the serial number.
        var record = Record(w => { Text(w, "RC Hörer 2", 41); Text(w, "SN-77", 21); w.Write((short)7); w.Write(new byte[11]); });

        Assert.Equal(record, Convert(133, 500, 100, Convert(133, 100, 500, record)));
    }

    [Fact]
    public void JournalPayloadComesBackAndMissingDataGivesNull()
    {
        // The payload includes 250 and 251, which are not valid UTF-8 on their own, and the round
        // trip must still return them exactly.
        var payload = new byte[] { 0, 1, 2, 250, 251, 65, 66 };
        Assert.Equal(payload, Convert(256, 500, 100, Convert(256, 100, 500, payload)));

        // A journal message with no data gives null, as does an empty 100 record.
        var noData = Encoding.UTF8.GetBytes("<Speech xmlns=\"http://www.noah.eu/schema/journal\" version=\"500\" />");
        Assert.Null(Convert(256, 500, 100, noData));
        Assert.Null(Convert(256, 100, 500, new byte[0]));
    }
}
