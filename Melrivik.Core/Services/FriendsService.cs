/*
 * Wraps the server's friends endpoints. Each method first checks for a server connection, then
 * performs a GET or POST through the base web service with a timeout argument of 30. A missing
 * connection returns NoServerConnection, any exception is logged to analytics and becomes Failure,
 * and otherwise the server's response or its Result is passed back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;
using Newtonsoft.Json;

namespace Melrivik.Core.Services
{
    public class FriendsService : BaseWebService, IFriendsService
    {
        private readonly IFirebaseAnalyticsService _analyticsService;

        public FriendsService()
        {
            _analyticsService = MvvmCross.Mvx.IoCProvider.Resolve<IFirebaseAnalyticsService>();
        }

        /// <summary>
        /// Returns the whole response model, so callers get the list together with its Result; only
        /// the two fallback paths build one locally.
        /// </summary>
        public async Task<ResponseModel<List<FriendDTO>>> GetFriends()
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return new ResponseModel<List<FriendDTO>>(Result.NoServerConnection);
                }

                // ConfigureAwait(false) lets the rest of the method resume off the caller's
                // context; nothing after these awaits depends on it.
                return await base.Get<List<FriendDTO>>("api/friends/getFriends", 30).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            // Reached only when the try block threw, since every path inside it returns.
            return new ResponseModel<List<FriendDTO>>(Result.Failure);
        }

        public async Task<ResponseMessage> InviteFriend(Guid userId)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return new ResponseMessage(Result.NoServerConnection);
                }

                // The Guid is serialized as a JSON string, so its 36-character form travels as a
                // 38-character body including the quotes.
                return await base.Post("api/friends/inviteFriend", JsonConvert.SerializeObject(userId), 30).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            return new ResponseMessage(Result.Failure);
        }

        public async Task<Result> ConfirmFriendInvitation(Guid id)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                var response = await base.Post("api/friends/confirmFriendInvitation", JsonConvert.SerializeObject(id), 30).ConfigureAwait(false);
                // Only the Result of the response is kept; a null response would throw here, be
                // logged, and end in Failure.
                return response.Result;
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            return Result.Failure;
        }

        /// <summary>
        /// Reject, cancel and delete repeat the confirm pattern and differ only in endpoint path
        /// and argument name.
        /// </summary>
        public async Task<Result> RejectFriendInvitation(Guid id)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                var response = await base.Post("api/friends/rejectFriendInvitation", JsonConvert.SerializeObject(id), 30).ConfigureAwait(false);
                return response.Result;
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            return Result.Failure;
        }

        public async Task<Result> CancelFriendInvitation(Guid id)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                var response = await base.Post("api/friends/cancelFriendInvitation", JsonConvert.SerializeObject(id), 30).ConfigureAwait(false);
                return response.Result;
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            return Result.Failure;
        }

        public async Task<Result> DeleteFriend(Guid userId)
        {
            try
            {
                if (!await CheckForServerConnection())
                {
                    return Result.NoServerConnection;
                }

                var response = await base.Post("api/friends/deleteFriend", JsonConvert.SerializeObject(userId), 30).ConfigureAwait(false);
                return response.Result;
            }
            catch (Exception ex)
            {
                _analyticsService.LogError(ex);
            }

            return Result.Failure;
        }
    }
}
