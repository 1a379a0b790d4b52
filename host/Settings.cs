// The host's settings, read from the environment (README.md lists them). Every default points at this machine.
using System;
using System.IO;
using UnityEngine;

public static class Settings
{
    public static string dataFolder;
    public static string databaseFile;
    public static string crossPromotionConfig;

    public static void Apply()
    {
        // GAME_DATA defaults to game-data under the working directory. The folder is made first
        // because the database and cross-promotion defaults are placed inside it.
        dataFolder = Path.GetFullPath(Get("GAME_DATA", "game-data"));
        Directory.CreateDirectory(dataFolder);
        HostSettings.persistentDataPath = dataFolder;
        // Online unless GAME_ONLINE is exactly "0".
        HostSettings.online = Get("GAME_ONLINE", "1") != "0";
        databaseFile = Path.GetFullPath(Get("GAME_DATABASE", Path.Combine(dataFolder, "database.json")));
        // Kept as a URL rather than a path because Scene stores it into the cross-promotion
        // androidLink field.
        crossPromotionConfig = Get("GAME_CROSS_CONFIG", "file://" + Path.Combine(dataFolder, "cross-promotion.json"));
        HostSettings.advertisingId = Get("GAME_ADVERTISING_ID", "38a7c1f0-5b2e-4d19-9c6a-0f3e2b7d4a61");
        HostSettings.facebookUser = Get("GAME_FACEBOOK_USER", null);
        HostSettings.googlePlayer = Get("GAME_GOOGLE_PLAYER", null);
        // The value must match a SystemLanguage member, case included, or Enum.Parse throws.
        HostSettings.systemLanguage = Enum.Parse<SystemLanguage>(Get("GAME_LANGUAGE", "English"));
    }

    static string Get(string name, string fallback)
    {
        var value = Environment.GetEnvironmentVariable(name);
        // An empty variable counts as unset.
        return string.IsNullOrEmpty(value) ? fallback : value;
    }
}
