/// <summary>
/// Addresses of the servers the game talks to, one setting each. The example and the tests point
/// them at the local server stand-ins (http://127.0.0.1:port/).
/// </summary>
public static class ServerSettings
{
    public static string GameServerUrl = "http://127.0.0.1:8801/";
    public static string PurchaseCheckUrl = "http://127.0.0.1:8802/";
    public static string CheatAuthUrl = "http://127.0.0.1:8803/";
    public static string RobotUrl = "http://127.0.0.1:8804/";
    public static string TrackUrl = "http://127.0.0.1:8805/";
    public static string ConfigUrl = "http://127.0.0.1:8806/";
    public static string VersionUrl = "http://127.0.0.1:8807/";
    public static string AssetsUrl = "http://127.0.0.1:8808/";
    public static string LevelServerUrl = "http://127.0.0.1:8809/";
}
