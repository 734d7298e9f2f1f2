/*
 * Favourite storage scoped by user: list them, add one, bulk update with UpdateAll, delete by
 * item, and check whether an item is a favourite.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Data.Repository
{
    public interface IFavoriteRepository
    {
        Task<List<FavoriteEntity>> GetAll(Guid userId);
        Task<bool> Add(FavoriteEntity favoriteEntity);
        Task<bool> UpdateAll(List<FavoriteEntity> favorites, Guid userId);
        Task<bool> Delete(Guid itemId, Guid userId);
        Task<bool> IsFavorite(Guid itemId, Guid userId);
    }
}
