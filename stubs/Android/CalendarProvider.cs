// Stand-in for Android's content resolver, serving the calendar provider
// (content://com.android.calendar/{calendars,events,reminders}) from a SQLite file in the phone's
// home folder, seeded with the owner's calendar as a phone has one. Selections and projections are
// the provider's real column names, so the app's queries run unchanged; deleting an event marks it
// deleted as the provider does for apps that are not sync adapters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        private static readonly string[] Tables = { "calendars", "events", "reminders" };
        private static readonly object Lock = new object();

        private static string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".calendar.sqlite");

        /// <summary>
        /// Nothing is checked here; Android's calendar provider throws IllegalArgumentException for
        /// an event inserted without dtstart, eventTimezone, calendar_id, or either dtend or
        /// duration.
        /// </summary>
        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            string table = TableOf(uri);
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                var names = values.Values.Keys.ToList();
                command.CommandText = $"INSERT INTO {table} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select((n, i) => "@p" + i))}); SELECT last_insert_rowid();";
                for (int i = 0; i < names.Count; i++)
                    command.Parameters.Add(new SqliteParameter("@p" + i, values.Values[names[i]]));
                long id = Convert.ToInt64(command.ExecuteScalar());
                return Android.Net.Uri.Parse($"content://{Android.Provider.CalendarContract.Authority}/{table}/{id}");
            }
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string table = TableOf(uri);
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT {(projection == null ? "*" : string.Join(", ", projection))} FROM {table}"
                    + (string.IsNullOrEmpty(selection) ? "" : " WHERE " + selection)
                    + (string.IsNullOrEmpty(sortOrder) ? "" : " ORDER BY " + sortOrder);
                foreach (var arg in selectionArgs ?? new string[0])
                    command.Parameters.Add(new SqliteParameter { Value = arg });
                using (var reader = command.ExecuteReader())
                {
                    var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return new Cursor(columns, rows);
                }
            }
        }

        public int Delete(Android.Net.Uri uri, string where, string[] selectionArgs)
        {
            string table = TableOf(uri);
            bool syncAdapter = uri.ToString().Contains("caller_is_syncadapter=true");
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = (table == "reminders" || syncAdapter ? $"DELETE FROM {table}" : $"UPDATE {table} SET deleted = 1")
                    + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where);
                foreach (var arg in selectionArgs ?? new string[0])
                    command.Parameters.Add(new SqliteParameter { Value = arg });
                return command.ExecuteNonQuery();
            }
        }

        private static string TableOf(Android.Net.Uri uri)
        {
            string table = new System.Uri(uri.ToString()).AbsolutePath.Trim('/').Split('/')[0];
            if (!Tables.Contains(table))
                throw new ArgumentException("Unknown content URI: " + uri);
            return table;
        }

        private static SqliteConnection Open()
        {
            lock (Lock)
            {
                bool exists = File.Exists(DatabasePath);
                var connection = new SqliteConnection("Data Source=" + DatabasePath + ";Version=3;");
                connection.Open();
                if (!exists)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"
CREATE TABLE calendars (_id INTEGER PRIMARY KEY AUTOINCREMENT, account_name TEXT, account_type TEXT, ownerAccount TEXT, name TEXT,
    calendar_displayName TEXT, calendar_color INTEGER, allowedReminders TEXT DEFAULT '0,1,2', calendar_access_level INTEGER,
    visible INTEGER DEFAULT 1, deleted INTEGER DEFAULT 0);
CREATE TABLE events (_id INTEGER PRIMARY KEY AUTOINCREMENT, calendar_id INTEGER, title TEXT, description TEXT, dtstart INTEGER,
    dtend INTEGER, eventTimezone TEXT, eventEndTimezone TEXT, hasAlarm INTEGER DEFAULT 0, accessLevel INTEGER DEFAULT 0,
    deleted INTEGER DEFAULT 0);
CREATE TABLE reminders (_id INTEGER PRIMARY KEY AUTOINCREMENT, event_id INTEGER, minutes INTEGER, method INTEGER);
INSERT INTO calendars (account_name, account_type, ownerAccount, name, calendar_displayName, calendar_color, calendar_access_level)
    VALUES ('owner@gmail.com', 'com.google', 'owner@gmail.com', 'owner@gmail.com', 'owner@gmail.com', 4280391411, 700);";
                        command.ExecuteNonQuery();
                    }
                }
                return connection;
            }
        }

        private class Cursor : Android.Database.ICursor
        {
            private readonly string[] Columns;
            private readonly List<object[]> Rows;
            private int Position = -1;

            public Cursor(string[] columns, List<object[]> rows)
            {
                Columns = columns;
                Rows = rows;
            }

            public bool MoveToFirst() => (Position = 0) < Rows.Count;

            public bool MoveToNext() => ++Position < Rows.Count;

            public int GetColumnIndex(string columnName) => Array.IndexOf(Columns, columnName);

            public string GetString(int columnIndex) => Rows[Position][columnIndex] is DBNull ? null : Convert.ToString(Rows[Position][columnIndex]);

            public long GetLong(int columnIndex) => Rows[Position][columnIndex] is DBNull ? 0 : Convert.ToInt64(Rows[Position][columnIndex]);

            public int GetInt(int columnIndex) => (int)GetLong(columnIndex);

            public void Dispose()
            {
            }
        }
    }
}
