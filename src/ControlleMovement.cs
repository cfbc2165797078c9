/*
 * Abstract contract for player movement: move, yaw and pitch rotation, jump, crouch and weapon
 * selection, each taking the controller and animator it acts on; HandleMovement implements it.
 */
using UnityEngine;

public abstract class ControlleMovement
{
    /// <summary>
    /// Invoked with the current weapon index and the newly chosen index; any subscriber performs
    /// the actual switch.
    /// </summary>
    public System.Action<int, int> ChangeWeaponAction;

    public abstract void Move(Transform direction, float speed, float sprintSpeed, float rotationSpeed,
        CharacterController controller, Animator animator);

    public abstract void Rotate(Transform direction, float speed, float rotationSpeed, CharacterController controller,
        Animator animator);

    public abstract void RotateUpAndDown(Transform Target, float speed, CharacterController controller,
        Animator animator);

    public abstract void Jump(Transform direction, float jumpForce, CharacterController controller, Animator animator, PlayerSoundManager playerSoundManager);

    public abstract void Crouch(Transform direction, float crouchSpeed, CharacterController controller,
        Animator animator, Photon.Pun.PhotonView photonView);

    public abstract void ChengeWeapon(System.Collections.Generic.List<GameObject> WaponList, int CurrentWeapon);
}
