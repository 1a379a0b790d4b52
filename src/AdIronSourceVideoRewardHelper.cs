/*
 * Runs IronSource rewarded videos for one placement. Availability is not requested by the helper:
 * Init attaches an availability-changed handler that the SDK pushes into the shared available
 * flag. Show deals with being offline (a warning), an SDK not yet started (starts it and returns),
 * and no ad (a delayed notice). The rewarded event logs analytics, hides the toast and invokes
 * OnFinished. The close and failure events only hide the toast.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class AdIronSourceVideoRewardHelper : AdsHelper
{
	private void Start()
	{
		Init();
	}

	private void OnEnable()
	{
		//Add Rewarded Video Events
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += ShowFailedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += ClosedEvent;
	}

	private void OnDisable()
	{
		//Remove Rewarded Video Events
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= ShowFailedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent -= ClosedEvent;
	}

	/// <summary>
	/// Attaches only the availability handler, guarded by isInit so it is added once. No load
	/// request is made here.
	/// </summary>
	private void Init()
	{
		if (ConnectionHelper.IsConnected && GameHelper.ironSourceInit && !isInit)
		{
			try
			{
				//Add Rewarded Video Events
				IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += AvailabilityChangedEvent;
				isInit = true;
			}
			catch (Exception e)
			{
				UILogView.Log("[IronSource] RewardedVideo: OnEnable: " + e.Message, false);
			}
		}
	}

	public void Show()
	{
		try
		{
			if (ConnectionHelper.IsConnected)
			{
				if (!GameHelper.ironSourceInit)
				{
					// Returns after starting the SDK. The user sees no notice on this path and has
					// to ask again.
					GameHelper.InitIronSoure();
					UILogView.Log("[IronSource] RewardedVideo: Show But NOT InitIronSoure --> InitIronSoure", false);
					return;
				}

				if (GameHelper.ironSourceInit && !isInit)
				{
					UILogView.Log("[IronSource] RewardedVideo: Show But NOT Init --> Init", false);
					Init();
				}

				if (GameHelper.ironSourceInit && isInit)
				{
					// Queries the SDK when the pushed flag is false, in case the event has not
					// arrived yet.
					if (!available)
					{
						available = IronSource.Agent.isRewardedVideoAvailable();
					}

					if (available)
					{
						UILogView.Log("[IronSource] RewardedVideo: Show " + placementName, false);
						// The toast stays up until the closed, show-failed or rewarded handler
						// hides it.
						UIToast.instance.ShowLoading(LocalizationHelper.Key("CheckingVideo"), 30.0f);
						IronSource.Agent.showRewardedVideo(placementName);
					}
					else
					{
						UILogView.Log("[IronSource] RewardedVideo: Show But NOT Availability --> Change Network", false);
						// DOTween delays the notice by 0.5 seconds. The same notice is used when
						// init has still not completed.
						DOVirtual.DelayedCall(0.50f, () => { UIToast.instance.ShowNotice(LocalizationHelper.Key("ShowVideoAdNotReady"), 3.0f); });
					}
				}
				else
				{
					DOVirtual.DelayedCall(0.50f, () => { UIToast.instance.ShowNotice(LocalizationHelper.Key("ShowVideoAdNotReady"), 3.0f); });
				}
			}
			else
			{
				UIToast.instance.ShowWaring(LocalizationHelper.Key("PleaseConnectToTheInternet"));
			}
		}
		catch (Exception e)
		{
			UILogView.Log("[IronSource] RewardedVideo: Exception: " + e.Message, false);
		}
	}

	private void AvailabilityChangedEvent(bool obj)
	{
		// This is where available changes for rewarded video. Unlike the interstitial, a finished
		// ad does not clear it.
		available = obj;
	}

	private void ClosedEvent()
	{
		if (UIToast.instance)
		{
			UIToast.instance.Hide(true);
		}
	}

	private void ShowFailedEvent(IronSourceError obj)
	{
		if (UIToast.instance)
		{
			UIToast.instance.Hide(true);
		}
		if (obj != null)
		{
			UILogView.LogError("[IronSource] RewardedVideoShowFailed: " + obj.getErrorCode() + " - Description: " + obj.getDescription(), false);
		}
		else
		{
			UILogView.LogError("[IronSource] RewardedVideoShowFailed: Unknow Error", false);
		}
	}

	/// <summary>
	/// OnFinished listeners are where the reward is granted. Analytics uses the configured
	/// placementName, while the log also shows the placement the SDK reports.
	/// </summary>
	private void RewardedEvent(IronSourcePlacement placement)
	{
		UILogView.Log("[IronSource] RewardedVideo: Rewarded " + placementName + "/" + placement.getPlacementName(), false);
		AnalyticsHelper.instance.ShowAdRewarded_Success(placementName);

		if (UIToast.instance)
		{
			UIToast.instance.Hide(true);
		}
		if (OnFinished != null)
		{
			OnFinished.Invoke();
		}
	}
}
