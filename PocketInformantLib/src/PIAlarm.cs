/*
 * Models an alarm whose trigger is either an absolute date or a relative offset. Only the raw
 * fields (triggerDate as text, relativeTrigger as an int) are serialized to XML and JSON. The
 * ignored properties derive typed views from those fields on every read.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("alarms")]
	public class PIAlarm : PIEntity
	{
		public enum ReminderTypeEnum { Date, MinutesBefore }

		[JsonIgnore]
		[XmlIgnore]
		public ReminderTypeEnum ReminderType
		{
			get
			{
				// Zero or any negative offset means a date-based reminder; 1 or more means an
				// offset before the item.
				return this.relativeTrigger < 1 ? ReminderTypeEnum.Date : ReminderTypeEnum.MinutesBefore;
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public TimeSpan TimeSpanBefore
		{
			// The offset is read as seconds, so a relativeTrigger of 900 gives a 15-minute span.
			get { return TimeSpan.FromSeconds(this.relativeTrigger); }
		}

		[XmlElement]
		public string item
		{
			get;
			set;
		}

		[XmlIgnore]
		[JsonIgnore]
		public DateTime TriggerDate
		{
			get
			{
				// A null or empty string reads as year 1, the same marker the setter treats as "no
				// date".
				if (string.IsNullOrEmpty(this.triggerDate))
				{
					return new DateTime(1,1,1);
				}

				return DateTime.Parse(this.triggerDate);
			}
			set
			{
				// Years 1 and 4501 both act as "no date" markers, so assigning either clears the
				// stored string.
				if (value.Year == 1 || value.Year == 4501)
				{
					this.triggerDate = null;
					return;
				}
				// The "s" format writes yyyy-MM-ddTHH:mm:ss with no offset, so the DateTime kind
				// is lost and Parse returns it as Unspecified.
				this.triggerDate = value.ToString("s");
			}
		}

		[XmlElement]
		public string triggerDate
		{
			get;
			set;
		}

		[XmlElement]
		public int relativeTrigger
		{
			get;
			set;
		}

		[XmlElement]
		public PIAlarmActionEnum action
		{
			get;
			set;
		}

	#region unused

		[XmlElement]
		public string sound
		{
			get;
			set;
		}

		[XmlElement]
		public int sequence
		{
			get;
			set;
		}

		[XmlElement]
		public string email
		{
			get;
			set;
		} 
		
	#endregion

	}
}
