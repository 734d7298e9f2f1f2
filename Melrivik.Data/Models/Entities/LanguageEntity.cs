/*
 * SQLite row holding only a language id and its version. The Categories list is left out of the
 * table mapping.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class LanguageEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public long Version { get; set; }

        [Ignore] public List<CategoryEntity> Categories { get; set; }
    }
}
