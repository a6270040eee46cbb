/*
 * Converts a REM entry held as 500-format XML bytes into a new 502-format XML byte array. Convert
 * parses the input and builds an empty FitFormat root holding a FitCollection. It then runs the
 * section converters in a fixed order; each reads the 500 document and appends to the 502
 * FitCollection or root. Shared helpers rebuild measurement condition blocks, copy measured points
 * while dropping OSPL90 and CIC types, and map enumerated values through RemTypeMappers tables,
 * passing unknown values through unchanged. Empty elements are stripped before serialization, and
 * any exception is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Privevex.Noah.ActionConverters;
using log4net;
namespace NoahActionConverters.RemHit
{
    /// <summary>
    ///     Converts a REM entry conformant to 500 format to one conformant to 502 format
    /// </summary>
    internal class ConvertRem500To502
    {
        /// <summary>
        ///     Converts the REM entry from 500 format to 502 format
        /// </summary>
        /// <param name="publicData">Public Data</param>
        /// <returns>A byte[] containing the converted entry</returns>
        internal byte[] Convert(byte[] publicData)
        {
            // Parsing, every converter and serialization all sit inside this try. A malformed
            // input or a throw from any step ends in the log and a null result, not an exception
            // passed to the caller.
            try
            {
                var doc500 = XDocumentUtils.GetXDocument(publicData);
                // The 502 root records Version 502, ValidatedByNoah false and
                // ConvertedFromDataStandard 500, so the output states that it came from converting
                // the 500 format.
                var doc502 = CreateEmptyXmlDocument("urn:oasis:names:tc:hearingdevicerem:1:0", 502, false, 500);
                var ns = doc502.Root?.GetDefaultNamespace();
                // The converters find FitCollection through null-conditional lookups, so without
                // this element every section would be dropped without error. It is added first so
                // that Private, appended to the root later, follows it.
                doc502.Root?.Add(new XElement(ns + "FitCollection"));
                // The order of these calls sets the order of sections inside FitCollection:
                // UncappedUnaided, Uncapped, Approve, InputOutputCurve, OcclusionCurve, then
                // RealEarCouplerDifferenceMeasurement.
                ConvertRealEarUnaidedResponse(doc500, doc502);
                ConvertRealEarOccludedResponse(doc500, doc502);
                ConvertRealEarAidedResponse(doc500, doc502);
                ConvertInputOutputMeasurement(doc500, doc502);
                ConvertOcclusionMeasurement(doc500, doc502);
                ConvertRealEarCoupler(doc500, doc502);
                ConvertPrivateRem(doc500, doc502);
                // This removes elements with no content at all, such as an Approve or a
                // null-valued element. An element holding an empty string is not IsEmpty and
                // stays. Remove works on a snapshot in one pass, so a parent that only becomes
                // empty through this removal is kept.
                doc502.Root?.Descendants().Where(e => e.IsEmpty).Remove();
                // DisableFormatting writes the document without indentation or added whitespace.
                return XDocumentUtils.GetByteArray(doc502, SaveOptions.DisableFormatting);
            }
            catch (Exception e)
            {
                ActionLog.log.ErrorFormat(Resources.conversion_of_converter_503_001, e);
            }
            // Only the failure path reaches this line, after the error has been logged; the
            // success path returns inside the try.
            ActionLog.log.Warn(Resources.conversion_of_converter_503_003);
            return null;
        }

        /// <summary>
        /// Builds a document holding only the XML declaration and a FitFormat root with the version
        /// attributes and an xsi prefix declaration. For example, (ns, 502, false, 500) gives
        /// Version="502", ValidatedByNoah="false" and ConvertedFromDataStandard="500".
        /// </summary>
        public XDocument CreateEmptyXmlDocument(string defaultNamespace, short version, bool validatedByNoah , short convertedFromDataStandard)
        {
            XNamespace ns = defaultNamespace;
            var doc = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement("FitFormat",
                new XAttribute("xmlns", defaultNamespace),
                new XAttribute("Version", version),
                new XAttribute("ValidatedByNoah", validatedByNoah),
                new XAttribute("ConvertedFromDataStandard", convertedFromDataStandard),
                new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance")));
            // The root starts in no namespace while carrying an xmlns attribute. Renaming it into
            // ns makes its name agree with that default declaration, so saving does not hit a
            // prefix conflict, and GetDefaultNamespace on the root returns ns for the converters.
            if (doc.Root != null) doc.Root.Name = ns + doc.Root.Name.LocalName;
            return doc;
        }

        private void ConvertRealEarUnaidedResponse(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns500 = doc500.Root?.GetDefaultNamespace();

            // Only the first UnaidedResponse under FitCollection is read; further ones are
            // ignored.
            var unaidedResponse = doc500.Root?.Element(ns500 + "FitCollection")?.Element(ns500 + "UnaidedResponse");
            if (unaidedResponse == null) return;

            var ns502 = doc502.Root?.GetDefaultNamespace();
            // The converted condition holds MeasurementIdentification only when the source has
            // one, because the mapper returns null for a missing value and GetElement then yields
            // nothing. The check below therefore makes that source element a precondition for
            // emitting this section.
            var unaidedMeasurementCondition = ConvertMeasurementCondition(unaidedResponse.Element(ns500 + "MeasurementConditions"), ns502);

            if (unaidedMeasurementCondition == null || unaidedMeasurementCondition.Element(ns502 + "MeasurementIdentification") == null)
            {
                return;
            }

            // 1. Add the auxiliary points
            var pointsToMove = unaidedResponse.Elements(ns500 + "AdditionalMeasuredPoint");
            // Points are gathered into a detached element first, so the section can be dropped
            // when every point is filtered out.
            var uncappedUnaidedElement = new XElement(ns502 + "UncappedUnaided");
            MovePoints(pointsToMove, ns500, uncappedUnaidedElement, ns502, "AuxiliaryPointUnaided");

            if (!uncappedUnaidedElement.HasElements)
            {
                return;
            }

            // AddFirst puts the condition ahead of the copied points in the output.
            uncappedUnaidedElement.AddFirst(unaidedMeasurementCondition);

            var fitCollectionElement = doc502.Root?.Element(ns502 + "FitCollection");
            fitCollectionElement?.Add(uncappedUnaidedElement);
        }

        /// <summary>
        /// Copies each usable 500 point into a new pointName element under pointsParentElement. A
        /// point is skipped when its AdditionalMeasuredPointType child is missing or empty, or
        /// reads OSPL90 or CIC.
        /// </summary>
        private void MovePoints(IEnumerable<XElement> pointsToMove, XNamespace ns500, XElement pointsParentElement, XNamespace ns502, string pointName)
        {
            foreach (var point in pointsToMove)
            {
                var pointType500 = point.Element(ns500 + "AdditionalMeasuredPointType")?.Value;
                if (string.IsNullOrEmpty(pointType500) || pointType500.Equals("OSPL90") || pointType500.Equals("CIC"))
                {
                    continue;
                }
                var auxPoint = new XElement(ns502 + pointName);
                foreach (var elementToAdd in point.Elements())
                {
                    // Each child is recreated in ns502 under its own local name with only its text
                    // Value. Attributes are not carried over, and nested children are flattened
                    // into their concatenated text.
                    auxPoint.Add(new XElement(ns502 + elementToAdd.Name.LocalName, elementToAdd.Value));
                }
                pointsParentElement.Add(auxPoint);
            }
        }

        private void ConvertRealEarOccludedResponse(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns500 = doc500.Root?.GetDefaultNamespace();

            // Only the first OccludedResponse is read. The rest follows the unaided path, except
            // that the container is named Uncapped while its points keep the AuxiliaryPointUnaided
            // name.
            var occludedResponse = doc500.Root?.Element(ns500 + "FitCollection")?.Element(ns500 + "OccludedResponse");
            if (occludedResponse == null) return;

            var ns502 = doc502.Root?.GetDefaultNamespace();
            var occludedMeasurementCondition = ConvertMeasurementCondition(occludedResponse.Element(ns500 + "MeasurementConditions"), ns502);

            if (occludedMeasurementCondition == null || occludedMeasurementCondition.Element(ns502 + "MeasurementIdentification") == null)
            {
                return;
            }

            // 1. Add the auxiliary points
            var pointsToMove = occludedResponse.Elements(ns500 + "AdditionalMeasuredPoint");
            var uncappedUnaidedElement = new XElement(ns502 + "Uncapped");
            MovePoints(pointsToMove, ns500, uncappedUnaidedElement, ns502, "AuxiliaryPointUnaided");

            if (!uncappedUnaidedElement.HasElements)
            {
                return;
            }

            uncappedUnaidedElement.AddFirst(occludedMeasurementCondition);

            var fitCollectionElement = doc502.Root?.Element(ns502 + "FitCollection");
            fitCollectionElement?.Add(uncappedUnaidedElement);
        }

        private void ConvertRealEarAidedResponse(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns502 = doc502.Root?.GetDefaultNamespace();
            var ns500 = doc500.Root?.GetDefaultNamespace();

            // Elements never returns null, so this is null only when the 500 document has no
            // FitCollection; an empty sequence falls through to the loop.
            var responseCollection500 = doc500.Root?.Element(ns500 + "FitCollection")?.Elements(ns500 + "RealEarInsertionResponse");

            if (responseCollection500 == null)
            {
                return;
            }

            // The outer Approve is added even when no response produces anything. In that case it
            // stays childless and Convert's final cleanup removes it.
            doc502.Root?.Element(ns502 + "FitCollection")?.Add(new XElement(ns502 + "Approve"));

            // Earlier converters add only UncappedUnaided and Uncapped elements, so the first
            // Approve found here is the one just added.
            var aidedAidedElement = doc502.Root?.Element(ns502 + "FitCollection")?.Element(ns502 + "Approve");

            foreach (var enclosure in responseCollection500)
            {
                // Response
                foreach (var insertionElement in enclosure.Elements(ns500 + "MeasurementConditions"))
                {
                    // aided element, one for each condition block
                    var aidedElement = new XElement(ns502 + "Approve");

                    // Every MeasurementConditions block in an enclosure gets its own inner
                    // Approve, and each such Approve receives its own copy of all the enclosure's
                    // measured points.
                    var insertionMeasurementCondition = ConvertMeasurementCondition(insertionElement, ns502);

                    if (insertionMeasurementCondition == null || insertionMeasurementCondition.Element(ns502 + "MeasurementIdentification") == null)
                    {
                        continue;
                    }

                    // Insertion gains by point type come from an IntendedOutput whose condition
                    // matches this raw 500 block. When nothing matches, the dictionary is empty
                    // and no InsertionGain elements are written.
                    var aidedMeasurementCondition = GetInsertionGainValues(doc500, insertionElement);

                    foreach (var aidedCondition in enclosure.Elements(ns500 + "AdditionalMeasuredPoint"))
                    {
                        var ha500 = aidedCondition.Element(ns500 + "AdditionalMeasuredPointType")?.Value;
                        if (string.IsNullOrEmpty(ha500) || ha500 == "OSPL90" || ha500 == "CIC")
                        {
                            continue;
                        }

                        var cappedElement = new XElement(ns502 + "AuxiliaryPointUnaided");
                        var dB150RE_Value = aidedCondition.Element(ns500 + "UnaidedValue")?.Value;
                        var dB65SPL = aidedCondition.Element(ns500 + "AidedValue")?.Value;
                        // For example, if the matching IntendedOutput has a point of this type
                        // with aided 72.38 and unaided 50.1, the lookup yields "22.3" and an
                        // InsertionGain element is added.
                        var hasInsertionGain = aidedMeasurementCondition.TryGetValue(ha500, out var insertion_response_value);

                        cappedElement.Add(new XElement(ns502 + "AdditionalMeasuredPointType", ha500));
                        // A missing source value produces an element with null content, which is
                        // IsEmpty and is stripped at the end of Convert.
                        cappedElement.Add(new XElement(ns502 + "UnaidedValue", dB150RE_Value));
                        cappedElement.Add(new XElement(ns502 + "AidedValue", dB65SPL));

                        if (hasInsertionGain)
                        {
                            cappedElement.Add(new XElement(ns502 + "InsertionGain", insertion_response_value));
                        }
                        aidedElement.Add(cappedElement);
                    }
                    // An inner Approve is kept only if at least one point survived the filter; its
                    // condition is placed first.
                    if (aidedElement.HasElements)
                    {
                        aidedElement.AddFirst(insertionMeasurementCondition);
                        aidedAidedElement?.Add(aidedElement);
                    }
                }
            }
            // This must run after all inner Approve elements exist, because target curves are
            // attached to them by matching their conditions.
            MoveFullTargetCurves(doc500, doc502);
        }

        private void MoveFullTargetCurves(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns500 = doc500.Root?.GetDefaultNamespace();

            // This is null only when FitCollection is missing; an empty sequence leaves the
            // dictionary empty and nothing is attached.
            var fullTargetCollection = doc500.Root?.Element(ns500 + "FitCollection")?.Elements(ns500 + "FullTarget");
            if (fullTargetCollection == null) return;

            var format500TargetsDictionary = new Dictionary<string, XElement>();
            foreach (var fullTarget in fullTargetCollection)
            {
                var speakingRule = fullTarget.Element(ns500 + "SpeakingRule")?.Value;
                var testStimulus = fullTarget.Element(ns500 + "TestStimulus")?.Value;
                var microphoneLocation = fullTarget.Element(ns500 + "MicrophoneLocation")?.Value;
                // The key is a plain concatenation: null parts become empty strings and there is
                // no separator, so "AB"+"C" and "A"+"BC" give the same key. The first FullTarget
                // seen for a key wins; later duplicates are ignored.
                var targetKey = speakingRule + testStimulus + microphoneLocation;
                if (!format500TargetsDictionary.ContainsKey(targetKey))
                {
                    format500TargetsDictionary.Add(targetKey, fullTarget);
                }
            }

            var ns502 = doc502.Root?.GetDefaultNamespace();
            // Builds a 502 FullTarget from the stored 500 one and appends it to the given inner
            // Approve. It does nothing for a null or unknown key.
            void AddTarget(string key, XElement aidedAidedElement)
            {
                if (key == null || !format500TargetsDictionary.ContainsKey(key)) return;
                var fullTarget = format500TargetsDictionary[key];

                var targetToAdd = new XElement(ns502 + "FullTarget");
                var speakingRule = fullTarget.Element(ns500 + "SpeakingRule")?.Value;
                var testStimulus = fullTarget.Element(ns500 + "TestStimulus")?.Value;
                var fittingRule = fullTarget.Element(ns500 + "FittingRuleType")?.Value;
                var coupler = fullTarget.Element(ns500 + "CouplerType")?.Value;
                var hearingInstrument = fullTarget.Element(ns500 + "HearingInstrumentType")?.Value;
                var signalSource = fullTarget.Element(ns500 + "SignalSource")?.Value;
                var soundSource = fullTarget.Element(ns500 + "SoundSource")?.Value;
                var targetResponse = fullTarget.Element(ns500 + "TargetResponseValues")?.Value;
                var microphoneLocation = fullTarget.Element(ns500 + "MicrophoneLocation")?.Value;
                var format = fullTarget.Element(ns500 + "FrequencyFormat")?.Value;

                // GetElement returns null for missing source values, and XElement skips null
                // content, so absent fields are left out. SpeakingRule is written as Identifier,
                // and the fitting rule, hearing instrument and coupler values go through their
                // mapping tables.
                var targetElements = new XElement(new XElement(
                    ns502 + "Target",
                        GetElement("Identifier", speakingRule),
                        GetElement("TestStimulus", testStimulus),
                        GetElement("FittingRuleType", GetMappedFittingRule(fittingRule)),
                        GetElement("HearingInstrumentType", GetMappedHearingInstrument(hearingInstrument)),
                        GetElement("SignalSource", signalSource),
                        GetElement("SoundSource", soundSource),
                        GetElement("TargetResponseValues", targetResponse),
                        GetElement("CouplerType", GetMappedCoupler(coupler)),
                        GetElement("MicrophoneLocation", microphoneLocation),
                        GetElement("FrequencyFormat", format)));
                targetToAdd.Add(targetElements);

                // Parameters use the same OSPL90/CIC/empty filter as measured points. Each
                // surviving one carries its type, a Unit of CIC and the parameter value under
                // Instrument.
                foreach (var parameterElement in fullTarget.Elements(ns500 + "FullTargetParameters"))
                {
                    var parameterType = parameterElement.Element(ns500 + "TargetParameterTypeText")?.Value;
                    if (string.IsNullOrEmpty(parameterType) || parameterType.Equals("OSPL90") || parameterType.Equals("CIC"))
                    {
                        continue;
                    }
                    var parameterValue = parameterElement.Element(ns500 + "TargetParameterValue").Value;
                    var target2Add = new XElement(new XElement(ns502 + "FullTargetParameters", new object[]
                    {
                        GetElement("AdditionalMeasuredPointType",parameterType),
                        GetElement("Unit", "CIC"),
                        GetElement("Instrument", parameterValue)
                    }));
                    targetToAdd.Add(target2Add);
                }
                aidedAidedElement.Add(targetToAdd);
            }

            XElement GetElement(string elementName, string elementValue)
            {
                // This matches ConvertMeasurementCondition's helper; returning null lets the
                // XElement constructors above skip the field.
                return elementValue!=null ? new XElement(ns502 + elementName, elementValue) : null;
            }

            // Only inner Approve elements are visited. The chain is null when the outer Approve or
            // FitCollection is absent.
            var existingApproveElements = doc502.Root?.Element(ns502 + "FitCollection")?.Element(ns502 + "Approve")?.Elements(ns502 + "Approve");
            if (existingApproveElements == null) return;
            foreach (var enclosure in existingApproveElements)
            {
                foreach (var ha500Element in enclosure.Elements(ns502 + "MeasurementConditions"))
                {
                    // The 502 Identifier holds the 500 Identifier, and TestStimulus holds
                    // SpeakerGammaPosition. The key built here is therefore compared with
                    // SpeakingRule+TestStimulus+MicrophoneLocation from the targets.
                    var ha500 = ha500Element.Element(ns502 + "Identifier")?.Value;
                    var input= ha500Element.Element(ns502 + "TestStimulus")?.Value;
                    var output = ha500Element.Element(ns502 + "MicrophoneLocation")?.Value;
                    var key = ha500 + input + output;
                    if (format500TargetsDictionary.ContainsKey(key))
                    {
                        // Several inner Approve elements with the same key each get their own
                        // newly built FullTarget from the same source target.
                        AddTarget(key, enclosure);
                    }
                }
            }
        }

        private void ConvertInputOutputMeasurement(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns500 = doc500.Root?.GetDefaultNamespace();

            var measurements = doc500.Root?.Element(ns500 + "FitCollection")?.Elements(ns500 + "IOCurve");

            if (measurements == null)
            {
                return;
            }

            foreach (var measurement in measurements)
            {
                var ns502 = doc502.Root?.GetDefaultNamespace();
                // Each IOCurve is converted independently into an InputOutputCurve with its own
                // condition and auxiliary points.
                var measurementCondition = ConvertMeasurementCondition(measurement.Element(ns500 + "MeasurementConditions"), ns502);

                if (measurementCondition == null || measurementCondition.Element(ns502 + "MeasurementIdentification") == null)
                {
                    // A curve whose condition is missing or lacks MeasurementIdentification ends
                    // the method. Curves after it are not converted, while earlier ones are
                    // already in FitCollection.
                    return;
                }
                var pointsToMove = measurement.Elements(ns500 + "AdditionalMeasuredPoint");
                var partialIO = new XElement(ns502 + "InputOutputCurve");
                MovePoints(pointsToMove, ns500, partialIO, ns502, "AuxiliaryPointUnaided");

                // A curve whose points were all filtered out adds nothing.
                if (partialIO.HasElements)
                {
                    partialIO.AddFirst(measurementCondition);
                    doc502.Root?.Element(ns502 + "FitCollection")?.Add(partialIO);
                }
            }
        }

        private void ConvertOcclusionMeasurement(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns500 = doc500.Root?.GetDefaultNamespace();

            var measurements = doc500.Root?.Element(ns500 + "FitCollection")?.Elements(ns500 + "OcclusionCurve");

            if (measurements == null)
            {
                return;
            }

            foreach (var measurement in measurements)
            {
                var ns502 = doc502.Root?.GetDefaultNamespace();
                var measurementCondition = ConvertMeasurementCondition(measurement.Element(ns500 + "MeasurementConditions"), ns502);

                if (measurementCondition == null || measurementCondition.Element(ns502 + "MeasurementIdentification") == null)
                {
                    return;
                }
                var pointsToMove = measurement.Elements(ns500 + "OcclusionTestPoint");
                var pointsToMove1 = measurement.Elements(ns500 + "ReferenceTestPoint");
                var partialIO = new XElement(ns502 + "OcclusionCurve");
                // Occlusion test points are written as MeasurementCondition elements and reference
                // test points as Uncapped elements. Both go through MovePoints, so each needs an
                // AdditionalMeasuredPointType other than OSPL90 or CIC. All test points come
                // before all reference points.
                MovePoints(pointsToMove, ns500, partialIO, ns502, "MeasurementCondition");
                MovePoints(pointsToMove1, ns500, partialIO, ns502, "Uncapped");

                if (partialIO.HasElements)
                {
                    partialIO.AddFirst(measurementCondition);
                    doc502.Root?.Element(ns502 + "FitCollection")?.Add(partialIO);
                }
            }
        }

        private void ConvertRealEarCoupler(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;
            var ns502 = doc502.Root?.GetDefaultNamespace();
            var ns500 = doc500.Root?.GetDefaultNamespace();

            // Only the first RealEarCouplerDifferenceCurve is read.
            var measurements = doc500.Root?.Element(ns500 + "FitCollection")?.Element(ns500 + "RealEarCouplerDifferenceCurve");
            if (measurements == null)
            {
                return;
            }

            var realEarMeasurements = doc502.Root?.Element(ns502 + "FitCollection");

            var realEarCouplerDifferenceMeasurement = new XElement(ns502 + "RealEarCouplerDifferenceMeasurement");

            // Look for the measurement condition.
            var measurementCondition500 = measurements.Element(ns500 + "MeasurementConditions");
            // The condition is named RealEarCouplerDifferenceMeasurementCondition and has no
            // Orientation. It is null when the source condition is missing or has no child
            // elements; adding that null later adds nothing.
            var measurementCondition = ConvertToRecdMeasurementCondition(measurementCondition500, ns502);

            var pointsToMove = measurements.Elements(ns500 + "RealEarCouplerDifferenceMeasurement");
            var realEarCouplerDifference = new List<XElement>();
            var realEarCouplerOriginalResponse = new List<XElement>();
            var identifierList = new List<string>();
            var measurementIdentificationList = new List<string>();
            var isIdentifierListEqual = false;
            var measurementIdentificationEqual = false;

            // Each kept point yields one difference test point from AidedValue and one coupler
            // test point from UnaidedValue. identifierList collects the UnaidedValue texts and
            // measurementIdentificationList collects the AidedValue texts.
            foreach (var point in pointsToMove)
            {
                var pointType500 = point.Element(ns500 + "AdditionalMeasuredPointType")?.Value;
                if (string.IsNullOrEmpty(pointType500) || pointType500.Equals("OSPL90") || pointType500.Equals("CIC")) continue;

                var measurementValue = point.Element(ns500 + "AidedValue")?.Value;
                var measurementIdentification = point.Element(ns500 + "UnaidedValue")?.Value;
                identifierList.Add(measurementIdentification);
                measurementIdentificationList.Add(measurementValue);

                var diff = new XElement(ns502 + "RealEarCouplerDifferenceTestPoint",
                    new XElement(ns502 + "AdditionalMeasuredPointType", pointType500),
                    new XElement(ns502 + "Insertion_Response_dB", measurementValue)
                );
                realEarCouplerDifference.Add(diff);

                var shiftPoint = new XElement(ns502 + "real_ear_coupler_test_points",
                    new XElement(ns502 + "AdditionalMeasuredPointType", pointType500),
                    new XElement(ns502 + "Insertion_Response_dB", measurementIdentification)
                );
                realEarCouplerOriginalResponse.Add(shiftPoint);
            }

            if (identifierList.Count > 0)
            {
                // The flag is set only when every collected value is "OSPL90": the first is OSPL90
                // and there is one distinct value. For example, UnaidedValues "OSPL90","OSPL90"
                // with AidedValues "3","4" set isIdentifierListEqual but not
                // measurementIdentificationEqual.
                if (identifierList.First() == "OSPL90" && identifierList.Distinct().Count() == 1)
                {
                    isIdentifierListEqual = true;
                }
            }

            if (measurementIdentificationList.Count > 0)
            {
                if (measurementIdentificationList.First() == "OSPL90" && measurementIdentificationList.Distinct().Count() == 1)
                {
                    measurementIdentificationEqual = true;
                }
            }

            // Both point lists grow together, so this is true only when no point survived the
            // filter, and then nothing is added.
            if (realEarCouplerDifference.Count <= 0 && realEarCouplerOriginalResponse.Count <= 0)
            {
                return;
            }

            // measurementCondition has no parent, so Add attaches this instance rather than a
            // copy. The SetValue calls below therefore still change the output.
            realEarCouplerDifferenceMeasurement.Add(measurementCondition);
            if (realEarCouplerDifference.Count > 0)
            {
                if (isIdentifierListEqual && !measurementIdentificationEqual)
                {
                    // With the example above, MeasurementIdentification becomes
                    // shifted_real_ear_coupler_test. SetValue applies only when the converted
                    // condition has that element.
                    measurementCondition?.Element(ns502 + "MeasurementIdentification")?.SetValue("shifted_real_ear_coupler_test");
                }
                realEarCouplerDifferenceMeasurement.Add(realEarCouplerDifference);
            }

            if (realEarCouplerOriginalResponse.Count > 0)
            {
                // When only the AidedValues are all OSPL90, the identification becomes
                // real_ear_coupler_test. When both flags or neither are set, it keeps its mapped
                // value. Both lists always have equal counts, so this block runs whenever the
                // previous one did, giving all difference points followed by all coupler points.
                if (measurementIdentificationEqual && !isIdentifierListEqual)
                {
                    measurementCondition?.Element(ns502 + "MeasurementIdentification")?.SetValue("real_ear_coupler_test");
                }
                realEarCouplerDifferenceMeasurement.Add(realEarCouplerOriginalResponse);
            }

            realEarMeasurements?.Add(realEarCouplerDifferenceMeasurement);
        }

        private void ConvertPrivateRem(XDocument doc500, XDocument doc502)
        {
            if (doc500.Root == null) return;

            var ns502 = doc502.Root?.GetDefaultNamespace();
            var ns500 = doc500.Root?.GetDefaultNamespace();

            var doc = doc502.Root;
            // Private is read directly under the 500 root, not under FitCollection.
            var privateData = doc500.Root?.Element(ns500 + "Private");
            if (privateData == null)
            {
                return;
            }
            // Only the text Value is copied, so child markup is flattened to text. The element is
            // appended to the root after FitCollection.
            doc?.Add(new XElement(ns502 + "Private", privateData.Value));
        }

        /// <summary>
        /// Rebuilds a 500 condition block as a 502 element named measurementConditionElementName in
        /// namespace ns. It returns null for a null fragment or one without child elements, such as
        /// a text-only block.
        /// </summary>
        private XElement ConvertMeasurementCondition(XElement fragment, XNamespace ns, string measurementConditionElementName = "MeasurementConditions")
        {
            XElement GetElement(string elementName, string elementValue)
            {
                return elementValue!=null ? new XElement(ns + elementName, elementValue) : null;
            }
            if (fragment == null)
            {
                return null;
            }
            if (!fragment.HasElements) return null;

            // Source lookups use the fragment's own default namespace, which is XNamespace.None
            // when none is declared.
            var ns500 = fragment.GetDefaultNamespace();
            var id = fragment.Element(ns500 + "Identifier")?.Value;
            var sgPosition = fragment.Element(ns500 + "SpeakerGammaPosition")?.Value;
            var signalType = fragment.Element(ns500 + "SignalType")?.Value;
            var signalOutput = fragment.Element(ns500 + "SignalOutput")?.Value;
            var orientation = fragment.Element(ns500 + "Orientation")?.Value;
            var identification = fragment.Element(ns500 + "MeasurementIdentification")?.Value;
            string orientationSpecText = null;
            var microPhoneLocation = fragment.Element(ns500 + "MicrophoneLocation")?.Value;
            var speakerDistance = fragment.Element(ns500 + "SpeakerDistance")?.Value;
            var measurementMode = fragment.Element(ns500 + "MeasurementMode")?.Value;

            // "Azimuth" matches case-sensitively and "Horizontal" in any case; either sets
            // CouplerType to TestBoxStandard. Other orientations leave CouplerType out.
            if ("Azimuth".Equals(orientation) ||
                (orientation != null && orientation.Equals("Horizontal", StringComparison.InvariantCultureIgnoreCase)))
            {
                orientationSpecText = "TestBoxStandard";
            }

            var measurementCondition = new XElement(ns + measurementConditionElementName);
            // This call fixes the child order. Null entries are skipped, SpeakerGammaPosition
            // becomes TestStimulus, four values pass through mapping tables, and IntendedEarSide
            // is always TestBoxStandard.
            measurementCondition.Add(
                GetElement("Identifier", id),
                GetElement("TestStimulus", sgPosition),
                GetElement("SignalType", GetMappedSignalType(signalType)),
                GetElement("SignalOutput", GetMappedSignalOutput(signalOutput)),
                GetElement("MicrophoneLocation", microPhoneLocation),
                GetElement("SpeakerDistance", speakerDistance),
                GetElement("Orientation", orientation),
                GetElement("CouplerType", orientationSpecText),
                GetElement("MeasurementMode", GetMappedMeasurementMode(measurementMode)),
                GetElement("MeasurementIdentification", GetMappedMeasurementIdentification(identification)),
                GetElement("IntendedEarSide", "TestBoxStandard"));
            return measurementCondition;
        }

        private XElement ConvertToRecdMeasurementCondition(XElement fragment, XNamespace ns)
        {
            var measurementCondition = ConvertMeasurementCondition(fragment, ns, "RealEarCouplerDifferenceMeasurementCondition");
            var cond = measurementCondition;
            // Orientation is removed from the coupler-difference condition, but a CouplerType
            // already derived from it stays.
            var metadataElement = cond?.Element(ns + "Orientation");
            if (metadataElement == null)
            {
                return measurementCondition;
            }
            metadataElement.Remove();
            return measurementCondition;   
        }

        private Dictionary<string, string> GetInsertionGainValues(XDocument doc500, XElement aidedMeasurementCondition)
        {
            // Returns insertion gains keyed by point type from the first IntendedOutput whose
            // MeasurementConditions block matches. Every no-match path returns an empty
            // dictionary.
            if (doc500.Root == null) return new Dictionary<string, string>();

            var ns500 = doc500.Root?.GetDefaultNamespace();
            var responses = doc500.Root?.Element(ns500 + "FitCollection")?.Elements(ns500 + "IntendedOutput");

            if (responses == null)
            {
                return new Dictionary<string, string>();
            }

            foreach (var response in responses)
            {
                foreach (var condition in response.Elements(ns500 + "MeasurementConditions"))
                {
                    if (!DoMeasurementConditionsMatch(condition, aidedMeasurementCondition)) continue;

                    // Once a match is found, the result comes from that response alone and later
                    // IntendedOutput elements are ignored.
                    var targetToReturn = new Dictionary<string, string>();

                    foreach (var frequencyResponse in response.Elements(ns500 + "AdditionalMeasuredPoint"))
                    {
                        var pointType = frequencyResponse.Element(ns500 + "AdditionalMeasuredPointType")?.Value;
                        if (string.IsNullOrEmpty(pointType) || pointType.Equals("OSPL90") || pointType.Equals("CIC")) continue;
                        var unaidedValue = frequencyResponse.Element(ns500 + "UnaidedValue")?.Value;
                        var aidedValue = frequencyResponse.Element(ns500 + "AidedValue")?.Value;

                        decimal unaidedDecimal;
                        decimal aidedDecimal;

                        var unaidedParsed = decimal.TryParse(unaidedValue, NumberStyles.Float, 
                            CultureInfo.InvariantCulture, out unaidedDecimal);
                        var aidedParsed = decimal.TryParse(aidedValue, NumberStyles.Float,
                            CultureInfo.InvariantCulture, out aidedDecimal);

                        // A point whose values fail invariant-culture parsing, such as "50,1", is
                        // left out; NumberStyles.Float accepts a sign, a decimal point and an
                        // exponent.
                        if (unaidedParsed && aidedParsed)
                        {
                            // Add throws on a point type repeated within the matched response;
                            // Convert catches the throw and returns null. Decimal Math.Round uses
                            // banker's rounding, so 22.35 gives 22.4 and 22.25 gives 22.2.
                            targetToReturn.Add(
                                pointType,
                                Math.Round(aidedDecimal - unaidedDecimal, 1)
                                    .ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    return targetToReturn;
                }
            }
            return new Dictionary<string, string>();
        }

        private bool DoMeasurementConditionsMatch(XElement realEarInsertionResponseCondition, XElement aidedCondition)
        {
            // Two conditions match when Identifier, SpeakerGammaPosition, SignalType, SignalOutput
            // and Orientation are all equal. A field missing on both sides counts as equal, since
            // both values are null.
            var insertionConditionValues = GetMeasurementValuesForComparison(realEarInsertionResponseCondition);
            var aidedConditionValues = GetMeasurementValuesForComparison(aidedCondition);

            // Both dictionaries hold the same five keys, so ordering by key aligns them.
            // SequenceEqual then compares each key and value with ordinal string equality.
            return 
                insertionConditionValues.OrderBy(kvp => kvp.Key).SequenceEqual(aidedConditionValues.OrderBy(kvp => kvp.Key));

            Dictionary<string, string> GetMeasurementValuesForComparison(XElement measurementCondition)
            {
                var performances = new Dictionary<string, string>();

                // Each condition is read in its own default namespace, so blocks from differently
                // declared documents can still match.
                var ns500 = measurementCondition.GetDefaultNamespace();
                performances.Add("Identifier", measurementCondition.Element(ns500 + "Identifier")?.Value);
                performances.Add("SpeakerGammaPosition", measurementCondition.Element(ns500 + "SpeakerGammaPosition")?.Value);
                performances.Add("SignalType", measurementCondition.Element(ns500 + "SignalType")?.Value);
                performances.Add("SignalOutput", measurementCondition.Element(ns500 + "SignalOutput")?.Value);
                performances.Add("Orientation", measurementCondition.Element(ns500 + "Orientation")?.Value);
                return performances;
            }
        }

        #region "Type Mappers"

        /// <summary>
        /// A null input stays null, so GetElement omits the element; values absent from the table
        /// pass through unchanged.
        /// </summary>
        private string GetMappedSignalType(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return 
                RemTypeMappers.SignalType500To502.TryGetValue(inputValue, out value) ? 
                value : 
                inputValue; // fallback: input value
        }

        /// <summary>
        /// Feeds the SignalOutput element of converted conditions, following the same null and
        /// fallback rules as the signal type mapper.
        /// </summary>
        private string GetMappedSignalOutput(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return
                RemTypeMappers.OutputSignalType500To502.TryGetValue(inputValue, out value) ? 
                value : 
                inputValue; // fallback: input value
        }

        /// <summary>
        /// Feeds MeasurementMode in converted conditions.
        /// </summary>
        private string GetMappedMeasurementMode(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return
                RemTypeMappers.MeasurementMode500To502.TryGetValue(inputValue, out value) ?
                value :
                inputValue; // fallback: input value
        }

        /// <summary>
        /// The result decides whether MeasurementIdentification exists, which the converters
        /// require before emitting a section.
        /// </summary>
        private string GetMappedMeasurementIdentification(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return
                RemTypeMappers.MeasurementIdentification500To502.TryGetValue(inputValue, out value) ? 
                value : 
                inputValue; // fallback: input value
        }

        /// <summary>
        /// Used only for FittingRuleType in converted full targets.
        /// </summary>
        private string GetMappedFittingRule(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return
                RemTypeMappers.FittingRule500To502.TryGetValue(inputValue, out value) ?
                value :
                inputValue; // fallback: input value
        }

        /// <summary>
        /// Used only for the CouplerType of full targets; condition CouplerType comes from
        /// Orientation instead.
        /// </summary>
        private string GetMappedCoupler(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return
                RemTypeMappers.CouplerType500To502.TryGetValue(inputValue, out value) ?
                value :
                inputValue; // fallback: input value
        }

        /// <summary>
        /// Used only for HearingInstrumentType in converted full targets.
        /// </summary>
        private string GetMappedHearingInstrument(string inputValue)
        {
            if (inputValue == null)
                return null;

            string value;
            return
                RemTypeMappers.HearingInstrumentType500T502.TryGetValue(inputValue, out value) ?
                value :
                inputValue; // fallback: input value
        }
        #endregion
    }
}
