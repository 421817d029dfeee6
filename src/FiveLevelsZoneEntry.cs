/*
 * Shows the map-screen button for the activity and opens the view popup when it is clicked. Once
 * per second, CheckActive shows the button only when the activity is open, the first-enter flag is
 * false, the function is open and the asset bundle is present, and it also refreshes the countdown
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FiveLevelsZoneEntry : MonoBehaviour
{
    [SerializeField]
    private GameObject content;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text countDownText;

    void Start()
    {
        title.text = LangConfig.Current.GetLangByKey("fiveLevelsZone.title");
        content.GetComponent<Button>().onClick.AddListener(OnClick);
        // The string-named InvokeRepeating calls CheckActive at once and then every second.
        // Because reading the countdown closes an expired activity, this polling also ends the
        // activity at zero.
        InvokeRepeating("CheckActive", 0f, 1f);
    }

    private void CheckActive()
    {
        bool assetExist = QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.AssetBundleExist();
        bool firstEnter = QuabeRex.Singleton<GameManager>.Instance.User.GetDataModel<FiveLevelsZoneDataModel>().FirstEnter;
        bool functionStatusOpen = QuabeRex.Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.FiveLevelsZone);
        content.SetActive(QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.IsOpen && !firstEnter && functionStatusOpen && assetExist);
        countDownText.text = QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.CountdownText;
    }

    public void OnClick()
    {
        PopupPanelManager.Current.ShowGeneralBox<FiveLevelsZoneViewBox>(PopupPanelWayType.SLIDE_UP);
        Tracker.Instance.TrackFiveLevelsZoneMap(0);
    }
}
