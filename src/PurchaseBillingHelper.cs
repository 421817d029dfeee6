using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// A finished store purchase waiting for the purchase-check server's verdict.
/// </summary>
public class PurchaseBillingItem
{
    public string iapKey;
    public Dictionary<string, string> extra;

    public PurchaseBillingItem(string iapKey, Dictionary<string, string> extra)
    {
        this.iapKey = iapKey;
        this.extra = extra ?? new Dictionary<string, string>();
    }
}

namespace QuabeRex
{
    /// <summary>
    /// The server's verdict on one purchase: code 0 is paid, anything else is not.
    /// </summary>
    public class PurchaseResult
    {
        public string iapKey;
        public int code;

        public PurchaseResult(string iapKey, int code)
        {
            this.iapKey = iapKey;
            this.code = code;
        }
    }
}

/// <summary>
/// Sends each finished purchase to the purchase-check server (signed like the game server's
/// requests) and keeps the verdicts until the game has handled them. A purchase counts as paid
/// only when the server answers code 0; an unreachable server gives code -1.
/// </summary>
public class PurchaseBillingHelper : MonoBehaviour
{
    public const int NotChecked = -1;
    public static PurchaseBillingHelper Instance { get; private set; }

    public string appId = string.Empty;
    public string signKey = string.Empty;
    public string baseUrl = string.Empty;
    private readonly List<PurchaseResult> _results = new List<PurchaseResult>();

    void Awake()
    {
        Instance = this;
    }

    public PurchaseBillingItem CreatePurchaseBillingItem(string key, Dictionary<string, string> extra)
    {
        return new PurchaseBillingItem(key, extra);
    }

    public void Check(PurchaseBillingItem item)
    {
        StartCoroutine(DoCheck(item));
    }

    private IEnumerator DoCheck(PurchaseBillingItem item)
    {
        MTJSONObject msg = MTJSONObject.CreateDict();
        msg.Set("appId", appId);
        msg.Set("iapKey", item.iapKey);
        UserModel user = GameManager.Instance.User;
        msg.Set("devId", user != null ? user.devId : string.Empty);
        foreach (var pair in item.extra)
            msg.Set(pair.Key, pair.Value ?? string.Empty);
        string body = msg.ToString();
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["sign"] = MTSecurity.Md5Sum(body + signKey);
        headers["Content-Type"] = "application/json";
        WWW www = new WWW(baseUrl, Encoding.UTF8.GetBytes(body), headers);
        yield return www;
        int code = NotChecked;
        if (string.IsNullOrEmpty(www.error))
        {
            MTJSONObject res = MTJSON.Deserialize(www.text, true);
            if (res != null && res.isDict)
                code = res.GetInt("code", NotChecked);
        }
        _results.Add(new PurchaseResult(item.iapKey, code));
    }

    /// <summary>
    /// The oldest verdict (for iapKey, or any when iapKey is null); fromIap takes it off the list.
    /// </summary>
    public PurchaseResult GetFristPurchaseResult(string iapKey = null, bool fromIap = true)
    {
        PurchaseResult result = _results.Find(r => iapKey == null || r.iapKey == iapKey);
        if (result != null && fromIap)
            _results.Remove(result);
        return result;
    }

    /// <summary>Takes the oldest verdict with this key and code off the list.</summary>
    public PurchaseResult GetFristPurchaseResult(string iapKey, int code)
    {
        PurchaseResult result = _results.Find(r => r.iapKey == iapKey && r.code == code);
        if (result != null)
            _results.Remove(result);
        return result;
    }

    public List<PurchaseResult> GetPurchaseResults(string iapKey)
    {
        return _results.FindAll(r => r.iapKey == iapKey);
    }

    public void RemovePurchaseResult(PurchaseResult result)
    {
        _results.Remove(result);
    }
}
