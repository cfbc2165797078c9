using UnityEngine;

public class HandleMovement : ControlleMovement
{
    // Animation Hashing Optimization
    private static readonly int AnimID_Jump = Animator.StringToHash("Jump");
    private static readonly int AnimID_Turn = Animator.StringToHash("Turn");
    private static readonly int AnimID_Turning = Animator.StringToHash("Turning");
    private static readonly int AnimID_V = Animator.StringToHash("V");
    private static readonly int AnimID_H = Animator.StringToHash("H");
    private static readonly int AnimID_IsSprinting = Animator.StringToHash("IsSprinting");

    [Header("Settings")] [SerializeField] private float transitionSpeed = 5f;

    // Internal Variables
    private float currentHorizontal;
    private float currentVertical;
    private float inputSmoothingSpeed = 5f;

    // Gravity Variables
    private float gravity = -9.81f;
    private float groundedGravity = -2f;
    private float verticalVelocity;
    private bool jumpTriggered;

    // Helpers
    public float curentSpeed { get; private set; }
    /// <summary>
    /// Read every frame from the static bindings, so a rebind takes effect at once.
    /// </summary>
    private bool isSprinting => Input.GetKey(MenuSetting.sprintKey);
    private bool isMoving => Input.GetKey(MenuSetting.forwardKey) ||
                             Input.GetKey(MenuSetting.backwardKey) ||
                             Input.GetKey(MenuSetting.leftKey) ||
                             Input.GetKey(MenuSetting.rightKey);
    public bool isCrouching { get; private set; }



    public override void Move(Transform direction, float speed, float sprintSpeed, float rotationSpeed,
        CharacterController controller, Animator animator)
    {
        // 1. Input Processing
        float targetH = 0;
        float targetV = 0;

        if (Input.GetKey(MenuSetting.rightKey)) targetH++;
        if (Input.GetKey(MenuSetting.leftKey)) targetH--;
        if (Input.GetKey(MenuSetting.forwardKey)) targetV++;
        if (Input.GetKey(MenuSetting.backwardKey)) targetV--;

        // Eases each axis toward its target at 5 units per second, so going from 0 to full input
        // takes about 0.2 s.
        currentHorizontal = Mathf.MoveTowards(currentHorizontal, targetH, Time.deltaTime * inputSmoothingSpeed);
        currentVertical = Mathf.MoveTowards(currentVertical, targetV, Time.deltaTime * inputSmoothingSpeed);

        Vector2 input = new Vector2(currentHorizontal, currentVertical);
        // Normalizing stops diagonal input from going faster, e.g. (1,1) becomes about
        // (0.71,0.71).
        if (input.sqrMagnitude > 1f) input.Normalize();

        // 2. Speed Calculation
        bool sprint = isSprinting && !isCrouching;

        if (isCrouching)
            curentSpeed = _crouchSpeed;
        else
            curentSpeed = sprint ? sprintSpeed : speed;

        // 3. Calculate Horizontal Velocity
        Vector3 move = direction.TransformDirection(new Vector3(input.x, 0, input.y)) * curentSpeed;

        // 4. Vertical Velocity (Gravity) Calculation
        if (controller.isGrounded)
        {
            // If we are grounded but just jumped, we don't want to reset the velocity.
            if (!jumpTriggered && verticalVelocity < 0)
            {
                // Slam down slightly to keep grounded
                verticalVelocity = groundedGravity;
            }
        }
        else
        {
            // Accelerate downwards (Gravity)
            verticalVelocity += gravity * Time.deltaTime;

            // Terminal Velocity Clamp (Prevent infinite speed)
            verticalVelocity = Mathf.Clamp(verticalVelocity, -50f, 50f);
        }

        // Add gravity to horizontal move vector
        move.y = verticalVelocity;

        // 5. Apply Move
        controller.Move(move * Time.deltaTime);

        // The controller's isGrounded is only updated by Move, so this has to be read after the
        // move.
        bool isActuallyGrounded = controller.isGrounded;

// Add a tiny raycast check to handle thin edges
        RaycastHit hit;
        if (!controller.isGrounded && verticalVelocity < 0)
        {
            // Cast a short ray slightly below the character's capsule base
            if (Physics.Raycast(controller.transform.position + Vector3.up * 0.1f, Vector3.down, out hit, 0.5f))
            {
                isActuallyGrounded = true;

            }
        }
        // The ray result only changes the jump animation, not the physics, so the character does
        // not flicker into the air pose on thin edges.
        HandleMovementAnimation(animator, input, sprint, controller.isGrounded || isActuallyGrounded);

// Reset jump flag
        jumpTriggered = false;
    }

    public override void Jump(
        Transform direction,
        float jumpForce,
        CharacterController controller,
        Animator animator,
        PlayerSoundManager playerSoundManager)
    {
        // Jump sets the vertical gravity component.

        if (controller.isGrounded && Input.GetKeyDown(MenuSetting.jumpKey) && !isCrouching)
        {
            verticalVelocity = jumpForce; // Set immediate upward velocity
            jumpTriggered = true;

            if (animator != null)
                animator.SetBool(AnimID_Jump, true);

            if (playerSoundManager != null)
                playerSoundManager.PlayJumpSound();
        }
    }

    /// <summary>
    /// This runs on every client, but only the owner reads input here; a remote copy's crouch state
    /// is not set from anything synced in this code.
    /// </summary>
    public override void Crouch(Transform direction, float crouchSpeed, CharacterController controller,
        Animator animator, Photon.Pun.PhotonView photonView)
    {
        _crouchSpeed = crouchSpeed;
        // 1. Input Toggle (the owner's own key only)
        if (photonView.IsMine && Input.GetKeyDown(MenuSetting.crouchKey))
        {
            isCrouching = !isCrouching;
        }

        // 2. IMPORTANT: If this is a remote player, do NOT smooth the weight.
        if (!photonView.IsMine)
        {
            animator.SetLayerWeight(1, isCrouching ? 1f : 0f);
            return;
        }

        // 3. Logic for the LOCAL player only
        float targetWeight = isCrouching ? 1f : 0f;
        float currentWeight = animator.GetLayerWeight(1);
        // Eases the crouch layer weight toward its target and snaps to it once within 0.01, so the
        // weight reaches exactly 0 or 1.
        float newWeight = Mathf.Lerp(currentWeight, targetWeight, Time.deltaTime * transitionSpeed);

        animator.SetLayerWeight(1, newWeight);

        if (Mathf.Abs(newWeight - targetWeight) < 0.01f)
        {
            animator.SetLayerWeight(1, targetWeight);
        }
    }

    // --- Rotation Logic ---
    public override void Rotate(Transform direction, float speed, float rotationSpeed, CharacterController controller,
        Animator animator)
    {
        float rawInput = Input.GetAxis("Mouse X") * MenuSetting.mouseSensitivity;

        float targetRot = rawInput * rotationSpeed;
        bool isMovingMouse = Mathf.Abs(rawInput) > 0.01f;

        // The turn speed is smoothed toward the mouse input, then scaled by deltaTime and applied
        // as degrees around the Y axis.
        currentRotationY = Mathf.Lerp(currentRotationY, targetRot, Time.deltaTime * 15f);
        rotationAmount = Mathf.Lerp(currentRotationY, targetRot, Time.deltaTime * 5f);

        direction.Rotate(Vector3.up * currentRotationY * Time.deltaTime);

        if (animator != null)
        {
            animator.SetFloat(AnimID_Turn, rotationAmount);
            if (!isMoving)
            {
                animator.SetBool(AnimID_Turning, isMovingMouse);
            }
            else
            {
                animator.SetBool(AnimID_Turning, false);
            }
        }
    }

    private float currentRotationY = 0f;
    private float rotationAmount = 0f;
    private float _crouchSpeed;

    public override void RotateUpAndDown(Transform Target, float speed, CharacterController controller, Animator animator)
    {
        if (Target == null) return;

        // 1. Get Mouse Input
        float mouseY = Input.GetAxis("Mouse Y") * 5f * MenuSetting.mouseSensitivity;

        // 2. Get current local angles
        Vector3 currentAngles = Target.localEulerAngles;

        // 3. Correct the 360-degree wrap-around
        // If the angle is > 180, we treat it as a negative downward angle (e.g., 350 becomes -10)
        float targetX = currentAngles.x;
        // localEulerAngles returns values from 0 to 360, so 350 is turned into -10 before
        // clamping.
        if (targetX > 180f)
        {
            targetX -= 360f;
        }

        // 4. Apply movement by subtraction
        // Subtraction makes the gun move UP when the mouse moves UP.
        // If this feels inverted, change the '-' back to '+'.
        targetX -= mouseY;

        // 5. Clamp the angle
        // Since we are using standard Unity angles (-180 to 180), clamping is easier now:
        targetX = Mathf.Clamp(targetX, -45f, 45f);

        // 6. Apply back to the weapon
        Target.localEulerAngles = new Vector3(targetX, currentAngles.y, currentAngles.z);
    }

    private void HandleMovementAnimation(Animator animator, Vector2 input, bool sprint, bool isGrounded)
    {
        if (animator == null) return;

        // Use pre-hashed IDs for performance
        animator.SetFloat(AnimID_V, input.y);
        animator.SetFloat(AnimID_H, input.x);
        animator.SetBool(AnimID_IsSprinting, sprint && input.magnitude > 0.1f);
        animator.SetBool(AnimID_Jump, !isGrounded);
    }

    /// <summary>
    /// Key 1 picks index 0, key 2 index 1, and so on; the switch itself is left to
    /// ChangeWeaponAction.
    /// </summary>
    public override void ChengeWeapon(System.Collections.Generic.List<GameObject> WaponList, int CurrentWeapon)
    {
        for (int i = 0; i < WaponList.Count; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
            {
                ChangeWeaponAction?.Invoke(CurrentWeapon, i);
            }
        }
    }
}
