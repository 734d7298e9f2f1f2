/*
 * Stores per-user favourites, each pairing a user id with an item id, under the same static lock
 * and error handling as the other repositories. Lookups and deletions match on both item and user.
 * UpdateAll makes a user's stored rows match a given list, comparing by favourite Id.
 */
using System;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using System.Collections.Generic;

namespace Melrivik.Data.Repository
{
	public class FavoriteRepository : BaseRepository, IFavoriteRepository
	{
		public FavoriteRepository(SQLiteConnection connection) : base(connection)
		{
		}
		
		public Task<List<FavoriteEntity>> GetAll(Guid userId)
		{
			try
			{
				lock (locker)
				{
					return Task.FromResult(DbConnection.Table<FavoriteEntity>().Where(x => x.UserId == userId).ToList());
				}
			}
			catch
			{
                return Task.FromResult<List<FavoriteEntity>>(null);
			}
		}

		public Task<bool> Add(FavoriteEntity favoriteEntity)
		{
			try
			{
				lock (locker)
				{
					return Task.FromResult(DbConnection.Insert(favoriteEntity) == 1);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

        /// <summary>
        /// Compares by Id only: stored rows missing from the list are deleted, listed rows not yet
        /// stored are inserted, and rows in both stay unchanged. For example, stored {A, B} and
        /// given {B, C} deletes A, inserts C and leaves B. Listed rows are inserted as they are,
        /// without checking their UserId.
        /// </summary>
        public Task<bool> UpdateAll(List<FavoriteEntity> favorites, Guid userId)
		{
			try
			{
				lock (locker)
				{
                    var allFavorites = DbConnection.Table<FavoriteEntity>().Where(x => x.UserId == userId).ToList();

                    var favoritesToDelete = allFavorites.Where(x => !favorites.Any(y => y.Id == x.Id));
                    var favoritesToAdd = favorites.Where(x => !allFavorites.Any(y => y.Id == x.Id));

                    foreach (var favorite in favoritesToDelete)
                    {
                        if (DbConnection.Delete(favorite) != 1) return Task.FromResult(false);
                    }

                    foreach (var favorite in favoritesToAdd)
                    {
                        if (DbConnection.Insert(favorite) != 1) return Task.FromResult(false);
                    }

                    return Task.FromResult(true);
				}
			}
			catch
			{
                return Task.FromResult(false);
			}
		}

		public Task<bool> Delete(Guid itemId, Guid userId)
		{
			try
			{
				lock (locker)
				{
					// Only the first matching row is removed, and no match returns false.
					FavoriteEntity favorite = DbConnection.Table<FavoriteEntity>().FirstOrDefault(x => x.ItemId == itemId && x.UserId == userId);

					return favorite != null ? Task.FromResult(DbConnection.Delete(favorite) == 1) : Task.FromResult(false);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}
		
		public Task<bool> IsFavorite(Guid itemId, Guid userId)
		{
			try
			{
				lock (locker)
				{
					// A failed query also gives false, the same as no match.
					return Task.FromResult(DbConnection.Table<FavoriteEntity>().Any(x => x.ItemId == itemId && x.UserId == userId));
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}
	}
}
