/*
 * Models a calendar event for XML and JSON. Dates are kept as strings (startDate, endDate), and
 * the ignored StartDateUTC and EndDateUTC properties convert them to and from DateTime. Reminders,
 * attendees and attachments are held in ignored arrays, so they are never serialized with the
 * event. Whether the event repeats depends on the nested PIRecurrence.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("events")]
	public class PIEvent : PIEntity
	{
		public const string CALENDAR_DEFAULT = "InternalTaskCalendarUID";

		public PIEvent()
		{
			// Defaults: no start date, no recurrence and an empty tag array rather than null, with
			// the event filed under CALENDAR_DEFAULT.
			this.occurrenceHasTime = 0;
			this.startDate = null;
			this.recurrence = null;
			this.tags = new String[0];
			this.cal = CALENDAR_DEFAULT;
		}

		/// <summary>
		/// This is a separate auto-property with no link to _location, and only _location is
		/// serialized, under the name "location".
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public string Location
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public PIAlarm[] Reminder
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public PIAttendee[] Attendees
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public PIAttachment[] Attachments
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public bool IsRepeating
		{
			get
			{
				// A recurrence object with a null or empty creationTz does not count as repeating.
				return (this.recurrence != null && !string.IsNullOrEmpty(this.recurrence.creationTz));
			}
		}

		[XmlElement]
		public string startDate
		{
			get;
			set;
		}

		[XmlElement]
		public string startDateTz
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime StartDateUTC
		{
			get
			{
				// An empty start reads as year 1, unlike PITask, which uses 4501 for a missing
				// date.
				if (string.IsNullOrEmpty(this.startDate))
				{
					return new DateTime(1,1,1);
				}
				
				// The string is parsed as stored, and no time-zone conversion happens here despite
				// the property name.
				return DateTime.Parse(this.startDate);
			}
			set
			{
				// Years 1 and 4501 both clear the field, so either marker round-trips to null.
				if (value.Year == 1 || value.Year == 4501)
				{
					this.startDate = null;
					return;
				}

				this.startDate = value.ToString("s");
			}
		}

		[XmlElement]
		public string endDate
		{
			get;
			set;
		}

		[XmlElement]
		public string endDateTz
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime EndDateUTC
		{
			get
			{
				// Uses the same empty-to-year-1 rule as StartDateUTC.
				if (string.IsNullOrEmpty(this.endDate))
				{
					return new DateTime(1,1,1);
				}
				
				return DateTime.Parse(this.endDate);
			}
			set
			{
				if (value.Year == 1 || value.Year == 4501)
				{
					this.endDate = null;
					return;
				}

				this.endDate = value.ToString("s");
			}
		}

		[XmlElement("location")]
		[JsonProperty("location")]
		public string _location
		{
			get;
			set;
		}

		[XmlElement]
		public bool isAllDay
		{
			get;
			set;
		}

		[XmlElement]
		public PIEventStatusEnum eventStatus
		{
			get;
			set;
		}

		[XmlElement]
		public PIBusyStatusEnum busyStatus
		{
			get;
			set;
		}
		
		[XmlElement]
		public string note
		{
			get;
			set;
		}

		[XmlElement]
		public string cal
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

		[XmlElement]
		public PISensitivityEnum sensitivity
		{
			get;
			set;
		}

		[XmlElement]
		public PIRecurrence recurrence
		{
			get;
			set;
		}

		[XmlElement]
		public string[] tags
		{
			get;
			set;
		}

		/// <summary>
		/// Serialized as "event", holding the uid of the parent event.
		/// </summary>
		[XmlElement("event")]
		[JsonProperty("event")]
		public string parentEvent
		{
			get;
			set;
		}

		[XmlElement]
		public DateTime occurrence
     	{
			get;
			set;
		}

		/// <summary>
		/// An int flag that the constructor sets to 0.
		/// </summary>
		[XmlElement]
		public int occurrenceHasTime
		{
			get;
			set;
		}

		[XmlElement]
		public bool isDeleted
		{
			get;
			set;
		}

	}
}
