/*
 * Describes a calendar by its colour, notes and tz string, with identity coming from PIEntity.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("calendars")]
	public class PICalendar : PIEntity
	{
		[XmlElement]
		public string color
		{
			get;
			set;
		}

		[XmlElement]
		public string notes
		{
			get;
			set;
		}

		[XmlElement]
		public string tz
		{
			get;
			set;
		}
	}
}
