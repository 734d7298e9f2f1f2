/*
 * SQLite row for a user's folder. The Sets list is left out of the table mapping, and sets point
 * back to a folder through SetEntity.FolderId.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class FolderEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }

        [Ignore] public List<SetEntity> Sets { get; set; }
    }
}
