/*
 * Singleton loading screen that survives scene loads. Show resets its progress bar, raises the
 * modal overlay, picks a tip for the player's level and starts loading the loading scene. Hide
 * turns the screen off and removes the overlay. SetProgress drives the bar and forwards the value
 * as an OnLoadingProgress event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;
using System;
public class LoadingTips : MonoBehaviour
{
	static LoadingTips _instance;
	public static LoadingTips Instance { get { return _instance; } }

	[SerializeField]
	private Canvas _uiCanvas;


	[SerializeField]
	private Image _imgTip;

    [SerializeField]
    private Text _txtTip;

    [SerializeField]
    private ProgressBar _progressBar;

    void Awake()
    {
    	// A second copy destroys itself, keeping the first instance.
    	if(_instance != null && _instance != this)
    	{
			Destroy(this.gameObject);
			return;
    	}
    	_instance = this;
		DontDestroyOnLoad(this.gameObject);

		// Called by hand so the canvas gets the main camera right away; Unity also calls it after
		// each scene load.
		this.OnLevelWasLoaded();

		this.gameObject.SetActive(false);
    }

    void OnLevelWasLoaded()
    {        
        this._uiCanvas.worldCamera = Camera.main;
        this._uiCanvas.planeDistance = 0.5f;
    }

    public void Show()
    {
		this._progressBar.SetValueImmedia(0f);
		
		//显示界面遮罩
        UIManager.Instance.ShowModalOverlay();
        
        this.gameObject.SetActive(true);
        UpdateGuideInfo();
        ShowFinish();
    }

	public void Hide()
	{
		this.HideFinish();   
	}


    /// <summary>
    /// 显示完成
    /// </summary>
    private void ShowFinish()
    {
        GameManager.Instance.LoadLevelBefore();
        AssetBundleManager.Instance.LoadScene(GameManager.GetScenePath(SceneType.LoadingScene));
    }

    /// <summary>
    /// 隐藏完成
    /// </summary>
    private void HideFinish()
    {
        this.gameObject.SetActive(false);
        
        //不显示了
        UIManager.Instance.HideModalOverlay();
    }
    public void UpdateGuideInfo()
    {
        var curLv = GameManager.Instance.User.CurrMaxLevel;
        var list = TutorManager.Instance.tutoLvList;          
        
        int maxTitleIdx = list.Count - 1;
        for (int i = 0; i < list.Count; i++)
        {
            var dic = list[i];
            // The list is read as sorted by actLv: the scan stops at the first tip above the
            // level. With actLv 1, 5, 10 and level 6, the tip is drawn from the first two. An
            // empty list, or a first tip above the level, shows none.
            if (dic["actLv"].i > curLv)
            {
                maxTitleIdx = i - 1;
                break;
            }
        }
        if (maxTitleIdx < 0)
             return;
        // Random.Range with ints excludes the maximum, hence the +1.
        var getIdx = UnityEngine.Random.Range(0, maxTitleIdx + 1);

        var curDic = list[getIdx];
        string nameKey = curDic["title"].s;
        string imgName = curDic["img"].s;
        this._txtTip.text = LangConfig.Current.GetLangByKey(nameKey);
        var sprite = AssetUtility.CreateTutorImage(imgName);
        if (sprite != null)
            this._imgTip.sprite = sprite;
    }

	/// <summary>
	/// 设置进度
	/// </summary>
	/// <param name="value">Value.</param>
	public void SetProgress(float value)
	{
		this._progressBar.SetValueTween(value);
        EventManager.ExecuteEvent<float>(TTEvent.OnLoadingProgress.ToString(), value);
	}
}
