/*
 * Shows the countdown for the instance-zone activity and leaves the zone on click.
 */
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIInstanceZoneExit : MonoBehaviour
{
    public Text countDown;
    public Text desc;

    void Start()
    {
        desc.text = LangConfig.Current.GetLangByKey("UIInstanceZoneExit.desc");
    }

    void Update()
    {
        // Refreshes every frame, with negative remaining time shown as 0.
        RefreshTimerText();
    }

    private void RefreshTimerText()
    {
        var lapseTime = Singleton<InstanceZoneActivityHelper>.Instance.GetRemainingTime();
        if( lapseTime < 0 )
        {
            lapseTime = 0;
        }
        countDown.text = TimeUtil.Format( lapseTime );
    }

    public void OnClick()
    {
        if (InstanceMapZone.Instance != null)
        {
            // Clicks are ignored while the pass-levels effect plays inside the instance zone.
            if (InstanceMapZone.Instance.IsPlayingPassLevelsEffect)
            {
                return;
            }
        }

        SoundManager.Instance.WindowClose();

        MapController.current.SwitchToNormalZone();
    }
}
