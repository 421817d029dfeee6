/*
 * Kinds of device identifier, a listener given both the old and new cheat authorisation states,
 * and a serializable billing channel type.
 */
using System;

namespace QuabeRex
{
    /// <summary>
    /// 设备标识类型
    /// </summary>
    public enum DeviceIDType
    {
        UnityID = 0,
        IDFA = 1,
        IDFV = 2,
        AAID = 3,
        GUID = 4,
    }

    /// <summary>
    /// 作弊授权变化监听
    /// </summary>
    public interface MTCheatListener
    {
        void OnAuthorChanged(bool beforeAuthorized, bool newAuthorized);
    }

    /// <summary>
    /// 支付渠道类型
    /// </summary>
    [Serializable]
    public enum PurchaseBillingChannelType
    {
        defalut = 0,
        google = 1,
        iOS = 2,
    }
}
