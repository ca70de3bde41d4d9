// Stand-in for the purchasing package's receipt validation (UnityEngine.Purchasing.Security): the
// cross-platform validator, the parsed receipt types and the generated key classes. The key classes hold NO
// key material (empty data). The validator accepts only receipts that the stand-in store (TestStore.cs) itself
// issued for this app, and throws IAPSecurityException for any other receipt.
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        internal IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; }
        public string transactionID { get; }
        public string purchaseToken { get; }
        public DateTime purchaseDate { get; }

        internal GooglePlayReceipt(string productID, string transactionID, string purchaseToken, DateTime purchaseDate)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.purchaseToken = purchaseToken;
            this.purchaseDate = purchaseDate;
        }
    }

    /// <summary>The App Store's receipt; the stand-in store issues Google Play receipts only.</summary>
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; }
        public string transactionID { get; }
        public string originalTransactionIdentifier { get; }
        public DateTime originalPurchaseDate { get; }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class CrossPlatformValidator
    {
        private readonly string appId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            appId = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!TestStore.IsIssued(unityIAPReceipt))
            {
                throw new IAPSecurityException("Receipt was not issued by the store");
            }
            var payload = TestStore.ReadPayload(unityIAPReceipt);
            if ((string)payload["packageName"] != appId)
            {
                throw new IAPSecurityException("Receipt is for another app");
            }
            return new IPurchaseReceipt[]
            {
                new GooglePlayReceipt(
                    (string)payload["productId"],
                    (string)payload["orderId"],
                    (string)payload["purchaseToken"],
                    DateTimeOffset.FromUnixTimeMilliseconds((long)payload["purchaseTime"]).UtcDateTime)
            };
        }
    }
}
