/*
 * Starts the OneSignal push service once in Start with the key set on this component, registers
 * the received and opened handlers, requests push permission, and logs the current permission and
 * subscription state. Awake keeps the object alive across scene loads, so the handlers and the
 * permission observer stay registered after scene changes. Each callback here only writes to
 * UILogView, so nothing else in the game depends on their results. The debug log level is set
 * after initialisation.
 */
using System.Collections.Generic;
using UnityEngine;

public class OneSignalHelper : MonoBehaviour {
    
    /// <summary>
    /// Passed to OneSignal.StartInit in Start, so it must be set in the inspector before the object
    /// starts.
    /// </summary>
    public string key = string.Empty;

    void Awake () 
    {
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // The settings ask OneSignal to prompt automatically and to open launch URLs inside the
        // app; initialisation is finished by EndInit.
        OneSignal.StartInit(key)
        .Settings(new Dictionary<string, bool>() {
            { "kOSSettingsAutoPrompt", true },
            { "kOSSettingsInAppLaunchURL", true }
        })
        .HandleNotificationReceived(HandleNotificationReceived)
        .HandleNotificationOpened(HandleNotificationOpened)
        .EndInit();

        // The callback receives whether the player accepted and only logs it.
        OneSignal.PromptForPushNotificationsWithUserResponse(OneSignal_promptForPushNotificationsReponse);
        // Added in Start, after initialisation, so permission changes from the prompt above reach
        // the observer.
        OneSignal.permissionObserver += OneSignal_permissionObserver;

        GetUserStage();

        UILogView.Log("[OneSignal] Initialized!");
        OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.DEBUG, OneSignal.LOG_LEVEL.DEBUG);
    }

    private void OneSignal_permissionObserver(OSPermissionStateChanges stateChanges)
    {
        if (stateChanges != null && stateChanges.from != null && stateChanges.to != null)
        {
            // The thanks and denied messages appear only when moving away from NotDetermined, that
            // is, on the player's first decision; the new status is logged on every change.
            if (stateChanges.from.status == OSNotificationPermission.NotDetermined)
            {
                if (stateChanges.to.status == OSNotificationPermission.Authorized)
                    UILogView.Log("[OneSignal] Thanks for accepting notifications!");
                else if (stateChanges.to.status == OSNotificationPermission.Denied)
                    UILogView.Log("[OneSignal] Notifications not accepted. You can turn them on later under your device settings.");
            }
            UILogView.Log("[OneSignal] StateChanges.to.status: " + stateChanges.to.status);
        }
    }

    private void OneSignal_promptForPushNotificationsReponse(bool accepted)
    {
        UILogView.Log("[OneSignal] PromptForPushNotificationsReponse: " + accepted);
    }

    private void GetUserStage()
    {
        // Reads one snapshot of the permission and subscription state and logs its fields.
        var subscriptionState = OneSignal.GetPermissionSubscriptionState();
        var hasPrompted = subscriptionState.permissionStatus.hasPrompted;
        var status = subscriptionState.permissionStatus.status;

        var subscribed = subscriptionState.subscriptionStatus.subscribed;
        var userSubscriptionSetting = subscriptionState.subscriptionStatus.userSubscriptionSetting;
        var userId = subscriptionState.subscriptionStatus.userId;
        var pushToken = subscriptionState.subscriptionStatus.pushToken;

        UILogView.Log("[OneSignal] GetUserStage: " +
        "\nhasPrompted: " + hasPrompted +
        "\nstatus: " + status +
        "\nsubscribed: " + subscribed +
        "\nuserSubscriptionSetting: " + userSubscriptionSetting +
        "\nuserId: " + userId);
    }

    // Gets called when a notification is received.
    static void HandleNotificationReceived(OSNotification notification)
    {
        var payload = notification.payload;
        if (payload != null)
        {
            var title = payload.title;
            var note = payload.body;
            var additionalData = string.Empty;
            // Each entry is appended as "key: value" with no separator between entries.
            foreach (var item in payload.additionalData)
            {
                additionalData += item.Key + ": " + item.Value;
            }

            UILogView.Log("[OneSignal] HandleNotificationReceived: " + note);
        }
    }

    // Gets called when the player opens the notification.
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        // Every level of the result is checked for null before the payload is read.
        if (result != null && result.action != null && result.notification != null && result.notification.payload != null)
        {
            var notification = result.notification;

            var payload = result.notification.payload;
            var title = payload.title;
            var note = payload.body;
            string fullNotification = JsonUtility.ToJson(payload.additionalData);

            UILogView.Log("[OneSignal] HandleNotificationReceived: " + note);
        }
    }
}
