using System.Collections;
using UnityEngine;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Keeps the team scores in room properties ("Team1Kills", "Team2Kills") and ends the match when a
/// team reaches the kill target or GameTimer's time is out. At the end the local result is saved for
/// the menu, the cursor is released and the Lobby scene is loaded while staying in the room.
/// </summary>
public class DeathmatchController : MonoBehaviourPunCallbacks
{
    public static DeathmatchController Instance;

    [Header("Match Settings")]
    [SerializeField] private int killTarget = 20;
    [Tooltip("Seconds between the end of the match and loading the lobby.")]
    [SerializeField] private float lobbyLoadDelay = 3f;
    [SerializeField] private string lobbySceneName = "Lobby";

    /// <summary>
    /// Bots respawn only while this is false.
    /// </summary>
    public bool gameEnded;

    // Index 1 and 2 are the teams. The master counts ahead of the room echo, so two kills in one
    // frame both reach the room.
    private readonly int[] teamKills = new int[3];
    private int localKills;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // A player joining mid-match picks up the scores already in the room.
        if (PhotonNetwork.InRoom)
        {
            ReadScores(PhotonNetwork.CurrentRoom.CustomProperties);
        }
    }

    /// <summary>
    /// The local player's kill in this match; called on the killer's own client.
    /// </summary>
    public void RegisterLocalKill()
    {
        localKills++;
    }

    /// <summary>
    /// Called on the master only: adds a kill to the team's score in the room properties.
    /// </summary>
    public void AddKillToTeam(int team)
    {
        teamKills[team]++;
        Hashtable props = new Hashtable();
        props[TeamKillsKey(team)] = teamKills[team];
        PhotonNetwork.CurrentRoom.SetCustomProperties(props);
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        ReadScores(propertiesThatChanged);
    }

    private void ReadScores(Hashtable props)
    {
        for (int team = 1; team <= 2; team++)
        {
            if (props.TryGetValue(TeamKillsKey(team), out object killsObj) && killsObj is int kills)
            {
                teamKills[team] = Mathf.Max(teamKills[team], kills);
            }
        }

        if (teamKills[1] >= killTarget || teamKills[2] >= killTarget)
        {
            EndMatch();
        }
    }

    /// <summary>
    /// Ends the match once: saves the local result, releases the cursor and loads the lobby. A team
    /// wins only with more kills than the other, so a tie at time-out counts as a loss for both.
    /// </summary>
    public void EndMatch()
    {
        if (gameEnded) return;
        gameEnded = true;

        int myTeam = 0;
        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out object teamObj))
        {
            myTeam = (int)teamObj;
        }
        int otherTeam = myTeam == 1 ? 2 : 1;
        bool won = teamKills[myTeam] > teamKills[otherTeam];

        Debug.Log($"DeathmatchController: match over, team 1 {teamKills[1]} - team 2 {teamKills[2]}, {(won ? "won" : "lost")}.");
        SaveResult(won);

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        StartCoroutine(LoadLobbyRoutine());
    }

    private void SaveResult(bool won)
    {
        PlayerPrefs.SetInt("TotalKills", PlayerPrefs.GetInt("TotalKills", 0) + localKills);

        string resultKey = won ? "TotalWins" : "TotalLosses";
        PlayerPrefs.SetInt(resultKey, PlayerPrefs.GetInt(resultKey, 0) + 1);

        int bestStreak = PlayersInfoManager.Instance != null ? PlayersInfoManager.Instance.BestStreak : 0;
        if (bestStreak > PlayerPrefs.GetInt("BestStrike", 0))
        {
            PlayerPrefs.SetInt("BestStrike", bestStreak);
        }

        // LevelSystem turns these into XP in the menu and then deletes them; until then the kills of
        // every match add up and a win is kept.
        PlayerPrefs.SetInt("PendingMatchKills", PlayerPrefs.GetInt("PendingMatchKills", 0) + localKills);
        if (won) PlayerPrefs.SetInt("PendingMatchWon", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The master clears the match's room properties before leaving, so the next match in the same
    /// room starts from a fresh clock and score.
    /// </summary>
    private IEnumerator LoadLobbyRoutine()
    {
        yield return new WaitForSeconds(lobbyLoadDelay);

        if (PhotonNetwork.IsMasterClient)
        {
            Hashtable props = new Hashtable();
            props[GameTimer.START_TIME_KEY] = null;
            props[TeamKillsKey(1)] = null;
            props[TeamKillsKey(2)] = null;
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }

        PhotonNetwork.LoadLevel(lobbySceneName);
    }

    private static string TeamKillsKey(int team)
    {
        return "Team" + team + "Kills";
    }
}
