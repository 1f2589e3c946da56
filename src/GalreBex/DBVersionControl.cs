using Mono.Data.Sqlite;

namespace GalreBex
{
    /// <summary>
    /// The table of schema signatures, one row per table. It is fixed, so emptying the other
    /// tables keeps the signatures.
    /// </summary>
    [DBTableSchema("dbVersionControl", FixedSchema = true)]
    public class DBVersionControl : DBTable<DBVersionControl>
    {
        [DBColumnSchema(true)]
        public string tableName { get; set; }

        [DBColumnSchema]
        public string schemaVersion { get; set; }

        public string GetVersion(string table)
        {
            foreach (SqliteDataReader reader in Database.ExecuteQuery($"SELECT schemaVersion FROM {TableName} WHERE tableName = @table", new[] { new SqliteParameter("@table", table) }))
                return reader.IsDBNull(0) ? null : reader.GetString(0);
            return null;
        }

        public void SetVersion(string table, string signature)
        {
            Database.ExecuteNonQuery($"INSERT OR REPLACE INTO {TableName} (tableName, schemaVersion) VALUES (@table, @signature)",
                new[] { new SqliteParameter("@table", table), new SqliteParameter("@signature", signature) });
        }
    }
}
