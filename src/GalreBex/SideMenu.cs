/*
 * Defines a side menu entry that is stored as a database row and read from XML, plus an XML-bound
 * collection that carries entries to load and IDs to delete. The tile and icon resource are looked
 * up lazily from App.model by their stored IDs and then cached. MergeUpdate copies every column
 * from a newer entry and drops both cached references, so the next access reloads them under the
 * new IDs. GetChildren follows those lazy links to list the tile's downloadable content and the
 * icon resource.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace GalreBex
{
	[DBTableSchema("sideMenu"), XmlRoot("sideMenu")] 
    public class SideMenu : DBObject, IDownloadable
	{
        [DBColumnSchema(true), XmlElement("sideMenuID")]
        public long sideMenuID { get; set; }

        [DBColumnSchema, XmlElement("enumText")]
        public string enumText { get; set; }

        [DBColumnSchema, XmlElement("tileID")]
        public long tileID { get; set; }

        [DBColumnSchema, XmlElement("iconResourceID")]
        public long iconResourceID { get; set; }

        [DBColumnSchema, XmlElement("sortOrder")]
        public long sortOrder { get; set; }

        [DBColumnSchema, XmlElement("displayText")]
        public string displayText { get; set; }

        [DBColumnSchema, XmlElement("iconName")]
        public string iconName { get; set; }

        /// <summary>
        /// The database layer identifies the entry by its sideMenuID column; XmlIgnore keeps ID out
        /// of the XML because sideMenuID is already written there.
        /// </summary>
        [XmlIgnore]
        public override long ID
        {
            get
            {
                return this.sideMenuID;
            }
        }

        [XmlIgnore]
        public Tile Tile 
        {
            set 
            {
                this._Tile = value;
            }
            get
            {
                // A tileID of 0 means there is no tile, so no lookup happens; if the lookup
                // returns null, the field stays null and the lookup runs again on the next get.
                if (this._Tile == null && this.tileID != 0)
                {
                    // ok... lets try to populate it.
                    this._Tile = App.model.Tiles.GetObjectByID(this.tileID);
                }
                return this._Tile;
            }
        }
        private Tile _Tile;

        [XmlIgnore]
        public Resource IconResource
        {
            set
            {
                this._IconResource = value;
            }
            get
            {
                // Follows the same lazy rule as Tile: an ID of 0 skips the lookup, and a null
                // result is retried on the next access.
                if (this.iconResourceID != 0 && this._IconResource == null)
                {
                    this._IconResource = App.model.Resources.GetObjectByID(this.iconResourceID);
                }
                return this._IconResource;
            }
        }
        private Resource _IconResource;

        public override void MergeUpdate(DBObject newObject)
        {
            SideMenu newSideMenu = newObject as SideMenu;
            if (newSideMenu != null)
            {
                // The base fields are merged first, then this type's columns are copied over them.
                base.MergeUpdate(newSideMenu);

                // tileID and iconResourceID may change here, which is why both cached objects are
                // cleared below.
                this.sideMenuID = newSideMenu.sideMenuID;
                this.enumText = newSideMenu.enumText;
                this.tileID = newSideMenu.tileID;
                this.iconResourceID = newSideMenu.iconResourceID;
                this.sortOrder = newSideMenu.sortOrder;
                this.displayText = newSideMenu.displayText;
                this.iconName = newSideMenu.iconName;

                // parent cleanup
                this._Tile = null;
                this._IconResource = null;
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // Reading Tile and IconResource here can trigger their lookups; OfType skips any tile
            // content item that is not a DBObject.
            if(this.Tile != null) 
            {            
                foreach (DBObject child in this.Tile.GetContentDownloadables().OfType<DBObject>())
                {
                    yield return child;
                }
            }

            if (this.IconResource != null) 
            {
                yield return this.IconResource;
            }

            yield break;
        }
    }

    [XmlRoot("sideMenuList")] 
    public class SideMenuManager : DBCollection<SideMenu>
	{
        /// <summary>
        /// XmlElement on a list makes each entry a repeated sideMenu element directly under
        /// sideMenuList, with no wrapping list element.
        /// </summary>
        [XmlElement("sideMenu")]
        public override List<SideMenu> ObjectsToLoad { get; set; }

        [XmlElement("sideMenuIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }
    }
}
