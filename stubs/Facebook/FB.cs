// Stand-in for the Facebook SDK for Unity (Facebook is not here): sign-in of the player the host names, the "me" query,
// share and invite. Answers come on a later frame, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }

    sealed class Result : ILoginResult, IGraphResult, IShareResult, IAppInviteResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
    }

    public sealed class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions.ToList();
        }

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public static class FB
    {
        static int callbackId;

        static FB() => EngineLoop.OnReset += () =>
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
        };

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            EngineLoop.Post(() => onInitComplete?.Invoke());
        }

        public static void ActivateApp() => HostLog.Write("[Facebook] ActivateApp");

        // The player is HostSettings.facebookUser (an email); none set means the player cancels the login dialog.
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string email = HostSettings.facebookUser;
            // Every requested permission is granted here, whereas the SDK grants only the
            // permissions the player accepts in the dialog.
            var granted = permissions.ToList();
            EngineLoop.Post(() =>
            {
                if (email != null) AccessToken.CurrentAccessToken = new AccessToken(email, granted);
                callback?.Invoke(new Result { Cancelled = email == null });
            });
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        // Graph API: "me?fields=email" answers the signed-in player's id and email.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // The query and method are ignored: every call answers as if asked for
            // "me?fields=email". Both id and email are set to the sign-in email, whereas the SDK
            // sends the given query and returns the user's Facebook id.
            AccessToken token = AccessToken.CurrentAccessToken;
            EngineLoop.Post(() => callback?.Invoke(token == null
                ? new Result { Error = "An active access token must be used to query information about the current user." }
                : new Result { RawResult = JsonConvert.SerializeObject(new { email = token.UserId, id = token.UserId }) }));
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            HostLog.Write("[Facebook] ShareLink " + contentURL + " \"" + contentTitle + "\"");
            PostDone(callback);
        }

        static void PostDone<T>(FacebookDelegate<T> callback) where T : IResult
        {
            // Share and invite always report completion here, never a cancel or an error.
            string raw = JsonConvert.SerializeObject(new { didComplete = true, callback_id = (++callbackId).ToString() });
            EngineLoop.Post(() => callback?.Invoke((T)(IResult)new Result { RawResult = raw }));
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                HostLog.Write("[Facebook] AppInvite " + appLinkUrl);
                PostDone(callback);
            }
        }
    }
}
