/*
 * Wraps Google Play Games for a Unity scene: platform activation, sign-in and sign-out,
 * leaderboard scores, achievements, and one cloud save slot. Nearly every public operation first
 * goes through SignIn(Action<bool>), which activates the platform if needed and calls back with
 * the authenticated state. Cloud saves go SaveGameData → SaveCloud → OnSavedGameOpened →
 * OnSaveGameDone, which serializes with JsonUtility and ASCII and commits. Loads go LoadGameData →
 * LoadCloud → OnLoadedGameOpened → OnLoadGameDone, which reverses that encoding. The last sign-in
 * result is kept in the PlayerPrefs key "authenticated" as 1 or 0, and AuthenticatedCheck reads it
 * to restore a session on a later launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;



/// <summary>
/// Results and failures are written to UILogView rather than thrown, and most operations report
/// back through optional callbacks.
/// </summary>
public class GooglePlayGamesHelper : MonoBehaviour
{

    /// <summary>
    /// Name of the single snapshot that save, load and delete all open, so all three act on the
    /// same cloud slot.
    /// </summary>
    public string saveName;

    /// <summary>
    /// When true, Start activates the platform without waiting for an explicit Initialize call.
    /// </summary>
    public bool initializeAtStart = true;
    /// <summary>
    /// Optional UI toggle that mirrors Social.localUser.authenticated; the no-argument SignIn does
    /// nothing unless this is assigned.
    /// </summary>
    public Toggle authenticatedToggle;

    /// <summary>
    /// Static so that activation happens at most once per process, even if several helpers exist or
    /// the scene reloads.
    /// </summary>
    public static bool isInitialized;
    public static bool isBusy;

    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened helper and is null before any Awake
    /// has run.
    /// </summary>
    public static GooglePlayGamesHelper instance;
    void Awake ()
    {
        instance = this;
    }

    void Start ()
    {
        if(initializeAtStart) { Initialize(); }
    }

    /// <summary>
    /// Builds a configuration with saved games enabled, then registers and activates the Play Games
    /// platform as Social.Active.
    /// </summary>
    public void Initialize ()
    {
        if(!isInitialized)
        {
            // If any call here throws, isInitialized stays false, so the next Initialize,
            // including the one inside SignIn, tries again.
            try {
                PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
                
                PlayGamesPlatform.InitializeInstance(config);
                PlayGamesPlatform.DebugLogEnabled = true;
                PlayGamesPlatform.Activate();
                // Set only after Activate returns, so a partly failed setup is never marked as
                // done.
                isInitialized = true;
                UILogView.Log("[GPGHelper]: Initialize: " + Social.localUser.authenticated);
            }
            catch(Exception e) {
                UILogView.Log("[GPGHelper]: Exception: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Returns false instead of throwing when there is no local user object.
    /// </summary>
    public static bool IsAuthenticated ()
    {
        return Social.localUser != null ? Social.localUser.authenticated : false;
    }

    /// <summary>
    /// Restores a session on launch: it signs in if the platform already reports a user or if the
    /// last stored result in PlayerPrefs was a success.
    /// </summary>
    public void AuthenticatedCheck ()
    {
        UILogView.Log("[GPGHelper] Authenticate: " + Social.localUser.authenticated + "/" + (PlayerPrefs.GetInt("authenticated", 0) == 1));
        // For example, a stored value of 1 from an earlier run triggers SignIn(null) even while
        // authenticated is still false.
        if(Social.localUser.authenticated || PlayerPrefs.GetInt("authenticated", 0) == 1) {
            SignIn(null);
        }
    }

    /// <summary>
    /// Acts as a toggle handler, signing out when authenticated and signing in otherwise.
    /// </summary>
    public void SignIn ()
    {
        if( authenticatedToggle != null ) {
            if( Social.localUser.authenticated ) {
                SignOut();
            } else {
                SignIn(null);
            }
        }
    }

    /// <summary>
    /// Every path ends the same way: the toggle is synced, the result is stored in PlayerPrefs, and
    /// actionOnDone, if given, is called once with the outcome.
    /// </summary>
    public void SignIn (Action<bool> actionOnDone)
    {
        try
        {
            Initialize();
            // Authenticates only when needed; an already signed-in user skips the platform call
            // and gets the current state at once.
            if( !Social.localUser.authenticated ) {
                Social.localUser.Authenticate((bool success) => {
                    if( success ) {
                        try {
                            ((PlayGamesPlatform)Social.Active).SetGravityForPopups(Gravity.TOP);
                        }
                        catch ( Exception e ) { UILogView.LogError("[GPGHelper] Authenticate: " + e.Message); }
                    }

                    // The toggle, when one is assigned, follows the platform's authenticated state,
                    // not the success flag.
                    if( authenticatedToggle != null ) { authenticatedToggle.isOn = Social.localUser.authenticated; }
                    UILogView.Log("[GPGHelper] Authenticate: " + success);
                    // The stored flag is what AuthenticatedCheck reads on the next launch.
                    PlayerPrefs.SetInt("authenticated", success ? 1 : 0);
                    PlayerPrefs.Save();
                    if( actionOnDone != null ) {
                        actionOnDone(success);
                    }
                });
            }
            else {
                // Already-authenticated path: the result is reported at once, without waiting for
                // any callback.
                if( authenticatedToggle != null ) { authenticatedToggle.isOn = Social.localUser.authenticated; }
                UILogView.Log("[GPGHelper] Authenticate: " + Social.localUser.authenticated);
                PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
                PlayerPrefs.Save();
                if( actionOnDone != null ) {
                    actionOnDone(Social.localUser.authenticated);
                }
            }
        }
        catch( Exception e ) {
            // If initialization or the Authenticate call throws, the caller still gets a callback
            // with whatever state the platform reports now.
            if( authenticatedToggle != null ) { authenticatedToggle.isOn = Social.localUser.authenticated; }
            UILogView.LogError("[GPGHelper] Authenticate: " + e.Message);
            PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
            PlayerPrefs.Save();
            if( actionOnDone != null ) {
                actionOnDone(Social.localUser.authenticated);
            }
        }
    }

    /// <summary>
    /// After sign-out the toggle and the stored flag are both rewritten from the platform state, so
    /// AuthenticatedCheck will not sign in again automatically.
    /// </summary>
    public void SignOut ()
    {
        PlayGamesPlatform.Instance.SignOut();
        if( authenticatedToggle != null ) { authenticatedToggle.isOn = Social.localUser.authenticated; }
        UILogView.Log("[GPGHelper] SignOut!");
        PlayerPrefs.SetInt("authenticated", Social.localUser.authenticated ? 1 : 0);
        PlayerPrefs.Save();
    }


    /// <summary>
    /// Signs in and then asks for player statistics; the result is only logged, whether or not
    /// sign-in succeeded.
    /// </summary>
    public void GetStats ()
    {
        SignIn((bool onDone) => {
            UILogView.Log("[GPGHelper] GetStats ");
            ((PlayGamesLocalUser)Social.localUser).GetStats((CommonStatusCodes status, PlayerStats stats) => {
                UILogView.Log("[GPGHelper] GetStats " + status);
                if (status <= 0 )
                {
                    if (stats.HasDaysSinceLastPlayed())
                    {
                    }
                }
     

            });
        });
    }

    /// <summary>
    /// Reports a score right away when signed in. When not signed in it signs in first only if
    /// requireSignIn is true; otherwise nothing is sent and actionOnDone is never called.
    /// </summary>
    public void LeaderboardAddScore (Action<bool> actionOnDone, string id, long score, bool requireSignIn=false)
    {
        UILogView.Log("[GPGHelper] LeaderboardAddScore: " + id + " score: " + score);

        try
        {
            if( Social.localUser.authenticated ) {
                Social.ReportScore(score, id, (bool success) => {
                    if( actionOnDone != null ) {
                        actionOnDone(success);
                    }
                    UILogView.Log("[GPGHelper] LeaderboardAddScore: " + success);
                });
            }
            else if( requireSignIn ) {
                // If this sign-in fails, no score is sent and actionOnDone is not called.
                SignIn((bool onDone) => {
                    if( onDone ) {
                        Social.ReportScore(score, id, (bool success) => {
                            if( actionOnDone != null ) {
                                actionOnDone(success);
                            }
                            UILogView.Log("[GPGHelper] LeaderboardAddScore: " + success);
                        });
                    }
                });
            }
        }
        catch(Exception e) {
            // Callback failures surface as false, which lets the caller handle a thrown exception
            // like a rejected report.
            if( actionOnDone != null ) {
                actionOnDone(false);
            }
            UILogView.Log("[GPGHelper] LeaderboardAddScore: " + e.Message);
        }
    }

    /// <summary>
    /// Opens the platform leaderboard screen for id, but only after a successful sign-in; otherwise
    /// the request is just dropped.
    /// </summary>
    public void LeaderboardUIShow (string id)
    {
        UILogView.Log("[GPGHelper] LeaderboardUIShow: " + id);
        SignIn((bool isSigned) => {
            if(isSigned) {

                try {
                    PlayGamesPlatform.Instance.ShowLeaderboardUI(id, (UIStatus onDone) => {
                        UILogView.Log("[GPGHelper] LeaderboardUIShow: " + onDone);
                    });
                }
                catch (Exception e) {
                    UILogView.LogError("[GPGHelper] LeaderboardUIShow: " + e);
                }
            }
        });
    }

    /// <summary>
    /// Loads scores for id without a sign-in step and, on success, hands the loaded leaderboard on
    /// so names can be looked up.
    /// </summary>
    public void LeaderBoardShowData (string id)
    {
        UILogView.Log("[GPGHelper] LeaderBoardShowData: " + id);
        // The leaderboard comes from the Play Games instance, so its scores hold Play Games user
        // IDs that LoadUsers can resolve.
        ILeaderboard lb = PlayGamesPlatform.Instance.CreateLeaderboard();
        lb.id = id;
        lb.LoadScores((bool onDone) => {
            UILogView.Log("[GPGHelper] LeaderBoardShowData: " + onDone);
            if( onDone ) {
                LeaderBoardLoadUsersAndDisplay(lb);
            }
        });
    }


    /// <summary>
    /// Gathers every score's userID, loads those profiles in one request, and logs one line per
    /// score as "formattedValue by userName".
    /// </summary>
    void LeaderBoardLoadUsersAndDisplay (ILeaderboard lb)
    {
        UILogView.Log("[GPGHelper]: LeaderBoardLoadUsersAndDisplay: Count: " + lb.scores.Count());
        List<string> userIds = new List<string>();
        foreach( IScore score in lb.scores ) {
            userIds.Add(score.userID);
        }

        // Two-step lookup: the IDs must be collected before LoadUsers can match scores to names.
        Social.LoadUsers(userIds.ToArray(), (IUserProfile[] users) => {
            string msg = "LeaderBoardLoadUsersAndDisplay : " + lb.title + " count = " + lb.scores.Length;
            foreach( IScore score in lb.scores ) {
                // Matches each score to a profile by ID; scores whose user was not returned are
                // left out of the message.
                IUserProfile user = users.FirstOrDefault(x => x.id == score.userID);
                if(user != null) {
                    msg += "\n" + score.formattedValue + " by " + (user != null ? user.userName : "**Unk_" + score.userID + "**");
                }
            }
            UILogView.Log("[GPGHelper] " + msg);
        });
    }


    /// <summary>
    /// Adds step to an incremental achievement or unlocks a standard one. Nothing happens, and no
    /// callback comes, if the achievement is not found or is already unlocked.
    /// </summary>
    public void AchievementIncrementing (Action<bool> actionOnDone, string id, int step, bool requireSignIn=false)
    {
        UILogView.Log("[GPGHelper] AchievementIncrementing: " + id + " step: " + step);

        try
        {
            if( Social.localUser.authenticated ) {
                Achievement achievement = PlayGamesPlatform.Instance.GetAchievement(id);
                // A null result or an unlocked achievement ends here, so an achievement that is
                // already earned is never incremented or unlocked again.
                if( achievement != null && !achievement.IsUnlocked ) {
                    // Standard achievements ignore step: any call unlocks them outright.
                    if( achievement.IsIncremental ) {
                        PlayGamesPlatform.Instance.IncrementAchievement(id, step, (bool success) => {
                            UILogView.Log("[GPGHelper] AchievementIncrementing: " + achievement.Name + " " + success);
                            if( actionOnDone != null ) {
                                actionOnDone(success);
                            }
                        });
                    }
                    else {
                        PlayGamesPlatform.Instance.UnlockAchievement(id, (bool success) => {
                            UILogView.Log("[GPGHelper] AchievementIncrementing: " + achievement.Name + " " + success);
                            if( actionOnDone != null ) {
                                actionOnDone(success);
                            }
                        });
                    }
                }
            }
            else if( requireSignIn ) {
                // The retry passes requireSignIn as false, so a second failed sign-in cannot loop
                // back into SignIn.
                SignIn((bool onDone) => {
                    if( onDone ) {
                        // Signed in now, so the lookup and unlocked check above decide between
                        // increment and unlock.
                        AchievementIncrementing(actionOnDone, id, step);
                    }
                });
            }
        }
        catch(Exception e) {
            UILogView.Log("[GPGHelper] AchievementIncrementing: " + e.Message);
            if( actionOnDone != null ) {
                actionOnDone(false);
            }
        }
    }

    /// <summary>
    /// Shows the achievements screen only after a successful sign-in.
    /// </summary>
    public void AchievementsShow()
    {
        SignIn((bool onDone) => {
            if( onDone ) {
                Social.ShowAchievementsUI();
            }
        });
    }

    /// <summary>
    /// T is the serializable type data is cast to for JsonUtility. actionOnDone gets a
    /// SavedGameRequestStatus as int, AuthenticationError when sign-in fails.
    /// </summary>
    public void SaveGameData<T>(Action<int> actionOnDone, object data) where T : class
    {
        UILogView.Log("[GPGHelper] SaveGameData Authenticated: " + Social.localUser.authenticated);
        if( Social.localUser.authenticated ) {
            SaveCloud<T>(actionOnDone, data);
        }
        else {
            SignIn((bool onDone) => {
                if( onDone ) {
                    SaveCloud<T>(actionOnDone, data);
                }
                else {
                    // Here actionOnDone is called directly with no null check, so it must not be
                    // null on this path.
                    actionOnDone((int)SavedGameRequestStatus.AuthenticationError);
                }
            });
        }
    }


    /// <summary>
    /// Gives the callback a status and the object read back; the object is null on any failure or
    /// when the slot is empty.
    /// </summary>
    public void LoadGameData<T>(Action<int, T> actionOnDone) where T : class
    {
        UILogView.Log("[GPGHelper] LoadGameData Authenticated: " + Social.localUser.authenticated);
        if( Social.localUser.authenticated ) {
            LoadCloud(actionOnDone);
        }
        else {
            SignIn((bool onDone) => {
                if( onDone ) {
                    LoadCloud(actionOnDone);
                }
                else {
                    // No object is read when sign-in fails, so null goes with AuthenticationError.
                    actionOnDone((int)SavedGameRequestStatus.AuthenticationError, null);
                }
            });
        }
    }

    /// <summary>
    /// Opens saveName with manual conflict resolution and hands the opened snapshot on for the
    /// commit.
    /// </summary>
    void SaveCloud<T>(Action<int> actionOnDone, object data) where T: class
    {
        UILogView.Log("[GPGHelper] SaveCloud");
        // A synchronous throw while opening is reported as InternalError, so the caller still gets
        // one status.
        try {
           ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(saveName, DataSource.ReadCacheOrNetwork, true, ResolveConflict, (SavedGameRequestStatus status, ISavedGameMetadata metadata) => {
                OnSavedGameOpened<T>(actionOnDone, data, status, metadata);
            });
        }
        catch(Exception e) {
            actionOnDone((int)SavedGameRequestStatus.InternalError);
            UILogView.LogError("[GPGHelper] SaveCloud: " + e);
        }
    }

    /// <summary>
    /// Same open as SaveCloud, with the same ResolveConflict, so a save and a load settle conflicts
    /// in the same way.
    /// </summary>
    void LoadCloud<T>(Action<int, T> actionOnDone) where T : class
    {
        UILogView.Log("[GPGHelper] LoadCloud");
        try {
            ((PlayGamesPlatform)Social.Active).SavedGame.OpenWithManualConflictResolution(saveName, DataSource.ReadCacheOrNetwork, true, ResolveConflict, (SavedGameRequestStatus status, ISavedGameMetadata metadata) => {
                OnLoadedGameOpened<T>(actionOnDone, status, metadata);
            });
        }
        catch(Exception e) {
            actionOnDone((int)SavedGameRequestStatus.InternalError, null);
            UILogView.LogError("[GPGHelper] LoadCloud: " + e);
        }
    }

    /// <summary>
    /// Keeps one of two conflicting snapshots: a side with null data loses to the other, otherwise
    /// the newer LastModifiedTimestamp wins.
    /// </summary>
    void ResolveConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData) {
        // For example, if originalData is null while unmergedData is not, the unmerged copy is
        // chosen without comparing times.
        if (originalData == null) {
            resolver.ChooseMetadata(unmerged);
        } else if (unmergedData == null) {
            resolver.ChooseMetadata(original);
        } else {
            string originalStr = Encoding.ASCII.GetString(originalData);
            string unmergedStr = Encoding.ASCII.GetString(unmergedData);
            
            UILogView.Log("[GPGHelper] SaveCloud ResolveConflict\n original LastModifiedTimestamp: " + original.LastModifiedTimestamp + "\n unmergedData LastModifiedTimestamp: " + unmerged.LastModifiedTimestamp);
            
            // Example: original modified at 10:05 and unmerged at 10:00 keeps original; swapping
            // those times keeps unmerged.
            if (original.LastModifiedTimestamp > unmerged.LastModifiedTimestamp)
            {
                resolver.ChooseMetadata(original);
                return;
            }
            else if (unmerged.LastModifiedTimestamp > original.LastModifiedTimestamp)
            {
                resolver.ChooseMetadata(unmerged);
                return;
            }
            else
            {
                // Equal timestamps fall back to the original snapshot.
                resolver.ChooseMetadata(original);
                return;
            }
        }
    }

    /// <summary>
    /// Only a Success open goes on to the commit; any other status is passed straight to the
    /// caller.
    /// </summary>
    void OnSavedGameOpened<T>(Action<int> actionOnDone, object data, SavedGameRequestStatus status, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnSavedGameOpened " + status);
        if( status == SavedGameRequestStatus.Success ) {
            OnSaveGameDone<T>(actionOnDone, data, game);
        }
        else {
            actionOnDone((int)status);
        }
    }


    /// <summary>
    /// Reading starts only after a Success open; otherwise the caller gets the status with a null
    /// object.
    /// </summary>
    void OnLoadedGameOpened<T>(Action<int, T> actionOnDone, SavedGameRequestStatus status, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnLoadedGameOpened " + status);
        if( status == SavedGameRequestStatus.Success ) {
            OnLoadGameDone<T>(actionOnDone, game);
        }
        else {
            actionOnDone((int)status, null);
        }
    }

    /// <summary>
    /// Serializes data as T to JSON, encodes it as ASCII bytes and commits it over the open
    /// snapshot, then reports the commit status.
    /// </summary>
    void OnSaveGameDone<T>(Action<int> actionOnDone, object data, ISavedGameMetadata game) where T: class
    {
        UILogView.Log("[GPGHelper] OnSaveGameDone");

        byte[] bytes = Encoding.ASCII.GetBytes(ToString<T>(data));
        // An empty metadata update commits the bytes without setting a description, cover image or
        // played time.
        SavedGameMetadataUpdate metaData = new SavedGameMetadataUpdate.Builder().Build();

        ((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(game, metaData, bytes, (SavedGameRequestStatus status, ISavedGameMetadata savedMeta) => {
            UILogView.Log("[GPGHelper] OnSaveGameDone Read: " + status + "   " + savedMeta?.LastModifiedTimestamp);
            actionOnDone((int)status);
        });
    }

    /// <summary>
    /// Opens the slot with automatic resolution, keeping the longest-played copy, unlike the save
    /// and load paths.
    /// </summary>
    public void DeleteGameData(Action<int> actionOnDone) {
        ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
        // The snapshot must be opened before it can be deleted, so the delete runs inside the open
        // callback.
        saveClient.OpenWithAutomaticConflictResolution(saveName, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (SavedGameRequestStatus status, ISavedGameMetadata game) => {
            DeleteSavedGame(actionOnDone, status, game);
        });
    }

    /// <summary>
    /// Deletes only when the open succeeded. The status reported is the open's, since Delete gives
    /// no callback of its own here.
    /// </summary>
    private void DeleteSavedGame(Action<int> actionOnDone, SavedGameRequestStatus status, ISavedGameMetadata game) {
        if (status == SavedGameRequestStatus.Success) {
            ISavedGameClient savedClient = PlayGamesPlatform.Instance.SavedGame;
            savedClient.Delete(game);
        }
        UILogView.Log("[GPGHelper] DeleteSavedGame " + status);
        if(actionOnDone != null) { actionOnDone((int)status); }
        
    }

    /// <summary>
    /// Reads the snapshot bytes, decodes them as ASCII JSON and converts them back to T.
    /// </summary>
    void OnLoadGameDone<T>(Action<int, T> actionOnDone, ISavedGameMetadata game) where T : class
    {
        UILogView.Log("[GPGHelper] OnLoadGameDone");
        ((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, (SavedGameRequestStatus status, byte[] savedData) => {
            UILogView.Log("[GPGHelper] OnLoadGameDone Read: " + status + " Length: " + savedData?.Length + " LastModified: " + game.LastModifiedTimestamp);
            // A Success read with null or zero-length data, such as a slot never written, still
            // gives the caller a null object.
            if( status == SavedGameRequestStatus.Success  && savedData != null && savedData.Length > 0) {

                string json = Encoding.ASCII.GetString(savedData);
                actionOnDone((int)status, (T)ToObject<T>(json));
            }
            else {
                // Here the status may be Success, so callers have to check the object for null as
                // well as the status.
                actionOnDone((int)status, null);
            }
        });
    }

    /// <summary>
    /// Returns null after logging if the cast to T or the serialization throws.
    /// </summary>
    private string ToString<T> (object data) where T: class
    {
        try
        {
            return UnityEngine.JsonUtility.ToJson((T)data);
        }
        catch ( Exception e )
        {
            UILogView.LogError("[GPGHelper] ToString: " + e.Message + "\n" + e.StackTrace);
        }
        return null;
    }

    /// <summary>
    /// Returns null after logging if the JSON cannot be parsed as T.
    /// </summary>
    private object ToObject<T> (string data) where T : class
    {
        try {
            return UnityEngine.JsonUtility.FromJson<T>(data);
        }
        catch (Exception e) {
            UILogView.LogError("[GPGHelper] ToObject: " + e.Message + "\n" + e.StackTrace);
        }
        return null;
    }



}
