/*
 * Purchase types: item kinds, one event, a listener that is told when a purchase for a key starts
 * and when it finishes, and four results.
 */
namespace QuabeRex.Purchase
{
    /// <summary>
    /// 商品类型
    /// </summary>
    public enum MTIPurchasePlatformItemType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2,
    }

    /// <summary>
    /// 支付事件
    /// </summary>
    public enum SolreTraEvent
    {
        OnSolreTraFinishedWithoutVerify = 0,
    }

    /// <summary>
    /// 支付过程监听
    /// </summary>
    public interface SolreTraManagerPurchaseListener
    {
        void OnPurchaseStarted(string key);
        void OnPurchaseFinished(string key, SolreTraResult result);
    }

    /// <summary>
    /// 支付结果
    /// </summary>
    public enum SolreTraResult
    {
        /// <summary>
        /// Succ is 0, so a default-initialised result reads as success.
        /// </summary>
        Succ = 0,
        Failed = 1,
        Cancel = 2,
        CheckTimeOut = 3,
    }
}
