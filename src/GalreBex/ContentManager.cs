/*
 * Collects Content records for XML exchange: each content element becomes an object to load, and
 * each contentIDToDelete element becomes an ID to delete.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
	[XmlRoot("contentList")]
	public class ContentManager : DBCollection<Content>
	{
		[XmlElement("content")]
		public override List<Content> ObjectsToLoad { get; set; }

		[XmlElement("contentIDToDelete")]
		public override List<long> ObjectIDsToDelete { get; set; }
	}
}
