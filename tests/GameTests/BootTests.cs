/*
 * Drives a TestGame from a prepared data folder to the stage list and checks what a new or saved
 * player ends up with: user data, config and tracks merged from the local database.json, cached
 * song files, the logged user action and the focused card. The prepare callback writes files and
 * prefs before the game starts, and Paced runs real-time frames until the stages canvas shows,
 * then boots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class BootTests
{
    [Fact]
    public void NewPlayerBootsToTheStageListAndTheSavedDataLoadsBack()
    {
        // The database offers unlockDefault 3, yet the assertion below expects 1, so a brand-new
        // player does not take this remote value on its first boot.
        var t = Paced(new TestGame(data => File.WriteAllText(Path.Combine(data, "database.json"), "{\"config\": {\"unlockDefault\": 3}}"), true));
        var user = GameUIManager.UserData;
        Assert.Equal(1, GameUIManager.GameConfig.unlockDefault);
        Assert.Equal(7, user.tracks.Count);
        Assert.Equal(1, StageListView.instance.uiListView.currentIndex);
        Assert.Equal("The Dubsteps", GameUIManager.curTrack.name);
        Assert.Equal("FirstOpen", LogUserAction());
        Assert.Contains(user.ABtesting, new[] { "A", "B" });

        // Reading the save back under the same "UserData" key checks that plain fields, the A/B
        // group and the track order survive.
        user.totalPerfect = 42;
        GameUIManager.SaveUserData(false);
        var loaded = StorageHelper.LoadData<UserData>("UserData") as UserData;
        Assert.Equal(42, loaded.totalPerfect);
        Assert.Equal(user.ABtesting, loaded.ABtesting);
        Assert.Equal(user.tracks.Select(x => x.id), loaded.tracks.Select(x => x.id));
    }

    // Frames paced in real time, as the host runs them, so tasks off the frame loop finish within the game's time-outs.
    internal static void Until(TestGame t, Func<bool> condition) => t.RunUntil(() => { Thread.Sleep(16); return condition(); });

    static TestGame Paced(TestGame t)
    {
        Until(t, () => t.game.stagesCanvas.state == UIAnimation.State.IsShow);
        return t.Boot();
    }

    /// <summary>
    /// Last with a predicate throws when no LogUser event was logged, so a missing event fails the
    /// test instead of giving null.
    /// </summary>
    static string LogUserAction() => (string)Analytics.events.Last(e => e.name == "LogUser").data["action"];

    // A saved player of group A or B, last checked hoursAgo; the database holds the remote config and the content under node.
    [Theory]
    [InlineData("A", "contents_v5", true, 100, ",keep,same,Renegade_Melderia,new,", "111101")]
    [InlineData("B", "contents_v6", true, 100, ",keep,same,Renegade_Melderia,new,", "111101")]
    [InlineData("A", "contents", true, 100, ",keep,same,Renegade_Melderia,new,", "111101")]
    [InlineData("A", "contents_v5", true, 1, ",keep,same,Renegade_Melderia,hidden,gone,", "1101101")]
    [InlineData("A", "contents_v5", false, 100, ",keep,same,Renegade_Melderia,hidden,gone,", "1101101")]
    public void SavedPlayerMergesRemoteConfigAndContentWhenOnlineAndDue(string group, string node, bool online, int hoursAgo, string ids, string unlocks)
    {
        var t = Paced(new TestGame(data =>
        {
            UILogView.isDebugMode = false;
            PlayerPrefs.SetInt("BuildVersion", 1701010000);
            PlayerPrefs.SetString("StagesUnlock", "hidden|");
            var user = new UserData { ABtesting = group, lastPlayStage = 1 };
            user.gameConfig.lastCheck = DateTime.Now.AddHours(-hoursAgo).ToString();
            user.tracks = new List<Track> { Song(0, "keep"), Song(1, "same"), Song(2, "Renegade_Melderia"), Song(3, "hidden"), Song(4, "gone") };
            user.tracks[2].urlAudio = user.tracks[2].urlMidi = null;
            user.stages.Add(new Stage { id = "same", index = 1, rank = 2 });
            StorageHelper.SaveData<UserData>("UserData", user);
            foreach (var f in new[] { "keep.mp3", "keep.mid", "same.mp3" }) File.WriteAllText(Path.Combine(data, f), "cached");
            File.WriteAllText(Path.Combine(data, "database.json"), "{\"config\": {\"unlockDefault\": 3}, \"" + node + "\": ["
                + "{\"index\": 0, \"id\": \"keep\", \"isPublished\": true, \"urlAudio\": \"u\", \"urlMidi\": \"u\", \"updateTime\": \"2021-01-01\"},"
                + "{\"index\": 1, \"id\": \"same\", \"isPublished\": true, \"urlAudio\": \"u\", \"updateTime\": \"2020-01-01\"},"
                + "{\"index\": 2, \"id\": \"Renegade_Melderia\", \"isPublished\": true},"
                + "{\"index\": 3, \"id\": \"hidden\", \"isPublished\": false},"
                + "{\"index\": 4, \"id\": \"new\", \"isPublished\": true, \"smoothCam\": 0},"
                + "{\"index\": 5, \"id\": \"draft\", \"isPublished\": false}]}");
        }, online));

        // A fetch happened only in the rows whose ids include "new", a published entry that exists
        // only in the database; the 1-hour and offline rows keep the saved list.
        var fetched = ids.Contains("new");
        var cards = t.scene.stageList.uiListView.views.Select(x => x.GetComponent<StageViewSnap>()).ToList();
        // The leading and trailing commas come from the first and last cards, which carry no track
        // id.
        Assert.Equal(ids, string.Join(",", cards.Select(c => c.track.id)));
        // One unlock digit per card in ids order; a fetch drops hidden (unpublished) and gone (not
        // in the database) and leaves draft out.
        Assert.Equal(unlocks, string.Join("", cards.Select(c => c.stage.unlock)));
        Assert.Equal(fetched ? 3 : 1, GameUIManager.GameConfig.unlockDefault);
        Assert.Equal("Open", LogUserAction());
        Assert.Equal("same", GameUIManager.curTrack.id);
        // lastPlayStage is 1 in the save, and card 2 holds "same" in both the fetched and the
        // saved list.
        Assert.Equal(2, t.scene.stageList.uiListView.currentIndex);
        // keep's database updateTime 2021-01-01 differs from its saved 2020-01-01 and its cached
        // files are expected gone after a fetch; same's date matches, so same.mp3 stays.
        Assert.Equal(!fetched, File.Exists(Path.Combine(t.data, "keep.mp3")) && File.Exists(Path.Combine(t.data, "keep.mid")));
        Assert.True(File.Exists(Path.Combine(t.data, "same.mp3")));
        Assert.Equal(fetched ? "Renegade_Melderia.mid" : "old.mid", cards[3].track.note);
        // The database gives new a smoothCam of 0, yet its track is expected to read 5.
        if (fetched) Assert.Equal(5, cards[4].track.smoothCam);
    }

    /// <summary>
    /// Only index 2 gets a note that isn't id + ".mid", so the Renegade card shows whether a fetch
    /// replaced the saved old.mid.
    /// </summary>
    static Track Song(int index, string id) => new Track
    {
        index = index, id = id, name = id, isPublished = true, urlAudio = "u", urlMidi = "u",
        source = id + ".mp3", note = index == 2 ? "old.mid" : id + ".mid", updateTime = "2020-01-01"
    };
}
