/*
 * Pushes the local user's pending changes through IAccountService in a fixed order: profile data
 * first, then favourites, sets and folders in one update, then unsent level results, then the FCM
 * token. It finally saves the user entity, so the flags changed during the run are kept. Each step
 * runs even when an earlier one failed. Any failure makes the whole run return false, so a caller
 * can simply run it again later.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.Http;
using Melrivik.Data.Repository;
using MvvmCross;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services
{
    /// <summary>
    /// Sends what the local user marks as needing sync. A mark is cleared before its call and set again when the call
    /// fails, so a change made while the call runs is kept. Dependencies are resolved on each run, because the service
    /// is built in App.Initialize before some of them are registered.
    /// </summary>
    public class SyncService : ISyncService
    {
        public async Task<bool> SyncData()
        {
            try
            {
                var userService = Mvx.IoCProvider.Resolve<IUserService>();
                // With no user loaded, the stored CurrentUserId is loaded first. An empty id, or
                // an id not found, ends the run with false before anything is sent.
                if (userService.User == null && (SettingsService.CurrentUserId == Guid.Empty || !await userService.Initialize(SettingsService.CurrentUserId)))
                {
                    return false;
                }

                var accountService = Mvx.IoCProvider.Resolve<IAccountService>();
                var user = userService.User;
                var result = true;

                if (user.NeedSyncUserData)
                {
                    user.NeedSyncUserData = false;
                    if (await accountService.UpdateUser(Mapper.MapUser(user)) != Result.Success)
                    {
                        user.NeedSyncUserData = true;
                        result = false;
                    }
                }

                if (user.NeedSyncFavorites || user.NeedSyncSets || user.NeedSyncFolders)
                {
                    // The flags are copied first for two reasons: the model then holds only the
                    // flagged parts, with the others sent as null, and a failure restores exactly
                    // these flags.
                    bool favorites = user.NeedSyncFavorites, sets = user.NeedSyncSets, folders = user.NeedSyncFolders;
                    var model = new UpdateModel
                    {
                        Favorites = favorites ? Mapper.MapFavorites(await Mvx.IoCProvider.Resolve<IFavoriteRepository>().GetAll(user.Id)) : null,
                        Sets = sets ? Mapper.MapUserSets(await Mvx.IoCProvider.Resolve<ISetRepository>().GetAll(user.Id)) : null,
                        Folders = folders ? Mapper.MapFolders(await Mvx.IoCProvider.Resolve<IFolderRepository>().GetAll(user.Id)) : null
                    };
                    user.NeedSyncFavorites = user.NeedSyncSets = user.NeedSyncFolders = false;
                    if (await accountService.UpdateUserData(model) != Result.Success)
                    {
                        user.NeedSyncFavorites |= favorites;
                        user.NeedSyncSets |= sets;
                        user.NeedSyncFolders |= folders;
                        result = false;
                    }
                }

                var levelResultRepository = Mvx.IoCProvider.Resolve<ILevelResultRepository>();
                var unsent = await levelResultRepository.GetAllWithoutSendDate(user.Id);
                // Rows without a SendDate have not been sent yet; a null or empty list skips the
                // call.
                if (unsent != null && unsent.Any())
                {
                    if (await accountService.UpdateLevelResults(Mapper.MapLevelResults(unsent)) == Result.Success)
                    {
                        // UpdateAll keeps the stored rows and copies SendDate onto the matching ones.
                        var all = await levelResultRepository.GetAll(user.Id);
                        // Only rows whose Id was in the sent batch get a SendDate, so a row added
                        // during the call stays unsent for the next run; each row reads
                        // DateTime.UtcNow on its own.
                        all.Where(x => unsent.Any(y => y.Id == x.Id)).ToList().ForEach(x => x.SendDate = DateTime.UtcNow);
                        result &= await levelResultRepository.UpdateAll(all, user.Id);
                    }
                    else
                    {
                        result = false;
                    }
                }

                // Unlike the user flags, this one is cleared only after a successful call.
                if (SettingsService.NeedSyncFcmToken)
                {
                    if (await accountService.UpdateFcmToken(SettingsService.FcmToken) == Result.Success)
                    {
                        SettingsService.NeedSyncFcmToken = false;
                    }
                    else
                    {
                        result = false;
                    }
                }

                // UpdateUser is awaited before result is read, so the user entity and its changed
                // flags are saved even when a step failed.
                return await userService.UpdateUser() && result;
            }
            catch (Exception ex)
            {
                Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>().LogError(ex);
                return false;
            }
        }
    }
}
