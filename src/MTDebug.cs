/// <summary>
/// Three static logging-style methods that take variable argument lists; their bodies hold no
/// statements, so calling them has no effect.
/// </summary>
public class MTDebug {
    public MTDebug() {
    }

    public static void Log(params string[] logs) {
        // 避免宏定义冲突问题放到此类中
    }

    public static void LogFormat(params object[] logs) {
        // 避免宏定义冲突问题放到此类中 
    }

    public static void LogError(params object[] logs) {
        // 避免宏定义冲突问题放到此类中
    }
}
