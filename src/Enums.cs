/// <summary>
/// Status codes used across the game: asset-bundle loading results (Idle is -1, then the results
/// count up from 0), Firebase setup and task states, connection state, graphics levels from 0 to 3,
/// and toast kinds. Only members given an explicit number have a fixed value; each of the others is
/// one more than the member before it.
/// </summary>
public enum AssetBundleStatus
{
    Idle = -1,
    Checking = 0,
    Done = 1,
    NoInternet = 2,
    UrlNotFound = 3,
    TimeOut = 4,
    AssetNull = 5,
    AssetNotFound = 6,
    bundleNull = 7,
    CheckNull = 8,
    CheckVersionError = 9,
    MapGenarateTimeOut = 10
}

// The first eight values share Firebase.DependencyStatus's numbers.
public enum FirebaseStatus
{
    Available = 0,
    UnavailableDisabled,
    UnavailableInvalid,
    UnavilableMissing,
    UnavailablePermission,
    UnavailableUpdaterequired,
    UnavailableUpdating,
    UnavailableOther,
    Conecting,
    Initializing,
    Initialized,
    UnkownError,
    IsCompleted,
    IsFaulted,
    IsCanceled,
    TimeOut
}

public enum ConnectionStage
{
    IsChecking,
    IsConnected,
    IsDisconnected
}

public enum GraphicQuality
{
    VeryLow = 0,
    Low = 1,
    Medium = 2,
    High = 3
}

public enum ToastType
{
    None,
    Notice,
    Loading,
    Error,
    Unlock,
    Warning
}
