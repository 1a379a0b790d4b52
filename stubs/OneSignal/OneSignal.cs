// Stand-in for the OneSignal push SDK (OneSignal is not here): init builder, permission prompt, observer and state. The host
// delivers notifications (OneSignal.Deliver) and plays the player's permission answer (OneSignal.ChangePermission).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum OSNotificationPermission { NotDetermined, Denied, Authorized }

public class OSPermissionState
{
    public bool hasPrompted;
    public OSNotificationPermission status;
}

public class OSPermissionStateChanges
{
    public OSPermissionState from, to;
}

public class OSSubscriptionState
{
    public bool subscribed, userSubscriptionSetting;
    public string userId, pushToken;
}

public class OSPermissionSubscriptionState
{
    public OSPermissionState permissionStatus;
    public OSSubscriptionState subscriptionStatus;
}

public class OSNotificationPayload
{
    public string title, body;
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationAction { }

public class OSNotificationOpenedResult
{
    public OSNotificationAction action;
    public OSNotification notification;
}

public static class OneSignal
{
    /// <summary>
    /// Only DEBUG is defined in this stub; OneSignal's LOG_LEVEL also has NONE, FATAL, ERROR, WARN,
    /// INFO and VERBOSE.
    /// </summary>
    public enum LOG_LEVEL { DEBUG = 5 }

    public delegate void NotificationReceived(OSNotification notification);
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void PromptForPushNotificationsUserResponse(bool accepted);
    public delegate void PermissionObservable(OSPermissionStateChanges stateChanges);

    public class UnityBuilder
    {
        internal string appId;
        internal Dictionary<string, bool> settings = new Dictionary<string, bool>();
        internal NotificationReceived received;
        internal NotificationOpened opened;

        public UnityBuilder Settings(Dictionary<string, bool> settings)
        {
            this.settings = settings;
            return this;
        }

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            received = handler;
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            opened = handler;
            return this;
        }

        public void EndInit() => Init(this);
    }

    static UnityBuilder initialized;
    static OSNotificationPermission permission = OSNotificationPermission.NotDetermined;
    static bool prompted;
    static PromptForPushNotificationsUserResponse promptAnswer;
    static string userId, pushToken;
    static readonly List<Action> pending = new List<Action>();

    public static event PermissionObservable permissionObserver;

    static OneSignal() => EngineLoop.OnReset += () =>
    {
        lock (pending)
        {
            initialized = null;
            permission = OSNotificationPermission.NotDetermined;
            prompted = false;
            promptAnswer = null;
            permissionObserver = null;
            pending.Clear();
        }
    };

    public static UnityBuilder StartInit(string appID) => new UnityBuilder { appId = appID };

    // The service gives this device a player id and a push token; notifications that came before init are handed on now.
    static void Init(UnityBuilder builder)
    {
        lock (pending)
        {
            initialized = builder;
            userId = Guid.NewGuid().ToString();
            pushToken = Guid.NewGuid().ToString("N");
            HostLog.Write("[OneSignal] init " + builder.appId + " " + string.Join(", ", builder.settings));
            foreach (var deliver in pending) EngineLoop.Post(deliver);
            pending.Clear();
        }
    }

    // Undecided, the prompt waits for the player's answer (the host's ChangePermission); decided, it answers on a later frame.
    public static void PromptForPushNotificationsWithUserResponse(PromptForPushNotificationsUserResponse callback)
    {
        prompted = true;
        if (permission == OSNotificationPermission.NotDetermined) promptAnswer = callback;
        else EngineLoop.Post(() => callback(permission == OSNotificationPermission.Authorized));
    }

    static OSPermissionState PermissionState() => new OSPermissionState { hasPrompted = prompted, status = permission };

    /// <summary>
    /// userSubscriptionSetting is fixed at true in this stub; in OneSignal it turns false once the
    /// app calls SetSubscription(false).
    /// </summary>
    public static OSPermissionSubscriptionState GetPermissionSubscriptionState() => new OSPermissionSubscriptionState
    {
        permissionStatus = PermissionState(),
        subscriptionStatus = new OSSubscriptionState
        {
            subscribed = initialized != null && permission != OSNotificationPermission.Denied,
            userSubscriptionSetting = true,
            userId = userId,
            pushToken = pushToken
        }
    };

    /// <summary>
    /// Both levels are ignored in this stub, so nothing is logged or shown differently; OneSignal
    /// sets its log and on-screen alert levels from them.
    /// </summary>
    public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) { }

    // Host hook: the player answers the prompt or changes the permission in the device's settings.
    public static void ChangePermission(OSNotificationPermission to)
    {
        var changes = new OSPermissionStateChanges { from = PermissionState(), to = new OSPermissionState { hasPrompted = prompted, status = to } };
        permission = to;
        var answer = promptAnswer;
        promptAnswer = null;
        EngineLoop.Post(() =>
        {
            answer?.Invoke(to == OSNotificationPermission.Authorized);
            permissionObserver?.Invoke(changes);
        });
    }

    // Host hook: a notification arrives (opened: the player also taps it). None reaches a device whose permission is denied.
    public static void Deliver(string title, string body, Dictionary<string, object> additionalData, bool opened)
    {
        if (permission == OSNotificationPermission.Denied)
        {
            HostLog.Write("[OneSignal] notification not shown: permission denied");
            return;
        }
        var notification = new OSNotification { payload = new OSNotificationPayload { title = title, body = body, additionalData = additionalData } };
        Action deliver = () =>
        {
            initialized.received?.Invoke(notification);
            if (opened) initialized.opened?.Invoke(new OSNotificationOpenedResult { action = new OSNotificationAction(), notification = notification });
        };
        lock (pending)
        {
            if (initialized == null) pending.Add(deliver);
            else EngineLoop.Post(deliver);
        }
    }
}
