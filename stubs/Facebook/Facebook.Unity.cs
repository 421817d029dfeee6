// Stand-in for the Facebook SDK for Unity (Facebook.Unity): initializes, but no one is logged in (only
// a test's own AccessToken.TestLogIn gives a session); a login, share or app request ends as cancelled,
// and a Graph API call fails.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        AccessToken(string userId) { UserId = userId; TokenString = "test-" + userId; }
        /// <summary>A test's own call only: a session for the given user (requests still end cancelled).</summary>
        public static void TestLogIn(string userId) => CurrentAccessToken = new AccessToken(userId);
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface IAppRequestResult : IResult { string RequestID { get; } IEnumerable<string> To { get; } }
    public interface IGraphResult : IResult { IList<object> ResultList { get; } UnityEngine.Texture2D Texture { get; } }

    internal sealed class Result : ILoginResult, IShareResult, IAppRequestResult, IGraphResult
    {
        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public string RawResult { get; }
        public bool Cancelled { get; }
        public AccessToken AccessToken => null;
        public string PostId => null;
        public string RequestID => null;
        public IEnumerable<string> To => new string[0];
        public IList<object> ResultList => new List<object>();
        public UnityEngine.Texture2D Texture => null;

        Result(bool cancelled, string error)
        {
            Cancelled = cancelled;
            Error = error;
            RawResult = cancelled ? "{\"cancelled\":true}" : "{\"error\":\"" + error + "\"}";
            ResultDictionary[cancelled ? "cancelled" : "error"] = cancelled ? (object)true : error;
        }
        internal static Result Cancel() => new Result(true, null);
        internal static Result Fail(string error) => new Result(false, error);
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Completes at once: IsInitialized turns true and onInitComplete runs inside this call,
        /// whereas the SDK finishes later through its callback. onHideUnity is never called.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        /// <summary>
        /// Always answers cancelled with a null AccessToken and never sets CurrentAccessToken,
        /// unlike the SDK, whose login can succeed.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
            => callback?.Invoke(Result.Cancel());

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
            => callback?.Invoke(Result.Cancel());

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
            => callback?.Invoke(Result.Cancel());

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
            => callback?.Invoke(Result.Cancel());

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
            => callback?.Invoke(Result.Cancel());

        /// <summary>
        /// Fails even after TestLogIn, whereas the SDK sends the Graph request for a logged-in
        /// user.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
            => callback?.Invoke(Result.Fail("No Facebook session: not logged in"));

        /// <summary>
        /// Empty body: the event is not sent, unlike the SDK, which logs it for analytics.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) { }
    }
}
