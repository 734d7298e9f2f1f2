/*
 * Top of the content tree: a versioned language holds categories, which hold sets, which hold
 * words.
 */
using System;
using System.Collections.Generic;

namespace Melrivik.Data.Models.DTO
{
    public class LanguageDTO
    {
        public Guid Id { get; set; }
        public long Version { get; set; }
        public List<CategoryDTO> Categories { get; set; }
    }
}
