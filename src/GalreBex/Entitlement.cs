/*
 * Stores a user's right to a product SKU: its source, an optional expiry, store transaction data
 * and a count of consumable units. When an entitlement without a server-granted source has no ID
 * yet, ID derives a negative one by hashing the subscriber UUID, SKU and numeric source. Consume
 * draws units down and marks the record deleted when they reach zero. The expiryDate and
 * consumableUnits setters call PersistMutations on each change, while MergeUpdate copies another
 * record's values with SuppressMutations set.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;


namespace GalreBex
{
    [DBTableSchema("entitlement")]
    [XmlRoot("entitlement")]
    public class Entitlement : MutableDBObject
    {
        private string _expiryDate;
        /// <summary>
        /// Units are stored through the consumableUnits column; setting them persists the change.
        /// </summary>
        private int _consumableUnits;


        [DBColumnSchema(true)]
        [JsonProperty("entitlementID")]
        [XmlElement("entitlementID")]
        public long entitlementID { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public override long ID
        {
            get
            {
                // Only records with no ID and a source other than ServerGranted get a derived ID;
                // a server-granted record with ID 0 keeps returning 0. Reading ID writes
                // entitlementID as a side effect.
                if (this.entitlementID == 0L && this.source != EntitlementSource.ServerGranted)
                {
                    // The hash input joins subscriber UUID, SKU and the source's integer value,
                    // e.g. "u1", "pro.pack" and source 2 give "u1pro.pack2".
                    entitlementID = HashingUtil.HashToNegativeLong(string.Format("{0}{1}{2}", Authentication.Subscriber.Uuid, this.sku, (int)this.source), 0,0);
                }
                return this.entitlementID;
            }
        }

        [DBColumnSchema]
        [JsonProperty("sku")]
        [XmlElement("sku")]
        public string sku { get; set; }

        [DBColumnSchema]
        [JsonProperty("source")]
        [XmlElement("source")]
        public EntitlementSource source { get; set; }


        [DBColumnSchema]
        [JsonProperty("expiryDate")]
        [XmlElement("expiryDate")]
        public string expiryDate
        {
            get
            {
                return this._expiryDate;
            }
            set
            {         
               this._expiryDate = value;
               this.PersistMutations();
            }
        }

        [DBColumnSchema]
        [JsonProperty("transactionID")]
        [XmlElement("transactionID")]
        public string transactionID { get; set; }

        [DBColumnSchema]
        [JsonProperty("receipt")]
        [XmlElement("receipt")]
        public string receipt { get; set; }


        [DBColumnSchema]
        [JsonProperty("consumableUnits")]
        [XmlElement("consumableUnits")]
        public int consumableUnits 
        {
            get
            {
                return this._consumableUnits;
            }
            set
            {
                this._consumableUnits = value;
                this.PersistMutations();
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public bool IsPurchase
        {
            get
            {
                // Only the Apple and Google store sources count as purchases; GetPurchases and
                // GetPurchasedTileIDs in EntitlementManager filter on the same pair.
                return (this.source == EntitlementSource.AppleInAppPurchase || this.source == EntitlementSource.GoogleInAppPurchase);
            }
        }

        [JsonIgnore]
        [XmlIgnore]
        public bool IsExpired
        {
            get
            {
                // A null or empty expiry means the entitlement never expires; otherwise the text
                // is parsed in "yyyy-MM-dd HH:mm:ss" form and compared with server time.
                return !string.IsNullOrEmpty(this.expiryDate) && DateUtil.ToDateTime(this.expiryDate, "yyyy-MM-dd HH:mm:ss") < DateUtil.ServerTimeNow;
            }
        }

        public bool Consume(int numberToConsume)
        {
            // Asking for more than the remaining units consumes nothing and returns false. With 5
            // units, consuming 3 leaves 2, and consuming 2 more leaves 0 and deletes the record.
            if (numberToConsume <= consumableUnits)
            {
                consumableUnits -= numberToConsume;

                if(consumableUnits == 0)
                {
                    // Using up the last unit marks the record deleted instead of keeping an empty
                    // one.
                    this.deleted = true;   
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void MergeUpdate(DBObject newObject)
        {
            if (newObject is Entitlement mergable)
            {
                // With SuppressMutations set, the PersistMutations calls made by the expiryDate
                // and consumableUnits setters below run under suppression; this method does not
                // assign entitlementID itself.
                this.SuppressMutations = true;
                base.MergeUpdate(mergable);

                this.sku = mergable.sku;
                this.receipt = mergable.receipt;
                this.transactionID = mergable.transactionID;
                this.source = mergable.source;
                this.expiryDate = mergable.expiryDate;
                this.consumableUnits = mergable.consumableUnits;

                this.SuppressMutations = false;
           }
        }

    }
}
