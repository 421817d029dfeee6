/*
 * Tracks a round counter plus flags marking which per-round effects have run. Start increments
 * step, and End clears every flag but keeps step, so step keeps counting across rounds.
 */
using UnityEngine;

/// <summary>
/// 每轮之间产生的一些执行过程
/// </summary>
public class RoundInfo
{
    public int step;

    public bool isHoneyJarCreate;
    public bool isFlyMobActioned;
    public bool isBubbleMoved;
    public bool isCottonSprawled;
    public bool isDyeRugsTakEffect;
    public bool isConveyorMoved;
    public bool isTriggerJam;
    public bool isTriggerPopcorn;
    public bool isTriggerBubble;
    public bool isTriggerOutBubble;
    public bool isCameraMoved;
    public bool isSwapDoneThisRound;
    public bool isCottonEliminated; // 为宠物2016圣诞版——棉花糖变糖果用

    public RoundInfo()
    {
        step = 0;
    }

    /// <summary>
    /// True only when all ten listed effect flags are set; isCameraMoved, isSwapDoneThisRound and
    /// isCottonEliminated play no part here.
    /// </summary>
    public bool isSettled
    {
        get
        {
            return isHoneyJarCreate &&
                   isFlyMobActioned &&
                   isBubbleMoved &&
                   isCottonSprawled &&
                   isDyeRugsTakEffect &&
                   isConveyorMoved &&
				   isTriggerJam &&
				   isTriggerPopcorn &&
			       isTriggerBubble &&
			       isTriggerOutBubble;
        }
    }

    public void Start()
    {
        ++step;
    }

    /// <summary>
    /// Clears all thirteen flags, including the three that isSettled ignores; step is left
    /// unchanged.
    /// </summary>
    public void End()
    {
        isSwapDoneThisRound = false;
        isFlyMobActioned = false;
        isHoneyJarCreate = false;
        isBubbleMoved = false;
        isCottonSprawled = false;
        isCottonEliminated = false;
        isDyeRugsTakEffect = false;
        isConveyorMoved = false;
        isCameraMoved = false;
        isTriggerJam = false;
        isTriggerPopcorn = false;
        isTriggerBubble = false;
        isTriggerOutBubble = false;
    }
}
