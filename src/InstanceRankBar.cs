/*
 * Shows the activity's ranking strip. Each InstanceHeadItem below this object gets the head id at
 * the same index from the user's LPA status, and the user's own entry gets the alternate
 * background. Start hides the bar when the current config disables ranking. Unity calls OnEnable
 * before Start, so heads and scaling are refreshed on the first enable even if Start then hides
 * the bar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 5层限时挑战活动排名条
public class InstanceRankBar : MonoBehaviour
{
    [SerializeField]
    private RectTransform _topBar;
    [SerializeField]
    private RectTransform _topBarBack;
    public Text intro;

    void OnEnable()
    {
        UpdateHeads();
        FitTopBar();
    }

    void Start()
    {
        gameObject.SetActive(InstanceZoneActivityHelper.Instance.CurrentConf.useRank);
        intro.text = LangConfig.Current.GetLangByKey("FiveLevelRankBar.intro");
    }

    void UpdateHeads()
    {
        // Heads are matched to ids by index in hierarchy order, so PlayerHeadId needs at least as
        // many entries as there are head items.
        var heads = transform.GetComponentsInChildren<InstanceHeadItem>();

        List<string> headsId = GameManager.Instance.User.LpaStatus.PlayerHeadId;
        for (int i = 0, len = heads.Length; i < len; i++)
        {
            heads[i].UpdateInstanceItem(headsId[i]);
            // The parent of each head holds the "bg" and "bg2" children that ShowBg toggles.
            ShowBg(heads[i].transform.parent, (headsId[i] == GameManager.Instance.User.uid));
        }
    }

    private void ShowBg(Transform headItem, bool isUser)
    {
        headItem.Find("bg").gameObject.SetActive(!isUser);
        headItem.Find("bg2").gameObject.SetActive(isUser);
    }

    private void FitTopBar()
    {
        // rect.x is the left edge relative to the pivot, so a ratio such as -300 / -200 = 1.5 is
        // applied equally to x and y of the back bar.
        var scale = _topBar.rect.x / _topBarBack.rect.x;
        _topBarBack.localScale = new Vector3(scale, scale, 1);
    }
}
