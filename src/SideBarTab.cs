/*
 * One side-bar tab button. It opens or closes its panel through the parent SideBar, switches
 * between normal and selected visuals, and shows the panel's notice count as a badge capped at
 * "99+". Awake links the tab to its panel so the panel can ask it to refresh the badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideBarTab : MonoBehaviour
{
	public GameObject normalView;
	public GameObject selectView;
	public GameObject noticeView;
	public SideBarPanel panelView;

	SideBar _sideBar;
	bool _selected;

	Text noticeCountText;


	public void OnClick ()
	{
		if (_selected) {
			_sideBar.SetSideBarStatus(SideBarStatus.Close);
		}
		else {
			_sideBar.SetSideBarStatus(panelView.Status());
		}
	}

	public void SetStatus (SideBarStatus stauts)
	{
		_selected = stauts == panelView.Status ();
		// While the bar is closed, every tab shows the selected look, not only the open one.
		bool selected = _selected || stauts == SideBarStatus.Close;
		normalView.SetActive (!selected);
		selectView.SetActive (selected);

		int number = panelView.NoticeCount ();
		noticeView.gameObject.SetActive (number > 0);
		if(noticeCountText)
		{
			noticeCountText.text = number.ToString();
			// Counts above 99 show as "99+"; for example, 150 shows as "99+".
			if(number > 99)
			{
				noticeCountText.text = "99+";
			}
		}
	}

	public void UpdateMessageNumber()
	{
		int number = panelView.NoticeCount ();
		noticeView.gameObject.SetActive (number > 0);
		if(noticeCountText)
		{
			noticeCountText.text = number.ToString();
			if(number > 99)
			{
				noticeCountText.text = "99+";
			}
		}
	}

	public void UpdatePanel ()
	{
		// Shows only the selected tab's panel, then lets subclasses react through the bool
		// overload.
		panelView.gameObject.SetActive (_selected);
		UpdatePanel (_selected);
	}

	protected virtual void UpdatePanel(bool selected) { }
	protected void Awake ()
	{
		_sideBar = GetComponentInParent<SideBar> ();
		noticeCountText = noticeView.GetComponentInChildren<Text> ();
		panelView.sideBarTab = this;
	}
}
