// Stand-in for the level robot's upload server (LevelRobot.UploadTestData posts its pass-rate
// results there): keeps what was uploaded, by test name.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace Servers
{
    public class RobotUploadServer : LocalHttpServer
    {
        static RobotUploadServer _server;
        public static RobotUploadServer Current => _server;
        public static string Start(int port) { Stop(); _server = new RobotUploadServer(); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        /// <summary>The uploaded test data, by test name.</summary>
        public readonly Dictionary<string, string> Uploads = new Dictionary<string, string>();

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            string name = query["name"] ?? "";
            Uploads[name] = body;
            return new JsonObject { ["ret"] = 0, ["name"] = name }.ToJsonString();
        }
    }
}
