/*
 * Full transfer shape of a user account: progression (level, experience, coins), profile and
 * appearance strings, flags, image bytes, sex, role and several dates. It can also carry nested
 * lists of level results, favourites, achievements, sets, folders and conversation links, each of
 * which may be left null.
 */
using System;
using System.Collections.Generic;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.DTO
{
    public class UserDTO
    {
        public Guid Id { get; set; }
        public int Level { get; set; }
        public long Experience { get; set; }
        public long Coins { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Appearance { get; set; }
        public string Frame { get; set; }
        public string UnlockedItems { get; set; }
        public bool HasPassword { get; set; }
        public bool IsBanned { get; set; }
        public byte[] Image { get; set; }
        public Sex Sex { get; set; }
        public Role Role { get; set; }
        public DateTime RegistrationDate { get; set; }
        public DateTime LastActivity { get; set; }
        /// <summary>
        /// Nullable, unlike VipExpiredDate, which always holds a value.
        /// </summary>
        public DateTime? BanExpireDate { get; set; }
        public DateTime VipExpiredDate { get; set; }

        public List<LevelResultDTO> LevelResults { get; set; }
        public List<FavoriteDTO> Favorites { get; set; }
        public List<AchievementDTO> Achievements { get; set; }
        public List<SetDTO> Sets { get; set; }
        public List<FolderDTO> Folders { get; set; }
        public List<ConversationUserDTO> ConversationUsers { get; set; }

        /// <summary>
        /// Makes the user appear as its username wherever ToString is used. It gives null when
        /// Username is unset.
        /// </summary>
        public override string ToString()
        {
            return Username;
        }
    }
}
