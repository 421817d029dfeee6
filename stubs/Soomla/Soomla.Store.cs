// Stand-in for the Soomla store SDK (Soomla.Store): the store's items come from the game's
// IStoreAssets; there is no market here, so every market purchase starts and then ends as
// cancelled through StoreEvents. Only a test's own call (SoomlaStore.TestMarkNextPurchasePaid)
// makes the next purchase end as paid.
using System;
using System.Collections.Generic;
using System.Globalization;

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

    public class VirtualItemNotFoundException : Exception
    {
        public VirtualItemNotFoundException(string lookupBy, string lookupVal)
            : base("Virtual item was not found when searching with " + lookupBy + "=" + lookupVal) { }
    }

    public abstract class VirtualItem
    {
        public string Name, Description, ItemId;
        protected VirtualItem(string name, string description, string itemId) { Name = name; Description = description; ItemId = itemId; }
        public override string ToString() => GetType().Name + "(" + ItemId + ")";
    }

    public class VirtualCategory { }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    public abstract class PurchaseType { }

    /// <summary>An item priced on the market. With no market here the price shown is the declared one, in USD.</summary>
    public class MarketItem
    {
        public string ProductId;
        public double Price;
        public string MarketPriceAndCurrency => "$" + Price.ToString("0.00", CultureInfo.InvariantCulture);
        public long MarketPriceMicros => (long)Math.Round(Price * 1000000);
        public string MarketCurrencyCode => "USD";
        public MarketItem(string productId, double price) { ProductId = productId; Price = price; }
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem;
        public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem(productId, price); }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;
        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId) { PurchaseType = purchaseType; }
    }

    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount;
        public string CurrencyItemId;
        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType) { CurrencyAmount = currencyAmount; CurrencyItemId = currencyItemId; }
    }

    public static class StoreEvents
    {
        public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketRefund = delegate { };
        public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
        public static Action OnRestoreTransactionsStarted = delegate { };
        public static Action<bool> OnRestoreTransactionsFinished = delegate { };
        public static Action<int> OnUnexpectedStoreError = delegate { };
        public static Action OnIabServiceStarted = delegate { };
        public static Action OnIabServiceStopped = delegate { };
    }

    public static class SoomlaStore
    {
        internal static Dictionary<string, PurchasableVirtualItem> ById = new Dictionary<string, PurchasableVirtualItem>();
        internal static Dictionary<string, PurchasableVirtualItem> ByProductId = new Dictionary<string, PurchasableVirtualItem>();
        internal static Queue<Dictionary<string, string>> PaidPurchases = new Queue<Dictionary<string, string>>();

        /// <summary>Reads the game's store assets; the items are then found by item id and market product id.</summary>
        public static bool Initialize(IStoreAssets storeAssets)
        {
            if (storeAssets == null) return false;
            ById.Clear();
            ByProductId.Clear();
            var items = new List<PurchasableVirtualItem>();
            // Only the currency packs and goods are read here; the assets' currencies, categories
            // and version are never asked for, unlike Soomla, which keeps all of them in its store
            // info.
            items.AddRange(storeAssets.GetCurrencyPacks() ?? new VirtualCurrencyPack[0]);
            items.AddRange(storeAssets.GetGoods() ?? new VirtualGood[0]);
            foreach (var item in items)
            {
                ById[item.ItemId] = item;
                if (item.PurchaseType is PurchaseWithMarket pwm) ByProductId[pwm.MarketItem.ProductId] = item;
            }
            return true;
        }

        /// <summary>For tests only: the next market purchase ends as paid, with this receipt data.</summary>
        public static void TestMarkNextPurchasePaid(Dictionary<string, string> extra = null)
        {
            PaidPurchases.Enqueue(extra ?? new Dictionary<string, string>());
        }
    }

    public static class StoreInfo
    {
        public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
        {
            if (productId != null && SoomlaStore.ByProductId.TryGetValue(productId, out var item)) return item;
            throw new VirtualItemNotFoundException("productId", productId);
        }
    }

    public static class StoreInventory
    {
        /// <summary>Starts a market purchase of the item; with no market it ends cancelled (paid only after a test's call).</summary>
        public static void BuyItem(string itemId)
        {
            // Any item found takes the market path below, whatever its PurchaseType; Soomla asks
            // the market only for items priced with PurchaseWithMarket and buys the others with
            // virtual currency, through its item purchase events rather than these market ones.
            if (itemId == null || !SoomlaStore.ById.TryGetValue(itemId, out var item))
                throw new VirtualItemNotFoundException("itemId", itemId);
            StoreEvents.OnMarketPurchaseStarted(item);
            if (SoomlaStore.PaidPurchases.Count > 0)
                StoreEvents.OnMarketPurchase(item, string.Empty, SoomlaStore.PaidPurchases.Dequeue());
            else
                StoreEvents.OnMarketPurchaseCancelled(item);
        }
    }
}
