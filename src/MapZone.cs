/*
 * Manages one zone of a Unity level map. Init indexes the level buttons under their holder by a
 * number parsed from each button's name, measures the backgrounds and resizes this rect to fit
 * them. After that, the component keeps the player's head marker and the friends' head items in
 * step with model changes. The model callbacks only raise flags, and Update consumes those flags
 * once per frame, so a burst of changes causes a single refresh. Start reads the level range that
 * Init fills. In zone 1, Update also slides the cloud as the parent scrolls.
 */
using System.Collections.Generic;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class MapZone : MonoBehaviour
{
    public delegate void DelegateInit();

    public Transform bgsHolder;
    public Transform levelButtonsHolder;
    public Transform prevZoneNaviButtonHolder;
    public Transform nextZoneNaviButtonHolder;
    public DelegateInit InitCallback;
    public Transform mapCloud;

    /// <summary>
    /// Maps each level number to its button transform and is filled only by Init. Add throws if two
    /// buttons parse to the same level.
    /// </summary>
    protected Dictionary<int, Transform> _levelButtons = new Dictionary<int, Transform>();
    private HashSet<int> _levelBtns;

    protected ZoneIdentifier _zone;
    protected int _minLevel;
    protected int _maxLevel;
    private Rect _contentSize;


    /// <summary>
    /// 0 means nothing is pending, 1 means refresh the buttons, and 2 or more also repositions the
    /// player's head. Update resets it to 0 after acting on it.
    /// </summary>
    private int _updateLevelButtonsStatus;

    public HashSet<int> LevelBtns
    {
        get
        {
            // Built once on first read and then cached, so later changes to _levelButtons are not
            // reflected.
            if (_levelBtns == null)
            {
                _levelBtns = new HashSet<int>();
                foreach (var btn in _levelButtons)
                {
                    _levelBtns.Add(btn.Key);
                }
            }
            return _levelBtns;
        }
    }

    public void SetUpdateLevelButtonsStatus(int value)
    {
        // Keeps the larger value, so a pending 2 is not downgraded by a later request for 1 before
        // the next Update.
        _updateLevelButtonsStatus = Mathf.Max(_updateLevelButtonsStatus, value);
    }

    private bool _updateHeadItems;

    private readonly Transform[] _mapAnim = new Transform[2];
    /// <summary>
    /// Endpoints for the zone 1 cloud, blended by scroll progress in Update.
    /// </summary>
    private Vector3 _cloudStartPos = new Vector3(-539, -6141, -1);
    private Vector3 _cloutEndPos = new Vector3(-539f, -4930, -1);
    /// <summary>
    /// Parent local y values that map to scroll progress 0 and 1.
    /// </summary>
    private float _mapStartY = 4520;
    private float _mapEndY = -4520;
    public int zoneIndex => _zone.id;

    public Rect contentSize => _contentSize;

    public int MinLevel => _minLevel;

    public int MaxLevel => _maxLevel;

    public string zoneName => _zone.name;

    public bool IsInstanceZone => !string.IsNullOrEmpty(_zone.name);

    public bool Matches(int zoneId, string zoneName = "")
    {
        // A zone whose name is null does not match the default empty string.
        return _zone.id == zoneId && _zone.name == zoneName;
    }

    private void OnDestroy()
    {
        // Mirrors the three bindings made in Start.
        ModelBinder.UnbindProp(ModelPropKey.UserLevel.ToString(), OnUserLevelChanged);
        ModelBinder.UnbindProp(ModelPropKey.UserFriends.ToString(), OnUserFriendsChanged);
        ModelBinder.UnbindProp(ModelPropKey.FriendMaxLevel.ToString(), OnFriendMaxLevelChanged);

        ClearAnims();
    }

    private void Start()
    {
        // The bindings come after the initial refresh, so the first refresh happens directly here
        // and later ones go through the Update flags.
        UpdateZoneButtons();
        UpdateHeadItems();

        ModelBinder.BindProp(ModelPropKey.UserLevel.ToString(), OnUserLevelChanged);
        ModelBinder.BindProp(ModelPropKey.UserFriends.ToString(), OnUserFriendsChanged);
        ModelBinder.BindProp(ModelPropKey.FriendMaxLevel.ToString(), OnFriendMaxLevelChanged);

        if (InitCallback != null)
        {
            InitCallback();
        }
    }

    private void ClearAnims()
    {
        if (mapCloud != null)
        {
            Destroy(mapCloud.gameObject);
        }
        mapCloud = null;
        for (var i = 0; i < 2; i++)
        {
            if (_mapAnim[i] != null)
            {
                Destroy(_mapAnim[i].gameObject);
            }
            _mapAnim[i] = null;
        }
    }

    void Update()
    {
        if (_updateLevelButtonsStatus > 0)
        {
            // A status of 1 calls UpdateLevelButtons(false), which does nothing in this class.
            UpdateLevelButtons(_updateLevelButtonsStatus > 1);
            _updateLevelButtonsStatus = 0;
        }

        if (_updateHeadItems)
        {
            UpdateHeadItems();
            _updateHeadItems = false;
        }

        if (zoneIndex == 1 && transform.parent != null)
        {
            // Progress is 0 when the parent is at y 4520 and 1 at y -4520, clamped outside that
            // range. At y 0 the progress is 0.5, so the cloud sits at y (-6141 + -4930) / 2 =
            // -5535.5. At progress 0 it rests at the end position.
            var per = (transform.parent.localPosition.y - _mapStartY) / (_mapEndY - _mapStartY);
            if (per < 0)
                per = 0;
            else if (per > 1)
                per = 1;

            if (mapCloud != null)
            {
                mapCloud.localPosition = _cloudStartPos * per + _cloutEndPos * (1 - per);
            }
        }
    }

    /// <summary>
    /// Widens the two seeds to the bottom and top edges of every background, in this object's
    /// coordinates. Each background is treated as centred on its position, and every child must be
    /// a RectTransform. For example, with holder y 100 and a background at y 0 with height 2000,
    /// the bottom is -900 and the top is 1100.
    /// </summary>
    protected void FindMinMaxBgPosY(ref float minBgPosY, ref float maxBgPosY)
    {
        float holderY = bgsHolder.localPosition.y;
        for (int i = 0, imax = bgsHolder.childCount; i < imax; ++i)
        {
            RectTransform bg = bgsHolder.GetChild(i) as RectTransform;
            float height = bg.rect.height;
            float localY = bg.localPosition.y - height * (float)0.5 + holderY;
            if (localY < minBgPosY)
            {
                minBgPosY = localY;
            }
            localY += height;
            if (localY > maxBgPosY)
            {
                maxBgPosY = localY;
            }
        }
    }

    /// <summary>
    /// 注意 minBgPosY, maxBgPosY 都是基于holder的坐标，但是self的坐标原点和holder对应位置的y值是有一定差距的
    /// <see cref="FindMinMaxBgPosY"/>
    /// </summary>
    protected void FindOutContentSize(float minBgPosY, float maxBgPosY)
    {
        // Sets the height to the background span and centres it, so y = -height / 2. It then
        // shifts every child so the lowest background edge lines up with the rect's bottom. With
        // min -900 and max 1100, the height is 2000, y is -1000, and every child moves down by
        // 100.
        _contentSize = (transform as RectTransform).rect;
        _contentSize.height = maxBgPosY - minBgPosY;
        _contentSize.y = -_contentSize.height * (float)0.5;
        (transform as RectTransform).sizeDelta = _contentSize.size;

        float minusY = _contentSize.y - minBgPosY;
        // Shifts of one unit or less are skipped.
        if (Mathf.Abs(minusY) > 1)
        {
            for (int i = 0, imax = transform.childCount; i < imax; ++i)
            {
                Transform child = transform.GetChild(i);
                Vector3 localPs = child.localPosition;
                localPs.y += minusY;
                child.localPosition = localPs;
            }
        }
    }

    public virtual void Init(int zone, string name)
    {
        _zone = new ZoneIdentifier(zone, name);
        bool start = zone == 1;
        bool end = zone == Singleton<GameConfig>.Instance.maxZone;

        _minLevel = _maxLevel = 0;
        float maxLevelY = float.MinValue;
        for (int i = 0, imax = levelButtonsHolder.childCount; i < imax; ++i)
        {
            Transform levelButton = levelButtonsHolder.GetChild(i);
            // Each button name must have five leading characters followed by an integer, otherwise
            // int.Parse throws.
            int level = int.Parse(levelButton.name.Substring(5));

            // Destroy is deferred until the end of the frame, so childCount and the indices stay
            // valid for the rest of this loop.
            if (level > Singleton<GameConfig>.Instance.maxLevel)
            {
                Destroy(levelButton.gameObject);
                continue;
            }

            // Zero means the value is not yet set, so the first kept button seeds both the minimum
            // and maximum.
            if (_minLevel > 0)
            {
                _minLevel = Mathf.Min(_minLevel, level);
            }
            else
            {
                _minLevel = level;
            }

            if (_maxLevel > 0)
            {
                _maxLevel = Mathf.Max(_maxLevel, level);
            }
            else
            {
                _maxLevel = level;
            }

            _levelButtons.Add(level, levelButton);

            // The top button's height is only needed in the last zone, where the banner is placed
            // above it.
            if (end)
            {
                float posY = levelButton.localPosition.y;
                if (posY > maxLevelY)
                {
                    maxLevelY = posY;
                }
            }
        }

        float minBgPosY = float.MaxValue;
        float maxBgPosY = float.MinValue;
        FindMinMaxBgPosY(ref minBgPosY, ref maxBgPosY);

        if (start)
        {
            // A null holder is passed on to the navigation buttons by UpdateZoneButtons.
            prevZoneNaviButtonHolder = null;
        }
        if (end)
        {
            nextZoneNaviButtonHolder = null;

            RectTransform comingNextSurprise = (RectTransform)Instantiate(ResourceUtils.Load<RectTransform>("Map/commingsoon"));
            float comingNextSurpriseRectHeight = comingNextSurprise.rect.height * 0.5f;
            // Converts into this object's coordinates and centres the banner half its height above
            // the top button. With the button at 3000, the holder at 200 and a banner height of
            // 400, the centre is at 3400 and maxBgPosY becomes 3600.
            maxLevelY += levelButtonsHolder.localPosition.y;
            maxLevelY += comingNextSurpriseRectHeight;
            comingNextSurprise.localPosition = new Vector3(0, maxLevelY, 0);
            comingNextSurprise.SetParent(transform, false);
            // Replaces the background top, so the content ends at the top of the banner.
            maxBgPosY = maxLevelY + comingNextSurpriseRectHeight;
        }

        FindOutContentSize(minBgPosY, maxBgPosY);
    }

    protected void UpdateZoneButtons()
    {
        MapController mapController = MapController.current;
        if (mapController != null)
        {
            mapController.preZoneButton.UpdatePosition(prevZoneNaviButtonHolder);
            mapController.preZoneButton.IsOpen = zoneIndex > 1;
            mapController.nextZoneButton.UpdatePosition(nextZoneNaviButtonHolder);
            mapController.nextZoneButton.IsOpen = zoneIndex < Singleton<GameConfig>.Instance.maxZone;
        }
    }

    public void UpdateLevelButtons(bool updateSelfHead)
    {
        if (updateSelfHead)
        {
            // The head goes on the next unplayed level, capped at the last level. For example,
            // CurrMaxLevel 29 gives 30.
            int selfHeadLv = Singleton<GameManager>.Instance.User.CurrMaxLevel + 1;
            selfHeadLv = Mathf.Min(selfHeadLv, Singleton<GameConfig>.Instance.maxLevel);
            ShowHeadPortrait(selfHeadLv, move: false);
        }
    }

    public void UpdateHeadItems()
    {
        MapController mapController = MapController.current;
        // For each level in this zone that has friends, one pooled item shows the first friend of
        // that level. Its facing follows the side of the world x axis the button is on. Filling
        // stops when the pool runs out.
        Dictionary<int, List<FriendModel>> friends = Singleton<GameManager>.Instance.User.GetFriendsMaxLevelInRange(MinLevel, MaxLevel);
        int itemIndex = 0;
        if (friends != null)
        {
            for (int lv = MinLevel; lv < MaxLevel + 1; ++lv)
            {
                if (itemIndex >= mapController.FriendMapHeadItems.Count)
                {
                    break;
                }

                if (friends.ContainsKey(lv))
                {
                    MapHeadItem headItem = mapController.FriendMapHeadItems[itemIndex++];
                    headItem.gameObject.SetActive(true);
                    var pos = GetPosition(lv);
                    if (pos.x < 0)
                    {
                        headItem.UpdateId(friends[lv][0].Id, MapHeadDirType.Left);
                    }
                    else
                    {
                        headItem.UpdateId(friends[lv][0].Id, MapHeadDirType.Right);
                    }
                    headItem.SetPosition(pos);
                }
            }
        }

        // Hides every pooled item that was not used above, including all of them when friends is
        // null.
        for (int i = itemIndex; i < mapController.FriendMapHeadItems.Count; ++i)
        {
            mapController.FriendMapHeadItems[i].gameObject.SetActive(false);
        }
    }

    public void OnUserLevelChanged(object changeValue)
    {
        // A value of 2 also repositions the player's head on the next Update.
        SetUpdateLevelButtonsStatus(2);
    }

    public void OnUserFriendsChanged(object changeValue)
    {
        _updateHeadItems = true;
    }

    public void OnFriendMaxLevelChanged(object changeValue)
    {
        _updateHeadItems = true;
    }

    /// <summary>
    /// Clamps the level into the zone's range and returns the button's world position. A level
    /// inside the range that has no button throws KeyNotFoundException.
    /// </summary>
    public Vector3 GetPosition(int lv)
    {
        if (lv > MaxLevel)
        {
            lv = MaxLevel;
        }
        else if (lv < MinLevel)
        {
            lv = MinLevel;
        }
        return _levelButtons[lv].position;
    }

    public int GetTopLevelInCurrentZone()
    {
        // CurrMaxLevel + 1 clamped to the zone's range. With a range of 21–40, a CurrMaxLevel of
        // 50 gives 40 and a CurrMaxLevel of 5 gives 21.
        int currLevel = Singleton<GameManager>.Instance.User.CurrMaxLevel + 1;
        if (currLevel > MaxLevel)
        {
            return MaxLevel;
        }
        if (currLevel < MinLevel)
        {
            return MinLevel;
        }
        return currLevel;
    }

    public int GetUserLevelInCurrentZone()
    {
        int currLevel = Singleton<GameManager>.Instance.currLevel;
        // The current level is kept when it lies inside this zone, otherwise the top reachable
        // level here is used.
        if (CheckInZone(currLevel) == 0)
        {
            return currLevel;
        }
        else
        {
            return GetTopLevelInCurrentZone();
        }
    }

    /// <summary>
    /// Returns 1 above the zone, -1 below it, and 0 inside it.
    /// </summary>
    public int CheckInZone(int lv)
    {
        if (lv > MaxLevel)
        {
            return 1;
        }
        if (lv < MinLevel)
        {
            return -1;
        }
        return 0;
    }

    private void ShowCurrentAnim(int lv)
    {
        // Only the zone that the map controller currently shows places the shared marker.
        if (zoneIndex != MapController.current.currZone.zoneIndex)
        {
            return;
        }
        GameObject currentAnim = MapController.current.CurrentAnim;
        Vector3 pos = GetPosition(lv);
        pos.x += 0.04f;
        pos.y += 0.06f;
        currentAnim.transform.position = pos;
        currentAnim.gameObject.SetActive(true);
    }

    private void ShowHeadPortrait(int lv, bool move)
    {
        var mapController = MapController.current;
        // While the head still has running actions, the whole call is skipped so a move in
        // progress is not disturbed.
        if (Singleton<MTActionManager>.Instance.NumberOfRunningActionsInTarget(mapController.selfHead) > 0)
        {
            return;
        }

        // Everything is hidden first, so a level outside this zone leaves the head and its click
        // area hidden.
        mapController.CurrentAnim.SetActive(false);
        mapController.selfHead.SetActive(false);
        mapController.balloonFlyView.SetClickAreaVisible(false);
        if (CheckInZone(lv) != 0)
        {
            return;
        }
        mapController.selfHead.transform.position = GetPosition(lv) + Vector3.down * 0.5f;
        mapController.selfHead.SetActive(true);
        mapController.balloonFlyView.SetClickAreaVisible(true);

        if (move)
        {
            // The first level of a zone has no earlier button in this zone to move from, so the
            // head plays a pop instead.
            if (lv == MinLevel)
            {
                mapController.selfHead.transform.localScale = new Vector3(1f, 1f, 1f);
                MTFiniteTimeAction jelly = EffectUtil.CreateJellyPopAction(mapController.selfHead, 0.15f);
                mapController.selfHead.RunActions(jelly);
            }
            else
            {
                float duration = 1.3f;
                // Records the target, jumps the head to the previous level's spot and then moves
                // it back over 1.3 seconds.
                var finalPosition = mapController.selfHead.transform.localPosition;
                mapController.selfHead.transform.position = GetPosition(lv - 1) + Vector3.down * 0.5f;
                mapController.selfHead.RunAction(new MTMoveTo(duration, finalPosition));
            }
        }

        ShowCurrentAnim(lv);
    }

    public virtual void ShowUnlockAnim(int lv)
    {
        MapController mapController = MapController.current;
        Vector3 pos = GetPosition(lv);
        var animGO = AssetUtility.CreateLevelUnlockAnim();
        animGO.transform.SetParent(mapController.animHolder, false);
        animGO.transform.position = pos;
        animGO.transform.localScale = new Vector3(100f, 100f, 100f);
        // The completion handler re-places the current-level marker and destroys the effect. The
        // head move starts at once rather than waiting for it.
        var anim = mapController.PlayAnim(animGO, "animation", false);
        anim.state.Complete += entry =>
        {
            ShowCurrentAnim(lv);
            Destroy(animGO);
        };
        ShowHeadPortrait(lv, true);
        SoundManager.Instance.UnlockLevel();
    }

    public virtual int AutoShowBoxUpdate()
    {
        // The base zone returns -1. Subclasses may override this.
        return -1;
    }

    public virtual void OnZoneEnter()
    {
    }
}
