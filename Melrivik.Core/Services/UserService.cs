/*
 * Keeps the signed-in user entity in memory and mirrors its id into SettingsService.CurrentUserId.
 * The entity is loaded from and saved to the user repository, which is resolved on every access.
 */
using System;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;
using Melrivik.Data.Repository;
using MvvmCross;

namespace Melrivik.Core.Services
{
    /// <summary>
    /// Holds the signed-in user loaded from the local database; changes are saved through UpdateUser.
    /// </summary>
    public class UserService : IUserService
    {
        private IUserRepository UserRepository => Mvx.IoCProvider.Resolve<IUserRepository>();

        public UserEntity User { get; private set; }

        public Guid UserId => User?.Id ?? Guid.Empty;

        public async Task<bool> Initialize(Guid userId)
        {
            // The id is stored even when no user is found, so a later SyncData tries the same id
            // again.
            SettingsService.CurrentUserId = userId;
            User = await UserRepository.Get(userId);
            return User != null;
        }

        public async Task<bool> UpdateUser(UserEntity user = null)
        {
            // A null argument keeps and saves the current user; when there is no current user
            // either, nothing is saved and false is returned.
            User = user ?? User;
            if (User == null)
            {
                return false;
            }

            SettingsService.CurrentUserId = User.Id;
            // Update reports false for a user not stored yet, which is then added.
            return await UserRepository.Update(User) || await UserRepository.Add(User);
        }

        public Task<bool> UpdateUser(UserDTO user)
        {
            return UpdateUser(Mapper.MapUser(user, User));
        }

        public void ResetUser()
        {
            // Only memory and settings are cleared here; the stored user row stays in the
            // database.
            User = null;
            SettingsService.CurrentUserId = Guid.Empty;
            SettingsService.GuestUserId = Guid.Empty;
            SettingsService.AccessToken = string.Empty;
            SettingsService.RefreshToken = string.Empty;
        }
    }
}
