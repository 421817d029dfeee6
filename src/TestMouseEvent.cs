using UnityEngine;

public class TestMouseEvent : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}

	/// <summary>
	/// Fires only when press and release land on this object's collider.
	/// </summary>
	void OnMouseUpAsButton()
	{
		Debug.Log ("mouse click: " + gameObject.name);
	}
}
