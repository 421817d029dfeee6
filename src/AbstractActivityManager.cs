using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the level-run event managers: the event opens from the server's function info (once per
/// activity id, within its start time and duration), counts down through ActivityMgr, shows its
/// start box once a day and drives its map icon.
/// </summary>
public abstract class AbstractActivityManager : Manager
{
    public abstract BaseActivityDataModel GetBaseDataModel();
    public abstract FunctionType GetFunctionType();
    public abstract LevelLaunchSource GetLevelLaunchSource();
    public abstract int GetUnlockLevel();
    public abstract string GetEntryTitle();
    public abstract void OnClickEntry();
    public abstract void ShowStartBox();
    public abstract void LevelSuccess(bool success);

    private GameObject _iconContent;
    private Text _iconCountdown;
    private float _iconTime;

    protected UserModel User
    {
        get { return Singleton<GameManager>.Instance.User; }
    }

    public ActivityModel ActivityModel
    {
        get { return ActivityMgr.Get(GetFunctionType()); }
    }

    public bool IsOpen
    {
        get { return Countdown > 0; }
    }

    /// <summary>
    /// Seconds left; reaching zero closes the activity.
    /// </summary>
    public int Countdown
    {
        get
        {
            ActivityModel model = ActivityModel;
            if (model == null) return 0;
            int countdown = model.Countdown;
            if (countdown <= 0)
            {
                CloseActivity();
                return 0;
            }
            return countdown;
        }
    }

    public string CountdownText
    {
        get { return TimeUtil.Format(Countdown); }
    }

    public override void Init()
    {
        EventManager.RegisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
    }

    public override void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnNewDayStart.ToString(), OnNewDayStart);
        EventManager.UnregisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionInfoResult);
        base.OnDestroy();
    }

    private void OnNewDayStart()
    {
        GetBaseDataModel().TodayFirstEnter = true;
    }

    /// <summary>
    /// Opens the activity the server's function info names, when its assets are present, the
    /// player has reached the unlock level and the id is newer than the last one opened.
    /// </summary>
    private void OnFunctionInfoResult()
    {
        if (!AssetBundleExist() || IsOpen || User.CurrMaxLevel < GetUnlockLevel()) return;
        FunctionType func = GetFunctionType();
        if (!User.FunctionStatus.IsOpen(func)) return;
        MTJSONObject data = User.FunctionStatus.GetFunctionConfig(func);
        if (data == null || !data.isDict) return;
        int id = data.GetInt("id", 0);
        if (id == 0 || id <= GetBaseDataModel().LastOpenedActivityId) return;
        long startTime = data.GetLong("startTime", 0);
        int duration = data.GetInt("duration", 0);
        long now = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
        if (now > startTime && now < startTime + duration)
        {
            OpenActivity(data.GetInt("configId", 1), (int)(duration - (now - startTime)));
            GetBaseDataModel().LastOpenedActivityId = id;
        }
    }

    public void OpenActivity(int configId, int duration)
    {
        BaseActivityDataModel dm = GetBaseDataModel();
        dm.BaseReset();
        dm.CurrentItemIndex = configId;
        ActivityMgr.Set(GetFunctionType(), TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds), duration, true);
    }

    public void CloseActivity()
    {
        ActivityMgr.Remove(GetFunctionType());
        if (_iconContent != null) _iconContent.SetActive(false);
    }

    public bool AssetBundleExist()
    {
        string ab = string.Format("{0}.ab", GetFunctionType()).ToLower();
        return !Singleton<AssetBundleManager>.Instance.HasMissingAssets(true, ab);
    }

    /// <summary>
    /// The daily start box: shown on the first map visit of each day while the activity runs.
    /// </summary>
    public virtual bool CheckDailyBox()
    {
        if (!IsOpen) OnFunctionInfoResult();
        BaseActivityDataModel dm = GetBaseDataModel();
        if (dm.TodayFirstEnter && IsOpen && AssetBundleExist())
        {
            dm.TodayFirstEnter = false;
            ShowStartBox();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fills the map icon: shown only while the activity runs, the title from the language sheet,
    /// the countdown refreshed every second, and a tap opens the entry.
    /// </summary>
    public void UpdateActivityIcon(GameObject content, Text title, Text countDown)
    {
        _iconContent = content;
        _iconCountdown = countDown;
        title.text = GetEntryTitle();
        countDown.text = CountdownText;
        content.SetActive(IsOpen && AssetBundleExist());
        Button button = content.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveListener(OnClickEntry);
            button.onClick.AddListener(OnClickEntry);
        }
    }

    protected virtual void Update()
    {
        if (_iconCountdown == null) return;
        _iconTime += Time.deltaTime;
        if (_iconTime >= 1f)
        {
            _iconTime = 0f;
            _iconCountdown.text = CountdownText;
        }
    }
}
