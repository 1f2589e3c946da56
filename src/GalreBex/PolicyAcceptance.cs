/*
 * Records that the user accepted the policy shown in a given tile, stored by tile UUID. When no ID
 * is set, ID derives a negative one by hashing the subscriber UUID joined with the tile UUID and
 * stores it. The constructor that takes a tile keeps that tile directly, while other instances
 * resolve it lazily through PolicyTile. MergeUpdate copies the ID and tile UUID with
 * SuppressMutations set.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GalreBex
{
    [DBTableSchema("policyAcceptance")]
    [XmlRoot("policyAcceptance")]
    public sealed class PolicyAcceptance : MutableDBObject
    {
        private Tile  _PolicyTile;

        [JsonIgnore]
        [XmlIgnore]
        public override long ID
        {
            get
            {
                if (this.policyAcceptanceID == 0)
                {
                    // Subscriber "u1" and tile "t9" hash the string "u1t9"; the result is stored,
                    // so later reads skip the hash.
                    policyAcceptanceID = HashingUtil.HashToNegativeLong(Authentication.Subscriber.Uuid + tileUUID, 0,0);
                }
                return this.policyAcceptanceID;
            }
        }

        [DBColumnSchema(true)]
        [JsonProperty("policyAcceptanceID")]
        [XmlElement("policyAcceptanceID")]
        public long policyAcceptanceID { get; set; }

        [DBColumnSchema]
        [JsonProperty("tileUUID")]
        [XmlElement("tileUUID")]
        public string tileUUID { get; set;  }


        [JsonIgnore]
        [XmlIgnore]
        public Tile PolicyTile
        {
            get
            {
                if (this._PolicyTile == null)
                {
                    // Looked up by passing tileUUID to GetObjectByID; a null result is not cached,
                    // so the next read tries again.
                    this._PolicyTile = App.model.Tiles.GetObjectByID(this.tileUUID);
                }

                return this._PolicyTile;
            }
        }


        public PolicyAcceptance()
        {
            
        }

        public PolicyAcceptance(Tile tile)
        {
            // Keeping the given tile means PolicyTile needs no lookup for this instance.
            _PolicyTile = tile;
            this.tileUUID = tile.uuid;
            dateTimeCreated = DateUtil.ServerNowString;
            dateTimeModified = dateTimeCreated;
        }

        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is PolicyAcceptance mergable)
            {
                this.SuppressMutations = true;

                base.MergeUpdate(mergable);

                // The ID and tile UUID are copied explicitly after the base merge.
                this.policyAcceptanceID = mergable.policyAcceptanceID;
                this.tileUUID = mergable.tileUUID;

                this.SuppressMutations = false;
            }
        }

        public override System.Collections.Generic.IEnumerable<DBObject> GetChildren()
        {
            // Yields whatever PolicyTile returned, which can be null when the lookup finds
            // nothing.
            yield return this.PolicyTile;
        }


    }
}
