/*
 * Sends gameplay, ad, purchase and navigation events to Unity Analytics, building each event's
 * parameters from static state on GameUIManager and UIManager. Most methods also forward the same
 * event name and dictionary to FirebaseHelper.Log, while ShowAd, ButtonClick and Rate report to
 * Unity Analytics only. The component registers itself as instance in Start. Every public method
 * returns without sending anything while instance is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnalyticsHelper : MonoBehaviour
{
	//Start Singleton
	public static AnalyticsHelper instance;
	void Start()
	{
		// This is set in Start rather than Awake, so events raised by other scripts before this
		// component's first frame are dropped by the null checks. A second copy that starts later
		// replaces the first.
		instance = this;
	}
	//End Singleton

	public void GameOver(string _event)
	{
		if(instance == null) return;
		// The event is named after the current track rather than a fixed name, so each track
		// reports under its own event, and the parameters carry the stage's rank and play
		// statistics.
		if(GameUIManager.curStage != null && GameUIManager.curTrack != null)
		{
			var data = new Dictionary<string, object>
			{
				{ "event", _event }, 
				{ "rank", GameUIManager.curStage.rank }, 
				{ "process", GameUIManager.curStage.process },
				{ "perfect", GameUIManager.curStage.perfect },
				{ "totalPlay", GameUIManager.curStage.totalPlay },
				{ "totalTime", GameUIManager.curStage.totalTime },
			};
			Analytics.CustomEvent(GameUIManager.curTrack.name, data);
			FirebaseHelper.Log(GameUIManager.curTrack.name, data);
		}
    }

    /// <summary>
    /// Reports content download results along with the track's audio and MIDI URLs, again using the
    /// track name as the event name.
    /// </summary>
    public void LoadContent(string _status, string _message)
	{
		if(instance == null) return;
		if(GameUIManager.curTrack != null)
		{
			var data = new Dictionary<string, object>
			{ 
				{ "status", _status }, 
				{ "message", _message }, 
				{ "urlAudio", GameUIManager.curTrack.urlAudio },
				{ "urlMidi", GameUIManager.curTrack.urlMidi }
			};
			var eventName = GameUIManager.curTrack != null ? GameUIManager.curTrack.name : "LoadContent";
			Analytics.CustomEvent(eventName, data);
			FirebaseHelper.Log(eventName, data);
		}
    }

    /// <summary>
    /// These wrappers only choose the event name; the caller's action string becomes the "action"
    /// parameter.
    /// </summary>
    public void ShowAd_ToGetLifes(string _action)
    {
		ShowAd("ShowAd_ToGetLifes", _action);
    }

    public void ShowAd_ToReborn(string _action)
    {
        ShowAd("ShowAd_ToReborn", _action);
    }

    public void ShowAd_ToUnlock(string _action)
    {
        ShowAd("ShowAd_ToUnlock", _action);
    }

    public void ShowAd_GameOver(string _action)
    {
        ShowAd("ShowAd_GameOver", _action);
    }

    public void ShowAdRewarded_Success(string placementName)
    {
        ShowAd("ShowAd_Rewarded", placementName);
    }

    public void ShowAdInterstitial_Success(string placementName)
    {
        ShowAd("ShowAd_Interstitial", placementName);
    }

    public void ShowAd(string _event, string _action)
	{
		if(instance == null) return;
		// stage is "Main" when no track is selected.
		var data = new Dictionary<string, object>
		{ 
			{ "testingAB", GameUIManager.UserData.ABtesting }, 
			{ "stage", GameUIManager.curTrack != null ? GameUIManager.curTrack.name : "Main" },
			{ "action", _action }
		};
		Analytics.CustomEvent(_event, data);
    }
    
    /// <summary>
    /// The button's own name is the event name, with a fixed "event" value of "Click".
    /// </summary>
    public void ButtonClick(string name)
	{
		if(instance == null) return;
		Analytics.CustomEvent(name, new Dictionary<string, object>
		{
			{ "event", "Click" }
		});
    }

    public void Rate(string _event)
	{
		if(instance == null) return;
		Analytics.CustomEvent("Rate", new Dictionary<string, object>
		{
			{ "event", _event }
		});
    }

    public void CharacterClick(string _id)
	{
		if(instance == null) return;
		var data = new Dictionary<string, object>
		{ 
			{ "id", _id }
		};
		Analytics.CustomEvent("CharacterSelect", data);
		FirebaseHelper.Log("CharacterSelect", data);
    }

    public void MapClick(string _id)
	{
		if(instance == null) return;
		var data = new Dictionary<string, object>
		{ 
			{ "id", _id }
		};
		Analytics.CustomEvent("MapSelect", data);
		FirebaseHelper.Log("MapSelect", data);
    }

    /// <summary>
    /// Passes the caller's dictionary through unchanged; with null data, only the event name is
    /// recorded.
    /// </summary>
    public void Event(string _eventName, Dictionary<string, object> _eventData = null)
	{
		if(instance == null) return;
		if(_eventData == null)
		{
			Analytics.CustomEvent(_eventName, null);
			FirebaseHelper.Log(_eventName, null);
		}
		else
		{
			Analytics.CustomEvent(_eventName, _eventData);
			FirebaseHelper.Log(_eventName, _eventData);
		}
    }

	public void LevelProcess(string _action)
	{
		if(instance == null) return;
		if(GameUIManager.curTrack != null)
		{
			// The event is sent under the caller's action as its name; mapId and charaterId become
			// " Unknow" when no map or character view is selected.
			var data = new Dictionary<string, object>
			{ 
				{ "isTheFirst", GameUIManager.isFirstOpen }, 
				{ "testingAB", GameUIManager.UserData.ABtesting }, 
				{ "trackId", GameUIManager.curStage.id }, 
				{ "trackIndex", GameUIManager.curStage.index },
				{ "trackRank", GameUIManager.curStage.rank }, 
				{ "mapId", GameUIManager.curMapView != null ? GameUIManager.curMapView.data.id : " Unknow" },
				{ "charaterId", GameUIManager.curCharView != null ? GameUIManager.curCharView.data.id : " Unknow" }, 
			};
			Analytics.CustomEvent(_action, data);
			FirebaseHelper.Log(_action, data);
		}
	}

	public void IAP(string productId, string _action)
	{
		if(instance == null) return;
		if(GameUIManager.UserData != null) 
		{
			var eventName = "IAP";
			var data = new Dictionary<string, object>()
			{
				{ "productId", productId },
				{ "screenId", UIManager.screenMainName + "-" + UIManager.screenPopupName },
				{ "testingAB", GameUIManager.UserData.ABtesting },
				{ "action", _action }
			};
			Analytics.CustomEvent(eventName, data);
			FirebaseHelper.Log(eventName, data);
		}
	}

	public void LogUser(string _action)
	{
		if(instance == null) return;
		if(GameUIManager.UserData != null) 
		{
			var eventName = "LogUser";
			var data = new Dictionary<string, object>
			{
				{ "isTheFirst", GameUIManager.isFirstOpen },
				{ "testingAB", GameUIManager.UserData.ABtesting }, 
				{ "action", _action }
			};
			Analytics.CustomEvent(eventName, data);
			FirebaseHelper.Log(eventName, data);
		}
	}

	public void ComeBack(string _from)
	{
		if(instance == null) return;
		if(GameUIManager.UserData != null) 
		{
			var eventName = "ComeBack";
			var data = new Dictionary<string, object>
			{
				{ "testingAB", GameUIManager.UserData.ABtesting }, 
				{ "lastHour", GameUIManager.lastHoursAgo }, 
				{ "from", _from }
			};
			// The event is also written to the on-screen log view before it is sent.
			UILogView.Log("ComeBack: " + _from);
			Analytics.CustomEvent(eventName, data);
			FirebaseHelper.Log(eventName, data);
		}
	}
}
