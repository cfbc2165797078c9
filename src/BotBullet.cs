/*
 * Moves a pooled bot bullet in a straight line and resolves what it hits. Each frame, Update
 * raycasts across that frame's travel distance before moving, and OnTriggerEnter handles trigger
 * overlaps in the same way. A Shield-tagged collider only gets an impact effect, while a collider
 * that resolves to a PlayerHealth gets a TakeBotDamage RPC sent to its PhotonView owner. Each hit
 * calls SpawnHitEffect and then ReturnToPool, and a bullet whose lifetime runs out is returned
 * without an effect.
 */
using UnityEngine;
using Photon.Pun;

public class BotBullet : MonoBehaviour
{
    [Header("Bullet Properties")]
    public float speed = 250f;
    /// <summary>
    /// Seconds of flight before return; at the default speed a bullet travels at most about 750
    /// units.
    /// </summary>
    public float lifetime = 3f;
    [Tooltip("Layers that stop the bullet (Player, Environment, etc.)")]
    public LayerMask hitLayers = ~0; // All layers by default

    [Header("Hit Effects")]
    [Tooltip("Spark/dust effect for walls/ground")]
    public GameObject defaultHitEffect;
    [Tooltip("Blood effect for hitting players")]
    public GameObject fleshHitEffect;

    [Header("Hit Sounds")]
    public AudioClip objectHitSound;
    public AudioClip playerHitSound;
    [Range(0f, 1f)] public float hitSoundVolume = 0.8f;
    [Tooltip("How far the impact sound travels. Keep this low so it's not heard map-wide.")]
    public float hitSoundMaxDistance = 15f;

    /// <summary>
    /// damage, botName and fireOrigin are filled in by the shooter and sent unchanged in the RPC;
    /// nothing resets them when the bullet is reused.
    /// </summary>
    [HideInInspector] public float damage;
    [HideInInspector] public string botName;
    [HideInInspector] public Vector3 fireOrigin;

    // Cache for hot path
    private float lifetimeTimer;
    private Vector3 moveDirection;
    private Transform bulletTransform;
    /// <summary>
    /// Cleared by ReturnToPool and OnDisable so a bullet already handed back ignores later
    /// triggers.
    /// </summary>
    private bool isActive;

    private void Awake()
    {
        bulletTransform = transform;
    }

    private void OnEnable()
    {
        // Reset each time the pool reactivates the bullet, so a reused bullet gets a full
        // lifetime.
        lifetimeTimer = lifetime;
        isActive = true;
    }

    private void OnDisable()
    {
        isActive = false;
    }

    public void SetDirection(Vector3 direction)
    {
        // A zero vector is ignored and the previous direction is kept.
        if (direction == Vector3.zero)
        {
            return;
        }
        
        moveDirection = direction.normalized;
        bulletTransform.rotation = Quaternion.LookRotation(moveDirection);
    }

    private void Update()
    {
        // With no direction the bullet neither moves nor counts down, so it stays active until
        // something else disables it.
        if (!isActive || moveDirection == Vector3.zero) return;

        // Casting exactly this frame's step before moving means a collider inside the next step is
        // hit this frame rather than passed through.
        float moveDistance = speed * Time.deltaTime;

        // Raycast check for hits
        if (Physics.Raycast(bulletTransform.position, moveDirection, out RaycastHit hit, moveDistance, hitLayers))
        {
            // Shield absorbs bullets — no damage, small spark effect
            if (hit.collider.CompareTag("Shield"))
            {
                SpawnHitEffect(hit.point, hit.normal, hit.collider);
                // Snapping to the hit point leaves the returned bullet where it struck.
                bulletTransform.position = hit.point;
                ReturnToPool();
                return;
            }

            PlayerHealth playerHealth = hit.collider.GetComponentInParent<PlayerHealth>();
            if (playerHealth == null)
            {
                Hitbox hitbox = hit.collider.GetComponent<Hitbox>();
                if (hitbox != null) playerHealth = hitbox.playerHealth;
            }

            if (playerHealth != null)
            {
                PhotonView photonView = playerHealth.GetComponent<PhotonView>();
                if (photonView != null)
                {
                    // The RPC runs only on the client that owns the player's view.
                    photonView.RPC("TakeBotDamage", photonView.Owner, damage, botName, fireOrigin);
                }
            }
            
            SpawnHitEffect(hit.point, hit.normal, hit.collider);
            bulletTransform.position = hit.point;
            ReturnToPool();
        }
        else
        {
            // Move forward
            bulletTransform.position += moveDirection * moveDistance;

            // Lifetime countdown
            lifetimeTimer -= Time.deltaTime;
            if (lifetimeTimer <= 0)
            {
                ReturnToPool();
            }
        }
    }

    private void SpawnHitEffect(Vector3 position, Vector3 normal, Collider hitCollider)
    {
        if (hitCollider == null) return;
        
        // Determine if hit entity is a player by its layer
        int objLayer = hitCollider.gameObject.layer;
        // NameToLayer returns -1 for an undefined layer name, which matches no object's layer, so
        // a missing name falls through to the object sound and effect.
        bool isPlayer = objLayer == LayerMask.NameToLayer("PlayerController") || 
                        objLayer == LayerMask.NameToLayer("Hitbox") || 
                        objLayer == LayerMask.NameToLayer("Player");

        // Play impact sound
        AudioClip clipToPlay = isPlayer ? playerHitSound : objectHitSound;
        if (clipToPlay != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySound(clipToPlay, position, hitSoundVolume, 1f, hitSoundMaxDistance);
        }

        // Spawn visual effect
        if (BotBulletPool.Instance == null) return;
        
        // No effect appears when no BotBulletPool exists, even though the sound has already
        // played.
        GameObject effectToSpawn = isPlayer ? fleshHitEffect : defaultHitEffect;
        if (effectToSpawn == null) return;

        // Effects come from the same pool, keyed by the effect prefab, so each effect type gets
        // its own list.
        GameObject effect = BotBulletPool.Instance.GetBullet(effectToSpawn);
        if (effect != null)
        {
            effect.transform.position = position;
            // The effect faces along the given normal; trigger hits pass -moveDirection because no
            // surface normal is available there.
            effect.transform.rotation = Quaternion.LookRotation(normal);
            effect.SetActive(true);

            if (effect.TryGetComponent<HitEffect>(out HitEffect hitEffectScript))
            {
                hitEffectScript.SetHitData(position, normal);
            }
        }
    }

    private void ReturnToPool()
    {
        isActive = false;
        
        // Return bullet to bot bullet pool
        if (BotBulletPool.Instance != null)
        {
            // Returning only deactivates the object; it stays in the pool's list for reuse.
            BotBulletPool.Instance.ReturnBullet(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (!isActive) return;
        
        // Check if target is on a layer we care about
        if (((1 << other.gameObject.layer) & hitLayers) != 0)
        {
            // Shield absorbs bullets
            if (other.CompareTag("Shield"))
            {
                // Trigger hits have no contact point, so the collider's closest point to the
                // bullet stands as the impact position.
                Vector3 closestPoint = other.ClosestPoint(bulletTransform.position);
                SpawnHitEffect(closestPoint, -moveDirection, other);
                ReturnToPool();
                return;
            }

            PlayerHealth playerHealth = other.GetComponentInParent<PlayerHealth>();
            if (playerHealth == null)
            {
                Hitbox hitbox = other.GetComponent<Hitbox>();
                if (hitbox != null) playerHealth = hitbox.playerHealth;
            }

            if (playerHealth != null)
            {
                PhotonView photonView = playerHealth.GetComponent<PhotonView>();
                if (photonView != null)
                {
                    photonView.RPC("TakeBotDamage", photonView.Owner, damage, botName, fireOrigin);
                }
            }

            Vector3 collisionPoint = other.ClosestPoint(bulletTransform.position);
            SpawnHitEffect(collisionPoint, -moveDirection, other);
            ReturnToPool();
        }
    }
}
