/*
 * A row that, when given data, stores its MessageInfo and shows the sender's name, falling back to
 * the raw id, and head picture. A Picture change reloads the picture only when the changed value
 * equals this row's id. The button passes the info to the user's ClickHead with the "message"
 * source.
 */
using MogoEngine.UISystem;
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of the friends' message list: who sent it, their picture, and the button that accepts the
/// gift (or sends one back).
/// </summary>
public class MessageItem : ItemRender
{
    public Image headImage;
    public Text nameText;
    public Button actionButton;
    private MessageInfo _info;

    public override void Awake()
    {
        actionButton.onClick.AddListener(OnAction);
        // Bound in Awake and unbound in OnDestroy, so a destroyed row gets no more picture
        // updates.
        ModelBinder.BindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

    void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

    protected override void OnSetData(object data)
    {
        _info = data as MessageInfo;
        // Data that is not a MessageInfo clears _info, which makes the button and picture updates
        // do nothing while the old texts stay.
        if (_info == null)
            return;
        string name = FacebookHelper.Instance.GetNameById(_info.id);
        nameText.text = string.IsNullOrEmpty(name) ? _info.id : name;
        headImage.sprite = GameManager.Instance.User.GetHeadPicture(_info.id);
    }

    public void OnPictureChanged(object changeValue)
    {
        if (_info != null && (string)changeValue == _info.id)
            headImage.sprite = GameManager.Instance.User.GetHeadPicture(_info.id);
    }

    private void OnAction()
    {
        if (_info != null)
            GameManager.Instance.User.ClickHead(_info.id, _info, "message", false);
    }
}
