/*
 * Carries one achievement of a user: its type, the value reached, the current level and the level
 * cap.
 */
using System;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.DTO
{
    public class AchievementDTO
    {
        public Guid Id { get; set; }
        public AchievementType AchievementType { get; set; }
        public long Value { get; set; }
        public int Level { get; set; }
        public int MaxLevel { get; set; }
    }
}
