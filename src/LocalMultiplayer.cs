/*
 * Runs the local multiplayer setup screen: each player slot's colour and name, how many players
 * take part, and the hand-off of those choices to gameDetails before the "Game" scene loads. Start
 * gives every slot its own colour index and a default name, so StartGame depends on Start having
 * run first. The per-player UI callbacks pass a zero-based slot to shared helpers. A colour change
 * swaps colours between two slots so no two slots share one, and then every dropdown is reset from
 * the array. The player-count dropdown and LocalMultiplayerOpened show or hide the info panels to
 * match the count.
 */
using DarkTonic.MasterAudio;

using TMPro;

using UnityEngine;

public class LocalMultiplayer : MonoBehaviour
{
    public bool debugMode = false;
    public TMP_Dropdown[] playerColorDropdown;
    public GameObject[] playerInfoPanels;

    public GameDetails gameDetails;
    public PlayerDetails playerDetails;

    /// <summary>
    /// Colour index per slot, sized to the number of colour dropdowns; swaps in ChangePlayerColor
    /// keep it a permutation of its starting values.
    /// </summary>
    int[] playerColorInt;
    string[] playerName;

    /// <summary>
    /// Player count, set only to 2, 3 or 4 by PlayerNumberChanged; it limits both the visible
    /// panels and the players added in StartGame.
    /// </summary>
    int totalPlayerNumber = 2;

    public void Start()
    {
       playerColorInt = new int[playerColorDropdown.Length];
       playerName = new string[playerColorDropdown.Length];

        for (int i = 0; i < playerColorDropdown.Length; i++)
        {
            // Slot i starts with colour i, so with four dropdowns the colours are 0,1,2,3 and no
            // two slots clash.
            playerColorInt[i] = i;
            playerName[i] = "Player " + (i + 1);
        }

        RefreshColorDropdown();
    }

    public void LocalMultiplayerOpened()
    {
        RefreshPanel();
    }

    public void Player1ColorChanged(int newColor)
    {
        if (debugMode)
        {
            Debug.Log(" Player 1 Value Changed : " + newColor);
        }

        ChangePlayerColor(0, newColor);
    }

    public void Player2ColorChanged(int newColor)
    {
        if (debugMode)
        {
            Debug.Log(" Player 2 Value Changed : " + newColor);
        }

        ChangePlayerColor(1, newColor);
    }

    public void Player3ColorChanged(int newColor)
    {
        if (debugMode)
        {
            Debug.Log(" Player 3 Value Changed : " + newColor);
        }

        ChangePlayerColor(2, newColor);
    }

    public void Player4ColorChanged(int newColor)
    {
        if (debugMode)
        {
            Debug.Log(" Player 4 Value Changed : " + newColor);
        }

        ChangePlayerColor(3, newColor);
    }
    public void Player1NameChanged(string newName)
    {
        if (debugMode)
        {
            Debug.Log(" Player 1 Name Changed Called : " + newName);
        }

        ChangePlayerName(0, newName);
    }
    public void Player2NameChanged(string newName)
    {
        if (debugMode)
        {
            Debug.Log(" Player 2 Name Changed Called : " + newName);
        }

        ChangePlayerName(1, newName);
    }
    public void Player3NameChanged(string newName)
    {
        if (debugMode)
        {
            Debug.Log(" Player 3 Name Changed Called : " + newName);
        }

        ChangePlayerName(2, newName);
    }
    public void Player4NameChanged(string newName)
    {
        if (debugMode)
        {
            Debug.Log(" Player 4 Name Changed Called : " + newName);
        }

        ChangePlayerName(3, newName);
    }

    void ChangePlayerName(int playerNumber, string newName)
    {
        MasterAudio.PlaySoundAndForget("Click");
        // An empty name is ignored, so the slot keeps its previous or default name.
        if (newName  != string.Empty)
        {
            playerName[playerNumber] = newName;
        }
        else if (debugMode)
        {
            Debug.Log(" Player " + (playerNumber + 1) + " Name Not Changed");
        }
    }
    void ChangePlayerColor(int playerNumber, int newColor)
    {
        // Finds the slot that already holds newColor and swaps colours with it. For example, with
        // [0,1,2,3], if slot 0 picks 2, slot 2 matches and the result is [2,1,0,3]. If slot 0
        // picks its own colour, the swap changes nothing. If no slot holds newColor, nothing
        // changes.
        for(int i = 0; i < playerColorDropdown.Length; i++)
        {
            if (playerColorInt[i] == newColor)
            {
                int oldColor = playerColorInt[playerNumber];
                playerColorInt[playerNumber] = newColor;
                playerColorInt[i] = oldColor;
                break;
            }
        }   

        // Rewrites every dropdown, so the slot that gave up its colour shows its new one, and a
        // choice no slot held snaps back.
        RefreshColorDropdown();
    }

    public void PlayerNumberChanged(int newNumber)
    {
        // Dropdown index 0, 1 or 2 maps to 2, 3 or 4 players; any other index keeps the current
        // count.
        switch (newNumber)
        {
            case 0:
                totalPlayerNumber = 2;
                break;
            case 1:
                totalPlayerNumber = 3;
                break;
            case 2:
                totalPlayerNumber = 4;
                break;
        }

        MasterAudio.PlaySoundAndForget("Click");
        RefreshPanel();
    }

    void RefreshColorDropdown()
    {
        for (int i = 0; i < playerColorDropdown.Length; i++)
        {
            playerColorDropdown[i].value = playerColorInt[i];

            if (debugMode)
            {
                Debug.Log(" Player " + i + " Color Dropdown Value: " + playerColorDropdown[i].value);
            }
        }
    }

    void RefreshPanel()
    {
        for (int i = 0; i < playerInfoPanels.Length; i++)
        {
            if (i < totalPlayerNumber)
            {
                playerInfoPanels[i].SetActive(true);
            }
            else
            {
                playerInfoPanels[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Waits 0.2 s before loading the "Game" scene through the scene loader.
    /// </summary>
    System.Collections.IEnumerator StartDelay()
    {
        yield return new WaitForSeconds(0.2f);

        bl_SceneLoaderUtils.GetLoader.LoadLevel("Game");
    }
    
    public void StartGame()
    {
        gameDetails.gameType = GameDetails.GameType.LocalMultiplayer;
        gameDetails.totalPlayerCount = totalPlayerNumber;
        // Clearing first means that calling StartGame again does not add the players a second
        // time.
        gameDetails.playerDetails.Clear();

        // In debuggable mode each player's fourth argument is its slot index i; otherwise every
        // player gets the same playerDetails.SelectedAtom.
        if (NRSettingMenu.DebuggableMode)
        {
            for (int i = 0; i < totalPlayerNumber; i++)
            {
                gameDetails.AddPlayer(i + 1, playerName[i], playerColorInt[i], i);
            }
        }
        else
        {
            for (int i = 0; i < totalPlayerNumber; i++)
            {
                gameDetails.AddPlayer(i + 1, playerName[i], playerColorInt[i], playerDetails.SelectedAtom);
            }
        }

        StartCoroutine(StartDelay());
    }
}
