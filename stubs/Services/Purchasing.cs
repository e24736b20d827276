// Stand-in for the in-app purchase service (not the real store): it answers unpaid. A purchase
// is refused unless a test's own call (StandInStore.CompleteNextPurchaseInTest) lets the next
// one complete.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> m_products = new List<Product>();
        public Product WithID(string id) { return m_products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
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

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection m_products = new ProductCollection();

        /// <summary>
        /// Both module arguments are ignored here, so no store is chosen from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // Metadata is not fetched from any store: the title is the product id and every
            // product is purchasable.
            m_products.m_products.Add(new Product
            {
                definition = new ProductDefinition { id = id, type = type },
                metadata = new ProductMetadata { localizedTitle = id },
                availableToPurchase = true,
            });
            return this;
        }
    }

    public static class StandInStore
    {
        internal static bool s_completeNextPurchase;

        // For tests only: the next purchase completes instead of being refused.
        public static void CompleteNextPurchaseInTest() { s_completeNextPurchase = true; }
    }

    public static class UnityPurchasing
    {
        private class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            internal IStoreListener m_listener;
            public ProductCollection products { get; internal set; }

            public void InitiatePurchase(Product product)
            {
                Console.WriteLine("[store stand-in] purchase of " + product.definition.id + " requested");
                if (StandInStore.s_completeNextPurchase)
                {
                    StandInStore.s_completeNextPurchase = false;
                    // The result of ProcessPurchase is ignored, so a Pending answer leaves nothing
                    // pending here, unlike the purchasing library.
                    m_listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            /// <summary>
            /// Reports success at once without replaying any earlier purchase through
            /// ProcessPurchase, as the library does on restore.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { callback?.Invoke(true); }
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Controller controller = new Controller { m_listener = listener, products = builder.m_products };
            // OnInitialized runs synchronously inside Initialize, and OnInitializeFailed is never
            // called here; the purchasing library initializes asynchronously.
            listener.OnInitialized(controller, controller);
        }
    }
}
