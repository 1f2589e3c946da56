/*
 * Keeps in-memory lookups over the rows of one table: a map from a unique value to a row, and any
 * number of groupings from a property value to the set of rows that share it. Each map is stored
 * together with the function that reads its key from a row. CacheObject uses these functions to
 * file a row into the maps, and RemoveCachedObject uses the removed row's own values to take it
 * out of the others. Keys of type int, short, byte or long go to long-keyed maps, and all other
 * keys go to object-keyed maps. The constructor builds the primary-key map before the grouping
 * tables exist. The group readers call CacheAll on the owning collection before they answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalreBex
{
    public class ZCache<T> where T : DBObject, new()
    {
        DBCollection<T> TableControl { get; set; }

        public Dictionary<long, T> IntegralCache { get { return UniqueIntegralCache.Item1; } }
        /// <summary>
        /// Item1 is the map, Item2 reads the key from a row, and Item3 is the property name that
        /// TryGetValue reports.
        /// </summary>
        protected Tuple<Dictionary<long, T>, Func<T, long>, string> UniqueIntegralCache { get; set; }

        /// <summary>
        /// Groupings by property name for integral properties; each holds the rows for each key
        /// value and the function that reads that value.
        /// </summary>
        protected Dictionary<string, Tuple<Dictionary<long, HashSet<T>>, Func<T, long>>> GroupedIntegralCaches { get; set; }

        public Dictionary<object, T> ObjectCache { get { return UniqueObjectCache.Item1; } }
        protected Tuple<Dictionary<object, T>, Func<T, object>, string> UniqueObjectCache { get; set; }

        /// <summary>
        /// Same as the integral groupings but keyed by boxed values, so a boxed int 5 and a boxed
        /// long 5 are different keys.
        /// </summary>
        protected Dictionary<string, Tuple<Dictionary<object, HashSet<T>>, Func<T, object>>> GroupedObjectCaches { get; set; }

        public ZCache(DBCollection<T> dbControl)
        {
            TableControl = dbControl;
            // The primary-key map has to exist first, because CreateUniqueCache refuses a second
            // map of the same key kind.
            CreatePrimaryCache();

            GroupedIntegralCaches = new Dictionary<string, Tuple<Dictionary<long, HashSet<T>>, Func<T, long>>>();
            GroupedObjectCaches = new Dictionary<string, Tuple<Dictionary<object, HashSet<T>>, Func<T, object>>>();
        }

        private Func<T, long> GetIntegralAccessor(PropertyInfo pInfo)
        {
            // Read through the property and widened, so an int, short or byte property works as well
            // as a long one.
            return t => Convert.ToInt64(pInfo.GetValue(t));
        }
        private Func<T, object> GetObjectAccessor(PropertyInfo pInfo)
        {
            // Read through the property, so value types such as dates or enums come boxed.
            return t => pInfo.GetValue(t);
        }

        public IEnumerable<T> GetCachedObjects()
        {
            // Returns rows from the long-keyed unique map when it exists, or else from the object
            // one. When both maps exist they hold the same rows, except rows whose object key is
            // null, which the object map leaves out.
            if (UniqueIntegralCache != null)
                return UniqueIntegralCache.Item1.Select(t => t.Value);

            if (UniqueObjectCache != null)
                return UniqueObjectCache.Item1.Select(t => t.Value);

            return Enumerable.Empty<T>();
        }

        public bool TryGetValue(object id, out T obj)
        {
            string propertyName;

            return TryGetValue(id, out obj, out propertyName);
        }
        public bool TryGetValue(object id, out T obj, out string propertyName)
        {
            // An integral id tries only the long map and returns that map's answer even on a miss.
            // Any other id, or an integral id when there is no long map, goes to the object map.
            // Example: an int 7 becomes 7L and is found under the long key 7.
            if (UniqueIntegralCache != null)
            {
                if (id is long || id is int || id is short || id is byte)
                {
                    propertyName = UniqueIntegralCache.Item3;
                    var idLong = Convert.ToInt64(id);

                    return UniqueIntegralCache.Item1.TryGetValue(idLong, out obj);
                }
            }

            if (UniqueObjectCache != null)
            {
                propertyName = UniqueObjectCache.Item3;
                return UniqueObjectCache.Item1.TryGetValue(id, out obj);
            }

            // When neither map can be used, the lookup fails with a null property name and the
            // default row.
            propertyName = null;
            obj = default;

            return false;
        }

        private void CreatePrimaryCache()
        {
            // The type of the ID property decides which map is used; the key is read from ID and
            // reported under the collection's primary-key name.
            var pType = DBObject.GetPropertyInfo<T>("ID").PropertyType;
            var propName = TableControl.PrimaryKey;

            if (pType == typeof(long) || pType == typeof(int) || pType == typeof(short) || pType == typeof(byte))
            {
                UniqueIntegralCache = new Tuple<Dictionary<long, T>, Func<T, long>, string>(new Dictionary<long, T>(), t => t.ID, propName);
            }
            else
            {
                UniqueObjectCache = new Tuple<Dictionary<object, T>, Func<T, object>, string>(new Dictionary<object, T>(), t => t.ID, propName);
            }
        }

        // Creates a single cache for the property escaped. Due to memory and performance considerations, only ONE unique cache 
        // may be created per table (including the primary key cache), and thus for most tables, this will be the primary key cache.
        public void CreateUniqueCache(string propertyName)
        {
            var pInfo = DBObject.GetPropertyInfo<T>(propertyName);
            var pType = pInfo.PropertyType;

            // The constructor has already filled one of the two unique slots, so this call
            // succeeds only for the other key kind: with an integral ID only a non-integral
            // property can be added, and the reverse. The call also asks the collection to build a
            // unique index on the property.
            if (pType == typeof(long) || pType == typeof(int) || pType == typeof(short) || pType == typeof(byte))
            {
                if (UniqueIntegralCache == null)
                {
                    var accessor = GetIntegralAccessor(pInfo);

                    if (accessor != null)
                    {
                        // The map starts empty: rows cached earlier are not filed into it, only
                        // rows passed to CacheObject afterwards.
                        UniqueIntegralCache = new Tuple<Dictionary<long, T>, Func<T, long>, string>(new Dictionary<long, T>(), accessor, propertyName);
                        TableControl.CreateIndex(propertyName, true);
                    }
                    else
                        throw new ArgumentException("ZCache -> CreateUniqueCache(" + propertyName + "): No property exists with this name in " + typeof(T) + ".");
                }
                else
                    throw new ArgumentException("ZCache -> CreateUniqueCache(" + propertyName + "): A unique cache for the type " + pType + " already exists.");
            }
            else
            {
                if (UniqueObjectCache == null)
                {
                    var accessor = GetObjectAccessor(pInfo);

                    if (accessor != null)
                    {
                        UniqueObjectCache = new Tuple<Dictionary<object, T>, Func<T, object>, string>(new Dictionary<object, T>(), accessor, propertyName);
                        TableControl.CreateIndex(propertyName, true);
                    }
                    else
                        throw new ArgumentException("ZCache -> CreateUniqueCache(" + propertyName + "): No property exists with this name in " + typeof(T) + ".");
                }
                else
                    throw new ArgumentException("ZCache -> CreateUniqueCache(" + propertyName + "): A unique cache for the type " + pType + " already exists.");
            }
        }
        // Creates a multi-cache for the property escaped. 
        public void CreateNonUniqueCache(string propertyName)
        {
            var pInfo = DBObject.GetPropertyInfo<T>(propertyName);
            var pType = pInfo.PropertyType;

            // Registering the same property name twice throws from Dictionary.Add. Any integral
            // width, int or long, groups under long keys.
            if (pType == typeof(long) || pType == typeof(int) || pType == typeof(short) || pType == typeof(byte))
            {
                var accessor = GetIntegralAccessor(pInfo);

                if (accessor != null)
                {
                    var tempCache = new Dictionary<long, HashSet<T>>();

                    // Starts empty; only rows passed to CacheObject after this call are grouped.
                    GroupedIntegralCaches.Add(propertyName, new Tuple<Dictionary<long, HashSet<T>>, Func<T, long>>(tempCache, accessor));
                }
                else
                    throw new ArgumentException("ZCache -> CreateUniqueCache(" + propertyName + "): No property exists with this name in " + typeof(T) + ".");
            }
            else
            {
                var accessor = GetObjectAccessor(pInfo);

                if (accessor != null)
                {
                    var tempCache = new Dictionary<object, HashSet<T>>();
                    GroupedObjectCaches.Add(propertyName, new Tuple<Dictionary<object, HashSet<T>>, Func<T, object>>(tempCache, accessor));
                }
                else
                    throw new ArgumentException("ZCache -> CreateUniqueCache(" + propertyName + "): No property exists with this name in " + typeof(T) + ".");
            }
        }

        public HashSet<T> GetFilteredCache(string propertyName, object id)
        {
            // The returned set is the live group, so changing it changes the cache. An unknown
            // value or a null id gives a new empty set that is not stored.
            if (GroupedObjectCaches.TryGetValue(propertyName, out var cache))
            {
                TableControl.CacheAll();
                HashSet<T> objs = null;
                if (id != null)
                    cache.Item1.TryGetValue(id, out objs);
                return objs ?? new HashSet<T>();
            }

            throw new ArgumentException("DBCollection -> GetFilteredAggregateCache(" + propertyName + ", " + id + "): The requested property cache does not exist.");
        }
        public HashSet<T> GetFilteredCache(string propertyName, long id)
        {
            // Works like the object overload; a value with no group gives a new empty set that is
            // not stored.
            if (GroupedIntegralCaches.TryGetValue(propertyName, out var cache))
            {
                TableControl.CacheAll();
                cache.Item1.TryGetValue(id, out HashSet<T> objs);
                return objs ?? new HashSet<T>();
            }

            throw new ArgumentException("DBCollection -> GetFilteredAggregateCache(" + propertyName + ", " + id + "): The requested property cache does not exist.");
        }

        public Dictionary<object, HashSet<T>> GetObjectCache(string propertyName)
        {
            // Returns the live grouping map itself, not a copy.
            if (GroupedObjectCaches.TryGetValue(propertyName, out var cache))
            {
                TableControl.CacheAll();
                return cache.Item1;
            }

            throw new ArgumentException("DBCollection -> GetAggregateCache(" + propertyName + "): The requested property cache does not exist.");
        }
        public Dictionary<long, HashSet<T>> GetIntegralCache(string propertyName)
        {
            if (GroupedIntegralCaches.TryGetValue(propertyName, out var cache))
            {
                TableControl.CacheAll();
                return cache.Item1;
            }

            throw new ArgumentException("DBCollection -> GetAggregateCache(" + propertyName + "): The requested property cache does not exist.");
        }

        public void ClearFilteredCache(string propertyName, object propertyValue)
        {
            // An integral group is looked up with the long overload.
            var filtered = GroupedIntegralCaches.ContainsKey(propertyName) ? GetFilteredCache(propertyName, Convert.ToInt64(propertyValue)) : GetFilteredCache(propertyName, propertyValue);

            // Walks the indexes from the end because each RemoveCachedObject call takes the row
            // out of this same set, which would break a foreach over it. Removal goes through the
            // long overload with the row's ID, so it needs the long primary-key map.
            for (var i = filtered.Count() - 1; i >= 0; i--)
            {
                RemoveCachedObject(filtered.ElementAt(i).ID);
            }
        }

        public void Clear()
        {
            // Empties every map but keeps the unique and grouping definitions, so later
            // CacheObject calls refill the same structures.
            UniqueIntegralCache?.Item1.Clear();
            UniqueObjectCache?.Item1.Clear();

            foreach (var cacheTuple in GroupedIntegralCaches)
            {
                var cache = cacheTuple.Value.Item1;
                cache.Clear();
            }

            foreach (var cacheTuple in GroupedObjectCaches)
            {
                var cache = cacheTuple.Value.Item1;
                cache.Clear();
            }
        }

        public void CacheObject(T obj)
        {
            // Cache across all unique caches.
            if (UniqueIntegralCache != null)
            {
                var cache = UniqueIntegralCache.Item1;
                var func = UniqueIntegralCache.Item2;

                // Dictionary.Add throws if another row already has this key, so caching a row
                // twice without removing it fails here.
                cache.Add(func(obj), obj);
            }
            if (UniqueObjectCache != null)
            {
                var cache = UniqueObjectCache.Item1;
                var func = UniqueObjectCache.Item2;

                // A row without a value, such as the default tile without a uuid, cannot be found
                // by that value and is left out of this map.
                var key = func(obj);
                if (key != null)
                    cache.Add(key, obj);
            }

            foreach (var cacheTuple in GroupedIntegralCaches)
            {
                var cache = cacheTuple.Value.Item1;
                var func = cacheTuple.Value.Item2;

                var id = func(obj);

                // For each grouping property a row lands in exactly one group; the group's set is
                // created by the first row with that value.
                if (!cache.TryGetValue(id, out var objs))
                {
                    objs = new HashSet<T>();
                    cache.Add(id, objs);
                }
                objs.Add(obj);
            }
            foreach (var cacheTuple in GroupedObjectCaches)
            {
                var cache = cacheTuple.Value.Item1;
                var func = cacheTuple.Value.Item2;

                var id = func(obj);
                // Null values are not grouped, which matches the null skip in the unique object
                // map.
                if (id == null)
                    continue;

                if (!cache.TryGetValue(id, out var objs))
                {
                    objs = new HashSet<T>();
                    cache.Add(id, objs);
                }
                objs.Add(obj);
            }
        }
        public void RemoveCachedObject(long objId)
        {
            // Finds the row by its long key, then uses the removed row to compute its keys in the
            // other maps; an unknown id does nothing. A group that becomes empty keeps its key
            // with an empty set.
            if (UniqueIntegralCache.Item1.Remove(objId, out var obj))
            {
                if (UniqueObjectCache != null)
                {
                    var uccId = UniqueObjectCache.Item2(obj);
                    if (uccId != null)
                        UniqueObjectCache.Item1.Remove(uccId);
                }

                foreach (var t in GroupedIntegralCaches)
                {
                    var groups = t.Value.Item1;
                    var keyOf = t.Value.Item2;

                    if (groups.TryGetValue(keyOf(obj), out var objs))
                        objs.Remove(obj);
                }
                foreach (var t in GroupedObjectCaches)
                {
                    var groups = t.Value.Item1;
                    var id = t.Value.Item2(obj);

                    // Null keys were never grouped, so they are skipped here.
                    if (id != null && groups.TryGetValue(id, out var objs))
                        objs.Remove(obj);
                }
            }
        }
        public void RemoveCachedObject(object objId)
        {
            // Works like the long overload but for object keys: the row is found in the object
            // map, and its long key, when that map exists, is computed from the row and removed.
            if (UniqueObjectCache.Item1.Remove(objId, out var obj))
            {
                if (UniqueIntegralCache != null)
                {
                    var uicId = UniqueIntegralCache.Item2(obj);
                    UniqueIntegralCache.Item1.Remove(uicId);
                }

                foreach (var t in GroupedIntegralCaches)
                {
                    var groups = t.Value.Item1;
                    var keyOf = t.Value.Item2;

                    if (groups.TryGetValue(keyOf(obj), out var objs))
                        objs.Remove(obj);
                }
                foreach (var t in GroupedObjectCaches)
                {
                    var groups = t.Value.Item1;
                    var id = t.Value.Item2(obj);

                    if (id != null && groups.TryGetValue(id, out var objs))
                        objs.Remove(obj);
                }
            }
        }
    }
}
