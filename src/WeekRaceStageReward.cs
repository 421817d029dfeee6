/*
 * Lays out the stage reward strip when it is enabled and scrolls it, with an action, to the reward
 * most worth showing. Each item is given its index, the user's total score, its goal from
 * WeekRaceConfig and whether that index is in RewardIdsClaimed. On the first visit the strip
 * starts scrolled to its end and glides back. Otherwise it slides to the first claimable reward,
 * or else to the first goal not yet passed. The running action is stopped when the view is
 * disabled or dragged.
 */
using QuabeRex;
using QuabeRex.Actions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WeekRaceStageReward : MonoBehaviour,IDragHandler
{
    public GameObject content;
    public RectTransform uiRoot;
    private MTActionState actionState;

    public WeekRaceStageRewardItem[] items;

    void Awake()
    {
        // The width of this root is the visible width that the scroll offsets are measured
        // against.
        uiRoot = GameObject.Find("/UI").GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        InitStageRewardUI();
    }

    void OnDisable()
    {
        if (actionState != null)
        {
            this.StopAction(actionState);
        }
    }

    private void InitStageRewardUI()
    {
        WeekRaceStatusModel status = GameManager.Instance.User.WeekRaceStatus;
        HashSet<int> claimedIds = new HashSet<int>();
        for (int i = 0; i < status.RewardIdsClaimed.Count; i++)
        {
            claimedIds.Add(status.RewardIdsClaimed[i]);
        }
        for (int j = 0; j < this.items.Length; j++)
        {
            // Stage rewards are addressed by position. Item j takes goal j from the config and
            // counts as claimed when j is in RewardIdsClaimed, so there must not be more items
            // than loaded stage rewards.
            this.items[j].SetData(j, status.TotalScore, WeekRaceConfig.Instance.stageRewardItems[j].goal, claimedIds.Contains(j));
        }
        float elementWidth = this.content.GetComponent<GridLayoutGroup>().cellSize.x;
        float totalWidth = elementWidth * this.content.transform.childCount;
        // offset is how far the content overflows the visible width less a 128-unit margin.
        // Example: cells 200 wide, 10 children and a root 1080 wide give 2000 - 952 = 1048.
        float offset = totalWidth - (this.uiRoot.sizeDelta.x - 128f);
        float speed = 500f;

        if (status.IsFirstEnterWeekRaceUI)
        {
            // Clearing the flag here also stops WeekRaceEntry from showing its new marker.
            status.IsFirstEnterWeekRaceUI = false;
            Vector3 anchoredPosition = this.content.GetComponent<RectTransform>().anchoredPosition;
            this.content.GetComponent<RectTransform>().anchoredPosition = new Vector3(anchoredPosition.x - offset, anchoredPosition.y, anchoredPosition.z);
            // The content starts at -offset and, after 0.5 s, moves to 0 at 500 units per second,
            // which takes 1048 / 500 ≈ 2.1 s in the example above.
            actionState = this.content.RunActions(new MTFiniteTimeAction[]
                                                 {
                                                        new MTDelayTime(0.5f),
                                                        new MTUIAnchorPositionChangeTo(offset / speed, Vector2.zero)
                                                 });
        }
        else
        {
            bool hasCanClaimStageReward = false;
            for (int k = 0; k < this.items.Length; k++)
            {
                WeekRaceStageRewardItem stageRewardItem = this.items[k];
                // Claimable here means the score is strictly above the goal and the reward has not
                // been received.
                if (stageRewardItem.TotalNum > stageRewardItem.NeedNum && !stageRewardItem.HaveReceived)
                {
                    hasCanClaimStageReward = true;
                    break;
                }
            }
            if (hasCanClaimStageReward)
            {
                for (int j = 0; j < this.items.Length; j++)
                {
                    WeekRaceStageRewardItem stageRewardItem = this.items[j];

                    if (stageRewardItem.TotalNum > stageRewardItem.NeedNum && !stageRewardItem.HaveReceived)
                    {
                        // The target is middle clamped to [itemMin, itemMax], the screen x the
                        // item can reach without scrolling past either end. Example with the
                        // numbers above and j = 5: itemMax is 1000, itemMin -48 and middle 440. So
                        // the target is 440, and the content moves to x = -560 over 1.12 s.
                        float itemMax = j * elementWidth;
                        float itemMin = j * elementWidth - offset;
                        float middle = this.uiRoot.sizeDelta.x / 2f - elementWidth / 2f;
                        float target = j * elementWidth;
                        if (itemMin > middle)
                        {
                            target = itemMin;
                        }
                        else if (itemMax < middle)
                        {
                            target = itemMax;
                        }
                        else
                        {
                            target = middle;
                        }
                        float itemOffset = Mathf.Abs(j * elementWidth - target);
                        actionState = this.content.RunActions(new MTFiniteTimeAction[]
                                                             {
                                   new MTUIAnchorPositionChangeTo(itemOffset / speed, new Vector2( - itemOffset, 0f))
                                                             });
                        DebugEx.Log("InitStageRewardUI", string.Format("hasCanClaimStageReward==true,j=={0},elementWidth=={1},itemMax=={2},offset=={3},itemMin=={4},uiRoot.sizeDelta.x=={5},middle=={6},target=={7},itemOffset=={8}", new object[]
                       {
                           j,
                           elementWidth,
                           itemMax,
                           offset,
                           itemMin,
                           this.uiRoot.sizeDelta.x,
                           middle,
                           target,
                           itemOffset
                       }), ColorEx.Blue5151255, true);
                        break;
                    }
                }
            }
            else
            {
                // With nothing to claim, the strip scrolls the same way to the first goal not yet
                // exceeded.
                for (int l = 0; l < this.items.Length; l++)
                {
                    WeekRaceStageRewardItem stageRewardItem = this.items[l];
                    if (stageRewardItem.TotalNum <= stageRewardItem.NeedNum)
                    {
                        float itemMax = l * elementWidth;
                        float itemMin = l * elementWidth - offset;
                        float middle = this.uiRoot.sizeDelta.x / 2f - elementWidth / 2f;
                        float target = l * elementWidth;
                        if (itemMin > middle)
                        {
                            target = itemMin;
                        }
                        else if (itemMax < middle)
                        {
                            target = itemMax;
                        }
                        else
                        {
                            target = middle;
                        }
                        float itemOffset = Mathf.Abs(l * elementWidth - target);
                        actionState = this.content.RunActions(new MTFiniteTimeAction[]
                                                             {
                                new MTUIAnchorPositionChangeTo(itemOffset / speed, new Vector2( - itemOffset, 0f))
                                                             });
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A user drag cancels the automatic scroll so the two do not compete for the content position.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if(actionState != null)
        {
            this.StopAction(actionState);
        }
    }
}
