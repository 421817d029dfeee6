/*
 * Localize component whose Start, Update and OnLocalize do nothing.
 */
using UnityEngine;

public class LocalizeSpine : Localize
{

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}

    public override void OnLocalize()
    {
    }
}
