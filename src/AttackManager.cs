using UnityEngine;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic; // Dictionary<> 사용
using System;

[RequireComponent(typeof(WeaponResourceSystem))] // 자원 시스템 요구
public class AttackManager : MonoBehaviour
{
    [Header("Aiming Settings")]
    public float maxAimDistance = 100f; // 최대 조준 거리

    [SerializeField]
    private WeaponManagement weaponManagement; // 무기 관리 클래스 참조
    private WeaponResourceSystem resourceSystem; // 자원 시스템 참조

    [SerializeField]
    private DisplayUI ammoDisplay; // UI로 표시할 무기 관리 클래스 참조
    /// <summary>
    /// Viewport coordinates, so (0.5, 0.5) is the screen centre at any resolution.
    /// </summary>
    private readonly Vector3 screenCenter = new Vector3(0.5f, 0.5f, 0f); // 화면 중앙 좌표
    private Camera mainCamera; // 메인 카메라 참조

    private BoolEventSource ShootEvent; // 총알 발사 여부를 이벤트로 전달하는 클래스

    private PhotonView photonView; // Photon 네트워크 뷰 컴포넌트

    private float fireRate;     // 발사 속도 비율
    private float nextFireTime;  // 다음 발사 가능 시간

    private Sprite WeaponIcon; // 무기 아이콘
    private string weaponName; // 무기 이름
    private WeaponScriptibleObject weaponData;  // 무기 데이터 -> 총알 셋팅 하자!
    [SerializeField]
    private LayerMask hittableLayers; // 모든 레이캐스트에 공통으로 사용될 레이어 마스크
    [SerializeField]
    private LayerMask aimCalculationLayers;

    [Tooltip("How far from this copy's fire point a shot may start, and how far back in seconds it may be rewound")]
    [SerializeField] private float maxFireOriginOffset = 3f;
    [SerializeField] private float maxRewindTime = 1f;

    /// <summary>
    /// -1 means no weapon has been cached yet, which also tells UpdateWeaponCache not to save a
    /// previous weapon.
    /// </summary>
    private int cachedWeaponIndex = -1; // 마지막으로 캐시된 무기 인덱스
    private Transform firePoint; // 현재 사용 중인 발사 지점
    private Weapon currentWeapon; // 현재 무기 스크립트 참조

    private PlayerHealth PlayerHealth;

    public bool StopShooting { get; private set; }
    public bool IsBeamWeapon { get; private set; } // 현재 무기가 빔인지 여부

    // --- Beam Weapon Specific ---
    private bool isBeamWeaponActive = false;      // 현재 장착된 무기가 빔인지 여부
    private bool isCurrentlyFiringBeam = false; // 빔이 현재 발사 중인지 여부
    private float nextBeamVisualUpdateTime;
    [Header("Beam Network Settings")]
    [Tooltip("How many times per second to send visual updates for the beam to other players.")]
    [SerializeField] private float beamVisualUpdateRate = 15f; // 네트워크로 보낼 업데이트 비율

    private const float BEAM_MAX_ENERGY = 1f;  // 빔 최대 에너지
    [Header("Beam Weapon Energy")]
    [Tooltip("How long in seconds it takes to fully deplete the beam energy from full.")]
    [SerializeField]
    private float beamDepletionDuration = 2f; // 에너지 완전 소진 시간 (초)

    [Tooltip("How long in seconds it takes to fully recharge the beam from empty.")]
    [SerializeField]
    private float beamRechargeDuration = 1f; // 에너지 완전 충전 시간 (초)

    [Tooltip("Cooldown in seconds after the beam is fully depleted before recharging starts.")]
    [SerializeField]
    private float beamEmptyCooldown = 3f; // 에너지 완전 소진 후 충전 시작 전 대기 시간 (초)

    [Tooltip("Delay in seconds after firing stops before recharging starts (if not empty).")]
    [SerializeField]
    private float beamRechargeDelay = 4f; // 에너지가 남은 상태에서 발사 중지 후 충전 시작 전 대기 시간 (초)

    [Tooltip("Player must hold the fire button for this long before the beam activates.")]
    [SerializeField]
    private float beamFireHoldTime = 0.3f; // 빔 발사 전 최소 버튼 누름 시간 (초)

    private float beamEnergy = BEAM_MAX_ENERGY;
    private float beamEnergyDepletionRate; // 계산됨: BEAM_MAX_ENERGY / beamDepletionDuration
    private float beamEnergyRechargeRate;  // 계산됨: BEAM_MAX_ENERGY / beamRechargeDuration

    /// <summary>
    /// Starting at infinity means no recharge wait is pending.
    /// </summary>
    private float timeSinceBeamStopped = Mathf.Infinity; // 빔 발사 중지 후 경과 시간
    private float fireButtonHeldDuration = 0f; // 발사 버튼을 누른 시간
    private bool isRecharging = false; // 충전 중인지 여부
    private bool wasGunDownLastFrame = false; // 무기가 내려갔는지 여부

    public float BeamEnergy => beamEnergy;

    private void Awake()
    {
        resourceSystem = GetComponent<WeaponResourceSystem>();
    }

    void Start()
    {
        mainCamera = Camera.main;
        ShootEvent = GetComponent<BoolEventSource>();
        photonView = GetComponent<PhotonView>();

        PlayerHealth = GetComponent<PlayerHealth>();
        if (photonView.IsMine)
        {
            // Only the owner looks up the display. UpdateUI does nothing on other copies.
            ammoDisplay = FindObjectOfType<DisplayUI>();
            if (ammoDisplay == null)
            {
                Debug.LogError("AttackManager could not find AmmoDisplayUI!", this);
            }
        }

        if (resourceSystem != null)
        {
            if (weaponManagement != null)
            {
                // Ammo for all weapons is set up here, before UpdateWeaponCache loads the current
                // weapon's state.
                resourceSystem.InitializeAmmoForAllWeapons(weaponManagement);
            }
            else
            {
                Debug.LogError("AttackManager is missing WeaponManagement assignment in the Inspector!");
            }
        }

        UpdateWeaponCache(); // Update cache and immediately call UpdateUI()

        // These rates are energy per second. For example, a 2 s depletion gives 0.5/s and a 1 s
        // recharge gives 1/s. A zero duration gives an infinite float rate.
        beamEnergyDepletionRate = BEAM_MAX_ENERGY / beamDepletionDuration;
        beamEnergyRechargeRate = BEAM_MAX_ENERGY / beamRechargeDuration;

    }

    void Update()
    {
        // This runs on every copy, before the ownership check. Remote copies need it too, because
        // the RPC receivers and Server_ValidateShot read their currentWeapon, firePoint and
        // weaponData.
        if (weaponManagement != null && weaponManagement.currentWeaponIndex != cachedWeaponIndex)
        {
            // 무기 캐시를 갱신하기 전에 빔 중지
            if (isCurrentlyFiringBeam)
            {
                 isCurrentlyFiringBeam = false;
                 if (currentWeapon != null) currentWeapon.StopBeam(); // Stop on old weapon visually
                 photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others); // Tell others
                 if (ShootEvent.Value) ShootEvent.Value = false;
            }
            UpdateWeaponCache(); // Perform the cache update and UI refresh (which also loads state)
        }

        if (!photonView.IsMine) return; // 소유권 체크

        // A dead owner skips reload input and beam recharge.
        if (PlayerHealth.CurrentHealth <= 0) return;

        // A weapon change in progress ends any active beam on this copy and on the others.
        if (weaponManagement.IsChangingWeapon && isCurrentlyFiringBeam)
        {
            isCurrentlyFiringBeam = false;

            if (currentWeapon != null)
            {
                currentWeapon.StopBeam();
            }

            photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others);

            if (ShootEvent.Value)
            {
                ShootEvent.Value = false;
            }
        }

        HandleReloadInput(); // 장전 입력 처리
        HandleBeamEnergyAndRecharge();

    }

    // 빔 에너지 충전 처리
    private void HandleBeamEnergyAndRecharge()
    {
        if (!isBeamWeaponActive) return; // 빔 무기가 아니면 무시

        // 만약 빔을 발사 중이었다면, 충전 대기 타이머 리셋
        if (isCurrentlyFiringBeam)
        {
            // Each firing frame resets the wait timer, so the recharge delay is measured from the
            // last frame of firing.
            timeSinceBeamStopped = 0f;
            isRecharging = false; // 발사 중에는 충전 강제 중지
        }
        else
        {
            // 발사 중이 아니면 충전 대기 타이머 증가
            timeSinceBeamStopped += Time.deltaTime;
        }

        // --- 충전 시작 조건 확인 ---
        bool shouldStartRecharging = false;
        // 에너지가 가득 차지 않고, 현재 충전 중이 아닐 때만 조건 검사
        if (beamEnergy < BEAM_MAX_ENERGY && !isRecharging)
        {
            // 시나리오 1: 에너지가 완전히 비었을 때
            if (beamEnergy <= 0f)
            {
                // 지정된 '완전 비어있음 상태 대기 시간'이 지났으면 충전 시작 조건 충족
                if (timeSinceBeamStopped >= beamEmptyCooldown)
                {
                    shouldStartRecharging = true;
                }
            }
            // 시나리오 2: 에너지가 비지 않았을 때 (마지막으로 '발사 중이던' 시점으로부터 경과 시간 체크)
            else // beamEnergy > 0f (and less than max)
            {
                // 지정된 '충전 시작 지연 시간'이 지났으면 충전 시작 조건 충족
                // (timeSinceBeamStopped는 위에서 발사 중일 때는 0, 발사 중지 후 계속 증가하므로 정상 작동)
                if (timeSinceBeamStopped >= beamRechargeDelay)
                {
                    shouldStartRecharging = true;
                }
            }
        }

        // 위 조건이 충족되면 충전 시작
        if (shouldStartRecharging)
        {
             isRecharging = true; // 충전 상태 플래그 설정
        }
        // --- 충전 시작 조건 확인 끝 ---


        // --- 실제 충전 처리 ---
        if (isRecharging) // 충전 상태 플래그 확인
        {
            // 에너지 증가 (beamEnergyRechargeRate가 적용됨)
            beamEnergy = Mathf.Min(BEAM_MAX_ENERGY, beamEnergy + beamEnergyRechargeRate * Time.deltaTime);
            // 충전 완료 확인
            if (beamEnergy >= BEAM_MAX_ENERGY)
            {
                // The energy is pinned to max before the flag is cleared, so a full tank never
                // re-enters the start checks.
                beamEnergy = BEAM_MAX_ENERGY;
                isRecharging = false; // 충전 완료 시 플래그 해제
            }
            // 충전 중일 때만 UI 업데이트
            UpdateUI();
        }
        // --- 실제 충전 처리 끝 ---
    }

    private void LateUpdate()
    {
        // 로컬 플레이어가 무기를 내렸을 때 빔 강제 중지
        if (photonView.IsMine && weaponManagement != null)
        {
            bool isGunDownNow = weaponManagement.GunIsDown;

            // The stop fires only on the frame the gun goes down, not on every frame it stays
            // down.
            if (isGunDownNow && !wasGunDownLastFrame && isCurrentlyFiringBeam)
            {
                isCurrentlyFiringBeam = false;
                if (currentWeapon != null) currentWeapon.StopBeam(); // 시각 효과 중지
                photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others); // 다른 사람에게 알림

                if (ShootEvent != null && ShootEvent.Value)
                {
                    ShootEvent.Value = false; // 이벤트 발생기 상태 리셋
                }
            }
            wasGunDownLastFrame = isGunDownNow;
        }

        // 1. 발사 입력은 LateUpdate에서 처리(AnimationHandler가 Update에서 계산한 IK 값이 필요)
        Shooting();

        // 2. 빔 발사 중일 때만 '최종 조준 방향'을 한 번 계산
        if (isCurrentlyFiringBeam && isBeamWeaponActive && currentWeapon != null)
        {
            // 1) 최종 조준 방향을 이곳에서만 계산
            Vector3 aimDirection = CalculateAimDirection();

            // 2) 빔 경로(시작점~종료점)를 한 곳에서 계산
            bool hit;
            RaycastHit hitInfo;
            hit = Physics.Raycast(firePoint.position, aimDirection, out hitInfo, maxAimDistance, hittableLayers);
            Vector3 startPoint = firePoint.position;
            Vector3 endPoint = hit ? hitInfo.point : startPoint + aimDirection * maxAimDistance;
            // On a hit, the beam end is pulled back along the aim direction by beamEndOffset. On a
            // miss it ends at maxAimDistance.
            Vector3 finalBeamEndPoint = hit ? hitInfo.point - aimDirection.normalized * weaponData.beamEndOffset : endPoint; 

            // The same start and end points drive both the local beam and the RPC, so every copy
            // draws the same path.
            currentWeapon.FireBeam(startPoint, finalBeamEndPoint, hit);

            // 3) 네트워크 전송도, '동일한 계산 결과'를 사용
            if (Time.time >= nextBeamVisualUpdateTime)
            {
                // For example, a rate of 15 sends an update at most every 1/15 ≈ 0.067 s. The
                // local beam still updates every frame.
                nextBeamVisualUpdateTime = Time.time + (1f / beamVisualUpdateRate);
                // 결과(endPoint)를 그대로 보냄 → 시각효과와 네트워크 전송의 조준 위치가 일치
               photonView.RPC("RPC_FireBeam_Others", RpcTarget.Others, startPoint, finalBeamEndPoint, hit);
        }
      }
    }

    // 무기 캐시(현재 인덱스, 발사 지점, 발사 주기) 를 업데이트합니다
    private void UpdateWeaponCache()
    {
        // 이전에 선택된 무기 상태 저장
        if (resourceSystem != null && cachedWeaponIndex != -1) // Ensure resourceSystem exists and we knew the old index
        {
           // The old weapon's ammo is saved under its old index before the index changes. The
           // first call skips this because the index is still -1.
           resourceSystem.SaveCurrentWeaponState(cachedWeaponIndex); // Save before switching
        }

        cachedWeaponIndex = weaponManagement.currentWeaponIndex;
        currentWeapon = weaponManagement.GetCurrentWeapon();

        if (currentWeapon != null)
        {
            weaponData = currentWeapon.weaponData;
            firePoint = currentWeapon.firePoint;

            if (weaponData != null)
            {
                fireRate = weaponData.fireRate;

                // 새로 선택된 무기 상태를 weaponData로 불러오기
                if (resourceSystem != null)
                {
                    // Pass weaponData to LoadWeaponState
                    resourceSystem.LoadWeaponState(cachedWeaponIndex, weaponData);
                }

                weaponName = weaponData.weaponName;
                WeaponIcon = weaponData.weaponIcon;

                // Determine if this weapon is a beam weapon
                bool isBeam = (!weaponData.isProjectile && weaponData.infiniteAmmo);

                isBeamWeaponActive = isBeam; // Set internal flag
                IsBeamWeapon = isBeam;      // Set public property
                if (isBeamWeaponActive)
                {
                    // 빔 무기로 바꿀 때 빔 상태 리셋
                    beamEnergy = BEAM_MAX_ENERGY;
                    // Switching to a beam weapon refills energy. An infinite stop time means no
                    // recharge wait is pending.
                    isRecharging = false;
                    timeSinceBeamStopped = Mathf.Infinity;
                    fireButtonHeldDuration = 0f; // 수동적 리셋
                }

            }
        }
        else // No weapon selected or current weapon is null
        {
            // With no weapon, every cached value is cleared so firing paths see no fire point and
            // no data.
            weaponData = null;
            firePoint = null;
            fireRate = 0f;
            isBeamWeaponActive = false;
            IsBeamWeapon = false; // 무기 없으면 빔 아님
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        // When there is no weapon data, the reserve maximum falls back to 100.
        if (photonView.IsMine && ammoDisplay != null)
        {
            // Pass ammo info from ResourceSystem using correct properties
            int reserveMax = (weaponData != null) ? weaponData.maxAmmoReserve : 100; // 예비 탄약 최대치 (WeaponData에서 가져옴)
            int magCurrent = (resourceSystem != null) ? resourceSystem.MagazineAmmo : 0;   // ResourceSystem에서 가져옴
            int reserveCurrent = (resourceSystem != null) ? resourceSystem.ReserveAmmo : 0; // ResourceSystem에서 가져옴
            ammoDisplay.UpdateAmmo(magCurrent, reserveCurrent, reserveMax, isBeamWeaponActive, WeaponIcon, beamEnergy);
        }
    }

    void Shooting()
    {
        // --- 방어적 체크 ---
        if (photonView == null || !photonView.IsMine) return; // 소유권 없으면 실행 안 함
        // --- 죽음 체크 ---
        if (this.PlayerHealth != null && this.PlayerHealth.CurrentHealth <= 0)
        {
            if (isCurrentlyFiringBeam) // 혹시 빔 쏘다가 죽으면 발사 강제 중지
            {
                isCurrentlyFiringBeam = false;
                if (currentWeapon != null) currentWeapon.StopBeam();
                photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others);
                if (ShootEvent.Value) ShootEvent.Value = false;
            }
            return; // 죽었으면 발사 입력 및 로직 처리 중단
        }
        // --- 체크 끝 ---

        // 1) 필수 컴포넌트 확인
        if (weaponManagement == null) return;

        // 재장전 중에는 발사 불가
        if (weaponManagement.isReloading) return;

        // 2) "Stop" 상태, 총 내림 상태, 무기 변경 중이면 발사 불가
        if (StopShooting) return;
        if (weaponManagement.GunIsDown) return;
        if (weaponManagement.IsChangingWeapon) return;

        // 3) 입력 처리 로직
        if (isBeamWeaponActive)
        {
            HandleBeamShooting();
        }
        else
        {
            HandleProjectileShooting();
        }
    }

    // --- 투사체 무기 발사 로직 ---
    private void HandleProjectileShooting()
    {
        // 입력 시작 시: 샷건은 "사용 가능 여부"만 검사
        if (Input.GetKey(MenuSetting.shootKey))
        {
            // 발사 대신 → 장전 시도
            if (resourceSystem != null && !resourceSystem.CanFireProjectile())
            {
                // 예비 탄약이 남아 있으면 자동 장전
                if (resourceSystem.AutoReload && resourceSystem.ReserveAmmo > 0)
                {
                    AttemptReload();
                }
                return;
            }

            if (Time.time >= nextFireTime)
            {
                // For example, a fireRate of 10 gives a 0.1 s interval. The 0.01 floor avoids
                // dividing by zero and caps the interval at 100 s.
                nextFireTime = Time.time + (1f / Mathf.Max(0.01f, fireRate));

                // (중요) 탄약은 절대 각 펠릿에서 소모하지 말고,
                // '샷 1번'당 1발만 소모
                if (resourceSystem != null)
                {
                    // Exactly one round is used per shot, whatever the number of pellets.
                    resourceSystem.ConsumeAmmo();   // 1발만 소모
                }

                UpdateUI();

                Vector3 finalAimDirection = CalculateAimDirection();

                // Show effects locally
                ShowShotEffects(finalAimDirection);
                photonView.RPC("RPC_ShowShotEffects_Others", RpcTarget.Others, finalAimDirection);

                // 클라이언트에서 임시 충돌 이펙트
                PerformClientSideHit(finalAimDirection);

                // 서버에게 총알 발사 검증 요청
                photonView.RPC("Server_ValidateShot", RpcTarget.MasterClient, firePoint.position, finalAimDirection, PhotonNetwork.Time);
            }

            // ShootEvent stays true for as long as the key is held, including the frames spent
            // waiting on the fire interval.
            if (!ShootEvent.Value) ShootEvent.Value = true;
        }

        if (Input.GetKeyUp(MenuSetting.shootKey))
        {
            // ShootEvent 해제
            ShootEvent.Value = false;
        }
    }

    // --- 빔 무기 발사 로직---
    private void HandleBeamShooting()
    {

        if (Input.GetKey(MenuSetting.shootKey)) // 빔 무기 발사 버튼
        {
            // The hold time keeps growing while the beam is blocked by recharging or an empty
            // tank. It is reset only when the button is released.
            fireButtonHeldDuration += Time.deltaTime;

            // 빔 발사 조건: 버튼 누른 시간 유지 + 에너지 있음 + 충전 중 아님
            if (fireButtonHeldDuration >= beamFireHoldTime && beamEnergy > 0 && !isRecharging)
            {
                isCurrentlyFiringBeam = true; // Set firing state ON
                // For example, with beamDepletionDuration = 2 the rate is 0.5 per second, so full
                // energy lasts 2 seconds of holding.
                beamEnergy = Mathf.Max(0, beamEnergy - beamEnergyDepletionRate * Time.deltaTime);
                UpdateUI(); // Update UI while firing

                // 지속적인 대미지 판정 요청
                if (Time.time >= nextFireTime)
                {
                    // Beam damage checks are throttled by the weapon's fireRate, the same way
                    // projectile shots are.
                    nextFireTime = Time.time + (1f / Mathf.Max(0.01f, fireRate));
                    Vector3 finalAimDirection = CalculateAimDirection();
                    photonView.RPC("Server_ValidateShot", RpcTarget.MasterClient, firePoint.position, finalAimDirection, PhotonNetwork.Time);
                }

                if (!ShootEvent.Value) ShootEvent.Value = true;
            }
            // If holding but conditions not met (e.g., charging), do nothing.

            if (isCurrentlyFiringBeam && beamEnergy <= 0)
            {
                isCurrentlyFiringBeam = false; // Set firing state OFF
                currentWeapon.StopBeam(); // Stop visual beam
                photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others); // Tell others to stop
                if (ShootEvent.Value) { ShootEvent.Value = false; }
                return; // Stop processing if out of energy
            }

        }
        else // Fire button NOT pressed
        {
            fireButtonHeldDuration = 0f; // 버튼에서 손 떼면 타이머 리셋
            // (충전 로직은 HandleBeamEnergyAndRecharge에서 처리)
            if (isCurrentlyFiringBeam) // But was firing?
            {
                isCurrentlyFiringBeam = false; // Set firing state OFF
                currentWeapon.StopBeam(); // Stop visual beam
                photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others); // Tell others to stop
                if (ShootEvent.Value) { ShootEvent.Value = false; }
            }
        }

    }

    // 장전 입력을 처리하는 함수
    private void HandleReloadInput()
    {
        // 로컬 플레이어가 아니면 실행 안 함
        if (!photonView.IsMine) return;

        // 설정된 재장전 키 입력 확인
        if (Input.GetKeyDown(MenuSetting.reloadKey))
        {
            AttemptReload();
        }
    }

    // 실제 장전 시도 로직
    private void AttemptReload()
    {
        // 현재 무기 없거나 이미 장전 중이면 중단
        if (currentWeapon == null || weaponManagement.isReloading) return;

        // 자원 시스템 확인
        if (resourceSystem != null && resourceSystem.CanReload())
        {
            // 장전 시작 (코루틴 호출)
            resourceSystem.StartReload(currentWeapon, weaponData.reloadTime, () => {
                // Runs once the reload finishes, so the display shows the refilled magazine.
                UpdateUI(); // 장전 완료 후 UI 업데이트 (콜백)
            });
        }
    }


    // 클라이언트에서 예측하는 로직 (효과만 표시)
    private void PerformClientSideHit(Vector3 aimDirection)
    {
        if (firePoint == null || weaponData == null) return;

        RaycastHit hit;
        if (Physics.Raycast(firePoint.position, aimDirection, out hit, maxAimDistance, hittableLayers))
        {
            // Only a Hitbox or a PlayerHealth parent counts as a player here. Player hits play no
            // hit sound in ShowHitEffect.
            bool isPlayer = hit.collider.GetComponent<Hitbox>() != null || hit.collider.GetComponentInParent<PlayerHealth>() != null;
            ShowHitEffect(hit.point, hit.normal, isPlayer);
        }
    }

    // 샷 이펙트를 보여주는 함수
    private void ShowShotEffects(Vector3 aimDirection)
    {
        // Projectiles (like Revolver) don't have continuous beam visuals managed here
        if (weaponData == null || firePoint == null) return;

        // --- Projectile-specific effects ---
        if (weaponData.isProjectile)
        {
            // Only run for projectiles - use null check for prefab
            if (weaponData.bulletPrefab == null)
            {
                return;
            }

            // === BotBulletPool에서 총알 가져오기 ===
            GameObject bulletObj = BotBulletPool.Instance.GetBullet(weaponData.bulletPrefab);

            // The pool may return null, and then no bullet is shown.
            if (bulletObj == null) // Pool이 가득 찼거나 오류 발생 시
            {
                return;
            }

            // 총알 위치/방향/속성 설정
            bulletObj.transform.position = firePoint.position;
            // The position is set before activation so the bullet does not appear at its old
            // pooled position.
            bulletObj.SetActive(true); // 풀에서 가져온 객체는 비활성화 상태이므로 활성화

            // 총알 컴포넌트 초기화
            Bullet bulletComponent = bulletObj.GetComponent<Bullet>();
            if (bulletComponent != null)
            {
                bulletComponent.SetShooter(photonView.Owner);
                bulletComponent.SetDirection(aimDirection);
            }
        }
        // --------------------------

        if (currentWeapon != null)
        {
            currentWeapon.PlayFireEffects();
        }
    }

    // 충돌 이펙트를 보여주는 함수
    private void ShowHitEffect(Vector3 position, Vector3 normal, bool isPlayer)
    {
        // 사운드 효과
        if (AudioManager.Instance != null && weaponData != null && weaponData.hitSound != null)
        {
            // The hit sound plays only on non-player hits, audible to half of maxDistance. For
            // example, 40 gives 20.
            if (!isPlayer)
            {
                float maxHearingDistance = weaponData.maxDistance * 0.5f;

                // Pass min/max distance to AudioManager
                AudioManager.Instance.PlaySound(weaponData.hitSound, position, weaponData.soundVolume, weaponData.minDistance, maxHearingDistance);
            }
        }

        // 충돌 이펙트 시각 효과
        if (BotBulletPool.Instance != null && weaponData != null && weaponData.hitEffectPrefab != null)
        {
            // Get hit effect object from the pool
            GameObject hitEffectObj = BotBulletPool.Instance.GetBullet(weaponData.hitEffectPrefab);

            if (hitEffectObj != null) // Check if pool returned an object
            {
                // Set Position
                hitEffectObj.transform.position = position;
                hitEffectObj.SetActive(true);

                // Initialize HitEffect
                HitEffect hitEffectComponent = hitEffectObj.GetComponent<HitEffect>();
                if (hitEffectComponent != null)
                {
                    hitEffectComponent.SetHitData(position, normal);
                }
            }
        }
    }

    // --- RPC RECEIVERS ---
    [PunRPC]
    private void RPC_ShowShotEffects_Others(Vector3 aimDirection)
    {
        // The remote copy draws the shot from its own cached fire point and weapon data.
        ShowShotEffects(aimDirection);
    }

    [PunRPC]
    private void RPC_FireBeam_Others(Vector3 start, Vector3 end, bool hit)
    {
        if (currentWeapon != null)
        {
            currentWeapon.FireBeam(start, end, hit);
        }
    }

    [PunRPC]
    private void RPC_StopBeam_Others()
    {
        if (currentWeapon != null)
        {
            currentWeapon.StopBeam();
        }
    }
    // --- END RPC RECEIVERS ---

    // 화면 중앙 레이캐스트를 이용한 조준 벡터 계산 함수(마우스로 조준하는 것처럼)
    private Vector3 CalculateAimDirection()
    {
        if (firePoint == null)
        {
             Debug.LogError("Fire Point is not cached.");
             // Without a fire point there is no muzzle to aim from, so the camera's forward vector
             // is returned.
             return mainCamera.transform.forward;
        }

        // 1) 카메라 중앙으로부터 Ray를 만든다
        Ray rayFromCamera = mainCamera.ViewportPointToRay(screenCenter);

        RaycastHit hit;
        Vector3 aimPoint;
        // A zero aimCalculationLayers mask means none was set, so aiming falls back to
        // hittableLayers.
        LayerMask layersToUseForAiming = (aimCalculationLayers.value != 0) ? aimCalculationLayers : hittableLayers;

        // 2) 최대거리 내에서 Ray를 쏴본다
        if (Physics.Raycast(rayFromCamera, out hit, maxAimDistance, layersToUseForAiming))
        {
            // 히트했다면 → hit.point가 곧 조준점
            aimPoint = hit.point;
            // Close hits (under 6 units) aim at the far end of the camera ray instead. For
            // example, a wall 2 units ahead with the muzzle offset from the camera would otherwise
            // swing the direction sharply sideways.
            if (hit.distance < 6.0f) 
            {
                // ★ '화면 중앙' 레이의 최대 거리 지점까지 총구에서 방향 계산
                // 가까운 물체에 맞았을 때 카메라와 총구의 위치 차이로 방향이 크게 틀어지는 것을 막음
                return (rayFromCamera.origin + rayFromCamera.direction * maxAimDistance - firePoint.position).normalized;
            }
            
        }
        else
        {
            // 히트가 없으면 → maxAimDistance 지점을 조준점으로
            aimPoint = rayFromCamera.origin + rayFromCamera.direction * maxAimDistance;
        }

        // 3) 이제 '조준점(aimPoint)'와 '총구(firePoint)' 사이의 방향(벡터)을 구한다
        //    여기서부터는 "총구 → 조준점"이 궤도
        return (aimPoint - firePoint.position).normalized;
    }

    //서버 역할을 하는 부분
    [PunRPC]
    private void Server_ValidateShot(Vector3 firePointPosition, Vector3 aimDirection, double fireTimestamp, PhotonMessageInfo info)
    {
        // --- Store the timestamp, no later than now and no earlier than maxRewindTime ago ---
        double clientFireTime = Math.Max(PhotonNetwork.Time - maxRewindTime, Math.Min(fireTimestamp, PhotonNetwork.Time));
        // --------------------------

        // A shot that starts far from where this copy of the shooter holds its gun is refused.
        if (firePoint == null || Vector3.Distance(firePointPosition, firePoint.position) > maxFireOriginOffset) return;

        // The set is copied up front so the loops below work on one fixed set of players while
        // transforms are moved.
        var allPlayers = PlayerHistory.AllPlayers.ToArray();
        Dictionary<PlayerHistory, Vector3> originalPositions = new Dictionary<PlayerHistory, Vector3>();

        // === REWIND STEP (Uses clientFireTime) ===
        foreach (var playerHistory in allPlayers)
        {
            // The shooter is left where it is and is not stored. Only the players that were moved
            // are in originalPositions, and all of them are restored.
            if (playerHistory.photonView.Owner != info.Sender)
            {
                originalPositions[playerHistory] = playerHistory.transform.position;
                PlayerState pastState = playerHistory.GetStateAtTime(clientFireTime); // Use clientFireTime
                playerHistory.transform.position = pastState.position;
            }
        }
        // Moved transforms are not seen by raycasts until they are synced, so this must stay
        // between the rewind and RaycastAll.
        Physics.SyncTransforms();

        // Team Check Prep
        object senderTeamObj;
        bool senderHasTeam = info.Sender.CustomProperties.TryGetValue("team", out senderTeamObj);

        // Raycast Logic
        LayerMask layersToHit = hittableLayers | (1 << LayerMask.NameToLayer("FriendlyShield")) | (1 << LayerMask.NameToLayer("EnemyShield"));
        RaycastHit[] hits = Physics.RaycastAll(firePointPosition, aimDirection, maxAimDistance, layersToHit);
        // RaycastAll returns hits in no particular order. Sorting by distance makes the loop below
        // pick the nearest blocker.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        bool primaryHitFound = false;
        RaycastHit primaryHit = new RaycastHit();
        // The first hit that counts stops the scan. A shield counts unless it has no owner or its
        // owner shares the sender's team; such shields are passed through. Any other collider
        // always counts.
        foreach (RaycastHit hit in hits)
        {
            ShieldLayerController shieldLayer = hit.collider.GetComponentInParent<ShieldLayerController>();
            if (shieldLayer != null)
            {
                var ownerPV = shieldLayer.GetComponent<PhotonView>();
                if (ownerPV == null || ownerPV.Owner == null) continue;

                object ownerTeamObj;
                bool ownerHasTeam = ownerPV.Owner.CustomProperties.TryGetValue("team", out ownerTeamObj);
                // Both team values must exist and compare equal through Equals for the shield to
                // be treated as friendly.
                if (senderHasTeam && ownerHasTeam && senderTeamObj.Equals(ownerTeamObj)) continue;

                primaryHitFound = true;
                primaryHit = hit;
                break; // Shield consumes hit
            }
            else
            {
                primaryHitFound = true;
                primaryHit = hit;
                break; // Environment or Player consumes hit
            }
        }
        // ===================

        // === RESTORE STEP ===
        foreach (var kvp in originalPositions)
        {
            kvp.Key.transform.position = kvp.Value;
        }

        // === FINAL DAMAGE APPLICATION ===
        if (primaryHitFound)
        {
            // Unlike the client-side check, a BotHealth parent also counts as a player hit here.
            bool isPlayerHit_Final = primaryHit.collider.GetComponent<Hitbox>() != null ||
                                     primaryHit.collider.GetComponentInParent<PlayerHealth>() != null ||
                                     primaryHit.collider.GetComponentInParent<BotHealth>() != null;

            // Sent to everyone, including the shooter, whose Client_ShowHitEffect skips it because
            // it already showed its own predicted effect.
            photonView.RPC("Client_ShowHitEffect", RpcTarget.All, primaryHit.point, primaryHit.normal, info.Sender.ActorNumber, isPlayerHit_Final);

            Hitbox hitbox = primaryHit.collider.GetComponent<Hitbox>();
            if (hitbox != null)
            {
                if (hitbox.playerHealth != null)
                {
                    PhotonView targetPV = hitbox.playerHealth.GetComponent<PhotonView>();
                    // A hit on the shooter's own hitbox deals no damage.
                    if (targetPV != null && targetPV.Owner != info.Sender)
                    {
                         object senderTeamCheck;
                         bool senderHasTeamCheck = info.Sender.CustomProperties.TryGetValue("team", out senderTeamCheck);
                         object targetTeam;
                         bool targetHasTeam = targetPV.Owner.CustomProperties.TryGetValue("team", out targetTeam);

                         // Damage applies unless both players have a team and the teams are equal.
                         // A missing team on either side always allows damage.
                         if (!senderHasTeamCheck || !targetHasTeam || !senderTeamCheck.Equals(targetTeam))
                         {
                             // Read from the master's copy of the target's health. Only live
                             // targets get the hit marker and the damage RPC.
                             if (hitbox.playerHealth.CurrentHealth > 0)
                             {
                                photonView.RPC("Client_ConfirmHit", info.Sender);
                                 // The damage is sent only to the target's owner, who applies it
                                 // on its own copy.
                                 targetPV.RPC("TakeDamage", targetPV.Owner, weaponData.damage, weaponData.weaponName, info.Sender);
                             }
                         }
                    }
                }
                else if (hitbox.botHealth != null)
                {
                    // <<< 봇 히트 처리 로직 >>>
                    photonView.RPC("Client_ConfirmHit", info.Sender); // 히트 마커는 먼저 표시

                    // ★★★ 서버에서 직접 봇 데미지 ★★★
                    hitbox.botHealth.TakeDamage(weaponData.damage, weaponData.weaponName);

                    // 사망 확인 (Master Client에서만 책임지도록 유지 - 중복 방지)
                    if (hitbox.botHealth.CurrentHealth <= 0) // TakeDamage 직후 체력으로 확인
                    {
                        // 킬 메시지 RPC 전송
                        string killedBotName = !string.IsNullOrEmpty(hitbox.botHealth.uniqueBotName) ? hitbox.botHealth.uniqueBotName : "Bot";
                        // This object's ViewID is the shooter's view, because the RPC was called
                        // on the shooter's PhotonView.
                        photonView.RPC("RPC_BroadcastPlayerKilledBot", RpcTarget.All,
                                    info.Sender.ActorNumber, // 킬러 Actor 번호
                                    photonView.ViewID,       // 킬러 ViewID
                                    killedBotName,           // 사망한 봇 이름
                                    weaponData.weaponName);  // 무기 이름
                    }
                }
            }
        }
    }

    // 서버가 레이캐스트로 히트를 판정했으면 실행될 클라이언트 부분
    [PunRPC]
    private void Client_ConfirmHit()
    {
        if (HitMarkerUI.Instance != null)
        {
            HitMarkerUI.Instance.ShowHitMarker();
        }
    }

    [PunRPC]
    private void Client_ConfirmKill()
    {
        if (HitMarkerUI.Instance != null)
        {
            HitMarkerUI.Instance.ShowKillMarker();
        }
        if (PlayersInfoManager.Instance != null)
        {
            PlayersInfoManager.Instance.AddKill();
        }
    }

    // 서버가 확인한 총알 충돌/빔 충돌 효과를 모든 클라이언트에게 전송
    [PunRPC]
    private void Client_ShowHitEffect(Vector3 position, Vector3 normal, int shooterActorNumber, bool isPlayer)
    {
        // 만약 이 클라이언트가 총을 쏜 바로 그 플레이어라면,
        // 서버로부터 온 RPC를 무시합니다. (이미 로컬에서 효과를 표시했기 때문)
        if (PhotonNetwork.LocalPlayer.ActorNumber == shooterActorNumber)
        {
            // 이 RPC는 총을 쏘지 않은 다른 클라이언트들을 위한 것입니다.
            return;
        }

        // 위치와 법선 정보를 직접 받음
        ShowHitEffect(position, normal, isPlayer);
    }

    // 각 무기에서 firePoint를 설정하고 시각화
    private void OnDrawGizmosSelected()
    {
        if (firePoint != null && mainCamera != null)
        {
            Ray ray = mainCamera.ViewportPointToRay(screenCenter);
            Gizmos.color = Color.blue;
            Gizmos.DrawRay(ray.origin, ray.direction * maxAimDistance);

            Gizmos.color = Color.red;
            Gizmos.DrawRay(firePoint.position, firePoint.forward * 5f);
        }
    }

    public void SetStopShooting(bool stop)
    {
        StopShooting = stop;
        // The throwing state in WeaponManagement follows StopShooting.
        weaponManagement.isthrowing = stop; // 무기 클래스에도 상태 전달

        // 만약 발사를 멈추는 상태라면, 빔 무기도 강제로 중지
        if (stop && isCurrentlyFiringBeam)
        {
            isCurrentlyFiringBeam = false;
            if (currentWeapon != null) currentWeapon.StopBeam();
            photonView.RPC("RPC_StopBeam_Others", RpcTarget.Others);
            if (ShootEvent.Value) ShootEvent.Value = false;
        }
    }

    // 봇 사망 확인 RPC
    [PunRPC]
    private void Client_ConfirmBotKill(string weaponNameUsed)
    {
        if (HitMarkerUI.Instance != null) { HitMarkerUI.Instance.ShowKillMarker(); }
        if (PlayersInfoManager.Instance != null) { PlayersInfoManager.Instance.AddKill(); }

        DisplayUI displayUI = FindObjectOfType<DisplayUI>();
        if (displayUI != null)
        {
            string localPlayerName = $"<color=#73CFF5>{PhotonNetwork.LocalPlayer.NickName}</color>";
            string botName = $"<color=#EC6161>Bot</color>";
            displayUI.ShowKillLog(localPlayerName, botName, WeaponIcon, weaponNameUsed);
        }
    }

    // 킬 브로드캐스트 RPC
    [PunRPC]
    private void RPC_BroadcastPlayerKilledBot(int killerActorNumber, int killerViewID, string deadBotName, string weaponNameUsed)
    {
        // Returns null when the killer is no longer in the room, and the whole broadcast is then
        // skipped.
        Photon.Realtime.Player killerPlayer = PhotonNetwork.CurrentRoom.GetPlayer(killerActorNumber);
        if (killerPlayer == null) return; // 킬러 찾기 실패

        // --- 킬러 로컬 처리 ---
        if (killerPlayer.IsLocal)
        {
            if (HitMarkerUI.Instance != null) HitMarkerUI.Instance.ShowKillMarker();
            if (PlayersInfoManager.Instance != null)
            {
                 PlayersInfoManager.Instance.AddKill();
                 // ★★★ 로컬 봇 데스 카운트 업데이트 ★★★
                 PlayersInfoManager.Instance.AddBotDeath(deadBotName); // deadBotName 사용
            }
            if (DeathmatchController.Instance != null) DeathmatchController.Instance.RegisterLocalKill();
        }

        // --- 팀 킬 처리 (Master Client 전용) ---
        if (PhotonNetwork.IsMasterClient && killerPlayer.CustomProperties.TryGetValue("team", out object teamIdObj))
        {
            // The team property must be a boxed int. Unboxing any other type throws.
            int killingTeam = (int)teamIdObj;
            if (DeathmatchController.Instance != null) DeathmatchController.Instance.AddKillToTeam(killingTeam);
        }

        // --- 모든 클라이언트: Kill Log 표시 ---
        DisplayUI displayUI = FindObjectOfType<DisplayUI>();
        if (displayUI != null)
        {
            string killerName = $"<color=#73CFF5>{killerPlayer.NickName}</color>";
            string victimName = $"<color=#EC6161>{deadBotName}</color>"; // ★★★ deadBotName 직접 사용 ★★★
            Sprite killerWeaponIcon = null;
            // Returns null when the killer's view no longer exists, and the kill log then shows no
            // icon.
            PhotonView killerView = PhotonView.Find(killerViewID); // ViewID 사용 유지
            if (killerView != null)
            {
                PlayerInfo killerInfo = killerView.GetComponent<PlayerInfo>();
                if (killerInfo != null) killerWeaponIcon = killerInfo.weaponIcon;
            }
            displayUI.ShowKillLog(killerName, victimName, killerWeaponIcon, weaponNameUsed);
        }

        
    }
}
