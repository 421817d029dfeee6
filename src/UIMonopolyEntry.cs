/*
 * Drives the monopoly activity entry button: the button shows while the activity model reports
 * open, a countdown refreshes once a second, and pending monopoly awards are offered as an award
 * mail. Visibility is rechecked on activity-change and function-info events, and each check also
 * tries to add the mail. The mail is added only when no mail of that type exists yet, only when
 * the monopoly asset bundle is present, and only after the ids in cakeMonopolyIds have been
 * removed from the pending awards.
 */
using System;
using System.Collections;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIMonopolyEntry : MonoBehaviour
{
    public static UIMonopolyEntry Current;
    public GameObject button;
    public GameObject newTipObj;
    public Text entryText;
    public Text activityNameText;
    /// <summary>
    /// Starting at 1 makes the first Update refresh the clock at once.
    /// </summary>
    private float _lastTime = 1f;
    

    void Awake()
    {
        SetVisiable();
        _lastTime = 1f;
        Current = this;
        EventManager.RegisterEvent(TTEvent.OnMonopolyActivityChange.ToString(), SetVisiable);
        EventManager.RegisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionActivityResult);
        activityNameText.text = LangConfig.Current.GetLangByKey("monopoly.title");

		StartCoroutine(DelayAddAwardEmaili());
    }


    /// <summary>
    /// The coroutine waits two fixed-update steps so the award mail entry can register itself; if
    /// it is still absent, the attempt is logged and dropped.
    /// </summary>
    IEnumerator DelayAddAwardEmaili()
    {
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		if(null == UIAwardEmailEntry.current)
		{
			DebugEx.Log("DEV", "UIAwardEmailEntry.current is null!", Color.red);
			yield break;
		}
        AddAwardEmail();
    }

    void AddAwardEmail()
    {
		if(null == UIAwardEmailEntry.current)
		{
			DebugEx.Log("DEV", "UIAwardEmailEntry.current is null!", Color.red);
			return;
		}

		// This strips the ids in cakeMonopolyIds from lastAwardDic in the model itself, before
		// checking whether any award remains.
		for (int i = 0; i < GameManager.Instance.User.cakeMonopolyIds.Count; i++)
		{
		    var monopolyId = GameManager.Instance.User.cakeMonopolyIds[i];
		    if (GameManager.Instance.User.monopolyModel.lastAwardDic.ContainsKey(monopolyId))
		    {
		        GameManager.Instance.User.monopolyModel.lastAwardDic.Remove(monopolyId);
		    }
		}

        if (GameManager.Instance.User.monopolyModel.lastAwardDic.Count > 0)
		{
            if (!UIAwardEmailEntry.current.mailDic.ContainsKey(AwardMailType.Monopoly.ToString())) 
			{
                //判断资源是否加载，不知道为什么会出现跳过了检测，在资源未加载的情况下弹出邮件
                if (!AssetBundleManager.Instance.HasMissingAssets(true, new string[] { FunctionType.Monopoly.ToString().ToLower() + ".ab" }))
                {
                    UIAwardEmailEntry.current.AddAwardMail(AwardMailType.Monopoly.ToString(), 
                        () =>
                        {
                            PopupPanelManager.Current.ShowMonopolyAwardBox();
                        });
                }
			}
        }
    }

    void Update()
    {
        // The timer resets to 0 rather than subtracting 1, so each frame's overshoot past one
        // second is discarded.
        _lastTime += Time.deltaTime;
        if (_lastTime >= 1)
        {
            _lastTime = 0;
            int time = GameManager.Instance.User.monopolyModel.GetRemainTime();
            // Once time runs out, the clock stays at zero and visibility and the award mail are
            // rechecked every second.
            if (time <= 0)
            {
                entryText.text = "00:00:00";
                SetVisiable();
				AddAwardEmail();
            }
            else
            {
                if (!button.activeSelf)
                {
                    SetVisiable();
                }
                entryText.text = TimeUtil.Format(time);
                newTipObj.SetActive(GameManager.Instance.User.monopolyModel.IsNew);
            }
        }
    }

    void OnDestroy()
    {
        Current = null;
        EventManager.UnregisterEvent(TTEvent.OnMonopolyActivityChange.ToString(), SetVisiable);
        EventManager.UnregisterEvent(TTEvent.OnFunctionInfoResult.ToString(), OnFunctionActivityResult);
    }

    public void SetVisiable()
    {
        bool isVaild = GameManager.Instance.User.monopolyModel.IsOpen();
        button.SetActive(isVaild);
        AddAwardEmail();
    }

    public void OnClick()
    {
        MapController.current.SetMonopolyUIActive(true, true);
    }

    void OnFunctionActivityResult()
    {
        GameManager.Instance.User.monopolyModel.DeserializeFromActivityData();
        SetVisiable();
    }

    public void OnGotFreeGift(object changeValue)
    {
        SetVisiable();
    }
}
