/*
 * Transfer shape of a word set: name, type, optional folder, owner as a nested UserDTO, privacy
 * and subscription flags, version, creation time and its words. Unlike SetEntity, it nests the
 * owner instead of copying the owner's fields.
 */
using System;
using System.Collections.Generic;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.DTO
{
    public class SetDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public SetType Type { get; set; }
        public Guid? FolderId { get; set; }
        public string SearchName { get; set; }
        public UserDTO User { get; set; }
        public bool IsPrivate { get; set; }
        public long Version { get; set; }
        public bool RequiredSubscription { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<WordDTO> Words { get; set; }
    }
}
