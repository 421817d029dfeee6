/*
 * Keeps one persistent object alive across scene loads that asks the quest model to refresh its
 * next refresh time every 101 frames, but only while a level scene is active.
 */
using UnityEngine;

public class UIQuestUpdater : MonoBehaviour
{
    static UIQuestUpdater _instance = null;
    int checkFrame = 100;
    void Update()
    {
        if (GameManager.Instance.CurrSceneType != SceneType.LevelScene)
            return;
        
        checkFrame--;
        if (checkFrame < 0) {
            checkFrame = 100;
            if (GameManager.Instance.User == null)	return;    
            var model = GameManager.Instance.User.Quest;
            if (model == null) 	return;
            model.RefreshNextRefreshTime();
        }
    }

    public static void CreateInstance()
    {
        if (_instance != null)
            return;
        var obj = new GameObject("QuestUpdater");
        _instance = obj.AddComponent<UIQuestUpdater>();
        DontDestroyOnLoad(obj);
    }
}
