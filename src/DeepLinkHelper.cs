using System;
using UnityEngine;

/// <summary>
/// Keeps the deep link the app was opened with (…?id=N&amp;key=K) until the map asks the game
/// server for its reward. The platform hands the link to OnDeepLink.
/// </summary>
public class DeepLinkHelper : MonoBehaviour
{
    public static int DeepLinkID;
    public static string DeepLinkKey = string.Empty;
    public static bool NeedHandleDeepLinkParam;

    public void OnDeepLink(string url)
    {
        int q = string.IsNullOrEmpty(url) ? -1 : url.IndexOf('?');
        if (q < 0)
            return;
        int id = 0;
        string key = string.Empty;
        foreach (string pair in url.Substring(q + 1).Split('&'))
        {
            string[] kv = pair.Split('=');
            if (kv.Length != 2)
                continue;
            if (kv[0] == "id")
                int.TryParse(kv[1], out id);
            else if (kv[0] == "key")
                key = Uri.UnescapeDataString(kv[1]);
        }
        if (id <= 0)
            return;
        DeepLinkID = id;
        DeepLinkKey = key;
        NeedHandleDeepLinkParam = true;
    }
}
