/*
 * Runs the game's front end from one scene controller. It boots the app through a splash
 * coroutine, holds the shared static player data and the selected stage and track, and handles
 * back-key, pause, purchase and cloud-save events. DoLoadGameData waits for the localization,
 * audio and life helpers, then loads or creates UserData. It can refresh config and track content
 * from Firebase, then rebuilds the track and stage lists before showing the stage list. Playing a
 * stage runs DoLoadStage to download audio and MIDI, then DoLoadGamePlay to build the map and
 * start play, or DoRollBack on any failure, with loadStage carrying the status between them.
 * SaveUserData writes the data locally and, when asked or on a new best rank, to Google Play
 * Games, where GPGCheck and GPGLoad merge the cloud and local copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;

public class GameUIManager : MonoBehaviour
{
    /// <summary>
    /// Set from the A/B group in DoLoadGameData; this class only writes it.
    /// </summary>
    public bool easyMode;

    /// <summary>
    /// When true, DoLoadGameData makes the config check due on every launch and fetches the test
    /// content set instead of the live one; ChangeToContentTest turns it on.
    /// </summary>
    public bool useContentTest;

    /// <summary>
    /// Status of the stage load pipeline. It is Checking while DoLoadStage and DoLoadGamePlay run,
    /// a failure status once a download or build step fails, and Done after the game view is shown.
    /// Each later step runs only while it is still Checking.
    /// </summary>
    [SerializeField]
    public AssetBundleStatus loadStage = AssetBundleStatus.Done;

    [SerializeField]
    public Text textResume;

    [SerializeField]
    public Text textStatus;

    [SerializeField]
    public Text textLoad;

    [SerializeField]
    public Image imageLoad;

    [Header("Game Canvas")]
    [SerializeField]
    public UIAnimation splashCanvas;

    [SerializeField]
    public UIAnimation stagesCanvas;

    [SerializeField]
    public Transform loadStageCanvas;

    [SerializeField]
    public UIAnimation gamePlayCanvas;

    [SerializeField]
    public UIAnimation menuTop;

    [SerializeField]
    public UIAnimation menuBottom;

    [SerializeField]
    public PopupGameOver popupGameOver;

    [SerializeField]
    public UIAnimation popupSettings;

    [SerializeField]
    public UIAnimation popupAbout;

    [SerializeField]
    public PopupIAP popupIAP;

    [SerializeField]
    public PopupTrackEditor popupTrackEditor;

    [SerializeField]
    public PopupMesBox popupMesBox;

    /// <summary>
    /// DoLoadGameData resets this to 5 whenever the stored build version is older than the running
    /// one.
    /// </summary>
    [SerializeField]
    public UISlider latencySlider;

    [Header("In Game Object")]
    [SerializeField]
    public GameObject gameContent;

    [Header("In Game Object")]
    [SerializeField]
    public GameObject touchPanel;

    [SerializeField]
    public GameObject pauseGroup;

    [SerializeField]
    public GameObject resumeGroup;

    /// <summary>
    /// Shared player state for the whole game. It is null until DoLoadGameData loads it, and null
    /// again after a reset in SaveUserData. Most static helpers below read it without a null check.
    /// </summary>
    public static UserData UserData;

    /// <summary>
    /// The getter reads straight through UserData, so UserData must be loaded first. The setter
    /// does nothing when UserData is null or when the same object is assigned again.
    /// </summary>
    public static GameConfig GameConfig {
        get { return UserData.gameConfig; }
        set {
            if (UserData != null && UserData.gameConfig != value) {
                UserData.gameConfig = value;
            }
        }
    }

    /// <summary>
    /// Views of the currently focused stage, character and map, pulsed by the Scale methods below.
    /// Each may be null or inactive, and those methods check both.
    /// </summary>
    public static StageViewSnap curStageView { get; set; }

    public static CharacterView curCharView { get; set; }

    public static MapView curMapView { get; set; }

    /// <summary>
    /// Set in Awake. Static code such as SaveUserData and GoBack reaches this component through it.
    /// </summary>
    public static GameUIManager instance { get; set; }

    /// <summary>
    /// The selected track and its stage. DoLoadStage, SaveUserData and BackFromGamePlay all read
    /// them, and a full reset sets both to null.
    /// </summary>
    public static Track curTrack { get; set; }

    public static Stage curStage { get; set; }

    public static PopupMesBox MesBox { get; set; }

    [Header("Restore IAP")]
    [SerializeField]
    private UIButtonRestore restoreButton;

    /// <summary>
    /// Cross-promotion attempts made this session, capped by maxShowPromotionCross (1), so
    /// CheckInHouseCross tries the promotion at most once per run.
    /// </summary>
    private int countShowPromotionCross;
    /// <summary>
    /// Set by a shown banner or by the show callback, and cleared by the close callback. While it
    /// is set, GoBack closes the promotion before doing anything else.
    /// </summary>
    public static bool isShowingPromotionCross = false;

    private Evvezo.CrossPromotion.CRAds crAds = Evvezo.CrossPromotion.CRAds.None;
    private int maxShowPromotionCross = 1;

    void Awake()
    {
        // Unity runs Awake before any Start, so setting instance and MesBox here lets other
        // components use them from their own Start.
        instance = this;
        MesBox = popupMesBox;

        splashCanvas.gameObject.SetActive(true);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The cross-promotion handlers are attached only if its singleton already exists at this
        // point. This class attaches them nowhere else, so the callbacks below stay unhooked when
        // it does not.
        if (Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.instance != null)
        {
            Evvezo.CrossPromotion.InHouseCrossPromotion.onShowAds += OnShowAdsCallback;
            Evvezo.CrossPromotion.InHouseCrossPromotion.onClickAds += OnClickAdsCallback;
            Evvezo.CrossPromotion.InHouseCrossPromotion.onCloseAds += OnCloseAdsCallback;
            Evvezo.CrossPromotion.InHouseCrossPromotion.onResumeAppFromAds += OnResumeAppFromAds;
            Evvezo.CrossPromotion.InHouseCrossPromotion.onLogEvent += OnLogEvent;
        }
    }

    void Start()
    {
        // gameContent stays hidden until DoLoadGamePlay turns it on for play.
        gameContent.gameObject.SetActive(false);

        // Restores arrive through IAP_RestoreDone, which saves the data after each report.
        restoreButton.OnRestore += IAP_RestoreDone;

        loadStage = AssetBundleStatus.Done;
        LoadGameData();
    }

    void Update()
    {
        // On Android the back button arrives as Escape, so both keys go through GoBack.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GoBack();
        }
    }

    public void ScaleStageView(float scale)
    {
        if (curStageView != null && curStageView.imageInSide != null && curStageView.isActiveAndEnabled)
        {
            // DOKill stops any pulse still running, so quick repeated calls restart from the
            // current scale instead of stacking tweens. The two tweens go to the given scale in
            // 0.1 s, then back to 1 over 0.25 s after a 0.1 s delay, a 0.35 s pulse in all.
            curStageView.imageInSide.transform.DOKill();
            curStageView.imageInSide.transform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
            curStageView.imageInSide.transform.DOScale(1f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);

            // Emits one particle per call, only when the view has a particle system assigned.
            if (curStageView.particleOnBeat)
            {
                curStageView.particleOnBeat.Emit(1);
            }
        }
    }

    public void ScaleCharacterView(float scale)
    {
        // Same pulse as ScaleStageView, applied to the character's main image.
        if (curCharView != null && curCharView.isActiveAndEnabled && curCharView.mainImage != null)
        {
            curCharView.mainImage.transform.DOKill();

            curCharView.mainImage.transform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
            curCharView.mainImage.transform.DOScale(1f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);

            if (curCharView.particleOnBeat) {
                curCharView.particleOnBeat.Emit(1);
            }
        }
    }

    public void ScaleMapView(float scale)
    {
        // Same pulse as ScaleStageView, applied to the map's main image.
        if (curMapView != null && curMapView.isActiveAndEnabled && curMapView.mainImage != null)
        {
            curMapView.mainImage.transform.DOKill();

            curMapView.mainImage.transform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
            curMapView.mainImage.transform.DOScale(1f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);

            if (curMapView.particleOnBeat) {
                curMapView.particleOnBeat.Emit(1);
            }
        }
    }

    public void LoadGameData()
    {
        StartCoroutine(DoLoadGameData());
    }

    public IEnumerator DoLoadGameData()
    {
        // checkedGameConfig and checkContentStatus start at Conecting and only the Firebase
        // callbacks change them, so a skipped or failed step leaves them there.
        FirebaseStatus checkedGameConfig = FirebaseStatus.Conecting;
        FirebaseStatus checkContentStatus = FirebaseStatus.Conecting;
        DateTime contentOffline = DateTime.Now;
        DateTime contentOnline = DateTime.Now;

        // Each wait below yields one frame at a time. The splash stays up until it is fully shown,
        // then until localization, the audio manager, user data and the life helper are ready, in
        // that order.
        splashCanvas.Show();
        while (splashCanvas.state != UIAnimation.State.IsShow)
        {
            yield return null;
        }

        //Waitting to initialized localization
        while (LocalizationHelper.instance == null || !LocalizationHelper.instance.isLoaded)
        {
            yield return null;
        }
        LocalizationHelper.instance.UpdateView();
        textStatus.text = LocalizationHelper.Key("LoadingPleaseWait");

        //Waitting to initialized audio manager
        while (UIManager.instance == null)
        {
            yield return null;
        }
        UIManager.instance.LoadAllSounds("Sounds");

        //Init user data
        if (UserData == null)
        {
            // Only a load with no data in memory reads saved data. After a reset that keeps player
            // data, UserData is still set, so this block and its life check are skipped.
            UserData = LoadUserData();
            //Waitting to initialized user data
            while (UserData == null)
            {
                yield return null;
            }

            //Waitting to initialized life count down
            while (LifeCountdownHelper.instance == null)
            {
                yield return null;
            }
            // Check is called here once per load, and again from OnApplicationPause each time the
            // app resumes.
            LifeCountdownHelper.instance.Check();
        }

        // The A/B group is drawn once, 0 or 1 with equal chance, and stored in UserData, so a
        // player keeps the same group across launches once the data is saved.
        if (string.IsNullOrEmpty(UserData.ABtesting))
        {
            UserData.ABtesting = UnityEngine.Random.Range(0, 2) == 0 ? "A" : "B";
        }
        UILogView.Log("ABTesting: " + UserData.ABtesting);

        // The group picks which content set name is stored on FirebaseHelper; GetGameContents
        // later reads that name.
        if (UserData.ABtesting == "A") {
            easyMode = false;
            FirebaseHelper.instance.gameContent = "contents_v5";
        }
        else
        {
            easyMode = true;
            FirebaseHelper.instance.gameContent = "contents_v6";
        }

        easyMode = true;
        if (!GameHelper.ironSourceInit) {
            GameHelper.InitIronSoure();
        }

        //Init build version
        int buildVersion = PlayerPrefs.GetInt("BuildVersion", 0);
        // A first run reads 0, so it also gets the default latency. Any build newer than the
        // stored one resets the slider to 5.
        if (buildVersion < GameHelper.instance.buildVersion)
        {
            latencySlider.SetValue(5f);
        }

        //Check build version
        if (buildVersion == 0)
        {
            //Is first run game
            isFirstOpen = true;

            // A stored build version of 0 means BuildVersion was never saved. A full reset also
            // clears it, so the run after a reset logs as a first open and skips the Firebase
            // refresh.
            if (AnalyticsHelper.instance != null)
            {
                AnalyticsHelper.instance.LogUser("FirstOpen");
            }
        }
        else
        {
            //else then is a second run game
            isFirstOpen = false;

            // Only returning launches can refresh config and content from Firebase. A first open
            // goes straight to building the lists from local or bundled data.
            if (AnalyticsHelper.instance != null)
            {
                AnalyticsHelper.instance.LogUser("Open");
            }

            //Check date time is limited in day
            if (useContentTest || UILogView.isDebugMode)
            {
                // A default DateTime is the earliest possible value, so the check below is then
                // always due. Content tests and debug mode therefore refresh on every launch.
                GameConfig.lastCheck = new System.DateTime().ToString();
            }

            // Due once lastCheck plus checkPerHour hours has passed. For example, a check at 08:00
            // with checkPerHour 6 is due again from 14:00. DateTime.Parse throws on an unreadable
            // lastCheck.
            bool isNeedCheck = DateTime.Parse(GameConfig.lastCheck).AddHours(GameConfig.checkPerHour) < DateTime.Now;
            if (ConnectionHelper.IsConnected && isNeedCheck)
            {
                textStatus.text = LocalizationHelper.Key("Connecting") + " firebase...";

                // Waits frame by frame while Firebase is missing, connecting or initializing.
                FirebaseHelper.StartInitialize();
                while (FirebaseHelper.instance == null || FirebaseHelper.status == FirebaseStatus.Conecting || FirebaseHelper.status == FirebaseStatus.Initializing)
                {
                    if (FirebaseHelper.status != FirebaseStatus.UnavailableDisabled &&
                    FirebaseHelper.status != FirebaseStatus.UnavailableInvalid &&
                    FirebaseHelper.status != FirebaseStatus.UnavilableMissing &&
                    FirebaseHelper.status != FirebaseStatus.UnavailablePermission &&
                    FirebaseHelper.status != FirebaseStatus.UnavailableUpdaterequired &&
                    FirebaseHelper.status != FirebaseStatus.UnavailableUpdating &&
                    FirebaseHelper.status != FirebaseStatus.UnavailableOther &&
                    FirebaseHelper.status != FirebaseStatus.Initialized &&
                    FirebaseHelper.status != FirebaseStatus.UnkownError)
                    {
                        yield return null;
                    }
                }

                //Check game config
                DateTime.TryParse(GameConfig.contentUpdateTime, out contentOffline);
                // contentOffline was read from the stored config just above, before GetGameConfig
                // replaces it. contentOnline is read after the fetch, so the two hold the old and
                // the new content time. A failed parse leaves MinValue.
                textStatus.text = LocalizationHelper.Key("CheckingGameConfig");
                yield return FirebaseHelper.GetGameConfig((result, firebaseStatus) =>
                {
                    // A good fetch replaces the whole config and stamps lastCheck, so the next
                    // check waits checkPerHour hours from now. On failure the old config and
                    // lastCheck stay, and the next launch tries again. Debug mode shortens life
                    // refill to 30 seconds.
                    if (result != null && firebaseStatus == FirebaseStatus.IsCompleted)
                    {
                        if (UILogView.isDebugMode)
                        {
                            result.lifeBySeconds = 30;
                        }

                        UserData.gameConfig = result;
                        GameConfig.lastCheck = System.DateTime.Now.ToString();
                    }
                    checkedGameConfig = firebaseStatus;
                });

                //Check game content
                DateTime.TryParse(GameConfig.contentUpdateTime, out contentOnline);
                // In debug mode the stored time becomes the earliest DateTime, so any parsed
                // online time is newer and content is always fetched.
                if (UILogView.isDebugMode)
                {
                    contentOffline = new System.DateTime();
                }

                // Content is fetched only after a good config fetch, and only when the online time
                // is newer, the track list is null, or it has 10 or fewer tracks with an id. For
                // example, 8 real tracks force a fetch even with no newer time.
                if (checkedGameConfig == FirebaseStatus.IsCompleted)
                {
                    if (contentOffline < contentOnline || UserData.tracks == null || UserData.tracks.Where(x => !string.IsNullOrEmpty(x.id)).Count() <= 10)
                    {
                        if (!useContentTest)
                        {
                            textStatus.text = LocalizationHelper.Key("CheckingGameContent");
                            yield return FirebaseHelper.GetGameContents((result, firebaseStatus) =>
                            {
                                checkContentStatus = CheckContent(result, firebaseStatus);
                            }, FirebaseHelper.instance.gameContent);
                        }
                        else
                        {
                            textStatus.text = "Checking game content TEST...";
                            yield return FirebaseHelper.GetGameContents((result, firebaseStatus) =>
                            {
                                checkContentStatus = CheckContent(result, firebaseStatus);
                            }, FirebaseHelper.instance.gameContentTest);
                        }

                        // If the chosen set fails, the default set is fetched and the status is
                        // forced to IsCompleted whatever that result was. CheckContent ignores a
                        // failed or null result, so the track list then stays as it was.
                        if (checkContentStatus != FirebaseStatus.IsCompleted)
                        {
                            yield return FirebaseHelper.GetGameContents((result, firebaseStatus) =>
                            {
                                CheckContent(result, firebaseStatus);
                                checkContentStatus = FirebaseStatus.IsCompleted;
                            }, FirebaseHelper.instance.gameContentDefault);
                        }
                    }
                }

                //Check online and turn off connection to prevent continue online time
                FirebaseHelper.DatabaseOffline();

                //Wait to show message
                if (isFirstOpen)
                {
                    textStatus.text = LocalizationHelper.Key("HaveAGoodDay");
                }
                else
                {
                    textStatus.text = LocalizationHelper.Key("WelcomeBack");
                }
            }
        }

        //Save build version
        PlayerPrefs.SetInt("BuildVersion", GameHelper.instance.buildVersion);
        // Saved after the checks above, so this run still saw the old value. The next launch is no
        // longer a first open and keeps the latency setting.
        PlayerPrefs.Save();

        //Unlock track
        UpdateTrackList();
        // Order matters. UpdateTrackList first restores the leading and trailing placeholder
        // tracks and the asset names. LoadStagesUnlock then builds one stage per track in index
        // order, and SaveUserData(false) stores the result locally without a cloud save.
        LoadStagesUnlock();
        SaveUserData(false);

        //Update view
        LocalizationHelper.instance.UpdateView();
        GooglePlayGamesHelper.instance.AuthenticatedCheck();

        //Show all stages
        StageListView.instance.FillData(true, (onDone) => {
            // Runs once the list is filled. The splash hides, the stage canvas shows, and the list
            // scrolls to lastPlayStage + 1 before any gift, analytics or promotion runs.
            textStatus.text = string.Empty;
            splashCanvas.Hide(() => {
                stagesCanvas.Show(true, null, ()=> {
                    StageListView.instance.uiListView.ScrollTo(UserData.lastPlayStage + 1, true, 0f, ()=> {

                        // A pending infinite-life gift is granted once and reset to 0 so it is not
                        // granted again. Only launches without a gift can show cross-promotion,
                        // and then only for players who have not removed ads.
                        if ( FirebaseHelper.infinityLifeGift > 0 )
                        {
                            AnalyticsHelper.instance.ComeBack("Notification InfinityLifeGift: " + FirebaseHelper.infinityLifeGift);
                            LifeCountdownHelper.InfiniteLife(FirebaseHelper.infinityLifeGift);
                            UIToast.instance.ShowNotice(LocalizationHelper.Key("Got") + " " + FirebaseHelper.infinityLifeGift + " " + LocalizationHelper.Key("HoursToInfiniteLife") +" ...", 5f);

                            FirebaseHelper.infinityLifeGift = 0;
                        }
                        else
                        {
                            AnalyticsHelper.instance.ComeBack("Organic");

                            if (!UserData.removedAds)
                            {
                                CheckInHouseCross();
                            }
                        }

                        UIToast.instance.Hide();
                    });
                });
            });
        });
    }

    void CheckInHouseCross()
    {
        // Tries the promotion only while the singleton exists and this session's count is below
        // the cap. The count rises before the call, so a None result still uses up the attempt.
        // Past the cap, only the discount popup can show.
        if (Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.instance != null && countShowPromotionCross < maxShowPromotionCross)
        {
            countShowPromotionCross++;
            crAds = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.ShowCrossAds();
            UILogView.Log("InHouse-CrossPromotion: " + crAds.ToString());
            // None and the third result both log their reason, then fall back to the discount
            // popup when popupIAP reports a discount. Only a banner sets isShowingPromotionCross,
            // so that GoBack will close it.
            if (crAds == Evvezo.CrossPromotion.CRAds.None)
            {
                Debug.LogWarning("ShowAds -> Not loading config finish");
                string name = "CRInhouse_None";
                var param = new Dictionary<string, object>();
                param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
                AnalyticsHelper.instance.Event(name, param);
                if (popupIAP.IsTimeOfDiscount)
                {
                    popupIAP.Show();
                }
            }
            else if (crAds == Evvezo.CrossPromotion.CRAds.BannerCrossAds)
            {
                string name = "CRInhouse_Active";
                var param = new Dictionary<string, object>();
                param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
                AnalyticsHelper.instance.Event(name, param);

                isShowingPromotionCross = true;
            }
            else
            {
                Debug.LogWarning("ShowAds -> Not Use Cross Ads");
                string name = "CRInhouse_NotUse";
                var param = new Dictionary<string, object>();
                param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
                AnalyticsHelper.instance.Event(name, param);
                if (popupIAP.IsTimeOfDiscount)
                {
                    popupIAP.Show();
                }
            }
        }
        else
        {
            if (popupIAP.IsTimeOfDiscount)
            {
                popupIAP.Show();
            }
        }
    }

    void OnResumeAppFromAds(string link)
    {
        // Each cross-promotion callback logs an analytics event with the promotion's current index
        // and the link it reports.
        string name = "CRInhouse_ResumeAppFromAds";
        var param = new Dictionary<string, object>();
        param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
        param["link"] = link;
        AnalyticsHelper.instance.Event(name, param);
    }

    void OnShowAdsCallback(string link)
    {
        Debug.Log("OnShowAdsCallback");
        // Showing pauses the music and, through GamePause, the run if one is going.
        // OnCloseAdsCallback unpauses only the music.
        isShowingPromotionCross = true;
        UIManager.instance.musicAudioSource.Pause();
        GamePause();

        string name = "CRInhouse_Impression";
        var param = new Dictionary<string, object>();
        param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
        param["link"] = link;
        AnalyticsHelper.instance.Event(name, param);
    }

    void OnClickAdsCallback(string link)
    {
        Debug.Log("OnClickAdsCallback");
        string name = "CRInhouse_Click";
        var param = new Dictionary<string, object>();
        param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
        param["link"] = link;
        AnalyticsHelper.instance.Event(name, param);
    }

    void OnCloseAdsCallback(string link)
    {
        Debug.Log("OnCloseAdsCallback");
        isShowingPromotionCross = false;
        UIManager.instance.musicAudioSource.UnPause();

        string name = "CRInhouse_Closed";
        var param = new Dictionary<string, object>();
        param["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
        param["link"] = link;
        AnalyticsHelper.instance.Event(name, param);
    }

    public void OnLogEvent(string eventName, string eventKey, string eventValue)
    {
        // An empty or null key sends the event with no parameters rather than one under an empty
        // key.
        var param = new Dictionary<string, object>();
        if (!string.IsNullOrEmpty(eventKey))
        {
            param[eventKey] = eventValue;
        }
        AnalyticsHelper.instance.Event(eventName, param);
    }

    public void RateMe()
    {
        // The first callback opens rating and marks isRated; the second only thanks the player.
        MesBox.RateMe(() =>
        {
            GameHelper.instance.Rate();
            UserData.isRated = true;
        },
        ()=>
        {
            UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYou"), 3f);
        });
    }

    public void GoBack()
    {
        // Handles one back press by acting on the topmost thing, then returning. The order is: an
        // open promotion; a toast or message box still animating (the press is ignored); an open
        // message box; the game-over popup; any other open popup; running navigation or menu
        // animations (ignored); a game in play (pause or resume); and last the quit dialog. Any
        // exception is logged and swallowed.
        try
        {
            //Hide promotion inhouse cross
            if (isShowingPromotionCross && Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.instance != null)
            {
                Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.instance.OnClose();
                return;
            }

            //Checking toast is under state show/hide
            if (UIToast.instance.toastType == ToastType.Loading && UIToast.instance.anim.state == UIAnimation.State.IsAnimation)
            {
                Debug.LogWarning("GoBack: Please wait all toast is hide!!!!!!!!!!");
                return;
            }

            //Checking whether the message box is showing or not.
            if (MesBox.contentAnim.state == UIAnimation.State.IsAnimation)
            {
                Debug.LogWarning("GoBack: Please wait all MessengerBox is hide!!!!!!!!!!");
                return;
            }

            //Close MessageBox
            if (MesBox.contentAnim.state == UIAnimation.State.IsShow)
            {
                // The box's cancel action runs before it hides, so a back press counts as choosing
                // cancel.
                if (popupMesBox.cancelAction != null)
                {
                    popupMesBox.cancelAction();
                }

                MesBox.anim.Hide();
                return;
            }

            //Close PopupGameOver
            if (popupGameOver.anim.state == UIAnimation.State.IsShow)
            {
                // Game over can be left with back only while its back button is visible. The press
                // then returns to the stage list and logs the exit.
                if (popupGameOver.buttonBack.gameObject.activeSelf)
                {
                    BackFromGamePlay();

                    popupGameOver.anim.Hide();
                    AnalyticsHelper.instance.GameOver("Back");
                }
                else
                {
                    Debug.LogWarning("GoBack: PopupGameOver can NOT go back!!!!!!!!!!");
                }

                return;
            }

            //Close popup
            if (UIManager.listPopup.Any(x => x.Value.state != UIAnimation.State.IsHide))
            {
                // Only the first non-hidden popup in listPopup is handled per press. If that popup
                // is still animating, the press does nothing.
                var popup = UIManager.listPopup.FirstOrDefault(x => x.Value.state != UIAnimation.State.IsHide).Value;
                if (popup != null)
                {
                    if (popup.state == UIAnimation.State.IsAnimation)
                    {
                        Debug.LogWarning("GoBack: Please wait all popup is hide!!!!!!!!!!");
                    }
                    else
                    {
                        popup.Hide();
                    }
                    return;
                }
            }
            else
            {
                //Checking animation
                if (UIManager.listNavigation.Any(x => x.Value.state == UIAnimation.State.IsAnimation))
                {
                    Debug.LogWarning("GoBack: Please wait all animations done!!!!!!!!!!");
                    return;
                }
                if (UIManager.listMenu.Any(x => x.Value.state == UIAnimation.State.IsAnimation))
                {
                    Debug.LogWarning("GoBack: Please wait all animations done!!!!!!!!!!");
                    return;
                }

                //Checking whether to go back from gameplay
                if (instance.gameContent.activeSelf)
                {
                    // During play the key toggles: a started, unpaused run pauses, and a paused
                    // one resumes. Before the run starts, nothing happens.
                    if (MapRegenaration.instance.player.isStart && !MapRegenaration.instance.player.isPause)
                    {
                        GamePause();
                    }
                    else if (MapRegenaration.instance.player.isStart && MapRegenaration.instance.player.isPause)
                    {
                        GameResume();
                    }
                }
                else
                {
                    // With nothing open outside gameplay, back asks to quit. The confirm callback
                    // quits the app; cancel does nothing.
                    ApplicationQuitShow();
                }
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[GoBack] " + ex.Message);
        }
    }

    public void ApplicationQuitShow()
    {
        MesBox.Show(LocalizationHelper.Key("ExitGame"), LocalizationHelper.Key("ThankYouForPlayingOurGame"), string.Empty, false, () =>
        {
            UIManager.ApplicationQuit();
        }, null);
    }

    public void BackFromGamePlay()
    {
        // Tears down play in order. It hides the game, puts touch and the pause and resume groups
        // back to their pre-play state, hides the top menu and the play canvas, then shows the
        // stage list.
        gameContent.SetActive(false);

        MapRegenaration.instance.player.EnableTouch(true);
        MapRegenaration.instance.player.isCanTouch = false;
        touchPanel.SetActive(false);
        pauseGroup.SetActive(true);
        resumeGroup.SetActive(false);
        menuTop.Hide();

        gamePlayCanvas.Hide();
        stagesCanvas.Show(true, null, () => {
            // Once the stage list is shown, the current stage view is refreshed with any new
            // result. If a new track was unlocked, the list is rebuilt, scrolls to it, and
            // newTrackUnlock is cleared. Otherwise the current track's music starts again.
            if (curStageView != null)
            {
                curStageView.FillData(curStage, curTrack);
            }

            if (newTrackUnlock > 0)
            {
                StageListView.ResetView();
                StageListView.instance.uiListView.ScrollTo(newTrackUnlock + 1, true, 0f, null);
                newTrackUnlock = 0;
            }
            else
            {
                UIManager.MusicPlay(curTrack.source, 0, true, 0.05f);
            }
        });
    }

    /// <summary>
    /// Speed curve used by LoadStagesUnlock. Each level adds speedStep to speedMin, clamped to
    /// speedMax, so level 30 and above all play at 0.18.
    /// </summary>
    public static float speedStep = 0.002f;
    public static float speedMin = 0.12f;
    public static float speedMax = 0.18f;
    /// <summary>
    /// Index of a newly unlocked track to scroll to after leaving play; 0 means none.
    /// BackFromGamePlay reads and clears it.
    /// </summary>
    public static int newTrackUnlock = 0;

    public void GamePause()
    {
        // Mid-jump, the pause is deferred by setting waitForPause and returning, so neither the
        // controls nor the top menu change now. Otherwise a started run is paused. The top menu
        // shows whether or not a run had started.
        if (MapRegenaration.instance.player.isStart)
        {
            if (MapRegenaration.instance.player.character.isJumping)
            {
                MapRegenaration.instance.player.waitForPause = true;
                return;
            }
            else
            {
                pauseGroup.SetActive(false);
                resumeGroup.SetActive(true);
                touchPanel.SetActive(false);
                if (ToastPerfect.instance != null)
                {
                    ToastPerfect.instance.HideAnimation();
                }
                MapRegenaration.instance.player.Pause();
            }
        }

        menuTop.Show();
    }

    public void GameResume()
    {
        // Restores the in-play controls before resuming the player. Once the top menu has hidden,
        // the play canvas shows again unless it already is.
        pauseGroup.SetActive(true);
        resumeGroup.SetActive(false);
        touchPanel.SetActive(true);

        if (MapRegenaration.instance.player.isStart)
        {
            MapRegenaration.instance.player.Resume();
        }

        menuTop.Hide(() =>
        {
            if (gamePlayCanvas.state != UIAnimation.State.IsShow)
            {
                gamePlayCanvas.Show();
            }
        });
    }

    [Space(50)]
    public static DateTime lastOpen = DateTime.Now;
    /// <summary>
    /// LoadUserData sets both fields from the saved updateTime. lastHoursAgo keeps its old value
    /// when that time cannot be parsed.
    /// </summary>
    public static double lastHoursAgo = 0;
    /// <summary>
    /// DoLoadGameData decides this from the stored build version.
    /// </summary>
    public static bool isFirstOpen = true;

    static void UpdateTrackList()
    {
        // Tracks with no id are placeholders. All of them except one at index 0 are removed first,
        // then asset names are rebuilt for real tracks. Last, one placeholder at index -1 goes at
        // the front and one at 9999 at the end, so sorting by index puts them first and last.
        var trailingPlaceholders = UserData.tracks.Where(x => string.IsNullOrEmpty(x.id) && x.index > 0).ToList();
        if (trailingPlaceholders != null)
        {
            foreach (var item in trailingPlaceholders)
            {
                UserData.tracks.Remove(item);
            }
        }

        var leadingPlaceholders = UserData.tracks.Where(x => string.IsNullOrEmpty(x.id) && x.index < 0).ToList();
        if (leadingPlaceholders != null)
        {
            foreach (var item in leadingPlaceholders)
            {
                UserData.tracks.Remove(item);
            }
        }

        var realTracks = UserData.tracks.Where(x => !string.IsNullOrEmpty(x.id)).ToList();
        foreach (var item in realTracks)
        {
            // Names change only for tracks with a download URL. For example, id "Deep House" gives
            // "deep_house.mid" and "deep_house.mp3". Bundled tracks keep their given source and
            // note.
            if (!string.IsNullOrEmpty(item.urlMidi))
            {
                item.note = GetAssetName<byte[]>(item);
            }

            if (!string.IsNullOrEmpty(item.urlAudio))
            {
                item.source = GetAssetName<AudioClip>(item);
            }
        }

        var defaultTrack = UserData.tracks.FirstOrDefault(x => string.IsNullOrEmpty(x.id) && x.index < 0);
        if (defaultTrack == null)
        {
            UserData.tracks.Insert(0, new Track()
            {
                index = -1
            });
        }

        var defaultTrackLast = UserData.tracks.FirstOrDefault(x => string.IsNullOrEmpty(x.id) && x.index > 0);
        if (defaultTrackLast == null)
        {
            UserData.tracks.Add(new Track()
            {
                index = 9999
            });
        }
    }

    private static List<Track> _defaultTrackList;

    private static List<Track> defaultTrackList
    {
        get
        {
            // Builds a fresh list on every read, so each caller gets its own Track objects and
            // changes to one list never reach another. The field keeps only the most recent copy.
            // The last entry has no id and index 0.
            _defaultTrackList = new List<Track>()
            {
                new Track()
                {
                    index = 0,
                    id      = "TheDubstepsfull_Melderia",
                    name    = "The Dubsteps",
                    source  = "TheDubstepsfull_Melderia",
                    note    = "TheDubstepsfull_Melderia.mid",
                    isPublished = true,
                },

                new Track()
                {
                    index = 1,
                    id      = "Renegade_Melderia",
                    name    = "Renegade",
                    source  = "Renegade_Melderia",
                    note    = "Renegade_Melderia.mid",
                    isPublished = true,
                },

                new Track()
                {
                    index = 2,
                    id      = "EDM_Atracto_Melderia",
                    name    = "EDM Atracto",
                    source  = "EDM_Atracto_Melderia",
                    note    = "EDM_Atracto_Melderia.mid",
                    isPublished = true,
                },

                new Track()
                {
                    index = 3,
                    id      = "Club_Melderia",
                    name    = "Club",
                    source  = "Club_Melderia",
                    note    = "Club_Melderia.mid",
                    isPublished = true,
                },

                new Track()
                {
                    index = 4,
                    id      = "DubstepTrap_Melderia",
                    name    = "Dubstep Trap",
                    source  = "DubstepTrap_Melderia",
                    note    = "DubstepTrap_Melderia.mid",
                    isPublished = true,
                },

                new Track(),
            };
            return _defaultTrackList;
        }
    }

    static FirebaseStatus CheckContent(List<Track> result, FirebaseStatus status)
    {
        // Merges the fetched tracks into UserData.tracks by id and returns the status on success.
        // A null result or a failed status changes nothing and returns Conecting, which
        // DoLoadGameData treats as not completed.
        if (result != null && status == FirebaseStatus.IsCompleted)
        {
            var defaultTracks = defaultTrackList;
            // Sorting by index first means new tracks are appended in index order. A zero speed or
            // smoothCam gets a default of 1.35 or 5, though LoadStagesUnlock later recomputes
            // speed for every track with an id.
            foreach (var track in result.OrderBy(x => x.index))
            {
                if (track.speed == 0) track.speed = 1.35f;
                if (track.smoothCam == 0) track.smoothCam = 5;

                // A known published track with an audio URL takes all fetched fields. If its
                // updateTime is newer, its cached note and source assets are deleted first so they
                // download again. DateTime.Parse throws if either time cannot be parsed.
                var checkOff = UserData.tracks.FirstOrDefault(x => x.id == track.id);
                if (checkOff != null)
                {
                    if (track.isPublished)
                    {
                        if (!string.IsNullOrEmpty(track.urlAudio))
                        {
                            if (DateTime.Parse(checkOff.updateTime) < DateTime.Parse(track.updateTime))
                            {
                                AssetBundlesHelper.instance.Delete(checkOff.note);
                                AssetBundlesHelper.instance.Delete(checkOff.source);

                                checkOff.updateTime = track.updateTime;
                            }

                            checkOff.index = track.index;
                            checkOff.speed = track.speed;
                            checkOff.smoothCam = track.smoothCam;
                            checkOff.isPublished = track.isPublished;
                            checkOff.urlAudio = track.urlAudio;
                            checkOff.urlMidi = track.urlMidi;
                            checkOff.source = track.source;
                            checkOff.note = track.note;
                        }
                        else
                        {
                            // For a known track published without an audio URL, index, speed,
                            // smoothCam and the published flag come from the server. Its asset
                            // fields come from the built-in defaults when its id is one of them,
                            // and otherwise stay as they were.
                            checkOff.index = track.index;
                            checkOff.speed = track.speed;
                            checkOff.smoothCam = track.smoothCam;
                            checkOff.isPublished = track.isPublished;

                            var checkLocalData = defaultTracks.FirstOrDefault(x => x.id == checkOff.id);
                            if (checkLocalData != null) {
                                checkOff.urlAudio = checkLocalData.urlAudio;
                                checkOff.urlMidi = checkLocalData.urlMidi;
                                checkOff.source = checkLocalData.source;
                                checkOff.note = checkLocalData.note;
                            }
                        }
                    }
                    else
                    {
                        // An unpublished known track is dropped, except in debug mode, where it
                        // stays.
                        if (!UILogView.isDebugMode)
                        {
                            UserData.tracks.Remove(checkOff);
                        }
                    }
                }
                else
                {
                    // A new track is added only if it is published, or in debug mode.
                    if (track.isPublished)
                    {
                        UserData.tracks.Add(track);
                    }
                    else
                    {
                        if (UILogView.isDebugMode)
                        {
                            UserData.tracks.Add(track);
                        }
                    }
                }
            }

            // Afterwards, every local track whose id is absent from the result is removed.
            // Placeholders go too unless the result has one with the same id; UpdateTrackList runs
            // after this in DoLoadGameData and puts them back.
            var absentTracks = UserData.tracks.Where(x => !result.Any(xx => xx.id == x.id)).ToList();
            if (absentTracks != null)
            {
                foreach (var item in absentTracks)
                {
                    UserData.tracks.Remove(item);
                }
            }

            return status;
        }

        return FirebaseStatus.Conecting;
    }

    public static Stage CheckTrackUnlock(Stage stage)
    {
        // Unlocks a stage when the stage numbered one before it meets four conditions: it belongs
        // to a current track, has an id, has no timed unlock still running (unlockTemp before now,
        // so 0 always passes), and has a rank of at least starToUnlockNewStage. For example, with
        // a threshold of 2, a previous rank of 3 unlocks it. The stage is changed in place and
        // returned either way.
        if (UserData != null && UserData.stages != null)
        {
            var preStage = UserData.stages.FirstOrDefault(x=> x.numb == stage.numb - 1 && UserData.tracks.Any(t => t.id == x.id && t.index == x.index));
            if (preStage != null && !string.IsNullOrEmpty(preStage.id))
            {
                if (preStage.unlockTemp < DateTime.Now.Ticks && preStage.rank >= GetRankToUnlockNewStage())
                {
                    stage.unlockTemp = 0;
                    stage.unlock = 1;
                    return stage;
                }
            }
        }

        return stage;
    }

    public static string GetAssetName<T>(Track track)
    {
        // Spaces become underscores and the result is lower-cased. For example, id "Night Run"
        // gives "night_run.mp3" for AudioClip and "night_run.mid" for byte[]; any other type gives
        // an empty string.
        if (typeof(T) == typeof(AudioClip))
        {
            return (track.id.Replace(" ", "_").Trim() + ".mp3").ToLower();
        }

        if (typeof(T) == typeof(byte[]))
        {
            return (track.id.Replace(" ", "_").Trim() + ".mid").ToLower();
        }

        return string.Empty;
    }

    public static int GetAssetVersion(Track track)
    {
        // Packs the update date as year*10000 + month*100 + day, so a later day always gives a
        // larger number and two updates on one day share a version. For example, month 3 and day 7
        // add 307. DateTime.Parse throws if updateTime cannot be parsed.
        var dt = DateTime.Parse(track.updateTime);
        return dt.Year * 10000 + dt.Month * 100 + dt.Day;
    }

    public IEnumerator GetContent<T>(Track track, Action<object, int> result, bool showDownloadProgress = false, float startProcess = 0, float endProcess = 1)
    {
        // Picks the URL by T (audio or MIDI) and hands download and caching to AssetBundlesHelper,
        // with a name and version taken from this track. The callback gets the cast asset only
        // when it is non-null and Done, otherwise null with the status. A null track reports
        // AssetNull at once.
        if (track != null)
        {
            //Check progress
            if (showDownloadProgress)
            {
                // The progress handler is attached only for this call and removed once the
                // download coroutine ends, so it does not react to later downloads.
                AssetBundlesHelper.OnAssetDownloadProgress += OnAssetDownloadProgress;
            }

            string assetName = GetAssetName<T>(track);
            int version = GetAssetVersion(track);
            string urlAsset = string.Empty;

            if (typeof(T) == typeof(AudioClip))
            {
                urlAsset = track.urlAudio;
            }
            else if (typeof(T) == typeof(byte[]))
            {
                urlAsset = track.urlMidi;
            }

            yield return AssetBundlesHelper.instance.DoGetContent<T>(urlAsset, assetName, (asset, assetStatus) =>
            {
                if (asset != null && assetStatus == (int)AssetBundleStatus.Done)
                {
                    result((T)asset, assetStatus);
                }
                else
                {
                    result(null, assetStatus);
                }
            }, startProcess, endProcess);

            //Check progress
            if (showDownloadProgress)
            {
                AssetBundlesHelper.OnAssetDownloadProgress -= OnAssetDownloadProgress;
            }
        }
        else
        {
            result(null, (int)AssetBundleStatus.AssetNull);
        }
    }

    /// <summary>
    /// Maps download progress onto the window from startProcess to endProcess, e.g. start 0.2, end
    /// 0.8 and progress 0.5 give 0.5 on the bar. At 1 or more the view is left as it was.
    /// </summary>
    public void OnAssetDownloadProgress(string title, float process, float startProcess = 0, float endProcess = 1)
    {
        float progress = startProcess + (process * (endProcess - startProcess));
        if (progress < 1)
        {
            float percent = 100 * progress;
            // Below 1 percent a generic processing text shows instead of a number. For example,
            // progress 0.004 gives 0.4 and that text, while 0.25 gives "25%". F0 rounds to a whole
            // percent.
            if (percent > 1)
            {
                textStatus.text = title + " " + percent.ToString("F0") + "%";
            }
            else
            {
                textStatus.text = LocalizationHelper.Key("Processing") + " " + LocalizationHelper.Key("pleaseWait");
            }

            textLoad.text = percent.ToString("F0");
            imageLoad.fillAmount = progress;
        }
    }

    public void EditTrack()
    {
        // The admin check runs through a Facebook login. Only a signed-in admin gets the editor
        // for the current track; anyone else sees an error toast.
        UIToast.instance.ShowLoading("Checking admin...", 5f);
        FacebookHelper.instance.Login((result) => {
            if(result && FacebookHelper.instance.isAdmin)
            {
                popupTrackEditor.Show(curTrack);
                UIToast.instance.Hide();
            }
            else
            {
                UIToast.instance.ShowError("You're NOT admin...");
            }
        });
    }

    public void UnlockAllTracks(Toggle toggle)
    {
        // Debug switch over every stage: on unlocks all of them, off locks all of them, including
        // stages unlocked by play. The list view is then rebuilt, and nothing is saved here.
        if (toggle.isOn)
        {
            foreach (var item in UserData.stages)
            {
                item.unlock = 1;
            }
        }
        else
        {
            foreach (var item in UserData.stages)
            {
                item.unlock = 0;
            }
        }
        StageListView.ResetView();
    }

    public void ChangeToContentTest(Toggle toggle)
    {
        // Only switching on does anything. On confirm, content-test mode is set and the game data
        // reloads without deleting player data; on cancel the toggle goes back off. Switching off
        // leaves useContentTest as it is.
        if (toggle.isOn)
        {
            popupMesBox.Show("Content TEST", "Are you sure to change content TEST?", "Are you sure", false, () => {
                useContentTest = toggle.isOn;
                ResetGameData(false);
            }, () => {
                    toggle.isOn = false;
            });
        }
    }

    void OnApplicationQuit()
    {
       // Quitting saves locally only, without a cloud copy.
       SaveUserData(false);
    }

    void OnApplicationPause(bool pause)
    {
        // The ad SDK is told about every pause and resume. With data loaded, pausing saves locally
        // and resuming rechecks lives. A run in progress is paused as the app goes to the
        // background.
        IronSource.Agent.onApplicationPause(pause);

        if (UserData != null)
        {
            if (pause)
            {
                SaveUserData(false);
            }
            else
            {
                LifeCountdownHelper.instance.Check();
            }
        }

        if (pause && MapRegenaration.instance != null && MapRegenaration.instance.player != null && MapRegenaration.instance.player.isStart)
        {
            GamePause();
        }
    }

    public void LoadStage()
    {
        StartCoroutine(DoLoadStage());
    }

    IEnumerator DoLoadStage()
    {
        // Marks the load as running. Every step below checks for Checking and is skipped once a
        // download has stored a failure status here.
        loadStage = AssetBundleStatus.Checking;

        // The played stage is recorded before loading, whether or not the load succeeds.
        UserData.lastPlayStage = curStage.index;
        float maxFillAmount = MapRegenaration.startFillAmount;

        textStatus.text = LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait");

        // The bar steps up 0.01 per frame to a tenth of startFillAmount, so it moves before any
        // download starts. With startFillAmount 1 that takes 10 frames.
        while (imageLoad.fillAmount < maxFillAmount * 0.1f)
        {
            imageLoad.fillAmount += 0.01f;
            OnAssetDownloadProgress(LocalizationHelper.Key("Processing"), imageLoad.fillAmount, imageLoad.fillAmount, maxFillAmount * 0.1f);
            yield return null;
        }

        //Load audio
        if (!string.IsNullOrEmpty(curTrack.urlAudio) && curTrack.urlAudio.Contains("http"))
        {
            // Audio is downloaded only for URLs containing "http"; bundled tracks skip this. A
            // loaded clip goes into allMusics under the track's source name unless already there.
            // A failure stores its status in loadStage, which also skips the MIDI step. Progress
            // fills the bar from the current fill up to 80% of startFillAmount.
            yield return GetContent<AudioClip>(curTrack, (content, status) =>
            {
                if (content != null && status == (int)AssetBundleStatus.Done)
                {
                    if (!UIManager.instance.allMusics.ContainsKey(curTrack.source))
                    {
                        UIManager.instance.allMusics.Add(curTrack.source, content as AudioClip);
                    }
                }
                else
                {
                    loadStage = (AssetBundleStatus)status;
                }

            }, true, imageLoad.fillAmount, maxFillAmount * 0.8f);
        }

        //Load midi
        if (loadStage == AssetBundleStatus.Checking && !string.IsNullOrEmpty(curTrack.urlMidi) && curTrack.urlMidi.Contains("http"))
        {
            // MIDI bytes go into allMidis under the note name; progress runs up to 90%.
            yield return GetContent<byte[]>(curTrack, (asset, status) =>
            {
                if (asset != null && status == (int)AssetBundleStatus.Done)
                {
                    if (!UIManager.instance.allMidis.ContainsKey(curTrack.note))
                    {
                        UIManager.instance.allMidis.Add(curTrack.note, asset as byte[]);
                    }
                }
                else
                {
                    loadStage = (AssetBundleStatus)status;
                }
            }, true, imageLoad.fillAmount, maxFillAmount * 0.9f);
        }

        // Any stored failure rolls back with that status instead of building the game.
        if (loadStage == AssetBundleStatus.Checking)
        {
            yield return DoLoadGamePlay(maxFillAmount);
        }
        else
        {
            yield return DoRollBack((int)loadStage);
        }
    }

    IEnumerator DoLoadGamePlay(float maxFillAmount)
    {
        // Moves the bar on to 90%, 95% and 100% of maxFillAmount between the music, MIDI and map
        // steps. A failed music or MIDI load sets AssetNull, which ends in DoRollBack with 999, so
        // the player sees the generic error with #999.
        while (imageLoad.fillAmount < maxFillAmount * 0.9f)
        {
            imageLoad.fillAmount += 0.01f;
            OnAssetDownloadProgress(LocalizationHelper.Key("Processing"), imageLoad.fillAmount, imageLoad.fillAmount, maxFillAmount * 0.9f);
            yield return null;
        }

        UIManager.instance.playMusicIsChecking = false;
        // The callback marks AssetNull when the track's music did not load.
        yield return UIManager.instance.DoPlayMusic(curTrack.source, 0, false, 0.01f, false, false, (isLoaded) =>
        {
            if (!isLoaded)
            {
                loadStage = AssetBundleStatus.AssetNull;
            }
        });

        while (imageLoad.fillAmount < maxFillAmount * 0.95f)
        {
            imageLoad.fillAmount += 0.01f;
            OnAssetDownloadProgress(LocalizationHelper.Key("Processing"), imageLoad.fillAmount, imageLoad.fillAmount, maxFillAmount * 0.95f);
            yield return null;
        }

        // MIDI is loaded only if the music succeeded.
        if (loadStage == AssetBundleStatus.Checking)
        {
            yield return UIManager.instance.DoLoadMidi(curTrack.note, (isLoaded) =>
            {
                if (!isLoaded)
                {
                    loadStage = AssetBundleStatus.AssetNull;
                }
            });
        }

        while (imageLoad.fillAmount < maxFillAmount * 1f)
        {
            imageLoad.fillAmount += 0.01f;
            OnAssetDownloadProgress(LocalizationHelper.Key("Processing"), imageLoad.fillAmount, imageLoad.fillAmount, maxFillAmount * 1f);
            yield return null;
        }

        if (loadStage == AssetBundleStatus.Checking)
        {
            // On success, the music fades out, the rebirth count resets, and the game objects turn
            // on before MapRegenaration builds the map from the track's notes.
            yield return UIManager.instance.DoMusicFadeOut(0.15f);

            textStatus.text = LocalizationHelper.Key("HaveARelaxingTime");
            if (popupGameOver != null)
            {
                popupGameOver.rebornCount = 0;
            }
            gameContent.SetActive(true);
            touchPanel.SetActive(true);

            // When the map is ready, GoToGame fades the loading canvas and only then sets Done. So
            // right after Loading returns, loadStage is Checking or MapGenarateTimeOut, and only
            // the timeout leads to a rollback here.
            yield return MapRegenaration.instance.Loading(curTrack.note, (onDone) =>
            {
                if (onDone)
                {
                    GoToGame(() =>
                    {
                        textStatus.text = string.Empty;
                        UIToast.instance.Hide();
                        gamePlayCanvas.Show();

                        loadStage = AssetBundleStatus.Done;
                        RhythmHelper.instance.SetOnActionOnBeat(UIManager.graphicQuality > GraphicQuality.VeryLow);
                    });
                }
                else
                {
                    loadStage = AssetBundleStatus.MapGenarateTimeOut;
                }
            });

            if (loadStage == AssetBundleStatus.MapGenarateTimeOut)
            {
                yield return DoRollBack((int)AssetBundleStatus.MapGenarateTimeOut);
            }
        }
        else
        {
            yield return DoRollBack(999);
        }
    }

    public IEnumerator DoRollBack(int status)
    {
        StopCoroutine(DoLoadStage());
        // Sends the loading canvas back to the stage list, drains the bar 0.01 per frame to empty,
        // hides the game objects, then shows an error toast whose text depends on status.
        RollBackLoadStage(null);

        while (imageLoad.fillAmount > 0)
        {
            imageLoad.fillAmount -= 0.01f;
            yield return null;
        }
        textLoad.text = ":(";
        imageLoad.fillAmount = 0;

        gameContent.SetActive(false);
        touchPanel.SetActive(false);
        UIToast.instance.Hide();

        string errorTitle = string.Empty;
        string errorDetail = string.Empty;

        // No connection (CheckNull) asks the player to connect. A version check error or a missing
        // asset reads as a lost connection. Any other code, such as the 999 from DoLoadGamePlay,
        // asks for an error report with that code.
        if (status == (int)AssetBundleStatus.CheckNull)
        {
            errorTitle = LocalizationHelper.Key("PleaseConnectToTheInternet");
            errorDetail = LocalizationHelper.Key("ToDownloadNecessaryFiles");
        }
        else if (status == (int)AssetBundleStatus.CheckVersionError || status == (int)AssetBundleStatus.AssetNull)
        {
            errorTitle = LocalizationHelper.Key("ConnetionWasLost");
            errorDetail = LocalizationHelper.Key("NoInternetNotice");
        }
        else
        {
            errorTitle = LocalizationHelper.Key("UnableToLoadGame");
            errorDetail = LocalizationHelper.Key("PleaseSendUsThisErrorReportToHelpFix") + " #" + status;
        }

        textStatus.text = string.Empty;
        UIToast.instance.ShowError(errorTitle + "\n" + errorDetail);
    }

    void RollBackLoadStage(Action actionOnDone)
    {
        // Tweens the loading canvas over 0.3 s back to the second child of the list item now in
        // view, and to scale 1. It then hides the canvas and shows the stage list before calling
        // actionOnDone. The current view needs at least two children.
        var transform = StageListView.instance.uiListView.GetCurrentView<Transform>();
        var startPos = transform.GetChild(1);

        float time = 0.3f;
        loadStageCanvas.DOMove(startPos.position, time);
        loadStageCanvas.DOScale(1f, time).OnComplete(() => {
            loadStageCanvas.gameObject.SetActive(false);
            stagesCanvas.Show();

            if (actionOnDone != null)
            {
                actionOnDone();
            }
        });
    }

    void GoToGame(Action actionOnDone)
    {
        // Fades the loading canvas out over 0.2 s, hides it, and restores alpha to 1 so it shows
        // fully next time. The bar is emptied and its label set to the stage number before
        // actionOnDone runs.
        var alphaLoad = loadStageCanvas.GetComponent<CanvasGroup>();
        DOVirtual.Float(1f, 0f, 0.2f,(x) => alphaLoad.alpha = x)
        .OnComplete(()=> {
            alphaLoad.gameObject.SetActive(false);
            alphaLoad.alpha = 1f;
            textLoad.text = curStage.numb.ToString();
            imageLoad.fillAmount = 0;

            if (actionOnDone != null)
            {
                actionOnDone();
            }
        });
    }

    public void ResetGameData(bool resetPlayerData)
    {
        // A full reset asks for confirmation first. The content-test switch passes false and
        // reloads at once, keeping player data.
        if (resetPlayerData)
        {
            popupMesBox.Show("Reset Data", "Are you sure to delete your saved record?", "Are you sure", false, () => {
                textStatus.text = LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait");
                StartCoroutine(DoResetPlayerData(resetPlayerData));
            }, null);
        }
        else
        {
            textStatus.text = LocalizationHelper.Key("Processing") + LocalizationHelper.Key("pleaseWait");
            StartCoroutine(DoResetPlayerData(resetPlayerData));
        }
    }

    IEnumerator DoResetPlayerData(bool resetPlayerData)
    {
        //Back to stage list, Delete all playerData
        if (gamePlayCanvas.state == UIAnimation.State.IsShow)
        {
            // Leaves play first if the game canvas is up, then resets all UI animations, shows the
            // splash and waits 3 seconds before saving.
            BackFromGamePlay();
        }

        yield return UIManager.instance.DoResetAllUIAnimation();

        splashCanvas.Show();
        while (splashCanvas.state != UIAnimation.State.IsShow)
        {
            yield return null;
        }
        yield return new WaitForSeconds(3f);

        // With resetPlayerData true, SaveUserData clears UserData, PlayerPrefs and the stored
        // file, so LoadGameData starts as a first open from bundled data. With false it only
        // saves, and LoadGameData reuses the data in memory.
        SaveUserData(false, 0, 0, 0, 0, resetPlayerData);
        LoadGameData();
    }

    public bool IsPopupShowing()
    {
        // Reports whether any of the five popups' objects is active, judged by object activity
        // rather than animation state.
        return instance.popupGameOver.gameObject.activeSelf
            || instance.popupIAP.gameObject.activeSelf
            || instance.popupMesBox.gameObject.activeSelf
            || instance.popupSettings.gameObject.activeSelf
            || instance.popupAbout.gameObject.activeSelf;
    }

    public void UnlockStage()
    {
        // A watched ad unlocks the stage for one day by setting unlockTemp 24 hours ahead.
        // SaveUserData then copies unlockTemp to the stored stage and saves a cloud copy. While
        // that time is ahead, CheckTrackUnlock will not unlock the next stage from this one.
        curStage.unlockTemp = DateTime.Now.AddDays(1).Ticks;
        SaveUserData(true);
        curStageView.FillData(null, null);
        UIToast.instance.ShowUnlock(LocalizationHelper.Key("ShowVideoAdComplete") + "\n" + LocalizationHelper.Key("Unlocked") + " “" + curTrack.name.Trim() + "”...");
    }

    public void BonusLife()
    {
        // Adds the configured lives per ad, clears the game-over popup's die and rebirth counts,
        // and saves with a cloud copy.
        LifeCountdownHelper.AddLife(GetBonusLifeEachAds());
        popupGameOver.ResetDieCount();
        popupGameOver.ResetRebornCount();
        SaveUserData(true);

        UIToast.instance.ShowNotice(LocalizationHelper.Key("ShowVideoAdComplete") + "\n" + LocalizationHelper.Key("Got") + " " + GetBonusLifeEachAds()+ " " + LocalizationHelper.Key("lifes") + " ...", 3f);
    }

    /// <summary>
    /// This getter and the ones below read GameConfig directly, so UserData must already be loaded.
    /// </summary>
    public static int GetMapOffsetAppear()
    {
        return GameConfig.mapOffsetAppear;
    }

    public static int GetRankToUnlockNewStage()
    {
        return GameConfig.starToUnlockNewStage;
    }

    public static int GetBonusLifeEachAds()
    {
        return GameConfig.lifeEachWatchAds;
    }

    public static int GetBonusLifePurchase()
    {
        return GameConfig.lifeEachPurchase;
    }

    public static int GetHoursInfinityLife()
    {
        return GameConfig.lifeInfinityInHour;
    }

    public static int GetMaxLife()
    {
        return GameConfig.lifeMax;
    }

    public static int GetTimePerLife()
    {
        return GameConfig.lifeBySeconds;
    }

    public static float GetMinSavePoint()
    {
        // With two or more real checkpoints, the first one is the minimum save point; otherwise
        // the config default is used.
        return MapRegenaration.instance.realCheckpointProcess.Count >= 2 ? MapRegenaration.instance.realCheckpointProcess[0]: GameConfig.pointSaveDafault;
    }

    public static int GetMaxSavePoint()
    {
        return 100;
    }

    public static int GetMaxDieCountToRate()
    {
        return GameConfig.countDieToRate;
    }

    public static int GetMaxDieCountToShowAds()
    {
        return GameConfig.countDieToShowAds;
    }

    public static int GetMaxRebornCountToShowAds()
    {
        return GameConfig.countRebornToShowAds;
    }

    public static float GetUnlockNewStage()
    {
        // starToUnlockNewStage counts stars from 1, while pointStar is indexed from 0 and the
        // index is clamped to the array. For example, a value of 2 reads pointStar[1], and 0 or
        // less reads pointStar[0].
        var index = Mathf.Clamp(GameConfig.starToUnlockNewStage - 1, 0, GameConfig.pointStar.Length - 1);
        return GameConfig.pointStar[index];
    }

    public static int GetBonusByRange(float range)
    {
        // Walks from the last entry backward and returns the score of the first entry whose range
        // is at least the given value. For example, with value 0.2 and a last range of 0.5, that
        // last score returns at once. A value above every range gives 0.
        for (int i = GameConfig.pointBonus.Length - 1; i >= 0; i--)
        {
            if (range <= GameConfig.pointBonus[i].range)
            {
                return GameConfig.pointBonus[i].score;
            }
        }
        return 0;
    }

    public static float GetTimeLevelPerStarPoint(double progress)
    {
        // A missing level list gets the defaults 50, 85 and 100, written into the config itself.
        if (GameConfig.minTimePerNoteLevel == null || GameConfig.minTimePerNoteLevel.Length == 0)
        {
            GameConfig.minTimePerNoteLevel = new int[] { 50, 85, 100 };
        }

        // Returns the level for the first star threshold the progress has not reached. For
        // example, thresholds 30, 60, 90 and progress 45 give index 1, so 85 with the defaults.
        // Progress at or above every threshold gives 100.
        for (int i = 0; i < GameConfig.pointStar.Length; i++)
        {
            if (progress < GameConfig.pointStar[i])
            {
                return GameConfig.minTimePerNoteLevel[i];
            }
        }

        return 100;
    }

    public void IAP_PurchaseLife()
    {
        // Works like BonusLife, but grants the purchase amount and saves locally only.
        LifeCountdownHelper.AddLife(GetBonusLifePurchase());
        popupGameOver.ResetDieCount();
        popupGameOver.ResetRebornCount();
        SaveUserData(false);

        UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing") + "\n" + LocalizationHelper.Key("Got") + " " + GetBonusLifePurchase() + " " + LocalizationHelper.Key("lifes") + " ...", 3f);
    }

    public void IAP_InfiniteLife()
    {
        LifeCountdownHelper.InfiniteLife(GameConfig.lifeInfinityInHour);
        popupGameOver.ResetDieCount();
        popupGameOver.ResetRebornCount();
        SaveUserData(false);

        UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing") + "\n" + LocalizationHelper.Key("Got") + " " + GetHoursInfinityLife() + " " + LocalizationHelper.Key("HoursToInfiniteLife") + " ...", 3f);
    }

    public void IAP_RemoveAds()
    {
        // The thank-you toast shows only when ads were not yet removed, so a repeat call is
        // silent. The flag is set and saved with a cloud copy either way, and the button hides
        // after 0.5 s.
        if (!UserData.removedAds)
        {
            UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing"), 3f);
        }

        UserData.removedAds = true;
        SaveUserData(true);

        DOVirtual.DelayedCall(0.5f, ()=> {
            popupIAP.buttonRemoveAds.SetActive(false);
        });
    }

    public void IAP_VIP(string productId)
    {
        if (!UserData.vip)
        {
            UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYouForPurchasing"), 3f);
        }

        UserData.vip = true;
        UserData.removedAds = true;
        // VIP adds 35,996,400, the seconds in 9999 hours, to both currentLife and
        // infinityLifeCountDown, and clears the life countdown. The purchase analytics event is
        // sent with the delayed UI update.
        UserData.currentLife += (int)TimeSpan.FromHours(9999).TotalSeconds;
        UserData.currentLifeCountDown = 0;
        UserData.infinityLifeCountDown += (long)TimeSpan.FromHours(9999).TotalSeconds;
        SaveUserData(true);

        DOVirtual.DelayedCall(0.5f, () => {
            popupIAP.buttonRemoveAds.SetActive(false);
            popupIAP.buttonVip.SetActive(false);
            popupIAP.buttonVipDisCount.SetActive(false);
            popupIAP.isVip.SetActive(true);

            UILogView.Log("IAP_VIP: " + productId);
            AnalyticsHelper.instance.IAP(productId, "success");
        });
    }

    public void IAP_Click(string productId)
    {
        UILogView.Log("IAP_Click: " + productId);
        AnalyticsHelper.instance.IAP(productId, "click");
    }
    public void IAP_Failed(string productId)
    {
        UILogView.Log("IAP_Failed: " + productId);
        AnalyticsHelper.instance.IAP(productId, "failed");
    }

    public void IAP_RestoreDone(string productId)
    {
        // Only the ad-removal id and the two VIP ids change anything; any other id just saves
        // locally. A cloud save happens only when something was restored. Each reported VIP
        // restore adds another 9999 hours to the infinite-life countdown.
        bool isChange = false;
        if (productId == "com.evvezo.db.remove_ads")
        {
            isChange = true;
            UserData.removedAds = true;
            popupIAP.buttonRemoveAds.SetActive(false);

            UILogView.Log("RestoreDone: " + productId);
            UIToast.instance.ShowNotice(LocalizationHelper.Key("TransactionsRestoredCompleted"), 3f);
        }

        if (productId == "com.evvezo.db.vip" || productId == "com.evvezo.db.vip_discount")
        {
            isChange = true;
            UserData.vip = true;
            UserData.removedAds = true;
            UserData.infinityLifeCountDown += (long)TimeSpan.FromHours(9999).TotalSeconds;
            popupIAP.buttonVip.SetActive(false);
            popupIAP.buttonRemoveAds.SetActive(false);

            UILogView.Log("RestoreDone: " + productId);
            UIToast.instance.ShowNotice(LocalizationHelper.Key("TransactionsRestoredCompleted"), 3f);
        }

        SaveUserData(isChange);
    }

    public void GPGCheck(Button button)
    {
        // Works as a toggle: a signed-in player is signed out. Otherwise the cloud copy is loaded,
        // with the button disabled and isBusy set, so GPGSave and GPGLoad wait until a result
        // arrives.
        if (GooglePlayGamesHelper.IsAuthenticated())
        {
            GooglePlayGamesHelper.instance.SignOut();
        }
        else
        {
            button.interactable = false;
            UIToast.instance.ShowLoading(LocalizationHelper.Key("LoadingPleaseWait"), 5f);
            GooglePlayGamesHelper.isBusy = true;
            GooglePlayGamesHelper.instance.LoadGameData<PlayerOnCloud>((onLoadDone, onCloud) => {
                // A slot never written loads as null: the local data then goes to the cloud.
                onCloud = onCloud ?? ConvertToCloud(UserData);
                // Purchase flags from the cloud are merged in either way. Then the copy with more
                // total perfects wins. The cloud copy overwrites local data and refreshes the
                // list; on a tie or fewer, local data is saved to the cloud, and isBusy clears
                // only after that save reports.
                if (onLoadDone == 1 && onCloud != null)
                {
                    UILogView.Log("[GooglePlayGamesHelper]: LOAD from Cloud Perfect: " + onCloud.totalPerfect + "/" + UserData.totalPerfect);

                    if (onCloud.removedAds)
                    {
                        UserData.removedAds = true;
                    }

                    if (onCloud.vip)
                    {
                        UserData.vip = true;
                    }

                    if (onCloud.totalPerfect > UserData.totalPerfect)
                    {
                        UserData = ConvertToClient(onCloud);
                        if (StageListView.instance != null)
                        {
                            StageListView.instance.FillData(false);
                        }
                        UIToast.instance.Hide();
                        button.interactable = true;
                        GooglePlayGamesHelper.isBusy = false;
                        UILogView.Log("[GooglePlayGamesHelper]: LOAD from Cloud and SAVE to Client");
                    }
                    else
                    {
                        GooglePlayGamesHelper.instance.SaveGameData<PlayerOnCloud>((onSaveDone) =>
                        {
                            UIToast.instance.Hide();
                            button.interactable = true;
                            GooglePlayGamesHelper.isBusy = false;
                            UILogView.Log("[GooglePlayGamesHelper]: LOAD from Client and SAVE to Cloud");

                        }, ConvertToCloud(UserData));
                    }
                }
                else
                {
                    // A failed load shows an error and frees both the button and the busy flag.
                    UIToast.instance.ShowNotice(LocalizationHelper.Key("UnableToLoadGame"), 3f);
                    button.interactable = true;
                    GooglePlayGamesHelper.isBusy = false;
                }
            });
        }
    }

    public void GPGLeaderBoardPerfectShow()
    {
        // Submits the total perfect count first, and opens the leaderboard only after the submit
        // reports.
        GooglePlayGamesHelper.instance.LeaderboardAddScore((onDone) => {
            GooglePlayGamesHelper.instance.LeaderboardUIShow("YOUR_LEADERBOARD_PERFECT_ID");
        }, "YOUR_LEADERBOARD_PERFECT_ID", UserData.totalPerfect, true);
    }

    public void GPGAchievementsShow()
    {
        GooglePlayGamesHelper.instance.AchievementsShow();
    }

    public void GPGAchievement()
    {
        // Each achievement gets an increment computed from the stored stages. The first two get
        // unlocked stages minus one (5 unlocked gives 4). The others get the count of rank-3
        // stages, the sum of ranks, and the total play count. Zero totals are not sent.
        if (GooglePlayGamesHelper.IsAuthenticated())
        {

            //Un lock all stages
            int unlockSum = UserData.stages.Where(x => x.unlock == 1).Count() - 1;
            if (unlockSum > 0)
            {
                GooglePlayGamesHelper.instance.AchievementIncrementing((onDone) => {
                }, "YOUR_ACHIEVEMENT_WAY_SERIES_ID", unlockSum);
            }

            int getUnlockTwo = (UserData.stages.Where(x => x.unlock == 1).Count() - 1);
            if (getUnlockTwo > 0)
            {
                GooglePlayGamesHelper.instance.AchievementIncrementing((onDone) => {
                }, "YOUR_ACHIEVEMENT_WAY_TRILOGY_ID", getUnlockTwo);
            }

            //Unlock stages with flawless score
            int getThreeStar = UserData.stages.Where(x => x.rank == 3).Count();
            if (getThreeStar > 0)
            {
                GooglePlayGamesHelper.instance.AchievementIncrementing((onDone) => {
                }, "YOUR_ACHIEVEMENT_FLAWLESS_ID", getThreeStar);
            }

            //Unlock point
            int getUnlockPoint = UserData.stages.Sum(x => x.rank);
            if (getUnlockPoint > 0)
            {
                GooglePlayGamesHelper.instance.AchievementIncrementing((onDone) => {
                }, "YOUR_ACHIEVEMENT_SHOW_OFF_ID", getUnlockPoint);
            }

            //Play level in different stages
            if (UserData.stages.Sum(x => x.totalPlay) > 0)
            {
                GooglePlayGamesHelper.instance.AchievementIncrementing((onDone) => {
                }, "YOUR_ACHIEVEMENT_SHINE_BRIGHT_ID", (int)UserData.stages.Sum(x => x.totalPlay));
            }
        }
    }

    public void GPGSave()
    {
        // Skipped while not signed in, or while a load or merge holds isBusy. The save result is
        // ignored.
        if (GooglePlayGamesHelper.IsAuthenticated() && !GooglePlayGamesHelper.isBusy)
        {
            GooglePlayGamesHelper.instance.SaveGameData<PlayerOnCloud>((onSaveDone) =>
            {
            }, ConvertToCloud(UserData));
        }
    }

    public void GPGLoad()
    {
        if (GooglePlayGamesHelper.IsAuthenticated() && !GooglePlayGamesHelper.isBusy)
        {
            // isBusy stays set for the whole load, so GPGSave cannot write the cloud copy
            // mid-load.
            GooglePlayGamesHelper.isBusy = true;
            GooglePlayGamesHelper.instance.LoadGameData<PlayerOnCloud>((onLoadDone, onCloud) => {
                if (onLoadDone == 1 && onCloud != null)
                {
                    // In GPGLoad the side with more unlocked stages wins.
                    int onCloudUnlock = onCloud.stages.Where(x => x.unlock == 1).Count();
                    int userDataUnlock = UserData.stages.Where(x => x.unlock == 1).Count();
                    if (onCloudUnlock > userDataUnlock)
                    {
                        UserData = ConvertToClient(onCloud);
                    }
                }
                // Cleared after a failed load too, so later saves and loads still run.
                GooglePlayGamesHelper.isBusy = false;

            });
        }
    }

    private UserData ConvertToClient(PlayerOnCloud cloud)
    {
        // Writes the cloud copy into the current UserData in place and returns that same object.
        // Profile fields come from the cloud, while removedAds and vip are only ever switched on
        // here, never off.
        UserData.id = cloud.id;
        UserData.email = cloud.email;
        UserData.name = cloud.email;

        UserData.lastPlayStage = cloud.lastPlayStage;
        UserData.isRated = cloud.isRated;
        UserData.currentChar = cloud.currentChar;
        UserData.totalCoin = cloud.totalCoin;
        UserData.totalPerfect = cloud.totalPerfect;

        if (cloud.removedAds)
        {
            UserData.removedAds = cloud.removedAds;
        }

        if (cloud.vip)
        {
            UserData.vip = cloud.vip;
            UserData.removedAds = true;
            // Every merge of a VIP cloud copy adds another 9999 hours to the infinite-life
            // countdown.
            UserData.infinityLifeCountDown += (long)TimeSpan.FromHours(9999).TotalSeconds;
        }

        // Stages are matched by id, and cloud stages with no local match are skipped. Unlock state
        // and timed unlock come from the cloud outright. Rank, plays, time, progress, perfects and
        // best score keep the higher of the two, so local rank 3 with cloud rank 1 stays 3.
        foreach (var item in cloud.stages)
        {
            var stage = UserData.stages.FirstOrDefault(x => x.id == item.id);
            if (stage != null)
            {
                stage.unlock = item.unlock;
                stage.unlockTemp = item.unlockTemp;
                if (stage.rank < item.rank)
                {
                    stage.rank = item.rank;
                }
                if (stage.totalPlay < item.totalPlay)
                {
                    stage.totalPlay = item.totalPlay;
                }
                if (stage.totalTime < item.totalTime)
                {
                    stage.totalTime = item.totalTime;
                }
                if (stage.process < item.process)
                {
                    stage.process = item.process;
                }
                if (stage.perfect < item.perfect)
                {
                    stage.perfect = item.perfect;
                }
                if (stage.bestScore < item.bestScore)
                {
                    stage.bestScore = item.bestScore;
                }
            }
        }

        return UserData;
    }

    private PlayerOnCloud ConvertToCloud(UserData user)
    {
        // The stage list is assigned by reference, so the cloud object and UserData share the same
        // Stage objects.
        return new PlayerOnCloud()
        {
            id = user.id,
            email = user.email,
            name = user.email,
            removedAds = user.removedAds,
            vip = user.vip,
            updateTime = user.updateTime,
            stages = user.stages,

            lastPlayStage = user.lastPlayStage,
            isRated = user.isRated,
            currentChar = user.currentChar,
            totalCoin = user.totalCoin,
            totalPerfect = user.totalPerfect
        };
    }

    public static void SaveUserData(bool saveCloud, int score = 0, int perfect = 0, int rank = 0, int process = 0, bool reset = false)
    {
        // Does nothing while UserData is null. With a current stage and track, the passed score,
        // perfect, rank and process only raise the stage's bests, and a higher rank forces a cloud
        // save. For example, rank 2 stored and rank 3 passed sets 3 and saves to the cloud.
        if (UserData != null)
        {
            //Check best Star && Rank
            if (curStage != null && curTrack != null)
            {
                if (curStage.rank < rank)
                {
                    curStage.rank = rank;
                    saveCloud = true;
                }

                if (curStage.perfect < perfect)
                {
                    curStage.perfect = perfect;
                }

                if (curStage.bestScore < score)
                {
                    curStage.bestScore = score;
                }

                if (curStage.process < process)
                {
                    curStage.process = process;
                }

                // The bests and timed unlock are copied to the stage stored under the current
                // track's id, and the stage view is redrawn.
                var saveStage = UserData.stages.FirstOrDefault(x => x.id == curTrack.id);
                if(saveStage != null)
                {
                    saveStage.perfect = curStage.perfect;
                    saveStage.process = curStage.process;
                    saveStage.rank = curStage.rank;
                    saveStage.unlockTemp = curStage.unlockTemp;
                }

                curStageView.FillData(curStage, curTrack);
            }

            //Reset player data
            if (reset)
            {
                // A reset drops the data and the current selection, deletes every PlayerPrefs key
                // (so the next load is a first open), sets debugStage back to 1, and deletes the
                // stored file.
                curTrack = null;
                curStage = null;
                UserData = null;

                PlayerPrefs.DeleteAll();
                PlayerPrefs.SetInt("debugStage", 1);
                StorageHelper.DeleteData("UserData");
            }
            else
            {
                //Save stage unlocked
                string stagesUnlocked = string.Empty;
                // Unlocked stage ids are joined with a trailing bar: stages a and c give "a|c|".
                // LoadStagesUnlock splits this string back apart.
                foreach (var item in UserData.stages)
                {
                    if (item.unlock == 1)
                    {
                        stagesUnlocked += item.id + "|";
                    }
                }

                //Save last play stage
                if (curStage != null)
                {
                    UserData.lastPlayStage = curStage.index;
                }

                //Time stamp
                UserData.updateTime = DateTime.Now.ToString();

                //Save to PlayerPrefs
                PlayerPrefs.SetString("StagesUnlock", stagesUnlocked);
                PlayerPrefs.Save();

                //Save to client
                StorageHelper.SaveData<UserData>("UserData", UserData);
            }

            //Save to cloud
            if (saveCloud)
            {
                instance.GPGSave();
            }
        }
    }

    private UserData LoadUserData()
    {
        // Tries, in order, the stored file, a bundled JSON text resource, and a new object with
        // the built-in tracks; any exception also ends in that new object. The last-open time and
        // hours since then come from the saved updateTime.
        UserData user = new UserData();

        try
        {
            user = StorageHelper.LoadData<UserData>("UserData") as UserData;
            if (user == null)
            {
                TextAsset json = Resources.Load<TextAsset>("dancing-ballz");
                if (json != null && !string.IsNullOrEmpty(json.ToString()))
                {
                    user = JsonUtility.FromJson<UserData>(json.ToString());
                    UILogView.Log("Load from Json");
                }
            }

            if (user == null)
            {
                user = new UserData()
                {
                    tracks = defaultTrackList
                };
                UILogView.Log("Load from Class");
            }

            if (user != null)
            {
                //Update track list
                lastOpen = DateTime.Now;
                // TryParse sets lastOpen to DateTime.MinValue when updateTime is missing or
                // unreadable, and lastHoursAgo then keeps its old value.
                if (DateTime.TryParse(user.updateTime, out lastOpen))
                {
                    lastHoursAgo = (DateTime.Now - lastOpen).TotalHours;
                }

                // Data with a null or empty track list gets the built-in list.
                if (user.tracks == null || !user.tracks.Any())
                {
                    user.tracks = defaultTrackList;
                }
            }
        }
        catch (Exception ex)
        {
            user = new UserData()
            {
                tracks = defaultTrackList
            };
            Debug.LogError("LoadUserData: " + ex.Message);
        }
        return user;
    }

    private void LoadStagesUnlock()
    {
        // Walks the tracks in index order and numbers them from 0 in numb, placeholders included,
        // so the leading placeholder takes 0 and the first real track 1. Each track gets a stage
        // matched by id and index, created when missing.
        if (UserData != null && UserData.stages != null && UserData.tracks != null)
        {
            int sum = 0;
            int level = 0;
            foreach (var trackInList in UserData.tracks.OrderBy(x => x.index).ToList())
            {
                Stage stageExisted = UserData.stages.FirstOrDefault(x => x.id == trackInList.id && x.index == trackInList.index);
                if (stageExisted != null)
                {
                    stageExisted.id = trackInList.id;
                    stageExisted.index = trackInList.index;
                    stageExisted.numb = sum;
                }
                else
                {
                    UserData.stages.Add(new Stage()
                    {
                        id = trackInList.id,
                        index = trackInList.index,
                        numb = sum
                    });
                }

                if (!string.IsNullOrEmpty(trackInList.id))
                {
                    // Difficulty rises one level per real track but drops back 3 at numb 8, 15, 22
                    // and so on. For example, numbs 1 to 7 get levels 0 to 6 and numb 8 gets 4.
                    // Speed is speedMin plus level times speedStep, so level 4 plays at 0.128.
                    if (sum >= 7 && sum % 7 == 1)
                    {
                        level -= 3;
                    }

                    trackInList.level = level;
                    trackInList.speed = Mathf.Clamp(speedMin + (trackInList.level * speedStep), speedMin, speedMax);
                    level++;
                    Debug.Log(sum + " " + trackInList.level + " " + trackInList.speed.ToString("0.0000"));
                }

                sum++;
            }

            //Set unlock for all stage by stage unlock in player prefs
            string sUnlock = PlayerPrefs.GetString("StagesUnlock", string.Empty);
            // Split on an empty saved string still returns one empty entry, so this block always
            // runs and CheckTrackUnlock is applied to every stage, listed or not.
            var stageUnlock = sUnlock.Split('|');
            if (stageUnlock != null && stageUnlock.Any())
            {
                foreach (var stage in UserData.stages)
                {
                    if (stageUnlock.Any(x => x.Trim() == stage.id.Trim()))
                    {
                        stage.unlock = 1;
                    }
                    CheckTrackUnlock(stage);
                }
            }
            // Keeps the remembered stage inside the list: with 12 tracks, a remembered 15 becomes
            // 11.
            if (UserData.lastPlayStage >= UserData.tracks.Count)
            {
                UserData.lastPlayStage = UserData.tracks.Count - 1;
            }
        }
    }
}
