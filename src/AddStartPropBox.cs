using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// Offered when an event level opens (LevelController.NeedShowAddStartProp): the player may add
/// owned start props now. Chosen props are spent and fly onto the board; the round then starts.
/// A prop not owned opens the prop shop.
/// </summary>
public class AddStartPropBox : PopupPanel
{
    [SerializeField] private StartPropType[] _types = { StartPropType.Stripe, StartPropType.Square, StartPropType.ColorBomb };
    [SerializeField] private Toggle[] _toggles = new Toggle[0];
    [SerializeField] private Text[] _nums = new Text[0];
    [SerializeField] private Text _descText;

    private UserModel user
    {
        get { return Singleton<GameManager>.Instance.User; }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("addStartProp.desc");
        UpdateView();
    }

    private void UpdateView()
    {
        for (int i = 0; i < _types.Length && i < _toggles.Length; i++)
        {
            int num = user.GetStartProp(_types[i]);
            if (i < _nums.Length) _nums[i].text = num.ToString();
            if (num <= 0) _toggles[i].isOn = false;
        }
    }

    /// <summary>A tap on a prop the player has none of opens the shop for it.</summary>
    public void OnClickProp(int index)
    {
        if (user.GetStartProp(_types[index]) > 0) return;
        _toggles[index].isOn = false;
        PopupPanelManager.Current.ShowPropBuyBox(new PropBuyInfo((int)_types[index], 1, typeof(AddStartPropBox)), PopupPanelWayType.SLIDE_UP);
    }

    public void OnOK()
    {
        GameManager game = Singleton<GameManager>.Instance;
        Dictionary<StartPropType, int> props = new Dictionary<StartPropType, int>();
        for (int i = 0; i < _types.Length && i < _toggles.Length; i++)
        {
            if (_toggles[i].isOn && user.GetStartProp(_types[i]) > 0)
            {
                props[_types[i]] = 1;
                game.AddSelectedStatrProp(_types[i]);
            }
        }
        PopupPanelManager.Current.HideGeneralBox(this, PopupPanelWayType.SLIDE_DOWN, PopupPanelCloseType.OK);
        if (props.Count == 0)
        {
            LevelController.Current.RoundStart();
            return;
        }
        game.UseSelectedStartProp();
        LevelController.Current.FlyStartProps(transform.position, props);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideGeneralBox(this, PopupPanelWayType.SLIDE_DOWN, PopupPanelCloseType.Close);
        if (LevelController.Current != null) LevelController.Current.RoundStart();
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape()) return false;
        OnClose();
        return true;
    }
}
