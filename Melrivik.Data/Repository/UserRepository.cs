/*
 * Reads, inserts and updates user rows on the shared SQLite connection. Each call runs inside
 * lock(locker) and returns a completed Task, with exceptions turned into null or false.
 */
using Melrivik.Data.Models.Entities;
using SQLite;
using System;
using System.Threading.Tasks;

namespace Melrivik.Data.Repository
{
    public class UserRepository : BaseRepository, IUserRepository
    {
        public UserRepository(SQLiteConnection connection) : base(connection)
        {
        }

        public Task<UserEntity> Get(Guid id)
        {
            try
            {
                lock (locker)
                {
                    // Null when no user has this id or when the query throws.
                    return Task.FromResult(DbConnection.Table<UserEntity>().FirstOrDefault(x => x.Id == id));
                }
            }
            catch
            {
                return Task.FromResult<UserEntity>(null);
            }
        }

        public Task<bool> Add(UserEntity user)
        {
            try
            {
                lock (locker)
                {
                    // A constraint error from the insert is thrown and caught, so it also yields
                    // false.
                    if (DbConnection.Insert(user) != 1)
                    {
                        return Task.FromResult(false);
                    }

                    return Task.FromResult(true);
                }
            }
            catch
            {
                return Task.FromResult(false);
            }
        }

        public Task<bool> Update(UserEntity user)
        {
            try
            {
                lock (locker)
                {
                    // Update matches by primary key. When no stored user has that key it changes 0
                    // rows and the method returns false.
                    if (DbConnection.Update(user) != 1)
                    {
                        return Task.FromResult(false);
                    }

                    return Task.FromResult(true);
                }
            }
            catch
            {
                return Task.FromResult(false);
            }
        }
    }
}
