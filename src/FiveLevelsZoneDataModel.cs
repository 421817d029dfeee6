/*
 * Saves and restores the activity's progress as JSON. Server sync writes and reads only the last
 * opened activity id; local saves also carry the first-enter flags, item index, level index and
 * win flag.
 */
using QuabeRex.Utils;
using UnityEngine;

public class FiveLevelsZoneDataModel : BaseActivityDataModel, IDataModel
{
    public MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject jsonDict = MTJSONObject.CreateDict();
        jsonDict.Add("LastFiveLevelsZoneId", LastOpenedActivityId);
        if (!syncToServer)
        {
            jsonDict.Add("FirstEnter", FirstEnter);
            jsonDict.Add("TodayFirstEnter", TodayFirstEnter);
            jsonDict.Add("CurrentItemIndex", CurrentItemIndex);
            jsonDict.Add("CurrentLevelIndex", CurrentLevelIndex);
            jsonDict.Add("LevelSuccessState", LevelSuccessState);
        }
        return jsonDict;
    }

    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        if (json.isDict)
        {
            // Max keeps the id from moving backwards, and the manager only opens activities with a
            // larger id, so a stale value cannot make an older activity open again.
            LastOpenedActivityId = Mathf.Max(json.GetInt("LastFiveLevelsZoneId", LastOpenedActivityId), LastOpenedActivityId);
            if (!syncFromServer)
            {
                FirstEnter = json.GetBool("FirstEnter", FirstEnter);
                TodayFirstEnter = json.GetBool("TodayFirstEnter", TodayFirstEnter);
                // Keys missing from the JSON keep the current values as defaults.
                CurrentItemIndex = json.GetInt("CurrentItemIndex", CurrentItemIndex);
                CurrentLevelIndex = json.GetInt("CurrentLevelIndex", CurrentLevelIndex);
                LevelSuccessState = json.GetBool("LevelSuccessState", LevelSuccessState);
            }
        }
    }

    public void Reset()
    {
        BaseReset();
    }
}
