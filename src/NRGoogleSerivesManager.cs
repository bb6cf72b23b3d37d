/*
 * Connects to Google Play services, runs real-time multiplayer rooms and reports each step as text
 * in googlePlayConnectedText. Awake subscribes handlers to the static connection and room events.
 * OnDestroy removes those handlers, plus the ones that GooglePlayConnect and room creation attach
 * later, because a static event would otherwise keep calling into a destroyed object. The public
 * methods start connecting, disconnecting, friend loading, automatching and sending, and their
 * results come back through the event handlers rather than as return values. Outgoing data is
 * UTF-8 text sent to every room participant, and incoming packets are decoded the same way and
 * shown with the sender's name appended.
 */
using GameSparks.Core;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NRGoogleSerivesManager : MonoBehaviour {

    /// <summary>
    /// Single status label that every handler overwrites, so it shows only the latest event; it
    /// must be assigned before any event arrives.
    /// </summary>
    public TextMeshProUGUI googlePlayConnectedText;

    /// <summary>
    /// Subscribing in Awake rather than OnEnable keeps the handlers attached while the object is
    /// disabled; they come off only when it is destroyed.
    /// </summary>
    private void Awake() {
        //Connection Events
        GooglePlayConnection.ActionPlayerConnected += GooglePlayConnected;
        GooglePlayConnection.ActionPlayerDisconnected += GooglePlayDisconnected;
        GooglePlayConnection.ActionConnectionStateChanged += GooglePlayStatsChanged;

        //RTM Events
        GooglePlayRTM.ActionRoomAutomatching += GooglePlayRTM_ActionRoomAutomatching;
        GooglePlayRTM.ActionRoomConnecting += GooglePlayRTM_ActionRoomConnecting;
        GooglePlayRTM.ActionJoinedRoom += GooglePlayRTM_ActionJoinedRoom;
        GooglePlayRTM.ActionLeftRoom += GooglePlayRTM_ActionLeftRoom;
        GooglePlayRTM.ActionRoomConnected += GooglePlayRTM_ActionRoomConnected;
        GooglePlayRTM.ActionRoomCreated += GooglePlayRTM_ActionRoomCreated;
        //Networkin
        GooglePlayRTM.ActionDataRecieved += OnGCDataReceived;
    }

    /// <summary>
    /// Also removes handlers attached elsewhere; removing a delegate that was never added leaves
    /// the event unchanged, so this works whether or not GooglePlayConnect or room creation ever
    /// ran.
    /// </summary>
    private void OnDestroy() {
        //Connection Events
        GooglePlayConnection.ActionPlayerConnected -= GooglePlayConnected;
        GooglePlayConnection.ActionPlayerDisconnected -= GooglePlayDisconnected;
        GooglePlayConnection.ActionConnectionStateChanged -= GooglePlayStatsChanged;

        //RTM Events
        GooglePlayRTM.ActionRoomAutomatching -= GooglePlayRTM_ActionRoomAutomatching;
        GooglePlayRTM.ActionRoomConnecting -= GooglePlayRTM_ActionRoomConnecting;
        GooglePlayRTM.ActionJoinedRoom -= GooglePlayRTM_ActionJoinedRoom;
        GooglePlayRTM.ActionLeftRoom -= GooglePlayRTM_ActionLeftRoom;
        GooglePlayRTM.ActionRoomConnected -= GooglePlayRTM_ActionRoomConnected;
        GooglePlayRTM.ActionRoomCreated -= GooglePlayRTM_ActionRoomCreated;
        //Networkin
        GooglePlayRTM.ActionDataRecieved -= OnGCDataReceived;
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        GooglePlayRTM.ActionInvitationBoxUIClosed -= GooglePlayRTM_ActionInvitationBoxUIClosed;
        GooglePlayRTM.ActionWatingRoomIntentClosed -= GooglePlayRTM_ActionWatingRoomIntentClosed;
    }

    /// <summary>
    /// This handler is attached by GooglePlayConnect, at most once, and detached in OnDestroy.
    /// </summary>
    void ActionConnectionResultReceived(GooglePlayConnectionResult result) {
        if (result.IsSuccess) {
            googlePlayConnectedText.text = "Google Services Connected!";
        }
        else {
            // The result's code is appended so a failure shows which status the service returned.
            googlePlayConnectedText.text = "Google Services Connection failed with code: " + result.code;
        }
    }

    /// <summary>
    /// These overwrite whatever ActionConnectionResultReceived wrote, so the label reflects
    /// whichever connection event fired last.
    /// </summary>
    void GooglePlayConnected() {
        googlePlayConnectedText.text = "Google Connected!";
    }

    void GooglePlayDisconnected() {
        googlePlayConnectedText.text = "Google Disconnected!";
    }

    /// <summary>
    /// State changes are received here but change nothing on screen.
    /// </summary>
    void GooglePlayStatsChanged(GPConnectionState newConnectionState) {

    }

    public void GooglePlayConnect() {
        // The subscription is made before Connect so a result raised during the call is not
        // missed. Removing it first keeps repeated connects from attaching it twice.
        GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
        GooglePlayConnection.Instance.Connect();
    }

    public void GooglePlayDisconnect() {
        GooglePlayConnection.Instance.Disconnect();
        GooglePlusAPI.Instance.ClearDefaultAccount();
    }

    /// <summary>
    /// The handler is attached per request and removes itself when it runs, so the subscription
    /// lasts for one friends-list result instead of piling up across calls.
    /// </summary>
    public void LoadFriendsList() {
        GooglePlayManager.ActionFriendsListLoaded += OnFriendListLoaded;
        GooglePlayManager.Instance.LoadFriends();
    }

    /// <summary>
    /// Reads the friend IDs from the manager's friendsList rather than from result, then resolves
    /// each ID to a player record; IDs with no record are skipped silently and the rest only
    /// produce log lines.
    /// </summary>
    private void OnFriendListLoaded(GooglePlayResult result) {
        GooglePlayManager.ActionFriendsListLoaded -= OnFriendListLoaded;

        SA_StatusBar.text = "Load Friends Result:  " + result.Response;

        foreach (string playerId in GooglePlayManager.Instance.friendsList) {
            GooglePlayerTemplate player = GooglePlayManager.Instance.GetPlayerById(playerId);
            if (player != null) {
                Debug.Log("playerId: " + player.playerId);
                Debug.Log("playerName: " + player.name);

                // Each flag is checked together with a null test, so a player whose image is
                // flagged but not yet fetched logs No.
                if (player.hasIconImage && player.icon != null) {
                    Debug.Log("hasIconImage: Yes");
                }
                else {
                    Debug.Log("hasIconImage: No");
                }

                if (player.hasHiResImage && player.image != null) {
                    Debug.Log("hasImage: Yes");
                }
                else {
                    Debug.Log("hasImage: No");
                }

                if (player.hasIconImage && player.icon != null) {
                    Debug.Log("Player Avatar Loaded");
                }
                else {
                    Debug.Log("Player Avatar Not yet Loaded");
                }
            }
        }
    }

    /// <summary>
    /// minPlayers is fixed at 1 and maxPlayers comes from the caller; for example, a button passing
    /// 3 asks FindMatch for 1 to 3. When not connected, the click does nothing and gives no
    /// feedback.
    /// </summary>
    public void AutoMatchCliked(int maxPlayers) {
        int minPlayers = 1;
        if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
            GooglePlayRTM.Instance.FindMatch(minPlayers, maxPlayers);
        }
    }

    /// <summary>
    /// The waiting-room handlers are attached on room creation, once across rooms, and detached in
    /// OnDestroy.
    /// </summary>
    private void GooglePlayRTM_ActionRoomCreated(GP_GamesStatusCodes obj) {
        GooglePlayRTM.ActionInvitationBoxUIClosed -= GooglePlayRTM_ActionInvitationBoxUIClosed;
        GooglePlayRTM.ActionWatingRoomIntentClosed -= GooglePlayRTM_ActionWatingRoomIntentClosed;
        GooglePlayRTM.ActionInvitationBoxUIClosed += GooglePlayRTM_ActionInvitationBoxUIClosed;
        GooglePlayRTM.ActionWatingRoomIntentClosed += GooglePlayRTM_ActionWatingRoomIntentClosed;
        // Opens the waiting-room screen as soon as the room exists; its closing is reported
        // through GooglePlayRTM_ActionWatingRoomIntentClosed.
        GooglePlayRTM.Instance.ShowWaitingRoomIntent();
    }

    private void GooglePlayRTM_ActionWatingRoomIntentClosed(AndroidActivityResult obj) {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionWatingRoomIntentClosed";

    }

    private void GooglePlayRTM_ActionInvitationBoxUIClosed(AndroidActivityResult obj) {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionInvitationBoxUIClosed";
    }

    /// <summary>
    /// These room handlers write only their own event name into the label, which leaves an
    /// on-screen trace of the room lifecycle.
    /// </summary>
    private void GooglePlayRTM_ActionRoomConnected(GP_GamesStatusCodes obj) {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionRoomConnected";
    }

    private void GooglePlayRTM_ActionLeftRoom(GP_RTM_Result obj) {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionLeftRoom";
    }

    private void GooglePlayRTM_ActionJoinedRoom(GP_GamesStatusCodes obj) {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionJoinedRoom";
    }

    private void GooglePlayRTM_ActionRoomConnecting() {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionRoomConnecting";
    }

    private void GooglePlayRTM_ActionRoomAutomatching() {
        googlePlayConnectedText.text = "GooglePlayRTM_ActionRoomAutomatching";
    }

    /// <summary>
    /// Sends the fixed text with RELIABLE delivery to every participant. The receiver's
    /// OnGCDataReceived appends the sender's name, so a sender named Player1 appears as "Hello
    /// recieved from Player1".
    /// </summary>
    public void SendData() {
        string message = "Hello recieved from ";
        byte[] converted_message = new UTF8Encoding().GetBytes(message);
        GooglePlayRTM.Instance.SendDataToAll(converted_message, GP_RTM_PackageType.RELIABLE);
    }

    // Convert the converted_message into a string
    // Find the  sender of the message
    // if sender exists return the name of the sender
    // Assign the text of googlePlayConnected to the message received and the senders name
    private void OnGCDataReceived(GP_RTM_Network_Package package) {
        // Decoding must stay UTF-8 to match the encoding SendData uses.
        UTF8Encoding encoding = new UTF8Encoding();
        string message = encoding.GetString(package.buffer);
        // who starts as the raw participant ID and is replaced only when both the room participant
        // and its player record resolve, so an unknown sender still shows their ID.
        string who = package.participantId;
        GP_Participant participant = GooglePlayRTM.Instance.currentRoom.GetParticipantById(package.participantId);
        if (participant != null) {
            GooglePlayerTemplate player = GooglePlayManager.Instance.GetPlayerById(participant.playerId);
            if (player != null) {
                who = player.name;
            }
        }
        // No separator is added here; the trailing space in SendData's text is what separates the
        // message from the name.
        googlePlayConnectedText.text = message + who;
    }
}
