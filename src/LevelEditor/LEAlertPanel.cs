using System;
using UnityEngine;

namespace LevelEditor
{
    /// <summary>
    /// The editor's message box. The options are a mask of OPTION_OK/YES/NO/CANCEL (0: a note that
    /// hides itself); the fourth argument is the option Escape answers with, or POS_INFO/POS_ERROR.
    /// </summary>
    public class LEAlertPanel : BaseAlertPanel
    {
        public const int OPTION_OK = OK;
        public const int OPTION_YES = YES;
        public const int OPTION_NO = NO;
        public const int OPTION_CANCEL = CANCEL;
        public const int OPTION_YESNO = YES | NO;
        public const int OPTION_TYPE_YES_NO = OPTION_YESNO;
        public const int OPTION_YESNOCANCEL = YES | NO | CANCEL;
        public const int POS_INFO = 16;
        public const int POS_ERROR = ERROR;

        private static LEAlertPanel _current;
        public static LEAlertPanel current { get { return _current; } }

        protected override void Awake()
        {
            _current = this;
            base.Awake();
        }

        private void OnDestroy()
        {
            _current = null;
        }

        public void Show(string message, int options = OPTION_OK, Action<int> callback = null, int defaultOption = 0, TextAnchor alignment = TextAnchor.MiddleCenter)
        {
            DoShow(message, options, callback, defaultOption);
        }

        public void Show(string message, AlertType type, Action<int> callback = null)
        {
            DoShow(message, (int)type, callback, 0);
        }
    }
}
