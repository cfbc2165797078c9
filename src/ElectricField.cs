using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(PhotonView))] 
public class ElectricField : MonoBehaviourPunCallbacks
{
    [Tooltip("The amount of damage to deal per tick.")]
    public float damageAmount = 10f;

    [Tooltip("The time, in seconds, between each damage tick.")]
    public float damageInterval = 1f;

    [Tooltip("The name of the ability, as passed to the TakeDamage function (for kill logs, etc.).")]
    public string weaponName = "Electric Field";

    private PhotonView pv;
    private int ourTeam = -1;

    private List<PlayerHealth> targetsInside = new List<PlayerHealth>();
    // Bots currently inside the field
    private List<BotHealth> botsInside = new List<BotHealth>();

    private Coroutine damageCoroutine;

    private void Awake()
    {
        pv = GetComponent<PhotonView>();
        Collider col = GetComponent<Collider>();
        if (col == null || !col.isTrigger)
        {
            Debug.LogError("ElectricField requires a Collider set to 'Is Trigger'!", this);
        }
    }

    public override void OnEnable()
    {
        // Only the owning client tracks targets and deals damage; other clients just show the
        // field.
        if (!pv.IsMine || !PhotonNetwork.InRoom) return;

        targetsInside.Clear();
        botsInside.Clear(); // Clear bots too

        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out object savedTeam))
        {
            ourTeam = (int)savedTeam;
        }
        else
        {
            // Without a team the field cannot tell friend from foe, so it turns itself off.
            gameObject.SetActive(false);
            return;
        }

        // Trigger enter events do not fire for colliders already inside when the field appears, so
        // those are collected by hand.
        InitialOverlapCheck();

        if (damageCoroutine != null)
        {
            // Stopping any earlier loop keeps a re-enable from running two damage loops at once.
            StopCoroutine(damageCoroutine);
        }
        damageCoroutine = StartCoroutine(DamageTickCoroutine());
    }

    public override void OnDisable()
    {
        if (!pv.IsMine) return;

        if (damageCoroutine != null)
        {
            StopCoroutine(damageCoroutine);
            damageCoroutine = null;
        }

        targetsInside.Clear();
        botsInside.Clear();
    }

    private IEnumerator DamageTickCoroutine()
    {
        while (true)
        {
            // The wait comes first, so the first damage lands one full interval after enabling.
            yield return new WaitForSeconds(damageInterval);

            // 1. Damage Players
            for (int i = targetsInside.Count - 1; i >= 0; i--)
            {
                PlayerHealth health = targetsInside[i];
                // Destroyed or dead players are dropped here rather than in OnTriggerExit, which
                // may never fire for them.
                if (health == null || health.CurrentHealth <= 0)
                {
                    targetsInside.RemoveAt(i);
                    continue;
                }

                PhotonView hitPV = health.photonView;
                if (hitPV != null)
                {
                    // Damage is sent to the victim's owner, with the local player passed as the
                    // attacker for kill credit.
                    health.photonView.RPC("TakeDamage", hitPV.Owner, damageAmount, weaponName, PhotonNetwork.LocalPlayer);
                }
            }

            // 2. Damage Bots & SPIRAL KILL LOGIC
            // We use a counter to stagger multiple instakills happening at once
            int deathsThisTick = 0;

            // Looping backwards lets entries be removed in the loop without skipping any.
            for (int i = botsInside.Count - 1; i >= 0; i--)
            {
                BotHealth botHealth = botsInside[i];
                if (botHealth == null || botHealth.CurrentHealth <= 0)
                {
                    botsInside.RemoveAt(i);
                    continue;
                }

                // Check health before damage
                bool wasAlive = botHealth.CurrentHealth > 0;

                // Apply Damage
                botHealth.TakeDamage(damageAmount, weaponName);

                // Check if killed
                // Note: We check "wasAlive" to ensure we only trigger this once per kill
                if (wasAlive && botHealth.CurrentHealth <= 0)
                {
                    // Remove from list so we don't count the corpse next tick
                    botsInside.RemoveAt(i);

                    // Get Name
                    string deadName = !string.IsNullOrEmpty(botHealth.uniqueBotName)
                    ? botHealth.uniqueBotName
                    : (botHealth.botInfo != null ? botHealth.botInfo.botName : "Bot");

                    // Find Local Owner PhotonView
                    AttackManager[] allAttackers = FindObjectsOfType<AttackManager>();
                    // The local player's PhotonView is needed to send the kill feed RPC and is
                    // looked up again on each kill.
                    PhotonView localPV = null;
                    foreach (var am in allAttackers)
                    {
                        PhotonView pv = am.GetComponent<PhotonView>();
                        if (pv != null && pv.IsMine) { localPV = pv; break; }
                    }

                    // SPIRAL EFFECT: Add delay based on how many kills happened THIS tick
                    float spiralDelay = deathsThisTick * 0.15f; // 0.15s delay between each kill

                    // Kills in one tick are spread out: the first at 0s, the second at 0.15s, the
                    // third at 0.3s.
                    StartCoroutine(ProcessElectricBotKill(deadName, localPV, spiralDelay));

                    deathsThisTick++;
                }
            }
        }
    }

    // Helper Coroutine to handle the delayed kill processing
    private IEnumerator ProcessElectricBotKill(string deadBotName, PhotonView localPV, float delayTime)
    {
        if (delayTime > 0)
            yield return new WaitForSeconds(delayTime);

        // Kill Feed and credit: the broadcast's killer branch shows the kill marker and counts the
        // kill, the bot death and the map counter on this (the killer's) client, once.
        if (localPV != null)
        {
            localPV.RPC("RPC_BroadcastPlayerKilledBot", RpcTarget.All,
                PhotonNetwork.LocalPlayer.ActorNumber,
                localPV.ViewID,
                deadBotName,
                weaponName);
        }
    }

    // Targets entering or leaving the field after it was enabled
    private void OnTriggerEnter(Collider other)
    {
        if (!pv.IsMine) return;
        TryAddTarget(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!pv.IsMine) return;
        TryRemoveTarget(other);
    }

    // Unified Logic for both
    private void TryAddTarget(Collider other)
    {
        // 1. Check Player
        PlayerHealth ph = other.GetComponentInParent<PlayerHealth>();
        if (ph != null)
        {
            PhotonView otherPV = ph.photonView;
            // Our own player is skipped, and the Contains check stops a second hitbox collider
            // from adding the same player twice.
            if (otherPV != null && !otherPV.IsMine && !targetsInside.Contains(ph))
            {
                // A player with no team property is never added.
                if (otherPV.Owner.CustomProperties.TryGetValue("team", out object teamVal))
                {
                    if ((int)teamVal != ourTeam) targetsInside.Add(ph);
                }
            }
            // A collider under a PlayerHealth is never also checked as a bot.
            return; // Found a player, stop here
        }

        // 2. Check Bot
        // Note: If multiple colliders (hitboxes) are on the bot, use GetComponentInParent
        BotHealth botH = other.GetComponentInParent<BotHealth>();
        // Every bot is a target; there is no team check for bots.
        if (botH != null && !botsInside.Contains(botH))
        {
            // Bots do not have "Teams", so if it's a BotHealth, it's a valid target
            botsInside.Add(botH);
        }
    }

    private void TryRemoveTarget(Collider other)
    {
        PlayerHealth ph = other.GetComponentInParent<PlayerHealth>();
        // The player and bot checks are separate here, so either kind is removed on exit.
        if (ph != null && targetsInside.Contains(ph)) targetsInside.Remove(ph);

        BotHealth botH = other.GetComponentInParent<BotHealth>();
        if (botH != null && botsInside.Contains(botH)) botsInside.Remove(botH);
    }

    private void InitialOverlapCheck()
    {
        SphereCollider sc = GetComponent<SphereCollider>();

        // 1. Where is the center in World Space?
        // We use TransformPoint so it works even if this object is moving (on a drone)
        Vector3 worldCenter = transform.TransformPoint(sc.center);

        // 2. How big is the sphere in World Space?
        // We grab the largest scale component (x, y, or z) times the radius
        float maxScale = Mathf.Max(transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z);
        // Using the largest axis can reach slightly past a non-uniformly scaled trigger; scale
        // (1,2,1) with radius 3 gives a radius of 6.
        float worldRadius = sc.radius * maxScale;

        // 3. Manually cast a sphere to find EVERYTHING inside the area right now
        // This checks overlaps regardless of whether the object is static or Kinematic
        Collider[] hits = Physics.OverlapSphere(worldCenter, worldRadius);

        foreach (var hit in hits)
        {
            // TryAddTarget drops duplicates, so a later OnTriggerEnter for the same target adds
            // nothing.
            TryAddTarget(hit);
        }
    }
}
