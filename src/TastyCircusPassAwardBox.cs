/*
 * Shows the circus pass reward box: when shown, it filters the passed awards, grants them to the
 * user and records the event, then plays the box background animation and pops the award items in
 * with a scale tween. PlayBoxAnim starts PopupAward one second in. PopupAward fills one of two
 * slot layouts based on the award count, and once the scale finishes it reveals the claim button
 * and tip. The claim button, escape and close all run the same teardown and differ only in the
 * close type passed to the popup manager.
 */
using QuabeRex;
using QuabeRex.Actions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TastyCircusPassAwardBox : PopupPanel
{
    /// <summary>
    /// Display phase of the popup: PlayEffect while the box and award animations run, CanClaim once
    /// the awards have scaled in.
    /// </summary>
    private enum DisplayState
    {
        Init = 1,
        CanClaim,
        PlayEffect
    }

    [SerializeField]
    private Spine.Unity.SkeletonGraphic _boxAnim;
    [SerializeField]
    private Spine.Unity.SkeletonGraphic _bkAnim;

    /// <summary>
    /// Slot for a single award; with three awards it holds awards[1], while _threeAward01 and
    /// _threeAward02 hold the first and third.
    /// </summary>
    [SerializeField]
    private GameObject _oneAward00;
    [SerializeField]
    private GameObject _threeAward01;
    [SerializeField]
    private GameObject _threeAward02;
    /// <summary>
    /// Item views are created on first use and then reused through UpdateData when the popup is
    /// shown again.
    /// </summary>
    private AwardItemDisplay _oneAward00View;
    private AwardItemDisplay _threeAward01View;
    private AwardItemDisplay _threeAward02View;

    [SerializeField]
    private GameObject _doubleAward01;
    [SerializeField]
    private GameObject _doubleAward02;
    private AwardItemDisplay _doubleAward01View;
    private AwardItemDisplay _doubleAward02View;

    [SerializeField]
    private Transform _awardObj;
    /// <summary>
    /// Parent layouts: _oneAwardObj holds the one- and three-award slots and _twoAwardObj the
    /// two-award slots; PopupAward activates exactly one of them for counts one to three.
    /// </summary>
    [SerializeField]
    private GameObject _oneAwardObj;
    [SerializeField]
    private GameObject _twoAwardObj;

    [SerializeField]
    private UnityEngine.UI.Button _OKBtn;
    [SerializeField]
    private UnityEngine.UI.Text _OKBtnText;
    [SerializeField]
    private UnityEngine.UI.Text _tipText;

    // in tasty circus pass awards may equal to 0
    private List<SystemAwardItem> _awardList;

    private DisplayState _displayState = DisplayState.Init;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        _awardObj.transform.localScale = Vector3.zero;
        _OKBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
        _tipText.text = LangConfig.Current.GetLangByKey("tastyCircus.box.desc");

        // The button and tip stay hidden until PopupAward finishes scaling the awards in.
        _OKBtn.gameObject.SetActive(false);
        _tipText.gameObject.SetActive(false);
        _displayState = DisplayState.PlayEffect;

        TastyCircusPassAwardInfo info = _popupPanelAnimInfo.data as TastyCircusPassAwardInfo;

        // Only awards that TastyCircusManager.CanAwardGain accepts are kept, so the list can be
        // shorter than info.awardList or empty.
        _awardList = new List<SystemAwardItem>();
        for (int i = 0; i < info.awardList.Count; i++)
        {
            if (TastyCircusManager.CanAwardGain(info.awardList[i]))
            {
                _awardList.Add(info.awardList[i]);
            }
        }

        // An empty list is only logged; PopupAward then returns early, so the award group stays at
        // zero scale and the claim button is not shown.
        if (_awardList.Count == 0)
        {
            Debug.LogError("The AwardList' Length is 0. info.awrdList's count : " + info.awardList.Count);
        }

        _awardObj.transform.localScale = Vector3.zero;

        // Awards are granted here, when the show effect starts, so the grant does not wait for the
        // player to press claim or close.
        GameManager.Instance.User.GainTastyCircusPassAward(_awardList);
        // The tracker receives the level group ID, the user's GroupCount minus one and the last
        // opened activity ID.
        Tracker.Instance.TrackGotGiftBox(info.levelGroupID, GameManager.Instance.User.TastyCircus.GroupCount - 1, GameManager.Instance.User.TastyCircus.LastOpenedActivityId);
        StartCoroutine(PlayBoxAnim());
    }

    /// <summary>
    /// Escape is allowed whenever the base panel allows it, and it then runs the same teardown as
    /// the close path with PopupPanelCloseType.Close.
    /// </summary>
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        OnClose();

        return true;
    }

    /// <summary>
    /// Same as OnClose except that the popup manager is told PopupPanelCloseType.OK. If the circus
    /// controller exists but the circus is no longer open, the controller's GameObject is
    /// destroyed; otherwise, including when no controller exists, the map's circus UI is
    /// re-enabled.
    /// </summary>
    public void OnClickBtn()
    {
        if (TastyCircusController.Instance != null && !TastyCircusManager.Instance.IsOpen)
        {
            Destroy(TastyCircusController.Instance.gameObject);
        }
        else
        {
            MapController.current.SetTastyCircusUIActive(true);
        }
        
        PopupPanelManager.Current.HideTastyCircusPassAwardBox(this, PopupPanelCloseType.OK);
    }

    /// <summary>
    /// Timeline: the first background animation plays once; after one second the award popup starts
    /// in parallel; after a further 2.83 seconds, about 3.83 seconds in, the background switches to
    /// the second animation on loop.
    /// </summary>
    IEnumerator PlayBoxAnim()
    {
        _bkAnim.AnimationState.SetAnimation(0, "zhisui1", false);
        yield return new WaitForSeconds(1);

        float bkAnimTime = 2.83f;

        StartCoroutine(PopupAward(_awardList));
        yield return new WaitForSeconds(bkAnimTime);

        _bkAnim.AnimationState.SetAnimation(0, "zhisui2", true);
    }

    IEnumerator PopupAward(List<SystemAwardItem> awards)
    {
        _awardObj.transform.localScale = Vector3.zero;
        // Layouts exist for one to three awards only; any other count logs and returns without
        // showing the awards or the claim button.
        if (awards.Count == 0 || awards.Count > 3)
        {
            Debug.Log("The award's count is not correct! count : " + awards.Count);
            yield break;
        }

        if(awards.Count == 1)
        {
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);

            _oneAward00.SetActive(true);
            _threeAward01.SetActive(false);
            _threeAward02.SetActive(false);

            if(_oneAward00View == null)
            {
                _oneAward00View = AssetUtility.CreateAwardItem(awards[0], _oneAward00.transform);
            }
            else
            {
                _oneAward00View.UpdateData(awards[0]);
            }
        }
        else if(awards.Count == 2)
        {
            // Two awards use the separate layout: _doubleAward01 gets awards[0] and _doubleAward02
            // gets awards[1].
            _oneAwardObj.SetActive(false);
            _twoAwardObj.SetActive(true);
            if(_doubleAward01View == null)
            {
                _doubleAward01View = AssetUtility.CreateAwardItem(awards[0], _doubleAward01.transform);
            }
            else
            {
                _doubleAward01View.UpdateData(awards[0]);
            }

            if(_doubleAward02View == null)
            {
                _doubleAward02View = AssetUtility.CreateAwardItem(awards[1], _doubleAward02.transform);
            }
            else
            {
                _doubleAward02View.UpdateData(awards[1]);
            }
        }
        else if(awards.Count == 3)
        {
            // Three awards reuse the one-award layout with two more slots: awards[1] goes in
            // _oneAward00, awards[0] in _threeAward01 and awards[2] in _threeAward02.
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);

            _oneAward00.SetActive(true);
            _threeAward01.SetActive(true);
            _threeAward02.SetActive(true);

            if(_oneAward00View == null)
            {
                _oneAward00View = AssetUtility.CreateAwardItem(awards[1], _oneAward00.transform);
            }
            else
            {
                _oneAward00View.UpdateData(awards[1]);
            }

            if(_threeAward01View == null)
            {
                _threeAward01View = AssetUtility.CreateAwardItem(awards[0], _threeAward01.transform);
            }
            else
            {
                _threeAward01View.UpdateData(awards[0]);
            }

            if(_threeAward02View == null)
            {
                _threeAward02View = AssetUtility.CreateAwardItem(awards[2], _threeAward02.transform);
            }
            else
            {
                _threeAward02View.UpdateData(awards[2]);
            }
        }
        
        float scaleTime = 0.5f;
        // Scales the award group from zero to full size over half a second; the wait below matches
        // it, so the button appears only after the tween ends.
        _awardObj.gameObject.RunAction(new MTScaleTo(scaleTime, 1));
        yield return new WaitForSeconds(scaleTime);
        _displayState = DisplayState.CanClaim;
        _OKBtn.gameObject.SetActive(true);
        _tipText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Teardown for close and escape; the branch rules are the same as in OnClickBtn.
    /// </summary>
    public void OnClose()
    {
        if (TastyCircusController.Instance != null && !TastyCircusManager.Instance.IsOpen)
        {
            Destroy(TastyCircusController.Instance.gameObject);
        }
        else
        {
            MapController.current.SetTastyCircusUIActive(true);
        }
        PopupPanelManager.Current.HideTastyCircusPassAwardBox(this, PopupPanelCloseType.Close);
    }
}
