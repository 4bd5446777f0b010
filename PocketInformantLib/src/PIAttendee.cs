/*
 * Describes one attendee of an event, linked to that event by uid through parentEvent and carrying
 * a status enum and role flags.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("attendees")]
	public class PIAttendee : PIEntity
	{
		public const string CALENDAR_DEFAULT = "InternalTaskCalendarUID";
		public PIAttendee() {}

		/// <summary>
		/// Serialized as "event" in both XML and JSON, so the C# name differs from the wire name.
		/// </summary>
		[XmlElement("event")]
		[JsonProperty("event")]
		public string parentEvent
		{
			get;
			set;
		}

		[XmlElement]
		public string address
		{
			get;
			set;
		}

		[XmlElement]
		public string name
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

		[XmlElement]
		public bool isOrganizer
		{
			get;
			set;
		}

		[XmlElement]
		public bool isRequired
		{
			get;
			set;
		}

		[XmlElement]
		public bool isResource
		{
			get;
			set;
		}

		[XmlElement]
		public PIAttendeeStatusEnum status
		{
			get;
			set;
		}
	}
}
