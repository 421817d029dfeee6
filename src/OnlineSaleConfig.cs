/*
 * Loads the sale entries from the OnLineSale game config into a lazily created singleton list.
 * Init expects one top-level object whose children are the individual entries. It reads fixed
 * fields from each entry into an OnlineSaleItem and appends it to items. The manager, entry icon
 * and popup then look up entries by id.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public class OnlineSaleConfig
{
    private static OnlineSaleConfig instance = null;

    public static OnlineSaleConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new OnlineSaleConfig();
            }
            return instance;
        }
    }

    /// <summary>
    /// Init only appends, so each call adds another full copy of the entries.
    /// </summary>
    public List<OnlineSaleItem> items = new List<OnlineSaleItem>();

    public void Init()
    {
        var filename = ConfEnumsFileEnum.OnLineSale.ToString();
        var orgJson = GameConfig.Instance.GetConfig(filename).dict;
        if (orgJson != null)
        {
            // More than one top-level object is only logged; just the first one is read.
            if (orgJson.Count != 1)
            {
                Debug.LogErrorFormat("[{0}] config should has only one object", this.GetType().ToString());
            }
            var enmr = orgJson.GetEnumerator();
            enmr.MoveNext();
            var l1 = enmr.Current.Value.dict;
            if (l1.Count > 0)
            {
                enmr = l1.GetEnumerator();
                while (enmr.MoveNext())
                {
                    var item = new OnlineSaleItem();
                    var l2 = enmr.Current.Value.dict;
                    // These fields are read with the dictionary indexer, so an entry missing any
                    // of them throws. Only saleTitle is optional.
                    item.id = l2["id"].i;
                    if (l2.ContainsKey("saleTitle"))
                    {
                        // Without saleTitle the item keeps its default title key.
                        item.title = l2["saleTitle"].s;
                    }
                    item.intro = l2["saleIntro"].s;
                    item.content = l2["saleContent"].s;
                    // The discount is read as an integer percent and stored as a float; the popup
                    // divides it by 100.
                    item.discount = l2["discount"].i;
                    item.skin = l2["saleSkin"].s;
                    items.Add(item);
                }
            }
        }
        else
        {
            Debug.LogErrorFormat("[{0}] config == null", this.GetType().ToString());
        }
    }
}

/// <summary>
/// Plain data for one sale entry. The title has a default language key, and the other strings
/// default to empty.
/// </summary>
public class OnlineSaleItem
{
    private int _id;
    private string _title = "limitedTimeSale.dailySale";
    private string _intro = string.Empty;
    private string _content = string.Empty;
    private float _discount;
    private string _skin = string.Empty;

    public int id
    {
        get {
            return _id;
        }
        set {
            _id = value;
        }
    }

    public string title
    {
        get {
            return _title;
        }
        set {
            _title = value;
        }
    }

    public string intro
    {
        get {
            return _intro;
        }
        set {
            _intro = value;
        }
    }

    public string content
    {
        get {
            return _content;
        }
        set {
            _content = value;
        }
    }

    public float discount
    {
        get {
            return _discount;
        }
        set {
            _discount = value;
        }
    }

    public string skin
    {
        get {
            return _skin;
        }
        set {
            _skin = value;
        }
    }

    public override string ToString()
    {
        return string.Format("[OnlineSaleItem: id={0}, title={1}, intro={2}, content={3}, discount={4}, skin={5}]", id, title, intro, content, discount, skin);
    }
}
