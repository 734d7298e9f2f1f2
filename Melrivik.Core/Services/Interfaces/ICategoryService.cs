/*
 * Declares the asynchronous contract for reading and changing word categories, sets and folders
 * held as data entities; lookups return collections, while each add, update and delete reports its
 * outcome as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services.Interfaces
{
    public interface ICategoryService
    {
        Task<IEnumerable<CategoryEntity>> GetWordCategories();

        Task<IEnumerable<SetEntity>> GetCategorySets(Guid categoryId);

        /// <summary>
        /// The optional flag defaults to false when omitted.
        /// </summary>
        Task<List<SetEntity>> GetUserSets(bool withoutFolders = false);

        Task<List<SetEntity>> GetUserSetsByFolderId(Guid id);

        Task<List<FolderEntity>> GetFolders(bool includeSets = false);

        Task<IEnumerable<SetEntity>> GetFavoriteSets();

        Task<bool> AddSet(SetEntity set);

        Task<bool> UpdateSet(SetEntity set);

        Task<bool> DeleteSet(Guid id);

        Task<bool> AddFolder(FolderEntity folder);

        Task<bool> DeleteFolder(Guid id);

        Task<bool> UpdateFolder(FolderEntity folder);
    }
}
