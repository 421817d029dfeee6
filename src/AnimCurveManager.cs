/*
 * Keeps one curve template object per name, parented under this object, and passes each fly
 * request to the matching template's AddInfo. Awake registers five templates loaded from "Popup/".
 * CurveFlyTo loads any other name from "CustomAnimCurve/" on first use and caches it, so later
 * calls reuse that instance. Awake must have run before CurveFlyTo, because it creates the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;
using Object = UnityEngine.Object;

public class AnimCurveManager : MonoBehaviour {

	private Dictionary<string, AnimCurveTemplate> animCurves;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Current returns null before Awake and after this
	/// object is destroyed.
	/// </summary>
	private static AnimCurveManager current;

	#region public function
	public static AnimCurveManager Current {
		get {
			return current;
		}
	}
	#endregion

	#region MonoBehaviour
	private void Awake()
	{
		current = this;
		animCurves = new Dictionary<string, AnimCurveTemplate>();

		RegisterAnimCurveTemplate ("ItemFlyCurve1");
		RegisterAnimCurveTemplate ("ItemFlyCurve2");
		RegisterAnimCurveTemplate ("ItemFlyCurve3");
		RegisterAnimCurveTemplate ("CollectionFlyCurve");
		RegisterAnimCurveTemplate ("ThrowFlyCurve");
	}
		
	private void OnDestroy()
	{
		current = null;
	}
	#endregion

	#region private functions
	private void RegisterAnimCurveTemplate(string curveName)
	{
		string filePath = "Popup/";
		GameObject curveTemplate = AssetUtility.InstantiatePrefab (filePath + curveName);
		curveTemplate.transform.SetParent (transform);
		AnimCurveTemplate animCurve = curveTemplate.GetComponent<AnimCurveTemplate> ();
		// Dictionary.Add throws on a duplicate key, so registering the same name twice fails.
		animCurves.Add (curveName, animCurve);
	}
	#endregion

	#region public function
	public void CurveFlyTo(AnimCurveInfo info, string curveName)
	{
		AnimCurveTemplate curve;
		if (animCurves.TryGetValue(curveName, out curve)) {
			curve.AddInfo (info);
		} else {
			// Only names missing from the dictionary get here; the loaded template is cached, so
			// later calls take the TryGetValue branch.
			GameObject obj = AssetUtility.InstantiatePrefab("CustomAnimCurve/" + curveName);
			if (null != obj) {
				obj.transform.parent = transform;
				curve = obj.GetComponent<AnimCurveTemplate> ();
				animCurves.Add (curveName, curve);
				curve.AddInfo (info);
			} else {
				Debug.LogError ("cantFind AnimCurve" + curveName);
			}
		}
	}
	#endregion
}
