// The map's part of the start's layout: the map scene's entries and parts that the game reads (the
// entries of Monopoly, the five-levels and instance zones and the online sale, the fly curves, the
// side bar's video buttons, the previous-zone arrow, the canvas scaler, the level buttons' and heads'
// holders on the scroll view's content), and the prefabs that the map and its boxes load by path.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>The map's parts as the scene holds them: the side bar's video buttons are the diamond and
    /// free-life entries they stand for, the previous-zone arrow goes back, the canvas that the
    /// scroll view (and the Halloween spider laid beside it) lies on scales to the game's 1080x1920, and
    /// the level buttons' and texts' holders, the animations', the friends' heads' and the own head lie on
    /// the scroll view's content (the zone is put there too), so they scroll with the zone.</summary>
    public class MapParts : MonoBehaviour
    {
        void Awake()
        {
            var bar = FindObjectOfType<SideBar>();
            if (bar != null)
            {
                bar.diamondADEntry = Entry<SideDiamondADEntry>(bar.diamondADEntry);
                bar.energyADEntry = Entry<SideFreeLiftEntry>(bar.energyADEntry);
            }
            var map = FindObjectOfType<MapController>();
            if (map == null) return;
            map.preZoneButton.preButton = true;
            map.scrollRect.transform.parent.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
            Transform content = map.scrollRect.transform.Find("Content");
            foreach (Transform part in new[] { map.levelButtonHolder, map.levelTextHolder, map.animHolder, map.mapHeadItemHolder, map.selfHead.transform })
                part.SetParent(content, false);
        }

        static SideADEntryBase Entry<T>(SideADEntryBase placeholder) where T : SideADEntryBase
        {
            GameObject button = placeholder.gameObject;
            DestroyImmediate(placeholder);
            return button.AddComponent<T>();
        }
    }

    public static class MapLayout
    {
        /// <summary>The map scene's roots for these parts (they wake before MapController).</summary>
        public static readonly Type[] Roots = { typeof(UIMonopolyEntry), typeof(FiveLevelsZoneEntry), typeof(UIInstanceZoneEntry), typeof(OnlineSaleEntry),
            typeof(AnimCurveManager), typeof(MapParts) };

        const BindingFlags Own = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>Under the zone's level buttons' holder a place (Level<id>) for each of <paramref name="ids"/>, 200 apart,
        /// and under its backgrounds' holder a background spanning them.</summary>
        public static void LevelPlaces(MapZone zone, int[] ids)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                var place = new GameObject("Level" + ids[i]).transform;
                place.SetParent(zone.levelButtonsHolder, false);
                place.localPosition = new Vector3(0f, 200f * i, 0f);
            }
            var bg = (RectTransform)new GameObject("bg", typeof(RectTransform)).transform;
            bg.SetParent(zone.bgsHolder, false);
            bg.sizeDelta = new Vector2(1080f, 200f * ids.Length);
            bg.localPosition = new Vector3(0f, 100f * ids.Length - 100f, 0f);
        }

        /// <summary>Registers the prefabs (after the popup table, whose bare copies these replace).</summary>
        public static void Register()
        {
            // Monopoly's board: a square per row of the board's sheet (copies of the first).
            EngineHost.RegisterPrefab("Monopoly/MonopolyUI", typeof(MonopolyController), ui =>
            {
                var view = (MonopolyView)typeof(MonopolyController).GetField("_view", Own).GetValue(ui.GetComponent<MonopolyController>());
                FieldInfo field = typeof(MonopolyView).GetField("_chesses", Own);
                var squares = ((MonopolyChessItem[])field.GetValue(view)).ToList();
                int count = MonoPolyFigConfig.Instance.items.Count;
                while (squares.Count < count) squares.Add(UnityEngine.Object.Instantiate(squares[0], squares[0].transform.parent, false));
                field.SetValue(view, squares.Take(count).ToArray());
            });
            // The online sale's box in the folder of each skin of its sheet.
            using (var sheet = System.Text.Json.JsonDocument.Parse(ConfigPack.Sheets(ConfigPack.DataFolder())["OnLineSale"]))
                foreach (var row in sheet.RootElement.GetProperty("OnLineSale").EnumerateObject())
                    EngineHost.RegisterPrefab("OnlineSale/skin_" + row.Value.GetProperty("saleSkin").GetString() + "/OnlineSaleBox", typeof(OnlineSaleBox));
            // The level activities' zones (Map/Zone<zoneName><zoneId>, a row of the Activity sheet each): a place per level of
            // the activity, and the winner's head.
            using (var sheet = System.Text.Json.JsonDocument.Parse(ConfigPack.Sheets(ConfigPack.DataFolder())["Activity"]))
                foreach (var row in sheet.RootElement.GetProperty("Activity").EnumerateObject())
                {
                    int levels = row.Value.GetProperty("levelId").GetArrayLength();
                    EngineHost.RegisterPrefab("Map/Zone" + row.Value.GetProperty("zoneName").GetString() + row.Value.GetProperty("zoneId").GetInt32(), typeof(InstanceMapZone), zone =>
                    {
                        LevelPlaces(zone.GetComponent<InstanceMapZone>(), Enumerable.Range(1, levels).ToArray());
                        GameStart.Ui(zone.transform, "winnerHead/head", typeof(Image));
                    });
                }
            // The Halloween spider: its view with the confirm button, and its skeleton.
            EngineHost.RegisterPrefab("Map/Spider/HalloweenSpiderView", typeof(HalloweenSpiderView),
                view => GameStart.Ui(view.transform, "BtnConfirm"));
            EngineHost.RegisterPrefab("Map/Spider/SpineSpider", typeof(Spine.Unity.SkeletonAnimation));
            // The friend-count box: the row the box copies for each tier.
            EngineHost.RegisterPrefab("Popup/FriendAwardBox", typeof(FriendAwardBox), panel =>
            {
                var box = panel.GetComponent<FriendAwardBox>();
                var row = Resources.Load<FriendAwardBoxItem>("Popup/FriendAwardBox/Item");
                row.transform.SetParent(box.itemHolder, false);
                box.items.Add(row);
            });
            // The add-booster box: a toggle with its count for each booster it offers.
            EngineHost.RegisterPrefab("Popup/AddStartPropBox", typeof(AddStartPropBox), panel =>
            {
                var box = panel.GetComponent<AddStartPropBox>();
                int boosters = ((StartPropType[])typeof(AddStartPropBox).GetField("_types", Own).GetValue(box)).Length;
                var toggles = Enumerable.Range(0, boosters).Select(i => GameStart.Ui(panel.transform, "Toggle" + i, typeof(Toggle))).ToArray();
                typeof(AddStartPropBox).GetField("_toggles", Own).SetValue(box, toggles.Select(t => t.GetComponent<Toggle>()).ToArray());
                typeof(AddStartPropBox).GetField("_nums", Own).SetValue(box, toggles.Select(t => GameStart.Ui(t, "Num", typeof(Text)).GetComponent<Text>()).ToArray());
            });
        }
    }
}
