// Stand-in for the cheat-authorisation server (MTCheat asks it whether a device may use the debug
// tools): it always refuses. There is no key and no bypass.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace Servers
{
    public class CheatAuthServer : LocalHttpServer
    {
        static CheatAuthServer _server;
        public static CheatAuthServer Current => _server;
        public static string Start(int port) { Stop(); _server = new CheatAuthServer(); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        /// <summary>Every user id that asked, in order.</summary>
        public readonly List<string> Asked = new List<string>();

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            Asked.Add(query["userId"] ?? "");
            return new JsonObject { ["authorized"] = false }.ToJsonString();
        }
    }
}
