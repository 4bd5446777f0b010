/*
 * Maps a goal element; name, note, contributes and level are all kept as raw strings, none parsed.
 */
using System.Xml.Serialization;

namespace ToodledoLib
{
    [XmlRoot("goal")]
    public class ToodleDoTaskGoal : ToodleDoEntity
    {
        [XmlElement]
        public string name;

        [XmlElement]
        public string note;

        [XmlElement]
        public string contributes;

        [XmlElement]
        public string level;
    }
}
