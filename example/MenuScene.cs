// The "MainMenu" scene as the Unity scene holds it: MenuManager, GameManager, MenuSetting, LevelSystem,
// AudioManager, the background (AutoFitBackground, MouseParallax) and the panels, buttons, texts,
// sliders and toggles their fields name. Buttons are named after the method their click calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Ui;

public static class MenuScene
{
    /// <summary>
    /// The thirteen action names, in the order the rebind loop pairs with its key-text field names.
    /// </summary>
    public static readonly string[] Actions = { "forward", "backward", "left", "right", "sprint", "jump", "crouch", "shoot", "reload", "throw", "cancel_throw", "ability", "zoom" };

    public static void Build()
    {
        GameObject managers = Obj("Managers");
        // The four managers share one object, and AudioManager gets its own.
        MenuManager menu = managers.AddComponent<MenuManager>();
        GameManager game = managers.AddComponent<GameManager>();
        MenuSetting settings = managers.AddComponent<MenuSetting>();
        LevelSystem level = managers.AddComponent<LevelSystem>();
        AudioManager audio = Obj("AudioManager").AddComponent<AudioManager>();
        audio.newAudioMixer = Host.Mixer;
        audio.masterGroup = Host.MasterGroup;

        // The 3D backdrop behind the menu, with the beam that follows the mouse (Escape quits).
        GameObject cameraObject = Obj("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0f, 1f, -10f);
        cameraObject.AddComponent<Camera>();
        GameObject backdrop = Obj("Backdrop");
        backdrop.transform.position = new Vector3(0f, 1f, 10f);
        // A 60 by 30 collider at z = 10, twenty units in front of the camera at z = -10.
        backdrop.AddComponent<BoxCollider>().size = new Vector3(60f, 30f, 1f);
        SciFiBeam beam = Obj("BeamEmitter").AddComponent<SciFiBeam>();
        beam.transform.position = new Vector3(-4f, 0f, 0f);
        beam.beamLineRendererPrefab = Prefabs.BeamLine;
        beam.beamStartPrefab = Prefabs.BeamStart;
        beam.beamEndPrefab = Prefabs.BeamEnd;

        Transform canvas = Canvas().transform;
        // The menu background sprite is created at 1500 by 1000.
        Image background = Img("Background", canvas, Art("MenuBackground", 1500, 1000));
        background.gameObject.AddComponent<AutoFitBackground>();
        background.gameObject.AddComponent<MouseParallax>();

        // Main buttons and labels
        menu.MenuButtons = Panel("MenuButtons", canvas);
        Transform buttons = menu.MenuButtons.transform;
        // The start button is kept so it can also be given to GameManager as its StartButton
        // further down.
        Button start = Btn("StartGame", buttons, game, "StartGame");
        // Five buttons call MenuManager methods of the same name. The settings button goes to
        // MenuSetting instead.
        foreach (string m in new[] { "OpenProfilePanel", "OpenHeroesProfile", "OpenExitPanel", "OpenHelpPanel", "OpenLoginPanel" }) Btn(m, buttons, menu, m);
        Btn("OpenSettingPanel", buttons, settings, "OpenSettingPanel");
        menu.VersionText = Label("VersionText", canvas, "v1.0").gameObject;
        // The battle pass button is created with no target or method.
        menu.BattlepassButton = Btn("BattlepassButton", canvas, null, null).gameObject;
        Ui.Set(menu, "PlayerName", Label("PlayerName", canvas));
        level.levelText = Label("LevelText", canvas);
        level.levelUpEffectObject = Panel("LevelUpEffect", canvas, false);

        // Login
        menu.LoginPanell = Panel("LoginPanel", canvas, false);
        Ui.Set(menu, "Username", Field("Username", menu.LoginPanell.transform));
        Btn("Login", menu.LoginPanell.transform, menu, "Login");

        // Profile, avatar and stats
        menu.ProfilePanel = Panel("ProfilePanel", canvas, false);
        Transform profile = menu.ProfilePanel.transform;
        Btn("CloseProfilePanel", profile, menu, "CloseProfilePanel");
        GameObject profileContent = Panel("ProfileContent", profile);
        // The profile content is the only entry in this list.
        menu.menuprofiletodisable = new List<GameObject> { profileContent };
        menu.totalKillsText = Label("TotalKills", profileContent.transform);
        menu.totalWinsText = Label("TotalWins", profileContent.transform);
        menu.winRateText = Label("WinRate", profileContent.transform);
        menu.bestStrikeText = Label("BestStrike", profileContent.transform);
        menu.Level = Label("Level", profileContent.transform);
        menu.playerAvatarDisplay = Img("AvatarDisplay", profileContent.transform);
        Btn("Openavatarselection", profileContent.transform, menu, "Openavatarselection");
        menu.avatarSelectionPanel = Panel("AvatarSelectionPanel", profile, false);
        menu.availableAvatars = new List<Sprite>();
        // Four avatar sprites and four buttons. SelectAvatar receives i, which matches the
        // sprite's index in availableAvatars.
        for (int i = 0; i < 4; i++)
        {
            menu.availableAvatars.Add(Art("Avatar" + i));
            Btn("SelectAvatar" + i, menu.avatarSelectionPanel.transform, menu, "SelectAvatar", i);
        }
        Btn("SaveAvatar", menu.avatarSelectionPanel.transform, menu, "SaveAvatar");
        Btn("Closeavatarselection", menu.avatarSelectionPanel.transform, menu, "Closeavatarselection");

        // Heroes preview
        menu.HeroesProfile = Panel("HeroesProfile", canvas, false);
        Transform heroes = menu.HeroesProfile.transform;
        Btn("CloseHeroesProfile", heroes, menu, "CloseHeroesProfile");
        menu.Charachters = new List<GameObject>();
        menu.effects = new List<GameObject>();
        menu.abilityListImage = new List<Sprite>();
        // For each of the four heroes, the model, the effect and the ability sprite share index i,
        // and the hero's button passes i to SelectCharachter. Both objects are created inactive.
        string[] names = { "Nova", "Ash", "Terra", "Blitz" };
        for (int i = 0; i < names.Length; i++)
        {
            menu.Charachters.Add(Obj(names[i] + "Model", heroes, false));
            menu.effects.Add(Obj(names[i] + "Effect", heroes, false));
            menu.abilityListImage.Add(Art(names[i] + "Ability"));
            Btn("SelectCharachter" + i, heroes, menu, "SelectCharachter", i);
        }
        menu.Abilityimage = Img("AbilityImage", heroes);
        menu.abilityText = Label("AbilityText", heroes);
        menu.HeroNameText = Label("HeroName", heroes);
        menu.HeroDescriptionText = Label("HeroDescription", heroes);

        // Exit, help and connection-lost panels
        menu.ExitPanel = Panel("ExitPanel", canvas, false);
        Btn("CloseExitPanel", menu.ExitPanel.transform, menu, "CloseExitPanel");
        Btn("ExitGame", menu.ExitPanel.transform, menu, "ExitGame");
        menu.HelpPanel = Panel("HelpPanel", canvas, false);
        Btn("CloseHelpPanel", menu.HelpPanel.transform, menu, "CloseHelpPanel");
        menu.ConnexionLostPanel = Panel("ConnexionLostPanel", canvas, false);
        Btn("RetryConnection", menu.ConnexionLostPanel.transform, menu, "RetryConnection");
        Btn("CloseConnexionProblem", menu.ConnexionLostPanel.transform, menu, "CloseConnexionProblem");

        // Play: loading and error popup
        game.loading = Panel("Loading", canvas, false);
        Ui.Set(game, "StartButton", start);
        game.ErrorPanel = Panel("ErrorPanel", canvas, false);
        game.ErrorText = Label("ErrorText", game.ErrorPanel.transform);
        Btn("CloseErrorPanel", game.ErrorPanel.transform, game, "CloseErrorPanel");

        // Settings
        settings.SettingPanel = Panel("SettingPanel", canvas, false);
        // MenuManager and MenuSetting hold the same settings panel object.
        menu.SettingPanel = settings.SettingPanel;
        Transform setting = settings.SettingPanel.transform;
        Btn("CloseSettingPanel", setting, settings, "CloseSettingPanel");
        Btn("ShowInputConfig", setting, settings, "ShowInputConfig");
        Btn("ShowGeneralSettings", setting, settings, "ShowGeneralSettings");
        settings.GeneralSettingPanel = Panel("GeneralSettingPanel", setting);
        Transform general = settings.GeneralSettingPanel.transform;
        Ui.Set(settings, "audioMixer", Host.Mixer);
        // The button whose click calls TurnSoundOff is stored as soundOnButton, and the one
        // calling TurnSoundOn as soundOffButton.
        Ui.Set(settings, "soundOnButton", Btn("TurnSoundOff", general, settings, "TurnSoundOff").gameObject);
        Ui.Set(settings, "soundOffButton", Btn("TurnSoundOn", general, settings, "TurnSoundOn").gameObject);
        Ui.Set(settings, "volumeSlider", Slide("VolumeSlider", general, 0f, 1f, 1f));
        Ui.Set(settings, "mouseSensitivitySlider", Slide("SensitivitySlider", general, 0.1f, 5f, 1f));
        // Both toggles call SetQualityLevel, with 0 for medium and 1 for high. The same two toggle
        // objects go to both MenuSetting and MenuManager, so both see one state.
        Toggle medium = Check("MediumQuality", general, settings, "SetQualityLevel", 0);
        Toggle high = Check("HighQuality", general, settings, "SetQualityLevel", 1);
        Ui.Set(settings, "mediumQualityToggle", medium);
        Ui.Set(settings, "highQualityToggle", high);
        Ui.Set(menu, "mediumQualityToggle", medium);
        Ui.Set(menu, "highQualityToggle", high);
        GameObject inputPanel = Panel("InputConfigPanel", setting, false);
        // The input configuration panel is created inactive and given to MenuSetting as a
        // one-element list.
        Ui.Set(settings, "configInputPanel", new List<GameObject> { inputPanel });
        // fields[i] names the text field for Actions[i]. Adding an action without a field name at
        // the same index makes fields[i] throw IndexOutOfRangeException.
        string[] fields = { "forwardKeyText", "backwardKeyText", "leftKeyText", "rightKeyText", "sprintKeyText", "jumpKeyText", "crouchKeyText", "shootKeyText", "reloadKeyText", "throwKeyText", "cancelThrowKeyText", "abilityKeyText", "zoomKeyText" };
        for (int i = 0; i < Actions.Length; i++)
        {
            // Each rebind button passes its action name to StartRebindForAction. Its label, found
            // even while the panel is inactive, becomes that action's key text.
            Button rebind = Btn("Rebind_" + Actions[i], inputPanel.transform, settings, "StartRebindForAction", Actions[i]);
            Ui.Set(settings, fields[i], rebind.GetComponentInChildren<TextMeshProUGUI>(true));
        }
        // These two key labels sit on the main canvas, outside the settings panel.
        settings.AbilityCurrentKey = Label("AbilityCurrentKey", canvas);
        settings.ThrowCurrentKey = Label("ThrowCurrentKey", canvas);
    }
}
