/*
 * Contract for querying and storing session results, where every query takes a user id. Results
 * can be fetched by a single date or a date range, by set (all of them or a given count), all at
 * once, or only those without a send date. GetStartDate returns a single date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Data.Repository
{
    public interface ILevelResultRepository
    {
        Task<List<LevelResultEntity>> GetByDate(DateTime date, Guid userId);
        Task<List<LevelResultEntity>> GetByDate(DateTime startDate, DateTime endDate, Guid userId);
        Task<List<LevelResultEntity>> GetBySetId(Guid setId, Guid userId);
        Task<List<LevelResultEntity>> GetManyBySetId(Guid setId, Guid userId, int count);
        Task<List<LevelResultEntity>> GetAll(Guid userId);
        Task<List<LevelResultEntity>> GetAllWithoutSendDate(Guid userId);
        Task<DateTime> GetStartDate(Guid userId);
        Task<bool> Add(LevelResultEntity levelResult);
        Task<bool> UpdateAll(List<LevelResultEntity> levelResults, Guid userId);
    }
}
