// Stand-in for the engine's in-app purchasing package (UnityEngine.Purchasing): the catalogue builder, the
// store listener/controller contract, products with their definition, metadata and receipt, and the
// subscription reader. The billing itself is the plain stand-in store in TestStore.cs.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    /// <summary>
    /// The package's enum has more reasons, such as UserCancelled and Unknown; this stub has only
    /// these three.
    /// </summary>
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
        PaymentDeclined
    }

    /// <summary>
    /// The package also has PurchasingUnavailable and AppNotKnown; this stub fails only with
    /// NoProductsAvailable.
    /// </summary>
    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    /// <summary>Store-side texts and price. The stand-in store has no price list: the price is 0, shown as the store
    /// formats a price, and the description is blank.</summary>
    public class ProductMetadata
    {
        public string localizedPriceString { get { return localizedPrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture); } }
        public string localizedDescription { get; } = string.Empty;
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        internal ProductCollection(Product[] products)
        {
            all = products;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions
    {
        Dictionary<string, string> GetIntroductoryPriceDictionary();
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            TestStore.Initialize(listener, builder);
        }
    }

    /// <summary>
    /// The package's Result also has Unsupported; this stub answers only True or False.
    /// </summary>
    public enum Result
    {
        True,
        False
    }

    /// <summary>Reads a subscription's state from its receipt: subscribed only with a receipt that this
    /// store issued for that subscription product.</summary>
    public class SubscriptionManager
    {
        private readonly Product product;

        public SubscriptionManager(Product product, string introPriceJson)
        {
            this.product = product;
        }

        public SubscriptionInfo getSubscriptionInfo()
        {
            // With no receipt this stub answers False, where the package's manager throws.
            bool subscribed = product != null && product.definition.type == ProductType.Subscription
                && TestStore.IssuedFor(product.receipt, product.definition.id);
            return new SubscriptionInfo(subscribed);
        }
    }

    public class SubscriptionInfo
    {
        private readonly bool subscribed;

        internal SubscriptionInfo(bool subscribed)
        {
            this.subscribed = subscribed;
        }

        public Result isSubscribed()
        {
            return subscribed ? Result.True : Result.False;
        }
    }
}
