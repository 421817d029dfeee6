// The server stand-ins the start needs (stubs/Servers), each on a free port of 127.0.0.1, with the
// matching ServerSettings field pointed at it.
using System.IO;
using System.Net;
using System.Net.Sockets;
using Servers;

namespace Example
{
    public static class LocalServers
    {
        /// <summary>Starts the game, purchase-check, cheat-authorisation, robot-upload, level, ad-config,
        /// tracking and config-version stand-ins; the version service serves <paramref name="versions"/>, which starts
        /// with the packed config as the game's own config version.</summary>
        public static void Start(string versions)
        {
            ServerSettings.GameServerUrl = GameServer.Start(FreePort());
            ServerSettings.PurchaseCheckUrl = PurchaseCheckServer.Start(FreePort());
            ServerSettings.CheatAuthUrl = CheatAuthServer.Start(FreePort());
            ServerSettings.RobotUrl = RobotUploadServer.Start(FreePort());
            ServerSettings.LevelServerUrl = LevelServer.Start(FreePort());
            ServerSettings.ConfigUrl = AdConfigServer.Start(FreePort());
            ServerSettings.TrackUrl = TrackServer.Start(FreePort());
            string current = Path.Combine(versions, GameConfig.CONF_VERSIONS[0] + ".dat");
            if (!File.Exists(current))
            {
                Directory.CreateDirectory(versions);
                File.Copy(Path.Combine(UnityEngine.EngineHost.StreamingAssetsPath, "config0.dat"), current);
            }
            ServerSettings.VersionUrl = VersionServer.Start(FreePort(), versions, GameConfig.APP_VERSION_KEY);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
