/*
 * Creates the path effect prefab once and parents it under this singleton. Later Init calls keep
 * the existing instance.
 */
using UnityEngine;

public class PathHolder : QuabeRex.Singleton<PathHolder>
{
    GameObject _path;

    public void Init()
    {
        if (_path == null)
        {
            _path = AssetUtility.InstantiatePrefab("Effects/Path/Path");
            _path.transform.SetParent(transform); 
        }
    }
}
