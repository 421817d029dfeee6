/*
 * Keeps per-level progress for a user (stars, score, play counts and consecutive failure counts),
 * reads and writes it as MTJSONObject, and groups levels by zone in ZoneStatus. Play and failure
 * counts are split into a confirmed base and a locally accumulated variation.
 * SerializeToJson(true) sends the summed totals and records the play variation it sent.
 * ClearLocalVariationValues then moves that recorded amount into the base. When the record belongs
 * to the current user, each setter marks user data dirty through GameManager.
 */
using UnityEngine;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;

[System.Serializable]
public class LevelStatus
{
	private bool _currUser = false;//是否为当前用户的状态

	private int _level = 0;

	private int _playCountVariation = 0;
	private int _playCount = 0;

	private int _stars = 0;
	private int _score = 0;

	private int _continuityFailedCountVariation = 0;
	private int _continuityFailedCount = 0;

	private int _syncCountVariation = 0;

	public LevelStatus(bool currUser, int level)
	{
		this._currUser = currUser;
		this._level = level;
	}

	/// <summary>
	/// Migrates version-0 data by moving the old playCount into playCountVariation and resetting
	/// playCount. For example, playCount 7 becomes playCount 0 with variation 7. A missing key
	/// gives a variation of 0.
	/// </summary>
	public static void UpdateJson(ref MTJSONObject curJson, int dataVersion)
	{
		if (dataVersion == 0)
		{
			MTJSONObject totalPlayCountJson = curJson.Get("playCount");
			var count = 0;
			if (totalPlayCountJson != null)
				count = totalPlayCountJson.i;
			curJson.Set("playCount", 0);
			curJson.Set("playCountVariation", count);
		}
	}

	//读档
	public void DeserializeFromJson(MTJSONObject curJson, bool sync = false)
	{
		// Keys that are absent fall back to the current values, so a partial JSON leaves the other
		// fields unchanged.
		int stars = curJson.GetInt("stars", this.Stars);
		int score = curJson.GetInt("score", this.Score);

		// When syncing, stars and score never drop: 3 local stars against 2 from the server stays
		// 3.
		if (sync)
		{
			stars = Mathf.Max(stars, this.Stars);
			score = Mathf.Max(score, this.Score);
		}

		this.Stars = stars;
		this.Score = score;

		this.PlayCount = curJson.GetInt("playCount", this.PlayCount);
		this.PlayCountVariation = curJson.GetInt("playCountVariation", this.PlayCountVariation);

        // Sync data carries the failure total under "CFCnt", the same key SerializeToJson(true)
        // writes.
        this.ContinuityFailedCount = curJson.GetInt(sync ? "CFCnt" : "continuityFailedCount", this.ContinuityFailedCount);
		this.ContinuityFailedCountVariation = curJson.GetInt("continuityFailedCountVariation", this.ContinuityFailedCountVariation);
	}

	public MTJSONObject SerializeToJson(bool justSyncData)
	{
		MTJSONObject curJson = MTJSONObject.CreateDict();
		curJson.Set("stars", this._stars);
		curJson.Set("score", this._score);

		// The sync payload holds totals only. _syncCountVariation remembers how much play
		// variation was included, so plays added before ClearLocalVariationValues are not counted
		// twice.
		if (justSyncData)
		{
			curJson.Set("playCount", this.PlayCountTotal());
			curJson.Set("CFCnt", this.ContinuityFailedCountTotal());
			_syncCountVariation = PlayCountVariation;
		}
		else
		{
			curJson.Set("playCount", this.PlayCount);
			curJson.Set("playCountVariation", this.PlayCountVariation);

			curJson.Set("continuityFailedCount", this.ContinuityFailedCount);
			curJson.Set("continuityFailedCountVariation", this._continuityFailedCountVariation);
		}
		return curJson;
	}

	public void ClearLocalVariationValues()
	{
		// If the amount sent is larger than the current variation, the snapshot no longer fits.
		// The whole total goes into the base and both variation values reset.
		if (_syncCountVariation > this.PlayCountVariation)
		{
            DebugEx.Log("YYP", string.Format("关卡次数同步数据出错，_level:{0},_syncCountVariation:{1},PlayCountVariation:{2}", _level, _syncCountVariation, PlayCountVariation), Color.red);

			this.PlayCount = this.PlayCountTotal();
			this.PlayCountVariation = 0;
			_syncCountVariation = 0;
		}
		else
		{
			// Normal case: with 3 sent and variation now 5, PlayCount gains 3 and the variation
			// keeps the 2 plays made after sending.
			this.PlayCount += _syncCountVariation;
			this.PlayCountVariation -= _syncCountVariation;
			_syncCountVariation = 0;
		}

		// Failures have no sent-amount snapshot, so the entire variation goes into the base,
		// including failures added after sending.
		this.ContinuityFailedCount = this.ContinuityFailedCountTotal();
		this.ContinuityFailedCountVariation = 0;
	}

	//游戏出错导致没有应用服的回复结果，导致玩家的游戏次数增多
	public int PlayCountVariation
	{
		get { return this._playCountVariation; }
		set 
		{ 
			this._playCountVariation = value;
			if (this._currUser)
				GameManager.Instance.MarkUserDataIsDirty();
		}
	}

	public int PlayCount
	{
		get { return this._playCount; }
		set 
		{
			this._playCount = value;
			if (this._currUser)
				GameManager.Instance.MarkUserDataIsDirty();
		}
	}

    public int ContinuityFailedCountVariation
	{
        get { return this._continuityFailedCountVariation; }
		set 
        {
            this._continuityFailedCountVariation = value;
			if (this._currUser)
                GameManager.Instance.MarkUserDataIsDirty();
		}
	}

    public int ContinuityFailedCount
	{
        get { return this._continuityFailedCount; }
		set 
        {
            this._continuityFailedCount = value;
			if (this._currUser)
                GameManager.Instance.MarkUserDataIsDirty();
		}
	}

    public int ContinuityFailedCountTotal()
    {
        return this.ContinuityFailedCountVariation + this.ContinuityFailedCount;
    }

	public int Stars
	{
		get { return this._stars; }
		set 
		{
			this._stars = value;

			// For the current user, stars above zero raise the user's CurrMaxLevel to this level
			// when it is lower. CurrMaxLevel is never lowered here.
			if (this._currUser)
			{
				var gm = GameManager.Instance;
				if(HasPassed() && gm.User != null)
                	gm.User.CurrMaxLevel = Mathf.Max(this._level, gm.User.CurrMaxLevel);

				gm.MarkUserDataIsDirty();
			}
		}

	}

	public int Score
	{
		get { return this._score; }
		set 
		{ 
			this._score = value;
			if (this._currUser)
			{
				// Notifies bindings of the UserLevelInfo property, passing this level's number.
				ModelBinder.OnPropChanged(ModelPropKey.UserLevelInfo.ToString(), _level);
				GameManager.Instance.MarkUserDataIsDirty();
			}
		}
	}

	public int Level
	{
		get { return this._level; }
	}

	public bool HasPassed()
	{
		return this.Stars > 0;
	}

	public int PlayCountTotal()
	{
		return this.PlayCount + this.PlayCountVariation;
	}
}

[System.Serializable]
public class ZoneStatus
{
	private bool _currUser = false;//是否为当前用户的状态

	//关卡状态
    Dictionary<int, LevelStatus> levels = new Dictionary<int, LevelStatus>();

	private int id;

	public ZoneStatus (bool currUser)
	{
		this._currUser = currUser;
	}

	public ZoneStatus (bool currUser, int id)
	{

		this._currUser = currUser;
		this.Id = id;
	}

	public int Id
	{
		get { return this.id; }
		set 
		{
			this.id = value; 
			if (this._currUser)
				GameManager.Instance.MarkUserDataIsDirty();
		}
	}

	/// <summary>
	/// Returns the highest level number that has stars, or 0 when no stored level has any.
	/// </summary>
	public int GetCurrZoneTopLevel()
	{
		int max = 0;

		var keys = levels.Keys;
		foreach( var k in keys)
		{
			var levelIndex = k;
			var levelStatus = GetLevel(levelIndex);
			if(levelStatus.Stars > 0)
				max = Mathf.Max(max, levelIndex);
		}
		return max;
	}

	/// <summary>
	/// Returns null for levels never added.
	/// </summary>
	public LevelStatus GetLevel(int level)
	{
		if (levels.ContainsKey(level))
			return levels[level];

		return null;
	}

	/// <summary>
	/// A duplicate number returns false and keeps the existing entry. A stored null status still
	/// counts as absent and can be replaced.
	/// </summary>
	public bool AddLevel(int level, LevelStatus levelStatus)
	{
		//同样的关卡只能被存储一次
		if (GetLevel(level) == null) {
			levels[level] = levelStatus;
			return true;
		} else
			return false;
	}
}
