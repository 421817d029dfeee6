/*
 * Stores the player's progress in the eight-level zone activity and adds a current stage to the
 * fields inherited from BaseActivityDataModel. Only LastOpenedActivityId is sent to or read from
 * the server; every other field is saved and restored locally only.
 */
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

public class EightLevelsZoneDataModel : BaseActivityDataModel, IDataModel
{
    /// <summary>
    /// 0 means the front stage and any other value the back stage, as
    /// EightLevelsZoneManager.FrontStage reads it.
    /// </summary>
    private int _currentStage;

    public EightLevelsZoneDataModel()
    {
    }

    public int CurrentStage
    {
        get{ return _currentStage; }
        set
        {
            _currentStage = value;
            // Every write marks user data dirty, including writes from Reset and
            // DeserializeFromJson.
            Singleton<GameManager>.Instance.MarkUserDataIsDirty();
        }
    }

    public MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject data = MTJSONObject.CreateDict();
        data.Add("LastOpenedActivityId", LastOpenedActivityId);
        if (!syncToServer) {
            data.Add("FirstEnter", FirstEnter);
            data.Add("TodayFirstEnter", TodayFirstEnter);
            data.Add("CurrentItemIndex", CurrentItemIndex);
            data.Add("CurrentLevelIndex", CurrentLevelIndex);
            data.Add("LevelSuccessState", LevelSuccessState);
            data.Add("CurrentStage", CurrentStage);
        }
        return data;
    }

    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        // Input that is not a dictionary is ignored, and every field keeps its value.
        if (json.isDict) 
        {
            // Max stops the id from moving backwards: a stored 5 with an incoming 3 stays 5.
            LastOpenedActivityId = Mathf.Max(json.GetInt("LastOpenedActivityId", LastOpenedActivityId), LastOpenedActivityId);
            if (!syncFromServer) {
                FirstEnter = json.GetBool("FirstEnter", FirstEnter);
                TodayFirstEnter = json.GetBool ("TodayFirstEnter", TodayFirstEnter);
                CurrentItemIndex = json.GetInt("CurrentItemIndex", CurrentItemIndex);
                CurrentLevelIndex = json.GetInt("CurrentLevelIndex", CurrentLevelIndex);
                LevelSuccessState = json.GetBool("LevelSuccessState", LevelSuccessState);
                CurrentStage = json.GetInt("CurrentStage", CurrentStage);
            }
        }
    }

    public void Reset()
    {
        BaseReset();
        CurrentStage = 0;
    }
}
