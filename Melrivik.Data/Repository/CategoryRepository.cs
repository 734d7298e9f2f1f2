/*
 * Reads and writes category rows through the shared SQLite connection, optionally together with
 * their sets and the words of those sets. Every method takes the static lock from BaseRepository,
 * so its work is serialized with every other repository that uses that lock. Each method returns
 * an already completed task because the work runs synchronously on the caller's thread. Exceptions
 * are swallowed: lookups then yield null and writes yield false.
 */
using System;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using System.Collections.Generic;

namespace Melrivik.Data.Repository
{
	public class CategoryRepository : BaseRepository, ICategoryRepository
	{
		public CategoryRepository(SQLiteConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// A missing id gives null. With includeSets, that null then throws on Sets, and the catch
		/// also turns this into null. Words are found by loading every WordEntity row and filtering
		/// them in memory, once for each set.
		/// </summary>
		public Task<CategoryEntity> GetById(Guid categoryId, bool includeSets = false)
		{
			try
			{
				lock (locker)
				{
					CategoryEntity categoryEntity = DbConnection.Table<CategoryEntity>().FirstOrDefault(x => x.Id == categoryId);

                    if (includeSets)
                    {
                        categoryEntity.Sets = DbConnection.Table<SetEntity>().Where(x => x.CategoryId == categoryId).ToList();
                        for (int i = 0; i < categoryEntity.Sets.Count; i++)
                        {
                            categoryEntity.Sets[i].Words = DbConnection.Table<WordEntity>().ToList().Where(x => x.SetId == categoryEntity.Sets[i].Id).ToList();
                        }
                    }
                    
					return Task.FromResult(categoryEntity);
				}
			}
			catch
			{
                return Task.FromResult<CategoryEntity>(null);
			}
		}

		/// <summary>
		/// The ordered query is deferred, so rows are read only when the caller enumerates it,
		/// after the lock has been released.
		/// </summary>
		public Task<TableQuery<CategoryEntity>> GetAll()
		{
			try
			{
				lock (locker)
				{
                    return Task.FromResult(DbConnection.Table<CategoryEntity>().OrderBy(x => x.Name));
				}
			}
			catch
			{
                return Task.FromResult<TableQuery<CategoryEntity>>(null);
			}
		}

		public Task<bool> Add(CategoryEntity category)
		{
			try
			{
				lock (locker)
				{
                    return Task.FromResult(DbConnection.Insert(category) == 1);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

        /// <summary>
        /// Inserts the categories, then their sets, then those sets' words, and each step requires
        /// the inserted count to equal the list size. A false from a later step leaves the rows
        /// from earlier steps in place. With includeSets, every category needs a non-null Sets and
        /// every set a non-null Words, or SelectMany throws and the result is false.
        /// </summary>
        public Task<bool> Add(List<CategoryEntity> categories, bool includeSets = false)
		{
			try
			{
				lock (locker)
				{
                    if (DbConnection.InsertAll(categories) != categories.Count) return Task.FromResult(false);

                    if (includeSets)
                    {
                        List<SetEntity> sets = categories.SelectMany(x => x.Sets).ToList();
                        if (DbConnection.InsertAll(sets) != sets.Count) return Task.FromResult(false);

                        List<WordEntity> words = sets.SelectMany(x => x.Words).ToList();
                        if (DbConnection.InsertAll(words) != words.Count) return Task.FromResult(false);
                    }

                    return Task.FromResult(true);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

		public Task<bool> Update(CategoryEntity category)
		{
			try
			{
				lock (locker)
				{
                    return Task.FromResult(DbConnection.Update(category) == 1);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

		public Task<bool> Delete(Guid categoryId)
		{
			try
			{
				lock (locker)
				{
                    List<SetEntity> setsToRemove = DbConnection.Table<SetEntity>().Where(x => x.CategoryId == categoryId).ToList();

                    for (int i = 0; i < setsToRemove.Count; i++)
                    {
                        // A set with no words deletes zero rows here, which is no failure.
                        DbConnection.Execute("DELETE FROM WordEntity WHERE SetId = ?;", setsToRemove[i].Id);
                        if (DbConnection.Execute("DELETE FROM SetEntity WHERE Id = ?;", setsToRemove[i].Id) == 0) return Task.FromResult(false);

                        // Every favourite pointing at the set is removed, whichever user it belongs to.
                        DbConnection.Execute("DELETE FROM FavoriteEntity WHERE ItemId = ?;", setsToRemove[i].Id);
                    }

                    // Removes the category by primary key. A category with no sets reaches this
                    // line directly.
                    return Task.FromResult(DbConnection.Delete<CategoryEntity>(categoryId) == 1);
				}
			}
			catch
			{
                return Task.FromResult(false);
			}
		}
	}
}
