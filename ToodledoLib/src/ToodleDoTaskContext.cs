/*
 * Maps a context element that carries only a name, kept as a string.
 */
using System.Xml.Serialization;

namespace ToodledoLib
{
    [XmlRoot("context")]
    public class ToodleDoTaskContext : ToodleDoEntity
    {
        [XmlElement]
        public string name;
    }
}
