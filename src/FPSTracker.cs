/*
 * Measures frame pacing between level events. Update counts frames, frames slower than 0.03 s and
 * frames slower than 1 s. On level start or level end, TrackFPS sends type "1" or "2" to Tracker
 * with the average fps, both counts and the elapsed seconds, then resets the window. Handlers are
 * registered in Start and removed in OnDestroy.
 */
using UnityEngine;

public class FPSTracker : MonoBehaviour {

	private float _frameThreshold = 0.03f;
	private int _frame;
	private float _timeStamp;
	private int _thresholdCount;
	private int _stuckCount;


	// Use this for initialization
	void Start () {
		Reset();
		QuabeRex.EventManager.RegisterEvent (TTEvent.OnLevelStart.ToString(), TrackLevelStartFPS);
		QuabeRex.EventManager.RegisterEvent<LevelLogResult, LevelModel> (TTEvent.OnLevelSuccOrFail.ToString(), TrackLevelEndFPS); // param
	}

	void OnDestroy()
	{
		QuabeRex.EventManager.UnregisterEvent (TTEvent.OnLevelStart.ToString(), TrackLevelStartFPS);	
		// The same generic signature and handler must be used here as in Start, or the event
		// manager keeps the callback after this component is gone.
		QuabeRex.EventManager.UnregisterEvent<LevelLogResult, LevelModel> (TTEvent.OnLevelSuccOrFail.ToString(), TrackLevelEndFPS); // param
	}
	
	// Update is called once per frame
	void Update () {
		_frame ++;

		// A frame counts as slow when it takes over 0.03 s; frames over 1 s are also counted as
		// stuck, so every stuck frame is also a slow one.
		if(Time.deltaTime > _frameThreshold)
		{
			_thresholdCount ++;
			if(Time.deltaTime > 1.0f)
			{
				_stuckCount ++;
			}
		}
	}

	void Reset()
	{
		_frame = 0;
		_timeStamp = Time.time;
		_thresholdCount = 0;
		_stuckCount = 0;
	}

	void TrackLevelStartFPS()
	{
		TrackFPS("1");
	}

	void TrackLevelEndFPS(LevelLogResult result, LevelModel level)
	{
		TrackFPS("2");
    }

	void TrackFPS(string type)
	{
		float deltaTime = (Time.time - _timeStamp);
		// The average is frames divided by elapsed seconds: 1200 frames over 40 s gives 30, and
		// the cast drops any fraction.
		int averageFrame = (int)(_frame/deltaTime);
		Tracker.Instance.TrackFPS (new string[]{type, averageFrame.ToString(), _thresholdCount.ToString(), _stuckCount.ToString(), deltaTime.ToString()});
		// Resetting here makes the level-end report cover only the time since the level-start
		// report.
		Reset();
	}
}
