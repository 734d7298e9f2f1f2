/*
 * Wraps the account endpoints of the server and keeps the local favorites, sets, folders and level
 * results in step with data from the server. Most methods follow one shape: check the server
 * connection, send a JSON body with Post or read a typed value with Get, and turn the outcome into
 * a Result or a ResponseModel. Any exception is logged to analytics and never reaches the caller.
 * GetLastLevelResults and SynchronizeLocalData only touch local repositories and skip the
 * connection check. All dependencies come from the MvvmCross container when the service is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Repository;
using MvvmCross;
using Newtonsoft.Json;

namespace Melrivik.Core.Services
{
    /// <summary>
    /// Post, Get, AuthorizationPost and CheckForServerConnection are called unqualified, so they
    /// come from BaseWebService. Every network method here is a thin wrapper over them, and the
    /// methods keep no state of their own between calls.
    /// </summary>
    public class AccountService : BaseWebService, IAccountService
    {
        #region Fields

        /// <summary>
        /// Every catch block in this class reports here instead of rethrowing. This log is the only
        /// record of why a call returned Failure, or null in GetLastLevelResults.
        /// </summary>
        private readonly IFirebaseAnalyticsService _analyticsService;
        /// <summary>
        /// Used only by the local methods GetLastLevelResults and SynchronizeLocalData, never by
        /// the network calls.
        /// </summary>
        private readonly ILevelResultRepository _levelResultRepository;
        /// <summary>
        /// This field and the two below are used only in SynchronizeLocalData, where each one
        /// replaces its table for one user.
        /// </summary>
        private readonly IFavoriteRepository _favoriteRepository;
        private readonly IFolderRepository _folderRepository;
        private readonly ISetRepository _setRepository;

        #endregion

        #region Constructors

        public AccountService()
        {
            // All five services are resolved once, here, so the container must already hold
            // registrations for all of them when an AccountService is created.
            _analyticsService = Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
            _levelResultRepository = Mvx.IoCProvider.Resolve<ILevelResultRepository>();
            _favoriteRepository = Mvx.IoCProvider.Resolve<IFavoriteRepository>();
            _folderRepository = Mvx.IoCProvider.Resolve<IFolderRepository>();
            _setRepository = Mvx.IoCProvider.Resolve<ISetRepository>();
        }

        #endregion

        #region Methods

        /// <summary>Регистрация пользователя.</summary>
        public async Task<Result> Register(RegisterModel model)
        {
            // Every server call follows the same pattern: NoServerConnection when the connection check
            // fails, the server Result when the request completes, and Failure after any
            // exception, which is logged to analytics and not rethrown.
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Post takes the model as a JSON string and yields an object whose Result is
                // returned. ConfigureAwait(false) means the code after this await may run off the
                // calling context, so callers that touch UI after awaiting should not rely on the
                // original thread.
                return (await Post("api/account/register", JsonConvert.SerializeObject(model)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Конфигурация аккаунта.</summary>
        public async Task<Result> ConfigureAccount(ConfigureAccountModel model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Same shape as Register: the whole model is serialized to JSON and only the
                // Result of the response is kept.
                return (await Post("api/account/configureAccount", JsonConvert.SerializeObject(model)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Повторно отправить подтверждение регистрации.</summary>
        public async Task<Result> ResendConfirmation(EmailModel model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // The endpoint sits under the register path, and the body is the same EmailModel
                // shape that ChangeEmail sends.
                return (await Post("api/account/register/ResendConfirmation", JsonConvert.SerializeObject(model)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Авторизация аккаунта.</summary>
        public async Task<Result> Login(LoginModel model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Login is the one call that hands the model itself, not a JSON string, to
                // AuthorizationPost. Its Result is returned as is.
                return await AuthorizationPost(model).ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Выход из аккаунта.</summary>
        public async Task<Result> LogOut()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Sends an empty body. No local state, such as the stored access token, is changed
                // by this method.
                return (await Post("api/account/logout", string.Empty).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Синхронизация базы данных.</summary>
        public async Task<Result> UpdateUserData(UpdateModel model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // This call passes an extra argument to Post, 120 here. UpdateLevelResults passes
                // 30 and the other calls pass none.
                return (await Post("api/account/updateUserData", JsonConvert.SerializeObject(model), 120).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Обновление данных пользователя.</summary>
        public async Task<Result> UpdateUser(UserDTO model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Sends the full UserDTO. Every serialized property of the model reaches the
                // server, not only the ones the caller changed.
                return (await Post("api/account/updateUser", JsonConvert.SerializeObject(model)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Сменить E-mail.</summary>
        public async Task<Result> ChangeEmail(EmailModel model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                return (await Post("api/account/changeEmail", JsonConvert.SerializeObject(model)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Получить бонус.</summary>
        public async Task<ResponseModel<long>> GetBonus(string code)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    // Get-based methods wrap non-success outcomes with default data, which is 0
                    // for long. A caller must check the Result before trusting the value, because
                    // a real bonus can also be 0.
                    return new ResponseModel<long>(Result.NoServerConnection, default);
                }

                // The code is placed into the query string exactly as given, so a null code yields
                // an empty code parameter.
                return await Get<long>($"api/account/getBonus?code={code}")
                    .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return new ResponseModel<long>(Result.Failure, default);
        }

        /// <summary>Получить данные пользователя.</summary>
        public async Task<ResponseModel<UserDTO>> GetUser()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    // Here the data is null, so a caller must check the Result before reading user
                    // fields.
                    return new ResponseModel<UserDTO>(Result.NoServerConnection, default);
                }

                return await Get<UserDTO>("api/account/getUser")
                    .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return new ResponseModel<UserDTO>(Result.Failure, default);
        }

        /// <summary>Получить позицию пользователя в рейтинге.</summary>
        public async Task<ResponseModel<int>> GetRankingPosition()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    // The data is 0 in this case, so it can be told apart from a real position
                    // only by the Result.
                    return new ResponseModel<int>(Result.NoServerConnection, default);
                }

                return await Get<int>("api/account/getRankingPosition")
                    .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return new ResponseModel<int>(Result.Failure, default);
        }

        /// <summary>Удалить аккаунт.</summary>
        public async Task<Result> DeleteAccount()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Like LogOut, this sends an empty body and leaves local data untouched.
                return (await Post("api/account/deleteAccount", string.Empty).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Сменить пароль.</summary>
        public async Task<Result> ChangePassword(ChangePasswordModel model)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                return (await Post("api/account/changePassword", JsonConvert.SerializeObject(model)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Обновить Fcm token.</summary>
        public async Task<Result> UpdateFcmToken(string fcmToken)
        {
            try
            {
                // Without an access token the push token is not sent at all, and the call reports
                // Failure rather than NoServerConnection, so a missing login looks like a server
                // failure to the caller.
                if (string.IsNullOrEmpty(SettingsService.AccessToken))
                {
                    return Result.Failure;
                }

                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // The token is serialized as a JSON string, so abc is sent as "abc" with quotes,
                // not as a bare value.
                return (await Post("api/account/updateFcmToken", JsonConvert.SerializeObject(fcmToken)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Обновить информацию о пройденных уровнях.</summary>
        public async Task<Result> UpdateLevelResults(List<LevelResultDTO> levelResults)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // The whole list goes in one request, with 30 as the extra Post argument.
                return (await Post("api/account/updateLevelResults", JsonConvert.SerializeObject(levelResults), 30).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Получить последние результаты тестирования по набору.</summary>
        public async Task<List<LevelResultEntity>> GetLastLevelResults(Guid setId, Guid userId, int count)
        {
            try
            {
                // Reads only the local repository, so it works offline and makes no connection
                // check. The setId, userId and count values pass straight through.
                return await _levelResultRepository.GetManyBySetId(setId, userId, count);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            // On an exception this returns null rather than an empty list, so callers must check
            // for null before iterating.
            return default;
        }

        /// <summary>Синхронизация локальной базы данных с базой данных из синхронизации.</summary>
        public async Task<Result> SynchronizeLocalData(UserDTO user, UserEntity localUser, List<LevelResultDTO> levelResults = null)
        {
            try
            {
                // Starts true and is ANDed with every repository update, so one failed update
                // makes the whole call return Failure even when the others succeeded. Skipped
                // branches leave it unchanged; if nothing is updated the result is Success.
                var result = true;

                // A section is applied only when the server sent it and the matching NeedSync flag
                // on the local user is false. If NeedSyncFavorites is true, the server favorites
                // are skipped for this call. A null user or localUser throws here, and the catch
                // below turns that into Failure.
                if (user.Favorites != null && !localUser.NeedSyncFavorites)
                {
                    // Mapper converts the DTOs to entities tagged with user.Id, and UpdateAll is
                    // scoped to that same id.
                    result &= await _favoriteRepository.UpdateAll(Mapper.MapFavorites(user.Favorites, user.Id), user.Id);
                }

                if (user.Sets != null && !localUser.NeedSyncSets)
                {
                    result &= await _setRepository.UpdateAll(Mapper.MapUserSets(user.Sets, user.Id), user.Id);
                }

                if (user.Folders != null && !localUser.NeedSyncFolders)
                {
                    result &= await _folderRepository.UpdateAll(Mapper.MapFolders(user.Folders, user.Id), user.Id);
                }

                // Level results differ from the three branches above, which run for any non-null
                // list. Here an empty list is also skipped. An empty Favorites list still calls
                // UpdateAll, but an empty levelResults list leaves the stored results unchanged.
                if (levelResults != null && levelResults.Any())
                {
                    result &= await _levelResultRepository.UpdateAll(Mapper.MapLevelResults(levelResults, user.Id), user.Id);
                }

                // A false result falls out of the try block and reaches the Failure return below,
                // the same value an exception produces.
                if (result)
                {
                    return Result.Success;
                }
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Обновить данные пользователя.</summary>
        public async Task<Result> UpdateUserLastActivity()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Sends an empty body, so the request carries no data of its own.
                return (await Post("api/account/updateUserLastActivity", string.Empty).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Добавить пользователя в черный список.</summary>
        public async Task<Result> BlockUser(Guid blockedUserId)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // The Guid is serialized as a quoted JSON string, and only the Result of the
                // response is kept.
                return (await Post("api/account/blockUser", JsonConvert.SerializeObject(blockedUserId)).ConfigureAwait(false))
                    .Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Получить список заблокированных пользователей.</summary>
        public async Task<ResponseModel<List<BlockedUserDTO>>> GetBlockedUsers()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    // The list is null in this case, not empty, so callers must check the Result
                    // before enumerating.
                    return new ResponseModel<List<BlockedUserDTO>>(Result.NoServerConnection, default);
                }

                return await Get<List<BlockedUserDTO>>("api/account/getBlockedUsers")
                    .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return new ResponseModel<List<BlockedUserDTO>>(Result.Failure, default);
        }

        /// <summary>Удалить пользователя из черного списка.</summary>
        public async Task<Result> UnblockUser(Guid id)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                // Mirrors BlockUser: the id goes as a quoted JSON string and only the Result is
                // returned.
                return (await Post("api/account/unblockUser", JsonConvert.SerializeObject(id)).ConfigureAwait(false)).Result;
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return Result.Failure;
        }

        /// <summary>Получить результаты уровней пользователя.</summary>
        public async Task<ResponseModel<List<LevelResultDTO>>> GetLevelResults()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return new ResponseModel<List<LevelResultDTO>>(Result.NoServerConnection, default);
                }

                // The list is returned as received. On a non-success outcome the data is null,
                // which is the same form SynchronizeLocalData accepts for its levelResults
                // parameter.
                return await Get<List<LevelResultDTO>>("api/account/GetLevelResults")
                    .ConfigureAwait(false);
            }
            catch (Exception x)
            {
                _analyticsService.LogError(x);
            }

            return new ResponseModel<List<LevelResultDTO>>(Result.Failure, default);
        }

        #endregion
    }
}
