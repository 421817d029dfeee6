/*
 * Tracks timed start-bomb rewards, each tied to an activity countdown keyed by a FunctionType slot
 * counted up from LimitedStartPropA. LimitedPropMgr holds the list in a static field. Reading
 * LimitedPropModels first drops entries whose countdown has run out, then renumbers the rest so
 * the slots stay packed from A upward. AddLimitedStartProp registers a new activity in the next
 * slot, UpdateLimitedProps shows one UI slot per remaining model, and the list round-trips through
 * JSON only when sync is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Utils;
using DG.Tweening;

/// <summary>
/// UI references for one slot: the root object that UpdateLimitedProps toggles, the award sprite
/// and the countdown text.
/// </summary>
[Serializable]
public class LimitedPropObj
{
    public GameObject           obj;
    public Image                icon;
    public Text                 countdown;
}
public class LimitedPropModel
{
    public FunctionType funcType;
    public int index;
    
    public List<SystemAwardItem> props
    {
        get
        {
            return StartBombConfig.Instance.items[index].awards;
        }
    }
    
    /// <summary>
    /// Returns -1 when ActivityMgr has no activity for funcType, so Expired is true then as well as
    /// at zero or below.
    /// </summary>
    public int Countdown
    {
        get
        {
            var activityModel = ActivityMgr.Get(funcType);
            return activityModel == null ? -1 : activityModel.Countdown;
        }
    }
    
    public bool Expired 
    {
        get
        {
            return Countdown <= 0;
        }
    }
    
    public LimitedPropModel(MTJSONObject json)
    {
        funcType = (FunctionType)json.GetInt("funcType");
        index = json.GetInt("index", index);
    }
    
    public LimitedPropModel(int _index, FunctionType type = FunctionType.LimitedStartPropA, List<SystemAwardItem> _props = null)
    {
        funcType = type;
        index = _index;
    }
	
	public LimitedPropModel DeserializeFromJson (MTJSONObject curJson)
	{
		funcType = (FunctionType)curJson.GetInt("funcType");
		index = curJson.GetInt("index");

		return this;
	}
	
	public MTJSONObject SerializeToJson()
	{
		MTJSONObject jsonList = MTJSONObject.CreateDict();
		jsonList.Add("funcType", (int)funcType);
		jsonList.Add("index", index);

		return jsonList;
	}
}

public class LimitedPropMgr
{
    static List<LimitedPropModel> limitedStartProps = new List<LimitedPropModel>();
    
    public static List<LimitedPropModel> LimitedPropModels
    {
        get
        {
            Update();
            return limitedStartProps;
        }
    }
    
    public static bool IsLimitedStartPropsEnough
    {
        get
        {
            // Enough means at least two unexpired entries.
            return LimitedPropModels.Count >= 2;
        }
    }

    public static bool HadGainPropByIndex(int index)
    {
        // Each loop check reads LimitedPropModels, which reruns the expiry pass; the result is
        // true if any live entry has that award index.
        for(int i = 0; i < LimitedPropModels.Count; ++i)
        {
            if(LimitedPropModels[i].index == index)
            {
                return true;
            }
        }
        return false;
    }
    
    private static void Update()
    {
        if (limitedStartProps.Count > 0)
        {
            // Removing from the end backwards keeps the positions of entries not yet visited
            // valid.
            for (int i = limitedStartProps.Count - 1; i >= 0; --i)
            {
                var lProp = limitedStartProps[i];
                if (lProp.Expired)
                {
                    limitedStartProps.RemoveAt(i);
                }
            }
            
            // If slots A, B and C exist and A expired, the old B becomes A and the old C becomes
            // B. ActivityMgr.Replace gets the old and new FunctionType before funcType is updated,
            // so the model and its activity keep the same key.
            for(int i = 0; i < limitedStartProps.Count;++i)
            {
                var lProp = limitedStartProps[i];
                FunctionType proFunc = GetLSPFuncType(i);
                ActivityMgr.Replace(lProp.funcType,proFunc);
                lProp.funcType = proFunc;
            }
        }
    }
    
    public static void AddLimitedStartProp(int cd, int index)
	{
        // The next slot is the current count, so two entries give LimitedStartPropA + 2. The count
        // is read from the raw list, without the expiry pass.
        FunctionType type = GetLSPFuncType(limitedStartProps.Count);
        // The activity starts at the current UTC time in seconds and runs for cd.
        ActivityMgr.Set(type, TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds), cd,true);
        limitedStartProps.Add(new LimitedPropModel(index,type));
	}
    
    private static FunctionType GetLSPFuncType(int index)
    {
        int typeInt = (int)FunctionType.LimitedStartPropA + index;
        return (FunctionType)typeInt;
    }
    public static void DeserializeFromJson (MTJSONObject curJson, bool updateJson, bool sync)
    {
        if(!sync)
        {
            MTJSONObject pJson = curJson.Get("limitedStartProps");
            if(pJson != null)
            {
                List<MTJSONObject> list = pJson.list;
                // A missing or empty list leaves the current entries in place rather than clearing
                // them.
                if(list != null && list.Count > 0)
                {
                    limitedStartProps.Clear();
                    
                    for(int i = 0;i < list.Count;++i)
                    {
                        MTJSONObject itemJson = list[i];
                        // The constructor already reads both fields, and DeserializeFromJson reads
                        // them again from the same object.
                        LimitedPropModel m = new LimitedPropModel(itemJson);
                        limitedStartProps.Add(m.DeserializeFromJson(itemJson));
                    }
                }
            }
        }
    }
    
    public static void SerializeToJson (MTJSONObject res, bool sync)
    {
        if(!sync)
        {
            MTJSONObject list = MTJSONObject.CreateList();
            
            for(int i = 0;i < limitedStartProps.Count;++i)
            {
                LimitedPropModel m = limitedStartProps[i];
                list.Add(m.SerializeToJson());
            }
            res.Set("limitedStartProps",list);
        }
    }

    /// <summary>
    /// UI slots beyond the model count are hidden; each shown slot gets the start-bomb sprite for
    /// its model's index and a countdown formatted without hours.
    /// </summary>
    public static void UpdateLimitedProps(List<LimitedPropObj> limitedProps)
    {
        List<LimitedPropModel> models = LimitedPropModels;
        
        for(int i = 0;i < limitedProps.Count;++i)
        {
            var limitedProp = limitedProps[i];
            if(i >= models.Count)
            {
                limitedProp.obj.SetActive(false);
            }else
            {
                limitedProp.obj.SetActive(true);
                var prop = models[i];
                SystemAwardItem awardItem = new SystemAwardItem(SysteItemType.StartBomb, prop.index, 1);
                limitedProp.icon.sprite = AssetUtility.GetSystemAwardSprite(awardItem);
                limitedProp.countdown.text = TimeUtil.FormatWithoutHour(prop.Countdown);
            }
            
        }
    }
}
