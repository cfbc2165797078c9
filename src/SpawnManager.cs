using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Gives the local player a team, keeps the chosen hero and spawns it at one of the spawn points.
/// The prefab order must match the hero buttons: 0 Nova, 1 Ash, 2 Terra, 3 Blitz.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    public static SpawnManager Instance;

    [Header("Heroes")]
    [Tooltip("Hero prefabs in button order. A prefab's name is published as \"character\" and passed to PhotonNetwork.Instantiate.")]
    public GameObject[] characterPrefabs;

    [Header("Spawn Locations")]
    public Transform[] spawnPoints;

    // Player properties outlive the room, so a "team" is kept only in the room it was set in.
    private static string teamRoomName;
    private string selectedCharacter;
    private bool hasSpawned;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        if (PhotonNetwork.InRoom)
        {
            AssignTeam();
        }
    }

    /// <summary>
    /// A team already set in this room is kept; otherwise the local player joins the team with fewer players,
    /// team 1 on a tie.
    /// </summary>
    private void AssignTeam()
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team") &&
            teamRoomName == PhotonNetwork.CurrentRoom.Name) return;

        int team1Count = 0;
        int team2Count = 0;
        foreach (Player member in PhotonNetwork.PlayerList)
        {
            if (member.IsLocal) continue;
            if (member.CustomProperties.TryGetValue("team", out object teamObj))
            {
                if ((int)teamObj == 1) team1Count++;
                else if ((int)teamObj == 2) team2Count++;
            }
        }

        int team = team1Count <= team2Count ? 1 : 2;
        Hashtable props = new Hashtable();
        props["team"] = team;
        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
        teamRoomName = PhotonNetwork.CurrentRoom.Name;
        Debug.Log($"SpawnManager: joined team {team}.");
    }

    /// <summary>
    /// Keeps the pick without telling the other players.
    /// </summary>
    public void SetCharacterLocal(string characterName)
    {
        selectedCharacter = characterName;
    }

    /// <summary>
    /// Keeps the pick and publishes it as "character", which locks the hero for teammates.
    /// </summary>
    public void SetCharacter(string characterName)
    {
        selectedCharacter = characterName;

        Hashtable props = new Hashtable();
        props["character"] = characterName;
        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
    }

    /// <summary>
    /// True once the match has started (the countdown is over), so a player joining mid-match
    /// spawns straight away.
    /// </summary>
    public bool IsGameInProgress()
    {
        return GameTimer.Instance != null && GameTimer.Instance.HasMatchStarted();
    }

    /// <summary>
    /// Spawns the chosen hero once and marks the local player as "spawned".
    /// </summary>
    public void AttemptSpawn()
    {
        if (hasSpawned) return;
        hasSpawned = true;

        SpawnCharacter();

        Hashtable props = new Hashtable();
        props["spawned"] = true;
        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
    }

    /// <summary>
    /// Spawns the same hero again; PlayerHealth destroys the dead one right after.
    /// </summary>
    public void RespawnPlayer()
    {
        SpawnCharacter();
    }

    private void SpawnCharacter()
    {
        Transform spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
        PhotonNetwork.Instantiate(selectedCharacter, spawnPoint.position, spawnPoint.rotation);
        Debug.Log($"SpawnManager: spawned {selectedCharacter} at {spawnPoint.name}.");
    }
}
