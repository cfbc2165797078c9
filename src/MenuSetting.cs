/*
 * Keeps player settings: key bindings, mouse sensitivity, master volume with a mute toggle, and
 * graphics quality, all stored in PlayerPrefs and loaded in Start. The bindings live in static
 * KeyCode fields that HandleMovement reads directly, so a change takes effect without a reference
 * to this object. A UI button calls StartRebindForAction with an action name, which raises a wait
 * flag; OnGUI then catches the next key or mouse press, and AssignNewKey stores it in the matching
 * field, saves it and updates the label. The sound methods and the slider write the AudioMixer's
 * MasterVolume parameter in decibels.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MenuSetting : MonoBehaviour
{
    [SerializeField] public GameObject SettingPanel;

    [SerializeField] private AudioMixer audioMixer;

    /// <summary>
    /// Panels shown together for key configuration; ShowInputConfig and ShowGeneralSettings switch
    /// between them and GeneralSettingPanel.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<GameObject> configInputPanel;
    [SerializeField] public GameObject GeneralSettingPanel;

    [Header("Sound Controls")] [SerializeField] private GameObject soundOnButton;
    [SerializeField] private GameObject soundOffButton;
    [SerializeField] private Slider volumeSlider;

    [Header("Quality Controls")] [SerializeField] private Toggle mediumQualityToggle;
    [SerializeField] private Toggle highQualityToggle;

    [Header("Keybinding UI (TextMeshPro)")]
    [SerializeField] private TMP_Text forwardKeyText;
    [SerializeField] private TMP_Text backwardKeyText;
    [SerializeField] private TMP_Text leftKeyText;
    [SerializeField] private TMP_Text rightKeyText;
    [SerializeField] private TMP_Text sprintKeyText;
    [SerializeField] private TMP_Text jumpKeyText;
    [SerializeField] private TMP_Text crouchKeyText;
    [SerializeField] private TMP_Text shootKeyText;
    [SerializeField] private TMP_Text reloadKeyText;
    [SerializeField] private TMP_Text throwKeyText;
    [SerializeField] private TMP_Text cancelThrowKeyText;
    [SerializeField] private TMP_Text abilityKeyText;
    [SerializeField] private TMP_Text zoomKeyText;
    /// <summary>
    /// Mute flag; while it is false, ApplyVolume forces the mixer to -80 dB whatever the slider
    /// says.
    /// </summary>
    private bool isSoundOn = true;

    [Header("Mouse Settings")] [SerializeField]
    private Slider mouseSensitivitySlider;

    /// <summary>
    /// PlayerPrefs keys; bindings are stored under the action name plus Key instead, and quality
    /// under GameQuality.
    /// </summary>
    private const string MouseSensitivityPrefKey = "MouseSensitivity";
    private const string SoundPrefKey = "SoundState";
    private const string VolumePrefKey = "VolumeLevel";


    // Key references (Public for HandleMovement to read)
    public static KeyCode forwardKey = KeyCode.W;
    public static KeyCode backwardKey = KeyCode.S;
    public static KeyCode leftKey = KeyCode.A;
    public static KeyCode rightKey = KeyCode.D;
    public static KeyCode sprintKey = KeyCode.LeftShift;
    public static KeyCode jumpKey = KeyCode.Space;
    public static KeyCode crouchKey = KeyCode.LeftControl;
    public static KeyCode shootKey = KeyCode.Mouse0;
    public static KeyCode reloadKey = KeyCode.R;
    public static KeyCode throwKey = KeyCode.G;
    public static KeyCode cancelThrowKey = KeyCode.X;
    public static KeyCode abilityKey = KeyCode.Q;
    /// <summary>
    /// Multiplier on the Mouse X and Mouse Y axes in HandleMovement's rotation; it stays 1 until
    /// Start loads the saved value.
    /// </summary>
    public static float mouseSensitivity = 1f;
    public static KeyCode zoomKey = KeyCode.Mouse1;



    // Internal Logic
    private bool isWaitingForKey = false;
    /// <summary>
    /// Action name of the pending rebind; it selects the static field in AssignNewKey and forms the
    /// PlayerPrefs key.
    /// </summary>
    private string actionToRebind = "";
    private TMP_Text textToUpdate;
    private void Start()
    {
        // Load Sound Settings
        int savedSoundState = PlayerPrefs.GetInt(SoundPrefKey, 1);
        isSoundOn = (savedSoundState == 1);

        // Load Volume Settings
        float savedVolume = PlayerPrefs.GetFloat(VolumePrefKey, 1f);
        if (volumeSlider != null)
        {
            volumeSlider.value = savedVolume;
            // The listener is attached after the saved value is set, so restoring the slider does
            // not call SetVolume and rewrite the pref.
            volumeSlider.onValueChanged.AddListener(SetVolume);
        }

        UpdateButtonVisuals(isSoundOn);
        // Uses the slider value just restored, or 1 if there is no slider.
        ApplyVolume(); // Apply the volume for the initial UI state


        // Load Saved Keys (Defaults provided inside GetString)
        forwardKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("forwardKey", "W"));
        backwardKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("backwardKey", "S"));
        leftKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("leftKey", "A"));
        rightKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("rightKey", "D"));
        sprintKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("sprintKey", "LeftShift"));
        jumpKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("jumpKey", "Space"));
        crouchKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("crouchKey", "LeftControl"));
        shootKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("shootKey", "Mouse0"));
        reloadKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("reloadKey", "R"));
        throwKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("throwKey", "G"));
        // The pref name here is cancel_throwKey because AssignNewKey saves under the action name
        // cancel_throw plus Key.
        cancelThrowKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("cancel_throwKey", "X"));
        abilityKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("abilityKey", "Q"));
        zoomKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("zoomKey", "Mouse1"));

        // Update UI Text on Start
        if (forwardKeyText != null)
        {
            forwardKeyText.text = forwardKey.ToString();
        }

        if (backwardKeyText != null)
        {
            backwardKeyText.text = backwardKey.ToString();
        }

        if (leftKeyText != null)
        {
            leftKeyText.text = leftKey.ToString();
        }

        if (rightKeyText != null)
        {
            rightKeyText.text = rightKey.ToString();
        }

        if (sprintKeyText != null)
        {
            sprintKeyText.text = sprintKey.ToString();
        }

        if (jumpKeyText != null)
        {
            jumpKeyText.text = jumpKey.ToString();
        }

        if (crouchKeyText != null)
        {
            crouchKeyText.text = crouchKey.ToString();
        }

        if (shootKeyText != null)
        {
            shootKeyText.text = shootKey.ToString();
        }

        if (reloadKeyText != null)
        {
            reloadKeyText.text = reloadKey.ToString();
        }

        if (throwKeyText != null)
        {
            throwKeyText.text = throwKey.ToString();
        }

        if (cancelThrowKeyText != null)
        {
            cancelThrowKeyText.text = cancelThrowKey.ToString();
        }

        if (abilityKeyText != null)
        {
            abilityKeyText.text = abilityKey.ToString();
        }

        if (zoomKeyText != null)
        {
            zoomKeyText.text = zoomKey.ToString();
        }

        // The ability and throw bindings each appear on a second label as well, kept in step here
        // and in AssignNewKey.
        if (AbilityCurrentKey != null)
        {
            AbilityCurrentKey.text = abilityKey.ToString();
        }

        if (ThrowCurrentKey != null)
        {
            ThrowCurrentKey.text = throwKey.ToString();
        }

        mouseSensitivity = PlayerPrefs.GetFloat(MouseSensitivityPrefKey, 1f);
        if (mouseSensitivitySlider != null)
        {
            mouseSensitivitySlider.value = mouseSensitivity;
            // Attached after the saved value is set, so the restore itself is not written back.
            mouseSensitivitySlider.onValueChanged.AddListener(SetMouseSensitivity);
        }


        int savedQuality = PlayerPrefs.GetInt("GameQuality", 0);

        QualitySettings.SetQualityLevel(savedQuality);

        if (mediumQualityToggle != null && highQualityToggle != null)
        {
            // Quality index 0 checks the medium toggle and index 1 the high toggle;
            // SetIsOnWithoutNotify keeps the toggles from firing their callbacks while the saved
            // state is shown.
            mediumQualityToggle.SetIsOnWithoutNotify(savedQuality == 0);
            highQualityToggle.SetIsOnWithoutNotify(savedQuality == 1);
        }
    }
    /// <summary>
    /// Called from the UI with an action name. The names recognised here and in AssignNewKey are
    /// forward, backward, left, right, sprint, jump, crouch, shoot, reload, throw, cancel_throw,
    /// ability and zoom.
    /// </summary>
    public void StartRebindForAction(string actionName)
    {
        if (isWaitingForKey) return;

        actionToRebind = actionName;
        isWaitingForKey = true;

        switch (actionName)
        {
            case "forward":
                textToUpdate = forwardKeyText;
                break;
            case "backward":
                textToUpdate = backwardKeyText;

                break;
            case "left":
                textToUpdate = leftKeyText;
                break;
            case "right":
                textToUpdate = rightKeyText;
                break;
            case "sprint":
                textToUpdate = sprintKeyText;
                break;
            case "jump":
                textToUpdate = jumpKeyText;
                break;
            case "crouch":
                textToUpdate = crouchKeyText;
                break;
            case "shoot":
                textToUpdate = shootKeyText;
                break;
            case "reload":
                textToUpdate = reloadKeyText;
                break;
            case "throw":
                textToUpdate = throwKeyText;
                break;
            case "cancel_throw":
                textToUpdate = cancelThrowKeyText;
                break;
            case "ability":
                textToUpdate = abilityKeyText;
                break;
            case "zoom":
                textToUpdate = zoomKeyText;
                break;
        }

        if (textToUpdate != null)
        {
            // The label shows this prompt until AssignNewKey writes the new key name over it.
            textToUpdate.text = "Press any key...";
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame, once per GUI event; the first key or mouse-down event
    /// while waiting is taken, and AssignNewKey then clears the flag so later events are ignored.
    /// </summary>
    private void OnGUI()
    {
        if (isWaitingForKey)
        {
            UnityEngine.Event e = UnityEngine.Event.current;

            // Check Keyboard Input
            if (e != null)
            {
                // A key event whose keyCode is None is skipped, so it cannot become a binding.
                if (e.isKey && e.keyCode != KeyCode.None)
                {
                    AssignNewKey(e.keyCode);
                }
                // Check Mouse Input
                else if (e.isMouse && e.type == EventType.MouseDown)
                {
                    // Mouse buttons map by offset from Mouse0: button 0 gives Mouse0, 1 gives
                    // Mouse1 and 2 gives Mouse2.
                    KeyCode mouseKey = KeyCode.Mouse0 + e.button;
                    AssignNewKey(mouseKey);
                }
            }
        }
    }

    private void AssignNewKey(KeyCode newKey)
    {
        // Cleared first, so OnGUI takes no further events for this rebind.
        isWaitingForKey = false;

        switch (actionToRebind)
        {
            case "forward":
                forwardKey = newKey;
                break;
            case "backward":
                backwardKey = newKey;
                break;
            case "left":
                leftKey = newKey;
                break;
            case "right":
                rightKey = newKey;
                break;
            case "sprint":
                sprintKey = newKey;
                break;
            case "jump":
                jumpKey = newKey;
                break;
            case "crouch":
                crouchKey = newKey;
                break;
            case "shoot":
                shootKey = newKey;
                break;
            case "reload":
                reloadKey = newKey;
                break;
            case "throw":
                throwKey = newKey;
                break;
            case "cancel_throw":
                cancelThrowKey = newKey;
                break;
            case "ability":
                abilityKey = newKey;
                break;
            case "zoom":
                zoomKey = newKey;
                break;
        }

        // Saved as actionToRebind plus Key: forward becomes forwardKey and cancel_throw becomes
        // cancel_throwKey, the same names Start reads.
        PlayerPrefs.SetString(actionToRebind + "Key", newKey.ToString());
        PlayerPrefs.Save();

        // Update TextMeshPro
        if (textToUpdate != null)
        {
            textToUpdate.text = newKey.ToString();
        }

        if (actionToRebind == "ability" && AbilityCurrentKey != null)
        {
            AbilityCurrentKey.text = newKey.ToString();
        }

        if (actionToRebind == "throw" && ThrowCurrentKey != null)
        {
            ThrowCurrentKey.text = newKey.ToString();
        }


    }
    /// <summary>
    /// Slider callback; HandleMovement uses the new value on its next rotation, and it is saved at
    /// once.
    /// </summary>
    public void SetMouseSensitivity(float sliderValue)
    {
        mouseSensitivity = sliderValue;
        PlayerPrefs.SetFloat(MouseSensitivityPrefKey, sliderValue);
        PlayerPrefs.Save();
    }


    // --- PANEL MANAGEMENT ---

    public void OpenSettingPanel()
    {
        SettingPanel.SetActive(true);
    }

    public void CloseSettingPanel()
    {
        // Resets to the general tab, so the panel reopens there rather than on key configuration.
        ShowGeneralSettings();
        SettingPanel.SetActive(false);
    }

    // --- SOUND MANAGEMENT ---

    public void TurnSoundOn()
    {
        isSoundOn = true;
        UpdateButtonVisuals(true);

        PlayerPrefs.SetInt(SoundPrefKey, 1);
        PlayerPrefs.Save();
        // Reapplies the slider level, because TurnSoundOff left the mixer at -80 dB.
        ApplyVolume();
    }



    public void TurnSoundOff()
    {
        isSoundOn = false;
        UpdateButtonVisuals(false);

        PlayerPrefs.SetInt(SoundPrefKey, 0);
        PlayerPrefs.Save();
        audioMixer.SetFloat("MasterVolume", -80f);
    }

    /// <summary>
    /// The level is saved even while muted. Dragging above 0.01 while muted unmutes through
    /// TurnSoundOn; at or below 0.01 the mixer stays muted.
    /// </summary>
    public void SetVolume(float sliderValue)
    {
        PlayerPrefs.SetFloat(VolumePrefKey, sliderValue);
        PlayerPrefs.Save();

        if (!isSoundOn && sliderValue > 0.01f)
        {
            TurnSoundOn();
        }
        else if (isSoundOn)
        {
            ApplyVolume();
        }
    }

    private void ApplyVolume()
    {
        if (!isSoundOn)
        {
            audioMixer.SetFloat("MasterVolume", -80f);
            return;
        }

        float sliderValue = (volumeSlider != null) ? volumeSlider.value : 1f;

        // Zero goes straight to -80 dB because Log10(0) is negative infinity.
        if (sliderValue == 0)
        {
            audioMixer.SetFloat("MasterVolume", -80f);
        }
        else
        {
            // Converts the linear slider value to decibels: 1 gives 0 dB, 0.5 gives about -6 dB
            // and 0.1 gives -20 dB.
            float mixerValue = Mathf.Log10(sliderValue) * 20;
            audioMixer.SetFloat("MasterVolume", mixerValue);
        }
    }

    private void UpdateButtonVisuals(bool isOn)
    {
        if (soundOnButton != null && soundOffButton != null)
        {
            soundOnButton.SetActive(isOn);
            soundOffButton.SetActive(!isOn);
        }
    }



    public void ShowInputConfig()
    {
        foreach (var item in configInputPanel)
        {
            if (item != null)
            {
                item.SetActive(true);
            }
        }

        if (GeneralSettingPanel != null)
        {
            GeneralSettingPanel.SetActive(false);
        }
    }

    public void ShowGeneralSettings()
    {
        foreach (var item in configInputPanel)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }

        if (GeneralSettingPanel != null)
        {
            GeneralSettingPanel.SetActive(true);
        }
    }

    public void SetQualityLevel(int qualityIndex)
    {
        // Only update if the setting is actually changing to avoid unnecessary disk writes
        if (PlayerPrefs.GetInt("GameQuality", 0) != qualityIndex)
        {
            QualitySettings.SetQualityLevel(qualityIndex);
            PlayerPrefs.SetInt("GameQuality", qualityIndex);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Extra labels for the ability and throw keys, updated together with their settings labels in
    /// Start and AssignNewKey.
    /// </summary>
    public TextMeshProUGUI AbilityCurrentKey; // Assign in Inspector
    public TextMeshProUGUI ThrowCurrentKey;
}
