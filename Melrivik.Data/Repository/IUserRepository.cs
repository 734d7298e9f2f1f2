/*
 * Minimal user storage: fetch by id, add, and update a UserEntity.
 */
using System;
using System.Threading.Tasks;
using Melrivik.Data.Models.Entities;

namespace Melrivik.Data.Repository
{
    public interface IUserRepository
    {
        Task<UserEntity> Get(Guid id);
        Task<bool> Add(UserEntity user);
        Task<bool> Update(UserEntity user);
    }
}
