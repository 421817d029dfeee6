/*
 * Keeps a fake ranking of head ids stored in the user's LpaStatus and holds a time reward waiting
 * to be shown. The first refresh fills the list with six random default heads. Each later refresh
 * appends one entry, the player's uid on a win and otherwise a random head, and drops the first
 * entry.
 */
using UnityEngine;

public class LevelActivityFakeRank
{
    const int PLAYER_NUM = 6;
    private static readonly string[] DEFAULT_HEADS_ID = new string[] { "head1", "head2", "head3", "head4", "head5", "head6", "head7", "head8", "head9", "head10", "head11" };

    public bool showReplacedPanel;
    public int timeRewardValue;
    public LevelActivityFakeRank()
    {
        showReplacedPanel = false;
        timeRewardValue = 0;
    }

    public void RefreshRank(bool userWin = false)
    {
        System.Collections.Generic.List<string> currentHeads = new System.Collections.Generic.List<string>(QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.PlayerHeadId);
        if (currentHeads.Count == 0)
        {
            for (int i = 0; i < PLAYER_NUM; i++)
            {
                currentHeads.Add(FindRandomFakePlayer());
            }
        }
        else
        {
            // Read before the append, so this is the entry that was last.
            string head2Remove = currentHeads[currentHeads.Count - 1];
            string head2Add;
            if (userWin)
            {
                head2Add = QuabeRex.Singleton<GameManager>.Instance.User.uid;
            }
            else 
            {
                head2Add = FindRandomFakePlayer();
            }            
            currentHeads.Add(head2Add);
            currentHeads.RemoveAt(0);
            // When that entry is the user, matched by uid or devId, the user counts as replaced:
            // the reward is paid, the panel is flagged and progress is reset.
            if (IsPlayerUserSelf(head2Remove))
            {
                OnPlayerReplaced();
            }
        }
        Debug.Log("RefreshRank");
        QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.PlayerHeadId = currentHeads;
    }

    bool IsPlayerUserSelf(string id)
    {
        return id == QuabeRex.Singleton<GameManager>.Instance.User.uid || id == QuabeRex.Singleton<GameManager>.Instance.User.devId;
    }

    /// <summary>
    /// A positive reward overwrites any earlier value; zero or negative rewards are ignored.
    /// </summary>
    public void SettleTimeReward(int reward)
    {
        //给予奖励
        if (reward > 0)
        {
            timeRewardValue = reward;
        }   
    }

    void OnPlayerReplaced()
    {
        SettleTimeReward(QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.TimeReward);
        showReplacedPanel = true;
        // Resetting the highest cleared level restarts the player's run through the activity
        // levels.
        QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.CurMaxLevel = 0;
    }

    string FindRandomFakePlayer()
    {
        // Each pick is independent, so the same head can appear more than once.
        int index = Random.Range(0, DEFAULT_HEADS_ID.Length);
        return DEFAULT_HEADS_ID[index];
    }
}
