using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the game's views and images: a prefab is taken by its Resources path from the object
/// pool (or loaded and instantiated), a sprite is loaded once by its path and kept. Missing art is
/// the engine's blank placeholder.
/// </summary>
public static partial class AssetUtility
{
    private const string IMAGE_PATH = "Images/";

    private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

    /// <summary>Prefabs the map scene preloads into the pool, with how many of each.</summary>
    public static readonly Dictionary<string, int> mapPreloadDict = new Dictionary<string, int>
    {
        { "Map/Anims/CurrLevelAnim", 1 },
        { "Map/Anims/LevelUnlockAnim", 1 },
    };

    private static readonly string[] _mapSprites = { "LevelNode", "LevelNodeGray", "LevelNode_Hard", "LevelNodeGray_Hard" };

    /// <summary>A copy of the prefab at path (pooled when one is spare), at the scene root.</summary>
    public static GameObject InstantiatePrefab(string path)
    {
        return ObjectPool.Spawn(path);
    }

    /// <summary>The prefab's copy with its component T (added if the prefab lacks it).</summary>
    private static T Instantiate<T>(string path) where T : Component
    {
        ResourceUtils.Load<T>(path);
        GameObject go = InstantiatePrefab(path);
        if (go == null)
        {
            return null;
        }
        T view = go.GetComponent<T>();
        return view != null ? view : go.AddComponent<T>();
    }

    private static Sprite LoadSprite(string path)
    {
        Sprite sprite;
        if (!_sprites.TryGetValue(path, out sprite) || sprite == null)
        {
            _sprites[path] = sprite = Resources.Load<Sprite>(path);
        }
        return sprite;
    }

    /// <summary>Loads the map's level node images ahead of the map.</summary>
    public static void PreLoadSprite()
    {
        foreach (string name in _mapSprites)
        {
            CreateMapNodeImage(name);
        }
    }

    public static Sprite CreateImage(string name)
    {
        return LoadSprite(IMAGE_PATH + name);
    }

    public static Sprite CreateDiamondImage(int index)
    {
        return LoadSprite(IMAGE_PATH + "Diamonds/diamond" + index);
    }

    public static Sprite CreateEnergyImage()
    {
        return LoadSprite(IMAGE_PATH + "energy");
    }

    public static Sprite CreateGamePropImage(PropsType type)
    {
        return LoadSprite(IMAGE_PATH + "Props/" + type);
    }

    public static Sprite CreateStartPropImage(StartPropType type)
    {
        return LoadSprite(IMAGE_PATH + "StartProps/" + type);
    }

    public static Sprite CreateShopItemImage(string icon)
    {
        return LoadSprite(IMAGE_PATH + "Shop/" + icon);
    }

    public static Sprite CreateMapNodeImage(string name)
    {
        return LoadSprite("Map/Nodes/" + name);
    }

    /// <summary>A tutorial picture; null when there is none by that name.</summary>
    public static Sprite CreateTutorImage(string name)
    {
        return LoadSprite("Tutor/Images/" + name);
    }

    public static Sprite CreateRequireImage(string iconDir)
    {
        return LoadSprite("Requires/" + iconDir);
    }

    public static Sprite CreateDeepLinkFailedImage(DeepLinkRewardType type)
    {
        return LoadSprite(IMAGE_PATH + "DeepLink/failed_" + type);
    }

    public static Sprite GetDeepLinkDiamondSprite()
    {
        return LoadSprite(IMAGE_PATH + "DeepLink/diamond");
    }

    public static Sprite GetWeekRaceDiamondSprite()
    {
        return LoadSprite(IMAGE_PATH + "WeekRace/diamond");
    }

    public static GameObject CreateCurrLevelAnim()
    {
        return InstantiatePrefab("Map/Anims/CurrLevelAnim");
    }

    public static GameObject CreateLevelUnlockAnim()
    {
        return InstantiatePrefab("Map/Anims/LevelUnlockAnim");
    }

    public static GameObject CreateStarStampAnim()
    {
        return InstantiatePrefab("Popup/Anims/StarStamp");
    }

    public static GameObject CreateRequireSlideDownCurve()
    {
        return InstantiatePrefab("CustomAnimCurve/RequireSlideDown");
    }

    public static GameObject CreateSelectAnim()
    {
        return InstantiatePrefab("Level/Grid/SpineSelect");
    }

    public static GameObject CreateComboAnim()
    {
        return InstantiatePrefab("Effects/Spine/combo");
    }

    public static GameObject CreateLevelBgCurtains()
    {
        return InstantiatePrefab("Level/Bgs/curtains");
    }

    public static GameObject CreateFairyEnter()
    {
        return InstantiatePrefab("Effects/Spine/fairy_enter");
    }

    /// <summary>The animation of a used prop: item0 spoon, item1 cross, item2_a colour bomb.</summary>
    public static GameObject CreateUsePropAnim(string name)
    {
        return InstantiatePrefab("Effects/Spine/" + name);
    }
}
