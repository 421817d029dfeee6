/*
 * Drives automated playtests. StartTest picks a level and loads it, and the level calls
 * OnLevelStart. Update then keeps making simulated swaps until moves run out, and OnLevelEnd
 * tallies the result and either loads the next play or calls StopTest. Per-level counts of plays,
 * wins and summed left moves live in _data, keyed by the level number as text. Save writes them to
 * a JSON file under the persistent data folder after every play, and the name-list, level-range,
 * upload and delete methods work on those saved files by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using QuabeRex.Utils;

/// <summary>
/// The auto-play robot: plays levels by itself (LevelController.DoSimSwap) and records how each
/// play ended. Single-level mode plays the current level TestTimes times; multi-level mode plays
/// each level from the current one up to EndLevel once, giving up to -MinLeftSteps extra moves.
/// Results are kept as named test data files that can be uploaded to the robot server.
/// </summary>
public class LevelRobot : MonoBehaviour
{
    public static string appId = string.Empty;
    public static string signKey = string.Empty;
    public static string baseUrl = string.Empty;
    public static bool IsTesting;
    /// <summary>
    /// How long, in seconds, the board must sit out of moves but basically operable before the
    /// robot treats the play as stuck.
    /// </summary>
    private const float StuckSeconds = 3f;
    private static LevelRobot _instance;

    public bool IsSingleLevelMode = true;
    public int TestTimes = 10;
    public string TestId = string.Empty;
    public int EndLevel = 1;
    public int MinLeftSteps;

    private int _level;
    private int _plays;
    /// <summary>
    /// Moves granted so far in the current play by the stuck handler in Update; reset by
    /// OnLevelStart.
    /// </summary>
    private int _extraMoves;
    /// <summary>
    /// True only between OnLevelStart and the end of that play; it gates both Update and
    /// OnLevelEnd, so one play is counted once.
    /// </summary>
    private bool _inLevel;
    private float _stuckTime;
    private string _dataName;
    private MTJSONObject _data;
    private string _singleResult = "-";

    public static LevelRobot Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("LevelRobot");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<LevelRobot>();
            }
            return _instance;
        }
    }

    private static string DataFolder
    {
        get { return Application.persistentDataPath + "/robot/"; }
    }

    public void StartTest()
    {
        GameManager game = GameManager.Instance;
        // With no current level, testing starts at the first level past the user's highest one;
        // for example, a highest level of 41 gives 42.
        _level = game.currLevel > 0 ? game.currLevel : game.User.CurrMaxLevel + 1;
        _plays = 0;
        // Single-level runs get a fresh name from the level and the seconds timestamp, so each run
        // writes its own file. Multi-level runs reuse TestId and overwrite that file.
        _dataName = IsSingleLevelMode ? "L" + _level + "-" + TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds) : TestId;
        _data = MTJSONObject.CreateDict();
        IsTesting = true;
        game.GotoLevelScene(_level, LevelLaunchSource.Normal);
    }

    public void StopTest()
    {
        // Makes a second call a no-op; only the first one saves the data collected so far.
        if (!IsTesting)
            return;
        IsTesting = false;
        _inLevel = false;
        Save();
    }

    public void OnLevelStart()
    {
        _inLevel = true;
        _stuckTime = 0f;
        _extraMoves = 0;
    }

    /// <summary>Records one play (leftSteps below 0 counts the extra moves used) and starts the next.</summary>
    public void OnLevelEnd(bool win, int leftSteps)
    {
        if (!IsTesting || !_inLevel)
            return;
        _inLevel = false;
        _plays++;
        // A win keeps the moves left when the level was complete (the level log's), not those the
        // win bonus has spent since.
        if (win)
            leftSteps = LevelController.Current.levelLog.moveStepLeft;
        MTJSONObject entry = _data.Get(_level.ToString());
        if (entry == null)
        {
            entry = MTJSONObject.CreateDict();
            _data.Set(_level.ToString(), entry);
        }
        entry.Set("plays", entry.GetInt("plays", 0) + 1);
        entry.Set("wins", entry.GetInt("wins", 0) + (win ? 1 : 0));
        // Only wins add to leftSteps, less the extra moves granted: a win with 0 moves left after
        // 2 extra moves adds -2.
        entry.Set("leftSteps", entry.GetInt("leftSteps", 0) + (win ? leftSteps - _extraMoves : 0));
        if (IsSingleLevelMode)
        {
            _singleResult = PassRate(entry);
            if (_plays >= TestTimes)
            {
                StopTest();
                return;
            }
        }
        else if (++_level > EndLevel)
        {
            StopTest();
            return;
        }
        // Saving after each play keeps the results of an interrupted run on disk.
        Save();
        GameManager.Instance.GotoLevelScene(_level, LevelLaunchSource.Normal);
    }

    void Update()
    {
        LevelController controller = LevelController.Current;
        if (!IsTesting || !_inLevel || controller == null || controller.level == null)
            return;
        // While the board accepts input, the robot makes one simulated swap per frame, and any
        // such activity clears the stuck timer.
        if (controller.IsOperatable(false))
        {
            _stuckTime = 0f;
            controller.DoSimSwap();
            return;
        }
        // The timer only runs while no moves are left and the board is basically operable. It is
        // not cleared on these early returns, so it keeps its count meanwhile.
        if (controller.level.moves > 0 || !controller.IsOperableBasically())
            return;
        _stuckTime += Time.deltaTime;
        if (_stuckTime < StuckSeconds)
            return;
        _stuckTime = 0f;
        // Multi-level mode may grant up to -MinLeftSteps extra moves, one per stuck period.
        // MinLeftSteps -3 allows 3; MinLeftSteps 0 or more allows none, and the play is scored as
        // a loss.
        if (!IsSingleLevelMode && _extraMoves < -MinLeftSteps)
        {
            _extraMoves++;
            controller.level.moves += 1;
        }
        else
        {
            OnLevelEnd(false, 0);
        }
    }

    private static string PassRate(MTJSONObject entry)
    {
        int plays = entry.GetInt("plays", 0), wins = entry.GetInt("wins", 0);
        // The percent is an integer, rounded down: 7 wins of 9 plays gives "77% (7/9)".
        return plays == 0 ? "-" : (wins * 100 / plays) + "% (" + wins + "/" + plays + ")";
    }

    private void Save()
    {
        if (string.IsNullOrEmpty(_dataName) || _data == null)
            return;
        Directory.CreateDirectory(DataFolder);
        File.WriteAllText(DataFolder + _dataName + ".json", _data.ToString());
    }

    public string GetSingleLevelTestResult()
    {
        return _singleResult;
    }

    public string[] GetAllTestDataNames()
    {
        if (!Directory.Exists(DataFolder))
            return new string[0];
        string[] files = Directory.GetFiles(DataFolder, "*.json");
        // Ordinal sort gives a culture-independent order of the full paths.
        Array.Sort(files, StringComparer.Ordinal);
        return Array.ConvertAll(files, f => Path.GetFileNameWithoutExtension(f));
    }

    private MTJSONObject Load(string name)
    {
        string path = DataFolder + name + ".json";
        return File.Exists(path) ? MTJSON.Deserialize(File.ReadAllText(path), true) : null;
    }

    public string GetTestDataLevelRange(string name)
    {
        MTJSONObject data = Load(name);
        int min = int.MaxValue, max = int.MinValue;
        if (data != null && data.isDict)
        {
            foreach (string key in data.dict.Keys)
            {
                int level;
                if (int.TryParse(key, out level))
                {
                    min = Math.Min(min, level);
                    max = Math.Max(max, level);
                }
            }
        }
        // With no numeric keys, min stays above max and the result is "-". Levels 5 and 9 give
        // "5-9", and a single level 5 gives "5".
        return min > max ? "-" : min == max ? min.ToString() : min + "-" + max;
    }

    public void UploadTestData(string name, Action<bool, string> callBack)
    {
        MTJSONObject data = Load(name);
        if (data == null)
        {
            callBack(false, "no test data " + name);
            return;
        }
        StartCoroutine(Upload(name, data, callBack));
    }

    private IEnumerator Upload(string name, MTJSONObject data, Action<bool, string> callBack)
    {
        MTJSONObject body = MTJSONObject.CreateDict();
        body.Set("appId", appId);
        body.Set("name", name);
        body.Set("levels", data);
        string text = body.ToString();
        Dictionary<string, string> headers = new Dictionary<string, string>();
        // The sign header is the MD5 of the exact body text followed by signKey, so the body must
        // not change after signing.
        headers["sign"] = MTSecurity.Md5Sum(text + signKey);
        headers["Content-Type"] = "application/json";
        WWW www = new WWW(baseUrl + "upload?name=" + WWW.EscapeURL(name), Encoding.UTF8.GetBytes(text), headers);
        yield return www;
        bool succ = string.IsNullOrEmpty(www.error);
        callBack(succ, succ ? "上传成功" : www.error);
    }

    public void DeleteTestData(string name, Action<bool, string> callBack)
    {
        string path = DataFolder + name + ".json";
        bool exists = File.Exists(path);
        if (exists)
            File.Delete(path);
        callBack(exists, exists ? string.Empty : "no test data " + name);
    }
}
