/*
 * Connects Unity IAP to the game's bundles. Initialize registers every bundle's store product id
 * as non-consumable and starts Unity IAP with this object as listener. OnInitialized then keeps
 * the controller and raises OnStoreInitialized. Until that happens, GetItemBalance reports 0 and
 * BuyItem does nothing. Completed and failed purchases both raise OnStoreProductsStateChanged so
 * listeners can read balances again.
 */
using System;

namespace Shared
{
    public class StoreManager_UnityIAP : UnityEngine.Purchasing.IStoreListener
    {
        public event EventHandler OnStoreInitialized;
        public event EventHandler OnStoreProductsStateChanged;

        private UnityEngine.Purchasing.IStoreController controller;
        private UnityEngine.Purchasing.IExtensionProvider extensions;

        public void Initialize()
        {
            var module = UnityEngine.Purchasing.StandardPurchasingModule.Instance();

            var builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(module);
            // Every bundle given to the callback is added, with no filtering by id.
            BLL.DataManager.Bundles_Actions((data) =>
            {
                foreach (var a in data)
                {
                    builder.AddProduct(a.Auto_Store_ProductId, UnityEngine.Purchasing.ProductType.NonConsumable);
                }
                return false;
            });

            UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;

            OnStoreInitialized?.Invoke(this, EventArgs.Empty);
        }

        public void OnInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason error)
        {
        }

        public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs e)
        {
            // Confirms the purchase and reports Complete, so Unity IAP treats it as finished;
            // ownership then shows through the product receipt that GetItemBalance reads.
            this.controller.ConfirmPendingPurchase(e.purchasedProduct);

            OnStoreProductsStateChanged?.Invoke(this, EventArgs.Empty);
            return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(UnityEngine.Purchasing.Product i, UnityEngine.Purchasing.PurchaseFailureReason p)
        {
            OnStoreProductsStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public int GetItemBalance(string itemId)
        {
            if (this.controller == null)
                return 0;
            var p = this.controller.products.WithID(itemId);
            // Non-consumables give only 0 or 1: an unknown id or a product without a receipt
            // yields 0, an owned one yields 1.
            return p != null && p.hasReceipt ? 1 : 0;
        }

        public void BuyItem(string itemId)
        {
            if (this.controller == null)
                return;
            this.controller.InitiatePurchase(itemId);
        }
    }
}
