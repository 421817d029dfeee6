/*
 * Bridges Unity code to Android Java classes for analytics events, account login and purchase
 * logging through static wrappers. Each wrapper calls one static Java method. Each wrapper first
 * reads the current activity from the Unity player class and passes it as the first Java argument.
 * It disposes that reference when the call returns. The Java class handles are static fields,
 * built once when the class is first used, and dictionary payloads are copied into a Java HashMap
 * before being handed over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Holaverse : MonoBehaviour {

    static AndroidJavaClass unityPlayerJC = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    static AndroidJavaClass analysisJC = new AndroidJavaClass("com.hola.sdk.HolaAnalysis");
    static AndroidJavaClass loginJC = new AndroidJavaClass("com.hola.account.HolaLogin");
    static AndroidJavaClass payJC = new AndroidJavaClass("com.hola.pay.HolaPay");
    /// <summary>
    /// Copies each key and value into new Java String objects and inserts them with a raw JNI call
    /// to HashMap.put. The method ID is looked up once before the loop, and the argument array is
    /// reused for each pair. Each String wrapper is disposed right after its put, while the map
    /// keeps the strings it stored. An empty dictionary yields an empty map, and the caller
    /// receives the map reference.
    /// </summary>
    private static AndroidJavaObject ConvertHashMap(Dictionary<string, string> dict)
    {
        AndroidJavaObject javaHashMap = new AndroidJavaObject("java.util.HashMap");
        IntPtr putMethodID = AndroidJNIHelper.GetMethodID(javaHashMap.GetRawClass(), "put",
            "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
        object[] args2 = new object[2];
        foreach (KeyValuePair<string, string> kvp in dict)
        {
            using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", kvp.Key))
            using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", kvp.Value))
            {
                args2[0] = k;
                args2[1] = v;
                AndroidJNI.CallObjectMethod(javaHashMap.GetRawObject(),
                            putMethodID, AndroidJNIHelper.CreateJNIArgArray(args2));
            }
        }
        return javaHashMap;
    }

    public static void Init(string productId,string channelId) 
    {
        using ( var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity")){
            analysisJC.CallStatic("init",contextObj, productId, channelId);
        }
    }

    public static void Log(string key) 
    {
        using ( var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity")){
            analysisJC.CallStatic("log",contextObj, key);
        }
    }

    public static void LogString(string key, string value)
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            analysisJC.CallStatic("log", contextObj, key, value);
        }
    }

    public static void LogDictionary(string key, Dictionary<string,string> value)
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            // The map goes to the same Java method name as Log and LogString, with the HashMap as
            // the third argument in place of a string.
            AndroidJavaObject hm = ConvertHashMap(value);
            analysisJC.CallStatic("log", contextObj, key, hm);
        }
    }

    public static void Count(string key)
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            analysisJC.CallStatic("count", contextObj, key);
        }
    }

    public static void GuessLogin(string gameId)
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            loginJC.CallStatic("guestLogin", contextObj, gameId);
        }
    }

    public static void FacebookLogin(string gameId, string openId, string openToken)
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            loginJC.CallStatic("facebookLogin", contextObj, gameId, openId, openToken);
        }
    }

    public static void LogPay(string playerId, string iabPurchaseOriginalJson, string iabPurchaseSignature)
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            bool result = payJC.CallStatic<bool>("logPayment", contextObj, playerId, iabPurchaseOriginalJson, iabPurchaseSignature);
        }
    }

    public static string GetUserId()
    {
        using (var contextObj = unityPlayerJC.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            // The return sits inside the using block, so the activity reference is still disposed
            // after the Java string comes back.
            return analysisJC.CallStatic<string>("getUserId", contextObj);
        }
    }
}
