/*
 * Holds one scene instance that fills the static ad keys from its Android fields, shows the
 * version label, and offers store rating, feedback email and screenshot sharing. Awake runs before
 * any Start, so the Android keys are in place when Start ends by calling InitIronSoure. Sharing
 * goes in three steps: ShareScreenshot deletes the old file and asks for a capture, the
 * DelayedShare coroutine waits for the new file, and Share passes it to an Android send intent.
 * InitIronSoure sets its static flag after the init calls, so it runs only once per process.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GameHelper : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so it holds whichever instance awoke last.
	/// </summary>
	public static GameHelper instance;

	public Text version;

	/// <summary>
	/// Filled from the product name in Start when empty, and used as the feedback subject and the
	/// default share subject.
	/// </summary>
	string gameName;
	string urlRate;
	[Header("Ads")]
	public static bool unityInit = false;
	/// <summary>
	/// Stays false while there is no connection, so a later InitIronSoure call can still start the
	/// SDK.
	/// </summary>
	public static bool ironSourceInit = false;
	/// <summary>
	/// Shown in parentheses after the app version in the label and written into the feedback body.
	/// </summary>
	public int buildVersion = 1701010000;
	public static string unityAdGameId = string.Empty;
	public static string ironSourceAppKey = string.Empty;
	[Header("Android")]
	public string unityAdGameIdAndroid = "YOUR_UNITY_ADS_GAME_ID_ANDROID";
	public string ironSourceAppKeyAndroid = "YOUR_IRONSOURCE_APP_KEY_ANDROID";
	public string androidAppId = string.Empty;
	public string androidAppUrl = string.Empty;
	/// <summary>
	/// The {0} placeholder is replaced by androidAppId to form urlRate.
	/// </summary>
	string androidRatingURI = "http://play.google.com/store/apps/details?id={0}";

	[Header("iOS")]
	public string unityAdGameIdiOS = "YOUR_UNITY_ADS_GAME_ID_IOS";
	public string ironSourceAppKeyiOS = "YOUR_IRONSOURCE_APP_KEY_IOS";
	public string iOSAppId = string.Empty;
	public string iOSAppUrl = string.Empty;
	string iOSRatingURI = "itms://itunes.apple.com/us/app/apple-store/id{0}?mt=8";

	[Header("Share Info")]
	public string shareScreenshot = "screenshot.png";
	public string shareDescription = "Are you better than me? DOWNLOAD NOW:\n";

	public string subjectDefault = "Hi Melderia!";
	public string email = "feedback@studio.example";
	public string emailCC = string.Empty;

	[Header("Hide GameObject On Platform")]
	public List<GameObject> androidHideList = new List<GameObject>();
	public List<GameObject> iOSHideList = new List<GameObject>();

	void Awake()
	{
		instance = this;
		
		urlRate = string.Format (androidRatingURI, androidAppId);


		// These statics are read by InitIronSoure, which Start calls after every Awake has run.
		unityAdGameId = unityAdGameIdAndroid;
		ironSourceAppKey = ironSourceAppKeyAndroid;

	}

	// Use this for initialization
	void Start () {
		if (string.IsNullOrEmpty(gameName))
		{
			gameName = Application.productName;
		}
		
		// An empty name falls back to the product name plus ".png".
		if (string.IsNullOrEmpty(shareScreenshot))
		{
			shareScreenshot = Application.productName + ".png";
		}

		urlRate = string.Format (androidRatingURI, androidAppId);

		foreach (GameObject img in androidHideList)
		{
			img.SetActive(false);
		}
		// Gives text such as "1.2 (1701010000)".
		version.text = Application.version + " (" + buildVersion.ToString() + ")";
		GameHelper.InitIronSoure();
	}

	void OnApplicationPause(bool pause)
	{
		// The ads SDK is told of each pause and resume.
		IronSource.Agent.onApplicationPause(pause);
	}

	public void Rate()
	{
		try
		{
			Application.OpenURL(urlRate);
		}
		catch (System.Exception ex)
		{
			Debug.LogWarning("Unable to open URL: " + ex.Message);
		}
	}

	public void Feedback()
	{
		string subject = escapeURL("Feedback from " + gameName);
		string body = escapeURL("Please enter your message here\n\n\n\n\n!!! Please DO NOT modify this: \n"
								+ "Application version: " + Application.version + "\n"
								+ "Build version: " + buildVersion + "\n"
								+ "Device Model: " + SystemInfo.deviceModel + "\n"
								+ "System Memory: " + SystemInfo.systemMemorySize + "\n"
								+ "Graphics Memory: " + SystemInfo.graphicsMemorySize + "\n"
								+ "Graphics Name: " + SystemInfo.graphicsDeviceName + "\n"
								+ "Graphics Vendor: " + SystemInfo.graphicsDeviceVendor + "\n"
								+ "Graphics Version: " + SystemInfo.graphicsDeviceVersion + "\n");

		// The body logged here is already URL-escaped.
		UILogView.Log(body);

		// The cc parameter is added only when emailCC is set.
		if (!string.IsNullOrEmpty(emailCC))
		{
            Application.OpenURL("mailto:" + email + "?cc=" + emailCC + "&subject=" + subject + "&body=" + body);
		}
		else
		{
			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}
	}

     private string escapeURL(string url)
     {
     	// mailto links do not read '+' as a space, so it becomes %20; "Feedback from X" turns into
     	// "Feedback%20from%20X".
     	return WWW.EscapeURL(url).Replace("+", "%20");
     }

	public void ShareScreenshot()
	{
		ShareScreenshot(gameName, string.Empty);
	}

	public void ShareScreenshot(string subject, string text = "")
	{
		// The old file is deleted first, so DelayedShare can only find the capture requested here.
		string screenShotPath = Application.persistentDataPath + "/" + shareScreenshot;
		if (File.Exists(screenShotPath))
		{
			File.Delete(screenShotPath);
		}

		// The file is not written at once, which is why a coroutine waits for it.
		ScreenCapture.CaptureScreenshot(shareScreenshot);

		if (string.IsNullOrEmpty(text))
		{
			// Without text, the description is followed by the store link.
			text = shareDescription + androidAppUrl;
		}

		StartCoroutine(DelayedShare(subject, text, screenShotPath));
	}

	IEnumerator DelayedShare(string subject, string text, string screenShotPath, string url = "")
	{
		// The 5-second toast covers the wait of up to about 3 seconds below.
		UIToast.instance.ShowLoading("Creating screenshot to share...", 5f);
		float elapsedTime = 0;
		// Checks once a second: waits after checks at 0, 1 and 2 seconds, and elapsedTime reaching
		// 3 ends the loop.
		while (!File.Exists(screenShotPath) && elapsedTime < 3f)
		{
			elapsedTime += 1f;
			yield return new WaitForSeconds(1);
		}
		// If the file is still missing after the wait, nothing is shared and a timeout is logged.
		if (File.Exists(screenShotPath))
		{
			Share(subject, text, screenShotPath, url);
		}else{
			UILogView.LogError("[CaptureScreenshot] TimeOut!!!");
		}
		// The toast is hidden whether or not the share happened.
		UIToast.instance.Hide(true);
	}

	public void Share(string subject, string shareText, string imagePath, string url)
	{
		try
		{
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);

			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
			intentObject.Call<AndroidJavaObject>("setType", "image/png");
			
			if (!string.IsNullOrEmpty(subject))
			{
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
			}

			if (!string.IsNullOrEmpty(shareText))
			{
				intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);
			}

			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			// The chooser's title is the subject and the text, or the text alone when there is no
			// subject.
			AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, string.IsNullOrEmpty(subject) ? shareText : subject + " - " + shareText);
			currentActivity.Call("startActivity", chooser);
		}
		catch (System.Exception ex)
		{
			// Any exception from the Java calls is caught here, so a failed share only logs the
			// subject, text and message.
			UILogView.LogError("[Share] Exception: " + subject + "\n" + shareText + "\n" + ex.Message);
		}
	}

	public static void InitIronSoure()
	{
		// Both the flag and a live connection are needed before the SDK is set up.
		if (!ironSourceInit && ConnectionHelper.IsConnected)
		{
			UILogView.Log ("[IronSource] Start Init");
			IronSourceConfig.Instance.setClientSideCallbacks(true);
			IronSource.Agent.reportAppStarted();
			IronSource.Agent.validateIntegration();
			IronSource.Agent.setUserId(SystemInfo.deviceUniqueIdentifier);

			// Only the rewarded video and interstitial units are started.
			IronSource.Agent.init(ironSourceAppKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.INTERSTITIAL);
			UILogView.Log("[IronSource] Init  AppKey: " + ironSourceAppKey 
				+ " - Version: " + IronSource.unityVersion()
				+ " - AdvertiserId: " + IronSource.Agent.getAdvertiserId()
				+ " - UserId: " + SystemInfo.deviceUniqueIdentifier);
			ironSourceInit = true;
		}
	}

	public static void InitUnityAd()
	{
		if (!unityInit)
		{
		}
	}
}
