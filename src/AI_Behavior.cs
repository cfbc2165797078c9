using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(SimpleBotController))]
[RequireComponent(typeof(BotAttack))]
public class AI_Behavior : MonoBehaviour
{
    [Header("Detection Settings")]
    public float detectionRadius = 30f;
    public string playerTag = "Player";
    public float targetCheckInterval = 0.2f; // CPU Optimization: Performance throttle for FindNearbyPlayer
    public float hiddenDetectionRadius = 6f; // Radius at which a "Hidden" player can still be detected

    [Header("Communication Settings")]
    public float alertRadius = 35f;
    public float alertCooldown = 5f;

    [Header("Combat Strafing")]
    public float strafeDistance = 3f;
    public float strafeChangeIntervalMin = 1.5f;
    public float strafeChangeIntervalMax = 4f;

    [Header("Formation & Spacing")]
    public float personalSpaceRadius = 3f;
    private int flankDirection = 1;
    private float nextTargetCheckTime = 0f; // CPU Optimization: Delta timer tracker
    private float lastAlertTime = 0f;
    private bool hasAlertedOthers = false;
    private float nextStrafeChangeTime = 0f;

    [Header("Hearing Settings")]
    public float hearingRadius = 40f; 
    public float investigationWaitTime = 4f; 
    public float investigateSpeed = 4.5f; 

    [Header("Behavior Settings")]
    public bool forceStandForTesting = true;
    public float steadyAimDuration = 0.4f;

    [Header("Cover Settings")]
    public string coverTag = "Cover";
    public float coverSearchRadius = 25f;
    public float hideDuration = 3f;
    public float peekDuration = 2f;
    public float maxCoverDuration = 10f;

    [Header("LKP Tracking (Hunting)")]
    public float lkpSearchTime = 4f;
    public float lkpCreepSpeed = 3.3f;
    public float lkpMemoryDuration = 16f;

    [Header("Combat Settings")]
    public float shootingRange = 20f;
    public float combatStandoffDistance = 8f;
    public float aimThreshold = 15f;
    public Vector3 targetAimOffset = new Vector3(0f, 1.4f, 0f);

    [Header("Vertical Combat Settings")]
    public float maxVerticalShootAngle = 35f;
    public float verticalReachThreshold = 2f;
    public float steepPathThreshold = 2f;

    [Header("Patrol Settings")]
    public float patrolRadius = 20f;
    public float waitTimeAtDestination = 2f;

    // CPU Optimization: Performance caching for static cover arrays
    private static List<Transform> cachedCoverPoints = new List<Transform>();
    private static bool hasCachedCover = false;

    private NavMeshAgent agent;
    private SimpleBotController controller;
    private BotAttack botAttack;
    private BotHealth botHealth;
    private Transform targetPlayer;
    private float steadyTimer = 0f;
    private float waitTimer = 0f;
    private float nextPositionUpdate = 0f;
    private float losLostTimer = 0f;
    private bool isRepositioning = false;
    private float currentVerticalDiff = 0f;

    // Cover AI fields
    private Transform currentCover;
    private bool isInvestigating = false;
    private Vector3 investigationTarget;
    private float investigateTimer = 0f;
    private bool isAtCover = false;
    private bool isPeeking = false;
    private float coverCycleTimer = 0f;
    private float totalCoverTime = 0f;
    private float lastCoverExitTime = 0f;
    private bool hasUsedCover = false;

    // LKP Hunting Variables
    private Vector3 lastKnownPosition;
    private bool isHuntingLKP = false;
    private float searchTimer = 0f;
    private bool wasSeeingPlayer = false;
    private Vector3 lkpFlankPosition; // Smarter hunting flank spot near last known pos

    // Aggression / Maneuver state
    private bool isAggressiveRush = false;
    private float aggressiveRushTimer = 0f;
    private bool isLastStand = false;
    private bool lastStandTriggered = false;
    private float zigzagStepTimer = 0f;
    private bool isApproachManeuver = false;
    private float approachManeuverTimer = 0f;

    [Header("Local Avoidance")]
    public float avoidanceRayLength = 2.5f;
    public float avoidancePushForce = 5f;
    public LayerMask obstacleMask;

    [Header("Smart Movement")]
    public float flankAngle = 45f;
    public float positionUpdateInterval = 1f;

    [Header("Stuck Detection")]
    public float stuckCheckInterval = 1.5f;
    public float stuckDistanceThreshold = 0.5f;
    private float stuckTimer = 0f;
    private Vector3 lastStuckCheckPos;

    [Header("Last Stand Settings")]
    public float lastStandHealthThreshold = 0.15f;
    public float lastStandAimSpeedMultiplier = 0.05f;
    public float lastStandInaccuracyBonus = 4f;
    [Tooltip("Multiplier for detection and shooting range when the bot is shot and rushing.")]
    public float aggressiveRangeMultiplier = 5f;

    // Maneuvering Settings
    [Header("Maneuver Settings")]
    [Tooltip("How far left/right the bot sidesteps during a zigzag rush.")]
    public float rushZigzagAmplitude = 5f;
    [Tooltip("Seconds between each zigzag sidestep during a rush.")]
    public float rushZigzagInterval = 0.5f;
    [Tooltip("Angle (degrees) the bot curves when first approaching a detected target.")]
    public float approachArcAngle = 40f;
    [Tooltip("How many seconds the arc-approach lasts before switching to a direct path.")]
    public float approachArcDuration = 2.5f;

    bool cachedHeightReachable = true;
    float pathCheckHorizontalThresholdSq = 4f;
    float pathCheckVerticalThreshold = 1.5f;

    const float heightCheckInterval = 0.5f;
    float nextHeightCheck = 0f;

    Vector3 lastPathCheckTargetPos;
    Vector3 lastPathCheckBotPos;

    // Weapon alerts every bot on each shot, also one spawned earlier in the same frame, before its
    // Start has run.
    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    private void Start()
    {
        InitializeCoverCache();
        controller = GetComponent<SimpleBotController>();
        botAttack = GetComponent<BotAttack>();
        botHealth = GetComponent<BotHealth>();
        
        waitTimer = waitTimeAtDestination;

        // Randomize flank direction
        flankDirection = Random.value > 0.5f ? 1 : -1;

        if (obstacleMask == 0)
        {
            Debug.LogWarning("Obstacle Mask is not set in AI_Behavior! Set it to Wall/Cover layers only.", this);
        }

        lastStuckCheckPos = transform.position;
    }

    void InitializeCoverCache()
    {
        // The static cache outlives the scene; once all its covers are destroyed (a new match) it
        // is filled again from the scene now loaded.
        if (hasCachedCover && cachedCoverPoints.Exists(cover => cover != null)) return;
        cachedCoverPoints.Clear();
        GameObject[] coverObjects = GameObject.FindGameObjectsWithTag(coverTag);
        for (int i = 0; i < coverObjects.Length; i++)
        {
            cachedCoverPoints.Add(coverObjects[i].transform);
        }
        hasCachedCover = true;
        Debug.Log($"[AI_Behavior] Cover cache initialized with {cachedCoverPoints.Count} cover points.");
    }

    void OnEnable()
    {
        if (!TargetRegistry.AllBots.Contains(this))
        {
            TargetRegistry.AllBots.Add(this);
        }
    }

    void OnDisable()
    {
        TargetRegistry.AllBots.Remove(this);
    }

    void Update()
    {
        CheckLastStand();

        if (isAggressiveRush)
        {
            aggressiveRushTimer -= Time.deltaTime;
            if (aggressiveRushTimer <= 0f)
            {
                isAggressiveRush = false;
            }
        }

        FindNearbyPlayer();

        controller.targetPlayer = targetPlayer;

        if (targetPlayer != null)
        {
            isInvestigating = false;
            // Stop bot body from rotating to velocity when in combat so it remains face-forward
            agent.updateRotation = false;

            float horizontalDistance = Vector3.Distance(new Vector3(transform.position.x, 0f, transform.position.z), new Vector3(targetPlayer.position.x, 0f, targetPlayer.position.z));
            currentVerticalDiff = targetPlayer.position.y - transform.position.y;
            bool hasLineOfSight = CheckLineOfSight();
            bool isHeightReachable = CheckHeightReachabilityCached();

            // LKP HUNTING & MEMORY HANDLING
            if (hasLineOfSight)
            {
                lastKnownPosition = targetPlayer.position;
                lkpFlankPosition = lastKnownPosition;
                isHuntingLKP = false;
                searchTimer = 0f;
                losLostTimer = 0f;
                wasSeeingPlayer = true;

                if (!hasAlertedOthers || Time.time >= lastAlertTime + alertCooldown)
                {
                    AlertNearbyBots();
                }
            }
            else
            {
                if (wasSeeingPlayer)
                {
                    // The flank spot is computed once, on the frame line of sight is lost, and not
                    // every frame, so the hunt point stays stable while the bot walks to it.
                    wasSeeingPlayer = false;
                    // Randomize flank direction when LKP search starts to prevent mirror activation lock
                    flankDirection = Random.value > 0.5f ? 1 : -1;
                    Vector3 toPlayer = (lastKnownPosition - transform.position).normalized;
                    toPlayer.y = 0f;
                    Vector3 sideDir = Vector3.Cross(Vector3.up, toPlayer).normalized;
                    NavMeshHit lkpHit;
                    // The flank spot is 5 units to the side of the last known position, snapped to
                    // the NavMesh within 5 units, with the raw last known position as fallback.
                    if (NavMesh.SamplePosition(lastKnownPosition + sideDir * flankDirection * 5f, out lkpHit, 5f, NavMesh.AllAreas))
                    {
                        lkpFlankPosition = lkpHit.position;
                    }
                    else
                    {
                        lkpFlankPosition = lastKnownPosition;
                    }
                    // Zero forces HandleHuntingLKP to issue a path on this same frame instead of
                    // waiting out the previous repath delay.
                    nextPositionUpdate = 0f; // Force immediate path calculation
                }

                // A path that is still pending is never treated as invalid, so the memory timer is
                // not charged while the NavMesh query is in flight.
                bool hasInvalidPath = !agent.pathPending && (!agent.hasPath || agent.pathStatus != NavMeshPathStatus.PathComplete);
                bool isStationary = !agent.pathPending && agent.velocity.sqrMagnitude < 0.1f;

                // Memory only drains while the bot is moving and either not hunting yet, close to
                // the hunt point, or on a broken path. A bot standing still or walking a good path
                // keeps its memory.
                if (!isStationary)
                {
                    if (!isHuntingLKP || agent.remainingDistance <= 1.5f || hasInvalidPath)
                    {
                        losLostTimer += Time.deltaTime;
                    }
                }

                // With the default lkpMemoryDuration of 16 seconds, the target is forgotten after
                // 16 seconds of qualifying movement without line of sight, and the bot falls back
                // to patrol next frame.
                if (losLostTimer >= lkpMemoryDuration)
                {
                    targetPlayer = null;
                    isHuntingLKP = false;
                    searchTimer = 0f;
                    losLostTimer = 0f;
                    isAggressiveRush = false;
                    isApproachManeuver = false;
                    hasUsedCover = false;
                    hasAlertedOthers = false; // Reset so next target triggers a fresh zigzag approach
                    agent.ResetPath();
                    waitTimer = waitTimeAtDestination;
                    controller.ClearFocus();
                    // Returning early skips CheckIfStuck and UpdateAiming for this frame, because
                    // targetPlayer is already null.
                    return;
                }
                else
                {
                    if (!isHuntingLKP)
                    {
                        isHuntingLKP = true;
                    }
                }
            }

            // COVER MOVEMENT DECISION (Only retreat if low health AND it's the first time seeing the player)
            bool isRetreating = false;
            // Cover is only considered once per target encounter: below 30 percent health, outside
            // last stand, and while total cover time stays under maxCoverDuration. Last stand
            // always overrides it.
            if (!isLastStand && !hasUsedCover && botHealth != null && botHealth.CurrentHealth <= (botHealth.maxHealth * 0.3f) && totalCoverTime < maxCoverDuration)
            {
                // Hysteresis: the bot starts retreating only beyond 1.5 times the standoff
                // distance, but once at cover it stays until the player comes inside the plain
                // standoff distance. With the default 8 that is 12 and 8 units.
                if (horizontalDistance > combatStandoffDistance * 1.5f || (isAtCover && horizontalDistance > combatStandoffDistance))
                {
                    isRetreating = true;
                }
            }

            if (isRetreating)
            {
                if (isAtCover)
                {
                    totalCoverTime += Time.deltaTime;
                    if (totalCoverTime >= maxCoverDuration)
                    {
                        hasUsedCover = true;
                    }
                }

                HandleCoverMovement();
                if (isAtCover)
                    controller.SetFocus(targetPlayer);
                else
                    controller.ClearFocus();
            }
            else
            {
                // Any time spent at cover that has now ended marks cover as used, so the bot does
                // not run back to cover later against the same target.
                if (totalCoverTime > 0f)
                {
                    hasUsedCover = true;
                }

                currentCover = null;
                isAtCover = false;

                if (isHuntingLKP)
                {
                    HandleHuntingLKP();
                    
                    if (agent.remainingDistance <= 1.5f)
                        controller.SetFocus(lastKnownPosition);
                    else
                        controller.ClearFocus();
                }
                else
                {
                    DetermineStance(horizontalDistance, hasLineOfSight);

                    // Height is only treated as unreachable when the NavMesh says so and the
                    // vertical gap also exceeds verticalReachThreshold. Otherwise a broken path on
                    // level ground still uses normal combat movement.
                    if (!isHeightReachable && Mathf.Abs(currentVerticalDiff) > verticalReachThreshold)
                    {
                        HandleUnreachableHeight(horizontalDistance);
                    }
                    else
                    {
                        HandleCombatMovement(horizontalDistance);
                    }

                     // Focus is set after the movement handlers so it overrides any focus they
                     // might clear.
                     controller.SetFocus(targetPlayer);
                }
            }
        }
        else
        {
            // NO TARGET - PATROL OR INVESTIGATE NOISE
            controller.ClearFocus();
            // Leaving combat restores every combat override, including agent rotation turned off
            // at combat entry, so patrol starts from a neutral state.
            agent.isStopped = false;
            agent.updateRotation = true;
            isRepositioning = false;
            controller.isCrouching = false; // Stand up properly
            cachedHeightReachable = true;
            currentCover = null;
            isAtCover = false;
            isHuntingLKP = false;
            isAggressiveRush = false;
            isApproachManeuver = false;
            totalCoverTime = 0f;

            if (isInvestigating)
            {
                agent.speed = investigateSpeed;
                Investigate();
            }
            else
            {
                agent.speed = controller.walkSpeed; // Revert to regular slow patrol speed
                Patrol();
            }
        }

        CheckIfStuck();
        UpdateAiming();
    }

    bool CheckLineOfSightTo(Transform target)
    {
        if (target == null || controller.eyePosition == null) return false;
        if (!IsPlayerVisible(target)) return false;

        // Check at player's exposed aim height first (good for cover camping)
        Vector3 highAimPos = target.position + targetAimOffset;
        Vector3 highDirection = highAimPos - controller.eyePosition.position;
        if (!Physics.Raycast(controller.eyePosition.position, highDirection.normalized, highDirection.magnitude, obstacleMask))
            return true;

        // Fallback lower-body check
        Vector3 lowAimPos = target.position + (targetAimOffset * 0.5f);
        Vector3 lowDirection = lowAimPos - controller.eyePosition.position;
        return !Physics.Raycast(controller.eyePosition.position, lowDirection.normalized, lowDirection.magnitude, obstacleMask);
    }

    private void CheckIfStuck()
    {
        // Pending, missing or stopped paths reset the stuck window, so deliberate holds such as
        // cover or searching are never counted as stuck.
        if (agent.pathPending || !agent.hasPath || agent.isStopped)
        {
            lastStuckCheckPos = transform.position;
            stuckTimer = 0f;
            return;
        }

        stuckTimer += Time.deltaTime;

        if (stuckTimer >= stuckCheckInterval)
        {
            // Did we move less than threshold?
            if (Vector3.Distance(transform.position, lastStuckCheckPos) < stuckDistanceThreshold)
            {
                // STUCK!
                agent.ResetPath();

                // Flip flank direction
                flankDirection *= -1;

                // Delay the next path calculation briefly
                nextPositionUpdate = Time.time + 0.5f;
                isRepositioning = true;

                // Try a small lateral jiggle/sidestep to get untstuck
                Vector3 sidestepDir;
                if (targetPlayer != null)
                {
                    Vector3 toPlayer = (targetPlayer.position - transform.position).normalized;
                    sidestepDir = Vector3.Cross(Vector3.up, toPlayer) * flankDirection;
                }
                else
                {
                    // Without a target the sidestep direction is random and may have a vertical
                    // part; SamplePosition snaps the result back onto the NavMesh.
                    sidestepDir = Random.insideUnitSphere;
                }

                NavMeshHit hit;
                if (NavMesh.SamplePosition(transform.position + sidestepDir * 4f, out hit, 5f, NavMesh.AllAreas))
                {
                    agent.SetDestination(hit.position);
                }

                Debug.Log($"[AI_Behavior] {gameObject.name} was stuck! Flipping flank and jiggling.", this);
            }

            lastStuckCheckPos = transform.position;
            stuckTimer = 0f;
        }
    }

    void HandleHuntingLKP()
    {
        agent.isStopped = false;

        // MOVE SPEED: Creep forward tactically (slower than regular sprint)
        agent.speed = isAggressiveRush ? controller.sprintSpeed : lkpCreepSpeed;
        controller.isCrouching = false; // Stand up tall while hunting outside cover
        controller.isBackingUp = false;

        // Refresh path routes frequently to avoid desyncs
        if (Time.time >= nextPositionUpdate || agent.remainingDistance < 0.2f)
        {
            agent.SetDestination(GetSpacedDestination(lkpFlankPosition, personalSpaceRadius));
            nextPositionUpdate = Time.time + 0.5f;
        }

        // Stop to "search" area near last known spot if path is complete
        if (!agent.pathPending && agent.remainingDistance <= 1.5f)
        {
            // The hunt has two legs: first the flank spot, then the last known position itself.
            // Only on the second leg does the bot stop and run the search timer.
            if (Vector3.SqrMagnitude(lkpFlankPosition - lastKnownPosition) > 0.01f)
            {
                // We are flanking to the last known position, not currently there yet
                lkpFlankPosition = lastKnownPosition;
                nextPositionUpdate = 0f;
            }
            else
            {
                // If we are close to the last known position itself, look around
                agent.isStopped = true;
                
                searchTimer += Time.deltaTime;
                if (searchTimer >= lkpSearchTime)
                {
                    // Search finished, go back to patrol entirely
                    targetPlayer = null;
                    isHuntingLKP = false;
                    searchTimer = 0f;
                    agent.ResetPath();
                    waitTimer = waitTimeAtDestination;
                }
            }
        }
        else
        {
            // The search timer only builds up while the bot is standing at the last known
            // position.
            searchTimer = 0f; // Reset search only while moving to target
        }
    }

    void HandleCoverMovement()
    {
        // Find cover if we don't have one
        if (currentCover == null)
        {
            currentCover = FindBestCover();
            isPeeking = false;
            coverCycleTimer = 0f;
            // Head for the new cover at once; the arrival check below would otherwise read the
            // path left over from combat movement and count the bot as already at cover.
            if (currentCover != null) agent.SetDestination(currentCover.position);
        }

        if (currentCover != null)
        {
            // Arrival counts as within 1.5 units of the cover point once the path has resolved.
            isAtCover = !agent.pathPending && agent.remainingDistance <= 1.5f;

            if (isAtCover)
            {
                // AT COVER: Cycle Peek & Hide
                agent.isStopped = true;
                agent.speed = controller.walkSpeed;

                coverCycleTimer += Time.deltaTime;
                // At cover the bot alternates hide (hideDuration, crouched) and peek
                // (peekDuration, standing); coverCycleTimer restarts at each switch.
                if (isPeeking)
                {
                    if (coverCycleTimer >= peekDuration)
                    {
                        isPeeking = false;
                        coverCycleTimer = 0f;
                    }
                }
                else
                {
                    if (coverCycleTimer >= hideDuration)
                    {
                        isPeeking = true;
                        coverCycleTimer = 0f;
                    }
                }

                controller.isCrouching = !isPeeking; // Hide = Crouch, Peek = Stand
            }
            else
            {
                // MOVING TO COVER: Dash to cover
                agent.isStopped = false;
                agent.speed = controller.sprintSpeed;
                controller.isCrouching = false;
            }

            // Destination update
            if (!isAtCover && (Time.time >= nextPositionUpdate || agent.remainingDistance < 0.2f))
            {
                agent.SetDestination(currentCover.position);
                nextPositionUpdate = Time.time + 0.5f;
            }
        }
        else
        {
            // No cover found, switch to standard combat movement
            agent.isStopped = false;
            isAtCover = false;
            // This fallback uses full 3D distance, not the horizontal distance used elsewhere, so
            // a height gap makes the target seem further away.
            float distance = Vector3.Distance(transform.position, targetPlayer.position);
            DetermineStance(distance, CheckLineOfSight());
            HandleCombatMovement(distance);
        }
    }

    Transform FindBestCover()
    {
        if (targetPlayer == null) return null;

        Transform bestCover = null;
        float bestScore = float.NegativeInfinity;

        // The loop runs backwards so destroyed cover objects can be removed from the shared static
        // cache without skipping entries.
        for (int i = cachedCoverPoints.Count - 1; i >= 0; i--)
        {
            Transform cover = cachedCoverPoints[i];
            if (cover == null)
            {
                cachedCoverPoints.RemoveAt(i);
                continue;
            }

            float distToMe = Vector3.Distance(transform.position, cover.position);
            float distToPlayer = Vector3.Distance(targetPlayer.position, cover.position);

            // Must be within search radius and further from player than minimum distance
            if (distToMe > coverSearchRadius || distToPlayer < 8f) continue;

            // Find a cover point that breaks line of sight to the player
            // But prefers cover closer to us
            float score = distToPlayer - distToMe;

            // Bonus if the cover actually blocks line of sight (raycast from cover top to player)
            Vector3 coverTopPos = cover.position + (Vector3.up * 1.0f);
            Vector3 toPlayerFromCover = (targetPlayer.position + targetAimOffset) - coverTopPos;
            // The plus or minus 100 for blocking line of sight outweighs distance and alignment
            // terms within the search radius, so any blocking cover beats any open one.
            if (Physics.Raycast(coverTopPos, toPlayerFromCover.normalized, toPlayerFromCover.magnitude, obstacleMask))
            {
                score += 100f; // Huge bonus for blocking line of sight
            }
            else
            {
                score -= 100f; // Penalize cover points with open line of sight
            }

            // Prefer cover that is "behind" the player relative to us
            Vector3 dirToCover = (cover.position - transform.position).normalized;
            Vector3 dirFromPlayer = (transform.position - targetPlayer.position).normalized;
            float alignment = Vector3.Dot(dirToCover, dirFromPlayer);
            // Alignment adds between -10 and +10, favouring cover on the bot's side, away from the
            // player.
            score += alignment * 10f;

            if (score > bestScore)
            {
                bestScore = score;
                bestCover = cover;
            }
        }

        return bestCover;
    }

    public void HearSound(Vector3 soundPosition)
    {
        // Check if sound is within hearing radius
        if (Vector3.Distance(transform.position, soundPosition) > hearingRadius) return;

        // A bot with a target ignores noises unless it is hunting; then the noise moves the hunt
        // point and restarts the search.
        if (targetPlayer == null)
        {
            isInvestigating = true;
            investigateTimer = 0f;

            NavMeshHit hit;
            // Sounds more than 5 units from the NavMesh still start an investigation, but the old
            // investigationTarget is kept.
            if (NavMesh.SamplePosition(soundPosition, out hit, 5f, NavMesh.AllAreas))
            {
                investigationTarget = hit.position;
                agent.SetDestination(investigationTarget);
            }
        }
        else if (isHuntingLKP)
        {
            // Updating LKP based on sound
            lastKnownPosition = soundPosition;
            lkpFlankPosition = soundPosition;
            searchTimer = 0f;
            controller.SetFocus(soundPosition);
        }
    }

    void Investigate()
    {
        // If reached investigation spot
        if (!agent.pathPending && agent.remainingDistance <= (agent.stoppingDistance + 1f))
        {
            investigateTimer += Time.deltaTime;
            if (investigateTimer >= investigationWaitTime)
            {
                isInvestigating = false;
                waitTimer = 0f;
            }
        }
        else
        {
            // Periodically update destination if still traveling
            if (Time.time >= nextPositionUpdate)
            {
                agent.SetDestination(investigationTarget);
                nextPositionUpdate = Time.time + 1f;
            }
        }
    }

    private void UpdateAiming()
    {
        if (targetPlayer != null)
        {
            float horizontalDistance = Vector3.Distance(new Vector3(transform.position.x, 0f, transform.position.z), new Vector3(targetPlayer.position.x, 0f, targetPlayer.position.z));
            bool hasLineOfSight = CheckLineOfSight();
            // No shots while running to cover or while hunting a last known position, even if the
            // target happens to be visible.
            bool usingCoverAndStaying = (currentCover != null && !isAtCover) || isHuntingLKP;

            float currentShootingRange = isAggressiveRush ? (shootingRange * aggressiveRangeMultiplier) : shootingRange;
            
            if (horizontalDistance <= currentShootingRange && hasLineOfSight && !usingCoverAndStaying)
            {
                bool alignedX = IsFacingTarget(8f);
                bool alignedY = IsHeightAimed();

                if (alignedX && alignedY)
                {
                    // BotAttack handles its own reloading state, but we also need to stay still while manual reloading
                    if (botAttack != null && botAttack.IsReloading())
                    {
                        steadyTimer = 0f;
                        return;
                    }

                    steadyTimer += Time.deltaTime;

                    // During last stand, steady aim fires much faster for a desperate burst
                    float requiredAim;
                    if (isLastStand)
                    {
                        // With the defaults, last stand needs 0.4 times 0.05, that is 0.02 seconds
                        // of steady aim; a rush needs 0.04 seconds; normal combat needs 0.4.
                        requiredAim = steadyAimDuration * lastStandAimSpeedMultiplier;
                    }
                    else
                    {
                        requiredAim = isAggressiveRush ? (steadyAimDuration * 0.1f) : steadyAimDuration;
                    }

                    if (steadyTimer >= requiredAim)
                    {
                        botAttack?.TryShoot(targetPlayer, targetAimOffset);
                        // In last stand, after each burst we keep a tiny timer so the bot
                        // never fully settles. It effectively "attacks as much as possible".
                        steadyTimer = requiredAim * 0.7f;
                    }
                }
                else
                {
                    steadyTimer = 0f;
                }
            }
            else
            {
                steadyTimer = 0f;
                
                // Target acquired/out of sight but outside shooting range -> trigger immediate pathfinding update
                if ((!hasLineOfSight || !IsHeightAimed()) && horizontalDistance <= shootingRange)
                {
                    isRepositioning = true;
                }
            }
        }
        else
        {
            steadyTimer = 0f;
        }
    }

    void DetermineStance(float horizontalDistance, bool hasLineOfSight)
    {
        // forceStandForTesting defaults to true, so crouching is off unless it is cleared in the
        // inspector.
        if (forceStandForTesting || isLastStand)
        {
            controller.isCrouching = false;
            return;
        }

        if (horizontalDistance <= shootingRange && hasLineOfSight && !isRepositioning && !isAggressiveRush)
        {
            controller.isCrouching = true;
        }
        else
        {
            controller.isCrouching = false;
        }
    }

    void FindNearbyPlayer()
    {
        // Throttle expensive radius detection runs to 5 times a second
        if (Time.time < nextTargetCheckTime) return;
        nextTargetCheckTime = Time.time + targetCheckInterval;

        // While rushing, the current target is locked and no closer player can steal aggro until
        // aggressiveRushTimer runs out.
        if (isAggressiveRush && targetPlayer != null) return;

        Transform bestTarget = targetPlayer;
        // A current target that has become hidden is dropped from the distance contest here, but
        // it is restored below if no visible player wins, so hunting continues on its last known
        // position.
        bool currentTargetHidden = bestTarget != null && !IsPlayerVisible(bestTarget);
        float bestDist = float.PositiveInfinity;

        // Evaluate current target distance first
        if (bestTarget != null && !currentTargetHidden)
        {
            bestDist = Vector3.Distance(transform.position, bestTarget.position);
        }
        else
        {
            bestTarget = null;
        }

        float currentDetectionRadius = isAggressiveRush ? (detectionRadius * aggressiveRangeMultiplier) : detectionRadius;

        // Search for other visible players from TargetRegistry
        foreach (Transform player in TargetRegistry.Players)
        {
            if (player == null) continue;
            if (!IsPlayerVisible(player)) continue;

            float dist = Vector3.Distance(transform.position, player.position);

            // Players are only taken when strictly closer than the current visible target, so a
            // tie keeps the existing target and avoids flip-flopping.
            if (dist <= currentDetectionRadius && dist < bestDist)
            {
                // Found a closer player, check LoS quickly
                if (CheckLineOfSightTo(player))
                {
                    bestDist = dist;
                    bestTarget = player;
                }
            }
        }

        // Keep current target memory if no new target found (so they are still hunted if lost LoS)
        if (bestTarget == null && currentTargetHidden)
        {
            bestTarget = targetPlayer;
        }

        // NEW TARGET ACQUIRED (Patrol→Combat transition)
        if (targetPlayer == null && bestTarget != null)
        {
            isApproachManeuver = true;
            approachManeuverTimer = 0f;
            flankDirection = Random.value > 0.5f ? 1 : -1;
        }

        targetPlayer = bestTarget;
    }

    bool CheckLineOfSight()
    {
        if (targetPlayer == null || controller.eyePosition == null) return false;
        if (!IsPlayerVisible(targetPlayer)) return false;

        // 1. Check at Player's exposed aim height (Head/Chest level) - CRITICAL for enemies camping behind cover
        Vector3 highAimPos = targetPlayer.position + targetAimOffset;
        Vector3 highDirection = highAimPos - controller.eyePosition.position;

        if (!Physics.Raycast(controller.eyePosition.position, highDirection.normalized, highDirection.magnitude, obstacleMask))
        {
            return true; // They have clear shot at head level!
        }

        // 2. Fallback to lower-body body level check in case cover height is low or they step out
        Vector3 lowAimPos = targetPlayer.position + (targetAimOffset * 0.5f);
        Vector3 lowDirection = lowAimPos - controller.eyePosition.position;

        if (!Physics.Raycast(controller.eyePosition.position, lowDirection.normalized, lowDirection.magnitude, obstacleMask))
        {
            return true; // Lower body visible
        }

        return false;
    }

    bool CheckHeightReachabilityCached()
    {
        if (targetPlayer == null) return true;

        float dX = targetPlayer.position.x - lastPathCheckTargetPos.x;
        float dZ = targetPlayer.position.z - lastPathCheckTargetPos.z;
        float playerMovedHorizSq = dX * dX + dZ * dZ;
        float playerMovedVertDiff = Mathf.Abs(targetPlayer.position.y - lastPathCheckTargetPos.y);

        float botDX = transform.position.x - lastPathCheckBotPos.x;
        float botDZ = transform.position.z - lastPathCheckBotPos.z;
        float botMovedHorizSq = botDX * botDX + botDZ * botDZ;
        float botMovedVertDiff = Mathf.Abs(transform.position.y - lastPathCheckBotPos.y);

        if (playerMovedHorizSq > pathCheckHorizontalThresholdSq || playerMovedVertDiff > pathCheckVerticalThreshold ||
            botMovedHorizSq > pathCheckHorizontalThresholdSq || botMovedVertDiff > pathCheckVerticalThreshold)
        {
            // A failed query and a partial path both count as unreachable.
            NavMeshPath activePath = new NavMeshPath();
            if (NavMesh.CalculatePath(transform.position, targetPlayer.position, NavMesh.AllAreas, activePath))
            {
                cachedHeightReachable = (activePath.status == NavMeshPathStatus.PathComplete);
            }
            else
            {
                cachedHeightReachable = false;
            }

            lastPathCheckTargetPos = targetPlayer.position;
            lastPathCheckBotPos = transform.position;
        }

        return cachedHeightReachable;
    }

    bool IsHeightAimed()
    {
        if (targetPlayer == null || controller.eyePosition == null) return false;

        Vector3 targetPos = targetPlayer.position + targetAimOffset;
        Vector3 eyePos = controller.eyePosition.position;

        Vector3 targetDir = (targetPos - eyePos).normalized;

        // Calculate vertical pitch angle relative to horizontal plane (in degrees)
        float pitchAngle = Mathf.Asin(targetDir.y) * Mathf.Rad2Deg;

        // Allowed vertical pitch bounds (e.g., -35 to +35 degrees)
        float limitAngle = Mathf.Clamp(maxVerticalShootAngle, 0f, 89f);

        return Mathf.Abs(pitchAngle) <= limitAngle;
    }

    bool IsFacingTarget(float maxAngle)
    {
        if (targetPlayer == null) return false;

        Vector3 toTarget = (targetPlayer.position - transform.position);
        toTarget.y = 0f;
        toTarget.Normalize();

        Vector3 botForward = transform.forward;
        if (botAttack != null && botAttack.muzzlePoint != null)
        {
            botForward = botAttack.muzzlePoint.forward;
            botForward.y = 0f;
            botForward.Normalize();
        }

        return Vector3.Angle(botForward, toTarget) <= maxAngle;
    }

    void HandleUnreachableHeight(float horizontalDistance)
    {
        agent.isStopped = false;
        agent.speed = controller.walkSpeed;

        // Calculate ideal standoff distance to hit target at max elevation pitch
        float limitAngle = Mathf.Clamp(maxVerticalShootAngle, 0.1f, 89f);
        // Horizontal distance needed to aim at the target within the pitch limit. Example: 5 units
        // of height at 35 degrees needs about 7.1 units; the goal distance is then the larger of
        // combatStandoffDistance and 9.1.
        float minSafeShootDist = Mathf.Abs(currentVerticalDiff) / Mathf.Tan(limitAngle * Mathf.Deg2Rad);
        float targetTotalDistance = Mathf.Max(combatStandoffDistance, minSafeShootDist + 2f);

        bool hasLineOfSight = CheckLineOfSight();

        // If we are physically overhanging them (too close for pitch aim) or too close overall
        if (horizontalDistance < minSafeShootDist || (!hasLineOfSight && horizontalDistance < targetTotalDistance))
        {
            // Step physically backwards to open a valid firing pitch angle
            controller.isBackingUp = true;
            Vector3 awayDir = (transform.position - targetPlayer.position).normalized;
            // Direction is normalized before y is zeroed, so a steep height gap shortens the
            // backward step.
            awayDir.y = 0f;
            NavMeshHit hit;
            if (NavMesh.SamplePosition(transform.position + (awayDir * 3.0f), out hit, 2.0f, NavMesh.AllAreas))
            {
                agent.SetDestination(hit.position);
            }
            else
            {
                // Corner boxed in, stop and wait
                agent.isStopped = true;
                controller.isBackingUp = false;
            }
        }
        else
        {
            controller.isBackingUp = false;
            if (!hasLineOfSight)
            {
                // Try to acquire line of sight by moving toward player horizontally
                agent.SetDestination(targetPlayer.position);
            }
            else
            {
                // We are within safe range, valid pitch, and visible. Stay still and shoot!
                agent.isStopped = true;
            }
        }
    }

    void PerformRaycastAvoidance()
    {
        // Nothing calls this method.
        if (agent.isStopped || !agent.hasPath) return;

        Vector3 moveDir = agent.desiredVelocity.normalized;
        if (moveDir.sqrMagnitude < 0.01f) return;

        // Right vector
        Vector3 rightDir = Vector3.Cross(Vector3.up, moveDir).normalized;

        // Ray from waist level
        Vector3 rayStart = transform.position + Vector3.up * 1.0f;

        Vector3 forwardLeft = (moveDir - (rightDir * 0.5f)).normalized;
        Vector3 forwardRight = (moveDir + (rightDir * 0.5f)).normalized;

        // Check forward, slightly left, and slightly right
        bool blockedForward = Physics.Raycast(rayStart, moveDir, out RaycastHit hitF, avoidanceRayLength, obstacleMask);
        bool blockedLeft = Physics.Raycast(rayStart, forwardLeft, out RaycastHit hitL, avoidanceRayLength, obstacleMask);
        bool blockedRight = Physics.Raycast(rayStart, forwardRight, out RaycastHit hitR, avoidanceRayLength, obstacleMask);

        Vector3 avoidanceForce = Vector3.zero;

        if (blockedForward)
        {
            if (!blockedLeft)
            {
                avoidanceForce = -rightDir;
            }
            else if (!blockedRight)
            {
                avoidanceForce = rightDir;
            }
            else
            {
                // Corner, steer perpendicular
                avoidanceForce = (blockedLeft ? rightDir : -rightDir);
            }
        }
        else if (blockedLeft)
        {
            avoidanceForce = rightDir;
        }
        else if (blockedRight)
        {
            avoidanceForce = -rightDir;
        }

        if (avoidanceForce != Vector3.zero)
        {
            // Inject local avoidance force into velocity without modifying base path destinations
            Vector3 correctedVelocity = agent.desiredVelocity + (avoidanceForce * avoidancePushForce);
            // The corrected velocity is clamped to agent.speed, so avoidance can steer the bot but
            // never speed it up.
            agent.velocity = Vector3.ClampMagnitude(correctedVelocity, agent.speed);
            Debug.DrawRay(rayStart, avoidanceForce * 2f, Color.yellow);
        }
    }

    void HandleCombatMovement(float horizontalDistance)
    {
        isRepositioning = false;
        float dist = Vector3.Distance(transform.position, targetPlayer.position);
        float currentShootingRange = isAggressiveRush ? (shootingRange * aggressiveRangeMultiplier) : shootingRange;
        bool hasLineOfSight = CheckLineOfSight();

        // Hold fire if on high/low ground and visible (can see target)
        if (Mathf.Abs(currentVerticalDiff) > verticalReachThreshold && hasLineOfSight && dist <= currentShootingRange)
        {
            agent.isStopped = true;
            controller.isBackingUp = false;
            return;
        }

        // IF NO LINE OF SIGHT: Proceed to target position using normal walk speed
        if (!hasLineOfSight && !isLastStand)
        {
            agent.isStopped = false;
            agent.speed = isAggressiveRush ? controller.sprintSpeed : controller.walkSpeed;
            controller.isBackingUp = false;

            // Discrete update
            if (Time.time >= nextPositionUpdate || (!agent.hasPath || agent.remainingDistance < 1.0f))
            {
                agent.SetDestination(targetPlayer.position);
                nextPositionUpdate = Time.time + 0.3f;
            }
            return;
        }

        // If player sees us, and we are in last stand, rush straight to the player contact orbiting/attacking!
        if (isLastStand)
        {
            agent.isStopped = false;
            controller.isCrouching = false; // Rush up standing, not crouching

            if (Time.time >= nextPositionUpdate || agent.remainingDistance < 1.0f)
            {
                // In last stand the bot backs off inside 0.6 times the standoff distance, sprints
                // in beyond 1.5 times, and circles in between. With the default 8 that is under
                // 4.8, over 12, and 4.8 to 12.
                if (dist < combatStandoffDistance * 0.6f)
                {
                    // Too close! Backup until optimal firing range
                    agent.speed = controller.walkSpeed * 1.5f;
                    controller.isBackingUp = true;
                    Vector3 awayDir = (transform.position - targetPlayer.position).normalized;
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(transform.position + (awayDir * 5f), out hit, 5f, NavMesh.AllAreas))
                    {
                        agent.SetDestination(hit.position);
                    }
                }
                else if (dist > combatStandoffDistance * 1.5f)
                {
                    // Too far! Rush at them
                    agent.speed = controller.sprintSpeed;
                    controller.isBackingUp = false;
                    agent.SetDestination(GetSpacedDestination(targetPlayer.position, personalSpaceRadius));
                }
                else
                {
                    // Perfect distance: Strafe/Orbit wildly, shooting wildly! (Last Stand chaos style)
                    agent.speed = controller.walkSpeed * 1.5f;
                    controller.isBackingUp = false;

                    // Fast spastic strafing direction switch
                    if (Random.value > 0.9f) flankDirection *= -1;
                    Vector3 fromPlayer = (transform.position - targetPlayer.position).normalized;
                    fromPlayer.y = 0f;
                    Vector3 offsetDir = Quaternion.Euler(0f, 60f * flankDirection, 0f) * fromPlayer;

                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(targetPlayer.position + (offsetDir * combatStandoffDistance), out hit, 4f, NavMesh.AllAreas))
                    {
                        agent.SetDestination(hit.position);
                    }
                    else
                    {
                        flankDirection *= -1; // Corner flip
                    }
                }
                nextPositionUpdate = Time.time + 0.4f;
            }
            return;
        }

        // If aggressive rushing, orbit wildly or chase vertical to player
        if (isAggressiveRush && dist > combatStandoffDistance * 0.5f)
        {
            // === RUSH MODE: SPRINTING ZIGZAG ===
            // Instead of a straight beeline, sidestep left/right every rushZigzagInterval seconds.
            agent.isStopped = false;
            agent.speed = controller.sprintSpeed;
            controller.isBackingUp = false;

            zigzagStepTimer -= Time.deltaTime;

            // A zigzag step firing also forces a repath, so the sidestep direction changes on
            // schedule even while the current path is still long.
            if (Time.time >= nextPositionUpdate || !agent.hasPath || agent.remainingDistance < 1.5f || zigzagStepTimer <= 0f)
            {
                if (zigzagStepTimer <= 0f)
                {
                    // Flip sidestep direction
                    flankDirection *= -1;
                    zigzagStepTimer = rushZigzagInterval;
                }

                Vector3 toPlayer = (targetPlayer.position - transform.position).normalized;
                toPlayer.y = 0f;
                Vector3 perp = Vector3.Cross(Vector3.up, toPlayer).normalized;

                // Advance toward player while also sidestepping
                Vector3 zigzagDest = transform.position + (toPlayer * 12f) + (perp * rushZigzagAmplitude * flankDirection);
                NavMeshHit zigzagHit;
                if (NavMesh.SamplePosition(zigzagDest, out zigzagHit, rushZigzagAmplitude + 2f, NavMesh.AllAreas))
                {
                    agent.SetDestination(zigzagHit.position);
                }
                else
                {
                    agent.SetDestination(targetPlayer.position);
                }
                nextPositionUpdate = Time.time + rushZigzagInterval;
            }
            return;
        }

        // Maintain optimal firing distance
        if (dist > currentShootingRange)
        {
            agent.isStopped = false;
            agent.speed = controller.walkSpeed;
            controller.isBackingUp = false;

            if (isApproachManeuver)
            {
                approachManeuverTimer += Time.deltaTime;
            }

            if (Time.time >= nextPositionUpdate || !agent.hasPath || agent.remainingDistance < 1.5f)
            {
                Vector3 approachDest;

                if (isApproachManeuver)
                {
                    // The arc ends after approachArcDuration seconds or once within 1.2 times
                    // shootingRange, 24 units with the default 20.
                    if (approachManeuverTimer >= approachArcDuration || dist <= shootingRange * 1.2f)
                    {
                        // Arc complete or close enough — switch to direct approach
                        isApproachManeuver = false;
                        approachDest = targetPlayer.position;
                    }
                    else
                    {
                        // === ARC APPROACH: curve around at a wide angle without dropping straight aggro ===
                        Vector3 toPlayer = (targetPlayer.position - transform.position).normalized;
                        toPlayer.y = 0f;

                        // Rotate the "approach vector" out by approachArcAngle degrees so the
                        // bot sweeps a wide arc toward the player instead of a straight line.
                        Vector3 arcDir = Quaternion.Euler(0f, approachArcAngle * flankDirection, 0f) * toPlayer;
                        Vector3 arcDest = transform.position + arcDir * 15f;

                        NavMeshHit arcHit;
                        // Sample radius grows with the arc angle: the default 40 degrees gives 6
                        // units.
                        if (NavMesh.SamplePosition(arcDest, out arcHit, approachArcAngle * 0.1f + 2f, NavMesh.AllAreas))
                        {
                            approachDest = arcHit.position;
                        }
                        else
                        {
                            // Arc position not on NavMesh — abort arc, go direct
                            isApproachManeuver = false;
                            approachDest = targetPlayer.position;
                        }
                    }
                }
                else
                {
                    // Normal approach: walk directly to the player
                    approachDest = targetPlayer.position;
                }

                // Only update destination if it has meaningfully changed (prevent over-updating every frame)
                if (Vector3.Distance(agent.destination, approachDest) > 2f || !agent.hasPath)
                {
                    agent.SetDestination(approachDest);
                }

                nextPositionUpdate = Time.time + 1f;
            }
        }
        // If very close (halfway or inside standoff zone), fall back cautiously or anchor!
        else if (dist <= combatStandoffDistance * 1.3f)
        {
            agent.isStopped = false;
            agent.speed = controller.walkSpeed * 1.5f;
            controller.isBackingUp = false;

            if (Time.time >= nextPositionUpdate || agent.remainingDistance < 1.0f)
            {
                // Anchor / Spacing: sidestep at a flank angle to prevent standing directly next to each other!
                if (Random.value > 0.65f) flankDirection *= -1;
                
                Vector3 fromPlayer = (transform.position - targetPlayer.position).normalized;
                fromPlayer.y = 0f;
                float targetFlankAngle = (dist < combatStandoffDistance * 0.7f) ? 30f : 70f;
                Vector3 offsetDir = Quaternion.Euler(0f, targetFlankAngle * flankDirection, 0f) * fromPlayer;

                NavMeshHit hit;
                if (NavMesh.SamplePosition(transform.position + (offsetDir * 4f), out hit, 3f, NavMesh.AllAreas))
                {
                    agent.SetDestination(hit.position);
                }
                else
                {
                    flankDirection *= -1;
                    offsetDir = Quaternion.Euler(0f, targetFlankAngle * flankDirection, 0f) * fromPlayer;
                    NavMeshHit oppositeHit;
                    if (NavMesh.SamplePosition(transform.position + (offsetDir * 4f), out oppositeHit, 3f, NavMesh.AllAreas))
                    {
                        agent.SetDestination(oppositeHit.position);
                    }
                    else
                    {
                        // If both flank sides are off the NavMesh, the bot steps 3 units straight
                        // back from the player without sampling.
                        agent.SetDestination(transform.position + (fromPlayer * 3f));
                    }
                }
                nextPositionUpdate = Time.time + Random.Range(0.4f, 0.8f);
            }
        }
        else
        {
            agent.isStopped = false;
            agent.speed = controller.isCrouching ? controller.crouchSpeed : controller.walkSpeed;
            controller.isBackingUp = false;

            // Add randomized combat strafing: change flank direction randomly over combat
            if (Time.time >= nextStrafeChangeTime)
            {
                // A new strafe side is picked at random every strafeChangeIntervalMin to
                // strafeChangeIntervalMax seconds.
                flankDirection = Random.value > 0.5f ? 1 : -1;
                nextStrafeChangeTime = Time.time + Random.Range(strafeChangeIntervalMin, strafeChangeIntervalMax);
                // Trigger instant movement destination update on strafe direction flip
                nextPositionUpdate = 0f;
            }

            // Strafing: Move left/right while executing combat movements
            if (Time.time >= nextPositionUpdate || !agent.hasPath || agent.remainingDistance < 0.2f)
            {
                Vector3 toPlayer = (targetPlayer.position - transform.position).normalized;
                toPlayer.y = 0f;

                // Strafe direction
                Vector3 perp = Vector3.Cross(Vector3.up, toPlayer).normalized;
                Vector3 strafeDir = perp * flankDirection;

                Vector3 destination = transform.position + (strafeDir * strafeDistance);

                // Check if destination is on NavMesh
                NavMeshHit hit;
                if (NavMesh.SamplePosition(destination, out hit, strafeDistance, NavMesh.AllAreas))
                {
                    agent.SetDestination(hit.position);
                }
                else
                {
                    // Hit obstacle, try the opposite flank direction
                    flankDirection *= -1;

                    // Reset timer so they don't immediately change again
                    nextStrafeChangeTime = Time.time + Random.Range(strafeChangeIntervalMin, strafeChangeIntervalMax);
                }

                nextPositionUpdate = Time.time + 0.3f;
            }
        }
    }

    void Patrol()
    {
        if (!agent.pathPending)
        {
            if (!agent.hasPath || agent.remainingDistance <= agent.stoppingDistance + 1f)
            {
                waitTimer += Time.deltaTime;
                if (waitTimer >= waitTimeAtDestination)
                {
                    // The random offset is inside a sphere, so it can have a vertical part;
                    // SamplePosition snaps it back to the NavMesh.
                    Vector3 randomDir = Random.insideUnitSphere * patrolRadius;
                    randomDir += transform.position;
                    NavMeshHit hit;
                    // Area mask 1 limits patrol points to the first NavMesh area, unlike the
                    // AllAreas mask used elsewhere.
                    if (NavMesh.SamplePosition(randomDir, out hit, patrolRadius, 1))
                    {
                        agent.SetDestination(hit.position);
                        waitTimer = 0f;
                    }
                }
            }
        }
    }

    private void CheckLastStand()
    {
        // Last stand is permanent for the life of this component; the accuracy penalty below is
        // added only once.
        if (lastStandTriggered) return; // Only triggers once

        if (botHealth == null) return;
        
        if (botHealth.CurrentHealth <= botHealth.maxHealth * lastStandHealthThreshold)
        {
            // ENTER LAST STAND
            isLastStand = true;
            lastStandTriggered = true;

            // Drop all cover / tactical state immediately
            currentCover = null;
            isAtCover = false;
            isPeeking = false;
            controller.isCrouching = false; // Stand desperate and tall

            // Reduce accuracy (spray and pray)
            if (botAttack != null)
            {
                // The inaccuracy penalty is added to the BotAttack field and never removed here.
                botAttack.shootInaccuracy += lastStandInaccuracyBonus;
            }

            // Hunting off (desperate run straight to player)
            isHuntingLKP = false;
            isAggressiveRush = false;

            Debug.Log($"[AI_Behavior] {gameObject.name} entered LAST STAND!", this);
        }
    }

    public void GotShotAlert(Transform shooter)
    {
        if (shooter == null) return;

        // A hidden shooter is hunted at its current position without starting a rush; this
        // replaces whatever target the bot had.
        if (!IsPlayerVisible(shooter))
        {
            // Player is hiding! Override CheckLineOfSight target lock so bot ignores current target and hunts the shooter
            targetPlayer = shooter;
            lastKnownPosition = shooter.position;
            lkpFlankPosition = shooter.position;
            isHuntingLKP = true;
            searchTimer = 0f;
            losLostTimer = 0f;
            isInvestigating = false;
            isAggressiveRush = false;
            controller.SetFocus(shooter.position);
            return;
        }

        // Calculate dynamic rush duration based on distance and sprint speed
        // reaction delay of 2s + (distance / sprintSpeed) to estimate travel time, clamped between 4s and 15s
        float travelTime = Vector3.Distance(transform.position, shooter.position) / controller.sprintSpeed;
        float dynamicDuration = Mathf.Clamp(travelTime + 2.0f, 4.0f, 15.0f);

        // If we are fighting someone else, and the existing target is visible to us,
        // stay on our current target and rush the shooter as an ally (do not switch aggro)
        if (targetPlayer != null && !isHuntingLKP && CheckLineOfSight())
        {
            isAggressiveRush = true;
            aggressiveRushTimer = dynamicDuration;
            zigzagStepTimer = 0f;
            return;
        }

        // Otherwise, switch target to the shooter
        targetPlayer = shooter;
        lastKnownPosition = shooter.position;
        lkpFlankPosition = shooter.position;
        isHuntingLKP = true;
        searchTimer = 0f;
        losLostTimer = 0f;
        isInvestigating = false;

        // Shift to active aggressive rush duration based on distance
        isAggressiveRush = true;
        aggressiveRushTimer = dynamicDuration;
        zigzagStepTimer = 0f;
        controller.SetFocus(shooter);
    }

    void AlertNearbyBots()
    {
        // The cooldown starts even if no ally is in range, so a bot alerts at most once per
        // alertCooldown while it keeps seeing the player.
        lastAlertTime = Time.time;
        hasAlertedOthers = true;

        // Alert nearby bots within alertRadius
        foreach (AI_Behavior bot in TargetRegistry.AllBots)
        {
            if (bot == null || bot == this || !bot.enabled) continue;
            
            if (Vector3.Distance(transform.position, bot.transform.position) <= alertRadius)
            {
                bot.ReceiveSharedAlert(targetPlayer);
            }
        }
    }

    public void ReceiveSharedAlert(Transform threat)
    {
        if (threat == null || !enabled) return;

        // A hidden threat is passed on as a noise, which a bot with a target only acts on while
        // hunting.
        if (!IsPlayerVisible(threat))
        {
            HearSound(threat.position);
            return;
        }

        // If we already have a target and can see it, only team up if the threat is significantly closer, else stay focused
        if (targetPlayer != null && CheckLineOfSight())
        {
            float distToCurrent = Vector3.Distance(transform.position, targetPlayer.position);
            float distToNew = Vector3.Distance(transform.position, threat.position);
            // The new threat only wins when it is under 70 percent of the distance to the current
            // visible target. Example: current at 20 units, new at 13 switches, new at 15 does
            // not.
            if (distToNew > distToCurrent * 0.7f)
            {
                return; // Keep focusing on our current, closer target
            }
        }

        targetPlayer = threat;
        lastKnownPosition = threat.position;
        lkpFlankPosition = threat.position;
        isHuntingLKP = true;
        searchTimer = 0f;
        losLostTimer = 0f;
        isInvestigating = false;
        controller.SetFocus(threat);
    }

    private Vector3 GetSpacedDestination(Vector3 targetPosition, float spacingRadius)
    {
        Vector3 toTarget = targetPosition - transform.position;

        // Raycast from waist level towards target to check if line of sight is blocked at waist level
        if (Physics.Raycast(transform.position + Vector3.up * 1.0f, toTarget.normalized, toTarget.magnitude, obstacleMask))
        {
            // Path to the destination is blocked at waist level, don't penalize spacing
            return targetPosition; 
        }

        // Calculate offset position back from the target's direction
        Vector3 dirFromPlayer = -toTarget.normalized;
        dirFromPlayer.y = 0f;
        // The stand-off is a random 80 to 120 percent of spacingRadius, so several bots heading to
        // the same point spread out.
        float offsetDist = Random.Range(spacingRadius * 0.8f, spacingRadius * 1.2f);

        NavMeshHit hit;
        if (NavMesh.SamplePosition(targetPosition + (dirFromPlayer * offsetDist), out hit, 3f, NavMesh.AllAreas))
        {
            return hit.position;
        }

        return targetPosition;
    }

    /// <summary>
    /// A player with the hide ability active counts as invisible beyond hiddenDetectionRadius;
    /// otherwise every non-null target counts as visible. Both line-of-sight checks and target
    /// selection go through this gate.
    /// </summary>
    bool IsPlayerVisible(Transform target)
    {
        if (target == null) return false;

        // A player using the hide ability is only detected within hiddenDetectionRadius
        if (target.TryGetComponent(out Abilities abilities) && abilities.IsHideAbilityActive && Vector3.Distance(transform.position, target.position) > hiddenDetectionRadius)
        {
            return false;
        }

        return true;
    }
}
