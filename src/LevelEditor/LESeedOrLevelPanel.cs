/*
 * Modal prompt with two answers. Show fills the title and both fields and stores the callback, and
 * each button checks its own field through Answer. A valid entry closes the panel and passes
 * OPTION_LEVEL or OPTION_SEED with the number, while Hide closes without answering.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// Asks for a level id or a seed id (for New and Save As) and answers with the chosen kind and
    /// number.
    /// </summary>
    public class LESeedOrLevelPanel : MonoBehaviour
    {
        public const int OPTION_LEVEL = 1;
        public const int OPTION_SEED = 2;

        private static LESeedOrLevelPanel _current;
        public static LESeedOrLevelPanel current { get { return _current; } }

        public GameObject panel;
        public Text textTitle;
        public InputField inputLevel;
        public InputField inputSeed;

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

        public void Show(string title, int level, int seed, Action<int, int> callback)
        {
            textTitle.text = title;
            inputLevel.text = level.ToString();
            inputSeed.text = seed.ToString();
            _callback = callback;
            panel.SetActive(true);
        }

        public void Hide()
        {
            _callback = null;
            panel.SetActive(false);
        }

        public void OnButtonLevelClick()
        {
            // Level ids start at 1, while seed ids may be 0.
            Answer(OPTION_LEVEL, inputLevel.text, 1);
        }

        public void OnButtonSeedClick()
        {
            Answer(OPTION_SEED, inputSeed.text, 0);
        }

        private void Answer(int option, string text, int min)
        {
            int value;
            // Text that is not an integer, or is below min, keeps the panel open with an alert;
            // for the level button both "0" and "abc" fail.
            if (!int.TryParse(text, out value) || value < min)
            {
                LEAlertPanel.current.Show(string.Format("Please enter a number not less than {0}.", min),
                    LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR);
                return;
            }
            // Hide clears the stored callback, so it is copied first, and a callback that opens
            // the panel again keeps its new one.
            var callback = _callback;
            Hide();
            if (callback != null) callback(option, value);
        }
    }
}
