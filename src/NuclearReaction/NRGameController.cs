/*
 * Runs a chain-reaction board game on a 10×6 grid for local and real-time online matches: it
 * builds the board and the player panels, accepts placements, resolves cascading bursts in timed
 * waves, rotates turns and detects the winner. A placement arrives through GridClicked or, online,
 * through PlayerTurnRecieved, and both reach PlayerMoved, which either ends the turn through
 * MoveToNextPlayer or bursts the cell. Overflow from a burst is recorded by AddBurstAtom, animated
 * by CheckMovement and spread wave by wave by NextPhase until no full cell remains. gridLayout
 * holds the logical state and cellDictionary the matching cell views, and every change must touch
 * both. Online peers keep the same move order through currentTurnID, which every client advances
 * once per applied move.
 */
using DarkTonic.MasterAudio;
using DoozyUI;
using EZObjectPools;
using GameSparks.RT;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NuclearReaction
{
	public class NRGameController : MonoBehaviour
	{
		#region Declarations
		/// <summary>
		/// Row/column key for cellDictionary and the burst list; as a struct it is compared by
		/// value, so a freshly built GridLocation finds the cell stored at startup.
		/// </summary>
		private struct GridLocation
		{
			internal int row;
			internal int column;

			internal GridLocation(int newRow, int newColumn)
			{
				row = newRow;
				column = newColumn;
			}
		}

		/// <summary>
		/// One move received from a peer: the turn ID it was made on, the sender, and the target
		/// cell. Kept so a move that arrives before its turn can be applied later.
		/// </summary>
		private struct TurnInformation
		{
			internal int turnID;
			internal int playerTurnNumber;
			internal int row;
			internal int column;

			internal TurnInformation(int newTurnID, int newPlayerTurnNumber, int newRow, int newColumn)
			{
				turnID = newTurnID;
				playerTurnNumber = newPlayerTurnNumber;
				row = newRow;
				column = newColumn;
			}
		}

		/// <summary>
		/// One atom moved by a burst, from the bursting cell to a neighbour; CheckMovement replays
		/// these as visual moves.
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
		/// Logical state of one grid cell: the owning player number (0 means empty), the atoms it
		/// holds, and the count at which it bursts.
		/// </summary>
		private struct CellInfo
		{
			internal int player;
			internal int currentValue;
			internal int maxValue;
		}

		public bool maxoutCells;
		public bool debugGame;
		public bool debugLog;
		public bool testingMultiplayer;

		public GameplayPlayerPanelManager[] playerPanels;
		public MessagingDetails messagingDetails;
		public FlagDetails flagDetails;
		public AvatarDetails avatarDetails;
		public PlayerDetails playerDetails;
		public GameDetails gameDetails;
		public CellDetails cellDetails;
		public TextEffectManager textEffectManager;

		public TextMeshProUGUI[] popupText;
		public GameObject[] messageButtonGO;
		public GameObject SfxSoundGroup;
		public Vector3[] emojiPositions;
		public GameObject cellPrefab;
		public GameObject cellHolderPrefab;
		public Transform gameboard;
		public PlayerInfoManager infoManager;
		public RectTransform gameplayPanel;
		public TextMeshProUGUI connectingPlayerText;
		public TextMeshProUGUI TempText;
		public RectTransform gameOverPanel;
		public ParticleSystem winningParticleSystem;
		public TextMeshProUGUI gameOverTitleText;
		public RawImage screenshotImage;
		/// <summary>
		/// Seconds the current player gets before StartWaitTimmer runs out.
		/// </summary>
		public const float playerWaitTime = 15;
		public ScreenshotDetails[] screenshotDetails;
		public RawImage screenshotShareImage;
		public ScreenshotManager screenshotManager;

		/// <summary>
		/// 1-based number of the player whose turn it is; wraps from totalPlayers back to 1 in
		/// MoveToNextPlayer.
		/// </summary>
		internal int currentPlayer = 1;
		internal int totalPlayers = 2;
		internal bool gameOver = false;
		/// <summary>
		/// Set when a placement starts and cleared only in MoveToNextPlayer, so clicks are ignored
		/// until a whole chain reaction has finished.
		/// </summary>
		private bool moveInProgress = false;
		internal int maxBurst;
		internal int maxCell;
		internal int highestMaxAtoms;
		private bool customScreenshot = false;
		private int currentMaxAtoms;
		private int currentTurnNumber = 0;
		/// <summary>
		/// Count of moves applied so far. It is sent with each local move and compared with
		/// incoming moves so that every peer applies moves in the same order.
		/// </summary>
		private int currentTurnID;

		private bool allPlayersConnected = false;
		private bool[] playerConnected;
		private bool[] playerAtomsExists;
		private int totalGameTime = 0;
		private bool isGameTimerRunning = false;
		private int gridMaxRow = 10;
		private int gridMaxColumn = 6;
		/// <summary>
		/// Logical board, indexed [row, column]; its size must match gridMaxRow and gridMaxColumn.
		/// </summary>
		private CellInfo[,] gridLayout = new CellInfo[10, 6];
		/// <summary>
		/// One pool per atom type, in the order of cellDetails.atomDetails, filled in
		/// InitializePooling.
		/// </summary>
		internal List<EZObjectPool> atomPool = new List<EZObjectPool>();
		internal List<EZObjectPool> blastPool = new List<EZObjectPool>();
		/// <summary>
		/// Cells that reached their burst count during the current wave; NextPhase takes and clears
		/// the list to run the next wave.
		/// </summary>
		private List<GridLocation> burstLocationList = new List<GridLocation>();
		/// <summary>
		/// Atom moves recorded by AddBurstAtom and not yet animated; CheckMovement drains it.
		/// </summary>
		private List<GridMovementLocation> addAtomMovementList = new List<GridMovementLocation>();
		private Dictionary<GridLocation, NRCellController> cellDictionary = new Dictionary<GridLocation, NRCellController>();

		internal bool initializeGameCalled = false;
		/// <summary>
		/// True when the next BurstCell may start a NextPhase. NextPhase clears it and sets it
		/// again just before the last burst of a wave, so each wave starts exactly one follow-up
		/// wave.
		/// </summary>
		private bool burstReady = true;
		private int inProgressPlayerTurnIndex;
		/// <summary>
		/// True until the turn order first wraps back to player 1. During that round nobody can be
		/// defeated or win, because some players have not placed yet.
		/// </summary>
		private bool roundOne = true;

		private List<int> totalCellsCaptured = new List<int>();
		private System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

		/// <summary>
		/// Every move received from peers, in arrival order; entries are never removed.
		/// </summary>
		private List<TurnInformation> turnInformation = new List<TurnInformation>();
		/// <summary>
		/// Maps a player's turn number to that player's index in gameDetails.playerDetails.
		/// </summary>
		private Dictionary<int, int> PanelTurnIndexDict = new Dictionary<int, int>();

		/// <summary>
		/// Shared wait objects reused by every coroutine, so waiting does not allocate a new one
		/// each time.
		/// </summary>
		internal static readonly WaitForSeconds waitForHalfSecond = new WaitForSeconds(0.5f);
		internal static readonly WaitForSeconds waitForQuaterSecond = new WaitForSeconds(0.25f);
		internal static readonly Vector3 zeroVector = new Vector3(0, 0, 0);
		internal static readonly Quaternion identityQuaternion = Quaternion.identity;

		private int hostDetailPosition = -1;
		/// <summary>
		/// Index into playerDetails of the next player to place on a panel; it starts at the local
		/// player so the local player lands on panel 0.
		/// </summary>
		private int currentPanelIndex = -1;
		private float pitchIncrement;
		private List<GameObject> atomList = new List<GameObject>();

		private List<GridLocation> tempList;
		private Coroutine timmerCoroutine;

		/// <summary>
		/// Static, so the value is shared by all instances and outlives this object; Update uses it
		/// to choose what Escape closes.
		/// </summary>
		public static CurrentOpenPanel currentMenuPosition;
		public enum CurrentOpenPanel { Gameplay, SelectScreenshot, ShareScreenshot, PlayerInto, SceneLoader, GameOver, Messenger, Emoticon};
		#endregion

		#region Test
		/// <summary>
		/// Fills gameDetails with four test players, makes the local player number 3, and switches
		/// to local multiplayer so the online panel layout can be tried offline.
		/// </summary>
		private void TestingMultiplayerPanel()
		{
			int localPlayer = 3;
			gameDetails.myID = localPlayer;
			gameDetails.myTurnNumber = localPlayer;
			gameDetails.playerDetails.Clear();
			gameDetails.AddPlayer(1, "Avery", 0, 0, 5, 3, 1);
			gameDetails.AddPlayer(2, "Blake", 1, 0, 6, 4, 2);
			gameDetails.AddPlayer(3, "Casey", 2, 0, 7, 5, 3);
			gameDetails.AddPlayer(4, "Devon", 3, 0, 8, 6, 4);

			gameDetails.gameType = GameDetails.GameType.LocalMultiplayer;
		}
		#endregion

		#region Common Initializations

		/// <summary>
		/// The game-type switch needs the player arrays that CommonInit sizes. Local games start at
		/// once, online games wait for peers, and the computer mode starts nothing here.
		/// </summary>
		private void Awake()
		{
			if (testingMultiplayer)
			{
				TestingMultiplayerPanel();
			}

			CommonInit();

			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Computer:

					break;

				case GameDetails.GameType.LocalMultiplayer:
					InitializeGame();
					break;

				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					OnlineInit();
					break;
			}

			if (NRSettingMenu.IsSoundActive)
			{
				SfxSoundGroup.SetActive(true);
			}
			else
			{
				SfxSoundGroup.SetActive(false);
			}
		}

		/// <summary>
		/// Counts whole seconds of play for analytics. It runs until StopGameTime clears the flag,
		/// and ends after the next one-second wait.
		/// </summary>
		IEnumerator CalculateGameTime()
		{
			totalGameTime = 0;
			isGameTimerRunning = true;
			while (isGameTimerRunning)
			{
				yield return new WaitForSeconds(1);
				totalGameTime++;
			}
		}

		void StopGameTime()
		{
			isGameTimerRunning = false;
		}

		/// <summary>
		/// Sizes the per-player flag arrays from the current player list; TestingMultiplayerPanel
		/// must run first when used, since it replaces that list.
		/// </summary>
		void CommonInit()
		{
			totalPlayers = gameDetails.playerDetails.Count;
			playerAtomsExists = new bool[totalPlayers];
			for (int i = 0; i < totalPlayers; i++)
			{
				playerAtomsExists[i] = false;
			}

			playerConnected = new bool[totalPlayers];
			for (int i = 0; i < totalPlayers; i++)
			{
				playerConnected[i] = false;
			}
		}

		/// <summary>
		/// Announces this client, marks itself connected, then starts polling and the 10-second
		/// connection deadline.
		/// </summary>
		void OnlineInit()
		{
			SendGameConnected();
			SetPlayerConnection(gameDetails.myID, true);
			CheckPlayersConnected();
		}

		void CheckPlayersConnected()
		{
			connectingPlayerText.enabled = true;
			// Started by name so InitializationTimmer can stop it with StopCoroutine(string),
			// which only works on coroutines started by name.
			StartCoroutine("IsPeersConnected");
			StartCoroutine(InitializationTimmer());
		}

		/// <summary>
		/// Called when another component reports that every peer has joined. Setting
		/// allPlayersConnected also ends the IsPeersConnected loop, which calls InitializeGame
		/// again; initializeGameCalled turns that second call into a no-op.
		/// </summary>
		public void AllPlayersConnected()
		{
			allPlayersConnected = true;
			for (int i = 0; i < totalPlayers; i++)
			{
				playerConnected[i] = true;
			}
			connectingPlayerText.enabled = false;
			InitializeGame();
		}

		/// <summary>
		/// Checks twice a second whether every player has reported in, and resends GameConnected on
		/// each check while anyone is missing. Once all have joined, it tells the peers and starts
		/// the game.
		/// </summary>
		IEnumerator IsPeersConnected()
		{
			while (!allPlayersConnected)
			{
				allPlayersConnected = true;
				for (int i = 0; i < totalPlayers; i++)
				{
					if (!playerConnected[i])
					{
						allPlayersConnected = false;
						SendGameConnected();
					}
				}

				yield return waitForHalfSecond;
			}

			GameSparksManager.Instance().GetRTSession().SendData((int)NuclearReaction.gameplayConstants.AllPlayerConnectedInGame, GameSparks.RT.GameSparksRT.DeliveryIntent.RELIABLE, null);

			InitializeGame();
			connectingPlayerText.enabled = false;
		}

		public void PlayerConnectedToGameRoom(int peerID)
		{
			SetPlayerConnection(peerID, true);
		}

		/// <summary>
		/// Player IDs not found in gameDetails give -1 and are ignored. Only a disconnect also
		/// clears the player's IsActive flag.
		/// </summary>
		void SetPlayerConnection(int playerID, bool isConnected)
		{
			int index = gameDetails.FindPlayerWithID(playerID);
			if (index != -1)
			{
				Debug.Log(playerID + " Player Connected");
				playerConnected[index] = isConnected;

				if (!isConnected)
				{
					gameDetails.playerDetails[gameDetails.FindPlayerWithID(playerID)].IsActive = isConnected;
				}
			}
		}

		public void SendGameConnected()
		{
			Debug.Log(gameDetails.myID + " Player Connected Request Send");
			GameSparksManager.Instance().GetRTSession().SendData((int)NuclearReaction.gameplayConstants.GameConnected, GameSparks.RT.GameSparksRT.DeliveryIntent.RELIABLE, null);
		}

		/// <summary>
		/// Sends the move with the turn ID from before PlayerMoved increments it, so it matches the
		/// receiving peer's currentTurnID.
		/// </summary>
		void SendTurnInfo(int row, int columb)
		{
			using (RTData data = RTData.Get())
			{
				data.SetInt((int)NuclearReaction.gameplayConstants.RowValue, row);
				data.SetInt((int)NuclearReaction.gameplayConstants.ColumnValue, columb);
				data.SetInt((int)NuclearReaction.gameplayConstants.TurnID, currentTurnID);

				GameSparksManager.Instance().GetRTSession().SendData((int)NuclearReaction.gameplayConstants.PlayerTurn, GameSparks.RT.GameSparksRT.DeliveryIntent.RELIABLE, data);
			}
		}

		/// <summary>
		/// Applies a peer's move when its turn ID is the one expected. Otherwise it replays any
		/// stored move whose ID now matches, which covers moves that arrived out of order.
		/// </summary>
		public void PlayerTurnRecieved(GameSparks.RT.RTPacket _message)
		{
			int row = _message.Data.GetInt((int)NuclearReaction.gameplayConstants.RowValue).Value;
			int columb = _message.Data.GetInt((int)NuclearReaction.gameplayConstants.ColumnValue).Value;
			int tempTurnID = _message.Data.GetInt((int)NuclearReaction.gameplayConstants.TurnID).Value;

			// Drops coordinates outside the 10×6 board before anything indexes gridLayout.
			if (row < 0 || row >= gridMaxRow || columb < 0 || columb >= gridMaxColumn)
			{
				Debug.Log("Turn Ignored, Cell Out Of Grid: " + row + "," + columb);
				return;
			}

			// Stored before the turn check, so a move that comes early is kept for the replay loop
			// below.
			turnInformation.Add(new TurnInformation(tempTurnID, _message.Sender, row, columb));

			Debug.Log("Current Turn ID: " + currentTurnID + "\n Turn ID Recieved: " + tempTurnID);
			// A matching move is still refused if the cell belongs to another player, as for local
			// clicks.
			if (currentTurnID == tempTurnID)
			{
				if (gridLayout[row, columb].player != currentPlayer && gridLayout[row, columb].player != 0)
				{
					Debug.Log("Turn Ignored, Cell Occupied By " + gridLayout[row, columb].player + " Current Player ID: " + currentPlayer);
					return;
				}
				PlayerMoved(row, columb);
			}
			else
			{
				// PlayerMoved raises currentTurnID, so later entries whose ID matches the new
				// value are applied in the same pass. For example, stored moves with IDs 7 then 8,
				// while currentTurnID is 7, are both applied in order.
				for (int i = 0; i < turnInformation.Count; i++)
				{
					if (turnInformation[i].turnID == currentTurnID)
					{
						PlayerMoved(turnInformation[i].row, turnInformation[i].column);
					}
				}
			}
		}

		/// <summary>
		/// Shows the received quick message on the sender's panel; a missing message number falls
		/// back to 0.
		/// </summary>
		public void MessageRecieved(GameSparks.RT.RTPacket _message)
		{
			StartCoroutine(ShowText(gameDetails.playerDetails[gameDetails.FindPlayerWithID(_message.Sender)].panelPosition, _message.Data.GetInt((int)NuclearReaction.gameplayConstants.SmileyNumber).GetValueOrDefault()));
		}

		/// <summary>
		/// Flies the emoji from the sender's panel to the target player's panel, as seen on this
		/// client's layout.
		/// </summary>
		public void EmojiRecieved(GameSparks.RT.RTPacket _message)
		{
			Debug.Log("Initial Panel Position: " + gameDetails.playerDetails[gameDetails.FindPlayerWithID(_message.Sender)].panelPosition
				+ "\n Final Panel Position: " + gameDetails.playerDetails[gameDetails.FindPlayerWithID(_message.Data.GetInt((int)NuclearReaction.gameplayConstants.SmileyPlayerID).GetValueOrDefault())].panelPosition 
				+ "\n Emoji Index: " + _message.Data.GetInt((int)NuclearReaction.gameplayConstants.SmileyNumber).GetValueOrDefault());
			StartCoroutine(LerpEmoji(gameDetails.playerDetails[gameDetails.FindPlayerWithID(_message.Sender)].panelPosition, gameDetails.playerDetails[gameDetails.FindPlayerWithID(_message.Data.GetInt((int)NuclearReaction.gameplayConstants.SmileyPlayerID).GetValueOrDefault())].panelPosition, _message.Data.GetInt((int)NuclearReaction.gameplayConstants.SmileyNumber).GetValueOrDefault()));
		}

		/// <summary>
		/// Connection deadline: after 10 seconds without every peer, polling stops, the player is
		/// told, and the match is left.
		/// </summary>
		IEnumerator InitializationTimmer()
		{
			yield return new WaitForSeconds(10);

			if (!allPlayersConnected)
			{
				StopCoroutine("IsPeersConnected");
				infoManager.DisplayInfo("Opponents Didnt Connect", "Not All Players Connected.\nReturning to Main Menu",
											"Continue", PlayerInfoManager.PlayerOptions.PlayerLeft);
				GameSparksManager.Instance().LeaveMatch();
			}
		}

		public void PlayerDisconnected()
		{
			if (!gameOver)
			{
				infoManager.DisplayInfo("No Internet Connected", ":-(",
										"Quit", PlayerInfoManager.PlayerOptions.PlayerDisconnected);
			}
		}

		public void PlayerDisconnectedFromRoom()
		{
			if (!gameOver)
			{
				infoManager.DisplayInfo("Opponent Left", "All Opponents have left the game",
										"Continue", PlayerInfoManager.PlayerOptions.PlayerLeft);
			}
		}

		/// <summary>
		/// Shows the same notice as PlayerDisconnectedFromRoom; PlayerDefeated calls it when only
		/// one peer is left.
		/// </summary>
		internal void OpponentLeft()
		{
			if (!gameOver)
			{
				infoManager.DisplayInfo("Opponent Left", "All Opponents have left the game",
										"Continue", PlayerInfoManager.PlayerOptions.PlayerLeft);
			}
		}

		/// <summary>
		/// Only the online modes show the disconnect notice and leave the room.
		/// </summary>
		void CheckDisconnectedPlayer()
		{
			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					PlayerDisconnected();
					SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.LeaveRoom();
					break;
			}
		}
		#endregion

		#region Initialize Game
		/// <summary>
		/// Runs once, whichever path calls it first. totalCellsCaptured needs one slot per player
		/// before CheckGrids indexes it, and the pools and grid must exist before the board is
		/// shown.
		/// </summary>
		private void InitializeGame()
		{
			if (!initializeGameCalled)
			{
				initializeGameCalled = true;

				for (int i = 0; i < totalPlayers; i++)
				{
					totalCellsCaptured.Add(0);
				}

				InitializePooling();
				InitializeGrid();
				StartCoroutine(ShowGameplay());

				if (maxoutCells)
				{
					StartCoroutine(MaxCell());
				}
			}
		}

		/// <summary>
		/// Builds the turn-number-to-index map and looks up the local player's index, so
		/// SetupMultiplayerPanels starts from that player.
		/// </summary>
		void AddPlayerTurn()
		{
			for (int i = 0; i < gameDetails.playerDetails.Count; i++)
			{
				PanelTurnIndexDict.Add(gameDetails.playerDetails[i].turnNumber, i);
			}
			hostDetailPosition = gameDetails.myTurnNumber;

			if (hostDetailPosition != -1)
			{
				PanelTurnIndexDict.TryGetValue(hostDetailPosition, out currentPanelIndex);
				Debug.Log("Current Player Index 1: " + currentPanelIndex);
				if (currentPanelIndex == -1)
				{
					Debug.LogError("Player Turn Dict Didnt Return Current Turn Value");
				}
				else
				{
					Debug.Log("Host Initial Index Position: " + currentPanelIndex);
				}
			}
		}

		/// <summary>
		/// Places players on panels in list order, starting at the local player and wrapping at
		/// totalPlayers. With 4 players and the local player at index 2, panels 0–3 get players 2,
		/// 3, 0, 1, so the local player is always on panel 0.
		/// </summary>
		void SetupMultiplayerPanels(int index)
		{
			if (currentPanelIndex == totalPlayers)
			{
				currentPanelIndex = 0;
			}
			gameDetails.playerDetails[currentPanelIndex].panelPosition = index;
			playerPanels[index].SetPanelwithAvatar(gameDetails.playerDetails[currentPanelIndex].playerName, gameDetails.GetPanelColor(currentPanelIndex + 1), avatarDetails.avatarSprite[gameDetails.playerDetails[currentPanelIndex].playerAvatar], flagDetails.flags[gameDetails.playerDetails[currentPanelIndex].playerCountryCode].flagSprite, gameDetails.playerDetails[currentPanelIndex].playerId);

			currentPanelIndex++;
		}

		/// <summary>
		/// Reveals the gameplay UI step by step: the panels a quarter second apart, then the board.
		/// After that it tints the grid for the first player and starts the turn timer (online
		/// only) and the game clock.
		/// </summary>
		IEnumerator ShowGameplay()
		{
			gameplayPanel.localPosition = zeroVector;
			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Computer:
				case GameDetails.GameType.LocalMultiplayer:
					if (testingMultiplayer)
					{
						AddPlayerTurn();
					}
					break;
				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					AddPlayerTurn();
					break;
			}

			// The local non-test path puts player i on panel i, while the online and test paths
			// rotate the order through SetupMultiplayerPanels.
			for (int i = 0; i < totalPlayers; i++)
			{
				switch (gameDetails.gameType)
				{
					case GameDetails.GameType.Computer:

						break;

					case GameDetails.GameType.LocalMultiplayer:

						if (!testingMultiplayer)
						{
							playerPanels[i].SetPanel(gameDetails.playerDetails[i].playerName, gameDetails.GetPanelColor(i + 1));
							gameDetails.playerDetails[i].panelPosition = i;
						}
						else
						{
							SetupMultiplayerPanels(i);
						}

						break;

					case GameDetails.GameType.Online:
					case GameDetails.GameType.PlayWithFriends:
						SetupMultiplayerPanels(i);
						break;
				}

				// The panel contents are set before the wait, so each panel is filled before
				// UIManager shows it.
				yield return waitForQuaterSecond; //0.25
				UIManager.ShowUiElement("PlayerPanel" + (i + 1).ToString(), "Gameplay");

				if (debugGame)
				{
					Debug.Log("Player Panel Created" + (i + 1).ToString());
				}
			}

			yield return waitForHalfSecond;
			UIManager.ShowUiElement("GameBoard", "Gameplay");
			yield return waitForHalfSecond;

			ChangeGridColor();

			// Only online games have a per-turn timer.
			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					SetNewPlayerTimer();
					break;
			}

			StartCoroutine(CalculateGameTime());
		}

		/// <summary>
		/// Shakes all cameras once for each burst wave.
		/// </summary>
		void CellBurstShake()
		{
			Thinksquirrel.CShake.CameraShake.ShakeAll(Thinksquirrel.CShake.CameraShake.ShakeType.CameraMatrix, 10, Vector3.one, new Vector3(0.4f, 0.1f, 0.2f), 0.1f, 30, 1, 2);
		}

		public void ShowWinnerMenu()
		{
			StartCoroutine(ShowWinner());
		}

		public void AddEverplayDetails()
		{
		}

		/// <summary>
		/// Plays the end-of-game sequence. The game clock is stopped first so analytics get the
		/// final time, and a screenshot is taken before the gameplay UI is hidden.
		/// </summary>
		internal IEnumerator ShowWinner()
		{
			StopGameTime(); //Stop time when game ends

			connectingPlayerText.enabled = false;
			yield return new WaitForSeconds(0.25f);

			screenshotManager.TakeScreenshot(3);

			yield return new WaitForSeconds(0.25f);

			yield return waitForHalfSecond;

			// currentPlayer is the winner, because CheckGameOver only ends the game when
			// currentPlayer owns every occupied cell, and PlayerDefeated sets it to the local
			// player.
			gameOverTitleText.text = gameDetails.playerDetails[gameDetails.FindPlayerWithID(currentPlayer)].playerName + " Wins!";
			gameOverPanel.localPosition = zeroVector;
			UIManager.HideUiElement("PlayerPanel1", "Gameplay");
			UIManager.HideUiElement("PlayerPanel2", "Gameplay");
			UIManager.HideUiElement("PlayerPanel3", "Gameplay");
			UIManager.HideUiElement("PlayerPanel4", "Gameplay");
			UIManager.HideUiElement("GameBoard", "Gameplay");
			UIManager.HideUiElement("TextEffectPanel", "Gameplay");
			yield return new WaitForSeconds(0.25f);
			yield return waitForHalfSecond;

			MasterAudio.StopAllPlaylists();
			// Local games always report a non-win to analytics. Online, a win is reported only
			// when the winner's ID is the local player's ID.
			if (gameDetails.gameType == GameDetails.GameType.LocalMultiplayer)
			{
				AnalyticsManager.Instance().GameCompleted(gameDetails.gameType, gameDetails.totalPlayerCount, currentTurnID, totalGameTime, false);
				MasterAudio.PlaySoundAndForget("FanWin");
			}
			else if (gameDetails.playerDetails[gameDetails.FindPlayerWithID(currentPlayer)].playerId == gameDetails.myID)
			{
				MasterAudio.PlaySoundAndForget("FanWin");
				AnalyticsManager.Instance().GameCompleted(gameDetails.gameType, gameDetails.totalPlayerCount, currentTurnID, totalGameTime, true);
			}
			else
			{
				AnalyticsManager.Instance().GameCompleted(gameDetails.gameType, gameDetails.totalPlayerCount, currentTurnID, totalGameTime, false);
				MasterAudio.PlaySoundAndForget("DrumRoll");
			}

			UIManager.ShowUiElement("FirstStar", "EndGame");
			yield return waitForQuaterSecond;
			UIManager.ShowUiElement("SecondStar", "EndGame");
			yield return waitForQuaterSecond;
			UIManager.ShowUiElement("ThirdStar", "EndGame");
			yield return waitForQuaterSecond;
			winningParticleSystem.Play();
			UIManager.ShowUiElement("TitlePanel", "EndGame");
			yield return waitForQuaterSecond;
			StartCoroutine(screenshotManager.DisplayScreenshots());
			UIManager.ShowUiElement("ScreenshotPanel", "EndGame");
			yield return waitForQuaterSecond;
			if(NRSettingMenu.IsEverplayActive)
			{
				UIManager.ShowUiElement("PlayRecordingButton", "EndGame");
			}
			UIManager.ShowUiElement("ScreenshotButton", "EndGame");
			yield return waitForQuaterSecond;
			UIManager.ShowUiElement("ContinueButton", "EndGame");
		}

		/// <summary>
		/// Debug fill after a 2-second delay: every cell gets one atom fewer than its burst count,
		/// owned by player 1, one cell per frame, so the next placement sets off a board-wide
		/// chain.
		/// </summary>
		IEnumerator MaxCell()
		{
			yield return new WaitForSeconds(2);
			for (int row = 0; row < gridMaxRow; row++)
			{
				for (int column = 0; column < gridMaxColumn; column++)
				{
					cellDictionary.TryGetValue(new GridLocation(row, column), out NRCellController gridCellScript);

					gridCellScript.SetCell(row, column, gridLayout[row, column].maxValue);
					gridLayout[row, column].currentValue = (gridLayout[row, column].maxValue - 1);
					gridLayout[row, column].player = 1;
					gridCellScript.AddAtom(gridLayout[row, column].maxValue - 1, 0, 0);

					yield return null;
				}
			}
		}
		#endregion

		#region Pooling
		/// <summary>
		/// Pool size per atom type is 20 times the number of players using that type. For example,
		/// two players both on type 1 give type 1 pools of 40 and size 0 for every other type.
		/// </summary>
		void InitializePooling()
		{
			int playerCount = gameDetails.playerDetails.Count;
			int totalAtomTypes = cellDetails.atomDetails.Length;

			int[] atomPoolingValue = new int[totalAtomTypes];
			for (int i = 0; i < totalAtomTypes; i++)
			{
				atomPoolingValue[i] = 0;
			}

			// Each player's atomType indexes atomPoolingValue, so it must be below
			// cellDetails.atomDetails.Length.
			for (int i = 0; i < playerCount; i++)
			{
				atomPoolingValue[gameDetails.playerDetails[i].atomType] += 20;
			}

			for (int i = 0; i < totalAtomTypes; i++)
			{
				atomPool.Add(EZObjectPool.CreateObjectPool(cellDetails.atomDetails[i].atomPrefab, cellDetails.atomDetails[i].atomPrefab.name, atomPoolingValue[i], true, true, false));
				blastPool.Add(EZObjectPool.CreateObjectPool(cellDetails.atomDetails[i].blastPrefab, cellDetails.atomDetails[i].blastPrefab.name, atomPoolingValue[i], true, true, false));
			}
		}
		#endregion

		#region Grid Functions

		/// <summary>
		/// Creates one holder object per row under gameboard and one cell per column inside it, and
		/// registers each cell view under its location.
		/// </summary>
		void InitializeGrid()
		{
			GameObject tempRow = null;
			GameObject tempColumn = null;

			for (int row = 0; row < gridMaxRow; row++)
			{
				tempRow = Instantiate(cellHolderPrefab, gameboard);
				for (int column = 0; column < gridMaxColumn; column++)
				{
					tempColumn = Instantiate(cellPrefab, tempRow.transform);
					cellDictionary.Add(new GridLocation(row, column), tempColumn.GetComponent<NRCellController>());

					gridLayout[row, column].currentValue = 0;
					gridLayout[row, column].player = 0;
					// The burst count equals the number of orthogonal neighbours: 2 in the
					// corners, 3 on the edges, 4 inside. A full cell then sends exactly one atom
					// to each neighbour.
					if (row == 0 || row == gridMaxRow - 1)
					{
						if (column == 0 || column == gridMaxColumn - 1)
						{
							gridLayout[row, column].maxValue = 2;
						}
						else
						{
							gridLayout[row, column].maxValue = 3;
						}
					}
					else if (column == 0 || column == gridMaxColumn - 1)
					{
						gridLayout[row, column].maxValue = 3;
					}
					else
					{
						gridLayout[row, column].maxValue = 4;
					}

					cellDictionary.TryGetValue(new GridLocation(row, column), out NRCellController gridCellScript);
					gridCellScript.SetCell(row, column, gridLayout[row, column].maxValue);
				}
			}
		}
		#endregion

		#region Player Movement
		/// <summary>
		/// Entry point for a click on a cell. A move is taken only when the game is running, no
		/// move is in progress, and the cell is empty or already belongs to the current player.
		/// </summary>
		internal void GridClicked(int row, int column)
		{
			Debug.Log("Grid Click");
			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Computer:

					break;

				case GameDetails.GameType.LocalMultiplayer:
					if (!gameOver && !moveInProgress && (gridLayout[row, column].player == currentPlayer || gridLayout[row, column].player == 0))
					{
						moveInProgress = true;
						PlayerMoved(row, column);
					}
					else if (gameOver)
					{
						Debug.Log("Game Over");
					}
					else if (gridLayout[row, column].player != currentPlayer || gridLayout[row, column].player != 0)
					{
						Debug.Log("Cell Occupied");
					}
					break;

				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					Debug.Log("Current Player: " + currentPlayer + "\n My Turn Number: " + gameDetails.myTurnNumber);
					// Online, only the client whose turn number equals currentPlayer may move.
					if (gameDetails.myTurnNumber == currentPlayer && !gameOver && !moveInProgress && (gridLayout[row, column].player == currentPlayer || gridLayout[row, column].player == 0))
					{
						// The move is sent before it is applied locally, so the packet carries the
						// turn ID from before PlayerMoved increments it.
						moveInProgress = true;

						SendTurnInfo(row, column);
						PlayerMoved(row, column);
					}
					else if (gameOver)
					{
						Debug.Log("Game Over");
					}
					else if (gridLayout[row, column].player != currentPlayer || gridLayout[row, column].player != 0)
					{
						Debug.Log("Cell Occupied By " + gridLayout[row, column].player + " Current Player ID: " + currentPlayer);
					}
					break;
			}
		}

		void ClearCellValue(int row, int column)
		{
			gridLayout[row, column].currentValue = 0;
			gridLayout[row, column].player = 0;
		}

		/// <summary>
		/// Adds one atom for the current player. If the cell is still below its burst count the
		/// turn ends here; otherwise the burst chain takes over and MoveToNextPlayer runs when it
		/// finishes.
		/// </summary>
		void PlayerMoved(int row, int column)
		{
			inProgressPlayerTurnIndex = gameDetails.FindPlayerWithID(currentPlayer);

			gridLayout[row, column].player = currentPlayer;
			gridLayout[row, column].currentValue++;

			cellDictionary.TryGetValue(new GridLocation(row, column), out NRCellController gridCellScript);
			gridCellScript.AddAtom(gridLayout[row, column].currentValue, gameDetails.playerDetails[inProgressPlayerTurnIndex].playerColor, gameDetails.playerDetails[inProgressPlayerTurnIndex].atomType);

			// Uses >= so a cell already over its count, for example after MaxCell, still bursts.
			if (gridLayout[row, column].currentValue >= gridLayout[row, column].maxValue)
			{
				// The pitch starts at -16 and rises by 2 with each bursting placement until
				// MoveToNextPlayer resets it.
				MasterAudio.PlaySoundAndForget("AtomBlast", 1, -16 + pitchIncrement);
				pitchIncrement += 2;

				textEffectManager.AddSeriesAtom();

				CellBurstShake();
				BurstCell(row, column);
			}
			else
			{
				MasterAudio.PlaySoundAndForget("AtomPlace");
				MoveToNextPlayer();
			}

			// Incremented after the move is resolved, on every client, which keeps peers' turn IDs
			// in step.
			currentTurnID++;
		}

		/// <summary>
		/// Moves one atom from a bursting cell to a neighbour and takes the neighbour for the
		/// current player, turning opponent cells into the current player's. The source loses its
		/// owner once empty.
		/// </summary>
		void AddBurstAtom(int initialRow, int initialColumn, int finalRow, int finalColumn)
		{
			gridLayout[initialRow, initialColumn].currentValue--;
			if (gridLayout[initialRow, initialColumn].currentValue <= 0)
			{
				gridLayout[initialRow, initialColumn].player = 0;
			}
			gridLayout[finalRow, finalColumn].currentValue++;
			gridLayout[finalRow, finalColumn].player = currentPlayer;

			addAtomMovementList.Add(new GridMovementLocation(initialRow, initialColumn, finalRow, finalColumn));
			// Uses == so a cell is queued only once, when it first becomes full. More atoms
			// arriving later in the same wave do not queue it again.
			if (gridLayout[finalRow, finalColumn].currentValue == gridLayout[finalRow, finalColumn].maxValue)
			{
				burstLocationList.Add(new GridLocation { row = finalRow, column = finalColumn });
			}

			if (debugGame)
			{
				Debug.Log("Cell Moved from " + initialRow + "," + initialColumn + " to " + finalRow + "," + finalColumn);
				Debug.Log("Cell Value " + initialRow + "," + initialColumn + " = " + gridLayout[initialRow, initialColumn].currentValue);
				Debug.Log("Cell Value " + finalRow + "," + finalColumn + " = " + gridLayout[finalRow, finalColumn].currentValue);
				Debug.Log("Burst Location Count" + burstLocationList.Count);
				Debug.Log("Movement List Count" + addAtomMovementList.Count);
			}
		}

		/// <summary>
		/// Empties a full cell into each neighbour that exists. A corner cell (0,0) with 2 atoms
		/// sends one to (0,1) and one to (1,0) and ends empty.
		/// </summary>
		void BurstCell(int row, int column)
		{
			cellDictionary.TryGetValue(new GridLocation(row, column), out NRCellController gridCellScript);
			gridCellScript.BurstAtom(gameDetails.playerDetails[inProgressPlayerTurnIndex].playerColor);

			// The neighbour checks skip directions that leave the board, so an edge cell sends
			// fewer atoms.
			if (row != 0)
			{
				AddBurstAtom(row, column, row - 1, column);
			}

			if (column != 0)
			{
				AddBurstAtom(row, column, row, column - 1);
			}

			if (column != gridMaxColumn - 1)
			{
				AddBurstAtom(row, column, row, column + 1);
			}

			if (row != gridMaxRow - 1)
			{
				AddBurstAtom(row, column, row + 1, column);
			}

			// In debugGame mode the chain stops after each burst and DebugNextButton moves it on
			// by hand.
			if (!debugGame)
			{
				if (!gameOver)
				{
					if (burstReady)
					{
						StartCoroutine(NextPhase());
					}
					StartCoroutine(CheckMovement());
				}
				CheckGameOver();
			}
		}

		/// <summary>
		/// Manual step for debugGame mode; it does what BurstCell does after spreading atoms.
		/// </summary>
		public void DebugNextButton()
		{
			if (!gameOver)
			{
				if (burstReady)
				{
					StartCoroutine(NextPhase());
				}
				StartCoroutine(CheckMovement());
			}
			CheckGameOver();
		}

		/// <summary>
		/// Takes each recorded move, removes an atom object from the source cell view and hands it
		/// to the destination view in the current player's colour. All of it runs before the single
		/// yield.
		/// </summary>
		IEnumerator CheckMovement()
		{
			int addAtomMovementListLength = addAtomMovementList.Count;

			if (addAtomMovementListLength > 0)
			{
				atomList.Clear();

				for (int i = 0; i < addAtomMovementListLength; i++)
				{
					cellDictionary.TryGetValue(addAtomMovementList[i].inititalLocation, out NRCellController gridCellScript);
					atomList.Add(gridCellScript.RemoveAtomFromCell());
					cellDictionary.TryGetValue(addAtomMovementList[i].finalLocation, out gridCellScript);
					gridCellScript.AddBurstAtom(atomList[i], gameDetails.playerDetails[inProgressPlayerTurnIndex].playerColor);
				}

				addAtomMovementList.Clear();
			}

			yield return null;
		}

		/// <summary>
		/// Runs one wave: after half a second it bursts every cell queued by the last wave. If none
		/// was queued, it closes the chain and passes the turn.
		/// </summary>
		IEnumerator NextPhase()
		{
			int burstLocationLength = burstLocationList.Count;

			if (burstLocationLength > 0)
			{
				textEffectManager.AddBurstAtom(burstLocationLength);
				CellBurstShake();
				MasterAudio.PlaySoundAndForget("AtomBlast");
				textEffectManager.AddSeriesAtom();
				burstReady = false;
				// Copies the queue and clears it, so bursts in this wave add to a fresh queue for
				// the next one.
				tempList = new List<GridLocation>(burstLocationList);
				burstLocationList.Clear();
				yield return waitForHalfSecond;

				// Only the last burst sees burstReady set, so it alone starts the next NextPhase.
				// By then every burst in this wave has already filled the queue.
				for (int i = 0; i < burstLocationLength; i++)
				{
					if (i == burstLocationLength - 1)
					{
						burstReady = true;
					}
					BurstCell(tempList[i].row, tempList[i].column);
				}

				// maxBurst only records waves of three or more cells.
				if (burstLocationLength > 2)
				{
					if (maxBurst < burstLocationLength)
					{
						maxBurst = burstLocationLength;
					}
				}
			}
			else
			{
				MasterAudio.PlaySoundAndForget("AtomBlast");
				CellBurstShake();
				yield return waitForHalfSecond;

				burstReady = true;
				MoveToNextPlayer();
			}
		}

		/// <summary>
		/// Recounts ownership after a move: which players still have atoms, how many cells each
		/// owns, and how many atoms the current player holds. Players with none are marked
		/// defeated.
		/// </summary>
		void CheckGrids()
		{
			currentMaxAtoms = 0;
			for (int i = 0; i < totalPlayers; i++)
			{
				totalCellsCaptured[i] = 0;
			}

			int totalPlayerAtoms = playerAtomsExists.Length;
			for (int i = 0; i < totalPlayerAtoms; i++)
			{
				// During the first round every player counts as present, so a player who has not
				// placed yet is not marked defeated.
				if (roundOne)
				{
					if (gameDetails.gameType == GameDetails.GameType.Online || gameDetails.gameType == GameDetails.GameType.PlayWithFriends)
					{
						playerAtomsExists[i] = true;
					}
					else if (gameDetails.gameType == GameDetails.GameType.LocalMultiplayer || gameDetails.gameType == GameDetails.GameType.Computer)
					{
						playerAtomsExists[i] = true;
					}
				}
				else
				{
					playerAtomsExists[i] = false;
				}
			}

			for (int row = 0; row < gridMaxRow; row++)
			{
				for (int column = 0; column < gridMaxColumn; column++)
				{
					if (gridLayout[row, column].player != 0)
					{
						playerAtomsExists[gridLayout[row, column].player - 1] = true;
						totalCellsCaptured[gridLayout[row, column].player - 1]++;

						if (currentPlayer == gridLayout[row, column].player)
						{
							currentMaxAtoms += gridLayout[row, column].currentValue;
						}
					}
				}
			}

			// A player is defeated when no cell is owned by number i + 1; the flag is written to
			// playerDetails at the same index i.
			for (int i = 0; i < totalPlayerAtoms; i++)
			{
				if (!playerAtomsExists[i])
				{
					gameDetails.playerDetails[i].IsDefeated = true;
				}
			}

			// Records the current player's best board share, but only once it is above 5 cells.
			// highestMaxAtoms is the atom total at that moment.
			if (totalCellsCaptured[currentPlayer - 1] > maxCell)
			{
				if (totalCellsCaptured[currentPlayer - 1] > 5)
				{
					highestMaxAtoms = currentMaxAtoms;
					maxCell = totalCellsCaptured[currentPlayer - 1];
				}
			}

			if (debugLog)
			{
				for (int i = 0; i < totalPlayers; i++)
				{
					Debug.Log("Player " + i + " Cells : " + totalCellsCaptured[i]);
				}
			}
		}

		/// <summary>
		/// Handlers are subscribed while the object is enabled and removed in OnDisable, so a
		/// disabled controller receives no player events.
		/// </summary>
		void OnEnable()
		{
			GamePlayerDetials.PlayerDefeatTriggered += IsDefeatedListener;
			GamePlayerDetials.PlayerConnectionChanged += ConnectionListener;
		}

		void OnDisable()
		{
			GamePlayerDetials.PlayerDefeatTriggered -= IsDefeatedListener;
			GamePlayerDetials.PlayerConnectionChanged -= ConnectionListener;
		}

		/// <summary>
		/// A lost connection defeats an online opponent who is not already defeated. The local
		/// player's own disconnect only logs here.
		/// </summary>
		void ConnectionListener(int playerID, bool status)
		{
			Debug.Log("Connection Listener: " + playerID + " Player Status: " + status);
			if (!status)
			{
				int index = gameDetails.FindPlayerWithID(playerID);

				if (!gameDetails.playerDetails[index].IsDefeated)
				{
					switch (gameDetails.gameType)
					{
						case GameDetails.GameType.Online:
						case GameDetails.GameType.PlayWithFriends:
							if (gameDetails.myID == playerID)
							{
								Debug.Log("My Player Disconnected");
							}
							else
							{
								Debug.Log(playerID + " Disconnected");
								PlayerDefeated(index);
							}

							break;
					}

					Debug.Log(playerID + " Player Lost Connection");
				}
				else
				{
					Debug.Log(playerID + " Player Already Defeated");
				}
			}
			else
			{
				Debug.Log(playerID + " Player Connection Active Message");
			}
		}

		/// <summary>
		/// A defeat notice hides the player only while they are still marked active; a player
		/// already disconnected was handled by SetPlayerConnection.
		/// </summary>
		void IsDefeatedListener(int playerID, bool isDefeated)
		{
			Debug.Log("Connection Listener: " + playerID + " Player Defeated: " + isDefeated);
			if (isDefeated)
			{
				int index = gameDetails.FindPlayerWithID(playerID);

				if (gameDetails.playerDetails[index].IsActive)
				{
					switch (gameDetails.gameType)
					{
						case GameDetails.GameType.Computer:
						case GameDetails.GameType.LocalMultiplayer:

							break;

						case GameDetails.GameType.Online:
						case GameDetails.GameType.PlayWithFriends:
							break;
					}

					PlayerDefeated(index);
				}
				else
				{
					Debug.Log(playerID + " Player Already Disconnected");
				}
			}
			else
			{
				Debug.Log(playerID + " Player Not Defeated Message");
			}
		}

		/// <summary>
		/// playerPosition is an index into playerDetails. The player's flags are cleared and their
		/// panel is hidden using the panel number they were placed on.
		/// </summary>
		void PlayerDefeated(int playerPosition)
		{
			playerConnected[playerPosition] = false;
			playerAtomsExists[playerPosition] = false;
			int playerUIPosition = gameDetails.playerDetails[playerPosition].panelPosition;
			UIManager.HideUiElement("PlayerPanel" + (playerUIPosition + 1).ToString(), "Gameplay");

			if (GameSparksRTUnity.Instance.ActivePeers.Count == 1)
			{
				// The one player still connected wins.
				currentPlayer = gameDetails.myID;
				OpponentLeft();
			}
		}

		/// <summary>
		/// Returns true once the game is over. The game ends when, after the first round, no cell
		/// belongs to anyone other than currentPlayer; that check also starts ShowWinner.
		/// </summary>
		internal bool CheckGameOver()
		{

			if (!gameOver)
			{
				// No win is possible before every player has had a turn.
				if (roundOne)
				{
					return false;
				}

				for (int row = 0; row < gridMaxRow; row++)
				{
					for (int column = 0; column < gridMaxColumn; column++)
					{
						if (gridLayout[row, column].player != currentPlayer && gridLayout[row, column].player != 0)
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
		/// Tints every cell with the current player's grid colour to show whose turn it is.
		/// </summary>
		private void ChangeGridColor()
		{
			Color tempColor = gameDetails.GetGridColor(currentPlayer);
			foreach (KeyValuePair<GridLocation, NRCellController> kvp in cellDictionary)
			{
				kvp.Value.ChangeGridColor(tempColor);
			}

			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Computer:

					break;

				case GameDetails.GameType.LocalMultiplayer:
					break;

				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					break;
			}
		}
		#endregion

		/// <summary>
		/// Loads the main menu after 0.2 seconds, once the end-game UI has been told to hide.
		/// </summary>
		IEnumerator StartDelay()
		{
			yield return new WaitForSeconds(0.2f);
			bl_SceneLoaderUtils.GetLoader.LoadLevel("MainMenu");
		}

		/// <summary>
		/// Online games leave the match before the end-game UI is hidden and the menu scene is
		/// loaded.
		/// </summary>
		public void LoadMainMenu()
		{
			switch (gameDetails.gameType)
			{
				case GameDetails.GameType.Computer:
				case GameDetails.GameType.LocalMultiplayer:
					break;

				case GameDetails.GameType.Online:
				case GameDetails.GameType.PlayWithFriends:
					GameSparksManager.Instance().LeaveMatch();
					break;
			}

			UIManager.HideUiElement("FirstStar", "EndGame");
			UIManager.HideUiElement("SecondStar", "EndGame");
			UIManager.HideUiElement("ThirdStar", "EndGame");
			UIManager.HideUiElement("TitlePanel", "EndGame");
			UIManager.HideUiElement("ScreenshotPanel", "EndGame");
			if(NRSettingMenu.IsEverplayActive)
			{
				UIManager.HideUiElement("PlayRecordingButton", "EndGame");
			}
			UIManager.HideUiElement("ScreenshotButton", "EndGame");
			UIManager.HideUiElement("ContinueButton", "EndGame");
			winningParticleSystem.Stop();
			StartCoroutine(StartDelay());
		}

		#region Menu Functions
		public void ExitMenu()
		{
			Debug.Log("Exit Button Clicked");
			PlayerInfoManager.lastMenuInt = (int)CurrentOpenPanel.Gameplay;
			infoManager.DisplayInfo("Exit Game", "Do you want to exit game and go back to main menu?",
									"Exit", PlayerInfoManager.PlayerOptions.GoToMainMenu, (int)CurrentOpenPanel.Gameplay);
		}

		/// <summary>
		/// Ends a turn: if nobody has won, it recounts the board and moves to the next player who
		/// still has atoms or is not defeated. It then unlocks input, recolours the grid and
		/// restarts the online timer.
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

				// Wrapping from the last player to player 1 is what ends the first round. With 3
				// players, player 3 is followed by player 1 and roundOne becomes false.
				while (!nextPlayerFound)
				{
					if (totalPlayers == currentPlayer)
					{
						currentPlayer = 1;
						roundOne = false;
					}
					else
					{
						currentPlayer++;
					}

					// A player is skipped only when they have no atoms and are also marked
					// defeated.
					if (playerAtomsExists[currentPlayer - 1] || !gameDetails.playerDetails[gameDetails.FindPlayerWithID(currentPlayer)].IsDefeated)
					{
						nextPlayerFound = true;
					}
				}

				moveInProgress = false;
				ChangeGridColor();

				switch (gameDetails.gameType)
				{
					case GameDetails.GameType.Online:
					case GameDetails.GameType.PlayWithFriends:
						SetNewPlayerTimer();
						break;
				}
			}
		}

		/// <summary>
		/// Stops the previous countdown so only one runs, then shows the timer on the current
		/// player's panel and hides it on all the others.
		/// </summary>
		void SetNewPlayerTimer()
		{
			if (timmerCoroutine != null)
			{
				StopCoroutine(timmerCoroutine);
			}
			for (int i = 0; i < totalPlayers; i++)
			{
				int playerPosition = gameDetails.FindPlayerWithID(i + 1);

				if (currentPlayer == i + 1)
				{
					playerPanels[gameDetails.playerDetails[playerPosition].panelPosition].SetTimmerActive(true);
					timmerCoroutine = StartCoroutine(StartWaitTimmer(gameDetails.playerDetails[playerPosition].panelPosition));
				}
				else
				{
					playerPanels[gameDetails.playerDetails[playerPosition].panelPosition].SetTimmerActive(false);
				}
			}
		}

		/// <summary>
		/// Counts down playerWaitTime seconds frame by frame, filling the panel's timer on a 0–500
		/// scale, and calls PlayerTimeOut when time is up.
		/// </summary>
		IEnumerator StartWaitTimmer(int panelNumber)
		{
			float elapsedTime = 0f;

			while (elapsedTime < playerWaitTime)
			{
				// Remaining share of the time on a 0–500 scale: with 3 of 15 seconds gone, (12 /
				// 15) × 500 = 400.
				int amount = (int)(((playerWaitTime - elapsedTime) / playerWaitTime) * 500);
				playerPanels[panelNumber].SetTimmerAmount(amount);
				elapsedTime += Time.deltaTime;
				yield return null;
			}

			PlayerTimeOut(currentPlayer);
		}

		/// <summary>
		/// Only logs; running out of time has no other effect.
		/// </summary>
		public void PlayerTimeOut(int playerNumber)
		{
			Debug.Log("Remove Player Called: " + currentPlayer);
		}

		/// <summary>
		/// Escape closes whatever currentMenuPosition says is open; on the gameplay screen it asks
		/// whether to exit.
		/// </summary>
		void Update()
		{
			if(Input.GetKeyUp(KeyCode.Escape))
			{
				switch(currentMenuPosition)
				{
					case CurrentOpenPanel.Gameplay:
						PlayerInfoManager.lastMenuInt = (int)CurrentOpenPanel.Gameplay;
						infoManager.DisplayInfo("Exit Game", "Do you want to exit game and go back to main menu?",
										"Exit", PlayerInfoManager.PlayerOptions.GoToMainMenu, (int)CurrentOpenPanel.Gameplay);
						break;

					case CurrentOpenPanel.SelectScreenshot:
						UIManager.HideUiElement("SelectScreenshotMenu", "Gameplay");
						StartCoroutine(DelayChangeValue(CurrentOpenPanel.GameOver, 0.25f));
						break;

					case CurrentOpenPanel.ShareScreenshot:
						UIManager.HideUiElement("ShareScreenshotMenu", "EndGame");
						StartCoroutine(DelayChangeValue(CurrentOpenPanel.GameOver, 0.25f));
						break;

					// Restores the menu that was recorded before the info popup opened (-1 means
					// none), then closes the popup through its close button.
					case CurrentOpenPanel.PlayerInto:
						if(PlayerInfoManager.lastMenuInt != -1)
						{
							StartCoroutine(DelayChangeValue((CurrentOpenPanel)PlayerInfoManager.lastMenuInt, 0.25f));
						}
						infoManager.closeButton.OnClick.Invoke();
						break;

					case CurrentOpenPanel.Messenger:
						UIManager.HideUiElement("MessagingPanel", "Gameplay");
						StartCoroutine(DelayChangeValue(CurrentOpenPanel.Gameplay, 0.25f));
						break;

					case CurrentOpenPanel.Emoticon:
						UIManager.HideUiElement("SmileyPanel", "Gameplay");
						StartCoroutine(DelayChangeValue(CurrentOpenPanel.Gameplay, 0.25f));
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// The menu position changes only after waitTime, so an Escape press during that time still
		/// acts on the previous panel.
		/// </summary>
		IEnumerator DelayChangeValue(CurrentOpenPanel option, float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			currentMenuPosition = option;
		}

		/// <summary>
		/// panelInt follows the CurrentOpenPanel order, from Gameplay = 0 to Emoticon = 7.
		/// </summary>
		public void SetCurrentPanel(int panelInt)
		{
			currentMenuPosition = (CurrentOpenPanel)panelInt;
		}

		#endregion

		#region Messaging and emojis

		/// <summary>
		/// Shows the message on panel 0, the local player's panel, and sends only its index to the
		/// peers, who show it on this player's panel in their own layout.
		/// </summary>
		public void SendMessageToAllPlayers(int messageInt)
		{
			UIManager.HideUiElement("MessagingPanel", "Gameplay");
			StartCoroutine(ShowText(0, messageInt));
			using (RTData data = RTData.Get())
			{
				data.SetInt((int)NuclearReaction.gameplayConstants.SmileyNumber, messageInt);
				GameSparksManager.Instance().GetRTSession().SendData((int)NuclearReaction.gameplayConstants.SendMessage, GameSparks.RT.GameSparksRT.DeliveryIntent.RELIABLE, data);
				AnalyticsManager.Instance().MessageSend(messagingDetails.messageObjects[messageInt].playerMessage);
			}
		}

		/// <summary>
		/// Shows the message bubble on one panel for 3 seconds with a sound chosen by message type.
		/// That panel's message button is disabled while the bubble is up.
		/// </summary>
		IEnumerator ShowText(int playerInt, int messageInt)
		{
			MasterAudio.PlaySoundAndForget("TextPop");
			popupText[playerInt].text = messagingDetails.messageObjects[messageInt].playerMessage;

			switch (messagingDetails.messageObjects[messageInt].messageType)
			{
				case MessageClass.MessageTypeEnum.Laugh:
					MasterAudio.PlaySoundAndForget("LaughM");
					break;

				case MessageClass.MessageTypeEnum.Angry:
					MasterAudio.PlaySoundAndForget("AngerM");
					break;

				case MessageClass.MessageTypeEnum.Consufed:
					MasterAudio.PlaySoundAndForget("ConsufedM");
					break;

				case MessageClass.MessageTypeEnum.DYKTW:
					MasterAudio.PlaySoundAndForget("DYKTWM");
					break;

				case MessageClass.MessageTypeEnum.Bye:
					MasterAudio.PlaySoundAndForget("ByeM");
					break;

				case MessageClass.MessageTypeEnum.Happy:
					MasterAudio.PlaySoundAndForget("HappyM");
					break;

				case MessageClass.MessageTypeEnum.Gibbrish:
					MasterAudio.PlaySoundAndForget("GibbrishM");
					break;

				case MessageClass.MessageTypeEnum.Crazy:
					MasterAudio.PlaySoundAndForget("CrazyM");
					break;

				case MessageClass.MessageTypeEnum.Pissed:
					MasterAudio.PlaySoundAndForget("PissedM");
					break;
			}

			UIManager.ShowUiElement("PopupText" + (playerInt + 1).ToString(), "Gameplay");
			messageButtonGO[playerInt].SetActive(false);
			yield return new WaitForSeconds(3);

			messageButtonGO[playerInt].SetActive(true);
			UIManager.HideUiElement("PopupText" + (playerInt + 1).ToString(), "Gameplay");
		}

		/// <summary>
		/// Plays the emoji locally from panel 0 to the target's panel, then sends the target's ID
		/// and the emoji number so peers can play it on their own layout.
		/// </summary>
		public void SendEmoji(int selectedPlayerID, int emojiNumber)
		{
			
			MasterAudio.PlaySoundAndForget("Click");
			Debug.Log("Smiley No: " + emojiNumber + " To: " + gameDetails.playerDetails[gameDetails.FindPlayerWithID(selectedPlayerID)].playerName);
			UIManager.HideUiElement("SmileyPanel", "Gameplay");
			StartCoroutine(LerpEmoji(0, gameDetails.playerDetails[gameDetails.FindPlayerWithID(selectedPlayerID)].panelPosition, emojiNumber));
			using (RTData data = RTData.Get())
			{
				data.SetInt((int)NuclearReaction.gameplayConstants.SmileyPlayerID, selectedPlayerID);
				data.SetInt((int)NuclearReaction.gameplayConstants.SmileyNumber, emojiNumber);
				GameSparksManager.Instance().GetRTSession().SendData((int)NuclearReaction.gameplayConstants.SendEmoji, GameSparks.RT.GameSparksRT.DeliveryIntent.RELIABLE, data);
				AnalyticsManager.Instance().EmojiSend(emojiNumber, gameDetails.playerDetails[gameDetails.FindPlayerWithID(selectedPlayerID)].playerName);
			}
		}

		/// <summary>
		/// Plays the emoji's sound, waits a quarter second, then creates the emoji under
		/// gameplayPanel and moves it from the start panel's position to the end panel's position
		/// over one second. The end panel's button comes back one second later.
		/// </summary>
		IEnumerator LerpEmoji(int startingPanelIndex, int endingPanelIndex, int emojiNumber)
		{
			messageButtonGO[endingPanelIndex].SetActive(false);

			switch (emojiNumber)
			{
				case 0:
					MasterAudio.PlaySoundAndForget("Angry", 1, null, 0.25f);
					break;
				case 1:
					MasterAudio.PlaySoundAndForget("Smile", 1, null, 0.25f);
					break;
				case 2:
					MasterAudio.PlaySoundAndForget("Cool", 1, null, 0.25f);
					break;
				case 3:
					MasterAudio.PlaySoundAndForget("Cry", 1, null, 0.25f);
					break;
				case 4:
					MasterAudio.PlaySoundAndForget("Disappointed", 1, null, 0.25f);
					break;
				case 5:
					MasterAudio.PlaySoundAndForget("Drool", 1, null, 0.25f);
					break;
				case 6:
					MasterAudio.PlaySoundAndForget("Happy", 1, null, 0.25f);
					break;
				case 7:
					MasterAudio.PlaySoundAndForget("Kiss", 1, null, 0.25f);
					break;
				case 8:
					MasterAudio.PlaySoundAndForget("Sad", 1, null, 0.25f);
					break;
				case 9:
					MasterAudio.PlaySoundAndForget("Shocked", 1, null, 0.25f);
					break;
				case 10:
					MasterAudio.PlaySoundAndForget("Sick", 1, null, 0.25f);
					break;
				case 11:
					MasterAudio.PlaySoundAndForget("Silly", 1, null, 0.25f);
					break;
			}

			yield return new WaitForSeconds(0.25f);

			GameObject tempObject = Instantiate(messagingDetails.emoticonObjects[emojiNumber].emoticonGameObject, gameplayPanel);
			float elapsedTime = 0f;
			float totalTime = 1f;
			// Linear movement: after 0.5 seconds of the 1-second flight the emoji is halfway
			// between the two panels.
			while (elapsedTime < totalTime)
			{
				tempObject.transform.localPosition = Vector3.Lerp(emojiPositions[startingPanelIndex], emojiPositions[endingPanelIndex], elapsedTime / totalTime);
				elapsedTime += Time.deltaTime;
				yield return null;
			}
			yield return new WaitForSeconds(1f);
			messageButtonGO[endingPanelIndex].SetActive(true);
		}
		#endregion

		#region Screenshot Functions

		/// <summary>
		/// Serializable so each screenshot slot can be set up in the Inspector with its holder,
		/// image and label.
		/// </summary>
		[Serializable]
		public struct ScreenshotDetails
		{
			public GameObject screenshotHolder;
			public RawImage screenshotSelectImage;
			public TextMeshProUGUI screenshotSelectText;
		}

		#endregion

		/// <summary>
		/// Only logs pause and resume; the game state is not touched.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			Debug.Log("OnApplicationPause Called: " + pause);
		}
	}
}
