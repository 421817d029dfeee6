/*
 * Edits the level-wide settings of the level model that LevelEditorController holds, through a
 * scrolling panel of collapsible sections. Show takes the model, fills every section through the
 * Init methods, then stacks the visible sections with LayoutAllViews. The OK button runs SaveAll,
 * which writes every section back into the same model and then checks a few max counts against
 * targets and grid contents, showing any messages in an alert before hiding. Every control is
 * found by a fixed child path under its section, so the hierarchy names are part of how the code
 * works. Awake records each section's designed height, and collapsing and expanding a section
 * depend on that record.
 */
using QuabeRex.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace LevelEditor
{
    ///////////////////////////////////////////////////////////////////////////
    public class LELevelConfigPanel : MonoBehaviour
    {
        // Const members
        private const float VIEW_SPACING_Y = 20.0f;
        private const float VIEW_TITLE_HEIGHT = 60.0f;

        // Public properties
        private static LELevelConfigPanel _current;
        /// <summary>
        /// The instance set in Awake and cleared in OnDestroy. Other code reaches the panel through
        /// current, which is null before Awake and after destruction.
        /// </summary>
        static public LELevelConfigPanel current { get { return _current; } }

        // Exposed variables
        public ScrollRect scrollRect = null;
        /// <summary>
        /// LayoutAllViews sets this to the total stacked height so the ScrollRect can scroll over
        /// every visible section.
        /// </summary>
        public RectTransform scrollContent = null;
        public RectTransform scoresView = null;
        public RectTransform targetsView = null;
        public RectTransform commonView = null;
        public RectTransform cameraView = null;
        public RectTransform startPropsView = null;
        /// <summary>
        /// LayoutAllViews does not stack this section below the others: it places it at the same y
        /// as startPropsView and adds no height for it.
        /// </summary>
        public RectTransform propsView = null;
        public RectTransform butterflyTargetView = null;
        public RectTransform elementWeightsView = null;
        /// <summary>
        /// The gift pack drops and generators sections load and save through their own components,
        /// LEGiftPackDrops and LEGenerators, not through paths read here.
        /// </summary>
        public RectTransform generatorsView = null;
        public RectTransform multipleDropView = null;
        public RectTransform randomCollectionsView = null;
        public RectTransform randomColorWeightsView = null;
        public RectTransform giftPackDropsView = null;
        /// <summary>
        /// A picker overlay, not one of the stacked sections. OnTargetItemClick opens it, and a
        /// pick or the close button hides it again.
        /// </summary>
        public GameObject allTargetsView = null;

        // Private data
        List<RectTransform> _allViews = null;
        /// <summary>
        /// The height each section takes when expanded. Awake fills it from the designed sizes. The
        /// element weight, random collection and random color weight sections replace their entries
        /// whenever their row counts change. SetViewEnabled reads these entries, so each resize
        /// must be recorded before the section is expanded.
        /// </summary>
        Dictionary<RectTransform, float> _allViewHeights = null;
        /// <summary>
        /// Taken fresh from LevelEditorController.levelModel on every Show. All Init and Save
        /// methods read and write this one object.
        /// </summary>
        LELevelModel _levelModel = null;
        /// <summary>
        /// The target slot waiting for a pick from allTargetsView, set by OnTargetItemClick and
        /// cleared once the pick is copied in.
        /// </summary>
        LELevelTarget _currTarget = null;

        ///////////////////////////////////////////////////////////////////////////
        // Life cycle functions
        private void Awake()
        {
            // Set first, so other code can reach the panel through current even while it starts
            // hidden.
            _current = this;

            // Init all views
            _allViews = new List<RectTransform>();
            // Only these sections take part in stacking and height recording, and this order is
            // the top-to-bottom order LayoutAllViews uses. propsView must come after
            // startPropsView because it copies that section's already-set y.
            _allViews.Add(commonView);
            _allViews.Add(scoresView);
            _allViews.Add(targetsView);
            _allViews.Add(cameraView);
            _allViews.Add(elementWeightsView);
            _allViews.Add(giftPackDropsView);
            _allViews.Add(generatorsView);
            _allViews.Add(multipleDropView);
            _allViews.Add(butterflyTargetView);
            _allViews.Add(randomCollectionsView);
            _allViews.Add(randomColorWeightsView);
            _allViews.Add(startPropsView);
            _allViews.Add(propsView);
            _allViews.Capacity = _allViews.Count;

            // Keep origin view heights
            _allViewHeights = new Dictionary<RectTransform, float>(_allViews.Count);
            // Heights are recorded before any Init call resizes a section, so a fixed-size section
            // that is collapsed and re-expanded gets back its designed height. Dictionary.Add
            // throws on a repeated key, so every listed section must be a distinct, assigned
            // object.
            for (int i = 0, imax = _allViews.Count; i < imax; ++i)
            {
                _allViewHeights.Add(_allViews[i], _allViews[i].sizeDelta.y);
            }

            // Hide default
            Hide();
        }

        /// <summary>
        /// Clears the static reference so current does not keep pointing at a destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
            _current = null;
        }

        ///////////////////////////////////////////////////////////////////////////
        // API functions
        public void Show()
        {
            // Activating the panel and moving it to the last sibling draws it above its siblings.
            // Hide reverses both steps.
            gameObject.SetActive(true);
            transform.SetAsLastSibling();

            // The model is read again on each Show, so the controls reflect the model as it is
            // now, including any changes made while the panel was closed.
            _levelModel = LevelEditorController.levelModel;
            // Some Init calls resize sections, collapse or expand them, or deactivate them
            // entirely, so all of them must finish before LayoutAllViews places the sections.
            InitCommon();
            InitScores();
            InitTargets();
            InitStartProps();
            InitProps();
            InitElementWeights();
            InitGiftPackDrops();
            InitGenerators();
            InitMutipleDrop();
            InitRandomCollections();
            InitButterflyTarget();
            InitCamera();
            InitRandomColorWeights();
            InitTextMaxRandomBearBiscuit();

            LayoutAllViews();

            // A normalized position of 1 scrolls the content to its top.
            scrollRect.verticalNormalizedPosition = 1.0f;
        }

        /// <summary>
        /// Leaves the model untouched. The controls keep their edits only until the next Show
        /// reloads them from the model.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            transform.SetAsFirstSibling();
        }

        /// <summary>
        /// The title toggle sits at Section/Title/Toggle, so its grandparent is the section itself,
        /// the same path SetViewEnabled searches. Unity's Toggle ignores an assignment equal to its
        /// current value, so the isOn write inside SetViewEnabled does not re-enter this handler.
        /// </summary>
        public void OnToggleTitleValueChanged(Toggle target)
        {
            bool isEnabled = target.isOn;
            RectTransform view = target.transform.parent.parent as RectTransform;
            SetViewEnabled(view, isEnabled);
            LayoutAllViews();
        }

        /// <summary>
        /// SaveAll writes into the model before any message is built, so the changes are kept
        /// whether or not the alert appears. The alert's callback hides the panel whichever option
        /// is chosen.
        /// </summary>
        public void OnButtonOKClick()
        {
            string error = SaveAll();
            if (!string.IsNullOrEmpty(error))
            {
                LEAlertPanel.current.Show(error, BaseAlertPanel.AlertType.Ok,
                    delegate (int optionType) {
                        Hide();
                    });
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Discards unsaved control edits. The next Show refills the controls from the model.
        /// </summary>
        public void OnButtonCancelClick()
        {
            Hide();
        }

        /// <summary>
        /// Only makes the cake bomb data field editable. Its text is kept either way and is still
        /// passed to SetCakeBombEnabled in SaveCommon.
        /// </summary>
        public void OnToggleCakeBombValueChanged(bool isOn)
        {
            InputField inputCakeBombData = commonView.Find("Items/ToggleCakeBomb/InputCakeBombData").GetComponent<InputField>();
            inputCakeBombData.enabled = isOn;
        }

        public void OnToggleAutoScoresValueChanged(bool isOn)
        {
            // Ignores a toggle state that the score inputs already reflect, so a repeated change
            // does not copy the auto values over them again.
            InputField firstScore = scoresView.Find("Items/Star1/InputScore").GetComponent<InputField>();
            // The first star's input stands for all three, because both branches below set the
            // enabled state of all three together.
            if (firstScore.enabled == !isOn)
            {
                return;
            }
            // When auto scoring is turned on, each input takes the value shown in its star's
            // TextAutoScore and is locked. When it is turned off, the inputs are unlocked but keep
            // those auto values as a starting point.
            if (isOn)
            {
                for (int i = 1; i <= 3; ++i)
                {
                    InputField inputScore = scoresView.Find("Items/Star" + i + "/InputScore").GetComponent<InputField>();
                    Text textScore = scoresView.Find("Items/Star" + i + "/TextAutoScore").GetComponent<Text>();
                    inputScore.text = textScore.text;
                    inputScore.enabled = false;
                }
            }
            else
            {
                for (int i = 1; i <= 3; ++i)
                {
                    InputField inputScore = scoresView.Find("Items/Star" + i + "/InputScore").GetComponent<InputField>();
                    Text textScore = scoresView.Find("Items/Star" + i + "/TextAutoScore").GetComponent<Text>();
                    inputScore.enabled = true;
                }
            }
        }

        /// <summary>
        /// Remembers which of the three target slots was clicked, then opens the picker. The pick
        /// lands in OnAllTargetItemClick.
        /// </summary>
        public void OnTargetItemClick(LELevelTarget target)
        {
            _currTarget = target;
            allTargetsView.SetActive(true);
        }

        /// <summary>
        /// Closes the picker and copies the picked target into the slot OnTargetItemClick
        /// remembered. That slot must have been set first.
        /// </summary>
        public void OnAllTargetItemClick(LELevelTarget target)
        {
            allTargetsView.SetActive(false);

            // Rabbit element targets are held to an amount of 1. The slot's amount is changed
            // before CopyFrom brings in the picked target.
            if (target.type == ItemType.Element &&
                target.subtype == (int)ElementType.Rabbit &&
                _currTarget.amount != 1)
            {
                _currTarget.amount = 1;
            }
            _currTarget.CopyFrom(target, false);
            // Ends the pick. A new OnTargetItemClick must set the slot again before the next pick
            // is copied.
            _currTarget = null;
        }

        public void OnAllTargetsButtonCloseClick()
        {
            allTargetsView.SetActive(false);
        }

        public void OnElementWeightsButtonAddClick()
        {
            AddElementWeightItem();
        }

        public void OnElementWeightsButtonRemoveClick()
        {
            RemoveElementWeightItem();
        }

        /// <summary>
        /// Stacks every active section top to bottom. Example with 20 spacing and a 30 title: the
        /// first visible section gets y = -50, and if it is 200 tall the running height becomes
        /// 250. The next section then gets y = -300. Inactive sections take no space.
        /// </summary>
        public void LayoutAllViews()
        {
            // This local title height is what the layout uses. A section's y is set below its
            // title band, and the section reserves at least this much height.
            float titleHeight = 30.0f;
            float height = 0.0f;
            Vector3 position;
            for (int i = 0, imax = _allViews.Count; i < imax; ++i)
            {
                RectTransform view = _allViews[i];
                // activeSelf is false for a section whose whole object was turned off, such as
                // element weights or multiple drop when old generators are enabled. A collapsed
                // section stays active and still takes space.
                if (!view.gameObject.activeSelf)
                {
                    continue;
                }

                position = view.localPosition;
                // propsView must be placed after startPropsView has received its new y this pass.
                // The order in _allViews guarantees this.
                if (view != propsView)
                {
                    // Set position
                    height += VIEW_SPACING_Y + titleHeight;
                    // Taking the larger of the section's height and the title height means a
                    // collapsed section, which is 5 tall, still reserves the full 30-unit title
                    // band.
                    position.y = -height;
                    // Resize size
                    height += Mathf.Max(view.sizeDelta.y, titleHeight);
                }
                else
                {
                    // Set position
                    position.y = startPropsView.localPosition.y;
                }
                view.localPosition = position;
            }

            // Resize scroll content
            height += VIEW_SPACING_Y;
            // The content height is the running total plus one more spacing gap below the last
            // section.
            Vector2 size = scrollContent.sizeDelta;
            size.y = height;
            scrollContent.sizeDelta = size;
        }

        /// <summary>
        /// Turns back on the two sections that InitElementWeights and InitMutipleDrop switch off
        /// when old generators are enabled. It does not lay out the views itself.
        /// </summary>
        public void OnNewGeneratorsEnabled()
        {
            elementWeightsView.gameObject.SetActive(true);
            multipleDropView.gameObject.SetActive(true);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Private functions
        private void SetViewEnabled(RectTransform view, bool enabled)
        {
            // A collapsed section shrinks to 5 units and its Items child is turned off. An
            // expanded section takes its height from _allViewHeights, so the view must be one of
            // the recorded sections. A section without a title toggle is still resized.
            Transform toggle = view.Find("Title/Toggle");
            if (toggle != null)
            {
                toggle.GetComponent<Toggle>().isOn = enabled;
            }

            Vector2 size = view.sizeDelta;
            if (enabled)
            {
                size.y = _allViewHeights[view];
            }
            else
            {
                size.y = 5.0f;
            }
            view.sizeDelta = size;
            view.Find("Items").gameObject.SetActive(enabled);
        }

        /// <summary>
        /// Reports whether a section is turned on. A section without a Title/Toggle counts as
        /// always enabled.
        /// </summary>
        private bool IsViewEnabled(RectTransform view)
        {
            Transform toggle = view.Find("Title/Toggle");
            if (toggle != null)
            {
                return toggle.GetComponent<Toggle>().isOn;
            }
            return true;
        }

        ///////////////////////////////////////////////////////////////////////////
        // Common view
        private void InitCommon()
        {
            // All values are read from the model before any control is touched. The values then go
            // into controls found by the same paths that SaveCommon reads.
            LevelLaunchSource mode = _levelModel.GetMode();
            int moves = _levelModel.GetMoves();
            bool showDir = _levelModel.IsShowDirection();
            int maxHoney = _levelModel.GetMaxAddition(AdditionType.Honey);
            int maxBubble = _levelModel.GetMaxObstacle(ObstacleType.Bubble);
            int maxFlyMob = _levelModel.GetMaxElement(ElementType.FlyMob);
            bool cakeBombEnabled = _levelModel.IsCakeBombEnabled();
            string cakeBombData = _levelModel.GetCakeBombData();
            int maxRabbit = _levelModel.GetMaxRandomElement(ElementType.Rabbit);
            bool redGreenPowerEnabled = _levelModel.IsRedGreenPowerEnabled();
            int redGreenPowerFullCount = _levelModel.GetRedGreenPowerFullCount();
            int diamondsCount = _levelModel.GetDiamonsCount();

            // Get all controls
            Dropdown dropdownMode = commonView.Find("Items/TextLevelMode/DropdownLevelMode").GetComponent<Dropdown>();
            InputField inputMoves = commonView.Find("Items/TextMoves/InputMoves").GetComponent<InputField>();
            Toggle showDirection = commonView.Find("Items/ToggleShowDirection").GetComponent<Toggle>();
            InputField inputMaxHoney = commonView.Find("Items/TextMaxHoney/InputMaxHoney").GetComponent<InputField>();
            InputField inputMaxBubble = commonView.Find("Items/TextMaxBubble/InputMaxBubble").GetComponent<InputField>();
            InputField inputFlyMob = commonView.Find("Items/TextMaxFlyMob/InputMaxFlyMob").GetComponent<InputField>();
            InputField textMaxRandomBear = commonView.Find("Items/TextMaxRandomBearBiscuit/InputMaxRandomBearBiscuit").GetComponent<InputField>();
            Toggle toggleCakeBomb = commonView.Find("Items/ToggleCakeBomb").GetComponent<Toggle>();
            InputField inputCakeBombData = commonView.Find("Items/ToggleCakeBomb/InputCakeBombData").GetComponent<InputField>();
            Toggle toggleRedGreenPower = commonView.Find("Items/ToggleRedGreenPower").GetComponent<Toggle>();
            InputField inputRedGreenPowerCount = commonView.Find("Items/ToggleRedGreenPower/Count").GetComponent<InputField>();
            InputField diamondsCountInput = commonView.Find("Items/Diamonds/Count").GetComponent<InputField>();
            // Update texts
            List<string> modeList = new List<string>(Enum.GetNames(typeof(LevelLaunchSource)));
            // The mode dropdown is rebuilt from the enum names on every Show, in declaration
            // order. Its value is the index of the current mode's name, and SaveCommon turns the
            // shown caption back into the enum.
            dropdownMode.ClearOptions();
            dropdownMode.AddOptions(modeList);
            dropdownMode.value = modeList.IndexOf(mode.ToString());

            inputMoves.text = moves.ToString();
            showDirection.isOn = showDir;
            inputMaxHoney.text = maxHoney.ToString();
            inputMaxBubble.text = maxBubble.ToString();
            inputFlyMob.text = maxFlyMob.ToString();
            // This field shows the model's max random Rabbit count. SaveTargets later overwrites
            // that value, because it runs after SaveCommon.
            textMaxRandomBear.text = maxRabbit.ToString();
            toggleCakeBomb.isOn = cakeBombEnabled;
            inputCakeBombData.text = cakeBombData;
            // Keeps the data field's enabled state in step with the toggle, as
            // OnToggleCakeBombValueChanged does when the toggle changes.
            inputCakeBombData.enabled = cakeBombEnabled;
            toggleRedGreenPower.isOn = redGreenPowerEnabled;
            inputRedGreenPowerCount.text = redGreenPowerFullCount.ToString();
            diamondsCountInput.text = diamondsCount.ToString();
        }

        /// <summary>
        /// Text that does not parse saves as 0: "abc" and "" both give 0. The red-green power count
        /// and the diamonds count are passed as raw text, so any parsing of those two happens in
        /// the model.
        /// </summary>
        private void SaveCommon()
        {
            Dropdown dropdownMode = commonView.Find("Items/TextLevelMode/DropdownLevelMode").GetComponent<Dropdown>();
            InputField inputMoves = commonView.Find("Items/TextMoves/InputMoves").GetComponent<InputField>();
            Toggle showDirection = commonView.Find("Items/ToggleShowDirection").GetComponent<Toggle>();
            InputField inputMaxHoney = commonView.Find("Items/TextMaxHoney/InputMaxHoney").GetComponent<InputField>();
            InputField inputMaxBubble = commonView.Find("Items/TextMaxBubble/InputMaxBubble").GetComponent<InputField>();
            InputField inputFlyMob = commonView.Find("Items/TextMaxFlyMob/InputMaxFlyMob").GetComponent<InputField>();
            InputField textMaxRandomBear = commonView.Find("Items/TextMaxRandomBearBiscuit/InputMaxRandomBearBiscuit").GetComponent<InputField>();
            Toggle toggleCakeBomb = commonView.Find("Items/ToggleCakeBomb").GetComponent<Toggle>();
            InputField inputCakeBombData = commonView.Find("Items/ToggleCakeBomb/InputCakeBombData").GetComponent<InputField>();
            Toggle toggleRedGreenPower = commonView.Find("Items/ToggleRedGreenPower").GetComponent<Toggle>();
            InputField inputRedGreenPowerCount = commonView.Find("Items/ToggleRedGreenPower/Count").GetComponent<InputField>();
            InputField diamondsCountInput = commonView.Find("Items/Diamonds/Count").GetComponent<InputField>();
            _levelModel.SetMode(DataUtil.ParseEnum<LevelLaunchSource>(dropdownMode.captionText.text));
            _levelModel.SetMoves(ParseInputTextToInt(inputMoves.text, 0));
            _levelModel.SetShowDirection(showDirection.isOn);
            _levelModel.SetMaxAddition(AdditionType.Honey, ParseInputTextToInt(inputMaxHoney.text, 0));
            _levelModel.SetMaxObstacle(ObstacleType.Bubble, ParseInputTextToInt(inputMaxBubble.text, 0));
            _levelModel.SetMaxElement(ElementType.FlyMob, ParseInputTextToInt(inputFlyMob.text, 0));
            _levelModel.SetCakeBombEnabled(toggleCakeBomb.isOn, inputCakeBombData.text);
            _levelModel.SetMaxRandomElement(ElementType.Rabbit, ParseInputTextToInt(textMaxRandomBear.text, 0));
            _levelModel.SetRedGreenPower(toggleRedGreenPower.isOn, inputRedGreenPowerCount.text);
            _levelModel.SetDiamonsCount(diamondsCountInput.text);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Scores view
        private void InitScores()
        {
            // The inputs always show the stored star scores. TextAutoScore shows the stored score
            // when auto scoring is on, and otherwise a freshly computed auto score. Star 1 is
            // computed with 0 as its second argument. Stars 2 and 3 both get star 1's auto score
            // as theirs, since previousScore is only assigned when i is 1.
            Toggle toggleAuto = scoresView.Find("Items/ToggleAuto").GetComponent<Toggle>();
            bool isAuto = _levelModel.IsAutoStarScores();
            toggleAuto.isOn = isAuto;
            int previousScore = 0;
            for (int i = 1; i <= 3; ++i)
            {
                int starScroe = _levelModel.GetStarScore(i);
                int score = starScroe;
                if (!isAuto)
                {
                    if (i == 1)
                    {
                        score = previousScore = _levelModel.GetAutoStarScore(1, 0);
                    }
                    else
                    {
                        score = _levelModel.GetAutoStarScore(i, previousScore);
                    }
                }
                InputField inputScore = scoresView.Find("Items/Star" + i + "/InputScore").GetComponent<InputField>();
                Text textAutoScore = scoresView.Find("Items/Star" + i + "/TextAutoScore").GetComponent<Text>();
                inputScore.text = starScroe.ToString();
                inputScore.enabled = (!isAuto);
                textAutoScore.text = score.ToString();
            }
        }

        /// <summary>
        /// With auto scoring on, the inputs are ignored and the model recomputes the scores.
        /// SaveAll calls this last, so the recomputation happens after every other section has been
        /// written.
        /// </summary>
        private void SaveScores()
        {
            Toggle toggleAuto = scoresView.Find("Items/ToggleAuto").GetComponent<Toggle>();
            bool isAuto = toggleAuto.isOn;
            _levelModel.SetAutoStarScores(isAuto);
            if (isAuto)
            {
                _levelModel.UpdateAutoStarScores();
                return;
            }

            for (int i = 1; i <= 3; ++i)
            {
                InputField inputScore = scoresView.Find("Items/Star" + i + "/InputScore").GetComponent<InputField>();
                _levelModel.SetStarScore(i, ParseInputTextToInt(inputScore.text, 0));
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Targets view
        private void InitTargets()
        {
            // The three slots are the Target1 to Target3 children. The model fills each slot's
            // component with its target, and the slot then redraws itself.
            for (int i = 1; i <= 3; ++i)
            {
                LELevelTarget target = targetsView.Find("Items/Target" + i).gameObject.GetComponent<LELevelTarget>();
                _levelModel.GetTarget(i, target);
                target.UpdateView();
            }
        }

        /// <summary>
        /// Resets the max random Rabbit count to 0 first. That count is set again only from a
        /// target slot holding a RandomRabbit element, using its random input. If more than one
        /// slot holds one, the last slot wins. Empty slots, of type None, are dropped, so the array
        /// holds 0 to 3 targets in slot order.
        /// </summary>
        private void SaveTargets()
        {
            _levelModel.SetMaxRandomElement(ElementType.Rabbit, 0);
            List<LELevelTarget> targets = new List<LELevelTarget>(3);
            for (int i = 1; i <= 3; ++i)
            {
                LELevelTarget target = targetsView.Find("Items/Target" + i).gameObject.GetComponent<LELevelTarget>();
                if (target.type != ItemType.None)
                {
                    targets.Add(target);
                    if (target.type == ItemType.Element &&
                        target.subtype == (int)ElementType.RandomRabbit)
                    {
                        _levelModel.SetMaxRandomElement(ElementType.Rabbit, ParseInputTextToInt(target.randomInput.text, 0));
                    }
                }
            }
            _levelModel.SetTargets(targets.ToArray());
        }

        ///////////////////////////////////////////////////////////////////////////
        // StarProps view
        private void InitStartProps()
        {
            // Each start prop toggle mirrors one flag in the model. SaveStartProps writes the same
            // three flags back from the same toggles.
            bool isStripeOn = _levelModel.IsStartPropEnabled(StartPropType.Stripe);
            bool isSquareOn = _levelModel.IsStartPropEnabled(StartPropType.Square);
            bool isColorOn = _levelModel.IsStartPropEnabled(StartPropType.ColorBomb);
            // Get all controls
            Toggle toggleStripeOn = startPropsView.Find("Items/ToggleStripBomb").GetComponent<Toggle>();
            Toggle toggleSquareOn = startPropsView.Find("Items/ToggleSquareBomb").GetComponent<Toggle>();
            Toggle toggleColorOn = startPropsView.Find("Items/ToggleColorBomb").GetComponent<Toggle>();
            // Update texts
            toggleStripeOn.isOn = isStripeOn;
            toggleSquareOn.isOn = isSquareOn;
            toggleColorOn.isOn = isColorOn;
        }

        /// <summary>
        /// Writes the three start prop flags from their toggles, with no checks between them.
        /// </summary>
        private void SaveStartProps()
        {
            Toggle toggleStriped = startPropsView.Find("Items/ToggleStripBomb").GetComponent<Toggle>();
            Toggle toggleSquare = startPropsView.Find("Items/ToggleSquareBomb").GetComponent<Toggle>();
            Toggle toggleColor = startPropsView.Find("Items/ToggleColorBomb").GetComponent<Toggle>();
            _levelModel.SetStartPropEnabled(StartPropType.Stripe, toggleStriped.isOn);
            _levelModel.SetStartPropEnabled(StartPropType.Square, toggleSquare.isOn);
            _levelModel.SetStartPropEnabled(StartPropType.ColorBomb, toggleColor.isOn);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Props view
        private void InitProps()
        {
            // Same pattern as the start props, for the spoon, cross bomb and color bomb props.
            bool isSpoonOn = _levelModel.IsPropEnabled(PropsType.Spoon);
            bool isCrossOn = _levelModel.IsPropEnabled(PropsType.Cross);
            bool isColorOn = _levelModel.IsPropEnabled(PropsType.ColorBomb);
            // Get all controls
            Toggle toggleSpoonOn = propsView.Find("Items/ToggleSpoon").GetComponent<Toggle>();
            Toggle toggleCrossOn = propsView.Find("Items/ToggleCrossBomb").GetComponent<Toggle>();
            Toggle toggleColorOn = propsView.Find("Items/ToggleColorBomb").GetComponent<Toggle>();
            // Update texts
            toggleSpoonOn.isOn = isSpoonOn;
            toggleCrossOn.isOn = isCrossOn;
            toggleColorOn.isOn = isColorOn;
        }

        private void SaveProps()
        {
            Toggle toggleSpoon = propsView.Find("Items/ToggleSpoon").GetComponent<Toggle>();
            Toggle toggleCross = propsView.Find("Items/ToggleCrossBomb").GetComponent<Toggle>();
            Toggle toggleColor = propsView.Find("Items/ToggleColorBomb").GetComponent<Toggle>();
            _levelModel.SetPropEnabled(PropsType.Spoon, toggleSpoon.isOn);
            _levelModel.SetPropEnabled(PropsType.Cross, toggleCross.isOn);
            _levelModel.SetPropEnabled(PropsType.ColorBomb, toggleColor.isOn);
        }

        ///////////////////////////////////////////////////////////////////////////
        // ElementWeights view
        private void InitElementWeights()
        {
            // Reuses existing row children in order. When the model has more weights than there
            // are children, each extra row is cloned from the row filled just before it. Rows
            // beyond the model's count are hidden and renamed rather than destroyed, so the active
            // rows always form a prefix of the children.
            RectTransform items = elementWeightsView.Find("Items") as RectTransform;
            RectTransform item = null;
            var weightCount = _levelModel.GetElementWeightCount();
            for (int i = 0, imax = weightCount; i < imax; ++i)
            {
                if (items.childCount > i)
                {
                    item = items.GetChild(i) as RectTransform;
                }
                else
                {
                    item = GameObject.Instantiate(item);
                    item.SetParent(items, false);
                }
                item.name = "item" + i;
                item.gameObject.SetActive(true);
                LEElementWeight elementWeight = item.GetComponent<LEElementWeight>();
                _levelModel.GetElementWeight(i, elementWeight);
                elementWeight.UpdateView();
            }
            for (int i = weightCount, imax = items.childCount; i < imax; ++i)
            {
                GameObject obj = items.GetChild(i).gameObject;
                obj.name = "item";
                obj.SetActive(false);
            }
            UpdateElementWeightsSize();
            elementWeightsView.gameObject.SetActive(!_levelModel.IsOldGeneratorsEnabled());
        }

        /// <summary>
        /// Counts rows up to the last active child, then sizes the item area at 110 per row minus a
        /// final 10 gap. Three rows give 320. With Items at y -60, the section becomes 60 + 320 +
        /// 100 = 480 tall, and that height is recorded for later expanding.
        /// </summary>
        private void UpdateElementWeightsSize()
        {
            RectTransform items = elementWeightsView.Find("Items") as RectTransform;
            int rows = items.childCount;
            for (; rows > 0 && !items.GetChild(rows - 1).gameObject.activeSelf; --rows) ;
            Vector2 size = items.sizeDelta;
            size.y = (rows > 0) ? (rows * 110 - 10) : 0;
            items.sizeDelta = size;
            Vector2 viewSize = elementWeightsView.sizeDelta;
            viewSize.y = Mathf.Abs(items.localPosition.y) + size.y + 100;
            elementWeightsView.sizeDelta = viewSize;
            _allViewHeights[elementWeightsView] = viewSize.y;
        }

        /// <summary>
        /// The new row goes one past the last active row, or at 0 when none is active. A hidden
        /// child at that place is reused; otherwise the last child is cloned. Reset and UpdateView
        /// clear whatever values the reused or cloned row carried.
        /// </summary>
        private void AddElementWeightItem()
        {
            RectTransform items = elementWeightsView.Find("Items") as RectTransform;
            int index = 0;
            for (int i = items.childCount - 1; i >= 0; --i)
            {
                if (items.GetChild(i).gameObject.activeSelf)
                {
                    index = i + 1;
                    break;
                }
            }
            LEElementWeight item = null;
            if (index < items.childCount)
            {
                item = items.GetChild(index).GetComponent<LEElementWeight>();
            }
            else
            {
                item = items.GetChild(index - 1).GetComponent<LEElementWeight>();
                item = GameObject.Instantiate(item);
                item.transform.SetParent(items, false);
            }
            item.name = "item" + index;
            item.gameObject.SetActive(true);
            item.Reset();
            item.UpdateView();

            UpdateElementWeightsSize();
            LayoutAllViews();
        }

        /// <summary>
        /// Hides the last active row, so the rows stay a prefix. When no row is active, nothing
        /// changes and no layout runs.
        /// </summary>
        private void RemoveElementWeightItem()
        {
            RectTransform items = elementWeightsView.Find("Items") as RectTransform;
            for (int i = items.childCount - 1; i >= 0; --i)
            {
                GameObject obj = items.GetChild(i).gameObject;
                if (obj.activeSelf)
                {
                    obj.name = "item";
                    obj.SetActive(false);
                    UpdateElementWeightsSize();
                    LayoutAllViews();
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the active prefix in row order. Rows still set to type None are skipped, so blank
        /// rows are never written to the model.
        /// </summary>
        private void SaveElementWeights()
        {
            RectTransform items = elementWeightsView.Find("Items") as RectTransform;
            int rows = items.childCount;
            for (; rows > 0 && !items.GetChild(rows - 1).gameObject.activeSelf; --rows) ;

            List<LEElementWeight> weights = new List<LEElementWeight>(rows);
            for (int i = 0; i < rows; ++i)
            {
                LEElementWeight weight = items.GetChild(i).GetComponent<LEElementWeight>();
                if (weight.type != ElementType.None)
                {
                    weights.Add(weight);
                }
            }
            _levelModel.SetElementWeights(weights.ToArray());
        }

        ///////////////////////////////////////////////////////////////////////////
        // Giftpack Drop Settings view
        private void InitGiftPackDrops()
        {
            // The component reads the model and fills its own controls.
            giftPackDropsView.GetComponent<LEGiftPackDrops>().Init();
        }

        private void SaveGiftPackDrops()
        {
            giftPackDropsView.GetComponent<LEGiftPackDrops>().Save();
        }

        ///////////////////////////////////////////////////////////////////////////
        // Generators view
        private void InitGenerators()
        {
            generatorsView.GetComponent<LEGenerators>().Init();
        }

        /// <summary>
        /// The component writes its own controls back into the model.
        /// </summary>
        private void SaveGenerators()
        {
            generatorsView.GetComponent<LEGenerators>().Save();
        }

        ///////////////////////////////////////////////////////////////////////////
        // Mutiple Drop view
        private void InitMutipleDrop()
        {
            // When the feature is on, the init counts are shown comma-joined, so [3, 0, 2] shows
            // as "3,0,2", and a null array shows as an empty field. When it is off, the fields get
            // the defaults 0, 0, 0 and 50, and the section is collapsed. The section's collapse
            // state is the enabled flag that SaveMutipleDrop reads back.
            InputField inputInitCount = multipleDropView.Find("Items/TextInitCount/InputInitCount").GetComponent<InputField>();
            InputField inputMinInterval = multipleDropView.Find("Items/TextMinInterval/InputMinInterval").GetComponent<InputField>();
            InputField inputMaxInterval = multipleDropView.Find("Items/TextMaxInterval/InputMaxInterval").GetComponent<InputField>();
            InputField inputMaxSpawnPerRound = multipleDropView.Find("Items/TextMaxSpawnPerRound/InputMaxSpawnPerRound").GetComponent<InputField>();

            bool enabled = _levelModel.IsMultipleDropEnabled();
            if (enabled)
            {
                int[] initCounts = _levelModel.GetMultiDropInitCounts();
                int minInterval = _levelModel.GetMultiDropMinInterval();
                int maxInterval = _levelModel.GetMultiDropMaxInterval();
                int maxSpawnPerRound = _levelModel.GetMultiDropMaxSpawnPerRound();
                inputInitCount.text = (initCounts != null) ?
                    string.Join(",", Array.ConvertAll(initCounts, Convert.ToString)) : string.Empty;
                inputMinInterval.text = minInterval.ToString();
                inputMaxInterval.text = maxInterval.ToString();
                inputMaxSpawnPerRound.text = maxSpawnPerRound.ToString();
            }
            else
            {
                inputInitCount.text = "0";
                inputMinInterval.text = "0";
                inputMaxInterval.text = "0";
                inputMaxSpawnPerRound.text = "50";
            }
            SetViewEnabled(multipleDropView, enabled);
            multipleDropView.gameObject.SetActive(!_levelModel.IsOldGeneratorsEnabled());
        }

        /// <summary>
        /// The title toggle decides the saved flag even when the whole section is inactive because
        /// old generators are enabled. When the flag is off, only the flag is written and the other
        /// multiple drop values in the model stay as they were.
        /// </summary>
        private void SaveMutipleDrop()
        {
            bool enabled = IsViewEnabled(multipleDropView);
            _levelModel.SetMultipleDropEnabled(enabled);
            if (enabled)
            {
                InputField inputInitCount = multipleDropView.Find("Items/TextInitCount/InputInitCount").GetComponent<InputField>();
                InputField inputMinInterval = multipleDropView.Find("Items/TextMinInterval/InputMinInterval").GetComponent<InputField>();
                InputField inputMaxInterval = multipleDropView.Find("Items/TextMaxInterval/InputMaxInterval").GetComponent<InputField>();
                InputField inputMaxSpawnPerRound = multipleDropView.Find("Items/TextMaxSpawnPerRound/InputMaxSpawnPerRound").GetComponent<InputField>();
                // An empty field stores null, which InitMutipleDrop shows as an empty field again.
                if (string.IsNullOrEmpty(inputInitCount.text))
                {
                    _levelModel.SetMultiDropInitCount(null);
                }
                else
                {
                    // Empty comma-separated parts are skipped, and a part that is not an integer
                    // saves as 0, as with ParseInputTextToInt elsewhere.
                    _levelModel.SetMultiDropInitCount(Array.ConvertAll(inputInitCount.text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), s => ParseInputTextToInt(s, 0)));
                }
                _levelModel.SetMultiDropMinInterval(ParseInputTextToInt(inputMinInterval.text, 0));
                _levelModel.SetMultiDropMaxInterval(ParseInputTextToInt(inputMaxInterval.text, 0));
                _levelModel.SetMultiDropMaxSpawnPerRound(ParseInputTextToInt(inputMaxSpawnPerRound.text, 0));
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Random Collections view
        private void InitRandomCollections()
        {
            // Each key must contain '_', since the first one is replaced by a line break for
            // display, turning "a_b" into "a" over "b". Each key must also appear in maxCounts.
            // Rows are reused and cloned as in InitElementWeights.
            Dictionary<string, int> maxCounts = _levelModel.grid.GetCollectionInfo();
            Dictionary<string, int> defaultCounts = _levelModel.GetRandomCollections(maxCounts);

            RectTransform items = randomCollectionsView.Find("Items") as RectTransform;
            int i = 0;
            if (defaultCounts != null)
            {
                RectTransform item = null;
                using (var enumerator = defaultCounts.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (items.childCount > i)
                        {
                            item = items.GetChild(i) as RectTransform;
                        }
                        else
                        {
                            item = GameObject.Instantiate(item);
                            item.SetParent(items, false);
                        }

                        item.name = "item" + i;
                        item.gameObject.SetActive(true);
                        Text textName = item.Find("TextName").GetComponent<Text>();
                        InputField inputAmount = item.Find("InputAmount").GetComponent<InputField>();
                        Text maxAmount = item.Find("TextMaxAmount").GetComponent<Text>();
                        string collectionName = enumerator.Current.Key;
                        StringBuilder builder = new StringBuilder(collectionName, collectionName.Length);
                        builder[collectionName.IndexOf('_')] = '\n';
                        textName.text = builder.ToString();
                        inputAmount.text = enumerator.Current.Value.ToString();
                        maxAmount.text = "/" + maxCounts[enumerator.Current.Key];
                        i++;
                    }
                }
            }

            for (int j = i, jmax = items.childCount; j < jmax; ++j)
            {
                GameObject obj = items.GetChild(j).gameObject;
                obj.name = "item";
                obj.SetActive(false);
            }

            // Update size
            Vector2 size = items.sizeDelta;
            // Rows hold 5 items each. Seven items give Ceil(1.4) = 2 rows, so 2 * 120 - 10 = 230
            // tall. The section then becomes the Items offset plus 230 plus 20, and that height is
            // recorded before it is expanded.
            size.y = (i > 0) ? Mathf.Ceil(i / 5.0f) * 120.0f - 10.0f : 0.0f;
            items.sizeDelta = size;

            Vector2 viewSize = randomCollectionsView.sizeDelta;
            viewSize.y = Mathf.Abs(items.localPosition.y) + size.y + VIEW_SPACING_Y;
            randomCollectionsView.sizeDelta = viewSize;
            _allViewHeights[randomCollectionsView] = viewSize.y;

            bool enabled = (i > 0);
            SetViewEnabled(randomCollectionsView, enabled);
        }

        /// <summary>
        /// Turns the first line break in each name back into '_' to rebuild the key, so a shown
        /// name must keep its break. Dictionary.Add throws on a repeated name. This save does not
        /// check the title toggle, so the rows are written even while the section is collapsed.
        /// </summary>
        private void SaveRandomCollections()
        {
            RectTransform items = randomCollectionsView.Find("Items") as RectTransform;
            int rows = items.childCount;
            for (; rows > 0 && !items.GetChild(rows - 1).gameObject.activeSelf; --rows) ;

            Dictionary<string, int> counts = new Dictionary<string, int>(rows);
            for (int i = 0; i < rows; ++i)
            {
                Transform item = items.GetChild(i);
                Text textName = item.Find("TextName").GetComponent<Text>();
                InputField inputAmount = item.Find("InputAmount").GetComponent<InputField>();
                string name = textName.text;
                StringBuilder builder = new StringBuilder(name, name.Length);
                builder[name.IndexOf('\n')] = '_';
                counts.Add(builder.ToString(), ParseInputTextToInt(inputAmount.text, 0));
            }
            _levelModel.SetRandomCollections(counts);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Butterfly Target view
        private void InitButterflyTarget()
        {
            // Get all controls
            Toggle toggleUseNumOrder = butterflyTargetView.Find("Items/TogglePriorityBasedOnRemainNum").GetComponent<Toggle>();
            // Both dropdowns are refilled from enum names on each Show, and the element list
            // leaves out eight element types. SaveButterflyTarget parses the chosen option's text,
            // so entries map back to enum values by name, not by position.
            Dropdown dropdownObstacle = butterflyTargetView.Find("Items/TextForcedObstacle/DropdownObstacle").GetComponent<Dropdown>();
            Dropdown dropdownElement = butterflyTargetView.Find("Items/TextForcedElement/DropdownElement").GetComponent<Dropdown>();
            // Init list
            List<string> list1 = new List<string>(Enum.GetNames(typeof(ObstacleType)));
            dropdownObstacle.ClearOptions();
            dropdownObstacle.AddOptions(list1);
            List<string> list2 = new List<string>(Enum.GetNames(typeof(ElementType)));
            list2.Remove(ElementType.Jelly.ToString());
            list2.Remove(ElementType.JamJar.ToString());
            list2.Remove(ElementType.BubbleNozzle.ToString());
            list2.Remove(ElementType.Candy.ToString());
            list2.Remove(ElementType.Mob.ToString());
            list2.Remove(ElementType.Fairy.ToString());
            list2.Remove(ElementType.Lollipop.ToString());
            list2.Remove(ElementType.FairyDestination.ToString());
            dropdownElement.ClearOptions();
            dropdownElement.AddOptions(list2);
            // Update controls
            bool isEnabled = _levelModel.IsButterflyTargetEnabled();
            // When the feature is off, the toggle is cleared and both dropdowns show their first
            // option, and the section is collapsed.
            if (isEnabled)
            {
                bool isPriorityBasedOnRemainNum = _levelModel.IsButterflyTargetPriorityBasedOnRemainNum();
                ObstacleType obstacleTarget = _levelModel.GetButterflyForcedObstacleTarget();
                ElementType elementTarget = _levelModel.GetButterflyForcedElementTarget();
                toggleUseNumOrder.isOn = isPriorityBasedOnRemainNum;
                dropdownObstacle.value = list1.IndexOf(obstacleTarget.ToString());
                dropdownElement.value = list2.IndexOf(elementTarget.ToString());
            }
            else
            {
                toggleUseNumOrder.isOn = false;
                dropdownObstacle.value = 0;
                dropdownElement.value = 0;
            }
            // The values were set from code, so the captions are refreshed to match the selected
            // options.
            dropdownObstacle.RefreshShownValue();
            dropdownElement.RefreshShownValue();
            SetViewEnabled(butterflyTargetView, isEnabled);
        }

        /// <summary>
        /// The title toggle decides the saved flag. When it is off, the stored priority and forced
        /// targets are left as they were.
        /// </summary>
        private void SaveButterflyTarget()
        {
            bool enabled = IsViewEnabled(butterflyTargetView);
            _levelModel.SetButterflyTargetEnabled(enabled);
            if (enabled)
            {
                // Get all controls
                Toggle toggleUseNumOrder = butterflyTargetView.Find("Items/TogglePriorityBasedOnRemainNum").GetComponent<Toggle>();
                Dropdown dropdownObstacle = butterflyTargetView.Find("Items/TextForcedObstacle/DropdownObstacle").GetComponent<Dropdown>();
                Dropdown dropdownElement = butterflyTargetView.Find("Items/TextForcedElement/DropdownElement").GetComponent<Dropdown>();
                _levelModel.SetButterflyTargetPriorityBasedOnRemainNum(toggleUseNumOrder.isOn);
                _levelModel.SetButterflyForcedObstacleTarget(DataUtil.ParseEnum<ObstacleType>(dropdownObstacle.options[dropdownObstacle.value].text));
                _levelModel.SetButterflyForcedElementTarget(DataUtil.ParseEnum<ElementType>(dropdownElement.options[dropdownElement.value].text));
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Camera view
        private void InitCamera()
        {
            // Get all controls
            InputField inputRows = cameraView.Find("Items/TextViewport/InputRows").GetComponent<InputField>();
            // The viewport vector holds columns in x and rows in y. For a viewport of (9, 12),
            // rows shows "12" and cols shows "9". SaveCamera passes rows first and cols second.
            InputField inputCols = cameraView.Find("Items/TextViewport/InputCols").GetComponent<InputField>();
            InputField inputPreviewPath = cameraView.Find("Items/TextPreviewPath/InputPreviewPath").GetComponent<InputField>();
            Dropdown dropdownTrackType = cameraView.Find("Items/TextTrackType/DropdownTrackType").GetComponent<Dropdown>();
            InputField inputBackLines = cameraView.Find("Items/TextBackLines/InputBackLines").GetComponent<InputField>();
            // Init camera type list
            List<string> list = new List<string>(Enum.GetNames(typeof(CameraTrackType)));
            dropdownTrackType.ClearOptions();
            dropdownTrackType.AddOptions(list);
            // Update controls
            Vector2 viewport = _levelModel.GetCameraViewport();
            inputRows.text = viewport.y.ToString();
            inputCols.text = viewport.x.ToString();
            inputPreviewPath.text = _levelModel.GetCameraPreviewPath();
            dropdownTrackType.value = list.IndexOf(_levelModel.GetCameraTrackType().ToString());
            inputBackLines.text = _levelModel.GetCameraBackLines().ToString();
        }

        /// <summary>
        /// The track type is read from the selected option's text and parsed back to the enum.
        /// Numeric fields that do not parse save as 0.
        /// </summary>
        private void SaveCamera()
        {
            // Get all controls
            InputField inputRows = cameraView.Find("Items/TextViewport/InputRows").GetComponent<InputField>();
            InputField inputCols = cameraView.Find("Items/TextViewport/InputCols").GetComponent<InputField>();
            InputField inputPreviewPath = cameraView.Find("Items/TextPreviewPath/InputPreviewPath").GetComponent<InputField>();
            Dropdown dropdownTrackType = cameraView.Find("Items/TextTrackType/DropdownTrackType").GetComponent<Dropdown>();
            InputField inputBackLines = cameraView.Find("Items/TextBackLines/InputBackLines").GetComponent<InputField>();
            _levelModel.SetCameraViewport(ParseInputTextToInt(inputRows.text, 0), ParseInputTextToInt(inputCols.text, 0));
            _levelModel.SetCameraPreviewPath(inputPreviewPath.text);
            _levelModel.SetCameraTrackType(DataUtil.ParseEnum<CameraTrackType>(dropdownTrackType.options[dropdownTrackType.value].text));
            _levelModel.SetCameraBackLines(ParseInputTextToInt(inputBackLines.text, 0));
        }

        ///////////////////////////////////////////////////////////////////////////
        // Random Color Weights view
        private void InitRandomColorWeights()
        {
            // Rows are reused and cloned as in the other list sections, 7 to a line. Eight weights
            // give Ceil(8/7) = 2 lines, 230 tall. Unlike random collections, the expanded or
            // collapsed state comes from the model's own flag, not from whether any rows exist.
            Dictionary<string, int> counts = _levelModel.GetRandomColorWeights();

            RectTransform items = randomColorWeightsView.Find("Items") as RectTransform;
            RectTransform item = null;
            int j = 0;
            using (var enumerator = counts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (items.childCount > j)
                    {
                        item = items.GetChild(j) as RectTransform;
                    }
                    else
                    {
                        item = GameObject.Instantiate(item);
                        item.SetParent(items, false);
                    }

                    item.name = "item" + j;
                    item.gameObject.SetActive(true);
                    Text textName = item.Find("TextName").GetComponent<Text>();
                    InputField inputWeight = item.Find("InputWeight").GetComponent<InputField>();
                    textName.text = enumerator.Current.Key;
                    inputWeight.text = enumerator.Current.Value.ToString();
                    j++;
                }
            }

            for (int i = j, imax = items.childCount; i < imax; ++i)
            {
                GameObject obj = items.GetChild(i).gameObject;
                obj.name = "item";
                obj.SetActive(false);
            }

            // Update size
            Vector2 size = items.sizeDelta;
            size.y = (j > 0) ? Mathf.Ceil(j / 7.0f) * 120.0f - 10.0f : 0.0f;
            items.sizeDelta = size;

            Vector2 viewSize = randomColorWeightsView.sizeDelta;
            viewSize.y = Mathf.Abs(items.localPosition.y) + size.y + VIEW_SPACING_Y;
            randomColorWeightsView.sizeDelta = viewSize;
            _allViewHeights[randomColorWeightsView] = viewSize.y;

            bool isEnabled = _levelModel.IsRandomColorWeightsEnabled();
            SetViewEnabled(randomColorWeightsView, isEnabled);

        }

        /// <summary>
        /// Counts the Rabbit elements on the grid, split by their isRandomRabbit flag, which counts
        /// as false when missing. Three random and two fixed rabbits show "/3" beside the max input
        /// and "2" in the fixed count.
        /// </summary>
        private void InitTextMaxRandomBearBiscuit()
        {
            List<MTJSONObject> rabbits = _levelModel.grid.GetElements(ElementType.Rabbit);
            int randomRabbitNum = 0;
            int fixedRabbitNum = 0;
            for (int i = 0; i < rabbits.Count; ++i)
            {
                if (rabbits[i].GetBool("isRandomRabbit", false))
                {
                    randomRabbitNum += 1;
                }
                else
                {
                    fixedRabbitNum += 1;
                }
            }
            Text textTotalRandomRabbitNum = commonView.Find("Items/TextMaxRandomBearBiscuit/RandomNum").GetComponent<Text>();
            textTotalRandomRabbitNum.text = "/" + randomRabbitNum;
            Text textFixedRandomRabbiNum = commonView.Find("Items/TextMaxRandomBearBiscuit/FixedNum").GetComponent<Text>();
            textFixedRandomRabbiNum.text = fixedRabbitNum.ToString();
        }

        /// <summary>
        /// When the section is off, only the flag is written and the model keeps its previous
        /// weights. Names come straight from TextName, and Dictionary.Add throws on a repeated
        /// name.
        /// </summary>
        private void SaveRandomColorWeights()
        {
            bool enabled = IsViewEnabled(randomColorWeightsView);
            _levelModel.SetRandomColorWeightsEnabled(enabled);
            if (enabled)
            {
                RectTransform items = randomColorWeightsView.Find("Items") as RectTransform;
                int rows = items.childCount;
                for (; rows > 0 && !items.GetChild(rows - 1).gameObject.activeSelf; --rows) ;

                Dictionary<string, int> counts = new Dictionary<string, int>(rows);
                for (int i = 0; i < rows; ++i)
                {
                    Transform item = items.GetChild(i);
                    Text textName = item.Find("TextName").GetComponent<Text>();
                    InputField inputWeight = item.Find("InputWeight").GetComponent<InputField>();
                    counts.Add(textName.text, ParseInputTextToInt(inputWeight.text, 0));
                }
                _levelModel.SetRandomColorWeights(counts);
            }
        }

        /// <summary>
        /// The order matters: SaveTargets runs after SaveCommon, so its max random Rabbit value
        /// wins, and SaveScores runs last. Each pair of checks below compares a max count with what
        /// needs it. A max below 1 that is needed is raised to 1 with a message. A max above 0 that
        /// is not needed only gets a hint and is kept.
        /// </summary>
        private string SaveAll()
        {
            SaveCommon();
            SaveTargets();
            SaveStartProps();
            SaveProps();
            SaveGiftPackDrops();
            SaveGenerators();
            SaveElementWeights();
            SaveMutipleDrop();
            SaveCamera();
            SaveButterflyTarget();
            SaveRandomCollections();
            SaveRandomColorWeights();
            SaveScores();

            List<string> errorList = new List<string>();
            // Example: with Max Honey at 0 and a honey target, the value is raised to 1 and a
            // message is added. With Max Honey at 2 and no honey target, it stays 2 and a hint is
            // added.
            int maxHoney = _levelModel.GetMaxAddition(AdditionType.Honey);
            bool hasHoneyTarget = _levelModel.HasTarget(ItemType.Addition, (int)AdditionType.Honey);
            if (maxHoney < 1 && hasHoneyTarget)
            {
                _levelModel.SetMaxAddition(AdditionType.Honey, 1);
                errorList.Add("\"Max Honey\" will be auto set to the default value 1.");
            }
            if (maxHoney > 0 && !hasHoneyTarget)
            {
                errorList.Add("Maybe \"Max Honey\" should be 0 when honey is not a target.");
            }
            int maxBubble = _levelModel.GetMaxObstacle(ObstacleType.Bubble);
            // The bubble check asks the editor controller's grid for an LENozzle property, rather
            // than asking this model for a target.
            bool hasBubbleNozzle = LevelEditorController.current.grid.HasProperty<LENozzle>();
            if (maxBubble < 1 && hasBubbleNozzle)
            {
                _levelModel.SetMaxObstacle(ObstacleType.Bubble, 1);
                errorList.Add("\"Max Bubble\" will be auto set to the default value 1.");
            }
            if (maxBubble > 0 && !hasBubbleNozzle)
            {
                errorList.Add("Maybe \"Max Bubble\" should be 0 when there is no bubble nozzle.");
            }
            int maxFlyMob = _levelModel.GetMaxElement(ElementType.FlyMob);
            bool hasFlyMobTarget = _levelModel.HasTarget(ItemType.Element, (int)ElementType.FlyMob);
            if (maxFlyMob < 1 && hasFlyMobTarget)
            {
                _levelModel.SetMaxElement(ElementType.FlyMob, 1);
                errorList.Add("\"Max FlyMob\" will be auto set to the default value 1.");
            }
            if (maxFlyMob > 0 && !hasFlyMobTarget)
            {
                errorList.Add("Maybe \"Max FlyMob\" should be 0 when fly-mob is not a target.");
            }
            // All messages are joined with line breaks into one alert. null means no message, and
            // OnButtonOKClick then hides the panel at once.
            if (errorList.Count > 0)
            {
                return string.Join("\n", errorList.ToArray());
            }
            return null;
        }

        /// <summary>
        /// int.TryParse accepts an optional sign and surrounding spaces, so " 7" gives 7. Null,
        /// empty, decimal or out-of-range text such as "1.5" or "99999999999" returns def instead.
        /// Every caller passes 0 as def.
        /// </summary>
        private int ParseInputTextToInt(string text, int def = 0)
        {
            int val = 0;
            if (int.TryParse(text, out val))
            {
                return val;
            }
            return def;
        }
    }
}
