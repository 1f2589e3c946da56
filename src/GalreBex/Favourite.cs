/*
 * Marks a single tile as a favourite of the user, keyed by the tile's UUID. When no ID is set, ID
 * derives a negative one by hashing the subscriber UUID joined with the tile UUID. The tile is
 * fetched on first use and cached until a merge clears it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;


namespace GalreBex
{
    [DBTableSchema("favourite")]
    [XmlRoot("favourite")]
    public class Favourite : MutableDBObject
    {

        [DBColumnSchema(true)]
        [JsonProperty("favouriteID")]
        [XmlElement("favouriteID")]
        public long favouriteID { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public override long ID
        {
            get
            {
                // Reading ID writes the derived value into favouriteID, so later reads return it
                // even if the subscriber or tileUUID change.
                if (this.favouriteID == 0)
                {
                    favouriteID = HashingUtil.HashToNegativeLong(Authentication.Subscriber.Uuid + tileUUID, 0,0);
                }
                return this.favouriteID;
            }
        }

        [DBColumnSchema]
        [JsonProperty("tileUUID")]
        [XmlElement("tileUUID")]
        public string tileUUID { get; set; }

        private Tile _favouriteTile { get; set;}

        [JsonIgnore]
        [XmlIgnore]
        public Tile favouriteTile
        {
            
            get {
                if (_favouriteTile == null)
                {
                    // Resolved through App.model by UUID on first read.
                    _favouriteTile = App.model.GetTileByUUID(this.tileUUID);
                }

                return this._favouriteTile;
            }

        }

        public Favourite()
        {

        }

        public Favourite(Tile tile) 
        {
            // Stamps both times with one server-time reading; username and ID are left unset here.
            this.tileUUID = tile.uuid;
            dateTimeModified = DateUtil.ServerNowString;
            dateTimeCreated = dateTimeModified;
        }

        public override void MergeUpdate(DBObject newObject)
        {
            if(newObject is Favourite mergable)
            {

                this.SuppressMutations = true;

                base.MergeUpdate(mergable);
                // Only base fields are merged, and tileUUID is not copied here; the cached tile is
                // dropped so the next read looks it up again.
                this._favouriteTile = null;

                this.SuppressMutations = false;
            }
        }


        public override System.Collections.Generic.IEnumerable<DBObject> GetChildren()
        {
            // Yields whatever favouriteTile returned, which can be null if no tile has the UUID.
            yield return this.favouriteTile;
        }

    }
}
