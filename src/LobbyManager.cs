using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Drives public matchmaking, private rooms by code, the ready system, connection watching and
/// error or timeout reporting.
/// </summary>
public class LobbyManager : MonoBehaviourPunCallbacks
{

    public TMP_Text RoomName;

    /// <summary>
    /// Public matchmaking is split per mode by joining one of these named lobbies before
    /// JoinRandomRoom.
    /// </summary>
    TypedLobby KillCount = new TypedLobby("KillCount", LobbyType.Default);
    TypedLobby TeamGame = new TypedLobby("TeamGame", LobbyType.Default);
    private GameMode selectedMode;
    [SerializeField] private string gameSceneName = "Floor layout";
    [SerializeField] private string roomNamePrefix = "Room_";

    public GameObject Loading;
    public GameObject ConnexionLostPanel;
    private bool hasConnectedOnce = false;

    [Header("Play with Friends UI")]
    public GameObject JoinRoomPanel;
    public TMP_InputField RoomCodeInput;

    public GameObject PrivateWaitingPanel;
    public TMP_Text PrivateRoomCodeText; // To display the generated room code
    public GameObject StartPrivateGameButton;
    public GameObject ChooseRoomOptionPannel;

    [Header("Error Message UI")]
    [Tooltip("Drag the parent Panel that contains the Error Text and Close Button here")]
    public GameObject ErrorPanel;
    [Tooltip("Drag the TextMeshPro text component that will display the error reason here")]
    public TMP_Text ErrorText;

    [Header("UI Button Locks")]
    [Tooltip("Drag any buttons here that should be disabled while loading/connecting")]
    public Button[] buttonsToLockDuringLoading;

    [Header("Player Slots UI")]
    [Tooltip("Drag your 8 Player Slot GameObjects here")]
    public GameObject[] PlayerSlotObjects;
    [Tooltip("Drag the TextMeshPro texts for the PLAYER NAMES here")]
    public TMP_Text[] PlayerSlotTexts;
    [Tooltip("Drag the TextMeshPro texts for the READY STATUS here")]
    public TMP_Text[] PlayerReadyTexts;

    private bool isPrivateRoom = false;

    [Header("Ready System UI")]
    [Tooltip("Drag the TextMeshPro component attached to your StartPrivateGameButton here")]
    public TMP_Text StartButtonText;

    private const string READY_PROP_KEY = "IsReady";
    private bool isLocalPlayerReady = false;

    private const string GAME_STARTING_KEY = "GameStarting";
    private bool isStartingGame = false;

    private const string PRIVATE_ROOM_KEY = "IsPrivate";

    private Coroutine actionTimeoutCoroutine;

    public enum GameMode
    {
        KillCount,
        TeamDeathMatch,
    }

    void Start()
    {
        // Lets LoadLevel on the master client move every client in the room to the game scene.
        PhotonNetwork.AutomaticallySyncScene = true;
        StartCoroutine(CheckConnection());

        if (PhotonNetwork.IsConnected)
        {
            hasConnectedOnce = true;
        }

        // Check if the player was sent back to the lobby from a private room game over
        if (PhotonNetwork.InRoom)
        {
            // A player returning from a match is still in the room, so the UI is rebuilt from the
            // room's private flag.
            CheckAndRestoreRoomState();
        }
    }

    public void SetUIButtonsState(bool isEnabled)
    {
        if (buttonsToLockDuringLoading != null)
        {
            foreach (Button btn in buttonsToLockDuringLoading)
            {
                if (btn != null)
                {
                    btn.interactable = isEnabled;
                }
            }
        }
    }

    private void CheckAndRestoreRoomState()
    {
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(PRIVATE_ROOM_KEY))
        {
            // The flag is written only by CreatePrivateRoom; public rooms never carry it, so a
            // missing key means public.
            isPrivateRoom = (bool)PhotonNetwork.CurrentRoom.CustomProperties[PRIVATE_ROOM_KEY];
        }
        else
        {
            isPrivateRoom = false;
        }

        if (isPrivateRoom)
        {
            // Player is back in a private room, force the UI back open
            Debug.Log("Returned to a Private Room. Restoring UI...");
            if (Loading != null) Loading.SetActive(false);
            isStartingGame = false;
            SetupPrivateRoomUI();
        }
        else
        {
            // Player is in a public room (or stuck in one without the flag). 
            // Force them out so their next "Play" click matchmakes properly.
            Debug.Log("Returned to a Public Room. Leaving room to reset state...");
            // Staying in a finished public room would leave the next Play click unable to
            // matchmake.
            PhotonNetwork.LeaveRoom();
        }
    }

    /// <summary>
    /// Shows the connection-lost panel and returns false when the client cannot send operations
    /// yet.
    /// </summary>
    private bool IsConnectionValid()
    {
        if (!PhotonNetwork.IsConnectedAndReady)
        {
            if (Loading != null) Loading.SetActive(false);
            if (ConnexionLostPanel != null) ConnexionLostPanel.SetActive(true);
            return false;
        }
        return true;
    }

    public void ShowError(string message)
    {
        Debug.LogError("Showing Error Panel: " + message);

        if (Loading != null) Loading.SetActive(false);

        if (ErrorPanel != null) ErrorPanel.SetActive(true);
        if (ErrorText != null) ErrorText.text = message;

        // Restore buttons so the player can click them and try again
        SetUIButtonsState(true);
    }

    public void CloseErrorPanel()
    {
        if (ErrorPanel != null) ErrorPanel.SetActive(false);
    }

    // ==========================================
    // AUTOMATIC ACTION TIMEOUT
    // ==========================================
    private void StartActionTimeout()
    {
        // Only one timeout runs at a time; starting a new action cancels the previous countdown.
        StopActionTimeout();
        SetUIButtonsState(false);
        actionTimeoutCoroutine = StartCoroutine(ActionTimeoutRoutine());
    }

    private void StopActionTimeout()
    {
        if (actionTimeoutCoroutine != null)
        {
            StopCoroutine(actionTimeoutCoroutine);
            actionTimeoutCoroutine = null;
        }
    }

    /// <summary>
    /// Fires only if no success or failure callback stopped it within 15 seconds; ShowError unlocks
    /// the buttons again.
    /// </summary>
    private IEnumerator ActionTimeoutRoutine()
    {
        yield return new WaitForSeconds(15f); // 15 seconds wait time

        Debug.LogWarning("Network action timed out. Preventing endless loading.");
        isStartingGame = false;
        ShowError("Connection Timed Out. Please try again.");
    }

    // ==========================================
    // ROOM NAVIGATION UI
    // ==========================================
    public void OpenChooseRoomOptionPannel()
    {
        if (ChooseRoomOptionPannel != null)
        {
            ChooseRoomOptionPannel.SetActive(true);
        }
    }

    public void CloseChooseRoomOptionPannel()
    {
        if (ChooseRoomOptionPannel != null)
        {
            ChooseRoomOptionPannel.SetActive(false);
        }
    }

    public void OpenJoindRoom()
    {
        if (JoinRoomPanel != null) JoinRoomPanel.SetActive(true);
        CloseChooseRoomOptionPannel();
    }

    public void CloseJoinRoom()
    {
        if (JoinRoomPanel != null) JoinRoomPanel.SetActive(false);
    }

    public void SelectGameMode(int modeIndex)
    {
        // The index comes from UI wiring and must match the GameMode order: 0 is KillCount, 1 is
        // TeamDeathMatch.
        selectedMode = (GameMode)modeIndex;
        Debug.Log($"Game Mode set to: {selectedMode}");
    }

    // ==========================================
    // MATCHMAKING & BUTTONS
    // ==========================================
    public void StartGame()
    {
        if (!IsConnectionValid()) return;
        isPrivateRoom = false;

        Debug.Log($"Starting game in mode: {selectedMode}");
        StartActionTimeout();

        // OnJoinedLobby continues with JoinRandomRoom once the lobby is joined.
        switch (selectedMode)
        {
            case GameMode.KillCount:
                PhotonNetwork.JoinLobby(KillCount);
                break;
            case GameMode.TeamDeathMatch:
                PhotonNetwork.JoinLobby(TeamGame);
                break;
        }
    }

    public void JoinKillCountRoom()
    {
        if (!IsConnectionValid()) return;
        isPrivateRoom = false;

        PhotonNetwork.JoinLobby(KillCount);
        if (Loading != null) Loading.SetActive(true);
        StartActionTimeout();
    }

    public void JoinTeamGameRoom()
    {
        if (!IsConnectionValid()) return;
        isPrivateRoom = false;

        PhotonNetwork.JoinLobby(TeamGame);
        if (Loading != null) Loading.SetActive(true);
        StartActionTimeout();
    }

    // ----- PLAY WITH FRIENDS LOGIC -----
    public void CreatePrivateRoom()
    {
        if (!IsConnectionValid()) return;

        isPrivateRoom = true;
        if (Loading != null) Loading.SetActive(true);

        // Random.Range with ints excludes the upper bound, so codes run from 100000 to 999998,
        // always six digits. A code already in use makes CreateRoom fail and the error panel is
        // shown.
        string roomCode = Random.Range(100000, 999999).ToString();
        // Hidden rooms are left out of random matchmaking and can only be joined by name.
        RoomOptions roomOptions = new RoomOptions { MaxPlayers = 8, IsVisible = false };

        roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
        roomOptions.CustomRoomProperties.Add(PRIVATE_ROOM_KEY, true);

        // Create the room! Do NOT open JoinRoomPanel here.
        PhotonNetwork.CreateRoom(roomCode, roomOptions);

        StartActionTimeout();
    }

    public void JoinPrivateRoom()
    {
        // Empty input is ignored without showing an error or starting the timeout.
        if (string.IsNullOrEmpty(RoomCodeInput.text)) return;
        if (!IsConnectionValid()) return;

        isPrivateRoom = true;
        if (Loading != null) Loading.SetActive(true);

        // The panel stays open showing the text input while connecting.
        PhotonNetwork.JoinRoom(RoomCodeInput.text);

        StartActionTimeout();
    }

    public void CopyRoomCode()
    {
        if (PhotonNetwork.InRoom)
        {
            GUIUtility.systemCopyBuffer = PhotonNetwork.CurrentRoom.Name;
            Debug.Log("Room code copied to clipboard: " + PhotonNetwork.CurrentRoom.Name);
        }
    }

    public void StartPrivateGame()
    {
        if (!IsConnectionValid()) return;

        // Host checks if everyone is ready
        if (PhotonNetwork.IsMasterClient)
        {
            // The button state from UpdatePlayerList is re-checked here, since a player may have
            // left or unreadied in between.
            if (PhotonNetwork.CurrentRoom.PlayerCount < 2)
            {
                Debug.Log("Waiting for friends... Need at least 2 players to start.");
                return; // Stop here if not enough players are connected
            }

            // A player who never sent the ready property counts as not ready.
            if (!CheckAllClientsReady())
            {
                Debug.Log("Cannot start game. Not everyone is ready.");
                return; // Stop here if clients aren't ready
            }

            // If everyone is ready, start the game
            isStartingGame = true;

            // Close the room to the public FIRST
            PhotonNetwork.CurrentRoom.IsOpen = false;

            // Turn on the loading screen
            if (Loading != null) Loading.SetActive(true);
            SetUIButtonsState(false);

            // Broadcast "GameStarting" to all clients via Room Properties
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable { { GAME_STARTING_KEY, true } };
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);

            // Update master's list immediately
            UpdatePlayerList();

            // Time and loading fixes for mobile
            PhotonNetwork.KeepAliveInBackground = 60000f; // 60 seconds
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = 40000; // 40 seconds

            // Load the scene for everyone
            PhotonNetwork.LoadLevel(gameSceneName);
        }
        else
        {
            // Client sets themselves to ready and waits for the Master Client
            // Protect the client loading state if the host locks the room before the client processes it
            if (isStartingGame) return;

            // Non-host players toggle ready; other clients see it through
            // OnPlayerPropertiesUpdate.
            isLocalPlayerReady = !isLocalPlayerReady;
            if (StartButtonText != null)
                StartButtonText.text = isLocalPlayerReady ? "Unready" : "Ready";

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
            {
                { READY_PROP_KEY, isLocalPlayerReady }
            };
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
        }
    }

    /// <summary>
    /// The master client is skipped because it never sets a ready property of its own.
    /// </summary>
    private bool CheckAllClientsReady()
    {
        foreach (Player p in PhotonNetwork.PlayerList)
        {
            if (!p.IsMasterClient)
            {
                if (p.CustomProperties.TryGetValue(READY_PROP_KEY, out object isReady))
                {
                    if (!(bool)isReady) return false;
                }
                else
                {
                    return false; // If they haven't sent back a ready property yet
                }
            }
        }
        return true;
    }

    public void CancelPrivateRoom()
    {
        isPrivateRoom = false;
        isStartingGame = false;
        StopActionTimeout(); // Stop timeout just in case

        if (PhotonNetwork.InRoom)
        {
            // Still in the room
            if (Loading != null) Loading.SetActive(true);
            SetUIButtonsState(false);

            // Put the loading message so the player doesn't worry while waiting to un-load from the lobby
            PhotonNetwork.LeaveRoom(becomingInactive: true);
        }
        else
        {
            // Already left the room
            if (PrivateWaitingPanel != null) PrivateWaitingPanel.SetActive(false);
            // When not in a room OnLeftRoom will not fire, so the choice panel is reset here
            // directly.
            OpenChooseRoomOptionPannel();
            SetUIButtonsState(true);
        }
    }
    // ==========================================
    // PUN CALLBACKS
    // ==========================================
    public override void OnJoinedLobby()
    {
        // The private flow also reaches the lobby state; random matchmaking must not start for it.
        if (!isPrivateRoom)
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("No public rooms available, creating new room...");
        // The upper bound is excluded, giving suffixes 1000 to 9999-1, e.g. "Room_4821". A name
        // clash goes to OnCreateRoomFailed.
        string randomRoomName = $"{roomNamePrefix}{Random.Range(1000, 9999)}";
        RoomOptions roomOptions = new RoomOptions { MaxPlayers = 8 };
        // Creating in the current typed lobby keeps the room findable by later players of the same
        // mode.
        PhotonNetwork.CreateRoom(randomRoomName, roomOptions, PhotonNetwork.CurrentLobby);
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log($"Failed to join room: {message} (Code: {returnCode})");

        StopActionTimeout(); // Stop the timeout coroutine

        if (isPrivateRoom)
        {
            ShowError("The Room Code is not correct or the room is no longer available.");
        }
        else
        {
            ShowError("Failed to join room:\n" + message);
        }
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("Failed to create room: " + message);

        StopActionTimeout(); // Stop the timeout coroutine

        ShowError("Failed to create room:\n" + message);
    }

    public override void OnJoinedRoom()
    {
        Debug.Log($"Joined room: {PhotonNetwork.CurrentRoom.Name}");

        StopActionTimeout(); // Stop the timeout coroutine

        if (Loading != null) Loading.SetActive(false);
        // Clears any leftover starting state from an earlier room before the new room's UI is
        // built.
        isStartingGame = false; // Reset this in case we left a room and are joining a new one

        if (isPrivateRoom)
        {
            SetupPrivateRoomUI();
        }
        else
        {
            if (RoomName != null) RoomName.text = PhotonNetwork.CurrentRoom.Name;

            // Time and loading fixes for mobile
            PhotonNetwork.KeepAliveInBackground = 60000f; // 60 seconds
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = 40000; // 40 seconds

            // Public rooms load the game scene right away on every joiner; there is no waiting
            // room.
            PhotonNetwork.LoadLevel(gameSceneName);
        }
    }

    private void SetupPrivateRoomUI()
    {
        if (JoinRoomPanel != null) JoinRoomPanel.SetActive(false);
        if (PrivateWaitingPanel != null) PrivateWaitingPanel.SetActive(true);
        CloseChooseRoomOptionPannel();

        if (PrivateRoomCodeText != null)
            PrivateRoomCodeText.text = "Room Code: " + PhotonNetwork.CurrentRoom.Name;

        if (StartPrivateGameButton != null)
            StartPrivateGameButton.SetActive(true);

        // Player successfully joined/created, so unlock buttons so they can back out if they want
        SetUIButtonsState(true);

        // --- READY SYSTEM LOGIC ---
        if (PhotonNetwork.IsMasterClient)
        {
            if (StartButtonText != null) StartButtonText.text = "Start Game";
            // The host is marked ready locally; CheckAllClientsReady never looks at the host.
            isLocalPlayerReady = true; // Master is always ready

            // Open the room and reset the starting flag
            PhotonNetwork.CurrentRoom.IsOpen = true;
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable { { GAME_STARTING_KEY, false } };
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);
        }
        else
        {
            isLocalPlayerReady = false;
            if (StartButtonText != null) StartButtonText.text = "Ready";

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
            {
                { READY_PROP_KEY, isLocalPlayerReady }
            };
            // Publishing false at once gives the host an explicit Not Ready value instead of a
            // missing key.
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
        }

        UpdatePlayerList();
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (isPrivateRoom && changedProps.ContainsKey(READY_PROP_KEY))
        {
            UpdatePlayerList();
        }
    }

    public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if (isPrivateRoom && propertiesThatChanged.ContainsKey(GAME_STARTING_KEY))
        {
            // Non-host clients learn of the start here and lock their UI before the scene load
            // arrives.
            isStartingGame = (bool)propertiesThatChanged[GAME_STARTING_KEY];

            // Immediately show loading and lock UI if a game is starting
            if (isStartingGame && Loading != null)
            {
                Loading.SetActive(true);
                SetUIButtonsState(false);
            }

            UpdatePlayerList();
        }
    }

    /// <summary>
    /// Runs for every leave, including the forced leave of a public room, so it always resets to
    /// the choice panel.
    /// </summary>
    public override void OnLeftRoom()
    {
        StopActionTimeout();

        if (Loading != null) Loading.SetActive(false);
        // Hide the waiting panel and explicitly re-open the main choice panel and unlock buttons
        if (PrivateWaitingPanel != null) PrivateWaitingPanel.SetActive(false);
        isStartingGame = false; // Reset on leaving
        OpenChooseRoomOptionPannel();
        SetUIButtonsState(true);

        Debug.Log("Successfully left the private room.");
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (isPrivateRoom) UpdatePlayerList();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (isPrivateRoom) UpdatePlayerList(); // Refresh the button state and UI slots
    }

    // Host Transfer UI Handling
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        if (isPrivateRoom)
        {
            // The new host inherits start control; the room may still be closed from a previous
            // start.
            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                // If WE became the new Master Client because the host left, change our button to say Start Game
                if (StartButtonText != null) StartButtonText.text = "Start Game";

                // We are also the new host, we need to open the room so new players can be added to our lobby!
                PhotonNetwork.CurrentRoom.IsOpen = true;
            }
            UpdatePlayerList();
        }
    }

    /// <summary>
    /// Fills slots in PlayerList order; extra slots are hidden. With 3 players and 8 slots, slots 3
    /// to 7 are hidden.
    /// </summary>
    private void UpdatePlayerList()
    {
        Player[] players = PhotonNetwork.PlayerList;
        bool allPlayersReady = true;

        // Slot count follows PlayerSlotObjects; the name and ready arrays may be shorter and are
        // bounds-checked separately.
        for (int i = 0; i < PlayerSlotObjects.Length; i++)
        {
            if (PlayerSlotObjects[i] != null)
            {
                if (i < players.Length)
                {
                    PlayerSlotObjects[i].SetActive(true);

                    // 1. Update Name
                    if (i < PlayerSlotTexts.Length && PlayerSlotTexts[i] != null)
                    {
                        // Players with no nickname show their actor number instead, e.g. "Player
                        // 3".
                        PlayerSlotTexts[i].text = string.IsNullOrEmpty(players[i].NickName) ? $"Player {players[i].ActorNumber}" : players[i].NickName;
                    }

                    // 2. Update Ready Status
                    if (i < PlayerReadyTexts.Length && PlayerReadyTexts[i] != null)
                    {
                        if (players[i].IsMasterClient)
                        {
                            PlayerReadyTexts[i].text = "<color=#FFD700>Host</color>"; // Gold color for Host
                        }
                        else
                        {
                            bool isReady = false;
                            if (players[i].CustomProperties.TryGetValue(READY_PROP_KEY, out object readyObj))
                            {
                                isReady = (bool)readyObj;
                            }

                            // A non-host without a ready text slot is not counted, since this
                            // check sits inside the text bounds check.
                            if (!isReady) allPlayersReady = false;

                            PlayerReadyTexts[i].text = isReady ? "<color=#00FF00>Ready</color>" : "<color=#FF0000>Not Ready</color>";
                        }
                    }
                }
                else
                {
                    PlayerSlotObjects[i].SetActive(false);
                }
            }
        }

        // Lock/Unlock the Start Game Button for the Host
        if (StartPrivateGameButton != null)
        {
            Button btn = StartPrivateGameButton.GetComponent<Button>();
            if (btn != null)
            {
                // If we are currently starting the game, lock the button so it can't be spammed
                if (isStartingGame)
                {
                    btn.interactable = false;
                }
                else if (PhotonNetwork.IsMasterClient)
                {
                    // Need at least 2 players AND everyone must be ready to enable the Host's button
                    btn.interactable = (PhotonNetwork.CurrentRoom.PlayerCount >= 2 && allPlayersReady);
                }
                else
                {
                    // Ensure clients always have a working button
                    btn.interactable = true;
                }
            }
        }
    }

    public void BackToMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    // ONLY use this when the disconnect is intentional!
    public void backToMainNenu()
    {
        if (!PhotonNetwork.IsConnected)
        {
            SceneManager.LoadScene("MainMenu");
            return;
        }

        // Scene change waits for OnDisconnected with DisconnectByClientLogic; the loading panel
        // covers the gap.
        PhotonNetwork.Disconnect();
        if (Loading != null) Loading.SetActive(true);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        StopActionTimeout(); // Stop timeout on disconnect
        isStartingGame = false; // Reset on disconnect

        // Only a disconnect the client asked for goes straight to the menu; any other cause shows
        // the error panel.
        if (cause == DisconnectCause.DisconnectByClientLogic)
        {
            SceneManager.LoadScene("MainMenu");
            return;
        }

        ShowError($"Disconnected from server:\n{cause}");
    }

    public override void OnConnectedToMaster()
    {
        hasConnectedOnce = true;

        if (ConnexionLostPanel != null) ConnexionLostPanel.SetActive(false);
    }

    public void closeConnectionPannel()
    {
        if (ConnexionLostPanel != null) ConnexionLostPanel.SetActive(false);
    }

    /// <summary>
    /// Polls each second for the whole life of this component; nothing stops it.
    /// </summary>
    IEnumerator CheckConnection()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            bool noInternet = Application.internetReachability == NetworkReachability.NotReachable;
            bool notConnected = !PhotonNetwork.IsConnected;

            // Do not show the popup if we are in the middle of a legitimate connection state
            bool isConnecting = PhotonNetwork.NetworkClientState == ClientState.ConnectingToNameServer ||
                                PhotonNetwork.NetworkClientState == ClientState.Authenticating ||
                                PhotonNetwork.NetworkClientState == ClientState.ConnectingToMasterServer;

            // Do not show the popup while a disconnect is in progress
            bool isDisconnecting = PhotonNetwork.NetworkClientState == ClientState.Disconnecting;

            if ((noInternet || notConnected) && !isConnecting && !isDisconnecting)
            {
                if (ConnexionLostPanel != null)
                {
                    if (!ConnexionLostPanel.activeSelf)
                    {
                        ConnexionLostPanel.SetActive(true);
                    }
                }
            }
            else
            {
                // The panel is hidden only once PhotonNetwork reports connected, not merely when
                // internet returns.
                if (PhotonNetwork.IsConnected)
                {
                    if (ConnexionLostPanel != null)
                    {
                        if (ConnexionLostPanel.activeSelf)
                        {
                            ConnexionLostPanel.SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
