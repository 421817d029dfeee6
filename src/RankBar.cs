/*
 * Friends leaderboard strip for a single level, kept in the global UI cache and reached through
 * Current. Model-change handlers only raise two dirty flags. Update consumes those flags on frames
 * when the bar is active, and a flag raised while hidden waits until the bar is shown again. Show
 * redraws the cached scores at once when the level changes, and after the fade-in it flags a
 * server fetch of fresh friend scores. RankItemInfo is the plain row record that feeds each
 * RankItem.
 */
using QuabeRex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RankBar : MonoBehaviour , UICacheInfo
{
    public GameObject connectView;
    public Text fbConnectLabel;
    public GameObject rankView;
    public Text title;
    public Text inviteLabel;
    public RectTransform itemHolder;
    /// <summary>
    /// Starts at 0, and Show refreshes only when it is given a different level.
    /// </summary>
    private int _level;
    /// <summary>
    /// Cooldown in seconds for the Facebook connect button.
    /// </summary>
    private float cdTime = 2f;
    private CanvasGroupFade _canvasGroupFade;

    /// <summary>
    /// _updateList redraws the rows from cached user data. _updateRankList asks the server for
    /// friend scores of _level, and new data then arrives through the bound properties.
    /// </summary>
    private bool _updateList;
    private bool _updateRankList;

    #region 接口函数

    #region UICacheContainer 接口函数

    UIHolderType UICacheInfo.HolderType()
    {
        return UIHolderType.Info;
    }

    bool UICacheInfo.GlobalCache()
    {
        return true;
    }

    GameObject UICacheInfo.CacheGameObject()
    {
        return gameObject;
    }

    #endregion

    #endregion

    public static RankBar Current
    {
        // Looked up in the UI manager cache on every access rather than stored in a static field.
        get { return UIManager.Instance.GetCacheGameObject<RankBar>(); }
    }

	private void Awake () 
    {
        // A rejected instance skips the fade component lookup and all four model bindings.
        if (false == UIManager.Instance.AddCacheGameObject<RankBar>(this))
        {
            return;
        }

        _canvasGroupFade = GetComponent<CanvasGroupFade>();

        ModelBinder.BindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
        ModelBinder.BindProp(ModelPropKey.UserFriends.ToString(), OnFriendsDataChanged);
        ModelBinder.BindProp(ModelPropKey.UserLevelInfo.ToString(), OnUserLevelInfoChanged);
        ModelBinder.BindProp(ModelPropKey.FriendsLevelInfo.ToString(), OnFriendsLevelInfoChanged);

        gameObject.SetActive(false);
	}

    /// <summary>
    /// Pool of row objects. Entry 0 is also the template for extra rows, so the list must hold at
    /// least one item before a logged-in UpdateList runs.
    /// </summary>
    public List<GameObject> _items = new List<GameObject>();

    private bool buttonCD;
    private float lastClickTime;

    void Update()
    {
        // Uses unscaled real time, so pausing does not stretch the cooldown. A click at 10.0 s is
        // unblocked on the first frame after 12.0 s.
        if (Time.realtimeSinceStartup - lastClickTime > cdTime)
        {
            buttonCD = false;
        }

        if (gameObject.activeSelf && _updateRankList)
        {
            _updateRankList = false;
            // The flag is cleared first, so a fetch requested while logged out is dropped rather
            // than retried.
            if (FacebookHelper.Instance.IsLoggedIn)
            {
                GameServerHelper.Instance.UpdateCurrUserFriendsLevelScores(_level);
            }
        }

        if (gameObject.activeSelf && _updateList)
        {
            _updateList = false;
            UpdateList();
        }
    }

    private void OnDestroy()
    {
        // Unbinds the same four keys and handlers that Awake bound.
        ModelBinder.UnbindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnFacebookLoginLogoutChanged);
        ModelBinder.UnbindProp(ModelPropKey.UserFriends.ToString(), OnFriendsDataChanged);
        ModelBinder.UnbindProp(ModelPropKey.UserLevelInfo.ToString(), OnUserLevelInfoChanged);
        ModelBinder.UnbindProp(ModelPropKey.FriendsLevelInfo.ToString(), OnFriendsLevelInfoChanged);
    }

    public void Show(int level)
    {
        // With social features off, Show changes nothing, not even visibility.
        if (!CommonConfig.socialAble)
        {
            return;
        }
        bool updateList = false;
        // Reshowing the same level neither redraws nor fetches, and only fades in and refreshes
        // the header view.
        if (_level != level)
        {
            _level = level;
            updateList = true;
            UpdateList();   //先更新当前缓存的好友成绩
        }
        // Any running fade is stopped before the fade-in, just as Hide does before fading out.
        _canvasGroupFade.StopActionAnim();
        gameObject.SetActive(true);
        // The callback captures the local updateList, so the server fetch is flagged only after
        // the fade-in and only when the level changed.
        _canvasGroupFade.FadeInAnim(delegate() {
            if (updateList)
            {
                _updateRankList = true; //改变了需要拉取该关排行好友成绩
            }
        });
        UpdateView();
    }

    public void Hide()
    {
        _canvasGroupFade.StopActionAnim();
        _canvasGroupFade.FadeOutAnim(delegate(){
            gameObject.SetActive(false);
        });
    }

    private void UpdateView()
    {
        if (!FacebookHelper.Instance.IsLoggedIn)
        {
            connectView.SetActive(true);
            rankView.SetActive(false);
            title.text = LangConfig.Current.GetLangByKey("rankBar.title.connect");
            fbConnectLabel.text = LangConfig.Current.GetLangByKey("social.facebook.connect");
        }
        else
        {
            connectView.SetActive(false);
            rankView.SetActive(true);
            title.text = LangConfig.Current.GetLangByKey("rankBar.title.rank");
            inviteLabel.text = LangConfig.Current.GetLangByKey("common.invite");
        }
    }

    private void UpdateList()
    {
        // Every pooled row is hidden first, so logging out leaves the strip empty and surplus rows
        // stay hidden.
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].SetActive(false);
        }
        if (!FacebookHelper.Instance.IsLoggedIn)
        {
            return;
        }
        List<RankItemInfo> infoList = GameManager.Instance.User.GetRankItemsByLevel(_level);
        
        float scrollRectWidth = 0f;
        float offsetX = 0f;
        GameObject prefabObject = _items[0];
        for (int i = 0; i < infoList.Count; i++)
        {
            GameObject itemObject = null;
            if (i < _items.Count)
            {
                // Pooled rows are reused in order, and new clones of entry 0 are parented without
                // keeping world position, then added to the pool.
                itemObject = _items[i];
            }
            else
            {
                itemObject = Instantiate(prefabObject, Vector3.zero, Quaternion.identity) as GameObject;
                itemObject.transform.SetParent(itemHolder, false);
                _items.Add(itemObject);
            }
            RectTransform itemRectTransform = itemObject.GetComponent<RectTransform>();
            if (itemRectTransform != null)
            {
                // Rows are laid out left to right, each placed at the summed width of the rows
                // before it. Three 200-wide rows land at x 0, 200 and 400, giving a holder 600
                // wide. A row without a RectTransform adds no width.
                Vector2 itemPosition = itemRectTransform.anchoredPosition;
                float itemWidth = itemRectTransform.sizeDelta.x;
                itemPosition.x = offsetX;
                itemRectTransform.anchoredPosition = itemPosition;
                offsetX += itemWidth;
                scrollRectWidth += itemWidth;
            }
            RankItem rankItem = itemObject.GetComponent<RankItem>();
            if (rankItem != null)
            {
                // The rank is the 1-based position in the order returned by GetRankItemsByLevel.
                rankItem.UpdateRankItemInfo(i + 1, infoList[i]);
            }
            itemObject.SetActive(true);
        }
        // The content width is set to the total row width, so an empty list gives width 0.
        Vector2 scrollSize = itemHolder.sizeDelta;
        scrollSize.x = scrollRectWidth;
        itemHolder.sizeDelta = scrollSize;
    }

    public void OnConnectFacebook()
    {
        // Clicks during the cooldown are ignored, and lastClickTime is only reset by an accepted
        // click.
        if (buttonCD)
        {
            return;
        }
        buttonCD = true;
        lastClickTime = Time.realtimeSinceStartup;
        FacebookHelper.Instance.LogIn(FacebookLoginSourceType.RankBar);
    }

    public void OnInviteFriends()
    {
        // The bar hides during the invite flow, and CallbackShow reopens it for the same level.
        Hide();
        GameManager.Instance.User.InviteFriends(false, "RankBar", CallbackShow);
    }

    bool CallbackShow(object obj)
    {
        // _level is unchanged, so this Show only fades in without a redraw or a fetch.
        Show(_level);
        return false;
    }

    public void OnFacebookLoginLogoutChanged(object changeValue)
    {
        // Only acts while visible, where it switches between the connect and rank views and queues
        // a redraw.
        if (gameObject.activeSelf)
        {
            UpdateView();
            _updateList = true;
        }
    }

    public void OnFriendsDataChanged(object changeValue)
    {
        // Any change to the friends list queues a server fetch for the current level, even when
        // the bar is hidden.
        _updateRankList = true;
    }

    public void OnFriendsLevelInfoChanged(object changeValue)
    {
        // changeValue must be a boxed int level, and only the level on display queues a redraw.
        if ((int)changeValue == _level)
        {
            _updateList = true;
        }
    }

    public void OnUserLevelInfoChanged(object changeValue)
    {
        if ((int)changeValue == _level)
        {
            _updateList = true;
        }
    }
}

/// <summary>
/// One leaderboard row: friend id, display name and score for a level, with DebugInfo formatting
/// them for logs.
/// </summary>
public class RankItemInfo
{
    public string id;
    public string name;
    public int score;
    public RankItemInfo(string id_, string name_, int score_)
    {
        id = id_;
        name = name_;
        score = score_;
    }

    public string DebugInfo()
    {
        return "{RankItemInfo: id = " + id + ", name = " + name + ", score = " + score + "}";
    }
}
