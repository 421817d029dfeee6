/*
 * Shows or hides the week race entry button on a half-second polling cycle and keeps its timer and
 * badge in step with the user's week race data. While the button is visible, the badge shows a new
 * marker on first entry. Otherwise it shows the remaining play count, or an exclamation mark when
 * a reward ad can be played, or nothing. Clicking opens the week race UI, and a download progress
 * handler drives a radial bar and marks the shared download state done at 100.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class WeekRaceEntry : MonoBehaviour
{
    public GameObject entryButton;
    public Text entryButtonText;

    public Text entryTimerText;

    public Image entryTipImage;
    public Text entryTipText;

    public GameObject newTip;
    public Sprite entryTipSpriteNoNumber;
    public Sprite entryTipSpriteNumber;

    public GameObject downloadView;
    public Image progressBar;
    public Transform handle;
    public Text progressText;

    private float lastFreshTime;

    #region Mono

    void Start()
    {
        entryButtonText.text = LangConfig.Current.GetLangByKey("lemonStand.title");
        // Stays hidden until Update decides visibility, which first happens once half a second of
        // game time has passed.
        entryButton.SetActive(false);
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// progress is a percentage. For example, 25 gives fillAmount 0.25 and a handle angle of -90
    /// degrees, and 100 gives a full turn.
    /// </summary>
    void OnWeekRaceDownloadCmd(int progress)
    {
        progressBar.fillAmount = progress / 100f;
        var angle = handle.localEulerAngles;
        angle.z = progressBar.fillAmount * -360;
        handle.localEulerAngles = angle;
        progressText.text = progress + "%";
        if (progress == 100)
        {
            downloadView.SetActive(false);
            downState = DownloadState.Done;
        }
    }

    #endregion Mono

    public void OnClick()
    {
        SoundManager.Instance.WindowOpen();
        MapController.current.SetWeekRaceUIActive(true, TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
        GameManager.Instance.EvtelorHelper.ClickIcon(6);
    }
    /// <summary>
    /// Because it is static, the download state is shared by every entry instance and outlives any
    /// single one.
    /// </summary>
    static DownloadState downState = DownloadState.Waiting;

    void Update()
    {
        // 用于减少脚本调用频率，减轻性能压力
        if (Time.time - lastFreshTime < 0.5f)
        {
            return;
        }
        lastFreshTime = Time.time;

        // Visible only when the server sync is done, the activity is active and some network is
        // reachable.
        entryButton.SetActive(GameServerHelper.HadSyncByServer
                              && InstanceWeekRaceActivityHelper.Instance.IsActive
                              && Application.internetReachability != NetworkReachability.NotReachable);
        if (entryButton.activeSelf)
        {
            var data = GameManager.Instance.User.WeekRaceStatus;

            entryTimerText.text = InstanceWeekRaceActivityHelper.Instance.weekRaceStatus.RemainTimeFormat;
            newTip.SetActive(data.IsFirstEnterWeekRaceUI);
            entryTipImage.gameObject.SetActive(!data.IsFirstEnterWeekRaceUI);

            if (!newTip.activeSelf)
            {
                
                if (GameManager.Instance.User.WeekRaceData.PlayTimes > 0)
                {
                    entryTipImage.gameObject.SetActive(true);
                    entryTipImage.sprite = entryTipSpriteNumber;
                    entryTipText.text = GameManager.Instance.User.WeekRaceData.PlayTimes.ToString();
                    entryTipText.gameObject.SetActive(true);
                }
                else if (AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_WeekRace_GetChance))
                {
                    entryTipImage.gameObject.SetActive(true);
                    entryTipText.text = "!";
                    entryTipImage.sprite = entryTipSpriteNoNumber;
                    entryTipText.gameObject.SetActive(false);
                }
                else
                {
                    entryTipImage.gameObject.SetActive(false);
                }
            }
        }
    }
}
