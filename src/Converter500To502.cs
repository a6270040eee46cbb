namespace Privevex.Noah.ActionConverters
{
    using System.Linq;
    using System.Xml.Linq;
    using log4net;
    using Privevex.Noah.ActionConverters.Utility;
    using NoahDataInterfaces.ActionConverters;

    /// <summary>
    /// Converts user serialized data from version 5.0 to 5.0.2.
    /// </summary>
    internal class Converter500To502
    {
        /// <summary>
        /// Converts the specified public data to Audiogram version 5.0.2.
        /// </summary>
        /// <param name="publicData">The public data.</param>
        internal byte[] Convert(byte[] publicData)
        {
            // convert byte array to XDocument
            var xDoc = XDocumentUtils.UpdateDefaultNamespace(
                XDocumentUtils.GetXDocument(publicData), VersionStrings.v_5_0_2);

            // The root attributes are rewritten before the speech points are extended. Both steps
            // work on the same document after its default namespace has been updated.
            this.UpdateRootElementAttributes(xDoc);

            // add extended data element to all speech points
            this.ExtendSpeechPoints(xDoc);

            // convert XDocument back to byte array and return
            return XDocumentUtils.GetByteArray(xDoc, SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Adds one extended-data child, with the value from DataFormatConstants.v_1_0, to every
        /// element with a matching local name at any depth. Running this twice on the same document
        /// adds a second child.
        /// </summary>
        private void ExtendSpeechPoints(XDocument doc)
        {
            if (doc.Root == null)
            {
                return;
            }

            // New children use the root's default namespace, which is the updated one, so they
            // share the namespace of their parents.
            var ns = doc.Root.GetDefaultNamespace();

            var elementsToCheck = new[] { "SingleFrequencyMeasurement", "SingleFrequencyPrediction", "PatientMeasureMaskSpeech", "AdditionalMaskingCurvePoints" };

            foreach (var parentElement in elementsToCheck)
            {
                var eName = parentElement;
                // The match is on local name only, so elements are found whatever namespace they
                // are in.
                foreach (var element in doc.Descendants().Where(p => p.Name.LocalName == eName))
                {
                    if (element != null)
                    {
                        element.Add(new XElement(ns + RootXmlElements.ExtendedDataPointsXmlElement, DataFormatConstants.v_1_0));
                    }
                }
            }
        }

        /// <summary>
        /// A root with none of these attributes is left as it is. Attributes that are missing are
        /// never added.
        /// </summary>
        private void UpdateRootElementAttributes(XDocument doc)
        {
            if (doc.Root == null)
            {
                return;
            }

            // version attribute is not part of the default namespace
            foreach (var nc in doc.Root.Attributes().ToList())
            {
                // The attributes are copied with ToList first, so the loop does not walk the live
                // attribute sequence while values are being set.
                if (nc.Name.LocalName.Equals("version"))
                {
                    nc.SetValue("5.0.2");
                }
                else if (nc.Name.LocalName.Equals("xmlns"))
                {
                    nc.SetValue("http://www.noahcomputing.org/manufacturersportalschema/5.0.2");
                }
                else if (nc.Name.LocalName.Equals("type"))
                {
                    // Every converted document gets this fixed type value, whatever type value it
                    // had before.
                    nc.SetValue("MeasureAudiogramV5_0");
                }
            }
        }
    }
}
