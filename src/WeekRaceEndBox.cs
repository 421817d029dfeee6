/*
 * Popup shown when a weekly race ends. When shown, it fills its title, description and button
 * label from the current language config. Both ways of closing it hide the box through the popup
 * manager. If the week race UI is open, closing also turns that UI off and clears the
 * week-race-over flag.
 */
using UnityEngine.UI;
using UnityEngine;

public class WeekRaceEndBox : PopupPanel {

	public Text title;
    public Text desc;
    public Text counter;
    public GameObject playButton;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LangConfig lang = LangConfig.Current;
        playButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.ok", null);
        title.text = lang.GetLangByKey("lemonStand.title", null);
        desc.text = lang.GetLangByKey("lemonStand.close.desc", null);
    }

	public override bool CanEscape ()
	{
		// When escape is allowed, the box runs the normal close path before reporting back, so
		// escape acts like the close button.
		if( base.CanEscape() )
		{
			this.OnClose ();
		}

		return base.CanEscape();
	}

	public void OnClose()
	{
        PopupPanelManager.Current.HideWeekRaceEndBox(this, PopupPanelCloseType.Close);
        
        if (WeekRaceUIManager.isInWeekRaceUI)
        {
            MapController.current.SetWeekRaceUIActive(false,TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
            InstanceWeekRaceActivityHelper.isShowWeekRaceOver = false;
        }   
    }

    public void OnConfirm()
    {
        // Same as OnClose, except that the manager is told the box was closed with OK.
        PopupPanelManager.Current.HideWeekRaceEndBox(this, PopupPanelCloseType.OK);

        if (WeekRaceUIManager.isInWeekRaceUI)
        {
            MapController.current.SetWeekRaceUIActive(false,TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
            InstanceWeekRaceActivityHelper.isShowWeekRaceOver = false;
        }
    }
}
