/*
 * Deactivates its own game object as soon as the component awakes.
 */
using UnityEngine;

public class UIVersionCheck : MonoBehaviour
{
	void Awake()
	{
        gameObject.SetActive (false);
	}
}
