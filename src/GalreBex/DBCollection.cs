/*
 * Gives each table of DBObject records a cached store over SQLite, driven by reflection. Lookups
 * try the ZCache first and fall back to SELECT queries. CreateObject turns each returned row into
 * an object by matching column names to properties, and caches each object as it is built.
 * MergeUpdate applies an incoming collection: it preloads the affected records, saves those whose
 * dateTimeModified differs, adds columns for unknown XML elements and then deletes the queued IDs,
 * collecting failures and throwing them together. SaveRecord writes every name in FieldNames with
 * INSERT OR REPLACE, so the same call inserts or overwrites a row.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GalreBex
{
	public abstract class DBCollection<T> : DBTable<T> where T : DBObject, new()
	{
		/// <summary>
		/// Subclasses override both lists to give them their own XML element names. MergeUpdate
		/// removes each entry once it is handled, so afterwards the lists hold only the entries
		/// that failed.
		/// </summary>
		[XmlIgnore] public	abstract	List<T>		ObjectsToLoad    { get; set; }
		[XmlIgnore] public	abstract	List<long>	ObjectIDsToDelete      { get; set; }

		/// <summary>
		/// Column names already reported as having no matching property, so CreateObject logs each
		/// such column only once per collection.
		/// </summary>
		HashSet<string> UnknownDatabaseColumns;
		/// <summary>
		/// Set only by SetDefaultRecord, and only after the default record has been saved.
		/// </summary>
		[XmlIgnore] public bool HasDefaultRecord;
		/// <summary>
		/// Returned for ID 0 once its row is gone, as after the tables are emptied.
		/// </summary>
		private T DefaultRecord;

		/// <summary>
		/// TryGetValue also reports the column an ID should be matched against, and GetObjectByID
		/// and GetObjectList use that column in their WHERE clauses.
		/// </summary>
		protected ZCache<T> Cache { get; set; }
		/// <summary>
		/// Once true, GetAllObjects answers from the cache and CacheAll does nothing.
		/// </summary>
		[XmlIgnore] protected virtual bool AllObjectsCached { get; set; }

		protected DBCollection()
		{
			ObjectsToLoad = new List<T>();
			ObjectIDsToDelete = new List<long>();
			UnknownDatabaseColumns = new HashSet<string>();

			Cache = new ZCache<T>(this);
		}

		/// <summary>
		/// Cache writes and removals go through these virtual wrappers, so a subclass can hook
		/// them; CreateObject and MergeUpdate call the wrappers.
		/// </summary>
		protected virtual void CacheObject(T obj)
		{
			Cache.CacheObject(obj);
		}
		protected void RemoveCachedObject(T obj)
		{
			RemoveCachedObject(obj.ID);
		}
		protected virtual void RemoveCachedObject(long objId)
		{
			Cache.RemoveCachedObject(objId);
		}
		protected virtual Dictionary<object, HashSet<T>> GetObjectCache(string propertyName)
		{
			return Cache.GetObjectCache(propertyName);
		}
		protected virtual Dictionary<long, HashSet<T>> GetIntegralCache(string propertyName)
		{
			return Cache.GetIntegralCache(propertyName);
		}

		/// <summary>
		/// Builds one T from the reader's current row. Each column name is matched to a public
		/// property of the same name and read with the reader getter for that property's type. The
		/// finished object is cached before it is returned.
		/// </summary>
		protected virtual T CreateObject(SqliteDataReader reader)
		{
			T newObject = new T();
			var newObjectType = typeof(T);
			int columnCount = reader.FieldCount;

			for (int columnNumber = 0; columnNumber < columnCount; ++columnNumber)
			{
				var propertyName = reader.GetName(columnNumber);
				// Null when T has no property of this name; reading PropertyType below then
				// throws, and the general catch records the column as unknown.
				var propertyInfo = newObjectType.GetProperty(propertyName);

				try
				{
					int ordinal = reader.GetOrdinal(propertyName);

					// Checked first, so a NULL in a column whose property type counts as nullable
					// sets null instead of reaching a typed getter.
					if (propertyInfo.PropertyType.IsNullable() && reader.IsDBNull(ordinal))
						propertyInfo.SetValue(newObject, null);
					else if (propertyInfo.PropertyType == typeof(string))
						propertyInfo.SetValue(newObject, reader.GetString(ordinal));
					else if (propertyInfo.PropertyType == typeof(int))
						propertyInfo.SetValue(newObject, reader.GetInt32(ordinal));
					else if (propertyInfo.PropertyType == typeof(long))
						propertyInfo.SetValue(newObject, reader.GetInt64(ordinal));
					else if (propertyInfo.PropertyType == typeof(bool))
						propertyInfo.SetValue(newObject, reader.GetBoolean(ordinal));
					else if (propertyInfo.PropertyType == typeof(double))
						propertyInfo.SetValue(newObject, reader.GetDouble(ordinal));
					else if (propertyInfo.PropertyType == typeof(DateTime) || propertyInfo.PropertyType == typeof(DateTime?))
						propertyInfo.SetValue(newObject, reader.GetDateTime(ordinal));
					else if (propertyInfo.PropertyType == typeof(DateTimeOffset) || propertyInfo.PropertyType == typeof(DateTimeOffset?))
					{
						// DateTimeOffset values are stored as text and parsed with the current
						// culture's rules.
						var dateTime = DateTimeOffset.Parse(reader.GetString(ordinal));
						propertyInfo.SetValue(newObject, dateTime);
					}
					else if (propertyInfo.PropertyType == typeof(TimeSpan) || propertyInfo.PropertyType == typeof(TimeSpan?))
					{
						// TimeSpan values are stored as text, so "01:30:00" becomes one hour and
						// thirty minutes.
						var stringValue = reader.GetString(ordinal);
						propertyInfo.SetValue(newObject, TimeSpan.Parse(stringValue));
					}
					else if (propertyInfo.PropertyType.IsEnum)
					{
						// An undefined number, such as 7 for an enum defining 0 to 3, is skipped
						// and leaves the property at its default.
						var intValue = reader.GetInt32(ordinal);

						if (Enum.IsDefined(propertyInfo.PropertyType, intValue))
							propertyInfo.SetValue(newObject, intValue);
					}
					else
						Logger.Error($"Reflection Error: ({TableName}->CreateObject()): typeof({propertyName}) == {propertyInfo.PropertyType} not accounted for...");
				}
				catch (InvalidCastException ice)
				{
					Logger.Error(ice, $"Cast Error: ({TableName}->CreateObject()): Invalid cast of ({propertyInfo.PropertyType}){propertyName}, value = {(reader[propertyName] == DBNull.Value ? "[NULL]" : reader[propertyName])}");
				}
				catch (Exception ex)
				{
					// This catch also receives columns with no matching property, so each such
					// column is logged once and then ignored on later rows.
					if (!UnknownDatabaseColumns.Contains(propertyName))
					{
						Logger.Debug(ex, TableName + "->CreateObject(): The data in column: " + propertyName + " is not in " + newObjectType.Name + "!");
						UnknownDatabaseColumns.Add(propertyName);
					}
				}
			}

			CacheObject(newObject);
			return newObject;
		}

		/// <summary>
		/// Loads every row through RunQuery, which reuses objects already cached and builds the
		/// rest, then marks the collection as fully cached.
		/// </summary>
		public virtual void CacheAll()
		{
			if (!AllObjectsCached)
			{
				RunQuery("SELECT * FROM " + TableName);
				AllObjectsCached = true;
			}
		}

		/// <summary>
		/// A null record is ignored. The record is kept as the fallback for ID 0 only if saving it
		/// succeeds; a failure is logged, not thrown.
		/// </summary>
		protected void SetDefaultRecord(T defaultRecord)
		{
			if (defaultRecord != null)
			{
				try
				{
					SaveRecord(defaultRecord);
					DefaultRecord = defaultRecord;
					HasDefaultRecord = true;
				}
				catch (Exception ex)
				{
					Logger.Error(ex, $"SQL ERROR ({TableName}->InsertDefaultRecord())");
				}
			}
		}

		/// <summary>
		/// Tries the cache first. On a miss it queries the column that TryGetValue reported, and if
		/// several rows match, each is built and cached and the last is returned. The result is
		/// null for a null ID, for no matching row or on error. ignoreMissingObject only silences
		/// the log.
		/// </summary>
		public virtual T GetObjectByID(object objectID, bool ignoreMissingObject = false)
		{
			T cachedObject = null;
			if (objectID != null && !Cache.TryGetValue(objectID, out cachedObject, out string column))
			{
				try
				{
					// Single quotes are doubled, so an ID of O'Neil is sent as 'O''Neil'.
					foreach (SqliteDataReader reader in Database.ExecuteQuery($"SELECT * FROM {TableName} WHERE {column} = '{objectID.ToString()?.Replace("'", "''")}'"))
						cachedObject = CreateObject(reader);

					if (cachedObject == null)
					{
						// Only int or long IDs can fall back to the default record; a string "0"
						// cannot.
						if (objectID is long || objectID is int)
						{
							if (Convert.ToInt64(objectID) == 0 && HasDefaultRecord)
								return DefaultRecord; // If no record is found for a 0 object, then no record is saved for that object and the Default record is returned
						}

						if (!ignoreMissingObject)
							Logger.Error($"SQL ERROR ({TableName}->GetObjectByID()): No object with {PrimaryKey} == {objectID}");
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, $"SQL ERROR ({TableName}->GetObjectByID(objectID = {objectID}))");
				}
			}

			return cachedObject;
		}

		public virtual List<T> GetObjectListByIDs(IEnumerable<object> objectIDsToLoad) { return GetObjectList(objectIDsToLoad.ToArray()); }
		public virtual List<T> GetObjectListByIDs(IEnumerable<long> objectIDsToLoad) { return GetObjectList(objectIDsToLoad.Select(o => (object)o).ToArray()); }
		/// <summary>
		/// Walks the IDs from last to first. Cache hits go straight into the output, so they appear
		/// in reverse input order, while misses are grouped by lookup column and fetched in one
		/// query. Example: IDs [5, 7] with 7 cached outputs 7, then queries "WHERE col IN ('5')".
		/// An empty array returns an empty list without a query.
		/// </summary>
		public virtual List<T> GetObjectList(object[] objectIDsToLoad)
		{
			var outputList = new List<T>();
			var toBeLoaded = new Dictionary<string, List<object>>();
			if (objectIDsToLoad.Any())
			{
				for (int i = objectIDsToLoad.Length - 1; i >= 0; --i)
				{
					// A hit that yields a null object is treated as a miss and queried.
					if (Cache.TryGetValue(objectIDsToLoad[i], out var cachedObject, out string idColumn) && cachedObject != null)
						outputList.Add(cachedObject);
					else
					{
						if (!toBeLoaded.TryGetValue(idColumn, out var ids))
						{
							ids = new List<object>();
							toBeLoaded.Add(idColumn, ids);
						}

						ids.Add(objectIDsToLoad[i]);
					}
				}
			}

			if (toBeLoaded.Any())
			{
				// Each column becomes an IN list and the lists are joined with OR, for example "a
				// IN ('1', '2') OR b IN ('x')".
				var queryText = $"SELECT * FROM {TableName} WHERE {string.Join(" OR ", toBeLoaded.Select(kvp => $"{kvp.Key} IN ('{string.Join("', '", kvp.Value.Select(v => Convert.ToString(v).Replace("'", "''")))}')"))}";
				try
				{
					foreach (SqliteDataReader reader in Database.ExecuteQuery(queryText))
						outputList.Add(CreateObject(reader));
				}
				catch (Exception ex)
				{
					Logger.Error(ex, $"SQL ERROR ({TableName}->GetObjectListByIDs({queryText}))");
				}
			}

			return outputList;
		}

		/// <summary>
		/// The first call reads all rows except ID 0 from the database. Later calls return whatever
		/// the cache then holds, including objects cached since.
		/// </summary>
		public virtual IEnumerable<T> GetAllObjects()
		{
			if (!AllObjectsCached)
			{
				var toReturn = RunQuery("SELECT * FROM " + TableName + " WHERE " + PrimaryKey + " != 0");
				AllObjectsCached = true;
				return toReturn;
			}

			return Cache.GetCachedObjects();
		}

		/// <summary>
		/// Runs through RunQuery's non-SELECT path, which executes the statement and returns an
		/// empty list.
		/// </summary>
		public virtual void EmptyTable()
		{
			RunQuery("DELETE FROM " + TableName);
			Cache.Clear();
		}

		/// <summary>
		/// By default a reset empties the table; subclasses can override it.
		/// </summary>
		protected virtual void HandleDataReset()
		{
			EmptyTable();
		}

		/// <summary>
		/// Reads only the key column straight from the database, bypassing the cache and skipping
		/// ID 0. On error it returns the IDs read so far.
		/// </summary>
		public List<long> GetAllObjectIDs()
		{
			var outputList = new List<long>();

			try
			{
				foreach (SqliteDataReader reader in Database.ExecuteQuery("SELECT " + PrimaryKey + " FROM " + TableName + " WHERE " + PrimaryKey + " != 0"))
					outputList.Add(reader.GetInt64(reader.GetOrdinal(PrimaryKey)));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, $"SQL ERROR ({TableName}->GetAllObjects())");
			}

			return outputList;
		}

		/// <summary>
		/// With no argument it merges this collection's own lists. With an argument it merges that
		/// model's objects, removing handled ones from its list, and appends its delete IDs to this
		/// collection's list. All failures are gathered and thrown as one MergeException at the
		/// end.
		/// </summary>
		public virtual void MergeUpdate(DBCollection<T> UpdatedModel = null)
		{
			var exceptions = new List<Exception>();

			List<T> objectsToMerge;
			if (UpdatedModel == null)
				objectsToMerge = ObjectsToLoad;
			else
			{
				objectsToMerge = UpdatedModel.ObjectsToLoad;
				ObjectIDsToDelete.AddRange(UpdatedModel.ObjectIDsToDelete);
			}

			if (objectsToMerge.Count > 0)
			{
				// Load all objects that are to be updated into cache before attempting to merge
				GetObjectListByIDs(objectsToMerge.Select(o => o.ID));

				// One transaction covers all saves, and the finally commits it even after a
				// failure, so successful saves are kept.
				Database.BeginTransaction();
				try
				{
					// Walking backwards lets RemoveAt(i) drop handled entries without shifting the
					// ones not yet visited.
					for (int i = objectsToMerge.Count - 1; i >= 0; --i)
					{
						try
						{
							var currentObject = objectsToMerge[i];

							// If the live model does not have this object or the id does not match...
							if (!Cache.TryGetValue(currentObject.ID, out var cachedObject) || currentObject.dateTimeModified != cachedObject.dateTimeModified)
							{
								// Reached when the record is not cached or its dateTimeModified
								// string differs in either direction. XML elements with no
								// matching property get new columns before the save.
								if (currentObject.UnknownElements != null)
								{
									var newColumnNames = GetNewUnknownColumnNames(currentObject.UnknownElements);

									if (newColumnNames.Any())
									{
										// The open transaction is committed before the columns are
										// added and a new one is begun after, so a failed
										// AddColumns is recorded and the merge goes on.
										Database.CommitTransaction();
										// Attempt to add new columns
										try
										{
											AddColumns(newColumnNames);
										}
										catch (Exception ex)
										{
											exceptions.Add(ex);
										}
										Database.BeginTransaction();
									}
								}

								if (cachedObject != null)
								{
									// Remove the stored object from memory because it should be updated in the database...
									RemoveCachedObject(cachedObject);
									// Update the localized record for the object in memory...
									cachedObject.MergeUpdate(currentObject);
									// Add the object back into memory
									CacheObject(cachedObject);
									// Push the localized version of the object to the database...
									SaveRecord(cachedObject);
									// Remove the record from the temporary merge record list...
									objectsToMerge.RemoveAt(i);
								}
								else
								{
									// The object does not exist in memory, so it does not exist in the database (or if it does it is not in memory because it will be added later).
									// The object is saved and cached, and then removed from the list of objects to be merged.
									SaveRecord(currentObject);
									CacheObject(currentObject);
									objectsToMerge.RemoveAt(i);
								}
							}
							else
								objectsToMerge.RemoveAt(i); // The update does not contain a newer version of the record, so remove the update from the list.
															// At this point this record has been updated and is no longer in the update table.
						}
						catch (Exception ex)
						{
							// The failed record stays in the list and the loop moves on.
							exceptions.Add(ex);
						}
					}
				}
				catch (Exception ex)
				{
					exceptions.Add(new MergeException($"SQL ERROR ({TableName}->MergeUpdate()) - A record failed during insertion transaction commit!", ex));
				}
				finally { Database.CommitTransaction(); }
			}

			if (ObjectIDsToDelete.Count > 0)
			{
				try
				{
					// A single delete runs without opening a transaction of its own.
					if (ObjectIDsToDelete.Count > 1)
						Database.BeginTransaction();
					for (int i = ObjectIDsToDelete.Count - 1; i >= 0; --i)
					{
						try
						{
							var currentID = ObjectIDsToDelete[i];

							// Also drops the ID from the cache; a failure leaves the ID in the
							// list.
							DeleteFromTable(currentID);

							ObjectIDsToDelete.RemoveAt(i);
						}
						catch (Exception ex)
						{
							exceptions.Add(ex);
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Debug(ex);
					exceptions.Add(new MergeException($"SQL ERROR ({TableName}->MergeUpdate()) - A record failed during deletion transaction commit!", ex));
				}
				finally { Database.CommitTransaction(); }
			}

			// Both phases always run before any failure is raised, so one bad record does not stop
			// the others.
			if (exceptions.Any())
			{
				foreach (var e in exceptions)
				{
					Logger.Debug(e);
				}

				throw new MergeException(exceptions);
			}
		}

		/// <summary>
		/// rowID is a long, so it goes into the SQL as a bare number. Any failure is rethrown as a
		/// MergeException, which MergeUpdate collects.
		/// </summary>
		public virtual void DeleteFromTable(long rowID)
		{
			try
			{
				Database.ExecuteNonQuery("DELETE FROM " + TableName + " WHERE " + PrimaryKey + " = " + rowID);
				RemoveCachedObject(rowID);
			}
			catch (Exception ex)
			{
				throw new MergeException("SQL ERROR (" + TableName + "->DeleteFromTable(rowID = " + rowID + "))", ex);
			}
		}

		public void SaveRecord(T objectToSave)
		{
			try
			{
				// Define the COLUMN NAMES
				int numFields = 0;
				var columnNames = string.Join(", ", FieldNames);
				var placeHolders = "@" + string.Join(", @", FieldNames);
				var pars = new SqliteParameter[FieldNames.Count];
				foreach (var fieldName in FieldNames)
				{
					object propertyValue;
					try
					{
						propertyValue = objectToSave.GetType().GetProperty(fieldName).GetValue(objectToSave);
					}
					catch (Exception)
					{
						// A field with no property falls back to the unknown XML element of that
						// name, or NULL when the object has no such element.
						propertyValue = objectToSave.UnknownElements?.FirstOrDefault(e => e.Name == fieldName)?.InnerText;
					}

					// A C# null is sent as DBNull.Value, so the column receives SQL NULL.
					pars[numFields] = new SqliteParameter("@" + fieldName, propertyValue ?? DBNull.Value);
					++numFields;
				}

				Database.ExecuteNonQuery("INSERT OR REPLACE INTO " + TableName + "(" + columnNames + ") values (" + placeHolders + ")", pars);
			}
			catch (Exception ex)
			{
				throw new MergeException($"SQL ERROR ({TableName}->SaveRecord({objectToSave.GetType()} with ID: {objectToSave.ID}))", ex);
			}
		}

		/// <summary>
		/// Text starting with SELECT, in any case, yields objects; cached ones are reused and the
		/// others are built by CreateObject. Rows with key 0 are skipped. Any other text is
		/// executed and an empty list returned. Errors are logged, and the rows gathered so far are
		/// returned.
		/// </summary>
		public List<T> RunQuery(string queryText)
		{
			var outputList = new List<T>();

			T currentObject = null;
			try
			{
				if (queryText.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
				{
					foreach (SqliteDataReader reader in Database.ExecuteQuery(queryText))
					{
						// The selected columns must include the primary key, read as a 64-bit
						// integer.
						var objId = reader.GetInt64(reader.GetOrdinal(PrimaryKey));

						if (objId != 0)
						{
							if (!Cache.TryGetValue(objId, out currentObject))
								currentObject = CreateObject(reader);

							outputList.Add(currentObject);
						}
					}
				}
				else
					Database.ExecuteNonQuery(queryText);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, $"SQL ERROR ({TableName}->RunQuery({queryText}))");
			}

			return outputList;
		}
	}
}
