/*
 * Boots the game and checks the stage cards, the music preview when a side card is tapped, the
 * language choice and its toggles, that every localization key read by the code exists in both
 * language files, track writes to the content database and AssetBundlesHelper's download cache.
 * Most tests drive the scene through Command and Press, then run frames with Run before asserting;
 * waits on background work go through BootTests.Until so frames are paced in real time. Cards
 * reads each list view's StageViewSnap in list order, so card indexes match currentIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ContentTests
{
    static List<StageViewSnap> Cards(TestGame t) => t.scene.stageList.uiListView.views.Select(x => x.GetComponent<StageViewSnap>()).ToList();

    [Fact]
    public void StageCardsAreDrawnFromTheirTrackAndStage()
    {
        var t = new TestGame().Boot();
        var cards = Cards(t);
        // Card 0 is the rating card: its glyph and texts are fixed, and it shows no number.
        Assert.Equal(("Rate us", "Thank you!", "\ue00a"), (cards[0].titleTextLeft.text, cards[0].statusTextLeft.text, cards[0].isLockedIcon.text));
        Assert.False(cards[0].numbText.gameObject.activeSelf);

        cards[1].stage.perfect = 85;
        cards[1].stage.rank = 2;
        // Card 2 gets an unlockTemp an hour in the future and, after ResetView redraws, is drawn
        // with its title and perfect text.
        cards[2].stage.unlockTemp = DateTime.Now.AddHours(1).Ticks;
        StageListView.ResetView();
        // Card 1 is read through its right-hand texts while the other cards use the left-hand
        // ones; rank 2 picks rankStage[2] as its sprite.
        Assert.Equal(("The Dubsteps", "85% perfect", "1"), (cards[1].titleTextRight.text, cards[1].statusTextRight.text, cards[1].numbText.text));
        Assert.True(cards[1].imageRank.gameObject.activeSelf && cards[1].numbText.gameObject.activeSelf);
        Assert.Same(StageListView.instance.rankStage[2], cards[1].imageRank.sprite);
        Assert.Equal(("Renegade", "0% perfect"), (cards[2].titleTextLeft.text, cards[2].statusTextLeft.text));

        // Cards 3 and 4 are locked with different icons, and a locked card hides its number and
        // both status texts.
        foreach (var (card, icon) in new[] { (cards[3], "\ue8b2"), (cards[4], "\ue1f6") })
        {
            Assert.Equal(icon, card.isLockedIcon.text);
            Assert.True(card.isLockedIcon.gameObject.activeSelf);
            Assert.False(card.numbText.gameObject.activeSelf || card.statusTextLeft.gameObject.activeSelf || card.statusTextRight.gameObject.activeSelf);
        }
        Assert.Equal("   Club", cards[4].titleTextLeft.text);
        Assert.Equal(("Get more", "Love it?"), (cards[6].titleTextLeft.text, cards[6].statusTextLeft.text));

        // A stage with numb 11 fills card 6 with "To be continued" and hides its status, and
        // FillData still reports true.
        Assert.True(cards[6].FillData(new Stage { numb = 11 }));
        Assert.Equal("To be continued", cards[6].titleTextLeft.text);
        Assert.False(cards[6].statusTextLeft.gameObject.activeSelf);
    }

    [Fact]
    public void TappedSideCardScrollsIntoFocusAndPreviewsItsMusic()
    {
        var t = new TestGame().Boot();
        var music = UIManager.instance.musicAudioSource;
        // Only log lines written after this point are checked for exceptions.
        int lines = HostLog.lines.Count;
        Assert.Equal("TheDubstepsfull_Melderia", music.clip.name);
        // Each row is card, expected curTrack id and expected clip: card 0 keeps the previous
        // track, card 6 sets an empty id yet leaves the previous clip playing, and every tap
        // leaves music playing.
        foreach (var (card, track, clip) in new[] { (3, "EDM_Atracto_Melderia", "EDM_Atracto_Melderia"), (0, "EDM_Atracto_Melderia", "EDM_Atracto_Melderia"),
            (6, "", "EDM_Atracto_Melderia"), (2, "Renegade_Melderia", "Renegade_Melderia") })
        {
            t.scene.Command("card " + card);
            t.Run(1f);
            Assert.Equal((card, track, clip), (t.scene.stageList.uiListView.currentIndex, GameUIManager.curTrack.id, music.clip.name));
            Assert.True(music.isPlaying);
        }
        Assert.DoesNotContain(HostLog.lines.Skip(lines), x => x.StartsWith("[Exception]"));
    }

    [Theory]
    [InlineData(SystemLanguage.English, null, "en-UK")]
    [InlineData(SystemLanguage.Vietnamese, null, "vi-VN")]
    [InlineData(SystemLanguage.Vietnamese, "en-UK", "en-UK")]
    [InlineData(SystemLanguage.German, null, "en-UK")]
    public void LanguageStartsFromTheSystemOrTheSavedChoiceAndSwitchesByToggle(SystemLanguage system, string saved, string expected)
    {
        var t = new TestGame(data =>
        {
            HostSettings.systemLanguage = system;
            if (saved != null) PlayerPrefs.SetString("localize", saved);
        }).Boot();
        // The first pass checks the starting language; the second presses the other language's
        // toggle and checks that toggles, cards and localized texts all switched.
        foreach (var language in new[] { expected, expected == "en-UK" ? "vi-VN" : "en-UK" })
        {
            if (language != expected)
            {
                t.scene.Press(language);
                t.Run(1f);
            }
            var vi = language == "vi-VN";
            Assert.Equal(language, LocalizationHelper.instance.localize);
            Assert.Equal(new[] { !vi, vi }, LocalizationHelper.instance.languagesToggle.Select(x => x.isOn));
            Assert.Equal(vi ? "Đánh giá chúng tôi" : "Rate us", Cards(t)[0].titleTextLeft.text);
            Assert.Equal(vi ? "0% hoàn hảo" : "0% perfect", Cards(t)[1].statusTextRight.text);
            Assert.Equal(vi ? "Đang tải, vui lòng chờ..." : "Loading, please wait...",
                t.scene.root.GetComponentsInChildren<UITextLocalized>(true).First(x => x.key == "LoadingPleaseWait").text.text);
        }
        Assert.Equal(1, t.scene.stageList.uiListView.currentIndex);
        // Resetting data through settings and booting again must not leave the status text on the
        // processing message.
        foreach (var name in new[] { "buttonSettings", "buttonResetData", "buttonOK" }) { t.scene.Press(name); t.Run(1f); }
        t.Boot();
        Assert.NotEqual(LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait"), t.game.textStatus.text);
    }

    [Fact]
    public void EveryKeyTheCodeReadsIsInBothLanguageFiles()
    {
        var t = new TestGame().Boot();
        // Keys come from Key("...") calls with a literal argument anywhere in src, the
        // perfectMesList_ messages from 0 to maxPerfectRank (maxPerfectRank + 1 keys, so 0 to 3
        // for a maximum of 3) and every UITextLocalized in the scene, inactive ones included; keys
        // built at run time are not seen by the regex.
        var keys = Directory.GetFiles(Path.Combine(Root(), "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\\bKey\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value))
            .Concat(Enumerable.Range(0, t.scene.map.player.maxPerfectRank + 1).Select(i => "perfectMesList_" + i))
            .Concat(t.scene.root.GetComponentsInChildren<UITextLocalized>(true).Select(x => x.key)).Distinct().ToList();
        // A known key must be found, so a broken scan cannot pass with an empty list.
        Assert.Contains("NoInternetNotice", keys);
        foreach (var language in new[] { "en-UK", "vi-VN" })
        {
            var file = JsonUtility.FromJson<LocalizationData>(File.ReadAllText(Path.Combine(HostSettings.resourcesPath, language + ".json")));
            Assert.Empty(keys.Except(file.items.Select(x => x.key)));
        }
    }

    [Fact]
    public void TrackWritesAndRemovalsReachTheContentDatabase()
    {
        var t = new TestGame().Boot();
        var file = Path.Combine(t.data, "database.json");
        FirebaseStatus? status = null;
        // Starts a coroutine and waits until its callback sets status, or only the first paced
        // check when no answer is expected, then runs half a second more so late callbacks can
        // arrive.
        void Run(IEnumerator call, bool answers = true)
        {
            status = null;
            t.game.StartCoroutine(call);
            BootTests.Until(t, () => status != null || !answers);
            t.Run(0.5f);
        }
        Action<FirebaseStatus, string> result = (s, m) => status = s;
        var song = new Track { index = 7, id = "song", name = "Song", artist = "Someone", source = "song.mp3", note = "song.mid",
            urlAudio = "http://127.0.0.1/song.mp3", isPublished = true, updateTime = "2024-05-01", speed = 0.2f, smoothCam = 9 };

        // Before StartInitialize the write neither answers nor creates the database file.
        Run(FirebaseHelper.SetGameContent(song, result), false);
        Assert.Null(status);
        Assert.False(File.Exists(file));

        FirebaseHelper.StartInitialize();
        foreach (var track in new[] { song, new Track { index = 8, id = "other" } })
        {
            Run(FirebaseHelper.SetGameContent(track, result));
            Assert.Equal(FirebaseStatus.IsCompleted, status);
        }
        // Tracks live under the node named by gameContent, keyed by track id; artist, source and
        // note must not be written.
        JToken Node() => JObject.Parse(File.ReadAllText(file))[FirebaseHelper.instance.gameContent];
        var saved = Node()["song"];
        Assert.Equal(("Song", "http://127.0.0.1/song.mp3", 7, true, "2024-05-01", 0.2f, 9),
            ((string)saved["name"], (string)saved["urlAudio"], (int)saved["index"], (bool)saved["isPublished"], (string)saved["updateTime"], (float)saved["speed"], (int)saved["smoothCam"]));
        Assert.Null(saved["artist"] ?? saved["source"] ?? saved["note"]);

        Run(FirebaseHelper.RemoveGameContent(song, result));
        Assert.Equal(FirebaseStatus.IsCompleted, status);
        Assert.Equal(new[] { "other" }, Node().Children<JProperty>().Select(x => x.Name));

        // A write that ends after the time-out is reported once, as TimeOut.
        int calls = 0;
        FirebaseHelper.instance.timeOut = 0.5f;
        // While the test holds the lock on FirebaseDatabase.DefaultInstance, Run waits for the
        // time-out's answer; the next lines wait for the track to reach the file and leave time
        // for a second callback.
        lock (Firebase.Database.FirebaseDatabase.DefaultInstance)
            Run(FirebaseHelper.SetGameContent(song, (s, m) => { calls++; result(s, m); }));
        BootTests.Until(t, () => File.ReadAllText(file).Contains("\"song\""));
        Thread.Sleep(200);
        t.Run(0.5f);
        Assert.Equal((FirebaseStatus.TimeOut, 1), (status, calls));
    }

    [Fact]
    public void AssetBundlesHelperDownloadsCachesAndDeletes()
    {
        // online: true lets transfers to the loopback FileServer go through; the stub's
        // HttpTransfer refuses every host when offline.
        var t = new TestGame(online: true).Boot();
        var zip = new MemoryStream();
        // The zip served as /bundle holds one entry, Levels/level1.txt, containing road.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("Levels/level1.txt").Open())) writer.Write("road");
        var files = new Dictionary<string, byte[]> { ["/a.wav"] = File.ReadAllBytes(Path.Combine(HostSettings.resourcesPath, "Sounds", "get_star_1.wav")),
            ["/a.mid"] = new byte[] { 1, 2, 3 }, ["/bundle"] = zip.ToArray() };
        using var server = new FileServer(files);
        var url = server.url;
        var ab = AssetBundlesHelper.instance;
        (object asset, int status) Call(Action<Action<object, int>> call)
        {
            (object, int)? r = null;
            // Call passes a callback that records the asset and status, then paces frames until it
            // fires.
            call((a, s) => r = (a, s));
            BootTests.Until(t, () => r != null);
            return r.Value;
        }
        const int done = (int)AssetBundleStatus.Done;

        var clip = Call(cb => ab.GetContent<AudioClip>(url + "a.wav", "a.wav", cb));
        Assert.Equal(done, clip.status);
        Assert.True(((AudioClip)clip.asset).length > 0 && ab.IsCached("a.wav"));
        foreach (var from in new[] { "a.mid", "moved" })
        {
            // The second pass asks an unserved URL for the same name and still gets the bytes, so
            // a cached name is answered without downloading.
            var midi = Call(cb => ab.GetContent<byte[]>(url + from, "a.mid", cb));
            Assert.Equal(done, midi.status);
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])midi.asset);
        }
        // An uncached name at an unserved URL gives UrlNotFound and no asset; after Delete neither
        // name is cached.
        Assert.Equal((null, (int)AssetBundleStatus.UrlNotFound), Call(cb => ab.GetContent<byte[]>(url + "moved", "b.mid", cb)));
        ab.Delete("a.mid");
        Assert.False(ab.IsCached("a.mid") || ab.IsCached("b.mid"));

        // The entry is found from "Levels/Level1" though it is stored as "Levels/level1.txt", so
        // lookup ignores case and extension; the bundle is then cached for version 1 only.
        var level = Call(cb => ab.GetAsset<TextAsset>(url + "bundle", 1, "Levels/Level1", cb));
        Assert.Equal(("road", done), (((TextAsset)level.asset).text, level.status));
        Assert.True(ab.IsCached(url + "bundle", 1) && !ab.IsCached(url + "bundle", 2));
        Assert.Equal((int)AssetBundleStatus.AssetNotFound, Call(cb => ab.GetAsset<TextAsset>(url + "bundle", 1, "level2", cb)).status);
        Assert.Equal((int)AssetBundleStatus.AssetNull, Call(cb => ab.GetAsset<TextAsset>(url + "bundle", 1, "", cb)).status);
        var bundle = Call(cb => ab.GetAssetBundle(url + "bundle", 1, (b, s) => cb(b, s)));
        Assert.Equal(done, bundle.status);
        // Bundle asset names are reported lower-case with their extension.
        Assert.Equal(new[] { "levels/level1.txt" }, ((AssetBundle)bundle.asset).GetAllAssetNames());
        Assert.Equal((null, (int)AssetBundleStatus.UrlNotFound), Call(cb => ab.GetAssetBundle(url + "moved", 1, (b, s) => cb(b, s))));
    }

    /// <summary>
    /// CallerFilePath gives this source file's path, so two levels up from tests/GameTests is the
    /// folder holding src.
    /// </summary>
    static string Root([CallerFilePath] string path = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
}
