using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class LevelSystem : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private int xpPerKill = 50;
    [SerializeField] private int xpPerWin = 200;
    [SerializeField] private int baseXPNextLevel = 1000;
    [SerializeField] private float xpMultiplier = 1.2f;

    [Header("UI & Effects")]
    public GameObject levelUpEffectObject;
    public TextMeshProUGUI levelText;

    private int currentXP;
    private int currentLevel;

    void Start()
    {
        // 1. Load saved data
        currentLevel = Mathf.Max(1, PlayerPrefs.GetInt("Level", 1));
        currentXP = PlayerPrefs.GetInt("TotalXP", 0);

        // 2. If it's a first-time setup, save the base data immediately
        if (!PlayerPrefs.HasKey("Level"))
        {
            SaveLevelData();
        }

        // 3. Check if there are pending match results to add from the last game
        if (PlayerPrefs.HasKey("PendingMatchKills"))
        {
            int lastKills = PlayerPrefs.GetInt("PendingMatchKills", 0);
            bool lastWon = PlayerPrefs.GetInt("PendingMatchWon", 0) == 1;

            // Clear the pending data so it doesn't stack twice
            PlayerPrefs.DeleteKey("PendingMatchKills");
            PlayerPrefs.DeleteKey("PendingMatchWon");

            // AddMatchResults saves and then checks for level ups itself.
            AddMatchResults(lastKills, lastWon);
        }
        else
        {
            // Simply refresh UI and check for missed sudden level ups
            CheckForLevelUp();
        }
    }

    /// <summary>
    /// Call this function at the end of a game match with your kill count and win status.
    /// </summary>
    public void AddMatchResults(int kills, bool won)
    {
        // Example with default values: 3 kills and a win give 3*50+200 = 350 XP.
        int earnedXP = (kills * xpPerKill) + (won ? xpPerWin : 0);
        currentXP += earnedXP;

        SaveLevelData();
        CheckForLevelUp();
    }
    /// <summary>
    /// Restores level 1 with zero XP and stores it at once.
    /// </summary>
    public void resetXpAndLevel()
    {
        currentXP = 0;
        currentLevel = 1;
        SaveLevelData();
        UpdateUI();
    }

    /// <summary>
    /// Leftover XP carries over: with base 1000 and multiplier 1.2, 1500 XP at level 1 costs 1000,
    /// leaving 500 against the 1200 needed for level 2.
    /// </summary>
    private void CheckForLevelUp()
    {
        bool leveledUp = false;

        // Use a while loop so a massive match win can instantly pass multiple levels
        while (currentXP >= GetXPRequiredForLevel(currentLevel))
        {
            currentXP -= GetXPRequiredForLevel(currentLevel);
            currentLevel++;
            leveledUp = true;
        }

        if (leveledUp)
        {
            // Saved again because the loop changed both level and the remaining XP after the save
            // in AddMatchResults.
            SaveLevelData();
            StartCoroutine(ShowLevelUpEffect());
        }

        UpdateUI();
    }

    /// <summary>
    /// Level 1 needs 1000, level 2 needs 1200 and level 3 about 1440, rounded to the nearest whole
    /// point.
    /// </summary>
    private int GetXPRequiredForLevel(int level)
    {
        return Mathf.RoundToInt(baseXPNextLevel * Mathf.Pow(xpMultiplier, level - 1));
    }

    private void SaveLevelData()
    {
        PlayerPrefs.SetInt("Level", currentLevel);
        PlayerPrefs.SetInt("TotalXP", currentXP);
        PlayerPrefs.Save();
    }

    private void UpdateUI()
    {
        if (levelText != null)
        {
            levelText.text = currentLevel.ToString();
        }
    }

    private IEnumerator ShowLevelUpEffect()
    {
        if (levelUpEffectObject != null)
        {
            levelUpEffectObject.SetActive(true);
            // Only the first effect coroutine's timing applies; the object stays visible for 5
            // seconds.
            yield return new WaitForSeconds(5f);
            levelUpEffectObject.SetActive(false);
        }
    }
}
