/*
 * Test driver that shows the reward box view with one of three fixed award lists when key 1, 2 or
 * 3 is pressed.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardBoxTest : MonoBehaviour
{
    /// <summary>
    /// Must be assigned in the inspector, because Update uses it whenever one of the three keys is
    /// pressed.
    /// </summary>
    [SerializeField]
    private RewardBoxView view;

    private List<SystemAwardItem> awards1;
    private List<SystemAwardItem> awards2;
    private List<SystemAwardItem> awards3;

    /// <summary>
    /// The lists differ in item type and count: two energy, three prop and four start-bomb entries,
    /// all built with the same other arguments.
    /// </summary>
    public RewardBoxTest()
    {
        awards1 = new List<SystemAwardItem>();
        awards1.Add(new SystemAwardItem(SysteItemType.Energy, 1, 10));
        awards1.Add(new SystemAwardItem(SysteItemType.Energy, 1, 10));

        awards2 = new List<SystemAwardItem>();
        awards2.Add(new SystemAwardItem(SysteItemType.Prop, 1, 10));
        awards2.Add(new SystemAwardItem(SysteItemType.Prop, 1, 10));
        awards2.Add(new SystemAwardItem(SysteItemType.Prop, 1, 10));

        awards3 = new List<SystemAwardItem>();
        awards3.Add(new SystemAwardItem(SysteItemType.StartBomb, 1, 10));
        awards3.Add(new SystemAwardItem(SysteItemType.StartBomb, 1, 10));
        awards3.Add(new SystemAwardItem(SysteItemType.StartBomb, 1, 10));
        awards3.Add(new SystemAwardItem(SysteItemType.StartBomb, 1, 10));
    }

	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {

        // GetKeyDown is true only on the frame the key goes down, so holding a key shows the box
        // once. Each key passes true as the second argument.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            view.SetRewardBox(awards1, true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            view.SetRewardBox(awards2, true);
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            view.SetRewardBox(awards3, true);
        } 
	}
}
