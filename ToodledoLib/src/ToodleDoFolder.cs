/*
 * Maps a folder element; every field, including the private flag, is kept as a raw string.
 */
using System.Xml.Serialization;

namespace ToodledoLib
{
    [XmlRoot("folder")]
    public class ToodleDoFolder : ToodleDoEntity
    {
        /// <summary>
        /// The capital P avoids the C# keyword, while the attribute keeps the element name private.
        /// </summary>
        [XmlElement("private")]
        public string Private;

        [XmlElement]
        public string archived;

        [XmlElement]
        public string order;

        [XmlElement]
        public string name;

    }
}
