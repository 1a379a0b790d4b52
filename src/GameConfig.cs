/*
 * Holds the tunable game settings as a JsonUtility-serializable class that
 * FirebaseHelper.GetGameConfig fills from the remote config node, with the constructor supplying
 * the defaults used by a fresh UserData.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class GameConfig
{
	public string appIdAndroid;
    public string lastCheck;
    public string contentUpdateTime;
    public int checkPerHour;
    public int countDieToRate;
    public int countDieToShowAds;
    public int countRebornToShowAds;
    public int discountInHours;
    public int discountEndDayOfWeek;
    public int pointSaveDafault;
    public int[] pointSave;
    public int[] pointStar;
    public int[] coinOnStar;
    public int[] cameraBehaviour;
    public float minPlayerSpeed;
    public int[] minTimePerNoteLevel;
    public PointBonus[] pointBonus;
    public int lifeMax;
    public int lifeBySeconds;
    public int lifeEachWatchAds;
    public int lifeEachPurchase;
    public int lifeInfinityInHour;
    public int starToUnlockNewStage;
    public int unlockDefault;
    public bool showRemoveAdsButton;
    public bool showVIPButton;
    public int mapOffsetAppear;
    public int correctRoadRate;
    public int[] smallRoadRatePerStar;
    public float minDistanceForSmallRoad;
    public int[] jumpRatePerStar;
    public List<string> admin;

    /// <summary>
    /// discountEndDayOfWeek, showRemoveAdsButton, showVIPButton and admin get no value here, so
    /// they stay 0, false, false and null.
    /// </summary>
    public GameConfig()
    {
        appIdAndroid = string.Empty;
        // new DateTime() is DateTime.MinValue, so both timestamps start as its text in the current
        // culture.
        lastCheck = new DateTime().ToString();
        contentUpdateTime = new DateTime().ToString();
        checkPerHour = 12;
        countDieToRate = 20;
        countDieToShowAds = 5;
        countRebornToShowAds = 3;
        discountInHours = 48;
        pointSaveDafault = 30;
        pointSave = new int[] { 0, 30, 60 };
        pointStar = new int[] { 30, 60, 100 };
        coinOnStar = new int[] { 10, 30, 50 };
        cameraBehaviour = new int[] { 0, 1, 2 };
        minPlayerSpeed = 0.1f;
        minTimePerNoteLevel = new int[] { 50, 85, 100 };
        // One PointBonus with its field defaults: type 3, score 1, range 0.35.
        pointBonus = new PointBonus[] { new PointBonus() };
        // UserData takes its starting currentLife from this value, 15 here.
        lifeMax = 15;
        lifeBySeconds = 120;
        lifeEachWatchAds = 15;
        lifeEachPurchase = 50;
        lifeInfinityInHour = 24;
        starToUnlockNewStage = 2;
        unlockDefault = 1;
        mapOffsetAppear = 20;
        correctRoadRate = 20;
        smallRoadRatePerStar = new int[] { 10, 6, 3 };
        minDistanceForSmallRoad = 3;
        jumpRatePerStar = new int[] { 1, 1, 1 };
    }
}

[Serializable]
public class PointBonus
{
    public int type = 3;
    public int score = 1;
    public float range = 0.35f;

    public PointBonus()
    {
    }
}
