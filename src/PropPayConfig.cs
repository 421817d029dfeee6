/*
 * Loads purchasable prop offers from the PropPay config into a lazily created singleton and
 * answers lookups by id and type. Init fills items from the first top-level object only; until it
 * runs, GetPropPayItem returns an empty list. Each offer carries a quantity, a price type and a
 * price, and PropPayItem.DebugLog formats all five fields into one line.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;

[System.Serializable]
public class PropPayItem {
    public int id;
    public int type;
    public int num;
    public int priceType;
    public int price;

    public string DebugLog () {
        return string.Format("[PropPayItem] id = {0}, type = {1}, num = {2}, priceType = {3}, price = {4}", id, type, num, priceType, price);
    }
}

public class PropPayConfig {
    private static PropPayConfig _instance;
    public List<PropPayItem> items;

    public static PropPayConfig Current {
        get {
            if(_instance == null) {
                _instance = new PropPayConfig();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The constructor is private, so Current is the only way to obtain an instance.
    /// </summary>
    private PropPayConfig () {

    }
    /// <summary>
    /// Returns a new list of every offer matching both id and type, sorted by ascending price when
    /// order is true. For example, prices 30, 10, 20 come back as 10, 20, 30. List.Sort is not
    /// stable, so offers with equal prices may come in any order.
    /// </summary>
    public List<PropPayItem> GetPropPayItem(int id, int type, bool order)
    {
        List<PropPayItem> list = new List<PropPayItem>();
        if (null != items)
        {
            foreach (PropPayItem item in items)
            {
                if (item.id == id && item.type == type)
                {
                    list.Add(item);
                }
            }
        }
        if (order)
        {
            list.Sort((PropPayItem x, PropPayItem y) =>
            {
                return x.price.CompareTo(y.price);
            });
        }
        return list;
    }
    public void Init() {
        string confName = ConfEnumsFileEnum.PropPay.ToString();
        Dictionary<string, MTJSONObject> confDict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(confName).dict;
        if (confDict != null) {
            if (confDict.Count != 1) {
                Debug.LogError("PropPayConfig::Init: Config should has only one object.");
            }
            foreach (KeyValuePair<string, MTJSONObject> p in confDict) {
                Dictionary<string, MTJSONObject> itemDict = p.Value.dict;
                // An empty object leaves items untouched, so an earlier load survives; only an
                // error is logged.
                if(itemDict.Count > 0) {
                    items = new List<PropPayItem>(itemDict.Count);
                    foreach (KeyValuePair<string, MTJSONObject> p2 in itemDict) {
                        Dictionary<string, MTJSONObject> data = p2.Value.dict;
                        PropPayItem item = new PropPayItem();
                        item.id = data["id"].i;
                        item.type = data["type"].i;
                        item.num = data["num"].i;
                        item.priceType = data["priceType"].i;
                        item.price = data["price"].i;
                        items.Add(item);
                    }
                }else {
                    Debug.LogError("PropPayConfig::Init: Config has no items.");
                }
                // The break limits parsing to the first top-level object even when the count check
                // above failed.
                break;
            }
        }else {
            Debug.LogError("PropPayConfig::Init: Config is null.");
        }
    }
}
