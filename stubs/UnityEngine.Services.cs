// Stand-in for the game engine's service modules: Analytics (prints each event), Advertisements
// (an ad service that has no ad ready), Purchasing (a billing service that answers unpaid) and the
// sign-in and leaderboard service behind Social (prints each report).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Unity's Analytics.CustomEvent sends the event to the analytics service and returns an
        /// AnalyticsResult; this stub only logs the name, drops eventData and returns nothing.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("Analytics: " + customEventName);
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>No ad can be fetched here.</summary>
        public static bool IsReady(string placementId) { return false; }

        /// <summary>
        /// Unity shows the ad and reports the viewer's result; this stub shows nothing and calls
        /// back at once with Failed.
        /// </summary>
        public static void Show(string placementId, ShowOptions options) { options?.resultCallback?.Invoke(ShowResult.Failed); }
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class Product
    {
        public string id;
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return this; }
    }

    /// <summary>
    /// Every purchase is answered unpaid, unless a test's own call to ApproveNextPurchase lets the
    /// next one through.
    /// </summary>
    public static class UnityPurchasing
    {
        private static bool approveNext;

        /// <summary>
        /// Unity IAP initializes asynchronously and fetches the products from the store; this calls
        /// OnInitialized at once, ignores the builder and passes null extensions.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            listener.OnInitialized(new Store(listener), null);
        }

        public static void ApproveNextPurchase() { approveNext = true; }

        private class Store : IStoreController
        {
            private readonly IStoreListener listener;

            public Store(IStoreListener listener) { this.listener = listener; }

            public void InitiatePurchase(string productId)
            {
                var product = new Product { id = productId };
                if (approveNext)
                {
                    approveNext = false;
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }
                else
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    /// <summary>Signs the local user in on request, prints what was reported and keeps it.</summary>
    public static class Social
    {
        private static LocalUser user = new LocalUser();

        public static readonly List<KeyValuePair<string, double>> Reported = new List<KeyValuePair<string, double>>();

        public static ILocalUser localUser { get { return user; } }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Reported.Add(new KeyValuePair<string, double>(board, score));
            Debug.Log("Social: " + board + " " + score);
            callback(true);
        }

        public static void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            Reported.Add(new KeyValuePair<string, double>(achievementId, progress));
            Debug.Log("Social: " + achievementId + " " + progress);
            callback(true);
        }

        /// <summary>
        /// Unity opens the platform's achievements view; here nothing happens.
        /// </summary>
        public static void ShowAchievementsUI() { }

        internal static void SignOut()
        {
            user = new LocalUser();
            Reported.Clear();
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                callback(true);
            }
        }
    }
}
