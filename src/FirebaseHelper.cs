/*
 * Wraps the Firebase SDK for the game: it brings up the default Firebase app, reads the remote
 * config and track lists from the Realtime Database, writes or removes single tracks, sends
 * analytics events and reacts to push messages. Each database method is a coroutine that starts an
 * async request, then polls a local isProcess flag every frame until the task's continuation
 * clears it or timeOut seconds pass; whichever side finishes first reports to result and the other
 * then does nothing. The static status is the gate: the database methods do nothing, not even
 * calling result, unless initialization has reached Initialized.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Firebase.Messaging;
using Firebase.Analytics;
using Firebase.Database;
using Firebase;
using Firebase.Unity.Editor;

public class FirebaseHelper : MonoBehaviour
{
	#region Fields
    /// <summary>
    /// gameConfig is the node read by GetGameConfig and gameContent the node written and cleared by
    /// SetGameContent and RemoveGameContent; GetGameContents takes its path as an argument instead.
    /// </summary>
    public string gameConfig = "config";
    public string gameContentDefault = "contents";
	public string gameContent = "contents_v5";
	public string gameContentTest = "contents_test";
	public string gameUsers = "users";
    /// <summary>
    /// Database URL set on the app first in Initialize; a URL present in the app options then
    /// replaces it.
    /// </summary>
    public string url;
    public bool initializeAtStart;
    /// <summary>
    /// Seconds each database coroutine waits, counted in frame time, before reporting TimeOut.
    /// </summary>
    public float timeOut = 10;
    /// <summary>
    /// Hours of infinite life from a push message, kept here when it could not be granted on
    /// arrival.
    /// </summary>
    public static int infinityLifeGift = 0;
    #endregion

    #region Properties

    /// <summary>
    /// Set in Awake; Initialize and the database coroutines read url, the paths and timeOut through
    /// it.
    /// </summary>
    public static FirebaseHelper instance { get; set; }
    static FirebaseApp firebaseApp { get; set; }

    /// <summary>
    /// Moves from Conecting to Initializing to Initialized, or to UnkownError or a dependency
    /// failure value.
    /// </summary>
    public static FirebaseStatus status { get; set; }
    #endregion

    #region Methods
    void Awake()
    {
        try
        {
            instance = this;
        }
        catch (Exception ex)
        {
            UILogView.LogError("[FirebaseHelper] Exception: " + ex.Message);
        }
    }

    void Start()
    {
        try
        {
            if (initializeAtStart)
                StartInitialize();

            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
        }
        catch (Exception ex)
        {
            UILogView.Log("[FirebaseHelper]: " + ex.Message);
        }
    }

    public static void StartInitialize()
    {
        try
        {
            status = FirebaseStatus.Conecting;
            UILogView.Log("[Firebase] Initialize " + status);

            // When dependencies are missing, the fix runs asynchronously and Initialize is called
            // from its continuation, so status stays Conecting until then.
            var dependencystatus = FirebaseApp.CheckDependencies();
            if (dependencystatus != DependencyStatus.Available)
            {
                FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                {
                    dependencystatus = FirebaseApp.CheckDependencies();
                    if (dependencystatus == DependencyStatus.Available)
                    {
                        Initialize();
                    }
                    else
                    {
                        // Casts the dependency result to FirebaseStatus by its numeric value.
                        status = (FirebaseStatus)dependencystatus;
                        UIToast.instance.ShowWaring(LocalizationHelper.Key("GooglePlayServicesRequire"));
                        UILogView.LogError("[Firebase] Initialize: " + dependencystatus);
                    }
                });
            }
            else
            {
                Initialize();
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[Firebase] Initialize Exception: " + ex.Message);
        }
    }

    private static void Initialize()
    {
        // Calling again after success does nothing; after UnkownError it tries again.
        if (status != FirebaseStatus.Initialized)
        {
            try
            {
                status = FirebaseStatus.Initializing;
                firebaseApp = FirebaseApp.DefaultInstance;
                FirebaseEditorExtensions.SetEditorDatabaseUrl(firebaseApp, instance.url);

                if (firebaseApp.Options.DatabaseUrl != null)
                {
                    FirebaseEditorExtensions.SetEditorDatabaseUrl(firebaseApp, firebaseApp.Options.DatabaseUrl);
                }

                status = FirebaseStatus.Initialized;
                UILogView.Log("[Firebase] Initialize " + status);
            }
            catch (FirebaseException ex)
            {
                status = FirebaseStatus.UnkownError;
                UILogView.Log("[Firebase] Initialize " + status + "\n" + ex.Message);
            }
            catch (Exception ex)
            {
                status = FirebaseStatus.UnkownError;
                UILogView.Log("[Firebase] Initialize " + status + "\n" + ex.Message);
            }
        }
    }

    public static IEnumerator GetGameConfig(Action<GameConfig, FirebaseStatus> result)
	{
        // When not initialized or offline the coroutine ends at once and result is never called,
        // so callers cannot count on a callback.
        if (status == FirebaseStatus.Initialized && ConnectionHelper.IsConnected)
        {
            bool isProcess = true;
            // Puts the database back online in case DatabaseOffline was called earlier.
            DatabaseOnline();
            // ContinueWith with no scheduler given runs on the current task scheduler, so result
            // may be invoked outside Unity's main thread.
            FirebaseDatabase.DefaultInstance
                    .GetReference(instance.gameConfig)
                    .GetValueAsync().ContinueWith(task =>
            {
                // A task that ends after the time-out below is not reported again.
                if (!isProcess)
                    return;
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                {
                    try
                    {
                        UILogView.Log("[GetGameConfig] IsCompleted - " + task.Result.Key);

                        // JsonUtility fills a GameConfig from the raw JSON of the config node; a
                        // parse error is reported as IsFaulted with a null config.
                        GameConfig item = JsonUtility.FromJson<GameConfig>(task.Result.GetRawJsonValue());
                        result.Invoke(item, FirebaseStatus.IsCompleted);
                    }
                    catch (Exception ex)
                    {
                        result.Invoke(null, FirebaseStatus.IsFaulted);
                        UILogView.LogError("[GetGameConfig] Exception " + ex.Message);
                    }
                }
                else if (task.IsFaulted && task.Exception != null)
                {
                    UILogView.LogError("[GetGameConfig] IsFaulted \n" + task.Exception.Message);
                    result.Invoke(null, FirebaseStatus.IsFaulted);
                }
                else
                {
                    UILogView.LogError("[GetGameConfig] IsCanceled");
                    result.Invoke(null, FirebaseStatus.IsCanceled);
                }

                // Clearing the flag last lets the polling loop end on its next frame.
                isProcess = false;
            });

            float elapsedTime = 0.0f;
            // Time.deltaTime follows Time.timeScale, so with a time scale of 0 the wait only ends
            // when the task clears isProcess.
            while (elapsedTime < instance.timeOut && isProcess)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // On timeout result is called with TimeOut, and a task that finishes later is not
            // reported.
            if (isProcess)
            {
                isProcess = false;
                result.Invoke(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[GetGameConfig] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    public static IEnumerator GetGameContents(Action<List<Track>, FirebaseStatus> result, string path)
    {
        if (status == FirebaseStatus.Initialized && ConnectionHelper.IsConnected)
        {
            bool isProcess = true;
            DatabaseOnline();
            FirebaseDatabase.DefaultInstance
                    .GetReference(path)
                    .GetValueAsync().ContinueWith(task =>
            {
                if (!isProcess)
                    return;
                List<Track> listAsync = new List<Track>();
                // A successful read with zero children is neither faulted nor a match here, so it
                // falls to the last branch and is reported as IsCanceled with a null list.
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled && task.Result.ChildrenCount > 0)
                {
                    UILogView.Log("[GetGameContent] IsCompleted - " + task.Result.Key);
                    // Each child is parsed on its own; a child that fails is logged and skipped,
                    // and the rest are still returned.
                    foreach (DataSnapshot snapshot in task.Result.Children)
                    {
                        string json = snapshot.GetRawJsonValue();
                        try
                        {
                            Track data = JsonUtility.FromJson<Track>(json);
                            listAsync.Add(data);
                        }
                        catch(Exception ex)
                        {
                            UILogView.LogError("[GetGameContents] " + path + "\n" + ex.Message);
                        }
                    }

                    result.Invoke(listAsync, FirebaseStatus.IsCompleted);
                }
                else if (task.IsFaulted && task.Exception != null)
                {
                    UILogView.LogError("[GetGameContent] IsFaulted " + path + "\n" + task.Exception.Message);
                    result.Invoke(null, FirebaseStatus.IsFaulted);
                }
                else
                {
                    UILogView.LogError("[GetGameContent] IsCanceled " + path);
                    result.Invoke(null, FirebaseStatus.IsCanceled);
                }

                isProcess = false;
            });

            float elapsedTime = 0.0f;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            if (isProcess)
            {
                isProcess = false;
                result.Invoke(null, FirebaseStatus.TimeOut);
                UILogView.LogError("[GetGameContent] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    public static IEnumerator SetGameContent (Track track, Action<FirebaseStatus, string> result)
    {
        // Unlike the reads, writes do not check the connection or call DatabaseOnline.
        if (status == FirebaseStatus.Initialized)
        {
            bool isProcess = true;
            // Only TrackBase fields are serialized, so the Track's artist, source, note and
            // sourceUrl are not written.
            TrackBase trackBase = new TrackBase(track);
            string trackJson = JsonUtility.ToJson(trackBase);
            // The track is stored under its id as the child key, replacing whatever was there.
            FirebaseDatabase.DefaultInstance
                   .GetReference(instance.gameContent)
                   .Child(track.id.ToString()).SetRawJsonValueAsync(trackJson).ContinueWith(task =>
            {
                if (!isProcess)
                    return;
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                {
                    try
                    {
                        result.Invoke(FirebaseStatus.IsCompleted, "Set game content completed");
                        UILogView.Log("[SetGameContent] " + task.IsCompleted);
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[SetGameContent] Exception " + ex.Message);
                    }
                }
                else if (task.IsFaulted && task.Exception != null)
                {
                    result.Invoke(FirebaseStatus.IsFaulted, task.Exception.Message);
                    UILogView.LogError("[SetGameContent] IsFaulted " + task.Exception.Message);
                }
                else
                {
                    result.Invoke(FirebaseStatus.IsCanceled, "Set game content canceled");
                    UILogView.LogError("[SetGameContent] IsCanceled");
                }
                isProcess = false;
            });

            float elapsedTime = 0.0f;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            if (isProcess)
            {
                isProcess = false;
                result.Invoke(FirebaseStatus.TimeOut, "Set game content time out");
                UILogView.LogError("[SetGameContent] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    public static IEnumerator RemoveGameContent(Track track, Action<FirebaseStatus, string> result)
    {
        if (status == FirebaseStatus.Initialized)
        {
            bool isProcess = true;
            // Writing null to a Realtime Database location deletes that node.
            FirebaseDatabase.DefaultInstance
                    .GetReference(instance.gameContent)
                    .Child(track.id.ToString()).SetRawJsonValueAsync(null).ContinueWith(task =>
            {
                if (!isProcess)
                    return;
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                {
                    try
                    {
                        result.Invoke(FirebaseStatus.IsCompleted, "Remove game content completed");
                        UILogView.Log("[RemoveGameContent] " + task.IsCompleted);
                    }
                    catch (Exception ex)
                    {
                        UILogView.LogError("[RemoveGameContent] Exception " + ex.Message);
                    }
                }
                else if (task.IsFaulted && task.Exception != null)
                {
                    result.Invoke(FirebaseStatus.IsFaulted, task.Exception.Message);
                    UILogView.LogError("[RemoveGameContent] IsFaulted " + task.Exception.Message);
                }
                else
                {
                    result.Invoke(FirebaseStatus.IsCanceled, "Remove game content canceled");
                    UILogView.LogError("[RemoveGameContent] IsCanceled");
                }
                isProcess = false;
            });

            float elapsedTime = 0.0f;
            while (elapsedTime < instance.timeOut && isProcess)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            if (isProcess)
            {
                isProcess = false;
                result.Invoke(FirebaseStatus.TimeOut, "Remove game content time out");
                UILogView.LogError("[RemoveGameContent] TimeOut " + elapsedTime.ToString("0.0"));
            }
        }
    }

    /// <summary>
    /// GoOffline disconnects the default database; the read coroutines call DatabaseOnline before
    /// each request to reconnect.
    /// </summary>
    public static void DatabaseOffline()
    {
        if (FirebaseDatabase.DefaultInstance != null)
            FirebaseDatabase.DefaultInstance.GoOffline();
    }

    public static void DatabaseOnline()
    {
        if (FirebaseDatabase.DefaultInstance != null)
            FirebaseDatabase.DefaultInstance.GoOnline();
    }

    #region Log
    public static void Log(string name, string parameterName, string parameterValue)
    {
        // Events are dropped without a log while no FirebaseHelper has run Awake.
        if (instance == null)
            return;
        try
        {
            FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
        }
        catch (Exception ex)
        {
            UILogView.LogError("[FirebaseHelper] Log" + ex.Message);
        }
    }

    public static void Log(string name, Dictionary<string, object> dictionary)
    {
        if (instance == null)
            return;
        try
        {
            if (dictionary != null)
            {
                // Float values stay numeric; every other value, ints included, is sent as its
                // ToString text. For example score 1.5f and level 3 give score as the number 1.5
                // and level as the string 3. A null value throws at ToString, so the event is not
                // sent and the error is logged.
                Parameter[] parameters = dictionary.Select(x =>
                {
                    if (x.Value is float)
                        return new Parameter(x.Key, (float)x.Value);
                    else
                        return new Parameter(x.Key, x.Value.ToString());
                }).ToArray();
                FirebaseAnalytics.LogEvent(name, parameters);
            }
            else
            {
                FirebaseAnalytics.LogEvent(name);
            }
        }
        catch (Exception ex)
        {
            UILogView.LogError("[FirebaseHelper] Log" + ex.Message);
        }
    }
    #endregion

    #region Notification
    void OnTokenReceived(object sender, TokenReceivedEventArgs e)
    {
        UILogView.Log("[FirebaseHelper] OnTokenReceived");
    }

    /// <summary>
    /// Acts on two data keys, infinityLife and openUrl; every other key is only logged.
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        if (e.Message != null && e.Message.Data != null)
        {
            // Copy notification data to text
            string data = string.Empty;
            foreach (KeyValuePair<string, string> d in e.Message.Data)
            {
                data += "[" + d.Key + "]: " + d.Value + "\n";
            }

            UILogView.Log("[FirebaseHelper] OnMessageReceived: " + data);

            if (e.Message.Data.ContainsKey("infinityLife"))
            {
                // Text that is not an int keeps the preset 1 hour.
                FirebaseHelper.infinityLifeGift = 1;
                int gift;
                if (int.TryParse(e.Message.Data["infinityLife"], out gift))
                    infinityLifeGift = gift;
                // Granted at once only when user data and the countdown helper exist, after which
                // the value is reset to 0; otherwise it stays in infinityLifeGift.
                if (GameUIManager.UserData != null && LifeCountdownHelper.instance != null)
                {
                    LifeCountdownHelper.InfiniteLife(infinityLifeGift);
                    UIToast.instance.ShowNotice(LocalizationHelper.Key("Got") + " " + infinityLifeGift + " " + LocalizationHelper.Key("HoursToInfiniteLife") + "...", 3);
                    infinityLifeGift = 0;
                }
            }

            if (e.Message.Data.ContainsKey("openUrl"))
            {
                string openUrl = e.Message.Data["openUrl"];
                if (!string.IsNullOrEmpty(openUrl))
                    Application.OpenURL(openUrl);
            }
        }
    }


    #endregion
    #endregion
}
