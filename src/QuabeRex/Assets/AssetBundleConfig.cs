using System.Collections.Generic;

namespace QuabeRex
{
    /// <summary>The bundle index the assets server gives (AssetBundleManager.Init reads it): the bundles the game may download.</summary>
    public class AssetBundleConfig
    {
        private static AssetBundleConfig _current;

        public static AssetBundleConfig Current
        {
            get { return _current ?? (_current = new AssetBundleConfig()); }
            set { _current = value; }
        }

        public List<AssetBundleItem> items = new List<AssetBundleItem>();
    }

    public class AssetBundleItem
    {
        public string name;
        /// <summary>The bundle file's length in bytes: a stored file of another length is out of date.</summary>
        public long size;
        /// <summary>The bundles this one needs.</summary>
        public List<string> dependencies = new List<string>();
    }

    public static class AssetManager
    {
        /// <summary>The URL WWW reads a file by: a local path gets file://.</summary>
        public static string GetFileURL(string path)
        {
            return path.Contains("://") ? path : "file://" + path;
        }

        /// <summary>A small texture of one colour.</summary>
        public static UnityEngine.Texture2D GetSmallTexture(UnityEngine.Color color)
        {
            var texture = new UnityEngine.Texture2D(2, 2);
            texture.SetPixels(new[] { color, color, color, color });
            texture.Apply(false, false);
            return texture;
        }
    }
}
