/*
 * Test scene for the Bezier action built by EffectUtil.CreateBesizeAction. A right click moves the
 * start marker. A left click sets the end marker and puts the target back at the start. It then
 * builds an action with one or two control configs, shows the control points on the middle markers
 * and runs the action on the target.
 */
using UnityEngine;
using QuabeRex.Utils;
using QuabeRex.Actions;

public class BesizePathTest : MonoBehaviour {

	public Transform startTF;
	public Transform endTF;
	public Transform middleTF;
	public Transform middleTF2;
	public Transform targetTF;

	private Vector3 startPos;
	private Vector3 endPos;

	/// <summary>
	/// When set, a second BesizeControlConfig is built from the fields suffixed 2, and
	/// ControlPoint2 is shown on middleTF2.
	/// </summary>
	public bool twoController;    // 2阶贝塞尔曲线

	public int minAngle = 10;
	public int maxAngle = 40;
	public float minPosPercent = -0.3f;
	public float maxPosPercent = -0.5f;

	public int minAngle2 = 10;
	public int maxAngle2 = 40;
	public float minPosPercent2 = 0.3f;
	public float maxPosPercent2 = 0.5f;

	private bool execute = false;

	// Use this for initialization
	void Start () {
		startPos = startTF.position;
		startPos.z = 0;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown (0)) {
			Vector3 pos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			// ScreenToWorldPoint keeps the camera depth in z, so z is zeroed to keep every point
			// in one plane.
			pos.z = 0;
			endPos = pos;
			endTF.position = pos;

			// The target is reset to the start on each click, so every run starts from the same
			// point.
			targetTF.position = startPos;

			float time = 0.8f;
			QuabeRex.Actions.MTBezierTo bezierAction = null;
			if (twoController) {
				bezierAction = EffectUtil.CreateBesizeAction (targetTF.parent, startPos, endPos, time, 
					new BesizeControlConfig (minAngle, maxAngle, minPosPercent, maxPosPercent), 
					new BesizeControlConfig (minAngle2, maxAngle2, minPosPercent2, maxPosPercent2));
				// ControlPoint2 is read only in this branch, because only the two-config call gets
				// a second control config.
				var controlPos2 = bezierAction.BezierConfig.ControlPoint2;
				controlPos2.z = 0;
				middleTF2.transform.localPosition = controlPos2;
			} else {
				bezierAction = EffectUtil.CreateBesizeAction (targetTF.parent, startPos, endPos, time, 
					new BesizeControlConfig (minAngle, maxAngle, minPosPercent, maxPosPercent));
			}

			var controlPos = bezierAction.BezierConfig.ControlPoint1;
			controlPos.z = 0;
			middleTF.transform.localPosition = controlPos;

			targetTF.gameObject.RunActions (bezierAction);
		}

		// The new start is used only by the next left click; a run already in progress is left
		// alone.
		if (Input.GetMouseButtonDown (1)) {
			Vector3 pos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			pos.z = 0;
			startTF.position = pos;
			startPos = startTF.position;
			startPos.z = 0;
		}
	}
}
