/*
 * Converts between DTO shapes and stored entity shapes in both directions using static, stateless
 * methods. The forward path starts at MapLanguage and descends through categories, sets and words,
 * passing each parent's Id down so every child entity carries its link Id. User-owned data (sets,
 * folders, favorites, level results and the user) takes the owner's Id as an argument instead. The
 * methods under ReverseMap build DTOs from entities and drop link Ids, user Ids and fields such as
 * Version. Overloads with the same name are told apart only by whether they take DTO or entity
 * arguments.
 */
using Melrivik.Data.Models.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Melrivik.Data.Models.DTO;

namespace Melrivik.Core
{
    public class Mapper
    {
        public static LanguageEntity MapLanguage(LanguageDTO languageDTO)
        {
            // The language Id is handed down so each category gets it as LanguageId. Categories
            // must not be null, because MapCategories has no null guard and LINQ Select throws on
            // a null source.
            return new LanguageEntity
            {
                Id = languageDTO.Id,
                Version = languageDTO.Version,
                Categories = MapCategories(languageDTO.Categories, languageDTO.Id)
            };
        }

        public static List<CategoryEntity> MapCategories(List<CategoryDTO> categories, Guid languageId)
        {
            // Keeps input order, and maps every category with the same languageId.
            return categories.Select(x => MapCategory(x, languageId)).ToList();
        }

        public static CategoryEntity MapCategory(CategoryDTO category, Guid languageId)
        {
            // SetsCount reads category.Sets.Count before MapSets runs, so Sets must be non-null
            // here even though MapSets returns null for a null list. A category with three sets
            // gets SetsCount 3 and three SetEntity rows whose CategoryId is this category's Id.
            return new CategoryEntity
            {
                Id = category.Id,
                LanguageId = languageId,
                Image = category.Image,
                Name = category.Name,
                Version = category.Version,
                SetsCount = category.Sets.Count,
                Sets = MapSets(category.Sets, category.Id)
            };
        }

        public static List<SetEntity> MapSets(List<SetDTO> sets, Guid categoryId)
        {
            // A null list gives null rather than an empty list, and an empty list gives an empty
            // list.
            if (sets == null)
            {
                return null;
            }
            // WordsCount reads x.Words.Count, so each set needs a non-null Words list despite the
            // null guard in MapWords. The set's own Id becomes SetId on each of its words.
            return sets.Select(x => new SetEntity
            {
                Id = x.Id,
                CategoryId = categoryId,
                Name = x.Name,
                WordsCount = x.Words.Count,
                Version = x.Version,
                CreatedDate = x.CreatedDate,
                RequiredSubscription = x.RequiredSubscription,
                Type = x.Type,
                Words = MapWords(x.Words, x.Id)
            }).ToList();
        }


        /// <summary>
        /// Unlike MapSets, this leaves CategoryId, Version and RequiredSubscription at their
        /// defaults and stamps the given userId instead.
        /// </summary>
        public static List<SetEntity> MapUserSets(List<SetDTO> sets, Guid userId)
        {
            // Same null rule as MapSets: null in, null out.
            if (sets == null)
            {
                return null;
            }
            // IsPrivate and FolderId are copied here but not in MapSets. The same Words.Count
            // precondition applies, so each set's Words must be non-null.
            return sets.Select(x => new SetEntity
            {
                Id = x.Id,
                Name = x.Name,
                IsPrivate = x.IsPrivate,
                UserId = userId,
                WordsCount = x.Words.Count,
                CreatedDate = x.CreatedDate,
                FolderId = x.FolderId,
                Type = x.Type,
                Words = MapWords(x.Words, x.Id)
            }).ToList();
        }

        public static List<WordEntity> MapWords(List<WordDTO> words, Guid setId)
        {
            if (words == null)
            {
                return null;
            }
            // SetId comes from the caller's setId rather than from the word DTO, so the words of
            // one call all point at the same set.
            return words.Select(x => new WordEntity
            {
                Id = x.Id,
                SetId = setId,
                EnglishValue = x.EnglishValue,
                PolishValue = x.PolishValue,
                Version = x.Version
            }).ToList();
        }

        public static List<LevelResultEntity> MapLevelResults(List<LevelResultDTO> levelResults, Guid userId)
        {
            // Date is converted with ToLocalTime, while SendDate is copied unchanged. The entity
            // overload reverses the Date step with ToUniversalTime. For example, a UTC 10:00 Date
            // on a device at UTC+2 is stored as 12:00 local and sent back as 10:00 UTC. A null
            // list throws, since there is no null check.
            return levelResults.Select(x => new LevelResultEntity
            {
                Id = x.Id,
                SetId = x.SetId,
                LearnType = x.LearnType,
                CorrectAnswers = x.CorrectAnswers,
                IncorrectAnswers = x.IncorrectAnswers,
                Result = x.Result,
                Date = x.Date.ToLocalTime(),
                LevelTime = x.LevelTime,
                SerializedProgress = x.SerializedProgress,
                Scores = x.Scores,
                SetName = x.SetName,
                SendDate = x.SendDate,
                UserId = userId
            }).ToList();
        }

        public static List<FavoriteEntity> MapFavorites(List<FavoriteDTO> favorites, Guid userId)
        {
            // Builds the list with an index loop. A null favorites list throws on Count, and an
            // empty one yields an empty list.
            List<FavoriteEntity> favoritesEntity = new List<FavoriteEntity>();

            for (var i = 0; i < favorites.Count; i++)
            {
                favoritesEntity.Add(new FavoriteEntity
                {
                    Id = favorites[i].Id,
                    ItemId = favorites[i].ItemId,
                    UserId = userId
                });
            }

            return favoritesEntity;
        }

        public static List<FolderEntity> MapFolders(List<FolderDTO> folders, Guid userId)
        {
            if (folders == null)
            {
                return null;
            }
            return folders.Select(x => new FolderEntity
            {
                Id = x.Id,
                Name = x.Name,
                CreatedDate = x.CreatedDate,
                UserId = userId
            }).ToList();
        }

        public static UserEntity MapUser(UserDTO user, UserEntity localUser = null)
        {
            // All profile fields come from the DTO, but the four NeedSync flags come from
            // localUser when one is given, so pending flags on the existing local record survive
            // being replaced by the DTO's data. With no local user, every flag is false.
            return new UserEntity
            {
                Id = user.Id,
                Username = user.Username,
                Frame = user.Frame,
                Appearance = user.Appearance,
                Sex = user.Sex,
                UnlockedItems = user.UnlockedItems,
                Coins = user.Coins,
                VipExpiredDate = user.VipExpiredDate,
                Email = user.Email,
                Experience = user.Experience,
                HasPassword = user.HasPassword,
                Level = user.Level,
                Role = user.Role,
                Image = user.Image,
                NeedSyncFavorites = localUser == null ? false : localUser.NeedSyncFavorites,
                NeedSyncFolders = localUser == null ? false : localUser.NeedSyncFolders,
                NeedSyncSets = localUser == null ? false : localUser.NeedSyncSets,
                NeedSyncUserData = localUser == null ? false : localUser.NeedSyncUserData
            };
        }

        #region ReverseMap

        /// <summary>
        /// Entity-to-DTO direction, chosen by argument type. A null list gives null; otherwise each
        /// set goes through MapUserSet in order.
        /// </summary>
        public static List<SetDTO> MapUserSets(List<SetEntity> sets)
        {
            if (sets == null)
            {
                return null;
            }
            return sets.Select(x => MapUserSet(x)).ToList();
        }

        public static List<LevelResultDTO> MapLevelResults(List<LevelResultEntity> levelResults)
        {
            // UserId is not copied back, and Date is turned to UTC as the inverse of the forward
            // ToLocalTime step. No null check: a null list throws.
            return levelResults.Select(x => new LevelResultDTO
            {
                Id = x.Id,
                SetId = x.SetId,
                LearnType = x.LearnType,
                CorrectAnswers = x.CorrectAnswers,
                IncorrectAnswers = x.IncorrectAnswers,
                Result = x.Result,
                Date = x.Date.ToUniversalTime(),
                LevelTime = x.LevelTime,
                Scores = x.Scores,
                SerializedProgress = x.SerializedProgress,
                SetName = x.SetName,
                SendDate = x.SendDate
            }).ToList();
        }

        public static List<FavoriteDTO> MapFavorites(List<FavoriteEntity> favorites)
        {
            // Only Id and ItemId are copied; UserId stays on the entity.
            List<FavoriteDTO> favoritesDTO = new List<FavoriteDTO>();

            for (var i = 0; i < favorites.Count; i++)
            {
                favoritesDTO.Add(new FavoriteDTO
                {
                    Id = favorites[i].Id,
                    ItemId = favorites[i].ItemId,
                });
            }

            return favoritesDTO;
        }

        public static SetDTO MapUserSet(SetEntity set)
        {
            // Version, RequiredSubscription, CategoryId, UserId and WordsCount are not carried
            // over. Words is null when set.Words is null.
            return new SetDTO
            {
                Id = set.Id,
                Name = set.Name,
                IsPrivate = set.IsPrivate,
                CreatedDate = set.CreatedDate,
                FolderId = set.FolderId,
                Type = set.Type,
                Words = MapWords(set.Words)
            };
        }

        public static List<WordDTO> MapWords(List<WordEntity> words)
        {
            if (words == null)
            {
                return null;
            }
            // Words lose SetId and Version on the way back.
            return words.Select(x => new WordDTO
            {
                Id = x.Id,
                EnglishValue = x.EnglishValue,
                PolishValue = x.PolishValue
            }).ToList();
        }

        public static List<FolderDTO> MapFolders(List<FolderEntity> folders)
        {
            if (folders == null)
            {
                return null;
            }
            return folders.Select(x => new FolderDTO
            {
                Id = x.Id,
                Name = x.Name,
                CreatedDate = x.CreatedDate
            }).ToList();
        }

        public static UserDTO MapUser(UserEntity user)
        {
            // The NeedSync flags stay on the entity only and are never written into the DTO.
            return new UserDTO
            {
                Id = user.Id,
                Username = user.Username,
                Frame = user.Frame,
                Appearance = user.Appearance,
                Sex = user.Sex,
                UnlockedItems = user.UnlockedItems,
                Coins = user.Coins,
                VipExpiredDate = user.VipExpiredDate,
                Email = user.Email,
                Experience = user.Experience,
                HasPassword = user.HasPassword,
                Image = user.Image,
                Level = user.Level,
                Role = user.Role
            };
        }
        #endregion
    }
}
