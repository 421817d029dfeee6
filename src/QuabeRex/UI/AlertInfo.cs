using System;

namespace QuabeRex
{
    /// <summary>What an alert shows and what its buttons (and the back key) do.</summary>
    public class AlertInfo
    {
        public string content;
        public Action onEnsure;
        public Action onCancel;
        public Action onClose;
        public Action escapeEvent;
    }
}
