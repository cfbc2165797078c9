using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.Collections;

/// <summary>
/// Outlines allies permanently and enemies only for a limited time. Ally status is relative to the
/// local player, so it is recomputed whenever either side's "team" property or this view's
/// ownership changes.
/// </summary>
public class OutlineManager : MonoBehaviourPunCallbacks, IPunOwnershipCallbacks
{
    [Header("Ally Settings")]
    [Tooltip("The maximum distance at which allies' outlines are fully visible.")]
    [SerializeField] private float allyFullDistance = 30f;
    [Tooltip("The distance at which allies' outlines completely fade out.")]
    [SerializeField] private float allyMaxDistance = 40f;

    [Header("Enemy Settings")]
    [Tooltip("How long the outline stays on an enemy after being hit.")]
    [SerializeField] private float enemyHitDuration = 3f;

    [Header("Special Ability (For Future Use)")]
    [Tooltip("Enable this in the inspector to test the reveal ability.")]
    [SerializeField] private bool testReveal = false;
    [Tooltip("Duration of the reveal ability when tested.")]
    [SerializeField] private float testRevealDuration = 6f;

    private Outline outline;
    private PhotonView photonView;
    private BotHealth botHealth;
    private bool isAlly;
    private float originalOutlineWidth;
    private Coroutine tempOutlineCoroutine;

    void Awake()
    {
        photonView = GetComponentInParent<PhotonView>();
        outline = GetComponentInChildren<Outline>();
        botHealth = GetComponentInParent<BotHealth>();

        if (outline == null)
        {
            Debug.LogError("OutlineManager requires an Outline component in its children.", this);
            this.enabled = false;
            return;
        }

        if (botHealth == null && photonView == null)
        {
            Debug.LogError("OutlineManager requires either a PhotonView (for players) or BotHealth (for bots) in its parent.", this);
            this.enabled = false;
            return;
        }

        // Captured before any fade or hit logic writes to OutlineWidth. Every later reset returns
        // to this value, even after the ally fade has set the width to zero.
        originalOutlineWidth = outline.OutlineWidth;
    }

    void Start()
    {
        InitializeOutline();
    }

    // --- Photon Callbacks ---

    public override void OnEnable()
    {
        base.OnEnable();
        PhotonNetwork.AddCallbackTarget(this);
        // Awake has already run here, and Start initializes again. Recomputing on re-enable picks
        // up team changes made while the component was disabled.
        InitializeOutline();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
    {
        // We don't need to do anything when a request is made.
    }

    public void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
    {
        if (photonView != null && targetView == photonView)
        {
            InitializeOutline();
        }
    }

    public void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
    {
        // We don't need to do anything if a request fails.
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (botHealth != null) return; // Don't do this for bots

        if (targetPlayer != null && changedProps.ContainsKey("team"))
        {
            // A change to the local player's own team can turn every other character into an ally
            // or an enemy, so either player's update triggers a refresh.
            if (targetPlayer == photonView.Owner || targetPlayer == PhotonNetwork.LocalPlayer)
            {
                InitializeOutline();
            }
        }
    }

    // --- Core Logic ---

    private void InitializeOutline()
    {
        if (outline == null) return;

        // For Bots, the "ally" state is technically the same for everyone in the game.
        if (botHealth != null)
        {
            isAlly = false; // Bots are always enemies to players.
            SetupOutlineState();
            return;
        }

        if (photonView == null) return;

        if (photonView.IsMine)
        {
            outline.enabled = false;
            return;
        }

        // With no team on either side, no outline is shown and isAlly keeps its previous value.
        if (photonView.Owner == null || PhotonNetwork.LocalPlayer == null || !photonView.Owner.CustomProperties.ContainsKey("team") || !PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            outline.enabled = false;
            return;
        }

        object ownerTeamObj = photonView.Owner.CustomProperties["team"];
        object localPlayerTeamObj = PhotonNetwork.LocalPlayer.CustomProperties["team"];

        // Convert.ToInt32 throws if a "team" value cannot be converted to an integer.
        int ownerTeam = System.Convert.ToInt32(ownerTeamObj);
        int localPlayerTeam = System.Convert.ToInt32(localPlayerTeamObj);

        isAlly = ownerTeam == localPlayerTeam;

        SetupOutlineState();
    }

    private void SetupOutlineState()
    {
        // Restores the full width, because the ally fade may have left it at zero before this
        // character became an enemy.
        outline.OutlineWidth = originalOutlineWidth;

        if (isAlly)
        {
            outline.enabled = true;

            outline.OutlineMode = Outline.Mode.OutlineAll; // Always visible, even behind walls.
            outline.OutlineColor = outline.teamColor;
        }
        else
        {
            outline.enabled = false; // Hidden by default for enemies.
            outline.OutlineMode = Outline.Mode.OutlineVisible; // Visible outline only when hit.
            outline.OutlineColor = outline.enemyColor;
        }
    }

    void Update()
    {
        // Failsafe: Ensure the outline is disabled for local players. This corrects for race conditions where the ownership transfer callback might not fire as expected.
        if (botHealth == null && photonView != null && photonView.IsMine)
        {
            if (outline.enabled)
            {
                outline.enabled = false;
            }
            return; // No other logic is needed for local players.
        }

        // Failsafe: Also check for team changes in Update in case the properties callback is missed.
        if (botHealth == null && photonView != null && photonView.Owner != null && PhotonNetwork.LocalPlayer != null)
        {
            // Only runs when both players have a team. Without a team, the state set by
            // InitializeOutline stays as it is.
            if (photonView.Owner.CustomProperties.TryGetValue("team", out object ownerTeamObj) && PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out object localPlayerTeamObj))
            {
                int ownerTeam = System.Convert.ToInt32(ownerTeamObj);
                int localPlayerTeam = System.Convert.ToInt32(localPlayerTeamObj);
                bool shouldBeAlly = ownerTeam == localPlayerTeam;

                if (shouldBeAlly != isAlly)
                {
                    InitializeOutline(); // Re-initialize to update all settings.
                }
            }
        }

        // --- Dynamic Outline Width for Allies ---
        if (isAlly && outline.enabled)
        {
            HandleAllyDistanceFade();
        }

        // --- Temporary Test for Reveal ---
        if (testReveal)
        {
            // Cleared after one call, so ticking the inspector box fires exactly one reveal.
            RevealEnemy(testRevealDuration);
            testReveal = false;
        }
    }

    private void HandleAllyDistanceFade()
    {
        if (Camera.main == null) return;

        float distance = Vector3.Distance(transform.position, Camera.main.transform.position);

        // The arguments to InverseLerp are reversed so that t is 1 at allyFullDistance and 0 at
        // allyMaxDistance. With the defaults of 30 and 40, a distance of 35 gives t = 0.5, which
        // is half width.
        if (distance >= allyMaxDistance)
        {
            // Player is too far, hide the outline completely.
            outline.OutlineWidth = 0;
        }
        else if (distance > allyFullDistance)
        {
            // Player is within the fade range, lerp the outline width.
            float t = Mathf.InverseLerp(allyMaxDistance, allyFullDistance, distance);
            outline.OutlineWidth = originalOutlineWidth * t;
        }
        else
        {
            // Player is close, use the full outline width.
            outline.OutlineWidth = originalOutlineWidth;
        }
    }

    // --- Public Methods for Other Systems ---

    public void ShowOutlineOnHit()
    {
        if (isAlly) return; // Don't show hit highlight on allies
        // Failsafe: Do not show hit highlight on my own non-bot character
        if (botHealth == null && photonView != null && photonView.IsMine) return;

        // Stopping the running timer makes a new hit or reveal restart the full duration.
        // Otherwise the older coroutine would hide the outline early.
        if (tempOutlineCoroutine != null) StopCoroutine(tempOutlineCoroutine);
        outline.OutlineWidth = originalOutlineWidth; // Use full width for hits
        // A hit uses OutlineVisible, so it shows only where the enemy is unoccluded. A reveal uses
        // OutlineAll, which shows through walls.
        tempOutlineCoroutine = StartCoroutine(TemporaryOutline(enemyHitDuration, Outline.Mode.OutlineVisible, outline.enemyColor));
    }

    public void RevealEnemy(float duration)
    {
        if (isAlly) return; // Cannot reveal allies
        // Failsafe: Do not reveal my own non-bot character
        if (botHealth == null && photonView != null && photonView.IsMine) return;

        if (tempOutlineCoroutine != null) StopCoroutine(tempOutlineCoroutine);
        outline.OutlineWidth = originalOutlineWidth; // Use full width for reveals
        tempOutlineCoroutine = StartCoroutine(TemporaryOutline(duration, Outline.Mode.OutlineAll, outline.enemyColor));
    }

    // --- Private Helper Coroutines ---

    private IEnumerator TemporaryOutline(float duration, Outline.Mode mode, Color color)
    {
        outline.OutlineMode = mode;
        outline.OutlineColor = color;
        outline.enabled = true;

        // WaitForSeconds uses scaled time, so the duration stretches or shrinks with
        // Time.timeScale.
        yield return new WaitForSeconds(duration);

        // If the team changed to ally during the wait, the outline is left on for the permanent
        // ally display.
        if (!isAlly) // Only hide it if it's still an enemy
        {
            outline.enabled = false;
        }
        tempOutlineCoroutine = null;
    }
}
