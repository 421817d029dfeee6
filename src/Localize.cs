/*
 * Base component whose subclasses reapply localized content in OnLocalize.
 */
using UnityEngine;

[DisallowMultipleComponent]

public abstract class Localize : MonoBehaviour 
{
    public abstract void OnLocalize();
}
