using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.DTO;
using static Melrivik.Data.Models.Enums;
using Melrivik.Data.Models.Http;

namespace Melrivik.Core.Services.Interfaces
{
    /// <summary>
    /// Invite and delete take the other user's id, while confirm, reject and cancel take the
    /// invitation's notification id, so the two must not be swapped. InviteFriend returns a
    /// ResponseMessage, the rest a Result.
    /// </summary>
    public interface IFriendsService
    {
        /// <summary>
        /// Gets the list of friends accepted and the ones that are pending
        /// </summary>
        Task<ResponseModel<List<FriendDTO>>> GetFriends();

        /// <summary>
        /// Invites a friend by his id
        /// </summary>
        Task<ResponseMessage> InviteFriend(System.Guid userId);

        /// <summary>
        /// Confirms the invitation as a friend
        /// </summary>
        /// <param name="id">Notification id</param>
        Task<Result> ConfirmFriendInvitation(System.Guid id);

        /// <summary>
        /// Rejects the invitation as a friend
        /// </summary>
        /// <param name="id">Notification id</param>
        Task<Result> RejectFriendInvitation(System.Guid id);

        /// <summary>
        /// Cancels the invitation as a friend
        /// </summary>
        /// <param name="id">Notification id</param>
        Task<Result> CancelFriendInvitation(System.Guid id);

        /// <summary>
        /// Deletes the current friend relationship with the user
        /// </summary>
        Task<Result> DeleteFriend(System.Guid userId);       
    }
}
