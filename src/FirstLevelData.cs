/// <summary>
/// Declares level enums for image type, launch source, mode, result, log result and game result;
/// most set explicit values, which keep each member's integer fixed if members are reordered.
/// </summary>
public enum LevelImageType
{
	Default,
	Collection,
	Music,
	JamJar,
	Walk,
}

public enum LevelLaunchSource
{
	None = 0,
	Normal = 1,
	Instance = 2,
	Weeks = 3,
	Monopoly = 4,
	Circus = 5,
	Halloween = 6,
	FiveLevelsZone = 7,
	Christmas = 8,
    EightLevelsZone = 9,
}

public enum LevelModeType
{
	CollectItems = 0,
	ExitMusicNote = 1,
	FindCollections = 2,
	SprawlJam = 3,
	ReachLollipop = 4,
	Weeks = 5,
	Rabbit = 6,
}

public enum LevelResult
{
	None = 0,
	Win = 1,
	Failed = 2,
}

public enum LevelLogResult
{
	Failed = 0,
	Succ = 1,
	QuiteLevel = 2,
	QuiteApp = 3,
}

public enum GameResult
{
	Pass = 0,
	Fail = 1,
	Quit = 2,
}
