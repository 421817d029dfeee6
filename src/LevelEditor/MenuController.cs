/*
 * Keeps the selection state of a menu. Each item click updates the list of selected items
 * according to selectType, repaints that item and then notifies the listener, which is called even
 * when the selection did not change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditor
{
    /// <summary>
    /// A menu of MenuItemViews: keeps which items are selected as selectType allows and tells the
    /// listener of each click.
    /// </summary>
    public class MenuController : MonoBehaviour
    {
        public MenuControllerSelectType selectType = MenuControllerSelectType.OnlyOne;
        public MenuControllerListener listener;

        private readonly List<MenuItemView> _selected = new List<MenuItemView>();

        public void OnItemClick(MenuItemView item)
        {
            bool wasSelected = _selected.Contains(item);
            switch (selectType)
            {
                case MenuControllerSelectType.OnlyOne:
                case MenuControllerSelectType.MustOne:
                    // In OnlyOne a click on the selected item clears the selection, so with A
                    // selected, clicking A leaves nothing selected; MustOne leaves the selection
                    // as it is.
                    if (wasSelected && selectType == MenuControllerSelectType.MustOne) break;
                    foreach (var other in _selected) other.SetSelected(false);
                    _selected.Clear();
                    if (!wasSelected) _selected.Add(item);
                    break;
                // Multiple toggles only the clicked item.
                case MenuControllerSelectType.Multiple:
                    if (wasSelected) _selected.Remove(item);
                    else _selected.Add(item);
                    break;
            }
            item.SetSelected(_selected.Contains(item));
            if (listener != null) listener.OnMenuItemViewClick(this, item);
        }
    }
}
