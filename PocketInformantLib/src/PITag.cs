/*
 * A tag entity that adds a colour and an icon.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("tags")]
	public class PITag : PIEntity
	{
		[XmlElement]
		public string color
		{
			get;
			set;
		}

		[XmlElement]
		public string icon
		{
			get;
			set;
		}
	}
}
