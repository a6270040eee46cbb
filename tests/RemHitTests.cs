/*
 * Checks the REM and HIT converters. Binary records built from offset and value tables must return
 * through 500 with every listed short intact, and 100 and 200 records must copy into each other
 * unchanged. Empty input must give null. 500 and 502 XML messages must map onto each other's
 * element names. The record theory treats data types 3 and 4 as REM, with their table and length,
 * and higher types as HIT.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using static ConvertActionTests;

public class RemHitTests
{
    /// <summary>
    /// Matches the not-present markers of CalcData, so the tables also check that unset points
    /// survive.
    /// </summary>
    private const short Unset = -32767;

    // offsets of the REM layout, the same in 100 and 200: 3 targets of 165 bytes, REUR, REOR,
    // 5 REIR, 5 REAR (1040 each), 5 IO (270), 3 distortion (1958), 3 occlusion (2054), RECD
    private const int Target = 0, Reur = 495, Rear = 7775, Io = 12975, Distortion = 14325, Occlusion = 20199;

    // offsets of the HIT layout: SPL90 (1040 each), battery (702) at 6240, attack/release (1064) at 20032
    private const int Spl90 = 0, Battery = 6240, AttackRelease = 20032;

    /// <summary>
    /// Values go into the first block of each kind. Unset appears at several places, so the markers
    /// take part in the comparison.
    /// </summary>
    private static readonly (int offset, short value)[] RemValues =
    {
        (Target, 5), (Target + 4, 3), (Target + 14, 2), (Target + 16, 650), (Target + 18, 1000), (Target + 20, 205), (Target + 22, Unset),
        (Reur + 4, 1), (Reur + 16, 1400), (Reur + 24, 3), (Reur + 26, 500), (Reur + 28, 650), (Reur + 30, 712),
        (Reur + 32, 1000), (Reur + 34, 700), (Reur + 36, Unset), (Reur + 38, Unset),
        (Io + 26, 650), (Io + 28, Unset), (Io + 30, Unset),
        (Rear + 24, 6), (Rear + 26, 1000), (Rear + 28, 600), (Rear + 30, 805), (Rear + 32, Unset),
        (Distortion + 24, 8), (Distortion + 26, 1000), (Distortion + 28, 700), (Distortion + 30, 650), (Distortion + 32, 300), (Distortion + 34, 200), (Distortion + 36, 125),
        (Occlusion + 24, 9), (Occlusion + 26, 1000), (Occlusion + 28, 650), (Occlusion + 30, 700), (Occlusion + 32, Unset),
        (Occlusion + 1040, 1000), (Occlusion + 1042, 650), (Occlusion + 1044, 720), (Occlusion + 1046, Unset),
    };

    private static readonly (int offset, short value)[] HitValues =
    {
        (Spl90 + 4, 1), (Spl90 + 16, 1300), (Spl90 + 24, 11), (Spl90 + 26, 500), (Spl90 + 28, 600), (Spl90 + 30, 1105),
        (Spl90 + 32, 2000), (Spl90 + 34, Unset), (Spl90 + 36, 1100), (Spl90 + 38, Unset),
        (Battery + 4, 1), (Battery + 16, 1400), (Battery + 24, 14), (Battery + 26, 1000), (Battery + 28, 120), (Battery + 30, Unset),
        (AttackRelease + 24, 17), (AttackRelease + 26, 50), (AttackRelease + 28, 853), (AttackRelease + 30, 860), (AttackRelease + 32, Unset),
    };

    [Theory]
    [InlineData(3, 100)]
    [InlineData(4, 200)]
    [InlineData(6, 200)]
    public void RecordComesBackFrom500(short dataType, short format)
    {
        // REM records are 27401 bytes: Occlusion 20199 plus 3 × 2054, plus 1040 for RECD. HIT
        // records are 26368 bytes.
        var rem = dataType <= 4;
        var values = rem ? RemValues : HitValues;
        var record = Record(rem ? 27401 : 26368, values);

        var back = Convert(dataType, 500, format, Convert(dataType, format, 500, record));
        // The length is checked first, because AssertValues looks only at the listed offsets.
        Assert.Equal(record.Length, back.Length);
        AssertValues(values, back);
    }

    [Fact]
    public void BinaryFormatsAreCopiedAndEmptyInputGivesNull()
    {
        var rem = Record(27401, RemValues);
        var hit = Record(26368, HitValues);
        // REM records must pass from 100 to 200 and back unchanged, which needs the equal lengths
        // that CalcData's counts keep. HIT records are checked the same way with type 5.
        Assert.Equal(rem, Convert(3, 200, 100, Convert(3, 100, 200, rem)));
        Assert.Equal(hit, Convert(5, 200, 100, Convert(5, 100, 200, hit)));
        Assert.Null(Convert(4, 500, 502, new byte[0]));
        // Empty input gives null both for the 500 to 502 route and for the 100 to 500 route.
        Assert.Null(Convert(6, 100, 500, new byte[0]));
    }

    [Fact]
    public void UnaidedResponseGoesTo502()
    {
        var xml = "<FitFormat xmlns=\"urn:example:rem:5.0\"><FitCollection><UnaidedResponse>"
            + "<MeasurementConditions><SignalType>Noise</SignalType><MeasurementIdentification>CAT_OPEN_EAR</MeasurementIdentification></MeasurementConditions>"
            + "<AdditionalMeasuredPoint><AdditionalMeasuredPointType>REUR</AdditionalMeasuredPointType><Frequency>500</Frequency><Level>65.5</Level></AdditionalMeasuredPoint>"
            + "</UnaidedResponse></FitCollection></FitFormat>";

        Assert.True(Registered(3, 500, 502) && Registered(4, 500, 502));
        var doc = Run(3, 500, 502, xml);
        var ns = doc.Root.GetDefaultNamespace();
        // UnaidedResponse is expected to become UncappedUnaided. The CAT_OPEN_EAR identification
        // becomes OpenEarCatalogMeasurement.
        var unaided = doc.Root.Element(ns + "FitCollection").Element(ns + "UncappedUnaided");
        Assert.Equal("OpenEarCatalogMeasurement", unaided.Element(ns + "MeasurementConditions").Element(ns + "MeasurementIdentification").Value);
        var point = unaided.Element(ns + "AuxiliaryPointUnaided");
        // The additional point becomes AuxiliaryPointUnaided, and its frequency and level text are
        // kept exactly, including the decimal in 65.5.
        Assert.Equal(new[] { "500", "65.5" }, new[] { point.Element(ns + "Frequency").Value, point.Element(ns + "Level").Value });
    }

    [Fact]
    public void InsertionBlocksAndCouplerDifferenceGoTo502()
    {
        var xml = "<FitFormat xmlns=\"urn:example:rem:5.0\"><FitCollection><RealEarInsertionResponse>"
            + "<MeasurementConditions><SignalType>Noise</SignalType><MeasurementIdentification>CAT_OPEN_EAR</MeasurementIdentification></MeasurementConditions>"
            + "<MeasurementConditions><SignalType>Noise</SignalType><MeasurementIdentification>CAT_OPEN_EAR</MeasurementIdentification><SpeakerDistance>1</SpeakerDistance></MeasurementConditions>"
            + "<AdditionalMeasuredPoint><AdditionalMeasuredPointType>REIR</AdditionalMeasuredPointType><UnaidedValue>60</UnaidedValue><AidedValue>70</AidedValue></AdditionalMeasuredPoint>"
            + "</RealEarInsertionResponse><RealEarCouplerDifferenceCurve>"
            + "<MeasurementConditions><MeasurementIdentification>CAT_OPEN_EAR</MeasurementIdentification></MeasurementConditions>"
            + "<RealEarCouplerDifferenceMeasurement><AdditionalMeasuredPointType>REUR</AdditionalMeasuredPointType><AidedValue>5</AidedValue></RealEarCouplerDifferenceMeasurement>"
            + "</RealEarCouplerDifferenceCurve></FitCollection></FitFormat>";

        var doc = Run(3, 500, 502, xml);
        var ns = doc.Root.GetDefaultNamespace();
        // One inner Approve is expected per MeasurementConditions block, two here. Each holds its
        // conditions and then an AuxiliaryPointUnaided, so the single REIR point appears in both.
        var blocks = doc.Root.Element(ns + "FitCollection").Element(ns + "Approve").Elements(ns + "Approve").ToList();
        Assert.Equal(2, blocks.Count);
        Assert.All(blocks, b => Assert.Equal(new[] { "MeasurementConditions", "AuxiliaryPointUnaided" }, b.Elements().Select(e => e.Name.LocalName)));
        // The coupler difference measurement keeps its name and appears exactly once.
        Assert.Single(doc.Descendants(ns + "RealEarCouplerDifferenceMeasurement"));
    }

    [Fact]
    public void UnaidedAndAidedResultsGoTo500AsRows()
    {
        // A 502 message: an unaided point at 500 Hz with SPL and HL, an aided point at 4000 Hz
        // with SPL only, and a target result with one gain point.
        var xml = "<Rem xmlns=\"urn:example:rem:5.0.2\">"
            + "<RealEarUnaidedResult><RealEarMeasurementResult><UnaidedPoint><RequestedTest><Frequency>500</Frequency></RequestedTest>"
            + "<Results><UnaidedInDbSpl>72.5</UnaidedInDbSpl><UnaidedInDbHL>60</UnaidedInDbHL></Results></UnaidedPoint></RealEarMeasurementResult></RealEarUnaidedResult>"
            + "<RealEarAidedResult><RealEarMeasurementResult><AidedMeasurementResult><AidedPoint><RequestedTest><Frequency>4000</Frequency></RequestedTest>"
            + "<Results><AidedInDbSpl>85</AidedInDbSpl></Results></AidedPoint></AidedMeasurementResult></RealEarMeasurementResult></RealEarAidedResult>"
            + "<RealEarTargetResult><RealEarMeasurementResult><targetList><Results><Channel>1</Channel></Results>"
            + "<gainTable><GainPoint><whiteNoiseFrep>500</whiteNoiseFrep><stimulus>65</stimulus><response>85</response></GainPoint></gainTable></targetList></RealEarMeasurementResult></RealEarTargetResult></Rem>";

        Assert.True(Registered(3, 502, 500) && Registered(4, 502, 500));
        var doc = Run(4, 502, 500, xml);
        var ns = doc.Root.GetDefaultNamespace();
        // The 500 output must put its elements in a namespace, not in the empty one.
        Assert.NotEqual(XNamespace.None, ns);
        // Single requires each MeasurementResult under TargetList to hold exactly one row.
        var rows = doc.Root.Element(ns + "TargetList").Elements(ns + "MeasurementResult").Select(r => r.Elements().Single()).ToList();
        // Exactly two rows are expected, unaided first and then aided, so the target result adds
        // no MeasurementResult here.
        Assert.Equal(new[] { "UnaidedLevelTableRow", "AidedLevelTableRow" }, rows.Select(r => r.Name.LocalName));
        // The unaided row must hold exactly these three elements in this order.
        Assert.Equal("Frequency=500 UnaidedInDbSpl=72.5 UnaidedInDbHL=60", string.Join(" ", rows[0].Elements().Select(e => e.Name.LocalName + "=" + e.Value)));
        // The aided row is checked only for Frequency and AidedInDbSpl, so it may hold other
        // elements as well.
        Assert.Equal("Frequency=4000 AidedInDbSpl=85", string.Join(" ", rows[1].Elements(ns + "Frequency").Concat(rows[1].Elements(ns + "AidedInDbSpl")).Select(e => e.Name.LocalName + "=" + e.Value)));
    }
}
