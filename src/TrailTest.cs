using UnityEngine;
using QuabeRex.Actions;

public class TrailTest : MonoBehaviour {
	// the trail use to move
	[SerializeField]
	private Transform trail;
	// the controller point of bezier curve
	[SerializeField]
	private Transform controllerPoint;
	private Vector3 lastPos;
	private Vector3 curPos;
	// Use this for initialization
	void Start()
	{
		lastPos = Vector3.zero;
		curPos = Vector3.zero;
	}
	// Update is called once per frame
	void Update () {
		if (trail == null) {
			return;
		}

		if (Input.GetMouseButtonDown (0)) {
			var mousPos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			// the picture needs rotate to the right direction, the angle is 0 when in the picture origin status
			RunTo (trail.localPosition, new Vector3(mousPos.x, mousPos.y, 0f), 0.6f, 
				new TrailConfig(30, 100, 0.3f, 1f));
		}
			
		curPos = trail.localPosition;
		if (curPos != lastPos) {
			var moveOffset = new Vector3(curPos.x - lastPos.x, curPos.y - lastPos.y, 0);
			// Faces the trail along its movement; the picture's unrotated orientation points
			// right, which is angle 0.
			float angle = Mathf.Atan2 (moveOffset.y * 100, moveOffset.x * 100) * 180/Mathf.PI;
			trail.localRotation = Quaternion.Euler (new Vector3 (0, 0, angle));
		}

		lastPos = curPos;
	}

	private void RunTo(Vector3 startPos, Vector3 endPos, float showTime, TrailConfig config)
	{
		int minAngleOffset = config.MinAngle;
		int maxAngleOffset = config.MaxAngle;
		float minDistPercent = config.MinDistRatio;
		float maxDistPercent = config.MaxDistRatio;

		int angle = Random.Range (minAngleOffset, maxAngleOffset);
		// 偏移 90°时顺时针，偏移 -90° 逆时针
		if (MTRandom.GetRandomInt (1, 2) > 1) {
			angle = -angle;
		}
		Vector3 offsetPos = new Vector3 (endPos.x - startPos.x, endPos.y - startPos.y, 0);
		// atan2 参数为 (y, x)，返回值直接就是弧度制，不是 y/x 的弧度制
		// 这里是在原来图片朝向右边的差值上偏移，所以差值角度加上偏移角度
		float posAngle = Mathf.Atan2 (offsetPos.y, offsetPos.x) * 180 / Mathf.PI;
		Debug.Log (string.Format ("angle:   {0},  posAngle:  {1}", angle, posAngle));
		// Degrees from atan2 are added to the offset angle; the fraction is cut off by the int
		// cast.
		angle += (int)posAngle;

		float distPercent = Random.Range (minDistPercent, maxDistPercent);
		Vector3 midPos = Vector3.Lerp (startPos, endPos, distPercent);
		// Reuses the variable as the world distance to the lerped point, which is the control
		// point radius.
		distPercent = Vector3.Distance (startPos, midPos);
		// Mathf.Sin and Cos take radians, so the angle in degrees is converted first.
		float controllerX = Mathf.Cos (angle * Mathf.Deg2Rad) * distPercent;
		float controllerY = Mathf.Sin (angle * Mathf.Deg2Rad) * distPercent;
		var controllerPos = new Vector3 (controllerX + startPos.x, controllerY + startPos.y, 0);

		controllerPoint.localPosition = controllerPos;

		var trailConfig = new MTBezierConfig ();
		trailConfig.ControlPoint1 = controllerPos;
		// Both control points are the same, giving a single-bend curve.
		trailConfig.ControlPoint2 = controllerPos;
		trailConfig.EndPosition = endPos;
		MTBezierTo toAction = new MTBezierTo (showTime, trailConfig);

		trail.gameObject.RunAction (toAction);
	}
}
