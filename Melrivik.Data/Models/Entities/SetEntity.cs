/*
 * SQLite row for a word set. The owner's name, image and frame and the word count are copied onto
 * the row instead of being referenced. The Words list is left out of the table mapping.
 */
using System;
using System.Collections.Generic;
using static Melrivik.Data.Models.Enums;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class SetEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public SetType Type { get; set; }

        [Ignore]
        public List<WordEntity> Words { get; set; }
        public Guid UserId { get; set; }
        /// <summary>
        /// Nullable, because a set may belong to no folder.
        /// </summary>
        public Guid? FolderId { get; set; }
        public string OwnerName { get; set; }
        public byte[] OwnerImage { get; set; }
        public string OwnerFrame { get; set; }
        public bool IsPrivate { get; set; }
        public Guid CategoryId { get; set; }
        public int WordsCount { get; set; }
        public bool RequiredSubscription { get; set; }
        public long Version { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
