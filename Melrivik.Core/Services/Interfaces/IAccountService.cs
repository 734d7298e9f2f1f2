/*
 * Declares the account operations. Commands report only a Result, and queries wrap their value in
 * a ResponseModel. SyncService treats anything but Result.Success from UpdateUser, UpdateUserData,
 * UpdateLevelResults and UpdateFcmToken as a failure to retry on a later run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Models.Http;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IAccountService
    {
        Task<Result> Register(RegisterModel model);
        Task<Result> ConfigureAccount(ConfigureAccountModel model);
        Task<Result> ResendConfirmation(EmailModel model);
        Task<Result> Login(LoginModel model);
        Task<Result> LogOut();
        Task<Result> UpdateUserData(UpdateModel model);
        Task<Result> UpdateUser(UserDTO model);
        Task<Result> ChangeEmail(EmailModel model);
        Task<ResponseModel<long>> GetBonus(string code);
        Task<ResponseModel<UserDTO>> GetUser();
        Task<ResponseModel<int>> GetRankingPosition();
        Task<Result> DeleteAccount();
        Task<Result> ChangePassword(ChangePasswordModel model);
        Task<Result> UpdateFcmToken(string fcmToken);
        Task<Result> UpdateLevelResults(List<LevelResultDTO> levelResults);
        /// <summary>
        /// Unlike the other queries, this returns the entity list itself rather than a
        /// ResponseModel, so there is no Result to check.
        /// </summary>
        Task<List<LevelResultEntity>> GetLastLevelResults(Guid setId, Guid userId, int count);
        /// <summary>
        /// levelResults defaults to null, so a caller may synchronise the user without passing any
        /// level results.
        /// </summary>
        Task<Result> SynchronizeLocalData(UserDTO user, UserEntity localUser, List<LevelResultDTO> levelResults = null);
        Task<Result> UpdateUserLastActivity();
        Task<Result> BlockUser(Guid blockedUserId);
        Task<ResponseModel<List<BlockedUserDTO>>> GetBlockedUsers();
        Task<Result> UnblockUser(Guid id);
        Task<ResponseModel<List<LevelResultDTO>>> GetLevelResults();
    }
}
