/*
 * Keeps two pieces of per-user saved state. LTSStatus holds counters and timestamps; for the
 * current user, most of its setters flag user data as dirty. QuestModel is a quest board that
 * shows up to three quests at a time, drawn from priority groups in QuestConfig. Gameplay calls
 * such as AddJelly, AddColorAndOther, AddLevel and AddStars feed counts into each showing
 * QuestItemData, which passes them to its ItemPair targets and tracks completion. Both classes
 * round-trip through MTJSONObject; QuestModel loading rebuilds every quest from config through
 * Reset before it applies saved entries by table id, and a version number decides whether synced
 * server data replaces local data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeRex;
using QuabeRex.Utils;
using System.Text;

/// <summary>
/// Counters and timestamps saved with the user. When _currUser is true, every setter except
/// TriggerSource's calls MarkUserDataIsDirty, so a change through a property gets saved, while
/// writes to the fields directly (Reset) do not.
/// </summary>
[Serializable]
 public class LTSStatus {

     private long _lastTimeBoxAutoShow;
	private long _lastTimeLtsUpdated;
	private long _lastTimeHolidayLtsFinished;
	private int  _currentLtsItemId;
	private int  _count;
	private int _maxLevelFailCount;
	private int _triggerSource;

	/// <summary>
	/// Chosen at construction and never changed; it decides whether setters reach the GameManager
	/// singleton and ModelBinder.
	/// </summary>
	private bool _currUser;

	public LTSStatus(bool currUser)
	{
		_currUser = currUser;
	}

	public long LastTimeLtsUpdated {
		get {
			return _lastTimeLtsUpdated;
		}
		set {
			_lastTimeLtsUpdated = value;
			if (_currUser) {
				GameManager.Instance.MarkUserDataIsDirty ();
			}
		}
	}

	public long LastTimeHolidayLtsFinsihed {
		get {
			return _lastTimeHolidayLtsFinished;
		}
		set {
			_lastTimeHolidayLtsFinished = value;
			if (_currUser) {
				GameManager.Instance.MarkUserDataIsDirty ();
			}
		}
	}
	public long LastTimeBoxAutoShow {
		get {
			return _lastTimeBoxAutoShow;
		}
		set {
			_lastTimeBoxAutoShow  = value;
			if (_currUser) {
				GameManager.Instance.MarkUserDataIsDirty ();
			}
		}
	}


	public int LtsCount {
		get {
			return _count;
		}
		set {
			_count = value;
			if (_currUser) {
				GameManager.Instance.MarkUserDataIsDirty ();
			}
		}
	}


	public int CurrentLtsItemId {
		get {
			return _currentLtsItemId;
		}
		set {
			_currentLtsItemId = value;
			if (_currUser) {
				GameManager.Instance.MarkUserDataIsDirty ();
			}
		}
	}

	public int CurrMaxLevelFailCount {
		get {
			return _maxLevelFailCount;
		}
		set {
			_maxLevelFailCount = value;
			if (_currUser) {
				GameManager.Instance.MarkUserDataIsDirty ();
				// Besides marking data dirty, this setter pushes the new fail count to ModelBinder
				// listeners under the OnMaxLevelFailed key, and only for the current user.
				ModelBinder.OnPropChanged (ModelPropKey.OnMaxLevelFailed.ToString (), _maxLevelFailCount);
			}
		}
	}

	public int TriggerSource {
		get {
			return _triggerSource;
		}
		set {
			// Unlike the other setters, this one does not mark user data dirty, so a change here
			// alone is saved only when something else triggers a save.
			_triggerSource = value;
		}
	}



	public void Reset()
	{
		// Timestamps and the item id reset to -1 and counters to 0. Fields are written directly,
		// so no dirty flag or ModelBinder event fires.
		_lastTimeLtsUpdated = -1;
		_currentLtsItemId = -1;
		_count = 0;
		_maxLevelFailCount = 0;
		_triggerSource = 0;
		_lastTimeBoxAutoShow = -1;
		_lastTimeHolidayLtsFinished = -1;
	}

	public void DeserializeFromJson(MTJSONObject curJson, bool sync)
	{
		// Each key falls back to the property's present value when it is absent. Every assignment
		// goes through a setter, so loading into the current user's object marks data dirty and
		// raises the fail-count event.
		this.LtsCount       	= curJson.GetInt("count", LtsCount);
		this.CurrentLtsItemId 	= curJson.GetInt("id", CurrentLtsItemId);
		// This value is read as a string and parsed with Convert.ToInt64; a non-numeric string
		// throws FormatException.
		this.LastTimeLtsUpdated = Convert.ToInt64(curJson.GetString("lastTime", LastTimeLtsUpdated.ToString()));
		this.CurrMaxLevelFailCount	= curJson.GetInt("maxLevelFailCount" ,CurrMaxLevelFailCount);
		this.TriggerSource		= curJson.GetInt("triggerSource", TriggerSource);
		this.LastTimeBoxAutoShow = curJson.GetLong("lastTimeAutoShow", LastTimeBoxAutoShow);
		this.LastTimeHolidayLtsFinsihed = curJson.GetLong("lastTimeHolidayLtsFinished", LastTimeHolidayLtsFinsihed);

	}

	public MTJSONObject SerializeToJson(bool justSyncData)
	{
		// Key names here must match those read in DeserializeFromJson for the values to survive a
		// round trip.
		MTJSONObject json = MTJSONObject.CreateDict();
		json.Set("count", _count);
		json.Set("id", _currentLtsItemId);
		json.Set("lastTime", _lastTimeLtsUpdated);
		json.Set("maxLevelFailCount",_maxLevelFailCount);
		json.Set("triggerSource",_triggerSource);
		json.Set("lastTimeAutoShow",_lastTimeBoxAutoShow);
		json.Set("lastTimeHolidayLtsFinished",_lastTimeHolidayLtsFinished);
		return json;
	}

	public override string ToString ()
	{
		return string.Format ("[LTSStatus: LastTimeLtsUpdated={0}, LtsCount={1}, CurrentLtsItemId={2} MaxLevelFail={3} TriggerSource={4} lastTimeHloiday ={5}]", 
			this.LastTimeLtsUpdated, this.LtsCount, this.CurrentLtsItemId, CurrMaxLevelFailCount, TriggerSource ,LastTimeHolidayLtsFinsihed);
	}
}

/// <summary>
/// Quest board state. Reset builds one QuestItemData per configured quest, grouped by priority key,
/// and indexes them by config id. showingItems holds the up-to-three active quests, and gameplay
/// Add calls fan out to them. Serialization writes only the span of quests between the first
/// unfinished one and the last showing or started one.
/// </summary>
[Serializable]
public class QuestModel
{
    /// <summary>
    /// One quest goal: a target type, a required amount and progress. Negative input is held as a
    /// debt in negativeCount that must be paid off before progress moves again.
    /// </summary>
    public class ItemPair
    {
        private QuestItemConfig config;
        public QuestIllustrationEnum type;
        public bool completed;
        public int negativeCount;
        public int current;
        public int target;
        public string illustration;

        public ItemPair(QuestItemConfig config, QuestIllustrationEnum type, int target, string illustration)
        {
            this.config = config;
            this.type = type;
            this.target = target;
            this.current = 0;
            this.negativeCount = 0;
            this.illustration = illustration;
        }

        /// <summary>
        /// 添加、完成任务之后返回true
        /// </summary>
        public bool Add(int count)
        {
            // Example with target 5 and current 2: Add(-3) leaves negativeCount -3 and returns
            // false; Add(2) brings it to -1 with no progress; Add(4) brings it to 3, so 3 is moved
            // into current (now 5), the debt is cleared and the goal completes, returning true. A
            // payment that lands exactly on 0 adds nothing to current. Once completed, all further
            // input is ignored.
            if (this.completed)
            {
                return false;
            }
            if (count < 0)
            {
                this.negativeCount += count;
                return false;
            }
            if (this.negativeCount == 0)
            {
                this.current += count;
                if (this.current >= this.target)
                {
                    this.completed = true;
                    return true;
                }
            }
            if (this.negativeCount < 0)
            {
                this.negativeCount += count;
                if (this.negativeCount > 0)
                {
                    this.current += negativeCount;
                    this.negativeCount = 0;
                    if (this.current >= this.target)
                    {
                        this.completed = true;
                        return true;
                    }
                }
            }
            return false;
        }

    }
    /// <summary>
    /// Runtime state of one configured quest: up to three targets, how many rounds remain, and
    /// which showing slot it occupies (showIndex 1 to 3, 0 when not showing).
    /// </summary>
    [Serializable]
    public class QuestItemData
    {
        public QuestItemConfig config;

        public int showIndex;
        public bool isNew = true;//在界面上闪烁
        private bool _completed;
        public int remainingTimes;//剩余进行次数


        public ItemPair target1;
        public ItemPair target2;
        public ItemPair target3;

        public QuestItemData()
        {
        }

        public QuestItemData(QuestItemConfig config)
        {
            this.config = config;
            // Each non-null config target gets its own ItemPair. Targets missing from config stay
            // null, and later code checks for null before using target2 and target3.
            this.remainingTimes = config.times;
            if (config.target1 != null)
            {
                this.target1 = new ItemPair(config, config.target1.type, config.num1, config.target1.illustration);
            }
            if (config.target2 != null)
            {
                this.target2 = new ItemPair(config, config.target2.type, config.num2, config.target2.illustration);
            }
            if (config.target3 != null)
            {
                this.target3 = new ItemPair(config, config.target3.type, config.num3, config.target3.illustration);
            }
        }

        public void Track(TrackQuestAction action)
        {
            // The config id is reported one-based, together with the current round number and the
            // reward string.
            Tracker.Instance.TrackQuest(config.id + 1, CurTimeCount(), action, UnionRewardStr());
        }
        public int CurTimeCount()
        {
            // A one-based round number. For example, times 3 and remainingTimes 3 gives round 1;
            // after two rounds are used up, remainingTimes is 1 and this returns 3.
            return this.config.times - this.remainingTimes + 1;
        }
        public string UnionRewardStr()
        {
            return this.config.rewardConfig.rewardsStr;
        }
        /// <summary>
        /// Used to keep two showing quests from chasing the same target type. this.target1 is
        /// compared only with other.target1, while this.target2 and this.target3 are each compared
        /// with all of other's targets. Both target1 values are dereferenced without a null check.
        /// An item compared with itself always returns true.
        /// </summary>
        public bool HasSameTargetWith(QuestItemData other)
        {
            if (this.target1.type == other.target1.type)
            {
                return true;
            }
            if (this.target2 != null)
            {
                if (other.target1.type == this.target2.type)
                {
                    return true;
                }
                if (other.target2 != null && other.target2.type == this.target2.type)
                {
                    return true;
                }
                if (other.target3 != null && other.target3.type == this.target2.type)
                {
                    return true;
                }
            }
            if (this.target3 != null)
            {
                if (other.target1.type == this.target3.type)
                {
                    return true;
                }
                if (other.target2 != null && other.target2.type == this.target3.type)
                {
                    return true;
                }
                if (other.target3 != null && other.target3.type == this.target3.type)
                {
                    return true;
                }
            }
            return false;
        }
        public bool completed
        {
            get
            {
                // The value latches: once every non-null target is completed, true is cached in
                // _completed and returned from then on. An item with no targets at all reports
                // completed on first read.
                if (this._completed)
                {
                    return this._completed;
                }
                if (this.target1 != null && !this.target1.completed)
                {
                    return this._completed;
                }
                if (this.target2 != null && !this.target2.completed)
                {
                    return this._completed;
                }
                if (this.target3 != null && !this.target3.completed)
                {
                    return this._completed;
                }
                this._completed = true;
                return this._completed;
            }
            set
            {
                this._completed = value;
            }
        }

        public void Add(QuestIllustrationEnum type, int count)
        {
            // This reads the backing field, not the property, so an item whose targets all
            // finished but whose property was never read is not stopped here. It is stopped by the
            // per-target completed checks below.
            if (this._completed)
            {
                return;
            }
            bool hasClompleted = false;
            if (this.target1 != null && !this.target1.completed && this.target1.type == type)
            {
                // Add is called before the || so that every matching target receives the count,
                // even after an earlier target in this call has already completed.
                hasClompleted = this.target1.Add(count) || hasClompleted;
            }
            if (this.target2 != null && !this.target2.completed && this.target2.type == type)
            {
                hasClompleted = this.target2.Add(count) || hasClompleted;
            }
            if (this.target3 != null && !this.target3.completed && this.target3.type == type)
            {
                hasClompleted = this.target3.Add(count) || hasClompleted;
            }
            // Completion is tracked only in the call where a target finished and the whole item is
            // now complete, so a quest reports Complete once. Setting isNew makes it flash again
            // on the board.
            if (hasClompleted && this.completed)
            {
                this.Track(TrackQuestAction.Complete);
                isNew = true;
            }
        }
        public void Clear()
        {
            this.isNew = false;
            this.showIndex = 0;
            // ClearProgress logs any leftover debt without clearing it, and ClearNegativeCount
            // logs it again and then zeroes it. A target still in debt is therefore logged twice
            // here.
            this.ClearProgress();
            this.ClearNegativeCount();
            this._completed = false;
        }
        /// <summary>
        /// Resets current and completed on each present target but leaves negativeCount untouched.
        /// </summary>
        public void ClearProgress()
        {
            if (this.target1 != null)
            {
                if (this.target1.negativeCount != 0)
                {
                    UnityEngine.Debug.LogError(this.target1.type + " count is navigate, value is " + this.target1.negativeCount);
                }
                this.target1.completed = false;
                this.target1.current = 0;
            }
            if (this.target2 != null)
            {
                if (this.target2.negativeCount != 0)
                {
                    UnityEngine.Debug.LogError(this.target2.type + " count is navigate, value is " + this.target2.negativeCount);
                }
                this.target2.completed = false;
                this.target2.current = 0;
            }
            if (this.target3 != null)
            {
                if (this.target3.negativeCount != 0)
                {
                    UnityEngine.Debug.LogError(this.target3.type + " count is navigate, value is " + this.target3.negativeCount);
                }
                this.target3.completed = false;
                this.target3.current = 0;
            }
        }
        public void ClearNegativeCount()
        {
            if (this.target1 != null)
            {
                if (this.target1.negativeCount != 0)
                {
                    UnityEngine.Debug.LogError(this.target1.type + " count is navigate, value is " + this.target1.negativeCount);
                }
                this.target1.negativeCount = 0;
            }
            if (this.target2 != null)
            {
                if (this.target2.negativeCount != 0)
                {
                    UnityEngine.Debug.LogError(this.target2.type + " count is navigate, value is " + this.target2.negativeCount);
                }
                this.target2.negativeCount = 0;
            }
            if (this.target3 != null)
            {
                if (this.target3.negativeCount != 0)
                {
                    UnityEngine.Debug.LogError(this.target3.type + " count is navigate, value is " + this.target3.negativeCount);
                }
                this.target3.negativeCount = 0;
            }
        }

        public void DeserializeFromJson(MTJSONObject curJson, bool sync)
        {
            this.isNew = curJson.GetBool("isNew", false);
            this.remainingTimes = curJson.GetInt("remainingTimes", 0);
            // A quest with no rounds left is saved with only isNew, tableIndex and remainingTimes,
            // so the rest is skipped. showIndex stays as Reset left it.
            if (remainingTimes == 0)
            {
                return;
            }
            this.showIndex = curJson.GetInt("showIndex", 0);
            this._completed = curJson.GetBool("completed", false);
            // Saved progress is replayed through ItemPair.Add on targets that are still fresh
            // after Reset. A stored value at or above the target therefore completes that goal on
            // load. Negative debt is not saved, so none is restored.
            if (this.showIndex > 0 && !this._completed)
            {
                if (this.target1 != null)
                {
                    this.target1.Add(curJson.GetInt("target1", 0));
                }
                if (this.target2 != null)
                {
                    this.target2.Add(curJson.GetInt("target2", 0));
                }
                if (this.target3 != null)
                {
                    this.target3.Add(curJson.GetInt("target3", 0));
                }
            }
        }

        /// <summary>
        /// Writes only what the state needs: finished quests and quests that are not showing stop
        /// after remainingTimes, completed showing quests stop after the completed flag, and only
        /// active quests store each target's current progress.
        /// </summary>
        public MTJSONObject SerializeToJson(bool justSyncData)
        {
            MTJSONObject json = MTJSONObject.CreateDict();
            json.Set("isNew", this.isNew);
            json.Set("tableIndex", this.config.id);
            json.Set("remainingTimes", this.remainingTimes);
            if (remainingTimes == 0)
            {
                return json;
            }
            if (this.showIndex <= 0)
            {
                return json;
            }
            json.Set("showIndex", this.showIndex);
            json.Set("completed", this._completed);
            if (this._completed)
            {
                return json;
            }
            if (this.target1 != null)
            {
                json.Set("target1", this.target1.current);
            }
            if (this.target2 != null)
            {
                json.Set("target2", this.target2.current);
            }
            if (this.target3 != null)
            {
                json.Set("target3", this.target3.current);
            }
            return json;
        }

    }
    /// <summary>
    /// Lookup by config id, filled in Reset. It assumes ids run from 0 to the quest count minus 1.
    /// A larger id throws, and a duplicate id overwrites an entry.
    /// </summary>
    public QuestItemData[] allQuestDataId;

    /// <summary>
    /// Colors missing from this map are ignored by AddJelly.
    /// </summary>
    private static Dictionary<ElementColor, QuestIllustrationEnum> colorToQuest = new Dictionary<ElementColor, QuestIllustrationEnum>() {
        {ElementColor.Red,QuestIllustrationEnum.redJelly},
        {ElementColor.Blue,QuestIllustrationEnum.blueJelly},
        {ElementColor.Yellow,QuestIllustrationEnum.yellowJelly},
        {ElementColor.Green,QuestIllustrationEnum.greenJelly},
        {ElementColor.Purple,QuestIllustrationEnum.purpleJelly},
        {ElementColor.Brown,QuestIllustrationEnum.brownJelly},
    };

    private bool _curUser;

    public int lastCompletedBoxShowDayTime = -1;
    /// <summary>
    /// Starts at int.MinValue. Each sync serialization increases it, and DeserializeFromJson
    /// compares it with the server's value to decide which side wins.
    /// </summary>
    private int version = int.MinValue;
    public int lastJumpTime = -1;
    /// <summary>
    /// Holds the whole number of days since DateTime tick zero in local time at the last refresh.
    /// It is saved under the key lastRefreshTime.
    /// </summary>
    public int nextRefreshTime = -1;
    public Dictionary<int, List<QuestItemData>> itemsBasePriority = new Dictionary<int, List<QuestItemData>>();
    public List<QuestItemData> allQuestData = new List<QuestItemData>();
    /// <summary>
    /// Slot i holds the quest whose showIndex is i + 1; loading relies on this to place quests back
    /// in their slots.
    /// </summary>
    public QuestItemData[] showingItems = new QuestItemData[3];
    private System.Random rnd = new System.Random();

    public QuestModel(bool curUser)
    {
        _curUser = curUser;
    }

    /// <summary>
    /// 如果刷新过nextday返回true,不更新新数据
    /// </summary>
    public bool RefreshNextRefreshTime()
    {
        // The day number comes from dividing local DateTime.Now ticks into whole days, so the
        // check flips at local midnight. On the first run (-1), or on any later day, it records
        // the new day, clears lastJumpTime and fills empty slots. Quests already showing stay
        // where they are.
        if (this.nextRefreshTime == -1)
        {
            nextRefreshTime = (int)new TimeSpan(DateTime.Now.Ticks).TotalDays;
            this.lastJumpTime = -1;
            FillShowingItems();
            return true;
        }
        int newDays = (int)new TimeSpan(DateTime.Now.Ticks).TotalDays;
        if (newDays != this.nextRefreshTime)
        {
            this.nextRefreshTime = newDays;
            this.lastJumpTime = -1;
            FillShowingItems();
            return true;
        }
        return false;
    }

    public void FillShowingItems()
    {
        // New quests continue numbering from the occupied slot before them. For example, [A(1),
        // null, null] gives the new quests 2 and 3, and [null, B(2), null] gives 1, then 3 after
        // B. allQuestData must be filled by Reset first.
        int showIndex = 1;
        for (int i = 0; i < this.showingItems.Length; i++)
        {
            QuestItemData item = this.showingItems[i];
            if (item != null)
            {
                showIndex = item.showIndex + 1;
                continue;
            }
            item = GetNextItemToShowing();
            item.showIndex = showIndex;
            this.showingItems[i] = item;
            showIndex++;
        }
    }
    /// <summary>
    /// 必要优先级 获取下个随机显示元素
    /// </summary>
    public QuestItemData GetNextItemToShowing()
    {
        // Groups are scanned in the dictionary's enumeration order, and the first group with any
        // candidate wins. A candidate must have rounds left and share no target type with any
        // showing quest, so quests already showing exclude themselves. One candidate is picked
        // uniformly at random, flagged new and tracked as Appear.
        QuestItemData item = null;
        foreach (var list in this.itemsBasePriority)
        {
            List<QuestItemData> tmpList = new List<QuestItemData>();
            if (list.Value != null)
            {
                for (int i = 0; i < list.Value.Count; i++)
                {
                    if (list.Value[i] != null && list.Value[i].remainingTimes > 0)
                    {
                        bool need = false;
                        foreach (QuestItemData showItem in this.showingItems)
                        {
                            if (showItem == null)
                            {
                                continue;
                            }
                            if (showItem.HasSameTargetWith(list.Value[i]))
                            {
                                need = true;
                                break;
                            }
                        }
                        if (!need)//任务组中的任务目标和现有的目标木有共同
                        {
                            tmpList.Add(list.Value[i]);
                        }
                    }
                }
                if (tmpList.Count > 0)
                {
                    int random = this.rnd.Next(0, tmpList.Count);
                    tmpList[random].isNew = true;
                    item = tmpList[random];
                    item.Track(TrackQuestAction.Appear);
                    return item;
                }
            }
        }
        // If no group yields a candidate, the last quest in allQuestData is returned without
        // checking its remaining rounds or overlap, so this method returns null only if
        // allQuestData is empty, in which case it throws instead.
        item = this.allQuestData[this.allQuestData.Count - 1];
        item.Track(TrackQuestAction.Appear);
        return item;
    }
    public void AddJelly(ElementModel element)
    {
        // No quest credit is given once the level's win has played.
        if (LevelController.Current.isWinningPlayed)
        {
            return;
        }
        if (element.type != ElementType.Jelly)
        {
            return;
        }
        QuestIllustrationEnum type;

        if (colorToQuest.TryGetValue(element.color, out type))
        {
            this.Add(type, 1);
        }
    }
    /// <summary>
    /// Pre-increment, so the first call after Reset returns int.MinValue + 1.
    /// </summary>
    public int UpgradeVersion()
    {
        return ++this.version;
    }
    public void AddColorAndOther(CellModel other)
    {
        if (LevelController.Current.isWinningPlayed)
        {
            return;
        }
        // Only the first matching element kind counts. The call goes through
        // GameManager.Instance.User.Quest rather than this instance, so the current user's quests
        // get the credit.
        if (other.element.isJelly)
        {
            GameManager.Instance.User.Quest.Add(QuestIllustrationEnum.color, 1);
        }
        else if (other.element.isStripedBomb)
        {
            GameManager.Instance.User.Quest.Add(QuestIllustrationEnum.strip_color, 1);
        }
        else if(other.element.isSquareBomb)
        {
            GameManager.Instance.User.Quest.Add(QuestIllustrationEnum.square_color, 1);
        }
        else if (other.element.isFish)
        {
            GameManager.Instance.User.Quest.Add(QuestIllustrationEnum.clover_color, 1);
        }
    }
    public void Add(QuestIllustrationEnum type, int count = 1)
    {
        if (LevelController.Current.isWinningPlayed)
        {
            return;
        }
        for (int i = 0; i < this.showingItems.Length; i++)
        {
            QuestItemData item = this.showingItems[i];
            if (item != null)
            {
                item.Add(type, count);
            }
        }
    }
    /// <summary>
    /// Unlike Add, AddLevel and AddStars have no isWinningPlayed check, so they count after the win
    /// has played.
    /// </summary>
    public void AddLevel()
    {
        for (int i = 0; i < this.showingItems.Length; i++)
        {
            QuestItemData item = this.showingItems[i];
            if (item != null)
            {
                item.Add(QuestIllustrationEnum.level, 1);
            }
        }
    }
    public void AddStars(int count)
    {
        for (int i = 0; i < this.showingItems.Length; i++)
        {
            QuestItemData item = this.showingItems[i];
            if (item != null)
            {
                item.Add(QuestIllustrationEnum.star, count);
            }
        }
    }
    public void Reset()
    {
        this.lastCompletedBoxShowDayTime = -1;
        this.version = int.MinValue;
        this.nextRefreshTime = -1;
        this.lastJumpTime = -1;
        this.itemsBasePriority.Clear();
        this.allQuestData.Clear();
        // A fresh array drops any showing quests. Each QuestItemData is shared by its
        // priority-group list, allQuestData and allQuestDataId, so progress made through one is
        // seen through the others.
        this.showingItems = new QuestItemData[3];
        // allQuestData follows the config's enumeration order, and SerializeToJson and
        // DeserializeFromJson both rely on that order for their start and end positions.
        foreach (var kvp in QuestConfig.Current.items)
        {
            int itemsCount = kvp.Value.Count;
            List<QuestItemData> items = new List<QuestItemData>(itemsCount);
            for (int i = 0; i < itemsCount; i++)
            {
                QuestItemData item = new QuestItemData(kvp.Value[i]);
                items.Add(item);
                this.allQuestData.Add(item);
            }
            this.itemsBasePriority.Add(kvp.Key, items);
        }
        allQuestDataId = new QuestItemData[allQuestData.Count];
        for (int i = 0; i < allQuestData.Count; i++)
        {
            allQuestDataId[allQuestData[i].config.id] = allQuestData[i];
        }
    }

    public void ClearNegativeCount()
    {
        for (int i = 0; i < this.showingItems.Length; i++)
        {
            QuestItemData item = this.showingItems[i];
            if (item != null)
            {
                item.ClearNegativeCount();
            }
        }
    }

    public void DeserializeFromJson(int localMaxLevel, int serverMaxLevel, MTJSONObject curJson, bool sync)
    {
        if (curJson != null)
        {
            int deserializeVersion = curJson.GetInt("version", int.MinValue);
            // When syncing, local data is kept if the local max level is higher, or if levels
            // match and the server version is the same or older. Otherwise, including every
            // non-sync load, the model is rebuilt from the JSON.
            if (sync)
            {
                //本数据比服务器数据大且服务器合合成状态相同时
                //sync的时候跳过这之后所有判断向服务器发送同步，其他都使用服务器数据重置
                if (localMaxLevel > serverMaxLevel)
                {
                    //第一次发送可以保证服务器会使用本地数据
                    this.version = deserializeVersion;
                    return;
                }
                if (localMaxLevel == serverMaxLevel)
                {
                    if (deserializeVersion == this.version)
                    {
                        return;
                    }
                    if (deserializeVersion < this.version)
                    {
                        Debug.LogWarning("version is bigger than server version:" + deserializeVersion + " " + this.version);
                        return;
                    }
                }
            }
            // From here the load replaces all quest state, so anything in memory that was not
            // saved is lost.
            this.Reset();
            if (!sync)
            {
                // Only non-sync loads restore this field; sync payloads from SerializeToJson(true)
                // do not include it.
                this.lastCompletedBoxShowDayTime = curJson.GetInt("lastCompletedBoxShowDayTime", -1);
            }
            // Missing keys default to 0 rather than -1, so the next RefreshNextRefreshTime sees a
            // different day and fills the board.
            nextRefreshTime = curJson.GetInt("lastRefreshTime", 0);
            this.lastJumpTime = curJson.GetInt("lastJumpTime", 0);
            this.version = deserializeVersion;
            var questList = curJson["questList"].list;
            if (questList == null || questList.Count == 0)
            {
                return;
            }
            // Finds the saved list's first quest in config order. If it is not found, startIndex
            // ends at the last position.
            int firstItemId = questList[0].GetInt("tableIndex", 0);
            int startIndex = 0;
            for (int i = 0; i < this.allQuestData.Count; i++)
            {
                startIndex = i;
                if (this.allQuestData[i].config.id == firstItemId)
                {
                    break;
                }
            }
            //将已完成但是本地任务无法完整保存的记录剔除
            for (int i = 0; i < startIndex; i++)
            {
                this.allQuestData[i].remainingTimes = 0;
            }
            for (int i = 0; i < questList.Count; i++)
            {
                // The tableIndex is used as an index into allQuestDataId, so an unknown id throws.
                // Quests after the saved range keep the fresh config state from Reset.
                QuestItemData item = this.allQuestDataId[questList[i].GetInt("tableIndex", 0)];
                item.DeserializeFromJson(questList[i], sync);
                if (item.showIndex > 0)
                {
                    // A showIndex above 3 would fall outside the three slots and throw.
                    this.showingItems[item.showIndex - 1] = item;
                }
            }
            if (_curUser)
            {
                ModelBinder.OnPropChanged(ModelPropKey.UserQuest.ToString(), null);
            }
        }
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject jsonQuestList = MTJSONObject.CreateList();
        int questCount = this.allQuestData.Count;
        //第一个需要传递的记录
        int startIndex = 0;
        //最后一个需要传递的记录
        int endIndex = questCount - 1;
        // startIndex becomes the first quest with rounds left. If every quest is finished, it ends
        // at the last position.
        for (int i = 0; i < questCount; i++)
        {
            startIndex = i;
            if (this.allQuestData[i].remainingTimes != 0)
            {
                break;
            }
        }
        // Scanning from the end, endIndex stops at the last quest that is showing or has used a
        // round. Later quests are untouched and are rebuilt from config on load. Example: with 10
        // quests, where positions 0 to 2 are finished, position 3 is showing and 4 to 9 are
        // untouched, only position 3 is written.
        for (int i = questCount - 1; i >= 0; i--)
        {
            endIndex = i;
            if (this.allQuestData[i].showIndex > 0)
            {
                break;
            }
            if (this.allQuestData[i].remainingTimes != this.allQuestData[i].config.times)
            {
                break;
            }
        }
        // If the scan stops at position 0, nothing is written and null is returned, whatever the
        // state of quest 0.
        if (endIndex == 0)//没玩过npc
        {
            return null;
        }
        else if (endIndex < startIndex)//正常不会出现
        {
            endIndex = startIndex;
        }
        //上面为了性能的处理方式  但是极度依赖表格的配置而且 每个任务必须要有个最终目标不然无法json化任务
        for (int i = startIndex; i <= endIndex; i++)
        {
            QuestItemData item = this.allQuestData[i];
            jsonQuestList.Add(item.SerializeToJson(justSyncData));
        }
        MTJSONObject json = MTJSONObject.CreateDict();
        if (!justSyncData)
        {
            json.Set("lastCompletedBoxShowDayTime", this.lastCompletedBoxShowDayTime);
        }
        else
        {
            this.UpgradeVersion();
        }
        json.Set("version", this.version);
        json.Set("lastRefreshTime", this.nextRefreshTime);
        json.Set("lastJumpTime", this.lastJumpTime);
        json.Set("questList", jsonQuestList);
        return json;
    }
}
