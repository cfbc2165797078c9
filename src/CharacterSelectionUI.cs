/*
 * Runs a networked hero-pick screen: each player picks a hero from buttons ordered like
 * spawnManager.characterPrefabs, previews it with a faded-in world image, name text and VFX, then
 * presses READY. Picks are shared through the Photon player properties "character" and "team", and
 * every property change, join or leave rebuilds which buttons teammates have locked and whose name
 * sits under each slot. Update polls GameTimer every frame to show a countdown or status line.
 * Once a match runs, a ready player gets the fade-and-spawn sequence, and a player who saw the
 * countdown without readying is given a random free hero. ForceDeselect clears both local and
 * shared pick state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;
using Kamgam.UGUIWorldImage;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Kamgam.UGUIParticles;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class CharacterSelectionUI : MonoBehaviourPunCallbacks
{
    [Header("UI Components")]
    public GameObject[] selectionPannels;
    /// <summary>
    /// Used in parallel with characterButtons, characterVFX, playerNameTexts, inactiveBackgrounds
    /// and spawnManager.characterPrefabs: index i of each refers to the same hero.
    /// </summary>
    public WorldImage[] worldImages;

    public GameObject[] characterVFX;
    public Button[] characterButtons;

    [Header("Button States")]
    public GameObject[] inactiveBackgrounds;

    public Button startButton;
    public TextMeshProUGUI startButtonText;

    [Header("Text Components")]
    public TextMeshProUGUI characterNameText;
    public TextMeshProUGUI characterDescriptionText;
    public TextMeshProUGUI gameStatusText;
    public TextMeshProUGUI[] playerNameTexts;

    [Header("References")]
    public SpawnManager spawnManager;

    /// <summary>
    /// characterSelected and mySelectedIndex are set together in SelectCharacterInternal and
    /// cleared together in ForceDeselect.
    /// </summary>
    private bool characterSelected = false;
    /// <summary>
    /// Index of the world image and VFX currently lit, so HandleVisuals and ForceDeselect know what
    /// to switch off; -1 when none is shown.
    /// </summary>
    private int currentImageIndex = -1;
    private int mySelectedIndex = -1;

    /// <summary>
    /// True after READY is confirmed. It locks every button and makes the running-match branch
    /// start the spawn sequence.
    /// </summary>
    private bool isReady = false;
    /// <summary>
    /// Latched at the start of StartGameSequence and never cleared here, so HandleGameStartLogic
    /// does nothing from then on.
    /// </summary>
    private bool hasSpawnSequenceStarted = false;

    [SerializeField] private Animator FadeToBlack;
    [SerializeField] private Animator VisualEffect;

    [SerializeField] private Animator InfoPanel;
    [SerializeField] private GameObject StartupSequenceUI;

    [SerializeField] private Animator NameAnimation;

    /// <summary>
    /// Handle of the running FadeImageAlpha, kept so a newer pick or a deselect can stop it.
    /// </summary>
    private Coroutine currentFadeCoroutine;

    /// <summary>
    /// Set once a countdown has been seen. It separates a player who waited without readying
    /// (auto-picked) from one who joined mid-match (only shown the status).
    /// </summary>
    private bool wasInWaitingPhase;
    /// <summary>
    /// Holds the last value written to the status line: the countdown seconds, -2 for the waiting
    /// text, or -1 to force a rewrite.
    /// </summary>
    private int lastDisplayedTime = -1;
    private int lastPlayerCount = -1;
    private string cachedPlayerCountStr = "";
    private string cachedFinalStatusText = "";

    // --- Lifecycle & Startup ---

    public override void OnEnable()
    {
        base.OnEnable();

        if (playerNameTexts != null)
        {
            foreach (var textComponent in playerNameTexts)
            {
                if (textComponent != null)
                {
                    textComponent.text = "Available";
                }
            }
        }

        if (inactiveBackgrounds != null)
        {
            foreach (var bg in inactiveBackgrounds)
            {
                if (bg != null) bg.SetActive(false);
            }
        }

        // Retries 12 times at 0.2 s intervals, about 2.4 s, because the room, team property or
        // SpawnManager may not be ready on the frame this is enabled.
        StartCoroutine(SyncTeamStateRoutine());
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        // ForceDeselect writes player properties only while PhotonNetwork.InRoom, so here it
        // resets only the local state and visuals.
        ForceDeselect();

        if (playerNameTexts != null)
        {
            foreach (var textComponent in playerNameTexts)
            {
                if (textComponent != null)
                {
                    textComponent.text = "Available";
                }
            }
        }
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        // Clears any stale "character" carried by the player before the buttons are rebuilt for
        // the new room.
        ForceDeselect();
        UpdateTeamButtonStates();
    }

    private void Start()
    {
        ForceDeselect();

        // Selection panels are shown only once a local player exists.
        if (PhotonNetwork.LocalPlayer != null)
        {
            SetPanelsActive(true);
            if (FadeToBlack != null) FadeToBlack.SetBool("Active", false);
        }

        if (worldImages != null)
        {
            foreach (var img in worldImages)
            {
                if (img != null) img.gameObject.SetActive(false);
            }
        }

        if (characterVFX != null)
        {
            foreach (var vfx in characterVFX)
            {
                if (vfx != null) vfx.SetActive(false);
            }
        }

        if (startButton != null)
        {
            startButton.interactable = false;
            // Clearing listeners first keeps OnStartButtonClicked bound exactly once, even if it
            // was also wired in the inspector.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(OnStartButtonClicked);

            if (startButtonText == null)
                startButtonText = startButton.GetComponentInChildren<TextMeshProUGUI>();

            if (startButtonText != null)
                startButtonText.text = "READY";
        }
    }

    public void OnStartButtonClicked()
    {
        // The button also stays non-interactable until a hero is picked.
        if (!characterSelected) return;

        if (!isReady)
        {
            isReady = true;

            // mySelectedIndex is in range here because characterSelected only becomes true after
            // SelectCharacterInternal checked the index against characterPrefabs.
            string charName = spawnManager.characterPrefabs[mySelectedIndex].name;
            spawnManager.SetCharacter(charName);

            // Rebuilds the buttons so that, now ready, all other heroes are locked and dimmed.
            UpdateTeamButtonStates();

            ColorBlock colors = startButton.colors;
            colors.normalColor = Color.red;
            colors.selectedColor = Color.red;
            colors.highlightedColor = Color.red;
            startButton.colors = colors;

            if (startButtonText != null) startButtonText.text = "CANCEL";
        }
        else
        {
            isReady = false;

            // Clearing "character" frees the hero for teammates. mySelectedIndex is kept, so
            // pressing READY again hands the same hero back through SetCharacter.
            Hashtable props = new Hashtable();
            props["character"] = null;
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);

            UpdateTeamButtonStates();

            ColorBlock colors = startButton.colors;
            colors.normalColor = Color.white;
            colors.selectedColor = Color.white;
            colors.highlightedColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            startButton.colors = colors;

            if (startButtonText != null) startButtonText.text = "READY";
        }
    }

    private void Update()
    {
        // F flips the info panel Animator's "Active" bool.
        if (InfoPanel != null && Input.GetKeyDown(KeyCode.F))
        {
            bool currentState = InfoPanel.GetBool("Active");
            InfoPanel.SetBool("Active", !currentState);
        }

        HandleGameStartLogic();
    }

    private void HandleGameStartLogic()
    {
        if (hasSpawnSequenceStarted || GameTimer.Instance == null) return;

        int currentCount = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.PlayerCount : 0;
        // The count string is rebuilt only when the count changes; 3 players in an 8-slot room
        // gives " [ 3/8 ]". Resetting lastDisplayedTime forces the status line to pick up the new
        // count.
        if (currentCount != lastPlayerCount)
        {
            lastPlayerCount = currentCount;
            
            if (PhotonNetwork.CurrentRoom != null)
            {
                cachedPlayerCountStr = " [ " + currentCount + "/" + PhotonNetwork.CurrentRoom.MaxPlayers + " ]";
            }
            else
            {
                cachedPlayerCountStr = "";
            }
            lastDisplayedTime = -1;
        }

        // A match counts as running if either the timer or the spawn manager says so.
        if (GameTimer.Instance.isTimerRunning || spawnManager.IsGameInProgress())
        {
            string targetStatus = "MATCH IN PROGRESS" + cachedPlayerCountStr;
            if (gameStatusText != null && gameStatusText.text != targetStatus)
            {
                gameStatusText.text = targetStatus;
                lastDisplayedTime = -1; // Force cache update when switching text types
            }

            // Not ready when the match starts. A player who saw the countdown is auto-picked and
            // readied here, and the next frame takes the ready branch. Anyone else just sees the
            // status on the button.
            if (!isReady)
            {
                if (wasInWaitingPhase)
                {
                    AutoSelectRandomCharacter();
                    return;
                }

                if (startButtonText != null && startButtonText.text != "MATCH IN PROGRESS")
                    startButtonText.text = "MATCH IN PROGRESS";
                return;
            }

            if (isReady)
            {
                if (startButtonText != null && startButtonText.text != "GO!")
                    startButtonText.text = "GO!";

                // StartCoroutine runs StartGameSequence synchronously up to its first yield, so
                // hasSpawnSequenceStarted is already true and the guard at the top stops a second
                // start next frame.
                StartCoroutine(StartGameSequence());
            }
            return;
        }

        if (GameTimer.Instance.isWaitingToStart)
        {
            wasInWaitingPhase = true;
            // Rounding up means 4.2 s remaining shows "5s". The text is rebuilt only when the
            // whole second changes.
            int secondsToDisplay = Mathf.CeilToInt(GameTimer.Instance.GetTimeRemaining());
            if (secondsToDisplay != lastDisplayedTime)
            {
                lastDisplayedTime = secondsToDisplay;
                cachedFinalStatusText = "MATCH STARTING: " + secondsToDisplay + "s" + cachedPlayerCountStr;
                if (gameStatusText != null)
                {
                    gameStatusText.text = cachedFinalStatusText;
                }
            }
        }
        else
        {
            if (lastDisplayedTime != -2) // -2 represents "WAITING FOR PLAYERS..." text state
            {
                lastDisplayedTime = -2;
                cachedFinalStatusText = "WAITING FOR PLAYERS..." + cachedPlayerCountStr;
                if (gameStatusText != null)
                {
                    gameStatusText.text = cachedFinalStatusText;
                }
            }
        }

        // Outside a running match, the button label follows isReady, for example after
        // ForceDeselect or a cancel.
        if (startButtonText != null)
        {
            if (isReady && startButtonText.text != "CANCEL")
                startButtonText.text = "CANCEL";
            else if (!isReady && startButtonText.text != "READY")
                startButtonText.text = "READY";
        }
    }

    private IEnumerator StartGameSequence()
    {
        hasSpawnSequenceStarted = true;
        // Cursor is hidden and locked for gameplay from the first frame of the sequence.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        if (startButton != null)
        {
            startButton.interactable = false;
        }

        // Fade, startup UI and the Aim animation start together. Panels and previews are switched
        // off 0.3 s in, the spawn happens 2.0 s in, and then the fade is released.
        if (FadeToBlack != null) FadeToBlack.SetBool("Active", true);
        if (StartupSequenceUI != null) StartupSequenceUI.SetActive(true);
        if (VisualEffect != null)
        {
            // Aim runs for 2.5 s, so it outlasts the 2.0 s before the spawn.
            StartCoroutine(AnimateAimValue(2.5f));
        }

        yield return new WaitForSeconds(0.3f);

        SetPanelsActive(false);

        if (worldImages != null)
        {
            foreach (var img in worldImages)
            {
                if (img != null) img.gameObject.SetActive(false);
            }
        }

        if (characterVFX != null)
        {
            foreach (var vfx in characterVFX)
            {
                if (vfx != null) vfx.SetActive(false);
            }
        }

        yield return new WaitForSeconds(1.7f);

        // Falls back to the singleton when no reference was assigned in the inspector.
        if (spawnManager == null)
        {
            spawnManager = SpawnManager.Instance;
        }
        spawnManager.AttemptSpawn();

        if (FadeToBlack != null) FadeToBlack.SetBool("Active", false);
    }

    private IEnumerator AnimateAimValue(float duration)
    {
        float time = 0f;
        float startVal = 0f;
        float targetVal = 1f;

        if (VisualEffect != null) VisualEffect.SetFloat("Aim", startVal);

        // Drives "Aim" linearly from 0 to 1 with Time.deltaTime, so its length follows real frame
        // time, not a fixed frame count.
        while (time < duration)
        {
            time += Time.deltaTime;
            float currentVal = Mathf.Lerp(startVal, targetVal, time / duration);

            if (VisualEffect != null) VisualEffect.SetFloat("Aim", currentVal);

            yield return null;
        }

        if (VisualEffect != null) VisualEffect.SetFloat("Aim", targetVal);
    }

    private void SetPanelsActive(bool isActive)
    {
        if (selectionPannels != null)
        {
            foreach (var panel in selectionPannels)
            {
                if (panel != null) panel.SetActive(isActive);
            }
        }

        // Buttons are only disabled when hiding. Showing the panels does not re-enable them;
        // UpdateTeamButtonStates decides that.
        if (!isActive && characterButtons != null)
        {
            foreach (var btn in characterButtons)
            {
                if (btn != null) btn.interactable = false;
            }
        }
    }

    private IEnumerator SyncTeamStateRoutine()
    {
        // Looks up SpawnManager first through the singleton, then by searching the scene.
        if (spawnManager == null)
        {
            spawnManager = SpawnManager.Instance;
        }

        if (spawnManager == null)
        {
            spawnManager = FindObjectOfType<SpawnManager>();
        }

        int retryCount = 12;

        while (retryCount > 0)
        {
            if (PhotonNetwork.InRoom)
            {
                UpdateTeamButtonStates();
            }

            yield return new WaitForSeconds(0.2f);
            retryCount--;
        }
    }

    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps)
    {
        // Only the two keys that affect button locks trigger a rebuild.
        if (changedProps.ContainsKey("character") || changedProps.ContainsKey("team"))
        {
            UpdateTeamButtonStates();
        }
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        // A joining or leaving teammate can add or free a hero, so the buttons are rebuilt.
        UpdateTeamButtonStates();
    }

    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        UpdateTeamButtonStates();
    }

    private void UpdateTeamButtonStates()
    {
        if (spawnManager == null) return;
        if (!PhotonNetwork.InRoom) return;

        // Without a local team there is no way to tell teammates apart, so the buttons are left as
        // they are.
        if (!PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team")) return;
        int myTeam = (int)PhotonNetwork.LocalPlayer.CustomProperties["team"];

        // takenChars holds heroes of other teammates and drives the locks. takenCharsPlayer also
        // includes the local player, so the player's own name shows under their pick. If two
        // teammates hold one hero, the later one in PlayerList sets the label.
        HashSet<string> takenChars = new HashSet<string>();
        Dictionary<string, string> takenCharsPlayer = new Dictionary<string, string>();

        foreach (Photon.Realtime.Player member in PhotonNetwork.PlayerList)
        {
            if (member.CustomProperties.TryGetValue("team", out object teamObj))
            {
                // Only same-team players block a hero; the other team can hold the same one.
                if ((int)teamObj == myTeam)
                {
                    if (member.CustomProperties.TryGetValue("character", out object charObj))
                    {
                        string takenChar = (string)charObj;
                        if (!string.IsNullOrEmpty(takenChar))
                        {
                            takenCharsPlayer[takenChar] = member.NickName;

                            if (!member.IsLocal)
                            {
                                takenChars.Add(takenChar);
                            }
                        }
                    }
                }
            }
        }

        for (int i = 0; i < characterButtons.Length; i++)
        {
            // The loop stops at the shorter of characterButtons and characterPrefabs.
            if (i >= spawnManager.characterPrefabs.Length) break;

            string charName = spawnManager.characterPrefabs[i].name;
            bool isTakenByTeammate = takenChars.Contains(charName);

            if (playerNameTexts != null && i < playerNameTexts.Length && playerNameTexts[i] != null)
            {
                if (takenCharsPlayer.ContainsKey(charName))
                {
                    playerNameTexts[i].text = takenCharsPlayer[charName];
                }
                else
                {
                    playerNameTexts[i].text = "Available";
                }
            }

            Button btn = characterButtons[i];
            bool shouldShowInactiveBackground = false;

            // A teammate holds this hero. If it is the local, unconfirmed pick, the pick is
            // dropped; a confirmed pick is kept.
            if (isTakenByTeammate)
            {
                btn.interactable = false;
                shouldShowInactiveBackground = true;

                if (mySelectedIndex == i && !isReady)
                {
                    ForceDeselect();
                }
            }
            else
            {
                // Once ready, every button is locked and only the own pick stays undimmed. Ready
                // on index 2 gives backgrounds on 0, 1 and 3, with all four non-interactable.
                if (isReady)
                {
                    btn.interactable = false;
                    shouldShowInactiveBackground = (i != mySelectedIndex);
                }
                else
                {
                    btn.interactable = true;
                    shouldShowInactiveBackground = false;
                }
            }

            if (i < inactiveBackgrounds.Length && inactiveBackgrounds[i] != null)
            {
                inactiveBackgrounds[i].SetActive(shouldShowInactiveBackground);
            }

            // The button Animator changes state only when needed, judged by layer 0's current
            // state, so repeated rebuilds do not restart the clip.
            Animator btnAnimator = btn.GetComponent<Animator>();
            if (btnAnimator != null)
            {
                bool shouldBeDisabled = isTakenByTeammate || (isReady && i != mySelectedIndex);
                bool isAlreadyDisabled = btnAnimator.GetCurrentAnimatorStateInfo(0).IsName("Disabled");

                if (shouldBeDisabled)
                {
                    if (!isAlreadyDisabled)
                    {
                        // ResetTrigger drops a pending opposite trigger, and Play jumps to the
                        // state at once.
                        btnAnimator.ResetTrigger("Normal");
                        btnAnimator.SetTrigger("Disabled");
                        btnAnimator.Play("Disabled");
                    }
                }
                else
                {
                    if (isAlreadyDisabled)
                    {
                        btnAnimator.ResetTrigger("Disabled");
                        btnAnimator.SetTrigger("Normal");
                        btnAnimator.Play("Normal");
                    }
                }
            }
        }
    }

    private void ForceDeselect()
    {
        characterSelected = false;
        mySelectedIndex = -1;
        isReady = false;
        // A fade still running would later show the name and VFX of the dropped hero.
        if (currentFadeCoroutine != null) StopCoroutine(currentFadeCoroutine);

        // The start button stays locked until a new hero is picked.
        if (startButton != null)
        {
            startButton.interactable = false;
            ColorBlock colors = startButton.colors;
            colors.normalColor = Color.white;
            colors.selectedColor = Color.white;
            colors.highlightedColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            startButton.colors = colors;
        }

        if (startButtonText != null) startButtonText.text = "READY";

        // Clears the shared pick and "spawned" so teammates see the slot as free.
        if (PhotonNetwork.InRoom)
        {
            Hashtable props = new Hashtable();
            props["character"] = null;
            props["spawned"] = false;
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);
        }

        // Hides the preview image and VFX of whatever was shown.
        if (currentImageIndex != -1 && worldImages[currentImageIndex] != null)
        {
            worldImages[currentImageIndex].gameObject.SetActive(false);
        }

        if (currentImageIndex != -1 && characterVFX != null && currentImageIndex < characterVFX.Length && characterVFX[currentImageIndex] != null)
        {
            characterVFX[currentImageIndex].SetActive(false);
        }

        if (NameAnimation != null) NameAnimation.SetBool("Active", false);

        currentImageIndex = -1;
    }

    public void SelectCharacter(int index)
    {
        // Entry point for the hero buttons. It respects the ready lock and locked buttons.
        SelectCharacterInternal(index, false);
    }

    private void SelectCharacterInternal(int index, bool force)
    {
        if (spawnManager == null)
        {
            spawnManager = SpawnManager.Instance;
        }

        // Out-of-range indices are ignored.
        if (index < 0 || index >= spawnManager.characterPrefabs.Length) return;
        // force is used by the auto-pick to bypass both the ready lock and teammate locks.
        if (isReady && !force) return;

        if (!force && !characterButtons[index].interactable) return;

        // The name animation is hidden until the new fade finishes and turns it back on.
        if (NameAnimation != null) NameAnimation.SetBool("Active", false);
        HandleVisuals(index);

        string charName = spawnManager.characterPrefabs[index].name;
        if (spawnManager != null)
        {
            // The choice goes to the spawn manager through SetCharacterLocal here; SetCharacter is
            // only called when READY is pressed.
            spawnManager.SetCharacterLocal(charName);
        }

        characterSelected = true;
        mySelectedIndex = index;

        if (startButton != null)
        {
            startButton.interactable = true;
        }
    }

    private void AutoSelectRandomCharacter()
    {
        if (spawnManager == null || !PhotonNetwork.InRoom) return;

        // Defaults to team 1 when no team is set, whereas UpdateTeamButtonStates gives up in that
        // case.
        int myTeam = 1;
        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team"))
        {
            myTeam = (int)PhotonNetwork.LocalPlayer.CustomProperties["team"];
        }

        HashSet<string> takenChars = new HashSet<string>();
        foreach (var member in PhotonNetwork.PlayerList)
        {
            if (!member.IsLocal)
            {
                if (member.CustomProperties.TryGetValue("team", out object teamObj))
                {
                    if ((int)teamObj == myTeam)
                    {
                        if (member.CustomProperties.TryGetValue("character", out object charObj))
                        {
                            string takenChar = (string)charObj;
                            if (!string.IsNullOrEmpty(takenChar))
                            {
                                takenChars.Add(takenChar);
                            }
                        }
                    }
                }
            }
        }

        // With 4 heroes and indices 1 and 3 held by teammates, the candidates are {0, 2}. The
        // integer Random.Range excludes its upper bound, so the pick is 0 or 2.
        List<int> availableIndices = new List<int>();
        for (int i = 0; i < spawnManager.characterPrefabs.Length; i++)
        {
            string charName = spawnManager.characterPrefabs[i].name;
            if (!takenChars.Contains(charName))
            {
                availableIndices.Add(i);
            }
        }

        if (availableIndices.Count > 0)
        {
            int randomIndex = availableIndices[UnityEngine.Random.Range(0, availableIndices.Count)];
            SelectCharacterInternal(randomIndex, true);
            // The forced select set characterSelected, so this call readies the hero and hands it
            // to SetCharacter.
            OnStartButtonClicked();
        }
        else
        {
            // When teammates hold every hero, index 0 is used anyway.
            SelectCharacterInternal(0, true);
            OnStartButtonClicked();
        }
    }

    private void HandleVisuals(int newIndex)
    {
        // Only one FadeImageAlpha runs at a time; the previous fade is stopped before a new one
        // starts.
        if (currentFadeCoroutine != null) StopCoroutine(currentFadeCoroutine);

        // Picking the same index again leaves its image on and just restarts the fade.
        if (currentImageIndex != -1 && currentImageIndex != newIndex)
        {
            if (worldImages[currentImageIndex] != null)
            {
                worldImages[currentImageIndex].gameObject.SetActive(false);
            }

            if (characterVFX != null && currentImageIndex < characterVFX.Length)
            {
                if (characterVFX[currentImageIndex] != null) characterVFX[currentImageIndex].SetActive(false);
            }
        }

        currentImageIndex = newIndex;

        if (newIndex < worldImages.Length && worldImages[newIndex] != null)
        {
            // The VFX is passed on and only switched on when the fade completes, together with the
            // name.
            GameObject vfxToTurnOn = (characterVFX != null && newIndex < characterVFX.Length) ? characterVFX[newIndex] : null;
            worldImages[newIndex].gameObject.SetActive(true);
            currentFadeCoroutine = StartCoroutine(FadeImageAlpha(worldImages[newIndex], 1f, 0.5f, vfxToTurnOn, newIndex));
        }
    }

    private IEnumerator FadeImageAlpha(WorldImage img, float targetAlpha, float duration, GameObject vfxToActivate, int characterIndex)
    {
        // Alpha always restarts at 0, whatever the image showed before, so each pick fades in from
        // transparent.
        float startAlpha = 0f;
        Color c = img.color;
        c.a = startAlpha;
        img.color = c;

        float time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            float newAlpha = Mathf.Lerp(startAlpha, targetAlpha, time / duration);
            Color temp = img.color;
            temp.a = newAlpha;
            img.color = temp;
            yield return null;
        }

        Color finalColor = img.color;
        finalColor.a = targetAlpha;
        img.color = finalColor;

        // HandleVisuals, the only caller here, always passes a real index, so the name text and
        // animation follow every finished fade.
        if (characterIndex != -1)
        {
            UpdateCharacterText(characterIndex);
            if (NameAnimation != null) NameAnimation.SetBool("Active", true);
        }

        if (vfxToActivate != null)
        {
            vfxToActivate.SetActive(true);
        }
    }

    private void UpdateCharacterText(int index)
    {
        if (characterNameText == null || characterDescriptionText == null) return;

        // Text is keyed by button index, so these cases follow the order of characterPrefabs. Any
        // index above 3 leaves the previous text in place.
        switch (index)
        {
            case 0:
                characterNameText.text = "NOVA";
                characterDescriptionText.text = "<color=#FF8700>HEAVY DEFENSE</color>\nSpecialized in holding the frontline. Nova is equipped with a high-tech Beam Rifle for precision damage. His signature ability deploys a Energy Shield, allowing him to absorb enemy fire while his team advances safely.";
                break;
            case 1:
                characterNameText.text = "ASH";
                characterDescriptionText.text = "<color=#00FF00>STEALTH OPS</color>\nA silent flanker who strikes from the shadows. His Cloaking ability renders him nearly invisible for a short time, allowing him to slip past enemy defenses and eliminate key targets.";
                break;
            case 2:
                characterNameText.text = "TERRA";
                characterDescriptionText.text = "<color=#00FFFF>TACTICAL INTEL</color>\nExpert in battlefield surveillance. His unique Radar Pulse ability reveals all enemy positions to the entire team, making it impossible for enemies to hide or ambush.";
                break;
            case 3:
                characterNameText.text = "BLITZ";
                characterDescriptionText.text = "<color=#BF00FF>AREA CONTROL</color>\nMaster of locking down territory. His Electric Field ability covers the floor in high-voltage energy, damaging any enemy who dares to step inside and flushing targets out of cover.";
                break;
        }
    }
}
