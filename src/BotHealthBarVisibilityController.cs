/*
 * Shows a bot's child health bar UI for a set time after each hit and forces its fill, mark and
 * glow colors to red. Awake finds the PlayerUIController in the children and disables this
 * component if there is none. Start fills in any missing glow filters, then applies the hidden
 * state. OnBotHit shows the bar and restarts a single hide timer, so repeated hits extend how long
 * it stays visible rather than stacking timers.
 */
using UnityEngine;
using UnityEngine.UI;
using ChocDino.UIFX;
using System.Collections;

// Ensure the GameObject has a BotHealth component
[RequireComponent(typeof(BotHealth))]
public class BotHealthBarVisibilityController : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("How long enemy health bars stay visible after being hit (in seconds)")]
    public float enemyHealthBarDuration = 3f;
    
    private PlayerUIController playerUIController;
    /// <summary>
    /// Handle of the pending hide timer, or null when none is running, so ShowEnemyHealthBar knows
    /// whether one must be stopped first.
    /// </summary>
    private Coroutine hideHealthBarCoroutine;
    private bool isEnemyHealthBarVisible = false;
    
    private void Awake()
    {
        // Get the PlayerUIController from child objects
        playerUIController = GetComponentInChildren<PlayerUIController>();
        
        if (playerUIController == null)
        {
            Debug.LogError("BotHealthBarVisibilityController requires a PlayerUIController component on a child GameObject!");
            // Disabling here also keeps Start from running, so the glow setup and the initial hide
            // are skipped.
            enabled = false;
        }
    }
    
    private void Start()
    {
        // Glow filters are looked up before the first visibility pass so that this pass can
        // recolor them too.
        InitializeGlowComponents();
        UpdateHealthBarVisibility();
    }
    
    private void InitializeGlowComponents()
    {
        if (playerUIController != null)
        {
            // Initialize glow components if not already set
            if (playerUIController.GlowHealthBar == null && playerUIController.healthBarFill != null)
            {
                playerUIController.GlowHealthBar = playerUIController.healthBarFill.GetComponent<GlowFilter>();
            }
            
            if (playerUIController.GlowMark == null && playerUIController.Mark != null)
            {
                playerUIController.GlowMark = playerUIController.Mark.GetComponent<GlowFilter>();
            }
        }
    }
    
    public void UpdateHealthBarVisibility()
    {
        // Without a container there is nothing to toggle, so the recoloring below is skipped as
        // well.
        if (playerUIController == null || playerUIController.uiContainer == null)
            return;
        
        // Handle bot health UI visibility
        playerUIController.uiContainer.SetActive(isEnemyHealthBarVisible);
        
        // Force red color for bot health bar
        if (playerUIController.healthBarFill != null)
        {
            // Colors are reapplied at every show and hide, so any color set elsewhere is
            // overwritten on each call.
            playerUIController.healthBarFill.color = Color.red;
        }
        
        if (playerUIController.GlowHealthBar != null)
        {
            playerUIController.GlowHealthBar.Color = Color.red;
        }
        
        if (playerUIController.Mark != null)
        {
            playerUIController.Mark.color = Color.red;
        }
        
        if (playerUIController.GlowMark != null)
        {
            playerUIController.GlowMark.Color = Color.red;
        }
    }
    
    // Public method to be called when the bot is hit
    public void OnBotHit()
    {
        ShowEnemyHealthBar();
    }
    
    private void ShowEnemyHealthBar()
    {
        // Cancel any existing hide coroutine
        if (hideHealthBarCoroutine != null)
        {
            // Stopping the old timer before starting a new one means that a hit 2 s into a 3 s
            // window keeps the bar up until 3 s after that hit, 5 s in all, instead of hiding it
            // at 3 s.
            StopCoroutine(hideHealthBarCoroutine);
        }
        
        // Show the health bar
        isEnemyHealthBarVisible = true;
        UpdateHealthBarVisibility();
        
        // Start coroutine to hide after duration
        hideHealthBarCoroutine = StartCoroutine(HideEnemyHealthBarAfterDelay());
    }
    
    private IEnumerator HideEnemyHealthBarAfterDelay()
    {
        yield return new WaitForSeconds(enemyHealthBarDuration);
        
        // Hide enemy health bar
        isEnemyHealthBarVisible = false;
        UpdateHealthBarVisibility();
        
        // Cleared so the next hit does not try to stop a coroutine that has already finished.
        hideHealthBarCoroutine = null;
    }
}
