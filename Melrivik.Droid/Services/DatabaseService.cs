/*
 * Gives the app one lazily opened SQLite connection to a database file in the Personal folder;
 * after the first read, every read of Connection returns the same object.
 */
using System;
using Melrivik.Core.Services.Interfaces;
using SQLite;

namespace Melrivik.Droid.Services
{
    public class DatabaseService : IDatabaseService
    {
        private SQLiteConnection _connection;
        private readonly object _locker = new object();
        public SQLiteConnection Connection => GetConnection();

        private SQLiteConnection GetConnection()
        {
            // Locked, so two threads calling at the same time share the one connection.
            lock (_locker)
            {
                if (_connection != null)
                {
                    return _connection;
                }

                // On Android, Personal maps to the app's private files directory.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"melrivik_database.sqlite");
                _connection = new SQLiteConnection(path);
                return _connection;
            }
        }
    }
}
