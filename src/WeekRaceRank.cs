/*
 * Fetches the current week race group ranking from the game server, ranks it and feeds it to a
 * recycling DataGrid of WeekRaceRankItem rows. It also fills a separate panel for the local user.
 * Enabling the view sends the request, and the callback rebuilds rankList and calls
 * UpdateRankList. UpdateRankList assigns shared ranks, updates the user panel and moves the user
 * to the top of their tie group. GetPicture and GetName are static helpers that the rows also use,
 * and they go through the static instance, so a WeekRaceRank must have awoken before they are
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

using MogoEngine.UISystem;

public class WeekRaceRank : MonoBehaviour
{
    [SerializeField]
    public static WeekRaceRank instance;

    DataGrid dataGrid;
    public ScrollRect scrollRect;
    public GameObject itemHolder;
    public GameObject noDataItem;
    public Text noDataItemText;
    public Sprite[] rankCrownImages;
    public Sprite[] rankGiftBoxImages;
    
    public Text myRankNumberText;
    public Image myRankCrownImage;
    public Image myRankAvatarImage;
    public Text myUserNameText;
    public Image myRankGiftBoxImage;
    public Text myHighestScoreText;

    public Text rankTitleBack;
    public Text rankTitleFront;

    public Dictionary<string, Sprite> avatars = new Dictionary<string, Sprite>();
    public List<WeekRaceRankInfo> rankList = new List<WeekRaceRankInfo>();

    /// <summary>
    /// Publishes the static instance used by GetPicture, GetName and the rows. Sets up the grid
    /// with itemHolder as the hidden row template.
    /// </summary>
    void Awake()
    {
        instance = this;

        dataGrid = scrollRect.gameObject.AddComponent<DataGrid>();
        dataGrid.SetItemRender(itemHolder, typeof(WeekRaceRankItem));
        itemHolder.SetActive(false);

        dataGrid.useLoopItems = true;
    }

    void Start()
    {
        InitMyRank();
    }

    void OnEnable()
    {
        noDataItem.SetActive(false);
        GetWeekRaceRankList();


        rankTitleBack.text = LangConfig.Current.GetLangByKey("lemonStand.ranking.title");
        rankTitleFront.text = LangConfig.Current.GetLangByKey("lemonStand.ranking.title");
        noDataItemText.text = LangConfig.Current.GetLangByKey("lemonStand.ranking.desc");
    }

    /// <summary>
    /// 从排行分数里求出本地的排名
    /// </summary>
    /// <param name="rankingScores"></param>
    /// <param name="userScore"></param>
    /// <returns></returns>
    public static int GetUserRank(int userScore, List<MTJSONObject> rankingScores)
    {
        // Puts the user's score among the others, sorts them descending and returns the 1-based
        // position of the first score not above it, so ties place the user first. Example:
        // userScore 50 with [80, 50, 30] sorts to [80, 50, 50, 30] and returns 2. Because the
        // user's own score is in the list, the loop always stops by that entry.
        var tempScoreArr = new List<int>();
        tempScoreArr.Add(userScore);
        for (int i = 0; i < rankingScores.Count; i++)
        {
            tempScoreArr.Add(rankingScores[i].i);
        }
        tempScoreArr.Sort((a, b) => b.CompareTo(a));

        int ret = 1;
        for (int j = 0; j < tempScoreArr.Count; j++)
        {
            ret = j + 1;
            if (userScore >= tempScoreArr[j])
            {
                break;
            }
        }
        return ret;
    }
    
    /// <summary>
    /// 本周被选中的人的网络请求
    /// </summary>
    public void GetWeekRaceRankList()
    {
        if (InstanceWeekRaceActivityHelper.Instance.IsActive)
        {
            GameServerHelper.Instance.GetWeekRaceGroupRankList(InstanceWeekRaceActivityHelper.Instance.weekRaceStatus.ID, InstanceWeekRaceActivityHelper.Instance.weekRaceStatus.CycleIndex, GetWeekRaceRankListCallback);
        }
        else
        {
            Debug.LogWarning("[WeekRace] : Can't get rank list because week race is not active yet");
        }

    }
    /// <summary>
    /// 被选中的人的网络请求的回调
    /// </summary>
    /// <param name="ret"></param>
    /// <param name="requstItem"></param>
    /// <param name="res"></param>
    void GetWeekRaceRankListCallback(int ret, GameServerRequestItem requstItem, MTJSONObject res)
    {
        if (res == null)
        {
            Debug.LogWarning("[WeekRace] : GetWeekRaceRankListCallback res is null");
            return;
        }

        // Responses are dropped once the week race UI, the map scene or its content panel is no
        // longer shown, so a late reply does not touch a closed view.
        if (WeekRaceUIManager.isInWeekRaceUI == false)
        {
            return;
        }
        if (GameManager.Instance.isMapScene() == false)
        {
            return;
        }

        if (GameManager.Instance.isMapScene() && WeekRaceUIManager.instance.content.activeSelf == false)
        {
            return;
        }
        // Only ret 0 counts as success. On other codes rankList and the grid keep their previous
        // contents.
        if (ret == 0)
        {
            Debug.LogWarning(res.ToString());
            rankList.Clear();

            var rankListJSONList = res.Get("list").list;

            if (noDataItem != null)
            {
                if (rankListJSONList.Count == 0)
                {
                    noDataItem.SetActive(true);
                }
                else
                {
                    noDataItem.SetActive(false);
                }
            }

            for (int i = 0; i < rankListJSONList.Count; i++)
            {
                // Missing fields fall back to an empty id, score 0 and a non-Facebook id.
                string id = rankListJSONList[i].GetString("uid", string.Empty);
                int highestScore = rankListJSONList[i].GetInt("highestScore", 0);
                bool isFbid = rankListJSONList[i].GetBool("isFbid", false);
                WeekRaceRankInfo info = new WeekRaceRankInfo(id, highestScore, isFbid);
                rankList.Add(info);
            }

            UpdateRankList();
        }
    }

    /// <summary>
    /// Placeholder user panel shown until a ranking that contains the user arrives: no rank, score
    /// 0, and no crown or gift.
    /// </summary>
    public void InitMyRank()
    {
        myRankNumberText.text = "_";
        myUserNameText.text = GetName(GameManager.Instance.User.uid, FacebookHelper.Instance.IsLoggedIn);
        myRankAvatarImage.sprite = GetPicture(GameManager.Instance.User.uid, FacebookHelper.Instance.IsLoggedIn);
        myRankCrownImage.gameObject.SetActive(false);
        myRankGiftBoxImage.gameObject.SetActive(false);
        myHighestScoreText.text = "0";
    }

    /// <summary>
    /// 当网络请求和反馈给本地我的排名的时候
    /// </summary>
    public void UpdateRankList()
    {
        // OrderByDescending is a stable sort, so tied players keep their server order until the
        // user is moved below.
        rankList = rankList.OrderByDescending(o => o.highestScore).ToList();
        int tempScore = -1;
        int tempRank = 0;
        int selfIndex = 0;

        for (int i = 0; i < rankList.Count; i++)
        {
            // Uses competition ranking, where tied scores share the rank of the first in the
            // group. Example: scores 90, 80, 80 and 70 get ranks 1, 2, 2 and 4.
            if (tempScore != rankList[i].highestScore)
            {
                tempScore = rankList[i].highestScore;
                tempRank = i + 1;       // 从1开始
            }

            rankList[i].rank = tempRank;
            rankList[i].rankNumber = tempRank;

            if (rankList[i].id == GameManager.Instance.User.uid)
            {
                // Stores the 1-based list position i + 1, not the shared tempRank shown in the
                // panel.
                GameManager.Instance.User.WeekRaceStatus.rank = i + 1;
                myRankNumberText.text = tempRank.ToString();

                #region judge myRank number or crown

                if (rankList[i].rank > 0 && rankList[i].rank <= 3)
                {
                    myRankNumberText.gameObject.SetActive(false);
                    myRankCrownImage.sprite = rankCrownImages[rankList[i].rank - 1];
                    myRankCrownImage.gameObject.SetActive(true);
                }
                else
                {
                    myRankNumberText.gameObject.SetActive(true);
                    myRankCrownImage.gameObject.SetActive(false);
                }

                #endregion


                #region judge my reward gift

                if (rankList[i].rank != 0)
                {
                    // The settlement stage doubles as the gift icon index. Only stages 0 to 3 have
                    // an icon, and any other stage hides it.
                    int giftIndex = WeekRaceConfig.Instance.GetSettlementRewardStageFromItems(rankList[i].rank);
                    if (giftIndex != -1 && giftIndex < 4)
                    {
                        myRankGiftBoxImage.sprite = instance.rankGiftBoxImages[giftIndex];
                        myRankGiftBoxImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        myRankGiftBoxImage.gameObject.SetActive(false);
                    }
                }
                #endregion

                myRankAvatarImage.sprite = GetPicture(rankList[i].id, rankList[i].isFbid);
                myUserNameText.text = GetName(rankList[i].id, rankList[i].isFbid);
                myHighestScoreText.text = rankList[i].highestScore.ToString();
                selfIndex = i;
            }
        }

        //Let sure I at top of rank list when the score equals others
        for (int j = 0; j < rankList.Count; j++)
        {
            // The first index holding the user's score is the start of their tie group. Moving the
            // user there keeps ranks valid because the whole group shares one rank. When the user
            // is not in the list, selfIndex stays 0 and the loop stops at once.
            if (rankList[j].highestScore == rankList[selfIndex].highestScore)
            {
                if (j == selfIndex)
                {
                    break;
                }
                WeekRaceRankInfo info = rankList[selfIndex];
                rankList.Remove(info);
                rankList.Insert(j, info);
            }
        }

        dataGrid.ResetScrollPosition(true);

        dataGrid.Data = rankList.ToArray();
    }

    /// <summary>
    /// Resolves an avatar sprite. Facebook ids get the cached Facebook picture, and a download is
    /// queued when it is missing. Otherwise a local head icon is used. Other users get their cached
    /// entry from avatars or a randomly chosen head prefab, so each keeps the same face across
    /// rows. The local user loads head0. The chosen fallback is cached in avatars and passed to
    /// FacebookHelper.SetPictureById. An empty id returns null.
    /// </summary>
    public static Sprite GetPicture(string id, bool isFBId)
    {
        if (id.Length == 0)
        {
            return null;
        }

        Sprite sprite = null;
        if (isFBId)
        {
            sprite = FacebookHelper.Instance.GetPictureById(id);
            if (sprite == null)
            {
                FacebookHelper.Instance.AddDownloadPictureId(id);
            }
        }

        if (sprite == null)
        {
            int index = 0;
            if (id != GameManager.Instance.User.uid)
            {
                if (instance.avatars.ContainsKey(id))
                {
                    sprite = instance.avatars[id];
                    return sprite;
                }

                index = MTRandom.GetRandomInt(1, 3);
            }

            var go = ResourceUtils.Load<GameObject>("HeadIcon/head" + index);
            if (go != null)
            {
                sprite = go.GetComponent<SpriteRenderer>().sprite;
            }

            if (!instance.avatars.ContainsKey(id))
            {
                instance.avatars.Add(id, sprite);
            }
            FacebookHelper.Instance.SetPictureById(id, sprite);
        }
        return sprite;
    }

    /// <summary>
    /// Uses the Facebook name when the id is a Facebook id and the user is logged in, and queues a
    /// download if the name is not cached yet. Otherwise builds TT plus the last six characters of
    /// the id with dashes removed, so ab-cd-ef12-34 becomes TTef1234. The local user's id always
    /// gets the localized label instead.
    /// </summary>
    public static string GetName(string id, bool isFBId)
    {
        string name = null;
        if (isFBId && FacebookHelper.Instance.IsLoggedIn)
        {
            name = FacebookHelper.Instance.GetNameById(id);
            if (name == null)
            {
                FacebookHelper.Instance.AddDownloadNameId(id);
            }
        }

        if (name == null)
        {
            name = id.Replace("-", string.Empty);
            name = "TT" + (name.Length > 6 ? name.Substring(name.Length - 6, 6) : name);
        }

        if (id == GameManager.Instance.User.uid)
        {
            name = LangConfig.Current.GetLangByKey("lemonStand.rankingAvatar.desc");
        }
        return name;
    }
}

/// <summary>
/// One ranking row. UpdateRankList sets rank and rankNumber to the same shared rank, and both stay
/// 0 until then.
/// </summary>
public class WeekRaceRankInfo
{
    public string id;
    public int highestScore;
    public bool isFbid;

    public int rankNumber;
    public int rank;
    
    public WeekRaceRankInfo(string id, int highestScore, bool isFbid)
    {
        this.id = id;
        this.highestScore = highestScore;
        this.isFbid = isFbid;
    }

}
