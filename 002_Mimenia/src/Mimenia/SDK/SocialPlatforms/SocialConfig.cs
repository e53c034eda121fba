/*
 * Social platform identifiers kept as mutable static strings, plus a fixed table that maps
 * achievement keys to platform achievement ids.
 */
using Mimenia.SDK.SocialPlatforms;
using System.Collections.Generic;
using UnityEngine;


namespace Mimenia.SDK.SocialPlatforms
{
    public static class SocialConfig
    {
        public static string SOCIAL_ID = string.Empty; 
		public static string LEADERBOARD_ID = string.Empty;
    }

    public static class SocialPlatformsParameters
    {
        private const string ACH_TEST_ID = "";
        public const string ACHIEVEMENT_TEST_KEY = "";
		public const string LEADERBOARD_ID = "";
        private static readonly Dictionary<string, string> achievementsDictionary = new Dictionary<string, string>
        {
            {string.Empty, string.Empty},
        };

        public static string GetAchievementIdByKey(string achevementKey)
        {
            string achId = string.Empty;
            // On a missing key TryGetValue assigns null to achId, so an unknown key returns null
            // rather than the initial value; a null key throws.
            achievementsDictionary.TryGetValue(achevementKey, out achId);
            return achId;
        }
    }
}
