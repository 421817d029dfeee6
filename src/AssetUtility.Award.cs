using System;
using QuabeRex.Actions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The award icons, numbers and award views.</summary>
public static partial class AssetUtility
{
    public static Sprite GetSystemAwardSprite(int systemId)
    {
        return GetSystemAwardSprite(new SystemAwardItem(systemId, 0));
    }

    public static Sprite GetSystemAwardSprite(SystemAwardItem item)
    {
        switch (item.type)
        {
            case SysteItemType.StartProp:
                return CreateStartPropImage((StartPropType)item.subType);
            case SysteItemType.Prop:
                return CreateGamePropImage((PropsType)item.subType);
            case SysteItemType.Energy:
                return CreateEnergyImage();
            case SysteItemType.Diamond:
                return CreateDiamondImage(0);
            default:
                return CreateImage("Awards/" + item.type + (item.subType != 0 ? "_" + item.subType : ""));
        }
    }

    /// <summary>The scale an award icon is shown at after SetNativeSize: all icons are drawn to one size.</summary>
    public static Vector3 GetAwardIconScale(SystemAwardItem item)
    {
        return Vector3.one;
    }

    /// <summary>Unlimited energy shows its time in the centre ("1h30min"); anything else shows "xN" as its number.</summary>
    public static void SetAwardNum(SystemAwardItem item, Text centerNum, Text num)
    {
        if (item.type == SysteItemType.UnlimitEnergy)
        {
            num.text = string.Empty;
            centerNum.text = item.GetNumDes();
        }
        else
        {
            num.text = "x" + item.num;
            centerNum.text = string.Empty;
        }
    }

    /// <summary>An award view showing the item, put under parent at the given scale.</summary>
    public static AwardItemDisplay CreateAwardItem(SystemAwardItem item, Transform parent, float scale = 1f)
    {
        AwardItemDisplay display = Instantiate<AwardItemDisplay>("Common/AwardItemDisplay");
        display.transform.SetParent(parent, false);
        display.transform.localPosition = Vector3.zero;
        display.UpdateData(item, scale);
        return display;
    }

    public static Sprite CreateActionTypeImage(ActionType type, int subType)
    {
        return CreateImage("Actions/" + type + (subType != 0 ? "_" + subType : ""));
    }

    /// <summary>
    /// The won award icon swells to scale, flies to the target while shrinking, fades out, and then
    /// onDone is called.
    /// </summary>
    public static void PlayGainAwardEffect(Image icon, Transform target, float scale, Action onDone)
    {
        icon.gameObject.RunActions(
            new MTScaleTo(0.2f, scale),
            new MTSpawn(new MTEaseIn(new MTMoveTo(0.5f, target.position, true), 2), new MTScaleTo(0.5f, scale * 0.5f)),
            new MTFadeOut(0.2f),
            new MTCallFunc(() =>
            {
                if (onDone != null)
                {
                    onDone();
                }
            }));
    }
}
