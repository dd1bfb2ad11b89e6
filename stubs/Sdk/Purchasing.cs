// Stand-in for Unity IAP (UnityEngine.Purchasing) and its receipt validation (UnityEngine.Purchasing.Security).
// The store answers on a later frame: initialisation with the products that the builder added, priced from the
// store's own price list (its console's, by product id); a purchase
// answers unpaid (OnPurchaseFailed). Only a test's own call (StandInStore.AnswerNextPurchasePaid) makes it answer
// paid, with the receipt that the test gives. CrossPlatformValidator really validates: a Google Play receipt's
// signature is checked against the Google key, its package against the bundle id. GooglePlayTangle and
// AppleTangle (generated per game by the IAP obfuscator from the store keys) hold no key here, so every
// receipt is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(decimal price) { localizedPrice = price; }
        /// <summary>
        /// A bare invariant number such as "1.99", with no currency symbol, unlike the store's
        /// formatted price string.
        /// </summary>
        public string localizedPriceString { get { return localizedPrice.ToString(CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Always USD here, whatever the store's currency.
        /// </summary>
        public string isoCurrencyCode { get { return "USD"; } }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        /// <summary>
        /// The price comes from the fixed list, and an id missing from it throws
        /// KeyNotFoundException; Unity IAP takes prices from the store.
        /// </summary>
        internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata(StandInStore.s_prices[definition.id]); }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true here; the real flag depends on the store's answer.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> m_products;
        internal ProductCollection(List<Product> products) { m_products = products; }
        public Product[] all { get { return m_products.ToArray(); } }
        public Product WithID(string id) { return m_products.Find(p => p.definition.id == id); }
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule first, params StandardPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = new StandInStore(listener, builder.m_products);
            // Always succeeds here: OnInitializeFailed is never called, and every added product is
            // listed.
            LeanTween.delayedCall(0, () => listener.OnInitialized(store, store));
        }
    }

    /// <summary>The store's stand-in: no payment can be made; a purchase answers unpaid.</summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        /// <summary>The prices set in the store's console, in USD, by product id.</summary>
        internal static readonly Dictionary<string, decimal> s_prices = new Dictionary<string, decimal>
        {
            { "com.ixlera.solitaire2018coins200", 1.99m }, { "com.ixlera.solitaire2018coins450", 3.99m }, { "com.ixlera.solitaire2018coins850", 6.99m },
            { "com.ixlera.solitaire2018coins2500", 19.99m }, { "com.ixlera.solitaire2018coins6000", 39.99m },
            { "com.ixlera.solitaire2018storeoffer1", 1.99m }, { "com.ixlera.solitaire2018storeoffer2", 1.99m }, { "com.ixlera.solitaire2018storeoffer3", 1.99m },
            { "com.ixlera.solitaire2018storeoffer4", 1.99m }, { "com.ixlera.solitaire2018storeoffer5", 1.99m }, { "com.ixlera.solitaire2018storeoffer6", 1.99m },
            { "com.ixlera.solitaire2018starter", 1.99m }, { "com.ixlera.solitaire2018coinsoffer1", 1.99m }, { "com.ixlera.solitaire2018coinsoffer2", 1.99m },
            { "com.ixlera.solitaire2018coinsoffer3", 1.99m },
        };
        static string s_nextPaidReceipt;
        static int s_transactions;
        readonly IStoreListener m_listener;

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            m_listener = listener;
            products = new ProductCollection(definitions.ConvertAll(d => new Product(d)));
        }

        /// <summary>For a test only: the next purchase answers paid, carrying this receipt.</summary>
        public static void AnswerNextPurchasePaid(string receipt) { s_nextPaidReceipt = receipt; }

        public ProductCollection products { get; private set; }

        /// <summary>
        /// With no receipt set, the purchase fails as PaymentDeclined after 0.5 s. The receipt is
        /// taken and cleared at call time, so it serves one purchase only.
        /// </summary>
        public void InitiatePurchase(Product product)
        {
            string receipt = s_nextPaidReceipt;
            s_nextPaidReceipt = null;
            LeanTween.delayedCall(0.5f, () =>
            {
                if (receipt == null)
                {
                    Debug.Log("Store: purchase of " + product.definition.id + " not paid");
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                Product paid = new Product(product.definition) { receipt = receipt, transactionID = "stand-in-" + (++s_transactions) };
                // The returned result is ignored: Pending does not hold the purchase for a later
                // ConfirmPendingPurchase as it does in Unity IAP.
                m_listener.ProcessPurchase(new PurchaseEventArgs(paid));
            });
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

        /// <summary>
        /// Always reports false, as a failed restore, and restores nothing.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) { LeanTween.delayedCall(0, () => callback(false)); }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }

    public class InvalidReceiptDataException : IAPSecurityException { public InvalidReceiptDataException(string m) : base(m) { } }
    public class InvalidPublicKeyException : IAPSecurityException { public InvalidPublicKeyException(string m) : base(m) { } }
    public class InvalidSignatureException : IAPSecurityException { public InvalidSignatureException(string m) : base(m) { } }
    public class InvalidBundleIdException : IAPSecurityException { public InvalidBundleIdException(string m) : base(m) { } }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string packageName { get; internal set; }
    }

    /// <summary>The game's Google Play key, made by the IAP obfuscator; none is made here.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    /// <summary>Apple's root certificate, made by the IAP obfuscator; none is made here.</summary>
    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] m_googlePublicKey;
        readonly byte[] m_appleRootCert;
        readonly string m_bundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            m_googlePublicKey = googlePublicKey;
            m_appleRootCert = appleRootCert;
            m_bundleId = appBundleId;
        }

        /// <summary>Checks a unified receipt {"Store","TransactionID","Payload"}; throws an IAPSecurityException
        /// when it is malformed, unsigned by the store's key, or for another app.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JsonElement root;
            try
            {
                root = JsonDocument.Parse(unityIAPReceipt ?? "").RootElement;
            }
            catch (JsonException e)
            {
                throw new InvalidReceiptDataException("receipt is not JSON: " + e.Message);
            }
            string store = Get(root, "Store");
            if (store == "GooglePlay") return new IPurchaseReceipt[] { ValidateGoogle(Get(root, "Payload")) };
            if (store == "AppleAppStore" || store == "MacAppStore")
            {
                if (m_appleRootCert == null || m_appleRootCert.Length == 0) throw new InvalidPublicKeyException("no Apple root certificate");
                // Apple receipts are always refused after the certificate check; the real
                // validator parses and checks them.
                throw new InvalidReceiptDataException("Apple receipts are not accepted by this validator");
            }
            throw new InvalidReceiptDataException("unknown store: " + store);
        }

        GooglePlayReceipt ValidateGoogle(string payload)
        {
            JsonElement p;
            try
            {
                p = JsonDocument.Parse(payload ?? "").RootElement;
            }
            catch (JsonException e)
            {
                throw new InvalidReceiptDataException("payload is not JSON: " + e.Message);
            }
            string json = Get(p, "json"), signature = Get(p, "signature");
            using (RSA rsa = RSA.Create())
            {
                try
                {
                    rsa.ImportSubjectPublicKeyInfo(m_googlePublicKey, out _);
                }
                catch (CryptographicException)
                {
                    throw new InvalidPublicKeyException("no valid Google Play public key");
                }
                byte[] sig;
                try
                {
                    sig = Convert.FromBase64String(signature ?? "");
                }
                catch (FormatException)
                {
                    throw new InvalidSignatureException("signature is not base64");
                }
                if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json ?? ""), sig, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)) throw new InvalidSignatureException("bad signature");
            }
            JsonElement data = JsonDocument.Parse(json).RootElement;
            GooglePlayReceipt receipt = new GooglePlayReceipt { productID = Get(data, "productId"), transactionID = Get(data, "orderId"), packageName = Get(data, "packageName") };
            if (receipt.packageName != m_bundleId) throw new InvalidBundleIdException("receipt is for " + receipt.packageName);
            return receipt;
        }

        static string Get(JsonElement e, string name)
        {
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out JsonElement v)) throw new InvalidReceiptDataException("receipt has no " + name);
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }
    }
}
