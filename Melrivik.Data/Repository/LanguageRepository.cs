/*
 * Synchronises the stored categories, sets and words with an incoming language, then saves the
 * language row itself. Update takes the shared lock and calls UpdateCategories, which handles the
 * three levels in turn. Unknown rows are inserted with all their children. Known rows are updated
 * only when the incoming Version is higher. Stored rows missing from the incoming data are deleted
 * along with their children. Any write whose affected-row count differs from the expected count
 * ends the walk with false, and the language row is then not written.
 */
using Melrivik.Data.Models.Entities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Data.Repository
{
    /// <summary>
    /// Relies on the base class for DbConnection and the locker object, and every write in this
    /// class runs while that lock is held.
    /// </summary>
    public class LanguageRepository : BaseRepository, ILanguageRepository
    {
        public LanguageRepository(SQLiteConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. The result is true only when
        /// every category step succeeded and InsertOrReplace reported exactly one row.
        /// </summary>
        public Task<bool> Update(LanguageEntity language)
        {
            try
            {
                lock (locker)
                {
                    // The language row, with its Version, is written once its categories are.
                    return Task.FromResult(UpdateCategories(language.Categories) && DbConnection.InsertOrReplace(language) == 1);
                }
            }
            catch (Exception)
            {
                // Any exception from the database calls is returned as false rather than thrown,
                // so callers only ever see the boolean.
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Returns false at the first write whose count does not match, and later categories are
        /// then not processed. An empty list returns true only after every stored category has been
        /// deleted, because none of them is matched.
        /// </summary>
        private bool UpdateCategories(List<CategoryEntity> categories)
        {
            // All stored categories are read once here, so the removal pass at the end checks this
            // snapshot and not rows inserted during the loop.
            var dbCategories = DbConnection.Table<CategoryEntity>().ToList();

            foreach (var category in categories)
            {
                var dbCategory = dbCategories.FirstOrDefault(x => x.Id == category.Id);

                if (dbCategory == null)
                {
                    if (DbConnection.Insert(category) != 1)
                    {
                        return false;
                    }

                    // The second argument runs the batch in a transaction. The returned count must
                    // equal the number of sets, so a category with no sets expects zero.
                    if (DbConnection.InsertAll(category.Sets, true) != category.Sets.Count())
                    {
                        return false;
                    }

                    // Words from every set are flattened into one batch. For example, two sets of
                    // 10 and 15 words must report 25 inserted rows.
                    if (DbConnection.InsertAll(category.Sets.SelectMany(x => x.Words), true) != category.Sets.SelectMany(x => x.Words).Count())
                    {
                        return false;
                    }
                }
                else
                {
                    // A known category is changed only when its stored Version is lower. With
                    // stored 3 and incoming 3, nothing beneath it is checked, even if its sets or
                    // words differ.
                    if (dbCategory.Version < category.Version)
                    {
                        dbCategory.Name = category.Name;
                        dbCategory.Image = category.Image;
                        dbCategory.Version = category.Version;
                        // SetsCount is copied as sent, while a set's WordsCount below is
                        // recomputed from its word list.
                        dbCategory.SetsCount = category.SetsCount;

                        if (DbConnection.Update(dbCategory) != 1)
                        {
                            return false;
                        }

                        // Only this category's stored sets are loaded, so the lookups and the
                        // removal pass stay within the category.
                        var dbSets = DbConnection.Table<SetEntity>().Where(x => x.CategoryId == category.Id).ToList();

                        foreach (var set in category.Sets)
                        {
                            var dbSet = dbSets.FirstOrDefault(x => x.Id == set.Id);

                            if (dbSet == null)
                            {
                                if (DbConnection.Insert(set) != 1)
                                {
                                    return false;
                                }

                                if (DbConnection.InsertAll(set.Words, true) != set.Words.Count())
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (dbSet.Version < set.Version)
                                {
                                    dbSet.Name = set.Name;
                                    // Counted from the incoming words, so a set arriving with 12
                                    // words stores 12.
                                    dbSet.WordsCount = set.Words.Count();
                                    dbSet.Version = set.Version;
                                    dbSet.CreatedDate = set.CreatedDate;
                                    dbSet.RequiredSubscription = set.RequiredSubscription;

                                    if (DbConnection.Update(dbSet) != 1)
                                    {
                                        return false;
                                    }

                                    var dbWords = DbConnection.Table<WordEntity>().Where(x => x.SetId == set.Id).ToList();

                                    foreach (var word in set.Words)
                                    {
                                        var dbWord = dbWords.FirstOrDefault(x => x.Id == word.Id);

                                        if (dbWord == null)
                                        {
                                            if (DbConnection.Insert(word) != 1)
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (dbWord.Version < word.Version)
                                            {
                                                dbWord.EnglishValue = word.EnglishValue;
                                                dbWord.PolishValue = word.PolishValue;
                                                dbWord.Version = word.Version;

                                                if (DbConnection.Update(dbWord) != 1)
                                                {
                                                    return false;
                                                }
                                            }
                                        }
                                    }

                                    // Stored words whose Id no longer appears in the incoming set
                                    // are deleted after the inserts and updates above.
                                    foreach (var dbWord in dbWords.Where(x => !set.Words.Any(y => y.Id == x.Id)))
                                    {
                                        if (DbConnection.Delete(dbWord) != 1)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }

                        // Each set dropped from the category is deleted first, and then its words
                        // are queried by SetId and removed one by one.
                        foreach (var dbSet in dbSets.Where(x => !category.Sets.Any(y => y.Id == x.Id)))
                        {
                            if (DbConnection.Delete(dbSet) != 1)
                            {
                                return false;
                            }

                            foreach (var dbWord in DbConnection.Table<WordEntity>().Where(x => x.SetId == dbSet.Id).ToList())
                            {
                                if (DbConnection.Delete(dbWord) != 1)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            // Categories absent from the incoming list are removed children first: each set's
            // words, then the set, then the category.
            foreach (var dbCategory in dbCategories.Where(x => !categories.Any(y => y.Id.Equals(x.Id))))
            {
                var dbSets = DbConnection.Table<SetEntity>().Where(x => x.CategoryId == dbCategory.Id).ToList();

                foreach (var dbSet in dbSets)
                {
                    foreach (var dbWord in DbConnection.Table<WordEntity>().Where(x => x.SetId == dbSet.Id).ToList())
                    {
                        if (DbConnection.Delete(dbWord) != 1)
                        {
                            return false;
                        }
                    }

                    if (DbConnection.Delete(dbSet) != 1)
                    {
                        return false;
                    }
                }

                if (DbConnection.Delete(dbCategory) != 1)
                {
                    return false;
                }
            }

            // Reached only when every insert, update and delete matched its expected row count.
            return true;
        }
    }
}
