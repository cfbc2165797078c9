/*
 * Runs a networked grenade that rests hidden under its original parent until shown or thrown.
 * Throw detaches it, sets its velocity and starts a fuse; when the fuse ends, the owner sends
 * RPC_Explode to every client. Each client shows the effect, shakes its own camera if close
 * enough, and hides the body. Only the master client applies damage to players and bots. Two
 * seconds later every client returns the object to its stored parent pose and deactivates it.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(PhotonView))]
public class Throwable : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Time in seconds from throw to explosion.")]
    public float fuseTime = 3f;
    [Tooltip("The damage dealt to players within the explosion radius.")]
    public float damage = 100f;
    [Tooltip("The radius of the explosion in meters.")]
    public float explosionRadius = 7f;

    [Header("Camera Shake")]
    [Tooltip("The radius from the explosion where players will experience camera shake.")]
    public float shakeRadius = 15f;
    [Tooltip("How strong the camera shake is.")]
    public float shakeIntensity = 5f;
    [Tooltip("How long the camera shake lasts in seconds.")]
    public float shakeDuration = 0.5f;

    [Header("References")]
    [Tooltip("The particle effect to play on explosion. This should be an object in your scene, not a prefab.")]
    public GameObject explosionVFX;

    private Rigidbody rb;
    private PhotonView pv;
    private Collider col;
    private MeshRenderer meshRenderer;

    private Transform originalParent;
    private Vector3 originalLocalPosition;
    private Quaternion originalLocalRotation;

    /// <summary>
    /// Static, so all throwables share one shake; a new explosion cancels the running shake instead
    /// of stacking a second one. It runs on the Cinemachine brain, so deactivating this object does
    /// not stop it.
    /// </summary>
    private static Coroutine shakeCoroutine;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        pv = GetComponent<PhotonView>();
        col = GetComponent<Collider>();
        meshRenderer = GetComponent<MeshRenderer>();

        if (rb != null)
        {
            rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }

        // The pose is captured before ResetThrowable runs, because every reset restores the object
        // to it.
        originalParent = transform.parent;
        originalLocalPosition = transform.localPosition;
        originalLocalRotation = transform.localRotation;

        ResetThrowable();
    }

    /// <summary>
    /// Leaves the object visible at its original pose, kinematic and without a collider, so it is
    /// shown but takes no part in physics.
    /// </summary>
    public void PrepareForDisplay()
    {
        ResetThrowable();
        gameObject.SetActive(true);
        if (meshRenderer != null) meshRenderer.enabled = true;
        if (rb != null) 
        {
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        if (col != null) col.enabled = false;
    }

    /// <summary>
    /// throwForce becomes the velocity directly: (0, 5, 10) moves it 10 m/s forward and 5 m/s up.
    /// Unparenting lets it move in world space.
    /// </summary>
    public void Throw(Vector3 throwForce)
    {
        gameObject.SetActive(true);
        transform.SetParent(null);
        
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.velocity = throwForce;
        }
        if (col != null) col.enabled = true;

        StartCoroutine(Fuse());
    }

    private IEnumerator Fuse()
    {
        yield return new WaitForSeconds(fuseTime);
        // Any client may run the fuse, but only the owner sends the RPC, so each throw explodes
        // once.
        if (pv != null && pv.IsMine)
        {
            pv.RPC("RPC_Explode", RpcTarget.All);
        }
    }

    [PunRPC]
    private void RPC_Explode()
    {
        // Show and position the VFX immediately on all clients for instant feedback.
        if (explosionVFX != null)
        {
            explosionVFX.transform.position = transform.position;
            explosionVFX.transform.rotation = Quaternion.identity;
            explosionVFX.SetActive(true);
        }
        
        // Each client tests its own active camera, so only players within shakeRadius of the blast
        // feel it.
        AttemptCameraShake();

        // Only the Master Client resolves damage.
        if (PhotonNetwork.IsMasterClient)
        {
            // A single character can own several colliders, so the two lists make sure each health
            // component is handled only once.
            Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);
            var damagedPlayers = new List<PlayerHealth>();
            var damagedBots = new List<BotHealth>();

            foreach (Collider hit in colliders)
            {
                PlayerHealth playerHealth = hit.GetComponentInParent<PlayerHealth>();
                if (playerHealth != null && !damagedPlayers.Contains(playerHealth))
                {
                    PhotonView targetView = playerHealth.GetComponent<PhotonView>();
                    if (targetView != null)
                    {
                        // Counts as the same team only when both owners have a "team" property and
                        // the values are equal. If either is missing, the target is treated as an
                        // enemy.
                        bool sameTeam = pv.Owner.CustomProperties.TryGetValue("team", out object throwerTeam) && targetView.Owner.CustomProperties.TryGetValue("team", out object targetTeam) && throwerTeam.Equals(targetTeam);
                        // The thrower's own character is damaged even when the team check matches.
                        if (!sameTeam || pv.Owner == targetView.Owner)
                        {
                            // --- Confirm the hit to the thrower ---
                            PhotonView throwerManagerView = null;
                            // Finds the thrower's view that carries an AttackManager, so the hit
                            // confirmation reaches that player.
                            foreach (PhotonView view in PhotonNetwork.PhotonViewCollection)
                            {
                                if (view.Owner == pv.Owner && view.GetComponent<AttackManager>() != null)
                                {
                                    throwerManagerView = view;
                                    break;
                                }
                            }

                            if (throwerManagerView != null)
                            {
                                throwerManagerView.RPC("Client_ConfirmHit", pv.Owner);
                            }
                            // The damage request goes only to the target's owner, with the amount,
                            // the cause and the thrower.
                            targetView.RPC("TakeDamage", targetView.Owner, damage, "Explosion", pv.Owner);
                        }
                    }
                    // Teammates that were skipped are still recorded, so their other colliders are
                    // not checked again.
                    damagedPlayers.Add(playerHealth);
                }

                BotHealth botHealth = hit.GetComponentInParent<BotHealth>();
                if (botHealth != null && !damagedBots.Contains(botHealth))
                {
                    // Find thrower's manager view for confirmation events
                    PhotonView throwerManagerView = null;
                    foreach (PhotonView view in PhotonNetwork.PhotonViewCollection)
                    {
                        if (view.Owner == pv.Owner && view.GetComponent<AttackManager>() != null)
                        {
                            throwerManagerView = view;
                            break;
                        }
                    }

                    if (throwerManagerView != null)
                    {
                        throwerManagerView.RPC("Client_ConfirmHit", pv.Owner);
                    }

                    // Health is read before the damage, so only bots this blast kills trigger a
                    // kill broadcast, not bots that were already dead.
                    bool wasAlive = botHealth.CurrentHealth > 0f;
                    botHealth.TakeDamage(damage, "Explosion");

                    if (wasAlive && botHealth.CurrentHealth <= 0f && throwerManagerView != null)
                    {
                        // The broadcast alone credits the kill (marker and stats on the thrower's
                        // client) and shows it in every kill feed, with a slight delay for comboing
                        // sound.
                        string botName = !string.IsNullOrEmpty(botHealth.uniqueBotName) ? botHealth.uniqueBotName : "Bot";
                        // The delay grows with the bots already processed in this blast, whether
                        // killed or not. The first gets 0 s, the second 0.15 s and the third 0.30
                        // s.
                        float killDelay = damagedBots.Count * 0.15f;
                        StartCoroutine(DelayKillBroadcast(throwerManagerView, botName, pv.Owner.ActorNumber, killDelay));
                    }
                    damagedBots.Add(botHealth);
                }
            }
        }

        // The body is hidden and frozen on every client while the effect plays.
        if (meshRenderer != null) meshRenderer.enabled = false;
        if (rb != null) rb.isKinematic = true;

        StartCoroutine(CleanupAfterExplosion());
    }

    private void AttemptCameraShake()
    {
        CinemachineBrain brain = Camera.main?.GetComponent<CinemachineBrain>();
        if (brain == null) return;

        CinemachineVirtualCamera vcam = brain.ActiveVirtualCamera as CinemachineVirtualCamera;
        if (vcam == null) return;

        if (Vector3.Distance(transform.position, vcam.transform.position) <= shakeRadius)
        {
            CinemachineBasicMultiChannelPerlin noise = vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            if (noise != null)
            {
                // The stopped coroutine never reaches its reset, so the new one takes over the
                // noise amplitude.
                if (shakeCoroutine != null) brain.StopCoroutine(shakeCoroutine);
                shakeCoroutine = brain.StartCoroutine(ProcessShake(noise));
            }
        }
    }

    private IEnumerator DelayKillBroadcast(PhotonView throwerView, string deadBotName, int killerActorNumber, float delayTime)
    {
        // A zero delay skips the wait, so the first killed bot is announced in the same frame.
        if (delayTime > 0f) yield return new WaitForSeconds(delayTime);
        // The view may be destroyed during the wait; Unity's null comparison then skips the RPC.
        if (throwerView != null)
        {
            throwerView.RPC("RPC_BroadcastPlayerKilledBot", RpcTarget.All, killerActorNumber, throwerView.ViewID, deadBotName, "Explosion");
        }
    }

    private IEnumerator ProcessShake(CinemachineBasicMultiChannelPerlin noise)
    {
        noise.m_AmplitudeGain = shakeIntensity;
        yield return new WaitForSeconds(shakeDuration);
        noise.m_AmplitudeGain = 0f;
        // Clearing the shared handle lets the next explosion start without stopping anything.
        shakeCoroutine = null;
    }

    private IEnumerator CleanupAfterExplosion()
    {
        // The fixed 2-second wait does not depend on shakeDuration or fuseTime.
        yield return new WaitForSeconds(2f);

        if (explosionVFX != null)
        {
            explosionVFX.SetActive(false);
        }

        ResetThrowable();
    }

    private void ResetThrowable()
    {
        if(rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        if(col != null) col.enabled = false;
        if(meshRenderer != null) meshRenderer.enabled = true;

        // A throwable with no parent at Awake keeps its current position and rotation, but is
        // still deactivated.
        if (originalParent != null)
        {
            transform.SetParent(originalParent);
            transform.localPosition = originalLocalPosition;
            transform.localRotation = originalLocalRotation;
        }

        gameObject.SetActive(false);
    }
}
