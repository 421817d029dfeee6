using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Christmas screen over the map: the levels of the event (child i of levelContent is level
/// i), the bells with their refill countdown, and the play, buy and back buttons.
/// </summary>
public class ChristmasController : MonoBehaviour
{
    /// <summary>Set in Awake and cleared in OnDestroy.</summary>
    public static ChristmasController Instance;

    public GameObject content;
    [SerializeField] private Transform levelContent;
    [SerializeField] private Text levelText;
    [SerializeField] private Text bellText;
    [SerializeField] private Text bellCountDownText;
    [SerializeField] private Color levelColorPass = Color.white;
    [SerializeField] private Color levelColorNotPass = Color.gray;

    private ChristmasDataModel data
    {
        get { return GameManager.Instance.User.GetDataModel<ChristmasDataModel>(); }
    }

    void Awake()
    {
        Instance = this;
        EventManager.RegisterEvent(TTEvent.OnChristmasNewLevel.ToString(), UpdateView);
        EventManager.RegisterEvent<EnergyModel>(TTEvent.OnEnergyModelChange.ToString(), OnEnergyModelChange);
        InvokeRepeating("UpdateBellCountDown", 0, 1.0f);
    }

    void OnDestroy()
    {
        EventManager.UnregisterEvent(TTEvent.OnChristmasNewLevel.ToString(), UpdateView);
        EventManager.UnregisterEvent<EnergyModel>(TTEvent.OnEnergyModelChange.ToString(), OnEnergyModelChange);
        CancelInvoke("UpdateBellCountDown");
        Instance = null;
    }

    public void SetUIActive(bool isActive)
    {
        content.SetActive(isActive);
        if (isActive)
        {
            UpdateView();
            MapController.current.MoveToCurrentLevel();
        }
    }

    /// <summary>
    /// After a won level (the data has moved on to the next one): the won level's reward opens in
    /// the award box, where it is claimed.
    /// </summary>
    public void CollectLevelDiamonds()
    {
        UpdateView();
        ChristmasLevelConfigItem item = ChristmasLevelConfig.Instance.Get(data.MaxLevel - 1);
        if (item != null && item.reward != null && item.reward.Count > 0)
        {
            PopupPanelManager.Current.ShowChristmasAwardBox(new ChristmasRewardInfo(item.reward));
        }
    }

    private void OnEnergyModelChange(EnergyModel model)
    {
        if (model.funcType == FunctionType.Christmas) UpdateView();
    }

    private void UpdateView()
    {
        int passed = data.MaxLevel;
        for (int i = 0; i < levelContent.childCount; i++)
        {
            Graphic g = levelContent.GetChild(i).GetComponent<Graphic>();
            if (g != null) g.color = i < passed ? levelColorPass : levelColorNotPass;
        }
        levelText.text = Mathf.Min(passed + 1, ChristmasLevelConfig.Instance.items.Count).ToString();
        EnergyModel model = Singleton<ChristmasManager>.Instance.ChristmasEnergyModel;
        bellText.text = model == null ? "0" : model.CurEnergy.ToString();
    }

    private void UpdateBellCountDown()
    {
        EnergyModel model = Singleton<ChristmasManager>.Instance.ChristmasEnergyModel;
        bellCountDownText.text = model == null || model.IsFull ? string.Empty : TimeUtil.Format(model.Countdown);
    }

    public void OnPlayButtonClick()
    {
        PopupPanelManager.Current.ShowChristmasTaskBox();
    }

    public void OnBuyButtonClick()
    {
        PopupPanelManager.Current.ShowChristmasEnergyBuyBox();
    }

    public void OnBackButtonClick()
    {
        MapController.current.SetChristmasUIActive(false);
    }
}
