/*
 * Persistent singleton that turns game UI and gameplay happenings into Firebase Analytics events.
 * Awake keeps one instance alive across scene loads, and Start runs the Firebase dependency check,
 * whose continuation sets the readiness flag. Each public method only builds a parameter array
 * with fixed keys and hands it to LogToFirebase. LogToFirebase writes every event to the Unity log
 * but forwards it to Firebase only once the flag is set, so events raised earlier are dropped
 * rather than queued. Callers reach the object through Instance(), and a tutorial-completed flag
 * is kept separately in PlayerPrefs.
 */
using Firebase.Analytics;
using Firebase;
using System;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and shared with every caller through Instance().
    /// </summary>
    private static AnalyticsManager instance = null; // static instance
    /// <summary>
    /// Written only from the dependency-check continuation in Start; while false, LogToFirebase
    /// logs locally and returns without sending.
    /// </summary>
    private bool firebaseReady = false;
    
    /// <summary>
    /// Returns null, after logging an error, when no instance has run Awake yet, so callers must
    /// not use it before an AnalyticsManager object has woken.
    /// </summary>
    public static AnalyticsManager Instance() // static function
    {
        if (instance != null)
            return instance;

        Debug.LogError("GSM| GameSparksManager Not Initialized...");
        return null;
    }

    /// <summary>
    /// Stored in PlayerPrefs as 0 or 1, so it survives restarts; any nonzero stored value reads as
    /// true, and a missing key reads as false.
    /// </summary>
    internal static bool TutorialCompleted
    {
        get
        {
            return PlayerPrefs.GetInt("TutorialCompleted", 0) != 0;
        }

        set
        {
            if (value)
                PlayerPrefs.SetInt("TutorialCompleted", 1);
            else
                PlayerPrefs.SetInt("TutorialCompleted", 0);
        }
    }
    #region UnityBuiltInCallBacks

    /// <summary>
    /// The first instance to wake becomes the shared one; a later copy, such as one from reloading
    /// the scene that holds it, destroys its own GameObject so only one instance keeps logging.
    /// </summary>
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }

        else
        {
            instance = this;
        }

        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        // The continuation runs after the asynchronous check finishes, which can be after the
        // first events have been raised; those earlier events are not sent.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            // Result holds the DependencyStatus, and only Available enables sending.
            var dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                firebaseReady = true;
            }
            else
            {
                Debug.LogError(System.String.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                firebaseReady = false;
            }
        });
    }
    #endregion

    #region Loading Screen

    public void LoadingComplete(string initialScreen, string finalScreen, int loadingTime)
    {
        // The ints are cast to long so the numeric Parameter constructor is chosen and Firebase
        // receives a number rather than text.
        LogToFirebase("LoadingTime", new Parameter[]{
            new Parameter("InitialScreen",initialScreen),
            new Parameter("FinalScreen", finalScreen),
            new Parameter("LoadingTime",(long)loadingTime)
        });
    }    
    #endregion

    #region Tutorial Screen

    public void ShowTutorialButtonClicked()
    {
        LogToFirebase("TutorialOpened");
    }

    /// <summary>
    /// Only sets the persistent flag and sends no event, unlike TotalTimeSpendInTutorialSection.
    /// </summary>
    public void DoneTutorial()
    {
        if (!TutorialCompleted)
        {
            TutorialCompleted = true;
        }
    }

    public void TotalTimeSpendInTutorialSection(int totalTimeInSeconds, bool firstTime)
    {
        // Sent under the event name TutorialCompleted; bool.ToString gives "True" or "False", so
        // FirstOpen arrives as text.
        LogToFirebase("TutorialCompleted", new Parameter[]{new Parameter("FirstOpen", firstTime.ToString()),
        new Parameter("TimeSpend",(long)totalTimeInSeconds)});
    }
    #endregion 

    #region MainMenu

    public void ShareButtonClicked()
    {
        LogToFirebase("ShareGame");
    }

    public void RateButtonClicked()
    {
        LogToFirebase("RateGame");
    }

    public void LikeButtonClicked()
    {
        LogToFirebase("LikeGame");
    }

    public void LocalMultiplayerClicked()
    {
        LogToFirebase("LocalMultiplayerClicked");
    }
    public void PlayWithComputerClicked()
    {
        LogToFirebase("PlayWithComputerClicked");
    }

    public void OnlineMultiplayerClicked()
    {
        LogToFirebase("OnlineMultiplayerClicked");
    }

    public void PlayOnlineWithFriendsClicked()
    {
        LogToFirebase("PlayOnlineWithFriendsClicked");
    }

    public void GameLaunched()
    {
        LogToFirebase("GameLaunched");
    }
    #endregion

    #region SettingsPanel

    public void SettingButtonClicked()
    {
        LogToFirebase("SettingButtonClicked");
    }

    public void MusicToggle(bool isOn)
    {
        // isOn becomes the string "True" or "False", the same way SFXToggle sends its status.
        LogToFirebase("MusicModified", new Parameter[]{new Parameter("Status",isOn.ToString())});
    }

    public void SFXToggle(bool isOn)
    {
        LogToFirebase("SFXModified",new Parameter[]{new Parameter("Status",isOn.ToString())});
    }

    public void FeedbackClicked()
    {
        LogToFirebase("FeedbackButtonClicked");
    }

    public void PrivacyPolicyClicked()
    {
        LogToFirebase("PrivacyPolicyButtonClicked");
    }

    public void ShopButtonClicked()
    {
        LogToFirebase("ShopButtonClicked");
    }
    #endregion

    #region AvatarAndFlagSettings

    public void PlayerNameModified(string NewName)
    {
        // The name is sent exactly as the player typed it.
        LogToFirebase("PlayerNameModified", new Parameter[]{new Parameter("NewName",NewName)});
    }

    public void CountryModified (string CountryName)
    {
        LogToFirebase("CountryModified",new Parameter[]{new Parameter("NewCountry",CountryName)});
    }

    public void PlayerAvatarChanged(int avatarID)
    {
        LogToFirebase("AvatarImageModified", new Parameter[]{new Parameter("NewImageID",(long)avatarID)});
    }

    #endregion
    
    #region GameSearch

    public void SearchFound(int timeTakenInSeconds, GameDetails.GameType gameType, int numberOfPlayers)
    {
        // gameType.ToString() sends the enum member name, for example "Online"; the wait time is
        // sent in whatever unit the caller passes.
        LogToFirebase("SearchFound", new Parameter[]{ new Parameter("GameType",gameType.ToString()),
                                                  new Parameter("PlayerCount",(long)numberOfPlayers),
                                                  new Parameter("WaitTime",(long)timeTakenInSeconds)});

    }

    public void SearchNotFound(int totalTimeSpendWaiting, GameDetails.GameType gameType, int numberOfPlayers)
    {
        LogToFirebase("SearchNotFound", new Parameter[]{new Parameter("GameType",gameType.ToString()),
                                                           new Parameter("PlayerCount",(long)numberOfPlayers),
                                                           new Parameter("WaitTime",(long)totalTimeSpendWaiting)});
    }

    /// <summary>
    /// Sends the same three parameters as SearchFound and SearchNotFound; only the event name
    /// differs.
    /// </summary>
    public void SearchCancelled(int totalTimeSpendWaiting, GameDetails.GameType gameType, int numberOfPlayers)
    {
          LogToFirebase("SearchCancelled", new Parameter[]{new Parameter("GameType",gameType.ToString()),
                                                           new Parameter("PlayerCount",(long)numberOfPlayers),
                                                           new Parameter("WaitTime",(long)totalTimeSpendWaiting)});
    
    }
 
    #endregion

    #region Gameplay

    /// <summary>
    /// The game type picks the parameter set. LocalMultiplayer sends four parameters without
    /// PlayerWon, so isWinner is ignored for it. Online, PlayWithFriends and Computer add
    /// PlayerWon. Any other GameType value matches no case and logs nothing.
    /// </summary>
    public void GameCompleted(GameDetails.GameType gameType, int numberOfPlayers, int totalMoves, int totalTime,  bool isWinner = false)
    {
        switch (gameType)
        {

            case GameDetails.GameType.LocalMultiplayer:

            LogToFirebase("GameCompleted", new Parameter[]{new Parameter("GameType",gameType.ToString()),
                                                           new Parameter("PlayerCount",(long)numberOfPlayers),
                                                           new Parameter("MovesTaken",(long)totalMoves),
                                                           new Parameter("TimeSpend", (long)totalTime)});
            break;
            
            case GameDetails.GameType.Online:
            case GameDetails.GameType.PlayWithFriends:
            case GameDetails.GameType.Computer:
            
            // For example, a won Computer game with 2 players, 30 moves and 120 seconds sends
            // GameType "Computer", PlayerCount 2, MovesTaken 30, TimeSpend 120 and PlayerWon
            // "True".
            LogToFirebase("GameCompleted", new Parameter[]{new Parameter("GameType",gameType.ToString()),
                                                           new Parameter("PlayerCount",(long)numberOfPlayers),
                                                           new Parameter("MovesTaken",(long)totalMoves),
                                                           new Parameter("TimeSpend", (long)totalTime),
                                                           new Parameter("PlayerWon", isWinner.ToString())});
            break;

        }
    }

    #endregion

    #region Screenshot

    public void ScreenshotPanelOpened()
    {
        LogToFirebase("ScreenshotOpened");
    }

    public void ScreenshotSelected(int screenshotNumber)
    {
        // The screenshot number is sent as a number under the key ScreenshotType.
        LogToFirebase("ScreenshotSelected", new Parameter[]{new Parameter("ScreenshotType",(long)screenshotNumber)});
    }
    public void ScreenshotShareClicked()
    {
        LogToFirebase ("ScreenshotShareClicked");
    }
    #endregion
  
    #region Reactions

    public void MessageSend(string messageText)
    {
        // The full message text is sent as an event parameter.
        LogToFirebase("MessageSend", new Parameter[]{ new Parameter("Text",messageText)});
    }

    public void EmojiSend(int emojiType, string playerID)
    {
        // The emoji type goes as a number and the recipient's player ID as text under the key To.
        LogToFirebase("EmojiSend", new Parameter[]{new Parameter("Type",(long)emojiType),
                                                   new Parameter("To",playerID)});
    }
    #endregion

    #region Exit Game

    public void ExitGame()
    {
        LogToFirebase("ExitGame");
    }
    #endregion

    #region HelperFunctions
    /// <summary>
    /// Concatenating the array into the log prints only its type name, not the parameter values. A
    /// null array selects the LogEvent overload without parameters. Nothing is sent to Firebase
    /// until the dependency check has reported it available.
    /// </summary>
    void LogToFirebase(string eventName, Parameter[] paramerters = null)
    {
        Debug.Log("Event Name: " + eventName + "\n Parameter: " + paramerters);
        if (!firebaseReady)
            return;

        if(paramerters!=null)
        {
            FirebaseAnalytics.LogEvent(eventName,paramerters);
        }

        else
        {
             FirebaseAnalytics.LogEvent(eventName);
        }
            

        
    }
    #endregion
}
