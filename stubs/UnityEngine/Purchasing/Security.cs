// Stands in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security).
// Plain stand-in: a receipt is valid only when the billing stand-in issued it.
using System;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>One purchase inside a validated receipt.</summary>
    public interface IPurchaseReceipt
    {
        string transactionID { get; }

        string productID { get; }

        DateTime purchaseDate { get; }
    }

    /// <summary>A Google Play purchase.</summary>
    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID, DateTime purchaseDate)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.purchaseDate = purchaseDate;
        }

        public string productID { get; }

        public string transactionID { get; }

        public DateTime purchaseDate { get; }
    }

    /// <summary>A receipt failed validation.</summary>
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    /// <summary>Checks receipts locally against the stores' keys.</summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        /// <summary>The purchases of a receipt the stand-in store issued; throws for any other.</summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            IPurchaseReceipt found = StoreSimulator.FindReceipt(unityIAPReceipt);
            if (found == null)
            {
                throw new IAPSecurityException("Receipt was not issued by this store");
            }
            return new[] { found };
        }
    }
}
