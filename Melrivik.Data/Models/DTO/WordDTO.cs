/*
 * One Polish–English word pair with a version number and an optional back-reference to its set.
 */
using System;

namespace Melrivik.Data.Models.DTO
{
    public class WordDTO
    {
        public Guid Id { get; set; }
        public SetDTO Set { get; set; }
        public string PolishValue { get; set; }
        public string EnglishValue { get; set; }
        public long Version { get; set; }
    }
}
