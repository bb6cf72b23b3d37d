/*
 * Runs the online lobby. It sets the game type and player count, then starts GameSparks
 * matchmaking either openly or with a shared room code, and shows the lobby with a countdown.
 * SearchForPlayers and StartGameWithCode both clear the shared game, colour and player-value state
 * before sending a request, and both start TimmerCountdown. When that countdown ends, it returns
 * to the main menu through LeaveLobby. LeaveCurrentRoom stops the countdown and is reached from
 * each leave and restart path. The room-left handlers use roomLeftReason to choose between
 * restarting the search and just stopping it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Text;
using DarkTonic.MasterAudio;

using SA.Android.GMS.Multiplayer;
using SA.Common.Pattern;
using System;
using UnityEngine.SocialPlatforms;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using UnityEngine.Events;
using GameSparks.Core;
using SA.Android.Unions;
using Random = UnityEngine.Random;

public class OnlineMultiplayerManager : MonoBehaviour {
    /// <summary>
    /// Stored as 0/1 in PlayerPrefs, it reads true until it is first set to false.
    /// </summary>
    internal static bool FirstTimeGoogleConnect {
        get {
            if (PlayerPrefs.GetInt("FirstTimeGoogleConnect", 1) == 0) {
                return false;
            } else
                return true;
        }

        set {
            if (value) {
                PlayerPrefs.SetInt("FirstTimeGoogleConnect", 1);
            } else {
                PlayerPrefs.SetInt("FirstTimeGoogleConnect", 0);
            }
        }
    }

    /// <summary>
    /// Recorded before a room is left so RoomLeft knows how to react. None is the value each new
    /// search resets it to.
    /// </summary>
    private enum RoomLeftReason {
        OpponentDisconnected,
        LostConnection,
        SearchCancelled,
        None
    }

    public ColorDetails colorDetails;

    public GameDetails gameDetails;

    public AvatarDetails avatarDetails;

    public PlayerDetails playerDetails;

    public PlayerInfoManager infoManager;

    public NRPlayerSelectManager playerSelectManager;

    public GameObject EditorPanel;

    public AvatarManager playerAvatar;

    public AvatarManager[] opponentsAvatar;

    public TextMeshProUGUI timmerText;

    /// <summary>
    /// Lobby countdown length in seconds. After the first tick, 120 shows as "1:59" through
    /// ShowTime.
    /// </summary>
    [SerializeField]
    public int timmerWaitSeconds = 120;

    public float maxWaitTimeAfterConnected = 10f;

    public bool sendSamePlayerValueFirstTime;

    /// <summary>
    /// Cached so the countdown loop reuses one wait object instead of creating a new one every
    /// second.
    /// </summary>
    private WaitForSeconds waitForOneSecond = new WaitForSeconds(1f);

    /// <summary>
    /// Turns outgoing text messages such as the host ID message into bytes.
    /// </summary>
    private UTF8Encoding encoding = new UTF8Encoding();

    internal bool gameStarted = false;

    public TextMeshProUGUI gameStatusText, participantNumberText;

    /// <summary>
    /// Holds the running countdown so LeaveCurrentRoom can stop that exact coroutine instance.
    /// </summary>
    private IEnumerator timmerCoroutine;

    [System.NonSerialized]
    private RoomLeftReason roomLeftReason = RoomLeftReason.None;

    #region Play with Friends
    public TMP_InputField PWFCHostRoomInputField, PWFCJoinRoomInputField;

    /// <summary>
    /// -1 means no host code has been generated yet. Both GenerateCode and the host case of
    /// StartGameWithCode test for it.
    /// </summary>
    private int playWithFriendsCode = -1;

    /// <summary>
    /// For Player value Comparison
    /// </summary>
    private Dictionary<string, int> playerValueDict = new Dictionary<string, int>();
    /// <summary>
    /// Is the Players searching: true else false
    /// </summary>
    private bool searchingPlayer;
    /// <summary>
    /// Total Connected Player
    /// </summary>
    private int totalPlayersConnected;

    #endregion //Play with Friends

    private int turnCount;

    // Use this for initialization
    private void Start() {
        EditorPanel.SetActive(false);
    }

    #region Messages Sent
    /// <summary>
    /// Logs each colon-separated part with its index. For example, "HP:42" logs part 0 as HP and
    /// part 1 as 42.
    /// </summary>
    public void MessageTester(string msg) {
        string[] split = msg.Split(':');
        for (int i = 0; i < split.Length; i++) {
            Debug.Log("Message " + i + " : " + split[i]);
        }
    }

    public void AddPlayers() {
    }
    #endregion //Messages Sent

    #region Matchmaking Methods

    #region Find Players
    public void SearchForPlayers() {

        // Resets the shared state first so players, colours and values from an earlier search or
        // match do not carry into the new lobby.
        roomLeftReason = RoomLeftReason.None;
        gameDetails.ClearGameDetails();
        colorDetails.ClearList();
        playerValueDict.Clear();

        // Passes no room code, unlike StartGameWithCode, which passes the friends code.
        GameSparksManager.Instance().FindPlayers(gameDetails.totalPlayerCount, null);
        DoozyUI.UIManager.HideUiElement("MainMenu", "Nuclear Reaction");
        DoozyUI.UIManager.ShowUiElement("LobbyMenu", "Nuclear Reaction");

        // The enumerator is stored before it is started so a later LeaveCurrentRoom stops this run
        // and not an older one.
        timmerCoroutine = TimmerCountdown(timmerWaitSeconds);
        StartCoroutine(timmerCoroutine);

        colorDetails.SelectColor(playerDetails.PlayerColor);
        // AvatarNumber indexes avatarSprite, so it must lie within that array's range.
        playerAvatar.SetPanel(playerDetails.PlayerName, avatarDetails.avatarSprite[playerDetails.AvatarNumber]);
    }

    /// <summary>
    /// Ticks once a second and updates the label after each decrement. Starting at 120, the label
    /// runs from "1:59" down to "0". The search is then reported as not found and the lobby is
    /// left.
    /// </summary>
    private IEnumerator TimmerCountdown(int totalWaitTime) {
        searchingPlayer = true;
        while (totalWaitTime > 0) {
            yield return waitForOneSecond;
            totalWaitTime -= 1;
            timmerText.text = ShowTime(totalWaitTime);
        }
        AnalyticsManager.Instance().SearchNotFound(totalWaitTime, gameDetails.gameType, gameDetails.totalPlayerCount);
        searchingPlayer = false;
        // Reached only when the countdown runs out. Stopping the coroutine early through
        // LeaveCurrentRoom skips this.
        ReturnToMainMenu();
    }
    
    private void ReturnToMainMenu() {
        LeaveLobby();
    }

    /// <summary>
    /// Shows the matched opponents in the lobby's panels, in the order they joined.
    /// </summary>
    internal void ShowOpponents() {
        // panel advances only for opponents, so the local player (myID) is skipped without leaving
        // an empty panel. The number of opponents must not exceed opponentsAvatar.Length.
        int panel = 0;
        foreach (GamePlayerDetials player in gameDetails.playerDetails) {
            if (player.playerId != gameDetails.myID) {
                opponentsAvatar[panel].SetPanel(player.playerName, avatarDetails.avatarSprite[player.playerAvatar]);
                opponentsAvatar[panel++].EnableAvatar();
            }
        }
    }

    #endregion //Find Players

    #region Get Room Details and Start Game

    #region GooglePlay

    /// <summary>
    /// Must be set before matchmaking starts, since both search paths send totalPlayerCount.
    /// </summary>
    public void SetPlayer(int totalPlayers) {
        gameDetails.totalPlayerCount = totalPlayers;
    }

    /// <summary>
    /// Checks the GameSparks connection and opens the player selection
    /// </summary>
    /// <param name="gameType">Possible Values {0,1} 0 : Online Multiplayer 1 : Play With Friends</param>
    public void CheckOnline(int gameType) {
        // A gameType other than 0 or 1 leaves the type and panel untouched, but the connection
        // check below still runs.
        switch (gameType) {
            case 0:
                gameDetails.gameType = GameDetails.GameType.Online;
                playerSelectManager.SetPanel();
                AnalyticsManager.Instance().OnlineMultiplayerClicked();
                break;
            case 1:
                gameDetails.gameType = GameDetails.GameType.PlayWithFriends;
                playerSelectManager.SetPanel();
                AnalyticsManager.Instance().PlayOnlineWithFriendsClicked();
                break;
        }
        // The player selection only opens when GameSparks is both authenticated and available.
        // Otherwise an info dialog is shown, with the main menu passed as the last menu.
        if (GS.Authenticated && GS.Available) {
            DoozyUI.UIManager.ShowUiElement("SelectPlayer", "Nuclear Reaction");
        } else {
            infoManager.DisplayInfo("Internet Connection not available", "Please check your internet connection", "Close", PlayerInfoManager.PlayerOptions.DisplayMessage, (int)NRMenuManager.CurrentOpenPanel.MainMenu);
        }
    }

    #endregion //GooglePlay

    public void ConnectGooglePlay() {
        GooglePlayConnection.Instance.Connect();
    }

    #region Play with Friends
    /// <summary>
    /// Generate a code when accesing the host room menu
    /// </summary>
    public void RegenerateRoomCode() {
        Debug.Log("Player Code: " + playWithFriendsCode);
        // With int arguments Random.Range excludes the upper bound, so codes run from 100000000 to
        // 999999998. The log above shows the previous code, before it is replaced.
        playWithFriendsCode = Random.Range(100000000, 999999999);
        PWFCHostRoomInputField.text = playWithFriendsCode.ToString();
    }

    public void ShareCode() {
        // The code goes out as text, so it reads -1 if no code has been generated yet.
        AndroidSocialGate.StartShareIntent("Nuclear Reaction", "I challenge you in nuclear reaction! Code: " + playWithFriendsCode, string.Empty);
    }

    /// <summary>
    /// Unlike RegenerateRoomCode, this keeps an existing code, so reopening the host menu shows the
    /// same one.
    /// </summary>
    public void GenerateCode() {
        if (playWithFriendsCode == -1) {
            Debug.Log("Player Code: " + playWithFriendsCode);
            playWithFriendsCode = Random.Range(100000000, 999999999);
            PWFCHostRoomInputField.text = playWithFriendsCode.ToString();
        }
    }

    /// <summary>
    /// Starts the Game based on the Room Code
    /// </summary>
    /// <param name="gameType">gameType value contains {0,1} 0 : Host Room 1 : Join Room</param>
    public void StartGameWithCode(int gameType) {
        // The state is cleared even when the code check below fails and no request is sent.
        roomLeftReason = RoomLeftReason.None;
        gameDetails.ClearGameDetails();
        colorDetails.ClearList();
        playerValueDict.Clear();

        switch (gameType) {
            case 0:
                // The host needs a generated code. While it is still -1, nothing is requested and
                // the lobby does not open.
                if (playWithFriendsCode != -1) {
                    Debug.Log("Start Game Code: " + playWithFriendsCode + "\nTotal Player Count: " + gameDetails.totalPlayerCount);
                    GameSparksManager.Instance().FindPlayers(gameDetails.totalPlayerCount, playWithFriendsCode.ToString());
                    StartGameWithCodeCommon(); 
                }
                break;
            case 1:
                // An empty join code is not sent as the room code.
                if (!string.IsNullOrEmpty(PWFCJoinRoomInputField.text)) {
                    Debug.Log("Start Game Code: " + PWFCJoinRoomInputField.text + "\nTotal Player Count: " + gameDetails.totalPlayerCount);
                    // The typed text is sent unchanged, so a joiner must enter the host's code
                    // exactly.
                    GameSparksManager.Instance().FindPlayers(gameDetails.totalPlayerCount, PWFCJoinRoomInputField.text);
                    StartGameWithCodeCommon();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Opens the lobby for both code paths. It hides whichever room menu was open, starts the
    /// countdown, and shows the local player's colour and avatar, as the end of SearchForPlayers
    /// does.
    /// </summary>
    public void StartGameWithCodeCommon() {
        DoozyUI.UIManager.HideUiElement("MainMenu", "Nuclear Reaction");
        DoozyUI.UIManager.HideUiElement("JoinRoomMenu", "Nuclear Reaction");
        DoozyUI.UIManager.HideUiElement("HostRoomMenu", "Nuclear Reaction");
        DoozyUI.UIManager.ShowUiElement("LobbyMenu", "Nuclear Reaction");

        timmerCoroutine = TimmerCountdown(timmerWaitSeconds);
        StartCoroutine(timmerCoroutine);

        colorDetails.SelectColor(playerDetails.PlayerColor);
        playerAvatar.SetPanel(playerDetails.PlayerName, avatarDetails.avatarSprite[playerDetails.AvatarNumber]);
    }

    #endregion //Play with Friends
    #endregion //Get Room Details and Start Game

    #region Methods for the Timmer

    /// <summary>
    /// The format depends on size. Under an hour it shows minutes and seconds: 75 gives "1:15", 65
    /// gives "1:5", 60 gives "1:" and 45 gives "45". With hours, 3725 gives "1H 2:". With a day or
    /// more, 90000 gives "1D 1H ". Seconds are dropped once hours show, and minutes once days show.
    /// </summary>
    public static string ShowTime(int secondsLeft) {
        string result = string.Empty;
        if (secondsLeft / (24 * 3600) != 0) {
            result = result + (secondsLeft / (24 * 3600)) + "D ";
            secondsLeft -= ((secondsLeft / (24 * 3600)) * (24 * 3600));
            if (secondsLeft / (3600) != 0) {
                result = result + (secondsLeft / (3600)) + "H ";
            }
        } else if (secondsLeft / 3600 != 0) {
            result = result + (secondsLeft / 3600) + "H ";
            secondsLeft -= ((secondsLeft / 3600) * 3600);
            if (secondsLeft / 60 != 0)
                result = result + (secondsLeft / 60) + ":";
        } else {
            // Removes nothing, since this branch is only reached below 3600.
            secondsLeft -= ((secondsLeft / 3600) * 3600);
            if (secondsLeft / 60 != 0) {
                result = result + (secondsLeft / 60) + ":";
                if (secondsLeft % 60 != 0)
                    result += (secondsLeft % 60);
            } else
                result += (secondsLeft % 60);
        }
        return result;
    }

    #endregion //Methods for the Timmer

    /// <summary>
    /// Waits maxWaitTimeAfterConnected seconds. If gameStarted is still false, it stops the
    /// countdown and starts a fresh search, which clears the shared state again.
    /// </summary>
    private IEnumerator MaxWaitTime() {
        yield return new WaitForSeconds(maxWaitTimeAfterConnected);

        if (!gameStarted) {
            gameStatusText.text = "Reset Automatch: No Response";
            LeaveCurrentRoom();
            SearchForPlayers();
        }
    }

    private void ConfirmHostPlayerID() {
        // Sends "HP:" plus the host ID as UTF-8 to every participant over the reliable channel. It
        // uses the same colon format that MessageTester and EditorSpliter split.
        string message = "HP:" + gameDetails.hostPlayerID;
        byte[] send = encoding.GetBytes(message);
        GooglePlayRTM.Instance.SendDataToAll(send, GP_RTM_PackageType.RELIABLE);
    }
    #endregion //Matchmaking Methods

    /// <summary>
    /// Hides the lobby, then waits one second so the hide can start before the Game scene begins
    /// loading.
    /// </summary>
    private IEnumerator StartDelay() {
        DoozyUI.UIManager.HideUiElement("LobbyMenu", "Nuclear Reaction");
        yield return waitForOneSecond;
        bl_SceneLoaderUtils.GetLoader.LoadLevel("Game");
    }

    /// <summary>
    /// Follows the same path as the countdown ending, but without the not-found analytics event.
    /// </summary>
    public void CancelSearch() {
        LeaveLobby();
    }

    private void RoomLeft(GP_RTM_Result result) {
        // The reason must be recorded before the room is left. An opponent leaving, or no reason,
        // restarts the search. A lost connection offers a reconnect dialog. A cancelled search
        // only stops the countdown.
        switch (roomLeftReason) {
            case RoomLeftReason.OpponentDisconnected:
                RestartSearch();
                break;
            case RoomLeftReason.LostConnection:
                // The current menu position is passed as the dialog's last-menu value.
                infoManager.DisplayInfo("Connection Lost", "Google Play Connection Lost", "Reconnect", PlayerInfoManager.PlayerOptions.GoogleConnectButton, (int)NRMenuManager.currentMenuPosition);
                LeaveCurrentRoom();
                break;
            case RoomLeftReason.SearchCancelled:
                LeaveCurrentRoom();
                break;
            case RoomLeftReason.None:
                if (NRSettingMenu.DebuggableMode)
                    gameStatusText.text = "Player Left with no Reason";
                RestartSearch();
                break;
        }
    }

    private void OpponentLeftRoom(string[] result) {
        // RestartSearch runs SearchForPlayers, which sets roomLeftReason back to None, so the
        // reason recorded here lasts only until then.
        roomLeftReason = RoomLeftReason.OpponentDisconnected;
        RestartSearch();

    }

    public void LeaveCurrentRoom() {
        searchingPlayer = false;
        // Stops whichever instance was last stored in timmerCoroutine. Matchmaking and the menus
        // are left as they are.
        StopCoroutine(timmerCoroutine);
    }

    /// <summary>
    /// Cancels the matchmaking request before stopping the countdown and switching back to the main
    /// menu, then leaves any joined match.
    /// </summary>
    public void LeaveLobby() {
        GameSparksManager.Instance().CancelMatchmakingRequest();
        LeaveCurrentRoom();
        DoozyUI.UIManager.ShowUiElement("MainMenu", "Nuclear Reaction");
        DoozyUI.UIManager.HideUiElement("LobbyMenu", "Nuclear Reaction");
        GameSparksManager.Instance().LeaveMatch();
    }

    /// <summary>
    /// Stops the old countdown before SearchForPlayers stores and starts a new one, so the old
    /// timer does not keep running beside it.
    /// </summary>
    private void RestartSearch() {
        LeaveCurrentRoom();
        SearchForPlayers();
    }

    private void Awake() {
    }

    private void OnDestroy() {
    }

    /// <summary>
    /// Splits on ':' as MessageTester does. For example, "HP:7" gives {"HP", "7"}.
    /// </summary>
    private string[] EditorSpliter(string string2Split) {
        return string2Split.Split(':');
    }
}
