/*
 * Both overloads end in the first one, which swaps in a fresh change event before setting the
 * value, so filling the dropdown never calls an earlier listener or the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// A titled dropdown, listing the given options or the numbers min..max.
    /// </summary>
    public class PropertyDropdownView : MonoBehaviour
    {
        public Text title;
        public Dropdown dropdown;

        public void SetView(string title, IList<string> options, int value = 0, Dropdown.DropdownEvent onValueUpdate = null)
        {
            this.title.text = title;
            dropdown.onValueChanged = new Dropdown.DropdownEvent();
            dropdown.ClearOptions();
            dropdown.AddOptions(new List<string>(options));
            // value is an option index, clamped at 0; in the range overload min 3, max 5 and value
            // 1 select "4".
            dropdown.value = Mathf.Max(0, value);
            if (onValueUpdate != null) dropdown.onValueChanged = onValueUpdate;
        }

        public void SetView(string title, int min, int max, int value, Dropdown.DropdownEvent onValueUpdate = null)
        {
            var options = new List<string>();
            for (int i = min; i <= max; i++) options.Add(i.ToString());
            SetView(title, options, value, onValueUpdate);
        }
    }
}
