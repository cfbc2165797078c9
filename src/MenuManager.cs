/*
 * Drives the main menu by switching panels, showing hero details and reading player stats from
 * PlayerPrefs. It also stores the avatar and graphics-quality choices and watches the network
 * connection. Connection state reaches ConnexionLostPanel by two paths: the Photon callbacks
 * OnDisconnected and OnConnectedToMaster, and the CheckConnection coroutine, which polls once a
 * second. Between them they show or hide the panel. Start runs that watcher first, then asks for a
 * name if none is saved. After that it fills the stats, restores the avatar and applies the saved
 * quality level. The stats come from keys written elsewhere, such as the Level key the level
 * system saves.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviourPunCallbacks
{
    public GameObject ExitPanel;
    public GameObject ConnexionLostPanel;
    public GameObject ProfilePanel;
    public GameObject HeroesProfile;
    public GameObject MenuButtons;
    public GameObject VersionText;
    public GameObject LoginPanell;
    public GameObject SettingPanel;
    public GameObject BattlepassButton;
    public GameObject HelpPanel;

    [SerializeField] private TMP_InputField Username;
    [SerializeField] private TextMeshProUGUI PlayerName;

    /// <summary>
    /// Set by OnConnectedToMaster and never cleared; until then, a Photon client that is not
    /// connected is not treated as a lost connection.
    /// </summary>
    private bool hasConnectedOnce = false;
    /// <summary>
    /// Charachters and effects are indexed together, so effects needs at least as many entries as
    /// Charachters; abilityListImage needs entries 0 to 3.
    /// </summary>
    public List<GameObject> Charachters;
    public List<GameObject> effects;
    public List<Sprite> abilityListImage;

    public Image Abilityimage;
    public TextMeshProUGUI abilityText;
    public TextMeshProUGUI HeroNameText;
    public TextMeshProUGUI HeroDescriptionText;

    [Header("Player Stats UI")]
    public TextMeshProUGUI totalKillsText;
    public TextMeshProUGUI totalWinsText;
    public TextMeshProUGUI winRateText;
    public TextMeshProUGUI bestStrikeText;
    public TextMeshProUGUI Level;

    [Header("Avatar Settings")]
    public Image playerAvatarDisplay;
    public List<Sprite> availableAvatars;
    private int selectedAvatarIndex = 0;

    /// <summary>
    /// Hidden while the avatar panel is open and shown again when it closes, including through
    /// SaveAvatar.
    /// </summary>
    public List<GameObject> menuprofiletodisable;
    public GameObject avatarSelectionPanel; // Assign your avatar square panel here

    [Header("Quality Controls")]
    [SerializeField] private Toggle mediumQualityToggle;
    [SerializeField] private Toggle highQualityToggle;

    public void Openavatarselection()
    {
        foreach (GameObject obj in menuprofiletodisable) obj.SetActive(false);
        avatarSelectionPanel.SetActive(true);
    }

    public void Closeavatarselection()
    {
        avatarSelectionPanel.SetActive(false);
        foreach (GameObject obj in menuprofiletodisable) obj.SetActive(true);
    }

    public void SelectCharachter(int index)
    {
        // An out-of-range index changes nothing; the character shown before stays shown.
        if (index >= 0 && index < Charachters.Count)
        {
            foreach (GameObject character in Charachters)
            {
                character.SetActive(false);
                // All effects are turned off along with the characters, so only the chosen pair
                // ends up active.
                effects.ForEach(effect => effect.SetActive(false));
            }
            Charachters[index].SetActive(true);
            effects[index].SetActive(true);

            // Only indices 0 to 3 have hero text; a valid higher index, possible when the list is
            // longer, clears the image and every text field.
            switch (index)
            {
                case 0:
                    Abilityimage.sprite = abilityListImage[0];
                    abilityText.text = "Ability: His signature ability deploys a Energy Shield, allowing him to absorb enemy fire while his team advances safely.";
                    HeroDescriptionText.text = "Specialized in holding the frontline. Nova is equipped with a high-tech Beam Rifle for precision damage.";
                    HeroNameText.text = "NOVA";
                    break;
                case 1:
                    Abilityimage.sprite = abilityListImage[1];
                    abilityText.text = "Ability: His Cloaking ability renders him nearly invisible for a short time, allowing him to slip past enemy defenses";
                    HeroDescriptionText.text = "A silent flanker who strikes from the shadows.";
                    HeroNameText.text = "ASH";
                    break;
                case 2:
                    Abilityimage.sprite = abilityListImage[2];
                    abilityText.text = "Ability: His unique Radar Pulse ability reveals all enemy positions to the entire team, making it impossible for enemies to hide or ambush.";
                    HeroDescriptionText.text = "Expert in battlefield surveillance.";
                    HeroNameText.text = "TERRA";
                    break;
                case 3:
                    Abilityimage.sprite = abilityListImage[3];
                    abilityText.text = "Ability: His Electric Field ability covers the floor in high-voltage energy, damaging any enemy who dares to step inside and flushing targets out of cover";
                    HeroDescriptionText.text = "Master of locking down territory";
                    HeroNameText.text = "BLITZ";
                    break;
                default:
                    Abilityimage.sprite = null;
                    abilityText.text = "";
                    HeroDescriptionText.text = "";
                    HeroNameText.text = "";
                    break;
            }
        }
    }

    public void OpenExitPanel() { CloseOpenPanels(HeroesProfile); ExitPanel.SetActive(true); }
    public void CloseExitPanel() { ExitPanel.SetActive(false); }
    public void ExitGame() { Application.Quit(); }
    public void OpenProfilePanel() { CloseOpenPanels(HeroesProfile); ProfilePanel.SetActive(true); UpdatePlayerStatsUI(); }
    public void CloseProfilePanel() { ProfilePanel.SetActive(false); }
    public void OpenHeroesProfile() { CloseOpenPanels(HeroesProfile); HeroesProfile.SetActive(true); MenuButtons.SetActive(false); VersionText.SetActive(false); BattlepassButton.SetActive(false); }
    public void CloseHeroesProfile() { HeroesProfile.SetActive(false); MenuButtons.SetActive(true); VersionText.SetActive(true); BattlepassButton.SetActive(true); }

    /// <summary>
    /// Hides each of the five main panels except the one passed in. For example, OpenExitPanel
    /// passes HeroesProfile, so the hero view is left as it was. LoginPanell and HelpPanel are
    /// never touched here.
    /// </summary>
    private void CloseOpenPanels(GameObject other)
    {
        if (other != ExitPanel) ExitPanel.SetActive(false);
        if (other != ConnexionLostPanel) ConnexionLostPanel.SetActive(false);
        if (other != ProfilePanel) ProfilePanel.SetActive(false);
        if (other != HeroesProfile) HeroesProfile.SetActive(false);
        if (other != SettingPanel) SettingPanel.SetActive(false);
    }

    public void OpenLoginPanel() { CloseOpenPanels(HeroesProfile); LoginPanell.SetActive(true); }
    private void CloseLoginPanel() { LoginPanell.SetActive(false); }
    public void OpenHelpPanel() { HelpPanel.SetActive(true); }
    public void CloseHelpPanel() { HelpPanel.SetActive(false); }

    public void Login()
    {
        // An empty name is ignored and the login panel stays open.
        if (!string.IsNullOrEmpty(Username.text))
        {
            PhotonNetwork.LocalPlayer.NickName = Username.text;
            PlayerPrefs.SetString("PlayerName", Username.text);
            PlayerPrefs.Save();
            PlayerName.text = PlayerPrefs.GetString("PlayerName");
            CloseLoginPanel();
        }
    }

    /// <summary>
    /// Only hides the panel and calls nothing on Photon; if the connection is still lost,
    /// CheckConnection shows the panel again within about a second.
    /// </summary>
    public void RetryConnection() { ConnexionLostPanel.SetActive(false); }
    public void CloseConnexionProblem() { ConnexionLostPanel.SetActive(false); }

    void Start()
    {
        // The watcher starts before anything else and loops for the life of this component.
        StartCoroutine(CheckConnection());

        // No saved name means a first visit, so the login panel opens; otherwise the saved name
        // becomes the nickname and the label.
        if (!PlayerPrefs.HasKey("PlayerName"))
        {
            OpenLoginPanel();
        }
        else
        {
            PhotonNetwork.LocalPlayer.NickName = PlayerPrefs.GetString("PlayerName");
            PlayerName.text = PlayerPrefs.GetString("PlayerName");
        }

        UpdatePlayerStatsUI();
        LoadSavedAvatar();

        // Apply saved quality on menu startup
        int savedQuality = PlayerPrefs.GetInt("GameQuality", 0);
        // With no saved key, quality index 0 is applied.
        QualitySettings.SetQualityLevel(savedQuality);

        // Sync UI Toggle visuals safely without firing events
        if (mediumQualityToggle != null && highQualityToggle != null)
        {
            // SetIsOnWithoutNotify moves the toggles without firing their listeners. A saved index
            // other than 0 or 1 leaves both toggles off.
            mediumQualityToggle.SetIsOnWithoutNotify(savedQuality == 0);
            highQualityToggle.SetIsOnWithoutNotify(savedQuality == 1);
        }
    }

    private void UpdatePlayerStatsUI()
    {
        int totalWins = PlayerPrefs.GetInt("TotalWins", 0);
        int totalLosses = PlayerPrefs.GetInt("TotalLosses", 0);
        int totalKills = PlayerPrefs.GetInt("TotalKills", 0);
        int bestStreak = PlayerPrefs.GetInt("BestStrike", 0);
        int currentLevel = PlayerPrefs.GetInt("Level", 1); // Fetch level straight from PlayerPrefs

        // Matches are counted as wins plus losses, so win rate stays 0 until at least one result
        // is saved. For example, 3 wins and 1 loss give 75.0%.
        int totalMatches = totalWins + totalLosses;
        float winRate = 0f;

        if (totalMatches > 0)
        {
            winRate = ((float)totalWins / totalMatches) * 100f;
        }

        if (totalKillsText != null) totalKillsText.text = "Kills: " + totalKills.ToString();
        if (totalWinsText != null) totalWinsText.text = "Wins: " + totalWins.ToString();
        // F1 formats the rate with one decimal place.
        if (winRateText != null) winRateText.text = "Win Rate: " + winRate.ToString("F1") + "%";
        if (bestStrikeText != null) bestStrikeText.text = "Best Strike: " + bestStreak.ToString();
        if (Level != null) Level.text = "Level: " + currentLevel.ToString();
    }

    public void SetQualityLevel(int qualityIndex)
    {
        int currentQuality = PlayerPrefs.GetInt("GameQuality", 0);
        // Compares against the saved value, not the live QualitySettings level, and skips the
        // write when they match.
        if (currentQuality != qualityIndex)
        {
            QualitySettings.SetQualityLevel(qualityIndex);
            PlayerPrefs.SetInt("GameQuality", qualityIndex);
            PlayerPrefs.Save();
        }
    }

    public void SelectAvatar(int index)
    {
        // Only previews the sprite; the choice persists once SaveAvatar stores it. Out-of-range
        // indices are ignored.
        if (index >= 0 && index < availableAvatars.Count)
        {
            selectedAvatarIndex = index;
            if (playerAvatarDisplay != null) playerAvatarDisplay.sprite = availableAvatars[index];
        }
    }

    public void SaveAvatar()
    {
        PlayerPrefs.SetInt("SavedAvatarIndex", selectedAvatarIndex);
        PlayerPrefs.Save();
        Closeavatarselection(); // Shut panel cleanly behind the scenes
    }

    private void LoadSavedAvatar()
    {
        selectedAvatarIndex = PlayerPrefs.GetInt("SavedAvatarIndex", 0);
        if (playerAvatarDisplay != null && availableAvatars.Count > 0)
        {
            // A saved index that no longer fits the list, for example after sprites were removed,
            // falls back to the first avatar.
            if (selectedAvatarIndex >= 0 && selectedAvatarIndex < availableAvatars.Count)
                playerAvatarDisplay.sprite = availableAvatars[selectedAvatarIndex];
            else playerAvatarDisplay.sprite = availableAvatars[0];
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // DisconnectByClientLogic is the cause when this client calls Disconnect itself, such as
        // on a connection timeout, so those disconnects do not raise the panel.
        if (cause != DisconnectCause.DisconnectByClientLogic)
        {
            CloseOpenPanels(HeroesProfile);
            ConnexionLostPanel.SetActive(true);
        }
    }

    public override void OnConnectedToMaster()
    {
        hasConnectedOnce = true;
        ConnexionLostPanel.SetActive(false);
    }

    private IEnumerator CheckConnection()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);

            // The device reports no network at all.
            bool iPhoneOffline = Application.internetReachability == NetworkReachability.NotReachable;
            bool photonLostButIHaveConnected = hasConnectedOnce && !PhotonNetwork.IsConnected;
            // The client states that count as a connection still in progress.
            bool isConnecting = PhotonNetwork.NetworkClientState == ClientState.ConnectingToNameServer ||
                                PhotonNetwork.NetworkClientState == ClientState.Authenticating ||
                                PhotonNetwork.NetworkClientState == ClientState.ConnectingToMasterServer;

            // The panel opens when the device is offline or Photon has dropped after an earlier
            // connection, unless a connection is under way. It closes only when Photon reports
            // connected; in any other case it keeps its current state.
            if ((iPhoneOffline || photonLostButIHaveConnected) && !isConnecting)
            {
                if (!ConnexionLostPanel.activeSelf) ConnexionLostPanel.SetActive(true);
            }
            else if (PhotonNetwork.IsConnected)
            {
                if (ConnexionLostPanel.activeSelf) ConnexionLostPanel.SetActive(false);
            }
        }
    }
}
