// The engine's part of the start, shared by the example and the tests: folders, the packed config,
// the root class of each scene the game loads and the prefabs it loads by path asking for a class.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Example
{
    /// <summary>A scene's main camera: orthographic, tagged MainCamera, with the game's CameraAdapter.</summary>
    public class SceneCamera : MonoBehaviour
    {
        void Awake()
        {
            gameObject.name = "Main Camera";
            gameObject.tag = "MainCamera";
            transform.position = new Vector3(0f, 0f, -10f);
            gameObject.AddComponent<Camera>().orthographic = true;
            gameObject.AddComponent<QuabeRex.CameraAdapter>();
        }
    }

    /// <summary>A scene's UI: the root canvas "/UI" that UIManager builds its layers in, holding the
    /// PopupPanelManager and the scene's other parts kept in UIManager's cache (a later scene's copy
    /// gives way to the one kept over scene loads).</summary>
    public class SceneUI : MonoBehaviour
    {
        void Awake()
        {
            gameObject.name = "UI";
            gameObject.AddComponent<Canvas>();
            var popups = new GameObject("PopupPanelManager", typeof(RectTransform));
            popups.transform.SetParent(transform, false);
            popups.AddComponent<PopupPanelManager>();
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
                if (root.GetComponent<UICacheInfo>() != null) root.transform.SetParent(transform, false);
        }
    }

    /// <summary>The level scene's touch area for the board: a 2D box with the game's TouchSimulator. It rides,
    /// with the main camera, on the grid camera's holder, so the box stays over the board the camera shows.</summary>
    public class BoardTouch : MonoBehaviour
    {
        void Awake()
        {
            gameObject.AddComponent<BoxCollider2D>();
            gameObject.AddComponent<QuabeRex.TouchSimulator>();
            var gridCamera = FindObjectOfType<GridCamera>();
            if (gridCamera != null && gridCamera.cameraHolder != null)
            {
                transform.SetParent(gridCamera.cameraHolder, false);
                Camera.main.transform.SetParent(gridCamera.cameraHolder, false);
            }
        }
    }

    /// <summary>The level scene's bottom bar layout: a booster button (LevelBottomBarItem) per in-level booster.</summary>
    public class BottomBarItems : MonoBehaviour
    {
        void Awake()
        {
            var bar = FindObjectOfType<LevelBottomBar>();
            if (bar == null) return;
            foreach (PropsType type in new[] { PropsType.Spoon, PropsType.Cross, PropsType.ColorBomb })
            {
                var item = Instantiate(Resources.Load<LevelBottomBarItem>("Level/LevelBottomBarItem"), bar.Props, false);
                item.name = type.ToString();
                item.type = type;
            }
        }
    }

    /// <summary>The map's side bar layout: a tab (SideBarTab) with its panel for messages, quests and
    /// achievements, and the quest entry that fills the quest panel.</summary>
    public class SideBarTabs : MonoBehaviour
    {
        void Awake()
        {
            var bar = FindObjectOfType<SideBar>();
            if (bar == null) return;
            foreach (Type type in new[] { typeof(SideBarMessagePanel), typeof(UIQuest), typeof(SideBarAchievementPanel) })
            {
                // Each part's own placeholder for the part it is joined to gives way to that part.
                var asset = (SideBarPanel)Resources.Load("SideBar/" + type.Name, type);
                DestroyImmediate(asset.sideBarTab.gameObject, true);
                if (asset is UIQuest quests)
                {
                    // An icon per target type; the first quest card (the panel copies it) shows up to three rewards.
                    quests.targetSprites = new Sprite[Enum.GetValues(typeof(QuestIllustrationEnum)).Length];
                    var card = quests.quests[0];
                    card.rewardsUI = Enumerable.Range(0, 3).Select(i =>
                    {
                        var reward = new GameObject("reward" + i, typeof(RectTransform)).transform;
                        reward.SetParent(card.item.transform, false);
                        var count = new GameObject("count", typeof(RectTransform), typeof(UnityEngine.UI.Text));
                        var icon = new GameObject("icon", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                        count.transform.SetParent(reward, false);
                        icon.transform.SetParent(reward, false);
                        return new UIQuestItem.RewardRef { count = count.GetComponent<UnityEngine.UI.Text>(), icon = icon.GetComponent<UnityEngine.UI.Image>() };
                    }).ToArray();
                }
                if (asset is SideBarAchievementPanel achievements)
                {
                    // One achievement view for tiers of one action (the panel clones it as needed).
                    var top = Resources.Load<AchievementTopItem>("SideBar/AchievementTopItem");
                    top.progressText = top.progressText.Take(1).ToArray();
                    top.progressImage = top.progressImage.Take(1).ToArray();
                    top.icon = top.icon.Take(1).ToArray();
                    top.transform.SetParent(achievements.itemHolder, false);
                    achievements.topItemPerfabs.Add(top);
                }
                asset.gameObject.SetActive(false); // shown by its tab
                var panel = Instantiate(asset, bar.transform, false);
                var tab = Resources.Load<SideBarTab>("SideBar/Tab" + type.Name);
                DestroyImmediate(tab.panelView.gameObject, true);
                tab.panelView = panel;
                Instantiate(tab, bar.transform, false);
                if (panel is UIQuest quest)
                {
                    var entry = Resources.Load<UIQuestEntry>("Map/UIQuestEntry");
                    DestroyImmediate(entry.quest.gameObject, true);
                    entry.quest = quest;
                    Instantiate(entry, bar.transform, false);
                }
            }
        }
    }

    /// <summary>The settings bar (the map's and the level's) and the map's side bar (a part of their object) animate on their own object: a "show"
    /// and a "hide" clip whose end event tells the bar that the clip has ended (AnimationEnd with the clip's name).</summary>
    public class BarAnimation : MonoBehaviour
    {
        void Awake()
        {
            var settings = GetComponent<SettingsBar>();
            if (settings != null) settings.animator = Animate(settings.animator);
            var side = GetComponent<SideBar>();
            if (side != null) side.animator = Animate(side.animator);
        }

        Animator Animate(Animator placeholder)
        {
            DestroyImmediate(placeholder.gameObject);
            var animator = gameObject.AddComponent<Animator>();
            foreach (string clip in new[] { "show", "hide" })
                EngineHost.AddAnimatorState(animator, clip, new AnimationClip { length = 0.3f,
                    events = new[] { new AnimationEvent { functionName = "AnimationEnd", stringParameter = clip, time = 0.3f } } });
            return animator;
        }
    }

    /// <summary>The kept rank bar's row template (a RankItem in its list), which the bar copies for each ranked friend.</summary>
    public class RankBarRow : MonoBehaviour
    {
        void Awake()
        {
            RankBar bar = RankBar.Current;
            if (bar != null && bar._items.Count == 0)
                bar._items.Add(Instantiate(Resources.Load<RankItem>("RankBar/RankItem"), bar.itemHolder, false).gameObject);
        }
    }

    public static class GameStart
    {
        public const string FirstScene = "Main";

        /// <summary>Packs the config into <paramref name="streamingAssets"/> and sets the engine's folders.</summary>
        public static void SetFolders(string streamingAssets, string persistentData)
        {
            ConfigPack.PackInto(streamingAssets);
            EngineHost.SetFolders(streamingAssets, persistentData);
        }

        /// <summary>Scenes: the first holds Main; the others are GameManager.GetScenePath(SceneType) with their controller
        /// (the launcher's also the loading screen); each has its main camera and, but the first and the loading
        /// scene (its screen is the kept LoadingTips), its UI canvas with the bars kept over scene loads, and the
        /// objects of the map and the level that the game finds by their static Current (the level's booster
        /// buttons too); the map's zones 1 and 2; the level editor's scene and prefabs and the replay scene (EditorLayout).
        /// Prefabs: each screen of PopupPanelManager's own table (CreateDefaultPopupPanelAnimInfo) at its path, any other box at
        /// ShowGeneralBox's Popup/<class>, and the store's purchase platform; the map's layout (MapLayout).
        /// Call it before subscribing to EngineHost.Log: the table warns about every class it does not list.</summary>
        public static void Register()
        {
            // The main camera and UI canvas come first, so the controllers' Awake finds them.
            EngineHost.RegisterScene(FirstScene, typeof(SceneCamera), typeof(Main), typeof(EmailManager));
            // LoadingTips is the persistent loading screen that GameManager.ChangeScene shows; it keeps
            // itself over scene loads and drops the copy of a later load of this scene.
            // The UI parts of every game scene that UIManager keeps over scene loads; the map's and the level's
            // own objects that the game reaches through their static Current.
            Type[] ui = { typeof(SceneCamera), typeof(SceneUI), typeof(UIBoxOverlay), typeof(RankBar), typeof(RankBarRow), typeof(UserInfo), typeof(PromptInfo) };
            string launcher = global::GameManager.GetScenePath(SceneType.LauncherScene), map = global::GameManager.GetScenePath(SceneType.MapScene),
                level = global::GameManager.GetScenePath(SceneType.LevelScene);
            EngineHost.RegisterScene(launcher, ui.Concat(new[] { typeof(Launcher), typeof(LoadingTips) }).ToArray());
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.LoadingScene), typeof(SceneCamera), typeof(LoadingScene));
            EngineHost.RegisterScene(map, ui.Concat(new[] { typeof(SideBar), typeof(SettingsBar), typeof(UserBar), typeof(UIDailyBonusEntry), typeof(MagicLampMapEntry), typeof(UIAwardEmailEntry),
                typeof(UIEmailBonusEntry), typeof(UIFreeGfitEntry), typeof(UILimitedTimeSaleEntry), typeof(FacebookLikeEntry), typeof(FriendCountBoxEnter), typeof(UIDownloadingEntry), typeof(SideBarTabs) }).Concat(MapLayout.Roots).Append(typeof(MapController)).ToArray());
            EngineHost.RegisterScene(level, ui.Concat(new[] { typeof(BoardTouch), typeof(CameraShake), typeof(EffectController), typeof(AnimCurveManager),
                typeof(LevelWeeksProp), typeof(RedGreenPowerProp), typeof(BottomBarItems), typeof(SettingsBar), typeof(LevelController) }).ToArray());
            foreach (string scene in new[] { launcher, map, level }) EngineHost.RegisterSceneParts(scene, typeof(RankBar), typeof(CanvasGroupFade)); // its fade
            EngineHost.RegisterSceneParts(level, typeof(LevelWeeksProp), typeof(EventTriggerListener)); // its tap
            EngineHost.RegisterSceneParts(map, typeof(FriendCountBoxEnter), typeof(UIElementEffect)); // its glow
            foreach (Type bar in new[] { typeof(SettingsBar), typeof(SideBar) }) EngineHost.RegisterSceneParts(map, bar, typeof(BarAnimation)); // its clips
            EngineHost.RegisterSceneParts(level, typeof(SettingsBar), typeof(BarAnimation));

            // The map's zones 1 and 2, the first and the second half of the levels sheet's levels: under a zone's level buttons'
            // holder a place (Level<id>) for each of its levels, a background spanning them, and a first child named by its
            // last level, as GameConfig and MapController read a zone.
            int[] levels = LevelIds();
            for (int z = 0; z < 2; z++)
            {
                int[] ids = z == 0 ? levels.Take((levels.Length + 1) / 2).ToArray() : levels.Skip((levels.Length + 1) / 2).ToArray();
                EngineHost.RegisterPrefab("Map/Zone" + (z + 1), typeof(MapZone), zone =>
                {
                    MapLayout.LevelPlaces(zone.GetComponent<MapZone>(), ids);
                    new GameObject(ids.Max().ToString()).transform.SetParent(zone.transform, false);
                    zone.transform.GetChild(zone.transform.childCount - 1).SetAsFirstSibling();
                });
            }
            // The timed events' screens that MapController lays over the map.
            EngineHost.RegisterPrefab("TastyCircus/TastyCircusPanel", typeof(TastyCircusController));
            // The Halloween track: five level places, each with its number text and progress points, fading as one.
            EngineHost.RegisterPrefab("Halloween/HalloweenPanel", typeof(HalloweenController), panel =>
            {
                Transform levels = panel.transform.Find("levelContent");
                levels.gameObject.AddComponent<CanvasGroup>();
                for (int i = 0; i < 5; i++)
                {
                    var place = new GameObject("Level" + (i + 1), typeof(RectTransform)).transform;
                    place.SetParent(levels, false);
                    new GameObject("Text", typeof(RectTransform), typeof(UnityEngine.UI.Text), typeof(UnityEngine.UI.Outline)).transform.SetParent(place, false);
                    var points = new GameObject("Points", typeof(RectTransform)).transform;
                    points.SetParent(place, false);
                    new GameObject("Point", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform.SetParent(points, false);
                }
            });
            EngineHost.RegisterPrefab("Christmas/ChristmasPanel", typeof(ChristmasController));
            // The week race screen: its rank list (WeekRaceRank) in its content.
            EngineHost.RegisterPrefab("Prefabs/WeekRace/WeekRaceUI", typeof(WeekRaceUIManager), ui =>
                UnityEngine.Object.Instantiate(Resources.Load<WeekRaceRank>("Prefabs/WeekRace/WeekRaceRank"), ui.GetComponent<WeekRaceUIManager>().content.transform, false));
            // The rank list's row template (itemHolder): a row (WeekRaceRankItem) with the texts and images it fills.
            EngineHost.RegisterPrefab("Prefabs/WeekRace/WeekRaceRank", typeof(WeekRaceRank), list =>
            {
                Transform template = list.GetComponent<WeekRaceRank>().itemHolder.transform;
                var row = template.gameObject.AddComponent<WeekRaceRankItem>();
                T Part<T>(string name) where T : Component => Ui(template, name, typeof(T)).GetComponent<T>();
                row.rankNumberText = Part<UnityEngine.UI.Text>("RankNumber");
                row.rankCrownImage = Part<UnityEngine.UI.Image>("Crown");
                row.rankAvatarImage = Part<UnityEngine.UI.Image>("Avatar");
                row.userNameText = Part<UnityEngine.UI.Text>("Name");
                row.giftBoxImage = Part<UnityEngine.UI.Image>("GiftBox");
                row.highestScoreText = Part<UnityEngine.UI.Text>("Score");
            });
            EditorLayout.Register();

            // The table is a plain lookup on the type, asked on a bare manager (no scene object); it warns
            // about screens it doesn't list, so the console is off meanwhile.
            var manager = (PopupPanelManager)RuntimeHelpers.GetUninitializedObject(typeof(PopupPanelManager));
            bool console = EngineHost.ConsoleLog;
            EngineHost.ConsoleLog = false;
            try
            {
                foreach (Type t in typeof(PopupPanel).Assembly.GetTypes().Where(x => typeof(MonoBehaviour).IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters))
                {
                    string url = manager.CreateDefaultPopupPanelAnimInfo(t).url;
                    // a box the table does not list opens through ShowGeneralBox<T>, from Popup/<T>
                    if (string.IsNullOrEmpty(url) && typeof(PopupPanel).IsAssignableFrom(t)) url = "Popup/" + t;
                    if (!string.IsNullOrEmpty(url)) EngineHost.RegisterPrefab(url, t);
                }
            }
            finally { EngineHost.ConsoleLog = console; }
            // The +5 moves box holds the lucky wheel, a slot (icon, highlight) per prize of the wheel's sheet.
            EngineHost.RegisterPrefab("Popup/Add5", typeof(AddFiveStep), box =>
            {
                var wheel = Resources.Load<LuckWheelBox>("Popup/Add5/LuckWheel");
                int prizes = Add5RouletteConfig.Current.items.Count;
                wheel._awardIcon = wheel._awardIcon.Take(prizes).ToArray();
                wheel._selectBk = wheel._selectBk.Take(prizes).ToArray();
                var addFive = typeof(LuckWheelBox).GetField("_addFive", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                UnityEngine.Object.DestroyImmediate(((Component)addFive.GetValue(wheel)).gameObject, true);
                addFive.SetValue(wheel, box.GetComponent<AddFiveStep>());
                wheel.transform.SetParent(box.transform, false);
            });
            // The daily bonus: its day cell (with its animator) in the content of a scroll view, laid three to a row.
            EngineHost.RegisterPrefab("Popup/DailybonusNew", typeof(UIDailyBonus), panel =>
            {
                var bonus = panel.GetComponent<UIDailyBonus>();
                var scroll = new GameObject("Scroll View", typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect)).transform;
                scroll.SetParent(panel.transform, false);
                var content = new GameObject("Content", typeof(RectTransform)).transform;
                content.SetParent(scroll, false);
                var f = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                var cell = (UIDailyBonusCellNew)typeof(UIDailyBonus).GetField("_prototypeCell", f).GetValue(bonus);
                cell.transform.SetParent(content, false);
                cell.gameObject.AddComponent<Animator>();
                foreach (var (name, value) in new[] { ("_countPerLine", (object)3), ("_horDis", 200f), ("_verDis", 200f) })
                    typeof(UIDailyBonus).GetField(name, f).SetValue(bonus, value);
            });
            // The cheat panel's buttons (a Button with its label), and its robot view (SimView, shown by the auto-run
            // button): the single and multi-level modes' inputs, the robot's records list (an item template) and
            // a record's view.
            EngineHost.RegisterPrefab("Popup/CheatButton", typeof(UnityEngine.UI.Button), button => Ui(button.transform, "Text", typeof(UnityEngine.UI.Text)));
            EngineHost.RegisterPrefab("Popup/CheatPanel", typeof(CheatPanel), panel =>
            {
                Transform sim = Ui(panel.transform, "SimView");
                sim.gameObject.SetActive(false);
                Type[] input = { typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.InputField) }, text = { typeof(UnityEngine.UI.Text) };
                Ui(sim, "Content/ToggleSingle", typeof(UnityEngine.UI.Toggle));
                Ui(sim, "Content/ToggleMulti", typeof(UnityEngine.UI.Toggle));
                foreach (string field in new[] { "ToggleSingle/InputTestTimes", "ToggleMulti/InputTestId", "ToggleMulti/InputEndLevel", "ToggleMulti/InputMinLeftSteps" })
                    Ui(sim, "Content/" + field, input);
                Ui(sim, "Content/ToggleSingle/TextLastResult", text);
                Ui(sim, "Content/TestDataScroller", typeof(UnityEngine.UI.ScrollRect));
                Ui(sim, "Content/TestDataScroller/Viewport/Content/Item/ButtonName", typeof(UnityEngine.UI.Button)).parent.gameObject.SetActive(false);
                Ui(sim, "Content/TestDataScroller/Viewport/Content/Item/ButtonName/Text", text);
                foreach (string name in new[] { "TextTestDataName", "TextUploadInfo" }) Ui(sim, "Content/TestDataView/Content/" + name, text);
                foreach (string name in new[] { "ButtonDelete", "ButtonUpload", "ButtonCancel" }) Ui(sim, "Content/TestDataView/Content/" + name, typeof(UnityEngine.UI.Button));
            });
            // The store: SolreTraManager instantiates its purchase platform from this prefab.
            EngineHost.RegisterPrefab("SolreTraManager/MTIPurchasePlatformItem", typeof(QuabeRex.Purchase.MTIPurchasePlatformSoomlaStore));
            MapLayout.Register();
        }

        /// <summary>The UI object at <paramref name="path"/> under <paramref name="root"/> (made, with the objects on its way,
        /// if missing), carrying <paramref name="parts"/>.</summary>
        internal static Transform Ui(Transform root, string path, params Type[] parts)
        {
            Transform t = root;
            foreach (string name in path.Split('/'))
            {
                Transform child = null; // (Find would make a blank child of a placeholder)
                for (int i = 0; i < t.childCount && child == null; i++) if (t.GetChild(i).name == name) child = t.GetChild(i);
                if (child == null)
                {
                    child = new GameObject(name, typeof(RectTransform)).transform;
                    child.SetParent(t, false);
                }
                t = child;
            }
            foreach (Type part in parts) if (t.GetComponent(part) == null) t.gameObject.AddComponent(part);
            return t;
        }

        /// <summary>Starts the assets server stand-in on a free port, serving the sample bundle index and bundles
        /// (src/StreamingAssets/AssetBundles), and points ServerSettings.AssetsUrl at it.</summary>
        public static void ServeAssets()
        {
            ServerSettings.AssetsUrl = Servers.AssetServer.Start(LocalServers.FreePort(), System.IO.Path.Combine(ConfigPack.DataFolder(), "AssetBundles"));
        }

        static int[] LevelIds()
        {
            using var doc = System.Text.Json.JsonDocument.Parse(ConfigPack.Sheets(ConfigPack.DataFolder())["levels"]);
            return doc.RootElement.GetProperty("levels").EnumerateArray().Select(l => l.GetProperty("id").GetInt32()).ToArray();
        }

        /// <summary>The live GameManager, if the game made one (GameManager.Instance would make one).</summary>
        public static GameManager GameManager => UnityEngine.Object.FindObjectOfType<GameManager>();

        /// <summary>GameManager.isLaunched: LaunchComplete has been raised.</summary>
        public static bool Launched => GameManager != null && GameManager.isLaunched;

        /// <summary>The launcher's buttons that are shown, with their texts (none while the launcher is loading or gone).</summary>
        public static (string button, string text)[] LauncherButtons()
        {
            var l = UnityEngine.Object.FindObjectOfType<Launcher>();
            if (l == null) return new (string, string)[0];
            return new[] { ("play", l.playButton), ("facebookLogout", l.facebookLogoutButton), ("normalLogout", l.normalLogoutButton),
                           ("normal", l.normalButton), ("facebook", l.facebookButton), ("guest", l.guestButton) }
                .Where(p => p.Item2 != null && p.Item2.activeInHierarchy)
                .Select(p => (p.Item1, p.Item2.GetComponentInChildren<UnityEngine.UI.Text>()?.text))
                .ToArray();
        }
    }
}
