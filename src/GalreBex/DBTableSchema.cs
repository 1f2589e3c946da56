using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace GalreBex
{
    /// <summary>
    /// Names the table of a class and, once bound to that class, keeps the table in step with its
    /// [DBColumnSchema] properties: it creates the table, adds missing columns, and stores a schema
    /// signature per table so a changed class marks the tables as not up to date.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DBTableSchema : Attribute
    {
        private static readonly Regex SafeName = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>
        /// False once any table's stored signature differed from its class at registration, until
        /// the data has been reset.
        /// </summary>
        public static bool AllTablesUpToDate { get; internal set; } = true;

        public string TableName { get; }

        /// <summary>
        /// Fixed tables keep their rows when the non-fixed tables are emptied.
        /// </summary>
        public bool FixedSchema { get; set; }

        internal string PrimaryKey { get; private set; }

        /// <summary>
        /// Every column in table order, the primary key and columns added for unknown elements
        /// included.
        /// </summary>
        internal List<string> FieldNames { get; } = new List<string>();

        public DBTableSchema(string tableName)
        {
            TableName = tableName;
        }

        public void BindToType(Type type)
        {
            var columns = new List<KeyValuePair<string, string>>();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var column = property.GetCustomAttribute<DBColumnSchema>(true);
                if (column != null && !columns.Any(c => c.Key == property.Name))
                {
                    string sqlType = SqlType(property.PropertyType);
                    if (column.IsPrimaryKey)
                    {
                        if (PrimaryKey != null)
                            throw new InvalidOperationException($"DBTableSchema({TableName}): more than one primary key.");
                        PrimaryKey = property.Name;
                        sqlType = sqlType.Replace(" DEFAULT 0", "") + " PRIMARY KEY";
                    }
                    columns.Add(new KeyValuePair<string, string>(property.Name, sqlType));
                }
            }
            if (PrimaryKey == null)
                throw new InvalidOperationException($"DBTableSchema({TableName}): no primary key.");

            string signature = string.Join(", ", columns.Select(c => c.Key + " " + c.Value));
            // The signatures' own table is bound first, while Database.VersionControl is not yet
            // the one of this database.
            bool versioned = type != typeof(DBVersionControl);
            string storedSignature = versioned ? Database.VersionControl.GetVersion(TableName) : null;

            Database.ExecuteNonQuery($"CREATE TABLE IF NOT EXISTS {TableName} ({signature})");
            var existing = GetExistingColumns();
            // A column whose type or key changed cannot be altered in place, so the table is made
            // again from the class.
            if (columns.Any(c => existing.TryGetValue(c.Key, out var found) && found != ColumnDescription(c.Value)))
            {
                Database.ExecuteNonQuery($"DROP TABLE {TableName}");
                Database.ExecuteNonQuery($"CREATE TABLE {TableName} ({signature})");
                existing = GetExistingColumns();
            }
            foreach (var column in columns.Where(c => !existing.ContainsKey(c.Key)))
            {
                Database.ExecuteNonQuery($"ALTER TABLE {TableName} ADD COLUMN {column.Key} {column.Value}");
            }

            FieldNames.Clear();
            FieldNames.AddRange(GetExistingColumns().Keys);

            if (versioned && storedSignature != signature)
            {
                if (storedSignature != null)
                    AllTablesUpToDate = false;
                Database.VersionControl.SetVersion(TableName, signature);
            }
        }

        public void EmptyTable()
        {
            Database.ExecuteNonQuery($"DELETE FROM {TableName}");
        }

        /// <summary>
        /// Adds a TEXT column for each identifier-safe name the table does not have yet.
        /// </summary>
        internal void AddColumns(IEnumerable<string> columnNames)
        {
            foreach (var name in columnNames.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!SafeName.IsMatch(name))
                    throw new ArgumentException($"DBTableSchema({TableName}): '{name}' is not a valid column name.");
                if (!HasColumn(name))
                {
                    Database.ExecuteNonQuery($"ALTER TABLE {TableName} ADD COLUMN {name} TEXT");
                    FieldNames.Add(name);
                }
            }
        }

        internal bool HasColumn(string name)
        {
            return FieldNames.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        internal static bool IsSafeName(string name)
        {
            return SafeName.IsMatch(name);
        }

        internal void CreateIndex(string column, bool unique)
        {
            try
            {
                Database.ExecuteNonQuery($"CREATE {(unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS ix_{TableName}_{column} ON {TableName}({column})");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"DBTableSchema({TableName}).CreateIndex({column}): the index could not be created.");
            }
        }

        /// <summary>
        /// Column name to "TYPE" or "TYPE PRIMARY KEY", as PRAGMA table_info reports them.
        /// </summary>
        private Dictionary<string, string> GetExistingColumns()
        {
            var found = new Dictionary<string, string>();
            foreach (SqliteDataReader reader in Database.ExecuteQuery($"PRAGMA table_info({TableName})"))
            {
                string description = reader.GetString(reader.GetOrdinal("type"));
                if (reader.GetInt64(reader.GetOrdinal("pk")) > 0)
                    description += " PRIMARY KEY";
                found[reader.GetString(reader.GetOrdinal("name"))] = description;
            }
            return found;
        }

        private static string ColumnDescription(string sqlType)
        {
            return sqlType.Replace(" DEFAULT 0", "");
        }

        private static string SqlType(Type propertyType)
        {
            Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type == typeof(long) || type == typeof(int) || type == typeof(bool) || type.IsEnum)
                return "INTEGER DEFAULT 0";
            if (type == typeof(double))
                return "DOUBLE DEFAULT 0";
            return "TEXT";
        }
    }
}
