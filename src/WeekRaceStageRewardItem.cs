/*
 * One cell of the stage reward strip, showing progress toward its goal, a gift to claim or a
 * finished mark. Awake finds the child objects by name and subscribes to total score changes.
 * SetData, OnEnable and each score change redraw the cell. Clicking opens a claim box when the
 * goal is reached and not yet claimed. Its callback records the index in RewardIdsClaimed and
 * marks the cell received. In any other case a display-only box opens.
 */
using MogoEngine.UISystem;
using QuabeRex;
using UnityEngine;

using UnityEngine.UI;

public class WeekRaceStageRewardItem : MonoBehaviour
{
    GameObject finish;
    GameObject lemonGift;
    GameObject progress;
    Text progressNumber;
    Text progressNumberTotal;

    SystemAwardItem reward;
    int index;

    int totalNum;
    int needNum;
    bool haveReceived;

    public int TotalNum
    {
        get { return totalNum; }
        set
        {
            totalNum = value;
        }
    }
    public int NeedNum
    {
        get { return needNum; }
        set
        {
            if (needNum != value)
            {
                needNum = value;
            }

        }
    }
    public bool HaveReceived
    {
        get { return haveReceived; }
        set
        {
            haveReceived = value;
            if (finish != null)
           {
              finish.SetActive(haveReceived);
           }
           if (lemonGift != null)
           {
              lemonGift.SetActive(!haveReceived);
           }

        }
    }

    void Awake()
    {
        // Requires children named finish, lemongift and progress, and progress needs children
        // named num and total. If any is missing, Awake throws.
        finish = transform.Find("finish").gameObject;
        lemonGift = transform.Find("lemongift").gameObject;
        lemonGift.SetActive(false);

        progress = transform.Find("progress").gameObject;
        progressNumber = progress.transform.Find("num").GetComponent<Text>();
        progressNumberTotal = progress.transform.Find("total").GetComponent<Text>();
        gameObject.AddComponent<UGUIClickHandler>().onPointerClick += OnClick;

        ModelBinder.BindProp(ModelPropKey.OnWeekRaceTotalScoreChanged.ToString(), UpdateView);
    }

    void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.OnWeekRaceTotalScoreChanged.ToString(), UpdateView);
    }

    public void SetData(int vIndex, int totalCount, int needCount,bool received)
    {
        index = vIndex;
        totalNum = totalCount;
        needNum = needCount;
        // Writes the field directly and skips the HaveReceived setter. UpdateView then sets all
        // child states.
        haveReceived = received;

        UpdateView(totalNum);
    }

    void OnEnable()
    {
        UpdateView(totalNum);
    }

    /// <summary>
    /// total arrives boxed from the score change notification and must be an int. Example: with
    /// goal 300, a total of 120 shows 120 and 300. A total of 300 hides the progress and shows the
    /// gift until it is claimed.
    /// </summary>
    void UpdateView(object total)
    {
        TotalNum = (int)total;


        // Unity's null check on each child skips drawing if any of them is missing or destroyed.
        if (progress && lemonGift && progressNumber && progressNumberTotal && finish)
        {
            if (TotalNum >= NeedNum)
            {
                progress.SetActive(false);
            }
            else
            {
                progress.SetActive(true);
                progressNumber.text = TotalNum.ToString();
                progressNumberTotal.text = NeedNum.ToString();
            }

            lemonGift.SetActive(TotalNum >= NeedNum && !haveReceived);
            finish.SetActive(haveReceived);
        }
    }

    void OnClick(GameObject obj, UnityEngine.EventSystems.PointerEventData data)
    {
        // index is both the position in stageRewardItems and the id stored in RewardIdsClaimed.
        var rewards = WeekRaceConfig.Instance.stageRewardItems[index].rewards;
        if (TotalNum >= NeedNum)
        {
            if (HaveReceived)
            {
                return;
            }
            PopupPanelManager.Current.ShowWeekRaceRewardBox(new WeekRaceRewardInfo(WeekRaceRewardBoxType.Claim, rewards, TrackSourceType.WeekRaceStageReward, index, false,
                () =>
                {
                    if (!QuabeRex.Singleton<GameManager>.Instance.User.WeekRaceStatus.RewardIdsClaimed.Contains(index))
                    {
                        QuabeRex.Singleton<GameManager>.Instance.User.WeekRaceStatus.RewardIdsClaimed.Add(index);
                    }
                    HaveReceived = true;
                }));
        }
        else
        {
            PopupPanelManager.Current.ShowWeekRaceRewardBox(new WeekRaceRewardInfo(WeekRaceRewardBoxType.Display, rewards, TrackSourceType.WeekRaceStageReward, index, false, null));
        }
    }
}
