// The "Floor layout" scene as the Unity scene holds it: the arena (ground, walls, cover, a climbable
// block), spawn points, the camera with its brain and the "PlayerCam" virtual camera, the match
// managers, the bots' manager and pool, the HUD and the hero selection screen.
using System.Collections.Generic;
using Cinemachine;
using Kamgam.UGUIWorldImage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Ui;

public static class MatchScene
{
    public static void Build()
    {
        // The camera first: its brain places it in LateUpdate before the players read it.
        GameObject cameraObject = Obj("Main Camera");
        cameraObject.tag = "MainCamera";
        // The virtual camera starts at the camera's own position, (0, 6, -32), tilted 10 degrees
        // about X.
        cameraObject.transform.position = new Vector3(0f, 6f, -32f);
        Camera camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<CinemachineBrain>();
        CinemachineVirtualCamera playerCam = Obj("PlayerCam").AddComponent<CinemachineVirtualCamera>();
        playerCam.transform.SetPositionAndRotation(cameraObject.transform.position, Quaternion.Euler(10f, 0f, 0f));
        Cinemachine3rdPersonFollow follow = playerCam.AddCinemachineComponent<Cinemachine3rdPersonFollow>();
        // The follow rig places the view 0.6 to the side, 0.2 up and 3.5 behind its target.
        follow.ShoulderOffset = new Vector3(0.6f, 0f, 0f);
        follow.VerticalArmLength = 0.2f;
        follow.CameraDistance = 3.5f;
        // The noise component is added without a noise profile being set here.
        playerCam.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

        BuildArena();

        // Four player spawns lie at z = -20 facing 0 degrees (+Z), and three bot spawns lie at z =
        // 20 facing 180 degrees (-Z), so the two sides face each other across the arena's centre.
        Transform[] spawnPoints = Points("SpawnPoint", new[] { -6f, -2f, 2f, 6f }, -20f, 0f);
        Transform[] botSpawns = Points("BotSpawn", new[] { -10f, 0f, 10f }, 20f, 180f);
        // Effect i is made with bot spawn i, and BotManager receives both arrays, so they must
        // keep the same length and order.
        GameObject[] spawnEffects = new GameObject[botSpawns.Length];
        for (int i = 0; i < botSpawns.Length; i++) spawnEffects[i] = Obj("BotSpawnEffect" + i, botSpawns[i], false);

        GameObject managers = Obj("GameManagers");
        // SpawnManager gets its spawn points here and is later passed to BuildSelection, so it
        // must exist before the HUD is built.
        SpawnManager spawnManager = managers.AddComponent<SpawnManager>();
        spawnManager.characterPrefabs = Prefabs.Heroes;
        spawnManager.spawnPoints = spawnPoints;
        managers.AddComponent<GameTimer>();
        managers.AddComponent<DeathmatchController>();
        managers.AddComponent<PlayersInfoManager>();
        BotManager botManager = managers.AddComponent<BotManager>();
        botManager.botPrefabs = Prefabs.Bots;
        botManager.spawnPoints = botSpawns;
        botManager.spawnEffects = spawnEffects;
        BotBulletPool pool = Obj("BulletPool").AddComponent<BotBulletPool>();
        // The pool's parent is the pool's own transform, so pooled bullets gather under the
        // "BulletPool" object.
        Set(pool, "botBulletPrefab", Prefabs.BotBullet);
        Set(pool, "poolParent", pool.transform);
        AudioManager audio = Obj("AudioManager").AddComponent<AudioManager>();
        // These are the same mixer and group objects Setup created and MenuScene's AudioManager
        // also receives.
        audio.newAudioMixer = Host.Mixer;
        audio.masterGroup = Host.MasterGroup;

        // The banner uses the Camera created at the top of Build.
        Obj("VictoryBanner").AddComponent<VictorySceneManager>().mainCamera = camera;
        GameObject sign = Obj("ArenaSign");
        sign.transform.position = new Vector3(0f, 3f, 0f);
        sign.AddComponent<canvas>();

        Transform hud = Canvas("HUD").transform;
        BuildHud(hud);
        // The selection screen is built after the HUD on the same canvas and reuses the
        // spawnManager created above.
        BuildSelection(hud, spawnManager);
    }

    private static void BuildArena()
    {
        // An 80 by 80 slab one unit thick, centred at y = -0.5, so its top is at y = 0, where the
        // spawn points stand. It is the only object put on the Ground layer, which Setup makes the
        // walkable mask.
        GameObject ground = Block("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(80f, 1f, 80f));
        ground.layer = LayerMask.NameToLayer("Ground");
        // The walls sit at ±40, the floor's edges, and rise from 0 to 4.
        Block("WallNorth", new Vector3(0f, 2f, 40f), new Vector3(80f, 4f, 1f));
        Block("WallSouth", new Vector3(0f, 2f, -40f), new Vector3(80f, 4f, 1f));
        Block("WallEast", new Vector3(40f, 2f, 0f), new Vector3(1f, 4f, 80f));
        Block("WallWest", new Vector3(-40f, 2f, 0f), new Vector3(1f, 4f, 80f));
        Vector3[] covers = { new Vector3(-12f, 0.75f, 6f), new Vector3(12f, 0.75f, 6f), new Vector3(-6f, 0.75f, 28f), new Vector3(6f, 0.75f, 28f), new Vector3(0f, 0.75f, -6f) };
        // Each cover block is 1.5 high and centred at 0.75, so it rests on the floor, and each is
        // tagged "Cover".
        for (int i = 0; i < covers.Length; i++) Block("Cover" + i, covers[i], new Vector3(2f, 1.5f, 0.5f)).tag = "Cover";
        // A 1.2-high block resting on the floor between the player spawns (z = -20) and the
        // centre, on the Climbable layer.
        GameObject climb = Block("ClimbBlock", new Vector3(0f, 0.6f, -15f), new Vector3(3f, 1.2f, 1f));
        climb.layer = LayerMask.NameToLayer("Climbable");
    }

    /// <summary>
    /// Gives the object a position and a BoxCollider of the given size and nothing else.
    /// </summary>
    private static GameObject Block(string name, Vector3 position, Vector3 size)
    {
        GameObject block = Obj(name);
        block.transform.position = position;
        block.AddComponent<BoxCollider>().size = size;
        return block;
    }

    /// <summary>
    /// One point per x value, all on the same z at y = 0, each turned to the same heading about Y.
    /// </summary>
    private static Transform[] Points(string name, float[] xs, float z, float heading)
    {
        Transform[] points = new Transform[xs.Length];
        for (int i = 0; i < xs.Length; i++)
        {
            points[i] = Obj(name + i).transform;
            points[i].position = new Vector3(xs[i], 0f, z);
            points[i].rotation = Quaternion.Euler(0f, heading, 0f);
        }
        return points;
    }

    /// <summary>
    /// The cast assumes Panel's object carries a RectTransform. Any other Transform would throw
    /// InvalidCastException.
    /// </summary>
    private static RectTransform Rect(string name, Transform parent, bool active = true) => (RectTransform)Panel(name, parent, active).transform;

    /// <summary>
    /// Adds an Animator to a Panel object. No controller is assigned here.
    /// </summary>
    private static GameObject Animated(string name, Transform parent, bool active = true)
    {
        GameObject go = Panel(name, parent, active);
        go.AddComponent<Animator>();
        return go;
    }

    private static void BuildHud(Transform hud)
    {
        DisplayUI display = hud.gameObject.AddComponent<DisplayUI>();
        Set(display, "magazineText", Label("Magazine", hud));
        Set(display, "granadeText", Label("Grenades", hud));
        // DisplayUI gets its own list copied from Prefabs.BotInfos.
        display.botDatabase = new List<BotInfoSO>(Prefabs.BotInfos);
        display.reservIcon = new List<GameObject>();
        // Five reserve icons are created, ReserveIcon0 to ReserveIcon4.
        for (int i = 0; i < 5; i++) display.reservIcon.Add(Panel("ReserveIcon" + i, hud));
        Set(display, "WeaponIconImage", Img("WeaponIcon", hud));
        // The beam bar is created inactive, with its energy image as a child.
        GameObject beamBar = Panel("BeamBar", hud, false);
        Set(display, "Beamgameobject", beamBar);
        Set(display, "BeamEnergy", Img("BeamEnergy", beamBar.transform));
        Image abilityIcon = Img("AbilityIcon", hud);
        // The ability icon image is both DisplayUI's "ability" field and the carrier of an
        // AbilityEffectController.
        abilityIcon.gameObject.AddComponent<AbilityEffectController>();
        Set(display, "ability", abilityIcon);
        display.Countdown = Panel("Countdown", hud, false);
        display.Count = Label("CountText", display.Countdown.transform);
        display.GunDown = Panel("GunDownIcon", hud, false);
        display.killlogObject = new List<GameObject>();
        display.killerName = new List<TextMeshProUGUI>();
        display.victimName = new List<TextMeshProUGUI>();
        display.weaponIconImage = new List<Image>();
        // Builds four kill-log rows, each 40 units below the previous one, so row 0 is at y = 0
        // and row 3 at y = -120. The four lists are index-aligned, so row i's killer, victim and
        // icon share index i.
        for (int i = 0; i < 4; i++)
        {
            GameObject slot = Animated("KillLog" + i, hud, false);
            ((RectTransform)slot.transform).anchoredPosition = new Vector2(0f, -40f * i);
            display.killlogObject.Add(slot);
            display.killerName.Add(Label("KillLog" + i + "Killer", slot.transform));
            display.victimName.Add(Label("KillLog" + i + "Victim", slot.transform));
            display.weaponIconImage.Add(Img("KillLog" + i + "Icon", slot.transform));
        }
        display.bomb = Art("BombIcon");
        display.SucideIcon = Art("SuicideIcon");
        display.AbilityKilled = Art("AbilityKillIcon");
        display.BotWeaponIcon = Art("BotWeaponIcon");

        HealthBar healthBar = Panel("HealthBar", hud).AddComponent<HealthBar>();
        healthBar.healthSlider = Slide("HealthSlider", healthBar.transform, 0f, 100f, 100f);
        // This label is a legacy UnityEngine.UI.Text, not a TMP text, and the "print" command
        // reads it through its Text branch.
        healthBar.playerNameText = Panel("HealthBarName", healthBar.transform).AddComponent<Text>();

        GameObject crosshairObject = Panel("Crosshair", hud);
        display.Crosshair = crosshairObject;
        Crosshair crosshair = crosshairObject.AddComponent<Crosshair>();
        crosshair.speed = 10f;
        crosshair.margin = 10f;
        crosshair.center = Rect("CrosshairCenter", crosshairObject.transform);
        crosshair.centerPoint = crosshair.center.gameObject;
        crosshair.top = Rect("CrosshairTop", crosshairObject.transform);
        crosshair.bott = Rect("CrosshairBottom", crosshairObject.transform);
        crosshair.left = Rect("CrosshairLeft", crosshairObject.transform);
        crosshair.right = Rect("CrosshairRight", crosshairObject.transform);
        // The array holds only the four arms. The centre piece is kept separately in center and
        // centerPoint.
        crosshair.crosshair = new[] { crosshair.top.gameObject, crosshair.bott.gameObject, crosshair.left.gameObject, crosshair.right.gameObject };
        // The beam crosshair is created inactive and with no sprite.
        Set(crosshair, "crosshairBeam", Img("BeamCrosshair", hud, null, false));
        // The crosshair and DisplayUI share the one GunDownIcon object.
        Set(crosshair, "GunDown", display.GunDown);

        HitIndicatorUI indicator = Panel("HitIndicator", hud).AddComponent<HitIndicatorUI>();
        Set(indicator, "indicator", Animated("Indicator", indicator.transform));
        Animated("BloodSplatter", hud).AddComponent<BloodSplatterUI>();

        HitMarkerUI hitMarker = Panel("HitMarker", hud).AddComponent<HitMarkerUI>();
        // The hit marker has its own four arms and a KillMarker child, separate from the
        // crosshair's.
        Set(hitMarker, "top", Rect("HitMarkerTop", hitMarker.transform));
        Set(hitMarker, "bott", Rect("HitMarkerBottom", hitMarker.transform));
        Set(hitMarker, "left", Rect("HitMarkerLeft", hitMarker.transform));
        Set(hitMarker, "right", Rect("HitMarkerRight", hitMarker.transform));
        Set(hitMarker, "killMarkerImage", Panel("KillMarker", hitMarker.transform));
    }

    private static void BuildSelection(Transform hud, SpawnManager spawnManager)
    {
        GameObject screen = Panel("SelectionScreen", hud);
        CharacterSelectionUI selection = screen.AddComponent<CharacterSelectionUI>();
        selection.spawnManager = spawnManager;
        GameObject panel = Panel("SelectionPanel", screen.transform);
        // There is a single selection panel, and every hero button is built inside it.
        selection.selectionPannels = new[] { panel };
        // All five arrays are sized by the hero count, so entry i in each belongs to
        // Prefabs.Heroes[i].
        int heroes = Prefabs.Heroes.Length;
        selection.worldImages = new WorldImage[heroes];
        selection.characterVFX = new GameObject[heroes];
        selection.characterButtons = new Button[heroes];
        selection.inactiveBackgrounds = new GameObject[heroes];
        selection.playerNameTexts = new TextMeshProUGUI[heroes];
        for (int i = 0; i < heroes; i++)
        {
            string hero = Prefabs.Heroes[i].name;
            selection.worldImages[i] = Panel(hero + "Image", screen.transform).AddComponent<WorldImage>();
            selection.characterVFX[i] = Obj(hero + "VFX", screen.transform);
            // Button i calls SelectCharacter with i, so a button's index is the hero it picks.
            Button button = Btn("SelectCharacter" + i, panel.transform, selection, "SelectCharacter", i);
            button.gameObject.AddComponent<Animator>();
            selection.characterButtons[i] = button;
            selection.inactiveBackgrounds[i] = Panel(hero + "Taken", button.transform);
            selection.playerNameTexts[i] = Label(hero + "Player", button.transform);
        }
        // The ready button is created with no target or method.
        selection.startButton = Btn("ReadyButton", panel.transform, null, null);
        // The true argument includes inactive children in the search.
        selection.startButtonText = selection.startButton.GetComponentInChildren<TextMeshProUGUI>(true);
        selection.characterNameText = Label("CharacterName", panel.transform);
        selection.characterDescriptionText = Label("CharacterDescription", panel.transform);
        selection.gameStatusText = Label("GameStatus", screen.transform);
        Set(selection, "FadeToBlack", Animated("FadeToBlack", screen.transform).GetComponent<Animator>());
        Set(selection, "VisualEffect", Animated("AimEffect", screen.transform).GetComponent<Animator>());
        Set(selection, "InfoPanel", Animated("InfoPanel", screen.transform).GetComponent<Animator>());
        // The startup sequence panel is created inactive.
        Set(selection, "StartupSequenceUI", Panel("StartupSequence", screen.transform, false));
        Set(selection, "NameAnimation", Animated("NameAnimation", panel.transform).GetComponent<Animator>());
    }
}
