using Example;
using System.Linq;
using System.Text.Json.Nodes;
using QuabeRex.Purchase;
using Servers;
using UnityEngine;
using Xunit;
using static MainLoopTests;

// The shop's jobs (diamond shop, purchase prompt, subscription, sales, first pay, magic lamp, top bar),
// each from the map of a player with level 1 won; the purchase-check server answers unpaid.
public class ShopTests
{
    static string Won1()
    {
        string folder = GameRun.NewFolder();
        Isolated.Run(typeof(MainLoopTests), nameof(MainLoopTests.FirstLevelWon), folder);
        return folder;
    }


    /// <summary>With a purchase-check server and, when switches are given, a game server sending them
    /// (function id -> its config) and synced.</summary>
    static GameRun ToMapOf(string folder, JsonObject switches = null, System.Action<GameServer> server = null)
    {
        ServerSettings.PurchaseCheckUrl = PurchaseCheckServer.Start(LocalServers.FreePort());
        if (switches != null)
        {
            ServerSettings.GameServerUrl = GameServer.Start(LocalServers.FreePort());
            foreach (var f in switches)
            {
                GameServer.Current.FunctionSwitches[f.Key] = true;
                GameServer.Current.FunctionConfigs[f.Key] = f.Value?.DeepClone() ?? new JsonObject();
            }
            server?.Invoke(GameServer.Current);
        }
        var run = new GameRun(folder);
        run.Launch();
        if (switches != null) Assert.True(run.RunUntil(() => GameServerHelper.HadSyncByServer));
        ClickGuest(run);
        ToMap(run);
        return run;
    }

    static void Stop() { PurchaseCheckServer.Stop(); GameServer.Stop(); }

    // The test's own marks: the next store purchase is paid and the check server counts it paid.
    static void Paid(string iapKey)
    {
        Soomla.Store.SoomlaStore.TestMarkNextPurchasePaid();
        PurchaseCheckServer.Current.MarkPaid(iapKey);
    }

    static void Shows<T>(GameRun run) where T : Object
    {
        Assert.True(run.RunUntil(() => Find<T>() != null));
        run.RunUntil(() => false, 30);
    }

    // The prompt's Continue after a purchase: on success the awards fly, then the box closes.
    static void Continue(GameRun run, SolreTraResult result)
    {
        Shows<PurchasePromptBox>(run);
        var box = Find<PurchasePromptBox>();
        Assert.Equal(LangConfig.Current.GetLangByKey("purchase.title." + result), box.title.text);
        Assert.DoesNotContain("purchase.", box.title.text); // langConf holds the title
        box.OnContinue();
        Assert.True(run.RunUntil(() => Find<PurchasePromptBox>() == null, 600));
    }

    // The top bar's "+" opens the diamond shop, priced in the IAP sheet's units; an item's
    // buy ends unpaid at the store and the prompt shows it cancelled with nothing granted; paid (the
    // test's own marks at the store and the check server) the prompt grants the pack's diamonds, as
    // many as the shop shows (diamond2: 550 in both sheets). The "+" of lives opens the lives box.
    [Fact]
    public void DiamondsAreBoughtFromTheTopBar() => Isolated.Run(GetType(), nameof(DiamondShop), Won1());

    public static void DiamondShop(string folder)
    {
        try
        {
            using (var run = ToMapOf(folder))
            {
                var user = GameManager.Instance.User;
                int cash = user.Cash;
                var bar = Object.FindObjectOfType<UserBar>();
                bar.onBtAddMoneyClick();
                Shows<DiamondShopBox>(run);
                var item = Find<DiamondShopBox>().items[0];
                item.OnBuy();
                Continue(run, SolreTraResult.Cancel);
                Assert.Equal(cash, user.Cash);
                string key = IAPConfig.Current.GetIAPItemByKey("diamond1").iapKey;
                Paid(key);
                item.OnBuy();
                Continue(run, SolreTraResult.Succ);
                Assert.Equal(cash + 100, user.Cash);
                Assert.Equal(new[] { key }, PurchaseCheckServer.Current.Checked);
                var second = Find<DiamondShopBox>().items[1];
                Assert.Equal(("$1.99", "$10.00", "550"), (item.price.text, second.price.text, second.disNum.text));
                Paid(IAPConfig.Current.GetIAPItemByKey("diamond2").iapKey);
                second.OnBuy();
                Continue(run, SolreTraResult.Succ);
                Assert.Equal(cash + 100 + 550, user.Cash);
                Find<DiamondShopBox>().OnClose();
                Assert.True(run.RunUntil(() => Find<DiamondShopBox>() == null));
                bar.onBtAddHpClick(null);
                Shows<EnergyBox>(run);
            }
        }
        finally { Stop(); }
    }

    // The shop's "subscribe" opens the subscription box; subscribing unpaid ends in the prompt
    // with no gift and no subscription; paid, the box turns to its claim view, grants the gift and
    // the subscription runs its days; Claim closes it.
    [Fact]
    public void SubscriptionIsBoughtAndClaimed() => Isolated.Run(GetType(), nameof(Subscription), Won1());

    public static void Subscription(string folder)
    {
        try
        {
            using (var run = ToMapOf(folder))
            {
                var user = GameManager.Instance.User;
                int cash = user.Cash;
                Object.FindObjectOfType<UserBar>().onBtAddMoneyClick();
                Shows<DiamondShopBox>(run);
                Find<DiamondShopBox>().OnClickSubscribe();
                Shows<SubscribeBox>(run);
                var box = Find<SubscribeBox>();
                box.OnClickSuscribe();
                Continue(run, SolreTraResult.Cancel);
                Assert.False(SubscribeMgr.IsSub);
                Assert.False(box.giftObj.activeSelf);
                Assert.Equal(cash, user.Cash);
                Paid(IAPConfig.Current.GetIAPItemByKey("subscribe").iapKey);
                box.OnClickSuscribe();
                Assert.True(run.RunUntil(() => box.giftObj.activeSelf, 600));
                Assert.Equal(cash + 50, user.Cash);
                Assert.True(SubscribeMgr.IsSub);
                Assert.InRange(user.SubscribeExTime - QuabeRex.Utils.TimeUtil.GetUTCTimestamp(QuabeRex.Utils.TimeUtil.TimeUnit.Seconds), 30 * 86400L - 60, 30 * 86400L);
                box.OnClickClaim();
                Assert.True(run.RunUntil(() => Find<SubscribeBox>() == null));
            }
        }
        finally { Stop(); }
    }

    // With the holiday sale switched on by the game server, whose clock stands in the sheet's holiday
    // window, the map shows the sale box; closed, the map's sale entry opens it again; its buy, paid,
    // grants the sale's pack and ends the sale.
    [Fact]
    public void HolidaySaleIsBought() => Isolated.Run(GetType(), nameof(HolidaySale), Won1());

    public static void HolidaySale(string folder)
    {
        try
        {
            var switches = new JsonObject { [((int)FunctionType.Holiaday).ToString()] = null };
            using (var run = ToMapOf(folder, switches, g => g.Now = () => new System.DateTime(2017, 1, 1, 0, 30, 0, System.DateTimeKind.Utc)))
            {
                var user = GameManager.Instance.User;
                Assert.True(run.RunUntil(() => LimitedTimeSaleHelper.Instance.CurrentLtsItem != null));
                var sale = LimitedTimeSaleHelper.Instance.CurrentLtsItem;
                Assert.Equal(1, sale.type);
                run.RunUntil(() => false, 60);
                Shows<LimitedTimeSaleBox>(run); // the map shows a new sale by itself
                Find<LimitedTimeSaleBox>().OnClose();
                Assert.True(run.RunUntil(() => Find<LimitedTimeSaleBox>() == null));
                UILimitedTimeSaleEntry.Current.OnClick();
                Shows<LimitedTimeSaleBox>(run);
                int cash = user.Cash;
                var pack = IAPConfig.Current.GetIAPItemByKey(sale.iapKey);
                Paid(pack.iapKey);
                Find<LimitedTimeSaleBox>().OnBuy();
                Continue(run, SolreTraResult.Succ);
                Assert.Equal(cash + pack.awardItems[0].num, user.Cash);
                Assert.Null(LimitedTimeSaleHelper.Instance.CurrentLtsItem);
            }
        }
        finally { Stop(); }
    }

    // The game server's online sale (level reached, inside its window) shows its box on the
    // map as the first show of the day; its buy, unpaid, grants nothing and leaves the sale unbought;
    // closed, the map's entry opens it again.
    [Fact]
    public void OnlineSaleIsOffered() => Isolated.Run(GetType(), nameof(OnlineSale), Won1());

    public static void OnlineSale(string folder)
    {
        try
        {
            var switches = new JsonObject { [((int)FunctionType.OnlineSale).ToString()] = new JsonObject {
                ["id"] = 1, ["startTime"] = "2000/01/01/00/00/00", ["endTime"] = "2100/01/01/00/00/00", ["itemId"] = 1 } };
            using (var run = ToMapOf(folder, switches))
            {
                var user = GameManager.Instance.User;
                int cash = user.Cash;
                Shows<OnlineSaleBox>(run);
                Assert.True(OnlineSaleManager.Instance.IsOpen);
                Find<OnlineSaleBox>().OnBuy();
                Continue(run, SolreTraResult.Cancel);
                Assert.Equal(cash, user.Cash);
                Assert.False(OnlineSaleManager.Instance.dataModel.HasBuy);
                Find<OnlineSaleBox>().OnClose();
                Assert.True(run.RunUntil(() => Find<OnlineSaleBox>() == null));
                Find<OnlineSaleEntry>().OnClick(); // the map's entry opens it again
                Shows<OnlineSaleBox>(run);
            }
        }
        finally { Stop(); }
    }

    // The diamond shop shows the first-pay offer to a synced player who never paid; its buy,
    // paid, grants the starter pack and the offer is gone.
    [Fact]
    public void FirstPayOfferIsBought() => Isolated.Run(GetType(), nameof(FirstPay), Won1());

    public static void FirstPay(string folder)
    {
        try
        {
            using (var run = ToMapOf(folder, new JsonObject()))
            {
                var user = GameManager.Instance.User;
                int cash = user.Cash, stripes = user.GetStartProp(StartPropType.Stripe);
                Object.FindObjectOfType<UserBar>().onBtAddMoneyClick();
                Shows<DiamondShopBox>(run);
                var shop = Find<DiamondShopBox>();
                Assert.True(shop.firstPayItem.activeSelf);
                Paid(FirstPayMgr.newIAPKey);
                shop.FirstBuy();
                Continue(run, SolreTraResult.Succ);
                Assert.Equal((cash + 300, stripes + 1), (user.Cash, user.GetStartProp(StartPropType.Stripe)));
                Assert.True(user.HasPaid);
                Assert.False(FirstPayMgr.NeedShow);
                Assert.False(shop.firstPayItem.activeSelf);
            }
        }
        finally { Stop(); }
    }

    // The game server's buy-diamond activity (2 h of unlimited lives), with the first-pay offer
    // switched off, shows the shop's row; the pack it flags (diamond2), paid, adds its diamonds and the lives.
    [Fact]
    public void BuyDiamondActivityAddsUnlimitedLives() => Isolated.Run(GetType(), nameof(BuyDiamondActivity), Won1());

    public static void BuyDiamondActivity(string folder)
    {
        try
        {
            var switches = new JsonObject { [((int)FunctionType.UnLimitEnergy).ToString()] = null };
            using (var run = ToMapOf(folder, switches, g =>
            {
                g.FunctionSwitches[((int)FunctionType.FirstPay).ToString()] = false;
                g.BuyDiamondActivity = new JsonObject { ["infiniteEnergyTime"] = 120, ["endTime"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600 };
            }))
            {
                var user = GameManager.Instance.User;
                Object.FindObjectOfType<UserBar>().onBtAddMoneyClick();
                Shows<DiamondShopBox>(run);
                var shop = Find<DiamondShopBox>();
                Assert.True(shop.unLimitPayItem.activeSelf);
                int cash = user.Cash;
                Paid(IAPConfig.Current.GetIAPItemByKey("diamond2").iapKey);
                shop.items[1].OnBuy();
                Continue(run, SolreTraResult.Succ);
                Assert.Equal(cash + IAPConfig.Current.GetIAPItemByKey("diamond2").awardItems[0].num, user.Cash); // its discounted count
                Assert.True(user.EnergyStatus.NeedShowUnLimitTimeTips()); // queued on the map: it starts as the map's top bar shows again
                run.Game.GotoMapScene();
                ToMap(run);
                Assert.InRange(user.EnergyStatus.UnLimitEnergyRemainTime, 120 * 60 - 60, 120 * 60);
            }
        }
        finally { Stop(); }
    }

    // With the lamp switched on and its level reached, the map opens the magic lamp through the
    // popup manager; a wish spends its diamonds for more and moves to the next tier.
    [Fact]
    public void MagicLampWishGivesDiamonds() => Isolated.Run(GetType(), nameof(MagicLamp), Won1());

    public static void MagicLamp(string folder)
    {
        try
        {
            var switches = new JsonObject { [((int)FunctionType.MagicLamp).ToString()] = null };
            using (var run = ToMapOf(folder, switches))
            {
                var user = GameManager.Instance.User;
                Shows<MagicLampBox>(run);
                int cash = user.Cash;
                Find<MagicLampBox>().OnWish(); // "10:30:10:20": 10 diamonds for 20
                Assert.Equal(cash + 10, user.Cash);
                Assert.Equal(1, user.MagicLamp.LampLevel);
                Find<MagicLampBox>().OnClose();
                Assert.True(run.RunUntil(() => Find<MagicLampBox>() == null));
                Assert.True(MagicLampManager.Instance.ShouldShowIcon);
            }
        }
        finally { Stop(); }
    }
}
