/*
 * Holds a scene name and a name-to-GameObject map that TutorLayer searches for objects to lift.
 */
using UnityEngine;
using System.Collections.Generic;
public class TutorObj
{
	private string _sceneName;
	public Dictionary<string, GameObject> tutorDict;

	public TutorObj(string sceneName)
	{
		_sceneName = sceneName;
		tutorDict = new Dictionary<string, GameObject>();
	}
	public string SceneName
	{
		get { return _sceneName; }
	}
	public bool isObjectExist()
	{
		return tutorDict.Count > 0;
	}

	/// <summary>
	/// Replaces any entry under key; a null obj only removes it.
	/// </summary>
	public void AddObject(string key, GameObject obj)
	{
		if (tutorDict.ContainsKey(key))
		{
			tutorDict.Remove(key);
		}
		if (obj == null)
		{
		}
		else
		{
			tutorDict.Add(key, obj);
		}
	}
}
