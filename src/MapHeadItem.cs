/*
 * Shows one player's head picture on the map, with a direction marker and a badge for that
 * player's current friend action. It redraws them when the shared model reports a picture or
 * friend-action change. UpdateId must run first: it stores the id and direction that the other
 * methods read. Until then the empty id makes the change handlers and OnClick return early. Start
 * binds both handlers and OnDestroy unbinds them with the same keys.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using QuabeRex;

/// <summary>
/// Map head item.
/// </summary>
public class MapHeadItem : MonoBehaviour
{
	public HeadShot image;
	public GameObject[] dirTypes;					// 朝向信息

	public HeadFriendActionTypeView[] actionViews;	// 相应动作类型

	private MapHeadDirType _dir;	// 朝向信息

	private MessageInfo _currInfo;

	// 玩家id
	private string _id = string.Empty;
	public void UpdateId(string id, MapHeadDirType dir)
	{
		_id = id;
		_dir = dir;

		// The direction's integer value picks which dirTypes entry is shown, so the array must
		// follow MapHeadDirType's order; every other entry is hidden.
		int dirIndex = (int)_dir;

		image.UpdateHeadImage (GameManager.Instance.User.GetPicture(_id));

		for (int i = 0; i < dirTypes.Length; i++)
		{
			dirTypes [i].SetActive (dirIndex == i);
		}

		UpdateMessageInfo ();
	}

	public Vector3 GetPosition(Vector3 pos)
	{
		// The rect size is divided by this to get a world offset: a 100-unit-high rect facing Up
		// raises y by 0.5. Any other direction returns pos unchanged.
		float space = 200.0f;
		Vector3 currPos = pos;

		Rect rect = (transform as RectTransform).rect;

		if (_dir == MapHeadDirType.Up) 
		{
			currPos.y += rect.height / space;
		}
		else if (_dir == MapHeadDirType.Left)
		{
			currPos.x += rect.width / space;
		}
		else if (_dir == MapHeadDirType.Right)
		{
			currPos.x -= rect.width / space;
		}

		return currPos;
	}

	public void SetPosition(Vector3 pos)
	{
		transform.position = GetPosition(pos);
	}

	public void OnPictureChanged(object changeValue)
	{
		if (!gameObject.activeSelf || _id.Length == 0)
		{
			return;
		}

		// The change value is cast to a string id, and only a match with this item's id redraws
		// the image.
		string id = (string)changeValue;

		if (id == _id)
		{
			// 更新头像照片
			image.UpdateHeadImage(GameManager.Instance.User.GetPicture(_id));
		}
	}

	public void OnFriendsActionUpdateChanged(object changeValue)
	{
		if (!gameObject.activeSelf || _id.Length == 0)
		{
			return;
		}

		UpdateMessageInfo ();
	}

	public void OnClick()
	{
		if (_id.Length == 0)
		{
			return;
		}

		// 触发好友请求
		GameManager.Instance.User.ClickHead(_id, _currInfo, "MapHeadItem", true);
	}

	void Start () 
	{
		ModelBinder.BindProp (ModelPropKey.FriendsAction.ToString (), OnFriendsActionUpdateChanged);
		ModelBinder.BindProp (ModelPropKey.Picture.ToString (), OnPictureChanged);
	}

	void OnDestroy()
	{
		ModelBinder.UnbindProp (ModelPropKey.FriendsAction.ToString (), OnFriendsActionUpdateChanged);
		ModelBinder.UnbindProp (ModelPropKey.Picture.ToString (), OnPictureChanged);
	}

	private void UpdateMessageInfo()
	{
		// A null message hides every action view; otherwise only views whose type equals the
		// message's actionType stay active.
		_currInfo = GameManager.Instance.User.GetFriendMessage (_id);

		for (int i = 0; i < actionViews.Length; i++)
		{
			HeadFriendActionTypeView headFriendType = actionViews [i];

			headFriendType.view.SetActive (_currInfo == null ? false : headFriendType.type == _currInfo.actionType);
		}
	}
}

[System.Serializable]
public class MessageItemView
{
	public FriendActionType type;

	public GameObject view;
}
