/*
 * Shows combined download progress for resources and map-zone resources, keeping the state in
 * statics so that it carries over to the next instance. Both download events feed the statics.
 * Finishing the map download hides the entry and switches to targetZone.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class UIDownloadingEntry : LeftIconEntry
{
    private static UIDownloadingEntry _current;
    private static int mapResPercent;
    private static bool needShow;
    private static int resPercent;


    public static int targetZone;
    public GameObject content;
    public Slider progress;
    public Text progressText;

    /// <summary>
    /// Integer average: 60 and 20 give 40, while 99 and 100 give 99.
    /// </summary>
    public static int Percent => (resPercent + mapResPercent)/2;

    /// <summary>
    /// Does nothing while no instance exists, so needShow changes only while an instance is alive.
    /// </summary>
    public static void Show(bool show = true)
    {
        if (_current)
        {
            needShow = show;
            _current.content.SetActive(show);
        }
    }

    private void Awake()
    {
        _current = this;
        // Reapplies the visibility that was last requested, so a new instance matches the old one.
        content.SetActive(needShow);
        progressText.text = "0%";

        // 监听下载事件
        EventManager.RegisterEvent<int>(TTEvent.OnDownloadingMapZoneRes.ToString(), OnDownloadingMap);
        EventManager.RegisterEvent<int>(TTEvent.OnDownloadingRes.ToString(), OnDownloadingRes);
    }

    private void OnDestroy()
    {
        _current = null;

        EventManager.UnregisterEvent<int>(TTEvent.OnDownloadingMapZoneRes.ToString(), OnDownloadingMap);
        EventManager.UnregisterEvent<int>(TTEvent.OnDownloadingRes.ToString(), OnDownloadingRes);
    }

    private void OnDownloadingMap(int percent)
    {
        // Only OnDownloadingRes refreshes the text and slider, so map progress shows up at the
        // next resource event.
        mapResPercent = percent;
        if (percent == 100)
        {
            Show(false);
            // targetZone must be set before the map download reaches 100.
            MapController.current.SwitchZone(targetZone,string.Empty,DownloadMapType.Other);
        }
    }


    private void OnDownloadingRes(int percent)
    {
        resPercent = percent;
        progressText.text = Percent + "%";
        progress.value = Percent/100f;
    }

    public void OnClick()
    {
        PopupPanelManager.Current.ShowDownloadPanel(new DownloadBoxInfo(DownloadBoxType.Downloading, null));
    }
}
