// Stand-in for the Firebase Unity SDK's app part (Firebase is not here): dependency check, default app and its options.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available = 0, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message) { }
    }

    public sealed class AppOptions
    {
        // Filled from the app's configuration file in the real SDK; no such file here, so it stays null.
        public string DatabaseUrl { get; set; }
    }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        public AppOptions Options { get; } = new AppOptions();
        internal string databaseUrl;

        // Nothing on this machine is missing for the stand-in.
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;

        public static Task<DependencyStatus> FixDependenciesAsync() => Task.Run(CheckDependencies);
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) => app.databaseUrl = url;
    }
}
