/*
 * Holds session identity fields and a pair of last-edit and last-delete timestamps for each entity
 * kind. All of these are public fields, which XmlSerializer writes just as it writes properties.
 */
using System;
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("session")]
	public class PISession : PIEntity
	{
		#region old session crap
		[XmlElement]
		public string sessionID;

		[XmlElement]
		public string userID;

		[XmlElement]
		public string deviceID;

		[XmlElement]
		public int ver;
		#endregion

		/// <summary>
		/// Each pair is a value-type DateTime, so any field never assigned holds DateTime.MinValue.
		/// </summary>
		[XmlElement]
		public DateTime lastCalendarEdit;

		[XmlElement]
		public DateTime lastCalendarDelete;

		[XmlElement]
		public DateTime lastContextEdit;

		[XmlElement]
		public DateTime lastContextDelete;

		[XmlElement]
		public DateTime lastTagEdit;

		[XmlElement]
		public DateTime lastTagDelete;

		[XmlElement]
		public DateTime lastFolderEdit;

		[XmlElement]
		public DateTime lastFolderDelete;

		[XmlElement]
		public DateTime lastTaskEdit;

		[XmlElement]
		public DateTime lastTaskDelete;

		[XmlElement]
		public DateTime lastEventEdit;

		[XmlElement]
		public DateTime lastEventDelete;

		[XmlElement]
		public DateTime lastNoteEdit;

		[XmlElement]
		public DateTime lastNoteDelete;

		[XmlElement]
		public DateTime lastTaskTemplateEdit;

		[XmlElement]
		public DateTime lastTaskTemplateDelete;

		[XmlElement]
		public DateTime lastEventTemplateEdit;

		[XmlElement]
		public DateTime lastEventTemplateDelete;

		[XmlElement]
		public DateTime lastExceptionEdit;

		[XmlElement]
		public DateTime lastExceptionDelete;

		[XmlElement]
		public DateTime lastRecurrenceEdit;

		[XmlElement]
		public DateTime lastRecurrenceDelete;

		[XmlElement]
		public DateTime lastAlarmEdit;

		[XmlElement]
		public DateTime lastAlarmDelete;

		[XmlElement]
		public DateTime lastLocationEdit;

		[XmlElement]
		public DateTime lastLocationDelete;
	}
}
