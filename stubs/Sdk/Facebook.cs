// Stand-in for the Facebook SDK (Facebook.Unity): Init answers on a later frame; purchases logged are recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static readonly List<string> LoggedPurchases = new List<string>();

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            LeanTween.delayedCall(0, () =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp() { Debug.Log("Facebook: ActivateApp"); }

        /// <summary>
        /// Only amount and currency are kept here; the real SDK sends a purchase app event with the
        /// parameters.
        /// </summary>
        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            LoggedPurchases.Add(logPurchase + " " + currency);
        }
    }
}
