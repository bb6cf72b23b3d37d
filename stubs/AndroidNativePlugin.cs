// Stand-in for the Android Native plugin and its Google Play services part (SA.Common.Pattern and
// the global GooglePlay*, GP_*, Android*, UM_* types): plain, not the vendor's code.
// Sharing, mail, the rating page, Instagram and the gallery only log what they were given.
// Google Play: Connect succeeds at once; the friends list is empty; a match is a room that holds
// the local player alone, so data sent to the room reaches nobody (logged).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    // The plugin's managers derive from this. Instance makes the one T when there is none (or it
    // was destroyed): a component on a new GameObject kept across scene loads.
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject holder = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<T>();
                }
                return instance;
            }
        }
    }
}

// ---- Google Play: connection ----

public enum GPConnectionState
{
    STATE_DISCONNECTED,
    STATE_CONNECTED
}

public enum GP_GamesStatusCodes
{
    STATUS_OK
}

public class GooglePlayConnectionResult
{
    public GooglePlayConnectionResult(bool isSuccess, GP_GamesStatusCodes code)
    {
        IsSuccess = isSuccess;
        this.code = code;
    }

    public bool IsSuccess { get; private set; }
    public GP_GamesStatusCodes code { get; private set; }
}

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
    public static event Action ActionPlayerConnected;
    public static event Action ActionPlayerDisconnected;
    public static event Action<GPConnectionState> ActionConnectionStateChanged;
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    // Kept on the instance, so a host reset (which destroys it) starts disconnected again.
    private GPConnectionState state = GPConnectionState.STATE_DISCONNECTED;

    public static GPConnectionState State
    {
        get { return Instance.state; }
    }

    // Succeeds at once. When already connected only the result is reported again.
    public void Connect()
    {
        Debug.Log("GooglePlayConnection: connect");
        bool wasConnected = state == GPConnectionState.STATE_CONNECTED;
        if (!wasConnected)
        {
            state = GPConnectionState.STATE_CONNECTED;
            if (ActionConnectionStateChanged != null)
            {
                ActionConnectionStateChanged(state);
            }
        }
        if (ActionConnectionResultReceived != null)
        {
            ActionConnectionResultReceived(new GooglePlayConnectionResult(true, GP_GamesStatusCodes.STATUS_OK));
        }
        if (!wasConnected && ActionPlayerConnected != null)
        {
            ActionPlayerConnected();
        }
    }

    public void Disconnect()
    {
        Debug.Log("GooglePlayConnection: disconnect");
        if (state == GPConnectionState.STATE_DISCONNECTED)
        {
            return;
        }
        state = GPConnectionState.STATE_DISCONNECTED;
        if (ActionConnectionStateChanged != null)
        {
            ActionConnectionStateChanged(state);
        }
        if (ActionPlayerDisconnected != null)
        {
            ActionPlayerDisconnected();
        }
    }
}

public class GooglePlusAPI : SA.Common.Pattern.Singleton<GooglePlusAPI>
{
    public void ClearDefaultAccount()
    {
        Debug.Log("GooglePlusAPI: default account cleared");
    }
}

// ---- Google Play: players ----

public class GooglePlayResult
{
    public GooglePlayResult(GP_GamesStatusCodes response)
    {
        Response = response;
    }

    public GP_GamesStatusCodes Response { get; private set; }
}

public class GooglePlayerTemplate
{
    public GooglePlayerTemplate(string playerId, string name)
    {
        this.playerId = playerId;
        this.name = name;
    }

    public string playerId { get; private set; }
    public string name { get; private set; }
    // No avatars are loaded here.
    public bool hasIconImage { get { return false; } }
    public bool hasHiResImage { get { return false; } }
    public Texture2D icon { get { return null; } }
    public Texture2D image { get { return null; } }
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
    public static event Action<GooglePlayResult> ActionFriendsListLoaded;

    private readonly List<string> friends = new List<string>();

    // Player ids; always empty here.
    public List<string> friendsList
    {
        get { return friends; }
    }

    // Null for a player not known; no player records are loaded here.
    public GooglePlayerTemplate GetPlayerById(string playerId)
    {
        return null;
    }

    public void LoadFriends()
    {
        Debug.Log("GooglePlayManager: friends loaded (" + friends.Count + ")");
        if (ActionFriendsListLoaded != null)
        {
            ActionFriendsListLoaded(new GooglePlayResult(GP_GamesStatusCodes.STATUS_OK));
        }
    }
}

// ---- Google Play: real-time multiplayer ----

public enum GP_RTM_PackageType
{
    RELIABLE
}

public class AndroidActivityResult
{
}

public class GP_RTM_Result
{
}

public class GP_RTM_ReliableMessageSentResult
{
}

public class GP_RTM_ReliableMessageDeliveredResult
{
}

public class GP_Participant
{
    public GP_Participant(string playerId)
    {
        this.playerId = playerId;
    }

    public string playerId { get; private set; }
}

public class GP_RTM_Network_Package
{
    public GP_RTM_Network_Package(string participantId, byte[] buffer)
    {
        this.participantId = participantId;
        this.buffer = buffer;
    }

    public string participantId { get; private set; }
    public byte[] buffer { get; private set; }
}

// A room's participants by participant id.
public class GP_RTM_Room
{
    internal readonly Dictionary<string, GP_Participant> participants = new Dictionary<string, GP_Participant>();

    public GP_Participant GetParticipantById(string participantId)
    {
        GP_Participant participant;
        participants.TryGetValue(participantId, out participant);
        return participant;
    }
}

public class GooglePlayRTM : SA.Common.Pattern.Singleton<GooglePlayRTM>
{
    private const string LocalParticipantId = "p_local";
    private const string LocalPlayerId = "local_player";

    public static event Action<GP_RTM_ReliableMessageSentResult> ActionReliableMessageSent;
    public static event Action<GP_RTM_ReliableMessageDeliveredResult> ActionReliableMessageDelivered;
    public static event Action<AndroidActivityResult> ActionInvitationBoxUIClosed;
    public static event Action<AndroidActivityResult> ActionWatingRoomIntentClosed;
    public static event Action ActionRoomAutomatching;
    public static event Action ActionRoomConnecting;
    public static event Action<GP_GamesStatusCodes> ActionJoinedRoom;
    public static event Action<GP_GamesStatusCodes> ActionRoomConnected;
    public static event Action<GP_GamesStatusCodes> ActionRoomCreated;
    public static event Action<GP_RTM_Result> ActionLeftRoom;
    public static event Action<GP_RTM_Network_Package> ActionDataRecieved;

    // An empty room while not in a match.
    private GP_RTM_Room room = new GP_RTM_Room();

    public GP_RTM_Room currentRoom
    {
        get { return room; }
    }

    // No one else is ever matched: the room holds the local player alone and is ready at once.
    public void FindMatch(int minPlayers, int maxPlayers)
    {
        Debug.Log("GooglePlayRTM: find match (" + minPlayers + "-" + maxPlayers + " players): the local player alone");
        room = new GP_RTM_Room();
        room.participants[LocalParticipantId] = new GP_Participant(LocalPlayerId);
        if (ActionRoomCreated != null)
        {
            ActionRoomCreated(GP_GamesStatusCodes.STATUS_OK);
        }
        if (ActionJoinedRoom != null)
        {
            ActionJoinedRoom(GP_GamesStatusCodes.STATUS_OK);
        }
        if (ActionRoomConnected != null)
        {
            ActionRoomConnected(GP_GamesStatusCodes.STATUS_OK);
        }
    }

    // The waiting room closes at once.
    public void ShowWaitingRoomIntent()
    {
        Debug.Log("GooglePlayRTM: waiting room shown and closed");
        if (ActionWatingRoomIntentClosed != null)
        {
            ActionWatingRoomIntentClosed(new AndroidActivityResult());
        }
    }

    public void SendDataToAll(byte[] data, GP_RTM_PackageType packageType)
    {
        List<string> others = new List<string>();
        foreach (string participantId in room.participants.Keys)
        {
            if (participantId != LocalParticipantId)
            {
                others.Add(participantId);
            }
        }
        Deliver(data, packageType, others);
    }

    public void SendDataToPlayers(byte[] data, GP_RTM_PackageType packageType, params string[] participantIds)
    {
        List<string> targets = new List<string>();
        foreach (string participantId in participantIds)
        {
            if (participantId != null && participantId != LocalParticipantId && room.participants.ContainsKey(participantId))
            {
                targets.Add(participantId);
            }
        }
        Deliver(data, packageType, targets);
    }

    public void LeaveRoom()
    {
        Debug.Log("GooglePlayRTM: left the room");
        room = new GP_RTM_Room();
        if (ActionLeftRoom != null)
        {
            ActionLeftRoom(new GP_RTM_Result());
        }
    }

    // Other participants would be on other devices; a room here never has any, so this only logs.
    private static void Deliver(byte[] data, GP_RTM_PackageType packageType, List<string> recipients)
    {
        Debug.Log("GooglePlayRTM: " + packageType + " data of " + data.Length + " bytes to " + recipients.Count + " participants");
    }
}

// ---- Status bar, sharing, mail, rating, Instagram, gallery ----

public static class SA_StatusBar
{
    private static string statusText = string.Empty;

    public static string text
    {
        get { return statusText; }
        set
        {
            statusText = value;
            Debug.Log("StatusBar: " + value);
        }
    }
}

internal static class PluginLog
{
    // "none" or the image's size.
    public static string Image(Texture2D texture)
    {
        return texture == null ? "none" : texture.width + "x" + texture.height;
    }
}

public static class AndroidSocialGate
{
    public static void StartShareIntent(string caption, string message, string packageNamePattern)
    {
        Debug.Log("AndroidSocialGate: share caption=\"" + caption + "\" text=\"" + message + "\" image=none package=\"" + packageNamePattern + "\"");
    }

    public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern)
    {
        Debug.Log("AndroidSocialGate: share caption=\"" + caption + "\" text=\"" + message + "\" image=" + PluginLog.Image(texture) + " package=\"" + packageNamePattern + "\"");
    }
}

public class AndroidInstagramManager : SA.Common.Pattern.Singleton<AndroidInstagramManager>
{
    public void Share(Texture2D texture, string message)
    {
        Debug.Log("AndroidInstagramManager: share text=\"" + message + "\" image=" + PluginLog.Image(texture));
    }
}

public static class AndroidNativeUtility
{
    public static void OpenAppRatingPage(string url)
    {
        Debug.Log("AndroidNativeUtility: rating page " + url);
    }
}

public static class UM_ShareUtility
{
    public static void SendMail(string subject, string body, string recipients, Texture2D texture)
    {
        Debug.Log("UM_ShareUtility: mail subject=\"" + subject + "\" body=\"" + body + "\" to=\"" + recipients + "\" image=" + PluginLog.Image(texture));
    }
}

public class UM_Camera : SA.Common.Pattern.Singleton<UM_Camera>
{
    public void SaveImageToGalalry(Texture2D texture)
    {
        Debug.Log("UM_Camera: image saved to gallery image=" + PluginLog.Image(texture));
    }
}
