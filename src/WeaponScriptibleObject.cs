/*
 * Holds one weapon's settings as an asset: damage and timing, magazine and reserve ammo, reload
 * behavior, and prefabs for the weapon, bullets, hit effects and beam visuals. It also holds
 * animation clips and sound clips with 3D falloff distances. It has fields only and no methods.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponScriptableObject", menuName = "ScriptableObjects/WeaponScriptableObject", order = 1)]
public class WeaponScriptibleObject : ScriptableObject
{
    public string weaponName;
    public float damage;
    public float attackSpeed;
    public float range;

    // --- AMMO SETTINGS ---
    [Header("Ammo Settings")]
    [Tooltip("Maximum bullets per magazine")]
    public int magazineSize;
    [Tooltip("Total ammo carried (outside the current mag)")]
    public int maxAmmoReserve;
    [Tooltip("Time it takes to reload")]
    public float reloadTime;
    [Tooltip("Does this weapon use infinite ammo? (Ignore ammo counts)")]
    public bool infiniteAmmo;
    [Tooltip("Should weapon automatically reload when empty")]
    public bool autoReload;
    // ---------------------

    public GameObject Muzzle;
    public GameObject weaponPrefab;
    public AnimationClip attackAnimation;
    public AnimationClip idleAnimation;
    public AnimationClip reloadAnimation;
    /// <summary>
    /// An asset is shared, so a runtime write to this flag is seen by every object that references
    /// the same asset.
    /// </summary>
    public bool active = false;
    public float fireRate;
    public GameObject bulletPrefab;
    
    [Header("Hit Effects")]
    [Tooltip("Hit effect prefab to spawn when this weapon's bullets hit something")]
    public GameObject hitEffectPrefab;
    
    public Sprite weaponIcon;

    [Header("Audio Settings")]
    public AudioClip shootSound;
    public AudioClip hitSound;
    [Header("Reload Audio")]
    public float reloadSoundDelayStart;
    public AudioClip reloadSound1;
    public float reloadSoundDelayNext;
    public AudioClip reloadSound2;
    /// <summary>
    /// Range makes the Inspector show a 0 to 1 slider, and the default of 1 is full volume.
    /// </summary>
    [Range(0f, 1f)] 
    public float soundVolume = 1f;
    
    [Header("3D Sound Settings")]
    [Tooltip("Distance where sound is at max volume (too close)")]
    public float minDistance = 2f;
    [Tooltip("Distance where sound becomes completely silent")]
    public float maxDistance = 50f;

    [Header("Beam Settings")]
    [Tooltip("The prefab for the beam's line renderer.")]
    public GameObject beamLineRendererPrefab;
    [Tooltip("The prefab for the effect at the start of the beam (e.g., muzzle).")]
    public GameObject beamStartPrefab;
    [Tooltip("The prefab for the effect at the end of the beam (e.g., impact).")]
    public GameObject beamEndPrefab;
    [Tooltip("How far from the raycast hit point the end effect is positioned.")]
    public float beamEndOffset = 1f;
    [Tooltip("How fast the texture scrolls along the beam.")]
    public float textureScrollSpeed = 8f;
    [Tooltip("Length of the beam texture.")]
    public float textureLengthScale = 3f;
    
    public bool isProjectile = true;
}
