using QuabeRex.Actions;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs and stops actions on an object (or on a component's object); holds the alpha the fade
/// actions work on.
/// </summary>
public static class MTActionExtension
{
    /// <summary>Runs the actions one after another on the object.</summary>
    public static MTActionState RunActions(this GameObject go, params MTFiniteTimeAction[] actions)
    {
        return MTActionManager.Run(go, actions.Length == 1 ? actions[0] : new MTSequence(actions));
    }

    public static MTActionState RunActions(this Component c, params MTFiniteTimeAction[] actions)
    {
        return c.gameObject.RunActions(actions);
    }

    public static MTActionState RunAction(this GameObject go, MTAction action)
    {
        return MTActionManager.Run(go, action);
    }

    public static MTActionState RunAction(this Component c, MTAction action)
    {
        return MTActionManager.Run(c.gameObject, action);
    }

    /// <summary>Stops the object's running actions that carry the tag.</summary>
    public static void StopAction(this GameObject go, int tag)
    {
        MTActionManager.StopActions(go, tag, false);
    }

    public static void StopAction(this Component c, MTActionState state)
    {
        MTActionManager.StopAction(state);
    }

    public static void StopAllActions(this GameObject go)
    {
        MTActionManager.StopActions(go, 0, true);
    }

    public static void StopAllActions(this Component c)
    {
        MTActionManager.StopActions(c.gameObject, 0, true);
    }

    public static MTActionState GetActionState(this GameObject go, int tag)
    {
        return MTActionManager.GetActionState(go, tag);
    }

    /// <summary>Sets the alpha of the object's sprites, UI graphics, text meshes and skeletons (the fades' alpha).</summary>
    internal static void ApplyAlpha(GameObject go, float alpha)
    {
        if (go == null)
        {
            return;
        }
        foreach (var r in go.GetComponentsInChildren<SpriteRenderer>())
        {
            r.color = WithAlpha(r.color, alpha);
        }
        foreach (var g in go.GetComponentsInChildren<Graphic>())
        {
            g.color = WithAlpha(g.color, alpha);
        }
        foreach (var m in go.GetComponentsInChildren<TextMesh>())
        {
            m.color = WithAlpha(m.color, alpha);
        }
        foreach (var a in go.GetComponentsInChildren<SkeletonAnimation>())
        {
            if (a.skeleton != null)
            {
                a.skeleton.A = alpha;
            }
        }
    }

    internal static Color WithAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    /// <summary>The alpha of the first sprite, graphic or text mesh found (only texts when textOnly); 1 when none.</summary>
    internal static float GetAlpha(GameObject go, bool textOnly)
    {
        if (go == null)
        {
            return 1;
        }
        if (!textOnly)
        {
            var r = go.GetComponentInChildren<SpriteRenderer>();
            if (r != null)
            {
                return r.color.a;
            }
        }
        Graphic g = textOnly ? go.GetComponentInChildren<Text>() : go.GetComponentInChildren<Graphic>();
        if (g != null)
        {
            return g.color.a;
        }
        var m = go.GetComponentInChildren<TextMesh>();
        return m != null ? m.color.a : 1;
    }
}
