using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Colours a thrown grenade's outline by comparing the owner's "team" property with the local
/// player's; the outline stays hidden until both values are known.
/// </summary>
public class GrenadeOutlineController : MonoBehaviourPunCallbacks
{
    [Header("Outline Settings")]
    [Tooltip("Reference to the Outline component on this grenade.")]
    [SerializeField] private Outline outline;
    
    [Tooltip("Outline color for ally grenades.")]
    [SerializeField] private Color allyColor = Color.blue;
    
    [Tooltip("Outline color for enemy grenades.")]
    [SerializeField] private Color enemyColor = Color.red;
    
    [Tooltip("Width of the grenade outline.")]
    [SerializeField] private float outlineWidth = 3f;
    
    [Tooltip("Outline mode (OutlineAll = visible through walls).")]
    [SerializeField] private Outline.Mode outlineMode = Outline.Mode.OutlineAll;

    /// <summary>
    /// -1 until a team is read; nothing compares against this sentinel, the outlineInitialized flag
    /// gates retries instead.
    /// </summary>
    private int throwerTeam = -1;
    private PhotonView photonView;
    private bool outlineInitialized = false;

    #region Unity Callbacks
    private void Awake()
    {
        // Shadows the inherited photonView property; if this object has no PhotonView,
        // InitializeOutline returns early every frame and the outline never shows.
        photonView = GetComponent<PhotonView>();
        
        // Auto-get outline if not assigned
        if (outline == null)
        {
            outline = GetComponent<Outline>();
            if (outline == null)
            {
                outline = GetComponentInChildren<Outline>();
            }
        }

        if (outline == null)
        {
            Debug.LogError("GrenadeOutlineController: No Outline component found on grenade!", this);
            // Disabling stops Update polling, but the Invoke from Start and the property callback
            // can still run InitializeOutline on a missing outline.
            enabled = false;
            return;
        }

        // Start disabled until we know the team
        outline.enabled = false;
    }

    /// <summary>
    /// The delayed first attempt is extra; Update retries every frame anyway until the flag is set.
    /// </summary>
    private void Start()
    {
        // Wait a bit for owner properties to be set
        Invoke(nameof(DelayedInitialize), 0.1f);
    }

    private void DelayedInitialize()
    {
        InitializeOutline();
    }

    private void Update()
    {
        // Keep checking until outline is initialized (handles late property sync)
        if (!outlineInitialized)
        {
            // Polls each frame until both teams are readable, then stops once outlineInitialized
            // is true.
            InitializeOutline();
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sets the thrower's team and updates outline color accordingly.
    /// </summary>
    public void SetThrowerTeam(int teamId)
    {
        // Only the local team is read here; the passed team can later be overwritten by the
        // owner's property in InitializeOutline.
        throwerTeam = teamId;

        // Update outline based on team comparison
        if (PhotonNetwork.LocalPlayer == null || !PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            return;
        }

        // The cast assumes "team" was stored as a boxed int; any other type throws
        // InvalidCastException.
        int localPlayerTeam = (int)PhotonNetwork.LocalPlayer.CustomProperties["team"];
        bool isTeammate = (throwerTeam == localPlayerTeam);

        // Apply outline settings
        outline.OutlineMode = outlineMode;
        outline.OutlineWidth = outlineWidth;
        outline.OutlineColor = isTeammate ? allyColor : enemyColor;
        outline.enabled = true;
        
        // Setting the flag stops Update from re-reading the owner's property and replacing the
        // team given here.
        outlineInitialized = true;
    }
    #endregion

    #region Private Methods
    private void InitializeOutline()
    {
        // Safety checks
        if (photonView == null || photonView.Owner == null || PhotonNetwork.LocalPlayer == null)
        {
            return;
        }

        // Check if owner has team set
        if (!photonView.Owner.CustomProperties.ContainsKey("team"))
        {
            // Returning leaves outlineInitialized false, so Update keeps retrying.
            return; // Owner hasn't set team yet, will retry in Update
        }

        // Get owner's team
        object ownerTeamObj = photonView.Owner.CustomProperties["team"];
        // Unboxing cast: the property must hold an int, not a string or long.
        throwerTeam = (int)ownerTeamObj;

        // Get local player's team
        if (!PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            return; // Local player hasn't set team yet
        }

        int localPlayerTeam = (int)PhotonNetwork.LocalPlayer.CustomProperties["team"];
        bool isTeammate = (throwerTeam == localPlayerTeam);

        // Apply outline settings
        outline.OutlineMode = outlineMode;
        outline.OutlineWidth = outlineWidth;
        outline.OutlineColor = isTeammate ? allyColor : enemyColor;
        outline.enabled = true;
        
        outlineInitialized = true;
    }

    /// <summary>
    /// Updates outline when player properties change (in case team syncs late).
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        // Check if this is for the grenade owner or local player
        if (targetPlayer == null || !changedProps.ContainsKey("team"))
        {
            return;
        }

        // Either side changing team can flip ally and enemy, so the flag is cleared and the colour
        // is recomputed.
        if (targetPlayer == photonView.Owner || targetPlayer == PhotonNetwork.LocalPlayer)
        {
            // Re-initialize outline with new team data
            outlineInitialized = false; // Reset flag to allow re-initialization
            // Stays hidden if the new team data is incomplete, instead of showing a stale colour.
            outline.enabled = false; // Hide outline temporarily
            InitializeOutline();
        }
    }

    private void OnDestroy()
    {
        if (outline != null)
        {
            outline.enabled = false;
        }
    }
    #endregion
}
