/*
 * Decides on each client whether one networked player's health UI shows, and in which colours, by
 * comparing the owner's "team" property with the local player's. Start registers the controller in
 * a static map keyed by owner, and NotifyPlayerHit uses that map to reach the victim's controller.
 * OnPlayerHit then sends an RPC to all clients, and those on the attacker's team open the enemy
 * bar for enemyHealthBarDuration seconds. UpdateHealthBarVisibility applies the state. It runs
 * again on team changes, room joins and leaves, and when the timed bar opens or closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using ChocDino.UIFX;
using System.Collections.Generic;
using System.Collections;
using Kamgam.UGUIWorldImage;
using Kamgam.UGUIParticles;

public class HealthBarVisibilityController : MonoBehaviourPunCallbacks
{
    private PlayerUIController playerUIController;
    private PlayerHealth playerHealth;
    
    [Header("Settings")]
    [Tooltip("How long enemy health bars stay visible after being hit (in seconds)")]
    public float enemyHealthBarDuration = 3f;
    
    /// <summary>
    /// Handle of the pending hide timer, kept so a new hit can cancel it and restart the countdown.
    /// </summary>
    private Coroutine hideHealthBarCoroutine;
    /// <summary>
    /// Only read in the enemy branch of UpdateHealthBarVisibility, where it decides whether the bar
    /// shows.
    /// </summary>
    private bool isEnemyHealthBarVisible = false;
    /// <summary>
    /// Shared by all instances on this client; an entry lives from Start to OnDestroy, so a player
    /// without a spawned controller is simply not found.
    /// </summary>
    private static Dictionary<Player, HealthBarVisibilityController> allControllers = new Dictionary<Player, HealthBarVisibilityController>();

    private void Awake()
    {
        playerUIController = GetComponentInChildren<PlayerUIController>();
        playerHealth = GetComponent<PlayerHealth>();
        
        // Disabling here means Start never runs, so a controller missing either component is never
        // registered or drawn.
        if (playerUIController == null)
        {
            Debug.LogError("HealthBarVisibilityController requires a PlayerUIController component on a child GameObject!");
            enabled = false;
            return;
        }
        
        if (playerHealth == null)
        {
            Debug.LogError("HealthBarVisibilityController requires a PlayerHealth component on the same GameObject!");
            enabled = false;
            return;
        }
    }

    private void Start()
    {
        if (photonView != null && photonView.Owner != null)
        {
            allControllers[photonView.Owner] = this;
        }
        
        // Initialize and cache GlowFilter components
        InitializeGlowComponents();
        
        UpdateHealthBarVisibility();
    }

    private void InitializeGlowComponents()
    {
        if (playerUIController != null)
        {
            // A GlowFilter assigned in the inspector is kept; only empty slots are filled from the
            // image's own object, before Start's first visibility pass colours them.
            if (playerUIController.GlowHealthBar == null && playerUIController.healthBarFill != null)
            {
                playerUIController.GlowHealthBar = playerUIController.healthBarFill.GetComponent<GlowFilter>();
            }
            
            if (playerUIController.GlowMark == null && playerUIController.Mark != null)
            {
                playerUIController.GlowMark = playerUIController.Mark.GetComponent<GlowFilter>();
            }
        }
    }

    private void OnDestroy()
    {
        if (photonView != null && photonView.Owner != null)
        {
            allControllers.Remove(photonView.Owner);
        }
    }

    public void UpdateHealthBarVisibility()
    {
        if (playerUIController == null || playerUIController.uiContainer == null)
        {
            return;
        }
        
        // The branches are checked in order: the own player hides its UI, teammates always show
        // green, an invulnerable enemy always shows grey, and any other enemy shows red only while
        // the hit timer runs.
        if (photonView.IsMine)
        {
            playerUIController.uiContainer.SetActive(false);
        }
        else if (IsTeammate())
        {
            playerHealth.TheShieldUI(false);
            playerUIController.uiContainer.SetActive(true);
            
            if (playerUIController.healthBarFill != null)
            {
                playerUIController.healthBarFill.color = Color.green;
            }
            
            if (playerUIController.GlowHealthBar != null)
            {
                playerUIController.GlowHealthBar.Color = Color.green;
            }
            
            if (playerUIController.Mark != null)
            {
                playerUIController.Mark.color = Color.blue;
            }
            if (playerUIController.GlowMark != null)
            {
                playerUIController.GlowMark.Color = Color.blue;
            }
        }
        else if (playerHealth != null && playerHealth.IsInvulnerable)
        {
            playerUIController.uiContainer.SetActive(true);
            
            if (playerUIController.healthBarFill != null)
            {
                playerUIController.healthBarFill.color = Color.grey;
            }
            
            if (playerUIController.GlowHealthBar != null)
            {
                playerUIController.GlowHealthBar.Color = Color.grey;
            }
            
            if (playerUIController.Mark != null)
            {
                playerUIController.Mark.color = Color.red;
            }
            if (playerUIController.GlowMark != null)
            {
                playerUIController.GlowMark.Color = Color.red;
            }
        }
        else
        {
            playerHealth.TheShieldUI(false);
            // Shown only between a qualifying hit and the end of HideEnemyHealthBarAfterDelay.
            playerUIController.uiContainer.SetActive(isEnemyHealthBarVisible);
            
            if (playerUIController.healthBarFill != null)
            {
                playerUIController.healthBarFill.color = Color.red;
            }
            
            if (playerUIController.GlowHealthBar != null)
            {
                playerUIController.GlowHealthBar.Color = Color.red;
            }
            
            if (playerUIController.Mark != null)
            {
                playerUIController.Mark.color = Color.red;
            }
            if (playerUIController.GlowMark != null)
            {
                playerUIController.GlowMark.Color = Color.red;
            }
        }
    }

    private bool IsTeammate()
    {
        if (PhotonNetwork.LocalPlayer == null || photonView.Owner == null) return false;

        object localTeam, otherTeam;
        bool hasLocalTeam = PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out localTeam);
        bool hasOtherTeam = photonView.Owner.CustomProperties.TryGetValue("team", out otherTeam);

        // A missing or null team on either side counts as not a teammate, so the player falls
        // through to the enemy branches.
        if (!hasLocalTeam || !hasOtherTeam || localTeam == null || otherTeam == null) return false;

        // Comparing text lets the same number match however it is stored on each side, e.g. 2 and
        // "2".
        return localTeam.ToString().Equals(otherTeam.ToString());
    }

    public void OnPlayerHit(Player attacker)
    {
        if (attacker == null) return;

        object attackerTeam, victimTeam;
        bool attackerHasTeam = attacker.CustomProperties.TryGetValue("team", out attackerTeam);
        bool victimHasTeam = photonView.Owner.CustomProperties.TryGetValue("team", out victimTeam);

        // Hits between players of the same team, or where either player lacks a team, send
        // nothing.
        if (attackerHasTeam && victimHasTeam && !attackerTeam.Equals(victimTeam))
        {
            string teamName = attackerTeam != null ? attackerTeam.ToString() : null;
            if (!string.IsNullOrEmpty(teamName))
            {
                photonView.RPC("RPC_ShowEnemyHealthBar", RpcTarget.All, teamName);
            }
        }
    }

    [PunRPC]
    private void RPC_ShowEnemyHealthBar(string attackerTeamName)
    {
        object localTeam;
        // Runs on every client; only those whose team text equals the attacker's, and who are not
        // on the victim's team, open the bar, so the attacker's whole team sees it.
        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out localTeam) && localTeam != null)
        {
            if (localTeam.ToString().Equals(attackerTeamName) && !IsTeammate())
            {
                ShowEnemyHealthBar();
            }
        }
    }

    private void ShowEnemyHealthBar()
    {
        // Stopping the old timer makes each hit restart the countdown: with a 3 second duration,
        // hits at 0 s and 2 s keep the bar up until 5 s.
        if (hideHealthBarCoroutine != null)
        {
            StopCoroutine(hideHealthBarCoroutine);
        }
        
        isEnemyHealthBarVisible = true;
        UpdateHealthBarVisibility();
        
        hideHealthBarCoroutine = StartCoroutine(HideEnemyHealthBarAfterDelay());
    }

    private IEnumerator HideEnemyHealthBarAfterDelay()
    {
        yield return new WaitForSeconds(enemyHealthBarDuration);
        
        isEnemyHealthBarVisible = false;
        UpdateHealthBarVisibility();
        hideHealthBarCoroutine = null;
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (changedProps.ContainsKey("team"))
        {
            // A team change on the owner or on the local player can move this player between the
            // teammate and enemy branches.
            if (targetPlayer == photonView.Owner || targetPlayer == PhotonNetwork.LocalPlayer)
            {
                UpdateHealthBarVisibility();
            }
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Each controller gets this callback and refreshes every registered controller, not only
        // itself.
        foreach (var controller in allControllers.Values)
        {
            if (controller != null)
            {
                controller.UpdateHealthBarVisibility();
            }
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        foreach (var controller in allControllers.Values)
        {
            if (controller != null)
            {
                controller.UpdateHealthBarVisibility();
            }
        }
    }

    public static void NotifyPlayerHit(Player hitPlayer, Player attacker)
    {
        // A hit on a player with no registered controller on this client is ignored.
        if (allControllers.ContainsKey(hitPlayer))
        {
            allControllers[hitPlayer].OnPlayerHit(attacker);
        }
    }
}
