// Stand-in for the Unity engine (not here): Application, NetworkReachability, SystemLanguage.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static readonly List<string> openedUrls = new List<string>();

        static Application() { EngineLoop.OnReset += () => { lock (openedUrls) openedUrls.Clear(); }; }

        public static string persistentDataPath => HostSettings.persistentDataPath;
        public static NetworkReachability internetReachability =>
            HostSettings.online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        public static SystemLanguage systemLanguage => HostSettings.systemLanguage;
        public static string version => HostSettings.version;
        public static string productName => HostSettings.productName;
        public static string identifier => HostSettings.identifier;
        public static bool runInBackground { get; set; }

        public static void OpenURL(string url)
        {
            // The URL is only recorded and logged in this stub; Unity hands it to the platform to
            // open.
            lock (openedUrls) openedUrls.Add(url);
            HostLog.Write("[Application.OpenURL] " + url);
        }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            string id = HostSettings.advertisingId;
            EngineLoop.Post(() => delegateMethod(id ?? "", !string.IsNullOrEmpty(id), string.IsNullOrEmpty(id) ? "no advertising id" : ""));
            // Always true in this stub; Unity returns false on platforms without advertising
            // identifiers.
            return true;
        }

        public static void Quit() => EngineLoop.Quit();
    }
}
