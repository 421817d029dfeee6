/*
 * Drives the editor's entry flow. Awake hides both views, and ShowLogin opens the sign-in form. A
 * successful login records the user and moves to the version list, and confirming a version hands
 * it to LevelEditorController. The component registers itself as the static current instance while
 * the object lives, so other editor code reaches it without a reference. Cancelling the version
 * list goes back to the form only while no version has been chosen yet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    /// <summary>
    /// Signs the designer in on the level server, then lets them choose the config version to
    /// edit. Without the server's version list the versions kept locally are offered.
    /// </summary>
    public class LELoginAndVersionSelect : MonoBehaviour
    {
        private static LELoginAndVersionSelect _current;
        public static LELoginAndVersionSelect current { get { return _current; } }

        public GameObject loginView;
        public InputField inputUsername;
        public InputField inputPassword;
        public GameObject versionSelectView;
        public Dropdown dropdownVersion;

        /// <summary>
        /// Versions shown in the dropdown, in the same order, so a dropdown index picks the
        /// matching entry here. It stays empty until the first ShowVersionSelect completes.
        /// </summary>
        private int[] _versions = new int[0];

        private void Awake()
        {
            _current = this;
            loginView.SetActive(false);
            versionSelectView.SetActive(false);
        }

        private void OnDestroy()
        {
            _current = null;
        }

        /// <summary>
        /// fillLastUser puts the last signed-in name in the name field.
        /// </summary>
        public void ShowLogin(bool fillLastUser)
        {
            if (fillLastUser)
            {
                inputUsername.text = LevelEditorController.model.lastUsername ?? string.Empty;
            }
            // The password is always cleared, but the name is replaced only when asked, so
            // ShowLogin(false) keeps whatever was typed last.
            inputPassword.text = string.Empty;
            versionSelectView.SetActive(false);
            loginView.SetActive(true);
        }

        public void OnButtonLoginClick()
        {
            // Only the name is trimmed; the password is sent exactly as typed.
            var username = inputUsername.text.Trim();
            if (username.Length == 0)
            {
                LEAlertPanel.current.Show("Please enter your user name.", LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR);
                return;
            }
            // The request runs as a coroutine on this component and answers through the callback,
            // so the form stays open until the reply arrives, and a failure leaves it open for
            // another try.
            StartCoroutine(LevelEditorController.cs.Login(username, inputPassword.text, (bool succ, string user, string error) =>
            {
                if (succ)
                {
                    LevelEditorController.current.SetCurrentUser(user);
                    loginView.SetActive(false);
                    ShowVersionSelect();
                }
                else
                {
                    LEAlertPanel.current.Show("Login failed!\n" + error, LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR);
                }
            }));
        }

        public void ShowVersionSelect()
        {
            // The server's list is kept as the local versions' metadata, which GetVersions reads.
            LevelEditorController.current.PullAllVersions((bool succ) =>
            {
                _versions = LevelEditorController.current.GetVersions();
                var options = new List<string>(_versions.Length);
                for (int i = 0; i < _versions.Length; i++) options.Add(_versions[i].ToString());
                dropdownVersion.ClearOptions();
                dropdownVersion.AddOptions(options);

                var model = LevelEditorController.model;
                // Prefers the version already open and falls back to the last one used. For
                // versions [3, 5, 8] with no open version and lastVersion 5 this gives index 1. A
                // version missing from the list gives -1, which the next line turns into the first
                // entry.
                var selected = System.Array.IndexOf(_versions, model.version > 0 ? model.version : model.lastVersion);
                dropdownVersion.value = Mathf.Max(0, selected);
                versionSelectView.SetActive(true);
            });
        }

        public void OnButtonVersionOKClick()
        {
            if (_versions.Length == 0)
            {
                LEAlertPanel.current.Show("There is no version to edit.", LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR);
                return;
            }
            versionSelectView.SetActive(false);
            LevelEditorController.current.SetCurrentVersion(_versions[dropdownVersion.value]);
        }

        public void OnButtonVersionCancelClick()
        {
            versionSelectView.SetActive(false);
            if (LevelEditorController.model.version <= 0) ShowLogin(false);
        }
    }
}
