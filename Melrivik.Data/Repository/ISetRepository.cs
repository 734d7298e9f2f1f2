/*
 * Set storage contract. Category and id-list lookups return deferred sqlite-net TableQuery
 * results, while user and folder lookups return materialised lists. Flags choose whether words are
 * written along with a set, and deletes take a user id as well as the set id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using SQLite;

namespace Melrivik.Data.Repository
{
    public interface ISetRepository
    {
        Task<SetEntity> Get(Guid id);
        Task<TableQuery<SetEntity>> GetAllById(Guid categoryId);
        Task<TableQuery<SetEntity>> GetAll(List<Guid> ids);
        Task<List<SetEntity>> GetAll(Guid userId, bool withoutFolders = false);
        Task<List<SetEntity>> GetAllByFolderId(Guid id);
        Task<bool> Add(SetEntity set, bool includeWords = false);
        Task<bool> Update(SetEntity set, bool updateWords = false);
        Task<bool> UpdateAll(List<SetEntity> sets, Guid userId);

        Task<bool> Delete(Guid id, Guid userId);
    }
}
