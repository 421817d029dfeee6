/*
 * Shows or hides an NPC object and its text label together in one call.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class NPCView
{
    public GameObject npc;
    public Text text;

    public void SetActive(bool value)
    {
        npc.SetActive(value);
        text.gameObject.SetActive(value);
    }
}
