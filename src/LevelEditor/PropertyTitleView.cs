/*
 * Row holding only a title; SetView replaces its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    public class PropertyTitleView : MonoBehaviour
    {
        public Text title;

        public void SetView(string text) { title.text = text; }
    }
}
