/*
 * Runs a grid board game in which each cell holds atoms up to a capacity. A cell that reaches its
 * capacity bursts, sending one atom to each neighbour and taking that neighbour for the mover, so
 * the burst can spread in waves. A move goes from GridClicked to PlayerMoved, which either hands
 * the turn on at once or starts a BurstCell chain. Each burst queues the cells it filled,
 * NextPhase bursts that queue one wave at a time, and an empty wave ends the turn. gridLayout
 * holds the logical state, the cell controllers in cellDictionary display it, and moveInProgress
 * blocks input until a chain finishes. PlayPreset replays the selected preset's scripted cells and
 * moves in a loop, and changing PresetNumber clears the board and restarts that playback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Thinksquirrel.CShake;
using MadCommons;
using NuclearReaction;

public class NRGameBoardManager : MonoBehaviour
{
    /// <summary>
    /// Logical state of one cell: owning player id (0 means empty), atoms held, and the count at
    /// which the cell bursts.
    /// </summary>
    private struct CellInfo
    {
        internal int player;
        internal int currentValue;
        internal int maxValue;
    }

    public delegate void PlayerGameStatusDelegate(bool gameStatus);

    public static event PlayerGameStatusDelegate PlayerGameStatus;

    /// <summary>
    /// Setting the same value again is ignored, so PlayerGameStatus fires only on real changes; a
    /// board reset switches it off and back on.
    /// </summary>
    public bool IsGameActive
    {
        get { return m_isGameActive; }
        set
        {
            if (m_isGameActive == value)
                return;
            m_isGameActive = value;
            if (PlayerGameStatus != null)
            PlayerGameStatus(m_isGameActive);
        }
    }
    private bool m_isGameActive = true;

    /// <summary>
    /// Seconds a turn countdown runs before PlayerTimeOut is called.
    /// </summary>
    public const float playerWaitTime = 15.0F;

    public BoardTemplates boardTempDetail;
    public CellDetails cellDetails;
    public GameDetails gameDetails;
    public FlagDetails flagDetails;
    public AvatarDetails avatarDetails;
    public TextEffectManager textEffectManager;
    public int playerCount = 2;
    /// <summary>
    /// Every grid loop is bounded by these two values, so they must stay within the 10 by 6 size of
    /// gridLayout.
    /// </summary>
    public int gridMaxRow = 10;
    public int gridMaxColumn = 6;

    /// <summary>
    /// Indexed [row, column]; this is the state that burst and win checks read, while the cell
    /// controllers only display it.
    /// </summary>
    CellInfo[ , ] gridLayout = new CellInfo[10, 6];

    /// <summary>
    /// 1-based player id; arrays indexed per player use currentPlayer - 1.
    /// </summary>
    internal int currentPlayer = 1;

    public delegate void PresetNumberChangedDelegate(int presetNo);

    public static event PresetNumberChangedDelegate PresetNumberChanged;

    private int m_PresetNumber;

    /// <summary>
    /// Setting a different value raises the static PresetNumberChanged event, which ChangePreset
    /// handles while this component is enabled.
    /// </summary>
    public int PresetNumber
    {
        get { return m_PresetNumber; }
        set
        {
            if (m_PresetNumber == value)
                return;
            m_PresetNumber = value;
            if (PresetNumberChanged != null)
            PresetNumberChanged(m_PresetNumber);
        }
    }

    /// <summary>
    /// Statistics updated during play: maxBurst in NextPhase, maxCell and highestMaxAtoms in
    /// CheckGrids.
    /// </summary>
    internal int maxBurst;
    internal int maxCell;
    internal int highestMaxAtoms;

    internal bool gameOver;

    public Transform gameboard;

    public RectTransform gameplayPanel;

    public GameObject NextButton;
    public GameObject PreviousButton;

    /// <summary>
    /// One pool per atom type, in the same order as cellDetails.atomDetails.
    /// </summary>
    internal List<EZObjectPools.EZObjectPool> atomPool = new List<EZObjectPools.EZObjectPool>();
    internal List<EZObjectPools.EZObjectPool> blastPool = new List<EZObjectPools.EZObjectPool>();

    public GameplayPlayerPanelManager[] playerPanels;

    public GameObject cellPrefab;

    public GameObject cellHolderPrefab;

    private int currentMaxAtoms;

    /// <summary>
    /// Maps grid coordinates to the cell controller shown there; GridLocation is a struct, so two
    /// keys match when both row and column are equal.
    /// </summary>
    Dictionary<GridLocation, NRCellController> cellDictionary = new Dictionary<GridLocation, NRCellController>();

    /// <summary>
    /// Cells that reached exactly their capacity during the current wave, waiting for NextPhase to
    /// burst them.
    /// </summary>
    List<GridLocation> burstLocationList = new List<GridLocation>();

    /// <summary>
    /// Atom moves queued by AddBurstAtom and animated by CheckMovement.
    /// </summary>
    List<GridMovementLocation> addAtomMovementList = new List<GridMovementLocation>();

    /// <summary>
    /// Snapshot of the wave being burst, so that BurstCell can refill burstLocationList with the
    /// next wave during the loop.
    /// </summary>
    private List<GridLocation> tempList;

    /// <summary>
    /// True when no NextPhase is pending. NextPhase turns it off while a wave runs and back on just
    /// before the last burst, so only that burst schedules the next wave.
    /// </summary>
    bool burstReady = true;

    /// <summary>
    /// Stays true until the turn order first wraps back to player 1. Until then CheckGameOver never
    /// declares a winner and CheckGrids treats every player as present.
    /// </summary>
    bool roundOne = true;

    /// <summary>
    /// Number of cells owned by each player, indexed by id - 1; Start gives it one entry per player
    /// before CheckGrids can run.
    /// </summary>
    List<int> totalCellsCaptured = new List<int>();

    List<GameObject> atomList = new List<GameObject>();

    private Coroutine timmerCoroutine;

    /// <summary>
    /// Whether each player, indexed by id - 1, still owns a cell; it is rebuilt by CheckGrids.
    /// </summary>
    private bool[] playerAtomsExists;

    /// <summary>
    /// Set when a move is accepted and cleared when the turn passes or the board resets; while it
    /// is set, GridClicked rejects input and PlayPreset waits.
    /// </summary>
    private bool moveInProgress;

    internal static Vector3 zeroVector = Vector3.zero;

    private struct GridLocation
    {
        internal int row;
        internal int column;

        internal GridLocation(int newRow, int newColumn)
        {
            this.row = newRow;
            this.column = newColumn;
        }
    }

    /// <summary>
    /// One atom travelling from a bursting cell to a neighbour.
    /// </summary>
    private struct GridMovementLocation
    {
        internal GridLocation inititalLocation;
        internal GridLocation finalLocation;

        internal GridMovementLocation(int initialRow, int initialColumn, int finalRow, int finalColumn)
        {
            inititalLocation = new GridLocation(initialRow, initialColumn);
            finalLocation = new GridLocation(finalRow, finalColumn);
        }
    }

    /// <summary>
    /// PresetNumberChanged is static, so only enabled instances react to preset changes.
    /// </summary>
    private void OnEnable()
    {
        PresetNumberChanged += ChangePreset;
    }

    private void OnDisable()
    {
        PresetNumberChanged -= ChangePreset;
    }

    /// <summary>
    /// Replaces the current preset's player list with two fixed entries and sets playerCount to 2
    /// to match.
    /// </summary>
    private void TestingTempPanel()
    {
        boardTempDetail.boardDetails[PresetNumber].ClearGameDetails();
        playerCount = 2;

        boardTempDetail.boardDetails[PresetNumber].AddPlayer(
            1, "Alex",
            0,
            3,
            5,
            3,
            0);

        boardTempDetail.boardDetails[PresetNumber].AddPlayer(
            2, "Sam",
            1,
            2,
            6,
            4,
            1);
    }

    /// <summary>
    /// Runs once, guarded by initializeGameCalled. The players must be set before InitializeBoard,
    /// because pooling and the player panels read the preset's player details.
    /// </summary>
    void Start()
    {
        if (!initializeGameCalled)
        {
            TestingTempPanel();
            initializeGameCalled = true;
            for (int playerArrayIndex = 0; playerArrayIndex < playerCount; playerArrayIndex++)
            {
                totalCellsCaptured.Add(0);
            }
            CommonInit();
            InitializeBoard();
            // PresetNumber starts at 0, the first preset, so there is nothing to go back to.
            TogglePreviousButton(false);
        }
    }

    /// <summary>
    /// Only one PresetChanger runs at a time; PlayPreset reads PresetNumber when it restarts, so
    /// the latest choice wins. The buttons cover presets 0 to 3: Previous is hidden at 0 and Next
    /// at 3.
    /// </summary>
    void ChangePreset(int newPreset)
    {
        tempPreset = newPreset;
        if (presetChangerCoroutine == null)
            presetChangerCoroutine = StartCoroutine(PresetChanger());
        if (newPreset == 0)
        {
            TogglePreviousButton(false);
        }

        else
        {
            TogglePreviousButton(true);
        }

        if (newPreset == 3)
        {
            ToggleNextButton(false);
        }
        else
        {
            ToggleNextButton(true);
        }
    }

    void TogglePreviousButton(bool status)
    {
        PreviousButton.SetActive(status);
    }

    void ToggleNextButton(bool status)
    {
        NextButton.SetActive(status);
    }

    private Coroutine presetCoroutine;

    private Coroutine presetChangerCoroutine;

    private Coroutine nextPhaseCoroutine;

    private int tempPreset;

    private bool presetChanged;

    /// <summary>
    /// Stops the preset playback and any burst wave, clears the board, waits, then restarts
    /// playback for the current preset.
    /// </summary>
    IEnumerator PresetChanger()
    {
        if (presetCoroutine != null)
            StopCoroutine(presetCoroutine);
        // A burst chain still running would go on bursting on the new board.
        if (nextPhaseCoroutine != null)
            StopCoroutine(nextPhaseCoroutine);
        // RemoveAllAtoms runs synchronously up to its only wait, so the board is already reset
        // when this call returns.
        StartCoroutine(RemoveAllAtoms());
        yield return waitForHalfSecond;
        presetCoroutine = StartCoroutine(PlayPreset());
        // Cleared before the check so that ChangePreset can start a new changer for later changes.
        presetChangerCoroutine = null;
        if (tempPreset != PresetNumber)
            presetChangerCoroutine = StartCoroutine(PresetChanger());
    }

    /// <summary>
    /// Repeats while presetChanged is false. Each pass places the preset's initial cells one per
    /// frame, plays its scripted moves through the same path as a tap, then clears the board.
    /// </summary>
    IEnumerator PlayPreset()
    {
        while (!presetChanged)
        {
            int initialConfigLength = boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration.Length;
            for (int initialConfigIndex = 0;
                 initialConfigIndex < initialConfigLength;
                 initialConfigIndex++)
            {
                int initRow = boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].row;
                int initCol = boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].columb;
                Debug.Log("Board Value: " + boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].value);
                int initVal = boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].value;
                int initPlayer = boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].player;
                // The configuration's player is a 1-based id, so subtracting 1 gives its index
                // into playerDetails.
                int initColor = boardTempDetail.boardDetails[PresetNumber].playerDetails[boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].player - 1].playerColor;
                int atomType = boardTempDetail.boardDetails[PresetNumber].playerDetails[boardTempDetail.boardDetails[PresetNumber].InitialCellConfiguration[initialConfigIndex].player - 1].atomType;
                cellDictionary.TryGetValue(new GridLocation(initRow, initCol), out NRCellController gridCellScript);

                // Restores the cell's capacity on the display before the preset atoms are drawn.
                gridCellScript.SetCell(initRow, initCol, gridLayout[initRow, initCol].maxValue);

                // Written straight into the logical grid, bypassing PlayerMoved, so placing
                // initial cells never starts a burst.
                gridLayout[initRow, initCol].currentValue = initVal;
                gridLayout[initRow, initCol].player = initPlayer;
                gridCellScript.AddAtom(initVal, initColor, atomType);
                yield return null;
            }

            yield return waitForHalfSecond;
            yield return waitForHalfSecond;
            int moveConfigLength = boardTempDetail.boardDetails[PresetNumber].MoveConfiguration.Length;
            for (int moveConfigIndex = 0; moveConfigIndex < moveConfigLength; moveConfigIndex++)
            {
                yield return waitForHalfSecond;
                // GridClicked would reject this move while the previous burst chain is still
                // running, so playback waits until the turn has passed.
                while (moveInProgress)
                {
                    yield return waitForHalfSecond;
                }

                // Scripted moves are checked like taps: a move onto another player's cell is only
                // logged and does not change the turn.
                GridClicked(
                    boardTempDetail.boardDetails[PresetNumber].MoveConfiguration[moveConfigIndex].row,
                    boardTempDetail.boardDetails[PresetNumber].MoveConfiguration[moveConfigIndex].columb);
            }

            yield return waitForHalfSecond;
            yield return waitForHalfSecond;
            while (moveInProgress)
            {
                yield return waitForHalfSecond;
            }

            // Resets the board and the turn to player 1 before the next pass.
            StartCoroutine(RemoveAllAtoms());
        }
    }

    internal static WaitForSeconds waitForHalfSecond = new WaitForSeconds(0.5f);

    /// <summary>
    /// Tints every cell with the current player's grid colour; it runs whenever the turn changes.
    /// </summary>
    void ChangeGridColor()
    {
        Color tempColor = boardTempDetail.boardDetails[PresetNumber].GetGridColor(currentPlayer);
        foreach (KeyValuePair<GridLocation, NRCellController> entry in cellDictionary)
        {
            entry.Value.ChangeGridColor(tempColor);
        }
    }

    public void SwipeActive()
    {
        Debug.Log("Swipe On");
    }

    public void SwipeCancel()
    {
        Debug.Log("Swipe Cancel");
    }

    void CommonInit()
    {
        playerAtomsExists = new bool[playerCount];
        for (int playerIndex = 0; playerIndex < playerCount; playerIndex++)
        {
            playerAtomsExists[playerIndex] = false;
        }
    }

    /// <summary>
    /// Pools must exist before the grid, and the grid must exist before ShowGameplay starts
    /// PlayPreset, which looks cells up in cellDictionary.
    /// </summary>
    void InitializeBoard()
    {
        InitializePooling();
        InitializeGrid();
        StartCoroutine(ShowGameplay());
    }

    /// <summary>
    /// A cell's capacity equals its number of orthogonal neighbours: 2 in a corner, 3 on an edge
    /// and 4 inside. On a 10 by 6 grid, (0,0) gets 2, (0,3) gets 3 and (4,3) gets 4, so a burst
    /// that sends one atom per neighbour uses up exactly the capacity.
    /// </summary>
    void InitializeGrid()
    {
        GameObject tempRow = null;
        GameObject tempcell = null;
        for (int rowIndex = 0; rowIndex < gridMaxRow; rowIndex++)
        {
            tempRow = Instantiate(cellHolderPrefab, gameboard);
            for (int columnIndex = 0; columnIndex < gridMaxColumn; columnIndex++)
            {
                tempcell = Instantiate(cellPrefab, tempRow.transform);
                // Dictionary.Add throws on a duplicate key, so this grid can be built only once
                // per component.
                cellDictionary.Add(new GridLocation(rowIndex, columnIndex), tempcell.GetComponent<NRCellController>());

                gridLayout[rowIndex, columnIndex].currentValue = 0;
                gridLayout[rowIndex, columnIndex].player = 0;
                if (rowIndex == 0 || rowIndex == (gridMaxRow - 1))
                {
                    if (columnIndex == 0 || columnIndex == (gridMaxColumn - 1))
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 2;
                    }
                    else
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 3;
                    }
                }
                else
                {
                    if (columnIndex == 0 || columnIndex == (gridMaxColumn - 1))
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 3;
                    }
                    else
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 4;
                    }
                }
                cellDictionary.TryGetValue(new GridLocation(rowIndex, columnIndex), out NRCellController gridCellScript);

                gridCellScript.SetCell(rowIndex, columnIndex, gridLayout[rowIndex, columnIndex].maxValue);
            }
        }
    }

    /// <summary>
    /// Sizes each atom type's pool at 20 per player using that type; if both players share one
    /// type, that pool gets 40 and unused types get 0.
    /// </summary>
    void InitializePooling()
    {
        int numberOfPlayers = playerCount;
        int numberOfAtomTypes = cellDetails.atomDetails.Length;
        int[] poolingAmount = new int[numberOfAtomTypes];
        for (int atomTypeIndex = 0; atomTypeIndex < numberOfAtomTypes; atomTypeIndex++)
        {
            poolingAmount[atomTypeIndex] = 0;
        }

        for (int playerIndex = 0; playerIndex < numberOfPlayers; playerIndex++)
        {
            poolingAmount[boardTempDetail.boardDetails[PresetNumber].playerDetails[playerIndex].atomType] =
                poolingAmount[boardTempDetail.boardDetails[PresetNumber].playerDetails[playerIndex].atomType] + 20;
        }
        for (int atomTypeIndex = 0; atomTypeIndex < numberOfAtomTypes; atomTypeIndex++)
        {
            atomPool.Add(EZObjectPools.EZObjectPool.CreateObjectPool(
                cellDetails.atomDetails[atomTypeIndex].atomPrefab,
                cellDetails.atomDetails[atomTypeIndex].atomPrefab.name,
                poolingAmount[atomTypeIndex],
                true,
                true,
                false));
            // Blast pools use the same per-type count as the atom pools.
            blastPool.Add(EZObjectPools.EZObjectPool.CreateObjectPool(
                cellDetails.atomDetails[atomTypeIndex].blastPrefab,
                cellDetails.atomDetails[atomTypeIndex].blastPrefab.name,
                poolingAmount[atomTypeIndex],
                true,
                true,
                false));
        }
    }

    /// <summary>
    /// Maps each player's turnNumber to that player's index in playerDetails, then fills the panels
    /// in turn order starting from turn 1 and wrapping at playerCount. With two players on turns 0
    /// and 1, panel 0 shows the turn-1 player and panel 1 the turn-0 player. Each player's
    /// panelPosition is recorded for SetNewPlayerTimer.
    /// </summary>
    IEnumerator ShowGameplay()
    {
        Dictionary<int, int> playerTurnDict = new Dictionary<int, int>();

        for (int boardPlayerDetailsIndex = 0;
            boardPlayerDetailsIndex < boardTempDetail.boardDetails[PresetNumber].playerDetails.Count;
            boardPlayerDetailsIndex++)
        {
            // Dictionary.Add throws if two players share a turnNumber.
            playerTurnDict.Add(boardTempDetail.boardDetails[PresetNumber].playerDetails[boardPlayerDetailsIndex].turnNumber, boardPlayerDetailsIndex);
        }
        int hostDetailPosition = 1;

        int currentTurn = -1;
        if (hostDetailPosition != -1)
        {
            if (playerTurnDict.ContainsKey(hostDetailPosition))
                currentTurn = hostDetailPosition;
            if (currentTurn == -1)
            {
                Debug.LogError("Player Turn Dict Didnt Return Current Turn Value");
            }
        }

        for (int i = 0; i < playerCount; i++)
        {
            if (currentTurn == playerCount)
            {
                currentTurn = 0;
            }
            // Turn numbers are expected to run from 0 to playerCount - 1; wrapping to 0 above
            // keeps lookups inside that range.
            boardTempDetail.boardDetails[PresetNumber].playerDetails[playerTurnDict[currentTurn]].panelPosition = i;
            playerPanels[i].SetPanelwithAvatar(
                boardTempDetail.boardDetails[PresetNumber].playerDetails[playerTurnDict[currentTurn]].playerName,
                boardTempDetail.boardDetails[PresetNumber].GetPanelColor(playerTurnDict[currentTurn] + 1),
                avatarDetails.avatarSprite[boardTempDetail.boardDetails[PresetNumber].playerDetails[playerTurnDict[currentTurn]].playerAvatar],
                flagDetails.flags[boardTempDetail.boardDetails[PresetNumber].playerDetails[playerTurnDict[currentTurn]].playerCountryCode].flagSprite,
                boardTempDetail.boardDetails[PresetNumber].playerDetails[playerTurnDict[currentTurn]].playerId);
            currentTurn++;
            // Each panel appears a quarter second after the previous one.
            yield return waitForQuaterSecond;
            DoozyUI.UIManager.ShowUiElement("PlayerPanel" + (i + 1), "Gameplay");
        }
        yield return waitForHalfSecond;
        DoozyUI.UIManager.ShowUiElement("GameBoard", "Gameplay");
        ChangeGridColor();
        SetNewPlayerTimer();
        // Playback starts only once the board and panels are showing.
        presetCoroutine = StartCoroutine(PlayPreset());
    }

    internal static WaitForSeconds waitForQuaterSecond = new WaitForSeconds(0.25f);

    /// <summary>
    /// Stops the running countdown, switches the timer on only in the current player's panel (found
    /// through that player's panelPosition), and starts a fresh countdown there.
    /// </summary>
    void SetNewPlayerTimer()
    {
        if (timmerCoroutine != null)
            StopCoroutine(timmerCoroutine);

        for (int playerIndex = 0; playerIndex < playerCount; playerIndex++)
        {
            int playerPosition = boardTempDetail.boardDetails[PresetNumber].FindPlayerWithID(playerIndex + 1);
            if (currentPlayer == playerIndex + 1)
            {
                playerPanels[boardTempDetail.boardDetails[PresetNumber].playerDetails[playerPosition].panelPosition].SetTimmerActive(true);
                timmerCoroutine = StartCoroutine(StartWaitTimmer(boardTempDetail.boardDetails[PresetNumber].playerDetails[playerPosition].panelPosition));
            }
            else
            {
                playerPanels[boardTempDetail.boardDetails[PresetNumber].playerDetails[playerPosition].panelPosition].SetTimmerActive(false);
            }
        }
    }

    /// <summary>
    /// Counts real time one frame at a time and then calls PlayerTimeOut.
    /// </summary>
    IEnumerator StartWaitTimmer(int panelNumber)
    {
        float elapsedTime = 0;
        while (elapsedTime < playerWaitTime)
        {
            // Scales the remaining time to a whole number from 500 down to 0; for example, 5 of 15
            // seconds elapsed gives (10 / 15) * 500 = 333 after truncation.
            int value = (int)((playerWaitTime - elapsedTime) / playerWaitTime * 500);
            playerPanels[panelNumber].SetTimmerAmount(value);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        PlayerTimeOut(currentPlayer);
    }

    /// <summary>
    /// Only logs, so the turn does not change on timeout.
    /// </summary>
    public void PlayerTimeOut(int playerNumber)
    {
        Debug.Log("Remove Player Called: " + currentPlayer);
    }
    /// <summary>
    /// Accepts a move only when the game is not over, no move is running, and the cell is empty or
    /// owned by the current player. Otherwise it logs one reason, checking game over first, then
    /// occupancy, then a running move.
    /// </summary>
    internal void GridClicked(int row, int column)
    {
        if (!gameOver && !moveInProgress)
        {
            if (gridLayout[row, column].player == currentPlayer || gridLayout[row, column].player == 0)
            {
                // Set before the move so that taps during the burst chain are rejected.
                moveInProgress = true;
                PlayerMoved(row, column);
            }
            else
            {
                Debug.Log("Cell Occupied");
            }
        }
        else
        {
            if (gameOver)
            {
                Debug.Log("Game Over");
            }

            else if (gridLayout[row, column].player != currentPlayer && gridLayout[row, column].player != 0)
            {
                Debug.Log("Cell Occupied");
            }

            else if (moveInProgress)
            {
                Debug.Log("Move in Progress!");
            }
        }
    }

    public void DisableGameBoard()
    {
        gameplayPanel.gameObject.SetActive(false);
    }

    internal bool initializeGameCalled;

    private float pitchIncrement = 0;

    private int inProgressPlayerTurnIndex;

    /// <summary>
    /// Adds one atom for the current player and stores that player's playerDetails index in
    /// inProgressPlayerTurnIndex, which the whole burst chain uses for colour and atom type. A
    /// corner cell holding 1 atom reaches 2 and bursts; below capacity, the turn passes at once.
    /// </summary>
    private void PlayerMoved(int row, int column)
    {
        inProgressPlayerTurnIndex = boardTempDetail.boardDetails[PresetNumber].FindPlayerWithID(currentPlayer);
        gridLayout[row, column].player = currentPlayer;
        gridLayout[row, column].currentValue = gridLayout[row, column].currentValue + 1;
        cellDictionary.TryGetValue(new GridLocation(row, column), out NRCellController gridCellScript);

        gridCellScript.AddAtom(gridLayout[row, column].currentValue, boardTempDetail.boardDetails[PresetNumber].playerDetails[inProgressPlayerTurnIndex].playerColor, boardTempDetail.boardDetails[PresetNumber].playerDetails[inProgressPlayerTurnIndex].atomType);
        if (gridLayout[row, column].currentValue >= gridLayout[row, column].maxValue)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AtomBlast", 1f, -16 + pitchIncrement);
            // Reset to 0 in MoveToNextPlayer.
            pitchIncrement = pitchIncrement + 2;
            textEffectManager.AddSeriesAtom();
            CellBurstShake();
            BurstCell(row, column);
        }
        else
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AtomPlace");
            MoveToNextPlayer();
        }
    }

    void CellBurstShake()
    {
        CameraShake.ShakeAll(CameraShake.ShakeType.CameraMatrix, 10, Vector3.one, new Vector3(0.4f, 0.1f, 0.2f), 0.1f, 30f, 1, 2, false, null);
    }

    /// <summary>
    /// Ends a move. If CheckGameOver reports a win, it only logs, leaving moveInProgress set until
    /// ShowWinner's reset. Otherwise it recounts ownership, then steps currentPlayer cyclically and
    /// skips players who own no cell and are flagged defeated. With three players and player 2
    /// eliminated, the turn goes from 1 to 3.
    /// </summary>
    void MoveToNextPlayer()
    {
        pitchIncrement = 0;
        textEffectManager.ClearLists();
        if (CheckGameOver())
        {
            Debug.Log("Player " + currentPlayer + " Won!");
        }
        else
        {
            CheckGrids();
            bool nextPlayerFound = false;
            while (!nextPlayerFound)
            {
                if (playerCount == currentPlayer)
                {
                    currentPlayer = 1;
                    // Wrapping back to player 1 ends the opening round, after which eliminations
                    // and wins count.
                    roundOne = false;
                }
                else
                {
                    currentPlayer++;
                }
                if (playerAtomsExists[currentPlayer - 1] || !(boardTempDetail.boardDetails[PresetNumber].playerDetails[boardTempDetail.boardDetails[PresetNumber].FindPlayerWithID(currentPlayer)].IsDefeated))
                {
                    nextPlayerFound = true;
                    break;
                }
            }
            // Input reopens only after the next player has been chosen.
            moveInProgress = false;
            ChangeGridColor();
            SetNewPlayerTimer();
        }
    }

    /// <summary>
    /// Recounts each player's cells and the current player's total atoms. While roundOne is set,
    /// every player counts as present, so a player who has not moved yet is not marked defeated.
    /// Afterwards, any player without a cell is flagged IsDefeated.
    /// </summary>
    void CheckGrids()
    {
        currentMaxAtoms = 0;
        for (int playerArrayIndex = 0; playerArrayIndex < playerCount; playerArrayIndex++)
        {
            totalCellsCaptured[playerArrayIndex] = 0;
        }
        int playerAtomsArrayLength = playerAtomsExists.Length;
        for (int playerAtomArrayIndex = 0; playerAtomArrayIndex < playerAtomsArrayLength; playerAtomArrayIndex++)
        {
            if (!roundOne)
            {
                playerAtomsExists[playerAtomArrayIndex] = false;
            }
            else
            {
                playerAtomsExists[playerAtomArrayIndex] = true;
            }
        }
        for (int rowIndex = 0; rowIndex < gridMaxRow; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < gridMaxColumn; columnIndex++)
            {
                if (gridLayout[rowIndex, columnIndex].player != 0)
                {
                    playerAtomsExists[gridLayout[rowIndex, columnIndex].player - 1] = true;
                    totalCellsCaptured[gridLayout[rowIndex, columnIndex].player - 1]++;

                    if (currentPlayer == gridLayout[rowIndex, columnIndex].player)
                    {
                        currentMaxAtoms = currentMaxAtoms + gridLayout[rowIndex, columnIndex].currentValue;
                    }
                }
            }
        }
        for (int playerAtomArrayIndex = 0; playerAtomArrayIndex < playerAtomsArrayLength; playerAtomArrayIndex++)
        {
            if (!playerAtomsExists[playerAtomArrayIndex])
            {
                // Indexes playerDetails by array position, the same index used in
                // playerAtomsExists.
                boardTempDetail.boardDetails[PresetNumber].playerDetails[playerAtomArrayIndex].IsDefeated = true;
            }
        }

        // Records a new best only above 5 cells: 6 cells against a maxCell of 0 sets maxCell to 6
        // and highestMaxAtoms to the current atom total.
        if (totalCellsCaptured[currentPlayer - 1] > maxCell && totalCellsCaptured[currentPlayer - 1] > 5)
        {
            highestMaxAtoms = currentMaxAtoms;
            maxCell = totalCellsCaptured[currentPlayer - 1];
        }
    }

    /// <summary>
    /// Plays the burst on the cell and sends one atom to each neighbour that exists. The logical
    /// grid changes at once, and CheckMovement then animates the moves. The final CheckGameOver
    /// lets a chain stop once one player owns every occupied cell.
    /// </summary>
    void BurstCell(int row, int column)
    {
        cellDictionary.TryGetValue(new GridLocation(row, column), out NRCellController gridCellScript);

        gridCellScript.BurstAtom(boardTempDetail.boardDetails[PresetNumber].playerDetails[inProgressPlayerTurnIndex].playerColor);

        if (row != 0)
        {
            AddBurstAtom(row, column, row - 1, column);
        }
        if (column != 0)
        {
            AddBurstAtom(row, column, row, column - 1);
        }
        if (column != (gridMaxColumn - 1))
        {
            AddBurstAtom(row, column, row, column + 1);
        }
        if (row != (gridMaxRow - 1))
        {
            AddBurstAtom(row, column, row + 1, column);
        }
        // The gameOver value seen here comes from an earlier burst's CheckGameOver in the same
        // chain.
        if (!gameOver)
        {
            // Within a wave only the last burst finds burstReady true, so one NextPhase collects
            // everything that wave queued.
            if (burstReady)
            {
                nextPhaseCoroutine = StartCoroutine(NextPhase());
            }
            StartCoroutine(CheckMovement());
        }
        CheckGameOver();
    }

    /// <summary>
    /// Runs fully at StartCoroutine, before its only yield, so the movement list holds just the
    /// latest burst's moves. It first detaches one atom object per source cell, then gives
    /// atomList[i] to the target of move i, pairing them by index.
    /// </summary>
    IEnumerator CheckMovement()
    {
        int childCount = addAtomMovementList.Count;
        if (childCount > 0)
        {
            atomList.Clear();
            for (int i = 0; i < childCount; i++)
            {
                cellDictionary.TryGetValue(addAtomMovementList[i].inititalLocation, out NRCellController gridCellScript);
                atomList.Add(gridCellScript.RemoveAtomFromCell());
            }
            for (int i = 0; i < childCount; i++)
            {
                cellDictionary.TryGetValue(addAtomMovementList[i].finalLocation, out NRCellController gridCellScript);
                gridCellScript.AddBurstAtom(atomList[i], boardTempDetail.boardDetails[PresetNumber].playerDetails[inProgressPlayerTurnIndex].playerColor);
            }
            addAtomMovementList.Clear();
        }
        yield return null;
    }

    /// <summary>
    /// Moves one atom from the bursting cell to a neighbour and gives the neighbour to the current
    /// player. The neighbour is queued only when it reaches exactly its capacity, so it is queued
    /// once per wave: an interior cell going from 3 to 4 is queued, and a second atom taking it to
    /// 5 does not queue it again.
    /// </summary>
    void AddBurstAtom(int initialRow, int initialColumn, int finalRow, int finalColumn)
    {
        gridLayout[initialRow, initialColumn].currentValue = gridLayout[initialRow, initialColumn].currentValue - 1;
        // A source emptied to zero loses its owner, so later ownership scans treat it as empty.
        if (gridLayout[initialRow, initialColumn].currentValue <= 0)
        {
            gridLayout[initialRow, initialColumn].player = 0;
        }
        gridLayout[finalRow, finalColumn].currentValue = gridLayout[finalRow, finalColumn].currentValue + 1;
        gridLayout[finalRow, finalColumn].player = currentPlayer;
        addAtomMovementList.Add(new GridMovementLocation(initialRow, initialColumn, finalRow, finalColumn));
        if (gridLayout[finalRow, finalColumn].currentValue == gridLayout[finalRow, finalColumn].maxValue)
        {
            burstLocationList.Add(new GridLocation() { row = finalRow, column = finalColumn });
        }
    }

    /// <summary>
    /// Never reports a winner in the opening round. After that, the current player wins once no
    /// cell belongs to anyone else, and ShowWinner is started only on that first detection. It
    /// returns true for as long as gameOver stays set.
    /// </summary>
    internal bool CheckGameOver()
    {
        if (!gameOver)
        {
            if (roundOne)
            {
                return false;
            }
            for (int rowIndex = 0; rowIndex < gridMaxRow; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < gridMaxColumn; columnIndex++)
                {
                    if (gridLayout[rowIndex, columnIndex].player != currentPlayer && gridLayout[rowIndex, columnIndex].player != 0)
                    {
                        return false;
                    }
                }
            }
            gameOver = true;
            StartCoroutine(ShowWinner());
        }
        return true;
    }

    /// <summary>
    /// Clears every cell view and the logical grid, recomputes capacities as InitializeGrid does,
    /// and returns the turn to player 1 in a fresh opening round. The board is reset before the
    /// coroutine's only wait.
    /// </summary>
    IEnumerator RemoveAllAtoms()
    {
        foreach (KeyValuePair<GridLocation, NRCellController> entry in cellDictionary)
        {
            entry.Value.ResetCell();
        }

        IsGameActive = false;

        for (int rowIndex = 0; rowIndex < gridMaxRow; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < gridMaxColumn; columnIndex++)
            {
                gridLayout[rowIndex, columnIndex].currentValue = 0;
                gridLayout[rowIndex, columnIndex].player = 0;
                if (rowIndex == 0 || rowIndex == (gridMaxRow - 1))
                {
                    if (columnIndex == 0 || columnIndex == (gridMaxColumn - 1))
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 2;
                    }
                    else
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 3;
                    }
                }
                else
                {
                    if (columnIndex == 0 || columnIndex == (gridMaxColumn - 1))
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 3;
                    }
                    else
                    {
                        gridLayout[rowIndex, columnIndex].maxValue = 4;
                    }
                }
            }
        }

        currentPlayer = 1;
        gameOver = false;
        moveInProgress = false;
        roundOne = true;
        // With roundOne set, this marks every player as present and zeroes the capture counts.
        CheckGrids();
        ChangeGridColor();
        SetNewPlayerTimer();
        IsGameActive = true;
        // Cleared so bursts or moves queued by an interrupted chain are not replayed on the fresh
        // board, and the next burst starts its chain again.
        burstLocationList.Clear();
        addAtomMovementList.Clear();
        burstReady = true;
        yield return new WaitForSeconds(.3f);
    }

    /// <summary>
    /// Pauses briefly after a win, then resets the board for a new game.
    /// </summary>
    internal IEnumerator ShowWinner()
    {
        yield return new WaitForSeconds(.5f);
        StartCoroutine(RemoveAllAtoms());
    }

    /// <summary>
    /// Bursts one wave. It copies and clears the queue so that this wave's bursts can queue the
    /// next wave, then pauses and bursts each cell. An empty wave ends the chain: after a pause the
    /// turn passes. For example, a first burst that fills two cells gives a wave of 2, which may
    /// give a wave of 1, then an empty wave, and then MoveToNextPlayer.
    /// </summary>
    IEnumerator NextPhase()
    {
        int burstLocationLength = burstLocationList.Count;
        if (burstLocationLength > 0)
        {
            textEffectManager.AddBurstAtom(burstLocationLength);
            CellBurstShake();
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AtomBlast");
            textEffectManager.AddSeriesAtom();
            burstReady = false;
            tempList = new List<GridLocation>(burstLocationList);
            burstLocationList.Clear();
            yield return waitForHalfSecond;
            for (int i = 0; i < burstLocationLength; i++)
            {
                if (i == (burstLocationLength - 1))
                {
                    burstReady = true;
                }
                // Earlier bursts in the loop only add to burstLocationList; the last one starts
                // the next NextPhase.
                BurstCell(tempList[i].row, tempList[i].column);
            }
            // Only waves of three or more cells count toward maxBurst.
            if (burstLocationLength > 2 && maxBurst < burstLocationLength)
            {
                maxBurst = burstLocationLength;
            }
        }
        else
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AtomBlast");
            CellBurstShake();
            yield return waitForHalfSecond;
            burstReady = true;
            MoveToNextPlayer();
        }
    }
}
