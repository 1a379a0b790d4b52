// The scene, as Unity would load it: the game's objects made from its own classes, their serialized fields
// filled, each UI element joined to the handler the scene gives it, then all woken in one activation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Evvezo.CrossPromotion;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the whole object tree in code under one root, then drives it with text commands and
/// reports what is on screen.
/// </summary>
public class Scene
{
    /// <summary>
    /// root stays inactive until the end of Build, so no component's Awake or OnEnable runs while
    /// fields are still being filled.
    /// </summary>
    public GameObject root;
    public GameUIManager game;
    public StageListView stageList;
    public MapRegenaration map;
    public InHouseCrossPromotion crossPromotion;
    public AdIronSourceVideoRewardHelper unlockVideo, lifeVideo, rebornVideo;

    /// <summary>
    /// Set first thing in Build, because the static Slider helper reads instance.game during Join.
    /// </summary>
    public static Scene instance;

    public static Scene Build()
    {
        var s = instance = new Scene();
        s.root = new GameObject("Scene");
        // Deactivated before any component is added, so everything below gets its references first
        // and wakes only at the SetActive(true) at the end.
        s.root.SetActive(false);
        var r = s.root.transform;

        Add<ConnectionHelper>(r);
        var localization = Add<LocalizationHelper>(r);
        var languages = Add<ToggleGroup>(r, "languages");
        // One toggle per language code, all in one ToggleGroup; each passes itself to
        // localization.LanguageToggle when its value changes.
        localization.languagesToggle = new[] { "en-UK", "vi-VN" }.Select(name =>
        {
            var toggle = NewToggle(languages.transform, name, localization.LanguageToggle);
            toggle.group = languages;
            return toggle;
        }).ToList();
        Add<UILogView>(r);
        var ui = Add<UIManager>(r);
        // Filled right away because the next line reads ui.musicAudioSource, which Fill creates
        // when it is unset.
        Fill(ui);
        var rhythm = Add<RhythmHelper>(r);
        rhythm.audioSource = ui.musicAudioSource;
        Add<FirebaseHelper>(r).url = Settings.databaseFile;
        Add<AssetBundlesHelper>(r);
        var gameHelper = Add<GameHelper>(r);
        gameHelper.androidAppId = Application.identifier;
        gameHelper.androidAppUrl = "https://play.google.com/store/apps/details?id=" + Application.identifier;
        Add<AnalyticsHelper>(r);
        var gpg = Add<GooglePlayGamesHelper>(r);
        gpg.saveName = "PlayerOnCloud";
        Add<FacebookHelper>(r).initAtStart = true;
        Add<LifeCountdownHelper>(r);
        s.map = Add<MapRegenaration>(r);
        s.unlockVideo = Add<AdIronSourceVideoRewardHelper>(r, "unlockVideo");
        s.lifeVideo = Add<AdIronSourceVideoRewardHelper>(r, "lifeVideo");
        s.rebornVideo = Add<AdIronSourceVideoRewardHelper>(r, "rebornVideo");
        s.crossPromotion = Add<InHouseCrossPromotion>(r);
        // Set uses reflection and also reaches non-public fields.
        Set(s.crossPromotion, "androidLink", Settings.crossPromotionConfig);
        Add<AppsFlyerHelper>(r);
        Add<OneSignalHelper>(r);
        Add<TapStreamHelper>(r);
        Add<ApplovinHelper>(r);
        Add<CRTest>(r);
        Add<DontDestroy>(r);

        var game = s.game = Add<GameUIManager>(r);
        // Each tuple names a public GameUIManager field. The UIAnimation child takes that name and
        // kind and is stored into the field by reflection. This GetField call finds only public
        // fields, so a misspelt name ends in a null reference.
        foreach (var (field, kind) in new[] { ("splashCanvas", UIAnimation.Kind.Navigation), ("stagesCanvas", UIAnimation.Kind.Navigation),
            ("gamePlayCanvas", UIAnimation.Kind.Navigation), ("menuTop", UIAnimation.Kind.Menu), ("menuBottom", UIAnimation.Kind.None),
            ("popupSettings", UIAnimation.Kind.Popup), ("popupAbout", UIAnimation.Kind.Popup) })
        {
            var anim = Add<UIAnimation>(game.transform, field);
            anim.kind = kind;
            typeof(GameUIManager).GetField(field).SetValue(game, anim);
        }
        // Popup puts a Popup-kind UIAnimation on the same object, which code later fetches with
        // GetComponent.
        game.popupGameOver = Popup<PopupGameOver>(game.transform, "popupGameOver");
        game.popupIAP = Popup<PopupIAP>(game.transform, "popupIAP");
        game.popupMesBox = Popup<PopupMesBox>(game.transform, "popupMesBox");
        game.popupTrackEditor = Popup<PopupTrackEditor>(game.transform, "popupTrackEditor");
        // Each rewarded video lives on the popup that offers it, so only that one hears the SDK's events (OnEnable/OnDisable).
        game.popupMesBox.videoReward = s.unlockVideo;
        s.unlockVideo.transform.SetParent(game.popupMesBox.transform);
        s.lifeVideo.transform.SetParent(game.popupIAP.transform);
        s.rebornVideo.transform.SetParent(game.popupGameOver.transform);
        game.loadStageCanvas = new GameObject("loadStageCanvas", typeof(CanvasGroup)).transform;
        game.loadStageCanvas.SetParent(game.transform);
        Set(game, "restoreButton", Add<UIButtonRestore>(game.popupIAP.transform, "buttonRestore"));
        // Runs after the explicit assignments above. Fill skips fields that are already set, so it
        // only creates what is still missing.
        Fill(game);

        s.stageList = Add<StageListView>(game.stagesCanvas.transform);
        s.stageList.uiListView = Add<UIListView>(s.stageList.transform, "uiListView");
        // The card template sits directly under root and is switched off after filling. It never
        // wakes, and Find and Screen, which see only active objects, pass over it.
        s.stageList.stageViewTemplate = Add<StageViewSnap>(s.root.transform, "stageView");
        Fill(s.stageList);
        s.stageList.stageViewTemplate.gameObject.SetActive(false);

        var toast = Add<UIToast>(r);
        toast.anim = Add<UIAnimation>(toast.transform, "toast");
        toast.message = Add<Text>(toast.anim.transform, "message");

        Add<TouchPanelEventScript>(game.touchPanel.transform);
        // Fill(game) created these as children of game; moving them under gamePlayCanvas makes
        // them active only while that canvas is.
        foreach (var t in new[] { game.pauseGroup, game.resumeGroup, game.touchPanel }) t.transform.SetParent(game.gamePlayCanvas.transform);
        game.resumeGroup.SetActive(false);
        game.imageLoad.fillAmount = 0f;
        game.touchPanel.SetActive(false);
        game.menuBottom.state = UIAnimation.State.IsShow;
        // menuBottom starts shown and is then active only while stagesCanvas is.
        game.menuBottom.transform.SetParent(game.stagesCanvas.transform);
        // Prefabs is inactive and outside root, so the toast template never wakes and neither the
        // Fill pass over root nor Find and Screen reach it.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        s.map.toastPerfectPrefab = Add<ToastPerfect>(prefabs.transform, "toastPerfect");
        s.map.toastPerfectPrefab.message = Add<Text>(s.map.toastPerfectPrefab.transform, "message");
        Add<Text>(game.gamePlayCanvas.transform, "perfectToast").gameObject.AddComponent<PerfectToast>();
        var characters = Add<CharacterListView>(game.menuBottom.transform, "characters");
        // The first view finds no ToggleGroup and adds one to characters, and later views reuse
        // it. All character toggles therefore share one group, and each change calls
        // characters.Seclect.
        characters.characterViewList = new[] { "random", "ball", "star", "comingsoon" }.Select(id =>
        {
            var view = Add<CharacterView>(characters.transform, "character_" + id);
            view.data = new CharacterData { id = id };
            view.characterToggle = NewToggle(view.transform, "toggleCharacter_" + id, _ => characters.Seclect());
            view.characterToggle.group = characters.GetComponent<ToggleGroup>() ?? characters.gameObject.AddComponent<ToggleGroup>();
            return view;
        }).ToList();
        var maps = Add<MapListView>(game.menuBottom.transform, "maps");
        // The index sets both the name and the unlock value: map_0 needs 0, map_1 needs 3 and
        // map_2 needs 6.
        maps.mapViewList = new[] { "city", "forest", "" }.Select((id, i) =>
        {
            var view = Add<MapView>(maps.transform, "map_" + i);
            view.data = new MapData { id = id, valueToUnlock = i * 3 };
            view.mapToggle = NewToggle(view.transform, "toggleMap_" + i, _ => maps.Seclect());
            view.mapToggle.group = maps.GetComponent<ToggleGroup>() ?? maps.gameObject.AddComponent<ToggleGroup>();
            return view;
        }).ToList();
        Button(game.menuBottom.transform, "buttonCharacters", characters.FillData);
        Button(game.menuBottom.transform, "buttonMaps", maps.FillData);
        foreach (var key in new[] { "LoadingPleaseWait", "ThankYouForPlayingOurGame" })
            Add<Text>(game.splashCanvas.transform, "text" + key).gameObject.AddComponent<UITextLocalized>().key = key;

        // Fills every component under root, inactive ones included, which covers helpers that were
        // added above but never filled; fields set earlier stay as they are. This has to run
        // before the lines below, which reach objects that Fill creates when nothing else set
        // them.
        foreach (var c in s.root.GetComponentsInChildren<MonoBehaviour>(true)) Fill(c);
        // Renamed and moved into the settings popup so that Press and Screen know it as
        // toggleBeatEffects.
        rhythm.toggleActionOnRhythm.name = "toggleBeatEffects";
        rhythm.toggleActionOnRhythm.transform.SetParent(game.popupSettings.transform);
        rhythm.toggleActionOnRhythm.onValueChanged.AddListener(_ => rhythm.ToggleOnActionOnRhythm());
        // On each beat, the stage, character and map views scale by 1.1 and the shop pulses.
        rhythm.OnRhythm.AddListener(() =>
        {
            game.ScaleStageView(1.1f);
            game.ScaleCharacterView(1.1f);
            game.ScaleMapView(1.1f);
            game.popupIAP.ScaleOnBeat();
        });
        var panelCR = Get<GameObject>(s.crossPromotion, "panelCR");
        // A part field may hold a Component or a GameObject, and the cast takes the transform
        // either way. Every part moves under panelCR, so hiding that one panel hides them all.
        foreach (var part in new[] { "imageCross", "panel", "panelVideo", "panelSpecialUIFront", "panelSpecialUIBack", "panelSpecialUIInstall" })
            (Get<UnityEngine.Object>(s.crossPromotion, part) is Component c ? c.transform : Get<GameObject>(s.crossPromotion, part).transform).SetParent(panelCR.transform);
        // The video player stays active to load while the panel is hidden; only its picture is on the panel.
        Get<VideoCrossPromotion>(s.crossPromotion, "videoCross").image.transform.SetParent(Get<RectTransform>(s.crossPromotion, "panelVideo"));
        // Gives imageCross a Button so Press can click it like any other element.
        Get<Image>(s.crossPromotion, "imageCross").gameObject.AddComponent<Button>();
        panelCR.SetActive(false);
        // Set after its listener was added, so if this changes the value, ToggleOnActionOnRhythm
        // runs before activation.
        rhythm.toggleActionOnRhythm.isOn = true;
        // Join runs while root is still inactive, so every handler is in place before the first
        // Awake or OnEnable.
        s.Join();
        s.root.SetActive(true);
        return s;
    }

    /// <summary>The handlers the scene joins to the UI elements, and the rewarded videos' OnFinished.</summary>
    void Join()
    {
        var g = game;
        // Each Button call makes a new child with a label of the same name; that name is what
        // Press and Screen use.
        Button(g.pauseGroup.transform, "buttonPause", g.GamePause);
        Button(g.resumeGroup.transform, "buttonResume", g.GameResume);
        Button(g.menuTop.transform, "buttonHome", g.BackFromGamePlay);
        Button(g.menuBottom.transform, "buttonSettings", () => g.popupSettings.Show());
        Button(g.menuBottom.transform, "buttonShop", () => g.popupIAP.Show());
        Button(g.menuBottom.transform, "buttonAbout", () => g.popupAbout.Show());
        var settings = g.popupSettings.transform;
        Button(settings, "buttonRate", g.RateMe);
        Button(settings, "buttonFeedback", () => GameHelper.instance.Feedback());
        Button(settings, "buttonResetData", () => g.ResetGameData(true));
        Button(settings, "buttonEditTrack", g.EditTrack);
        Button(settings, "buttonLeaderboard", g.GPGLeaderBoardPerfectShow);
        Button(settings, "buttonAchievements", () => { g.GPGAchievement(); g.GPGAchievementsShow(); });
        Button(settings, "buttonCloudSave", g.GPGSave);
        Button(settings, "buttonCloudLoad", g.GPGLoad);
        // Created without a handler because GPGCheck needs the button itself, which exists only
        // once Button returns.
        var signIn = Button(settings, "buttonGooglePlay", null);
        signIn.onClick.AddListener(() => g.GPGCheck(signIn));
        NewToggle(settings, "toggleUnlockAll", t => g.UnlockAllTracks(t));
        NewToggle(settings, "toggleContentTest", t => g.ChangeToContentTest(t));
        Slider(g.latencySlider, "sliderLatency", "latency", 0f, 10f, 5f);
        g.latencySlider.scale = 0.01f; // a step of the latency slider is 10 ms
        // Speed slider from 0.1 to 0.3, starting at 0.135, under the key debugSpeed.
        Slider(map.speedSlider, "sliderSpeed", "debugSpeed", 0.1f, 0.3f, 0.135f);
        Button(settings, "buttonFacebookLogin", () => FacebookHelper.instance.Login(ok => UILogView.Log("[Facebook] Login: " + ok)));
        Button(settings, "buttonFacebookShare", () => FacebookHelper.instance.Share(ok => UILogView.Log("[Facebook] Share: " + ok),
            GameHelper.instance.androidAppUrl, Application.productName, GameHelper.instance.shareDescription, string.Empty));
        Button(settings, "buttonFacebookInvite", () => FacebookHelper.instance.Invite(ok => UILogView.Log("[Facebook] Invite: " + ok)));
        Button(settings, "buttonFacebookLogout", () => FacebookHelper.instance.Logout());
        Button(g.popupAbout.transform, "buttonCloseAbout", () => g.popupAbout.Hide());
        Button(settings, "buttonCloseSettings", () => g.popupSettings.Hide());
        // Searched with inactive objects included, since root is not active yet.
        Button(settings, "buttonCRTest", root.GetComponentInChildren<CRTest>(true).ShowAds);
        var editor = g.popupTrackEditor;
        // Save and remove run as coroutines on game; the callback logs only the message and
        // ignores the status.
        Button(editor.transform, "buttonSaveTrack", () => g.StartCoroutine(FirebaseHelper.SetGameContent(editor.track, (status, message) => UILogView.Log(message))));
        Button(editor.transform, "buttonRemoveTrack", () => g.StartCoroutine(FirebaseHelper.RemoveGameContent(editor.track, (status, message) => UILogView.Log(message))));

        var over = g.popupGameOver;
        over.buttonBack.onClick.AddListener(over.BackToMain);
        over.buttonRestart.onClick.AddListener(over.Restart);
        over.buttonNext.onClick.AddListener(over.NextToMain);
        over.buttonShare.onClick.AddListener(() => GameHelper.instance.ShareScreenshot());
        // The free reborn and a finished reborn video both go through Continue.
        over.buttonRebornByNone.onClick.AddListener(Continue);
        over.buttonRebornByAds.onClick.AddListener(() => rebornVideo.Show());
        rebornVideo.OnFinished.AddListener(Continue);
        unlockVideo.OnFinished.AddListener(g.UnlockStage);
        lifeVideo.OnFinished.AddListener(g.BonusLife);

        var shop = g.popupIAP;
        shop.discountTimeText.transform.SetParent(shop.buttonVipDisCount.transform);
        // Each product id is bound to what it grants, and both VIP products grant IAP_VIP. Grants
        // that do not take the id are wrapped in a lambda.
        Buy(shop.buttonRemoveAds, "com.evvezo.db.remove_ads", id => g.IAP_RemoveAds());
        Buy(shop.buttonVip, "com.evvezo.db.vip", g.IAP_VIP);
        Buy(shop.buttonVipDisCount, "com.evvezo.db.vip_discount", g.IAP_VIP);
        Buy(shop.buttonInfinity, "com.evvezo.db.infinite_life", id => g.IAP_InfiniteLife());
        // Button adds the Button component first, so Buy finds it and hooks the purchase onto it
        // instead of adding a second one.
        Buy(Button(shop.transform, "buttonBuyLives", null).gameObject, "com.evvezo.db.lives", id => g.IAP_PurchaseLife());
        Button(shop.transform, "buttonWatchAdLife", () => lifeVideo.Show());
        var restore = shop.GetComponentInChildren<UIButtonRestore>(true);
        // The restore object was made in Build without a Button, so one is added here to take
        // clicks.
        restore.gameObject.AddComponent<Button>().onClick.AddListener(restore.Restore);
        // The shop hides through the UIAnimation that Popup put on its object.
        Button(shop.transform, "buttonCloseShop", () => shop.GetComponent<UIAnimation>().Hide());

        var box = g.popupMesBox;
        Button(box.transform, "buttonOK", box.OK);
        // cancelButton is a GameObject, so a Button is added to it.
        box.cancelButton.AddComponent<Button>().onClick.AddListener(box.Cancel);

        var card = stageList.stageViewTemplate;
        card.button.onClick.AddListener(card.Click);
        Button(Get<GameObject>(crossPromotion, "panelCR").transform, "buttonCloseCross", crossPromotion.OnClose);
    }

    /// <summary>One input line (README.md lists them); returns the seconds to wait before the next one.</summary>
    public float Command(string line)
    {
        // Splits off the verb at the first run of spaces: "slide sliderLatency 7" gives "slide"
        // and "sliderLatency 7". A blank line returns 0.
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return 0;
        var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        switch (parts[0])
        {
            case "press": Press(arg); break;
            case "slide":
                var sv = arg.Split(' ');
                // Parsed with the invariant culture so "0.5" reads the same on any locale. The
                // slider must be active to be found.
                Find<Slider>(sv[0]).value = float.Parse(sv[1], System.Globalization.CultureInfo.InvariantCulture);
                break;
            // card N clicks the button of the Nth view in the stage list, counting from 0.
            case "card": stageList.uiListView.views[int.Parse(arg)].GetComponent<StageViewSnap>().button.onClick.Invoke(); break;
            case "back": EngineLoop.KeyDown(KeyCode.Escape); break;
            // A press at the centre of the screen.
            case "tap": EngineLoop.MouseDown(new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f)); break;
            case "background": EngineLoop.ApplicationPause(true); break;
            case "foreground": EngineLoop.ApplicationPause(false); break;
            // push a=1 b=2 delivers a data message holding those pairs.
            case "push": FirebaseMessaging.Deliver(Pairs(arg.Split(' ')).ToDictionary(x => x.Key, x => x.Value)); break;
            case "notify":
            case "open":
                // The argument is split on ';' into title, body and then key=value pairs. "open"
                // passes true as the last argument and "notify" passes false.
                var n = arg.Split(';').Select(x => x.Trim()).ToArray();
                OneSignal.Deliver(n[0], n.Length > 1 ? n[1] : string.Empty,
                    Pairs(n.Skip(2)).ToDictionary(x => x.Key, x => (object)x.Value), parts[0] == "open");
                break;
            // The name must match an OSNotificationPermission member exactly, or Enum.Parse
            // throws.
            case "permission": OneSignal.ChangePermission(Enum.Parse<OSNotificationPermission>(arg)); break;
            case "screen": Console.WriteLine(Screen()); break;
            // Only wait returns a delay; every other command returns 0, so the next line runs at
            // once.
            case "wait": return float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
        return 0;
    }

    /// <summary>
    /// Items without '=' are dropped, and the split is at the first '=', so "url=a=b" gives key url
    /// and value a=b. Callers build dictionaries from the result, so a repeated key throws.
    /// </summary>
    static IEnumerable<KeyValuePair<string, string>> Pairs(IEnumerable<string> items)
    {
        return items.Where(x => x.Contains('=')).Select(x => new KeyValuePair<string, string>(x.Substring(0, x.IndexOf('=')), x.Substring(x.IndexOf('=') + 1)));
    }

    /// <summary>
    /// Looks only at active components, returns the first whose name matches exactly, and throws if
    /// none does.
    /// </summary>
    T Find<T>(string name) where T : Component
    {
        return root.GetComponentsInChildren<T>().FirstOrDefault(x => x.name == name)
            ?? throw new ArgumentException("No active " + typeof(T).Name + " named " + name);
    }

    public void Press(string name)
    {
        // As in Unity, an element that is not interactable takes no click.
        var toggle = root.GetComponentsInChildren<Toggle>().FirstOrDefault(x => x.name == name);
        // A toggle with the name wins over a button. A non-interactable toggle ends the press
        // without looking for a button, and a missing button makes Find throw.
        if (toggle != null) { if (toggle.interactable) toggle.isOn = !toggle.isOn; }
        else if (Find<Button>(name) is var button && button.interactable) button.onClick.Invoke();
    }

    /// <summary>What the screen shows: the texts of the active objects, then the buttons and toggles that can be pressed.</summary>
    public string Screen()
    {
        // Texts whose parent has a Button are skipped, so the labels that Button adds don't show
        // as text. Line breaks become " / ".
        var texts = root.GetComponentsInChildren<Text>().Where(x => !string.IsNullOrEmpty(x.text) && x.transform.parent?.GetComponent<Button>() == null)
            .Select(x => x.name + ": " + x.text.Replace("\n", " / "));
        var buttons = root.GetComponentsInChildren<Button>().Select(x => x.name)
            .Concat(root.GetComponentsInChildren<Toggle>().Select(x => x.name + (x.isOn ? " [on]" : " [off]")));
        // Distinct drops repeated names, so elements with the same name are listed once.
        return "--- screen ---\n" + string.Join("\n", texts) + "\n--- press: " + string.Join(", ", buttons.Distinct());
    }

    /// <summary>
    /// Counts the reborn, hides the game-over popup and resumes the player.
    /// </summary>
    void Continue()
    {
        game.popupGameOver.AddRebornCount();
        game.popupGameOver.anim.Hide();
        map.player.Continue();
    }

    /// <summary>
    /// Reads instance.game, so it works only after Build has set instance.
    /// </summary>
    static void Slider(UISlider target, string name, string key, float min, float max, float value)
    {
        target.key = key;
        target.slider.name = name;
        target.slider.transform.SetParent(instance.game.popupSettings.transform);
        target.slider.minValue = min;
        target.slider.maxValue = max;
        target.slider.value = value;
    }

    /// <summary>
    /// On click, reports the product id first, then starts the purchase with grant and IAP_Failed
    /// as its two callbacks.
    /// </summary>
    static void Buy(GameObject target, string productId, Action<string> grant)
    {
        var button = target.GetComponent<Button>() ?? target.AddComponent<Button>();
        button.onClick.AddListener(() =>
        {
            GameUIManager.instance.IAP_Click(productId);
            AppStore.Purchase(productId, grant, GameUIManager.instance.IAP_Failed);
        });
    }

    /// <summary>
    /// The object takes the type's name when none is given. worldPositionStays false keeps its
    /// local values, and under the inactive root the component waits for activation before waking.
    /// </summary>
    static T Add<T>(Transform parent, string name = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static T Popup<T>(Transform parent, string name) where T : Component
    {
        var popup = Add<T>(parent, name);
        popup.gameObject.AddComponent<UIAnimation>().kind = UIAnimation.Kind.Popup;
        return popup;
    }

    /// <summary>
    /// The label text is the object's name. With a null onClick no listener is added, and the
    /// caller hooks its own.
    /// </summary>
    static Button Button(Transform parent, string name, Action onClick)
    {
        var button = Add<Button>(parent, name);
        Add<Text>(button.transform, "label").text = name;
        if (onClick != null) button.onClick.AddListener(() => onClick());
        return button;
    }

    /// <summary>
    /// The handler receives the toggle rather than the new bool, so it reads isOn when it needs the
    /// value.
    /// </summary>
    static Toggle NewToggle(Transform parent, string name, Action<Toggle> onChanged)
    {
        var toggle = Add<Toggle>(parent, name);
        toggle.onValueChanged.AddListener(_ => onChanged(toggle));
        return toggle;
    }

    static T Get<T>(object target, string field)
    {
        // Looks up an instance field by name, public or not, on the target's runtime type. A wrong
        // name gives a null FieldInfo and a NullReferenceException.
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>Gives each unset serialized reference of a game component a child object of its type, as the scene's designer did.</summary>
    static void Fill(Component c, int depth = 0)
    {
        // Walks the type and its base types while they are in the game's assembly, so fields of
        // engine classes such as MonoBehaviour are never touched.
        for (var t = c.GetType(); t != null && t.Assembly == typeof(GameUIManager).Assembly; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Follows Unity's serializer: a field counts if it is public or marked
                // SerializeField, and not HideInInspector or NonSerialized.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(HideInInspector)) || f.IsNotSerialized) continue;
                var value = f.GetValue(c);
                var type = f.FieldType;
                // Empty or null sprite arrays and lists get four blank sprites.
                if (type == typeof(Sprite[]) && (value == null || ((Array)value).Length == 0))
                    f.SetValue(c, Enumerable.Range(0, 4).Select(_ => BlankSprite()).ToArray());
                else if (type == typeof(List<Sprite>) && (value == null || ((List<Sprite>)value).Count == 0))
                    f.SetValue(c, Enumerable.Range(0, 4).Select(_ => BlankSprite()).ToList());
                // A Unity object counts as set only when its bool test passes, so destroyed
                // objects are replaced too. Any other value just has to be non-null.
                if (value is UnityEngine.Object o ? (bool)o : value != null) continue;
                if (type == typeof(Sprite)) f.SetValue(c, BlankSprite());
                else if (type == typeof(GameObject)) f.SetValue(c, Child(c, f.Name));
                else if (typeof(Transform).IsAssignableFrom(type)) f.SetValue(c, Child(c, f.Name).transform);
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    var added = Child(c, f.Name).AddComponent(type);
                    f.SetValue(c, added);
                    // The depth limit stops chains of components that reference each other. Calls
                    // at depths 0 to 3 create children, but only calls at 0 to 2 go on to fill
                    // them.
                    if (depth < 3) Fill(added, depth + 1);
                }
            }
        }
    }

    static GameObject Child(Component c, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(c.transform, false);
        return go;
    }

    /// <summary>
    /// A 1×1 texture with a full-rect sprite and a centred pivot, enough for code that needs a
    /// non-null Sprite.
    /// </summary>
    static Sprite BlankSprite() { return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)); }
}
