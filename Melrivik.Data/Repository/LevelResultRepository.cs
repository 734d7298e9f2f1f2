/*
 * Stores and queries one user's level results in a SQLite table through SQLite-net, always
 * filtering by the given user Id. Each method runs its database work synchronously inside the
 * inherited `locker` lock, so calls on the shared connection run one at a time. It then returns an
 * already completed task. Any exception is caught and reported as a value: null for lists, false
 * for writes, and the current time for the start date.
 */
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melrivik.Data.Repository
{
	public class LevelResultRepository : BaseRepository, ILevelResultRepository
	{
		public LevelResultRepository(SQLiteConnection connection) : base(connection)
		{
		}

		public Task<List<LevelResultEntity>> GetByDate(DateTime date, Guid userId)
		{
			try
			{
				lock (locker)
				{
					// Only the user filter runs in SQL. The calendar-day comparison runs in memory
					// on the loaded rows, so the time of day is ignored and a result at 18:30 on
					// the given day matches.
					var result = DbConnection.Table<LevelResultEntity>().Where(x => x.UserId == userId).ToList()
						.Where(x => x.Date.Year == date.Year && x.Date.Month == date.Month && x.Date.Day == date.Day)
						.ToList();
					return Task.FromResult(result);
				}
			}
			catch
			{
				return Task.FromResult<List<LevelResultEntity>>(null);
			}
		}

		public Task<List<LevelResultEntity>> GetByDate(DateTime startDate, DateTime endDate, Guid userId)
		{
			try
			{
				lock (locker)
				{
					// Moves endDate to the last second of its day so the whole end day counts.
					// startDate keeps its own time part.
					endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
					var result = DbConnection.Table<LevelResultEntity>().Where(x =>
						x.UserId == userId &&
						x.Date >= startDate &&
						x.Date <= endDate)
						.ToList();
					return Task.FromResult(result);
				}
			}
			catch
			{
				return Task.FromResult<List<LevelResultEntity>>(null);
			}
		}

		public Task<List<LevelResultEntity>> GetBySetId(Guid setId, Guid userId)
		{
			try
			{
				lock (locker)
				{
					// Collects the highest-Result entry for each LearnType that has at least one
					// result in the set. Types with no results are left out.
					var result = new List<LevelResultEntity>();
					var setResults = DbConnection.Table<LevelResultEntity>().Where(x => x.SetId == setId && x.UserId == userId).ToList();

					foreach (LearnType learnType in Enum.GetValues(typeof(LearnType)))
					{
						var bestResult = setResults.Where(x => x.LearnType == learnType).OrderByDescending(x => x.Result).FirstOrDefault();
						if (bestResult != null)
						{
							result.Add(bestResult);
						}
					}

						return Task.FromResult(result);
				}
			}
			catch
			{
				return Task.FromResult<List<LevelResultEntity>>(null);
			}
		}

		public Task<List<LevelResultEntity>> GetManyBySetId(Guid setId, Guid userId, int count)
		{
			try
			{
				lock (locker)
				{
					// Orders the results newest first and keeps at most count of them. A count of
					// zero gives an empty list.
					var result = DbConnection.Table<LevelResultEntity>().Where(x => x.SetId == setId && x.UserId == userId).ToList()
						.OrderByDescending(x => x.Date).Take(count).ToList();

					return Task.FromResult(result);
				}
			}
			catch
			{
				return Task.FromResult<List<LevelResultEntity>>(null);
			}
		}

		public Task<List<LevelResultEntity>> GetAll(Guid userId)
		{
			try
			{
				lock (locker)
				{
					var result = DbConnection.Table<LevelResultEntity>().Where(x => x.UserId == userId).ToList();
					return Task.FromResult(result);
				}
			}
			catch
			{
				return Task.FromResult<List<LevelResultEntity>>(null);
			}
		}

		public Task<List<LevelResultEntity>> GetAllWithoutSendDate(Guid userId)
		{
			try
			{
				lock (locker)
				{
					// A null SendDate marks results that have not been sent yet.
					var result = DbConnection.Table<LevelResultEntity>().Where(x => x.SendDate == null && x.UserId == userId).ToList();
					return Task.FromResult(result);
				}
			}
			catch
			{
				return Task.FromResult<List<LevelResultEntity>>(null);
			}
		}

		public Task<DateTime> GetStartDate(Guid userId)
		{
			try
			{
				lock (locker)
				{
					// If the user has no results, the current local time is used as the start
					// date.
					if (DbConnection.Table<LevelResultEntity>().Where(x => x.UserId == userId).Any())
					{
						var firstResult = DbConnection.Table<LevelResultEntity>().Where(x => x.UserId == userId).OrderBy(x => x.Date).First();
						return Task.FromResult(firstResult.Date);
					}
					else
					{
						return Task.FromResult(DateTime.Now);
					}
				}
			}
			catch
			{
				return Task.FromResult(DateTime.Now);
			}
		}

		public Task<bool> Add(LevelResultEntity levelResult)
		{
			try
			{
				lock (locker)
				{
					// Reports success only when exactly one row was inserted.
					return Task.FromResult(DbConnection.Insert(levelResult) == 1);
				}
			}
			catch
			{
				return Task.FromResult(false);
			}
		}

		public Task<bool> UpdateAll(List<LevelResultEntity> levelResults, Guid userId)
		{
			try
			{
				lock (locker)
				{
					// Makes the user's stored rows match levelResults. Matched rows take only
					// SendDate from the incoming entity, and stored rows missing from the list are
					// deleted, so an empty list removes all of them.
					var allLevelResults = DbConnection.Table<LevelResultEntity>().Where(x => x.UserId == userId).ToList();

					foreach (var levelResult in allLevelResults)
					{
						var levelResultFind = levelResults.FirstOrDefault(y => y.Id == levelResult.Id);

						if (levelResultFind != null)
						{
							levelResult.SendDate = levelResultFind.SendDate;
							if (DbConnection.Update(levelResult) != 1)
							{
								// Stops at the first row that fails. Changes already made in this
								// loop are not rolled back here.
								return Task.FromResult(false);
							}
						}
						else
						{
							if (DbConnection.Delete(levelResult) != 1)
							{
								return Task.FromResult(false);
							}
						}
					}

					// Incoming entities whose Id was not among the rows loaded above are inserted
					// as new rows.
					foreach (var levelResult in levelResults.Where(x => !allLevelResults.Any(y => y.Id == x.Id)))
					{
						if (DbConnection.Insert(levelResult) != 1)
						{
							return Task.FromResult(false);
						}
					}
				}
				return Task.FromResult(true);
			}
			catch
			{
				return Task.FromResult(false);
			}
		}
	}
}
