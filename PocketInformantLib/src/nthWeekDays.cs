/*
 * One "nth weekday" rule inside PIRecurrence, pairing a day number with a week number.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	public class nthWeekDays
	{
		[XmlElement]
		public int dayOfWeek
		{
			get;
			set;
		}

		[XmlElement]
		public int weekNumber
		{
			get;
			set;
		}
	}
}
