/*
 * Maps a notebook element to a note whose fields are all strings as received. Two computed,
 * read-only properties turn modified and added into DateTime values and are excluded from both XML
 * and JSON, so they are never written back.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ToodledoLib
{
	[XmlRoot("notebook")]
	public class ToodleDoNote: ToodleDoEntity
	{
	    [XmlIgnore, JsonIgnore]
	    public DateTime ModifiedDate
        {
	        get
	        {
	            // A null or empty field yields DateTime.MinValue; otherwise the text must parse as
	            // an Int32, so a value like "abc" makes Int32.Parse throw FormatException.
	            if (!string.IsNullOrEmpty(modified)) return ToodleDoService.ConvertFromUnixTimestamp(Int32.Parse(modified));
	            return DateTime.MinValue;
	        }
	    }

        [XmlElement]
		public string title;
		
		[XmlElement]
		public string folder;
		
		[XmlElement]
		public string context;
		
		[XmlElement]
		public string modified;
		
		[XmlElement("private")]
		public string _private;
		
		[XmlElement]
		public string added;
		
		[XmlElement]
		public string text;
		
		/// <summary>
		/// ref is a C# keyword, so the field is refid in code but ref in both JSON and XML.
		/// </summary>
		[JsonProperty(PropertyName = "ref")]
		[XmlElement("ref")]
		public string refid;
		
        [JsonIgnore, XmlIgnore]
		public DateTime Created
        {
	        get
	        {
	            if (!string.IsNullOrEmpty(added)) return ToodleDoService.ConvertFromUnixTimestamp(Int32.Parse(added));
	            return DateTime.MinValue;
	        }
	    }
	}
}
