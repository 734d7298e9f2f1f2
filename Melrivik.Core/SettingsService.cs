/*
 * Exposes app preferences, user identity, tokens, sync flags and a few counters as static typed
 * properties backed by the platform key-value store from CrossSettings. Each getter reads the
 * value stored under a fixed string key and falls back to a default. Each setter writes through
 * immediately, so there is no in-memory cache and every access goes to the store. Nothing needs to
 * be initialised first; values that were never written read as their defaults.
 */
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using System;

namespace Melrivik.Core
{
    public static class SettingsService
    {
        /// <summary>
        /// Expression-bodied, so CrossSettings.Current is fetched on every read or write rather
        /// than captured once.
        /// </summary>
        static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Keys are opaque strings. Changing one makes the value stored under the old key
        /// unreachable, and two properties given the same key would overwrite each other.
        /// </summary>
        static readonly string IS_NIGHT_MODE = "c9fa29da-6ebf-463a-b845-52f4dca11fc7";
        static readonly string IS_SOUNDS_ENABLED = "5765f179-0871-43cd-b643-dfdbfb5f22de";
        static readonly string IS_USER_REGISTERED = "d1244f6f-1269-4679-950a-a35a84f66195";
        static readonly string IS_INVITATION_NOTIFICATION_ENABLED = "983b28f6-d412-45ca-8bb3-84aed561018a";
        static readonly string IS_MESSAGE_NOTIFICATION_ENABLED = "0f140b52-3a2d-49ab-8753-84479479ed34";
        static readonly string IS_INFORMATION_NOTIFICATION_ENABLED = "25400693-4526-4aaa-b23b-b9e4f0104d82";
        static readonly string IS_ACHIEVEMENT_NOTIFICATION_ENABLED = "25400693-4526-4aaa-b23b-b9e4f0104d25";

        static readonly string CURRENT_USER_ID = "20a0a10f-da1b-4795-9d11-82c58f230bf6";
        static readonly string GUEST_USER_ID = "20aa550f-da1b-4795-9d11-82c58f230bf6";
        static readonly string DEVICE_ID = "a78521bd-979f-4893-b333-c946b8ee189b";
        static readonly string ACCESS_TOKEN = "944d8316-bbdd-42e8-be28-f7179713c858";
        static readonly string REFRESH_TOKEN = "cfb5ecd5-7084-48bc-bf93-de461865088c";
        static readonly string VERSION = "2751ffa1-81c8-4e9e-9690-292676456595";

        static readonly string FCM_TOKEN = "a11eeb11-a756-438b-8ca9-c8819c147dea";
        static readonly string NEED_SYNC_FCM_TOKEN = "e143b3a5-079d-4049-9b00-30ece6600d80";
        static readonly string LAST_GOT_REWARD_DATE = "e143b3a5-4488-4049-9b00-30ece6600d80";
        static readonly string LAST_RANDOM_APPEARANCE_DATE = "e1455515-4488-4049-9b00-30ece6600d80";
        static readonly string RANDOM_APPEARANCE_COUNT = "e12343a5-4488-4049-9b00-30ece6600d80";

        public static bool IsNightMode
        {
            // Night mode defaults to off, while sounds and every notification kind default to on
            // until first written.
            get => AppSettings.GetValueOrDefault(IS_NIGHT_MODE, false);
            set => AppSettings.AddOrUpdateValue(IS_NIGHT_MODE, value);
        }

        public static bool IsSoundsEnabled
        {
            get => AppSettings.GetValueOrDefault(IS_SOUNDS_ENABLED, true);
            set => AppSettings.AddOrUpdateValue(IS_SOUNDS_ENABLED, value);
        }

        public static bool IsMessageNotificationsEnabled
        {
            get => AppSettings.GetValueOrDefault(IS_MESSAGE_NOTIFICATION_ENABLED, true);
            set => AppSettings.AddOrUpdateValue(IS_MESSAGE_NOTIFICATION_ENABLED, value);
        }

        public static bool IsInvitationNotificationsEnabled
        {
            get => AppSettings.GetValueOrDefault(IS_INVITATION_NOTIFICATION_ENABLED, true);
            set => AppSettings.AddOrUpdateValue(IS_INVITATION_NOTIFICATION_ENABLED, value);
        }

        public static bool IsInformationNotificationsEnabled
        {
            get => AppSettings.GetValueOrDefault(IS_INFORMATION_NOTIFICATION_ENABLED, true);
            set => AppSettings.AddOrUpdateValue(IS_INFORMATION_NOTIFICATION_ENABLED, value);
        }

        public static bool IsAchievementNotificationsEnabled
        {
            get => AppSettings.GetValueOrDefault(IS_ACHIEVEMENT_NOTIFICATION_ENABLED, true);
            set => AppSettings.AddOrUpdateValue(IS_ACHIEVEMENT_NOTIFICATION_ENABLED, value);
        }

        public static bool IsUserRegistered
        {
            get => AppSettings.GetValueOrDefault(IS_USER_REGISTERED, false);
            set => AppSettings.AddOrUpdateValue(IS_USER_REGISTERED, value);
        }

        public static Guid CurrentUserId
        {
            // Reads Guid.Empty when no user Id has been stored; GuestUserId follows the same rule.
            get => AppSettings.GetValueOrDefault(CURRENT_USER_ID, Guid.Empty);
            set => AppSettings.AddOrUpdateValue(CURRENT_USER_ID, value);
        }

        public static Guid GuestUserId
        {
            get => AppSettings.GetValueOrDefault(GUEST_USER_ID, Guid.Empty);
            set => AppSettings.AddOrUpdateValue(GUEST_USER_ID, value);
        }

        public static string DeviceId
        {
            // Unset string settings read as an empty string, not null. The same holds for the
            // tokens and FcmToken.
            get => AppSettings.GetValueOrDefault(DEVICE_ID, string.Empty);
            set => AppSettings.AddOrUpdateValue(DEVICE_ID, value);
        }

        public static string AccessToken
        {
            get => AppSettings.GetValueOrDefault(ACCESS_TOKEN, string.Empty);
            set => AppSettings.AddOrUpdateValue(ACCESS_TOKEN, value);
        }

        public static string RefreshToken
        {
            get => AppSettings.GetValueOrDefault(REFRESH_TOKEN, string.Empty);
            set => AppSettings.AddOrUpdateValue(REFRESH_TOKEN, value);
        }

        public static long Version
        {
            // Reads 0 when never stored.
            get => AppSettings.GetValueOrDefault(VERSION, 0L);
            set => AppSettings.AddOrUpdateValue(VERSION, value);
        }

        public static string FcmToken
        {
            get => AppSettings.GetValueOrDefault(FCM_TOKEN, string.Empty);
            set => AppSettings.AddOrUpdateValue(FCM_TOKEN, value);
        }

        public static bool NeedSyncFcmToken
        {
            get => AppSettings.GetValueOrDefault(NEED_SYNC_FCM_TOKEN, false);
            set => AppSettings.AddOrUpdateValue(NEED_SYNC_FCM_TOKEN, value);
        }

        public static DateTime LastGotRewardDate
        {
            // DateTime.MinValue stands for a date that was never set, so it is earlier than any
            // real date it is compared with.
            get => AppSettings.GetValueOrDefault(LAST_GOT_REWARD_DATE, DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(LAST_GOT_REWARD_DATE, value);
        }

        public static DateTime LastRandomAppearanceDate
        {
            get => AppSettings.GetValueOrDefault(LAST_RANDOM_APPEARANCE_DATE, DateTime.MinValue);
            set => AppSettings.AddOrUpdateValue(LAST_RANDOM_APPEARANCE_DATE, value);
        }

        public static int RandomAppearanceCount
        {
            // Reads 10 until a value is written. The setter stores whatever value it is given,
            // with no range check.
            get => AppSettings.GetValueOrDefault(RANDOM_APPEARANCE_COUNT, 10);
            set => AppSettings.AddOrUpdateValue(RANDOM_APPEARANCE_COUNT, value);
        }
    }
}
