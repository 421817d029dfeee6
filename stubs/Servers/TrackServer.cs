// Stand-in for the game's tracking server (MTTracker posts its event batches to ServerSettings.TrackUrl):
// keeps the names of the events it received, in order.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace Servers
{
    public class TrackServer : LocalHttpServer
    {
        static TrackServer _server;
        public static TrackServer Current => _server;
        public static string Start(int port) { Stop(); _server = new TrackServer(); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        /// <summary>The names of the events received, in order.</summary>
        public readonly List<string> Events = new List<string>();

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            foreach (var e in JsonNode.Parse(body)["events"].AsArray()) Events.Add((string)e["name"]);
            return "{}";
        }
    }
}
