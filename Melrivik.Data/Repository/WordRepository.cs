/*
 * Reads and inserts word rows on the shared SQLite connection under lock(locker). Results are
 * wrapped in completed Tasks, and exceptions become null or false.
 */
using Melrivik.Data.Models.Entities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Data.Repository
{
    public class WordRepository : BaseRepository, IWordRepository
    {
        public WordRepository(SQLiteConnection connection) : base(connection)
        {
        }

        public Task<List<WordEntity>> GetAll()
        {
            try
            {
                lock (locker)
                {
                    var words = new List<WordEntity>();

                    // Words are collected set by set, with one query per stored set. Words whose
                    // SetId matches no stored set are left out, and the list comes out grouped in
                    // set order.
                    foreach (var set in DbConnection.Table<SetEntity>().ToList())
                    {
                        words.AddRange(DbConnection.Table<WordEntity>().Where(x => x.SetId == set.Id));
                    }

                    return Task.FromResult(words);
                }
            }
            catch
            {
                return Task.FromResult<List<WordEntity>>(null);
            }
        }

        public Task<List<WordEntity>> GetAllById(Guid setId)
        {
            try
            {
                lock (locker)
                {
                    // ToList runs the query inside the lock, unlike the deferred queries
                    // SetRepository returns.
                    return Task.FromResult(DbConnection.Table<WordEntity>().Where(x => x.SetId == setId).ToList());
                }
            }
            catch
            {
                return Task.FromResult<List<WordEntity>>(null);
            }
        }

        public Task<bool> Add(List<WordEntity> words)
        {
            try
            {
                lock (locker)
                {
                    // True only when every word was inserted; an empty list inserts 0 of 0 and
                    // counts as success.
                    return Task.FromResult(DbConnection.InsertAll(words) == words.Count);
                }
            }
            catch
            {
                return Task.FromResult(false);
            }
        }
    }
}
