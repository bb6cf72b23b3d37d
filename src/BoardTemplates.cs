/*
 * Stores board presets as an asset. Each boardInfo entry lists the players, the starting cell
 * contents, a sequence of cell coordinates and shared game settings. Its helper methods find
 * players by id or turn number, add and remove them, and turn a player's colour code into a panel
 * or grid colour from gameDetails. Lookups scan the list in order and use the first match.
 */
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;
using UnityEngine.Serialization;
using NuclearReaction;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

[CreateAssetMenu(fileName = "BoardTemplates", menuName = "Nuclear Reaction/BoardTemplates")]
public class BoardTemplates : ScriptableObject
{
	/// <summary>
	/// One cell's starting state at row and columb, with its value and player number.
	/// </summary>
	[System.Serializable]
	public struct cellInfo
	{
		public int row;
		public int columb;
		public int value;
		public int player;
	}

	[System.Serializable]
	public struct cellMoveInfo
	{
        public int row;
        public int columb;
	}

    /// <summary>
    /// playerDetails is a List, so AddPlayer, RemovePlayer and ClearGameDetails change the same
    /// list even when they are called on a copy of this struct.
    /// </summary>
    [System.Serializable]
    public struct boardInfo
    {
        public List<GamePlayerDetials> playerDetails;

		public cellInfo[] InitialCellConfiguration;

		public cellMoveInfo[] MoveConfiguration;

		public GameDetails gameDetails;

        /// <summary>
        /// Returns the list position, not the id. For example, with ids 7 and 9 stored in that
        /// order, FindPlayerWithID(9) returns 1, and an unknown id logs an error and returns -1.
        /// </summary>
        internal int FindPlayerWithID(int playerID)
        {
            for(int i=0; i<playerDetails.Count; i++)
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
        /// Uses the same scan as FindPlayerWithID but compares turnNumber, so it maps a turn to a
        /// list position or to -1.
        /// </summary>
        internal int FindPlayerWithTurnID(int turnID)
        {
            for(int i=0; i<playerDetails.Count; i++)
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
        /// Appends without checking for a duplicate id, so the id lookups would only ever reach the
        /// earlier entry.
        /// </summary>
        internal void AddPlayer(int playerId, string playerName, int playerColor, int atomID)
        {
            playerDetails.Add(new GamePlayerDetials(playerId,playerName,playerColor,atomID));
        }

        internal void AddPlayer(int playerId, string playerName, int playerColor, int atomID, int avatarID, int countryCode, int turnNumber)
        {
            playerDetails.Add(new GamePlayerDetials(playerId, playerName, playerColor, atomID, avatarID, countryCode,turnNumber));
        }

        /// <summary>
        /// Removes only the first player with this id and returns whether one was found.
        /// </summary>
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
        /// Treats currentPlayer as a 1-based list position, not an id, so GetPanelColor(2) reads
        /// playerDetails[1]. Codes 0 to 3 pick red, blue, green or yellow, and any other code logs
        /// an error and gives white.
        /// </summary>
        internal Color GetPanelColor(int currentPlayer)
        {

            switch (playerDetails[currentPlayer - 1].playerColor)
            {

                case 0:
                    return gameDetails.panelRedColor;
                case 1:
                    return gameDetails.panelBlueColor;
                case 2:
                    return gameDetails.panelGreenColor;
                case 3:
                    return gameDetails.panelYellowColor;
                default:
                    Debug.LogError("Default Color Returned");
                    return Color.white;
            }
        }

        /// <summary>
        /// Unlike GetPanelColor, currentPlayer here is a player id resolved through
        /// FindPlayerWithID. The id must be in playerDetails for the resulting index to be usable.
        /// </summary>
        internal Color GetGridColor(int currentPlayer)
        {
            int playerPosition = FindPlayerWithID(currentPlayer);

            switch (playerDetails[playerPosition].playerColor)
            {
                case 0:
                    return gameDetails.gridRedColor;
                case 1:
                    return gameDetails.gridBlueColor;
                case 2:
                    return gameDetails.gridGreenColor;
                case 3:
                    return gameDetails.gridYellowColor;
                default:
                    Debug.LogError("Default Color Returned");
                    return Color.white;
            }
        }
    }
    
    public boardInfo[] boardDetails;


    internal void SetupNewBoard(int row, int columb)
    {
    }

    internal void SaveAsPreset()
    {
    }

    internal void StartRecording()
    {
    }

    internal void StopRecording()
    {
    }

    internal void SaveRecording()
    {
    }
}
