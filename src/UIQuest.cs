/*
 * Side-bar panel that shows QuestModel.showingItems as a column of three UIQuestItem views; Init
 * clones the other two from the first. quests and showingItems share indices, while each data's
 * showIndex is one-based. Layout stacks items from offsetTop with offsetItems gaps and scrolls to
 * a completed item, and skip and reward clicks restack them with a height tween. The notice lights
 * for completed quests, and also for new ones while the panel is hidden; showing the panel lays it
 * out, which clears the new flags.
 */
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIQuest : SideBarPanel
{
    public GameObject notice;
    public UIQuestItem[] quests;
    public UnityEngine.Sprite[] targetSprites;
    public RectTransform itemsParent;

    /// <summary>
    /// DateTime ticks are 100 ns, so a second is 10,000,000 ticks and a day is 864,000,000,000.
    /// </summary>
    public static long TICKS_ONE_SECOND = 10000000;
    public static int SECONDS_ONE_DAY = 86400;
    public static long TICKS_ONE_DAY = TICKS_ONE_SECOND * SECONDS_ONE_DAY;


    public static int offsetTop = 20;
    public static int offsetItems = 20;


    public override void Awake()
    {
        title.text = LangConfig.Current.GetLangByKey("sidebar.title.Quest");
    }

    void OnEnable()
    {
        RefreshLayout();
        RefreshNotice(withNew: false);
    }

    void OnDisable()
    {
        for (int i = 0; i < quests.Length; i++)
        {
            quests[i].isNew.SetActive(false);
        }
    }

    public override SideBarStatus Status()
    {
        return SideBarStatus.Quest;
    }

    public override int NoticeCount()
    {
        QuestModel quest = GameManager.Instance.User.Quest;
        int normalCount = 0;
        // Only completed showing quests are counted; new quests can light the notice but never add
        // to this number.
        for (int i = 0; i < quest.showingItems.Length; i++)
        {
            if (quest.showingItems[i] != null && quest.showingItems[i].completed)
                normalCount++;
        }
        return normalCount;
    }

    public void Init()
    {
        // Cloning must come first so quests[1] and quests[2] exist before anything reads them;
        // quests needs at least three slots.
        InitItemsGameObj();

        TryFillModelData();

        RefreshNotice(withNew: true);
    }
    
    public void QuestRefreshedCallback(bool refreshed)
    {
        if (!refreshed) return;

        if (this.gameObject == null)
        {
            Debug.LogError("Quest obj is null");
            return;
        }

        // While the panel is hidden, new quests light the notice; while it is visible, the layout
        // below clears their new flags.
        RefreshNotice(withNew: !gameObject.activeInHierarchy);

        if (gameObject.activeInHierarchy)
        {
            RefreshLayout();
        }
    }
    // The quest entry's notice is lit while a showing quest is completed, or, withNew, new; the tab's
    // badge follows.
    void RefreshNotice(bool withNew)
    {
        QuestModel quest = GameManager.Instance.User.Quest;
        bool lit = NoticeCount() > 0;
        // With withNew in the loop condition, the scan is skipped entirely when it is false.
        for (int i = 0; withNew && i < quest.showingItems.Length; i++)
        {
            lit |= quest.showingItems[i] != null && quest.showingItems[i].isNew;
        }
        notice.SetActive(lit);
        if (sideBarTab != null)
        {
            sideBarTab.UpdateMessageNumber();
        }
    }

    void TryFillModelData()
    {
        if (GameManager.Instance.User == null)
        {
            return;
        }

        QuestModel quest = GameManager.Instance.User.Quest;
        if (quest == null)
        {
            return;
        }

        quest.RefreshNextRefreshTime();
    }

    void InitItemsGameObj()
    {
        //初始化其他的UI物品

        UIQuestItem src = quests[0];
        src.Init(this);
        RectTransform srcTran = src.GetComponent<RectTransform>();

        //拼第二行对应的
        UIQuestItem copy1 = GameObject.Instantiate(src);
        copy1.Init(this);
        copy1.name = "item1";
        quests[1] = copy1;
        RectTransform rectTran1 = copy1.GetComponent<RectTransform>();
        // SetParent keeps the world position by default, so CopyRectTransFromTo then restores the
        // source's anchors, position, size and scale; RefreshLayout later sets the vertical
        // position.
        rectTran1.SetParent(itemsParent);
        CopyRectTransFromTo(srcTran, rectTran1);

        //拼第三行对应的
        UIQuestItem copy2 = GameObject.Instantiate(src);
        copy2.Init(this);
        copy2.name = "item2";
        quests[2] = copy2;
        RectTransform rectTran2 = copy2.GetComponent<RectTransform>();
        rectTran2.SetParent(itemsParent);
        CopyRectTransFromTo(srcTran, rectTran2);
    }

    void RefreshLayout(bool focusCompletedItem = true)
    {
        if (GameManager.Instance.User == null)
        {
            return;
        }

        QuestModel quest = GameManager.Instance.User.Quest;
        if (quest == null)
        {
            return;
        }

        // Stopping here keeps a size tween from SkipItem or GetReward from overwriting the size
        // set below.
        itemsParent.gameObject.StopAllActions();

        float y = offsetTop;
        QuestModel.QuestItemData[] datas = quest.showingItems;
        // quests needs at least as many entries as showingItems. With both offsets at 20 and three
        // items 100 high, items sit at -20, -140 and -260, and the content is 380 high.
        for (int i = 0; i < datas.Length; i++)
        {
            UIQuestItem item = quests[i];
            item.trans.anchoredPosition = new Vector2(item.trans.anchoredPosition.x, -y);
            item.Refresh(datas[i], false);

            y += item.GetHeight();
            y += offsetItems;
        }
        itemsParent.sizeDelta = new Vector2(itemsParent.sizeDelta.x, y);

        if (focusCompletedItem)
        {
            UIQuestItem focusItem = null;
            for (int i = 0; i < quests.Length; i++)
            {
                QuestModel.QuestItemData data = quests[i].model;
                if (data != null && data.remainingTimes > 0 && data.completed)
                {
                    focusItem = quests[i];
                    break;
                }
            }
            if (focusItem != null)
            {
                // The view scrolls to the item's top, clamped to the content height minus the
                // viewport height, then shifted by offsetTop: an item at -140 in 380 of content
                // under a 200 viewport gives 140, so anchored y is 120.
                float diffpos = -focusItem.trans.anchoredPosition.y;
                float maxDiff = itemsParent.sizeDelta.y - ((RectTransform)itemsParent.parent).sizeDelta.y;
                diffpos = Mathf.Clamp(diffpos, 0, maxDiff);
                itemsParent.anchoredPosition = new Vector2(
                    itemsParent.anchoredPosition.x, diffpos - offsetTop);
            }
            else
            {
                itemsParent.anchoredPosition = new Vector2(
                    itemsParent.anchoredPosition.x, 0);
            }
        }


        for (int i = 0; i < quests.Length; i++)
        {
            // Skipping is allowed only while lastJumpTime is -1; SkipItem sets it to 0, so skip
            // stays off until the model sets -1 again.
            quests[i].SetSkipInteractableState(quest.lastJumpTime == -1);
        }
        // New flags are cleared once the quests are laid out, so a shown panel treats them as
        // seen.
        for (int i = 0; i < quest.showingItems.Length; i++)
        {
            if (quest.showingItems[i] != null)
            {
                quest.showingItems[i].isNew = false;
            }
        }
    }

    void Update()
    {
        if (GameManager.Instance.User == null)
        {
            return;
        }

        QuestModel quest = GameManager.Instance.User.Quest;
        if (quest == null)
        {
            return;
        }

        // new DateTime() is tick 0, so nextRefreshTime is read as a day count and the deadline is
        // the start of the following day; a gap of 36,000,000,000 ticks gives 3600 seconds.
        long tomorrowTicks = new System.DateTime().AddDays(quest.nextRefreshTime + 1).Ticks;

        int remainSeconds = (int)((tomorrowTicks - System.DateTime.Now.Ticks) / TICKS_ONE_SECOND);
        string clockStr = TimeUtil.FormatTime(remainSeconds);

        for (int i = 0; i < quests.Length; i++)
        {
            quests[i].RefreshClock(clockStr);
        }
    }

    static void CopyRectTransFromTo(RectTransform transFrom, RectTransform transto)
    {
        transto.anchorMin = transFrom.anchorMin;
        transto.anchorMax = transFrom.anchorMax;
        transto.anchoredPosition = transFrom.anchoredPosition;
        // This is set after anchoredPosition, so its x and y take effect and z is copied too.
        transto.anchoredPosition3D = transFrom.anchoredPosition3D;
        transto.sizeDelta = transFrom.sizeDelta;
        transto.localScale = transFrom.localScale;
    }

    //跳过按钮反馈
    public void SkipClicked(UIQuestItem item)
    {
        // Every skip button is disabled at once so a second skip cannot start before SkipItem
        // runs.
        for (int i = 0; i < quests.Length; i++)
        {
            quests[i].SetSkipInteractableState(false);
        }
    }

    //正式的跳过按钮处理
    public void SkipItem(UIQuestItem item)
    {
        if (GameManager.Instance.User == null)
        {
            return;
        }

        QuestModel quest = GameManager.Instance.User.Quest;
        if (quest == null)
        {
            return;
        }

        quest.lastJumpTime = 0;

        // showIndex is one-based: index 2 maps to quests[1] and showingItems[1].
        int index = item.model.showIndex;
        UIQuestItem switchItem = quests[index - 1];
        switchItem.model.Track(TrackQuestAction.Skip);

        QuestModel.QuestItemData newData = quest.GetNextItemToShowing();
        switchItem.model.Clear(); //清理老数据，顺便将老数据进入备选池中
        switchItem.model.completed = false;
        newData.showIndex = index;
        quest.showingItems[index - 1] = newData;

        switchItem.Refresh(newData, true);
        // The flag is cleared after the refresh so the replacement does not light the notice as
        // new.
        newData.isNew = false;

        // Every item is restacked with the same offsets as RefreshLayout, then the content height
        // tweens to the new total over one second with easing; the running tween is stopped first
        // so tweens do not stack.
        float y = offsetTop;
        for (int i = 0; i < quests.Length; i++)
        {
            switchItem = quests[i];
            switchItem.MoveBaseNewPosY(-y);
            y += switchItem.GetHeight();
            y
                += offsetItems;
        }
        itemsParent.gameObject.StopAllActions();

        itemsParent.gameObject.RunAction(new MTEaseInOut(new MTUISizeChangeTo(1f, new Vector2(itemsParent.sizeDelta.x, y)), 1));
        RefreshNotice(withNew: false);
    }

    //正式的领奖按钮处理
    public void GetReward(UIQuestItem item)
    {
        // The item is refreshed with null before restacking, so the heights read below already
        // reflect it; the height tween here lasts 0.7 seconds.
        item.Refresh(null, true);
        //tip:领取后立即刷新是因为 2016-09-08 ：领取后也立即生成新的because 之前使用pool带来的
        //上推问题改为每次领取刷新会产生新的任务进来，彩蛋

        float y = offsetTop;
        for (int i = 0; i < quests.Length; i++)
        {
            UIQuestItem switchItem = quests[i];
            switchItem.MoveBaseNewPosY(-y);
            y += switchItem.GetHeight();
            y += offsetItems;
        }
        itemsParent.gameObject.StopAllActions();
        itemsParent.gameObject.RunAction(new MTEaseInOut(new MTUISizeChangeTo(0.7f, new Vector2(itemsParent.sizeDelta.x, y)), 1));

        RefreshNotice(withNew: false);
    }
}
