/*
 * Renders one start-prop slot: icon, count or add marker, lock and selection overlays, and a free
 * badge. SetModel is the entry point and applies a StartPropModel through the private setters.
 * Clicks are forwarded to the one registered handler, with this slot as the argument.
 */
using UnityEngine;
using UnityEngine.UI;

public class Prop : MonoBehaviour
{
    [SerializeField]
    private Text numLabel;
    [SerializeField]
    private Transform numTF;
    [SerializeField]
    private Transform lockedTF;
    [SerializeField]
    private Transform addTF;
    [SerializeField]
    private Transform selectedTF;
    [SerializeField]
    private Image itemRender;
    [SerializeField]
    private GameObject free;

    [HideInInspector]
    public StartPropType propType;
    private System.Action<Prop> touchHander;

    private void SetNum(int num, bool canShow)
    {
        if (canShow)
        {
            // A zero or negative count shows the add marker instead of a number.
            if (num <= 0)
            {
                addTF.gameObject.SetActive(true);
                numTF.gameObject.SetActive(false);
            }
            else
            {
                numTF.gameObject.SetActive(true);
                addTF.gameObject.SetActive(false);

                numLabel.text = num + string.Empty;
            }
        }
        else
        {
            addTF.gameObject.SetActive(false);
            numTF.gameObject.SetActive(false);
        }
    }

    private void SetLocked(bool islocked)
    {
        lockedTF.gameObject.SetActive(islocked);

        if (islocked)
        {
            itemRender.color = Color.grey;
        }
        else
        {
            itemRender.color = Color.white;
        }
    }

    private void SetSelected(bool selected)
    {
        selectedTF.gameObject.SetActive(selected);
    }

    private void SetType(StartPropType type)
    {
        // The sprite is only reloaded on a type change whose sprite name differs. A first model
        // whose type equals propType's current value keeps the existing sprite.
        if (propType != type)
        {
            propType = type;

            if (itemRender.sprite == null ||
               itemRender.sprite.name != type.ToString())
            {
                itemRender.sprite = AssetUtility.CreateStartPropImage(type);
            }
        }

        //免费道具
        if (free)
        {
            // Re-evaluated against LevelFailAdMgr.freeStartProp on every call, even when the type
            // is unchanged.
            free.SetActive(propType == LevelFailAdMgr.freeStartProp);
        }
    }

    public void SetModel(StartPropModel model)
    {
        SetType(model.type);
        // The count and the add marker are both hidden while the prop is locked or already in use.
        SetNum(model.num, !model.locked && !model.isUsed);
        SetLocked(model.locked);
        SetSelected(model.isUsed);
    }

    public void RegistTouchHander(System.Action<Prop> onTouch)
    {
        // Replaces any earlier handler; only one is kept.
        touchHander = onTouch;
    }

    public void OnClick()
    {
        if (touchHander != null)
            touchHander(this);
    }
}

public struct StartPropModel
{
    public StartPropType type;
    public int num;
    public bool locked;
    public bool isUsed;

    /// <summary>
    /// Starts unlocked and unused; callers set those flags afterwards.
    /// </summary>
    public StartPropModel(StartPropType _type, int _num)
    {
        type = _type;
        num = _num;
        locked = false;
        isUsed = false;
    }
}
