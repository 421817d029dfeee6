/*
 * Base for side-bar panels. Awake sets the title from a language key built from Status(), and
 * subclasses override Status and NoticeCount, which default to Close and zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideBarPanel : MonoBehaviour
{
	public SideBarTab sideBarTab;
	public Text title;
	public virtual void Awake ()
	{
		title.text = LangConfig.Current.GetLangByKey("sidebar.title." + Status ());
	}

	public virtual SideBarStatus Status ()
	{
		return SideBarStatus.Close;
	}

	public virtual int NoticeCount()
	{
		return 0;
	}
}
