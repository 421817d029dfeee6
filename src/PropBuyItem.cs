/*
 * One priced row in the prop purchase box. UpdatePropPayItem stores the box, the row's config and
 * the comparison config, then fills in the count, icon, discount and price. OnBuy hands the stored
 * config back to the box, and subclasses override these hooks for other payment kinds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 道具购买项
/// </summary>
public class PropBuyItem : MonoBehaviour
{
    public Text numText;
    public GameObject icon;

    // 三个使用到的组件              
    public GameObject discount;
    public Text discountText;
    public GameObject priceIcon;
    public Text priceText;

    // 按钮
    public Button buyBtn;



    // 当前的控制器，当前的PropPayItem
    protected PropBuyBox _propBuyBox;
    protected PropPayItem _item;
    protected PropPayItem _baseItem;



    public virtual void UpdatePropPayItem(PropBuyBox propBuyBox, PropPayItem item, PropPayItem baseItem)
    {
        // Types other than 1 and 2 are logged and skipped before any field is stored, so the row
        // keeps its earlier config and text.
        if (item.type != 1 && item.type != 2)
        {
            Debug.LogError("[StartPropBuyItem] init info = " + item.DebugLog());
            return;
        }

        this._propBuyBox = propBuyBox;
        this._item = item;
        this._baseItem = baseItem;

        // 更新界面
        this.numText.text = string.Format("{0}", this._item.num);
        if (this._item.type == 1)
        {
            this.icon.GetComponent<Image>().sprite = AssetUtility.CreateStartPropImage((StartPropType)_item.id);
        }
        else 
        {
            this.icon.GetComponent<Image>().sprite = AssetUtility.CreateGamePropImage((PropsType)_item.id);
        }

        // Compares with ==, so the row holding the base config hides its discount badge.
        if (this._item == this._baseItem)
        {
            discount.SetActive(false);
        }
        else
        {
            discount.SetActive(true);
            this.discountText.text = this.GetDisCountDes(this._item, this._baseItem);
        }

        this.priceText.text = string.Format("{0}", this._item.price);
    }

    /// <summary>
    /// 开关按钮
    /// </summary>
    /// <param name="active"></param>
    public virtual void SwitchBtn(bool active)
    {
        // The base row has no extra condition; the box's on or off state is applied as given.
        buyBtn.interactable = active;
    }

    public virtual void OnBuy()
    {
        if (this._item == null)
        {
            Debug.LogError("[StartPropBuyItem] OnBuy _item = null");
            return;
        }

        this._propBuyBox.OnBuyItem(this._item);
    }








    /// <summary>
    /// 组合折扣文字
    /// </summary>
    /// <returns></returns>
    protected string GetDisCountDes(PropPayItem item, PropPayItem baseItem)
    {
        // Compares unit prices. Example: base 100 for 1 and item 300 for 4 give 75 per unit, and 1
        // − 75/100 = 0.25, so the text is "-25%". The cast to int drops the fraction toward zero.
        float disCount = (1 - (((float)item.price / (float)item.num) / ((float)baseItem.price / (float)baseItem.num))) * 100;
        return string.Format("-{0}%", (int)disCount);
    }
}
