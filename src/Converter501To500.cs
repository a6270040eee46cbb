/*
 * Turns a journal XML payload into the older speech form. Elements in the root's default namespace
 * are moved to the journal namespace, and a fixed set of elements is deleted. Verb elements get
 * their zzName value copied in before Macro elements are removed. Listed enum values are then
 * reset to 0, and the root's attributes and noah prefix declaration are rewritten. The result is
 * serialised back to unindented UTF-8 bytes. Every step edits one shared XDocument in place, so
 * the order of the calls in Convert matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Privevex.Noah.ActionConverters
{
    class Converter501To500
    {
        internal byte[] Convert(byte[] publicData)
        {
            // Renaming runs first: it also sets every unnamespaced type attribute to the journal
            // namespace URI, which UpdateRootElementAttributes later overwrites on the root only.
            XDocument xmlDocument = XDocumentUtils.UpdateDefaultNamespace(XDocumentUtils.GetXDocument(publicData), "http://www.noah.eu/schema/journal");
            Delete501Elements(xmlDocument);
            // Runs after deletion, so elements already removed by Delete501Elements take no part
            // in the zzName-to-Verb copy.
            ComplexUpdates501Elements(xmlDocument);
            Update501EnumValues(xmlDocument);
            UpdateRootElementAttributes(xmlDocument);
            UpdateRootNameSpaces(xmlDocument);
            return XDocumentUtils.GetByteArray(xmlDocument, SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Deletes the elements listed below
        /// </summary>
        /// <param name="doc"></param>
        private void Delete501Elements(XDocument doc)
        {
            foreach (string removeElementName in new string[] { "ConfidenceValue", "SpeakerNumber", "MSG_TIMESTAMP", "GAIN", "WavPos", "NoahServer", "ProcVerTAC", "NoahVerTAC" })
            {
                // Remove() on the query collects all matches before detaching them, so removal
                // does not disturb the enumeration; matching is by local name in any namespace.
                doc.Descendants().Where(p => p.Name.LocalName == removeElementName).Remove();
            }            
        }

        private void ComplexUpdates501Elements(XDocument doc)
        {
            #region - Copies zzName value to Verb element values
            // For each DDName, the value of its last zzName descendant wins; with no zzName,
            // sValue stays null and no Verb is touched. Example: zzName 'a' followed by zzName 'b'
            // copies 'b'.
            foreach (XElement DDName in doc.Descendants().Where(e => e.Name.LocalName == "DDName"))
            {
                string sValue = null;

                foreach (var zzName in DDName.Descendants())
                {
                    if (zzName.Name.LocalName == "zzName") //Obtain value from zzName element
                    {
                        sValue = zzName.Value;
                    }
                }

                if (DDName.Parent != null)
                {
                    // Only leaf elements under the DDName's parent are considered, so a Verb with
                    // child elements is never overwritten; Verbs anywhere below that parent
                    // qualify, not just siblings of DDName.
                    foreach (var macroVerb in DDName.Parent.Descendants().Where(p => p.HasElements == false))
                    {
                        if ((macroVerb.Name.LocalName == "Verb") && sValue != null)
                        {
                            macroVerb.SetValue(sValue);
                        }
                    }
                }
            }
            #endregion

            // Every Macro element is removed with its content, whether or not any DDName was
            // found.
            doc.Descendants().Where(e => e.Name.LocalName == "Macro").Remove();
        }

        private void UpdateRootElementAttributes(XDocument doc)
        {
            if (doc.Root == null)
            {
                return;
            }

            // A snapshot is taken so attribute values can be set during the loop; absent
            // attributes are not created.
            foreach (XAttribute attribute in doc.Root.Attributes().ToList<XAttribute>())
            {
                if (attribute.Name.LocalName.Equals("convertedFromDataStandard"))
                {
                    attribute.SetValue(DataFormats.PIN_DRAGON);
                }
                else if (attribute.Name.LocalName.Equals("version"))
                {
                    attribute.SetValue("501");
                }
                else if (attribute.Name.LocalName.Equals("type"))
                {
                    attribute.SetValue("application/x-noah-speech");
                }
            }
        }

        private void UpdateRootNameSpaces(XDocument doc)
        {
            if (doc.Root == null)
            {
                return;
            }
            
            // The local name noah matches an xmlns:noah prefix declaration as well as a plain noah
            // attribute; the ToList snapshot lets attributes be removed inside the loop.
            foreach (XAttribute attribute in doc.Root.Attributes().ToList<XAttribute>())
            {
                if (attribute.Name.LocalName.Equals("noah"))
                {
                    attribute.Remove();
                }
            }
        }

        private void Update501EnumValues(XDocument doc)
        {
            string[] updateElementNames = new string[] { "voice", "UtteranceState" };
            string[] removeElementValue = new string[] { "Undefined", "UnSpecified", "None", "No_Specification", "PERSO_TAC", "TRANSCRIPT_TAC", "toto", "Unknown", "Garbage_Speech", "spoken_as_dictated_commands", "STRUCT_SR", "Comp_Abbrev_Itemization", "ExtraChDigitOff" };
            foreach (string updateElementName in updateElementNames)
            {
                foreach (XElement voice in doc.Descendants().Where(p => p.Name.LocalName == updateElementName))
                {
                    // The match is exact and case-sensitive: a voice value of None becomes 0,
                    // while none or any unlisted value is left unchanged.
                    if (removeElementValue.Contains(voice.Value))
                    {
                        voice.SetValue("0");
                    }
                }
            }
        }
    }
}
