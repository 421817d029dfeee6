/*
 * Decides whether an ad may be shown by combining a server-fetched ad config with local game
 * settings and per-user counters. Start subscribes to the interstitial-displayed callback and the
 * enter-map event, then runs LoopReqConfig, which posts device and user fields, parses global
 * limits and one AvidAdConfig per AvidAdEnum name into _avidConfDic, and sets _isGetConfig.
 * CanPlay reads that state and refuses every ad until a successful response arrives, unless
 * needCheck is false. PlayLevelPassAd resets daily interstitial counters, asks CanPlay about the
 * pass ad and plays it; OnAdPlaySucc then bumps the counters and timestamp the next CanPlay call
 * checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// AVID类广告源的云控
/// </summary>
class AvidAdConfig
{
	/// <summary>
	/// 该广告源的开关
	/// </summary>
	public bool open = false;
	/// <summary>
	/// 该广告源两次播放之间的冷却秒数
	/// </summary>
	public float ttl = 0;
	/// <summary>
	/// 广告类型
	/// </summary>
	public string type = string.Empty;
	/// <summary>
	/// 最大次数
	/// </summary>
	public int maxTimes = -1;
	/// <summary>
	/// 广告源描述
	/// </summary>
	public string desc = string.Empty;
}

/// <summary>
/// The counters read and written here live on the user model; the global fields start as local
/// defaults and change only for keys present in a successful config response.
/// </summary>
public class AdHelper : Singleton<AdHelper>
{
	/// <summary>
	/// cheat模式启动的情况，方便debug
	/// </summary>
	private bool _debug;

	private string _apiUrl = ServerSettings.ConfigUrl + "games/api/adConfig";
	/// <summary>
	/// Keyed by AvidAdEnum member name and rebuilt on each successful response, so an ad type
	/// absent from the response has no entry.
	/// </summary>
	private Dictionary<string, AvidAdConfig> _avidConfDic = new Dictionary<string, AvidAdConfig>();
	/// <summary>
	/// Set only by a response with status 200, message "success" and a data object; while false,
	/// CanPlay refuses every ad.
	/// </summary>
	public bool _isGetConfig = false;
	/// <summary>
	/// When false, CanPlay returns true at once and skips every check.
	/// </summary>
	public bool needCheck = true;

	/// <summary>
	/// 所有激励视频广告允许最大次数
	/// </summary>
	public int globalRewardVideoMaxTimes = 6;
	/// <summary>
	/// 解锁激励视频广告允许最低等级
	/// </summary>
	public int globalRewardVideoMinLevel = 9;
	/// <summary>
	/// 所有插屏广告允许最大次数
	/// </summary>
	public int globalInterstitialMaxTimes = 5;
	/// <summary>
	/// 解锁所有插屏广告允许最低等级
	/// </summary>
	public int globalInterstitialMinLevel = 1;
	/// <summary>
	/// 精力宝箱类型广告允许最大次数
	/// </summary>
	public int energyBoxRewardVideoMaxTimes = 4;
	void Start()
	{
		_debug = GameManager.Instance.IsCheat;
		// Each displayed interstitial runs OnAdPlaySucc, which updates the counters and timestamp
		// that CanPlay checks.
		AvidlyAdsManager.onInterstitialAdDisplayed += OnAdPlaySucc; //绑定插屏广告是否已经播放回调，该事件在执行AvidlyAdsManager.PlayInterstitialAd接口弹出界面时触发
		// PlayLevelPassAd is removed again in OnDestroy.
		QuabeRex.EventManager.RegisterEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), PlayLevelPassAd);

		// The coroutine sends its request once; until that request succeeds, CanPlay keeps
		// returning false.
		StartCoroutine(LoopReqConfig());
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		QuabeRex.EventManager.UnregisterEvent<bool, bool>(TTEvent.OnEnterMap.ToString(), PlayLevelPassAd);
	}

	IEnumerator LoopReqConfig()
	{
		WWWForm form = new WWWForm();
		UserModel user = GameManager.Instance.User;
		//根据包名识别应用，防止重复包串用
		form.AddField("packageName", Application.bundleIdentifier);
		//设备平台
		form.AddField("platform", "android");

		form.AddField("gameVersion", "2.7");
		//当前游戏设备的id，设备维度
		string deviceId = AvidlyAdsManager.GetUserId();
		// A null device id is sent as an empty field.
		form.AddField("staToken", deviceId == null ? string.Empty : deviceId);

		// Without a loaded user, the account fields are left out of the request.
		if (user != null)
		{
			//服务器的用户账号id，设备维度
			form.AddField("deviceNumber", user.devId);
			//服务器的用户账号id，账号维度上返回号
			form.AddField("gameAccountId", user.uid);
			//1{完成教学}，0{未完成}
			form.AddField("completeTask", user.IsTutorPassed(user.TutorIndex) ? 1 : 0);
		}

		if (_debug) Debug.Log("EvtelorAd  req  == " + form);
		WWW www = new WWW(_apiUrl, form);

		yield return www;
		if (_debug) Debug.Log("EvtelorAd  www.error  == " + www.error);

		// A transport error or an empty body leaves the earlier config and _isGetConfig as they
		// were.
		if (string.IsNullOrEmpty(www.error) && string.IsNullOrEmpty(www.text) == false)
		{
			MTJSONObject jsonObject = MTJSON.Deserialize(www.text, true);
			if (jsonObject != null)
			{
				int status = jsonObject.GetInt("status", 0);
				string msg = jsonObject.GetString("message", string.Empty);
				MTJSONObject data = jsonObject["data"];
				if (_debug) Debug.Log("EvtelorAd  res  == " + www.text);
				// All three conditions must hold; otherwise the response is ignored.
				if (status == 200 && msg == "success" && data != null)
				{
					//成功获取配置后，读取global配置字段
					_isGetConfig = true;
					// Clearing first keeps Add below from meeting keys left by an earlier fill.
					_avidConfDic.Clear();

					QuabeRex.Utils.MTJSONObject global = data["global"];
					if (global != null)
					{
						//解析global->intersitial插屏广告配置
						QuabeRex.Utils.MTJSONObject intersitial = global["interstitial"];
						if (intersitial != null)
						{
							// The current value is passed as the default, so a missing key keeps
							// it.
							globalInterstitialMaxTimes = intersitial.GetInt("maxTimes", globalInterstitialMaxTimes);
							globalInterstitialMinLevel = intersitial.GetInt("minLevel", globalInterstitialMinLevel);
						}
						//解析global->rewardVideo激励视频广告配置
						 QuabeRex.Utils.MTJSONObject rewardVideo = global["rewardVideo"];
						if (rewardVideo != null)
						{
							globalRewardVideoMaxTimes = rewardVideo.GetInt("maxTimes", globalRewardVideoMaxTimes);
							globalRewardVideoMinLevel = rewardVideo.GetInt("minLevel", globalRewardVideoMinLevel);
						}
					}
					//其次读取各个广告类型单独的配置字段
					string[] adStrArr = System.Enum.GetNames(typeof(AvidAdEnum));
					for (int i = 0; i < adStrArr.Length; i++)
					{
						QuabeRex.Utils.MTJSONObject adEnumConf = data[adStrArr[i]];
						if (adEnumConf != null)
						{
							AvidAdConfig avidConf = new AvidAdConfig();
							// Only the integer 1 opens the source; a missing or other value leaves
							// it closed.
							avidConf.open = adEnumConf.GetInt("open", 0) == 1 ? true : false;
							avidConf.type = adEnumConf.GetString("type", string.Empty);
							// A missing maxTimes keeps -1, which CanPlay treats as no per-type
							// limit.
							avidConf.maxTimes = adEnumConf.GetInt("maxTimes", avidConf.maxTimes);
							// For storeReward the per-type limit also replaces
							// energyBoxRewardVideoMaxTimes, so a storeReward entry without
							// maxTimes sets it to -1.
							if (adStrArr[i] == AvidAdEnum.storeReward.ToString())
							{
								//解析商店视频广告单独配置的maxTime字段
								energyBoxRewardVideoMaxTimes = avidConf.maxTimes;
							}
							avidConf.ttl = adEnumConf.GetFloat("ttl", 0);
							avidConf.desc = adEnumConf.GetString("desc", string.Empty);
							_avidConfDic.Add(adStrArr[i], avidConf);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// 判断当前广告是否可以弹出,而不仅仅是广告已准备好
	/// </summary>
	/// <param name="adType">广告类型</param>
	/// <param name="lastCount">上一次该AvidAdEnum类型播放次数</param>
	/// <param name="lastTime">上一次该AvidAdEnum类型播放时间</param>
	/// <param name="minLevel">唤出广告需要达到的等级</param>
	/// <param name="funcType">云控本地配置功能类型</param>
	/// <returns></returns>
	public bool CanPlay(AvidAdEnum adType, int lastCount, long lastTime, int minLevel, FunctionType funcType)
	{
		// Checks run in order and the first failing one decides, with its reason logged; the local
		// game config is tested before the AVID config, so both sets of limits must pass.
		if (this.needCheck == false)
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", true, "无需检查可直接播放");
			return true;
		}
		//需要成功从AVID服务端读取到广告类型的json字段
		if (_isGetConfig == false)
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "未成功读取到AVID云控配置");
			return false;
		}

		UserModel user = GameManager.Instance.User;
		//等级达不到配置表需求，不弹出广告
		if (user.CurrMaxLevel < minLevel)
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "未达到游戏配置设置的最低等级");
			return false;
		}
		//当前功能未开启，则配置无效
		FunctionStatusInfo funcInfo = user.FunctionStatus;
		if (!funcInfo.IsOpen(funcType))
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "游戏配置开关未开启");
			return false;
		}
		//当功能配置为空，则配置无效
		QuabeRex.Utils.MTJSONObject funcObject = funcInfo.GetFunctionConfig(funcType);
		if (funcObject == null || funcObject.dict == null)
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "游戏配置未解析到有效字段");
			return false;
		}

		// A missing maxAmount defaults to 0, so the count check below then refuses every lastCount
		// of 0 or more.
		int maxTimes = funcObject.GetInt("maxAmount", 0);
		// cd is multiplied by 60; for example, cd 5 adds 300 to lastTime before it is compared
		// with the current timestamp.
		int ttl = funcObject.GetInt("cd", 0) * 60;

		//本地判断次数
		if (lastCount >= maxTimes)
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "观看次数为" + lastCount + ",游戏配置设置的最大次数" + maxTimes);
			return false;
		}
		//本地判断冷却秒数
		if (lastTime + ttl > TimeUtil.GetTimeStamp(true))
		{
			Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "处于游戏配置设置的冷却时间中");
			return false;
		}

		AvidAdConfig avidConf = null;
		// With no entry for this ad type, the AVID checks are skipped and the method falls through
		// to return true.
		if (_avidConfDic.TryGetValue(adType.ToString(), out avidConf))
		{
			if (_debug) Debug.Log("EvtelorAd  lastCount  == " + lastCount + "  avidConf.maxTimes  == " + avidConf.maxTimes +
				"  lastTime  == " + lastTime + "  avidConf.ttl  == " + avidConf.ttl + "  TimeUtil.GetTimeStamp(true)  == "
				+ TimeUtil.GetTimeStamp(true));

			//读取不到avidConf的情况下，直接通过检查
			if (avidConf == null)
			{
				Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", true, "AVID云控配置读取为空");
				return true;
			}

			//判断广告源是否是打开的
			if (avidConf.open == false)
			{
				Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "该广告类型的AVID云控开关未开启");
				return false;
			}
			// pass is the interstitial; every other ad type is checked against the reward-video
			// global limits.
			if (adType == AvidAdEnum.pass)
			{
				//插屏广告需要判断最低显示等级
				if (user.CurrMaxLevel < globalInterstitialMinLevel)
				{
					Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "当前解锁关卡小于插屏广告解锁关卡");
					return false;
				}
				//插屏广告需要判断总次数
				if (user.InterstitialPlayTimes >= globalInterstitialMaxTimes)
				{
					Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "当前播放次数超过插屏广告最大次数");
					return false;
				}
			}
			else
			{
				//视频广告需要判断最低显示等级
				if (user.CurrMaxLevel < globalRewardVideoMinLevel)
				{
					Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "当前解锁关卡小于激励视频解锁关卡");
					return false;
				}
				//激励视频需要判断总次数
				if (user.RewardVideoPlayTimes >= globalRewardVideoMaxTimes)
				{
					Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "当前播放次数超过激励视频最大次数");
					return false;
				}
			}

			//对maxTimes进行检查
			if (avidConf.maxTimes >= 0 && lastCount >= avidConf.maxTimes)
			{
				Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "当前播放次数超过配置中配置" + adType.ToString() + "的最大次数，配置类型中：pass为插屏广告，其余为激励视频");
				return false;
			}
			//对广告cd进行检查
			if (lastTime + avidConf.ttl > TimeUtil.GetTimeStamp(true))
			{
				Debug.LogFormat("[AdHelper] CanPlay == {0} , {1}", false, "当前广告播放处于冷却状态");
				return false;
			}
		}
		if (_debug && avidConf != null) Debug.Log("EvtelorAd   avidConf  成功  avidConf.maxTimes  == " + avidConf.maxTimes + "  lastCount  == " + lastCount);
		return true;
	}

	/// <summary>
	/// 获取所有激励类型广告剩余次数
	/// </summary>
	/// <returns></returns>
	public int GlobalRemainTimes()
	{
		// Subtracts the user's reward-video count from the possibly server-set global limit; for
		// example, 6 - 2 = 4.
		return globalRewardVideoMaxTimes - GameManager.Instance.User.RewardVideoPlayTimes;
	}

	/// <summary>
	/// 绑定在EnterMapView上实现，插屏广告播放的逻辑判断
	/// </summary>
	public void PlayLevelPassAd(bool isAutoShow, bool isTutor)
	{
		// The reset runs before CanPlay, so the first entry of a new day is checked against zero
		// counts.
		UserModel user = GameManager.Instance.User;
		//当日0点重置插屏次数显示上限
		System.DateTime lastTime = TimeUtil.FromUTCTimestamp(user.LevelPassAdTimeStamp);
		System.DateTime currTime = System.DateTime.Now;
		// The stored timestamp is converted from UTC and only its day of month is compared with
		// the local current time.
		if (lastTime.Day != currTime.Day)
		{
			user.LevelPassAdPlayCount = 0;
			user.InterstitialPlayTimes = 0;
		}
		// Only automatic, non-tutorial entries try the ad; the pass-ad count and timestamp on the
		// user feed CanPlay.
		if (isAutoShow && !isTutor &&
				CanPlay(AvidAdEnum.pass, user.LevelPassAdPlayCount,
				user.LevelPassAdTimeStamp, CommonConfig.interstitialAdEnableLevel, FunctionType.PassAd))
		{
			if (_debug) Debug.Log("EvtelorAd   插屏广告检测通过  尝试播放插屏广告");
			// A false return means no ad was ready, and that failure is tracked here; a successful
			// display is tracked by OnAdPlaySucc.
			if (!AvidlyAdsManager.PlayInterstitialAd(AvidlyAdsManager.gamePassInterstitialAdSlot))
			{
				if (_debug) Debug.Log("EvtelorAd   尝试播放插屏广告但未就绪");
				Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed,
					TrackAdsSource.LevelPassAd, 0, 0);
			}
		}
	}

	/// <summary>
	/// 插屏播放成功回调
	/// </summary>
	/// <param name="value"></param>
	private void OnAdPlaySucc(string value)
	{
		UserModel user = GameManager.Instance.User;
		// The pass-ad count and the interstitial total each grow by one per display;
		// PlayLevelPassAd zeroes both on a new day.
		user.LevelPassAdPlayCount += 1;
		Debug.LogFormat("[AdHelper] OnAdPlaySucc {0}", "增加一次插屏广告播放次数");
		user.InterstitialPlayTimes += 1;
		if (_debug) Debug.Log("EvtelorAd  OnAdPlaySucc  user.LevelPassAdTimeStamp==" + user.LevelPassAdTimeStamp + "  user.LevelPassAdPlayCount==" + user.LevelPassAdPlayCount);
		// This timestamp is the start of both cooldown checks in CanPlay and the basis for the
		// daily reset.
		user.LevelPassAdTimeStamp = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
		//AVID广告商提示需要手动暂停音乐
		SoundManager.Instance.StopBGMusic();
		Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay,
			TrackAdsSource.LevelPassAd, 0, 0);
	}
}
