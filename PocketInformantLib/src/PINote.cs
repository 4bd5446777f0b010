/*
 * A note entity with a calendar, folder, flag and tags, using explicit backing fields for cal and
 * tags.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("notes")]
	public class PINote : PIEntity
	{
		public const string CALENDAR_DEFAULT = "InternalNotesCalendarUID";

		public PINote()
		{
			// New notes go to the notes calendar constant, not the task one, and start with an
			// empty tag array rather than null.
			this._cal = CALENDAR_DEFAULT;
			this._tags = new string[0];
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
			get { return _cal; }
			set { _cal = value; }
		}

		private string _cal;

		[XmlElement]
		public bool flagged
		{
			get;
			set;
		}

		[XmlElement]
		public string folder
		{
			get;
			set;
		}

		private string[] _tags;

		[XmlElement]
		public string[] tags
		{
			get { return _tags; }
			set { _tags = value; }
		}
	}
}
