/*
 * Checks how SpawnManager assigns the local player's team. It seeds remote players' team
 * properties through PhotonServer, then creates a SpawnManager and waits for the local "team"
 * property to be set or kept.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class SpawnManagerTests : GameTest
{
    /// <summary>
    /// Returns null while the local player has no team property yet.
    /// </summary>
    private static object LocalTeam()
    {
        PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("team", out object team);
        return team;
    }

    private static void AddPlayerOnTeam(string nickName, int team)
    {
        Player player = PhotonServer.AddPlayer(nickName);
        PhotonServer.SetPlayerProperties(player, new Hashtable { { "team", team } });
    }

    [Fact]
    public void NewPlayerJoinsTheSmallerTeamAndKeepsATeamAlreadySet()
    {
        // Teams are seeded as 2 on team 1 and 1 on team 2, so the smaller team is 2.
        JoinNewRoom();
        AddPlayerOnTeam("A", 1);
        AddPlayerOnTeam("B", 1);
        AddPlayerOnTeam("C", 2);
        Engine.Step();

        GameObject first = new GameObject("SpawnManager");
        first.AddComponent<SpawnManager>();
        Assert.True(Engine.RunUntil(() => LocalTeam() != null, 1f));
        Assert.Equal(2, LocalTeam());

        // Team 2 is now the larger one; a fresh scene keeps the team the player already has.
        AddPlayerOnTeam("D", 2);
        AddPlayerOnTeam("E", 2);
        Object.Destroy(first);
        Engine.Step();
        new GameObject("SpawnManager").AddComponent<SpawnManager>();
        Engine.Run(0.5f);
        Assert.Equal(2, LocalTeam());

        // The player's properties outlive the room; in the next room the team is balanced again.
        PhotonNetwork.LeaveRoom();
        Assert.True(Engine.RunUntil(() => PhotonNetwork.IsConnectedAndReady && !PhotonNetwork.InRoom, 5f));
        PhotonNetwork.CreateRoom("Room_2000", new RoomOptions { MaxPlayers = 8 });
        Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom, 5f));
        AddPlayerOnTeam("F", 2);
        Engine.Step();
        new GameObject("SpawnManager").AddComponent<SpawnManager>();
        Engine.Run(0.5f);
        Assert.Equal(1, LocalTeam());
        AssertNoExceptions();
    }
}
