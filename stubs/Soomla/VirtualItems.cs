// Stand-in for the item types of Soomla.Store (Soomla billing plugin): the store's goods as described by the game.
namespace Soomla.Store
{
    public abstract class VirtualItem
    {
        protected VirtualItem(string name, string description, string itemId) { ItemId = itemId; }
        public string ItemId { get; private set; }
    }

    public abstract class VirtualGood : VirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId) { }
    }

    /// <summary>A good bought once and kept for ever.</summary>
    public class LifetimeVG : VirtualGood
    {
        public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public abstract class PurchaseType { }

    /// <summary>Bought through the market (Google Play); there is no market here.</summary>
    public class PurchaseWithMarket : PurchaseType
    {
        public PurchaseWithMarket(string productId, double price) { }
    }

    public class VirtualCurrency { }
    public class VirtualCurrencyPack { }
    public class VirtualCategory { }
}
