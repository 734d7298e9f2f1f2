/*
 * Describes a category by name, image and version number, and can carry the sets it contains as
 * SetDTO objects.
 */
using System;
using System.Collections.Generic;

namespace Melrivik.Data.Models.DTO
{
    public class CategoryDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public long Version { get; set; }
        public List<SetDTO> Sets { get; set; }
    }
}
