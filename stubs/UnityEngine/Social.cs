// Stand-in for the Unity engine (not here): Social and the UnityEngine.SocialPlatforms interfaces, with the local default platform.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        string userID { get; }
        string formattedValue { get; }
        long value { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        string title { get; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);
        void ShowAchievementsUI();
        ILeaderboard CreateLeaderboard();
    }

    /// <summary>The platform Social uses until another is activated: its user never signs in, so nothing reaches a server.</summary>
    public class Local : ISocialPlatform
    {
        class User : ILocalUser
        {
            public string id => "0";
            public string userName => "Lerpz";
            public bool authenticated => false;
            /// <summary>
            /// Sign-in always reports failure here, and authenticated stays false. Unity's Local
            /// platform signs this user in locally and keeps reported scores in memory.
            /// </summary>
            public void Authenticate(Action<bool> callback) => EngineLoop.Post(() => callback?.Invoke(false));
        }

        class Board : ILeaderboard
        {
            public string id { get; set; }
            public string title => id;
            public IScore[] scores => new IScore[0];
            public void LoadScores(Action<bool> callback) => EngineLoop.Post(() => callback?.Invoke(false));
        }

        readonly User user = new User();

        public ILocalUser localUser => user;
        /// <summary>
        /// Scores are dropped and the callback gets false. Unity's Local platform stores the score
        /// and reports success.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback) => EngineLoop.Post(() => callback?.Invoke(false));
        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) => EngineLoop.Post(() => callback?.Invoke(new IUserProfile[0]));
        public void ShowAchievementsUI() => HostLog.Write("[Social] ShowAchievementsUI: not signed in");
        public ILeaderboard CreateLeaderboard() => new Board();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();

        static Social() { EngineLoop.OnReset += () => Active = new Local(); }

        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) => Active.LoadUsers(userIDs, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
    }
}
