/*
 * Titled toggle row. The change event is replaced before isOn is set and the new one attached
 * after, so setting the initial state calls no listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public class PropertyToggleView : MonoBehaviour
    {
        public Text title;
        public Toggle toggle;

        public void SetView(string title, bool isOn, Toggle.ToggleEvent onValueUpdate = null)
        {
            this.title.text = title;
            toggle.onValueChanged = new Toggle.ToggleEvent();
            toggle.isOn = isOn;
            if (onValueUpdate != null) toggle.onValueChanged = onValueUpdate;
        }
    }
}
