/*
 * Wraps the Facebook SDK for init, login with an email fetch, link sharing, app invites and
 * logout. Each public operation stores its callback in a private field, and the matching SDK
 * completion handler answers through it with true or false. Only the latest caller of each
 * operation is answered. Login chains init if needed, then the login dialog if not logged in, then
 * a Graph request for the email. Success requires a non-empty email, after which isAdmin is set
 * against GameUIManager.GameConfig.admin. Static accessToken and userData hold the session for
 * other code.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Filled by JsonUtility from the share and invite RawResult, so field names must match the JSON
/// keys. Only cancelled is read here.
/// </summary>
[Serializable]
public class resultData
{
	public bool posted;
	public bool didComplete;
	public bool cancelled;
	public string callback_id;
}

public class FacebookHelper : MonoBehaviour
{
	public static FacebookHelper instance { get; set; }
	public static AccessToken accessToken { get; set; }
	public static UserData userData { get; set; }

	public bool initAtStart;
	private string lastResponse;

	private System.Action<bool> actionOnInitDone { get; set; }
	private System.Action<bool> actionOnLoginDone { get; set; }
	private System.Action<bool> actionOnShareDone { get; set; }
	private System.Action<bool> actionOnInviteDone { get; set; }

	public bool isAdmin;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// With initAtStart, init runs at Start and FB.ActivateApp is called only if it succeeds.
	/// </summary>
	void Start()
	{
		if (initAtStart)
		{
			Init((result) =>
			{// callback Done
				if (result)
				{
					FB.ActivateApp();
				}
			});
		}
	}

	public void Init(Action<bool> onInitDone)
	{
		// If the SDK is already initialised, the callback is answered at once.
		actionOnInitDone = onInitDone;
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete, OnHideUnity);
		}
		else
		{
			OnInitComplete();
		}
	}

	/// <summary>
	/// Reports FB.IsInitialized at the time of the call, so a failed SDK init yields false.
	/// </summary>
	private void OnInitComplete()
	{
		UILogView.Log(string.Format("[FacebookSDK] IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized), false);
		if (actionOnInitDone != null)
		{
			if (FB.IsInitialized)
			{
				actionOnInitDone(true);
			}
			else
			{
				actionOnInitDone(false);
			}
		}
	}

	/// <summary>
	/// Stops game time while the SDK hides the game and sets it back to 1 when shown, whatever
	/// timeScale was before.
	/// </summary>
	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
		UILogView.Log("[FacebookSDK] is game shown: " + isGameShown, false);
	}

	/// <summary>
	/// When not initialised, this inits and then calls itself again. If init reports false,
	/// onLoginDone is never invoked.
	/// </summary>
	public void Login(Action<bool> onLoginDone)
	{
		if (!FB.IsInitialized)
		{
			Init((result) =>
			{// callback Init
				if (result)
				{
					Login(onLoginDone);
				}
			});
		}
		else
		{
			actionOnLoginDone = onLoginDone;
			if (FB.IsInitialized && !FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnLoginDone);
			}
			else
			{
				// Already logged in: the dialog is skipped, and GetUserInfo answers through
				// actionOnLoginDone.
				GetUserInfo();
			}
		}
	}

	/// <summary>
	/// When logged in with a token, this returns early and the answer comes later from
	/// OnGetUserInfoDone. Logged in without a token, or not logged in, reports false after logging
	/// the reason.
	/// </summary>
	private void OnLoginDone(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			accessToken = AccessToken.CurrentAccessToken;
			if (accessToken != null)
			{
				string permissionLog = string.Empty;
				foreach (string perm in accessToken.Permissions)
				{
					permissionLog += perm + ",";
				}
				UILogView.Log("[Facebook] LoginCallback: " + permissionLog, false);
				UILogView.Log("[Facebook] LoginCallback: " + accessToken.UserId, false);

				GetUserInfo();
				return;
			}
		}
		else
		{
			if (result == null)
			{
				UILogView.LogError("[Facebook] LoginCallback: " + result, true);
			}
			else if (!string.IsNullOrEmpty(result.Error))
			{
				UILogView.LogError("[Facebook] LoginCallback: " + result.Error, true);
			}
			else if (result.Cancelled)
			{
				UILogView.LogError("[Facebook] LoginCallback: User cancelled login", true);
			}
		}
		if (actionOnLoginDone != null)
		{
			actionOnLoginDone(false);
		}
	}

	public void GetUserInfo()
	{
		try
		{
			// Only the email field is requested. The reply JSON is parsed into UserData.
			FB.API("me" + "?fields=email", HttpMethod.GET, OnGetUserInfoDone);
		}
		catch (Exception ex)
		{
			UILogView.LogError("[Facebook] GetUserInfo: " + ex.Message, false);
		}
	}

	private void OnGetUserInfoDone(IGraphResult result)
	{
		try
		{
			// Success requires no error and a non-empty email. For example, a reply without an
			// email is logged as an error and reported as false.
			if (result != null && string.IsNullOrEmpty(result.Error))
			{
				userData = JsonUtility.FromJson<UserData>(result.RawResult);
				if (userData != null && !string.IsNullOrEmpty(userData.email))
				{
					UILogView.Log("[Facebook] OnGetInfoDone: Done: " + userData.email, false);
					isAdmin = ValidateAdmin(userData);
					if (actionOnLoginDone != null)
					{
						actionOnLoginDone(true);
					}
					return;
				}
				else
				{
					UILogView.LogError("[Facebook] OnGetInfoDone: Error: " + result.RawResult, false);
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					UILogView.LogError("[Facebook] OnGetInfoDone: Error: " + result.Error, false);
				}
				else
				{
					UILogView.LogError("[Facebook] OnGetInfoDone: Cancelled: " + result.Cancelled, false);
				}
			}
		}
		catch (Exception ex)
		{
			UILogView.LogError("[Facebook] OnGetInfoDone: Exception: " + ex.Message, false);
		}
		if (actionOnLoginDone != null)
		{
			actionOnLoginDone(false);
		}
	}

	/// <summary>
	/// An empty urlImage passes null. A malformed url makes the Uri constructor throw here, so
	/// onShareDone is not called.
	/// </summary>
	public void Share(Action<bool> onShareDone, string url, string title, string description, string urlImage)
	{
		actionOnShareDone = onShareDone;
		FB.ShareLink(new Uri(url), title, description, string.IsNullOrEmpty(urlImage) ? null : new Uri(urlImage), OnShareDone);
	}

	private void OnShareDone(IShareResult result)
	{
		try
		{
			if (result != null && string.IsNullOrEmpty(result.Error))
			{
				UILogView.Log("[Facebook] OnShareDone: Done: " + result.RawResult, false);
				resultData parsedResult = JsonUtility.FromJson<resultData>(result.RawResult);
				// A RawResult without a cancelled key parses as false and counts as success.
				if (parsedResult != null && !parsedResult.cancelled)
				{
					if (actionOnShareDone != null)
					{
						actionOnShareDone(true);
					}
					return;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					UILogView.LogError("[Facebook] OnShareDone: Error: " + result.Error, false);
				}
				else
				{
					UILogView.LogError("[Facebook] OnShareDone: Cancelled: " + result.Cancelled, false);
				}
			}
		}
		catch (Exception ex)
		{
			UILogView.LogError("[Facebook] OnShareDone: Exception: " + ex.Message, false);
		}

		if (actionOnShareDone != null)
		{
			actionOnShareDone(false);
		}
	}

	/// <summary>
	/// Same callback pattern as Share, answered by OnInviteDone.
	/// </summary>
	public void Invite(Action<bool> onInviteDone)
	{
		actionOnInviteDone = onInviteDone;
		FB.Mobile.AppInvite(new Uri("https://fb.me/APP_LINK_ID"), null, OnInviteDone);
	}

	private void OnInviteDone(IAppInviteResult result)
	{
		try
		{
			if (result != null && string.IsNullOrEmpty(result.Error))
			{
				UILogView.Log("[Facebook] OnInviteDone: Done: " + result.RawResult, false);
				resultData parsedResult = JsonUtility.FromJson<resultData>(result.RawResult);
				if (parsedResult != null && !parsedResult.cancelled)
				{
					if (actionOnInviteDone != null)
					{
						actionOnInviteDone(true);
					}
					return;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					UILogView.LogError("[Facebook] OnInviteDone: Error: " + result.Error, false);
				}
				else
				{
					UILogView.LogError("[Facebook] OnInviteDone: Cancelled: " + result.Cancelled, false);
				}
			}
		}
		catch (Exception ex)
		{
			UILogView.LogError("[Facebook] OnInviteDone: Exception: " + ex.Message, false);
		}

		if (actionOnInviteDone != null)
		{
			actionOnInviteDone(false);
		}
	}

	public void Logout()
	{
		// Logs out of the SDK only when initialised and logged in. accessToken, userData and
		// isAdmin are cleared either way.
		if (FB.IsInitialized && FB.IsLoggedIn)
		{
			FB.LogOut();
		}
		accessToken = null;
		userData = null;
		isAdmin = false;
	}

	/// <summary>
	/// True only when the user data, the config and its admin list all exist and the list contains
	/// the email.
	/// </summary>
	public bool ValidateAdmin(UserData userData)
	{
		if (userData != null && GameUIManager.GameConfig != null && GameUIManager.GameConfig.admin != null)
		{
			if (GameUIManager.GameConfig.admin.Contains(userData.email))
			{
				return true;
			}
		}
		return false;
	}
}
