/*
 * Records a moving hero's position each frame through PlayerHistory, then queries slightly off the
 * recorded Photon times to check that GetStateAtTime returns the nearest recorded state.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

public class PlayerHistoryTests : GameTest
{
    [Fact]
    public void TheStateNearestTheAskedTimeIsReturned()
    {
        GameObject player = new GameObject("Player");
        player.AddComponent<PhotonView>();
        PlayerHistory history = player.AddComponent<PlayerHistory>();

        Vector3 first = new Vector3(1f, 0f, 0f);
        Vector3 second = new Vector3(2f, 0f, 0f);
        player.transform.position = first;
        Engine.Step();
        double firstTime = PhotonNetwork.Time;
        player.transform.position = second;
        Engine.Step();
        double secondTime = PhotonNetwork.Time;
        player.transform.position = new Vector3(3f, 0f, 0f);
        Engine.Step();

        // A nudge of 0.3 frame is nearer to the asked sample than to its neighbour, so firstTime
        // plus the nudge must give the first position and secondTime minus the nudge the second.
        double nudge = Engine.FrameTime * 0.3;
        Assert.Equal(first, history.GetStateAtTime(firstTime + nudge).position);
        Assert.Equal(second, history.GetStateAtTime(secondTime - nudge).position);
    }
}
