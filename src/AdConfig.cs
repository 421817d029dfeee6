/// <summary>
/// -- 广告配置类
/// </summary>
public class AdConfig {
    /// <summary>
    /// Defaults used when the server sends no value. The three outcome probabilities (20, 30 and
    /// 50) add up to 100.
    /// </summary>
    public AdConfig() {
        //-- default config
        this.Open = true;
        this.AdType = AdType.rewardVideo;
        this.Ttl = 0;
        this.Desc = string.Empty;
        this.MinLevel = 0;
        // 9999 works as a practical "no limit" on how many ads can be watched.
        this.MaxTimes = 9999;
        this.LevelInterval = 0;
        this.Diamonds = 1;
        this.AdProbability = 50;
        this.Steps = 5;
        this.DownloadPromptProbability = 50;
        // Stored as an int even though it reads as a flag. 1 is the default.
        this.IsClickMandatory = 1;
        this.AddType = 1;
        this.Lives = 1;
        // 3600 seconds is one hour of unlimited lives.
        this.UnlimitedLifeValidSeconds = 3600;
        this.FreeTry = 5;
        this.DailyTry = 1;
        this.RewardTry = 3;
        this.FreeDice = 3;
        this.RewardDice = 1;
        this.AdOnlyProbability = 20;
        this.DiamondOnlyProbability = 30;
        this.DiamondAndAdProbability = 50;
        // Delay is in milliseconds, so 2000 means a 2 second cooldown.
        this.Delay = 2000;
    }

    public bool Open { get; set; }

    /// <summary>
    /// -- 广告类型
    /// </summary>
    public AdType AdType { get; set; }

    /// <summary>
    /// -- 广告时长,毫秒例如1小时表示的毫秒1000*60*60
    /// (参照Lobby系统,直接读取的服务器配置，在unity代码里不用动)
    /// </summary>
    public long Ttl { get; set; }

    /// <summary>
    ///-- 描述
    /// </summary>
    public string Desc { get; set; }

    /// <summary>
    /// -- 出现广告入口的等级限制
    /// </summary>
    public int MinLevel { get; set; }

    /// <summary>
    /// -- 一局游戏中能看的广告次数
    /// </summary>
    public int MaxTimes { get; set; }

    /// <summary>
    /// -- 出现广告的关卡间隔
    /// </summary>
    public int LevelInterval { get; set; }

    /// <summary>
    /// -- 看广告可得钻石数量
    /// </summary>
    public int Diamonds { get; set; }

    /// <summary>
    /// -- 看广告的概率【ForceFree才用该属性】
    /// </summary>
    public int AdProbability { get; set; }

    /// <summary>
    /// -- 看广告可前进的步数
    /// </summary>
    public int Steps { get; set; }

    /// <summary>
    /// -- 广告下载提示的概率
    /// </summary>
    public int DownloadPromptProbability { get; set; }

    /// <summary>
    /// -- 是否为必看广告，true为必看，false为可跳过
    /// </summary>
    public int IsClickMandatory { get; set; }

    /// <summary>
    /// -- 获得类型，0为钻石，1为道具
    /// </summary>
    public int AddType { get; set; }

    /// <summary>
    /// -- Lives
    /// </summary>
    public int Lives { get; set; }

    /// <summary>
    /// -- UnlimitedLifeValidSeconds
    /// </summary>
    public int UnlimitedLifeValidSeconds { get; set; }

    /// <summary>
    /// -- 免费试玩次數
    /// </summary>
    public int FreeTry { get; set; }

    /// <summary>
    /// -- 每日最大次数
    /// </summary>
    public int DailyTry { get; set; }

    /// <summary>
    /// -- 奖励试玩次数
    /// </summary>
    public int RewardTry { get; set; }

    /// <summary>
    /// -- FreeDice
    /// </summary>
    public int FreeDice { get; set; }

    /// <summary>
    /// -- RewardDice
    /// </summary>
    public int RewardDice { get; set; }

    /// <summary>
    /// -- 获得骰子的概率【只看广告】
    /// </summary>
    public int AdOnlyProbability { get; set; }

    /// <summary>
    /// -- 直接获得骰子的概率【只看广告】
    /// </summary>
    public int DiamondOnlyProbability { get; set; }

    /// <summary>
    /// -- 直接获得骰子并可以继续看广告的概率【只看广告】
    /// </summary>
    public int DiamondAndAdProbability { get; set; }

    /// <summary>
    /// -- cd 每次看广告间隔时间
    /// </summary>
    public int Delay { get; set; }

    /// <summary>
    /// Lists every property for logging. Keep the placeholder indexes in step if a property is
    /// added.
    /// </summary>
    public override string ToString() {
        return string.Format("[AdConfig: Open={0}, AdType={1}, Ttl={2}, Desc={3}, MinLevel={4}, MaxTimes={5}, LevelInterval={6}, Diamonds={7}, AdProbability={8}, Steps={9}, DownloadPromptProbability={10}, IsClickMandatory={11}, AddType={12}, Lives={13}, UnlimitedLifeValidSeconds={14}, FreeTry={15}, DailyTry={16}, RewardTry={17}, FreeDice={18}, RewardDice={19}, AdOnlyProbability={20}, DiamondOnlyProbability={21}, DiamondAndAdProbability={22}, Delay={23}]", Open, AdType, Ttl, Desc, MinLevel, MaxTimes, LevelInterval, Diamonds, AdProbability, Steps, DownloadPromptProbability, IsClickMandatory, AddType, Lives, UnlimitedLifeValidSeconds, FreeTry, DailyTry, RewardTry, FreeDice, RewardDice, AdOnlyProbability, DiamondOnlyProbability, DiamondAndAdProbability, Delay);
    }
}
