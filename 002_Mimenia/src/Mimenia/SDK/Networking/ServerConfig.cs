/*
 * Static networking settings: server and content base addresses with their path segments, flags
 * for storing the profile on the server and locally, loading and repeat timeouts, and a
 * SavedParams builder.
 */
using UnityEngine;
using Mimenia.SDK.Extensions;
using Mimenia.SDK.Networking.Status;
using Mimenia.SDK.Profiles;

namespace Mimenia.SDK.Networking
{
    public static class ServerConfig
    {
        public const string EDITOR_SERVER_FOLDER_FORMAT = "/Resources/Islands/";
        private const string TEST_ENEMY_ID = "0";
        public static string uServer = "http://game.example/cb/";
        public static string uProfile = "profiles/";
        public static string uStatistic = "statistic/";
        public static string uOffers = "offers/";
        public static string uPayCheck = string.Empty;
        public static string contentURL = "http://content.game.example/content/";
        public static bool storeProfileOnServer = true;
        public static bool storeLocalProfile = true;
        public static readonly float LOADING_TIMEOUT = 10f;
        public static readonly float REPEAT_TIMEOUT = 5f;

        public static string Sole = "<salt>";    


        /// <summary>
        /// Builds a new MessageArgs on every read that holds the current player's UserId under
        /// StoreParamName.UserId, so callers can add to it without affecting one another.
        /// </summary>
        public static MessageArgs SavedParams
        {
            get
            {
                MessageArgs p = new MessageArgs();
                p.Add(StoreParamName.UserId, Player.Current.UserId);
                return p;
            }
        }
    }
}
