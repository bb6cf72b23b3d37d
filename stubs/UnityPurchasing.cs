// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): plain, not the vendor's code.
// A billing stand-in: initialising hands the listener the builder's products at once; a purchase
// always answers unpaid (PaymentDeclined). Only a test's own call, UnityPurchasing.ApproveForTest,
// completes one: the product gets a Google Play style receipt and the listener's ProcessPurchase runs.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = id;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    // Placeholder store data: every product costs 0.99 USD.
    public class ProductMetadata
    {
        public string isoCurrencyCode
        {
            get { return "USD"; }
        }

        public decimal localizedPrice
        {
            get { return 0.99m; }
        }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            this.metadata = new ProductMetadata();
            this.availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true in this stub. In Unity it depends on the store's product data.
        /// </summary>
        public bool availableToPurchase { get; private set; }
        // Null until the product is bought.
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> all = new List<Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions)
            {
                all.Add(new Product(definition));
            }
        }

        // Null when no product has that id.
        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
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
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored here, while Unity's builder takes its store configuration
        /// from the module.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private static IStoreListener listener;
        private static StoreController controller;
        private static int transactionCount;

        public static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder)
        {
            listener = storeListener;
            controller = new StoreController(new ProductCollection(builder.definitions));
            Debug.Log("UnityPurchasing: initialised with " + builder.definitions.Count + " products");
            // The listener gets OnInitialized before Initialize returns and never gets
            // OnInitializeFailed. In Unity, initialisation finishes asynchronously and can fail.
            listener.OnInitialized(controller, new ExtensionProvider());
        }

        // For tests: approves a purchase of the product, as the store would after payment. The product
        // gets its receipt and the listener from the last Initialize gets ProcessPurchase.
        public static PurchaseProcessingResult ApproveForTest(string productId)
        {
            Product product = controller == null ? null : controller.products.WithID(productId);
            if (product == null)
            {
                throw new InvalidOperationException("UnityPurchasing: no initialised product " + productId);
            }
            transactionCount++;
            string transactionId = "TEST-" + transactionCount;
            string purchaseJson = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", transactionId },
                { "productId", productId },
                { "purchaseState", 0 }
            });
            string payload = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "json", purchaseJson },
                { "signature", "test-signature" }
            });
            product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", transactionId },
                { "Payload", payload }
            });
            Debug.Log("UnityPurchasing: purchase of " + productId + " approved (" + transactionId + ")");
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        private class StoreController : IStoreController
        {
            public StoreController(ProductCollection products)
            {
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            // Nobody pays here: every purchase fails as declined.
            public void InitiatePurchase(Product product)
            {
                Debug.Log("UnityPurchasing: purchase of " + product.definition.id + " declined (no payment)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        private class ExtensionProvider : IExtensionProvider
        {
        }
    }
}
