/*
 * Drives the floating name-and-health label of a player or bot. Start records each object's base
 * scale, fills in the name and hides the label for the locally owned player. Update eases the
 * health bar toward the current health ratio. LateUpdate turns the label to match the camera's
 * orientation and scales it in proportion to camera distance so its on-screen size stays roughly
 * constant. initialAdditionalScales is built in the same order as additionalTransformsToScale, so
 * the two lists are paired by index.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using System.Collections.Generic;

public class PlayerUIController : MonoBehaviourPunCallbacks
{
    [Header("UI References")]
    [Tooltip("The parent GameObject containing the primary UI like the health bar and name text.")]
    public GameObject uiContainer;
    [Tooltip("The Image component used as the health bar's fill.")]
    public Image healthBarFill;
    public ChocDino.UIFX.GlowFilter GlowHealthBar;
    [Tooltip("The Text component used for displaying the player/bot's name.")]
    public Text playerNameText;
    public Image Mark;
    public ChocDino.UIFX.GlowFilter GlowMark;
    [Header("Additional Objects")]
    [Tooltip("Drag any other separate UI objects here that should also maintain a constant size.")]
    public List<Transform> additionalTransformsToScale;
    [Header("Object References")]
    [Tooltip("Reference to the PlayerHealth script (Leave empty if this is a bot).")]
    public PlayerHealth playerHealth;
    [Tooltip("Reference to the BotHealth script (Leave empty if this is a player).")]
    public BotHealth botHealth;

    [Header("Screen Space Settings")]
    [Tooltip("Adjust this to change the size of the UI on screen. Higher value = bigger UI.")]
    public float scaleFactor = 0.1f;

    [Tooltip("Minimum distance for scaling calculations. Prevents UI from becoming too small when very close.")]
    public float minDistance = 2f; // Minimum distance for scaling calculations

    private Camera mainCamera;
    private Vector3 initialContainerScale;
    private List<Vector3> initialAdditionalScales;

    void Start()
    {
        mainCamera = Camera.main;

        if (uiContainer == null)
        {
            Debug.LogError("UI Container is not assigned in the inspector!", this);
            return;
        }

        if (healthBarFill != null)
        {
            // When a fill image is set, this replaces any inspector-assigned glow with the one on
            // the fill image itself.
            GlowHealthBar = healthBarFill.GetComponent<ChocDino.UIFX.GlowFilter>();
        }

        // Store the object's original scales.
        initialContainerScale = uiContainer.transform.localScale;
        initialAdditionalScales = new List<Vector3>();
        foreach (Transform t in additionalTransformsToScale)
        {
            // A null entry still adds Vector3.one so both lists keep the same length and the
            // indexes used in LateUpdate stay aligned.
            initialAdditionalScales.Add(t != null ? t.localScale : Vector3.one);
        }

        bool isLocalPlayer = false;
        // The player branch needs both playerHealth and a PhotonView; the bot branch is tried only
        // when that fails.
        if (playerHealth != null && photonView != null)
        {
            if (playerNameText != null && photonView.Owner != null)
            {
                playerNameText.text = photonView.Owner.NickName;
            }
            isLocalPlayer = photonView.IsMine;
        }
        else if (botHealth != null)
        {
            if (playerNameText != null)
            {
                // The bot's name comes from a BotHealth found up the hierarchy rather than from
                // the botHealth field, falling back to "Bot" when none is found.
                BotHealth health = GetComponentInParent<BotHealth>();
                if (health != null)
                {
                    playerNameText.text = health.botInfo.botName;
                }
                else
                {
                    playerNameText.text = "Bot";
                }
            }
            isLocalPlayer = false; // Bots are never the "local player"
        }

        // Disable the UI if this is the local player
        if (isLocalPlayer)
        {
            uiContainer.SetActive(false);
            foreach (Transform t in additionalTransformsToScale)
            {
                if (t != null) t.gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        // Update Health Bar
        if (healthBarFill != null)
        {
            // A currentHealth of -1 marks that no health source is assigned, and the fill is then
            // left as it is.
            float currentHealth = -1f, maxHealth = 1f;
            if (playerHealth != null)
            {
                currentHealth = playerHealth.CurrentHealth;
                maxHealth = playerHealth.maxHealth;
            }
            else if (botHealth != null)
            {
                currentHealth = botHealth.CurrentHealth;
                maxHealth = botHealth.maxHealth;
            }

            if (currentHealth >= 0)
            {
                // For example, 75 of 100 health gives 0.75; the Lerp below closes about a sixth of
                // the remaining gap per frame at 60 fps (10 / 60).
                float healthPercent = currentHealth / maxHealth;
                // Smoothly interpolate the health bar's fill amount.
                healthBarFill.fillAmount = Mathf.Lerp(healthBarFill.fillAmount, healthPercent, Time.deltaTime * 10f);
            }
        }
    }

    void LateUpdate()
    {
        // The camera is cached once in Start, so a label created before any main camera exists
        // never turns or scales.
        if (mainCamera == null) return;

        // Face the camera.
        transform.LookAt(transform.position + mainCamera.transform.rotation * Vector3.forward, mainCamera.transform.rotation * Vector3.up);

        // Calculate scale multiplier based on distance.
        float distance = Mathf.Max(Vector3.Distance(transform.position, mainCamera.transform.position), minDistance);

        // --- Scale the UI ---

        // Scale the Main UI Container.
        if (uiContainer != null && uiContainer.activeInHierarchy)
        {
            // Scale grows linearly with distance to offset perspective shrinking: at 20 units with
            // scaleFactor 0.1 the container is twice its base scale, and anything closer than
            // minDistance (2) is treated as 2, giving 0.2 times.
            uiContainer.transform.localScale = initialContainerScale * distance * scaleFactor;
        }

        // Scale all additional objects in the list.
        for (int i = 0; i < additionalTransformsToScale.Count; i++)
        {
            Transform t = additionalTransformsToScale[i];
            if (t != null && t.gameObject.activeInHierarchy)
            {
                t.localScale = initialAdditionalScales[i] * distance * scaleFactor;
            }
        }
    }
}
