using System.Linq;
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
        GameObject player = EnterMatch(2);
        Assert.Equal("Terra(Clone)", player.name);
        Assert.Equal(1, PhotonNetwork.LocalPlayer.CustomProperties["team"]);
        Assert.Equal("Terra", PhotonNetwork.LocalPlayer.CustomProperties["character"]);
        Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties["spawned"]);
        AssertNoExceptions();
    }
}
