/*
 * Drives the tutorial overlay: the speaking NPC and its text, top/center/bottom panel placement,
 * an arrow, a mask and a looping hand gesture. InitLayer must run first, because it stores the
 * TutorLayer used for posId 10 placement, sets the mask offset from the camera, and hooks taps. A
 * tap on the overlay runs touchDown once and then clears it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Actions;

public class tutoBtn : MonoBehaviour
{
    public GameObject TitleObject;
    /// <summary>
    /// Anchored y for the bottom panel when it is pinned to the top; DOWN_OFFSET_Y is used the same
    /// way when it is pinned to the bottom.
    /// </summary>
    public const float UP_OFFSET_Y = -100f;
    public const float DOWN_OFFSET_Y = 10f;
    public NPCView[] npcViews;
    public GameObject BottomPanel;

    public GameObject CenterPanel;
    public GameObject MaskLayer;
    public GameObject Arrow;
    public GameObject ActiveLayer;
    public GameObject Hand;
    public GameObject SourceImge;
    public Text _continueText;
    public Text _debugCurrentMaxLv;
    public Button okButton;

    private NPCView _currActiveNPCView;
    /// <summary>
    /// Default mask y, replaced in InitLayer by the value adjusted for the camera.
    /// </summary>
    private float _maskPosY = -625f;
    private TutorLayer _layer;
    //动画等时间
    private static float MOVE_TIME = 0.7f;
    private static float SHOW_HAND_TIME = 0.4f;
    private static float HIDE_HAND_TIME = 0.6f;
    /// <summary>
    /// The hand jumps to this scale, settles to BACK_SCALE while fading in, and grows back to it
    /// while fading out.
    /// </summary>
    private static float BIGGER_SCALE = 100.0f;
    private static float BACK_SCALE = 72.0f;
    private static float STAY_TIME = 0.2f;
    private static float STAY_2_TIME = 0.05f;

    /// <summary>
    /// One-shot tap callback; OnPressDown clears it after calling it.
    /// </summary>
    public Action touchDown;
    /// <summary>
    /// Zero-based index of the active NPC, or -1 before one is chosen; it picks the bottom panel's
    /// slide direction.
    /// </summary>
    int _npcId = -1;

    public void InitLayer(TutorLayer layer)
    {
        _layer = layer;

        LangConfig lang = LangConfig.Current;
        okButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.ok", null);
        _continueText.text = lang.GetLangByKey("key_continue", null);

        CameraAdapter camAdapter = Camera.main.GetComponent<CameraAdapter>();
        // Gap between the design height and the camera's height in pixels; with 1334 design,
        // height 12 and 100 pixels per unit it is 134, so the mask y becomes -491.
        float uiOffsetY = camAdapter.designHeight - camAdapter.cameraSize.height * camAdapter.pixelsPerUnit;
        _maskPosY = -625f + uiOffsetY;

        //OnPressDown
        EventTriggerListener.Get(this.gameObject).onClick += OnPressDown;
    }

    public void DebugSetCurrentMaxLv()
    {
        _debugCurrentMaxLv.gameObject.SetActive(true);
        _debugCurrentMaxLv.text = Singleton<GameManager>.Instance.User.CurrMaxLevel.ToString();
    }

    public void OnPress()
    {
        // OnPress and OnClose both end the current tutorial step the same way.
        Singleton<TutorManager>.Instance.TutoDone();
    }

    public void OnClose()
    {
        Singleton<TutorManager>.Instance.TutoDone();
    }

    public void SetMakeVis(bool isMask)
    {
        MaskLayer.SetActive(isMask);
        if(isMask)
        {

            // Showing the mask clears its holder, so each step starts with an empty mask.
            MaskLayer.GetComponent<TutorMaskHelper>().ClearMaskHolder();
        }
    }

    //步骤一根据进度设置遮罩的位置
    public void SetMaskSize(int type)
    {
        // Type 1 leaves the mask where it is, type 2 moves it to the camera-adjusted y, and any
        // other value changes nothing.
        switch (type)
        {
            case 1:
                break;
            case 2:  
                MaskLayer.GetComponent<RectTransform>().localPosition = new Vector3(0, _maskPosY, 0);
                break;
        }
    }

    public void SetContent(string str)
    {
        // Does nothing until SetNpcWithId has selected a view.
        if (_currActiveNPCView != null)
        {
            _currActiveNPCView.text.text = str;
        }
    }
    public void SetTitle(string str)
    {
        GameObject tiText = TitleObject;
        Text text = tiText.GetComponent<Text>();
        text.text = str;
    }

    public void SetContinueVis(bool isVis)
    {
        _continueText.gameObject.SetActive(isVis);
        if(isVis)
        {
            // Restarts the fade: the text becomes transparent, waits 0.8 s, then fades in over
            // SHOW_HAND_TIME.
            _continueText.StopAllActions();
            _continueText.setTextOpacity(0);
            _continueText.RunActions(new MTDelayTime(0.8f), new MTFontFadeTo(SHOW_HAND_TIME, 1));
        }
    }

    public void SetContinuePos(int pos)
    {
        RectTransform t = _continueText.rectTransform;
        float canvasHeight = Camera.main.GetComponent<CameraAdapter>().designHeight;
        // pos is a percentage of the design height, measured up from the bottom panel's y; with
        // 1334 and pos 10 the text sits 133.4 above it.
        float downHeight = canvasHeight * (pos/100f);
        t.localPosition = new Vector3(t.localPosition.x, BottomPanel.gameObject.transform.localPosition.y + downHeight, t.localPosition.z); 
    }
    
    public void SetBottomPanelPos(int posId = 0,float posOffset = 0)
    {
        PopupPanel popupPanel = BottomPanel.GetComponent<PopupPanel>();
        if (popupPanel != null)
        {
            // The panel animation is stopped first, so it cannot overwrite the anchors and
            // position set below.
            popupPanel.StopAnim();
        }
        RectTransform rt = (RectTransform)BottomPanel.transform;
        // Only the x of this snapshot is reused.
        Vector2 pos = rt.anchoredPosition;

        // posId 0 hides the panel but still repositions it. Ids other than 1, 2, 3 and 10 fall
        // through to centered placement.
        if(posId == 0)
        {
            BottomPanel.SetActive(false);
        }
        else
        {
            BottomPanel.SetActive(true);
        }
        float canvasHeight = Camera.main.GetComponent<CameraAdapter>().designHeight;
        int position = 0;
        bool isCustom = false;
        float yValue = 0;
        if(posId == 1)
        {
            position = 1;
        }
        else if(posId == 2)
        {
            position = -1;
        }
        else if(posId == 3)
        {
            position = 0;
        }
        else if (posId == 10)
        {
            // With posId 10 the sign of the offset chooses the anchor: positive pins to the
            // bottom, negative to the top, and zero centers the panel.
            if (posOffset > 0)
                position = -1;
            else if (posOffset < 0)
                position = 1;

            if (posOffset > 0)
            {

                float maxY = _layer.MaxY;
                // float.MinValue, and float.MaxValue for MinY below, mark an unset layer bound;
                // only a real bound switches to custom placement.
                if (maxY > float.MinValue)
                {
                    isCustom = true;
                    yValue = maxY;
                }
            }
            else if (posOffset < 0)
            {
                float minY = _layer.MinY;
                if (minY < float.MaxValue)
                {
                    isCustom = true;
                    yValue = minY;
                }
            }
        }
        if(position > 0)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);

            rt.anchoredPosition = new Vector2(pos.x, UP_OFFSET_Y); 
        }
        else if(position < 0)
        {
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);

            rt.anchoredPosition = new Vector2(pos.x, DOWN_OFFSET_Y);
        }
        else
        {
            rt.anchorMin = new Vector2(0f, 0.5f);
            rt.anchorMax = new Vector2(1f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);

            rt.anchoredPosition = new Vector2(pos.x, 0);
        }

        if (isCustom)
        {
            // The custom value is a world-space y, applied after anchoring and before the
            // percentage offset.
            Vector3 originalPos = rt.position;
            rt.position = new Vector3(originalPos.x,yValue,originalPos.z);
        }

        if (posOffset != 0)
        {           
            Vector2 currentPos = rt.anchoredPosition;
            // The offset is a percentage of the design height; 5 with 1334 moves the panel 66.7
            // up.
            rt.anchoredPosition = new Vector2(currentPos.x, currentPos.y + canvasHeight * (posOffset / 100f));
        }
        
        if (BottomPanel.activeSelf && popupPanel != null)
        {
            // The new spot is stored as the panel's resting position before the slide-in, which is
            // left for NPC 0, right for NPC 1, and the default otherwise.
            popupPanel.UpdateOriginalPos();
            PopupPanelAnimInfo animInfo = new PopupPanelAnimInfo();
            animInfo.trackV1 = PopupPanelType.TutoBtn_Bottom_Panel;
            if (_npcId == 0)
            {
                animInfo.wayType = PopupPanelWayType.SLIDE_LEFT;
            }
            else if (_npcId == 1)
            {
                animInfo.wayType = PopupPanelWayType.SLIDE_RIGHT;
            }
            popupPanel.ShowPopupPanel(animInfo);
        }
    }

    public void SetArrowDir(int dirID, int type = 0)
    {
        if(dirID == 0)
        {
            // Direction 0 hides the arrow and stops its bobbing.
            Arrow.SetActive(false);
            Transform handTrans = Arrow.transform.GetChild(0);
            handTrans.gameObject.StopAllActions();
            return;
        }

        Arrow.SetActive(true);

        Arrow.transform.eulerAngles = Vector3.zero;
        Transform childTrans = Arrow.transform.GetChild(0);
        RectTransform trans = (RectTransform)childTrans;
        // The child is reset to y 110 before each new loop, so repeated calls do not drift. It
        // then bobs up 20 and back down 20 forever.
        trans.localPosition = new Vector3(0, 110, 0);

        childTrans.gameObject.StopAllActions();
        MTMoveBy move_to = new MTMoveBy(SHOW_HAND_TIME, new Vector3(0, 20, 0));
        MTMoveBy move_to2 = new MTMoveBy(HIDE_HAND_TIME, new Vector3(0, -20, 0));
        MTSequence seq = new MTSequence(move_to, move_to2);
        MTRepeatForever forever = new MTRepeatForever(seq);
        childTrans.gameObject.RunAction(forever);

        // Direction 1, or any unlisted id, keeps rotation zero; 2, 3 and 4 rotate by -90, 180 and
        // 90 degrees.
        if (dirID == 2)
        {
            Arrow.transform.eulerAngles = new Vector3(0, 0, -90);
        }
        else if (dirID == 3)
        {
            Arrow.transform.eulerAngles = new Vector3(0, 0, 180);
        }
        else if (dirID == 4)
        {
            Arrow.transform.eulerAngles = new Vector3(0, 0, 90);
        }
    }

    //目前是2个NPC npcId只有1和2
    public void SetNpcWithId(int id)
    {
        // Ids are one-based, so 1 selects npcViews[0]. An id outside the array hides every view
        // and leaves no active view, so SetContent then does nothing.
        id = id - 1;
        _npcId = id;

        _currActiveNPCView = null;
        for (int i = 0; i < npcViews.Length; ++i)
        {
            if (id == i)
            {
                _currActiveNPCView = npcViews[i];
                npcViews[i].SetActive(true);
            }
            else
            {
                npcViews[i].SetActive(false);
            }
        }
    }

    public void ShowCenterPanel(bool isShow)
    {
        CenterPanel.SetActive(isShow);
        if(isShow)
        {
            PopupPanel popupPanel = CenterPanel.GetComponent<PopupPanel>();
            if (popupPanel != null)
            {
                PopupPanelAnimInfo animInfo = new PopupPanelAnimInfo();
                animInfo.trackV1 = PopupPanelType.TutoBtn_Center_Panel;
                // The center panel always slides down when shown with a PopupPanel attached.
                animInfo.wayType = PopupPanelWayType.SLIDE_DOWN;
                popupPanel.ShowPopupPanel(animInfo);
            }
        }
    }
    public void ShowBottomPanel(bool isShow)
    {
        BottomPanel.SetActive(isShow);
    }
    void OnMouseDown()
    {
    }

    void OnPressDown(GameObject go)
    { 
        if (go == this.gameObject)
        {
            if (touchDown != null)
            {
                touchDown();
                // The callback is cleared after it runs, so each assignment fires for one tap
                // only.
                touchDown = null;
            }
        }
    }

    public void SetTutorImage(string tutorName)
    {
        Sprite img = AssetUtility.CreateTutorImage(tutorName);
        // If the sprite or target is missing, the previous image stays.
        if (img != null && SourceImge != null)
        {
            SourceImge.GetComponent<Image>().sprite = img;
        }
    }

    public void SetHandVis(bool isVis)
    {
        Hand.SetActive(isVis);
        if(isVis == false)
        {
            Hand.StopAllActions();
        }
    }

    public void StartHandMove(Vector3 startPos, Vector3 endPos)
    {
        // Only x and y come from the arguments; the hand keeps its own z.
        Vector3 s_pos = new Vector3(startPos.x, startPos.y, Hand.transform.position.z);
        Vector3 e_pos = new Vector3(endPos.x, endPos.y, Hand.transform.position.z);
        Hand.transform.position = s_pos;

        Hand.setOpacity(0);


        MTScaleTo setTohand = new MTScaleTo(0, BIGGER_SCALE);
        MTFadeTo fadeTo = new MTFadeTo(tutoBtn.SHOW_HAND_TIME, 1);
        MTScaleTo scaleTo1 = new MTScaleTo(tutoBtn.SHOW_HAND_TIME, BACK_SCALE);
        MTSpawn spawn1 = new MTSpawn(fadeTo, scaleTo1);

        MTEaseInOut move2 = new MTEaseInOut(new MTMoveTo(tutoBtn.MOVE_TIME, e_pos, true), 3);

        MTFadeOut FadeOut = new MTFadeOut(tutoBtn.HIDE_HAND_TIME);
        MTScaleTo setscale = new MTScaleTo(tutoBtn.HIDE_HAND_TIME, tutoBtn.BIGGER_SCALE);
        MTMoveBy moveBy = new MTMoveBy(HIDE_HAND_TIME, new Vector3(50, -50, 0));
        MTSpawn spawn2 = new MTSpawn(FadeOut, setscale, moveBy);

        MTPlace Place = new MTPlace(s_pos, true);
        MTDelayTime delayTime = new MTDelayTime(tutoBtn.SHOW_HAND_TIME);
       

        // Loop: snap to big scale, fade in while shrinking, pause 0.2 s, eased move to the end,
        // pause 0.05 s, fade out while growing and drifting (50, -50), jump back to the start,
        // wait 0.4 s.
        MTSequence seq = new MTSequence(
            setTohand,
            spawn1,
            new MTDelayTime(STAY_TIME),
            move2,
            new MTDelayTime(STAY_2_TIME),
            spawn2,
            Place,
            delayTime);

        MTRepeatForever forever = new MTRepeatForever(seq);

        // Any earlier loop is stopped, so calls do not stack animations.
        Hand.StopAllActions();
        Hand.RunAction(forever);

        
    }

    void OnDisable()
    {
        // Stops the hand loop while the overlay is disabled.
        Hand.StopAllActions();
    }
}
