/*
 * A user's named folder with its creation time and the sets it holds, carried as SetDTO objects.
 */
using System;
using System.Collections.Generic;

namespace Melrivik.Data.Models.DTO
{
    public class FolderDTO
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public List<SetDTO> Sets { get; set; }
    }
}
