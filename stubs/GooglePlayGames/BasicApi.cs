// Stand-in for Google Play Games for Unity (the plugin is not here): the BasicApi types the game names.
using System;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        internal bool savedGamesEnabled;

        public class Builder
        {
            bool savedGames;

            public Builder EnableSavedGames()
            {
                savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { savedGamesEnabled = savedGames };
        }
    }

    public enum DataSource { ReadCacheOrNetwork = 1 }

    public enum Gravity { TOP = 48 }

    public enum UIStatus { Valid = 1, NotAuthorized = -3 }

    public enum CommonStatusCodes { Success = 0, SignInRequired = 4 }

    // The service's achievement definitions are not here: every achievement is taken as incremental, with no step count that unlocks it.
    public class Achievement
    {
        internal Achievement(string id) => Name = id;
        internal int steps;

        public string Name { get; }
        public bool IsIncremental => true;
        public bool IsUnlocked { get; internal set; }
    }

    public class PlayerStats
    {
        internal int daysSinceLastPlayed = -1;

        public bool HasDaysSinceLastPlayed() => daysSinceLastPlayed >= 0;
    }
}
