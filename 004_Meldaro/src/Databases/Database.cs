/*
 * Wraps one sqlite-net connection behind insert, update, delete, version and transaction calls for
 * subclasses such as ConfigDatabase. Connection stays null until a subclass calls
 * CreateIfNotExistAndConnect, so every other member throws NullReferenceException if it is used
 * first.
 */
using SQLite;
using System.Collections;
using System.Collections.Generic;

namespace Meldaro.Databases
{
    public abstract class Database
    {
        protected SQLiteConnection Connection;
        protected readonly string Path;
        protected readonly string Key;

        protected Database(string path, string key)
        {
            Path = path;
            Key = key;
        }

        #region MainMethods

        public SQLiteConnection GetConnection()
        {
            return Connection;
        }

        /// <summary>
        /// Returns sqlite-net's count of rows added, and writes an AutoIncrement primary key back
        /// into data.
        /// </summary>
        public int Insert<T>(T data)
        {
            return Connection.Insert(data);
        }

        public void InsertAll(IEnumerable data)
        {
            Connection.InsertAll(data);
        }

        /// <summary>
        /// sqlite-net finds the row by its primary key, so types without one can't be passed here
        /// or to Delete.
        /// </summary>
        public void Update<T>(T data)
        {
            Connection.Update(data);
        }

        public void Delete<T>(T data)
        {
            Connection.Delete(data);
        }

        public void DeleteAll<T>()
        {
            Connection.DeleteAll<T>();
        }

        public void SetVersion(int version)
        {
            Connection.Execute($"PRAGMA user_version = {version}");
        }

        public int GetVersion()
        {
            // A file whose version was never set reads 0.
            return Connection.ExecuteScalar<int>("PRAGMA user_version;");
        }

        #endregion
        protected void CreateIfNotExistAndConnect()
        {
            // Passing false stores DateTime values as text rather than as ticks.
            Connection = new SQLiteConnection(new SQLiteConnectionString(Path, false, "DATABASE_KEY_PLACEHOLDER"));
            // Runs a query at once, so a file that can't be opened or read fails here rather than
            // on its first real use.
            Connection.ExecuteScalar<string>("SELECT sqlite_version()");
        }

        /// <summary>
        /// Pair each call with Commit or Rollback; sqlite-net rejects a second BeginTransaction
        /// while one is still open.
        /// </summary>
        public void BeginTransaction()
        {
            Connection.BeginTransaction();
        }

        public void Commit()
        {
            Connection.Commit();
        }

        public void Rollback()
        {
            Connection.Rollback();
        }

    }

}
