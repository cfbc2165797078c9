using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Handles health, the electric stun, death and corpse removal. The stun and death freeze the bot
/// by disabling its movement, attack and AI components.
/// </summary>
public class BotHealth : MonoBehaviour
{
    [Header("Health Settings")]
    public float maxHealth = 100f;
    public float CurrentHealth { get; private set; }

    [Header("Ragdoll & Animation")]
    public Animator animator;
    [SerializeField] private Rig[] rigs;
    
    [Header("Ability Effects")]
    [Tooltip("The visual effect GameObject to enable when hit by an electric ability.")]
    public GameObject electricHitEffect;

    [Header("Bot Data")]
    public BotInfoSO botInfo;

    // Other components to disable on death
    private AI_Behavior aiBehavior;
    private NavMeshAgent agent;
    private SimpleBotController botController;
    private BotAttack botAttack;
    private bool isDead = false;

    // Optional unique name; when empty, damage dealers fall back to botInfo.botName
    [HideInInspector] public string uniqueBotName;

    // Remaining stun time; re-triggering the stun resets it
    private float stunTimer = 0f;
    private Coroutine activeStunCoroutine = null;

    private void Awake()
    {
        // Initialize maxHealth from ScriptableObject
        if (botInfo != null)
        {
            // Health from botInfo overrides the inspector value.
            maxHealth = botInfo.maxHealth;
        }
        
        CurrentHealth = maxHealth;
        animator = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        botController = GetComponent<SimpleBotController>();
        botAttack = GetComponent<BotAttack>();
        aiBehavior = GetComponent<AI_Behavior>();
        
        if (electricHitEffect != null)
        {
            electricHitEffect.SetActive(false);
        }
    }

    public void TakeDamage(float damage, string weaponName)
    {
        if (isDead) return;

        // The result is clamped to 0 to maxHealth, so negative damage heals only up to the
        // maximum.
        CurrentHealth = Mathf.Clamp(CurrentHealth - damage, 0, maxHealth);

        // Reveal the health bar on every hit
        GetComponent<BotHealthBarVisibilityController>()?.OnBotHit();

        // Briefly highlight the outline on hit
        GetComponent<OutlineManager>()?.ShowOutlineOnHit();

        // Play taking damage sound
        GetComponent<BotSoundManager>()?.PlayTakeDamageSound();

        // Immediate awareness: if we got shot, alert the AI to run/scan towards the player
        if (aiBehavior != null)
        {
            // The alert points at the first object tagged Player, which need not be the one that
            // fired.
            GameObject target = GameObject.FindGameObjectWithTag("Player");
            if (target != null)
            {
                aiBehavior.GotShotAlert(target.transform);
            }
        }

        // Immobilize effect for electric weapon hits
        if (weaponName == "Electric Field" && electricHitEffect != null)
        {
            // Starting and stopping by name is needed for StopCoroutine(string) to match.
            // Restarting resets the stun timer to 3 s.
            StopCoroutine("ShowElectricEffectCoroutine");
            StartCoroutine("ShowElectricEffectCoroutine");
        }

        if (CurrentHealth <= 0)
        {
            Die();
        }
    }

    private System.Collections.IEnumerator ShowElectricEffectCoroutine()
    {
        stunTimer = 3f;

        // Already stunned: the timer reset extends the running stun loop
        if (activeStunCoroutine != null) yield break;

        // Only one StunLoop runs at a time. Later hits just refill stunTimer.
        activeStunCoroutine = StartCoroutine(StunLoop());
    }

    // Immobilized loop — holds the bot frozen until stunTimer expires (re-triggerable within 3s window).
    private System.Collections.IEnumerator StunLoop()
    {
        // Enable effect and freeze movement
        if (electricHitEffect != null) electricHitEffect.SetActive(true);
        if (agent != null && agent.isOnNavMesh) agent.isStopped = true;
        if (botController != null) botController.enabled = false;
        if (botAttack != null) botAttack.enabled = false;
        if (aiBehavior != null) aiBehavior.enabled = false;
        // A speed of 0 freezes the current pose until the stun ends or Die restores it.
        if (animator != null) animator.speed = 0f; // Freeze animations
        while (stunTimer > 0f)
        {
            stunTimer -= Time.deltaTime;
            yield return null;
        }

        // Restore movement if bot is still alive
        if (electricHitEffect != null) electricHitEffect.SetActive(false);
        // Components stay disabled if the bot died during the stun.
        if (!isDead)
        {
            if (agent != null && agent.isOnNavMesh) agent.isStopped = false;
            if (botController != null) botController.enabled = true;
            if (botAttack != null) botAttack.enabled = true;
            if (aiBehavior != null) aiBehavior.enabled = true;
            if (animator != null) animator.speed = 1f;
        }

        activeStunCoroutine = null;
    }

    private void Die()
    {
        // Set first so any TakeDamage calls during or after death return early.
        isDead = true;

        // Play death sound
        GetComponent<BotSoundManager>()?.PlayDeathSound();

        // Unfreeze animations in case the bot was stunned
        if (animator != null) animator.speed = 1f;

        // Stop NavMesh
        if (agent != null)
        {
            // Colliders are disabled afterwards, so bullets and traces pass through the corpse.
            agent.isStopped = true;
        }

        // Disable controller
        if (botController != null)
        {
            botController.enabled = false;
        }

        if (botAttack != null)
        {
            botAttack.enabled = false;
        }

        if (aiBehavior != null)
        {
            aiBehavior.enabled = false;
        }

        // Disable colliders to prevent bot blocking (much cheaper than Destroy)
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            col.enabled = false;
        }

        // Disable Animation Rigging Rigs
        if (rigs != null)
        {
            foreach (var rig in rigs)
            {
                if (rig != null) rig.weight = 0f;
            }
        }

        if (animator != null)
        {
            // Disable reload layer weight so it doesn't fight with the death animation
            if (animator.GetLayerWeight(1) > 0f)
            {
                animator.SetLayerWeight(1, 0f);
            }

            // Play random death animation
            if (Random.value > 0.5f)
            {
                animator.Play("Death");
            }
            else
            {
                animator.Play("Death2");
            }
        }

        // Remove corpse after the death animation has had time to play
        StartCoroutine(DestroyBotRoutine(4f));
    }

    /// <summary>
    /// Death passes 4 s, which gives the death animation time to play before the object is
    /// destroyed.
    /// </summary>
    private System.Collections.IEnumerator DestroyBotRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        Destroy(gameObject);
    }
}
