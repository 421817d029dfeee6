/*
 * Loads a table of HardLevelItem entries, each with an id, a pass rate and a hard rate, from
 * GameConfig into a lazily created shared instance. Init reads the single top-level object. It
 * records every entry both in items, keyed by its config key, and in keys, in enumeration order.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;
using System;
[Serializable]
public class HardLevelItem
{
    public int id;
    public float passRate;
    public float hardRate;
}
/// <summary>
/// Hard等级随机的概率配置表
/// </summary>
public class HardLevelConfig
{

    private static HardLevelConfig instance;
    public static HardLevelConfig Current
    {
        get
        {
            if (instance == null)
            {
                instance = new HardLevelConfig();
            }
            return instance;
        }
    }

    //用于随机的配置
    public List<string> keys;
    public Dictionary<string, HardLevelItem> items;

    public void Init()
    {
        string enumKey = ConfEnumsFileEnum.HardLevel.ToString();
        Dictionary<string, MTJSONObject> json = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(enumKey, false).dict;

        if (json.Count != 1)
        {
            Debug.LogError("HardLevelConfig::Init: Config should has only one object.");
        }

        Dictionary<string, MTJSONObject>.Enumerator ie = json.GetEnumerator();
        ie.MoveNext();
        Dictionary<string, MTJSONObject> json1 = ie.Current.Value.dict;
        // An empty table leaves keys and items untouched, null if never loaded.
        if (json1.Count > 0)
        {
            keys = new List<string>(json1.Count);
            items = new Dictionary<string, HardLevelItem>();
            ie = json1.GetEnumerator();
            while (ie.MoveNext())
            {
                string key = ie.Current.Key;
                Dictionary<string, MTJSONObject> val = ie.Current.Value.dict;

                HardLevelItem item = new HardLevelItem();
                item.id = val["id"].i;
                item.passRate = val["passRate"].f;
                item.hardRate = val["hardRate"].f;
                // keys and items are filled together, so each key in keys has a matching entry in
                // items.
                keys.Add(key);
                items.Add(key, item);
            }
        }
    }



}
