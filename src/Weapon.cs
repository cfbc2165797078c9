/*
 * Drives one gun on a networked player: input from a parent BoolEventSource reaches IsShooting,
 * which runs only on the owning client, applies the fire-rate gate and sends RPC_Shoot to everyone
 * so each client plays the muzzle flash, the sound and the AI hearing in PlayFireEffects.
 * Reloading takes the same route: Reloading sends RPC_Reload, and each client runs the Reload
 * coroutine, which hides the gun, shows the hand model, plays the timed reload sounds and restores
 * the gun afterwards. IsReloading is the shared flag that blocks shooting and repeat reloads while
 * that coroutine runs. FireBeam and StopBeam manage separate beam objects that are created once
 * and then reused.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;
using Photon.Pun;
using UnityEngine.Animations.Rigging;
using UnityEngine.Rendering;

[RequireComponent(typeof(PhotonView))]
public class Weapon : MonoBehaviour, IWeapon
{
    public WeaponScriptibleObject weaponData;
    public TwoBoneIKConstraint leftHand;
    public TwoBoneIKConstraint rightHand;
    public RigBuilder rigBuilder;
    public Transform leftHandTarget;
    public Transform rightHandTarget;

    private PhotonView photonView;

    [SerializeField]
    private WeaponManagement weaponManagement;
    [SerializeField]
    private Animator playerAnimator;
    [SerializeField]
    private Rig rig1;
    /// <summary>
    /// Stays -1 until Start finds a layer named "Shoot"; every layer-weight call checks it first,
    /// so an animator without that layer is left alone.
    /// </summary>
    int shootLayerIndex = -1;

    public GameObject Muzzle;
    private GameObject handModel;
    private Renderer[] renderers;
    private BoolEventSource SootEvent;
    public bool IsReloading { get; private set; }

    [Header("Shooting Setup")]
    public Transform firePoint;

    private string weaponName;
    public string WeaponName
    {
        get { return weaponName; }
        private set { weaponName = value; }
    }
    private float fireRate;

    /// <summary>
    /// Game time at which the next shot may fire; it starts at 0, so the first shot is never held
    /// back.
    /// </summary>
    private float nextFireTime = 0f;
    [Header("Aiming Settings")]
    public float maxAimDistance = 100f;
    private Camera mainCamera;
    private readonly Vector3 screenCenter = new Vector3(0.5f, 0.5f, 0);

    [Range(0, 1)]
    public float compensationStrength = 0.7f;

    private bool lastShootingState = false;
    private Vector3 cachedCameraPosition;
    private Vector3 cachedCameraForward;
    private PlayerHealth playerHealth;
    /// <summary>
    /// Runs after Awake, so photonView is already set before the shoot event can reach IsShooting.
    /// </summary>
    private void Start()
    {
        renderers = GetComponentsInChildren<Renderer>();

        SootEvent = GetComponentInParent<BoolEventSource>();
        if (SootEvent != null)
        {
            SootEvent.OnValueChanged += IsShooting;
        }

        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("Main camera not found! Shooting system will not work properly.");
        }

        if (firePoint == null)
        {
            Debug.LogError("Fire point not assigned! Bullets will not spawn correctly.");
        }

        playerHealth = GetComponentInParent<PlayerHealth>();

        // Cache shoot layer index
        if (playerAnimator != null)
        {
            shootLayerIndex = playerAnimator.GetLayerIndex("Shoot");
        }
    }

    /// <summary>
    /// Runs on every activation, so a weapon switched back on rereads its fire rate and name from
    /// weaponData.
    /// </summary>
    private void OnEnable()
    {
        fireRate = weaponData.fireRate;
        weaponName = weaponData.weaponName;
    }

    private void Update()
    {
        // The camera pose is not refreshed during a reload, while the weapon is unmanaged, or
        // after the player dies.
        if (weaponManagement == null || weaponManagement.isReloading)
            return;

        if (playerHealth != null && playerHealth.CurrentHealth <= 0f)
            return;

        if (mainCamera != null)
        {
            cachedCameraPosition = mainCamera.transform.position;
            cachedCameraForward = mainCamera.transform.forward;
        }
    }
    void OnDestroy()
    {
        if (SootEvent != null)
        {
            SootEvent.OnValueChanged -= IsShooting;
        }

        // The beam objects are created with Instantiate and not parented to this weapon, so they
        // are destroyed here or they would outlive it.
        if (beamStart != null) Destroy(beamStart);
        if (beamEnd != null) Destroy(beamEnd);
        if (beam != null) Destroy(beam);
    }

    public void SetHandModel(GameObject model)
    {
        handModel = model;
    }

    void Awake()
    {
        photonView = GetComponent<PhotonView>();

        if (leftHand != null && leftHandTarget != null)
        {
            leftHand.data.target = leftHandTarget;
        }

        if (rightHand != null && rightHandTarget != null)
        {
            rightHand.data.target = rightHandTarget;
        }
    }

    public void OnEquip()
    {
    }

    public void OnUnequip()
    {
    }

    /// <summary>
    /// Called through RPC_Reload on every client. It sets IsReloading before the first yield, so
    /// shooting and a second reload are blocked right away.
    /// </summary>
    public IEnumerator Reload()
    {
        IsReloading = true;

        if (weaponData != null)
        {
            Debug.Log("Reloading animation for: " + weaponData.name);
        }

        if (playerAnimator != null)
        {
            playerAnimator.SetBool("IsShoot", false);
            if (shootLayerIndex != -1)
            {
                playerAnimator.SetLayerWeight(shootLayerIndex, 0f);
            }
        }

        StartCoroutine(PlayReloadSoundSequence());

        if (playerAnimator != null)
        {
            // Layer 3 is used for the reload animation; it is set back to 0 once the wait ends.
            playerAnimator.SetLayerWeight(3, 1);
            playerAnimator.SetTrigger("Reload");
        }

        if (rig1 != null) rig1.weight = 0f;

        if (handModel != null)
        {
            handModel.SetActive(true);
        }

        if (renderers != null)
        {
            foreach (Renderer r in renderers)
            {
                if (r != null) r.enabled = false;
            }
        }

        // If the player is at zero health when the wait ends, the coroutine stops here. The
        // renderers stay hidden, the hand model stays shown and IsReloading stays true.
        yield return new WaitForSeconds(weaponData.reloadTime);

        if (playerHealth != null && playerHealth.CurrentHealth <= 0f)
        {
            if (rig1 != null) rig1.weight = 0f;
            yield break;
        }

        if (renderers != null)
        {
            foreach (Renderer r in renderers)
            {
                if (r != null) r.enabled = true;
            }
        }

        if (handModel != null)
        {
            handModel.SetActive(false);
        }

        if (playerAnimator != null)
        {
            playerAnimator.SetLayerWeight(3, 0f);
        }

        if (rig1 != null) rig1.weight = 1f;

        IsReloading = false;
    }
    /// <summary>
    /// Runs alongside Reload. It plays up to two clips, each after an optional delay, at the
    /// weapon's position over a 1 to 15 unit range, and it stops without sound if the AudioManager
    /// or weaponData is missing.
    /// </summary>
    private IEnumerator PlayReloadSoundSequence()
    {
        if (AudioManager.Instance == null || weaponData == null) yield break;

        float reloadMaxDist = 15f;
        float reloadMinDist = 1f;

        if (weaponData.reloadSoundDelayStart > 0)
        {
            yield return new WaitForSeconds(weaponData.reloadSoundDelayStart);
        }

        if (weaponData.reloadSound1 != null)
        {
            AudioManager.Instance.PlaySound(weaponData.reloadSound1, transform.position, weaponData.soundVolume, reloadMinDist, reloadMaxDist);
        }

        if (weaponData.reloadSoundDelayNext > 0)
        {
            yield return new WaitForSeconds(weaponData.reloadSoundDelayNext);
        }

        if (weaponData.reloadSound2 != null)
        {
            AudioManager.Instance.PlaySound(weaponData.reloadSound2, transform.position, weaponData.soundVolume, reloadMinDist, reloadMaxDist);
        }
    }

    /// <summary>
    /// Only the owner sends the RPC. RPC_Reload checks IsReloading again on each receiver, so a
    /// duplicate request does not start a second coroutine.
    /// </summary>
    public void Reloading()
    {
        if (!IsReloading && photonView != null && photonView.IsMine)
        {
            photonView.RPC("RPC_Reload", RpcTarget.All);
        }
    }
    /// <summary>
    /// Receives every change of the parent shoot event, so a held trigger can only fire again when
    /// the event raises true again after nextFireTime.
    /// </summary>
    public void IsShooting(bool isShooting)
    {
        if (photonView == null || !photonView.IsMine)
            return;

        // Forcing false also drops the animator out of the shoot pose while a reload is under way.
        if (IsReloading)
            isShooting = false;  // Override shooting state when reloading

        // Xử lý animator "IsShoot" và layer Shoot
        if (playerAnimator != null)
        {
            playerAnimator.SetBool("IsShoot", isShooting);
            if (shootLayerIndex != -1)
            {
                playerAnimator.SetLayerWeight(shootLayerIndex, isShooting ? 1f : 0f);
            }
        }

        if (isShooting != lastShootingState)
        {
            lastShootingState = isShooting;
        }

        // Xử lý bắn (send RPC for multiplayer)
        if (isShooting)
        {
            if (mainCamera == null || firePoint == null)
                return;

            // Example: fireRate 10 puts the next shot 0.1 s later. A fireRate of 0 or below is
            // clamped to 0.01, which means one shot every 100 s rather than a division by zero.
            if (Time.time >= nextFireTime)
            {
                // Tính thời gian chờ giữa các phát bắn dựa theo 'fireRate'
                nextFireTime = Time.time + 1f / Mathf.Max(0.01f, fireRate);
                photonView.RPC("RPC_Shoot", RpcTarget.All);
            }
        }
    }
    [PunRPC]
    private void RPC_Reload()
    {
        if (!IsReloading)
        {
            StartCoroutine(Reload());
        }
    }

    [PunRPC]
    private void RPC_Shoot()
    {
        PlayFireEffects();
    }
    /// <summary>
    /// Runs on every client through RPC_Shoot, so the effects, the sound and AI hearing happen
    /// locally on each machine.
    /// </summary>
    public void PlayFireEffects()
    {
        // Bỏ qua nếu đã bị Destroy (tránh gọi từ coroutine cũ sau khi đổi vũ khí)
        if (!gameObject.activeInHierarchy)
            return;
        // StartCoroutine cannot run on an inactive object, which is why the activeInHierarchy
        // check comes first.
        StartCoroutine(BlinkMuzzleFlash());

        // Phát âm thanh tiếng súng
        if (AudioManager.Instance != null && weaponData.shootSound != null)
        {
            AudioManager.Instance.PlaySound(
                weaponData.shootSound,
                firePoint.position,
                weaponData.soundVolume,
                weaponData.minDistance,
                weaponData.maxDistance
            );
        }

        // Kiểm tra tất cả AI trong map, nếu ở trong tầm nghe thì chúng sẽ nghe thấy!
        AI_Behavior[] aiAgents = FindObjectsOfType<AI_Behavior>();
        if (aiAgents != null && aiAgents.Length > 0)
        {
            foreach (var ai in aiAgents)
            {
                if (ai != null)
                {
                    ai.HearSound(firePoint.position); // Truyền vị trí nguồn phát tiếng súng
                }
            }
        }
    }

    /// <summary>
    /// The flash stays on for 0.1 s. With no Muzzle assigned, the coroutine ends at once.
    /// </summary>
    private IEnumerator BlinkMuzzleFlash()
    {
        if (Muzzle != null)
        {
            Muzzle.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            Muzzle.SetActive(false);
        }
    }

    GameObject beamStart;
    GameObject beamEnd;
    GameObject beam;
    LineRenderer line;

    /// <summary>
    /// Each object is created once, the first time its prefab exists and the slot is empty, and
    /// later calls only move and show it. The end effect shows only when hit is true.
    /// </summary>
    public void FireBeam(Vector3 start, Vector3 end, bool hit)
    {
        // Create beams if they don't exist
        if (beam == null && weaponData.beamLineRendererPrefab != null)
        {
            beam = Instantiate(weaponData.beamLineRendererPrefab, start, Quaternion.identity);
            line = beam.GetComponent<LineRenderer>();
        }
        if (beamStart == null && weaponData.beamStartPrefab != null)
            beamStart = Instantiate(weaponData.beamStartPrefab, start, Quaternion.identity);
        if (beamEnd == null && weaponData.beamEndPrefab != null)
            beamEnd = Instantiate(weaponData.beamEndPrefab, end, Quaternion.identity);

        // Activate beams
        if (beam != null) beam.SetActive(true);
        if (beamStart != null) beamStart.SetActive(true);
        if (beamEnd != null) beamEnd.SetActive(hit);

        if (line != null)
        {
            line.positionCount = 2;
            line.SetPosition(0, start);
            line.SetPosition(1, end);
            float distance = Vector3.Distance(start, end);
            // The texture repeats once per textureLengthScale units, so a 20-unit beam with a
            // scale of 4 repeats 5 times. The offset scrolls each call by the frame's delta time,
            // and because sharedMaterial is edited, every renderer that uses that material changes
            // too.
            line.sharedMaterial.mainTextureScale = new Vector2(distance / weaponData.textureLengthScale, 1);
            line.sharedMaterial.mainTextureOffset -= new Vector2(Time.deltaTime * weaponData.textureScrollSpeed, 0);
        }

        if (beamStart != null)
        {
            beamStart.transform.position = start;
            beamStart.transform.LookAt(end);
        }
        if (beamEnd != null)
        {
            beamEnd.transform.position = end;
            beamEnd.transform.LookAt(start);
        }
    }
    /// <summary>
    /// Only hides the objects, so the next FireBeam reuses them without creating new ones.
    /// </summary>
    public void StopBeam()
    {
        if (beam != null) beam.SetActive(false);
        if (beamStart != null) beamStart.SetActive(false);
        if (beamEnd != null) beamEnd.SetActive(false);
    }
}
