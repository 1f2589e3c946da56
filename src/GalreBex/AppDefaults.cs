/*
 * Describes the application-wide settings kept as one record in table appDefault. Each property is
 * tied both to a database column through DBColumnSchema and to an XML element of the same name
 * under an AppDefaults root, so one object serves both storage and XML exchange.
 */
using System.Xml.Serialization;

namespace GalreBex
{
	[DBTableSchema("appDefault")]
	[XmlRoot("AppDefaults")]
	public class AppDefaults : DBSingleRecordTable<AppDefaults>
	{
		public AppDefaults() : base() { }

		#region Database Columns

		[DBColumnSchema]
		[XmlElement("applicationName")]
		public string applicationName { get; set; }

		/// <summary>
		/// The two style IDs are numeric, while the two home tile IDs below are held as text.
		/// </summary>
		[DBColumnSchema]
		[XmlElement("defaultTileStyleID")]
		public long defaultTileStyleID { get; set; }

		[DBColumnSchema]
		[XmlElement("defaultStageStyleID")]
		public long defaultStageStyleID { get; set; }

		[DBColumnSchema]
		[XmlElement("applicationDescription")]
		public string applicationDescription { get; set; }

		[DBColumnSchema]
		[XmlElement("serverVersion")]
		public string serverVersion { get; set; }

		[DBColumnSchema]
		[XmlElement("openMenuWithSwipe")]
		public bool openMenuWithSwipe { get; set; }

		[DBColumnSchema]
		[XmlElement("homeTileID")]
		public string homeTileID { get; set; }

		[DBColumnSchema]
		[XmlElement("authenticatedHomeTileID")]
		public string authenticatedHomeTileID { get; set; }

		/// <summary>
		/// Both timestamps are plain strings, and nothing in this class parses or compares them.
		/// </summary>
		[DBColumnSchema]
		[XmlElement("dateTimeCreated")]
		public string dateTimeCreated { get; set; }

		[DBColumnSchema]
		[XmlElement("dateTimeModified")]
		public string dateTimeModified { get; set; }

		#endregion Database Columns
	}
}
