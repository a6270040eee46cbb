/*
 * Holds the shared constants of the hearing-instrument converters: the XML format code, the
 * element and attribute names of the DataSet document, and the message texts for a bad data type
 * or a missing element. Both hearing-instrument paths take the same reader path, so the two record
 * kinds are looked up at one place in the document.
 */
namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// The XML format code of the hearing-instrument converters.
    /// </summary>
    public static class NoahXmlData
    {
        /// <summary>
        /// The code is an int, while IConvert passes formats as short. A comparison between the two
        /// widens the short, so 500 matches without a cast.
        /// </summary>
        public const int Format = 500;
    }

    /// <summary>
    /// Names and messages of the hearing-instrument converters. The DataSet root and its children
    /// are in no namespace, as the remote-control converter writes them.
    /// </summary>
    public static class LocalizeValues
    {
        public const string XML_NODEROOT = "DataSet";
        public const string XML_NAMESPACE_ROOT = "h";
        public const string XML_NAMESPACE = "http://www.privevex.com";
        public const string XML_MAJORVERSION = "format";
        public const string XML_BOUNCED = "has-extensions";
        public const string XML_FROMFORMAT = "orig-format";
        /// <summary>
        /// Both paths are const and are set from NoahXmlReader.dataset_path, which the language
        /// allows only if that field is itself a compile-time constant string.
        /// </summary>
        public const string XML_PATH_HEARINSTRUMENT = NoahXmlReader.dataset_path;
        public const string XML_PATH_HEARINSTRUMENTFIT = NoahXmlReader.dataset_path;

        public const string XML_ELEMENT_TYPENAME = "TypeName";
        public const string XML_ELEMENT_CATEGORY = "Category";
        public const string XML_ELEMENT_DEVICECATEGORY = "DeviceCategory";
        public const string XML_ELEMENT_SERIALNO = "SerialNo";
        public const string XML_ELEMENT_VENTTYPE = "VentType";
        public const string XML_ELEMENT_EARMOLFORM = "EarMoldForm";
        public const string XML_ELEMENT_EARMOLDTEXT = "EarMoldText";
        public const string XML_ELEMENT_SOUNDCANALTYPE = "SoundCanalType";
        public const string XML_ELEMENT_DEVICEBATTERY = "DeviceBattery";
        public const string XML_ELEMENT_BATTERYTYPE = "BatteryType";
        public const string XML_ELEMENT_DATEOFAUDIOGRAM = "DateOfAudiogram";
        public const string XML_ELEMENT_RESERVED = "Reserved";
        public const string XML_ELEMENT_EXTENSIONDATA = "extensiondata";

        public const string SERI_INVALID_DATATYPE = "Invalid data type";
        /// <summary>
        /// The placeholders take, in this order, the data type, the from format and the to format
        /// when the text is passed to string.Format.
        /// </summary>
        public const string SERI_ELEMENT_NOT_FOUND = "No hearing instrument element found for data type {0}, {1} to {2}";
    }
}
