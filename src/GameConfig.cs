/*
 * Holds the game's fixed tuning values and loads its data sheets from a packed config file. The
 * confVersion getter picks either the newest downloaded .dat under persistent data or the bundled
 * config<groupID>.dat, and records the chosen path in _confFilePath. DoLoad then reads that file,
 * unpacks the named sheets into _confJSONs and raises LoadComplete. After that, GetConfig serves
 * sheets from that cache or from the kept raw bytes. UpdateFromServer asks the version service for
 * a newer package, checks it with ValidateConfigPackage and saves it for a later load, while level
 * data enters through ParseLevels and zone and level limits are found by probing map prefabs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using QuabeRex;
using QuabeRex.Utils;

public class GameConfig : Singleton<GameConfig>
{
	public  const string APP_VERSION				= "5.4";
	public  const string APP_NAME					= "Tasty Treats";
	// 配置文件版本
	public  static readonly int[] CONF_VERSIONS		= { 10220 };
	public  const string BUILD_TAG					= "[develop]180202a_nodebug";
	public	const string APP_VERSION_ID				= "1012";
	public  const string APP_VERSION_KEY			= "YOUR_APP_VERSION_KEY";
	public  const string APP_VERSION_NAME			= "gummy wonders";

	public  const string AB_DEFAULT_POLICY			= "d";
	public  const string AB_SMALL_POLICY			= "s";
	public	static string[]	AB_SMALL_NECESSARY_NAMES = new string[0];
	
	/// <summary>
	/// Both service URLs append a path to ServerSettings.VersionUrl; UpdateFromServer chooses the
	/// beta one only when the game is in cheat mode and useCheatServer is set.
	/// </summary>
	public  static string VERSION_SERVICE			{ get { return ServerSettings.VersionUrl + "version"; } }
	public  static string VERSION_SERVICE_CHEAT		{ get { return ServerSettings.VersionUrl + "version-beta"; } }

	public	const int WINDOW_BG_PER_LEVEL			= 15;
	public	const int WINDOW_BG_COUNT				= 8;

	public  const int FLYMOB_ROUND_MAX_FILL_NUM		= 2;
	public	const int HONEYJAR_HONEY_COUNT			= 9;

#region GameConfig_animationTime_define
	public	const float COMPLEX_BORN_TIME			= 0.3f;
	public	const float HONEYJAR_EXPLODE_SPEED		= 8f;
	public	const float STRIPED_EXPLODE_SPEED		= 19f;
	public	const float STRIPED_EXPLODE_TIME		= 0.4f;
	public	const float SQUARE_STRIP_EXPLODE_DELAY	= 0.2f;
	public	const float COLOR_COLOR_EXPLODE_DELAY	= 1.1f;
	public	const float COLOR_COLOR_EXPLODE_DELAY_MAGIC_MIRROR = 0.3f;
	public	const float COLOR_COLOR_EXPLODE_SPEED	= 12f;
	public	const float COLOR_COLOR_EXPLODE_TIME	= 1.2f;
	public	const float SQUARE_2ND_EXPLODE_DELAY	= 0.3f;
#endregion

#region ConfigLoad
	public	const string CONF_CRY_KEY				= "YOUR_CONF_CRY_KEY";
#endregion

#region Board Components
	/// <summary>
	/// Not const, so it can be changed at run time; it starts at the value of MOVE_ACCELERATION,
	/// 20.
	/// </summary>
	public	static float DIR_INTERVAL				= MOVE_ACCELERATION;
	public	static float TIME_CHANGE				= 30f;
	public	static float HINT_INTERVAL				= 5f;
	public	const float PARTICLE_ZOREDER			= -10f;
	public	const int DEFAULT_MAX_VISIBLE_ROWS		= 9;
	public	const int DEFAULT_MAX_VISIBLE_COLS		= 9;

	public	const float SWAP_TIME					= 0.167f;
	public	const float SWAP_SCALE					= 1.3f;
	public	const float COMPLEX_GATHER_TIME			= 0.1f;
	public	const float ELIMINATE_TIME				= 0.234f;
	public	const float GIFT_ELIMINATE_TIME			= 0.0f;
	public	const float COMPLEX_COMBIN_TIME			= 0.333f;
	public	const float COLOR_PROP_DELAY_TIME		= 1.55f;
	public	const float COMPLEX_SQUAREMATCH_TIME	= 0.18f;
	public	const float SQUARE_EXPLODE_RECV_DELAY	= 0.5f;
	public	const float FLYMOB_RECV_DELAY			= 0.35f;
	public	const float FIREWORK_RECV_DELAY			= 1.25f;
	public  const float GIFT_GATHER_TIME			= 0.15f;

	public	const float SQUARE_STRIP_DELAY			= 0.2f;
	public	const float SPRAWL_JAM_INTERVAL			= 0.1f;
	public	const float STRIPED_EXPLODE_INTERVAL	= 0.05f;
	/// <summary>
	/// Each of these three evaluates to about 0.0167.
	/// </summary>
	public	const float SQUARE_EXPLODE_TIME			= 1f / 60f;
	public	const float SQUARE_STRIP_EXPLODE_TIME	= 1f / 60f;
	public	const float BIG_SQUARE_EXPLODE_TIME		= 1f / 60f;
	public	const float COLOR_WITH_COLOR_INTERVAL	= 0.03f;

	public	const float COLOR_TRIGGER_INTERVAL		= 0.2f;
	public	const float JAMMING_TIME_MAX_TRIGGER_INTERVAL	= 0.7f;
	public	const float JAMMING_TIME_MIN_TRIGGER_INTERVAL	= 0.1f;
	public	const float COLOR_TRAIL_FLY_TIME		= 0.2f;
	public	const float COLOR_EXPLODE_TIME			= 0.2f;
	public	const float COLOR_DELAY_TIME			= 0.6f;
	public	const float JAMMING_TIME_DURATION		= 2.1f;

	public	const float DYE_TRIGGER_INTERVAL		= 0.05f;
	public	const float DYE_BUBBLE_SPLASH_TIME		= 0.5f;
	public	const float DYE_EXPLODE_TIME			= 0.20f;
	public	const float DYE_DELAY_TIME				= 0.10f;

	public	const float FORM_BOMB_TIME				= 0.167f;

	public	const float MOVE_SPEED					= 2.5f;
	public	const float MOVE_SPEED_MAX				= 12.0f;
	public	const float MOVE_ACCELERATION			= 20.0f;
	public	const float MOVE_ACCELERATION_OUT_OF_VIEW = 8.0f;
	public	const float ANIM_MOVE_TIME				= 0.167f;
	public	const float BUBBLE_MOVE_SPEED			= 4f;
	public	const float ANIM_BUBBLE_MOVE_TIME		= 0.467f;
	public	const float CONVEYOR_MOVE_SPEED			= 6f;
	/// <summary>
	/// Evaluates to about 0.083.
	/// </summary>
	public	const float MOVE_END_CHECK_DELAY		= 1f / 12;

	public	const float ITEM_FLY_TO_TARGET			= 0.8f;

	public	const float PROP_SPOON_TIME				= 1.3f;
	public	const float PROP_CROSS_TIME				= 0.8f;
	public	const float PROP_COLOR_TIME				= 0.4f;
	public	const float PROP_ADD_5_MOVES			= 0.1f;
	public	const float PROP_WEEKS_TIME				= 1f;

	/// <summary>
	/// Static rather than const, so these match switches can be flipped at run time; both start
	/// off.
	/// </summary>
	public	static bool MATCH_FOURSQUARE			= false;
	public	static bool MATCH_DYE_BOMB				= false;

	public	const bool MATCH_TRIGGER_SIDEELIM		= true;
	public	const bool EXPLOSION_TRIGGER_SIDEELIM	= true;
	public	const bool DESTRUCT_TRIGGER_SIDEELIM	= false;
	public	const bool SPOON_TRIGGER_SIDEELIM		= true;

	public	const bool CRUSH_WHEN_ELIMINATED		= true;
	public	const bool CRUSH_WHEN_SIDEELIMED		= false;

	public	const bool DEBUG_MOVE_INFO				= false;

	public	const float BOMB_SQUARE_SECOND_DELAY	= 0.3f;
#endregion

#region Map Components
	public	const int OpenedMapZone					= 2;
#endregion

#region Func
	public	const bool FUNC_ACHIEVEMENT				= false;
#endregion

	public	const bool ShowDebugConsole				= true;

#region Server Assets url
	public	static bool useCheatServer              = false;
	/// <summary>
	/// Built as AssetsUrl, then APP_VERSION_ID, then a test or production folder, then the platform
	/// folder, e.g. AssetsUrl + "1012/production/Android/" when useCheatServer is false.
	/// </summary>
	public	static string ServerAssetsUrl {
		get {
			string url = ServerSettings.AssetsUrl + APP_VERSION_ID;
			url += useCheatServer ? "/test/" : "/production/";
			url += platform + "/";
			return url;
		}
	}

	/// <summary>
	/// Returns "Android"; the initial "null" is overwritten before it is read.
	/// </summary>
	public	static string platform {
		get {
			string dir = "null";
			dir = "Android";
			return dir;
		}
	}

	/// <summary>
	/// Every type not listed has 1 HP; Cloud gives 3 and IceLayer 2.
	/// </summary>
	public	static int GetMaxHP(AdditionType type) {
		int result = 1;
		switch (type) {
		case AdditionType.Cloud:		result = 3;	break;
		case AdditionType.IceLayer:		result = 2;	break;
		}
		return result;
	}

	/// <summary>
	/// Cases sharing a result fall through, so Maize and FlyMob both get 2, and Waffle,
	/// WeeksCollection and DiamondBox all get 5; unlisted types get 1.
	/// </summary>
	public	static int GetMaxHP(ElementType type) {
		int result = 1;
		switch (type) {
		case ElementType.Maize:				
		case ElementType.FlyMob:			result = 2;	break;
		case ElementType.JamJar:			
		case ElementType.PopcornBucket:		
		case ElementType.BubbleNozzle:		
		case ElementType.FireWork:			result = 3;	break;
		case ElementType.Button:			result = 4; break;
		case ElementType.Waffle: 
		case ElementType.WeeksCollection:
		case ElementType.DiamondBox:		result = 5;	break;	// 松饼
		case ElementType.RewardObstacle:	result = 20; break;		// 奖池给的障碍用
		}
		return result;
	}

	/// <summary>
	/// Only Box (4) and Cream (5) differ from the default of 1.
	/// </summary>
	public	static int GetMaxHP(ObstacleType type) {
		int result = 1;
		switch (type) {
		case ObstacleType.Box:			result = 4;		break;
		case ObstacleType.Cream:		result = 5;		break;
		}
		return result;
	}

	/// <summary>
	/// Types not listed spawn nothing (0); HoneyJar takes its count from HONEYJAR_HONEY_COUNT, 9.
	/// </summary>
	public	static int GetSpawnNumber(ElementType type) {
		int result = 0;
		switch (type) {
		case ElementType.HoneyJar:			result = HONEYJAR_HONEY_COUNT;	break;
		case ElementType.PopcornBucket:		result = 3;		break;
		case ElementType.BubbleNozzle:		result = 3;		break;
		case ElementType.JamJar:			result = 1;		break;
		}
		return result;
	}
#endregion

	public event OnLoadComplete LoadComplete;
	public delegate void OnLoadComplete();

	private static string _newConfRootPath;

	/// <summary>
	/// Built once as &lt;persistentDataPath&gt;/Config; downloaded packages are written to and
	/// scanned from there.
	/// </summary>
	private static string newConfRootPath {
		get
		{
			if (string.IsNullOrEmpty(_newConfRootPath))
			{
				_newConfRootPath = Path.Combine(Application.persistentDataPath, "Config");
			}
			return _newConfRootPath;
		}
	}

	private GameConfig()
	{
	}

#region  Level config管理
	private Dictionary<int, LevelConfig> _levelsMap;
	private List<int> _levelIdList;
	
	public List<int> levelIdList { get { return _levelIdList; } }

	/// <summary>
	/// -1 marks "not computed". Both getters call InitMaxZoneLevel on first use, and if Zone1
	/// cannot be loaded, _maxLevel stays -1, so the probe repeats on each read.
	/// </summary>
	private int _maxLevel = -1;
	public int maxLevel
	{
		get 
		{
			if (_maxLevel == -1)
			{
				InitMaxZoneLevel();
			}
			return _maxLevel;
		}
	}

	private int _maxZone = -1;
	public int maxZone
	{
		get
		{
			if (_maxZone == -1)
			{
				InitMaxZoneLevel();
			}

			return _maxZone;
		}
	}

	/// <summary>
	/// Loads Map/Zone1, Map/Zone2 and so on, parsing the name of each prefab's first child as a
	/// level number; int.Parse throws if that name is not an integer. The loop stops at the first
	/// missing zone, stepping _maxZone back to the last one found, or as soon as a level reaches
	/// CommonConfig.maxOpenLevel, which clamps it. Example: children named 15 and 30 with
	/// maxOpenLevel 25 give _maxZone 2 and _maxLevel 25.
	/// </summary>
	private void InitMaxZoneLevel()
	{
		_maxZone = 0;
		while (true)
		{
			_maxZone++;
			GameObject obj = ResourceUtils.Load<GameObject>("Map/Zone" + _maxZone);
			if (obj != null)
			{
				Transform tf = obj.transform.GetChild(0);
				_maxLevel = int.Parse(tf.name);
				if (_maxLevel >= CommonConfig.maxOpenLevel)
				{
					_maxLevel = CommonConfig.maxOpenLevel;
					break;
				}
			} else {
				_maxZone--;
				break;
			}
		}
	}
#endregion

#region 根据version读对应group
#region 配置文件管理
	private int _groupID = -1;
	/// <summary>
	/// Chooses which entry of CONF_VERSIONS and which bundled config file this device uses, and is
	/// cached after the first read.
	/// </summary>
	public int groupID
	{
		get
		{
			if (_groupID != -1)
			{
				return _groupID;
			}

			int CONF_LEN = CONF_VERSIONS.Length;
			// 使用本地存下来的groupid
			_groupID = GameManager.Instance.ReadLocalGroupId();
			// A stored id outside 0..CONF_LEN-1 is replaced. With no tracking id the group is 0.
			// Otherwise the first 16 characters of the id's MD5 string are parsed as hex into an
			// unsigned 64-bit number taken modulo the number of versions, so a given id always
			// maps to the same group. With one version, as now, both paths give 0.
			if (_groupID < 0 || _groupID >= CONF_LEN)
			{
				string id = Tracker.Instance.TrackId.id;

				if (string.IsNullOrEmpty(id))
				{
					_groupID = 0;
				}
				else
				{
					_groupID = (int)(Convert.ToUInt64(MTSecurity.Md5Sum(id).Substring(0, 16), 16) % (UInt64)CONF_LEN);
				}
			}

			return _groupID;
		}
	}

	private int _confVersion = -1;
	/// <summary>
	/// Computed once (cached once not -1) and, as a side effect, sets _confFilePath, which DoLoad
	/// relies on.
	/// </summary>
	public int confVersion
	{
		get
		{
			if (_confVersion == -1)
			{
				_confVersion = CONF_VERSIONS[groupID];

				int newVersion = -1;
				string newFile = null;

				// Downloaded packages are only considered when ReadLocalGroupId returns -1. The
				// scan keeps the .dat with the highest numeric name and deletes every other one,
				// including names that do not parse, such as a leftover temp.dat; e.g. 10219.dat
				// and 10300.dat leave only 10300.dat, with newVersion 10300.
				if (GameManager.Instance.ReadLocalGroupId() == -1)
				{
					String[] fileNames = null;
					if (Directory.Exists(newConfRootPath))
					{
						fileNames = Directory.GetFiles(newConfRootPath, "*.dat");
					}
					if (fileNames != null && fileNames.Length > 0)
					{
						int ver = -1;
						for (int i = 0, n = fileNames.Length; i < n; i++)
						{
							string fileName = new FileInfo(fileNames[i]).Name;
							fileName = fileName.Substring(0, fileName.Length - 4);

							if (int.TryParse(fileName, out ver) && ver > newVersion)
							{
								if (newFile != null)
								{
									File.Delete(newFile);
								}
								newVersion = ver;
								newFile = fileNames[i];
							}
							else
							{
								File.Delete(fileNames[i]);
							}
						}
					}
				}

				// Outside the editor, a downloaded version different from the built-in one is used
				// when it is newer or is listed in CONF_VERSIONS: 10300 against 10220 is taken,
				// while 10100 (older and unlisted) falls through and its file is deleted.
				if (!Application.isEditor && newVersion != _confVersion)
				{
					if (newVersion > _confVersion || Array.IndexOf(CONF_VERSIONS, newVersion) != -1)
					{
						_confVersion = newVersion;
						_confFilePath = newFile;
						return _confVersion;
					}
				}

				// Reached in the editor, with no downloaded file, or when the downloaded one was
				// not accepted; any such file is removed and the bundled config<groupID>.dat in
				// streaming assets is used.
				if (newFile != null)
				{
					File.Delete(newFile);
				}
				_confFilePath = Path.Combine(Application.streamingAssetsPath, "config" + groupID + ".dat");
			}
			return _confVersion;
		}
	}

	private bool _isLoaded;
	private bool _isUpdated;
	private string _confFilePath;
	private byte[] _confRawData;
	/// <summary>
	/// Maps each required sheet name to its parsed JSON; DoLoad fills each value it finds, and
	/// GetConfig takes entries out as it hands them over.
	/// </summary>
	private static Dictionary<string, MTJSONObject> _confJSONs = new Dictionary<string, MTJSONObject>() {
		{ "levels",						null },
		{ "maps",						null },
		{ "CommonConf",					null },
		{ "PropConf",					null },
		{ "StartPropConf",				null },
		{ "ElimConf",					null },
		{ "DiamondPay",					null },
		{ "IAP",						null },
		{ "langConf",					null },
		{ "PropPay",					null },
		{ "tutoConf",					null },
		{ "tutoinswitchscenconf",		null },
		{ "DailyBonus",					null },
	};
	// The sheets a config package must hold (GetConfig empties _confJSONs as it reads them).
	private static readonly string[] _confNames = new List<string>(_confJSONs.Keys).ToArray();

#region 使用MTJSON的方式访问配置
	/// <summary>
	/// A cached non-null entry is returned at once, and removed unless cache is true; a null entry
	/// is removed and the sheet is reparsed. Otherwise the sheet is found by scanning _confRawData,
	/// so this must run after DoLoad has stored the raw bytes. With cache true the result is added
	/// back, and Add cannot collide because every path reaching it has removed the key or never had
	/// it.
	/// </summary>
	public MTJSONObject GetConfig(string name, bool cache = false)
	{
		MTJSONObject result = null;
		if (_confJSONs.TryGetValue(name, out result))
		{
			if (result == null || !cache)
			{
				_confJSONs.Remove(name);
			}
			if (result != null)
			{
				return result;
			}
		}

		MemoryStream ms = new MemoryStream(_confRawData);
		LZF lzf = new LZF();

		int nameLength;
		int confLength;
		// A length byte is at most 255, so 256 bytes always hold a name.
		byte[] nameBytes = new byte[0x100];
		byte[] lengthBytes = new byte[sizeof(Int32)];

		// Package layout, repeated: a one-byte name length, the UTF-8 name, a four-byte
		// little-endian length, then that many LZF-compressed bytes of JSON text. A zero length
		// byte, or the end of the stream (ReadByte gives -1), ends the scan.
		while ((nameLength = ms.ReadByte()) > 0)
		{
			ms.Read(nameBytes, 0, nameLength);
			string confName = FileUtil.utf8NoBOM.GetString(nameBytes, 0, nameLength);

			ms.Read(lengthBytes, 0, lengthBytes.Length);
			// Lengths are stored little-endian, so big-endian hosts reverse the bytes before
			// converting.
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(lengthBytes);
			}
			confLength = BitConverter.ToInt32(lengthBytes, 0);

			if (confName == name)
			{
				// 因为需要缓存，不能用公共缓冲区
				byte[] confBytes = new byte[confLength];
				ms.Read(confBytes, 0, confLength);
				result = MTJSON.Deserialize(FileUtil.utf8NoBOM.GetString(lzf.DecompressBytes(confBytes, confLength)), true);
				break;
			}
			else
			{
				// Skips the compressed body of a sheet that is not wanted.
				ms.Seek(confLength, SeekOrigin.Current);
			}
		}
		ms.Dispose();

		if (result != null)
		{
			if (cache)
			{
				_confJSONs.Add(name, result);
			}
		}
		else
		{
			// A missing sheet yields null and a warning rather than an exception.
			UnityEngine.Debug.LogWarningFormat("Get config({0}) failed!", name);
		}

		return result;
	}
#endregion

	/// <summary>
	/// The flag is set before the coroutine starts and is not cleared anywhere, so only the first
	/// call loads.
	/// </summary>
	public void Load()
	{
		if (!_isLoaded)
		{
			_isLoaded = true;
			StartCoroutine(DoLoad());
		}
	}

	private IEnumerator DoLoad()
	{
		// Reading confVersion sets _confFilePath as a side effect when it has not been computed
		// yet.
		if (_confFilePath == null)
		{
			// 这里是为了读取新的配置
			_confVersion = confVersion;
		}

		// 再读取原有的配置包，然后再更新
		string confFileURL = AssetManager.GetFileURL(_confFilePath);
		WWW www = new WWW(confFileURL);
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			_confRawData = www.bytes;
			MemoryStream ms = new MemoryStream(_confRawData);
			LZF lzf = new LZF();

			int confCount = _confJSONs.Count;
			int confIndex = 0;
			int nameLength;
			int confLength;
			byte[] nameBytes = new byte[0x100];
			byte[] lengthBytes = new byte[sizeof(Int32)];
			// Shared body buffer, grown to the largest sheet seen; reuse works here because each
			// body is decoded to a string before the next read.
			byte[] confBytes = new byte[0x1000];

			while ((nameLength = ms.ReadByte()) > 0)
			{
				ms.Read(nameBytes, 0, nameLength);
				name = FileUtil.utf8NoBOM.GetString(nameBytes, 0, nameLength);

				ms.Read(lengthBytes, 0, lengthBytes.Length);
				if (!BitConverter.IsLittleEndian)
				{
					Array.Reverse(lengthBytes);
				}
				confLength = BitConverter.ToInt32(lengthBytes, 0);

				// Same record layout as in GetConfig; unknown sheets are skipped, and the scan
				// stops once all confCount expected sheets have been parsed.
				if (_confJSONs.ContainsKey(name))
				{
					if (confBytes.Length < confLength)
					{
						confBytes = new byte[confLength];
					}
					ms.Read(confBytes, 0, confLength);
					_confJSONs[name] = MTJSON.Deserialize(FileUtil.utf8NoBOM.GetString(lzf.DecompressBytes(confBytes, confLength)), true);
					confIndex++;
					if (confIndex == confCount)
					{
						break;
					}
				}
				else
				{
					ms.Seek(confLength, SeekOrigin.Current);
				}
			}
			ms.Dispose();

			// A short count only logs a warning: LoadComplete is still raised and missing sheets
			// stay null, so a later GetConfig for one of them rescans the raw bytes and warns
			// again.
			if (confIndex != confCount)
			{
				Debug.LogWarningFormat("Invalid config file!\n{0}", confFileURL);
			}

			if(LoadComplete != null)
			{
				LoadComplete();
			}
		}
		else
		{
			// The exception ends the coroutine, so LoadComplete is not raised, and because
			// _isLoaded stays true, Load will not start another attempt.
			throw new Exception(string.Format("Load config file failed!\n{0}", confFileURL));
		}
	}

	/// <summary>
	/// Starts at most one check at a time; UpdateFromServer clears _isUpdated only when it ends
	/// with an error, so only a failed check can be repeated.
	/// </summary>
	public void CheckUpdate()
	{
		if (!_isUpdated)
		{
			_isUpdated = true;
			StartCoroutine(UpdateFromServer());
		}
	}

	private IEnumerator UpdateFromServer()
	{
		UserModel user = GameManager.Instance.User;

		// PLATFORM_TYPE_IOS = 1, // ios平台
		// PLATFORM_TYPE_ANDROID = 2, // Android平台
		// PLATFORM_TYPE_WEB = 3, // web平台
		int client = 0;
		// Maps the runtime to the server's client codes; any other platform, the editor included,
		// reports 1.
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
			client = 1;
			break;

		case RuntimePlatform.Android:
			client = 2;
			break;

		case RuntimePlatform.WebGLPlayer:
			client = 3;
			break;

		default:
			client = 1;
			break;
		}

		Dictionary<string, object> postData = new Dictionary<string, object>();
		postData.Add("appId",		APP_VERSION_ID);
		postData.Add("app",			APP_VERSION_NAME);
		postData.Add("uid",			user.devId);
		postData.Add("client",		client);
		postData.Add("binVersion",	PlayerSettingsConfig.BundleVersion_Android);
		postData.Add("confVersion", confVersion);
		postData.Add("level",		user.CurrMaxLevel);
		postData.Add("installTime",	user.InstallTime);
		string jsonStr = MTJSON.Serialize(postData);

		byte[] postDataBytes = FileUtil.utf8NoBOM.GetBytes(jsonStr);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		// The sign header is the MD5 of the exact JSON body followed by APP_VERSION_KEY, so it
		// matches only the bytes built from jsonStr.
		headers["sign"] = MTSecurity.Md5Sum(jsonStr + APP_VERSION_KEY);
		headers["Content-Type"] = "application/json";

		// 测试版用的地址
		string url = VERSION_SERVICE;
		if (GameManager.Instance.IsCheat && useCheatServer) {
			url = VERSION_SERVICE_CHEAT;
		}

		WWW verLoader = new WWW(url, postDataBytes, headers);
		yield return verLoader;

		string errStr = null;

		if (string.IsNullOrEmpty(verLoader.error))
		{
			string verStr = verLoader.text;
			MTJSONObject verJSON = MTJSON.Deserialize(verStr, true);

			// The reply must carry both version and components; components is itself a JSON string
			// whose first element holds the package url.
			if (verJSON != null && verJSON["components"] != null && verJSON["version"] != null) {
				int newConfVersion = verJSON["version"].i;

				verJSON = MTJSON.Deserialize(verJSON["components"].s, true);
				verJSON = verJSON[0];

				string newConfURL = verJSON.GetString("url", string.Empty);

				if (newConfVersion != confVersion)
				{
					// Same acceptance rule as in confVersion: a newer version, or one listed in
					// CONF_VERSIONS. An equal or older unlisted version, or an empty url, ends the
					// check without error, so _isUpdated stays set.
					if (newConfVersion > confVersion || Array.IndexOf(CONF_VERSIONS, newConfVersion) != -1) {
						if (!string.IsNullOrEmpty(newConfURL))
						{
							WWW confLoader = new WWW(newConfURL);
							yield return confLoader;

							if (string.IsNullOrEmpty(confLoader.error))
							{
								byte[] confBytes = confLoader.bytes;

								if (ValidateConfigPackage(confBytes))
								{
									if (!Directory.Exists(newConfRootPath))
									{
										Directory.CreateDirectory(newConfRootPath);
									}
									
									// Writing temp.dat and then renaming it means a partly written
									// download never carries a version name; a leftover temp.dat
									// is deleted by the confVersion scan.
									string tempDatFile = Path.Combine(newConfRootPath, "temp.dat");
									FileUtil.WriteAllBytes(tempDatFile, confBytes);
									FileUtil.RenameFile(tempDatFile, newConfVersion + ".dat");

									Tracker.Instance.TrackUpdateOL(newConfVersion);
									
									// The running session keeps its loaded data; the new file is
									// only picked up by the directory scan the next time
									// confVersion is computed from -1.
									string oldFile = Path.Combine(newConfRootPath, confVersion + ".dat");
									if (File.Exists(oldFile))
									{
										File.Delete(oldFile);
									}
								}
								else
								{
									errStr = "Invalid config package data.";
								}
							}
							else
							{
								errStr = confLoader.error;
							}
						}
					}
				}
			}
			else
			{
				errStr = "Invalid version data.\n" + verStr;
			}
		}
		else
		{
			errStr = verLoader.error;
		}

		if (errStr != null)
		{
			// Clearing the flag lets a later CheckUpdate try again.
			_isUpdated = false;
			Debug.LogWarningFormat("GameConfig::UpdateFromServer: {0}", errStr);
		}
	}

	/// <summary>
	/// Walks the same record layout without decompressing, ticking off each name from _confNames
	/// and stopping once all are seen. Any names left over are listed in one warning, e.g. "lost
	/// (IAP, langConf).", and the package is rejected.
	/// </summary>
	public static bool ValidateConfigPackage(byte[] bytes)
	{
		HashSet<string> confSet = new HashSet<string>(_confNames);

		MemoryStream ms = new MemoryStream(bytes);

		int nameLength;
		int confLength;
		byte[] nameBytes = new byte[0x100];
		byte[] lengthBytes = new byte[sizeof(Int32)];

		while ((nameLength = ms.ReadByte()) > 0)
		{
			ms.Read(nameBytes, 0, nameLength);
			string confName = FileUtil.utf8NoBOM.GetString(nameBytes, 0, nameLength);

			ms.Read(lengthBytes, 0, lengthBytes.Length);
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(lengthBytes);
			}
			confLength = BitConverter.ToInt32(lengthBytes, 0);

			if (confSet.Contains(confName))
			{
				confSet.Remove(confName);
				if (confSet.Count == 0)
				{
					break;
				}
			}
			ms.Seek(confLength, SeekOrigin.Current);
		}

		ms.Dispose();

		if (confSet.Count > 0)
		{
			StringBuilder sb = new StringBuilder("GameConfig::ValidateConfigPackage: Invalid config package, lost (");
			foreach (string name in confSet)
			{
				sb.Append(name + ", ");
			}
			// Drops the trailing ", " after the last name.
			sb.Length -= 2;
			sb.Append(").");

			Debug.LogWarning(sb.ToString());
		}

		return confSet.Count == 0;
	}
#endregion
#endregion

#region 第一局引导开局棋子

	/// <summary>
	/// Stripe and ColorBomb map to their own entries; every other type maps to startSquare.
	/// </summary>
	StartPropConfEnum ConvertToStartType(StartPropType curType){
		if(curType == StartPropType.Stripe){
			return StartPropConfEnum.startStrip;
		}else if(curType == StartPropType.ColorBomb){
			return StartPropConfEnum.startColor;
		}else{
			return StartPropConfEnum.startSquare;
		}
	}
	public bool IsStartPropUnlock(StartPropType curType,int curLv = 0){
		StartPropConfEnum convert = ConvertToStartType(curType);
		// The configured unlock level is lowered by one before comparing, so an unlockLv of 5
		// unlocks once CurrMaxLevel reaches 4.
		int curUnlockLv = CommonConfig.Instance.GetStartPropValue(convert.ToString(), KeyStartPropConfEnum.unlockLv.ToString())-1;
		if(GameManager.Instance.User.CurrMaxLevel >= curUnlockLv){
			return true;
		}

		return false;
	}

	public int startPropUnlockLevel(StartPropType curType){
		StartPropConfEnum convert = ConvertToStartType(curType);
		// Returns the configured unlockLv as stored, without the one-level offset used in
		// IsStartPropUnlock.
		int curUnlockLv = CommonConfig.Instance.GetStartPropValue(convert.ToString(), KeyStartPropConfEnum.unlockLv.ToString());
		return curUnlockLv;
	}



#endregion

#region 关卡
	/// <summary>
	/// Replaces any earlier level data. Dictionary.Add throws on a repeated level id, and the id
	/// list is sorted so callers get ascending ids whatever the JSON order.
	/// </summary>
	public void ParseLevels(MTJSONObject json)
	{
		Dictionary<string, MTJSONObject> dict = json.dict;

		_levelsMap = new Dictionary<int, LevelConfig>();
		_levelIdList = new List<int>();

		List<MTJSONObject> levelList = dict["levels"].list;
		for (int i = 0, n = levelList.Count; i < n; i++)
		{
			LevelConfig lvConfig = new LevelConfig(levelList[i].dict);
			_levelsMap.Add(lvConfig.id, lvConfig);

			_levelIdList.Add(lvConfig.id);
		}

		_levelIdList.Sort();
	}

	public bool HasLevel(int level)
	{
		// Needs ParseLevels to have run first, since _levelsMap is null before that.
		return _levelsMap.ContainsKey(level);
	}

	public LevelConfig GetLevel(int level)
	{
		LevelConfig lvConfig = null;
		// An unknown level leaves lvConfig null, so callers get null rather than an exception.
		_levelsMap.TryGetValue(level, out lvConfig);
		return lvConfig;
	}
#endregion

	private bool _showOnScreenText = false;

	// 是否开启内存优化
	public bool GetOptMemory()
	{
		// systemMemorySize is in megabytes, so a 512 MB device enables this and also counts as low
		// memory below, while a 768 MB device only counts as low memory.
		return SystemInfo.systemMemorySize <= 512;
	}

	public static bool IsLowMemoryDevice()
	{
		return SystemInfo.systemMemorySize < 900;
	}

	public static string CurrABPolicy()
	{
		// Returns AB_DEFAULT_POLICY; AB_SMALL_POLICY is not chosen here.
		return AB_DEFAULT_POLICY;
	}

	private bool _particleSystemOn = true;
	public bool ParticleSystemOn {
		get {
			return _particleSystemOn;
		}
		set {
			_particleSystemOn = value;
		}
	}
	public bool OnScreenText {
		get { return _showOnScreenText; }
		set { _showOnScreenText = value; }
	}

	public bool debugTutor;

	public bool FormColorSwap = false;
}
