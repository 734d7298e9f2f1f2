/*
 * Holds the app's enumerations, nested in one class so callers can import them all with a static
 * using, as the messages and repositories do. No member has an explicit value, so each takes its
 * position from 0. Adding or reordering members therefore changes which number a stored or
 * compared value maps to.
 */
namespace Melrivik.Data.Models
{
    public class Enums
    {
        public enum AchievementType
        {
            CompletedLessons50,
            CompletedLessons75,
            CompletedLessons100,
            RankPosition,
        }

        public enum AndroidAdapterType
        {
            FavoriteCategories,
            FavoriteSets,
            Friends,
            Notifications,
            ManageWords,
            ManageSets,
            ManageFolderSets,
        }

        /// <summary>
        /// AppearanceType and ProductType name overlapping parts in different orders, so their
        /// numbers do not line up: Background is 0 here but 7 in ProductType, and casting one to
        /// the other by value picks the wrong part.
        /// </summary>
        public enum AppearanceType
        {
            Background,
            Skin,
            Head,
            Clothes,
            Eye,
            Eyebrows,
            Mouth,
            Beard,
            Glasses,
        }

        public enum AuthorizationType
        {
            Default,
            Facebook,
            Google,
            Guest
        }

        public enum ConsentStatus
        {
            Unknown,
            NonPersonalized,
            Personalized
        }

        public enum LearnType
        {
            Quiz,
            Listen,
            Write,
            Speech,
            DuelQuiz,
            EAbsolutnyPoczatek,
            EPoczatek,
            EAmbitny,
            EZaawansowany,
        }

        public enum MessageAction
        {
            Create,
            Edit,
            Delete,
            Confirm,
            Reject,
            Cancel,
            Show,
        }

        public enum Notification
        {
            NewMessages,
            Informations,
            Achievements,
            Invitations
        }

        public enum NotificationType
        {
            Information,
            FriendInvitation,
            DuelChallenge,
            Message,
            UnlockedAchievement,
        }

        public enum OS
        {
            Android,
            iOS,
            UWP
        }

        public enum ProductType
        {
            Frame,
            Head,
            Eye,
            Eyebrow,
            Clothes,
            Beard,
            Mouth,
            Background,
            Glasses
        }

        public enum ReportType
        {
            User,
            Set,
            Bug
        }

        /// <summary>
        /// Success sits at 6, so a Result left at its default value reads as AlreadyUsedUsername
        /// rather than Success or Failure.
        /// </summary>
        public enum Result
        {
            AlreadyUsedUsername,
            AlreadyUsedEmail,
            IncorrectData,
            IncorrectFormat,
            IncorrectLength,
            IncorrectEmailFormat,
            Success,
            Failure,
            NotConfirmed,
            IsBanned,
            Expired,
            NoServerConnection,
            AlreadyUsed,
            AlreadyExist,
            NotFoundUser,
            NotFoundCategory,
            NotFoundFriendship,
            WaitingForConfirmation,
            WaitingForCompletion,
            DuelChallenge,
            NotExist,
            NotSupported,
        }

        public enum Role
        {
            User,
            Guest
        }

        public enum SessionType
        {
            Web,
            Mobile
        }

        /// <summary>
        /// SetRepository filters rows by these values, keeping Application sets for category
        /// lookups and User sets for per-user lookups.
        /// </summary>
        public enum SetType
        {
            Application,
            User
        }

        /// <summary>
        /// Unknown is 0, so an unset Sex reads as Unknown; ConsentStatus likewise defaults to
        /// Unknown.
        /// </summary>
        public enum Sex
        {
            Unknown,
            Male,
            Female
        }

        /// <summary>
        /// Each sort key has an ascending member followed by its descending one.
        /// </summary>
        public enum SortType
        {
            NameAsc,
            NameDesc,
            DateAsc,
            DateDesc,
            TypeAsc,
            TypeDesc
        }

        public enum SoundType
        {
            Correct,
            Incorrect,
            Beep
        }

        /// <summary>
        /// This is a separate enum with a leading AllLearn, so LearnType.Quiz (0) and
        /// StatisticLearnType.QuizLearn (1) differ by one and cannot be cast into each other.
        /// </summary>
        public enum StatisticLearnType
        {
            AllLearn,
            QuizLearn,
            ListenLearn,
            WriteLearn,
            SpeechLearn,
        }

        public enum StatisticType
        {
            Daily,
            Weekly,
            Monthly,
            All
        }
    }
}
