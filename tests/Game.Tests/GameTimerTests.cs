/*
 * Checks GameTimer's three phases in a room: idle while there are too few players, a ten-second
 * countdown once the minimum is met, then the running match.
 */
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

public class GameTimerTests : GameTest
{
    [Fact]
    public void WaitsForPlayersThenCountsDownThenRunsTheMatch()
    {
        JoinNewRoom();
        GameTimer timer = new GameObject("GameTimer").AddComponent<GameTimer>();
        // The minimum of two is set through reflection so that the lone local player does not
        // start the countdown.
        typeof(GameTimer).GetField("minPlayersToStart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(timer, 2);

        Engine.Run(1f);
        Assert.False(timer.isWaitingToStart);
        Assert.False(timer.isTimerRunning);

        // A second player meets the minimum and starts the countdown within a second.
        PhotonServer.AddPlayer("Friend");
        Assert.True(Engine.RunUntil(() => timer.isWaitingToStart, 1f));
        Assert.Equal(10, Mathf.CeilToInt(timer.GetTimeRemaining()));

        Engine.Run(4f);
        // Four seconds later the rounded-up time left is 6, and the match starts before 7 more
        // seconds pass.
        Assert.Equal(6, Mathf.CeilToInt(timer.GetTimeRemaining()));

        Assert.True(Engine.RunUntil(() => timer.isTimerRunning, 7f));
        Assert.False(timer.isWaitingToStart);
        AssertNoExceptions();
    }
}
