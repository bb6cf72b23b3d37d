/*
 * Asset holding the current match: a list of player entries, the internal id, host and turn
 * fields, the mode of play, and grid and panel colours for four colour codes (0 red, 1 blue, 2
 * green, 3 yellow). Players are added, removed and found by linear scans over playerDetails, and
 * the colour getters turn an entry's code into one of the configured colours. The internal fields
 * are neither public nor marked SerializeField, so Unity keeps them only in memory and never saves
 * them into the asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable,CreateAssetMenu(fileName = "GameDetails", menuName = "Nuclear Reaction/GameDetails")]
public class GameDetails : ScriptableObject
{
    public enum GameType
    {
        Computer = 0,
        LocalMultiplayer = 1,
        Online = 2,
        PlayWithFriends = 3
    }
    public bool debuggable;
    [SerializeField]
    public List<GamePlayerDetials> playerDetails;
    internal int totalPlayerCount;
    /// <summary>
    /// -1 marks these as unset. ClearGameDetails restores -1 to hostPlayerID and myID, but it
    /// leaves totalPlayerCount, myTurnNumber and gameType as they are.
    /// </summary>
    internal int hostPlayerID = -1;
    internal bool isHost;
    internal int myID = -1;
    internal int myTurnNumber = -1;
    public GameType gameType;

    public Color gridRedColor;
    public Color gridBlueColor;
    public Color gridGreenColor;
    public Color gridYellowColor;

    public Color panelRedColor;
    public Color panelBlueColor;
    public Color panelGreenColor;
    public Color panelYellowColor;

    /// <summary>
    /// Returns the list index of the first entry whose playerId matches, not the id itself. When no
    /// entry matches, it logs an error and returns -1, so callers must check the result before
    /// indexing.
    /// </summary>
    internal int FindPlayerWithID(int playerID)
    {
        for (int i = 0; i < playerDetails.Count; i++)
        {
            if (playerID == playerDetails[i].playerId)
            {
                return i;
            }
        }
        Debug.LogError("Player Not Found");
        return -1;
    }

    /// <summary>
    /// Uses the same scan but compares turnNumber. Entries made with the short AddPlayer overload
    /// all have turn number 0, so a lookup of 0 finds the first of them.
    /// </summary>
    internal int FindPlayerWithTurnID(int turnID)
    {
        for (int i = 0; i < playerDetails.Count; i++)
        {
            if (turnID == playerDetails[i].turnNumber)
            {
                return i;
            }
        }
        Debug.LogError("Player Turn Not Found");
        return -1;
    }
    /// <summary>
    /// Neither overload checks for an existing id, so adding an id twice leaves two entries, and
    /// the lookups only ever find the first.
    /// </summary>
    internal void AddPlayer(int playerId, string playerName, int playerColor, int atomID)
    {
        playerDetails.Add(new GamePlayerDetials(playerId, playerName, playerColor, atomID));
        if (debuggable)
        {
            Debug.Log("Player Added:\n Player ID: " + playerId + "\n Player Name: " + playerName + "\n Player Color: " + playerColor + "\n Player AtomID: " + atomID);
        }
    }
    internal void AddPlayer(int playerId, string playerName, int playerColor, int atomID,int avatarID,int countryCode,int turnNumber)
    {
        playerDetails.Add(new GamePlayerDetials(playerId, playerName, playerColor, atomID, avatarID, countryCode, turnNumber));
        if (debuggable)
        {
            Debug.Log("Player Added:\n Player ID: " + playerId + "\n Player Name: " + playerName + "\n Player Color: " + playerColor + "\n Player AtomID: " + atomID + "\n Player AvatarID: " + avatarID + "\n Player Country Code: " + countryCode+ "\n Player Turn Number: " + turnNumber);
        }
    }
    internal bool RemovePlayer(int playerId)
    {
        for (int i = 0; i < playerDetails.Count; i++)
        {
            if (playerDetails[i].playerId == playerId)
            {
                playerDetails.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
    internal void ClearGameDetails()
    {
        playerDetails.Clear();
        hostPlayerID = -1;
        isHost = false;
        myID = -1;
    }
    internal bool CheckPlayerExits(int currentPlayerID)
    {
        for (int i = 0; i < playerDetails.Count; i++)
        {
            if (playerDetails[i].playerId == currentPlayerID)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Values outside 0 to 3 leave gameType unchanged.
    /// </summary>
    public void ChangeGameType(int newGameType)
    {
        switch (newGameType)
        {
            case 0:
                gameType = GameType.Computer;
                    break;
            case 1:
                gameType = GameType.LocalMultiplayer;
                break;
            case 2:
                gameType = GameType.Online;
                break;
            case 3:
                gameType = GameType.PlayWithFriends;
                break;
        }
    }

    /// <summary>
    /// Treats currentPlayer as a 1-based list position, not a player id: currentPlayer 2 reads
    /// playerDetails[1]. A colour code outside 0 to 3 logs an error and yields white.
    /// </summary>
    internal Color GetPanelColor(int currentPlayer)
    {
        switch (playerDetails[currentPlayer-1].playerColor)
        {
            case 0:
                return panelRedColor;
            case 1:
                return panelBlueColor;
            case 2:
                return panelGreenColor;
            case 3:
                return panelYellowColor;
            default:
                Debug.LogError("Default Color Returned");
                return Color.white;
        }
    }

    internal Color GetGridColor(int currentPlayer)
    {
        int tempPosition;
        // Every mode finds the player the same way, by id through FindPlayerWithID. The default
        // arm only runs for a gameType value outside the declared enum.
        switch (gameType)
        {
            case GameType.Computer:
                tempPosition = FindPlayerWithID(currentPlayer);
                break;
            case GameType.LocalMultiplayer:
                tempPosition = FindPlayerWithID(currentPlayer);
                break;
            case GameType.Online:
                tempPosition = FindPlayerWithID(currentPlayer);
                break;
            case GameType.PlayWithFriends:
                tempPosition = FindPlayerWithID(currentPlayer);
                break;
            default:
                tempPosition = -1;
                break;
        }
        // The index from the lookup is used directly, so the id must be in the list; a -1 result
        // cannot index it.
        switch (playerDetails[tempPosition].playerColor)
        {
            case 0:
                return gridRedColor;
            case 1:
                return gridBlueColor;
            case 2:
                return gridGreenColor;
            case 3:
                return gridYellowColor;
            default:
                Debug.LogError("Default Color Returned");
                return Color.white;
        }
    }
}
