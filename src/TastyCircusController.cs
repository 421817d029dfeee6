using System;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The circus screen over the map: the levels of the current group (child i of levelContent is
/// level i), tickets with their refill countdown, event coins, and the play, lottery and back
/// buttons. A ticket is spent when a group's first level starts.
/// </summary>
public class TastyCircusController : MonoBehaviour
{
    /// <summary>Set in Awake and cleared in OnDestroy.</summary>
    public static TastyCircusController Instance;

    public GameObject content;
    [SerializeField] private Transform levelContent;
    [SerializeField] private Text levelPlayButtonText;
    [SerializeField] private Text ticketText;
    [SerializeField] private Text ticketCountDownText;
    [SerializeField] private Text coinText;
    [SerializeField] private GameObject noTicketTipObj;
    [SerializeField] private Color levelColorPass = Color.white;
    [SerializeField] private Color levelColorNotPass = Color.gray;

    private float _noTicketTipTime;

    private UserModel user
    {
        get { return GameManager.Instance.User; }
    }

    void Awake()
    {
        Instance = this;
        EventManager.RegisterEvent(TTEvent.OnTastyCircusCoinChange.ToString(), UpdateView);
        EventManager.RegisterEvent(TTEvent.OnTastyCircusEnergyChange.ToString(), UpdateView);
        InvokeRepeating("UpdateTicketCountDown", 0, 1.0f);
    }

    void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnTastyCircusCoinChange.ToString(), UpdateView);
        EventManager.UnregisterEvent(TTEvent.OnTastyCircusEnergyChange.ToString(), UpdateView);
        CancelInvoke("UpdateTicketCountDown");
        TastyCircusManager.isInTastyCircusUI = false;
        Instance = null;
    }

    /// <summary>
    /// Shows or hides the screen. A circus win that still has to light its level (the manager's
    /// shouldSupplyLevelProgress) is lit when the screen opens.
    /// </summary>
    public void SetUIActive(bool isActive, bool pass = false)
    {
        TastyCircusManager.isInTastyCircusUI = isActive;
        content.SetActive(isActive);
        if (!isActive) return;
        noTicketTipObj.SetActive(false);
        TastyCircusManager manager = Singleton<TastyCircusManager>.Instance;
        if (manager.shouldSupplyLevelProgress)
        {
            manager.shouldSupplyLevelProgress = false;
            OnLevelLightOn();
        }
        UpdateView();
        MapController.current.MoveToCurrentLevel();
    }

    public void OnLevelLightOn()
    {
        OnLevelLightOn(null);
    }

    /// <summary>The level just won lights up and the next one becomes the current level.</summary>
    public void OnLevelLightOn(Action callback)
    {
        user.TastyCircus.NewLevel();
        UpdateView();
        if (callback != null) callback();
    }

    /// <summary>A lost level puts the group back to its first level.</summary>
    public void OnLevelLightOff(Action callback)
    {
        user.TastyCircus.ResetLevel();
        UpdateView();
        if (callback != null) callback();
    }

    private void UpdateView()
    {
        int index = user.TastyCircus.CurrentLevelIndex;
        for (int i = 0; i < levelContent.childCount; i++)
        {
            Graphic g = levelContent.GetChild(i).GetComponent<Graphic>();
            if (g != null) g.color = i < index ? levelColorPass : levelColorNotPass;
        }
        levelPlayButtonText.text = (index + 1).ToString();
        coinText.text = user.TastyCircus.Coin.ToString();
        EnergyModel model = EnergyMgr.Get(FunctionType.TastyCircus);
        ticketText.text = model == null ? "0" : model.CurEnergy.ToString();
    }

    private void UpdateTicketCountDown()
    {
        EnergyModel model = EnergyMgr.Get(FunctionType.TastyCircus);
        ticketCountDownText.text = model == null || model.IsFull ? string.Empty : TimeUtil.Format(model.Countdown);
        if (noTicketTipObj.activeSelf && Time.time - _noTicketTipTime > 3f) noTicketTipObj.SetActive(false);
    }

    /// <summary>
    /// Plays the current level of the group. Starting the group's first level costs a ticket; with
    /// none left a tip shows instead.
    /// </summary>
    public void OnPlayButtonClick()
    {
        TastyCircusLevelGroupConfigItem item = user.TastyCircus.GetCurrentLevelGroupConfigItem();
        EnergyModel model = EnergyMgr.Get(FunctionType.TastyCircus);
        if (item == null || item.levels.Count == 0 || model == null) return;
        if (user.TastyCircus.CurrentLevelIndex == 0)
        {
            if (model.CurEnergy <= 0)
            {
                noTicketTipObj.SetActive(true);
                _noTicketTipTime = Time.time;
                return;
            }
            model.ChangeEnergy(-1);
        }
        int level = item.levels[Mathf.Min(item.levels.Count - 1, user.TastyCircus.CurrentLevelIndex)];
        if (GameConfig.Instance.HasLevel(level))
        {
            GameManager.Instance.GotoLevelScene(level, LevelLaunchSource.Circus);
        }
        else
        {
            Debug.LogError("TastyCircus: no level " + level);
        }
    }

    public void OnRewardButtonClick()
    {
        PopupPanelManager.Current.ShowCircusLotteryBox(false);
    }

    public void OnBackButtonClick()
    {
        MapController.current.SetTastyCircusUIActive(false);
    }
}
