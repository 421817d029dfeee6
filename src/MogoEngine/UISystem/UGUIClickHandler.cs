/*
 * Forwards each UGUI pointer click on this object to onPointerClick with the object and the event
 * data; nothing happens while no handler is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MogoEngine.UISystem
{
    /// <summary>Passes the clicks on its object to onPointerClick.</summary>
    public class UGUIClickHandler : MonoBehaviour, IPointerClickHandler
    {
        public Action<GameObject, PointerEventData> onPointerClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onPointerClick != null)
            {
                onPointerClick(gameObject, eventData);
            }
        }
    }
}
