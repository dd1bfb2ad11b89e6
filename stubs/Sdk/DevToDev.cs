// Stand-in for the DevToDev analytics SDK: it records what it is told and prints it; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DevToDev
{
    public class PushMessage { }
    public class ActionButton { }

    public class CustomEventParams
    {
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
        public void AddParam(string key, string value) { Params[key] = value; }
        public override string ToString() { return string.Join(",", Params); }
    }

    public class LocationEventParams
    {
        public int Difficulty;
        public bool Success;
        public Dictionary<string, int> Earned, Spent;
        public void SetDifficulty(int difficulty) { Difficulty = difficulty; }
        public void SetEarned(Dictionary<string, int> earned) { Earned = earned; }
        public void SetSpent(Dictionary<string, int> spent) { Spent = spent; }
        public void SetSuccessfulCompletion(bool success) { Success = success; }
    }

    public class ActiveUser
    {
        public void SetUserData(string key, object value) { Analytics.Record("user " + key + "=" + value); }
    }

    public static class Analytics
    {
        static readonly ActiveUser s_user = new ActiveUser();

        /// <summary>What the game told the analytics, oldest first.</summary>
        public static readonly List<string> Events = new List<string>();

        internal static void Record(string what)
        {
            Events.Add(what);
            Debug.Log("DevToDev: " + what);
        }

        public static ActiveUser ActiveUser { get { return s_user; } }
        /// <summary>
        /// Initialize does nothing and keeps no keys here, while the real SDK starts its session
        /// with them.
        /// </summary>
        public static void Initialize(string appKey, string secretKey) { }
        public static void CurrentLevel(int level) { Record("current_level " + level); }
        public static void LevelUp(int level, Dictionary<string, int> resources) { Record("level_up " + level); }
        public static void CustomEvent(string eventName) { Record(eventName); }
        public static void CustomEvent(string eventName, CustomEventParams eventParams) { Record(eventName + " " + eventParams); }
        public static void StartProgressionEvent(string locationName, LocationEventParams eventParams) { Record("progression_start " + locationName); }
        public static void EndProgressionEvent(string locationName, LocationEventParams eventParams) { Record("progression_end " + locationName + " " + eventParams.Success); }
        public static void RealPayment(string transactionId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) { Record("real_payment " + inAppName + " " + transactionId); }
        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency) { Record("in_app_purchase " + purchaseType + " " + purchasePrice + " " + purchaseCurrency); }
    }

    public static class PushManager
    {
        public static Action<IDictionary<string, string>> PushReceived { get; set; }
        public static Action<PushMessage, ActionButton> PushOpened { get; set; }
        public static Action<string> PushTokenFailed { get; set; }
        public static Action<string> PushTokenReceived { get; set; }
        public static bool PushNotificationsEnabled { get; set; }
    }
}
