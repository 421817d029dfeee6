// The level editor scene's content, which the real scene holds and no file builds (blank prefabs
// with the pieces the editor reads): the draw palettes, assets, cell views, property views, the panels
// (the config panel with its targets list) before the controller; the operation manager and the grid photo after it. The replay scene's texts and target slots.
using System;
using System.Linq;
using LevelEditor;
using UnityEngine;
using UnityEngine.UI;
using static Example.GameStart;

namespace Example
{
    public static class EditorLayout
    {
        /// <summary>The editor scene (camera, UI canvas, the content before the controller, the controller, the content
        /// after it) and its prefabs; the replay scene (camera, its content, ReplayScene).</summary>
        public static void Register()
        {
            EngineHost.RegisterScene("ReplayScene", typeof(SceneCamera), typeof(ReplayContent), typeof(ReplayScene));
            EngineHost.RegisterScene(global::GameManager.GetScenePath(SceneType.LevelEditorScene),
                typeof(SceneCamera), typeof(SceneUI), typeof(Before), typeof(LevelEditorController), typeof(After));
            EngineHost.RegisterPrefab("LE/FullCell", typeof(LECellView), cell =>
            {
                foreach (var t in new[] { typeof(LEDisable), typeof(LEElement), typeof(LEDirection), typeof(LEGenerator), typeof(LEShaft) }) Child(cell.transform, t);
            });
            EngineHost.RegisterPrefab("LE/Ops", typeof(OperationManager), g =>
            {
                var ops = g.GetComponent<OperationManager>();
                foreach (var b in new[] { ops.buttonUndo, ops.buttonRedo, ops.buttonLayers, ops.buttonDraw, ops.buttonCopy, ops.buttonDelete, ops.buttonSetGrid }) b.gameObject.AddComponent<Image>();
                typeof(OperationManager).GetField("_currCellView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(ops, Ui(ops.transform, "CurrCell", typeof(LECellView)).GetComponent<LECellView>());
            });
            foreach (var (path, type) in new[] { ("LE/Assets", typeof(LEAssets)), ("LE/CellViewManager", typeof(LECellViewManager)), ("LE/Views", typeof(PropertyViewManager)),
                ("LE/Alert", typeof(LEAlertPanel)), ("LE/Wait", typeof(LEWaitingPanel)), ("LE/SeedOrLevel", typeof(LESeedOrLevelPanel)), ("LE/Seeds", typeof(LESeedsPanel)),
                ("LE/Push", typeof(LEPushPanel)), ("LE/Login", typeof(LELoginAndVersionSelect)), ("LE/Photo", typeof(LETakePhotoForGrid)) })
                EngineHost.RegisterPrefab(path, type);
            // The levels list: its row template (background, level and author texts).
            EngineHost.RegisterPrefab("LE/Levels", typeof(LELevelsPanel), g =>
            {
                Transform row = Ui(g.GetComponent<LELevelsPanel>().levelListContent, "LevelItem", typeof(Image), typeof(Button));
                foreach (string text in new[] { "TextLevel", "TextAuthor" }) Ui(row, text, typeof(Text));
                row.gameObject.SetActive(false);
            });
            // The config panel: the row templates of its lists (element weights, random collections and colour
            // weights; the gift drops' and the generators' ids and rows) and its scrolled lists' viewports.
            EngineHost.RegisterPrefab("LE/Config", typeof(LELevelConfigPanel), g =>
            {
                var config = g.GetComponent<LELevelConfigPanel>();
                Row(Ui(config.elementWeightsView, "Items"), typeof(LEElementWeight));
                Template(Ui(config.randomCollectionsView, "Items/item"), ("TextName", typeof(Text)), ("InputAmount", typeof(InputField)), ("TextMaxAmount", typeof(Text)));
                Template(Ui(config.randomColorWeightsView, "Items/item"), ("TextName", typeof(Text)), ("InputWeight", typeof(InputField)));
                var drops = config.giftPackDropsView.GetComponent<LEGiftPackDrops>();
                Template(Ui(drops.idItems, "item", typeof(Image)), ("Text", typeof(Text)));
                Ui(Row(drops.dropItems, typeof(LEElementWeight)), "ButtonAdd", typeof(Button));
                var gens = config.generatorsView.GetComponent<LEGenerators>();
                Template(Ui(gens.idItems, "item", typeof(Image)), ("Text", typeof(Text)));
                foreach (var (list, row) in new[] { (gens.defaultItems, typeof(LEGenDefaultElem)), (gens.presetQueueItems, typeof(LEGenPresetQueueElem)),
                    (gens.roundItems, typeof(LEGenRoundElem)), (gens.elimItems, typeof(LEGenElimElem)), (gens.keepItems, typeof(LEGenKeepElem)) })
                    Row(list, row);
                foreach (var scroll in new[] { drops.idsScrollRect, drops.dropsScroller, gens.idsScrollRect, gens.defaultItemsScrollRect, gens.presetQueueItemsScrollRect,
                    gens.roundItemsScrollRect, gens.elimItemsScrollRect, gens.keepItemsScrollRect })
                    scroll.viewport = (RectTransform)Ui(scroll.transform, "Viewport");
            });
        }

        /// <summary>An inactive row template with the named parts.</summary>
        static void Template(Transform row, params (string name, Type part)[] parts)
        {
            foreach (var (name, part) in parts) Ui(row, name, part);
            row.gameObject.SetActive(false);
        }

        /// <summary>An inactive list row carrying <paramref name="rowType"/>: each of its controls (dropdowns, inputs, toggles)
        /// on a child of its name, the subtype's dropdown under its title text.</summary>
        static Transform Row(Transform list, Type rowType)
        {
            Transform row = Ui(list, "item");
            var component = row.gameObject.AddComponent(rowType);
            foreach (var field in rowType.GetFields().Where(f => typeof(Selectable).IsAssignableFrom(f.FieldType)))
            {
                Transform parent = field.Name == "dropdownSubtype" ? Ui(row, "TextSubtype", typeof(Text)) : row;
                field.SetValue(component, Ui(parent, field.Name, typeof(Image), field.FieldType).GetComponent(field.FieldType));
            }
            row.gameObject.SetActive(false);
            return row;
        }

        static T Make<T>(string path) where T : Component => UnityEngine.Object.Instantiate(Resources.Load<T>(path));
        static void Child(Transform parent, Type t) => Ui(parent, t.Name, t);

        /// <summary>The colours of the game's pieces (those a level's generators drop by default).</summary>
        static readonly ElementColor[] Played = { ElementColor.Red, ElementColor.Blue, ElementColor.Green, ElementColor.Yellow, ElementColor.Purple, ElementColor.Brown };

        public class Before : MonoBehaviour
        {
            void Awake()
            {
                var ctrl = FindObjectOfType<LevelEditorController>();
                ctrl.ui.AddComponent<CanvasScaler>().referenceResolution = new Vector2(750, 1334);
                ctrl.boardBg.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100);
                // The palettes: the common one (a red piece, a closed cell, a generator) and the full one (a piece of each
                // colour the game plays, then a closed cell and a generator).
                ((LEElement)DrawItem(ctrl.mainUI.commonDrawItems, "ItemLEElement", typeof(LEElement))).SetData(ElementType.Jelly, 0, ElementColor.Red);
                foreach (var color in Played) ((LEElement)DrawItem(ctrl.mainUI.allDrawItems, "Item" + color, typeof(LEElement))).SetData(ElementType.Jelly, 0, color);
                foreach (var list in new[] { ctrl.mainUI.commonDrawItems, ctrl.mainUI.allDrawItems })
                    foreach (var t in new[] { typeof(LEDisable), typeof(LEGenerator) }) DrawItem(list, "Item" + t.Name, t);
                Make<LEAssets>("LE/Assets");
                Make<LECellViewManager>("LE/CellViewManager").fullPropertyCellViewPrefab = Resources.Load<LECellView>("LE/FullCell");
                Make<PropertyViewManager>("LE/Views");
                Make<LEAlertPanel>("LE/Alert");
                Make<LEWaitingPanel>("LE/Wait");
                Make<LESeedOrLevelPanel>("LE/SeedOrLevel");
                Make<LESeedsPanel>("LE/Seeds");
                Make<LEPushPanel>("LE/Push");
                Make<LELoginAndVersionSelect>("LE/Login");
                Make<LELevelsPanel>("LE/Levels");
                Targets(Make<LELevelConfigPanel>("LE/Config"));
            }

            /// <summary>A palette item (its image and button, the cell view) carrying a property of type <paramref name="t"/>.</summary>
            static Component DrawItem(Transform list, string name, Type t)
            {
                var item = Ui(list, name, typeof(Image), typeof(Button));
                var property = Ui(item, t.Name, t).GetComponent(t);
                item.gameObject.AddComponent<LECellView>();
                return property;
            }

            /// <summary>The config panel's list of targets (allTargetsView), an entry each with its icon and a button that
            /// picks it: a piece of each colour, each obstacle, each cell addition, the toys, the jam and the week race's lemon.</summary>
            static void Targets(LELevelConfigPanel config)
            {
                var kinds = Played.Select(c => (ItemType.Element, (int)ElementType.Jelly, c))
                    .Concat(Enum.GetValues(typeof(ObstacleType)).Cast<int>().Skip(1).Select(s => (ItemType.Obstacle, s, ElementColor.None)))
                    .Concat(Enum.GetValues(typeof(AdditionType)).Cast<int>().Skip(1).Select(s => (ItemType.Addition, s, ElementColor.None)))
                    .Concat(new[] { (ItemType.Collection, 0, ElementColor.None), (ItemType.Jam, 0, ElementColor.None),
                        (ItemType.Element, (int)ElementType.WeeksCollection, ElementColor.None) });
                foreach (var (type, subtype, color) in kinds)
                {
                    Transform entry = Ui(config.allTargetsView.transform, "Items/" + type + subtype + color, typeof(Image), typeof(Button));
                    var target = entry.gameObject.AddComponent<LELevelTarget>();
                    (target.type, target.subtype, target.color) = (type, subtype, color);
                    target.icon = Ui(entry, "Icon", typeof(Image)).GetComponent<Image>();
                    entry.GetComponent<Button>().onClick.AddListener(() => config.OnAllTargetItemClick(target));
                }
            }
        }

        /// <summary>The replay scene's state, operation and speed texts, and its four target slots (an icon, a count on its backing).</summary>
        public class ReplayContent : MonoBehaviour
        {
            void Awake()
            {
                foreach (string name in new[] { "stateText", "operationText", "speedRate" }) Ui(transform, name, typeof(Text));
                for (int i = 1; i <= 4; i++)
                {
                    Ui(transform, "targetRoot/target" + i + "/Image", typeof(Image));
                    Ui(transform, "targetRoot/target" + i + "/textbg/Text", typeof(Text));
                }
            }
        }

        public class After : MonoBehaviour
        {
            void Awake()
            {
                Make<OperationManager>("LE/Ops");
                Make<LETakePhotoForGrid>("LE/Photo").grid = FindObjectOfType<LevelEditorController>().grid;
            }
        }
    }
}
