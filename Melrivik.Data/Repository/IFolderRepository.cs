/*
 * Folder storage scoped by user. It offers an option to load each folder's sets, single and bulk
 * updates, and deletion by id plus user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Data.Repository
{
    public interface IFolderRepository
    {
        Task<List<FolderEntity>> GetAll(Guid userId, bool includeSets = false);
        Task<bool> Add(FolderEntity folder);
        Task<bool> Update(FolderEntity folder);
        Task<bool> UpdateAll(List<FolderEntity> folders, Guid userId);
        Task<bool> Delete(Guid id, Guid userId);
    }
}
