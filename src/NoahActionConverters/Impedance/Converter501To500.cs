using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Privevex.Noah.ActionConverters;
// ReSharper disable SuggestUseVarKeywordEvident
// ReSharper disable LoopCanBeConvertedToQuery
// ReSharper disable MergeConditionalExpression
// ReSharper disable ArrangeStaticMemberQualifier

namespace NoahActionConverters.Impedance
{

    internal class Converter501To500
    {
        internal byte[] Convert(byte[] publicData)
        {
            try
            {
                var doc501 = XDocumentUtils.GetXDocument(publicData);
                if (doc501.Root == null)
                {
                    return null;
                }

                var doc500 = XDocumentUtils.GetNewImpedanceDocument(500);

                Execute(() => ConvertTympTestData(doc500, doc501));
                Execute(() => ConvertReflexData(doc500, doc501));
                Execute(() => ConvertEustachianTubeFunctionIntactEarDrumTestData(doc501, doc500));
                Execute(() => ConvertEustachianTubeFunctionPerforatedEarDrumTestData(doc501, doc500));

                XDocumentUtils.RemoveEmptyElements(doc500);
                XDocumentUtils.RemoveEmptyNamespaces(doc500);
                var impedanceData = XDocumentUtils.GetByteArray(doc500, SaveOptions.DisableFormatting);
                return impedanceData;
            }
            catch (Exception exception)
            {
                ActionLog.log.ErrorFormat("Impedance_501To500.Convert failed in {0}", exception);
            }
            return null;
        }
        
        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ActionLog.log.ErrorFormat("Impedance_501To500.Execute failed in {0}", exception);
            }
        }

        private static string GetFirstOrDefaultValue(IEnumerable<XElement> element)
        {
            var first = element.FirstOrDefault();
            return first != null ? first.Value : null;
        }

        private static string GetElementValue(XElement element)
        {
            return element == null ? null : element.Value;
        }

        private static bool HasUnsupportedResultEnums(XElement fragment)
        {
            if (fragment == null)
            {
                return false;
            }

            var ns = fragment.GetDefaultNamespace();
            var result01 = GetFirstOrDefaultValue(fragment.Elements(ns + "ModifyingFactorsOfResult01"));
            return result01 == "RegistrationDelay" || result01 == "StapediusReflexTooEarly" ||
                result01 == "RegistrationDelayAndStapediusReflexTooEarly" || result01 == "MiddleEarDrumMuscleSpasm";
        }

        private static void ConvertTympTestData(XDocument doc500, XDocument doc501)
        {
            var ns = doc501.Root != null ? doc501.Root.GetDefaultNamespace() : null;
            var ns500 = doc500.Root != null ? doc500.Root.GetDefaultNamespace() : null;

            var ecTests = doc501.Descendants(ns + "TympTestData").Take(3);
            foreach (var fragment in ecTests)
            {
                if (HasUnsupportedResultEnums(fragment))
                {
                    continue;
                }
                var admittanceCurve = ConvertAdmittanceCurve(fragment);
                var maximumAdmittance = ConvertMaximumAdmittance(fragment.Element(ns + "MaximumAdmittance"));
                var canalVolume = ConvertCanalVolume(fragment.Element(ns + "CanalVolume"));
                var gradient = ConvertGradient(fragment.Element(ns + "Gradient"));
                var condition = ConvertMeasurementCondition(fragment.Element(ns + "MeasurementCondition"));          

                var measurementValue = new XElement(ns500 + "MeasurementValue");
                if (admittanceCurve.HasElements)
                {
                    measurementValue.Add(admittanceCurve);
                }
                if (maximumAdmittance != null && maximumAdmittance.HasElements)
                {
                    measurementValue.Add(maximumAdmittance);
                }
                if (canalVolume != null && canalVolume.HasElements)
                {
                    measurementValue.Add(canalVolume);
                }
                if (gradient != null && gradient.HasElements)
                {
                    measurementValue.Add(gradient);
                }

                var result01 = fragment.Elements(ns + "ModifyingFactorsOfResult01").FirstOrDefault();
                if (result01 != null)
                {
                    measurementValue.Add(new XElement(ns500 + "StatusResult01", result01.Value));
                }
                var result02 = fragment.Elements(ns + "ModifyingFactorsOfResult02").FirstOrDefault();
                if (result02 != null)
                {
                    measurementValue.Add(new XElement(ns500 + "StatusResult02", result02.Value));
                }
                var result03 = fragment.Elements(ns + "ModifyingFactorsOfResult03").FirstOrDefault();
                if (result03 != null)
                {
                    measurementValue.Add(new XElement(ns500 + "StatusResult03", result03.Value));
                }
                if (condition != null && condition.HasElements)
                {
                    measurementValue.Add(condition);
                }
                if (measurementValue.HasElements && doc500.Root != null)
                {
                    doc500.Root.Add(measurementValue);
                }
            }
        }

        private static void ConvertReflexData(XDocument doc500, XDocument doc501)
        {
            var results = ConvertReflexCurves(doc501, doc500);
            foreach (var result in results)
            {
                if (doc500.Root != null) doc500.Root.Add(result);
            }
        }

        private static void ConvertEustachianTubeFunctionIntactEarDrumTestData(XDocument doc501, XDocument doc500)
        {
            var ns = doc501.Root != null ? doc501.Root.GetDefaultNamespace() : null;
            var ns500 = doc500.Root != null ? doc500.Root.GetDefaultNamespace() : null;

            if (doc501.Descendants(ns + "EustachianTubeFunctionIntactEarDrumTestData").ToList().Count == 0)
            {
                return;
            }

            if (doc500.Root == null)
            {
                return;
            }
            
            doc500.Root.Add(new XElement(ns500 + "EustachianTubeFunctionTestData"));
            var eustachianTubeFunctionTestData = doc500.Root.Element(ns500 + "EustachianTubeFunctionTestData");

            // Admittance curve/Tps curve/PercentPeakTps curve
            var etConditionalOrPercentPeakTpsCurveData =
                doc501.Descendants(ns + "EustachianTubeFunctionIntactEarDrumTestData")
                    .Descendants(ns + "AdmittanceCurve")
                    .Take(3);
            foreach (var fragment in etConditionalOrPercentPeakTpsCurveData.ToList())
            {
                if (fragment == null)
                {
                    continue;
                }
                var admittance = ConvertAdmittanceCurve(fragment);
                if (admittance != null && eustachianTubeFunctionTestData != null)
                {
                    eustachianTubeFunctionTestData.Add(admittance);
                }
            }

            // PeakTpsPressure                
            foreach (
                var peakTpsPressure in
                    doc501.Descendants(ns + "EustachianTubeFunctionIntactEarDrumTestData")
                        .Elements(ns + "PeakTpsPressure")
                        .Take(3))
            {
                if (peakTpsPressure != null && eustachianTubeFunctionTestData != null)
                {
                    eustachianTubeFunctionTestData.Add(new XElement(ns500 + "PercentTpsPressurePeak", peakTpsPressure.Value));
                }
            }

            var ecCanalVolume =
                ConvertCanalVolume(
                    doc501.Descendants(ns + "EustachianTubeFunctionIntactEarDrumTestData")
                        .Descendants(ns + "CanalVolume")
                        .FirstOrDefault());
            if (ecCanalVolume != null && eustachianTubeFunctionTestData != null)
            {
                eustachianTubeFunctionTestData.Add(ecCanalVolume);
            }

            var condition =
                ConvertMeasurementCondition(
                    doc501.Descendants(ns + "EustachianTubeFunctionIntactEarDrumTestData")
                        .Descendants(ns + "MeasurementCondition")
                        .FirstOrDefault());
            if (condition == null)
            {
                return;
            }
            if (eustachianTubeFunctionTestData != null)
            {
                eustachianTubeFunctionTestData.Add(condition);
            }
        }

        private static void ConvertEustachianTubeFunctionPerforatedEarDrumTestData(XDocument doc501, XDocument doc500)
        {
            var ns = doc501.Root != null ? doc501.Root.GetDefaultNamespace() : null;
            var ns500 = doc500.Root != null ? doc500.Root.GetDefaultNamespace() : null;

            if (doc501.Descendants(ns + "EustachianTubeFunctionPerforatedEarDrumTestData").ToList().Count == 0)
            {
                return;
            }

            if (doc500.Root == null)
            {
                return;
            }
            doc500.Root.Add(new XElement(ns500 + "EustachianTubeFunctionPerforatedEarDrumTestData"));
            var eustachianTubeFunctionPerforatedEarDrumTestData = doc500.Root.Element(ns500 + "EustachianTubeFunctionPerforatedEarDrumTestData");
            
            var eustachianTubeFunctionPerforatedEarDrumTestDataFragments =
                doc501.Descendants(ns + "EustachianTubeFunctionPerforatedEarDrumTestData")
                    .Elements(ns + "ImpedanceCurve")
                    .Take(200);
            foreach (var tympTestDataFragment in eustachianTubeFunctionPerforatedEarDrumTestDataFragments)
            {
                if (tympTestDataFragment != null && eustachianTubeFunctionPerforatedEarDrumTestData != null)
                {
                    eustachianTubeFunctionPerforatedEarDrumTestData.Add(new XElement(ns500 + "PunctureTestData",
                        new XElement(ns500 + "PunctureLevel",
                            GetElementValue(tympTestDataFragment.Element(ns + "PunctureLevel"))),
                        new XElement(ns500 + "Impedance",
                            GetElementValue(tympTestDataFragment.Element(ns + "Impedance")))));
                }
            }

            foreach (var fragment in doc501.Descendants(ns + "EustachianTubeFunctionPerforatedEarDrumTestData").Elements(ns + "Admittance").Take(3))
            {
                if (fragment != null && eustachianTubeFunctionPerforatedEarDrumTestData != null)
                {
                    eustachianTubeFunctionPerforatedEarDrumTestData.Add(new XElement(ns500 + "Gradient", fragment.Value));
                }
            }

            foreach (var fragment in doc501.Descendants(ns + "EustachianTubeFunctionPerforatedEarDrumTestData").Elements(ns + "MaximumAdmittance").Take(3))
            {
                if (fragment != null && eustachianTubeFunctionPerforatedEarDrumTestData != null)
                {
                    eustachianTubeFunctionPerforatedEarDrumTestData.Add(new XElement(ns500 + "MaximumAdmittance", fragment.Value));
                }
            }

            foreach (var fragment in doc501.Descendants(ns + "EustachianTubeFunctionPerforatedEarDrumTestData").Elements(ns + "MaximumImpedance").Take(3))
            {
                if (fragment != null && eustachianTubeFunctionPerforatedEarDrumTestData != null)
                {
                    eustachianTubeFunctionPerforatedEarDrumTestData.Add(new XElement(ns500 + "MaximumImpedance", fragment.Value));
                }
            }

            var frequency = doc501.Descendants(ns + "EustachianTubeFunctionPerforatedEarDrumTestData").Elements(ns + "Frequency").FirstOrDefault();
            if (frequency == null)
            {
                return;
            }

            if (eustachianTubeFunctionPerforatedEarDrumTestData != null)
            {
                eustachianTubeFunctionPerforatedEarDrumTestData.Add(new XElement(ns500 + "Frequency", frequency.Value));
            }
        }

        private static IList<object> GetAdmittancePoints(XElement fragment, bool isMeasured)
        {
            if (fragment == null)
                return null;
            
            var ns = fragment.GetDefaultNamespace();
            IEnumerable<object> data =
                isMeasured
                    ? (IEnumerable<object>) fragment.DescendantsAndSelf(ns + "AdmittanceC")
                        .Descendants(ns + "Measured")
                        .Descendants(ns + "AdmittanceData")
                        .Elements(ns + "Calculated")
                        .Select(
                            calculated =>
                                new
                                {
                                    Presssure = (string) calculated.Element(ns + "IntraCanalPressure"),
                                    G = (float) calculated.Element(ns + "Compliance"),
                                    B = (float) calculated.Element(ns + "Susceptance")
                                })
                    : fragment.DescendantsAndSelf(ns + "ImpedanceC")
                        .Descendants(ns + "ConduciveData")
                        .Descendants(ns + "ImpedanceData")
                        .Elements(ns + "Calculated")
                        .Select(
                            calculated =>
                                new
                                {
                                    Presssure = (string) calculated.Element(ns + "IntraCanalPressure"),
                                    G = (float) calculated.Element(ns + "Compliance")
                                });

            return (data as IList<object>) ?? data.ToList();
        }

        private static bool IsAdmittanceCurveMeasured(XElement fragment)
        {
            var ns = fragment.GetDefaultNamespace();
            return fragment.DescendantsAndSelf(ns + "Calculation").Descendants(ns + "Measured").Any();
        }

        private static XElement ConvertAdmittanceCurve(XElement fragment)
        {
            if (fragment == null)
                return null;

            var ns = fragment.GetDefaultNamespace();
            var isMeasured = IsAdmittanceCurveMeasured(fragment);
            var points = GetAdmittancePoints(fragment, isMeasured);

            var nOfPoints = points.Count;
            if (nOfPoints == 0)
            {
                // NoahLink sometimes creates admittance curves with zero point, we add default values
                var result = new XElement("Format500TypeOfDPCurve",
                    new XElement("XYNormalized",
                        new XElement("IntraCanalPressure", "0.0"),
                        new XElement("NormalizedAdmittance",
                            new XElement("Compliance", "0.0"),
                            new XElement("Susceptance", "0.0"))),
                    new XElement("AdmittanceCurve",
                        new XElement("IntraCanalPressure", "cm3"),
                        new XElement("Compliance", "cm3"))
                            );
                return result;
            }
            if (nOfPoints > 0)
            {
                string unit = null;
                string standardisationMethod = null;
                if (isMeasured)
                {
                    var measuredAdmittanceData = fragment.Descendants(ns + "Measured").Descendants(ns + "AdmittanceData").FirstOrDefault();
                    if (measuredAdmittanceData != null)
                    {
                        var admittanceUnit = measuredAdmittanceData.Element(ns + "AdmittanceUnit");
                        unit = admittanceUnit != null ? admittanceUnit.Value : null;
                        var admittanceStandardization = measuredAdmittanceData.Element(ns + "AdmittanceStandardization");
                        standardisationMethod = admittanceStandardization != null ? admittanceStandardization.Value : null;
                    }
                }
                else
                {
                    var calculatedImpedanceData = fragment.Descendants(ns + "ConduciveData").Descendants(ns + "Calculated").FirstOrDefault();
                    if (calculatedImpedanceData != null)
                    {
                        var admittanceUnit = calculatedImpedanceData.Element(ns + "AdmittanceUnit");
                        unit = admittanceUnit != null ? admittanceUnit.Value : null;
                    }
                }
                if (unit == null || unit == "NA")
                {
                    unit = "cm3";
                }
                if (standardisationMethod == null ||  standardisationMethod == "NA") 
                {
                    standardisationMethod = "cm3";
                }

                var elements = new List<Point>();
                elements.AddRange(isMeasured
                    ? points.Select((t, i) => new Point(ValueConverter.GetDoubleValue(((dynamic) t).Presssure), (double) ((dynamic) t).G, (double) ((dynamic) t).B, i))
                    : points.Select((t, i) => new Point(ValueConverter.GetDoubleValue(((dynamic) t).Presssure), (double) ((dynamic) t).G, 0, i)));                    

                const int maximumNumberOfPoints = 250;
                var rawPoints = nOfPoints > maximumNumberOfPoints
                    ? DataReduction.DpReductionVariant(elements, maximumNumberOfPoints)
                    : elements;
                var points500 = new XElement("Format500TypeOfDPCurve");
                foreach (var rawPoint in rawPoints)
                {
                    if (isMeasured)
                    {
                        points500.Add(new XElement("XYNormalized",
                        new XElement("IntraCanalPressure", Math.Round(rawPoint.Presssure)),
                            new XElement("NormalizedAdmittance", new XElement("Compliance", ValueConverter.GetFormat500ComplianceValue(rawPoint.G, unit)), new XElement("Susceptance", ValueConverter.GetFormat500ComplianceValue(rawPoint.B, standardisationMethod)))));
                    }
                    else
                    {
                        points500.Add(new XElement("XYNormalized",
                        new XElement("IntraCanalPressure", Math.Round(rawPoint.Presssure)),
                            new XElement("NormalizedAdmittance", new XElement("Compliance", ValueConverter.GetFormat500ComplianceValue(rawPoint.G, unit)), new XElement("Susceptance", 0))));
                    }
                }

                XElement admittanceCurve = new XElement("AdmittanceCurve");
                admittanceCurve.Add(new object[]
                {
                    new XElement("IntraCanalPressure", unit),
                    isMeasured ? new XElement("Compliance", standardisationMethod) : new XElement("Compliance", unit)
                });
                points500.Add(admittanceCurve);

                return points500;
            }
            return null;
        }

        private static List<XElement> GetPreferredReflexCurves(List<XElement> reflexTests, int maxNumberOfCurves)
        {
            // sorting Me-R curves
            var preferredReflexTests = new List<XElement>();
            if (reflexTests == null || reflexTests.Count == 0)
            {
                return preferredReflexTests;
            }

            var allReflexTests = new List<ReflexCurveData>();
            foreach (var reflexTest in reflexTests)
            {
                var ns = reflexTest.GetDefaultNamespace();
                var admittanceCurveExists = reflexTest.Descendants(ns + "ModifyingFactorsOfDPData").Descendants(ns + "StapediusReflex").Elements(ns + "AdmittanceCurve").Any();
                var reflexBoost = GetElementValue(reflexTest.Element(ns + "SignalL0"));
                var stapediusReflexType = admittanceCurveExists
                    ? "GUK94_NoReflex"
                    : GetFirstOrDefaultValue(reflexTest.Descendants(ns + "ModifyingFactorsOfDPData").Descendants(ns + "StapediusReflex").Elements(ns + "ReflexType"));
                var stimulus = GetFirstOrDefaultValue(reflexTest.Descendants(ns + "StimulusData").Elements(ns + "Stimulus"));
                if (stimulus == "LTN" && reflexBoost == "GUK94_Normal")
                {
                    allReflexTests.Add(new ReflexCurveData { GroupNumber = 1, ReflexTest = reflexTest, SignalLevel = stapediusReflexType });
                }
                else if (stimulus == "SpeechNoiseFemale" && reflexBoost == "GUK94_Normal" && stapediusReflexType == null)
                {
                    allReflexTests.Add(new ReflexCurveData { GroupNumber = 2, ReflexTest = reflexTest, SignalLevel = stapediusReflexType });
                }
                else if (stimulus == "GUK94_ContraPositionManually")
                {
                    allReflexTests.Add(new ReflexCurveData { GroupNumber = 3, ReflexTest = reflexTest });
                }
                else if (stimulus == "GUK94_ReflexTooEarly")
                {
                    allReflexTests.Add(new ReflexCurveData { GroupNumber = 4, ReflexTest = reflexTest });
                }
                else
                {
                    allReflexTests.Add(new ReflexCurveData { GroupNumber = 5, ReflexTest = reflexTest });
                }
            }

            var selectedReflexTests = allReflexTests.OrderBy(x => x.GroupNumber).ThenBy(x => x.SignalLevel).Take(maxNumberOfCurves);
            preferredReflexTests.AddRange(selectedReflexTests.Select(orderedGroupedCurve => orderedGroupedCurve.ReflexTest));
            return preferredReflexTests;
        }

        private static List<XElement> ConvertReflexCurves(XDocument doc501, XDocument doc500)
        {
            const int maxNumberOfAdmittanceCurves = 16;

            var ns = doc501.Root != null ? doc501.Root.GetDefaultNamespace() : null;
            var ns500 = doc500.Root != null ? doc500.Root.GetDefaultNamespace() : null;

            var results = new List<XElement>();

            var reflexTests = doc501.Descendants(ns + "ReflexTestData").ToList();
            if (reflexTests.Count > maxNumberOfAdmittanceCurves)
            {
                reflexTests = GetPreferredReflexCurves(reflexTests, maxNumberOfAdmittanceCurves);
            }

            foreach (var fragment in reflexTests)
            {
                try
                {
                    var conditionalOrPercentPeakTpsCurveData = new XElement(ns500 + "AdmittanceDataCollection");
                    var admittanceData = fragment.Descendants(ns + "Admittance");
                    var isAdmittanceCurves = admittanceData.Descendants(ns + "AdmittanceCurve").Any();
                    var yUnitAndSystem = isAdmittanceCurves
                        ? GetAdmittanceUnit(
                            fragment.Descendants(ns + "Admittance")
                                .Descendants(ns + "AdmittanceCurve")
                                .Descendants(ns + "AdmittanceData")
                                .FirstOrDefault())
                        : GetAdmittanceUnit(
                            fragment.Descendants(ns + "Admittance")
                                .Descendants(ns + "Impedance")
                                .Descendants(ns + "Calculated")
                                .FirstOrDefault());

                    IEnumerable<object> points = new List<object>();
                    const int maximumNumberOfPoints = 128;
                    if (isAdmittanceCurves)
                    {
                        var complianceOffset = ValueConverter.GetValueOrNull<double>(
                            admittanceData.Descendants(ns + "AdmittanceCurve").Descendants(ns + "ComplianceOffset").FirstOrDefault());
                        var susceptanceOffset = ValueConverter.GetValueOrNull<double>(
                            admittanceData.Descendants(ns + "AdmittanceCurve").Descendants(ns + "SusceptanceOffset").FirstOrDefault());
                        points = admittanceData.Descendants(ns + "AdmittanceCurve")
                            .Descendants(ns + "Calculated")
                            .Descendants(ns + "PeakNormalized")
                            .Take(maximumNumberOfPoints)
                            .Select(calculation => new
                            {
                                calculation,
                                Admittance = ValueConverter.GetValueOrNull<double>(calculation.Element(ns + "Compliance")) + complianceOffset
                            })
                            .Select(plot => new
                            {
                                plot,
                                Susceptance = ValueConverter.GetValueOrNull<double>(plot.calculation.Element(ns + "Susceptance")) + susceptanceOffset
                            })
                            .Select(plot => new
                            {
                                plot,
                                Y0 = complianceOffset.HasValue && susceptanceOffset.HasValue
                                    ? Math.Sqrt(complianceOffset.Value * complianceOffset.Value + susceptanceOffset.Value * susceptanceOffset.Value)
                                    : 0d
                            })
                            .Select(plot => new
                            {
                                plot,
                                Magnitude = !plot.plot.plot.Admittance.HasValue || !plot.plot.Susceptance.HasValue
                                    ? 0d
                                    : Math.Sqrt(plot.plot.plot.Admittance.Value * plot.plot.plot.Admittance.Value + plot.plot.Susceptance.Value * plot.plot.Susceptance.Value)
                            })
                            .Select(plot => new
                            {
                                plot,
                                DeltaY = plot.Magnitude - plot.plot.Y0
                            })
                            .Select(plot => new
                            {
                                Pressure = (string)plot.plot.plot.plot.plot.calculation.Element(ns + "IntraCanalPressure"),
                                Compliance = ValueConverter.GetFormat500ComplianceValue(plot.DeltaY, yUnitAndSystem?.Item1),
                                Susceptance = ValueConverter.GetFormat500ComplianceValue(0d, yUnitAndSystem?.Item2)
                            });
                    }
                    else
                    {
                        points = admittanceData.Descendants(ns + "Impedance").Descendants(ns + "ImpedanceData").Descendants(ns + "PeakNormalized").Take(maximumNumberOfPoints)
                            .Select(x => new
                            {
                                Pressure = (string)x.Element(ns + "IntraCanalPressure"),
                                Compliance = ValueConverter.GetFormat500ComplianceValue(x.Element(ns + "Compliance"), yUnitAndSystem?.Item1),
                                Susceptance = 0
                            });
                    }

                    if (points.Any())
                    {
                        var pointList = new XElement(ns500 + "PointList");
                        foreach (var point in points)
                        {
                            var pointElement = new XElement(ns500 + "XYNormalized",
                                new XElement(ns500 + "IntraCanalPressure",
                                    Math.Round(ValueConverter.GetValueOrNull<double>(((dynamic)point).Pressure) * 1000d) / 1000d));
                            if (!isAdmittanceCurves)
                            {
                                pointElement.Add(new XElement(ns500 + "NormalizedAdmittance",
                                    new XElement(ns500 + "Compliance", ((dynamic)point).Compliance),
                                    new XElement(ns500 + "Susceptance", "0")));
                            }
                            else
                            {
                                pointElement.Add(new XElement(ns500 + "NormalizedAdmittance",
                                    new XElement(ns500 + "Compliance", ((dynamic)point).Compliance),
                                    new XElement(ns500 + "Susceptance", ((dynamic)point).Susceptance)));
                            }
                            pointList.Add(pointElement);
                        }
                        if (yUnitAndSystem != null)
                        {
                            XElement additionalProperties = isAdmittanceCurves
                                ? new XElement(ns500 + "AdmittanceCurve",
                                    new XElement(ns500 + "IntraCanalPressure", FixInvalidEnum(yUnitAndSystem.Item1)),
                                    new XElement(ns500 + "Compliance", FixInvalidEnum(yUnitAndSystem.Item2)))
                                : new XElement(ns500 + "AdmittanceCurve",
                                    new XElement(ns500 + "IntraCanalPressure", FixInvalidEnum(yUnitAndSystem.Item1)),
                                    new XElement(ns500 + "Compliance", FixInvalidEnum(yUnitAndSystem.Item1)));
                            pointList.Add(additionalProperties);
                        }
                        conditionalOrPercentPeakTpsCurveData.Add(pointList);
                    }
                    else
                    {
                        var emptyPointList = new XElement(ns500 + "PointList");
                        var emptyPoint = new XElement(ns500 + "XYNormalized", new XElement(ns500 + "IntraCanalPressure", 0));
                        emptyPointList.Add(emptyPoint);
                        conditionalOrPercentPeakTpsCurveData.Add(emptyPointList);
                    }

                    if (fragment.Elements(ns + "ReflexBoost").FirstOrDefault() != null)
                    {
                        var reflexBoostResult = ConvertResultOfReflexTest(fragment);
                        if (reflexBoostResult != null && !reflexBoostResult.IsEmpty)
                        {
                            conditionalOrPercentPeakTpsCurveData.Add(reflexBoostResult);
                        }
                    }

                    var result = ConvertAdmittanceMeasurementCondition(fragment);
                    conditionalOrPercentPeakTpsCurveData.Add(result);
                    results.Add(conditionalOrPercentPeakTpsCurveData);
                }
                catch (Exception exception)
                {
                    ActionLog.log.ErrorFormat("Impedance_501To500.ConvertReflexCurves failed in {0}", exception);
                }
            }
            return results;
        }

        private static bool? GetXmlBool(string val)
        {
            try
            {
                return XmlConvert.ToBoolean(val);
            }
            catch (Exception xmlBoolConversionException)
            {
                ActionLog.log.ErrorFormat("Impedance_501To500.GetXmlBool failed in {0}", xmlBoolConversionException);
            }
            return default(bool?);
        }

        private static XElement ConvertResultOfReflexTest(XElement reflexTest)
        {
            if (reflexTest == null)
                return null;

            var ns = reflexTest.GetDefaultNamespace();
            var reflexBoostElement = reflexTest.Elements(ns + "ReflexBoost").Descendants().FirstOrDefault();
            var stapediusReflexData = GetFirstOrDefaultValue(reflexTest.Descendants(ns + "StapediusReflex").Elements(ns + "ReflexType"));
           
            string currentVersionReflexBoost = null;
            if (reflexBoostElement != null)
            {
                var reflexBoost = GetXmlBool(reflexBoostElement.Value);

                if (reflexBoost != null)
                {
                    currentVersionReflexBoost = reflexBoost == true ? "True" : "False";
                }
                else if (reflexBoostElement.Value == "ContraAnd30_Db")
                {
                    currentVersionReflexBoost = "OriginalValue";
                }
                else if (reflexBoostElement.Value == "ContraOnly")
                {
                    currentVersionReflexBoost = "ModifiedValue0";
                }
                else
                {
                    currentVersionReflexBoost = reflexBoostElement.Value;
                }
            }

            if (reflexBoostElement != null && stapediusReflexData != "ModifiedValue1" && stapediusReflexData != "MethodNotApplicable")
            {
                if (currentVersionReflexBoost != "True" && currentVersionReflexBoost != "False")
                {
                    return new XElement("ReflexBoost", currentVersionReflexBoost);
                }
            }
            if (reflexBoostElement != null && stapediusReflexData == "ModifiedValue1")
            {
                if (currentVersionReflexBoost == "True" || currentVersionReflexBoost == "False")
                {
                    return new XElement("ReflexBoost", currentVersionReflexBoost);
                }
            }
            if (reflexBoostElement != null && stapediusReflexData == "ModifiedValue1" && currentVersionReflexBoost != "True" && currentVersionReflexBoost != "False")
            {
                return new XElement("ReflexBoost", reflexBoostElement.Value);
            }
            if (reflexBoostElement != null && stapediusReflexData == "MethodNotApplicable")
            {
                return new XElement("ReflexBoost", reflexBoostElement.Value);
            }
            return null;
        }

        private static Tuple<string, string> GetAdmittanceUnit(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }
            var ns = fragment.GetDefaultNamespace();
            var system = GetFirstOrDefaultValue(fragment.Elements(ns + "AdmittanceSystem"));
            var unit = GetFirstOrDefaultValue(fragment.Elements(ns + "AdmittanceUnit"));
            var standardisationMethod = GetFirstOrDefaultValue(fragment.Elements(ns + "AdmittanceStandardization"));
            if (standardisationMethod == null)
            {
                return new Tuple<string, string>(system, unit);
            }
            return new Tuple<string, string>(standardisationMethod, standardisationMethod);            
        }

        private static XElement ConvertMaximumAdmittance(XElement fragment)
        {
            var result = new XElement("ConductiveCompliance");
            if (fragment == null)
            {
                result.Add(GetDefaultComplianceTypeElement().Elements());
                return result;
            }
            var ns = fragment.GetDefaultNamespace();
            if (fragment.IsEmpty)
            {
                // Element <MaximumAdmittance> was removed due to missing value
                return null;   
            }
            var isMeasured = fragment.Descendants(ns + "Measured").Any();
            result.Add(GetCompliance(fragment, isMeasured).Elements());
            return result;
        }

        private static XElement GetDefaultComplianceTypeElement()
        {
            var result = new XElement("ConductiveCompliance");
            result.Add(
                new XElement("ScalarValueFrequencyExpressed",
                    new XElement("Frequency", 226),
                    new XElement("FrequencyUnit", "Hz")));
            result.Add(
                new XElement("ScalarValueCommon",
                    new XElement("FormattedString", "0.3mmho"),
                    new XElement("ValueSystemUsed", "mmho")));
            return result;
        }

        private static XElement GetCompliance(XElement fragment, bool isMeasured)
        {
            var result = new XElement("ConductiveCompliance");            
            var values = GetComplianceTypeValues(fragment, isMeasured);
            var temporaryCompliance = ValueConverter.GetFormat500ComplianceValue(values["frequency"], values["frequencyUnit"]);
            var temporarySystem = ValueConverter.GetFormat500ComplianceValue(values["prefix"], values["prefixUnit"]);

            result.Add(new XElement("ScalarValueFrequencyExpressed", new XElement("Frequency", temporaryCompliance), new XElement("FrequencyUnit", temporarySystem)));
            result.Add(new XElement("ScalarValueCommon", new XElement("FormattedString", values["frequencyUnit"]), new XElement("ValueSystemUsed", values["prefixUnit"])));
            return result;
        }

        private static Dictionary<string, dynamic> GetComplianceTypeValues(XElement fragment, bool isMeasured)
        {
            if (fragment == null)
            {
                return new Dictionary<string, dynamic>
                {
                    {"frequency", "0.0"},
                    {"prefix", "0.0"},
                    {"frequencyUnit", "cm3"},
                    {"prefixUnit", "cm3"}
                };
            }
            var ns = fragment.GetDefaultNamespace();
            if (isMeasured)
            {
                var frequency = ValueConverter.GetDoubleValue(GetFirstOrDefaultValue(fragment.Descendants(ns + "AbsoluteValue").Elements(ns + "Value")));
                var prefix = ValueConverter.GetDoubleValue(GetFirstOrDefaultValue(fragment.Descendants(ns + "Gradient").Elements(ns + "GradientValue")));
                var frequencyUnit = FixInvalidEnum(GetFirstOrDefaultValue(fragment.Descendants(ns + "AdmittanceUnit").Elements(ns + "AdmittanceUnitValueName")));
                var prefixUnit = FixInvalidEnum(GetFirstOrDefaultValue(fragment.Descendants(ns + "AdmittanceUnit").Elements(ns + "GradientUnitValueName")));

                return new Dictionary<string, dynamic>
                {
                    {"frequency", frequency},
                    {"prefix", prefix},
                    {"frequencyUnit", frequencyUnit},
                    {"prefixUnit", prefixUnit}
                };
            }
            else
            {
                var frequency = ValueConverter.GetDoubleValue(GetFirstOrDefaultValue(fragment.Descendants(ns + "AbsoluteValue").Elements(ns + "AbsoluteValue")));
                var frequencyUnit = FixInvalidEnum(GetFirstOrDefaultValue(fragment.Descendants(ns + "ImpedanceUnit").Elements(ns + "ImpedanceUnitValueName")));

                return new Dictionary<string, dynamic>
                {
                    {"frequency", frequency},
                    {"prefix", 0},
                    {"frequencyUnit", frequencyUnit},
                    {"prefixUnit", frequencyUnit}
                };
            }
        }

        private static XElement ConvertCanalVolume(XElement fragment)
        {
            if (fragment == null || fragment.IsEmpty)
            {
                return null;
            }
            var ns = fragment.GetDefaultNamespace();
            var isMeasured = fragment.Descendants(ns + "Measured").Any();
            var result = new XElement("ConductiveCanalVolume");
            result.Add(GetCompliance(fragment, isMeasured).Elements());
            return result;
        }

        private static XElement ConvertGradient(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }
            var ns = fragment.GetDefaultNamespace();

            if (!fragment.Descendants(ns + "Measured").Any())
            {
                return new XElement("OtomeasurementScalarValueDevelopmentProgress");
            }
            var result = new XElement("OtomeasurementScalarValueDevelopment");

            var hasUnit = fragment.Descendants(ns + "Gradient").Elements(ns + "Measured").Any();
            string gradient = null;
            string gradientSus = null;
            string gradientSystem;
            if (hasUnit)
            {
                gradient = GetFirstOrDefaultValue(fragment.Descendants(ns + "Gradient").Descendants(ns + "Measured").Elements(ns + "GradientValue"));
                gradientSus = GetFirstOrDefaultValue(fragment.Descendants(ns + "Gradient").Descendants(ns + "Measured").Elements(ns + "OperationOnSusceptance"));
                gradientSystem = FixInvalidEnum(GetFirstOrDefaultValue(fragment.Elements(ns + "GradientUnit").Descendants(ns + "AdmittanceUnit").Elements(ns + "GradientUnitValueName")));
            }
            else
            {
                gradient = GetFirstOrDefaultValue(fragment.Descendants(ns + "Gradient").Descendants(ns + "Calculated").Elements(ns + "GradientValue"));
                gradientSystem = FixInvalidEnum(GetFirstOrDefaultValue(fragment.Elements(ns + "GradientUnit").Descendants(ns + "ImpedanceUnit").Elements(ns + "ImpedanceUnitValueName")));
            }

            result.Add(hasUnit
                ? new XElement(new XElement("Gradient",
                    new XElement("Gradient", gradient != null ? ValueConverter.GetFormat500ComplianceValue(ValueConverter.GetDoubleValue(gradient), gradientSystem).ToString() : "0.0"),
                    new XElement("Susceptance", gradientSus != null ? ValueConverter.GetFormat500ComplianceValue(ValueConverter.GetDoubleValue(gradientSus), gradientSystem).ToString() : "0"))
                    )
                : new XElement(new XElement("Gradient",
                    new XElement("Gradient", gradient != null ? ValueConverter.GetFormat500ComplianceValue(ValueConverter.GetDoubleValue(gradient), gradientSystem).ToString() : "0.3"),
                    new XElement("Susceptance", 0)))
                );
            result.Add(new XElement(new XElement("GradientSystemUsed", gradientSystem)));

            return result;
        }

        private static XElement ConvertMeasurementCondition(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }
            var ns = fragment.GetDefaultNamespace();
            if (!fragment.Descendants().Any())
            {
                // Element MeasurementCondition was empty, no value available and the element is removed.
                return null;
            }
            var result = new XElement("SummaryOfMeasurementConditionAndRelatedValue");
            var startPressure = GetFirstOrDefaultValue(fragment.Elements(ns + "StartPressure")) ?? "None";
            var actualPressure = GetFirstOrDefaultValue(fragment.DescendantsAndSelf().Elements(ns + "ActualPressure"));
            int processStatus;
            int.TryParse(GetFirstOrDefaultValue(fragment.DescendantsAndSelf().Elements(ns + "ProcessStatus")), out processStatus);
            result.Add(new object[]
            {
                new XElement("MeasurementStartingPressure", startPressure),
                new XElement("PressureLevelAmp", actualPressure),
                new XElement("DataAcquisitionStatusCode", processStatus)
            });
            return result;
        }

        private static XElement ConvertAdmittanceMeasurementCondition(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }
            var ns = fragment.GetDefaultNamespace();
            if (!fragment.Descendants(ns + "MeasurementCondition").Any())
            {
                // Element MeasurementCondition was removed, no value available.
                return null;
            }
            var hasStartPressure = fragment.Descendants(ns + "MeasurementCondition").Descendants(ns + "StartPressure").Any();
            var hasStartPressureCurve = fragment.Descendants(ns + "MeasurementCondition").Descendants(ns + "StartPressure").Elements(ns + "AdmittanceCurve").Any();
            var hasTerminalValues = fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "TerminalValues").Any();
            var result =new XElement("MeasurementStateSummary");
            var measurementStartingPressure = !hasStartPressure || hasStartPressureCurve ? "None" : GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "StartPressure"));
            var dataAcquisitionStatusCode = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "ProcessStatus"));
            var pressureLevelAmp = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "ActualPressure"));
            var filteringCoeffRoughness = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "Frequency"));
            var socFilteringAlgoFunctionCoefficient = hasTerminalValues
                ? GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "TerminalValues")) : "GUK94_NoReflex";
            var socFilteringAlgoFunctionMethod = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "SocFilteringAlgoFunctionMethod"));
            var frequencyUnit = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "AdmittanceProbe"));

            var currentVersionEpisodeCalculationCurveNewMethodEx = ConvertCanalVolume(fragment.Descendants(ns + "MeasurementCondition").Elements(ns + "CanalVolume").FirstOrDefault())
                                                                   ?? GetFormat500DefaultCanalVolume();
            result.Add(new object[]
            {
                measurementStartingPressure != null
                    ? new XElement("StartPressure", measurementStartingPressure)
                    : null,
                dataAcquisitionStatusCode != null
                    ? new XElement("ProcessStatus",
                        dataAcquisitionStatusCode)
                    : null,
                pressureLevelAmp != null ? new XElement("ActualPressure", pressureLevelAmp) : null,
                filteringCoeffRoughness != null
                    ? new XElement("Frequency", filteringCoeffRoughness)
                    : null,
                socFilteringAlgoFunctionCoefficient != null
                    ? new XElement("TerminalValues", socFilteringAlgoFunctionCoefficient)
                    : null,
                socFilteringAlgoFunctionMethod != null
                    ? new XElement("SocFilteringAlgoFunctionMethod", socFilteringAlgoFunctionMethod)
                    : null,
                frequencyUnit != null ? new XElement("AdmittanceProbe", frequencyUnit) : null,
                currentVersionEpisodeCalculationCurveNewMethodEx.HasElements
                    ? new XElement("ExtensionAreaOfEpisodeCalculationCurve",
                        currentVersionEpisodeCalculationCurveNewMethodEx.DescendantsAndSelf("Frequency"),
                        currentVersionEpisodeCalculationCurveNewMethodEx.DescendantsAndSelf("FrequencyUnit"))
                    : null
            });
            return result;
        }

        private static XElement GetFormat500DefaultCanalVolume()
        {
            var result = new XElement("ConductiveCanalVolume");
            result.Add(new XElement("ScalarValueFrequencyExpressed",
                new XElement("Frequency", 1),
                new XElement("FrequencyUnit", "cm3")));
            result.Add(new XElement("ScalarValueCommon",
                new XElement("FormattedString", "1.0cm3"),
                new XElement("ValueSystemUsed", "cm3")));
            return result;
        }

        private static string FixInvalidEnum(string unitValueName)
        {
            return unitValueName == "NA" ? "cm3" : unitValueName;
        }

        private class ReflexCurveData
        {
            public int GroupNumber { get; set; }

            public XElement ReflexTest { get; set; }

            public string SignalLevel { get; set; }
        }
    }
}
