using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

#region FreeGiftBoxParam

/// <summary>
/// Show data for the free gift box: the gift type plus either a callback run afterwards or a start
/// position to fly from.
/// </summary>
public class FreeGiftBoxParam
{
    public FreeGiftGainType giftType;
    public Action CallbackDelegate;
    public Vector2 startPos;
    public FreeGiftBoxParam(FreeGiftGainType type, Action callback = null)
    {
        giftType = type;
        CallbackDelegate = callback;
    }

    /// <summary>
    /// The position form leaves the callback null, so nothing runs after the box closes.
    /// </summary>
    public FreeGiftBoxParam(FreeGiftGainType type, Vector2 pos)
    {
        giftType = type;
        CallbackDelegate = null;
        startPos = pos;
    }
}
#endregion

[Serializable]
public class FreeGiftAwardItem
{
    public Image awardIcon;
    public Text awardNum;
}
