/*
 * SQLite row marking an item as a user's favourite. Unlike FavoriteDTO, it has no category id.
 */
using System;
using SQLite;

namespace Melrivik.Data.Models.Entities
{
    public class FavoriteEntity
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid ItemId { get; set; }
        public Guid UserId { get; set; }
    }
}
