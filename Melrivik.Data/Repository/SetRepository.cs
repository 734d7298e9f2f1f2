/*
 * Reads and writes set rows and their word rows on a shared SQLite connection. Every method runs
 * its work inside lock(locker) and returns an already completed Task, so callers awaiting it still
 * wait for the whole database call. Errors are caught and reported as null for reads and false for
 * writes. Writes that touch several rows return false at the first step whose affected-row count
 * is off, without undoing the steps already done.
 */
using Melrivik.Data.Models.Entities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Repository
{
    public class SetRepository : BaseRepository, ISetRepository
    {
        public SetRepository(SQLiteConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// FirstOrDefault with a predicate yields null when no set has this id, the same value an
        /// exception produces.
        /// </summary>
        public Task<SetEntity> Get(Guid id)
        {
            try
            {
                lock (locker)
                {
                    return Task.FromResult(DbConnection.Table<SetEntity>().FirstOrDefault(x => x.Id == id));
                }
            }
            catch
            {
                return Task.FromResult<SetEntity>(null);
            }
        }

        /// <summary>
        /// The returned TableQuery is deferred: its SQL runs when the caller enumerates it, after
        /// the lock is released and outside this try, so errors at that point reach the caller.
        /// Only Application sets of the category match, ordered by Name.
        /// </summary>
        public Task<TableQuery<SetEntity>> GetAllById(Guid categoryId)
        {
            try
            {
                lock (locker)
                {
                    return Task.FromResult(DbConnection.Table<SetEntity>().OrderBy(x => x.Name)
                        .Where(x => x.CategoryId == categoryId && x.Type == SetType.Application));
                }
            }
            catch
            {
                return Task.FromResult<TableQuery<SetEntity>>(null);
            }
        }

        /// <summary>
        /// Also deferred; when the query runs, the Contains call becomes an SQL IN test over ids.
        /// </summary>
        public Task<TableQuery<SetEntity>> GetAll(List<Guid> ids)
        {
            try
            {
                lock (locker)
                {
                    return Task.FromResult(DbConnection.Table<SetEntity>().OrderBy(x => x.Name)
                        .Where(x => ids.Contains(x.Id)));
                }
            }
            catch
            {
                return Task.FromResult<TableQuery<SetEntity>>(null);
            }
        }

        public Task<List<SetEntity>> GetAll(Guid userId, bool withoutFolders = false)
        {
            try
            {
                lock (locker)
                {
                    // The whole Set table is loaded first and then filtered in memory, keeping
                    // only User sets owned by userId, sorted by Name.
                    var sets = DbConnection.Table<SetEntity>().ToList()
                        .Where(x => x.UserId == userId && x.Type == SetType.User).OrderBy(x => x.Name).ToList();
                    // withoutFolders keeps only sets whose FolderId is null, that is, sets not
                    // placed in a folder.
                    if (withoutFolders)
                    {
                        sets = sets.Where(x => !x.FolderId.HasValue).ToList();
                    }

                    // Each set reloads the full Word table and keeps only its own words, so three
                    // sets mean three full reads. The loaded list replaces whatever Words the
                    // entity held.
                    for (int i = 0; i < sets.Count(); i++)
                    {
                        sets[i].Words = DbConnection.Table<WordEntity>().ToList().Where(x => x.SetId == sets[i].Id)
                            .ToList();
                    }

                    return Task.FromResult(sets);
                }
            }
            catch
            {
                return Task.FromResult<List<SetEntity>>(null);
            }
        }

        public Task<List<SetEntity>> GetAllByFolderId(Guid id)
        {
            try
            {
                lock (locker)
                {
                    // A set with a null FolderId never equals id, so only User sets inside this
                    // folder come back, each filled with its words as in GetAll.
                    var sets = DbConnection.Table<SetEntity>().ToList()
                        .Where(x => x.FolderId == id && x.Type == SetType.User).OrderBy(x => x.Name).ToList();

                    for (int i = 0; i < sets.Count(); i++)
                    {
                        sets[i].Words = DbConnection.Table<WordEntity>().ToList().Where(x => x.SetId == sets[i].Id)
                            .ToList();
                    }

                    return Task.FromResult(sets);
                }
            }
            catch
            {
                return Task.FromResult<List<SetEntity>>(null);
            }
        }

        public Task<bool> Add(SetEntity set, bool includeWords = false)
        {
            try
            {
                lock (locker)
                {
                    // Insert returns the number of rows written; anything but 1 counts as failure.
                    if (DbConnection.Insert(set) != 1)
                    {
                        return Task.FromResult(false);
                    }

                    // With includeWords the word rows are written after the set row, and the
                    // result is true only if every word in set.Words was inserted.
                    if (includeWords && DbConnection.InsertAll(set.Words) != set.Words.Count)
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

        public Task<bool> Update(SetEntity set, bool updateWords = false)
        {
            try
            {
                lock (locker)
                {
                    // Update matches by primary key, so 0 rows means the set is not stored, and
                    // the words are then left untouched.
                    if (DbConnection.Update(set) != 1)
                    {
                        return Task.FromResult(false);
                    }

                    if (updateWords)
                    {
                        // Syncs the stored words with set.Words by id. For example, stored A, B, C
                        // and set.Words B, C, D deletes A, updates B and C, and inserts D.
                        var words = DbConnection.Table<WordEntity>().Where(x => x.SetId == set.Id).ToList();

                        foreach (var word in words.Where(x => !set.Words.Any(y => y.Id == x.Id)).ToList())
                        {
                            if (DbConnection.Delete(word) != 1)
                            {
                                return Task.FromResult(false);
                            }
                        }

                        var newWords = new List<WordEntity>();
                        var existWords = new List<WordEntity>();

                        foreach (var word in set.Words)
                        {
                            if (words.FirstOrDefault(x => x.Id == word.Id) == null)
                            {
                                newWords.Add(word);
                            }
                            else
                            {
                                existWords.Add(word);
                            }
                        }

                        // && binds tighter than ||, so each list is written only when it is
                        // non-empty. A failed update returns before the insert runs.
                        if (existWords.Count > 0 &&
                            DbConnection.UpdateAll(existWords, true) != existWords.Count ||
                            newWords.Count > 0 &&
                            DbConnection.InsertAll(newWords, true) != newWords.Count)
                        {
                            return Task.FromResult(false);
                        }
                    }

                    return Task.FromResult(true);
                }
            }
            catch
            {
                return Task.FromResult(false);
            }
        }

        public Task<bool> UpdateAll(List<SetEntity> sets, Guid userId)
        {
            try
            {
                lock (locker)
                {
                    // This list is built before any delete, so the deletes below do not change the
                    // list the two filters compare against.
                    var allsets = DbConnection.Table<SetEntity>()
                        .Where(x => x.UserId == userId && x.Type == SetType.User)
                        .ToList();

                    // Sets stored for the user but absent from sets are removed, and sets in sets
                    // with no stored row are inserted. Sets present on both sides are left as
                    // stored.
                    var setsToDelete = allsets.Where(x => !sets.Any(y => y.Id == x.Id));
                    var setsToAdd = sets.Where(x => !allsets.Any(y => y.Id == x.Id));

                    foreach (var set in setsToDelete)
                    {
                        // A set's words are deleted before the set row. Any delete count other
                        // than 1 stops the whole method with false.
                        foreach (var word in DbConnection.Table<WordEntity>()
                            .Where(x => x.SetId == set.Id).ToList())
                        {
                            if (DbConnection.Delete(word) != 1)
                            {
                                return Task.FromResult(false);
                            }
                        }

                        if (DbConnection.Delete(set) != 1)
                        {
                            return Task.FromResult(false);
                        }
                    }

                    foreach (var set in setsToAdd)
                    {
                        // On insert the words are written before their set row.
                        foreach (var word in set.Words)
                        {
                            if (DbConnection.Insert(word) != 1)
                            {
                                return Task.FromResult(false);
                            }
                        }

                        if (DbConnection.Insert(set) != 1)
                        {
                            return Task.FromResult(false);
                        }
                    }

                    return Task.FromResult(true);
                }
            }
            catch
            {
                return Task.FromResult(false);
            }
        }

        public Task<bool> Delete(Guid id, Guid userId)
        {
            try
            {
                lock (locker)
                {
                    // The lookup checks only the id and the User type; userId is used further down
                    // just to find the matching favorite.
                    var set = DbConnection.Table<SetEntity>()
                        .FirstOrDefault(x => x.Id == id && x.Type == SetType.User);
                    // Nothing is deleted for a set that is not the user's or no longer exists.
                    if (set == null)
                    {
                        return Task.FromResult(false);
                    }

                    var words = DbConnection.Table<WordEntity>().Where(x => x.SetId == id).ToList();

                    for (int j = 0; j < words.Count; j++)
                    {
                        if (DbConnection.Delete(words[j]) != 1)
                        {
                            return Task.FromResult(false);
                        }
                    }

                    // A favorite of this set by userId is removed if present. Its delete count is
                    // not checked, so only the word deletes and the final set delete decide the
                    // result.
                    var favorite = DbConnection.Table<FavoriteEntity>()
                       .FirstOrDefault(x => x.ItemId == id && x.UserId == userId);

                    if (favorite != null)
                    {
                        DbConnection.Delete(favorite);
                    }

                    return Task.FromResult(DbConnection.Delete(set) == 1);
                }
            }
            catch
            {
                return Task.FromResult(false);
            }
        }
    }
}
