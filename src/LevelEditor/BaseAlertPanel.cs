using System;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// A message with up to four answer buttons; the chosen option is passed to the callback. A
    /// message with no buttons hides itself after a moment. A new message replaces the shown one.
    /// </summary>
    public class BaseAlertPanel : MonoBehaviour
    {
        public enum AlertType { None = 0, Ok = 1, YesNo = 6, YesNoCancel = 14 }

        protected const int OK = 1, YES = 2, NO = 4, CANCEL = 8, ERROR = 32;
        private const float AUTO_HIDE_TIME = 1.5f;

        public GameObject panel;
        public Text textMessage;
        public Button buttonOK;
        public Button buttonYes;
        public Button buttonNo;
        public Button buttonCancel;

        private Action<int> _callback;
        private int _escapeOption;

        protected virtual void Awake()
        {
            buttonOK.onClick.AddListener(() => OnOption(OK));
            buttonYes.onClick.AddListener(() => OnOption(YES));
            buttonNo.onClick.AddListener(() => OnOption(NO));
            buttonCancel.onClick.AddListener(() => OnOption(CANCEL));
            panel.SetActive(false);
        }

        /// <summary>
        /// style is the option Escape answers with, or an info/error look for a message without
        /// that option.
        /// </summary>
        protected void DoShow(string message, int options, Action<int> callback, int style)
        {
            CancelInvoke("Hide");
            _callback = callback;
            _escapeOption = (options & style & (OK | YES | NO | CANCEL)) != 0 ? style : (options & NO) != 0 ? NO : options & (OK | CANCEL);
            textMessage.text = message;
            textMessage.color = style == ERROR ? Color.red : Color.black;
            buttonOK.gameObject.SetActive((options & OK) != 0);
            buttonYes.gameObject.SetActive((options & YES) != 0);
            buttonNo.gameObject.SetActive((options & NO) != 0);
            buttonCancel.gameObject.SetActive((options & CANCEL) != 0);
            panel.SetActive(true);
            if (options == 0) Invoke("Hide", AUTO_HIDE_TIME);
        }

        public void Hide()
        {
            CancelInvoke("Hide");
            _callback = null;
            panel.SetActive(false);
        }

        private void Update()
        {
            if (panel.activeSelf && _escapeOption != 0 && Input.GetKeyDown(KeyCode.Escape)) OnOption(_escapeOption);
        }

        private void OnOption(int option)
        {
            var callback = _callback;
            Hide();
            if (callback != null) callback(option);
        }
    }
}
