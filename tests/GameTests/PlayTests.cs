/*
 * Drives whole runs of the built-in track through the TestGame harness. Play opens or restarts a
 * stage, then taps each turn at a chosen offset from its time, or stops tapping so that a turn is
 * missed. The PlayTests cases use it to check scoring, judging, game-over ranks, pausing,
 * continues, the end-of-run countdown, ads and the back key. Every helper steps frames until a
 * condition holds, so the assertions see the state right after it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Plays the centred card (The Dubsteps: 72 turns 0.5 s apart, checkpoints at turns 21, 43 and 71).</summary>
static class Play
{
    public static TestGame Open(bool online = false)
    {
        var t = new TestGame(online: online).Boot();
        Start(t);
        return t;
    }

    public static void Start(TestGame t)
    {
        // Commands the card that is already centred, so calling this again restarts the same
        // stage.
        t.scene.Command("card " + StageListView.instance.uiListView.currentIndex);
        t.RunUntil(() => t.game.loadStage == AssetBundleStatus.Done && t.game.gamePlayCanvas.state == UIAnimation.State.IsShow);
    }

    public static void Tap(TestGame t)
    {
        t.scene.Command("tap");
        // A hundredth of a second lets the tap be handled before the caller reads the player's
        // state.
        t.Run(0.01f);
    }

    /// <summary>Taps every turn (late by `late` seconds) until turn `upTo` is next (or the run ends).</summary>
    public static void PlayTo(TestGame t, int upTo, float late = -0.01f)
    {
        var map = t.scene.map;
        var p = map.player;
        // A run that has not begun is started by one tap once touch is allowed, and that tap takes
        // turn 0.
        if (!p.isStart)
        {
            t.RunUntil(() => p.isCanTouch);
            Tap(t);
        }
        // Because the loop stops before turn upTo without tapping it, Die can pass the turn to
        // miss as upTo and then simply wait.
        while (p.isStart && p.nextTurn < upTo)
        {
            float turn = map.turns[p.nextTurn];
            // The latency setting moves every tap later. With the default late of -0.01, each tap
            // lands 10 ms before the turn as heard.
            t.RunUntil(() => p.clock >= turn + late + t.game.latencySlider.GetValueScaled());
            Tap(t);
        }
    }

    public static void Die(TestGame t, int missed)
    {
        PlayTo(t, missed);
        t.RunUntil(() => t.game.popupGameOver.anim.state == UIAnimation.State.IsShow);
    }

    public static bool Shown(Component c) => c.gameObject.activeSelf;
}

public class PlayTests
{
    [Fact]
    public void TapsOnTheBeatReachTheEndWithThreeStarsAndTheBestIsSaved()
    {
        var t = Play.Open();
        var map = t.scene.map;
        var over = t.game.popupGameOver;
        Assert.Equal(72, map.turns.Count);
        Assert.Equal("TheDubstepsfull_Melderia", UIManager.instance.musicAudioSource.clip.name);
        // Each checkpoint share is truncated to a whole percent before the comparison.
        Assert.Equal(new[] { 29, 60, 100 }, map.realCheckpointProcess.Select(x => (int)x));
        Play.Tap(t);
        // The starting tap already counts as turn 0, so the next turn is 1.
        Assert.Equal(1, map.player.nextTurn);

        Play.PlayTo(t, 10);
        Assert.Contains("perfect x10", t.scene.Screen());
        Assert.True(UIManager.instance.musicAudioSource.isPlaying);
        // 99 is past the 72 turns, so this keeps playing until the run ends by itself.
        Play.PlayTo(t, 99);
        t.RunUntil(() => Play.Shown(over.buttonNext));

        var stage = GameUIManager.curStage;
        // A clean run gives three stars, 100 % perfect and 100 % process, and a best score equal
        // to the 72 turns.
        Assert.Equal((3, 100, 100, 72), (stage.rank, stage.perfect, stage.process, stage.bestScore));
        Assert.Equal(5, map.player.maxPerfectRanksInGame);
        Assert.Same(over.rankImageList[3], over.rankImage.sprite);
        Assert.EndsWith("100% perfect", over.title.text);
        Assert.Equal("Perfect!", over.note.text);
        // Finishing leaves all 15 lives, while a death in AMissedTurnEndsTheRun leaves 14.
        Assert.Equal(15, GameUIManager.UserData.currentLife);
        var saved = (UserData)StorageHelper.LoadData<UserData>("UserData");
        Assert.Equal((3, 72L), (saved.stages.First(x => x.id == stage.id).rank, saved.totalPerfect));
    }

    [Fact]
    public void TapsAreJudgedByTheirShareOfTheGapAndOnlyTheBestBonusIsAPerfect()
    {
        var t = Play.Open();
        var p = t.scene.map.player;
        // Two bonus tiers: a default one, and a best one worth 3 that needs the tap within a 0.1
        // share of the gap. With turns 0.5 s apart, a tap 0.01 s early is a 0.02 share and earns
        // it, while one 0.09 s late is a 0.18 share and does not.
        GameUIManager.GameConfig.pointBonus = new[] { new PointBonus(), new PointBonus { score = 3, range = 0.1f } };
        Play.PlayTo(t, 5);
        Play.PlayTo(t, 10, 0.09f);
        // Five best-bonus taps give 15 points and the five late taps the other 5; the late taps
        // also leave the perfect streak at zero.
        Assert.Equal((20, 5, 0, 1), (p.score, p.perfectCount, p.perfectStreak, p.maxPerfectRanksInGame));
        // A tap 0.3 s before turn 10 does not take that turn: the next turn stays 10, and the run
        // goes on until the turn is missed.
        t.RunUntil(() => p.clock >= t.scene.map.turns[10] - 0.3f);
        Play.Tap(t);
        Assert.Equal((10, true), (p.nextTurn, p.isStart));
        t.RunUntil(() => !p.isStart);
        // The best score keeps the 20 reached before the run ended.
        Assert.Equal((20, 6), (GameUIManager.curStage.bestScore, GameUIManager.curStage.perfect));
    }

    [Fact]
    public void TapsAreJudgedOnTheMusicAsHeardAfterTheLatency()
    {
        var t = Play.Open();
        var p = t.scene.map.player;
        GameUIManager.GameConfig.pointBonus = new[] { new PointBonus(), new PointBonus { score = 3, range = 0.1f } };
        // With the slider at 10, PlayTo waits the scaled latency longer before each tap. Five
        // perfects in a row show that the judge applies the same shift.
        t.game.latencySlider.SetValue(10f);
        // This call only starts the run.
        Play.PlayTo(t, 1);
        Play.PlayTo(t, 6);
        Assert.Equal(5, p.perfectStreak);
    }

    /// <summary>
    /// Missing turn 10 ends the run before the checkpoint at turn 21: rank 0 and process 12, which
    /// needs 29 - 12 = 17 % more. Missing turn 22 passes that checkpoint: rank 1 and process 29,
    /// which needs 60 - 29 = 31 % more for the second star.
    /// </summary>
    [Theory]
    [InlineData(10, 0, 12, 17)]
    [InlineData(22, 1, 29, 31)]
    public void AMissedTurnEndsTheRunWithTheCheckpointsPassedAsRank(int missed, int rank, int process, int needMore)
    {
        var t = Play.Open();
        var over = t.game.popupGameOver;
        Play.Die(t, missed);
        t.Run(1f);

        var stage = GameUIManager.curStage;
        Assert.Equal((rank, process, 1L), (stage.rank, stage.process, stage.totalPlay));
        Assert.Same(over.rankImageList[rank], over.rankImage.sprite);
        Assert.EndsWith("Need " + needMore + "% more to get " + (rank + 1) + " stars", over.title.text);
        // A death costs one of the 15 lives.
        Assert.Equal(14, GameUIManager.UserData.currentLife);
        Assert.False(UIManager.instance.musicAudioSource.isPlaying);
    }

    [Fact]
    public void PauseByButtonBackKeyOrBackgroundStopsTheRunAndAPauseMidHopWaitsForTheLanding()
    {
        var t = Play.Open();
        var p = t.scene.map.player;
        var music = UIManager.instance.musicAudioSource;
        Play.PlayTo(t, 4);
        t.scene.Press("buttonPause");
        // A pause asked for mid-hop is only recorded at first. The pause itself follows once the
        // character lands, within half a second.
        Assert.True(p.waitForPause && !p.isPause);
        t.RunUntil(() => p.isPause, 0.5f);
        Assert.False(p.character.isJumping);

        // Each pair is one way to pause and its matching way to resume: the button (that pause was
        // already taken above), the back key, or sending the app to the background.
        foreach (var (pause, resume) in new[] { ("", "press buttonResume"), ("back", "back"), ("background", "press buttonResume") })
        {
            if (pause != "")
            {
                Play.PlayTo(t, p.nextTurn + 2);
                // Running 0.35 s after the last tap puts the pause partway to the next turn.
                t.Run(0.35f);
                t.scene.Command(pause);
            }
            t.Run(1f);
            float clock = p.clock;
            t.Run(2f);
            Assert.Equal((pause, true, true, false), (pause, p.isPause, t.game.resumeGroup.activeSelf, music.isPlaying));
            // The clock must not move at all while the run is paused.
            Assert.Equal(clock, p.clock);
            t.scene.Command(resume);
            t.Run(0.01f);
            Assert.True(!p.isPause && music.isPlaying && t.game.touchPanel.activeSelf);
        }
        // The pauses must not cost the run: it still ends with three stars.
        Play.PlayTo(t, 99);
        t.RunUntil(() => Play.Shown(t.game.popupGameOver.buttonNext));
        Assert.Equal(3, GameUIManager.curStage.rank);
    }

    [Fact]
    public void HomeFromAPausedRunLeavesTheNextRunItsPauseButton()
    {
        var t = Play.Open();
        Play.PlayTo(t, 4);
        t.scene.Press("buttonPause");
        t.RunUntil(() => t.scene.map.player.isPause, 0.5f);
        t.Run(1f);
        t.scene.Press("buttonHome");
        t.RunUntil(() => t.game.stagesCanvas.state == UIAnimation.State.IsShow);
        t.Run(1f);
        // Once home, the home button is gone from the screen. The next run must start showing the
        // pause button, not the resume one.
        Assert.DoesNotContain("buttonHome", t.scene.Screen());
        Play.Start(t);
        Assert.True(t.game.pauseGroup.activeSelf && !t.game.resumeGroup.activeSelf);
    }

    [Fact]
    public void ContinuesFromTheLastCheckpointAreFreeUntilAVideoIsAsked()
    {
        var t = Play.Open(online: true);
        // Cleared so the final log check sees only the ad lines from this test.
        HostLog.lines.Clear();
        var map = t.scene.map;
        var p = map.player;
        var over = t.game.popupGameOver;
        for (int i = 0; i < 4; i++)
        {
            // Turn 25 lies past the checkpoint at turn 21, so each death can continue from there.
            Play.Die(t, 25);
            t.RunUntil(() => Play.Shown(over.buttonRebornByNone) || Play.Shown(over.buttonRebornByAds));
            // The first three continues are free; only the fourth asks for the rewarded video.
            Assert.Equal(i == 3, Play.Shown(over.buttonRebornByAds));
            t.scene.Press(i == 3 ? "buttonRebornByAds" : "buttonRebornByNone");
            t.RunUntil(() => over.anim.state == UIAnimation.State.IsHide && p.isCanTouch);
            Play.Tap(t);
            // After a continue, the clock restarts at the checkpoint turn's time, and the score
            // counts the 22 turns up to it.
            Assert.Equal((map.turns[21], 22, 22), (p.clock, p.nextTurn, p.score));
        }
        Assert.Contains(HostLog.lines, x => x.Contains("rewarded video") && x.EndsWith("shown"));
        // Each of the four deaths counts as a play.
        Assert.Equal(4, GameUIManager.curStage.totalPlay);
    }

    [Fact]
    public void TheCountdownEndsInBackRestartAndNextWithTheRatePromptAndTheNextStageUnlocked()
    {
        var t = Play.Open();
        var over = t.game.popupGameOver;
        var stage = GameUIManager.curStage;
        // Three plays of this stage are meant to bring up the rate prompt at the end.
        GameUIManager.GameConfig.countDieToRate = 3;
        // The entry of a track the content dropped stays in the list.
        GameUIManager.UserData.stages.Insert(1, new Stage { id = "dropped", index = 1, numb = 2 });
        // Missing turn 50, past the checkpoint at turn 43, unlocks the next stage in the user's
        // list, and a toast announces it.
        Play.Die(t, 50);
        Assert.Equal(1, GameUIManager.UserData.stages.First(x => x.id == "Renegade_Melderia").unlock);
        Assert.Equal("Unlocked “Renegade”...", UIToast.instance.message.text);
        // The popup's countdown may take up to 15 s before Next appears; alongside it are Back and
        // Restart, but no free continue.
        t.RunUntil(() => Play.Shown(over.buttonNext), 15f);
        Assert.True(Play.Shown(over.buttonBack) && Play.Shown(over.buttonRestart) && !Play.Shown(over.buttonRebornByNone));

        t.scene.Press("buttonRestart");
        Play.Die(t, 5);
        t.RunUntil(() => Play.Shown(over.buttonBack));
        // After a worse run, Next is not offered.
        Assert.False(Play.Shown(over.buttonNext));
        t.scene.Press("buttonBack");
        t.RunUntil(() => t.game.stagesCanvas.state == UIAnimation.State.IsShow && !StageListView.instance.uiListView.isChanging);
        // Back returns to a list centred on card 2, whose number text is shown.
        Assert.Equal(2, StageListView.instance.uiListView.currentIndex);
        Assert.True(StageListView.instance.uiListView.views[2].GetComponent<StageViewSnap>().numbText.gameObject.activeSelf);
        // The stage now has three plays, matching countDieToRate, so the rate box is open. Its OK
        // marks the user as rated and opens a link.
        Assert.Equal(3, stage.totalPlay);
        Assert.Equal(UIAnimation.State.IsShow, t.game.popupMesBox.contentAnim.state);
        t.scene.Press("buttonOK");
        Assert.True(GameUIManager.UserData.isRated);
        Assert.NotEmpty(Application.openedUrls);
    }

    [Fact]
    public void TheInterstitialShowsOnTheFifthDeath()
    {
        var t = Play.Open(online: true);
        HostLog.lines.Clear();
        for (int i = 1; i <= 5; i++)
        {
            Play.Die(t, 11);
            t.RunUntil(() => Play.Shown(t.game.popupGameOver.buttonRestart));
            t.Run(1f);
            // Only the fifth death logs a shown interstitial; the first four do not.
            Assert.Equal(i == 5, HostLog.lines.Any(x => x.Contains("interstitial") && x.EndsWith("shown")));
            t.scene.Press("buttonRestart");
            t.Run(1f);
        }
    }

    [Fact]
    public void TheBackKeyClosesTheTopLayerFirstAndLastAsksToQuit()
    {
        var t = Play.Open();
        var box = t.game.popupMesBox;
        Play.Die(t, 3);
        t.RunUntil(() => Play.Shown(t.game.popupGameOver.buttonBack));
        // Back on the game-over popup leaves the run for the stage list.
        Back(t);
        Assert.Equal(UIAnimation.State.IsShow, t.game.stagesCanvas.state);
        Assert.False(t.game.gameContent.activeSelf);

        t.scene.Press("buttonSettings");
        t.Run(1f);
        t.scene.Press("buttonResetData");
        t.Run(1f);
        // Each back closes only the top layer: first the reset box, then settings. On the bare
        // list, back opens the exit box, the next back closes it, and the exit box opened by the
        // last back is confirmed with OK.
        Back(t);
        Assert.Equal((UIAnimation.State.IsHide, UIAnimation.State.IsShow), (box.contentAnim.state, t.game.popupSettings.state));
        Back(t);
        Assert.Equal(UIAnimation.State.IsHide, t.game.popupSettings.state);
        Back(t);
        Assert.Contains("Exit game", t.scene.Screen());
        Back(t);
        Assert.Equal(UIAnimation.State.IsHide, box.contentAnim.state);
        Back(t);
        t.scene.Press("buttonOK");
        Assert.True(EngineLoop.quitRequested);
    }

    static void Back(TestGame t)
    {
        // One second lets each popup animation settle before the next check.
        t.scene.Command("back");
        t.Run(1f);
    }
}
