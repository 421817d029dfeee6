/*
 * Decides which limited-time sale offer is running and saves that choice in the user's LtsStatus.
 * Refresh takes a server UTC time in seconds, syncs the LtsTimer, restores a saved running item or
 * else picks a new one, then decides whether the offer box auto-shows. New offers come from
 * holiday items whose configured window contains now, or from daily items once 2–4 days have
 * passed since the last offer and a trigger is seen. UnregisterLtsItem ends an offer and moves the
 * base for the daily interval forward.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LimitedTimeSaleHelper
{
	// debug
	private bool debug = false;
	private void DebugLtsInfo(string str)
	{
		if (debug)
			Debug.Log("Lts:" + str);
	}
	
	#region singleton

	static LimitedTimeSaleHelper _intstance;
	
	public static LimitedTimeSaleHelper Instance
	{
		get
		{
			if (_intstance == null)
			{
				_intstance = new LimitedTimeSaleHelper();
			}
			return _intstance;
		}
		
	}
	
	#endregion

	LimitedTimeSaleHelper()
    {
        _triggerCondition = new LTSTriggerCondition();
        _timer = new LtsTimer();
    }
	
	LTSTriggerCondition _triggerCondition;
	
	LTSItem _currentItem;
    public LTSItem CurrentLtsItem
	{
		get
		{
			return _currentItem;
		}
	}
	

    LtsTimer _timer;
    public LtsTimer Timer
    {
        get
        {
            return _timer;
        }
    }
	bool _autoShowBox;
	public bool AutoShow
	{
		get{ return _autoShowBox;}
		set{ _autoShowBox = value; }
	}



	UserModel user
	{
		get
		{
			return QuabeRex.Singleton<GameManager>.Instance.User;
		}
	}

    public void Refresh(long realTimeUtc)
	{
		_currentItem = null;
		
		// The timer must be synced before the running item is loaded, because TryLoadRunningItem
		// checks start and expiry against _timer.RealTimeUtc.
		_timer.UpdateTimer(realTimeUtc);
        TrySetCurrentItem(realTimeUtc);
		
		RefreshAutoShow(realTimeUtc);
	}
	void RefreshAutoShow(long realTimeUtc)
	{
		long showInterval = 3600L *24;
		// The box auto-shows at most once per 24 h: with the last show at 1000 and now at 87401,
		// the gap of 86401 exceeds 86400, so it shows and the stamp moves to now.
		_autoShowBox = realTimeUtc - user.LtsStatus.LastTimeBoxAutoShow > showInterval;
		if( _autoShowBox )
		{
			user.LtsStatus.LastTimeBoxAutoShow = realTimeUtc;
		}
	}
	
	void TrySetCurrentItem(long realTimeUtc)
	{
		TryLoadRunningItem();
		
        if (_currentItem != null)
            return;

        TryFindNewItem(realTimeUtc);
	}

    public void TryFindNewItem(long realTimeUtc, LTSItem vItem = null)
	{
		DebugLtsInfo("try find new");
		
		// The caller's vItem is the default; any branch below that matches replaces it, and if
		// none match, vItem is still installed.
		LTSItem newConfig = vItem;
		
		LimitedTimeSaleSource source = LimitedTimeSaleSource.None; // for sdk analytic.

        LTSItem holidayItem;
		// Holiday items take priority; they are only searched when the Holiday function is open
		// and now is past the end of the last holiday offer.
		if( NeedToFindNewHolidayLtsItem(realTimeUtc) && 
			HasAvailableHolidayLtsItem(realTimeUtc, out holidayItem))
		{
			newConfig = holidayItem;
			source = LimitedTimeSaleSource.SpecificTimeArrived;
		}
		else if( QuabeRex.Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.DailySales) && NeedToFindNewDailyLtsItem(realTimeUtc, out source) )
		{
			// The daily path runs only when DailySales is open, and the check may consume the
			// stored trigger while reporting it as the source.
			newConfig = SelectNewLtsItemConfig();
		}
		else if( QuabeRex.Singleton<GameManager>.Instance.IsCheat && user.EnergyStatus.Energy == 0)
		{
			newConfig = SelectNewLtsItemConfig();
		}

		if(newConfig != null)
		{
			_currentItem = newConfig;
			
			// A daily offer starts now, and a holiday offer keeps its configured start, so its
			// remaining time can already be partly used up.
			long startTime = _currentItem.isDailyItem() ? realTimeUtc : UtcTime(_currentItem.startTime); 
            if (vItem != null)
			{
                // Whenever vItem is passed, the start is now, even if a holiday item replaced it
                // above.
                startTime = realTimeUtc;
			}
			
			_timer.Init(startTime, _currentItem.timeLimitInSeconds);
            _timer.UpdateTimer(realTimeUtc);

			user.LtsStatus.CurrentLtsItemId = _currentItem.id;
            user.LtsStatus.LastTimeLtsUpdated = startTime;
			user.LtsStatus.LtsCount ++;
			user.LtsStatus.TriggerSource = (int)source;
			// Setting -1 makes the next RefreshAutoShow see a gap far over 24 h, so a new offer's
			// box shows once.
			user.LtsStatus.LastTimeBoxAutoShow = -1;
			if (!_currentItem.isDailyItem())
				user.LtsStatus.LastTimeHolidayLtsFinsihed = startTime + _currentItem.timeLimitInSeconds;
			
			DebugLtsInfo("new " + _currentItem);
		}	 
	}
	void TryLoadRunningItem()
	{
		DebugLtsInfo("try load running");
		
        LTSItem savedItem = null;

        long startTime = -1;

        savedItem = GetRunningLtsItem(ref startTime);

        if (savedItem != null)
        {
            _currentItem = savedItem;
            _timer.Init(startTime, _currentItem.timeLimitInSeconds);

            // A clock earlier than the saved start means the saved state cannot be valid, so it is
            // wiped instead of showing a negative elapsed time.
            if (_timer.RealTimeUtc < startTime)
            {
                user.LtsStatus.Reset();
                _currentItem = null;
                _timer.Reset();
                Debug.LogError(" Wrong lts Time:" + _timer.RealTimeUtc + " startTime:" + startTime);
            }

            else if (_timer.GetRemainingTime() <= 0)
            {
                // An expired item is ended with byBuy false, so the next daily interval is counted
                // from its scheduled end, not from now.
                UnregisterLtsItem(false);
            }
        }
    }
    public string DebugCurrentLtsItem()
	{
		string result;
        if (_currentItem != null)
			result = _currentItem + " ---timeLeft:"+_timer.GetRemainingTime();
		else
			result = "null";
		result += "\n" + user.LtsStatus.ToString();
		return result;
    }

	public void UnregisterLtsItem(bool byBuy = false)
	{
		if(_currentItem == null)
			return;

		DebugLtsInfo("unregister");

        // A purchase restarts the interval base at now; an expiry sets it to start plus limit,
        // such as 1000 + 3600 = 4600.
        long newStartTime = byBuy ? _timer.RealTimeUtc : user.LtsStatus.LastTimeLtsUpdated + _currentItem.timeLimitInSeconds;

        _currentItem = null;
        user.LtsStatus.CurrentLtsItemId = -1;
        user.LtsStatus.LastTimeLtsUpdated = newStartTime;
		user.LtsStatus.TriggerSource = 0;

        // The trigger is cleared as well, so an event captured during this offer cannot start the
        // next one early.
        _triggerCondition.TriggerSource = LimitedTimeSaleSource.None;

        _timer.Reset();
    }

	bool HasAvailableHolidayLtsItem(long currentTime, out LTSItem newItem)
	{
		List<LTSItem> items = LimitedTimeSaleConfig.Current.items;
		
		newItem = null;
		for( int i=0; i<items.Count; i++)
		{
			LTSItem item = items[i];
			if(!item.isDailyItem())
			{
				long startTime = UtcTime(item.startTime);
				// The window is half-open: an item starting at 1000 with a 600 s limit matches
				// from 1000 to 1599.
				if(currentTime >= startTime && currentTime < startTime + item.timeLimitInSeconds)
				{
					newItem = item;
					break;
				}
			}
		}
		return newItem != null;
	}

	bool NeedToFindNewHolidayLtsItem(long curTime)
	{
		if(QuabeRex.Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.Holiaday) && 
			curTime > user.LtsStatus.LastTimeHolidayLtsFinsihed)
		{
			return true;
		}
		return false;
	}
	
	bool NeedToFindNewDailyLtsItem(long time, out LimitedTimeSaleSource source)
	{
		// Here minInterval is 172800 s (2 days) and maxInterval is 345600 s (4 days).
		long minInterval = 3600*24*2;
		long maxInterval = 3600*24*4;
		
		if(user.LtsStatus.LastTimeLtsUpdated < 0)
		{
			DebugLtsInfo("firstTime lts");
			// On the first check the base is set to now minus 2 days, so timePassed equals
			// minInterval and the decision falls straight to the triggers.
			user.LtsStatus.LastTimeLtsUpdated = time-minInterval;
		}

		long timePassed = time - user.LtsStatus.LastTimeLtsUpdated;
		
		source = LimitedTimeSaleSource.None ;
		if( timePassed < minInterval )
		{
			if(debug)
			{
				TimeSpan ts = new TimeSpan(0,0,(int)timePassed);
				DebugLtsInfo("lts not over minInterval! timePassed:" + ts.ToString());
			}
			DebugLtsInfo("lts WithinMinTime");
			return false;
		}
		// After more than 4 days, for example timePassed 345601, an offer starts without any
		// trigger.
		if( timePassed > maxInterval )
		{
			DebugLtsInfo("lts over max time");
			source = LimitedTimeSaleSource.OverMaxTime;
			return true;
		}
		if( _triggerCondition.isTriggered )
		{
			DebugLtsInfo("triggerSource Found:" + _triggerCondition.TriggerSource);
			source =  _triggerCondition.TriggerSource; // get source value
			_triggerCondition.TriggerSource = LimitedTimeSaleSource.None; // clear source value;
			return true;
		}
		DebugLtsInfo("no lts trigger condition found");
		// When nothing has been captured yet, this binds the handlers so that later checks can see
		// events.
		_triggerCondition.Activate();
		// Zero energy counts as a trigger even when no event was captured.
		if(ExtraTriggerConditionCheck(ref source))
			return true;
		return false;
	}
	bool ExtraTriggerConditionCheck(ref LimitedTimeSaleSource ltsSource)
	{
		if( QuabeRex.Singleton<GameManager>.Instance.User != null && 
			QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.Energy <= 0)
		{
			ltsSource = LimitedTimeSaleSource.LifeDepleted;
			return true;
		}
		return false;
	}

    LTSItem SelectNewLtsItemConfig()
	{
		// Here the count is LtsCount + 1: with LtsCount 2, an item with order 3 is chosen if one
		// exists.
		int ltsCount = user.LtsStatus.LtsCount+1 ; // next new lts, use plus one

        List<LTSItem> items = LimitedTimeSaleConfig.Current.items;

        // List.Sort reorders the shared config list in place, ascending by order, so items with
        // order ≤ 0 form the random pool at the front.
        items.Sort(delegate (LTSItem x, LTSItem y)
        {
            return x.order.CompareTo(y.order);
        });
        // dailyItemStart is the index of the first item with positive order, or Count when there
        // is none.
        int dailyItemStart = items.Count;
        for(int i=0; i< items.Count; i++)
        {
            if(items[i].order > 0)
            {
                dailyItemStart = i;
                break;
            }
        }
		for (int i = dailyItemStart; i < items.Count; i++)
		{
			if (items[i].order == ltsCount)
            {
				return items[i];
			}
		}
		// The scan starts at a random index in the pool and wraps around, returning the first
		// daily item. For a pool of 4 and seed 2 it checks 2, 3, 0, 1. It returns null when the
		// pool is empty or holds no daily item.
		int seed = UnityEngine.Random.Range(0, dailyItemStart);
		
        int loopCount = dailyItemStart;
		while(loopCount > 0)
        {
            if (items[seed].isDailyItem())
                return items[seed];
			seed ++;
			seed = seed < dailyItemStart? seed : 0;
            loopCount--;
		}
		DebugLtsInfo ("sth wrong with Select NewLtsItemConfig!");
		return null;
    }
	
	LTSItem GetRunningLtsItem (ref long startTime)
	{
		// A negative id means no offer is running; UnregisterLtsItem writes -1.
		if(user.LtsStatus.CurrentLtsItemId >= 0)
		{
			List<LTSItem> items = LimitedTimeSaleConfig.Current.items;
			
			for( int i=0; i<items.Count; i++)
			{
				if(items[i].id == user.LtsStatus.CurrentLtsItemId)
				{
					startTime = user.LtsStatus.LastTimeLtsUpdated;
					return items[i];
				}
			}
			Debug.LogWarning("Cant find ltsItemConf with id:" + user.LtsStatus.CurrentLtsItemId);
		}
		return null;
	}
	
	long UtcTime(DateTime dateTime)
	{
		// ConvertTimeToUtc treats Local or Unspecified times as device local time, so configured
		// start times are read in the device's zone; the result is whole seconds since 1970 UTC.
		return (long) TimeZoneInfo.ConvertTimeToUtc(dateTime).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
	}
}
