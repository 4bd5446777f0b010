/*
 * Base for the synced entities, giving each a uid, a lastUpdated time and a title.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("user")]
	public class PIEntity
	{
		public PIEntity()
		{
			// New objects get a fresh GUID and the current UTC time, and XmlSerializer replaces
			// both when the elements are present.
			this.uid = Guid.NewGuid().ToString();
			this.lastUpdated = DateTime.UtcNow;
		}

		[XmlElement]
		public string uid
		{
			get;
			set;
		}

		[XmlElement]
		public DateTime lastUpdated
		{
			get;
			set;
		}
		
		[XmlElement]
		public string title
		{
			get;
			set;
		}

		/// <summary>
		/// Written to XML but left out of JSON.
		/// </summary>
		[XmlElement]
		[JsonIgnore]
		public string refid
		{
			get;
			set;
		}
	}
}
