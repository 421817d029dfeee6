/*
 * Shows one friend row in the send-message list, with a name, a profile picture and a selection
 * toggle. Any toggle change is passed to the SendMessageBox above it in the hierarchy. The picture
 * reloads when the Picture model property changes.
 */
using UnityEngine;
using QuabeRex.Utils;
using QuabeRex;

public class FriendItem : MonoBehaviour
{
    public UnityEngine.UI.Toggle selectView;
    public MessageItemView[] messageItemViews;
    public HeadShot image;
    public UnityEngine.UI.Text fullName;


    SendMessageBox _box;
    FacebookFriend _info;
    SendMessageBox _sendMsgBox;


    public void SetSelected(bool selected)
    {
        selectView.isOn = selected;
    }

    public bool IsSelected
    {
        get { return selectView.isOn; }
    }

    public FacebookFriend SendMessageItemInfo
    {
        get
        {
            return _info;
        }
    }

    public void UpdateMessageItemInfo(SendMessageBox box, FacebookFriend info)
    {
        _box = box;
        _info = info;
        UserModel user = GameManager.Instance.User;
        this.fullName.text = info.name;

        // The picture is looked up by friend id through the user model.
        image.UpdateHeadImage(user.GetPicture(_info.id));
    }

    public void OnSelectChanged()
    {
        // Flipping the toggle fires onValueChanged, which in turn notifies the parent box.
        SetSelected(!IsSelected);
    }

    public void OnPictureChanged(object changeValue)
    {
        // Ignored while hidden, or before UpdateMessageItemInfo has supplied a friend.
        if (gameObject.activeSelf)
        {
            if (_info != null)
            {
                image.UpdateHeadImage(GameManager.Instance.User.GetPicture(_info.id));
            }
        }
    }


    protected void Awake()
    {
        QuabeRex.ModelBinder.BindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
        this.selectView.onValueChanged.AddListener(onValueChanged);
    }

    private void onValueChanged(bool select)
    {
        // The parent box is found once and cached. Unity's bool check also treats a destroyed box
        // as missing, so the lookup is repeated then.
        if (!_sendMsgBox)
        {
            _sendMsgBox = GetComponentInParent<SendMessageBox>();
        }
        if (_sendMsgBox)
        {
            _sendMsgBox.OnItemSelectedChanged(this);
        }
    }

    protected void OnDestroy()
    {
        QuabeRex.ModelBinder.UnbindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

}
