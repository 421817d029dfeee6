/*
 * Provides a base purchase component whose virtual methods, unless overridden, start no purchase
 * and return fallback prices, plus a settings object handed to it through Init. Subclasses
 * override the purchase and price methods and report outcomes through the protected Invoke
 * helpers, which call the matching public delegate only when a handler is assigned. _info stays
 * null until Init is called.
 */
using System.Collections.Generic;

using UnityEngine;

namespace QuabeRex.Purchase
{
	public class MTIPurchasePlatformInfo
	{
		public bool debugInfo;
		public int version;
		/// <summary>
		/// Starts empty, so a new info object has no items rather than a null map.
		/// </summary>
		public Dictionary<string, MTIPurchasePlatformItem> items = new Dictionary<string, MTIPurchasePlatformItem>();
	}

	public class MTIPurchasePlatform : MonoBehaviour
	{
		public delegate void OnPurchaseStarted(string key);
		public delegate void OnPurchaseCancelled(string key);
		public delegate void OnPurchaseError(string key, string errorInfo);
		public delegate void OnPurchaseFinished(string key, Dictionary<string, string> extra);

		public OnPurchaseStarted onPurchaseStarted;
		public OnPurchaseCancelled onPurchaseCancelled;
		public OnPurchaseError onPurchaseError;
		public OnPurchaseFinished onPurchaseFinished;

		protected MTIPurchasePlatformInfo _info;


		public virtual void Init(MTIPurchasePlatformInfo info)
		{
			_info = info;
		}
		public virtual void PurchaseItem(string key)
		{
		}
		public virtual string PriceStringOfItem(string key)
		{
			return SolreTraManager.DEFAULT_PRICEOFITEM_STRING;
		}
		/// <summary>
		/// The base version returns false alongside the default cents and currency, so callers can
		/// tell no real price is known.
		/// </summary>
		public virtual bool PriceCentsAndCurrencyOfItem(string key, out int cents, out string currency)
		{
			cents = SolreTraManager.DEFAULT_PRICEOFITEM_CENT;
			currency = SolreTraManager.DEFAULT_PRICEOFITEM_CURRENCY;
			return false;
		}
		public virtual double PriceDoubleOfItem(string key)
		{
			return SolreTraManager.DEFAULT_PRICEOFITEM_DOUBLE;
		}

		protected void InvokeOnPurchaseStarted(string key)
		{
			// Skips the call when no handler is assigned, avoiding a NullReferenceException; the
			// other helpers follow the same pattern.
			if (onPurchaseStarted != null)
				onPurchaseStarted(key);
		}
		protected void InvokeOnPurchaseCancelled(string key)
		{
			if (onPurchaseCancelled != null)
				onPurchaseCancelled(key);
		}
		protected void InvokeOnPurchaseError(string key, string errorInfo)
		{
			if (onPurchaseError != null)
				onPurchaseError(key, errorInfo);
		}
		protected void InvokeOnPurchaseFinished(string key, Dictionary<string, string> extra)
		{
			if (onPurchaseFinished != null)
				onPurchaseFinished(key, extra);
		}
	}
}
