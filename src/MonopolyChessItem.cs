/*
 * Displays one board cell of the Monopoly-style minigame: its background highlight, icon scale,
 * sprite or Spine idle animation, and a count. SetIcon must run first, because SetNum and
 * PlayStillAnim act on the chess type it stores.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
public class MonopolyChessItem : MonoBehaviour {

    public GameObject defaultBk;
    public GameObject lightBk;
    public Image icon;
    public Text numText;
    public SkeletonGraphic anim;

    private MonopolyDataModel.ChessType _chessType;

    /// <summary>
    /// Toggles the two backgrounds opposite each other; either may be unassigned and is then
    /// skipped.
    /// </summary>
    public void SetLight(bool isActive)
    {
        if (null != defaultBk)
        {
            defaultBk.SetActive(!isActive);
        }
        if (null != lightBk)
        {
            lightBk.SetActive(isActive);
        }
    }

    /// <summary>
    /// 设置棋子缩放
    /// </summary>
    /// <param name="scale"></param>
    public void SetIconScale(float scale)
    {
        if (null != icon)
        {
            icon.transform.localScale = Vector3.one * scale;
        }
    }

    /// <summary>
    /// The type argument is unused; the count is filtered by the type stored from SetIcon.
    /// </summary>
    public void UpdateView(MonopolyDataModel.ChessType type , int num)
    {
        SetNum(num);
    }

    public void SetIcon(MonopolyDataModel.ChessType type, Sprite iconSprite)
    {
        _chessType = type;
        // Sprite types only swap the sprite. The two popcorn types hide the icon and loop a Spine
        // idle animation on track 0 instead. SetNativeSize runs for every type, including hidden
        // icons.
        switch (type)
        {
            case MonopolyDataModel.ChessType.go:
                icon.sprite = iconSprite;
                break;
            case MonopolyDataModel.ChessType.material1:
                icon.sprite = iconSprite;
                break;
            case MonopolyDataModel.ChessType.dice:
                icon.sprite = iconSprite;
                break;
            case MonopolyDataModel.ChessType.material2:
                icon.sprite = iconSprite;
                break;
            case MonopolyDataModel.ChessType.gift:
                icon.sprite = iconSprite;
                break;
            case MonopolyDataModel.ChessType.level:
                icon.sprite = iconSprite;
                break;
            case MonopolyDataModel.ChessType.popcornBomb:
                icon.gameObject.SetActive(false);
                anim.AnimationState.SetAnimation(0, "binggan_huxi", true);
                break;
            case MonopolyDataModel.ChessType.popcornBox:
                icon.gameObject.SetActive(false);
                anim.AnimationState.SetAnimation(0, "baomihua_huxi", true);
                break;
            default:
                break;
        }
        icon.SetNativeSize();
    }

    public void SetNum(int num)
    {
        // A count shows only for the two material types and only when non-zero; every other case
        // blanks the text. For example, material1 with 5 shows "5", and gift with 5 shows nothing.
        if (num != 0)
        {
            if (this._chessType == MonopolyDataModel.ChessType.material1 || this._chessType == MonopolyDataModel.ChessType.material2)
            {
                numText.text = num.ToString();
            }
            else{
                numText.text = string.Empty;
            }
        }
        else
        {
            numText.text = string.Empty;
        }
    }

    public void PlayAnim()
    {
    }

    public void PlayStillAnim()
    {
        // Restarts the looping idle animation for the popcorn types; other types have no animation
        // and are left alone.
        switch (_chessType)
        {
            case MonopolyDataModel.ChessType.popcornBomb:
                    anim.AnimationState.SetAnimation(0, "binggan_huxi", true);
                break;
            case MonopolyDataModel.ChessType.popcornBox:
                    anim.AnimationState.SetAnimation(0, "baomihua_huxi", true);
                break;
        }
    }
}
