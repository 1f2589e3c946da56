/*
 * Holds tiles, with a default No Tile record and a unique cache on uuid, so tiles can be fetched
 * by UUID as well as by ID. Access times live both on cached tiles and in the table.
 * ClearAccessTimes empties both, while SetAccessed writes only the table. The query methods filter
 * the cached tiles into search, newest, recent, purchased, annotated and content lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace GalreBex
{
    [XmlRoot("tileList")]
    public class TileManager : DBCollection<Tile>
    {
        [XmlElement("tile")]
        public override List<Tile> ObjectsToLoad { get; set; }

        [XmlElement("tileIDToDelete")]
        public override List<long> ObjectIDsToDelete { get; set; }

        public TileManager()
        {
            SetDefaultRecord(new Tile
            {
                accessType = TileAccessType.VISIBLE_TO_ALL,
                enableNavBar = true,
                title = "No Tile",
                tileAction = "LINKTOSTAGE",
                dateTimeCreated = "1970-01-01 00:00:00",
                dateTimeModified = "1970-01-01 00:00:00"
            });
            Cache.CreateUniqueCache("uuid");
        }


        public void ClearAccessTimes()
        {
            // Only tiles that have a value are changed in memory, and they get an empty string;
            // the UPDATE then sets the column to NULL for every row.
            var tilesWithAccessTimes = GetAllObjects().Where(t => !string.IsNullOrEmpty(t.dateTimeAccessed));

            foreach(Tile tile in tilesWithAccessTimes)
            {
                tile.dateTimeAccessed = "";
            }

            Database.ExecuteNonQuery($"UPDATE {TableName} SET dateTimeAccessed = NULL", null);
        }

        public void SetAccessed(long tileID, string dateTimeAccessed)
        {
            // When history is disabled nothing is written; even when enabled, only the row changes
            // and the cached Tile keeps its old value.
            if (UserSettings.AllowHistory)
            {
                // Single quotes are doubled so the value stays inside the quoted SQL literal; a
                // null value interpolates as an empty literal ''.
                string safeDateTimeAccessed = dateTimeAccessed?.Replace("'", "''");
                Database.ExecuteNonQuery($"UPDATE {TableName} SET dateTimeAccessed = '{safeDateTimeAccessed}' WHERE {PrimaryKey} = {tileID}", null);
            }
        }

        /// <summary>
        /// Passes a string key to GetObjectByID rather than a long ID.
        /// </summary>
        public Tile GetTileByUUID(string uuid) => GetObjectByID(uuid);

        public virtual IEnumerable<Tile> GetTileListByUUIDs(IEnumerable<string> objectUUIDsToLoadOrig) => GetObjectList(objectUUIDsToLoadOrig.ToArray());

        public IEnumerable<Tile> GetAnnotatedTiles()
        {
            return GetTileListByUUIDs(Authentication.CurrentAccount.Annotations.GetAnnotatedTileUUIDs());
        }

        public IEnumerable<Tile> GetPurchasedTiles()
        {
            // Entitled tiles whose action is NOTHING are left out.
            return GetObjectListByIDs(Authentication.CurrentAccount.Entitlements.GetPurchasedTileIDs()).Where(x => x.tileAction != "NOTHING");
        }

        public IEnumerable<Tile> GetSearchableTiles()
        {
            // The home tile ID is read once, before filtering, and the lambda captures this local.
            long homeTileID = App.model.GetHomeTile().ID;
            return GetAllObjects().Where(t => t.tileID != 0 && t.IsAvailable && t.tileAction != "NOTHING" && t.IsEntitledForVisibility && t.ID != homeTileID);
        }

        public IEnumerable<Tile> GetNewestTiles()
        {
            long homeTileID = App.model.GetHomeTile().ID;
            // Uses the same filter as GetSearchableTiles, then takes the 20 most recently created
            // tiles.
            return GetAllObjects().Where(t => t.tileID != 0 && t.IsAvailable && t.tileAction != "NOTHING" && t.IsEntitledForVisibility && t.ID != homeTileID)
                .OrderByDescending(t => DateUtil.ToDateTime(t.dateTimeCreated)).Take(20);
        }

        public IEnumerable<Tile> GetRecentTiles()
        {
            long homeTileID = App.model.GetHomeTile().ID;
            // Also requires an access time, and returns at most 10 tiles, latest access first.
            return GetAllObjects().Where(t => t.tileID != 0 && t.IsAvailable && t.tileAction != "NOTHING" && t.IsEntitledForVisibility && t.ID != homeTileID && !string.IsNullOrEmpty(t.dateTimeAccessed))
                .OrderByDescending(t => DateUtil.ToDateTime(t.dateTimeAccessed)).Take(10);
        }

        public IEnumerable<Tile> GetContentTiles(bool showBlocked = false)
        {
            // showBlocked skips the IsEntitledForAccess check; both branches keep only tiles with
            // a linked responsive content ID.
            if (showBlocked)
            {
                return GetAllObjects().Where(t => t.linkedResponsiveContentID != 0);
            }

            return GetAllObjects().Where(t => t.IsEntitledForAccess && t.linkedResponsiveContentID != 0);
        }
    }
}
