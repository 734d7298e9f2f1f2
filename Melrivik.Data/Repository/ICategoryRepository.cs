/*
 * Category storage contract. GetAll returns a sqlite-net TableQuery that runs only when
 * enumerated, so callers can filter it first. The includeSets flags cover related sets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;
using SQLite;

namespace Melrivik.Data.Repository
{
    public interface ICategoryRepository
    {
        Task<CategoryEntity> GetById(Guid categoryId, bool includeSets = false);
        Task<TableQuery<CategoryEntity>> GetAll();
        Task<bool> Add(CategoryEntity category);
        Task<bool> Add(List<CategoryEntity> categories, bool includeSets = false);
        Task<bool> Update(CategoryEntity category);
        Task<bool> Delete(Guid id);
    }
}
