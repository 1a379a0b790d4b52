/*
 * Shows a per-frame counter in a UI Text and reacts to cross-promotion ad events while the
 * component is enabled. OnEnable attaches five handlers to static events on InHouseCrossPromotion,
 * and OnDisable removes the same five, so both lists must stay matched. The show, click and close
 * handlers each write a warning with the link and build a string map of the link and the
 * promotion's current index. ShowAds asks the promotion singleton to show an ad and branches on
 * the CRAds value it returns.
 */
using System.Collections.Generic;
using MultiThread;
using UnityEngine;
using Evvezo;

public class CRTest : MonoBehaviour
{
	public int i;
	public UnityEngine.UI.Text textA;
	
	void Start()
	{
		
	}

	private void Update()
	{
		// Update runs once per frame, so the text shows the frame count added to i's starting
		// value; textA must be assigned or every frame throws.
		textA.text = i.ToString();
		// Under C#'s default unchecked arithmetic, i wraps from int.MaxValue to int.MinValue
		// instead of throwing.
		i++;
	}

	private void OnEnable()
	{
		// The events are static and outlive this component, so subscribing here limits callbacks
		// to the time the component is enabled.
		Evvezo.CrossPromotion.InHouseCrossPromotion.onShowAds += OnShowAdsCallback;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onClickAds += OnClickAdsCallback;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onCloseAds += OnCloseAdsCallback;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onResumeAppFromAds += OnResumeAppFromAds;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onLogEvent += OnLogEvent;
	}
	private void OnDisable()
	{
		// Removing the same method groups detaches the delegates added in OnEnable; any handler
		// left out here would keep firing after disable or destroy.
		Evvezo.CrossPromotion.InHouseCrossPromotion.onShowAds -= OnShowAdsCallback;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onClickAds -= OnClickAdsCallback;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onCloseAds -= OnCloseAdsCallback;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onResumeAppFromAds -= OnResumeAppFromAds;
		Evvezo.CrossPromotion.InHouseCrossPromotion.onLogEvent -= OnLogEvent;
	}

	public void OnLogEvent(string eventName, string eventKey, string eventValue)
	{
		var value = new Dictionary<string, string>();
		// A null or empty key adds no entry, which leaves the map empty.
		if (!string.IsNullOrEmpty(eventKey))
		{
			value[eventKey] = eventValue;
		}
	}

	public void OnResumeAppFromAds(string link)
	{
		Debug.LogWarning("Sample->ResumeAppFromAds:" + link);
		var eventName = "CRInhouse_ResumeAppFromAds";
		var value = new Dictionary<string, string>();
		value["link"] = link;
	}
	
	public void OnShowAdsCallback(string link)
	{
		Debug.LogWarning("Sample->OnShowAdsCallback:" + link);
		var eventName = "CRInhouse_Impression";
		var value = new Dictionary<string, string>();
		// The index is read from the singleton when the callback runs, not when the ad was
		// requested.
		value["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
		value["link"] = link;
	}
	
	public void OnClickAdsCallback(string link)
	{
		Debug.LogWarning("Sample->OnClickAdsCallback:" + link);
		var eventName = "CRInhouse_Click";
		var value = new Dictionary<string, string>();
		value["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
		value["link"] = link;
	}

	public void OnCloseAdsCallback(string link)
	{
		Debug.LogWarning("Sample->OnCloseAdsCallback:" + link);
		var eventName = "CRInhouse_Closed";
		var value = new Dictionary<string, string>();
		value["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
		value["link"] = link;
	}
	
	public void ShowAds(){
		var ads = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.ShowCrossAds();
		// CRAds.None is handled as a configuration that has not finished loading.
		if(ads == Evvezo.CrossPromotion.CRAds.None){
			Debug.LogWarning("ShowAds->Not loading config finish");
			var eventName = "CRInhouseNone";
			var value = new Dictionary<string, string>();
			value["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
		}
		else if(ads == Evvezo.CrossPromotion.CRAds.InHouse ){
			Debug.LogWarning("ShowAds->Call In house Ads automaticaly");
			var eventName = "CRInhouseActive";
			var value = new Dictionary<string, string>();
			value["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
		}
		else{
			Debug.LogWarning("ShowAds->Not Use Cross Ads");
			var eventName = "CRInhouseNotUse";
			var value = new Dictionary<string, string>();
			value["index_update"] = Evvezo.Utils.SingletonMono<Evvezo.CrossPromotion.InHouseCrossPromotion>.Instance.GetCurrentIndex().ToString();
		}
	}
}
