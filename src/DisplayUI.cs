using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Drives the HUD: ammo, grenades, beam energy, ability icon, kill feed, countdown and crosshair.
/// </summary>
public class DisplayUI : MonoBehaviour
{
    #region Text UI
    [Header("UI Text References")]
    [Tooltip("Text element to display the current magazine ammo count.")]
    [SerializeField] private TextMeshProUGUI magazineText;

    [SerializeField] private TextMeshProUGUI granadeText;

    #endregion
    #region KillLog specific

    // ==========================================
    // KILL LOG UI
    // ==========================================
    [Header("Bot Database")]
    [Tooltip("Drag all your BotInfoSO assets here so the Kill Feed can find their icons.")]
    public List<BotInfoSO> botDatabase;
    #endregion
    #region Ammo specific
    // ==========================================
    // RESERVE AMMO ICON SETTINGS
    // ==========================================
    [Tooltip("The maximum reserve ammo capacity. Set this from your weapon script or inspector to calculate icon splitting.")]
    public int maxReserveAmmo = 100;

    /// <summary>
    /// Reserve icons, each standing for an equal share of the weapon's maximum reserve.
    /// </summary>
    public List<GameObject> reservIcon;
    [SerializeField] private Image WeaponIconImage;
    [SerializeField] private Image BeamEnergy;
    [SerializeField] private GameObject Beamgameobject;

    [SerializeField] private Image ability;

    private const string InfinitySymbol = "∞";
    #endregion

    #region Misc

    public GameObject Countdown;
    public TextMeshProUGUI Count;
    private Coroutine activeCountdownCoroutine;

    public GameObject Crosshair;
    public GameObject GunDown;
    #endregion

    #region Kill Log References
    /// <summary>
    /// Kill log slots. The killerName, victimName and weaponIconImage lists must line up with this
    /// one by index.
    /// </summary>
    public List<GameObject> killlogObject;
    public List<TextMeshProUGUI> killerName;
    public List<TextMeshProUGUI> victimName;
    public List<Image> weaponIconImage;

    public Sprite bomb;
    public Sprite SucideIcon;
    public Sprite AbilityKilled;
    public Sprite BotWeaponIcon;
    #endregion

    #region Kill Feed Variables
    // ==========================================
    // KILL LOG UI
    // ==========================================
    [Header("Kill Log Settings")]
    [SerializeField] private float animationSpeed = 5f; // How fast they slide to position

    // Internal tracking
    private List<Animator> killLogAnimators = new List<Animator>();
    private List<RectTransform> killLogRects = new List<RectTransform>();
    /// <summary>
    /// Resting positions, indexed by display order, where entry 0 is the first shown row.
    /// </summary>
    private List<Vector2> originalPositions = new List<Vector2>(); // Stores the "Resting" positions from the Prefab
    private Dictionary<GameObject, Coroutine> logCoroutines = new Dictionary<GameObject, Coroutine>();
    /// <summary>
    /// Slot indices in display order, oldest first.
    /// </summary>
    private List<int> activeLogIndices = new List<int>(); // Tracks which slots are currently enabled

    // --- KILL LOG SETUP ---
    void Awake()
    {
        if (killlogObject != null)
        {
            // Null entries are skipped, so one would shift the animator and rect lists out of step
            // with killlogObject.
            for (int i = 0; i < killlogObject.Count; i++)
            {
                GameObject logObj = killlogObject[i];
                if (logObj != null)
                {
                    Animator anim = logObj.GetComponent<Animator>();
                    RectTransform rect = logObj.GetComponent<RectTransform>();

                    if (anim == null) Debug.LogWarning($"Kill Log Object '{logObj.name}' is missing an Animator component!", logObj);
                    killLogAnimators.Add(anim);
                    killLogRects.Add(rect);

                    if (rect != null) originalPositions.Add(rect.anchoredPosition);
                    else originalPositions.Add(Vector2.zero);
                }
            }
        }
    }

    /// <summary>
    /// Slides each active slot toward the resting position of its display row, so slots move up as
    /// older ones leave.
    /// </summary>
    void Update()
    {
        // Sliding animation logic for the active slots
        for (int i = 0; i < activeLogIndices.Count; i++)
        {
            int activeIndex = activeLogIndices[i];

            if (activeIndex < killLogRects.Count && i < originalPositions.Count)
            {
                RectTransform rectToMove = killLogRects[activeIndex];
                Vector2 targetPosition = originalPositions[i];

                // Smoothly interpolate (Lerp) the current position towards the target position
                if (Vector2.Distance(rectToMove.anchoredPosition, targetPosition) > 0.1f)
                {
                    // Lerp by deltaTime times speed eases in, and the snap below ends the approach
                    // within 0.1 units.
                    rectToMove.anchoredPosition = Vector2.Lerp(rectToMove.anchoredPosition, targetPosition, Time.deltaTime * animationSpeed);
                }
                else
                {
                    rectToMove.anchoredPosition = targetPosition;
                }
            }
        }
    }
    #endregion


    #region Amunition UI Update
    /// <summary>
    /// Beam weapons show an energy bar in place of the magazine count and reserve icons.
    /// </summary>
    public void UpdateAmmo(int currentMagazine, int reserveAmmo, int maxReserveForWeapon, bool isBeamWeapon, Sprite WeaponIcon, float currentBeamEnergy)
    {
        if (magazineText == null || WeaponIconImage == null || Beamgameobject == null || granadeText == null) return;

        if (isBeamWeapon)
        {
            magazineText.gameObject.SetActive(false);

            foreach (GameObject g in reservIcon) g.SetActive(false);

            Beamgameobject.gameObject.SetActive(true);

            // Maps energy 0 to fill 0.5 and energy 1 to fill 0, so the bar covers at most half the
            // image.
            BeamEnergy.fillAmount = 0.5f - currentBeamEnergy / 2;
        }
        else
        {
            magazineText.gameObject.SetActive(true);

            Beamgameobject.gameObject.SetActive(false);

            // Calculate how much ammo each individual icon represents
            // The reserve is treated as at least 1 to prevent a divide-by-zero error if weapon has 0 reserve
            float ammoPerIcon = (float)(maxReserveForWeapon > 0 ? maxReserveForWeapon : 1) / reservIcon.Count;

            // Loop through the icons
            for (int i = 0; i < reservIcon.Count; i++)
            {
                // If our current reserveAmmo is strictly greater than the threshold for this icon, show it!
                if (reserveAmmo > (ammoPerIcon * i))
                {
                    reservIcon[i].SetActive(true);
                }
                else
                {
                    reservIcon[i].SetActive(false);
                }
            }

            magazineText.text = currentMagazine.ToString();
            // Ten rounds or fewer are shown in red.
            if (currentMagazine < 11)
            {
                magazineText.color = Color.red;
            }
            else
            {
                magazineText.color = Color.white;
            }
        }
        WeaponIconImage.sprite = WeaponIcon;
    }

    public void UpdateGranade(int granade)
    {
         if (granadeText == null) return;
        granadeText.text = granade.ToString();

        // Red means no grenades are left.
        if (granade < 1)
        { granadeText.color = Color.red; }
        else
        {
            granadeText.color = Color.white;
        }
    }

    public void UpdateAbility(Sprite abilityIcon)
    {
        // 1. Safety check if no ability icon was provided
        if (abilityIcon == null) return;

        // 2. Change the sprite (picture) of the Image component
        ability.sprite = abilityIcon;
    }

    #endregion

        #region Kill Log UI

    /// <summary>
    /// A killer name containing a bot name takes that bot's icon. Otherwise the cause name picks a
    /// special icon, and the bot fallback is used only when no icon was passed.
    /// </summary>
    public void ShowKillLog(string killerName, string victimName, Sprite weaponIcon, string weaponName = "")
    {
        // 1. If the killer is a known bot, use that bot's weapon icon
        bool foundBot = false;
        if (botDatabase != null && botDatabase.Count > 0 && !string.IsNullOrEmpty(killerName))
        {
            foreach (BotInfoSO bot in botDatabase)
            {
                // Case-insensitive substring match, so the first bot in the list whose name
                // appears in the killer name wins.
                if (bot != null && !string.IsNullOrEmpty(bot.botName) && killerName.IndexOf(bot.botName, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    weaponIcon = bot.weaponIcon;
                    foundBot = true;
                    break;
                }
            }
        }

        // Otherwise pick an icon for the cause of death
        if (!foundBot)
        {
            if (weaponName == "Explosion" && bomb != null)
            {
                weaponIcon = bomb;
            }
            else if (weaponName == "Suicide" && SucideIcon != null)
            {
                weaponIcon = SucideIcon;
            }
            else if (weaponName == "Electric Field" && AbilityKilled != null)
            {
                weaponIcon = AbilityKilled;
            }
            else if (BotWeaponIcon != null && weaponIcon == null)
            {
                weaponIcon = BotWeaponIcon;
            }
        }

        // 2. Find first available slot
        int freeIndex = -1;
        // Takes the lowest slot not currently shown.
        for (int i = 0; i < killlogObject.Count; i++)
        {
            if (!activeLogIndices.Contains(i))
            {
                freeIndex = i;
                break;
            }
        }

        // 3. Find oldest slot if all are busy
        if (freeIndex == -1 && activeLogIndices.Count > 0)
        {
            int oldestIndex = activeLogIndices[0];
            GameObject oldLog = killlogObject[oldestIndex];
            if (logCoroutines.ContainsKey(oldLog) && logCoroutines[oldLog] != null) StopCoroutine(logCoroutines[oldLog]);

            activeLogIndices.RemoveAt(0);
            freeIndex = oldestIndex;
        }

        // 4. Update and set text/icon
        if (freeIndex != -1)
        {
            // The reused slot is appended last and so moves to the newest row.
            activeLogIndices.Add(freeIndex);
            ActivateLogSlot(freeIndex, killerName, victimName, weaponIcon, killLogAnimators[freeIndex]);
        }
    }

    void ActivateLogSlot(int index, string kName, string vName, Sprite icon, Animator anim)
    {
        GameObject targetObject = killlogObject[index];

        // Stops any hide timer still running from this slot's previous entry.
        if (logCoroutines.ContainsKey(targetObject) && logCoroutines[targetObject] != null) StopCoroutine(logCoroutines[targetObject]);

        killerName[index].text = kName;
        victimName[index].text = vName;

        if (icon != null)
        {
            weaponIconImage[index].sprite = icon;
            weaponIconImage[index].enabled = true;
        }
        else
        {
            weaponIconImage[index].enabled = false;
        }

        if (!targetObject.activeSelf) targetObject.SetActive(true);
        if (anim != null) anim.SetBool("Active", true);

        // The entry hides after 5 seconds.
        logCoroutines[targetObject] = StartCoroutine(HideKillLogAfterDelay(anim, index, 5f));
    }

    IEnumerator HideKillLogAfterDelay(Animator anim, int index, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (anim != null) anim.SetBool("Active", false);

        // Removing the index lets the rows below slide up.
        if (activeLogIndices.Contains(index)) activeLogIndices.Remove(index);

        // The 0.5 s wait lets the hide animation play before the slot is reset.
        yield return new WaitForSeconds(0.5f);

        if (index < killLogRects.Count && index < originalPositions.Count)
        {
            // Resets the slot to the resting position of row index, which is its own slot number
            // here rather than a display row.
            killLogRects[index].anchoredPosition = originalPositions[index];
        }
    }

    // --- COUNTDOWN METHODS ---

    public void CountDown(float count)
    {
        // 1. Safety check
        if (Countdown == null || Count == null) return;

        // 2. If we are already counting down, stop the old one so they don't overlap!
        if (activeCountdownCoroutine != null)
        {
            StopCoroutine(activeCountdownCoroutine);
            activeCountdownCoroutine = null;
        }

        // 3. Start the new countdown, or make sure it's closed if count is 0
        if (count > 0)
        {
            activeCountdownCoroutine = StartCoroutine(ProcessCountdown(count));
        }
        else
        {
            Countdown.SetActive(false);
        }
    }

    /// <summary>
    /// Shows whole-second steps counting down from the given value; a fractional start shows
    /// fractional numbers.
    /// </summary>
    IEnumerator ProcessCountdown(float seconds)
    {
        Countdown.SetActive(true);
        float currentSeconds = seconds;

        // 3. Loop the exact number of seconds given
        while (currentSeconds > 0)
        {
            // Update the text to show the current number
            Count.text = currentSeconds.ToString();

            // Wait exactly 1 second before decrementing
            yield return new WaitForSeconds(1.0f);
            currentSeconds--;
        }

        // 4. Time is up! Hide the UI and clear the coroutine reference
        Countdown.SetActive(false);
        // Clears the reference so CountDown will not stop a coroutine that has already finished.
        activeCountdownCoroutine = null;
    }

    /// <summary>
    /// Exactly one of crosshair and gun-down is active; neither reference is checked for null.
    /// </summary>
    public void GunDownUI(bool isGunDown)
    {
        // Toggle so only the right one stays on
        this.Crosshair.SetActive(!isGunDown); // Shows crosshair ONLY if not gun down
        GunDown.SetActive(isGunDown);         // Shows gun down UI ONLY if actually gun down
    }

    #endregion
}
