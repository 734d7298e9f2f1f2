/*
 * Exposes the current user's id and entity, with initialization, reset and two update overloads.
 */
using System;
using System.Threading.Tasks;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IUserService
    {
        Guid UserId { get; }

        UserEntity User { get; }

        Task<bool> Initialize(Guid userId);
        
        /// <summary>
        /// user defaults to null when omitted.
        /// </summary>
        Task<bool> UpdateUser(UserEntity user = null);

        Task<bool> UpdateUser(UserDTO user);

        void ResetUser();
    }
}
