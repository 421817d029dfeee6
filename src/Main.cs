/*
 * Starts the game by initialising the asset bundle manager. When its callback reports code 0,
 * downloads are limited to one at a time and the launcher scene opens; any other code is only
 * logged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using QuabeRex;


public class Main : MonoBehaviour
{
	private static System.Action<int> vw;
	
    void Start()
    {
        AssetBundleManager.Instance.Init(GameConfig.CurrABPolicy(),

			GameConfig.ServerAssetsUrl
			,
			                                 null,
			                                 ((value)=>{
				if (value != 0) {
					MTDebug.LogError ("[GameManager]Launch: AssetBundleManager.Init Failed! code = " + value);
				} else {
					AssetBundleManager.Instance.maxAssetDownloaders = 1;
					GameManager.Instance.GotoLauncherScene ();
				}
                 })
		);
	}
}
