/*
 * Seed picker for the level open in the editor. Show rebuilds the dropdown from the level model's
 * seed ids and selects the current seed. Edit saves the level and reopens it at the chosen seed,
 * and Delete asks for confirmation before removing one. _seedIds mirrors the dropdown order, so an
 * index picks its id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// Lists the seeds of the open level, opens the chosen one or deletes it (seed 0 stays).
    /// </summary>
    public class LESeedsPanel : MonoBehaviour
    {
        private static LESeedsPanel _current;
        public static LESeedsPanel current { get { return _current; } }

        public GameObject panel;
        public Dropdown dropdownSeed;

        private int[] _seedIds = new int[0];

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
            UpdateSeeds();
            panel.SetActive(true);
        }

        public void Hide()
        {
            panel.SetActive(false);
        }

        public void OnButtonEditClick()
        {
            var levelModel = LevelEditorController.levelModel;
            if (_seedIds.Length == 0) return;
            // The open level is saved before another seed is loaded, so the current seed's edits
            // are written first.
            levelModel.Save();
            LevelEditorController.current.OpenLevel(levelModel.id, _seedIds[dropdownSeed.value]);
            Hide();
        }

        public void OnButtonDeleteClick()
        {
            if (_seedIds.Length == 0) return;
            // The id is read before the dialog opens, so the answer deletes the seed selected at
            // click time even if the dropdown changes meanwhile.
            var seed = _seedIds[dropdownSeed.value];
            LEAlertPanel.current.Show(string.Format("Are you sure you want to delete seed({0}) ?", seed), LEAlertPanel.OPTION_YESNO, (int option) =>
            {
                if (option != LEAlertPanel.OPTION_YES) return;
                var levelModel = LevelEditorController.levelModel;
                if (!levelModel.DeleteSeed(seed))
                {
                    LEAlertPanel.current.Show("The default seed(0) can not be deleted.", LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR);
                    return;
                }
                // After a deletion the level is reopened at the seed the model now reports as
                // current, and the list is rebuilt from the model.
                LevelEditorController.current.OpenLevel(levelModel.id, levelModel.seedId);
                UpdateSeeds();
            }, LEAlertPanel.OPTION_NO);
        }

        private void UpdateSeeds()
        {
            var levelModel = LevelEditorController.levelModel;
            _seedIds = levelModel.GetAllSeedIds();
            var options = new List<string>(_seedIds.Length);
            for (int i = 0; i < _seedIds.Length; i++) options.Add("Seed " + _seedIds[i]);
            dropdownSeed.ClearOptions();
            dropdownSeed.AddOptions(options);
            // A current seed missing from the list gives -1, so the first entry is selected.
            dropdownSeed.value = Mathf.Max(0, System.Array.IndexOf(_seedIds, levelModel.seedId));
        }
    }
}
