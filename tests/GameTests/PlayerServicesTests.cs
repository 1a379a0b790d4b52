/*
 * Checks the services around play through the TestGame harness: lives and their timers, temporary
 * and rank-based stage unlocks, the shop and its weekly discount, characters and maps unlocked by
 * stars, settings and debug switches, rating and sharing, push gifts and notifications, the beat
 * pulse of the centred card, and the start-up of the ad, analytics and messaging SDKs. Press taps
 * each named control and runs half a second after it, so each check sees its result. Most tests
 * read or change the shared UserData through User.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using ValuePotion;
using Xunit;

public class PlayerServicesTests
{
    static UserData User => GameUIManager.UserData;

    static StageViewSnap Card(TestGame t, int i) => t.scene.stageList.uiListView.views[i].GetComponent<StageViewSnap>();

    static TestGame Press(TestGame t, params string[] names)
    {
        foreach (var name in names) { t.scene.Press(name); t.Run(0.5f); }
        return t;
    }

    [Fact]
    public void LockedStageOpensForADayByRewardedVideoOnlyWhenOnline()
    {
        var t = new TestGame(online: true).Boot();
        var card = Card(t, 2);
        // The first command only centres card 2. Once the list stops moving, a second command on
        // that card opens the locked-card box.
        t.scene.Command("card 2");
        t.RunUntil(() => !t.scene.stageList.uiListView.isChanging);
        // Offline, the box's OK only shows a warning, and the stage stays locked.
        HostSettings.online = false;
        t.scene.Command("card 2");
        Assert.Equal(card.track.name.Trim(), t.game.popupMesBox.titleText.text);
        Press(t, "buttonOK");
        Assert.Equal(ToastType.Warning, UIToast.instance.toastType);
        Assert.Equal(0, card.stage.unlockTemp);

        HostSettings.online = true;
        t.scene.Command("card 2");
        Press(t, "buttonOK");
        // The unlock time is stored in ticks, about one day ahead, with a minute of slack for the
        // time the test itself takes.
        Assert.InRange(card.stage.unlockTemp, DateTime.Now.AddDays(1).AddMinutes(-1).Ticks, DateTime.Now.AddDays(1).Ticks);
        Assert.True(card.numbText.gameObject.activeSelf);
        // A temporary unlock spends no life.
        Assert.Equal(15, User.currentLife);
    }

    /// <summary>
    /// Rows: a previous stage at rank 2 unlocks the next one, and rank 1 does not. At rank 3, a
    /// temporary unlock still running for another day blocks it, while one that expired a day ago
    /// does not. An empty id gives no unlock. The second row also shows that the dropped entry's
    /// rank 3 plays no part.
    /// </summary>
    [Theory]
    [InlineData(2, 0, "a", 1)]
    [InlineData(1, 0, "a", 0)]
    [InlineData(3, 1, "a", 0)]
    [InlineData(3, -1, "a", 1)]
    [InlineData(3, 0, "", 0)]
    public void NextStageUnlocksByThePreviousStagesRank(int rank, int unlockDays, string id, int unlock)
    {
        GameUIManager.UserData = new UserData();
        // The entry of a track the content dropped keeps its old numb and rank.
        User.stages.Add(new Stage { numb = 1, id = "dropped", rank = 3, index = 4 });
        // Zero means no temporary unlock; otherwise the time is set one day ahead of or behind
        // now.
        User.stages.Add(new Stage { numb = 1, id = id, rank = rank, index = 1, unlockTemp = unlockDays == 0 ? 0 : DateTime.Now.AddDays(unlockDays).Ticks });
        User.tracks.Add(new Track { id = id, index = 1 });
        Assert.Equal(unlock, GameUIManager.CheckTrackUnlock(new Stage { numb = 2 }).unlock);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(60)]
    public void NoLivesOpensTheShopWhereAVideoGivesLives(long infinityLife)
    {
        var t = new TestGame(online: true).Boot();
        User.currentLife = 0;
        User.infinityLifeCountDown = infinityLife;
        t.scene.Command("card 1");
        // While an infinite life runs, the stage starts.
        if (infinityLife > 0) { Assert.Equal(AssetBundleStatus.Checking, t.game.loadStage); return; }
        t.Run(0.5f);
        // With no lives and no infinite life, the shop opens instead of the stage, and the load
        // stage stays Done, so nothing starts loading.
        Assert.Equal(UIAnimation.State.IsShow, t.game.popupIAP.GetComponent<UIAnimation>().state);
        Assert.Equal(AssetBundleStatus.Done, t.game.loadStage);

        // The shop's video refills lives to 15, after which the card starts loading.
        Press(t, "buttonWatchAdLife", "buttonCloseShop");
        Assert.Equal(15, User.currentLife);
        t.scene.Command("card 1");
        Assert.Equal(AssetBundleStatus.Checking, t.game.loadStage);
    }

    [Fact]
    public void LivesComeBackOverTimeUpToTheMaximum()
    {
        var t = new TestGame().Boot();
        var text = LifeCountdownHelper.instance.lifeText;
        User.currentLife = 3;
        User.currentLifeCountDown = 30;
        // With updateTime set 250 s back between background and foreground, the return counts that
        // time as passed.
        t.scene.Command("background");
        User.updateTime = DateTime.Now.AddSeconds(-250).ToString();
        t.scene.Command("foreground");
        // 250 s away turn 3 lives into 5 and leave 40 to 42 s on the life countdown.
        Assert.Equal(5, User.currentLife);
        Assert.InRange(User.currentLifeCountDown, 40, 42);

        User.currentLife = 14;
        User.infinityLifeCountDown = 100;
        // An infinite life of 100 s is used up within 1000 s. Lives then reach the maximum of 15,
        // and both countdowns end at zero.
        User.updateTime = DateTime.Now.AddSeconds(-1000).ToString();
        LifeCountdownHelper.instance.Check();
        Assert.Equal((15, 0, 0L), (User.currentLife, User.currentLifeCountDown, User.infinityLifeCountDown));

        User.currentLife = 14;
        User.currentLifeCountDown = 118;
        User.infinityLifeCountDown = 3;
        var shown = new List<string> { text.text };
        // Four seconds of 60 frames each. The text goes from 15 to the infinite countdown at 2 and
        // 1 s left, then back to 15 when it runs out, with neither timer left running.
        for (int i = 0; i < 4 * 60; i++)
        {
            EngineLoop.Frame(1f / 60f);
            if (shown.Last() != text.text) shown.Add(text.text);
        }
        Assert.Equal(new[] { "15", "∞  00:00:02", "∞  00:00:01", "15" }, shown);
        Assert.Equal((15, 0, 0L), (User.currentLife, User.currentLifeCountDown, User.infinityLifeCountDown));
    }

    [Fact]
    public void ShopPurchasesFailUnpaidAndGrantOncePaid()
    {
        var t = new TestGame().Boot();
        var shop = t.game.popupIAP;
        string[] buttons = { "buttonBuyLives", "buttonInfinity", "buttonRemoveAds", "buttonVip", "buttonRestore" };
        HostLog.lines.Clear();
        Press(t, "buttonShop");
        Press(t, buttons);
        // Of the five buttons, only restore reports no failed purchase. Nothing is restored while
        // nothing is paid.
        Assert.Equal(4, HostLog.lines.Count(x => x.StartsWith("IAP_Failed: ")));
        Assert.Equal(4, Analytics.events.Count(e => e.name == "IAP" && (string)e.data["action"] == "failed"));
        Assert.DoesNotContain(HostLog.lines, x => x.StartsWith("RestoreDone"));
        Assert.Equal((15, 0L, false, false), (User.currentLife, User.infinityLifeCountDown, User.removedAds, User.vip));

        // Once the product counts as paid, restore grants it, which removes ads and hides their
        // button.
        AppStore.SetPaidForTest("com.evvezo.db.remove_ads");
        Press(t, "buttonRestore");
        Assert.True(User.removedAds);
        Assert.False(shop.buttonRemoveAds.activeSelf);

        foreach (var id in new[] { "lives", "infinite_life", "vip" }) AppStore.SetPaidForTest("com.evvezo.db." + id);
        Press(t, "buttonBuyLives", "buttonInfinity");
        // Buying lives adds 50 to the 15 held. The infinite life lasts a day, with two seconds of
        // slack.
        Assert.Equal(65, User.currentLife);
        Assert.InRange(User.infinityLifeCountDown, 24 * 3600 - 2, 24 * 3600);
        Press(t, "buttonVip");
        Assert.True(User.vip && shop.isVip.activeSelf && !shop.buttonVip.activeSelf);
    }

    [Fact]
    public void WeeklyDiscountWindowAndItsCountdown()
    {
        var t = new TestGame().Boot();
        var shop = t.game.popupIAP;
        var config = GameUIManager.GameConfig;
        // DayOfWeek counts Sunday as 0, so adding days wraps with modulo 7.
        int today = (int)DateTime.Today.DayOfWeek;
        // Rows give how many days ahead the discount ends and how many hours it lasts. Ending
        // today with 48 h is on. Ending 3 days ahead is off with 48 h and on with 96. Ending 6
        // days ahead is off with 48 h and on with 200.
        foreach (var (days, hours, on) in new[] { (0, 48, true), (3, 48, false), (3, 96, true), (6, 48, false), (6, 200, true) })
        {
            config.discountEndDayOfWeek = (today + days) % 7;
            config.discountInHours = hours;
            Assert.Equal(on, shop.IsTimeOfDiscount);
        }
        User.vip = true;
        // A VIP user gets no discount window.
        Assert.False(shop.IsTimeOfDiscount);

        User.vip = false;
        Press(t, "buttonShop");
        Assert.True(shop.buttonVipDisCount.activeSelf && shop.vipGroup.activeSelf);
        // Blanking the text shows that the countdown rewrites it within half a second.
        shop.discountTimeText.text = "";
        t.Run(0.5f);
        Assert.Matches(@"end in -\d\d+:\d\d:\d\d$", shop.discountTimeText.text);
    }

    [Fact]
    public void CharactersUnlockByStarsNoticeOnceAndSelect()
    {
        var t = new TestGame().Boot();
        var list = CharacterListView.instance;
        var views = list.characterViewList;
        Press(t, "buttonCharacters");
        // Unlock costs in stars for the four character views; the first two cost nothing.
        Assert.Equal(new[] { 0, 0, 1, 3 }, views.Select(v => v.data.valueToUnlock));
        Assert.True(list.notice.activeSelf);
        Assert.Contains("0/1*", views[2].description.text);
        Assert.False(views[2].data.isUnlocked || views[2].characterToggle.interactable);
        // Opening the list once clears its notice.
        Press(t, "buttonCharacters");
        Assert.False(list.notice.activeSelf);

        // One star from stage 0 unlocks the third view, clears its description and brings the
        // notice back.
        User.stages[0].rank = 1;
        Press(t, "buttonCharacters");
        Assert.True(list.notice.activeSelf);
        Assert.Equal("", views[2].description.text);
        Press(t, "toggleCharacter_star");
        // The star toggle on view 2 selects character 1, becomes the current view and switches off
        // the previous toggle.
        Assert.Equal(1, User.currentChar);
        Assert.Same(views[2], GameUIManager.curCharView);
        Assert.False(views[1].characterToggle.isOn);
        Assert.Contains(Analytics.events, e => e.name == "CharacterSelect" && (string)e.data["id"] == "star");
        Assert.Contains("[FirebaseAnalytics] CharacterSelect {id=star}", HostLog.lines);

        // The random option can pick the last unlocked character too.
        Press(t, "toggleCharacter_random");
        Assert.Equal(-1, User.currentChar);
        // Over 100 random picks, the last unlocked index, chasUnlock - 1, must come up at least
        // once.
        Assert.Contains(CharacterListView.chasUnlock - 1, Enumerable.Range(0, 100).Select(_ => CharacterListView.charaterIndex));
    }

    [Fact]
    public void MapsShowUnlockTextNoticeOnceAndSelect()
    {
        var t = new TestGame().Boot();
        var list = MapListView.instance;
        var views = list.mapViewList;
        Press(t, "buttonMaps");
        Assert.True(list.notice.activeSelf);
        // The first map is open, the second needs 3 stars, and the third is not available yet.
        Assert.Equal(new[] { "", "collect\n<color=#FFCC00>0/3*</color>\nto unlock it", "coming soon" }, views.Select(v => v.description.text));
        Assert.False(views[1].data.isUnlocked || views[1].mapToggle.interactable);
        Press(t, "buttonMaps");
        Assert.False(list.notice.activeSelf);

        // Rank 3 on stage 0 gives the three stars the second map needs.
        User.stages[0].rank = 3;
        Press(t, "buttonMaps", "toggleMap_1");
        Assert.True(list.notice.activeSelf);
        Assert.Equal(1, User.currentMap);
        Assert.Same(views[1], GameUIManager.curMapView);
        Assert.False(views[0].mapToggle.isOn);
        Assert.Contains(Analytics.events, e => e.name == "MapSelect" && (string)e.data["id"] == "forest");
    }

    [Fact]
    public void SettingsAndDebugSwitches()
    {
        var t = Press(new TestGame().Boot(), "buttonSettings");
        // The slider value is kept in player prefs under "latency".
        t.scene.Command("slide sliderLatency 7.5");
        Assert.Equal(7.5f, PlayerPrefs.GetFloat("latency"));
        Press(t, "toggleBeatEffects");
        Assert.False(RhythmHelper.instance.onActionOnRhythm);
        Press(t, "toggleUnlockAll");
        // Unlock-all opens every stage, and switching it off locks again every stage with numb
        // above 1.
        Assert.All(User.stages, s => Assert.Equal(1, s.unlock));
        Assert.True(Card(t, 5).numbText.gameObject.activeSelf);
        Press(t, "toggleUnlockAll");
        Assert.All(User.stages.Where(s => s.numb > 1), s => Assert.Equal(0, s.unlock));

        // Cancel leaves content test off. The reset then clears the user data, and after the
        // reboot the latency is back to 5.
        Press(t, "toggleContentTest", "cancelButton");
        Assert.False(t.game.useContentTest);
        User.totalPerfect = 42;
        Press(t, "buttonResetData", "buttonOK");
        t.Boot();
        Assert.Equal(0, User.totalPerfect);
        Assert.Equal(5f, PlayerPrefs.GetFloat("latency"));

        // Confirming content test switches it on and returns to the splash, so the test boots
        // again to leave a normal game.
        Press(t, "buttonSettings", "toggleContentTest", "buttonOK");
        Assert.True(t.game.useContentTest);
        Assert.Equal(UIAnimation.State.IsShow, t.game.splashCanvas.state);
        t.Boot();
    }

    [Fact]
    public void RateFeedbackAndScreenshotShare()
    {
        // Cancelling the rate box only shows a notice. Confirming marks the user as rated and
        // opens the store page, and feedback opens an email draft.
        var t = Press(new TestGame().Boot(), "buttonSettings", "buttonRate", "cancelButton");
        Assert.Empty(Application.openedUrls);
        Assert.Equal(ToastType.Notice, UIToast.instance.toastType);
        Press(t, "buttonRate", "buttonOK", "buttonFeedback");
        Assert.True(User.isRated);
        Assert.Equal("http://play.google.com/store/apps/details?id=" + Application.identifier, Application.openedUrls[0]);
        Assert.StartsWith("mailto:feedback@studio.example?subject=Feedback%20from%20", Application.openedUrls[1]);

        // Sharing saves a screenshot in the data folder and passes its file URI to an Android
        // activity.
        t.game.popupGameOver.buttonShare.onClick.Invoke();
        t.Run(2f);
        Assert.Contains(AndroidJavaObject.calls, c => c.Contains("file://" + Path.Combine(t.data, "screenshot.png")));
        Assert.Contains(AndroidJavaObject.calls, c => c.Contains(".startActivity("));
    }

    [Fact]
    public void PushGiftsInfiniteLifeAtBootAndNowOpensUrlsAndNotificationsAreLogged()
    {
        var t = new TestGame();
        // The push arrives before boot, so the 3 h gift is granted at boot and logged as a
        // come-back.
        t.scene.Command("push infinityLife=3");
        t.Boot();
        Assert.InRange(User.infinityLifeCountDown, 3 * 3600 - 5, 3 * 3600);
        Assert.Contains(Analytics.events, e => e.name == "ComeBack" && (string)e.data["from"] == "Notification InfinityLifeGift: 3");

        User.infinityLifeCountDown = 0;
        HostLog.lines.Clear();
        // Next come a push gift with a link, a received and an opened notification, and both
        // permission answers. The gift adds 2 h, the pending gift count is cleared, and only the
        // pushed link is opened.
        foreach (var line in new[] { "push infinityLife=2 openUrl=http://127.0.0.1/news", "notify Hi; Got it; k=v", "open Hi; Opened", "permission Authorized", "permission Denied" })
        {
            t.scene.Command(line);
            t.Run(0.1f);
        }
        Assert.InRange(User.infinityLifeCountDown, 2 * 3600 - 1, 2 * 3600);
        Assert.Equal(0, FirebaseHelper.infinityLifeGift);
        Assert.Equal(new[] { "http://127.0.0.1/news" }, Application.openedUrls);
        // Opening a notification logs it as received as well, hence the second "Opened".
        Assert.Equal(new[] { "[OneSignal] HandleNotificationReceived: Got it", "[OneSignal] HandleNotificationReceived: Opened", "[OneSignal] HandleNotificationReceived: Opened",
            "[OneSignal] PromptForPushNotificationsReponse: True", "[OneSignal] Thanks for accepting notifications!",
            "[OneSignal] StateChanges.to.status: Authorized", "[OneSignal] StateChanges.to.status: Denied" },
            HostLog.lines.Where(x => x.StartsWith("[OneSignal]")));
    }

    [Fact]
    public void BeatsInTheMusicPulseTheCentredCard()
    {
        var t = new TestGame().Boot();
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        // Five seconds at 44.1 kHz, mono, 16-bit.
        int rate = 44100, n = rate * 5;
        // A size of -1 marks the WAVE tag, which is written with no size after it.
        foreach (var (tag, size) in new[] { ("RIFF", 36 + n * 2), ("WAVE", -1), ("fmt ", 16) })
        {
            w.Write(tag.ToCharArray());
            if (size >= 0) w.Write(size);
        }
        w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data".ToCharArray()); w.Write(n * 2);
        // The first 4410 samples (0.1 s) of every 22050 (0.5 s) carry a tone of 10 × 44100 / 4096
        // ≈ 108 Hz, and the rest is silence, so a burst comes twice a second.
        for (int i = 0; i < n; i++)
            w.Write((short)(i % (rate / 2) < rate / 10 ? 26000 * Math.Sin(2 * Math.PI * i * 10 / 4096) : 0));
        UIManager.instance.allMusics["beat"] = AudioClip.Decode("beat", wav.ToArray());
        UIManager.MusicPlay("beat");
        var source = UIManager.instance.musicAudioSource;
        t.RunUntil(() => source.clip.name == "beat");

        var rhythm = RhythmHelper.instance;
        var view = GameUIManager.curStageView;
        var offBeat = new List<float>();
        int beats = 0;
        float scale = 1f;
        // A beat counts as off-beat if it fires more than 0.25 s into a half-second period, away
        // from any tone burst.
        rhythm.OnRhythm.AddListener(() => { beats++; if (source.time % 0.5f > 0.25f) offBeat.Add(source.time); });
        Press(t, "buttonSettings", "toggleBeatEffects");
        t.Run(2f);
        // With beat effects off, two seconds give no beats at all.
        Assert.Equal((false, 0), (rhythm.onActionOnRhythm, beats));
        Press(t, "toggleBeatEffects", "buttonCloseSettings");
        beats = 0;
        int particles = view.particleOnBeat.emitted, bursts = rhythm.particleSystem.emitted;
        // Four seconds hold eight bursts. The 6 to 12 beats allowed leave room for detection, and
        // each beat must pulse the card 5 to 10 % larger, emit one card particle and emit at least
        // eight burst particles.
        for (int i = 0; i < 4 * 60; i++)
        {
            EngineLoop.Frame(1f / 60f);
            scale = Math.Max(scale, view.imageInSide.transform.localScale.x);
        }
        Assert.Empty(offBeat);
        Assert.InRange(beats, 6, 12);
        Assert.InRange(scale, 1.05f, 1.1f);
        Assert.Equal(beats, view.particleOnBeat.emitted - particles);
        Assert.True(rhythm.particleSystem.emitted - bursts >= beats * 8);
    }

    [Fact]
    public void SdkStartUpAnalyticsBannersAndSmallCalls()
    {
        HostLog.lines.Clear();
        var t = new TestGame(online: true).Boot();
        foreach (var line in new[] { "[AppsFlyer] Initialize: ", "[Tapstream] Create: YOUR_TAPSTREAM_ACCOUNT", "Applovin Initialized",
            "[OneSignal] Initialized!", "[FacebookSDK] IsLoggedIn='False' IsInitialized='True'", "[FirebaseHelper] OnTokenReceived" })
            Assert.Contains(line, HostLog.lines);
        Assert.Contains(HostLog.lines, x => x.StartsWith("[IronSource] Init  AppKey: "));

        AnalyticsHelper.instance.Event("Test", new Dictionary<string, object> { { "f", 1.5f }, { "n", 2 } });
        Assert.Contains(Analytics.events, e => e.name == "Test" && e.data.Count == 2);
        Assert.Contains("[FirebaseAnalytics] Test {f=1.5, n=2}", HostLog.lines);

        var ads = new AdContainer("c", new[] { 4, 7 });
        // Ads pop in the order given; after that the container is empty and a further pop gives
        // null.
        Assert.Equal((4, 7), (ads.PopAd().itemId, ads.PopAd().itemId));
        Assert.True(ads.isAdEmpty());
        Assert.Null(ads.PopAd());
        var banner = BannerView.CreateOn(t.game, new AdContainer("c", new[] { 1 }).PopAd(), new BannerPosition(BannerAlign.BottomCenter));
        HostLog.lines.Clear();
        // The banner must log an attach, a detach, and one more detach when it is destroyed.
        banner.Attach();
        banner.Detach();
        UnityEngine.Object.Destroy(banner);
        t.Run(0.1f);
        Assert.Equal(new[] { "[ValuePotion] AttachBannerView GameUIManager", "[ValuePotion] DetachBannerView GameUIManager",
            "[ValuePotion] DetachBannerView GameUIManager (destroyed)" }, HostLog.lines.Where(x => x.StartsWith("[ValuePotion]")));

        // Connectivity follows the host's online flag, and the helper's stage moves to
        // disconnected with it.
        Assert.True(ConnectionHelper.IsConnected);
        HostSettings.online = false;
        Assert.False(ConnectionHelper.IsConnected);
        Assert.Equal(ConnectionStage.IsDisconnected, ConnectionHelper.instance.stage);

        Assert.True(t.game.IsSameOrSubclassOf<MonoBehaviour>());
        Assert.False(t.game.IsSameOrSubclassOf<UIToast>());
        // A null component counts as a subclass of nothing.
        Assert.False(((Component)null).IsSameOrSubclassOf<Component>());
        var accordion = new GameObject("accordion").AddComponent<Accordion>();
        // Adding an Accordion also adds a vertical layout group, a content size fitter and a
        // toggle group.
        Assert.True(accordion.GetComponent<VerticalLayoutGroup>() && accordion.GetComponent<ContentSizeFitter>() && accordion.GetComponent<ToggleGroup>());
    }
}
