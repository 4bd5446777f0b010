/*
 * Wraps a contact whose entire content is stored as one vCard string.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("contacts")]
	public class PIContact : PIEntity
	{
		[XmlElement]
		public string vCard
		{
			get;
			set;
		}
		
		public PIContact () {}
	}
}
