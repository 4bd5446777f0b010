/*
 * Holds the metadata for a stored binary: file name, key, content type, size in bytes, and an
 * image URL.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("blobInfo")]
	public class PIBlobInfo : PIEntity
	{
		[XmlElement]
		public string fileName
		{
			get;
			set;
		}

		[XmlElement]
		public string createDate
		{
			get;
			set;
		}

		[XmlElement]
		public string blobKey
		{
			get;
			set;
		}

		[XmlElement]
		public string contentType
		{
			get;
			set;
		}

		/// <summary>
		/// A long, so sizes beyond the int range are kept.
		/// </summary>
		[XmlElement]
		public long size
		{
			get;
			set;
		}

		[XmlElement]
		public string highPerfImageURL
		{
			get;
			set;
		}
		
		public PIBlobInfo () {}
	}
}
