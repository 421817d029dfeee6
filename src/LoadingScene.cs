/*
 * Runs the loading screen. It starts an asynchronous load of the scene for the current scene type,
 * then waits until that load reaches 0.9. Next it clears audio and the pools and preloads pooled
 * objects for the map or the level. Finally it activates the scene. The bar covers 0 to 0.3 for
 * the scene load and 0.3 to 1 for preloading.
 */
using QuabeRex;
using QuabeRex.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LevelEditor;

//预加载界面
public class LoadingScene : MonoBehaviour
{
    private LoadingTips _loadingTip;

    void Awake()
    {
        _loadingTip = LoadingTips.Instance;
    }

	void Start ()
	{
        //加载场景
        AssetBundleManager.Current.LoadSceneAsync(GameManager.GetScenePath(GameManager.Current.CurrSceneType),
            false,
            OnLoadScene);

        if (GameManager.Current.isMapScene())
        {
            //地图配置检查
            GameConfig.Current.CheckUpdate();
        }
    }

    void OnLoadScene(bool succ, AsyncOperation async)
    {
        StartCoroutine(OnProgress(async));
    }

    IEnumerator OnProgress(AsyncOperation async)
    {
        // Unity holds an async load at progress 0.9 until allowSceneActivation is set, so the loop
        // ends there; 0.9 × 0.3 fills the bar to about 0.27.
        while(!async.isDone && async.progress < 0.9f)
        {
            _loadingTip.SetProgress(async.progress * 0.3f);
            yield return null;
        }
        SoundManager.Instance.ClearAudioPool();
        var gm = GameManager.Current;
        // With the memory option on, the pool is reset here, and preloading is skipped in both
        // branches below.
        if (GameConfig.Current.GetOptMemory())
        {
            ObjectPool.Reset();
        }

        if (gm.isMapScene())
        {
            _loadingTip.SetProgress(0.3f);
            if(!GameConfig.Current.GetOptMemory())
            {
                float progressPreload = 0.7f;
                var numPreload = AssetUtility.mapPreloadDict.Count;
                var numLoaded = 0;
                var itemEnum = AssetUtility.mapPreloadDict.GetEnumerator();
                while (itemEnum.MoveNext())
                {
                    string path = itemEnum.Current.Key;
                    int num = itemEnum.Current.Value;

                    ObjectPool.Preload(path, num);
                    yield return null;
                    numLoaded++;
                    // With 4 entries, the second one brings progress to 0.3 + 0.7 × 2 / 4 = 0.65;
                    // an empty dictionary skips the loop and avoids dividing by zero.
                    _loadingTip.SetProgress(0.3f + progressPreload * numLoaded / numPreload);
                }
            }
            AssetUtility.PreLoadSprite();
            yield return null;
        }
        else if (gm.isLevelScene())
        {
            _loadingTip.SetProgress(0.3f);
            ObjectPool.RefillPool();
            //先测试地图生成
            LevelConfig levelConf = null;
            int seed = 0;
            // A test config from the level editor takes priority and brings its own seed;
            // otherwise the current level's config is used with seed 0.
            if (LevelEditorController.testLevelConf != null)
            {
                levelConf = LevelEditorController.testLevelConf;
                seed = LevelEditorController.testLevelSeed;
            }
            else
            {
                var lv = GameManager.Current.currLevel;
                levelConf = GameConfig.Current.GetLevel(lv);
                // Seeds come from the config keyed "seeds_" plus the level number. If that config
                // is missing, an error is logged and seeds stays null, so the preload below is
                // skipped.
                if (levelConf.seeds == null)
                {
                    var key = "seeds_" + lv;
                    Dictionary<string, MTJSONObject> dict = GameConfig.Current.GetConfig(key).dict;
                    if (dict != null && dict.ContainsKey("seeds"))
                    {
                        List<MTJSONObject> list = dict["seeds"].list;
                        levelConf.SetSeeds(list);
                    }
                    else
                    {
                        Debug.LogError("LoadingScene::LoadLevelSeeds: <" + key + "> is missing.");
                    }
                }
                seed = 0;
            }

            #region // preload
            if (!GameConfig.Current.GetOptMemory() && levelConf.seeds != null)
            {
                // The preload list is built only from the first grid of the chosen seed.
                GridConfig gridConf = levelConf.seeds[seed].grids[0];
                AssetUtility.RefreshPreloadList(gridConf, false);

                float progressPreload = 0.7f;
                var numPreload = AssetUtility.lvPreloadDict.Count;
                var numLoaded = 0;
                var itemEnum = AssetUtility.lvPreloadDict.GetEnumerator();
                while (itemEnum.MoveNext())
                {
                    string path = itemEnum.Current.Key;
                    int num = itemEnum.Current.Value;
                    ObjectPool.Preload(path, num);
                    yield return null;
                    numLoaded++;
                    _loadingTip.SetProgress(0.3f + progressPreload * numLoaded / numPreload);
                }
            }
            #endregion
        }

        Resources.UnloadUnusedAssets();

        _loadingTip.SetProgress(1f);
        // The short wait lets the full bar show before the scene takes over.
        yield return new WaitForSeconds(0.1f);

        async.allowSceneActivation = true;

        // Level music starts only after activation has been allowed.
        if (gm.isLevelScene())
        {
            SoundManager.Instance.PlayLevelBGM(GameManager.Current.currLevel);
        }
    }
}
