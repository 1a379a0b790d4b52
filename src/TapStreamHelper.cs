/*
 * Starts Tapstream once in Start with the inspector's account name, developer secret and a default
 * Config, and logs any exception with its stack trace instead of letting it escape.
 */
using System;
using Tapstream;
using UnityEngine;

public class TapStreamHelper : MonoBehaviour {
	public string accountName = "YOUR_TAPSTREAM_ACCOUNT";
	public string developerSecret = "YOUR_TAPSTREAM_DEVELOPER_SECRET";
	
	void Start () {
		try
		{
			Config tapConfig = new Config();
			
			Tapstream.Tapstream.Create(accountName, developerSecret, tapConfig);
			UILogView.Log("[Tapstream] Create: " + accountName);
		}
		catch(Exception ex) {
			UILogView.LogError("[Tapstream] " + ex.Message + "\n" + ex.StackTrace);
		}
	}
}
