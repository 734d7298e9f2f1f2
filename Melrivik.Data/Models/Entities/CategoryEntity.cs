/*
 * SQLite row for a category, tied to a language by LanguageId, with a stored count of its sets.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class CategoryEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid LanguageId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public long Version { get; set; }
        public int SetsCount { get; set; }

        /// <summary>
        /// Not mapped to a column, so it is neither saved nor read with the row.
        /// </summary>
        [Ignore] public List<SetEntity> Sets { get; set; }
    }
}
