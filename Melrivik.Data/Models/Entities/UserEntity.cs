/*
 * Locally stored user account with progression, profile, appearance and role fields, plus four
 * NeedSync flags for favourites, sets, folders and user data. GetUnlockedItems turns the
 * comma-separated UnlockedItems string into the item names for one appearance slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Melrivik.Data.Models.Enums;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class UserEntity
    {
        [PrimaryKey]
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
        public bool NeedSyncFavorites { get; set; }
        public bool NeedSyncSets { get; set; }
        public bool NeedSyncFolders { get; set; }
        public bool NeedSyncUserData { get; set; }
        public byte[] Image { get; set; }
        public DateTime VipExpiredDate { get; set; }
        public Sex Sex { get; set; }
        public Role Role { get; set; }

        /// <summary>
        /// Splits UnlockedItems on commas and keeps only the entries that start with the slot's
        /// prefix. For example, "head_1,eyes_2,head_3" with Head gives head_1 and head_3. Entries
        /// are not trimmed, so a space after a comma prevents a match. UnlockedItems must be
        /// non-null, because Split is called on it directly.
        /// </summary>
        public List<string> GetUnlockedItems(AppearanceType appearanceType)
        {
            var items = UnlockedItems.Split(',').ToList();
            switch (appearanceType)
            {
                case AppearanceType.Background: return items.Where(x => x.StartsWith("background_")).ToList();
                case AppearanceType.Head: return items.Where(x => x.StartsWith("head_")).ToList();
                case AppearanceType.Clothes: return items.Where(x => x.StartsWith("clothes_")).ToList();
                case AppearanceType.Glasses: return items.Where(x => x.StartsWith("glasses_")).ToList();
                // The prefix here is eyes_, although the enum member is Eye.
                case AppearanceType.Eye: return items.Where(x => x.StartsWith("eyes_")).ToList();
                case AppearanceType.Eyebrows: return items.Where(x => x.StartsWith("eyebrows_")).ToList();
                case AppearanceType.Mouth: return items.Where(x => x.StartsWith("mouth_")).ToList();
                case AppearanceType.Beard: return items.Where(x => x.StartsWith("beard_")).ToList();
            }

            // Any AppearanceType without a case above gives an empty list.
            return new List<string>();
        }
    }
}
