// Stand-in for Unity IAP (UnityEngine.Purchasing). It answers unpaid: initialization succeeds, every
// product reports no receipt, and every purchase fails (OnPurchaseFailed). Nothing grants.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum InitializationFailureReason { }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }
    public interface IExtensionProvider { }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public class Product
    {
        internal Product(string id) { this.id = id; }
        public string id { get; }
        /// <summary>Always false: nothing is ever bought here.</summary>
        public bool hasReceipt => false;
    }
    public class ProductCollection
    {
        internal readonly List<Product> _All = new List<Product>();
        public Product WithID(string id) => _All.FirstOrDefault(p => p.id == id);
    }
    public class PurchaseEventArgs
    {
        /// <summary>
        /// Never set in this stub, so it is always null; Unity IAP fills it with the product being
        /// bought.
        /// </summary>
        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _Instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => _Instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> _Products = new List<Product>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        /// <summary>
        /// The product type is ignored here; Unity IAP keeps it in the product's definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!_Products.Any(p => p.id == id)) _Products.Add(new Product(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initializes at once with the configured products (none owned).</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new Controller(listener);
            controller.products._All.AddRange(builder._Products);
            listener.OnInitialized(controller, new Extensions());
        }

        private class Extensions : IExtensionProvider { }
        private class Controller : IStoreController
        {
            private readonly IStoreListener _Listener;
            public Controller(IStoreListener listener) { _Listener = listener; }
            public ProductCollection products { get; } = new ProductCollection();
            /// <summary>Every purchase fails: PurchasingUnavailable (ProductUnavailable for an unknown id).</summary>
            public void InitiatePurchase(string productId)
            {
                var p = products.WithID(productId);
                _Listener.OnPurchaseFailed(p ?? new Product(productId),
                    p == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable);
            }
            /// <summary>
            /// Empty here, so nothing is confirmed; in Unity IAP this call completes a pending
            /// transaction with the store.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { }
        }
    }
}
