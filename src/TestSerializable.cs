/*
 * A test component. Start logs the SwapType for ten combo pairs, then queues four actions, each of
 * which calls Debbb after a delay of 1 to 4 seconds. Debbb logs and increments a shared counter.
 * GetSwapType sorts the two combo values. A None combo gives None. Normal paired with a value
 * below 16 gives Normal. Any other pair is encoded as (max << 1) + min.
 */
using System;
using UnityEngine;
using QuabeRex.Actions;

public class TestSerializable : MonoBehaviour {

	public ElementModel model;
	/// <summary>
	/// Shared by every Debbb call, so each log shows how many calls ran before it.
	/// </summary>
	private int i = 0;
	// Use this for initialization
	void Start () 
	{
		SwapType test1 = GetSwapType (ElementCombo.None, ElementCombo.Normal);
		SwapType test2 = GetSwapType (ElementCombo.Normal, ElementCombo.Fish);
		SwapType test3 = GetSwapType (ElementCombo.Square, ElementCombo.Normal);
		SwapType test4 = GetSwapType (ElementCombo.Color, ElementCombo.Normal);
		SwapType test5 = GetSwapType (ElementCombo.Dye, ElementCombo.Normal);
		Debug.Log (">>>1: " + String.Format ("{0}, {1}, {2}, {3}, {4}", 
			test1.ToString(), test2.ToString(), test3, test4, test5));
		
		SwapType test6 = GetSwapType (ElementCombo.Fish, ElementCombo.Striped);
		SwapType test7 = GetSwapType (ElementCombo.Striped, ElementCombo.Fish);
		SwapType test8 = GetSwapType (ElementCombo.Striped, ElementCombo.Square);
		SwapType test9 = GetSwapType (ElementCombo.Color, ElementCombo.Fish);
		SwapType test10 = GetSwapType (ElementCombo.Fish, ElementCombo.Dye);
		Debug.Log (">>>2: " + String.Format ("{0}, {1}, {2}, {3}, {4}", 
			test6.ToString(), test7.ToString(), test8, test9, test10));
		TestActions ();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	private void TestActions()
	{
		// Each call gets its own action list: a delay, then a call to Debbb.
		MTActionManager.RunActions (new MTDelayTime (1f), new MTCallFunc (Debbb));
		MTActionManager.RunActions (new MTDelayTime (2f), new MTCallFunc (Debbb));
		MTActionManager.RunActions (new MTDelayTime (3f), new MTCallFunc (Debbb));
		MTActionManager.RunActions (new MTDelayTime (4f), new MTCallFunc (Debbb));
	}

	private void Debbb()
	{
		Debug.Log ("i is  " + i);
		i++;
	}

	public SwapType GetSwapType(ElementCombo aCombo, ElementCombo pCombo)
	{
		int activeCombo = (int)aCombo;
		int passiveCombo = (int)pCombo;
		// With min and max taken, argument order does not change the result.
		int comboMin = Mathf.Min (activeCombo, passiveCombo);
		int comboMax = Mathf.Max (activeCombo, passiveCombo);
		if (comboMin == (int)ElementCombo.None)
		{
			return SwapType.None;
		}
		else if (comboMin == (int)ElementCombo.Normal && comboMax < 16)
		{
			return SwapType.Normal;
		}
		//按照约定，例如实际swap时是以1个line+1个广交换，约定最终排列时保证先line后广
		//假如最终排列变成1广+1line，也统一改成1line+ 1广这种array
		else 
		{
			// Example: values 4 and 8 give (8 << 1) + 4 = 20, and the enum cast uses that number.
			return (SwapType)((comboMax << 1) + comboMin);
		}
	}
}
