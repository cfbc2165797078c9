/*
 * Drives one character's special ability in a Photon multiplayer match. The four abilities are a
 * timed hide that tweens dissolve and gost shader values, a timed shield object, a radar scan that
 * reveals enemy outlines as an expanding ring, and a ground-placed electric field. Only the owning
 * client reads the ability key in Update, picks the ability from the character name and starts it;
 * state that every client must see goes through PunRPC methods, some buffered for late joiners. A
 * single nextReadyTime gates all abilities and is set only when an ability ends. Start waits one
 * frame before building materials, scanner line renderers and the placement indicator.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class Abilities : MonoBehaviour
{
    /// <summary>
    /// Returns the seconds left on the shared cooldown rounded to one decimal, or 0 once
    /// nextReadyTime has passed. Example: nextReadyTime 12.34 at Time.time 10 gives 2.34, which
    /// Math.Round turns into 2.3. Each ability's end step sets nextReadyTime just before calling
    /// this, so the UI normally receives the full cooldown, such as 5.
    /// </summary>
    public float GetCooldownRemaining()
    {
        float remaining = nextReadyTime - Time.time;
        if (remaining <= 0) return 0f;
        return (float)System.Math.Round(remaining, 1);
    }
    enum CharachterName { Ash, Nova, Blitz, Terra, Pyro };

    /// <summary>
    /// Serialized, but on the owning client Start replaces it with the first DisplayUI found in the
    /// scene. Only owners reach the CountDown calls: hide and shield are started only from Update,
    /// which returns on non-owners, and the scan and field guard theirs with IsMine.
    /// </summary>
    [SerializeField] private DisplayUI displayUI;

    [Header("Cooldown Settings")]
    [Tooltip("Time to wait AFTER the ability finishes before it can be used again.")]
    [SerializeField] private float hideCooldown = 5f;
    /// <summary>
    /// Like hideCooldown, each of these is added to Time.time when its ability finishes, not when
    /// it starts: shield uses this one, the scan the next, the placed field the last.
    /// </summary>
    [SerializeField] private float shieldCooldown = 5f;
    [SerializeField] private float scannerCooldown = 5f;
    [SerializeField] private float electricCooldown = 5f;

    [Header("General Components")]

    private PlayerInfo playerInfo;

    private PhotonView photonView;
    /// <summary>
    /// Set by InitializeHideAbility once the material lists are built; RPC_SetDissolveState and
    /// LateUpdate check it because buffered RPCs can arrive before Start has finished its one-frame
    /// wait.
    /// </summary>
    private bool materialsInitialized = false;

    /// <summary>
    /// Shown or hidden on other clients by UpdateAbilityEffect from team membership and the last
    /// disabledObjject state; always off on the owner.
    /// </summary>
    public GameObject abilityEffect;
    public AbilityEffectController abilityEffectController;

    private PlayerSoundManager playerSoundManager;

    private bool IsAnyAbilityActive =>
        IsHideAbilityActive ||
        IsShieldAbilityActive ||
        IsScannerAbilityActive ||
        IsElectricFieldAbilityActive ||
        isPlacingElectricField;

    /// <summary>
    /// Last value received through disabledObjject; it only matters when viewer and owner are on
    /// different known teams.
    /// </summary>
    private bool currentEffectState = false;
    private bool teamsChecked = false;
    /// <summary>
    /// One shared timestamp for every ability: Update refuses the ability key while Time.time is
    /// below it.
    /// </summary>
    private float nextReadyTime = 0f; // Tracks cooldown

    #region Hide Ability (Vektor)

    [Header("Hide Ability Settings (Vektor)")]
    [Tooltip("Add all child objects that have the 2 materials onto this list.")]
    public List<Renderer> targetRenderers = new List<Renderer>();
    [Tooltip("Is the dissolve effect currently active?")]
    public bool isDissolved = true;
    /// <summary>
    /// Length of each tween in DissolveToggleCoroutine; LateUpdate leaves the materials alone for
    /// that long.
    /// </summary>
    [SerializeField] [Tooltip("The time it takes for the shader effect to transition.")] private float transitionDuration = 0.75f;
    /// <summary>
    /// How long the toggled state lasts before HideAbilityDurationCoroutine flips it back.
    /// </summary>
    [SerializeField] [Tooltip("Duration of the hide ability in seconds.")] private float hideAbilityDuration = 4f;

    // Coroutine reference for the tweening
    private Coroutine dissolveCoroutine;
    private Coroutine hideAbilityCoroutine;

    /// <summary>
    /// Filled once in InitializeHideAbility, one entry per usable renderer in the same order in
    /// both lists, and destroyed in OnDestroy.
    /// </summary>
    private List<Material> allDissolveMaterials = new List<Material>();
    private List<Material> allGostMaterials = new List<Material>();

    /// <summary>
    /// Cached property IDs, assigned in InitializeHideAbility before any list entry is added, so
    /// code that first checks the lists or materialsInitialized always uses assigned IDs.
    /// </summary>
    private int dissolveShaderID;
    private int gostScaleID;
    private int gostPowerID;
    private int gostInvertID;
    /// <summary>
    /// True from the first step of HideAbilityDurationCoroutine until its end; only the owner runs
    /// that coroutine, so only the owner sees it true.
    /// </summary>
    public bool IsHideAbilityActive { get; private set; } = false;

    /// <summary>
    /// Collects the per-renderer materials, sets them to the values that isDissolved true stands
    /// for, and on the owner seeds the buffered RPCs. An empty list returns before
    /// materialsInitialized is set, which keeps Update returning early for every character and
    /// leaves WaitForMaterialsAndApplyState polling.
    /// </summary>
    private void InitializeHideAbility()
    {
        if (targetRenderers.Count == 0)
        {
            Debug.LogError("Target Renderers list is empty! Please drag the child objects with the materials onto the list in the Inspector.", this);
            return;
        }

        dissolveShaderID = Shader.PropertyToID("_ShaderDissolve");
        gostScaleID = Shader.PropertyToID("_Scale");
        gostPowerID = Shader.PropertyToID("_Power");
        gostInvertID = Shader.PropertyToID("_Invert1");

        foreach (Renderer renderer in targetRenderers)
        {
            // Skip over any empty slots in the inspector
            if (renderer == null)
            {
                Debug.LogWarning("Found a null (empty) slot in targetRenderers list. Skipping it.", this);
                continue;
            }

            // Reading renderer.materials yields per-renderer instances, so the values set below
            // affect only this character and not the shared material asset.
            Material[] materials = renderer.materials; // This only works on a valid renderer

            if (materials.Length < 2)
            {
                Debug.LogWarning($"The assigned Renderer on '{renderer.name}' only has {materials.Length} materials. The script needs 2. Skipping it.", this);
                continue;
            }

            allDissolveMaterials.Add(materials[0]);
            allGostMaterials.Add(materials[1]);
        }

        materialsInitialized = true;

        // Direct starting values matching isDissolved true: dissolve 0 and gost scale 0, plus
        // power 1.6 and invert 0, which the tween never changes afterwards.
        foreach (Material mat in allDissolveMaterials)
        {
            mat.SetFloat(dissolveShaderID, 0f); // Start with dissolve = 0 (hidden)
        }

        foreach (Material mat in allGostMaterials)
        {
            mat.SetFloat(gostInvertID, 0f);
            mat.SetFloat(gostScaleID, 0f); // Start with gost scale = 0 (hidden)
            mat.SetFloat(gostPowerID, 1.6f);
        }

        // Set the initial logical state
        isDissolved = true;

        // Apply state to all clients
        if (photonView.IsMine)
        {
            // RemoveRPCs clears every buffered RPC of this view before the new pair is buffered,
            // so a late joiner replays only the latest dissolve and effect state instead of the
            // whole history. HideAbilityDurationCoroutine keeps the same clear-then-send order.
            PhotonNetwork.RemoveRPCs(photonView);
            photonView.RPC("RPC_SetDissolveState", RpcTarget.AllBuffered, isDissolved);
            photonView.RPC("disabledObjject", RpcTarget.AllBuffered, isDissolved);
        }
    }

    /// <summary>
    /// Called only from Update on the owner after the cooldown check; a second press while the hide
    /// runs is ignored.
    /// </summary>
    private void TriggerHideAbility()
    {
        // Don't start if already active
        if (IsHideAbilityActive) return;

        // Stop any previous instance
        if (hideAbilityCoroutine != null) StopCoroutine(hideAbilityCoroutine);
        hideAbilityCoroutine = StartCoroutine(HideAbilityDurationCoroutine());
    }
    [PunRPC]
    private void RPC_SetDissolveState(bool newDissolveState)
    {
        isDissolved = newDissolveState;

        if (materialsInitialized)
        {
            StartDissolveTransition(isDissolved);
        }
        else
        {
            StartCoroutine(WaitForMaterialsAndApplyState(isDissolved));
        }
    }

    /// <summary>
    /// Flips the dissolve state, waits hideAbilityDuration, flips it back and only then starts the
    /// cooldown. Both flips read isDissolved at that moment; a PUN RPC sent to all also runs at
    /// once on the sender, so the first call has already updated isDissolved. Example from the
    /// start state true: the first flip sends false (dissolve toward 1, gost scale toward 1.9), and
    /// the second reads false and sends true, back toward 0 and 0.
    /// </summary>
    private IEnumerator HideAbilityDurationCoroutine()
    {
        IsHideAbilityActive = true;

        playerSoundManager.PlayAbility2Sound();

        // Toggle to "invisible" state
        bool invisibleState = !isDissolved;
        PhotonNetwork.RemoveRPCs(photonView);
        photonView.RPC("RPC_SetDissolveState", RpcTarget.AllBuffered, invisibleState);
        photonView.RPC("disabledObjject", RpcTarget.AllBuffered, invisibleState);

        // Wait for ability duration
        yield return new WaitForSeconds(hideAbilityDuration);

        // Toggle back to "visible" state
        bool visibleState = !isDissolved;
        // Second clear so the buffer again holds only the newest pair, now the restored state.
        PhotonNetwork.RemoveRPCs(photonView);
        photonView.RPC("RPC_SetDissolveState", RpcTarget.AllBuffered, visibleState);
        photonView.RPC("disabledObjject", RpcTarget.AllBuffered, visibleState);

        IsHideAbilityActive = false;
        hideAbilityCoroutine = null;
        // With defaults a press is ignored during the 4 s of hiding and refused for the following
        // 5 s.
        nextReadyTime = Time.time + hideCooldown;
        displayUI.CountDown(GetCooldownRemaining());
    }
    [PunRPC]
    private void disabledObjject(bool newDissolveState)
    {
        currentEffectState = newDissolveState;
        UpdateAbilityEffect();
    }
    /// <summary>
    /// Decides abilityEffect visibility per viewing client. Example: with the owner on team 1, a
    /// viewer on team 1 sees it whatever the state, a viewer on team 2 sees it only while
    /// currentEffectState is true, and a viewer without a team property sees nothing until
    /// PeriodicTeamCheck retries.
    /// </summary>
    private void UpdateAbilityEffect()
    {
        if (abilityEffect == null) return;

        // Special case: owner never sees the effect
        if (photonView.IsMine)
        {
            abilityEffect.SetActive(false);
            return;
        }

        int ownerTeam = GetOwnerTeam();
        int localTeam = GetLocalPlayerTeam();

        // If either team is unknown, default to false
        if (ownerTeam == -1 || localTeam == -1)
        {
            abilityEffect.SetActive(false);
            return;
        }

        // Same team: always enabled
        if (ownerTeam == localTeam)
        {
            abilityEffect.SetActive(true);
            return;
        }

        // Different teams: use the current state
        abilityEffect.SetActive(currentEffectState);
    }
    /// <summary>
    /// Reads the owner's "team" custom property; the stored value must be a boxed int or the cast
    /// throws. -1 means no owner or no property yet, and both callers treat it as unknown.
    /// </summary>
    private int GetOwnerTeam()
    {
        Player owner = photonView.Owner;
        if (owner != null && owner.CustomProperties.ContainsKey("team"))
        {
            return (int)owner.CustomProperties["team"];
        }
        return -1; // Unknown team
    }
    /// <summary>
    /// Same rule for the local player's property; ScannerAbilityLogicCoroutine also uses it to
    /// decide who counts as an enemy.
    /// </summary>
    private int GetLocalPlayerTeam()
    {
        if (PhotonNetwork.LocalPlayer != null &&
            PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            return (int)PhotonNetwork.LocalPlayer.CustomProperties["team"];
        }
        return -1; // Unknown team
    }
    /// <summary>
    /// Re-evaluates the effect at once, then starts retries for as long as team properties are
    /// missing. DelayedJoinRefresh calls it on non-owned copies, and each call starts a further
    /// PeriodicTeamCheck.
    /// </summary>
    public void OnJoinedRoomRefresh()
    {
        teamsChecked = false;
        UpdateAbilityEffect();

        // If teams still not determined, try again after delay
        StartCoroutine(PeriodicTeamCheck());
    }
    /// <summary>
    /// Retries up to 10 times, 0.5 s apart, so for at most about 5 s, and stops as soon as both
    /// team properties exist. The warning fires whenever the loop ran all 10 rounds.
    /// </summary>
    private IEnumerator PeriodicTeamCheck()
    {
        int attempts = 0;
        while (attempts < 10 && (GetOwnerTeam() == -1 || GetLocalPlayerTeam() == -1))
        {
            attempts++;
            yield return new WaitForSeconds(0.5f);
            UpdateAbilityEffect();
        }

        if (attempts >= 10)
        {
            Debug.LogWarning("Failed to determine teams after multiple attempts");
        }
    }
    /// <summary>
    /// Polls once per frame until InitializeHideAbility has built the lists, then applies the state
    /// that arrived early, such as a buffered RPC replayed before Start's one-frame wait ended.
    /// </summary>
    private IEnumerator WaitForMaterialsAndApplyState(bool targetState)
    {
        while (!materialsInitialized)
        {
            yield return null;
        }
        StartDissolveTransition(targetState);
    }

    /// <summary>
    /// Stops any tween in progress and starts a new one from the first material's current values,
    /// so a reversal mid-transition continues from where it was instead of jumping. With empty
    /// lists it returns after stopping the old tween, so nothing animates.
    /// </summary>
    private void StartDissolveTransition(bool targetState)
    {
        if (dissolveCoroutine != null) StopCoroutine(dissolveCoroutine);

        if (allGostMaterials.Count == 0 || allDissolveMaterials.Count == 0)
        {
            return;
        }

        // targetState true gives dissolve 0 and gost scale 0, false gives 1 and 1.9; LateUpdate
        // uses the same mapping.
        float dissolveTarget = targetState ? 0f : 1f;
        float gostScaleTarget = targetState ? 0f : 1.9f;

        // First, check if the lists are still empty.
        // This can happen in the rare chance a new player joins before
        // the materials have been collected.
        if (allDissolveMaterials.Count == 0 || allGostMaterials.Count == 0)
        {
            Debug.LogWarning("StartDissolveTransition was called before material lists were populated. This can happen on join.");
            return;
        }

        // Now, safely get the start value.
        float dissolveStart = allDissolveMaterials[0].GetFloat(dissolveShaderID);

        float gostScaleStart = allGostMaterials[0].GetFloat(gostScaleID);

        dissolveCoroutine = StartCoroutine(DissolveToggleCoroutine(dissolveTarget, gostScaleTarget, dissolveStart, gostScaleStart));
    }

    /// <summary>
    /// Linear tween over transitionDuration applied to every material, then a snap to the exact
    /// targets because the last loop step stops short of t = 1. Example with 0.75 s from 0 to 1 and
    /// 0 to 1.9: at 0.375 s t is 0.5, giving dissolve 0.5 and gost scale 0.95. A duration of 0 or
    /// less skips the loop and only the snap runs.
    /// </summary>
    private IEnumerator DissolveToggleCoroutine(float dissolveTarget, float gostScaleTarget, float dissolveStart, float gostScaleStart)
    {
        float elapsedTime = 0f;

        while (elapsedTime < transitionDuration)
        {
            float t = elapsedTime / transitionDuration;

            float dissolveValue = Mathf.Lerp(dissolveStart, dissolveTarget, t);
            float gostScaleValue = Mathf.Lerp(gostScaleStart, gostScaleTarget, t);

            foreach (Material mat in allDissolveMaterials)
            {
                mat.SetFloat(dissolveShaderID, dissolveValue);
            }

            foreach (Material mat in allGostMaterials)
            {
                mat.SetFloat(gostScaleID, gostScaleValue);
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        foreach (Material mat in allDissolveMaterials)
        {
            mat.SetFloat(dissolveShaderID, dissolveTarget);
        }

        foreach (Material mat in allGostMaterials)
        {
            mat.SetFloat(gostScaleID, gostScaleTarget);
        }

        // Clearing this tells LateUpdate the tween is over, so it resumes writing property blocks.
        dissolveCoroutine = null;
    }
    /// <summary>
    /// While a tween runs, clears each renderer's property block so the animated material values
    /// show. Otherwise it writes a block with the final values for isDissolved to each renderer
    /// every frame; property block values take precedence over the material's own.
    /// </summary>
    void LateUpdate()
    {
        // Safety check - exit if not initialized
        if (!materialsInitialized || this.targetRenderers == null)
        {
            return;
        }

        if (dissolveCoroutine != null)
        {
            foreach (Renderer r in targetRenderers)
            {
                if (r != null)
                    r.SetPropertyBlock(null);
            }
            return;
        }

        // Created once and reused across renderers and frames; GetPropertyBlock refills it from
        // each renderer before the four values are set.
        if (propBlock == null)
        {
            propBlock = new MaterialPropertyBlock();
        }

        // Same mapping as StartDissolveTransition, so once a tween ends the block holds the values
        // it finished on.
        float dissolveValue = isDissolved ? 0f : 1f;
        float gostValue = isDissolved ? 0f : 1.9f;

        foreach (Renderer r in targetRenderers)
        {
            if (r == null) continue;

            r.GetPropertyBlock(propBlock);

            propBlock.SetFloat(dissolveShaderID, dissolveValue);
            propBlock.SetFloat(gostScaleID, gostValue);
            propBlock.SetFloat(gostPowerID, 1.6f);
            propBlock.SetFloat(gostInvertID, 0f);

            r.SetPropertyBlock(propBlock);
        }
    }
    #endregion

    #region Shield Ability (Nova)

    [Header("Shield Ability Settings (Nova)")]
    [SerializeField]
    [Tooltip("Duration of the shield ability in seconds.")] private float shieldAbilityDuration = 10f;
    /// <summary>
    /// Toggled by RPC_SetShieldState on every client.
    /// </summary>
    [SerializeField] private GameObject ShieldAbility;
    public bool IsShieldAbilityActive { get; private set; } = false;
    private Coroutine shieldAbilityCoroutine;
    /// <summary>
    /// Owner-only entry from Update; ignored while the shield is up.
    /// </summary>
    private void TriggerShieldAbility()
    {
        if (IsShieldAbilityActive) return;
        if (shieldAbilityCoroutine != null) StopCoroutine(shieldAbilityCoroutine);
        shieldAbilityCoroutine = StartCoroutine(ShieldAbilityDurationCoroutine());
    }

    /// <summary>
    /// Buffers the on and off calls so late joiners get them; this view's buffer is not cleared
    /// first, so both calls stay buffered and replay in sending order.
    /// </summary>
    private IEnumerator ShieldAbilityDurationCoroutine()
    {
        IsShieldAbilityActive = true;
        playerSoundManager.PlayAbility1Sound();
        photonView.RPC("RPC_SetShieldState", RpcTarget.AllBuffered, true);

        // Wait for ability duration
        yield return new WaitForSeconds(shieldAbilityDuration);

        photonView.RPC("RPC_SetShieldState", RpcTarget.AllBuffered, false);
        IsShieldAbilityActive = false;
        shieldAbilityCoroutine = null;
        // With defaults: 10 s of shield, then 5 s of cooldown.
        nextReadyTime = Time.time + shieldCooldown;
        displayUI.CountDown(GetCooldownRemaining());
    }
    [PunRPC]
    private void RPC_SetShieldState(bool state)
    {
        if (ShieldAbility != null)
        {
            ShieldAbility.SetActive(state);
        }
    }


    #endregion
    #region Scanner Ability (Terra)

    /// <summary>
    /// Used both as the OverlapSphere radius in the logic coroutine and as the final radius of the
    /// visual ring.
    /// </summary>
    [Header("Scanner Ability Settings (Terra)")]
    [SerializeField]
    [Tooltip("Radius of the scanner circle.")] private float scannerRadius = 20f;

    [SerializeField]
    [Tooltip("Duration enemies remain revealed after scan.")] private float scanRevealDuration = 5f;
    /// <summary>
    /// The reveal loop and the visual loop both grow the radius from 0 to scannerRadius over this
    /// many seconds, so on the owner's screen reveals line up with the ring.
    /// </summary>
    [SerializeField]
    [Tooltip("Time it takes for the scan wave to reach max radius.")] private float scanWaveDuration = 1f;

    // Visual parameters
    [SerializeField] private int scannerRingSegments = 128;
    [SerializeField] private float scannerRingWidth = 0.3f;
    [SerializeField] private AnimationCurve scannerWidthCurve = AnimationCurve.EaseInOut(0f, 0.5f, 1f, 0.1f);
    [SerializeField] private Color scannerStartColor = new Color(0.2f, 0.6f, 1f, 0.9f);
    [SerializeField] private Color scannerEndColor = new Color(0.4f, 0.8f, 1f, 0.3f);
    /// <summary>
    /// Number of vertical lines spaced evenly around the ring: 24 gives one every 15 degrees.
    /// </summary>
    [SerializeField] private int scannerVerticalLines = 24;
    [SerializeField] private float scannerVerticalHeight = 8f;
    [SerializeField] private float scannerPulseSpeed = 2f;
    [SerializeField] private float scannerGroundOffset = 0.1f;
    [Header("Scanner Visual Effects")]
    [SerializeField]
    [Tooltip("An additional effect to enable during the scan (e.g., a particle system).")]
    public GameObject scannerAbilityEffect;

    [SerializeField]
    [Tooltip("Assign the 'Scanner' material here. This is shared by all 26 line renderers.")]
    private Material scannerSharedMaterial;

    // Visual references
    private LineRenderer scannerRingRenderer;
    private LineRenderer[] scannerVerticalRenderers;
    private LineRenderer scannerTopRingRenderer;
    /// <summary>
    /// Reused point buffer sized to scannerRingSegments, allocated at the end of
    /// InitializeScannerVisuals and rewritten by UpdateScannerRing each frame.
    /// </summary>
    private Vector3[] scannerRingPoints;
    private Coroutine scannerAbilityCoroutine;

    // Store original gradients
    private Gradient originalRingGradient;
    /// <summary>
    /// These and the ring gradient are built once in InitializeScannerVisuals and restored by
    /// ResetScannerVisuals before each scan, because the fade-out overwrites the renderers' start
    /// and end colors.
    /// </summary>
    private Gradient originalTopRingGradient;
    private Gradient originalVerticalGradient;

    /// <summary>
    /// Set by the visuals coroutine, which runs on every client, so viewers also see it true for
    /// the length of the wave and fade.
    /// </summary>
    public bool IsScannerAbilityActive { get; private set; } = false;


    /// <summary>
    /// Builds a container under the player with a ground ring, a top ring and scannerVerticalLines
    /// two-point lines, all world-space, disabled and sharing one material. Without the material it
    /// returns before creating anything, leaving scannerRingRenderer null, which
    /// TriggerScannerAbility and RPC_PlayScannerVisuals check first.
    /// </summary>
    private void InitializeScannerVisuals()
    {
        // --- 1. GET SHARED MATERIAL FROM INSPECTOR ---
        if (scannerSharedMaterial == null)
        {
            Debug.LogError("Scanner Shared Material is NOT assigned in the Inspector! Please create a Material and assign it. Aborting scanner init.", this);
            return;
        }

        // Parent for organization
        GameObject container = new GameObject("ScannerVisualsContainer");
        container.transform.SetParent(transform);
        container.transform.localPosition = Vector3.zero;

        // --- 2. CREATE ALL LINE RENDERERS ---

        // Ring
        GameObject ringObj = new GameObject("ScannerRing");
        ringObj.transform.SetParent(container.transform);
        scannerRingRenderer = ringObj.AddComponent<LineRenderer>();
        // World-space points keep the ring at the scan origin captured when the scan starts, even
        // if the player moves during it.
        scannerRingRenderer.useWorldSpace = true;
        scannerRingRenderer.loop = true;
        scannerRingRenderer.positionCount = scannerRingSegments;
        scannerRingRenderer.material = scannerSharedMaterial; // <-- Use shared material
        scannerRingRenderer.startWidth = scannerRingWidth;
        scannerRingRenderer.endWidth = scannerRingWidth;
        scannerRingRenderer.widthCurve = scannerWidthCurve;
        scannerRingRenderer.numCornerVertices = 5;
        scannerRingRenderer.numCapVertices = 5;
        scannerRingRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        scannerRingRenderer.receiveShadows = false;
        scannerRingRenderer.enabled = false; // Start disabled

        // Store original ring gradient
        originalRingGradient = new Gradient();
        originalRingGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(scannerStartColor, 0.0f), new GradientColorKey(scannerEndColor, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0.9f, 0.0f), new GradientAlphaKey(0.3f, 1.0f) }
        );
        scannerRingRenderer.colorGradient = originalRingGradient;

        // Top Ring
        GameObject topRingObj = new GameObject("ScannerTopRing");
        topRingObj.transform.SetParent(container.transform);
        scannerTopRingRenderer = topRingObj.AddComponent<LineRenderer>();
        scannerTopRingRenderer.useWorldSpace = true;
        scannerTopRingRenderer.loop = true;
        scannerTopRingRenderer.positionCount = scannerRingSegments;
        scannerTopRingRenderer.material = scannerSharedMaterial; // <-- Use shared material
        scannerTopRingRenderer.startWidth = scannerRingWidth * 0.6f;
        scannerTopRingRenderer.endWidth = scannerRingWidth * 0.6f;
        scannerTopRingRenderer.numCornerVertices = 5;
        scannerTopRingRenderer.numCapVertices = 5;
        scannerTopRingRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        scannerTopRingRenderer.receiveShadows = false;
        scannerTopRingRenderer.enabled = false; // Start disabled

        // Store original top ring gradient
        originalTopRingGradient = new Gradient();
        originalTopRingGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(scannerStartColor, 0.0f), new GradientColorKey(scannerEndColor, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0.6f, 0.0f), new GradientAlphaKey(0.2f, 1.0f) }
        );
        scannerTopRingRenderer.colorGradient = originalTopRingGradient;

        // Vertical Lines
        scannerVerticalRenderers = new LineRenderer[scannerVerticalLines];
        originalVerticalGradient = new Gradient();
        originalVerticalGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(scannerStartColor, 0.0f), new GradientColorKey(scannerEndColor, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0.8f, 0.0f), new GradientAlphaKey(0.0f, 1.0f) }
        );

        // Each vertical line shares originalVerticalGradient, whose alpha runs from 0.8 at the
        // base to 0 at the top.
        for (int i = 0; i < scannerVerticalLines; i++)
        {
            GameObject lineObj = new GameObject($"ScannerVerticalLine_{i}");
            lineObj.transform.SetParent(container.transform);
            scannerVerticalRenderers[i] = lineObj.AddComponent<LineRenderer>();

            var line = scannerVerticalRenderers[i];
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.material = scannerSharedMaterial; // <-- Use shared material
            line.startWidth = 0.08f;
            line.endWidth = 0.02f;
            line.numCornerVertices = 3;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.enabled = false; // Start disabled

            // Add a simple gradient for the vertical lines
            line.colorGradient = originalVerticalGradient;
        }

        scannerRingPoints = new Vector3[scannerRingSegments];
    }

    /// <summary>
    /// Called at the start of every visual run, so a scan restarted during a fade begins at full
    /// colors.
    /// </summary>
    private void ResetScannerVisuals()
    {
        // Resets all line renderers to their default gradient and base colors

        if (scannerRingRenderer != null)
        {
            scannerRingRenderer.colorGradient = originalRingGradient;
            scannerRingRenderer.startColor = scannerStartColor;
            scannerRingRenderer.endColor = scannerEndColor;
        }

        if (scannerTopRingRenderer != null)
        {
            scannerTopRingRenderer.colorGradient = originalTopRingGradient;
            scannerTopRingRenderer.startColor = scannerStartColor;
            scannerTopRingRenderer.endColor = scannerEndColor;
        }

        if (scannerVerticalRenderers != null)
        {
            foreach (LineRenderer lr in scannerVerticalRenderers)
            {
                if (lr != null)
                {
                    lr.colorGradient = originalVerticalGradient;
                    lr.startColor = scannerStartColor;
                    lr.endColor = scannerEndColor;
                }
            }
        }
    }

    /// <summary>
    /// Owner-only: plays the sound, sends the visuals to all clients unbuffered, so late joiners
    /// never see a past scan, and runs the reveal logic only here. The IsScannerAbilityActive check
    /// blocks repeats because the visuals coroutine that this RPC also starts on this client sets
    /// the flag.
    /// </summary>
    private void TriggerScannerAbility()
    {
        if (IsScannerAbilityActive) return;

        // Check if the renderers were actually created in Start
        if (scannerRingRenderer == null)
        {
            Debug.LogWarning("Scanner visuals not yet initialized. Ability aborted. (Did you call InitializeScannerVisuals in Start?)", this);
            return;
        }

        playerSoundManager.PlayAbility3Sound();

        // Call the RPC to play visuals on ALL clients
        photonView.RPC("RPC_PlayScannerVisuals", RpcTarget.All);

        // Only the *owner* (not the visuals) runs the game logic
        StartCoroutine(ScannerAbilityLogicCoroutine());
    }

    /// <summary>
    /// Restarts the visuals if a run is still going; the stopped run never reaches its cleanup, but
    /// the new run re-enables and resets every renderer itself.
    /// </summary>
    [PunRPC]
    private void RPC_PlayScannerVisuals()
    {
        // This code runs on *all* clients (the owner and the enemies)

        // Safety check
        if (scannerRingRenderer == null)
        {
            Debug.LogWarning("Scanner visuals not yet initialized. Visuals aborted.", this);
            return;
        }

        // If one is already running (e.g., spam), stop it
        if (scannerAbilityCoroutine != null)
        {
            StopCoroutine(scannerAbilityCoroutine);
        }

        // Start the purely visual coroutine
        scannerAbilityCoroutine = StartCoroutine(ScannerAbilityVisualsCoroutine());
    }


    // --- Coroutine for Game Logic (Owner Only) ---

    private IEnumerator ScannerAbilityLogicCoroutine()
    {
        // Revealing logic; runs ONLY on the owner's machine.

        int localPlayerTeam = GetLocalPlayerTeam();
        // Without a known local team nobody can be classed as an enemy, so the scan reveals
        // nothing, although the visuals still play.
        if (localPlayerTeam == -1)
        {
            Debug.LogWarning("Cannot perform scan: local player team not found");
            yield break;
        }

        // Fixed at the start; distances below are measured from here even if the player moves
        // during the wave.
        Vector3 scanOrigin = transform.position;

        // Find all colliders within the scanner radius
        Collider[] allColliders = Physics.OverlapSphere(scanOrigin, scannerRadius);

        // Track enemies and their distances
        List<EnemyData> enemiesInRange = new List<EnemyData>();
        // A character can have several colliders in the sphere; the set gives each OutlineManager
        // a single entry.
        HashSet<OutlineManager> processedOutlines = new HashSet<OutlineManager>();

        // First pass: Identify all enemies (Players and Bots)
        foreach (Collider col in allColliders)
        {
            // Check both the collider's GameObject and its parent hierarchy for required components
            Component hitComponent = col;
            // GetComponentInParent searches the collider's own object and its ancestors, so a hit
            // on any child collider finds the character's root components.
            PhotonView enemyPhotonView = hitComponent.GetComponentInParent<PhotonView>();
            BotHealth botHealth = hitComponent.GetComponentInParent<BotHealth>();

            OutlineManager enemyOutlineManager = null;
            Transform enemyRoot = null;
            bool isEnemy = false;

            // Check if it's an enemy player
            if (enemyPhotonView != null && enemyPhotonView != this.photonView)
            {
                Player owner = enemyPhotonView.Owner;
                if (owner != null && owner.CustomProperties.ContainsKey("team"))
                {
                    int enemyTeam = (int)owner.CustomProperties["team"];
                    if (enemyTeam != localPlayerTeam)
                    {
                        isEnemy = true;
                        enemyOutlineManager = enemyPhotonView.GetComponentInChildren<OutlineManager>();
                        enemyRoot = enemyPhotonView.transform;
                    }
                }
            }
            // Check if it's an enemy bot
            else if (botHealth != null)
            {
                // Reached only when no PhotonView was found above the collider or it was this
                // player's own view; then any BotHealth counts as an enemy regardless of team.
                isEnemy = true; // All bots are enemies for Terra
                enemyOutlineManager = botHealth.GetComponentInChildren<OutlineManager>();
                enemyRoot = botHealth.transform;
            }

            // Add the enemy if valid
            if (isEnemy && enemyOutlineManager != null && !processedOutlines.Contains(enemyOutlineManager))
            {
                // Enemies without an OutlineManager in their children are dropped, as there would
                // be nothing to reveal.
                processedOutlines.Add(enemyOutlineManager);
                enemiesInRange.Add(new EnemyData(enemyOutlineManager, enemyRoot));
            }
        }
        
        // Same timing as the visuals coroutine: with scannerRadius 20 and scanWaveDuration 1 the
        // radius is 10 at 0.5 s, and an enemy 12 m away is revealed at about 0.6 s. Mathf.Lerp
        // clamps progress, so the radius never exceeds 20.
        float elapsedTime = 0f;
        float currentRadius = 0f;

        // Animation loop for revealing
        while (elapsedTime < scanWaveDuration)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / scanWaveDuration;
            currentRadius = Mathf.Lerp(0f, scannerRadius, progress);

            // Reveal enemies as the wave reaches them
            foreach (var enemyData in enemiesInRange)
            {
                if (enemyData.revealed) continue;

                if (enemyData.targetTransform != null)
                {
                    // Positions are read every frame, so an enemy moving toward the origin is
                    // revealed sooner and one moving away later.
                    float distance = Vector3.Distance(scanOrigin, enemyData.targetTransform.position);
                    if (distance <= currentRadius)
                    {
                        enemyData.outlineManager.RevealEnemy(scanRevealDuration);
                        enemyData.revealed = true;
                    }
                }
            }

            yield return null;
        }

        // Final pass: ensure all remaining enemies in range are revealed
        foreach (var enemyData in enemiesInRange)
        {
            // Catches enemies whose colliders overlapped the sphere but whose root lies beyond
            // scannerRadius, or who moved out of reach during the wave; destroyed targets fail the
            // null check and are skipped.
            if (!enemyData.revealed && enemyData.targetTransform != null)
            {
                enemyData.outlineManager.RevealEnemy(scanRevealDuration);
                enemyData.revealed = true;
            }
        }


    }
    // --- Coroutine for Visuals (All Clients) ---

    private IEnumerator ScannerAbilityVisualsCoroutine()
    {
        // Runs on every client: the wave grows over scanWaveDuration, a fixed 0.5 s fade follows,
        // then every renderer is disabled. Only the owner applies the cooldown at the end, so with
        // defaults it starts after 1 s of wave plus 0.5 s of fade and lasts 5 s.
        IsScannerAbilityActive = true;
        ResetScannerVisuals();

        Vector3 scanOrigin = transform.position;

        // Enable visual effects and line renderers
        if (scannerAbilityEffect != null)
        {
            scannerAbilityEffect.SetActive(true);
        }

        if (scannerRingRenderer != null) scannerRingRenderer.enabled = true;
        if (scannerTopRingRenderer != null) scannerTopRingRenderer.enabled = true;
        // scannerVerticalRenderers is created in the same InitializeScannerVisuals pass as the
        // ring renderer that RPC_PlayScannerVisuals checks.
        foreach (LineRenderer lr in scannerVerticalRenderers)
        {
            if (lr != null) lr.enabled = true;
        }

        float elapsedTime = 0f;
        float currentRadius = 0f;

        // 1. WAVE EFFECT (Animation Loop)
        while (elapsedTime < scanWaveDuration)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / scanWaveDuration;
            currentRadius = Mathf.Lerp(0f, scannerRadius, progress);

            UpdateScannerRing(scanOrigin, currentRadius, progress);
            UpdateScannerTopRing(scanOrigin, currentRadius, progress);
            UpdateScannerVerticalLines(scanOrigin, currentRadius, progress);

            yield return null;
        }

        // 2. FADE OUT EFFECT
        float fadeOutDuration = 0.5f;
        // fadeAlpha falls linearly from 1 to 0 over 0.5 s and scales each renderer's base alpha.
        // Example at 0.25 s: fadeAlpha is 0.5, so the ground ring's start alpha is 0.9 × 0.5 =
        // 0.45 with the default start color; the top ring also carries its 0.6 and 0.2 factors.
        float fadeElapsed = 0f;

        while (fadeElapsed < fadeOutDuration)
        {
            fadeElapsed += Time.deltaTime;
            float fadeProgress = fadeElapsed / fadeOutDuration;
            float fadeAlpha = 1f - fadeProgress;

            // Fade out main ring
            if (scannerRingRenderer != null)
            {
                Color startColor = new Color(scannerStartColor.r, scannerStartColor.g, scannerStartColor.b, scannerStartColor.a * fadeAlpha);
                Color endColor = new Color(scannerEndColor.r, scannerEndColor.g, scannerEndColor.b, scannerEndColor.a * fadeAlpha);
                scannerRingRenderer.startColor = startColor;
                scannerRingRenderer.endColor = endColor;
            }

            // Fade out top ring
            if (scannerTopRingRenderer != null)
            {
                Color startColor = new Color(scannerStartColor.r, scannerStartColor.g, scannerStartColor.b, scannerStartColor.a * 0.6f * fadeAlpha);
                Color endColor = new Color(scannerEndColor.r, scannerEndColor.g, scannerEndColor.b, scannerEndColor.a * 0.2f * fadeAlpha);
                scannerTopRingRenderer.startColor = startColor;
                scannerTopRingRenderer.endColor = endColor;
            }

            // Fade out vertical lines
            foreach (LineRenderer lr in scannerVerticalRenderers)
            {
                if (lr != null)
                {
                    Color startColor = new Color(scannerStartColor.r, scannerStartColor.g, scannerStartColor.b, scannerStartColor.a * 0.8f * fadeAlpha);
                    Color endColor = new Color(scannerEndColor.r, scannerEndColor.g, scannerEndColor.b, 0f); // Fade to fully transparent at the top
                    lr.startColor = startColor;
                    lr.endColor = endColor;
                }
            }

            yield return null;
        }
        if (scannerAbilityEffect != null)
        {
            scannerAbilityEffect.SetActive(false);
        }

        // 3. CLEANUP
        if (scannerRingRenderer != null) scannerRingRenderer.enabled = false;
        if (scannerTopRingRenderer != null) scannerTopRingRenderer.enabled = false;
        foreach (LineRenderer lr in scannerVerticalRenderers)
        {
            if (lr != null) lr.enabled = false;
        }

        IsScannerAbilityActive = false;
        scannerAbilityCoroutine = null;

        // Apply cooldown for the owner
        if (photonView.IsMine)
        {
            // The coroutine runs on every client, but only the owner's nextReadyTime gates input.
            nextReadyTime = Time.time + scannerCooldown;
            displayUI.CountDown(GetCooldownRemaining());
        }
    }

    /// <summary>
    /// Writes scannerRingSegments points on a horizontal circle scannerGroundOffset above the
    /// origin, with a pulsing radius. Example with scannerPulseSpeed 2: at progress 0.25, sin(0.5π)
    /// = 1, so the ring is 10% wider than the wave radius; at 0.5 it is back to exactly the radius.
    /// </summary>
    private void UpdateScannerRing(Vector3 center, float radius, float progress)
    {
        if (scannerRingRenderer == null) return;

        float angleStep = (2f * Mathf.PI) / scannerRingSegments;
        // Add a slight pulse to the radius
        float currentRadius = radius * (1f + Mathf.Sin(progress * scannerPulseSpeed * Mathf.PI) * 0.1f); // 10% pulse

        // Calculate points for ring
        for (int i = 0; i < scannerRingSegments; i++)
        {
            float angle = i * angleStep;
            float x = Mathf.Cos(angle) * currentRadius;
            float z = Mathf.Sin(angle) * currentRadius;
            // Place slightly elevated from ground
            scannerRingPoints[i] = new Vector3(center.x + x, center.y + scannerGroundOffset, center.z + z);
        }

        scannerRingRenderer.SetPositions(scannerRingPoints);

    }

    /// <summary>
    /// Same circle raised by a height that grows from 0 to scannerVerticalHeight with progress; its
    /// pulse is twice as fast and at most 0.3 × 0.05 = 1.5% of the radius. Points go into a new
    /// array on each call rather than scannerRingPoints.
    /// </summary>
    private void UpdateScannerTopRing(Vector3 center, float radius, float progress)
    {
        if (scannerTopRingRenderer == null) return;

        float angleStep = (2f * Mathf.PI) / scannerRingSegments;
        float topHeight = Mathf.Lerp(0f, scannerVerticalHeight, progress);

        // Add a subtle pulse to the top ring
        float pulse = Mathf.Sin(progress * scannerPulseSpeed * Mathf.PI * 2f) * 0.3f;
        float topRingRadius = radius * (1f + pulse * 0.05f);
        Vector3[] topPoints = new Vector3[scannerRingSegments];
        for (int i = 0; i < scannerRingSegments; i++)
        {
            float angle = i * angleStep;
            float x = Mathf.Cos(angle) * topRingRadius;
            float z = Mathf.Sin(angle) * topRingRadius;
            topPoints[i] = center + new Vector3(x, topHeight, z);
        }
        scannerTopRingRenderer.SetPositions(topPoints);

    }

    /// <summary>
    /// Places each line at the unpulsed wave radius, spaced by 2π / scannerVerticalLines, rising
    /// from the ground offset by the same growing height as the top ring, so the lines join the two
    /// rings apart from their pulses.
    /// </summary>
    private void UpdateScannerVerticalLines(Vector3 center, float radius, float progress)
    {
        if (scannerVerticalRenderers == null) return;

        float angleStep = (2f * Mathf.PI) / scannerVerticalLines;
        float topHeight = Mathf.Lerp(0f, scannerVerticalHeight, progress);

        // Update vertical connecting lines
        for (int i = 0; i < scannerVerticalLines; i++)
        {
            if (scannerVerticalRenderers[i] == null) continue;

            float angle = i * angleStep;
            float x = Mathf.Cos(angle) * radius;
            float z = Mathf.Sin(angle) * radius;

            // Set points for the vertical lines
            Vector3 bottomPoint = new Vector3(center.x + x, center.y + scannerGroundOffset, center.z + z);
            Vector3 topPoint = bottomPoint + Vector3.up * topHeight;

            // Update line renderer positions
            scannerVerticalRenderers[i].SetPosition(0, bottomPoint);
            scannerVerticalRenderers[i].SetPosition(1, topPoint);
        }
    }
    #endregion

    #region Electric Field Ability (Blitz)

    [Header("Electric Field (Blitz)")]
    [Tooltip("The actual effect GameObject (child of player, initially disabled)")]
    public GameObject electricFieldEffect;
    [field: Tooltip("Duration of the electric field ability in seconds")]
    public float electricFieldDuration { get; private set; } = 4f;

    [Tooltip("How many segments to use for the placement circle")]
    public int circleSegments = 32;
    [Tooltip("The radius of the placement circle and effect")]
    public float circleRadius = 2f;
    [Tooltip("The Material to use for the placement circle")]
    [SerializeField] private Material placementIndicatorMaterial;
    [Tooltip("The width of the placement circle line")]
    [SerializeField] private float placementCircleWidth = 0.1f;
    [Tooltip("The color of the placement circle line")]
    [SerializeField] private Color placementCircleColor = Color.cyan;
    [Tooltip("Max distance from the player to place the field")]
    public float maxPlacementDistance = 15f;
    [Tooltip("Set this to the layer(s) considered 'ground' for placement")]
    public LayerMask groundLayerMask;

    public bool IsElectricFieldAbilityActive { get; private set; } = false;
    /// <summary>
    /// True while the owner is aiming; Update then moves the indicator every frame and reads the
    /// confirm and cancel keys.
    /// </summary>
    private bool isPlacingElectricField = false;

    private LineRenderer placementIndicator;
    private MaterialPropertyBlock propBlock;

    /// <summary>
    /// Hides the effect and builds the placement indicator. Without the indicator material it
    /// returns with placementIndicator null; UpdatePlacementIndicator and
    /// ConfirmElectricFieldPlacement then return at once, so no field can be placed.
    /// </summary>
    private void InitializeElectricField()
    {
        // This sets up the actual effect that will be placed
        if (electricFieldEffect == null)
        {
            Debug.LogWarning("Electric Field Effect GameObject is not assigned.", this);
        }
        else
        {
            electricFieldEffect.SetActive(false);
        }

        // Line Renderer setup for the placement indicator
        if (placementIndicatorMaterial == null)
        {
            Debug.LogError("Placement Indicator Material is not assigned in the Inspector for Terra's ability!", this);
            return;
        }

        // Create the Line Renderer object
        GameObject container = new GameObject("TerraVisualsContainer");
        container.transform.SetParent(transform);
        container.transform.localPosition = Vector3.zero;

        GameObject indicatorObj = new GameObject("PlacementIndicator");
        indicatorObj.transform.SetParent(container.transform);
        placementIndicator = indicatorObj.AddComponent<LineRenderer>();

        // Configure the Line Renderer
        placementIndicator.material = placementIndicatorMaterial;
        placementIndicator.positionCount = circleSegments + 1;
        placementIndicator.useWorldSpace = true;
        placementIndicator.loop = true;
        placementIndicator.startWidth = placementCircleWidth;
        placementIndicator.endWidth = placementCircleWidth;
        placementIndicator.startColor = placementCircleColor;
        placementIndicator.endColor = placementCircleColor;
        placementIndicator.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        placementIndicator.receiveShadows = false;
        placementIndicator.numCornerVertices = 5;
        placementIndicator.numCapVertices = 5;

        // Hide it by default
        placementIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// The ability key toggles placement mode: the first press shows the circle, a second hides it
    /// without placing. Entering is refused while a hide, shield or scan runs, but those checks do
    /// not block leaving; nothing here starts the cooldown.
    /// </summary>
    private void TriggerElectricFieldPlacement()
    {
        // Don't allow activation if ability is already active
        if (IsElectricFieldAbilityActive) return;

        // Don't allow activation if another ability is active
        if (!isPlacingElectricField && (IsHideAbilityActive || IsShieldAbilityActive || IsScannerAbilityActive))
        {
            return;
        }

        // Toggle placement mode
        isPlacingElectricField = !isPlacingElectricField;

        if (isPlacingElectricField)
        {
            // Enable the Line Renderer placement circle
            if (placementIndicator != null)
            {
                placementIndicator.gameObject.SetActive(true);
            }
        }
        else
        {
            // Disable the Line Renderer placement circle
            if (placementIndicator != null)
            {
                placementIndicator.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Casts a 100-unit ray along the main camera's forward direction against groundLayerMask and
    /// shows the circle only on a hit within maxPlacementDistance of the player. Example with the
    /// default 15: a hit 12 m away shows it, one 16 m away hides it. Without a main camera the
    /// indicator is left as it was.
    /// </summary>
    private void UpdatePlacementIndicator()
    {
        if (placementIndicator == null || Camera.main == null) return;

        RaycastHit hit;
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);

        if (Physics.Raycast(ray, out hit, 100f, groundLayerMask))
        {
            Vector3 placementPosition = hit.point;

            if (Vector3.Distance(transform.position, placementPosition) <= maxPlacementDistance)
            {
                // Valid location
                placementIndicator.gameObject.SetActive(true);
                DrawPlacementCircle(placementPosition);
            }
            else
            {
                // Hit ground, but too far away
                placementIndicator.gameObject.SetActive(false);
            }
        }
        else
        {
            // Didn't hit any ground
            placementIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With 32 segments, i runs 0 to 32 in steps of 2π/32, so point 32 lands on point 0; each point
    /// is circleRadius from the hit point and 0.1 above it.
    /// </summary>
    private void DrawPlacementCircle(Vector3 position)
    {
        float angleStep = (2f * Mathf.PI) / circleSegments;

        for (int i = 0; i <= circleSegments; i++)
        {
            float angle = i * angleStep;
            float x = Mathf.Cos(angle) * circleRadius;
            float z = Mathf.Sin(angle) * circleRadius;

            Vector3 pointOffset = new Vector3(x, 0.1f, z); // Keep it just above the ground
            placementIndicator.SetPosition(i, position + pointOffset);
        }
    }

    /// <summary>
    /// Requires the indicator to be showing, which UpdatePlacementIndicator allows only for a valid
    /// spot, then repeats the raycast and distance check. The sound plays as soon as the indicator
    /// is showing, before that recheck. The field is sent unbuffered, so late joiners do not see
    /// it.
    /// </summary>
    private void ConfirmElectricFieldPlacement()
    {
        if (placementIndicator == null || !placementIndicator.gameObject.activeSelf) return;

        playerSoundManager.PlayAbility4Sound();

        // Get hit point from raycast one more time to ensure accuracy
        RaycastHit hit;
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        if (Physics.Raycast(ray, out hit, 100f, groundLayerMask))
        {
            if (Vector3.Distance(transform.position, hit.point) <= maxPlacementDistance)
            {
                // Leaving placement before the RPC means the next ability key press starts aiming
                // afresh; the cooldown is set only when the field expires.
                isPlacingElectricField = false;
                placementIndicator.gameObject.SetActive(false);
                photonView.RPC("RPC_ActivateElectricField", RpcTarget.All, hit.point);
            }
        }
    }

    [PunRPC]
    private void RPC_ActivateElectricField(Vector3 position)
    {
        // Each client moves and shows its own copy of this player's electricFieldEffect; a missing
        // reference on one client skips the field only there.
        if (electricFieldEffect == null) return;

        // We use the original reference 'electricFieldEffect' because it's already assigned in the Inspector.
        // Just move it!
        Vector3 placementPosition = position + new Vector3(0, 0.1f, 0);

        // Each client times its own copy from the moment its RPC arrives.
        StartCoroutine(ElectricFieldDurationCoroutine(placementPosition));
    }

    /// <summary>
    /// Detaches the effect to world space so it stays where it was placed while the player moves,
    /// shows it for electricFieldDuration seconds, then hides it, re-parents it and zeroes its
    /// local position. The flag is set on every client, and only the owner starts the cooldown.
    /// </summary>
    private IEnumerator ElectricFieldDurationCoroutine(Vector3 position)
    {
        IsElectricFieldAbilityActive = true;

        // Find the root object
        Transform originalParent = electricFieldEffect.transform.parent;

        // Unparent from player
        electricFieldEffect.transform.SetParent(null);

        // Set the World Position
        electricFieldEffect.transform.position = position;

        electricFieldEffect.SetActive(true);



        // Wait for duration
        yield return new WaitForSeconds(electricFieldDuration);

        // Cleanup
        electricFieldEffect.SetActive(false);

        // Re-parent back to player
        electricFieldEffect.transform.SetParent(originalParent);

        // Reset local position
        electricFieldEffect.transform.localPosition = Vector3.zero;

        IsElectricFieldAbilityActive = false;

        // Apply cooldown
        if (photonView.IsMine)
        {
            // With defaults: 4 s of field, then 5 s of cooldown; time spent aiming counts toward
            // neither.
            nextReadyTime = Time.time + electricCooldown;
            displayUI.CountDown(GetCooldownRemaining());
        }
    }

    #endregion

    /// <summary>
    /// Caches sibling components before any Start runs; a missing PhotonView is logged here and
    /// makes Start stop at once, so no ability is initialized.
    /// </summary>
    void Awake()
    {
        playerInfo = GetComponent<PlayerInfo>();
        photonView = GetComponent<PhotonView>();
        playerSoundManager = GetComponent<PlayerSoundManager>();

        if (photonView == null)
        {
            Debug.LogError("Abilities script requires a PhotonView component! Initialization failed.", this);
        }
    }

    void OnDestroy()
    {
        // A field still placed in the world is unparented, so it does not go with the player.
        if (IsElectricFieldAbilityActive && electricFieldEffect != null) Destroy(electricFieldEffect);

        // The copies handed out by renderer.materials belong to this character.
        foreach (Material mat in allDissolveMaterials) Destroy(mat);
        foreach (Material mat in allGostMaterials) Destroy(mat);
    }
    /// <summary>
    /// Runs as a coroutine so it can wait one frame before initializing; buffered RPCs that arrive
    /// in between are handled through materialsInitialized and WaitForMaterialsAndApplyState.
    /// Non-owned copies schedule a team refresh for their effect, while the owner wires up the UI
    /// and picks the screen effect mode from the character name.
    /// </summary>
    IEnumerator Start()
    {
        if (photonView == null) yield break;

        // Wait a frame to ensure all player data is loaded unti PhotonView has assigned ownership
        yield return null;

        InitializeHideAbility();
        InitializeScannerVisuals();
        InitializeElectricField();

        if (!photonView.IsMine)
        {
            StartCoroutine(DelayedJoinRefresh());
        }

        if (photonView.IsMine)
        {
            // On the owner this replaces any DisplayUI assigned in the Inspector with the first
            // one found in the scene.
            displayUI = FindObjectOfType<DisplayUI>();

            if (displayUI == null)
            {
                Debug.LogError("AttackManager could not find the AmmoDisplayUI in the scene!", this);
            }

            Debug.Log("Setting ability icon in UI");

            if (displayUI != null) displayUI.UpdateAbility(playerInfo.abilityIcon);

            abilityEffectController = FindObjectOfType<AbilityEffectController>();

            if (abilityEffectController == null)
            {
                Debug.LogError("AbilityEffectController component not found on player!", this);
                yield break;
            }

            // Uses PlayerScriptibleObject.CharachterName from PlayerInfo, the same values Update
            // dispatches on.
            switch (playerInfo.charachterName)
            {
                case PlayerScriptibleObject.CharachterName.Ash:
                    abilityEffectController.SetEffect(AbilityEffectController.EffectMode.Stealth);
                    break;
                case PlayerScriptibleObject.CharachterName.Nova:
                    abilityEffectController.SetEffect(AbilityEffectController.EffectMode.Shine);
                    break;
                case PlayerScriptibleObject.CharachterName.Blitz:
                    abilityEffectController.SetEffect(AbilityEffectController.EffectMode.Electric);
                    break;
                case PlayerScriptibleObject.CharachterName.Terra:
                    abilityEffectController.SetEffect(AbilityEffectController.EffectMode.Radar);
                    break;
                default:
                    Debug.LogWarning("Unknown character for ability effect setup.", this);
                    break;
            }
        }
    }

    /// <summary>
    /// Gives team custom properties two seconds to arrive on non-owned copies before the first
    /// refresh; PeriodicTeamCheck then covers up to about 5 s more.
    /// </summary>
    IEnumerator DelayedJoinRefresh()
    {
        // Wait for a moment after joining to ensure team data is set
        yield return new WaitForSeconds(2.0f);

        OnJoinedRoomRefresh();
    }

    /// <summary>
    /// Owner-only input loop. Every ability, not just the hide, waits until both dissolve material
    /// lists are filled, so a character whose renderers could not be set up never reads the ability
    /// key. The cooldown check precedes the character dispatch, so it also gates the placement
    /// toggle, while confirm and cancel below are read regardless of cooldown.
    /// </summary>
    void Update()
    {
        if (allGostMaterials.Count == 0 || allDissolveMaterials.Count == 0)
        {
            return;
        }

        if (!photonView.IsMine)
        {
            return;
        }

        if (Input.GetKeyDown(MenuSetting.abilityKey))
        {
            // GLOBAL COOLDOWN CHECK (Applies to ALL abilities)
            if (Time.time < nextReadyTime)
            {
                Debug.Log("Ability is on cooldown!");
                return;
            }

            // Other character names do nothing on a press.
            if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Ash)
            {
                TriggerHideAbility();
            }

            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Nova)
            {
                TriggerShieldAbility();
            }
            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Blitz)
            {
                TriggerElectricFieldPlacement();
            }
            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Terra)
            {
                TriggerScannerAbility();
            }
        }

        // Update placement indicator position
        if (isPlacingElectricField)
        {
            // Confirm is checked before cancel, so pressing both in one frame confirms. An ability
            // key press in the same frame has already toggled placement off above, and this block
            // is then skipped.
            UpdatePlacementIndicator();

            if (Input.GetKeyDown(MenuSetting.shootKey)) // This is the JSON "Shoot" button
            {
                ConfirmElectricFieldPlacement();
            }
            else if (Input.GetKeyDown(MenuSetting.cancelThrowKey)) // This is the JSON "SecondaryAttack" button
            {
                // Simple cancel: just turn off placement mode
                isPlacingElectricField = false;
                if (placementIndicator != null)
                {
                    placementIndicator.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// A class rather than a struct, so the reveal loops can set revealed on the element returned
    /// by foreach and the change stays in the list.
    /// </summary>
    private class EnemyData
    {
        public OutlineManager outlineManager;
        public Transform targetTransform;
        public bool revealed;

        public EnemyData(OutlineManager manager, Transform transform)
        {
            outlineManager = manager;
            targetTransform = transform;
            revealed = false;
        }
    }
}
