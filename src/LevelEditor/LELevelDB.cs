/*
 * Stores level-editor files under Application.persistentDataPath/LevelEditor: shared preferences,
 * per-user preference folders under Users, and numbered version folders under Versions. Each
 * version folder holds Levels, with <id>.conf data and <id>.meta files, and Snapshots, with
 * <id>.jpg images. Each version's metadata file sits beside its folder. Path helpers build these
 * locations and only create folders when asked or when writing, and the readers and writers
 * serialize MTJSONObject through MTJSON. Level copy and delete handle the data, snapshot and meta
 * files of a level one by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

namespace LevelEditor
{
    public class LELevelDB
    {
        /// <summary>
        /// Cached on first use by the properties below, which also create each folder the first
        /// time it is resolved.
        /// </summary>
        private string _basePath;
        private string _usersPath;
        private string _versionsPath;
        
        public LELevelDB()
        {
            
        }

        private string basePath
        {
            get
            {
                if (_basePath == null)
                {
                    _basePath = Path.Combine(Application.persistentDataPath, "LevelEditor");
                    if (!Directory.Exists(_basePath))
                    {
                        Directory.CreateDirectory(_basePath);
                    }
                }
                return _basePath;
            }
        }

        private string usersPath
        {
            get
            {
                if (_usersPath == null)
                {
                    _usersPath = Path.Combine(basePath, "Users");
                    if (!Directory.Exists(_usersPath))
                    {
                        Directory.CreateDirectory(_usersPath);
                    }
                }

                return _usersPath;
            }
        }

        private string versionsPath
        {
            get
            {
                if (_versionsPath == null)
                {
                    _versionsPath = Path.Combine(basePath, "Versions");
                    if (!Directory.Exists(_versionsPath))
                    {
                        Directory.CreateDirectory(_versionsPath);
                    }
                }

                return _versionsPath;
            }
        }

        /// <summary>
        /// Gives Users/&lt;username&gt;. The folder is only created when autoCreate is true.
        /// </summary>
        public string GetUserPath(string username, bool autoCreate = false)
        {
            string userPath = Path.Combine(usersPath, username);
            if (autoCreate && !Directory.Exists(userPath))
            {
                Directory.CreateDirectory(userPath);
            }


            return userPath;
        }

        public string GetVersionPath(int version, bool autoCreate = false)
        {
            string versionPath = Path.Combine(versionsPath, version.ToString());

            if (autoCreate && !Directory.Exists(versionPath))
            {
                Directory.CreateDirectory(versionPath);
            }

            return versionPath;
        }

        /// <summary>
        /// Gives Versions/&lt;version&gt;/Levels. With autoCreate, Directory.CreateDirectory also
        /// creates a missing version folder, because it creates all missing parent folders.
        /// </summary>
        public string GetLevelsPath(int version, bool autoCreate = false)
        {
            string versionPath = GetVersionPath(version, false);
            string levelsPath = Path.Combine(versionPath, "Levels");

            if (autoCreate && !Directory.Exists(levelsPath))
            {
                Directory.CreateDirectory(levelsPath);
            }

            return levelsPath;
        }

        public string GetSnapshotsPath(int version, bool autoCreate = false)
        {
            string versionPath = GetVersionPath(version, false);
            string snapshotsPath = Path.Combine(versionPath, "Snapshots");

            if (autoCreate && !Directory.Exists(snapshotsPath))
            {
                Directory.CreateDirectory(snapshotsPath);
            }

            return snapshotsPath;
        }

        #region Reader

        /// <summary>
        /// Reads the shared preferences.dat in the base folder.
        /// </summary>
        public MTJSONObject ReadPrefs()
        {
            string path = Path.Combine(basePath, "preferences.dat");
            string contents = FileUtil.ReadAllText(path);
            return MTJSON.Deserialize(contents);
        }

        public void WritePrefs(MTJSONObject data)
        {
            string path = Path.Combine(basePath, "preferences.dat");
            string contents = MTJSON.Serialize(data);

            FileUtil.WriteAllText(path, contents);
        }

        /// <summary>
        /// Does not create the user folder, unlike WriteUserPrefs, which creates it before writing.
        /// </summary>
        public MTJSONObject ReadUserPrefs(string username)
        {
            string path = Path.Combine(GetUserPath(username, false), "preferences.dat");
            string contents = FileUtil.ReadAllText(path);
            return MTJSON.Deserialize(contents);
        }

        public void WriteUserPrefs(string username, MTJSONObject data)
        {
            string path = Path.Combine(GetUserPath(username, true), "preferences.dat");
            string contents = MTJSON.Serialize(data);

            FileUtil.WriteAllText(path, contents);
        }

        /// <summary>
        /// Takes every folder name under Users and returns the names sorted.
        /// </summary>
        public string[] GetAllUsernames()
        {
            string[] paths = Directory.GetDirectories(usersPath);
            string[] result = new string[paths.Length];

            for (int i = 0, cnt = paths.Length; i < cnt; i++)
            {
                result[i] = new DirectoryInfo(paths[i]).Name;
            }

            Array.Sort(result);

            return result;
        }

        /// <summary>
        /// Ignores folder names that are not integers. Sorting as numbers puts 10 after 9, which
        /// string order would not.
        /// </summary>
        public int[] GetAllVersions()
        {
            string[] paths = Directory.GetDirectories(versionsPath);
            List<int> versions = new List<int>(paths.Length);

            for (int i = 0, cnt = paths.Length; i < cnt; i++)
            {
                int version;
                
                if(int.TryParse(Path.GetFileName(paths[i]), out version))
                {
                    versions.Add(version);
                }
            }

            versions.Sort();
            return versions.ToArray();
        }

        /// <summary>
        /// Returns 0 when there are no numeric version folders. Negative names never win, because
        /// the search starts at 0.
        /// </summary>
        public int GetMaxVersion()
        {
            int maxVersion = 0;
            string[] paths = Directory.GetDirectories(versionsPath);

            for (int i = 0, cnt = paths.Length; i < cnt; i++)
            {
                int version;
                if (int.TryParse(Path.GetFileName(paths[i]), out version))
                {
                    if (version > maxVersion)
                    {
                        maxVersion = version;
                    }
                }
            }

            return maxVersion;
        }

        /// <summary>
        /// Checks for the folder without creating it.
        /// </summary>
        public bool HasVersion(int version)
        {
            string versionPath = GetVersionPath(version);
            return Directory.Exists(versionPath);
        }

        /// <summary>
        /// The metadata file sits beside the version folder, for example Versions/3.meta next to
        /// Versions/3.
        /// </summary>
        public MTJSONObject ReadVersionMetaData(int version)
        {
            string path = Path.Combine(versionsPath, version + ".meta");
            string contents = FileUtil.ReadAllText(path);

            return MTJSON.Deserialize(contents);
        }

        public bool WriteVersionMetaData(int version, MTJSONObject data)
        {
            string path = Path.Combine(versionsPath, version + ".meta");
            string contents = MTJSON.Serialize(data);

            return FileUtil.WriteAllText(path, contents);
        }

        /// <summary>
        /// Creates the Levels folder if needed, even though it only reads. Returns the numeric
        /// .conf file names sorted, skipping any non-numeric names.
        /// </summary>
        public int[] GetAllLevelIds(int version)
        {
            string[] paths = Directory.GetFiles(GetLevelsPath(version, true), "*.conf");
            List<int> levelIds = new List<int>(paths.Length);

            for (int i = 0, cnt = paths.Length; i < cnt; i++)
            {
                int levelId;
                
                if(int.TryParse(Path.GetFileNameWithoutExtension(paths[i]), out levelId))
                {
                    levelIds.Add(levelId);
                } 
            }

            levelIds.Sort();
            return levelIds.ToArray();
        }

        /// <summary>
        /// Returns 0 when the version has no levels, which matches a real level id of 0.
        /// </summary>
        public int GetFirstLevelId(int version)
        {
            int[] levels = GetAllLevelIds(version);
            if (levels.Length > 0)
            {
                return levels[0];
            }

            return 0;
        }

        /// <summary>
        /// Counts every .conf file, including non-numeric names that GetAllLevelIds skips, so a
        /// version can be non-empty while still having no level ids.
        /// </summary>
        public bool IsEmptyVersion(int version)
        {
            string[] paths = Directory.GetFiles(GetLevelsPath(version, true), "*.conf");
            return paths.Length == 0;
        }

        /// <summary>
        /// These checks do not create any folders.
        /// </summary>
        public bool HasLevelData(int version, int level)
        {
            string levelPath = Path.Combine(GetLevelsPath(version), level + ".conf");
            return File.Exists(levelPath);
        }

        public bool HasLevelSnapshot(int version, int level)
        {
            string snapshotPath = Path.Combine(GetSnapshotsPath(version), level + ".jpg");
            return File.Exists(snapshotPath);
        }

        public bool HasLevelMetaData(int version, int level)
        {
            string levelPath = Path.Combine(GetLevelsPath(version), level + ".meta");
            return File.Exists(levelPath);
        }

        public string ReadLevelDataString(int version, int level)
        {
            string path = Path.Combine(GetLevelsPath(version), level + ".conf");
            return FileUtil.ReadAllText(path);
        }

        public MTJSONObject ReadLevelData(int version, int level)
        {
            return MTJSON.Deserialize(ReadLevelDataString(version, level));
        }

        /// <summary>
        /// Loads the level's snapshot as a sprite that fills the whole texture with a centered
        /// pivot.
        /// </summary>
        public Sprite ReadLevelSnapshot(int version, int level)
        {
            string path = Path.Combine(GetSnapshotsPath(version), level + ".jpg");

            byte[] bytes = FileUtil.ReadAllBytes(path);

            Texture2D texture;
            if (bytes != null)
            {
                texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                texture.anisoLevel = 0;
                // LoadImage replaces the 1x1 placeholder size with the image's own size.
                texture.LoadImage(bytes);
            }
            else
            {
                // When no bytes are read, a small white texture from AssetManager is used instead.
                texture = AssetManager.GetSmallTexture(Color.white);
            }


            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return sprite;
        }

        public MTJSONObject ReadLevelMetaData(int version, int level)
        {
            string path = Path.Combine(GetLevelsPath(version), level + ".meta");
            string contents = FileUtil.ReadAllText(path);

            return MTJSON.Deserialize(contents);
        }

        public byte[] ReadLevelDataBytes(int version, int level)
        {
            string path = Path.Combine(GetLevelsPath(version), level + ".conf");
            return FileUtil.ReadAllBytes(path);
        }

        public byte[] ReadLevelSnapshotBytes(int version, int level)
        {
            string path = Path.Combine(GetSnapshotsPath(version), level + ".jpg");
            return FileUtil.ReadAllBytes(path);
        }

        #endregion

        #region Writer

        /// <summary>
        /// Each writer creates the Levels or Snapshots folder, along with any missing parents,
        /// before writing. Each returns the FileUtil result.
        /// </summary>
        public bool WriteLevelData(int version, int level, MTJSONObject data)
        {
            string path = Path.Combine(GetLevelsPath(version, true), level + ".conf");
            string contents = MTJSON.Serialize(data);

            return FileUtil.WriteAllText(path, contents);
        }

        public bool WriteLevelMetaData(int version, int level, MTJSONObject data)
        {
            string path = Path.Combine(GetLevelsPath(version, true), level + ".meta");
            string contents = MTJSON.Serialize(data);

            return FileUtil.WriteAllText(path, contents);
        }

        public bool WriteLevelDataBytes(int version, int level, byte[] dataContents)
        {
            string path = Path.Combine(GetLevelsPath(version, true), level + ".conf");
            return FileUtil.WriteAllBytes(path, dataContents);
        }

        public bool WriteLevelSnapshot(int version, int level, byte[] dataContents)
        {
            string path = Path.Combine(GetSnapshotsPath(version, true), level + ".jpg");
            return FileUtil.WriteAllBytes(path, dataContents);
        }

        #endregion

        /// <summary>
        /// Returns null when the level's .conf file is missing. Otherwise it returns
        /// MTSecurity.Md5Sum of the file's text.
        /// </summary>
        public string GetLevelDataMD5(int version, int level)
        {
            string path = Path.Combine(GetLevelsPath(version), level + ".conf");
            if (!File.Exists(path))
            {
                return null;
            }

            string contents = FileUtil.ReadAllText(path);
            return MTSecurity.Md5Sum(contents);
        }

        /// <summary>
        /// Copies the data, snapshot and meta files one by one, overwriting files at the target. A
        /// source file that is missing is skipped, and any target file of that kind is left as it
        /// was. Returns true if at least one file was copied. Target folders are created only when
        /// a copy needs them.
        /// </summary>
        public bool CopyLevel(int fromVersion, int fromLevel, int toVersion, int toLevel)
        {
            bool hasNewFile = false;

            string fromLevelDataPath = Path.Combine(GetLevelsPath(fromVersion), fromLevel + ".conf");
            if (File.Exists(fromLevelDataPath))
            {
                string toLevelDataPath = Path.Combine(GetLevelsPath(toVersion, true), toLevel + ".conf");
                File.Copy(fromLevelDataPath, toLevelDataPath, true);

                hasNewFile = true;
            }

            string fromLevelSnapshotPath = Path.Combine(GetSnapshotsPath(fromVersion), fromLevel + ".jpg");
            if (File.Exists(fromLevelSnapshotPath))
            {
                string toLevelSnapshotPath = Path.Combine(GetSnapshotsPath(toVersion, true), toLevel + ".jpg");
                File.Copy(fromLevelSnapshotPath, toLevelSnapshotPath, true);

                hasNewFile = true;
            }

            string fromLevelMetaPath = Path.Combine(GetLevelsPath(fromVersion), fromLevel + ".meta");
            if (File.Exists(fromLevelMetaPath))
            {
                string toLevelMetaPath = Path.Combine(GetLevelsPath(toVersion, true), toLevel + ".meta");
                File.Copy(fromLevelMetaPath, toLevelMetaPath, true);

                hasNewFile = true;
            }

            return hasNewFile;
        }

        /// <summary>
        /// Deletes whichever of the level's three files exist. Returns true if at least one was
        /// removed.
        /// </summary>
        public bool DeleteLevel(int version, int level)
        {
            bool hasDeleted = false;

            string dataPath = Path.Combine(GetLevelsPath(version), level + ".conf");
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
                hasDeleted = true;
            }

            string snapshotPath = Path.Combine(GetSnapshotsPath(version), level + ".jpg");
            if (File.Exists(snapshotPath))
            {
                File.Delete(snapshotPath);
                hasDeleted = true;
            }

            string metaPath = Path.Combine(GetLevelsPath(version), level + ".meta");
            if (File.Exists(metaPath))
            {
                File.Delete(metaPath);
                hasDeleted = true;
            }

            return hasDeleted;
        }
    }
}
