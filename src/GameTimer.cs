using UnityEngine;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Waits for players, then runs the countdown and the match. The master writes the countdown's
/// start (PhotonNetwork.Time) into the room once, and every client counts from it, so all show the
/// same seconds. When the match time is out, DeathmatchController ends the match.
/// </summary>
public class GameTimer : MonoBehaviour
{
    public static GameTimer Instance;

    /// <summary>
    /// Room property: the PhotonNetwork.Time at which the countdown began.
    /// </summary>
    public const string START_TIME_KEY = "StartTime";

    [Header("Timer Settings")]
    [Tooltip("Players needed in the room before the countdown starts. One is enough: BotManager fills a room of one with bots.")]
    [SerializeField] private int minPlayersToStart = 1;
    [SerializeField] private float countdownDuration = 10f;
    [SerializeField] private float matchDuration = 300f;

    public bool isWaitingToStart;
    public bool isTimerRunning;

    private bool startTimeSent;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (DeathmatchController.Instance != null && DeathmatchController.Instance.gameEnded)
        {
            isWaitingToStart = false;
            isTimerRunning = false;
            return;
        }

        double elapsed = GetElapsed();
        if (elapsed < 0)
        {
            isWaitingToStart = false;
            isTimerRunning = false;

            // startTimeSent keeps the master from writing again while the server has not answered yet.
            if (PhotonNetwork.IsMasterClient && !startTimeSent && PhotonNetwork.CurrentRoom.PlayerCount >= minPlayersToStart)
            {
                startTimeSent = true;
                Hashtable props = new Hashtable();
                props[START_TIME_KEY] = PhotonNetwork.Time;
                PhotonNetwork.CurrentRoom.SetCustomProperties(props);
                Debug.Log("GameTimer: countdown started.");
            }
            return;
        }

        isWaitingToStart = elapsed < countdownDuration;
        isTimerRunning = !isWaitingToStart && elapsed < countdownDuration + matchDuration;

        if (elapsed >= countdownDuration + matchDuration && DeathmatchController.Instance != null)
        {
            DeathmatchController.Instance.EndMatch();
        }
    }

    /// <summary>
    /// Seconds left of the countdown while it runs; 0 before and after it.
    /// </summary>
    public float GetTimeRemaining()
    {
        double elapsed = GetElapsed();
        if (elapsed < 0) return 0f;
        return Mathf.Max(0f, (float)(countdownDuration - elapsed));
    }

    /// <summary>
    /// True once the room's countdown is over.
    /// </summary>
    public bool HasMatchStarted()
    {
        return GetElapsed() >= countdownDuration;
    }

    /// <summary>
    /// Seconds since the countdown began, or -1 while the room has no start time.
    /// </summary>
    private double GetElapsed()
    {
        if (!PhotonNetwork.InRoom) return -1;
        if (!PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(START_TIME_KEY, out object startObj)) return -1;
        return PhotonNetwork.Time - (double)startObj;
    }
}
