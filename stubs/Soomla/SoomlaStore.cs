// Stand-in for the store API of Soomla.Store (Soomla billing plugin). No billing here: every balance is 0 and a
// buy never completes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public static class StoreEvents
    {
        public static Action OnSoomlaStoreInitialized = delegate { };
        /// <summary>(good, balance, amountAdded).</summary>
        public static Action<VirtualGood, int, int> OnGoodBalanceChanged = delegate { };
    }

    public static class SoomlaStore
    {
        /// <summary>Takes the game's goods and raises OnSoomlaStoreInitialized.</summary>
        public static void Initialize(IStoreAssets storeAssets)
        {
            StoreInfo.Save(storeAssets.GetGoods().Cast<VirtualItem>().ToList(), true);
            StoreEvents.OnSoomlaStoreInitialized();
        }
    }

    public static class StoreInfo
    {
        /// <summary>Takes the known items; with no billing, nothing here reads them.</summary>
        public static void Save(List<VirtualItem> virtualItems, bool saveToDB) { }
    }

    public static class StoreInventory
    {
        /// <summary>0: no item is ever bought here.</summary>
        public static int GetItemBalance(string itemId) { return 0; }

        /// <summary>No billing: the purchase is not completed and no balance event is raised.</summary>
        public static void BuyItem(string itemId)
        {
            UnityEngine.Debug.Log("Soomla: BuyItem(" + itemId + "): no billing here, not purchased");
        }
    }
}
