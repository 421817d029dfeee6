/*
 * Input row whose SetView replaces the end-edit event with OnEndEdit, which tidies number text and
 * then passes the final text to the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// A titled text field. A number field keeps its text an integer; the callback runs when
    /// editing ends.
    /// </summary>
    public class PropertyInputView : MonoBehaviour
    {
        public Text title;
        public InputField input;

        private bool _isNumber;
        private Action<string> _onValueUpdate;

        public int numberValue
        {
            get
            {
                int value;
                // Text that does not parse reads as 0.
                int.TryParse(input.text, out value);
                return value;
            }
        }

        public void SetView(string title, string value, bool isNumber, Action<string> onValueUpdate = null)
        {
            this.title.text = title;
            _isNumber = isNumber;
            _onValueUpdate = onValueUpdate;
            input.text = value;
            input.onEndEdit = new InputField.SubmitEvent();
            input.onEndEdit.AddListener(OnEndEdit);
        }

        /// <summary>
        /// Sets the text without normalising it or calling the callback, since those run only when
        /// editing ends.
        /// </summary>
        public void SetInputValue(string value) { input.text = value; }

        public void SetPlaceholderText(string text)
        {
            var placeholder = input.placeholder as Text;
            if (placeholder != null) placeholder.text = text;
        }

        private void OnEndEdit(string value)
        {
            // Writes back the parsed number, so "abc" becomes "0" and the callback receives the
            // rewritten text.
            if (_isNumber) input.text = numberValue.ToString();
            if (_onValueUpdate != null) _onValueUpdate(input.text);
        }
    }
}
