/*
 * Titled button row; SetView replaces the click event, so each call drops earlier listeners and
 * keeps only the given action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public class PropertyButtonView : MonoBehaviour
    {
        public Text title;
        public Button button;

        public void SetView(string title, Action action)
        {
            this.title.text = title;
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => action());
        }
    }
}
