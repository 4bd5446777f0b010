/*
 * Holds a server response: a status string, a lastSeen time and an array of ids. It is not a
 * PIEntity, so it has no uid.
 */
using System;
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("response")]
	public class PIResponse
	{
		[XmlElement]
		public string status { get; set; }

		[XmlElement]
		public DateTime lastSeen { get; set; }

		[XmlElement]
		public string[] ids { get; set; }
	}
}
