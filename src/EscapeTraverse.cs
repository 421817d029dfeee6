/*
 * Reports whether any active object tagged IEscape can escape. It asks their IEscape components in
 * order of sibling index, highest first, and stops at the first one that answers yes.
 */
using UnityEngine;
using QuabeRex;

/// <summary>
/// To Traverse Escape in Award 
/// </summary>
public class EscapeTraverse
{
    public static bool CanEscape()
    {
        bool hasEscape = false;
        object[] all = GameObject.FindGameObjectsWithTag("IEscape");
        // The comparer returns -1 when a has the larger sibling index, so higher indices sort
        // first; it never returns 0.
        System.Array.Sort(all, (a, b) => { return (a as GameObject).transform.GetSiblingIndex() > (b as GameObject).transform.GetSiblingIndex() ? -1 : 1; });
        for (int i = 0; i < all.Length; i++)
        {
            GameObject go = all[i] as GameObject;
            if (go == null || !go.activeSelf)
                continue;

            IEscape theEscapeScript = go.GetComponent<IEscape>();
            if (theEscapeScript.CanEscape())
            {
                hasEscape = true;
                break;
            }
        }
        return hasEscape;
    }
}
