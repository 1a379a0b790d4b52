/*
 * Checks downloading a track before play. Each test boots the game, points the centred card's
 * audio and MIDI links at a local FileServer, opens the card and steps frames until either the
 * play screen or an error toast appears. Wav and Midi build the served files, so the turns,
 * checkpoints and clip length asserted here follow from their contents. The success test then
 * stops the server to show that a second start comes from the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NAudio.Midi;
using UnityEngine;
using Xunit;

public class LoadTests
{
    static byte[] Wav(int samples)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        // A standard RIFF/WAVE PCM header: a 16-byte fmt chunk, format 1, mono, 8000 Hz, 16000
        // bytes per second, 2-byte frames of 16 bits, then a silent data chunk. Wav(8000) is
        // therefore exactly one second long, the clip length asserted later.
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(samples * 2); w.Write(new byte[samples * 2]);
        return m.ToArray();
    }

    /// <summary>Notes every quarter (480 ticks), at 120 bpm, then from the fifth on at 60 bpm.</summary>
    static byte[] Midi(int notes)
    {
        var events = new MidiEventCollection(0, 480);
        events.AddTrack();
        events.AddEvent(new TempoEvent(500000, 0), 0);
        // Tempo is given in microseconds per quarter: 500000 means 120 bpm from the start, and
        // 1000000 means 60 bpm from tick 1920, the fifth quarter.
        events.AddEvent(new TempoEvent(1000000, 1920), 0);
        // With 8 notes, the starts fall at 0, 0.5, 1 and 1.5 s, then at 2, 3, 4 and 5 s after the
        // tempo change; these are the turns asserted in the first test.
        for (int i = 0; i < notes; i++) events.AddEvent(new NoteOnEvent(i * 480, 1, 60, 100, 240), 0);
        events.AddEvent(new MetaEvent(MetaEventType.EndTrack, 0, notes * 480 + 480), 0);
        var path = Path.GetTempFileName();
        MidiFile.Export(path, events);
        return File.ReadAllBytes(path);
    }

    // Downloads run in real time: each frame waits for them (the stall time-out counts frames' time).
    static void Until(TestGame t, Func<bool> done) => t.RunUntil(() => { Thread.Sleep(10); return done(); }, 60);

    static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
    {
        ["/a.wav"] = Wav(8000), ["/m.mid"] = Midi(8), ["/empty"] = new byte[0], ["/nonotes.mid"] = Midi(0)
    };

    /// <summary>Boots and gives the centred track the server's links, as the content database would.</summary>
    static TestGame Open(FileServer server, bool online, string audio, string midi)
    {
        var t = new TestGame(online: online).Boot();
        var track = GameUIManager.curTrack;
        track.urlAudio = server.url + audio;
        track.urlMidi = server.url + midi;
        // The cache file names come from these asset names, so the files checked after the
        // download are named after the track.
        track.source = GameUIManager.GetAssetName<AudioClip>(track);
        track.note = GameUIManager.GetAssetName<byte[]>(track);
        t.scene.Command("card 1");
        return t;
    }

    [Fact]
    public void TheCentredCardDownloadsItsTrackWithProgressCachesItAndOpensThePlayScreen()
    {
        var server = new FileServer(files);
        var t = Open(server, true, "a.wav", "m.mid");
        var texts = new HashSet<string>();
        Until(t, () =>
        {
            texts.Add(t.game.textStatus.text);
            return t.game.gamePlayCanvas.state == UIAnimation.State.IsShow;
        });
        Assert.Equal(AssetBundleStatus.Done, t.game.loadStage);
        Assert.Contains(texts, x => x.StartsWith("Downloading "));
        Assert.True(File.Exists(Path.Combine(t.data, "thedubstepsfull_melderia.mp3")) && File.Exists(Path.Combine(t.data, "thedubstepsfull_melderia.mid")));
        Assert.Equal(new[] { 0f, 0.5f, 1f, 1.5f, 2f, 3f, 4f, 5f }, t.scene.map.turns);
        Assert.Equal(new[] { 30, 60, 100 }, t.scene.map.realCheckpointProcess.Select(x => (int)Math.Round(x)));
        Play.Tap(t);
        var music = UIManager.instance.musicAudioSource;
        Assert.True(music.isPlaying && music.clip.length == 1f && music.clip.name == "thedubstepsfull_melderia");

        // With the server gone, starting the track again can only succeed from the cached files,
        // so eight turns show the cache was used.
        server.Dispose();
        t.scene.Press("buttonPause");
        t.Run(1f);
        t.scene.Press("buttonHome");
        t.RunUntil(() => t.game.stagesCanvas.state == UIAnimation.State.IsShow);
        Play.Start(t);
        Assert.Equal(8, t.scene.map.turns.Count);
    }

    [Theory]
    [InlineData(false, "a.wav", "m.mid", "Unable to load the game\nPlease send us this error report to help us fix it #2")]
    [InlineData(true, "none", "m.mid", "#3")]
    [InlineData(true, "stall", "m.mid", "#4")]
    [InlineData(true, "empty", "m.mid", "#999")]
    [InlineData(true, "a.wav", "cached", "Connection was lost\nPlease check your Internet connection and try again.")]
    [InlineData(true, "a.wav", "nonotes.mid", "#10")]
    public void ALoadFailureRollsBackToTheListWithItsError(bool online, string audio, string midi, string error)
    {
        using var server = new FileServer(files);
        var t = Open(server, online, audio, midi);
        // In the "cached" row an empty file sits where the MIDI would be cached; that row expects
        // a connection error and the removal of the bad file.
        var cache = Path.Combine(t.data, GameUIManager.curTrack.note);
        if (midi == "cached") File.WriteAllBytes(cache, new byte[0]);
        Until(t, () => UIToast.instance.toastType == ToastType.Error);
        // The extra second lets the roll-back finish before the list, the hidden game and the
        // reset progress bar are checked.
        t.Run(1f);
        Assert.EndsWith(error, UIToast.instance.message.text);
        Assert.Equal(UIAnimation.State.IsShow, t.game.stagesCanvas.state);
        Assert.False(t.game.gameContent.activeSelf || t.game.loadStageCanvas.gameObject.activeSelf);
        Assert.Equal(0f, t.game.imageLoad.fillAmount);
        if (midi == "cached") Assert.False(File.Exists(cache));
    }
}
