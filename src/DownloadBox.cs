/*
 * Shows a download popup in one of three states: downloading with a progress bar, failed, or a map
 * prompt with a button. DownloadBoxInfo.mapType is static, so all infos share it and it keeps the
 * last value set by the three-argument constructor. The panel reads its info when the show effect
 * starts and forces the Fail state when the device has no network. From Awake to OnDestroy it
 * listens to two download events. A finished map-zone download closes the panel with Goto, and
 * resource progress either moves the bar or switches the view to Fail.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;

public class DownloadBoxInfo
{
    public static DownloadMapType mapType;
    public DownloadBoxType type;
    public string res;

    /// <summary>
    /// Leaves the static mapType unchanged, so UpdateView uses whatever map type an earlier info
    /// set.
    /// </summary>
    public DownloadBoxInfo(DownloadBoxType type_, string res_ = null)
    {
        type = type_;
        res = res_;
    }
    public DownloadBoxInfo(DownloadBoxType type_, DownloadMapType mapType_, string res_=null)
    {
        type = type_;
        mapType = mapType_;
        res = res_;

    }
}

public class DownloadBox : PopupPanel
{

    public Text title;
    public Text desc;
    public Text btnText;
    public GameObject btn;
    public Text progressText;
    public Slider progressBar;
    public GameObject closeBtn;

    public GameObject otherMap;
    public GameObject newMap;

    public GameObject fail;

    private DownloadBoxInfo _info;
    protected override void Awake()
    {
        base.Awake();
        // These registrations are paired with the UnregisterEvent calls in OnDestroy, which use
        // the same keys and handlers.
        EventManager.RegisterEvent<int>(TTEvent.OnDownloadingMapZoneRes.ToString(), OnDownloadingMap);
        EventManager.RegisterEvent<int>(TTEvent.OnDownloadingRes.ToString(), OnDownloadingRes);
    }

   

    protected override void OnDestroy()
    {
        base.OnDestroy();
        EventManager.UnregisterEvent<int>(TTEvent.OnDownloadingMapZoneRes.ToString(), OnDownloadingMap);
        EventManager.UnregisterEvent<int>(TTEvent.OnDownloadingRes.ToString(), OnDownloadingRes);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideDownloadPanel(this, PopupPanelCloseType.Close);
    }

    private void OnDownloadingMap(int percent)
    {

        // Only the 100 percent event acts; any other value is ignored, so map-zone events never
        // move the bar.
        if (percent == 100)
        {
            PopupPanelManager.Current.HideDownloadPanel(this, PopupPanelCloseType.Goto);
            return;
        }
    }

    /// <summary>
    /// The percent argument is not read. The label and bar use UIDownloadingEntry.Percent, so 45
    /// shows 45% and a bar value of 0.45. Losing the network switches the view to Fail before the
    /// progress is written.
    /// </summary>
    private void OnDownloadingRes(int percent)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            _info.type = DownloadBoxType.Fail;
            UpdateView();
        }

        this.progressText.text = UIDownloadingEntry.Percent + "%";
        this.progressBar.value = UIDownloadingEntry.Percent/100f;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _info = _popupPanelAnimInfo.data as DownloadBoxInfo;

        if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable)
        {
          _info.type = DownloadBoxType.Fail;
        }

        this.progressBar.value = 0f;
        UpdateView();
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;

        OnClose();
        return true;
    }

    private void UpdateView()
    {
        otherMap.SetActive(false);
        newMap.SetActive(false);
        fail.SetActive(false);
        // The button and the progress bar never show together; the bar appears only in the
        // Downloading state.
        btn.SetActive(_info.type != DownloadBoxType.Downloading);
        progressBar.gameObject.SetActive(_info.type == DownloadBoxType.Downloading);
        title.text = LangConfig.Current.GetLangByKey("download.title");
        // Fail is checked first, so it wins over any map type. If mapType is neither Other nor
        // New, only the title is set, and in the New branch the button label is left as it was.
        if (_info.type == DownloadBoxType.Fail)
        {
            fail.SetActive(true);
            desc.text = LangConfig.Current.GetLangByKeyFormat("download.fail.desc",CommonConfig.facebookLikeAward);
            btnText.text = LangConfig.Current.GetLangByKey("common.ok");

        }else if (DownloadBoxInfo.mapType == DownloadMapType.Other)
        {
            otherMap.SetActive(true);
            desc.text = LangConfig.Current.GetLangByKeyFormat("download.synchronization.desc",CommonConfig.facebookLikeAward);
            btnText.text = LangConfig.Current.GetLangByKey("download.button");
        }
        else if (DownloadBoxInfo.mapType == DownloadMapType.New)
        {
            newMap.SetActive(true);
            desc.text = LangConfig.Current.GetLangByKeyFormat("download.map.desc",CommonConfig.facebookLikeAward);
            this.progressText.text = LangConfig.Current.GetLangByKey("download.Download.desc");

        }
    }
    public void OnBtnClick()
    {

    }
}
