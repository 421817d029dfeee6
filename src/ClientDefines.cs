/// <summary>
/// Declares two single-method interfaces and client-side state enums; only EngineState sets
/// explicit values, with Destroyed at -1 below Created at 0.
/// </summary>
public interface IEscape
{
	bool CanEscape();
}

public interface IRemove
{
	void Remove();
}

public enum EngineState
{
	Destroyed = -1,
	Created = 0,
	Initialized = 1,
	RoundRunning = 2,
	RoundEnded = 3,
}

public enum DeepLinkRewardType
{
	None,
	Valid,
	HasGot,
	OutNumber,
	OverTime,
	FailedConnentNet,
}

public enum DownloadBoxType
{
	Begin,
	Downloading,
	Fail,
}

public enum DownloadMapType
{
	Other,
	New,
}

internal enum FitterPattern
{
	Default,
	Full,
	Width,
	Height,
	Min,
	Max,
}
