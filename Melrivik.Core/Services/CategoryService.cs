/*
 * Thin facade over the category, set, folder and favorite repositories that scopes user-owned
 * reads and deletes to the current user's id from the user service. Each method forwards to one
 * repository call and returns its result unchanged. Favorites are the exception, joining two
 * repository reads and filtering the result in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Repository;

namespace Melrivik.Core.Services
{
    public class CategoryService : BaseWebService, ICategoryService
    {
        private readonly IFirebaseAnalyticsService _analyticsService;
        private readonly IUserService _userService;
        private readonly ICategoryRepository _categoryRepository;
        private readonly ISetRepository _setRepository;
        private readonly IFavoriteRepository _favoriteRepository;
        private readonly IFolderRepository _folderRepository;

        public CategoryService()
        {
            // All dependencies are pulled from the MvvmCross container when the service is built,
            // so every one of them must already be registered.
            _analyticsService = MvvmCross.Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
            _userService = MvvmCross.Mvx.IoCProvider.Resolve<IUserService>();
            _categoryRepository = MvvmCross.Mvx.IoCProvider.Resolve<ICategoryRepository>();
            _setRepository = MvvmCross.Mvx.IoCProvider.Resolve<ISetRepository>();
            _favoriteRepository = MvvmCross.Mvx.IoCProvider.Resolve<IFavoriteRepository>();
            _folderRepository = MvvmCross.Mvx.IoCProvider.Resolve<IFolderRepository>();
        }

        public async Task<IEnumerable<CategoryEntity>> GetWordCategories()
        {
            return await _categoryRepository.GetAll();
        }

        public async Task<IEnumerable<SetEntity>> GetCategorySets(Guid categoryId)
        {
            return await _setRepository.GetAllById(categoryId);
        }
        
        public async Task<List<SetEntity>> GetUserSets(bool withoutFolders = false)
        {
            return await _setRepository.GetAll(_userService.UserId, withoutFolders);
        }
        
        public async Task<List<SetEntity>> GetUserSetsByFolderId(Guid id)
        {
            return await _setRepository.GetAllByFolderId(id);
        }

        public async Task<List<FolderEntity>> GetFolders(bool includeSets = false)
        {
            return await _folderRepository.GetAll(_userService.UserId, includeSets);
        }

        public async Task<IEnumerable<SetEntity>> GetFavoriteSets()
        {
            // Favorites for the current user supply ItemIds, which are then used to fetch sets;
            // with ItemIds [A, B] and fetched sets [A, C], the filter below returns only [A].
            var favorites = await _favoriteRepository.GetAll(_userService.UserId);

            var favoriteIds = favorites.Select(x => x.ItemId).ToList();

            var sets = (await _setRepository.GetAll(favoriteIds)).ToList();

            // The Where is deferred and reruns on each enumeration over the already materialized
            // list; with no favorites the id list is empty and nothing is returned.
            return sets.Where(x => favoriteIds.Any(y => x.Id == y));
        }

        public async Task<bool> AddSet(SetEntity set)
        {
            // Set add and update pass true as a second repository argument, which the folder
            // counterparts do not.
            return await _setRepository.Add(set, true);
        }

        public async Task<bool> UpdateSet(SetEntity set)
        {
            return await _setRepository.Update(set, true);
        }

        public async Task<bool> DeleteSet(Guid id)
        {
            // Deletes pass the current user id along with the target id, while updates send the
            // entity alone.
            return await _setRepository.Delete(id, _userService.UserId);
        }

        public async Task<bool> AddFolder(FolderEntity folder)
        {
            return await _folderRepository.Add(folder);
        }

        public async Task<bool> DeleteFolder(Guid id)
        {
            return await _folderRepository.Delete(id, _userService.UserId);
        }

        public async Task<bool> UpdateFolder(FolderEntity folder)
        {
            return await _folderRepository.Update(folder);
        }
    }
}
