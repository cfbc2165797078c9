/*
 * Checks the main menu through scripted input. It covers login, profile stats, the avatar and hero
 * previews, panels and connection loss, audio, sensitivity and quality settings, key rebinding,
 * connecting to the lobby, the connection timeout, XP from a finished match, background parallax,
 * the mute key, the mouse beam and quitting. Several tests seed PlayerPrefs before Launch, or
 * reload MainMenu, to check what the menu reads back at load.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void LoginSavesTheNameAndIgnoresAnEmptyOne()
    {
        Launch();
        Assert.True(Host.Find("LoginPanel").activeSelf);
        // Logging in with an empty name saves nothing and keeps the login panel open.
        Do("click Login");
        Assert.False(PlayerPrefs.HasKey("PlayerName"));
        Assert.True(Host.Find("LoginPanel").activeSelf);

        Do("type Username Alice");
        Do("click Login");
        // A typed name is saved in PlayerPrefs, set as the Photon nickname, shown on the menu, and
        // closes the panel.
        Assert.Equal("Alice", PlayerPrefs.GetString("PlayerName"));
        Assert.Equal("Alice", PhotonNetwork.LocalPlayer.NickName);
        Assert.Equal("Alice", Find<TMP_Text>("PlayerName").text);
        Assert.False(Host.Find("LoginPanel").activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void ProfileShowsTheSavedStats()
    {
        PlayerPrefs.SetInt("TotalKills", 12);
        PlayerPrefs.SetInt("TotalWins", 3);
        PlayerPrefs.SetInt("TotalLosses", 1);
        PlayerPrefs.SetInt("BestStrike", 4);
        PlayerPrefs.SetInt("Level", 2);
        Launch();
        Do("click OpenProfilePanel");
        Assert.Equal("Kills: 12", Find<TMP_Text>("TotalKills").text);
        Assert.Equal("Wins: 3", Find<TMP_Text>("TotalWins").text);
        // Worked example: 3 wins and 1 loss give 3 / 4 = 75.0%, shown to one decimal place.
        Assert.Equal("Win Rate: 75.0%", Find<TMP_Text>("WinRate").text);
        Assert.Equal("Best Strike: 4", Find<TMP_Text>("BestStrike").text);
        Assert.Equal("Level: 2", Find<TMP_Text>("Level").text);
    }

    [Fact]
    public void SavedAvatarComesBackOnTheNextMenuLoad()
    {
        Launch();
        Do("click OpenProfilePanel");
        Do("click Openavatarselection");
        Do("click SelectAvatar2");
        Do("click SaveAvatar");
        // Reloading MainMenu shows that the saved avatar is read back when the menu loads.
        SceneManager.LoadScene("MainMenu");
        Engine.Step();
        Assert.Equal("Avatar2", Find<UnityEngine.UI.Image>("AvatarDisplay").sprite.name);
    }

    [Fact]
    public void HeroPreviewShowsOneHeroWithItsAbility()
    {
        Launch();
        Do("click OpenHeroesProfile");
        Do("click SelectCharachter0");
        // Switching from hero 0 to hero 3 hides the earlier hero's model and effect, so only Blitz
        // is shown.
        Do("click SelectCharachter3");
        Assert.Equal("BLITZ", Find<TMP_Text>("HeroName").text);
        Assert.Equal("BlitzAbility", Find<UnityEngine.UI.Image>("AbilityImage").sprite.name);
        Assert.True(Host.Find("BlitzModel").activeSelf);
        Assert.False(Host.Find("NovaModel").activeSelf);
        Assert.False(Host.Find("NovaEffect").activeSelf);
    }

    [Fact]
    public void PanelsOpenAndCloseAndALostConnectionShowsItsPanel()
    {
        Launch();
        Do("click OpenExitPanel");
        Assert.True(Host.Find("ExitPanel").activeSelf);
        Do("click CloseExitPanel");
        Do("click OpenHelpPanel");
        Assert.True(Host.Find("HelpPanel").activeSelf);
        Do("click CloseHelpPanel");
        Assert.False(Host.Find("ExitPanel").activeSelf || Host.Find("HelpPanel").activeSelf);

        PhotonNetwork.ConnectUsingSettings();
        Engine.Run(0.5f);
        Assert.False(Host.Find("ConnexionLostPanel").activeSelf);
        // "drop" cuts the connection; the lost-connection panel then shows the cause,
        // ServerTimeout.
        Do("drop");
        Assert.True(Host.Find("ConnexionLostPanel").activeSelf);
        Assert.Equal("Connection failed:\nServerTimeout", Find<TMP_Text>("ErrorText").text);
    }

    [Fact]
    public void SettingsDriveTheMixerSensitivityAndQuality()
    {
        Launch();
        Do("click OpenSettingPanel");
        Do("click TurnSoundOff");
        Assert.True(Host.Mixer.GetFloat("MasterVolume", out float muted));
        // Turning sound off sets the mixer's MasterVolume to -80 dB.
        Assert.Equal(-80f, muted);
        Do("slide VolumeSlider 0.5");
        Host.Mixer.GetFloat("MasterVolume", out float half);
        // Worked example: a slider value of 0.5 becomes 20·log10(0.5) ≈ -6.02 dB, checked to three
        // decimals. Once the volume is raised, the TurnSoundOff button is shown again.
        Assert.Equal(20f * Mathf.Log10(0.5f), half, 3);
        Assert.True(Host.Find("TurnSoundOff").activeSelf);
        Do("slide SensitivitySlider 2");
        // Sensitivity is stored both in the static MenuSetting field and in PlayerPrefs.
        Assert.Equal(2f, MenuSetting.mouseSensitivity);
        Assert.Equal(2f, PlayerPrefs.GetFloat("MouseSensitivity"));
        Do("click HighQuality");
        // The HighQuality button selects quality level 1 and saves it as GameQuality.
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1, PlayerPrefs.GetInt("GameQuality"));
    }

    [Fact]
    public void EveryRebindingIsUsedAtOnceAndRestoredOnTheNextLoad()
    {
        Launch();
        Do("click OpenSettingPanel");
        Do("click ShowInputConfig");
        // The thirteen keys are bound in the order of MenuScene.Actions. The loaded array below
        // lists the bindings in that same order, so index 10 (U) is cancel_throw.
        KeyCode[] keys = { KeyCode.I, KeyCode.K, KeyCode.J, KeyCode.L, KeyCode.RightShift, KeyCode.B, KeyCode.C, KeyCode.Mouse2, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.V, KeyCode.Z };
        for (int i = 0; i < keys.Length; i++)
        {
            Do("click Rebind_" + MenuScene.Actions[i]);
            Do("key " + keys[i]);
        }
        Assert.Equal(KeyCode.U, MenuSetting.cancelThrowKey);
        Assert.Equal("U", PlayerPrefs.GetString("cancel_throwKey"));

        // A new launch starts from the default bindings and loads the saved ones.
        MenuSetting.forwardKey = MenuSetting.backwardKey = MenuSetting.leftKey = MenuSetting.rightKey = KeyCode.None;
        MenuSetting.sprintKey = MenuSetting.jumpKey = MenuSetting.crouchKey = MenuSetting.shootKey = KeyCode.None;
        MenuSetting.reloadKey = MenuSetting.throwKey = MenuSetting.cancelThrowKey = MenuSetting.abilityKey = MenuSetting.zoomKey = KeyCode.None;
        SceneManager.LoadScene("MainMenu");
        Engine.Step();
        KeyCode[] loaded = { MenuSetting.forwardKey, MenuSetting.backwardKey, MenuSetting.leftKey, MenuSetting.rightKey, MenuSetting.sprintKey, MenuSetting.jumpKey,
            MenuSetting.crouchKey, MenuSetting.shootKey, MenuSetting.reloadKey, MenuSetting.throwKey, MenuSetting.cancelThrowKey, MenuSetting.abilityKey, MenuSetting.zoomKey };
        Assert.Equal(keys, loaded);
        Assert.Equal("U", Find<TMP_Text>("Rebind_cancel_throw/Text").text);
    }

    [Fact]
    public void PlayConnectsThenLoadsTheLobby()
    {
        Launch();
        Do("click StartGame");
        Engine.Run(0.5f);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void UnreachableServerTimesOutAfterFifteenSeconds()
    {
        Launch();
        // Offline, pressing Play shows no error at 14.5 seconds. By 15.5 seconds it shows the
        // timeout message, hides the loading indicator and enables Play again.
        Do("offline");
        Do("click StartGame");
        Do("wait 14.5");
        Assert.False(Host.Find("ErrorPanel").activeSelf);
        Do("wait 1");
        Assert.StartsWith("Connection timed out.", Find<TMP_Text>("ErrorText").text);
        Assert.True(Find<UnityEngine.UI.Button>("StartGame").interactable);
        Assert.False(Host.Find("Loading").activeSelf);
    }

    [Fact]
    public void MatchResultRaisesXpAndLevel()
    {
        PlayerPrefs.SetInt("Level", 1);
        PlayerPrefs.SetInt("TotalXP", 900);
        PlayerPrefs.SetInt("PendingMatchKills", 4);
        PlayerPrefs.SetInt("PendingMatchWon", 1);
        Launch();
        Assert.Equal(2, PlayerPrefs.GetInt("Level"));
        // Worked example: 900 + 4 kills × 50 + 200 for the win = 1300 XP. That passes the 1000
        // needed at level 1, so the level becomes 2 with 300 XP left, and the pending kills key is
        // removed.
        Assert.Equal(900 + 4 * 50 + 200 - 1000, PlayerPrefs.GetInt("TotalXP"));
        Assert.False(PlayerPrefs.HasKey("PendingMatchKills"));
        Assert.Equal("2", Find<TMP_Text>("LevelText").text);
        Assert.True(Host.Find("LevelUpEffect").activeSelf);
    }

    [Fact]
    public void BackgroundCoversTheScreenAndMovesAgainstTheMouse()
    {
        Launch();
        Do("screen 1000 1000");
        RectTransform background = (RectTransform)Host.Find("Background").transform;
        // On a 1000×1000 screen the background is 1050 high (5% more than the screen) and 1575
        // wide (1.5 times that height).
        Assert.Equal(1575f, background.sizeDelta.x, 2);
        Assert.Equal(1050f, background.sizeDelta.y, 2);
        Input.SetMousePosition(new Vector3(1000f, 500f, 0f));
        Do("wait 3");
        // With the mouse at the right edge and the vertical centre, the background drifts 10 units
        // left and stays at 0 on y.
        Assert.Equal(-10f, background.position.x, 1);
        Assert.Equal(0f, background.position.y, 1);
    }

    [Fact]
    public void MKeyMutesAndUnmutes()
    {
        Launch();
        // M toggles MasterVolume between -80 dB and 0 dB.
        Do("key M");
        Host.Mixer.GetFloat("MasterVolume", out float muted);
        Assert.Equal(-80f, muted);
        Do("key M");
        Host.Mixer.GetFloat("MasterVolume", out float unmuted);
        Assert.Equal(0f, unmuted);
    }

    [Fact]
    public void BeamFollowsTheHeldMouseAndEscapeQuits()
    {
        Launch();
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
        Do("hold Mouse0");
        Do("wait 0.2");
        LineRenderer line = Host.Find("BeamLine(Clone)").GetComponent<LineRenderer>();
        Vector3 start = Host.Find("BeamEmitter").transform.position;
        Vector3 aimed = new Vector3(0f, 1f, 9.5f);
        // The beam ends one unit short of the aimed point, along the line from the emitter, and
        // the end effect sits at that same point.
        Vector3 end = aimed - (aimed - start).normalized;
        Assert.True(Vector3.Distance(start, line.GetPosition(0)) < 0.01f);
        Assert.True(Vector3.Distance(end, line.GetPosition(1)) < 0.01f);
        Assert.True(Vector3.Distance(end, Host.Find("BeamEnd(Clone)").transform.position) < 0.01f);
        Do("release Mouse0");
        // Releasing the mouse destroys the beam, and Escape sets the host's quit flag.
        Assert.Null(Host.Find("BeamLine(Clone)"));
        Do("key Escape");
        Assert.True(Host.Quit);
    }
}
