/*
 * Static wrapper over the Soomla store. The static constructor runs before first use of the class
 * and forwards Soomla's store-initialized and balance-changed events to its own events. The
 * forwarded events carry a null sender and empty arguments, dropping the item and amount details.
 * Initialize starts the store with StoreAssets, Refresh saves the goods list to StoreInfo, and the
 * balance and purchase calls pass straight through.
 */
using System;
using System.Linq;
using Soomla_YourBand;

namespace BLL
{
	public static class StoreManager
	{
		static StoreManager()
		{
			Soomla.Store.StoreEvents.OnSoomlaStoreInitialized += () =>
				{
					if (OnInitialized != null)
					{
						OnInitialized(null, EventArgs.Empty);
					}
				};
			Soomla.Store.StoreEvents.OnGoodBalanceChanged += (vg, balance, amountAdded) =>
				{
					if (OnGoodBalanceChanged != null)
					{
						OnGoodBalanceChanged(null, EventArgs.Empty);
					}
				};
		}

		public static event EventHandler OnInitialized;
		public static event EventHandler OnGoodBalanceChanged;

		public static void Initialize()
		{
			Soomla.Store.SoomlaStore.Initialize(new StoreAssets());
		}

		public static void Refresh()
		{
			LogManager.Log("Soomla -> RefreshInventory");
			Soomla.Store.StoreInfo.Save(new StoreAssets().GetGoods().Cast<Soomla.Store.VirtualItem>().ToList(), true);
		}

		public static int GetItemBalance(string itemId)
		{
			return Soomla.Store.StoreInventory.GetItemBalance(itemId);
		}
		public static void BuyItem(string itemId)
		{
			Soomla.Store.StoreInventory.BuyItem(itemId);
		}
	}
}
