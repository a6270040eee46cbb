/*
 * Checks the audiogram converter, data type 1. Each test builds binary sessions with
 * TAudioSession200, gives one record distinct values, and requires the bytes to come back
 * unchanged after going through the 500 XML format. Conversions run through the shared Convert and
 * Run helpers imported from ConvertActionTests. Further tests cover the 500 and 502 XML messages,
 * non-BMP text and dated fields in notes, point sorting, and the null result for an unregistered
 * route or empty input. The counter next is state shared by every Fill call within one test, so
 * filled fields get different values.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Privevex.Noah.ActionConverters;
using Xunit;
using static ConvertActionTests;

public class AudiogramTests
{
    /// <summary>
    /// Increases with each short, enum or string that is filled. Shorts and strings therefore never
    /// repeat within a test, and two fields swapped by a conversion would break the byte
    /// comparison.
    /// </summary>
    private short next = 101;

    /// <summary>
    /// Gives every settable field of a record a value of its own, and the first two points of
    /// each curve.
    /// </summary>
    private void Fill(object record)
    {
        // Walks the public properties by reflection. Condition and date records are filled
        // recursively, and lists get their first two items filled. Only publicly settable shorts,
        // enums, strings and DateTimes get values; all other properties keep what Create gave
        // them.
        foreach (var p in record.GetType().GetProperties())
        {
            var t = p.PropertyType;
            if (t == typeof(TMeasCond) || t == typeof(TNOAHDateAndTime)) Fill(p.GetValue(record));
            else if (typeof(IList).IsAssignableFrom(t))
            {
                var curve = (IList)p.GetValue(record);
                // Math.Min stops a list with fewer than two items from being indexed past its end.
                for (var i = 0; i < Math.Min(2, curve.Count); i++) Fill(curve[i]);
            }
            else if (!p.CanWrite || !p.SetMethod.IsPublic) continue;
            else if (t == typeof(short)) p.SetValue(record, next++);
            else if (t.IsEnum)
            {
                // Enum members whose names start with "Un" are left out. The choice cycles with
                // the counter: with next at 105 and three members left, 105 % 3 picks the first
                // one.
                var members = Enum.GetValues(t).Cast<object>().Where(v => !Enum.GetName(t, v).StartsWith("Un")).ToArray();
                p.SetValue(record, members[next++ % members.Length]);
            }
            else if (t == typeof(string) && p.Name != "TimeDifferential") p.SetValue(record, "T" + next++);
            else if (t == typeof(DateTime)) p.SetValue(record, new DateTime(2024, 5, 6, 7, 8, 9));
        }
    }

    private TAudioSession200 Session(string record, short format)
    {
        var session = TAudioSession200.Create();
        // The record name selects a session property. For a list, only its first element is
        // filled.
        var property = typeof(TAudioSession200).GetProperty(record).GetValue(session);
        Fill(property is IList list ? list[0] : property);
        if (format == 100)
        {
            // 100 holds no speech threshold type and no texts in its conditions.
            session = TAudioSession200.Create(100, session.Serialize(100));
        }
        return session;
    }

    [Theory]
    [InlineData("ToneTHRAudiogram")]
    [InlineData("ToneMCLAudiogram")]
    [InlineData("ToneUCLAudiogram")]
    [InlineData("ABLBAudiogram")]
    [InlineData("StengerAudiogram")]
    [InlineData("DLIAudiogram")]
    [InlineData("DLFAudiogram")]
    [InlineData("SiSiAudiogram")]
    [InlineData("DecayAudiogram")]
    [InlineData("SpeechDLAudiogram")]
    [InlineData("SpeechSRTAudiogram")]
    [InlineData("SpeechMCLAudiogram")]
    [InlineData("SpeechUCLAudiogram")]
    [InlineData("ToneNotes")]
    [InlineData("SpeechNotes")]
    [InlineData("ToneAvgCalcValues")]
    public void EveryRecordTypeComesBackFrom500(string record)
    {
        var record200 = Session(record, 200).Serialize(200);
        // The expected value is the 200 record itself: going to 500 and back must reproduce every
        // byte.
        var xml = Convert(1, 200, 500, record200);
        var doc = XDocument.Parse(Encoding.UTF8.GetString(xml));
        Assert.Equal(record200, Convert(1, 500, 200, xml));
        // A notes record must write exactly one DateAndTime under DateOfLastCalibration;
        // Assert.Single fails on none or on two.
        if (record.EndsWith("Notes")) Assert.Single(doc.Root.Element(record).Element("DateOfLastCalibration").Elements("DateAndTime"));

        // The 100 round trip runs only for the thirteen record types other than the two notes and
        // ToneAvgCalcValues.
        if (!record.EndsWith("Notes") && record != "ToneAvgCalcValues")
        {
            var record100 = Session(record, 100).Serialize(100);
            Assert.Equal(record100, Convert(1, 500, 100, Convert(1, 100, 500, record100)));
        }
    }

    [Fact]
    public void BinaryFormatsConvertBothWays()
    {
        var record100 = Session("ToneTHRAudiogram", 100).Serialize(100);
        var record200 = Convert(1, 100, 200, record100);
        // Going from 100 to 200 gives a 36128-byte record, and going back gives the 100 bytes
        // unchanged, so the 200 form keeps everything the 100 form had.
        Assert.Equal(36128, record200.Length);
        Assert.Equal(record100, Convert(1, 200, 100, record200));

        var from200 = Convert(1, 200, 100, Session("SpeechSRTAudiogram", 200).Serialize(200));
        // Any 200 audiogram session becomes a 100 record of the same length, here 19472 bytes.
        Assert.Equal(19472, from200.Length);
    }

    [Fact]
    public void Message500GoesTo502()
    {
        var xml = "<Audiogram xmlns=\"urn:example:audiogram:5.0\" version=\"5.0\" type=\"old\">"
            + "<SingleFrequencyMeasurement><Frequency>1000</Frequency></SingleFrequencyMeasurement></Audiogram>";

        // The expected result moves the root into the 5.0.2 namespace and sets version to 5.0.2.
        // Each SingleFrequencyMeasurement gains an ExtendedDataPoints element holding the 1.0
        // data-format string.
        var doc = Run(1, 500, 502, xml);
        XNamespace ns = NoahDataInterfaces.ActionConverters.VersionStrings.v_5_0_2;
        Assert.Equal(ns + "Audiogram", doc.Root.Name);
        Assert.Equal("5.0.2", doc.Root.Attribute("version").Value);
        Assert.Equal("1.0", doc.Root.Element(ns + "SingleFrequencyMeasurement").Element(ns + "ExtendedDataPoints").Value);
    }

    [Fact]
    public void Message502FoldsItsMaskingPointInto500()
    {
        var xml = "<Audiogram xmlns=\"urn:example:audiogram:5.0.2\" version=\"5.0.2\"><PhonatoryTesting>"
            + "<Frequency>1000</Frequency><StimulusLevel>40</StimulusLevel><StatusElementA>Unmasked</StatusElementA>"
            + "<AdditionalMaskingPoint><AdditionalStimulusLevel>45</AdditionalStimulusLevel>"
            + "<AdditionalMaskingLevel>30</AdditionalMaskingLevel><AdditionalMaskingPointStatus>Masked</AdditionalMaskingPointStatus>"
            + "</AdditionalMaskingPoint></PhonatoryTesting></Audiogram>";

        var doc = Run(1, 502, 500, xml);
        var test = doc.Root.Elements().Single();
        // The additional masking point folds into the test: its stimulus level 45 replaces the 40,
        // MaskingFrequency copies the frequency 1000, the masking level 30 and the status Masked
        // are taken over, and the element order must match exactly.
        Assert.Equal(new[] { "Frequency:1000", "StimulusLevel:45", "MaskingFrequency:1000", "SpecifiedMaskingLevelSet:30", "StatusElementA:Masked" },
            test.Elements().Select(e => e.Name.LocalName + ":" + e.Value));

        var withoutLevel = xml.Replace("<AdditionalStimulusLevel>45</AdditionalStimulusLevel>", "");
        // Without an additional stimulus level, the test keeps its own level of 40.
        Assert.Equal("40", Run(1, 502, 500, withoutLevel).Descendants().Single(e => e.Name.LocalName == "StimulusLevel").Value);
    }

    [Fact]
    public void NotesKeepTextOutsideTheBasicPlaneAndDatesWithAnOffset()
    {
        var session = TAudioSession200.Create();
        // The character lies outside the Basic Multilingual Plane and takes two UTF-16 units, so a
        // byte-equal round trip shows the surrogate pair survives 500.
        session.ToneNotes.MakeModel = "Probe \U0001F442";
        var record200 = session.Serialize(200);
        Assert.Equal(record200, Convert(1, 500, 200, Convert(1, 200, 500, record200)));

        var field = new MemoryStream();
        using (var writer = new BlobWriter(field))
        {
            // Builds a raw date field by hand: the timestamp text with its offset, then the offset
            // text on its own, each written with the length passed to the writer.
            writer.WriteStringWCharsWithLen("2024-05-06T07:08:09-05:00", 25);
            writer.WriteStringWCharsWithLen("-05:00", 7);
        }
        var date = new TNOAHDateAndTime();
        date.Decode(new BlobReader(new MemoryStream(field.ToArray())));
        // Decoding must apply the offset rather than drop it. 07:08:09 at -05:00 is 12:08:09 UTC,
        // which is expected back in the machine's local time.
        Assert.Equal(new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(-5)).LocalDateTime, date.DateAndTime);
    }

    /// <summary>
    /// Builds four points with frequencies 2000, the unset marker, 500 and 1000. It sorts them with
    /// the point type's own comparison and returns the frequencies in their new order.
    /// </summary>
    private static short[] Sorted<T>(Func<short, T> point, Func<T, short> frequency, Comparison<T> compare)
    {
        var points = new short[] { 2000, -32767, 500, 1000 }.Select(point).ToList();
        points.Sort(compare);
        return points.Select(frequency).ToArray();
    }

    [Fact]
    public void PointsSortByFrequencyWithUnsetLast()
    {
        // The unset marker -32767 is the smallest short, yet it is expected last. The CompareTo of
        // each point type must therefore order it after every set frequency.
        var expected = new short[] { 500, 1000, 2000, -32767 };
        Assert.Equal(expected, Sorted(f => new TDLFPoint { Freq1 = f }, p => p.Freq1, (a, b) => a.CompareTo(b)));
        Assert.Equal(expected, Sorted(f => new TDLIPoint { Freq1 = f }, p => p.Freq1, (a, b) => a.CompareTo(b)));
        Assert.Equal(expected, Sorted(f => new TDecayPoint { Freq1 = f }, p => p.Freq1, (a, b) => a.CompareTo(b)));
    }

    [Fact]
    public void UnregisteredRouteOrEmptyInputGivesNull()
    {
        // Type 1 has no 100 to 502 route, so even a valid record gives null. Empty input on a
        // registered route gives null as well.
        Assert.Null(Convert(1, 100, 502, Session("ToneTHRAudiogram", 100).Serialize(100)));
        Assert.Null(Convert(1, 100, 500, new byte[0]));
    }
}
