/*
 * Provides localized strings. A lazily created singleton picks a language code from the device's
 * system language. Init then loads one key table from the game config, and each lookup returns the
 * text for the current code, falling back to the default code. Init must run before any lookup or
 * enumeration, because those members read the table Init stores.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;
public class LangConfig
{
    private static LangConfig _instance;
    /// <summary>
    /// Public, and set again by the constructor from the system language.
    /// </summary>
    public string _currLangCode = "en";
    private string _defaultLangCode = "en";
    private bool _isLoaded;
    private Dictionary<string, MTJSONObject> _data;

    private LangConfig()
    {
        bool convertFail = true;
        Debug.Log("[LangConfig] Application.systemLanguage : " + Application.systemLanguage.ToString());
        // TryGetValue sets the out value to null on a miss, which is why the fallback below resets
        // it to the default code.
        convertFail = !_langDic.TryGetValue(Application.systemLanguage, out _currLangCode);

        if (convertFail) _currLangCode = _defaultLangCode;
        Debug.Log("[LangConfig] currLangCode = " + _currLangCode + ", defaultLangCode = " + _defaultLangCode);
    }

    /// <summary>
    /// The instance is created on first access.
    /// </summary>
    public static LangConfig Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LangConfig();
            }

            return _instance;
        }
    }

    public bool IsLoaded
    {
        get { return _isLoaded; }
    }

    /// <summary>
    /// A missing or null key returns the key itself. A key that has no text for either the current
    /// or the default code returns an empty string. When args is given, it is passed to
    /// string.Format.
    /// </summary>
    public string GetLangByKey(string key, object[] args = null)
    {
        if (!_data.ContainsKey(key) || _data[key] == null)
        {
            Debug.LogWarning("[LangConfig] not found key = " + key);
            return key;
        }
        Dictionary<string, MTJSONObject> data = _data[key].dict;
        MTJSONObject targetLang = null;
        if (!data.TryGetValue(_currLangCode, out targetLang) && !data.TryGetValue(_defaultLangCode, out targetLang))
        {
            Debug.LogWarning("[LangConfig] not found data key = " + key + ", currLangCode = " + _currLangCode + ", defaultLangCode = " + _defaultLangCode);
            return string.Empty;
        }

        string res = targetLang.s;
        if (args != null) res = string.Format(res, args);

        // For "jp" text without spaces, spaces are inserted. At length 24, numSpace is 8: a space
        // goes in at 16 first and then at 8, so the first insert does not shift the second
        // position. At length 15, one space goes in at 7. Text of length 10 or less is left
        // unchanged.
        if (_currLangCode == "jp" && !res.Contains(" "))//add space char
        {
            if (res.Length > 20)
            {
                int numSpace = res.Length / 3;
                res = res.Insert(numSpace * 2, " ");
                res = res.Insert(numSpace, " ");
            }
            else if (res.Length > 10)
            {
                int numSpace = res.Length / 2;
                res = res.Insert(numSpace, " ");
            }
        }
        return res;
    }

    public string GetLangByKeyFormat(string key, object arg1)
    {
        return GetLangByKey(key, new object[] { arg1 });
    }

    public string GetLangByKeyFormat(string key, object arg1, object arg2)
    {
        return GetLangByKey(key, new object[] { arg1, arg2 });
    }

    public string GetLangByKeyFormat(string key, object arg1, object arg2, object arg3)
    {
        return GetLangByKey(key, new object[] { arg1, arg2, arg3 });
    }



    /// <summary>
    /// The enumerator is passed by ref because Dictionary.Enumerator is a struct; a copy would
    /// advance without moving the caller's position. Returns false at the end. fullCode gives the
    /// raw JSON text instead of the localized string.
    /// </summary>
    public bool GetData(ref Dictionary<string, MTJSONObject>.Enumerator dataEnum, out string res, bool fullCode = false)
    {
        res = string.Empty;
        if (dataEnum.MoveNext())
        {
            res = dataEnum.Current.Key + ":\n";
            if (fullCode)
            {
                res += dataEnum.Current.Value.ToString();
            }
            else
            {
                res += GetLangByKey(dataEnum.Current.Key);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Each read returns a new enumerator positioned before the first entry.
    /// </summary>
    public Dictionary<string, MTJSONObject>.Enumerator DataDefaultEnum
    {
        get
        {
            return _data.GetEnumerator();
        }
    }

    /// <summary>
    /// Only the first entry of the "langConf" top-level dict is used, and an error is logged if the
    /// dict does not hold exactly one entry. That entry's value becomes the key table.
    /// </summary>
    public void Init()
    {
        string langConfigName = "langConf";
        Dictionary<string, MTJSONObject> langConfig = Singleton<GameConfig>.Instance.GetConfig(langConfigName, false).dict;
        if (langConfig != null)
        {
            if (langConfig.Count != 1)
            {
                Debug.LogError("LangConfig::Init: Config should has only one object.");
            }
            Dictionary<string, MTJSONObject>.Enumerator enumerator = langConfig.GetEnumerator();
            enumerator.MoveNext();
            _data = enumerator.Current.Value.dict;
            _isLoaded = true;
        }
        else
        {
            Debug.LogError("LangConfig:Init: Config is null.");
        }
    }




    /// <summary>
    /// System languages that are not listed here fall back to the default code in the constructor.
    /// </summary>
    private static Dictionary<SystemLanguage, string> _langDic = new Dictionary<SystemLanguage, string>()
    {
        {SystemLanguage.English, "en"},
        {SystemLanguage.French,"fr"},
        {SystemLanguage.Japanese, "jp" },
        {SystemLanguage.Spanish, "es"},
        {SystemLanguage.Portuguese, "pt"},          
        {SystemLanguage.German, "de"},
        {SystemLanguage.Italian, "ita"},
        {SystemLanguage.Indonesian, "id"},
        {SystemLanguage.Russian, "ru"},
        {SystemLanguage.Thai, "th"},
        {SystemLanguage.ChineseTraditional ,"tw"},
        {SystemLanguage.Turkish,        "tr"},
        {SystemLanguage.Vietnamese,     "vn"},
        {SystemLanguage.Unknown,        "en"},
        {SystemLanguage.Chinese, "cn"},
        {SystemLanguage.ChineseSimplified, "cn"}
    };
}
