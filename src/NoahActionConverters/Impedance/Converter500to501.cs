/*
 * Rewrites an XML document of data standard 500 into the standard 501 layout and returns it as
 * bytes, or returns null when the input has no root element or the conversion throws. Convert
 * builds an empty 501 document and carries over the source-standard attribute. It then runs four
 * section converters in turn: tympanometry tests, reflex curves, and Eustachian tube function for
 * intact and for perforated ear drums. Each section reads the 500 document through its default
 * namespace and appends finished elements to the 501 root, so the two documents are the only state
 * the sections share. Compliance values are scaled by ValueConverter with their unit, and most
 * sections choose a single-argument or two-argument layout depending on whether any second
 * compliance argument is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Privevex.Noah.ActionConverters;
using log4net;

namespace NoahActionConverters.Impedance
{
    /// <summary>
    /// Holds no state: Convert is the only instance method and every helper is static, so one
    /// instance can convert any number of documents.
    /// </summary>
    internal class Converter500To501
    {

        /// <summary>
        /// Each section runs inside Execute, so a section that throws is logged and skipped while
        /// the others still contribute. Only an exception thrown outside those wrappers makes this
        /// method log it and return null.
        /// </summary>
        internal byte[] Convert(byte[] publicData)
        {
            try
            {
                var doc500 = XDocumentUtils.GetXDocument(publicData);
                // A document without a root returns null without logging, so the return value
                // alone does not tell this case apart from a failed conversion.
                if (doc500.Root == null)
                {
                    return null;
                }

                var doc501 = XDocumentUtils.GetNewImpedanceDocument(501);
                // If the 500 document was itself produced by an earlier conversion, its
                // ConvertedFromDataStandard value is kept; otherwise 500 is recorded. For example,
                // a source attribute of "400" yields "400" on the new document, while a missing or
                // empty attribute yields "500".
                var convertedFromDataStandardAttribute =
                    XDocumentUtils.GetRootAttribute(doc500, "ConvertedFromDataStandard");
                XDocumentUtils.UpdateConvertedFromDataStandardAttribute(
                    doc501,
                    string.IsNullOrEmpty(convertedFromDataStandardAttribute)
                        ? 500.ToString()
                        : convertedFromDataStandardAttribute);

                // The call order fixes the order of the sections under the 501 root: TympTest
                // elements first, then CW1 elements, then the intact and perforated Eustachian
                // tube tests. Execute receives Convert as its caller name for all four calls, so
                // which section failed shows only in the logged exception.
                Execute(() => ConvertTympTestData(doc501, doc500));
                Execute(() => ConvertReflexData(doc501, doc500));
                Execute(() => ConvertEustachianTubeFunctionIntactEarDrumTestData(doc501, doc500));
                Execute(() => ConvertEustachianTubeFunctionPerforatedEarDrumTestData(doc501, doc500));

                // Runs only after all four sections have been appended, so it applies to the whole
                // converted document.
                XDocumentUtils.RemoveEmptyElements(doc501);
                XDocumentUtils.RemoveEmptyNamespaces(doc501);

                // Serialized without indentation or added whitespace.
                return XDocumentUtils.GetByteArray(doc501, SaveOptions.DisableFormatting);
            }
            catch (Exception exception)
            {
                // Logged at error level; control then falls through to the null return.
                ActionLog.log.ErrorFormat("Impedance_500To501.Convert failed in {0}", exception);
            }

            return null;
        }

        /// <summary>
        /// Runs one section and logs any exception instead of rethrowing it, so one broken section
        /// cannot stop the rest. CallerMemberName fills callerName with the member that calls
        /// Execute, not with the method named inside the lambda.
        /// </summary>
        private static void Execute(Action action, [CallerMemberName] string callerName = "")
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ActionLog.log.ErrorFormat("Converter {0}: {1}", callerName, exception);
            }
        }

        /// <summary>
        /// Builds one TympTest element in the 501 namespace for each TympTestsData found anywhere
        /// in the 500 document, and appends it to the 501 root only if it ends up with children.
        /// Each part is added only when present. The curve, ECV, gradient and measurement parts
        /// must have child elements, and the three scalar values are copied as text from their
        /// first occurrence. Elements returned by the helpers carry no namespace, whereas TympTest
        /// and the scalar elements created here use the 501 default namespace.
        /// </summary>
        private static void ConvertTympTestData(XDocument doc501, XDocument doc500)
        {
            var ns500 = doc500.Root?.GetDefaultNamespace();
            var ns501 = doc501.Root?.GetDefaultNamespace();

            foreach (var elementToConvert in doc500.Descendants(ns500 + "TympTestsData"))
            {
                // Returns null when the source has no ComplianceCurve. Otherwise it returns a
                // ComplianceCurveWithPnRatioAdjustedToZero wrapper, which always has children and
                // is therefore added.
                var complianceCurveElement = ConvertComplianceCurve(elementToConvert.Element(ns500 + "ComplianceCurve"));
                // The empty element passed in becomes the root of the result, so it decides the
                // output name. Null comes back when the source is missing or has no
                // ArgumentCompliance1 anywhere inside it.
                var equivalentVolumeComplianceCurveElement = ConvertAdmittanceType(
                    elementToConvert.Element(ns500 + "EquivalentVolumeComplianceCurve"),
                    new XElement("EquivalentVolumeComplianceCurve"));
                var ecvCurveWithPnRatioAdjustedToZeroElement = ConvertAdmittanceType(
                    elementToConvert.Element(ns500 + "ECVCurveWithPnRatioAdjustedToZero"),
                    new XElement("ECVCurveWithPnRatioAdjustedToZero"));
                // An empty Gradient, returned for a source without TvPressure, fails the
                // HasElements test below and is left out.
                var gradientElement = ConvertGradient(elementToConvert.Element(ns500 + "Gradient"));

                var fragmentToConvert501 = new XElement(ns501 + "TympTest");

                if (complianceCurveElement is {HasElements: true})
                {
                    fragmentToConvert501.Add(complianceCurveElement);
                }

                if (equivalentVolumeComplianceCurveElement is {HasElements: true})
                {
                    fragmentToConvert501.Add(equivalentVolumeComplianceCurveElement);
                }

                if (ecvCurveWithPnRatioAdjustedToZeroElement is {HasElements: true})
                {
                    fragmentToConvert501.Add(ecvCurveWithPnRatioAdjustedToZeroElement);
                }

                if (gradientElement is {HasElements: true})
                {
                    fragmentToConvert501.Add(gradientElement);
                }

                // Only the first TvPressure is copied, as raw text without unit conversion;
                // TvFrequency and PrefLevel are handled the same way.
                var tvPressure = elementToConvert.Elements(ns500 + "TvPressure").FirstOrDefault();
                if (tvPressure != null)
                {
                    fragmentToConvert501.Add(new XElement(ns501 + "TvPressure", tvPressure.Value));
                }

                var tvFrequency = elementToConvert.Elements(ns500 + "TvFrequency").FirstOrDefault();
                if (tvFrequency != null)
                {
                    fragmentToConvert501.Add(new XElement(ns501 + "TvFrequency", tvFrequency.Value));
                }

                var prefLevel = elementToConvert.Elements(ns500 + "PrefLevel").FirstOrDefault();
                if (prefLevel != null)
                {
                    fragmentToConvert501.Add(new XElement(ns501 + "PrefLevel", prefLevel.Value));
                }

                // Returns null for a missing or childless source, and the pattern check below
                // covers null as well.
                var measurementConditionElement =
                    ConvertMeasurementCondition(elementToConvert.Element(ns500 + "MeasurementCondition"));

                if (measurementConditionElement is {HasElements: true})
                {
                    fragmentToConvert501.Add(measurementConditionElement);
                }

                // TympTest is never null here; the check drops it when none of the parts above
                // were added.
                if (fragmentToConvert501 is {HasElements: true})
                {
                    doc501.Root.Add(fragmentToConvert501);
                }
            }
        }

        /// <summary>
        /// Appends the CW1 elements built by ConvertReflexCurves to the 501 root in the order of
        /// their source groups.
        /// </summary>
        private static void ConvertReflexData(XDocument doc501, XDocument doc500)
        {
            var fragments501 = ConvertReflexCurves(doc501, doc500);
            foreach (var fragment in fragments501)
            {
                if (doc501.Root != null)
                {
                    doc501.Root.Add(fragment);
                }
            }
        }

        /// <summary>
        /// Runs only when the 500 document contains at least one
        /// EustachianTubeFunctionIntactEarDrum element, and then creates exactly one
        /// EustachianTubeFunctionIntactEarDrumTest. Its contents are gathered from every
        /// EustachianTubeFunctionTestRawData in the whole document, not from beneath the element
        /// that was found. They are added in this order: one converted compliance curve per source
        /// curve, all Time values, the first ECV curve, and the first measurement condition.
        /// </summary>
        private static void ConvertEustachianTubeFunctionIntactEarDrumTestData(XDocument doc501, XDocument doc500)
        {
            var ns500 = doc500.Root?.GetDefaultNamespace();
            var ns501 = doc501.Root?.GetDefaultNamespace();
            var eustachianTubeFunctionIntactEarDrumElements = doc500.Descendants(ns500 + "EustachianTubeFunctionIntactEarDrum").ToList();
            if (eustachianTubeFunctionIntactEarDrumElements.Count == 0)
            {
                return;
            }

            if (doc501.Root != null)
            {
                // The new element is looked up again by name. Element returns the first match,
                // which is this one because no other code here adds an element of that name.
                doc501.Root.Add(new XElement(ns501 + "EustachianTubeFunctionIntactEarDrumTest"));
                var newRoot501Element = doc501.Root.Element(ns501 + "EustachianTubeFunctionIntactEarDrumTest");

                // Each matching element is converted on its own, so two source curves give two
                // ComplianceCurveWithPnRatioAdjustedToZero children. If an element has no
                // ComplianceUnit, ConvertComplianceCurve throws and Execute logs the section. The
                // test element already added to the root stays in place, with whatever was added
                // before the exception.
                foreach (var element in doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "CompliacneEustachianTubeFunctionIntactEarDrum"))
                {
                    if (element != null)
                    {
                        var complianceCurveElement = ConvertComplianceCurve(element);
                        if (complianceCurveElement != null && newRoot501Element != null)
                        {
                            newRoot501Element.Add(complianceCurveElement);
                        }
                    }
                }

                // Time values keep their source text and come after all the compliance curves.
                foreach (var element in doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "TimeEustachianTubeFunctionIntactEarDrum"))
                {
                    if (element != null && newRoot501Element != null)
                    {
                        newRoot501Element.Add(new XElement(ns501 + "Time", element.Value));
                    }
                }

                // Only the first EcvCurveEustachianTubeFunctionIntactEarDrum in the document is
                // used. It is written under the name ECVCurveWithPnRatioAdjustedToZero, and
                // nothing is added when the converter returns null.
                var equivalentVolumeComplianceCurveElement = ConvertAdmittanceType(
                    doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Descendants(ns500 + "EcvCurveEustachianTubeFunctionIntactEarDrum").FirstOrDefault(), new XElement("ECVCurveWithPnRatioAdjustedToZero"));

                if (equivalentVolumeComplianceCurveElement != null && newRoot501Element != null)
                {
                    newRoot501Element.Add(equivalentVolumeComplianceCurveElement);
                }

                var measurementConditionElement = ConvertMeasurementCondition(
                    doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Descendants(ns500 + "MeasurementConditionEustachianTubeFunctionIntactEarDrum").FirstOrDefault());

                // The early return only skips adding the condition, which is the last step of the
                // method.
                if (measurementConditionElement == null)
                {
                    return;
                }

                if (newRoot501Element != null)
                {
                    newRoot501Element.Add(measurementConditionElement);
                }
            }
        }

        /// <summary>
        /// Uses the same trigger and the same document-wide gathering as the intact-ear-drum
        /// method, but builds the compliance points here directly. Each source point becomes a
        /// ComplianceCurvePoint with Pressure and Compliance copied as raw text, with no unit
        /// conversion and no layout choice. Then come all Time, PnRatio and PrefLevel values, each
        /// group in document order, and finally the first admittance value as EcvAtPressure.
        /// </summary>
        private static void ConvertEustachianTubeFunctionPerforatedEarDrumTestData(XDocument doc501, XDocument doc500)
        {
            var ns500 = doc500.Root?.GetDefaultNamespace();
            var ns501 = doc501.Root?.GetDefaultNamespace();
            var eustachianTubeFunctionPerforatedEarDrumElements = doc500.Descendants(ns500 + "EustachianTubeFunctionPerforatedEarDrum").ToList();
            if (eustachianTubeFunctionPerforatedEarDrumElements.Count == 0)
            {
                return;
            }

            if (doc501.Root != null)
            {
                doc501.Root.Add(new XElement(ns501 + "EustachianTubeFunctionPerforatedEarDrumTest"));
                var newRoot501Element = doc501.Root.Element(ns501 + "EustachianTubeFunctionPerforatedEarDrumTest");

                foreach (var element in doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "CompliacneEustachianTubeFunctionPerforatedEarDrum"))
                {
                    if (element != null)
                    {
                        var pressure = element.Element(ns500 + "EustachianTubePressurePerforatedEarDrum");
                        // A missing pressure or compliance leaves null in the content array. LINQ
                        // to XML ignores null content, so the point gets only the parts that exist
                        // and may end up empty.
                        var pressureElement = pressure != null ? new XElement(ns501 + "Pressure", pressure.Value) : null;
                        var compliance = element.Element(ns500 + "ComplianceEustachianTubeFunctionPerforatedEarDrum");
                        var complianceElement = compliance != null ? new XElement(ns501 + "Compliance", compliance.Value) : null;

                        if (newRoot501Element != null)
                        {
                            newRoot501Element.Add(new XElement(ns501 + "ComplianceCurvePoint", new object[] { pressureElement, complianceElement }));
                        }
                    }
                }

                foreach (var element in doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "TimeEustachianTubeFunctionPerforatedEarDrum"))
                {
                    if (element != null && newRoot501Element != null)
                    {
                        newRoot501Element.Add(new XElement(ns501 + "Time", element.Value));
                    }
                }

                foreach (var element in doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "PnRatioEustachianTubeFunctionPerforatedEarDrum"))
                {
                    if (element != null && newRoot501Element != null)
                    {
                        newRoot501Element.Add(new XElement(ns501 + "PnRatio", element.Value));
                    }
                }

                foreach (var element in doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "PrefLevelEustachianTubeFunctionPerforatedEarDrum"))
                {
                    if (element != null && newRoot501Element != null)
                    {
                        newRoot501Element.Add(new XElement(ns501 + "PrefLevel", element.Value));
                    }
                }

                // Only the first admittance element is used, copied as text; without one the
                // method ends with nothing more added.
                var admittanceElement = doc500.Descendants(ns500 + "EustachianTubeFunctionTestRawData").Elements(ns500 + "AdmittanceEustachianTubeFunctionPerforatedEarDrum").FirstOrDefault();
                if (admittanceElement == null)
                {
                    return;
                }

                if (newRoot501Element != null)
                {
                    newRoot501Element.Add(new XElement(ns501 + "EcvAtPressure", admittanceElement.Value));
                }
            }
        }

        /// <summary>
        /// Returns null for a null argument. Otherwise it returns a pair holding the text of
        /// ArgumentCompliance1 and ArgumentCompliance2 from the first ComplianceUnit at or below
        /// the argument. A missing child gives null, and no ComplianceUnit at all gives two nulls.
        /// Callers pass a ComplianceUnit element itself, which DescendantsAndSelf also matches. For
        /// example, a ComplianceUnit with children "Ml" and "UL" yields ("Ml", "UL").
        /// </summary>
        private static Tuple<string, string> GetComplianceUnit(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();

            // The query is deferred and runs once for each FirstOrDefault call below, reading the
            // same first element both times.
            var pairs = fragment.DescendantsAndSelf(ns + "ComplianceUnit").Select(x => new
            {
                argumentCompliance1 = (string)x.Element(ns + "ArgumentCompliance1"),
                argumentCompliance2 = (string)x.Element(ns + "ArgumentCompliance2")
            });

            var argumentCompliance1 = pairs.FirstOrDefault()?.argumentCompliance1;
            var argumentCompliance2 = pairs.FirstOrDefault()?.argumentCompliance2;

            return new Tuple<string, string>(argumentCompliance1, argumentCompliance2);
        }

        /// <summary>
        /// Converts one source compliance curve into ComplianceCurveWithPnRatioAdjustedToZero,
        /// which holds a ComplianceCurve with ComplianceCurvePoints and ComplianceUnitYAxis. Points
        /// without an AnalyticalPoint are dropped. Both compliance arguments are scaled by
        /// ValueConverter with their own unit, and the pressure text is copied unchanged. The
        /// two-argument layout is used when any converted second argument is away from zero;
        /// otherwise each point carries a single Compliance.
        /// </summary>
        private static XElement ConvertComplianceCurve(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();
            // Units come from the first ComplianceUnit anywhere under the curve, and argument 1
            // and argument 2 each have their own unit.
            var complianceUnit = GetComplianceUnit(fragment.Descendants(ns + "ComplianceUnit").FirstOrDefault());

            // ArgumentCompliance1 is cast to int, so it must be present and hold integer text; a
            // missing ArgumentCompliance2 counts as 0. The query is deferred, so Count and the
            // foreach below each run the conversions again, with the same result.
            var pairs = fragment.Descendants(ns + "ComplianceCurvePoint").Select(x => new {x, xElement = x.Element(ns + "AnalyticalPoint")})
                .Where(b => b.xElement != null).Select(b => new
                {
                    pressure = (string)b.x.Element(ns + "ArgumentOfTvPressureSetCompliance"),
                    argumentCompliance1 =
                        ValueConverter.GetFormat501ComplianceValue((int)b.xElement.Element(ns + "ArgumentCompliance1"),
                            complianceUnit.Item1),
                    argumentCompliance2 =
                        ValueConverter.GetFormat501ComplianceValue((int?)b.xElement.Element(ns + "ArgumentCompliance2") ?? 0,
                            complianceUnit.Item2)
                });
            // Example: converted second arguments of 0, 0 and 0.4 give the two-argument layout for
            // every point. If all are zero, or within 1e-9 of zero, every point uses the single
            // layout. The test looks at values after unit conversion.
            var complianceCurvePointValue = pairs.Count(p => !IsZeroish(p.argumentCompliance2)) > 0;
            var complianceCurvePointsElement = complianceCurvePointValue
                ? new XElement("ComplianceCurvePoints")
                : new XElement("ComplianceCurvePoints");
            foreach (var point in pairs)
            {
                // In the two-argument layout each point has Pressure, Compliance1 and Compliance2.
                // In the single layout it has Pressure and Compliance, with Compliance taken from
                // argument 1.
                var complianceCurvePointElement = complianceCurvePointValue
                    ? new XElement("ComplianceCurvePoint",
                        new XElement("Pressure", point.pressure),
                        new XElement("Compliance1", point.argumentCompliance1),
                        new XElement("Compliance2", point.argumentCompliance2))
                    : new XElement("ComplianceCurvePoint",
                        new XElement("Pressure", point.pressure),
                        new XElement("Compliance", point.argumentCompliance1));
                complianceCurvePointsElement.Add(complianceCurvePointElement);
            }

            // The units are read again from all ComplianceUnit elements, but only the first is
            // used below, and First() throws when the curve has none.
            var unitAbbreviations = fragment.Descendants(ns + "ComplianceUnit").Select(x => new
            {
                argumentCompliance1 = (string)x.Element(ns + "ArgumentCompliance1"),
                argumentCompliance2 = (string)x.Element(ns + "ArgumentCompliance2")
            });

            // The axis layout follows the point layout: two unit names for two arguments, one for
            // one. A unit name of exactly "UL" is written as "ul".
            var complianceUnitYAxisElement = complianceCurvePointValue
                ? new XElement("ComplianceUnitYAxis",
                    new XElement("ComplianceUnitAbbreviationOnCurveArgument1",
                        FixInvalidEnum((string)unitAbbreviations.First().argumentCompliance1)),
                    new XElement("ComplianceUnitAbbreviationOnCurveArgument2",
                        FixInvalidEnum((string)unitAbbreviations.First().argumentCompliance2)))
                : new XElement("ComplianceUnitYAxis",
                    new XElement("ComplianceUnitAbbreviationOnCurveArgument",
                        FixInvalidEnum((string)unitAbbreviations.First().argumentCompliance1)));

            return complianceCurvePointValue
                ? new XElement("ComplianceCurveWithPnRatioAdjustedToZero", new XElement("ComplianceCurve",
                    complianceCurvePointsElement, complianceUnitYAxisElement))
                : new XElement("ComplianceCurveWithPnRatioAdjustedToZero",
                    new XElement("ComplianceCurve", complianceCurvePointsElement, complianceUnitYAxisElement));
        }

        /// <summary>
        /// Builds one CW1 element per TimeOfDataOfReflexMeasurementGroup, in document order. Each
        /// group's CW1Curve points are first parsed into ReflexPoint500 values, which also decides
        /// the layout, and are then written as TimePoint elements inside a ReflexCurve. A reflex
        /// test result is added when the group has a DecayState child, and an impedance measurement
        /// condition is added when one exists. Here the layout flag tests the raw second argument
        /// before unit conversion, whereas ConvertComplianceCurve tests the converted value.
        /// </summary>
        private static List<XElement> ConvertReflexCurves(XDocument doc501, XDocument doc500)
        {
            // Shared across all groups and cleared at the start of each one.
            var cw1Collection = new List<ReflexPoint500>();

            var ns500 = doc500.Root?.GetDefaultNamespace();

            var ns501 = doc501.Root?.GetDefaultNamespace();
            var fragments501 = new List<XElement>();
            foreach (var fragment500 in doc500.Descendants(ns500 + "TimeOfDataOfReflexMeasurementGroup")
                .ToList())
            {
                var cw1Element = new XElement(ns501 + "CW1");

                var reflexElements =
                    fragment500.Descendants(ns500 + "CW1CurveOfReflexMeasurementGroup").Descendants(ns500 + "CW1Curve")
                        .ToList();

                var convert = false;
                // Without Clear, points from earlier groups would be written again into this
                // group's curve. The convert flag is reset for the same reason, so each group
                // picks its layout on its own.
                cw1Collection.Clear();

                foreach (var reflexElement in reflexElements)
                {
                    var timeTag = reflexElement.Element(ns500 + "Time");
                    var time = timeTag?.Value;
                    var cmpTag = reflexElement.Element(ns500 + "AnalyticalPoint");
                    var cmp1Tag = cmpTag?.Element(ns500 + "ArgumentCompliance1");
                    var cmp2Tag = cmpTag?.Element(ns500 + "ArgumentCompliance2");
                    var argument1 = cmp1Tag?.Value;
                    var argument2 = cmp2Tag?.Value;

                    // A point with neither argument is still kept, with null compliance, so its
                    // time still appears in the output.
                    if (argument1 != null || argument2 != null)
                    {
                        var reflexCurvePoint = new ReflexPoint500
                        {
                            Time = ValueConverter.GetValueOrNull<double>(time),
                            ArgumentCompliance1 = ValueConverter.GetValueOrNull<int>(argument1),
                            ArgumentCompliance2 = ValueConverter.GetValueOrNull<int>(argument2)
                        };

                        cw1Collection.Add(reflexCurvePoint);

                        // The flag turns on at the first point whose second argument parses to a
                        // nonzero value, and stays on for the rest of the group. Example: second
                        // arguments of "0", missing and "12" give the two-argument layout, while
                        // "0" everywhere keeps the single layout.
                        if (reflexCurvePoint.ArgumentCompliance2.HasValue && !convert && argument2 != null && reflexCurvePoint.ArgumentCompliance2.Value != 0)
                            {
                                convert = true;
                            }

                    }
                    else
                    {
                        cw1Collection.Add(new ReflexPoint500
                        {
                            Time = ValueConverter.GetValueOrNull<double>(time), ArgumentCompliance1 = null,
                            ArgumentCompliance2 = null
                        });
                    }
                }

                // Falls back to ("Ml", "UL") only when the group has no ComplianceUnit under
                // CW1CurveOfReflexMeasurementGroup. A ComplianceUnit that lacks a child gives null
                // for that unit instead.
                var complianceUnit =
                    GetComplianceUnit(fragment500.Descendants(ns500 + "CW1CurveOfReflexMeasurementGroup").Descendants(ns500 + "ComplianceUnit").FirstOrDefault()) ??
                    new Tuple<string, string>("Ml", "UL");
                var cw1Points = new List<XElement>();

                foreach (var cw1 in cw1Collection)
                {
                    // A null time produces an empty Time element; Time is not left out.
                    var newTimeElement = new XElement(ns501 + "TimePoint", new XElement(ns501 + "Time", cw1.Time));
                    double argument1 = 0;
                    double argument2 = 0;

                    // Both arguments are converted only when both are present, or argument 1 alone in
                    // the single-argument layout. In the two-argument layout, a point missing either
                    // one is written as 0 and 0.
                    if (cw1.ArgumentCompliance1 != null && (cw1.ArgumentCompliance2 != null || !convert))
                    {
                        // argument2 is computed in both layouts, from 0 when absent, but only the
                        // two-argument branch below writes it.
                        argument1 = ValueConverter.GetFormat501ComplianceValue((int)cw1.ArgumentCompliance1,
                            complianceUnit.Item1);
                        argument2 = ValueConverter.GetFormat501ComplianceValue(cw1.ArgumentCompliance2 ?? 0,
                            complianceUnit.Item2);
                    }


                    if (convert)
                    {
                        newTimeElement.Add(new XElement(ns501 + "ArgumentCompliance1", argument1),
                            new XElement(ns501 + "ArgumentCompliance2", argument2));
                    }
                    else
                    {
                        // In the single-argument layout, a point missing argument 1 gets a TimePoint
                        // with only its time.
                        if (cw1.ArgumentCompliance1 != null)
                        {
                            newTimeElement.Add(new XElement(ns501 + "ArgumentCompliance", argument1));
                        }
                    }

                    cw1Points.Add(newTimeElement);
                }

                // Only an exact "UL" unit is changed, to "ul", so with the fallback pair the
                // second unit becomes "ul".
                var convertedComplianceUnit1 = FixInvalidEnum(complianceUnit.Item1);
                var convertedComplianceUnit2 = FixInvalidEnum(complianceUnit.Item2);

                var complianceUnitYAxis = convert
                    ? new XElement(ns501 + "ComplianceUnitYAxis",
                        new XElement(ns501 + "ComplianceUnitAbbreviationOnCurveArgument1",
                            convertedComplianceUnit1),
                        new XElement(ns501 + "ComplianceUnitAbbreviationOnCurveArgument2",
                            convertedComplianceUnit2))
                    : new XElement(ns501 + "ComplianceUnitYAxis",
                        new XElement(ns501 + "ComplianceUnitAbbreviationOnCurveArgument",
                            convertedComplianceUnit1));

                // The two-argument curve gets StartPoint and EndPoint elements, both 0, between
                // the point list and the axis; the single-argument curve has neither.
                // ComplianceCurve, StartPoint and EndPoint are created without a namespace.
                var reflexComplianceCurve = convert
                    ? new XElement(ns501 + "ReflexCurve", new XElement("ComplianceCurve",
                        new XElement(ns501 + "TimePointList", cw1Points), new XElement("StartPoint", 0),
                        new XElement("EndPoint", 0), complianceUnitYAxis))
                    : new XElement(ns501 + "ReflexCurve", new XElement("ComplianceCurve",
                        new XElement(ns501 + "TimePointList", cw1Points),
                        complianceUnitYAxis));

                cw1Element.Add(reflexComplianceCurve);

                // Only a DecayState directly under the group enables the result.
                // ConvertResultOfReflexTest then reads it again and may still return null.
                var decayElements = fragment500.Elements(ns500 + "DecayState");
                var decayElement = decayElements.FirstOrDefault();
                if (decayElement != null)
                {
                    var convertedResultOfReflexTestElement = ConvertResultOfReflexTest(fragment500);
                    if (convertedResultOfReflexTestElement != null)
                    {
                        cw1Element.Add(convertedResultOfReflexTestElement);
                    }
                }

                // A group with no ImpedanceMeasurementCondition yields null here, and adding null
                // content leaves CW1 unchanged.
                var measurementConditionElement = ConvertImpedanceMeasurementCondition(fragment500);
                cw1Element.Add(measurementConditionElement);

                fragments501.Add(cw1Element);
            }

            return fragments501;
        }

        /// <summary>
        /// Maps the group's DecayState to a result element according to the first ReflexType under
        /// CW1CurveOfReflexMeasurementGroup. For any other reflex type, including none, HalfReached
        /// gives ReflexTestResult with HalfValue and Invalid gives Invalid. For
        /// SpecialHearingLevel, HalfReached gives SuspensionTestResult with Half and Manual gives
        /// AfterTenSeconds; any other value except Specified or Unspecified is copied into a nested
        /// DecayState. For SpecialFreeField every value is copied into NoReflexAmount. All
        /// remaining cases return null.
        /// </summary>
        private static XElement ConvertResultOfReflexTest(XElement reflexTest)
        {
            if (reflexTest == null)
            {
                return null;
            }

            var ns = reflexTest.GetDefaultNamespace();

            var decayState = reflexTest.Elements(ns + "DecayState").FirstOrDefault();
            var reflexType =
                GetFirstOrDefaultValue(reflexTest.Descendants(ns + "CW1CurveOfReflexMeasurementGroup").Elements(ns + "ReflexType"));

            // Other reflex types with a value such as Manual pass none of the later tests, since
            // those need one of the two special types, and so end with null.
            if (decayState != null && reflexType != "SpecialFreeField" && reflexType != "SpecialHearingLevel") // Quick and easy way to catch bad samples
            {
                if (decayState.Value == "HalfReached" || decayState.Value == "Invalid")
                {
                    string convertedState = null;

                    if (decayState.Value == "Invalid")
                    {
                        convertedState = "Invalid";
                    }

                    if (decayState.Value == "HalfReached")
                    {
                        convertedState = "HalfValue";
                    }

                    return new XElement("ReflexTestResult",
                        new XElement("DecayState", convertedState));
                }
            }

            if (decayState != null && reflexType == "SpecialHearingLevel")
            {
                if (decayState.Value == "HalfReached" || decayState.Value == "Manual")
                {
                    string convertedState = null;

                    if (decayState.Value == "HalfReached")
                    {
                        convertedState = "Half";
                    }

                    if (decayState.Value == "Manual")
                    {
                        convertedState = "AfterTenSeconds";
                    }

                    return new XElement("SuspensionTestResult",
                        new XElement("DecayState", convertedState));
                }
            }

            // Reached for SpecialHearingLevel values other than HalfReached and Manual. Example:
            // "Unknown" gives a DecayState containing a DecayState of "Unknown", while "Specified"
            // gives null.
            if (decayState != null && reflexType == "SpecialHearingLevel" && decayState.Value != "Specified" && decayState.Value != "Unspecified")
            {
                return new XElement("DecayState",
                    new XElement("DecayState", decayState.Value));

            }


            // Every DecayState value for SpecialFreeField, HalfReached included, is copied
            // unchanged.
            if (decayState != null && reflexType == "SpecialFreeField")
            {
                return new XElement("NoReflexAmount", new XElement("NoReflexAmount", decayState.Value));
            }

            return null;
        }

        /// <summary>
        /// Fills the supplied root element with a ComplianceCurve converted from the source and
        /// returns that same element; it returns null when the source is null or has no
        /// ArgumentCompliance1 descendant. The two-argument layout is chosen when any
        /// ComplianceValueForType has an ArgumentCompliance2 that converts to a nonzero integer;
        /// text that is not an integer makes Convert.ToInt32 throw. Argument 1 is scaled with
        /// ComplianceUnitAbbreviation and argument 2 with ComplianceUnit, and those unit names are
        /// written to the axis.
        /// </summary>
        private static XElement ConvertAdmittanceType(XElement fragment, XElement newFragmentRootElement)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();

            if (fragment.Descendants(ns + "ArgumentCompliance1").Any())
            {
                var convert = fragment.Descendants(ns + "ComplianceValueForType").Count(p =>
                {
                    var argument2Element = p.Element(ns + "ArgumentCompliance2");
                    return argument2Element != null && System.Convert.ToInt32(argument2Element.Value) != 0;
                }) > 0;
                
                var valuesFromComplianceType = GetComplianceTypeValues(fragment);

                // When neither argument is found under a ComplianceValueForType, both are set to
                // the text "Pression" before the integer conversion below.
                if (valuesFromComplianceType["Argument1"] == null && valuesFromComplianceType["Argument2"] == null)
                {
                    valuesFromComplianceType["Argument1"] = "Pression";
                    valuesFromComplianceType["Argument2"] = "Pression";
                }

                if (convert)
                {
                    // The outer constructor copies the inner XElement, so the element is fetched
                    // back by name, because the copy is the instance now attached.
                    newFragmentRootElement.Add(
                        new XElement(new XElement("ComplianceCurve")));
                    var newRootElement = newFragmentRootElement.Element("ComplianceCurve");
                    var argument1 = ValueConverter.GetFormat501ComplianceValue(
                        System.Convert.ToInt32(valuesFromComplianceType["Argument1"]), valuesFromComplianceType["ComplianceUnitAbbreviation"]);
                    var argument2 = ValueConverter.GetFormat501ComplianceValue(
                        System.Convert.ToInt32(valuesFromComplianceType["Argument2"]), valuesFromComplianceType["Unit"]);

                    if (newRootElement == null)
                    {
                        return newFragmentRootElement;
                    }

                    // Inside ComplianceCurve, ComplianceValue comes before ComplianceUnitYAxis in
                    // both layouts.
                    newRootElement.Add(new XElement("ComplianceValue", new object[]
                    {
                        new XElement("ArgumentCompliance1", argument1),
                        new XElement("ArgumentCompliance2", argument2)
                    }));

                    newRootElement.Add(new XElement("ComplianceUnitYAxis", new object[]
                    {
                        new XElement("ComplianceUnitAbbreviationOnCurveArgument1",
                            valuesFromComplianceType["ComplianceUnitAbbreviation"]),
                        new XElement("ComplianceUnitAbbreviationOnCurveArgument2",
                            valuesFromComplianceType["Unit"])
                    }));
                }
                else
                {
                    newFragmentRootElement.Add(
                        new XElement(new XElement("ComplianceCurve")));
                    var newRootElement = newFragmentRootElement.Element("ComplianceCurve");
                    var argument1 = ValueConverter.GetFormat501ComplianceValue(
                        System.Convert.ToInt32(valuesFromComplianceType["Argument1"]), valuesFromComplianceType["ComplianceUnitAbbreviation"]);

                    if (newRootElement == null)
                    {
                        return newFragmentRootElement;
                    }

                    // The single layout writes only argument 1, as ArgumentCompliance, with one
                    // unit name on the axis.
                    newRootElement.Add(new XElement("ComplianceValue",
                        new XElement("ArgumentCompliance", argument1)));

                    newRootElement.Add(new XElement("ComplianceUnitYAxis",
                        new XElement("ComplianceUnitAbbreviationOnCurveArgument",
                            valuesFromComplianceType["ComplianceUnitAbbreviation"])));
                }

                return newFragmentRootElement;
            }

            return null;
        }

        /// <summary>
        /// Converts a gradient. It returns null for a null source, and an empty Gradient, which
        /// callers drop, when no TvPressure is present. Otherwise it reads the first
        /// TvPressureOfMinimumGradient, the first ArgumentCompliance1 of MinimumGradient and the
        /// text of the first direct ComplianceUnit child; First() throws when any of them is
        /// missing. The two-argument layout, chosen when a MinimumGradient has a nonzero
        /// ArgumentCompliance2, writes the pressure and the compliance and repeats the single unit
        /// for both axis arguments. The single layout writes only the compliance, nested in an
        /// inner Gradient.
        /// </summary>
        private static XElement ConvertGradient(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();

            if (!fragment.Descendants(ns + "TvPressure").Any())
            {
                return new XElement("Gradient");
            }

            var gradientElement = new XElement("Gradient");
            var convert = fragment.Descendants(ns + "MinimumGradient").Count(p =>
            {
                var argument2Element = p.Element(ns + "ArgumentCompliance2");
                return argument2Element != null && System.Convert.ToInt32(argument2Element.Value) != 0;
            }) > 0;

            object tvPressureOfMinimumGradient = fragment.Descendants(ns + "TvPressure").Elements(ns + "TvPressureOfMinimumGradient").First().Value;
            object compOfMinimumGradient =  fragment.Descendants(ns + "MinimumGradient").Elements(ns + "ArgumentCompliance1").First().Value;

            // The unit is the whole text of ComplianceUnit, and only "UL" is rewritten, to "ul".
            var complianceUnit = fragment.Elements(ns + "ComplianceUnit").First().Value;
            complianceUnit = FixInvalidEnum(complianceUnit);

            // Values that parse as integers are converted: the pressure unscaled, the compliance
            // with the compliance unit. Any other text is written unchanged.
            if (int.TryParse(tvPressureOfMinimumGradient.ToString(), out var compliance))
            {
                tvPressureOfMinimumGradient = compliance;
            }

            if (int.TryParse(compOfMinimumGradient.ToString(), out compliance))
            {
                // Example: compliance text "45" is parsed to 45 and scaled with the unit, while
                // "n/a" stays "n/a".
                compOfMinimumGradient = ValueConverter.GetFormat501ComplianceValue(compliance,
                    complianceUnit);
            }

            gradientElement.Add(convert
                ? new XElement(new XElement("MinimumGradient",
                    new XElement("ComplianceCurve",
                        new XElement("TvPressureOfMinimumGradient", tvPressureOfMinimumGradient),
                        new XElement("CompOfMinimumGradient", compOfMinimumGradient))))
                : new XElement(
                    new XElement(
                        "Gradient",
                        new XElement("ComplianceCurve",
                            new XElement("CompOfMinimumGradient", compOfMinimumGradient)))));

            gradientElement.Add(convert
                ? new XElement(new XElement("GradientComplianceUnitYAxis",
                    new XElement("ComplianceUnitAbbreviationOnCurveArgument",
                        new XElement("ComplianceUnitAbbreviationOnCurveArgument1", complianceUnit),
                        new XElement("ComplianceUnitAbbreviationOnCurveArgument2", complianceUnit))))
                : new XElement(new XElement("GradientComplianceUnitYAxis",
                    new XElement("ComplianceUnitYAxis",
                        new XElement("ComplianceUnitAbbreviationOnCurveArgument", complianceUnit)))));

            return gradientElement;
        }

        /// <summary>
        /// Returns null for a null or childless source. Otherwise it builds a MeasurementCondition
        /// from the first MeasurementDate, DeviceSerialNo and MeasurementStep found as children of
        /// the source or of any element below it. Each of the three must exist, because First()
        /// throws otherwise. The date and serial number are copied as text.
        /// </summary>
        private static XElement ConvertMeasurementCondition(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();

            if (fragment.Descendants().Any() == false)
            {
                return null;
            }

            var convertedMeasurementConditionElement = new XElement("MeasurementCondition");

            var date = fragment.DescendantsAndSelf().Elements(ns + "MeasurementDate").First().Value;
            var deviceSerialNo = fragment.DescendantsAndSelf().Elements(ns + "DeviceSerialNo")
                .First().Value;
            var measurementStepValue = fragment.DescendantsAndSelf().Elements(ns + "MeasurementStep").First().Value;

            // An integer step is kept as CumulativeSensorMatrixStep with its original text;
            // anything else is replaced by the fixed PredeterminedPressureChangeStep value
            // TenLevelsPerSecond. Example: "5" gives CumulativeSensorMatrixStep 5, while "Auto"
            // gives TenLevelsPerSecond.
            convertedMeasurementConditionElement.Add(new XElement("MeasurementDate", date),
                new XElement("DeviceSerialNo", deviceSerialNo), int.TryParse(measurementStepValue, out var result)
                    ? new XElement("MeasurementStep", new XElement("CumulativeSensorMatrixStep", measurementStepValue))
                    : new XElement("MeasurementStep", new XElement("PredeterminedPressureChangeStep", "TenLevelsPerSecond")));

            return convertedMeasurementConditionElement;
        }

        /// <summary>
        /// Called with a whole reflex group, and returns null unless an
        /// ImpedanceMeasurementCondition lies somewhere below it. The values then come from the
        /// first matching elements anywhere in the group, not only from inside that element. Date,
        /// time, serial number, storage mode and probe size come from MeasurementCondition; step
        /// and tone probe frequency come from NapImpedanceMeasurementCondition.
        /// </summary>
        private static XElement ConvertImpedanceMeasurementCondition(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();
            if (fragment.Descendants(ns + "ImpedanceMeasurementCondition").Any() == false)
            {
                return null;
            }

            var convertedMeasurementConditionElement = new XElement("ImpedanceMeasurementCondition");

            var dateValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition")
                .Elements(ns + "MeasurementDate"));
            var timeValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition")
                .Elements(ns + "MeasurementTime"));
            var deviceSerialNoValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition")
                .Elements(ns + "DeviceSerialNo"));
            var modeOfMeasurementDataStorageValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition")
                .Elements(ns + "ModeOfMeasurementDataStorage"));
            var stepValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "NapImpedanceMeasurementCondition")
                .Elements(ns + "Step"));
            var probeSizeValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "MeasurementCondition")
                .Elements(ns + "ProbeSize"));
            var toneProbeFrequencyValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "NapImpedanceMeasurementCondition")
                .Elements(ns + "ToneProbeFrequency"));

            // Only the first EarCanalAdmittanceCoefficientType under ImpedanceMeasurementCondition
            // is converted, and it keeps that element name.
            var admittanceCompliance = ConvertAdmittanceType(
                fragment.Descendants(ns + "ImpedanceMeasurementCondition").Descendants(ns + "EarCanalAdmittanceCoefficientType").FirstOrDefault(),
                new XElement("EarCanalAdmittanceCoefficientType"));
            XElement ecvTypeElement = null;

            if (admittanceCompliance is {HasElements: true})
            {
                // new XElement(other) makes a deep copy, so the element added here is separate
                // from the one ConvertAdmittanceType returned.
                ecvTypeElement = new XElement(admittanceCompliance);
            }

            // Each missing value becomes null content, which LINQ to XML skips, so only found
            // values are written, always in this order. Only the date is wrapped in a Date child.
            convertedMeasurementConditionElement.Add(dateValue != null
                    ? new XElement("MeasurementDate", new XElement("Date", dateValue))
                    : null,
                timeValue != null ? new XElement("MeasurementTime", timeValue) : null,
                deviceSerialNoValue != null
                    ? new XElement("DeviceSerialNo", deviceSerialNoValue)
                    : null,
                modeOfMeasurementDataStorageValue != null
                    ? new XElement("ModeOfMeasurementDataStorage", modeOfMeasurementDataStorageValue)
                    : null,
                stepValue != null ? new XElement("Step", stepValue) : null,
                probeSizeValue != null ? new XElement("ProbeSize", probeSizeValue) : null,
                toneProbeFrequencyValue != null
                    ? new XElement("ToneProbeFrequency", toneProbeFrequencyValue)
                    : null,
                ecvTypeElement
            );

            return convertedMeasurementConditionElement;
        }

        /// <summary>
        /// Returns the Value of the first element, which is the concatenated text of all its
        /// descendants, or null for an empty sequence. Example: a Step element holding 2 gives "2".
        /// </summary>
        private static string GetFirstOrDefaultValue(IEnumerable<XElement> element)
        {
            var first = element.FirstOrDefault();
            if (first == null)
            {
                return null;
            }

            return first.Value;
        }

        /// <summary>
        /// Returns a dictionary with the keys Argument1, Argument2, ComplianceUnitAbbreviation and
        /// Unit, all four always present, whose values are strings or null. Each value is the first
        /// match across all ComplianceValueForType elements in the source, so with several such
        /// elements the values can come from different ones. Both unit names go through the
        /// UL-to-ul rule. A null source returns null.
        /// </summary>
        private static Dictionary<string, dynamic> GetComplianceTypeValues(XElement fragment)
        {
            if (fragment == null)
            {
                return null;
            }

            var ns = fragment.GetDefaultNamespace();

            var argument1Value = GetFirstOrDefaultValue(fragment.Descendants(ns + "ComplianceValueForType")
                .Elements(ns + "ArgumentCompliance1"));
            var unitAbbreviationValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "ComplianceValueForType")
                .Elements(ns + "ComplianceUnitAbbreviation"));
            var unitValue = GetFirstOrDefaultValue(fragment.Descendants(ns + "ComplianceValueForType")
                .Elements(ns + "ComplianceUnit"));
            var argument2Value = GetFirstOrDefaultValue(fragment.Descendants(ns + "ComplianceValueForType")
                .Elements(ns + "ArgumentCompliance2"));

            unitAbbreviationValue = FixInvalidEnum(unitAbbreviationValue);
            unitValue = FixInvalidEnum(unitValue);

            return new Dictionary<string, dynamic>
            {
                {"Argument1", argument1Value},
                {"Argument2", argument2Value},
                {"ComplianceUnitAbbreviation", unitAbbreviationValue},
                {"Unit", unitValue}
            };
        }

        /// <summary>
        /// Changes only the exact text "UL" to "ul". Null, "Ml" and other spellings such as "ul" or
        /// "Ul" come back unchanged.
        /// </summary>
        private static string FixInvalidEnum(string unitValueName)
        {
            return unitValueName == "UL" ? "ul" : unitValueName;
        }

        /// <summary>
        /// True when the value lies within 1e-9 of zero, inclusive. Example: 5e-10 counts as zero,
        /// while 0.001 does not.
        /// </summary>
        private static bool IsZeroish(double number)
        {
            const double epsilon = 1e-9; // some small number
            return Math.Abs(number) <= epsilon;
        }

        /// <summary>
        /// One parsed reflex curve point; the properties are nullable so a point can record a
        /// missing time or compliance argument.
        /// </summary>
        private class ReflexPoint500
        {
            public double? Time { get; set; }

            public int? ArgumentCompliance1 { get; set; }

            public int? ArgumentCompliance2 { get; set; }
        }
    }
}
