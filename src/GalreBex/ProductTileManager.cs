/*
 * Holds product tiles for XML load and delete lists. It indexes them in a non-unique cache keyed
 * by tileID, so all SKUs linked to one tile can be gathered without a query.
 */
using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("productTileList")]
    public class ProductTileManager : DBCollection<ProductTile>
    {
        [XmlElement("productTile")]
        public override List<ProductTile> ObjectsToLoad { get; set; }

        [XmlElement("productTileIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public ProductTileManager()
        {
            Cache.CreateNonUniqueCache("tileID");
        }

        public HashSet<string> GetSkusForTile(Tile tile)
        {
            return GetSkusForTile(tile.ID);
        }

        public HashSet<string> GetSkusForTile(long tileID)
        {
            // Null from the filtered cache is passed on as null, not as an empty set; duplicate
            // SKUs collapse into one entry.
            var productTiles = Cache.GetFilteredCache("tileID", tileID);

            if (productTiles != null)
            {
                return productTiles.Select(pt => pt.sku).ToHashSet();
            }
            return null;
        }
    }
}
