using QuabeRex;

/// <summary>
/// Starts the background download of the map's asset bundles that are not here yet.
/// </summary>
public static class AssetBundleDownloader
{
    public static void Init()
    {
        Singleton<GameManager>.Instance.UpdateABResouceAssetsOrder();
        Singleton<GameManager>.Instance.UpdateMapResouceAssetsDownloader();
    }
}
