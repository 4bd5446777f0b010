/*
 * Holds the account profile: id, email and its flags, names, lastSeen and locale.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("user")]
	public class PIUser : PIEntity
	{
		[XmlElement]
		public string id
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

		/// <summary>
		/// Stored as an int, not a bool.
		/// </summary>
		[XmlElement]
		public int emailOptedOut
		{
			get;
			set;
		}

		[XmlElement]
		public int emailVer
		{
			get;
			set;
		}

		[XmlElement]
		public string firstName
		{
			get;
			set;
		}

		[XmlElement]
		public string lastName
		{
			get;
			set;
		}

		[XmlElement]
		public string lastSeen
		{
			get;
			set;
		}

		[XmlElement]
		public string locale
		{
			get;
			set;
		}
	}
}
