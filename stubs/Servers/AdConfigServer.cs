// Stand-in for the ad config service (AdManager posts its form to ConfigUrl + "games/api/adConfig"):
// answers the per-slot and global ad config a run sets (Data: "global", and per slot name "open",
// "type", "maxTimes", ...); with none set it answers that there is no config, and the game keeps
// its defaults and asks again.
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace Servers
{
    public class AdConfigServer : LocalHttpServer
    {
        static AdConfigServer _server;
        public static AdConfigServer Current => _server;
        public static string Start(int port) { Stop(); _server = new AdConfigServer(); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        /// <summary>The config answered ("data"); null: none.</summary>
        public JsonObject Data;

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            if (path != "games/api/adConfig" || Data == null) return new JsonObject { ["status"] = 404, ["message"] = "no config" }.ToJsonString();
            return new JsonObject { ["status"] = 200, ["message"] = "success", ["data"] = Data.DeepClone() }.ToJsonString();
        }
    }
}
