using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Small helpers shared by the activity screens.</summary>
public static class MiscUtils
{
    /// <summary>One award view per item under parent, in order; their transforms are returned.</summary>
    public static List<Transform> CreateGiftRewards(List<SystemAwardItem> awards, Transform parent)
    {
        List<Transform> result = new List<Transform>();
        if (awards == null) return result;
        foreach (SystemAwardItem award in awards)
        {
            AwardItemDisplay view = AssetUtility.CreateAwardItem(award, parent);
            if (view != null) result.Add(view.transform);
        }
        return result;
    }

    /// <summary>
    /// Instantiates the prefab at path under parent (null when it cannot be loaded). name renames
    /// the instance; with resetTransform its local position becomes zero and its scale one.
    /// </summary>
    public static GameObject CreatePrefab(string path, Transform parent, string name = null, bool resetTransform = false)
    {
        GameObject go = AssetUtility.InstantiatePrefab(path);
        if (go == null) return null;
        go.transform.SetParent(parent, false);
        if (name != null) go.name = name;
        if (resetTransform)
        {
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
        }
        return go;
    }

    /// <summary>
    /// Starts a level. With useEnergy one energy is spent (and recorded); without energy the
    /// energy box opens instead (returning to backType's box) and nothing else happens.
    /// onEnter runs once the level scene is on its way.
    /// </summary>
    public static void EnterLevel(int level, bool useEnergy, LevelLaunchSource source, Type backType, Action onEnter)
    {
        UserModel user = GameManager.Instance.User;
        if (useEnergy)
        {
            if (user.EnergyStatus.Energy <= 0)
            {
                PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo(backType), PopupPanelWayType.Normal);
                return;
            }
            user.EnergyStatus.ReduceEnergy(1);
            user.GetRecord(ActionType.UseEnergy).IncCountVariation(1, true);
        }
        GameManager.Instance.EvtelorHelper.StartLevel(level);
        GameManager.Instance.GotoLevelScene(level, source);
        if (onEnter != null) onEnter();
    }

    /// <summary>Every concrete class of the interface's assembly that implements it, by full name.</summary>
    public static List<Type> GetTypesByInterface(Type interfaceType)
    {
        List<Type> result = new List<Type>();
        foreach (Type t in interfaceType.Assembly.GetTypes())
        {
            if (t.IsClass && !t.IsAbstract && interfaceType.IsAssignableFrom(t)) result.Add(t);
        }
        result.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
        return result;
    }

    public static Vector2 ScreenResolution()
    {
        return new Vector2(Screen.width, Screen.height);
    }

    public static T GetOrAddComponent<T>(this Transform t) where T : Component
    {
        T c = t.GetComponent<T>();
        return c != null ? c : t.gameObject.AddComponent<T>();
    }
}
