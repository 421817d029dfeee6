/*
 * Entry point for the quest panel: below questEnableLevel it hides itself. Otherwise it binds to
 * quest model changes, passes its notice object into the panel and initializes it, then polls the
 * model's refresh time every 11 frames.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuestEntry : MonoBehaviour
{
    public GameObject notice;


    public UIQuest quest;
    private bool hasBind;
    public bool random = false;

    private int checkFrame = 10;

    void Awake()
    {
        if (GameManager.Instance.User.CurrMaxLevel < CommonConfig.questEnableLevel)
        {
            gameObject.SetActive(false);
            return;
        }

        // hasBind stays false when Awake returns early, so OnDestroy only unbinds what was bound.
        QuabeRex.ModelBinder.BindProp(ModelPropKey.UserQuest.ToString(), OnUpdateItems);
        hasBind = true;

        UIQuestUpdater.CreateInstance();
        // notice must be set before Init, whose notice refresh uses it.
        quest.notice = notice;
        quest.Init();
    }

    void OnDestroy()
    {
        if (hasBind)
        {
            QuabeRex.ModelBinder.UnbindProp(ModelPropKey.UserQuest.ToString(), OnUpdateItems);
        }
    }

    void OnUpdateItems(object changeValue)
    {
        //当收到后台消息推送
        if (GameManager.Instance.User == null)
        {
            return;
        }

        QuestModel quest = GameManager.Instance.User.Quest;
        if (quest == null)
        {
            return;
        }

        bool refreshed = quest.RefreshNextRefreshTime();
        // A model push always refreshes the panel, whatever RefreshNextRefreshTime returned.
        this.quest.QuestRefreshedCallback(true);
    }

    private void Update()
    {
        // Counting down from 10 until the value drops below 0 makes the check run every 11th
        // frame.
        checkFrame--;
        if (checkFrame < 0)
        {
            checkFrame = 10;
            if (GameManager.Instance.User == null)
            {
                return;
            }

            QuestModel quest = GameManager.Instance.User.Quest;
            if (quest == null)
            {
                return;
            }

            bool refreshed = quest.RefreshNextRefreshTime();
            if (refreshed == true)
            {
                this.quest.QuestRefreshedCallback(refreshed);
            }
        }
    }
}
