/*
 * Adapts the Soomla store to the MTIPurchasePlatform base. Purchases go to StoreInventory.BuyItem,
 * and prices are read from a product's market item when Soomla has it, otherwise from the base
 * class. Start initializes Soomla with this object as its IStoreAssets and subscribes to store
 * events. The started, cancelled, finished and error events are forwarded through the base Invoke
 * methods, and the others are only logged when _info.debugInfo is set. The asset catalog declares
 * no currencies, goods or categories, only one currency pack per entry in _info.items.
 */
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;

namespace QuabeRex.Purchase
{
    /// <summary>
    /// Acts as its own store-assets provider, so Soomla's catalog comes from _info through the
    /// explicit interface methods below.
    /// </summary>
    public class MTIPurchasePlatformSoomlaStore : MTIPurchasePlatform, Soomla.Store.IStoreAssets
    {
        public override void PurchaseItem(string key)
        {
            StoreInventory.BuyItem(key);
        }

        public override string PriceStringOfItem(string key)
        {
            try
            {
                // A null result and VirtualItemNotFoundException both lead to the base price
                // string.
                PurchasableVirtualItem pvi = StoreInfo.GetPurchasableItemWithProductId(key);
                if (pvi != null)
                    return ((Soomla.Store.PurchaseWithMarket)pvi.PurchaseType).MarketItem.MarketPriceAndCurrency;
            }
            catch (VirtualItemNotFoundException)
            {
            }
            return base.PriceStringOfItem(key);
        }
        public override bool PriceCentsAndCurrencyOfItem(string key, out int cents, out string currency)
        {
            try
            {
                PurchasableVirtualItem pvi = StoreInfo.GetPurchasableItemWithProductId(key);
                if (pvi != null)
                {
                    var marketItem = ((Soomla.Store.PurchaseWithMarket)pvi.PurchaseType).MarketItem;
                    // Micros are millionths of the currency unit, so dividing by 10000 gives
                    // hundredths; for example, 1990000 micros becomes 199.
                    cents = (int)(marketItem.MarketPriceMicros / 10000);
                    currency = marketItem.MarketCurrencyCode; 
                    return true;
                }
            }
            catch (VirtualItemNotFoundException)
            {
            }
            // The out values then come from the base implementation.
            return base.PriceCentsAndCurrencyOfItem(key, out cents, out currency);
        }

        public override double PriceDoubleOfItem(string key)
        {
            PurchasableVirtualItem pvi = StoreInfo.GetPurchasableItemWithProductId(key);
            if (pvi != null)
                return ((Soomla.Store.PurchaseWithMarket)pvi.PurchaseType).MarketItem.Price;
            return base.PriceDoubleOfItem(key);
        }

        void Start()
        {
            // Passing this makes the explicit IStoreAssets methods below the source of Soomla's
            // catalog.
            bool initRst = SoomlaStore.Initialize(this);
            StoreEvents.OnMarketRefund += onMarketRefund;
            StoreEvents.OnMarketPurchase += onMarketPurchase;
            StoreEvents.OnMarketPurchaseStarted += onMarketPurchaseStarted;
            StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
            StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
            StoreEvents.OnRestoreTransactionsStarted += onRestoreTransactionsStarted;
            StoreEvents.OnRestoreTransactionsFinished += onRestoreTransactionsFinished;
            StoreEvents.OnUnexpectedStoreError += onUnexpectedStoreError;
            StoreEvents.OnIabServiceStarted += onIabServiceStarted;
            StoreEvents.OnIabServiceStopped += onIabServiceStopped;
        }

        /// <summary>
        /// Flattens extra into [key,value] pairs for logging; null gives an empty string.
        /// </summary>
        string DebugLog(Dictionary<string, string> extra)
        {
            string log = string.Empty;
            if (extra != null)
            {
                foreach (KeyValuePair<string, string> ex in extra)
                    log += "["+ex.Key+","+ex.Value+"]";
            }
            return log;
        }

        public void onUnexpectedStoreError(int errorCode)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onUnexpectedStoreError error = " + errorCode);
            // No item id is known here, so the error is forwarded with an empty id and the code as
            // text.
            InvokeOnPurchaseError(string.Empty, string.Format("{0}", errorCode));
        }
        public void onMarketPurchaseStarted(PurchasableVirtualItem pvi)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onMarketPurchaseStarted   pvi = " + pvi);
            InvokeOnPurchaseStarted(pvi.ItemId);
        }
        public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onMarketPurchaseCancelled\tpvi=" + pvi);
            InvokeOnPurchaseCancelled(pvi.ItemId);
        }
        public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onMarketPurchase  pvi = " + pvi.ItemId + ",extra = " + DebugLog(extra) + ", payload = " + payload);
            // extra is passed unchanged to the finished handlers.
            InvokeOnPurchaseFinished(pvi.ItemId, extra);
        }
        public void onMarketRefund(PurchasableVirtualItem pvi)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onMarketRefund\tpvi=" + pvi);
        }

        public void onRestoreTransactionsStarted()
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onRestoreTransactionsStarted");
        }
        public void onRestoreTransactionsFinished(bool success)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onRestoreTransactionsFinished  success=" + success);
        }
        public void onSoomlaStoreInitialized()
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onSoomlaStoreInitialized");
        }
        public void OnMarketItemsRefreshFinished(List<MarketItem> items)
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]OnMarketItemsRefreshFinished");
        }
        public void onIabServiceStarted()
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onIabServiceStarted");
        }
        public void onIabServiceStopped()
        {
            if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]onIabServiceStopped");
        }

        int IStoreAssets.GetVersion()
        {
            return _info.version;
        }

        VirtualCurrency[] IStoreAssets.GetCurrencies()
        {
            return new VirtualCurrency[]{
            };
        }

        VirtualGood[] IStoreAssets.GetGoods()
        {
            return new VirtualGood[]{
            };

        }

        VirtualCurrencyPack[] IStoreAssets.GetCurrencyPacks()
        {
            if(_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]GetCurrencyPacks");
            // The array is sized to the item count and filled in enumeration order.
            VirtualCurrencyPack[] arr = new VirtualCurrencyPack[_info.items.Count];
            int index = 0;
            var it = _info.items.GetEnumerator();
            while (it.MoveNext())
            {
                if (_info.debugInfo) Debug.Log("[MTIPurchasePlatformSoomlaStore]GetCurrencyPacks\tkey = " + it.Current.Key);
                // The item key fills the three text arguments and the market product id, the
                // amount is 0 with no currency id, and defautPrice is the default market price.
                arr[index++] =  new VirtualCurrencyPack(
                    it.Current.Value.key,
                    it.Current.Value.key,
                    it.Current.Value.key,
                    0,
                    string.Empty,
                    new PurchaseWithMarket(it.Current.Value.key, it.Current.Value.defautPrice));
            }
			return arr;
        }

        VirtualCategory[] IStoreAssets.GetCategories()
        {
            return new VirtualCategory[]{
            };
        }
    } 
}
