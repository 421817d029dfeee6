/*
 * Holds the player's saved sale state: the last activity id opened, the chosen sale entry, whether
 * it was bought, and a purchase that is still in progress. Every property setter marks the user
 * data dirty, so any change is queued for saving. SerializeToJson writes all six values under
 * fixed keys, and DeserializeFromJson reads them back through the same setters.
 */
using QuabeRex.Utils;

public class OnlineSaleDataModel : IDataModel
{
    private int lastOpenedId = 0;
    private bool todayFirstShow = true;
    private bool hasBuy = false;
    /// <summary>
    /// Defaults to 1; OnlineSaleManager overwrites it with the server's item id when an activity
    /// opens.
    /// </summary>
    private int itemId = 1;
    private bool inBuyProgress = false;
    private string lastBuyItemKey = string.Empty;

    public int LastOpenedId
    {
        get
        {
            return lastOpenedId;
        }
        set
        {
            lastOpenedId = value;
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public bool TodayFirstShow
    {
        get
        {
            return todayFirstShow;
        }
        set
        {
            todayFirstShow = value;
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public bool HasBuy
    {
        get
        {
            return hasBuy;
        }
        set
        {
            hasBuy = value;
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public int ItemId
    {
        get
        {
            return itemId;
        }
        set
        {
            itemId = value;
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public bool InBuyProgress
    {
        get
        {
            return inBuyProgress;
        }
        set
        {
            inBuyProgress = value;
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public string LastBuyItemKey
    {
        get
        {
            return lastBuyItemKey;
        }
        set
        {
            lastBuyItemKey = value;
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public MTJSONObject SerializeToJson(bool syncToServer)
    {
        var json = MTJSONObject.CreateDict();
        json.Add("LastOpenedId", LastOpenedId);
        json.Add("TodayFirstShow", TodayFirstShow);
        json.Add("HasBuy", HasBuy);
        json.Add("ItemId", ItemId);
        json.Add("InBuyProgress", InBuyProgress);
        json.Add("LastBuyItemKey", LastBuyItemKey);
        return json;
    }

    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        // Only local saves are applied; server sync data and non-dictionary input are ignored. A
        // key missing from the JSON keeps the current value.
        if (json.isDict && !syncFromServer)
        {
            LastOpenedId = json.GetInt("LastOpenedId", LastOpenedId);
            TodayFirstShow = json.GetBool("TodayFirstShow", TodayFirstShow);
            HasBuy = json.GetBool("HasBuy", HasBuy);
            ItemId = json.GetInt("ItemId", ItemId);
            InBuyProgress = json.GetBool("InBuyProgress", InBuyProgress);
            LastBuyItemKey = json.GetString("LastBuyItemKey", LastBuyItemKey);
        }
    }

    /// <summary>
    /// Called by OnlineSaleManager.OpenActivity, so a new activity starts with no purchase recorded
    /// and the default item id.
    /// </summary>
    public void Reset()
    {
        TodayFirstShow = true;
        LastOpenedId = 0;
        HasBuy = false;
        ItemId = 1;
        InBuyProgress = false;
        LastBuyItemKey = string.Empty;
    }
}
