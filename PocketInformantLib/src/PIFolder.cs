/*
 * A folder entity carrying a sequence number and a completion date.
 */
using System;
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("folders")]
	public class PIFolder : PIEntity
	{
		[XmlElement]
		public int seq
		{
			get;
			set;
		}

		[XmlElement]
		public DateTime compDate
		{
			get;
			set;
		}
	}
}
