using System;
using System.Collections;
using System.Collections.Generic;
using Evvezo.Utils;
using MultiThread;
using UnityEngine;
using UnityEngine.UI;

namespace Evvezo.CrossPromotion
{
    public class InHouseCrossPromotion : SingletonMono<InHouseCrossPromotion>
    {
        [SerializeField] private bool isShowLog = true;

        [SerializeField] private string androidLink;

        [SerializeField] private string iosLink;

        [SerializeField] private GameObject panelCR;

        [SerializeField] private VideoCrossPromotion videoCross;

        [SerializeField] private Image imageCross;
        [SerializeField] private Image panel;
        [SerializeField] private RectTransform panelVideo;
        [SerializeField] private GameObject panelSpecialUIFront;
        [SerializeField] private GameObject panelSpecialUIBack;
        [SerializeField] private GameObject panelSpecialUIInstall;
        [SerializeField] private UnityEngine.UI.CanvasScaler canvasScaler;

        private InHouseCrossData inHouseAdsData;
        private CrossElement currentAdsItem;
        private CrossElementVariant currentAdsItemVar;

        private Sprite imageSpr;
        private string advertisingId = string.Empty;

        private bool isLoadImageCrossSuccess;
        private bool isLoadVideoCrossSuccess;
        private bool isThread = true;
        private bool isScalePanel;
        private bool isClickAds;
        private float timeBeginCallShowAd;
        private float timeBeginShowPopup;
        private AdsStatus adsStatus;

        public static Action<string> onShowAds;
        public static Action<string> onCloseAds;
        public static Action<string> onClickAds;
        public static Action<string> onResumeAppFromAds;
        public static Action<string,string,string> onLogEvent;
        private bool isInitial = true;
        private CRAds crAds = CRAds.None;
        private float timePause;
        private List<string> AppInstalledList = new List<string>();
        private System.Random rand = new System.Random();

        private const string PREF_AMA_INDEX = "Ama_CR_Index";
        private const string PREF_AMA_VIDEO_CACHE = "Ama_CR_Video";
        private const string PREF_AMA_INITIAL = "Ama_CR_Initialed";
        private const string PREF_AMA_ADSTYPE = "Ama_CR_AdsType_";
        private const string PREF_AMA_CAPS_CACHE = "Ama_CR_Cap_Cache";
        private const string SERVER_LINK = "https://crosspromo-server.example/";
        public const string PREF_AMA_IMPRESS_TIME_ = "Ama_Impress_Time_";
        
        //Setting url
        private string crossSettingLink = string.Empty;

        //Current Ads
        private int curIndex;

        private List<char> listNumberStr = new List<char>
        {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
        };
        
        private void Start()
        {
            imageCross.GetComponent<Button>().onClick.AddListener(OnClick);
            Application.RequestAdvertisingIdentifierAsync((advertising, trackingEnabled, error) =>
            {
                Debug.Log("advertisingId2 " + advertising + "," + trackingEnabled + "," + error);
                advertisingId = advertising;
                if (advertisingId == null)
                {
                    advertisingId = string.Empty;
                }

                if (!string.IsNullOrEmpty(advertisingId))
                {
                    //Processing Report install
                    ReportInitialize();
                }

                //Config loaded before the id: pick the room now
                if (inHouseAdsData != null && crAds == CRAds.None)
                {
                    ProcessInHouseConfig();
                }
            });
            OnServerInitialized();
        }

        public string GetAdsId()
        {
            return advertisingId;
        }

        private void Update()
        {
        }

        public int GetCurrentIndex()
        {
            return curIndex;
        }

        public CRAds ShowCrossAds()
        {
            if (isInitial)
            {
                if (adsStatus == AdsStatus.Background)
                {
                    timeBeginCallShowAd = Time.realtimeSinceStartup;
                    adsStatus = AdsStatus.CallShowAds;
                    isClickAds = false;
                    ProcessShowInHouseAds();
                }
                else if (adsStatus == AdsStatus.FinishAds)
                {
                    timeBeginCallShowAd = Time.realtimeSinceStartup;
                    isLoadImageCrossSuccess = false;
                    isLoadVideoCrossSuccess = false;
                    adsStatus = AdsStatus.CallShowAds;
                    isClickAds = false;
                    ProcessInHouseConfig();
                }
            }

            return crAds;
        }

        private void OnServerInitialized()
        {
            crossSettingLink = iosLink;
#if UNITY_ANDROID
            crossSettingLink = androidLink;
#endif
            if (string.IsNullOrEmpty(crossSettingLink))
            {
                ShowLog("Please Setting Cross Promotion Link");
            }
            else
            {
                ShowLog("crossSettingLink:" + crossSettingLink);
            }

            LoadConfig();
        }

        private void LoadConfig()
        {
            ResourceLoaderManager.Instance.DownLoadWWW(crossSettingLink, res =>
            {
                if (res != null && string.IsNullOrEmpty(res.error))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(res.text) && res.text.Contains("cross_items"))
                        {
                            try
                            {
                                inHouseAdsData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<InHouseCrossData>(res.text);
                                ProcessInHouseConfig();
                            }
                            catch (Exception e)
                            {
                                isInitial = false;
                                ShowLog("LoadConfig Decode Error:"+e.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        isInitial = false;
                        Debug.LogError("Decode Cross Promotion Setting Error");
                    }
                }
            }, 3, 0f);
        }

        private void ProcessInHouseConfig()
        {
            if (inHouseAdsData != null)
            {
                //Random Type Inhouse
                var typeAdsShow = PlayerPrefs.GetInt(PREF_AMA_ADSTYPE + inHouseAdsData.index_update, 0);
                if (typeAdsShow <= 0 || typeAdsShow > 2)
                {
                    typeAdsShow = 0;
                }

                //Room 1: INHOUSE
                //Room 2: Chartboost
                if (typeAdsShow == 0)
                {
                    int rand = GetNumber();
                    ShowLog("GetRandByAdsId:" + rand);
                    if (rand < 0)
                    {
                        //Error
                        return;
                    }

                    if (rand > inHouseAdsData.roll_out)
                    {
                        typeAdsShow = 2;
                    }
                    else
                    {
                        typeAdsShow = 1;
                    }

                    PlayerPrefs.SetInt(PREF_AMA_ADSTYPE + inHouseAdsData.index_update, typeAdsShow);
                }

                ShowLog("CR Type:" + typeAdsShow);
                if (typeAdsShow == 2)
                {
                    crAds = CRAds.Chartboost;
                    isInitial = false;
                    return;
                }

                if (typeAdsShow == 1)
                {
                    crAds = CRAds.InHouse;
                }

                if (inHouseAdsData.cross_items == null || inHouseAdsData.cross_items.Length < 1)
                {
                    isInitial = false;
                    return;
                }

                if (inHouseAdsData.caps_type.ToLower().Equals("hours"))
                {
                    long lastCap;
                    long.TryParse(PlayerPrefs.GetString(PREF_AMA_CAPS_CACHE, "0"), out lastCap);
                    long dateTimeNow = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                    if (dateTimeNow - lastCap < inHouseAdsData.caps * 3600L)
                    {
                        ShowLog("In Time Caps:" + (dateTimeNow - lastCap));
                        isInitial = false;
                        return;
                    }
                }

                isInitial = true;
                ProcessingFilterCrossAds();
            }
            else
            {
                isInitial = false;
            }
        }

        private void ProcessingFilterCrossAds()
        {
            List<CrossElement> lstCrossAds = new List<CrossElement>();
            for (int i = 0; i < inHouseAdsData.cross_items.Length; i++)
            {
                var bundleId = inHouseAdsData.cross_items[i].bundle_id;
                if (!(CheckBundleId.IsExistBundleID(bundleId) ||
                      bundleId.Equals(Application.identifier)))
                {
                    lstCrossAds.Add(inHouseAdsData.cross_items[i]);
                }
            }

            if (lstCrossAds.Count < 1)
            {
                ShowLog("There are no in house cross ads allow");
                return;
            }

            inHouseAdsData.cross_items = lstCrossAds.ToArray();

            ShowLog("Now Show Ads:" + Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(inHouseAdsData.cross_items));
            int curIndexAds = PlayerPrefs.GetInt(PREF_AMA_INDEX, 0);
            ShowLog("current Ads Index:" + curIndexAds);
            if (curIndexAds < 0)
            {
                curIndexAds = 0;
            }

            //Processing filter view ads
            if (inHouseAdsData.type.ToLower().Equals("loop10"))
            {
                if (curIndexAds >= 10 || curIndexAds >= inHouseAdsData.cross_items.Length)
                {
                    curIndexAds = 0;
                }
            }
            else if (inHouseAdsData.type.ToLower().Equals("loop5"))
            {
                if (curIndexAds >= 5 || curIndexAds >= inHouseAdsData.cross_items.Length)
                {
                    curIndexAds = 0;
                }
            }
            else if (inHouseAdsData.type.ToLower().Equals("loop3"))
            {
                if (curIndexAds >= 3 || curIndexAds >= inHouseAdsData.cross_items.Length)
                {
                    curIndexAds = 0;
                }
            }
            else if (inHouseAdsData.type.ToLower().Equals("loop"))
            {
                if (curIndexAds >= inHouseAdsData.cross_items.Length)
                {
                    curIndexAds = 0;
                }
            }
            else
            {
                curIndexAds = 0;
            }

            PlayerPrefs.SetInt(PREF_AMA_INDEX, curIndexAds);
            currentAdsItem = inHouseAdsData.cross_items[curIndexAds];
            if (currentAdsItem == null)
            {
                return;
            }

            if (currentAdsItem.variants == null || currentAdsItem.variants.Length < 1)
            {
                return;
            }

            int totalRateOut = 0;
            for (int i = 0; i < currentAdsItem.variants.Length; i++)
            {
                totalRateOut += (int)currentAdsItem.variants[i].roll_out;
            }

            int result = rand.Next(totalRateOut);

            int total = 0;
            curIndex = 0;
            for (int i = 0; i < currentAdsItem.variants.Length; i++)
            {
                total += (int)currentAdsItem.variants[i].roll_out;
                if (total > result)
                {
                    curIndex = i;
                    break;
                }
            }

            currentAdsItemVar = currentAdsItem.variants[curIndex];

            ShowLog("Show In House Ads Variants:" + curIndex + "," + curIndexAds);
            if (currentAdsItemVar == null)
            {
                return;
            }

            PreloadData();
        }
        
        private void PreloadData()
        {
            bool isLocal = false;
            string url = currentAdsItemVar.image_link;

            var cacheFile = FileUtilities.GetWritablePath(GetFileCache(currentAdsItemVar.image_link));
            if (FileUtilities.IsFileExist(cacheFile, true))
            {
                ShowLog("Use Cache Image CR");
                isLocal = true;
                url = "file://" + cacheFile;
            }
            else
            {
                ShowLog("Download new Image CR");
            }

            ShowLog("DownLoadWWW:" + url);
            //Download Image First
            ResourceLoaderManager.Instance.DownLoadWWW(url, res =>
            {
                ShowLog("DownLoadWWW: Finish"+url);
                if (res != null && string.IsNullOrEmpty(res.error))
                {
                    ShowLog("DownLoadWWW: Finish 2"+res.error);
                    try
                    {
                        if (res.texture != null)
                        {
                            if (!isLocal)
                            {
                                if (isThread)
                                {
                                    this.StartCoroutineAsync(
                                        SaveFileRoutine(res.bytes, cacheFile, resSave => { OnCompleteLoadImage(res); }));
                                }
                                else
                                {
                                    StartCoroutine(
                                        SaveFileRoutine(res.bytes, cacheFile, resSave => { OnCompleteLoadImage(res); }));
                                }
                            }
                            else
                            {
                                OnCompleteLoadImage(res);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Decode Cross Promotion Image Error:" + e.Message);
                    }
                }
            }, 3, 0f);

            //Check Download video
            var cacheVideoFile = FileUtilities.GetWritablePath(GetFileCacheVideo());
            if (!string.IsNullOrEmpty(currentAdsItemVar.video_link))
            {
                videoCross.Reset();
                string urlVideo = currentAdsItemVar.video_link;
                string localURL = cacheVideoFile;
                bool isCacheExist = FileUtilities.IsFileExist(cacheVideoFile, true);

                var oldVideo = PlayerPrefs.GetString(PREF_AMA_VIDEO_CACHE, string.Empty);
                if (oldVideo.Equals(urlVideo) && isCacheExist)
                {
                    ShowLog("Use Cache Video CR");
                    OnCompleteDownloadVideo(localURL);
                }
                else
                {
                    ShowLog("Download new Video CR");
                    ResourceLoaderManager.Instance.DownLoadWWW(urlVideo, res =>
                    {
                        if (res != null && string.IsNullOrEmpty(res.error))
                        {
                            try
                            {
                                if (res.bytes != null)
                                {
                                    if (isThread)
                                    {
                                        this.StartCoroutineAsync(SaveFileRoutine(res.bytes, cacheVideoFile, resSave =>
                                        {
                                            OnCompleteDownloadVideo(localURL);
                                            PlayerPrefs.SetString(PREF_AMA_VIDEO_CACHE, urlVideo);
                                        }));
                                    }
                                    else
                                    {
                                        StartCoroutine(SaveFileRoutine(res.bytes, cacheVideoFile, resSave =>
                                        {
                                            OnCompleteDownloadVideo(localURL);
                                            PlayerPrefs.SetString(PREF_AMA_VIDEO_CACHE, urlVideo);
                                        }));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Decode Cross Promotion Image");
                            }
                        }
                    }, 3, 0f);
                }
            }
        }

        private int GetNumber()
        {
            int[] charResult = new[] {0, -1};
            int count = 0;
            if (!string.IsNullOrEmpty(advertisingId))
            {
                for (int i = 0; i < advertisingId.Length; i++)
                {
                    for (int j = 0; j < listNumberStr.Count; j++)
                    {
                        if (listNumberStr[j].Equals(advertisingId[i]))
                        {
                            charResult[count] = j;

                            count++;
                            break;
                        }
                    }

                    if (count >= 2)
                    {
                        break;
                    }
                }
            }

            return charResult[0] * 10 + charResult[1];
        }

        private void OnCompleteLoadImage(WWW res)
        {
            Rect newRect = new Rect(0, 0, res.texture.width, res.texture.height);
            imageSpr = Sprite.Create(res.texture, newRect, new Vector2(0.5f, 0.5f));
            isLoadImageCrossSuccess = true;
            if (panelCR.activeSelf)
            {
                imageCross.sprite = imageSpr;
            }
            else
            {
                ProcessShowInHouseAds();
            }
        }

        private void OnCompleteDownloadVideo(string localURL)
        {
            videoCross.LoadCrossVideo(localURL, inHouseAdsData.screen_ratio, inHouseAdsData.loop_video, isLoaded =>
            {
                if (isLoaded)
                {
                    isLoadVideoCrossSuccess = true;
                    //Show Video
                    if (panelCR.activeSelf)
                    {
                        float timeBeginCallShowVideoAd = Time.realtimeSinceStartup;
                        if (timeBeginCallShowVideoAd - timeBeginShowPopup < inHouseAdsData.time_wait_video)
                        {
                            videoCross.ShowAdsVideo();
                            ShowUIInterract(true);
                        }
                        else
                        {
                            ShowLog("Over time wait for video");
                        }
                    }
                    else
                    {
                        ProcessShowInHouseAds();
                    }
                }
            });
        }

        private IEnumerator SaveFileRoutine(byte[] bytes, string pathFile, Action<bool> callback)
        {
            Exception ex = null;
            try
            {
                FileUtilities.SaveFileOtherThread(bytes, pathFile);
            }
            catch (Exception e)
            {
                ex = e;
            }
            
            if (isThread)
            {
                yield return MultiThreadNinja.JumpToUnity;
                if (ex != null)
                {
                    ShowLog("SaveFileRoutine: Finish with exeption:"+ex.Message);
                }
            }

            if (callback != null)
            {
                callback(ex == null);
            }

            if (isThread)
            {
                yield return MultiThreadNinja.JumpBack;
            }
        }

        private void ProcessShowInHouseAds()
        {
            if (adsStatus == AdsStatus.CallShowAds)
            {
                ShowLog("ProcessShowInHouseAds:" + isLoadImageCrossSuccess + "," + isLoadVideoCrossSuccess);
                if (inHouseAdsData == null)
                {
                    return;
                }

                if (inHouseAdsData.loading_type == 0)
                {
                    //Only show image content and like
                    if (isLoadImageCrossSuccess)
                    {
                        OnShowInHouseAds();
                    }
                }
                else
                {
                    OnShowInHouseAds();
                }
            }
        }

        private void OnShowInHouseAds()
        {
            float timeComeShowAd = Time.realtimeSinceStartup;
            if (timeComeShowAd - timeBeginCallShowAd > inHouseAdsData.time_wait_ads)
            {
                adsStatus = AdsStatus.Background;
                ShowLog("Over Time Show Ads");
            }
            else
            {
                if (!panelCR.activeSelf)
                {
                    timeBeginShowPopup = Time.realtimeSinceStartup;
                    panelCR.SetActive(true);
                    if (!isScalePanel)
                    {
                        isScalePanel = true;
                        if (Screen.width < Screen.height)
                        {
                            float ratio = Screen.height * 1f / Screen.width;
                            float curWidth = panel.rectTransform.rect.width;
                            float curHeight = panel.rectTransform.rect.height;
                            float addPadding = 0;
                            if (ratio > 1f && ratio < 1.4f)
                            {
                                addPadding = -150;
                                curWidth = curWidth - 150;
                            }
                            else if (ratio > 1f && ratio < 1.52f)
                            {
                                addPadding = -60;
                                curWidth = curWidth - 60;
                            }

                            float newHeight = curWidth / inHouseAdsData.screen_ratio;
                            float deltaHeight = newHeight - curHeight;
                            panel.rectTransform.sizeDelta = new Vector3(
                                panel.rectTransform.sizeDelta.x + addPadding,
                                panel.rectTransform.sizeDelta.y + deltaHeight);
                        }
                        
                        var localScalePanelVideo = panelVideo.localScale;
                        
                        localScalePanelVideo.y *= inHouseAdsData.video_screen_ratio;

                        panelVideo.localScale = localScalePanelVideo;

                        if (Screen.width > Screen.height)
                        {
                            canvasScaler.referenceResolution = new Vector3(600, 1136);
                        }
                    }

                    if (isLoadImageCrossSuccess)
                    {
                        imageCross.sprite = imageSpr;
                    }

                    if (isLoadVideoCrossSuccess)
                    {
                        videoCross.ShowAdsVideo();
                        ShowUIInterract(true);
                    }

                    ReportInHouseImpression();
                    if (onShowAds != null)
                    {
                        onShowAds(currentAdsItemVar.app_link);
                    }

                    long dateTimeNow = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                    ShowLog(dateTimeNow + ":" + dateTimeNow);
                    PlayerPrefs.SetString(PREF_AMA_CAPS_CACHE, dateTimeNow.ToString());
                }
            }
        }

        private string GetFileCache(string link)
        {
            return "AmaCross/" + System.IO.Path.GetFileNameWithoutExtension(link) + ".jpg";
        }

        private string GetFileCacheVideo()
        {
            return "AmaCross/video.mp4";
        }

        private void ShowLog(string msg)
        {
            if (isShowLog)
            {
                Debug.Log("InHouse-CrossPromotion:" + msg);
            }
        }

        public void OnClose()
        {
            ShowLog("OnClose");
            videoCross.Reset();
            ShowUIInterract(false);
            panelCR.SetActive(false);
            ResourceLoaderManager.Instance.FreeMemory();
            int curIndexAds = PlayerPrefs.GetInt(PREF_AMA_INDEX, 0);
            curIndexAds++;
            PlayerPrefs.SetInt(PREF_AMA_INDEX, curIndexAds);
            adsStatus = AdsStatus.FinishAds;

            if (onCloseAds != null)
            {
                onCloseAds(currentAdsItemVar.app_link);
            }

            if (onLogEvent != null)
            {
                onLogEvent("CRInHouseCloseTime", "Time", (Time.realtimeSinceStartup - timeBeginShowPopup).ToString());
            }
        }

        private void ShowUIInterract(bool isShowFront)
        {
            panelSpecialUIFront.SetActive(isShowFront);
            panelSpecialUIBack.SetActive(!isShowFront);
            panelSpecialUIInstall.SetActive(!isShowFront);
        }

        private void OnClick()
        {
            ShowLog("OnClick");
            if (string.IsNullOrEmpty(currentAdsItemVar.market_link))
            {
                CheckBundleId.OpenLink(currentAdsItemVar.app_link);
                if (onLogEvent != null)
                {
                    onLogEvent("CRInhouseUseDeepLink", "Time", (Time.realtimeSinceStartup - timePause).ToString());
                }
            }
            else
            {
                ShowLog("Use Market link:" + currentAdsItemVar.market_link);
                CheckBundleId.OpenLink(currentAdsItemVar.market_link);
                SingletonMono<DownloadFileUtil>.Instance.OnReportToServer(currentAdsItemVar.app_link, string.Empty,
                    resultCallback =>
                    {
                    });
                if (onLogEvent != null)
                {
                    onLogEvent("CRInhouseUseMarketlink", "Time", (Time.realtimeSinceStartup - timePause).ToString());
                }
            }

            if (!isClickAds)
            {
                isClickAds = true;
                ReportInHouseClick();
            }

            if (onClickAds != null)
            {
                onClickAds(currentAdsItemVar.app_link);
            }

            if (inHouseAdsData.is_auto_close)
            {
                OnClose();
            }
        }

        private void OnApplicationPause(bool isPause)
        {
            if (!isPause)
            {
                if (panelCR.activeSelf)
                {
                    string trackingURL = string.Empty;
                    if (currentAdsItemVar != null)
                    {
                        trackingURL = currentAdsItemVar.app_link;
                    }

                    if (onResumeAppFromAds != null)
                    {
                        onResumeAppFromAds(trackingURL);
                    }

                    if (onLogEvent != null)
                    {
                        onLogEvent("CRInhouseTimePause", "Time", (Time.realtimeSinceStartup - timePause).ToString());
                    }
                }
            }
            else
            {
                timePause = Time.realtimeSinceStartup;
            }
        }

        private void ReportInitialize()
        {
            int markInit = PlayerPrefs.GetInt(PREF_AMA_INITIAL, 0);
            if (markInit == 0)
            {
                var itemReport = new DataInstalled();
                itemReport.adsID = advertisingId;
                itemReport.bundleID = Application.identifier;
                itemReport.OS = "android";
                string serverLink = SERVER_LINK;
                if (inHouseAdsData != null)
                {
                    serverLink = inHouseAdsData.server_link;
                }

                var strData = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(itemReport);
                SingletonMono<DownloadFileUtil>.Instance.OnReportToServer(serverLink + "addInstalled", strData,
                    resultCallback =>
                    {
                        if (resultCallback != null && string.IsNullOrEmpty(resultCallback.error))
                        {
                            if (!string.IsNullOrEmpty(resultCallback.text))
                            {
                                try
                                {
                                    var response =
                                        Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<DataInstalledResponse>(resultCallback.text);
                                    AppInstalledList = response.dataReturn;
                                    if (AppInstalledList == null)
                                    {
                                        AppInstalledList = new List<string>();
                                    }

                                    if (response.resultCode == 200)
                                    {
                                        //Send successfully to server
                                        PlayerPrefs.SetInt(PREF_AMA_INITIAL, 1);
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                            }

                            ShowLog(resultCallback.text);
                        }
                    });
            }
        }

        private void ReportInHouseImpression()
        {
            ReportAction(0);
            int curImpress = PlayerPrefs.GetInt(PREF_AMA_IMPRESS_TIME_ + currentAdsItem.bundle_id, 0);
            curImpress++;
            PlayerPrefs.SetInt(PREF_AMA_IMPRESS_TIME_ + currentAdsItem.bundle_id, curImpress);
            //Log Event
            if (onLogEvent != null && currentAdsItem.bundle_id.Length>0)
            {
                var bundlePack = currentAdsItem.bundle_id.Replace(".", "_");
                onLogEvent("InHouseImpressCount", bundlePack, curImpress.ToString());
            }
        }

        private void ReportInHouseClick()
        {
            ReportAction(1);
        }

        private void ReportAction(int type)
        {
            if (currentAdsItem == null)
            {
                return;
            }

            string adType = "image";
            if (isLoadVideoCrossSuccess)
            {
                adType = "video";
            }

            string deviceType = "android";
#if UNITY_IOS         
            deviceType = "ios";
#endif
            var itemReport = new DataInterract();
            itemReport.adsID = advertisingId;
            itemReport.interact = new CBInteract(type, new CBInteractDetail(adType));
            itemReport.from = new DataInterractElement(Application.identifier,
                new DataInterractElementInfo(deviceType, Application.version, Application.productName,
                    currentAdsItemVar.app_link));
            itemReport.to = new DataInterractElement(currentAdsItem.bundle_id,
                new DataInterractElementInfo(deviceType, string.Empty, currentAdsItem.app_name,
                    string.Empty));
            var strData = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(itemReport);
            SingletonMono<DownloadFileUtil>.Instance.OnReportToServer(inHouseAdsData.server_link + "addInteraction",
                strData, resultCallback =>
                {
                    if (resultCallback != null && string.IsNullOrEmpty(resultCallback.error))
                    {
                        ShowLog("ReportAction:" + resultCallback.text);
                    }
                });
        }
    }
}
