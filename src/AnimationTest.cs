using UnityEngine;

public class AnimationTest : MonoBehaviour {

	public AnimationCurve aniCurve;
	public int distance = 500;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Time.time is unbounded, so the position follows the curve's wrap mode after its last
		// key.
		transform.localPosition = new Vector3(0, aniCurve.Evaluate(Time.time) * distance, 0);
	}
}
