// Not Unity API: the billing stand-in's store, and the test hook that marks a product paid.
// Plain stand-in: a purchase is declined unless a test has paid for it; it never grants anything itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The store behind UnityPurchasing.Initialize. Each StoreSimulator.MarkPaid(productId) lets one
    /// purchase of that product through: InitiatePurchase then gives the product a receipt and calls
    /// ProcessPurchase; without a mark it calls OnPurchaseFailed with PaymentDeclined. Both happen at once.
    /// </summary>
    public class StoreSimulator : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private static readonly Dictionary<string, int> _paid = new Dictionary<string, int>();
        private static readonly Dictionary<string, IPurchaseReceipt> _receipts = new Dictionary<string, IPurchaseReceipt>();
        private static int _nextTransaction;

        private readonly IStoreListener _listener;

        internal StoreSimulator(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; }

        /// <summary>Test hook: the next purchase of this product id (or store-specific id) is paid.</summary>
        public static void MarkPaid(string productId)
        {
            _paid.TryGetValue(productId, out int count);
            _paid[productId] = count + 1;
        }

        /// <summary>Test hook: forgets the marks not used yet.</summary>
        public static void Reset()
        {
            _paid.Clear();
        }

        /// <summary>The receipt this store issued, or null for one it did not make.</summary>
        internal static IPurchaseReceipt FindReceipt(string receipt)
        {
            if (receipt == null)
            {
                return null;
            }
            _receipts.TryGetValue(receipt, out IPurchaseReceipt found);
            return found;
        }

        public void InitiatePurchase(Product product)
        {
            if (!TakePaid(product.definition.id) && !TakePaid(product.definition.storeSpecificId))
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            string transactionId = "STANDIN." + (++_nextTransaction).ToString(CultureInfo.InvariantCulture);
            string receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + transactionId + "\",\"Payload\":\"" + product.definition.storeSpecificId + "\"}";
            _receipts[receipt] = new GooglePlayReceipt(product.definition.storeSpecificId, transactionId, DateTime.UtcNow);
            product.receipt = receipt;
            product.transactionID = transactionId;
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        /// <summary>Succeeds with nothing to restore.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
        }

        private static bool TakePaid(string id)
        {
            if (!_paid.TryGetValue(id, out int count) || count == 0)
            {
                return false;
            }
            _paid[id] = count - 1;
            return true;
        }
    }
}
