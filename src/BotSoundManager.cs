/*
 * Plays the bot's sounds as 3D clips through the shared AudioManager, choosing a random clip from
 * the matching list each time. Footsteps are checked every frame from the NavMeshAgent's
 * horizontal speed. Other components call the public Play methods for weapon, body and damage
 * events. Every sound goes through PlayRandomClip, which also sets how far each sound carries.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
public class BotSoundManager : MonoBehaviour
{
    [Header("Dependencies")]
    private UnityEngine.AI.NavMeshAgent agent;

    [Header("Weapon Sounds")]
    public List<AudioClip> shootSounds;
    public List<AudioClip> reloadStartSounds;
    public List<AudioClip> reloadEndSounds;
    [Range(0f, 1f)] public float weaponVolume = 0.8f;

    [Header("Footsteps")]
    public List<AudioClip> walkSounds;
    public List<AudioClip> runSounds;
    public float walkStepInterval = 0.5f;
    public float runStepInterval = 0.3f;
    public float velocityThreshold = 0.1f;
    [Range(0f, 1f)] public float footstepVolume = 0.5f;

    [Header("Body Sounds")]
    public List<AudioClip> landSounds;
    public List<AudioClip> throwSounds;
    [Range(0f, 1f)] public float bodyVolume = 0.7f;

    [Header("Damage / Pain")]
    public List<AudioClip> takeDamageSounds;
    public List<AudioClip> deathSounds;
    [Range(0f, 1f)] public float damageVolume = 1f;

    /// <summary>
    /// Speeds at or above this select the run clips and run interval; the Inspector does not show
    /// it.
    /// </summary>
    private float sprintThreshold = 4f;
    /// <summary>
    /// Horizontal distance covered since the last footstep, in world units.
    /// </summary>
    private float stepCycle = 0f;

    private void Awake()
    {
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
    }

    private void Update()
    {
        HandleFootsteps();
    }

    private void HandleFootsteps()
    {
        // Vertical velocity is dropped, so only ground movement counts toward steps.
        Vector3 horizontalVelocity = new Vector3(agent.velocity.x, 0, agent.velocity.z);
        float currentSpeed = horizontalVelocity.magnitude;

        if (currentSpeed > velocityThreshold)
        {
            bool isRunning = currentSpeed >= sprintThreshold;
            var clips = isRunning ? runSounds : walkSounds;
            // Intervals are distances, not times: walking is 0.5 × 4 = 2 units per step and
            // running is 0.3 × 8 = 2.4 units. Walking at 2 units/s therefore plays one step per
            // second.
            float interval = isRunning ? runStepInterval * 8f : walkStepInterval * 4f;

            stepCycle += currentSpeed * Time.deltaTime;
            if (stepCycle >= interval)
            {
                PlayRandomClip(clips, footstepVolume, 12f);
                // Resetting to zero, rather than subtracting, discards any overshoot past the
                // interval.
                stepCycle = 0f;
            }
        }
        else
        {
            // Once stopped, moving again waits a full interval before the first step.
            stepCycle = 0f;
        }
    }

    /// <summary>
    /// The last argument is the maximum hearing distance; calls without it use 20.
    /// </summary>
    public void PlayTakeDamageSound() => PlayRandomClip(takeDamageSounds, damageVolume, 25f);
    public void PlayDeathSound() => PlayRandomClip(deathSounds, damageVolume, 30f);
    public void PlayLandSound() => PlayRandomClip(landSounds, bodyVolume);
    public void PlayThrowSound() => PlayRandomClip(throwSounds, bodyVolume);
    public void PlayShootSound() => PlayRandomClip(shootSounds, weaponVolume, 60f);
    public void PlayReloadStartSound() => PlayRandomClip(reloadStartSounds, weaponVolume, 15f);
    public void PlayReloadEndSound() => PlayRandomClip(reloadEndSounds, weaponVolume, 15f);

    private void PlayRandomClip(List<AudioClip> clips, float volume, float maxDistance = 20f)
    {
        // A null or empty list, or no AudioManager, makes the call quietly do nothing.
        if (clips == null || clips.Count == 0) return;
        if (AudioManager.Instance == null) return;

        AudioClip clip = clips[Random.Range(0, clips.Count)];
        float minDistance = 1f;

        AudioManager.Instance.PlaySound(clip, transform.position, volume, minDistance, maxDistance);
    }
}
