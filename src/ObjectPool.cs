using System.Collections;
using System.Collections.Generic;
using QuabeRex;
using UnityEngine;

/// <summary>
/// Keeps spent copies of prefabs, inactive under the pool object, to hand out again by their
/// Resources path instead of instantiating anew (AssetUtility.InstantiatePrefab takes from here).
/// </summary>
public class ObjectPool : Singleton<ObjectPool>
{
    private readonly Dictionary<string, Stack<GameObject>> _pools = new Dictionary<string, Stack<GameObject>>();
    private readonly Dictionary<GameObject, string> _keys = new Dictionary<GameObject, string>();
    private readonly Dictionary<string, int> _preloads = new Dictionary<string, int>();

    /// <summary>Makes sure num copies of the prefab wait in the pool.</summary>
    public static void Preload(string path, int num)
    {
        int known;
        Instance._preloads.TryGetValue(path, out known);
        Instance._preloads[path] = Mathf.Max(known, num);
        Instance.Fill(path, num);
    }

    /// <summary>Fills every preloaded pool back up to its count.</summary>
    public static void RefillPool()
    {
        foreach (var pair in new Dictionary<string, int>(Instance._preloads))
        {
            Instance.Fill(pair.Key, pair.Value);
        }
    }

    /// <summary>Destroys all pooled copies and forgets the preloads.</summary>
    public static void Reset()
    {
        foreach (var pool in Instance._pools.Values)
        {
            foreach (var go in pool)
            {
                if (go != null)
                {
                    Destroy(go);
                }
            }
        }
        Instance._pools.Clear();
        Instance._keys.Clear();
        Instance._preloads.Clear();
    }

    /// <summary>
    /// Puts the object back into its pool (after delay seconds): the pool of the path it was made
    /// from, or of key when one is given. An object of no pool is destroyed.
    /// </summary>
    public static void PoolDestroy(GameObject go, float delay = 0, string key = null)
    {
        if (go == null)
        {
            return;
        }
        if (delay > 0)
        {
            Instance.StartCoroutine(Instance.PoolLater(go, delay, key));
            return;
        }
        ObjectPool pool = Instance;
        string path;
        if (string.IsNullOrEmpty(key) && !pool._keys.TryGetValue(go, out path))
        {
            Destroy(go);
            return;
        }
        path = string.IsNullOrEmpty(key) ? pool._keys[go] : key;
        Stack<GameObject> stack = pool.PoolOf(path);
        if (stack.Contains(go))
        {
            return;
        }
        go.StopAllActions();
        go.SetActive(false);
        go.transform.SetParent(pool.transform, false);
        pool._keys[go] = path;
        stack.Push(go);
    }

    /// <summary>A copy of the prefab at path: a pooled one when there is one, else a new one; null when there is no such prefab.</summary>
    internal static GameObject Spawn(string path)
    {
        ObjectPool pool = Instance;
        Stack<GameObject> stack = pool.PoolOf(path);
        while (stack.Count > 0)
        {
            GameObject go = stack.Pop();
            if (go != null)
            {
                go.transform.SetParent(null, false);
                go.SetActive(true);
                return go;
            }
        }
        return pool.Create(path);
    }

    private IEnumerator PoolLater(GameObject go, float delay, string key)
    {
        yield return new WaitForSeconds(delay);
        PoolDestroy(go, 0, key);
    }

    private Stack<GameObject> PoolOf(string path)
    {
        Stack<GameObject> stack;
        if (!_pools.TryGetValue(path, out stack))
        {
            _pools[path] = stack = new Stack<GameObject>();
        }
        return stack;
    }

    private GameObject Create(string path)
    {
        GameObject prefab = ResourceUtils.Load<GameObject>(path);
        if (prefab == null)
        {
            return null;
        }
        GameObject go = Instantiate(prefab);
        go.name = prefab.name;
        _keys[go] = path;
        return go;
    }

    private void Fill(string path, int num)
    {
        Stack<GameObject> stack = PoolOf(path);
        while (stack.Count < num)
        {
            GameObject go = Create(path);
            if (go == null)
            {
                return;
            }
            PoolDestroy(go);
        }
    }
}
