/*
 * A smart-group entity with no fields beyond those of PIEntity.
 */
using System.Xml.Serialization;

namespace PocketInformantLib
{
	[XmlRoot("smartGroups")]
	public class PISmartGroup : PIEntity
	{
		public PISmartGroup ()
		{
		}
	}
}
