/*
 * Keeps the home-tile records loaded from XML and the database, and picks which Tile to present
 * first. The manager builds a query sorted by priorityOrder on first use and reuses it until
 * MergeUpdate receives an update. GetHomeTile walks that order for the first entry the current
 * account is entitled to, falling back to tile ID 0 from the app model. Each HomeTile resolves its
 * Tile from the app model's Tiles collection and keeps it until its own merge.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("homeTileList")]
    public class HomeTileManager : DBCollection<HomeTile>
    {
        [XmlElement("homeTile")]
        public override List<HomeTile> ObjectsToLoad { get; set; }

        [XmlElement("homeTileIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        IOrderedEnumerable<HomeTile> _OrderedHomeTiles;
        IOrderedEnumerable<HomeTile> OrderedHomeTiles
        {
            get
            {
                if (_OrderedHomeTiles == null)
                {
                    // Cached and deferred: the query reruns the sort on each enumeration, and the
                    // cache is dropped when an update arrives.
                    _OrderedHomeTiles = GetAllObjects().OrderBy((ht) => ht.priorityOrder);
                }

                return _OrderedHomeTiles;
            }
        }

        public IEnumerable<Tile> GetAllHomeTiles()
        {
            // Tiles come back in ascending priorityOrder with no entitlement filtering, unlike
            // GetHomeTile.
            return OrderedHomeTiles.Select((ht) => ht.Tile);
        }

        public Tile GetHomeTile()
        {
            // Example: priorities 1 (not entitled) and 2 (entitled) yield the priority-2 tile; if
            // neither is entitled, or the match has no Tile, GetTileByID(0) is returned.
            return OrderedHomeTiles?.FirstOrDefault((ht) => ht.IsEntitled)?.Tile ?? App.model.GetTileByID(0);
        }

        public override void MergeUpdate(DBCollection<HomeTile> UpdatedModel = null)
        {
            // Any update clears the cache, so added, changed and deleted home tiles are all seen.
            if (UpdatedModel != null)
            {
                _OrderedHomeTiles = null;
            }

            base.MergeUpdate(UpdatedModel);
        }
    }

    [XmlRoot("homeTile")]
    [DBTableSchema("homeTile")]
    public class HomeTile : DBObject
    {
        [DBColumnSchema(primaryKey: true)]
        [XmlElement("homeTileID")]
        public long homeTileID { get; set; }

        [DBColumnSchema()]
        [XmlElement("uuid")]
        public string uuid { get; set; }

        [DBColumnSchema()]
        [XmlElement("sku")]
        public string sku { get; set; }

        [DBColumnSchema()]
        [XmlElement("tileID")]
        public long tileID { get; set; }

        [DBColumnSchema()]
        [XmlElement("authenticated")]
        public bool authenticated { get; set; }

        [DBColumnSchema()]
        [XmlElement("priorityOrder")]
        public int priorityOrder { get; set; }

        //Special XmlIgnore attributes for translation to database
        [XmlIgnore]
        public override long ID => homeTileID;

        /// <summary>
        /// Requires the sku to be among the account's entitlements and, for records flagged
        /// authenticated, a signed-in user as well.
        /// </summary>
        [XmlIgnore]
        public bool IsEntitled => Authentication.CurrentAccount.Entitlements.IsEntitled(sku) && (!this.authenticated || Authentication.Authenticated);

        Tile _Tile;
        [XmlIgnore]
        public Tile Tile
        {
            get
            {
                if (_Tile == null)
                {
                    // Because the cache test is on null, a lookup that finds nothing is repeated
                    // on the next read.
                    _Tile = App.model.Tiles.GetObjectByID(this.tileID);
                }

                return _Tile;
            }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            // Objects of any other type are ignored, including the base merge.
            if (newObject is HomeTile ht)
            {
                base.MergeUpdate(ht);

                uuid = ht.uuid;
                sku = ht.sku;
                tileID = ht.tileID;
                authenticated = ht.authenticated;
                priorityOrder = ht.priorityOrder;

                // Dropped so the next Tile read follows a tileID that may have changed.
                _Tile = null;
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // The resolved Tile is the only child reported.
            yield return this.Tile;
        }
    }
}
