/*
 * Base component shared by both ad helpers. It holds the availability and init flags, the
 * placement name, and an Inspector-wired UnityEvent invoked when an ad completes.
 * RewardedFinishedEvent is a serialisable parameterless UnityEvent, so listeners can be set in the
 * Inspector.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class RewardedFinishedEvent : UnityEvent { }

public class AdsHelper : MonoBehaviour
{
	/// <summary>
	/// Set only at runtime by the subclasses from SDK calls and events.
	/// </summary>
	[HideInInspector]
	public bool available;
	public bool isInit;

	[Tooltip("Placement Name")]
	public string placementName = "DefaultRewardedVideo";

	[SerializeField]
	[Tooltip("Event Player finished watching the video ad and is being rewarded with OnFinished")]
	private RewardedFinishedEvent m_OnFinish = new RewardedFinishedEvent();

	public RewardedFinishedEvent OnFinished
	{
		get { return m_OnFinish; }
		set { m_OnFinish = value; }
	}
}
