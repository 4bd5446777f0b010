/*
 * A context entity whose only added field is lastSeen, stored as a string.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("contexts")]
	public class PIContext : PIEntity
	{
		[XmlElement]
		public string lastSeen
		{
			get;
			set;
		}
	}
}
