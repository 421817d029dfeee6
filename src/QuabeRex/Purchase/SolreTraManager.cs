/*
 * Keeps one persistent purchase manager that loads a platform component from a prefab, hands it
 * one purchase at a time, and relays the platform's callbacks to the caller's listener. Init must
 * succeed before PurchaseItem or the price queries reach the platform; until then prices come from
 * the static defaults. A purchase keeps its key, source and listener until a cancel, error or
 * finish callback ends it through ResetPurchaseInfo, which notifies the listener and clears that
 * state. On finish, if a billing item can be built, the manager polls for a server result before
 * reporting.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QuabeRex.Purchase;

namespace QuabeRex.Purchase
{
    public class SolreTraManager : MonoBehaviour
    {
        /// <summary>
        /// Fallbacks returned by the price queries when no platform is loaded, the key is empty, or
        /// the platform gives no price; the double and cent values stay 0 unless assigned
        /// elsewhere.
        /// </summary>
        public static string DEFAULT_PRICEOFITEM_STRING = string.Empty;
        public static double DEFAULT_PRICEOFITEM_DOUBLE;
        public static int DEFAULT_PRICEOFITEM_CENT;
        public static string DEFAULT_PRICEOFITEM_CURRENCY = "USD";

        private static SolreTraManager _instance;

        public bool debugInfo = false;
        /// <summary>
        /// Seconds the server-check coroutine polls before giving up with CheckTimeOut; at 0 or
        /// less the loop never runs and the result is CheckTimeOut at once.
        /// </summary>
        public float waitServerCheckTimeLength = 10f;
        public string mtIPurchasePlatfomPath = "SolreTraManager/MTIPurchasePlatformItem";

        private MTIPurchasePlatform _purchasePlatform;

        private SolreTraManagerPurchaseListener _currPurchaseListener = null;
        //缓存上次购买物品的id,做防止多次购买检测
        private string _currPurchaseKey = string.Empty;
        //购买物品的来源入口/购买类型
        private string _purchaseSourceVia = string.Empty;

        public string PurchaseSourceVia
        {
            get { return _purchaseSourceVia; }
        }

        public static SolreTraManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Only the first successful call takes effect, because a later call returns once a
        /// platform exists; if the prefab fails to load, the platform stays null and Init can be
        /// retried. The debug flag is copied into the info before the platform's own Init sees it.
        /// </summary>
        public void Init(MTIPurchasePlatformInfo purchasePlatformInfo)
        {
            if (debugInfo)
            {
                Debug.Log(string.Format("[MTPayManager]Init:\tpayPlatform = {0}", _purchasePlatform));
            }

            if (_purchasePlatform != null)
            {
                Debug.LogWarning("[MTPayManager]Init:\tpayPlatform != null, has Init");
                return;
            }

            purchasePlatformInfo.debugInfo = debugInfo;

            GameObject purchasePlatformPrefab = ResourceUtils.Load<GameObject>(mtIPurchasePlatfomPath);
            if (purchasePlatformPrefab == null)
            {
                return;
            }

            // 实例化对象
            GameObject mtIPayPlatformGo = GameObject.Instantiate(purchasePlatformPrefab) as GameObject;

            _purchasePlatform = mtIPayPlatformGo.GetComponent<MTIPurchasePlatform>();
            if (_purchasePlatform != null)
            {
                // Parenting moves the platform under this object, which Awake marks
                // DontDestroyOnLoad, so it survives scene loads with the manager.
                _purchasePlatform.transform.SetParent(transform);

                // Handlers are attached before the platform's Init so any callback it raises
                // during Init reaches this manager.
                _purchasePlatform.onPurchaseCancelled += OnPurchaseCancelled;
                _purchasePlatform.onPurchaseError += OnPurchaseError;
                _purchasePlatform.onPurchaseFinished += OnPurchaseFinished;
                _purchasePlatform.onPurchaseStarted += OnPurchaseStarted;

                _purchasePlatform.Init(purchasePlatformInfo);

            }
            else
            {
                Debug.LogWarning("[MTPayManager]Init:\tpayPlatform != null");
            }

        }

        public void PurchaseItem(string key, string source, SolreTraManagerPurchaseListener listener)
        {
            if (_purchasePlatform != null)
            {
                // An empty stored key means no purchase is pending; while one is, further requests
                // are dropped without telling their listener. Example: PurchaseItem("a") then
                // PurchaseItem("b") before any callback sends only "a" to the platform.
                if (_currPurchaseKey.Length == 0 && !string.IsNullOrEmpty(key))
                {
                    _currPurchaseKey = key;
                    _purchaseSourceVia = source;
                    _currPurchaseListener = listener;
                    _purchasePlatform.PurchaseItem(_currPurchaseKey);
                }
            }
        }

        //获取商品价格标签
        public string PriceStringOfItem(string key)
        {
            if (_purchasePlatform != null && !string.IsNullOrEmpty(key))
            {
                string priceString = _purchasePlatform.PriceStringOfItem(key);
                if (!string.IsNullOrEmpty(priceString))
                {
                    return priceString;
                }
            }

            return DEFAULT_PRICEOFITEM_STRING;
        }

        /// <summary>
        /// Returns true only when the platform reports a price; otherwise it outputs the default
        /// cents and currency (0 and "USD" unless changed) and returns false.
        /// </summary>
        public bool PriceCentsAndCurrencyOfItem(string key, out int cents, out string currency)
        {
            if (_purchasePlatform != null && !string.IsNullOrEmpty(key))
            {
                bool result = _purchasePlatform.PriceCentsAndCurrencyOfItem(key, out cents, out currency);
                if (result)
                {
                    return true;
                }
            }

            cents = DEFAULT_PRICEOFITEM_CENT;
            currency = DEFAULT_PRICEOFITEM_CURRENCY;
            return false;
        }

        public double PriceDoubleOfItem(string key)
        {
            if (debugInfo)
            {
                Debug.Log(string.Format("[MTPayManager]PriceDoubleOfItem:\tpayPlatform = {0}, key = {1}", _purchasePlatform, key ?? string.Empty));
            }

            if (_purchasePlatform != null && !string.IsNullOrEmpty(key))
            {
                // Unlike the string query, the platform's value is returned as given, even when it
                // is zero.
                return _purchasePlatform.PriceDoubleOfItem(key);
            }

            return DEFAULT_PRICEOFITEM_DOUBLE;
        }

        void Awake()
        {
            // A second instance destroys its whole GameObject, so the first one stays the
            // singleton.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            DontDestroyOnLoad(gameObject);
        }

        private IEnumerator WaitServerPurchaseCheck(string key)
        {
            float count = waitServerCheckTimeLength;
            PurchaseResult result = null;

            SolreTraResult purchaseRes = SolreTraResult.CheckTimeOut;
            // Each frame polls once for a result; the countdown uses unscaled time when timeScale
            // is 0 so the wait still ends while the game is paused. With 10 seconds and
            // 0.02-second frames, that is about 500 polls.
            while (count > 0)
            {
                result = PurchaseBillingHelper.Instance.GetFristPurchaseResult(key, false);
                if (result != null)
                {
                    break;
                }

                if (Time.timeScale > 0)
                {
                    count -= Time.deltaTime;
                }
                else
                {
                    count -= Time.unscaledDeltaTime;
                }
                yield return null;
            }

            if (result != null)
            {
                DebugEx.Log("MTPayManager", string.Format("WaitServerPurchaseCheck:  count = {0}, result.code = {1}", count, result.code), ColorEx.DarkGreen, true);

                // A code of 0 counts as success and any other code as Failed; no result at all
                // leaves CheckTimeOut.
                if (result.code == 0)
                {
                    purchaseRes = SolreTraResult.Succ;
                }
                else
                {
                    purchaseRes = SolreTraResult.Failed;
                }
            }
            else
            {
                DebugEx.Log("MTPayManager", string.Format("WaitServerPurchaseCheck:  count = {0}, result = null", count), ColorEx.DarkGreen, true);
            }

            ResetPurchaseInfo(purchaseRes);

        }

        /// <summary>
        /// The listener receives the stored key rather than the callback's key; clearing afterwards
        /// frees the slot so PurchaseItem accepts a new purchase.
        /// </summary>
        private void ResetPurchaseInfo(SolreTraResult result)
        {
            if (_currPurchaseListener != null)
            {
                _currPurchaseListener.OnPurchaseFinished(_currPurchaseKey, result);
            }

            _currPurchaseListener = null;
            _currPurchaseKey = string.Empty;
            _purchaseSourceVia = string.Empty;

        }

        public void OnPurchaseStarted(string key)
        {
            if (debugInfo)
            {
                Debug.Log(string.Format("[MTPayManager]OnPurchaseStarted:\tpayPlatform = {0}, key = {1}", _purchasePlatform, key ?? string.Empty));
            }

            // Starting does not clear any state, so the purchase remains pending until a cancel,
            // error or finish callback arrives.
            if (_currPurchaseListener != null)
            {
                _currPurchaseListener.OnPurchaseStarted(key);
            }
        }

        public void OnPurchaseCancelled(string key)
        {
            if (debugInfo)
            {
                Debug.Log(string.Format("[MTPayManager]OnPurchaseCancelled:\tpayPlatform = {0}, key = {1}", _purchasePlatform, key ?? string.Empty));
            }

            ResetPurchaseInfo(SolreTraResult.Cancel);
        }

        public void OnPurchaseError(string key, string errorInfo)
        {
            if (debugInfo)
            {
                Debug.Log(string.Format("[MTPayManager]OnPurchaseError:\tpayPlatform = {0}, key = {1}, errorInfo = {2}", _purchasePlatform, key ?? string.Empty, errorInfo));
            }

            ResetPurchaseInfo(SolreTraResult.Failed);
        }

        public void OnPurchaseFinished(string key, Dictionary<string, string> extra)
        {
            DebugEx.Log("MTIPurchasePlatformUnityIAP", "OnPurchaseFinished", ColorEx.DarkGreen, true);
            PurchaseBillingHelper purchaseBillingHelper = PurchaseBillingHelper.Instance;
            if (purchaseBillingHelper != null)
            {
                PurchaseBillingItem purchaseBillingItem = purchaseBillingHelper.CreatePurchaseBillingItem(key ?? string.Empty, extra);

                if (purchaseBillingItem != null)
                {
                    // The success event fires right after the check is started, before any server
                    // answer; the listener learns the verified result later from the coroutine.
                    purchaseBillingHelper.Check(purchaseBillingItem);
                    StartCoroutine(WaitServerPurchaseCheck(key));
                    EventManager.ExecuteEvent(SolreTraEvent.OnSolreTraFinishedWithoutVerify.ToString(), SolreTraResult.Succ);
                    return;
                }
            }

            //client verify
            EventManager.ExecuteEvent(SolreTraEvent.OnSolreTraFinishedWithoutVerify.ToString(), SolreTraResult.Succ);
            // When no billing helper or item is available, the purchase is reported to the
            // listener as a success immediately.
            ResetPurchaseInfo(SolreTraResult.Succ);
        }
    }
}
