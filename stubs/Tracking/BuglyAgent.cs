// Stand-in for the Bugly crash-reporting SDK: accepts its calls and drops them.
public static class BuglyAgent
{
    public static void ConfigDebugMode(bool enable) { }
    public static void InitWithAppId(string appId) { }
    public static void EnableExceptionHandler() { }
}
