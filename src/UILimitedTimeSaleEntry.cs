/*
 * Shows the limited-time sale entry and its countdown. On start and on resume it fetches the time
 * from the server; the reply refreshes the sale helper and shows the entry if a sale exists.
 * Update then updates the countdown once per second and hides the entry when the sale ends and
 * autoClose is set.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class UILimitedTimeSaleEntry: LeftIconEntry
{
    private static UILimitedTimeSaleEntry _current;

    [SerializeField] private GameObject _content;
    [SerializeField] private GameObject entry_Activity;
    [SerializeField] private GameObject entry_Normal;

    [SerializeField] private Text label_Activity;
    [SerializeField] private Text countDownText_Activity;
    [SerializeField] private Text countDownText_Normal;

    public bool autoClose;
    public static UILimitedTimeSaleEntry Current
    {
        get { return _current; }
    }

    void Awake()
    {
        autoClose = true;
        _current = this;
        _content.SetActive( false );
    }

    void OnDestory()
    {
        _current = null;
    }

    void Start()
    {
        Refresh();
    }

    void Refresh()
    {
        // Cheat mode asks the server for the user time instead of the real time.
        if( Singleton<GameManager>.Instance.IsCheat )
        {
            GameServerHelper.Instance.GetUserTime(ResultCallBack);
        }
        else
        {
            GameServerHelper.Instance.GetRealTime(ResultCallBack);
        }
    }
    void OnApplicationPause(bool hasPaused)
    {
        // Fetches again on resume, because the sale state may have changed while the app was
        // paused.
        if (!hasPaused)
        {
            Refresh();
        }
    }

    private float _optTime = 0;
    void Update()
    {
        // Nothing runs until the server sync has happened and the content is shown.
        if( !GameServerHelper.HadSyncByServer )
        {
            return;
        }

        if( !_content.activeSelf )
        {
            return;
        }

        if( LimitedTimeSaleHelper.Instance.CurrentLtsItem == null )
        {
            // With autoClose false, the content stays visible after the sale item is gone.
            if( autoClose )
            {
                _content.SetActive( false );
            }
            return;
        }

        _optTime += Time.deltaTime;

        // The first tick comes one second after showing; CheckThenShowContent already fills the
        // text right away.
        if( _optTime >= 1f )
        {
            _optTime = 0f;
            RefreshTimerText();
        }
    }

    private void RefreshTimerText()
    {
        var lapseTime = LimitedTimeSaleHelper.Instance.Timer.GetRemainingTime();
        if( lapseTime < 0 )
        {
            // An expired sale is unregistered, and the next Update then finds no item and hides
            // the entry.
            LimitedTimeSaleHelper.Instance.UnregisterLtsItem();
            return;
        }

        var timeSpan = new System.TimeSpan( 0, 0, lapseTime );

        //设置剩余时间
        int hours = timeSpan.Hours + timeSpan.Days*24;

        if (countDownText_Activity.gameObject.activeSelf)
        {
            countDownText_Activity.text = string.Format("{0:00}:{1:00}:{2:00}", hours, timeSpan.Minutes,timeSpan.Seconds);
        }
        if (countDownText_Normal.gameObject.activeSelf)
        {
            countDownText_Normal.text = string.Format("{0:00}:{1:00}:{2:00}", hours, timeSpan.Minutes, timeSpan.Seconds);
        }

    }

    private void ResultCallBack( WWW www )
    {
        // Unity's null check guards against a reply arriving after destruction.
        if( this == null )
        {
            return;
        }

        long requestTime;
        if( string.IsNullOrEmpty( www.error ) && long.TryParse( www.text, out requestTime ) )
        {
            LimitedTimeSaleHelper.Instance.Refresh( requestTime );
            CheckThenShowContent();
        }
        else
        {
            Debug.LogWarning( "UI_LtsEntry::wrong read utc time from server" + www.text );
            // On a failed or unparsable reply the helper is not refreshed, yet the entry is still
            // shown if an item already exists.
            CheckThenShowContent();
        }
    }

    static bool alreadyShown=false;
    public void CheckThenShowContent()
    {
        if( LimitedTimeSaleHelper.Instance.CurrentLtsItem == null )
        {
            return;
        }
        // 刷新入口形象
        UpdateEntryImage();

        _content.SetActive( true );
        RefreshTimerText();
        alreadyShown = true;
    }

    public void UpdateEntryImage()
    {           
        var ltsItem = LimitedTimeSaleHelper.Instance.CurrentLtsItem;
        if( ltsItem != null )
        {
            // Type 1 shows the activity look with a localized title; any other type shows the
            // normal look.
            if (ltsItem.type==1)
            {
                entry_Activity.SetActive(true);
                entry_Normal.SetActive(false);

                var titleLangkey = ltsItem.titleLangKey;
                label_Activity.text = LangConfig.Current.GetLangByKey(titleLangkey);
            }  
            else
            {
                entry_Activity.SetActive(false);
                entry_Normal.SetActive(true);
            }
        }
    }

    public bool NeedToAutoShowBox()
    {
        return (_content.activeSelf && LimitedTimeSaleHelper.Instance.AutoShow);
    }

    public void OnClick()
    {
        string iapKey=string.Empty;
        var ltsItem = LimitedTimeSaleHelper.Instance.CurrentLtsItem;
        if (ltsItem!=null)
        {
            iapKey = ltsItem.iapKey;
        }
        // A click passes 1 and the auto path passes 0, so the box can tell the two apart; an empty
        // iapKey is sent when no item exists.
        PopupPanelManager.Current.ShowLtsBox(1, iapKey);
    }

    public void AutoShowLtsPanel()
    {
        string iapKey = string.Empty;
        var ltsItem = LimitedTimeSaleHelper.Instance.CurrentLtsItem;
        if (ltsItem != null)
        {
            iapKey = ltsItem.iapKey;
        }
        PopupPanelManager.Current.ShowLtsBox(0, iapKey);
        // Clearing AutoShow stops NeedToAutoShowBox from returning true again until the helper
        // sets the flag once more.
        LimitedTimeSaleHelper.Instance.AutoShow = false;
    }
}
