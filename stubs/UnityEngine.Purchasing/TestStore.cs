// Stand-in for the device's billing service behind UnityEngine.Purchasing: a plain store that answers each
// call in a later frame, as the real one answers asynchronously. It answers unpaid (OnPurchaseFailed with
// PaymentDeclined) unless a test's own call has set TestStore.PayNextPurchases; then it issues a receipt and
// hands the purchase to ProcessPurchase. A paid purchase stays pending until ConfirmPendingPurchase (or a
// Complete answer) and is delivered again on the next Initialize, as is each owned non-consumable (the Android
// store hands them back when it starts, e.g. after a reinstall). Only receipts issued here pass the receipt
// validator (Security.cs); no key material exists anywhere.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public static class TestStore
    {
        /// <summary>Test-only switch: while true the store takes payment for each purchase. Nothing in the game
        /// or the launcher sets it.</summary>
        public static bool PayNextPurchases;

        /// <summary>Product id of every ConfirmPendingPurchase call, in order (tests read it).</summary>
        public static readonly List<string> ConfirmedPurchases = new List<string>();

        private static readonly HashSet<string> issuedReceipts = new HashSet<string>();
        // Paid receipts the game has not finished yet, by product id.
        private static readonly List<KeyValuePair<string, string>> pending = new List<KeyValuePair<string, string>>();
        // Receipts of owned non-consumables and subscriptions, by product id: products come with them.
        private static readonly Dictionary<string, string> owned = new Dictionary<string, string>();

        internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.Products.ToArray();
            StoreFrameRunner.NextFrame(() =>
            {
                if (definitions.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var controller = new StoreController(listener, definitions);
                listener.OnInitialized(controller, controller);
                var delivered = new List<KeyValuePair<string, string>>(pending);
                foreach (var purchase in owned)
                {
                    if (!delivered.Contains(purchase)) delivered.Add(purchase);
                }
                foreach (var purchase in delivered)
                {
                    var product = controller.Find(purchase.Key);
                    if (product != null && (pending.Contains(purchase) || product.definition.type == ProductType.NonConsumable))
                    {
                        product.receipt = purchase.Value;
                        controller.Deliver(product);
                    }
                }
            });
        }

        /// <summary>Test-only: a new device, on which nothing was bought.</summary>
        public static void Reset()
        {
            pending.Clear();
            owned.Clear();
        }

        internal static bool IsIssued(string receipt)
        {
            return receipt != null && issuedReceipts.Contains(receipt);
        }

        internal static bool IssuedFor(string receipt, string productId)
        {
            return IsIssued(receipt) && (string)ReadPayload(receipt)["productId"] == productId;
        }

        internal static JObject ReadPayload(string receipt)
        {
            return JObject.Parse((string)JObject.Parse(receipt)["Payload"]);
        }

        private static string IssueReceipt(Product product)
        {
            var transactionId = "GPA." + Guid.NewGuid().ToString("N");
            var payload = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", transactionId },
                { "packageName", Application.identifier },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseToken", Guid.NewGuid().ToString("N") }
            });
            var receipt = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", transactionId },
                { "Payload", payload }
            });
            issuedReceipts.Add(receipt);
            return receipt;
        }

        private class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public ProductCollection products { get; }

            public StoreController(IStoreListener listener, ProductDefinition[] definitions)
            {
                this.listener = listener;
                var list = new Product[definitions.Length];
                for (int i = 0; i < definitions.Length; i++)
                {
                    list[i] = new Product(definitions[i]);
                    string receipt;
                    if (owned.TryGetValue(definitions[i].id, out receipt))
                    {
                        list[i].receipt = receipt;
                    }
                }
                products = new ProductCollection(list);
            }

            public Product Find(string productId)
            {
                return Array.Find(products.all, p => p.definition.id == productId);
            }

            public void InitiatePurchase(string productId)
            {
                StoreFrameRunner.NextFrame(() =>
                {
                    var product = Find(productId);
                    if (product == null)
                    {
                        listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                        return;
                    }
                    if (!PayNextPurchases)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.receipt = IssueReceipt(product);
                    pending.Add(new KeyValuePair<string, string>(productId, product.receipt));
                    if (product.definition.type != ProductType.Consumable)
                    {
                        owned[productId] = product.receipt;
                    }
                    Deliver(product);
                });
            }

            public void Deliver(Product product)
            {
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                {
                    Finish(product);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                ConfirmedPurchases.Add(product.definition.id);
                Finish(product);
            }

            // The transaction is done; a consumed product no longer holds its receipt.
            private void Finish(Product product)
            {
                pending.RemoveAll(p => p.Value == product.receipt);
                if (product.definition.type == ProductType.Consumable)
                {
                    product.receipt = null;
                }
            }

            public T GetExtension<T>() where T : class
            {
                // This store offers no platform extensions (no Apple ones on this store).
                return this as T;
            }
        }
    }

    /// <summary>Runs the store's answers in a later frame of the engine loop.</summary>
    internal class StoreFrameRunner : MonoBehaviour
    {
        private static StoreFrameRunner runner;
        private readonly List<Action> queued = new List<Action>();

        internal static void NextFrame(Action action)
        {
            if (runner == null)
            {
                var holder = new GameObject("PurchasingStore");
                Object.DontDestroyOnLoad(holder);
                runner = holder.AddComponent<StoreFrameRunner>();
            }
            runner.queued.Add(action);
        }

        private void Update()
        {
            var due = queued.ToArray();
            queued.Clear();
            foreach (var action in due)
            {
                action();
            }
        }
    }
}
