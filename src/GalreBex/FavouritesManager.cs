/*
 * Keeps the user's favourites in a cache indexed by tile UUID and adds, removes or toggles the
 * favourite for a tile. A tile counts as favourited when a cached record for its UUID passes
 * IsAvailableToUser. Add creates, caches and saves a record only when none exists, and Remove
 * deletes the first one found; each change is reported to analytics. The XML array properties
 * carry unsynced favourites and deleted IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;



namespace GalreBex
{
     [XmlRoot("favouriteList")]
    public class FavouritesManager : MutableDBCollection<Favourite>
    {



        [XmlElement("favourite")]
        public Favourite[] _ObjectsToLoad
        {
            get => GetUnsyncedObjects().ToArray();
            set => ObjectsToLoad = value?.ToList() ?? new List<Favourite>();
        }

        [XmlElement("favouriteIDToDelete")]
        public long[] _ObjectIDsToDelete
        {
            get => GetDeletedObjectIDs().ToArray();
            set => ObjectIDsToDelete = value?.ToList() ?? new List<long>();
        }

        public FavouritesManager()
        {
            // GetFavouriteForTile filters on this "tileUUID" index.
            this.Cache.CreateNonUniqueCache("tileUUID");
        }


        public bool IsFavourite(Tile tile)
        {
            return GetFavouriteForTile(tile) != null;
        }

        public void Toggle(Tile tile)
        {
            // State is read once here; Remove and Add each look the favourite up again.
            if(this.IsFavourite(tile))
            {
                this.Remove(tile);
            }
            else
            {
                this.Add(tile);
            }
        }

        private Favourite GetFavouriteForTile(Tile tile)
        {
            // Returns the first record passing IsAvailableToUser, so Remove deletes only that one
            // even when several records share the UUID.
            foreach(Favourite f in this.Cache.GetFilteredCache("tileUUID", tile.uuid))
            {
                if (f.IsAvailableToUser)
                    return f;
            }
            return null;
        }

        public void Remove(Tile tile)
        {
            Favourite f = GetFavouriteForTile(tile);

            if (f != null)
            {
                DeleteObject(f);
                // Analytics fires only when a record was actually deleted.
                AnalyticsService.TrackEvent(EventCategory.Unfavourited, tile);
            }
        }

        public void Add(Tile tile)
        {
            // Tiles with ID 0 throw; for other tiles an existing favourite makes Add do nothing,
            // with no analytics event.
            if (tile.ID != 0)
            {
                Favourite f = GetFavouriteForTile(tile);

                if( f == null)
                {
                    string now = DateUtil.ServerNowString;
                    // favouriteID stays 0, so the ID getter later derives it from the subscriber
                    // and tile UUIDs.
                    f = new Favourite() { tileUUID = tile.uuid, deleted = false, username = Authentication.Subscriber.Uuid, dateTimeCreated = now, dateTimeModified = now };
                    this.CacheObject(f);
                    this.SaveRecord(f);
                    AnalyticsService.TrackEvent(EventCategory.Favourited, tile);
                }

            }
            else
            {
                throw new ArgumentException("FavouritesManager -> AddFavourite(tileID = 0): Cannot favourite a default tile...");
            }
        }
    }

}
