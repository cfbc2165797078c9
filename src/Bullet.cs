/*
 * Moves a pooled bullet forward each frame and stops it at the first thing it would reach. Update
 * casts a ray as long as this frame's step and sorts the hits by distance. It ends the bullet at
 * the nearest hit that is neither the shooter's own object nor a teammate's, and trigger contacts
 * follow the same rule. OnEnable resets every per-shot value. SetDirection, and SetShooter if
 * teammates should be passed through, must therefore be called after activation and before the
 * first Update.
 */
using UnityEngine;
using Photon.Pun;
using System;
using Photon.Realtime;

public class Bullet : MonoBehaviour
{
    [Header("Bullet Properties")]
    public float speed = 250f;
    public float lifetime = 3f;
    [Tooltip("Select: Default, Player, EnemyShield, Ground. (UNCHECK FriendlyShield, Bulle)")]
    public LayerMask hitLayers = ~0;

    private float lifetimeTimer;
    private Vector3 moveDirection;
    private Transform bulletTransform;
    private bool isDirectionSet;
    
    private Player shooter;

    void Awake()
    {
        bulletTransform = transform;
    }

    void OnEnable()
    {
        lifetimeTimer = lifetime;
        moveDirection = Vector3.zero;
        isDirectionSet = false;
        shooter = null;
    }
    
    public void SetShooter(Player player)
    {
        this.shooter = player;
    }

    public void SetDirection(Vector3 direction)
    {
        // A zero vector has no direction to normalize, so the call is ignored and the bullet is
        // deactivated on its next Update.
        if (direction == Vector3.zero)
        {
            return;
        }
        
        moveDirection = direction.normalized;
        isDirectionSet = true;

        if (bulletTransform != null)
        {
            bulletTransform.rotation = Quaternion.LookRotation(moveDirection);
        }
    }

    void Update()
    {
        if (!isDirectionSet)
        {
            DeactivateBullet();
            return;
        }

        // At the default speed of 250 and a 0.02 s frame, both the ray and the step cover 5 units,
        // so nothing in that span is skipped.
        float moveDistance = speed * Time.deltaTime;

        RaycastHit[] hits = Physics.RaycastAll(bulletTransform.position, bulletTransform.forward, moveDistance, hitLayers, QueryTriggerInteraction.Collide);

        // RaycastAll returns hits in no set order; sorting makes the loop stop at the closest
        // qualifying hit.
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        foreach (RaycastHit hit in hits)
        {
            if (!IsTeammateShield(hit.collider))
            {
                bulletTransform.position = hit.point;
                DeactivateBullet();
                return;
            }
        }

        bulletTransform.Translate(Vector3.forward * moveDistance, Space.Self);

        lifetimeTimer -= Time.deltaTime;
        if (lifetimeTimer <= 0f)
        {
            DeactivateBullet();
        }
    }
    /// <summary>
    /// True only when the collider's own PhotonView belongs to the shooter or to a player whose
    /// "team" property equals the shooter's. A missing shooter, view, owner or team property counts
    /// as a hit.
    /// </summary>
    private bool IsTeammateShield(Collider other)
    {
        if (shooter == null) return false;

        if (other.TryGetComponent<PhotonView>(out PhotonView view))
        {
            if (view.Owner == null) return false;

            if (view.Owner == shooter) return true;

            object shooterTeamObj;
            object victimTeamObj;

            if (shooter.CustomProperties.TryGetValue("team", out shooterTeamObj) &&
                view.Owner.CustomProperties.TryGetValue("team", out victimTeamObj))
            {
                if (shooterTeamObj.Equals(victimTeamObj))
                {
                    return true;
                }
            }
        }
        return false;
    }

    void OnTriggerEnter(Collider other)
    {
        // Shifting 1 by the layer index gives that layer's bit, e.g. layer 8 gives 256, which must
        // be set in hitLayers for the contact to count.
        if (((1 << other.gameObject.layer) & hitLayers) != 0)
        {
            if (IsTeammateShield(other)) return;

            DeactivateBullet();
        }
    }

    private void DeactivateBullet()
    {
        // Cleared first, so a bullet that is still active after this call is deactivated again by
        // its next Update instead of moving.
        isDirectionSet = false;
        if (BotBulletPool.Instance != null)
        {
            BotBulletPool.Instance.ReturnBullet(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
