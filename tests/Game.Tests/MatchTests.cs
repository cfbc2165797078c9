/*
 * Runs the match scene end to end through scripted input and a simulated Photon server. It covers
 * hero picks and locks, spawning, the aiming camera, damage, death and respawn, the HUD, kill
 * reporting, end-of-match saves, lobby returns, serialisation and billboards. Each test first
 * reaches the lobby or a match through a helper, then advances time with Engine.Run, Engine.Step
 * or RunUntil. The RunUntil limits bound how long each behaviour may take. Do sends text commands
 * such as click, key, hold and peer set, while PhotonServer adds remote players and sends their
 * properties, RPCs and serialised data.
 */
using System.Linq;
using Cinemachine;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MatchTests : GameTest
{
    [Fact]
    public void ReadyHeroSpawnsAfterTheCountdown()
    {
        // EnterMatch returns the local hero's GameObject once it is in the scene, so every
        // assertion below reads the spawned state.
        GameObject player = EnterMatch(2);
        Assert.Equal("Terra(Clone)", player.name);
        Assert.Equal(1, PhotonNetwork.LocalPlayer.CustomProperties["team"]);
        Assert.Equal("Terra", PhotonNetwork.LocalPlayer.CustomProperties["character"]);
        Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties["spawned"]);
        // The hero must stand within 0.1 units of one of the SpawnManager's spawn points, not
        // merely somewhere in the scene.
        Assert.Contains(SpawnManager.Instance.spawnPoints, p => Vector3.Distance(p.position, player.transform.position) < 0.1f);
        AssertNoExceptions();
    }

    [Fact]
    public void TeammatesHeroIsLockedAndThePickIsPublished()
    {
        GoToLobby();
        Do("click StartGame");
        // From the lobby, StartGame has to reach the "Floor layout" scene within two simulated
        // seconds.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Floor layout", 2f));
        Do("peer join Bob");
        Do("peer set Bob team 1");
        Do("peer set Bob character Nova");
        Engine.Run(0.3f);
        Assert.Equal(1, PhotonNetwork.LocalPlayer.CustomProperties["team"]);
        // Bob, a teammate on team 1, picked Nova, so the button at index 0 can no longer be
        // pressed, and his name is shown under that hero.
        Assert.False(Find<UnityEngine.UI.Button>("SelectCharacter0").interactable);
        Assert.Equal("Bob", Find<TMP_Text>("NovaPlayer").text);

        // A teammate taking the hero picked but not readied drops the pick, and its VFX with it.
        Do("click SelectCharacter2");
        Engine.Run(0.6f);
        // The local player has picked Terra (index 2) without readying, so Terra's VFX is active
        // until Bob takes the same hero.
        Assert.True(Host.Find("TerraVFX").activeSelf);
        Do("peer set Bob character Terra");
        Engine.Run(0.3f);
        Assert.False(Host.Find("TerraVFX").activeSelf);

        Do("click SelectCharacter1");
        Engine.Run(0.6f);
        // Index 1 is Ash. Readying publishes "Ash" as the character property, writes the local
        // name under the hero and turns the ready button into CANCEL.
        Assert.Equal("ASH", Find<TMP_Text>("CharacterName").text);
        Do("click ReadyButton");
        Engine.Run(0.2f);
        Assert.Equal("Ash", PhotonNetwork.LocalPlayer.CustomProperties["character"]);
        Assert.Equal("Alice", Find<TMP_Text>("AshPlayer").text);
        Assert.Equal("CANCEL", Find<TMP_Text>("ReadyButton/Text").text);
        // Pressing F after readying must set the InfoPanel animator's Active flag.
        Do("key F");
        Assert.True(Find<Animator>("InfoPanel").GetBool("Active"));
    }

    [Fact]
    public void UnreadyPlayerGetsARandomFreeHeroWhenTheMatchStarts()
    {
        GoToLobby();
        Do("click StartGame");
        // No hero was picked, so the match start has to assign one. The spawned prefab's name must
        // match whatever character property was chosen.
        Assert.True(Engine.RunUntil(() => P_Movement.LocalPlayerInstance != null, 20f));
        string hero = (string)PhotonNetwork.LocalPlayer.CustomProperties["character"];
        Assert.Equal(hero + "(Clone)", P_Movement.LocalPlayerInstance.name);
    }

    [Fact]
    public void LateJoinerSpawnsIntoTheRunningMatch()
    {
        GoToLobby();
        // The room is opened by Bob in the KillCount lobby with a StartTime 60 seconds in the
        // past. This makes the local client arrive in a match that is already running.
        Room room = PhotonServer.OpenRoom("Room_4242", new RoomOptions { MaxPlayers = 8 }, new TypedLobby("KillCount", LobbyType.Default), "Bob");
        PhotonServer.SetRoomProperties(room, new Hashtable { { "StartTime", PhotonNetwork.Time - 60.0 } });
        Do("click JoinKillCountRoom");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Floor layout", 2f));
        Engine.Run(0.5f);
        // The status text starts with "MATCH IN PROGRESS" rather than a countdown. After picking
        // index 3 (Blitz) and readying, the hero must appear within three seconds.
        Assert.StartsWith("MATCH IN PROGRESS", Find<TMP_Text>("GameStatus").text);
        Do("click SelectCharacter3");
        Engine.Run(0.6f);
        Do("click ReadyButton");
        Assert.True(Engine.RunUntil(() => P_Movement.LocalPlayerInstance != null, 3f));
        Assert.Equal("Blitz(Clone)", P_Movement.LocalPlayerInstance.name);
    }

    [Fact]
    public void CameraFollowsTheLocalPlayerAndZoomsWhileAiming()
    {
        GameObject player = EnterMatch(2);
        Transform camera = Camera.main.transform;
        // Worked example: the camera sits 0.6 right, 1.8 up and 3.5 behind the hero in the hero's
        // own frame, with a tolerance of 0.05 units.
        Vector3 expected = player.transform.position + player.transform.rotation * new Vector3(0.6f, 1.8f, -3.5f);
        Assert.True(Vector3.Distance(expected, camera.position) < 0.05f);
        CinemachineVirtualCamera playerCam = Host.Find("PlayerCam").GetComponent<CinemachineVirtualCamera>();
        Cinemachine3rdPersonFollow follow = playerCam.GetCinemachineComponent<Cinemachine3rdPersonFollow>();
        // The unaimed lens and follow distance are kept so they can be compared after the respawn.
        float normalFov = playerCam.m_Lens.FieldOfView;
        float normalDistance = follow.CameraDistance;
        Do("hold Mouse1");
        Do("wait 1");
        // After holding the right mouse button for a second, both the virtual camera and the real
        // camera reach a 35 degree field of view, and the follow distance reaches 2.
        Assert.Equal(35f, playerCam.m_Lens.FieldOfView, 0);
        Assert.Equal(35f, Camera.main.fieldOfView, 0);
        Assert.Equal(2f, follow.CameraDistance, 1);

        // Killed while aiming: the respawned hero zooms back out to the normal view on release.
        Engine.Run(4.5f);
        PhotonView view = player.GetComponent<PhotonView>();
        // 500 damage from a bot kills the hero; the test waits up to five seconds for the
        // GameObject to be destroyed.
        view.RPC("TakeBotDamage", view.Owner, 500f, "Raptor 1", Vector3.zero);
        Assert.True(Engine.RunUntil(() => player == null, 5f));
        // The button is released only after the respawn, so the zoom must reset on the new hero
        // rather than on the destroyed one.
        Do("release Mouse1");
        Do("wait 2");
        Assert.Equal(normalFov, playerCam.m_Lens.FieldOfView, 1);
        Assert.Equal(normalDistance, follow.CameraDistance, 1);
    }

    [Fact]
    public void KilledPlayerRespawnsAfterFourSecondsWithSpawnProtection()
    {
        GameObject player = EnterMatch(2);
        PhotonView view = player.GetComponent<PhotonView>();
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        // Right after spawning, 50 damage leaves health at maximum because spawn protection is
        // still active.
        view.RPC("TakeBotDamage", view.Owner, 50f, "Raptor 1", Vector3.zero);
        Assert.Equal(health.maxHealth, health.CurrentHealth);

        // After 5.2 seconds the protection has ended, so the next 30 damage lands and the slider
        // shows maximum minus 30.
        Engine.Run(5.2f);
        // Worked example: the damage comes from 10 units to the hero's right, and the hit
        // indicator is rotated to 270 degrees about z.
        view.RPC("TakeBotDamage", view.Owner, 30f, "Raptor 1", player.transform.position + player.transform.right * 10f);
        Engine.Step();
        Assert.Equal(health.maxHealth - 30f, Find<UnityEngine.UI.Slider>("HealthSlider").value);
        GameObject indicator = Host.Find("IndicatorContainer_0");
        Assert.True(indicator.activeSelf);
        Assert.Equal(270f, indicator.transform.eulerAngles.z, 1);
        Assert.True(indicator.GetComponentInChildren<Animator>().GetBool("Hit"));
        Assert.True(Find<Animator>("BloodSplatter").GetBool("Hit"));

        // A lethal hit drops health to exactly 0. The kill log shows the bot name in the killer
        // colour and the local player's name as the victim.
        view.RPC("TakeBotDamage", view.Owner, 500f, "Raptor 1", new Vector3(0f, 0f, 10f));
        Assert.Equal(0f, health.CurrentHealth);
        Assert.Equal("<color=#EC6161>Raptor 1</color>", Find<TMP_Text>("KillLog0Killer").text);
        Assert.Contains("Alice", Find<TMP_Text>("KillLog0Victim").text);

        // The dead hero does not walk.
        Vector3 deadAt = player.transform.position;
        Do("hold W");
        // For 3.7 seconds of holding W the dead hero does not move and still exists. By 4.1
        // seconds it is gone, which bounds the respawn delay to just over four seconds.
        Engine.Run(3.7f);
        Assert.Equal(deadAt, player.transform.position);
        Do("release W");
        Assert.True(player != null);
        Engine.Run(0.4f);
        Assert.True(player == null);
        GameObject respawned = P_Movement.LocalPlayerInstance;
        Assert.Equal("Terra(Clone)", respawned.name);
        // The respawned hero is invulnerable and shows its SpawnShield. It is no longer
        // invulnerable 5.2 seconds later.
        Assert.True(respawned.GetComponent<PlayerHealth>().IsInvulnerable);
        Assert.True(Host.Find("Terra(Clone)/SpawnShield").activeSelf);
        Engine.Run(5.2f);
        Assert.False(respawned.GetComponent<PlayerHealth>().IsInvulnerable);
        AssertNoExceptions();
    }

    [Fact]
    public void HudShowsTheHerosWeaponGrenadesAbilityAndSpread()
    {
        EnterMatch(2);
        Engine.Run(0.2f);
        // The HUD shows Terra's loadout: a 30-round magazine, 2 grenades, the rifle and ability
        // icons, and 120 on the health slider.
        Assert.Equal("30", Find<TMP_Text>("Magazine").text);
        Assert.Equal("2", Find<TMP_Text>("Grenades").text);
        Assert.Equal("RifleIcon", Find<UnityEngine.UI.Image>("WeaponIcon").sprite.name);
        Assert.Equal("TerraAbilityIcon", Find<UnityEngine.UI.Image>("AbilityIcon").sprite.name);
        Assert.Equal(120f, Find<UnityEngine.UI.Slider>("HealthSlider").value);
        Assert.True(Host.Find("Crosshair").activeSelf);
        Crosshair crosshair = Find<Crosshair>("Crosshair");
        // The crosshair spread is 0 while standing still and must exceed 3 after half a second of
        // walking forward.
        Assert.Equal(0f, crosshair.value);
        Do("hold W");
        Do("wait 0.5");
        Assert.True(crosshair.value > 3f);
    }

    [Fact]
    public void ReportedKillScoresAndTheMatchEndsWithTheResultSaved()
    {
        GameObject player = EnterMatch(2);
        Player bob = PhotonServer.AddPlayer("Bob");
        // Bob is put on team 2, the opposite team, so that his death counts as a kill for the
        // local team 1.
        PhotonServer.SetPlayerProperties(bob, new Hashtable { { "team", 2 } });
        Engine.Step();
        GameObject bobHero = PhotonServer.Instantiate(bob, "Ash", new Vector3(0f, 0f, 10f), Quaternion.identity);
        PhotonView aliceView = player.GetComponent<PhotonView>();
        Engine.Run(0.2f);

        // Bob's client reports that Alice killed him.
        PhotonView bobView = bobHero.GetComponent<PhotonView>();
        // Bob's client confirms the kill to Alice's view and broadcasts the kill log with killer,
        // victim, the killer's view ID and the weapon. This raises the room's Team1Kills to 1.
        PhotonServer.SendRpc(bob, aliceView, "Client_ConfirmKill");
        PhotonServer.SendRpc(bob, bobView, "RPC_BroadcastKillLog", PhotonNetwork.LocalPlayer.ActorNumber, bob.ActorNumber, aliceView.ViewID, "Rifle");
        Engine.Run(0.2f);
        Assert.Equal(1, PhotonNetwork.CurrentRoom.CustomProperties["Team1Kills"]);
        Assert.Contains("Bob", Find<TMP_Text>("KillLog0Victim").text);

        // The match ends by time within 310 seconds. With one kill to none, team 1 wins, and the
        // win, the kill, the best streak and the pending result are saved to PlayerPrefs.
        Assert.True(Engine.RunUntil(() => DeathmatchController.Instance.gameEnded, 310f));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalWins"));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalKills"));
        Assert.Equal(1, PlayerPrefs.GetInt("BestStrike"));
        Assert.Equal(1, PlayerPrefs.GetInt("PendingMatchWon"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 5f));
        // Back from a public match, the player has left the room.
        Engine.Run(0.2f);
        Assert.False(PhotonNetwork.InRoom);
        Assert.True(Host.Find("ChooseRoomOptionPannel").activeSelf);

        Do("click BackToMenu");
        Engine.Step();
        // Worked example: one kill at 50 XP plus 200 XP for the win gives 250 once the menu
        // applies the pending result.
        Assert.Equal(50 + 200, PlayerPrefs.GetInt("TotalXP"));
    }

    [Fact]
    public void ReturningFromAPrivateMatchRestoresTheWaitingRoom()
    {
        GoToLobby();
        Do("click OpenChooseRoomOptionPannel");
        Do("click CreatePrivateRoom");
        Engine.Run(0.3f);
        Do("peer join Bob");
        // The private start is allowed because Bob is marked ready. The test expects the match
        // scene after a single step.
        Do("peer set Bob IsReady true");
        Engine.Run(0.3f);
        Do("click StartPrivateGame");
        Engine.Step();
        Assert.Equal("Floor layout", SceneManager.GetActiveScene().name);
        // When the private match ends, the player goes back to the lobby with the room open again
        // and Bob still in slot 1 of the waiting panel.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 330f));
        Engine.Run(0.3f);
        Assert.True(Host.Find("PrivateWaitingPanel").activeSelf);
        Assert.True(PhotonNetwork.CurrentRoom.IsOpen);
        Assert.Equal("Bob", Find<TMP_Text>("Slot1Name").text);
    }

    [Fact]
    public void AnotherClientReadsWhatTheOwnerSerialises()
    {
        GameObject player = EnterMatch(2);
        Player bob = PhotonServer.AddPlayer("Bob");
        Do("hold W");
        Do("wait 1");
        Do("release W");
        Do("wait 0.5");
        PhotonView view = player.GetComponent<PhotonView>();
        // A writing stream is filled by each observed component of the local hero, just as the
        // owner does when it sends updates.
        PhotonStream written = new PhotonStream(true, null);
        foreach (IPunObservable observed in view.ObservedComponents.OfType<IPunObservable>())
        {
            observed.OnPhotonSerializeView(written, new PhotonMessageInfo());
        }

        // The other client's copy of this player, which it does not own, reads the stream.
        GameObject copy = PhotonServer.Instantiate(bob, "Terra", new Vector3(10f, 0f, 10f), Quaternion.identity);
        Engine.Run(0.2f);
        // Until data arrives the copy stays where it was instantiated.
        Assert.Equal(new Vector3(10f, 0f, 10f), copy.transform.position);
        PhotonServer.SendSerialization(copy.GetComponent<PhotonView>(), written.ToArray());
        Engine.Run(1f);
        // The copy stands where the owner was when it wrote, on this client's screen.
        Assert.True(Vector3.Distance((Vector3)written.ToArray()[0], copy.transform.position) < 0.05f);
        Assert.Equal(player.GetComponent<PlayerHealth>().CurrentHealth, copy.GetComponent<PlayerHealth>().CurrentHealth);
    }

    [Fact]
    public void BannerAndSignFaceTheCamera()
    {
        EnterMatch(2);
        Engine.Step();
        Transform camera = Camera.main.transform;
        // The victory banner copies the camera's rotation. The arena sign's forward axis points
        // along the line from the camera to the sign.
        Assert.True(Quaternion.Angle(camera.rotation, Host.Find("VictoryBanner").transform.rotation) < 0.1f);
        Transform sign = Host.Find("ArenaSign").transform;
        Assert.True(Vector3.Angle(sign.forward, sign.position - camera.position) < 0.1f);
    }
}
