using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;

[RequireComponent(typeof(PhotonView))]
public class PlayerSoundManager : MonoBehaviour
{
    [Header("Dependencies")]
    public CharacterController characterController;
    private PhotonView photonView;

    [Header("Footsteps")]
    public List<AudioClip> walkSounds;
    public List<AudioClip> runSounds;
    public float walkStepInterval = 0.5f;
    public float runStepInterval = 0.3f;
    public float velocityThreshold = 0.1f;

    [Header("Body Sounds")]
    public List<AudioClip> jumpSounds;
    public List<AudioClip> landSounds;
    public List<AudioClip> throwSounds;

    [Header("Damage / Pain")]
    public List<AudioClip> takeDamageSounds;
    public List<AudioClip> deathSounds;

    [Header("Abilities")]
    public List<AudioClip> Shield;
    public List<AudioClip> Hide;
    public List<AudioClip> Scan;
    public List<AudioClip> ElectricField;

    [Header("Volume Levels")]
    [Range(0f, 1f)] public float footstepVolume = 0.5f;
    [Range(0f, 1f)] public float bodyVolume = 0.7f;
    [Range(0f, 1f)] public float damageVolume = 1f;
    [Range(0f, 1f)] public float abilityVolume = 1f;
    public float abilityRange = 30f;

    // Internal State
    private float stepCycle;
    private bool isMoving;
    private bool wasGrounded;
    private float airTime; // How long the player has been in the air
    [SerializeField] private AudioListener listener;

    // Remote Movement Tracking
    private Vector3 lastPosition;
    
    private void Start()
    {
        // Initialize position for remote tracking
        lastPosition = transform.position;

        if (listener != null)
        {
            // Only the local player's listener stays on, so a scene never hears through remote
            // players' ears.
            if (!photonView.IsMine)
            {
                listener.enabled = false;
                // Returning here has no effect, since nothing follows in Start.
                return;
            }else
            {
                listener.enabled = true;
            }
        }

    }

    private void Awake()
    {
        
        photonView = GetComponent<PhotonView>();
        if (characterController == null) characterController = GetComponent<CharacterController>();
    }

    void Update()
    {
        // The Puppet calculates its own steps, and the Owner uses CharacterController
        HandleFootsteps();
        HandleLanding();
    }

    private void HandleFootsteps()
    {
        float speed = 0f;

        if (photonView.IsMine)
        {
            // OWNER LOGIC: Use the actual CharacterController velocity
            if (characterController != null && characterController.isGrounded)
            {
                // Only horizontal speed counts, and only while grounded, so jumping or falling
                // produces no steps.
                speed = new Vector3(characterController.velocity.x, 0, characterController.velocity.z).magnitude;
            }
        }
        else
        {
            // PUPPET LOGIC: Calculate speed based on position change since last frame
            // This detects if the remote player is actually moving
            Vector3 delta = transform.position - lastPosition;
            delta.y = 0; // Ignore falling/jumping for footsteps
            // Remote players have speed derived from movement since last frame, e.g. 0.05 m in
            // 0.01 s gives 5 m/s.
            speed = delta.magnitude / Time.deltaTime;
        }

        // Trigger step logic if the calculated speed is above threshold
        if (speed > velocityThreshold)
        {
            // Above 5 m/s the run clips and interval apply.
            bool wantsToRun = speed > 5f;
            List<AudioClip> currentClipList = wantsToRun ? runSounds : walkSounds;
            // stepCycle accumulates distance, so the interval is in metres: walking steps every
            // 0.5×4 = 2 m, running every 0.3×8 = 2.4 m.
            float currentStepInterval = wantsToRun ? runStepInterval * 8f : walkStepInterval * 4f;

            stepCycle += speed * Time.deltaTime;

            if (stepCycle >= currentStepInterval)
            {
                PlayRandomClip(currentClipList, footstepVolume, 12f);
                stepCycle = 0f;
            }
        }
        else
        {
            // Dropping below the threshold restarts the cycle, so the first step after stopping
            // needs the full distance again.
            stepCycle = 0f;
        }

        // CRITICAL: Update lastPosition at the very end of the frame
        lastPosition = transform.position;
    }

    private void HandleLanding()
    {
        bool isGrounded = false;

        if (photonView.IsMine)
        {
            // OWNER: Check via CharacterController
            if (characterController != null)
            {
                isGrounded = characterController.isGrounded;
            }
        }
        else
        {
            // PUPPET: Raycast downward since there is no CharacterController
            // We check from slightly above the pivot to prevent "ground" jitter
            isGrounded = Physics.Raycast(transform.position + (Vector3.up * 0.1f), Vector3.down, 0.2f);
        }

        // Track how long the player is off the ground
        if (!isGrounded)
        {
            airTime += Time.deltaTime;
        }

        // Detection: Just landed
        if (!wasGrounded && isGrounded)
        {
            // ONLY PLAY LANDING SOUND IF ACTUALLY FALLING
            if (airTime > 0.55f) 
            {
                PlayRandomClip(landSounds, bodyVolume, 20f);
            }
            
            // Reset air time once grounded
            airTime = 0f;
        }

        wasGrounded = isGrounded;
    }

    // --- Public Ability Hooks ---
    // Call these from your Ability Scripts via SendMessage or Direct Reference

    public void PlayJumpSound()
    {
        PlayRandomClip(jumpSounds, bodyVolume, 20f);
    }

    public void PlayThrowSound()
    {
        PlayRandomClip(throwSounds, bodyVolume, 20f);
    }

    public void PlayDamageSound()
    {
        PlayRandomClip(takeDamageSounds, damageVolume, 20f);
    }

    public void PlayDeathSound()
    {
        PlayRandomClip(deathSounds, damageVolume, 20f);
    }

    public void PlayAbility1Sound() 
    { 
        PlayRandomClip(Shield, abilityVolume, abilityRange); 
    }

    public void PlayAbility2Sound() 
    { 
        PlayRandomClip(Hide, abilityVolume, abilityRange); 
    }

    public void PlayAbility3Sound() 
    { 
        PlayRandomClip(Scan, abilityVolume, abilityRange); 
    }

    public void PlayAbility4Sound() 
    { 
        PlayRandomClip(ElectricField, abilityVolume, abilityRange); 
    }

    // --- Helper Method ---
    private void PlayRandomClip(List<AudioClip> clips, float volume, float maxDistance = 20f)
    {
        if (clips == null || clips.Count == 0) return;
        
        // Ensure the AudioManager exists before trying to play
        if (AudioManager.Instance == null) return;

        AudioClip clipToPlay = clips[Random.Range(0, clips.Count)];
        // This value fills the minDist parameter of PlaySound, so every sound here uses a 1 m
        // minimum distance; pitch is randomised inside PlaySound.
        float minDistance = 1.0f;
        
        // Use the AudioManager pool
        // We pass the 3D position and the maxDistance
        AudioManager.Instance.PlaySound(clipToPlay, transform.position, volume, minDistance, maxDistance);
    }
}
