// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in and sharing service that is not rebuilt:
// init, log in (succeeds when the device is online), feed share and graph API calls that answer through their
// callbacks with what they were given.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IShareResult : IResult { string PostId { get; } }
    public interface IGraphResult : IResult { Texture2D Texture { get; } }

    class Result : ILoginResult, IShareResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public string PostId { get; set; }
        public Texture2D Texture { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        /// <summary>The links shared with FeedShare and the graph paths posted with API, in order.</summary>
        public static readonly List<string> Shared = new List<string>();

        /// <summary>
        /// The SDK initializes asynchronously and calls back later; here initialization finishes
        /// and onInitComplete runs before Init returns, and onHideUnity and authResponse are
        /// ignored.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        /// <summary>
        /// Empty here; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp() { }

        static bool Online => Application.internetReachability != NetworkReachability.NotReachable;

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(callback);
        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(callback);

        /// <summary>
        /// The permissions are ignored and no login dialog is shown: the result depends only on
        /// Application.internetReachability, unlike the SDK, which asks the person.
        /// </summary>
        static void LogIn(FacebookDelegate<ILoginResult> callback)
        {
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
            IsLoggedIn = Online;
            callback?.Invoke(new Result { Error = Online ? null : "Network unavailable", RawResult = Online ? "{\"access_token\":\"granted\"}" : null });
        }

        public static void LogOut() => IsLoggedIn = false;

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            var ok = IsLoggedIn && Online;
            if (ok) Shared.Add(link?.ToString());
            callback?.Invoke(new Result { Error = ok ? null : "Not logged in or offline", RawResult = ok ? "{\"link\":\"" + link + "\"}" : null, PostId = ok ? Shared.Count.ToString() : null });
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
        {
            var ok = IsLoggedIn && Online;
            Texture2D texture = null;
            var image = formData?.Fields.FirstOrDefault(f => f.File != null).Data;
            if (ok && image != null)
            {
                texture = new Texture2D(1, 1);
                if (!texture.LoadImage(image)) texture = null;
            }
            if (ok) Shared.Add(query);
            callback?.Invoke(new Result { Error = ok ? null : "Not logged in or offline", RawResult = ok ? "{\"id\":\"" + Shared.Count + "\"}" : null, Texture = texture });
        }

        /// <summary>Clears the session, for a new start of the game.</summary>
        public static void Reset() { IsInitialized = IsLoggedIn = false; Shared.Clear(); }
    }
}
