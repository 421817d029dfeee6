using UnityEngine;

namespace LevelEditor
{
    /// <summary>
    /// Makes the rows of the operation details panel (title, input, dropdown, toggle, button)
    /// from the row prefabs set in the scene.
    /// </summary>
    public class PropertyViewManager : MonoBehaviour
    {
        private static PropertyViewManager _current;
        public static PropertyViewManager Current { get { return _current; } }

        public PropertyTitleView titleViewPrefab;
        public PropertyInputView inputViewPrefab;
        public PropertyDropdownView dropdownViewPrefab;
        public PropertyToggleView toggleViewPrefab;
        public PropertyButtonView buttonViewPrefab;

        private void Awake()
        {
            _current = this;
        }

        private void OnDestroy()
        {
            _current = null;
        }

        public PropertyTitleView CreatePropertyTitleView(string title)
        {
            var view = Instantiate(titleViewPrefab);
            view.SetView(title);
            return view;
        }

        /// <summary>
        /// A width of 0 or more sets the row's width.
        /// </summary>
        public PropertyInputView CreateInputView(float width = -1f)
        {
            var view = Instantiate(inputViewPrefab);
            if (width >= 0)
            {
                var rt = (RectTransform)view.transform;
                rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            }
            return view;
        }

        public PropertyDropdownView CreateDropdownView() { return Instantiate(dropdownViewPrefab); }

        public PropertyToggleView CreateToggleView() { return Instantiate(toggleViewPrefab); }

        public PropertyButtonView CreateButtonView() { return Instantiate(buttonViewPrefab); }
    }
}
