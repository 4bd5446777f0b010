/*
 * Describes a place with coordinates, a radius, a context reference and a bookmark flag.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[JsonObject]
	[XmlRoot("locations")]
	public class PILocation : PIEntity
	{
		public PILocation()
		{
			// The radius is a string, and "-1" is its default; new locations also start as
			// non-bookmarks.
			this.radius = "-1";
			this.isBookmark = false;
		}
		
		[XmlElement]
		public string item
		{
			get;
			set;
		}

		[XmlElement]
		public string desc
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

		/// <summary>
		/// Serialized as "lat" in XML and JSON.
		/// </summary>
		[XmlElement("lat")]
		[JsonProperty("lat")]
		public Double latitude
		{
			get;
			set;
		}

		/// <summary>
		/// Serialized as "long" in XML and JSON.
		/// </summary>
		[XmlElement("long")]
		[JsonProperty("long")]
		public Double longitude
		{
			get;
			set;
		}

		[XmlElement]
		public string radius
		{
			get;
			set;
		}

		[XmlElement]
		public bool isBookmark
		{
			get;
			set;
		}
	}
}
