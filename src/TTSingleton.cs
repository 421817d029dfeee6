/// <summary>
/// Lazily creates one shared T on first Instance access, one per type argument.
/// </summary>
public class TTSingleton<T> where T : new()
{
	private static T _instance;
	
	public static T Instance
	{
		get
		{
			if (_instance == null) 
				_instance = new T();
			return _instance;
		}
	}
}
