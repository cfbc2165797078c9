using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Bots only exist while the local client is alone in a visible room, and each prefab gets one
/// tracked slot.
/// </summary>
public class BotManager : MonoBehaviourPunCallbacks
{
    [Header("Bot Setup")]
    [Tooltip("List of Bot Prefabs to spawn. The manager will ensure exactly one of each is always alive.")]
    public GameObject[] botPrefabs;

    [Header("Spawn Locations & Effects")]
    [Tooltip("Drag empty GameObjects here to act as spawn points.")]
    public Transform[] spawnPoints;
    
    [Tooltip("Drag the effect GameObjects that correspond to each spawn point. Ensure this list matches the length of the Spawn Points list!")]
    public GameObject[] spawnEffects;

    [Tooltip("Delay (in seconds) before a specific bot respawns after being destroyed.")]
    public float respawnDelay = 3f;
    
    [Tooltip("How often (in seconds) the manager checks if bots are dead. Higher = better performance.")]
    public float pollRate = 0.5f;

    private bool botsEnabled = false;
    
    // Internal class to track unique bot slots
    private class BotTracker
    {
        public GameObject originalPrefab;
        public GameObject activeInstance;
        public bool isRespawning;
        /// <summary>
        /// One-based slot number appended to the bot name, so two prefabs sharing a botName still
        /// get distinct names.
        /// </summary>
        public int spawnSlotID;
    }
    
    private List<BotTracker> botTrackers = new List<BotTracker>();

    void Start()
    {
        if (botPrefabs == null || botPrefabs.Length == 0)
        {
            Debug.LogError("BotManager: No Bot Prefabs assigned!");
            return;
        }

        // spawnPoints is assumed non-null here, and spawnEffects is iterated below with the same
        // assumption.
        if (spawnPoints.Length == 0)
        {
            Debug.LogError("BotManager: No Spawn Points assigned!");
            return;
        }

        // Ensure all effects are turned off before the game starts
        foreach (GameObject eff in spawnEffects)
        {
            if (eff != null) eff.SetActive(false);
        }

        // Initialize trackers for each bot prefab
        int slotCounter = 1;
        // Null prefabs are skipped and do not use up a slot number, so slots stay consecutive.
        foreach (GameObject prefab in botPrefabs)
        {
            if (prefab != null)
            {
                BotTracker tracker = new BotTracker();
                tracker.originalPrefab = prefab;
                tracker.isRespawning = false;
                tracker.spawnSlotID = slotCounter;
                slotCounter++;
                
                botTrackers.Add(tracker);
            }
        }

        // Polling covers bots destroyed by gameplay, since no death callback reaches this manager.
        StartCoroutine(PollBotStatusRoutine());

        // Initial check
        CheckBotState();
    }

    // Photon Callbacks
    public override void OnJoinedRoom()
    {
        // Room events can arrive before or after Start, so every one of them re-evaluates whether
        // bots should exist.
        CheckBotState();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        CheckBotState();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        CheckBotState();
    }

    // State Management
    private void CheckBotState()
    {
        if (!PhotonNetwork.InRoom) return;

        bool isRoomVisible = PhotonNetwork.CurrentRoom.IsVisible;
        // Counts the local player, so 1 means no other human is present; a second player joining
        // removes all bots.
        bool isAlone = PhotonNetwork.CurrentRoom.PlayerCount == 1;

        if (isAlone && isRoomVisible)
        {
            botsEnabled = true;

            // Spawn any bot that isn't currently alive
            foreach (BotTracker tracker in botTrackers)
            {
                // Skips slots whose respawn timer is already running, so a room event cannot
                // create a duplicate bot in that slot.
                if (tracker.activeInstance == null && !tracker.isRespawning)
                {
                    SpawnBot(tracker);
                }
            }
        }
        else
        {
            botsEnabled = false;
            DestroyAllBots();
        }
    }

    private void DestroyAllBots()
    {
        // Destroy instances locally
        foreach (BotTracker tracker in botTrackers)
        {
            if (tracker.activeInstance != null)
            {
                Destroy(tracker.activeInstance);
                tracker.activeInstance = null;
            }
            // Resetting the flag lets CheckBotState spawn right away later; any respawn coroutine
            // still waiting sees botsEnabled false and skips spawning.
            tracker.isRespawning = false;
        }

        // Clean up Custom Properties (Only Master Client does this to prevent RPC spam)
        if (PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom != null)
        {
            Hashtable roomProps = new Hashtable();
            
            foreach (DictionaryEntry entry in PhotonNetwork.CurrentRoom.CustomProperties)
            {
                string key = entry.Key.ToString();
                if (key.StartsWith("BotKills_") || key.StartsWith("BotDeaths_"))
                {
                    // A null value deletes the key in Photon room properties, clearing bot kill
                    // and death stats.
                    roomProps.Add(key, null);
                }
            }

            if (roomProps.Count > 0)
            {
                PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);
            }
        }
    }

    // Respawn & Polling Logic
    private IEnumerator PollBotStatusRoutine()
    {
        while (true)
        {
            bool isGameActive = DeathmatchController.Instance != null && !DeathmatchController.Instance.gameEnded;

            if (botsEnabled && isGameActive)
            {
                foreach (BotTracker tracker in botTrackers)
                {
                    // If the bot is confirmed destroyed (null) and we aren't already waiting to respawn it
                    if (tracker.activeInstance == null && !tracker.isRespawning)
                    {
                        // The poll keeps running while bots are disabled but does nothing until
                        // botsEnabled is true and a match is running.
                        StartCoroutine(RespawnSpecificBot(tracker));
                    }
                }
            }
            yield return new WaitForSeconds(pollRate);
        }
    }

    private IEnumerator RespawnSpecificBot(BotTracker tracker)
    {
        // Set before waiting so later polls during the delay do not start a second respawn for the
        // same slot.
        tracker.isRespawning = true;
        
        yield return new WaitForSeconds(respawnDelay);

        bool isGameActive = DeathmatchController.Instance != null && !DeathmatchController.Instance.gameEnded;

        // Make sure conditions haven't changed while waiting before re-spawning
        if (botsEnabled && isGameActive && tracker.activeInstance == null)
        {
            // Runs only if bots are still enabled, the match is still running and the slot is
            // still empty (a player who joined and left meanwhile has filled it again), so bots
            // are not revived after a leave or game end, nor doubled.
            SpawnBot(tracker);
        }

        tracker.isRespawning = false;
    }

    private void SpawnBot(BotTracker tracker)
    {
        if (spawnPoints.Length == 0 || tracker.originalPrefab == null) return;

        // Random.Range with int arguments excludes the maximum, so the index always falls inside
        // the array.
        int randomIndex = Random.Range(0, spawnPoints.Length);
        Transform selectedSpawn = spawnPoints[randomIndex];

        // Spawn Bot
        tracker.activeInstance = Instantiate(tracker.originalPrefab, selectedSpawn.position, selectedSpawn.rotation);

        // Play the effect that belongs to the chosen spawn point
        if (spawnEffects[randomIndex] != null)
        {
            StartCoroutine(HandleSpawnEffect(spawnEffects[randomIndex]));
        }
        
        // Rename it uniquely (e.g. "Raptor 1", "Raptor 2")
        BotHealth health = tracker.activeInstance.GetComponent<BotHealth>();
        if (health != null && health.botInfo != null)
        {
            health.uniqueBotName = health.botInfo.botName + " " + tracker.spawnSlotID;
        }
    }

    private IEnumerator HandleSpawnEffect(GameObject effect)
    {
        effect.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        effect.SetActive(false);
    }
}
