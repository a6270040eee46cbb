/*
 * Converts a 5.0.2 XML message back to the 500 form and returns it as bytes. Convert parses the
 * input and hands it to XDocumentUtils.UpdateDefaultNamespace, then edits the returned document in
 * place. It deletes elements the older form lacks, folds each AdditionalMaskingPoint into its
 * parent test, adds MaskingFrequency to phonatory tests, maps some Method and Kind values to "1"
 * and rewrites root attributes. Elements are matched by local name only, whatever namespace they
 * carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using log4net;



namespace Privevex.Noah.ActionConverters
{
	internal class Converter502To500 
	{
		/// <summary>
		/// Maps a test element's local name to the name of its status element. That element
		/// receives the masking point status and marks where a new SpecifiedMaskingLevelSet goes.
		/// </summary>
		private readonly Dictionary<string, string> _statusNameDictionary;

		public Converter502To500()
		{
			_statusNameDictionary = new Dictionary<string, string>
				{
					{ "PhonatoryTesting", "StatusElementA" },
					{ "TestElementB", "StatusElementA" },
					{ "TestElementC", "StatusElementA" },
					{ "TestElementD", "StatusElementD" },
					{ "TestElementE", "StatusElementE" }
				};
		}

		internal byte[] Convert(byte[] publicData)
		{
			var x = XDocumentUtils.GetXDocument(publicData);

			var x1 = XDocumentUtils.UpdateDefaultNamespace(x, Constants.Xmlns502);

			Delete502Elements(x1);
			ComplexUpdates502Elements(x1);
			Update502EnumValues(x1);
			UpdateRootElementAttributes(x1);
			UpdateRootNameSpaces(x1);

			return XDocumentUtils.GetByteArray(x1, SaveOptions.DisableFormatting);
		}

		private void Delete502Elements(XDocument doc)
		{
			var toBeRemoved = new[]
				{
					"MaskingPoint",
					"BEMaskingInLoudspeakerTesting",
					"BEMaskingInLoudspeakerTestingStatus",
					"MaskingSpeechTestPerformedInLoudspeaker",
					"MaskingSpeechTestPerformedInLoudspeakerStatus"
				};

			// Removes every descendant with one of these exact local names, at any depth.
			// AdditionalMaskingPoint does not match "MaskingPoint".
			foreach (var removeElementName in toBeRemoved)
			{
				doc
					.Descendants()
					.Where(p => p.Name.LocalName == removeElementName)
					.Remove();
			}
		}

		/// <summary>
		/// Copies each AdditionalMaskingPoint into its parent and then removes them all.
		/// MaskingFrequency is added only afterwards, so the insertion fallback below sees only
		/// MaskingFrequency elements that were already in the input.
		/// </summary>
		private void ComplexUpdates502Elements(XDocument doc)
		{
			var audiogramElements = doc
				.Descendants()
				.Where(e => e.Name.LocalName == "AdditionalMaskingPoint");

			foreach (var audiogramElement in audiogramElements)
			{
				var additionalMaskingPoint = new AdditionalMaskingPoint();
				// A missing child leaves its field null, and the matching parent element is then
				// left as it is, except for the masking level.
				foreach (var element in audiogramElement.Descendants())
				{
					if (element.Name.LocalName == "AdditionalStimulusLevel")
					{
						additionalMaskingPoint.AdditionalStimulusLevel = element.Value;
					}
					if (element.Name.LocalName == "AdditionalMaskingLevel")
					{
						additionalMaskingPoint.AdditionalMaskingLevel = element.Value;
					}
					if (element.Name.LocalName == "AdditionalMaskingPointStatus")
					{
						additionalMaskingPoint.AdditionalMaskingPointStatus = element.Value;
					}
				}
				AddorUpdateAdditionalMaskingData(audiogramElement, additionalMaskingPoint);
			}

			doc
				.Descendants()
				.Where(e => e.Name.LocalName == "AdditionalMaskingPoint")
				.Remove();

			AddMaskingFrequency(doc);
		}

		private void AddorUpdateAdditionalMaskingData(XElement element, AdditionalMaskingPoint additionalMaskingPoint)
		{
			if (element.Parent == null)
			{
				return;
			}

			var parentNodeName = element.Parent.Name.LocalName;
			string statusTargetElement;
			// A parent missing from the dictionary leaves statusTargetElement null. No element
			// then matches it, and the status is not copied.
			_statusNameDictionary.TryGetValue(parentNodeName, out statusTargetElement);

			// The parent's descendants are listed before any edit, so inserted elements are not in
			// the list. SingleOrDefault throws if two elements share the name.
			var xElements = element.Parent.Descendants() as IList<XElement> ?? element.Parent.Descendants().ToList();

			var stimulusLevel = xElements.SingleOrDefault(x => x.Name.LocalName == "StimulusLevel");
			if (stimulusLevel != null && additionalMaskingPoint.AdditionalStimulusLevel != null)
			{
				stimulusLevel.SetValue(additionalMaskingPoint.AdditionalStimulusLevel);
			}

			// An existing SpecifiedMaskingLevelSet takes the additional level, or is removed if
			// there is none. Otherwise a new one goes before the status element, else after
			// MaskingFrequency, else after StimulusLevel. A null level leaves it empty.
			var specifiedMaskingLevelSet = xElements.SingleOrDefault(x => x.Name.LocalName == "SpecifiedMaskingLevelSet");
			if (specifiedMaskingLevelSet != null)
			{
				if (additionalMaskingPoint.AdditionalMaskingLevel != null)
				{
					specifiedMaskingLevelSet.SetValue(additionalMaskingPoint.AdditionalMaskingLevel);
				}
				else
				{
					specifiedMaskingLevelSet.Remove();
				}
			}
			else
			{
				var maskingLevel = xElements.FirstOrDefault(i => i.Name.LocalName == statusTargetElement);
				if (maskingLevel != null)
				{
					maskingLevel.AddBeforeSelf(new XElement(element.GetDefaultNamespace() + "SpecifiedMaskingLevelSet", additionalMaskingPoint.AdditionalMaskingLevel));
				}
				else
				{
					maskingLevel = xElements.FirstOrDefault(i => i.Name.LocalName == "MaskingFrequency");
					if (maskingLevel != null)
					{
						maskingLevel.AddAfterSelf(new XElement(element.GetDefaultNamespace() + "SpecifiedMaskingLevelSet", additionalMaskingPoint.AdditionalMaskingLevel));
					}
					else
					{
						maskingLevel = xElements.FirstOrDefault(i => i.Name.LocalName == "StimulusLevel");
						if (maskingLevel != null)
						{
							maskingLevel.AddAfterSelf(new XElement(element.GetDefaultNamespace() + "SpecifiedMaskingLevelSet", additionalMaskingPoint.AdditionalMaskingLevel));
						}
					}
				}
			}

			var additionalMaskingPointStatus = xElements.SingleOrDefault(x => x.Name.LocalName == statusTargetElement);
			if (additionalMaskingPointStatus != null && additionalMaskingPoint.AdditionalMaskingPointStatus != null)
			{
				additionalMaskingPointStatus.SetValue(additionalMaskingPoint.AdditionalMaskingPointStatus);
			}
		}

		/// <summary>
		/// Inserts MaskingFrequency, holding the Frequency value, right after StimulusLevel.
		/// Nothing is added when StimulusLevel is absent.
		/// </summary>
		private void AddMaskingFrequency(XDocument doc)
		{
			//Transfer Frequency from PhonatoryTesting to MaskingFrequency element;

			var phonatoryTesting = doc
			   .Descendants()
			   .Where(e => e.Name.LocalName == "PhonatoryTesting");

			foreach (var testElemet in phonatoryTesting)
			{
				IList<XElement> xElements = testElemet.Descendants() as IList<XElement> ?? testElemet.Descendants().ToList();

				var frequency = xElements.SingleOrDefault(x => x.Name.LocalName == "Frequency");
				var maskingFrequency = xElements.SingleOrDefault(x => x.Name.LocalName == "MaskingFrequency");

				if (frequency != null && maskingFrequency == null)
				{
					var frequencyValue = frequency.Value;
					var maskingFrequencyPoint = xElements.SingleOrDefault(i => i.Name.LocalName == "StimulusLevel");
					if (maskingFrequencyPoint != null)
					{
						maskingFrequencyPoint.AddAfterSelf(new XElement(testElemet.GetDefaultNamespace() + "MaskingFrequency", frequency.Value));
					}
				}
			}
		}

		/// <summary>
		/// Overwrites these three attributes when present. Missing attributes are not added.
		/// </summary>
		private void UpdateRootElementAttributes(XDocument doc)
		{
			if (doc.Root == null)
			{
				return;
			}
			var rootAttributes = doc.Root.Attributes().ToList();
			//Update Message_Code in RootElement
			foreach (var attribute in rootAttributes)
			{
				if (attribute.Name.LocalName.Equals("MessageCode"))
				{
					attribute.SetValue(Constants.Message_Code);
				}
				else if (attribute.Name.LocalName.Equals("MessageType"))
				{
					attribute.SetValue(Constants.Message_Version_R1_0_500T);
				}
				else if (attribute.Name.LocalName.Equals("MessageCreationTs"))
				{
					attribute.SetValue(Constants.MessageCreationTs);
				}
			}
		}

		/// <summary>
		/// Removes root attributes whose local name is exactly "Xmlns", compared case-sensitively.
		/// The list copy lets them be removed inside the loop.
		/// </summary>
		private void UpdateRootNameSpaces(XDocument doc)
		{
			if (doc.Root == null)
			{
				return;
			}
			var rootAttributes = doc.Root.Attributes().ToList();

			foreach (var attribute in rootAttributes)
			{
				if (attribute.Name.LocalName.Equals("Xmlns"))
				{
					attribute.Remove();
				}
			}
		}

		/// <summary>
		/// Sets a Method or Kind element to "1" only when its whole text equals one of these
		/// strings. Values with surrounding spaces stay as they are.
		/// </summary>
		private void Update502EnumValues(XDocument doc)
		{
			var elementName = new[]
				{
					"Method",
					"Kind"
				};

			var enumKeyValues = new[]
				{
					"1" ,
					"4",
					"1Hz",
					"2Hz",
					"3Hz",
					"4Hz",
					"5Hz",
					"6Hz",
					"7",
					"MaskingPoint"
				};


			foreach (var updateElementName in elementName)
			{
				foreach (var ele in doc.Descendants().Where(p => p.Name.LocalName == updateElementName))
				{
					if (enumKeyValues.Contains(ele.Value))
					{
						ele.SetValue("1");
					}
				}
			}
		}
	}
}
