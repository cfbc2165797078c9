/*
 * Lets the owning player clamber onto an obstacle on the Climbable layer when E is pressed.
 * Clamber checks input, animator and weapon state, then sphere-casts forward and, on a hit, sends
 * ExecuteClamber to every client over Photon. Each client runs ClamberingCoroutine, which zeroes
 * both rig weights and fires the Clamber trigger. Only the owner also disables the
 * CharacterController, switches to root motion and sets isClambering for the 1.5 second clamber.
 * Start must run first, because it caches the components, the layer mask and the hashes.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class Climbable : MonoBehaviour
{
    [SerializeField] private GameObject[] HandWeapon;
    [SerializeField] private GameObject[] weaponcurently;
    [SerializeField] private WeaponManagement weaponManagement;
    [SerializeField] private Rig rig;
    [SerializeField] private Rig spinRig;
    [SerializeField] private Event IsClimbing;

    private PhotonView photonView;
    private PlayerHealth playerHealth;
    private CharacterController characterController;
    private Animator animator;
    private P_Movement p_Movement;

    // Configuration
    private int climbableLayerMask;
    private const float rayDistance = 1f;
    private const float rayHeightOffset = 0.6f;
    private const float clamberDuration = 1.5f;
    private const float sphereRadius = 0.3f; // Radius for the SphereCast/OverlapSphere

    // Optimized Hashes
    private int jumpHash;
    private int changeWeaponHash;
    private int isSprintingHash;
    private int clamberHash;
    /// <summary>
    /// True only on the owner while ClamberingCoroutine runs, and Clamber refuses to start another
    /// clamber while it is set.
    /// </summary>
    public bool isClambering { get; private set; } = false;

    private void Start()
    {
        isClambering = false;
        photonView = GetComponent<PhotonView>();
        characterController = GetComponent<CharacterController>();
        playerHealth = GetComponent<PlayerHealth>();
        animator = GetComponent<Animator>();
        p_Movement = GetComponent<P_Movement>();
        climbableLayerMask = LayerMask.GetMask("Climbable");

        // Cache your hashes so you aren't computing strings every frame
        jumpHash = Animator.StringToHash("Jump");
        changeWeaponHash = Animator.StringToHash("ChangeWeapon");
        isSprintingHash = Animator.StringToHash("IsSprinting");
        clamberHash = Animator.StringToHash("Clamber");
    }

    public void Clamber()
    {
        // Only the owning client reads input, and a clamber already in progress blocks a new one.
        if (!photonView.IsMine || isClambering) return;

        if (Input.GetKeyDown(KeyCode.E))
        {
            // Animator layer 1 is the crouch layer that HandleMovement.Crouch blends, so any
            // crouch weight above zero also cancels the clamber.
            if (animator.GetBool(jumpHash) || animator.GetBool(changeWeaponHash) || animator.GetBool(isSprintingHash) ||
                weaponManagement.isReloading || weaponManagement.isthrowing || animator.GetLayerWeight(1) > 0) return;

            Vector3 rayOrigin = transform.position + Vector3.up * rayHeightOffset;

            // The sphere starts 0.6 units above the transform position and sweeps 1 unit forward
            // with radius 0.3, so only a Climbable collider about a unit ahead counts.
            if (Physics.SphereCast(rayOrigin, sphereRadius, transform.forward, out _, rayDistance, climbableLayerMask))
            {
                // RpcTarget.All includes the sender, so the owner runs ExecuteClamber as well as
                // every remote copy of this player.
                photonView.RPC("ExecuteClamber", RpcTarget.All);
            }
        }
    }

    [PunRPC]
    public void ExecuteClamber()
    {
        if (characterController != null && animator != null && rig != null && spinRig != null)
        {
            StartCoroutine(ClamberingCoroutine());
        }
    }

    private IEnumerator ClamberingCoroutine()
    {
        if (photonView.IsMine)
        {
            isClambering = true;
            if (p_Movement != null) p_Movement.StopMovementAction(true);
            characterController.enabled = false;
            IsClimbing.Occured(true);
            animator.applyRootMotion = true;
        }

        rig.weight = 0f;
        spinRig.weight = 0f;

        if (weaponManagement != null) weaponManagement.SwitchActiveHandWeapon(weaponManagement.currentWeaponIndex);

        animator.SetTrigger(clamberHash);

        yield return new WaitForSeconds(clamberDuration);

        // If the player died during the clamber, the coroutine ends here and none of the restore
        // steps below run.
        if (playerHealth != null && playerHealth.CurrentHealth <= 0f)
            yield break;

        if (photonView.IsMine)
        {
            characterController.enabled = true;
            animator.applyRootMotion = false;
            isClambering = false;
            IsClimbing.Occured(false);

            if (p_Movement != null) p_Movement.StopMovementAction(false);
        }

        rig.weight = 1f;
        spinRig.weight = 1f;
        if (weaponManagement != null) weaponManagement.SwitchActiveHandWeapon(weaponManagement.currentWeaponIndex);

        animator.ResetTrigger(clamberHash);
    }
}
