/*
 * Keeps the skins the player owns and the balloon and house skins picked for the map, and turns
 * them into JSON and back. Only the current user's model marks user data dirty when changed.
 * Changing a picked skin also raises OnBalloonSkinChange. The owned lists start empty and only get
 * DefaultSkin from Reset.
 */
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// The map balloon's and house's skins: the ones owned and the ones shown. Owning a second skin
/// asks the map to show the skin change guide once.
/// </summary>
public class BalloonModel
{
    public const string DefaultSkin = "1";

    /// <summary>
    /// Set only for the current user's model, which is the only case where MarkDirty saves
    /// anything.
    /// </summary>
    private bool _currUser;
    private string _balloonId = DefaultSkin;
    private string _houseId = DefaultSkin;
    private bool _hasShowSkinGuide;
    private List<string> _balloons = new List<string>();
    private List<string> _houses = new List<string>();

    /// <summary>Set when a new skin arrives; the map clears it when it shows the guide.</summary>
    public bool needShowSkinChangeGudie;

    public BalloonModel(bool currUser)
    {
        _currUser = currUser;
    }

    private void MarkDirty()
    {
        if (_currUser) Singleton<GameManager>.Instance.MarkUserDataIsDirty();
    }

    public string BalloonId
    {
        get { return _balloonId; }
        // The setter marks data dirty and then raises OnBalloonSkinChange, even if the same id is
        // set again.
        set { _balloonId = value; MarkDirty(); EventManager.ExecuteEvent(TTEvent.OnBalloonSkinChange.ToString()); }
    }

    public string HouseId
    {
        get { return _houseId; }
        set { _houseId = value; MarkDirty(); EventManager.ExecuteEvent(TTEvent.OnBalloonSkinChange.ToString()); }
    }

    public List<string> Balloons { get { return _balloons; } }
    public List<string> Houses { get { return _houses; } }

    public bool HasShowSkinGuide
    {
        get { return _hasShowSkinGuide; }
        set { _hasShowSkinGuide = value; MarkDirty(); }
    }

    public void AddBalloon(int skin)
    {
        Add(_balloons, skin.ToString());
    }

    public void AddHouse(int skin)
    {
        Add(_houses, skin.ToString());
    }

    /// <summary>
    /// A skin that is already owned returns early, so it neither sets the guide flag nor marks data
    /// dirty. For example, AddBalloon(2) on ["1"] gives ["1","2"] and sets the flag unless the
    /// guide was shown; a second AddBalloon(2) does nothing.
    /// </summary>
    private void Add(List<string> skins, string skin)
    {
        if (skins.Contains(skin)) return;
        skins.Add(skin);
        if (!_hasShowSkinGuide) needShowSkinChangeGudie = true;
        MarkDirty();
    }

    /// <summary>
    /// Writes the fields directly, so it neither marks data dirty nor raises the skin change event.
    /// </summary>
    public void Reset()
    {
        _balloonId = DefaultSkin;
        _houseId = DefaultSkin;
        _hasShowSkinGuide = false;
        needShowSkinChangeGudie = false;
        _balloons.Clear();
        _balloons.Add(DefaultSkin);
        _houses.Clear();
        _houses.Add(DefaultSkin);
    }

    /// <summary>
    /// Writes the same keys that DeserializeFromJson reads, with each skin list as a JSON list of
    /// strings.
    /// </summary>
    public MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Add("balloonId", _balloonId);
        json.Add("houseId", _houseId);
        json.Add("hasShowSkinGuide", _hasShowSkinGuide);
        json.Add("balloons", ToList(_balloons));
        json.Add("houses", ToList(_houses));
        return json;
    }

    private static MTJSONObject ToList(List<string> skins)
    {
        MTJSONObject list = MTJSONObject.CreateList();
        for (int i = 0; i < skins.Count; i++) list.Add(skins[i]);
        return list;
    }

    /// <summary>Skins owned are merged, so a sync never takes one away.</summary>
    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        if (!json.isDict) return;
        // A missing key keeps the current value, because the current value is passed as the
        // default.
        _balloonId = json.GetString("balloonId", _balloonId);
        _houseId = json.GetString("houseId", _houseId);
        _hasShowSkinGuide = json.GetBool("hasShowSkinGuide", _hasShowSkinGuide);
        Merge(json.Get("balloons"), _balloons);
        Merge(json.Get("houses"), _houses);
    }

    /// <summary>
    /// Skips a missing or non-list value and adds only ids not yet owned. These direct writes do
    /// not mark data dirty or show the guide.
    /// </summary>
    private static void Merge(MTJSONObject list, List<string> skins)
    {
        if (list == null || !list.isList) return;
        for (int i = 0; i < list.list.Count; i++)
        {
            if (!skins.Contains(list.list[i].s)) skins.Add(list.list[i].s);
        }
    }
}
