/*
 * Maps a productTile row that links a SKU to a tile by tileID, with flags for whether it can be
 * bought and whether it is the default product. The linked tile is looked up in the app model's
 * tile collection on first read and then cached. MergeUpdate overwrites every column from a newer
 * row and clears that cache. GetChildren reports the linked tile as the only child.
 */
using Serilog;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalreBex
{
    [DBTableSchema("productTile")]
    [XmlRoot("productTile")]
    public class ProductTile : DBObject
    {
        [DBColumnSchema(isPrimaryID: true)]
        [XmlElement("productTileID")]
        public long productTileID { get; set; }

        [DBColumnSchema]
        [XmlElement("sku")]
        public string sku { get; set; }

        [DBColumnSchema]
        [XmlElement("tileID")]
        public long tileID { get; set; }

        [DBColumnSchema]
        [XmlElement("isPurchasable")]
        public bool isPurchasable { get; set; }

        [DBColumnSchema]
        [XmlElement("defaultProduct")]
        public bool defaultProduct { get; set; }
        
        /// <summary>
        /// Holds the tile found for tileID, and stays set until MergeUpdate or the setter replaces
        /// it.
        /// </summary>
        private Tile _LinkedTile;

        [XmlIgnore]
        public Tile LinkedTile
        {
            get
            {
                // Loaded lazily; MergeUpdate clears it, so a changed tileID loads the new tile.
                if (_LinkedTile == null)
                {
                    // The lookup is made for any tileID value, including 0.
                    _LinkedTile = App.model.Tiles.GetObjectByID(tileID);
                }
                return _LinkedTile;
            }
            set
            {
                _LinkedTile = value;
            }
        }

        [XmlIgnore]
        public override long ID => productTileID;
        
        public override void MergeUpdate(DBObject newObject)
        {
            // Only a ProductTile is merged; any other DBObject type leaves this object as it is.
            if (newObject is ProductTile newProductTile)
            {
                base.MergeUpdate(newProductTile);

                productTileID = newProductTile.productTileID;
                sku = newProductTile.sku;
                tileID = newProductTile.tileID;
                isPurchasable = newProductTile.isPurchasable;
                defaultProduct = newProductTile.defaultProduct;
                _LinkedTile = null;
            }
        }

        public override IEnumerable<DBObject> GetChildren()
        {
            // Always yields exactly one element, which is whatever LinkedTile returns.
            yield return LinkedTile;
        }
    }
}
