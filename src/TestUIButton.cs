/*
 * On click, logs the name, finds and caches a SkeletonAnimation under obj, clears track 0, sets a
 * non-looping animation and calls Update(0).
 */
using UnityEngine;
using Spine;

public class TestUIButton : MonoBehaviour {

	public GameObject obj;

	private Spine.Unity.SkeletonAnimation _anim;

	public void OnClick()
	{
		Debug.Log ("Button click: " + gameObject.name);
		if (_anim == null) 
		{
			_anim = obj.GetComponentInChildren<Spine.Unity.SkeletonAnimation> ();
			if (_anim == null) {
				return;
			}
		}
		_anim.state.ClearTrack (0);
		_anim.loop = false;
		_anim.AnimationName = "IceLayer1_blank";
		_anim.Update (0);
	}
}
