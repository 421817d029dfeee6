/*
 * Modal prompt for a push target. Show fills the fields and stores the callback, and either button
 * closes the panel through Close, which answers the stored callback at most once, with the parsed
 * numbers or with 0, 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// Asks which version and level id a level is pushed to; both start at the current ones.
    /// Cancelling answers 0, 0.
    /// </summary>
    public class LEPushPanel : MonoBehaviour
    {
        private static LEPushPanel _current;
        public static LEPushPanel current { get { return _current; } }

        public GameObject panel;
        public InputField inputVersion;
        public InputField inputLevel;

        private Action<int, int> _callback;

        private void Awake()
        {
            _current = this;
            panel.SetActive(false);
        }

        private void OnDestroy()
        {
            _current = null;
        }

        public void Show(int level, Action<int, int> callback)
        {
            inputVersion.text = LevelEditorController.model.version.ToString();
            inputLevel.text = level.ToString();
            _callback = callback;
            panel.SetActive(true);
        }

        public void OnButtonPushClick()
        {
            int version, level;
            // A field that does not parse leaves 0, so an unreadable entry answers the same as
            // Cancel.
            int.TryParse(inputVersion.text, out version);
            int.TryParse(inputLevel.text, out level);
            Close(version, level);
        }

        public void OnButtonCancelClick()
        {
            Close(0, 0);
        }

        private void Close(int version, int level)
        {
            // The callback is taken and cleared before it runs, so a second click cannot answer
            // twice, and a callback that reopens the panel keeps its new callback.
            var callback = _callback;
            _callback = null;
            panel.SetActive(false);
            if (callback != null) callback(version, level);
        }
    }
}
