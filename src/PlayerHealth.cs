/*
 * Tracks a networked player's health and handles hits, kills, death and respawn. Damage arrives as
 * RPCs but is applied only on the owning client. That client changes CurrentHealth, shows its own
 * hit feedback, and sends RPCs to all clients for effects, the kill log and death, while other
 * clients receive CurrentHealth through OnPhotonSerializeView. On spawn, the owner makes the
 * player invulnerable on every client for five seconds. On death, every client plays a death
 * animation, and after four seconds the owner asks SpawnManager for a respawn and destroys this
 * network object.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class PlayerHealth : MonoBehaviourPunCallbacks, IPunObservable
{


    [Header("Health Settings")]
    public float maxHealth ;
    public bool IsInvulnerable { get; private set; } = false;
    public float CurrentHealth { get; private set; }

    [Header("Spawn Protection")]
    [Tooltip("The shield UI object to show during spawn protection.")]
    public GameObject shieldUI;

    [Header("Ability Effects")]
    [Tooltip("The visual effect GameObject to enable when hit by an electric ability.")]
    public GameObject electricHitEffect;

    [Header("Ragdoll Settings")]
    [Tooltip("The parent GameObject of your character's ragdoll bones.")]
    public GameObject ragdollRoot;
    [Tooltip("The main Animator for the character.")]
    public Animator animator;
    [SerializeField] private Rig[] rigs;
    [SerializeField] private GameObject MarkerAndHealthBar;
    [Header("UI")]
    [Tooltip("Reference to the script that manages the hit direction indicator UI.")]
    [SerializeField] private HitIndicatorUI hitIndicatorUI;

    // Components
    private CharacterController controller;
    private WeaponManagement weaponManagement;
    /// <summary>
    /// Set once health reaches zero; both damage methods return early while it is set, so a dying
    /// player can't die twice.
    /// </summary>
    private bool isDead;
    private BloodSplatterUI bloodSplatterEffect;
    [SerializeField] private HealthBar healthBar;
    private HealthBarVisibilityController healthBarVisibilityController;
    /// <summary>
    /// Where the latest attacker stood, kept so the death animation can choose a front or back
    /// fall; the flag tells a real position from an unset one.
    /// </summary>
    private Vector3 lastAttackerPosition;
    private bool hasLastAttackerPosition;
    private SpawnManager spawnManager;
    private PlayerInfo playerInfo;
    private DisplayUI displayUI;
    private PlayerSoundManager soundManager;

    private void Awake()
    {
        playerInfo = GetComponent<PlayerInfo>();
        soundManager = GetComponent<PlayerSoundManager>();
        // PlayerInfo must be on this same object; without it this line throws and the rest of
        // Awake never runs.
        maxHealth = playerInfo.health;
        CurrentHealth = maxHealth;

        controller = GetComponent<CharacterController>();
        weaponManagement = GetComponentInChildren<WeaponManagement>();
        bloodSplatterEffect = FindObjectOfType<BloodSplatterUI>();
        healthBarVisibilityController = GetComponent<HealthBarVisibilityController>();

        if (electricHitEffect != null)
        {
            electricHitEffect.SetActive(false);
        }


        // Scene UI lookups happen only on the owning client, so on remote copies displayUI and
        // spawnManager stay unset and hitIndicatorUI keeps its serialized value.
        if (photonView.IsMine)
        {
            displayUI = FindObjectOfType<DisplayUI>();
            spawnManager = FindObjectOfType<SpawnManager>();
            hitIndicatorUI = FindObjectOfType<HitIndicatorUI>();

            if (hitIndicatorUI != null)
            {
                hitIndicatorUI.Initialize(this.transform);
            }
        }
    }

    private void Start()
    {
        // Only the owner binds the scene's HealthBar to itself and starts spawn protection, which
        // the RPCs then spread to all clients.
        if (photonView.IsMine)
        {
            HealthBar healthBar = FindObjectOfType<HealthBar>();
            if (healthBar != null)
            {
                healthBar.SetTargetPlayer(this);
            }
            StartCoroutine(HandleSpawnProtection());
        }
    }

    private IEnumerator HandleSpawnProtection()
    {
        // RpcTarget.All includes the sender, so the owner's own flag and shield turn on too.
        photonView.RPC("RPC_SetInvulnerability", RpcTarget.All, true);
        yield return new WaitForSeconds(5f);
        photonView.RPC("RPC_SetInvulnerability", RpcTarget.All, false);
    }

    [PunRPC]
    private void RPC_SetInvulnerability(bool state)
    {
        IsInvulnerable = state;
        if (shieldUI != null)
        {
            shieldUI.SetActive(state);
        }

        // Update health bar visibility when invulnerability changes
        if (healthBarVisibilityController != null)
        {
            healthBarVisibilityController.UpdateHealthBarVisibility();
        }
    }

    [PunRPC]
    public void TakeDamage(float damage, string weaponName, Player attacker)
    {

        

        // Damage is applied only on the owning client, and other clients get the new value through
        // serialization. A missing attacker, zero or negative damage, spawn protection or death
        // drops the hit with no feedback.
        if (IsInvulnerable || attacker == null || damage <= 0 || !photonView.IsMine || isDead)
        {
            return;
        }

        PhotonView attackerView = null;
        // Takes the first PhotonView owned by the attacker that also has an AttackManager. If none
        // is found it stays null, and the hit indicator and the kill confirmation are skipped.
        foreach (PhotonView view in PhotonNetwork.PhotonViewCollection)
        {
            if (view.Owner == attacker && view.GetComponent<AttackManager>() != null)
            {
                attackerView = view;
                break;
            }
        }

        if (attackerView != null && hitIndicatorUI != null)
        {
            lastAttackerPosition = attackerView.transform.position;
            hasLastAttackerPosition = true;
            hitIndicatorUI.ShowIndicator(attackerView.transform);
        }

        if (bloodSplatterEffect != null)
        {
            bloodSplatterEffect.ShowSplatter();
        }

        // Clamped between zero and maxHealth, e.g. 30 health and 50 damage gives 0, not -20.
        CurrentHealth = Mathf.Clamp(CurrentHealth - damage, 0f, maxHealth);

        // Only this exact weapon name triggers the electric effect, which then plays on every
        // client.
        if (weaponName == "Electric Field")
        {
            photonView.RPC("RPC_ShowElectricHitEffect", RpcTarget.All);
        }

        // Notify the attacker they are getting hit (plays outline on the attacker's client)
        photonView.RPC("RPC_NotifyGotHit", RpcTarget.All, attacker.ActorNumber);

        // Notify player hit for health bar visibility
        if (healthBarVisibilityController != null)
        {
            healthBarVisibilityController.OnPlayerHit(attacker);
        }
        else
        {
            // Fallback: Use static method
            HealthBarVisibilityController.NotifyPlayerHit(photonView.Owner, attacker);
        }

        if (CurrentHealth <= 0)
        {
            // Set before any death RPC is sent, so hits arriving while those are in flight are
            // ignored.
            isDead = true;

            if (PlayersInfoManager.Instance != null)
            {
                PlayersInfoManager.Instance.AddDeath();
            }

            // -1 stands for no attacker view; receivers that find no view with this ID fall back
            // to the victim's weapon icon.
            int attackerViewID = attackerView != null ? attackerView.ViewID : -1;
            photonView.RPC("RPC_BroadcastKillLog", RpcTarget.All, attacker.ActorNumber, photonView.Owner.ActorNumber, attackerViewID, weaponName);

            if (attackerView != null)
            {
                // Sent only to the attacker's client, on the attacker's own player object.
                attackerView.RPC("Client_ConfirmKill", attacker);
            }
            // Vector3.zero means no known attacker position, which Death reads as not hit from
            // behind.
            if (hasLastAttackerPosition)
            {
                photonView.RPC("RPC_Die", RpcTarget.All, lastAttackerPosition);
            }
            else
            {
                photonView.RPC("RPC_Die", RpcTarget.All, Vector3.zero);
            }
        }

        // TakeDamage only gets this far on the victim's owner, so this log line is sent only when
        // that owner is the master client.
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("LogHit", RpcTarget.All, attacker.NickName, photonView.Owner.NickName, weaponName);
        }
    }

    /// <summary>
    /// Runs on every client. Only the master client adds the team kill, so it is counted once, and
    /// the killer's own client registers its local kill. Every client then shows the kill log, and
    /// a self-kill skips both counts and shows suicide text.
    /// </summary>
    [PunRPC]
    private void RPC_BroadcastKillLog(int killerActorNumber, int victimActorNumber, int attackerViewID, string killWeapon)
    {
        Player killer = PhotonNetwork.CurrentRoom.GetPlayer(killerActorNumber);
        Player victim = PhotonNetwork.CurrentRoom.GetPlayer(victimActorNumber);
        
        


        if (PhotonNetwork.IsMasterClient && killer != null && victim != null && killerActorNumber != victimActorNumber)
        {
            if (killer.CustomProperties.ContainsKey("team"))
            {
                // The team property is cast straight to int, so it must have been stored as an
                // int.
                int killerTeam = (int)killer.CustomProperties["team"];
                if (DeathmatchController.Instance != null)
                {
                    DeathmatchController.Instance.AddKillToTeam(killerTeam);
                }
            }
        }

        if (killer != null && killer.IsLocal)
        {
            if (killerActorNumber != victimActorNumber)
            {
                if (DeathmatchController.Instance != null)
                {
                    DeathmatchController.Instance.RegisterLocalKill();
                }

            }
        }

        // A player not found in the room gets no kill-log line, though the counting above has
        // already run where it could.
        if (killer == null || victim == null) return;

        string killerName = GetColoredName(killer);
        string victimName = GetColoredName(victim);

        if (killerActorNumber == victimActorNumber)
        {
            victimName = "Sucide";
            killWeapon = "Suicide";
        }

        // The icon comes from the attacker's PlayerInfo when that view exists on this client,
        // otherwise from the victim's own PlayerInfo.
        Sprite weaponIcon = null;
        PhotonView attackerView = PhotonView.Find(attackerViewID);
        if (attackerView != null)
        {
            PlayerInfo attackerInfo = attackerView.GetComponent<PlayerInfo>();
            if (attackerInfo != null)
            {
                weaponIcon = attackerInfo.weaponIcon;
            }
        }
        if (weaponIcon == null && playerInfo != null)
        {
            weaponIcon = playerInfo.weaponIcon;
        }

        DisplayUI ui = FindObjectOfType<DisplayUI>();
        if (ui != null)
        {
            ui.ShowKillLog(killerName, victimName, weaponIcon, killWeapon);
        }
    }

    /// <summary>
    /// Wraps the name in a rich-text color tag as seen by the local client. The first color is used
    /// when both players have a team property and the teams match, which includes the local player
    /// itself. The other color is used otherwise, including when either team is missing.
    /// </summary>
    private string GetColoredName(Player targetPlayer)
    {
        object localTeamObj;
        PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out localTeamObj);

        object targetTeamObj;
        targetPlayer.CustomProperties.TryGetValue("team", out targetTeamObj);

        string colorHex = "#EC6161";
        if (localTeamObj != null && targetTeamObj != null)
        {
            int localTeam = (int)localTeamObj;
            int targetTeam = (int)targetTeamObj;
            if (localTeam == targetTeam)
            {
                colorHex = "#73CFF5";
            }
        }
        return $"<color={colorHex}>{targetPlayer.NickName}</color>";
    }

    /// <summary>
    /// Runs on every client for the victim's object. Self-inflicted damage is ignored. Otherwise
    /// every client plays the damage sound, and clients whose local player shares the attacker's
    /// team, the attacker included, flash this player's outline.
    /// </summary>
    [PunRPC]
    private void RPC_NotifyGotHit(int attackerActorNumber)
    {
        Player attackerPlayer = PhotonNetwork.CurrentRoom.GetPlayer(attackerActorNumber);
        if (attackerPlayer == null || PhotonNetwork.LocalPlayer == null) return;

        if (attackerPlayer == photonView.Owner) return;

        // Play damage sound when hit
        if (soundManager != null)
        {
            soundManager.PlayDamageSound();
        }

        object attackerTeamObj;
        attackerPlayer.CustomProperties.TryGetValue("team", out attackerTeamObj);
        object localTeamObj;
        PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out localTeamObj);

        if (attackerTeamObj != null && localTeamObj != null)
        {
            int attackerTeam = (int)attackerTeamObj;
            if ((int)localTeamObj == attackerTeam)
            {
                OutlineManager myOutline = GetComponent<OutlineManager>();
                if (myOutline != null)
                {
                    myOutline.ShowOutlineOnHit();
                }
            }
        }
    }

    [PunRPC]
    private void LogHit(string attackerName, string victimName, string weaponName)
    {
        Debug.Log($"<color=red>{attackerName}</color> shot <color=cyan>{victimName}</color> with <color=yellow>{weaponName}</color>");
    }

    /// <summary>
    /// Runs on every client so each copy hides its marker and plays the death pose; only the owner
    /// schedules the respawn and the destroy.
    /// </summary>
    [PunRPC]
    private void RPC_Die(Vector3 attackerPosition)
    {
        // Play death sound when player dies
        if (soundManager != null)
        {
            soundManager.PlayDeathSound();
        }

        Debug.Log($"{photonView.Owner.NickName} has been eliminated.");

        MarkerAndHealthBar.SetActive(false);

        Death(attackerPosition);

        if (photonView.IsMine)
        {
            StartCoroutine(RespawnCoroutine(4f));
        }
    }

    /// <summary>
    /// The respawn is requested first, then PhotonNetwork.Destroy removes this object on all
    /// clients, whether or not a SpawnManager was found.
    /// </summary>
    IEnumerator RespawnCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (spawnManager != null)
        {
            spawnManager.RespawnPlayer();
        }
        else
        {
            Debug.LogError("SpawnManager not found! Cannot respawn.");
        }

        PhotonNetwork.Destroy(gameObject);
    }

    private void Death(Vector3 attackerPosition)
    {
        // Without an Animator nothing here runs: weapons, layers and rigs are only touched inside
        // this check.
        if (animator != null)
        {
            weaponManagement.DisableAllWeapon();
            animator.applyRootMotion = true;

            // These layers are set to zero weight so they no longer blend over the death clip.
            animator.SetLayerWeight(4, 0f);
            animator.SetLayerWeight(3, 0f);
            animator.SetLayerWeight(5, 0f);
            animator.SetLayerWeight(6, 0f);


            if (animator.GetLayerWeight(1) > 0) // 1 is the crouch layer
            {
                // The crouch layer is zeroed too, and the crouching death clip plays instead of
                // either standing one.
                animator.SetLayerWeight(1, 0f);
                animator.Play("CrouchDeath");
            }
            else
            {
                bool hitFromBehind = false;
                if (attackerPosition != Vector3.zero)
                {
                    Vector3 directionToAttacker = (attackerPosition - transform.position).normalized;
                    // Below -0.6 the attacker is more than about 127 degrees from where the player
                    // faces. Straight behind gives -1 and Death2; to the side gives 0 and Death.
                    hitFromBehind = Vector3.Dot(transform.forward, directionToAttacker) < -0.6f;
                }

                if (hitFromBehind)
                {
                    animator.Play("Death2");
                }
                else
                {
                    animator.Play("Death");
                }
            }

            // Zeroing every rig's weight removes its constraints from the pose so the death clip
            // plays unaltered.
            foreach (Rig rig in rigs)
            {
                rig.weight = 0f;
            }

            controller.enabled = true;
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The owner writes and other clients read the single float in the same order; this runs
        // only while the component is observed by the PhotonView.
        if (stream.IsWriting)
        {
            stream.SendNext(CurrentHealth);
        }
        else
        {
            CurrentHealth = (float)stream.ReceiveNext();
        }
    }


    /// <summary>
    /// Toggles the shield on this client only and leaves IsInvulnerable unchanged.
    /// </summary>
    public void TheShieldUI(bool show)
    {
       shieldUI.SetActive(show);
    }

    [PunRPC]
    public void RPC_ShowElectricHitEffect()
    {
        if (electricHitEffect != null)
        {
            // Stop a running effect coroutine before starting a new one,
            // so two electric hits in a row restart the effect.
            StopCoroutine("ShowElectricEffectCoroutine");
            // Both calls pass the method name, because StopCoroutine with a string only stops
            // coroutines that were started with a string.
            StartCoroutine("ShowElectricEffectCoroutine");
        }
    }

    private IEnumerator ShowElectricEffectCoroutine()
    {
        electricHitEffect.SetActive(true);
        yield return new WaitForSeconds(1f); // The effect lasts for 1 second
        electricHitEffect.SetActive(false);
    }
    
    // Method for taking bot damage
    [PunRPC]
    public void TakeBotDamage(float damage, string botName, Vector3 botHitPosition)
    {
        // Same owner-only rule as TakeDamage, but there is no attacking player: the bot is known
        // only by its name and hit position.
        if (IsInvulnerable || damage <= 0 || !photonView.IsMine || isDead)
        {
            return;
        }

        // Show hit indicator for bot attack
        if (hitIndicatorUI != null)
        {
            lastAttackerPosition = botHitPosition;
            hasLastAttackerPosition = true;
            
            // Create a temporary transform at the bot's hit position for the indicator
            GameObject tempIndicatorTarget = new GameObject("BotHitOrigin");
            tempIndicatorTarget.transform.position = botHitPosition;
            hitIndicatorUI.ShowIndicator(tempIndicatorTarget.transform);
            
            // Destroy the temporary object after a short delay
            Destroy(tempIndicatorTarget, 3f);
        }

        if (bloodSplatterEffect != null)
        {
            bloodSplatterEffect.ShowSplatter();
        }

        CurrentHealth = Mathf.Clamp(CurrentHealth - damage, 0f, maxHealth);

        // Play damage sound when hit
        if (soundManager != null)
        {
            // Unlike player hits, the damage sound plays only on the owner's client here, since no
            // hit RPC is sent.
            soundManager.PlayDamageSound();
        }

        // Update health bar visibility (for bot damage)
        if (healthBarVisibilityController != null)
        {
            healthBarVisibilityController.UpdateHealthBarVisibility();
        }

        if (CurrentHealth <= 0)
        {
            isDead = true;

            if (PlayersInfoManager.Instance != null)
            {
                PlayersInfoManager.Instance.AddDeath();
                PlayersInfoManager.Instance.AddBotKill(botName);
            }

            // Broadcast bot kill log
            photonView.RPC("RPC_BroadcastBotKillLog", RpcTarget.All, botName, photonView.Owner.ActorNumber);

            // The bot's hit position takes the attacker position's place when the death animation
            // is chosen.
            photonView.RPC("RPC_Die", RpcTarget.All, botHitPosition);
        }
    }
    
    /// <summary>
    /// Runs on every client. The master client credits the kill to the victim's opposing team,
    /// mapping team 1 to 2 and any other value to 1, so a team 2 victim gives team 1 the kill.
    /// </summary>
    [PunRPC]
    private void RPC_BroadcastBotKillLog(string botKillerName, int victimActorNumber)
    {
        Player victim = PhotonNetwork.CurrentRoom.GetPlayer(victimActorNumber);
        
        if (PhotonNetwork.IsMasterClient && victim != null)
        {
            if (victim.CustomProperties.TryGetValue("team", out object victimTeamObj))
            {
                int killerTeam = (int)victimTeamObj == 1 ? 2 : 1;
                
                if (DeathmatchController.Instance != null)
                {
                    DeathmatchController.Instance.AddKillToTeam(killerTeam);
                }
            }
        }

        if (victim == null) return;

        string killerName = $"<color=#EC6161>{botKillerName}</color>";
        string victimName = GetColoredName(victim);

        DisplayUI ui = FindObjectOfType<DisplayUI>();
        if (ui != null)
        {
            // Try to match icon and weapon name using DisplayUI's bot database
            Sprite weaponIcon = null;
            string botWeaponName = "Bot Weapon";
            if (ui.botDatabase != null)
            {
                // Sort by name length descending to prioritize longer names (e.g., "Bot Nova Blast" over "Bot Nova")
                foreach (var botInfo in ui.botDatabase.OrderByDescending(b => b.botName.Length).ToList())
                {
                    // Matches the bot name exactly, or as a prefix followed by a space, so "Bot
                    // Nova 2" would match an entry "Bot Nova"; the longest-first order picks the
                    // most specific entry. With no match the icon stays null and the name stays
                    // "Bot Weapon".
                    if (botKillerName == botInfo.botName || botKillerName.StartsWith(botInfo.botName + " "))
                    {
                        weaponIcon = botInfo.weaponIcon;
                        botWeaponName = botInfo.weaponName;
                        break;
                    }
                }
            }
            
            ui.ShowKillLog(killerName, victimName, weaponIcon, botWeaponName);
        }
    }
}
