/*
 * Drives a networked grenade throw for the locally owned player: holding the throw key readies a
 * pooled throwable, shows a predicted flight arc with a pulsing ground marker, and releasing
 * launches it toward the point under the screen centre. Update gates input, then PrepareThrow runs
 * the hold phase and hands off to either the execute or the cancel coroutine, which share the
 * isPreparingThrow, isExecutingThrow and currentThrowable state. Every visible effect (animation
 * triggers, rig weights, hand weapon, throwable state, launch) is sent as a Photon RPC to all
 * clients, with throwables named by their list index.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class PlayerThrowing : MonoBehaviour
{
    public Transform throwSpawnPoint;
    /// <summary>
    /// Grenades left to throw; seeded from playerInfo.grenade in Awake and OnDisable, lowered by
    /// one when a throw's execute coroutine finishes, and Update refuses input once it reaches
    /// zero.
    /// </summary>
    private int Capasity;
    /// <summary>
    /// Found only on the owning client in Start, so it stays null on remote copies.
    /// </summary>
    private DisplayUI ammoDisplay;

    [Header("References")]
    public List<Throwable> throwables = new List<Throwable>();

    [Header("Throwing Settings")]
    public float throwForce = 25f;

    [Header("Trajectory Arc")]
    [SerializeField] private Material arcMaterial;
    [SerializeField] private int numberOfArcPoints = 30;
    [SerializeField] private float timeBetweenPoints = 0.05f;
    [SerializeField]
    private AnimationCurve arcWidthCurve = AnimationCurve.Linear(0f, 0.12f, 1f, 0.03f);

    [SerializeField]
    private Gradient arcColorGradient;

    private LineRenderer arcRenderer;

    [SerializeField] private float markerRadius = 1.5f;
    [SerializeField] private int markerSegments = 64;
    [SerializeField] private Color markerColor = new Color(1f, 0.3f, 0.3f, 0.9f);
    [SerializeField] private Color markerCenterColor = new Color(1f, 0.5f, 0.5f, 0.5f);
    [SerializeField] private float markerWidth = 0.1f;
    [SerializeField] private float markerHeightOffset = 0.02f;
    [SerializeField] private float markerRaycastDistance = 5f;
    [SerializeField] private float markerFallbackHeight = 2f;
    /// <summary>
    /// ~0 sets every bit, so by default the aim, arc and marker raycasts hit all layers.
    /// </summary>
    [SerializeField] private LayerMask markerLayerMask = ~0;
    [Header("Hit Marker")]
    [SerializeField] private Material markerMaterial;
    [SerializeField] private bool markerPulseEffect = true;
    [SerializeField] private float markerPulseSpeed = 3f;
    [SerializeField] private float markerPulseAmount = 0.2f;

    private LineRenderer circleRenderer;
    private LineRenderer innerCircleRenderer;
    /// <summary>
    /// Reused every frame by DrawCircle to avoid allocations; sized to markerSegments, which also
    /// sets each marker renderer's positionCount in Awake.
    /// </summary>
    private Vector3[] circlePoints;
    private Vector3[] innerCirclePoints;
    private bool circlePointsInitialized = false;
    /// <summary>
    /// Phase fed to Mathf.Sin for the marker pulse; HideArc resets it so each new aim starts at the
    /// same pulse phase.
    /// </summary>
    private float markerPulseTime = 0f;

    [Header("Aiming Settings")]
    [SerializeField] private float maxAimDistance = 100f;

    private Camera mainCamera;
    private Vector3 lastAimDirection;
    /// <summary>
    /// Last aim point from UpdateAimDirection; both the arc preview and the actual launch velocity
    /// are computed toward it.
    /// </summary>
    private Vector3 targetPosition;
    private bool isPreparingThrow = false;
    private bool isExecutingThrow = false;
    private Coroutine prepareThrowCoroutine = null;
    /// <summary>
    /// True from the moment a throw is being readied until the execute or cancel coroutine ends,
    /// covering the wind-down waits too.
    /// </summary>
    public bool IsCurrentlyThrowing => isPreparingThrow || isExecutingThrow;
    public bool IspreparingThrow => isPreparingThrow;
    [SerializeField] private WeaponManagement weaponManagement;
    [SerializeField] private Animator animator;
    [SerializeField] private Event StopShooing;

    [SerializeField] private Rig rig;
    [SerializeField] private Rig spinRig;
    /// <summary>
    /// Set from outside through StartThrow; while true, Update ignores throw input.
    /// </summary>
    public bool Startthrowing { get; private set; } = false;
    /// <summary>
    /// Viewport coordinates, where (0.5, 0.5) is the middle of the screen.
    /// </summary>
    private readonly Vector3 screenCenter = new Vector3(0.5f, 0.5f, 0f);
    private PhotonView photonView;
    private PlayerHealth playerHealth;
    private PlayerInfo playerInfo;
    private Throwable currentThrowable;
    /// <summary>
    /// Reused list of raw arc samples: at most the start point plus numberOfArcPoints entries,
    /// which is 31 with the defaults and fits the capacity of 32.
    /// </summary>
    private List<Vector3> arcPositions;
    private const int ARC_POSITIONS_CAPACITY = 32;
    /// <summary>
    /// Shared raycast result written by UpdateAimDirection, ShowArc and DrawCircle; ShowArc passes
    /// the hit's point and normal by value before DrawCircle overwrites it.
    /// </summary>
    private RaycastHit hitInfo;
    /// <summary>
    /// Cached waits: 0.7 s before the arc appears, 0.35 s from the release trigger to the launch,
    /// 0.95 s more before the weapon returns, 0.85 s for a cancel.
    /// </summary>
    private WaitForSeconds throwPrepareWait;
    private WaitForSeconds throwExecuteWait1;
    private WaitForSeconds throwExecuteWait2;
    private WaitForSeconds cancelWait;
    private int preparThrowHash;
    private int completeThrowHash;
    private int cancelThrowHash;
    private int changeWeaponHash;
    /// <summary>
    /// Stored as a positive magnitude, about 9.81 with Unity's default gravity, for the ballistic
    /// formulas.
    /// </summary>
    private float gravity;
    private const float LAUNCH_ANGLE_RAD = Mathf.PI / 4f;
    /// <summary>
    /// Sine of twice 45 degrees, which is 1, so the level range formula reduces to speed =
    /// sqrt(distance * gravity).
    /// </summary>
    private const float SIN_2_LAUNCH = 1f;
    /// <summary>
    /// Cosine and sine of 45 degrees, splitting a launch speed evenly into horizontal and vertical
    /// parts.
    /// </summary>
    private const float COS_LAUNCH = 0.707106781f;
    private const float SIN_LAUNCH = 0.707106781f;
    private PlayerSoundManager PlayerSoundManager;

    /// <summary>
    /// Caches components and builds three child LineRenderers: the arc and the outer and inner
    /// rings of the hit marker, all starting hidden.
    /// </summary>
    private void Awake()
    {
        PlayerSoundManager = GetComponent<PlayerSoundManager>();
        animator = GetComponent<Animator>();
        mainCamera = Camera.main;
        photonView = GetComponent<PhotonView>();
        playerHealth = GetComponent<PlayerHealth>();
        playerInfo = GetComponent<PlayerInfo>();
        Capasity = playerInfo.grenade;
        preparThrowHash = Animator.StringToHash("PreparThrow");
        completeThrowHash = Animator.StringToHash("CompleteThrow");
        cancelThrowHash = Animator.StringToHash("CancelThrow");
        changeWeaponHash = Animator.StringToHash("ChangeWeapon");
        throwPrepareWait = new WaitForSeconds(0.7f);
        throwExecuteWait1 = new WaitForSeconds(0.35f);
        throwExecuteWait2 = new WaitForSeconds(0.95f);
        cancelWait = new WaitForSeconds(0.85f);
        gravity = -Physics.gravity.y;
        arcPositions = new List<Vector3>(ARC_POSITIONS_CAPACITY);
        GameObject arcObj = new GameObject("TrajectoryArc");
        arcObj.transform.SetParent(transform);
        arcRenderer = arcObj.AddComponent<LineRenderer>();
        arcRenderer.useWorldSpace = true;
        arcRenderer.widthCurve = arcWidthCurve;

        if (arcMaterial != null)
        {
            arcRenderer.material = arcMaterial;
        }
        else
        {
            // With no material assigned, a built-in particle shader is used so the line still
            // renders.
            arcRenderer.material = new Material(Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply"));
        }
        arcRenderer.numCornerVertices = 3;
        arcRenderer.numCapVertices = 3;
        // An empty or missing gradient is replaced with a red-to-orange default that fades from
        // 0.9 to 0.5 alpha along the arc.
        if (arcColorGradient == null || arcColorGradient.colorKeys.Length == 0)
        {
            arcColorGradient = new Gradient();
            arcColorGradient.SetKeys(
                new GradientColorKey[] {
                        new GradientColorKey(new Color(1f, 0.2f, 0.2f), 0f),
                        new GradientColorKey(new Color(1f, 0.4f, 0.1f), 0.5f),
                        new GradientColorKey(new Color(1f, 0.6f, 0.2f), 1f)
                },
                new GradientAlphaKey[] {
                        new GradientAlphaKey(0.9f, 0f),
                        new GradientAlphaKey(0.7f, 0.5f),
                        new GradientAlphaKey(0.5f, 1f)
                }
            );
        }

        arcRenderer.colorGradient = arcColorGradient;

        arcRenderer.positionCount = 0;
        arcRenderer.enabled = false;
        GameObject circleObj = new GameObject("HitMarkerCircle");
        circleObj.transform.SetParent(transform);
        circleRenderer = circleObj.AddComponent<LineRenderer>();
        circleRenderer.useWorldSpace = true;
        circleRenderer.loop = true;
        circleRenderer.startWidth = markerWidth;
        circleRenderer.endWidth = markerWidth;

        if (markerMaterial != null)
        {
            circleRenderer.material = markerMaterial;
        }
        else
        {
            circleRenderer.material = new Material(Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply"));
        }

        circleRenderer.startColor = markerColor;
        circleRenderer.endColor = markerColor;
        // The ring is drawn as a closed loop of markerSegments points, filled later by DrawCircle.
        circleRenderer.positionCount = markerSegments;
        circleRenderer.numCornerVertices = 2;
        circleRenderer.enabled = false;
        circleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        circleRenderer.receiveShadows = false;
        GameObject innerCircleObj = new GameObject("HitMarkerInnerCircle");
        innerCircleObj.transform.SetParent(transform);
        innerCircleRenderer = innerCircleObj.AddComponent<LineRenderer>();
        innerCircleRenderer.useWorldSpace = true;
        innerCircleRenderer.loop = true;
        // The inner ring is drawn at half the outer ring's line width.
        innerCircleRenderer.startWidth = markerWidth * 0.5f;
        innerCircleRenderer.endWidth = markerWidth * 0.5f;

        if (markerMaterial != null)
        {
            innerCircleRenderer.material = markerMaterial;
        }
        else
        {
            innerCircleRenderer.material = new Material(Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply"));
        }

        innerCircleRenderer.startColor = markerCenterColor;
        innerCircleRenderer.endColor = markerCenterColor;
        innerCircleRenderer.positionCount = markerSegments;
        innerCircleRenderer.numCornerVertices = 2;
        innerCircleRenderer.enabled = false;
        innerCircleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        innerCircleRenderer.receiveShadows = false;

        circlePoints = new Vector3[markerSegments];
        innerCirclePoints = new Vector3[markerSegments];
        circlePointsInitialized = false;
    }

    private void Start()
    {
        // Only the owner's copy shows the grenade count; a missing display logs an error and
        // leaves ammoDisplay null.
        if (photonView.IsMine)
        {
            ammoDisplay = FindObjectOfType<DisplayUI>();
            if (ammoDisplay == null)
            {
                Debug.LogError("AttackManager could not find the AmmoDisplayUI in the scene!", this);
                return;
            }
            ammoDisplay.UpdateGranade(Capasity);
        }
    }

    /// <summary>
    /// Linear scan for the first non-null throwable that is inactive in the hierarchy; returns null
    /// when all are in use or the list is empty.
    /// </summary>
    private Throwable GetAvailableThrowable()
    {
        int throwableCount = throwables.Count;
        for (int i = 0; i < throwableCount; i++)
        {
            Throwable throwable = throwables[i];
            if (throwable != null && !throwable.gameObject.activeInHierarchy)
            {
                return throwable;
            }
        }
        return null;
    }

    /// <summary>
    /// Reference search returning the list position, or -1 if absent; the index is what the RPCs
    /// carry, since each client resolves it in its own list.
    /// </summary>
    private int GetThrowableIndex(Throwable throwable)
    {
        int throwableCount = throwables.Count;
        for (int i = 0; i < throwableCount; i++)
        {
            if (throwables[i] == throwable)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Checks run in order: only the owner reads input; a dead player has any throw in progress
    /// torn down; then throwing is blocked by an outside throw flag, no grenades left, reloading,
    /// or a weapon change under way in the animator.
    /// </summary>
    private void Update()
    {
        if (!photonView.IsMine)
        {
            return;
        }
        if (playerHealth != null && playerHealth.CurrentHealth <= 0f)
        {
            if (isPreparingThrow || isExecutingThrow)
            {
                CleanupThrowStateOnDeath();
            }
            return;
        }
        if (Startthrowing || Capasity <= 0)
        {
            return;
        }
        if (weaponManagement != null && weaponManagement.isReloading)
        {
            return;
        }
        if (animator.GetBool(changeWeaponHash))
        {
            return;
        }

        HandleThrowInput();
    }

    /// <summary>
    /// StopAllCoroutines ends whichever prepare, execute or cancel coroutine is running, so the
    /// state they would have cleared is cleared here instead, and the held throwable is deactivated
    /// on all clients.
    /// </summary>
    private void CleanupThrowStateOnDeath()
    {
        StopAllCoroutines();
        HideArc();
        if (currentThrowable != null)
        {
            int throwableIndex = GetThrowableIndex(currentThrowable);
            if (throwableIndex >= 0)
            {
                photonView.RPC("RPC_ResetThrowable", RpcTarget.All, throwableIndex);
            }
            currentThrowable = null;
        }
        // Layer 5 is the layer PrepareThrow raised to full weight; dropping it to zero ends the
        // throw pose.
        animator.SetLayerWeight(5, 0f);
        isPreparingThrow = false;
        isExecutingThrow = false;
        prepareThrowCoroutine = null;
        StopShooing.Occured(false);
    }

    /// <summary>
    /// A new throw starts only on a key press while no throw is preparing or winding down and a
    /// free throwable exists; the cancel key only has an effect while preparing.
    /// </summary>
    private void HandleThrowInput()
    {
        if (weaponManagement.GunIsDown || weaponManagement.IsChangingWeapon)
        {
            return;
        }
        if (throwables.Count == 0)
        {
            return;
        }

        if (Input.GetKeyDown(MenuSetting.throwKey) && !isPreparingThrow && !isExecutingThrow && GetAvailableThrowable() != null)
        {
            if (prepareThrowCoroutine != null)
            {
                StopCoroutine(prepareThrowCoroutine);
            }
            prepareThrowCoroutine = StartCoroutine(PrepareThrow());
        }

        if (Input.GetKeyDown(MenuSetting.cancelThrowKey) && isPreparingThrow)
        {
            CancelThrow();
        }
    }

    /// <summary>
    /// Claims a free throwable, switches every client into the throw pose, then after the 0.7 s
    /// wait updates the aim and redraws the arc each frame while the key is held. On release it
    /// launches if still preparing, or runs the cancel sequence if CancelThrow cleared the flag.
    /// </summary>
    private IEnumerator PrepareThrow()
    {
        currentThrowable = GetAvailableThrowable();
        if (currentThrowable == null)
        {
            yield break;
        }
        // Reports that shooting must stop for the duration of the throw; the matching
        // Occured(false) comes at the end of the execute, cancel or death path.
        StopShooing.Occured(true);
        photonView.RPC("RPC_SwitchActiveHandWeapon", RpcTarget.All, weaponManagement.currentWeaponIndex);
        photonView.RPC("RPC_SetRigWeights", RpcTarget.All, 0f);
        animator.SetLayerWeight(5, 1f);
        // Leftover complete or cancel triggers from an earlier throw are cleared so they cannot
        // fire right after this prepare trigger.
        animator.ResetTrigger(cancelThrowHash);
        animator.ResetTrigger(completeThrowHash);
        photonView.RPC("RPC_SetAnimationTrigger", RpcTarget.All, "PreparThrow");
        int throwableIndex = GetThrowableIndex(currentThrowable);
        if (throwableIndex >= 0)
        {
            // Activating the throwable here also removes it from GetAvailableThrowable's free set.
            photonView.RPC("RPC_PrepareThrowable", RpcTarget.All, throwableIndex);
        }
        isPreparingThrow = true;
        UpdateAimDirection();
        // If the key is released during this wait, the loop below exits at once and the throw
        // launches toward the aim taken just before the wait, with no arc shown.
        yield return throwPrepareWait;
        while (isPreparingThrow && Input.GetKey(MenuSetting.throwKey))
        {
            UpdateAimDirection();
            ShowArc();
            yield return null;
        }
        HideArc();
        if (isPreparingThrow)
        {
            ExecuteThrow();
        }
        else
        {
            StartCoroutine(CancelThrowCoroutine());
        }
        isPreparingThrow = false;
        prepareThrowCoroutine = null;
    }

    /// <summary>
    /// Returns the held throwable to the pool on all clients and plays the cancel animation;
    /// isExecutingThrow stays true through the 0.85 s wait so no new throw can start before the
    /// weapon comes back.
    /// </summary>
    private IEnumerator CancelThrowCoroutine()
    {
        isExecutingThrow = true;
        if (currentThrowable != null)
        {
            int throwableIndex = GetThrowableIndex(currentThrowable);
            if (throwableIndex >= 0)
            {
                photonView.RPC("RPC_ResetThrowable", RpcTarget.All, throwableIndex);
            }
            currentThrowable = null;
        }
        animator.ResetTrigger(preparThrowHash);
        animator.ResetTrigger(completeThrowHash);
        photonView.RPC("RPC_SetAnimationTrigger", RpcTarget.All, "CancelThrow");
        yield return cancelWait;
        photonView.RPC("RPC_SetRigWeights", RpcTarget.All, 1f);
        animator.SetLayerWeight(5, 0f);
        photonView.RPC("RPC_SwitchActiveHandWeapon", RpcTarget.All, weaponManagement.currentWeaponIndex);
        StopShooing.Occured(false);
        isExecutingThrow = false;
    }

    /// <summary>
    /// Without a held throwable or spawn point, no execute coroutine starts.
    /// </summary>
    private void ExecuteThrow()
    {
        if (currentThrowable == null || throwSpawnPoint == null)
        {
            return;
        }
        StartCoroutine(ExecutThrowCoroutine());
    }

    /// <summary>
    /// Plays the release animation and after 0.35 s launches, so the launch lines up with the hand
    /// motion; 0.95 s later the weapon pose comes back and one grenade is deducted, for 1.3 s in
    /// all.
    /// </summary>
    private IEnumerator ExecutThrowCoroutine()
    {
        isExecutingThrow = true;
        animator.ResetTrigger(cancelThrowHash);
        animator.ResetTrigger(preparThrowHash);
        photonView.RPC("RPC_SetAnimationTrigger", RpcTarget.All, "CompleteThrow");
        yield return throwExecuteWait1;
        PlayerSoundManager.PlayThrowSound();
        if (currentThrowable != null)
        {
            int throwableIndex = GetThrowableIndex(currentThrowable);
            if (throwableIndex >= 0)
            {
                // The velocity is computed on the owner and sent to all clients, so each copy
                // launches the same throwable with the same velocity.
                Vector3 throwVelocity = CalculateThrowVelocity(throwSpawnPoint.position, targetPosition);
                photonView.RPC("RPC_ThrowSpecific", RpcTarget.All, throwableIndex, throwVelocity);
            }
            currentThrowable = null;
        }
        yield return throwExecuteWait2;
        photonView.RPC("RPC_SetRigWeights", RpcTarget.All, 1f);
        animator.SetLayerWeight(5, 0f);
        photonView.RPC("RPC_SwitchActiveHandWeapon", RpcTarget.All, weaponManagement.currentWeaponIndex);
        StopShooing.Occured(false);
        isExecutingThrow = false;
        // Runs only on the owner, since Update returns early elsewhere, which is also the only
        // client where Start sets ammoDisplay.
        Capasity--;
        ammoDisplay.UpdateGranade(Capasity);
    }

    /// <summary>
    /// Casts from the screen centre up to maxAimDistance; if nothing is hit, the target is the
    /// point at that full distance along the ray, so there is always a target.
    /// </summary>
    private void UpdateAimDirection()
    {
        if (mainCamera == null || throwSpawnPoint == null)
        {
            return;
        }

        Ray ray = mainCamera.ViewportPointToRay(screenCenter);

        if (Physics.Raycast(ray, out hitInfo, maxAimDistance, markerLayerMask))
        {
            targetPosition = hitInfo.point;
        }
        else
        {
            targetPosition = ray.GetPoint(maxAimDistance);
        }

        lastAimDirection = (targetPosition - throwSpawnPoint.position).normalized;
    }

    /// <summary>
    /// Starts from the 45-degree level-ground speed for the horizontal distance, derives the flight
    /// time from its horizontal part, then picks the vertical speed that lands at heightDiff after
    /// that time. Example with g = 9.81, 10 m away and 2 m up: speed 9.905, time 1.428 s,
    /// horizontal 7.00, vertical (2 + 10.0) / 1.428 = 8.40.
    /// </summary>
    private Vector3 CalculateThrowVelocity(Vector3 startPos, Vector3 targetPos)
    {
        Vector3 toTarget = targetPos - startPos;
        Vector3 horizontalToTarget = new Vector3(toTarget.x, 0, toTarget.z);
        float horizontalDist = horizontalToTarget.magnitude;
        float heightDiff = toTarget.y;

        float requiredSpeed = Mathf.Sqrt(horizontalDist * gravity / SIN_2_LAUNCH);

        if (heightDiff != 0)
        {
            float time = horizontalDist / (requiredSpeed * COS_LAUNCH);
            float verticalVelocity = (heightDiff + 0.5f * gravity * time * time) / time;
            float horizontalVelocity = horizontalDist / time;
            return horizontalToTarget.normalized * horizontalVelocity + Vector3.up * verticalVelocity;
        }
        else
        {
            // With no height change this gives the same result as the branch above: for 10 m, 7.00
            // horizontal and 7.00 vertical.
            return horizontalToTarget.normalized * requiredSpeed * COS_LAUNCH + Vector3.up * requiredSpeed * SIN_LAUNCH;
        }
    }

    /// <summary>
    /// Samples the launch path from CalculateThrowVelocity at steps of timeBetweenPoints (1.5 s of
    /// flight with the defaults), raycasting between each pair of samples. The first hit ends the
    /// path there and places the marker; the samples are then smoothed for drawing.
    /// </summary>
    private void ShowArc()
    {
        if (arcRenderer == null || throwSpawnPoint == null)
        {
            return;
        }
        if (circleRenderer != null)
        {
            // The marker is hidden first and shown again only if this frame's path hits something.
            circleRenderer.enabled = false;
        }
        if (innerCircleRenderer != null)
        {
            innerCircleRenderer.enabled = false;
        }

        Vector3 throwVelocity = CalculateThrowVelocity(throwSpawnPoint.position, targetPosition);
        Vector3 currentPosition = throwSpawnPoint.position;
        arcPositions.Clear();
        arcPositions.Add(currentPosition);
        Vector3 gravityHalf = Physics.gravity * 0.5f;
        bool hitSomething = false;
        for (int i = 0; i < numberOfArcPoints; i++)
        {
            float t = (i + 1) * timeBetweenPoints;
            // Each point is computed from t = 0 rather than stepped from the last one, so errors
            // do not pile up along the arc.
            Vector3 nextPosition = throwSpawnPoint.position + throwVelocity * t + gravityHalf * t * t;
            Vector3 direction = nextPosition - currentPosition;
            float distance = direction.magnitude;
            // Zero-length steps are skipped, since normalizing them would divide by almost zero.
            if (distance > 0.001f &&
                Physics.Raycast(currentPosition, direction / distance, out hitInfo, distance, markerLayerMask))
            {
                arcPositions.Add(hitInfo.point);
                if (circleRenderer != null && innerCircleRenderer != null)
                {
                    circleRenderer.enabled = true;
                    innerCircleRenderer.enabled = true;
                    DrawCircle(hitInfo.point, hitInfo.normal);
                }
                hitSomething = true;
                break;
            }

            arcPositions.Add(nextPosition);
            currentPosition = nextPosition;
        }
        // With more than three samples, each segment is subdivided with Catmull-Rom, with the
        // first and last points standing in for the missing neighbours at the ends. Example: a hit
        // after 5 steps gives 7 samples and 6 segments; five get 4 points and the last, hitting
        // one gets 8, plus the end point, so 29 points.
        if (arcPositions.Count > 3)
        {
            List<Vector3> smoothPositions = new List<Vector3>(arcPositions.Count * 2);
            for (int i = 0; i < arcPositions.Count - 1; i++)
            {
                Vector3 p0 = arcPositions[Mathf.Max(0, i - 1)];
                Vector3 p1 = arcPositions[i];
                Vector3 p2 = arcPositions[i + 1];
                Vector3 p3 = arcPositions[Mathf.Min(arcPositions.Count - 1, i + 2)];
                int subdivisions = (i == arcPositions.Count - 2 && hitSomething) ? 8 : 4;
                for (int j = 0; j < subdivisions; j++)
                {
                    float t = j / (float)subdivisions;
                    smoothPositions.Add(CatmullRom(p0, p1, p2, p3, t));
                }
            }
            // Catmull-Rom samples stop just short of t = 1, so the final sample is added
            // separately to end the line exactly at the hit or the last point.
            smoothPositions.Add(arcPositions[arcPositions.Count - 1]);
            arcRenderer.positionCount = smoothPositions.Count;
            arcRenderer.SetPositions(smoothPositions.ToArray());
        }
        else
        {
            arcRenderer.positionCount = arcPositions.Count;
            arcRenderer.SetPositions(arcPositions.ToArray());
        }
        arcRenderer.enabled = true;
    }

    /// <summary>
    /// Uniform Catmull-Rom spline through p1 and p2, shaped by p0 and p3; t = 0 returns p1 and t =
    /// 1 returns p2.
    /// </summary>
    private Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * (
            (2 * p1) +
            (-p0 + p2) * t +
            (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 +
            (-p0 + 3 * p1 - 3 * p2 + p3) * t3
        );
    }

    /// <summary>
    /// Places the outer ring and an inner ring at 30% of its radius around the hit point, tilted to
    /// the surface normal. Each point is raycast back onto nearby geometry so the rings follow
    /// uneven ground, and falls back to the flat position when nothing is hit.
    /// </summary>
    private void DrawCircle(Vector3 center, Vector3 normal)
    {
        // The buffers are rebuilt if markerSegments no longer matches their length.
        if (!circlePointsInitialized ||
            circlePoints.Length != markerSegments)
        {
            circlePoints = new Vector3[markerSegments];
            innerCirclePoints = new Vector3[markerSegments];
            circlePointsInitialized = true;
        }
        float currentRadius = markerRadius;
        float pulseFactor = 1.0f;
        if (markerPulseEffect)
        {
            markerPulseTime += Time.deltaTime * markerPulseSpeed;
            // Sine keeps pulseFactor within 1 plus or minus markerPulseAmount; with the defaults
            // the radius swings between 1.2 and 1.8.
            pulseFactor = 1.0f + Mathf.Sin(markerPulseTime) * markerPulseAmount;
            currentRadius = markerRadius * pulseFactor;
        }
        float innerRadius = currentRadius * 0.3f;
        const float TWO_PI = Mathf.PI * 2f;
        float angleStep = TWO_PI / markerSegments;
        // The circle is built in the XZ plane and rotated so that up matches the surface normal.
        Quaternion normalRotation = Quaternion.FromToRotation(Vector3.up, normal);
        Vector3 normalOffset = normal * markerHeightOffset;
        for (int i = 0; i < markerSegments; i++)
        {
            float angle = i * angleStep;
            float cosAngle = Mathf.Cos(angle);
            float sinAngle = Mathf.Sin(angle);
            Vector3 circleOffset = new Vector3(
                cosAngle * currentRadius,
                0,
                sinAngle * currentRadius
            );
            Vector3 basePosition = center + (normalRotation * circleOffset);
            // Each ray starts markerFallbackHeight above the ring point and looks
            // markerRaycastDistance along the inverted normal, so it reaches up to 3 m below the
            // surface with the defaults.
            if (Physics.Raycast(
                basePosition + normal * markerFallbackHeight,
                -normal,
                out hitInfo,
                markerRaycastDistance,
                markerLayerMask))
            {
                circlePoints[i] = hitInfo.point + hitInfo.normal * markerHeightOffset;
            }
            else
            {
                circlePoints[i] = basePosition + normalOffset;
            }
            Vector3 innerOffset = new Vector3(
                cosAngle * innerRadius,
                0,
                sinAngle * innerRadius
            );
            Vector3 innerBasePosition = center + (normalRotation * innerOffset);
            if (Physics.Raycast(
                innerBasePosition + normal * markerFallbackHeight,
                -normal,
                out hitInfo,
                markerRaycastDistance,
                markerLayerMask))
            {
                innerCirclePoints[i] = hitInfo.point + hitInfo.normal * markerHeightOffset;
            }
            else
            {
                innerCirclePoints[i] = innerBasePosition + normalOffset;
            }
        }
        circleRenderer.SetPositions(circlePoints);
        innerCircleRenderer.SetPositions(innerCirclePoints);
        if (markerPulseEffect)
        {
            // Alpha follows the pulse; with the defaults the outer alpha ranges from 0.9 times
            // 0.94 to 0.9 times 1.06, about 0.85 to 0.95.
            float mainAlpha = markerColor.a * (0.7f + 0.3f * pulseFactor);
            Color outerPulsedColor = new Color(
                markerColor.r,
                markerColor.g,
                markerColor.b,
                mainAlpha
            );
            circleRenderer.startColor = outerPulsedColor;
            circleRenderer.endColor = outerPulsedColor;
            // The inner ring pulses more strongly, scaling its alpha by 0.5 + 0.5 * pulseFactor.
            float innerAlpha = markerCenterColor.a * (0.5f + 0.5f * pulseFactor);
            Color innerPulsedColor = new Color(
                markerCenterColor.r,
                markerCenterColor.g,
                markerCenterColor.b,
                innerAlpha
            );
            innerCircleRenderer.startColor = innerPulsedColor;
            innerCircleRenderer.endColor = innerPulsedColor;
        }
    }

    /// <summary>
    /// Hides the arc and both marker rings; safe to call when they are already hidden.
    /// </summary>
    private void HideArc()
    {
        if (arcRenderer != null)
        {
            arcRenderer.enabled = false;
        }
        if (circleRenderer != null)
        {
            circleRenderer.enabled = false;
        }
        if (innerCircleRenderer != null)
        {
            innerCircleRenderer.enabled = false;
        }
        markerPulseTime = 0f;
    }

    /// <summary>
    /// Only clears the flag; PrepareThrow's hold loop sees it on the next frame and starts the
    /// cancel sequence itself.
    /// </summary>
    private void CancelThrow()
    {
        if (isPreparingThrow)
        {
            isPreparingThrow = false;
        }
    }

    public void StartThrow(bool isthrow)
    {
        Startthrowing = isthrow;
    }

    /// <summary>
    /// Disabling the object refills the grenade count from playerInfo, and the owner's display shows it.
    /// </summary>
    private void OnDisable()
    {
        Capasity = playerInfo.grenade;
        if (ammoDisplay != null) ammoDisplay.UpdateGranade(Capasity);
    }

    [PunRPC]
    private void RPC_Throw(Vector3 throwForce)
    {
        Throwable availableThrowable = GetAvailableThrowable();
        if (availableThrowable != null)
        {
            availableThrowable.Throw(throwForce);
        }
    }
    [PunRPC]
    private void RPC_ThrowSpecific(int throwableIndex, Vector3 throwForce)
    {
        if (throwableIndex >= 0 && throwableIndex < throwables.Count &&
            throwables[throwableIndex] != null)
        {
            throwables[throwableIndex].Throw(throwForce);
        }
    }
    [PunRPC]
    private void RPC_SetAnimationTrigger(string triggerName)
    {
        if (animator != null)
        {
            animator.SetTrigger(triggerName);
        }
    }
    [PunRPC]
    private void RPC_SetRigWeights(float weight)
    {
        if (rig != null)
        {
            rig.weight = weight;
        }
        if (spinRig != null)
        {
            spinRig.weight = weight;
        }
    }
    [PunRPC]
    private void RPC_SwitchActiveHandWeapon(int index)
    {
        if (weaponManagement != null)
        {
            weaponManagement.SwitchActiveHandWeapon(index);
        }
    }
    [PunRPC]
    private void RPC_SetThrowableActive(bool isActive)
    {
        int throwableCount = throwables.Count;
        for (int i = 0; i < throwableCount; i++)
        {
            if (throwables[i] != null)
            {
                throwables[i].gameObject.SetActive(isActive);
            }
        }
    }
    [PunRPC]
    private void RPC_PrepareThrowable(int throwableIndex)
    {
        if (throwableIndex >= 0 && throwableIndex < throwables.Count &&
            throwables[throwableIndex] != null)
        {
            Throwable throwable = throwables[throwableIndex];
            Rigidbody rb = throwable.GetComponent<Rigidbody>();
            Collider col = throwable.GetComponent<Collider>();
            MeshRenderer meshRenderer = throwable.GetComponent<MeshRenderer>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.isKinematic = true;
            }
            if (col != null)
            {
                col.enabled = false;
            }
            if (meshRenderer != null)
            {
                meshRenderer.enabled = true;
            }
            throwable.gameObject.SetActive(true);
        }
    }
    [PunRPC]
    private void RPC_ResetThrowable(int throwableIndex)
    {
        if (throwableIndex >= 0 && throwableIndex < throwables.Count &&
            throwables[throwableIndex] != null)
        {
            throwables[throwableIndex].gameObject.SetActive(false);
        }
    }
}
