/*
 * Keeps the user's entitlements in a cache indexed by SKU and decides whether a tile may be seen
 * or opened. A grant for a SKU and source that already has a record only refreshes its expiry
 * details; otherwise a new record is cached and saved. Revoking deletes each cached match. Tile
 * checks map each access type to the signed-in state or to IsEntitled, which holds when any of the
 * tile's SKUs has a record that is not deleted, not expired and passes IsAvailableToUser. The XML
 * array properties expose unsynced records and deleted IDs, and direct SQL queries list store
 * purchases and the tile IDs they unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Mono.Data.Sqlite;
using Xamarin.Forms;


namespace GalreBex
{
    [XmlRoot("entitlementList")]
    public class EntitlementManager : MutableDBCollection<Entitlement>
    {
        /// <summary>
        /// Lowercase letters, digits, dots and underscores only, at least three characters:
        /// "pro.pack_1" passes, while "Pro" and "ab" fail.
        /// </summary>
        private const string SkuRegex = @"^[a-z0-9._]{3,}$";

        [XmlElement("entitlement")]
        public Entitlement[] _ObjectsToLoad
        {
            // Serializing yields only unsynced records; deserializing fills ObjectsToLoad, and a
            // missing element gives an empty list rather than null.
            get => GetUnsyncedObjects().ToArray();
            set => ObjectsToLoad = value?.ToList() ?? new List<Entitlement>();
        }

        [XmlElement("entitlementIDToDelete")]
        public long[] _ObjectIDsToDelete
        {
            // Serializing yields the IDs of deleted records; a missing element on load gives an
            // empty list.
            get => GetDeletedObjectIDs().ToArray();
            set => ObjectIDsToDelete = value?.ToList() ?? new List<long>();
        }

        public EntitlementManager()
        {
            // The grant, revoke and lookup methods below all call GetFilteredCache("sku", …),
            // which relies on this index.
            this.Cache.CreateNonUniqueCache("sku");
        }


        public void GrantEntitlement(string newSku, EntitlementSource newSource, string transactionIdentifier = null, string receipt = null, string expiry = null)
        {
            // Invalid SKUs throw before the cache is touched; a null SKU makes Regex.IsMatch throw
            // ArgumentNullException.
            if (!this.IsValidSku(newSku))
            {
                throw new JSException(ErrorType.InvalidSku);
            }


            // The loop returns after the first record with the same SKU and source, so at most one
            // is updated and no new record is made.
            foreach (Entitlement e in this.Cache.GetFilteredCache("sku", newSku).Where(e => e.source == newSource))
            {
                // An existing record changes only when a non-empty expiry differs from the stored
                // one, as on a renewal; a repeat grant with the same or no expiry leaves even the
                // transaction ID and receipt untouched.
                if (!string.IsNullOrEmpty(expiry) && expiry != e.expiryDate)
                {
                    e.transactionID = transactionIdentifier;
                    e.receipt = receipt;
                    e.expiryDate = expiry;
                    e.dateTimeModified = DateUtil.ServerNowString;
                }

                return;
            }

            this.MakeAndSaveNewEntitlement(newSku, newSource, transactionIdentifier, receipt, expiry);
        }

        private bool IsValidSku(string sku)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(sku, SkuRegex);
        }

        private void MakeAndSaveNewEntitlement(string newSku, EntitlementSource newSource, string transactionIdentifier = null, string newReceipt = null, string expiry = null )
        {
            string now = DateUtil.ServerNowString;

            // New records start with zero consumable units and carry the current subscriber UUID
            // as username.
            Entitlement e = new Entitlement()
            {
                sku = newSku,
                source = newSource,
                receipt = newReceipt,
                transactionID = transactionIdentifier,
                consumableUnits = 0,
                expiryDate = expiry,
                username = Authentication.Subscriber.Uuid,
                dateTimeCreated = now,
                dateTimeModified = now
            };

            // Caching adds the record to the collection's cache, which the SKU lookups read;
            // SaveRecord then writes it to the database.
            this.CacheObject(e);
            this.SaveRecord(e);
        }

        public void RevokeEntitlement(string sku)
        {
            // Every cached record with the SKU is removed, whatever its source.
            HashSet<Entitlement> matches = this.Cache.GetFilteredCache("sku", sku);

            if (matches.Any())
            {
                // ToList copies the matches first, so the loop is not enumerating the filtered set
                // while DeleteObject acts on those records.
                foreach (Entitlement e in matches.ToList())
                {
                    this.DeleteObject(e);
                }
            }
        }

        public void RevokeEntitlement(string sku, EntitlementSource source)
        {
            // Where is lazy, so Any and ToList each run the source filter over the SKU's records.
            IEnumerable<Entitlement> matches = this.Cache.GetFilteredCache("sku", sku).Where(e => e.source == source);

            if (matches.Any())
            {
                foreach (Entitlement e in matches.ToList())
                {
                    this.DeleteObject(e);
                }
            }

        }

        public bool IsEntitledForAccess(Tile tile)
        {
            switch (tile.accessType)
            {
                // Entitled-locked or entitled-hidden tiles open only when one of their SKUs is
                // entitled.
                case TileAccessType.VISIBLE_LOCKED_UNTIL_ENTITLED:
                case TileAccessType.HIDDEN_UNTIL_ENTITLED:
                    return IsEntitled(tile);

                case TileAccessType.VISIBLE_LOCKED_UNTIL_SIGNIN:
                case TileAccessType.HIDDEN_UNTIL_SIGNIN:
                    return Authentication.Authenticated;

                // These inverse types allow access only to users who are not entitled, or not
                // signed in.
                case TileAccessType.HIDDEN_WHEN_ENTITLED:
                    return !this.IsEntitled(tile);

                case TileAccessType.HIDDEN_WHEN_SIGNIN:
                    return !Authentication.Authenticated;

                case TileAccessType.VISIBLE_TO_ALL:
                    return true;

                default:
                    // Any other access type throws, whereas IsEntitledForVisibility shows unknown
                    // types.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsEntitledForVisibility(Tile tile)
        {
            // The three VISIBLE_ types always show, and only HIDDEN_ types depend on sign-in or
            // entitlement; an unentitled VISIBLE_LOCKED_UNTIL_ENTITLED tile is therefore visible,
            // yet IsEntitledForAccess returns false for it.
            switch (tile.accessType)
            {
               
                case TileAccessType.HIDDEN_WHEN_SIGNIN:
                    if (Authentication.Authenticated)
                        return false;
                    else
                        return true;

                case TileAccessType.HIDDEN_WHEN_ENTITLED:
                    if (IsEntitled(tile))
                        return false;
                    else
                        return true;

                case TileAccessType.HIDDEN_UNTIL_SIGNIN:
                    if (Authentication.Authenticated)
                        return true;
                    else
                        return false;

                case TileAccessType.HIDDEN_UNTIL_ENTITLED:
                    if (IsEntitled(tile))
                        return true;
                    else
                        return false;

                case TileAccessType.VISIBLE_TO_ALL:
                case TileAccessType.VISIBLE_LOCKED_UNTIL_SIGNIN:
                case TileAccessType.VISIBLE_LOCKED_UNTIL_ENTITLED:
                    return true;

                default:
                    return true;
            }
        }

        private bool IsEntitled(Tile tile)
        {
            // A null or empty SKU set means not entitled.
            HashSet<string> skus = tile.ProductSkus;

            if (skus != null)
            {
                foreach (string sku in skus)
                {
                    // One entitled SKU is enough; since IsEntitled(string) accepts a null or empty
                    // SKU, a set holding "" makes the tile entitled.
                    if (IsEntitled(sku))
                        return true;
                }
            }

            return false;
        }

        public bool IsEntitled(string sku)
        {
            // A null or empty SKU counts as entitled without any lookup.
            if (string.IsNullOrEmpty(sku))
                return true;

            return GetEntitlementFromSku(sku) != null;
        }

        public Entitlement GetEntitlementFromSku(string sku)
        {
            Entitlement entitlement = null;

            HashSet<Entitlement> entitlements = this.Cache.GetFilteredCache("sku", sku);

            if (entitlements != null && entitlements.Any())
            {
                // Deleted or expired records, and those of another user, are skipped; with several
                // records for the SKU, any live one counts.
                entitlement = entitlements.FirstOrDefault(e => !e.deleted && !e.IsExpired && e.IsAvailableToUser);
            }

            return entitlement;
        }


        public void ValidateUnsyncedPurchases()
        {
            // Starts a store restore on a background task when any unsynced record is an Apple or
            // Google purchase; the task is not awaited, so this returns at once.
            bool hasUnsyncedPurchases = GetUnsyncedObjects().Where(e => e.IsPurchase).Any();

            if (hasUnsyncedPurchases)
            {
                System.Threading.Tasks.Task.Run(() => AppStoreService.Restore(true));
            }
        }

        private List<Entitlement> GetPurchases()
        {
            // Inlines the two purchase sources' integer values; unlike GetPurchasedTileIDs, this
            // query does not filter by username.
            string q = "SELECT * FROM " + this.TableName + " e WHERE source = " + (int)EntitlementSource.GoogleInAppPurchase + " OR source = " + (int)EntitlementSource.AppleInAppPurchase + ";";
            return RunQuery(q);
        }

        public List<long> GetPurchasedTileIDs()
        {
            var rv = new List<long>();

            // Joins purchase records to productTile rows by SKU, keeping those whose username is
            // the current Username or empty; single quotes are doubled so the name stays one SQL
            // string, e.g. a'b becomes 'a''b'.
            string q = "SELECT tileID FROM " + this.TableName + " e INNER JOIN productTile p ON (source = " + (int)EntitlementSource.GoogleInAppPurchase + " OR source = " + (int)EntitlementSource.AppleInAppPurchase + ") AND (e.username = '" + (this.Username ?? "").Replace("'", "''") + "' OR e.username = '') AND e.sku = p.sku;";

            try
            {
                var reader = Database.ExecuteQuery(q);

                foreach (SqliteDataReader sqlReader in reader)
                {
                    int valueOrdinal = sqlReader.GetOrdinal("tileID");
                    object value = sqlReader.GetValue(valueOrdinal);

                    if (value != null)
                    {
                        rv.Add(sqlReader.GetInt64(valueOrdinal));
                    }
                }
            }

            catch (Exception ex)
            {
                // On a query failure the error is logged and the IDs read so far are returned,
                // possibly none.
                Logger.Error(ex, "SQL ERROR (" + this.TableName + "->GetPurchasedTiles())");
            }

            return rv;
        }

        public override void MergeUpdate(DBCollection<Entitlement> UpdatedModel)
        {
            try
            {
                // If the base merge throws, the exception is swallowed and unsynced purchases are
                // re-validated through a store restore.
                base.MergeUpdate(UpdatedModel);
            }
            catch (Exception)
            {
                ValidateUnsyncedPurchases();
            }

        }
    }
}
