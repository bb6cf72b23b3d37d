/*
 * Keeps one manager alive across scenes and drives an online game through three stages. When
 * GameSparks reports it is available, the manager signs the device in under the player's name and
 * stores the returned user id. It then sends or cancels matchmaking requests for N-player matches.
 * When a match is found, it rebuilds gameDetails from the participants, replaces any earlier
 * real-time session with a new GameSparksRTUnity component, and sends the session's callbacks to
 * the controller on the current scene's GameController-tagged object. CancelMatchmakingRequest
 * reuses the short code and group stored by the last FindPlayers call, so it must come after one.
 */
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Core;
using GameSparks.RT;
using NuclearReaction;
using UnityEngine;

/// <summary>
/// Single instance kept across scene loads. Signs the device in to GameSparks, asks for matches and
/// runs the real-time session of an online game.
/// </summary>
public class GameSparksManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and never cleared, so Instance() returns that object, or logs an
    /// error and returns null if no Awake has run yet.
    /// </summary>
    private static GameSparksManager instance = null;

    public GameDetails gameDetails;
    public PlayerDetails playerDetails;
    public ColorDetails colorDetails;

    private GameSparksRTUnity gameSparksRTUnity;
    private string userID;
    private string matchShortCode;
    private string matchGroup;
    private float searchStartTime;

    public static GameSparksManager Instance()
    {
        if (instance != null)
            return instance;

        Debug.LogError("GSM| GameSparksManager Not Initialized...");
        return null;
    }

    void Awake()
    {
        // A copy that arrives with a later scene load destroys itself, so the first manager and
        // its session and callbacks stay in charge.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void Start()
    {
        GS.GameSparksAvailable += GameSparksAvailable;
        // Listener is assigned rather than added to, so this replaces any other MatchFoundMessage
        // handler.
        MatchFoundMessage.Listener = MatchFound;
    }

    void OnDestroy()
    {
        GS.GameSparksAvailable -= GameSparksAvailable;
    }

    private void GameSparksAvailable(bool available)
    {
        if (!available)
            return;

        // This runs every time availability turns true, so after a reconnect the device signs in
        // again. userID is set only on success, and MatchFound uses it to recognise our own
        // participant.
        new DeviceAuthenticationRequest().SetDisplayName(playerDetails.PlayerName).Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.Log("GSM| Device Authentication Failed: " + response.Errors.JSON);
                return;
            }

            userID = response.UserId;
            Debug.Log("GSM| Device Authenticated: " + userID);
            NRMenuManager menuManager = FindController<NRMenuManager>();
            if (menuManager != null)
                menuManager.CallDeviceAuthenticated();
        });
    }

    /// <summary>
    /// Asks for a match of playerCount players. A null roomCode matches random players; players who
    /// give the same code are matched only with each other.
    /// </summary>
    public void FindPlayers(int playerCount, string roomCode)
    {
        // For example, playerCount 4 gives the short code "4PlayerMatch". The code and group are
        // kept so a later cancel names the same request, and searchStartTime feeds the search time
        // reported in MatchFound.
        matchShortCode = playerCount + "PlayerMatch";
        matchGroup = roomCode;
        searchStartTime = Time.time;

        GSRequestData participantData = new GSRequestData();
        // MatchFound reads these three keys back with GetInt(...).Value, so a participant that
        // lacks one of them makes that read throw.
        participantData.AddNumber("Avatar", playerDetails.AvatarNumber);
        participantData.AddNumber("Country", playerDetails.PlayerCountryIndex);
        participantData.AddNumber("Atom", playerDetails.SelectedAtom);

        MatchmakingRequest request = new MatchmakingRequest().SetMatchShortCode(matchShortCode).SetSkill(0).SetParticipantData(participantData);
        if (roomCode != null)
            request.SetMatchGroup(roomCode);
        request.Send((response) =>
        {
            if (response.HasErrors)
                Debug.Log("GSM| Matchmaking Request Failed: " + response.Errors.JSON);
        });
    }

    public void CancelMatchmakingRequest()
    {
        MatchmakingRequest request = new MatchmakingRequest().SetMatchShortCode(matchShortCode).SetAction("cancel");
        if (matchGroup != null)
            request.SetMatchGroup(matchGroup);
        request.Send((response) =>
        {
            if (response.HasErrors)
                Debug.Log("GSM| Matchmaking Cancel Failed: " + response.Errors.JSON);
        });
    }

    /// <summary>
    /// Player ids and turn numbers are the peer ids 1..N, so the first peer moves first. Our own
    /// colour is the chosen one and the others take the colours left.
    /// </summary>
    private void MatchFound(MatchFoundMessage message)
    {
        gameDetails.ClearGameDetails();
        foreach (MatchFoundMessage._Participant participant in message.Participants)
        {
            // PeerId.Value throws if the message gives this participant no peer id.
            int peerID = participant.PeerId.Value;
            int color;
            // If authentication never succeeded, no participant matches, and myID and myTurnNumber
            // keep whatever ClearGameDetails left.
            if (participant.Id == userID)
            {
                gameDetails.myID = peerID;
                gameDetails.myTurnNumber = peerID;
                color = playerDetails.PlayerColor;
            }
            else
            {
                color = (int)colorDetails.GetRandomColor();
            }

            GSData data = participant.ParticipantData;
            // peerID is passed both as the player id and, last, as the turn number.
            gameDetails.AddPlayer(peerID, participant.DisplayName, color, data.GetInt("Atom").Value, data.GetInt("Avatar").Value, data.GetInt("Country").Value, peerID);
        }

        // The search time is cut to whole seconds, so 12.7 s is reported as 12.
        AnalyticsManager.Instance().SearchFound((int)(Time.time - searchStartTime), gameDetails.gameType, gameDetails.totalPlayerCount);
        OnlineMultiplayerManager onlineMultiplayerManager = FindController<OnlineMultiplayerManager>();
        if (onlineMultiplayerManager != null)
        {
            // The search is over: its countdown must not leave the lobby now.
            onlineMultiplayerManager.LeaveCurrentRoom();
            onlineMultiplayerManager.ShowOpponents();
        }

        // The old session is disconnected and its component destroyed before the new one is added.
        // Configure hands over the message and callbacks before Connect starts the session.
        LeaveMatch();
        gameSparksRTUnity = gameObject.AddComponent<GameSparksRTUnity>();
        gameSparksRTUnity.Configure(message, PlayerConnected, PlayerDisconnected, RTReady, PacketReceived);
        gameSparksRTUnity.Connect();
    }

    public GameSparksRTUnity GetRTSession()
    {
        return gameSparksRTUnity;
    }

    public void LeaveMatch()
    {
        // Does nothing when there is no session. Otherwise it clears the field, so GetRTSession
        // then returns null.
        if (gameSparksRTUnity != null)
        {
            gameSparksRTUnity.Disconnect();
            Destroy(gameSparksRTUnity);
            gameSparksRTUnity = null;
        }
    }

    private void RTReady(bool isReady)
    {
        if (isReady)
        {
            OnlineMultiplayerManager onlineMultiplayerManager = FindController<OnlineMultiplayerManager>();
            if (onlineMultiplayerManager != null)
                onlineMultiplayerManager.StartCoroutine("StartDelay");
        }
        else
        {
            // A session that reports not ready is treated as lost, and the game controller is told
            // a player disconnected.
            NRGameController gameController = FindController<NRGameController>();
            if (gameController != null)
                gameController.PlayerDisconnected();
        }
    }

    private void PlayerConnected(int peerID)
    {
        SetPlayerActive(peerID, true);
    }

    private void PlayerDisconnected(int peerID)
    {
        SetPlayerActive(peerID, false);
    }

    private void SetPlayerActive(int peerID, bool isActive)
    {
        int index = gameDetails.FindPlayerWithID(peerID);
        // Connection changes for peer ids that are not in gameDetails are ignored.
        if (index != -1)
            gameDetails.playerDetails[index].IsActive = isActive;
    }

    private void PacketReceived(RTPacket packet)
    {
        NRGameController gameController = FindController<NRGameController>();
        // Packets that arrive while no game controller is in the scene are dropped, as are opcodes
        // not listed below.
        if (gameController == null)
            return;

        switch ((gameplayConstants)packet.OpCode)
        {
            case gameplayConstants.GameConnected:
                gameController.PlayerConnectedToGameRoom(packet.Sender);
                break;
            case gameplayConstants.AllPlayerConnectedInGame:
                gameController.AllPlayersConnected();
                break;
            case gameplayConstants.PlayerTurn:
                gameController.PlayerTurnRecieved(packet);
                break;
            case gameplayConstants.SendMessage:
                gameController.MessageRecieved(packet);
                break;
            case gameplayConstants.SendEmoji:
                gameController.EmojiRecieved(packet);
                break;
        }
    }

    /// <summary>
    /// The loaded scene's controller object carries the GameController tag.
    /// </summary>
    private T FindController<T>() where T : Component
    {
        // GetComponent gives null when the tagged object lacks T, so every caller checks the
        // result for null.
        GameObject controller = GameObject.FindWithTag("GameController");
        if (controller == null)
            return null;
        return controller.GetComponent<T>();
    }
}
