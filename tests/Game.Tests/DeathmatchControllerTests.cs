/*
 * Checks the two ways DeathmatchController ends a match: a team reaching its kill target, and
 * GameTimer running out on a tie. Private fields such as killTarget and the timer durations are
 * set through reflection before the first frame, so each match ends within seconds. The first test
 * follows the end into the Lobby scene while staying in the room. The second checks the career
 * stats and pending match values written to PlayerPrefs.
 */
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DeathmatchControllerTests : GameTest
{
    private static void SetField(object target, string name, object value)
    {
        // The field is looked up by name among private instance fields. An unknown name makes
        // GetField return null, and the call then throws.
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    private static void JoinTeamOne()
    {
        // An empty Lobby scene is registered so that the return to the lobby after the match has a
        // scene to load.
        Engine.RegisterScene("Lobby", () => { });
        JoinNewRoom();
        // Team 1 is the local player's team in both tests.
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "team", 1 } });
        Engine.Step();
    }

    [Fact]
    public void TeamReachingKillTargetEndsTheMatchAndReturnsToTheLobbyInTheRoom()
    {
        JoinTeamOne();
        Cursor.lockState = CursorLockMode.Locked;
        DeathmatchController controller = new GameObject("DeathmatchController").AddComponent<DeathmatchController>();
        SetField(controller, "killTarget", 3);

        // Two kills in one frame must both count.
        controller.AddKillToTeam(1);
        controller.AddKillToTeam(1);
        Engine.Run(0.5f);
        // Two kills against a target of 3 do not end the match, even after half a second.
        Assert.False(controller.gameEnded);

        controller.AddKillToTeam(1);
        Assert.True(Engine.RunUntil(() => controller.gameEnded, 1f));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // Ending the match unlocks the cursor and records a win, because team 1 reached the
        // target.
        Assert.Equal(1, PlayerPrefs.GetInt("TotalWins"));

        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 5f));
        Assert.True(PhotonNetwork.InRoom);
        AssertNoExceptions();
    }

    [Fact]
    public void TieAtTimeOutSavesTheMatchAsALossWithKillsAndBestStreak()
    {
        JoinTeamOne();
        PlayerPrefs.SetInt("TotalKills", 5);
        PlayerPrefs.SetInt("BestStrike", 1);
        // A won match with 12 kills whose XP the menu has not given yet.
        PlayerPrefs.SetInt("PendingMatchKills", 12);
        PlayerPrefs.SetInt("PendingMatchWon", 1);

        GameObject managers = new GameObject("Managers");
        GameTimer timer = managers.AddComponent<GameTimer>();
        SetField(timer, "countdownDuration", 1f);
        SetField(timer, "matchDuration", 2f);
        DeathmatchController controller = managers.AddComponent<DeathmatchController>();
        PlayersInfoManager info = managers.AddComponent<PlayersInfoManager>();

        // The sequence kill, kill, death, kill gives a best streak of 2, above the saved best of
        // 1.
        info.AddKill();
        info.AddKill();
        info.AddDeath();
        info.AddKill();
        for (int i = 0; i < 3; i++) controller.RegisterLocalKill();
        // One kill per team leaves the teams tied when the 1 s countdown and the 2 s match run
        // out.
        controller.AddKillToTeam(1);
        controller.AddKillToTeam(2);

        Assert.True(Engine.RunUntil(() => controller.gameEnded, 5f));
        // The 5 saved kills plus this match's 3 give 8. The tie is saved as a loss and no win key
        // is written.
        Assert.Equal(8, PlayerPrefs.GetInt("TotalKills"));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalLosses"));
        Assert.False(PlayerPrefs.HasKey("TotalWins"));
        Assert.Equal(2, PlayerPrefs.GetInt("BestStrike"));
        // 12 pending kills plus 3 give 15, and the pending won flag from the earlier match stays
        // at 1.
        Assert.Equal(15, PlayerPrefs.GetInt("PendingMatchKills"));
        Assert.Equal(1, PlayerPrefs.GetInt("PendingMatchWon"));
        AssertNoExceptions();
    }
}
