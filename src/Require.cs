/*
 * A single level target icon, used on the win panel, the top bar and the failed panel. Each
 * property setter redraws only its own part: the count sets the label, the completion flags set
 * the tick and cross, and the icon paths choose the sprite. InitView sets the layout for a
 * RequireType and ends by applying completion and the icon. Other methods play the collect,
 * complete and particle effects and mirror the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Actions;

public class Require : MonoBehaviour
{
    public GameObject complete;
    public GameObject uncomplete;

    public Text numLabel;
    public Image numBg;

    public Image itemRender;
    public Image itemRenderBg;

    private int _num;
    public int num
    {
        get { return _num; }
        set
        {
            _num = value;
            UpdateNumView();
        }
    }

    private bool _showNum;
    public bool ShowNum
    {
        get { return _showNum; }
        set { _showNum = value; UpdateNumView(); }
    }

    /// <summary>
    /// Label text is written only while shown, and null label or background references are skipped.
    /// </summary>
    protected void UpdateNumView()
    {
        if (numLabel != null)
        {
            if (ShowNum)
            {
                numLabel.text = _num.ToString();
            }
            numLabel.gameObject.SetActive(ShowNum);
        }

        if (numBg != null)
        {
            numBg.gameObject.SetActive(ShowNum);
        }
    }

    private bool _completed;
    public bool Completed
    {
        get { return _completed; }
        set
        {
            _completed = value;
            UpdateCompleteView();
            UpdateItemView();
        }
    }

    private bool _showCompleted;
    public bool ShowCompleted
    {
        get { return _showCompleted; }
        set
        {
            _showCompleted = value;
            UpdateCompleteView();
        }
    }

    protected void UpdateCompleteView()
    {
        if (complete != null)
        {
            // Both marks stay hidden unless ShowCompleted is set, and then exactly one of them
            // shows.
            complete.SetActive(ShowCompleted && Completed);
        }
        if (uncomplete != null)
        {
            uncomplete.SetActive(ShowCompleted && !Completed);
        }
    }

    private string _uncompletedIconDir = string.Empty;
    public string UncompletedIconDir
    {
        get { return _uncompletedIconDir; }
        set { _uncompletedIconDir = value; UpdateItemView(); }
    }

    private string _completedIconDir = string.Empty;
    public string CompletedIconDir
    {
        get { return _completedIconDir; }
        set { _completedIconDir = value; UpdateItemView(); }
    }

    private string _currIconDir = string.Empty;

    protected void UpdateItemView()
    {     
        // The uncompleted icon wins only when it is set and the target is not completed. With an
        // uncompleted icon set, an incomplete target shows it and a completed one shows the base
        // icon.
        string iconDir = CompletedIconDir;
        if (UncompletedIconDir.Length > 0 && !Completed)
        {
            iconDir = UncompletedIconDir;
        }

        // The sprite is only reloaded when the chosen path differs from the last one loaded.
        if (_currIconDir != iconDir)
        {
            _currIconDir = iconDir;
            itemRender.sprite = AssetUtility.CreateRequireImage(iconDir);
        }
    }
    private TargetCollectEffect _targetCollectEffect =new TargetCollectEffect();
    public void InitView(RequireType type, TargetModel targetModel)
    {
        if (type == RequireType.LevelWin)
        {
            // The count is hidden on the win panel for Weeks levels.
            ShowNum = GameManager.Instance.levelPlaySource != LevelLaunchSource.Weeks;
            ShowCompleted = false;
            num = targetModel.numReq;
            if (targetModel.type == ItemType.Collection)
            {
                itemRender.preserveAspect = true;
            }
        }
        else if (type == RequireType.LevelTopBar)
        {
            // Element targets with subType 111 hide the count and mirror the background with a 180
            // degree Y rotation.
            if (targetModel.type == ItemType.Element && targetModel.subType == 111)
            {
                ShowNum = false;
                itemRenderBg.rectTransform.eulerAngles = new Vector3(0, 180, 0);
            }
            else
            {
                ShowNum = true;
                if (targetModel.type == ItemType.Collection)
                {
                    // Collection targets get a 110 icon and a 220 background shifted down by 44.
                    itemRender.rectTransform.sizeDelta = new Vector2(110, 110);
                    itemRender.rectTransform.anchoredPosition = new Vector2(0, 0);
                    itemRenderBg.rectTransform.sizeDelta = new Vector2(220, 220);
                    itemRenderBg.rectTransform.anchoredPosition = new Vector3(0, -44);
                    itemRender.preserveAspect = true;
                    itemRenderBg.preserveAspect = true;
                }       
            }
            ShowCompleted = false;
            num = targetModel.numReq;
        }
        else if (type == RequireType.LevelFailed)
        {
            ShowCompleted = true;
            ShowNum = false;
            if (targetModel.type == ItemType.Element && targetModel.subType == 111)
            {
                // On the failed panel, subType 111 elements switch to the resource path plus "_f"
                // when incomplete and hide both marks.
                UncompletedIconDir = targetModel.resource + "_f";
                ShowCompleted = false;
            }
            if (targetModel.type == ItemType.Collection)
            {
                // The parent must carry a HorizontalLayoutGroup, and changing its padding and
                // spacing affects every sibling target.
                HorizontalLayoutGroup child = transform.parent.GetComponent<HorizontalLayoutGroup>();
                child.padding.top = 65;
                child.padding.bottom = 65;
                child.spacing = 60;
            }
            // Holds the remaining amount, so 30 required with 22 eliminated gives 8.
            num = targetModel.numReq - targetModel.numElim;
        }
        // Completed is set before CompletedIconDir, so the icon choice runs twice, and the second
        // call with the new resource decides the sprite.
        Completed = targetModel.isComplete;
        CompletedIconDir = targetModel.resource;
        if (itemRender != null)
        {
            _targetCollectEffect.SetView(itemRender.gameObject);
        }
    }

    public void ShowCollectAnim()
    {
        _targetCollectEffect.ShowAnimCollected();
    }

    public void ShowParticleEffect(string name, float destroyDelay)
    {
        GameObject particleEffectObj = AssetUtility.InstantiatePrefab(name);
        // The effect is reparented keeping world position, placed on the icon in world space and
        // destroyed after destroyDelay seconds.
        particleEffectObj.transform.SetParent(EffectController.Current.uiEffectsHolder);
        particleEffectObj.transform.position = itemRender.transform.position;
        Object.Destroy(particleEffectObj, destroyDelay);
    }

    public void ReverseUI()
    {
        // Mirrors the layout by child name: bg is flipped on x, mubiao is left alone and the rest
        // move to fixed x offsets. Every other child must be a RectTransform, since the cast is
        // used directly.
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == "bg")
            {
                child.localScale = new Vector3(-1, 1, 1);
            }
            else if (child.name == "mubiao")
            {
                continue;
            }
            else if (child.name == "Image")
            {
                RectTransform tRect = child as RectTransform;
                tRect.anchoredPosition = new Vector2(-43, tRect.anchoredPosition.y);
            }
            else if (child.name == "geshu")
            {
                RectTransform tRect = child as RectTransform;
                tRect.anchoredPosition = new Vector2(-48, tRect.anchoredPosition.y);
            }
            else
            {
                RectTransform tRect = child as RectTransform;
                tRect.anchoredPosition = new Vector2(-110, tRect.anchoredPosition.y);
            }
        }
    }

    public void ShowCompleteAnim()
    {
        if (complete != null)
        {
            // The tick starts at scale 2, then shrinks to 0.8, swells to 1.2 and settles at 1 over
            // 0.5 s.
            complete.transform.localScale = new Vector3(2, 2, 1);
            complete.RunActions(
                new MTScaleTo(0.2f, 0.8f, 0.8f, 1),
                new MTScaleTo(0.2f, 1.2f, 1.2f, 1),
                new MTScaleTo(0.1f, 1f, 1f, 1)
            );
        }

        // Alongside the tick animation the whole target waits 1 s, shrinks to 0 over 0.3 s and is
        // then deactivated.
        gameObject.RunActions(
            new MTDelayTime(1),
            new MTScaleTo(0.3f, 0.0f),
            new MTCallFunc(delegate()
            {
                gameObject.SetActive(false);
            })
        );
    }
}
