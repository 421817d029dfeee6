using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// One entry of a MenuController; its button reports the click, its image shows the selection.
    /// </summary>
    public class MenuItemView : MonoBehaviour
    {
        public Button button;
        public Image image;

        private void Awake()
        {
            button.onClick.AddListener(() =>
            {
                var menu = GetComponentInParent<MenuController>();
                if (menu != null) menu.OnItemClick(this);
            });
        }

        public void SetSelected(bool selected)
        {
            image.color = selected ? new Color32(0xff, 0xeb, 0x00, 0xff) : new Color32(0xff, 0xff, 0xff, 0xff);
        }
    }
}
