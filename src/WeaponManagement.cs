using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Pairs the equipped gun object with the hand-held model shown while reloading, switching or
/// lowering the gun. Both are matched by the same index.
/// </summary>
[System.Serializable]
public class WeaponEntry
{
    public GameObject weaponPrefab;
    public GameObject HandWeaponlist;
}

/// <summary>
/// Owns the list of carried weapons and the switch and gun-down state machine. Changes start on the
/// owner and are applied on all clients with buffered RPCs, so late joiners replay them.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class WeaponManagement : MonoBehaviour
{
    [SerializeField]
    private List<WeaponEntry> weaponEntries;

    [Header("Animation & Timings")]
    [SerializeField] private float unequipWaitDuration = 1.5f;
    [SerializeField] private float visualSwitchWaitDuration = 0.8f;
    [SerializeField] private float layerBlendOutDuration = 1f;
    [SerializeField] private int weaponAnimationLayer = 2;

    public List<WeaponEntry> WeaponEntries { get { return weaponEntries; } private set { weaponEntries = value; } }

    [SerializeField]
    private PlayerInfo playerInfo; // Reference to PlayerInfo

    [SerializeField]
    private RigBuilder playerRigBuilder;
    [SerializeField]
    private TwoBoneIKConstraint playerLeftHandConstraint;
    [SerializeField]
    private TwoBoneIKConstraint playerRightHandConstraint;

    public Rig HandRig;
    public bool isReloading { get; set; }
    public int currentWeaponIndex { get; private set; }
    public Animator animator;
    private bool OnChangeWeapon;
    public bool IsChangingWeapon => OnChangeWeapon;
    PhotonView photonView;

    DisplayUI displayUI;
    private PlayerHealth playerHealth;

    private bool isGunDownState = false;
    public bool GunIsDown => isGunDownState;
    public bool isthrowing { get; set; }
    /// <summary>
    /// Returns null only when the index is past the list. An entry with a null weaponPrefab still
    /// throws.
    /// </summary>
    public Weapon GetCurrentWeapon()
    {
        if (weaponEntries == null || weaponEntries.Count <= currentWeaponIndex)
        {
            return null;
        }
        
        return weaponEntries[currentWeaponIndex].weaponPrefab.GetComponent<Weapon>();
    }
    public List<GameObject> GetWeaponPrefabs()
    {
        List<GameObject> prefabs = new List<GameObject>();
        
        foreach (var entry in weaponEntries)
        {
            if (entry.weaponPrefab != null)
            {
                prefabs.Add(entry.weaponPrefab);
            }
        }
    
        return prefabs;
    }
    private void Awake()
    {
        playerInfo = GetComponentInParent<PlayerInfo>();
        AssignWeaponToPlayers();
    }
    private void Start()
    {
        photonView = GetComponent<PhotonView>();
        playerHealth = GetComponent<PlayerHealth>();
        if (weaponEntries != null && weaponEntries.Count > 0)
        {
            // Setup IK Targets for initial weapon
            Weapon initWeapon = weaponEntries[currentWeaponIndex].weaponPrefab.GetComponent<Weapon>();
            if (initWeapon != null)
            {
                if (playerLeftHandConstraint != null && initWeapon.leftHandTarget != null)
                {
                    playerLeftHandConstraint.data.target = initWeapon.leftHandTarget;
                }
                if (playerRightHandConstraint != null && initWeapon.rightHandTarget != null)
                {
                    playerRightHandConstraint.data.target = initWeapon.rightHandTarget;
                }
                if (playerRigBuilder != null)
                {
                    playerRigBuilder.Build();
                }
            }

            // Sent AllBuffered so that players who join later also link the hand model to the
            // starting weapon.
            if (photonView.IsMine)
            {
                photonView.RPC("RPC_SetHandModel", RpcTarget.AllBuffered, currentWeaponIndex);
                displayUI = FindObjectOfType<DisplayUI>();
                if (displayUI != null)
                {
                    displayUI.GunDownUI(false);
                }
                
            }
        }
    }
    /// <summary>
    /// Every character branch makes the same choice: index 0 is active. Characters not listed, or a
    /// missing PlayerInfo, leave the weapons in their scene state.
    /// </summary>
    private void AssignWeaponToPlayers()
    {
        if (playerInfo != null && weaponEntries != null && weaponEntries.Count > 0)
        {
            if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Nova)
            {
                currentWeaponIndex = 0;
                weaponEntries[0].weaponPrefab.SetActive(true);
            }
            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Ash)
            {
                currentWeaponIndex = 0;
                weaponEntries[0].weaponPrefab.SetActive(true);
            }
            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Blitz)
            {
                currentWeaponIndex = 0;
                weaponEntries[0].weaponPrefab.SetActive(true); 
            }
            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Terra)
            {
                currentWeaponIndex = 0;
                weaponEntries[0].weaponPrefab.SetActive(true); 
            }
            else if (playerInfo.charachterName == PlayerScriptibleObject.CharachterName.Pyro)
            {
                currentWeaponIndex = 0;
                weaponEntries[0].weaponPrefab.SetActive(true); 
            }
        }
    }

    /// <summary>
    /// Owner-side gate for switching. Nothing happens during a switch, a throw, a reload or after
    /// death, and nothing happens when the indices match.
    /// </summary>
    public void ChangeWeapon(int previousWeaponIndex, int newWeaponIndex)
    {
        if (previousWeaponIndex == newWeaponIndex || OnChangeWeapon)
            return;

        if (isthrowing)
        {
            return;
        }

        if (playerHealth != null && playerHealth.CurrentHealth <= 0f)
            return;

        if (photonView.IsMine)
        {
            var wpn = GetCurrentWeapon();
            if (wpn != null && wpn.IsReloading)
            {
                return; // Prevent switch when reloading
            }

            if (isReloading) return; // also could be covered by above, but kept for safety if isReloading is separate
            // Đảm bảo RPC cũ từ weapon trước (bắn, reload) không chạy trên weapon mới
            PhotonNetwork.RemoveRPCs(photonView);

            // Đẩy trạng thái GunDown trước để tất cả client áp dụng HandRig/LayerWeight/ActiveWeapon 
            // TRƯỚC khi ChangeWeaponCoroutine bắt đầu. Tránh hiện tượng IK assigned trước mới tắt HandRig.
            photonView.RPC("RPC_UpdateGunDownState", RpcTarget.AllBuffered, isGunDownState);
            photonView.RPC("RPC_ChangeWeapon", RpcTarget.AllBuffered, previousWeaponIndex, newWeaponIndex);
        }
    }
    [PunRPC]
    private void RPC_ChangeWeapon(int previousWeaponIndex, int newWeaponIndex)
    {
        // This copy puts away the weapon it shows: a late joiner replays only the last buffered
        // switch, whose previous weapon may not be the one it shows.
        StartCoroutine(ChangeWeaponCoroutine(currentWeaponIndex, newWeaponIndex));
    }
    /// <summary>
    /// Runs on every client. OnChangeWeapon stays true until the very end, which blocks new
    /// switches and GunDown meanwhile. The total time is unequipWaitDuration plus
    /// visualSwitchWaitDuration plus layerBlendOutDuration, 3.3 s with the defaults.
    /// </summary>
    private IEnumerator ChangeWeaponCoroutine(int previousWeaponIndex, int newWeaponIndex)
    {
        // Lock changed until coroutine completes. 
        OnChangeWeapon = true;

        if (isGunDownState)
        {
            // Reset trạng thái cũ để tay chạm lại vào cạp quần lật sang thay vì bị đớ tư thế bắn
            animator.SetBool("GunDown", false);
            // Layer 4 is the gun-down layer, also used by RPC_UpdateGunDownState. It is cleared so
            // the switch animation plays from the normal pose and is restored at the end.
            animator.SetLayerWeight(4, 0f);
        }

        // Unequips the current weapon
        weaponEntries[previousWeaponIndex].weaponPrefab.GetComponent<IWeapon>()?.OnUnequip();

        if (!isGunDownState)
        {
            weaponEntries[previousWeaponIndex].weaponPrefab.SetActive(false);
            weaponEntries[previousWeaponIndex].HandWeaponlist.SetActive(true);
            HandRig.weight = 0f;
        }

        // Play animation switch

        animator.SetLayerWeight(weaponAnimationLayer, 1);

        animator.SetBool("ChangeWeapon", true);



        // Standard timer 
        yield return new WaitForSeconds(unequipWaitDuration);



        // --- HIỆN SÚNG MỚI LÊN TAY ---

        // Highest Priority Visual for ourselves
        weaponEntries[previousWeaponIndex].HandWeaponlist.SetActive(false);
        weaponEntries[newWeaponIndex].HandWeaponlist.SetActive(true);

        yield return new WaitForSeconds(visualSwitchWaitDuration);

        // Thiết lập IK Target cho vũ khí MỚI trên tay giả (Ghost Hands)
        Weapon newWpn = weaponEntries[newWeaponIndex].weaponPrefab.GetComponent<Weapon>();
        if (newWpn != null)
        {
            newWpn.SetHandModel(weaponEntries[newWeaponIndex].HandWeaponlist);
            if (playerLeftHandConstraint != null && newWpn.leftHandTarget != null)
            {
                playerLeftHandConstraint.data.target = newWpn.leftHandTarget;
            }
            if (playerRightHandConstraint != null && newWpn.rightHandTarget != null)
            {
                playerRightHandConstraint.data.target = newWpn.rightHandTarget;
            }
        }
        // Rebuilds the rig so the newly assigned IK targets take effect.
        if (playerRigBuilder != null)
        {
            playerRigBuilder.Build(); 
        }

        // Equip and Update Index
        weaponEntries[newWeaponIndex].weaponPrefab.GetComponent<IWeapon>()?.OnEquip();
        // The index changes only here, after the switch delay, so GetCurrentWeapon returns the old
        // weapon during the first two waits.
        currentWeaponIndex = newWeaponIndex;

        // Decide whether to show gun or hand weapon based on gun state
        weaponEntries[newWeaponIndex].weaponPrefab.SetActive(!isGunDownState);
        weaponEntries[newWeaponIndex].HandWeaponlist.SetActive(isGunDownState);
        animator.SetBool("ChangeWeapon", false);

        if (!isGunDownState)
        {
            HandRig.weight = 1f; // Khóa tay IK vào chỗ Súng
        }

        // Blend out extra animation layers  
        float duration = layerBlendOutDuration;
        float elapsed = 0f;
        float startWeight = animator.GetLayerWeight(weaponAnimationLayer);
        // Blends the switch layer linearly to 0. The final set ensures it ends at exactly 0 even
        // though elapsed overshoots.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float newLayerWeight = Mathf.Lerp(startWeight, 0f, elapsed / duration);
            animator.SetLayerWeight(weaponAnimationLayer, newLayerWeight);
            yield return null;
        }
        animator.SetLayerWeight(weaponAnimationLayer, 0f);
        
        if (isGunDownState)
        {
            animator.SetBool("GunDown", true);
            animator.SetLayerWeight(4, 1f);
        }

        OnChangeWeapon = false;
    }
    /// <summary>
    /// Owner-only. The UI is updated locally, and the state goes to every client through a buffered
    /// RPC. displayUI is set only in Start on the owner, when weapons exist.
    /// </summary>
    public void GunDown(bool isDown)
    {
        if (!photonView.IsMine)
        {
            return;
        }

        // If we are already in the requested state, don't do anything
        if (isDown == isGunDownState)
        {
            return;
        }

        //If we have a conflict with changing weapon or reloading, don't do anything
        if (OnChangeWeapon)
        {
            return;
        }
        if (isReloading)
        {
            return;
        }

        if (isthrowing)
        {
            return;
        }
        displayUI.GunDownUI(isDown);
        
        // Send RPC to sync with other players
        photonView.RPC("RPC_UpdateGunDownState", RpcTarget.AllBuffered, isDown);
    }

    // Helper method to toggle local models manually without animation
    public void SwitchActiveHandWeapon(int index)
    {
        if (index < 0 || index >= weaponEntries.Count) return;

        var entry = weaponEntries[index];

        bool isHandActive = !entry.HandWeaponlist.activeSelf;

        // Toggle the hand model
        entry.HandWeaponlist.SetActive(isHandActive);

        // Toggle the main weapon model (opposite of the hand model)
        entry.weaponPrefab.SetActive(!isHandActive);
    }
    public void DisableAllWeapon()
    {
        foreach (var entry in weaponEntries)
        {
        if (entry.weaponPrefab != null)
            {
                entry.weaponPrefab.SetActive(false);
            }
            if (entry.HandWeaponlist != null)
            {
                entry.HandWeaponlist.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Applies the lowered or raised state. IK is off and the hand model is shown when the gun is
    /// down. It acts on currentWeaponIndex, so it must arrive before a switch changes that index.
    /// </summary>
    [PunRPC]
    private void RPC_UpdateGunDownState(bool isDown)
    {
        isGunDownState = isDown;

        // Update hand rig (disable IK when gun is down, enable when gun is up)
        HandRig.weight = isDown ? 0f : 1f;

        animator.SetLayerWeight(4, isDown ? 1f : 0f);

        animator.SetBool("GunDown", isDown);

        // When gun is down, show hand weapon; when gun is up, show main weapon
        weaponEntries[currentWeaponIndex].weaponPrefab.SetActive(!isDown);
        weaponEntries[currentWeaponIndex].HandWeaponlist.SetActive(isDown);
    }
    [PunRPC]
    private void RPC_SetHandModel(int index)
    {
        weaponEntries[index].weaponPrefab.GetComponent<Weapon>().SetHandModel(weaponEntries[index].HandWeaponlist);
    }

}
