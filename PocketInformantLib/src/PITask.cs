/*
 * Models a task for XML and JSON. Start, due and completion dates are kept as strings and exposed
 * through ignored DateTime properties. Those properties use year 4501 as the "no date" value,
 * where events use year 1. HasStartDate and HasDueDate read through those properties, and
 * Completed reads the percentage in complete.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("tasks")]
	public class PITask : PIEntity
	{
		public const string CALENDAR_DEFAULT = "InternalTaskCalendarUID";

		public PITask()
		{
			// New tasks have no dates, recurrence, action or priority, zero completion, no tags,
			// and the task calendar.
			this.dueDateHasTime = false;
			this.startDateHasTime = false;
			this.dueDate = null;
			this.startDate = null;
			this.complete = 0;
			this.recurrence = null;
			this.action = PIActionEnum.None;
			this.priority = PIPriorityEnum.None;
			this.tags = new String[0];
			this.cal = CALENDAR_DEFAULT;
		}

		/// <summary>
		/// Ignored by both serializers, so a task's reminder is not sent with it.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public PIAlarm Reminder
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
				return (this.recurrence != null && !string.IsNullOrEmpty(this.recurrence.creationTz));
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public bool Completed
		{
			// Only exactly 100 counts as complete, so 99 does not.
			get { return this.complete == 100; }
		}

		[XmlIgnore]
		[JsonIgnore]
		public bool HasDueDate
		{
			get
			{
				// An empty string passes the null check, but DueDate then returns year 4501, which
				// fails the test below.
				if (this.dueDate != null)
				{
					// Any parsed year of 4001 or later counts as no due date, which covers the
					// 4501 marker.
					return DueDate.Year < 4001;
				}

				return false;
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public bool HasStartDate
		{
			get
			{
				// Follows the same rules as HasDueDate: null, empty, or a year of 4001 or later
				// means no start date.
				if (this.startDate != null)
				{
					return StartDate.Year < 4001;
				}

				return false;
			}
		}

		[XmlElement]
		public string parentTask
		{
			get;
			set;
		}

		[XmlElement]
		public string startDate
		{
			get;
			set;
		}

		[XmlElement]
		public string compDate
		{
			get;
			set;
		}


		[XmlElement]
		public string dueDate
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime CompletionDate
		{
			get
			{
				// An empty string reads as year 4501, the task's "no date" marker.
				if (string.IsNullOrEmpty(this.compDate))
				{
					return new DateTime(4501, 1, 1);
				}

				return DateTime.Parse(this.compDate);
			}
			set
			{
				// Year 1 and year 4501 both clear the field.
				if (value.Year == 1 || value.Year == 4501)
				{
					this.compDate = null;
					return;
				}
				// Written in the "s" format, yyyy-MM-ddTHH:mm:ss, with no offset.
				this.compDate = value.ToString("s");
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime StartDate
		{
			get
			{
				if (string.IsNullOrEmpty(this.startDate))
				{
					// An empty start reads as year 4501.
					return new DateTime(4501, 1, 1);
				}

				return DateTime.Parse(this.startDate);
			}
			set
			{
				if (value.Year == 1 || value.Year == 4501)
				{
					this.startDate = null;
					return;
				}
				this.startDate = value.ToString("s");
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime DueDate
		{
			get
			{
				// Likewise, an empty due date reads as year 4501.
				if (string.IsNullOrEmpty(this.dueDate))
				{
					return new DateTime(4501, 1, 1);
				}

				return DateTime.Parse(this.dueDate);
			}
			set
			{
				if (value.Year == 1 || value.Year == 4501)
				{
					this.dueDate = null;
					return;
				}

				this.dueDate = value.ToString("s");
			}
		}

		[XmlElement]
		public bool startDateHasTime
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike project or context, this is not serialized.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public string location
		{
			get;
			set;
		}

		[XmlElement]
		public string project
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
		public bool dueDateHasTime
		{
			get;
			set;
		}

		[XmlElement]
		public string context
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

		/// <summary>
		/// Read by Completed, where 100 means done.
		/// </summary>
		[XmlElement]
		public int complete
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
		public PIActionEnum action
		{
			get;
			set;
		}

		[XmlElement]
		public PIRecurrenceEnum recurrenceType
		{
			get;
			set;
		}

		[XmlElement]
		public bool flagged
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
		public PIPriorityEnum priority
		{
			get;
			set;
		}

		[XmlElement]
		public string fcPriority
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

	}
}
