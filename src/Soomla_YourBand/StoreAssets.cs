/*
 * Supplies the Soomla store catalog: version 1, no currencies, packs or categories, and one
 * lifetime good per bundle whose Id exceeds 1.
 */
using Soomla.Store;
using System.Linq;

namespace Soomla_YourBand
{
    public class StoreAssets : IStoreAssets
    {
        public int GetVersion()
        {
            return 1;
        }

        public VirtualCurrency[] GetCurrencies()
        {
            return new VirtualCurrency[] { };
        }

        public VirtualGood[] GetGoods()
        {
            var result = new VirtualGood[] {};
            BLL.DataManager.Bundles_Actions((data) =>
            {
                if (data != null)
                    result = data.Where(a1 => a1.Id > 1).Select(a1 => new LifetimeVG(a1.Text, string.Empty, a1.Auto_Store_ProductId, new PurchaseWithMarket(a1.Auto_Store_ProductId, 0.0))).ToArray();

                return false;
            });

            return result;
        }

        public VirtualCurrencyPack[] GetCurrencyPacks()
        {
            return new VirtualCurrencyPack[] { };
        }

        public VirtualCategory[] GetCategories()
        {
            return new VirtualCategory[] { };
        }
    }
}
