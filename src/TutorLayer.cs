/*
 * Runs one tutorial step from a JSON configuration. Create builds a GameObject with this
 * component; Init reads the settings, configures the shared tutorial canvas through its tutoBtn
 * and starts ShowTutoLayer. After delayShow seconds, IAddTutoObject either registers control cells
 * and cuts mask holes over grid cells, or lifts named objects from the TutorObj into the canvas's
 * active layer after a further showDelay. Original parents and local positions are kept so
 * TutoDone can restore them before destroying the layer. Init and TutoDone must be paired, since
 * one raises LevelController.Current.TutorReferenceCount and the other lowers it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;

public class TutorLayer : MonoBehaviour
{
    /// <summary>
    /// Values of the tutoType setting; swap and mask types work on grid cells, the other two on
    /// named objects.
    /// </summary>
    private const int SWAP_TYPE = 0;//左右滑动交换类型
    private const int SHOW_TYPE = 1;//展示特效类型
    private const int BTN_TYPE = 2;//提示引导类型
    private const int HIT_TYPE = 3;//遮罩类型

    private GameObject _maskLayer;              //面板
    private TutorObj _tutoObj;                  //对象

    private Dictionary<string, MTJSONObject> _tutoJson;//json
    private float _showDelay;//执行后延迟
    private Dictionary<GameObject, GameObject> _originParentDict;
    private Dictionary<GameObject, Vector3> _originLocalPosDict;
    private int _arrow_type;
    private int _arrow_dir;
    private int _intro_pos;
    private float _intro_offset;
    private int _show_centerBox;
    private int _tutoType;//引导类型
    private tutoBtn _curTutoBtn;
    private int _isContinueVis;//是否显示继续
    private int _continuePos;//继续的位置
    private int _tutoId;
    private int _tutoIndex;
    private float _createTime;
    private float _maxY = float.MinValue;     //列表中元素的最大Y值（转换为场景坐标）
    private float _minY = float.MaxValue;     //列表中元素的最小Y值（转换为场景坐标）

    private float _touchDelayTime = -1;       //底部出现之后多久才可以点击消失
    public float MaxY
    {
        get { return _maxY; }
    }

    public float MinY
    {
        get { return _minY; }
    }

    public int TutoType
    {
        get { return _tutoType; }
    }

    /// <summary>
    /// MaxY and MinY start at the opposite extremes of float, so the first value passed in becomes
    /// both; until then MinY is greater than MaxY.
    /// </summary>
    private void UpdateMaxMinY(float y)
    {
        if (y > MaxY)
        {
            _maxY = y;
        }

        if (y < MinY)
        {
            _minY = y;
        }
    }

    /// <summary>
    /// Every key below is read with the dictionary indexer, which throws KeyNotFoundException when
    /// the configuration lacks it.
    /// </summary>
    public void Init(TutorObj obj, Dictionary<string, MTJSONObject> tutoJson, float showDelay)
    {
        _maskLayer = TutorManager.Instance.GetTutoCanvas();
        _maskLayer.SetActive(true);
        _tutoId = tutoJson[KeytutoConfEnum.id.ToString()].i;
        _tutoIndex = tutoJson[KeytutoConfEnum.tutoIndex.ToString()].i;
        // Reports the start of this step with state 0; TutoDone reports 1 for the same id.
        Tracker.Instance.TrackTutor(_tutoId, 0);
        _tutoObj = obj;

        _tutoJson = tutoJson;
        _originParentDict = new Dictionary<GameObject, GameObject>();
        _originLocalPosDict = new Dictionary<GameObject, Vector3>();
        _curTutoBtn = _maskLayer.GetComponent<tutoBtn>();
        _curTutoBtn.InitLayer(this);

        string title = _tutoJson[KeytutoConfEnum.title.ToString()].s;
        string titleText = LangConfig.Current.GetLangByKey(title);
        _curTutoBtn.SetTitle(titleText);

        _arrow_dir = _tutoJson[KeytutoConfEnum.arrowDir.ToString()].i;
        _tutoType = _tutoJson[KeytutoConfEnum.tutoType.ToString()].i;
        _isContinueVis = _tutoJson[KeytutoConfEnum.showContinue.ToString()].i;
        _continuePos = _tutoJson[KeytutoConfEnum.continuePos.ToString()].i;
        _curTutoBtn.SetContinueVis(false);

        int isMask = _tutoJson[KeytutoConfEnum.isMask.ToString()].i;
        // isMask both toggles the mask (any nonzero value) and is passed on as its size; the value
        // 3 also selects element-type holes in IAddTutoObject.
        _curTutoBtn.SetMakeVis(isMask != 0);
        _curTutoBtn.SetMaskSize(isMask);

        BoxCollider2D boxCollider2D = _maskLayer.GetComponent<BoxCollider2D>();
        int isBlock = _tutoJson[KeytutoConfEnum.isBlock.ToString()].i;
        // isBlock 0 disables the canvas's collider; any other value enables it.
        if (isBlock == 0)
        {
            boxCollider2D.enabled = false;
        }
        else
        {
            boxCollider2D.enabled = true;
        }

        _curTutoBtn.Arrow.SetActive(false);
        _curTutoBtn.ShowBottomPanel(false);

        if (MTCheat.Instance.Authorized)
        {
            _curTutoBtn.DebugSetCurrentMaxLv();
        }
			
        _show_centerBox = _tutoJson[KeytutoConfEnum.showCenterBox.ToString()].i;
        if (_show_centerBox == 0)
        {
            _curTutoBtn.ShowCenterPanel(false);
        }
        else
        {
            _curTutoBtn.ShowCenterPanel(true);
            string imgPath = _tutoJson[KeytutoConfEnum.img.ToString()].s;
            if (imgPath != string.Empty)
            {
                _curTutoBtn.SetTutorImage(imgPath);
            }
        }

        _intro_pos = _tutoJson[KeytutoConfEnum.introPos.ToString()].i;
        _intro_offset = _tutoJson[KeytutoConfEnum.introOffest.ToString()].f;
        int npc = _tutoJson[KeytutoConfEnum.npc.ToString()].i;
        _curTutoBtn.SetNpcWithId(npc);

        string desc = _tutoJson[KeytutoConfEnum.desc.ToString()].s;
        string textValue = LangConfig.Current.GetLangByKey(desc);
        _curTutoBtn.SetContent(textValue);

        _createTime = Time.time;
        _touchDelayTime = _tutoJson[KeytutoConfEnum.touchDelay.ToString()].f;
        _curTutoBtn.touchDown = TouchDown;

        _showDelay = showDelay;
        ShowTutoLayer();
        _curTutoBtn.SetHandVis(false);

        //暂停所有棋盘的箭头生成
        if (_tutoType == BTN_TYPE || _tutoType == SHOW_TYPE || _tutoType == SWAP_TYPE)
        {
            if (LevelController.Current != null)
            {
                LevelController.Current.IsShowTutor = true;
            }
        }
        // The counter is raised for every type, including the mask type, which never sets
        // IsShowTutor.
        if (LevelController.Current != null)
        {
            LevelController.Current.TutorReferenceCount++;
        }
    }

    private void ShowHandMove()
    {
        // The hand animation runs only for the swap type with exactly two control cells. Each
        // entry is [x, y], looked up as row y and column x, and the hand moves between their world
        // positions.
        if (_tutoType == SWAP_TYPE)
        {
            _curTutoBtn.SetHandVis(true);
            List<MTJSONObject> ctrlCells = _tutoJson[KeytutoConfEnum.ctrlCells.ToString()].list;
            if (ctrlCells != null && ctrlCells.Count == 2)
            {
                List<MTJSONObject> ctrlCell1 = ctrlCells[0].list;
                List<MTJSONObject> ctrlCell2 = ctrlCells[1].list;

                int x1 = ctrlCell1[0].i;
                int y1 = ctrlCell1[1].i;
                int x2 = ctrlCell2[0].i;
                int y2 = ctrlCell2[1].i;

                Element ele1 = LevelController.Current.GetElementView(y1, x1);
                Element ele2 = LevelController.Current.GetElementView(y2, x2);

                Vector3 pos1 = ele1.gameObject.transform.position;
                Vector3 pos2 = ele2.gameObject.transform.position;

                _curTutoBtn.StartHandMove(pos1, pos2);
            }
        }
        else
        {
            _curTutoBtn.SetHandVis(false);
        }
    }

    private void TouchDown()
    {

        // touchDelay is measured from creation: a tap waits the remaining time, but at least 0.5
        // s. With touchDelay 3, a tap 1 s after creation waits 2 s, while a tap 5 s after gives
        // -2, raised to 0.5. A value of 0 finishes at once, and a negative value ignores taps.
        if (_touchDelayTime > 0)
        {
            float deltaTime = _createTime + _touchDelayTime - Time.time;
            if (deltaTime < 0.5f)//对小于0.5s的，强制延迟到0.5s执行
            {
                deltaTime = 0.5f;
            }

            StartCoroutine(delayDone(deltaTime));
        }
        else if (_touchDelayTime == 0)//为0时，点击立即响应
        {
            TutorManager.Instance.TutoDone();
        }
    }


    private IEnumerator delayDone(float delay)
    {
        yield return new WaitForSeconds(delay);
        TutorManager.Instance.TutoDone();
    }

    /// <summary>
    /// The returned layer owns its step and destroys its own GameObject in TutoDone.
    /// </summary>
    public static TutorLayer Create(TutorObj obj, Dictionary<string, MTJSONObject> tutoJson, float showDelay)
    {
        GameObject tutoGameObj = new GameObject("tutoLayer");
        TutorLayer tutoLayer = tutoGameObj.AddComponent<TutorLayer>();
        tutoLayer.Init(obj, tutoJson, showDelay);
        LevelController.StopHint();
        return tutoLayer;
    }

    public void ShowTutoLayer()
    {
        // delayShow is a separate wait from the showDelay given to Init; lifted objects appear
        // after both, so 0.5 and 1 give 1.5 s.
        float delay = _tutoJson[KeytutoConfEnum.delayShow.ToString()].f;
        StartCoroutine(IAddTutoObject(delay));
    }

    private IEnumerator IAddTutoObject(float showDelay)
    {
        yield return new WaitForSeconds(showDelay);
        bool isResetCam = false;
        if (_tutoType == SWAP_TYPE || _tutoType == HIT_TYPE)
        {
            // Control cells are added to TutorManager.Instance.CtrlList from [x, y] pairs read as
            // row y, column x.
            List<MTJSONObject> ctrlCells = _tutoJson[KeytutoConfEnum.ctrlCells.ToString()].list;
            for (int i = 0; i < ctrlCells.Count; i++)
            {
                //加入到控制交换列表中
                List<MTJSONObject> item = ctrlCells[i].list;
                int x = item[0].i;
                int y = item[1].i;
                CellModel itemModel = LevelController.Current.currGridView.model.GetCellAt(y, x);
                TutorManager.Instance.CtrlList.Add(itemModel);
            }

            ShowHandMove();
            // Highlight cells are also [x, y]; GridPosition receives them as (y, x), and each y
            // offset by the grid mask's world y feeds MaxY and MinY.
            List<MTJSONObject> heightCells = _tutoJson[KeytutoConfEnum.hightCells.ToString()].list;
            //处理需要使用遮罩挖孔的情况
            if (heightCells.Count > 0)
            {
                isResetCam = true;
                List<GridPosition> cellPosList = new List<GridPosition>();
                for (int i = 0; i < heightCells.Count; i++)
                {
                    List<MTJSONObject> item = heightCells[i].list;
                    cellPosList.Add(new GridPosition(item[1].i, item[0].i));

                    UpdateMaxMinY(item[1].i + LevelController.Current.gridMask.transform.position.y);
                }
                TutorMaskHelper tutorMaskHelper = _curTutoBtn.MaskLayer.GetComponent<TutorMaskHelper>();
                tutorMaskHelper.CreateMaskHoles(cellPosList);
            }

            //处理引导玩家使用特定元素的遮罩
            int isMask = _tutoJson[KeytutoConfEnum.isMask.ToString()].i;
            // Mask type 3 cuts a hole over every current grid cell whose element type is named in
            // gameObjNames; the set drops positions found twice. Enum.Parse throws for a name that
            // is not an ElementType member.
            if (isMask == 3)
            {
                List<MTJSONObject> gameObjNames = _tutoJson[KeytutoConfEnum.gameObjNames.ToString()].list;
                HashSet<GridPosition> cellPosSet = new HashSet<GridPosition>();
                for (int i = 0; i < gameObjNames.Count; i++)
                {
                    string objName = gameObjNames[i].s;
                    ElementType eleType =
                        (ElementType) Enum.Parse(typeof(ElementType), objName);
                    List<CellModel> cells = LevelController.Current.GetCurGridCells(eleType);
                    for (int j = 0; j < cells.Count; j++)
                    {
                        cellPosSet.Add(cells[j].pos);
                    }
                }

                isResetCam = true;
                List<GridPosition> cellPosList = new List<GridPosition>(cellPosSet);
                TutorMaskHelper tutorMaskHelper = _curTutoBtn.MaskLayer.GetComponent<TutorMaskHelper>();
                tutorMaskHelper.CreateMaskHoles(cellPosList);
            }
        }
        else
        {
            // Names with no entry in the TutorObj are skipped; each found object is lifted by its
            // own coroutine after _showDelay.
            List<MTJSONObject> gameObjNames = _tutoJson[KeytutoConfEnum.gameObjNames.ToString()].list;
            for (int i = 0; i < gameObjNames.Count; i++)
            {
                string objName = gameObjNames[i].s;

                GameObject go;
                if (_tutoObj.tutorDict.TryGetValue(objName, out go))
                {
                    isResetCam = true;
                    StartCoroutine(IShowTutoLayer(go, _showDelay));
                }
            }
        }

        StartCoroutine(setBottomPanel(_showDelay));

        // The camera is reset only when something was highlighted or lifted.
        if (isResetCam)
        {
            ResetCam();
        }

        // For the swap type, IsShowTutor set in Init is cleared once the cells are set up, so it
        // is held only during the delays; button and show types keep it until TutoDone.
        if (_tutoType == SWAP_TYPE && LevelController.Current.IsShowTutor)
        {
            LevelController.Current.IsShowTutor = false;
        }
    }

    private IEnumerator setBottomPanel(float delay)
    {
        yield return new WaitForSeconds(delay);
        _curTutoBtn.SetBottomPanelPos(_intro_pos, _intro_offset);
        _curTutoBtn.SetContinueVis(_isContinueVis != 0);
        _curTutoBtn.SetContinuePos(_continuePos);
    }

    private void ResetCam()
    {
        TutorManager.Instance.ResetCam();
    }

    /// <summary>
    /// 显示需要引导到的图标随后恢复图标
    /// </summary>
    /// <param name="activeObject">需要恢复的obj</param>
    /// <returns></returns>
    private IEnumerator IShowTutoLayer(GameObject activeObject, float delay, bool setArr = true)
    {
        yield return new WaitForSeconds(delay);
        UpdateMaxMinY(activeObject.transform.position.y);
        // Each object may be lifted only once per step, since Dictionary.Add throws
        // ArgumentException for a key already present.
        _originParentDict.Add(activeObject, activeObject.transform.parent.gameObject);
        _originLocalPosDict.Add(activeObject, activeObject.transform.localPosition);
        // Passing true keeps the world position while moving the object under the active layer;
        // local z is then set to -1 within that layer.
        activeObject.transform.SetParent(_curTutoBtn.ActiveLayer.transform, true);
        if (activeObject.name == "daojupao1")
        {
            //飞行动画的Image中的parent会在gameObject.transform.SetParent后变成不正确的值
            //猜其原因是Image中的parent与gameObject.transform.SetParent中的parent有冲突。
            //所以手动改变回去
            Transform image = activeObject.transform.Find("Image");
            if (image != null)
            {
                image.SetParent(_originParentDict[activeObject].transform);
            }
        }

        Vector3 curPos = activeObject.transform.localPosition;
        activeObject.transform.localPosition = new Vector3(curPos.x, curPos.y, -1);

        Vector3 actPos = activeObject.transform.position;
        Vector3 oldArrowPos = _curTutoBtn.Arrow.transform.position;
        if (setArr == true)
        {
            // The arrow takes the object's world x and y but keeps its own z.
            _curTutoBtn.Arrow.transform.position = new Vector3(actPos.x, actPos.y, oldArrowPos.z);

            //对于UI目标：arrow位置处理
            if ((object) activeObject.transform is RectTransform)
            {
                RectTransform rt = (RectTransform) (object) activeObject.transform;
                float pixelsPerUnit =
                    Camera.main.GetComponent<QuabeRex.CameraAdapter>().pixelsPerUnit;

                // A UI target's position is its pivot, so the arrow is shifted to the rect's
                // centre by (0.5 - pivot) times size converted to world units; pivot (0, 0.5),
                // width 200 and 100 pixels per unit move it +1 on x.
                if (rt.pivot.x != 0.5f || rt.pivot.y != 0.5f)
                {
                    float disX = 0.5f - rt.pivot.x;
                    float disY = 0.5f - rt.pivot.y;

                    _curTutoBtn.Arrow.transform.position +=
                        new Vector3(rt.sizeDelta.x / pixelsPerUnit * disX, rt.sizeDelta.y / pixelsPerUnit * disY, 0);
                }
            }
        }

        _curTutoBtn.SetArrowDir(_arrow_dir, _arrow_type);
    }

    /// <summary>
    /// Returns the step's tutoType after undoing the step. Because destroying the GameObject stops
    /// this component's coroutines, any delayed setup that has not yet run will not run.
    /// </summary>
    public int TutoDone()
    {
        Tracker.Instance.TrackTutor(_tutoId, 1);
        GameManager.Instance.EvtelorHelper.TutorEnd(_tutoId);

        if (_tutoIndex > 0)
        { //现在给玩家mark一个标记，表明这个玩家关闭了哪些引导，需要显示哪些引导
            GameManager.Instance.User.SetTutorPassed(_tutoIndex);
        }

        Dictionary<GameObject, GameObject>.Enumerator keyValuePairs = _originParentDict.GetEnumerator();
        while (keyValuePairs.MoveNext())
        {
            GameObject original = keyValuePairs.Current.Key;
            // A destroyed lifted object compares equal to null under Unity's overloaded equality
            // and is skipped.
            if (original == null)
            {
                continue;
            }
            
            Vector3 originalLocalPos = _originLocalPosDict[original];
            GameObject gameObject = keyValuePairs.Current.Value;
            if (gameObject != null)
            {
                // The parent is restored first and the saved local position applied after, so the
                // object returns to its old spot in its old parent.
                original.transform.SetParent(gameObject.transform, true);
                original.transform.localPosition = originalLocalPos;
                if (_tutoType == SWAP_TYPE)
                {
                    original.SetSortingLayer("Default");
                    original.SetSortingOrder(0);
                }
            }
            else
            {
                //如果原位置已经没有父物体了，只能删除掉它
                Destroy(original);
            }
        }

        _curTutoBtn.Arrow.SetActive(false);
        _curTutoBtn.ShowCenterPanel(false);
        _curTutoBtn.SetBottomPanelPos();

        _maskLayer.SetActive(false);

        // A positive nextIndex advances the user's, the manager's and the level's stored tutorial
        // index together; 0 or less leaves them unchanged.
        int nextIndex = _tutoJson[KeytutoConfEnum.nextIndex.ToString()].i;
        if (nextIndex > 0)
        {
            GameManager.Instance.User.TutorIndex = nextIndex;
            TutorManager.CurrentSceneTutor = nextIndex;
            LevelController._inLvTutorIndex = nextIndex;
        }

        // A positive actNext id asks TutorManager to start that step after delayActive seconds.
        int actNextId = _tutoJson[KeytutoConfEnum.actNext.ToString()].i;
        if (actNextId > 0)
        {
            float delay = _tutoJson[KeytutoConfEnum.delayActive.ToString()].f;
            TutorManager.Instance.ActiveNext(actNextId, delay);
        }

        if (LevelController.Current != null && _tutoType == SWAP_TYPE)
        {
            LevelController.Current.BlockBackBtn(1.5f);
        }

        // Button and show types clear IsShowTutor here; the swap type clears it in IAddTutoObject.
        if (_tutoType == BTN_TYPE || _tutoType == SHOW_TYPE)
        {
            if (LevelController.Current != null)
            {
                LevelController.Current.IsShowTutor = false;
            }
        }
        
        // Balances the increment in Init.
        if (LevelController.Current != null)
        {
            LevelController.Current.TutorReferenceCount--;
        }
        
        Destroy(this.gameObject);
        return _tutoType;
    }
}
