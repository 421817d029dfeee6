/*
 * Keeps editor preferences (last username, last version and the last level and seed per version)
 * in one JSON dictionary loaded from and saved through LevelEditorController.db. Init must run
 * first: it clears the state, reads the stored prefs and builds a fresh dictionary when none exist
 * or when they lack "dataVersion". The public username and version setters mirror accepted values
 * into the prefs. Each change is written back at once, while unchanged values cause no write.
 */
using System.Text;
using UnityEngine;

namespace LevelEditor
{
    public class LevelEditorModel
    {
        /// <summary>
        /// Saved under "dataVersion"; Init rebuilds prefs that lack this key.
        /// </summary>
        const int PREFS_DATA_VERSION = 1;
        private QuabeRex.Utils.MTJSONObject _prefs;
        private string _username;
        private int _version = 0;

        public LevelEditorModel()
        {
            // empty
        }


        public string lastUsername
        {
            get
            {
                return _prefs.GetString("lastUsername");
            }
            private set
            {
                // Comparing with the stored value means an unchanged name causes no database
                // write.
                if (value != this.lastUsername)
                {
                    _prefs.Set("lastUsername", value);
                    LevelEditorController.db.WritePrefs(_prefs);
                }
            }
        }

        public int lastVersion
        {
            get
            {
                return _prefs.GetInt("lastVersion");
            }
            private set
            {
                if (value != this.lastVersion)
                {
                    _prefs.Set("lastVersion", value);
                    LevelEditorController.db.WritePrefs(_prefs);
                }
            }
        }

        public int lastLevel
        {
            get
            {
                // Level info is kept per editor version: with version 3 the data lives at
                // lastLevels["3"].
                QuabeRex.Utils.MTJSONObject lastVerInfo = _prefs["lastLevels"][_version.ToString()];
                if (lastVerInfo != null)
                {
                    return lastVerInfo.GetInt("level");
                }

                // 0 when the current version has no entry.
                return 0;
            }
        }

        public int lastSeed
        {
            get
            {
                QuabeRex.Utils.MTJSONObject lastVerInfo = _prefs["lastLevels"][_version.ToString()];
                if (lastVerInfo != null)
                {
                    // -1 stands for no recorded seed, whether the key or the whole version entry
                    // is missing.
                    return lastVerInfo.GetInt("seed", -1);
                }

                return -1;
            }
        }

        public string username
        {
            get
            {
                return _username;
            }
            set
            {
                // Null, empty or repeated names are ignored, so this setter never clears the
                // stored last username.
                if (!string.IsNullOrEmpty(value) && value != _username)
                {
                    this.lastUsername = _username = value;
                }
            }
        }

        public int version
        {
            get
            {
                return _version;
            }
            set
            {
                // Only positive versions are accepted; 0 is the reset value.
                if (value > 0 && value != _version)
                {
                    this.lastVersion = _version = value;
                }
            }
        }

        public void Reset()
        {
            // With _prefs null, the preference getters throw until Init runs again.
            _prefs = null;
            _username = null;
            _version = 0;
        }

        public void Init()
        {
            Reset();
            _prefs = LevelEditorController.db.ReadPrefs();
            if (_prefs == null || _prefs["dataVersion"] == null)
            {
                InitPrefs();
            }
            else
            {
                UpdatePrefs();
            }
        }

        public void SetLastLevelInfo(int level, int seed)
        {
            // Nothing is written when both level and seed match what is stored.
            if (level != this.lastLevel || seed != this.lastSeed)
            {
                QuabeRex.Utils.MTJSONObject lastVerInfo = _prefs["lastLevels"][_version.ToString()];
                // The first save for a version creates its dictionary under lastLevels.
                if (lastVerInfo == null)
                {
                    lastVerInfo = QuabeRex.Utils.MTJSONObject.CreateDict();
                    _prefs["lastLevels"].Add(_version.ToString(), lastVerInfo);
                }

                lastVerInfo.Set("level", level);
                lastVerInfo.Set("seed", seed);

                LevelEditorController.db.WritePrefs(_prefs);
            }
        }

        private void InitPrefs()
        {
            // Fresh prefs stay in memory until a setter or SetLastLevelInfo writes them.
            _prefs = QuabeRex.Utils.MTJSONObject.CreateDict();
            _prefs.Add("dataVersion", PREFS_DATA_VERSION);
            _prefs.Add("lastUsername", null);
            _prefs.Add("lastVersion", 0);
            _prefs.Add("lastLevels", QuabeRex.Utils.MTJSONObject.CreateDict());
        }

        private void UpdatePrefs()
        {
        }
    }
}
