// Stands in for Unity IAP (UnityEngine.Purchasing): products, the store controller and its listener.
// Plain stand-in of a store that answers unpaid: it initializes with the products asked for, and
// every purchase is declined unless a test has marked it paid with StoreSimulator.MarkPaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>How a product is bought.</summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    /// <summary>Why the store could not start.</summary>
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }

    /// <summary>Why a purchase failed.</summary>
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
    }

    /// <summary>Whether the game has finished with a purchase.</summary>
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

    /// <summary>A product's identity in the catalogue.</summary>
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }

        public string storeSpecificId { get; }

        public ProductType type { get; }
    }

    /// <summary>What the store tells about a product. The stand-in has no prices: the title is the id and the price "-".</summary>
    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
        }

        public string localizedPriceString { get; }

        public string localizedTitle { get; }
    }

    /// <summary>A product of the store; it holds a receipt once bought.</summary>
    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata("-", definition.id);
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        public bool availableToPurchase => true;

        public bool hasReceipt => receipt != null;

        public string receipt { get; internal set; }

        public string transactionID { get; internal set; }
    }

    /// <summary>The store's products.</summary>
    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; }

        /// <summary>The product with this id or store-specific id, or null.</summary>
        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id || p.definition.storeSpecificId == id);
        }
    }

    /// <summary>The purchase handed to the listener.</summary>
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    /// <summary>The store as the game uses it after initialization.</summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    /// <summary>Marker of a store-specific extension.</summary>
    public interface IStoreExtension
    {
    }

    /// <summary>Gives the store-specific extensions.</summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>The App Store's extra calls.</summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>The game's side of the store: told of initialization and of each purchase.</summary>
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    /// <summary>A store module (the platform's billing).</summary>
    public interface IPurchasingModule
    {
    }

    /// <summary>The module for the platform's standard store.</summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    /// <summary>The catalogue to initialize the store with.</summary>
    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            _products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    /// <summary>Starts the store.</summary>
    public static class UnityPurchasing
    {
        /// <summary>Calls listener.OnInitialized at once with the products of the builder.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreSimulator(listener, builder._products.Select(d => new Product(d)).ToArray());
            listener.OnInitialized(store, store);
        }
    }
}
