/*
 * Drives the player's combat through host commands and checks the results on components, HUD
 * texts, room properties and saved preferences. Each test enters a match with a hero index through
 * EnterMatch. PlaceBot freezes bots at offsets so that shots and throws along the player's forward
 * line reach only the intended target, while the second bot is kept well aside. Active, Text and
 * OutlineOf read scene objects by path through Host.Find. AssertKilledOnce checks a kill in the
 * room's properties and the kill log, then in PlayerPrefs after EndMatch; the base constructor
 * clears PlayerPrefs before each test.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player's combat in the match, played from the host as the player does: moving, climbing,
/// shooting, the beam, reloading, switching, grenades, abilities, overhead bars and the events that
/// stop shooting. Bots are placed where a test needs them, with their AI off.
/// </summary>
public class CombatTests : GameTest
{
    /// <summary>Stops the bot's AI and stands it at the offset from the player (x right, z ahead).</summary>
    private static BotHealth PlaceBot(string name, GameObject player, float x, float z)
    {
        // Spawned bots are found by their instance name, which Unity forms from the prefab name
        // plus "(Clone)".
        GameObject bot = Host.Find(name + "(Clone)");
        // With the AI component off and the agent's path cleared, the bot holds the position set
        // below for the rest of the test.
        bot.GetComponent<AI_Behavior>().enabled = false;
        bot.GetComponent<NavMeshAgent>().ResetPath();
        // The offset uses world axes, so x is right and z is ahead only while the player faces +z,
        // the direction W moves it in the walking test.
        bot.transform.position = player.transform.position + new Vector3(x, 0f, z);
        return bot.GetComponent<BotHealth>();
    }

    /// <summary>
    /// activeInHierarchy is false whenever any parent is inactive, so this reports whether the
    /// object is active in the scene, not just its own flag.
    /// </summary>
    private static bool Active(string name) => Host.Find(name).activeInHierarchy;

    private static string Text(string name) => Find<TMPro.TMP_Text>(name).text;

    private static Outline OutlineOf(string character) => Host.Find(character + "/Body").GetComponent<Outline>();

    /// <summary>The kill of the bot counted once: the room's "BotDeaths_" count and, after the match, "TotalKills" and "BestStrike".</summary>
    private static void AssertKilledOnce(BotHealth bot)
    {
        // One step lets the death and its room property update be processed before they are read.
        Engine.Step();
        Assert.Equal(0f, bot.CurrentHealth);
        // A count of exactly 1 shows the death was recorded once, not once per hit.
        Assert.Equal(1, PhotonNetwork.CurrentRoom.CustomProperties["BotDeaths_" + bot.uniqueBotName]);
        Assert.Contains(bot.uniqueBotName, Text("KillLog0Victim"));
        // Ending the match writes the career stats. Each test starts with cleared preferences, so
        // 1 here means this kill alone and a streak of one.
        DeathmatchController.Instance.EndMatch();
        Assert.Equal(1, PlayerPrefs.GetInt("TotalKills", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("BestStrike", 0));
    }

    [Fact]
    public void WalkSprintJumpCrouchAndLookMoveThePlayerWithFootstepAndLandingSounds()
    {
        GameObject player = EnterMatch(0);
        Do("peer join Bob");
        List<string> sounds = new List<string>();
        System.Action<AudioSource, AudioClip> heard = (source, clip) => sounds.Add(clip.name);
        // Records the name of every clip played while the handler is attached. The finally block
        // detaches it so that later tests do not collect sounds.
        AudioSource.Played += heard;
        try
        {
            float z = player.transform.position.z;
            Do("hold W");
            Engine.Run(1f);
            Do("release W");
            // One second of walking covers 3 to 3.6 metres, about 3.3 m/s.
            Assert.InRange(player.transform.position.z - z, 3f, 3.6f);
            Assert.Contains("Step0", sounds);

            z = player.transform.position.z;
            Do("hold LeftShift");
            Do("hold W");
            Engine.Run(1f);
            Do("release W");
            Do("release LeftShift");
            // Sprinting for the same second covers 6.5 to 8 metres, roughly twice the walking
            // distance.
            Assert.InRange(player.transform.position.z - z, 6.5f, 8f);
            Assert.Contains("Run0", sounds);

            Engine.Run(0.5f);
            Do("key Space");
            Engine.Run(0.2f);
            // 0.2 s after Space the player is above 0.5 m. A landing sound must follow within two
            // seconds, and a jump sound must have played by then.
            Assert.True(player.transform.position.y > 0.5f);
            Assert.True(Engine.RunUntil(() => sounds.Contains("Land0") || sounds.Contains("Land1"), 2f));
            Assert.True(sounds.Contains("Jump0") || sounds.Contains("Jump1"));

            Do("key LeftControl");
            Engine.Run(1f);
            // Animator layer 1 at full weight marks the crouched pose. The run that follows shows
            // that crouching overrides the sprint.
            Assert.Equal(1f, player.GetComponent<Animator>().GetLayerWeight(1));
            z = player.transform.position.z;
            Do("hold LeftShift");
            Do("hold W");
            Engine.Run(1f);
            Do("release W");
            Do("release LeftShift");
            // Crouched, even with Shift held, one second covers only 1.7 to 2.1 metres.
            Assert.InRange(player.transform.position.z - z, 1.7f, 2.1f);

            Do("mouse 9 0");
            Engine.Run(0.5f);
            // A horizontal mouse move of 9 turns the body about 30 degrees, about 3.3 degrees per
            // unit.
            Assert.InRange(player.transform.eulerAngles.y, 29f, 31f);
            Do("mouse 0 -3");
            // Vertical look sets the pitch of the CameraTarget child. A move of -3 gives about 15
            // degrees, roughly 5 degrees per unit.
            Assert.InRange(player.transform.Find("CameraTarget").localEulerAngles.x, 14f, 16f);
            AssertNoExceptions();
        }
        finally
        {
            AudioSource.Played -= heard;
        }
    }

    [Fact]
    public void CrouchKeyCrouchesOnlyTheLocalPlayerNotAnotherPlayersCharacter()
    {
        GameObject player = EnterMatch(2);
        Player bob = PhotonServer.AddPlayer("Bob");
        Engine.Step();
        // Bob's character is spawned through the server, so it exists as another player's
        // networked copy near the local player.
        GameObject other = PhotonServer.Instantiate(bob, "Ash", player.transform.position + new Vector3(-3f, 0f, 5f), Quaternion.identity);
        Engine.Step();

        Do("key LeftControl");
        Engine.Run(1f);

        Assert.Equal(1f, player.GetComponent<Animator>().GetLayerWeight(1));
        // The remote character stays at weight 0, so the crouch key acts only on the locally owned
        // instance.
        Assert.Equal(0f, other.GetComponent<Animator>().GetLayerWeight(1));
        AssertNoExceptions();
    }

    [Fact]
    public void ClimbAtTheClimbBlockStopsMovementThenGivesItBack()
    {
        GameObject player = EnterMatch(1);
        Do("peer join Bob");
        // This spot is at the climb block, so pressing E starts a clamber.
        player.transform.position = new Vector3(0f, 0f, -16.3f);
        Engine.Step();
        Climbable climb = player.GetComponent<Climbable>();

        Do("key E");
        Do("hold A");
        // Movement and look input are given during the clamber. The asserts below show that
        // rotation and x stay unchanged while it lasts.
        Do("mouse 9 0");
        Engine.Run(1f);
        Assert.True(climb.isClambering);
        Assert.Equal(0f, player.transform.eulerAngles.y, 2);
        Assert.True(player.GetComponent<Animator>().GetBool("Clamber"));
        // The character controller is off during the clamber, and x stays at 0 even with A held.
        Assert.False(player.GetComponent<CharacterController>().enabled);
        Assert.Equal(0f, player.transform.position.x, 2);
        // While climbing, the SMG shows as its in-hand model. It returns to the SMG object once
        // the clamber ends.
        Assert.True(Active("SMGInHand"));

        Engine.Run(1f);
        Do("release A");
        Assert.False(climb.isClambering);
        // A, still held after the clamber ended, has moved the player left past x = -1, so
        // movement is given back.
        Assert.True(player.transform.position.x < -1f);
        Assert.True(Active("SMG"));
        AssertNoExceptions();
    }

    [Fact]
    public void HeldFireSpendsTheMagazineAndTheValidatedHitsKillABotOnce()
    {
        GameObject player = EnterMatch(2);
        // The target stands 0.6 m right and 10 m ahead. The other bot is placed far aside so that
        // it cannot take the shots.
        BotHealth bot = PlaceBot("Raptor", player, 0.6f, 10f);
        PlaceBot("Viper", player, 20f, 30f);
        Engine.Step();

        Do("hold Mouse0");
        // The first bullet appears as soon as fire is held, before any frame runs.
        Assert.True(Active("Bullet(Clone)"));
        // The hit marker confirms a hit within a second.
        Assert.True(Engine.RunUntil(() => Active("HitMarkerTop"), 1f));
        Assert.True(bot.CurrentHealth < 100f);
        Assert.True(Engine.RunUntil(() => bot.CurrentHealth <= 0f, 2f));
        Do("release Mouse0");

        // Five rounds are spent from the magazine of 30 by the time fire is released after the
        // kill.
        Assert.Equal("25", Text("Magazine"));
        AssertKilledOnce(bot);
        AssertNoExceptions();
    }

    [Fact]
    public void BeamRifleDrainsWhileHeldDamagesInTicksAndRechargesAfterItsCooldown()
    {
        GameObject player = EnterMatch(0);
        BotHealth bot = PlaceBot("Raptor", player, 0.6f, 10f);
        PlaceBot("Viper", player, 20f, 30f);
        Engine.Step();
        AttackManager attack = player.GetComponent<AttackManager>();
        Image bar = Find<Image>("BeamEnergy");
        // With hero 0 the HUD shows the beam bar instead of a magazine count.
        Assert.True(Active("BeamBar"));
        Assert.False(Active("Magazine"));

        Do("hold Mouse0");
        Engine.Run(1f);
        Assert.True(Active("BeamLine(Clone)"));
        Assert.InRange(attack.BeamEnergy, 0.6f, 0.7f);
        Assert.InRange(bar.fillAmount, 0.15f, 0.2f);
        // The damage so far is a whole multiple of 8, so each tick deals 8. Health of 30 to 50
        // means 50 to 70 damage, which allows only 56 or 64: 7 or 8 ticks in the first second.
        Assert.Equal(0f, (100f - bot.CurrentHealth) % 8f);
        Assert.InRange(bot.CurrentHealth, 30f, 50f);

        Engine.Run(1.5f);
        // After 2.5 s of holding, the energy is empty and the beam line is gone even though fire
        // is still held.
        Assert.Equal(0f, attack.BeamEnergy);
        Assert.False(Active("BeamLine(Clone)"));
        Do("release Mouse0");
        // For 2.5 s after release the energy stays at 0. It then refills to 1 within the next 2 s.
        Engine.Run(2.5f);
        Assert.Equal(0f, attack.BeamEnergy);
        Assert.True(Engine.RunUntil(() => attack.BeamEnergy >= 1f, 2f));
        Assert.Equal(0f, bar.fillAmount);
        AssertNoExceptions();
    }

    [Fact]
    public void ReloadKeyAndAnEmptyMagazineMoveTheReserveInAfterTheReloadTime()
    {
        GameObject player = EnterMatch(2);
        Do("peer join Bob");
        WeaponResourceSystem ammo = player.GetComponent<WeaponResourceSystem>();

        Do("hold Mouse0");
        Engine.Run(1f);
        Do("release Mouse0");
        // Holding fire for one second leaves 22 of 30 rounds.
        Assert.Equal("22", Text("Magazine"));
        Do("key R");
        // After R the magazine is unchanged at 1.8 s and full at 2.1 s, so the reload takes
        // between 1.8 and 2.1 seconds.
        Engine.Run(1.8f);
        Assert.Equal("22", Text("Magazine"));
        Engine.Run(0.3f);
        Assert.Equal("30", Text("Magazine"));
        // The 8 rounds moved in come from the reserve, so the reserve started at 90: 90 - 8 = 82.
        Assert.Equal(82, ammo.ReserveAmmo);

        Do("hold Mouse0");
        // Firing the whole magazine starts a reload on its own, without R.
        Assert.True(Engine.RunUntil(() => player.GetComponent<WeaponManagement>().isReloading, 5f));
        Do("release Mouse0");
        Assert.Equal("0", Text("Magazine"));
        Engine.Run(2.1f);
        Assert.Equal("30", Text("Magazine"));
        // The second reload moves a full 30 rounds: 82 - 30 = 52.
        Assert.Equal(52, ammo.ReserveAmmo);
        Assert.False(Active("ReserveIcon3"));
        AssertNoExceptions();
    }

    [Fact]
    public void NumberKeysSwitchWeaponsAndHLowersTheGun()
    {
        GameObject player = EnterMatch(2);
        Do("peer join Bob");
        WeaponManagement weapons = player.GetComponent<WeaponManagement>();

        Do("hold Mouse0");
        // 0.3 s of fire spends 3 rifle rounds, leaving 27. The later check shows the rifle keeps
        // that count across the switch.
        Engine.Run(0.3f);
        Do("release Mouse0");
        Do("key Alpha2");
        // Right after the key, the rifle is still the in-hand model while the change runs.
        Assert.True(Active("RifleInHand"));
        Assert.True(Engine.RunUntil(() => !weapons.IsChangingWeapon, 4f));
        Assert.True(Active("Pistol"));
        Assert.False(Active("Rifle"));
        Assert.Equal("PistolIcon", Find<Image>("WeaponIcon").sprite.name);
        // The pistol shows its own magazine of 12.
        Assert.Equal("12", Text("Magazine"));

        Do("key Alpha1");
        Assert.True(Engine.RunUntil(() => !weapons.IsChangingWeapon, 4f));
        Assert.True(Active("Rifle"));
        Assert.Equal("27", Text("Magazine"));

        Do("key H");
        // H lowers the gun: the icon shows, the crosshair hides, the rifle stays in hand, and held
        // fire spends nothing, so the count stays at 27.
        Assert.True(weapons.GunIsDown);
        Assert.True(Active("GunDownIcon"));
        Assert.False(Active("Crosshair"));
        Assert.True(Active("RifleInHand"));
        Do("hold Mouse0");
        Engine.Run(0.3f);
        Do("release Mouse0");
        Assert.Equal("27", Text("Magazine"));

        // A second H raises the gun and brings back the crosshair and the rifle.
        Do("key H");
        Assert.False(weapons.GunIsDown);
        Assert.False(Active("GunDownIcon"));
        Assert.True(Active("Crosshair"));
        Assert.True(Active("Rifle"));
        AssertNoExceptions();
    }

    [Fact]
    public void GrenadeThrownAtABotExplodesAfterItsFuseKillsItOnceAndXCancelsTheNext()
    {
        GameObject player = EnterMatch(2);
        // The target is 9 m ahead and a second bot is 18 m ahead on the same line, which shows
        // that the blast's reach ends between them.
        BotHealth bot = PlaceBot("Raptor", player, 0.6f, 9f);
        BotHealth far = PlaceBot("Viper", player, 0.6f, 18f);
        Engine.Step();
        // The first throwable is the grenade thrown here. The second is the one cancelled later.
        Throwable grenade = player.GetComponent<PlayerThrowing>().throwables[0];
        LineRenderer arc = player.transform.Find("TrajectoryArc").GetComponent<LineRenderer>();

        Do("hold G");
        Engine.Run(1f);
        // While G is held, the trajectory arc is drawn.
        Assert.True(arc.enabled);
        Do("release G");
        // The grenade leaves the player's hierarchy once released, which marks the throw.
        Assert.True(Engine.RunUntil(() => grenade.transform.parent == null, 1f));
        Engine.Run(2.9f);
        // 2.9 s after the throw the bot is untouched and one grenade remains. The blast follows
        // within 0.3 s, so the fuse is about 3 seconds.
        Assert.Equal(100f, bot.CurrentHealth);
        Assert.Equal("1", Text("Grenades"));
        Assert.True(Engine.RunUntil(() => bot.CurrentHealth <= 0f, 0.3f));
        // The far bot, more than 7 m from the blast, keeps full health.
        Assert.True(Vector3.Distance(grenade.transform.position, far.transform.position) > 7f);
        Assert.Equal(100f, far.CurrentHealth);
        // The kill log credits the kill with the bomb icon.
        Assert.Equal("BombIcon", Find<Image>("KillLog0Icon").sprite.name);

        Do("hold G");
        Engine.Run(1f);
        // X during the hold cancels the throw: the second grenade is never shown and the count
        // stays at 1.
        Do("key X");
        Do("release G");
        Engine.Run(1f);
        Assert.False(player.GetComponent<PlayerThrowing>().throwables[1].gameObject.activeSelf);
        Assert.Equal("1", Text("Grenades"));

        // The blast kill is still counted only once.
        AssertKilledOnce(bot);
        AssertNoExceptions();
    }

    [Fact]
    public void AshHidesForFourSecondsThenTheCooldownCountsDown()
    {
        GameObject player = EnterMatch(1);
        Do("peer join Bob");
        Abilities abilities = player.GetComponent<Abilities>();
        // The first body material carries the dissolve value that the hide ability drives.
        Material dissolve = player.transform.Find("Body").GetComponent<MeshRenderer>().materials[0];

        Do("key Q");
        Engine.Run(1f);
        Assert.True(abilities.IsHideAbilityActive);
        Assert.Equal(1f, dissolve.GetFloat("_ShaderDissolve"));
        Engine.Run(3.1f);
        Assert.False(abilities.IsHideAbilityActive);
        // The hide has ended by 4.1 s, and the cooldown shows 5.
        Assert.Equal("5", Text("CountText"));
        Engine.Run(1f);
        // One second later the dissolve is back at 0 and the body is fully visible.
        Assert.Equal(0f, dissolve.GetFloat("_ShaderDissolve"));
        Do("key Q");
        // Q during the cooldown does nothing, and the counter has dropped to 4, one per second.
        Assert.False(abilities.IsHideAbilityActive);
        Assert.Equal("4", Text("CountText"));
        AssertNoExceptions();
    }

    [Fact]
    public void NovaShieldStandsForTenSecondsThenTheCooldownCountsDown()
    {
        GameObject player = EnterMatch(0);
        Do("peer join Bob");

        Do("key Q");
        Assert.True(Active("Shield"));
        // The shield is placed on the FriendlyShield layer.
        Assert.Equal(LayerMask.NameToLayer("FriendlyShield"), Host.Find("Shield").layer);
        // Past the spawn protection, a bot's bullet stops at the shield.
        Engine.Run(5.4f);
        // A pooled bot bullet is placed 10 m ahead at height 1 and sent back toward the player
        // with 30 damage.
        GameObject bullet = BotBulletPool.Instance.GetBullet(Prefabs.BotBullet);
        bullet.transform.position = player.transform.position + new Vector3(0f, 1f, 10f);
        bullet.SetActive(true);
        bullet.GetComponent<BotBullet>().damage = 30f;
        bullet.GetComponent<BotBullet>().SetDirection(-Vector3.forward);
        System.Console.WriteLine("DBG bullet at " + bullet.transform.position + " active " + bullet.activeSelf + " inv " + player.GetComponent<PlayerHealth>().IsInvulnerable);
        for (int i = 0; i < 4; i++) { Engine.Step(); System.Console.WriteLine("DBG " + bullet.transform.position + " " + bullet.activeSelf + " hp " + player.GetComponent<PlayerHealth>().CurrentHealth); }
        Engine.Run(0.2f);
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        // Health still at maximum shows that the bullet did no damage.
        Assert.Equal(health.maxHealth, health.CurrentHealth);
        // The shield is still up just under 10 s after Q and gone 0.3 s later.
        Engine.Run(4.2f);
        Assert.True(Active("Shield"));
        Engine.Run(0.3f);
        Assert.False(Active("Shield"));
        // The cooldown starts at 5. Q is ignored until the Countdown object hides within 5.5 s,
        // and then Q raises the shield again.
        Assert.Equal("5", Text("CountText"));
        Do("key Q");
        Assert.False(Active("Shield"));
        Assert.True(Engine.RunUntil(() => !Active("Countdown"), 5.5f));
        Do("key Q");
        Assert.True(Active("Shield"));
        AssertNoExceptions();
    }

    [Fact]
    public void TerraScanRevealsEnemiesWithinTwentyMetres()
    {
        GameObject player = EnterMatch(2);
        // Bots straight ahead at 15 m and 25 m put the reveal radius between those two distances.
        PlaceBot("Raptor", player, 0f, 15f);
        PlaceBot("Viper", player, 0f, 25f);
        Engine.Step();

        Do("key Q");
        Engine.Run(1f);
        Assert.True(OutlineOf("Raptor(Clone)").enabled);
        Assert.Equal(Outline.Mode.OutlineAll, OutlineOf("Raptor(Clone)").OutlineMode);
        Assert.False(OutlineOf("Viper(Clone)").enabled);
        Engine.Run(1f);
        // Two seconds after Q the cooldown shows 5.
        Assert.Equal("5", Text("CountText"));
        Engine.Run(4f);
        // Six seconds after Q the reveal has ended.
        Assert.False(OutlineOf("Raptor(Clone)").enabled);
        AssertNoExceptions();
    }

    [Fact]
    public void BlitzFieldPlacedOnTheGroundStunsAndKillsABotOnce()
    {
        GameObject player = EnterMatch(3);
        BotHealth bot = PlaceBot("Raptor", player, 2.5f, 3f);
        PlaceBot("Viper", player, 20f, 30f);
        Engine.Step();
        GameObject field = player.GetComponent<Abilities>().electricFieldEffect;
        // Damage beforehand leaves 25 health, so the field's ticks can finish the bot within the
        // test's waits.
        bot.TakeDamage(75f, "Test");

        Do("key Q");
        // Looking down aims the placement at the ground, which shows the indicator.
        Do("mouse 0 -6");
        Engine.Step();
        Assert.True(Active("PlacementIndicator"));
        // X cancels the placement, and a click afterwards does not place the field.
        Do("key X");
        Assert.False(Active("PlacementIndicator"));
        Do("key Mouse0");
        Assert.False(field.activeSelf);

        Do("key Q");
        Do("key Mouse0");
        Assert.True(field.activeSelf);
        // A placed field is detached from the player, so it stays where it was put.
        Assert.Null(field.transform.parent);
        Engine.Run(1.1f);
        // 25 - 15 = 10 damage in the first 1.1 s. The bot is also stunned: its attack component is
        // off and the electric effect is on.
        Assert.Equal(15f, bot.CurrentHealth);
        Assert.True(bot.electricHitEffect.activeSelf);
        Assert.False(bot.GetComponent<BotAttack>().enabled);
        Assert.True(Engine.RunUntil(() => bot.CurrentHealth <= 0f, 2.5f));
        // The kill log shows the ability icon for a field kill.
        Assert.Equal("AbilityKillIcon", Find<Image>("KillLog0Icon").sprite.name);

        // The field ends within two more seconds, and the cooldown shows 5.
        Assert.True(Engine.RunUntil(() => !field.activeSelf, 2f));
        Assert.Equal("5", Text("CountText"));
        AssertKilledOnce(bot);
        AssertNoExceptions();
    }

    [Fact]
    public void OverheadBarsAndOutlinesFollowTeamsAndHits()
    {
        GameObject player = EnterMatch(2);
        BotHealth bot = PlaceBot("Raptor", player, 0.6f, 10f);
        PlaceBot("Viper", player, 20f, 30f);
        Engine.Step();
        // Before any hit, neither the player's own bar nor the bot's bar is shown, though the
        // bot's bar already holds its name.
        Assert.False(Active("Terra(Clone)/MarkerAndHealthBar/Bar"));
        Assert.False(Active("Raptor(Clone)/MarkerAndHealthBar/Bar"));
        Assert.Equal("Raptor", Find<Text>("Raptor(Clone)/MarkerAndHealthBar/Bar/Name").text);

        // One shot shows the bot's bar in red with an outline. Both hide again within 3.2 s.
        Do("key Mouse0");
        Assert.True(Active("Raptor(Clone)/MarkerAndHealthBar/Bar"));
        Assert.Equal(Color.red, Find<Image>("Raptor(Clone)/MarkerAndHealthBar/Bar/HealthFill").color);
        Assert.True(OutlineOf("Raptor(Clone)").enabled);
        Engine.Run(3.2f);
        Assert.False(Active("Raptor(Clone)/MarkerAndHealthBar/Bar"));
        Assert.False(OutlineOf("Raptor(Clone)").enabled);

        Player bob = PhotonServer.AddPlayer("Bob");
        Player eve = PhotonServer.AddPlayer("Eve");
        // Bob is on team 1 and Eve on team 2. The asserts below show Bob's character drawn as a
        // teammate and Eve's as an enemy.
        PhotonServer.SetPlayerProperties(bob, new Hashtable { { "team", 1 } });
        PhotonServer.SetPlayerProperties(eve, new Hashtable { { "team", 2 } });
        Engine.Step();
        PhotonServer.Instantiate(bob, "Ash", new Vector3(-4f, 0f, -16f), Quaternion.identity);
        GameObject enemy = PhotonServer.Instantiate(eve, "Blitz", new Vector3(6f, 0f, 10f), Quaternion.Euler(0f, 180f, 0f));
        Engine.Run(6f);
        Assert.True(Active("Ash(Clone)/MarkerAndHealthBar/Bar"));
        // The bar's name comes from the owner's player name, Bob.
        Assert.Equal("Bob", Find<Text>("Ash(Clone)/MarkerAndHealthBar/Bar/Name").text);
        Assert.Equal(Color.green, Find<Image>("Ash(Clone)/MarkerAndHealthBar/Bar/HealthFill").color);
        Assert.Equal(Color.blue, Find<Image>("Ash(Clone)/MarkerAndHealthBar/Mark").color);
        Assert.True(OutlineOf("Ash(Clone)").enabled);
        // An enemy's bar and outline stay hidden until it is hit.
        Assert.False(Active("Blitz(Clone)/MarkerAndHealthBar/Bar"));
        Assert.False(OutlineOf("Blitz(Clone)").enabled);

        // Eve's client tells everyone that Alice's shot hit her.
        PhotonView enemyView = enemy.GetComponent<PhotonView>();
        // The RPCs are sent as if from Eve's client and name the local player's actor number as
        // the shooter.
        PhotonServer.SendRpc(eve, enemyView, "RPC_NotifyGotHit", PhotonNetwork.LocalPlayer.ActorNumber);
        PhotonServer.SendRpc(eve, enemyView, "RPC_ShowEnemyHealthBar", "1");
        Engine.Step();
        Assert.True(Active("Blitz(Clone)/MarkerAndHealthBar/Bar"));
        Assert.Equal(Color.red, Find<Image>("Blitz(Clone)/MarkerAndHealthBar/Bar/HealthFill").color);
        Assert.True(OutlineOf("Blitz(Clone)").enabled);
        // Once hit, the enemy shows a red bar and a red outline.
        Assert.Equal(Color.red, OutlineOf("Blitz(Clone)").OutlineColor);

        Do("hold G");
        // Both sides prepare a throwable at once. The local one is outlined in blue and the
        // enemy's in red.
        PhotonServer.SendRpc(eve, enemyView, "RPC_PrepareThrowable", 0);
        Engine.Run(0.3f);
        Outline own = player.GetComponent<PlayerThrowing>().throwables[0].GetComponent<Outline>();
        Outline enemys = enemy.GetComponent<PlayerThrowing>().throwables[0].GetComponent<Outline>();
        Assert.True(own.enabled && enemys.enabled);
        Assert.Equal(Color.blue, own.OutlineColor);
        Assert.Equal(Color.red, enemys.OutlineColor);
        Do("release G");
        AssertNoExceptions();
    }

    [Fact]
    public void ThrowingAndClimbingStopShootingThroughTheirEvents()
    {
        GameObject player = EnterMatch(2);
        Do("peer join Bob");
        AttackManager attack = player.GetComponent<AttackManager>();

        Do("hold G");
        Engine.Run(0.5f);
        // Half a second into holding G, shooting is blocked and the weapon manager is in its
        // throwing state.
        Assert.True(attack.StopShooting);
        Assert.True(player.GetComponent<WeaponManagement>().isthrowing);
        Do("hold Mouse0");
        Engine.Run(0.3f);
        Do("release Mouse0");
        // Fire held during the throw spends no rounds.
        Assert.Equal("30", Text("Magazine"));
        // X cancels the throw. StopShooting then clears within 1.5 s, and fire spends 3 rounds.
        Do("key X");
        Do("release G");
        Assert.True(Engine.RunUntil(() => !attack.StopShooting, 1.5f));
        Do("hold Mouse0");
        Engine.Run(0.3f);
        Do("release Mouse0");
        Assert.Equal("27", Text("Magazine"));

        // Moving to the climb block lets E start a clamber, which sets StopShooting at once.
        player.transform.position = new Vector3(0f, 0f, -16.3f);
        Engine.Step();
        Do("key E");
        Assert.True(attack.StopShooting);
        Do("hold Mouse0");
        Engine.Run(0.3f);
        Do("release Mouse0");
        Assert.Equal("27", Text("Magazine"));
        // Shooting is allowed again within 2 s after the clamber starts.
        Assert.True(Engine.RunUntil(() => !attack.StopShooting, 2f));
        AssertNoExceptions();
    }

    [Fact]
    public void AListenerThatSwitchesItselfOffDoesNotKeepTheNextFromTheEvent()
    {
        // There are two listeners, and each one turns itself off when the event fires true.
        Event evt = ScriptableObject.CreateInstance<Event>();
        GameObject[] listeners = { new GameObject("First"), new GameObject("Second") };
        foreach (GameObject listener in listeners)
        {
            // Each object is inactive while its component is added and its responses are assigned.
            // Unity runs a component's OnEnable only when the object becomes active, so that step
            // sees the responses.
            listener.SetActive(false);
            SpecificEventResponse response = new SpecificEventResponse { Event = evt, ResponseOnTrue = new UnityEngine.Events.UnityEvent() };
            response.ResponseOnTrue.AddPersistentListener(listener, "SetActive", false);
            listener.AddComponent<EventListener>().eventResponses = new List<SpecificEventResponse> { response };
            listener.SetActive(true);
        }
        evt.Occured(true);
        // Both listeners ended inactive: the first one switching itself off during the event did
        // not stop the second from responding.
        Assert.All(listeners, listener => Assert.False(listener.activeSelf));
    }
}
