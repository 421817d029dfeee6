// Stand-in for the game's assets server (AssetBundleManager reads the bundle index and the bundles
// from GameConfig.ServerAssetsUrl): serves the files of a folder by their path below it, as a
// static file server does; a file that is not there answers 404.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace Servers
{
    public class AssetServer : LocalHttpServer
    {
        static AssetServer _server;
        public static AssetServer Current => _server;
        /// <summary>Serves <paramref name="folder"/>; returns the URL to put in ServerSettings.AssetsUrl.</summary>
        public static string Start(int port, string folder) { Stop(); _server = new AssetServer(folder); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        readonly string _folder;
        AssetServer(string folder) { _folder = Path.GetFullPath(folder); }

        /// <summary>Every path asked for, in order.</summary>
        public readonly List<string> Asked = new List<string>();

        protected override string Answer(string path, NameValueCollection query, string body, string sign) => null;

        protected override byte[] AnswerBytes(string path, NameValueCollection query, string body, string sign)
        {
            Asked.Add(path);
            string file = Path.GetFullPath(Path.Combine(_folder, path));
            if (!file.StartsWith(_folder + Path.DirectorySeparatorChar) || !File.Exists(file)) throw new FileNotFoundException("no " + path);
            return File.ReadAllBytes(file);
        }
    }
}
