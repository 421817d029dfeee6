/// <summary>
/// Static, writable bundle identifier and version values for Android and iOS builds, readable
/// without creating an instance.
/// </summary>
public class PlayerSettingsConfig
{
	public static string
		BundleIdentifier_Android = "com.example.matchgame";

	public static string
		BundleVersion_Android = "5.4";

	/// <summary>
	/// Only Android has an integer version code alongside its version string.
	/// </summary>
	public static int
		BundleVersionCode_Android = 52;

	public static string
		BundleIdentifier_iOS = "com.example.matchgame";

	public static string
		BundleVersion_iOS = "4.2";

}
