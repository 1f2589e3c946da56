/*
 * Static SQLite access layer. InitializeNewDatabase creates the file if it is absent, builds one
 * shared connection, the locks and the table map, and registers each type in this assembly that
 * carries a DBTableSchema attribute, with DBVersionControl bound first. ExecuteNonQuery and
 * ExecuteQuery run on that one connection under a ReaderWriterLockSlim plus the ReadLock monitor,
 * and each closes the connection only when it opened it. An open transaction, held in
 * CurrentTransaction and TransactionThread, keeps the connection open across calls until commit or
 * rollback. InitializeNewDatabase must run first, since those fields are null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using System.Reflection;
using System.Threading;

namespace GalreBex
{
    public static class Database
    {
        private static string ConnectionString;
        private static SqliteCommand Command;
        private static SqliteTransaction CurrentTransaction;
        /// <summary>
        /// The thread that began the open transaction; only its own queries commit it early.
        /// </summary>
        private static Thread TransactionThread;
        private static bool HasActiveTransaction { get { return CurrentTransaction != null; } }
        private static string DatabasePath;
        private static ReaderWriterLockSlim ReaderWriterLock;
        private const int LOCK_WAIT_TIME = 5;

        private static SqliteConnection Connection;

        private static Dictionary<Type, DBTableSchema> Tables;
        public static DBVersionControl VersionControl { get; private set; }

        /// <summary>
        /// False while InitializeNewDatabase runs and set true at its end, even when table
        /// registration threw and only part of Tables was filled.
        /// </summary>
        public static bool Ready { get; private set; }

        public static void InitializeNewDatabase(string path) 
        {
          Ready = false;
          DatabasePath = path;
          // An existing file is opened as is; only a missing one is created.
          if (!File.Exists(DatabasePath)) 
          {
              SqliteConnection.CreateFile(DatabasePath);
          }
          ConnectionString = "Data Source=" + DatabasePath + ";MultipleActiveResultSets=True;Version=3;";
          Connection = new SqliteConnection(ConnectionString);
          ReaderWriterLock = new ReaderWriterLockSlim();
          Tables = new Dictionary<Type, DBTableSchema>();
          RegisterTables();
          Ready = true;
        }
        /// <summary>
        /// Binds and adds DBVersionControl's schema ahead of the other tables, then creates
        /// VersionControl. Without the attribute, schema is null and BindToType throws, and
        /// RegisterTables catches that.
        /// </summary>
        private static void SetupVersionControl() 
        {
          Type type = typeof(DBVersionControl);
          DBTableSchema schema = (DBTableSchema)type.GetCustomAttribute(typeof(DBTableSchema));
          schema.BindToType(type);
          Tables.Add(type, schema);
          VersionControl = new DBVersionControl();
        }
        private static void RegisterTables()
        {
          Type[] types = Assembly.GetAssembly(typeof(Database)).GetTypes();
          // One try spans all registrations, so the first failure stops the rest; tables added
          // before it stay registered and the exception is only logged.
          try 
          {
            SetupVersionControl();
            foreach (Type type in types)
            {
              // With false, only an attribute declared on the type itself counts, not one
              // inherited from a base class.
              DBTableSchema schema = (DBTableSchema)type.GetCustomAttribute(typeof(DBTableSchema), false);
              // DBVersionControl is skipped because it is already in Tables, and Add would throw
              // on the duplicate key.
              if (schema != null && type != typeof(DBVersionControl)) 
              {
                schema.BindToType(type);
                Tables.Add(type, schema);
              }
            }
          }
          catch (Exception e) 
          {
            Logger.Information(e, "INFORMATION");
          }
        }

        /// <summary>
        /// Empties every table whose schema is not fixed inside one transaction. Only on success is
        /// AllTablesUpToDate set; otherwise the work is rolled back and the error logged.
        /// </summary>
        public static void EmptyNonFixedTables() 
        { 
          try 
          {
            BeginTransaction();
            foreach (var schema in Tables.Values) 
            {
              if (!schema.FixedSchema) 
              {
                schema.EmptyTable();
              }
            }
            CommitTransaction();
            DBTableSchema.AllTablesUpToDate = true;
          }
          catch (Exception e) 
          {
            RollbackTransaction();
            Logger.Information(e, "INFORMATION");
          }
        }

        /// <summary>
        /// Monitor taken by commands, queries and transaction calls alike; C# locks are reentrant,
        /// so ExecuteQuery can call CommitTransaction and BeginTransaction while holding it.
        /// </summary>
        private static object ReadLock = new object();

        public static DBTableSchema GetTableSchema(Type forType) {
            DBTableSchema returnValue;
            Tables.TryGetValue(forType, out returnValue);
            if (returnValue != null) 
            {
                return returnValue;
            }
            else 
            {
                throw new Exception("This type has not been registered as a table using the DBTableSchema attribute.");
            }
        }

        /// <summary>
        /// Transactions are begun and ended under the same lock as commands, so a command running
        /// on another thread never has the connection closed under it.
        /// </summary>
        public static SqliteTransaction BeginTransaction()
        {
            lock (ReadLock)
            {
                // A second call while a transaction is open returns the same one without nesting,
                // and TransactionThread stays the first caller.
                if (CurrentTransaction == null)
                {
                    OpenConnection();
                    CurrentTransaction = Connection.BeginTransaction();
                    TransactionThread = Thread.CurrentThread;
                }
                return CurrentTransaction;
            }
        }
        public static void CommitTransaction()
        {
            lock (ReadLock)
            {
                if (CurrentTransaction != null)
                {
                    CurrentTransaction.Commit();
                    CurrentTransaction = null;
                }
                CloseConnection();
            }
        }

        public static void RollbackTransaction()
        {
            lock (ReadLock)
            {
                if (CurrentTransaction != null)
                {
                    CurrentTransaction.Rollback();
                    CurrentTransaction = null;
                }
                CloseConnection();
            }
        }

        public static int ExecuteNonQuery(string Sql, SqliteParameter[] parameters = null)
        {
            try
            {
                // Takes the write lock first, then the monitor. The default ReaderWriterLockSlim
                // forbids recursion, so calling this while the same thread is still enumerating
                // ExecuteQuery throws LockRecursionException. That is why the finally releases
                // only a lock actually held.
                ReaderWriterLock.EnterWriteLock();
                lock (ReadLock) 
                {
                    using (Command = Connection.CreateCommand())
                    {
                        // Inside a transaction the connection is already open, so needToClose is
                        // false and it stays open for later statements.
                        bool needToClose = OpenConnection();
                        try 
                        {
                            Command.CommandText = Sql;

                            if (parameters != null) 
                            {
                                Command.Parameters.AddRange(parameters);
                            }
                            
                            return Command.ExecuteNonQuery();
                        }
                        finally 
                        {
                            if (needToClose) 
                            {
                                CloseConnection();
                            }
                        }
                    }
                }
            }
            finally 
            {
                if (ReaderWriterLock.IsWriteLockHeld) 
                {
                    ReaderWriterLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// An iterator: nothing runs until enumeration starts, and the enumerating thread holds the
        /// read lock and monitor until the loop ends or the enumerator is disposed. Every item is
        /// the same reader advanced one row, so read its columns before moving on.
        /// </summary>
        public static IEnumerable<SqliteDataReader> ExecuteQuery(string Sql, SqliteParameter[] parameters = null)
        {
            ReaderWriterLock.EnterReadLock();
            lock(ReadLock) 
            {

                bool hadTransaction = HasActiveTransaction && TransactionThread == Thread.CurrentThread;
                if (hadTransaction) 
                {
                    // A pending transaction of this thread is committed first, so the query sees
                    // those rows, but the writes can no longer be rolled back. Another thread's
                    // transaction is left to that thread.
                    CommitTransaction();
                }

                try 
                {
                    using (Command = Connection.CreateCommand()) 
                    {
                        // After the commit above the connection is closed, so this reopens it and
                        // needToClose is true.
                        bool needToClose = OpenConnection();
                        try 
                        {
                            Command.CommandText = Sql;
                           
                            if (parameters != null) 
                            {
                                Command.Parameters.AddRange(parameters);
                            }

                            using SqliteDataReader reader = Command.ExecuteReader();

                            while (reader.Read())
                            {
                                yield return reader;
                            }
                        }
                        finally 
                        {
                            if (needToClose) 
                            {
                                CloseConnection();
                            }
                        }
                    }
                }
                finally 
                {
                    // Starts a fresh transaction after the inner finally closed the connection, so
                    // the caller's later commit or rollback still has one to act on; it does not
                    // cover rows committed before the query.
                    if (hadTransaction) 
                    {
                        BeginTransaction();
                    }
                    if (ReaderWriterLock.IsReadLockHeld) 
                    {
                        ReaderWriterLock.ExitReadLock();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when it opened the connection, so callers close just what they opened.
        /// </summary>
        private static bool OpenConnection()
        {
            if (Connection.State != (System.Data.ConnectionState.Open))
            {
                Connection.Open();
                return true;
            }
            return false;
        }

        private static void CloseConnection()
        {
            if (Connection.State != System.Data.ConnectionState.Closed)
            {
                Connection.Close();
            }
        }
    }
}
