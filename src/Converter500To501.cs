/*
 * Converts a journal XML payload. The bytes are parsed, and every element in the root's default
 * namespace is moved to the urn:com.privevex.noah.data.500 namespace. Root attributes are then
 * rewritten and an UtteranceState child is appended to selected elements. Finally the document is
 * serialised to UTF-8 bytes without indentation.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Privevex.Noah.ActionConverters
{
    class Converter500To501
    {
        internal byte[] Convert(byte[] publicData)
        {
            XDocument xmlDocument = XDocumentUtils.UpdateDefaultNamespace(XDocumentUtils.GetXDocument(publicData), "urn:com.privevex.noah.data.500");
            // The namespace move has already set every unnamespaced type attribute to the new
            // namespace URI, so the root's type set here overrides that value; attributes the root
            // lacks are not added.
            UpdateRootElementAttributes(xmlDocument);
            ExtendSpeechPoints(xmlDocument);
            return XDocumentUtils.GetByteArray(xmlDocument, SaveOptions.DisableFormatting);
        }

        private void ExtendSpeechPoints(XDocument doc)
        {
            if(doc.Root == null)
            {
                return;
            }

            XNamespace defaultNamespace = doc.Root.GetDefaultNamespace();

            // Elements are matched by local name only, in any namespace; an element that already
            // has an UtteranceState child gets a second one appended.
            foreach (string currentParentElement in new string[] { "digSpeechID", "trgAddress", "trgName", "App" })
            {
                foreach (XElement el in doc.Descendants().Where(p => p.Name.LocalName == currentParentElement))
                {
                    if (el != null)
                    {
                        el.Add(new XElement(defaultNamespace + "UtteranceState", "0"));
                    }
                }
            }
        }

        private void UpdateRootElementAttributes(XDocument doc)
        {
            if (doc.Root == null)
            {
                return;
            }

            // The attributes are copied to a list first, so the loop works over a fixed snapshot
            // while values are changed.
            foreach (XAttribute attribute in doc.Root.Attributes().ToList<XAttribute>())
            {
                if (attribute.Name.LocalName.Equals("convertedFromDataStandard"))
                {
                    attribute.SetValue(DataFormats.NOAH_CONSTRUCT);
                }
                else if (attribute.Name.LocalName.Equals("version"))
                {
                    attribute.SetValue("500");
                }
                else if (attribute.Name.LocalName.Equals("type"))
                {
                    attribute.SetValue("http://www.noah.eu/schema/journal/500");
                }
            }
        }
    }
}
