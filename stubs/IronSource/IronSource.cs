// Stand-in for the ironSource mediation SDK (ironSource is not here): after init an interstitial loads on request and the
// rewarded video is available; shows play at once. Events come on a later frame, never inside the call.
using System;
using System.Linq;
using UnityEngine;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
}

public class IronSourceConfig
{
    public static IronSourceConfig Instance { get; } = new IronSourceConfig();

    public void setClientSideCallbacks(bool status) { }
}

public class IronSourceError
{
    readonly int code;
    readonly string description;

    public IronSourceError(int errorCode, string errorDescription)
    {
        code = errorCode;
        description = errorDescription;
    }

    public int getErrorCode() => code;
    public string getDescription() => description;
}

public class IronSourcePlacement
{
    readonly string placementName;

    public IronSourcePlacement(string placementName) => this.placementName = placementName;

    public string getPlacementName() => placementName;
}

public static class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onRewardedVideoAdClosedEvent;

    // A new device: no handler of the last one is left.
    static IronSourceEvents() => EngineLoop.OnReset += () =>
    {
        onInterstitialAdReadyEvent = null;
        onInterstitialAdLoadFailedEvent = null;
        onInterstitialAdShowSucceededEvent = null;
        onInterstitialAdShowFailedEvent = null;
        onInterstitialAdClosedEvent = null;
        onRewardedVideoAvailabilityChangedEvent = null;
        onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
        onRewardedVideoAdClosedEvent = null;
    };

    // Raised by the agent through EngineLoop.Post.
    internal static void InterstitialReady() => onInterstitialAdReadyEvent?.Invoke();
    internal static void InterstitialLoadFailed(IronSourceError error) => onInterstitialAdLoadFailedEvent?.Invoke(error);
    internal static void InterstitialShown()
    {
        onInterstitialAdShowSucceededEvent?.Invoke();
        onInterstitialAdClosedEvent?.Invoke();
    }
    internal static void InterstitialShowFailed(IronSourceError error) => onInterstitialAdShowFailedEvent?.Invoke(error);
    internal static void RewardedVideoAvailability(bool available) => onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
    internal static void RewardedVideoShown(IronSourcePlacement placement)
    {
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
        onRewardedVideoAdClosedEvent?.Invoke();
    }
    internal static void RewardedVideoShowFailed(IronSourceError error) => onRewardedVideoAdShowFailedEvent?.Invoke(error);
}

public class IronSource
{
    bool initialized, interstitialReady, rewardedVideoAvailable;
    string userId;

    public static IronSource Agent { get; } = new IronSource();

    static IronSource() => EngineLoop.OnReset += () => Agent.initialized = Agent.interstitialReady = Agent.rewardedVideoAvailable = false;

    /// <summary>
    /// This returns a fixed string here; the SDK returns the version of its Unity plugin.
    /// </summary>
    public static string unityVersion() => "stand-in";

    /// <summary>
    /// This does nothing here; the SDK passes the pause state to its native layer.
    /// </summary>
    public void onApplicationPause(bool isPaused) { }

    public void reportAppStarted() { }

    public void validateIntegration() => HostLog.Write("[IronSource] integration: stand-in, no ad networks");

    public void setUserId(string id) => userId = id;

    public string getAdvertiserId() => HostSettings.advertisingId;

    public void init(string appKey, params string[] adUnits)
    {
        initialized = true;
        HostLog.Write("[IronSource] init " + appKey + " user " + userId + ": " + string.Join(", ", adUnits));
        if (adUnits.Contains(IronSourceAdUnits.REWARDED_VIDEO))
            EngineLoop.Post(() =>
            {
                rewardedVideoAvailable = true;
                IronSourceEvents.RewardedVideoAvailability(true);
            });
    }

    public void loadInterstitial() => EngineLoop.Post(() =>
    {
        if (initialized)
        {
            interstitialReady = true;
            IronSourceEvents.InterstitialReady();
        }
        else IronSourceEvents.InterstitialLoadFailed(new IronSourceError(508, "Init failure: init was not called"));
    });

    public bool isInterstitialReady() => interstitialReady;

    public void showInterstitial(string placementName)
    {
        bool ready = interstitialReady;
        interstitialReady = false;
        HostLog.Write("[IronSource] interstitial " + placementName + (ready ? " shown" : ": no ad to show"));
        EngineLoop.Post(() =>
        {
            if (ready) IronSourceEvents.InterstitialShown();
            else IronSourceEvents.InterstitialShowFailed(new IronSourceError(509, "Show Fail - No ads to show"));
        });
    }

    public bool isRewardedVideoAvailable() => rewardedVideoAvailable;

    public void showRewardedVideo(string placementName)
    {
        // Unlike an interstitial, availability is not cleared by a show, so every later call plays
        // again. The SDK reports the video unavailable while it loads the next one.
        bool available = rewardedVideoAvailable;
        HostLog.Write("[IronSource] rewarded video " + placementName + (available ? " shown" : ": no ad to show"));
        EngineLoop.Post(() =>
        {
            if (available) IronSourceEvents.RewardedVideoShown(new IronSourcePlacement(placementName));
            else IronSourceEvents.RewardedVideoShowFailed(new IronSourceError(509, "Show Fail - No ads to show"));
        });
    }
}
