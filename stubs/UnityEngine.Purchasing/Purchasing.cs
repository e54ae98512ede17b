// Stand-in for Unity IAP (UnityEngine.Purchasing) and the Google Play billing store behind it.
// The store answers unpaid: every purchase fails unless a test's own call to
// StandardPurchasingModule.ApproveNextPurchase approved that product first; nothing else
// approves one. An approved purchase gets a receipt signed with the store's key (see
// Security.cs); non-consumables bought keep their receipt for later initializations.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Initialize builds a Store from the builder's definitions, pricing each one from the static
    /// listing and handing owned products their kept receipt. InitiatePurchase then checks
    /// availability, ownership and the approval list in that order before it signs a receipt.
    /// Approvals and ownership are static and shared by every Store until Reset, and the signing
    /// key lasts for the whole process.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined, DuplicateTransaction }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
        void OnInitializeFailed(InitializationFailureReason _error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _args);
        void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product _product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> _callback);
        void RegisterPurchaseDeferredListener(Action<Product> _callback);
    }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedPriceString;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool availableToPurchase;
        public string receipt;
        public bool hasReceipt { get { return receipt != null; } }
    }

    public class ProductCollection
    {
        public Product[] all;

        public Product WithID(string _id)
        {
            return Array.Find(all, p => p.definition.id == _id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product _product)
        {
            purchasedProduct = _product;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// The modules are ignored; this only starts an empty product list.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule _module, params IPurchasingModule[] _more)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string _id, ProductType _type)
        {
            definitions.Add(new ProductDefinition { id = _id, type = _type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// The listener is called synchronously, before Initialize returns, whereas Unity IAP
        /// reports initialization later.
        /// </summary>
        public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
        {
            StandardPurchasingModule.Store store = new StandardPurchasingModule.Store(_listener, _builder.definitions);
            if (Array.TrueForAll(store.products.all, p => !p.availableToPurchase))
            {
                _listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            _listener.OnInitialized(store, store);
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>The store's listing of the game's products and their prices.</summary>
        static readonly Dictionary<string, string> listing = new Dictionary<string, string>
        {
            { "synthium_package_1", "$0.99" },
            { "synthium_package_2", "$4.99" },
            { "synthium_package_3", "$9.99" },
            { "synthium_package_4", "$19.99" },
            { "synthium_package_5", "$49.99" },
            { "remove_ads", "$2.99" }
        };

        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        static readonly List<string> approved = new List<string>();
        static readonly Dictionary<string, string> owned = new Dictionary<string, string>();
        internal static readonly RSA key = RSA.Create(2048);

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }

        /// <summary>Called by tests only: the player pays for the next purchase of this product.</summary>
        internal static void ApproveNextPurchase(string _productId)
        {
            approved.Add(_productId);
        }

        /// <summary>Called by tests only: a new player account, owning nothing and with nothing approved.</summary>
        public static void Reset()
        {
            approved.Clear();
            owned.Clear();
        }

        static string SignedReceipt(string _productId)
        {
            string order = "GPA." + Guid.NewGuid().ToString("N");
            string json = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "orderId", order }, { "packageName", Application.bundleIdentifier }, { "productId", _productId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }
            });
            byte[] signature = key.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            string payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", json }, { "signature", Convert.ToBase64String(signature) } });
            return JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "TransactionID", order }, { "Payload", payload } });
        }

        internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; private set; }

            public Store(IStoreListener _listener, List<ProductDefinition> _definitions)
            {
                listener = _listener;
                products = new ProductCollection { all = new Product[_definitions.Count] };
                for (int i = 0; i < _definitions.Count; i++)
                {
                    string price, receipt;
                    listing.TryGetValue(_definitions[i].id, out price);
                    owned.TryGetValue(_definitions[i].id, out receipt);
                    products.all[i] = new Product
                    {
                        definition = _definitions[i],
                        metadata = new ProductMetadata { localizedPriceString = price ?? "" },
                        availableToPurchase = price != null,
                        receipt = receipt
                    };
                }
            }

            /// <summary>
            /// The listener hears the outcome before this method returns, unlike Unity IAP, which
            /// answers later, and the value ProcessPurchase returns is not used.
            /// </summary>
            public void InitiatePurchase(Product _product)
            {
                if (_product == null || !_product.availableToPurchase)
                {
                    listener.OnPurchaseFailed(_product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                string id = _product.definition.id;
                if (owned.ContainsKey(id))
                {
                    listener.OnPurchaseFailed(_product, PurchaseFailureReason.DuplicateTransaction);
                    return;
                }
                if (!approved.Remove(id))
                {
                    listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                _product.receipt = SignedReceipt(id);
                if (_product.definition.type == ProductType.NonConsumable)
                {
                    owned[id] = _product.receipt;
                }
                listener.ProcessPurchase(new PurchaseEventArgs(_product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            /// <summary>Hands every owned product to the game again, then reports success.</summary>
            public void RestoreTransactions(Action<bool> _callback)
            {
                foreach (Product product in products.all)
                {
                    string receipt;
                    if (owned.TryGetValue(product.definition.id, out receipt))
                    {
                        product.receipt = receipt;
                        listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                }
                _callback(true);
            }

            /// <summary>
            /// Never calls the callback, because no purchase is ever deferred in this stub; Unity
            /// calls it when a purchase awaits approval.
            /// </summary>
            public void RegisterPurchaseDeferredListener(Action<Product> _callback)
            {
            }
        }
    }
}
