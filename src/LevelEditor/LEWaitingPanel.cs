/*
 * Reference-counted blocking overlay reached through the static current instance. Callers pair
 * each Show with a Hide, and SetProgressNumber writes a count such as "3/10" onto the overlay
 * while it is up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// Blocks the editor while requests run. Shows nest: the panel stays until every Show has had
    /// its Hide.
    /// </summary>
    public class LEWaitingPanel : MonoBehaviour
    {
        private static LEWaitingPanel _current;
        public static LEWaitingPanel current { get { return _current; } }

        public GameObject panel;
        public Text textProgress;

        private int _showCount;

        private void Awake()
        {
            _current = this;
            panel.SetActive(false);
        }

        private void OnDestroy()
        {
            _current = null;
        }

        public void Show()
        {
            // Only the first Show clears the progress text and opens the panel; for example, Show,
            // Show, Hide leaves it open with a count of 1.
            if (_showCount++ == 0)
            {
                textProgress.text = string.Empty;
                panel.SetActive(true);
            }
        }

        public void Hide()
        {
            // Extra Hide calls at a count of 0 are ignored, so the count never goes negative.
            if (_showCount > 0 && --_showCount == 0)
            {
                panel.SetActive(false);
            }
        }

        public void SetProgressNumber(int number, int total)
        {
            textProgress.text = number + "/" + total;
        }
    }
}
