/*
 * Checks the impedance converter for data types 15 and 16. A 100 binary record built from offset
 * and value pairs must keep every listed value through 500. 500 compliance messages go to 501
 * scaled by their units. A 300-point 501 admittance curve goes to 500 reduced to at most 250
 * points. An empty input or an unregistered route gives null. The Values table and the layout
 * constants are shared by the record tests, so moving an offset changes what those tests expect.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using static ConvertActionTests;

public class ImpedanceTests
{
    // offsets of the 100 layout: 3 tympanometry tests of 1538 bytes, 16 reflex tests of 796 bytes
    // from 4614, the intact test from 17350, the perforated test from 21882
    private const int Tymp = 0, Reflex = 4614, Perforated = 21882;

    /// <summary>
    /// Only these offsets are compared after the round trip. The first block of each test kind gets
    /// values, and every other byte of the record is zero.
    /// </summary>
    private static readonly (int offset, short value)[] Values =
    {
        (Tymp, -200), (Tymp + 2, 45), (Tymp + 6, 0), (Tymp + 8, 75), (Tymp + 12, 100), (Tymp + 14, 50),
        (Tymp + 1500, 2), (Tymp + 1502, 2),
        (Tymp + 1504, 75), (Tymp + 1508, 2), (Tymp + 1510, 2),
        (Tymp + 1512, 120), (Tymp + 1516, 1), (Tymp + 1518, 1),
        (Tymp + 1520, 30), (Tymp + 1524, 5),
        (Tymp + 1526, -10), (Tymp + 1530, 1), (Tymp + 1532, 200), (Tymp + 1534, 1), (Tymp + 1536, 226),
        (Reflex, 1001), (Reflex + 2, 5), (Reflex + 6, 2002), (Reflex + 8, 12),
        (Reflex + 768, 2), (Reflex + 770, 2), (Reflex + 772, 1),
        (Reflex + 774, 950), (Reflex + 776, 1), (Reflex + 778, 1), (Reflex + 780, 1000), (Reflex + 784, 226), (Reflex + 786, 1),
        (Perforated, 29), (Perforated + 2, 200), (Perforated + 4, 100), (Perforated + 6, 150),
        (Perforated + 800, 300), (Perforated + 806, 250),
    };

    private static byte[] Record()
    {
        // 22694 is the perforated start 21882 plus 812 bytes for that test.
        return ConvertActionTests.Record(22694, Values);
    }

    [Theory]
    [InlineData(15)]
    [InlineData(16)]
    public void RecordComesBackFrom500(short dataType)
    {
        var back = Convert(dataType, 500, 100, Convert(dataType, 100, 500, Record()));

        AssertValues(Values, back);
    }

    private static string[] Texts(XDocument doc, string name)
    {
        // Matches on local names only, so namespaces in the output do not affect the lookup.
        return doc.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value).ToArray();
    }

    [Fact]
    public void TympanometryAndReflexGoTo501ScaledByTheirUnits()
    {
        // The first tympanometry curve is in Ml, with compliances 45, 75 and 60; the third point
        // has no second argument. The minimum gradients are 30 and 40, and the reflex curve is in
        // mmho with 5 and 7.
        var xml = "<Impedance xmlns=\"urn:example:impedance:5.0\"><TympTestsData>"
            + "<ComplianceCurve><ComplianceUnit><ArgumentCompliance1>Ml</ArgumentCompliance1><ArgumentCompliance2>Ml</ArgumentCompliance2></ComplianceUnit>"
            + "<ComplianceCurvePoint><ArgumentOfTvPressureSetCompliance>-200</ArgumentOfTvPressureSetCompliance><AnalyticalPoint><ArgumentCompliance1>45</ArgumentCompliance1><ArgumentCompliance2>0</ArgumentCompliance2></AnalyticalPoint></ComplianceCurvePoint>"
            + "<ComplianceCurvePoint><ArgumentOfTvPressureSetCompliance>0</ArgumentOfTvPressureSetCompliance><AnalyticalPoint><ArgumentCompliance1>75</ArgumentCompliance1><ArgumentCompliance2>0</ArgumentCompliance2></AnalyticalPoint></ComplianceCurvePoint>"
            + "<ComplianceCurvePoint><ArgumentOfTvPressureSetCompliance>100</ArgumentOfTvPressureSetCompliance><AnalyticalPoint><ArgumentCompliance1>60</ArgumentCompliance1></AnalyticalPoint></ComplianceCurvePoint>"
            + "</ComplianceCurve>"
            + "<Gradient><TvPressure><TvPressureOfMinimumGradient>-20</TvPressureOfMinimumGradient></TvPressure>"
            + "<MinimumGradient><ArgumentCompliance1>30</ArgumentCompliance1><ArgumentCompliance2>0</ArgumentCompliance2></MinimumGradient><ComplianceUnit>Ml</ComplianceUnit></Gradient>"
            + "<MeasurementCondition><MeasurementDate>2024-01-02</MeasurementDate><DeviceSerialNo>D1</DeviceSerialNo><MeasurementStep>5</MeasurementStep></MeasurementCondition>"
            + "</TympTestsData><TympTestsData><Gradient><TvPressure><TvPressureOfMinimumGradient>-20</TvPressureOfMinimumGradient></TvPressure>"
            + "<MinimumGradient><ArgumentCompliance1>40</ArgumentCompliance1><ArgumentCompliance2>10</ArgumentCompliance2></MinimumGradient><ComplianceUnit>Ml</ComplianceUnit></Gradient>"
            + "</TympTestsData><TimeOfDataOfReflexMeasurementGroup><CW1CurveOfReflexMeasurementGroup>"
            + "<ComplianceUnit><ArgumentCompliance1>mmho</ArgumentCompliance1><ArgumentCompliance2>mmho</ArgumentCompliance2></ComplianceUnit>"
            + "<CW1Curve><Time>0.1</Time><AnalyticalPoint><ArgumentCompliance1>5</ArgumentCompliance1><ArgumentCompliance2>0</ArgumentCompliance2></AnalyticalPoint></CW1Curve>"
            + "<CW1Curve><Time>0.2</Time><AnalyticalPoint><ArgumentCompliance1>7</ArgumentCompliance1></AnalyticalPoint></CW1Curve>"
            + "</CW1CurveOfReflexMeasurementGroup></TimeOfDataOfReflexMeasurementGroup></Impedance>";

        var doc = Run(15, 500, 501, xml);
        // The expected 501 values are the 500 whole numbers divided by 100, for example 45 becomes
        // 0.45 and 60 becomes 0.6.
        Assert.Equal(new[] { "0.45", "0.75", "0.6" }, Texts(doc, "Compliance"));
        // The second test has no curve, and its gradient is still scaled by its own Ml unit: 40
        // becomes 0.4.
        Assert.Equal(new[] { "0.3", "0.4" }, Texts(doc, "CompOfMinimumGradient"));
        Assert.Equal(new[] { "-20" }, Texts(doc, "TvPressureOfMinimumGradient"));
        // Only the first test has a measurement condition, so exactly one serial number is
        // expected.
        Assert.Equal(new[] { "D1" }, Texts(doc, "DeviceSerialNo"));
        // mmho values are scaled the same way: 5 becomes 0.05 and 7 becomes 0.07.
        Assert.Equal(new[] { "0.05", "0.07" }, Texts(doc, "ArgumentCompliance"));
    }

    [Fact]
    public void LongAdmittanceCurveGoesTo500CutTo250Points()
    {
        // 300 points with pressure from -300 to 298 in steps of 2. Compliance is a bell curve
        // peaking at 0.7 at index 150, which is pressure 0, and about 0.2 at both ends;
        // susceptance is a constant 0.05.
        var points = string.Concat(Enumerable.Range(0, 300).Select(i =>
            $"<Calculated><IntraCanalPressure>{i * 2 - 300}</IntraCanalPressure><Compliance>{Math.Round(0.2 + 0.5 * Math.Exp(-Math.Pow((i - 150) / 30.0, 2)), 3)}</Compliance><Susceptance>0.05</Susceptance></Calculated>"));
        var xml = "<Impedance xmlns=\"urn:example:impedance:5.0.1\"><TympTestData>"
            + "<AdmittanceC><Calculation><Measured><AdmittanceData><AdmittanceUnit>cm3</AdmittanceUnit><AdmittanceStandardization>cm3</AdmittanceStandardization>"
            + points + "</AdmittanceData></Measured></Calculation></AdmittanceC>"
            + "<MaximumAdmittance><Measured /><AbsoluteValue><Value>0.75</Value></AbsoluteValue><AdmittanceUnit><AdmittanceUnitValueName>cm3</AdmittanceUnitValueName></AdmittanceUnit></MaximumAdmittance>"
            + "<CanalVolume><Measured /><AbsoluteValue><Value>1.2</Value></AbsoluteValue><AdmittanceUnit><AdmittanceUnitValueName>Ml</AdmittanceUnitValueName></AdmittanceUnit></CanalVolume>"
            + "<MeasurementCondition><StartPressure>200</StartPressure></MeasurementCondition>"
            + "</TympTestData><ReflexTestData><Admittance><AdmittanceCurve><ComplianceOffset>0.1</ComplianceOffset><SusceptanceOffset>0</SusceptanceOffset><AdmittanceData><AdmittanceSystem>mmho</AdmittanceSystem><AdmittanceUnit>mmho</AdmittanceUnit>"
            + "<Calculated><PeakNormalized><IntraCanalPressure>0</IntraCanalPressure><Compliance>0.2</Compliance><Susceptance>0</Susceptance></PeakNormalized></Calculated>"
            + "</AdmittanceData></AdmittanceCurve></Admittance></ReflexTestData>"
            + "<ReflexTestData><Admittance><Impedance><ImpedanceData><PeakNormalized><IntraCanalPressure>0</IntraCanalPressure><Compliance>3</Compliance></PeakNormalized></ImpedanceData></Impedance></Admittance></ReflexTestData></Impedance>";

        var doc = Run(16, 501, 500, xml);
        var curve = doc.Descendants().Where(e => e.Name.LocalName == "XYNormalized" && e.Parent.Name.LocalName == "Format500TypeOfDPCurve").ToList();
        // The curve must come out with between 2 and 250 points.
        Assert.InRange(curve.Count, 2, 250);
        // The first and last pressures must survive the reduction, just as DpReductionVariant
        // always keeps the two ends.
        Assert.Equal(new[] { "-300", "298" }, new[] { curve.First(), curve.Last() }.Select(p => p.Elements().First().Value));
        // The peak at pressure 0 must be among the kept points. It is written as 70, which is 0.7
        // cm3 times 100.
        Assert.Equal("70", curve.Single(p => p.Elements().First().Value == "0").Descendants().First(e => e.Name.LocalName == "Compliance").Value);
        // The expected 75 and 120 match the maximum admittance 0.75 and the canal volume 1.2, each
        // times 100.
        Assert.Equal(new[] { "75", "120" }, Texts(doc, "Frequency"));
        Assert.Equal(new[] { "200" }, Texts(doc, "MeasurementStartingPressure"));
        // The reflex admittance point 0.2 in mmho is expected as 20, while the impedance point 3,
        // which has no unit, stays 3.
        Assert.Equal(new[] { "20", "3" }, doc.Descendants().Where(e => e.Name.LocalName == "PointList").Descendants().Where(e => e.Name.LocalName == "Compliance" && e.Parent.Name.LocalName == "NormalizedAdmittance").Select(e => e.Value));
    }

    [Fact]
    public void EmptyInputOrUnregisteredRouteGivesNull()
    {
        Assert.Null(Convert(15, 100, 500, new byte[0]));
        Assert.False(Registered(15, 100, 501));
        // Type 15 has no 100 to 501 route, so even a complete record gives null.
        Assert.Null(Convert(15, 100, 501, Record()));
    }
}
