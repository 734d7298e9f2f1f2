/*
 * Marks an item within a category as a favourite of a user, all by id.
 */
using System;

namespace Melrivik.Data.Models.DTO
{
    public class FavoriteDTO
    {
        public Guid Id { get; set; }
        public Guid CategoryId { get; set; }
        public Guid ItemId { get; set; }
        public Guid UserId { get; set; }
    }
}
