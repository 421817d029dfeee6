using UnityEngine;

/// <summary>Loads an asset from Resources by its path.</summary>
public static class ResourceUtils
{
    public static T Load<T>(string path) where T : Object
    {
        T asset = Resources.Load<T>(path);
        if (asset == null)
        {
            Debug.LogWarning("[ResourceUtils] no " + typeof(T).Name + " at " + path);
        }
        return asset;
    }
}
