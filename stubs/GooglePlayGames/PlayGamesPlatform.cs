// Stand-in for Google Play Games for Unity (the plugin and the service are not here): sign-in of the player the host names
// (HostSettings.googlePlayer; none: sign-in fails), scores and achievement steps recorded and printed, saved games in SavedGame.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        readonly PlayGamesClientConfiguration configuration;
        readonly PlayGamesLocalUser user;
        readonly SavedGameClient savedGame;
        internal readonly Dictionary<string, PlayGamesUserProfile> profiles = new Dictionary<string, PlayGamesUserProfile>();
        readonly Dictionary<string, Dictionary<string, long>> bestScores = new Dictionary<string, Dictionary<string, long>>();
        readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        // A reset starts over as a new launch: nobody signed in, nothing recorded (saved games stay in their file).
        static PlayGamesPlatform() => EngineLoop.OnReset += () =>
        {
            if (instance == null) return;
            instance.user.authenticated = false;
            instance.profiles.Clear();
            instance.bestScores.Clear();
            instance.achievements.Clear();
        };

        PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            this.configuration = configuration;
            user = new PlayGamesLocalUser(this);
            savedGame = new SavedGameClient(user);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform(new PlayGamesClientConfiguration());

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => instance = new PlayGamesPlatform(configuration);

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public ISavedGameClient SavedGame => configuration.savedGamesEnabled ? savedGame : throw new InvalidOperationException("Saved games are not enabled in the client configuration");

        internal int DaysSinceLastSave(string playerId) => savedGame.DaysSinceLastSave(playerId);

        public void SignOut()
        {
            user.authenticated = false;
            HostLog.Write("[GooglePlayGames] signed out");
        }

        /// <summary>
        /// This does nothing here; the plugin uses the gravity to place its popups.
        /// </summary>
        public void SetGravityForPopups(Gravity gravity) { }

        public void ReportScore(long score, string board, Action<bool> callback) => EngineLoop.Post(() =>
        {
            if (user.authenticated)
            {
                if (!bestScores.TryGetValue(board, out var scores)) bestScores[board] = scores = new Dictionary<string, long>();
                scores[user.id] = Math.Max(score, scores.TryGetValue(user.id, out long best) ? best : long.MinValue);
                HostLog.Write("[GooglePlayGames] score " + score + " on " + board + " by " + user.userName);
            }
            callback?.Invoke(user.authenticated);
        });

        internal IScore[] Scores(string board) =>
            bestScores.TryGetValue(board ?? "", out var scores) ? scores.OrderByDescending(s => s.Value).Select(s => (IScore)new PlayGamesScore(s.Key, s.Value)).ToArray() : new IScore[0];

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) =>
            EngineLoop.Post(() => callback?.Invoke(userIDs.Where(profiles.ContainsKey).Select(id => (IUserProfile)profiles[id]).ToArray()));

        public ILeaderboard CreateLeaderboard() => new PlayGamesLeaderboard(this);

        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback) => EngineLoop.Post(() =>
        {
            HostLog.Write("[GooglePlayGames] leaderboard " + leaderboardId + ": " + string.Join(", ", Scores(leaderboardId).Select(s => profiles[s.userID].userName + " " + s.formattedValue)));
            callback?.Invoke(user.authenticated ? UIStatus.Valid : UIStatus.NotAuthorized);
        });

        public void ShowAchievementsUI() =>
            HostLog.Write("[GooglePlayGames] achievements: " + string.Join(", ", achievements.Where(a => a.Key.StartsWith(user.id + "/"))
                .Select(a => a.Value.Name + " " + (a.Value.IsUnlocked ? "unlocked" : a.Value.steps + " steps"))));

        public Achievement GetAchievement(string achievementId)
        {
            string key = user.id + "/" + achievementId;
            return achievements.TryGetValue(key, out var a) ? a : achievements[key] = new Achievement(achievementId);
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback) => EngineLoop.Post(() =>
        {
            if (user.authenticated)
            {
                var a = GetAchievement(achievementId);
                // Steps grow without a cap and never unlock the achievement here, whereas the
                // service unlocks an incremental achievement once its total steps are reached.
                a.steps += steps;
                HostLog.Write("[GooglePlayGames] achievement " + achievementId + " +" + steps + " = " + a.steps + " steps");
            }
            callback?.Invoke(user.authenticated);
        });

        public void UnlockAchievement(string achievementId, Action<bool> callback) => EngineLoop.Post(() =>
        {
            if (user.authenticated)
            {
                GetAchievement(achievementId).IsUnlocked = true;
                HostLog.Write("[GooglePlayGames] achievement " + achievementId + " unlocked");
            }
            callback?.Invoke(user.authenticated);
        });
    }

    public class PlayGamesUserProfile : IUserProfile
    {
        internal PlayGamesUserProfile(string id, string userName)
        {
            this.id = id;
            this.userName = userName;
        }

        public string id { get; internal set; }
        public string userName { get; internal set; }
    }

    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        readonly PlayGamesPlatform platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform) : base("", "") => this.platform = platform;

        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            string player = HostSettings.googlePlayer;
            EngineLoop.Post(() =>
            {
                if (player != null)
                {
                    // The id is the first 16 hex digits of the SHA-1 of the player's name, not an
                    // id the service assigns. The same name therefore always gives the same id,
                    // which keys profiles, scores, achievements and saved games.
                    id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(player))).Substring(0, 16);
                    userName = player;
                    platform.profiles[id] = new PlayGamesUserProfile(id, player);
                }
                authenticated = player != null;
                HostLog.Write("[GooglePlayGames] sign-in " + (authenticated ? "as " + player : "failed"));
                callback?.Invoke(authenticated);
            });
        }

        /// <summary>
        /// daysSinceLastPlayed counts days since this player's latest saved game, not since the
        /// player last played, and is -1 when nothing is saved.
        /// </summary>
        public void GetStats(Action<CommonStatusCodes, PlayerStats> callback) => EngineLoop.Post(() =>
            callback(authenticated ? CommonStatusCodes.Success : CommonStatusCodes.SignInRequired,
                new PlayerStats { daysSinceLastPlayed = authenticated ? platform.DaysSinceLastSave(id) : -1 }));
    }

    sealed class PlayGamesLeaderboard : ILeaderboard
    {
        readonly PlayGamesPlatform platform;

        internal PlayGamesLeaderboard(PlayGamesPlatform platform) => this.platform = platform;

        public string id { get; set; }
        public string title => id;
        public IScore[] scores { get; private set; } = new IScore[0];

        public void LoadScores(Action<bool> callback) => EngineLoop.Post(() =>
        {
            bool ok = platform.localUser.authenticated;
            if (ok) scores = platform.Scores(id);
            callback?.Invoke(ok);
        });
    }

    sealed class PlayGamesScore : IScore
    {
        internal PlayGamesScore(string userID, long value)
        {
            this.userID = userID;
            this.value = value;
        }

        public string userID { get; }
        public long value { get; }
        public string formattedValue => value.ToString();
    }
}
