/*
 * An event exception is a PIEvent serialized under the "exceptions" root.
 */
using System;
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("exceptions")]
	public class PIEventException : PIEvent
	{
		/// <summary>
		/// The base constructor has already run, so these lines repeat its defaults.
		/// </summary>
		public PIEventException()
		{
			this.startDate = null;
			this.tags = new String[0];
			this.cal = CALENDAR_DEFAULT;
		}
	}
}
