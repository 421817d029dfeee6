using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace QuabeRex
{
    /// <summary>
    /// Loads assets and scenes for the game. Here there are no asset bundles: the bundle index is
    /// local and empty, every asset loads from Resources, and so nothing is ever missing or
    /// waiting for a download.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        public int maxAssetDownloaders = 3;

        /// <summary>Reads the bundle index; onDone gets 0 once it is ready (the next frame).</summary>
        public void Init(string policy, string serverUrl, Action<float> onProgress, Action<int> onDone)
        {
            AssetBundleLogger.Log("Init policy=" + policy + " server=" + serverUrl + " (index is local)");
            StartCoroutine(InitIndex(onProgress, onDone));
        }

        private IEnumerator InitIndex(Action<float> onProgress, Action<int> onDone)
        {
            yield return null;
            AssetBundleConfig.Current = new AssetBundleConfig();
            if (onProgress != null)
            {
                onProgress(1f);
            }
            if (onDone != null)
            {
                onDone(0);
            }
        }

        /// <summary>Whether any of the bundles still has to be downloaded: never, all is local.</summary>
        public bool HasMissingAssets(bool withDependencies, params string[] bundles)
        {
            return false;
        }

        public void DownloadMissingAssets(bool withDependencies, params string[] bundles)
        {
            AssetBundleLogger.Log("DownloadMissingAssets " + string.Join(",", bundles) + ": nothing missing");
        }

        public void SetMissingAssetsHighestPriority(bool withDependencies, params string[] bundles)
        {
            AssetBundleLogger.Log("SetMissingAssetsHighestPriority " + string.Join(",", bundles) + ": nothing missing");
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
