using UnityEngine;

namespace Evvezo.CrossPromotion
{
    public static class CheckBundleId
    {
        /// <summary>
        /// True when the app with this bundle id is installed: the device has a launch intent for it.
        /// </summary>
        public static bool IsExistBundleID(string bundleId)
        {
#if UNITY_ANDROID
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            var launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId);
            return launchIntent != null;
#else
            return false;
#endif
        }

        public static void OpenLink(string link)
        {
            Application.OpenURL(link);
        }
    }
}
