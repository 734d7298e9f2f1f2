using System;
using Melrivik.Core.Services.Interfaces;
using SQLite;

namespace Melrivik.Droid.Services
{
    /// <summary>
    /// Opens the SQLite file lazily and then reuses one connection for the process.
    /// </summary>
    public class DatabaseService : IDatabaseService
    {
        private SQLiteConnection _connection;
        public SQLiteConnection Connection => GetConnection();

        private SQLiteConnection GetConnection()
        {
            // The check is not locked, so two threads calling at the same time can each open a
            // connection.
            if (_connection != null)
            {
                return _connection;
            }

            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"melrivik_database.sqlite");
            _connection = new SQLiteConnection(path);
            return _connection;
        }
    }
}
