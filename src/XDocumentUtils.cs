/*
 * Holds LINQ to XML helpers for the converters. They parse payload bytes into an XDocument and
 * move elements from the root's default namespace into another namespace. Other helpers prune
 * empty elements and retarget elements with no namespace, build a new root document, read and set
 * root attributes, and serialise the document back to bytes. The converters call GetXDocument,
 * then UpdateDefaultNamespace, then apply their own edits, and finish with GetByteArray. Most
 * methods change the given document in place rather than copying it.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Privevex.Noah.ActionConverters
{
    class XDocumentUtils
    {
        /// <summary>
        /// Moves the elements of the root's default namespace into the given namespace
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="newNamespace"></param>
        internal static XDocument UpdateDefaultNamespace(XDocument xmlDocument, XNamespace newNamespace)
        {
            // Without a root there is nothing to rename, and null is returned instead of the
            // document.
            if (xmlDocument.Root != null)
            {
                // If the root declares no default namespace, GetDefaultNamespace yields the empty
                // namespace, so the elements that have no namespace are the ones moved.
                return GetUpdatedXDocument(xmlDocument, xmlDocument.Root.GetDefaultNamespace(), newNamespace);
            }
            else { return null; }
        }

        private static XDocument GetUpdatedXDocument(XDocument source, XNamespace originalNamespace, XNamespace newNamespace)
        {
            // The default namespace is read once before renaming, so only elements originally in
            // it are moved. A default namespace declaration on a moved element moves with it.
            foreach (var element in source.Descendants().Where(x => x.Name.Namespace.Equals(originalNamespace)))
            {
                if (!element.Name.Equals(null))
                    element.Name = newNamespace + element.Name.LocalName;
                // Example: moving <Speech xmlns="A"><data/></Speech> to B gives both elements
                // names in B and rewrites the root's xmlns value to B, so the declaration matches
                // the element names.
                element.Attribute("xmlns")?.SetValue(newNamespace.NamespaceName);
            }


            // Any element with an unnamespaced type attribute, the root included, gets that
            // attribute set to the new namespace URI, whichever namespace the element itself is
            // in.
            foreach (var element in source.Descendants().Where(x => x.Attributes().Any(y => y.Name == "type")))
            {
                element.Attribute("type").SetValue(newNamespace);
            }
            return source;
        }
        
        public static void RemoveEmptyElements(XDocument doc)
        {
            if (doc.Root != null)
            {
                // Value joins all descendant text, so a parent whose children hold only whitespace
                // is removed together with them; the root itself is kept. Example: <a><b> </b></a>
                // under the root removes a.
                doc.Root.Descendants().Where(e => e.IsEmpty || string.IsNullOrWhiteSpace(e.Value)).Remove(); // Removes all the descendants which are empty or whitespace
            }
        }

        public static void RemoveEmptyNamespaces(XDocument doc)
        {
            if (doc.Root == null)
            {
                return;
            }

            // Descendants come in document order, so a parent is renamed before its children and a
            // nested chain inherits the namespace step by step. Example: under root {A}, <x
            // xmlns=""><y/></x> becomes {A}x containing {A}y. The root itself is never changed.
            foreach (XElement emptyNamespaceElement in doc.Root.Descendants().Where(n => n.Name.NamespaceName == ""))
            {
                // The explicit empty xmlns declaration is dropped so that it no longer conflicts
                // with the namespace the element takes from its parent.
                emptyNamespaceElement.Attributes("xmlns").Remove();
                if (emptyNamespaceElement.Parent != null)
                {
                    emptyNamespaceElement.Name = emptyNamespaceElement.Parent.Name.Namespace + emptyNamespaceElement.Name.LocalName;
                }
            }
        }

        public static XDocument GetXDocument(byte[] publicData)
        {
            using (var ms = new MemoryStream(publicData))
            {
                // Malformed XML makes Load throw; the stream is disposed once the document has
                // been fully built.
                return XDocument.Load(ms);
            }
        }

        public static byte[] GetByteArray2(XDocument doc, SaveOptions options = SaveOptions.DisableFormatting)
        {
            // Unlike GetByteArray, this also rejects a document that has no root.
            if (doc == null || doc.Root == null)
            {
                throw new ArgumentNullException("XDocument");
            }

            using (MemoryStream m = new MemoryStream())
            {
                doc.Save(m, options);
                return m.ToArray();
            }
        }

        /// <summary>
        /// Returns bytearray from xDocument
        /// </summary>
        /// <param name="doc" type="XDocument"></param>
        /// <returns>returns byteArray</returns>
        public static byte[] GetByteArray(XDocument doc, SaveOptions saveOptions)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("XDocument");
            }

            StringBuilder sbDoc = new StringBuilder();

            // StringWriter reports UTF-16 by default, and the XML declaration is written with the
            // writer's encoding; this writer makes the declaration say utf-8, matching the bytes
            // produced below.
            using (TextWriter textWriter = new StringWriterUtf8(sbDoc))
            {
                doc.Save(textWriter, saveOptions);
            }

            // GetBytes adds no byte order mark, so the result starts directly with the XML
            // declaration.
            return Encoding.UTF8.GetBytes(sbDoc.ToString());
        }

        internal static XDocument GetNewImpedanceDocument(int version)
        {
            XNamespace defaultNamespace = XNamespace.Get("urn:com.privevex.noah.data.");
            XNamespace xsiNamespace = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            XNamespace noahNameSpace = XNamespace.Get("http://www.noah.eu/schema/standard");
            string elementName = "digitalSpeech";
            // Versions up to 500 keep the urn namespace exactly as given, with no version
            // appended, and use a digitalSpeech root. Above 500, the version is appended to the
            // journal schema namespace and the root is Speech; for example, 501 gives a namespace
            // ending in journal/501.
            if (version > 500)
            {
                defaultNamespace = XNamespace.Get("http://www.noah.eu/schema/journal/" + version);
            }

            if (version > 500)
            {
                elementName = "Speech";
            }

            return new XDocument(new XElement(defaultNamespace + elementName,
                            new XAttribute(XNamespace.Xmlns + "xsi", xsiNamespace),
                            new XAttribute(XNamespace.Xmlns + "noah", noahNameSpace),
                            new XAttribute("version", version.ToString())
                            ));

        }

        internal static string GetRootAttribute(XDocument doc, string attributeName)
        {
            if (doc.Root == null)
            {
                return null;
            }
            
            // Only an attribute without a namespace is found; a missing root or missing attribute
            // yields null.
            XAttribute attribute = doc.Root.Attribute(attributeName);

            if (attribute == null)
            {
                return null;
            }
            else
            {
                return attribute.Value;
            }
        }

        internal static void UpdateConvertedFromDataStandardAttribute(XDocument doc, string attributeValue)
        {
            if(doc.Root == null)
            {
                return;
            }

            XAttribute attribute = doc.Root.Attribute("convertedFromDataStandard");
            // An existing non-empty value is kept. The attribute is written only when it is
            // missing or empty, so a value set by an earlier step survives.
            if(string.IsNullOrEmpty(attribute?.Value))
            {
                doc.Root.SetAttributeValue("convertedFromDataStandard", attributeValue);
            }
        }

        /// <summary>
        /// Used only by GetByteArray, to control the encoding named in the XML declaration.
        /// </summary>
        private class StringWriterUtf8 : StringWriter
        {
            public StringWriterUtf8(StringBuilder sb) : base(sb) { }

            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }
        }
    }
}
