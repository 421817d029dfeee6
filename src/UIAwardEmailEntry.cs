/*
 * Keeps a set of pending award mails, each keyed by a string and holding a callback, and shows the
 * entry button only while the set is not empty. Other code adds mails through AddAwardMail on the
 * static current instance. An OnAwardMailEntryChange event carrying a key removes that mail, and a
 * click runs one mail's callback.
 */
using QuabeRex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAwardEmailEntry : MonoBehaviour {
    public static UIAwardEmailEntry current;

    public GameObject button;
    public Text entryText;
    
    // Dictionary<GUID, callBack>
    private Dictionary<string, Action> _mailDic;
    /// <summary>
    /// Creates the dictionary on demand; entries added through it do not refresh the button until
    /// SetVisiable next runs.
    /// </summary>
    public Dictionary<string, Action> mailDic
    {
        get
        {
            if (_mailDic == null)
            {
                _mailDic =  new Dictionary<string, Action>();
            }

            return _mailDic;
        }
    }

    void Awake()
    {
        SetVisiable();
        current = this;
        EventManager.RegisterEvent<string>(TTEvent.OnAwardMailEntryChange.ToString(), UpdateAwardList);
        entryText.text = LangConfig.Current.GetLangByKey("mail.title");
    }

    void OnDestroy()
    {
        current = null;
        EventManager.UnregisterEvent<string>(TTEvent.OnAwardMailEntryChange.ToString(), UpdateAwardList);
    }

    public void SetVisiable()
    {
        bool isVisiable = _mailDic != null && _mailDic.Count > 0;
        button.SetActive(isVisiable);
    }

    void UpdateAwardList(string key)
    {
        if(_mailDic == null || !_mailDic.ContainsKey(key))
        {
            DebugEx.Log("Dev", "the key is not exist in mailList, key : " + key, Color.red);
            return;
        }

        _mailDic.Remove(key);
        SetVisiable();
    }

    public void AddAwardMail(string key, Action callBack)
    {
        if(_mailDic == null)
        {
            _mailDic = new Dictionary<string, Action>();
        }

        // A duplicate key replaces the earlier callback rather than throwing.
        if(_mailDic.ContainsKey(key))
        {
            _mailDic[key] = callBack;
        }
        else
        {
            _mailDic.Add(key, callBack);
        }

        SetVisiable();
    }

    public void OnClick()
    {
        bool isValidDic = _mailDic != null && _mailDic.Count > 0;
        if(!isValidDic)
        {
            return;
        }

        // Runs only the callback of the first entry the dictionary enumerates; Dictionary promises
        // no order, and the entry is not removed here.
        var enumer = _mailDic.GetEnumerator();
        if(enumer.MoveNext())
        {
            enumer.Current.Value();
        }
    }
}
