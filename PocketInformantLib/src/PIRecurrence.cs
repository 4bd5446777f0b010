/*
 * Describes how an event or task repeats: a rule type, interval, count or end date, and day, month
 * and nth-weekday filters. The end date is stored as a string, and EndDate converts it with the
 * same year-1 and year-4501 markers used elsewhere.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("recurrence")]
	public class PIRecurrence
	{
		public PIRecurrence()
		{
			this.endDate = null;
			// -1 is the default count.
			count = -1;
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime EndDate
		{
			get
			{
				// An empty end date reads as year 1.
				if (string.IsNullOrEmpty(this.endDate))
				{
					return new DateTime(1,1,1);
				}

				return DateTime.Parse(this.endDate);
			}
			set
			{
				// Year 1 or 4501 clears the end date.
				if (value.Year == 1 || value.Year == 4501)
				{
					this.endDate = null;
					return;
				}
				this.endDate = value.ToString("s");
			}
		}

		[XmlElement]
		public string creationTz
		{
			get;
			set;
		}

		[XmlElement]
		public PIRecurrenceRuleEnum type
		{
			get;
			set;
		}

		[XmlElement]
		public int interval
		{
			get;
			set;
		}

		[XmlElement]
		public int count
		{
			get;
			set;
		}

		[XmlElement]
		public string endDate
		{
			get;
			set;
		}

		[XmlElement]
		public int[] daysOfWeek
		{
			get;
			set;
		}

		[XmlElement]
		public int[] daysOfMonth
		{
			get;
			set;
		}

		[XmlElement]
		public int[] monthsOfYear
		{
			get;
			set;
		}

		/// <summary>
		/// Each entry pairs a dayOfWeek with a weekNumber.
		/// </summary>
		[XmlElement]
		public nthWeekDays[] nthWeekDays
		{
			get;
			set;
		}
	}
}
