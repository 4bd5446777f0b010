/*
 * Maps a location element holding a name and a description, both as strings.
 */
using System.Xml.Serialization;

namespace ToodledoLib
{
    [XmlRoot("location")]
    public class ToodleDoTaskLocation : ToodleDoEntity
    {
        [XmlElement]
        public string name;

        [XmlElement]
        public string description;
    }
}
