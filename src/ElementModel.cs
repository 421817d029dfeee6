/*
 * Holds the state of one board element: its kind, subtype, color, hit points, trigger countdown
 * and per-region position weights, on top of the item state inherited from ItemModel. The
 * constructor runs three steps in a fixed order. ValidateBaseProperties settles subtype and color.
 * InitProperties switches on the type to set max HP and the match, swap, move and elimination
 * flags. ValidateProperties then adjusts HP and seeds the trigger countdown from those flags, and
 * only after that is _name built from the final type, subtype and color. The static Create helpers
 * wrap that constructor, and the many is/can queries read the same fields.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Actions;

using Object = UnityEngine.Object;

[Serializable]
public class ElementModel : ItemModel
{

    [UnityEngine.SerializeField]
    private ElementType _type;
    /// <summary>
    /// Read per type: bomb or fish kind, honey jar direction, music note value, add-step count or
    /// button id, as the Create helpers and ValidateBaseProperties use it.
    /// </summary>
    private int _subType = 0;

    [UnityEngine.SerializeField]
    private ElementColor _color = ElementColor.None;

    /// <summary>
    /// Set only by InitProperties, for JamJar, PopcornBucket, BubbleNozzle and RewardObstacle;
    /// while it is false the triggerCD setter ignores writes.
    /// </summary>
    protected bool _isTrigger = false;
    protected int _triggerCD;
    /// <summary>
    /// Holds the countdown value replaced by the latest effective triggerCD write.
    /// </summary>
    protected int _lastTriggerCD;

    /// <summary>
    /// Maps a root CellModel to that cell's posWeight; created lazily by InitMinPosWeights, which
    /// does nothing for elements that are not movable.
    /// </summary>
    private Dictionary<CellModel, int> _minPosWeights = null;

    public bool recoverHp = false;

    public bool soundFlag = false;

    public bool isMoving = false;

    private MoveInfo _moveInfo;

    public bool willElimGift = false;

    private ElementModel _alternateElement;

    public bool notElim = false;

    public bool isRandomRabbit = false;

    public bool isCollectionByObstacle = false;

    /// <summary>
    /// Taken from the constructor's colorId argument and only exposed through colorGroupId.
    /// </summary>
    private int _colorGroupId;
    
    //额外获得钻石的数量
    public int diamondsCount;
  
    /// <summary>
    /// Defaults build a colorless 1x1 element with one HP. For trigger elements an hp of 100 or
    /// more also encodes a starting countdown, which ValidateProperties decodes.
    /// </summary>
    public ElementModel(ElementType type, int subType = 0, ElementColor color = ElementColor.None, int hp = 1,
        int rowSpan = 1, int colSpan = 1, bool isRandomRabbit = false, int colorId = 0)
    {
        _type = type;
        _subType = subType;
        _color = color;
        _hp = hp;
        _rowSpan = rowSpan;
        _colSpan = colSpan;
        _moveInfo = new MoveInfo();
        this.isRandomRabbit = isRandomRabbit;
        _colorGroupId = colorId;

        ValidateBaseProperties();
        InitProperties();
        ValidateProperties();

        _name = CreateName();

    }

    /// <summary>
    /// Forwards every ElementConfig field to the main constructor, so config-built elements go
    /// through the same validation and naming.
    /// </summary>
    public ElementModel(ElementConfig conf)
        : this(conf.type, conf.subType, conf.color, conf.hp, conf.rowSpan, conf.colSpan, conf.isRandomRabbit, conf.colorGroupId)
    {

    }

    public MoveInfo moveInfo
    {
        get
        {
            return _moveInfo;
        }
    }

    #region 重载 get set
    public ElementType type
    {
        get { return _type; }
        set { _type = value; }
    }

    public int subType
    {
        get { return _subType; }
        set { _subType = value; }
    }

    public ElementModel alternateElement
    {
        get
        {
            return _alternateElement;
        }
        set
        {
            _alternateElement = value;
        }
    }

    public ElementColor color
    {
        get { return _color; }
        set
        {
            // Only a real color change rebuilds _name; the type and subType setters leave _name as
            // it was.
            if (_color == value) return;
            _color = value;
            _name = CreateName();
        }
    }

    #endregion

    public bool IsGridUnMasked
    {
        get
        {
            return type == ElementType.Fairy || type == ElementType.Lollipop || type == ElementType.FairyDestination;
        }
    }

    #region 属性相关

    public bool isComplex
    {
        get
        {
            return _type == ElementType.Bomb || _type == ElementType.Fish;
        }
    }

    public bool isTrigger
    {
        get
        {
            return _isTrigger;
        }
    }

    public int triggerCD
    {
        get
        {
            return _triggerCD;
        }
        set
        {
            // Writes take effect only on trigger elements and only when the value differs; the old
            // value moves to lastTriggerCD first, so setting 3 then 2 leaves lastTriggerCD at 3,
            // and repeating 2 keeps it at 3.
            if (_isTrigger && _triggerCD != value)
            {
                _lastTriggerCD = _triggerCD;
                _triggerCD = value;
            }
        }
    }

    public int lastTriggerCD
    {
        get
        {
            return _lastTriggerCD;
        }
    }

    public bool isHalfHp
    {
        get
        {
            // Integer division: with maxHp 3 the threshold is 1, so only hp 1 counts as half; with
            // maxHp 1 the threshold is 0.
            return hp <= maxHp / 2;
        }
    }

    public bool isReadyToTrigger
    {
        get
        {
            // A countdown of zero or below means ready; a non-trigger element is never ready,
            // whatever its countdown holds.
            return _isTrigger && !(_triggerCD > 0);
        }
    }

    public virtual bool IsReadyToTrigger()
    {
        return this.isReadyToTrigger;
    }

    public int colorGroupId { get { return _colorGroupId; } }

    /// <summary>
    /// 简笔画允许穿透
    /// </summary>
    public bool isAllowElementPass
    {
        get
        {
            return _type == ElementType.Fairy;
        }
    }
    #endregion
    #region 初始化逻辑

    /// <summary>
    /// Runs before any flags exist. A Bomb with subType 0 gets Horizontal or Vertical at even odds,
    /// and a MusicNote with a color takes the color's numeric value as its subtype. Color survives
    /// only on Jelly, FlyMob, Candy, Fish and bombs other than the color bomb, so
    /// CreateBomb(BombType.Color, someColor) ends up colorless.
    /// </summary>
    private void ValidateBaseProperties()
    {
        if (_type == ElementType.Bomb && _subType == 0)
        {
            if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                _subType = (int)BombType.Horizontal;
            }
            else
            {
                _subType = (int)BombType.Vertical;
            }
        }

        if (_type == ElementType.MusicNote && _color != ElementColor.None)
        {
            _subType = (int)_color;
        }

        if (_type != ElementType.Jelly && !(_type == ElementType.Bomb && _subType != (int)BombType.Color) &&
            _type != ElementType.FlyMob && _type != ElementType.Candy && _type != ElementType.Fish)
        {
            _color = ElementColor.None;
        }
    }

    /// <summary>
    /// Starts from GameConfig's max HP for the type and turns on the capability flags that type
    /// uses; types without a case get no flags set here.
    /// </summary>
    private void InitProperties()
    {
        _maxHp = GameConfig.GetMaxHP(_type);

        switch (_type)
        {
            case ElementType.Jelly:
            case ElementType.Fish:
                _isMatchElement =
                    _isSwappable =
                    _isMovable =
                    _isElimByMatch =
                    _isElimByBomb = true;
                break;

            case ElementType.Bomb:
                _isMatchElement =
                    _isSwappable =
                    _isMovable =
                    _isElimByMatch =
                    _isElimByBomb = true;
                // A color bomb cannot be cleared by an ordinary match, and whether other bombs
                // clear it comes from CommonConfig.
                if (_subType == (int)BombType.Color)
                {
                    _isElimByMatch = false;
                    _isElimByBomb = CommonConfig.IsColorBombTirggerByBomb;
                }
                break;

            case ElementType.CupCake:
            case ElementType.AddStep:
            case ElementType.Maize:
                _isSwappable =
                    _isMovable =
                    _isSideElimByMatch =
                    _isSideElimByPoint =
                    _isSideElimByBomb =
                    _isElimByBomb = true;
                break;

            case ElementType.Button:
                _isSideElimByMatch =
                _isElimByBomb = true;
                break;

            case ElementType.Waffle:
            case ElementType.WeeksCollection:
                _isSideElimByMatch =
                    _isSideElimByPoint =
                    _isSideElimByBomb =
                    _isElimByBomb = true;
                break;

            case ElementType.HoneyJar:
                _isSwappable =
                    _isMovable =
                        _isSideElimByMatch =
                            _isElimByBomb = true;
                // A HoneyJar created with subType 0 becomes Horizontal when the random number is
                // even and Vertical when it is odd.
                if (_subType == 0)
                {
                    _subType = MTRandom.GetRandomInt(0, 99) % 2 == 0 ? (int)HoneyJarType.Horizontal : (int)HoneyJarType.Vertical;
                }
                break;

            case ElementType.MusicNote:
                _isExitable =
                    _isSwappable =
                    _isMovable = true;
                break;

            // JamJar, PopcornBucket and BubbleNozzle are steady triggers, so ValidateProperties
            // later forces their HP to 1 and gives them a countdown.
            case ElementType.JamJar:
                _isSteady =
                    _isSideElimByMatch =
                    _isSideElimByPoint = true;
                _isTrigger = true;
                break;

            case ElementType.PopcornBucket:
                _isSteady =
                    _isSideElimByMatch =
                    _isElimByBomb = true;
                _isTrigger = true;
                break;

            case ElementType.BubbleNozzle:
                _isSteady =
                    _isSideElimByMatch =
                    _isSideElimByPoint = true;
                _isTrigger = true;
                break;

            case ElementType.CottonCandy:
                _isSideElimByPoint =
                _isSideElimByMatch =
                _isSideElimByBomb =
                _isElimByBomb = true;
                break;

            case ElementType.Candy:
                _isMatchElement =
                   _isSwappable =
                   _isMovable =
                   _isElimByMatch =
                   _isElimByBomb = true;
                break;

            case ElementType.FlyMob:
                _isElimByMatch =
                _isSideElimByMatch =
                _isElimByBomb = true;
                _isSwappable = true;
                break;

            case ElementType.FireWork:
                _isSideElimByMatch =
                _isElimByBomb = true;
                _isSwappable = true;
                _isMovable = true;
                break;

            case ElementType.Rabbit:
                // This chain also sets the public isCollectionByObstacle field, which is not one
                // of the underscore flags.
                _isSideElimByMatch =
                _isElimByBomb =
                _isSideElimByPoint = isCollectionByObstacle = true;
                break;

            case ElementType.RewardObstacle:
               _isSideElimByMatch =
               _isElimByBomb =
               _isTrigger =
               _isDoubleByBomb = true;
                // For this type and for MultiColorBomb, max HP follows the constructor hp instead
                // of GameConfig.
                _maxHp = hp;
                break;

            case ElementType.MultiColorBomb:
                _isSideElimByMatch =
                _isElimByBomb =
                _isSideElimByPoint = true;
                _maxHp = hp;
                break;

            case ElementType.Pumpkin:
                _isSteady = _isElimByBomb = _isSideElimByMatch = _isSideElimByPoint = true;
                break;

            case ElementType.DiamondBox:
                _isElimByBomb = _isSideElimByMatch = _isSideElimByPoint = true;
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Adjusts the starting HP in order: square bombs and steady elements drop to 1, FlyMob is
    /// fixed at 2 and FireWork gains one, so CreateFireWork() with its default of 2 ends at 3.
    /// </summary>
    private void ValidateProperties()
    {
        // Keeps the hp passed in, before these overrides, for the countdown encoding below.
        int tempHp = _hp;

        if (isSquareBomb)
        {
            _hp = 1;
        }
        if (_isSteady)
        {
            _hp = 1;
        }

        if (_type == ElementType.FlyMob)
        {
            _hp = 2;
        }

        if (_type == ElementType.FireWork)
        {
            _hp += 1;
        }
        // Pushes the adjusted value through the hp property instead of leaving it only in the
        // field.
        hp = _hp;
        if (_isTrigger)
        {
            ResetTriggerCD();

            // An input hp of 100 or more replaces the configured countdown with hp minus 100, so
            // hp 103 gives triggerCD 3; smaller values keep the GameConfig countdown set by
            // ResetTriggerCD.
            if (tempHp >= 100)
            {
                _triggerCD = tempHp - 100;
            }
        }
    }
    #endregion

    #region 按类型分
    public bool isJelly
    {
        get
        {
            return _type == ElementType.Jelly;
        }
    }

    public bool isPopcorn
    {
        get
        {
            // Popcorn is a Jelly with the Popcorn color, so isJelly is also true for it.
            return _type == ElementType.Jelly && _color == ElementColor.Popcorn;
        }
    }

    public bool isMusicNote
    {
        get
        {
            return _type == ElementType.MusicNote;
        }
    }

    public bool isWaffle
    {
        get
        {
            return _type == ElementType.Waffle;
        }
    }

    public bool isButton
    {
        get
        {
            return _type == ElementType.Button;
        }
    }

    public bool isBomb
    {
        get
        {
            return _type == ElementType.Bomb;
        }
    }

    public bool isDoubleByBomb
    {
        get
        {
            return _isDoubleByBomb;
        }
    }

    public bool isCottonCandy
    {
        get
        {
            return _type == ElementType.CottonCandy;
        }
    }

    public bool isHoneyJar
    {
        get
        {
            return _type == ElementType.HoneyJar;
        }
    }

    public bool isHorizontalBomb
    {
        get
        {
            return _type == ElementType.Bomb && _subType == (int)BombType.Horizontal;
        }
    }

    public bool isVerticalBomb
    {
        get
        {
            return _type == ElementType.Bomb && _subType == (int)BombType.Vertical;
        }
    }

    public bool isStripedBomb
    {
        get
        {
            return isHorizontalBomb || isVerticalBomb;
        }
    }

    public bool isSquareBomb
    {
        get
        {
            return _type == ElementType.Bomb && _subType == (int)BombType.Square;
        }
    }

    public bool isGift
    {
        get
        {
            return _type == ElementType.Candy;
        }
    }

    public bool isColorBomb
    {
        get
        {
            return _type == ElementType.Bomb && _subType == (int)BombType.Color;
        }
    }

    public bool isDyeBomb
    {
        get
        {
            return _type == ElementType.Bomb && _subType == (int)BombType.Dye;
        }
    }

    public bool isFlyMob
    {
        get
        {
            return _type == ElementType.FlyMob;
        }
    }

    public bool isFish
    {
        get
        {
            return _type == ElementType.Fish;
        }
    }

    public bool isHorizontalFish
    {
        get
        {
            // Fish reuse BombType values for their subtype.
            return _type == ElementType.Fish && _subType == (int)BombType.Horizontal;
        }
    }

    public bool isVerticalFish
    {
        get
        {
            return _type == ElementType.Fish && _subType == (int)BombType.Vertical;
        }
    }

    public bool isStripedFish
    {
        get
        {
            return isHorizontalFish || isVerticalFish;
        }
    }

    public bool isSquareFish
    {
        get
        {
            return _type == ElementType.Fish && _subType == (int)BombType.Square;
        }
    }
    #endregion

    /// <summary>
    /// 根据类型和色值判断元素是否可兑换(不可兑换不可交换，相邻无法消除）
    /// </summary>
    /// <returns>元素兑换的价值大小</returns>
    public ElementCombo combo
    {
        get
        {
            // Checks run in priority order. Any element that cannot be swapped is None before
            // anything else, and Fish wins over its own subtype. Special bombs are identified
            // before the isElimByMatch test, which is why a color bomb with match elimination off
            // still returns Color. FlyMob can be swapped and cleared by a match but is forced to
            // Invalid.
            if (!_isSwappable)
            {
                return ElementCombo.None;
            }

            if (_type == ElementType.Fish)
            {
                return ElementCombo.Fish;
            }

            if (isStripedBomb)
            {
                return ElementCombo.Striped;
            }
            if (isSquareBomb)
            {
                return ElementCombo.Square;
            }
            if (isColorBomb)
            {
                return ElementCombo.Color;
            }
            if (isDyeBomb)
            {

                return ElementCombo.Dye;
            }
            if (isFlyMob)
            {

                return ElementCombo.Invalid;
            }
            if (isElimByMatch)
            {

                return ElementCombo.Normal;
            }

            return ElementCombo.Invalid;
        }
    }

    public string GetMatchKey()
    {
        // The match key is only the color name, so any two elements of the same color share a key
        // whatever their type.
        return color.ToString();
    }

    public override bool CanElim()
    {
        // Any single elimination route is enough; RewardObstacle, for example, qualifies through
        // its side-match and bomb flags alone.
        return this.isMatchElement ||
                this.isElimByMatch ||
                this.isSideElimByMatch ||
                this.isSideElimByPoint ||
                this.isSideElimByBomb ||
                this.isElimByBomb;
    }

    /// <summary>
    /// 判断当前元素是否具有染色改变颜色的特性
    /// </summary>
    /// <returns></returns>
    public bool CanDyeing()
    {
        // The color bomb is excluded, in line with the colorless state ValidateBaseProperties
        // gives it.
        return _type == ElementType.Jelly ||
            (_type == ElementType.Bomb && _subType != (int)BombType.Color) ||
                _type == ElementType.Fish ||
                _type == ElementType.Candy;
    }

    public bool CanBubbleWrapped()
    {
        return _type == ElementType.Jelly ||
            _type == ElementType.Bomb ||
            _type == ElementType.Candy ||
            _type == ElementType.MusicNote ||
            _type == ElementType.Fish;
    }

    public void InitMinPosWeights(CellModel owner = null)
    {
        // Elements that are not movable return at once and keep whatever dictionary they had.
        // Otherwise the map is created or emptied and, when an owner is given, seeded with the
        // owner's root cell mapped to the owner's posWeight.
        if (_isMovable == false) return;
        if (_minPosWeights == null)
            _minPosWeights = new Dictionary<CellModel, int>();
        else
            _minPosWeights.Clear();
        if (owner != null)
            _minPosWeights.Add(owner.root, owner.posWeight);

    }

    public void SwapMinPosWeights(ElementModel other)
    {
        // Exchanges dictionary references, not contents, so after a swap each element carries the
        // other's weights; either side may be null.
        Dictionary<CellModel, int> temp = _minPosWeights;
        _minPosWeights = other._minPosWeights;
        other._minPosWeights = temp;
    }

    public Dictionary<CellModel, int> MinPosWeight
    {
        // Exposes the live dictionary, so a caller that changes it changes this element's state.
        get { return _minPosWeights; }
        set { _minPosWeights = value; }
    }

    public void UpdateMinPosWeight(CellModel owner)
    {
        // With no map yet this falls back to InitMinPosWeights, which seeds it or leaves it null
        // for an element that is not movable; otherwise the owner's root entry is added or
        // overwritten with its current posWeight.
        if (_minPosWeights == null)
            InitMinPosWeights(owner);
        else if (_minPosWeights.ContainsKey(owner.root))
            _minPosWeights[owner.root] = owner.posWeight;
        else
            _minPosWeights.Add(owner.root, owner.posWeight);
    }

    public int GetMinPosWeight(CellModel root)
    {
        // Lookups are normalized to the root cell, so every cell of a multi-cell region finds the
        // same entry; -1 means there is no map or no entry for that root.
        if (root.root != root)
        {
            root = root.root;
        }
        if (_minPosWeights != null && _minPosWeights.ContainsKey(root))
        {
            return _minPosWeights[root];
        }
        return -1;
    }

    public static ElementModel CreateJelly(ElementColor color)
    {
        var jellyModel = new ElementModel(ElementType.Jelly, 0, color);
        return jellyModel;
    }

    public static ElementModel CreatePopcorn()
    {
        var jellyModel = new ElementModel(ElementType.Jelly, 0, ElementColor.Popcorn);
        return jellyModel;
    }

    public static ElementModel CreateBomb(BombType type, ElementColor color)
    {
        var bombModel = new ElementModel(ElementType.Bomb, (int)type, color);
        return bombModel;
    }

    public static ElementModel CreateFish(ElementColor color, BombType type = BombType.None)
    {
        // The default BombType.None gives a fish that is neither striped nor square; its combo is
        // still Fish.
        var fishModel = new ElementModel(ElementType.Fish, (int)type, color);
        return fishModel;
    }

    public static ElementModel CreateWaffle(int hp = 0)
    {
        var waffleModel = new ElementModel(ElementType.Waffle, 0, ElementColor.None, hp);
        return waffleModel;
    }

    public static ElementModel CreateWeeksCollection(int hp)
    {
        var weeksCollection = new ElementModel(ElementType.WeeksCollection, 0, ElementColor.None, hp);
        return weeksCollection;
    }

    public static ElementModel CreateAddStepElement(int step, int hp = 1)
    {
        // The step count is stored as the subtype.
        var addStepElement = new ElementModel(ElementType.AddStep, step, ElementColor.None, hp);
        return addStepElement;
    }

    public static ElementModel CreateButtonElement(int hp, int id)
    {
        // The button id is stored as the subtype.
        var buttonElement = new ElementModel(ElementType.Button, id, ElementColor.None, hp);
        return buttonElement;
    }

    public static ElementModel CreateCottonCandy()
    {
        var cottonCandy = new ElementModel(ElementType.CottonCandy, 0, ElementColor.None);
        return cottonCandy;
    }

    public static ElementModel CreateCupCake()
    {
        var cupCake = new ElementModel(ElementType.CupCake, 0, ElementColor.None);
        return cupCake;
    }

    public static ElementModel CreateRabbit(bool isRandomRabbit = false)
    {
        // The initializer sets isRandomRabbit only after the constructor, InitProperties and
        // CreateName have already run.
        var rabbit = new ElementModel(ElementType.Rabbit, 0, ElementColor.None) { isRandomRabbit = isRandomRabbit };
        return rabbit;
    }

    public static ElementModel CreateCandy(ElementColor color, int subType, int hp = 1)
    {
        if (color == ElementColor.None)
        {
            // With no color given, picks one of the values 1 to 7, since Unity's integer
            // Random.Range excludes its upper bound.
            color = (ElementColor)UnityEngine.Random.Range(1, 8);
        }
        var candy = new ElementModel(ElementType.Candy, subType, color, hp);
        return candy;
    }

    public static ElementModel CreateHoneyJar(HoneyJarType type)
    {
        var sugerBag = new ElementModel(ElementType.HoneyJar, (int)type);
        return sugerBag;
    }

    public static ElementModel CreateFlyMob(ElementColor color)
    {
        var flyMob = new ElementModel(ElementType.FlyMob, 0, color);
        return flyMob;
    }

    public static ElementModel CreateFireWork(int fireWorkHp = 2)
    {
        var fireWork = new ElementModel(ElementType.FireWork, 0, ElementColor.None, fireWorkHp);
        return fireWork;
    }

    public void ResetTriggerCD()
    {
        // Sets the countdown to GameConfig's max HP for the four trigger types; other types keep
        // their countdown. It writes the field directly, so lastTriggerCD is not updated.
        switch (_type)
        {
            case ElementType.JamJar:
                _triggerCD = GameConfig.GetMaxHP(ElementType.JamJar);
                break;
            case ElementType.PopcornBucket:
                _triggerCD = GameConfig.GetMaxHP(ElementType.PopcornBucket);
                break;
            case ElementType.BubbleNozzle:
                _triggerCD = GameConfig.GetMaxHP(ElementType.BubbleNozzle);
                break;
            case ElementType.RewardObstacle:
                _triggerCD = GameConfig.GetMaxHP(ElementType.RewardObstacle);
                break;
            default:
                break;
        }
    }

    private string CreateName()
    {
        // Concatenates the type name, a subtype suffix for Bomb, MusicNote, Candy and
        // MultiColorBomb, and the color name when one is set. MusicNote appends its subtype name
        // without the None check the other cases use.
        string name = _type.ToString();

        switch (_type)
        {
            case ElementType.Bomb:
                var bombType = (BombType)_subType;
                if (bombType != BombType.None)
                {
                    name += bombType.ToString();
                }
                break;

            case ElementType.MusicNote:
                MusicNoteType musicNoteType = (MusicNoteType)_subType;
                name += musicNoteType.ToString();
                break;

            case ElementType.Candy:
                CandyType candyType = (CandyType)_subType;
                if (candyType != CandyType.None)
                {
                    name += candyType.ToString();
                }
                break;

            case ElementType.MultiColorBomb:
                MultiColorBombType multiColorBombType = (MultiColorBombType)_subType;
                if (multiColorBombType != MultiColorBombType.None)
                {
                    name += multiColorBombType.ToString();
                }
                break;

            default:
                break;
        }

        if (_color != ElementColor.None)
        {
            name += _color.ToString();
        }

        return name;
    }

    public override string ToString()
    {
        // Joins the cached _name with the inherited row and column, for example name:3_4 at row 3,
        // column 4.
        return _name + ":" + _row + "_" + _col;
    }
}
