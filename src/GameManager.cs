/*
 * Starts a Photon connection from a menu button and loads the configured scene once the client
 * reaches the master server. A 15-second coroutine cancels a stalled attempt. StartGame raises
 * isConnecting and starts the timeout. OnConnectedToMaster loads the scene only while isConnecting
 * is set, so a master connection that StartGame did not request changes nothing. isTimeout
 * separates the disconnect forced by the timeout, which already shows its own message, from other
 * disconnects, which OnDisconnected reports. The player name saved in PlayerPrefs is applied as
 * the Photon nickname at Start, and UpdateName writes it.
 */
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;

public class GameManager : MonoBehaviourPunCallbacks
{
    [SerializeField] private UnityEngine.UI.InputField playername;
    [Header("UI References")]
    public GameObject loading;
    [SerializeField] private UnityEngine.UI.Button StartButton;
    
    [Header("Error Message UI")]
    [Tooltip("Drag the parent Panel that contains the Error Text and Close Button here")]
    public GameObject ErrorPanel; 
    [Tooltip("Drag the TextMeshPro text component that will display the error reason here")]
    public TMP_Text ErrorText;

    [Header("Settings")]
    [SerializeField] private string gameSceneName = "Lobby";
    [SerializeField] private string roomNamePrefix = "Room_";
    
    private string playerName = "";
    private Coroutine connectionTimeoutCoroutine;
    /// <summary>
    /// Set by the timeout routine and cleared only by StartGame; OnDisconnected reads it so a
    /// timed-out attempt shows one error, not two.
    /// </summary>
    private bool isTimeout = false;
    /// <summary>
    /// True only from a StartGame call that had to connect until the master connection, a
    /// disconnect or the timeout clears it.
    /// </summary>
    private bool isConnecting = false;

    private void Start()
    {
        if (PlayerPrefs.HasKey("PlayerName"))
        {
            playerName = PlayerPrefs.GetString("PlayerName");
            PhotonNetwork.LocalPlayer.NickName = playerName;
        }

        // Limits the Photon peer's own logging to errors.
        PhotonNetwork.NetworkingClient.LoadBalancingPeer.DebugOut = DebugLevel.ERROR;
        
        if (ErrorPanel != null)
        {
            ErrorPanel.SetActive(false);
        }
    }

    public override void OnConnectedToMaster()
    {
        if (connectionTimeoutCoroutine != null)
        {
            StopCoroutine(connectionTimeoutCoroutine);
        }

        Debug.Log("Connected to Photon Master Server");
        
        if (isConnecting)
        {
            isConnecting = false;
            // isConnecting is cleared first, so a later reconnect to the master does not load the
            // scene again.
            SceneManager.LoadScene(gameSceneName);
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        isConnecting = false;
        
        // After a timeout the routine has already reset the UI and shown its own message, so this
        // branch is skipped.
        if (!isTimeout)
        {
            ResetUI();
            ShowError($"Connection failed:\n{cause}");
        }
        
        // Stops the pending timeout so it cannot fire and show a second error after this
        // disconnect was reported.
        if (connectionTimeoutCoroutine != null)
        {
            StopCoroutine(connectionTimeoutCoroutine);
        }
    }

    public void StartGame()
    {
        isTimeout = false;
        loading.SetActive(true);
        StartButton.interactable = false; 
        
        if (ErrorPanel != null)
        {
            ErrorPanel.SetActive(false);
        }

        // Makes clients in a room follow the master client's scene loads done through
        // PhotonNetwork.LoadLevel.
        PhotonNetwork.AutomaticallySyncScene = true;

        if (PhotonNetwork.IsConnectedAndReady)
        {
            Debug.Log("Already connected and ready! Loading Lobby immediately.");
            isConnecting = false;
            
            if (connectionTimeoutCoroutine != null)
            {
                StopCoroutine(connectionTimeoutCoroutine);
            }
            
            SceneManager.LoadScene(gameSceneName);
        }
        else
        {
            Debug.Log("Connecting to Photon...");
            isConnecting = true;
            
            // A client that is connected but not yet ready skips the connect call and simply waits
            // under the timeout.
            if (!PhotonNetwork.IsConnected)
            {
                PhotonNetwork.ConnectUsingSettings();
            }

            // Restarting the timer keeps only one timeout running when the button is pressed
            // again.
            if (connectionTimeoutCoroutine != null) StopCoroutine(connectionTimeoutCoroutine);
            connectionTimeoutCoroutine = StartCoroutine(ConnectionTimeoutRoutine());
        }
    }

    private IEnumerator ConnectionTimeoutRoutine()
    {
        yield return new WaitForSeconds(15f);
        Debug.LogWarning("Connection attempt took too long. Forcing reset.");
        // Set before disconnecting so that OnDisconnected, whenever it arrives, skips its own
        // error panel.
        isTimeout = true;
        isConnecting = false;

        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
        
        ResetUI();
        ShowError("Connection timed out.\nPlease check your internet and try again.");
    }

    private void ResetUI()
    {
        loading.SetActive(false);
        if (StartButton != null)
        {
            StartButton.interactable = true;
        }
    }

    /// <summary>
    /// Shows the error popup. Hides the loading spinner, and populates the error text box!
    /// </summary>
    private void ShowError(string message)
    {
        Debug.LogError("Showing Error Panel: " + message);
        
        if (loading != null)
        {
            loading.SetActive(false);
        }

        // Activate the panel!
        if (ErrorPanel != null)
        {
            ErrorPanel.SetActive(true);
        }

        // Inject the text into the UI
        if (ErrorText != null)
        {
            ErrorText.text = message;
        }
    }

    /// <summary>
    /// Tie this method to your "Close / OK" button on the popup window!
    /// It hides the window back into the menu.
    /// </summary>
    public void CloseErrorPanel()
    {
        if (ErrorPanel != null)
        {
            ErrorPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the name typed in the name field, saves it and pushes it as the nickname.
    /// </summary>
    public void UpdateName()
    {
        // The text is saved and applied as typed, even when empty.
        playerName = playername.text;
        PlayerPrefs.SetString("PlayerName", playerName);
        PhotonNetwork.LocalPlayer.NickName = playerName;
    }
}
