/*
 * Describes a file attached to an item, with its storage details nested in a PIBlobInfo that is
 * serialized as "blobInfo".
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PocketInformantLib
{
	[XmlRoot("attachments")]
	public class PIAttachment : PIEntity
	{
		[XmlElement]
		public string item
		{
			get;
			set;
		}

		[XmlElement]
		public string type
		{
			get;
			set;
		}

		[XmlElement]
		public string seq
		{
			get;
			set;
		}

		/// <summary>
		/// The nested object is written under the same "blobInfo" name in both XML and JSON.
		/// </summary>
		[XmlElement("blobInfo")]
		[JsonProperty("blobInfo")]
		public PIBlobInfo blobInfo
		{
			get;
			set;
		}

		[XmlElement]
		public string contactUid
		{
			get;
			set;
		}
		
		public PIAttachment () {}
	}
}
