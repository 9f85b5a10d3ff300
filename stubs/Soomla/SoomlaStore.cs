// Stand-in for the store API of Soomla.Store (Soomla billing plugin). No billing here: every balance is 0 and a
// buy never completes; only a test's own call to StoreInventory.Test_GiveItem grants an item.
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
        internal static List<VirtualItem> _Items = new List<VirtualItem>();

        /// <summary>Replaces the known items.</summary>
        public static void Save(List<VirtualItem> virtualItems, bool saveToDB)
        {
            lock (StoreInventory._Lock) _Items = virtualItems.ToList();
        }
    }

    public static class StoreInventory
    {
        internal static readonly object _Lock = new object();
        private static readonly Dictionary<string, int> _Balances = new Dictionary<string, int>();

        /// <summary>0 unless a test granted the item.</summary>
        public static int GetItemBalance(string itemId)
        {
            lock (_Lock) return _Balances.TryGetValue(itemId, out int b) ? b : 0;
        }

        /// <summary>No billing: the purchase is not completed and no balance event is raised.</summary>
        public static void BuyItem(string itemId)
        {
            UnityEngine.Debug.Log("Soomla: BuyItem(" + itemId + "): no billing here, not purchased");
        }

        /// <summary>FOR TESTS ONLY (no game code calls it): grants <paramref name="amount"/> of the item and
        /// raises OnGoodBalanceChanged as the real store does after a purchase.</summary>
        public static void Test_GiveItem(string itemId, int amount)
        {
            VirtualGood good;
            int balance;
            lock (_Lock)
            {
                _Balances[itemId] = balance = (_Balances.TryGetValue(itemId, out int b) ? b : 0) + amount;
                good = StoreInfo._Items.OfType<VirtualGood>().FirstOrDefault(a => a.ItemId == itemId);
            }
            StoreEvents.OnGoodBalanceChanged(good, balance, amount);
        }
    }
}
