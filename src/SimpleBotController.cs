/*
 * Drives a NavMesh bot's facing, locomotion animation, crouch layer and aim rigs each frame, while
 * the agent handles pathing. Other code steers it through SetFocus, ClearFocus, isCrouching and
 * targetPlayer. With a focus set, the body turns toward it faster and corrects for the muzzle's
 * angle; without one, it faces its direction of movement. Agent velocity feeds the animator's V, H
 * and Turn values, and the height of targetPlayer blends either an up or a down aim rig.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class SimpleBotController : MonoBehaviour
{
    [Header("Movement Speeds")]
    public float walkSpeed = 3f;
    public float sprintSpeed = 6.5f;
    public float crouchSpeed = 1.5f;

    [Header("Rotation Settings")]
    public float rotationSpeed = 10f;
    public float combatRotationSpeed = 15f;
    
    [Header("Animation Settings")]
    public int crouchLayerIndex = 1;
    public float crouchBlendSpeed = 8f;
    public float turnThresholdAngle = 15f;
    
    [Header("Rigging Settings")]
    public Rig verticalAimRig;
    public Rig lookDownRig;
    public float rigBlendSpeed = 5f;
    public float verticalRigThreshold = 1.5f; 
    
    /// <summary>
    /// Yaw from the previous frame, used to turn the change in rotation into the Turn parameter.
    /// </summary>
    private float lastRotationY;
    
    [Header("References")]
    public Transform eyePosition;
    
    [HideInInspector] public bool isCrouching = false;
    [HideInInspector] public bool isBackingUp = false;
    [HideInInspector] public Transform targetPlayer;

    private NavMeshAgent agent;
    private Animator animator;
    private BotAttack botAttack; 

    private enum FocusMode { None, Transform, Position }
    /// <summary>
    /// Only the latest SetFocus call counts; switching modes leaves the other stored target in
    /// place but unused.
    /// </summary>
    private FocusMode currentFocusMode = FocusMode.None;
    private Transform focusTransform;
    private Vector3 focusPosition;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        botAttack = GetComponent<BotAttack>();

        if (eyePosition == null)
            eyePosition = this.transform;
        
        // The agent only moves the bot; rotation is left to ApplyRotation.
        agent.updateRotation = false;
    }

    void Update()
    {
        ApplyRotation();
        UpdateAnimations();
        UpdateCrouchAnimation();
        UpdateRigging();
    }

    public void SetFocus(Transform target)
    {
        focusTransform = target;
        currentFocusMode = FocusMode.Transform;
    }

    public void SetFocus(Vector3 position)
    {
        focusPosition = position;
        currentFocusMode = FocusMode.Position;
    }

    public void ClearFocus()
    {
        currentFocusMode = FocusMode.None;
    }

    public void SnapToFocus()
    {
        Vector3 directionToFocus = GetCurrentFocusDirection();
        // Near-zero directions are skipped because LookRotation needs a nonzero vector.
        if (directionToFocus.sqrMagnitude > 0.001f)
        {
            transform.rotation = Quaternion.LookRotation(directionToFocus.normalized);
        }
    }

    private void ApplyRotation()
    {
        Vector3 directionToFocus = GetCurrentFocusDirection();
        float activeRotationSpeed = currentFocusMode != FocusMode.None ? combatRotationSpeed : rotationSpeed;

        if (directionToFocus.sqrMagnitude > 0.001f)
        {
            Quaternion targetRotation = Quaternion.LookRotation(directionToFocus.normalized);

            // Aim offset: rotate body so the gun hovers over the focus point
            if (currentFocusMode != FocusMode.None && botAttack != null && !botAttack.IsReloading() && botAttack.muzzlePoint != null)
            {
                Vector3 muzzleFlatDir = botAttack.muzzlePoint.forward;
                muzzleFlatDir.y = 0f;
                muzzleFlatDir.Normalize();

                if (muzzleFlatDir.sqrMagnitude > 0.001f)
                {
                    // Angle from the body's forward to the flattened muzzle direction: a muzzle
                    // pointing 10° right of the body gives 10, and the target is turned 10° left
                    // so the muzzle, not the chest, lines up with the focus.
                    float muzzleOffsetAngle = Vector3.SignedAngle(transform.forward, muzzleFlatDir, Vector3.up);
                    
                    // Offset backwards by the gun's angle so it aligns over the focus
                    targetRotation = Quaternion.Euler(0, -muzzleOffsetAngle, 0) * targetRotation;
                }
            }

            // Slerping by deltaTime times speed eases toward the target; at 60 fps with the combat
            // speed of 15, a quarter of the remaining angle is covered each frame.
            transform.rotation = Quaternion.Slerp(
                transform.rotation, 
                targetRotation, 
                Time.deltaTime * activeRotationSpeed
            );
        }
    }

    private Vector3 GetCurrentFocusDirection()
    {
        Vector3 dir = Vector3.zero;

        if (currentFocusMode == FocusMode.Transform && focusTransform != null)
        {
            dir = (focusTransform.position - transform.position);
        }
        else if (currentFocusMode == FocusMode.Position)
        {
            dir = (focusPosition - transform.position);
        }
        else 
        {
            // Without a focus the bot faces its velocity, but only above a small speed; otherwise
            // the zero vector leaves the rotation unchanged.
            if (agent.velocity.sqrMagnitude > 0.1f)
            {
                dir = agent.velocity;
            }
        }
        
        // Flattened so the bot only yaws and never tilts toward targets above or below it.
        dir.y = 0f; 
        return dir;
    }
    
    private void UpdateRigging()
    {
        float targetVerticalAim = 0f;
        float targetLookDown = 0f;
        
        // While reloading, both rig targets stay at 0, so the weights blend back to the neutral
        // pose.
        bool shouldDisableRigging = botAttack != null && botAttack.IsReloading();
        
        if (!shouldDisableRigging && targetPlayer != null)
        {
            float heightDifference = targetPlayer.position.y - transform.position.y;
            
            // With the default threshold of 1.5, a target 2 units higher raises the aim rig, one 2
            // units lower raises the look-down rig, and anything in between leaves both at 0.
            if (heightDifference > verticalRigThreshold)
            {
                targetVerticalAim = 1f;
            }
            else if (heightDifference < -verticalRigThreshold)
            {
                targetLookDown = 1f;
            }
        }
        
        if (verticalAimRig != null)
        {
            verticalAimRig.weight = Mathf.Lerp(verticalAimRig.weight, targetVerticalAim, Time.deltaTime * rigBlendSpeed);
        }
        
        if (lookDownRig != null)
        {
            lookDownRig.weight = Mathf.Lerp(lookDownRig.weight, targetLookDown, Time.deltaTime * rigBlendSpeed);
        }
    }

    private void UpdateAnimations()
    {
        Vector3 localVelocity = transform.InverseTransformDirection(agent.velocity);

        // Dividing by the agent speed scales the blend values to about ±1 at full speed; walkSpeed
        // is used instead when the agent speed is near zero, to avoid dividing by it.
        float maxSpeed = agent.speed > 0.1f ? agent.speed : walkSpeed;
        
        float forwardVelocity = localVelocity.z / maxSpeed;
        float strafeVelocity = localVelocity.x / maxSpeed;

        float currentYRotation = transform.eulerAngles.y;
        
        float rotationDelta = Mathf.DeltaAngle(lastRotationY, currentYRotation);
        // Degrees turned per second, scaled so that 180°/s maps to 1 and then clamped: turning 3°
        // in a 1/60 s frame is 180°/s and gives 1.
        float turnValue = Mathf.Clamp(rotationDelta / Time.deltaTime / 180f, -1f, 1f);
        
        lastRotationY = currentYRotation;

        animator.SetFloat("V", forwardVelocity, 0.1f, Time.deltaTime);
        animator.SetFloat("H", strafeVelocity, 0.1f, Time.deltaTime);
        animator.SetFloat("Turn", turnValue, 0.1f, Time.deltaTime);
        animator.SetBool("Crouch", isCrouching);
    }
    
    private void UpdateCrouchAnimation()
    {
        if (animator == null) return;

        float currentWeight = animator.GetLayerWeight(crouchLayerIndex);
        float targetWeight = isCrouching ? 1f : 0f;
        float newWeight = Mathf.Lerp(currentWeight, targetWeight, Time.deltaTime * crouchBlendSpeed);
        
        animator.SetLayerWeight(crouchLayerIndex, newWeight);
    }
}
