/*
 * Drives a target object's local position, scale and Z rotation from animation curves sampled
 * against the time since playback began. Setting isExecute starts the clock and recomputes the
 * latest key time across all curves. Update then applies each curve that has keys, every frame.
 * Once that time is reached, the callback fires and Stop ends playback, optionally handing this
 * object to ObjectPool. Position offsets are measured from originalPos, which SetTargetObject
 * captures.
 */
using UnityEngine;
using System;

public class CurveTemplate : MonoBehaviour {
	public GameObject targetObject;
	public AnimationCurve animX;
	public AnimationCurve animY;
	public AnimationCurve animScaleX;
	public AnimationCurve animScaleY;
	public AnimationCurve animRotationZ;
	public int rotationZ = 0;

	public float distanceX = 500;
	public float distanceY = 500;
	public float scaleX = 1;
	public float scaleY = 1;

	public bool autoDestroy = false;
	public Action endCallBack;
	private Vector3 originalPos;
	private bool _isExecute = false;
	private float startTime;
	private float _maxDuration;
	
	
	
	/// <summary>
	/// Any assignment, including false, resets startTime and recomputes _maxDuration, so setting it
	/// true restarts playback from time zero.
	/// </summary>
	public bool isExecute{
		get{
			return _isExecute;
		}
		set{
			_isExecute=value;
			startTime=Time.time;
			GetMaxDuration();
		}
	}
	
	
	void Start(){
		SetTargetObject(targetObject);
	}
	
	/// <summary>
	/// Call this instead of assigning targetObject so that originalPos is retaken from the new
	/// target.
	/// </summary>
	public void SetTargetObject(GameObject targetObject_){
		targetObject=targetObject_;
		if(targetObject!=null){
			originalPos=targetObject.transform.localPosition;
		}
	}
	
	public void Stop(){
		if(isExecute){
			isExecute=false;
			if(autoDestroy){
				ObjectPool.PoolDestroy(gameObject,0);
			}
		}
	}
	
	void Update(){
		if(!isExecute){
			return;
		}
		if(targetObject==null){
			return;
		}
		Vector3 targetPos=targetObject.transform.localPosition;
		Vector3 targetScale=targetObject.transform.localScale;
		if(animX.length>0){
			// Example: originalPos.x 10, a curve value of 0.5 and distanceX 500 give x = 10 + 0.5
			// * 500 = 260.
			targetPos.x=originalPos.x+animX.Evaluate(Time.time-startTime)*distanceX;
		}
		if(animY.length>0){
			targetPos.y=originalPos.y+animY.Evaluate(Time.time-startTime)*distanceY;
		}
		if(animScaleX.length>0){
			targetScale.x=animScaleX.Evaluate(Time.time-startTime)*scaleX;
		}
		if(animScaleY.length>0){
			targetScale.y=animScaleY.Evaluate(Time.time-startTime)*scaleY;
		}
		if(animRotationZ.length>0){
			Vector3 euler=targetObject.transform.localRotation.eulerAngles;
			targetObject.transform.localRotation=Quaternion.Euler(euler.x,euler.y,animRotationZ.Evaluate(Time.time-startTime)*rotationZ);
		}
		targetObject.transform.localPosition=targetPos;
		targetObject.transform.localScale=targetScale;
		
		
		// If every curve is empty, _maxDuration is 0 and the first running Update ends playback at
		// once.
		if(Time.time-startTime>=_maxDuration){
			if(endCallBack!=null){
				endCallBack();
			}
			Stop();
		}
		
	}
	
	public void Execute(){
		Update();
	}
	
	public float GetMaxDuration(){
		_maxDuration=0;
		_maxDuration=Mathf.Max(_maxDuration,GetDuration(animX));
		_maxDuration=Mathf.Max(_maxDuration,GetDuration(animY));
		_maxDuration=Mathf.Max(_maxDuration,GetDuration(animScaleX));
		_maxDuration=Mathf.Max(_maxDuration,GetDuration(animScaleY));
		_maxDuration=Mathf.Max(_maxDuration,GetDuration(animRotationZ));
		return _maxDuration;
	}
	
	/// <summary>
	/// Returns the latest key time, or 0 for a curve with no keys.
	/// </summary>
	public float GetDuration(AnimationCurve ac){
		float duration=0;
		for(int i=0;i<ac.length;i++){
			duration=Mathf.Max(duration,ac.keys[i].time);
		}
		return duration;
	}
	
}
