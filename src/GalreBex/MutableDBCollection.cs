using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mono.Data.Sqlite;

namespace GalreBex
{
    /// <summary>
    /// A collection of account records that the user changes and the server syncs. Deleting a record
    /// the server knows only marks it deleted until the server confirms; deleted records stay out of
    /// the cache. A cached record is saved whenever it reports a mutation.
    /// </summary>
    public abstract class MutableDBCollection<T> : DBCollection<T> where T : MutableDBObject, new()
    {
        [XmlIgnore]
        public override List<T> ObjectsToLoad { get; set; }

        [XmlIgnore]
        public override List<long> ObjectIDsToDelete { get; set; }

        /// <summary>
        /// The owner whose records this collection sends.
        /// </summary>
        [XmlIgnore]
        public string Username { get; set; }

        /// <summary>
        /// Records not yet synced that belong to Username or to nobody.
        /// </summary>
        public IEnumerable<T> GetUnsyncedObjects()
        {
            return GetAllObjects().Where(o => !o.synced && (string.IsNullOrEmpty(o.username) || o.username == Username)).ToList();
        }

        public IEnumerable<long> GetDeletedObjectIDs()
        {
            var ids = new List<long>();
            foreach (SqliteDataReader reader in Database.ExecuteQuery($"SELECT {PrimaryKey} FROM {TableName} WHERE deleted = 1"))
                ids.Add(reader.GetInt64(0));
            return ids;
        }

        public override IEnumerable<T> GetAllObjects()
        {
            return base.GetAllObjects().Where(o => !o.deleted).ToList();
        }

        /// <summary>
        /// A record the server has never seen is removed at once; any other is kept, marked deleted,
        /// until the server lists it for deletion. A null record is ignored.
        /// </summary>
        public void DeleteObject(T obj)
        {
            if (obj == null)
                return;

            if (obj.ID <= 0)
            {
                DeleteFromTable(obj.ID);
            }
            else
            {
                obj.deleted = true;
                SaveRecord(obj);
                RemoveCachedObject(obj);
            }
        }

        protected override void CacheObject(T obj)
        {
            if (obj.deleted)
                return;

            base.CacheObject(obj);
            obj.ObjectMutated -= SaveMutatedObject;
            obj.ObjectMutated += SaveMutatedObject;
        }

        private void SaveMutatedObject(object sender, EventArgs e)
        {
            SaveRecord((T)sender);
        }
    }
}
