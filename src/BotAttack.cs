/*
 * Fires pooled bullets from a bot at a target, keeping a magazine count and running a timed
 * reload. TryShoot is the entry point. On an empty magazine it starts a reload. Otherwise it
 * checks the cooldown, flashes the muzzle, plays the shot sound, takes a bullet from
 * BotBulletPool, aims it and hands damage and shooter name to BotBullet. StartReload drops both
 * rigs to zero, raises the reload animator layer and starts ReloadRoutine and ReloadSoundRoutine,
 * and ReloadRoutine blends the rigs back before refilling ammo. OnDisable stops the flash, reload,
 * rig-blend and sound coroutines and restores the ready state.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;
using System.Collections;

[RequireComponent(typeof(SimpleBotController))]
public class BotAttack : MonoBehaviour
{
    [Header("Shooting Settings")]
    public GameObject bulletPrefab;
    public Transform muzzlePoint;
    /// <summary>
    /// Maximum random pitch and yaw added to each shot, in degrees; 3 gives each axis an offset in
    /// the range -3 to 3.
    /// </summary>
    public float shootInaccuracy = 3f;
    [Tooltip("How much the bullet trajectory relies on the physical gun barrel vs perfect math aim " +
             "(0 = perfect math, 1 = strict barrel forward). Keep at 0 for reliable hits — the animation " +
             "rig never perfectly aligns the barrel with the target.")]
    [Range(0f, 1f)]
    public float barrelAlignmentWeight = 0f;

    [Tooltip("Distance where bot shoots straight forward instead of aiming at target")]
    public float closeRangeThreshold = 8f;

    [Header("Bot Data")]
    public BotInfoSO botInfo;

    public Rig lookDownRig;

    [Header("Reload Settings")]
    public int magazineSize = 30;
    public float reloadDuration = 3f;

    [Header("Animation Rigging")]
    [Tooltip("Assign the Rig component here (weight 0=off, 1=on)")]
    public Rig rig;
    /// <summary>
    /// Animator layer set to weight 1 during a reload and to 0 at Start, at reload end and on
    /// disable.
    /// </summary>
    public int reloadLayerIndex = 3;
    public string reloadTriggerName = "Reload";

    public float secondReloadSoundDelay = 1.5f;

    public float reloadSoundDelayStart = 0.2f;
    public float reloadSoundDelayNext = 0.48f;

    [Tooltip("Time to smoothly blend rig weight back to 1")]
    public float rigBlendDuration = 0.4f;

    [Header("Muzzle Flash")]
    public GameObject muzzleFlashObject;
    public float flashDuration = 0.05f;
    public bool randomFlashRotation = true;

    [Header("Timing")]
    public float fireRate = 0.5f;

    /// <summary>
    /// Earliest Time.time at which CanShoot allows the next shot; it advances only after a bullet
    /// is actually launched.
    /// </summary>
    private float nextFireTime;
    private SimpleBotController controller;
    private Animator animator;

    private Coroutine flashCoroutine;
    private Coroutine reloadCoroutine;
    private Coroutine rigBlendCoroutine;
    private Coroutine soundDelayCoroutine;
    private Coroutine soundRoutine;

    /// <summary>
    /// Decremented per launched bullet and refilled only at the end of ReloadRoutine, so a reload
    /// cut short by OnDisable leaves it at zero and the next empty-magazine TryShoot starts the
    /// reload again.
    /// </summary>
    private int currentAmmo;
    private bool isReloading;

    /// <summary>
    /// The Animator is fetched from this GameObject, so without one StartReload never runs.
    /// </summary>
    private void Start()
    {
        controller = GetComponent<SimpleBotController>();
        animator = GetComponent<Animator>();

        currentAmmo = magazineSize;

        if (rig != null)
        {
            rig.weight = 1f;
        }

        if (lookDownRig != null)
        {
            lookDownRig.weight = 1f;
        }

        if (animator != null)
        {
            animator.SetLayerWeight(reloadLayerIndex, 0f);
        }

        if (muzzleFlashObject != null)
        {
            muzzleFlashObject.SetActive(false);
        }
    }

    public bool CanShoot()
    {
        // Ammo is not checked here, so an empty magazine can still report true.
        return Time.time >= nextFireTime && !isReloading;
    }

    public void TryShoot(Transform target)
    {
        // The default aim point is 1.4 units above the target's pivot.
        TryShoot(target, Vector3.up * 1.4f);
    }

    public void TryShoot(Transform target, Vector3 aimOffset)
    {
        if (target == null || bulletPrefab == null) return;

        // An empty magazine spends this call starting a reload instead of firing. With no
        // Animator, StartReload returns at once, so every call lands here again and the bot never
        // fires.
        if (currentAmmo <= 0 && !isReloading)
        {
            StartReload();
            return;
        }

        if (!CanShoot()) return;

        // Falls back to the controller's eyePosition when no muzzle is assigned; with neither,
        // nothing fires.
        Transform firePoint = muzzlePoint != null ? muzzlePoint : controller.eyePosition;
        if (firePoint == null) return;

        // Flash and shot sound come before the bullet is fetched, so they play even when the pool
        // is absent or returns null; in that case ammo and cooldown stay unchanged.
        TriggerMuzzleFlash();

        // Play shoot sound
        GetComponent<BotSoundManager>()?.PlayShootSound();

        GameObject bulletObj = BotBulletPool.Instance?.GetBullet(bulletPrefab);

        if (bulletObj != null)
        {
            // Compute perfect math aim
            float distanceToTarget = Vector3.Distance(firePoint.position, target.position);
            Vector3 mathAim = (target.position + aimOffset - firePoint.position).normalized;

            Vector3 baseDirection;
            // Example: weight 0.5 at 20 units with threshold 8 slerps halfway between the computed
            // aim and the muzzle's forward; the same shot at 5 units uses the computed aim alone.
            if (barrelAlignmentWeight <= 0f || distanceToTarget < closeRangeThreshold)
            {
                // No barrel weighting or close range: use the perfect math aim
                baseDirection = mathAim;
            }
            else
            {
                // Long range: blend toward barrel direction (unreliable)
                baseDirection = Vector3.Slerp(mathAim, firePoint.forward, barrelAlignmentWeight).normalized;
            }

            // Add inaccuracy spread
            if (shootInaccuracy > 0f)
            {
                // Euler angles turn about the world X and Y axes, so this jitters pitch and yaw by
                // up to shootInaccuracy degrees each, after any barrel blend.
                baseDirection = Quaternion.Euler(
                    Random.Range(-shootInaccuracy, shootInaccuracy),
                    Random.Range(-shootInaccuracy, shootInaccuracy),
                    0f
                ) * baseDirection;
            }

            bulletObj.transform.position = firePoint.position;
            bulletObj.transform.rotation = Quaternion.LookRotation(baseDirection);
            // Position and rotation are set before activation so the bullet's first Update starts
            // at the muzzle.
            bulletObj.SetActive(true);

            BotBullet bullet = bulletObj.GetComponent<BotBullet>();
            if (bullet != null)
            {
                bullet.SetDirection(baseDirection);
                // Damage, name and origin are written only when botInfo is assigned; otherwise the
                // reused bullet keeps the values it last carried.
                if (botInfo != null)
                {
                    // Prefer the bot's unique name over the name from its bot data.
                    BotHealth myHealth = GetComponent<BotHealth>();
                    bullet.damage = botInfo.damage;
                    bullet.botName = (myHealth != null && !string.IsNullOrEmpty(myHealth.uniqueBotName))
                        ? myHealth.uniqueBotName
                        : botInfo.botName;
                    bullet.fireOrigin = firePoint.position;
                }
            }

            currentAmmo--;
            nextFireTime = Time.time + fireRate;
        }
    }

    private void StartReload()
    {
        // The isReloading guard keeps repeated empty-magazine calls from restarting the animation
        // and coroutines.
        if (isReloading || animator == null) return;
        isReloading = true;

        // Cancel any running rig blend so it doesn't fight with the reload rig override
        if (rigBlendCoroutine != null)
        {
            StopCoroutine(rigBlendCoroutine);
        }

        // Both rigs stay at zero until ReloadRoutine blends them back, 0.7 s before the reload
        // ends.
        if (rig != null)
        {
            rig.weight = 0f;
        }

        if (lookDownRig != null)
        {
            lookDownRig.weight = 0f;
        }

        animator.SetTrigger(reloadTriggerName);

        animator.SetLayerWeight(reloadLayerIndex, 1f);

        BotSoundManager soundManager = GetComponent<BotSoundManager>();
        if (soundManager != null)
        {
            // Any earlier sound sequence is stopped so the reload clips are not doubled.
            if (soundRoutine != null) StopCoroutine(soundRoutine);
            soundRoutine = StartCoroutine(ReloadSoundRoutine(soundManager));
        }

        if (reloadCoroutine != null) StopCoroutine(reloadCoroutine);
        reloadCoroutine = StartCoroutine(ReloadRoutine());
    }

    /// <summary>
    /// With reloadDuration 3, the rigs start blending back at 2.3 s over rigBlendDuration (0.4 s by
    /// default), then ammo refills and the layer clears at 3.0 s. The 0.7 s split is fixed, so a
    /// reloadDuration under 0.7 makes the first wait end almost at once.
    /// </summary>
    private IEnumerator ReloadRoutine()
    {
        yield return new WaitForSeconds(reloadDuration - 0.7f);

        if (rig != null || lookDownRig != null)
        {
            // The handle is kept so StartReload and OnDisable can stop this blend.
            rigBlendCoroutine = StartCoroutine(BlendRigsWeight(0f, 1f, rigBlendDuration));
        }

        yield return new WaitForSeconds(0.7f);

        currentAmmo = magazineSize;

        if (animator != null)
        {
            animator.SetLayerWeight(reloadLayerIndex, 0f);
            // Clearing the trigger stops a leftover Reload trigger from firing the animation
            // later.
            animator.ResetTrigger(reloadTriggerName);
        }

        isReloading = false;
    }

    /// <summary>
    /// Lerp clamps its factor, so an overshooting last frame still lands on endWeight; a zero
    /// duration skips the loop and the final assignments set endWeight directly.
    /// </summary>
    private IEnumerator BlendRigsWeight(float startWeight, float endWeight, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Lerp(startWeight, endWeight, elapsed / duration);

            if (rig != null)
            {
                rig.weight = t;
            }

            if (lookDownRig != null)
            {
                lookDownRig.weight = t;
            }

            yield return null;
        }

        if (rig != null)
        {
            rig.weight = endWeight;
        }

        if (lookDownRig != null)
        {
            lookDownRig.weight = endWeight;
        }
    }

    /// <summary>
    /// Restores the same state as Start, except that the magazine keeps its current count.
    /// </summary>
    private void OnDisable()
    {
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        if (reloadCoroutine != null) StopCoroutine(reloadCoroutine);
        if (rigBlendCoroutine != null) StopCoroutine(rigBlendCoroutine);
        if (soundRoutine != null) StopCoroutine(soundRoutine);

        // The reload routine was stopped, so allow a new reload once re-enabled
        isReloading = false;

        if (animator != null)
        {
            animator.SetLayerWeight(reloadLayerIndex, 0f);
            animator.ResetTrigger(reloadTriggerName);
        }

        if (rig != null)
        {
            rig.weight = 1f;
        }

        if (lookDownRig != null)
        {
            lookDownRig.weight = 1f;
        }

        if (muzzleFlashObject != null)
        {
            muzzleFlashObject.SetActive(false);
        }
    }

    private IEnumerator MuzzleFlashRoutine()
    {
        muzzleFlashObject.SetActive(true);

        if (randomFlashRotation)
        {
            // Rotate adds to the previous roll, so each shot turns the flash further by a random
            // amount.
            muzzleFlashObject.transform.Rotate(0f, 0f, Random.Range(0f, 360f), Space.Self);
        }

        yield return new WaitForSeconds(flashDuration);

        muzzleFlashObject.SetActive(false);
    }

    private void TriggerMuzzleFlash()
    {
        if (muzzleFlashObject == null) return;

        // Restarting the routine on every shot keeps the flash lit until flashDuration after the
        // latest shot.
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        flashCoroutine = StartCoroutine(MuzzleFlashRoutine());
    }

    public int GetCurrentAmmo() => currentAmmo;
    public bool IsReloading() => isReloading;

    /// <summary>
    /// Default delays play the start clip at 0.2 s and the end clip at 0.68 s after the reload
    /// begins; a zero or negative delay skips its wait.
    /// </summary>
    private IEnumerator ReloadSoundRoutine(BotSoundManager soundManager)
    {
        // First sound with its own delay
        if (reloadSoundDelayStart > 0f)
        {
            yield return new WaitForSeconds(reloadSoundDelayStart);
        }

        soundManager.PlayReloadStartSound();

        // Second sound with its configured delay
        if (reloadSoundDelayNext > 0f)
        {
            yield return new WaitForSeconds(reloadSoundDelayNext);
        }

        soundManager.PlayReloadEndSound();
    }
}
