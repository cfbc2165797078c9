using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Drives the player through a HandleMovement. The owner moves, turns, jumps, climbs and switches
/// or lowers the gun from its own input; crouch runs on every client, as HandleMovement.Crouch
/// expects.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class P_Movement : MonoBehaviour
{
    /// <summary>
    /// The local player's own character; null until it spawns.
    /// </summary>
    public static GameObject LocalPlayerInstance;

    [Header("Speeds")]
    [SerializeField] private float speed = 3.5f;
    [SerializeField] private float sprintSpeed = 7f;
    [SerializeField] private float rotationSpeed = 100f;
    [SerializeField] private float crouchSpeed = 2f;
    [SerializeField] private float jumpForce = 5f;

    [Header("References")]
    [Tooltip("Turned up and down by the mouse (the aim target)")]
    [SerializeField] private Transform lookTarget;
    [SerializeField] private CharacterController characterController;
    [SerializeField] private Animator animator;
    [SerializeField] private PlayerSoundManager playerSoundManager;
    [SerializeField] private PhotonView photonView;
    [SerializeField] private WeaponManagement weaponManagement;

    /// <summary>
    /// Hard-coded, as Climbable's E is.
    /// </summary>
    private const KeyCode gunDownKey = KeyCode.H;

    private readonly ControlleMovement movement = new HandleMovement();
    private Climbable climbable;
    private PlayerHealth playerHealth;
    private List<GameObject> weapons;
    private bool movementStopped;

    private void Awake()
    {
        if (photonView.IsMine)
        {
            LocalPlayerInstance = gameObject;
        }
        climbable = GetComponent<Climbable>();
        playerHealth = GetComponent<PlayerHealth>();
        movement.ChangeWeaponAction = weaponManagement.ChangeWeapon;
    }

    private void Start()
    {
        weapons = weaponManagement.GetWeaponPrefabs();
    }

    private void OnEnable()
    {
        if (!TargetRegistry.Players.Contains(transform))
        {
            TargetRegistry.Players.Add(transform);
        }
    }

    private void OnDisable()
    {
        TargetRegistry.Players.Remove(transform);
    }

    private void Update()
    {
        if (photonView.IsMine && playerHealth.CurrentHealth > 0)
        {
            if (!movementStopped)
            {
                movement.Move(transform, speed, sprintSpeed, rotationSpeed, characterController, animator);
                movement.Rotate(transform, speed, rotationSpeed, characterController, animator);
                movement.RotateUpAndDown(lookTarget, rotationSpeed, characterController, animator);
                movement.Jump(transform, jumpForce, characterController, animator, playerSoundManager);
            }

            // Climbable has no Update of its own; Clamber reads its key itself.
            if (climbable != null) climbable.Clamber();

            movement.ChengeWeapon(weapons, weaponManagement.currentWeaponIndex);

            if (Input.GetKeyDown(gunDownKey))
            {
                weaponManagement.GunDown(!weaponManagement.GunIsDown);
            }
        }

        // Crouch runs on every client: a remote copy sets its crouch layer weight there.
        if (!movementStopped)
        {
            movement.Crouch(transform, crouchSpeed, characterController, animator, photonView);
        }
    }

    /// <summary>
    /// Stops (true) or resumes (false) the movement calls; Climbable holds them for a climb.
    /// </summary>
    public void StopMovementAction(bool stop)
    {
        movementStopped = stop;
    }
}
