/*
 * Runs a Unity level-editor scene. Static fields hold the editor model, the local per-version
 * level store (_db), the server client (_cs) and the level model being edited; they are created
 * only when still null, so they outlive this controller, while `current` points at the live
 * instance. UI actions go through public methods that save the open level and write level data, a
 * snapshot image and per-level metadata to the store, then continue inside alert-panel callbacks.
 * Server sync runs as coroutines: pulls compare the server MD5 with the metadata's lastMD5 (last
 * synced) and currMD5 (current local file) to detect local edits and conflicts, and pushes upload
 * the stored bytes and record the returned author and time. Start shows the login or enters edit
 * mode, and LateUpdate recomputes the grid area whenever the screen size changes.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;
using System.Collections;
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace LevelEditor{
    public class LevelEditorController : MonoBehaviour
    {
        /// <summary>
        /// Measured in canvas reference pixels, not real screen pixels. InitGridRect scales it by
        /// camera width over the CanvasScaler reference width; for example, a reference width of
        /// 830 and a camera width of 10 give a strip 5 camera units tall.
        /// </summary>
        private const float UI_PIXEL_HEIGHT = 415f;		// 下方UI高度固定为415个像素

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null whenever no editor scene object
        /// exists.
        /// </summary>
        private static LevelEditorController _current;
        public static LevelEditorController current {
			get{ return _current; }
		}

        /// <summary>
        /// Created together with db, cs and levelModel only on the first Awake. Username, version
        /// and last-opened level therefore survive the controller being destroyed and recreated.
        /// </summary>
        private static LevelEditorModel _model;
        public static LevelEditorModel model {
			get{ return _model; }
		}

        /// <summary>
        /// Local store keyed by version and level id. It holds level config, snapshot bytes, level
        /// metadata (lastAuthor, lastTime, lastMD5, currMD5) and version metadata (isLocked,
        /// isVisible).
        /// </summary>
        private static LELevelDB _db;
		public static LELevelDB db {
			get{ return _db; }
		}

        /// <summary>
        /// Server client. Its calls are coroutines that report results through callbacks, so
        /// callers yield on them.
        /// </summary>
        private static LE_CS _cs;
        public static LE_CS cs{
            get { return _cs; }
        }

        /// <summary>
        /// The level currently open for editing. Most entry points check isValid first, because its
        /// id and seed mean nothing while it is invalid.
        /// </summary>
        private static LELevelModel _levelModel;
        public static LELevelModel levelModel
        {
            get { return _levelModel; }
        }

        /// <summary>
        /// Hand-off values read once by InitEditMode and reset there to -1, 0 and null, so they
        /// affect only the next entry into edit mode. A non-null testLevelConf keeps the already
        /// open level; an editLevel above 0 picks the level to open.
        /// </summary>
        public static int testLevelSeed = -1;
        public static int editLevel = 0;
        public static LevelConfig testLevelConf = null;

        /// <summary>
        /// True when GameManager reports it is not launched. In that mode testing levels and going
        /// to the map are refused with an error alert.
        /// </summary>
        private bool _isStandaloneMode = false;
        public bool isStandaloneMode{
            get { return _isStandaloneMode; }
        }

        /// <summary>
        /// Cached so LateUpdate can tell when the resolution or orientation changed and the layout
        /// must be rebuilt.
        /// </summary>
        private int _screenWidth = 0;   // 当前屏幕宽度
		private int _screenHeight = 0;  // 当前屏幕高度

        /// <summary>
        /// Always spans the full screen width from the origin; only its height is reduced by the
        /// share of the camera height taken by the UI strip.
        /// </summary>
        private Rect _gridScreenRect;	// Grid 屏幕区域，坐标系：左下角为原点
		public Rect gridScreenRect{
			get{ return _gridScreenRect; }
		}

		/// <summary>
		/// Starts at the camera's bottom-left corner (-width/2, -height/2) and has the same reduced
		/// height as the screen rect, but in camera units.
		/// </summary>
		private Rect _gridCameraRect;	// Grid 相机视窗区域，坐标系：Camera坐标系
		public Rect gridCameraRect{
			get{ return _gridCameraRect; }
		}

        public CameraAdapter cameraAdapter;
        public GameObject ui;
        public LEMainUI mainUI;
        /// <summary>
        /// Sprite scaled in InitBoardBg to fill the grid area; DoSave hides it briefly so it is
        /// left out of level snapshots.
        /// </summary>
        public GameObject boardBg;
        public LEGrid grid;

        #region Common Methods

        public bool IsCurrUser(string username)
        {
            return _model.username == username;
        }

        public bool IsCurrVersion(int version)
        {
            return _model.version == version;
        }

        /// <summary>
        /// Requires isValid, so a reset model that still carries an old id never counts as the open
        /// level.
        /// </summary>
        public bool IsCurrLevel(int level)
        {
            return _levelModel.isValid && _levelModel.id == level;
        }

        // 设置当前用户
        public void SetCurrentUser(string username)
        {
            _model.username = username;
        }

        // 设置当前版本
        public void SetCurrentVersion(int version)
        {
            // Does nothing when the version is already current or when its stored metadata marks
            // it locked or hidden; a version with no metadata at all counts as editable. The open
            // level is closed before the version number changes, so it is never left attached to
            // the old version.
            if(!IsCurrVersion(version) && IsVersionEditable(version))
            {
                CloseCurrentVersion();
                _model.version = version;

                // For a version with no local data, offers a full pull. After pulling,
                // InitEditMode(false) skips the pull-status request because the data has just come
                // from the server; declining enters edit mode and checks the server status.
                if(_db.IsEmptyVersion(_model.version))
                {
                    LEAlertPanel.current.Show("Do you want to pull all levels from server now?", LEAlertPanel.OPTION_YESNO, 
                    (int optionType)=>{
                        if(optionType == LEAlertPanel.OPTION_YES)
                        {
                            StartCoroutine(PullAllLevels(()=>{
                                InitEditMode(false);
                            }));
                        }
                        else
                        {
                            InitEditMode(true);
                        }
                    }, LEAlertPanel.OPTION_YES, TextAnchor.UpperCenter);
                }
                else
                {
                    InitEditMode(true);
                }
            }
        }

        /// <summary>
        /// Builds a newest-first list of usable server versions, skipping non-positive numbers and
        /// entries flagged locked or hidden. A missing "lock" counts as unlocked and a missing
        /// "visible" as visible. Example: 2, 5, 3 (lock 1) and 0 give [5, 2]. On failure the
        /// callback gets null after an error alert.
        /// </summary>
        public void PullAllVersions(Action<int[]> callback = null)
        {
            StartCoroutine(_cs.GetVersions((bool succ, MTJSONObject[] versionsInfo, string error)=>{
                List<int> verList = null;
                int[] verArr = null;

                if(succ)
                {
                    verList = new List<int>(versionsInfo.Length);
                    for(int i = 0, imax = versionsInfo.Length; i < imax; i++)
                    {
                        var verInfo = versionsInfo[i];

                        var ver = verInfo["confVersion"].i;
                        var isLock = verInfo.GetInt("lock", 0) == 1;
                        var isVisible = verInfo.GetInt("visible", 1) == 1;

                        if(ver <= 0) continue;
                        if(isLock) continue;
                        if(!isVisible) continue;

                        verList.Add(ver);
                    }

                    // Ascending sort followed by Reverse puts the highest version number first.
                    verList.Sort();
                    verList.Reverse();
                    verArr = verList.ToArray();
                }
                else
                {
                    var errMsg = "Request version list Failed!";
                    if(!string.IsNullOrEmpty(error))
                    {
                        errMsg += "\n" + error;
                    }
                    LEAlertPanel.current.Show(errMsg, LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                }

                if(callback != null) callback(verArr);
            }));
        }

        /// <summary>
        /// Unlike the array overload, this one writes the server's lock and visibility flags into
        /// local version metadata through UpdateVersions, and the callback only learns whether the
        /// request succeeded.
        /// </summary>
        public void PullAllVersions(Action<bool> callback = null)
        {
            StartCoroutine(_cs.GetVersions((bool succ, MTJSONObject[] versionsInfo, string error)=>{
                if(succ)
                {
                    UpdateVersions(versionsInfo);
                }
                else
                {
                    var errMsg = "Request version list Failed!";
                    if(!string.IsNullOrEmpty(error))
                    {
                        errMsg += "\n" + error;
                    }
                    LEAlertPanel.current.Show(errMsg, LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                }

                if(callback != null) callback(succ);
            }));
        }

        /// <summary>
        /// Works only on local data: reverses the order GetAllVersions returns, then drops versions
        /// whose stored metadata is locked or hidden, depending on the flags. With both flags false
        /// the reversed array is returned without reading any metadata.
        /// </summary>
        public int[] GetVersions(bool unlockedOnly = true, bool visibleOnly = true)
        {
            var allVers = _db.GetAllVersions();
            Array.Reverse(allVers);

            if(!unlockedOnly && !visibleOnly) return allVers;

            var list = new List<int>(allVers);
            // Walks backwards so RemoveAt never shifts an entry that has not been checked yet.
            for(var i = list.Count - 1; i >= 0; i--)
            {
                var metaData = _db.ReadVersionMetaData(list[i]);
                var isLocked = metaData["isLocked"].b;
                var isVisible = metaData["isVisible"].b;
                if((unlockedOnly && isLocked) || (visibleOnly && !isVisible))
                {
                    list.RemoveAt(i);
                }
            }

            return list.ToArray();
        }

        // 打开关卡
        public bool OpenLevel(int level, int seed = -1)        // -1 is not defined
        {
            if(level <= 0) return false;

            if(IsCurrLevel(level))
            {
                if(seed != -1)
                {
                    _levelModel.EditSeed(seed, false);
                }
            }
            else
            {
                var levelConf = _db.ReadLevelData(_model.version, level);
                if(levelConf == null)
                {
                    _levelModel.Init(level);
                }
                else
                {
                    _levelModel.Init(levelConf, seed, false);
                }
            }

            // Both the on-screen label and the model's last-level record take the model's
            // resulting id and seed, not the arguments. InitEditMode later uses that record to
            // reopen the same level and seed.
            mainUI.SetLevelInfo(_levelModel.id, _levelModel.seedId);
            _model.SetLastLevelInfo(_levelModel.id, _levelModel.seedId);

            return true;
        }

        // 关闭当前关卡
        public void CloseCurrentLevel()
        {
            // Does nothing when no level is open. Otherwise it clears the level model, the grid
            // and the undo history, so edits cannot be undone into a different level.
            if(!_levelModel.isValid) return;

            _levelModel.Reset();
            grid.Reset(false);
            OperationManager.Current.Reset();   // 重置此关卡的操作历史
        }

        // 重新打开当前关卡
        public void ReopenCurrentLevel()
        {
            if(!_levelModel.isValid) return;

            // Id and seed are captured before CloseCurrentLevel resets the model.
            var levelId = _levelModel.id;
            var seedId = _levelModel.seedId;

            CloseCurrentLevel();

            // If the level still has stored data, it is reopened at the same seed, falling back to
            // seed 0 when that seed is no longer valid after the reload. If the data is gone
            // (deleted or reset away), the first stored level opens instead, or level 1 when the
            // store reports 0.
            if(_db.HasLevelData(_model.version, levelId))
            {
                OpenLevel(levelId, seedId);

                if(!_levelModel.isValidSeed)
                {
                    _levelModel.EditSeed(0, false);
                }
            }
            else
            {
                var firstLevelId = _db.GetFirstLevelId(_model.version);
                if(firstLevelId == 0) firstLevelId = 1;

                OpenLevel(firstLevelId);
            }
        }

        // 重置指定关卡
        public void ResetLevel(int level, Action<bool> callback = null)
        {
            // The confirmation defaults to No; declining reports false to the callback without
            // touching any data.
            LEAlertPanel.current.Show(string.Format("Are you sure you want to discard all the changes of level({0}) ?", level),
                LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                    if(optionType == LEAlertPanel.OPTION_YES){
                        DoResetLevel(level, callback);
                    } else if(callback != null) {
                        callback(false);
                    }
                }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
        }

        // 复制关卡
        public void CopyLevel(int fromVersion, int fromLevel, int toLevel)
        {
            // Copying a level onto itself within the current version is refused. Copying from
            // another version into the same id is allowed.
            if(IsCurrVersion(fromVersion) && fromLevel == toLevel){
                LEAlertPanel.current.Show("You can not copy the same level.", 
                    LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                return ;
            }

            // When the target is the open level, confirmation is needed because DoCopyLevel
            // reopens it and replaces what is in memory.
            if(IsCurrLevel(toLevel))
            {
                LEAlertPanel.current.Show("This level is being edited.\nAre you sure you want to override it?", 
                    LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                        if(optionType == LEAlertPanel.OPTION_YES)
                        {
                            DoCopyLevel(fromVersion, fromLevel, toLevel);
                        }
                    }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
            }
            else
            {
                DoCopyLevel(fromVersion, fromLevel, toLevel);
            }
        }

        // 删除关卡
        public void DeleteLevel(int level, Action<bool> callback = null)
        {
            // Deleting the open level asks first (default No) and reports false on decline; any
            // other level is deleted without a prompt.
            if(IsCurrLevel(level))
            {
                LEAlertPanel.current.Show("This level is being edited.\nAre you sure you want to delete it?", 
                    LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                        if(optionType == LEAlertPanel.OPTION_YES)
                        {
                            DoDeleteLevel(level, callback);
                        }
                        else if(callback != null)
                        {
                            callback(false);
                        }
                    }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
            }
            else
            {
                DoDeleteLevel(level, callback);
            }
        }

        // 测试关卡
        public bool TestLevel(int level, int seed)
        {
            MTJSONObject levelData = null;

            // The open level is tested from the model's in-memory data rather than the stored
            // file; other levels are read from the current version's store.
            if(IsCurrLevel(level))
            {
                levelData = _levelModel.data;
            }
            else
            {
                levelData = _db.ReadLevelData(_model.version, level);
            }

            if(levelData != null)
            {
                // Validation runs before the standalone check, so an invalid level reports its own
                // reasons even in standalone mode.
                var errMsg = LELevelModel.CanTest(levelData, seed);
                if(!string.IsNullOrEmpty(errMsg)){
                    LEAlertPanel.current.Show("Can not test this level, because:\n" + errMsg, 
                        LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperLeft);
                    return false;
                }

                if(_isStandaloneMode)
                {
                    LEAlertPanel.current.Show("Can not test level in standalone mode!", 
                        LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                    return false;
                }

                GameManager.Instance.TestLevelSeed(level, seed, levelData, levelModel.GetMode());
                return true;
            }
            else
            {
                LEAlertPanel.current.Show(string.Format("Load Level[{0}] data Failed!", level), 
                    LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                return false;
            }
        }

        #endregion

        #region LevelEditorWindow Methods

        /// <summary>
        /// The new-level id suggested is the last stored id plus one, or 1 when the version has
        /// none; ids [1, 2, 7] suggest 8. The panel then creates either a new level or a new seed
        /// of the open level.
        /// </summary>
        public void New()
        {
            if(_levelModel.isValid)
            {
                _levelModel.Save();
            }

            var allLevels = _db.GetAllLevelIds(_model.version);
            var newLevel = allLevels.Length > 0 ? allLevels[allLevels.Length - 1] + 1 : 1;
            var newSeed = _levelModel.GetDefaultNewSeedId();

            LESeedOrLevelPanel.current.Show("New", newLevel, newSeed, (int optionType, int value)=>{
                if(optionType == LESeedOrLevelPanel.OPTION_LEVEL)
                {
                    NewLevel(value);
                }
                else if(optionType == LESeedOrLevelPanel.OPTION_SEED)
                {
                    NewSeed(value);
                }
            });
        }

        public void Test()
        {
            // The test starts only if the save succeeded, so the stored copy matches what is
            // tested.
            Save((bool succ)=>{
                if(succ)
                {
                    TestLevel(_levelModel.id, _levelModel.seedId);
                }
            });
        }

        public void ShowConfigPanel()
        {
            // Requires an open level, and runs _levelModel.Save before the panel opens, as the
            // other panel and navigation entry points do.
            if(!_levelModel.isValid) return;
            _levelModel.Save();

            LELevelConfigPanel.current.Show();
        }

        public void ShowSeedsPanel()
        {
            if(!_levelModel.isValid) return;
            _levelModel.Save();

            LESeedsPanel.current.Show();
        }

        public void Save(Action<bool> callback = null)
        {
            // With no open level the callback gets false and the store is not touched.
            if(!_levelModel.isValid)
            {
                if(callback != null) callback(false);
                return;
            }

            DoSave(callback);
        }

        public void SaveAs()
        {
            if(!_levelModel.isValid) return;

            // Uses the same next-id rule as New. A level chosen here goes to SaveAsLevel without
            // forcing, so an existing target still prompts before it is overwritten.
            var allLevels = _db.GetAllLevelIds(_model.version);
            var newLevel = allLevels.Length > 0 ? allLevels[allLevels.Length - 1] + 1 : 1;
            var newSeed = _levelModel.GetDefaultNewSeedId();

            LESeedOrLevelPanel.current.Show("Save As", newLevel, newSeed, (int optionType, int value)=>{
                if(optionType == LESeedOrLevelPanel.OPTION_LEVEL)
                {
                    SaveAsLevel(value, false);
                }
                else if(optionType == LESeedOrLevelPanel.OPTION_SEED)
                {
                    SaveAsSeed(value);
                }
            });
        }

        public void Push()
        {
            if(!_levelModel.isValid) return;

            // The waiting panel covers the save. On success the save's alert is hidden and
            // PushLevel runs as a normal, unforced push that shows its own result.
            LEWaitingPanel.current.Show();

            Save((bool succ)=>{
                if(succ)
                {
                    LEAlertPanel.current.Hide();
                    StartCoroutine(PushLevel(_levelModel.id, null, false, false, false));
                }

                LEWaitingPanel.current.Hide();
            });
        }

        public void ShowLevelsPanel()
        {
            if(_levelModel.isValid)
            {
                _levelModel.Save();

                LELevelsPanel.current.Show(_levelModel.id, _levelModel.seedId);
            }
            else
            {
                // With no open level the panel is opened with level 0 and seed -1.
                LELevelsPanel.current.Show(0, -1);
            }
        }

        public void ShowVersionsPanel()
        {
            LELoginAndVersionSelect.current.ShowVersionSelect();
        }
        
        public void GotoMap()
        {
            // The open level's model is saved even in standalone mode, where the move to the map
            // is then refused.
            if(_levelModel.isValid)
            {
                _levelModel.Save();
            }

            if(_isStandaloneMode)
            {
                LEAlertPanel.current.Show("Can not go to the map scene in standalone mode!", 
                    LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
            }
            else
            {
                GameManager.Instance.GotoMapScene();
            }
        }

        #endregion


        #region LELevelsWindow Methods

        // 刷新关卡拉取状态
        public void UpdatePullStatus()
        {
            // Level 0 asks for the whole version's list, as PullAllLevels also does. Any server
            // level with no local metadata, or with a modifyTime different from the stored
            // lastTime, counts as an update; the scan stops at the first one. Failed requests
            // leave the icons unchanged.
            StartCoroutine(_cs.GetLevels(_model.version, 0, (bool succ, MTJSONObject[] levels, string error)=>{
                if(succ)
                {
                    var hasUpdate = false;
                    for(int i = 0, imax = levels.Length; i < imax; i++)
                    {
                        var levelId = levels[i]["level"].i;
                        var modifyTime = levels[i]["modifyTime"].i;

                        var metaData = _db.ReadLevelMetaData(_model.version, levelId);
                        if(metaData == null || metaData["lastTime"].i != modifyTime)
                        {
                            hasUpdate = true;
                            break;
                        }
                    }

                    LELevelsPanel.current.pullAllAlertIcon.SetActive(hasUpdate);
                    // The main UI icon follows the levels panel's own hasUpdate rather than the
                    // local result.
                    mainUI.levelsAlertIcon.SetActive(LELevelsPanel.current.hasUpdate);
                }
            }, true));
        }

        /// <summary>
        /// Pulls one level into the current version. If no server info is passed, it is fetched
        /// first. The MD5s then decide whether to download, both data and snapshot are downloaded,
        /// and the metadata is written. The waiting panel stays up throughout, and the callback
        /// always gets the result and the collected error text, each entry starting with a newline.
        /// </summary>
        public IEnumerator PullLevel(int level, MTJSONObject levelInfo = null, Action<bool, string> callback = null, bool silent = false)
        {
            LEWaitingPanel.current.Show();

            var succ = false;
            var needPull = true;
            var error = new StringBuilder();

            if(levelInfo == null)
            {
                yield return _cs.GetLevels(_model.version, level, (bool getLevelsSucc, MTJSONObject[] levels, string getLevelsError)=>{
                    if(getLevelsSucc)
                    {
                        // 只可能列表中没有此关的数据，因为请求参数限定了只会返回此关卡
                        if(levels.Length == 1 && levels[0]["level"].i == level)
                        {
                            levelInfo = levels[0];
                        }
                        else
                        {
                            error.Append("\nNo level data on the server.");
                        }
                    }
                    else
                    {
                        error.Append("\nPull level infomation failed!");
                    }
                }, false);
            }

            if(levelInfo != null)
            {
                var newMD5 = levelInfo["md5"].s;
                // Stays null when the level has no metadata, so a level never pulled before is
                // always downloaded.
                var oldMD5 = null as string;

                var metaData = _db.ReadLevelMetaData(_model.version, level);
                if(metaData != null)
                {
                    oldMD5 = metaData["lastMD5"].s;
                    // A server MD5 equal to lastMD5 means the server has not changed since the
                    // last sync, so nothing is downloaded even if the local file was edited.
                    if(newMD5 == oldMD5)
                    {
                        needPull = false;
                    }
                    else
                    {
                        var currMD5 = metaData["currMD5"].s;    // 有没有人编辑过这个关卡呢？如果有，要询问用户保留哪个版本的数据
                        // currMD5 differing from lastMD5 means the local file changed since the
                        // last sync. Both sides changed, so the user chooses; the prompt defaults
                        // to No, which keeps the local data.
                        if(currMD5 != oldMD5)
                        {
                            var holdon = true;
                            LEAlertPanel.current.Show(string.Format("Conflict - Level({0})\n[Yes] Use server data({1})\n[No] Use your local data", level, levelInfo["user"].s), 
                            LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                                if(optionType == LEAlertPanel.OPTION_NO)
                                {
                                    needPull = false;
                                }
                                holdon = false;
                            }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);

                            // Yields one frame at a time until the alert callback clears holdon,
                            // which holds the coroutine until the user answers.
                            while(holdon)
                            {
                                yield return null;
                            }
                        }
                    }
                }

                if(needPull)
                {
                    byte[] levelData = null;
                    byte[] snapshotData = null;

                    var levelFileId = levelInfo["confFiledId"].s;
                    yield return _cs.PullLevel(levelFileId, (bool pullDataSucc, byte[] data, string pullDataError)=>{
                        succ = pullDataSucc;
                        if(succ)
                        {
                            levelData = data;
                        }
                        else
                        {
                            error.Append("\nPull level data failed!");
                        }
                    });

                    var snapshotFileId = levelInfo["thumbnailFileId"].s;
                    yield return _cs.PullLevel(snapshotFileId, (bool pullSnapshotSucc, byte[] data, string pullSnapshotError)=>{
                        succ = pullSnapshotSucc;
                        if(succ)
                        {
                            snapshotData = data;
                        }
                        else
                        {
                            error.Append("\nPull Level Snapshot Failed!");
                        }
                    });

                    // The store is written only when both downloads returned bytes; the snapshot
                    // result is ANDed with the data result, so either write failing fails the
                    // pull.
                    if(levelData != null && snapshotData != null)
                    {
                        succ = _db.WriteLevelDataBytes(_model.version, level, levelData);
                        succ = _db.WriteLevelSnapshot(_model.version, level, snapshotData) && succ;
                    }
                    else
                    {
                        succ = false;
                    }
                }
                else
                {
                    // Nothing needed downloading, but the metadata below is still refreshed with
                    // the server's author, time and MD5.
                    succ = true;
                }

                if(succ)
                {
                    // 更新元数据
                    var lastAuthor = levelInfo["user"].s;
                    var lastTime = levelInfo["modifyTime"].i;

                    if(metaData != null)
                    {
                        if(lastAuthor != metaData["lastAuthor"].s)
                        {
                            metaData.Set("lastAuthor", lastAuthor);
                        }
                        if(lastTime != metaData["lastTime"].i)
                        {
                            metaData.Set("lastTime", lastTime);
                        }
                        // currMD5 moves to the server MD5 only when data was downloaded. Example:
                        // last=A, curr=B, server=C with the user keeping local data gives last=C,
                        // curr=B, so the level still counts as locally modified and can be pushed.
                        if(newMD5 != oldMD5)
                        {
                            metaData.Set("lastMD5", newMD5);
                            if(needPull)
                            {
                                metaData.Set("currMD5", newMD5);
                            }
                        }
                    }
                    else
                    {
                        // For first-time metadata both MD5s equal the server's, marking the level
                        // as unmodified.
                        metaData = MTJSONObject.CreateDict();
                        metaData.Add("lastAuthor", lastAuthor);
                        metaData.Add("lastTime", lastTime);
                        metaData.Add("lastMD5", newMD5);
                        metaData.Add("currMD5", newMD5);
                    }

                    succ = _db.WriteLevelMetaData(_model.version, level, metaData);
                }
            }

            // Only a real download into the open level needs a reopen; the in-memory model would
            // otherwise still show the old data.
            if(succ && needPull && IsCurrLevel(level))
            {
                // 刷新开着的此关卡的数据
                ReopenCurrentLevel();
            }

            if(!silent)
            {
                if(succ)
                {
                    LEAlertPanel.current.Show(string.Format("Pull level({0}) successfully!", level), 
                        0, null, LEAlertPanel.POS_INFO, TextAnchor.UpperCenter);
                }
                else
                {
                    var errMsg = string.Format("Pull level({0}) failed!", level);
                    if(error.Length > 0) errMsg += error.ToString();

                    LEAlertPanel.current.Show(errMsg, 
                        LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                }
            }

            if(callback != null) callback(succ, error.ToString());

            LEWaitingPanel.current.Hide();
        }

        public IEnumerator PullAllLevels(Action callback = null)
        {
            LEWaitingPanel.current.Show();

            MTJSONObject[] levelsInfo = null;
            // The success flag is ignored; a failed or empty list just skips the loop, and the
            // callback still runs.
            yield return _cs.GetLevels(_model.version, 0, (bool succ, MTJSONObject[] levels, string error)=>{
                levelsInfo = levels;
            }, false);
            
            if(levelsInfo != null && levelsInfo.Length > 0)
            {
                // The index only advances at the end of an iteration. A retry decrements it first,
                // so the same level is pulled again; for example, failing at i=2 and choosing Yes
                // goes to 1, then back to 2. Skip moves on, and Cancel breaks out.
                for(int i = 0, imax = levelsInfo.Length; i < imax; )
                {
                    LEWaitingPanel.current.SetProgressNumber(i + 1, imax);
                    var holdon = false;
                    var retry = false;
                    var stop = false;

                    var levelInfo = levelsInfo[i];
                    var level = levelInfo["level"].i;

                    // Pulls run silently, so the only alert shown for a failure is the
                    // retry/skip/stop choice, which defaults to skip.
                    yield return PullLevel(level, levelInfo, (bool succ, string error)=>{
                        if(!succ)
                        {
                            holdon = true;
                            LEAlertPanel.current.Show(string.Format("Pull level({0}) failed!\n[Yes] Retry  [No] Skip  [Cancel] Stop", level), 
                            LEAlertPanel.OPTION_YESNOCANCEL, (int optionType)=>{
                                if(optionType == LEAlertPanel.OPTION_YES)
                                {
                                    retry = true;
                                }
                                else if(optionType == LEAlertPanel.OPTION_NO)
                                {

                                }
                                else
                                {
                                    stop = true;
                                }
                                holdon = false;
                            }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
                        }
                    }, silent: true);

                    while(holdon)
                    {
                        yield return null;
                    }

                    if(retry)
                    {
                        i--;
                    }
                    else if(stop)
                    {
                        break;
                    }

                    i++;
                }
            }

            if(callback != null) callback();

            LEWaitingPanel.current.Hide();
            // The pull-all icon is cleared even when the loop was stopped early or some levels
            // were skipped.
            LELevelsPanel.current.pullAllAlertIcon.SetActive(false);
            mainUI.levelsAlertIcon.SetActive(LELevelsPanel.current.hasUpdate);
        }

        /// <summary>
        /// Uploads a level from the current version's store. A toVersion or toLevel of 0 or below
        /// means the same version or level; other targets let the level be saved under another
        /// version or id. Local metadata is updated only for a push to the level's own slot.
        /// </summary>
        public IEnumerator PushLevel(int level, Action<bool, string> callback = null, 
            bool silent = false, bool force = false, bool keepAuthor = false, int toVersion = 0, int toLevel = 0)
        {
            if(toVersion <= 0) toVersion = _model.version;
            if(toLevel <= 0) toLevel = level;
            var toCurrVer = toVersion == _model.version;
            var toSameLv = toLevel == level;

            LEWaitingPanel.current.Show();

            var succ = false;
            var error = new StringBuilder();

            // Data, snapshot and metadata must all exist; the checks are chained so each runs only
            // if the previous one passed.
            var hasData = _db.HasLevelData(_model.version, level);
            if(hasData)
            {
                hasData = _db.HasLevelSnapshot(_model.version, level);
            }
            if(hasData)
            {
                hasData = _db.HasLevelMetaData(_model.version, level);
            }

            if(hasData)
            {
                // Acts as a breakable block: every path ends in a break, so the body runs once.
                while(true)
                {
                    var levelData = _db.ReadLevelDataBytes(_model.version, level);
                    var snapshotData = _db.ReadLevelSnapshotBytes(_model.version, level);
                    var metaData = _db.ReadLevelMetaData(_model.version, level);

                    var dataBroken = levelData == null || snapshotData == null || metaData == null;
                    if(!dataBroken)
                    {
                        var lastMD5 = metaData["lastMD5"].s;
                        var currMD5 = metaData["currMD5"].s;
                        // A level unchanged since the last sync (currMD5 equals lastMD5) is
                        // reported as pushed without any request, unless force is set or the
                        // target is another version.
                        if(toCurrVer && !force && currMD5 == lastMD5)
                        {
                            succ = true;
                            break;
                        }

                        // The file's actual MD5 must match the currMD5 recorded at save time; a
                        // mismatch means the file changed outside the editor's save path, and the
                        // push is abandoned as broken.
                        var md5 = _db.GetLevelDataMD5(_model.version, level);
                        if(md5 != currMD5)
                        {
                            dataBroken = true;  // 当前文件MD5值与其元数据记录的MD5值不一致，表示数据被破坏
                        }
                    }

                    if(dataBroken)
                    {
                        error.Append("\nBroken level data!");
                        break;
                    }
                    else
                    {
                        // For a different target id, the level id inside the config is rewritten
                        // and re-serialized so the uploaded data names its new level.
                        if(!toSameLv)   // 要另存为一个新关卡，修改关卡Id，以避免上传错误
                        {
                            var levelConf = _db.ReadLevelData(_model.version, level);
                            LELevelModel.SetLevelId(levelConf, toLevel);

                            levelData = FileUtil.StringToByteArr(MTJSON.Serialize(levelConf), null);
                        }

                        var repush = false;
                        var lastAuthor = metaData["lastAuthor"].s;
                        var lastTime = metaData["lastTime"].i;

                        do
                        {
                            repush = false;

                            var holdon = false;
                            // keepAuthor sends the stored lastAuthor instead of the current user,
                            // unless it is empty. lastAuthor and lastTime also go to the server,
                            // which refuses with "Refuse" and its own current author and time when
                            // they are out of date.
                            var currAuthor = (keepAuthor && !string.IsNullOrEmpty(lastAuthor)) ? lastAuthor : _model.username;
                            yield return _cs.PushLevel(currAuthor, toVersion, toLevel, levelData, snapshotData, 
                            lastAuthor, lastTime, (bool pushSucc, MTJSONObject levelInfo, string pushError)=>{
                                succ = pushSucc;

                                var newAuthor = string.Empty;
                                var newTime = 0;
                                if(levelInfo != null)
                                {
                                    newAuthor = levelInfo["lastAuthor"].s;
                                    newTime = levelInfo["lastTime"].i;
                                }

                                if(succ)
                                {
                                    // Only a push to the level's own slot updates metadata.
                                    // Setting lastMD5 to currMD5 marks the level as synced, so the
                                    // next push is skipped until it is edited again.
                                    if(toCurrVer && toSameLv)
                                    {
                                        metaData.Set("lastAuthor", newAuthor);
                                        metaData.Set("lastTime", newTime);
                                        metaData.Set("lastMD5", metaData["currMD5"].s);
                                        _db.WriteLevelMetaData(_model.version, level, metaData);
                                    }
                                }
                                else if(pushError == "Refuse")
                                {
                                    // A refused push to the level's own slot asks whether to
                                    // overwrite someone else's change (default No). Yes repeats
                                    // the push with the server's author and time. Pushes to other
                                    // slots repeat the same way without asking.
                                    if(toCurrVer && toSameLv)
                                    {
                                        holdon = true;
                                        LEAlertPanel.current.Show(string.Format("Conflict - Level({0})\nThe server data has been modified by {1}. Do you want to override it?", level, newAuthor), 
                                        LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                                            if(optionType == LEAlertPanel.OPTION_YES)
                                            {
                                                repush = true;
                                                lastAuthor = newAuthor;
                                                lastTime = newTime;
                                            }

                                            holdon = false;
                                        }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
                                    }
                                    else
                                    {
                                        repush = true;
                                        lastAuthor = newAuthor;
                                        lastTime = newTime;
                                    }
                                }
                                else
                                {
                                    // Any other error ends the do-while with succ false, and the
                                    // error text is added to the message.
                                    error.Append("\n" + pushError);
                                }
                            });

                            while(holdon)
                            {
                                yield return null;
                            }

                        } while(repush);

                        break;
                    }
                }
            }
            else
            {
                error.Append("\nNo level data!");
            }

            // The result message names the target version and level when it is not the level's own
            // slot.
            if(!silent)
            {
                if(succ)
                {
                    if(toCurrVer && toSameLv){
                        LEAlertPanel.current.Show(string.Format("Push level({0}) successfully!", level), 
                            0, null, LEAlertPanel.POS_INFO, TextAnchor.UpperCenter);
                    } else {
                        LEAlertPanel.current.Show(string.Format("Save level({0}) for version({1}) level({2}) successfully!", 
                            level, toVersion, toLevel), 
                            0, null, LEAlertPanel.POS_INFO, TextAnchor.UpperCenter);
                    }
                }
                else
                {
                    string errMsg = null;
                    if(toCurrVer && toSameLv){
                        errMsg = string.Format("Push level({0}) failed!", level);
                    } else {
                        errMsg = string.Format("Save level({0}) for version({1}) level({2}) failed!", level, toVersion, toLevel);
                    }
                    if(error.Length > 0) errMsg += error.ToString();

                    LEAlertPanel.current.Show(errMsg, 
                        LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                }
            }

            if(callback != null) callback(succ, error.ToString());
            LEWaitingPanel.current.Hide();
        }

        /// <summary>
        /// Pushes every stored level of the current version with the same retry, skip or stop
        /// handling as PullAllLevels. force and keepAuthor are passed to each PushLevel unchanged.
        /// </summary>
        public IEnumerator PushAllLevels(Action callback = null, bool force = false, bool keepAuthor = false)
        {
            LEWaitingPanel.current.Show();
            
            var allLevelIds = _db.GetAllLevelIds(_model.version);
            for(int i = 0, imax = allLevelIds.Length; i < imax; )
            {
                LEWaitingPanel.current.SetProgressNumber(i + 1, imax);

                var holdon = false;
                var retry = false;
                var stop = false;

                var level = allLevelIds[i];
                yield return PushLevel(level, (bool succ, string error)=>{
                    if(!succ)
                    {
                        holdon = true;
                        LEAlertPanel.current.Show(string.Format("Push level({0}) failed!\n[Yes] Retry  [No] Skip  [Cancel] Stop", level), 
                        LEAlertPanel.OPTION_YESNOCANCEL, (int optionType)=>{
                            if(optionType == LEAlertPanel.OPTION_YES)
                            {
                                retry = true;
                            }
                            else if(optionType == LEAlertPanel.OPTION_NO)
                            {

                            }
                            else
                            {
                                stop = true;
                            }
                            holdon = false;
                        }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
                    }
                }, silent: true, force: force, keepAuthor: keepAuthor);
                
                while(holdon)
                {
                    yield return null;
                }

                // The retry decrement cancels the increment below, so the same level id is pushed
                // again.
                if(retry)
                {
                    i--;
                }
                else if(stop)
                {
                    break;
                }

                i++;
            }

            if(callback != null) callback();

            LEWaitingPanel.current.Hide();
        }

        #endregion

        #region MonoBehaviour functions

		/// <summary>
		/// Records the screen size for LateUpdate, decides standalone mode, builds the static model
		/// objects only on first use and registers this instance. When launched from the game, it
		/// also hides the cheat button and stops background music.
		/// </summary>
		void Awake(){
			// Allow to zoom with multitouch
			Input.multiTouchEnabled = true;
			
			// 保存下屏幕的分辨率
			this._screenWidth = Screen.width;
			this._screenHeight = Screen.height;

            _isStandaloneMode = !GameManager.Instance.isLaunched;
            if (_isStandaloneMode) {
				Debug.LogWarning("The level editor is running on standalone mode.\nYou can not test level.");
			}

			// A null _model marks the first start; later scenes reuse the existing model, store,
			// client and level model.
			if (_model == null) {
				_model = new LevelEditorModel ();
                _db = new LELevelDB();
                _cs = new LE_CS();
                _levelModel = new LELevelModel();

				_model.Init();
			}
			_current = this;

			// Level Editor 不能作为一个小游戏嵌在别的游戏中，启动时要做好相应的处理，关闭可能存在的其它元素
			if(!this._isStandaloneMode)
			{
				// 关闭cheat按钮
				if(Cheat.Current != null)
					Cheat.Current.gameObject.SetActive(false);
				
				// 关闭背景音乐
				if(SoundManager.Instance != null)
					SoundManager.Instance.StopBGMusic();
			}
		}
		
		/// <summary>
		/// Restores the cheat button to GameManager's cheat setting when leaving a launched editor.
		/// The static models are kept for the next time the editor opens.
		/// </summary>
		void OnDestroy(){
			_current = null;

			if(!this._isStandaloneMode)
			{
				if(Cheat.Current != null && GameManager.Instance != null){
					Cheat.Current.gameObject.SetActive(GameManager.Instance.IsCheat);
				}
			}
        }

        // Use this for initialization
        void Start () {
            // The grid rect must be computed before InitBoardBg, which sizes the background from
            // _gridCameraRect.
            Screen.orientation = ScreenOrientation.Portrait;

			// 隐藏Loading Tips
			var loadingTips = LoadingTips.Instance;
			if(loadingTips != null){
				loadingTips.Hide();
			}

            InitGridRect();
            InitBoardBg();

            // Without a username the login panel is shown and edit mode is not entered here.
            if(_model.username == null)
            {
                LELoginAndVersionSelect.current.ShowLogin(true);
            }
            else
            {
                InitEditMode();
            }
        }

        /// <summary>
        /// Compares the current screen size with the cached one every frame and rebuilds the layout
        /// only on a change. The grid is rescaled only when a level is open.
        /// </summary>
        private void LateUpdate() {
            int width = Screen.width;
			int height = Screen.height;
			if (width != this._screenWidth || height != this._screenHeight)
			{
				this._screenWidth = width;
				this._screenHeight = height;

                InitGridRect();         // 重置grid显示区域
                InitBoardBg();
                if(_levelModel.isValid){      // 重置grid大小和位置
                    grid.InitScaleRange();
					grid.InitSizeAndPosition();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Converts the UI strip height to camera units and gives the remaining height to the grid.
        /// Example: a camera 10 wide and 20 high with reference width 830 gives a strip of 5, a
        /// grid height of 15, a screen rect of 0.75 of Screen.height and a camera rect (-5, -10,
        /// 10, 15).
        /// </summary>
        private void InitGridRect()
		{
			float cameraWidth = cameraAdapter.cameraSize.width;
			float cameraHeight = cameraAdapter.cameraSize.height;

			CanvasScaler cs = ui.GetComponent<CanvasScaler>();
			float uiReferenceWidth = cs.referenceResolution.x;
			float uiHeight = UI_PIXEL_HEIGHT / uiReferenceWidth * cameraWidth;		// 下方UI区域，的高度（Camera 坐标）

			float gridCameraHeight = cameraHeight - uiHeight;			// 剩余区域的高度（Camera 坐标）

			_gridScreenRect = new Rect(0, 0, Screen.width, Screen.height * (gridCameraHeight / cameraHeight));
			_gridCameraRect = new Rect(-cameraWidth * 0.5f, -cameraHeight * 0.5f, cameraWidth, gridCameraHeight); 	// Camera 坐标
		}

        /// <summary>
        /// The sprite's world size is its pixel rect divided by pixelsPerUnit, and the scale
        /// stretches that to the grid rect, possibly unevenly. Example: a 200x400 sprite at 100
        /// pixels per unit is 2x4 units; a 10x15 grid area gives scale (5, 3.75), centred on the
        /// rect.
        /// </summary>
        private void InitBoardBg()
        {
            var bgSprite = boardBg.GetComponent<SpriteRenderer>().sprite;

            float spriteWidth = bgSprite.rect.width / bgSprite.pixelsPerUnit;
			float spriteHeight = bgSprite.rect.height / bgSprite.pixelsPerUnit;

            float w = _gridCameraRect.width / spriteWidth;
            float h = _gridCameraRect.height / spriteHeight;
            boardBg.transform.localScale = new Vector3(w, h, 1);

            var pos = boardBg.transform.localPosition;
            pos.x = _gridCameraRect.x + _gridCameraRect.width * 0.5f;
            pos.y = _gridCameraRect.y + _gridCameraRect.height * 0.5f;
            boardBg.transform.localPosition = pos;
        }

        /// <summary>
        /// Picks what to show in a fixed order. Coming back with testLevelConf set keeps the open
        /// level and rebuilds its grid. Then an editLevel above 0 opens that level, or rebuilds the
        /// grid if it is already open. Then an already open level is rebuilt. Then the model's last
        /// level and seed are opened. Otherwise the first stored level opens, or 1.
        /// </summary>
        private void InitEditMode(bool updatePullStatus = true)
        {
            if(testLevelConf == null)
			{
				// 打开关卡
				if(editLevel > 0) 
				{
					if(IsCurrLevel(editLevel))
					{
						grid.Init(_levelModel.grid);
					}
					else
					{
						OpenLevel(editLevel, -1);
					}
				} 
				else if(_levelModel.isValid)
				{
					grid.Init(_levelModel.grid);
				}
				else
				{
					var lastLevel = _model.lastLevel;
					if(lastLevel > 0)
					{
						OpenLevel(lastLevel, _model.lastSeed);
					}
					else
					{
						var firstLevelId = _db.GetFirstLevelId(_model.version);
						if(firstLevelId == 0) firstLevelId = 1;

						OpenLevel(firstLevelId);
					}
				}
			}
			else if(_levelModel.isValid)
			{
				grid.Init(_levelModel.grid);
			}

			mainUI.SetLevelInfo(_levelModel.id, _levelModel.seedId);

            // The hand-off statics are cleared after use so a later call does not repeat them.
            editLevel = 0;
            testLevelConf = null;
            testLevelSeed = -1;

            if(updatePullStatus)
            {
                UpdatePullStatus();
            }
        }

        // 新建关卡
        private void NewLevel(int level)
        {
            if(IsCurrLevel(level)) return;
            OpenLevel(level, -1);
        }

        // 新建种子
        private void NewSeed(int seed)
        {
            // AddNewSeed returns the seed id it actually used, and that id is opened.
            if(!_levelModel.isValid) return;
            var newSeed = _levelModel.AddNewSeed(seed);
            OpenLevel(_levelModel.id, newSeed);
        }

        // 保存当前打开的关卡
        private void DoSave(Action<bool> callback = null)
        {
            // The model's Save runs before its data is written, then the file is written.
            _levelModel.Save();

            bool succ = _db.WriteLevelData(_model.version, _levelModel.id, _levelModel.data);
            if(succ)
            {
                // A snapshot is taken only when saving seed 0 or when the level has none yet, so
                // once a seed-0 snapshot exists, saves of other seeds keep it. The board
                // background is hidden during capture.
                if(_levelModel.seedId == 0 || !_db.HasLevelSnapshot(_model.version, _levelModel.id))
                {
                    boardBg.SetActive(false);
                    var snapshotData = LETakePhotoForGrid.current.TakePhoto();
                    boardBg.SetActive(true);

                    succ = _db.WriteLevelSnapshot(_model.version, _levelModel.id, snapshotData);
                }
            }

            if(succ)
            {
                var metaData = _db.ReadLevelMetaData(_model.version, _levelModel.id);
                // New metadata starts with an empty lastMD5, so a never-synced level always
                // differs from its currMD5 and counts as modified.
                if(metaData == null)
                {
                    metaData = MTJSONObject.CreateDict();
                    metaData.Add("lastAuthor", string.Empty);
                    metaData.Add("lastTime", 0);
                    metaData.Add("lastMD5", string.Empty);
                }
                // currMD5 is recomputed from the file just written; PushLevel later compares the
                // file against it to detect broken data.
                metaData.Set("currMD5", _db.GetLevelDataMD5(_model.version, _levelModel.id));
                var succ2 = _db.WriteLevelMetaData(_model.version, _levelModel.id, metaData);
                // succ is always true at this point, so this assigns the metadata write result.
                if(succ2 != succ) succ = succ2;
            }

            if(succ)
            {
                LEAlertPanel.current.Show(string.Format("Save level({0}) successfully!", _levelModel.id), 
                    0, null, LEAlertPanel.POS_INFO, TextAnchor.UpperCenter);
            }
            else
            {
                LEAlertPanel.current.Show(string.Format("Save level({0}) failed!", _levelModel.id), 
                    LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
            }

            if(callback != null) callback(succ);
        }

        private void SaveAsLevel(int level, bool force = false)
        {
            // Saving as the open level is a plain save. Otherwise the model is moved to the new
            // id, written, and opened.
            if(IsCurrLevel(level))
            {
                Save();
                return;
            }

            if(force || !_db.HasLevelData(_model.version, level))
            {
                _levelModel.AsLevel(level);
                Save();
                OpenLevel(level);
            }
            else
            {
                // Overwriting existing level data needs confirmation (default No) unless force is
                // set.
                LEAlertPanel.current.Show(string.Format("Do you want to override Level({0}) ?", level), 
                    LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                        if(optionType == LEAlertPanel.OPTION_YES)
                        {
                            _levelModel.AsLevel(level);
                            Save();
                            OpenLevel(level);
                        }
                    }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
            }
        }

        private void SaveAsSeed(int seed)
        {
            // Same-seed saves go straight to Save. A seed the level already has needs confirmation
            // before AsSeed replaces it.
            if(seed == _levelModel.seedId)
            {
                Save();
                return;
            }

            if(!_levelModel.HasSeed(seed))
            {
                _levelModel.AsSeed(seed);
                Save();
                OpenLevel(_levelModel.id, seed);
            }
            else
            {
                LEAlertPanel.current.Show(string.Format("Do you want to override Seed({0}) ?", seed), 
                    LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                        if(optionType == LEAlertPanel.OPTION_YES)
                        {
                            _levelModel.AsSeed(seed);
                            Save();
                            OpenLevel(_levelModel.id, seed);
                        }
                    }, LEAlertPanel.OPTION_NO, TextAnchor.UpperCenter);
            }
        }

        private void DoResetLevel(int level, Action<bool> callback = null)
        {
            // lastMD5 is briefly set to currMD5 and written, so PullLevel sees no local edits,
            // skips the conflict prompt and downloads the server copy. Example: last=A, curr=B,
            // server=A becomes last=B, which differs from the server, so A is pulled. The
            // in-memory copy is then restored to the old lastMD5 for use if the pull fails.
            var metaData = _db.ReadLevelMetaData(_model.version, level);

            var lastMD5 = metaData["lastMD5"].s;
            var currMD5 = metaData["currMD5"].s;
            if(lastMD5 != currMD5)
            {
                metaData.Set("lastMD5", currMD5);
                _db.WriteLevelMetaData(_model.version, level, metaData);
                metaData.Set("lastMD5", lastMD5);
            }

            StartCoroutine(PullLevel(level, null, (bool succ, string error)=>{
                if(!succ)
                {
                    // "No level data" in the error means the server has no such level, so
                    // resetting means deleting the local-only level. Other failures write back the
                    // original metadata.
                    if(error.IndexOf("No level data") != -1)
                    {
                        succ = _db.DeleteLevel(_model.version, level);
                    }
                    else
                    {
                        _db.WriteLevelMetaData(_model.version, level, metaData);
                    }
                }

                if(succ)
                {
                    if(IsCurrLevel(level))
                    {
                        ReopenCurrentLevel();
                    }

                    LEAlertPanel.current.Show(string.Format("Reset level({0}) successfully!", level), 
                        0, null, LEAlertPanel.POS_INFO, TextAnchor.UpperCenter);
                }
                else
                {
                    LEAlertPanel.current.Show(string.Format("Reset level({0}) failed!", level), 
                        LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
                }

                if(callback != null) callback(succ);
            }, silent: false));
        }

        private void DoCopyLevel(int fromVersion, int fromLevel, int toLevel)
        {
            // The store copies from any version into the current version.
            var succ = _db.CopyLevel(fromVersion, fromLevel, _model.version, toLevel);
            if(succ)
            {
                // When the id changes, the copied config is rewritten with its new id, and currMD5
                // is updated to the rewritten file so PushLevel's integrity check still passes.
                if(fromLevel != toLevel)
                {
                    var levelConf = _db.ReadLevelData(_model.version, toLevel);
                    LELevelModel.SetLevelId(levelConf, toLevel);
                    _db.WriteLevelData(_model.version, toLevel, levelConf);
                    var metaData = _db.ReadLevelMetaData(_model.version, toLevel);
                    if(metaData != null)
                    {
                        metaData.Set("currMD5", _db.GetLevelDataMD5(_model.version, toLevel));
                        _db.WriteLevelMetaData(_model.version, toLevel, metaData);
                    }
                }

                if(IsCurrLevel(toLevel))
                {
                    ReopenCurrentLevel();
                }
            }

            string tip = null;
            // The message names both versions only when the source version is not the current one.
            if(fromVersion == _model.version)
            {
                tip = string.Format("Copy level({0}) to level({1}) {2}!", fromLevel, toLevel, 
                    succ ? "successfully" : "failed");
            }
            else
            {
                tip = string.Format("Copy version({0})-level({1}) To version({2})-level({3}) {4}!", 
                    fromVersion, fromLevel, _model.version, toLevel, succ ? "successfully" : "failed");
            }

            LEAlertPanel.current.Show(tip, LEAlertPanel.OPTION_OK, null, succ ? LEAlertPanel.POS_INFO : LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
        }

        private void DoDeleteLevel(int level, Action<bool> callback = null)
        {
            bool succ = _db.DeleteLevel(_model.version, level);
            if(succ)
            {
                // After deleting the open level, ReopenCurrentLevel finds no stored data and falls
                // back to the first stored level.
                if(IsCurrLevel(level))
                {
                    ReopenCurrentLevel();
                }

                LEAlertPanel.current.Show(string.Format("Delete level({0}) successfully!", level), 
                    0, null, LEAlertPanel.POS_INFO, TextAnchor.UpperCenter);
            }
            else
            {
                LEAlertPanel.current.Show(string.Format("Delete level({0}) failed!", level), 
                    LEAlertPanel.OPTION_OK, null, LEAlertPanel.POS_ERROR, TextAnchor.UpperCenter);
            }

            if(callback != null) callback(succ);
        }

        /// <summary>
        /// Mirrors the server's version flags into local metadata, writing only when the metadata
        /// is new or a flag changed. GetVersionPath(version, true) is called for every positive
        /// version whether or not metadata exists.
        /// </summary>
        private void UpdateVersions(MTJSONObject[] versionsInfo)
        {
            var minVersion = Int32.MaxValue;
            for(int i = 0, imax = versionsInfo.Length; i < imax; i++)
            {
                var versionInfo = versionsInfo[i];

                var version = versionInfo["confVersion"].i;
                if(version <= 0) continue;

                var isLocked = versionInfo.GetInt("lock", 0) == 1;
                var isVisible = versionInfo.GetInt("visible", 1) == 1;

                if(isVisible && version < minVersion)
                {
                    minVersion = version;
                }

                _db.GetVersionPath(version, true);

                var metaData = _db.ReadVersionMetaData(version);
                if(metaData == null)
                {
                    metaData = MTJSONObject.CreateDict();
                    metaData.Add("isLocked", isLocked);
                    metaData.Add("isVisible", isVisible);
                    _db.WriteVersionMetaData(version, metaData);
                }
                else if(isLocked != metaData["isLocked"].b || isVisible != metaData["isVisible"].b)
                {
                    metaData.Set("isLocked", isLocked);
                    metaData.Set("isVisible", isVisible);
                    _db.WriteVersionMetaData(version, metaData);
                }
            }

            // Local versions older than the smallest visible server version are hidden. Example:
            // visible server versions 4 and 5 hide local 2 and 3. If no server version is visible,
            // nothing is hidden.
            if(minVersion != Int32.MaxValue)
            {
                var allVers = _db.GetAllVersions();
                for(int i = 0, imax = allVers.Length; i < imax; i++)
                {
                    var ver = allVers[i];
                    if(ver < minVersion)
                    {
                        var metaData = _db.ReadVersionMetaData(ver);
                        if(metaData["isVisible"].b)
                        {
                            metaData.Set("isVisible", false);
                            _db.WriteVersionMetaData(ver, metaData);
                        }
                    }
                }
            }
        }

        private bool IsVersionEditable(int version)
        {
            var metaData = _db.ReadVersionMetaData(version);
            if(metaData != null)
            {
                var isLocked = metaData["isLocked"].b;
                var isVisible = metaData["isVisible"].b;

                return !isLocked && isVisible;
            }

            return true;
        }

        private void CloseCurrentVersion()
        {
            // Besides the level, the levels panel and both update icons are reset, since they
            // described the old version.
            CloseCurrentLevel();
            LELevelsPanel.current.Reset();
            mainUI.levelsAlertIcon.SetActive(false);
            LELevelsPanel.current.pullAllAlertIcon.SetActive(false);
        }

        /// <summary>
        /// Opens each stored level at seed 0 and saves it, so DoSave also retakes every snapshot.
        /// The 0.5 s waits let frames pass after opening before the capture and after each save.
        /// </summary>
        private IEnumerator SaveAllLevels()
        {
            CloseCurrentLevel();
            var allLevelIds = _db.GetAllLevelIds(_model.version);

            for(int i = 0, imax = allLevelIds.Length; i < imax; ++i)
            {
                var levelId = allLevelIds[i];

                OpenLevel(levelId, 0);
                yield return new WaitForSeconds(0.5f);

                DoSave();
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Writes to persistentDataPath/&lt;version&gt;: a Seeds/seeds_&lt;id&gt;.conf per level
        /// (for example Seeds/seeds_3.conf) with the id and that level's seeds, plus levels.conf
        /// with all configs minus their seeds.
        /// </summary>
        private void ExportAllLevels()
        {
            var exportPath = Path.Combine(Application.persistentDataPath, _model.version.ToString());
            var seedPath = Path.Combine(exportPath, "Seeds");
            if(!Directory.Exists(seedPath))
            {
                Directory.CreateDirectory(seedPath);
            }

            var exportLevels = MTJSONObject.CreateDict();
            var levels = MTJSONObject.CreateList();
            exportLevels.Add("levels", levels);

            var exportSeeds = MTJSONObject.CreateDict();
            exportSeeds.Add("id", 0);
            exportSeeds.Add("seeds", null);

            var allLevelIds = _db.GetAllLevelIds(_model.version);
            for(int i = 0, imax = allLevelIds.Length; i < imax; i++)
            {
                var level = allLevelIds[i];
                var levelConf = _db.ReadLevelData(_model.version, level);

                // A single exportSeeds dictionary is reused; it is serialized before the next
                // level overwrites its id and seeds.
                exportSeeds.Set("id", level);
                exportSeeds.Set("seeds", levelConf["seeds"]);
                var filePath = Path.Combine(exportPath, "Seeds/seeds_" + level + ".conf");
                FileUtil.WriteAllText(filePath, MTJSON.Serialize(exportSeeds), null);

                levelConf.Remove("seeds");

                levels.Add(levelConf);
            }

            string confPath = Path.Combine(exportPath, "levels.conf");
            FileUtil.WriteAllText(confPath, MTJSON.Serialize(exportLevels), null);
        }

        private void AsNewVersion(int newVersion)
        {
            // Copies the whole current version's directory and its version metadata to the new
            // number, then switches to it. SetCurrentVersion switches only if the copied metadata
            // leaves the new version unlocked and visible.
            if(_model.version == newVersion) return;

            var thisPath = _db.GetVersionPath(_model.version, false);
            var thatPath = _db.GetVersionPath(newVersion, true);

            FileUtil.CopyDirectory(thisPath, thatPath, "*", false, true);

            _db.WriteVersionMetaData(newVersion, _db.ReadVersionMetaData(_model.version));

            SetCurrentVersion(newVersion);

            LEAlertPanel.current.Show(string.Format("Push new version({0}) data to server now?", newVersion), 
                            LEAlertPanel.OPTION_YESNO, (int optionType)=>{
                                if(optionType == LEAlertPanel.OPTION_YES)
                                {
                                    // A forced push with keepAuthor uploads every level, even
                                    // unchanged ones, and keeps each level's last author where one
                                    // is stored.
                                    StartCoroutine(PushAllLevels(null, true, true));
                                }
                            }, LEAlertPanel.OPTION_YES, TextAnchor.UpperCenter);
        }

        #endregion
    }
}
