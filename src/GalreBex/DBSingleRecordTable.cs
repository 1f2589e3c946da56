/*
 * Maps a one-record SQLite table onto the properties of a derived type through reflection.
 * LoadFromDB reads the table and copies each column into the property of the same name, converting
 * by property type. Columns with no matching property are logged once per instance and remembered
 * in UnknownDatabaseColumns. MergeUpdate copies another instance's readable and writable
 * properties and its unmatched XML elements, then calls Save. Save writes every name in FieldNames
 * through one INSERT OR REPLACE, using unmatched XML elements for names the type has no property
 * for.
 */
using System;
using System.Reflection;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Mono.Data.Sqlite;
using System.Xml.Serialization;

namespace GalreBex
{
    /// <summary>
    /// The constraint lets reflection on typeof(T) find the derived type's properties and lets
    /// MergeUpdate take an instance of that type.
    /// </summary>
    public abstract class DBSingleRecordTable<T> : DBTable<T> where T : DBSingleRecordTable<T>
    {
        [XmlIgnore]
        protected bool Loaded { get; private set; }
        [DBColumnSchema(isPrimaryKey: true)]
        [XmlIgnore]
        public int rowID { get; set; } = 1;
        /// <summary>
        /// Keeps XML elements with no matching property, so Save can still write their text into
        /// columns of the same name.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement[] UnknownElements { get; set; }
        HashSet<string> UnknownDatabaseColumns { get; set; }
        Type ObjectType { get; set; }
        
        protected DBSingleRecordTable() : base()
        {
            ObjectType = typeof(T);
            UnknownDatabaseColumns = new HashSet<string>();
        }
        public virtual void LoadFromDB()
        {
            foreach(var reader in Database.ExecuteQuery($"SELECT * FROM {TableName}"))
            {
                for (int column = 0; column < reader.FieldCount; column++)
                {
                    string key = reader.GetName(column);
                    // GetProperty returns null for a column the type lacks, so the p.PropertyType
                    // check throws and the general catch below records the column.
                    var p = ObjectType.GetProperty(key);
                    try
                    {
                        if (p.PropertyType == typeof(string))
                            p.SetValue(this, reader[key].ToString());
                        else if (p.PropertyType == typeof(int))
                            p.SetValue(this, reader.GetInt32(reader.GetOrdinal(key)));
                        else if (p.PropertyType == typeof(long))
                            p.SetValue(this, reader.GetInt64(reader.GetOrdinal(key)));
                        else if (p.PropertyType == typeof(bool))
                            p.SetValue(this, reader.GetBoolean(reader.GetOrdinal(key)));
                        else if (p.PropertyType == typeof(double))
                            p.SetValue(this, reader.GetDouble(reader.GetOrdinal(key)));
                        else if (p.PropertyType.IsEnum)
                        {
                            // A stored integer that is not a defined member of the enum is
                            // skipped, so the property keeps its current value.
                            int value = reader.GetInt32(reader.GetOrdinal(key));
                            if(Enum.IsDefined(p.PropertyType, value))
                                p.SetValue(this, value);
                        }
                        else
                        {
                            Logger.Error($"Reflection Error: ({TableName}->CreateObject()): typeof({key}) == {p.PropertyType} not accounted for...");
                        }
                    }
                    catch(InvalidCastException e)
                    {
                        Logger.Error(e, $"Cast Error: ({TableName}->CreateObject()): Invalid cast of ({p.PropertyType}){key}, value = {(reader[key] == DBNull.Value ? "[NULL]" : reader[key])}");
                    }
                    catch (Exception e)
                    {
                        // The HashSet limits logging to the first time a given unknown column is
                        // seen by this instance.
                        if(!UnknownDatabaseColumns.Contains(key))
                        {
                            Logger.Debug(e, $"{TableName}->CreateObject(): The data in column: {key} is not in {ObjectType.Name}!");
                            UnknownDatabaseColumns.Add(key);
                        }
                    }
                }
            }
            // Set even when the table has no rows or some columns failed to convert.
            this.Loaded = true;
        }
        public void MergeUpdate(T newDefaults)
        {
            if (newDefaults != null)
            {
                try
                {
                    // This copies every public read-write property, including rowID and
                    // UnknownElements.
                    foreach (var p in ObjectType.GetProperties().Where(p => p.CanWrite && p.CanRead))
                        p.SetValue(this, p.GetValue(newDefaults));
                    if (newDefaults.UnknownElements != null)
                    {
                        AddColumns(newDefaults.UnknownElements);
                        UnknownElements = newDefaults.UnknownElements;
                    }
                    Save();
                }
                catch (Exception e)
                {    
                    // A SqliteException whose message contains "duplicate" is ignored; any other
                    // failure is rethrown wrapped in MergeException.
                    if(!(e is SqliteException) || !e.Message.Contains("duplicate", StringComparison.CurrentCultureIgnoreCase))
                        throw new MergeException($"DBSingleRecordTable.MergeUpdate(): Failed to merge {this.GetType().Name}", e);
                }
            }
        }

        public void Save()
        {
            try
            {
                int i = 0;
                // For FieldNames {rowID, Volume} this gives "rowID, Volume" and "@rowID, @Volume".
                string cmdNames = string.Join(", ", FieldNames);
                string cmdValues = "@" + string.Join(", @", FieldNames);
                SqliteParameter[] param = new SqliteParameter[FieldNames.Count];
                foreach (string fieldName in FieldNames)
                {
                    object fieldValue;
                    try
                    {
                        fieldValue = GetType().GetProperty(fieldName).GetValue(this);
                    }
                    catch (Exception)
                    {
                        // A name with no property makes GetProperty return null, so the value
                        // comes from the matching unknown element's text, or "" if there is none.
                        fieldValue = UnknownElements?.FirstOrDefault(e => e.Name == fieldName)?.InnerText ?? "";
                    }
                    // A null property value is sent as DBNull so the column is stored as NULL.
                    param[i] = new SqliteParameter("@" + fieldName, fieldValue ?? DBNull.Value);
                    i++;
                }
                Database.ExecuteNonQuery($"INSERT OR REPLACE INTO {TableName} ({cmdNames}) VALUES( {cmdValues})",param);
            }
            catch (Exception e)
            {
                // Failures are only logged, so callers such as MergeUpdate never see an exception
                // from Save.
                Logger.Error(e,$"SQL ERROR ({TableName}->SaveDefaults())");
            }
        }
    }
}
