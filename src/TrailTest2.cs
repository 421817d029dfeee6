using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;
using Object = UnityEngine.Object;
using System;

public class TrailTest2 : MonoBehaviour {
	// the trail use to move
	[SerializeField]
	private Transform trail;
	// the controller point of bezier curve
	[SerializeField]
	private Transform controllerPoint;
	// Update is called once per frame
	void Update () {
		if (trail == null) {
			return;
		}
		if (Input.GetMouseButtonDown (0)) {
			var mousPos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			ShowTrail (trail.localPosition, new Vector3 (mousPos.x, mousPos.y, 0));
		}
	}

	/// <summary>
	/// Called on each left click with the trail's position and the click point; the body is empty,
	/// so nothing happens yet.
	/// </summary>
	private void ShowTrail(Vector3 startPos, Vector3 endPos)
	{

	}
}
