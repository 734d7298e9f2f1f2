/*
 * Manages per-user folders and, on deletion, the sets filed in them along with those sets' words
 * and favourites. It shares the static lock, completed-task returns and catch-all error handling
 * of the other repositories. It also offers the same Id-based UpdateAll synchronisation as
 * FavoriteRepository.
 */
using System;
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using System.Collections.Generic;

namespace Melrivik.Data.Repository
{
	public class FolderRepository : BaseRepository, IFolderRepository
	{
		public FolderRepository(SQLiteConnection connection) : base(connection)
		{
		}

		/// <summary>
		/// With includeSets, each folder gets its sets through a separate query on FolderId, so
		/// there is one query per folder.
		/// </summary>
		public Task<List<FolderEntity>> GetAll(Guid userId, bool includeSets = false)
		{
			try
			{
				lock (locker)
				{
                    var folders = DbConnection.Table<FolderEntity>().Where(x => x.UserId == userId).ToList();

                    if (includeSets)
                    {
                        foreach (var folder in folders)
                        {
                            folder.Sets = DbConnection.Table<SetEntity>().Where(x => x.FolderId == folder.Id).ToList();
                        }
                    }

                    return Task.FromResult(folders);
				}
			}
			catch
			{
                return Task.FromResult<List<FolderEntity>>(null);
			}
		}

		
		public Task<bool> Add(FolderEntity folder)
		{
			try
			{
				lock (locker)
				{
                    if (DbConnection.Insert(folder) != 1) return Task.FromResult(false);

                    return Task.FromResult(true);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

		public Task<bool> Update(FolderEntity folder)
		{
			try
			{
				lock (locker)
				{
                    if (DbConnection.Update(folder) != 1) return Task.FromResult(false);

                    return Task.FromResult(true);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

		/// <summary>
		/// Deletes the user's stored folders that are absent from the list by Id, and inserts
		/// listed folders that are not yet stored. Folders present in both are not updated.
		/// </summary>
		public Task<bool> UpdateAll(List<FolderEntity> folders, Guid userId)
		{
			try
			{
				lock (locker)
				{
                    var allFolders = DbConnection.Table<FolderEntity>().Where(x => x.UserId == userId).ToList();

                    var foldersToDelete = allFolders.Where(x => !folders.Any(y => y.Id == x.Id));
                    var foldersToAdd = folders.Where(x => !allFolders.Any(y => y.Id == x.Id));

                    foreach (var folder in foldersToDelete)
                    {
						if (DbConnection.Delete(folder) != 1) return Task.FromResult(false);
                    }

                    foreach (var folder in foldersToAdd)
                    {
                        if (DbConnection.Insert(folder) != 1) return Task.FromResult(false);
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
                    // The folder is found by Id alone; userId only narrows which favourites are
                    // removed below.
                    FolderEntity folder = DbConnection.Table<FolderEntity>().FirstOrDefault(x => x.Id == id);

                    if (DbConnection.Delete(folder) != 1) return Task.FromResult(false);

                    // The sets are captured here, before they are deleted, and this list is reused
                    // afterwards to find their words and favourites. Sets with no FolderId never
                    // match.
                    List<SetEntity> setsToDelete = DbConnection.Table<SetEntity>().ToList().Where(x => x.FolderId.HasValue && x.FolderId.Value == id).ToList();
                    for (int i = 0; i < setsToDelete.Count; i++)
                    {
                        if (DbConnection.Delete(setsToDelete[i]) != 1) return Task.FromResult(false);
                    }

                    // Words are matched against the deleted sets in memory after the whole table
                    // is loaded. Each delete must affect exactly one row, or the method stops with
                    // false and the earlier deletions stay done.
                    List<WordEntity> wordsToDelete = DbConnection.Table<WordEntity>().ToList().Where(x => setsToDelete.Any(y => y.Id == x.SetId)).ToList();
                    for (int i = 0; i < wordsToDelete.Count; i++)
                    {
                        if (DbConnection.Delete(wordsToDelete[i]) != 1) return Task.FromResult(false);
                    }

                    // Only this user's favourites on the removed sets are deleted. Unlike category
                    // deletion, other users' favourites on those sets stay.
                    List<FavoriteEntity> favoritesToDelete = DbConnection.Table<FavoriteEntity>().ToList().Where(x => setsToDelete.Any(y => y.Id == x.ItemId) && x.UserId == userId).ToList();
                    for (int i = 0; i < favoritesToDelete.Count; i++)
                    {
                        if (DbConnection.Delete(favoritesToDelete[i]) != 1) return Task.FromResult(false);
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
