using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

public class BotTests : GameTest
{
    private static BotHealth[] Bots() => Object.FindObjectsOfType<BotHealth>();

    private static Transform SeenBy(GameObject bot) => bot.GetComponent<SimpleBotController>().targetPlayer;

    /// <summary>
    /// Distance on the ground plane with y dropped, so a NavMesh destination at another height
    /// still compares; for example, (0,5,3) and (4,0,0) give 5.
    /// </summary>
    private static float FlatDistance(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

    private static GameObject[] Covers() => GameObject.FindGameObjectsWithTag("Cover");

    /// <summary>
    /// Another player joins and leaves, so fresh bots that have not seen the hero stand at the bot
    /// spawns; Raptor is taken out of play. Returns the Viper.
    /// </summary>
    private static GameObject FreshViper()
    {
        Do("peer join Bob");
        Do("peer leave Bob");
        Engine.Step();
        Host.Find("Raptor(Clone)").SetActive(false);
        return Host.Find("Viper(Clone)");
    }

    [Fact]
    public void BotSpotsAndFightsTheHeroThenDiesAndComesBack()
    {
        GameObject player = EnterMatch(2);
        GameObject viper = FreshViper();
        // With identity rotation the bot faces +z, away from the hero 15 units behind it, so it
        // has to turn before it can shoot.
        viper.transform.position = player.transform.position + new Vector3(0f, 0f, 15f);
        viper.transform.rotation = Quaternion.identity;
        PlayerHealth health = player.GetComponent<PlayerHealth>();

        // It spots the hero, turns round and shoots once the spawn shield is down; the HUD shows the hits.
        Assert.True(Engine.RunUntil(() => health.CurrentHealth < health.maxHealth, 10f));
        Assert.Equal(player.transform, SeenBy(viper));
        Engine.Step();
        Assert.StartsWith("HealthSlider: " + health.CurrentHealth + " ", Do("print HealthSlider"));
        Assert.True(Host.Find("IndicatorContainer_0").activeSelf);

        // It shoots the hero down: the kill feed names the bot, and the hero comes back.
        Assert.True(Engine.RunUntil(() => health.CurrentHealth <= 0f, 30f));
        Assert.Contains("Viper 2", Do("print KillLog0Killer"));
        Assert.True(Engine.RunUntil(() => P_Movement.LocalPlayerInstance != null && P_Movement.LocalPlayerInstance != player, 6f));
        player = P_Movement.LocalPlayerInstance;

        // The hero shoots the bot in front of him: its bar shows.
        BotHealth botHealth = viper.GetComponent<BotHealth>();
        // The small mouse move and the bot 6 units ahead and 0.6 to the side line up the hero's
        // single shot on it. The Step puts the bot in place before the click, and one hit leaves
        // 80 health.
        Do("mouse 0 -1");
        viper.transform.position = player.transform.position + new Vector3(0.6f, 0f, 6f);
        Engine.Step();
        Do("key Mouse0");
        Assert.Equal(80f, botHealth.CurrentHealth);
        Assert.True(Host.Find("Viper(Clone)/MarkerAndHealthBar/Bar").activeInHierarchy);

        // He throws a grenade far ahead; the bot is by it when it goes off, falls, and comes back 3 s after its body goes.
        Do("hold G");
        // G is held for 1 s and then let go; the grenade's place is read 2.5 s later and the bot
        // is set 1 unit from it, where the blast must kill it within 1 s.
        Engine.Run(1f);
        Do("release G");
        Engine.Run(2.5f);
        Vector3 grenade = Host.Find("Grenade0").transform.position;
        viper.transform.position = new Vector3(grenade.x + 1f, 0f, grenade.z);
        Assert.True(Engine.RunUntil(() => botHealth.CurrentHealth <= 0f, 1f));
        // Time of death for the respawn bound: the body goes after about 4 s and the bot returns 3
        // s later, giving 7 s, with 0.6 s of slack for the frames the waits take.
        float died = Time.time;
        Engine.Run(0.2f);
        Assert.Contains("Viper 2", Do("print KillLog0Victim"));
        AnimatorStateInfo state = viper.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        Assert.True(state.IsName("Death") || state.IsName("Death2"));
        Assert.True(Engine.RunUntil(() => viper == null, 5f));
        Assert.True(Engine.RunUntil(() => Host.Find("Viper(Clone)") != null, 5f));
        Assert.InRange(Time.time - died, 7f, 7.6f);
        Assert.Equal("Viper 2", Host.Find("Viper(Clone)").GetComponent<BotHealth>().uniqueBotName);
        AssertNoExceptions();
    }

    [Fact]
    public void BotsAreInTheRoomOnlyWhileThePlayerIsAlone()
    {
        EnterMatch(0);
        // Sorted so that the order in which the bots are found does not matter.
        Assert.Equal(new[] { "Raptor 1", "Viper 2" }, Bots().Select(b => b.uniqueBotName).OrderBy(n => n));

        Do("peer join Bob");
        Engine.Run(5f);
        Assert.Empty(Bots());

        // Back alone: one bot per prefab at a bot spawn, whose effect plays for 1.5 s.
        Do("peer leave Bob");
        Assert.Equal(new[] { "Raptor 1", "Viper 2" }, Bots().Select(b => b.uniqueBotName).OrderBy(n => n));
        foreach (BotHealth bot in Bots())
        {
            // Single fails unless exactly one of the three bot spawns sits at the bot's exact
            // position; that spawn's first child is its effect.
            Transform spawn = Enumerable.Range(0, 3).Select(i => Host.Find("BotSpawn" + i).transform).Single(s => s.position == bot.transform.position);
            Assert.True(spawn.GetChild(0).gameObject.activeSelf);
        }
        // 1.6 s is just past the 1.5 s the effect plays.
        Engine.Run(1.6f);
        Assert.All(Enumerable.Range(0, 3), i => Assert.False(Host.Find("BotSpawnEffect" + i).activeSelf));

        // A bot whose respawn is pending while a player joins and leaves comes back once, not twice.
        BotHealth raptor = Bots().Single(b => b.uniqueBotName == "Raptor 1");
        // 1000 damage kills outright; 1 s after the body goes, the 3 s respawn is still pending
        // when the other player joins and leaves.
        raptor.TakeDamage(1000f, "Rifle");
        Assert.True(Engine.RunUntil(() => raptor == null, 6f));
        Engine.Run(1f);
        Do("peer join Bob");
        Do("peer leave Bob");
        Engine.Run(4f);
        Assert.Equal(new[] { "Raptor 1", "Viper 2" }, Bots().Select(b => b.uniqueBotName).OrderBy(n => n));
        AssertNoExceptions();
    }

    [Fact]
    public void BotWalksToAShotItHears()
    {
        GameObject player = EnterMatch(2);
        GameObject viper = FreshViper();
        // The offset (25, 24) puts the bot about 34.7 units away, where it does not see the hero.
        viper.transform.position = player.transform.position + new Vector3(25f, 0f, 24f);
        Engine.Step();
        Assert.Null(SeenBy(viper));

        Do("key Mouse0");

        // The shot alone has already set the destination to the hero's spot, within 1.5 units,
        // before any Run.
        Assert.True(FlatDistance(viper.GetComponent<NavMeshAgent>().destination, player.transform.position) < 1.5f);
        Assert.True(Engine.RunUntil(() => SeenBy(viper) == player.transform, 5f));

        // A bot spawned earlier in the frame of a shot, before its Start has run, hears it too.
        GameObject raptor = Object.Instantiate(Prefabs.Bots[0], player.transform.position + new Vector3(-25f, 0f, 24f), Quaternion.identity);
        raptor.GetComponent<AI_Behavior>().HearSound(player.transform.position);
        Assert.True(FlatDistance(raptor.GetComponent<NavMeshAgent>().destination, player.transform.position) < 1.5f);
        Engine.Step();
        AssertNoExceptions();
    }

    [Fact]
    public void BotSpotsTheHeroOnlyWithinRangeAndInSight()
    {
        GameObject player = EnterMatch(2);
        GameObject viper = FreshViper();
        // Right behind the low cover in the middle of the arena.
        player.transform.position = new Vector3(0f, 0f, -6.6f);

        // At 35 units along x the hero is too far; at 20.6 units along z he is in range but behind
        // the cover; at 25 units along x he is in clear sight. So spotting needs a range between
        // 25 and 35 and a clear line.
        viper.transform.position = new Vector3(35f, 0f, -6.6f);
        Engine.Run(0.5f);
        Assert.Null(SeenBy(viper));

        viper.transform.position = new Vector3(0f, 0f, 14f);
        Engine.Run(0.5f);
        Assert.Null(SeenBy(viper));

        viper.transform.position = new Vector3(25f, 0f, -6.6f);
        Engine.Run(0.5f);
        Assert.Equal(player.transform, SeenBy(viper));
        AssertNoExceptions();
    }

    [Fact]
    public void HiddenHeroIsSpottedOnlyUpClose()
    {
        GameObject player = EnterMatch(1);
        GameObject viper = FreshViper();
        Do("key Q");
        Assert.True(player.GetComponent<Abilities>().IsHideAbilityActive);

        // Once Q turns on hiding, 10 units is too far for the bot to spot the hero, but 4 units is
        // close enough.
        viper.transform.position = player.transform.position + new Vector3(10f, 0f, 0f);
        Engine.Run(0.5f);
        Assert.Null(SeenBy(viper));

        viper.transform.position = player.transform.position + new Vector3(4f, 0f, 0f);
        Engine.Run(0.5f);
        Assert.Equal(player.transform, SeenBy(viper));
        AssertNoExceptions();
    }

    private static void AssertWoundedBotReachesCover(GameObject player)
    {
        GameObject viper = Host.Find("Viper(Clone)");
        viper.transform.position = player.transform.position + new Vector3(0f, 0f, 16f);
        Engine.Step();

        // 75 damage wounds the bot without killing it; after 3 s it must stand within 2 units of
        // some object tagged Cover.
        viper.GetComponent<BotHealth>().TakeDamage(75f, "Rifle");
        Engine.Run(3f);

        Assert.Contains(Covers(), cover => FlatDistance(cover.transform.position, viper.transform.position) < 2f);
    }

    [Fact]
    public void WoundedBotRunsToCoverInEveryMatch()
    {
        AssertWoundedBotReachesCover(EnterMatch(2));

        // After the lobby loads, one more second passes, and then a second match started from the
        // lobby gets the same cover check.
        DeathmatchController.Instance.EndMatch();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 5f));
        Engine.Run(1f);

        AssertWoundedBotReachesCover(PlayFromLobby(2));
        AssertNoExceptions();
    }

    [Fact]
    public void BotMakesItsLastStandAt15PercentInsteadOfTakingCover()
    {
        GameObject player = EnterMatch(2);
        GameObject viper = FreshViper();
        viper.transform.position = player.transform.position + new Vector3(0f, 0f, 16f);
        Engine.Step();
        BotHealth health = viper.GetComponent<BotHealth>();
        NavMeshAgent agent = viper.GetComponent<NavMeshAgent>();

        // 84 damage still sends it to cover: its destination is a cover's own position.
        health.TakeDamage(84f, "Rifle");
        Engine.Run(0.5f);
        Assert.Contains(Covers(), cover => FlatDistance(cover.transform.position, agent.destination) < 0.01f);
        Assert.DoesNotContain(Log, line => line.Contains("LAST STAND"));

        // One more point, 85 in all, starts the last stand: the log line appears, inaccuracy
        // becomes 7 and it heads to within 5 units of the hero.
        health.TakeDamage(1f, "Rifle");
        Engine.Run(0.5f);
        Assert.Contains("[AI_Behavior] Viper(Clone) entered LAST STAND!", Log);
        Assert.Equal(7f, viper.GetComponent<BotAttack>().shootInaccuracy);
        Assert.True(FlatDistance(agent.destination, player.transform.position) < 5f);
        AssertNoExceptions();
    }

    [Fact]
    public void BotReloadsForThreeSecondsAfter30Shots()
    {
        GameObject player = EnterMatch(2);
        GameObject viper = FreshViper();
        // The test does the aiming.
        viper.GetComponent<AI_Behavior>().enabled = false;
        BotAttack attack = viper.GetComponent<BotAttack>();

        int shots = 0;
        // Each shot waits up to 1 s for CanShoot, so the fire rate cannot cut the count short; the
        // magazine must hold exactly 30.
        while (attack.GetCurrentAmmo() > 0)
        {
            Assert.True(Engine.RunUntil(attack.CanShoot, 1f));
            attack.TryShoot(player.transform);
            shots++;
        }
        Assert.Equal(30, shots);

        Engine.Run(1f);
        // A shot on an empty magazine starts the reload. CanShoot stays false through 2.9 s and
        // comes back within 0.2 s more, so the reload takes about 3 s and refills all 30.
        attack.TryShoot(player.transform);
        Assert.True(attack.IsReloading());
        Assert.False(Engine.RunUntil(attack.CanShoot, 2.9f));
        Assert.True(Engine.RunUntil(attack.CanShoot, 0.2f));
        Assert.Equal(30, attack.GetCurrentAmmo());
        AssertNoExceptions();
    }

    [Fact]
    public void OnlyTheElectricFieldStunsAndTheStunEndsThreeSecondsAfterItsLastTick()
    {
        GameObject player = EnterMatch(3);
        GameObject viper = FreshViper();
        BotHealth health = viper.GetComponent<BotHealth>();
        AI_Behavior ai = viper.GetComponent<AI_Behavior>();

        health.TakeDamage(10f, "Rifle");
        Engine.Step();
        Assert.True(ai.enabled);

        // Blitz looks down at the ground before him and places his field on the bot there.
        for (int i = 0; i < 3; i++) Do("mouse 0 -3");
        Do("key Q");
        Do("key Mouse0");
        GameObject field = Host.Find("ElectricField");
        Assert.True(field.activeInHierarchy);
        // The bot stands on the field so that its ticks hit it; the first tick comes within 1.5 s
        // and switches the AI off.
        viper.transform.position = field.transform.position;

        float lastHit = 0f, healthSeen = health.CurrentHealth;
        Assert.True(Engine.RunUntil(() => health.CurrentHealth < healthSeen, 1.5f));
        Assert.False(ai.enabled);
        // Each frame notes when health last dropped; once the AI comes back on, that last tick
        // must be 2.9 to 3.1 s ago.
        Assert.True(Engine.RunUntil(() =>
        {
            if (health.CurrentHealth < healthSeen) { healthSeen = health.CurrentHealth; lastHit = Time.time; }
            return ai.enabled;
        }, 10f));
        Assert.InRange(Time.time - lastHit, 2.9f, 3.1f);
        Assert.False(viper.transform.Find("ElectricHit").gameObject.activeSelf);
        AssertNoExceptions();
    }

    [Fact]
    public void DeadBotStaysDeadOnceTheMatchHasEnded()
    {
        EnterMatch(2);
        GameObject viper = FreshViper();
        viper.GetComponent<BotHealth>().TakeDamage(100f, "Rifle");

        // The body goes after 4 s and the bot is due back 3 s later, but the match ends meanwhile.
        Engine.Run(5.5f);
        Assert.Null(Host.Find("Viper(Clone)"));
        DeathmatchController.Instance.gameEnded = true;
        Engine.Run(5f);

        Assert.Null(Host.Find("Viper(Clone)"));
        AssertNoExceptions();
    }
}
