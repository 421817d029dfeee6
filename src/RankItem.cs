/*
 * One leaderboard row. UpdateRankItemInfo fills in the rank badge, name, score, head picture and
 * friend-action marker. Picture and friend-action changes refresh the row only while it is active
 * and holds data.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class RankItem : MonoBehaviour
{
    public GameObject[] indexBgs;
    public Text indexText;
    public Text fullName;
    public Text score;
    public HeadShot image;

    public HeadFriendActionTypeView[] actionViews;

    private RankItemInfo _item;
    private int _index;

    private MessageInfo _currInfo;

    private void Start()
    {
        // Binding happens in Start, so a clone filled in the frame it is created starts receiving
        // change events a frame later.
        ModelBinder.BindProp(ModelPropKey.FriendsAction.ToString(), OnFriendsActionChanged);
        ModelBinder.BindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

    private void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.FriendsAction.ToString(), OnFriendsActionChanged);
        ModelBinder.UnbindProp(ModelPropKey.Picture.ToString(), OnPictureChanged);
    }

    private void UpdateMessageInfo()
    {
        _currInfo = GameManager.Instance.User.GetFriendMessage(_item.id);
        for (int i = 0; i < actionViews.Length; i++)
        {
            HeadFriendActionTypeView actionView = actionViews[i];
            // Only the views whose type matches the message's action type are shown, and a null
            // message hides them all.
            actionView.view.SetActive(_currInfo != null && actionView.type == _currInfo.actionType);
        }
    }

    public void UpdateRankItemInfo(int index, RankItemInfo item)
    {
        _index = index;
        _item = item;
        for (int i = 0; i < indexBgs.Length; i++)
        {
            // The first three backgrounds are exclusive badges for ranks 1 to 3. From index 3 on,
            // background i shows for any rank of at least i+1. With four backgrounds, rank 5
            // lights only background 3, and rank 2 lights only background 1.
            if (i < 3)
            {
                indexBgs[i].SetActive(_index == i + 1);
            }
            else
            {
                indexBgs[i].SetActive(_index >= i + 1);
            }
        }

        indexText.text = string.Format("{0}", _index);
        score.text = string.Format("{0}", _item.score);
        fullName.text = _item.name;
        image.UpdateHeadImage(GameManager.Instance.User.GetPicture(_item.id));
        UpdateMessageInfo();
    }

    public void OnPictureChanged(object changeValue)
    {
        if (!gameObject.activeSelf || _item == null)
        {
            return;
        }
        // changeValue is a friend id, and rows for other friends ignore it.
        string id = (string)changeValue;
        if (id == _item.id)
        {
            image.UpdateHeadImage(GameManager.Instance.User.GetPicture(_item.id));
        }
    }

    public void OnFriendsActionChanged(object changeValue)
    {
        if (!gameObject.activeSelf || _item == null)
        {
            return;
        }
        UpdateMessageInfo();
    }

    public void OnClick()
    {
        if (_item == null)
        {
            return;
        }
        // Passes the cached message, which may be null when the friend has none.
        GameManager.Instance.User.ClickHead(_item.id, _currInfo, "RankItem");
    }
}
