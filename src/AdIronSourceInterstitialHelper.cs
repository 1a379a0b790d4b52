/*
 * Runs the IronSource interstitial ad for one placement. Start calls Init, which runs once
 * connectivity and GameHelper's SDK flag allow it: it attaches the ready and load-failed handlers
 * and requests the first ad. OnEnable and OnDisable attach and detach the show, close and failure
 * handlers. Load requests an ad only when none is loading or cached, and otherwise may show one.
 * Show displays the ad and keeps a one-shot success callback. The event handlers keep the shared
 * available and isLoading flags in step, and a successful show requests the next ad.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class AdIronSourceInterstitialHelper : AdsHelper
{
	/// <summary>
	/// True from the loadInterstitial request until the ready or load-failed event arrives, so Load
	/// does not send a second request meanwhile.
	/// </summary>
	private bool isLoading;
	/// <summary>
	/// Set by the latest Show call that found an ad. ShowSucceededEvent runs it once and clears it.
	/// A later Show replaces it, even with null.
	/// </summary>
	private Action actionOnShowSuccess;

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// The ready and load-failed handlers are attached once in Init, not here, so they stay
	/// attached while the component is disabled.
	/// </summary>
	private void OnEnable()
	{
		try
		{
			//Add Interstitial Events
			IronSourceEvents.onInterstitialAdClosedEvent += ClosedEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent += ShowFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent += ShowSucceededEvent;
		}
		catch (Exception e)
		{
			UILogView.LogError("[IronSource] Interstitial: Loading: " + e.Message, false);
		}
	}

	private void OnDisable()
	{
		//Remove Interstitial Events
		IronSourceEvents.onInterstitialAdClosedEvent -= ClosedEvent;
		IronSourceEvents.onInterstitialAdShowFailedEvent -= ShowFailedEvent;
		IronSourceEvents.onInterstitialAdShowSucceededEvent -= ShowSucceededEvent;
	}

	/// <summary>
	/// isInit makes this run once. When offline or when the SDK flag is false it returns without
	/// logging, and a later Load call retries it.
	/// </summary>
	private void Init()
	{
		if (ConnectionHelper.IsConnected && GameHelper.ironSourceInit && !isInit)
		{
			UILogView.Log("[IronSource] Interstitial: Init: Start", false);
			try
			{
				//Add Interstitial Events
				IronSourceEvents.onInterstitialAdReadyEvent += ReadyEvent;
				IronSourceEvents.onInterstitialAdLoadFailedEvent += LoadFailedEvent;

				//Init enable
				isInit = true;

				//Execute - Init Load
				Load(false);
			}
			catch (Exception e)
			{
				UILogView.LogError("[IronSource] Interstitial: Init: " + e.Message, false);
			}
		}
	}

	/// <summary>
	/// Offline calls do nothing. If the SDK is not started, this starts it and returns without
	/// loading, so the caller must call again. Example, Load(true, cb) before Init: Init sets
	/// isInit and calls Load(false), which sets isLoading and requests an ad. Back here isLoading
	/// is true, so the else branch runs Show(cb). That Show asks the SDK directly and calls cb if
	/// no ad is ready yet.
	/// </summary>
	public void Load(bool showIfAvailable = false, Action onNotAvailability = null)
	{
		if (ConnectionHelper.IsConnected)
		{
			if (!GameHelper.ironSourceInit)
			{
				GameHelper.InitIronSoure();
				UILogView.Log("[IronSource] Interstitial: Load But NOT InitIronSoure --> InitIronSoure", false);
				return;
			}

			if (GameHelper.ironSourceInit && !isInit)
			{
				UILogView.Log("[IronSource] Interstitial: Load But NOT Init --> Init", false);
				Init();
			}

			if (GameHelper.ironSourceInit && isInit)
			{
				// A new request is made only when nothing is pending or cached. showIfAvailable is
				// ignored on the call that starts a load.
				if (!isLoading && !available)
				{
					isLoading = true;
					IronSource.Agent.loadInterstitial();
					UILogView.Log("[IronSource] Interstitial: Load - Loading: " + isLoading + " Available: " + available, false);
				}
				else
				{
					UILogView.Log("[IronSource] Interstitial: Load - Loading: " + isLoading + " Available: " + available, false);
					if (showIfAvailable)
					{
						Show(onNotAvailability, null);
					}
				}
			}
		}
	}

	public void Show(Action onNotAvailability = null, Action onShowSuccess = null)
	{
		try
		{
			if (ConnectionHelper.IsConnected && GameHelper.ironSourceInit && isInit)
			{
				// Falls back to asking the SDK directly, so a ready ad is shown even if ReadyEvent
				// has not set the flag yet.
				if (!available)
				{
					available = IronSource.Agent.isInterstitialReady();
				}

				// Nothing runs and no callback fires when offline or not initialised. Exceptions
				// are logged, not rethrown.
				if (available)
				{
					UILogView.Log("[IronSource] Interstitial: Show", false);
					// The loading toast is hidden by the closed, show-failed and succeeded
					// handlers.
					UIToast.instance.ShowLoading(LocalizationHelper.Key("LoadingPleaseWait"), 3.0f);
					IronSource.Agent.showInterstitial(placementName);
					actionOnShowSuccess = onShowSuccess;
				}
				else if (onNotAvailability != null)
				{
					UILogView.Log("[IronSource] Interstitial: Show: NOT Availability --> Change Network", false);
					onNotAvailability();
				}
				else
				{
					UILogView.Log("[IronSource] Interstitial: Show: NOT Availability", false);
				}
			}
		}
		catch (Exception e)
		{
			UILogView.LogError("[IronSource] Interstitial: Show Exception: " + e.Message + "\n" + e.StackTrace, false);
		}
	}

	/// <summary>
	/// Clearing both flags lets the next Load call send a fresh request.
	/// </summary>
	private void LoadFailedEvent(IronSourceError obj)
	{
		available = false;
		isLoading = false;
		if (obj != null)
		{
			UILogView.LogError("[IronSource] Interstitial: LoadFailed: " + obj.getErrorCode() + " - Description: " + obj.getDescription(), false);
		}
		else
		{
			UILogView.LogError("[IronSource] Interstitial: LoadFailed: Unknow Error", false);
		}
	}

	private void ReadyEvent()
	{
		available = true;
		isLoading = false;
		UILogView.Log("[IronSource] Interstitial: Ready: " + available, false);
	}

	private void ClosedEvent()
	{
		if (UIToast.instance)
		{
			UIToast.instance.Hide(true);
		}
	}

	/// <summary>
	/// Clears both flags like a load failure. actionOnShowSuccess is left in place until the next
	/// Show overwrites it.
	/// </summary>
	private void ShowFailedEvent(IronSourceError obj)
	{
		if (UIToast.instance)
		{
			UIToast.instance.Hide(true);
		}
		available = false;
		isLoading = false;
		if (obj != null)
		{
			UILogView.LogError("[IronSource] Interstitial: ShowFailed: " + obj.getErrorCode() + " - Description: " + obj.getDescription(), false);
		}
		else
		{
			UILogView.LogError("[IronSource] Interstitial: ShowFailed: Unknow Error", false);
		}
	}

	private void ShowSucceededEvent()
	{
		UILogView.Log("[IronSource] Interstitial: ShowSucceeded", false);
		AnalyticsHelper.instance.ShowAdInterstitial_Success(placementName);

		// Both flags must be cleared before the Load(false) at the end. Otherwise Load would see a
		// cached ad and send no request.
		available = false;
		isLoading = false;

		if (OnFinished != null)
		{
			OnFinished.Invoke();
		}

		if (actionOnShowSuccess != null)
		{
			actionOnShowSuccess();
			actionOnShowSuccess = null;
		}

		if (UIToast.instance)
		{
			UIToast.instance.Hide(true);
		}

		Load(false);//Load after Show
	}
}
