/*
 * Pairs a blocking user with the user being blocked, each given as an id plus an optional nested
 * UserDTO.
 */
using System;

namespace Melrivik.Data.Models.DTO
{
    public class BlockedUserDTO
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public UserDTO User { get; set; }
        public Guid BlockedUserId { get; set; }
        public UserDTO BlockedUser { get; set; }
    }
}
