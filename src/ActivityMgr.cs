/*
 * Keeps one ActivityModel per FunctionType in a static table. Callers create or update entries
 * through Set, read them with Get, and move or drop them with Replace, Remove and Reset.
 * SerializeToJson writes the table under "activitys" and DeserializeFromJson merges it back; both
 * do nothing when sync is true.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

public static class ActivityMgr
{
    /// <summary>
    /// Static, so entries stay until Remove, Replace or Reset takes them out.
    /// </summary>
    private static Dictionary<FunctionType, ActivityModel> dic = new Dictionary<FunctionType, ActivityModel>();
    
    #region 获取设置实例

    public static ActivityModel Get(FunctionType funcType)
    {
        ActivityModel model = null;
        dic.TryGetValue(funcType, out model);
        return model;
    }

    /// <summary>
    /// Creates and registers a model on first use, then lets ActivityModel.Set apply the times. The
    /// returned model is the stored instance, so later changes to it show through Get.
    /// </summary>
    public static ActivityModel Set(FunctionType funcType,long startTime,int duration,bool utc = true)
    {
        ActivityModel model = null;
        if (!dic.TryGetValue(funcType, out model))
        {
            model = new ActivityModel(funcType);
            dic.Add(funcType, model);
        }
        return model.Set(startTime, duration,utc);
    }

    /// <summary>
    /// Moves the model under src to tar, overwriting whatever tar held. When src has no entry, tar
    /// is left as it was and the Remove does nothing. src == tar is skipped so that entry is not
    /// deleted.
    /// </summary>
    public static void Replace(FunctionType src, FunctionType tar)
    {
        if (src != tar)
        {
            ActivityModel model = null;
            if (dic.TryGetValue(src, out model))
            {
                dic[tar] = model;
            }
            dic.Remove(src);
        }
    }
    #endregion

    #region 反序列化序列化处理
    public static void DeserializeFromJson(MTJSONObject curJson, bool updateJson,bool sync)
    {
        if (!sync)
        {
            MTJSONObject modelsList = curJson.Get("activitys");
            if (modelsList != null && modelsList.count > 0)
            {
                foreach (var item in modelsList.dict)
                {
                    MTJSONObject val = item.Value;
                    // The type comes from the entry's own funcType field, not from the dictionary
                    // key. An existing model is reused, so fields missing from the JSON keep their
                    // current values.
                    FunctionType fType = (FunctionType)val.GetInt("funcType", 0);
                    ActivityModel model = ActivityMgr.Get(fType);
                    if (model == null)
                        model = new ActivityModel(fType);
                    model.DeserializeFromJson(val);
                    dic[fType] = model;
                }
            }
        }
    }

    public static void SerializeToJson(MTJSONObject res,bool sync)
    {
        if (!sync)
        {
            MTJSONObject modelsList = MTJSONObject.CreateDict();
            foreach (var item in dic)
            {
                // Keys are the enum names and only keep entries apart; loading reads the type from
                // each value instead.
                modelsList.Set(item.Key.ToString(), item.Value.SerializeToJson());
            }
            res.Set("activitys", modelsList);
        }
    }
    #endregion


    public static void Remove(FunctionType funcType)
    {
        if (dic.ContainsKey(funcType))
            dic.Remove(funcType);
    }

    public static void Reset()
    {
        dic.Clear();
    }
}
