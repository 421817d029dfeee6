using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace QuabeRex
{
    /// <summary>
    /// Loads assets and scenes for the game (from Resources), and keeps the asset bundles of the
    /// server's bundle index stored under the persistent data folder: Init reads the index,
    /// HasMissingAssets tells which bundles are not stored yet, DownloadMissingAssets fetches them,
    /// maxAssetDownloaders at a time, raising OnDownloadingRes (map zone bundles:
    /// OnDownloadingMapZoneRes) with the percent done.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        private const string IndexFile = "AssetBundleConfig.json";
        private const string ZoneBundlePrefix = "zone";

        public int maxAssetDownloaders = 3;

        private string _serverUrl;
        private readonly List<string> _waiting = new List<string>();
        private readonly List<string> _downloading = new List<string>();
        // per stream (0: other resources, 1: map zones): bundles queued since it was last idle, and those done
        private readonly int[] _queued = new int[2], _done = new int[2];

        /// <summary>Where a bundle is stored: persistent data folder/Assets/Current/name.</summary>
        private static string StoredPath(string bundle)
        {
            return Path.Combine(Path.Combine(Application.persistentDataPath, "Assets/Current"), bundle);
        }

        /// <summary>Reads the bundle index from the server; onDone gets 0 once it is read, 1 when it can't be had.</summary>
        public void Init(string policy, string serverUrl, Action<float> onProgress, Action<int> onDone)
        {
            AssetBundleLogger.Log("Init policy=" + policy + " server=" + serverUrl);
            _serverUrl = serverUrl;
            StartCoroutine(InitIndex(onProgress, onDone));
        }

        private IEnumerator InitIndex(Action<float> onProgress, Action<int> onDone)
        {
            WWW www = new WWW(_serverUrl + IndexFile);
            yield return www;
            MTJSONObject index = string.IsNullOrEmpty(www.error) ? MTJSON.Deserialize(www.text, true) : null;
            MTJSONObject items = index != null ? index.Get("items") : null;
            if (items == null || !items.isList)
            {
                Debug.LogError("[AssetBundle] no bundle index at " + _serverUrl + IndexFile + ": " + www.error);
                if (onDone != null)
                {
                    onDone(1);
                }
                yield break;
            }
            AssetBundleConfig config = new AssetBundleConfig();
            foreach (MTJSONObject entry in items.list)
            {
                AssetBundleItem item = new AssetBundleItem { name = entry.GetString("name"), size = entry.GetLong("size") };
                MTJSONObject deps = entry.Get("dependencies");
                if (deps != null && deps.isList)
                {
                    foreach (MTJSONObject dep in deps.list)
                    {
                        item.dependencies.Add(dep.s);
                    }
                }
                config.items.Add(item);
            }
            AssetBundleConfig.Current = config;
            if (onProgress != null)
            {
                onProgress(1f);
            }
            if (onDone != null)
            {
                onDone(0);
            }
        }

        private static AssetBundleItem Find(string bundle)
        {
            return AssetBundleConfig.Current.items.Find(item => item.name == bundle);
        }

        /// <summary>The index's bundles named, with their dependencies (each once) when asked.</summary>
        private static List<AssetBundleItem> Collect(bool withDependencies, string[] bundles)
        {
            List<AssetBundleItem> result = new List<AssetBundleItem>();
            Queue<string> names = new Queue<string>(bundles);
            while (names.Count > 0)
            {
                AssetBundleItem item = Find(names.Dequeue());
                if (item == null || result.Contains(item))
                {
                    continue;
                }
                result.Add(item);
                if (withDependencies)
                {
                    item.dependencies.ForEach(names.Enqueue);
                }
            }
            return result;
        }

        private static bool IsStored(AssetBundleItem item)
        {
            FileInfo file = new FileInfo(StoredPath(item.name));
            return file.Exists && file.Length == item.size;
        }

        /// <summary>Whether any of the bundles (and their dependencies when asked) is not stored as the index lists it.</summary>
        public bool HasMissingAssets(bool withDependencies, params string[] bundles)
        {
            return Array.Exists(bundles, bundle => Find(bundle) == null) || Missing(withDependencies, bundles).Count > 0;
        }

        private List<string> Missing(bool withDependencies, string[] bundles)
        {
            return Collect(withDependencies, bundles).FindAll(item => !IsStored(item)).ConvertAll(item => item.name);
        }

        /// <summary>Queues the missing bundles that are not queued yet and starts downloads up to maxAssetDownloaders.</summary>
        public void DownloadMissingAssets(bool withDependencies, params string[] bundles)
        {
            foreach (string bundle in Missing(withDependencies, bundles))
            {
                if (!_waiting.Contains(bundle) && !_downloading.Contains(bundle))
                {
                    AssetBundleLogger.Log("DownloadMissingAssets queues " + bundle);
                    _waiting.Add(bundle);
                    _queued[Stream(bundle)]++;
                }
            }
            StartDownloads();
        }

        /// <summary>Moves the missing bundles that wait in the queue to its front, in the order given.</summary>
        public void SetMissingAssetsHighestPriority(bool withDependencies, params string[] bundles)
        {
            List<string> first = Missing(withDependencies, bundles).FindAll(_waiting.Contains);
            AssetBundleLogger.Log("SetMissingAssetsHighestPriority " + string.Join(",", first.ToArray()));
            _waiting.RemoveAll(first.Contains);
            _waiting.InsertRange(0, first);
        }

        private static int Stream(string bundle)
        {
            return bundle.StartsWith(ZoneBundlePrefix, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        }

        private void StartDownloads()
        {
            while (_waiting.Count > 0 && _downloading.Count < maxAssetDownloaders)
            {
                string bundle = _waiting[0];
                _waiting.RemoveAt(0);
                _downloading.Add(bundle);
                StartCoroutine(Download(bundle));
            }
        }

        private IEnumerator Download(string bundle)
        {
            WWW www = new WWW(_serverUrl + bundle);
            yield return www;
            _downloading.Remove(bundle);
            int stream = Stream(bundle);
            bool stored = string.IsNullOrEmpty(www.error) && FileUtil.WriteAllBytes(StoredPath(bundle), www.bytes);
            if (stored)
            {
                AssetBundleLogger.Log("downloaded " + bundle);
                _done[stream]++;
            }
            else
            {
                // it stays missing; a later DownloadMissingAssets queues it again
                Debug.LogWarning("[AssetBundle] download of " + bundle + " failed: " + www.error);
                _queued[stream]--;
            }
            int percent = _queued[stream] > 0 ? _done[stream] * 100 / _queued[stream] : 100;
            if (_done[stream] == _queued[stream])
            {
                _done[stream] = _queued[stream] = 0;
            }
            if (stored)
            {
                EventManager.ExecuteEvent<int>((stream == 1 ? TTEvent.OnDownloadingMapZoneRes : TTEvent.OnDownloadingRes).ToString(), percent);
            }
            StartDownloads();
        }

        public void LoadAssetAsync<T>(string path, Action<Object> onDone) where T : Object
        {
            StartCoroutine(LoadAsset<T>(path, onDone));
        }

        private IEnumerator LoadAsset<T>(string path, Action<Object> onDone) where T : Object
        {
            ResourceRequest request = Resources.LoadAsync<T>(path);
            yield return request;
            AssetBundleLogger.Log("LoadAssetAsync " + path + (request.asset == null ? " failed" : ""));
            if (onDone != null)
            {
                onDone(request.asset);
            }
        }

        public void LoadScene(string scenePath, Action<bool> onDone = null)
        {
            AssetBundleLogger.Log("LoadScene " + scenePath);
            SceneManager.LoadScene(scenePath);
            if (onDone != null)
            {
                onDone(true);
            }
        }

        /// <summary>Starts loading a scene; it is switched to only once allowSceneActivation is set.</summary>
        public void LoadSceneAsync(string scenePath, bool allowSceneActivation, Action<bool, AsyncOperation> onLoad)
        {
            AssetBundleLogger.Log("LoadSceneAsync " + scenePath);
            AsyncOperation op = SceneManager.LoadSceneAsync(scenePath);
            if (op != null)
            {
                op.allowSceneActivation = allowSceneActivation;
            }
            if (onLoad != null)
            {
                onLoad(op != null, op);
            }
        }
    }
}
