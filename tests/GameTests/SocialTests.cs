/*
 * Exercises the Google Play Games and Facebook features by booting a TestGame, pressing scene
 * buttons and checking UserData, PlayerPrefs, the saved-games file and HostLog lines. Start sets
 * HostSettings.googlePlayer before Boot and then opens settings, which is where every social
 * button used here is pressed. Press advances one frame after each press so that handler results
 * can be asserted right away. Cloud waits for an asynchronous cloud load, so its result reflects
 * what was last saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SocialTests
{
    /// <summary>
    /// The prepare callback is handed to TestGame and receives the data directory before Boot, so
    /// it can seed files such as PlayerPrefs.json. A null player makes sign-in fail.
    /// </summary>
    static TestGame Start(string player, Action<string> prepare = null)
    {
        var t = new TestGame(prepare);
        HostSettings.googlePlayer = player;
        // Clearing the log before Boot keeps boot-time lines but drops every line from earlier
        // tests.
        HostLog.lines.Clear();
        t.Boot();
        Press(t, "buttonSettings");
        return t;
    }

    static void Press(TestGame t, string name)
    {
        t.scene.Press(name);
        t.Run(1);
    }

    static UserData User => GameUIManager.UserData;

    static PlayerOnCloud Cloud(TestGame t)
    {
        PlayerOnCloud cloud = null;
        GooglePlayGamesHelper.instance.LoadGameData<PlayerOnCloud>((status, c) => cloud = c);
        // Returns null if the load callback has not fired within RunUntil's limit of 2.
        t.RunUntil(() => cloud != null, 2);
        return cloud;
    }

    [Theory]
    [InlineData("Alice")]
    [InlineData(null)]
    public void SignInAtBootFollowsThePlayerAndTheButtonSignsOut(string player)
    {
        // A stored authenticated=1 makes boot attempt a sign-in, which succeeds only when a player
        // is set.
        var t = Start(player, d => File.WriteAllText(Path.Combine(d, "PlayerPrefs.json"), "{\"authenticated\":1}"));
        Assert.Equal(player != null, GooglePlayGamesHelper.IsAuthenticated());
        Assert.Equal(player != null, GooglePlayGamesHelper.instance.authenticatedToggle.isOn);
        // A load from a slot never written frees later saves and loads.
        Press(t, "buttonCloudLoad");
        Assert.False(GooglePlayGamesHelper.isBusy);

        // While signed in, this button signs out and resets the stored flag to 0.
        Press(t, "buttonGooglePlay");
        Assert.False(GooglePlayGamesHelper.IsAuthenticated());
        Assert.False(GooglePlayGamesHelper.instance.authenticatedToggle.isOn);
        Assert.Equal(0, PlayerPrefs.GetInt("authenticated"));
        Assert.False(GooglePlayGamesHelper.isBusy);
        // With no toggle assigned, a sign-in still answers and stores its flag.
        GooglePlayGamesHelper.instance.authenticatedToggle = null;
        bool? signedIn = null;
        GooglePlayGamesHelper.instance.SignIn(ok => signedIn = ok);
        t.Run(1);
        // Both values are checked in one tuple: (true, 1) for Alice and (false, 0) for null.
        Assert.Equal((player != null, player != null ? 1 : 0), (signedIn, PlayerPrefs.GetInt("authenticated")));
        // Only a failed sign-in continues: it shows the toast, and the leaderboard posts no score.
        if (player != null) return;
        Assert.Equal(LocalizationHelper.Key("UnableToLoadGame"), UIToast.instance.message.text);
        Press(t, "buttonLeaderboard");
        Assert.DoesNotContain(HostLog.lines, l => l.StartsWith("[GooglePlayGames] score"));
    }

    [Theory]
    [InlineData(5, 2, 5)]
    [InlineData(5, 9, 9)]
    public void SignInTakesTheCloudWithMorePerfectsElseSavesTheLocalData(int cloud, int local, int merged)
    {
        var t = Start("Alice");
        User.totalPerfect = cloud;
        User.vip = true;
        Press(t, "buttonGooglePlay");
        // Each Cloud call performs a separate load, and the first sign-in has already pushed the
        // local data (5 perfects, vip) to the cloud.
        Assert.Equal((cloud, true), (Cloud(t).totalPerfect, Cloud(t).vip));
        Assert.False(GooglePlayGamesHelper.isBusy);
        Press(t, "buttonGooglePlay");
        Assert.False(GooglePlayGamesHelper.IsAuthenticated());

        // After signing out, the local count diverges: 2 keeps the cloud's 5, while 9 beats 5 and
        // is saved back to the cloud.
        User.totalPerfect = local;
        Press(t, "buttonGooglePlay");
        Assert.True(GooglePlayGamesHelper.IsAuthenticated());
        Assert.Equal(merged, User.totalPerfect);
        Assert.Equal(merged, Cloud(t).totalPerfect);
    }

    // Another device saves every stage unlocked, later or earlier than this device's save.
    [Theory]
    [InlineData(1, true)]
    [InlineData(-1, false)]
    public void CloudLoadResolvesAConflictByTimeThenTakesMoreUnlockedStages(int otherDeviceHours, bool replaced)
    {
        var t = Start("Alice");
        Press(t, "buttonGooglePlay");
        Press(t, "buttonCloudSave");
        var file = Path.Combine(t.data, "PlayGamesSavedGames.json");
        // Single throws unless the file holds exactly one slot.
        var slot = (JObject)JObject.Parse(File.ReadAllText(file)).Properties().Single().Value;
        // Casting the token to byte[] decodes the base64 string that Json.NET stores for byte
        // arrays.
        var other = JObject.Parse(Encoding.ASCII.GetString((byte[])slot["data"]));
        foreach (var s in other["stages"]) s["unlock"] = 1;
        slot["data"] = Encoding.ASCII.GetBytes(other.ToString(Formatting.None));
        // Raising the version makes the next load report a conflict, and the modified time then
        // decides it: +1 hour replaces the local stages, -1 hour keeps them.
        slot["version"] = (int)slot["version"] + 1;
        slot["modified"] = DateTime.Now.AddHours(otherDeviceHours);
        // slot.Parent is its JProperty, and that property's parent is the root object, which is
        // rewritten whole.
        File.WriteAllText(file, slot.Parent.Parent.ToString());
        int before = User.stages.Count(x => x.unlock == 1);

        Press(t, "buttonCloudLoad");
        Assert.Contains(HostLog.lines, l => l.StartsWith("[GooglePlayGames] conflict"));
        Assert.Equal(replaced ? User.stages.Count : before, User.stages.Count(x => x.unlock == 1));
        Assert.False(GooglePlayGamesHelper.isBusy);
    }

    [Fact]
    public void LeaderboardSignsInAndShowsTheScoreAndAchievementsCountProgress()
    {
        var t = Start("Alice");
        User.totalPerfect = 7;
        // Three stages, each with rank 3 and 2 plays, give the expected steps 3, 9 (3×3) and 6
        // (3×2).
        foreach (var s in User.stages.Take(3)) { s.unlock = 1; s.rank = 3; s.totalPlay = 2; }
        Press(t, "buttonLeaderboard");
        Assert.Contains("[GooglePlayGames] leaderboard YOUR_LEADERBOARD_PERFECT_ID: Alice 7", HostLog.lines);

        Press(t, "buttonAchievements");
        // For example, "SHOW_OFF_ID +9" is expected as "YOUR_ACHIEVEMENT_SHOW_OFF_ID +9 = 9
        // steps".
        foreach (var step in new[] { "WAY_SERIES_ID +3", "WAY_TRILOGY_ID +3", "FLAWLESS_ID +3", "SHOW_OFF_ID +9", "SHINE_BRIGHT_ID +6" })
            Assert.Contains("[GooglePlayGames] achievement YOUR_ACHIEVEMENT_" + step + " = " + step.Split('+')[1] + " steps", HostLog.lines);
        Assert.Contains(HostLog.lines, l => l.StartsWith("[GooglePlayGames] achievements:"));
    }

    [Theory]
    [InlineData("admin@example.com", true)]
    [InlineData("player@example.com", false)]
    [InlineData(null, false)]
    public void EditTrackOpensTheEditorOnlyForAnAdmin(string email, bool opens)
    {
        var t = Start(null);
        // Admin status depends only on whether the Facebook email appears in GameConfig.admin, so
        // a null email is never admin.
        HostSettings.facebookUser = email;
        GameUIManager.GameConfig.admin = new List<string> { "admin@example.com" };
        Press(t, "buttonEditTrack");
        Assert.Equal(opens, t.game.popupTrackEditor.GetComponent<UIAnimation>().state == UIAnimation.State.IsShow);
        if (opens) Assert.Contains("name: The Dubsteps", t.game.popupTrackEditor.fieldsText.text);
        else Assert.Equal("You're NOT admin...", UIToast.instance.message.text);
        // The back key closes the popup on top first.
        t.scene.Command("back");
        t.Run(1);
        // The editor is always hidden after back. Settings stays shown only when the editor had
        // opened, because otherwise settings was the top popup and back closed it.
        Assert.Equal((UIAnimation.State.IsHide, opens), (t.game.popupTrackEditor.GetComponent<UIAnimation>().state, t.game.popupSettings.state == UIAnimation.State.IsShow));
    }

    [Fact]
    public void FacebookLoginShareInviteAndLogout()
    {
        var t = Start(null);
        HostSettings.facebookUser = "player@example.com";
        GameUIManager.GameConfig.admin = new List<string> { "player@example.com" };
        // All four presses run with a user set, so login, share and invite each succeed before
        // logout.
        foreach (var button in new[] { "buttonFacebookLogin", "buttonFacebookShare", "buttonFacebookInvite", "buttonFacebookLogout" })
            Press(t, button);
        Assert.False(FB.IsLoggedIn || FacebookHelper.instance.isAdmin || FacebookHelper.userData != null);
        HostSettings.facebookUser = null;
        Press(t, "buttonFacebookLogin");
        // The filter keeps these lines in log order, ending with the failed login that had no
        // user.
        Assert.Equal(new[] { "[Facebook] Login: True", "[Facebook] Share: True", "[Facebook] Invite: True", "[Facebook] Login: False" },
            HostLog.lines.Where(l => l.StartsWith("[Facebook] Login:") || l.StartsWith("[Facebook] Share:") || l.StartsWith("[Facebook] Invite:")));
    }
}
