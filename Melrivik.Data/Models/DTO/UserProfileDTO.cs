/*
 * Pairs aggregated learning statistics (total seconds, completed sessions and average result) with
 * the user they describe.
 */
namespace Melrivik.Data.Models.DTO
{
    public class UserProfileDTO
    {
        public long LearnSeconds { get; set; }
        public long CompletedLearns { get; set; }
        public double AverageResult { get; set; }
        public UserDTO User { get; set; }
    }
}
