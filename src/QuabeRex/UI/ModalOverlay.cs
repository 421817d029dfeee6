using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuabeRex.UI
{
    /// <summary>A full-size image that takes the clicks under a dialog and passes them to clickHandler.</summary>
    public class ModalOverlay : Image, IPointerClickHandler
    {
        public Action clickHandler;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (clickHandler != null)
            {
                clickHandler();
            }
        }
    }
}
