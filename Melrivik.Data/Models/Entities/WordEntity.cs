/*
 * SQLite row for one Polish–English word pair, tied to its set by SetId, with a version number.
 */
using System;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class WordEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid SetId { get; set; }
        public string PolishValue { get; set; }
        public string EnglishValue { get; set; }
        public long Version { get; set; }
    }
}
