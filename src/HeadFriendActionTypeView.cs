/*
 * Serializable pairing of a friend action type with the GameObject shown for it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class HeadFriendActionTypeView  {
    public FriendActionType type;
    public GameObject view;
}
