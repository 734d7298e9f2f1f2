/*
 * Holds the SQLite connection passed to each repository and one static lock object shared by every
 * subclass.
 */
using SQLite;

namespace Melrivik.Data.Repository
{
    public class BaseRepository
    {
        protected SQLiteConnection DbConnection { get; set; }
        protected static object locker = new object();

        public BaseRepository(SQLiteConnection connection)
        {
            DbConnection = connection;
        }
    }
}
