// The prefabs, as the Unity project holds them: one character per hero (with its
// PlayerScriptibleObject and weapons), the bots, bullets, hit effects and beam parts. Heroes are
// registered under their names for PhotonNetwork.Instantiate, as Resources would supply them.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.Events;
using UnityEngine.UI;
using static Ui;

public static class Prefabs
{
    public static GameObject[] Heroes;
    public static GameObject[] Bots;
    public static BotInfoSO[] BotInfos;
    public static Event StopShooing;
    public static Event IsClimbing;
    public static GameObject BotBullet;

    private static GameObject bullet;
    private static GameObject spark;
    private static GameObject blood;
    public static GameObject BeamLine;
    public static GameObject BeamStart;
    public static GameObject BeamEnd;
    private static Material material;

    public static readonly string[] AnimatorLayers = { "Base Layer", "Crouch", "WeaponSwitch", "Reload", "GunDown", "Throw", "Shoot" };

    public static void Build()
    {
        material = new Material(Shader.Find("Standard"));
        StopShooing = Asset<Event>("StopShooing");
        IsClimbing = Asset<Event>("IsClimbing");
        spark = Engine.BuildAsset(() => Effect("SparkEffect"));
        blood = Engine.BuildAsset(() => Effect("BloodEffect"));
        bullet = Engine.BuildAsset(PlayerBullet);
        BotBullet = Engine.BuildAsset(BotBulletPrefab);
        BeamLine = Engine.BuildAsset(() => Line("BeamLine"));
        BeamStart = Engine.BuildAsset(() => Obj("BeamStart"));
        BeamEnd = Engine.BuildAsset(() => Obj("BeamEnd"));

        WeaponScriptibleObject beamRifle = Gun("Beam Rifle", 8f, 10f, 0, 0, 0f, false);
        beamRifle.isProjectile = false;
        beamRifle.infiniteAmmo = true;
        beamRifle.beamLineRendererPrefab = BeamLine;
        beamRifle.beamStartPrefab = BeamStart;
        beamRifle.beamEndPrefab = BeamEnd;
        beamRifle.beamEndOffset = 0.5f;
        WeaponScriptibleObject pistol = Gun("Pistol", 18f, 4f, 12, 48, 1.5f, true);
        Heroes = new[]
        {
            Engine.BuildAsset(() => Hero("Nova", PlayerScriptibleObject.CharachterName.Nova, 150f, beamRifle, pistol)),
            Engine.BuildAsset(() => Hero("Ash", PlayerScriptibleObject.CharachterName.Ash, 100f, Gun("SMG", 14f, 12f, 35, 105, 1.8f, true), pistol)),
            Engine.BuildAsset(() => Hero("Terra", PlayerScriptibleObject.CharachterName.Terra, 120f, Gun("Rifle", 20f, 8f, 30, 90, 2f, true), pistol)),
            Engine.BuildAsset(() => Hero("Blitz", PlayerScriptibleObject.CharachterName.Blitz, 130f, Gun("Shotgun", 45f, 1.2f, 8, 32, 2.5f, true), pistol)),
        };
        DefaultPool pool = (DefaultPool)PhotonNetwork.PrefabPool;
        foreach (GameObject hero in Heroes) pool.ResourceCache[hero.name] = hero;

        BotInfos = new[] { BotInfo("Raptor", 10f), BotInfo("Viper", 12f) };
        Bots = new[] { Engine.BuildAsset(() => Bot(BotInfos[0])), Engine.BuildAsset(() => Bot(BotInfos[1])) };
    }

    private static T Asset<T>(string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    private static WeaponScriptibleObject Gun(string name, float damage, float fireRate, int magazine, int reserve, float reloadTime, bool autoReload)
    {
        WeaponScriptibleObject data = Asset<WeaponScriptibleObject>(name);
        data.weaponName = name;
        data.damage = damage;
        data.fireRate = fireRate;
        data.range = 100f;
        data.magazineSize = magazine;
        data.maxAmmoReserve = reserve;
        data.reloadTime = reloadTime;
        data.autoReload = autoReload;
        data.bulletPrefab = bullet;
        data.hitEffectPrefab = spark;
        data.weaponIcon = Art(name + "Icon");
        data.shootSound = Sound(name + "Shot", 0.3f);
        data.hitSound = Sound(name + "Hit", 0.2f);
        data.reloadSound1 = Sound(name + "ReloadOut", 0.4f);
        data.reloadSound2 = Sound(name + "ReloadIn", 0.4f);
        data.reloadSoundDelayStart = 0.2f;
        data.reloadSoundDelayNext = 0.5f;
        return data;
    }

    private static BotInfoSO BotInfo(string name, float damage)
    {
        BotInfoSO info = Asset<BotInfoSO>(name + "Info");
        info.botName = name;
        info.maxHealth = 100f;
        info.damage = damage;
        info.weaponName = name + " Rifle";
        info.weaponIcon = Art(name + "WeaponIcon");
        info.victoryCharacterName = "Terra";
        return info;
    }

    private static GameObject Effect(string name)
    {
        GameObject go = Obj(name);
        go.AddComponent<HitEffect>();
        return go;
    }

    private static GameObject Line(string name)
    {
        GameObject go = Obj(name);
        go.AddComponent<LineRenderer>().material = material;
        return go;
    }

    private static GameObject PlayerBullet()
    {
        GameObject go = Obj("Bullet");
        go.AddComponent<Bullet>().hitLayers = LayerMask.GetMask("Default", "Player", "EnemyShield", "Ground", "Hitbox");
        return go;
    }

    private static GameObject BotBulletPrefab()
    {
        GameObject go = Obj("BotBullet");
        BotBullet botBullet = go.AddComponent<BotBullet>();
        botBullet.hitLayers = ~LayerMask.GetMask("Ignore Raycast");
        botBullet.defaultHitEffect = spark;
        botBullet.fleshHitEffect = blood;
        botBullet.objectHitSound = Sound("BulletImpact", 0.2f);
        botBullet.playerHitSound = Sound("BulletFlesh", 0.2f);
        return go;
    }

    private static List<AudioClip> Sounds(string name, int count = 2)
    {
        List<AudioClip> clips = new List<AudioClip>();
        for (int i = 0; i < count; i++) clips.Add(Sound(name + i, 0.3f));
        return clips;
    }

    private static MeshRenderer Body(GameObject owner, int layer)
    {
        GameObject body = Obj("Body", owner.transform);
        body.layer = layer;
        MeshRenderer renderer = body.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { new Material(material) { name = "Dissolve" }, new Material(material) { name = "Ghost" } };
        Outline outline = body.AddComponent<Outline>();
        outline.teamColor = Color.blue;
        outline.enemyColor = Color.red;
        return renderer;
    }

    private static void Hitboxes(GameObject owner, float height)
    {
        int layer = LayerMask.NameToLayer("Hitbox");
        GameObject torso = Obj("HitboxBody", owner.transform);
        torso.layer = layer;
        CapsuleCollider capsule = torso.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, height * 0.45f, 0f);
        capsule.radius = 0.35f;
        capsule.height = height * 0.85f;
        torso.AddComponent<Hitbox>();
        GameObject head = Obj("HitboxHead", owner.transform);
        head.layer = layer;
        head.AddComponent<SphereCollider>().center = new Vector3(0f, height * 0.92f, 0f);
        head.GetComponent<SphereCollider>().radius = 0.15f;
        head.AddComponent<Hitbox>();
    }

    /// <summary>The name and health widget over a character.</summary>
    private static PlayerUIController Overhead(GameObject owner, float height)
    {
        GameObject widget = Obj("MarkerAndHealthBar", owner.transform);
        widget.transform.localPosition = new Vector3(0f, height + 0.4f, 0f);
        PlayerUIController ui = widget.AddComponent<PlayerUIController>();
        ui.uiContainer = Panel("Bar", widget.transform);
        ui.healthBarFill = Img("HealthFill", ui.uiContainer.transform);
        ui.healthBarFill.gameObject.AddComponent<ChocDino.UIFX.GlowFilter>();
        ui.playerNameText = Panel("Name", ui.uiContainer.transform).AddComponent<Text>();
        ui.Mark = Img("Mark", widget.transform);
        ui.Mark.gameObject.AddComponent<ChocDino.UIFX.GlowFilter>();
        ui.additionalTransformsToScale = new List<Transform> { ui.Mark.transform };
        return ui;
    }

    private static SpecificEventResponse Response(Event evt, Object target, string method)
    {
        SpecificEventResponse response = new SpecificEventResponse { Event = evt, ResponseOnTrue = new UnityEvent(), ResponseOnFalse = new UnityEvent() };
        response.ResponseOnTrue.AddPersistentListener(target, method, true);
        response.ResponseOnFalse.AddPersistentListener(target, method, false);
        return response;
    }

    private static GameObject Hero(string name, PlayerScriptibleObject.CharachterName character, float health, WeaponScriptibleObject primary, WeaponScriptibleObject secondary)
    {
        PlayerScriptibleObject data = Asset<PlayerScriptibleObject>(name + "Data");
        data.charachterName = character;
        data.health = health;
        data.CharachterIcon = Art(name + "Icon");
        data.CharachterLevel = 1;
        data.MoveSpeed = 5;
        data.grenade = 2;
        data.weaponIcon = primary.weaponIcon;
        data.abilityIcon = Art(name + "AbilityIcon");

        GameObject root = Obj(name);
        root.tag = "Player";
        root.layer = LayerMask.NameToLayer("PlayerController");
        PhotonView view = root.AddComponent<PhotonView>();
        CharacterController controller = root.AddComponent<CharacterController>();
        controller.center = new Vector3(0f, 0.9f, 0f);
        controller.radius = 0.3f;
        controller.height = 1.8f;
        Animator animator = root.AddComponent<Animator>();
        animator.LayerNames = new List<string>(AnimatorLayers);
        Set(root.AddComponent<PlayerInfo>(), "playerData", data);

        // Bones, rigs and the points the scripts aim and hold things by
        MeshRenderer body = Body(root, LayerMask.NameToLayer("Player"));
        Hitboxes(root, 1.8f);
        Transform cameraTarget = Obj("CameraTarget", root.transform).transform;
        cameraTarget.localPosition = new Vector3(0f, 1.6f, 0f);
        Transform aimTarget = Obj("AimTarget", root.transform).transform;
        GameObject rigs = Obj("Rigs", root.transform);
        RigBuilder rigBuilder = root.AddComponent<RigBuilder>();
        Rig handRig = Obj("HandRig", rigs.transform).AddComponent<Rig>();
        Rig aimRig = Obj("AimRig", rigs.transform).AddComponent<Rig>();
        Rig spinRig = Obj("SpinRig", rigs.transform).AddComponent<Rig>();
        TwoBoneIKConstraint leftHand = Obj("LeftHandIK", handRig.transform).AddComponent<TwoBoneIKConstraint>();
        TwoBoneIKConstraint rightHand = Obj("RightHandIK", handRig.transform).AddComponent<TwoBoneIKConstraint>();
        MultiAimConstraint aim = Obj("AimConstraint", aimRig.transform).AddComponent<MultiAimConstraint>();
        Transform hand = Obj("Hand", root.transform).transform;
        hand.localPosition = new Vector3(0.3f, 1.4f, 0.3f);

        // Weapons and the models shown in hand while switching, reloading or lowering the gun
        WeaponManagement weaponManagement = root.AddComponent<WeaponManagement>();
        List<WeaponEntry> entries = new List<WeaponEntry>();
        foreach (WeaponScriptibleObject gunData in new[] { primary, secondary })
        {
            GameObject gun = Obj(gunData.weaponName, hand, false);
            gun.AddComponent<PhotonView>();
            gun.AddComponent<MeshRenderer>().sharedMaterial = material;
            Weapon weapon = gun.AddComponent<Weapon>();
            weapon.weaponData = gunData;
            weapon.firePoint = Obj("FirePoint", gun.transform).transform;
            weapon.firePoint.localPosition = new Vector3(0f, 0f, 0.6f);
            weapon.Muzzle = Obj("MuzzleFlash", weapon.firePoint, false);
            weapon.leftHandTarget = Obj("LeftHandTarget", gun.transform).transform;
            weapon.rightHandTarget = Obj("RightHandTarget", gun.transform).transform;
            weapon.leftHand = leftHand;
            weapon.rightHand = rightHand;
            weapon.rigBuilder = rigBuilder;
            Set(weapon, "weaponManagement", weaponManagement);
            Set(weapon, "playerAnimator", animator);
            Set(weapon, "rig1", handRig);
            GameObject inHand = Obj(gunData.weaponName + "InHand", hand, false);
            entries.Add(new WeaponEntry { weaponPrefab = gun, HandWeaponlist = inHand });
        }
        Set(weaponManagement, "weaponEntries", entries);
        Set(weaponManagement, "playerRigBuilder", rigBuilder);
        Set(weaponManagement, "playerLeftHandConstraint", leftHand);
        Set(weaponManagement, "playerRightHandConstraint", rightHand);
        weaponManagement.HandRig = handRig;
        weaponManagement.animator = animator;

        root.AddComponent<WeaponResourceSystem>();
        root.AddComponent<BoolEventSource>();
        AttackManager attack = root.AddComponent<AttackManager>();
        Set(attack, "weaponManagement", weaponManagement);
        Set(attack, "hittableLayers", (LayerMask)LayerMask.GetMask("Default", "Ground", "Hitbox", "Climbable"));
        Set(attack, "aimCalculationLayers", (LayerMask)LayerMask.GetMask("Default", "Ground", "Hitbox", "Climbable"));

        PlayerHealth playerHealth = root.AddComponent<PlayerHealth>();
        playerHealth.shieldUI = Obj("SpawnShield", root.transform, false);
        playerHealth.electricHitEffect = Obj("ElectricHit", root.transform, false);
        playerHealth.ragdollRoot = Obj("Ragdoll", root.transform);
        playerHealth.animator = animator;
        Set(playerHealth, "rigs", new[] { handRig, aimRig, spinRig });
        PlayerUIController overhead = Overhead(root, 1.8f);
        overhead.playerHealth = playerHealth;
        Set(playerHealth, "MarkerAndHealthBar", overhead.gameObject);
        root.AddComponent<HealthBarVisibilityController>();
        root.AddComponent<PlayerHistory>();
        PlayerNetworkSync sync = root.AddComponent<PlayerNetworkSync>();
        view.ObservedComponents = new List<Component> { sync, playerHealth };

        // Grenades, held in the hand until thrown
        PlayerThrowing throwing = root.AddComponent<PlayerThrowing>();
        throwing.throwSpawnPoint = Obj("ThrowPoint", hand).transform;
        for (int i = 0; i < 2; i++)
        {
            GameObject grenade = Obj("Grenade" + i, hand);
            grenade.AddComponent<Rigidbody>();
            grenade.AddComponent<SphereCollider>().radius = 0.1f;
            grenade.AddComponent<PhotonView>();
            grenade.AddComponent<MeshRenderer>().sharedMaterial = material;
            Outline grenadeOutline = grenade.AddComponent<Outline>();
            Set(grenade.AddComponent<GrenadeOutlineController>(), "outline", grenadeOutline);
            Throwable throwable = grenade.AddComponent<Throwable>();
            throwable.explosionVFX = Obj("Explosion" + i, root.transform, false);
            throwing.throwables.Add(throwable);
        }
        Set(throwing, "weaponManagement", weaponManagement);
        Set(throwing, "animator", animator);
        Set(throwing, "StopShooing", StopShooing);
        Set(throwing, "rig", handRig);
        Set(throwing, "spinRig", spinRig);

        // The hero's ability
        Abilities abilities = root.AddComponent<Abilities>();
        abilities.targetRenderers = new List<Renderer> { body };
        abilities.abilityEffect = Obj("AbilityMarker", root.transform, false);
        abilities.scannerAbilityEffect = Obj("ScanEffect", root.transform, false);
        Set(abilities, "scannerSharedMaterial", material);
        Set(abilities, "placementIndicatorMaterial", material);
        abilities.groundLayerMask = LayerMask.GetMask("Default", "Ground");
        if (character == PlayerScriptibleObject.CharachterName.Nova)
        {
            GameObject shield = Obj("Shield", root.transform, false);
            shield.tag = "Shield";
            shield.AddComponent<PhotonView>();
            SphereCollider shieldCollider = shield.AddComponent<SphereCollider>();
            shieldCollider.center = new Vector3(0f, 1f, 0f);
            shieldCollider.radius = 1.5f;
            shield.AddComponent<ShieldLayerController>();
            Set(abilities, "ShieldAbility", shield);
        }
        if (character == PlayerScriptibleObject.CharachterName.Blitz)
        {
            GameObject field = Obj("ElectricField", root.transform, false);
            field.AddComponent<PhotonView>();
            SphereCollider trigger = field.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 4f;
            field.AddComponent<Rigidbody>().isKinematic = true;
            field.AddComponent<ElectricField>();
            abilities.electricFieldEffect = field;
        }

        Climbable climbable = root.AddComponent<Climbable>();
        Set(climbable, "HandWeapon", new[] { entries[0].HandWeaponlist, entries[1].HandWeaponlist });
        Set(climbable, "weaponcurently", new[] { entries[0].weaponPrefab, entries[1].weaponPrefab });
        Set(climbable, "weaponManagement", weaponManagement);
        Set(climbable, "rig", handRig);
        Set(climbable, "spinRig", spinRig);
        Set(climbable, "IsClimbing", IsClimbing);

        PlayerSoundManager sounds = root.AddComponent<PlayerSoundManager>();
        sounds.characterController = controller;
        sounds.walkSounds = Sounds("Step");
        sounds.runSounds = Sounds("Run");
        sounds.jumpSounds = Sounds("Jump");
        sounds.landSounds = Sounds("Land");
        sounds.throwSounds = Sounds("Throw");
        sounds.takeDamageSounds = Sounds("Hurt");
        sounds.deathSounds = Sounds("Death");
        sounds.Shield = Sounds("Shield", 1);
        sounds.Hide = Sounds("Hide", 1);
        sounds.Scan = Sounds("Scan", 1);
        sounds.ElectricField = Sounds("ElectricField", 1);
        Set(sounds, "listener", Obj("Ears", root.transform).AddComponent<AudioListener>());

        root.AddComponent<PlayerCameraController>();
        CameraManagement cameraManagement = root.AddComponent<CameraManagement>();
        cameraManagement.cube = aimTarget;
        cameraManagement.Player = root;
        cameraManagement.aimConstraint = aim;
        Set(cameraManagement, "LoockAt", cameraTarget.gameObject);
        root.AddComponent<OutlineManager>();

        P_Movement movement = root.AddComponent<P_Movement>();
        Set(movement, "lookTarget", cameraTarget);
        Set(movement, "characterController", controller);
        Set(movement, "animator", animator);
        Set(movement, "playerSoundManager", sounds);
        Set(movement, "photonView", view);
        Set(movement, "weaponManagement", weaponManagement);

        root.AddComponent<EventListener>().eventResponses = new List<SpecificEventResponse>
        {
            Response(StopShooing, attack, "SetStopShooting"),
            Response(IsClimbing, attack, "SetStopShooting"),
        };
        return root;
    }

    private static GameObject Bot(BotInfoSO info)
    {
        GameObject root = Obj(info.botName);
        NavMeshAgent agent = root.AddComponent<NavMeshAgent>();
        agent.speed = 3f;
        agent.angularSpeed = 360f;
        agent.stoppingDistance = 0.5f;
        agent.radius = 0.4f;
        agent.height = 1.8f;
        Animator animator = root.AddComponent<Animator>();
        animator.LayerNames = new List<string> { "Base Layer", "Crouch", "Aim", "Reload" };
        Body(root, LayerMask.NameToLayer("Default"));
        Hitboxes(root, 1.8f);
        Rig aimRig = Obj("AimRig", root.transform).AddComponent<Rig>();
        Rig lookDownRig = Obj("LookDownRig", root.transform).AddComponent<Rig>();

        SimpleBotController controller = root.AddComponent<SimpleBotController>();
        controller.eyePosition = Obj("Eyes", root.transform).transform;
        controller.eyePosition.localPosition = new Vector3(0f, 1.6f, 0f);
        controller.verticalAimRig = aimRig;
        controller.lookDownRig = lookDownRig;

        BotAttack attack = root.AddComponent<BotAttack>();
        attack.bulletPrefab = BotBullet;
        attack.muzzlePoint = Obj("Muzzle", root.transform).transform;
        attack.muzzlePoint.localPosition = new Vector3(0.2f, 1.4f, 0.5f);
        attack.muzzleFlashObject = Obj("MuzzleFlash", attack.muzzlePoint, false);
        attack.botInfo = info;
        attack.rig = aimRig;
        attack.lookDownRig = lookDownRig;

        BotHealth health = root.AddComponent<BotHealth>();
        health.botInfo = info;
        health.electricHitEffect = Obj("ElectricHit", root.transform, false);
        Set(health, "rigs", new[] { aimRig, lookDownRig });

        AI_Behavior ai = root.AddComponent<AI_Behavior>();
        ai.obstacleMask = LayerMask.GetMask("Default", "Ground", "Climbable");

        BotSoundManager sounds = root.AddComponent<BotSoundManager>();
        sounds.shootSounds = Sounds(info.botName + "Shot");
        sounds.reloadStartSounds = Sounds(info.botName + "ReloadOut", 1);
        sounds.reloadEndSounds = Sounds(info.botName + "ReloadIn", 1);
        sounds.walkSounds = Sounds("BotStep");
        sounds.runSounds = Sounds("BotRun");
        sounds.landSounds = Sounds("BotLand");
        sounds.takeDamageSounds = Sounds("BotHurt");
        sounds.deathSounds = Sounds("BotDeath");

        root.AddComponent<OutlineManager>();
        Overhead(root, 1.8f).botHealth = health;
        root.AddComponent<BotHealthBarVisibilityController>();
        return root;
    }
}
