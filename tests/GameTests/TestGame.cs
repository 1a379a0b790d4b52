using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh device and scene for each test, run frame by frame at 60 frames a second of game time.</summary>
public class TestGame
{
    public readonly Scene scene;
    public readonly string data;

    public GameUIManager game { get { return scene.game; } }

    // Downloads, database tasks and test servers run on the thread pool while frames run fast: keep threads at hand.
    static TestGame() { System.Threading.ThreadPool.SetMinThreads(64, 64); }

    /// <param name="prepare">writes files into the new data folder before the scene loads</param>
    public TestGame(Action<string> prepare = null, bool online = false, string identifier = "com.example.game")
    {
        EngineLoop.Reset();
        HostLog.echo = false;
        data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        HostSettings.persistentDataPath = data;
        HostSettings.online = online;
        HostSettings.identifier = identifier;
        HostSettings.advertisingId = "38a7c1f0-5b2e-4d19-9c6a-0f3e2b7d4a61";
        HostSettings.facebookUser = null;
        HostSettings.googlePlayer = null;
        HostSettings.systemLanguage = SystemLanguage.English;
        Settings.dataFolder = data;
        Settings.databaseFile = Path.Combine(data, "database.json");
        Settings.crossPromotionConfig = "file://" + Path.Combine(data, "cross-promotion.json");

        GameUIManager.UserData = null;
        GameUIManager.curStage = null;
        GameUIManager.curTrack = null;
        GameUIManager.curStageView = null;
        GameUIManager.curCharView = null;
        GameUIManager.curMapView = null;
        GameUIManager.isShowingPromotionCross = false;
        GameUIManager.newTrackUnlock = 0;
        UIManager.listPopup.Clear();
        UIManager.listNavigation.Clear();
        UIManager.listMenu.Clear();
        FirebaseHelper.infinityLifeGift = 0;
        FirebaseHelper.status = default;
        GameHelper.ironSourceInit = false;
        GooglePlayGamesHelper.isInitialized = false;
        GooglePlayGamesHelper.isBusy = false;
        Evvezo.CrossPromotion.InHouseCrossPromotion.onShowAds = Evvezo.CrossPromotion.InHouseCrossPromotion.onCloseAds = null;
        Evvezo.CrossPromotion.InHouseCrossPromotion.onClickAds = Evvezo.CrossPromotion.InHouseCrossPromotion.onResumeAppFromAds = null;
        Evvezo.CrossPromotion.InHouseCrossPromotion.onLogEvent = null;
        lock (HostLog.lines) HostLog.lines.Clear();
        ((System.Collections.IList)typeof(ToastPerfect).GetField("allToast", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();

        prepare?.Invoke(data);
        scene = Scene.Build();
    }

    public void Run(float seconds)
    {
        for (int i = 0; i < (int)Math.Ceiling(seconds * 60); i++) EngineLoop.Frame(1f / 60f);
    }

    /// <summary>Runs frames until the condition holds; fails the test after maxSeconds of game time.</summary>
    public void RunUntil(Func<bool> condition, float maxSeconds = 30f)
    {
        for (int i = 0; i < maxSeconds * 60; i++)
        {
            if (condition()) return;
            EngineLoop.Frame(1f / 60f);
        }
        Assert.Fail("Condition not reached in " + maxSeconds + "s of game time");
    }

    /// <summary>Boots to the stage list: splash gone, stage list shown and scrolled, boot's toast closed.</summary>
    public TestGame Boot()
    {
        RunUntil(() => game.splashCanvas.state == UIAnimation.State.IsHide && game.stagesCanvas.state == UIAnimation.State.IsShow
            && !scene.stageList.uiListView.isChanging);
        Run(1f);
        return this;
    }
}
