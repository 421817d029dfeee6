// Stand-in for the config version service (GameConfig.CheckUpdate posts to VersionUrl + "version"):
// answers the newest config version found in its folder as <version>.dat, with the address to
// download it from (GET conf/<version>.dat serves the file). A request whose sign header is not
// md5(body + SignKey), as the game signs it, is refused; with no version in the folder it answers 404.
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public class VersionServer : LocalHttpServer
    {
        public const int BadSign = -2;
        static VersionServer _server;
        public static VersionServer Current => _server;
        /// <summary>Serves the versions of <paramref name="folder"/>, checking signs made with <paramref name="signKey"/>.</summary>
        public static string Start(int port, string folder, string signKey)
        {
            Stop();
            _server = new VersionServer { Folder = folder, SignKey = signKey };
            _server.Open(port);
            return _server.Url;
        }
        public static void Stop() { _server?.Close(); _server = null; }

        public string Folder, SignKey;

        protected override byte[] AnswerBytes(string path, NameValueCollection query, string body, string sign) =>
            path.StartsWith("conf/") ? File.ReadAllBytes(Path.Combine(Folder, Path.GetFileName(path))) : base.AnswerBytes(path, query, body, sign);

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            if (!string.Equals(sign, Md5(body + SignKey), System.StringComparison.OrdinalIgnoreCase)) return new JsonObject { ["ret"] = BadSign }.ToJsonString();
            int newest = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.dat")
                .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out int v) ? v : -1).DefaultIfEmpty(-1).Max() : -1;
            if (newest < 0) throw new FileNotFoundException("no config version in " + Folder);
            var components = new JsonArray(new JsonObject { ["url"] = Url + "conf/" + newest + ".dat" });
            return new JsonObject { ["version"] = newest, ["components"] = components.ToJsonString() }.ToJsonString();
        }
    }
}
