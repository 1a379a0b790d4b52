/*
 * Initializes the AppsFlyer SDK in Start with the inspector's dev key and Android app id, then
 * requests conversion data. The component persists across scene loads and is reachable through
 * instance, and exceptions are logged rather than rethrown.
 */
using System;
using UnityEngine;

public class AppsFlyerHelper : MonoBehaviour {
	
	public static AppsFlyerHelper instance;
	
	public string devKey = string.Empty;
	public string androidAppId = string.Empty;
	public string iOSAppId = string.Empty;

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(this);
	}
	// Use this for initialization
	void Start () {
		try
		{
			AppsFlyer.init(instance.devKey);
			AppsFlyer.setAppID(instance.androidAppId);
			AppsFlyer.loadConversionData("StartUp");
			AppsFlyer.getConversionData();
			UILogView.Log("[AppsFlyer] Initialize: " + instance.androidAppId);
			
		}
		catch (Exception ex)
		{
			UILogView.LogError("[AppsFlyer] Exception: " + ex.Message + "\n" + ex.StackTrace);
		}
	}
}
