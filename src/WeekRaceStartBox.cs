/*
 * Shows the week race start popup. Localised texts are filled in when it opens, and the counter
 * shows the activity's remaining time, refreshed every frame. Confirming opens the week race UI
 * only while the activity is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeekRaceStartBox : PopupPanel {

	public Text title;
	public Text desc;
	public Text counter;
	public GameObject playButton;

	protected override void OnShowEffectStart() {
		base.OnShowEffectStart ();
		var lang = LangConfig.Current;
		playButton.GetComponentInChildren<Text> ().text = lang.GetLangByKey ("common.play");
		title.text = lang.GetLangByKey ("lemonStand.title");
		desc.text = lang.GetLangByKey ("lemonStand.start.desc");
	}

	/// <summary>
	/// Returns the base answer, so escape closes the box only when the base allows it.
	/// </summary>
	public override bool CanEscape() {
		if (base.CanEscape ()) {
			this.OnClose ();
		}
		return base.CanEscape();
	}

	public void OnClose() {
		PopupPanelManager.Current.HideWeekRaceStartBox (this, PopupPanelCloseType.Close);
	}

	public void OnConfirm() {
		if (QuabeRex.Singleton<InstanceWeekRaceActivityHelper>.Instance.IsActive) {
			MapController.current.SetWeekRaceUIActive (true, TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
		}
		PopupPanelManager.Current.HideWeekRaceStartBox (this, PopupPanelCloseType.OK);
	}

	void Update() {
		counter.text = QuabeRex.Singleton<InstanceWeekRaceActivityHelper>.Instance.weekRaceStatus.RemainTimeFormat;
	}

	public override void BoxOverlayClick() {
		base.BoxOverlayClick ();
		this.OnClose ();
	}
}
