using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Privevex.Noah.ActionConverters;
using log4net;

namespace NoahActionConverters.RemHit
{
    class ConvertRem502To500
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal byte[] Convert(byte[] publicData)
        {
            try
            {
                var doc502 = XDocumentUtils.GetXDocument(publicData);
                // The output root records its own version and the version it came from, and is
                // marked as not validated.
                var doc500 = CreateEmptyXmlDocument("http://www.privevex.com/TF/Rem/V2-0-0.xsd", 500, false, 502);
                // The converters below append to this TargetList, so it must exist before they
                // run.
                doc500.Root?.Add(new XElement(doc500.Root.GetDefaultNamespace() + "TargetList"));
                // The call order sets the order of results inside TargetList: targets, unaided,
                // occluded, aided, input/output, occlusion, then RECD.
                ConvertTargets(doc502, doc500);
                ConvertUnaided(doc502, doc500);
                ConvertOccluded(doc502, doc500);
                ConvertAided(doc502, doc500);
                ConvertInputOutput(doc502, doc500);
                ConvertOcclusionMeasurement(doc502, doc500);
                ConvertRecd(doc502, doc500);
                // Private data goes under the root after TargetList, not inside it.
                ConvertPrivateRem(doc502, doc500);
                return XDocumentUtils.GetByteArray(doc500, SaveOptions.None);
            }
            catch (Exception ex)
            {
                // Any failure in parsing or converting ends here, and null is returned instead of
                // a partial document.
                Log.ErrorFormat("Exception in ConvertRem502To500 Convert(): {0}", ex);
            }
            Log.Warn("Conversion Failed: Check input xml, fallback to pass-through.");
            // Null tells the caller to keep the input unconverted, as the warning above says.
            return null;
        }

        /// <summary>
        /// Builds a root element with no children, carrying the version attributes and an extra
        /// "ns" prefix declaration.
        /// </summary>
        public XDocument CreateEmptyXmlDocument(string defaultNamespace, short version, bool validatedByNoah, short convertedFromDataStandard)
        {
            XNamespace ns = defaultNamespace;
            var vdoc = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XElement("Root", new XAttribute("xmlns", defaultNamespace), new XAttribute("Version", version), new XAttribute("ValidatedByNoah", validatedByNoah), new XAttribute("ConvertedFromDataStandard", convertedFromDataStandard), new XAttribute(XNamespace.Xmlns + "ns", "http://www.privevex.com")));
            if (vdoc.Root != null)
            {
                // The root is first created without a namespace and then renamed into the default
                // namespace. Children added later with the same namespace then serialize without a
                // prefix.
                vdoc.Root.Name = ns + vdoc.Root.Name.LocalName;
            }

            return vdoc;
        }

        /// <summary>
        /// Each targetList entry becomes one MeasurementConditions element, with its gain rows
        /// placed among the condition children.
        /// </summary>
        private void ConvertTargets(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            var remTargetRoot = doc502.Root?.Element(dns + "RealEarTargetResult")?.Element(dns + "RealEarMeasurementResult")?.Elements(dns + "targetList");
            if (remTargetRoot == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            XElement GetElement(string elementName, string elementValue)
            {
                // A null value gives a null element, which XElement.Add ignores, so missing values
                // leave no empty tags.
                return elementValue == null ? null : new XElement(ns500 + elementName, elementValue);
            }

            int count = 0;
            foreach (XElement remTarget in remTargetRoot)
            {
                // Only the first Results element anywhere below the target is used. Targets
                // without one are skipped.
                XElement targetResults = remTarget.Descendants(dns +"Results").FirstOrDefault();
                if (targetResults == null)
                    continue;

                XElement targetProperty = targetResults.Element(dns + "targetProperties");
                List<XElement> gainPoints = remTarget.Element(dns + "gainTable")?.Elements(dns + "GainPoint")?.ToList() ?? null;
                // Targets with no GainPoint entries produce nothing.
                if ((gainPoints?.Count ?? 0) <= 0)
                    continue;

                // gain=response-level

                XElement targetConditionConverted = ConvertTargetConditions(targetProperty, ns500);
                // With no target properties there is no condition to place the rows in.
                if (targetConditionConverted == null)
                    continue;

                XElement convertedOutputForTargetTable = new XElement(ns500 + "Output");
                foreach (XElement gainPoint in gainPoints)
                {
                    var whiteNoiseFrequency = gainPoint.Element(dns + "whiteNoiseFrep")?.Value;
                    var stimulusLevel = gainPoint.Element(dns + "stimulus")?.Value;
                    var responseLevel = gainPoint.Element(dns + "response")?.Value;
                    // Gain is response minus stimulus. For example, stimulus 65 and response 85
                    // give "20". If either value does not parse, the result is null and
                    // MeasuredResponse is left out of that row.
                    var gain = GetCalculatedTargetGain(stimulusLevel, responseLevel);

                    var gainPointElement = new XElement(ns500 + "TargetTableRow");
                    gainPointElement.Add(GetElement("TestFrequency", whiteNoiseFrequency), GetElement("MeasuredResponse", gain));
                    convertedOutputForTargetTable.Add(gainPointElement);
                }

                // At most three targets are written. Later entries are ignored.
                if (count >= 3) return;

                InsertTargetsElements(targetConditionConverted, ns500, convertedOutputForTargetTable);
                doc500.Root?.Element(ns500 + "TargetList")?.Add(targetConditionConverted);
                count++;
            }
        }

        /// <summary>
        /// Places the rows relative to existing condition children. It tries to go before
        /// MeasurementMode, then after MeasurementTechnique, then after CouplerType. If none of
        /// these is present, the rows are not added.
        /// </summary>
        private void InsertTargetsElements(XElement parentElement, XNamespace ns500, XElement targetElementsToInsert)
        {
            XElement referenceElement;
            referenceElement = parentElement.Element(ns500 + "MeasurementMode"); // insert before MeasurementMode (3rd)
            if (referenceElement != null)
            {
                referenceElement.AddBeforeSelf(targetElementsToInsert.Elements(ns500 + "TargetTableRow"));
                return;
            }
            referenceElement = parentElement.Element(ns500 + "MeasurementTechnique"); // insert after MeasurementTechnique (2nd)
            if (referenceElement != null)
            {
                referenceElement.AddAfterSelf(targetElementsToInsert.Elements(ns500 + "TargetTableRow"));
                return;
            }
            referenceElement = parentElement.Element(ns500 + "CouplerType"); // insert after CouplerType (1st)
            if (referenceElement != null)
            {
                referenceElement.AddAfterSelf(targetElementsToInsert.Elements(ns500 + "TargetTableRow"));
            }
        }

        private string GetCalculatedTargetGain(string stimulus, string response)
        {
            // The invariant culture makes "65.5" parse the same way on every machine locale. The
            // result is also written with "." as the decimal separator.
            if (Double.TryParse(stimulus, NumberStyles.Float, CultureInfo.InvariantCulture, out double dStimulus) && Double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double dResponse))
            {
                return (dResponse - dStimulus).ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        private void ConvertUnaided(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            var remUnaidedRoot = doc502.Root?.Element(dns + "RealEarUnaidedResult")?.Element(dns + "RealEarMeasurementResult");
            if (remUnaidedRoot == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            // A missing or childless measurementProperties element yields a null condition, and
            // AddFirst then adds nothing.
            var unaidedConditionConverted = ConvertMeasurementCondition(remUnaidedRoot.Element(dns + "measurementProperties"), ns500, "measurementProperties");
            var unaidedPointsCollection = remUnaidedRoot.Elements(dns + "UnaidedPoint");

            // moves all data from your own point xml tags to the 500 format
            XElement measurementResult = new XElement(ns500 + "MeasurementResult");
            MovePoints(unaidedPointsCollection, dns, measurementResult, ns500, "UnaidedLevelTableRow", new[]
            {
                "RequestedTest/Frequency",
                "Results/UnaidedInDbSpl",
                "Results/UnaidedInDbHL"
            });

            // A result with no surviving rows is dropped entirely, together with its condition.
            if (measurementResult.HasElements)
            {
                // AddFirst puts the condition before the rows.
                measurementResult.AddFirst(unaidedConditionConverted);
                doc500.Root?.Element(ns500 + "TargetList")?.Add(measurementResult);
            }
        }

        private void ConvertOccluded(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            var remOccludedRoot = doc502.Root?.Element(dns + "RealEarOccludedResult")?.Element(dns + "RealEarMeasurementResult");
            if (remOccludedRoot == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            var occludedConditionConverted = ConvertMeasurementCondition(remOccludedRoot.Element(dns + "measurementProperties"), ns500, "measurementProperties");
            var occludedPointsCollection = remOccludedRoot.Elements(dns + "OccludedPoint");

            // moves all data from your own point xml tags to the 500 format
            XElement measurementResult = new XElement(ns500 + "MeasurementResult");
            MovePoints(occludedPointsCollection, dns, measurementResult, ns500, "OccludedLevelTableRow", new[]
            {
                "RequestedTest/Frequency",
                "Results/OccludedInDbSpl",
                "Results/OccludedInDbHL"
            });

            if (measurementResult.HasElements)
            {
                measurementResult.AddFirst(occludedConditionConverted);
                doc500.Root?.Element(ns500 + "TargetList")?.Add(measurementResult);
            }
        }

        private void ConvertAided(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            // Every AidedMeasurementResult becomes its own MeasurementResult. There is no limit on
            // how many.
            var remAidedRoot = doc502.Root?.Element(dns + "RealEarAidedResult")?.Element(dns + "RealEarMeasurementResult")?.Elements(dns + "AidedMeasurementResult");
            if (remAidedRoot == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();

            foreach (XElement eachAidedMeasurementResult in remAidedRoot)
            {
                var aidedConditionConverted = ConvertMeasurementCondition(eachAidedMeasurementResult.Element(dns + "measurementProperties"), ns500, "measurementProperties");
                var aidedPointsCollection = eachAidedMeasurementResult.Elements(dns + "AidedPoint");

                // moves all data from your own point xml tags to the 500 format
                XElement measurementResult = new XElement(ns500 + "MeasurementResult");
                MovePoints(aidedPointsCollection, dns, measurementResult, ns500, "AidedLevelTableRow", new[]
                {
                    "RequestedTest/Frequency",
                    "Results/AidedInDbSpl",
                    "Results/AidedInDbHL"
                });

                if (!measurementResult.HasElements)
                    continue;

                measurementResult.AddFirst(aidedConditionConverted);
                doc500.Root?.Element(ns500 + "TargetList")?.Add(measurementResult);
            }
        }

        private void ConvertInputOutput(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            var remInputOutputRoot = doc502.Root?.Element(dns + "RealEarInputOutputResult")?.Elements(dns + "RealEarMeasurementResult");
            if (remInputOutputRoot == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            // Starts at 1, so at most five input/output results are processed. The check comes
            // after the current result has been written.
            int count = 1;
            foreach (XElement eachInputOutputMeasurementResult in remInputOutputRoot)
            {
                var inputOutputConditionConverted = ConvertMeasurementCondition(eachInputOutputMeasurementResult.Element(dns + "measurementProperties"), ns500, "measurementProperties");
                var inputOutputPointsCollection = eachInputOutputMeasurementResult.Elements(dns + "Points");

                // moves all data from your own point xml tags to the 500 format
                XElement measurementResult = new XElement(ns500 + "MeasurementResult");
                // Without a name list, every child of each point is copied.
                MovePoints(inputOutputPointsCollection, dns, measurementResult, ns500, "APHLevelTableRow");
                if (measurementResult.HasElements)
                {
                    measurementResult.AddFirst(inputOutputConditionConverted);
                    doc500.Root?.Element(ns500 + "TargetList")?.Add(measurementResult);
                }

                if (count >= 5)
                {
                    return;
                }
                count++;
            }
        }

        private void ConvertOcclusionMeasurement(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            var remOccludedMeasurement = doc502.Root?.Element(dns + "OcclusionMeasurement")?.Elements(dns + "ComparisonResult");
            if (remOccludedMeasurement == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            // Each ComparisonResult yields one MeasurementResult. It holds unoccluded rows first,
            // then occluded rows.
            var listComparisonResult = remOccludedMeasurement.ToList();
            foreach (var eachComparisonResult in listComparisonResult)
            {
                var occMeasurementConditionConverted = ConvertMeasurementCondition(eachComparisonResult.Element(dns + "measurementProperties"), ns500, "measurementProperties");

                // for each comparisonResult, creating a measurementResult element and all points to be moved
                XElement measurementResult = new XElement(ns500 + "MeasurementResult");
                var unoccludedPointsCollection = eachComparisonResult.Elements(dns + "UnoccludedPoints");
                var occludedPointsCollection = eachComparisonResult.Elements(dns + "OccludedPoints");

                // moves all data from your own point xml tags to the 500 format
                MovePoints(unoccludedPointsCollection, dns, measurementResult, ns500, "UnaidedLevelTableRow");
                MovePoints(occludedPointsCollection, dns, measurementResult, ns500, "OccludedLevelTableRow");

                if (measurementResult.HasElements)
                {
                    measurementResult.AddFirst(occMeasurementConditionConverted);
                    doc500.Root?.Element(ns500 + "TargetList")?.Add(measurementResult);
                }
            }
        }

        private void ConvertRecd(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            var dns = doc502.Root?.GetDefaultNamespace();
            var remRecdMeasurement = doc502.Root?.Element(dns + "RECDMeasurements")?.Element(dns + "RealEarMeasurementResult");
            if (remRecdMeasurement == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            var recdMeasurementConditionConverted = ConvertMeasurementCondition(remRecdMeasurement.Element(dns + "measurementProperties"), ns500, "measurementProperties");

            // not level table row
            XElement measurementResult = new XElement(ns500 + "MeasurementResult");
            var earPoints = remRecdMeasurement.Elements(dns + "EarPoint");
            var couplerPoints = remRecdMeasurement.Elements(dns + "CouplerPoint");
            // RECD uses REAG elements instead of level table rows.
            AddRecdElement(earPoints, couplerPoints, measurementResult, ns500, dns);

            if (measurementResult.HasElements)
            {
                measurementResult.AddFirst(recdMeasurementConditionConverted);
                doc500.Root?.Element(ns500 + "TargetList")?.Add(measurementResult);
            }
        }

        private void ConvertPrivateRem(XDocument doc502, XDocument doc500)
        {
            if (doc502.Root == null)
                return;

            XNamespace ns500 = doc500.Root?.GetDefaultNamespace();
            var dns = doc502.Root?.GetDefaultNamespace();
            var d500Root = doc500.Root;
            var privateRem = doc502.Root?.Element(dns + "PrivateRem");
            if (privateRem == null)
                return;

            // Only the text value is copied. Any child markup under PrivateRem is flattened into
            // its concatenated text.
            d500Root?.Add(new XElement(ns500 + "PrivateRemXml", privateRem.Value));
        }

        /// <summary>
        /// Pairs ear and coupler points by their frequency string. Frequencies 1000 and 2000, and
        /// empty frequencies, are excluded. When a frequency repeats, the first point wins.
        /// </summary>
        private void AddRecdElement(IEnumerable<XElement> earPoints, IEnumerable<XElement> couplerPoints, XElement targetElement, XNamespace ns500, XNamespace ns502)
        {
            var earDictionary = new Dictionary<string, string>();
            foreach (var earPoint in earPoints)
            {
                var earFrequency = earPoint.Element(ns502 + "Frequency")?.Value;
                if (!string.IsNullOrEmpty(earFrequency) && !earFrequency.Equals("2000") && !earFrequency.Equals("1000") && !earDictionary.ContainsKey(earFrequency))
                {
                    // The value may be null when InVoltResult is absent. The Voltage element is
                    // then written empty.
                    earDictionary.Add(earFrequency, earPoint.Element(ns502 + "InVoltResult")?.Value);
                }
            }

            var coupDictionary = new Dictionary<string, string>();
            foreach (var coupPoint in couplerPoints)
            {
                var earFrequency = coupPoint.Element(ns502 + "Frequency")?.Value;
                if (!string.IsNullOrEmpty(earFrequency) && !earFrequency.Equals("2000") && !earFrequency.Equals("1000") && !coupDictionary.ContainsKey(earFrequency))
                {
                    coupDictionary.Add(earFrequency, coupPoint.Element(ns502 + "OutVoltResult")?.Value);
                }
            }

            // forcing intersect for safe values, coupler and ear frequency values should match
            foreach (var intersectKey in earDictionary.Keys.Distinct().ToList().Intersect(coupDictionary.Keys.Distinct().ToList()))
            {
                // Spl is taken from the coupler's OutVoltResult and Voltage from the ear's
                // InVoltResult. Only frequencies present on both sides are written, in the ear
                // point order.
                var recdElement = new XElement(ns500 + "REAG", new XElement(ns500 + "Frequency", intersectKey), new XElement(ns500 + "Spl", coupDictionary[intersectKey]), new XElement(ns500 + "Voltage", earDictionary[intersectKey]));
                targetElement.Add(recdElement);
            }
        }

        /// <summary>
        /// The second argument is the namespace for reading the source points, and the fourth names
        /// the new elements. Callers pass them in that order.
        /// </summary>
        private void MovePoints(IEnumerable<XElement> pointElementsToMove, XNamespace ns500, XElement pointsParentElement, XNamespace ns502, string targetElementName, string[] elementNamesToMove = null)
        {
            foreach (var aidedPoint in pointElementsToMove)
            {
                var aidedFrequency = aidedPoint.Descendants(ns500 + "Frequency").FirstOrDefault()?.Value;
                // Points at 1000 or 2000, or with no frequency, are never carried over.
                // Frequencies are compared as exact strings, so "1000.0" is kept.
                if (string.IsNullOrEmpty(aidedFrequency) || aidedFrequency.Equals("2000") || aidedFrequency.Equals("1000")) continue;

                var convertedAidedPoint = new XElement(ns502 + targetElementName);
                // Without a name list every direct child is moved; with one, each named path below the
                // point, such as "Results/UnaidedInDbSpl". Each is written as a flat element holding
                // its text value.
                var elementsToMove = elementNamesToMove == null
                    ? aidedPoint.Elements()
                    : elementNamesToMove.Select(path => path.Split('/').Aggregate(aidedPoint, (parent, name) => parent?.Element(ns500 + name))).Where(e => e != null);
                foreach (var pointChildElements in elementsToMove)
                {
                    convertedAidedPoint.Add(new XElement(ns502 + pointChildElements.Name.LocalName, pointChildElements.Value));
                }

                pointsParentElement.Add(convertedAidedPoint);
            }
        }

        /// <summary>
        /// Returns null for a missing or childless fragment. Unmapped enumeration values are
        /// omitted rather than copied through.
        /// </summary>
        private XElement ConvertTargetConditions(XElement fragment, XNamespace ns)
        {
            XElement GetElement(string elementName, string elementValue)
            {
                return elementValue == null ? null : new XElement(ns + elementName, elementValue);
            }

            if (fragment == null)
                return null;

            if (!fragment.HasElements)
                return null;

            var dns = fragment.GetDefaultNamespace();
            var channel = fragment.Element(dns + "Channel")?.Value;
            var frequencyRange = fragment.Element(dns + "FrequencyRange")?.Value;
            var fittingRule = fragment.Element(dns + "FittingRule")?.Value;
            var couplerType = fragment.Element(dns + "CouplerType")?.Value;
            var hearingInstrumentType = fragment.Element(dns + "HearingInstrumentType")?.Value;
            var retDelay = fragment.Element(dns + "RetDelay")?.Value;
            var retUnit = fragment.Element(dns + "RetUnit")?.Value;
            var pinnae = fragment.Element(dns + "Pinnae")?.Value;
            var couplerLengthCorrection = fragment.Element(dns + "CouplerLengthCorrection")?.Value;
            var additionalComments = fragment.Element(dns + "AdditionalComments")?.Value;

            XElement convertedTargetCondition = new XElement(ns + "MeasurementConditions");
            convertedTargetCondition.Add(
                GetElement("Channel", channel),
                GetElement("FrequencyRange", frequencyRange),
                GetElement("FittingRule", GetMappedFittingRule(fittingRule)),
                GetElement("HearingInstrumentType", GetMappedHearingInstrumentType(hearingInstrumentType)),
                GetElement("RetDelay", retDelay),
                GetElement("RetUnit", retUnit),
                GetElement("Pinnae", pinnae),
                GetElement("CouplerType", couplerType != null ? GetMappedCouplerType(couplerType) : "Coupler"),
                GetElement("CouplerLengthCorrection", couplerLengthCorrection),
                GetElement("AdditionalComments", additionalComments)
                );
            return convertedTargetCondition;
        }

        /// <summary>
        /// Builds the condition block for measured results. The element name is chosen by the
        /// caller, and all callers here pass "measurementProperties".
        /// </summary>
        private XElement ConvertMeasurementCondition(XElement fragment, XNamespace ns, string measurementConditionElementName = "MeasurementConditions")
        {
            XElement GetElement(string elementName, string elementValue)
            {
                return elementValue == null ? null : new XElement(ns + elementName, elementValue);
            }

            if (fragment == null)
                return null;
            if (!fragment.HasElements)
                return null;

            var dns = fragment.GetDefaultNamespace();
            var channel = fragment.Element(dns + "Channel")?.Value;
            var frequencyRange = fragment.Element(dns + "FrequencyRange")?.Value;
            var signalType = fragment.Element(dns + "SignalType")?.Value;
            var signalOutput = fragment.Element(dns + "SignalOutput")?.Value;
            var internalReceiverOffsetGain = fragment.Element(dns + "InternalReceiverOffsetGain")?.Value;
            var internalReceiverMeasurementAgcOnOff = fragment.Element(dns + "InternalReceiverMeasurementAGCOnOff")?.Value;
            var useRealEarCoupler = fragment.Element(dns + "UseRealEarCoupler")?.Value;
            var cType = fragment.Element(dns + "CType")?.Value;
            var measurementMode = fragment.Element(dns + "MeasurementMode")?.Value;
            var measurementIdentification = fragment.Element(dns + "Identity")?.Value;

            XElement convertedMeasurementCondition = new XElement(ns + measurementConditionElementName);
            convertedMeasurementCondition.Add(
                GetElement("Channel", channel),
                GetElement("FrequencyRange", frequencyRange),
                GetElement("SignalType", GetMappedSignalType(signalType)),
                GetElement("SignalOutput", GetMappedSignalOutput(signalOutput)),
                GetElement("InternalReceiverOffsetGain", internalReceiverOffsetGain),
                GetElement("InternalReceiverMeasurementAgcOnOff", internalReceiverMeasurementAgcOnOff),
                GetElement("UseRealEarCoupler", GetMappedUseRealEarCoupler(useRealEarCoupler, cType)),
                GetElement("MeasurementMode", GetMappedMeasurementMode(measurementMode)),
                GetElement("MeasurementProbeIdentification", GetMappedMeasurementIdentification(measurementIdentification)));
            return convertedMeasurementCondition;
        }

        /// <summary>
        /// Returns "true" exactly when a CType value exists. The first argument is not read.
        /// </summary>
        private string GetMappedUseRealEarCoupler(string useRealEarCoupler, string couplerType)
        {
            return couplerType != null ? "true" : "false";
        }

        private string GetMappedSignalType(string inputValue)
        {
            if (inputValue == null)
                return null;

            // Values not in the mapping table map to null, so the element is left out.
            return RemTypeMappers.SignalType502To500.TryGetValue(inputValue, out string value) ? value : null;
        }

        private string GetMappedSignalOutput(string inputValue)
        {
            if (inputValue == null)
                return null;

            return RemTypeMappers.OutputSignalType502To500.TryGetValue(inputValue, out string value) ? value : null;
        }

        private string GetMappedMeasurementMode(string inputValue)
        {
            if (inputValue == null)
                return null;

            return RemTypeMappers.MeasurementMode502To500.TryGetValue(inputValue, out string value) ? value : null;
        }

        private string GetMappedFittingRule(string inputValue)
        {
            if (inputValue == null)
                return null;

            return RemTypeMappers.FittingRule502To500.TryGetValue(inputValue, out string value) ? value : null;
        }

        private string GetMappedCouplerType(string inputValue)
        {
            if (inputValue == null)
                return null;

            return RemTypeMappers.CouplerType502To500.TryGetValue(inputValue, out string value) ? value : null;
        }

        private string GetMappedHearingInstrumentType(string inputValue)
        {
            if (inputValue == null)
                return null;

            return RemTypeMappers.HearingInstrumentType502T500.TryGetValue(inputValue, out string value) ? value : null;
        }

        private string GetMappedMeasurementIdentification(string inputValue)
        {
            if (inputValue == null)
                return null;

            return RemTypeMappers.MeasurementIdentification502To500.TryGetValue(inputValue, out string value) ? value : null;
        }
    }
}
