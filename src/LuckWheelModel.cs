/*
 * Keeps the lucky wheel's state: a timed free spin, one-shot video and purchase chances, per-level
 * spin counters, and the weighted choice of a prize. CanShow and the chance checks decide whether
 * a spin can happen, GetWheelAngle picks the prize and stop angle, and AddPlayTimes, UseOneChance
 * and TrackPlayWheel record the spin. HaveFreeChance, UseOneChance and TrackPlayWheel all check
 * the timed, video and bought chances in that order, so a due timed spin is used first. Only the
 * last free-chance time and the total play count are saved.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;
using System;
using QuabeRex;

public class LuckWheelModel
{

    /// <summary>
    /// Server-time seconds of the last timed free spin. At 0, the first timed spin is due as soon
    /// as the current time exceeds the interval.
    /// </summary>
    private long _lastFreeChanceTime = 0;
    /// <summary>
    /// Hours between timed free spins, multiplied by 3600 wherever it is compared with elapsed
    /// seconds. It stays 20 until InitConfig reads the function config.
    /// </summary>
    private int _freeTimeInvertal = 20;
    private int _currentLevelPlayVideoTimes=0;
    private int _currentLevelPlayTimes=0;
    //The total time play spin 
    private int _playCount=0;
    /// <summary>
    /// Per-level spin cap from config. It stays 0 until InitConfig runs, and CanShow calls
    /// InitConfig before comparing against it.
    /// </summary>
    private int _levelMaxPlayTimes = 0;
    private bool _videoFreeChance = false;
    private bool _buyFreeChance = false;

    /// <summary>
    /// Spins since the last ReSetLevelData. GetWheelAngle adds one to it to choose the weight
    /// column.
    /// </summary>
    private int _currentRandomTime = 0;

    public LuckWheelModel()
    {        
        

    }


    public long LastFreeChanceTime
    {
        get
        {
            return _lastFreeChanceTime;
        }
    }

    public int FreeTimeInvertal
    {
        get
        {
            return _freeTimeInvertal;
        }
    }


    public int PlayCount
    {
        get
        {
            return _playCount;
        }
        set
        {
            _playCount = value;
        }
    }

    public bool VideoFreeChance {
        get
        {
            return _videoFreeChance;
        }
        set
        {
            _videoFreeChance = value;
        }
    }

    public bool BuyFreeChance
    {
        get
        {
            return _buyFreeChance;
        }
        set
        {
            _buyFreeChance = value;
        }
    }

    /// <summary>
    /// Reads the interval and the per-level cap from the LuckWheel function config, using the
    /// CommonConfig value for each missing key. Both fields are left unchanged when the config is
    /// absent or not a dict.
    /// </summary>
    void InitConfig()
    {
        MTJSONObject fuctionInfo = Singleton<GameManager>.Instance.User.FunctionStatus.GetFunctionConfig(FunctionType.LuckWheel);
        if (fuctionInfo != null && fuctionInfo.isDict)
        {
            _freeTimeInvertal = fuctionInfo.GetInt("freeInterval" ,CommonConfig.add5RouletteFreeChanceInterval);
            _levelMaxPlayTimes = fuctionInfo.GetInt("oneLevelLimit", CommonConfig.add5RouletteOneLevelChanceLimit);
            
        }
    }


    /// <summary>
    /// The random-weight spin counter is always restarted. The per-level play and video counters
    /// reset only when reSetLevelCount is true.
    /// </summary>
    public void ReSetLevelData(bool reSetLevelCount = false)
    {
        if (reSetLevelCount)
        {
            _currentLevelPlayTimes = 0;
            _currentLevelPlayVideoTimes = 0;
        }
        _currentRandomTime = 0;
    }

    public void AddVideoTimes()
    {
        _currentLevelPlayVideoTimes++;
    }

    public void AddPlayTimes()
    {
        _currentLevelPlayTimes++;
        _currentRandomTime++;
        PlayCount++;
    }

    /// <summary>
    /// Checks the unlock level, the per-level cap, the function switch and network reachability, in
    /// that order. The first check that fails hides the wheel.
    /// </summary>
    public bool CanShow()
    {
        InitConfig();
        if (Singleton<GameManager>.Instance.User.CurrMaxLevel < CommonConfig.add5RouletteEnableLevel)
        {
            //User Level Not enough 
            return false;
        }

        if (_currentLevelPlayTimes >= _levelMaxPlayTimes)
        {
            //Play Limited this Level.
            return false;
        }

        if (!Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.LuckWheel))
        {
            //Function Closed!
            return false;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            //Network Not Valid
           
            return false;
        }

        

        return true;
    }

    /// <summary>
    /// A timed free spin is due once the elapsed time passes interval*3600 seconds. With an
    /// interval of 20, that means more than 72000 seconds since the last one.
    /// </summary>
    public bool HaveFreeChance()
    {
        long serverTimeStampSecond = Singleton<TimeManager>.Instance.ServerTimer.CurrentUtcTime();
        long idleInterval = serverTimeStampSecond - _lastFreeChanceTime;
        if (idleInterval <= _freeTimeInvertal * 3600)
        {
            //已经有一次免费的奖励转盘了
        }
        else
        {
            return true;
        }

        return VideoFreeChance || BuyFreeChance;
    }


    /// <summary>
    /// A video chance needs global reward-video uses left, a playable wheel ad entry, and fewer
    /// video spins this level than the configured limit.
    /// </summary>
    public bool HaveVideoTimes() {

        if (Singleton<AdManager>.Instance.GlobalRewardVideoRemainTimes <= 0)
        {
            return false;
        }

        if (!Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_LuckWheel))
        {
            return false;
        }

        if(_currentLevelPlayVideoTimes >= CommonConfig.add5RouletteAdEarnOneLevelChanceLimit)
        {
            return false;
        }

        return true;
    }
   

    public float GetWheelAngle( out Add5RouletteConfigItem awardItem , out int randowmIndex)
    {
       
        int awardItemCount = Add5RouletteConfig.Current.items.Count;     
        int totalWeight = 0;
        
        randowmIndex = 0;
        awardItem = null;

        int randomTime = _currentRandomTime;
        // The guaranteed spin count is parsed from the text of add5RoulettePaySpin after its first
        // seven characters.
        int payGuaranteeSpins = Int32.Parse(CommonConfig.add5RoulettePaySpin.Substring(7)); 
     
        // A purchased chance raises the weight index to at least the guaranteed spin, so paid
        // spins use that weight column even early in the level.
        if (BuyFreeChance && randomTime < payGuaranteeSpins)
        {
            randomTime = payGuaranteeSpins - 1;
        }

        // The first pass sums all the weights and remembers the item whose ID matches the
        // new-player award. That item is the result when no spin has been played yet.
        for (int i = 0; i < awardItemCount; i++)
        {

            int weight = Add5RouletteConfig.Current.items[i].GetWeight(randomTime+1);
            totalWeight += weight;

            if (Add5RouletteConfig.Current.items[i].ID == CommonConfig.add5RouletteNewAward)
            {
                randowmIndex = i;
                awardItem = Add5RouletteConfig.Current.items[i];

            }
        }

        // For later spins, draws a number up to the total weight and walks the items, subtracting
        // each weight until the draw reaches zero or below. For example, weights 5, 3, 2 and a
        // draw of 7 land on index 1.
        if (_playCount > 0)
        {
            int ranWeight = MTRandom.GetRandomInt(1, totalWeight);

            for (int i = 0; i < awardItemCount; i++)
            {
                randowmIndex = i;
                awardItem = Add5RouletteConfig.Current.items[i];

                int weight = Add5RouletteConfig.Current.items[i].GetWeight(randomTime+1);
                ranWeight -= weight;

                if (ranWeight <= 0)
                {
                    break;
                }
            }
        }
        float beRandomOffsetAngle = 5;
        // Each item owns a sector of 360/n degrees centred at index*360/n, and the offset keeps
        // the pointer 5 degrees inside the sector's edges. With 8 items, index 2 gives 90 degrees
        // plus or minus 17.5.
        return  360f / awardItemCount * randowmIndex + MTRandom.GetRandomFloat(-180f / awardItemCount + beRandomOffsetAngle, 180f / awardItemCount - beRandomOffsetAngle);
    }


    public void GainAward(Add5RouletteConfigItem awardItem)
    {             
        Singleton<GameManager>.Instance.User.GainLuckWheelAward(awardItem.awardItems);
    }



    /// <summary>
    /// Consumes the first available chance, in the same order as HaveFreeChance, and tracks the
    /// award under its system id. If no chance is available, nothing changes.
    /// </summary>
    public void UseOneChance(SystemAwardItem award)
    {
        long serverTimeStampSecond = Singleton<TimeManager>.Instance.ServerTimer.CurrentUtcTime();
        long idleInterval = serverTimeStampSecond - _lastFreeChanceTime;
        if (idleInterval > _freeTimeInvertal * 3600)
        {
            //优先先消耗免费的
            if (Singleton<TimeManager>.Instance.ServerTimer.IsValid){
                // Stamps the free-spin time with server time when the server timer is valid, and
                // otherwise with the local clock in seconds.
                _lastFreeChanceTime = serverTimeStampSecond;
            }else{
                _lastFreeChanceTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
            }           

            Tracker.Instance.TrackLuckyDraw(3,1, UserModel.GetSystemId(award.type, award.subType),award.num);
        }
        else if (VideoFreeChance)
        {
            VideoFreeChance = false;
            Tracker.Instance.TrackLuckyDraw(3,2, UserModel.GetSystemId(award.type, award.subType), award.num);
            
        }
        else if (BuyFreeChance)
        {
            BuyFreeChance =false;
            Tracker.Instance.TrackLuckyDraw(3,3, UserModel.GetSystemId(award.type, award.subType), award.num);
        }
        
    }


    /// <summary>
    /// Tracks which kind of chance a spin is about to use, with the same priority as UseOneChance.
    /// Call it before UseOneChance, because that call resets the timer or clears the flag this one
    /// reads.
    /// </summary>
    public void TrackPlayWheel()
    {
        long serverTimeStampSecond = Singleton<TimeManager>.Instance.ServerTimer.CurrentUtcTime();

        long idleInterval = serverTimeStampSecond - _lastFreeChanceTime;
        if (idleInterval > _freeTimeInvertal * 3600)
        {
            Tracker.Instance.TrackLuckyDraw(2, 1, 0, 0);
        }
        else if (VideoFreeChance)
        {
            Tracker.Instance.TrackLuckyDraw(2, 2, 0, 0);
            
        }
        else if (BuyFreeChance)
        {
            Tracker.Instance.TrackLuckyDraw(2, 3, 0, 0);
        }
    }

    /// <summary>
    /// Restores only the two saved fields, with missing keys giving 0. Per-level counters and
    /// chance flags are not persisted.
    /// </summary>
    public void DeserializeFromJson(MTJSONObject curJson)
    {
        _lastFreeChanceTime = curJson.GetLong("lastFreeChanceTime", 0);
        _playCount = curJson.GetInt("playCount", 0);

    }


    /// <summary>
    /// Writes the same two fields whether or not justSyncData is set.
    /// </summary>
    public MTJSONObject SerializeToJson(bool justSyncData)
    {

        //save data
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Set("lastFreeChanceTime", _lastFreeChanceTime);
        json.Set("playCount", _playCount);

        return json;
    }


    /// <summary>
    /// Clears the free-spin time, the play count and the per-level video count. The per-level play
    /// count, the random counter and the chance flags keep their values.
    /// </summary>
    public void ReSet()
    {
        _lastFreeChanceTime = 0;
        _currentLevelPlayVideoTimes = 0;
        _playCount = 0;
    }


}
